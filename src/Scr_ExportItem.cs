/*
 * Screen for choosing which system files to export and copying them to a chosen directory. The
 * flow runs through separate actions. DoSysFileExportSelect shows the checkboxes.
 * DoSelectESysFileLoc snapshots the enabled and selected boxes into m_bCheckList, asks for a
 * directory and switches to a read-only summary. DoExportSysFile then runs ExportTo, which turns
 * m_bCheckList into file lists and copies them through the file copy box, or in TCP mode through a
 * download form whose callback reports the result. m_bSelectMode gates the Space-key toggle, so
 * boxes cannot change once the directory step starts.
 */
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using System;
using System.Collections.Generic;
using System.Windows.Forms;


namespace Calleno.MMICommon
{
    class Scr_ExportItem : ScreenBase
    {
        /// <summary>
        /// SELECTITEM is the editable checkbox step. QUERY is the read-only summary shown after a
        /// directory is chosen.
        /// </summary>
        enum SelectStep
        {
            SELECTITEM,
            QUERY
        }
        /// <summary>
        /// The numeric order must match m_szItemList. Index i of that array, index i of
        /// m_bCheckList and (ExportItem)i all describe the same checkbox, and MAX_SELECTITEM (10)
        /// sizes the flag array.
        /// </summary>
        enum ExportItem
        {
            ALLSELECT,
            PLC,
            PARAMETER,
            PARAMETEREXT,
            MACROALARM,
            REGISTRY,
            SPLCADATA,
            ECAMDATA,
            ROTDATA,
            RESSTRING,
            MAX_SELECTITEM
        }

        private Calleno.OpenCNC.Forms.OCBrowser m_ocbExportItem;
        /// <summary>
        /// Holds the success and fail texts that Download_Stopped shows when a TCP download ends.
        /// It is filled in On_Init.
        /// </summary>
        private Frm_TCPFileTransfer.TStoppedPara m_stoppedParam = new Frm_TCPFileTransfer.TStoppedPara();

        /// <summary>
        /// True while checkboxes may be toggled with Space. It becomes false from the directory
        /// prompt onward, and becomes true again when the prompt is cancelled or the selection step
        /// is reopened.
        /// </summary>
        private bool m_bSelectMode = true;
        /// <summary>
        /// Snapshot written by GetAndCheckExistItem and read by ExportTo. Until the next snapshot
        /// it keeps the previous values.
        /// </summary>
        private bool[] m_bCheckList = new bool[(int)ExportItem.MAX_SELECTITEM];
        private String[] m_szItemList = new String[]{     "Cbx_SelectAll",
                                                          "Cbx_PLC",
                                                          "Cbx_Parameter",
                                                          "Cbx_ParameterExt",
                                                          "Cbx_MacroAlarm",
                                                          "Cbx_Registry",
                                                          "Cbx_SerialPLCAxisParam",
                                                          "Cbx_ECamData", 
                                                          "Cbx_RotParam",
                                                          "Cbx_ResString"};

        public Scr_ExportItem()
        {
            CreateScreen();
            InitFenuActionDic();
        }

        /// <summary>
        /// Space toggles the focused component only in select mode. Other keys are ignored.
        /// </summary>
        protected internal override void On_KeyDown(Object sender, KeyEventArgs e)
        {
            if (m_bSelectMode == true)
            {
                switch (e.KeyCode)
                {
                    case Keys.Space:
                        DoInvertSelect(this, null);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Focus goes to the browser, so key presses reach its components.
        /// </summary>
        protected internal override void SetChildFocus()
        {
            m_ocbExportItem.Focus();
        }

        protected override void On_Init()
        {
            this.ClientSize = Tools.ReLayout.Size(800, 470);
            m_ocbExportItem = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbExportItem);
            m_ocbExportItem.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbExportItem.Location = new System.Drawing.Point(0, 0);
            m_ocbExportItem.Size = new System.Drawing.Size(Width, Height);
            m_ocbExportItem.BorderStyle = System.Windows.Forms.BorderStyle.None;
            m_ocbExportItem.RefreshEnabled = false;
            m_ocbExportItem.LoadPage(Paths.Res.RePath(@"Screen\ExportItem\Brw_ExportItem_Main.xml"), true);

            // Each optional item starts selected exactly when its machine feature is enabled.
            m_ocbExportItem.ComponentProperty["ExportGroup.Cbx_SerialPLCAxisParam.Select"] = Machine.isEnableSerialPLCAxis.ToString();
            m_ocbExportItem.ComponentProperty["ExportGroup.Cbx_ECamData.Select"] = Machine.isEnableECam.ToString();
            m_ocbExportItem.ComponentProperty["ExportGroup.Cbx_RotParam.Select"] = Machine.isEnableRotTurrent.ToString();

            // The texts are built once here because Download_Stopped only reads them.
            m_stoppedParam.SuccessMessage = ResMap.Lookup("MMI::SysFile::SysFileName") + ResMap.Lookup("MMI::SysFile::Export::Success");
            m_stoppedParam.FailMessage = ResMap.Lookup("MMI::SysFile::SysFileName") + ResMap.Lookup("MMI::SysFile::Export::Fail");
        }

        protected override void On_Show()
        {
            // Builds a language suffix from the maker language directories. For example,
            // directories ending in ENG and Common give "(ENG/COM)". The trailing slash is removed
            // before ")" is added. With no directories the lone "(" is removed, leaving ")".
            List<String> languageDirs = Paths.Res.Maker.GetLanguageDirs();

            String strLanguage = "(";
            for (int i = 0; i < languageDirs.Count; ++i)
            {
                String removeHead = languageDirs[i].Substring(languageDirs[i].LastIndexOf("\\") + 1);

                if (Str.Equ(removeHead, "Common"))
                {
                    strLanguage += "COM" + "/";
                }
                else
                {
                    strLanguage += removeHead + "/";
                }
            }

            strLanguage = strLanguage.Remove(strLanguage.Length - 1, 1);
            strLanguage += ")";
             m_ocbExportItem.ComponentProperty["Lab_MLanguageTitle.Caption"]
           = ResMap.Lookup("MMI::SysFile::Export::MultiLanguage") + strLanguage;
        }

        protected override void OnResize(EventArgs e)
        {
            // The gray background is set again on every resize, before the base handling runs.
            BackColor = System.Drawing.Color.FromArgb(192, 192, 192);
            base.OnResize(e);
        }

        private void CreateScreen()
        {
            this.ScreenName = "ExportItem";
            this.m_szHelpFile = this.ScreenName;
        }

        private void InitFenuActionDic()
        {
            AddAction(  "DoSysFileExportSelect",  new DoActionHandler(DoSysFileExportSelect));
            AddAction(  "DoExportSysFile",       new DoActionHandler(DoExportSysFile));
            AddAction(  "DoSelectESysFileLoc",    new DoActionHandler(DoSelectESysFileLoc));
            AddAction(  "DoInvertSelect",         new DoActionHandler(DoInvertSelect));
        }

        /// <summary>
        /// Relies on m_bCheckList having been filled by DoSelectESysFileLoc, and uses the directory
        /// last chosen in the file dialog.
        /// </summary>
        private void DoExportSysFile(Object sender, EventArgs e)
        {
            ExportTo(FileDialogBox.SelectedDirPath);
        }

        private void DoSelectESysFileLoc(Object sender, EventArgs e)
        {
            // The snapshot must be taken now, before OpenQueryInfo disables every checkbox,
            // because a disabled box never counts as selected.
            if (GetAndCheckExistItem() == false)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::SysFile::Export::EmptyItem"));
                return;
            }
            // Select mode is turned off before the dialog so Space cannot toggle boxes while it is
            // open. It is restored only on cancel.
            m_bSelectMode = false;
            var result = FileDialogBox.ShowDirectory(
                ResMap.Lookup("MMI::SysFile::Expoert::SysFileTitle"),
                MMIApi.GetParamExternalDevice(), "", "");

            if (result == DialogResult.OK)
            {
                RaiseChangeFenu("SysFileE_Item_Compelete");
                DoShowExportItem(SelectStep.QUERY);
            }
            else
            {
                RaiseChangeFenu("..");
                m_bSelectMode = true;
            }
        }
        
        /// <summary>
        /// Switches to this screen, reopens the selection step and focuses the browser.
        /// </summary>
        private void DoSysFileExportSelect(Object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            DoShowExportItem(SelectStep.SELECTITEM);
            SetChildFocus();
        }

        private void DoShowExportItem(SelectStep tStepInfo)
        {
            if (tStepInfo == SelectStep.QUERY)
            {
                OpenQueryInfo();
            }
            else
            {
                OpenSelectItem();
            }
        }

        /// <summary>
        /// Any value other than "True", including an empty one, becomes "True".
        /// </summary>
        private void DoInvertSelect(Object sender, EventArgs e)
        {
            if (m_ocbExportItem.ComponentProperty[this.m_szFocusComponent + ".Select"] == "True")
            {
                m_ocbExportItem.ComponentProperty[this.m_szFocusComponent + ".Select"] = "False";
            }
            else
            {
                m_ocbExportItem.ComponentProperty[this.m_szFocusComponent + ".Select"] = "True";
            }
        }

        /// <summary>
        /// Disables every box and shows the chosen destination path in the hint label with a larger
        /// font.
        /// </summary>
        private void OpenQueryInfo()
        {
            SetCheckBoxStatus(false);
            m_ocbExportItem.ComponentProperty["Pan_Comment.Visible"] = "True";
            m_ocbExportItem.ComponentProperty["Lab_ExportConclusion.Visible"] = "True";
            m_ocbExportItem.ComponentProperty["Lab_ItemHint.FontSize"] = "14";
            m_ocbExportItem.ComponentProperty["Lab_ItemHint.Caption"] = ResMap.Lookup("MMI::SysFile::Export::FilePath")
                                                                       + "\n" + FileDialogBox.SelectedDirPath;
            m_bSelectMode = false;
        }

        /// <summary>
        /// Re-enables the boxes, hides the summary panel and conclusion label, and restores the
        /// smaller hint font.
        /// </summary>
        private void OpenSelectItem()
        {
            SetCheckBoxStatus(true);
            m_ocbExportItem.ComponentProperty["Pan_Comment.Visible"] = "False";
            m_ocbExportItem.ComponentProperty["Lab_ExportConclusion.Visible"] = "False";
            m_ocbExportItem.ComponentProperty["Lab_ItemHint.FontSize"] = "12";
            m_bSelectMode = true;
        }

        private void SetCheckBoxStatus(bool bEnabled)
        {
            String strEanabled = bEnabled.ToString();
            m_ocbExportItem.ComponentProperty["ExportGroup.Cbx_SelectAll.Enabled"] = strEanabled;
            m_ocbExportItem.ComponentProperty["ExportGroup.Cbx_PLC.Enabled"] = strEanabled;
            m_ocbExportItem.ComponentProperty["ExportGroup.Cbx_Parameter.Enabled"] = strEanabled;
            m_ocbExportItem.ComponentProperty["ExportGroup.Cbx_ParameterExt.Enabled"] = strEanabled;
            m_ocbExportItem.ComponentProperty["ExportGroup.Cbx_MacroAlarm.Enabled"] = strEanabled;
            m_ocbExportItem.ComponentProperty["ExportGroup.Cbx_Registry.Enabled"] = strEanabled;
            m_ocbExportItem.ComponentProperty["ExportGroup.Cbx_ResString.Enabled"] = strEanabled;
            // The optional items stay disabled whenever their machine feature is off, whatever
            // bEnabled is, so GetAndCheckExistItem never counts them then.
            m_ocbExportItem.ComponentProperty["ExportGroup.Cbx_SerialPLCAxisParam.Enabled"] = Machine.isEnableSerialPLCAxis ? strEanabled : false.ToString();
            m_ocbExportItem.ComponentProperty["ExportGroup.Cbx_ECamData.Enabled"] = Machine.isEnableECam ? strEanabled : false.ToString();
            m_ocbExportItem.ComponentProperty["ExportGroup.Cbx_RotParam.Enabled"] = Machine.isEnableRotTurrent ? strEanabled : false.ToString();
        }

        /// <summary>
        /// A box counts only if both its Enabled and Select properties read "True". The select-all
        /// box at index 0 also counts. So with only that box selected, this returns true, yet
        /// ExportTo ignores ALLSELECT, finds no files and reports EmptyItem.
        /// </summary>
        private bool GetAndCheckExistItem()
        {
            for (int i = 0; i < m_szItemList.Length; ++i)
            {
                if (m_ocbExportItem.ComponentProperty["ExportGroup." + m_szItemList[i] + ".Enabled"] == "True" &&
                    m_ocbExportItem.ComponentProperty["ExportGroup." + m_szItemList[i] + ".Select"] == "True")
                {
                    m_bCheckList[i] = true;
                }
                else
                {
                    m_bCheckList[i] = false;
                }
            }

            for (int i = 0; i < m_bCheckList.Length; ++i)
            {
                if (m_bCheckList[i])
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns Abort when nothing was collected, Cancel when a copy box copy fails, and OK
        /// otherwise. DoExportSysFile ignores the return value.
        /// </summary>
        private DialogResult ExportTo(String szDesPath)
        {
            List<String> szSrcFileList = new List<string>();
            List<String> szOnePathFileList = new List<string>();


            // Each flagged index maps to one file source. ALLSELECT and other values add nothing.
            for (int i = 0; i < m_bCheckList.Length; ++i)
            {
                if (m_bCheckList[i])
                {
                    switch ((ExportItem)i)
                    {
                        case ExportItem.PLC:
                            szSrcFileList.AddRange(GetLadderFiles());
                            break;
                        case ExportItem.PARAMETER:
                            // The parameter, registry, ECAM and rotation files are listed without
                            // an existence check, unlike the extension file below.
                            szSrcFileList.Add(string.Format("{0}{1}", Paths.CncDir.Param, "\\param.dat"));
                            break;
                        case ExportItem.PARAMETEREXT:
                            if (Disk.File.Exist(Paths.CncDir.SysRes + "\\" + "paramext.pxt"))
                            {
                                szSrcFileList.Add(Paths.CncDir.SysRes + "\\" + "paramext.pxt");
                            }
                            // Parameter extension XML files go to a separate list. That list is
                            // copied with the file copy box even in TCP mode.
                            szOnePathFileList.AddRange(GetParamExtXmlFiles());
                            break;
                        case ExportItem.MACROALARM:
                            szSrcFileList.AddRange(GetMacroAlarmFiles());
                            break;
                        case ExportItem.REGISTRY:
                            szSrcFileList.Add(Paths.CncDir.User + "\\Registry.dat");
                            break;
                        case ExportItem.SPLCADATA:
                            szSrcFileList.AddRange(this.GetSerialPLCFiles());
                            break;
                        case ExportItem.ECAMDATA:
                            szSrcFileList.Add(Paths.CncDir.Param + "\\ECAM.xml");
                            break;
                        case ExportItem.ROTDATA:
                            szSrcFileList.Add(Paths.CncDir.Param + @"\RotParam.dat");
                            break;
                        case ExportItem.RESSTRING:
                            // Building this list also writes .str files and merges and deletes
                            // per-language XML sources, as ResString does.
                            ResString resString = new ResString();
                            List<String> ResSrcFileList = resString.GetXmlFilesList();
                            szSrcFileList.AddRange(ResSrcFileList);
                            break;
                        default:
                            break;
                    }

                }
            }

            // Both lists are empty, for example when only select-all was flagged or every optional
            // file was missing.
            if (szSrcFileList.Count == 0 && szOnePathFileList.Count == 0)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::SysFile::Export::EmptyItem"));
                return DialogResult.Abort;
            }

            // External Resource Path (ParamExt.xml)
            if (szOnePathFileList.Count > 0)
            {
                if (DiskUI.m_FileCopyBox.ListCopyTo(szOnePathFileList, szDesPath, false, false) == false)
                {
                    ShowMessageBox.Show(MMIApi.ExternalDeviceNotExist());
                    return DialogResult.Cancel;
                }
            }

            // Start copy SystemBackUp
            if (OcApiTCP.IsTCPMode() == true)
            {
                // In TCP mode the download runs on its own and Download_Stopped reports the
                // outcome. So OK is returned here without the write-back wait or the success box.
                // An empty main list falls through to both.
                if (szSrcFileList.Count > 0)
                {
                    Download_CopyFilesTo(szSrcFileList, szDesPath);
                    return DialogResult.OK;
                }
            }
            else
            {
                if (DiskUI.m_FileCopyBox.ListCopyTo(szSrcFileList, szDesPath, false, false) == false)
                {
                    ShowMessageBox.Show(MMIApi.ExternalDeviceNotExist());
                    return DialogResult.Cancel;
                }
            }

            // Waits for the written files to reach the disk before reporting success.
            Disk.WaitFileWriteBackDisk();
            ShowMessageBox.Show(
                    ResMap.Lookup("MMI::SysFile::SysFileName") +
                    ResMap.Lookup("MMI::SysFile::Export::Success")
                    );
            return DialogResult.OK;

        }

        /// <summary>
        /// cnc.lad is always listed. Each language then adds its PLC alarm file if that file
        /// exists.
        /// </summary>
        private List<String> GetLadderFiles()
        {
            List<String> szSrcFileList = new List<String>();
            List<String> languageDirs = Paths.Res.Maker.GetLanguageDirs();

            szSrcFileList.Add(Paths.CncDir.Ladder + @"\cnc.lad");

            for (int i = 0; i < languageDirs.Count; ++i)
            {
                String removeHead = languageDirs[i].Substring(languageDirs[i].LastIndexOf("\\") + 1);
 
                if (Str.Equ(removeHead, "common"))
                    removeHead = "COM";

                String szFullPath = languageDirs[i] + @"\String\AlarmPLC_" + removeHead + ".xml";
                if (Disk.File.Exist(szFullPath))
                {
                    szSrcFileList.Add(szFullPath);
                }
            }
            return szSrcFileList;
        }

        /// <summary>
        /// Each language adds its plain and its RBit parameter extension file, each only when it
        /// exists.
        /// </summary>
        private List<String> GetParamExtXmlFiles()
        {
            List<String> szSrcFileList = new List<String>();
            List<String> languageDirs = Paths.Res.Maker.GetLanguageDirs();

            for (int i = 0; i < languageDirs.Count; ++i)
            {
                String removeHead = languageDirs[i].Substring(languageDirs[i].LastIndexOf("\\") + 1);
                
                if (Str.Equ(removeHead, "common"))
                    removeHead = "COM";

                String szFullPath = languageDirs[i] + @"\String\ParamExt_" + removeHead + ".xml";
                if (System.IO.File.Exists(szFullPath))
                    szSrcFileList.Add(szFullPath);

                String szFullPath_rBit = languageDirs[i] + @"\String\ParamExt_RBit_" + removeHead + ".xml";
                if (System.IO.File.Exists(szFullPath_rBit))
                    szSrcFileList.Add(szFullPath_rBit);

            }

            return szSrcFileList;
        }

        /// <summary>
        /// Each language adds its macro alarm file only when it exists.
        /// </summary>
        private List<String> GetMacroAlarmFiles()
        {
            List<String> szSrcFileList = new List<String>();
            List<String> languageDirs = Paths.Res.Maker.GetLanguageDirs();

            for (int i = 0; i < languageDirs.Count; ++i)
            {
                String removeHead = languageDirs[i].Substring(languageDirs[i].LastIndexOf("\\") + 1);

                if (Str.Equ(removeHead, "common"))
                    removeHead = "COM";

                String szFullPath = languageDirs[i] + @"\String\AlarmMacro_" + removeHead + ".xml";
                if (Disk.File.Exist(szFullPath))
                    szSrcFileList.Add(szFullPath);
            }

            return szSrcFileList;
        }

        /// <summary>
        /// A NumOfAxis of 2 yields SerialPLCParam1.dat and SerialPLCParam2.dat under
        /// Param\SerialPLC\Param, and only files that exist are kept. A count of zero or less
        /// yields an empty list.
        /// </summary>
        private List<string> GetSerialPLCFiles()
        {
            const string PARAM_SERIAL_PLC_DIR = @"\SerialPLC\Param";
            const string PARAM_SERIAL_PLC_FILENAME = @"\SerialPLCParam";
            const string FILE_EXTENSION = @".dat";

            List<string> szFileFullName = new List<string>();

            int nReadPLCNum = Calleno.KrnlAPI.SerialPLCAxis.API.NumOfAxis;
            for (int i = 1; i <= nReadPLCNum; i++)
            {
                string szFullPath = Paths.CncDir.Param + PARAM_SERIAL_PLC_DIR + PARAM_SERIAL_PLC_FILENAME + Convert.ToString(i) + FILE_EXTENSION;
                if (Disk.File.Exist(szFullPath) == true)
                {
                    szFileFullName.Add(szFullPath);
                }
            }

            return szFileFullName;
        }

        /// <summary>
        /// Returns true only when the user answers Yes to the overwrite-all prompt.
        /// </summary>
        private bool isOverWriteAllFiles()
        {
            String szConten = ResMap.Lookup("MMI::FileCopy::OverWriteAll"); ;
            String szTitle = ResMap.Lookup("MMI::FileMgr::Title");
            Frm_MMIMessageBox.InputButton tBtnStyle = Frm_MMIMessageBox.InputButton.YesNo;
            DialogResult result = ShowMessageBox.Show(szConten, szTitle, tBtnStyle);
            if (result != DialogResult.Yes) return false;
            else return true;
        }

        /// <summary>
        /// A missing destination needs no prompt and returns true. Otherwise it returns true only
        /// on Yes.
        /// </summary>
        private bool isOverWrite(String szDstPath)
        {
            if (!System.IO.File.Exists(szDstPath)) return true;

            string name = System.IO.Path.GetFileName(szDstPath);
            String szConten = name + " : " + ResMap.Lookup("MMI::Program::OverWrite");
            String szTitle = ResMap.Lookup("MMI::FileMgr::Title");
            Frm_MMIMessageBox.InputButton tBtnStyle = Frm_MMIMessageBox.InputButton.YesNo;
            DialogResult result = ShowMessageBox.Show(szConten, szTitle, tBtnStyle);
            if (result != DialogResult.Yes) return false;
            else return true;
        }

        private void Download_CopyFilesTo(List<String> szSrcFileList, String szDstFolder)
        {
            List<TFileTransferParameter> arg = new List<TFileTransferParameter>();

            // One overwrite-all question comes first. On No, each existing destination file gets
            // its own prompt, and declined files are left out of the transfer.
            bool bOverWriteAll = isOverWriteAllFiles();
            for (int i = 0; i < szSrcFileList.Count; i++)
            {
                TFileTransferParameter arg1 = default(TFileTransferParameter);
                arg1.szRemoteFileName = szSrcFileList[i];
                // The substring keeps the leading backslash. So C:\CNC\Param\param.dat with
                // destination E:\Backup becomes E:\Backup\param.dat.
                arg1.szLocalFileName = szDstFolder + szSrcFileList[i].Substring(szSrcFileList[i].LastIndexOf("\\"));
                if (bOverWriteAll || isOverWrite(arg1.szLocalFileName))
                    arg.Add(arg1);
            }

            Frm_TCPFileDownload fd = new Frm_TCPFileDownload();
            // The stop handler is attached before Start, so the completion message appears when
            // the transfer ends.
            fd.Stopped += new Frm_TCPFileTransfer.FileTransferStoppedEventHandler(Download_Stopped);
            fd.Text = ResMap.Lookup("MMI::SysFile::Export::MsgTitle");
            fd.Start(arg);
        }

        /// <summary>
        /// Any finish status other than Successed shows the fail text prepared in On_Init.
        /// </summary>
        private void Download_Stopped(Frm_TCPFileTransfer.TStoppedArgs e)
        {
            if (e.FinishStatus == Frm_TCPFileTransfer.TFinish.Successed)
                ShowMessageBox.Show((String)m_stoppedParam.SuccessMessage, ResMap.Lookup("MMI::SysFile::Export::MsgTitle"));
            else
                ShowMessageBox.Show((String)m_stoppedParam.FailMessage, ResMap.Lookup("MMI::SysFile::Export::MsgTitle"));
        }
    }
}
