/*
 * Base for routines that capture event records from the CNC listener and report a result through a
 * callback. A subclass's Start calls InitLogInstance, which stores the callback, empties the
 * record pool and opens a listener. It then registers events per channel through
 * RegisterEventandChannel. DumpRecords moves captured records into the pool, and the subclass's
 * HandleDumpFinish reads them back by channel. Every listener call shares the handle in
 * m_nDeviceId, where -1 means no listener is open.
 */
using System.Collections.Generic;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    abstract class AdjustAPI
    {
        #region "Member Variables"

        /// <summary>
        /// Channel ids used as keys in the record pool: RegisterChannel files records under them
        /// and GetPointList reads them back.
        /// </summary>
        protected const uint CH_END = 0;
        protected const uint CH1 = 1;
        protected const uint CH2 = 2;
        protected const uint CH3 = 3;
        protected const uint CH4 = 4;

        protected const int NULL = 0;
        const int m_nMAX_BUFFER_SIZE = 2048;
        const int m_nTRIGGERPOINT = 900;

        protected RecordPool m_RecordPool = new RecordPool();
        /// <summary>
        /// Listener handle. Connect sets it only while it is negative, so repeated Connect or
        /// Disconnect calls have no effect.
        /// </summary>
        protected int m_nDeviceId = -1;
        #endregion

#region -- Delegate --

        public delegate void ConfirmResult(AdjustEnum.EAdjustState nStatem, AdjustEnum.ResultData tRet);
        public ConfirmResult ConfirmAdjustState;

        delegate void DumpFinish();
#endregion

#region "Internal Methods"

        public abstract bool Start(List<object> AdjustParamList, ConfirmResult callback);



        public virtual void Abort()
        {
            AdjustEnum.ResultData Data = new AdjustEnum.ResultData(new List<AdjustEnum.Channel>());
            Disconnect();
            if (ConfirmAdjustState != null)
            {
                ConfirmAdjustState(AdjustEnum.EAdjustState.AD_ABORT, Data);
            }
        }

        public void Connect()
        {
            if (0 <= m_nDeviceId)
            {
                return;
            }

            m_nDeviceId = Cnc.Listener_Init(m_nMAX_BUFFER_SIZE);
        }

        public void Disconnect()
        {
            if (0 > m_nDeviceId)
            {
                return;
            }
            Cnc.Listener_Deinit(m_nDeviceId);
            m_nDeviceId = -1;
        }

        public int DumpRecords()
        {
            int TmpVal = 0;
            List<EventTriggerStruct.DataRecord> tRecordList = new List<EventTriggerStruct.DataRecord>();
            TmpVal = Cnc.Listener_DumpRecords(m_nDeviceId, ref tRecordList);

            // Only a positive count replaces the pool's data. Zero or a negative return leaves the
            // pool unchanged and is passed back to the caller.
            if (TmpVal > 0)
            {
                m_RecordPool.SetData(tRecordList);
            }

            return TmpVal;
        }

        public void isAlive()
        {
            Cnc.Listener_isAlive(m_nDeviceId);
        }

        public abstract void HandleDumpFinish();
#endregion

#region "Protected Methods"
        protected void InitLogInstance(ConfirmResult callback)
        {
            ConfirmAdjustState = callback;
            m_RecordPool.Clear();
            Connect();
        }

        protected void ClearRecords()
        {
            m_RecordPool.Clear();
        }

        protected float TimeTickToSec(ulong nTickCount)
        {
            // Divides by one million in floating point, so 2,500,000 ticks gives 2.5 and the
            // fraction is kept.
            return nTickCount / 1000f / 1000f;
        }

        protected ulong TimeTickToMSec(ulong nTickCount)
        {
            // Integer division truncates: 2,500,999 ticks gives 2500.
            return nTickCount / 1000;
        }

        protected void RegisterEventandChannel(Cnc.CEvt evt, uint nCatchID, ushort nCatchArg, uint nChannelID)
        {
            // The event goes to the listener and the same ids go to the pool, so dumped records
            // can be sorted into nChannelID. Connect must have run first so that m_nDeviceId is
            // valid.
            Cnc.Listener_Register(m_nDeviceId, evt, nCatchID, nCatchArg);
            m_RecordPool.RegisterChannel(nChannelID, evt.nEvtID, evt.nEvtArg, nCatchID, nCatchArg);
        }
#endregion
    }
}
