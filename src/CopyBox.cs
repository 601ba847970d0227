/*
 * Shows a small progress window while it copies one file, a list of files and folders, or a whole
 * directory tree, or merges NC files through NcFile.MergeHugeNc. The public methods lead to
 * ImpCopyTo for one file or ImpListCopyTo for a list; the list path expands folders into files,
 * builds matching destination paths, sums their size and hands both lists to DoListCopy. Every
 * copy passes Callback, which adds transferred bytes to m_nAccCopyBytes and turns the sum into a
 * percentage of m_nTotalCopyBytes. Each entry point resets these shared counters before the form
 * is shown, and ends by hiding the form.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;

using Calleno.OpenCNC;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC.Threading;

namespace Calleno.MMICommon
{    
    // Form used to copy files, including ProgBar
    internal class CopyBox : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label m_lbCopyInfo;
        private System.Windows.Forms.Label m_lbPercent;
        private ProgressBar m_Copy_ProgressBar;
        /// <summary>
        /// Denominator for the percentage: the size of the whole job in list and directory mode, or
        /// the size of the current file in single-file mode.
        /// </summary>
        private ulong m_nTotalCopyBytes;
        /// <summary>
        /// Sum of the byte counts Callback has received since the last reset.
        /// </summary>
        private ulong m_nAccCopyBytes;
        private RecordFileMgr m_RecordFileMgr = new RecordFileMgr();
        /// <summary>
        /// When true, Callback takes the total from each file's own size instead of from a sum
        /// computed in advance.
        /// </summary>
        private bool m_isSingleFileCopy = true;
        /// <summary>
        /// Last percent text shown, so the form only repaints when the visible number changes.
        /// </summary>
        private string m_szPreProgress = "";
        /// <summary>
        /// Chooses whether a pair is handled by Disk.CopyFile or by NcFile.MergeHugeNc.
        /// </summary>
        private enum ECopyType
        {
            Copy = 0,
            MergeHugeNc = 1,
        }

        public CopyBox()
        {
            InitializeComponent();
            
        }
        public bool CopyTo(string szSrc, string szDst, bool bNeedAskOverWrite, bool bSafe)
        {
            return ImpCopyTo(ECopyType.Copy, szSrc, szDst, bNeedAskOverWrite, bSafe);
        }        

        public bool ListCopyTo(List<string> szSrcList, string szDstDir, bool bForceOverWriteAll, bool bRemoveSrc)
        {
            return ImpListCopyTo(ECopyType.Copy, szSrcList,  szDstDir, bForceOverWriteAll, bRemoveSrc, 0);
        }

        /// <summary>
        /// Same as the shorter overload, but the window stays visible for nDelayCloseSec seconds
        /// after the work ends.
        /// </summary>
        public bool ListCopyTo(List<string> szSrcList, string szDstDir, bool bForceOverWriteAll, bool bRemoveSrc, int nDelayCloseSec)
        {
            return ImpListCopyTo(ECopyType.Copy, szSrcList, szDstDir, bForceOverWriteAll, bRemoveSrc, nDelayCloseSec);
        }

        public bool MergeHugeNc(string szSrc, string szDst, bool bNeedAskOverWrite)
        {
            return ImpCopyTo(ECopyType.MergeHugeNc, szSrc, szDst, bNeedAskOverWrite, false);
        }

        /// <summary>
        /// Source files are never removed here, because bRemoveSrc is passed as false.
        /// </summary>
        public bool MergeHugeNcs(List<string> szSrcList, string szDstDir, bool bForceOverWriteAll)
        {
            return ImpListCopyTo(ECopyType.MergeHugeNc, szSrcList, szDstDir, bForceOverWriteAll, false, 0);
        }

        /// <summary>
        /// Recursive: files in szSrcDir are copied first, then each subfolder by a nested call.
        /// Each nested call resets the counters and the bar and takes the subfolder's size as the
        /// new total, so the progress starts again for every folder.
        /// </summary>
        public void DirectoryCopy(string szSrcDir, string szDesDir, bool isCopySubDir)
        {
            m_isSingleFileCopy = false;
            m_nAccCopyBytes = 0;
            m_Copy_ProgressBar.Value = 0;
            m_lbPercent.Text = "0%";
            m_nTotalCopyBytes = Disk.Dir.GetSize(szSrcDir);
            // An empty tree would give a zero total, and Callback would then show nothing; 1 keeps
            // the division defined.
            if (m_nTotalCopyBytes == 0)
            {
                m_nTotalCopyBytes = 1;
            }
            Show();

            #region Read All Files
            DirectoryInfo dir = new DirectoryInfo(szSrcDir);

            //test the src
            if (!dir.Exists)
            {
                // A missing source ends the call quietly, with no message and no exception.
                Hide();
                return;
            }

            DirectoryInfo[] dirSubDirs = dir.GetDirectories();

            //if the des is not exist then create
            if (!System.IO.Directory.Exists(szDesDir))
            {
                System.IO.Directory.CreateDirectory(szDesDir);
            }

            //copy files
            FileInfo[] files = dir.GetFiles();
            string temppath, tempdespath;
            foreach (FileInfo fi in files)
            {
                temppath = Path.Combine(szSrcDir, fi.Name);
                tempdespath = Path.Combine(szDesDir, fi.Name);
                Disk.CopyFile(temppath, tempdespath, DiskEnum.CopyFileOptions.None, Callback, false, true);
                // The label is set after the copy, so it shows the file that has just been copied.
                m_lbCopyInfo.Text = ResMap.Lookup("MMI::From") + temppath + ResMap.Lookup("MMI::To") + tempdespath;
                Update();
            }
            string temppath2;
            if (isCopySubDir)
            {
                foreach (DirectoryInfo copySubDir in dirSubDirs)
                {
                    temppath2 = Path.Combine(szDesDir, copySubDir.Name);
                    DirectoryCopy(copySubDir.FullName, temppath2, isCopySubDir);
                }
            }
            #endregion
            Hide();
        }

        #region Windows Form Designer generated code
        
        private void InitializeComponent()
        {
            this.m_lbCopyInfo = new System.Windows.Forms.Label();
            this.m_Copy_ProgressBar = new System.Windows.Forms.ProgressBar();
            this.m_lbPercent = new System.Windows.Forms.Label();
            this.SuspendLayout();

            // 
            // m_lbCopyInfo
            // 
            this.m_lbCopyInfo.Location = new System.Drawing.Point(4, 24);
            this.m_lbCopyInfo.Name = "m_lbCopyInfo";
            this.m_lbCopyInfo.Size = new System.Drawing.Size(330, 36);
            this.m_lbCopyInfo.TabIndex = 0;
            this.m_lbCopyInfo.Text = "Copy File";
            // 
            // m_Copy_ProgressBar
            // 
            this.m_Copy_ProgressBar.Location = new System.Drawing.Point(12, 66);
            this.m_Copy_ProgressBar.Name = "m_Copy_ProgressBar";
            this.m_Copy_ProgressBar.Size = new System.Drawing.Size(270, 21);
            this.m_Copy_ProgressBar.TabIndex = 1;
            // 
            // m_lbPercent
            // 
            this.m_lbPercent.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
            this.m_lbPercent.Location = new System.Drawing.Point(288, 66);
            this.m_lbPercent.Name = "m_lbPercent";
            this.m_lbPercent.Size = new System.Drawing.Size(45, 19);
            this.m_lbPercent.TabIndex = 2;
            this.m_lbPercent.Text = "0%";
            // 
            // CopyBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.ClientSize = new System.Drawing.Size(332, 114);
            this.Location = new System.Drawing.Point((Screen.PrimaryScreen.Bounds.Width - Width) / 2, (Screen.PrimaryScreen.Bounds.Height - Height) / 2 - 50);
            this.Controls.Add(this.m_lbPercent); 
            this.Controls.Add(this.m_Copy_ProgressBar);
            this.Controls.Add(this.m_lbCopyInfo);
            this.Name = "CopyBox";
            this.ControlBox = false;
            this.Text = ResMap.Lookup("MMI::FileCopy");
            this.ResumeLayout(false);

        }
        #endregion
        /// <summary>
        /// Returns true only for Yes; any other dialog result counts as No.
        /// </summary>
        private bool isOverWriteAllFiles()
        {
            string szMsg = ResMap.Lookup("MMI::FileCopy::OverWriteAll");
            string szTitle = ResMap.Lookup("MMI::FileMgr::Title");
            Frm_MMIMessageBox.InputButton eInputButton = Frm_MMIMessageBox.InputButton.YesNo;
            DialogResult dr = ShowMessageBox.Show(szMsg, szTitle, eInputButton);
            if (dr != DialogResult.Yes)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// No question is asked when the destination does not exist yet; that case counts as
        /// permission to write.
        /// </summary>
        private bool isOverWrite(string szDst)
        {
            if (false == System.IO.File.Exists(szDst))
            {
                return true;
            }
            string szMsg = ResMap.Lookup("MMI::Program::OverWrite");
            string szTitle = ResMap.Lookup("MMI::FileMgr::Title");
            Frm_MMIMessageBox.InputButton eInputButton = Frm_MMIMessageBox.InputButton.YesNo;
            DialogResult dr = ShowMessageBox.Show(szMsg, szTitle, eInputButton);
            if (dr != DialogResult.Yes)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Percent is (acc * 100) / total in integer math. For example, with a total of 200 and 50
        /// accumulated bytes, the bar shows 25. A sum above the total is clamped to 100.
        /// </summary>
        private DiskEnum.CopyFileCallbackAction Callback(
                        System.IO.FileInfo src, 
                        System.IO.FileInfo dst, 
                        long nFileSize, 
                        long nBytesTransferred)
        {
            // In single-file mode the total is taken again from nFileSize on each call, because
            // ImpCopyTo starts it at 0.
            if (m_isSingleFileCopy)
            {
                m_nTotalCopyBytes = (ulong)nFileSize;
            }

            if (m_nTotalCopyBytes == 0)
            {
                // A zero total would divide by zero, so an empty file only reports Quiet and the
                // bar is left alone.
                return DiskEnum.CopyFileCallbackAction.Quiet;
            }

            m_nAccCopyBytes += (ulong)nBytesTransferred;

            if (m_nAccCopyBytes <= m_nTotalCopyBytes)
            {
                m_Copy_ProgressBar.Value = (int)((m_nAccCopyBytes * 100) / m_nTotalCopyBytes);
            }
            else
            {
                m_Copy_ProgressBar.Value = 100;
            }
            m_lbPercent.Text = m_Copy_ProgressBar.Value.ToString() + "%";
            // Repainting only when the text changes limits Update calls to about one per percent
            // step.
            if (m_szPreProgress != m_lbPercent.Text)
            {
                m_szPreProgress = m_lbPercent.Text;
                Update();
            }
            
            return DiskEnum.CopyFileCallbackAction.Continue;
        }
        
        // Used By CopyTo() and MergeHugeNc()
        private bool ImpCopyTo(ECopyType CopyType, string szSrc, string szDst, bool bNeedAskOverWrite, bool bSafe)
        {
            bool bRes = false;
            if (!System.IO.File.Exists(szSrc))
            {
                // A missing source returns false without any message. A missing destination drive
                // shows one.
                return false;
            }
            string szDstRootDisk = Disk.GetRootDisk(szDst);
            if (!System.IO.Directory.Exists(szDstRootDisk))
            {
                ShowMessageBox.Show(szDstRootDisk + ResMap.Lookup("MMI::FileMgr::DirNotExist"), ResMap.Lookup("MMI::FileCopy"));
                return false;
            }
            if (bNeedAskOverWrite)
            {
                bRes = isOverWrite(szDst);
                if (!bRes)
                {
                    return false;
                }
            }

            m_isSingleFileCopy = true;
            m_nAccCopyBytes = 0;
            // Zero here makes Callback fill in the total from the first file-size report.
            m_nTotalCopyBytes = 0;
            m_Copy_ProgressBar.Value = 0;
            m_lbCopyInfo.Text = ResMap.Lookup("MMI::From") + szSrc
                                + ResMap.Lookup("MMI::To") + szDst;
            m_lbPercent.Text = "0%";
            Show();
            // Update paints the labels before the blocking copy starts.
            Update();

            bRes = false;
            try
            {
                if (CopyType == ECopyType.Copy)
                {
                    bRes = Disk.CopyFile(
                                            szSrc,
                                            szDst,
                                            DiskEnum.CopyFileOptions.None,
                                            Callback,
                                            false,
                                            bSafe);

                }
                else if (CopyType == ECopyType.MergeHugeNc)
                {
                    bRes = NcFile.MergeHugeNc(
                                             szSrc,
                                             szDst,
                                             Callback);
                }

                // Runs only when the copy or merge call did not throw. If the copy call throws,
                // bRes keeps the false it got just above.
                m_RecordFileMgr.DeleteRecordFile(szDst);
            }
            catch (Exception ex)
            {
                string szDlgTitle = ResMap.Lookup("MMI::FileCopy");
                string szErrMsg = ex.Message + " " + szDst;
                ShowMessageBox.Show(szErrMsg, szDlgTitle);
            }
            Hide();
            return bRes;
        }

        // Used By ListCopyTo() and MergeHugeNcs()
        private bool ImpListCopyTo(ECopyType CopyType, List<string> szSrcList, string szDstDir, 
                                   bool bForceOverWriteAll, bool bRemoveSrc, int nDelayCloseSec)
        {
            m_isSingleFileCopy = false;
            m_nAccCopyBytes = 0;
            m_Copy_ProgressBar.Value = 0;
            // m_nTotalCopyBytes is not reset here. It is set further down, once the expanded file
            // list is known.
            m_lbPercent.Text = "0%";

            //Avoid Copy to subdir of Src (e.g. Copy u:/1 -> u:/1/2 will cause infinite loop)
            bool bRes = CheckDstPath(szSrcList, szDstDir);
            if (!bRes)
            {
                string szDlgTitle = ResMap.Lookup("MMI::FileCopy");
                string szErrMsg = ResMap.Lookup("MMI::FileCopy::FolderRecursive");
                ShowMessageBox.Show(szErrMsg, szDlgTitle);
                return false;
            }

            string szDstRootDisk = Disk.GetRootDisk(szDstDir);
            if (!System.IO.Directory.Exists(szDstRootDisk))
            {
                ShowMessageBox.Show(szDstRootDisk + ResMap.Lookup("MMI::FileMgr::DirNotExist"), ResMap.Lookup("MMI::FileCopy"));
                return false;
            }

            List<string> szSrcListTmp = new List<string>();
            List<string> szDstListTmp = new List<string>();

            // Each entry is expanded to the files it stands for. Its own folder part, from
            // Disk.File.Path, is then swapped for szDstDir, so szSrcListTmp[k] and szDstListTmp[k]
            // always form a source–destination pair, which is what DoListCopy relies on.
            for (int i = 0; i < szSrcList.Count; i++)
            {
                string szSrcDir = Disk.File.Path(szSrcList[i]);
                List<string> szAllSubDirFileList = GetAllSubDirFileList(szSrcList[i]);
                szDstListTmp.AddRange(ReplacePath(szAllSubDirFileList, szSrcDir, szDstDir));
                szSrcListTmp.AddRange(szAllSubDirFileList);
            }

            m_nTotalCopyBytes = Disk.GetSize(szSrcListTmp);             
            // Raised to 1 for the same reason as in DirectoryCopy: Callback divides by it.
            if (m_nTotalCopyBytes == 0)
            {
                m_nTotalCopyBytes = 1;
            }
            Show();

            //Do Copy
            bRes = false;
            try
            {
                bRes = DoListCopy(CopyType, szSrcListTmp, szDstListTmp, bForceOverWriteAll, bRemoveSrc);
            }
            catch (Exception e)
            {
                // An exception stops the remaining copies. The files already copied stay in place,
                // and the method returns false.
                ShowMessageBox.Show(e.Message + " " + szDstDir, ResMap.Lookup("MMI::FileCopy"));
            }
            //Close CopyBox
            if (nDelayCloseSec <= 0)
            {
                Hide();
            }
            else
            {
                // Blocks for the delay before hiding, so the final percentage stays readable.
                MMI_Thread.Sleep(nDelayCloseSec * 1000);
                Hide();
            }

            return bRes;
        }

        // used by ImpListCopyTo()
        private bool DoListCopy( ECopyType CopyType, List<string> szSrcList, List<string> szDstList, 
                                 bool bForceOverWriteAll, bool bRemoveSrc)
        {
            // Starts as the caller's force flag, and can later be changed by the one-time
            // "overwrite all" question.
            bool bPreIsOverWriteAllFiles = bForceOverWriteAll;
            bool bFirstCheckOverWrite = true;

            // i holds the fixed entry count, which the "overwrite all" check below compares with
            // 1.
            for (int i = szSrcList.Count, k = 0; k < i; k++)
            {
                string szSrc = szSrcList[k];
                string szDst = szDstList[k];

                // Entries that are not existing files, such as a path that was already missing,
                // are skipped without a message.
                if (System.IO.File.Exists(szSrc))
                {
                    m_lbCopyInfo.Text = ResMap.Lookup("MMI::From") + szSrc + ResMap.Lookup("MMI::To") + szDst;
                    Update();
                    // Destination file does not exist yet
                    if (false == System.IO.File.Exists(szDst))
                    {
                        // A new destination is written with no question asked.
                        if (CopyType == ECopyType.Copy)
                        {
                            Disk.CopyFile(szSrc, szDst, DiskEnum.CopyFileOptions.None, Callback, bRemoveSrc, true);
                        }
                        else if (CopyType == ECopyType.MergeHugeNc)
                        {
                            NcFile.MergeHugeNc(szSrc, szDst, Callback);
                        }
                        m_RecordFileMgr.DeleteRecordFile(szDst);
                        continue;
                    }
                    // "Copy to same dir" 
                    if (szSrc == szDst)
                    {
                        // The window is hidden before the message, and the method returns false.
                        // Pairs handled earlier in the loop are already done.
                        Hide();
                        ShowMessageBox.Show(ResMap.Lookup("MMI::FileCopy::SameFilePath"), ResMap.Lookup("MMI::FileCopy"));
                        return false;
                    }

                    //"Should Overwrite all Files?" Only for ListMultiCopy
                    if (i > 1 && !bForceOverWriteAll)
                    {
                        if (bFirstCheckOverWrite)
                        {
                            bFirstCheckOverWrite = false;
                            bPreIsOverWriteAllFiles = isOverWriteAllFiles();
                        }
                    }
                    // If "overwrite all" was declined or never asked, each existing destination
                    // gets its own Yes/No question, and a No skips that pair.
                    if (!bPreIsOverWriteAllFiles && !isOverWrite(szDst))
                    {
                        continue;
                    }
                    //Do Copy
                    if (CopyType == ECopyType.Copy)
                    {
                        Disk.CopyFile(szSrc, szDst, DiskEnum.CopyFileOptions.None, Callback, bRemoveSrc, true);
                    }
                    else if (CopyType == ECopyType.MergeHugeNc)
                    {
                        NcFile.MergeHugeNc(szSrc, szDst, Callback);
                    }
                    m_RecordFileMgr.DeleteRecordFile(szDst);
                }
            }
            // Reaches true once the loop ends; the results of the single copy calls are not
            // collected.
            return true;
        }

        /// <summary>
        /// A folder becomes every file beneath it, as listed by Disk.GetAllSubFiles; any other path
        /// is returned as it is, even if it does not exist, and DoListCopy then skips it.
        /// </summary>
        private List<string> GetAllSubDirFileList(string szSrcName)
        {
            List<string> szResolvedPath = new List<string>();
            if (System.IO.Directory.Exists(szSrcName))
            {
                List<string> szSubFiles = new List<string>();
                Disk.GetAllSubFiles(szSubFiles, szSrcName);
                szResolvedPath.AddRange(szSubFiles);
            }
            else
            {
                szResolvedPath.Add(szSrcName);
            }
            return szResolvedPath;
        }

        /// <summary>
        /// Returns one destination path for each source path, in the same order, so indices still
        /// match after the swap.
        /// </summary>
        private List<string> ReplacePath(List<string> szSrcList, string szSrcDir, string szDstDir)
        {
            List<string> szDstList = new List<string>();
            for (int i = 0; i < szSrcList.Count; i++)
            {
                // The swap uses String.Replace, so every occurrence of szSrcDir in the path is
                // replaced, not only the leading one.
                // Under Mono the folder comes back with "/" separators, so both sides are put in the
                // platform's form before the swap (no change on Windows).
                char c = System.IO.Path.DirectorySeparatorChar;
                szDstList.Add(szSrcList[i].Replace('\\', c).Replace(szSrcDir.Replace('\\', c), szDstDir));
            }
            return szDstList;
        }

        /// <summary>
        /// Only folder sources are checked. The result is false when the first characters of
        /// szDstDir match the folder path exactly. For example, source D:\Prog and destination
        /// D:\Prog\Sub share the prefix D:\Prog, so the copy is refused.
        /// </summary>
        private bool CheckDstPath(List<string> szSrcList, string szDstDir)
        {
            for (int i = 0; i < szSrcList.Count; i++)
            {
                string szSrcName = szSrcList[i];
                if (System.IO.Directory.Exists(szSrcName))
                {
                    // A destination shorter than the source cannot lie inside it, and taking
                    // Substring would also throw.
                    if (szDstDir.Length < szSrcName.Length)
                    {
                        continue;
                    }
                    string szSubDirName = szDstDir.Substring(0, szSrcName.Length);                    
                    if (szSubDirName == szSrcName)
                    {
                        return false;
                    }
                }                
            }
            return true;
        }
    }
}
