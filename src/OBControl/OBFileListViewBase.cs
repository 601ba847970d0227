/*
 * A control wrapping an OCListView that lists folder and file entries supplied by an
 * OBFileListDataBase. RefreshFileList clears the view and starts a 300 ms timer that copies newly
 * queued items from ItemsInQueue in batches. When the data object reports that all files are
 * queued, the timer stops and OnRefreshFinished fires. Rows with an index below SubDirsListCount
 * are treated as folders. Enter or double-click raises OnFileSelected, and multi-select mode uses
 * check boxes whose names GetSelectedFiles returns. A multi-mark column at index 1 exists only
 * when isMultiMarkEnable is true, so column creation, layout, resizing and relabelling all follow
 * that same order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon.Component;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.OBControl
{
    internal class OBFileListViewBase : Control
    {
        public enum EItemType
        {
            Folder,
            File
        }

        public delegate void CursorChangeEventHandler(object sender);

        public delegate void OnFileSelectedEventHandler(object sender, SelectEventArgs Args);

        public delegate void RefreshFinished();

        /// <summary>
        /// Called on every selection change so list navigation stops the screen saver; null skips
        /// the call.
        /// </summary>
        internal static GlobalObject.ScreenSaver.StopHandler StopScreenSaver;

        protected OCListView m_FileListView = new OCListView();
        protected bool m_bMultiSelected;
        /// <summary>
        /// Mirrors the inner list's Enabled state; SetFocus does nothing while it is false.
        /// </summary>
        protected bool m_bSelected = true;
        protected Color m_SelForeColor;
        protected Color m_SelBackColor;
        protected BorderStyle m_BorderStyle;
        private Timer m_tmr300ms;
        private OBFileListDataBase m_FileListData;
        /// <summary>
        /// Count of queued items already copied into the view; each tick copies from this index up
        /// to the current queue count.
        /// </summary>
        private int m_nAddedFilesNum;
        /// <summary>
        /// When false, ItemCheck forces folder rows to stay unchecked.
        /// </summary>
        private bool m_bFolderSelectable = true;


        public event CursorChangeEventHandler CursorChange;

        public event OnFileSelectedEventHandler OnFileSelected;

        public event RefreshFinished OnRefreshFinished;

        public override Font Font
        {
            get { return base.Font; }
            set
            {
                base.Font = value;
                m_FileListView.Font = value;
            }
        }

        public override bool Focused
        {
            // True if either the wrapper or the inner list has focus, since key presses move focus
            // into the inner list.
            get { return (m_FileListView.Focused || base.Focused); }
        }

        public bool Selected
        {
            get { return m_bSelected; }
            set
            {
                m_bSelected = value;
                if (m_bSelected)
                {
                    m_FileListView.Enabled = true;
                }
                else
                {
                    m_FileListView.Enabled = false;
                }
            }
        }

        public BorderStyle BorderStyle
        {
            get { return m_BorderStyle; }
            set { m_BorderStyle = value; }
        }

        public Color SelForeColor
        {
            get { return m_SelForeColor; }
            set { m_SelForeColor = value; }
        }

        public Color SelBackColor
        {
            get { return m_SelBackColor; }
            set { m_SelBackColor = value; }
        }

        public override Color BackColor
        {
            get { return base.BackColor; }
            set
            {
                base.BackColor = value;
                m_FileListView.BackColor = value;
            }
        }

        public override Color ForeColor
        {
            get { return base.ForeColor; }
            set
            {
                base.ForeColor = value;
                m_FileListView.ForeColor = value;
            }
        }

        /// <summary>
        /// Toggles the list's check boxes. SelectFile, SelectAllFile and click marking all do
        /// nothing unless this is set.
        /// </summary>
        public bool MultiSelected
        {
            get { return m_bMultiSelected; }
            set
            {
                m_bMultiSelected = value;
                if (m_bMultiSelected)
                {
                    m_FileListView.CheckBoxes = true;
                }
                else
                {
                    m_FileListView.CheckBoxes = false;
                }
            }
        }

        //=====================================
        // Methods
        //=====================================
        public int FocusIndex
        {
            // Last entry of the selected indices, or -1 with no selection; e.g. selected rows {2,
            // 5} give 5.
            get
            {
                int nIndex;

                ListView.SelectedIndexCollection indices = m_FileListView.SelectedIndices;
                nIndex = -1;
                if (indices.Count > 0)
                {
                    nIndex = indices[indices.Count - 1];
                }
                return nIndex;
            }
        }

        public bool isFolderSelectable
        {
            get { return m_bFolderSelectable; }
            set { m_bFolderSelectable = value; }
        }

        /// <summary>
        /// Widths are applied in column order. nMultiMarkLength is used only when the multi-mark
        /// column exists, otherwise the size width goes to column 1.
        /// </summary>
        public void SetLayout(int nNameLength, int nMultiMarkLength, int nSizeLength, int nDateLength, int nCommentLength)
        {
            int i = 0;

            m_FileListView.Columns[i++].Width = nNameLength;
            if (m_FileListData.isMultiMarkEnable)
            {
                m_FileListView.Columns[i++].Width = nMultiMarkLength;
            }
            m_FileListView.Columns[i++].Width = nSizeLength;
            m_FileListView.Columns[i++].Width = nDateLength;
            m_FileListView.Columns[i].Width = nCommentLength;
        }

        /// <summary>
        /// The refresh timer starts disabled; only RefreshFileList enables it.
        /// </summary>
        public OBFileListViewBase(OBFileListDataBase ListData)
        {
            m_tmr300ms = new Timer();
            m_tmr300ms.Interval = 300;
            m_tmr300ms.Enabled = false;
            m_tmr300ms.Tick += new EventHandler(m_tmr300ms_Tick);

            m_FileListData = ListData;

            m_FileListView.KeyDown += new KeyEventHandler(m_FileListView_KeyDown);
            m_FileListView.DoubleClick += new OCListView.DoubleClickEventHandler(m_FileListView_DoubleClick);
            m_FileListView.SelectedIndexChanged += new EventHandler(m_FileListView_SelectedIndexChanged);
            m_FileListView.ItemCheck += new ItemCheckEventHandler(m_FileListView_ItemCheck);
            m_FileListView.Click += new OCListView.ClickEventHandler(m_FileListView_Click);

            m_FileListView.View = View.Details;
            m_FileListView.CheckBoxes = false;
            m_FileListView.FullRowSelect = true;
            m_FileListView.Font = new Font(MMIConfig.DefAppFontType, MMIConfig.FileList_FontSize * (float)MMIConfig.ScreenStretch, FontStyle.Regular);

            // Icons are loaded only when both image files exist; they are added folder first, so
            // image index 0 is the folder and 1 is the file.
            if (File.Exists(Paths.Res.RePath("\\Common\\Image\\Folder.jpg")) && File.Exists(Paths.Res.RePath("\\Common\\Image\\File.jpg")))
            {
                m_FileListView.SmallImageList = new ImageList();
                m_FileListView.SmallImageList.ImageSize = new Size(20, 20);
                m_FileListView.SmallImageList.Images.Add(new Bitmap(Paths.Res.RePath("\\Common\\Image\\folder.jpg")));
                m_FileListView.SmallImageList.Images.Add(new Bitmap(Paths.Res.RePath("\\Common\\Image\\File.jpg")));
            }

            m_FileListView.Activation = ItemActivation.TwoClick;
            m_SelForeColor = Color.White;
            m_SelBackColor = Color.Blue;

            Controls.Add(m_FileListView);
            // Columns are created with width 0; OnResize or SetLayout gives them real widths
            // later.
            SetColumnFormat();

            Machine.Param.DoLanguageChange += new Machine.Param.LanguageChange(Param_DoLanguageChange);
        }

        /// <summary>
        /// Flips the check on the focused row. It does nothing unless multi-select is on, the list
        /// has rows and a row has focus.
        /// </summary>
        public void SelectFile()
        {
            if (!m_bMultiSelected)
                return;
            if (m_FileListView.Items.Count == 0)
                return;

            ListViewItem n_focusedItem = m_FileListView.FocusedItem;
            if (n_focusedItem == null)
                return;
            n_focusedItem.Checked = !n_focusedItem.Checked;

            m_FileListView.Focus();
        }

        /// <summary>
        /// Sets every file row's check to bSelect. Rows the data object reports as folders or
        /// unknown are skipped, whatever isFolderSelectable says.
        /// </summary>
        public void SelectAllFile(bool bSelect)
        {
            if (!m_bMultiSelected)
                return;

            OBFileListDataBase.EDataType n_eItemType = OBFileListDataBase.EDataType.Unknow;
            for (int nIndex = 0; nIndex < m_FileListView.Items.Count; nIndex++)
            {
                n_eItemType = m_FileListData.GetDataType(nIndex);
                if (n_eItemType == OBFileListDataBase.EDataType.Unknow || n_eItemType == OBFileListDataBase.EDataType.Folder)
                {
                    continue;
                }
                ListViewItem n_item = m_FileListView.Items[nIndex];
                n_item.Checked = bSelect;
            }
            m_FileListView.Focus();
        }

        /// <summary>
        /// Names come from the data object by row index, in list order; the result is empty when
        /// nothing is checked.
        /// </summary>
        public List<string> GetSelectedFiles()
        {
            List<string> n_saSelectedFiles = new List<string>();
            n_saSelectedFiles.Clear();

            for (int nIndex = 0; nIndex < m_FileListView.Items.Count; nIndex++)
            {
                ListViewItem n_item = m_FileListView.Items[nIndex];
                if (n_item.Checked)
                {
                    n_saSelectedFiles.Add(m_FileListData.GetName(nIndex));
                }
            }
            return n_saSelectedFiles;
        }

        /// <summary>
        /// Stops copying and empties the view, but leaves m_nAddedFilesNum as is; RefreshFileList
        /// resets it before the next load.
        /// </summary>
        public void DisableRefresh()
        {
            m_tmr300ms.Enabled = false;
            m_FileListView.Items.Clear();
        }

        /// <summary>
        /// Resetting the count to 0 makes the next tick re-add the queue from index 0, so the data
        /// object's queue must describe the new listing.
        /// </summary>
        public virtual void RefreshFileList()
        {
            m_FileListView.Items.Clear();
            m_nAddedFilesNum = 0;
            m_tmr300ms.Enabled = true;
        }

        /// <summary>
        /// Focuses the control and re-marks the last selected row as focused, selected and visible.
        /// With no rows or no selection it only takes focus.
        /// </summary>
        public virtual void SetFocus()
        {
            if (!m_bSelected)
                return;

            Focus();
            m_FileListView.Focus();
            if (m_FileListView.Items.Count <= 0)
                return;

            int n_nFocusIndex = FocusIndex;
            if (n_nFocusIndex < 0)
            {
                return;
            }
            m_FileListView.Items[n_nFocusIndex].Focused = true;
            m_FileListView.Items[n_nFocusIndex].Selected = true;
            m_FileListView.EnsureVisible(n_nFocusIndex);
            m_FileListView.Update();
        }

        /// <summary>
        /// Clears the current selection, then picks the first row whose first column text equals
        /// szItemName. If no row matches, row 0 is focused, e.g. a missing name lands on the first
        /// row.
        /// </summary>
        public virtual void SetFocus(string szItemName)
        {
            if (!m_bSelected)
                return;

            Focus();
            m_FileListView.Focus();
            if (m_FileListView.Items.Count <= 0)
                return;

            int n_nFocusIndex = FocusIndex;
            if (n_nFocusIndex >= 0)
            {
                m_FileListView.Items[n_nFocusIndex].Focused = false;
                m_FileListView.Items[n_nFocusIndex].Selected = false;
            }

            int n_nNewFocusIndex = 0;
            int n_nfCount = m_FileListView.Items.Count;
            for (int n_dwIndex = 0; n_dwIndex < n_nfCount; n_dwIndex++)
            {
                if (m_FileListView.Items[n_dwIndex].SubItems[0].Text == szItemName)
                {
                    n_nNewFocusIndex = n_dwIndex;
                    break;
                }
            }

            m_FileListView.Items[n_nNewFocusIndex].Focused = true;
            m_FileListView.Items[n_nNewFocusIndex].Selected = true;
            m_FileListView.EnsureVisible(n_nNewFocusIndex);
            m_FileListView.Update();
        }

        //***************************************
        //Private methods         
        //***************************************
        protected void SetColumnFormat()
        {
            m_FileListView.Columns.Add(ResMap.Lookup("MMI::FileMgr::Name"), 0, HorizontalAlignment.Left);
            if (m_FileListData.isMultiMarkEnable)
            {
                m_FileListView.Columns.Add(ResMap.Lookup("MMI::FileMgr::MultiPath"), 0, HorizontalAlignment.Left);
            }
            m_FileListView.Columns.Add(ResMap.Lookup("MMI::FileMgr::Size"), 0, HorizontalAlignment.Left);
            m_FileListView.Columns.Add(ResMap.Lookup("MMI::FileMgr::Date"), 0, HorizontalAlignment.Left);
            m_FileListView.Columns.Add(ResMap.Lookup("MMI::FileMgr::Comment"), 0, HorizontalAlignment.Left);
        }

        //*******************************************
        //=====================================
        // Override base class methods
        //===================================== 
        protected override void Dispose(bool disposing)
        {
            // Clears the inner list's items and columns before the base control disposes.
            m_FileListView.Clear();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Key presses on the wrapper move focus to the inner list so it handles later keys.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            m_FileListView.Focus();
            base.OnKeyDown(e);
        }

        /// <summary>
        /// The inner list always fills the whole control, and column widths are recomputed for the
        /// new width.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            m_FileListView.Location = new Point(0, 0);
            m_FileListView.Size = new Size(Width, Height);
            m_FileListView.ForeColor = ForeColor;
            m_FileListView.BackColor = BackColor;
            ResizeColumsWidth();
            base.OnResize(e);
        }


        private void m_tmr300ms_Tick(object sender, EventArgs e)
        {
            // An empty queue means the data object has produced nothing yet, so the tick waits.
            int n_nNumInQueue = m_FileListData.ItemsInQueue.Count;
            if (n_nNumInQueue == 0)
            {
                return;
            }

            // No new items since the last tick: finish only once the data says all files are
            // queued, otherwise keep polling.
            if (m_nAddedFilesNum == n_nNumInQueue)
            {
                if (m_FileListData.isAllFileInQueue)
                {
                    m_FileListData.DisableRefresh();
                    if (OnRefreshFinished != null)
                    {
                        OnRefreshFinished();
                    }
                    m_tmr300ms.Enabled = false;
                }
                return;
            }

            // BeginUpdate/EndUpdate add the whole batch with one repaint; e.g. with 40 added and
            // 65 queued, items 40 to 64 are added and the count becomes 65.
            m_FileListView.BeginUpdate();
            for (int i = m_nAddedFilesNum; i < n_nNumInQueue; ++i)
            {
                m_FileListView.Items.Add(m_FileListData.ItemsInQueue[i]);
            }
            m_FileListView.EndUpdate();
            m_nAddedFilesNum = n_nNumInQueue;
        }

        void ResizeColumsWidth()
        {
            // Available width is the list width minus 21 and minus two border widths. Configured
            // name, size, time and comment widths are scaled by HStretch. The multi width, when
            // used, is inserted at index 1 unscaled. Columns keep their width while the running
            // sum stays below the available width. The column that reaches it is shortened by the
            // overflow, and later columns get 0. E.g. available 500 and widths 200, 100, 150, 120:
            // the sums 200, 300 and 450 fit, and 570 cuts the comment column to 50.
            int n_nWidth = m_FileListView.Width - 21; //20 is scroll Bar width
            int n_nListLength;
            List<int> n_FillListLength;
            Size n_sApply;
            int n_nAccWidth;
            int j;

            n_sApply = SystemInformation.BorderSize;
            n_nListLength = n_nWidth - (n_sApply.Width * 2);

            // Too narrow for any column: existing widths are left unchanged.
            if (n_nListLength < 0)
            {
                return;
            }

            n_FillListLength = new List<int>() {
                MMIConfig.FileListLength_Name,
                MMIConfig.FileListLength_Size,
                MMIConfig.FileListLength_Time,
                MMIConfig.FileListLength_Comment
            };

            for (int i = 0; i < n_FillListLength.Count; i++)
            {
                n_FillListLength[i] = (int)(n_FillListLength[i] * ReLayout.HStretch);
            }

            if (m_FileListData.isMultiMarkEnable)
            {
                n_FillListLength.Insert(1, MMIConfig.FileListLength_Multi);
            }

            n_nAccWidth = 0;
            for (int i = 0; i < m_FileListView.Columns.Count; i++)
            {
                n_nAccWidth += n_FillListLength[i];
                if (n_nAccWidth < n_nListLength)
                {
                    m_FileListView.Columns[i].Width = n_FillListLength[i];
                }
                else
                {
                    m_FileListView.Columns[i].Width = n_FillListLength[i] - (n_nAccWidth - n_nListLength);
                    for (j = i + 1; j < m_FileListView.Columns.Count; ++j)
                    {
                        m_FileListView.Columns[j].Width = 0;
                    }
                    return;
                }
            }

        }
        
        void m_FileListView_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // Rows below SubDirsListCount are folders; checking them is vetoed when folders are
            // not selectable.
            if (e.Index < m_FileListData.SubDirsListCount && !m_bFolderSelectable)
            {
                e.NewValue = CheckState.Unchecked;
            }
        }


        /// <summary>
        /// Uses the last selected row. Its text is the name, and the type is Folder when the index
        /// is below SubDirsListCount, otherwise File. Nothing is raised without a selection or
        /// subscribers.
        /// </summary>
        private void ListViewFileSelect()
        {
            string n_szItemName;
            EItemType n_eItemType;

            int nIndex = FocusIndex;
            if (nIndex == -1)
            {
                return;
            }

            //focused file name...
            if (OnFileSelected != null)
            {
                n_szItemName = m_FileListView.Items[nIndex].Text;
                n_eItemType = EItemType.File;

                if (nIndex < m_FileListData.SubDirsListCount)
                {
                    n_eItemType = EItemType.Folder;
                }
                SelectEventArgs Args = new SelectEventArgs(n_szItemName, n_eItemType);

                OnFileSelected(this, Args); //now let the caller known which file or folder selected..
            }
        }

        /// <summary>
        /// Every selection move notifies CursorChange listeners and stops the screen saver.
        /// </summary>
        private void m_FileListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (CursorChange != null)
            {
                CursorChange(this);
            }

            if (StopScreenSaver != null)
            {
                StopScreenSaver();
            }
        }

        /// <summary>
        /// for MultiFile Mark
        /// </summary>
        void m_FileListView_Click(object sender, MouseEventArgs e)
        {
            if (!MultiSelected)
                return;

            if (e.X < 20)
                return;

            int n_nFocusIndex = FocusIndex;

            if (n_nFocusIndex < 0)
            {
                return;
            }

            bool n_bMark = m_FileListView.Items[n_nFocusIndex].Checked;
            m_FileListView.Items[n_nFocusIndex].Checked = !n_bMark;
        }

        void m_FileListView_KeyDown(object sender, KeyEventArgs e)
        {
            Keys n_eKey = e.KeyCode;

            // Only Enter selects; other keys keep the list's default handling.
            if (n_eKey != Keys.Enter)
                return;

            ListViewFileSelect();
        }

        void m_FileListView_DoubleClick(object sender, MouseEventArgs e)
        {
            ListViewFileSelect();
        }

        /// <summary>
        /// Relabels the columns in the same order SetColumnFormat created them; it does nothing
        /// before any columns exist.
        /// </summary>
        void Param_DoLanguageChange()
        {
            if (m_FileListView.Columns.Count == 0)
                return;

            int i = 0;
            m_FileListView.Columns[i++].Text = ResMap.Lookup("MMI::FileMgr::Name");
            if (m_FileListData.isMultiMarkEnable)
            {
                m_FileListView.Columns[i++].Text = ResMap.Lookup("MMI::FileMgr::MultiPath");
            }
            m_FileListView.Columns[i++].Text = ResMap.Lookup("MMI::FileMgr::Size");
            m_FileListView.Columns[i++].Text = ResMap.Lookup("MMI::FileMgr::Date");
            m_FileListView.Columns[i].Text = ResMap.Lookup("MMI::FileMgr::Comment");
        }

        /// <summary>
        /// Carries the selected name and whether it is a folder or a file; it does not derive from
        /// EventArgs.
        /// </summary>
        public class SelectEventArgs
        {
            public string Name;
            public EItemType Type;

            public SelectEventArgs(string szName, EItemType type)
            {
                Name = szName;
                Type = type;
            }
        }
    }
}
