/*
 * Drives a three-step auto-tuning flow for one servo axis. The constructor registers the
 * axis-selection, mode and result steps with their screens, parameters and action names, and
 * ExecuteAction dispatches those names, handling SetType and ExcuteDataSetting here and passing
 * the rest to the base flow. SetType stores the chosen machine type, ExcuteDataSetting sends it
 * with the tuning mode to the servo, and StartTun turns on 1 ms sampling and starts tuning.
 * CTimerEvent then polls the tuning status until it leaves onTuning and hands the result to
 * AutoTuningDone, which stops the monitor timer and switches to the result screen; AbortAutoTuning
 * stops tuning from outside that loop.
 */
using Calleno.OpenCNC;
using Calleno.OpenCNC.Threading;
using System;
using System.Windows.Forms;



namespace Calleno.MMICommon
{
    class FlowChart_CallenoM3_SPD : FlowChart
    {
        #region --- public method ---
        public FlowChart_CallenoM3_SPD()
        {
            // First step: the axis selection screen, which collects P1 and runs SetSelectAxis
            // without using any result key.
            AT_Step tStep_ConfirmAxisNum;
            tStep_ConfirmAxisNum.strScr = "Brw_AutoTune_Main.xml";
            tStep_ConfirmAxisNum.strFenu = "ST_AutoTuning_Home";
            tStep_ConfirmAxisNum.strParamList = new string[] { "P1" };
            tStep_ConfirmAxisNum.strUsedRetList = null;
            tStep_ConfirmAxisNum.strActionList = new string[] { "SetSelectAxis" };
            tStep_ConfirmAxisNum.nState = AT_State.SetAxis;
            m_tStepList.Add(tStep_ConfirmAxisNum);

            AT_Step tStep_ConfirmMachine;
            tStep_ConfirmMachine.strScr = "Brw_AutoTune_SynSpdSet.xml";
            tStep_ConfirmMachine.strFenu = "ST_AutoTuning_Mode";
            tStep_ConfirmMachine.strParamList = new string[] { "P2" };
            tStep_ConfirmMachine.strUsedRetList = new string[] { "R1" };
            // Order matters: SetType must store m_nMachineType before ExcuteDataSetting sends it,
            // and tuning must be started before its status is checked.
            tStep_ConfirmMachine.strActionList = new string[] { "SetType", "ExcuteDataSetting", "StartTun", "CheckTunStatus" };
            tStep_ConfirmMachine.nState = AT_State.SetMode;
            m_tStepList.Add(tStep_ConfirmMachine);

            AT_Step tStep_Result;
            tStep_Result.strScr = "Brw_AutoTune_SynM3SpdResult.xml";
            tStep_Result.strFenu = "ST_AutoTuning_Result";
            tStep_Result.strParamList = null;
            tStep_Result.strUsedRetList = new string[] { "R1" };
            // The result step only displays R1, so it has no parameters or actions.
            tStep_Result.strActionList = null;
            tStep_Result.nState = AT_State.Tunning;
            m_tStepList.Add(tStep_Result);
        }

        public override string[] QueryActionParamList(string strAction)
        {
            // No action in this flow takes extra parameters, so every query returns null.
            string[] strParamList = null;
            return strParamList;
        }

        public override FlowChart.ErrCode ExecuteAction(string strAction)
        {
            FlowChart.ErrCode tResult = FlowChart.ErrCode.NoSupportAction;
            switch (strAction)
            {
                case "SetType":
                    // Passing the Machine item name makes SetData copy the integer held in P2 into
                    // m_nMachineType.
                    tResult = SetData("P2", SerialServoEnum.ETuningSelect.Machine.ToString());
                    break;

                case "ExcuteDataSetting":
                    tResult = ExcuteDataSetting();
                    break;

                default:
                    // Names not handled here, including StartTun and CheckTunStatus from the mode
                    // step, are passed to the base class.
                    tResult = base.ExecuteAction(strAction);
                    break;
            }
            return tResult;
        }

        public override FlowChart.ErrCode StartTun()
        {
            FlowChart.ErrCode retStat = FlowChart.ErrCode.Success;

            //--- 詢問是否繼續
            retStat = ConfirmStartTuning();
            // If the confirmation does not return Success, that code is returned before anything
            // is recorded or sent to the servo.
            if (FlowChart.ErrCode.Success != retStat)
            {
                return retStat;
            }

            //--- 記錄Tuning前值
            FillResultBeforeTuning();
            // Parameter 1 is cast to the axis number used to look up the servo's axis info, here
            // and in every method below.
            int nTuningAxis = (int)GetParameterData(1);

            var iAxisInfo = m_TuningServoInfo.GetAxisInfo(nTuningAxis);
            m_TuningServoInfo.TuningSetWatchMode(iAxisInfo, 1);// 1ms sample

            MMI_Thread.Sleep(100);

            //--- Start Tuning ---
            bool IsStartOK = m_TuningServoInfo.TuningStart(iAxisInfo);

            if (false == IsStartOK)
            {
                ShowMessageBox.Show("ERROR: Start Tuning Failure! \r\n"
                                  + "Axis Name:" + iAxisInfo.szName
                                   );
                // The failure is reported both by a message box and by returning SettingFail to
                // the flow.
                retStat = FlowChart.ErrCode.SettingFail;
            }
            // The result is reset on both success and failure, so it reads BeforeAutoTuning until
            // CTimerEvent stores the servo's final result.
            m_TuningResult = SerialServoEnum.ETuningResult.BeforeAutoTuning; //重置結果
            return retStat;
        }

        public override void CTimerEvent(Object sender, EventArgs e)
        {
            int nAxisNum = (int)GetParameterData(1);
            int nTuningResult = 0;
            var tAxis = m_TuningServoInfo.GetAxisInfo(nAxisNum);
            // The servo writes its result code into nTuningResult, which is used only once the
            // status is no longer onTuning.
            var retStat = m_TuningServoInfo.TuningGetStatus(tAxis, ref nTuningResult);
            if (retStat == SerialServoEnum.ETuningStatus.onTuning) //仍在執行中
            {
                // Re-reports the Tunning state for the axis and returns; the next timer event
                // polls again.
                m_StateCallFunc(FlowChart.AT_State.Tunning, (int)GetParameterData(1), "", "", null);
                return;
            }
            else// 調機流程已結束
            {
                // Any status other than onTuning ends polling, and the raw code is cast to
                // ETuningResult.
                m_TuningResult = (SerialServoEnum.ETuningResult)nTuningResult;
            }

            AutoTuningDone();   // 執行流程結束後的動作
        }

        public override void AutoTuningDone()
        {
            m_tmrMonitor.Enabled = false; // 取消Monitor的監看

            int nAxisNum = (int)GetParameterData(1);
            var iAxisInfo = m_TuningServoInfo.GetAxisInfo(nAxisNum);
            m_StateCallFunc(FlowChart.AT_State.Result, (int)GetParameterData(1), "", "", null); // 執行畫面轉換為結果畫面

            // Only an Error result sets the watch mode back to 0 here. BreakByUser only shows a
            // message, and any other result leaves just the result screen.
            if (m_TuningResult == SerialServoEnum.ETuningResult.Error)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::StopAutoTunning"));
                m_TuningServoInfo.TuningSetWatchMode(iAxisInfo, 0);// //--- 關閉WatchDog ---
                return;
            }
            if (m_TuningResult == SerialServoEnum.ETuningResult.BreakByUser)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::BreakTunning"));
                return;
            }
        }

        public override void AbortAutoTuning()
        {
            m_tmrMonitor.Enabled = false; // 取消Monitor的監看

            int nAxisNum = (int)GetParameterData(1);
            var iAxisInfo = m_TuningServoInfo.GetAxisInfo(nAxisNum);
            // Tuning is stopped before the screen switches, and watch mode is then set to 0, the
            // same value AutoTuningDone uses on error.
            m_TuningServoInfo.TuningStop(iAxisInfo);
            ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::AbortTuning"));
            m_StateCallFunc(FlowChart.AT_State.Result, (int)GetParameterData(1), "", "", null); // 執行畫面轉換為結果畫面
            m_TuningServoInfo.TuningSetWatchMode(iAxisInfo, 0);// //--- 關閉WatchDog ---
        }
        #endregion

        //--- Start of RealVirAMP ---
        #region --- Start of RealVirAMP ---
        #region --- private method ---

        protected override FlowChart.ErrCode SetData(string szData, string szItemName)
        {
            // A missing data entry or empty item name is rejected before the cast below, because
            // unboxing null would throw.
            if (GetData(szData) == null || szItemName.Length == 0)
            {
                return FlowChart.ErrCode.NoSupportAction;
            }
            int nDataValue = (int)GetData(szData);
            // Only the Machine item is supported; any other name leaves m_nMachineType unchanged
            // and returns NoSupportAction.
            if (szItemName == SerialServoEnum.ETuningSelect.Machine.ToString())
            {
                m_nMachineType = nDataValue;
                return FlowChart.ErrCode.Success;
            }
            return FlowChart.ErrCode.NoSupportAction;
        }
        protected override FlowChart.ErrCode ExcuteDataSetting()
        {
            int nAxisNum = (int)GetParameterData(1);
            var iAxisInfo = m_TuningServoInfo.GetAxisInfo(nAxisNum);
            // m_nTuningMode comes from the base flow, and m_nMachineType is the value stored by
            // SetType; a false return becomes SettingFail.
            var bRet = m_TuningServoInfo.TuningSetData(iAxisInfo, m_nTuningMode, m_nMachineType);

            if (!bRet)
            {
                return FlowChart.ErrCode.SettingFail;
            }
            return FlowChart.ErrCode.Success;
        }


        #endregion
        #endregion //--- End of RealVirAMP ---

    }
}
