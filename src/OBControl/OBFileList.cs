/*
 * Shows one directory's subfolders and files in a details ListView, lets the user step into and
 * back out of subfolders, check rows, and delete, rename or copy files. RefreshFileList first
 * stops any earlier load, then has OBFileListData read the folder and add the folder rows at once.
 * A background thread then builds the file rows into a queue, and a 300 ms timer moves queued rows
 * into the view until every file is shown. View rows and data entries share one index: folder rows
 * come first, then files, so GetItemType, GetFileName and the delete code can all take a row
 * index. A separate one-second timer checks the USB mounts and reloads when the listed USB disk
 * goes away. In bBackupMode the path, filter and navigation stack are saved after each load so
 * RestorePathandStatus can bring them back.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Collections.Generic;
using System.IO;           
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.Install_Backup;
using Calleno.OpenCNC;
using static Calleno.OpenCNC.Cnc;
using Calleno.OpenCNC.Threading;

namespace Calleno.MMICommon.OBControl
{
    public class OBFileList : Control
    {
        #region EventArgs

        /// <summary>
        /// Carries the row index of the cursor or activated row to handlers, and two restore flags
        /// that only the selection-change handler sets, and only in internal-disk mode.
        /// </summary>
        public class SelectEventArgs : EventArgs
        {
            /// <summary>
            /// Row index in m_FileListView, which is also the index into OBFileListData because
            /// folder rows come first; it is -1 when nothing is selected.
            /// </summary>
            public int m_SelectItem;

            public SelectEventArgs( int nSelectItem )
            {
                m_SelectItem = nSelectItem;
            }

            /// <summary>
            /// Set to true only by m_FileListView_SelectedIndexChanged when SB.bInternalDisk is on:
            /// row 1 sets bRestoreDiskC, row 2 sets bRestoreDiskA.
            /// </summary>
            public bool bRestoreDiskC = false;
            public bool bRestoreDiskA = false;
        }

        #endregion

        #region Delegate

        public delegate void CursorChangeEventHandler( object sender, SelectEventArgs e );

        public delegate void OnFileSelectedEventHandler( object sender, SelectEventArgs e );

        /// <summary>
        /// Raised from AddFileListItem_Tick once the last queued file row is in the view, so a
        /// handler sees the full list.
        /// </summary>
        public delegate void RefreshFinished();

        /// <summary>
        /// Raised at the very start of RefreshFileList, before the old rows are cleared.
        /// </summary>
        public delegate void RefreshStart();

        public delegate void DoChangeToExternalControl();

        #endregion

        #region Event

        public event CursorChangeEventHandler CursorChange;
        public event OnFileSelectedEventHandler OnFileSelected;
        public event RefreshFinished OnRefreshFinished;
        public event RefreshStart OnRefreshStart;
        /// <summary>
        /// A public delegate field, not an event, so assigning it replaces any earlier handler; it
        /// is invoked when the ".." row is activated while at the top directory.
        /// </summary>
        public DoChangeToExternalControl ChangeToExternalControl;

        /// <summary>
        /// Static, so one handler serves every instance; it is invoked on each selection change in
        /// any file list.
        /// </summary>
        internal static Calleno.MMICommon.GlobalObject.ScreenSaver.StopHandler StopScreenSaver;

        #endregion

        #region Public Member

        /// <summary>
        /// Also writes the value into the data object's isMultiMark, so the two flags stay the
        /// same.
        /// </summary>
        public bool	                isMarkMulti
	    {
		    get { return m_isMarkMulti; }
		    set
            { 
                m_isMarkMulti = value;
                m_FileListArray.isMultiMark =value;
            }
	    }

        /// <summary>
        /// When true, SetPathFilter and each RefreshFileList that finishes without an exception
        /// snapshot the path state for RestorePathandStatus.
        /// </summary>
        public bool bBackupMode = false;

        /// <summary>
        /// Sets m_bHasMultiCol so CreateFileListItem and InsertFileListItem add a matching sub item
        /// at position 1 for rows built after this call, then inserts the header at column 1 and
        /// re-lays out the widths.
        /// </summary>
        public void AddMultiCol()
        {
            m_bHasMultiCol = true;
            ColumnHeader multiColHeader = new ColumnHeader();
            multiColHeader.Text = ResMap.Lookup( "MMI::FileMgr::MultiPath" );
            multiColHeader.TextAlign = HorizontalAlignment.Center;
            m_FileListView.Columns.Insert( 1, multiColHeader );
            ResizeColumsWidth();
        }

        public override Font Font
        {
            set
            {
                base.Font = value;
                m_FileListView.Font = value;
            }
            get
            {
                return base.Font;
            }
        }

        /// <summary>
        /// True when either the inner list or the wrapper control holds focus, since key input
        /// usually lands on the inner list.
        /// </summary>
        public override bool Focused
        {
            get
            {
                return ( m_FileListView.Focused || base.Focused );
            }
        }

        /// <summary>
        /// Turning this off disables the inner list, and SetFocus then returns without doing
        /// anything.
        /// </summary>
        public bool Selected
        {
            get
            {
                return m_bSelected;
            }
            set
            {
                m_bSelected = value;
                if ( m_bSelected )
                {
                    m_FileListView.Enabled = true;
                }
                else
                {
                    m_FileListView.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Does nothing until BackupPathandStatus has stored a path, because the backup path starts
        /// empty. It does not reload the list, so the caller has to call RefreshFileList
        /// afterwards.
        /// </summary>
        public void RestorePathandStatus()
        {
            if ( m_szInnerDirPathBackup.Length == 0 )
                return;
            // Restores the stack from the saved copy rather than sharing the list, so later
            // navigation cannot change the backup.
            m_szInnerDirPath = m_szInnerDirPathBackup;
            m_szFilter = m_szFilterBackup;
            m_szDirPathSeq.Clear();
            m_szDirPathSeq.AddRange( m_szDirPathSeqBackup );
            m_bTopDir = m_bTopDirBackup;
            m_nCurSubDirLevel = m_nCurSubDirLevelBackup;
        }

        /// <summary>
        /// Setting a path resets navigation to the top and reloads. For example, "\\USBDisk2\\NC"
        /// gives root "USBDisk2" and m_bIsUSB true, which lets the USB timer watch that mount.
        /// </summary>
        public virtual string DirPath
        {
            set
            {
                m_szDirPath = value;
                m_szDirPathSeq.Clear();
                SetTopDir( true );
                // Goes through InnerDirPath so a trailing backslash is trimmed before GetPathRoot
                // and the reload use it.
                InnerDirPath = m_szDirPath;
                m_szPathRoot = GetPathRoot( InnerDirPath );
                m_bIsUSB = m_szPathRoot.StartsWith( "USBDisk" );
                RefreshFileList();
            }
            get
            {
                return m_szDirPath;
            }
        }

        public string InnerDirPath
        {
            set
            {
                m_szInnerDirPath = value;
                // Trims one trailing backslash, but never from a one-character path: "\\NC\\"
                // becomes "\\NC", while "\\" stays as it is.
                if ( m_szInnerDirPath.Length > 1 && m_szInnerDirPath.Substring( m_szInnerDirPath.Length - 1, 1 ) == "\\" )
                    m_szInnerDirPath = m_szInnerDirPath.Substring( 0, m_szInnerDirPath.Length - 1 );
            }
            get
            {
                return m_szInnerDirPath;
            }
        }

        public string Filter
        {
            set
            {
                // An empty filter is ignored and keeps the old one; any other value reloads the
                // list straight away.
                if ( value.Length > 0 )
                {
                    m_szFilter = value;
                    RefreshFileList();
                }
            }
            get { return m_szFilter; }
        }


        public BorderStyle BorderStyle
        {
            set
            {
                m_BorderStyle = value;
            }
            get
            {
                return m_BorderStyle;
            }
        }

        public Color SelForeColor
        {
            set { m_SelForeColor = value; }
            get { return m_SelForeColor; }
        }

        public EMarkItemType MarkItemType
        {
            set { m_MarkItemType = value; }
            get { return m_MarkItemType; }
        }

        public Color SelBackColor
        {
            set { m_SelBackColor = value; }
            get { return m_SelBackColor; }
        }

        public override Color BackColor
        {
            set
            {
                base.BackColor = value;
                m_FileListView.BackColor = value;
            }
            get
            {
                return base.BackColor;
            }
        }

        public override Color ForeColor
        {
            set
            {
                base.ForeColor = value;
                m_FileListView.ForeColor = value;
            }
            get
            {
                return base.ForeColor;
            }
        }

        /// <summary>
        /// Check boxes are the multi-selection: GetSelectedFiles, DeleteCheckedFile and
        /// DoDeleteCheckedFiles all read Checked.
        /// </summary>
        public bool MultiSelected
        {
            set
            {
                m_bMultiSelected = value;
                if ( m_bMultiSelected )
                    m_FileListView.CheckBoxes = true;
                else
                    m_FileListView.CheckBoxes = false;
            }
            get { return m_bMultiSelected; }
        }

        /// <summary>
        /// Returns the text of the first selected row, or "" when none is selected. With
        /// ShowExtName off, that text has no extension.
        /// </summary>
        public string FocusItemName
        {
            get
            {
                if ( m_FileListView.SelectedIndices.Count == 0 )
                {
                    return "";
                }

                int nSelectedIndex = m_FileListView.SelectedIndices[ 0 ];
                ListViewItem listViewItem = m_FileListView.Items[ nSelectedIndex ];
                return listViewItem.Text;
            }
        }

        /// <summary>
        /// The setter clamps to the range 0 to Count-1; for example, with 3 folders and 5 files a
        /// value of 10 becomes 7. It then focuses the list and selects that row.
        /// </summary>
        public int FileIndex
        {
            set
            {
                if ( m_FileListView != null )
                {
                    m_nFileIndex = value;
                    if ( m_nFileIndex > m_nSubDirsCount + m_nFilesCount - 1 )
                        m_nFileIndex = m_nSubDirsCount + ( int )m_nFilesCount - 1;
                    if ( m_nFileIndex < 0 )
                        m_nFileIndex = 0;
                    m_FileListView.Focus();
                    m_FileListView.Items[ m_nFileIndex ].Selected = true;
                }
            }
            // Reads the selection rather than m_nFileIndex, so it returns -1 when no row is
            // selected.
            get { return ListViewIndexValue(); }
        }

        /// <summary>
        /// Built from the counts taken at the last load; DisableRefresh sets both to zero, so they
        /// read 0 while a reload is in progress.
        /// </summary>
        public long Count
        {
            get { return m_nSubDirsCount + m_nFilesCount; }
        }

        public long SubDirsCount
        {
            get { return m_nSubDirsCount; }
        }

        public long FilesCount
        {
            get { return m_nFilesCount; }
        }

        /// <summary>
        /// Read by UpdateitemsQueue when rows are built and by the delete code when paths are
        /// built, so a change shows only after the next RefreshFileList.
        /// </summary>
        public bool ShowExtName
        {
            set { m_bShowExtName = value; }
            get { return m_bShowExtName; }
        }

        /// <summary>
        /// Forwarded to the data object; RefreshFileList adds folder rows only when this is true.
        /// </summary>
        public virtual bool ShowSubDir
        {
            set
            {
                m_bShowSubDir = value;
                m_FileListArray.SetShowSubDir( m_bShowSubDir );
            }
            get
            {
                return m_bShowSubDir;
            }
        }

        /// <summary>
        /// Finds the column by its current localized header text. If no header matches, nothing is
        /// changed; Param_DoLanguageChange relabels the headers, so the lookup keeps working after
        /// a language change.
        /// </summary>
        public int NameLength
        {
            set
            {
                for ( int i = 0; i < m_FileListView.Columns.Count; i++ )
                {
                    ColumnHeader CH = m_FileListView.Columns[ i ];
                    if ( CH.Text == ResMap.Lookup( "MMI::FileMgr::Name" ) )
                    {
                        CH.Width = value;
                        break;
                    }
                }
            }
        }

        public int SizeLength
        {
            set
            {
                for ( int i = 0; i < m_FileListView.Columns.Count; i++ )
                {
                    ColumnHeader CH = m_FileListView.Columns[ i ];
                    if ( CH.Text == ResMap.Lookup( "MMI::FileMgr::Size" ) )
                    {
                        CH.Width = value;
                        break;
                    }
                }
            }
        }

        public int DateLength
        {
            set
            {
                for ( int i = 0; i < m_FileListView.Columns.Count; i++ )
                {
                    ColumnHeader CH = m_FileListView.Columns[ i ];
                    if ( CH.Text == ResMap.Lookup( "MMI::FileMgr::Date" ) )
                    {
                        CH.Width = value;
                        break;
                    }
                }
            }
        }

        public int CommentLength
        {
            set
            {
                for ( int i = 0; i < m_FileListView.Columns.Count; i++ )
                {
                    ColumnHeader CH = m_FileListView.Columns[ i ];
                    if ( CH.Text == ResMap.Lookup( "MMI::FileMgr::Comment" ) )
                    {
                        CH.Width = value;
                        break;
                    }
                }
            }
        }

        public string BackAction
        {
            set { m_szBackAction = value; }
        }

        /// <summary>
        /// Only true does anything: it (re)loads the images. False leaves the current image list in
        /// place.
        /// </summary>
        public bool ShowItemImage
        {
            set
            {
                if ( value == true )
                    SetItemImageList();
            }
        }

        /// <summary>
        /// When false, m_FileListView_ItemCheck forces every non-file row back to unchecked, and
        /// SelectFile warns instead of checking a folder.
        /// </summary>
        public bool DirSelectable
        {
            set
            {
                m_bDirSelectable = value;
            }
        }

        #endregion

        #region TypeCast
        /// <summary>
        /// Each value is an index into SmallImageList, and SetItemImageList adds the images in
        /// exactly this order.
        /// </summary>
        public enum EItemImageType
        {
            Folder = 0
            , TxtFile = 1
            , FolderOfMainProgram = 2
            , TxtFileOfMainProgram = 3
        }

        public enum ESort
        {
            Name
            , Size
            , Date
        }

        /// <summary>
        /// PlayModeRecordFile makes MarkListItem color rows whose file has a record file.
        /// </summary>
        public enum EMarkItemType
        {
            Default
            , PlayModeRecordFile
        }
        #endregion

        #region Protected Member

        protected const int OBFL_PAGEROWS = 200;	// 一次讀檔數量
        /// <summary>
        /// Mount slots checked by the USB timer: slot 0 is "\\USBDisk" and slots 1 to 8 are
        /// "\\USBDisk2" to "\\USBDisk9".
        /// </summary>
        private const int USB_Count = 9;

        /// <summary>
        /// Set by DirPath and SetPathFilter, and cleared on descending into a subfolder. While it
        /// is false, activating row 0 means going back one level; it is also passed to the data
        /// object on each load.
        /// </summary>
        protected bool m_bTopDir = true;
        protected string m_szDirPath = "\\";
        protected string m_szInnerDirPath = "\\";
        protected string m_szFilter = "*.*";
        /// <summary>
        /// A file with exactly this name gets no row, and AddFileListItem_Tick leaves it out when
        /// deciding whether loading is finished.
        /// </summary>
        protected string m_szHideFileName;
        protected int m_nSubDirsCount = 0;
        protected long m_nFilesCount = 0;
        protected int m_nFileIndex = 0;
        protected int m_nSubDirLevelCnt;
        protected bool m_bMultiSelected;
        protected bool m_bShowSubDir;
        protected bool m_bHasMultiCol;
        protected bool m_bDirSelectable;
        protected BorderStyle m_BorderStyle = BorderStyle.Fixed3D;
        protected Color m_SelForeColor = Color.White;
        protected Color m_SelBackColor = Color.Blue;
        /// <summary>
        /// Stack of parent paths: each descent pushes the current path and each back step pops it.
        /// Popping the last entry returns to the top directory.
        /// </summary>
        protected List<string> m_szDirPathSeq = new List<string>();
        protected string m_szPathRoot = "";
        protected EMarkItemType m_MarkItemType;

        protected bool m_bShowExtName = true;
        protected bool m_bSelected = true;
        private bool m_isMarkMulti = false;

        protected ListView m_FileListView = new ListView();
        /// <summary>
        /// Name to focus once its row arrives during the background fill. SetFocus(string) sets it,
        /// and AddFileList clears it after a match, as does CancelAutoFocus.
        /// </summary>
        private string m_szAutoFocusName = "";
        /// <summary>
        /// Holds SubDirList and FileList in row order; every row index below SubDirList.Count is a
        /// folder.
        /// </summary>
        private OBFileListData m_FileListArray = new OBFileListData();
        private RecordFileMgr m_RecordFileMgr = new RecordFileMgr();

        private string m_szBackAction = "";
        private string m_szInnerDirPathBackup = "";
        private string m_szFilterBackup = "";
        private List<string> m_szDirPathSeqBackup = new List<string>();
        /// <summary>
        /// The background thread checks this for each file, so DisableRefresh clears it before Join
        /// to make the thread stop early.
        /// </summary>
        private bool m_bEnableRefresh = false;
        private MMI_Thread m_Thread;

        /// <summary>
        /// Windows Forms timers tick on the UI thread, so their handlers may touch the ListView
        /// directly.
        /// </summary>
        protected System.Windows.Forms.Timer m_tmrUpdateUSBIcon = new System.Windows.Forms.Timer();
        protected System.Windows.Forms.Timer m_tmrAddItemToListview = new System.Windows.Forms.Timer();
        /// <summary>
        /// Last seen presence of each mount, compared by updateUSBState to detect insertion or
        /// removal.
        /// </summary>
        private bool[] m_bPreUSBExist;
        private bool m_bIsUSB;

        /// <summary>
        /// Filled by the background thread and drained in order by AddFileList, which uses
        /// m_nAddedFilesNum as its read position.
        /// </summary>
        private List<ListViewItem> m_itemsInQueue = new List<ListViewItem>();

        /// <summary>
        /// Depth below the top directory. It is compared with m_nSubDirLevelCnt only when a
        /// non-zero limit was set.
        /// </summary>
        private int m_nCurSubDirLevel = 0;
        private bool m_bEnableDirLevelLimit = false;
        private bool m_bTopDirBackup = true;
        private int m_nCurSubDirLevelBackup = 0;
        #endregion

        #region Public Function

        public OBFileList()
        {
            // Inner list events are routed to private handlers, which turn them into this
            // control's own events.
            m_FileListView.ItemActivate += new System.EventHandler( m_FileListView_ItemActivate );
            m_FileListView.SelectedIndexChanged += new System.EventHandler( m_FileListView_SelectedIndexChanged );
            m_FileListView.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler( m_FileListView_ItemCheck );
            m_FileListView.View = View.Details;
            m_FileListView.CheckBoxes = false;
            m_FileListView.FullRowSelect = true;
            m_FileListView.Font = new Font( MMIConfig.DefAppFontType, MMIConfig.FileList_FontSize * ( float )MMIConfig.ScreenStretch, FontStyle.Regular );
            m_FileListView.Activation = ItemActivation.TwoClick;

            m_bEnableRefresh = false;
            m_MarkItemType = EMarkItemType.Default;
            Controls.Add( m_FileListView );
            // Columns start with zero width; OnResize calls ResizeColumsWidth, which gives them
            // their real widths.
            m_FileListView.Columns.Add( ResMap.Lookup( "MMI::FileMgr::Name" ), 0, HorizontalAlignment.Left );
            m_FileListView.Columns.Add( ResMap.Lookup( "MMI::FileMgr::Size" ), 0, HorizontalAlignment.Left );
            m_FileListView.Columns.Add( ResMap.Lookup( "MMI::FileMgr::Date" ), 0, HorizontalAlignment.Left );
            m_FileListView.Columns.Add( ResMap.Lookup( "MMI::FileMgr::Comment" ), 0, HorizontalAlignment.Left );

            m_tmrUpdateUSBIcon.Interval = 1000;
            m_tmrUpdateUSBIcon.Enabled = false;
            m_tmrUpdateUSBIcon.Tick += new EventHandler( UpdateUSB_Tick );

            m_tmrAddItemToListview.Interval = 300;
            m_tmrAddItemToListview.Enabled = false;
            m_tmrAddItemToListview.Tick += new EventHandler( AddFileListItem_Tick );

            // Takes an initial snapshot of every mount, so the first timer tick reports only
            // changes made after construction.
            m_bPreUSBExist = new bool[ USB_Count ];
            for ( int i = 0; i < USB_Count; i++ )
            {
                updateUSBState( i );
            }

            // Relabels the column headers whenever the machine language changes.
            Machine.Param.DoLanguageChange += Param_DoLanguageChange;
        }

        /// <summary>
        /// Toggles the check on the focused row in multi-select mode. A folder shows a warning when
        /// folders are not selectable, and the ".." row is never toggled.
        /// </summary>
        public void SelectFile()
        {
            if ( m_bMultiSelected && m_FileListView.Items.Count > 0 )
            {
                ListViewItem tmpLVI = m_FileListView.FocusedItem;
                string type = GetItemType( tmpLVI.Index );
                if ( m_bDirSelectable == false && type == "SubDir" )
                {
                    ShowMessageBox.Show( ResMap.Lookup( "MMI::Program::ExeActionByFolderMgr" ), ResMap.Lookup( "OCBrowser::WarningMsgBoxTitle" ) );
                }
                else
                {
                    if ( tmpLVI.Text != ".." )
                    {
                        tmpLVI.Checked = !tmpLVI.Checked;
                        m_FileListView.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// Starts at row 1, so row 0 is never checked here; m_FileListView_ItemCheck also keeps row
        /// 0 unchecked. Folder rows are skipped unless DirSelectable is on, and nothing happens
        /// outside multi-select mode.
        /// </summary>
        public void SelectAllFile( bool bSelect )
        {
            if ( m_bMultiSelected )
            {
                for ( int i = 1; i < m_FileListView.Items.Count; i++ )
                {
                    string type = GetItemType( i );
                    if ( m_bDirSelectable || ( type != "SubDir" ) )
                    {
                        ListViewItem tmpLVI = m_FileListView.Items[ i ];
                        tmpLVI.Checked = bSelect;
                    }
                }
                m_FileListView.Focus();
            }
        }

        /// <summary>
        /// Returns the data-side names of all checked rows in row order, so the names keep their
        /// extension even when the rows hide it.
        /// </summary>
        public List<string> GetSelectedFiles()
        {
            List<string> szSelectedFiles = new List<string>();

            for ( int i = 0; i < m_FileListView.Items.Count; i++ )
            {
                ListViewItem tmpLVI = m_FileListView.Items[ i ];
                if ( tmpLVI.Checked )
                {
                    szSelectedFiles.Add( this.GetFileName( i ) );
                }
            }
            return szSelectedFiles;
        }

        #region GetItemInfo
        /// <summary>
        /// Returns the type string of a row index; other methods compare it with "SubDir" and
        /// "File".
        /// </summary>
        public virtual string GetItemType( int nIndex )
        {
            return m_FileListArray.GetItemType( nIndex );
        }

        public virtual string GetFileName( int nIndex )
        {
            return m_FileListArray.GetFileName( nIndex );
        }

        public virtual string GetFileSize( int nIndex )
        {
            return m_FileListArray.GetFileSize( nIndex );
        }

        public virtual string GetFileDate( int nIndex )
        {
            return m_FileListArray.GetFileDate( nIndex );
        }
        

        #endregion

        #region Select File Control
        /// <summary>
        /// Checks for the destination before copying, so a row is inserted only when the copy
        /// created a new file. InsertFileListItem builds the row from InnerDirPath plus the
        /// destination's file name.
        /// </summary>
        public void CopyFile( string szSrc, string szDst )
        {
            try
            {
                bool exist = File.Exists( szDst );
                bool status = DiskUI.m_FileCopyBox.CopyTo( szSrc, szDst, true, true );
                if ( status && exist == false )
                    InsertFileListItem( m_FileListView, Path.GetFileName( szDst ) );
            }
            catch ( IOException e )
            {
                ShowMessageBox.Show( e.Message );
            }
        }

        /// <summary>
        /// Uses the same rule as CopyFile: a row is added only if the merge succeeded and the
        /// destination file did not exist before.
        /// </summary>
        public void MergeHugeNc( string szSrc, string szDst )
        {
            try
            {
                bool exist = File.Exists( szDst );
                bool status = DiskUI.m_FileCopyBox.MergeHugeNc( szSrc, szDst, true );
                if ( status && exist == false )
                    InsertFileListItem( m_FileListView, Path.GetFileName( szDst ) );
            }
            catch ( IOException e )
            {
                ShowMessageBox.Show( e.Message );
            }
        }

        /// <summary>
        /// Asks once for all checked rows, deletes them, then reselects the old index, or the last
        /// row if the list became shorter. For example, with old index 7 and 3 rows left, row 2 is
        /// selected.
        /// </summary>
        public void DeleteCheckedFile()
        {
            ListViewItem tmpLVI;
            int i;

            int selectedIndex = 0;
            int checkedCnt = 0;

            // Read before deletion, because removing rows changes which indices are selected.
            selectedIndex = this.ListViewIndexValue();

            for ( i = 0; i < m_FileListView.Items.Count; i++ )
            {
                tmpLVI = m_FileListView.Items[ i ];
                if ( tmpLVI.Checked == true )
                    checkedCnt = checkedCnt + 1;
            }

            // Nothing is asked or deleted when no row is checked.
            if ( checkedCnt > 0 )
            {
                string szMessage;
                Frm_MMIMessageBox.InputButton buttonModeSelect = Frm_MMIMessageBox.InputButton.YesNo;
                try
                {
                    szMessage = ResMap.Lookup( "MMI::Program::DelFileCheck" ) + "?";
                    if ( ShowMessageBox.Show( szMessage, ResMap.Lookup( "MMI::FileMgr::Title" ), buttonModeSelect ) == DialogResult.Yes )
                    {
                        DoDeleteCheckedFiles();
                        if ( m_FileListView.Items.Count > selectedIndex )
                        {
                            m_FileListView.Items[ selectedIndex ].Focused = true;
                            m_FileListView.Items[ selectedIndex ].Selected = true;
                        }
                        else if ( m_FileListView.Items.Count >= 1 )
                        {
                            m_FileListView.Items[ m_FileListView.Items.Count - 1 ].Focused = true;
                            m_FileListView.Items[ m_FileListView.Items.Count - 1 ].Selected = true;
                        }
                        m_FileListView.Update();
                    }
                } 
                catch ( IOException e )
                {
                    ShowMessageBox.Show( e.Message );
                }
            }
        }

        /// <summary>
        /// Works in two passes. The first pass deletes on disk; the second walks backwards and
        /// removes each checked row and its data entry. Files in use are skipped in both passes
        /// unless the folder is Paths.Dir.Macro.
        /// </summary>
        public virtual void DoDeleteCheckedFiles()
        {
            if ( m_bMultiSelected )
            {
                FileInfo fiFileInfo;
                int i;
                ListViewItem tmpLVI;

                for ( i = 0; i < m_FileListView.Items.Count; i++ )
                {
                    tmpLVI = m_FileListView.Items[ i ];
                    // Builds the full path from the row text, or from the data name when
                    // extensions are hidden, because the row text then lacks the extension.
                    string fileName = m_szInnerDirPath + "\\" + ( m_bShowExtName ? tmpLVI.Text : GetFileName( i ) );
                    if ( tmpLVI.Checked == true )
                    {
                        if ( Machine.isFileInUse( fileName ) && m_szInnerDirPath != Paths.Dir.Macro )
                        {
                            ShowMessageBox.Show( tmpLVI.Text + ResMap.Lookup( "MMI::Program::DelFileInhibit" ), ResMap.Lookup( "MMI::FileMgr::Title" ) );
                        }
                        else
                        {
                            // Row indices below the folder count are folders; these are deleted
                            // together with their contents.
                            if ( i < m_FileListArray.SubDirList.Count )
                            {
                                Directory.Delete( fileName, true );
                            }
                            else
                            {
                                fiFileInfo = new FileInfo( fileName );
                                Frm_MMIMessageBox.InputButton buttonModeSelect = Frm_MMIMessageBox.InputButton.YesNo;
                                // For a read-only file the user is asked first: Yes clears the
                                // attribute, and No unchecks the row so the second pass keeps it
                                // in the list.
                                if ( ( int )fiFileInfo.Attributes > 0 )
                                    if ( ( fiFileInfo.Attributes & FileAttributes.ReadOnly ) == FileAttributes.ReadOnly )
                                    {
                                        if ( ShowMessageBox.Show( fiFileInfo.Name + ResMap.Lookup( "MMI::Program::DelReadOnlyFile" ), ResMap.Lookup( "MMI::FileMgr::Title" ), buttonModeSelect ) == DialogResult.Yes )
                                            fiFileInfo.Attributes = FileAttributes.Normal;
                                        else
                                            tmpLVI.Checked = false;
                                    }
                                try
                                {
                                    // Removes the companion HMF data and the record file before
                                    // the file itself.
                                    NcFile.DeleteHMF(fileName);
                                    m_RecordFileMgr.DeleteRecordFile(fileName);
                                    Calleno.MMICommon.Tools.Disk.File.CheckAndRemove(fiFileInfo.DirectoryName + "\\" + fiFileInfo.Name);
                                }
                                catch ( Exception e )
                                {
                                    ShowMessageBox.Show( e.Message );
                                }
                            }
                        }
                    }
                }
                // Goes in reverse so RemoveAt never shifts rows that are still to be visited. A
                // file row maps to FileList at the row minus the folder count; for example, with 2
                // folders, row 5 maps to FileList[3].
                for ( i = m_FileListView.Items.Count - 1; i >= 0; i-- )
                {
                    tmpLVI = m_FileListView.Items[ i ];
                    string fileName = m_szInnerDirPath + "\\" + ( m_bShowExtName ? tmpLVI.Text : GetFileName( i ) );
                    if ( tmpLVI.Checked == true )
                    {
                        if ( !( Machine.isFileInUse( fileName ) && ( m_szInnerDirPath != Paths.Dir.Macro ) ) )
                        {
                            m_FileListView.Items.RemoveAt( i );
                            if ( i < m_FileListArray.SubDirList.Count )
                            {
                                m_FileListArray.SubDirList.RemoveAt( i );
                            }
                            else
                            {
                                m_FileListArray.FileList.RemoveAt( i - m_FileListArray.SubDirList.Count );
                            }
                        }
                    }
                }

                m_FileListView.Focus();
            }
        }

        /// <summary>
        /// Checks every selectable row and goes through the same delete path; both steps act only
        /// in multi-select mode.
        /// </summary>
        public void DeleteAllFile()
        {
            string szMessage;
            Frm_MMIMessageBox.InputButton buttonModeSelect = Frm_MMIMessageBox.InputButton.YesNo;
            try
            {
                szMessage = ResMap.Lookup( "MMI::Program::DelAllFileCheck" );
                if ( ShowMessageBox.Show( szMessage, ResMap.Lookup( "MMI::FileMgr::Title" ), buttonModeSelect ) == DialogResult.Yes )
                {
                    SelectAllFile( true );
                    DoDeleteCheckedFiles();
                }
            }
            catch ( IOException e )
            {
                ShowMessageBox.Show( e.Message );
            }
        }

        /// <summary>
        /// Deletes the given path after asking, then removes its row by name using the binary
        /// search in FindItemIndex.
        /// </summary>
        public void DeleteFile( string szFileName )
        {
            string szMessage;
            Frm_MMIMessageBox.InputButton buttonModeSelect = Frm_MMIMessageBox.InputButton.YesNo;
            FileInfo fiFileInfo = new FileInfo( szFileName );
            try
            {
                szMessage = ResMap.Lookup( "MMI::Program::DelFileCheck" ) + fiFileInfo.Name + "?";
                if ( ShowMessageBox.Show( szMessage, ResMap.Lookup( "MMI::FileMgr::Title" ), buttonModeSelect ) == DialogResult.Yes )
                {
                    fiFileInfo.Delete();
                    RemoveFileListItem( m_FileListView, fiFileInfo.Name );
                }
            }
            catch ( IOException e )
            {
                ShowMessageBox.Show( e.Message );
            }
        }

        /// <summary>
        /// If the target exists and the user agrees, the target is deleted first, except when
        /// Disk.File.PathEqu treats both paths as equal. The data is then re-read and the list
        /// reloaded.
        /// </summary>
        public void RenameFile( string szSrcName, string szDesName )
        {
            string szMessage;

            Frm_MMIMessageBox.InputButton buttonModeSelect = Frm_MMIMessageBox.InputButton.YesNo;
            FileInfo fiFileInfo = new FileInfo( szSrcName );
            FileInfo fiFileInfo_Des = new FileInfo( szDesName );

            try
            {
                if ( fiFileInfo_Des.Exists )
                {
                    szMessage = fiFileInfo_Des.Name + ResMap.Lookup( "MMI::Program::OverWrite" );
                    if ( ShowMessageBox.Show( szMessage, ResMap.Lookup( "MMI::FileMgr::Title" ), buttonModeSelect ) != DialogResult.Yes )
                        return;
                    if ( !Disk.File.PathEqu( szSrcName, szDesName ) )
                        fiFileInfo_Des.Delete();
                }

                fiFileInfo.MoveTo( szDesName );

                m_FileListArray.SetPath( m_szInnerDirPath );
                RefreshFileList();
            }
            catch ( IOException e )
            {
                ShowMessageBox.Show( e.Message );
            }
        }

        /// <summary>
        /// Asks before moving onto an existing folder. Unlike RenameFile there is no try block
        /// here, so exceptions from Directory.Move reach the caller.
        /// </summary>
        public void RenameFolder( string szSrcFolder, string szDesFolder )
        {
            string szMessage;
            Frm_MMIMessageBox.InputButton buttonModeSelect = Frm_MMIMessageBox.InputButton.YesNo;

            if ( Directory.Exists( szDesFolder ) )
            {
                szMessage = Path.GetFileName( szDesFolder ) + ResMap.Lookup( "MMI::Program::OverWrite" );
                if ( ShowMessageBox.Show( szMessage, ResMap.Lookup( "MMI::FileMgr::Title" ), buttonModeSelect ) != DialogResult.Yes )
                    return;
            }
            Directory.Move( szSrcFolder, szDesFolder );

            RefreshFileList();
        }

        #endregion

        /// <summary>
        /// Sets the path and filter without reloading, and without updating the root or USB flag as
        /// DirPath does; the caller has to call RefreshFileList.
        /// </summary>
        public void SetPathFilter( string szDirPath, string szFilter )
        {
            m_szDirPathSeq.Clear();
            SetTopDir( true );
            m_szDirPath = szDirPath;
            m_szInnerDirPath = m_szDirPath;
            m_szFilter = szFilter;

            if( bBackupMode)
                BackupPathandStatus();
        }

        /// <summary>
        /// Clears and reloads the view. Folder rows appear at once, and file rows arrive through
        /// the background thread and the add timer.
        /// </summary>
        public virtual void RefreshFileList()
        {
            if ( OnRefreshStart != null )
                OnRefreshStart();
            // Stops both timers and joins the previous thread before clearing, so rows from an old
            // load cannot end up in the new list; it also resets the counts and the queue
            // position.
            DisableRefresh();
            m_FileListView.Items.Clear();
            try
            {
                if ( Directory.Exists( m_szInnerDirPath ) )
                {
                    // While the network share is not connected, the method returns here and leaves
                    // an empty list with both timers off.
                    if ( Str.Equ( m_szInnerDirPath, "\\NETWORK\\CNC" ) )
                    {
                        if ( !NetDir.API.bConnect )
                            return;
                    }

                    m_FileListArray.SetPathFilter( m_szInnerDirPath, m_szFilter, m_bTopDir );
                    // Rows are built only once the control has a parent; without one the data is
                    // loaded but the view stays empty.
                    if ( Parent != null )
                    {
                        m_tmrUpdateUSBIcon.Enabled = true;
                        m_nFilesCount = m_FileListArray.FileList.Count;
                        m_nSubDirsCount = m_FileListArray.SubDirList.Count;
                        if ( m_bShowSubDir )
                        {
                            for (int i = 0; i < m_FileListArray.SubDirList.Count; i++)
                            {
                                m_FileListView.Items.Add(CreateFileListItem(EItemImageType.Folder, m_FileListArray.SubDirList[i], "", "", "", ""));
                            }
                        }
                        // Started only after m_nSubDirsCount is set, because UpdateitemsQueue uses
                        // it as the offset of the first file in the data.
                        EnableRefresh();
                        SetItemImageList();
                    }
                }
                else
                {
                    // For a missing directory the data is still reset and the USB timer restarted,
                    // so removing the listed USB disk is still noticed.
                    m_FileListArray.SetPathFilter( m_szInnerDirPath, m_szFilter, m_bTopDir );
                    if ( Parent != null )
                    {
                        m_tmrUpdateUSBIcon.Enabled = true;
                    }
                }
                // Reached only when nothing above threw an exception, so a failed load does not
                // overwrite the last backup.
                if (bBackupMode)
                    BackupPathandStatus();
            }
            catch
            {
            }

        }

        /// <summary>
        /// Builds a fixed list without touching the data object: ".." first, then a restore row for
        /// DiskC and/or DiskA when installing and SBUtility allows it.
        /// </summary>
        public void SetToRestoreInternalDisk()
        {
            String tmpString = ResMap.Lookup("MMI::Setup::SB::Restore");
            m_FileListView.Items.Clear();
            m_FileListView.Items.Add(CreateFileListItem(EItemImageType.Folder, "..", "", "", "", ""));
            if (SB.Type == SB.SBType.Install)
            {
                if ( SBUtility.bCanRestoreDiskC )
                    m_FileListView.Items.Add( CreateFileListItem( EItemImageType.TxtFile, tmpString + " DiskC", "", "", "", "" ) );
                if ( SBUtility.bCanRestoreDiskA )
                    m_FileListView.Items.Add( CreateFileListItem( EItemImageType.TxtFile, tmpString + " DiskA", "", "", "", "" ) );
            }
            SetFocus();
        }

        /// <summary>
        /// Focuses the last selected row, or row 0 when none is selected, clamped to the last row,
        /// and scrolls it into view.
        /// </summary>
        public virtual void SetFocus()
        {
            if ( !m_bSelected )
                return;

            Focus();
            m_FileListView.Focus();
            int cnt = m_FileListView.Items.Count;
            if ( cnt > 0 )
            {
                int nFocusedItemIndex = 0;
                if ( m_FileListView.SelectedIndices.Count > 0 )
                {
                    nFocusedItemIndex = this.ListViewIndexValue();
                }

                if ( nFocusedItemIndex < 0 )
                    return;
                if ( nFocusedItemIndex >= cnt )
                    nFocusedItemIndex = cnt - 1;
                m_FileListView.Items[ nFocusedItemIndex ].Focused = true;
                m_FileListView.Items[ nFocusedItemIndex ].Selected = true;
                m_FileListView.EnsureVisible(nFocusedItemIndex);
                m_FileListView.Update();
            }
        }

        /// <summary>
        /// Stores the name before any early return, so AddFileList can still focus it when its row
        /// arrives later. The first column is searched row by row; when the name is not found, row
        /// 0 gets focus.
        /// </summary>
        public virtual void SetFocus( string szItemName )
        {
            m_szAutoFocusName = szItemName;

            if ( !m_bSelected )
                return;

            Focus();
            m_FileListView.Focus();
            if ( m_FileListView.Items.Count == 0 )
                return;
            int nIndex = this.ListViewIndexValue();
            if ( nIndex >= 0 )
            {
                // Clears the old selection first, because the list may allow more than one
                // selected row.
                m_FileListView.Items[ nIndex ].Focused = false;
                m_FileListView.Items[ nIndex ].Selected = false;
            }

            int nFocusedItemIndex = 0;
            int listViewItemCount = m_FileListView.Items.Count;
            for ( int i = 0; i < listViewItemCount; i++ )
            {
                if ( m_FileListView.Items[ i ].SubItems[ 0 ].Text == szItemName )
                {
                    nFocusedItemIndex = i;
                    break;
                }
            }
            m_FileListView.Items[nFocusedItemIndex].Focused = true;
            m_FileListView.Items[nFocusedItemIndex].Selected = true;
            m_FileListView.EnsureVisible(nFocusedItemIndex);
            m_FileListView.Update();
        }

        public void SetHideFileName( string szFileName )
        {
            m_szHideFileName = szFileName;
        }

        /// <summary>
        /// Builds the status text, for example "\\NC 2 SubDirs 5 Files" plus free space, using
        /// plain English words when the resource string is empty. Free space is divided by 1000 and
        /// shown with a KB suffix.
        /// </summary>
        public string GetStatusText( int nSelectItem )
        {
            string szStatusString = InnerDirPath + " ";
            if ( SubDirsCount > 0 )
            {
                if ( ResMap.Lookup( "MMI::FileMgr::SubDirs" ).Length == 0 )
                    szStatusString = szStatusString + SubDirsCount + " SubDirs";
                else
                    szStatusString = szStatusString + SubDirsCount + " " + ResMap.Lookup( "MMI::FileMgr::SubDirs" );
            }
            if ( ResMap.Lookup( "MMI::FileMgr::Files" ).Length == 0 )
            {
                szStatusString = szStatusString + " " + FilesCount + " Files";
            }
            else
            {
                szStatusString = szStatusString + " " + FilesCount + " " + ResMap.Lookup( "MMI::FileMgr::Files" );
            }
            szStatusString = szStatusString + " " + ResMap.Lookup( "MMI::Program::RestSpace" ) + ": " + ( Disk.GetFreeSpace( InnerDirPath ) / 1000 ) + "KB" + "  ";
            if ( nSelectItem >= 0 )
            {
                // A file row gets its name, date and size; any other row gets only "Name: " and
                // its name.
                if ( this.GetItemType( nSelectItem ) == "File" )
                    szStatusString = szStatusString + "   " + ResMap.Lookup( "MMI::FileMgr::Name" ) + ": " + this.GetFileName( nSelectItem ) + " " + ResMap.Lookup( "MMI::FileMgr::Date" ) + ": " + this.GetFileDate( nSelectItem ) + " " + ResMap.Lookup( "MMI::FileMgr::Size" ) + ": " + GetFileSize( nSelectItem );
                else
                    szStatusString = szStatusString + "Name: " + this.GetFileName( nSelectItem );
            }
            return szStatusString;
        }

        /// <summary>
        /// Zero removes the limit. With 2, the user can go down two levels: descents check 0+1 and
        /// 1+1 against 2 and pass, while the third checks 2+1 and shows a message instead.
        /// </summary>
        public int SubDirLevelCnt
        {
            set
            {
                m_nSubDirLevelCnt = value;
                if ( value == 0 )
                    m_bEnableDirLevelLimit = false;
                else
                    m_bEnableDirLevelLimit = true;
            }
            get
            {
                return m_nSubDirLevelCnt;
            }
        }

        /// <summary>
        /// Resets the depth only when subfolders are shown, since otherwise no descent can happen.
        /// </summary>
        public void ResetFolderLevel()
        {
            if ( !m_bShowSubDir )
                return;
            m_nCurSubDirLevel = 0;
        }

        public void CancelAutoFocus()
        {
            m_szAutoFocusName = "";
        }

        #endregion

        #region Protected Function

        protected void SetTopDir( bool IsTopDir )
        {
            m_bTopDir = IsTopDir;
        }

        /// <summary>
        /// Returns the first non-empty part of a backslash path: "\\USBDisk2\\NC" gives "USBDisk2",
        /// and "\\" gives "".
        /// </summary>
        protected string GetPathRoot( string szFullPath )
        {
            string[] arrFullPath = szFullPath.Split( '\\' );

            for ( int j = 0; j < arrFullPath.Length; j++ )
            {
                if ( arrFullPath[ j ] != "" )
                {
                    return arrFullPath[ j ];
                }
            }

            return "";
        }

        /// <summary>
        /// Number of queued rows already moved into the view; DisableRefresh resets it for each
        /// reload.
        /// </summary>
        private int m_nAddedFilesNum = 0;
        protected virtual void AddFileList()
        {
            int j;

            try
            {
                // Returns early when there is nothing to add; AddFileListItem_Tick still runs its
                // finish check after these returns.
                if ( m_FileListArray.FileList.Count == 0 )
                    return;

                int nNumOfWaitingQueuePlansToAdd = m_itemsInQueue.Count - m_nAddedFilesNum;
                if ( nNumOfWaitingQueuePlansToAdd == 0 ) return;

                // Batches the additions into one repaint. EndUpdate comes after the catch, so it
                // also runs when an exception occurs.
                m_FileListView.BeginUpdate();

                for ( j = 0; j < nNumOfWaitingQueuePlansToAdd; j++ )
                {
                    m_FileListView.Items.Add( m_itemsInQueue[ m_nAddedFilesNum ] );

                    // When the row named by SetFocus(string) arrives, it is focused at once and
                    // the pending name is cleared so this happens only once.
                    if ( m_szAutoFocusName != "" && m_itemsInQueue[ m_nAddedFilesNum ].Text == m_szAutoFocusName )
                    {
                        this.SetFocus( m_szAutoFocusName );  
                        m_szAutoFocusName = "";  
                    }

                    ++m_nAddedFilesNum;
                }

                // Recolors every row after each batch, because the new rows start with the default
                // color.
                MarkListItem();
            }
            catch ( Exception e )
            {
                // On any error the USB timer stops and the stack trace is shown.
                m_tmrUpdateUSBIcon.Enabled = false;
                ShowMessageBox.Show( e.StackTrace );
            }

            m_FileListView.EndUpdate();
        }

        protected virtual void RemoveFileListItem( ListView lvw_List, string szName )
        {
            // The binary search expects the rows to be in name order. The data index is the row
            // minus the folder count.
            int nIndex = FindItemIndex( lvw_List, szName );

            if ( nIndex != -1 )
            {
                lvw_List.Items.RemoveAt( nIndex );
                m_FileListArray.FileList.RemoveAt( nIndex - m_FileListArray.SubDirList.Count );   // the folder rows come first
            }
        }

        /// <summary>
        /// The new row is placed at the sorted position returned by FindInsertIndex, after the
        /// folder rows, and FileList is updated at that row less the folder rows to keep the row
        /// and data orders aligned.
        /// </summary>
        protected virtual void InsertFileListItem( ListView lvw_List, string szName )
        {
            FileInfo fiFileInfo;
            ListViewItem lviItem;
            ListViewItem.ListViewSubItem lvsSize, lvsTime, lvsMulti;
            StreamReader srSrdrWarningTable = null;

            try
            {
                // The row is built from InnerDirPath plus the name, so the file has to be in the
                // folder currently shown.
                fiFileInfo = new FileInfo( InnerDirPath + "\\" + szName );
                // Keeps a new file after the folder rows: with 3 folders and a search result of 1,
                // the row goes to index 3.
                int nIndex = Math.Max( FindInsertIndex( lvw_List, szName ), m_FileListArray.SubDirList.Count );
                lviItem = new ListViewItem( szName );

                lvsSize = new ListViewItem.ListViewSubItem();
                lvsSize.Text = fiFileInfo.Length.ToString();
                lvsTime = new ListViewItem.ListViewSubItem();
                // The date column of an inserted row shows the last access time.
                lvsTime.Text = fiFileInfo.LastAccessTime.ToString();

                bool hasWarningTable = false;
                string mtlineStr = string.Empty;
                string commentString = string.Empty;
                // The first line of the file becomes the comment column; if it contains "$1", the
                // file is marked and the reader is closed here.
                srSrdrWarningTable = new StreamReader( fiFileInfo.FullName );
                if ( srSrdrWarningTable != null )
                {
                    mtlineStr = srSrdrWarningTable.ReadLine();
                    if ( mtlineStr.IndexOf( "$1" ) >= 0 )
                    {
                        hasWarningTable = true;
                        srSrdrWarningTable.Close();
                    }
                    commentString = mtlineStr;
                }

                ListViewItem.ListViewSubItem lvsComment2 = new ListViewItem.ListViewSubItem();
                lvsComment2.Text = commentString;

                lviItem.SubItems.Add( lvsSize );
                lviItem.SubItems.Add( lvsTime );
                lviItem.SubItems.Add( lvsComment2 );

                if ( m_bHasMultiCol )
                {
                    if ( hasWarningTable == false && srSrdrWarningTable != null )
                    {
                        // When the first line has no "$1", up to four more lines are read for it,
                        // stopping at end of file.
                        for ( int lineCnt = 1; lineCnt < 5; lineCnt++ )
                        {
                            if ( srSrdrWarningTable.EndOfStream )
                                break;
                            mtlineStr = srSrdrWarningTable.ReadLine();
                            if ( mtlineStr.IndexOf( "$1" ) >= 0 )
                            {
                                hasWarningTable = true;
                                break;
                            }
                        }
                        srSrdrWarningTable.Close();
                    }
                    lvsMulti = new ListViewItem.ListViewSubItem();
                    if ( hasWarningTable )
                        lvsMulti.Text = "o";
                    // Inserted at position 1 to match the column that AddMultiCol added; "o" marks
                    // a file in which "$1" was found.
                    lviItem.SubItems.Insert( 1, lvsMulti );
                }
                srSrdrWarningTable.Close();
                lviItem.ImageIndex = 0;
                lvw_List.Items.Insert( nIndex, lviItem );
                m_FileListArray.FileList.Insert( nIndex - m_FileListArray.SubDirList.Count, fiFileInfo );   // the folder rows come first
            }
            catch
            {
                m_tmrUpdateUSBIcon.Enabled = false;
                if ( srSrdrWarningTable != null )
                    srSrdrWarningTable.Close();
            }
        }

        /// <summary>
        /// Sub items follow the column order: name, then the multi column when present, then size,
        /// date and comment.
        /// </summary>
        protected virtual ListViewItem CreateFileListItem( EItemImageType eItemType, string szName, string szSize, string szDate, string szComment, string szMulti )
        {
            ListViewItem lvi = new ListViewItem( szName );

            if ( m_bHasMultiCol )
            {
                ListViewItem.ListViewSubItem lvsMulti = new ListViewItem.ListViewSubItem();
                lvsMulti.Text = szMulti;
                lvi.SubItems.Add( lvsMulti );
            }

            ListViewItem.ListViewSubItem lvsSize = new ListViewItem.ListViewSubItem();
            lvsSize.Text = szSize;
            lvi.SubItems.Add( lvsSize );

            ListViewItem.ListViewSubItem lvsDate = new ListViewItem.ListViewSubItem();
            lvsDate.Text = szDate;
            lvi.SubItems.Add( lvsDate );

            ListViewItem.ListViewSubItem lvsComment = new ListViewItem.ListViewSubItem();
            lvsComment.Text = szComment;
            lvi.SubItems.Add( lvsComment );
            lvi.ImageIndex = ( int )eItemType;
            // A folder whose full path equals Paths.CncDir.CurMainProgNC gets the main-program
            // folder image.
            if ( eItemType == EItemImageType.Folder )
            {
                string desPath = m_szInnerDirPath + "\\" + lvi.Text;
                if ( Str.Equ( Paths.CncDir.CurMainProgNC, desPath, true ) )
                {
                    lvi.ImageIndex = ( int )EItemImageType.FolderOfMainProgram;
                }
            }
            else
            {
                // A file whose path equals CurMainProgNC plus State.MainProgram(1) gets the
                // main-program file image.
                string mainFileName = Paths.CncDir.CurMainProgNC + "\\" + State.MainProgram( 1 );
                string desPath = m_szInnerDirPath + "\\" + lvi.Text;
                if ( Str.Equ( mainFileName, desPath, true ) )
                {
                    lvi.ImageIndex = ( int )EItemImageType.TxtFileOfMainProgram;
                }
            }
            return lvi;
        }

        /// <summary>
        /// Returns the last entry of SelectedIndices, or -1 when none is selected.
        /// </summary>
        protected int ListViewIndexValue()
        {
            int nIndex;
            ListView.SelectedIndexCollection sicSelected = m_FileListView.SelectedIndices;

            nIndex = -1;
            for ( int i = 0; i < sicSelected.Count; i++ )
            {
                nIndex = sicSelected[ i ];
            }

            return nIndex;
        }

        /// <summary>
        /// Binary search of all rows by text, using a case-insensitive String.Compare to choose a
        /// side and Str.Equ to test for a match; it returns the row index or -1. For example, in A,
        /// B, C, D, a search for "B" first tests row 2, then row 1, and returns 1.
        /// </summary>
        protected int FindItemIndex( ListView lvw_List, string szName )
        {
            ListViewItem lviItem;
            int nForwardBound, nBackBound, nCenter;  // 二分法
            nForwardBound = 0;
            nBackBound = lvw_List.Items.Count;
            nCenter = ( nBackBound - nForwardBound ) / 2 + nForwardBound;
            lviItem = new ListViewItem( "" );

            // With an empty list the middle equals the lower bound, so the search ends and returns
            // -1.
            if ( nCenter == nForwardBound )
                nCenter = -1;
            else
                lviItem = lvw_List.Items[ nCenter ];
            while ( nCenter != -1 )
            {
                if ( Str.Equ( lviItem.Text, szName ) )
                {
                    break;
                }

                if ( String.Compare( lviItem.Text, szName, true ) > 0 )
                {
                    nForwardBound = 0;
                    nBackBound = nCenter;
                }
                else
                {
                    nForwardBound = nCenter;
                }

                nCenter = ( nBackBound - nForwardBound ) / 2 + nForwardBound;
                if ( nCenter == nForwardBound )
                {
                    if ( nCenter >= 0 )
                    {
                        lviItem = lvw_List.Items[ nCenter ];
                        if ( Str.Equ( lviItem.Text, szName ) )
                            return nCenter;
                        else
                            return -1;
                    }
                    else
                        return -1;
                }
                else
                {
                    if ( nCenter >= 0 )
                        lviItem = lvw_List.Items[ nCenter ];
                }
            }

            return nCenter;
        }

        /// <summary>
        /// Same search, but it returns where a name belongs rather than -1; an empty list returns
        /// 0. InsertFileListItem raises the result to at least the folder count.
        /// </summary>
        protected int FindInsertIndex( ListView lvw_List, string szName )
        {
            ListViewItem lviItem;
            int nForwardBound, nBackBound, nCenter;  // 二分法
            if ( lvw_List.Items.Count == 0 )
                return 0;
            nForwardBound = 0;
            nBackBound = lvw_List.Items.Count - 1;
            nCenter = ( nBackBound - nForwardBound ) / 2 + nForwardBound;
            lviItem = new ListViewItem( "" );

            if ( nCenter == nForwardBound )
                nCenter = -1;
            else
                lviItem = lvw_List.Items[ nCenter ];
            while ( nCenter != -1 )
            {
                if ( Str.Equ( lviItem.Text, szName ) )
                {
                    break;
                }

                if ( String.Compare( lviItem.Text, szName, true ) > 0 )
                {
                    nForwardBound = 0;
                    nBackBound = nCenter;
                }
                else
                {
                    nForwardBound = nCenter;
                }

                nCenter = ( nBackBound - nForwardBound ) / 2 + nForwardBound;
                if ( nCenter == nForwardBound )
                {
                    if ( nCenter >= 0 )
                    {
                        lviItem = lvw_List.Items[ nCenter ];
                        if ( Str.Equ( lviItem.Text, szName ) )
                            return nCenter;
                        if ( nCenter == -1 )
                            nCenter = nForwardBound + 1;
                        return nCenter;
                    }
                    else
                    {
                        if ( nCenter == -1 ) nCenter = nForwardBound + 1;
                        return nCenter;
                    }
                }
                else
                {
                    if ( nCenter >= 0 )
                        lviItem = lvw_List.Items[ nCenter ];
                }
            }
            if ( nCenter == -1 ) nCenter = nForwardBound + 1;

            return nCenter;
        }

        /// <summary>
        /// The background fill is stopped and joined before the list is cleared, so the thread no
        /// longer touches the control while it is being disposed. A finalizer's call touches no
        /// other object, as those may be gone already.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( disposing )
            {
                DisableRefresh();
                m_tmrUpdateUSBIcon.Enabled = false;

                // Clear removes both the rows and the columns of the inner list.
                m_FileListView.Clear();
            }
            base.Dispose( disposing );

        }

        /// <summary>
        /// A function key is a soft key: the form sees it first (KeyPreview) and the list does not
        /// get it, since Mono's ListView takes its code as a letter to search for (F1 as "p").
        /// </summary>
        protected override bool ProcessKeyPreview( ref Message m )
        {
            // For key messages WParam holds the virtual-key code, which is compared with the F1 to
            // F24 range below.
            Keys k = ( Keys )m.WParam.ToInt32();
            bool bKeyMsg = m.Msg == 0x100 || m.Msg == 0x101;     // WM_KEYDOWN, WM_KEYUP
            // Returning true marks a function key as handled, so it is not passed on to the inner
            // list.
            return base.ProcessKeyPreview( ref m ) || ( bKeyMsg && k >= Keys.F1 && k <= Keys.F24 );
        }

        protected override void OnKeyDown( KeyEventArgs e )
        {
            // Passes focus to the inner list, so later keys reach it.
            m_FileListView.Focus();
            base.OnKeyDown( e );
        }

        protected override void OnResize( EventArgs e )
        {
            // The inner list always fills the control; colors are copied again and the column
            // widths recomputed for the new width.
            m_FileListView.Location = new Point( 0, 0 );
            m_FileListView.Size = new Size( Width, Height );

            m_FileListView.ForeColor = this.ForeColor;
            m_FileListView.BackColor = this.BackColor;
            ResizeColumsWidth();
            base.OnResize( e );
        }

        /// <summary>
        /// Copies the stack contents rather than sharing the list, so later pushes and pops leave
        /// the snapshot unchanged.
        /// </summary>
        protected void BackupPathandStatus()
        {
            m_szInnerDirPathBackup = m_szInnerDirPath;
            m_szFilterBackup = m_szFilter;
            m_szDirPathSeqBackup.Clear();
            m_szDirPathSeqBackup.AddRange( m_szDirPathSeq );
            m_bTopDirBackup = m_bTopDir;
            m_nCurSubDirLevelBackup = m_nCurSubDirLevel;
        }


        
        #endregion

        #region Private Function

        /// <summary>
        /// Runs on the background thread and builds one row per file. The data index of the j-th
        /// file is m_nSubDirsCount plus j, because folders come first. The queue is cleared first,
        /// so each load starts from an empty queue.
        /// </summary>
        private void UpdateitemsQueue()
        {
            m_itemsInQueue.Clear();
            for ( int j = 0; j < m_FileListArray.FileList.Count; j++ )
            {
                string szName = "";
                string szSize = "";
                string szDate = "";
                string szContent = "";
                string szMulti = "";

                szName = m_FileListArray.GetFileName( m_nSubDirsCount + j );
                szSize = m_FileListArray.GetFileSize( m_nSubDirsCount + j );
                szDate = m_FileListArray.GetFileDate( m_nSubDirsCount + j );

                // The hidden name is compared with the full name, before the extension is
                // stripped.
                if ( szName == m_szHideFileName )
                    continue;
                if ( m_bShowExtName == false )
                {
                    int pos;
                    // Cuts at the first dot, so "part.v2.nc" is shown as "part".
                    pos = szName.IndexOf( "." );

                    if ( pos >= 0 )
                        szName = szName.Substring( 0, pos );
                }

                string[] brRead = null;                                
                // File contents are read only when the configuration enables comments: the first
                // of up to five lines becomes the comment, and "$1" in any line before a null
                // entry sets the multi mark "o".
                if ( MMIConfig.isShowComment )
                {
                    brRead = ( m_FileListArray.GetFileContent( m_nSubDirsCount + j, 5 ) );
                }
                


                if ( brRead != null )
                {
                    szContent = brRead[ 0 ];
                    for ( int i = 0; i < brRead.Length; i++ )
                    {
                        if ( brRead[ i ] == null )
                            break;
                        if ( brRead[ i ].IndexOf( "$1" ) >= 0 )
                        {
                            szMulti = "o";
                            break;
                        }
                    }
                }

                // Checked for each file, so DisableRefresh's Join ends soon after the flag is
                // cleared, leaving a partly filled queue.
                if ( m_bEnableRefresh == false )
                {
                    return;
                }
                m_itemsInQueue.Add( CreateFileListItem( OBFileList.EItemImageType.TxtFile, szName, szSize, szDate, szContent, szMulti ) );
                
            }    
        }

        private void BackgndThread()
        {
            UpdateitemsQueue();
        }

        /// <summary>
        /// The flag is set before the thread starts, or UpdateitemsQueue would stop at its first
        /// file. The add timer then drains the queue every 300 ms.
        /// </summary>
        private void EnableRefresh()
        {
            m_bEnableRefresh = true;
            m_Thread = new MMI_Thread( BackgndThread );
            m_Thread.Priority = MMI_ThreadPriority.Highest;
            m_Thread.IsBackground = true;
            m_Thread.Start();
            m_tmrAddItemToListview.Enabled = true;
        }

        /// <summary>
        /// The timers are stopped before Join, so no tick runs while the UI thread waits. After
        /// this call a new load can reuse the queue position and counts from zero.
        /// </summary>
        private void DisableRefresh()
        {
            m_tmrAddItemToListview.Enabled = false;
            m_tmrUpdateUSBIcon.Enabled = false;
            if ( ( object )m_Thread != null )
            {
                m_bEnableRefresh = false;
                m_Thread.Join();
                m_Thread = null;
            }
            m_nAddedFilesNum = 0;
            m_nFileIndex = 0;
            m_nSubDirsCount = 0;
            m_nFilesCount = 0;
        }

        private bool isUSBExist( int nUSBIndex )
        {
            string path = getUSBPath( nUSBIndex );

            return Directory.Exists( path );
        }

        /// <summary>
        /// Sets column widths from the configured lengths scaled by ReLayout.HStretch, inside the
        /// list width less 21 points and two borders. Columns are filled left to right; the one
        /// that reaches the limit is shrunk to what is left, and later ones get 0. For example,
        /// with 500 available and widths 200, 100, 150 and 150, the last column gets 50.
        /// </summary>
        private void ResizeColumsWidth()
        {
            int nLVWidth = m_FileListView.Width - 21;	// 多預留 21 點
            int nAvailableWidth;

            List<int> columnLength = new List<int>();
            columnLength.Add( MMIConfig.FileListLength_Name );
            columnLength.Add( MMIConfig.FileListLength_Size );
            columnLength.Add( MMIConfig.FileListLength_Time );
            columnLength.Add( MMIConfig.FileListLength_Comment );

            for ( int i = 0; i < columnLength.Count; i++ )
            {
                columnLength[ i ] = ( int )( columnLength[ i ] * ReLayout.HStretch );
            }
            


            Size brdSize = SystemInformation.BorderSize;
            nAvailableWidth = nLVWidth - ( brdSize.Width * 2 );
            if ( nAvailableWidth < 0 ) return;
            // With axes groups enabled, the multi column's configured width, which is not scaled,
            // is put second to match AddMultiCol's column.
            if(Machine.isEnableAxesGroup)
                columnLength.Insert( 1, MMIConfig.FileListLength_Multi );
            int dispWidth = 0;
            for ( int i = 0; i < m_FileListView.Columns.Count; i++ )
            {
                dispWidth = dispWidth + columnLength[ i ];
                if ( dispWidth < nAvailableWidth )
                {
                    m_FileListView.Columns[ i ].Width = columnLength[ i ];
                }
                else
                {
                    m_FileListView.Columns[ i ].Width = columnLength[ i ] - ( dispWidth - nAvailableWidth );
                    for ( int k = i + 1; k < m_FileListView.Columns.Count; k++ )
                        m_FileListView.Columns[ k ].Width = 0;
                    break;
                }

            }
            
        }

        /// <summary>
        /// Returns -1 when the mount disappeared since the last call, 1 when it appeared, and 0
        /// otherwise, and then stores the current presence.
        /// </summary>
        private int updateUSBState( int nUSBIndex )
        {
            int status = 0;
            if ( isUSBExist( nUSBIndex ) == false && m_bPreUSBExist[ nUSBIndex ] == true )
            {
                status = -1;
            }
            else if ( isUSBExist( nUSBIndex ) == true && m_bPreUSBExist[ nUSBIndex ] == false )
            {
                status = 1;
            }
            m_bPreUSBExist[ nUSBIndex ] = isUSBExist( nUSBIndex );
            return status;
        }

        private string getUSBPath( int nUSBIndex )
        {
            // Slot 0 maps to "\\USBDisk" with no number; slot 2 maps to "\\USBDisk3".
            int nUSBNumber = nUSBIndex + 1;
            string szUSBMountName = "\\USBDisk";
            if ( nUSBIndex != 0 ) szUSBMountName += nUSBNumber.ToString();
            return szUSBMountName;
        }

        private void MarkListItem()
        {
            switch(m_MarkItemType)
            {
                // Looks each row up under Paths.CncDir.NC, not the folder shown, and colors file
                // rows dark orange when they have a record file; folders are skipped.
                case EMarkItemType.PlayModeRecordFile:
                    for ( int i = 0; i < m_FileListView.Items.Count; i++ )
                    {
                        string szFileName = Paths.CncDir.NC + "\\" + m_FileListView.Items[i].Text;
                        bool isDir = System.IO.Directory.Exists(szFileName);
                        if (!isDir)
                        {
                            bool isRecordFileExist = m_RecordFileMgr.IsRecordFileExist(szFileName);
                            if (isRecordFileExist)
                                m_FileListView.Items[i].ForeColor = Color.DarkOrange;
                        }
                        
                    }
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region Event Handler

        /// <summary>
        /// Loading is finished once the file rows (total rows minus folder rows) equal the files
        /// in FileList less the one hidden by SetHideFileName. Only then is OnRefreshFinished
        /// raised and the timer stopped.
        /// </summary>
        private void AddFileListItem_Tick( object sender, EventArgs e )
        {
            // Moves the queued rows into the view, then stops once the file rows match the files
            // in FileList not hidden by SetHideFileName.
            AddFileList();
            bool isFinished = (m_FileListArray.FileList.FindAll( f => f.Name != m_szHideFileName ).Count == m_FileListView.Items.Count - m_nSubDirsCount);
            if (isFinished)
            {
                if ( OnRefreshFinished != null )
                    OnRefreshFinished();
                m_tmrAddItemToListview.Enabled = false;
            }  
        }

        private void UpdateUSB_Tick( object sender, EventArgs e )
        {
            // Only a list rooted at a USB mount is watched, and it is reloaded only when that
            // mount disappears.
            if ( m_bIsUSB )
            {
                int nUSBIndex = 0;
                // "USBDisk" has 7 characters, so slot 0 has nothing after it; "USBDisk3" gives 3 -
                // 1 = slot 2.
                if ( m_szPathRoot.Length != 7 )
                {
                    nUSBIndex = int.Parse( m_szPathRoot.Remove( 0, 7 ) ) - 1;
                }
                bool hasUSBRemoved = ( updateUSBState( nUSBIndex ) == -1 );
                if ( hasUSBRemoved )
                {
                    RefreshFileList();
                }
            }
        }

        /// <summary>
        /// Check changes are vetoed here. A non-file row is unchecked unless folders are
        /// selectable, and row 0, the ".." or first row, can never be checked.
        /// </summary>
        private void m_FileListView_ItemCheck( object sender, System.Windows.Forms.ItemCheckEventArgs e )
        {
            string type = this.GetItemType( e.Index );
            if ( m_bDirSelectable == false && type != "File" )
            {
                e.NewValue = System.Windows.Forms.CheckState.Unchecked;
            }

            if ( e.Index == 0 )
                e.NewValue = System.Windows.Forms.CheckState.Unchecked;
        }

        /// <summary>
        /// Handles double activation of a row: row 0 below the top goes back one level, a folder
        /// row descends into it, and a file row resets the depth. OnFileSelected is then raised,
        /// and the list reloads when the activated row was a folder type.
        /// </summary>
        private void m_FileListView_ItemActivate( object sender, EventArgs e )
        {
            bool bDirBack = false;

            int nIndex = this.ListViewIndexValue();

            if ( nIndex == -1 )
            {
                return;
            }

            SelectEventArgs eArg = new SelectEventArgs( nIndex );

            // Below the top directory, row 0 is always treated as the way back.
            if ( m_bTopDir == false && nIndex == 0 )
            {
                bDirBack = true;
            }
            else if ( ( m_bTopDir == true ) && ( nIndex == 0 ) && ( m_FileListView.Items[ nIndex ].Text == ".." ) )
            {
                if ( ChangeToExternalControl != null )
                {
                    ChangeToExternalControl();
                }

                if ( m_FileListView.Items[ nIndex ].Checked == true )
                {
                    m_FileListView.Items[ nIndex ].Checked = false;
                }
                return;
            }
            

            if ( bDirBack )
            {
                // Popping the last entry brings the list back to the top directory, so row 0 gets
                // its normal meaning again.
                if ( m_szDirPathSeq.Count == 1 )
                    SetTopDir( true );
                m_nCurSubDirLevel--;
                InnerDirPath = m_szDirPathSeq[ m_szDirPathSeq.Count - 1 ];
                m_szDirPathSeq.RemoveAt( m_szDirPathSeq.Count - 1 );
            }
            else
            {
                // FileIndex reads the selection, so any row below the folder count is a folder to
                // descend into.
                if ( FileIndex < SubDirsCount )
                {
                    // A descent past the configured depth shows a message and leaves the path and
                    // level unchanged.
                    if ( m_bEnableDirLevelLimit && m_nCurSubDirLevel + 1 > m_nSubDirLevelCnt )
                    {
                        ShowMessageBox.Show( OpenCNC.ResMap.Lookup( "MMI::Message::NotSupportAction" ), OpenCNC.ResMap.Lookup( "OCBrowser::WarningMsgBoxTitle" ) );
                        return;
                    }
                    string szTemp = GetFileName( nIndex );
                    m_szDirPathSeq.Add( InnerDirPath );
                    SetTopDir( false );
                    m_nCurSubDirLevel++;
                    // Avoids a double backslash at the root: "\\" plus "NC" gives "\\NC", while
                    // "\\NC" plus "Sub" gives "\\NC\\Sub".
                    if ( InnerDirPath == "\\" )
                        InnerDirPath = InnerDirPath + szTemp;
                    else
                        InnerDirPath = InnerDirPath + "\\" + szTemp;
                }
                else
                {
                    m_nCurSubDirLevel = 0;
                }
            }

            if ( MultiSelected )
            {
                // In multi-select mode, activating a row also toggles its check;
                // m_FileListView_ItemCheck can still veto the change.
                m_FileListView.Items[ nIndex ].Checked = !m_FileListView.Items[ nIndex ].Checked;
                if ( OnFileSelected != null )
                {
                    if ( eArg.m_SelectItem >= 0 )
                        OnFileSelected( this, eArg );
                }
            }
            else
            {
                if ( OnFileSelected != null )
                {
                    if ( eArg.m_SelectItem >= 0 )
                        OnFileSelected( this, eArg );
                }
            }

            // The type is read from the data of the folder just left, before the reload, so it
            // describes the activated row; only folder-type rows trigger the reload and refocus.
            if ( this.GetItemType( eArg.m_SelectItem ) == "SubDir" )
            {
                this.RefreshFileList();
                this.SetFocus();
            }
        }

        /// <summary>
        /// Raises CursorChange only when a row is selected, adding the restore flags in
        /// internal-disk mode, and always asks the screen saver to stop.
        /// </summary>
        private void m_FileListView_SelectedIndexChanged( object sender, EventArgs e )
        {
            SelectEventArgs eArg = new SelectEventArgs( ListViewIndexValue() );
            if ( CursorChange != null && eArg.m_SelectItem > -1 )
            {
                if ( Calleno.MMICommon.Install_Backup.SB.bInternalDisk )
                {
                    if ( eArg.m_SelectItem == 0 )
                    {
                        eArg.bRestoreDiskC = false;
                        eArg.bRestoreDiskC = false;
                    }
                    if ( eArg.m_SelectItem == 1 )
                        eArg.bRestoreDiskC = true;
                    else if ( eArg.m_SelectItem == 2 )
                        eArg.bRestoreDiskA = true;
                }                
                CursorChange( this, eArg );
            }
            if(StopScreenSaver != null)
                StopScreenSaver();
           
        }
        /// <summary>
        /// Relabels the headers in column order, including the multi column when present, so the
        /// width setters keep finding the headers by their text.
        /// </summary>
        private void Param_DoLanguageChange()
        {
            // 控制項標題
            if ( m_FileListView.Columns.Count == 0 ) return;
            int i = 0;
            m_FileListView.Columns[ i++ ].Text = ResMap.Lookup( "MMI::FileMgr::Name" );
            if ( m_bHasMultiCol )
                m_FileListView.Columns[ i++ ].Text = ResMap.Lookup( "MMI::FileMgr::MultiPath" );
            m_FileListView.Columns[ i++ ].Text = ResMap.Lookup( "MMI::FileMgr::Size" );
            m_FileListView.Columns[ i++ ].Text = ResMap.Lookup( "MMI::FileMgr::Date" );
            m_FileListView.Columns[ i++ ].Text = ResMap.Lookup( "MMI::FileMgr::Comment" );

        }
        #endregion

        /// <summary>
        /// Returns without change unless all eight image files exist. It picks the black set when
        /// the back color is black and adds the images in EItemImageType order, each scaled to 21
        /// by 21.
        /// </summary>
        private void SetItemImageList()
        {
            if ( !File.Exists( Paths.Res.RePath( "\\Common\\Image\\Folder_Black.jpg" ) ) ||
               !File.Exists( Paths.Res.RePath( "\\Common\\Image\\File_Black.jpg" ) ) ||
            !File.Exists( Paths.Res.RePath( "\\Common\\Image\\Folder_Black_MainProgram.jpg" ) ) ||
            !File.Exists( Paths.Res.RePath( "\\Common\\Image\\File_Black_MainProgram.jpg" ) ) ||
            !File.Exists( Paths.Res.RePath( "\\Common\\Image\\Folder.jpg" ) ) ||
            !File.Exists( Paths.Res.RePath( "\\Common\\Image\\File.jpg" ) ) ||
            !File.Exists( Paths.Res.RePath( "\\Common\\Image\\Folder_MainProgram.jpg" ) ) ||
            !File.Exists( Paths.Res.RePath( "\\Common\\Image\\File_MainProgram.jpg" ) ) )
            {
                return;
            }
            // The old image list is detached before the new bitmaps are loaded.
            m_FileListView.SmallImageList = null;
            Bitmap bmpPlanetFolder;
            Bitmap bmpPlanetFile;
            Bitmap bmpPlanetFolderOfMainProgram;
            Bitmap bmpPlanetFileOfMainProgram;
            Color bkColor = this.BackColor;
            if ( bkColor.ToArgb() == Color.Black.ToArgb() )
            {
                bmpPlanetFolder = new Bitmap( Paths.Res.RePath( "\\Common\\Image\\Folder_Black.jpg" ) );
                bmpPlanetFile = new Bitmap( Paths.Res.RePath( "\\Common\\Image\\File_Black.jpg" ) );
                bmpPlanetFolderOfMainProgram = new Bitmap( Paths.Res.RePath( "\\Common\\Image\\Folder_Black_MainProgram.jpg" ) );
                bmpPlanetFileOfMainProgram = new Bitmap( Paths.Res.RePath( "\\Common\\Image\\File_Black_MainProgram.jpg" ) );
            }
            else
            {
                bmpPlanetFolder = new Bitmap( Paths.Res.RePath( "\\Common\\Image\\Folder.jpg" ) );
                bmpPlanetFile = new Bitmap( Paths.Res.RePath( "\\Common\\Image\\File.jpg" ) );
                bmpPlanetFolderOfMainProgram = new Bitmap( Paths.Res.RePath( "\\Common\\Image\\Folder_MainProgram.jpg" ) );
                bmpPlanetFileOfMainProgram = new Bitmap( Paths.Res.RePath( "\\Common\\Image\\File_MainProgram.jpg" ) );
            }


			m_FileListView.SmallImageList = new ImageList();
            m_FileListView.SmallImageList.ImageSize = new Size(21, 21);
			m_FileListView.SmallImageList.Images.Add( bmpPlanetFolder );
			m_FileListView.SmallImageList.Images.Add( bmpPlanetFile );
			m_FileListView.SmallImageList.Images.Add( bmpPlanetFolderOfMainProgram );
			m_FileListView.SmallImageList.Images.Add( bmpPlanetFileOfMainProgram );

        }

    }
}
