/*
 * Fills a list view with the folders and files of a directory reached through OcApiTCP, taking
 * names, sizes, dates and comments from an OBDipoleFileListData. Setting DirPath or calling
 * RefreshFileList resets the view and points the data object at the inner path and filter. It then
 * adds folder rows when subfolders are shown and lets AddFileList add file rows in batches of at
 * most 200. DoDeleteCheckedFiles and the Get methods map a view row to the data entry at the same
 * index.
 */
namespace Calleno.MMICommon.OBControl
{
    using Calleno.MMICommon.Tools;
    using Calleno.OpenCNC;
    using System;
    using System.Windows.Forms;

    internal class OBDipoleFileList : OBFileList
    {
        private OBDipoleFileListData m_FileListArray = new OBDipoleFileListData();

        public OBDipoleFileList()
        {
        }

        protected override void AddFileList()
        {
            int count;
            int num2;
            string text = "";
            string fileSize = "";
            string fileDate = "";
            string fileDescription = "";
            bool bUpdating = false;
            try
            {
                count = this.m_FileListView.Items.Count;
                if (this.m_FileListArray.FileList.Count == 0)
                {
                    // An empty file list only moves focus; any folder rows already added stay.
                    this.SetFocus();
                    return;
                }
                // Rows still to add, capped at 200 per call. For example, with 3 folder rows and
                // 500 files, the first call sees 3 rows, computes 500 - 3 + 3 = 500 and adds 200.
                // The next call sees 203 rows and adds 200 more, and the third adds the last 100.
                num2 = (this.m_FileListArray.FileList.Count - this.m_FileListView.Items.Count) + this.m_nSubDirsCount;
                if (num2 > 200)
                {
                    num2 = 200;
                }
                this.m_FileListView.BeginUpdate();
                bUpdating = true;
                for (int i = 0; i < num2; i++)
                {
                    text = "";
                    fileSize = "";
                    fileDate = "";
                    fileDescription = "";
                    // The array index is offset by count, which includes the folder rows, as the
                    // data index does (folders first, then files).
                    text = this.m_FileListArray.GetFileName(count + i);
                    // The file matching m_szHideFileName gets no row at all.
                    if (text != this.m_szHideFileName)
                    {
                        if (!this.m_bShowExtName)
                        {
                            // Cuts at the first dot, so a.b.nc is shown as a. Names without a dot
                            // are kept whole.
                            int length = text.IndexOf(".");
                            if (length >= 0)
                            {
                                text = text.Substring(0, length);
                            }
                        }
                        fileSize = this.m_FileListArray.GetFileSize(count + i);
                        fileDate = this.m_FileListArray.GetFileDate(count + i);
                        if (MMIConfig.isShowComment)
                        {
                            fileDescription = this.m_FileListArray.GetFileDescription(count + i);
                        }
                        this.m_FileListView.Items.Add(this.CreateFileListItem(EItemImageType.TxtFile, text, fileSize, fileDate, fileDescription, ""));
                    }
                }
                bUpdating = false;
                this.m_FileListView.EndUpdate();
            }
            catch (Exception exception)
            {
                // EndUpdate is called only if BeginUpdate ran and was not yet matched, so the view
                // is not left with drawing suspended.
                if (bUpdating)
                {
                    this.m_FileListView.EndUpdate();
                }
                // Any failure stops the USB icon timer and shows the stack trace.
                this.m_tmrUpdateUSBIcon.Enabled = false;
                ShowMessageBox.Show(exception.StackTrace);
            }
        }

        public override void DoDeleteCheckedFiles()
        {
            // Does nothing unless multi-selection is on.
            if (this.m_bMultiSelected)
            {
                for (int i = 0; i < this.m_FileListView.Items.Count; i++)
                {
                    ListViewItem item = this.m_FileListView.Items[i];
                    // With extensions hidden, the row text is cut, so the full name is taken from
                    // the data entry at the same index as the row.
                    string targetFileName = this.InnerDirPath + @"\" + (this.m_bShowExtName ? item.Text : this.GetFileName(i));
                    if (item.Checked)
                    {
                        // A file reported in use is kept and reported, except when the inner path
                        // equals Paths.Dir.Macro, where it is deleted anyway.
                        if (Machine.isFileInUse(targetFileName) && (this.m_szInnerDirPath != Paths.Dir.Macro))
                        {
                            ShowMessageBox.Show(item.Text + ResMap.Lookup("MMI::Program::DelFileInhibit"), ResMap.Lookup("MMI::FileMgr::Title"));
                        }
                        else if (!OpenCNC.OcApiTCP.TCPFileDelete(targetFileName))
                        {
                            ShowMessageBox.Show(item.Text + ResMap.Lookup("MMI::Program::FileDeleteFail"), ResMap.Lookup("MMI::FileMgr::Title"));
                        }
                    }
                }
                // The view is rebuilt once after all checked rows are handled, so no row indexes
                // shift during the loop.
                this.RefreshFileList();
            }
        }

        public override string GetFileDate(int nIndex)
        {
            return this.m_FileListArray.GetFileDate(nIndex);
        }

        public override string GetFileName(int nIndex)
        {
            return this.m_FileListArray.GetFileName(nIndex);
        }

        public override string GetFileSize(int nIndex)
        {
            return this.m_FileListArray.GetFileSize(nIndex);
        }

        public override string GetItemType(int nIndex)
        {
            return this.m_FileListArray.GetItemType(nIndex);
        }

        protected override void InsertFileListItem(ListView lvw_List, string szName)
        {
            // An empty TMyFileInfo is inserted at the same position as the new row. Both go to
            // index 0, so view rows and data entries keep matching indexes and the new item
            // appears first.
            TMyFileInfo info = new TMyFileInfo();

            ListViewItem listItem;
            int index=0;
            try
            {
                listItem = new ListViewItem(szName);
                listItem.ImageIndex = 0;
                lvw_List.Items.Insert(index, listItem);
                this.m_FileListArray.FileList.Insert(index, info);
            }
            catch
            {
                this.m_tmrUpdateUSBIcon.Enabled = false;
            }
        }

        public override void RefreshFileList()
        {
            this.m_nFileIndex = 0;
            this.m_nSubDirsCount = 0;
            this.m_nFilesCount = 0L;
            this.m_FileListView.Items.Clear();
            // A network CNC path without a connection leaves the view empty and the counters at
            // zero.
            if (Str.Equ(this.m_szInnerDirPath, @"\NETWORK\CNC") && !NetDir.API.bConnect)
            {
            }
            else
            {
                this.m_FileListArray.SetPathFilter(this.m_szInnerDirPath, this.m_szFilter, this.m_bTopDir);
                // Counters and rows are filled only when the directory exists; otherwise the view
                // stays cleared.
                if (OcApiTCP.TCPDirExists(this.m_szInnerDirPath))
                {
                    this.m_nFilesCount = this.m_FileListArray.FileList.Count;
                    this.m_nSubDirsCount = this.m_FileListArray.SubDirList.Count;
                    if (this.m_bShowSubDir)
                    {
                        for (int i = 0; i < this.m_FileListArray.SubDirList.Count; i++)
                        {
                            this.m_FileListView.Items.Add(this.CreateFileListItem(EItemImageType.Folder, this.m_FileListArray.SubDirList[i], "", "", "", ""));
                        }
                    }
                    this.AddFileList();
                    if (base.bBackupMode)
                    {
                        base.BackupPathandStatus();
                    }
                    if (base.Parent != null)
                    {
                        // The USB icon timer starts only once the control has a parent.
                        this.m_tmrUpdateUSBIcon.Enabled = true;
                    }
                }
            }
        }

        public override void SetFocus()
        {
            if (this.m_bSelected)
            {
                this.Focus();
                this.m_FileListView.Focus();
                // Selects the first row only when nothing is selected yet, as reported by a
                // negative ListViewIndexValue.
                if ((this.m_FileListView.Items.Count > 0) && (this.ListViewIndexValue() < 0))
                {
                    this.m_FileListView.Items[0].Focused = true;
                    this.m_FileListView.Items[0].Selected = true;
                    this.m_FileListView.Update();
                }
            }
        }

        public override void SetFocus(string szItemName)
        {
            if (this.m_bSelected)
            {
                this.Focus();
                this.m_FileListView.Focus();
                if (this.m_FileListView.Items.Count > 0)
                {
                    int index = this.ListViewIndexValue();
                    if (index >= 0)
                    {
                        this.m_FileListView.Items[index].Focused = false;
                        this.m_FileListView.Items[index].Selected = false;
                    }
                    // When no first-column text equals szItemName exactly, row 0 is selected
                    // instead.
                    int num2 = 0;
                    int count = this.m_FileListView.Items.Count;
                    for (int i = 0; i < count; i++)
                    {
                        if (this.m_FileListView.Items[i].SubItems[0].Text == szItemName)
                        {
                            num2 = i;
                            break;
                        }
                    }
                    this.m_FileListView.Items[num2].Focused = true;
                    this.m_FileListView.Items[num2].Selected = true;
                    this.m_FileListView.Update();
                }
            }
        }

        public override bool ShowSubDir
        {
            get
            {
                return this.m_bShowSubDir;
            }
            set
            {
                this.m_bShowSubDir = value;
                // The data object gets the same setting so its lists match what the view shows. No
                // refresh happens here.
                this.m_FileListArray.bShowSubDir = value;
            }
        }

        public override string DirPath
        {
            get
            {
                return this.m_szDirPath;
            }
            set
            {
                this.m_szDirPath = value;
                // A new root discards the stored path sequence. The inner path is set before
                // GetPathRoot and RefreshFileList, which both read it.
                this.m_szDirPathSeq.Clear();
                
                this.SetTopDir(true);
                this.m_szInnerDirPath = this.m_szDirPath;
                this.m_szPathRoot = GetPathRoot(this.m_szInnerDirPath);
                this.RefreshFileList();
            }
        }
    }
}
