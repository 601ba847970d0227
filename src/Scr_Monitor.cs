/*
 * Runs the machine's run/monitor screen: a toolpath simulation view, one or two read-only program
 * text panes and a browser-hosted status panel, all kept in step with the CNC controller. A 100 ms
 * timer reloads the simulation and program text when the program, the active axes group or the
 * simulation settings change, and moves the text cursor to the executing line. A 300 ms timer
 * writes feedrate, spindle, modal G-code, work time and override values into the status panel.
 * Controller mode and status events and several menu actions call the same two loaders,
 * LoadOCSimuFile and LoadOCTextFile, which compare stored paths, file write times and a settings
 * snapshot to decide whether to reload. Sub-screens share the m_scrActive slot, which takes key,
 * action and focus handling while it is set, and a breakpoint search turns input from the status
 * panel's N-label field into a line number for the controller.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
	/// <summary>
	/// Screen that hosts the monitor controls; the constructor prepares the layout path,
	/// sub-screens, event subscriptions and action table, and On_Init builds and wires the controls
	/// themselves.
	/// </summary>
	class Scr_Monitor : ScreenBase
	{
		#region Private variables
		/// <summary>
		/// Simulation view; its MainProgram path is compared with the current program path to
		/// decide whether it must be redrawn.
		/// </summary>
		private OCSimuView m_ocsMonitor;
		/// <summary>
		/// Program text pane; in single-group mode it shows the whole file, with axes groups it
		/// shows the part from the start of the file up to the "$2" marker.
		/// </summary>
		private OCText m_octMonProg;
        /// <summary>
        /// Second program text pane, holding the part from "$2" to the end of the file; it is only
        /// made visible when axes groups are enabled.
        /// </summary>
        private OCText m_octMonProg2;
		/// <summary>
		/// Status panel browser; its Handle is the key used to register and unregister polled
		/// device buffers in TCP mode.
		/// </summary>
		private OCBrowser m_ocbMonStatus;
		private Timer m_tmr100ms;
		private Timer m_tmr300ms;
		private Scr_MonSubData m_scrMonSubData;
		/// <summary>
		/// Sub-screen currently shown over the panel; while it is non-null, key-in finish, actions
		/// and focus are forwarded to it, and null means the panel or the simulation view owns
		/// focus.
		/// </summary>
		private ScreenBase m_scrActive;
		/// <summary>
		/// Layout XML path chosen by SetBrowserXML; it is loaded into the panel and also read by
		/// every PanelRectangle lookup that places the controls.
		/// </summary>
		private String m_szMonSTDData_XML = "";
		/// <summary>
		/// In interpolation mode 3 this suppresses repeat simulation alarm popups until the next
		/// real redraw clears it.
		/// </summary>
		private bool m_bPopAlarmYet;
		private Scr_SpindleInfo m_scrSpindleInfo;
        /// <summary>
        /// Last value seen in R21 (axes group compile state); the 100 ms tick compares against it
        /// to detect a group switch, so starting at 0 means a first reading of 0 forces nothing.
        /// </summary>
        private int m_nPreR21 = 0;
	    /// <summary>
	    /// Axes group passed to SetSimulationInfo: 2 while R21 is 2, otherwise 1.
	    /// </summary>
	    private int m_nSimuGroupID = 1;
		private int m_nSimuStartLineNo = 1;
		/// <summary>
		/// Background line search for breakpoint restart; it reports progress through
		/// LineSearch_GetPercentage.
		/// </summary>
		private BreakPointHandler m_LineSearch;
		private Scr_PopupMessage m_scrMsgDisplay = new Scr_PopupMessage();
		/// <summary>
		/// Name of the panel component that last gained focus; the editor-close handler only acts
		/// when it is "Inp_NLabelValue".
		/// </summary>
		private String m_szFocusField = "";
		private bool m_bKeepToolWearVisible;
		private bool m_bKeepSimulationVisible = true;
		/// <summary>
		/// Index of the sub-data page on the new MMI, cycled by DoParameterSet modulo MAXPAGENUM
		/// and read as a MonDataPageNum value.
		/// </summary>
		private int m_nMonDataCurPage = 0;
	    /// <summary>
	    /// Start line of each axes group in the loaded program; index 1 is the offset added to
	    /// second-group breakpoint line numbers, and index 0 is never written so it stays 0.
	    /// </summary>
	    private int[] m_iAxesGroupStartLineNo = new int[4];
	    /// <summary>
	    /// Cached tool numbers for R525, R535, R545 and R555, so registry entries 10420 to 10423
	    /// are written only when a register actually changes.
	    /// </summary>
	    private int[] m_nKeepToolNoArray = new int[4];
		private readonly int MAXPAGENUM = 3;
		/// <summary>
		/// Coordinate display types; their numeric value is written as a string into the panel's
		/// Coord_Distance.CoordType property.
		/// </summary>
		private enum ECoordType
		{
			Machine = 0,
			Relative = 1,
			Absolute = 2,
			Distance = 3,
			Meter = 4
		}

		private enum MonDataPageNum
		{
			GcodeState = 0,
			MonData = 1,
			SpindleInfo = 2,
		}

		/// <summary>
		/// Evaluated once when the screen is constructed; it gates the switch between Distance and
		/// Meter display on the spindle-info page.
		/// </summary>
		private readonly bool m_bARMSerialServo = Platform.isARM && Machine.isSerialServo;

		/// <summary>
		/// Polls R791 as a 1-based spindle number, so R791 = 1 reads AxisSpindle[0]; the
		/// loading-rate display is enabled when that entry lies between 0 and 16 inclusive.
		/// </summary>
		private bool m_bShowLoadingRate =
			Machine.Param.AxisSpindle[Cnc.PLC.RRegister.Polling(791) - 1] >= 0 &&
			Machine.Param.AxisSpindle[Cnc.PLC.RRegister.Polling(791) - 1] <= 16;

	    /// <summary>
	    /// Message from the last exception caught in LoadOCSimuFile; On_Show or ReloadProgAndSimu
	    /// shows it once and then clears m_bFileLoadErr.
	    /// </summary>
	    private string m_szLoadErr = "";
		/// <summary>
		/// Write time of the group-1 program (or the DNC file) at the last text reload, compared by
		/// IsMainProgramFileModified; m_lastWriteTime2 does the same for group 2.
		/// </summary>
		private DateTime m_lastWriteTime;
		private DateTime m_lastWriteTime2;
        /// <summary>
        /// Write time of the simulated file at the last simulation load, compared by
        /// IsSimuProgramModified.
        /// </summary>
        private DateTime m_SimulastWriteTime; 

        /// <summary>
        /// True while zoom is active, so SetChildFocus sends focus to the simulation view; Return
        /// or DoResetZoom clears it.
        /// </summary>
        private bool m_bSimuWork;
	    private bool m_bFileLoadErr;

	    /// <summary>
	    /// Values stored in global variable 1000 to say whether the program comes from a single
	    /// selection or from the worklist.
	    /// </summary>
	    private enum programSourceType
        {
            SingleProgram = 1,
            Worklist = 2,
        }
        
	    /// <summary>
	    /// Worklist record number kept in global variable 910; the setter ignores anything below
	    /// -1, so -1 is the smallest value it stores.
	    /// </summary>
	    private int CurrentWorkRecord
	    {
            get
            {
                return Convert.ToInt32(Cnc.GlobalVar.Polling(910));
            }
            set
            {
                if (value >= -1)
                {
                    Cnc.GlobalVar[910] = value;
                }
            }
	    }

	    /// <summary>
	    /// Name shown in the text panes: the worklist entry when the source flag is Worklist and
	    /// the mode is not MDI, otherwise the program group 1 is executing.
	    /// </summary>
	    private String CurrentProgramName
        {
            get {
                if (RunProgramStateFlag == (int)programSourceType.Worklist && Cnc.State.Polling(5) != (int)Cnc.ECncMode.MDI)
                {
                    return WorklistProgName;
                }
                return Cnc.State.CurrentExeProgram(1);
            }
        }
        /// <summary>
        /// Same choice as CurrentProgramName, but the fallback is group 1's main program rather
        /// than the executing one, so the simulation follows the main program while the text
        /// follows execution.
        /// </summary>
        private String CurrentSimuProgName
        {
            get {
                if (RunProgramStateFlag == (int)programSourceType.Worklist && Cnc.State.Polling(5) != (int)Cnc.ECncMode.MDI)
                {
                    return WorklistProgName;
                }
                return Cnc.State.MainProgram(1);
            }
        }
        /// <summary>
        /// Worklist names sit in global variables at a stride of 10 starting at 1001: record 0
        /// reads 1001 and record 2 reads 1021.
        /// </summary>
        private String WorklistProgName
        {
            get {
                //取得WorkRecord之CurRecordNo
                if (CurrentWorkRecord == -1)//此為目前MEM正在執行中或未啟動
                {
                    String szParam; //G1001
                    // With no current record, the index is taken from global variable 909 instead,
                    // using the same 1001 + 10 × n mapping.
                    szParam = Cnc.GlobalVar.GetString(1001 + Convert.ToInt32(Cnc.GlobalVar.Polling(909))*10);
                    return szParam;
                }
                else
                {
                    return Cnc.GlobalVar.GetString(1001 + CurrentWorkRecord*10);
                }
            }
        }
        /// <summary>
        /// Program source flag in global variable 1000; an unset (Vacant) value reads as
        /// SingleProgram, and the setter ignores any value other than 1 or 2.
        /// </summary>
        private int RunProgramStateFlag
        {
            get
            {
                Object obj = Cnc.GlobalVar.Polling(1000);
                if (obj.GetType() != typeof(Vacant))
                {
                    return Convert.ToInt32(obj);
                }
                else
                {
                    return (int)programSourceType.SingleProgram;
                }
            }
            set
            {
                if (value == (int)programSourceType.SingleProgram ||
                    value == (int)programSourceType.Worklist)
                {
                    Cnc.GlobalVar[1000] = value;
                }
            }
        }
		#endregion



		/// <summary>
		/// SetBrowserXML runs first so the layout path is set before anything reads it; the
		/// settings snapshot taken here is the baseline for the first isSimuSettingChange call.
		/// </summary>
		public Scr_Monitor()
		{
			SetBrowserXML();
			CreateScreen();
			InitFenuActionDic();
			// The settings snapshot taken here is the baseline that the first isSimuSettingChange
			// call compares against.
			m_nSimuSettingValBakArray = GetSimuSetting();
            
			if (Machine.AxesGroup.CurrGpNum == 1)
			{
				LoadScreen();
			}
		}
		

		
		#region OvverideMethods
		/// <summary>
		/// Hides any active sub-screen before unregistering polling; only the 300 ms timer is
		/// stopped here, while the 100 ms timer keeps running.
		/// </summary>
		protected override void On_Hide(Object sender, ActionEventArgs e)
		{
			if (m_scrActive != null)
			{
				SubScreenHide(m_scrActive);
				m_scrActive = null;
			}
			UnRegisterPollingDevice();
			m_tmr300ms.Enabled = false;
			m_bSimuWork = false;
			m_ocbMonStatus.RefreshEnabled = false;
			m_ocsMonitor.RefreshEnabled = false;
		}

		internal override void ProcessKeyInFinish()
		{
			if (m_scrActive != null)
			{
				m_scrActive.ProcessKeyInFinish();
			}
			else
			{
				base.ProcessKeyInFinish();
			}
		}

		/// <summary>
		/// Return while the simulation view has focus and no sub-screen is shown leaves zoom
		/// interaction and hands focus back; Page Down and Page Up page the three coordinate
		/// components only while a sub-screen is active.
		/// </summary>
		protected internal override void On_KeyDown(Object sender, KeyEventArgs e)
		{
			if (m_scrActive == null && e.KeyCode == Keys.Return && m_ocsMonitor.Focused)
			{
				m_bSimuWork = false;
				SetChildFocus();
				return;
			}
            if (e.KeyCode == Keys.Next && m_scrActive != null)
            {
                m_ocbMonStatus.ExecuteAction("Coord_Machine.NextPage");
                m_ocbMonStatus.ExecuteAction("Coord_Absolute.NextPage");
                m_ocbMonStatus.ExecuteAction("Coord_Distance.NextPage"); 
            }
            if (e.KeyCode == Keys.Prior && m_scrActive != null)
            {
                m_ocbMonStatus.ExecuteAction("Coord_Machine.PrevPage");
                m_ocbMonStatus.ExecuteAction("Coord_Absolute.PrevPage");
                m_ocbMonStatus.ExecuteAction("Coord_Distance.PrevPage"); 
            }
		}

		/// <summary>
		/// Focus goes to the active sub-screen, then to the simulation view while zoom is active,
		/// and otherwise to the status panel.
		/// </summary>
		protected internal override void SetChildFocus()
		{
			if (m_scrActive!=null)
			{
				m_scrActive.SetChildFocus();
			}
			else if (m_bSimuWork)
			{
				m_ocsMonitor.Focus();
			}
			else
			{
				m_ocbMonStatus.Focus();
			}
		}
		protected internal override void ProcessAction(Object sender, ActionEventArgs e)
		{
			if (m_scrActive != null) m_scrActive.ProcessAction(sender, e);
		}

		/// <summary>
		/// Does nothing outside TCP mode; it unregisters first so repeated calls do not stack
		/// registrations on the panel handle.
		/// </summary>
		protected override void RegisterPollingDevice()
		{
			if (!OcApiTCP.IsTCPMode())
			{
				return;
			}
			UnRegisterPollingDevice();
			List<Calleno.OpenCNC.CncDeviceObject> infos = new List<Calleno.OpenCNC.CncDeviceObject>();
			infos.Add(new Calleno.OpenCNC.CncDeviceObject(Calleno.OpenCNC.EDevice_Type.DEVICETYPE_K, 1002));
			infos.Add(new Calleno.OpenCNC.CncDeviceObject(Calleno.OpenCNC.EDevice_Type.DEVICETYPE_G, 1822, 1));
			infos.Add(new Calleno.OpenCNC.CncDeviceObject(Calleno.OpenCNC.EDevice_Type.DEVICETYPE_G, 1823, 1));
			infos.Add(new Calleno.OpenCNC.CncDeviceObject(Calleno.OpenCNC.EDevice_Type.DEVICETYPE_R, 40, 1));
			infos.Add(new Calleno.OpenCNC.CncDeviceObject(Calleno.OpenCNC.EDevice_Type.DEVICETYPE_R, 41, 1));
			// K525 and K535 are polled only with axes groups, and K545 and K555 only when tool
			// data saving is also on, matching the registers read by RefershMultiTool.
			if (Machine.isEnableAxesGroup)
			{
				infos.Add(new Calleno.OpenCNC.CncDeviceObject(Calleno.OpenCNC.EDevice_Type.DEVICETYPE_K, 525));
				infos.Add(new Calleno.OpenCNC.CncDeviceObject(Calleno.OpenCNC.EDevice_Type.DEVICETYPE_K, 535));
                if (Machine.Param.isSaveToolData)
                {
                    infos.Add(new Calleno.OpenCNC.CncDeviceObject(EDevice_Type.DEVICETYPE_K, 545));
                    infos.Add(new Calleno.OpenCNC.CncDeviceObject(EDevice_Type.DEVICETYPE_K, 555));
                }
			}
			infos.Add(new Calleno.OpenCNC.CncDeviceObject(Calleno.OpenCNC.EDevice_Type.DEVICETYPE_K, 1010));
			infos.Add(new Calleno.OpenCNC.CncDeviceObject(Calleno.OpenCNC.EDevice_Type.DEVICETYPE_K, 1011));
			infos.Add(new Calleno.OpenCNC.CncDeviceObject(Calleno.OpenCNC.EDevice_Type.DEVICETYPE_K, 18));
			infos.Add(new Calleno.OpenCNC.CncDeviceObject(Calleno.OpenCNC.EDevice_Type.DEVICETYPE_Z, 3851));
			infos.Add(new Calleno.OpenCNC.CncDeviceObject(Calleno.OpenCNC.EDevice_Type.DEVICETYPE_S, 2));
			infos.Add(new Calleno.OpenCNC.CncDeviceObject(Calleno.OpenCNC.EDevice_Type.DEVICETYPE_S, 451));
			infos.Add(new Calleno.OpenCNC.CncDeviceObject(Calleno.OpenCNC.EDevice_Type.DEVICETYPE_S, 452));
			infos.Add(new Calleno.OpenCNC.CncDeviceObject(Calleno.OpenCNC.EDevice_Type.DEVICETYPE_S, 453));
			infos.Add(new Calleno.OpenCNC.CncDeviceObject(Calleno.OpenCNC.EDevice_Type.DEVICETYPE_S, 454));
			infos.Add(new Calleno.OpenCNC.CncDeviceObject(Calleno.OpenCNC.EDevice_Type.DEVICETYPE_S, 455));
			infos.Add(new Calleno.OpenCNC.CncDeviceObject(Calleno.OpenCNC.EDevice_Type.DEVICETYPE_S, 456));
			infos.Add(new Calleno.OpenCNC.CncDeviceObject(Calleno.OpenCNC.EDevice_Type.DEVICETYPE_S, 457));
			infos.Add(new Calleno.OpenCNC.CncDeviceObject(Calleno.OpenCNC.EDevice_Type.DEVICETYPE_S, 458));
			infos.Add(new Calleno.OpenCNC.CncDeviceObject(Calleno.OpenCNC.EDevice_Type.DEVICETYPE_S, 9));
			infos.Add(new Calleno.OpenCNC.CncDeviceObject(Calleno.OpenCNC.EDevice_Type.DEVICETYPE_G, 1822, 1));
			infos.Add(new Calleno.OpenCNC.CncDeviceObject(Calleno.OpenCNC.EDevice_Type.DEVICETYPE_G, 1823, 1));
			infos.Add(new Calleno.OpenCNC.CncDeviceObject(Calleno.OpenCNC.EDevice_Type.DEVICETYPE_G, 1616, 1));
			infos.Add(new Calleno.OpenCNC.CncDeviceObject(Calleno.OpenCNC.EDevice_Type.DEVICETYPE_G, 1618, 1));	
			infos.Add(new Calleno.OpenCNC.CncDeviceObject(Calleno.OpenCNC.EDevice_Type.DEVICETYPE_G, 1829, 1));
			// The list is bound to the panel handle, and then the panel registers its own
			// page-update information.
			Calleno.OpenCNC.Cnc.RegisterDeviceBuffer(m_ocbMonStatus.Handle, infos);
			m_ocbMonStatus.RegisterPageUpdateInfo();
		}

		protected override void UnRegisterPollingDevice()
		{
			if (!OcApiTCP.IsTCPMode())
			{
				return;
			}
			Calleno.OpenCNC.Cnc.UnRegisterDeviceBuffer(m_ocbMonStatus.Handle);
		}
		
		protected override void On_Init()
		{
		    //初始化
		    m_ocsMonitor = new OCSimuView();
			m_octMonProg = new OCText();
            m_octMonProg2 = new OCText();
			m_ocbMonStatus = new OCBrowser();
			m_tmr100ms = new Timer();
			m_tmr300ms = new Timer();
			m_scrSpindleInfo = new Scr_SpindleInfo();

			//OCSimuView
			m_ocsMonitor.RefreshEnabled = false;
			m_ocsMonitor.Visible = false;
			//OCSimuView Property
			m_ocsMonitor.ForeColor = Color.Pink;
			m_ocsMonitor.BackColor = MMIConfig.SimulationBackColor;
			m_ocsMonitor.FrameColor = Color.Yellow;
			m_ocsMonitor.GridColor = Color.Gray;
		    //中斷模擬
			if (MMIConfig.isAlarmPopup)
			{
				m_ocsMonitor.OnAlarm += new EventHandler(SimuErr);
			}

			//OCBrowser
			//從Scrm_Status搬運
			AddBrowserControlIntoScreen(m_ocbMonStatus);

			m_ocbMonStatus.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
			// Position and size are given in 800 × 470 design units and scaled by ReLayout.
			m_ocbMonStatus.Location = Calleno.MMICommon.Tools.ReLayout.Point(0, 0);
			m_ocbMonStatus.Size = Calleno.MMICommon.Tools.ReLayout.Size(800, 470);
			m_ocbMonStatus.OnFocusChanged += new OCBrowser.BrowserEventHandler(m_ocbMonStatus_OnFocusChanged);
			m_ocbMonStatus.OnEditorClose += new OCBrowser.EditorCloseEventHandler(m_ocbMonStatus_OnEditorClose);
            m_ocbMonStatus.OnRequestEdit += new OCBrowser.RequestEditEventHandler(m_ocbMonStatus_OnRequestEdit);
			m_ocbMonStatus.OnHintChanged += new OCBrowser.HintChangedEventHandler(m_ocbMonStatus_OnHintChanged);


			m_ocbMonStatus.RefreshEnabled = false;
			m_ocbMonStatus.Visible = true;
			m_ocbMonStatus.LoadPage(m_szMonSTDData_XML, true);
			m_ocbMonStatus.CountRefresh = AutoTest.RefreshCountEnabled;
			m_ocbMonStatus.CountStorage = 20013;
			// Loading-rate widgets are visible only on ARM serial-servo machines whose
			// loading-rate display is enabled.
			DisplayLoadingRate(m_bARMSerialServo && m_bShowLoadingRate);

			//OCText
			m_octMonProg.BackColor = MMIConfig.ScrMonitorBackColor;
			m_octMonProg.ForeColor = MMIConfig.ScrMonitorForeColor;
			m_octMonProg.BarColor = MMIConfig.ScrMonitorBarColor;
			m_octMonProg.Font = new System.Drawing.Font(MMIConfig.ProgFontType, MMIConfig.ScrParam_ProgFontSize * (float)MMIConfig.ScreenStretch,
				System.Drawing.FontStyle.Regular);
		    m_octMonProg.Text = "";
		    m_octMonProg.Visible = true;
			m_octMonProg.OpMode = OCText.EOpMode.READONLY;

            m_octMonProg2.BackColor = MMIConfig.ScrMonitorBackColor;
            m_octMonProg2.ForeColor = MMIConfig.ScrMonitorForeColor;
            m_octMonProg2.BarColor = MMIConfig.ScrMonitorBarColor;
            m_octMonProg2.Font = new System.Drawing.Font(MMIConfig.ProgFontType, MMIConfig.ScrParam_ProgFontSize * (float)MMIConfig.ScreenStretch,
                System.Drawing.FontStyle.Regular);
            m_octMonProg2.Text = "";
            m_octMonProg2.OpMode = OCText.EOpMode.READONLY;
            m_octMonProg2.Visible = Machine.isEnableAxesGroup;

			//Scr_SpindleInfo
			m_scrSpindleInfo.Visible = false;
			m_scrSpindleInfo.DoBrowserAction += new DoBrowserActionEventHandler(RaiseBrowserAction);

			//BreakPointHandler
			m_LineSearch = new BreakPointHandler();
			m_LineSearch.GetPercentage += new BreakPointHandler.GetPercentageHandler(LineSearch_GetPercentage);

			//Timer
			m_tmr100ms.Enabled = true;
			m_tmr100ms.Interval = 100;
			m_tmr100ms.Tick += new EventHandler(tmr_100ms_Tick);
			m_tmr300ms.Enabled = false;
			m_tmr300ms.Interval = 300;
			m_tmr300ms.Tick += new EventHandler(tmr_300ms_Tick);
			//存到Controls
			this.Controls.Add(m_scrMonSubData);
			this.Controls.Add(m_scrSpindleInfo);
			this.Controls.Add(m_ocsMonitor);
			this.Controls.Add(m_octMonProg);
			this.Controls.Add(m_octMonProg2);

			//各別機種有作設定
			if (Machine.isNewMMI)
			{
				if (Machine.isMill)
				{
					m_bKeepSimulationVisible = false;
				}
				else
				{
					m_bKeepSimulationVisible = true;
				}
			}
			else
			{
				m_bKeepSimulationVisible = true;
			}

			//與刀具資訊保存有關
			if (Machine.Param.isSaveToolData)
			{
				int nTempToolID = Cnc.RegistryVar[10420];
				Cnc.PLC.RRegister[525] = nTempToolID;
				m_nKeepToolNoArray[0] = nTempToolID;

				nTempToolID = Cnc.RegistryVar[10421];
				Cnc.PLC.RRegister[535] = Cnc.RegistryVar[10421];
				m_nKeepToolNoArray[1] = nTempToolID;
				
				nTempToolID = Cnc.RegistryVar[10422];
				Cnc.PLC.RRegister[545] = Cnc.RegistryVar[10422];
				m_nKeepToolNoArray[2] = nTempToolID;
				
				nTempToolID = Cnc.RegistryVar[10423];
				Cnc.PLC.RRegister[555] = Cnc.RegistryVar[10423];
				m_nKeepToolNoArray[3] = nTempToolID;
			}

		    // Program panes are placed first, then OnResize(null) positions the simulation view
		    // and the sub-screens.
		    LayoutOCText();
			OnResize(null);
		}

		/// <summary>
		/// Registers polling and enables panel refresh, shows the parameter page on the new MMI,
		/// applies simulation visibility, reloads both views, starts both timers and reports any
		/// pending load error once.
		/// </summary>
		protected override void On_Show()
		{
			RegisterPollingDevice();
			m_ocbMonStatus.RefreshEnabled = true;
			if (Machine.isNewMMI)
			{
				ShowParameterSet();
			}

            m_octMonProg.BringToFront();
            if (Machine.isEnableAxesGroup) m_octMonProg2.BringToFront();
			ShowSimu();
			PutMainTitle("STR::Fenu::Main::MenuRun");

			// A reload is forced only in interpolation mode 3; otherwise the loaders reload only
			// when they detect a change.
			LoadOCSimuFile(Cnc.RegistryVar.Polling(4030) == 3);
			LoadOCTextFile(Cnc.RegistryVar.Polling(4030) == 3);
			m_tmr100ms.Enabled = true;
			m_tmr300ms.Enabled = true;
            
			if (m_bFileLoadErr)
			{
				m_bFileLoadErr = false;
				ShowMessageBox.Show(m_szLoadErr, ResMap.Lookup("MMI::Run::Title"));
			}

			// Mills have no delta-angle function, so that button is disabled and hidden.
			if (Machine.isMill)
			{
				SetFenuButton("SetDeltaAngle", EBtn.Disable);
				SetFenuButton("SetDeltaAngle", EBtn.Invisible);
			}
		}
		
		/// <summary>
		/// Sizes the simulation view, then places the sub-data and spindle-info screens on the same
		/// Pan_RunSubStatus rectangle.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			PanelRectangle panelSize;
			Rectangle clientSize = GetClientRect();
			if (m_ocsMonitor != null)
			{
				AdjustSimuViewSize();
			}

			if (m_scrMonSubData != null)
			{
				panelSize = new PanelRectangle(m_szMonSTDData_XML, "Pan_RunSubStatus");
				if (panelSize.DataValid)
				{
					m_scrMonSubData.Location = ReLayout.Point(panelSize.Left, panelSize.Top);
					m_scrMonSubData.Size = ReLayout.Size(panelSize.Width, panelSize.Height);
				}
				else
				{
					// Fallback to the right third in design units: with Width 800 and stretch 1, x
					// = 800 × 2 / 3 − 30 = 503 and width = 800 / 3 + 30 = 296.
					m_scrMonSubData.Location = ReLayout.Point(
						(int)(Width / MMIConfig.ScreenStretch) * 2 / 3 - 30, 0);
					m_scrMonSubData.Size = ReLayout.Size(
						(int)(Width / MMIConfig.ScreenStretch) / 3 + 30,
						(int)(Height / MMIConfig.ScreenStretch));
				}
			}
			if (m_scrSpindleInfo != null)
			{
				panelSize = new PanelRectangle(m_szMonSTDData_XML, "Pan_RunSubStatus");
				if (panelSize.DataValid)
				{
					m_scrSpindleInfo.Location = ReLayout.Point(panelSize.Left, panelSize.Top);
					m_scrSpindleInfo.Size = ReLayout.Size(panelSize.Width, panelSize.Height);
				}
				else
				{
					// This fallback uses client pixels directly rather than ReLayout, and only
					// half the client height plus 5.
					m_scrSpindleInfo.Location = new Point(
						clientSize.X + clientSize.Width * 2 / 3 - 30, 0);
					m_scrSpindleInfo.Size = new Size(
						clientSize.Width / 3 + 30, clientSize.Height / 2 + 5);
				}
			}
			base.OnResize(e);
		}
		#endregion



		#region Private method

		/// <summary>
		/// On the old MMI it resets to simulation shown, the G-code page, tool wear hidden and
		/// Distance coordinates; it always closes any sub-screen and switches the function menu
		/// when given a non-empty name.
		/// </summary>
		private void ShowMenuRun(String szFenuname)
		{
			//reset部分會隨機器不同有一些變動
			if (!Machine.isNewMMI)
			{
				m_bKeepSimulationVisible = true;
				m_nMonDataCurPage = (int)MonDataPageNum.GcodeState;
				RaiseBrowserAction(this, new ActionEventArgs("DoHideToolWear"));
                m_ocbMonStatus.ComponentProperty["Coord_Distance.CoordType"] = Convert.ToString((byte)ECoordType.Distance);
			}

			if (m_scrActive != null)
			{
				SubScreenHide(m_scrActive);
				m_scrActive = null;
			}

			if (szFenuname != null && szFenuname.Length > 0)
			{
				CustomApi.ChangeFenuDependOnType(szFenuname, 0);
			}

			if (!Machine.isNewMMI)
			{
				return;
			}

			//playback 
			//若目前狀態是"顯示刀補"=>重置成"顯示模擬"
			//若目前狀態是"顯示模擬"=>重置成"顯示刀補"
			//回主選單也要重置成某個狀業面
			if (m_bKeepToolWearVisible)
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
				// With tool wear kept visible the simulation is hidden; otherwise DoShowSimu
				// restores it and the current sub-data page.
				DoHideSimu(null, null);
			}
			else
			{
				DoShowSimu(null, null);
			}
		}

		/// <summary>
		/// Applies m_bKeepSimulationVisible to the view's visibility and refresh and to the
		/// GraphAdjust button.
		/// </summary>
		private void ShowSimu()
		{
			if (m_bKeepSimulationVisible == false)
			{
				m_ocsMonitor.Visible = false;
				m_ocsMonitor.RefreshEnabled = false;
				SetFenuButton("GraphAdjust", EBtn.Disable);
			}
			else
			{
				m_ocsMonitor.Visible = true;
				m_ocsMonitor.BringToFront();
				m_ocsMonitor.RefreshEnabled = true;
				SetFenuButton("GraphAdjust", EBtn.Enable);
			}
		}

		/// <summary>
		/// The new MMI shows whichever page m_nMonDataCurPage selects; the old MMI always shows the
		/// sub-data screen and skips the switch if it is already active.
		/// </summary>
		private void ShowParameterSet()
		{
			RaiseChangeFenu("MenuRunParaSet");

			if(Machine.isNewMMI)
			{
				SwitchSubDataPage();
			}
			else
			{
				if (m_scrActive != m_scrMonSubData)
				{
					if (m_scrActive != null)
					{
						SubScreenHide(m_scrActive);
						m_scrActive = null;
					}
					m_scrActive = m_scrMonSubData;
					ScreenName = "MonSubData";
					SubScreenShow(m_scrActive);
				}
			}

			if (Machine.isEnableAxesGroup)
			{
				SetFenuButton("GCodeDisplaySwitch", EBtn.Enable);
				SetFenuButton("GCodeDisplaySwitch", EBtn.Visible);
			}
		}

		/// <summary>
		/// Hides the current sub-screen, then shows the page for m_nMonDataCurPage; the G-code page
		/// leaves m_scrActive null, so focus returns to the panel or the simulation view.
		/// </summary>
		private void SwitchSubDataPage()
		{
			if(m_scrActive != null)
			{
				SubScreenHide(m_scrActive);
				m_scrActive = null;
			}

			switch(m_nMonDataCurPage)
			{
				case (int)MonDataPageNum.GcodeState:
					HideAxisLoadingRate();
					SetChildFocus();
					ScreenName = "Monitor";
					m_szHelpFile = ScreenName;
					break;

				case (int)MonDataPageNum.MonData:
					m_scrActive = m_scrMonSubData;
					SubScreenShow(m_scrActive);
					ScreenName = "MonSubData";
					m_szHelpFile = ScreenName;
					break;

				case (int)MonDataPageNum.SpindleInfo:
					ShowAxisLoadingRate();
					m_scrActive = m_scrSpindleInfo;
					SubScreenShow(m_scrActive);
					ScreenName = "SpindleInfo";
					m_szHelpFile = ScreenName;
					break;
			}
		}

		/// <summary>
		/// Only ARM serial-servo machines switch the coordinate component to Meter for the
		/// spindle-info page.
		/// </summary>
		private void ShowAxisLoadingRate()
		{
			if (!m_bARMSerialServo) return;
            m_ocbMonStatus.ComponentProperty["Coord_Distance.CoordType"] = Convert.ToString((byte)ECoordType.Meter);
		}

		/// <summary>
		/// Puts the coordinate component back to Distance when leaving the spindle-info page, again
		/// only on ARM serial-servo machines.
		/// </summary>
		private void HideAxisLoadingRate()
		{
			if (!m_bARMSerialServo) return;
            m_ocbMonStatus.ComponentProperty["Coord_Distance.CoordType"] = Convert.ToString((byte)ECoordType.Distance);
		}

		/// <summary>
		/// Writes the bool as "True" or "False" into the Visible property of the three loading-rate
		/// components.
		/// </summary>
		private void DisplayLoadingRate(Boolean bVisible)
		{
            m_ocbMonStatus.ComponentProperty["Met_LoadingRate.Visible"] = bVisible.ToString();
            m_ocbMonStatus.ComponentProperty["Lab_LoadingRate.Visible"] = bVisible.ToString();
            m_ocbMonStatus.ComponentProperty["Lab_Percent.Visible"] = bVisible.ToString();
		}

		/// <summary>
		/// Overwrites any existing file; with axes groups it writes one "$n" marker plus a blank
		/// line per group, so two groups give "$1", "", "$2", "".
		/// </summary>
		private void CreateEmptyNcFile(String szFilename)
		{
			//因為開自動資料夾時會有 NC檔不存在 的Exception
			//所以強制做一個空的 NC檔到NC資料夾 
			StreamWriter pwMdiFile;
			pwMdiFile = new StreamWriter(Paths.CncDir.NC + "\\" + szFilename, false);
            if (Machine.isEnableAxesGroup)
            {
                for (int i = 0; i < Machine.AxesGroup.CurrGpNum; i++)
                {
                    pwMdiFile.WriteLine("$" + (i + 1).ToString());
                    pwMdiFile.WriteLine();
                }
            }
            else
            {
                pwMdiFile.WriteLine();
            }
			pwMdiFile.Close();
		}

		/// <summary>
		/// Entering MDI makes sure an MDIBlock file exists before the views reload.
		/// </summary>
		private void On_CncModeChanged(Object sender, EventArgs e)
		{
			//當MDI開啟時,要用一個空檔代替MDIPROG資料夾下的檔案
			if (Cnc.State.Polling(5) == (int)Cnc.ECncMode.MDI)
			{
				if (!Directory.Exists(Paths.CncDir.NC))
				{
					ShowMessageBox.Show("IO Exception or Folder path is not found", "MDI Input");
					return;
				}

				// The file is rebuilt when it is missing or its group markers no longer fit the
				// current axes group count.
				if (!File.Exists(Paths.CncDir.NC + "\\MDIBlock") || 
					!NcFile.isFitAxesGpNumber(Paths.CncDir.NC + "\\MDIBlock"))
				{
					CreateEmptyNcFile("MDIBlock");
				}
			}

			LoadOCSimuFile(Cnc.RegistryVar.Polling(4030) == 3);
			LoadOCTextFile(Cnc.RegistryVar.Polling(4030) == 3);
		}

		private void On_CncStatusChanged(Object sender, EventArgs e)
        {
			LoadOCSimuFile(Cnc.RegistryVar.Polling(4030) == 3);
			LoadOCTextFile(Cnc.RegistryVar.Polling(4030) == 3);
        }
	    /// <summary>
	    /// Stops both timers; On_Show turns them back on.
	    /// </summary>
	    private void Cnc_SvoPowerOff(Object sender, EventArgs e)
	    {
            m_tmr100ms.Enabled = false;
            m_tmr300ms.Enabled = false;
	    }
        
        
		/// <summary>
		/// Reloads the simulation when IsNeedRedrawOCSimu reports a change or bMustReload is set,
		/// aborting the running simulation first.
		/// </summary>
		private void LoadOCSimuFile(bool bMustReload)
		{

            // This check runs before the Loaded test, so the snapshot update inside
            // isSimuSettingChange happens even when the method then returns early.
            Boolean bIsNeedReloadMainFile = IsNeedRedrawOCSimu();
			try
			{
				if (!Loaded) return;
				if (!bIsNeedReloadMainFile&&!bMustReload) return;
                
				String szMainProgPath = Paths.CncDir.PollingCurMainProgNC + "\\" + CurrentSimuProgName;
				m_ocsMonitor.Abort();
				m_ocsMonitor.OpMode = GetMonitorSimuBoxMode();
				ComponentApi.SetSimulationInfo(m_ocsMonitor, m_ocsMonitor.OpMode, szMainProgPath,m_nSimuGroupID);
				// The alarm-popup guard is reset only on a detected change, not on a forced
				// reload.
				if (bIsNeedReloadMainFile)
				{
					m_bPopAlarmYet = false;
				}
				OCSimuView.TObjectMargin margin;
                // Registry 4033 to 4038 give Xmin, Ymin, Zmin, Xmax, Ymax and Zmax in that order.
                margin.Xmin = Convert.ToDouble(Cnc.RegistryVar.Polling(4033));
                margin.Ymin = Convert.ToDouble(Cnc.RegistryVar.Polling(4034));
                margin.Zmin = Convert.ToDouble(Cnc.RegistryVar.Polling(4035));
                margin.Xmax = Convert.ToDouble(Cnc.RegistryVar.Polling(4036));
                margin.Ymax = Convert.ToDouble(Cnc.RegistryVar.Polling(4037));
                margin.Zmax = Convert.ToDouble(Cnc.RegistryVar.Polling(4038));
				// In mode 2, which GetMonitorSimuBoxMode maps to PLANE, the configured simulation
				// is not played here.
				if (Cnc.RegistryVar.Polling(4030) != 2)
				{
					PlaySimuWithUnitMode(margin);
				}
				// The stored write time is what IsSimuProgramModified compares on later ticks.
				m_SimulastWriteTime = GetProgramModifiedTime(m_ocsMonitor.MainProgram);
			}
			catch (Exception e)
			{
				// The error is only recorded here; On_Show or ReloadProgAndSimu shows it to the
				// user.
				m_bFileLoadErr = true;
				m_szLoadErr = e.Message;
			}
		}

		/// <summary>
		/// Skips the reload when the file is unchanged, the pane already shows the current program
		/// and no reload is forced; any exception is swallowed, so the pane keeps its old content.
		/// </summary>
		private void LoadOCTextFile(bool bMustReload)
		{
			try
			{
				if (!Loaded) return;
				if (!IsMainProgramFileModified() &&
					IsOCTextFile_EqualTo_CurrentProgram() && !bMustReload) return;
				//這只能防止MDI連續執行，無法防止AUTO執行完自動清除
				//為了MDI功能需求
				if (CurrentProgramName.Length == 0)
				{
					return;
				}

				if (Machine.isEnableAxesGroup)
				{
					//FileDNC不用reload型式
					if (Cnc.State.CurrentExeProgram(1) == "NETDNC" &&
						Cnc.State.CurrentExeProgram(2) == "NETDNC")
					{
						return;
					}
					else if (Cnc.State.CurrentExeProgram(1) == "FILEDNC" &&
						Cnc.State.CurrentExeProgram(2) == "FILEDNC")
					{
						m_lastWriteTime = GetProgramModifiedTime(DNCVar.DNC_FileName);
						m_lastWriteTime2 = GetProgramModifiedTime(DNCVar.DNC_FileName);
						LoadFiles(
							Path.GetDirectoryName(DNCVar.DNC_FileName),
							Path.GetFileName(DNCVar.DNC_FileName));
					}
					else
					{
						// Any other mix, including only one group on DNC, uses the directory from
						// GetFilePath and records each group's own write time.
						String fileDirPath = GetFilePath();
						m_lastWriteTime = GetProgramModifiedTime(
							fileDirPath + "\\" + Cnc.State.CurrentExeProgram(1));
						m_lastWriteTime2 = GetProgramModifiedTime(
							fileDirPath + "\\" + Cnc.State.CurrentExeProgram(2));
						LoadFiles(fileDirPath, CurrentProgramName);
					}
				}
				else
				{
					String szProgPath = Cnc.State.CurrentExeProgram(1);
					if (szProgPath == "NETDNC")
					{
						return;
					}
					else if (szProgPath == "FILEDNC")
					{
						m_lastWriteTime = GetProgramModifiedTime(DNCVar.DNC_FileName);

						LoadFiles(
							Path.GetDirectoryName(DNCVar.DNC_FileName),
							Path.GetFileName(DNCVar.DNC_FileName));
					}
					else
					{
						m_lastWriteTime = GetProgramModifiedTime(GetFilePath() + "\\" + szProgPath);
						LoadFiles(GetFilePath(), CurrentProgramName);
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Returns the current main-program directory when the executing file exists there, and the
		/// NC directory in every other case.
		/// </summary>
		private String GetFilePath()
		{
			string szProgName = Cnc.State.CurrentExeProgram(1);
			if (File.Exists(Paths.CncDir.PollingCurMainProgNC + "\\" + szProgName))
			{
				return Paths.CncDir.PollingCurMainProgNC;
			}
			else if (File.Exists(Paths.CncDir.NC + "\\" + szProgName))
			{
				return Paths.CncDir.NC;
			}
			else
			{
				return Paths.CncDir.NC;
			}
		}

        /// <summary>
        /// 判斷主程式是否更改。
        /// </summary>
        /// <returns>取得檔案最後修改時間，若更改則為true。</returns>
        private bool IsSimuProgramModified()
        {
            // Reports no change while the machine is busy, so the simulation is not redrawn
            // mid-run; a missing file reads as the default DateTime, which differs from any stored
            // real time.
            if (Machine.Status.isBusy) return false;

            DateTime fileModified = GetProgramModifiedTime(Paths.CncDir.PollingCurMainProgNC + "\\" + Cnc.State.MainProgram(1));
            if (m_SimulastWriteTime != fileModified)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 由於可能會有程式側次，所以使用StartUp Main判斷重新作圖。
        /// 判斷主程式是否重新改變或按下iProg。
        /// </summary>
        /// <returns>如有更動則回傳True</returns>
		private bool IsNeedRedrawOCSimu()
		{
            // DNC programs return false before any of the path, file time or settings checks run.
            String szProgPath = Cnc.State.CurrentExeProgram(1);

            if (szProgPath == "NETDNC" || szProgPath == "FILEDNC")//無法比較，直接回傳false
            {
                return false;
            }

            String szSimuProgPath = m_ocsMonitor.MainProgram;
        	String szCurProgPath = Paths.CncDir.PollingCurMainProgNC + "\\" + CurrentSimuProgName;

            if (szSimuProgPath != szCurProgPath)//判斷是否自動換程式去模擬未被模擬過的程式
            {
                return true;
            }
            // The settings check is reached only when the path matches and the file is unchanged,
            // so a settings change is picked up on a later call if an earlier test fires first.
            if (IsSimuProgramModified())
            {
                return true;
            }
            if (isSimuSettingChange())
            {
                return true;
            }
            return false;
		}

        /// <summary>
        /// 目前模擬程式與資料夾中所有檔案比較，判斷是否相同
        /// </summary>
        /// <returns>相同，true;否則,false</returns>
        private Boolean IsOCTextFile_EqualTo_CurrentProgram()
        {
            if (m_octMonProg.FileName != Paths.CncDir.PollingCurMainProgNC + "\\" + CurrentProgramName)
            {
                if (m_octMonProg.FileName == DNCVar.DNC_FileName)
                {
                    return true;
                }
                return false;
            }
            return true; 
        }
        
		/// <summary>
		/// Returns false while busy; with axes groups it compares both groups' write times against
		/// m_lastWriteTime and m_lastWriteTime2, otherwise only group 1's.
		/// </summary>
		private Boolean IsMainProgramFileModified()
		{
			if (Machine.Status.isBusy)
			{
				return false;
			}
			DateTime fileModified;
			if (Machine.isEnableAxesGroup)
			{
				if (Cnc.State.CurrentExeProgram(1) == "NETDNC" &&
					Cnc.State.CurrentExeProgram(2) == "NETDNC")
				{
					return false;
				}
				else if (Cnc.State.CurrentExeProgram(1) == "FILEDNC" &&
					Cnc.State.CurrentExeProgram(2) == "FILEDNC")
				{
					fileModified = GetProgramModifiedTime(DNCVar.DNC_FileName);
					DateTime otherFileModified = GetProgramModifiedTime(DNCVar.DNC_FileName);
					
					if (m_lastWriteTime != fileModified ||
						m_lastWriteTime2 != otherFileModified)
					{
						return true;
					}
				}
				else
				{
					// The multi-group path builds its paths from CurMainProgNC, while the
					// single-group path uses PollingCurMainProgNC.
					fileModified = GetProgramModifiedTime(
						Paths.CncDir.CurMainProgNC + "\\" +	Cnc.State.CurrentExeProgram(1));
					DateTime otherFileModified = GetProgramModifiedTime(
						Paths.CncDir.CurMainProgNC + "\\" + Cnc.State.CurrentExeProgram(2));
					if (m_lastWriteTime != fileModified ||
						m_lastWriteTime2 != otherFileModified)
					{
						return true;
					}
				}
			}
			else
			{
				String szProgPath = Cnc.State.CurrentExeProgram(1);
				if (szProgPath == "NETDNC")
				{
					return false;
				}
				else if (szProgPath == "FILEDNC")
				{
					fileModified = GetProgramModifiedTime(DNCVar.DNC_FileName);
				}
				else
				{
					fileModified = GetProgramModifiedTime(
						Paths.CncDir.PollingCurMainProgNC + "\\" + szProgPath);
				}
				if (m_lastWriteTime != fileModified)
				{
					return true;
				}
			}
			return false;
		}

        /// <summary>
        /// On the first differing slot it copies the whole current snapshot into the backup and
        /// returns true, so each change is reported once.
        /// </summary>
        private bool isSimuSettingChange()
        {
            int[] nSimuSettingArray = GetSimuSetting();
            for (int i = 0; i < nSimuSettingArray.Length; i++)
            {
                if (m_nSimuSettingValBakArray[i] != nSimuSettingArray[i])
                {
                    for (int j=0;j<nSimuSettingArray.Length;j++)
                    {
                       m_nSimuSettingValBakArray[j]=nSimuSettingArray[j];
                    }
                    return true;
                }
            }
            return false;
        }

		/// <summary>
		/// A missing file gives the default DateTime, which is also the value stored when such a
		/// file was last loaded.
		/// </summary>
		private DateTime GetProgramModifiedTime(String szNcFile)
		{
			if (File.Exists(szNcFile) == false)
			{
				return new DateTime();
			}
			return NcFile.LastWriteTime(szNcFile);
		}

		

		private void m_ocbMonStatus_OnHintChanged(Object sender, OCBrowser.HintChangedEventArgs e)
		{
			RaisePutHint(null, new HintEventArgs(m_ocbMonStatus.HintLine));
		}
		/// <summary>
		/// Creates the sub-data screen and popup, subscribes to CNC mode, status and servo-off
		/// events and to main-program selection, and sets the default screen and help names.
		/// </summary>
		private void CreateScreen()
		{
			m_scrMonSubData = new Scr_MonSubData();
			m_scrMonSubData.Visible = false;
			m_scrMonSubData.DoReadInput += new DoReadInputHandler(RaiseReadInputLine);
			m_scrMonSubData.DoBrowserAction += new DoBrowserActionEventHandler(RaiseBrowserAction);
			//message display
			m_scrMsgDisplay.Location = new Point(100, 150);
			m_scrMsgDisplay.Size = new Size(600, 194);
			m_scrMsgDisplay.Parent = this;
			m_scrMsgDisplay.DoBackPreScreen += new DoBackPreScreenHandler(PopupScreenClose);
			m_scrMsgDisplay.Visible = false;
			// Client area in 724 × 410 design units; the fallback sizes in OnResize and
			// AdjustSimuViewSize derive from the client rectangle.
			ClientSize = ReLayout.Size(724, 410);
			MMIApi.DoSelectedMainProgram += MMIApi_DoSelectedMainProgram;

			Sys.CncEvent.CncModeChanged += new EventHandler(On_CncModeChanged);
			Sys.CncEvent.CncStatusChanged += new EventHandler(On_CncStatusChanged);
            Sys.CncEvent.CncSvoPowerOff += new EventHandler(Cnc_SvoPowerOff);
			ScreenName = "Monitor";
			m_szHelpFile = ScreenName;
		}

		private void m_ocbMonStatus_OnFocusChanged(Object sender, OCBrowser.BrowserEventArgs e)
		{			
			m_szFocusField = e.ComponentName;
			RaisePutHint(null, new HintEventArgs(""));
		}

        /// <summary>
        /// Blocks editing the N-label field while the machine is busy, and clears the background
        /// input box so the typed value is discarded.
        /// </summary>
        private void m_ocbMonStatus_OnRequestEdit(Object sender, OCBrowser.RequestEditEventArgs e)
        {
            //如果是N74但目前是執行中則不能更改值
            if ((e.ComponentName == "Inp_NLabelValue") && Machine.Status.isBusy)
            {
                e.bHandled = true;
                ShowMessageBox.Show(ResMap.Lookup("MMI::Common::RunnungCannotInp"), ResMap.Lookup("MMI::WorkPieceLathe::ConfirmTitle"));

                //強迫清除設定值
                Sys.BackgndBrowser.ComponentProperty["Inl_Inputbox.Value"] = "";
            }
        }

		private void m_ocbMonStatus_OnEditorClose(Object sender, OCBrowser.EditorCloseEventArgs e)
		{
			//後面New MMI才有的
			int ncode = 0;
			int value = 0;
			// R21 is read before the visibility and field checks; it picks which group's pane and
			// line offset the search uses.
			int nAxisCompileState = Cnc.PLC.RRegister.Polling(21);			
			if (Visible == false)
			{
				return;
			}
			if (m_szFocusField != "Inp_NLabelValue")
			{
				return;
			}
			String putchar = m_ocbMonStatus.ComponentProperty[m_szFocusField + ".Value"].Trim();
			// Needs an executing program and non-empty input, and the user must then confirm the
			// search dialog.
			if (Cnc.State.CurrentExeProgram(1).Length == 0 || putchar.Length == 0)
			{
				return;
			}

			if (ShowMessageBox.Show(ResMap.Lookup("MMI::BreakPoint::SearchWait"), ResMap.Lookup("MMI::Run::Title"), Frm_MMIMessageBox.InputButton.OKCancel)
				== DialogResult.Cancel)
			{
				return;
			}

			// Taking the first character is in range because empty input has already returned.
			String szFirstWord = putchar.Substring(0, 1);
			if (Str.Equ(szFirstWord, "N", true))
			{
				String str = putchar.Substring(1, putchar.Length - 1);
				ncode = Num.FastIntParse(str);
				// N numbers below 1, including text that parses to 0, are rejected with a message.
				if (ncode < 1)
				{
					ShowMessageBox.Show(ResMap.Lookup("MMI::Message::InvalidDataInput"), 
						ResMap.Lookup("MMI::BreakPoint::SearchNoFind::Title"), Frm_MMIMessageBox.InputButton.OK);
					return;
				}

				if (Machine.isEnableAxesGroup)
				{
					// R21 of 0 searches both panes, 1 only the first, 2 only the second, and 3 or
					// more neither.
					if (nAxisCompileState < 2)
					{
						value = m_octMonProg.FindNCode(ncode);
						if (value < 0)
						{
							ShowMessageBox.Show(ResMap.Lookup("MMI::BreakPoint::Prog1SearchNoFind"),
								ResMap.Lookup("MMI::BreakPoint::SearchNoFind::Title"), Frm_MMIMessageBox.InputButton.OK);
							return;
						}             
						Cnc.PutBreakLineNo(1, ncode, value + 1);
					}
					if (nAxisCompileState == 2 || nAxisCompileState == 0)
					{
						value = m_octMonProg2.FindNCode(ncode);
						if (value < 0)
						{
							ShowMessageBox.Show(ResMap.Lookup("MMI::BreakPoint::Prog2SearchNoFind"),
								ResMap.Lookup("MMI::BreakPoint::SearchNoFind::Title"), Frm_MMIMessageBox.InputButton.OK);
							return;
						}             
						Cnc.PutBreakLineNo(2, ncode, value + m_iAxesGroupStartLineNo[1] + 1);
					}
				}
				else
				{
					value = m_octMonProg.FindNCode(ncode);
					if (value < 0)
					{
						ShowMessageBox.Show(ResMap.Lookup("MMI::BreakPoint::SearchNoFind"),
							ResMap.Lookup("MMI::BreakPoint::SearchNoFind::Title"), Frm_MMIMessageBox.InputButton.OK);
						return;
					}             
					Cnc.PutBreakLineNo(1, ncode, value + 1);
				}
			}
			else
			{
				if (Str.Equ(szFirstWord, "L", true))
				{
					// "L15" gives ncode 15 and a 0-based value of 14; a bare "15" is handled the
					// same way.
					String szLineNo = putchar.Substring(1, putchar.Length - 1);
					ncode = Num.FastIntParse(szLineNo);
					value = ncode - 1;
				}
				else if (Num.isNonNegativeInt(putchar))
				{
					ncode = Num.FastIntParse(putchar);
					value = ncode - 1;
				}
				else
				{
					int nSearchOffset = Add.Int(Mul.Int(m_octMonProg.LineNo, 256), 256);
					//******* Line SearchText Start
					int iSearchResult = (int)m_octMonProg.Find(putchar, nSearchOffset, int.MaxValue);
					if (iSearchResult < 0)
					{
						ShowMessageBox.Show(ResMap.Lookup("MMI::Program::SearchNotFound"),
							ResMap.Lookup("MMI::BreakPoint::SearchNoFind::Title"), Frm_MMIMessageBox.InputButton.OK);
						return;
					}
					//寫入 Result DeTai = Result Position/256 
					value = iSearchResult / 256;	//寫入Local_Section::DeTai
					//******* Line SearchText End
				}
				// Line and text searches go to group 1 while R21 is below 2, otherwise to group 2
				// with its start-line offset.
				if (nAxisCompileState < 2)
				{
					Cnc.PutBreakLineNo(1, -1, value + 1);
				}
				else
				{
					Cnc.PutBreakLineNo(2, -1, value + m_iAxesGroupStartLineNo[1] + 1);
				}
			}

			// When parameter 3851 is 888800, macro O888800 is deleted if present, a progress popup
			// is shown and a background line search is started if none is running.
			if (Cnc.Param.Polling(3851) == 888800)
			{
				String szIflfpath = Paths.CncDir.Macro + "\\O888800";
				if (File.Exists(szIflfpath))
					File.Delete(szIflfpath);

				setScreenFront(m_scrMsgDisplay);
				m_scrMsgDisplay.PutTitleString(ResMap.Lookup("MMI::BreakPoint::Title"));
				m_scrMsgDisplay.UpdateMessage(Cnc.State.CurrentExeProgram(1) + " " + ResMap.Lookup("MMI::BreakPoint::InSearch") + "0%");
				RaiseChangeFenu("BreakpointSearchBox");

				if (m_LineSearch.IsBusy() == 0)
				{
				    String path = Cnc.State.CurrentExeProgram(1);
                    if (path == "NETDNC")
                    {
                        // NETDNC returns here with the popup still shown and focus not restored.
                        return;
                    }
                    else if (path == "FILEDNC")
                    {
                        m_LineSearch.Start(DNCVar.DNC_FileName, value);
                    }
                    else
                    {
						m_LineSearch.Start(Paths.CncDir.PollingCurMainProgNC + "\\" +
	                        path, value);
                    }
				}
				else
				{
					m_scrMsgDisplay.UpdateMessage(ResMap.Lookup("MMI::BreakPoint::InBusy"));
				}
			}
			// Reached only when no early return fired, so a failed search leaves focus where the
			// message box put it.
			SetChildFocus();
		}

		private void setScreenFront(ScreenBase screen)
		{
			screen.Visible = true;
			screen.BringToFront();
			screen.Focus();
		}

		/// <summary>
		/// On the new MMI with axes groups and R21 equal to 2, the view takes the Pan_RunProgram
		/// rectangle; otherwise it uses Pan_RunSimulation.
		/// </summary>
		private void AdjustSimuViewSize()
		{
			PanelRectangle panelSize;
			Rectangle clientSize = GetClientRect();
			if (Machine.isNewMMI && Machine.isEnableAxesGroup && 
				Cnc.PLC.RRegister.Polling(21) == 2)
			{
				panelSize = new PanelRectangle(m_szMonSTDData_XML, "Pan_RunProgram");
			}
			else
			{
				panelSize = new PanelRectangle(m_szMonSTDData_XML, "Pan_RunSimulation");
			}

			if (panelSize.DataValid)
			{
				m_ocsMonitor.Location = ReLayout.Point(panelSize.Left, panelSize.Top);
				m_ocsMonitor.Size = ReLayout.Size(panelSize.Width, panelSize.Height);
				m_ocsMonitor.BorderStyle = panelSize.PanelBorder;
			}
			else
			{
				// Fallback to the top-left area: a 724 × 410 client gives 724 × 2 / 3 − 30 = 452
				// by 410 × 2 / 3 − 20 = 253.
				m_ocsMonitor.Location = new Point(
					clientSize.X, clientSize.Y);
				m_ocsMonitor.Size = new Size(
					clientSize.Width * 2 / 3 - 30, clientSize.Height * 2 / 3 - 20);
				m_ocsMonitor.BorderStyle = BorderStyle.Fixed3D;
			}
		}

        /// <summary>
        /// Snapshot layout: these 14 registry values fill slots 0 to 13 and the single K-state
        /// entry fills slot 14, which makes the 15 of MAX_SIMUSETTINGITEM.
        /// </summary>
        private readonly int[] m_nLRegListArray = { 4000, 4001, 4002, 4003, 4008, 4030, 4031, 4032, 4033, 4034, 4035, 4036, 4037, 4038 };
        private readonly int[] m_nKStateListArray = { 13 };
        private static readonly int MAX_SIMUSETTINGITEM = 15;
        private int[] m_nSimuSettingValBakArray = new int[MAX_SIMUSETTINGITEM];
		
		/// <summary>
		/// With axes groups the multi-group layout replaces the default main layout.
		/// </summary>
		private void SetBrowserXML()
		{
			m_szMonSTDData_XML = Paths.Res.RePath("Screen\\Monitor\\Brw_Monitor_Main.xml");
            if (Machine.isEnableAxesGroup)
            {
                m_szMonSTDData_XML = Paths.Res.RePath("Screen\\Monitor\\Brw_Monitor_Multi.xml");
            }
		}

		/// <summary>
		/// Updates run through Invoke on the popup's thread; at 100 % with the popup visible,
		/// FILEDNC raises the DNC breakpoint event with the found file position and the Run menu
		/// returns.
		/// </summary>
		private void LineSearch_GetPercentage(Int32 nPercentage, Int32 nSearchFileDataPos)
		{
			//實作IAP24含一閃即逝的問題
			m_scrMsgDisplay.Invoke((EventHandler)delegate
			{
				m_scrMsgDisplay.UpdateMessage(
					ResMap.Lookup("MMI::BreakPoint::InSearch") + nPercentage + " %");
				if (nPercentage >= 100)
				{
					if (m_scrMsgDisplay.Visible)
					{
                        String path = Cnc.State.CurrentExeProgram(1);
					    // NETDNC, and FILEDNC with position -1, return before the popup is hidden.
					    if (path == "NETDNC")
					    {
					        return;
					    }
					    else if (path == "FILEDNC")
					    {
                            if (nSearchFileDataPos == -1)
                            {
                                return;
                            }
					        DNCVar.RaiseDoDNCBreakPointSearch(this, nSearchFileDataPos);
					    }
					    CustomApi.ChangeFenuDependOnType("Run",0);
					}
					m_scrMsgDisplay.Visible = false;
					m_scrMsgDisplay.SendToBack();
				}
			});
		}

		private void EnabledViewPartProgramButton()
		{
			SetFenuButton("DoViewPartProgram1", EBtn.Enable);
			SetFenuButton("DoViewPartProgram2", EBtn.Enable);
			SetFenuButton("DoViewPartProgram3", EBtn.Enable);
			SetFenuButton("DoViewPartProgram4", EBtn.Enable);
		}

		private void DisabledViewPartProgramButton()
		{
			SetFenuButton("DoViewPartProgram1", EBtn.Disable);
			SetFenuButton("DoViewPartProgram2", EBtn.Disable);
			SetFenuButton("DoViewPartProgram3", EBtn.Disable);
			SetFenuButton("DoViewPartProgram4", EBtn.Disable);
		}

		private void RefershGcode()
		{
			// Dumps 8 modal values from system variable 1833 for each of groups 1 and 2; slots 0,
			// 1, 2, 6 and 7 are formatted directly, and slots 4 and 5 go through tables indexed by
			// parameter 3201.
			Object[] nGroupState1 = Cnc.SystemVar.Dump(1, 1833, 8);
			Object[] nGroupState2 = Cnc.SystemVar.Dump(2, 1833, 8);
			int nResetInitValue = Cnc.Param.Polling(3201);

			 String[] szUnitG20 = { "G70", "G70", "G20", "G20" };
			 String[] szUnitG21 = { "G71", "G71", "G21", "G21" };

			String[] szG95 = { "G94", "G94", "G98", "G94" };
			String[] szG94 = { "G95", "G95", "G99", "G95" };

            m_ocbMonStatus.ComponentProperty["Val_Interpolation.Caption"] = Format.ToGCode(nGroupState1[0].ToString());
            m_ocbMonStatus.ComponentProperty["Val_Interpolation_2.Caption"] = Format.ToGCode(nGroupState2[0].ToString());
            m_ocbMonStatus.ComponentProperty["Val_WorkPlane.Caption"] = Format.ToGCode(nGroupState1[1].ToString());
            m_ocbMonStatus.ComponentProperty["Val_WorkPlane_2.Caption"] = Format.ToGCode(nGroupState2[1].ToString());
			m_ocbMonStatus.ComponentProperty["Val_AbsRelMode.Caption"] = Format.ToGCode(nGroupState1[2].ToString());			
			m_ocbMonStatus.ComponentProperty["Val_AbsRelMode_2.Caption"] = Format.ToGCode(nGroupState2[2].ToString());

			// Values of 4 or more fall back to column 0, so the lookups below stay inside the
			// four-entry tables.
			if (nResetInitValue >= 4) nResetInitValue = 0;

			// Slot 4 equal to 94 takes the szG95 table: with parameter 3201 = 2 that is "G98",
			// otherwise the szG94 table gives "G99".
			if (Convert.ToInt32(nGroupState1[4]) == 94)
			{
                m_ocbMonStatus.ComponentProperty["Val_FeedRate.Caption"] = szG95[nResetInitValue];
			}
			else
			{
                m_ocbMonStatus.ComponentProperty["Val_FeedRate.Caption"] = szG94[nResetInitValue];
			}
			// Slot 5 equal to 70 takes szUnitG20: column 0 gives "G70", column 2 gives "G20".
			if (Convert.ToInt32(nGroupState1[5]) == 70)
			{
                m_ocbMonStatus.ComponentProperty["Val_Unit.Caption"] = szUnitG20[nResetInitValue];
			}
			else
			{
                m_ocbMonStatus.ComponentProperty["Val_Unit.Caption"] = szUnitG21[nResetInitValue];
			}
			if (Convert.ToInt32(nGroupState2[4]) == 94)
			{
                m_ocbMonStatus.ComponentProperty["Val_FeedRate_2.Caption"] = szG95[nResetInitValue];
			}
			else
			{
                m_ocbMonStatus.ComponentProperty["Val_FeedRate_2.Caption"] = szG94[nResetInitValue];
			}
			if (Convert.ToInt32(nGroupState2[5]) == 70)
			{
                m_ocbMonStatus.ComponentProperty["Val_Unit_2.Caption"] = szUnitG20[nResetInitValue];
			}
			else
			{
                m_ocbMonStatus.ComponentProperty["Val_Unit_2.Caption"] = szUnitG21[nResetInitValue];
			}
            m_ocbMonStatus.ComponentProperty["Val_ToolDiaComp.Caption"] = Format.ToGCode(nGroupState1[6].ToString());
            m_ocbMonStatus.ComponentProperty["Val_ToolDiaComp_2.Caption"] = Format.ToGCode(nGroupState2[6].ToString());
            m_ocbMonStatus.ComponentProperty["Val_TooLenComp.Caption"] = Format.ToGCode(nGroupState1[7].ToString());
            m_ocbMonStatus.ComponentProperty["Val_TooLenComp_2.Caption"] = Format.ToGCode(nGroupState2[7].ToString());
		}

		/// <summary>
		/// Splits each register's seconds into hours, minutes and seconds: 3725 gives 1 h 2 min 5
		/// s; R1011 fills the Acc labels and R1010 the others.
		/// </summary>
		private void RefershWorkTime()
		{
            int nVal1 = Cnc.PLC.RRegister.Polling(1011);
			int nSec = nVal1;
			int nMin, nHour;
			nMin = nSec / 60;
			nSec = nSec - nMin * 60;
			nHour = nMin / 60;
			nMin = nMin - nHour * 60;

			m_ocbMonStatus.ComponentProperty["Lab_AccHourValue.Caption"] = nHour.ToString();
			m_ocbMonStatus.ComponentProperty["Lab_AccMinValue.Caption"] = nMin.ToString();
			m_ocbMonStatus.ComponentProperty["Lab_AccSecValue.Caption"] = nSec.ToString();
            
            int nVal2 = Cnc.PLC.RRegister.Polling(1010);
			nSec = nVal2;
			nMin = nSec / 60;
			nSec = nSec - nMin * 60;
			nHour = nMin / 60;
			nMin = nMin - nHour * 60;

            m_ocbMonStatus.ComponentProperty["Lab_HourValue.Caption"] = nHour.ToString();
            m_ocbMonStatus.ComponentProperty["Lab_MinValue.Caption"] = nMin.ToString();
            m_ocbMonStatus.ComponentProperty["Lab_SecValue.Caption"] = nSec.ToString();
		}

		private void RefershG00Override()
		{
			long nNotRestart = Cnc.PLC.RRegister.Polling(18);
			Boolean bIfDisplayG00Override = true;
			// With CS_Ver 2 and R18 equal to 1 the rapid override shows "F0" instead of the
			// controller value.
			if (Machine.Param.CS_Ver == 2 && nNotRestart == 1)
			{
				bIfDisplayG00Override = false;
			}

			String resultRapid = "F0";
			if (bIfDisplayG00Override)
			{
				resultRapid = Cnc.GetRapidTravelOverride().ToString();
			}
			m_ocbMonStatus.ComponentProperty["Lab_G00_OverrideValue.Caption"] = resultRapid;
		}

		private void RefershFeedrateAndSpindle()
		{
            // Single-group layouts use unsuffixed component names; multi-group layouts use _1 and
            // _2 names for groups 1 and 2.
            if (!Machine.isEnableAxesGroup)
            {
                m_ocbMonStatus.ComponentProperty["Dis_Feedrate.Caption"] = Machine.AxesGroup.Feedrate(1);
                m_ocbMonStatus.ComponentProperty["Dis_Spindle.Caption"] = Machine.AxesGroup.SpindleSpeed(1);
            }
            else
            {
                m_ocbMonStatus.ComponentProperty["Dis_Feedrate_1.Caption"] = Machine.AxesGroup.Feedrate(1);
                m_ocbMonStatus.ComponentProperty["Dis_Spindle_1.Caption"] = Machine.AxesGroup.SpindleSpeed(1);
                m_ocbMonStatus.ComponentProperty["Dis_Feedrate_2.Caption"] = Machine.AxesGroup.Feedrate(2);
                m_ocbMonStatus.ComponentProperty["Dis_Spindle_2.Caption"] = Machine.AxesGroup.SpindleSpeed(2);
            }
		}

        /// <summary>
        /// Writes each tool register to its registry entry only when it differs from the cache; it
        /// runs only from the old-MMI branch of the 300 ms tick.
        /// </summary>
        private void RefershMultiTool()
        {
            //如果是單主軸就不需要更新刀號
            if (Machine.isEnableAxesGroup)
            {
                int nSpindle1Tool = Cnc.PLC.RRegister.Polling(525);
                int nSpindle2Tool = Cnc.PLC.RRegister.Polling(535);
                //存暫存器值在設定中
                if (Machine.Param.isSaveToolData)
                {
                    int nSpindle3Tool = Cnc.PLC.RRegister.Polling(545);
                    int nSpindle4Tool = Cnc.PLC.RRegister.Polling(555);

                    if (m_nKeepToolNoArray[0] != nSpindle1Tool)
                    {
                        Cnc.RegistryVar[10420] = nSpindle1Tool;
                        m_nKeepToolNoArray[0] = nSpindle1Tool;
                    }
                    if (m_nKeepToolNoArray[1] != nSpindle2Tool)
                    {
                        Cnc.RegistryVar[10421] = nSpindle2Tool;
                        m_nKeepToolNoArray[1] = nSpindle2Tool;
                    }
                    if (m_nKeepToolNoArray[2] != nSpindle3Tool)
                    {
                        Cnc.RegistryVar[10422] = nSpindle3Tool;
                        m_nKeepToolNoArray[2] = nSpindle3Tool;
                    }
                    if (m_nKeepToolNoArray[3] != nSpindle4Tool)
                    {
                        Cnc.RegistryVar[10423] = nSpindle4Tool;
                        m_nKeepToolNoArray[3] = nSpindle4Tool;
                    }
                }
            }
        }
		/// <summary>
		/// Only lathes refresh the tool number, shown as four digits: tool 5 becomes "0005".
		/// </summary>
		private void RefershTcode()
		{            
            //銑床不刷新刀號，從znm1開始刷新，不會使刀號消息
            if (Machine.isLathe)
            {
			    m_ocbMonStatus.ComponentProperty["Lab_ToolNo.Caption"] = Cnc.State.Polling(2).ToString("0000");
            }
		}

		#region Timer callback

		/// <summary>
		/// The new MMI refreshes modal G-codes; the old MMI instead shows group 1's feedrate from
		/// system variable 1822 and syncs tool numbers.
		/// </summary>
		private void tmr_300ms_Tick(Object sender, EventArgs e)
		{
            RefershFeedrateAndSpindle();
            RefershTcode();
            if (Machine.isNewMMI)
            {
                RefershGcode();
            }
            else
            {//舊機台刷新F數值
                String szTemp = Cnc.SystemVar.Polling(1, 1822).ToString();
                String szFeedrateShow="0";
                // Non-numeric values, and values not above 0.00001, are shown as "0".
                if (Num.isNumber(szTemp) && Convert.ToDouble(szTemp) > 0.00001)
                {
                    szFeedrateShow = szTemp;
                }
                m_ocbMonStatus.ComponentProperty["Inp_FeedrateValue.Value"] = szFeedrateShow;
                RefershMultiTool();
            }
			RefershWorkTime();			
			RefershG00Override();
            int nCompileState = Cnc.PLC.RRegister.Polling(21);
            int nBreakpointNcNo;
            // The N-label shows state 34 (group 2 line) when R21 is 2 or more, otherwise state 32
            // (group 1 line).
            if (nCompileState >= 2)
            {
                int nTotalLineNo = Convert.ToInt32( Cnc.State.Polling(34));
                nBreakpointNcNo = Convert.ToInt32(nTotalLineNo.ToString());
            }
            else 
            {
                nBreakpointNcNo = Convert.ToInt32(Cnc.State.Polling(32).ToString());
            }
            m_ocbMonStatus.ComponentProperty["Inp_NLabelValue.Value"] = nBreakpointNcNo.ToString();
            if (m_bShowLoadingRate) UpdateSpindleLoadingRate();
		}
        /// <summary>
        /// 更新主軸負載
        /// </summary>
        private void UpdateSpindleLoadingRate()
        {
            // The loading rate always comes from axis 1.
            int AxisNo = 1;
            int nload = Machine.AxesGroup.LoadingRate(AxisNo);
            m_ocbMonStatus.ComponentProperty["Lab_LoadingRate.Caption"] = nload.ToString();
            m_ocbMonStatus.ComponentProperty["Met_LoadingRate.MeterValue"] = nload.ToString();
        }

	    /// <summary>
	    /// K13 equal to 0 sets a millimetre grid, any other value an inch grid, and then replays
	    /// the simulation without margins.
	    /// </summary>
	    private void PlaySimuWithUnitMode()
	    {
            if (Cnc.State.Polling(13) == 0)//K13 inch mode
            {
                m_ocsMonitor.GridUnitMode = OCSimuView.EGridUnitMode.Milimeter;//給inch格式
            }
            else
            {
                m_ocsMonitor.GridUnitMode = OCSimuView.EGridUnitMode.Inch;//給mm格式
            }
	        m_ocsMonitor.Play();
	    }

        /// <summary>
        /// Same unit choice as the overload above, but the simulation is played inside the given
        /// margins.
        /// </summary>
        private void PlaySimuWithUnitMode(OCSimuView.TObjectMargin margin)
        {
            if (Cnc.State.Polling(13) == 0)//K13 inch mode
            {
                m_ocsMonitor.GridUnitMode = OCSimuView.EGridUnitMode.Milimeter;//給inch格式
            }
            else
            {
                m_ocsMonitor.GridUnitMode = OCSimuView.EGridUnitMode.Inch;//給mm格式
            }

            m_ocsMonitor.Play(margin);
        }
        private void tmr_100ms_Tick(Object sender, EventArgs e)
        {
            try
            {
                // With axes groups, a change in R21 reselects the simulated group, resizes the
                // view, forces a simulation reload and then records the new value.
                if (Machine.isEnableAxesGroup)
                {
                    int nAxisGpCompileState = Cnc.PLC.RRegister.Polling(21);
                    if (m_nPreR21 != nAxisGpCompileState)
                    {
                        if (nAxisGpCompileState == 2)
                        {
                            m_nSimuGroupID = 2;
                            m_nSimuStartLineNo = NcFile.GetAxisGroupStartLineNo(Paths.CncDir.CurMainProgNC + "\\" +
                                                                                Cnc.State.CurrentExeProgram(1), "$2");
                        }
                        else
                        {
                            m_nSimuGroupID = 1;
                            m_nSimuStartLineNo = NcFile.GetAxisGroupStartLineNo(Paths.CncDir.CurMainProgNC + "\\" +
                                                                                Cnc.State.CurrentExeProgram(1), "$1");
                        }
                        AdjustSimuViewSize();
                        LoadOCSimuFile(true);
                        m_nPreR21 = nAxisGpCompileState;
                    }
                    else
                    {
                        LoadOCSimuFile(false);
                    }
                    LoadOCTextFile(false);
                    // Cursors follow execution only when the source is not the worklist or the
                    // mode is MDI.
                    if (RunProgramStateFlag != (int) programSourceType.Worklist ||
                        Cnc.State.CncMode == Cnc.ECncMode.MDI)
                    {
                        UpdateAxesGroupProgramCursor(1, m_octMonProg);
                        UpdateAxesGroupProgramCursor(2, m_octMonProg2);
                    }
                }
                else
                {
                    int nBreakpointNcNo = Convert.ToInt32(Cnc.State.Polling(32).ToString());
                    LoadOCSimuFile(false);
                    LoadOCTextFile(false);
                    if (nBreakpointNcNo >= 1)
                    {
                        m_octMonProg.LineNo = nBreakpointNcNo - 1;
                    }
                    else
                    {
                        //for first line no 0
                        m_octMonProg.LineNo = 0;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Group 1 reads state 32 and group 2 state 34; group 1 also adds the "$1" start line of
        /// the file, so 5 with a start of 1 gives index 5.
        /// </summary>
        private void UpdateAxesGroupProgramCursor(int nCoordID, OCText octProgram)
        {
            int nNcNo = Convert.ToInt32(Cnc.State.Polling(30 + 2 * nCoordID).ToString());
            if (nCoordID == 1)
            {
                nNcNo += NcFile.GetAxisGroupStartLineNo(Paths.CncDir.CurMainProgNC + "\\" +
                                                              Cnc.State.CurrentExeProgram(1), "$1");
            }
            // A zero line puts the cursor on the first line; otherwise LineNo is set only when it
            // differs.
            if (nNcNo == 0)
            {
                octProgram.LineNo = 0;
                return;
            }
            if (octProgram.LineNo != nNcNo -1)
            {
                octProgram.LineNo = nNcNo - 1;
            }
        }


		#endregion
		/// <summary>
		/// 模擬類型INTERP預設為線路，如果是RMAPI/RMC則為立體圖
		/// </summary>
		/// <returns></returns>
		private Calleno.OpenCNC.Forms.OCSimuView.EOpMode GetMonitorSimuBoxMode()
		{
			// Registry 4030 picks the mode: 0 and 3 give LINE, 1 SOLID, 2 PLANE, and any other
			// value keeps LINE.
			Calleno.OpenCNC.Forms.OCSimuView.EOpMode opMode = Calleno.OpenCNC.Forms.OCSimuView.EOpMode.LINE;
			int nInterpMode = Cnc.RegistryVar.Polling(4030);
			switch (nInterpMode)
			{
				case 0 : 
				    opMode = Calleno.OpenCNC.Forms.OCSimuView.EOpMode.LINE;
				    break;
				case 1 : 
				    opMode = Calleno.OpenCNC.Forms.OCSimuView.EOpMode.SOLID;
				    break;
				case 2 : 
				    opMode = Calleno.OpenCNC.Forms.OCSimuView.EOpMode.PLANE;
				    break;
				case 3 :
                    opMode = Calleno.OpenCNC.Forms.OCSimuView.EOpMode.LINE;
				    break;
			}
			return opMode;
		}

		/// <summary>
		/// Clears the active sub-screen, closes the popup and ends the line search if the popup was
		/// visible, then goes up one menu level; exceptions are swallowed.
		/// </summary>
		private void PopupScreenClose(Object sender, EventArgs e)
		{
			try
			{
				m_scrActive = null;
				if (m_scrMsgDisplay.Visible)
				{
					SubScreenHide(m_scrMsgDisplay);
					m_LineSearch.ExitBreakPointSearch();
				}
				RaiseChangeFenu("..");
			}
			catch { }
		}

		private void LayoutOCText()
		{
		    if (Machine.isEnableAxesGroup)
		    {
                LayoutOCText_MultiAxesGroup();
		    }
		    else
		    {
		        LayoutOCText_SingleAxesGroup();
		    }
		    
		}

        /// <summary>
        /// When Pan_RunProgram is not defined in the layout the pane keeps its default position and
        /// size.
        /// </summary>
        private void LayoutOCText_SingleAxesGroup()
        {
            PanelRectangle panelSize;
            panelSize = new PanelRectangle(m_szMonSTDData_XML, "Pan_RunProgram");
            if (panelSize.DataValid)
            {
                m_octMonProg.Location = ReLayout.Point(panelSize.Left, panelSize.Top);
                m_octMonProg.Size = ReLayout.Size(panelSize.Width, panelSize.Height);
                m_octMonProg.BorderStyle = panelSize.PanelBorder;
            }    
        }
        /// <summary>
        /// The new MMI uses two separate layout panels; otherwise one panel is split in half.
        /// </summary>
        private void LayoutOCText_MultiAxesGroup()
        {
            if (Machine.isNewMMI) LayoutOCText_MultiAxesGroup_ARM();
            else LayoutOCText_MultiAxesGroup_X86();  
        }
        private void LayoutOCText_MultiAxesGroup_X86()
        {
            PanelRectangle panelSize;
            panelSize = new PanelRectangle(m_szMonSTDData_XML, "Pan_RunProgram");
            if (panelSize.DataValid)
            {
                m_octMonProg.Location = ReLayout.Point(panelSize.Left, panelSize.Top);
                // Width is halved in design units: a 400-wide panel gives two 200-wide panes.
                m_octMonProg.Size = ReLayout.Size(panelSize.Width / 2, panelSize.Height);
                m_octMonProg.BorderStyle = panelSize.PanelBorder;

                // The second pane is placed from the first pane's already-scaled pixel bounds, so
                // ReLayout is not applied again.
                m_octMonProg2.Location = new Point(m_octMonProg.Left + m_octMonProg.Width, m_octMonProg.Top);
                m_octMonProg2.Size = m_octMonProg.Size;
                m_octMonProg2.BorderStyle = panelSize.PanelBorder;
            }
        }

        private void LayoutOCText_MultiAxesGroup_ARM()
        {
            PanelRectangle panelSize;
            panelSize = new PanelRectangle(m_szMonSTDData_XML, "Pan_RunProgram");
            if (panelSize.DataValid)
            {
                m_octMonProg.Location = ReLayout.Point(panelSize.Left, panelSize.Top);
                m_octMonProg.Size = ReLayout.Size(panelSize.Width, panelSize.Height);
                m_octMonProg.BorderStyle = panelSize.PanelBorder;
            }
            // Each pane is placed only if its own panel exists, so one can be placed without the
            // other.
            panelSize = new PanelRectangle(m_szMonSTDData_XML, "Pan_RunProgram_2");
            if (panelSize.DataValid)
            {
                m_octMonProg2.Location = ReLayout.Point(panelSize.Left, panelSize.Top);
                m_octMonProg2.Size = ReLayout.Size(panelSize.Width, panelSize.Height);
                m_octMonProg2.BorderStyle = panelSize.PanelBorder;
            }   
        }

        /// <summary>
        /// Choosing a main program switches the source back to SingleProgram, so the views stop
        /// using the worklist name.
        /// </summary>
        private void MMIApi_DoSelectedMainProgram(object sender, MMIApi.MainProgramEventArgs e)
        {
            RunProgramStateFlag = (int)programSourceType.SingleProgram;
        }

		/// <summary>
		/// Maps action names to handlers; the "$$" names are raised by ShowMenuRunWithFenu.
		/// </summary>
		private void InitFenuActionDic()
		{
			AddAction("ShowMenuRun", ShowMenuRunWithFenu);
			AddAction("$$ShowMenuRun", ShowMenuRun);
			AddAction("$$ChangeFenuToRun", ChangeFenuToRun);
			AddAction("ShowMenuRunNext", ShowMenuRunNext);
			AddAction("EscapeRunZoom", m_ocsMonitor_Play);
			AddAction("DoRunZoom", DoRunZoom);
			AddAction("DoRunReset", DoResetZoom);
			AddAction("DoParameterSet", DoParameterSet);
			AddAction("ExitBreakpointSearchBox", ExitBreakpointSearchBox);
			AddAction("SimuSwitch", SimuSwitch);
			AddAction("DoRunSimRefresh", DoRunSimRefresh);
			AddAction("DoHideSimu", DoHideSimu);
			AddAction("DoShowSimu", DoShowSimu);
			AddAction("DoToolWear", DoToolWear);

			AddAction("InvertShowToolWear", InvertShowToolWear);

			AddAction("DoShowToolWear", DoShowToolWear);
			AddAction("DoHideToolWear", DoHideToolWear);
			AddAction("ShowMenuToolSet", ShowMenuToolSet);
			AddAction("ShowMenuToolWearWithoutFenu", ShowMenuToolWearWithoutFenu);
			AddAction("ShowMenuToolSetWithoutShift", ShowMenuToolSetWithoutShift);
			AddAction("ReloadProgAndSimu", ReloadProgAndSimu);
			AddAction("DoRecord", DoRecord);
		}
		private void InvertShowToolWear(Object sender, EventArgs e)
		{
			m_bKeepToolWearVisible = !m_bKeepToolWearVisible;
		}

		private void DoShowToolWear(Object sender, EventArgs e)
		{
			m_bKeepToolWearVisible = true;
		}
		/// <summary>
		/// Goes back a screen and clears the flag only when tool wear was visible.
		/// </summary>
		private void DoHideToolWear(Object sender, EventArgs e)
		{
			if (m_bKeepToolWearVisible)
			{
				RaiseBackPreScreen();
				m_bKeepToolWearVisible = false;
			}
		}
		/// <summary>
		/// On the new MMI a visible simulation is hidden, and otherwise DoShowSimu only re-shows
		/// the sub-data page, because its view step needs the visibility flag set.
		/// </summary>
		private void ShowMenuToolWearWithoutFenu(Object sender, EventArgs e)
		{
			if (Machine.isNewMMI)
			{
				if (m_bKeepSimulationVisible)
				{
					DoHideSimu(null, null);
				}
				else
				{
					DoShowSimu(null, null);
				}
			}
			if (m_bKeepToolWearVisible)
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
			else
			{
				RaiseBackPreScreen();
			}
		}
		private void ShowMenuToolSetWithoutShift(Object sender, EventArgs e)
		{
			if (Machine.isNewMMI)
			{
				if (m_bKeepSimulationVisible)
				{
					DoHideSimu(null, null);
				}
				else
				{
					DoShowSimu(null, null);
				}
			}

			if (Machine.isLathe)
			{
				RaiseBrowserAction(this, new ActionEventArgs("ShowMenuToolSetLathe"));
			}
			else
			{
				RaiseBrowserAction(this, new ActionEventArgs("ShowMenuToolSetMill"));
			}
            // On the old MMI a mill's coordinate component switches to Relative.
            if (!Machine.isNewMMI && Machine.isMill)
            {
                m_ocbMonStatus.ComponentProperty["Coord_Distance.CoordType"] = Convert.ToString((byte)ECoordType.Relative);
			}
		}
		private void ShowMenuToolSet(Object sender, EventArgs e)
		{
			ShowMenuToolSetWithoutShift(sender, e);
			if (Machine.isMill)
			{
				RaiseBrowserAction(this, new ActionEventArgs("ShiftToolWearMill"));
			}
		}
		private void DoToolWear(Object sender, EventArgs e)
		{
			if (m_bKeepToolWearVisible)
			{
				if (Machine.isLathe)
				{
					RaiseBrowserAction(this, new ActionEventArgs("DoToolWearLathe"));
				}
				else
				{
					RaiseBrowserAction(this, new ActionEventArgs("DoToolWearMill"));
				}
			}
			else
			{
				RaiseBackPreScreen();
			}
		}

		/// <summary>
		/// Raised as "$$ShowMenuRun"; it only switches to this screen.
		/// </summary>
		private void ShowMenuRun(Object sender, EventArgs e)
		{
			RaiseSwitchScreen();
		}

		private void ChangeFenuToRun(Object sender, EventArgs e)
		{
			ShowMenuRun("Run");
		}

		/// <summary>
		/// Raises the screen switch first, then "$$ChangeFenuToRun", which calls
		/// ShowMenuRun("Run").
		/// </summary>
		private void ShowMenuRunWithFenu(Object sender, EventArgs e)
		{
			RaiseBrowserAction(this, new ActionEventArgs("$$ShowMenuRun"));
			RaiseBrowserAction(this, new ActionEventArgs("$$ChangeFenuToRun"));
		}

		private void ShowMenuRunNext(Object sender, EventArgs e)
		{
			ShowMenuRun("RunNext");
		}
		/// <summary>
		/// Registered as "EscapeRunZoom"; replays the simulation without margins.
		/// </summary>
		private void m_ocsMonitor_Play(Object sender, EventArgs e)
		{
			if (m_ocsMonitor != null)
			{
				PlaySimuWithUnitMode();
			}
		}

		/// <summary>
		/// Toggles the zoom frame and makes SetChildFocus send focus to the simulation view.
		/// </summary>
		private void DoRunZoom(Object sender, EventArgs e)
		{
			m_ocsMonitor.ToggleZoomFrame();
			m_bSimuWork = true;
		}
		private void DoResetZoom(Object sender, EventArgs e)
		{
			m_ocsMonitor.CancelZoom();
			m_bSimuWork = false;
			SetChildFocus();
		}
		/// <summary>
		/// Leaves tool wear first; on the new MMI the page then advances 0 → 1 → 2 → 0.
		/// </summary>
		private void DoParameterSet(Object sender, EventArgs e)
		{
			if (m_bKeepToolWearVisible)
			{
				RaiseBackPreScreen();
				m_bKeepToolWearVisible = !m_bKeepToolWearVisible;
			}
            if (Machine.isEnableAxesGroup)
            {
                SetFenuButton("GCodeDisplaySwitch", EBtn.Enable);
                SetFenuButton("GCodeDisplaySwitch", EBtn.Visible);
            }

			if (Machine.isNewMMI)
			{
				m_nMonDataCurPage = (m_nMonDataCurPage + 1) % MAXPAGENUM;
			}
			ShowParameterSet();
		}
        private void m_ocsMonitor_SendToBack(Object sender, EventArgs e)
		{			
			if (m_ocsMonitor != null)
			{
				m_ocsMonitor.SendToBack();				
			}
		}
		/// <summary>
		/// Leaves tool wear if shown, then flips the simulation visibility and applies it.
		/// </summary>
		private void SimuSwitch(Object sender, EventArgs e)
		{
			if (m_bKeepToolWearVisible)
			{
				RaiseBackPreScreen();
				m_bKeepToolWearVisible = !m_bKeepToolWearVisible;
			}
			m_bKeepSimulationVisible = !m_bKeepSimulationVisible;
			ShowSimu();
		}

		private void ExitBreakpointSearchBox(Object sender, EventArgs e)
		{
			m_LineSearch.ExitBreakPointSearch();
			SubScreenHide(m_scrMsgDisplay);
			ShowMessageBox.Show(ResMap.Lookup("MMI::BreakPoint::Abort"), ResMap.Lookup("MMI::Run::Title"));
		}

		/// <summary>
		/// Fills the 14 registry values and then K13 into a 15-slot array laid out as
		/// m_nSimuSettingValBakArray.
		/// </summary>
		private Int32[] GetSimuSetting()
		{
			Int32[] nSimuSettingArray = new Int32[MAX_SIMUSETTINGITEM];
			for (int i = 0; i < m_nLRegListArray.Length; i++)
			{
				nSimuSettingArray[i] = Cnc.RegistryVar.Polling(m_nLRegListArray[i]);
			}

			for (int i = 0; i < m_nKStateListArray.Length; i++)
			{
                nSimuSettingArray[i + m_nLRegListArray.Length] = Cnc.State.Polling(m_nKStateListArray[i]);
			}
			return nSimuSettingArray;
		}

		/// <summary>
		/// Aborts and replays without margins, unlike the margin-aware play used in LoadOCSimuFile.
		/// </summary>
		private void DoRunSimRefresh(Object sender, EventArgs e)
		{
			if (m_ocsMonitor != null)
			{
				m_ocsMonitor.Abort();
				PlaySimuWithUnitMode();
			}
		}

		/// <summary>
		/// The view is made visible only if the visibility flag is set, but the sub-data page is
		/// always refreshed.
		/// </summary>
		private void DoShowSimu(Object sender, EventArgs e)
		{
			if (m_bKeepSimulationVisible)
			{
				m_ocsMonitor.Visible = true;
				m_ocsMonitor.RefreshEnabled = true;
				SetFenuButton("GraphAdjust", EBtn.Enable);
			}
			SwitchSubDataPage();
		}

		private void DoHideSimu(Object sender, EventArgs e)
		{
			if (m_bKeepSimulationVisible)
			{
				m_ocsMonitor.Visible = false;
				m_ocsMonitor.RefreshEnabled = false;
				SetFenuButton("GraphAdjust", EBtn.Disable);
			}
		}

	    /// <summary>
	    /// Needs a program name, then asks for confirmation before starting record mode.
	    /// </summary>
	    private void DoRecord(Object sender, EventArgs e)
		{
			String Message = "";

			if (CurrentProgramName.Length == 0)
			{
				Message = ResMap.Lookup("MMI::Common::MainProgNotAssign");
			    ShowMessageBox.Show(Message, ResMap.Lookup("MMI::Common::Hint"));
				return;
			}
			Message = ResMap.Lookup("MMI::HPM::CheckHPM") + " " + CurrentProgramName + " " + ResMap.Lookup("MMI::HPM::CheckHPM2");

			DialogResult nResult = ShowMessageBox.Show(Message, ResMap.Lookup("MMI::Common::Hint"), Frm_MMIMessageBox.InputButton.OKCancel);
			if (nResult != DialogResult.OK)
			{
				return;
			}
			Cnc.RecordModeStart();
		}

		#endregion
        
        /// <summary>
        /// Single-group mode loads the whole file with a second-group start of 0; with axes groups
        /// the start lines come from the MDI or auto arrays and the file is split at "$2".
        /// </summary>
        private void LoadFiles(String szDirectoryPath,String szFileName)
        {
            if (!Machine.isEnableAxesGroup)
            {
                m_scrMonSubData.SecondGroupStartLineNo = 0;
                m_octMonProg.LoadFile(szDirectoryPath + "\\" + szFileName);
            }
            else
            {
				if (Cnc.State.CncMode == Cnc.ECncMode.MDI)
				{
					// Indices start at 1, so only groups after the first get a start line and
					// index 0 stays 0.
					for (int i = 1; i < Machine.AxesGroup.CurrGpNum; i++)
					{
						m_iAxesGroupStartLineNo[i] = Machine.AxesGroup.MDIProgStartLineNo[i];
					}
				}
				else
				{
					for (int i = 1; i < Machine.AxesGroup.CurrGpNum; i++)
					{
						m_iAxesGroupStartLineNo[i] = Machine.AxesGroup.AutoProgStartLineNo[i];
					}
				}

                m_scrMonSubData.SecondGroupStartLineNo = m_iAxesGroupStartLineNo[1];
                // A group running FILEDNC uses the given file name; other groups use their
                // executing program name in the given directory.
                String szProg1 = Cnc.State.CurrentExeProgram(1) == "FILEDNC" ? szFileName : Cnc.State.CurrentExeProgram(1);
                String szProg2 = Cnc.State.CurrentExeProgram(2) == "FILEDNC" ? szFileName : Cnc.State.CurrentExeProgram(2);
                m_octMonProg.LoadFile(
	                szDirectoryPath + "\\" + szProg1, 
	                "BOF", 
	                "$2");
                m_octMonProg2.LoadFile(
	                szDirectoryPath + "\\" + szProg2, 
	                "$2", 
	                "EOF");
            }
        }

		/// <summary>
		/// In mode 3 only the first alarm after a redraw is shown; a null dump raises nothing.
		/// </summary>
		private void SimuErr(Object sender, EventArgs e)
		{
			if (Cnc.RegistryVar.Polling(4030) == 3)
			{
				if (m_bPopAlarmYet)
				{
					return;
				}
				m_bPopAlarmYet = true;
			}
			Calleno.OpenCNC.TAlarmInfo[] alarmItemArr = m_ocsMonitor.Alarm.Dump();
			if (alarmItemArr == null)
			{
				return;
			}
			MMIAlarmEventArgs mmiAlarmEventArgs = new MMIAlarmEventArgs(alarmItemArr);
			On_MMIAlarm(this, mmiAlarmEventArgs);
		}


		/// <summary>
		/// Forces a reload only in mode 3, then shows any pending load error once.
		/// </summary>
		private void ReloadProgAndSimu(Object sender, EventArgs e)
		{
			LoadOCSimuFile(Cnc.RegistryVar.Polling(4030) == 3);
			LoadOCTextFile(Cnc.RegistryVar.Polling(4030) == 3);
			if (m_bFileLoadErr)
			{
				m_bFileLoadErr = false;
				ShowMessageBox.Show(m_szLoadErr, ResMap.Lookup("MMI::Run::Title"));
			}
		}

		#region SubScreen co-opertion


		/// <summary>
		/// Clears the help file while a sub-screen is shown; SubScreenHide restores the "Monitor"
		/// screen and help names.
		/// </summary>
		private void SubScreenShow(ScreenBase screen)
		{
			screen.setScreenShow();
			m_szHelpFile = "";
		}

		private void SubScreenHide(ScreenBase screen)
		{
			screen.setScreenHide();
			ScreenName = "Monitor";
			m_szHelpFile = ScreenName;
		}
		#endregion SubScreen co-opertion
	}
}
