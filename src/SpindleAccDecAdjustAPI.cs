/*
 * Measures spindle acceleration and deceleration on top of AdjustAPI. Start stores a spindle id
 * and speed command, sets up logging with the callback and registers CNC events under channel
 * numbers 0 to 4. HandleDumpFinish reads those channels back from m_RecordPool and builds two time
 * curves. It derives acceleration time, deceleration time and overshoot through the private
 * helpers, and reports success or failure with ConfirmAdjustState. Start must run first, since
 * every later step reads the spindle id and speed command it stores.
 */
using System;
using System.Collections.Generic;
using Calleno.MMICommon.AdjustEnum;

namespace Calleno.MMICommon
{
    class SpindleAccDecAdjustAPI : AdjustAPI
    {
        /// <summary>
        /// Spindle id that takes the first event branch in RegisterEvent and the first-sample
        /// shortcut in GetAccelerateFinishTime.
        /// </summary>
        private const int S1 = 1;
        /// <summary>
        /// Expects exactly two boxed ints, spindle id then speed command; any other count or a null
        /// callback returns false without registering events, and a boxed value of another type
        /// throws on the cast.
        /// </summary>
        public override bool Start(List<object> AdjustParamList, ConfirmResult callback)
        {
            if (AdjustParamList.Count == 2)
            {
                this.m_nSpindleId = (int)AdjustParamList[0];
                this.m_nSpeedCmd = (int)AdjustParamList[1];
            }
            else
            {
                return false;
            }
            // The fields are already set here, so a false return for a null callback still leaves
            // them changed.
            if (callback == null)
            {
                return false;
            }
            InitLogInstance(callback);
            // Registration reads m_nSpindleId, so it must follow the assignments above.
            this.RegisterEvent();

            return true;
        }

        public override void HandleDumpFinish()
        {
            List<OpenCNC.EventTriggerStruct.DataNode> stepPointList;
            List<OpenCNC.EventTriggerStruct.DataNode> servoCmdPointList;
            List<OpenCNC.EventTriggerStruct.DataNode> spindleSpeedPointList;
            ResultData resultData = new ResultData(new List<Channel>());

            stepPointList = this.m_RecordPool.GetPointList(3);
            servoCmdPointList = this.m_RecordPool.GetPointList(4);
            spindleSpeedPointList = this.m_RecordPool.GetPointList(0);
            // Channels 0, 3 and 4 must all have samples before any curve is built; indexing [0]
            // below depends on this.
            if (stepPointList.Count == 0 || servoCmdPointList.Count == 0 || spindleSpeedPointList.Count == 0)
            {
                ConfirmAdjustState(EAdjustState.AD_FAIL, resultData);
                return;
            }

            // Both curves share the earlier of the two first timestamps as time zero: with first
            // samples at 1000 in channel 4 and 1200 in channel 3 the origin is 1000, so a channel
            // 3 sample at 1500 is plotted at TimeTickToMSec(500).
            ulong nOriginTime = Math.Min(servoCmdPointList[0].nTimeStamp, stepPointList[0].nTimeStamp);
            Channel m_chFeedbackSpeed = new Channel(OpenCNC.ResMap.Lookup("MMI::Common::FeedBack"));
            for (int iCnt = 0; iCnt < stepPointList.Count; iCnt++)
            {
                ulong nTime = TimeTickToMSec(stepPointList[iCnt].nTimeStamp - nOriginTime);
                // Times and values are cast to int for System.Drawing.Point.
                m_chFeedbackSpeed.tPointList.Add(new System.Drawing.Point((int)nTime, (int)stepPointList[iCnt].nData));
            }
            Channel m_chServoCmd = new Channel(OpenCNC.ResMap.Lookup("MMI::Common::ServoCommand"));
            for (int iCnt = 0; iCnt < servoCmdPointList.Count; iCnt++)
            {
                ulong nTime = TimeTickToMSec(servoCmdPointList[iCnt].nTimeStamp - nOriginTime);
                m_chServoCmd.tPointList.Add(new System.Drawing.Point((int)nTime, (int)servoCmdPointList[iCnt].nData));
            }
            // The curves are added before the later checks, so those failures still pass them to
            // ConfirmAdjustState.
            resultData.tChannelList.Add(m_chFeedbackSpeed);
            resultData.tChannelList.Add(m_chServoCmd);

            List<OpenCNC.EventTriggerStruct.DataNode> minPointList = this.m_RecordPool.GetPointList(1);
            List<OpenCNC.EventTriggerStruct.DataNode> maxPointList = this.m_RecordPool.GetPointList(2);
            if (minPointList.Count == 0)
            {
                ConfirmAdjustState(EAdjustState.AD_FAIL, resultData);
                return;
            }
            if (maxPointList.Count == 0)
            {
                ConfirmAdjustState(EAdjustState.AD_FAIL, resultData);
                return;
            }
            if (this.GetAccelerateFinishTime() == 0)
            {
                ConfirmAdjustState(EAdjustState.AD_FAIL, resultData);
                return;
            }


            // Order is acceleration time, deceleration time, overshoot percentage.
            resultData.szParamList.Add(this.GetAccelerateTime().ToString());
            resultData.szParamList.Add(this.GetDecelerateTime().ToString());
            resultData.szParamList.Add(this.GetOverRate().ToString());

            // Records are cleared only on success; the failure paths leave them in place.
            this.ClearRecords();
            ConfirmAdjustState(EAdjustState.AD_SUCCESS, resultData);
        }

        private bool isSpindleSpeedArrived(long nSpeedArrivedRegister)
        {
            long m_SpeedArrivedMask;
            // One bit per spindle id: spindle 2 gives mask 4, so a register value of 6 counts as
            // arrived and 3 does not.
            m_SpeedArrivedMask = 1 << this.m_nSpindleId;
            if ((nSpeedArrivedRegister & m_SpeedArrivedMask) == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads channel 2: spindle S1 takes the first sample's timestamp without checking its
        /// data; other spindles take the first sample whose register has their bit set, or 0 when
        /// none does, which HandleDumpFinish treats as failure.
        /// </summary>
        private ulong GetAccelerateFinishTime()
        {
            List<OpenCNC.EventTriggerStruct.DataNode> ArriveSpeedStatePointList = this.m_RecordPool.GetPointList(2);
            ulong nArriveSpeedTime = 0;
            if (this.m_nSpindleId == S1)
            {
                // Index 0 is reached only after HandleDumpFinish has rejected an empty channel 2.
                return ArriveSpeedStatePointList[0].nTimeStamp;
            }
            else
            {
                for (int i = 0; i < ArriveSpeedStatePointList.Count; i++)
                {
                    long nArriveSpeedRegister = (long)ArriveSpeedStatePointList[i].nData;
                    if (this.isSpindleSpeedArrived(nArriveSpeedRegister))
                    {
                        nArriveSpeedTime = ArriveSpeedStatePointList[i].nTimeStamp;
                        break;
                    }
                }
            }
            return nArriveSpeedTime;
        }

        /// <summary>
        /// Time from the first channel 3 sample to speed arrival, in seconds. HandleDumpFinish
        /// fails the adjustment before this when no arrival was recorded.
        /// </summary>
        private float GetAccelerateTime()
        {
            List<OpenCNC.EventTriggerStruct.DataNode> MaxPointList = this.m_RecordPool.GetPointList(3);

            ulong nStartTime = MaxPointList[0].nTimeStamp;
            ulong nEndTime;
            nEndTime = this.GetAccelerateFinishTime();
            return this.TimeTickToSec(nEndTime - nStartTime);
        }

        /// <summary>
        /// Span from the first channel 1 sample to the last channel 3 sample, in seconds;
        /// HandleDumpFinish has checked both channels are non-empty.
        /// </summary>
        private float GetDecelerateTime()
        {
            List<OpenCNC.EventTriggerStruct.DataNode> minPointList = this.m_RecordPool.GetPointList(1);
            List<OpenCNC.EventTriggerStruct.DataNode> maxPointList = this.m_RecordPool.GetPointList(3);
            ulong nStartTime = minPointList[0].nTimeStamp;
            ulong nEndTime = maxPointList[maxPointList.Count - 1].nTimeStamp;
            return this.TimeTickToSec(nEndTime - nStartTime);
        }

        /// <summary>
        /// Peak of channel 3 relative to the speed command, in percent: peak 1050 with command 1000
        /// gives 5. The peak starts at 0, so all-negative data counts as 0; a command of 0 yields
        /// infinity or NaN from the double division.
        /// </summary>
        private double GetOverRate()
        {
            List<OpenCNC.EventTriggerStruct.DataNode> speedPointList = this.m_RecordPool.GetPointList(3);
            double maxSpeed = 0;
            for (int i = 0; i < speedPointList.Count; i++)
            {
                maxSpeed = Math.Max(maxSpeed, speedPointList[i].nData);
            }
            return (maxSpeed - this.m_nSpeedCmd) / this.m_nSpeedCmd * 100;
        }

        /// <summary>
        /// Registers five channels, numbered 0 to 4 in the last argument, the same numbers
        /// HandleDumpFinish reads with GetPointList.
        /// </summary>
        private void RegisterEvent()
        {
            // Spindle S1 uses event ids 13 and 14 for channels 1 and 2; other spindles use 19 and
            // 18, and their channel 2 registration passes SP2DRIVER_MIN_MAX_TIME with 0x25F.
            if (m_nSpindleId == S1)
            {
                OpenCNC.Cnc.CEvt EvtlInc_MaxTimeStamp = new OpenCNC.Cnc.CEvt();
                EvtlInc_MaxTimeStamp.nEvtID = 13;
                EvtlInc_MaxTimeStamp.nEvtArg = 64;
                EvtlInc_MaxTimeStamp.nStartID = 0;
                EvtlInc_MaxTimeStamp.nStartArg = 0;
                EvtlInc_MaxTimeStamp.nEndID = 0;
                EvtlInc_MaxTimeStamp.nEndArg = 0;
                RegisterEventandChannel(EvtlInc_MaxTimeStamp, EVENT_TYPE.DRIVER_MIN_MAX_TIME, 0, 1);

                OpenCNC.Cnc.CEvt EvtlInc_MinTimeStamp = new OpenCNC.Cnc.CEvt();
                EvtlInc_MinTimeStamp.nEvtID = 14;
                EvtlInc_MinTimeStamp.nEvtArg = 64;
                EvtlInc_MinTimeStamp.nStartID = 0;
                EvtlInc_MinTimeStamp.nStartArg = 0;
                EvtlInc_MinTimeStamp.nEndID = 0;
                EvtlInc_MinTimeStamp.nEndArg = 0;
                RegisterEventandChannel(EvtlInc_MinTimeStamp, EVENT_TYPE.DRIVER_MIN_MAX_TIME, 0, 2);
            }
            else
            {
                OpenCNC.Cnc.CEvt EvlSpeed_Sp2_MaxTimeStamp = new OpenCNC.Cnc.CEvt();
                EvlSpeed_Sp2_MaxTimeStamp.nEvtID = 19;
                EvlSpeed_Sp2_MaxTimeStamp.nEvtArg = 0x247;
                EvlSpeed_Sp2_MaxTimeStamp.nStartID = 0;
                EvlSpeed_Sp2_MaxTimeStamp.nStartArg = 0;
                EvlSpeed_Sp2_MaxTimeStamp.nEndID = 0;
                EvlSpeed_Sp2_MaxTimeStamp.nEndArg = 0;
                RegisterEventandChannel(EvlSpeed_Sp2_MaxTimeStamp, EVENT_TYPE.DRIVER_MIN_MAX_TIME, 0, 1);

                OpenCNC.Cnc.CEvt EvlSpeed_Sp2_MinTimeStamp = new OpenCNC.Cnc.CEvt();
                EvlSpeed_Sp2_MinTimeStamp.nEvtID = 18;
                EvlSpeed_Sp2_MinTimeStamp.nEvtArg = 0x25F;
                EvlSpeed_Sp2_MinTimeStamp.nStartID = 0;
                EvlSpeed_Sp2_MinTimeStamp.nStartArg = 0;
                EvlSpeed_Sp2_MinTimeStamp.nEndID = 0;
                EvlSpeed_Sp2_MinTimeStamp.nEndArg = 0;
                RegisterEventandChannel(EvlSpeed_Sp2_MinTimeStamp, EVENT_TYPE.SP2DRIVER_MIN_MAX_TIME, 0x25F, 2);
            }

            OpenCNC.Cnc.CEvt evlSpeedSetPoint = new OpenCNC.Cnc.CEvt();
            evlSpeedSetPoint.nEvtID = 4;
            evlSpeedSetPoint.nEvtArg = 0;
            evlSpeedSetPoint.nStartID = 44;
            // Start and end arguments are zero-based, one less than the spindle id: spindle 1
            // gives 0.
            evlSpeedSetPoint.nStartArg = (ushort)(m_nSpindleId - 1);
            evlSpeedSetPoint.nEndID = 45;
            evlSpeedSetPoint.nEndArg = (ushort)(m_nSpindleId - 1);
            // The same event object feeds channel 3 and channel 4 with different event types; here
            // the spindle id is passed unchanged.
            RegisterEventandChannel(evlSpeedSetPoint, EVENT_TYPE.SPEED_SETPOINT, (ushort)m_nSpindleId, 3);
            RegisterEventandChannel(evlSpeedSetPoint, EVENT_TYPE.ARRIVED_SPEED_STATE, (ushort)m_nSpindleId, 4);

            OpenCNC.Cnc.CEvt evl23_1_MaxTimeStamp_Flag = new OpenCNC.Cnc.CEvt();
            evl23_1_MaxTimeStamp_Flag.nEvtID = 45;
            evl23_1_MaxTimeStamp_Flag.nEvtArg = (ushort)(m_nSpindleId - 1);
            evl23_1_MaxTimeStamp_Flag.nStartID = 0;
            evl23_1_MaxTimeStamp_Flag.nStartArg = 0;
            evl23_1_MaxTimeStamp_Flag.nEndID = 0;
            evl23_1_MaxTimeStamp_Flag.nEndArg = 0;
            // Channel 0 uses event id 45 with the zero-based spindle index; HandleDumpFinish fails
            // if it records nothing.
            RegisterEventandChannel(evl23_1_MaxTimeStamp_Flag, EVENT_TYPE.DRIVER_MIN_MAX_TIME, 0, 0);

        }

        /// <summary>
        /// Set by Start; picks the event branch and arguments in RegisterEvent and the bit tested
        /// for speed arrival.
        /// </summary>
        private int m_nSpindleId;
        /// <summary>
        /// Set by Start; the reference value that GetOverRate measures the peak against.
        /// </summary>
        private int m_nSpeedCmd;
    }
}
