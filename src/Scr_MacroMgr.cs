/*
 * Imports macro files from an external or network device into the CNC macro directory, and exports
 * them back out. The copy runs either locally or, when OcApiTCP reports TCP mode, through remote
 * transfer forms. On_Init builds a device list, a source file list, a destination file list and a
 * second source list, all over a browser background page, and caches panel geometry read from the
 * import and export XML pages. ShowImportLayout and ShowExportLayout set m_nIsExport, which
 * decides which list the device picker feeds and which directory m_DirPath returns. Browser
 * actions registered in InitFenuActionDic drive selection and focus. DoImportMacro and
 * DoExportMacro collect the checked names through GetSelectFiles, ask for confirmation, build full
 * paths, then either copy directly or hand off to RemoteUploadMacro or RemoteDownLoadMacro, whose
 * Stopped handlers report the outcome.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC.Threading;
using Calleno.MMICommon.OBControl;

using Calleno.MMICommon.Tools;
using Calleno.MMICommon.BackupRestore;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Screen registered as "MacroMgr"; controls are created in On_Init rather than the
    /// constructor, so members below may be null until On_Init has run.
    /// </summary>
    class Scr_MacroMgr : ScreenBase
    {
        /// <summary>
        /// Source list in import mode, and in export mode when not in TCP mode; its InnerDirPath is
        /// always the base for import source paths.
        /// </summary>
        private OBFileList m_FileSrc;
        /// <summary>
        /// Destination list; visible only in export mode, where its directory is the copy target.
        /// </summary>
        private OBFileList m_FileDes;
        /// <summary>
        /// Alternative source list used only in export mode under TCP; its Visible flag is what the
        /// selection actions test to choose between the two source lists.
        /// </summary>
        private OBDipoleFileList m_DipoleFileSrc;
        /// <summary>
        /// Device picker; selecting a device retargets either m_FileSrc or m_FileDes depending on
        /// m_nIsExport.
        /// </summary>
        private OBDriverList m_FileDevice;
        /// <summary>
        /// Browser page hosting the labels and panels; its ComponentProperty indexer is used both
        /// to read panel geometry and to set path and title captions.
        /// </summary>
        private OCBrowser m_ocbBackgnd;

        /// <summary>
        /// Panel geometry read once from the import page by InitialDefaultLayout and reapplied by
        /// ShowImportLayout.
        /// </summary>
        private Point m_ImportDeviceLocation, m_ImportSrcLocation, m_ImportDesLocation;
        private Size m_ImportDeviceSize, m_ImportSrcSize, m_ImportDesSize;
        /// <summary>
        /// Same geometry for the export page, reapplied by ShowExportLayout.
        /// </summary>
        private Point m_ExportDeviceLocation, m_ExportSrcLocation, m_ExportDesLocation;
        private Size m_ExportDeviceSize, m_ExportSrcSize, m_ExportDesSize;

        /// <summary>
        /// Set only by ShowImportLayout (0) and ShowExportLayout (1); starts at 0, so the screen
        /// behaves as import until a layout is shown.
        /// </summary>
        private int m_nIsExport = 0; // 0 for import, 1 for export

        /// <summary>
        /// Directory shown to the user in the confirmation dialogs: the destination directory when
        /// exporting, the source directory when importing.
        /// </summary>
        private string m_DirPath
        {
            get
            {
                if (m_nIsExport == 1)
                {
                    return m_FileDes.InnerDirPath;
                }
                return m_FileSrc.InnerDirPath;
            }
        }

        /// <summary>
        /// Replaced wholesale by each SaveCheckedItem call; it holds bare names as returned by the
        /// visible source list, not full paths.
        /// </summary>
        private List<string> m_szCheckedList = new List<string>();

        /// <summary>
        /// Passed to Frm_TCPFileDownload for exports; its messages are filled in On_Init and reused
        /// by Download_Stopped.
        /// </summary>
        private Frm_TCPFileTransfer.TStoppedPara m_downloadStoppedParam = new Frm_TCPFileTransfer.TStoppedPara();

        /// <summary>
        /// Passed to Frm_TCPFileSend for imports; read back by Upload_Stopped.
        /// </summary>
        private Frm_TCPFileTransfer.TStoppedPara m_uploadStoppedParam = new Frm_TCPFileTransfer.TStoppedPara();

        public Scr_MacroMgr()
        {
            CreateScreen();
            InitFenuActionDic();
        }

        /// <summary>
        /// Stops runtime device detection while hidden; On_Show turns it back on.
        /// </summary>
        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            m_FileDevice.DetectRuntimeEnabled = false;
        }

        /// <summary>
        /// Builds every control and caches layout. The sizes given here are overwritten by
        /// ComponentLayoutAdjust once a layout is shown.
        /// </summary>
        protected override void On_Init()
        {
            m_FileDevice = new OBDriverList(OBControl.ImagePicture.NormalImageList);
            m_FileDevice.ForeColor = Color.Black;
            m_FileDevice.BackColor = Color.White;
            m_FileDevice.TabIndex = 2;
            m_FileDevice.Location = ReLayout.Point(10, 25);
            m_FileDevice.Size = ReLayout.Size(790, 75);
            // Device selection is the only way the source or destination directory changes to
            // another drive.
            m_FileDevice.OnDriverSelected += new OBDriverList.OnDriverSelectedEventHandler(m_FileDevice_OnDriverSelected);
            Controls.Add(m_FileDevice);

            m_FileSrc = new OBFileList();
            m_FileSrc.MultiSelected = true;
            m_FileSrc.ForeColor = System.Drawing.Color.Black;
            m_FileSrc.BackColor = System.Drawing.Color.White;
            m_FileSrc.ShowItemImage = true;
            m_FileSrc.ShowExtName = true;
            m_FileSrc.ShowSubDir = true;
            m_FileSrc.TabIndex = 1;
            m_FileSrc.Location = ReLayout.Point(10, 125);
            m_FileSrc.Size = ReLayout.Size(10, 10);
            m_FileSrc.NameLength = 200;
            m_FileSrc.BackAction = "DoI_E_DeviceChange";
            // Only the source list gets the file-type filter; the destination list shows all
            // entries.
            m_FileSrc.Filter = MMIConfig.ScrFilemgr_FileType;
            m_FileSrc.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 14 * (float)MMIConfig.ScreenStretch, System.Drawing.FontStyle.Regular);
            m_FileSrc.OnFileSelected += new OBFileList.OnFileSelectedEventHandler(m_FileSrc_OnFileSelected);
            Controls.Add(m_FileSrc);

            m_FileDes = new OBFileList();
            m_FileDes.Selected = true;
            m_FileDes.ForeColor = System.Drawing.Color.Black;
            m_FileDes.BackColor = System.Drawing.Color.White;
            m_FileDes.ShowItemImage = true;
            m_FileDes.ShowExtName = true;
            m_FileDes.ShowSubDir = true;
            m_FileDes.TabIndex = 1;
            m_FileDes.Location = ReLayout.Point(370, 125);
            m_FileDes.Size = ReLayout.Size(10, 10);
            m_FileDes.NameLength = 200;
            m_FileDes.BackAction = "DoI_E_DeviceChange";
            m_FileDes.OnFileSelected += new OBFileList.OnFileSelectedEventHandler(m_FileDes_OnFileSelected);
            Controls.Add(m_FileDes);

            m_DipoleFileSrc = new OBDipoleFileList();
            m_DipoleFileSrc.MultiSelected = true;
            m_DipoleFileSrc.Location = ReLayout.Point(10, 125);
            m_DipoleFileSrc.Size = ReLayout.Size(10, 10);
            m_DipoleFileSrc.BackColor = Color.White;
            m_DipoleFileSrc.ForeColor = Color.Black;
            m_DipoleFileSrc.ShowItemImage = true;
            m_DipoleFileSrc.ShowExtName = true;
            m_DipoleFileSrc.ShowSubDir = true;
            m_DipoleFileSrc.Font = new Font(MMIConfig.DefAppFontType, 14 * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            m_DipoleFileSrc.Text = "m_DipoleFileSrc";
            Controls.Add(m_DipoleFileSrc);

            m_ocbBackgnd = new OCBrowser();
            m_ocbBackgnd.Parent = this;
            m_ocbBackgnd.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbBackgnd.Location = new Point(0, 0);
            m_ocbBackgnd.Size = new Size(this.Width, this.Height);
            m_ocbBackgnd.BorderStyle = BorderStyle.Fixed3D;
            m_ocbBackgnd.Text = "m_Backgnd";
            m_ocbBackgnd.TabStop = false;

            // InitialDefaultLayout loads the export page last, so the import page is loaded again
            // here to make it the page on screen.
            InitialDefaultLayout();
            m_ocbBackgnd.LoadPage(Paths.Res.RePath(@"Screen\MacroMgr\Brw_MacroMgr_Import.xml"), true);

            // Messages are the macro name plus a status text: download is the export direction and
            // upload is the import direction.
            m_downloadStoppedParam.SuccessMessage = ResMap.Lookup(@"MMI::SysFile::MacroName") + ResMap.Lookup(@"MMI::SysFile::Export::Success");
            m_downloadStoppedParam.FailMessage = ResMap.Lookup(@"MMI::SysFile::MacroName") + ResMap.Lookup(@"MMI::SysFile::Export::Fail");
            m_uploadStoppedParam.SuccessMessage = ResMap.Lookup(@"MMI::SysFile::MacroName") + ResMap.Lookup(@"MMI::SysFile::Import::Success");
            m_uploadStoppedParam.FailMessage = ResMap.Lookup(@"MMI::SysFile::MacroName") + ResMap.Lookup(@"MMI::SysFile::Import::Fail");
        }

        /// <summary>
        /// Device state is refreshed before the source list, and runtime detection is enabled only
        /// after that initial refresh.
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
        /// The help file name follows the screen name.
        /// </summary>
        private void CreateScreen()
        {
            this.ScreenName = "MacroMgr";
            this.m_szHelpFile = this.ScreenName;
        }

        /// <summary>
        /// Maps browser action names to handlers. Any action string on the page that is not
        /// registered here has no effect on this screen.
        /// </summary>
        private void InitFenuActionDic()
        {
            AddAction("ShowImportMacro", ShowImportMacro);
            AddAction("ShowExportMacro", ShowExportMacro);
            AddAction("DoImportExportSelectFile", DoImportExportSelectFile);
            AddAction("DoImportExportSelectAll", DoImportExportSelectAll);
            AddAction("DoImportExportSelectCancel", DoImportExportSelectCancel);
            AddAction("DoImportExportDeviceChange", DoImportExportDeviceChange);
            AddAction("DoImportExportSwitchFocus", DoImportExportSwitchFocus);
            AddAction("DoImportMacro", DoImportMacro);
            AddAction("DoExportMacro", DoExportMacro);
        }

        /// <summary>
        /// Reads from whichever source list is visible, since only one is visible at a time in
        /// every layout shown below. The sender and event args are unused, so GetSelectFiles can
        /// call this directly.
        /// </summary>
        private void SaveCheckedItem(object sender, System.EventArgs e)
        {
            if (m_DipoleFileSrc.Visible)
            {
                m_szCheckedList = this.m_DipoleFileSrc.GetSelectedFiles();
                return;
            }
            m_szCheckedList = this.m_FileSrc.GetSelectedFiles();
        }

        private void ShowImportMacro(object sender, ActionEventArgs e)
        {
            // Import starts with the external device as the source and leaves the destination
            // label blank; the fixed target is Paths.CncDir.Macro.
            RaiseSwitchScreen();
            ShowImportLayout(MMIApi.ExternalDevice(), "");
        }

        private void ShowExportMacro(object sender, ActionEventArgs e)
        {
            RaiseSwitchScreen();
            // Export starts with the CNC macro directory as the source and the external device as
            // the destination.
            ShowExportLayout(Paths.CncDir.Macro, MMIApi.ExternalDevice());
        }

        /// <summary>
        /// Applies cached panel geometry with a 2-pixel X offset, so a panel at (10,125) puts its
        /// list at (12,125). Both source lists get the same bounds, so switching their visibility
        /// needs no re-layout. The destination list is moved only while visible.
        /// </summary>
        private void ComponentLayoutAdjust(Point DeviceLocation, Size DeviceSize, Point SrcLocation, Size SrcSize, Point DesLocation, Size DesSize)
        {
            if (m_FileSrc != null || m_DipoleFileSrc != null)
            {
                m_FileSrc.Location = new Point(SrcLocation.X + 2, SrcLocation.Y);
                m_FileSrc.Size = SrcSize;
                m_DipoleFileSrc.Location = new Point(SrcLocation.X + 2, SrcLocation.Y);
                m_DipoleFileSrc.Size = SrcSize;
            }
            if (m_FileDes != null && m_FileDes.Visible)
            {
                m_FileDes.Location = new Point(DesLocation.X + 2, DesLocation.Y);
                m_FileDes.Size = DesSize;
            }
            if (m_FileDevice != null)
            {
                m_FileDevice.Location = new Point(DeviceLocation.X + 2, DeviceLocation.Y);
                m_FileDevice.Size = DeviceSize;
            }
        }

        /// <summary>
        /// Keeps the path label in step as the user navigates inside the source list.
        /// </summary>
        private void m_FileSrc_OnFileSelected(object sender, OBFileList.SelectEventArgs e)
        {
            this.m_ocbBackgnd.ComponentProperty["Lab_SrcPath.Caption"] = this.m_FileSrc.InnerDirPath;
        }

        /// <summary>
        /// Same for the destination list and its label.
        /// </summary>
        private void m_FileDes_OnFileSelected(object sender, OBFileList.SelectEventArgs e)
        {
            this.m_ocbBackgnd.ComponentProperty["Lab_DesPath.Caption"] = this.m_FileDes.InnerDirPath;
        }

        /// <summary>
        /// The network entry is accepted only while NetDir reports a connection, and is then mapped
        /// to \NETWORK\CNC. Any other device must exist as a directory. On failure a message is
        /// shown and both lists keep their current directories.
        /// </summary>
        private void m_FileDevice_OnDriverSelected(object sender, OBDriverList.SelectEventArgs e)
        {
            string selectPath = e.SelectDevice;
            if (Str.Equ(selectPath, @"\NETWORK"))
            {
                if (!NetDir.API.bConnect)
                {
                    ShowMessageBox.Show(ResMap.Lookup(@"MMI::FileMgr::DirNotExist"), ResMap.Lookup(@"MMI::FileMgr::Title"));
                    return;
                }
                selectPath = @"\NETWORK\CNC";
            }
            else
            {
                if (!Directory.Exists(selectPath))
                {
                    ShowMessageBox.Show(ResMap.Lookup(@"MMI::FileMgr::DirNotExist"), ResMap.Lookup(@"MMI::FileMgr::Title"));
                    return;
                }
            }

            // Export retargets the destination list and import retargets the source list, matching
            // what m_DirPath returns.
            if (m_nIsExport == 1)
            {
                m_FileDes.DirPath = selectPath;
                this.m_ocbBackgnd.ComponentProperty["Lab_DesPath.Caption"] = this.m_FileDes.DirPath;
                m_FileDes.SetFocus();
            }
            else
            {
                m_FileSrc.DirPath = selectPath;
                this.m_ocbBackgnd.ComponentProperty["Lab_SrcPath.Caption"] = this.m_FileSrc.DirPath;
                m_FileSrc.SetFocus();
            }
        }

        /// <summary>
        /// Hides the destination list and the alternative source list, so every selection and copy
        /// in import mode goes through m_FileSrc.
        /// </summary>
        private void ShowImportLayout(string szSrcPath, string szDesPath)
        {
            m_nIsExport = 0;
            m_FileDes.Visible = false;
            m_DipoleFileSrc.Visible = false;
            m_FileSrc.Visible = true;
            m_FileSrc.NameLength = 270;
            // DirPath is assigned only when it differs from the current InnerDirPath.
            if (m_FileSrc.InnerDirPath != szSrcPath)
            {
                m_FileSrc.DirPath = szSrcPath;
            }
            // Clears any selection left over from an earlier visit before the user picks files.
            m_FileSrc.SelectAllFile(false);
            this.m_ocbBackgnd.ComponentProperty["Lab_SrcPath.Caption"] = szSrcPath;
            this.m_ocbBackgnd.ComponentProperty["Lab_DesPath.Caption"] = szDesPath;
            this.m_ocbBackgnd.ComponentProperty["Lab_Title.Caption"] = ResMap.Lookup(@"MMI::SysFile::Import::MacroTitle");
            ComponentLayoutAdjust(m_ImportDeviceLocation, m_ImportDeviceSize, m_ImportSrcLocation, m_ImportSrcSize,
                                  m_ImportDesLocation, m_ImportDesSize);
            // If the source directory does not exist, for example when no external disk is
            // present, focus goes to the device picker instead.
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
        /// Export layout; the destination list is always shown, and the source list depends on TCP
        /// mode.
        /// </summary>
        private void ShowExportLayout(string szSrcPath, string szDesPath)
        {
            m_nIsExport = 1;
            m_FileDes.Visible = true;
            if (m_FileDes.InnerDirPath != szDesPath)
            {
                m_FileDes.DirPath = szDesPath;
            }
            // In TCP mode the macro directory is listed through the alternative list with the
            // configured file-type filter, then refreshed.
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
            this.m_ocbBackgnd.ComponentProperty["Lab_SrcPath.Caption"] = szSrcPath;
            this.m_ocbBackgnd.ComponentProperty["Lab_DesPath.Caption"] = szDesPath;
            // Title uses the resource key exactly as spelled here; a different spelling would look
            // up a different key.
            this.m_ocbBackgnd.ComponentProperty["Lab_Title.Caption"] = ResMap.Lookup(@"MMI::SysFile::Expoert::MacroTitle");
            ComponentLayoutAdjust(m_ExportDeviceLocation, m_ExportDeviceSize, m_ExportSrcLocation, m_ExportSrcSize,
                                  m_ExportDesLocation, m_ExportDesSize);
            // Focus follows the same choice as visibility: the alternative list under TCP,
            // otherwise the source list or, if its directory is missing, the device picker.
            if (OcApiTCP.IsTCPMode())
            {
                m_DipoleFileSrc.SetFocus();
            }
            else
            {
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
        /// Refreshes m_szCheckedList, then joins the names with newlines and drops the trailing
        /// one; for ["a.mac","b.mac"] this gives "a.mac\nb.mac". An empty selection gives "", which
        /// callers treat as nothing chosen. Callers split the result on '\n', so a name containing
        /// a newline would break the round trip.
        /// </summary>
        private string GetSelectFiles()
        {
            string szPathName = "";
            SaveCheckedItem(this, new System.EventArgs());
            for (int i = 0; i < m_szCheckedList.Count; i++)
            {
                string subStr = m_szCheckedList[i];
                szPathName += subStr + "\n";
            }
            if (szPathName.Length > 0)
            {
                szPathName = szPathName.Remove(szPathName.Length - 1, 1);
            }
            return szPathName;
        }

        #region Actions

        /// <summary>
        /// Selection actions route to the visible source list; in import mode this is always
        /// m_FileSrc.
        /// </summary>
        private void DoImportExportSelectFile(object sender, ActionEventArgs e)
        {
            if (m_DipoleFileSrc.Visible)
            {
                m_DipoleFileSrc.SelectFile();
                return;
            }
            m_FileSrc.SelectFile();
        }

        private void DoImportExportSelectAll(object sender, ActionEventArgs e)
        {
            if (m_DipoleFileSrc.Visible)
            {
                m_DipoleFileSrc.SelectAllFile(true);
                return;
            }
            m_FileSrc.SelectAllFile(true);
        }

        private void DoImportExportSelectCancel(object sender, ActionEventArgs e)
        {
            if (m_DipoleFileSrc.Visible)
            {
                m_DipoleFileSrc.SelectAllFile(false);
                return;
            }
            m_FileSrc.SelectAllFile(false);
        }

        /// <summary>
        /// Resets the picker's start index to the configured external disk before focusing it.
        /// </summary>
        private void DoImportExportDeviceChange(object sender, ActionEventArgs e)
        {
            m_FileDevice.StartIndex = Machine.Param.ExtDisk_ID;
            m_FileDevice.SetFocus();
        }

        /// <summary>
        /// Toggles focus between the visible source list and the destination list.
        /// m_FileDes.Selected is set true in On_Init and not changed in this class, so the guard
        /// passes unless something else clears it.
        /// </summary>
        private void DoImportExportSwitchFocus(object sender, ActionEventArgs e)
        {
            if (!m_FileDes.Selected)
            {
                return;
            }
            if (m_DipoleFileSrc.Visible)
            {
                if (m_DipoleFileSrc.Focused)
                {
                    m_FileDes.SetFocus();
                    return;
                }
                else
                {
                    m_DipoleFileSrc.SetFocus();
                    return;
                }
            }
            if (m_FileSrc.Focused)
            {
                m_FileDes.SetFocus();
                return;
            }
            else
            {
                m_FileSrc.SetFocus();
                return;
            }
        }

        /// <summary>
        /// Import refuses to run while the machine is busy. It then has the auto-backup abort and
        /// waits for it to finish, so the import and a backup never touch disk C at the same time.
        /// </summary>
        private void DoImportMacro(object sender, System.EventArgs e)
        {
            if (Machine.Status.isBusy)
            {
                ShowMessageBox.Show(ResMap.Lookup(@"MMI::Setup::Msg_CycleStarting"),
						            ResMap.Lookup(@"MMI::Setup::Frm_PSetup"));
				return;
            }

            AB_Status.isAbort = true;
            // Polls every 100 ms with no timeout; the screen stays blocked until AB_Status reaches
            // E_AB_END.
            while (AB_Status.CurrentState != E_AB_STATE.E_AB_END)
            {
                MMI_Thread.Sleep(100);
            }

            // Checked before any file is touched, so a lack of space on disk C leaves the macro
            // directory unchanged.
            if (!AB_Status.DiskC_CheckBackupSpace())
            {
                ShowMessageBox.Show(ResMap.Lookup(@"MMI::AutoBackUp::StorageNotEnoughDiskC"));
                return;
            }

            string szSrcFilePathList = "";
            szSrcFilePathList += GetSelectFiles();
            if (szSrcFilePathList.Length == 0)
            {
                ShowMessageBox.Show(ResMap.Lookup(@"MMI::SysFile::Import::EmptyItem"));
                return;
            }

            // m_DirPath here is the source directory because m_nIsExport is 0 in the import
            // layout.
            string szQueryImportFilePath = ResMap.Lookup(@"MMI::SysFile::Import::FilePath") + "\n" + m_DirPath + "\n\n" +
                                           ResMap.Lookup(@"MMI::SysFile::Import::QueryMacroImport");
            DialogResult result = ShowMessageBox.Show(szQueryImportFilePath, ResMap.Lookup(@"MMI::SysFile::MacroName"),
                                                      Frm_MMIMessageBox.InputButton.OKCancel, true);
            if (result != DialogResult.OK)
            {
                return;
            }

            // Each name is paired with a source under m_FileSrc.InnerDirPath and a target of the
            // same name in Paths.CncDir.Macro; for "a.mac" from "\USB" this gives "\USB\a.mac" and
            // Macro\a.mac.
            string[] szSrcFileName = szSrcFilePathList.Split('\n');
            List<string> szSrcFileList = new List<string>();
            List<string> szDesFileList = new List<string>();
            for (int i = 0; i < szSrcFileName.Length; i++)
            {
                szSrcFileList.Add(m_FileSrc.InnerDirPath + "\\" + szSrcFileName[i]);
                szDesFileList.Add(Paths.CncDir.Macro + "\\" + szSrcFileName[i]);
            }

            // In TCP mode only the local source paths are used; the remote target names are
            // rebuilt inside RemoteUploadMacro.
            if (OcApiTCP.IsTCPMode())
            {
                RemoteUploadMacro(szSrcFileList);
                return;
            }

            // Clearing read-only on the targets lets existing macro files be overwritten; clearing
            // it on the sources keeps the attribute from following the copies.
            RemoveReadOnlyAttribute(szSrcFileList);
            RemoveReadOnlyAttribute(szDesFileList);
            // Any copy failure is reported as a missing external device.
            if (!DiskUI.m_FileCopyBox.ListCopyTo(szSrcFileList, Paths.CncDir.Macro, false, false, 5))
            {
                ShowMessageBox.Show(MMIApi.ExternalDeviceNotExist());
                return;
            }
            ShowMessageBox.Show(ResMap.Lookup(@"MMI::SysFile::MacroName") + ResMap.Lookup(@"MMI::SysFile::Import::Success"));
            // After a successful import, sets the disk C flag on AB_Status.
            AB_Status.Create_Flag(E_AB_Action.AB_DiskC);
        }

        /// <summary>
        /// Export has no busy check or backup wait; it reads from the macro directory and writes to
        /// the destination list's directory.
        /// </summary>
        private void DoExportMacro(object sender, System.EventArgs e)
        {
            string szSrcFilePathList = "";
            szSrcFilePathList += GetSelectFiles();
            if (szSrcFilePathList.Length == 0)
            {
                ShowMessageBox.Show(ResMap.Lookup(@"MMI::SysFile::Export::EmptyItem"));
                return;
            }

            // m_DirPath is the destination directory here because m_nIsExport is 1.
            string szQueryExportFilePath = ResMap.Lookup(@"MMI::SysFile::Export::FilePath") + "\n" + m_DirPath + "\n\n" +
                                           ResMap.Lookup(@"MMI::SysFile::Export::QueryMacroExport");
            DialogResult result = ShowMessageBox.Show(szQueryExportFilePath, ResMap.Lookup(@"MMI::SysFile::MacroName"),
                                                      Frm_MMIMessageBox.InputButton.OKCancel, true);
            if (result != DialogResult.OK)
            {
                return;
            }

            // Sources are rebuilt under Paths.CncDir.Macro from the bare names. This matches both
            // source lists, since in export they are pointed at the macro directory.
            string[] szSrcFileName = szSrcFilePathList.Split('\n');
            List<string> szSrcFileList = new List<string>();
            for (int i = 0; i < szSrcFileName.Length; i++)
            {
                szSrcFileList.Add(Paths.CncDir.Macro + "\\" + szSrcFileName[i]);
            }

            if (OcApiTCP.IsTCPMode())
            {
                RemoteDownLoadMacro(szSrcFileList, m_DirPath);
                return;
            }

            // On success the export leaves the screen by raising DoFileI_E_Exit; on failure it
            // stays so the user can retry.
            if (!DiskUI.m_FileCopyBox.ListCopyTo(szSrcFileList, m_DirPath, false, false))
            {
                ShowMessageBox.Show(MMIApi.ExternalDeviceNotExist());
                return;
            }
            ShowMessageBox.Show(ResMap.Lookup(@"MMI::SysFile::MacroName") + ResMap.Lookup(@"MMI::SysFile::Export::Success"));
            RaiseBrowserAction(this, new ActionEventArgs("DoFileI_E_Exit"));
        }

        /// <summary>
        /// Builds the upload list and starts the send form. The overwrite-all question is asked
        /// once, before any file is checked, even if no target exists yet.
        /// </summary>
        private void RemoteUploadMacro(List<string> szSrcFileList)
        {
            List<TFileTransferParameter> m_szTransferList = new List<TFileTransferParameter>();
            bool bOverWriteAll = isOverWriteAllFiles();
            for (int i = 0; i < szSrcFileList.Count; i++)
            {
                string szFileName = Disk.File.NameAndExt(szSrcFileList[i]);
                // Files the machine reports as in use are skipped with a message and never added
                // to the list.
                if (Machine.isFileInUse(szFileName))
                {
                    ShowMessageBox.Show(szFileName + ResMap.Lookup(@"MMI::Program::OverWriteInhibit"), ResMap.Lookup(@"MMI::FileMgr::Title"));
                    continue;
                }

                TFileTransferParameter NewParameter = new TFileTransferParameter();
                NewParameter.szLocalFileName = szSrcFileList[i];
                NewParameter.szRemoteFileName = Paths.CncDir.Macro + @"\" + szFileName;

                bool bIsOverWrite = true;
                // A per-file prompt appears only when the remote file exists and overwrite-all was
                // declined; a missing remote file is always sent.
                if (OcApiTCP.TCPFileExists(NewParameter.szRemoteFileName) && !bOverWriteAll)
                {
                    bIsOverWrite = isOverWrite(NewParameter.szRemoteFileName);
                }
                if (bOverWriteAll || bIsOverWrite)
                {
                    m_szTransferList.Add(NewParameter);
                }
            }

            // The send form is started even if every file was skipped, so an empty list still goes
            // through Upload_Stopped.
            Frm_TCPFileSend TcpSendTransfer = new Frm_TCPFileSend();
            TcpSendTransfer.Stopped += new Frm_TCPFileTransfer.FileTransferStoppedEventHandler(Upload_Stopped);
            TcpSendTransfer.StoppedParameter = m_uploadStoppedParam;
            TcpSendTransfer.Start(m_szTransferList);
        }

        /// <summary>
        /// A transfer counts as an import success only if it finished successfully and the remote
        /// macro directory exists afterwards.
        /// </summary>
        private void Upload_Stopped(Frm_TCPFileTransfer.TStoppedArgs e)
        {
            if (e.FinishStatus != Frm_TCPFileTransfer.TFinish.Successed)
            {
                ShowMessageBox.Show(m_uploadStoppedParam.FailMessage);
                return;
            }

            if (!OcApiTCP.TCPDirExists(Paths.CncDir.Macro))
            {
                ShowMessageBox.Show(m_uploadStoppedParam.FailMessage);
                return;
            }

            ShowMessageBox.Show(m_uploadStoppedParam.SuccessMessage);
        }

        /// <summary>
        /// Same flow as RemoteUploadMacro in the other direction: remote macro files are downloaded
        /// into szDesPath, keeping their names.
        /// </summary>
        private void RemoteDownLoadMacro(List<string> szSrcFileList, string szDesPath)
        {
            List<TFileTransferParameter> m_szTransferList = new List<TFileTransferParameter>();
            bool bOverWriteAll = isOverWriteAllFiles();
            for (int i = 0; i < szSrcFileList.Count; i++)
            {
                TFileTransferParameter NewParameter = new TFileTransferParameter();
                NewParameter.szRemoteFileName = szSrcFileList[i];
                NewParameter.szLocalFileName = szDesPath + "\\" + Disk.File.NameAndExt(szSrcFileList[i]);

                bool bIsOverWrite = true;
                // The local existence check takes the drive of Paths.Res.Std.Root and prepends it
                // without its trailing backslash; root "C:\" plus "\USB\a.mac" gives
                // "C:\USB\a.mac". This assumes szLocalFileName starts with a backslash and carries
                // no drive.
                string szRootDrive = System.IO.Path.GetPathRoot(Paths.Res.Std.Root);
                string szPath = szRootDrive.Substring(0, szRootDrive.Length - 1) + NewParameter.szLocalFileName;
                if (System.IO.File.Exists(szPath) && !bOverWriteAll)
                {
                    // The prompt shows only the file name, taken from the path given here.
                    bIsOverWrite = isOverWrite(NewParameter.szLocalFileName);
                }
                if (bOverWriteAll || bIsOverWrite)
                {
                    m_szTransferList.Add(NewParameter);
                }
            }

            Frm_TCPFileDownload TcpDownload = new Frm_TCPFileDownload();
            TcpDownload.Stopped += new Frm_TCPFileTransfer.FileTransferStoppedEventHandler(Download_Stopped);
            TcpDownload.StoppedParameter = m_downloadStoppedParam;
            TcpDownload.Start(m_szTransferList);
        }

        /// <summary>
        /// On success it waits for pending writes to reach the disk before reporting, then leaves
        /// the screen the same way a local export does. Any other finish status only shows the
        /// failure message.
        /// </summary>
        private void Download_Stopped(Frm_TCPFileTransfer.TStoppedArgs e)
        {
            if (e.FinishStatus == Frm_TCPFileTransfer.TFinish.Successed)
            {
                Disk.WaitFileWriteBackDisk();
                ShowMessageBox.Show(m_downloadStoppedParam.SuccessMessage, ResMap.Lookup(@"MMI::SysFile::Export::MsgTitle"));
                RaiseBrowserAction(this, new ActionEventArgs("DoFileI_E_Exit"));
                return;
            }
            ShowMessageBox.Show(m_downloadStoppedParam.FailMessage, ResMap.Lookup(@"MMI::SysFile::Export::MsgTitle"));
        }

        #endregion Actions

        #region Private Methods

        /// <summary>
        /// Reads the Left, Top, Width and Height of PanelSrc, PanelDes and PanelDevice from each
        /// page in turn. The export page is loaded last, so On_Init reloads the import page
        /// afterwards.
        /// </summary>
        private void InitialDefaultLayout()
        {
            m_ocbBackgnd.LoadPage(Paths.Res.RePath(@"Screen\MacroMgr\Brw_MacroMgr_Import.xml"), true);
            m_ImportSrcLocation.X = Num.FastIntParse(this.m_ocbBackgnd.ComponentProperty["PanelSrc.Left"]);
            m_ImportSrcLocation.Y = Num.FastIntParse(this.m_ocbBackgnd.ComponentProperty["PanelSrc.Top"]);
            m_ImportSrcSize.Width = Num.FastIntParse(this.m_ocbBackgnd.ComponentProperty["PanelSrc.Width"]);
            m_ImportSrcSize.Height = Num.FastIntParse(this.m_ocbBackgnd.ComponentProperty["PanelSrc.Height"]);
            m_ImportDesLocation.X = Num.FastIntParse(this.m_ocbBackgnd.ComponentProperty["PanelDes.Left"]);
            m_ImportDesLocation.Y = Num.FastIntParse(this.m_ocbBackgnd.ComponentProperty["PanelDes.Top"]);
            m_ImportDesSize.Width = Num.FastIntParse(this.m_ocbBackgnd.ComponentProperty["PanelDes.Width"]);
            m_ImportDesSize.Height = Num.FastIntParse(this.m_ocbBackgnd.ComponentProperty["PanelDes.Height"]);
            m_ImportDeviceLocation.X = Num.FastIntParse(this.m_ocbBackgnd.ComponentProperty["PanelDevice.Left"]);
            m_ImportDeviceLocation.Y = Num.FastIntParse(this.m_ocbBackgnd.ComponentProperty["PanelDevice.Top"]);
            m_ImportDeviceSize.Width = Num.FastIntParse(this.m_ocbBackgnd.ComponentProperty["PanelDevice.Width"]);
            m_ImportDeviceSize.Height = Num.FastIntParse(this.m_ocbBackgnd.ComponentProperty["PanelDevice.Height"]);

            m_ocbBackgnd.LoadPage(Paths.Res.RePath(@"Screen\MacroMgr\Brw_MacroMgr_Export.xml"), true);
            m_ExportSrcLocation.X = Num.FastIntParse(this.m_ocbBackgnd.ComponentProperty["PanelSrc.Left"]);
            m_ExportSrcLocation.Y = Num.FastIntParse(this.m_ocbBackgnd.ComponentProperty["PanelSrc.Top"]);
            m_ExportSrcSize.Width = Num.FastIntParse(this.m_ocbBackgnd.ComponentProperty["PanelSrc.Width"]);
            m_ExportSrcSize.Height = Num.FastIntParse(this.m_ocbBackgnd.ComponentProperty["PanelSrc.Height"]);
            m_ExportDesLocation.X = Num.FastIntParse(this.m_ocbBackgnd.ComponentProperty["PanelDes.Left"]);
            m_ExportDesLocation.Y = Num.FastIntParse(this.m_ocbBackgnd.ComponentProperty["PanelDes.Top"]);
            m_ExportDesSize.Width = Num.FastIntParse(this.m_ocbBackgnd.ComponentProperty["PanelDes.Width"]);
            m_ExportDesSize.Height = Num.FastIntParse(this.m_ocbBackgnd.ComponentProperty["PanelDes.Height"]);
            m_ExportDeviceLocation.X = Num.FastIntParse(this.m_ocbBackgnd.ComponentProperty["PanelDevice.Left"]);
            m_ExportDeviceLocation.Y = Num.FastIntParse(this.m_ocbBackgnd.ComponentProperty["PanelDevice.Top"]);
            m_ExportDeviceSize.Width = Num.FastIntParse(this.m_ocbBackgnd.ComponentProperty["PanelDevice.Width"]);
            m_ExportDeviceSize.Height = Num.FastIntParse(this.m_ocbBackgnd.ComponentProperty["PanelDevice.Height"]);
        }

        /// <summary>
        /// Clears the read-only attribute on each path in the list before the copy runs.
        /// </summary>
        private void RemoveReadOnlyAttribute(List<string> szFileList)
        {
            for (int i = 0; i < szFileList.Count; i++)
            {
                Disk.File.SetWritable(szFileList[i]);
            }
        }

        /// <summary>
        /// Returns true only when the answer is Yes; closing or any other answer means per-file
        /// prompting.
        /// </summary>
        private bool isOverWriteAllFiles()
        {
            string szConfirmTitle = ResMap.Lookup(@"MMI::FileCopy::OverWriteAll");
            string szTitle = ResMap.Lookup(@"MMI::FileMgr::Title");
            Frm_MMIMessageBox.InputButton eInputButton = Frm_MMIMessageBox.InputButton.YesNo;
            DialogResult ret = ShowMessageBox.Show(szConfirmTitle, szTitle, eInputButton);
            if (ret == DialogResult.Yes)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only on Yes; any other result keeps the existing file.
        /// </summary>
        private bool isOverWrite(string szDstPath)
        {
            string szFileName = System.IO.Path.GetFileName(szDstPath);
            string szTitle1 = szFileName + " : " + ResMap.Lookup(@"MMI::Program::OverWrite");
            string szTitle2 = ResMap.Lookup(@"MMI::FileMgr::Title");
            Frm_MMIMessageBox.InputButton eInputButton = Frm_MMIMessageBox.InputButton.YesNo;
            DialogResult ret = ShowMessageBox.Show(szTitle1, szTitle2, eInputButton);
            if (ret == DialogResult.Yes)
            {
                return true;
            }
            return false;
        }

        #endregion Private Methods
    }
}
