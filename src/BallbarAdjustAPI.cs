/*
 * Captures paired positions of two axes and turns them into a list of points. Start takes exactly
 * two axis ids, saves the system unit mode, opens the listener and registers one channel per axis
 * plus an end channel. Both axis channels share one event whose start and end triggers are macro
 * exit and macro execute with argument 900. After the dump, HandleDumpFinish pairs the two axis
 * lists index by index and reports success or failure through the callback. Abort restores the
 * saved unit mode and writes 0 to PLC R register 900.
 */
using System.Collections.Generic;
using System.Drawing;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Define the BallBar API operate function
    /// </summary>
    class BallBarAdjustAPI : AdjustAPI
    {
        Machine.UnitMode.Mode m_orgSystemUnitMode;

        public override bool Start(List<object> AdjustParamList, ConfirmResult callback)
        {
            // Saved before the parameter check, so Abort restores the mode seen at the latest
            // Start call.
            m_orgSystemUnitMode = Machine.UnitMode.SystemUnitMode;
            
            if (AdjustParamList.Count != 2)
            {
                return false;
            }
            // Each entry must be a boxed int; any other type makes the cast throw
            // InvalidCastException.
            int nAxisID1 = (int)AdjustParamList[0];
            int nAxisID2 = (int)AdjustParamList[1];
            InitLogInstance(callback);
            RegisterEvent(nAxisID1, nAxisID2);
            return true;
        }

        public override void Abort()
        {
            base.Abort();
            Machine.UnitMode.SystemUnitMode = m_orgSystemUnitMode;
            Cnc.PLC.RRegister[900] = 0;
        }

        /// <summary>
        /// Callback 
        /// </summary>
        public override void HandleDumpFinish()
        {
            AdjustEnum.ResultData Data = new AdjustEnum.ResultData(new List<AdjustEnum.Channel>());
            List<EventTriggerStruct.DataNode> rawDataList1 = m_RecordPool.GetPointList(CH1);
            List<EventTriggerStruct.DataNode> rawDataList2 = m_RecordPool.GetPointList(CH2);
            List<EventTriggerStruct.DataNode> endDataList = m_RecordPool.GetPointList(CH_END);

            // Without a callback nothing is reported, and the records stay in the pool.
            if (ConfirmAdjustState == null)
            {
                return;
            }

            if (rawDataList1.Count == 0 || rawDataList2.Count == 0 || endDataList.Count == 0)
            {
                ConfirmAdjustState(AdjustEnum.EAdjustState.AD_FAIL, Data);
                return;
            }

            // Points are built by index, so both axis channels must hold the same number of
            // records.
            if (rawDataList1.Count != rawDataList2.Count)
            {
                ConfirmAdjustState(AdjustEnum.EAdjustState.AD_FAIL, Data);
                return;
            }

            AdjustEnum.Channel Channel = new AdjustEnum.Channel(ResMap.Lookup("MMI::Common::ADjust::BallBar"));
            Channel.tPointList = ConvertRawDataToPoint(rawDataList1, rawDataList2);
            Data.tChannelList.Add(Channel);

            // ConvertRawDataToPoint returns an empty list when either channel has fewer than two
            // records, so a single sample ends as AD_FAIL.
            if (Channel.tPointList.Count == 0)
            {
                ClearRecords();
                ConfirmAdjustState(AdjustEnum.EAdjustState.AD_FAIL, Data);
                return;
            }
            ClearRecords();

            ConfirmAdjustState(AdjustEnum.EAdjustState.AD_SUCCESS, Data);
        }

        #region "Private Methods"

        /// <summary>
        /// Convert raw data to point list
        /// </summary>
        private List<Point> ConvertRawDataToPoint(List<EventTriggerStruct.DataNode> rawDataList1, List<EventTriggerStruct.DataNode> rawDataList2)
        {
            List<Point> Points = new List<Point>();
            if (rawDataList1.Count < 2 || rawDataList2.Count < 2)
            {
                return Points;
            }

            for (int idx = 0; idx < rawDataList1.Count; ++idx)
            {
                // The first axis gives X and the second gives Y. For example, values 120 and -35
                // at the same index give Point(120, -35).
                Points.Add(new Point(System.Convert.ToInt32(rawDataList1[idx].nData), System.Convert.ToInt32(rawDataList2[idx].nData)));
            }

            return Points;
        }

        private void RegisterEvent(int nAxisID1, int nAxisID2)
        {
            // Program Start Event
            Cnc.CEvt CE = new Cnc.CEvt();
            CE.nEvtID = (ushort)Cnc.CEvt.MType.ON_MACRO_ENTER;
            CE.nEvtArg = 0;

            CE.nStartID = (ushort)Cnc.CEvt.MType.ON_MACRO_EXIT;
            CE.nStartArg = 900;

            CE.nEndID = (ushort)Cnc.CEvt.MType.ON_MACRO_EXEC;
            CE.nEndArg = 900;
            // Both axes use the same event and catch id 26. Only the catch argument, the axis id,
            // differs, and the channel keeps them apart in the pool.
            RegisterEventandChannel(CE, 26, (ushort)nAxisID1, CH1);
            RegisterEventandChannel(CE, 26, (ushort)nAxisID2, CH2);

            // Program End Event
            Cnc.CEvt CE2 = new Cnc.CEvt();
            CE2.nEvtID = (ushort)Cnc.CEvt.MType.ON_MACRO_EXEC;
            CE2.nEvtArg = 900;

            CE2.nStartID = (ushort)Cnc.CEvt.MType.ON_NOTHING;
            CE2.nStartArg = (ushort)0;

            CE2.nEndID = (ushort)Cnc.CEvt.MType.ON_NOTHING;
            CE2.nEndArg = (ushort)0;
            // The end channel has no start or end trigger and catches program state.
            // HandleDumpFinish fails when this channel is empty.
            RegisterEventandChannel(CE2, (ushort)Cnc.StateCatchID.ON_STT_PROGRAM, 0, CH_END);
        }
        #endregion
    }
}
