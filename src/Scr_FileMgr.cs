/*
 * Provides the NC program file manager screen: a title bar showing the current path and free disk
 * space, a file list rooted at the NC directory, and a hidden file I/O sub-screen for transfers to
 * and from an external device. Menu commands are registered as named actions through AddAction;
 * most act on the list's current item and then refresh the list, the title and the focus. The
 * chosen sub folder is kept in m_szSelectSubFolder and is shared by new, copy, delete, rename and
 * main-program assignment to build full paths. While the screen is shown, a 50 ms timer watches
 * PLC C bit 89 and raises ShowMenuProgram when it changes to 255.
 */
using System;
using System.Collections.Generic;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.OBControl;
using Calleno.MMICommon.Tools;
using System.Windows.Forms;
using System.Windows;
using System.IO;
using System.Drawing;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Screen class that owns the title label, the file list and the I/O sub-screen, and turns menu
    /// actions into file operations under Paths.CncDir.NC.
    /// </summary>
    class Scr_FileMgr : ScreenBase
    {
        /// <summary>
        /// File I/O sub-screen, created hidden in CreateScreen and shown only by the input and
        /// output commands; while it is visible it receives keys, focus and actions first.
        /// </summary>
        private Scr_FileI_O m_scrFileI_O;

        /// <summary>
        /// Title bar text is rebuilt by UpdateFileMgrTitle after each operation that changes the
        /// folder or the free space.
        /// </summary>
        private OCLabel m_oclFileMgrTitle;
        /// <summary>
        /// Item layout assumed by the handlers: index 0 returns to the NC root, indexes 1 to
        /// SubDirsCount - 1 are sub folders, and higher indexes are files. FileIndex below zero
        /// means nothing is selected.
        /// </summary>
        private OBFileList m_OBFileList;
        /// <summary>
        /// Polls the PLC bit only between On_Show and On_Hide.
        /// </summary>
        private Timer m_tmr_50ms;

        /// <summary>
        /// Bit 89 value from the previous poll, so the timer reacts to a change and not to a value
        /// that merely stays set.
        /// </summary>
        private byte m_PreC89;
        /// <summary>
        /// Name of the item to focus on the next refresh. It is saved in On_Hide and set by
        /// DoNewFile, and UpdateFileList restores focus to it.
        /// </summary>
        private string m_szNextFocusName;
        /// <summary>
        /// Holds CustomApi.CallenoVacant while the list shows the NC root, otherwise the name of
        /// the chosen sub folder. It is set in OB_FileList_OnFileSelected and read by GetCurSubDir
        /// and the path builders.
        /// </summary>
        private string m_szSelectSubFolder = CustomApi.CallenoVacant; //20130708 for sub folder

        #region init function
        /// <summary>
        /// The sub-screen and action table are built here; the title label, list and timer are
        /// built later in On_Init.
        /// </summary>
        public Scr_FileMgr()
        {
            CreateScreen();
            InitFenuActionDic();
        }

        /// <summary>
        /// Saves the focused item name so focus can return to it on the next UpdateFileList, stops
        /// the timer, and leaves multi-select and the I/O sub-screen off, so each show starts in
        /// normal single-selection mode.
        /// </summary>
        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            m_szNextFocusName = m_OBFileList.FocusItemName;
            m_tmr_50ms.Enabled = false;

            if (m_OBFileList.MultiSelected)
                m_OBFileList.MultiSelected = false;

            SubScreenHide(m_scrFileI_O);
        }

        /// <summary>
        /// Keys go to the I/O sub-screen while it is visible. Otherwise any key outside F1 to F12
        /// cancels the list's auto focus, and function keys pass without touching it.
        /// </summary>
        protected internal override void On_KeyDown(object sender, KeyEventArgs e)
        {
            if (m_scrFileI_O.Visible)
                m_scrFileI_O.On_KeyDown(sender, e);
            else
            {
                if (e.KeyCode < Keys.F1 || e.KeyCode > Keys.F12)
                {
                    m_OBFileList.CancelAutoFocus();
                }
            }
        }

        /// <summary>
        /// Focus goes to whichever of the two views is on top: the sub-screen when visible, else
        /// the file list.
        /// </summary>
        protected internal override void SetChildFocus()
        {
            if (!m_scrFileI_O.Visible)
                m_OBFileList.SetFocus();
            else
                m_scrFileI_O.SetChildFocus();
        }

        #endregion
        #region All key coomand of function
        /// <summary>
        /// Only DoI_E_Exit is handled here; after that the action is also passed to the I/O
        /// sub-screen if it is still visible, so it can act on its own commands.
        /// </summary>
        protected internal override void ProcessAction(object sender, ActionEventArgs e)
        {
            switch (e.Action)
            {
                case "DoI_E_Exit":
                    DoI_E_Exit(sender, e);
                    break;
                default:
                    break;
            }

            if (m_scrFileI_O.Visible)
                m_scrFileI_O.ProcessAction(sender, e);
        }
        #endregion
        #region Learning
        /// <summary>
        /// Stretches this screen to cover the given panel from its top-left corner.
        /// </summary>
        public void ParentPanelLearning(Panel LearnPanel)
        {
            this.Location = ReLayout.Point(0, 0);
            this.Size = LearnPanel.Size;
        }

        #endregion
        #region modual inside function

        #region setup UI

        /// <summary>
        /// Builds the controls: a 25-unit-high title across the top and an 800 by 445 list directly
        /// below it, 470 units in all before stretching. In TCP mode the list is an
        /// OBDipoleFileList instead of the plain OBFileList.
        /// </summary>
        protected override void On_Init()
        {
            m_oclFileMgrTitle = new OCLabel();
            if (OcApiTCP.IsTCPMode())
                m_OBFileList = new OBDipoleFileList();
            else
                m_OBFileList = new OBFileList();

            m_tmr_50ms = new Timer();

            m_oclFileMgrTitle.Font = new Font(MMIConfig.DefAppFontType, 12f * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            m_oclFileMgrTitle.Location = ReLayout.Point(0, 0);
            m_oclFileMgrTitle.Size = ReLayout.Size(800, 25);
            m_oclFileMgrTitle.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            m_oclFileMgrTitle.Text = "";
            m_oclFileMgrTitle.BackColor = MMIConfig.ScrFileMgrTitleBackColor;
            m_oclFileMgrTitle.ForeColor = MMIConfig.ScrFileMgrTitleForeColor;

            // Selecting an item raises OnFileSelected, which drives folder navigation and opening
            // files.
            m_OBFileList.Location = ReLayout.Point(0, 25);
            m_OBFileList.Size = ReLayout.Size(800, 445);
            m_OBFileList.OnFileSelected += new OBFileList.OnFileSelectedEventHandler(OB_FileList_OnFileSelected);
            m_OBFileList.BorderStyle = BorderStyle.Fixed3D;
            m_OBFileList.BackColor = MMIConfig.ScrFileMgrBackColor;
            m_OBFileList.ForeColor = MMIConfig.ScrFileMgrForeColor;
            m_OBFileList.SelBackColor = MMIConfig.ScrFileMgrSelBackColor;
            m_OBFileList.SelForeColor = MMIConfig.ScrFileMgrSelForeColor;
            // With axes groups on, the list can mark several files and gets an extra multi-select
            // column.
            m_OBFileList.isMarkMulti = Machine.isEnableAxesGroup;
            m_OBFileList.ShowItemImage = true;
            //X Model: show sub-foldler, level 1
            m_OBFileList.ShowSubDir = true;
            m_OBFileList.SubDirLevelCnt = 1;

            // For backup file code
            m_OBFileList.bBackupMode = true;
            // Limits the listing to the NC directory and to the file types set in
            // MMIConfig.ScrFilemgr_FileType.
            m_OBFileList.SetPathFilter(Paths.CncDir.NC, MMIConfig.ScrFilemgr_FileType);
            if (Machine.isEnableAxesGroup) //多群組下會新增複選框欄位
                m_OBFileList.AddMultiCol();
            

            // The timer stays disabled here; On_Show starts it.
            m_tmr_50ms.Interval = 50;
            m_tmr_50ms.Tick += new EventHandler(tmr_50ms_Tick);
            m_tmr_50ms.Enabled = false;

            this.Controls.Add(m_oclFileMgrTitle);
            this.Controls.Add(m_OBFileList);
        }

        /// <summary>
        /// Seeds m_PreC89 with the current bit value before starting the timer, so a bit already at
        /// 255 when the screen opens does not trigger ShowMenuProgram at once.
        /// </summary>
        protected override void On_Show()
        {
            PutMainTitle("STR::MMI::FileMgr::Title");

            m_PreC89 = Cnc.PLC.CBit[89];
            m_tmr_50ms.Enabled = true;
        }

        /// <summary>
        /// Repeats the On_Init layout against the real client rectangle, scaling the 25-unit title
        /// height by ScreenStretch: at a stretch of 1.5 the title is (int)37.5 = 37 pixels high and
        /// the list starts 37 pixels down and fills the rest. Null checks let a resize run before
        /// On_Init has created the controls.
        /// </summary>
        protected override void OnResize(System.EventArgs e)
        {
            Rectangle borders = base.GetClientRect();
            if (m_oclFileMgrTitle != null)
            {
                m_oclFileMgrTitle.Location = new Point(borders.X, borders.Y);
                m_oclFileMgrTitle.Size = new Size(borders.Width, (int)(25 * MMIConfig.ScreenStretch));
            }

            if (m_OBFileList != null)
            {
                m_OBFileList.Location = new Point(borders.X, borders.Y + (int)(25 * MMIConfig.ScreenStretch));
                m_OBFileList.Size = new Size(borders.Width, borders.Height - (int)(25 * MMIConfig.ScreenStretch));
            }

            if (m_scrFileI_O != null)
                m_scrFileI_O.Location = ReLayout.Point(35, 5);

            base.OnResize(e);
        }
        #endregion
        /// <summary>
        /// Creates the I/O sub-screen hidden and behind the other controls, and wires its back and
        /// browser-action events back to this screen. ScreenName also serves as the help file name.
        /// </summary>
        private void CreateScreen()
        {
            m_scrFileI_O = new Scr_FileI_O();
            m_scrFileI_O.Location = ReLayout.Point(0, 5);
            m_scrFileI_O.Size = ReLayout.Size(730, 460);
            m_scrFileI_O.DoBackPreScreen += new DoBackPreScreenHandler(PopupMessageClose);
            m_scrFileI_O.DoBrowserAction += new DoBrowserActionEventHandler(RaiseBrowserAction);
            m_scrFileI_O.SendToBack();
            m_scrFileI_O.Visible = false;
            m_scrFileI_O.Text = "m_FileI_O";
            this.Controls.Add(m_scrFileI_O);

            ScreenName = "FileMgr";
            m_szHelpFile = ScreenName;
        }

        /// <summary>
        /// Handler for the sub-screen's back request. It does nothing if the sub-screen is already
        /// hidden, so the menu is not changed twice; otherwise it hides the sub-screen and raises a
        /// menu change with "..".
        /// </summary>
        private void PopupMessageClose(object sender, EventArgs e)
        {
            if (!m_scrFileI_O.Visible)
                return;

            m_scrFileI_O.Visible = false;
            m_scrFileI_O.SendToBack();
            RaiseChangeFenu("..");
        }

        #region tmr_50ms
        //舊腳本的 switch at PMC1_FIL_F
        private void tmr_50ms_Tick(object sender, EventArgs e)
        {
            // Reads bit 89 by polling. ShowMenuProgram is raised only on a tick where the value
            // differs from the last one and equals 255, so holding the bit at 255 raises it once.
            byte cPMC89 = Cnc.PLC.CBit.Polling(89);
            try
            {
                if (m_PreC89 != cPMC89)
                    if (cPMC89 == 255)
                        RaiseBrowserAction(this, new ActionEventArgs("ShowMenuProgram"));
            }
            catch (Exception er)
            {
                ShowMessageBox.Show("Error: Scr_FileMgr => tmr_50ms_Tick " + er.Message);
            }
            // Stored after the try block, so the previous value is updated even when raising the
            // action throws.
            m_PreC89 = cPMC89;
        }

        #endregion
        /// <summary>
        /// Selection handler. Selecting in the listing whose inner path is Paths.Dir.Macro does
        /// nothing. Index 0 clears the sub folder and shows the NC root title; a sub folder index
        /// remembers that folder and shows it in the title; a file index records the sub folder for
        /// the editor, checks the file, and if valid opens it and returns to the program menu. For
        /// example, with SubDirsCount 3, index 2 selects a folder and index 5 a file.
        /// </summary>
        private void OB_FileList_OnFileSelected(object sender, OBFileList.SelectEventArgs e)
        {
            if (m_OBFileList.InnerDirPath == Paths.Dir.Macro) return;

            string szSelectFileName = m_OBFileList.GetFileName(e.m_SelectItem);

            // In TCP mode on Windows CE the selected entry is first downloaded to the same path
            // under the NC directory.
            if (OcApiTCP.IsTCPMode() && Environment.OSVersion.Platform == PlatformID.WinCE)
                DoDownloadProg(szSelectFileName);

            if (e.m_SelectItem == 0)
            {
                m_szSelectSubFolder = CustomApi.CallenoVacant;
                UpdateFileMgrTitle(Paths.CncDir.NC); //default title name
                return;
            }
            else if (e.m_SelectItem < m_OBFileList.SubDirsCount)//sub folder name
            {
                m_szSelectSubFolder = m_OBFileList.GetFileName(e.m_SelectItem);
                UpdateFileMgrTitle(Paths.CncDir.NC + "\\" + m_szSelectSubFolder);
                return;
            }

            Cnc.NcSubDirEditName = m_szSelectSubFolder;

            // The file is checked under Paths.CncDir.CurEditNC; an invalid file leaves the user on
            // this screen with focus restored.
            NcFile.EFileStatus Status = NcFile.CheckNCFileValid(Paths.CncDir.CurEditNC + "\\" + szSelectFileName, szSelectFileName);
            if (Status != NcFile.EFileStatus.Normal)
            {
                SetChildFocus();
                return;
            }

            Cnc.EditProgramName = szSelectFileName;
            UpdateFileMgrTitle(Paths.CncDir.NC); //default title name
            RaiseBrowserAction(this, new ActionEventArgs("BackMenuProgram"));
        }

        private void m_FileI_O_DoExitScreen(object sender, EventArgs e)
        {
            SubScreenHide(m_scrFileI_O);
            RaiseChangeFenu("..");
        }

        /// <summary>
        /// Maps menu action names to their handlers. AssignEditFileToMainProgInFM is registered
        /// under a name that differs from its method name.
        /// </summary>
        private void InitFenuActionDic()
        {
            AddAction("ShowProgramFileMang", new DoActionHandler(ShowProgramFileMang));
            AddAction("DoNewFile", new DoActionHandler(DoNewFile));
            AddAction("DoCopyFile", new DoActionHandler(DoCopyFile));
            AddAction("DoDelFenu", new DoActionHandler(DoDelFenu));
            AddAction("ExitDelFenu", new DoActionHandler(ExitDelFenu));
            AddAction("DoDelSelect", new DoActionHandler(DoDelSelect));
            AddAction("DoDelSelectAll", new DoActionHandler(DoDelSelectAll));
            AddAction("DoCancelSelect", new DoActionHandler(DoCancelSelect));
            AddAction("DoDelCheckedFile", new DoActionHandler(DoDelCheckedFile));
            AddAction("DoDelAll", new DoActionHandler(DoDelAll));
            AddAction("DoInputFrmDisk", new DoActionHandler(DoInputFrmDisk));
            AddAction("DoOutputToDisk", new DoActionHandler(DoOutputToDisk));
            AddAction("DoOpenSelectedFile", new DoActionHandler(DoOpenSelectedFile));
            AddAction("AssignEditFileToMainProgInFM", new DoActionHandler(AssignEditFileToMainProg));
            AddAction("DoOpenFile", new DoActionHandler(DoOpenFile));
            AddAction("DoDelFile", new DoActionHandler(DoDelFile));
            AddAction("DoRenameFile", new DoActionHandler(DoRenameFile));
            AddAction("DoDelMacro", new DoActionHandler(DoDelMacro));
            AddAction("DoI_E_Exit", new DoActionHandler(DoI_E_Exit));
            AddAction("DoNewFolder", new DoActionHandler(DoNewFolder));
            AddAction("DoDelFolder", new DoActionHandler(DoDelFolder));
            AddAction("DoRenameFolder", new DoActionHandler(DoRenameFolder));
        }

        /// <summary>
        /// Entry into program file management: restores the list's saved path and status, switches
        /// backup mode back on after a macro listing, shows the root or the remembered sub folder
        /// in the title, then refreshes and refocuses.
        /// </summary>
        private void ShowProgramFileMang(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            m_OBFileList.RestorePathandStatus();
            m_OBFileList.bBackupMode = true;

            //if display folder name same ad saved before only.
            if (m_szSelectSubFolder == CustomApi.CallenoVacant)
                UpdateFileMgrTitle(Paths.CncDir.NC); //default title name
            else
                UpdateFileMgrTitle(Paths.CncDir.NC + "\\" + m_szSelectSubFolder);

            // In record mode the list marks play-mode record files.
            if (Machine.isRecordModeEnabled)//Mark teach file(.log) in NC path
                m_OBFileList.MarkItemType = OBFileList.EMarkItemType.PlayModeRecordFile;
            UpdateFileList();
        }

        /// <summary>
        /// Refresh first, then focus by name, so the saved name is looked up in the new listing.
        /// </summary>
        private void UpdateFileList()
        {
            m_OBFileList.RefreshFileList();
            m_OBFileList.SetFocus(m_szNextFocusName);
        }

        /// <summary>
        /// Validates a new program name in this order: not empty, a valid file name, an extension
        /// from ScrFilemgr_FileType, and no folder of the same name in the NC root. Each failure
        /// shows its own message and returns false.
        /// </summary>
        private bool IsInputFilenameOK(string szInputFileName)
        {
            if (szInputFileName.Length == 0)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::InputCorrectName"));
                return false;
            }

            bool isValidFileName = Disk.File.IsValidFilename(szInputFileName);
            if (isValidFileName == false)
            {
                ShowMessageBox.Show(szInputFileName + ": " + ResMap.Lookup("MMI::InvalidNameInput"));
                return false;
            }

            bool isValidFileType = Disk.File.IsValidExtension(szInputFileName, MMIConfig.ScrFilemgr_FileType);
            if (isValidFileType == false)
            {
                ShowMessageBox.Show(szInputFileName + ": " + ResMap.Lookup("MMI::InvalidNameExtension"));
                return false;
            }

            bool isSamNameExit;
            isSamNameExit = Directory.Exists(Paths.CncDir.NC + "\\" + szInputFileName);
            if (isSamNameExit)
            {
                ShowMessageBox.Show(szInputFileName + ": " + ResMap.Lookup("MMI::Program::FolderRenameIsUsed"));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Downloads one file over TCP with the same NC path on both sides; only a failed transfer
        /// reports back, through FileDownloadWnd_Stopped.
        /// </summary>
        private void DoDownloadProg(string szSelectFileName)
        {
            Frm_TCPFileDownload FileTransferWnd = new Frm_TCPFileDownload();
            FileTransferWnd.Stopped += new Frm_TCPFileTransfer.FileTransferStoppedEventHandler(FileDownloadWnd_Stopped);

            TFileTransferParameter TransPara = new TFileTransferParameter();

            TransPara.szRemoteFileName = Path.Combine(Paths.CncDir.NC, szSelectFileName);
            TransPara.szLocalFileName = Path.Combine(Paths.CncDir.NC, szSelectFileName);

            List<TFileTransferParameter> TransList = new List<TFileTransferParameter>();
            TransList.Add(TransPara);

            FileTransferWnd.Start(TransList);
        }

        /// <summary>
        /// A successful transfer ends silently; any other finish status shows the copy-failed
        /// message.
        /// </summary>
        private void FileDownloadWnd_Stopped(Frm_TCPFileTransfer.TStoppedArgs e)
        {
            if (e.FinishStatus == Frm_TCPFileTransfer.TFinish.Successed)
                return;

            ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::CopyFail"));
        }

        /// <summary>
        /// Creates a new program and opens it in the editor. After the name checks, its length is
        /// counted with each character above code 256 as two: "AB中" counts 3 + 1 = 4, and anything
        /// over 31 is refused. The file goes in the current sub folder, or the NC root when none is
        /// chosen.
        /// </summary>
        private void DoNewFile(object sender, EventArgs e)
        {
            DialogResult ret = InputBox.Show(ResMap.Lookup("MMI::Program::InputFile"), ResMap.Lookup("MMI::FileMgr::Title"), "");
            if (ret != DialogResult.OK) return;

            string szInputFileName = InputBox.InputValue.Trim();

            if (!IsInputFilenameOK(InputBox.InputValue)) return;

            //**************************檢查字串長度limit31 (2007.8.15)
            int iChineseCount = 0;
            char[] cArray = szInputFileName.ToCharArray();
            for (int i = 0; i < cArray.Length; i++)
            {
                if (cArray[i] > 256) //wide character, counting +1
                    iChineseCount++;
            }

            //limit 32-(NC+1) = 31
            if (cArray.Length + iChineseCount > 31)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AssignMain::NCNameLimit"));
                return;
            }

            //*******************************
            Cnc.EditProgramName = szInputFileName;

            string szFilePath = "";

            if (m_szSelectSubFolder == CustomApi.CallenoVacant)
                szFilePath = Paths.CncDir.NC + "\\" + szInputFileName;
            else
                szFilePath = Paths.CncDir.NC + "\\" + m_szSelectSubFolder + "\\" + szInputFileName;

            // In TCP mode the file is created remotely and a failure stops the command before the
            // program menu is opened.
            if (OcApiTCP.IsTCPMode())
            {
                if (OcApiTCP.TCPFileNew(szFilePath) == false)
                {
                    ShowMessageBox.Show("New File Failed.", ResMap.Lookup("MMI::FileMgr::Title"));
                    return;
                }
            }
            else
            {
                try //2013.4.8 for permission deny except
                {
                    // An existing file is not overwritten; the command then just opens it. A new
                    // file gets one "$n" line and one blank line per axes group, so with CurrGpNum
                    // 2 it holds "$1", "", "$2", "", or a single blank line without groups.
                    if (!File.Exists(szFilePath)) //20130708 for folder
                    {
                        using (StreamWriter First_NCFile = File.CreateText(szFilePath))
                        {
                            if (Machine.isEnableAxesGroup)
                            {
                                for (int i = 0; i < Machine.AxesGroup.CurrGpNum; i++)
                                {
                                    First_NCFile.WriteLine("$" + (i + 1).ToString());
                                    First_NCFile.WriteLine();
                                }

                            }
                            else
                                First_NCFile.WriteLine();
                        }
                    }
                }
                catch
                {
                    // A creation error is only reported; the steps below still run.
                    ShowMessageBox.Show("IO Exception or Folder path is not found", ResMap.Lookup("MMI::FileMgr::Title"));
                }
            }

            // Tells the editor which sub folder the new program is in before returning to the
            // program menu; m_szNextFocusName makes the new file the focused item when this screen
            // is next refreshed.
            Cnc.NcSubDirEditName = m_szSelectSubFolder;
            m_OBFileList.RefreshFileList();
            RaiseBrowserAction(this, new ActionEventArgs("BackMenuProgram"));
            m_szNextFocusName = szInputFileName;
        }

        /// <summary>
        /// Copies the selected file to a new name in the same folder. Folder entries are refused
        /// with a message to use folder management, and a target that is in use is refused.
        /// </summary>
        private void DoCopyFile(object sender, EventArgs e)
        {
            if (m_OBFileList.FileIndex < 0) return;
            if (m_OBFileList.FileIndex < m_OBFileList.SubDirsCount) //20130702 Add for sub folder mgr.
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Program::ExeActionByFolderMgr"));
                return;
            }

            DialogResult ret = InputBox.Show(ResMap.Lookup("MMI::Program::CopyFile"), ResMap.Lookup("MMI::FileMgr::Title"), "");
            if (ret != DialogResult.OK) return;
            if (!IsInputFilenameOK(InputBox.InputValue)) return;

            string szFilePath = "";

            if (m_szSelectSubFolder == CustomApi.CallenoVacant)
                szFilePath = Paths.CncDir.NC;
            else
                szFilePath = Paths.CncDir.NC + "\\" + m_szSelectSubFolder;

            string SrcFile = szFilePath + "\\" + m_OBFileList.GetFileName(m_OBFileList.FileIndex);
            string DstFile = szFilePath + "\\" + InputBox.InputValue.Trim();

            if (Machine.isFileInUse(DstFile))
            {
                ShowMessageBox.Show(InputBox.InputValue + ResMap.Lookup("MMI::Program::OverWriteInhibit"));
                m_OBFileList.SetFocus();
                return;
            }

            // In TCP mode on Windows CE the copy is done by TCPFileCopy; otherwise the list's
            // MergeHugeNc writes the source into the target.
            if (OcApiTCP.IsTCPMode() && Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                if (OcApiTCP.TCPFileCopy(SrcFile, DstFile) == false)
                {
                    ShowMessageBox.Show("Copy File Failed.", ResMap.Lookup("MMI::FileMgr::Title"));
                    return;
                }
            }
            else
                m_OBFileList.MergeHugeNc(SrcFile, DstFile);

            // The title is refreshed to show the new free space, and focus moves to the copy.
            UpdateFileMgrTitle(szFilePath);
            m_OBFileList.RefreshFileList();
            m_OBFileList.SetFocus(InputBox.InputValue);
        }

        /// <summary>
        /// Enters delete mode: multi-select on, I/O sub-screen hidden, focus on the list so items
        /// can be marked.
        /// </summary>
        private void DoDelFenu(object sender, EventArgs e)
        {
            m_OBFileList.MultiSelected = true;
            SubScreenHide(m_scrFileI_O);
            m_OBFileList.SetFocus();
        }

        /// <summary>
        /// Leaves delete mode by turning multi-select off.
        /// </summary>
        private void ExitDelFenu(object sender, EventArgs e)
        {
            m_OBFileList.MultiSelected = false;
        }

        /// <summary>
        /// Marks the current item in the list for deletion.
        /// </summary>
        private void DoDelSelect(object sender, EventArgs e)
        {
            if (m_OBFileList == null)
                return;

            m_OBFileList.SelectFile();
        }

        /// <summary>
        /// Marks every file; DoCancelSelect below clears all marks with the same call and false.
        /// </summary>
        private void DoDelSelectAll(object sender, EventArgs e)
        {
            if (m_OBFileList == null)
                return;

            m_OBFileList.SelectAllFile(true);
        }

        private void DoCancelSelect(object sender, EventArgs e)
        {
            if (m_OBFileList == null)
                return;

            m_OBFileList.SelectAllFile(false);
        }

        /// <summary>
        /// Deletes the marked files, then refreshes the title so the free space matches.
        /// </summary>
        private void DoDelCheckedFile(object sender, EventArgs e)
        {
            m_OBFileList.DeleteCheckedFile();
            UpdateFileMgrTitle(m_OBFileList.DirPath);

            m_OBFileList.SetFocus();
        }

        /// <summary>
        /// Deletes all files in the list's current directory and refreshes the title.
        /// </summary>
        private void DoDelAll(object sender, EventArgs e)
        {
            m_OBFileList.DeleteAllFile();
            UpdateFileMgrTitle(m_OBFileList.DirPath);

            m_OBFileList.SetFocus();
        }

        /// <summary>
        /// Opens the I/O sub-screen to copy from the external device into the NC directory;
        /// DoOutputToDisk swaps the two paths and passes true instead of false.
        /// </summary>
        private void DoInputFrmDisk(object sender, EventArgs e)
        {
            SwitchScreen(m_scrFileI_O);
            m_scrFileI_O.Set_I_O_Path(MMIApi.ExternalDevice(), Paths.CncDir.NC, false);
        }

        private void DoOutputToDisk(object sender, EventArgs e)
        {
            SwitchScreen(m_scrFileI_O);
            m_scrFileI_O.Set_I_O_Path(Paths.CncDir.NC, MMIApi.ExternalDevice(), true);
        }

        /// <summary>
        /// Shows the I/O sub-screen unless it is already visible.
        /// </summary>
        private void SwitchScreen(ScreenBase TargetScreen)
        {
            if (m_scrFileI_O.Visible)
                return;

            SubScreenShow(m_scrFileI_O);
        }

        /// <summary>
        /// Closes the I/O sub-screen. The selected name is read before the refresh so focus can
        /// return to the same file after the listing changes.
        /// </summary>
        private void DoI_E_Exit(object sender, EventArgs e)
        {
            SubScreenHide(m_scrFileI_O);
            string szSelectFileName = m_OBFileList.GetFileName(m_OBFileList.FileIndex);
            UpdateFileMgrTitle(m_OBFileList.DirPath);

            m_OBFileList.RefreshFileList();
            m_OBFileList.SetFocus(szSelectFileName);
        }

        /// <summary>
        /// Opens the selected file by name alone, checked with the one-argument CheckNCFileValid;
        /// an invalid file keeps the user here.
        /// </summary>
        private void DoOpenSelectedFile(object sender, EventArgs e)
        {
            string szSelectFileName = m_OBFileList.GetFileName(m_OBFileList.FileIndex);
            NcFile.EFileStatus Status = NcFile.CheckNCFileValid(szSelectFileName);

            if (Status != NcFile.EFileStatus.Normal)
            {
                SetChildFocus();
                return;
            }

            Cnc.EditProgramName = szSelectFileName;
            RaiseBrowserAction(this, new ActionEventArgs("BackMenuProgram"));
        }

        /// <summary>
        /// Makes the selected file the main program. The path is NC plus the current sub folder
        /// plus the file name; with no sub folder GetCurSubDir returns "" and Path.Combine leaves
        /// the NC directory unchanged. On success the sub folder is stored for the run program, DNC
        /// data is reset unless the name is NETDNC or FILEDNC, and the run menu opens.
        /// </summary>
        private void AssignEditFileToMainProg(object sender, EventArgs e)
        {
            string szSelectFileName = Disk.File.NameAndExt(m_OBFileList.GetFileName(m_OBFileList.FileIndex));

            string PathName = Path.Combine(Paths.CncDir.NC, GetCurSubDir());
            PathName = Path.Combine(PathName, szSelectFileName);

            NcFile.EFileStatus Status = NcFile.CheckNCFileValid(PathName, szSelectFileName);
            if (Status != NcFile.EFileStatus.Normal)
            {
                SetChildFocus();
                return;
            }

            MMIApi.SelectMainProgram(PathName, szSelectFileName);
            Cnc.NcSubDirProgName = m_szSelectSubFolder;
            // Restore for AssignReferenceProgram execution
            if (szSelectFileName != "NETDNC" && szSelectFileName != "FILEDNC")
                RaiseBrowserAction(this, new ActionEventArgs("ResetDNCData"));
            RaiseBrowserAction(this, new ActionEventArgs("ShowMenuRun"));
        }

        /// <summary>
        /// Opens the name last entered in InputBox, using the same checks and navigation as
        /// DoOpenSelectedFile.
        /// </summary>
        private void DoOpenFile(object sender, EventArgs e)
        {
            NcFile.EFileStatus Status = NcFile.CheckNCFileValid(InputBox.InputValue);
            if (Status != NcFile.EFileStatus.Normal)
            {
                SetChildFocus();
                return;
            }

            Cnc.EditProgramName = InputBox.InputValue;
            RaiseBrowserAction(this, new ActionEventArgs("BackMenuProgram"));
        }

        /// <summary>
        /// Deletes the selected file from the current sub folder unless it is in use. In both cases
        /// focus returns to the list.
        /// </summary>
        private void DoDelFile(object sender, EventArgs e)
        {
            if (m_OBFileList.FileIndex < 0) return;

            string szSelectFileName = m_OBFileList.GetFileName(m_OBFileList.FileIndex);
            // GetCurSubDir returns the folder name without a trailing separator, so the folder
            // and file names are joined with Path.Combine here.
            string szFilePath = Paths.CncDir.NC + "\\" + Path.Combine(GetCurSubDir(), szSelectFileName);

            if (Machine.isFileInUse(szFilePath))
            {
                ShowMessageBox.Show(szSelectFileName + ResMap.Lookup("MMI::Program::DelFileInhibit"), ResMap.Lookup("MMI::FileMgr::Title"));
            }
            else
            {
                m_OBFileList.DeleteFile(szFilePath);
                UpdateFileMgrTitle(m_OBFileList.DirPath);
            }

            m_OBFileList.SetFocus();
        }

        /// <summary>
        /// Renames the selected file inside its current folder. The in-use check runs before the
        /// name prompt and again after it, and an empty entry ends the command without a message.
        /// </summary>
        private void DoRenameFile(object sender, EventArgs e)
        {
            if (m_OBFileList.FileIndex < 0) return;

            string szSelectFileName = m_OBFileList.GetFileName(m_OBFileList.FileIndex);
            string szFilePath = Paths.CncDir.NC + "\\" + Path.Combine(GetCurSubDir(), szSelectFileName);

            if (Machine.isFileInUse(szFilePath))
            {
                ShowMessageBox.Show(szSelectFileName + ResMap.Lookup("MMI::Program::RenFileInhibit"));
            }
            else
            {
                DialogResult ret = InputBox.Show(ResMap.Lookup("MMI::Program::RenFile"), ResMap.Lookup("MMI::FileMgr::Title"), "");
                if (ret != DialogResult.OK) return;

                if (InputBox.InputValue.Length == 0) return;

                if (Machine.isFileInUse(szFilePath))
                {
                    ShowMessageBox.Show(InputBox.InputValue + ResMap.Lookup("MMI::Program::RenFileInhibit"));
                }
                else
                {
                    string NewPath = Paths.CncDir.NC + "\\" + Path.Combine(GetCurSubDir(), InputBox.InputValue);

                    m_OBFileList.RenameFile(szFilePath, NewPath);
                    UpdateFileMgrTitle(m_OBFileList.DirPath);
                }
            }

            m_OBFileList.SetFocus();
        }

        /// <summary>
        /// Switches the list to the macro directory for deleting: backup mode off, multi-select on,
        /// and a title showing free space on the macro directory instead of the NC directory.
        /// </summary>
        private void DoDelMacro(object sender, ActionEventArgs e)
        {
            RaiseSwitchScreen();

            m_OBFileList.bBackupMode = false;
            m_OBFileList.MultiSelected = true;
            m_OBFileList.DirPath = Paths.CncDir.Macro;
            UpdateFileMgrTitle(Paths.CncDir.Macro, Paths.CncDir.Macro);

            UpdateFileList();
        }

        /// <summary>
        /// Creates a folder directly under the NC directory. Only one level is supported, so the
        /// command is refused while a sub folder is chosen.
        /// </summary>
        private void DoNewFolder(object sender, EventArgs e)
        {
            //Only create first sub folder.
            if (m_szSelectSubFolder != CustomApi.CallenoVacant)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Message::NotSupportAction"), ResMap.Lookup("OCBrowser::WarningMsgBoxTitle"));
                return;
            }

            //20130614. create sub folder
            DialogResult ret = InputBox.Show(ResMap.Lookup("MMI::Program::InputFolderName"), ResMap.Lookup("MMI::FileMgr::Title"), "");
            if (ret != DialogResult.OK) return;

            string szSubDirName = InputBox.InputValue.Trim();

            if (!IsInputFolderNameOK(szSubDirName)) 
                return;

            Directory.CreateDirectory(Paths.CncDir.NC + "\\" + szSubDirName);

            m_OBFileList.RefreshFileList();
            m_OBFileList.SetFocus();
        }

        /// <summary>
        /// Deletes a sub folder and everything in it after a yes/no prompt. Indexes 0 and
        /// SubDirsCount or above are ignored, so only folder entries qualify, and a folder in use
        /// is refused.
        /// </summary>
        private void DoDelFolder(object sender, EventArgs e)
        {
            if (m_OBFileList.FileIndex <= 0 ||
                    m_OBFileList.FileIndex > m_OBFileList.SubDirsCount - 1)
                return;

            string szSubFolder = m_OBFileList.GetFileName(m_OBFileList.FileIndex);
            if (Machine.isFolderInUse(szSubFolder))
            {
                ShowMessageBox.Show(szSubFolder + ResMap.Lookup("MMI::Program::DelFileInhibit"), ResMap.Lookup("MMI::FileMgr::Title"));
                return;
            }

            String szMsgBox;
            Frm_MMIMessageBox.InputButton ShowButton = Frm_MMIMessageBox.InputButton.YesNo;

            try
            {
                szMsgBox = ResMap.Lookup("MMI::Program::DelFolderCheck") + szSubFolder + "?";
                if (ShowMessageBox.Show(szMsgBox, ResMap.Lookup("MMI::FileMgr::Title"), ShowButton) == DialogResult.Yes)
                {

                    // IO errors from the recursive delete are shown in a message box; the list is
                    // refreshed only when the delete completes.
                    DoDelAllFileAndDir(Paths.CncDir.NC + "\\" + szSubFolder);
                    m_OBFileList.RefreshFileList();
                    m_OBFileList.SetFocus();
                }
            }
            catch (System.IO.IOException er)
            {
                ShowMessageBox.Show(er.Message);
            }
        }
        /// <summary>
        /// Renames a sub folder under the NC directory, with the same index range and in-use rule
        /// as DoDelFolder, after the new name passes IsInputFolderNameOK.
        /// </summary>
        private void DoRenameFolder(object sender, EventArgs e)
        {
            if (m_OBFileList.FileIndex <= 0 ||
                m_OBFileList.FileIndex > m_OBFileList.SubDirsCount - 1)
                return;

            string szSubFlder = m_OBFileList.GetFileName(m_OBFileList.FileIndex);
            if (Machine.isFolderInUse(szSubFlder))
            {
                ShowMessageBox.Show(szSubFlder + ResMap.Lookup("MMI::Program::RenFolderInhibit"));
                m_OBFileList.SetFocus();
            }
            else
            {
                DialogResult ret = InputBox.Show(ResMap.Lookup("MMI::Program::InputFolderName"), ResMap.Lookup("MMI::FileMgr::Title"), "");
                if (ret != DialogResult.OK) 
                    return;

                if (!IsInputFolderNameOK(InputBox.InputValue))
                {
                    m_OBFileList.SetFocus();
                    return;
                }

                string NewPath;
                string OldPath;

                NewPath = Paths.CncDir.NC + "\\" + InputBox.InputValue;
                OldPath = Paths.CncDir.NC + "\\" + szSubFlder;

                m_OBFileList.RenameFolder(OldPath, NewPath);

                m_OBFileList.SetFocus();
            }
        }

        /// <summary>
        /// Checks a folder name: not empty, at most 31 characters, a valid file name, no folder of
        /// that name in the NC root, and no file of that name in the current sub folder. Each
        /// failure shows a message and returns false.
        /// </summary>
        private bool IsInputFolderNameOK(string szSubDirName)
        {
            if (szSubDirName.Length == 0)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Program::InputCorrectFolderName"));
                return false;
            }

            if (szSubDirName.Length > 31)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Program::FolderNameLimit"));
                return false;
            }

            bool isaVlidFileName = Disk.File.IsValidFilename(szSubDirName);
            if (isaVlidFileName == false)
            {
                ShowMessageBox.Show(szSubDirName + ": " + ResMap.Lookup("MMI::Program::FolderRenameInvaild"));
                return false;
            }

            bool isSamNameExit;
            isSamNameExit = Directory.Exists(Paths.CncDir.NC + "\\" + szSubDirName);
            if (isSamNameExit)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Program::FolderRenameIsUsed"));
                return false;
            }

            //check NC program name is used?
            isSamNameExit = File.Exists(Paths.CncDir.NC + "\\" + GetCurSubDir() + "\\" + szSubDirName);
            if (isSamNameExit)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Program::FolderRenameIsUsed"));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes a directory tree depth first: files, then each sub directory recursively, then
        /// the directory itself. The final Directory.Delete is not recursive, so it relies on
        /// everything inside having been removed first.
        /// </summary>
        private void DoDelAllFileAndDir(string szDelPath)
        {
            string[] szFile = Directory.GetFiles(szDelPath);
            string[] szSubDir = Directory.GetDirectories(szDelPath);

            foreach (string fileName in szFile)
            {
                FileInfo file = new FileInfo(fileName);
                file.Delete();
            }

            foreach (string subDir in szSubDir)
            {
                DoDelAllFileAndDir(subDir);
            }

            Directory.Delete(szDelPath, false);
        }

        /// <summary>
        /// Maps the "no sub folder" marker to "" for path building.
        /// </summary>
        private string GetCurSubDir()
        {
            if (m_szSelectSubFolder == CustomApi.CallenoVacant)
                return "";
            else
                return m_szSelectSubFolder;
        }

        /// <summary>
        /// Title text is the given path followed by the free space of the NC directory divided by
        /// 1000 and shown as KB, so 2,500,000 bytes shows as 2500KB.
        /// </summary>
        private void UpdateFileMgrTitle(string szFilePath)
        {
            m_oclFileMgrTitle.Text = szFilePath + "    " + ResMap.Lookup("MMI::Program::RestSpace") + ": " +
                (Disk.GetFreeSpace(Paths.CncDir.NC) / 1000) + "KB";
        }

        /// <summary>
        /// Same title format, but with free space measured on a separate path; DoDelMacro uses it
        /// for the macro directory.
        /// </summary>
        private void UpdateFileMgrTitle(string szFilePath, string szFreeSpacePath)
        {
            m_oclFileMgrTitle.Text = szFilePath + "    " + ResMap.Lookup("MMI::Program::RestSpace") + ": " +
                (Disk.GetFreeSpace(szFreeSpacePath) / 1000) + "KB";
        }

        /// <summary>
        /// While the sub-screen is shown the help file name is cleared; SubScreenHide sets it back
        /// to ScreenName.
        /// </summary>
        private void SubScreenShow(ScreenBase screen)
        {
            screen.setScreenShow();
            m_szHelpFile = "";
        }

        private void SubScreenHide(ScreenBase screen)
        {
            screen.setScreenHide();
            m_szHelpFile = ScreenName;
        }

        #endregion
    }
}
