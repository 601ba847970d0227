/*
 * Runs a step-by-step servo auto-tuning wizard inside a browser page. The browser raises named
 * actions, and the handlers pass most of them to TuneFlowManager. The flow manager then calls back
 * AT_StateMachine on each transition, which loads pages, switches menus and fills captions.
 * DoShowAutoTuning must run first: it builds the function-type and axis lists and sets
 * m_TuningServoInfo, which later handlers read through m_nAxisIndex. Values travel between page
 * and flow manager through components named Param<n> and Result<n>. Per-vendor result parameter
 * names and units are read once from XML in the constructor.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Flow-manager parameter names carry a single leading character before a number, and every
    /// handler drops that first character to address the browser component Param&lt;n&gt; or
    /// Result&lt;n&gt; with that number.
    /// </summary>
    class Scr_AutoTune : ScreenBase
    {
        /// <summary>
        /// Each limit action must map to exactly this many browser components; DoSetLimit1 and
        /// DoSetLimit2 reject any other count with an error box.
        /// </summary>
        private const int m_nLimitItemCount = 1;
        /// <summary>
        /// Menu restored when an exit is refused; reset to the home menu by DoShowAutoTuning and
        /// replaced by any state callback that carries a menu name.
        /// </summary>
        private string m_szCurFenu = "ST_AutoTuning_Home";
        /// <summary>
        /// XML listing, per vendor, the result parameter names and their units; read by
        /// LoadTuningResultDef during construction.
        /// </summary>
        private string m_szTuningResultDef = Paths.Res.RePath(@"\Common\TuningParamList.xml");
        private OCBrowser m_ocbAutoTune;
        private TuneFlowManager m_tFlowManager;
        /// <summary>
        /// Step number shown in the TStep caption. It equals the numeric value of the current state
        /// and is reset to 1 on entry and at the Result state; DoNextStep treats 1 as the
        /// axis-selection step.
        /// </summary>
        private int m_nLabStep = 1;
        /// <summary>
        /// Only EXIT_Action reads this, to decide whether leaving needs an abort confirmation.
        /// </summary>
        private FlowChart.AT_State m_State = FlowChart.AT_State.SetAxis;
        /// <summary>
        /// Position in m_TuningServoInfo's axis list (not the drive axis ID), taken from Param1
        /// when leaving step 1 and used by the limit handlers and the timer.
        /// </summary>
        private int m_nAxisIndex;
        /// <summary>
        /// Set at the SetAxis state so that the first SetLimit entry after choosing an axis
        /// captures both limits once, and not again on later visits.
        /// </summary>
        private bool m_bUpdateLimit;
        /// <summary>
        /// Advanced-mode defaults are loaded only the first time the advanced state is entered;
        /// nothing in this class sets the flag back to true.
        /// </summary>
        private bool m_bInitAdvancedPar = true;
        /// <summary>
        /// Vendor of the axis chosen in step 1; the Result state chooses its menu by it.
        /// </summary>
        private SerialServoEnum.EVendorID m_CurAxisVendor = SerialServoEnum.EVendorID.HT;
        /// <summary>
        /// Refers to one of the three servo-info objects below, chosen by GetFirstFucType or by a
        /// function-type change; it is null until DoShowAutoTuning has run.
        /// </summary>
        private IServoInfo m_TuningServoInfo;
        private IServoInfo m_CNCServoInfo;
        private IServoInfo m_SPLCAServoInfo;
        private IServoInfo m_RotServoInfo;
        private List<TuningResultDef> m_ResultDefList = new List<TuningResultDef>();
        private System.Windows.Forms.Timer m_tmr100ms;
        /// <summary>
        /// Format strings indexed by a unit index, where index n gives n decimals, e.g. index 3
        /// formats 12.5 as "12.500"; valid indexes are 0 to 5.
        /// </summary>
        private string[] m_szDecimalPoint = new string[] { "0", "0.0", "0.00", "0.000", "0.0000", "0.00000" };

        /// <summary>
        /// One vendor's result definition: szParam and szUnit are filled in document order and
        /// UpdateResultBrowser pairs them by index.
        /// </summary>
        struct TuningResultDef
        {
            public string szVendorID;
            public List<string> szParam;
            public List<string> szUnit;
        }

        #region public function
        /// <summary>
        /// The constructor only gathers servo info, registers actions, creates the flow manager and
        /// loads result definitions; the browser and timer do not exist until On_Init.
        /// </summary>
        public Scr_AutoTune()
        {
            ScreenName = "AutoTune";
            Location = ReLayout.Point(0, 0);
            ClientSize = ReLayout.Size(800, 470);

            m_CNCServoInfo = Machine.SerialServo.GetServoInfo(SerialServoEnum.AxisType.CNC);
            m_SPLCAServoInfo = Machine.SerialServo.GetServoInfo(SerialServoEnum.AxisType.SPindle);
            m_RotServoInfo = Machine.SerialServo.GetServoInfo(SerialServoEnum.AxisType.RotaryTable);

            InitFenuActionDic();

            m_tFlowManager = new TuneFlowManager();
            LoadTuningResultDef();

            this.m_szHelpFile = this.ScreenName;
        }

        /// <summary>
        /// Stops the live-position timer so it cannot update a hidden page, and clears the hint
        /// line.
        /// </summary>
        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            m_tmr100ms.Enabled = false;
            RaisePutHint(null, new HintEventArgs(""));
        }

        protected internal override void SetChildFocus()
        {
            m_ocbAutoTune.Focus();
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Builds a browser that fills the screen and a timer that stays off until the SetLimit
        /// state enables it.
        /// </summary>
        protected override void On_Init()
        {
            this.m_ocbAutoTune = new Calleno.OpenCNC.Forms.OCBrowser();
            this.m_tmr100ms = new System.Windows.Forms.Timer();

            this.SuspendLayout();

            AddBrowserControlIntoScreen(this.m_ocbAutoTune);
            this.m_ocbAutoTune.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            this.m_ocbAutoTune.Location = new System.Drawing.Point(0, 0);
            this.m_ocbAutoTune.Size = new System.Drawing.Size(this.Width, this.Height);
            this.m_ocbAutoTune.BorderStyle = BorderStyle.None;
            this.m_ocbAutoTune.OnHintChanged += new OCBrowser.HintChangedEventHandler(m_ocbAutoTun_OnHintChanged);
            this.m_ocbAutoTune.OnValueChanged += new OCBrowser.BrowserEventHandler(m_ocbAutoTun_OnValueChanged);

            this.m_tmr100ms.Interval = 100;
            this.m_tmr100ms.Enabled = false;
            this.m_tmr100ms.Tick += new System.EventHandler(this.tmr_100ms_Tick);

            this.ResumeLayout(false);
        }

        protected override void On_Show()
        {
            this.Focus();
            m_ocbAutoTune.Focus();
        }

        /// <summary>
        /// OnResize can fire before On_Init has created the browser, hence the null check.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            Rectangle Area = this.GetClientRect();
            if (m_ocbAutoTune != null)
            {
                m_ocbAutoTune.Location = new Point(Area.X, Area.Y);
                m_ocbAutoTune.Size = new Size(Area.Width, Area.Height);
            }
            base.OnResize(e);
        }
        #endregion

        #region Private method
        #region Initialize Function
        /// <summary>
        /// Each key is an action name raised by the menu or the browser; ShowPermaStorage is routed
        /// to save-and-restart.
        /// </summary>
        private void InitFenuActionDic()
        {
            AddAction("DoShowAutoTuning", new DoActionHandler(DoShowAutoTuning));
            AddAction("DoExitAutoTuning", new DoActionHandler(DoExitAutoTuning));
            AddAction("DoNextStep", new DoActionHandler(DoNextStep));
            AddAction("DoPrevStep", new DoActionHandler(DoPrevStep));
            AddAction("DoSetLimit1", new DoActionHandler(DoSetLimit1));
            AddAction("DoSetLimit2", new DoActionHandler(DoSetLimit2));
            AddAction("DoAbortAutoTuning", new DoActionHandler(DoAbortAutoTuning));
            AddAction("DoSwitchAdvance", new DoActionHandler(DoSwitchAdvance));
            AddAction("DoSwitchNormal", new DoActionHandler(DoSwitchNormal));
            AddAction("DoEnableAuxFunction", new DoActionHandler(DoEnableAuxFunction));
            AddAction("DoJogMotor", new DoActionHandler(DoJogMotor));
            AddAction("DoStopMotor", new DoActionHandler(DoStopMotor));
            AddAction("DoCalculateGain", new DoActionHandler(DoCalculateGain));
            AddAction("DoSetParam", new DoActionHandler(DoSetParam));

            AddAction("ShowPermaStorage", new DoActionHandler(SaveParamAndBackToAutonTuning));
        }
        #endregion

        /// <summary>
        /// Callback given to TuneFlowManager.StartStep and invoked on each transition. An empty
        /// szScr keeps the current page, an empty szFenu keeps the current menu, and a null ret
        /// writes no results. It returns false only when the operator cancels the QueryStartTun
        /// check.
        /// </summary>
        private bool AT_StateMachine(FlowChart.AT_State state, int nAxisIndex, string szScr, string szFenu, FlowChart.AT_ResultInfo[] ret)
        {
            m_State = state;
            // Because the step number is the enum's numeric value, the Step<n> and Hint<n>
            // resource keys follow the state order.
            m_nLabStep = (int)state;


            Machine.SerialServo.AxisInfo AxisInfo = m_TuningServoInfo.GetAxisInfo(nAxisIndex);

            // The page loads first so that the captions written below land on the new page's
            // components.
            if (szScr != "")
                // Load New Screen
            {
                string szBrw = Paths.Res.RePath(string.Format(@"Screen\AutoTune\{0}", szScr));
                m_ocbAutoTune.LoadPage(szBrw, true);
            }
            if (szFenu != "")
            {
                m_szCurFenu = szFenu;
                RaiseChangeFenu(m_szCurFenu);
            }
            if (ret != null)
            {
                FillResultList(ret);
            }

            // The resource key combines the step number, e.g. step 3 looks up the Step3 text.
            m_ocbAutoTune.ComponentProperty["TStep.Caption"] = ResMap.Lookup("Browser::AutoTuning::Chart::Step" + m_nLabStep);
            m_ocbAutoTune.ComponentProperty["TAction.Caption"] = ResMap.Lookup(GetHintMsgPath(AxisInfo, m_nLabStep));
            switch (state)
            {
                default:      // Do nothing
                    break;
                // Returning to axis selection re-arms limit capture and stops position polling.
                case FlowChart.AT_State.SetAxis:
                    m_bUpdateLimit = true;
                    m_tmr100ms.Enabled = false;
                    break;
                case FlowChart.AT_State.SetLimit:
                    // retreive postion, transfer to decoord
                    UpdateMachPosition(nAxisIndex);
                    // UpdateMachPosition has just written DCoord, so both limit captions start at
                    // the axis's current position.
                    if (m_bUpdateLimit)
                    {
                        DoSetLimit1(this, null);
                        DoSetLimit2(this, null);
                        m_bUpdateLimit = false;
                    }
                    // The 100 ms timer refreshes the live position only while the limit page is
                    // shown; SetMode, SetAxis and hiding the screen turn it off again.
                    m_tmr100ms.Enabled = true;
                    break;
                case FlowChart.AT_State.SetMode:
                    m_tmr100ms.Enabled = false;
                    UpdateModeBrowser(nAxisIndex);
                    break;
                // On cancel the method returns false before reaching the final return true.
                case FlowChart.AT_State.QueryStartTun:
                    DialogResult ret1;
                    ret1 = ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::CheckMachine"), ResMap.Lookup("MMI::AutoTuning::Title::CheckMachine"), Frm_MMIMessageBox.InputButton.OKCancel);
                    if (ret1 != DialogResult.OK)
                        return false;
                    break;
                case FlowChart.AT_State.StartTun:
                    UpdateResultBrowser(nAxisIndex);
                    break;
                // TC vendors get a dedicated result menu whose AdvancedMode button shows only when
                // the flow manager supports it; other vendors get the finish menu. Resetting the
                // step to 1 makes the next DoNextStep behave as axis selection again.
                case FlowChart.AT_State.Result:
                    UpdateResultBrowser(nAxisIndex);
                    if (m_CurAxisVendor == SerialServoEnum.EVendorID.TC)
                    {
                        RaiseChangeFenu("ST_AutoTuning_Calleno_Result");
                        if (m_tFlowManager.isSupportAdvanceTunging())
                            SetFenuButton("AdvancedMode", EBtn.Visible);
                        else
                            SetFenuButton("AdvancedMode", EBtn.Invisible);
                    }
                    else
                        RaiseChangeFenu("ST_AutoTuning_Finish");

                    m_nLabStep = 1;
                    break;
                // Runs once per screen instance because the flag is cleared right after.
                case FlowChart.AT_State.AdavncedMode:
                    if (m_bInitAdvancedPar)
                    {
                        UpdateAdvTuningBrowser(nAxisIndex);
                        m_bInitAdvancedPar = false;
                    }
                    break;
                case FlowChart.AT_State.Tunning:
                    break;
            }
            return true;
        }

        #region Action Handler
        /// <summary>
        /// Entry action that refreshes all three axis lists, loads the main page and resets state.
        /// FillFunTypeListInput and GetFirstFucType must come before the axis-list calls, because
        /// GetFirstFucType sets m_TuningServoInfo, which they read.
        /// </summary>
        private void DoShowAutoTuning(Object sender, EventArgs e)
        {
            // to get axisInfo
            m_CNCServoInfo.UpdateAllAxisList();
            m_SPLCAServoInfo.UpdateAllAxisList();
            m_RotServoInfo.UpdateAllAxisList();

            RaiseSwitchScreen();
            m_ocbAutoTune.LoadPage(Paths.Res.RePath(@"Screen\AutoTune\Brw_AutoTune_Main.xml"), true);

            m_nLabStep = 1;
            m_State = FlowChart.AT_State.SetAxis;
            m_szCurFenu = "ST_AutoTuning_Home";
            m_ocbAutoTune.ComponentProperty["Inp_FunctionType.ListItems"] = FillFunTypeListInput();
            m_ocbAutoTune.ComponentProperty["Inp_FunctionType.Value"] = GetFirstFucType();
            m_ocbAutoTune.ComponentProperty["Param1.ListItems"] = FillAxisListInput();
            m_ocbAutoTune.ComponentProperty["Param1.Value"] = GetFirstAxisValue();
        }

        /// <summary>
        /// EXIT_Action returns false only when tuning is running and the operator declines to
        /// abort; the current menu is then raised again and the screen stays.
        /// </summary>
        private void DoExitAutoTuning(Object sender, EventArgs e)
        {
            if (!EXIT_Action())
            {
                RaiseChangeFenu(m_szCurFenu);
                return;
            }
            ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::EndTuning"));
            RaiseBackPreScreen();
            RaiseChangeFenu("AdjustTuningMenu");
        }

        private void DoPrevStep(Object sender, EventArgs e)
        {
            m_tFlowManager.PrevStep();
        }

        /// <summary>
        /// On step 1 the value of Param1 is an axis index. The flow restarts for that axis only
        /// when the index is below the servo count; otherwise the existing flow continues with
        /// NextStep. Every step then gathers the page values the flow manager asks for and
        /// advances.
        /// </summary>
        private void DoNextStep(Object sender, EventArgs e)
        {
            FlowChart.AT_ResultInfo[] ret = null;
            if (m_nLabStep == 1)
            {
                if (m_TuningServoInfo.GetNumOfSerialServo() > (int)m_ocbAutoTune.ComponentValue["Param1"])
                {
                    m_nAxisIndex = (int)m_ocbAutoTune.ComponentValue["Param1"];
                    Machine.SerialServo.AxisInfo AxisInfo = m_TuningServoInfo.GetAxisInfo(m_nAxisIndex);
                    m_CurAxisVendor = AxisInfo.VendorID;
                    m_tFlowManager.StartStep(AxisInfo, new FlowChart.HandleStateCallback(AT_StateMachine));
                }


                string[] usedParam = m_tFlowManager.GetScrUsedParamName();
                int leng = usedParam.Length;
                object[] paramValue = new object[leng];

                for (int i = 0; i < leng; i++)
                {
                    // For a name whose characters after the first are "12", component Param12 is
                    // read.
                    int num = Convert.ToInt32(usedParam[i].Substring(1));
                    paramValue[i] = m_ocbAutoTune.ComponentValue[string.Format("Param{0}", num)];
                    // A Vacant value means the component holds no input. Its caption text is sent
                    // instead, which is how the limit positions written by DoSetLimit1 and
                    // DoSetLimit2 reach the flow manager.
                    if (paramValue[i].GetType() == typeof(Vacant))
                        paramValue[i] = m_ocbAutoTune.ComponentProperty[string.Format("Param{0}.Caption", num)];


                }

                // Results are shown only on Success; the state callback may also fill them during
                // the transition.
                if ((FlowChart.ErrCode)m_tFlowManager.NextStep(paramValue, ref ret) == FlowChart.ErrCode.Success)
                    FillResultList(ret);
            }
            else
            {
                string[] usedParam = m_tFlowManager.GetScrUsedParamName();
                int leng = usedParam.Length;
                object[] paramValue = new object[leng];

                for (int i = 0; i < leng; i++)
                {
                    int num = Convert.ToInt32(usedParam[i].Substring(1));
                    paramValue[i] = m_ocbAutoTune.ComponentValue[string.Format("Param{0}", num)];
                    if (paramValue[i].GetType() == typeof(Vacant))
                        paramValue[i] = m_ocbAutoTune.ComponentProperty[string.Format("Param{0}.Caption", num)];
                }

                if ((FlowChart.ErrCode)m_tFlowManager.NextStep(paramValue, ref ret) == FlowChart.ErrCode.Success)
                    FillResultList(ret);
            }
        }

        /// <summary>
        /// Asks the flow manager which component holds the first limit and has the drive latch it.
        /// On success, that component's caption gets the displayed position from DCoord, which
        /// UpdateMachPosition keeps current.
        /// </summary>
        private void DoSetLimit1(Object sender, EventArgs e)
        {
            string[] LimitArray = m_tFlowManager.QueryActionParamList("SetLimit1");
            if (LimitArray == null || LimitArray.Length != m_nLimitItemCount)
            {
                ShowMessageBox.Show("Error: Set 1st Limit.\r\n");
                return;
            }
            Machine.SerialServo.AxisInfo Axis = m_TuningServoInfo.GetAxisInfo(m_nAxisIndex);
            bool ret = m_TuningServoInfo.TuningSet1stLimit(Axis);
            if (!ret)
            {
                ShowMessageBox.Show("Failure: Set 1st Limit.\r\n");
                return;
            }
            int num = Convert.ToInt32(LimitArray[0].Substring(1));
            m_ocbAutoTune.ComponentProperty[string.Format("Param{0}.Caption", num)] = m_ocbAutoTune.ComponentProperty["DCoord.Caption"];
        }

        /// <summary>
        /// Same as DoSetLimit1 for the second limit, through the SetLimit2 component list and
        /// TuningSet2ndLimit.
        /// </summary>
        private void DoSetLimit2(Object sender, EventArgs e)
        {
            string[] LimitArray = m_tFlowManager.QueryActionParamList("SetLimit2");
            if (LimitArray == null || LimitArray.Length != m_nLimitItemCount)
            {
                ShowMessageBox.Show("Error: Set 2nd Limit\r\n");
                return;
            }
            Machine.SerialServo.AxisInfo Axis = m_TuningServoInfo.GetAxisInfo(m_nAxisIndex);
            bool ret = m_TuningServoInfo.TuningSet2ndLimit(Axis);
            if (!ret)
            {
                ShowMessageBox.Show("Failure: Set 2nd Limit.\r\n");
                return;
            }
            int num = Convert.ToInt32(LimitArray[0].Substring(1));
            m_ocbAutoTune.ComponentProperty[string.Format("Param{0}.Caption", num)] = m_ocbAutoTune.ComponentProperty["DCoord.Caption"];
        }

        /// <summary>
        /// The confirmation result is not used here; declining simply leaves tuning running.
        /// </summary>
        private void DoAbortAutoTuning(Object sender, EventArgs e)
        {
            isAbortAutoTuning();
        }

        /// <summary>
        /// The flow manager decides the next state for the chosen branch and reports it through
        /// AT_StateMachine.
        /// </summary>
        private void DoSwitchAdvance(Object sender, EventArgs e)
        {
            m_tFlowManager.ChooseCase(FlowChart.Branch.Advanced);
        }

        private void DoSwitchNormal(Object sender, EventArgs e)
        {
            m_tFlowManager.ChooseCase(FlowChart.Branch.Normal);
        }

        /// <summary>
        /// Sends raw component values with no caption fallback for Vacant entries, unlike
        /// DoNextStep and DoSetParam.
        /// </summary>
        private void DoEnableAuxFunction(Object sender, EventArgs e)
        {
            string[] usedParam = m_tFlowManager.GetScrUsedParamName();
            int leng = usedParam.Length;
            object[] paramValue = new object[leng];

            for (int i = 0; i < leng; i++)
            {
                int num = Convert.ToInt32(usedParam[i].Substring(1));
                paramValue[i] = m_ocbAutoTune.ComponentValue[string.Format("Param{0}", num)];
            }
            m_tFlowManager.EnableAuxFunction(paramValue);
        }

        private void DoJogMotor(Object sender, EventArgs e)
        {
            m_tFlowManager.JogMotor();
        }

        private void DoStopMotor(Object sender, EventArgs e)
        {
            m_tFlowManager.StopMotor();
        }

        /// <summary>
        /// The first listed component supplies the input, and each later component i receives
        /// result[i]; result[0] is not shown. E.g. for components 1, 2, 3, Param1 is read and
        /// Param2 and Param3 get result[1] and result[2]. The result array must be at least as long
        /// as the list.
        /// </summary>
        private void DoCalculateGain(Object sender, EventArgs e)
        {
            string[] upList = m_tFlowManager.QueryActionParamList("CalculateGain");
            if (upList == null)
            {
                ShowMessageBox.Show("Error: ParamList Not Exist \n");
                return;
            }
            int num = Convert.ToInt32(upList[0].Substring(1));
            int param = (int)m_ocbAutoTune.ComponentValue[string.Format("Param{0}", num)];
            int[] result = m_tFlowManager.CalculateGain(param);
            for (int i = 1; i < upList.Length; i++)
            {
                num = Convert.ToInt32(upList[i].Substring(1));
                m_ocbAutoTune.ComponentValue[string.Format("Param{0}", num)] = result[i];
            }
        }

        /// <summary>
        /// Gathers values exactly as DoNextStep does, including the caption fallback, but writes
        /// parameters without changing step.
        /// </summary>
        private void DoSetParam(Object sender, EventArgs e)
        {
            string[] usedParam = m_tFlowManager.GetScrUsedParamName();
            int leng = usedParam.Length;
            object[] paramValue = new object[leng];

            for (int i = 0; i < leng; i++)
            {
                int num = Convert.ToInt32(usedParam[i].Substring(1));
                paramValue[i] = m_ocbAutoTune.ComponentValue[string.Format("Param{0}", num)];
                if (paramValue[i].GetType() == typeof(Vacant))
                    paramValue[i] = m_ocbAutoTune.ComponentProperty[string.Format("Param{0}.Caption", num)];
            }

            m_tFlowManager.SetParameter(paramValue);
        }

        /// <summary>
        /// Stops the motor before saving. After a successful save, the wizard restarts from axis
        /// selection by raising DoShowAutoTuning.
        /// </summary>
        private void SaveParamAndBackToAutonTuning(Object sender, EventArgs e)
        {
            this.m_tFlowManager.StopMotor();
            if (this.DoParamSave())
            {
                RaiseBrowserAction(this, new ActionEventArgs("DoShowAutoTuning"));
            }
        }
        #endregion

        #region subfunction
        /// <summary>
        /// Each result name maps to a Result&lt;n&gt;.Caption, e.g. a name ending in 4 fills
        /// Result4 with Data's text.
        /// </summary>
        private void FillResultList(FlowChart.AT_ResultInfo[] ret)
        {
            if (ret == null)
            {
                return;
            }
            for (int i = 0; i < ret.Length; ++i)
            {
                int num = Convert.ToInt32(ret[i].Name.Substring(1));
                m_ocbAutoTune.ComponentProperty[string.Format("Result{0}.Caption", num)] = ret[i].Data.ToString();

            }
        }
        /// <summary>
        /// Builds the ListItems XML for the axis combo from tuning-capable axes only. Each value is
        /// the axis's list position, so values can skip, e.g. only axes 0 and 2 yield values 0 and
        /// 2.
        /// </summary>
        private string FillAxisListInput()
        {
            const string szItemHeader = "<Item>";
            const string szItemFooter = "</Item>";
            string result = "<ListItems>";
            for (int i = 0; i < m_TuningServoInfo.GetNumOfSerialServo(); i++)
            {
                Machine.SerialServo.AxisInfo axis = m_TuningServoInfo.GetAxisInfo(i);
                if (axis.isSupportTuning)
                {
                    result += szItemHeader;
                    result += String.Format("<ItemCaption>{0}</ItemCaption>", axis.szName);
                    result += String.Format("<ItemValue>{0}</ItemValue>", i);
                    result += szItemFooter;
                }
            }
            result += "</ListItems>";
            return result;
        }

        /// <summary>
        /// Lists CNC, spindle and rotary table in that order, each only when that group has at
        /// least one servo, with the enum's numeric value as item value.
        /// </summary>
        private string FillFunTypeListInput()
        {
            const string szItemHeader = "<Item>";
            const string szItemFooter = "</Item>";
            string result = "<ListItems>";
            if (m_CNCServoInfo.GetNumOfSerialServo() > 0)
            {
                result += szItemHeader;
                result += String.Format("<ItemCaption>{0}</ItemCaption>", "CNC");
                result += String.Format("<ItemValue>{0}</ItemValue>", Convert.ToInt32(SerialServoEnum.EFunctionType.CNC));
                result += szItemFooter;
            }
            if (m_SPLCAServoInfo.GetNumOfSerialServo() > 0)
            {
                result += szItemHeader;
                result += String.Format("<ItemCaption>{0}</ItemCaption>", SerialServoEnum.EFunctionType.SPindle.ToString() + "."); // String . is for special compatible processing.
                result += String.Format("<ItemValue>{0}</ItemValue>", Convert.ToInt32(SerialServoEnum.EFunctionType.SPindle));
                result += szItemFooter;
            }
            if (m_RotServoInfo.GetNumOfSerialServo() > 0)
            {
                result += szItemHeader;
                result += String.Format("<ItemCaption>{0}</ItemCaption>", SerialServoEnum.EFunctionType.RotaryTable.ToString());
                result += String.Format("<ItemValue>{0}</ItemValue>", Convert.ToInt32(SerialServoEnum.EFunctionType.RotaryTable));
                result += szItemFooter;
            }
            result += "</ListItems>";
            return result;
        }

        /// <summary>
        /// Returns the list position of the first tuning-capable axis, or "-1" when there is none.
        /// </summary>
        private string GetFirstAxisValue()
        {
            int iFirstAxisValue = -1;
            for (int i = 0; i < m_TuningServoInfo.GetNumOfSerialServo(); i++)
            {
                Machine.SerialServo.AxisInfo axis = m_TuningServoInfo.GetAxisInfo(i);
                if (axis.isSupportTuning)
                {
                    iFirstAxisValue = i;
                    break;
                }
            }
            return iFirstAxisValue.ToString();
        }

        /// <summary>
        /// Besides returning the default combo value, this sets m_TuningServoInfo to the first
        /// non-empty group in CNC, spindle, rotary order. When every group is empty it returns "0"
        /// and leaves m_TuningServoInfo unchanged.
        /// </summary>
        private string GetFirstFucType()
        {
            if (m_CNCServoInfo.GetNumOfSerialServo() > 0)
            {
                m_TuningServoInfo = m_CNCServoInfo;
                int iCNCIndex = (int)(SerialServoEnum.EFunctionType.CNC);
                return iCNCIndex.ToString();
            }
            else if (m_SPLCAServoInfo.GetNumOfSerialServo() > 0)
            {
                m_TuningServoInfo = m_SPLCAServoInfo;
                int iSPLCIndex = (int)(SerialServoEnum.EFunctionType.SPindle);
                return iSPLCIndex.ToString();
            }
            else if (m_RotServoInfo.GetNumOfSerialServo() > 0)
            {
                m_TuningServoInfo = m_RotServoInfo;
                int iRotIndex = (int)(SerialServoEnum.EFunctionType.RotaryTable);
                return iRotIndex.ToString();
            }
            else
                return "0";
        }

        /// <summary>
        /// Maps a flow parameter name to its browser component key by dropping the first character.
        /// </summary>
        private string GetKeyName(string szParamName)
        {
            string szKeyName = "";
            int nParam = Convert.ToInt32(szParamName.Substring(1));
            szKeyName = string.Format("Param{0}", nParam);
            return szKeyName;
        }

        /// <summary>
        /// Fills each mode component that carries a HintLabel with the drive's default for that
        /// label; components with an empty label are left untouched. The axis comes from
        /// m_nAxisIndex, not from the argument.
        /// </summary>
        private void UpdateModeBrowser(int nAxisIndex)
        {
            string[] NameArray = m_tFlowManager.GetScrUsedParamName();
            Machine.SerialServo.AxisInfo Axis = m_TuningServoInfo.GetAxisInfo(m_nAxisIndex);
            for (int i = 0; i < NameArray.Length; ++i)
            {
                string szKeyName = GetKeyName(NameArray[i]);
                string szHintLabel = m_ocbAutoTune.ComponentProperty[szKeyName + ".HintLabel"];
                if (szHintLabel.Length <= 0)
                {
                    continue;
                }
                m_ocbAutoTune.ComponentValue[szKeyName] = TuningGetDefault(Axis, szHintLabel);
            }
        }

        /// <summary>
        /// For each result parameter defined for the axis's vendor, the schema gives the real
        /// parameter number. The value read from the drive is then written as
        /// "&lt;value&gt;(&lt;unit&gt;)", e.g. 120 with unit "Hz" becomes "120(Hz)". A vendor with
        /// no definition yields empty lists, so nothing is written.
        /// </summary>
        private void UpdateResultBrowser(int nAxisIndex)
        {
            List<string> szResult = new List<string>();
            List<string> szUnit = new List<string>();
            Machine.SerialServo.AxisInfo Axis = m_TuningServoInfo.GetAxisInfo(nAxisIndex);

            szResult = GetResultParam(Axis.VendorID);
            szUnit = GetParamUnit(Axis.VendorID);
            SerialParamSchemaList SchemaList = DriverInfoAPI.GetDriverInfoByVendorID(Axis.nAxisType, Axis.VendorID);
            for (int i = 0; i < szResult.Count; i++)
            {
                object data = new object();
                int Index = SchemaList.GetRealParamNo(szResult[i]);
                m_TuningServoInfo.ParamGetValue(Axis.nAxisID, Index, ref data);

                m_ocbAutoTune.ComponentProperty[szResult[i] + ".Value"] = data.ToString()+ "("+ szUnit[i] + ")";
            }
        }
        /// <summary>
        /// Like UpdateModeBrowser, but the defaults come from the advanced-tuning call keyed by the
        /// drive axis ID.
        /// </summary>
        private void UpdateAdvTuningBrowser(int nAxisIndex)
        {
            string[] NameArray = m_tFlowManager.GetScrUsedParamName();
            Machine.SerialServo.AxisInfo Axis = m_TuningServoInfo.GetAxisInfo(nAxisIndex);

            SerialParamSchemaList SchemaList = DriverInfoAPI.GetDriverInfoByVendorID(Axis.nAxisType, Axis.VendorID);
            for (int i = 0; i < NameArray.Length; ++i)
            {
                string szKeyName = GetKeyName(NameArray[i]);
                string szHintLabel = m_ocbAutoTune.ComponentProperty[szKeyName + ".HintLabel"];
                if (szHintLabel.Length <= 0)
                {
                    continue;
                }

                m_ocbAutoTune.ComponentValue[szKeyName] = Machine.SerialServo.AdvTuningGetDefault(Axis.nAxisID, szHintLabel);

            }
        }
        #endregion

     
        /// <summary>
        /// Returns true only after the operator confirms and the abort has been sent to the flow
        /// manager.
        /// </summary>
        private bool isAbortAutoTuning()
        {
            DialogResult ret = ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::ConfirmAbortTuning"), ResMap.Lookup("MMI::AutoTuning::Title::ConfirmAbortTuning"), Frm_MMIMessageBox.InputButton.OKCancel);
            if (ret != DialogResult.OK)
            {
                return false;
            }
            m_tFlowManager.AbortAutoTuning();
            return true;
        }

        private bool DoParamSave()
        {
            return m_tFlowManager.ParamSave();
        }
        #endregion

        #region Event Handler for Controls

        /// <summary>
        /// Forwards the browser's current hint line to the screen's hint area.
        /// </summary>
        void m_ocbAutoTun_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            RaisePutHint(null, new HintEventArgs(m_ocbAutoTune.HintLine));
        }

        /// <summary>
        /// A function-type change swaps the servo group and rebuilds the axis list with its first
        /// tunable axis preselected. An unrecognised value keeps the current group but still
        /// rebuilds the list.
        /// </summary>
        void m_ocbAutoTun_OnValueChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            if (e.ComponentName.StartsWith("Inp_FunctionType"))
            {
                int value = (int)m_ocbAutoTune.ComponentValue["Inp_FunctionType"];
                switch (value)
                {
                    case (int)(SerialServoEnum.EFunctionType.CNC):
                        m_TuningServoInfo = m_CNCServoInfo;
                        break;
                    case (int)(SerialServoEnum.EFunctionType.SPindle):
                        m_TuningServoInfo = m_SPLCAServoInfo;
                        break;
                    case (int)(SerialServoEnum.EFunctionType.RotaryTable):
                        m_TuningServoInfo = m_RotServoInfo;
                        break;
                }
                m_ocbAutoTune.ComponentProperty["Param1.ListItems"] = FillAxisListInput();
                m_ocbAutoTune.ComponentProperty["Param1.Value"] = GetFirstAxisValue();
            }
        }
        #endregion

        #region Private method
        /// <summary>
        /// Leaving is allowed freely except during the Tunning state, where it requires a confirmed
        /// abort.
        /// </summary>
        private bool EXIT_Action()
        {
            if (m_State != FlowChart.AT_State.Tunning)
                return true;
            else
            {
                if(!isAbortAutoTuning())
                    return false;
                else
                    return true;
            }
        }

        #region 進給軸
        /// <summary>
        /// Streams the XML. A Vendor element's first attribute gives the vendor ID and starts fresh
        /// lists, and the text of each No and Unit element is appended to them. At the Vendor end
        /// tag the struct is added; because fresh lists are made for each vendor, entries never
        /// share lists.
        /// </summary>
        private void LoadTuningResultDef()
        {
            TuningResultDef param = new TuningResultDef();
            string szBuffer = "";
            XmlTextReader xmlReader = CallenoDES.XmlReader(m_szTuningResultDef);
            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            if (xmlReader.Name == "Vendor")
                            {
                                xmlReader.MoveToNextAttribute();
                                param.szVendorID = xmlReader.Value;
                                param.szParam = new List<string>();
                                param.szUnit = new List<string>();
                            }
                            if (xmlReader.Name == "No")
                            {
                                szBuffer = xmlReader.ReadString();
                                param.szParam.Add(szBuffer);
                            }
                            if (xmlReader.Name == "Unit")
                            {
                                szBuffer = xmlReader.ReadString();
                                param.szUnit.Add(szBuffer);
                            }

                            break;
                        }
                    case XmlNodeType.EndElement:
                        {
                            if (xmlReader.Name == "Vendor")
                            {
                                m_ResultDefList.Add(param);
                                xmlReader.Skip();
                            }

                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }

        }

        /// <summary>
        /// Matches the vendor enum's name against the stored ID and returns the first match's own
        /// list (not a copy), or an empty list when none match.
        /// </summary>
        private List<string> GetResultParam(SerialServoEnum.EVendorID VendorID)
        {
            List<string> szResult = new List<string>();
            for (int i = 0; i < m_ResultDefList.Count; i++)
            {
                if (VendorID.ToString() == m_ResultDefList[i].szVendorID)
                {
                    szResult = m_ResultDefList[i].szParam;
                    break;
                }

            }
            return szResult;
        }

        /// <summary>
        /// Same lookup as GetResultParam, returning the unit list so indexes line up with the
        /// names.
        /// </summary>
        private List<string> GetParamUnit(SerialServoEnum.EVendorID VendorID)
        {
            List<string> szUnit = new List<string>();
            for (int i = 0; i < m_ResultDefList.Count; i++)
            {
                if (VendorID.ToString() == m_ResultDefList[i].szVendorID)
                {
                    szUnit = m_ResultDefList[i].szUnit;
                    break;
                }

            }
            return szUnit;
        }

        /// <summary>
        /// Only a TC feed axis uses the vendor-specific hint key family; every other axis uses the
        /// generic Hint&lt;n&gt; keys.
        /// </summary>
        private string GetHintMsgPath(Machine.SerialServo.AxisInfo CurAxisInfo, int nStep)
        {
            string szHintPath = "";
            if ((CurAxisInfo.VendorID == SerialServoEnum.EVendorID.TC) && (CurAxisInfo.nAxisType == SerialServoEnum.AxisType.Feed))
                szHintPath = "Browser::AutoTuning::Action::Calleno::Hint" + nStep.ToString();
            else
                szHintPath = "Browser::AutoTuning::Action::Hint" + nStep.ToString();

            return szHintPath;
        }

        /// <summary>
        /// Parses the label case-insensitively as an ETuningSelect. Only Position and Velocity
        /// return the drive's default, and any other or unparseable label gives 0.
        /// </summary>
        private int TuningGetDefault(Machine.SerialServo.AxisInfo AxisInfo ,string szItem)
        {
            SerialServoEnum.ETuningSelect eType = 0;
            try
            {
                eType = (SerialServoEnum.ETuningSelect)Enum.Parse(typeof(SerialServoEnum.ETuningSelect), szItem, true);
            }
            catch
            {
                return 0;
            }

            if ((eType != SerialServoEnum.ETuningSelect.Position) && (eType != SerialServoEnum.ETuningSelect.Velocity))
                return 0;
            int nPos = 0;
            int nVel = 0;
            m_TuningServoInfo.TuningGetDefault(AxisInfo, ref nPos, ref nVel);
            switch (eType)
            {
                case SerialServoEnum.ETuningSelect.Position:
                    return nPos;
                case SerialServoEnum.ETuningSelect.Velocity:
                    return nVel;
            }
            return 0;
        }
        #endregion
        #endregion
        /// <summary>
        /// Fires every 100 ms while the SetLimit page is active.
        /// </summary>
        private void tmr_100ms_Tick(object sender, EventArgs e)
        {
            UpdateMachPosition(m_nAxisIndex);
        }

        /// <summary>
        /// Writes the live position into DCoord. CNC axes use the machine coordinate formatted by
        /// their unit index, and spindles use the monitor position divided by 1000 (12345 becomes
        /// 12.345) with the PLC unit's decimals. Other axis types leave DCoord unchanged.
        /// </summary>
        private void UpdateMachPosition(int nAxisIndex)
        {
            Machine.SerialServo.AxisInfo Axis = m_TuningServoInfo.GetAxisInfo(nAxisIndex);
            switch (Axis.nAxisType)
            {
                case SerialServoEnum.AxisType.CNC:
                    int nUnitIndex = (int)Cnc.AxisVar[SerialServoEnum.AxisType.CNC, Axis.nAxisID, (int)SerialServoEnum.EAxisVar.UnitIndex];
                    double MachCoord = (double)Cnc.AxisVar[SerialServoEnum.AxisType.CNC, Axis.nAxisID, (int)SerialServoEnum.EAxisVar.MachCoord];

                    m_ocbAutoTune.ComponentProperty["DCoord.Caption"] = MachCoord.ToString(m_szDecimalPoint[nUnitIndex]);
                    break;
                case SerialServoEnum.AxisType.SPindle:
                    TSPLCAMonitor mon = KrnlAPI.SerialPLCAxis.API.GetMonitorData(Axis.nAxisID);
                    m_ocbAutoTune.ComponentProperty["DCoord.Caption"] = ((Convert.ToDouble(mon.CurPosition)) / 1000.0).ToString(m_szDecimalPoint[(int)SerialServoEnum.SI_UNIT.PLC]);
                    break;
            }
        }
    }
}
