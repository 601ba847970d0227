/*
 * Defines a three-step spindle auto-tuning flow: axis selection, a settings screen that collects
 * machine type (P2) and tuning mode (P3), and a result screen. The base FlowChart calls back into
 * the ExecuteAction, StartTun, timer, done and abort overrides here. In the settings step the
 * listed actions store both values, send them to the servo, start tuning and check status. The
 * timer handler then polls the servo until its status leaves normal. AutoTuningDone turns the
 * result code into a message before showing the result screen and clearing watch mode.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    class FlowChart_Yaskawa_SPD : FlowChart
    {
        public FlowChart_Yaskawa_SPD()
        {
            AT_Step TStep1 = new AT_Step();
            TStep1.strScr  = "Brw_AutoTune_Main.xml";
            TStep1.strFenu = "ST_AutoTuning_Home";
            TStep1.strParamList = new string[] { "P1"};
            TStep1.strUsedRetList = null;
            TStep1.strActionList = new string[] { "SetSelectAxis" };
            TStep1.nState = AT_State.SetAxis;
            m_tStepList.Add(TStep1);

            AT_Step TStep2 = new AT_Step();
            TStep2.strScr = "Brw_AutoTune_YasSpdSet.xml";
            TStep2.strFenu = "ST_AutoTuning_Mode";
            TStep2.strParamList = new string[] { "P2" ,"P3"};
            TStep2.strUsedRetList = new string[] { "R1" };
            // SetType and SetMode fill m_nMachineType and m_nTuningMode, which ExcuteDataSetting
            // then sends, so both are listed before it.
            TStep2.strActionList = new string[] { "SetType", "SetMode", "ExcuteDataSetting", "StartTun", "CheckTunStatus" };
            TStep2.nState = AT_State.SetMode;
            m_tStepList.Add(TStep2);

            AT_Step TStep3 = new AT_Step();
            TStep3.strScr = "Brw_AutoTune_YasSpdResult.xml";
            TStep3.strFenu = "ST_AutoTuning_Result";
            TStep3.strParamList = null;
            TStep3.strUsedRetList = new string[] { "R1" };
            TStep3.strActionList = null;
            TStep3.nState = AT_State.Tunning;
            m_tStepList.Add(TStep3);
        }

        //Before invoking your action, all of your ACTION PARAMETERS (P) are setted.
        //Once invoking your action, you should do what your action should do.
        //NOTE: Do not use FORM parameters (P) in your action, because they are useless to your action.
        public override void ChooseCase(Branch Tune_Case)
        {
        }
        /// <summary>
        /// No action in this flow needs a separate parameter list, so null is returned for every
        /// name.
        /// </summary>
        public override string[] QueryActionParamList(string szAction)
        {
            string[] vRetParams = null;
            return vRetParams;
        }
        public override FlowChart.ErrCode ExecuteAction(string szAction) // It's your own actions.
        {
            FlowChart.ErrCode eRet = ErrCode.NoSupportAction;
            switch (szAction)
            {
                case "SetType":
                    // P2 holds the machine type and P3 the tuning mode. Each is passed with the
                    // enum name that SetData matches on.
                    eRet = SetData("P2", SerialServoEnum.ETuningSelect.ETUNINGSELECT_MACHINETYPE.ToString());
                    break;
                case "SetMode":
                    eRet = SetData("P3", SerialServoEnum.ETuningSelect.ETUNINGSELECT_TUNINGMODE.ToString());
                    break;
                case "ExcuteDataSetting":
                    eRet = ExcuteDataSetting();
                    break;
                default:
                    eRet = base.ExecuteAction(szAction); //!!All base class action will be handled here.
                    break;
            }
            return eRet;
        }
        /// <summary>
        /// Starts tuning right after watch mode is enabled, with no delay, and does not reset
        /// m_TuningResult.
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
            bool bSetTuningRet = m_TuningServoInfo.TuningStart(TuningAxis);
            if (bSetTuningRet == false)
            {
                // On failure the error is shown and SettingFail returned, while watch mode stays
                // at 1.
                ShowMessageBox.Show("Error: Start Tuning Failure! \r\nAxis Name:" + TuningAxis.szName);
                eRet = ErrCode.SettingFail;
            }
            return eRet;
        }
        /// <summary>
        /// Timer handler: a NORMAL status means tuning is still running. Any other status stores
        /// the result and finishes.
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
                // Sends the tuning state for this axis again and keeps polling.
                m_StateCallFunc(AT_State.Tunning, (int)GetParameterData(1), "", "", null);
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
        /// Disables the timer first so no further tick calls back in. A PLC stop gets its own
        /// message. For any other result the text is built up: TUNING_FAIL gives "TuningFail\n"
        /// plus the restart notice, POWEROFF gives only "BreakTunning\n", and a code not in the
        /// switch gives just the restart notice.
        /// </summary>
        public override void AutoTuningDone()
        {
            //1. Stopping Timer
            m_tmrMonitor.Enabled = false;
            string sMsgShow = "";

            int iAxis = (int)GetParameterData(1);
            Machine.SerialServo.AxisInfo TuningAxis = m_TuningServoInfo.GetAxisInfo(iAxis);

            //2. handle result
            if (m_TuningResult == SerialServoEnum.ETuningResult.ETUNINGRESULT_STOP_BY_PLC)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::StopAutoTunning"));
            }
            else
            {
                switch (m_TuningResult)
                {
                    case SerialServoEnum.ETuningResult.ETUNINGRESULT_TUNING_FAIL:
                        sMsgShow += ResMap.Lookup("MMI::AutoTuning::MSG::TuningFail") + "\n";
                        break;
                    case SerialServoEnum.ETuningResult.ETUNINGRESULT_OPERATION_ERR:
                        sMsgShow += ResMap.Lookup("MMI::AutoTuning::MSG::OperationErr") + "\n";
                        break;
                    case SerialServoEnum.ETuningResult.ETUNINGRESULT_INTERUP_BYABNORMAL:
                        sMsgShow += ResMap.Lookup("MMI::AutoTuning::MSG::InterruptByAbnormal") + "\n";
                        break;
                    case SerialServoEnum.ETuningResult.ETUNINGRESULT_INERTIA_ESTIMATE_ERR:
                        sMsgShow += ResMap.Lookup("MMI::AutoTuning::MSG::InertiaEstimateErr") + "\n";
                        break;
                    case SerialServoEnum.ETuningResult.ETUNINGRESULT_ALM_OCCUR:
                        sMsgShow += ResMap.Lookup("MMI::AutoTuning::MSG::ServoAlarmOccurErr") + "\n";
                        break;
                    case SerialServoEnum.ETuningResult.ETUNINGRESULT_STOP_BY_POWEROFF:
                        sMsgShow += ResMap.Lookup("MMI::AutoTuning::MSG::BreakTunning") + "\n";
                        break;
                }
                // Power-off is the only result that does not get the restart notice.
                if (m_TuningResult != SerialServoEnum.ETuningResult.ETUNINGRESULT_STOP_BY_POWEROFF)
                {
                    sMsgShow += ResMap.Lookup("MMI::AutoTuning::MSG::RestartSystem");
                }
                ShowMessageBox.Show(sMsgShow);
            }
            // The result screen and the watch-mode reset follow every result, once the message box
            // has closed.
            m_StateCallFunc(AT_State.Result, (int)GetParameterData(1), "", "", null);
            m_TuningServoInfo.TuningSetWatchMode(TuningAxis, 0);
        }
        public override void AbortAutoTuning()
        {
            // Disables the timer before TuningStop, so no poll runs while the axis is stopped.
            // Watch mode is cleared last, after the result screen is shown.
            m_tmrMonitor.Enabled = false;
            int iAxis = (int)GetParameterData(1);
            Machine.SerialServo.AxisInfo TuningAxis = m_TuningServoInfo.GetAxisInfo(iAxis);
            m_TuningServoInfo.TuningStop(TuningAxis);
            ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::AbortTuning"));
            m_StateCallFunc(AT_State.Result, (int)GetParameterData(1), "", "", null);
            m_TuningServoInfo.TuningSetWatchMode(TuningAxis, 0);
        }

        #region

        /// <summary>
        /// Accepts the tuning-mode and machine-type item names. ExecuteAction passes those enum
        /// names for the type and mode actions.
        /// </summary>
        protected override ErrCode SetData(string szData, string szItemName)
        {
            // Unlike the CallenoM3 version, an empty item name is not rejected up front. It
            // matches neither enum name and falls through to NoSupportAction.
            if (GetData(szData) == null)
                return ErrCode.NoSupportAction;
            // Unboxing to int throws if the stored data holds another type.
            int n = (int)GetData(szData);
            if (szItemName == SerialServoEnum.ETuningSelect.ETUNINGSELECT_TUNINGMODE.ToString())
            {
                m_nTuningMode = n;
                return ErrCode.Success;
            }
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
            // Sends the tuning mode and machine type stored by SetMode and SetType to the selected
            // axis.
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
