/*
 * Drives a four-screen auto-tuning wizard for one serial servo axis. It supplies the step table,
 * the action dispatch and the tuning monitoring that the FlowChart base class runs. The
 * constructor fills m_tStepList in screen order, and each step's action names go through
 * ExecuteAction, which handles SetType and ExcuteDataSetting here and passes every other name to
 * the base class. StartTun puts the drive into tuning; CTimerEvent then polls its status on each
 * monitor tick and hands off to AutoTuningDone once the drive leaves the busy state, while
 * AbortAutoTuning is the manual exit. Every drive call first resolves the axis from
 * GetParameterData(1), so that value must be set before any of them runs.
 */
using System;
using Calleno.OpenCNC;
using static Calleno.OpenCNC.SerialServoEnum;
using Calleno.OpenCNC.Threading;

namespace Calleno.MMICommon
{
    class FlowChart_CallenoM2 : FlowChart
    {
        public FlowChart_CallenoM2()
        {
            // Step 1 selects the axis from parameter P1 and reuses no results from earlier steps.
            FlowChart.AT_Step tStep1 = new FlowChart.AT_Step();
            tStep1.strScr = "Brw_AutoTune_Main.xml";
            tStep1.strFenu = "ST_AutoTuning_Home";
            tStep1.strParamList = new string[] { "P1" };
            tStep1.strUsedRetList = null;
            tStep1.strActionList = new string[] { "SetSelectAxis" };
            tStep1.nState = AT_State.SetAxis;

            m_tStepList.Add(tStep1);

            // Step 2 runs SetLimit and then CheckLimit on parameters P2 and P3, and reuses result
            // R1.
            FlowChart.AT_Step tStep2 = new FlowChart.AT_Step();
            tStep2.strScr = "Brw_AutoTune_SetLimit.xml";
            tStep2.strFenu = "ST_AutoTuning_Limit";
            tStep2.strParamList = new string[] { "P2", "P3" };
            tStep2.strUsedRetList = new string[] { "R1" };
            tStep2.strActionList = new string[] { "SetLimit", "CheckLimit" };
            tStep2.nState = AT_State.SetLimit;

            m_tStepList.Add(tStep2);

            // The action order matters here: SetType stores the machine type from P4 before
            // ExcuteDataSetting sends it to the drive, and the start position check runs before
            // StartTun and CheckTunStatus.
            FlowChart.AT_Step tStep3 = new FlowChart.AT_Step();
            tStep3.strScr = "Brw_AutoTune_SynM2SetMode.xml";
            tStep3.strFenu = "ST_AutoTuning_Mode";
            tStep3.strParamList = new string[] { "P4" };
            tStep3.strUsedRetList = new string[] { "R1", "R3", "R4" };
            tStep3.strActionList = new string[] { "SetType", "ExcuteDataSetting", "AxisStartPositionCheck", "StartTun", "CheckTunStatus"};
            tStep3.nState = AT_State.SetMode;

            m_tStepList.Add(tStep3);

            // The last step has no parameters or actions; it only displays results R1, R3 and R4
            // under the Tunning state.
            FlowChart.AT_Step tStep4 = new FlowChart.AT_Step();
            tStep4.strScr = "Brw_AutoTune_SynM2Result.xml";
            tStep4.strFenu = "ST_AutoTuning_Result";
            tStep4.strParamList = null;
            tStep4.strUsedRetList = new string[] { "R1", "R3","R4" };
            tStep4.strActionList = null;
            tStep4.nState = AT_State.Tunning;

            m_tStepList.Add(tStep4);
        }

        /// <summary>
        /// Maps the sub-action names SetLimit1 and SetLimit2 to the one parameter each reads; any
        /// other name falls through and yields null.
        /// </summary>
        public override string[] QueryActionParamList(string szAction)
        {
            string[] sRet = null;
            switch (szAction)
            {
                case "SetLimit1":
                    sRet = new string[] { "P2" };
                    break;
                case "SetLimit2":
                    sRet = new string[] { "P3" };
                    break;
            }

            return sRet;
        }

        /// <summary>
        /// Only the two step-3 actions are handled here; every other action name keeps the base
        /// class behaviour.
        /// </summary>
        public override FlowChart.ErrCode ExecuteAction(string strAction)
        {
            FlowChart.ErrCode nRet = ErrCode.NoSupportAction;
            switch (strAction)
            {
                case "SetType":
                    nRet = SetData("P4", "TYPE");
                    break;
                case "ExcuteDataSetting":
                    nRet = ExcuteDataSetting();
                    break;
                default:
                    nRet = base.ExecuteAction(strAction);
                    break;
            }
            return nRet;
        }

        public override FlowChart.ErrCode StartTun()
        {
            FlowChart.ErrCode nRet = FlowChart.ErrCode.Success;

            // A refused confirmation returns its code at once, before any result is prefilled or
            // the drive is touched.
            nRet = ConfirmStartTuning();
            if (nRet != FlowChart.ErrCode.Success)
                return nRet;

            FillResultBeforeTuning();

            int nAxisId = (int)GetParameterData(1);
            Machine.SerialServo.AxisInfo tInfo = m_TuningServoInfo.GetAxisInfo(nAxisId);
            // The drive is put into watch mode 1, and the thread pauses 100 ms before TuningStart
            // is called.
            m_TuningServoInfo.TuningSetWatchMode(tInfo, 1);

            MMI_Thread.Sleep(100);
            bool slRet = m_TuningServoInfo.TuningStart(tInfo);
            if (!slRet)
            {
                ShowMessageBox.Show("ERROR: Start Tuning Failure! \r\nAxis Name:" + tInfo.szName);
                nRet = ErrCode.SettingFail;
            }

            // The stored result is cleared whether or not the start succeeded, so a STOP or BREAK
            // left over from an earlier run is not reported by AutoTuningDone.
            m_TuningResult = ETuningResult.ETUNING_RESULT_NONE;
            return nRet;
        }
        /// <summary>
        /// On each monitor tick, a BUSY drive only refreshes the Tunning screen for the axis. Any
        /// other status stores the returned result code and ends the run through AutoTuningDone.
        /// </summary>
        public override void CTimerEvent(object sender, EventArgs e)
        {
            int nAxisId = (int)GetParameterData(1);
            int nResult = 0;
            Machine.SerialServo.AxisInfo tInfo = m_TuningServoInfo.GetAxisInfo(nAxisId);
            // The status is the return value, and the result code is written into nResult; that
            // code is used only once the drive is no longer busy.
            ETuningStatus nStatus = m_TuningServoInfo.TuningGetStatus(tInfo, ref nResult);

            if (nStatus == ETuningStatus.ETUNING_STATUS_BUSY)
            {
                m_StateCallFunc.Invoke(FlowChart.AT_State.Tunning, (int)GetParameterData(1), "", "", null);
            }
            else
            {
                m_TuningResult = (ETuningResult)nResult;
                AutoTuningDone();
            }
        }

        public override void AutoTuningDone()
        {
            // The timer is stopped first so that CTimerEvent does not call this method again on
            // the next tick.
            m_tmrMonitor.Enabled = false;

            int nAxisId = (int)GetParameterData(1);
            Machine.SerialServo.AxisInfo tInfo = m_TuningServoInfo.GetAxisInfo(nAxisId);

            // The Result screen is shown for every outcome. Only STOP and BREAK add a message box,
            // and only STOP sets the drive's watch mode back to 0.
            m_StateCallFunc.Invoke(FlowChart.AT_State.Result, (int)GetParameterData(1), "", "", null);
            if (m_TuningResult == ETuningResult.ETUNING_RESULT_STOP)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::StopAutoTunning"));
                m_TuningServoInfo.TuningSetWatchMode(tInfo, 0);
            }
            else if (m_TuningResult == ETuningResult.ETUNING_RESULT_BREAK)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::BreakTunning"));
            }
            return;
        }

        public override void AbortAutoTuning()
        {
            // The timer is stopped before TuningStop, so no poll runs against the stopped tuning.
            // The user is then told, the Result screen is shown and watch mode returns to 0.
            m_tmrMonitor.Enabled = false;

            int nAxisId = (int)GetParameterData(1);
            Machine.SerialServo.AxisInfo tInfo = m_TuningServoInfo.GetAxisInfo(nAxisId);
            m_TuningServoInfo.TuningStop(tInfo);

            ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::AbortTuning"));
            m_StateCallFunc.Invoke(AT_State.Result, (int)GetParameterData(1), "", "", null);
            m_TuningServoInfo.TuningSetWatchMode(tInfo, 0);
        }

        public override bool ParamSave()
        {
            int nAxisId = (int)GetParameterData(1);
            Machine.SerialServo.AxisInfo tInfo = m_TuningServoInfo.GetAxisInfo(nAxisId);

            // Writes value 1 to drive parameter 2030 of the selected axis; the write's outcome is
            // not checked, so the method returns true in every case.
            m_TuningServoInfo.ParamPutValue(tInfo.nAxisID, 2030, 1);
            return true;
        }

        /// <summary>
        /// Only the TYPE item is supported: the named data value is read and stored in
        /// m_nMachineType for ExcuteDataSetting. A missing value, an empty item name or any other
        /// item name gives NoSupportAction. For example, ExecuteAction("SetType") calls this with
        /// "P4" and "TYPE", so P4's value becomes the machine type.
        /// </summary>
        protected override FlowChart.ErrCode SetData(string szData, string szItemName)
        {
            if (GetData(szData) == null || szItemName.Length == 0)
                return FlowChart.ErrCode.NoSupportAction;

            int nPara = (int)GetData(szData);

            if (szItemName == ETuningSelect.TYPE.ToString())
            {
                m_nMachineType = nPara;
                return ErrCode.Success;
            }
            return ErrCode.NoSupportAction;
        }

        protected override FlowChart.ErrCode ExcuteDataSetting()
        {
            int nAxisId = (int)GetParameterData(1);
            Machine.SerialServo.AxisInfo tInfo = m_TuningServoInfo.GetAxisInfo(nAxisId);
            // The current tuning mode and the machine type stored by SetData go to the drive in
            // one call; a false return shows an error box and yields SettingFail.
            bool slRet = m_TuningServoInfo.TuningSetData(tInfo, m_nTuningMode, m_nMachineType);
            if (!slRet)
            {
                ShowMessageBox.Show("Error: Auto-Tuning Data Seeting!");
                return ErrCode.SettingFail;
            }
            return ErrCode.Success;
        }
    }
}
