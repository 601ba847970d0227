/*
 * Runs a screen for moving files between the machine and an external device, in one of two modes.
 * Action strings arrive through ProcessAction. The import and export actions set a title and a
 * file filter. They then call ShowImportLayout or ShowExportLayout, which load an XML page into
 * the background browser, set m_nIsExport, choose which file lists are visible, and call
 * ComponentLayoutAdjust. ComponentLayoutAdjust places the lists using rectangles read from that
 * page. A device chosen in the driver list re-roots the source list on import or the destination
 * list on export, depending on m_nIsExport. The page must be loaded before layout runs, because
 * every rectangle and path caption lives in the browser's ComponentProperty table.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.OBControl;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Holds one title label, three file lists and a device list on top of a browser-drawn
    /// background. Which lists are visible at a given moment depends on the mode and on TCP mode.
    /// </summary>
    class Scr_FileI_E : ScreenBase
    {
        #region m_oclblTitle
        /// <summary>
        /// Starts with placeholder text; each layout call replaces it with m_szFileIETitle when
        /// that string is not empty.
        /// </summary>
        private OCLabel m_oclblFileIETitle;
        #endregion

        #region Source File
        /// <summary>
        /// Multi-select source list, used for every import and for export when not in TCP mode.
        /// </summary>
        OBFileList m_FileSrc;
        #endregion

        #region Destination File
        /// <summary>
        /// Destination list; shown only in export mode and hidden by the import layout.
        /// </summary>
        OBFileList m_FileDes;
        #endregion

        #region CDC_File List
        /// <summary>
        /// Replaces m_FileSrc as the export source when OcApiTCP.IsTCPMode() is true; its Visible
        /// flag decides which list the select actions and SaveCheckedItem act on.
        /// </summary>
        OBDipoleFileList m_DipoleFileSrc;
        #endregion

        #region Machine File Device
        /// <summary>
        /// Device list; its selection handler feeds a new root path into the source or destination
        /// list.
        /// </summary>
        OBDriverList m_FileDevice;
        #endregion

        #region Other Member
        /// <summary>
        /// Refreshed from Disk.GetFreeSpace each time a device selection passes the existence
        /// checks.
        /// </summary>
        ulong m_nDiskFreeSpace = 0;
        /// <summary>
        /// Background page host; its ComponentProperty table supplies the layout rectangles and
        /// receives the source/destination path captions.
        /// </summary>
        private OCBrowser m_ocbBackgnd;
        /// <summary>
        /// Snapshot of selected files taken by SaveCheckedItem; starts as an empty list.
        /// </summary>
        private List<string> m_szCheckedList = new List<string>();

        /// <summary>
        /// Mode flag: 1 after an export layout, 0 after an import layout; only these two values are
        /// assigned.
        /// </summary>
        int m_nIsExport = 0;

        /// <summary>
        /// Assigned only by the three import/export actions, and read with .Length by every layout
        /// method, so one of those actions must run first.
        /// </summary>
        string m_szFileIETitle;
        #endregion

        #region Init/Quit
        /// <summary>
        /// The base constructor runs before CreateScreen sets the screen and help names.
        /// </summary>
        public Scr_FileI_E()
            : base()
        {
            CreateScreen();
        }
        #endregion

        #region Show/Hide
        /// <summary>
        /// Stops runtime device polling while hidden; On_Show turns it back on.
        /// </summary>
        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            m_FileDevice.DetectRuntimeEnabled = false;
        }
        #endregion

        #region Process Action
        /// <summary>
        /// Dispatches fenubar/key action strings; unknown actions are ignored, and any exception
        /// from a branch is reported as one generic message instead of propagating.
        /// </summary>
        protected internal override void ProcessAction(
            object sender, ActionEventArgs e)
        {
            try
            {
                switch (e.Action)
                {
                    // The dipole list is visible only in a TCP-mode export layout, so in every
                    // other state these select actions go to m_FileSrc.
                    case "DoI_E_SelectFile":
                        if (m_DipoleFileSrc.Visible)
                        {
                            m_DipoleFileSrc.SelectFile();
                            return;
                        }
                        else
                        {
                            m_FileSrc.SelectFile();
                            return;
                        }
                    case "DoI_E_SelectAll":
                        if (m_DipoleFileSrc.Visible)
                        {
                            m_DipoleFileSrc.SelectAllFile(true);
                            return;
                        }
                        else
                        {
                            m_FileSrc.SelectAllFile(true);
                            return;
                        }
                    case "DoI_E_SelectCancel":
                        if (m_DipoleFileSrc.Visible)
                        {
                            m_DipoleFileSrc.SelectAllFile(false);
                            return;
                        }
                        else
                        {
                            m_FileSrc.SelectAllFile(false);
                            return;
                        }
                    // Both file lists use this as their BackAction, so pressing back returns focus
                    // to the device list, starting at the external disk entry.
                    case "DoI_E_DeviceChange":
                        m_FileDevice.StartIndex = Machine.Param.ExtDisk_ID;
                        m_FileDevice.SetFocus();
                        break;
                    // Toggles focus between the destination list and whichever source list the
                    // current mode uses; nothing happens unless m_FileDes.Selected is true.
                    case "Do_I_E_SwitchFocus":
                        if(m_FileDes.Selected)
                        {
                            // Picks the source list by the same TCP-mode test that
                            // ShowExportLayout uses to choose between the dipole list and
                            // m_FileSrc.
                            if (OcApiTCP.IsTCPMode())
                            {
                                if (m_DipoleFileSrc.Focused)
                                {
                                    m_FileDes.SetFocus();
                                }
                                else
                                {
                                    m_DipoleFileSrc.SetFocus();
                                }
                            }
                            else
                            {
                                if (m_FileSrc.Focused)
                                {
                                    m_FileDes.SetFocus();
                                }
                                else
                                {
                                    m_FileSrc.SetFocus();
                                }
                            }
                        }
                        break;
                    // The three screen-switch actions below each set a title and filter, then
                    // rebuild the layout.
                    case "ShowExportMacro":                        
                        ShowExportMacro();
                        break;
                    case "ShowImportMacro":
                        ShowImportMacro();
                        break;
                    case "DoSysFileImport":
                        DoSysFileImport();
                        break;
                    default:
                        break;
                }
            }
            catch
            {
                // Any failure in the dispatch above ends here with a fixed text, so the original
                // exception is not shown.
                ShowMessageBox.Show("Error: File Import/Export => ProcessAction");
            }
        }

        /// <summary>
        /// 按下back鍵時保存當前選中的列表
        /// </summary>
        public void SaveCheckedItem(object sender, EventArgs e)
        {
            // Reads from whichever list is visible, and replaces the stored list rather than
            // merging with it.
            if (m_DipoleFileSrc.Visible)
            {
                m_szCheckedList = m_DipoleFileSrc.GetSelectedFiles();
            }
            else
            {
                m_szCheckedList = m_FileSrc.GetSelectedFiles();
            }
        }
        /// <summary>
        /// Returns the last snapshot by reference; it stays empty until SaveCheckedItem has run
        /// once.
        /// </summary>
        public List<string> CheckedList
        {
            get
            {
                return m_szCheckedList;
            }
        }
        /// <summary>
        /// In export mode this reports the destination folder, otherwise the source folder; e.g.
        /// after ShowExportMacro it returns m_FileDes.InnerDirPath.
        /// </summary>
        public string DirPath
        {
            get
            {
                if (m_nIsExport == 1)//export time
                    return m_FileDes.InnerDirPath;
                else
                    return m_FileSrc.InnerDirPath;
            }
        }
        #endregion

        #region Init Screen
        /// <summary>
        /// Builds all controls once; the fixed positions and tiny 10x10 sizes are placeholders that
        /// ComponentLayoutAdjust overwrites after each page load.
        /// </summary>
        protected override void On_Init()
        {
            m_oclblFileIETitle = new OCLabel();
            m_oclblFileIETitle.Font
                 = new Font(MMIConfig.DefAppFontType, 12 * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            m_oclblFileIETitle.Location = ReLayout.Point(0, 0);
            m_oclblFileIETitle.Size = ReLayout.Size(800, 25);
            m_oclblFileIETitle.BorderStyle = BorderStyle.Fixed3D;
            m_oclblFileIETitle.Text = "OCL_FileImportitle";
            m_oclblFileIETitle.BackColor = Color.Blue;
            m_oclblFileIETitle.ForeColor = Color.White;
            m_oclblFileIETitle.TextAlign = ContentAlignment.TopCenter;
            Controls.Add(m_oclblFileIETitle);

            // The driver-selected handler is the only place that changes list roots from a device
            // pick.
            m_FileDevice = new OBDriverList(OBControl.ImagePicture.NormalImageList);
            m_FileDevice.ForeColor = Color.Black;
            m_FileDevice.BackColor = Color.White;
            m_FileDevice.TabIndex = 2;
            m_FileDevice.Location = ReLayout.Point(10, 25);
            m_FileDevice.Size = ReLayout.Size(790, 75);
            m_FileDevice.OnDriverSelected +=
                new OBDriverList.OnDriverSelectedEventHandler(m_FileDevice_OnDriverSelected);
            Controls.Add(m_FileDevice);

            // Back from the source list jumps to the device list; the refresh events toggle the
            // SelectAll button while the list reloads.
            m_FileSrc = new OBFileList();
            m_FileSrc.MultiSelected = true;
            m_FileSrc.ForeColor = Color.Black;
            m_FileSrc.BackColor = Color.White;
            m_FileSrc.ShowItemImage = true;
            m_FileSrc.ShowExtName = true;
            m_FileSrc.ShowSubDir = true;
            m_FileSrc.TabIndex = 1;
            m_FileSrc.Location = ReLayout.Point(10, 125);
            m_FileSrc.Size = ReLayout.Size(10, 10);
            m_FileSrc.NameLength = 200; //英文版不用旋轉得.就改成200吧..
            m_FileSrc.BackAction = "DoI_E_DeviceChange";
            m_FileSrc.Font = new Font(MMIConfig.DefAppFontType, MMIConfig.FileList_FontSize * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            m_FileSrc.OnFileSelected +=
                new OBFileList.OnFileSelectedEventHandler(m_FileSrc_OnFileSelected);
            m_FileSrc.OnRefreshFinished +=
                    new OBFileList.RefreshFinished(m_FileSrc_OnRefreshFinished);
            m_FileSrc.OnRefreshStart +=
                    new OBFileList.RefreshStart(m_FileSrc_OnRefreshStart);
            Controls.Add(m_FileSrc);

            // Selected is set to true here, which is what lets the SwitchFocus action work; the
            // destination list is not multi-select.
            m_FileDes = new OBFileList();
            m_FileDes.Selected = true;
            m_FileDes.ForeColor = Color.Black;
            m_FileDes.BackColor = Color.White;
            m_FileDes.ShowItemImage = true;
            m_FileDes.ShowExtName = true;
            m_FileDes.ShowSubDir = true;
            m_FileDes.TabIndex = 1;
            m_FileDes.Location = ReLayout.Point(370, 125);
            m_FileDes.Size = ReLayout.Size(10, 10);
            m_FileDes.NameLength = 200; //英文版不用旋轉得.就改成200吧..
            m_FileDes.BackAction = "DoI_E_DeviceChange";
            m_FileDes.OnFileSelected +=
                new OBFileList.OnFileSelectedEventHandler(m_FileDes_OnFileSelected);
            Controls.Add(m_FileDes);

            //obdipolefilelist
            m_DipoleFileSrc = new OBDipoleFileList();
            // Sits at the same spot as m_FileSrc, because only one of the two source lists is
            // visible at a time.
            m_DipoleFileSrc.MultiSelected = true;
            m_DipoleFileSrc.Location = ReLayout.Point(10, 125);
            m_DipoleFileSrc.Size = ReLayout.Size(10, 10);//這邊要用Layout重算
            m_DipoleFileSrc.BackColor = Color.White;
            m_DipoleFileSrc.ForeColor = Color.Black;
            m_DipoleFileSrc.ShowItemImage = true;
            m_DipoleFileSrc.ShowExtName = true;
            m_DipoleFileSrc.ShowSubDir = true;
            m_DipoleFileSrc.Font = new Font(MMIConfig.DefAppFontType, 14 * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            m_DipoleFileSrc.Text = "m_DipoleFileSrc";
            Controls.Add(m_DipoleFileSrc);

            // Parented directly to the screen and sized to it; OnResize later keeps it under the
            // client rect and behind the other controls.
            m_ocbBackgnd = new OCBrowser();
            m_ocbBackgnd.Parent = this;
            m_ocbBackgnd.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbBackgnd.Location = new Point(0, 0);
            m_ocbBackgnd.Size = new Size(Width, Height);
            m_ocbBackgnd.BorderStyle = BorderStyle.Fixed3D;
            m_ocbBackgnd.Text = "m_Backgnd";
            m_ocbBackgnd.TabStop = false;
            // 800x470 is the design size the XML coordinates are written for.
            m_ocbBackgnd.XmlDefaultSize = new Size(800, 470);
            // Loads the import page so that ComponentProperty already has entries before any
            // layout call.
            m_ocbBackgnd.LoadPage(Paths.Res.RePath("Screen\\SysFileMgr\\Brw_SysFileMgr_Import.xml"), true);
        }
        #endregion

        #region Other Function
        /// <summary>
        /// Puts the device list back at the external disk and refreshes it before reloading the
        /// source list, then re-enables the polling that On_Hide turned off.
        /// </summary>
        protected override void On_Show()
        {
            m_FileDevice.StartIndex = Machine.Param.ExtDisk_ID;
            m_FileDevice.RefreshDeviceStatus();
            m_FileSrc.RefreshFileList();
            m_FileSrc.SetFocus();
            m_FileDevice.DetectRuntimeEnabled = true;
        }

        /// <summary>
        /// The null check covers resize events that arrive before On_Init has created the browser;
        /// SendToBack keeps it under the lists.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            Rectangle rec = GetClientRect();
            if (m_ocbBackgnd != null)
            {
                m_ocbBackgnd.Location = new Point(rec.X, rec.Y);
                m_ocbBackgnd.Size = new Size(rec.Width, rec.Height);
                m_ocbBackgnd.SendToBack();
            }
            base.OnResize(e);
        }

        /// <summary>
        /// The screen name also serves as the help file key.
        /// </summary>
        private void CreateScreen()
        {
            ScreenName = "Scr_File_E";
            m_szHelpFile = ScreenName;
        }
        //sys file import to machine
        private void DoSysFileImport()
        {
            //Show Import UI
            RaiseSwitchScreen();

            // The filter is a semicolon-joined list of file name patterns; optional entries are
            // appended below only for machine features that are enabled.
            m_szFileIETitle = ResMap.Lookup("MMI::SysFile::Import::SysFileTitle");
            m_FileSrc.Filter = "cnc.lad;AlarmPLC_???.xml;Registry.dat;Param.dat;Paramext.pxt;Paramext_???.xml;Paramext_RBit_???.xml;AlarmMacro_???.xml";
            if (Machine.isEnableSerialPLCAxis)
            {
                // Two SerialPLCParam patterns are added, one with a single ? and one with two, so
                // names of both lengths pass the filter.
                m_FileSrc.Filter += ";SerialPLCParam?.dat";
                m_FileSrc.Filter += ";SerialPLCParam??.dat";
            }
            if (Machine.isEnableECam)
            {
                m_FileSrc.Filter += ";ECam.xml";
            }
            if (Machine.isEnableRotTurrent)
            {
                m_FileSrc.Filter += ";RotParam.dat";
            }

            // Import starts from the external device root; the destination caption is left empty
            // because import shows no destination list.
            ShowImportLayout(MMIApi.ExternalDevice(), "");
        }

        //use by screen switch page
        private void ShowImportMacro()
        {
            RaiseSwitchScreen();
            m_szFileIETitle = ResMap.Lookup("MMI::SysFile::Import::MacroTitle");
            // Replaces any system-file filter left by DoSysFileImport with the general
            // file-manager types.
            m_FileSrc.Filter = MMIConfig.ScrFilemgr_FileType;
            ShowImportLayout(MMIApi.ExternalDevice(), "");
        }
        //use by screen switch page
        private void ShowExportMacro()
        {
            RaiseSwitchScreen();
            m_szFileIETitle = ResMap.Lookup("MMI::SysFile::Expoert::MacroTitle");
            // DoSysFileImport may have left its system-file filter on m_FileSrc, so the macro
            // filter is restored before exporting.
            if (m_FileSrc.Filter != MMIConfig.ScrFilemgr_FileType)
            {
                m_FileSrc.Filter = MMIConfig.ScrFilemgr_FileType;
            }
            // Export always goes from the CNC macro directory to the external device.
            ShowExportLayout(Paths.CncDir.Macro, MMIApi.ExternalDevice());
        }

        /// <summary>
        /// Reads Top/Left/Width/Height for each named panel from the loaded page and offsets them
        /// by the client rect origin, plus 2 px horizontally. Example: rec at (0,30) with
        /// PanelSrc.Left=10 and Top=60 gives a location of (12,90). It must run after LoadPage.
        /// </summary>
        private void ComponentLayoutAdjust()
        {
            int nTop, nLeft, nWidth, nHeight;
            Rectangle rec = GetClientRect();
            if (m_oclblFileIETitle != null)
            {
                nTop = Num.FastIntParse(m_ocbBackgnd.ComponentProperty["Lab_Title.Top"]);
                nLeft = Num.FastIntParse(m_ocbBackgnd.ComponentProperty["Lab_Title.Left"]);
                nWidth = Num.FastIntParse(m_ocbBackgnd.ComponentProperty["Lab_Title.Width"]);
                nHeight = Num.FastIntParse(m_ocbBackgnd.ComponentProperty["Lab_Title.Height"]);
                m_oclblFileIETitle.Location = new Point(rec.X + nLeft + 2, rec.Y + nTop);
                m_oclblFileIETitle.Size = new Size(nWidth, nHeight);
            }
            // Both source lists get the same PanelSrc rectangle, since only one of them is shown.
            if (m_FileSrc != null || m_DipoleFileSrc != null)
            {
                nTop = Num.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelSrc.Top"]);
                nLeft = Num.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelSrc.Left"]);
                nWidth = Num.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelSrc.Width"]);
                nHeight = Num.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelSrc.Height"]);
                m_FileSrc.Location = new Point(rec.X + nLeft + 2, rec.Y + nTop);
                m_FileSrc.Size = new Size(nWidth, nHeight);
                m_DipoleFileSrc.Location = new Point(rec.X + nLeft + 2, rec.Y + nTop);
                m_DipoleFileSrc.Size = new Size(nWidth, nHeight);
            }
            // The destination panel is laid out only while m_FileDes is visible, which happens
            // only in export.
            if (m_FileDes != null && m_FileDes.Visible)
            {
                nTop = Num.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelDes.Top"]);
                nLeft = Num.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelDes.Left"]);
                nWidth = Num.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelDes.Width"]);
                nHeight = Num.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelDes.Height"]);
                m_FileDes.Location = new Point(rec.X + nLeft + 2, rec.Y + nTop);
                m_FileDes.Size = new Size(nWidth, nHeight);
            }
            if (m_FileDevice != null)
            {
                nTop = Num.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelDevice.Top"]);
                nLeft = Num.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelDevice.Left"]);
                nWidth = Num.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelDevice.Width"]);
                nHeight = Num.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelDevice.Height"]);
                m_FileDevice.Location = new Point(rec.X + nLeft + 2, rec.Y + nTop);
                m_FileDevice.Size = new Size(nWidth, nHeight);
            }
        }
        #endregion

        #region OBFileListL Event

        /// <summary>
        /// Paired with m_FileSrc_OnRefreshStart, so SelectAll is available only once the list has
        /// finished loading.
        /// </summary>
        private void m_FileSrc_OnRefreshFinished()
        {
            //刷新完恢復
            Sys.Fenubar.Button["FileImportExport.SelectAll"].Enable();
        }
        private void m_FileSrc_OnRefreshStart()
        {
            //刷新列表的时候禁用全選按鈕
            Sys.Fenubar.Button["FileImportExport.SelectAll"].Disable();
        }

        /// <summary>
        /// Shows the folder the source list is in after each pick, which can change when a
        /// subdirectory is entered.
        /// </summary>
        void m_FileSrc_OnFileSelected(object sender, OBFileList.SelectEventArgs e)
        {
            m_ocbBackgnd.ComponentProperty["Lab_SrcPath.Caption"] = m_FileSrc.InnerDirPath;
        }
        void m_FileDes_OnFileSelected(object sender, OBFileList.SelectEventArgs e)
        {
            m_ocbBackgnd.ComponentProperty["Lab_DesPath.Caption"] = m_FileDes.InnerDirPath;
        }
        /// <summary>
        /// Maps a device pick to a root path: \NETWORK becomes \NETWORK\CNC, but only if the
        /// network is connected. Local paths must exist. On either failure a message is shown and
        /// no list changes.
        /// </summary>
        void m_FileDevice_OnDriverSelected(object sender, OBDriverList.SelectEventArgs e)
        {
            //e.SelectDevice 這一行由OBDriverList返回的
            string szNewDriverPath = e.SelectDevice;
            if (Str.Equ(szNewDriverPath, "\\NETWORK"))
            {
                if (!NetDir.API.bConnect)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::FileMgr::DirNotExist"), ResMap.Lookup("MMI::FileMgr::Title"));
                    return;
                }
                szNewDriverPath = "\\NETWORK\\CNC";
            }
            else if (!System.IO.Directory.Exists(szNewDriverPath))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::FileMgr::DirNotExist"), ResMap.Lookup("MMI::FileMgr::Title"));
                return;
            }

            // m_nIsExport decides which list gets the new root: the destination list on export,
            // the source list on import.
            if (m_nIsExport == 1)
            {
                //Export
                m_FileDes.DirPath = szNewDriverPath;
                m_ocbBackgnd.ComponentProperty["Lab_DesPath.Caption"] = m_FileDes.DirPath;
                //有時候Focus會跑掉...
                m_FileDes.SetFocus();
            }
            else
            {
                //Import
                m_FileSrc.DirPath = szNewDriverPath;
                //Import, 需要重新調整xml layout 的Export部分（指在New FolderName的Panel的關閉）
                m_ocbBackgnd.ComponentProperty["Lab_SrcPath.Caption"] = m_FileSrc.DirPath;
                //有時候Focus會跑掉...
                m_FileSrc.SetFocus();
            }
            // Reached only after a path has been accepted above; for the network case it uses the
            // mapped \NETWORK\CNC path.
            m_nDiskFreeSpace = Calleno.MMICommon.Tools.Disk.GetFreeSpace(szNewDriverPath);
        }
        #endregion

        #region Machine-User API
        /// <summary>
        /// Switches to import: loads the import page, hides the destination and dipole lists, and
        /// clears old selections. The path captions are written before layout, and focus goes to
        /// the source list only if its folder exists; otherwise it goes to the device list.
        /// </summary>
        private void ShowImportLayout(string szSrcPath, string szDesPath)
        {
            m_ocbBackgnd.LoadPage(Paths.Res.RePath("Screen\\SysFileMgr\\Brw_SysFileMgr_Import.xml"), true);

            m_nIsExport = 0;
            m_FileDes.Visible = false;
            m_DipoleFileSrc.Visible = false;
            m_FileSrc.Visible = true;
            // Import uses a wider name column than the 200 set in On_Init.
            m_FileSrc.NameLength = 270;                     //旋轉 (25/feb/2009)
            // The folder is reassigned only when it differs from the current one.
            if (m_FileSrc.InnerDirPath != szSrcPath)
            {
                m_FileSrc.DirPath = szSrcPath;
            }
            m_FileSrc.SelectAllFile(false);
            m_ocbBackgnd.ComponentProperty["Lab_SrcPath.Caption"] = szSrcPath;
            m_ocbBackgnd.ComponentProperty["Lab_DesPath.Caption"] = szDesPath;

            //調整畫面配置
            ComponentLayoutAdjust();
            if (m_szFileIETitle.Length != 0)
            {
                m_oclblFileIETitle.Text = m_szFileIETitle;
            }
            if (System.IO.Directory.Exists(szSrcPath))
            {
                m_FileSrc.SetFocus();
            }
            else
            {
                m_FileDevice.SetFocus();
            }
        }
        /// <summary>
        /// Switches to export. It loads the export page, shows the destination list, and picks the
        /// source list by TCP mode. The dipole list gets both its path and the file-type filter and
        /// is refreshed explicitly, while m_FileSrc keeps its own filter.
        /// </summary>
        private void ShowExportLayout(string szSrcPath, string szDesPath)
        {
            m_ocbBackgnd.LoadPage(Paths.Res.RePath("Screen\\SysFileMgr\\Brw_SysFileMgr_Export.xml"), true);
            m_nIsExport = 1;
            m_FileDes.Visible = true;
            if (m_FileDes.InnerDirPath != szDesPath)
            {
                m_FileDes.DirPath = szDesPath;
            }
            // In TCP mode the dipole list takes the source slot and always receives focus, whether
            // or not the path exists locally.
            if (OcApiTCP.IsTCPMode())
            {
                m_FileSrc.Visible = false;
                m_DipoleFileSrc.Visible = true;

                m_DipoleFileSrc.SetPathFilter(szSrcPath, MMIConfig.ScrFilemgr_FileType);
                m_DipoleFileSrc.RefreshFileList();
            }
            else
            {
                m_FileSrc.Visible = true;
                m_DipoleFileSrc.Visible = false;

                if (m_FileSrc.InnerDirPath != szSrcPath)
                {
                    m_FileSrc.DirPath = szSrcPath;
                }
                m_FileSrc.SelectAllFile(false);
            }
            m_ocbBackgnd.ComponentProperty["Lab_SrcPath.Caption"] = szSrcPath;
            m_ocbBackgnd.ComponentProperty["Lab_DesPath.Caption"] = szDesPath;

            //調整畫面配置
            ComponentLayoutAdjust();
            if (m_szFileIETitle.Length != 0)
            {
                m_oclblFileIETitle.Text = m_szFileIETitle;
            }
            if (OcApiTCP.IsTCPMode())
            {
                m_DipoleFileSrc.SetFocus();
            }
            else
            {
                // Without TCP mode, focus falls back to the device list when the macro folder is
                // missing.
                if (System.IO.Directory.Exists(szSrcPath))
                {
                    m_FileSrc.SetFocus();
                }
                else
                {
                    m_FileDevice.SetFocus();
                }
            }
        }

        /// <summary>
        /// Public variant of the two layout methods that takes a caller-chosen page file and mode.
        /// It always uses m_FileSrc and hides the dipole list, even for export. It does not set
        /// m_szFileIETitle, and any exception is swallowed with no message.
        /// </summary>
        public void Set_Import_Path(string szSrcPath, string szDesPath, string szOCBFile, bool bExport)
        {           
            try
            {
                m_ocbBackgnd.LoadPage(szOCBFile, true);
                if (bExport)
                {
                    m_nIsExport = 1;
                    m_FileDes.Visible = true;
                    if (m_FileDes.InnerDirPath != szDesPath)
                    {
                        m_FileDes.DirPath = szDesPath;
                    }
                }
                else
                {
                    m_nIsExport = 0;
                    m_FileDes.Visible = false;
                    // Only the import branch widens the name column; export leaves NameLength as
                    // it was.
                    m_FileSrc.NameLength = 270;                     //旋轉 (25/feb/2009)
                }
                m_DipoleFileSrc.Visible = false;
                m_FileSrc.Visible = true;

                if (m_FileSrc.InnerDirPath != szSrcPath)
                {
                    m_FileSrc.DirPath = szSrcPath;
                }
                m_FileSrc.SelectAllFile(false);
                m_ocbBackgnd.ComponentProperty["Lab_SrcPath.Caption"] = szSrcPath;
                m_ocbBackgnd.ComponentProperty["Lab_DesPath.Caption"] = szDesPath;

                //調整畫面配置
                ComponentLayoutAdjust();
                if (m_szFileIETitle.Length != 0)
                {
                    m_oclblFileIETitle.Text = m_szFileIETitle;
                }
                if (System.IO.Directory.Exists(szSrcPath))
                {                    
                    m_FileSrc.SetFocus();
                }
                else
                {                                    
                    m_FileDevice.SetFocus();
                }
            }
            catch
            {
            }
        }
        #endregion
    }
}
