/*
 * Drives a step-by-step servo auto-tuning wizard over a list of AT_Step entries held in
 * m_tStepList. The UI starts it with StartStep, which picks the servo info for the axis type,
 * resets to step 0 and reports the first step through the HandleStateCallback. Each NextStep
 * stores the screen inputs into the 1-based parameter table named by the step's "Pn" entries, then
 * runs the step's actions in order through ExecuteAction. Only if every action succeeds does it
 * advance and report the next step with its requested "Pn"/"Rn" values. Actions write derived
 * values into the 1-based result table, which later actions and steps read back.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    /// <summary>
    /// m_tStepList is protected and only read by index here; derived classes supply the abstract
    /// tuning hooks and the monitor timer handler, while the base class keeps the step position and
    /// the parameter and result tables.
    /// </summary>
    internal abstract class FlowChart
    {
        //Type Define all AT_State &  used to call Machine layer
        public enum AT_State
        {
            SetAxis             = 1,
            SetLimit            = 2,
            SetMode             = 3,
            Tunning             = 4,
            Result              = 5,
            AdavncedMode        = 6,

            /// <summary>
            /// QueryStartTun and StartTun are passed to the callback directly by ConfirmStartTuning
            /// and FillResultBeforeTuning.
            /// </summary>
            QueryStartTun       = 98,
            StartTun            = 99
        }

        public enum Branch
        {
            Normal              = 0,
            Advanced            = 1
        };

        /// <summary>
        /// One wizard screen; strScr and strFenu are handed to the callback when the step becomes
        /// current.
        /// </summary>
        public struct AT_Step
        {
            public string strScr;
            public string strFenu;
            /// <summary>
            /// Names such as "P2", whose number picks the 1-based slot in the parameter table; the
            /// i-th name receives the i-th value passed to NextStep, SetParameter or
            /// EnableAuxFunction.
            /// </summary>
            public string[] strParamList;
            /// <summary>
            /// Names of "P" or "R" entries read through GetData and returned when this step is
            /// entered, or sent with StartTun by FillResultBeforeTuning.
            /// </summary>
            public string[] strUsedRetList;
            /// <summary>
            /// Action names run in order by ExecuteAction when leaving the step; the first
            /// non-Success result stops the rest.
            /// </summary>
            public string[] strActionList;
            public AT_State nState;
        };

        /// <summary>
        /// Name/value pair built from a "Pn" or "Rn" name and its current table value.
        /// </summary>
        public struct AT_ResultInfo
        {
            public string Name;
            public object Data;
        };

        public enum ErrCode
        {
            //Execution Success
            Success = 0,

            //Parameter Error
            UnknownAxis = 1,
            LimitLength = 2,

            //Protocol Error
            Tuning = 3,

            NoSupportAction = 4,
            NoSupportStep = 5,

            //others
            NoSupportVendor = 6,
            ModeError = 7,
            StatusError = 8,
            UserAbort = 9,
            SettingFail = 10
        };

        /// <summary>
        /// The return value is read only by ConfirmStartTuning, where false means the user declined
        /// to start; the other calls ignore it. AxisIndex is the P1 value, except on the first
        /// report from StartStep, which passes 0.
        /// </summary>
        public delegate bool HandleStateCallback(AT_State state, int AxisIndex, string strScr, string strFenu, AT_ResultInfo[] ret);

        protected int m_nStep;
        protected int m_nTuningMode;
        protected SerialServoEnum.ETuningResult m_TuningResult;
        /// <summary>
        /// Slot n-1 holds parameter Pn. Several methods cast P1 to int as the selected axis index,
        /// so P1 must hold a boxed int.
        /// </summary>
        private List<object> m_tParamTable = new List<object>(); //使用者所輸入的參數
        /// <summary>
        /// Slot n-1 holds result Rn: SetSelectAxis fills R1 (axis name) and R2 (decimal places),
        /// and SetLimit fills R3 and R4 (formatted limits).
        /// </summary>
        private List<object> m_tResultTable = new List<object>(); //調機後部分檢驗結果參數值
        protected List<AT_Step> m_tStepList = new List<AT_Step>();
        protected HandleStateCallback m_StateCallFunc;
        private SerialServoEnum.AxisType m_AxisType = SerialServoEnum.AxisType.AXIS_TYPE_MOTION;
        /// <summary>
        /// Fires CTimerEvent every 300 ms once CheckTunStatus enables it.
        /// </summary>
        protected Timer m_tmrMonitor;
        protected IServoInfo m_TuningServoInfo;
        protected IServoInfo m_CNCServoInfo;
        protected IServoInfo m_SPLCAServoInfo;
        protected IServoInfo m_RotServoInfo;
        protected int m_nMachineType;

        /// <summary>
        /// Decimal places written to R2. It stays 3 unless a motion, non-spindle axis supplies its
        /// own, and it keeps the last supplied value for any later axis.
        /// </summary>
        private int m_nDecimalPoint = 3;
        /// <summary>
        /// Format strings indexed by decimal count, so R2 must be between 0 and 5; for example,
        /// index 3 formats 12.5 as "12.500".
        /// </summary>
        protected string[] m_szDecimalPoint = { "0", "0.0", "0.00", "0.000", "0.0000", "0.00000" };

        public abstract string[] QueryActionParamList(string strAction);

        public abstract void CTimerEvent(object sender, EventArgs e);

        /// <summary>
        /// Looks up the servo info for all three axis types up front, so StartStep only has to pick
        /// one. The monitor timer is created disabled, with its tick routed to the derived
        /// CTimerEvent.
        /// </summary>
        public FlowChart()
        {
            m_CNCServoInfo = Machine.SerialServo.GetServoInfo(SerialServoEnum.AxisType.AXIS_TYPE_MOTION);
            m_SPLCAServoInfo = Machine.SerialServo.GetServoInfo(SerialServoEnum.AxisType.AXIS_TYPE_SPLC);
            m_RotServoInfo = Machine.SerialServo.GetServoInfo(SerialServoEnum.AxisType.AXIS_TYPE_ROT);

            m_tmrMonitor = new Timer();
            m_tmrMonitor.Interval = 300;
            m_tmrMonitor.Tick += new System.EventHandler(this.CTimerEvent);
            m_tmrMonitor.Enabled = false;
        }

        public string[] GetScrUsedParamName()
        {
            // Reads the current step, so the result reflects the step reached by the last
            // successful NextStep.
            return m_tStepList[m_nStep].strParamList;
        }

        //Step
        public void StartStep(SerialServoEnum.AxisType CurAxixType, HandleStateCallback callFunc)
        {
            // An unlisted axis type leaves m_TuningServoInfo as it was.
            switch (CurAxixType)
            {
                case SerialServoEnum.AxisType.AXIS_TYPE_MOTION:
                    m_TuningServoInfo = m_CNCServoInfo;
                    break;
                case SerialServoEnum.AxisType.AXIS_TYPE_SPLC:
                    m_TuningServoInfo = m_SPLCAServoInfo;
                    break;
                case SerialServoEnum.AxisType.AXIS_TYPE_ROT:
                    m_TuningServoInfo = m_RotServoInfo;
                    break;
                default:
                    break;

            }
            m_AxisType = CurAxixType;
            // Resets to step 0 before the callback is stored and invoked. The parameter table is
            // not cleared, so values from an earlier run remain until they are overwritten.
            this.StepReady();

            m_StateCallFunc = callFunc;
            // Axis index 0 and empty screen strings are passed here instead of P1, which on a
            // first run is not yet in the parameter table.
            m_StateCallFunc(m_tStepList[m_nStep].nState, 0, "", "", null);
        }

        public ErrCode PrevStep()
        {
            // At step 0 nothing is changed or reported.
            if (m_nStep == 0)
            {
                return ErrCode.NoSupportStep;
            }

            --m_nStep;
            string strScr = m_tStepList[m_nStep].strScr;
            string strFenu = m_tStepList[m_nStep].strFenu;
            // Going back runs no actions; only the previous step's screen is reported, with P1 as
            // the axis index.
            m_StateCallFunc(m_tStepList[m_nStep].nState,
                           (int)GetParameterData(1),
                            strScr, strFenu, null);
            return ErrCode.Success;
        }

        public ErrCode NextStep(Object[] param, ref AT_ResultInfo[] ret)
        {
            ErrCode nErr = ErrCode.Success;
            // Inputs are stored before the actions run, since the actions read them from the
            // parameter table.
            this.SetScrParam(m_nStep, param);
            // Example: with actions {"SetSelectAxis","CheckLimit"}, if CheckLimit returns
            // LimitLength the loop stops, the step stays put and LimitLength is returned to the
            // caller.
            for (int i = 0; i < m_tStepList[m_nStep].strActionList.Length; i++)
            {
                nErr = this.ExecuteAction(m_tStepList[m_nStep].strActionList[i]);
                if (nErr != ErrCode.Success)
                {
                    break;
                }
            }

            if (nErr == ErrCode.Success)
            {
                // The step list must hold a following entry; the returned values and the callback
                // both describe the new step.
                ++m_nStep;
                this.GetScrUsedRetList(ref ret);
                string strScr = m_tStepList[m_nStep].strScr;
                string strFenu = m_tStepList[m_nStep].strFenu;

                m_StateCallFunc(m_tStepList[m_nStep].nState,
                               (int)GetParameterData(1),
                               strScr, strFenu, null);
            }
            return nErr;
        }

        public void SetParameter(Object[] param)
        {
            this.SetScrParam(m_nStep, param);
        }

        /// <summary>
        /// Runs the current step's actions like NextStep but stays on the same step and returns no
        /// values, then re-reports the current screen on success.
        /// </summary>
        public ErrCode EnableAuxFunction(Object[] param)
        {
            ErrCode nErr = ErrCode.Success;
            this.SetScrParam(m_nStep, param);
            for (int i = 0; i < m_tStepList[m_nStep].strActionList.Length; i++)
            {
                nErr = this.ExecuteAction(m_tStepList[m_nStep].strActionList[i]);
                if (nErr != ErrCode.Success)
                {
                    break;
                }
            }

            if (nErr == ErrCode.Success)
            {
                string strScr = m_tStepList[m_nStep].strScr;
                string strFenu = m_tStepList[m_nStep].strFenu;

                m_StateCallFunc(m_tStepList[m_nStep].nState,
                               (int)GetParameterData(1),
                               strScr, strFenu, null);
            }
            return nErr;
        }


        /// <summary>
        /// Base version ignores the branch choice.
        /// </summary>
        public virtual void ChooseCase(Branch Tune_Case)
        {
            //do nothing
        }

        /// <summary>
        /// Base version returns six zero gains and ignores nBandwidth.
        /// </summary>
        public virtual int[] CalculateGain(int nBandwidth)
        {
            int[] nRetGain = new int[6];

            return nRetGain;
        }

        public abstract ErrCode StartTun();

        public abstract void AutoTuningDone();

        public abstract void AbortAutoTuning();

        /// <summary>
        /// Maps an action name to its handler; an unknown name yields NoSupportAction, which stops
        /// NextStep. "EnableAuxFunction" runs ExecuteSwitchOnMotor. Overrides can add more names.
        /// </summary>
        public virtual ErrCode ExecuteAction(string strAction)
        {
            ErrCode nErr = ErrCode.NoSupportAction;

            switch (strAction)
            {
                case "SetSelectAxis":
                    nErr = SetSelectAxis();
                    break;
                case "SetLimit":
                    nErr = SetLimit();
                    break;
                case "CheckLimit":
                    nErr = CheckLimit();
                    break;
                case "StartTun":
                    nErr = StartTun();
                    break;
                case "CheckTunStatus":
                    // Returns Tuning rather than Success, so the action loop stops here without
                    // advancing the step.
                    nErr = CheckTunStatus();
                    break;
                case "EnableAuxFunction":
                    nErr = ExecuteSwitchOnMotor();
                    break;
                case "AxisStartPositionCheck":
                    nErr = AxisStartPositionCheck();
                    break;
            }

            return nErr;
        }

        public virtual ErrCode ExecuteSwitchOnMotor()
        {
            return ErrCode.Success;
        }

        public virtual ErrCode ExecuteJogMotor()
        {
            return ErrCode.Success;
        }

        public virtual ErrCode ExecuteStopMotor()
        {
            return ErrCode.Success;
        }

        public virtual ErrCode EnterAutoTuning()
        {
            // Base version just starts the monitor timer through CheckTunStatus and returns
            // Tuning.
            return CheckTunStatus();;
        }

        public virtual void HoldAutoTuning()
        {
            // Do nothing
        }

        public virtual Boolean ParamSave()
        {
            return true;
        }

        public virtual bool isSupportAdvanceTuning()
        {
            return false;
        }

        /// <summary>
        /// Resolves "Pn" or "Rn" to parameter or result slot n-1; for example, "R3" gives the
        /// formatted lower limit, and any other prefix gives null. The number is parsed before the
        /// prefix is checked, so every name must end in an integer.
        /// </summary>
        protected object GetData(string strIndex)
        {
            int nIndex = Convert.ToInt32(strIndex.Substring(1));

            if (strIndex.StartsWith("P"))
            {
                return GetParameterData(nIndex);
            }
            else if (strIndex.StartsWith("R"))
            {
                return GetResultData(nIndex);
            }
            else
            {
                return null;
            }
        }

        protected object GetParameterData(int nIndex)
        {
            // Converts the 1-based number to a list index, so P1 is slot 0.
            --nIndex;
            return m_tParamTable[nIndex];
        }

        protected object GetResultData(int nIndex)
        {
            --nIndex;
            return m_tResultTable[nIndex];
        }

        protected void SetResultTable(string strIndex, object objRet)
        {
            if (strIndex.StartsWith("R"))
            {
                int nIndex = Convert.ToInt32(strIndex.Substring(1));
                this.SetResultTable(nIndex, objRet);
            }
        }

        /// <summary>
        /// When nIndex is at or past the end, the value is appended rather than placed at nIndex,
        /// so results must first be written in order R1, R2, R3.
        /// </summary>
        protected void SetResultTable(int nIndex, object objRet)
        {
            --nIndex;
            if (m_tResultTable.Count <= nIndex)
            {
                m_tResultTable.Add(objRet);
            }
            else
            {
                m_tResultTable[nIndex] = objRet;
            }
        }

        virtual protected ErrCode WriteData(string strDataSrc, string strItemName)
        {
            return ErrCode.Success;
        }

        virtual protected ErrCode SetData(string szData, string szItemName)
        {
            return ErrCode.Success;
        }

        virtual protected ErrCode ExcuteDataSetting()
        {
            return ErrCode.Success;
        }

        /// <summary>
        /// Asks the UI through the callback whether to start; a false answer returns UserAbort
        /// before any machine status is checked.
        /// </summary>
        protected ErrCode ConfirmStartTuning()
        {
            ErrCode nErr = ErrCode.Success;

            bool bConfirm = m_StateCallFunc(AT_State.QueryStartTun,
                           (int)GetParameterData(1),
                            "", "", null);

            if (!bConfirm)
            {
                return ErrCode.UserAbort;
            }

            nErr = CheckSystemStatus();
            if (nErr != ErrCode.Success)
            {
                return nErr;
            }
            return nErr;
        }

        protected void FillResultBeforeTuning()
        {
            // Uses the next step's lists, so a following step must exist. The UI receives the
            // StartTun state with that step's screen and values, while m_nStep itself is
            // unchanged.
            string[] tRetList = m_tStepList[m_nStep + 1].strUsedRetList;
            AT_ResultInfo[] ret = new AT_ResultInfo[tRetList.Length];
            for (int i = 0; i < tRetList.Length; i++)
            {
                ret[i].Name = tRetList[i];
                ret[i].Data = GetData(tRetList[i]);
            }

            m_StateCallFunc(AT_State.StartTun,
                           (int)GetParameterData(1),
                           m_tStepList[m_nStep + 1].strScr,
                           m_tStepList[m_nStep + 1].strFenu,
                           ret);
        }


        /// <summary>
        /// Shows a message and fails with LimitLength when TuningStartCheck rejects the selected
        /// axis.
        /// </summary>
        protected ErrCode AxisStartPositionCheck()
        {
            int nSelectIndex = (int)(GetParameterData(1));
            //-------------------------------------------------------------
            //Axis Setting Check
            Machine.SerialServo.AxisInfo tAxisInfo = m_TuningServoInfo.GetAxisInfo(nSelectIndex);

            Boolean bCheck = m_TuningServoInfo.TuningStartCheck(tAxisInfo);

            if (!bCheck)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::CheckAxisPos"));
                return ErrCode.LimitLength;
            }
            return ErrCode.Success;
        }

        private void SetScrParam(int nStep, Object[] tParam)
        {
            for (int i = 0; i < m_tStepList[nStep].strParamList.Length; i++)
            {
                // Example: strParamList {"P2","P3"} with tParam {10.0, 50.0} stores 10.0 in slot 1
                // and 50.0 in slot 2. A slot past the end is appended, so parameters must first
                // arrive in order, and tParam needs at least as many entries as strParamList.
                int nIndex = Convert.ToInt32(m_tStepList[nStep].strParamList[i].Substring(1)) - 1;
                if (m_tParamTable.Count <= nIndex)
                {
                    m_tParamTable.Add(tParam[i]);
                }
                else
                {
                    m_tParamTable[nIndex] = tParam[i];
                }
            }
        }

        private void GetScrUsedRetList(ref AT_ResultInfo[] ret)
        {
            ret = new AT_ResultInfo[m_tStepList[m_nStep].strUsedRetList.Length];
            for (int i = 0; i < m_tStepList[m_nStep].strUsedRetList.Length; i++)
            {
                ret[i].Name = m_tStepList[m_nStep].strUsedRetList[i];
                ret[i].Data = GetData(m_tStepList[m_nStep].strUsedRetList[i]);
            }
        }

        private void StepReady()
        {
            m_nStep = 0;
        }

        /// <summary>
        /// Records the chosen axis name as R1 and its decimal-place count as R2; SetLimit and
        /// CheckLimit depend on R2 being set first.
        /// </summary>
        private ErrCode SetSelectAxis()
        {
            int nAxisIndex = (int)(GetParameterData(1));

            Machine.SerialServo.AxisInfo tAxisInfo = m_TuningServoInfo.GetAxisInfo(nAxisIndex);
            SetResultTable(1, tAxisInfo.szName);

            if ((tAxisInfo.nAxisType == SerialServoEnum.AxisType.AXIS_TYPE_MOTION) && 
                (!Machine.SerialServo.isSpindleAxis(tAxisInfo.nAxisID)))
            {
                // The value read from the axis variable replaces the stored default and is later
                // used as an index into m_szDecimalPoint.
                m_nDecimalPoint = (int)(Cnc.AxisVar[SerialServoEnum.AxisType.AXIS_TYPE_MOTION, tAxisInfo.nAxisID, 10]);
            }
            SetResultTable(2, m_nDecimalPoint);
            return ErrCode.Success;
        }

        private ErrCode SetLimit()
        {
            int nAxisIndex = (int)(GetParameterData(1));

            string strBtmRet, strTopRet;

            double val = Convert.ToDouble(GetParameterData(2));
            // Example: P2 = 12.5 with R2 = 3 gives R3 = "12.500".
            strBtmRet = val.ToString(m_szDecimalPoint[(int)GetResultData(2)]);
            strTopRet = Convert.ToDouble(GetParameterData(3)).ToString(m_szDecimalPoint[(int)GetResultData(2)]);

            SetResultTable(3, strBtmRet);
            SetResultTable(4, strTopRet);

            return ErrCode.Success;
        }

        private ErrCode CheckLimit()
        {
            int nSelectIndex = (int)(GetParameterData(1));
            int nDecimalPoint = (int)(GetResultData(2));

            double dMinLimit = 0.0;
            double dMaxLimit = 0.0;

            //-------------------------------------------------------------
            //Limit Check
            Machine.SerialServo.AxisInfo tAxisInfo = m_TuningServoInfo.GetAxisInfo(nSelectIndex);
            // TuningLimitCheck fills the allowed minimum and maximum, which are shown in the
            // message with the axis' decimal places.
            SerialServoEnum.ELimitCheck bCheck =
                m_TuningServoInfo.TuningLimitCheck(tAxisInfo, ref dMinLimit, ref dMaxLimit);

            if (bCheck == SerialServoEnum.ELimitCheck.MIN_LIMIT)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::LimitLength") +
                                    dMinLimit.ToString(m_szDecimalPoint[nDecimalPoint]));
                return ErrCode.LimitLength;
            }

            if (bCheck == SerialServoEnum.ELimitCheck.MAX_LIMIT)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::MaxLength") +
                                    dMaxLimit.ToString(m_szDecimalPoint[nDecimalPoint]));
                return ErrCode.LimitLength;
            }

            return ErrCode.Success;
        }

        private ErrCode CheckTunStatus()
        {
            ErrCode nErr = ErrCode.Tuning;

            m_tmrMonitor.Enabled = true;

            return nErr;
        }

        /// <summary>
        /// Checks whether the machine or the selected axis can be tuned, according to the axis type
        /// taken from StartStep; each failure shows a message first, and any other axis type
        /// passes.
        /// </summary>
        private ErrCode CheckSystemStatus()
        {
            int nSelectIndex = (int)(GetParameterData(1));
            Machine.SerialServo.AxisInfo tAxisInfo = m_TuningServoInfo.GetAxisInfo(nSelectIndex);

            switch (m_AxisType)
            {
                case SerialServoEnum.AxisType.AXIS_TYPE_MOTION:
                    {
                        if (Machine.Status.isAllowAdjusting == false)
                        {
                            ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::ModeNotSupport"));
                            // The message is shown for both outcomes: StatusError when the machine
                            // is not ready, ModeError when it is ready but adjusting is not
                            // allowed.
                            if (!Machine.Status.isReady)
                            {
                                return ErrCode.StatusError;
                            }
                            else
                            {
                                return ErrCode.ModeError;
                            }
                        }
                        break;
                    }
                case SerialServoEnum.AxisType.AXIS_TYPE_SPLC:
                    {
                        TSPLCAMonitor _MonitorData = KrnlAPI.SerialPLCAxis.API.GetMonitorData(tAxisInfo.nAxisID);
                        // A running or not-ready serial PLC axis is refused.
                        if ((_MonitorData.bRunning == 1)||
                            (_MonitorData.bReady == 0))
                        {
                            ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::SPLCStatus"));
                            return ErrCode.StatusError;
                        }
                        break;
                    }
                case SerialServoEnum.AxisType.AXIS_TYPE_ROT:
                    {
                        // The rotary monitor is read with the axis ID minus one, unlike the serial
                        // PLC lookup.
                        TRotMonitor _MonitorData = KrnlAPI.Rot.API.GetMonitorData(tAxisInfo.nAxisID - 1);
                        if ((_MonitorData.bRunning == 1)||
                            (_MonitorData.bReady == 0))
                        {
                            ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::RotStatus"));
                            return ErrCode.StatusError;
                        }
                        break;
                    }

            }
            return ErrCode.Success;

        }

    }
}
