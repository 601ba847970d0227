/*
 * Implements a CNC program text editor screen that shows one OCText pane per axes group (up to
 * four) inside a browser page. It routes function-bar actions, registered by name in
 * InitFenuActionDic, to line editing, search and replace, block cut/copy/paste, canned-cycle
 * insert and edit, and teach commands. Most commands act on m_octCurrentFocus; FocusToOCText and
 * SwitchOCTextFocus put that pane in Read mode and every other pane in ReadOnly. A 100 ms timer
 * saves drafts, re-lays the panes out when R register 21 changes, refreshes titles, tracks block
 * selection and forwards R register 604 to teach. A 50 ms timer enables or disables the buttons
 * from C bit 89. Floating child screens are held in m_scrActive, which takes keys and focus while
 * set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using Calleno.MMICommon.Authority;
using Calleno.MMICommon.Tools;
using File = Calleno.MMICommon.Tools.Disk.File;
using Dir = Calleno.MMICommon.Tools.Disk.Dir;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    internal class Scr_TxtEditor : ScreenBase
    {
        #region EInsertSet Enum Type

        /// <summary>
        /// Records where a canned-cycle request came from. MENU_INSERT and FENUBAR_INSERT make
        /// Scr_Menu_DoCycleSelected and Scr_CycleInput_DoInputOk insert a new line after the caret
        /// line. MODIFY, or any other value, makes them replace the caret line instead. Values
        /// start at 1, so the field's default of 0 matches none of the named members until a
        /// command sets it.
        /// </summary>
        private enum EInsertSet
        {
            MENU_INSERT = 1,    // Insert Canned Cycle from Cycle Menu
            MODIFY,             // Modify Canned Cycle in Program
            FENUBAR_INSERT,     // Insert Cycle from Custom User Call
        }

        #endregion //EInsertSet Enum Type

        /// <summary>
        /// Set by DoInsertCycle, DoEditCycle and ProcessAction before a cycle screen opens, and
        /// read again when that screen reports back. It also picks the fenu in InsertCycleInput:
        /// MENU_INSERT gives the CycleInputOk set, every other value gives CycleEditInputOk.
        /// </summary>
        private EInsertSet m_nInsertMode;           // Mark the condition of Cycle Menu

        /// <summary>
        /// Kept current by Cnc_OnCncStatusChanged. OnResetHappen compares it against Break to
        /// decide whether a reset moves every pane back to the first row.
        /// </summary>
        private Cnc.ECncStatus m_CurStatus;
        private EScreenCondition m_ScreenCondition;
        /// <summary>
        /// Read once in the constructor and used as the upper bound of every 1-based pane loop.
        /// GetFilePath also uses it to pick the page layout. The pane array has slots 1 to
        /// m_nMAXGROUPCOORDNUM, so this count is expected to stay within that range.
        /// </summary>
        private int m_nGroupCoordNum;

        /// <summary>
        /// The pane that receives every edit, search, block and cycle command. Most commands return
        /// early when it is null. FocusToOCText sets it to null only when every pane is marked
        /// never shown.
        /// </summary>
        private OCText m_octCurrentFocus;

        /// <summary>
        /// Start and end of a block selection, stored as zero-based line numbers taken from
        /// OCText.LineNo. Whenever the end falls before the start, the two are swapped, so the
        /// start is kept less than or equal to the end.
        /// </summary>
        private int m_nBlockStartPos;
        private int m_nBlockEndPos;
        /// <summary>
        /// Holds 0 for no block, 1 after DoBlockStart (the 100 ms tick keeps extending the
        /// selection to the caret line), and 2 after DoBlockEnd fixes the range. In state 2, any
        /// selection change in a pane drops the value back to 0.
        /// </summary>
        private int m_nInBlockEdit;                 // To check if it is editing in block edit mode
        private int m_nPasteMode;                   // 0: No Use, 1: Cut and Paste, 2: Copy And Paste
        /// <summary>
        /// The caret line seen by the previous 100 ms tick. The selection is only recomputed when
        /// the caret has moved to a different line since then.
        /// </summary>
        private int m_nPreLineNo;

        private string m_szFilePath;
        private string m_szClipText;

        private string m_szFind;
        private string m_szReplace;

        private PanelRectangle m_rect_single_OCT;  //左下真個空白, Single OCText的範圍
        /// <summary>
        /// One entry per axes group, indexed 1 to m_nGroupCoordNum. Because OCTextInfo is a struct,
        /// the code writes its fields in place through the array index; copying an entry to a local
        /// variable and changing that copy would leave the array unchanged.
        /// </summary>
        private OCTextInfo[] m_OCTInfoNoArray = new OCTextInfo[m_nMAXGROUPCOORDNUM + 1];  // 第一格不存東西

        /// <summary>
        /// Shown only while teach mode is on. Its window handle is the target of the R register 604
        /// polling registration.
        /// </summary>
        private OCBrowser m_ocbTeachCoord;
        /// <summary>
        /// Loads the layout page that holds the pane panels and the name, line and column labels.
        /// The labels are driven through ComponentProperty keys built from the pane number.
        /// </summary>
        private OCBrowser m_ocbProgram;
        private TeachFunc m_TeachUtil;

        private Scr_MMIReplace m_ReplaceBox;
        private Timer m_tmr_50ms;
        private Timer m_tmr_100ms;

        private DateTime m_LastWriteTime;

        // CanCycle related variables
        private Scr_CycleMenu m_scrMenu;
        private Scr_CycleInput m_scrCycleInput;

        private RecordFileMgr m_RecordFileMgr;

        // isValidMultiFile represnets Platform support MultiProgram these API
        // isValidFile represnets the file is made by current setting.
        private bool m_isValidMultiFile = false;
        /// <summary>
        /// Both flags are recomputed by CheckAxesGpNum on every On_Show. The multi flag is true
        /// only when axes groups are enabled and the file fits the group count. It selects the
        /// MultiProgram fenus, the split layout and the section-by-section save and reload.
        /// </summary>
        private bool m_isValidFile = false;

        /// <summary>
        /// Sizes the pane array to 5 slots and caps the pane number accepted by SetSingleOCTextFull
        /// and RelayoutText.
        /// </summary>
        private const int m_nMAXGROUPCOORDNUM = 4;

        /// <summary>
        /// True while all panes are shown side by side. ChangeProgramScreen toggles it,
        /// RelayoutText sets it from R register 21, and CheckAxesGpNum resets it to false.
        /// </summary>
        private bool m_bSeperated = false;

        /// <summary>
        /// The last polled values of R register 21, C bit 89 and R register 604. The timers act
        /// only when a freshly polled value differs from the stored one.
        /// </summary>
        private int m_nPreR21;
        private byte m_nPre_C89;
        private int m_nPreR604;
        /// <summary>
        /// Set by AssignMainProgToEditFile when copying the running program name throws.
        /// ShowMenuProgram then reports the stored message, but only if program 1 checks as a
        /// normal file.
        /// </summary>
        private bool m_bFileLoadErr = false;
        private string m_szLoadErr = "";
        /// <summary>
        /// Set while the teach panel is active. On_Show, DoInputOk and ExitCycleEdit use it to
        /// bring back the teach panel or the teach fenu.
        /// </summary>
        private bool m_bInTeach = false;

        /// <summary>
        /// Caps how many Keyword nodes, and how long each keyword item, SetKeywordErrModifyColor
        /// will load.
        /// </summary>
        private const int MAXKEYWORDCOUNT = 10;
        private const int MAXKEYWORDITEMLENGTH = 5;

        private Frm_MMIMessageBox.InputButton m_buttons = Frm_MMIMessageBox.InputButton.YesNo;
        private ScreenBase m_scrActive;     // Mark the ActiveScreen
        /// <summary>
        /// Full path of the draft file written by the last successful save. It is removed before
        /// the next draft is moved into place, so at most one renamed draft from this screen exists
        /// at a time.
        /// </summary>
        private string m_szLastSaveDraftName = "";
        /// <summary>
        /// Counts 100 ms ticks between draft saves. It starts at 1 and is reset to 1 whenever it
        /// reaches 300.
        /// </summary>
        private int m_nSaveDraftTick = 1;

        #region Screen 解構函式
        public Scr_TxtEditor()
        {

            // The status and the group count must be read before CreateScreen and, later, On_Init.
            // InitialOCText, GetFilePath and every pane loop depend on m_nGroupCoordNum.
            m_CurStatus = Cnc.State.CncStatus;
            m_nGroupCoordNum = Machine.AxesGroup.CurrGpNum;

            m_OCTInfoNoArray = new OCTextInfo[m_nMAXGROUPCOORDNUM + 1];

            m_TeachUtil = new TeachFunc();

            m_RecordFileMgr = new RecordFileMgr();

            m_szLoadErr = "";

            m_buttons = Frm_MMIMessageBox.InputButton.YesNo;
            m_szLastSaveDraftName = "";
            m_nSaveDraftTick = 1;

            // CreateScreen builds the child screens and subscribes to the CNC events.
            // InitFenuActionDic then maps action names to handlers. The browsers and panes
            // themselves are only built later, in On_Init.
            CreateScreen();
            InitFenuActionDic();

            m_szClipText = "";
        }

        #endregion

        #region Child Screen Handle

        /// <summary>
        /// Event handler for cycle menu when it leaves with an action
        /// </summary>
        /// <param name="sender">The Browser call the event</param>
        /// <param name="szActionValue">The action making the menu quit</param>
        public void Scr_Menu_DoCycleSelected(object sender, string szActionValue)
        {
            // Without a focused pane there is nowhere to insert, so both SHOW and INSERT actions
            // are ignored.
            if (szActionValue == null || m_octCurrentFocus == null)
            {
                return;
            }

            // Upper-casing makes the prefix tests case-insensitive. For example, "Insert::G81"
            // becomes "INSERT::G81", giving the code "G81". The code is always the text after the
            // last "::".
            szActionValue = szActionValue.ToUpper();

            if (szActionValue.IndexOf("SHOW::") != -1)
            {
                string gCode = szActionValue.Substring(szActionValue.LastIndexOf("::") + 2);

                // SHOW opens the parameter input form for the chosen cycle. InsertCycleInput hides
                // the menu because it switches screens with hiding enabled.
                InsertCycleInput(gCode);
            }

            // cover = means replace current line, not  insert new line
            if (szActionValue.IndexOf("INSERT::") != -1)
            {
                string gCode = szActionValue.Substring(szActionValue.LastIndexOf("::") + 2);

                // The new line is prefixed with "\r" because InsertLine writes at the end of the
                // caret line; for "G81" this inserts "\rG81;". In MODIFY mode, ReplaceLine instead
                // overwrites the caret line, or the line pair for a paired G code, with "G81;".
                if (m_nInsertMode == EInsertSet.MENU_INSERT || m_nInsertMode == EInsertSet.FENUBAR_INSERT)
                    InsertLine("\r" + gCode + ";");
                else
                    ReplaceLine(gCode + ";");

                // Hides the menu and clears the active child before focusing, so keys and focus
                // return to the editor instead of the menu.
                m_scrMenu.setScreenHide();
                m_scrActive = null;

                FocusToOCText();

                if (!m_isValidMultiFile)
                    CustomApi.ChangeFenuDependOnType("Program", 0);
                else
                    CustomApi.ChangeFenuDependOnType("MultiProgram", 0);
            }
        }
       
        #endregion

        #region Public Event Handle

        protected internal override void SetChildFocus()
        {
            // While a child screen is active it gets focus; otherwise focus goes to a pane through
            // FocusToOCText.
            if (m_scrActive != null)
                m_scrActive.SetChildFocus();
            else
                FocusToOCText();
        }

        protected internal override void On_KeyDown(object sender, KeyEventArgs e)
        {
            // Keys go only to the active child screen while one is shown, so typing into the cycle
            // input or replace box never reaches the panes.
            if (m_scrActive != null)
            {
                m_scrActive.On_KeyDown(this, e);
                return;
            }

            if (m_octCurrentFocus == null)
                return;

            // isProgEditable both sets every pane's isEditable flag and may show a message box, so
            // it is called only for edit keys. Marking the key handled when editing is barred
            // stops it from changing the text.
            bool bIsEditKey = KeyBoard.isEditKey(e.KeyValue);

            //清掉isEditable, 則不要能隨便打才是
            if (bIsEditKey)
                if (!isProgEditable())
                    e.Handled = true;
        }

        protected internal override void ProcessAction(object sender, ActionEventArgs e)
        {
            // Only "SHOW::" actions are handled here. They come from a custom user call, so the
            // insert mode is FENUBAR_INSERT, which inserts a new line rather than replacing one.
            string szAction = e.Action.Trim().ToUpper();
            //Parse case: SHOW
            if (szAction.StartsWith("SHOW::"))
            {
                string gCode = szAction.Substring(szAction.LastIndexOf("::") + 2);
                m_nInsertMode = EInsertSet.FENUBAR_INSERT; // Insert Cycle from Custom User Call;
                InsertCycleInput(gCode);
            }
        }
        #endregion

        #region Functions

        #region Screen System
        protected override void On_Init()
        {
            m_ocbTeachCoord = new OCBrowser();
            m_ocbProgram = new OCBrowser();
            m_tmr_100ms = new Timer();
            m_tmr_50ms = new Timer();

            // The teach coordinate browser is created hidden and with refresh off.
            // ShowTeachInfoPanel later sizes it, loads its page and turns refresh on.
            AddBrowserControlIntoScreen(m_ocbTeachCoord);
            m_ocbTeachCoord.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbTeachCoord.BorderStyle = BorderStyle.Fixed3D;
            m_ocbTeachCoord.BackColor = Color.Black;
            m_ocbTeachCoord.RefreshEnabled = false;
            m_ocbTeachCoord.Visible = false;

            AddBrowserControlIntoScreen(m_ocbProgram);
            m_ocbProgram.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbProgram.BorderStyle = BorderStyle.Fixed3D;
            m_ocbProgram.BackColor = Color.Black;
            m_ocbProgram.RefreshEnabled = true;
            m_ocbProgram.Visible = true;
            m_ocbProgram.Location = ReLayout.Point(0, 0);
            m_ocbProgram.Size = ReLayout.Size(800, 470);

            // Registers R register 604 polling against the teach browser handle, so the browser
            // must be created before this call.
            RegisterPollingDevice();

            // The 100 ms timer stays off until On_Show and is stopped again in On_Hide, so drafts,
            // relayout and teach polling run only while the screen is shown. The 50 ms button
            // timer starts running here.
            m_tmr_100ms.Enabled = false; //From the ending line to be one line
            m_tmr_100ms.Interval = 100;
            m_tmr_100ms.Tick += new EventHandler(tmr_100ms_Tick);

            m_tmr_50ms.Enabled = true;
            m_tmr_50ms.Interval = 50;
            m_tmr_50ms.Tick += new EventHandler(tmr_50ms_Tick);

            // m_szFilePath must be set before InitialOCText, because Set_OCTRect reads the panel
            // rectangles from this same page.
            m_szFilePath = GetFilePath();
            m_ocbProgram.LoadPage(Paths.Res.RePath(m_szFilePath), true);

            InitialOCText();
            // Recovery runs after the panes exist. It overwrites the program file on disk from a
            // valid draft; it does not put text into the panes.
            RecoverFromDraft();
        }

        #region Draft
        private void SaveNcfileDraft()
        {
            // Called on every 100 ms tick, so a draft is attempted every 299 ticks: the counter
            // goes from 1 up to 300, then is reset to 1.
            m_nSaveDraftTick++;

            if (m_nSaveDraftTick >= 300)//30 sec
            {
                m_nSaveDraftTick = 1;
                string szFileName = "";
                string szNewName = "";
                bool bHugeFile = false;

                // A draft is written only when every pane reports Modified. One unmodified pane
                // ends the attempt until the next 300-tick cycle.
                for (int i = 1; i <= m_nGroupCoordNum; i++)
                {
                    if (!m_OCTInfoNoArray[i].OCT_ProgEditor.Modified)
                        return;
                }

                if (!Directory.Exists(Paths.Dir.UserTmpDraft))
                    Dir.CheckAndReCreate(Paths.Dir.UserTmpDraft);

                for (int i = 1; i <= m_nGroupCoordNum; i++)
                {
                    // SaveDraft fills szFileName with "<draft dir>\<program>_DF_CRC" and sets
                    // bHugeFile from the program file on disk. Both values are reused after the
                    // loop.
                    bool b1 = SaveDraft(m_OCTInfoNoArray[i].OCT_ProgEditor, ref szFileName, ref bHugeFile);

                    if (!b1)
                        return;

                    // Each pane is saved to the same "_DF_CRC" path, so later panes overwrite
                    // earlier ones.
                }

                string sz1 = "";
                // The checksum of the written draft replaces the "CRC" placeholder in the name.
                // For a program O1000 with checksum c, the file becomes "O1000_DF_c", plus ".HMF"
                // for a huge file. RecoverFromDraft later checks the file against this name.
                bool b2 = File.GetCRC(szFileName, ref sz1);

                if (!b2)
                    return;

                szNewName = szFileName.Replace("CRC", sz1);
                if (bHugeFile)
                    szNewName += ".HMF";
                // Removing the previous draft before moving the new one keeps a single checksummed
                // draft per editing session.
                File.CheckAndRemove(m_szLastSaveDraftName);
                File.CheckAndMove(szFileName, szNewName);
                m_szLastSaveDraftName = szNewName;
            }
        }

        private void RecoverFromDraft()
        {
            // Without a draft directory there is nothing to recover and no directory to remove.
            if (!Directory.Exists(Paths.Dir.UserTmpDraft))
                return;

            string sz1 = "";
            string[] szFile = Directory.GetFiles(Paths.Dir.UserTmpDraft, "*");
            foreach (string each_file in szFile)
            {
                // Drafts are found by their "<program>_DF" part in the full path, so only drafts
                // of the program now set for editing are considered.
                if (each_file.IndexOf(Cnc.EditProgramName + "_DF") > 0)
                {
                    // A draft whose content does not match the checksum in its name is skipped and
                    // then deleted together with the directory.
                    bool b1 = File.CheckCRC(each_file);

                    if (b1)
                    {
                        // A draft marked ".HMF" replaces the ".HMF" form of the program, any other
                        // draft replaces the plain program file. The copy happens only when that
                        // target file already exists.
                        if (each_file.IndexOf(".HMF") > 0)
                            sz1 = Paths.CncDir.CurEditNC + "\\" + Cnc.EditProgramName + ".HMF";
                        else
                            sz1 = Paths.CncDir.CurEditNC + "\\" + Cnc.EditProgramName;


                        bool b2 = File.Exist(sz1);

                        if (b2)
                        {
                            File.CheckAndRemove(sz1);
                            File.CopyFile(each_file, sz1, false, true);
                        }
                    }
                }
            }

            // The draft directory is always removed after the scan, whether or not anything was
            // recovered.
            DeleteNcfileDraft();
        }

        private void DeleteNcfileDraft()
        {
            // Called from On_Hide and RecoverFromDraft. DoSaveFile removes the same directory
            // after a save.
            Dir.CheckAndRemove(Paths.Dir.UserTmpDraft);
        }

        private bool SaveDraft(OCText octext,
                               ref string szFullName,
                               ref bool bHugeFile)
        {
            // Huge-file detection looks at the saved program on disk, not at the pane's text.
            bHugeFile = NcFile.isHugeFile(Paths.CncDir.CurEditNC + "\\" + Cnc.EditProgramName);

            //Copy current file to "{USER}/Smart/CNC/Tmp/Draft/NCFilename_DF"
            szFullName = Paths.Dir.UserTmpDraft + "\\" + Cnc.EditProgramName + "_DF_CRC";

            if (Cnc.EditProgramName.Length < 0)
            {
                return false;
            }

            // Each call writes the pane's whole text to the same draft path. The caller computes
            // the checksum of whatever this path holds after the last pane.
            octext.SaveFileTo(szFullName);

            return true;
        }
        #endregion

        protected override void On_Show()
        {
            // Validity and multi-group mode are re-evaluated each time the screen is shown,
            // because the program chosen for editing may have changed while it was hidden.
            CheckAxesGpNum(Paths.CncDir.CurEditNC + "\\" + Cnc.EditProgramName);

            PutMainTitle("STR::Fenu::Main::MenuProgram");
            RegisterPollingDevice();
            // Starts the 100 ms tick, which drives draft saving, relayout and teach polling only
            // while this screen is shown.
            m_tmr_100ms.Enabled = true;

            base.On_Show();
            // Teach mode outlives a hide and show, so the teach panel is rebuilt whenever the
            // screen comes back.
            if (m_bInTeach)
            {
                ShowTeachInfoPanel();
            }
        }
        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            // Any floating child is hidden first, so a later show starts with no active child
            // screen.
            if (m_scrActive != null)
            {
                m_scrActive.setScreenHide();
                m_scrActive = null;
            }

            m_ocbTeachCoord.UnRegisterPageUpdateInfo();

            m_tmr_100ms.Enabled = false;
            m_ocbTeachCoord.RefreshEnabled = false;

            base.On_Hide(null, null);

            // The draft is deleted before SaveFileResult. If the user declines to save,
            // SaveFileResult reloads the panes from disk and no draft of the discarded changes
            // remains.
            DeleteNcfileDraft();
            SaveFileResult();
        }
        protected override void OnResize(EventArgs e)
        {
            try
            {
                Rectangle ClientRect = GetClientRect();
                // Before the cycle menu is positioned, its rectangle comes from the canned-cycle
                // settings when a width or height is set there. X and Y are offsets from the
                // client origin. Otherwise it is placed as a 300 by 360 box at the right edge, 40
                // below the top.
                if (m_scrMenu != null)
                {
                    if (Init.m_CanCycle.m_MenuW.Length != 0 || Init.m_CanCycle.m_MenuH.Length != 0)
                    {
                        Rectangle temp = new Rectangle(ClientRect.X + Num.FastIntParse(Init.m_CanCycle.m_MenuX),
                                                       ClientRect.Y + Num.FastIntParse(Init.m_CanCycle.m_MenuY),
                                                       Num.FastIntParse(Init.m_CanCycle.m_MenuW),
                                                       Num.FastIntParse(Init.m_CanCycle.m_MenuH));
                        m_scrMenu.RectangleToClient(temp);
                    }
                    else
                    {
                        Rectangle temp = new Rectangle(ClientRect.Width - 300, ClientRect.Y + 40, 300, 360);
                        m_scrMenu.RectangleToClient(temp);
                    }
                }

                // Any exception here, including a parse failure of the configured menu numbers, is
                // swallowed, so a bad value never interrupts a resize.
                base.OnResize(e);
            }
            catch { }
        }
        #endregion

        protected override void RegisterPollingDevice()
        {
            // In TCP mode no device buffer is registered; the 100 ms tick still reads R register
            // 604 through Polling.
            if (OcApiTCP.IsTCPMode())
            {
                return;
            }

            List<CncDeviceObject> rList = new List<CncDeviceObject>();
            rList.Add(new CncDeviceObject(EDevice_Type.PLC_R, 604));
            Calleno.OpenCNC.Cnc.RegisterDeviceBuffer(m_ocbTeachCoord.Handle, rList);
            m_ocbTeachCoord.RegisterPageUpdateInfo();
        }

        protected override void UnRegisterPollingDevice()
        {
            if (OcApiTCP.IsTCPMode())
            {
                return;
            }
            Calleno.OpenCNC.Cnc.UnRegisterDeviceBuffer(m_ocbTeachCoord.Handle);
        }

        #region Reset And Initialize
        /// <summary>
        /// 如果整個螢幕沒有畫面還是有reset的訊息, XD
        /// Event handler for cnc reset.
        /// </summary>
        private void OnResetHappen()
        {
            // A reset can arrive before On_Init has built the panes, so nothing is done while any
            // pane is missing.
            for (int i = 1; i <= m_nGroupCoordNum; i++)
            {
                if (m_OCTInfoNoArray[i].OCT_ProgEditor == null)
                    return;
            }

            // Only when the last known status is at or below Break are all panes moved back to row
            // 1, column 0.
            if (m_CurStatus <= Cnc.ECncStatus.Break)
            {
                for (int i = 1; i <= m_nGroupCoordNum; i++)
                {
                    m_OCTInfoNoArray[i].OCT_ProgEditor.SetRowColumn(1, 0);
                }
            }

        }

        /// <summary>
        ///  for settings in resource manager
        /// </summary>
        private void InitialOCText()
        {
            //實作各個產生是需要的
            for (int i = 1; i <= m_nGroupCoordNum; i++)
            {
                // Pane names end in the group number, for example "ScrProgramEditor_Txt3".
                // Init_OCTProgEditorObj looks the component up by this name and reads the group
                // back from its last character.
                m_OCTInfoNoArray[i].szOCT_Name = "ScrProgramEditor_Txt" + i;
                m_OCTInfoNoArray[i].bNeverShown = false;

                // Each pane's split-view rectangle comes from the page panel "Pan_Text<i>". The
                // single full-size rectangle comes from "Pan_SingleText".
                m_OCTInfoNoArray[i].rectSeprate_OCT = Set_OCTRect(m_OCTInfoNoArray[i].rectSeprate_OCT, "Pan_Text" + i);
                m_OCTInfoNoArray[i].OCT_ProgEditor = Init_OCTProgEditorObj(m_OCTInfoNoArray[i].szOCT_Name, m_OCTInfoNoArray[i].OCT_ProgEditor);
            }

            m_rect_single_OCT = Set_OCTRect(m_rect_single_OCT, "Pan_SingleText");

            // Colors and keywords are applied only after every pane exists, since they are set on
            // each pane in turn.
            SetKeywordErrModifyColor();

            for (int i = 1; i <= m_nGroupCoordNum; i++)
                BugCode.MMI3149.m_OCT_TxtEditors[i - 1] = m_OCTInfoNoArray[i].OCT_ProgEditor;

        }

        private void SetKeywordErrModifyColor()
        {
            // A missing KeywordSetting.xml leaves every pane with its default colors and no
            // keywords.
            string sXMLFileName = Paths.Res.RePath("\\Common\\KeywordSetting.xml");

            // Just ignore this setting
            if (!System.IO.File.Exists(sXMLFileName))
                return;

            XmlDocument Doc = new XmlDocument();
            Doc.Load(sXMLFileName);

            XmlElement root = Doc.DocumentElement;
            XmlNode node;
            //打錯誤代碼的模式
            if (MMIConfig.isGrammarCheckEnable())
            {
                // The error color is read from Error/ForeColor and the modified-line color from
                // Modify/BackColor. Each is applied only when its feature is enabled in the
                // configuration and its node exists.
                node = root.SelectSingleNode("Error/ForeColor");
                if (node != null)
                {
                    for (int i = 1; i <= m_nGroupCoordNum; i++)
                        m_OCTInfoNoArray[i].OCT_ProgEditor.ErrCodeColor = Format.StringToColor(node.InnerText);
                }
            }

            //開啟程式顯示已更改過的行
            if (MMIConfig.isModifyColorEnable())
            {
                node = root.SelectSingleNode("Modify/BackColor");
                if (node != null)
                {
                    for (int i = 1; i <= m_nGroupCoordNum; i++)
                        m_OCTInfoNoArray[i].OCT_ProgEditor.ModifyColor = Format.StringToColor(node.InnerText);
                }
            }

            // When keywords are disabled, the function stops after the colors, so no Keyword nodes
            // are read.
            if (!MMIConfig.isKeywordEnable())
                return;	//不使用特殊字 Return

            XmlNodeList keylist = root.SelectNodes("Keyword");
            int nKeywordCount = keylist.Count;

            // Only the first 10 Keyword nodes are used; any beyond that are ignored.
            if (nKeywordCount > MAXKEYWORDCOUNT)
                nKeywordCount = MAXKEYWORDCOUNT;

            //把要顯示的字加入List中
            for (int i = 0; i < nKeywordCount; i++)
            {
                bool isPrefix = false;

                node = keylist[i].SelectSingleNode("ForeColor");
                // A Keyword node without ForeColor is skipped entirely. isPrefix is true only when
                // its text equals "true", compared case-insensitively.
                if (node != null)
                {
                    Color fColor = Format.StringToColor(node.InnerText);

                    node = keylist[i].SelectSingleNode("isPrefix");
                    if (node != null)
                        if (String.Compare(node.InnerText, "true", true) == 0)//Node中Prefix的設定
                            isPrefix = true;

                    XmlNodeList keyitemlist = keylist[i].SelectNodes("ID/Item");

                    for (int j = 0; j < keyitemlist.Count; j++)
                    {
                        string sz1 = keyitemlist[j].InnerText;//關鍵字本身

                        // check item length
                        if (sz1.Length > MAXKEYWORDITEMLENGTH)
                            continue;

                        for (int k = 1; k <= m_nGroupCoordNum; k++)
                            m_OCTInfoNoArray[k].OCT_ProgEditor.AddKeyword(keyitemlist[j].InnerText, isPrefix, fColor);
                    }
                }
            }

        }

        /// <summary>
        ///  add new var of current focus
        /// </summary>
        private void CreateScreen()
        {
            m_ReplaceBox = new Scr_MMIReplace();

            // Cycle Generator
            m_scrMenu = new Scr_CycleMenu();
            m_scrCycleInput = new Scr_CycleInput();

            // The screen starts in SeperateScreen condition. ChangeProgramScreen switches it, and
            // SetReplaceBoxPosition reads it.
            m_ScreenCondition = EScreenCondition.SeperateScreen;

            m_ReplaceBox.Visible = false;
            m_ReplaceBox.SetLayout(ResMap.Lookup("MMI::Program::ReplaceSearch"),//"搜尋字串"
                                   ResMap.Lookup("MMI::Program::ReplaceStr"),//"替代字串"
                                   ResMap.Lookup("MMI::Program::Title"),
                                   "",
                                   "");

            // Cycle Generator
            m_scrMenu.Location = ReLayout.Point(200, 50);
            m_scrMenu.Size = ReLayout.Size(400, 300);
            // The cycle menu reports its result through Scr_Menu_DoCycleSelected. The cycle input
            // form reports through DoInputOk, and forwards hints and browser actions to this
            // screen.
            m_scrMenu.DoCycleSelected += new Scr_CycleMenu.DoCycleSelectEventHandler(Scr_Menu_DoCycleSelected);
            m_scrMenu.Visible = false;

            m_scrCycleInput.Location = ReLayout.Point(30, 20);
            m_scrCycleInput.Size = ReLayout.Size(740, 420);
            m_scrCycleInput.DoInputOk += new Scr_CycleInput.DoInputOkEventHandler(Scr_CycleInput_DoInputOk);
            m_scrCycleInput.DoPutHint += new ScreenBase.DoPutHintEventHandler(PutHint);
            m_scrCycleInput.DoBrowserAction += new DoBrowserActionEventHandler(RaiseBrowserAction);
            m_scrCycleInput.Visible = false;

            ClientSize = ReLayout.Size(794, 415);

            // SET DEVICE UPDATE EVENT HANDLER //
            Sys.CncEvent.CncResetHappen += new EventHandler(Cnc_OnResetHappen);
            Sys.CncEvent.CncSvoPowerOff += new EventHandler(Cnc_SvoPowerOff);
            Sys.CncEvent.CncStatusChanged += new EventHandler(Cnc_OnCncStatusChanged);

            // SET CYCLEINPUT FORM LAYOUT //
            Controls.Add(m_ReplaceBox);
            Controls.Add(m_scrMenu);
            Controls.Add(m_scrCycleInput);

            Text = "ScrTxtEdit";
            ScreenName = "TxtEditor";

            m_bSeperated = false;

            m_szHelpFile = ScreenName;
        }
        #endregion

        #region Single/Seperate OCText Panel

        private void SetSingleOCTextFull(int nOCTexNo)
        {
            // Only pane numbers 1 to 4 are acted on; any other value leaves the layout unchanged.
            if (nOCTexNo > m_nMAXGROUPCOORDNUM || nOCTexNo <= 0)
                return;

            for (int i = 1; i <= m_nGroupCoordNum; i++)
            {
                if (nOCTexNo == i)
                {
                    // The chosen pane is shown only if it was found as a registered component. Its
                    // label and the pane itself take the single full-size rectangle. Every other
                    // pane and its label are hidden.
                    m_OCTInfoNoArray[i].OCT_ProgEditor.Visible = !m_OCTInfoNoArray[i].bNeverShown;

                    m_ocbProgram.ComponentProperty["lbl_Text" + i + ".Visible"] = "true";
                    m_ocbProgram.ComponentProperty["lbl_Text" + i + ".Left"] = m_rect_single_OCT.Left.ToString();
                    m_ocbProgram.ComponentProperty["lbl_Text" + i + ".Width"] = m_rect_single_OCT.Width.ToString();

                    m_OCTInfoNoArray[i].OCT_ProgEditor.Size = ReLayout.Size(m_rect_single_OCT.Width, m_rect_single_OCT.Height);
                    m_OCTInfoNoArray[i].OCT_ProgEditor.Location = ReLayout.Point(m_rect_single_OCT.Left, m_rect_single_OCT.Top);
                }
                else
                {
                    m_OCTInfoNoArray[i].OCT_ProgEditor.Visible = false;
                    m_ocbProgram.ComponentProperty["lbl_Text" + i + ".Visible"] = "false";
                }
            }
        }

        private void SetSplitOCText()
        {
            for (int i = 1; i <= m_nGroupCoordNum; i++)
            {
                // In split view each pane and its label go back to the rectangle read from its own
                // "Pan_Text<i>" panel.
                m_OCTInfoNoArray[i].OCT_ProgEditor.Visible = !m_OCTInfoNoArray[i].bNeverShown;
                m_ocbProgram.ComponentProperty["lbl_Text" + i + ".Visible"] = "true";

                m_OCTInfoNoArray[i].OCT_ProgEditor.Size = ReLayout.Size(m_OCTInfoNoArray[i].rectSeprate_OCT.Width, m_OCTInfoNoArray[i].rectSeprate_OCT.Height);
                m_OCTInfoNoArray[i].OCT_ProgEditor.Location = ReLayout.Point(m_OCTInfoNoArray[i].rectSeprate_OCT.Left,
                                                                             m_OCTInfoNoArray[i].rectSeprate_OCT.Top);

                m_ocbProgram.ComponentProperty["lbl_Text" + i + ".Left"] = m_OCTInfoNoArray[i].rectSeprate_OCT.Left.ToString();
                m_ocbProgram.ComponentProperty["lbl_Text" + i + ".Width"] = m_OCTInfoNoArray[i].rectSeprate_OCT.Width.ToString();
            }
        }

        private void RelayoutText(int nR21)
        {
            //先做必需要的轉換
            if (m_isValidMultiFile)
            {
                // Values above 2048 are first mapped by SetR21BitRule. For example, 2052 becomes
                // 2, which shows pane 2 full size. 0, or any value that stays outside 1 to 4,
                // gives the split view.
                if (nR21 > 2048)
                    nR21 = SetR21BitRule(nR21);

                if (nR21 >= 1 && nR21 <= m_nMAXGROUPCOORDNUM)
                {
                    m_bSeperated = false;
                    Sys.Fenubar.Button["ScreenController"].Caption = "STR::Fenu::MultiProgram::FullScreen";
                    SetSingleOCTextFull(nR21);
                }
                else
                {
                    m_bSeperated = true;
                    Sys.Fenubar.Button["ScreenController"].Caption = "STR::Fenu::MultiProgram::MultiScreen";
                    SetSplitOCText();
                }
            }
            else
                SetSingleOCTextFull(1);
        }

        #endregion

        #region Device Update

        private void Cnc_OnCncStatusChanged(object sender, EventArgs e)
        {
            m_CurStatus = Cnc.State.CncStatus;
        }

        private void Cnc_OnResetHappen(object sender, EventArgs e)
        {
            if (m_tmr_100ms == null)
                return;

            // Caret reset happens only while the screen is shown (its tick is enabled) and the
            // machine is not busy. The save below runs in every case.
            if (m_tmr_100ms.Enabled && Machine.Status.isNotBusy)
                OnResetHappen();

            DoSaveFile(null, null);

        }

        private void Cnc_SvoPowerOff(object sender, EventArgs e)
        {
            DoSaveFile(null, null);

        }


        //FileFormat是否與目前設定相同, 若不相同, 只能看不能改.
        private void CheckAxesGpNum(string filename)
        {
            // A program file that does not exist leaves all flags as they were.
            if (!System.IO.File.Exists(filename))
                return;

            m_bSeperated = false;

            // A file that does not fit the current axes-group count can still be viewed. Its panes
            // are not bound to groups, and the multi-group save and layout are not used.
            m_isValidFile = NcFile.isFitAxesGpNumber(filename);

            if (!m_isValidFile)
                ShowMessageBox.Show(ResMap.Lookup("MMI::InvalidFile"));

            m_isValidMultiFile = Machine.isEnableAxesGroup && m_isValidFile;

            if (m_isValidMultiFile)
            {
                for (int i = 1; i <= m_nGroupCoordNum; i++)
                {
                    // Each registered pane component is told its group number, or -1 when the file
                    // is not handled per group. This needs every pane name to be registered; a
                    // pane that was created because no component was found would have no Info
                    // here.
                    TextWnd.Info Info = (TextWnd.Info)ExtCompManager.FindCompInfo(m_OCTInfoNoArray[i].szOCT_Name);
                    Info.nAxesGp = i;
                }
            }
            else
            {
                for (int i = 1; i <= m_nGroupCoordNum; i++)
                {
                    TextWnd.Info Info = (TextWnd.Info)ExtCompManager.FindCompInfo(m_OCTInfoNoArray[i].szOCT_Name);
                    Info.nAxesGp = -1;
                }
            }
        }

        /// <summary>
        ///  adapted to new OCText group activity
        ///  add for cyclecommand XD @100ms
        /// </summary>
        private void tmr_100ms_Tick(object sender, EventArgs e)
        {
            // Runs first on every tick, so the draft counter advances even when no pane is
            // focused.
            SaveNcfileDraft();

            if (m_isValidMultiFile)
                ChangeSeperatedStateByR21();


            UpdateProgramTitle();

            if (m_octCurrentFocus == null)
                return;

            if (m_nInBlockEdit == 1 && m_octCurrentFocus.LineNo != m_nPreLineNo)
            {
                m_nBlockEndPos = m_octCurrentFocus.LineNo;

                if (m_nBlockEndPos < m_nBlockStartPos)
                {
                    int nExchange;
                    nExchange = m_nBlockStartPos;
                    m_nBlockStartPos = m_nBlockEndPos;
                    m_nBlockEndPos = nExchange;
                }

                m_octCurrentFocus.SelectionStart = m_nBlockStartPos * 256;//Fixed Bug Code			
                m_octCurrentFocus.SelectionLength = (m_nBlockEndPos - m_nBlockStartPos) * 256;
            }

            m_nPreLineNo = m_octCurrentFocus.LineNo;

            int nValue;

            // R register 604 is read on every tick, but a teach action runs only when the value
            // changes and editing is allowed. The new value is stored either way, so an unchanged
            // value is never acted on twice.
            nValue = Cnc.PLC.RRegister.Polling(604);

            if (m_nPreR604 != nValue)
            {
                m_nPreR604 = nValue;

                // Must be State != Running to TEACH coordinate.
                if (isProgEditable())
                    m_TeachUtil.GetTeachAction(m_nPreR604);
            }

            // Publishes the 1-based number of the focused pane for other screens.
            for (int i = 1; i <= m_nGroupCoordNum; i++)
            {
                if (m_octCurrentFocus == m_OCTInfoNoArray[i].OCT_ProgEditor)
                    ScreenVar.ScrTxEditorFocus = i;
            }
        }

        /// <summary>
        ///  for disable button 
        ///  add new OpMode for multiprogram focus mode
        /// </summary>
        private void tmr_50ms_Tick(object sender, EventArgs e)
        {
            // Acts only when C bit 89 changes. 255 disables the editing buttons and any other
            // value enables them. The stored value starts at 0, so the first tick changes nothing
            // while the bit reads 0.
            byte nC89 = Cnc.PLC.CBit.Polling(89);

            try
            {
                if (m_nPre_C89 != nC89)
                {
                    if (nC89 == 255)
                        DisableFunctionButton();
                    else
                        EnabledFunctionButton();
                }
            }
            catch (Exception ex)
            {
                ShowMessageBox.Show("Error: ScrTxtEditor => tmr_50ms_Tick " + ex.Message);
            }

            m_nPre_C89 = nC89;
        }

        private void OCT_ProgEditor_OnSelChanged(object sender, EventArgs e)
        {
            // Moving the selection after DoBlockEnd abandons the fixed block, so the buttons that
            // act on it are disabled again.
            if (m_nInBlockEdit == 2)
            {
                m_nInBlockEdit = 0;
                SetFenuButton("BlockCut", EBtn.Disable);
                SetFenuButton("BlockCopy", EBtn.Disable);
                SetFenuButton("BlockDelete", EBtn.Disable);
            }
        }

        private void OCT_ProgEditor_TextChanged(object sender, EventArgs e)
        {
            // Re-evaluates editability on every text change, which also refreshes every pane's
            // isEditable flag and can show the refusal message.
            isProgEditable();
        }

        #endregion

        #region Cyclecommand
        private void InsertCycleInput(string GCodeValue)
        {
            // The "2" fenu variants are used when the file is edited per axes group.
            if (m_nInsertMode == EInsertSet.MENU_INSERT)
            {
                if (!m_isValidMultiFile)
                    RaiseChangeFenu("CycleInputOk");
                else
                    RaiseChangeFenu("CycleInputOk2");
            }
            else
            {
                if (!m_isValidMultiFile)
                    RaiseChangeFenu("CycleEditInputOk");
                else
                    RaiseChangeFenu("CycleEditInputOk2");
            }

            // The current child, normally the cycle menu, is hidden before the input form is
            // shown. The form then starts empty for this G code.
            SwitchScreen(m_scrCycleInput, true);
            m_scrCycleInput.ShowCycleInput(GCodeValue, "");
        }

        private void EditCycle()
        {
            string szInstuction;
            string szGcode = "";
            char[] szarrGcode;

            int nGCodeIdx = 0;
            int nMCodeIdx = 0;

            if (m_octCurrentFocus == null)
                return;

            // Works on the caret line only. An empty line just restores the program fenu.
            szInstuction = m_octCurrentFocus.LineText[m_octCurrentFocus.LineNo].Trim();

            if (szInstuction.Length == 0 || szInstuction == null)
            {
                if (!m_isValidMultiFile)
                    CustomApi.ChangeFenuDependOnType("Program", 0);
                else
                    CustomApi.ChangeFenuDependOnType("MultiProgram", 0);

                return;
            }

            // A G takes precedence over an M wherever each appears in the line. The letter found
            // is kept, and digits, '-' and '.' after it are appended until another character
            // appears. For "N10 G81 X1.;" the code becomes "G81". A line with neither letter keeps
            // an empty prefix, and only digits from its second character onward are collected.
            nGCodeIdx = szInstuction.IndexOf("G");
            nMCodeIdx = szInstuction.IndexOf("M");

            if (nGCodeIdx >= 0)
            {
                szGcode = szInstuction.Substring(nGCodeIdx, 1);
                szInstuction = szInstuction.Substring(nGCodeIdx);
            }
            else if (nMCodeIdx >= 0)
            {
                szGcode = szInstuction.Substring(nMCodeIdx, 1);
                szInstuction = szInstuction.Substring(nMCodeIdx);
            }

            szarrGcode = szInstuction.ToCharArray();

            for (int i = 1; i < szInstuction.Length; i++)
            {
                if ((szarrGcode[i] > '9' || szarrGcode[i] < '0') && szarrGcode[i] != '-' && szarrGcode[i] != '.')
                    break;

                szGcode += szarrGcode[i].ToString();
            }

            // An unknown code has an empty CycleCodeValue and ends with a message; the fenu is
            // left unchanged.
            CanCycleUtil.CycleInfo Info = Init.m_CanCycle.GetCycleInfo(szGcode);


            if (Info.CycleCodeValue.Length == 0)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::CannedCycle::GCodeNotDefine"),
                    ResMap.Lookup("MMI::CannedCycle::InputTitle"));

                return;
            }

            // Type 1 cycles reopen the cycle menu at their own fenu without hiding the current
            // child. Type 2 cycles open the input form prefilled from the program, which needs
            // their definition file to exist.
            if (Info.CodeType == 1)
            {
                SwitchScreen(m_scrMenu, false);

                m_scrMenu.SetRootFenu(Info.FenuName);

                RaiseChangeFenu("FenuSpace");

            }

            if (Info.CodeType == 2)
            {
                if (!System.IO.File.Exists(Info.CycleFileName))
                {
                    ShowMessageBox.Show(Info.CycleFileName + ResMap.Lookup("MMI::CannedCycle::FileNotExist"),
                        ResMap.Lookup("MMI::CannedCycle::InputTitle"));

                    if (!m_isValidMultiFile)
                        CustomApi.ChangeFenuDependOnType("Program", 0);
                    else
                        CustomApi.ChangeFenuDependOnType("MultiProgram", 0);

                    return;
                }
                SwitchScreen(m_scrCycleInput, false);

                // For a paired cycle, the input form gets the two lines of the pair joined by
                // ConcatInstruction. Otherwise it gets the raw caret line.
                if (GetPairGcodeName(szGcode) != "")
                    szInstuction = ConcatInstruction(szGcode, m_octCurrentFocus.LineNo);
                else
                    szInstuction = m_octCurrentFocus.LineText[m_octCurrentFocus.LineNo];

                m_scrCycleInput.ShowCycleInput(Info.CycleCodeValue, szInstuction);

                if (!m_isValidMultiFile)
                    RaiseChangeFenu("CycleEditInputOk");
                else
                    RaiseChangeFenu("CycleEditInputOk2");
            }
        }


        private string GetPairGcodeName(string szText)
        {
            string[] PairGcodeNameList;

            // ControlType 2 or 3 uses the G71 to G76 list, any other type uses G73 to G78. The
            // first listed code found anywhere in the text wins, as a plain substring match.
            if (Machine.Param.ControlType == 2 || Machine.Param.ControlType == 3) //T
                PairGcodeNameList = new string[] { "G71", "G72", "G73", "G74", "G75", "G76" };
            else                                                                   //M
                PairGcodeNameList = new string[] { "G73", "G74", "G75", "G76", "G77", "G78" };

            for (int i = 0; i < PairGcodeNameList.Length; i++)
            {
                if (szText.IndexOf(PairGcodeNameList[i]) >= 0)
                    return PairGcodeNameList[i];
            }
            return "";
        }

        // for pair gcode
        private string ConcatInstruction(string szGcode, int nFocusNo)
        {
            string szText = m_octCurrentFocus.LineText[m_octCurrentFocus.LineNo];
            string szFirstLine = "";
            string szSecondLine = "";
            int nLineNo = 0;

            // The pair is looked for on the previous line first, then on the next one. When
            // neither holds the code, only the caret line is returned.
            nLineNo = GetPairGcodeLn(szGcode, nFocusNo);

            if (nLineNo == 0)
                return szText;
            else if (nLineNo == -1)
            {
                szFirstLine = m_octCurrentFocus.LineText[m_octCurrentFocus.LineNo - 1];
                szSecondLine = szText;
            }
            else if (nLineNo == 1)
            {
                szFirstLine = szText;
                szSecondLine = m_octCurrentFocus.LineText[m_octCurrentFocus.LineNo + 1];
            }
            // Only the first line of the pair has its address letters remapped. The two lines are
            // then joined with no separator.
            szFirstLine = MacroAddrConvert(szGcode, szFirstLine);

            return (szFirstLine + szSecondLine);
        }

        //get same gcode in first or second line
        private int GetPairGcodeLn(string szGcode, int nFocusNo)
        {
            int nGcodeIdx = 0;
            // Returns -1 when the previous line contains the code, 1 when only the next line does,
            // and 0 otherwise.
            string szLineOne = m_octCurrentFocus.LineText[m_octCurrentFocus.LineNo - 1];

            nGcodeIdx = szLineOne.IndexOf(szGcode);

            if (nGcodeIdx >= 0)
                return -1;//on the first line
            else
            {
                string szLineTwo = m_octCurrentFocus.LineText[m_octCurrentFocus.LineNo + 1];
                nGcodeIdx = szLineTwo.IndexOf(szGcode);
                if (nGcodeIdx >= 0)
                    return 1;//on the second line
            }

            return 0;
        }

        private string MacroAddrConvert(string szGcode, string szText)
        {
            // Renames address letters in the whole line with plain character replacement, so every
            // matching letter in the text is changed. For ControlType 2 or 3, "G71 U2. R0.5"
            // becomes "G71 D2. E0.5". The M-type table applies the same renaming to codes shifted
            // by two, for example G73 there matches G71 here.
            if (Machine.Param.ControlType == 2 || Machine.Param.ControlType == 3)//T type
            {
                switch (szGcode)
                {
                    case "G71":
                        {
                            szText = szText.Replace("U", "D");
                            szText = szText.Replace("R", "E");
                            break;
                        }

                    case "G72":
                        {
                            szText = szText.Replace("W", "D");
                            szText = szText.Replace("R", "E");
                            break;
                        }

                    case "G73":
                        {
                            szText = szText.Replace("U", "I");
                            szText = szText.Replace("W", "K");
                            szText = szText.Replace("R", "D");
                            break;
                        }

                    case "G74":
                    case "G75":
                        {
                            szText = szText.Replace("R", "E");
                            break;
                        }

                    case "G76":
                        {
                            // The P value is split into K, C and A first, so the later Q-to-D and
                            // R-to-B replacements do not touch the new letters.
                            szText = G78mraMapping(szText);
                            szText = szText.Replace("Q", "D");
                            szText = szText.Replace("R", "B");
                            break;
                        }
                }
            }
            else//M type
            {
                switch (szGcode)
                {
                    case "G73":
                        {
                            szText = szText.Replace("U", "D");
                            szText = szText.Replace("R", "E");
                            break;
                        }

                    case "G74":
                        {
                            szText = szText.Replace("W", "D");
                            szText = szText.Replace("R", "E");
                            break;
                        }

                    case "G75":
                        {
                            szText = szText.Replace("U", "I");
                            szText = szText.Replace("W", "K");
                            szText = szText.Replace("R", "D");
                            break;
                        }

                    case "G76":
                    case "G77":
                        {
                            szText = szText.Replace("R", "E");
                            break;
                        }

                    case "G78":
                        {
                            szText = G78mraMapping(szText);
                            szText = szText.Replace("Q", "D");
                            szText = szText.Replace("R", "B");
                            break;
                        }
                }
            }
            return szText;
        }

        /// <summary>
        ///  trim first, then we can check length directly
        /// </summary>
        private string G78mraMapping(string szText)
        {
            // Only the first P is used. Digits and spaces after it form the value, which ends at
            // the first other character.
            int nGcodeIdx = szText.IndexOf("P");
            int nComma = szText.Length;
            string szmra = "";
            string[] KCA = { "", "", "" };

            if (nGcodeIdx < 0)
                return szText;

            char[] arrayLine = szText.ToCharArray();

            for (int i = nGcodeIdx + 1; i < szText.Length; i++)
            {
                if ((arrayLine[i] >= '0' && arrayLine[i] <= '9') || arrayLine[i] == ' ')
                    szmra += arrayLine[i].ToString();
                else
                {
                    nComma = i;
                    break;
                }
            }

            if (szmra.Length == 0)
                return szText;
            szmra = szmra.Replace(" ", "");

            // A 6-digit value is split into three 2-digit fields. "G76 P020060 Q100 R0.1" becomes
            // "G76 K02C00A60Q100 R0.1": the trailing space is collected into the value and
            // dropped. Any other length inserts bare K, C and A letters.
            if (szmra.Length == 6)
            {
                KCA[0] = "K" + szmra.Substring(0, 2);
                KCA[1] = "C" + szmra.Substring(2, 2);
                KCA[2] = "A" + szmra.Substring(4, 2);
            }
            else
            {
                KCA[0] = "K";
                KCA[1] = "C";
                KCA[2] = "A";
            }

            szText = szText.Substring(0, nGcodeIdx + 1) + KCA[0] + KCA[1] + KCA[2] + szText.Substring(nComma);
            // Removes every remaining P in the line, including the one kept before the inserted
            // fields.
            return szText.Replace("P", "");
        }

        // for cycleinput ok
        private void Scr_CycleInput_DoInputOk(object sender, string szBlock)
        {
            // The block from the form is inserted as a new line, prefixed with "\r", for the two
            // insert modes, and replaces the caret line or pair when modifying.
            if (m_nInsertMode == EInsertSet.MENU_INSERT || m_nInsertMode == EInsertSet.FENUBAR_INSERT)
                InsertLine("\r" + szBlock);
            else
                ReplaceLine(szBlock);

            FocusToOCText();
        }

        /// <summary>
        ///  for changing scr_cycleinput to scr_txteditor
        /// </summary>
        private void PutHint(object sender, ScreenBase.HintEventArgs e)
        {
            RaisePutHint(null, e);

        }
        #endregion

        #region TextFunc

        private void GotoLine(int nLineNo)
        {
            if (m_octCurrentFocus == null)
                return;
            // Input line numbers are 1-based and LineNo is zero-based, so 1 selects the first
            // line. Values below 1 are raised to 1.
            if (nLineNo < 1)
                nLineNo = 1;

            // The pane is switched to ReadOnly while LineNo is moved, then back to Read.
            m_octCurrentFocus.OpMode = OCText.EOpMode.ReadOnly;
            m_octCurrentFocus.LineNo = nLineNo - 1;

            m_octCurrentFocus.OpMode = OCText.EOpMode.Read;
        }

        private void ReplaceLine(string szLineData)
        {
            string szGcode = "";
            int nNext = 0;

            if (m_octCurrentFocus == null)
                return;
            // A paired cycle replaces two lines. GetPairGcodeLn says whether the partner is the
            // line before or after the caret line.
            szGcode = GetPairGcodeName(szLineData);

            if (szGcode != "")
                nNext = GetPairGcodeLn(szGcode, m_octCurrentFocus.LineNo);

            // Subtracting Col moves the selection start to the beginning of the caret line.
            m_octCurrentFocus.SelectionStart = m_octCurrentFocus.SelectionStart - m_octCurrentFocus.Col;

            if (nNext == 0)
            {
                m_octCurrentFocus.SelectionLength = m_octCurrentFocus.LineText[m_octCurrentFocus.LineNo].Length;
                m_octCurrentFocus.SelectionText = szLineData + "";
                m_octCurrentFocus.SelectionStart = m_octCurrentFocus.SelectionStart - m_octCurrentFocus.Col;
            }
            else
            {
                if (nNext == -1)
                {
                    // When the partner is the previous line, the start moves back one line of 256
                    // positions. The selection then spans 256 positions plus the length of the
                    // following line, so the whole pair is replaced by the block.
                    m_octCurrentFocus.SelectionStart = m_octCurrentFocus.SelectionStart - 256;
                }

                m_octCurrentFocus.SelectionLength = 256 + m_octCurrentFocus.LineText[m_octCurrentFocus.LineNo + 1].Length;
                m_octCurrentFocus.SelectionText = szLineData + "";
                m_octCurrentFocus.SelectionStart = m_octCurrentFocus.SelectionStart - m_octCurrentFocus.Col - 256;
            }
            
            m_octCurrentFocus.Focus();
        }

        private void InsertLine(string szLineData)
        {
            try
            {
                if (m_octCurrentFocus == null)
                    return;

                // Moves the caret to the end of the caret line. At column 3 of "G01 X10;", start -
                // 3 + 8 lands after the ';'. Text starting with "\r" therefore becomes a new line
                // below it.
                m_octCurrentFocus.SelectionStart = m_octCurrentFocus.SelectionStart - m_octCurrentFocus.Col + m_octCurrentFocus.LineText[m_octCurrentFocus.LineNo].Length;
                m_octCurrentFocus.SelectionText = szLineData;
                m_octCurrentFocus.SelectionStart = m_octCurrentFocus.SelectionStart - m_octCurrentFocus.Col;
                m_octCurrentFocus.Focus();
            }
            catch (Exception ex)
            {
                ShowMessageBox.Show(ex.Message);
            }
        }

        private void DeleteLine()
        {
            if (m_octCurrentFocus == null)
                return;
            int nLnCntBefore = m_octCurrentFocus.LineCount;
            // Selects from the start of the caret line: 256 positions normally, 255 on the last
            // line. The selection is then replaced with nothing.
            m_octCurrentFocus.SelectionStart = m_octCurrentFocus.SelectionStart - m_octCurrentFocus.Col;

            m_octCurrentFocus.SelectionLength = 256;

            if (m_octCurrentFocus.LineCount == m_octCurrentFocus.LineNo + 1)
            {
                m_octCurrentFocus.SelectionLength = 255;
            }
            else
            {
                m_octCurrentFocus.SelectionLength = 256;
            }
            m_octCurrentFocus.SelectionText = "";

            // If the line count did not change, the line was emptied rather than removed, so a
            // Backspace key press and release is sent to remove it.
            if (nLnCntBefore == m_octCurrentFocus.LineCount)
            {
                // send backspace
                WinApi.keybd_event((int)Keys.Back, 69, (int)KeyBoard.ActionFlag.KeyDown, 0);
                WinApi.keybd_event((int)Keys.Back, 69, (int)KeyBoard.ActionFlag.KeyUp, 0);
            }
            m_octCurrentFocus.Focus();
        }

        private int TextSearch(string szSearchData)
        {
            if (m_octCurrentFocus == null)
                return -1;

            // Searches from the current selection start to the end of the text and returns -1 when
            // there is no match.
            int nFindIndex = m_octCurrentFocus.Find(szSearchData, m_octCurrentFocus.SelectionStart, int.MaxValue);

            return nFindIndex;
        }

        private void TextReplace(string szReplaceData)
        {
            if (m_octCurrentFocus == null)
                return;
            m_octCurrentFocus.Focus();

            if (m_octCurrentFocus.SelectionText.Length != 0)
                m_octCurrentFocus.SelectionText = szReplaceData;
        }

        #endregion

        #region Action Framework

        #region Navigation Screen Event
        private void InitFenuActionDic()
        {
            // Action names are matched to handlers here. Several names share a handler; the "$$"
            // names are raised internally by ShowMenuProgramWithFenu.
            AddAction("ShowMenuProgram", ShowMenuProgramWithFenu);
            AddAction("BackMenuProgram", ShowMenuProgramWithFenu);
            AddAction("$$ShowMenuProgram", ShowMenuProgram);
            AddAction("$$ChangeFenuToProgram", ChangeFenuToProgram);

            AddAction("DoInsertCycle", DoInsertCycle);
            AddAction("DoDeleteLine", DoDeleteLine);
            AddAction("DoEditCycle", DoEditCycle);

            AddAction("ShowMenuEdit", ShowBlockMenu);
            AddAction("ExitBlockEdit", ExitBlockEdit);

            AddAction("ShowMenuFind", ShowMenuFind);
            AddAction("ExitProgramFind", DoCancelFind);
            AddAction("DoFindNext", DoFindNext);
            AddAction("DoCancelFind", DoCancelFind);

            AddAction("ShowMenuReplace", ShowMenuReplace);
            AddAction("DoReplaceFindNext", DoReplaceFindNext);
            AddAction("DoReplace", DoReplace);
            AddAction("DoReplaceAll", DoReplaceAll);
            AddAction("DoCancelReplace", DoCancelReplace);

            AddAction("DoGotoLine", DoGotoLine);
            AddAction("DoCopy", DoCopy);
            AddAction("DoInsertLine", DoInsertLine);

            AddAction("ShowBlockMenu", ShowBlockMenu);
            AddAction("DoBlockStart", DoBlockStart);
            AddAction("DoBlockEnd", DoBlockEnd);
            AddAction("DoBlockCut", DoBlockCut);
            AddAction("DoBlockCopy", DoBlockCopy);
            AddAction("DoBlockPaste", DoBlockPaste);

            AddAction("ShowCopyPasteMenu", ShowBlockMenu);
            AddAction("DoKCut", DoKCut);
            AddAction("DoKCopy", DoKCopy);
            AddAction("DoKPaste", DoKPaste);
            AddAction("DoKUndo", DoKUndo);
            AddAction("DoKSelAll", DoKSelAll);

            AddAction("ShowMenuTeach", ShowMenuTeach);
            AddAction("ExitProgramTeach", ExitProgramTeach);
            AddAction("DoRapidTeach", DoRapidTeach);
            AddAction("DoLineCutTeach", DoLineCutTeach);
            AddAction("DoArcCutTeach", DoArcCutTeach);
            AddAction("DoArcCancel", DoArcCancel);
            AddAction("DoCoordSwitch", OCB_TeachCoord_CoordBoxPageDown);
            AddAction("DoPointTeach", DoPointTeach);
            AddAction("DoTeachDeleteLine", DoDeleteLine);

            AddAction("ChangeMenuProgram", ChangeMenuProgram);
            AddAction("ChangeProgramScreen", ChangeProgramScreen);

            AddAction("ScrCanCycleDoInputOk", DoInputOk);
            AddAction("ExitCycleInput", ExitCycleInput);
            AddAction("ExitFenuSpace", ExitFenuSpace);
            AddAction("ExitCycleEdit", ExitCycleEdit);
            AddAction("AssignEditFileToMainProg", AssignEditFileToMainProg);
            AddAction("AssignMainProgToEditFile", AssignMainProgToEditFile);

            AddAction("DoSaveFile", DoSaveFile);
        }
        #endregion

        private void ShowMenuProgram(object sender, EventArgs e)
        {
            RaiseSwitchScreen();

            try
            {
                // Any floating child is closed before the panes are reset.
                setActivePanelHide();

                if (System.IO.File.Exists(Paths.CncDir.CurEditNC + "\\" + Cnc.EditProgramName))
                {
                    // Only pane 1 is put in Read mode here; the others are ReadOnly. In split
                    // view, panes 2 and up are also marked not editable.
                    for (int i = 1; i <= m_nGroupCoordNum; i++)
                    {
                        if (i == 1)
                            m_OCTInfoNoArray[i].OCT_ProgEditor.OpMode = OCText.EOpMode.Read;
                        else
                            m_OCTInfoNoArray[i].OCT_ProgEditor.OpMode = OCText.EOpMode.ReadOnly;
                    }

                    if (m_bSeperated)
                    {
                        for (int i = 2; i <= m_nGroupCoordNum; i++)
                            m_OCTInfoNoArray[i].OCT_ProgEditor.isEditable = false;
                    }
                }

                // Re-applies the layout from the last R register 21 value read by the tick.
                RelayoutText(m_nPreR21);

                if (m_bFileLoadErr && NcFile.CheckNCFileValid(Cnc.State.CurrentExeProgram(1)) == NcFile.EFileStatus.Normal)
                {
                    ShowMessageBox.Show(m_szLoadErr, ResMap.Lookup("MMI::Program::Title"));
                }
            }
            catch (Exception ex)
            {
                ShowMessageBox.Show(ex.Message, ResMap.Lookup("MMI::Program::Title"));
            }

            FocusToOCText();

            // Teach is not offered when axes groups are enabled; ShowMenuTeach refuses it for the
            // same reason.
            if (Machine.isEnableAxesGroup)
            {
                SetFenuButton("MenuTeach", EBtn.Invisible);
            }
        }

        private void ShowMenuProgramWithFenu(object sender, EventArgs e)
        {
            // The program screen is shown first, then the fenu is switched. Both steps go through
            // the browser action path, so each handler runs in this order.
            RaiseBrowserAction(this, new ActionEventArgs("$$ShowMenuProgram"));

            //用來切換首波指令與次波指令的Fenu
            RaiseBrowserAction(this, new ActionEventArgs("$$ChangeFenuToProgram"));
        }

        private void ChangeFenuToProgram(object sender, EventArgs e)
        {
            if (!m_isValidMultiFile)
                CustomApi.ChangeFenuDependOnType("Program", 0);
            else
                CustomApi.ChangeFenuDependOnType("MultiProgram", 0);
        }

        private void DoInsertCycle(object sender, EventArgs e)
        {
            if (!isProgEditable())
                return;

            RaiseChangeFenu("FenuSpace");
            m_nInsertMode = EInsertSet.MENU_INSERT; // Insert Canned Cycle

            // The menu root is reset only once the menu has loaded.
            if (m_scrMenu.Loaded)
                m_scrMenu.SetRootFenu("CanCycleMain");	//依據canCycleParameter.xml的RootFenu來設定

            SwitchScreen(m_scrMenu, false);
        }

        private void DoDeleteLine(object sender, EventArgs e)
        {
            if (!isProgEditable())
                return;
            // The line is deleted only after the user confirms with Yes. Focus returns to the pane
            // either way.
            if (ShowMessageBox.Show(ResMap.Lookup("MMI::Program::DelLine"),
                                     ResMap.Lookup("MMI::Program::Title"),
                                     m_buttons) == DialogResult.Yes)
            {
                DeleteLine();
            }
            FocusToOCText();

        }

        private void DoEditCycle(object sender, EventArgs e)
        {
            if (!isProgEditable())
                return;

            m_nInsertMode = EInsertSet.MODIFY; // Modify Canned Cycle in Program

            EditCycle();
        }

        private void ShowBlockMenu(object sender, EventArgs e)
        {
            // With a single axes group there is nothing to select between, so the SelectProgram
            // button is hidden.
            if (Machine.AxesGroup.CurrGpNum == 1)
                SetFenuButton("SelectProgram", EBtn.Invisible);

            FocusToOCText();
        }

        private void ExitBlockEdit(object sender, EventArgs e)
        {
            string szErrMsg;

            // Uses the silent check, so leaving block mode while editing is barred shows no
            // message and changes nothing.
            if (!CheckProgEditable(out szErrMsg))
                return;

            if (m_octCurrentFocus == null)
                return;

            m_nInBlockEdit = 0; // Reset Block Edit Flag

            // With nothing cut or copied, every block button is disabled and the paste mode is
            // reset. Otherwise only Paste stays available.
            if (m_szClipText.Length == 0)
            {
                SetFenuButton("BlockEnd", EBtn.Disable);
                SetFenuButton("BlockCut", EBtn.Disable);
                SetFenuButton("BlockCopy", EBtn.Disable);
                SetFenuButton("BlockPaste", EBtn.Disable);
                SetFenuButton("BlockDelete", EBtn.Disable);
                m_nPasteMode = 0;
            }
            else
            {
                SetFenuButton("BlockPaste", EBtn.Enable);
            }

            m_octCurrentFocus.SelectionLength = 0;
        }

        private void ShowMenuFind(object sender, EventArgs e)
        {
            SetReplaceBoxPosition();
            m_ReplaceBox.ShowFindBox();

            SetActiveScreen(m_ReplaceBox);

        }

        private void DoCancelFind(object sender, EventArgs e)
        {
            m_ReplaceBox.Visible = false;

            setActivePanelHide();

            SIPKeyBoard.Hide();

            if (m_octCurrentFocus == null)
                return;
            // Collapses the selection to its end, so the caret is left after the last match.
            m_octCurrentFocus.SelectionStart = m_octCurrentFocus.SelectionStart + m_octCurrentFocus.SelectionLength;
            m_octCurrentFocus.SelectionLength = 0;

            m_octCurrentFocus.Focus();
        }

        private void DoFindNext(object sender, EventArgs e)
        {
            if (m_octCurrentFocus == null)
                return;

            m_szFind = m_ReplaceBox.FindInput.Trim();
            m_octCurrentFocus.Focus();

            // A non-empty selection is taken as the previous match, so the start moves past it to
            // avoid finding the same place again.
            if (m_octCurrentFocus.SelectionText.Length != 0)
            {
                m_octCurrentFocus.SelectionStart = m_octCurrentFocus.SelectionStart + m_szFind.Length;
            }

            if (m_szFind.Length != 0)
            {
                // When nothing is found, Yes restarts from the top by calling this method again,
                // and repeats the question while there is still no match. No moves the caret to
                // the end and leaves the find fenu.
                if (TextSearch(m_szFind) == -1)
                {
                    if (ShowMessageBox.Show(ResMap.Lookup("MMI::Program::Research"),
                                             ResMap.Lookup("MMI::Program::SearchTitle1"),
                                             Frm_MMIMessageBox.InputButton.YesNo) == DialogResult.Yes)
                    {
                        m_octCurrentFocus.SelectionStart = 0;
                        m_octCurrentFocus.SelectionLength = 0;

                        DoFindNext(this, e);
                    }
                    else
                    {
                        RaiseChangeFenu("..");
                        m_octCurrentFocus.SelectionStart = int.MaxValue;
                        m_octCurrentFocus.SelectionLength = 0;

                        return;
                    }
                }
            }
            else
            {
                // An empty search string shows the not-found message without searching.
                ShowMessageBox.Show(ResMap.Lookup("MMI::Program::SearchNotFound"),  // "搜尋字串未發現",
                                     ResMap.Lookup("MMI::Program::Title"));
            }
            m_ReplaceBox.SetFindBoxSelected();
        }

        private void ShowMenuReplace(object sender, EventArgs e)
        {
            SetReplaceBoxPosition();
            m_ReplaceBox.ShowReplaceBox();

            SetActiveScreen(m_ReplaceBox);
        }

        private void DoReplaceFindNext(object sender, EventArgs e)
        {
            DoFindNext(sender, e);
        }

        private void DoReplace(object sender, EventArgs e)
        {
            if (!isProgEditable())
                return;

            // Replaces the current selection, if any, with the trimmed replacement, then moves on
            // to the next match.
            m_szReplace = m_ReplaceBox.ReplaceInput.Trim();
            TextReplace(m_szReplace);
            DoFindNext(sender, e);
        }


        private void DoReplaceAll(object sender, EventArgs e)
        {
            if (!isProgEditable())
                return;

            if (m_octCurrentFocus == null) return;

            m_szFind = m_ReplaceBox.FindInput.Trim();
            m_szReplace = m_ReplaceBox.ReplaceInput.Trim();

            m_octCurrentFocus.Focus();
            // Starts from the top and repeats search, replace and step-past until TextSearch
            // returns -1. The message tells whether at least one replacement was made.
            m_octCurrentFocus.SelectionStart = 0;

            if (m_szFind.Length != 0)
            {
                bool bTextFind = false;

                while (TextSearch(m_szFind) != -1)
                {
                    bTextFind = true;
                    TextReplace(m_szReplace);

                    if (m_octCurrentFocus.SelectionText.Length != 0)
                    {
                        m_octCurrentFocus.SelectionStart = m_octCurrentFocus.SelectionStart + m_szFind.Length;
                    }
                }

                if (bTextFind)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Program::ReplaceOk"),
                        ResMap.Lookup("MMI::Program::SearchTitle1"));
                }
                else
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Program::SearchNotFound"),
                        ResMap.Lookup("MMI::Program::SearchTitle1"));
                }
            }
            else
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Program::SearchNotFound"),
                                     ResMap.Lookup("MMI::Program::SearchTitle1"));
            }
            m_ReplaceBox.SetFindBoxSelected();
        }

        private void DoCancelReplace(object sender, EventArgs e)
        {
            DoCancelFind(sender, e);
            SIPKeyBoard.Hide();
        }

        private void DoGotoLine(object sender, EventArgs e)
        {
            int nLineNo = 0;

            if (m_octCurrentFocus == null)
                return;

            if (InputBox.Show(ResMap.Lookup("MMI::Program::SearchLine"),
                               ResMap.Lookup("MMI::Program::Title"), "") != DialogResult.OK)
            {
                m_octCurrentFocus.Focus();
                return;
            }

            // Invalid input shows an error and asks again by calling this method again; the loop
            // ends on Cancel or a valid number.
            if (!Num.isNonNegativeAndValidInt32(InputBox.InputValue))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Program::LineIncorrect"),
                                     ResMap.Lookup("MMI::Program::Title"));

                DoGotoLine(this, e);
                return;
            }

            nLineNo = Num.IntParse(InputBox.InputValue);

            GotoLine(nLineNo);
            m_octCurrentFocus.Focus();
        }

        private void DoCopy(object sender, EventArgs e)
        {
            if (!isProgEditable())
                return;
            if (m_octCurrentFocus == null)
                return;

            // Duplicates the caret line by inserting a copy of its text as a new line below it.
            InsertLine("\r" + m_octCurrentFocus.LineText[m_octCurrentFocus.LineNo]);

        }

        private void DoInsertLine(object sender, EventArgs e)
        {
            if (!isProgEditable())
                return;

            InsertLine("\r");
        }

        private void DoBlockStart(object sender, EventArgs e)
        {
            if (!isProgEditable())
                return;
            if (m_octCurrentFocus == null)
                return;

            // Marks the caret line as both start and end. The 100 ms tick then grows the selection
            // as the caret moves.
            m_nInBlockEdit = 1;
            m_nBlockStartPos = m_octCurrentFocus.LineNo;
            m_nBlockEndPos = m_nBlockStartPos;
            SetFenuButton("BlockEnd", EBtn.Enable);
            m_octCurrentFocus.Focus();
        }

        private void DoBlockEnd(object sender, EventArgs e)
        {
            if (m_octCurrentFocus == null)
                return;

            if (m_nInBlockEdit == 1)
            {
                // The 100 ms tick has already set and ordered the range for the line it last saw,
                // so the end is taken again only if the cursor moved after that tick.
                if (m_octCurrentFocus.LineNo != m_nPreLineNo)
                {
                    m_nBlockEndPos = m_octCurrentFocus.LineNo;

                    if (m_nBlockEndPos < m_nBlockStartPos)
                    {
                        int nExchange = m_nBlockStartPos;
                        m_nBlockStartPos = m_nBlockEndPos;
                        m_nBlockEndPos = nExchange;
                    }
                }
                // Uses the same 256-per-line offset as the 100 ms tick.
                m_octCurrentFocus.SelectionStart = m_nBlockStartPos * 256;	//Fixed Bug Code
                m_octCurrentFocus.SelectionLength = (m_nBlockEndPos - m_nBlockStartPos) * 256;
                m_nInBlockEdit = 2;
                SetFenuButton("BlockEnd", EBtn.Disable);
                SetFenuButton("BlockCut", EBtn.Enable);
                SetFenuButton("BlockCopy", EBtn.Enable);
                SetFenuButton("BlockPaste", EBtn.Disable);
                SetFenuButton("BlockDelete", EBtn.Enable);
            }
            m_octCurrentFocus.Focus();
        }

        private void DoBlockCut(object sender, EventArgs e)
        {
            if (m_octCurrentFocus == null)
                return;

            if (m_octCurrentFocus.SelectionLength > 0)
            {
                // Selections longer than 32767 positions are refused with a message. This applies
                // to cut, copy and paste.
                if (m_octCurrentFocus.SelectionLength > 32767)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Program::BlockCutSizeError"),
                                         ResMap.Lookup("MMI::Program::SearchTitle1"));
                }
                else
                {
                    // A cut fills the clip text and sets paste mode 1. Paste then works once: the
                    // clip is emptied and Paste disabled after the first paste.
                    m_szClipText = m_octCurrentFocus.SelectionText;
                    m_octCurrentFocus.SelectionText = "";
                    m_nInBlockEdit = 0;
                    m_nPasteMode = 1;
                    SetFenuButton("BlockPaste", EBtn.Enable);
                    SetFenuButton("BlockCopy", EBtn.Disable);
                    SetFenuButton("BlockDelete", EBtn.Disable);
                }
            }
            m_octCurrentFocus.Focus();
        }

        private void DoBlockCopy(object sender, EventArgs e)
        {
            if (m_octCurrentFocus == null)
                return;

            if (m_octCurrentFocus.SelectionLength > 0)
            {
                if (m_octCurrentFocus.SelectionLength > 32767)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Program::BlockCopySizeError"),
                                         ResMap.Lookup("MMI::Program::SearchTitle1"));
                }
                else
                {
                    m_szClipText = m_octCurrentFocus.SelectionText;
                    // A copy sets paste mode 2 and keeps the clip text, so it can be pasted any
                    // number of times.
                    m_nPasteMode = 2;
                    SetFenuButton("BlockPaste", EBtn.Enable);
                    SetFenuButton("BlockCut", EBtn.Disable);
                    SetFenuButton("BlockCopy", EBtn.Disable);
                }
            }
            m_octCurrentFocus.Focus();
        }

        private void DoBlockPaste(object sender, EventArgs e)
        {
            if (m_octCurrentFocus == null)
                return;

            // Paste does nothing until a cut or copy has set a paste mode. The pasted text
            // replaces the current selection.
            if (m_nPasteMode > 0)
            {
                if (m_octCurrentFocus.SelectionLength > 32767)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Program::BlockPasteSizeError"),
                                         ResMap.Lookup("MMI::Program::SearchTitle1"));
                }
                else
                {
                    m_octCurrentFocus.SelectionText = m_szClipText;

                    if (m_nPasteMode == 1)
                    {
                        m_szClipText = "";
                        SetFenuButton("BlockPaste", EBtn.Disable);
                    }
                }
            }
            m_octCurrentFocus.Focus();
        }

        /// <summary>
        ///  reserved function list for MMI 2.0
        /// </summary>
        private void DoKCut(object sender, EventArgs e)
        {
            SendEditorHotKey(Keys.X);
        }

        private void DoKCopy(object sender, EventArgs e)
        {
            SendEditorHotKey(Keys.C);
        }

        private void DoKPaste(object sender, EventArgs e)
        {
            SendEditorHotKey(Keys.V);
        }

        private void DoKUndo(object sender, EventArgs e)
        {
            SendEditorHotKey(Keys.Z);
        }

        private void DoKSelAll(object sender, EventArgs e)
        {
            SendEditorHotKey(Keys.A);
        }

        private void SendEditorHotKey(Keys key)
        {
            // Simulates Ctrl plus the key: Ctrl down, key down, key up, then Ctrl up. The focused
            // pane handles it as its own shortcut, so the K actions use the pane's own clipboard
            // and undo, not the block buffer.
            WinApi.keybd_event((int)Keys.ControlKey, 69, (int)KeyBoard.ActionFlag.KeyDown, 0);
            WinApi.keybd_event((int)key, 69, (int)KeyBoard.ActionFlag.KeyDown, 0);

            WinApi.keybd_event((int)key, 69, (int)KeyBoard.ActionFlag.KeyUp, 0);

            WinApi.keybd_event((int)Keys.ControlKey, 69, (int)KeyBoard.ActionFlag.KeyUp, 0);

            FocusToOCText();
        }
        #endregion

        #region Teach Function


        private void ShowMenuTeach(object sender, EventArgs e)
        {
            // Refused when axes groups are enabled, so teach always works on pane 1.
            if (Machine.isEnableAxesGroup)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::FastKeyWarning::MultiProgramTeach"));
                return;
            }
            //Show the TeachInfoPanel directly
            m_bInTeach = true;
            ShowTeachInfoPanel();

            // The arc-cancel button is enabled only while the teach helper is in the middle of an
            // arc input.
            if (m_TeachUtil.ArcInputMode)
            {
                SetFenuButton("TeachArcCancel", EBtn.Enable);
            }
            else
            {
                SetFenuButton("TeachArcCancel", EBtn.Disable);
            }

            //用軸數判斷座標系切換是否顯示
            if (Machine.Axis.SupportAxesID.Count > 5)
            {
                SetFenuButton("TeachCoordSwitch", EBtn.Enable);
            }
            else
            {
                SetFenuButton("TeachCoordSwitch", EBtn.Disable);
            }

        }

        private void ExitProgramTeach(object sender, EventArgs e)
        {
            // Leaving teach hides the panel, but RefreshEnabled and the device registration stay
            // as they were until On_Hide.
            m_bInTeach = false;
            m_ocbTeachCoord.Visible = false;
            m_ocbTeachCoord.SendToBack();
        }

        private void DoRapidTeach(object sender, EventArgs e)
        {
            if (!isProgEditable())
                return;

            m_TeachUtil.PutRapid();
        }

        private void DoLineCutTeach(object sender, EventArgs e)
        {
            if (!isProgEditable())
                return;

            m_TeachUtil.PutLine();
        }

        private void DoArcCutTeach(object sender, EventArgs e)
        {
            if (!isProgEditable())
                return;

            m_TeachUtil.PutArc();
        }

        private void DoArcCancel(object sender, EventArgs e)
        {
            m_TeachUtil.CancelArcMiddle();
        }

        private void DoPointTeach(object sender, EventArgs e)
        {
            if (!isProgEditable())
                return;

            m_TeachUtil.PutPoint();
        }

        private void OCB_TeachCoord_CoordBoxPageDown(object sender, EventArgs e)
        {
            if (m_ocbTeachCoord != null)
                m_ocbTeachCoord.ExecuteAction("Coord_Absolute.NextPage");
        }

        #endregion

        #region OTHERS

        private void ChangeMenuProgram(object sender, EventArgs e)
        {
            SwitchOCTextFocus();
        }

        private void ChangeProgramScreen(object sender, EventArgs e)
        {
            for (int i = 1; i <= m_nGroupCoordNum; i++)
            {
                // Switching views is refused while any pane was never found as a registered
                // component.
                if (m_OCTInfoNoArray[i].bNeverShown) return;
            }

            // m_bSeperated still holds the old state here. From split view, the pane that has
            // focus is shown full size; from full view, every pane is shown again. The flag is
            // flipped afterwards.
            if (m_bSeperated)
            {
                Sys.Fenubar.Button["ScreenController"].Caption = "STR::Fenu::MultiProgram::FullScreen";
                m_ScreenCondition = EScreenCondition.FullScreen;

                for (int i = 1; i <= m_nGroupCoordNum; i++)
                {
                    if (m_OCTInfoNoArray[i].OCT_ProgEditor == m_octCurrentFocus)
                    {
                        SetSingleOCTextFull(i);
                        break;
                    }
                }
            }
            else
            {
                Sys.Fenubar.Button["ScreenController"].Caption = "STR::Fenu::MultiProgram::MultiScreen";
                m_ScreenCondition = EScreenCondition.SeperateScreen;
                SetSplitOCText();
            }

            m_bSeperated = !m_bSeperated;

            FocusToOCText();
        }

        private void DoInputOk(object sender, EventArgs e)
        {
            if (!m_isValidMultiFile)
                CustomApi.ChangeFenuDependOnType("Program", 0);
            else
                CustomApi.ChangeFenuDependOnType("MultiProgram", 0);

            // In teach mode, the teach fenu is raised after the program fenu, so it is the one
            // left showing.
            if (m_bInTeach)
                RaiseChangeFenu("ProgramTeach");

            // The active child is told the input is confirmed before it is hidden.
            if (m_scrActive != null)
                m_scrActive.ProcessAction(null, new ActionEventArgs("ScrCanCycleDoInputOk"));

            setActivePanelHide();
        }

        private void DoSaveFile(object sender, EventArgs e)
        {
            // One modified pane is enough: OCTextSaveFile writes every pane. The change record and
            // the draft directory are then removed, and the loop stops.
            for (int i = 1; i <= m_nGroupCoordNum; i++)
            {
                if (m_OCTInfoNoArray[i].OCT_ProgEditor.Modified)
                {
                    OCTextSaveFile();
                    m_RecordFileMgr.DeleteRecordFile(Paths.CncDir.CurEditNC + "\\" + Cnc.EditProgramName);

                    //Clear Draft Dir
                    if (Directory.Exists(Paths.Dir.UserTmpDraft))
                        Dir.CheckAndRemove(Paths.Dir.UserTmpDraft);

                    return;
                }

            }

        }

        #endregion

        #region Disable When ProgramEditin Is Unable

        private void EnabledFunctionButton()
        {
            SetFenuButton("InsertCycle", EBtn.Enable);
            SetFenuButton("DeleteLine", EBtn.Enable);
            SetFenuButton("EditCycle", EBtn.Enable);
            SetFenuButton("MenuEdit", EBtn.Enable);
            SetFenuButton("MenuTeach", EBtn.Enable);
            SetFenuButton("MenuSimulation", EBtn.Enable);
            SetFenuButton("ProgramFileManager", EBtn.Enable);
            SetFenuButton("SelectProgram", EBtn.Enable);
            SetFenuButton("ScreenController", EBtn.Enable);
            //fenus
            SetFenuButton("MenuSearchReplace", EBtn.Enable);
            SetFenuButton("Cycle", EBtn.Enable);
            SetFenuButton("BlockMenu", EBtn.Enable);
            SetFenuButton("CopyPasteMenu", EBtn.Enable);
        }

        private void DisableFunctionButton()
        {
            SetFenuButton("InsertCycle", EBtn.Disable);
            SetFenuButton("DeleteLine", EBtn.Disable);
            SetFenuButton("EditCycle", EBtn.Disable);
            SetFenuButton("MenuEdit", EBtn.Disable);
            SetFenuButton("MenuTeach", EBtn.Disable);
            SetFenuButton("MenuSimulation", EBtn.Disable);
            SetFenuButton("ProgramFileManager", EBtn.Disable);
            SetFenuButton("SelectProgram", EBtn.Disable);
            SetFenuButton("ScreenController", EBtn.Disable);
            SetFenuButton("MenuSearchReplace", EBtn.Disable);
            SetFenuButton("Cycle", EBtn.Disable);
            SetFenuButton("BlockMenu", EBtn.Disable);
            SetFenuButton("CopyPasteMenu", EBtn.Disable);
            //解決快捷做完3-1、4-4沒回到前一個畫面
            if (Sys.ScreenManager.ActiveScreen == this)
            {
                // When this screen is active while editing becomes barred, it falls back to the
                // program menu and restores the program fenu.
                ProcessAction(this, new ActionEventArgs("BackMenuProgram"));

                if (!m_isValidMultiFile)
                    CustomApi.ChangeFenuDependOnType("Program", 0);
                else
                    CustomApi.ChangeFenuDependOnType("MultiProgram", 0);
            }
        }

        #endregion


        /// <summary>
        /// Event handler, back to previous screen
        /// Exit the Cycle Input Menu
        /// </summary>
        private void ExitCycleInput(object sender, EventArgs e)
        {
            RaiseChangeFenu("FenuSpace");
            // Returning from the input form shows the cycle menu again and hides the form.
            SwitchScreen(m_scrMenu, true);
        }

        private void ExitCycleEdit(object sender, EventArgs e)
        {
            // Pane 1 and, in split view, the other panes are brought back in front of the closed
            // child before focus returns.
            m_OCTInfoNoArray[1].OCT_ProgEditor.BringToFront();

            if (m_bSeperated)
            {
                for (int i = 2; i <= m_nGroupCoordNum; i++)
                    m_OCTInfoNoArray[i].OCT_ProgEditor.BringToFront();
            }

            setActivePanelHide();

            FocusToOCText();

            // keep the teach panel from disappearing
            if (m_bInTeach)
            {
                ShowMenuTeach(null, null);
            }
        }

        //異於 ExitMenuSpace
        private void ExitFenuSpace(object sender, EventArgs e)
        {
            // FenuStep 0 means the cycle menu is at its root, so the menu closes. Otherwise the
            // fenu-space fenu is raised again and the menu stays open.
            if (m_scrMenu.FenuStep == 0)
            {
                #region PCPanel
                if (!Machine.isNewMMI)
                {
                    if (!m_isValidMultiFile)
                        CustomApi.ChangeFenuDependOnType("Program", 0);
                    else
                        CustomApi.ChangeFenuDependOnType("MultiProgram", 0); 
                }
                #endregion PCPanel
                m_OCTInfoNoArray[1].OCT_ProgEditor.BringToFront();

                if (m_bSeperated)
                {
                    for (int i = 2; i <= m_nGroupCoordNum; i++)
                        m_OCTInfoNoArray[i].OCT_ProgEditor.BringToFront();
                }

                setActivePanelHide();

                FocusToOCText();
            }
            else
                RaiseChangeFenu("FenuSpace");
        }

        private void AssignEditFileToMainProg(object sender, EventArgs e)
        {
            // A pending change is saved first, possibly after a prompt. File validity is re-read
            // only when that save happened; otherwise the value from the last On_Show is used.
            if (SaveFileResult())
            {
                m_isValidFile = NcFile.isFitAxesGpNumber(Paths.CncDir.CurEditNC + "\\" + Cnc.EditProgramName);
            }

            if (!m_isValidFile)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AssignMain::IsNotFirAxesGroup"));
                return;
            }

            MMIApi.SelectMainProgram(Paths.CncDir.CurEditNC + "\\" + Cnc.EditProgramName, Cnc.EditProgramName);

            // The main program's subdirectory follows the edit subdirectory, so the two names
            // point to the same file.
            Cnc.NcSubDirProgName = Cnc.NcSubDirEditName;
            //The editing programs or programs in the flow are not CNCProg or CNCNetProg.

            if (Cnc.EditProgramName != "NETDNC" && Cnc.EditProgramName != "FILEDNC")
            {
                RaiseBrowserAction(this, new ActionEventArgs("ResetDNCData"));
            }

            RaiseBrowserAction(this, new ActionEventArgs("ShowMenuRun"));
        }

        private void AssignMainProgToEditFile(object sender, EventArgs e)
        {
            try
            {
                // DNC programs are never copied into the editor. For any other running program 1,
                // its name and subdirectory become the edit target.
                if (Cnc.State.CurrentExeProgram(1) == "NETDNC" || Cnc.State.CurrentExeProgram(1) == "FILEDNC")
                {
                    return;
                }

                Cnc.EditProgramName = Cnc.State.CurrentExeProgram(1).Clone().ToString();
                Cnc.NcSubDirEditName = Cnc.NcSubDirProgName;
            }
            catch (Exception ex)
            {
                // The failure is kept and reported later by ShowMenuProgram instead of here.
                m_bFileLoadErr = true;
                m_szLoadErr = ex.Message;
            }
        }

        #endregion

        #region Functions For MultiProgram

        private void SwitchOCTextFocus()
        {
            int nCurFocusNoInList = 0;

            // Cycling focus is possible only in split view; if any pane is hidden, nothing
            // changes.
            for (int i = 1; i <= m_nGroupCoordNum; i++)
            {
                if (m_OCTInfoNoArray[i].OCT_ProgEditor.Visible == false)
                {
                    return;
                }
                else if (m_octCurrentFocus == m_OCTInfoNoArray[i].OCT_ProgEditor)
                {
                    nCurFocusNoInList = i + 1;
                }
            }

            // Focus moves to the next pane and wraps after the last. With 3 panes and pane 3
            // focused, 4 becomes 1.
            if (nCurFocusNoInList > m_nGroupCoordNum)//If the focus is the last one ,the next switched is the first one.
            {
                nCurFocusNoInList = 1;
            }

            for (int i = 1; i <= m_nGroupCoordNum; i++)
            {

                if (i == nCurFocusNoInList)
                {
                    m_octCurrentFocus = m_OCTInfoNoArray[i].OCT_ProgEditor;
                    m_OCTInfoNoArray[i].OCT_ProgEditor.Focus();
                    m_OCTInfoNoArray[i].OCT_ProgEditor.OpMode = OCText.EOpMode.Read;
                }
                else
                {
                    m_OCTInfoNoArray[i].OCT_ProgEditor.OpMode = OCText.EOpMode.ReadOnly;
                }
            }
        }

        private void FocusToOCText()
        {
            int nNeverShown = 0;
            int nVisibleCount = 0;
            int nVisibleOCTIdx = 0;

            // Counts the panes never shown and those now visible. Exactly one visible pane always
            // takes the focus. If no focus is set yet, pane 1 takes it.
            for (int i = 1; i <= m_nGroupCoordNum; i++)
            {
                if (m_OCTInfoNoArray[i].bNeverShown) nNeverShown++;

                if (m_OCTInfoNoArray[i].OCT_ProgEditor.Visible == true)
                {
                    nVisibleCount++;
                    nVisibleOCTIdx = i;
                }
            }

            if (nNeverShown == m_nGroupCoordNum)
            {
                m_octCurrentFocus = null;
                return;
            }


            if (nVisibleCount == 1)
            {
                m_octCurrentFocus = m_OCTInfoNoArray[nVisibleOCTIdx].OCT_ProgEditor;
            }

            if (m_octCurrentFocus == null)
            {
                m_octCurrentFocus = m_OCTInfoNoArray[1].OCT_ProgEditor;
            }

            // Only the focused pane is left in Read mode. The others become ReadOnly, so key input
            // cannot reach them.
            for (int i = 1; i <= m_nGroupCoordNum; i++)
            {
                if (m_OCTInfoNoArray[i].OCT_ProgEditor == m_octCurrentFocus)
                {
                    m_OCTInfoNoArray[i].OCT_ProgEditor.OpMode = OCText.EOpMode.Read;
                }
                else
                {
                    m_OCTInfoNoArray[i].OCT_ProgEditor.OpMode = OCText.EOpMode.ReadOnly;
                }
            }

            m_octCurrentFocus.Focus();
        }

        #region Seperate file to screen
        private void SetReplaceBoxPosition()
        {
            // In full view, the box goes near the right edge of the backbone area. Its top is
            // offset by the MAXKEYWORDCOUNT constant (10).
            PanelRectangle TempRect = Sys.BackgndBrowser.rectBackBone;

            //Div Single or Multi
            if (m_ScreenCondition == EScreenCondition.FullScreen)
            {
                m_ReplaceBox.Location = ReLayout.Point(TempRect.Left + (TempRect.Width - m_ReplaceBox.Width) - 25,
                                                       TempRect.Top + MAXKEYWORDCOUNT);
            }

            //Div For 2 Axes Group
            else
            {
                // With two groups, the box sits at the right edge when pane 1 has focus, and just
                // left of pane 2 otherwise.
                if (m_nGroupCoordNum == 2)
                {
                    if (m_OCTInfoNoArray[1].OCT_ProgEditor.Focused == true)
                    {
                        m_ReplaceBox.Location = ReLayout.Point(TempRect.Left + (TempRect.Width - m_ReplaceBox.Width) - 25,
                                                               TempRect.Top + MAXKEYWORDCOUNT);
                    }
                    else
                    {
                        m_ReplaceBox.Location = ReLayout.Point(m_OCTInfoNoArray[2].OCT_ProgEditor.Left -
                                                               m_ReplaceBox.Width - 25,
                                                               TempRect.Top + MAXKEYWORDCOUNT);
                    }
                }
                else
                {
                    // Otherwise panes 1 and 2 place it at the right edge and panes 3 and 4 place
                    // it left of pane 3. Any exception, for example from an empty pane slot, is
                    // swallowed, and the box keeps its previous location.
                    try
                    {
                        if (m_OCTInfoNoArray[1].OCT_ProgEditor.Focused == true ||
                            m_OCTInfoNoArray[2].OCT_ProgEditor.Focused == true)
                        {
                            m_ReplaceBox.Location = ReLayout.Point(TempRect.Left +
                                                                     (TempRect.Width - m_ReplaceBox.Width) - 25,
                                                                     TempRect.Top + MAXKEYWORDCOUNT);
                        }

                        if (m_OCTInfoNoArray[3].OCT_ProgEditor.Focused == true ||
                            m_OCTInfoNoArray[4].OCT_ProgEditor.Focused == true)
                        {
                            m_ReplaceBox.Location = ReLayout.Point(m_OCTInfoNoArray[3].OCT_ProgEditor.Left -
                                                                   m_ReplaceBox.Width - 25,
                                                                   TempRect.Top + MAXKEYWORDCOUNT);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        #endregion

        #region For floating screen
        //when FENU button is pressed, it hide the panel
        private void setActivePanelHide()
        {
            //if active screen, hide it
            if (m_scrActive != null)
            {
                m_scrActive.setScreenHide();
                //reset active screen
                m_scrActive = null;

                // The help topic returns to this screen once no child is active; SetActiveScreen
                // clears it while one is.
                m_szHelpFile = ScreenName;
            }
        }

        //when create new screen, you want to hide current screen
        private void SwitchScreen(ScreenBase TargetScreen, bool bCurrentScreenHide)
        {
            //if double booking, return
            if (m_scrActive == TargetScreen)
                return;

            //if bHide, hide current scren
            if (bCurrentScreenHide && m_scrActive != null)
            {
                m_scrActive.setScreenHide();
                m_scrActive = null;
            }

            SetActiveScreen(TargetScreen);

            m_scrActive.setScreenShow();
        }

        private void SetActiveScreen(ScreenBase ActiveScreen)
        {
            m_scrActive = ActiveScreen;
            m_szHelpFile = "";
        }

        #endregion

        #region For ISO14001/OHSAS18001


        private bool isProgEditable()
        {
            string szErrMsg = "";

            // Every pane is made non-editable first, then set to the check result. A refusal
            // therefore always leaves every pane locked, and any message is shown after the flags
            // are set.
            Set_OCTProgEditable(false);

            bool bIsAvailable = CheckProgEditable(out szErrMsg);

            Set_OCTProgEditable(bIsAvailable);

            if (szErrMsg.Length > 0)
            {
                ShowMessageBox.Show(szErrMsg, ResMap.Lookup("MMI::Program::Title"));
            }

            return bIsAvailable;
        }

        //刀塔換刀時, 不能編輯程式
        private bool CheckProgEditable(out string szErrMsg)
        {
            szErrMsg = "";

            // Missing authority fails silently with no message, unlike the other refusals.
            if (!AuthoManager.CheckActionValid("EditProgram"))
            {
                return false;
            }

            if (Cnc.PLC.CBit.Polling(89) == 255)
            {
                szErrMsg = ResMap.Lookup("MMI::Program::C89EditProhibit");
                return false;
            }

            // While the machine runs, a different subdirectory or a different program name than
            // running program 1 may still be edited; only the running program itself is barred.
            if (Machine.Status.isBusy)
            {
                if (Cnc.NcSubDirEditName != Cnc.NcSubDirProgName)
                {
                    return true;
                }

                if (Cnc.EditProgramName != Cnc.State.CurrentExeProgram(1))
                {
                    return true;
                }
                szErrMsg = ResMap.Lookup("MMI::Program::EditProhibit");
                return false;

            }

            return true;
        }

        #endregion

        #region Save file

        /// <summary>
        /// After saving file, we will reload it, and re-assign the Main program.
        /// </summary>
        private bool SaveFileResult()
        {
            int i;
            bool bShouldReload = false;

            // Only a modified pane leads to a save or a prompt; with no changes this returns false
            // at once.
            for (i = 1; i <= m_nGroupCoordNum; i++)
            {
                if (m_OCTInfoNoArray[i].OCT_ProgEditor.Modified == true)
                {
                    bShouldReload = true;
                    break;
                }

            }

            if (bShouldReload == false) return false;

            if (!MMIConfig.ScrTxtEditor_AutoSave)
            {
                string szMsg = ResMap.Lookup("MMI::Program::SaveFileInquiry");
                string szTitle = ResMap.Lookup("MMI::Program::Title");
                DialogResult res;

                res = ShowMessageBox.Show(szMsg, szTitle, Frm_MMIMessageBox.InputButton.YesNo, true);

                if (res != DialogResult.Yes)
                {
                    // Declining the save discards the edits. Pane 1 reloads its file; in
                    // multi-group mode each other pane reloads its section from "$k" to "$(k+1)".
                    // With 3 groups, pane 2 reads "$2" to "$3" and pane 3 reads "$3" to "EOF".
                    m_OCTInfoNoArray[1].OCT_ProgEditor.ReloadFile();
                    if (m_isValidMultiFile)
                    {

                        for (int k = 2; k <= m_nGroupCoordNum; k++)
                        {
                            if (k == m_nGroupCoordNum)
                                m_OCTInfoNoArray[k].OCT_ProgEditor.LoadFile(Paths.CncDir.CurEditNC + "\\" + Cnc.EditProgramName,
                                    "$" + k, "EOF");
                            else
                                m_OCTInfoNoArray[k].OCT_ProgEditor.LoadFile(Paths.CncDir.CurEditNC + "\\" + Cnc.EditProgramName,
                                    "$" + k, "$" + (k + 1));
                        }
                    }

                    return false;
                }
            }

            // Saves when auto-save is on or the user said Yes, then removes the change record for
            // the file. True tells callers the file on disk is current.
            OCTextSaveFile();
            m_RecordFileMgr.DeleteRecordFile(Paths.CncDir.CurEditNC + "\\" + Cnc.EditProgramName);

            return true;
        }

        /// <summary>
        ///  modified for multiprogram
        /// </summary>
        private void OCTextSaveFile()
        {
            try
            {
                string szFullFileName = (Paths.CncDir.CurEditNC + "\\" + Cnc.EditProgramName);

                // Nothing is written when the program file does not exist.
                if (System.IO.File.Exists(szFullFileName))
                {
                    if (m_isValidMultiFile)
                    {
                        // Each pane saves into the same full path. The group start line numbers
                        // are refreshed for the main program or the MDI block, and the system main
                        // program is re-assigned when it is the edited file.
                        for (int i = 1; i <= m_nGroupCoordNum; i++)
                        {
                            m_OCTInfoNoArray[i].OCT_ProgEditor.SaveFile(szFullFileName);

                            if (Cnc.EditProgramName == Cnc.State.MainProgram(1))
                            {
                                Machine.AxesGroup.AutoProgStartLineNo[i - 1] = NcFile.GetAxisGroupStartLineNo(szFullFileName, "$" + i);
                            }
                            else if (Cnc.EditProgramName == "MDIBLOCK")
                            {
                                Machine.AxesGroup.MDIProgStartLineNo[i - 1] = NcFile.GetAxisGroupStartLineNo(szFullFileName, "$" + i);
                            }
                        }
                        if (Cnc.EditProgramName == Cnc.State.SysMainProgram(1))
                        {
                            MMIApi.AssignMainProgram(Cnc.State.SysMainProgram(1));
                        }
                    }
                    else
                    {
                        m_OCTInfoNoArray[1].OCT_ProgEditor.SaveFile(szFullFileName);
                    }

                    // Stored after every successful save; any exception is shown in a message box
                    // instead of being thrown.
                    m_LastWriteTime = System.IO.File.GetLastWriteTime(szFullFileName);
                }
            }
            catch (Exception ex)
            {
                ShowMessageBox.Show(ex.Message, ResMap.Lookup("MMI::Program::Title"));
            }
        }
        #endregion

        /// <summary>
        ///  modified for multiprogram
        ///  good for using to seperate multiscreen
        /// </summary>
        private void ChangeSeperatedStateByR21()
        {
            int nR21 = Cnc.PLC.RRegister.Polling(21);

            // Relayout and refocus happen only when register 21 changes, so a user's own view
            // change holds until the register moves again.
            if (nR21 != m_nPreR21)
            {
                RelayoutText(nR21);

                FocusToOCText();

                m_nPreR21 = nR21;
            }
        }

        // for multiscreen title
        private void UpdateProgramTitle()
        {
            for (int i = 1; i <= m_nGroupCoordNum; i++)
            {
                // Each label shows the edit-name text, an asterisk when the pane is modified, and
                // the file name. Line is shown 1-based, so LineNo 0 appears as " Line: 1"; the
                // column is shown as stored.
                string szTitle = ResMap.Lookup("MMI::Program::EditProgName");
                string szFileName = File.NameAndExt(m_OCTInfoNoArray[i].OCT_ProgEditor.FileName);

                if (m_OCTInfoNoArray[i].OCT_ProgEditor.Modified)
                    szTitle += "*";

                m_ocbProgram.ComponentProperty["lbl_EditProgName" + i + ".Caption"] = szTitle + szFileName;
                m_ocbProgram.ComponentProperty["lbl_LineTxt" + i + ".Caption"] 
                    = " Line: " + (m_OCTInfoNoArray[i].OCT_ProgEditor.LineNo + 1);
                m_ocbProgram.ComponentProperty["lbl_ColumnTxt" + i + ".Caption"] 
                    = " Column: " + m_OCTInfoNoArray[i].OCT_ProgEditor.Col;
            }

        }

        private void ShowTeachInfoPanel()
        {
            if (m_ocbTeachCoord != null)
            {
                m_ocbTeachCoord.Visible = true;
                m_ocbTeachCoord.BringToFront();
                m_ocbTeachCoord.RefreshEnabled = true;
                Rectangle ClientRect = GetClientRect();
                // The panel takes the right third of the client area, widened left by 50 scaled
                // pixels. For width 800 at stretch 1: X = 533 - 50 = 483 and width = 266 + 50 =
                // 316.
                m_ocbTeachCoord.Location = new Point(ClientRect.Width * 2 / 3 -
                    (int)(50 * MMIConfig.ScreenStretch), ClientRect.Y);
                m_ocbTeachCoord.Size = new Size(ClientRect.Width / 3 +
                    (int)(50 * MMIConfig.ScreenStretch), ClientRect.Height);
                m_ocbTeachCoord.XmlDefaultSize = m_ocbTeachCoord.Size;
                m_ocbTeachCoord.LoadPage(Paths.Res.RePath(@"Screen\TxtEditor\Brw_TxtEditor_TeachCoord.xml"), true);

                // Cnc.State[72] picks the arc axis captions and the teach ArcPlane value. 18 uses
                // the XAxis and ZAxis captions, 19 uses YAxis and ZAxis, and any other value uses
                // XAxis and YAxis with ArcPlane 17.
                switch (Cnc.State[72])
                {
                    case 18:
                        {
                            m_ocbTeachCoord.ComponentProperty["Lab_ArcFirstAxis.Caption"] = ResMap.Lookup("MMI::TeachArc::XAxis");
                            m_ocbTeachCoord.ComponentProperty["Lab_ArcSecondAxis.Caption"] = ResMap.Lookup("MMI::TeachArc::ZAxis");
                            m_TeachUtil.ArcPlane = 18;
                            break;
                        }
                    case 19:
                        {
                            m_ocbTeachCoord.ComponentProperty["Lab_ArcFirstAxis.Caption"] = ResMap.Lookup("MMI::TeachArc::YAxis");
                            m_ocbTeachCoord.ComponentProperty["Lab_ArcSecondAxis.Caption"] = ResMap.Lookup("MMI::TeachArc::ZAxis");
                            m_TeachUtil.ArcPlane = 19;
                            break;
                        }
                    default:
                        {
                            m_ocbTeachCoord.ComponentProperty["Lab_ArcFirstAxis.Caption"] = ResMap.Lookup("MMI::TeachArc::XAxis");
                            m_ocbTeachCoord.ComponentProperty["Lab_ArcSecondAxis.Caption"] = ResMap.Lookup("MMI::TeachArc::YAxis");
                            m_TeachUtil.ArcPlane = 17;
                            break;
                        }
                }

                m_ocbTeachCoord.Update();
                // Teach is always bound to pane 1 and to this browser.
                m_TeachUtil.SetScreenComponent(m_OCTInfoNoArray[1].OCT_ProgEditor, m_ocbTeachCoord);
            }
        }

        private string GetFilePath()
        {
            // With one group the main page is used; otherwise the page name carries the group
            // count, for example "Brw_TxtEditor_3Axes.xml".
            if (m_nGroupCoordNum == 1)
                return @"Screen\TxtEditor\Brw_TxtEditor_Main.xml";
            return @"Screen\TxtEditor\Brw_TxtEditor_" + m_nGroupCoordNum + "Axes.xml";
        }

        #region OCText and Other Component Related Functions

        private PanelRectangle Set_OCTRect(PanelRectangle rectOCText, string szPanelName)
        {
            // Tries the user resource page first and falls back to the standard resource page when
            // the panel data there is not valid.
            rectOCText = new PanelRectangle(Paths.Res.RePath(m_szFilePath), szPanelName);

            if (!rectOCText.DataValid)
                rectOCText = new PanelRectangle(Paths.Res.Std.RePath(m_szFilePath), szPanelName);

            return rectOCText;
        }

        private OCText Init_OCTProgEditorObj(string szOCTName, OCText octProgEditor)
        {
            if (ExtCompManager.FindCompInfo(szOCTName) != null)
            {
                octProgEditor = (OCText)ExtCompManager.FindCompInfo(szOCTName).obj;
            }
            else
            {
                // A name with no registered component gets a fresh OCText that is never shown. The
                // group number is read from the name's last character, so "ScrProgramEditor_Txt2"
                // marks slot 2.
                int ngp = Convert.ToInt32(szOCTName.Substring(szOCTName.Length - 1, 1));

                m_OCTInfoNoArray[ngp].bNeverShown = true;
                octProgEditor = new OCText();
            }


            // If no component is registered, the settings below apply to a new editor that is
            // never shown.
            octProgEditor.Font = new Font(MMIConfig.ProgFontType, MMIConfig.ScrParam_ProgFontSize * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            octProgEditor.Text = "";

            octProgEditor.OnSelChanged += new EventHandler(OCT_ProgEditor_OnSelChanged);
            octProgEditor.TextChanged += new EventHandler(OCT_ProgEditor_TextChanged);

            // The configured colors are applied only when they differ from black and from (51,
            // 204, 102); otherwise the pane keeps its own colors.
            if (MMIConfig.ScrTxtEditorBackColor != Color.FromArgb(0, 0, 0))
                octProgEditor.BackColor = MMIConfig.ScrTxtEditorBackColor;

            if (MMIConfig.ScrTxtEditorForeColor != Color.FromArgb(51, 204, 102))
                octProgEditor.ForeColor = MMIConfig.ScrTxtEditorForeColor;

            // Only the pane whose name ends in "1" starts writable; every other pane starts
            // ReadOnly until it takes focus.
            if (!szOCTName.EndsWith("1"))
                octProgEditor.OpMode = OCText.EOpMode.ReadOnly;

            return octProgEditor;
        }

        private void Set_OCTProgEditable(bool bCanEdit)
        {
            for (int i = 1; i <= m_nGroupCoordNum; i++)
            {
                m_OCTInfoNoArray[i].OCT_ProgEditor.isEditable = bCanEdit;
            }
        }

        #endregion

        /// <summary>
        /// Resolve bug 3120, use this method to check visible of OCText change or not
        /// Example 4 axes, index will be:say lead = 1 is  2048, 2 is 2050, 3 is 2052
        /// This is important to make Fenu4 and Multi switch
        /// </summary>
        private int SetR21BitRule(int nR21)
        {
            int nValue = nR21;
            // Only the four listed values are mapped. Anything else is returned unchanged, so 2049
            // stays 2049, and RelayoutText then shows the split view.
            switch (nValue)
            {
                case 2050:
                    {
                        return 1;
                    }
                case 2052:
                    {
                        return 2;
                    }
                case 2056:
                    {
                        return 3;
                    }
                case 2064:
                    {
                        return 4;
                    }
                default:
                    break;
            }
            return nR21;
        }
        #endregion

        #region Enums

        /// <summary>
        /// FullScreen means one pane fills the area; SeperateScreen means all panes are shown.
        /// SetReplaceBoxPosition uses it to place the find box.
        /// </summary>
        private enum EScreenCondition
        {
            FullScreen,
            SeperateScreen,
        }
        #endregion

        #region Structs

        /// <summary>
        /// Holds one pane, its component name, its split-view rectangle, and whether no registered
        /// component was found for it.
        /// </summary>
        private struct OCTextInfo
        {
            public OCText OCT_ProgEditor;
            public string szOCT_Name;
            public bool bNeverShown;
            public PanelRectangle rectSeprate_OCT;
        }
        #endregion
    }
}
