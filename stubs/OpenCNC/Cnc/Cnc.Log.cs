// Stand-in for the maker's controller API (Calleno.OpenCNC.Cnc): alarms (pending list and history), the operator
// log (posted records kept in memory, flushed to <User folder>/OPLog.0 as little-endian ushort pairs ID, Data) and
// the event-trigger listeners. Pending alarms at start come from <Alarm Class=".." ID=".." Object=".." Hint=".."/>;
// setting A bit n raises PLC alarm n (as the ladder's alarm bits do), clearing it moves the alarm to the history.
// A listener's records come from the motion recorder (stubs/OpenCNC/Servo/Recorder.cs) while NC blocks run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Calleno.OpenCNC
{
    public static partial class Cnc
    {
        public static class Alarm
        {
            static readonly List<TAlarmInfo> m_Pending = CncStore.Items("Alarm").Select(e =>
            {
                EAlarmClassID c;
                Enum.TryParse((string)e.Attribute("Class"), out c);
                return new TAlarmInfo { ClassID = c, AlarmID = CncStore.Int(e, "ID"), ObjectID = CncStore.Int(e, "Object"), Time = DateTime.Now, HintText = (string)e.Attribute("Hint") ?? "" };
            }).ToList();
            static readonly List<TAlarmInfo> m_History = new List<TAlarmInfo>();

            public static int PendingCount { get { lock (m_Pending) return m_Pending.Count; } }
            public static TAlarmInfo[] GetPending() { lock (m_Pending) return m_Pending.ToArray(); }
            /// <summary>Oldest first.</summary>
            public static TAlarmInfo[] GetHistory() { lock (m_Pending) return m_History.ToArray(); }
            /// <summary>A bit n set raises PLC alarm n; cleared, the alarm goes to the history.</summary>
            internal static void ABitChanged(int nNo, byte nValue)
            {
                lock (m_Pending)
                {
                    int i = m_Pending.FindIndex(a => a.ClassID == EAlarmClassID.PLC && a.AlarmID == nNo);
                    if (nValue != 0 && i < 0) m_Pending.Add(new TAlarmInfo { ClassID = EAlarmClassID.PLC, AlarmID = nNo, Time = DateTime.Now, HintText = "" });
                    else if (nValue == 0 && i >= 0) { m_History.Add(m_Pending[i]); m_Pending.RemoveAt(i); }
                    else return;
                }
                Raise(OnAlarmChanged);
            }
            internal static void Clear()
            {
                lock (m_Pending)
                {
                    if (m_Pending.Count == 0) return;
                    m_History.AddRange(m_Pending);
                    m_Pending.Clear();
                }
                Raise(OnAlarmChanged);
            }
        }

        #region Operator log
        public class TOPLog
        {
            public enum EOPScreenType : ushort { OP_KEY_PRESS = 0x0601 }
            public ushort ID, Data;
            public TOPLog() { }
            public TOPLog(ushort nID, ushort nData) { ID = nID; Data = nData; }
        }

        static readonly List<TOPLog> m_OPLog = new List<TOPLog>();
        public static bool OPLogPost(ushort nID, ushort nData) { return OPLogPost(new TOPLog(nID, nData)); }
        public static bool OPLogPost(TOPLog log) { lock (m_OPLog) m_OPLog.Add(new TOPLog(log.ID, log.Data)); return true; }

        /// <summary>Writes the whole log to OPLog.0 in the user folder.</summary>
        public static bool OPLogFlush()
        {
            try
            {
                using (BinaryWriter w = new BinaryWriter(File.Create(Path.Combine(LookupCncDirs("RegDir"), "OPLog.0"))))
                    lock (m_OPLog) foreach (TOPLog l in m_OPLog) { w.Write(l.ID); w.Write(l.Data); }
                return true;
            }
            catch (IOException) { return false; }
            catch (UnauthorizedAccessException) { return false; }
        }

        /// <summary>Reads the log oldest first, a page at a time; ReadNext answers null at the end.</summary>
        public class OPLogReader
        {
            TOPLog[] m_Logs;
            int m_nRead;
            public OPLogReader() { Restart(); }
            public void Restart() { lock (m_OPLog) m_Logs = m_OPLog.ToArray(); m_nRead = 0; }
            public uint ReadCount { get { return (uint)m_nRead; } }
            public uint EstimateTotalCount { get { return (uint)m_Logs.Length; } }
            public TOPLog[] ReadNext(uint nCount)
            {
                if (m_nRead >= m_Logs.Length) return null;
                TOPLog[] a = m_Logs.Skip(m_nRead).Take((int)nCount).ToArray();
                m_nRead += a.Length;
                return a;
            }
        }
        #endregion

        #region Event trigger listeners
        public class CEvt
        {
            public enum MType : ushort { ON_NOTHING = 0, ON_MACRO_ENTER = 1, ON_MACRO_EXIT = 2, ON_MACRO_EXEC = 3 }
            public ushort nEvtID, nEvtArg, nStartID, nStartArg, nEndID, nEndArg;
        }
        public enum StateCatchID : ushort { ON_STT_PROGRAM = 1 }

        static readonly Dictionary<int, List<CEvt>> m_Listeners = new Dictionary<int, List<CEvt>>();
        static int m_nNextListener = 1;
        public static int Listener_Init(int nBufferSize) { lock (m_Listeners) { m_Listeners[m_nNextListener] = new List<CEvt>(); return m_nNextListener++; } }
        public static void Listener_Deinit(int nID) { lock (m_Listeners) m_Listeners.Remove(nID); EventRecorder.Remove(nID); }
        public static bool Listener_isAlive(int nID) { lock (m_Listeners) return m_Listeners.ContainsKey(nID); }
        public static void Listener_Register(int nID, CEvt evt, uint nCatchID, ushort nCatchArg)
        {
            lock (m_Listeners) { List<CEvt> l; if (m_Listeners.TryGetValue(nID, out l)) l.Add(evt); else return; }
            EventRecorder.Register(nID, evt, nCatchID, nCatchArg);
        }
        /// <summary>Hands over the records caught since the last call (stubs/OpenCNC/Servo/Recorder.cs). Returns their count.</summary>
        public static int Listener_DumpRecords(int nID, ref List<EventTriggerStruct.DataRecord> records) { return EventRecorder.Dump(nID, ref records); }
        #endregion
    }
}
