using System.Collections.Generic;
using System.Drawing;
using Calleno.OpenCNC;
using Calleno.MMICommon.AdjustEnum;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Records the speed of one spindle while the positioning program runs and reports the speed
    /// curve together with the positioning time in seconds.
    /// </summary>
    class SpindlePositioningAdjustAPI : AdjustAPI
    {
        private int m_nSpindleId;

        /// <summary>
        /// Expects exactly one parameter, the spindle id as a boxed int.
        /// </summary>
        public override bool Start(List<object> AdjustParamList, ConfirmResult callback)
        {
            if (AdjustParamList.Count != 1 || callback == null)
                return false;
            m_nSpindleId = (int)AdjustParamList[0];

            InitLogInstance(callback);
            RegisterEvent();
            return true;
        }

        public override void HandleDumpFinish()
        {
            ResultData resultData = new ResultData(new List<Channel>());
            List<EventTriggerStruct.DataNode> speedPointList = m_RecordPool.GetPointList(CH1);
            if (speedPointList.Count == 0)
            {
                ConfirmAdjustState(EAdjustState.AD_FAIL, resultData);
                return;
            }

            // Time zero is the first sample.
            ulong nStartTime = speedPointList[0].nTimeStamp;
            Channel chSpeed = new Channel(ResMap.Lookup("MMI::Common::FeedBack"));
            for (int i = 0; i < speedPointList.Count; i++)
            {
                ulong nTime = TimeTickToMSec(speedPointList[i].nTimeStamp - nStartTime);
                chSpeed.tPointList.Add(new Point((int)nTime, (int)speedPointList[i].nData));
            }
            resultData.tChannelList.Add(chSpeed);
            resultData.szParamList.Add(TimeTickToSec(speedPointList[speedPointList.Count - 1].nTimeStamp - nStartTime).ToString());

            ClearRecords();
            ConfirmAdjustState(EAdjustState.AD_SUCCESS, resultData);
        }

        private void RegisterEvent()
        {
            // Spindle speed from the start to the end of the spindle command (same events as the
            // acceleration test); spindle ids are 1-based, event arguments 0-based.
            Cnc.CEvt evlSpeed = new Cnc.CEvt();
            evlSpeed.nEvtID = 4;
            evlSpeed.nEvtArg = 0;
            evlSpeed.nStartID = 44;
            evlSpeed.nStartArg = (ushort)(m_nSpindleId - 1);
            evlSpeed.nEndID = 45;
            evlSpeed.nEndArg = (ushort)(m_nSpindleId - 1);
            RegisterEventandChannel(evlSpeed, EVENT_TYPE.SPEED_SETPOINT, (ushort)m_nSpindleId, CH1);
        }
    }
}
