/*
 * Runs a program monitor for two to four axis groups: it loads a browser layout, shows each
 * group's section of the executing program in a read-only text editor, plays a simulation view per
 * group, and displays feedrate, spindle, load and tool data. The constructor picks the layout path
 * and builds the sub-screens. On_Init creates the browser, the timers and the per-group editors
 * and views; On_Show registers device polling and starts the timers, and On_Hide stops them again.
 * A 100 ms timer reloads the editors when the program or its file changes and moves each cursor to
 * the executing line, while a 300 ms timer refreshes status values and breakpoint focus.
 * Breakpoint text is parsed per group and sent as a break line, using the per-group start offsets
 * saved when the files were loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    internal class Scr_MonitorS1 : ScreenBase
    {
        #region -- Variables --

        /// <summary>
        /// Per-group state for one program text view: the editor, its component name, its layout
        /// rectangle, and the write time of the file last loaded, which IsMainProgramFileModified
        /// compares against to decide on a reload.
        /// </summary>
        private struct OCTextInfo
        {
            public OCText OCT_ProgEditor;
            public string szOCT_Name;
            public PanelRectangle rectSeprate_OCT;
            public DateTime lastWriteTime;
        }
        /// <summary>
        /// Values kept in global variable 1000 through RunProgramStateFlag; its setter rejects any
        /// other value.
        /// </summary>
        private enum programSourceType { SingleProgram = 1, Worklist = 2 };

        /// <summary>
        /// Both arrays are indexed by axis group number starting at 1, with five slots so group 4
        /// still fits.
        /// </summary>
        private OCTextInfo[] m_OCTInfoNoArray = new OCTextInfo[5];
        private OCSimuView[] m_OCSInfoNoArray = new OCSimuView[5];
        /// <summary>
        /// Selected data page: 0 shows this screen's breakpoint view, 1 shows Scr_MonitorS2 and 2
        /// shows Scr_MonitorS3; DoParameterSet cycles it modulo MAXPAGENUM.
        /// </summary>
        private int m_nMonDataCurPage;
        /// <summary>
        /// Line where group 1 starts in the loaded file, read from its $1 marker;
        /// UpdateAxesGroupProgramCursor adds it to group 1's polled line only.
        /// </summary>
        private int m_nStartLineNo;
        private readonly int MAXPAGENUM = 3;

        /// <summary>
        /// Captured once at construction; polling registration and the status refresh loop over
        /// this copy, while other loops read CurrGpNum each time.
        /// </summary>
        private int m_nGroupCoordNum = Machine.AxesGroup.CurrGpNum;
        private OCBrowser m_ocbMonStatus;
        private Timer m_tmr100ms;
        private Timer m_tmr300ms;
        private bool m_isToolWearVisible;

        /// <summary>
        /// Group number of the breakpoint input box that last had focus, set by OnFocusChanged and
        /// ChangeBPFocusBySelectGp and used by SetBreakPointFocus.
        /// </summary>
        private int m_nBPInputFoucsIndex = 1;
        /// <summary>
        /// Set by SimuErr so that only the first simulation alarm is raised; LoadOCTextFile clears
        /// it after each reload.
        /// </summary>
        private bool m_bPopAlarmYet = false;

        /// <summary>
        /// True while ShowBPLabel or HideBPLabel change visibility, so focus changes arriving
        /// meanwhile leave m_nBPInputFoucsIndex alone.
        /// </summary>
        private bool m_bDuringBPShowHide = false;
        /// <summary>
        /// Last group-selection state seen; ChangeBPFocusBySelectGp does nothing until the polled
        /// value differs from it.
        /// </summary>
        private int m_nKeepK28 = 0;

        /// <summary>
        /// Layout file path, set by SetBrowserXML for 2, 3 or 4 groups and left empty otherwise.
        /// </summary>
        private string m_szMonSTDData_XML = "";
        /// <summary>
        /// True after a zoom frame is toggled on a simulation view, so SetChildFocus focuses that
        /// view instead of the status browser.
        /// </summary>
        private bool m_bSimuWork = false;
        /// <summary>
        /// Last settings snapshot from GetSimuSetting; isSimuSettingChange compares against it and
        /// replaces it on a difference.
        /// </summary>
        private int[] m_nSimuSettingValBakArray;
        /// <summary>
        /// Start-line offset of each group within the program, indexed by group minus one;
        /// LoadFiles fills it and BPSearchProc adds it when turning editor lines into break lines.
        /// </summary>
        private int[] m_iAxesGroupStartLineNo = new int[4];
        /// <summary>
        /// Snapshot size: the 14 registry entries plus the 1 state entry below give 15 slots.
        /// </summary>
        private readonly int MAX_SIMUSETTINGITEM = 15;

        /// <summary>
        /// Write time of the simulated program at its last play; isSimuProgramModified compares the
        /// current time against it.
        /// </summary>
        private DateTime m_SimuLastWriteTime;
        /// <summary>
        /// Registry entries stored in snapshot slots 0 to 13 in list order; 4030 to 4038 are also
        /// read directly for the simulation mode and margins.
        /// </summary>
        private readonly int[] m_nLRegListArray = new int[]
        {
            4000, 4001, 4002, 4003, 4008,                       // 模擬設定
            4030, 4031, 4032, 4033, 4034, 4035, 4036, 4037, 4038 // 模擬視窗
        };
        /// <summary>
        /// State entries stored after the registry entries, here at slot 14.
        /// </summary>
        private readonly int[] m_nKStateListArray = new int[]
        {
            13,
        };

        private Scr_MonitorS2 m_scrMonitorS2;
        private Scr_MonitorS3 m_scrMonitorS3;
        /// <summary>
        /// Sub-screen currently shown over this page, or null on page 0; hidden before another page
        /// is shown and on hide.
        /// </summary>
        private ScreenBase m_scrActive;

        #endregion

        #region -- API Variable --

        /// <summary>
        /// Run source in global variable 1000: 1 for a single program, 2 for a worklist.
        /// </summary>
        private int RunProgramStateFlag
        {
            get
            {
                // A Vacant poll result is not converted; the getter falls back to SingleProgram
                // instead.
                object val = Cnc.GlobalVar.Polling(1000);
                if (val.GetType() != typeof(Vacant))
                    return Convert.ToInt32(val);
                return (int)programSourceType.SingleProgram;
            }
            set
            {
                // Any value other than 1 or 2 is ignored without notice.
                if (value == (int)programSourceType.SingleProgram || value == (int)programSourceType.Worklist)
                    Cnc.GlobalVar[1000] = value;
            }
        }

        /// <summary>
        /// Program shown in the editors: the worklist entry when a worklist runs and operating mode
        /// is not 3 (MDI per the inline note), otherwise group 1's executing program.
        /// </summary>
        private string CurrentProgramName
        {
            get
            {
                // 檢查是否是worklist執行，而且cnc mode不在MDI
                if (RunProgramStateFlag == (int)programSourceType.Worklist && Cnc.State.Polling(KState.EOperating_Mode) != 3)
                    return WorklistProgName;

                return Cnc.State.CurrentExeProgram(1);
            }
        }
        /// <summary>
        /// Same rule as CurrentProgramName but falls back to group 1's main program;
        /// isNeedRedrawOCSimu compares the simulation's program path against it.
        /// </summary>
        private string CurrentSimuProgName
        {
            get
            {
                // 檢查是否是worklist執行，而且cnc mode不在MDI
                if (RunProgramStateFlag == (int)programSourceType.Worklist && Cnc.State.Polling(KState.EOperating_Mode) != 3)
                    return WorklistProgName;

                return Cnc.State.MainProgram(1);
            }
        }

        /// <summary>
        /// Reads the string in global variable 1001 plus ten times the record index.
        /// </summary>
        private string WorklistProgName
        {
            get
            {
                // For example record 2 reads variable 1021; a record of -1 takes the index from
                // global variable 909 instead.
                if (CurrentWorkRecord == -1)
                    return Cnc.GlobalVar.GetString(1001 + Convert.ToInt32(Cnc.GlobalVar.Polling(909)) * 10);
                else
                    return Cnc.GlobalVar.GetString(1001 + CurrentWorkRecord * 10);
            }
        }

        /// <summary>
        /// Current worklist record in global variable 910; -1 is accepted and makes
        /// WorklistProgName use variable 909.
        /// </summary>
        private int CurrentWorkRecord
        {
            get
            {
                return Convert.ToInt32(Cnc.GlobalVar.Polling(910));
            }
            set
            {
                // Values below -1 are ignored.
                if (value >= -1)
                    Cnc.GlobalVar[910] = value;
            }
        }
        #endregion

        #region -- Public function . structure --
        /// <summary>
        /// Order matters: SetBrowserXML sets the layout path before anything loads, and
        /// CreateScreen builds the sub-screens that On_Init later adds as controls.
        /// </summary>
        public Scr_MonitorS1()
        {
            SetBrowserXML();
            InitFenuActionDic();
            CreateScreen();
            // LoadScreen runs only for two or more groups; with one group no layout path was
            // chosen.
            if (Machine.AxesGroup.CurrGpNum > 1)
            {
                LoadScreen();
            }
        }
        #endregion

        #region -- Event --

        /// <summary>
        /// Reverses On_Show: hides any sub-page, stops device polling, both timers and browser
        /// refresh, and clears the zoom focus flag.
        /// </summary>
        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            if (m_scrActive != null)
            {
                SubScreenHide(m_scrActive); m_scrActive = null;
            }

            UnRegisterPollingDevice();
            m_tmr100ms.Enabled = false;
            m_tmr300ms.Enabled = false;
            m_ocbMonStatus.RefreshEnabled = false;
            m_bSimuWork = false;
        }

        protected internal override void On_KeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// The active sub-page gets focus first; otherwise the zoomed simulation view or the status
        /// browser.
        /// </summary>
        protected internal override void SetChildFocus()
        {
            if (m_scrActive != null)
            {
                m_scrActive.SetChildFocus();
                return;
            }

            // The index R21 is used without checking its range or whether the view exists. R21 = 0
            // is treated as group 1, as in DoRunZoom.
            if (m_bSimuWork)
            {
                int nCoordID = Cnc.PLC.RRegister.Polling(21);
                if (nCoordID == 0) nCoordID = 1;
                m_OCSInfoNoArray[nCoordID].Focus();
            }
            else
                m_ocbMonStatus.Focus();
        }

        #endregion

        #region -- Basic Information --
        /// <summary>
        /// Binds each function-key action name to its handler in this screen.
        /// </summary>
        private void InitFenuActionDic()
        {
            #region Member Variable Initialization
            AddAction("ShowMenuRun", ShowMenuRunS1);
            AddAction("DoParameterSet", DoParameterSet);
            AddAction("ShowMenuToolSet", ShowMenuToolSet);
            AddAction("ShowMenuToolSetWithoutShift", ShowMenuToolSetWithoutShift);
            AddAction("DoHideToolWear", DoHideToolWearS1);
            AddAction("InvertShowToolWear", InvertToolWearS1);
            AddAction("DoRunZoom", DoRunZoom);
            AddAction("DoRunReset", DoResetZoom);
            AddAction("ReloadProgAndSimu", ReloadProgAndSimu);
            AddAction("DoRecord", DoRecord);
            AddAction("EscapeRunZoom", EscapeRunZoom);
            #endregion
        }

        /// <summary>
        /// Picks the layout by group count, e.g. three groups give Brw_MonitorS1_Main_3Axes.xml
        /// under Screen\MonitorS1.
        /// </summary>
        private void SetBrowserXML()
        {
            int _nAxesGpNum = Machine.AxesGroup.CurrGpNum;
            // Fewer than two or more than four groups leave the path empty.
            if (_nAxesGpNum < 2 || _nAxesGpNum > 4) return;
            m_szMonSTDData_XML = Paths.Res.RePath("Screen\\MonitorS1\\Brw_MonitorS1_Main_" + _nAxesGpNum.ToString() + "Axes.xml");
        }

        /// <summary>
        /// Builds the list of device values the browser needs and registers it under the browser's
        /// handle; outside TCP mode nothing is registered.
        /// </summary>
        protected override void RegisterPollingDevice()
        {
            if (!OcApiTCP.IsTCPMode()) return;

            List<CncDeviceObject> AMList = new List<CncDeviceObject>();
            // Per group: feedrate items 40 and 41, register 525 + 10 × (group − 1), and spindle
            // items 1822, 1823, 1616 and 1618; for group 3 the register is 545, the same one
            // RefershTcode reads.
            for (int i = 1; i <= m_nGroupCoordNum; i++)
            {
                AMList.Add(new CncDeviceObject(EDevice_Type.eFeedrate, 40, (byte)i));
                AMList.Add(new CncDeviceObject(EDevice_Type.eFeedrate, 41, (byte)i));
                AMList.Add(new CncDeviceObject(EDevice_Type.eRRegister, 525 + 10 * (i - 1)));
                AMList.Add(new CncDeviceObject(EDevice_Type.eSpindle, 1822, (byte)i));
                AMList.Add(new CncDeviceObject(EDevice_Type.eSpindle, 1823, (byte)i));
                AMList.Add(new CncDeviceObject(EDevice_Type.eSpindle, 1616, (byte)i));
                AMList.Add(new CncDeviceObject(EDevice_Type.eSpindle, 1618, (byte)i));

            }
            // Three registers shared by all groups are added once after the loop.
            AMList.Add(new CncDeviceObject(EDevice_Type.eRRegister, 1010));
            AMList.Add(new CncDeviceObject(EDevice_Type.eRRegister, 1011));
            AMList.Add(new CncDeviceObject(EDevice_Type.eRRegister, 18));
            // Registration uses the browser's handle, so On_Init must have created the browser
            // first.
            Cnc.RegisterDeviceBuffer(m_ocbMonStatus.Handle, AMList);
            m_ocbMonStatus.RegisterPageUpdateInfo();
        }

        /// <summary>
        /// Mirrors RegisterPollingDevice and likewise does nothing outside TCP mode.
        /// </summary>
        protected override void UnRegisterPollingDevice()
        {
            if (!OcApiTCP.IsTCPMode()) return;
            Cnc.UnRegisterDeviceBuffer(m_ocbMonStatus.Handle);
        }

        /// <summary>
        /// Runs after the constructor, so the layout path and both sub-screens already exist; the
        /// timers are created disabled and On_Show starts them.
        /// </summary>
        protected override void On_Init()
        {
            m_tmr100ms = new Timer();
            m_tmr300ms = new Timer();
            m_ocbMonStatus = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbMonStatus);
            m_ocbMonStatus.ScreenStretchType = (int)MMIConfig.ScreenStretchType;

            // Fixed 800 × 470 design size, scaled through ReLayout.
            m_ocbMonStatus.Location = ReLayout.Point(0, 0);
            m_ocbMonStatus.Size = ReLayout.Size(800, 470);
            m_ocbMonStatus.RefreshEnabled = false;
            m_ocbMonStatus.Visible = true;

            // These events drive breakpoint input: OnRequestEdit blocks edits while busy,
            // OnFocusChanged remembers the box, OnEditorClose runs the search.
            m_ocbMonStatus.OnEditorClose += new OCBrowser.EditorCloseEventHandler(m_ocbMonStatus_OnEditorClose);
            m_ocbMonStatus.OnRequestEdit += new OCBrowser.RequestEditEventHandler(m_ocbMonStatus_OnRequestEdit);
            m_ocbMonStatus.OnFocusChanged += new OCBrowser.BrowserEventHandler(m_ocbMonStatus_OnFocusChanged);
            m_ocbMonStatus.CountRefresh = AutoTest.RefreshCountEnabled;
            m_ocbMonStatus.CountStorage = 20013;

            m_tmr100ms.Enabled = false;
            m_tmr100ms.Interval = 100;
            m_tmr100ms.Tick += new EventHandler(tmr_100ms_Tick);

            m_tmr300ms.Enabled = false;
            m_tmr300ms.Interval = 300;
            m_tmr300ms.Tick += new EventHandler(tmr_300ms_Tick);
            #region Screen Add
            // The sub-screens become child controls here; SwitchSubDataPage shows and hides them.
            Controls.Add(m_scrMonitorS2);
            Controls.Add(m_scrMonitorS3);
            #endregion
            // The page loads before InitialOCText and InitialOCSimu, which read panel rectangles
            // from the same layout file and look up the editor and simulation components by name.
            m_ocbMonStatus.LoadPage(m_szMonSTDData_XML, true);
            //Register CncModeChanged event
            Sys.CncEvent.CncModeChanged += new EventHandler(On_CncModeChanged);

            InitialOCText();
            InitialOCSimu();
        }

        /// <summary>
        /// 畫面要顯示後要做的。
        /// </summary>
        protected override void On_Show()
        {
            // Order matters: breakpoint labels are shown and focused, polling registered and
            // timers started before the simulation is replayed and browser refresh resumed.
            PutMainTitle("STR::Fenu::Main::MenuRun");

            // Lathes hide the D and H offset fields; mills disable and hide the delta angle key.
            if (Machine.isLathe) HideDHInfo();
            if (Machine.isMill)
            {
                SetFenuButton("SetDeltaAngle", EBtn.Disable);
                SetFenuButton("SetDeltaAngle", EBtn.Invisible);
            }
            ShowBPLabel();
            SetBreakPointFocus();
            RegisterPollingDevice();
            m_tmr100ms.Enabled = true;
            m_tmr300ms.Enabled = true;
            // Replays only when the program, its file time or the settings changed since the last
            // play.
            SetSimuParamAndPlay();
            m_ocbMonStatus.RefreshEnabled = true;

            // Brings each group's editor to the front; the first group without a simulation view
            // ends On_Show here, skipping the program load below.
            for (int CoordID = 1; CoordID <= Machine.AxesGroup.CurrGpNum; CoordID++)
            {
                if (m_OCSInfoNoArray[CoordID] == null) return;
                m_OCTInfoNoArray[CoordID].OCT_ProgEditor.BringToFront();
            }

            // The displayed program must exist, and group 1's main program must have sections for
            // every group, before the editors load and the data page is restored.
            string szCurrentProgramPath = Paths.CncDir.PollingCurMainProgNC + "\\" + CurrentProgramName;
            if (!File.Exists(szCurrentProgramPath)) return;
            string mainProgPath = Paths.CncDir.PollingCurMainProgNC + "\\" + Cnc.State.MainProgram(1);
            if (!NcFile.isFitAxesGpNumber(mainProgPath))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AssignMain::IsNotFirAxesGroup"));
                return;
            }
            // False reloads only when the file changed or the editor shows another file.
            LoadOCTextFile(false);
            SwitchSubDataPage();
        }
        #endregion

        #region -- Initiation --

        /// <summary>
        /// For each group from 1, reads the Pan_RunProgram_n rectangle and binds the OCTextn
        /// component to that group's slot.
        /// </summary>
        private void InitialOCText()
        {
            for (int CoordID = 1; CoordID <= m_nGroupCoordNum; CoordID++)
            {
                m_OCTInfoNoArray[CoordID].szOCT_Name = "OCText" + CoordID.ToString();

                #region Panel
                m_OCTInfoNoArray[CoordID].rectSeprate_OCT = Set_OCTRect(m_OCTInfoNoArray[CoordID].rectSeprate_OCT, "Pan_RunProgram_" + CoordID.ToString());
                #endregion

                #region OCBrowser
                m_OCTInfoNoArray[CoordID].OCT_ProgEditor = Init_OCTProgEditorObj(m_OCTInfoNoArray[CoordID].szOCT_Name, m_OCTInfoNoArray[CoordID].OCT_ProgEditor);
                m_OCTInfoNoArray[CoordID].OCT_ProgEditor.HScrollBarVisible = false;
                #endregion
            }
        }

        /// <summary>
        /// Starts at 0 and skips every index whose Pan_RunSimulation_n panel is not valid, so only
        /// groups with a panel get a view.
        /// </summary>
        private void InitialOCSimu()
        {
            for (int CoordID = 0; CoordID <= Machine.AxesGroup.CurrGpNum; CoordID++)
            {
                PanelRectangle m_rectSimu = new PanelRectangle(m_szMonSTDData_XML, "Pan_RunSimulation_" + CoordID.ToString());
                if (!m_rectSimu.DataValid) continue;

                // When no component of that name is registered, the slot keeps its previous value.
                m_OCSInfoNoArray[CoordID] = Init_OCSProgEditorObj("OCSimu" + CoordID.ToString(), m_OCSInfoNoArray[CoordID]);
                m_OCSInfoNoArray[CoordID].Location = ReLayout.Point(m_rectSimu.Left, m_rectSimu.Top);
                m_OCSInfoNoArray[CoordID].Size = ReLayout.Size(m_rectSimu.Width, m_rectSimu.Height);
                m_OCSInfoNoArray[CoordID].BorderStyle = m_rectSimu.PanelBorder;
                // Alarm pop-ups are wired only when the configuration enables them.
                if (MMIConfig.isAlarmPopup)
                    m_OCSInfoNoArray[CoordID].OnAlarm += new EventHandler(SimuErr);
            }
            // Takes the baseline snapshot, so the first isSimuSettingChange call compares against
            // the settings at start-up.
            m_nSimuSettingValBakArray = GetSimuSetting();
        }
        #endregion

        #region -- Initial window
        /// <summary>
        /// Sub-screens forward their input-line and browser-action requests through this screen's
        /// raise methods.
        /// </summary>
        private void CreateScreen()
        {            
            #region Screen Creation
            m_scrMonitorS2 = new Scr_MonitorS2();
            m_scrMonitorS3 = new Scr_MonitorS3();
            #endregion

            #region Event Registration
            m_scrMonitorS3.DoReadInput += RaiseReadInputLine;
            m_scrMonitorS2.DoReadInput += RaiseReadInputLine;
            m_scrMonitorS2.DoBrowserAction += RaiseBrowserAction;
            m_scrMonitorS3.DoBrowserAction += RaiseBrowserAction;
            #endregion

            ScreenName = "MonitorS1";
            m_szHelpFile = "Monitor";
        }
        #endregion

        #region -- Fenu Action --

        /// <summary>
        /// Raises the screen switch, reopens the tool-set view if tool wear was showing, and
        /// switches the function keys to the multi-run type.
        /// </summary>
        private void ShowMenuRunS1(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            if (m_isToolWearVisible)
                RaiseBrowserAction(this, new ActionEventArgs("ShowMenuToolSet"));
            CustomApi.ChangeFenuDependOnType("MultiRun", 0);
        }

        /// <summary>
        /// Cycles the data page; if tool wear is showing, returns to the previous screen and
        /// toggles the flag off first.
        /// </summary>
        private void DoParameterSet(object sender, EventArgs e)
        {
            if (m_isToolWearVisible)
            {
                RaiseBackPreScreen();
                InvertToolWearS1(sender, e);
            }
            // With MAXPAGENUM 3, page 2 becomes (2 + 1) % 3 = 0.
            m_nMonDataCurPage = (m_nMonDataCurPage + 1) % MAXPAGENUM;
            SwitchSubDataPage();
        }

        /// <summary>
        /// On the newer interface the tool wear flag chooses between opening the tool-set view and
        /// going back; otherwise it is always opened. Mills also shift to the wear view.
        /// </summary>
        private void ShowMenuToolSet(object sender, EventArgs e)
        {
            if (Machine.isNewMMI)
            {
                if (m_isToolWearVisible)
                {
                    if (Machine.isLathe)
                    {
                        RaiseBrowserAction(this, new ActionEventArgs("ShowMenuToolSetWithoutFenuLathe"));
                    }
                    else
                    {
                        RaiseBrowserAction(this, new ActionEventArgs("ShowMenuToolSetWithoutFenuMill"));
                        RaiseBrowserAction(this, new ActionEventArgs("ShiftToolWearMill"));
                    }
                }
                else RaiseBackPreScreen();
            }
            else
            {
                if (Machine.isLathe)
                {
                    RaiseBrowserAction(this, new ActionEventArgs("ShowToolOffsetLastTimeUsed"));
                }
                else
                {
                    RaiseBrowserAction(this, new ActionEventArgs("ShowMenuToolSetMill"));
                    RaiseBrowserAction(this, new ActionEventArgs("ShiftToolWearMill"));
                }
            }
        }
        /// <summary>
        /// Opens the lathe or mill tool-set view without shifting to the wear view.
        /// </summary>
        private void ShowMenuToolSetWithoutShift(object sender, EventArgs e)
        {
            if (Machine.isLathe)
            {
                RaiseBrowserAction(this, new ActionEventArgs("ShowMenuToolSetLathe"));
            }
            else
            {
                RaiseBrowserAction(this, new ActionEventArgs("ShowMenuToolSetMill"));
            }
        }

        /// <summary>
        /// Tool wear visibility changes only through this action, InvertToolWearS1 and
        /// DoParameterSet.
        /// </summary>
        private void DoHideToolWearS1(object sender, EventArgs e)
        {
            m_isToolWearVisible = false;
        }

        private void InvertToolWearS1(object sender, EventArgs e)
        {
            m_isToolWearVisible = !m_isToolWearVisible;
        }

        /// <summary>
        /// Replays the simulation if needed, then forces the editors to reload after checking that
        /// the program exists and fits the group count.
        /// </summary>
        private void ReloadProgAndSimu(object sender, EventArgs e)
        {
            SetSimuParamAndPlay();
            string szFullPath = Paths.CncDir.PollingCurMainProgNC + "\\" + CurrentProgramName;
            if (!File.Exists(szFullPath))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Msg_FileNotFound"));
                return;
            }
            // A program without sections for every group shows a message and leaves the editors as
            // they were.
            if (!NcFile.isFitAxesGpNumber(szFullPath))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AssignMain::IsNotFirAxesGroup"));
                return;
            }
            for (int CoordID = 1; CoordID <= Machine.AxesGroup.CurrGpNum; CoordID++)
                m_OCTInfoNoArray[CoordID].OCT_ProgEditor.BringToFront();
            LoadOCTextFile(true);
        }

        /// <summary>
        /// Asks for confirmation before starting record mode on the current program; nothing starts
        /// without an assigned program.
        /// </summary>
        private void DoRecord(object sender, EventArgs e)
        {
            string _Message = "";
            if (CurrentProgramName.Length == 0)
            {
                _Message = ResMap.Lookup("MMI::Common::MainProgNotAssign");
                ShowMessageBox.Show(_Message, ResMap.Lookup("MMI::Common::Hint"));
                return;
            }

            _Message = ResMap.Lookup("MMI::HPM::CheckHPM") + " " + CurrentProgramName + " " + ResMap.Lookup("MMI::HPM::CheckHPM2");
            DialogResult _Result = ShowMessageBox.Show(_Message, ResMap.Lookup("MMI::Common::Hint"), Frm_MMIMessageBox.InputButton.OKCancel);

            // Any result other than OK cancels.
            if (_Result != DialogResult.OK) return;

            Cnc.RecordModeStart();
        }

        /// <summary>
        /// Sets each existing view's grid unit from the metric state (0 gives millimetres, any
        /// other value inches) and plays it again.
        /// </summary>
        private void EscapeRunZoom(object sender, EventArgs e)
        {
            for (int i = 1; i <= Machine.AxesGroup.CurrGpNum; i++)
            {
                if (m_OCSInfoNoArray[i] != null)
                {
                    if (Cnc.State.Polling(KState.EMetric) == 0)
                        m_OCSInfoNoArray[i].GridUnitMode = OCSimuView.EGridUnitMode.gum_mm;
                    else
                        m_OCSInfoNoArray[i].GridUnitMode = OCSimuView.EGridUnitMode.gum_inch;
                    m_OCSInfoNoArray[i].Play();
                }
            }
        }
        #endregion

        #region -- On Timer --
        /// <summary>
        /// Fast cycle: reloads the editors when needed, then moves each group's cursor to its
        /// executing line.
        /// </summary>
        private void tmr_100ms_Tick(object sender, EventArgs e)
        {
            LoadOCTextFile(false);
            for (int CoordID = 1; CoordID <= Machine.AxesGroup.CurrGpNum; CoordID++)
                UpdateAxesGroupProgramCursor(CoordID, m_OCTInfoNoArray[CoordID].OCT_ProgEditor);
        }

        /// <summary>
        /// Slow cycle: feedrate, spindle and load values, tool numbers, then breakpoint focus after
        /// a group-selection change.
        /// </summary>
        private void tmr_300ms_Tick(object sender, EventArgs e)
        {
            RefershFeedrateAndSpindle();
            RefershTcode();
            ChangeBPFocusBySelectGp();
        }
        #endregion


        #region -- On Brw Event --
        /// <summary>
        /// 在編輯斷點前，先檢查機床是否在運行中，若是的話則不允許編輯斷點
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_ocbMonStatus_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            // Only breakpoint boxes are guarded; while busy the edit is marked handled, a message
            // shown and the shared input box cleared.
            if (m_szFocusComponent.StartsWith("Inp_NLabelValue") &&
                Machine.Status.isBusy)
            {
                e.bHandled = true;
                ShowMessageBox.Show(ResMap.Lookup("MMI::Common::RunnungCannotInp"), ResMap.Lookup("MMI::WorkPieceLathe::ConfirmTitle"));
                Sys.BackgndBrowser.ComponentProperty["Inl_Inputbox.Value"] = ""; //把inplabel內容清除
            }
        }
        private void m_ocbMonStatus_OnEditorClose(object sender, OCBrowser.EditorCloseEventArgs e)
        {
            string szInputString;
            int nInputLabelNum = 0;
            // Acts only while visible and for a breakpoint box.
            if (this.Visible == false)
                return;
            if (!m_szFocusComponent.StartsWith("Inp_NLabelValue_"))
                return;
            szInputString = m_ocbMonStatus.ComponentProperty[m_szFocusComponent + ".Value"].Trim();
            // Only the last character is parsed as the group, e.g. Inp_NLabelValue_2 gives 2, so
            // group numbers are single digits.
            nInputLabelNum = Num.FastIntParse(m_szFocusComponent.Substring(m_szFocusComponent.Length - 1, 1));
            // Nothing happens when group 1 has no executing program or the trimmed input is empty.
            if (Cnc.State.CurrentExeProgram(1).Length == 0 ||
                szInputString.Length == 0)
                return;
            DoBPHandler(szInputString, nInputLabelNum);
        }
        /// <summary>
        /// 紀錄現在輸入斷點的inputlabel是哪個group的。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_ocbMonStatus_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            // Substring(16) takes what follows the 16-character prefix Inp_NLabelValue_, e.g. 3; a
            // suffix that is not a number throws and the catch leaves the index unchanged.
            String szComponentName = "";
            try
            {
                szComponentName = e.ComponentName;
                if (szComponentName.StartsWith("Inp_NLabelValue_") && (!m_bDuringBPShowHide))
                {
                    String szIndex = szComponentName.Substring(16);
                    m_nBPInputFoucsIndex = Convert.ToInt32(szIndex);
                }
            }
            catch { }
        }
        #endregion

        #region -- BreakPoint Method --
        /// <summary>
        /// Turns one group's breakpoint text into a file line and sends it. Accepted forms: N plus
        /// a sequence number, L plus a line number, a bare non-negative number as a line number, or
        /// other text searched forward from the line after the cursor. Errors go to szErrMsg and
        /// nothing is sent.
        /// </summary>
        private void BPSearchProc(int nAxesGroup, string szContent, ref string szErrMsg)
        {
            string szFirstCharacter, szMainContent;
            int nContent = 0;                   //content without first alphbate
            int nLineFound = 0;

            if (String.IsNullOrEmpty(szContent)) return;
            szFirstCharacter = szContent.Substring(0, 1);
            // The N form sends the sequence number with the line; the other forms send -1 in its
            // place.
            if (Str.Equ(szFirstCharacter, "N", true))
            {
                szMainContent = szContent.Substring(1, szContent.Length - 1);
                nContent = Num.FastIntParse(szMainContent);
                // Sequence numbers below 1, including text that parses to 0, are rejected.
                if (nContent < 1)
                {
                    szErrMsg = ResMap.Lookup("MMI::Message::Prog" + nAxesGroup.ToString() + "InvalidDataInput") + "\n";
                    return;
                }
                nLineFound = m_OCTInfoNoArray[nAxesGroup].OCT_ProgEditor.FindNCode(nContent);
                if (nLineFound < 0)
                {
                    szErrMsg = ResMap.Lookup("MMI::BreakPoint::Prog" + nAxesGroup.ToString() + "SearchNoFind") + "\n";
                    return;
                }
                if (nAxesGroup > 1) nLineFound = nLineFound + m_iAxesGroupStartLineNo[nAxesGroup - 1];
                Cnc.PutBreakLineNo(nAxesGroup, nContent, nLineFound + 1);
                return;
            }
            else if (Str.Equ(szFirstCharacter, "L", true))
            {
                // L5 gives index 4 plus the group's offset; unlike the N and search forms, group
                // 1's offset is added too.
                szMainContent = szContent.Substring(1, szContent.Length - 1);
                nContent = Num.FastIntParse(szMainContent);
                nLineFound = nContent - 1 + m_iAxesGroupStartLineNo[nAxesGroup - 1];
            }
            else if (Num.isNonNegativeInt(szContent))
            {
                nContent = Num.FastIntParse(szContent);
                nLineFound = nContent - 1 + m_iAxesGroupStartLineNo[nAxesGroup - 1];
            }
            else
            {
                // Positions are handled as line × 256 plus a column, so (LineNo + 1) × 256 starts
                // the search at the start of the next line, with Int32.MaxValue as the end bound.
                int nCursorPos = m_OCTInfoNoArray[nAxesGroup].OCT_ProgEditor.Find(szContent, (m_OCTInfoNoArray[nAxesGroup].OCT_ProgEditor.LineNo + 1) * 256, Int32.MaxValue);
                if (nCursorPos < 0)
                {
                    szErrMsg = ResMap.Lookup("MMI::Program::Prog" + nAxesGroup.ToString() + "SearchNotFound") + "\n";
                    return;
                }
                nLineFound = nCursorPos / 256;   //cur line number
                if (nAxesGroup > 1) nLineFound = nLineFound + m_iAxesGroupStartLineNo[nAxesGroup - 1];
            }
            // The line index is 0-based here, so one is added before sending.
            Cnc.PutBreakLineNo(nAxesGroup, -1, nLineFound + 1); //Break point asgn val is line no
        }

        /// <summary>
        /// Handles text typed in a breakpoint box. Slash-separated text gives one part per group in
        /// group order; plain text starting with N goes to every selected group; other plain text
        /// goes to the box's group. All errors are shown together afterwards.
        /// </summary>
        private void DoBPHandler(string szInputString, int nInputLabelNum)
        {
            int nGroupSelected = Cnc.State.Polling(KState.EChangeAxisGroup_State); // select cnc group index
            // One error slot per group at index group − 1, started empty so the final join skips
            // unused slots.
            string[] szErrMsgArr = new string[Machine.AxesGroup.CurrGpNum];
            string[] szInputStringArr;
            string szPopErrMsg = "";

            for (int i = 1; i <= Machine.AxesGroup.CurrGpNum; i++)
                szErrMsgArr[i - 1] = "";
            if (szInputString.IndexOf("/") >= 0)
            {
                szInputStringArr = szInputString.Split('/');
                // The number of parts must equal the group count, e.g. "/N20" has two parts and
                // suits two groups; an empty part leaves that group alone.
                if (szInputStringArr.Length != Machine.AxesGroup.CurrGpNum)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Message::FormatError"), ResMap.Lookup("MMI::BreakPoint::SearchNoFind::Title"), Frm_MMIMessageBox.InputButton.OK);
                    return;
                }
                for (int i = 1; i <= szInputStringArr.Length; i++)
                {
                    // Each part is copied back into its group's box, an empty part as a single
                    // space.
                    if (szInputStringArr[i - 1].Length == 0)
                        m_ocbMonStatus.ComponentProperty["Inp_NLabelValue_" + i.ToString() + ".Value"] = " ";
                    else
                        m_ocbMonStatus.ComponentProperty["Inp_NLabelValue_" + i.ToString() + ".Value"] = szInputStringArr[i - 1];
                }
                // The search runs only after the user confirms the wait prompt; Cancel sets no
                // breakpoint.
                if (ShowMessageBox.Show(ResMap.Lookup("MMI::BreakPoint::SearchWait"), ResMap.Lookup("MMI::Run::Title"), Frm_MMIMessageBox.InputButton.OKCancel) == DialogResult.Cancel)
                    return;

                for (int i = 1; i <= szInputStringArr.Length; i++)
                {
                    if (szInputStringArr[i - 1].Length != 0)
                        BPSearchProc(i, szInputStringArr[i - 1], ref szErrMsgArr[i - 1]);
                }
            }
            else
            {
                if (ShowMessageBox.Show(ResMap.Lookup("MMI::BreakPoint::SearchWait"), ResMap.Lookup("MMI::Run::Title"), Frm_MMIMessageBox.InputButton.OKCancel) == DialogResult.Cancel)
                    return;
                // An N search goes to each selected group; e.g. selection state 6 (bits 1 and 2)
                // selects groups 1 and 2.
                if (Str.Equ(szInputString.Substring(0, 1), "N", true))
                {
                    for (int i = 1; i <= Machine.AxesGroup.CurrGpNum; i++)
                    {
                        if (isSelectGroup(nGroupSelected, i))
                            BPSearchProc(i, szInputString, ref szErrMsgArr[i - 1]);
                    }
                }
                else
                    BPSearchProc(nInputLabelNum, szInputString, ref szErrMsgArr[0]);
            }
            // Error texts are joined in group order, each already ending with a newline.
            for (int i = 1; i <= Machine.AxesGroup.CurrGpNum; i++)
            {
                if (szErrMsgArr[i - 1].Length != 0) szPopErrMsg = szPopErrMsg + szErrMsgArr[i - 1];
            }
            if (szPopErrMsg.Length != 0)
            {
                ShowMessageBox.Show(szPopErrMsg, ResMap.Lookup("MMI::BreakPoint::SearchNoFind::Title"), Frm_MMIMessageBox.InputButton.OK);
            }
            // Focus returns to the active view after the search.
            SetChildFocus();
        }
        #endregion

        #region -- Helper function ---
        /// <summary>
        /// Loads each group's section of the current program into its editor. Called from the 100
        /// ms timer, on show, on mode change and on reload.
        /// </summary>
        private void LoadOCTextFile(bool bMustReload)
        {
            // Nothing loads before the screen is loaded.
            if (this.Loaded == false)
                return;
            // Without a forced reload, loading happens only when a group's file time changed or
            // group 1's editor shows another file.
            if (IsMainProgramFileModified() == false &&
                IsOCTextFile_EqualTo_CurrentProgram() &&
                bMustReload == false)
                return;
            // No program name means nothing to load.
            if (CurrentProgramName.Length == 0)
                return;

            for (int CoordID = 1; CoordID <= Machine.AxesGroup.CurrGpNum; CoordID++)
            {
                string szCurProgName = Cnc.State.CurrentExeProgram(CoordID);
                // The write time is saved before loading, so the next change check compares
                // against this load.
                m_OCTInfoNoArray[CoordID].lastWriteTime = GetProgramModifiedTime(Paths.CncDir.PollingCurMainProgNC + "\\" + szCurProgName);
                LoadFiles(CoordID, GetFilePath(CoordID), szCurProgName);
            }
            // Clearing this lets the next simulation alarm be raised again.
            m_bPopAlarmYet = false;
        }

        /// <summary>
        /// Returns the polled current main program folder when the group's file is there, otherwise
        /// the NC folder, also when it is in neither.
        /// </summary>
        private string GetFilePath(int nAsexGp)
        {
            string szCurrentProgram = Cnc.State.CurrentExeProgram(nAsexGp);

            if (File.Exists(Paths.CncDir.PollingCurMainProgNC + "\\" + szCurrentProgram))
                return Paths.CncDir.PollingCurMainProgNC;
            if (File.Exists(Paths.CncDir.NC + "\\" + szCurrentProgram))
                return Paths.CncDir.NC;
            return Paths.CncDir.NC;
        }

        /// <summary>
        /// Hides the current sub-page, then shows the page selected by m_nMonDataCurPage.
        /// </summary>
        private void SwitchSubDataPage()
        {
            if (m_scrActive != null) { SubScreenHide(m_scrActive); m_scrActive = null; }
            switch (m_nMonDataCurPage)
            {
                // With three or more groups, breakpoint labels are shown on page 0 and hidden on
                // pages 1 and 2.
                case 0:
                    if (Machine.AxesGroup.CurrGpNum >= 3)
                        ShowBPLabel();
                    SetBreakPointFocus();
                    SetChildFocus();
                    m_szHelpFile = "Monitor";
                    SetFenuButton("MultiGraphAdjust", EBtn.Enable);
                    break;
                case 1:
                    if (Machine.AxesGroup.CurrGpNum >= 3)
                        HideBPLabel();
                    m_scrActive = m_scrMonitorS2;
                    SubScreenShow(m_scrActive);
                    // The graph adjust key is enabled on page 0 and disabled on page 1; page 2
                    // leaves it as it was.
                    SetFenuButton("MultiGraphAdjust", EBtn.Disable);
                    break;
                case 2:
                    if (Machine.AxesGroup.CurrGpNum >= 3)
                        HideBPLabel();
                    m_scrActive = m_scrMonitorS3;
                    SubScreenShow(m_scrActive);
                    break;
            }
        }

        /// <summary>
        /// Copies each group's feedrate, spindle speed and load rate into the browser; the load
        /// rate drives both the label and the meter.
        /// </summary>
        private void RefershFeedrateAndSpindle()
        {
            for (int i = 1; i <= m_nGroupCoordNum; i++)
            {
                m_ocbMonStatus.ComponentProperty["Dis_Feedrate_" + i.ToString() + ".Caption"] = Machine.AxesGroup.Feedrate(i);
                m_ocbMonStatus.ComponentProperty["Dis_Spindle_" + i.ToString() + ".Caption"] = Machine.AxesGroup.SpindleSpeed(i);
                int _Rate = Machine.AxesGroup.LoadingRate(i);
                m_ocbMonStatus.ComponentProperty["Lab_LoadingRate_" + i.ToString() + ".Caption"] = _Rate.ToString();
                m_ocbMonStatus.ComponentProperty["Met_LoadingRate_" + i.ToString() + ".MeterValue"] = _Rate.ToString();
            }
        }

        /// <summary>
        /// Group n's tool number comes from register 525 + 10 × (n − 1), e.g. 535 for group 2.
        /// Lathes pad it to four digits, so 12 shows as 0012; mills show the plain number.
        /// </summary>
        private void RefershTcode()
        {
            if (Machine.isLathe)
            {
                for (int i = 0; i < m_nGroupCoordNum; i++)
                    m_ocbMonStatus.ComponentProperty["Lab_ToolNo_" + (i + 1).ToString() + ".Caption"] = Cnc.PLC.RRegister.Polling(525 + 10 * i).ToString("0000");
            }
            else
            {
                for (int i = 0; i < m_nGroupCoordNum; i++)
                    m_ocbMonStatus.ComponentProperty["Lab_ToolNo_" + (i + 1).ToString() + ".Caption"] = Cnc.PLC.RRegister.Polling(525 + 10 * i).ToString();
            }
        }
        /// <summary>
        /// Writes an empty program into the NC folder, replacing any file of that name.
        /// </summary>
        private void CreateEmptyNcFile(string szFilename)
        {
            StreamWriter _newFile = new StreamWriter(Paths.CncDir.NC + "\\" + szFilename, false);
            // With several groups it writes a $n marker and a blank line for each, e.g. $1, blank,
            // $2, blank for two groups; with one group just a blank line.
            if (Machine.AxesGroup.CurrGpNum > 1)
            {
                for (int i = 0; i < Machine.AxesGroup.CurrGpNum; i++)
                {
                    _newFile.WriteLine("$" + (i + 1));
                    _newFile.WriteLine();
                }
            }
            else _newFile.WriteLine();
            _newFile.Close();
        }

        /// <summary>
        /// On entering operating mode 3, ensures MDIBlock exists with sections for every group,
        /// then reloads the editors and the simulation if needed.
        /// </summary>
        private void On_CncModeChanged(object sender, EventArgs e)
        {
            if (Cnc.State.Polling(KState.EOperating_Mode) == 3)
            {   //偵測是否切換到mdi模式。備註:檢查MDIBlock是否存在，不存的話則創一個空檔，這樣才不會在未存名csv時按F10出現訊息
                if (!File.Exists(Paths.CncDir.NC + "\\MDIBlock") || !NcFile.isFitAxesGpNumber(Paths.CncDir.NC + "\\MDIBlock"))
                    CreateEmptyNcFile("MDIBlock");
            }
            
            LoadOCTextFile(false);
            SetSimuParamAndPlay();
        }
        /// <summary>
        /// 利用此函式顯示子畫面，原本的OnShow中需要的動作要搬至此函式中
        /// </summary>
        private void SubScreenShow(ScreenBase screen)
        {
            // While a sub-page shows, the help file name stays empty; SubScreenHide sets it back
            // to ScreenName.
            screen.setScreenShow();
            m_szHelpFile = "";
        }
        /// <summary>
        /// 隱藏後呼叫才能正常使用
        /// </summary>
        /// <param name="screen"></param>
        private void SubScreenHide(ScreenBase screen)
        {
            screen.setScreenHide();
            m_szHelpFile = ScreenName;
        }
        #endregion

        #region -- OCText Function --
        /// <summary>
        /// The passed rectangle is replaced; the resource layout path is tried first and the
        /// standard resource path when that panel is not valid.
        /// </summary>
        private PanelRectangle Set_OCTRect(PanelRectangle rectOCText, string szPanelName)
        {
            rectOCText = new PanelRectangle(Paths.Res.RePath(m_szMonSTDData_XML), szPanelName);
            if (!rectOCText.DataValid)
                rectOCText = new PanelRectangle(Paths.Res.Std.RePath(m_szMonSTDData_XML), szPanelName);
            return rectOCText;
        }

        /// <summary>
        /// OCText初始化物件
        /// </summary>
        private OCText Init_OCTProgEditorObj(string szOCTName, OCText octProgEditor)
        {
            // Uses the registered component of that name when there is one, then styles it and
            // adds it to the screen.
            if (ExtCompManager.FindCompInfo(szOCTName) != null)
                octProgEditor = (OCText)(ExtCompManager.FindCompInfo(szOCTName).obj);
            
            // Font size is multiplied by the screen stretch factor.
            octProgEditor.Font = new Font(MMIConfig.ProgFontType, MMIConfig.ScrParam_ProgFontSize * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            octProgEditor.BarColor = MMIConfig.ScrMonitorBarColor;
            octProgEditor.Text = "";
            // Colours are replaced only when the configured background differs from RGB(0,0,0) or
            // the text colour from RGB(51,204,102).
            if (MMIConfig.ScrTxtEditorBackColor != Color.FromArgb(0, 0, 0)) octProgEditor.BackColor = MMIConfig.ScrTxtEditorBackColor;
            if (MMIConfig.ScrTxtEditorForeColor != Color.FromArgb(51, 204, 102)) octProgEditor.ForeColor = MMIConfig.ScrTxtEditorForeColor;

            // Read-only file mode: the editors only display programs.
            octProgEditor.OpMode = OCText.EOpMode.FileOpen_RO;

            Controls.Add(octProgEditor);
            return octProgEditor;
        }
        /// <summary>
        /// 偵測目前的主程式檔案有被修改過
        /// </summary>
        /// <returns></returns>
        private bool IsMainProgramFileModified()
        {
            // While busy no change is reported, so during a run only a switch of program, not of
            // file content, triggers a reload.
            if (Machine.Status.isBusy) return false;
            DateTime[] _lastWriteTime = new DateTime[5];
            bool isMainProgramFileModified = false;
            for (int CoordID = 1; CoordID <= Machine.AxesGroup.CurrGpNum; CoordID++)
            {
                string _CurrentProgramName = Cnc.State.CurrentExeProgram(CoordID);

                // A NETDNC group reports no change; FILEDNC uses the DNC file's time.
                if (_CurrentProgramName == "NETDNC")
                    return false;

                if (_CurrentProgramName == "FILEDNC")
                    _lastWriteTime[CoordID] = GetProgramModifiedTime(DNCVar.DNC_FileName);
                else
                    _lastWriteTime[CoordID] = GetProgramModifiedTime(Paths.CncDir.PollingCurMainProgNC + "\\" + _CurrentProgramName);

                // The first group whose time differs ends the loop with true; a missing file gives
                // default DateTime, which counts as a change if a real time was stored.
                if (m_OCTInfoNoArray[CoordID].lastWriteTime == _lastWriteTime[CoordID])
                    isMainProgramFileModified = false;
                else
                {
                    isMainProgramFileModified = true;
                    break;
                }
            }
            return isMainProgramFileModified;
        }
        /// <summary>
        /// 偵測現在的超文字檔案等不等於目前的主程式
        /// </summary>
        /// <returns></returns>
        private bool IsOCTextFile_EqualTo_CurrentProgram()
        {
            // Only group 1's editor is checked, against both the current program path and the DNC
            // file name.
            if (m_OCTInfoNoArray[1].OCT_ProgEditor.FileName == Paths.CncDir.PollingCurMainProgNC + "\\" + CurrentProgramName || m_OCTInfoNoArray[1].OCT_ProgEditor.FileName == DNCVar.DNC_FileName)
                return true;
            return false;
        }
        /// <summary>
        /// 取得NC Program最後修改時間
        /// </summary>
        /// <param name="szNcFile"></param>
        /// <returns></returns>
        private DateTime GetProgramModifiedTime(string szNcFile)
        {
            // A missing file gives default DateTime, so two missing files compare equal.
            if (!File.Exists(szNcFile))
                return new DateTime();
            return NcFile.LastWriteTime(szNcFile);
        }
        /// <summary>
        /// 從各組group Idx的檔案讀進來，讀到另一個指定的檔案
        /// </summary>
        /// <param name="nCoordID"></param>
        /// <param name="szDirectoryPath"></param>
        /// <param name="szFileName"></param>
        private void LoadFiles(int nCoordID, string szDirectoryPath, string szFileName)
        {
            // Loads one group's part of the file into its editor.
            string szFilePath = szDirectoryPath + "\\" + szFileName;

            // Group 0 or below and missing files are skipped.
            if (nCoordID <= 0)
                return;
            if (!File.Exists(szFilePath))
                return;
            // Without axis groups, or for a subprogram lacking sections for every group, the whole
            // file from BOF to EOF is loaded.
            if (!Machine.isEnableAxesGroup)
            {
                m_OCTInfoNoArray[nCoordID].OCT_ProgEditor.LoadFile(szFilePath, "BOF", "EOF");
                return;
            }
            // Any file other than group 1's main program counts as a subprogram.
            bool isSubProgram = szFileName != Cnc.State.MainProgram(1);
            if (isSubProgram && !NcFile.isFitAxesGpNumber(szFilePath))
            {
                m_OCTInfoNoArray[nCoordID].OCT_ProgEditor.LoadFile(szFilePath, "BOF", "EOF");
            }
            else
            {
                // With sections, group 1 loads from BOF to $2, the last group from $n to EOF,
                // others from $n to $(n+1); e.g. with three groups, group 2 loads $2 to $3.
                if (nCoordID == 1)
                {
                    m_OCTInfoNoArray[nCoordID].OCT_ProgEditor.LoadFile(szFilePath, "BOF", "$2");
                    m_nStartLineNo = NcFile.GetAxisGroupStartLineNo(szFilePath, "$1"); //nc file may not have $0, we set fisrt axes group line no is zero
                }
                else if (nCoordID == Machine.AxesGroup.CurrGpNum)
                    m_OCTInfoNoArray[nCoordID].OCT_ProgEditor.LoadFile(szFilePath, "$" + nCoordID.ToString(), "EOF");
                else
                    m_OCTInfoNoArray[nCoordID].OCT_ProgEditor.LoadFile(szFilePath, "$" + nCoordID.ToString(), "$" + (nCoordID + 1).ToString());
            }
            // Offsets come from the MDI table in operating mode 3 and from the auto table
            // otherwise; BPSearchProc relies on them.
            if (Cnc.State.Polling(KState.EOperating_Mode) == 3)
                m_iAxesGroupStartLineNo[nCoordID - 1] = Machine.AxesGroup.MDIProgStartLineNo[nCoordID - 1];
            else
                m_iAxesGroupStartLineNo[nCoordID - 1] = Machine.AxesGroup.AutoProgStartLineNo[nCoordID - 1];
        }
        /// <summary>
        /// 更新Sub/主 程式的游標位置
        /// </summary>
        /// <param name="nCoordID"></param>
        /// <param name="octProgram"></param>
        private void UpdateAxesGroupProgramCursor(int nCoordID, OCText octProgram)
        {
            // The executing line is read from state 30 + 2 × group, e.g. state 34 for group 2.
            string szMainProgramFileLocation = Paths.CncDir.PollingCurMainProgNC + "\\" + Cnc.State.CurrentExeProgram(nCoordID);
            int nLineNo = Convert.ToInt32(Cnc.State.Polling(30 + 2 * nCoordID).ToString());

            // Only group 1 adds its start offset, and only when the file is in the current main
            // program folder.
            if (Machine.isEnableAxesGroup && File.Exists(szMainProgramFileLocation) && nCoordID == 1)
            {
                nLineNo += m_nStartLineNo;
            }
            // Zero or below puts the cursor at the top; otherwise the 1-based line becomes a
            // 0-based one, e.g. 12 sets LineNo 11, written only when it differs.
            if (nLineNo <= 0)
            {
                octProgram.LineNo = 0;
                return;
            }
            if (octProgram.LineNo != nLineNo - 1)
                octProgram.LineNo = nLineNo - 1;
        }
        #endregion

        #region -- OCSimu Function --
        /// <summary>
        /// 由Parent Component取得OCSimulator
        /// </summary>
        /// <param name="szOCSName"></param>
        /// <param name="ocsSimu"></param>
        /// <returns></returns>
        private OCSimuView Init_OCSProgEditorObj(string szOCSName, OCSimuView ocsSimu)
        {
            // Returns the registered view, or the passed value unchanged when none is found.
            if (ExtCompManager.FindCompInfo(szOCSName) != null)
                ocsSimu = (OCSimuView)(ExtCompManager.FindCompInfo(szOCSName).obj);
            return ocsSimu;
        }
        /// <summary>
        /// 模擬系統設定與播放
        /// </summary>
        private void SetSimuParamAndPlay()
        {
            // Restarts each group's simulation of group 1's executing program, only when that file
            // exists and isNeedRedrawOCSimu reports a change.
            int nCoordID = 1;
            int iScanLineNum = 0;
            string szPath = Paths.CncDir.PollingCurMainProgNC + "\\" + Cnc.State.CurrentExeProgram(1);

            if (!File.Exists(szPath))
                return;
            //When loading a different program, redraw OCSimu
            if (!isNeedRedrawOCSimu())
                return;
            for (int CoordID = 1; CoordID <= Machine.AxesGroup.CurrGpNum; CoordID++)
            {
                // Stops at the first group without a view.
                if (m_OCSInfoNoArray[CoordID] == null) return;

                // A program lacking sections for all groups sends each view to the back instead of
                // playing.
                if (!NcFile.isFitAxesGpNumber(szPath))
                {
                    m_OCSInfoNoArray[CoordID].SendToBack();
                    continue;
                }
                // The running simulation is aborted before its start line, mode, source and units
                // are reset.
                m_OCSInfoNoArray[CoordID].Abort();
                // Each view starts scanning at its group's $n marker.
                iScanLineNum = NcFile.GetAxisGroupStartLineNo(szPath, "$" + CoordID.ToString());
                nCoordID = CoordID;
                m_OCSInfoNoArray[CoordID].StartLineNumber = iScanLineNum;
                m_OCSInfoNoArray[CoordID].OpMode = GetMonitorSimuBoxMode();
                ComponentApi.SetSimulationInfo(m_OCSInfoNoArray[CoordID], m_OCSInfoNoArray[CoordID].OpMode, szPath, nCoordID);
                if (Cnc.State[KState.EMetric] == 0)
                    m_OCSInfoNoArray[CoordID].GridUnitMode = OCSimuView.EGridUnitMode.gum_mm;
                else
                    m_OCSInfoNoArray[CoordID].GridUnitMode = OCSimuView.EGridUnitMode.gum_inch;
                // Margins come from registry entries 4033 to 4038: X, Y, Z minimum, then X, Y, Z
                // maximum.
                OCSimuView.TObjectMargin mrg = new OCSimuView.TObjectMargin();
                mrg.Xmin = Convert.ToDouble(Cnc.RegistryVar.Polling(4033));
                mrg.Ymin = Convert.ToDouble(Cnc.RegistryVar.Polling(4034));
                mrg.Zmin = Convert.ToDouble(Cnc.RegistryVar.Polling(4035));
                mrg.Xmax = Convert.ToDouble(Cnc.RegistryVar.Polling(4036));
                mrg.Ymax = Convert.ToDouble(Cnc.RegistryVar.Polling(4037));
                mrg.Zmax = Convert.ToDouble(Cnc.RegistryVar.Polling(4038));
                m_OCSInfoNoArray[CoordID].Visible = true;
                m_OCSInfoNoArray[CoordID].RefreshEnabled = true;
                m_OCSInfoNoArray[CoordID].Play(mrg);
                // This time is the baseline isSimuProgramModified compares against.
                m_SimuLastWriteTime = GetProgramModifiedTime(m_OCSInfoNoArray[CoordID].MainProgram);
            }
        }
        /// <summary>
        /// Zoom in frame for simulation OCBrowser.
        /// </summary>
        private void DoRunZoom(object sender, EventArgs e)
        {
            // Toggles the zoom frame of the group in register 21 and sets the zoom focus flag;
            // values outside 1 to the group count do nothing.
            int _nCoordID = Cnc.PLC.RRegister.Polling(21);
            if (_nCoordID == 0) _nCoordID = 1;
            if (_nCoordID > 0 && _nCoordID <= Machine.AxesGroup.CurrGpNum)
            {
                m_OCSInfoNoArray[_nCoordID].ToggleZoomFrame();
                m_bSimuWork = true;
            }
        }
        /// <summary>
        /// Reset view port and zoom rate.
        /// </summary>
        private void DoResetZoom(object sender, EventArgs e)
        {
            // Cancels zoom on the same group and clears the flag; focus is reset in every case,
            // even for an out-of-range group.
            int _nCoordID = Cnc.PLC.RRegister.Polling(21);
            if (_nCoordID == 0) _nCoordID = 1;
            if (_nCoordID > 0 && _nCoordID <= Machine.AxesGroup.CurrGpNum)
            {
                m_OCSInfoNoArray[_nCoordID].CancelZoom();
                m_bSimuWork = false;
            }
            SetChildFocus();
        }
        /// <summary>
        /// 回傳執行監控視窗使用的OCSimulator模式
        /// </summary>
        /// <returns></returns>
        private OCSimuView.EOpMode GetMonitorSimuBoxMode()
        {
            // Registry entry 4030: 1 gives Normal, 2 Restore, and 0, 3 or any other value
            // raw-material mode.
            OCSimuView.EOpMode eSimuOpMode = OCSimuView.EOpMode.Simu_RawMat;
            switch (Cnc.RegistryVar.Polling(4030))
            {
                case 0:
                case 3:
                    eSimuOpMode = OCSimuView.EOpMode.Simu_RawMat;
                    break;
                case 1:
                    eSimuOpMode = OCSimuView.EOpMode.Normal;
                    break;
                case 2:
                    eSimuOpMode = OCSimuView.EOpMode.Restore;
                    break;
            }
            return eSimuOpMode;
        }
        /// <summary>
        /// 參考Scr_MonitorData的SimuErr()
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SimuErr(object sender, EventArgs e)
        {
            // Alarms are raised once until the next program load clears the flag.
            if (m_bPopAlarmYet)
                return;
            m_bPopAlarmYet = true;

            for (int i = 1; i <= Machine.AxesGroup.CurrGpNum; i++)
            {
                // Stops at the first group without a view; each existing view's alarm list is
                // dumped and raised when not null.
                if (m_OCSInfoNoArray[i] == null) return;
                TAlarmInfo[] Alarms = m_OCSInfoNoArray[i].Alarm.Dump();
                if (Alarms != null)//有出現Alarm才作
                {
                    MMIAlarmEventArgs alarmArg = new MMIAlarmEventArgs(Alarms);
                    On_MMIAlarm(this, alarmArg);
                }
            }
        }
        #endregion

        #region -- Breakpoint --
        /// <summary>
        /// 隱藏斷點Label
        /// </summary>
        private void HideBPLabel()
        {
            // The flag is set only during the property changes, so OnFocusChanged ignores focus
            // moves meanwhile.
            m_bDuringBPShowHide = true;
            for (int CoordID = 1; CoordID <= Machine.AxesGroup.CurrGpNum; CoordID++)
            {
                m_ocbMonStatus.ComponentProperty["Lab_BP" + CoordID.ToString() + ".Visible"] = "false";
                m_ocbMonStatus.ComponentProperty["Inp_NLabelValue_" + CoordID.ToString() + ".Visible"] = "false";
            }
            m_bDuringBPShowHide = false;
        }

        private void ShowBPLabel()
        {
            m_bDuringBPShowHide = true;
            for (int CoordID = 1; CoordID <= Machine.AxesGroup.CurrGpNum; CoordID++)
            {
                m_ocbMonStatus.ComponentProperty["Lab_BP" + CoordID.ToString() + ".Visible"] = "true";
                m_ocbMonStatus.ComponentProperty["Inp_NLabelValue_" + CoordID.ToString() + ".Visible"] = "true";
            }
            m_bDuringBPShowHide = false;
        }
        #endregion

        #region -- Mill & Lathe Screen Difference --
        /// <summary>
        /// Hides D and H labels and values for each group and sets the tool number label width to
        /// 75.
        /// </summary>
        private void HideDHInfo()
        {
            for (int CoordID = 1; CoordID <= Machine.AxesGroup.CurrGpNum; CoordID++)
            {
                m_ocbMonStatus.ComponentProperty["Lab_D_" + CoordID.ToString() + ".Visible"] = "false";
                m_ocbMonStatus.ComponentProperty["Lab_H_" + CoordID.ToString() + ".Visible"] = "false";
                m_ocbMonStatus.ComponentProperty["Dis_D_" + CoordID.ToString() + ".Visible"] = "false";
                m_ocbMonStatus.ComponentProperty["Dis_H_" + CoordID.ToString() + ".Visible"] = "false";
                m_ocbMonStatus.ComponentProperty["Lab_ToolNo_" + CoordID.ToString() + ".Width"] = "75";
            }
        }

        private void SetBreakPointFocus()
        {
            // Focuses the breakpoint box of the remembered group.
            m_ocbMonStatus.SetFocusTo("Inp_NLabelValue_" + m_nBPInputFoucsIndex.ToString());
        }

        private void ChangeBPFocusBySelectGp()
        {
            // When the group selection changes and the focused box's group is not selected, focus
            // moves to the lowest selected group; e.g. selection 12 (bits 2 and 3) with focus on
            // group 1 moves it to group 2.
            bool[] _bSelect = new bool[4];
            bool _bExistFocus = false;
            string _szTarget = "";

            int _nK28 = Cnc.State.Polling(KState.EChangeAxisGroup_State);

            if (_nK28 == m_nKeepK28)
                return;
            m_nKeepK28 = _nK28;
            for (int i = 1; i <= Machine.AxesGroup.CurrGpNum; i++)
            {
                if (!isSelectGroup(_nK28, i))
                {
                    _bSelect[i - 1] = false;
                    continue;
                }
                _bSelect[i - 1] = true;
                if (m_nBPInputFoucsIndex == i) _bExistFocus = true;
            }
            if (_bExistFocus == true)
                return;
            for (int i = 1; i <= Machine.AxesGroup.CurrGpNum; i++)
            {
                if (_bSelect[i - 1])
                {
                    _szTarget = "Inp_NLabelValue_" + i.ToString();
                    // Focus moves only while this screen is active, but the remembered index is
                    // updated anyway.
                    if (Sys.ScreenManager.ActiveScreen == this)
                        m_ocbMonStatus.SetFocusTo(_szTarget);
                    m_nBPInputFoucsIndex = i;
                    return;
                }

            }
        }

        /// <summary>
        /// Group n maps to bit n, so group 1 tests value 2 and group 3 tests 8; bit 0 is never
        /// tested.
        /// </summary>
        private bool isSelectGroup(int nK28, int index)
        {
            int _flag = 1;
            _flag = _flag << index;
            if ((_flag & nK28) == _flag) return true;
            return false;
        }
        #endregion


        #region -- Redraw SimuWindow --
        /// <summary>
        /// A redraw is needed when the view plays another program, the main program file changed,
        /// or the settings snapshot changed.
        /// </summary>
        private bool isNeedRedrawOCSimu()
        {
            string _szCurProgName = Cnc.State.CurrentExeProgram(1);
            // DNC sources never trigger a redraw.
            if (_szCurProgName == "NETDNC" || _szCurProgName == "FILEDNC")
                return false;
            // Only group 1's view is compared; SetSimuParamAndPlay then replays every group.
            if (m_OCSInfoNoArray[1].MainProgram != Paths.CncDir.PollingCurMainProgNC + "\\" + CurrentSimuProgName)
                return true;
            if (isSimuProgramModified())
                return true;
            if (isSimuSettingChange())
                return true;
            return false;
        }

        private bool isSimuProgramModified()
        {
            // A busy machine reports no change.
            if (Machine.Status.isBusy) return false;
            DateTime _lastWriteTime = GetProgramModifiedTime(Paths.CncDir.PollingCurMainProgNC + "\\" + Cnc.State.MainProgram(1));
            if (m_SimuLastWriteTime != _lastWriteTime)
                return true;
            return false;
        }

        private bool isSimuSettingChange()
        {
            bool _bisSimuSettingChange = false;
            int[] _nbuffer = GetSimuSetting();
            for (int i = 0; i < MAX_SIMUSETTINGITEM; i++)
            {
                // On the first difference the whole new snapshot is copied in, so one change
                // causes one redraw.
                if (m_nSimuSettingValBakArray[i] != _nbuffer[i])
                {
                    for (int j = 0; j < MAX_SIMUSETTINGITEM; j++)
                        m_nSimuSettingValBakArray[j] = _nbuffer[j];
                    _bisSimuSettingChange = true;
                    break;
                }
            }
            return _bisSimuSettingChange;
        }

        private int[] GetSimuSetting()
        {
            // Slots 0 to 13 take registry entries in list order and slot 14 the state entry.
            int[] _nSimuSettingValArray = new int[MAX_SIMUSETTINGITEM];
            for (int i = 0; i < m_nLRegListArray.Length; i++)
            {
                _nSimuSettingValArray[i] = Cnc.RegistryVar.Polling(m_nLRegListArray[i]);
            }
            for (int j = 0; j < m_nKStateListArray.Length; j++)
            {
                _nSimuSettingValArray[j + m_nLRegListArray.Length] = Cnc.State.Polling(m_nKStateListArray[j]);
            }
            return _nSimuSettingValArray;
        }
        #endregion
    }
}
