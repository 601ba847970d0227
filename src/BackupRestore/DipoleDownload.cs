/*
 * Fetches a remote backup list and downloads the files it names into local temporary folders, with
 * a progress box shown while the list is fetched. RemoteDownLoadFile runs the sequence: it starts
 * a progress thread and waits for m_ProgressReadyEvent so that m_ProgressBar exists before the
 * worker uses it. It then starts GetRemoteBackUpFileList on a second thread and blocks on
 * m_DownLoadSetEvent, which BackupFileListResultCallback sets. Only if that callback set
 * m_bStartDownLoadFiles is BackupList.txt parsed into transfer parameters and passed to
 * Frm_TCPFileDownload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Threading;
namespace Calleno.MMICommon.BackupRestore
{
    class DipoleDownload
    {
        #region -- Private Member Variables --
        /// <summary>
        /// Created on the progress thread in ShowLoadProgress and updated from the worker thread
        /// and the result callback.
        /// </summary>
        private Frm_ProgressBox m_ProgressBar;
        private IntPtr m_pBackUpList = IntPtr.Zero;
        private IntPtr m_pFile = IntPtr.Zero;
        private MMI_Thread m_DownLoadThread;
        private MMI_Thread m_ProgressThread;
        /// <summary>
        /// List file written under the user directory; deleted before each fetch and parsed
        /// afterwards by GetBackUpListByParseFile.
        /// </summary>
        private string m_szBackupFileList = Paths.Dir.User + "\\BackupList.txt";
        /// <summary>
        /// Set true only by a successful BackupFileListResultCallback; it decides whether
        /// RemoteDownLoadFile goes on to download.
        /// </summary>
        private bool m_bStartDownLoadFiles = false;
        /// <summary>
        /// Static, so one event is shared by every instance; as an AutoResetEvent each Set releases
        /// a single WaitOne.
        /// </summary>
        private static System.Threading.AutoResetEvent m_DownLoadSetEvent = new System.Threading.AutoResetEvent(false);
        private System.Threading.AutoResetEvent m_ProgressReadyEvent = new System.Threading.AutoResetEvent(false);
        #endregion

        /// <summary>
        /// An empty list returns before any window is created, which covers a missing or empty
        /// BackupList.txt. Otherwise the download form reports its end result to Download_Stopped.
        /// </summary>
        public void DownLoadDipoleData(List<TFileTransferParameter> DownloadFileList)
        {
            if (DownloadFileList.Count == 0)
                return;

            Frm_TCPFileDownload process = new Frm_TCPFileDownload();
            process.Stopped += Download_Stopped;
            process.StoppedParameter = new Frm_TCPFileTransfer.TStoppedPara()
            {
				SuccessMessage = ResMap.Lookup("MMI::Backup::MsgTitle") + ResMap.Lookup("MMI::Setup::BackupSuccess"),
                FailMessage = ResMap.Lookup("MMI::Setup::Lab_Title::SysDataackup") + ResMap.Lookup("MMI::Setup::CopyFail")
            };

            process.Text = ResMap.Lookup("MMI::Backup::MsgTitle");
            process.Start(DownloadFileList);
        }

        public void RemoteDownLoadFile(OcApiTCP.TModifyMethods Type)
        {
            // Reset first so that a true value left from an earlier run cannot start a download
            // when this fetch fails.
            m_bStartDownLoadFiles = false;
            //进度条线程
            m_ProgressThread = new MMI_Thread(delegate() { ShowLoadProgress(ResMap.Lookup("MMI::BackUp::GetBackUpList")); });
            m_ProgressThread.Start();
            m_ProgressReadyEvent.WaitOne();
            //获取远程文件列表
            m_DownLoadThread = new MMI_Thread(delegate() { GetRemoteBackUpFileList(Type); });
            m_DownLoadThread.Start();
            //等待
            m_DownLoadSetEvent.WaitOne();
            //取消后台文件下载
            if (!m_bStartDownLoadFiles)
            {
                ReleaseWorkingThreads();
                return;
            }
            // Reached only after a successful callback; the list file is read on this thread once
            // both waits have been released.
            List<TFileTransferParameter> DownloadFileList = GetBackUpListByParseFile();
            DownLoadDipoleData(DownloadFileList);
            ReleaseWorkingThreads();
        }

        private void Download_Stopped(Frm_TCPFileTransfer.TStoppedArgs e)
        {
            // A successful transfer needs no further message; any other finish status shows the
            // copy-failure box.
            if (e.FinishStatus == Frm_TCPFileTransfer.TFinish.Successed)
				return;

            ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::CopyFail"), ResMap.Lookup("MMI::Backup::MsgTitle"));
        }

        private void ShowLoadProgress(string szTitle)
        {
            //显示获取远程文件列表进度条
            m_ProgressBar = new Frm_ProgressBox();
            m_ProgressBar.ControlBox = false;
            m_ProgressBar.Update(szTitle, 10);
            m_ProgressBar.Activate();
            // Signalled before Application.Run, because Run blocks this thread in the form's
            // message loop until the form closes.
            m_ProgressReadyEvent.Set();
            System.Windows.Forms.Application.Run(m_ProgressBar);
        }

        private void GetRemoteBackUpFileList(OcApiTCP.TModifyMethods Type)
        {
            // Removes any old list so the parser cannot read a stale file if no new one arrives.
            Calleno.MMICommon.Tools.Disk.File.CheckAndRemove(m_szBackupFileList);
            m_pBackUpList = IntPtr.Zero;

            m_ProgressBar.Update(ResMap.Lookup("MMI::BackUp::GetBackUpList"), 50);
        }

        private void BackupFileListResultCallback(IntPtr Sender, ushort ErrorNo)
        {
            // On any nonzero error the bar still reaches 100 and the waiter is released, but the
            // flag stays false, so RemoteDownLoadFile cleans up and returns.
            if (ErrorNo != 0)
            {
                m_ProgressBar.Update(ResMap.Lookup("MMI::BackUp::GetBackUpList"), 100);
                m_DownLoadSetEvent.Set();
                return;
            }
            m_ProgressBar.Update(ResMap.Lookup("MMI::BackUp::GetBackUpList"), 100);
            m_bStartDownLoadFiles = true;
            m_DownLoadSetEvent.Set();
        }

        /// <summary>
        /// Each "[Name]" line sets the current section, and every other non-blank line is a remote
        /// path mapped to a local path by that section. Lines before any section, or in an unknown
        /// section, fall to default and are skipped. A missing file gives an empty list.
        /// </summary>
        private List<TFileTransferParameter> GetBackUpListByParseFile()
        {
            List<TFileTransferParameter> DownloadFileList = new List<TFileTransferParameter>();
            if (!System.IO.File.Exists(m_szBackupFileList))
                return DownloadFileList;

            FileStream objfilestream = System.IO.File.Open(m_szBackupFileList, FileMode.Open);
            StreamReader objsreader = new StreamReader(objfilestream);
            string szCatalog = "";
            string szLine = "";
            while (!objsreader.EndOfStream)
            {
                TFileTransferParameter fileConvPara = new TFileTransferParameter();
                szLine = objsreader.ReadLine().Trim();
                if (szLine.Length == 0)
                    continue;

                if (szLine.IndexOf("[") > -1 && szLine.IndexOf("]") > -1)
                {
                    // Takes the text between the first '[' and the first ']', e.g. "[Macro]" gives
                    // "Macro".
                    szCatalog = szLine.Substring(szLine.IndexOf("[") + 1, szLine.IndexOf("]") - szLine.IndexOf("[") - 1);
                    continue;
                }

                string szLocalDir = "";
                string szFileName = "";
                fileConvPara.szRemoteFileName = szLine;

                switch (szCatalog)
                {
                    case "Macro":
                        szFileName = Tools.Disk.File.NameAndExt(szLine);
                        // Macro files whose name starts with "AlarmMacro_" go to the AlarmMacro
                        // folder, and all others go to Macro.
                        if (szFileName.StartsWith("AlarmMacro_"))
                            szLocalDir = Paths.Dir.UserTmp + "\\AlarmMacro";
                        else
                            szLocalDir = Paths.Dir.UserTmp + "\\Macro";
                        break;
                    case "OCRes":
                        szLocalDir = Paths.Dir.UserTmp + "\\OCRes";
                        if (!szLine.StartsWith("\\DiskC\\OCRes"))
                            continue;
                        // Skips the 12-character "\DiskC\OCRes" prefix plus the following
                        // separator, e.g. "\DiskC\OCRes\a.txt" gives "a.txt".
                        szFileName = szLine.Substring(13);
                        break;
                    case "SysData":
                        szFileName = Tools.Disk.File.NameAndExt(szLine);
                        // These names go directly into SysData, and every other SysData file goes
                        // one level deeper into SysData\SysData.
                        if (szFileName.StartsWith("SerialPLCReg") || szFileName.StartsWith("RotReg.dat") || szFileName.StartsWith("SriReg.dat"))
                            szLocalDir = Paths.Dir.UserTmp + "\\SysData";
                        else
                            szLocalDir = Paths.Dir.UserTmp + "\\SysData\\SysData";
                        break;
                    default:
                        continue;
                }

                fileConvPara.szLocalFileName = szLocalDir + "\\" + szFileName;
                DownloadFileList.Add(fileConvPara);
            }
            objsreader.Close();

            return DownloadFileList;
        }

        private void ReleaseWorkingThreads()
        {
            if (m_ProgressThread != null)
            {
                // Waits until the progress form's message loop has ended; only references are
                // dropped for the progress bar and the download thread.
                m_ProgressThread.Join();
                m_ProgressThread = null;
            }
            if (m_ProgressBar != null)
            {
                m_ProgressBar = null;
            }
            if (m_DownLoadThread != null)
            {
                m_DownLoadThread = null;
            }
        }
    }
}
