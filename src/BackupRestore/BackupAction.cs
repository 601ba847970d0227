/*
 * Builds one backup zip from the selected items. The constructor sizes the selection and picks a
 * working folder, which is separate for automatic backup. SetDestPath must be called before
 * DoBackUpFile, which reads the paths it sets. DoBackUpFile runs the checks, copies the items into
 * the working folder, zips them and renames the zip with its CRC. A failure travels as a non-empty
 * message string and ends the run with a message box. An automatic backup checks the shared abort
 * flag between steps and returns without a message when the flag is set.
 */
using System.Collections.Generic;
using Calleno.OpenCNC;
using Calleno.MMICommon.Tools;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace Calleno.MMICommon.BackupRestore
{
    class BackupAction : IBackupAction
    {
        string m_szDestDirPath;
        string m_szZipPath;
        string m_szWorkingPath;
        string m_szFileName;
        string m_szFileComment;
        IBackupItemMgr m_BackupItemMgr;
        bool[] m_isEnableList;
        bool m_isAutoBackup;
        bool m_isShowProgress;
        ulong m_nTotalBacUpSize;

        public BackupAction(IBackupItemMgr BackupItemMgr, bool[] isEnableList, bool isAutoBackup, bool isShowProgress)
        {
            m_BackupItemMgr = BackupItemMgr;
            m_isEnableList = isEnableList;
            m_isAutoBackup = isAutoBackup;
            m_isShowProgress = isShowProgress;
            // Computed once, here, from the selection; the free-space check in isReadyForBackUp
            // compares against this value.
            m_nTotalBacUpSize = m_BackupItemMgr.GetBackupNeedSize(m_isEnableList);

            if (isAutoBackup) { m_szWorkingPath = Paths.Dir.UserTmpAB; }
            else { m_szWorkingPath = Paths.Dir.UserTmp; }
        }

        public void SetDestPath(string szDestDirPath, string szFileName)
        {
            m_szDestDirPath = szDestDirPath;
            m_szFileName = szFileName;
            // The zip is first written under this name directly in the destination folder;
            // PackingBackUpData renames it afterwards with the CRC.
            m_szZipPath = m_szDestDirPath + "\\" + m_szFileName;
        }

        public void SetZipFileComment(string szFileComment)
        {
            m_szFileComment = szFileComment;
        }

        public void DoBackUpFile(bool bCheckMachineStatus)
        {
            string szMsg = "";

            if (isNeedToAbortAutoBackup()) return;

            isReadyForBackUp(bCheckMachineStatus, ref szMsg);
            if (szMsg.Length != 0)
            {
                ShowMessageBox.Show(szMsg);
                return;
            }

            BackUpSystemData(ref szMsg);
            if (szMsg.Length != 0)
            {
                ShowMessageBox.Show(szMsg);
                return;
            }

            // 檢查檔案是否已經寫入
            Tools.Disk.WaitFileWriteBackDisk();

            // The success box appears only when the name contains "_MB_CRC.zip" after its first
            // character; other names finish without it.
            if (m_szFileName.IndexOf("_MB_CRC.zip") > 0)
                ShowMessageBox.Show(ResMap.Lookup("MMI::Backup::MsgTitle") + ResMap.Lookup("MMI::Setup::BackupSuccess"), ResMap.Lookup("MMI::Backup::MsgTitle"));
        }

        private bool isNeedToAbortAutoBackup()
        {
            if (m_isAutoBackup && AB_Status.isAbort) return true;
            return false;
        }

        /// <summary>
        /// 檢查暫存目錄空間是否足夠以及主機狀態
        /// </summary>
        private void isReadyForBackUp(bool bCheckMachineStatus, ref string szMsg)
        {
            // The checks stop at the first failure, so only one message is reported, in this
            // order: busy machine (only when asked to check), missing destination folder, then too
            // little free space in the working folder.
            if (bCheckMachineStatus && Calleno.MMICommon.Machine.Status.isBusy)
            {
                szMsg = ResMap.Lookup("MMI::Setup::Backup::CNCStateCheck") + ResMap.Lookup("MMI::Setup::Frm_PSetup");
                return;
            }

            if (!Directory.Exists(m_szDestDirPath))
            {
                szMsg = m_szDestDirPath + ResMap.Lookup("MMI::DiskNotReady");
                return;
            }

            string szPath = m_szWorkingPath;

            Disk.Dir.CheckAndReCreate(szPath);
            // Free space is read on the working folder, not the destination, because the items are
            // copied there before being zipped.
            ulong nFreeSpace = Disk.GetFreeSpace(szPath);

            if (nFreeSpace < m_nTotalBacUpSize)
            {
                szMsg = szPath + " : " + ResMap.Lookup("MMI::Common::LeakMemory");
            }
        }

        private void BackUpSystemData(ref string szMsg)
        {
            string szItemInfo = "";

            PrepareBackUpData(ref szItemInfo, ref szMsg);
            // An abort after copying skips zipping, and the copied files remain in the working
            // folder.
            if (szMsg.Length != 0 || isNeedToAbortAutoBackup()) { return; }

            PackingBackUpData(szItemInfo, ref szMsg);
        }
        private void PrepareBackUpData(ref string szCopySizeInfo, ref string szMsg)
        {
            Disk.File.CheckAndRemove(m_szWorkingPath);

            OpenInstallerXml m_xmlTool = new OpenInstallerXml();

            // The item manager fills szCopySizeInfo, which is appended to the zip comment only on
            // the progress path.
            m_BackupItemMgr.CopyCNCDataTo(m_isEnableList, m_szWorkingPath, ref szCopySizeInfo);

            if (m_isAutoBackup)
            {
                if (isNeedToAbortAutoBackup()) return;

                m_xmlTool.Create(m_szWorkingPath);

                // Only an automatic backup adds the installer XML to the working folder, so the
                // XML ends up in the zip. If the file is missing after Create, the run stops
                // before zipping.
                if (!File.Exists(m_szWorkingPath + "\\OpenInstallerConfigurationFile.xml"))
                {
                    szMsg = ResMap.Lookup("MMI::Backup::CreateOpenInstallerXml::CreateFailed");
                }
            }
        }

        private void PackingBackUpData(string szItemInfo, ref string szMsg)
        {
            List<string> AllFiles = new List<string>();
            Disk.GetAllSubFiles(AllFiles, m_szWorkingPath);

            string[] rltFileName = new string[AllFiles.Count];
            int i;
            for (i = 0; i < rltFileName.Length; i++)
            {
                // Strips the working folder and the separator after it to get the entry name
                // inside the zip. For example, working folder C:\Tmp and file C:\Tmp\Param\a.dat
                // give Param\a.dat.
                rltFileName[i] = AllFiles[i].Substring(m_szWorkingPath.Length + 1);
            }

            // 刪除已經存在的檔案
            if (File.Exists(m_szZipPath))
            {
                Disk.File.CheckAndRemove(m_szZipPath);
            }

            //Zip檔
            if (m_isShowProgress)
            {
                ZipBox zb = new ZipBox();
                zb.PutContext(ResMap.Lookup("MMI::Zip") + m_szZipPath);

                // Uses compression level 5. A non-empty return from Compress is the error message
                // and stops the run before the CRC step.
                szMsg = zb.Compress(AllFiles.ToArray(), rltFileName, m_szZipPath, 5, m_szFileComment + szItemInfo);
                if (szMsg.Length != 0) return;
            }
            else
            {
                // Silent path. The comment gets no item info, unlike the progress path. If aborted
                // inside the loop, the stream is closed and the partial zip is removed.
                ZipOutputStream ZipStream = new ZipOutputStream(File.Create(m_szZipPath));
                bool bZipDone = false;

                try
                {
                    for (i = 0; i < AllFiles.Count; i++)
                    {
                        if (isNeedToAbortAutoBackup()) return;

                        ZipFunc.Compress(AllFiles[i], rltFileName[i], ZipStream, 5, m_szFileComment);
                    }

                    bZipDone = true;
                }
                finally
                {
                    ZipStream.Close();
                    if (!bZipDone) Disk.File.CheckAndRemove(m_szZipPath);
                }

                if (!File.Exists(m_szZipPath))
                {
                    szMsg = ResMap.Lookup("MMI::ZipFileFail");
                    return;
                }
            }

            //計算誤差碼
            string szCRC = "";
            bool bCal = Disk.File.GetCRC(m_szZipPath, ref szCRC);

            if (!bCal)
            {
                szMsg = ResMap.Lookup("MMI::Common::CalCRCFail");
                return;
            }

            // 刪除已經存在的檔案
            string szTmpFileNameNoPath = Disk.File.Name(m_szZipPath);
            // Every "CRC" in the name is replaced by the checksum, and ".zip" is appended. For
            // example, a name M1_MB_CRC with checksum 1A2B3C4D becomes M1_MB_1A2B3C4D.zip in the
            // destination folder. Any existing file with that name is removed first.
            szTmpFileNameNoPath = szTmpFileNameNoPath.Replace("CRC", szCRC);
            string szFinalZip = m_szDestDirPath + "\\" + szTmpFileNameNoPath + ".zip";
            Disk.File.CheckAndRemove(szFinalZip);
            Disk.File.CheckAndMove(m_szZipPath, szFinalZip);
        }
    }
}
