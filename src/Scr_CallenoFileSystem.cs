/*
 * Hosts a popup file browser built from four parts: a file-list data object, a list view bound to
 * it, a drive list, and a label showing the current path and free space. Choosing a drive or a
 * folder changes the data object's root or current path and then calls RefreshList. RefreshList
 * reloads the data, rebuilds the view and rewrites the label. Activating a file raises each
 * browser action name stored by SetFileSelectAction, in list order. The child controls exist only
 * after On_Init has run. On_Show turns drive detection on and refreshes; On_Hide turns it off.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using System.Windows.Forms;
using Calleno.OpenCNC.Forms;
using System.IO;
using Calleno.OpenCNC;

using Calleno.MMICommon;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Screen that owns the three child controls and passes the view's refresh-finished
    /// notification on through its own OnRefreshFinished event.
    /// </summary>
    public class Scr_CallenoFileSystem:ScreenBase
    {
        //-------------------------------------------------
        public delegate void RefreshFinished();
        public event RefreshFinished OnRefreshFinished;
        //-------------------------------------------------
        public delegate void RefreshStart();
        /// <summary>
        /// Raised at the very start of RefreshList, before any reloading begins.
        /// </summary>
        public event RefreshStart OnRefreshStart;
        //-------------------------------------------------
        //-------------------------------------------------
        OBControl.OBFileListDataBase m_FileListData;
        /// <summary>
        /// Constructed over m_FileListData, so the view reads its entries from that same data
        /// object.
        /// </summary>
        OBControl.OBFileListViewBase m_FileListView;
        OBControl.OBDriverList m_FileDevice;
        
        /// <summary>
        /// Holds the current path, a localized label and the free space in KB; only RefreshList
        /// rewrites it.
        /// </summary>
        Label m_lbPathAndFreeSpace;
        /// <summary>
        /// Action names raised in list order when a file is activated. It is null until
        /// SetFileSelectAction is called, and while null, file activation does nothing. The
        /// caller's list is kept by reference, so later changes to that list change which actions
        /// fire.
        /// </summary>
        List<string> m_FileSelectAction;
        //-------------------------------------------------
        //-------------------------------------------------
        public Scr_CallenoFileSystem()
        {
            // ScreenName doubles as the help file key.
            ScreenName = "CallenoFileSystem";
            m_szHelpFile = ScreenName;

            // Only registers the action handlers; the child controls are created in On_Init, not
            // here.
            CreateScreen();

            CloseButtonVisible = false;
            SetPopupbase(true);
            // The popup bounds go through ReLayout; On_Init later passes the screen's current
            // bounds to SetLayout.
            this.Location = ReLayout.Point(50, 15);
            this.Size = ReLayout.Size(700, 455);

        }
        //-------------------------------------------------
        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            // Stops drive detection and disables refresh on both the view and the data while
            // hidden. On_Show switches detection back on and reloads the list.
            m_FileDevice.DetectRuntimeEnabled = false;
            m_FileListView.DisableRefresh();
            m_FileListData.DisableRefresh();
        }//public override void OnHide(object sender, ActionEventArgs e)
        //-------------------------------------------------
        public List<string> GetAllFileName()
        {
            // AllFiles returns a copy of the data's file list, so folders can be inserted into it.
            List<string> fileNames = m_FileListData.AllFiles;

            // Folders are added only when the view allows folder selection, and they are placed
            // ahead of all files.
            if (m_FileListView.isFolderSelectable)
            {
                // Walking the directories backwards while inserting at index 0 keeps their
                // original order. For dirs [A, B] and files [f], the list goes to [B, f] and then
                // [A, B, f].
                for (int i = m_FileListData.AllDirs.Count - 1; i >= 0; --i)
                {
                    fileNames.Insert(0, m_FileListData.AllDirs[i]);
                }//for (int i = m_FileListData.AllDirs.Count - 1; i >= 0; --i)
            }

            return fileNames;
        }//public List<string> GetAllFileName()
        //-------------------------------------------------
        public List<string> GetSelectFileName()
        {
            // Returns whatever the view reports as selected; unlike GetAllFileName, no directories
            // are added here.
            List<string> fileNames = m_FileListView.GetSelectedFiles();

            return fileNames;
        }//public List<string> GetSelectFileName()
        //-------------------------------------------------
        public string GetCurrentPath()
        {
            return m_FileListData.CurPath;
        }
        //-------------------------------------------------
        public void SelectAll()
        {
            m_FileListView.SelectAllFile(true);
        }
        //-------------------------------------------------
        public void CancelSelectAll()
        {
            // Passing false clears the selection that SelectAll made.
            m_FileListView.SelectAllFile(false);
        }
        //-------------------------------------------------
        public void SetDefaultPath(String szPath)
        {
            // Changes the data object's root and reloads at once; drive selection reaches the list
            // through this method.
            m_FileListData.DefaultRootPath = szPath;
            RefreshList();
        }
        //-------------------------------------------------
        public void SetFilter(String szFilter)
        {
            // The filter shows immediately because the list is reloaded right after it is set.
            m_FileListData.SetFilter(szFilter);
            RefreshList();
        }
        //-------------------------------------------------
        public void SetShowSubDir(bool bShowSubDir)
        {
            // Unlike SetDefaultPath and SetFilter, this does not call RefreshList itself.
            m_FileListData.SetShowSubDir(bShowSubDir);
        }
        //-------------------------------------------------
        public void SetLayout(Point Location, Size ScreenSize, bool bShowDriver)
        {
            // Stacks the drive list, the path label and the file view top to bottom below the
            // title bar, each at the full given width.
            int nWidth = ScreenSize.Width;
            int nTotalHeight = ScreenSize.Height;
            int nDeviceListH = 0;
            int nCurPathH = 0;
            int nDirViewH = 0;
            int nCurPos = 0;
            
            m_FileDevice.Width = nWidth;
            m_lbPathAndFreeSpace.Width = nWidth;
            m_FileListView.Width = nWidth;

            Point Loc = TitleLocation;
            nCurPos = Loc.Y + TitleSize.Height;      //開始座標
            nTotalHeight -= TitleSize.Height;        //可用高度
            // The path label gets 5% of the height left after the title. Example: a 455-high
            // screen with a 30-high title leaves 425, so the label gets (int)21.25 = 21.
            nCurPathH = (int)(0.05 * nTotalHeight);
            
            //隱藏DriverView
            if (bShowDriver)
            {
                // When shown, the drive list takes 20%, which is 85 in that example. When hidden
                // it keeps height 0, and the controls below move up into its place.
                nDeviceListH = (int)(0.2 * nTotalHeight);
            }

            // The file view takes the remainder, so rounding losses land there: 425 - 85 - 21 =
            // 319.
            nDirViewH = nTotalHeight - nDeviceListH - nCurPathH;

            m_FileDevice.Height = nDeviceListH;
            m_lbPathAndFreeSpace.Height = nCurPathH;
            m_FileListView.Height = nDirViewH;

            // Only Y is recomputed; each control keeps its current X.
            m_FileDevice.Location  = new System.Drawing.Point(m_FileDevice.Location.X, nCurPos);
            nCurPos += nDeviceListH;
            m_lbPathAndFreeSpace.Location = new System.Drawing.Point(m_lbPathAndFreeSpace.Location.X, nCurPos);
            nCurPos += nCurPathH;
            m_FileListView.Location = new System.Drawing.Point(m_FileListView.Location.X, nCurPos);            

            // The screen's own bounds are set last, straight from Location and ScreenSize, with no
            // ReLayout call.
            this.Width = ScreenSize.Width;
            this.Height = ScreenSize.Height;
            this.Left = Location.X;
            this.Top = Location.Y;           
        }//public void SetLayout(Point Location, Size ScreenSize, bool bShowDriver)
        //-------------------------------------------------
        public void SetFileListProperty(bool bMultiSelected, 
                                        bool bFolderSelectable,
                                        bool bShowComment)
        {
            m_FileListView.MultiSelected = bMultiSelected;
            // This flag also decides whether GetAllFileName puts directories into its result.
            m_FileListView.isFolderSelectable = bFolderSelectable;
            m_FileListData.isShowComment = bShowComment;
        }//public void SetFileListProperty()
        //-------------------------------------------------
        public void RefreshList()
        {
            if (OnRefreshStart != null)
                OnRefreshStart();

            // Refresh is disabled on both the view and the data. The data is then reloaded before
            // the view is rebuilt from it, so the view reflects the new contents.
            m_FileListView.DisableRefresh();
            m_FileListData.DisableRefresh();
            //. Update Data
            m_FileListData.RefreshList();
            //. Update View
            m_FileListView.RefreshFileList();

            //. Update Current Path
            string szCurPath = GetCurrentPath();    
            //. Update Free Space
            UInt64 nFreeSpace = Disk.GetFreeSpace(szCurPath) / 1000ul;

            // Free space is integer-divided by 1000 and shown with a KB suffix. For example,
            // 1,234,567 becomes 1234.
            m_lbPathAndFreeSpace.Text = szCurPath + "  "  + ResMap.Lookup("MMI::Program::RestSpace") + ":" + nFreeSpace + "KB";
                        
        }//public void RefreshList()
        //-------------------------------------------------
        public void SetFileSelectAction(List<string> ActionList)
        {
            m_FileSelectAction = ActionList;
        }//public void SetFileSelectAction()
        //-------------------------------------------------
        //-------------------------------------------------
        protected override void On_Init()
        {
            //. Create Member
            m_FileListData = new OBControl.OBFileListDataBase();
            // Subdirectories are shown by default. This is set before the view is created over the
            // data object.
            SetShowSubDir(true);

            // The view takes the data object in its constructor, so the data object has to be
            // created first.
            m_FileListView = new OBControl.OBFileListViewBase(m_FileListData);

            m_FileListView.MultiSelected = false;
            m_FileListView.ForeColor = System.Drawing.Color.Black;
            m_FileListView.BackColor = System.Drawing.Color.White;
            m_FileListView.Font = new System.Drawing.Font(MMIConfig.DefAppFontType,
                                                                            MMIConfig.FileList_FontSize * (float)MMIConfig.ScreenStretch,
                                                                            System.Drawing.FontStyle.Regular);
            m_FileListView.OnRefreshFinished += new OBControl.OBFileListViewBase.RefreshFinished(m_FileListView_OnRefreshFinished);
            // Both file and folder activation arrive in this one handler and are split there by
            // item type.
            m_FileListView.OnFileSelected += new OBControl.OBFileListViewBase.OnFileSelectedEventHandler(m_FileListView_OnFileSelected);
            
            this.Controls.Add(m_FileListView);

            m_FileDevice = new OBControl.OBDriverList(OBControl.ImagePicture.NormalImageList);

            m_FileDevice.ForeColor = System.Drawing.Color.Black;
            m_FileDevice.BackColor = System.Drawing.Color.White;
            m_FileDevice.TabIndex = 2;
            // A drive choice goes to m_FileDevice_OnDriverSelected, which checks the device before
            // changing the root.
            m_FileDevice.OnDriverSelected += new OBControl.OBDriverList.OnDriverSelectedEventHandler(m_FileDevice_OnDriverSelected);
            this.Controls.Add(m_FileDevice);

            // The initial root is the external device path from MMIApi. Nothing is listed until
            // RefreshList runs, at the latest in On_Show.
            m_FileListData.DefaultRootPath = MMIApi.ExternalDevice();
            //-------------------------------------------------
            //-------------------------------------------------
            m_lbPathAndFreeSpace = new Label();
            m_lbPathAndFreeSpace.Font = new System.Drawing.Font(MMIConfig.DefAppFontType,
                                                                                             MMIConfig.FileList_FontSize * (float)MMIConfig.ScreenStretch,
                                                                                             System.Drawing.FontStyle.Regular);
            m_lbPathAndFreeSpace.ForeColor = System.Drawing.Color.Black;
            m_lbPathAndFreeSpace.BackColor = System.Drawing.Color.Silver;

            this.Controls.Add(m_lbPathAndFreeSpace);

            // Lays out the children inside the screen's current bounds, with the drive list
            // visible.
            SetLayout(this.Location, this.Size, true);

            // Defaults are single selection, folders not selectable, and comment display taken
            // from MMIConfig.
            SetFileListProperty(false, false, MMIConfig.isShowComment);
        }//protected override void On_Init()
        //-------------------------------------------------
        protected override void On_Show()
        {
            //.Update Driver Icon
            m_FileDevice.StartIndex = Machine.Param.ExtDisk_ID;
            // StartIndex is set from the external disk ID before the device status is re-read.
            // Detection then stays on until On_Hide.
            m_FileDevice.RefreshDeviceStatus();
            m_FileDevice.DetectRuntimeEnabled = true;

            // Every show reloads the current path, so changes made while the screen was hidden
            // appear.
            RefreshList();
        }//public override void OnShow()
        //-------------------------------------------------
        protected internal override void SetChildFocus()
        {
            m_FileListView.SetFocus();
        }//public void SetChildFocus()
        //-------------------------------------------------
        private void CreateScreen()
        {
            InitFenuActionDic();
        }//private void CreateScreen()
        //-------------------------------------------------
        private void InitFenuActionDic()
        {
            // The first action loads the screen on demand and raises a browser action; the second
            // switches to this screen.
            AddAction("GetCallenoFileSystem", GetCallenoFileSystem);
            AddAction("DoShowCallenoFileSystem", DoShowCallenoFileSystem);
        }//private void InitFenuActionDic()
        //-------------------------------------------------
        private void GetCallenoFileSystem(object sender, ActionEventArgs e)
        {
            // Loads the screen only on the first request, then raises the CallenoFileSystem
            // browser action every time.
            if (!Loaded)
                LoadScreen();

            RaiseBrowserAction(this, new ActionEventArgs("CallenoFileSystem"));
        }//private void GetCallenoFileSystem(object sender, ActionEventArgs e)
        //-------------------------------------------------
        private void DoShowCallenoFileSystem(object sender, ActionEventArgs e)
        {
            RaiseSwitchScreen();
        }//private void DoShowCallenoFileSystem(object sender, ActionEventArgs e)
        //-------------------------------------------------
        private void m_FileDevice_OnDriverSelected(object sender, OBControl.OBDriverList.SelectEventArgs e)
        {
            string szDevice = e.SelectDevice;

            // The network entry is handled apart from disks. It needs an active NetDir connection,
            // then always roots at \NETWORK\CNC without the Dir.Exist check.
            if (Str.Equ(szDevice, "\\NETWORK"))
            {
                if (!NetDir.API.bConnect)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::FileMgr::DirNotExist"), ResMap.Lookup("MMI::FileMgr::Title"));
                    return;
                }

                szDevice = "\\NETWORK\\CNC";
                SetDefaultPath(szDevice);
                return;
            }

            // Any other device must exist as a directory. Otherwise a localized message is shown
            // and the root is left unchanged.
            if (!Disk.Dir.Exist(szDevice))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::FileMgr::DirNotExist"), ResMap.Lookup("MMI::FileMgr::Title"));
                return;
            }

            SetDefaultPath(szDevice);
        }//private void m_FileDevice_OnDriverSelected(object sender, OBControl.OBDriverList.SelectEventArgs e)
        //-------------------------------------------------
        private void m_FileListView_OnFileSelected(object sender, OBControl.OBFileListViewBase.SelectEventArgs Args)
        {
            // Files trigger the configured actions; any other item type is treated as a folder
            // name relative to the current path.
            if (Args.Type == OBControl.OBFileListViewBase.EItemType.File)
            {
                OnFileSelect();
                return;
            }

            string szName = Args.Name;
            OnFolderSelect(szName);
        }//private void m_FileListView_OnFileSelected(object sender, OBControl.OBFileListViewBase.SelectEventArgs Args)
        //-------------------------------------------------
        private void OnFolderSelect(string szName)
        {
            string szPath = GetCurrentPath();

            // ".." strips the last path segment, so \NETWORK\CNC\Sub becomes \NETWORK\CNC.
            if (Str.Equ(szName, ".."))
            {
                int nIndex = szPath.LastIndexOf("\\");
                // An index of 0, or -1 when there is no backslash, means there is no parent to
                // move to. For example, \NETWORK stays where it is.
                if (nIndex <= 0)
                    return;

                szPath = szPath.Substring(0, nIndex);
                SetCurPath(szPath);
                return;
            }

            // Any other name is appended as a child folder, so \NETWORK\CNC plus Sub gives
            // \NETWORK\CNC\Sub.
            szPath = szPath + "\\" + szName;
            SetCurPath(szPath);
        }//private void OnFolderSelect(string szName)
        //-------------------------------------------------
        private void SetCurPath(string szNewPath)
        {
            // Moves the current path and reloads, while DefaultRootPath stays as it was.
            m_FileListData.CurPath = szNewPath;
            RefreshList();
        }//private void SetCurPath(string szNewPath)
        //-------------------------------------------------
        private void OnFileSelect()
        {
            if (m_FileSelectAction == null)
                return;

            for (int i = 0; i < m_FileSelectAction.Count; i++)
            {
                // Each name is raised in its own ActionEventArgs with this screen as sender; the
                // selected file is not carried in the args.
                RaiseBrowserAction(this, new ActionEventArgs(m_FileSelectAction[i]));
            }
        }//private void OnFileSelect()
        //-------------------------------------------------
        private void m_FileListView_OnRefreshFinished()
        {
            if (OnRefreshFinished != null)
                OnRefreshFinished();
        }//private void m_FileListView_OnRefreshFinished()
        //-------------------------------------------------
    }
}//namespace Calleno.MMICommon
