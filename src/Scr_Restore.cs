/*
 * Drives the restore screen: it hosts an OCBrowser page that shows the restore steps, and turns
 * named browser actions into calls that choose a backup zip, set up the item checkboxes, estimate
 * the time and run the restore. DoShowRestorePath stores the chosen file in the path fields, and
 * the later actions read those fields, so a file must be chosen before items, name and comment, or
 * the restore itself are used. Each step reports its outcome by raising KEYCODE_F1 or KEYCODE_ESC
 * back to the browser, and the loaded page decides what that key does next. A restore first stops
 * auto backup, checks free space, runs an SB (package) or MB (per-item) restore, then sets
 * auto-backup flags and tells other threads to reload configuration.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Calleno;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using System.IO;
using System.Xml;
using Calleno.MMICommon;
using Calleno.MMICommon.BackupRestore;
using Calleno.MMICommon.Install_Backup;
using Calleno.MMICommon.Event;
using Calleno.OpenCNC.Threading;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Screen that restores a backup zip from an external device, driven by browser actions
    /// registered under fixed string names.
    /// </summary>
    internal class Scr_Restore : ScreenBase
    {
        /// <summary>
        /// Browser control that loads the restore page; most labels and checkboxes are reached
        /// through its ComponentProperty strings.
        /// </summary>
        OCBrowser m_ocRestore;
        /// <summary>
        /// Read-only text boxes placed over page labels to show the chosen file name and the zip's
        /// comment.
        /// </summary>
        TextBox m_TextFileName;
        TextBox m_TextFileComment;
        BackupItemList m_BackupItemList;
        IBackupItemMgr m_BackupItemMgr;
        /// <summary>
        /// Reads and changes the item checkboxes on m_ocRestore, including the SB ("Calleno
        /// backup") box and the MB item boxes.
        /// </summary>
        BackupCheckboxMgr m_CheckBoxMgr;

        /// <summary>
        /// Directory, file name and their join, set when a file is picked and read by every later
        /// step; m_szFullFilePath stays empty until then.
        /// </summary>
        string m_szFilePath = "";
        string m_szFileName = "";
        string m_szFullFilePath = "";
        string m_szTargetUserDisk = Paths.CncDir.UserDisk;

        /// <summary>
        /// The help file takes the screen name, and the action table is filled here so the names
        /// exist before the page can raise them.
        /// </summary>
        public Scr_Restore()
        {
            ScreenName = "Restore";
            m_szHelpFile = ScreenName;
            InitFenuActionDic();
        }

        /// <summary>
        /// Each string key is the action name the page or function bar raises, and each value is
        /// the handler that runs for it.
        /// </summary>
        public void InitFenuActionDic()
        {
            AddAction("DoShowRestorePath", DoShowRestorePath);
            AddAction("DoShowRestoreItem", DoShowRestoreItem);
            AddAction("DoHideRestoreItem", DoHideRestoreItem);
            AddAction("DoShowRestoreNameAndComment", DoShowRestoreNameAndComment);

            AddAction("DoDisableRestoreItem", DoDisableRestoreItem);
            AddAction("DoUpdateRestoreItem", DoUpdateRestoreItem);
            AddAction("MoveToNextRestoreItem", MoveToNextRestoreItem);
            AddAction("DoSelectRestoreItem", DoSelectRestoreItem);
            AddAction("DoShowEstimateRestoreTime", DoShowEstimateRestoreTime);
            AddAction("DoHideEstimateRestoreTime", DoHideEstimateRestoreTime);
            AddAction("DoRestoreFile", DoRestoreFile);

        }
        /// <summary>
        /// The order matters: the managers must exist before the browser page is set up, the text
        /// boxes read their bounds from the loaded page, and the default layout uses both the boxes
        /// and the checkbox manager.
        /// </summary>
        protected override void On_Init()
        {
            m_BackupItemList = new BackupItemList();
            m_BackupItemMgr = new BackupItemMgr(m_BackupItemList.GetBackupItemList());
            m_CheckBoxMgr = new BackupCheckboxMgr();

            InitOCBrowser();
            InitFileNameAndComment();
            InitialDefaultLayoutStatus();
        }

        /// <summary>
        /// m_ocRestore is null until On_Init creates it, so the check lets resizes that happen
        /// earlier pass through; afterwards the browser is kept filling the whole screen.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            if (m_ocRestore != null)
            {
                m_ocRestore.Location = new Point(0, 0);
                m_ocRestore.Size = new Size(this.Width, this.Height);
            }

            base.OnResize(e);
        }

        void InitOCBrowser()
        {
            m_ocRestore = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocRestore);
            m_ocRestore.ScreenStretchType = (int)MMIConfig.ScreenStretchType;

            m_ocRestore.Location = new Point(0, 0);
            m_ocRestore.Size = new Size(this.Width, this.Height);
            m_ocRestore.BorderStyle = BorderStyle.None;
            m_ocRestore.RefreshEnabled = false;
            m_ocRestore.ComponentProperty["Lab_TextTitle.Caption"] = ResMap.Lookup("MMI::Restore::RestoreTitle");

            // Loading the page last means the title caption set above and the stretch type are in
            // place before the page is drawn.
            m_ocRestore.LoadPage(Paths.Res.RePath("Screen\\Restore\\Brw_Restore_Main.xml"), true);
        }

        /// <summary>
        /// Both boxes copy the position and size of a label on the page, so the page must already
        /// be loaded; the font is 12 pt scaled by the screen stretch factor.
        /// </summary>
        void InitFileNameAndComment()
        {
            this.SuspendLayout();
            Point position = new Point(0, 0);
            Size size = new Size(0, 0);

            // The same position and size variables are reused for both boxes, because
            // GetPostionAnadSize overwrites all four values on each call.
            GetPostionAnadSize("Lab_TextFileComment", ref position, ref size);
            m_TextFileComment = new TextBox();
            this.Controls.Add(m_TextFileComment);
            m_TextFileComment.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12f * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            m_TextFileComment.Size = size;
            m_TextFileComment.Location = position;
            m_TextFileComment.Text = "";
            m_TextFileComment.Visible = true;
            m_TextFileComment.Enabled = false;
            // A comment longer than 30 characters is cut to fit when it is assigned through Text.
            m_TextFileComment.MaxLength = 30;

            GetPostionAnadSize("Lab_TextFileName", ref position, ref size);
            m_TextFileName = new TextBox();
            this.Controls.Add(m_TextFileName);
            m_TextFileName.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12f * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            m_TextFileName.Size = size;
            m_TextFileName.Location = position;
            m_TextFileName.Text = "";
            m_TextFileName.Visible = true;
            m_TextFileName.Enabled = false;
            // Passing false resumes layout without forcing an immediate layout pass.
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Puts the screen in its starting state: the file section labels shown, the time hint
        /// hidden, the text boxes shown but not editable, and the focus on the first enabled
        /// checkbox.
        /// </summary>
        void InitialDefaultLayoutStatus()
        {
            // File Path
            m_ocRestore.ComponentProperty["Pan_SplitFilePathLine.Visible"] = "True";
            m_ocRestore.ComponentProperty["Pan_SplitFileNameLine.Visible"] = "True";
            m_ocRestore.ComponentProperty["Pan_SplitHLine.Visible"] = "True";
            m_ocRestore.ComponentProperty["Pan_SplitCommitLine.Visible"] = "True";
            m_ocRestore.ComponentProperty["Pan_SplitTips.Visible"] = "True";
            m_ocRestore.ComponentProperty["Lab_FilePath.Visible"] = "True";

            m_ocRestore.ComponentProperty["Lab_FilePathTitle.Visible"] = "True";
            m_ocRestore.ComponentProperty["Lab_FileNameTitle.Visible"] = "True";
            m_ocRestore.ComponentProperty["Lab_FileNameExt.Visible"] = "True";
            m_ocRestore.ComponentProperty["Lab_FileCommentTitle.Visible"] = "True";

            m_ocRestore.ComponentProperty["Lab_TotalTimeHint.Visible"] = "False";

            m_TextFileName.Enabled = false;
            m_TextFileName.Visible = true;
            m_TextFileName.BringToFront();

            m_TextFileComment.Enabled = false;
            m_TextFileComment.Visible = true;
            m_TextFileComment.BringToFront();

            m_CheckBoxMgr.FocusFirstEnableItem(m_ocRestore);

            // Default directory used until a file is picked in DoShowRestorePath, which replaces
            // it.
            m_szFilePath = "\\USBDISK";
        }

        #region OCBrowser Action

        /// <summary>
        /// Opens the file dialog and checks the chosen zip; it raises KEYCODE_F1 only when the CRC
        /// passes and the name holds "MB_", or holds "SB_" with a matching platform outside TCP
        /// mode, and raises KEYCODE_ESC in every other case.
        /// </summary>
        private void DoShowRestorePath(object sender, ActionEventArgs e)
        {
            string szTitle = ResMap.Lookup("MMI::Restore::MsgTitle");
            string szPath = MMIApi.GetParamExternalDevice();
            string szExtension;

            // In TCP mode the filter offers only MB archives; otherwise MB and SB archives are
            // both listed, each with an eight-character suffix before ".zip".
            if (OcApiTCP.IsTCPMode())
            {
                szExtension = "*_MB_????????.zip";
            }
            else
            {
                szExtension = "*_MB_????????.zip;*_SB_????????.zip";
            }

            DialogResult SelectFileResult;
            SelectFileResult = FileDialogBox.ShowRestore(szTitle, szPath, szExtension, "");

            // Both Cancel and No count as backing out, and the stored path fields keep their
            // earlier values.
            if (SelectFileResult == DialogResult.Cancel || SelectFileResult == DialogResult.No)
            {
                RaiseBrowserAction(this, new ActionEventArgs("KEYCODE_ESC"));
                return;
            }
            else
            {
                m_szFilePath = FileDialogBox.SelectedDirPath;
                m_szFileName = FileDialogBox.SelectedFileName;
                // The full path is built once here and reused by the CRC check, the item scan, the
                // comment read and the restore.
                m_szFullFilePath = m_szFilePath + "\\" + m_szFileName;

                if (Tools.Disk.File.CheckCRC(m_szFullFilePath) == false)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Common::CRCFail"), ResMap.Lookup("MMI::Restore::MsgTitle"), Frm_MMIMessageBox.InputButton.Empty);
                    RaiseBrowserAction(this, new ActionEventArgs("KEYCODE_ESC"));
                }
                else
                {
                    // The test runs on the whole path with "MB_" first, so a path that holds both
                    // markers is handled as MB.
                    if (m_szFullFilePath.IndexOf("MB_") > -1)
                    {
                        RaiseBrowserAction(this, new ActionEventArgs("KEYCODE_F1"));
                    }
                    // -1 is negative result.
                    else if (m_szFullFilePath.IndexOf("SB_") > -1)
                    {
                        // CheckSBPlatform has already shown the reason when the package does not
                        // match this machine.
                        if (!CheckSBPlatform(m_szFullFilePath))
                        {
                            RaiseBrowserAction(this, new ActionEventArgs("KEYCODE_ESC"));
                            return;
                        }
                        // For TCP Client mode, It's not safe to restore SB to RealPC.
                        // Only "restore different machine but same model (CNCType)" and "restore same machine" are safe. 
                        if (OcApiTCP.IsTCPMode())
                        {
                            ShowMessageBox.Show(ResMap.Lookup("NotSupport Dipole SB Backup."), ResMap.Lookup("MMI::Restore::MsgTitle"), Frm_MMIMessageBox.InputButton.Empty);
                            RaiseBrowserAction(this, new ActionEventArgs("KEYCODE_ESC"));
                        }
                        else
                        {
                            RaiseBrowserAction(this, new ActionEventArgs("KEYCODE_F1"));
                        }
                    }
                    else
                    {
                        RaiseBrowserAction(this, new ActionEventArgs("KEYCODE_ESC"));
                    }
                }
            }
        }

        /// <summary>
        /// Sets up the item checkboxes for the chosen file: an SB-only file selects the SB box and
        /// clears the MB items, and any other file clears and disables the SB box and takes its
        /// item availability from the zip's contents.
        /// </summary>
        private void DoShowRestoreItem(object sender, ActionEventArgs e)
        {
            // Starts all false, and the SB branch leaves it that way; InitialCheckItem then
            // disables every item anyway, because the SB box is selected.
            bool[] bEnableArray = new bool[(int)EBackupItem.Count];

            RaiseSwitchScreen();

            // A file counts as SB only when "MB_" is absent from the path and "SB_" is present,
            // which matches the order used in DoShowRestorePath.
            if (m_szFullFilePath.IndexOf("MB_") < 0 && m_szFullFilePath.IndexOf("SB_") > -1)
            {
                m_CheckBoxMgr.UnSelectAllMBItem(m_ocRestore);
                m_CheckBoxMgr.SelectCallenoBackUp(m_ocRestore);
            }
            else
            {
                m_CheckBoxMgr.UnSelectCallenoBackUp(m_ocRestore);
                m_CheckBoxMgr.DisableCallenoBackUp(m_ocRestore);

                // Compare Version
                bEnableArray = m_BackupItemMgr.GetZipDirBoolArray(m_szFullFilePath);
            }

            InitialCheckItem(bEnableArray);
        }

        private void DoHideRestoreItem(object sender, ActionEventArgs e)
        {
            m_CheckBoxMgr.DisableAllItem(m_ocRestore);
        }

        /// <summary>
        /// Shows the file section and fills it from the last dialog choice: the path label uses the
        /// dialog's own selected directory, the name box gets the stored file name, and the comment
        /// box gets the comment read from the zip.
        /// </summary>
        private void DoShowRestoreNameAndComment(object sender, ActionEventArgs e)
        {
            // 檔名及說明
            m_ocRestore.ComponentProperty["Pan_SplitFilePathLine.Visible"] = "True";
            m_ocRestore.ComponentProperty["Pan_SplitFileNameLine.Visible"] = "True";
            m_ocRestore.ComponentProperty["Pan_SplitHLine.Visible"] = "True";
            m_ocRestore.ComponentProperty["Pan_SplitCommitLine.Visible"] = "True";
            m_ocRestore.ComponentProperty["Pan_SplitTips.Visible"] = "True";

            m_ocRestore.ComponentProperty["Lab_FilePath.Visible"] = "True";
            m_ocRestore.ComponentProperty["Lab_FilePathTitle.Visible"] = "True";
            m_ocRestore.ComponentProperty["Lab_FileNameTitle.Visible"] = "True";
            m_ocRestore.ComponentProperty["Lab_FileNameExt.Visible"] = "True";
            m_ocRestore.ComponentProperty["Lab_FileCommentTitle.Visible"] = "True";

            m_ocRestore.ComponentProperty["Lab_TotalTimeHint.Visible"] = "False";

            // The value is an "R,G,B" string, greying the item hint while this step is shown.
            m_ocRestore.ComponentProperty["Lab_ItemHint.ForeColor"] = "100,100,100";
            m_ocRestore.ComponentProperty["Lab_FilePath.Caption"] = FileDialogBox.SelectedDirPath;
            // TextBox

            m_TextFileName.Visible = true;
            m_TextFileName.BringToFront();
            m_TextFileName.Text = m_szFileName;

            m_TextFileComment.Visible = true;
            m_TextFileComment.BringToFront();
            m_TextFileComment.Text = m_BackupItemMgr.GetZipFileComment(m_szFullFilePath);
        }

        private void DoDisableRestoreItem(object sender, ActionEventArgs e)
        {
            m_CheckBoxMgr.DisableAllItem(m_ocRestore);
        }

        private void DoUpdateRestoreItem(object sender, ActionEventArgs e)
        {
            m_CheckBoxMgr.UpdateItemList(m_ocRestore);
        }

        private void MoveToNextRestoreItem(object sender, ActionEventArgs e)
        {
            m_CheckBoxMgr.FocusNextItem(m_ocRestore);
        }

        private void DoSelectRestoreItem(object sender, ActionEventArgs e)
        {
            m_CheckBoxMgr.SwitchFocusedItem(m_ocRestore);
        }

        /// <summary>
        /// Shows the conclusion and time labels and fills the time text from the items that are
        /// ticked right now, so it has to run after the checkboxes are set.
        /// </summary>
        private void DoShowEstimateRestoreTime(object sender, ActionEventArgs e)
        {
            m_ocRestore.ComponentProperty["Lab_BackupConclusion.Visible"] = "True";
            m_ocRestore.ComponentProperty["Lab_TotalTimeHint.Visible"] = "True";

            m_ocRestore.ComponentProperty["Lab_ItemHint.ForeColor"] = "100,100,100";
            m_ocRestore.ComponentProperty["Lab_BackupConclusion.Caption"] = ResMap.Lookup("MMI::Setup::Caption::SelectItem::QueryRestore");
            CalculateTotalTime();
        }

        private void DoHideEstimateRestoreTime(object sender, ActionEventArgs e)
        {
            m_ocRestore.ComponentProperty["Lab_BackupConclusion.Visible"] = "False";
            m_ocRestore.ComponentProperty["Lab_TotalTimeHint.Visible"] = "False";
        }

        /// <summary>
        /// Runs the restore once at least one item or the SB box is ticked; every early return
        /// leaves the auto-backup flags unset and the function bar unchanged.
        /// </summary>
        private void DoRestoreFile(object sender, ActionEventArgs e)
        {
            if (!CheckItemSelected())
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Restore::EmptyItem"), ResMap.Lookup("MMI::Restore::MsgTitle"));
                RaiseBrowserAction(this, new ActionEventArgs("KEYCODE_ESC"));
                return;
            }

            // In TCP mode, a package zip already on the remote disk blocks the restore, and the
            // system install buttons are disabled before backing out.
            if (OcApiTCP.IsTCPMode() && isInstalledAlready())
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Restore::isInstalledAlready"));
                DisableSysFenubar();
                RaiseBrowserAction(this, new ActionEventArgs("KEYCODE_ESC"));
                return;
            }


            bool bRestoreOK = false;

            bool[] CheckBoxItemVarray = GetRestoreList();
            bool isRestoreDiskC, isRestoreDiskA, isRestoreOCRes;
            isRestoreDiskC = false; isRestoreDiskA = false; isRestoreOCRes = false;

            // Asks auto backup to stop, then waits, polling every 100 ms, until its state reaches
            // E_AB_END, so the restore starts only after auto backup has ended.
            AB_Status.isAbort = true;
            while (AB_Status.CurrentState != E_AB_STATE.E_AB_END)
            {
                MMI_Thread.Sleep(100);
            }

            // An SB restore replaces all three areas, so all three flags are set and the
            // free-space check covers both disks.
            if (m_CheckBoxMgr.isSBSelected(m_ocRestore))
            {
                isRestoreDiskC = true;
                isRestoreDiskA = true;
                isRestoreOCRes = true;

                if (CheckAutoBackupSpace(isRestoreDiskC, isRestoreDiskA) == false)
                {
                    return;
                }

                // Serial-servo parameters are loaded only when the machine uses a serial servo and
                // its parameters are ready.
                if (Machine.isSerialServo == true && Machine.SerialServo.isSerialParamReady)
                {
                    Machine.SerialServo.LoadSerialParam();
                }

                // Turns the archive name into the package name it holds, for example
                // "M1_SB_12345678.zip" becomes "SB_12345678.zip" and then "package_12345678.zip";
                // Replace changes every "SB_" in the substring.
                string szPkgFileName = m_szFileName.Substring((m_szFileName.IndexOf("SB_")));
                szPkgFileName = szPkgFileName.Replace("SB_", "package_");

                RestoreAction tempRestoreActionObj = new RestoreAction();
                tempRestoreActionObj.SetRestorePath(m_szFullFilePath, szPkgFileName);
                bRestoreOK = tempRestoreActionObj.DoSBRestoreFile();
            }
            else
            {
                // For MB, each flag follows the ticked items that belong to that area (see
                // CheckAutoBackup), and the space check looks only at the disks whose flag is set.
                isRestoreDiskC = CheckAutoBackup(E_AB_Action.AB_DiskC, CheckBoxItemVarray);
                isRestoreDiskA = CheckAutoBackup(E_AB_Action.AB_DiskA, CheckBoxItemVarray);
                isRestoreOCRes = CheckAutoBackup(E_AB_Action.AB_DiskC_OCRes, CheckBoxItemVarray);

                if (CheckAutoBackupSpace(isRestoreDiskC, isRestoreDiskA) == false)
                {
                    return;
                }

                // Restoring driver parameters needs the machine in its not-ready state; otherwise
                // a message is shown and nothing is restored.
                if (CheckBoxItemVarray[(int)EBackupItem.DriverParameter])
                {
                    if (!Machine.Status.isNotReady)
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::SerialParamRestore::NeedNotReadyState"));
                        return;
                    }
                    else
                    {
                        Machine.SerialServo.LoadSerialParam();
                    }
                }

                RestoreAction tempRestoreActionObj = new RestoreAction();
                // The MB restore gets the item manager and the ticked list so that it extracts
                // only the chosen items.
                tempRestoreActionObj.SetBackupItemMgr(m_BackupItemMgr, CheckBoxItemVarray);
                tempRestoreActionObj.SetRestorePath(m_szFullFilePath, Path.GetFileName(m_szFullFilePath));
                bRestoreOK = tempRestoreActionObj.DoMBRestoreFile();
            }

            // Clean UserTmp dir after restore.
            Tools.Disk.Dir.CheckAndRemove(Paths.Dir.UserTmp);

            // Runs after the temporary directory has been removed, so the cleanup happens whether
            // or not the restore succeeded.
            if (!bRestoreOK)
            {
                return;
            }

            // A flag is created only for an area that was restored, and only after a successful
            // restore.
            if (isRestoreDiskC)
                AB_Status.Create_Flag(E_AB_Action.AB_DiskC);
            if (isRestoreDiskA)
                AB_Status.Create_Flag(E_AB_Action.AB_DiskA);
            if (isRestoreOCRes)
                AB_Status.Create_Flag(E_AB_Action.AB_DiskC_OCRes);

            // Force system to write back all file from cache to disk
            Tools.Disk.WaitFileWriteBackDisk();

            // The success box is skipped in TCP mode; the function bar is disabled and the ready
            // event raised in both modes.
            if (!OcApiTCP.IsTCPMode())
                ShowMessageBox.Show(ResMap.Lookup("MMI::Restore::MsgTitle") + ResMap.Lookup("MMI::Setup::InstallSuccess"));

            DisableSysFenubar();

            // Notice thread need re-read config.
            MMIEvent.RaiseUpdateReadyEvent(null, new MMIEventArgs(""));
            RaiseBrowserAction(this, new ActionEventArgs("KEYCODE_ESC"));
        }

        /// <summary>
        /// Reads the package info with checking on and accepts only All_Correct; the four known
        /// mismatch codes each map to their own message, any other code shows an empty message, and
        /// false is returned in every case except All_Correct.
        /// </summary>
        bool CheckSBPlatform(string szPkg)
        {
            Package MIPackage = new Package(szPkg);
            Package.Err ret = MIPackage.ReadAndCheckInfo(true);
            if (ret == Package.Err.All_Correct)
            {
                return true;
            }

            System.String szMessage, szTitle;
            szMessage = "";

            szTitle = ResMap.Lookup("MMI::Restore::MsgTitle");

            switch (ret)
            {
                case Package.Err.IncorrectCPU:
                    szMessage = ResMap.Lookup("MMI::Setup::Software::IncorrectCPU");
                    break;

                case Package.Err.IncorrectWindowsVER:
                    szMessage = ResMap.Lookup("MMI::Setup::Software::IncorrectWindowsVER");
                    break;

                case Package.Err.IncorrectProduct:
                    szMessage = ResMap.Lookup("MMI::Setup::Software::IncorrectProduct");
                    break;

                case Package.Err.IncorrectMachineModel:
                    szMessage = ResMap.Lookup("MMI::Setup::Software::IncorrectMachineModel");
                    break;
            }
            ShowMessageBox.Show(szMessage, szTitle, Frm_MMIMessageBox.InputButton.Empty);
            return false;
        }

        /// <summary>
        /// Returns the checked list from the checkbox manager, or null after showing a failure
        /// message when the list cannot be read.
        /// </summary>
        bool[] GetRestoreList()
        {
            bool[] isRestoreList = m_CheckBoxMgr.GetCheckedList(m_ocRestore);
            if (isRestoreList == null)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::LstBackFail"), ResMap.Lookup("MMI::Restore::MsgTitle"));
                return null;
            }
            else
            {
                return isRestoreList;
            }
        }

        /// <summary>
        /// Asks the TCP side for the file list of DISK_C, a ';'-separated string, and returns true
        /// when any entry starts with the DISK_C path followed by "package_" and ends in ".zip",
        /// compared without regard to case; if the list cannot be fetched it returns false.
        /// </summary>
        bool isInstalledAlready()
        {
            string[] sAllZipNameList;
            string szTotalFileList = "";

            if (OcApiTCP.TCPGetAllFileList(EnumHelper.GetStringValue(E_INSTALL_PATH.DISK_C), ref szTotalFileList) == false)
            {
                return false;
            }

            sAllZipNameList = szTotalFileList.Split(';');
            foreach (string szZipName in sAllZipNameList)
            {
                if (szZipName.StartsWith(EnumHelper.GetStringValue(E_INSTALL_PATH.DISK_C) + "package_"))
                {
                    // Takes the text from the last dot on, for example "...package_12345678.ZIP"
                    // gives ".ZIP", which matches ".zip" because the comparison ignores case; a
                    // name with no dot is skipped.
                    int iPosit = szZipName.LastIndexOf(".");
                    if (iPosit >= 0)
                    {
                        string szExtension = szZipName.Remove(0, iPosit);
                        if (String.Compare(szExtension, ".zip", true) == 0)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Maps an auto-backup area to the items stored there: DiskC is Ladder, Macro, Parameter or
        /// ParameterExt combined with OR, DiskA is Registry, and OCRes is OCRes; any other action
        /// gives false. The list must hold at least EBackupItem.Count entries.
        /// </summary>
        bool CheckAutoBackup(E_AB_Action AB_Action, bool[] isRestoreList)
        {
            bool isRestore = false;

            switch (AB_Action)
            {
                case E_AB_Action.AB_DiskC:
                    isRestore = isRestoreList[(int)EBackupItem.Ladder];
                    isRestore |= isRestoreList[(int)EBackupItem.Macro];
                    isRestore |= isRestoreList[(int)EBackupItem.Parameter];
                    isRestore |= isRestoreList[(int)EBackupItem.ParameterExt];
                    break;
                case E_AB_Action.AB_DiskA:
                    isRestore = isRestoreList[(int)EBackupItem.Registry];
                    break;
                case E_AB_Action.AB_DiskC_OCRes:
                    isRestore = isRestoreList[(int)EBackupItem.OCRes];
                    break;
            }

            return isRestore;
        }

        /// <summary>
        /// Checks DiskC before DiskA and stops at the first disk without room, showing that disk's
        /// message; a disk whose flag is false is not checked.
        /// </summary>
        bool CheckAutoBackupSpace(bool isCheckDiskC, bool isCheckDiskA)
        {
            if (isCheckDiskC && AB_Status.DiskC_CheckBackupSpace() == false)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AutoBackUp::StorageNotEnoughDiskC"));
                return false;
            }

            if (isCheckDiskA && AB_Status.DiskA_CheckBackupSpace() == false)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AutoBackUp::StorageNotEnoughDiskA"));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads Top, Left, Width and Height of a page component as strings and parses each one; an
        /// empty string gives 0, and all four ref values are always overwritten.
        /// </summary>
        void GetPostionAnadSize(string szName, ref Point Position, ref Size Size)
        {
            string szPositonY = m_ocRestore.ComponentProperty[szName + ".Top"];
            string szPositonX = m_ocRestore.ComponentProperty[szName + ".Left"];
            string szWidth = m_ocRestore.ComponentProperty[szName + ".Width"];
            string szHeight = m_ocRestore.ComponentProperty[szName + ".Height"];

            int iPositonY = 0;
            int iPositonX = 0;
            int iWidth = 0;
            int iHeight = 0;

            if (szPositonY.Length != 0)
                iPositonY = Num.FastIntParse(szPositonY);
            if (szPositonX.Length != 0)
                iPositonX = Num.FastIntParse(szPositonX);
            if (szWidth.Length != 0)
                iWidth = Num.FastIntParse(szWidth);
            if (szHeight.Length != 0)
                iHeight = Num.FastIntParse(szHeight);

            Position.X = iPositonX;
            Position.Y = iPositonY;

            Size.Width = iWidth;
            Size.Height = iHeight;
        }

        /// <summary>
        /// Sums the bytes needed for the ticked items and turns them into whole minutes for three
        /// media by integer division; each medium shows "&lt; 1" when the size is below its
        /// threshold (4 MiB, 2 MiB and 1 MiB).
        /// </summary>
        void CalculateTotalTime()
        {
            string szFlashCost = "";
            string szCFIIICost = "";
            string szCFCost = "";

            ulong TotalSize = 0;
            bool[] isRestoreArray = m_CheckBoxMgr.GetCheckedList(m_ocRestore);
            TotalSize = m_BackupItemMgr.GetRestoreNeedSize(isRestoreArray, Paths.Dir.UserTmp);

            // Example with 48 MiB (50331648 bytes): 50331648 / 4194304 = 12, so Flash shows
            // 50331648 / 16777216 = 3 minutes.
            if ((TotalSize / 4194304) < 1)
            {
                szFlashCost = "< 1";
            }
            else
            {
                szFlashCost = (TotalSize / 16777216).ToString();
            }

            // For the same 48 MiB, 50331648 / 2097152 = 24, so CF III shows 50331648 / 12582912 =
            // 4 minutes.
            if ((TotalSize / 2097152) < 1)
            {
                szCFIIICost = "< 1";
            }
            else
            {
                szCFIIICost = (TotalSize / 12582912).ToString();
            }

            // For CF II the threshold and the divisor are both 1 MiB, so 48 MiB shows 48 minutes.
            if ((TotalSize / 1048576) < 1)
            {
                szCFCost = "< 1";
            }
            else
            {
                szCFCost = (TotalSize / 1048576).ToString();
            }

            m_ocRestore.ComponentProperty["Lab_TotalTimeHint.Caption"]
                = ResMap.Lookup("MMI::Common::Spend") + " "
                + "Flash " + szFlashCost + ResMap.Lookup("MMI::Common::Minute") + ", "
                + "CF III " + szCFIIICost + ResMap.Lookup("MMI::Common::Minute") + ", "
                + "CF II " + szCFCost + ResMap.Lookup("MMI::Common::Minute");
        }

        /// <summary>
        /// Applies availability to the checkboxes: with the SB box selected, every item is
        /// disabled; otherwise each item is enabled or disabled from bRecordArray, which must hold
        /// at least EBackupItem.Count entries, and then the rules below may disable more.
        /// </summary>
        void InitialCheckItem(bool[] bRecordArray)
        {
            if (m_CheckBoxMgr.isSBSelected(m_ocRestore))
            {
                m_CheckBoxMgr.DisableAllItem(m_ocRestore);
            }
            else
            {
                for (int i = 0; i < (int)EBackupItem.Count; i++)
                {
                    // An item missing from the archive is disabled and also unticked, so it cannot
                    // stay selected from an earlier file.
                    if (bRecordArray[i])
                    {
                        m_CheckBoxMgr.EnableItem(m_ocRestore, i);
                    }
                    else
                    {
                        m_CheckBoxMgr.DisableItem(m_ocRestore, i);
                        m_CheckBoxMgr.UnSelectItem(m_ocRestore, i);
                    }

                    // Disable not allowed item because of version, platform and so on.

                    switch ((EBackupItem)i)
                    {
                        // These items keep whatever state the archive gave them.
                        case EBackupItem.Ladder:
                        case EBackupItem.Parameter:
                        case EBackupItem.ParameterExt:
                        case EBackupItem.Macro:
                        case EBackupItem.Registry:
                        case EBackupItem.OCRes:
                        case EBackupItem.BootPicture:
                        case EBackupItem.SysData:
                        case EBackupItem.MakerInfo:
                        case EBackupItem.IOMap:
                            break;
                        // Alarm history, operation log and data log are never restorable from this
                        // screen, whatever the archive holds.
                        case EBackupItem.HistoryAlarm:
                        case EBackupItem.OPLog:
                        case EBackupItem.DataLog:
                            {
                                m_CheckBoxMgr.DisableItem(m_ocRestore, i);
                                m_CheckBoxMgr.UnSelectItem(m_ocRestore, i);
                            }
                            break;
                        // Driver parameters stay available only when the serial-servo protocol is
                        // supported and its schema is ready.
                        case EBackupItem.DriverParameter:
                            {
                                if ((Machine.SerialServo.isProtocolSupport == false) || (Machine.SerialServo.isSchemaReady == false))
                                {
                                    m_CheckBoxMgr.DisableItem(m_ocRestore, i);
                                    m_CheckBoxMgr.UnSelectItem(m_ocRestore, i);
                                }
                            }
                            break;
                        // The following cases tie an item to a machine feature and disable the
                        // item when that feature is off.
                        case EBackupItem.SPLCAData:
                            {
                                if (Machine.isEnableSerialPLCAxis == false)
                                {
                                    m_CheckBoxMgr.DisableItem(m_ocRestore, i);
                                    m_CheckBoxMgr.UnSelectItem(m_ocRestore, i);
                                }
                            }
                            break;
                        case EBackupItem.ECamData:
                            {
                                if (Machine.isEnableECam == false)
                                {
                                    m_CheckBoxMgr.DisableItem(m_ocRestore, i);
                                    m_CheckBoxMgr.UnSelectItem(m_ocRestore, i);
                                }
                            }
                            break;
                        case EBackupItem.RotData:
                            {
                                if (Machine.isEnableRotTurrent == false)
                                {
                                    m_CheckBoxMgr.DisableItem(m_ocRestore, i);
                                    m_CheckBoxMgr.UnSelectItem(m_ocRestore, i);
                                }
                            }
                            break;
                    }
                }

                // Select-all runs after enabling and disabling, so it only ticks items that are
                // still enabled. LogRestore and, on non-Calleno servos, HiddenDevice are then
                // cleared, so they start unticked.
                m_CheckBoxMgr.EnableSelectAllBtn(m_ocRestore);
                m_CheckBoxMgr.SelectAllMBItem(m_ocRestore);
                m_CheckBoxMgr.UnSelectItem(m_ocRestore, (int)EBackupItem.LogRestore);
                // Unselect hidden device if not callenoServo
                if (Machine.SerialServo.isCallenoServo == false)
                {
                    m_CheckBoxMgr.UnSelectItem(m_ocRestore, (int)EBackupItem.HiddenDevice);
                }
            }
        }

        /// <summary>
        /// Disables the five system install and restore buttons on the function bar; the restore
        /// path runs it after a successful restore and when TCP mode finds a package already
        /// installed.
        /// </summary>
        private void DisableSysFenubar()
        {
            SetFenuButton("InstallSoftware", EBtn.Disable);
            SetFenuButton("InstallImage", EBtn.Disable);
            SetFenuButton("RestoreSys", EBtn.Disable);
            SetFenuButton("importSysFile", EBtn.Disable);
            SetFenuButton("DeviceInstall", EBtn.Disable);
        }

        /// <summary>
        /// The SB box counts as a selection on its own; otherwise the result is true when at least
        /// one entry in the checked list is true.
        /// </summary>
        bool CheckItemSelected()
        {
            bool[] items = m_CheckBoxMgr.GetCheckedList(m_ocRestore);

            if (m_CheckBoxMgr.isSBSelected(m_ocRestore))
            {
                return true;
            }

            for (int i = 0; i < items.Length; i++)
            {
                var item = items[i];
                if (item)
                {
                    return true;
                }
            }
            return false;
        }


        #endregion
        /// <summary>
        /// Delegate type for a callback that takes the target XmlDocument and returns an
        /// XmlElement.
        /// </summary>
        public delegate XmlElement DumpRegistryKeys(XmlDocument TargetXML);
    }
}
