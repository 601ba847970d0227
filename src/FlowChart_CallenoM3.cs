/*
 * Defines an auto-tuning flow for the XYZ serial-servo axis group as four steps: axis selection,
 * limits, mode and result. Each step names its screen file, function-key menu, form parameters,
 * returned values and actions. The base FlowChart calls back into the ExecuteAction, StartTun,
 * timer, done and abort overrides here. Each of these reads the selected axis index from parameter
 * 1 and resolves it through m_TuningServoInfo. After tuning starts, the timer handler polls the
 * servo status until it leaves normal, stores the result code and switches to the result screen.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Threading;

namespace Calleno.MMICommon
{
    class FlowChart_CallenoM3 : FlowChart
    {
        public FlowChart_CallenoM3()
        {
            AT_Step TStep1 = new AT_Step();
            TStep1.strScr = "Brw_AutoTune_Main.xml";
            TStep1.strFenu = "ST_AutoTuning_Home";
            TStep1.strParamList = new string[] { "P1" };
            TStep1.strUsedRetList = null;
            TStep1.strActionList = new string[] { "SetSelectAxis" };
            TStep1.nState = AT_State.SetAxis;
            m_tStepList.Add(TStep1);

            AT_Step TStep2 = new AT_Step();
            TStep2.strScr = "Brw_AutoTune_SetLimit.xml";
            TStep2.strFenu = "ST_AutoTuning_Limit";
            TStep2.strParamList = new string[] { "P2", "P3" };
            TStep2.strUsedRetList = new string[] { "R1" };
            TStep2.strActionList = new string[] { "SetLimit", "CheckLimit" };
            TStep2.nState = AT_State.SetLimit;
            m_tStepList.Add(TStep2);

            AT_Step TStep3 = new AT_Step();
            TStep3.strScr = "Brw_AutoTune_SynM3SetMode.xml";
            TStep3.strFenu = "ST_AutoTuning_Mode";
            TStep3.strParamList = new string[] { "P4" };
            // ExcuteDataSetting sends m_nMachineType, which SetType fills from P4, so SetType is
            // listed before it.
            TStep3.strUsedRetList = new string[] { "R1", "R3", "R4" };
            TStep3.strActionList = new string[] { "SetType", "ExcuteDataSetting", "AxisStartPositionCheck", "StartTun", "CheckTunStatus" };
            TStep3.nState = AT_State.SetMode;
            m_tStepList.Add(TStep3);

            AT_Step TStep4 = new AT_Step();
            TStep4.strScr = "Brw_AutoTune_SynM3Result.xml";
            TStep4.strFenu = "ST_AutoTuning_Result";
            TStep4.strParamList = null;
            // The result step collects no parameters and runs no actions; it only lists returned
            // values R1, R3 and R4.
            TStep4.strUsedRetList = new string[] { "R1", "R3", "R4" };
            TStep4.strActionList = null;
            TStep4.nState = AT_State.Tunning;
            m_tStepList.Add(TStep4);

            // Servo info for the XYZ axis group. Every method here gets its tuning axis from it
            // with the index in parameter 1.
            m_TuningServoInfo = Machine.SerialServo.GetServoInfo(SerialServoEnum.AxisType.XYZ_AXIS);
        }
        /// <summary>
        /// Only the two limit sub-actions get a parameter list, P2 or P3. Any other action name
        /// gives null.
        /// </summary>
        public override string[] QueryActionParamList(string szAction)
        {
            string[] vRetParams = null;
            switch (szAction)
            {
                case "SetLimit1":
                    vRetParams = new string[] { "P2" };
                    break;
                case "SetLimit2":
                    vRetParams = new string[] { "P3" };
                    break;
            }
            return vRetParams;
        }

        //Before invoking your action, all of your ACTION PARAMETERS (P) are setted.
        //Once invoking your action, you should do what your action should do.
        //NOTE: Do not use FORM parameters (P) in your action, because they are useless to your action.
        public override FlowChart.ErrCode ExecuteAction(string strAction) // It's your own actions.
        {
            FlowChart.ErrCode eRet = ErrCode.NoSupportAction;
            switch (strAction)
            {
                // P4 is stored as the machine type; the machine-type enum name goes to SetData,
                // which accepts only that name.
                case "SetType":
                    eRet = SetData("P4", SerialServoEnum.ETuningSelect.ETUNINGSELECT_MACHINETYPE.ToString());
                    break;
                case "ExcuteDataSetting":
                    eRet = ExcuteDataSetting();
                    break;
                default:
                    eRet = base.ExecuteAction(strAction); //!!All base class action will be handled here.
                    break;
            }
            return eRet;
        }
        /// <summary>
        /// If ConfirmStartTuning fails, its code is returned at once and no watch-mode or start
        /// command is sent.
        /// </summary>
        public override FlowChart.ErrCode StartTun()
        {
            FlowChart.ErrCode eRet = ErrCode.Success;
            eRet = ConfirmStartTuning();
            if (eRet != ErrCode.Success)
                return eRet;
            FillResultBeforeTuning();
            int iAxis = (int)GetParameterData(1);
            Machine.SerialServo.AxisInfo TuningAxis = m_TuningServoInfo.GetAxisInfo(iAxis);

            //3. start auto tunning
            m_TuningServoInfo.TuningSetWatchMode(TuningAxis, 1);
            // Waits 100 ms after watch mode is switched on before the start command is issued.
            MMI_Thread.Sleep(100);
            bool bSetTuningRet = m_TuningServoInfo.TuningStart(TuningAxis);
            if (bSetTuningRet == false)
            {
                // After a failed start the method still resets the stored result, then returns
                // SettingFail.
                ShowMessageBox.Show("ERROR: Start Tuning Failure! \r\nAxis Name:" + TuningAxis.szName);
                eRet = ErrCode.SettingFail;
            }
            // Clears any result left from an earlier run before polling begins.
            m_TuningResult = SerialServoEnum.ETuningResult.ETUNINGRESULT_NORESULT;
            return eRet;
        }
        /// <summary>
        /// Timer handler: while the servo reports NORMAL, the tuning state is sent to the state
        /// callback again. Any other status ends the run.
        /// </summary>
        public override void CTimerEvent(Object sender, EventArgs e)
        {            
            int iAxis = (int)GetParameterData(1);
            int nResult = 0;
            Machine.SerialServo.AxisInfo TuningAxis = m_TuningServoInfo.GetAxisInfo(iAxis);
            //1. Get SyncStatus.
            //QUERYING status of the Axis that User selected.
            SerialServoEnum.ETuningStatus status = m_TuningServoInfo.TuningGetStatus(TuningAxis, ref nResult);


            if (status == SerialServoEnum.ETuningStatus.ETUNINGSTATUS_NORMAL)
            {
                // NORMAL means tuning is still running, so the handler returns and waits for the
                // next tick.
                m_StateCallFunc(AT_State.Tunning, (int)this.GetParameterData(1), "", "", null);
                return;
            }
            //3. FINISHED and SHOW RESULT
            {
                //3. handle result
                m_TuningResult = (SerialServoEnum.ETuningResult)nResult;
                AutoTuningDone();
            }
        }

        /// <summary>
        /// Stops polling and switches to the result screen first, then shows a message. Only
        /// PLC-stop and power-off results get a message; any other result shows none.
        /// </summary>
        public override void AutoTuningDone()
        {
            int iAxis = (int)GetParameterData(1);
            Machine.SerialServo.AxisInfo TuningAxis = m_TuningServoInfo.GetAxisInfo(iAxis);

            //1. Stopping Timer
            m_tmrMonitor.Enabled = false;

            //2. Switch to Result Screen.
            m_StateCallFunc(AT_State.Result, (int)this.GetParameterData(1), "", "", null);

            //3. Message Holder.
            if (m_TuningResult == SerialServoEnum.ETuningResult.ETUNINGRESULT_STOP_BY_PLC)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::StopAutoTunning"));
                // Watch mode is cleared only after a PLC stop. Other results leave it at the value
                // StartTun set.
                m_TuningServoInfo.TuningSetWatchMode(TuningAxis, 0);
            }
            else if (m_TuningResult == SerialServoEnum.ETuningResult.ETUNINGRESULT_STOP_BY_POWEROFF)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::BreakTunning"));
            }
        }
        /// <summary>
        /// Disables the timer before TuningStop, so no status poll runs while the axis is being
        /// stopped. It then shows the abort message, moves to the result screen and clears watch
        /// mode last.
        /// </summary>
        public override void AbortAutoTuning()
        {
            m_tmrMonitor.Enabled = false;
            int iAxis = (int)GetParameterData(1);
            Machine.SerialServo.AxisInfo TuningAxis = m_TuningServoInfo.GetAxisInfo(iAxis);
            m_TuningServoInfo.TuningStop(TuningAxis);
            ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::AbortTuning"));
            m_StateCallFunc(AT_State.Result, (int)this.GetParameterData(1), "", "", null);
            m_TuningServoInfo.TuningSetWatchMode(TuningAxis, 0);
        }

        #region
        /// <summary>
        /// Gives NoSupportAction for missing data, an empty item name, or any item other than
        /// machine type. The stored value is unboxed to int, which throws if it holds another type.
        /// </summary>
        protected override ErrCode SetData(string szData, string szItemName)
        {
            if (GetData(szData) == null || szItemName.Length == 0)
                return ErrCode.NoSupportAction;
            int n = (int)GetData(szData);
            if (szItemName == SerialServoEnum.ETuningSelect.ETUNINGSELECT_MACHINETYPE.ToString())
            {
                m_nMachineType = n;
                return ErrCode.Success;
            }
            return ErrCode.NoSupportAction;
        }
        protected override ErrCode ExcuteDataSetting()
        {
            int iAxis = (int)GetParameterData(1);
            Machine.SerialServo.AxisInfo TuningAxis = m_TuningServoInfo.GetAxisInfo(iAxis);
            // This flow collects only the machine type, from P4. m_nTuningMode is sent as it
            // stands, since no method in this class assigns it.
            bool bRet = m_TuningServoInfo.TuningSetData(TuningAxis, m_nTuningMode, m_nMachineType);
            if (bRet == false)
            {
                Calleno.MMICommon.ShowMessageBox.Show("Error: Auto-Tuning Data Seeting!");
                return ErrCode.SettingFail;        
            }
            return ErrCode.Success;
        }
        #endregion
    }
}
