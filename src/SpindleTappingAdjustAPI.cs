/*
 * Records the tapping track error of one axis group and reports it as a time curve. Start takes
 * exactly one boxed int, the axis group, plus a non-null callback, and then registers two trigger
 * events: one records a track-error channel between the tapping start and end triggers, and the
 * other fires on the tapping end trigger. When the dump finishes, HandleDumpFinish returns points
 * timed in milliseconds from the first sample, together with a threshold from a system variable,
 * or reports failure if either recorded list is empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    class SpindleTappingAdjustAPI : AdjustAPI
    {
        int m_nAxisGroup;

        public override bool Start(List<object> AdjustParamList, AdjustAPI.ConfirmResult callback)
        {
            // Any count other than one, or a null callback, returns false before any event is
            // registered; the cast throws if the item is not a boxed int.
            if (AdjustParamList.Count == 1)
                m_nAxisGroup = (int)AdjustParamList[0];
            else
                return false;

            if (callback == null)
                return false;

            InitLogInstance(callback);
            RegisterEvent();

            return true;
        }

        public override void HandleDumpFinish()
        {
            AdjustEnum.ResultData ResultData = new AdjustEnum.ResultData(new List<AdjustEnum.Channel>());
            List<EventTriggerStruct.DataNode> TimeList = m_RecordPool.GetPointList(1);
            List<EventTriggerStruct.DataNode> DataList = m_RecordPool.GetPointList(0);

            if (TimeList.Count != 0 && DataList.Count != 0)
            {
                ulong nStartTime = TimeList[0].nTimeStamp;

                AdjustEnum.Channel tChannel = new AdjustEnum.Channel(ResMap.Lookup("MMI::Common::TappingTrackErr"));

                for (int i = 0; i < TimeList.Count; ++i)
                {
                    // Times are relative to the first sample, so the first point is always at 0
                    // ms; each point's value comes from the time list's data.
                    ulong nTempTime = TimeTickToMSec(TimeList[i].nTimeStamp - nStartTime);
                    tChannel.tPointList.Add(new Point((int)nTempTime, (int)TimeList[i].nData));
                }

                // The threshold is read for this axis group and formatted with no decimals, e.g.
                // 12.6 becomes "13".
                string szTapingErrTh = string.Format("{0:F0}", Cnc.SystemVar[m_nAxisGroup, 1802]);
                ResultData.szParamList.Add(szTapingErrTh);
                ResultData.tChannelList.Add(tChannel);

                ClearRecords();
                ConfirmAdjustState(AdjustEnum.EAdjustState.AD_SUCCESS, ResultData);
            }
            else
            {
                ConfirmAdjustState(AdjustEnum.EAdjustState.AD_FAIL, ResultData);
            }
        }

        private void RegisterEvent()
        {
            #region Event
            Cnc.CEvt[] pEvtArray = new Cnc.CEvt[2];
            pEvtArray[0] = new Cnc.CEvt();// For Tapping start
            pEvtArray[0].nEvtID = 4;
            pEvtArray[0].nEvtArg = 0;
            pEvtArray[0].nStartID = 46;
            // Event arguments take the zero-based group index, so group 1 passes 0.
            pEvtArray[0].nStartArg = (ushort)(m_nAxisGroup - 1);
            pEvtArray[0].nEndID = 47;
            pEvtArray[0].nEndArg = (ushort)(m_nAxisGroup - 1);

            // The recorded variable is offset by the group number, e.g. group 2 gives 28818.
            int TrackErrSysVar = 28816 + m_nAxisGroup;
            RegisterEventandChannel(pEvtArray[0], 15, (ushort)TrackErrSysVar, 1);

            pEvtArray[1] = new Cnc.CEvt();// For Tapping stop
            pEvtArray[1].nEvtID = 47;
            pEvtArray[1].nEvtArg = (ushort)(m_nAxisGroup - 1);
            pEvtArray[1].nStartID = 0;
            pEvtArray[1].nStartArg = 0;
            pEvtArray[1].nEndID = 0;
            pEvtArray[1].nEndArg = 0;
            RegisterEventandChannel(pEvtArray[1], 6, 0, 0);
            #endregion
        }
    }
}
