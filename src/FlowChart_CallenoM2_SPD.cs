/*
 * Drives the spindle auto-tuning flow: the constructor registers three screen steps, ChooseCase
 * can append an advanced step and reports the chosen screen, and ExecuteAction routes each named
 * action to a handler here or to the base FlowChart. A tuning run goes from StartTun through
 * repeated CTimerEvent calls, which poll the drive until it leaves Working, and ends in
 * AutoTuningDone or AbortAutoTuning. Most methods find the selected axis the same way, by passing
 * GetParameterData(1) to m_TuningServoInfo.GetAxisInfo, so that parameter must hold a valid index
 * before any of them runs. Motor and advanced-gain actions turn the axis ID into a spindle index,
 * or write named items through Machine.SerialServo.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;


namespace Calleno.MMICommon
{
    internal class FlowChart_CallenoM2_SPD : FlowChart
    {

        public FlowChart_CallenoM2_SPD()
            : base()
        {

            #region Step資料註冊
            // tStep is filled field by field without new, which C# allows only for a struct, so
            // each Add stores a copy and the same local can be refilled for the next step.
            AT_Step tStep;

            // Index 0 is the axis selection screen; ExecuteAction has no case for SetSelectAxis,
            // so that action goes to base.ExecuteAction.
            tStep.strScr = "Brw_AutoTune_Main.xml";
            tStep.strFenu = "ST_AutoTuning_Home";
            tStep.strParamList = new string[] { "P1" };
            tStep.strUsedRetList = null;
            tStep.strActionList = new string[] { "SetSelectAxis" };
            tStep.nState = AT_State.SetAxis;
            m_tStepList.Add(tStep);

            // Index 1 runs SetType before ExcuteDataSetting, and that order matters because
            // SetType stores m_nMachineType, which ExcuteDataSetting sends to the drive; StartTun
            // and CheckTunStatus are not matched in ExecuteAction and go to the base.
            tStep.strScr = "Brw_AutoTune_SynSpdSet.xml";
            tStep.strFenu = "ST_AutoTuning_Calleno_Mode";
            tStep.strParamList = new string[] { "P2" };
            tStep.strUsedRetList = new string[] { "R1" };
            tStep.strActionList = new string[] { "SetType", "ExcuteDataSetting", "StartTun", "CheckTunStatus" };
            tStep.nState = AT_State.SetMode;
            m_tStepList.Add(tStep);

            // Index 2 is the result screen; it has no parameter keys or actions and only lists R1
            // as a used result.
            tStep.strScr = "Brw_AutoTune_SynM2SpdResult.xml";
            tStep.strFenu = "ST_AutoTuning_Result";
            tStep.strParamList = null;
            tStep.strUsedRetList = new string[] { "R1" };
            tStep.strActionList = null;
            tStep.nState = AT_State.Tunning;
            m_tStepList.Add(tStep);
            
            #endregion


            // Every later axis lookup, status poll and parameter write goes through this
            // main-spindle servo info object.
            m_TuningServoInfo = Machine.SerialServo.GetServoInfo(Calleno.OpenCNC.SerialServoEnum.AxisType.MainSpd);

        }

        #region FlowChart
        #region 自定義函式
        /// <summary>
        /// With Branch.Advanced, appends the advanced-settings step and makes it current; any other
        /// branch leaves m_nStep as it was. Calling Advanced again appends another copy, while
        /// m_nStep still selects index 3.
        /// </summary>
        public override void ChooseCase(Branch Tune_Case)
        {
            // 若是進階模式，插入進階模式之流程。
            if (Tune_Case == Branch.Advanced)
            {
                AT_Step tStep;

                tStep.strScr = "Brw_AutoTune_SynM2Advance.xml";
                tStep.strFenu = "ST_AutoTuning_AdvancedMode";
                // P3 has no Put action in this step; P4 to P11 are each read by exactly one action
                // in ExecuteAction.
                tStep.strParamList = new string[] { "P3", "P4", "P5", "P6", "P7", "P8", "P9", "P10", "P11" };
                tStep.strUsedRetList = null;
                tStep.strActionList = new string[] { "PutPosGain", "PutSpdGain", "PutSpdTimeCons"
                                                   , "PutSpdFilterTime" , "PutTrqFilterTime"
                                                   , "PutAcceleration"  , "PutJerk" , "PutSpeed"
                                                   , "EnableAuxFunction"};
                tStep.nState = AT_State.AdavncedMode;
                m_tStepList.Add(tStep);
                // The value 3 matches the new step's index only because the constructor added
                // exactly three steps before it.
                m_nStep = 3;
            }

            // Parameter 2003 on the selected axis is forced to zero before the screen change is
            // reported.
            CheckControlMode();
            // Passes the AdavncedMode state on both branches, together with the screen file and
            // FENU name of step m_nStep and the selected axis index.
            m_StateCallFunc(AT_State.AdavncedMode, (int)GetParameterData(1),
            m_tStepList[m_nStep].strScr, m_tStepList[m_nStep].strFenu, null);

        }

        /// <summary>
        /// Returns the parameter keys an action uses, or null for any action not listed here.
        /// CalculateGain takes the length of its result array from the six-key CalculateGain list.
        /// </summary>
        public override string[] QueryActionParamList(string strAction)
        {
            string[] strParam = null;

            switch (strAction)
            {
                case "CalculateGain":
                    strParam = new string[] { "P3", "P4", "P5", "P6", "P7", "P8" };
                    break;
                case "InitAdvancedPar":
                    strParam = new string[] { "P3", "P4", "P5", "P6", "P7", "P8", "P9", "P10", "P11" };
                    break;
            }

            return strParam;
        }

        /// <summary>
        /// Asks the kernel for gains at the given bandwidth and places them in the order of the
        /// CalculateGain key list. Indexes 1 to 5 receive position gain, speed gain, speed
        /// integral, speed filter and torque filter, which lines up with P4 to P8 in ExecuteAction.
        /// Index 0, matching P3, is never written, and when the call fails a message is shown and
        /// all six entries stay 0.
        /// </summary>
        public override int[] CalculateGain(int nBandwidth)
        {
            string[] strGainList = QueryActionParamList("CalculateGain");

            int[] nResult = new int[strGainList.Length];

            int pos = 0;
            int spd = 0;
            int spdInt = 0;
            int spdFilter = 0;
            int trqFilter = 0;
            bool bRetVal = Calleno.KrnlAPI.SerialServo.API.GainCalculation(nBandwidth, ref pos, ref spd, ref spdInt, ref spdFilter, ref trqFilter);

            if (!bRetVal)
            {
                ShowMessageBox.Show("Error: Gain Calculation \n");
                return nResult;
            }
            else
            {
                nResult[1] = pos;
                nResult[2] = spd;
                nResult[3] = spdInt;
                nResult[4] = spdFilter;
                nResult[5] = trqFilter;
            }

            return nResult;
        }

        /// <summary>
        /// Maps each advanced action to its parameter key and drive item name; SetType and
        /// ExcuteDataSetting are handled here, and any other name, including EnableAuxFunction,
        /// goes to base.ExecuteAction.
        /// </summary>
        public override ErrCode ExecuteAction(string strAction)
        {
            ErrCode eRetVal = ErrCode.NoSupportAction;
            
            switch (strAction)
            {
                case "SetType":
                    eRetVal = SetData("P2", Calleno.OpenCNC.SerialServoEnum.ETuningSelect.Spindle.ToString());
                    break;
                case "ExcuteDataSetting":
                    eRetVal = ExcuteDataSetting();
                    break;
                case "PutPosGain":
                    eRetVal = AdvTuningSetData("P4", "POSITION_GAIN");
                    break;
                case "PutSpdGain":
                    eRetVal = AdvTuningSetData("P5", "SPEED_GAIN");
                    break;
                case "PutSpdTimeCons":
                    eRetVal = AdvTuningSetData("P6", "SPEED_INTEGRAL_TIME");
                    break;
                case "PutSpdFilterTime":
                    eRetVal = AdvTuningSetData("P7", "SPEED_FILTER_TIME");
                    break;
                case "PutTrqFilterTime":
                    eRetVal = AdvTuningSetData("P8", "TORQUE_FILTER_TIME");
                    break;
                // Acceleration reads P10 and jerk reads P9, so the key, not the action's position
                // in the list, selects the value.
                case "PutAcceleration":
                    eRetVal = AdvTuningSetData("P10", "ACCELERATION");
                    break;
                case "PutJerk":
                    eRetVal = AdvTuningSetData("P9", "JERK");
                    break;
                case "PutSpeed":
                    eRetVal = AdvTuningSetData("P11", "JOGSPEED");
                    break;
                default:
                    eRetVal = base.ExecuteAction(strAction);//執行基礎的Action
                    break;

            }
            return eRetVal;
        }

        public override ErrCode StartTun()
        {
            ErrCode eRetVal = ErrCode.Success;
            
            // Nothing is sent to the drive unless ConfirmStartTuning returns Success.
            eRetVal = ConfirmStartTuning();
            if (ErrCode.Success != eRetVal)
            {
                return eRetVal;
            }

            FillResultBeforeTuning();

            int nSelIndex = (int)GetParameterData(1);
            Machine.SerialServo.AxisInfo tMyAxis = m_TuningServoInfo.GetAxisInfo(nSelIndex);
            
            // Watch mode stays at 1 until AutoTuningDone or AbortAutoTuning sets it back to 0.
            m_TuningServoInfo.TuningSetWatchMode(tMyAxis, 1); // open debug mode

            bool bReturn = m_TuningServoInfo.TuningStart(tMyAxis);
            if (!bReturn)
            {
                ShowMessageBox.Show("ERROR: Start Tuning Failure! \r\n"
                    + "Axis Name:" + tMyAxis.szName);
                eRetVal = ErrCode.SettingFail;
            }
            // Reset on both success and failure, so the next result comes only from CTimerEvent,
            // which stores one once the status leaves Working.
            m_TuningResult = Calleno.OpenCNC.SerialServoEnum.ETuningResult.None;
            return eRetVal;
        }

        /// <summary>
        /// Called repeatedly while the monitor timer runs; each call polls the selected axis once.
        /// </summary>
        public override void CTimerEvent(object sender, EventArgs e)
        {
            int nSelIndex = (int)GetParameterData(1);
            int nRetVal = 0;
            Machine.SerialServo.AxisInfo tMyAxis = m_TuningServoInfo.GetAxisInfo(nSelIndex);
            
            Calleno.OpenCNC.SerialServoEnum.ETuningStatus eRetVal = m_TuningServoInfo.TuningGetStatus(tMyAxis, ref nRetVal);

            // 仍在進行中
            if (eRetVal == Calleno.OpenCNC.SerialServoEnum.ETuningStatus.Working)
            {
                // Reports Tunning and returns, so the timer stays on for the next poll.
                m_StateCallFunc(AT_State.Tunning, (int)GetParameterData(1), "", "", null);
                return;
            }

            // 調整已結束
            m_TuningResult = (Calleno.OpenCNC.SerialServoEnum.ETuningResult)nRetVal;
            // Any status other than Working ends the run: nRetVal, filled by TuningGetStatus, has
            // already been stored as the ETuningResult that AutoTuningDone reads to choose its
            // message.
            AutoTuningDone();
        }

        /// <summary>
        /// Converts the selected axis ID to a spindle index for the kernel call; on failure the
        /// tuning-state parameters are cleared before the error is shown.
        /// </summary>
        public override ErrCode ExecuteSwitchOnMotor()
        {
            int nSelIndex = (int)GetParameterData(1);
            Machine.SerialServo.AxisInfo tMyAxis 
                = m_TuningServoInfo.GetAxisInfo(nSelIndex);
            int nSpindleIdx
                = Machine.SerialServo.GetSpindleIDByAxSpdID(tMyAxis.nAxisID);
            bool bReturn = 
                Calleno.KrnlAPI.SerialServo.API.SpdAdvTuningSiwtchOn(nSpindleIdx);
            if (!bReturn)
            {
                ClearTuningState();
                ShowMessageBox.Show("Error: Motor cannot be Switched On!");
                return ErrCode.SettingFail;
            }
            return ErrCode.Success;
        }

        /// <summary>
        /// Only EMotorStatus.Off counts as failure, and every other status returns Success. A
        /// failure here shows a message but does not clear the tuning state.
        /// </summary>
        public override ErrCode ExecuteJogMotor()
        {
            int nSelIndex = (int)GetParameterData(1);
            Machine.SerialServo.AxisInfo tMyAxis =
                m_TuningServoInfo.GetAxisInfo(nSelIndex);
            int nSpindleIdx
                = Machine.SerialServo.GetSpindleIDByAxSpdID(tMyAxis.nAxisID);
            Calleno.OpenCNC.SerialServoEnum.EMotorStatus eRetVal
                = Calleno.KrnlAPI.SerialServo.API.SpdAdvTuningTurnOn(nSpindleIdx);
            if (eRetVal == Calleno.OpenCNC.SerialServoEnum.EMotorStatus.Off)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::JogMotorErr"));
                return ErrCode.SettingFail;
            }
            return ErrCode.Success;
        }

        /// <summary>
        /// Same spindle-index lookup as switch-on; a failed turn-off clears the tuning-state
        /// parameters and returns SettingFail.
        /// </summary>
        public override ErrCode ExecuteStopMotor()
        {
            int nSelIndex = (int)GetParameterData(1);
            Machine.SerialServo.AxisInfo tMyAxis =
                m_TuningServoInfo.GetAxisInfo(nSelIndex);
            int nSpindleIdx
                = Machine.SerialServo.GetSpindleIDByAxSpdID(tMyAxis.nAxisID);
            bool bReturn =
                Calleno.KrnlAPI.SerialServo.API.SpdAdvTuningTurnOff(nSpindleIdx);
            if (!bReturn)
            {
                ClearTuningState();
                ShowMessageBox.Show("Error: Motor cannot be Turned Off!");
                return ErrCode.SettingFail;
            }
            return ErrCode.Success;
        }

        /// <summary>
        /// The timer is disabled first, so no further CTimerEvent call can come in while the run is
        /// being closed.
        /// </summary>
        public override void AutoTuningDone()
        {
            m_tmrMonitor.Enabled = false;

            int nSelIndex = (int)GetParameterData(1);
            Machine.SerialServo.AxisInfo tMyAxis =
                m_TuningServoInfo.GetAxisInfo(nSelIndex);

            // Clears the tuning-state parameters, reports Result, and then puts watch mode back to
            // 0.
            ClearTuningState();
            m_StateCallFunc(AT_State.Result, (int)GetParameterData(1), "", "", null);
            m_TuningServoInfo.TuningSetWatchMode(tMyAxis, 0);

            // 顯示自動調整結束訊息
            if (m_TuningResult == Calleno.OpenCNC.SerialServoEnum.ETuningResult.Success)
            {
                // Success shows the stop message and Error shows the break message; any other
                // result value, such as None, shows nothing.
                ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::StopAutoTunning"));
            }
            else if (m_TuningResult == Calleno.OpenCNC.SerialServoEnum.ETuningResult.Error)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::BreakTunning"));
            }
        }

        /// <summary>
        /// Stops the timer and the drive's tuning, shows the abort message, reports Result and
        /// restores watch mode 0. Unlike AutoTuningDone, it does not clear the tuning-state
        /// parameters or read m_TuningResult.
        /// </summary>
        public override void AbortAutoTuning()
        {
            m_tmrMonitor.Enabled = false;

            int nSelIndex = (int)GetParameterData(1);
            Machine.SerialServo.AxisInfo tMyAxis =
                m_TuningServoInfo.GetAxisInfo(nSelIndex);

            m_TuningServoInfo.TuningStop(tMyAxis);

            ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::AbortTuning"));

            m_StateCallFunc(AT_State.Result, (int)GetParameterData(1), "", "", null);
            m_TuningServoInfo.TuningSetWatchMode(tMyAxis, 0);

        }

        /// <summary>
        /// Delegates to SaveSerialParam, which saves every spindle listed in Machine.SerialServo,
        /// not only the selected axis.
        /// </summary>
        public override bool ParamSave()
        {
            int nSelIndex = (int)GetParameterData(1);
            Machine.SerialServo.AxisInfo tMyAxis =
                m_TuningServoInfo.GetAxisInfo(nSelIndex);

            return SaveSerialParam();
        }

        public override bool isSupportAdvanceTuning()
        {
            return true;
        }

        #endregion
        #region 私有函式

        /// <summary>
        /// Stores the value under key szData as m_nMachineType, but only when szItemName equals the
        /// Spindle name. A missing value, an empty name or any other name returns NoSupportAction
        /// and leaves m_nMachineType unchanged. The stored object must be a boxed int for the cast
        /// to succeed.
        /// </summary>
        protected override ErrCode SetData(string szData, string szItemName)
        {
            if (GetData(szData) == null || szItemName.Length == 0)
            {
                return ErrCode.NoSupportAction;
            }

            int nItemIndex = (int)GetData(szData);

            if (szItemName == Calleno.OpenCNC.SerialServoEnum.ETuningSelect.Spindle.ToString())
            {
                m_nMachineType = nItemIndex;
            }
            else
            {
                return ErrCode.NoSupportAction;
            }

            return ErrCode.Success;
        }

        /// <summary>
        /// Sends m_nTuningMode and m_nMachineType to the selected axis in one call; m_nMachineType
        /// comes from SetType, which comes before this action in step 1.
        /// </summary>
        protected override ErrCode ExcuteDataSetting()
        {
            int nSelIndex = (int)GetParameterData(1);
            Machine.SerialServo.AxisInfo tMyAxis =
                m_TuningServoInfo.GetAxisInfo(nSelIndex);

            bool bRetVal = m_TuningServoInfo.TuningSetData(
                tMyAxis, m_nTuningMode, m_nMachineType);

            if (!bRetVal)
            {
                return ErrCode.SettingFail;
            }
            return ErrCode.Success;
        }

        #region checkServoInit 
        /// <summary>
        /// checkServoInit 
        /// 檢查Servo是否關閉自動初始化
        /// </summary>
        private void CheckControlMode()
        {
            // A placeholder that ParamGetValue replaces through the ref argument; the (int) cast
            // below needs a boxed int there.
            object nRetData = new object();
            int nSelIndex = (int)GetParameterData(1);
            Machine.SerialServo.AxisInfo tMyAxis =
                m_TuningServoInfo.GetAxisInfo(nSelIndex);
            m_TuningServoInfo.ParamGetValue(tMyAxis.nAxisID, 2003, ref nRetData);
            // Writes only when the current value is not 0, so a parameter that is already zero
            // gets no write.
            if ((int)nRetData != 0)
            {  
               m_TuningServoInfo.ParamPutValue(tMyAxis.nAxisID, 2003, 0);
            }
        }
        #endregion 

        #region Clear Tune State
        /// <summary>
        /// 清除當前調整狀態參數(param_id: 2001、2002、2010)
        /// </summary>
        private void ClearTuningState()
        {
            int nSelIndex = (int)GetParameterData(1);
            Machine.SerialServo.AxisInfo tMyAxis =
                m_TuningServoInfo.GetAxisInfo(nSelIndex);

            // 取得驅動廠商類別
            DriverInfoAPI.GetDriverInfoByVendorID(Calleno.OpenCNC.SerialServoEnum.AxisType.MainSpd, tMyAxis.VendorID);

            // Runs after a finished run and when switch-on or stop fails, so these three
            // parameters are zeroed on each of those paths.
            m_TuningServoInfo.ParamPutValue(tMyAxis.nAxisID, 2001, 0);
            m_TuningServoInfo.ParamPutValue(tMyAxis.nAxisID, 2002, 0);
            m_TuningServoInfo.ParamPutValue(tMyAxis.nAxisID, 2010, 0);
        }
        #endregion

        #region Advanced Tuning Setting

        /// <summary>
        /// 設定進階調引參數(呼叫DoSetProperty)
        /// </summary>
        /// <param name="szData"> 對應ActionDic中所存放的Key </param>
        /// <param name="szItemName"></param>
        /// <returns></returns>
        private ErrCode AdvTuningSetData(string szData, string szItemName)
        {
            // A missing value or an empty item name returns NoSupportAction before anything is
            // sent.
            if (GetData(szData) == null || szItemName.Length == 0)
            {
                return ErrCode.NoSupportAction;
            }

            int nSetVal = (int)GetData(szData);
            int nSelIndex = (int)GetParameterData(1);
            Machine.SerialServo.AxisInfo tMyAxis =
                m_TuningServoInfo.GetAxisInfo(nSelIndex);
            // Written by item name through Machine.SerialServo rather than m_TuningServoInfo; a
            // false return shows the item name and returns SettingFail.
            bool bRetVal = Machine.SerialServo.AdvTuningSetData(
                tMyAxis.nAxisID, szItemName, nSetVal);

            if (!bRetVal)
            {
                ShowMessageBox.Show("Error: Advanced Tuning Setting \n" + "Item:" + szItemName);
                return ErrCode.SettingFail;
            }

            return ErrCode.Success;
        }
        #endregion

        /// <summary>
        /// Collects the axis ID of each entry in SpindleInfoList, in list order, and passes them
        /// all to a single save call; with no spindles an empty list is passed.
        /// </summary>
        private bool SaveSerialParam() // 存檔
        {
            List<int> nList = new List<int>();
            for (int nIndex = 0; nIndex < Machine.SerialServo.SpindleInfoList.Count;nIndex++ )
            {
                nList.Add(Machine.SerialServo.SpindleInfoList[nIndex].nAxisID);
            }
            // Only EParamSaveResult.Failure maps to false, and any other result counts as saved.
            if (m_TuningServoInfo.SaveSerialParam(nList, true)
                == Calleno.OpenCNC.SerialServoEnum.EParamSaveResult.Failure)
            {
                return false;
            }

            return true;
        }
            #endregion
        #endregion
    }
}
