/*
 * Runs a four-step servo auto-tuning sequence for one axis. Each step ties together a screen page,
 * a function-key menu, parameter and result ids, the names of its actions and a state, and the
 * steps go into m_tStepList in the order they are built. ExecuteAction handles SetType, SetMode
 * and ExcuteDataSetting itself and hands every other action name to the base class. StartTun
 * switches watch mode on and starts tuning on the axis named by parameter 1, and CTimerEvent then
 * polls the servo until tuning stops. AutoTuningDone and AbortAutoTuning both disable the monitor
 * timer, show a message, report the Result state and turn watch mode off.
 */
using System.Windows.Forms;

namespace Calleno.MMICommon
{
    class FlowChart_Yaskawa : FlowChart
    {
        /// <summary>
        /// The Result step has neither parameters nor actions, so its strParamList and
        /// strActionList are null; anything that walks m_tStepList has to allow for that.
        /// </summary>
        public FlowChart_Yaskawa()
        {
            AT_Step tStep_Select = new AT_Step();
            tStep_Select.strScr       = "Brw_AutoTune_Main.xml";
            tStep_Select.strFenu      = "ST_AutoTuning_Home";
            tStep_Select.strParamList = new [] { "P1" };
            tStep_Select.strUsedRetList = null;
            tStep_Select.strActionList = new [] { "SetSelectAxis" };
            tStep_Select.nState       = AT_State.SetAxis;
            this.m_tStepList.Add(tStep_Select);

            AT_Step tStep_Setting = new AT_Step();
            tStep_Setting.strScr = "Brw_AutoTune_SetLimit.xml";
            tStep_Setting.strFenu = "ST_AutoTuning_Limit";
            tStep_Setting.strParamList = new[] { "P2", "P3" };
            tStep_Setting.strUsedRetList = new[] { "R1" };
            tStep_Setting.strActionList = new[] { "SetLimit", "CheckLimit" };
            tStep_Setting.nState = AT_State.SetLimit;
            this.m_tStepList.Add(tStep_Setting);

            AT_Step tStep_Mode = new AT_Step();
            tStep_Mode.strScr = "Brw_AutoTune_YasSetMode.xml";
            tStep_Mode.strFenu = "ST_AutoTuning_Mode";
            tStep_Mode.strParamList = new[] { "P4", "P5" };
            tStep_Mode.strUsedRetList = new[] { "R1", "R3", "R4" };
            // SetType and SetMode only store P4 and P5 in fields, and ExcuteDataSetting sends both
            // to the servo in one call, so in this list they have to come before it.
            tStep_Mode.strActionList = new[] { "SetType", "SetMode", "ExcuteDataSetting", "AxisStartPositionCheck", "StartTun","CheckTunStatus" };
            tStep_Mode.nState = AT_State.SetMode;
            this.m_tStepList.Add(tStep_Mode);

            AT_Step tStep_Result = new AT_Step();
            tStep_Result.strScr = "Brw_AutoTune_YasResult.xml";
            tStep_Result.strFenu = "ST_AutoTuning_Result";
            tStep_Result.strParamList = null;
            tStep_Result.strUsedRetList = new[] { "R1", "R3", "R4" };
            tStep_Result.strActionList = null;
            tStep_Result.nState = AT_State.Tunning;
            this.m_tStepList.Add(tStep_Result);

            // Fetched once here; every later method resolves the tuning axis through this object.
            m_TuningServoInfo = Machine.SerialServo.GetServoInfo(Calleno.OpenCNC.SerialServoEnum.AxisType.axis);
        }

        /// <summary>
        /// Maps SetLimit1 to P2 and SetLimit2 to P3; any other action name returns null.
        /// </summary>
        public override string[] QueryActionParamList(string szAction)
        {
            string[] szParameterList = null;
            switch (szAction)
            {
                case "SetLimit1":
                    szParameterList = new[] { "P2" };
                    break;
                case "SetLimit2":
                    szParameterList = new[] { "P3" };
                    break;
            }

            return szParameterList;
        }

        public override ErrCode ExecuteAction(string szAction)
        {
            ErrCode errReturnCode = ErrCode.NoSupportAction;
            switch (szAction)
            {
                case "SetType":
                    errReturnCode = SetData("P4", "TYPE");
                    break;
                case "SetMode":
                    errReturnCode = SetData("P5", "MODE");
                    break;
                case "ExcuteDataSetting":
                    errReturnCode = ExcuteDataSetting();
                    break;
                // Names not matched above go to the base class, including AxisStartPositionCheck,
                // StartTun and CheckTunStatus from the Mode step.
                default:
                    errReturnCode = base.ExecuteAction(szAction);
                    break;
            }

            return errReturnCode;
        }

        public override ErrCode StartTun()
        {
            ErrCode errRec = ErrCode.Success;
            // A failed confirmation returns before any servo call, so watch mode is left as it
            // was.
            errRec = ConfirmStartTuning();
            if (errRec != ErrCode.Success)
                return errRec;

            FillResultBeforeTuning();

            // Parameter 1 is cast to int and passed to GetAxisInfo as the axis number; every
            // tuning method here reads it the same way.
            int nPhysticalAxis = (int)GetParameterData(1);
            Machine.SerialServo.AxisInfo tAxisInfo = this.m_TuningServoInfo.GetAxisInfo(nPhysticalAxis);
            // Watch mode 1 is set before the start request. It is put back to 0 only in
            // AutoTuningDone or AbortAutoTuning, so it stays 1 even when TuningStart fails.
            this.m_TuningServoInfo.TuningSetWatchMode(tAxisInfo, 1);
            if (!this.m_TuningServoInfo.TuningStart(tAxisInfo))
            {
                ShowMessageBox.Show("Error: Start Tuning Failure! \r\n" + "Axis Name:" + tAxisInfo.szName);
                errRec = ErrCode.SettingFail;
            }
            // Reset to the enum's default value on both the success and failure paths, which
            // clears any result left from an earlier run.
            this.m_TuningResult = default(OpenCNC.SerialServoEnum.ETuningResult);
            return errRec;
        }

        /// <summary>
        /// Each call reads the status once. While it is nTuningProcessing, the method only reports
        /// the Tunning state and returns; any other status ends the run through AutoTuningDone.
        /// </summary>
        public override void CTimerEvent(object sender, System.EventArgs e)
        {
            int nPhysticalAxis = (int)GetParameterData(1);
            int nTuningFailReason = 0;
            Machine.SerialServo.AxisInfo tAxisInfo = this.m_TuningServoInfo.GetAxisInfo(nPhysticalAxis);
            OpenCNC.SerialServoEnum.ETuningStatus eTuningStatus = this.m_TuningServoInfo.TuningGetStatus(tAxisInfo, ref nTuningFailReason);

            if (eTuningStatus == OpenCNC.SerialServoEnum.ETuningStatus.nTuningProcessing)
            {
                m_StateCallFunc(AT_State.Tunning, (int)GetParameterData(1), "", "", null);
                return;
            }

            // The fail-reason integer is cast straight to ETuningResult, so its codes must share
            // that enum's numbering.
            this.m_TuningResult = (OpenCNC.SerialServoEnum.ETuningResult)nTuningFailReason;
            AutoTuningDone();
        }

        public override void AutoTuningDone()
        {
            // Disabled before anything else, so polling stops before the result is shown and
            // reported.
            this.m_tmrMonitor.Enabled = false;

            string szTempData = string.Empty;
            int nPhysticalAxis = (int)GetParameterData(1);
            Machine.SerialServo.AxisInfo tAxisInfo = this.m_TuningServoInfo.GetAxisInfo(nPhysticalAxis);
            if (this.m_TuningResult == OpenCNC.SerialServoEnum.ETuningResult.nResultSucceed)
            {
                ShowMessageBox.Show(OpenCNC.ResMap.Lookup("MMI::AutoTuning::MSG::StopAutoTunning"));
            }
            else
            {
                // Results not listed here add no text, so for them the message holds only the
                // restart line.
                switch (this.m_TuningResult)
                {
                    case OpenCNC.SerialServoEnum.ETuningResult.nInertiaEstimateError:
                        szTempData += OpenCNC.ResMap.Lookup("MMI::AutoTuning::MSG::InertiaEstimateErr") + "\n";
                        break;
                    case OpenCNC.SerialServoEnum.ETuningResult.nServoError:
                        szTempData += OpenCNC.ResMap.Lookup("MMI::AutoTuning::MSG::ServoAlarmOccurErr") + "\n";
                        break;
                    case OpenCNC.SerialServoEnum.ETuningResult.nTunningFail:
                        szTempData += OpenCNC.ResMap.Lookup("MMI::AutoTuning::MSG::TuningFail") + "\n";
                        break;
                    case OpenCNC.SerialServoEnum.ETuningResult.nWrongOperation:
                        szTempData += OpenCNC.ResMap.Lookup("MMI::AutoTuning::MSG::OperationErr") + "\n";
                        break;
                    case OpenCNC.SerialServoEnum.ETuningResult.nAbnormalFactor:
                        szTempData += OpenCNC.ResMap.Lookup("MMI::AutoTuning::MSG::InterruptByAbnormal") + "\n";
                        break;
                    case OpenCNC.SerialServoEnum.ETuningResult.nStopByUserCancel:
                        szTempData += OpenCNC.ResMap.Lookup("MMI::AutoTuning::MSG::BreakTunning") + "\n";
                        break;
                }

                // For example, nServoError shows the servo-alarm line followed by the restart
                // line, while nStopByUserCancel shows only the cancel line.
                if (this.m_TuningResult != OpenCNC.SerialServoEnum.ETuningResult.nStopByUserCancel)
                {
                    szTempData += OpenCNC.ResMap.Lookup("MMI::AutoTuning::MSG::RestartSystem");
                }
                ShowMessageBox.Show(szTempData);
            }

            this.m_StateCallFunc(AT_State.Result, (int)GetParameterData(1), "", "", null);

            // Watch mode goes back to 0 last, after the state callback, undoing the setting made
            // in StartTun.
            this.m_TuningServoInfo.TuningSetWatchMode(tAxisInfo, 0);
        }

        /// <summary>
        /// Stops tuning on the axis outright instead of waiting for a final status, so
        /// m_TuningResult is not updated here; the rest of the ending matches AutoTuningDone.
        /// </summary>
        public override void AbortAutoTuning()
        {
            this.m_tmrMonitor.Enabled = false;

            int nPhysticalAxis = (int)GetParameterData(1);
            Machine.SerialServo.AxisInfo tAxisInfo = this.m_TuningServoInfo.GetAxisInfo(nPhysticalAxis);
            this.m_TuningServoInfo.TuningStop(tAxisInfo);

            ShowMessageBox.Show(OpenCNC.ResMap.Lookup("MMI::AutoTuning::MSG::AbortTuning"));
            this.m_StateCallFunc(AT_State.Result, (int)GetParameterData(1), "", "", null);

            this.m_TuningServoInfo.TuningSetWatchMode(tAxisInfo, 0);
        }

        /// <summary>
        /// Returns NoSupportAction when the stored value is null or when szItemName matches neither
        /// ETuningSelect name. Otherwise the value is cast to int and kept for ExcuteDataSetting.
        /// </summary>
        protected override ErrCode SetData(string szData, string szItemName)
        {
            if (GetData(szData) == null)
                return ErrCode.NoSupportAction;
            
            int nTemp = (int)GetData(szData);
            // Item names are compared with the enum names through ToString, so callers must pass
            // "MODE" or "TYPE" exactly.
            if (szItemName == OpenCNC.SerialServoEnum.ETuningSelect.MODE.ToString())
            {
                this.m_nTuningMode = nTemp;
                return ErrCode.Success;
            }
            else if (szItemName == OpenCNC.SerialServoEnum.ETuningSelect.TYPE.ToString())
            {
                this.m_nMachineType = nTemp;
                return ErrCode.Success;
            }

            return ErrCode.NoSupportAction;
        }

        /// <summary>
        /// Sends whatever m_nTuningMode and m_nMachineType hold, so SetMode and SetType must run
        /// first for this run's values to be used. A false return shows an error and gives
        /// SettingFail.
        /// </summary>
        protected override ErrCode ExcuteDataSetting()
        {
            int nPhysticalAxis = (int)GetParameterData(1);
            Machine.SerialServo.AxisInfo tAxisInfo = this.m_TuningServoInfo.GetAxisInfo(nPhysticalAxis);
            bool bExcuteResult = this.m_TuningServoInfo.TuningSetData(tAxisInfo, this.m_nTuningMode, this.m_nMachineType);
            if (!bExcuteResult)
            {
                ShowMessageBox.Show("Error: Auto-Tuning Data Seeting!");
                return ErrCode.SettingFail;
            }
            return ErrCode.Success;
        }
    }
}
