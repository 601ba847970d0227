// Stand-in for the maker's controller API (Calleno.OpenCNC.Cnc): alarms (pending list and history), the operator
// log (kept in <User folder>/OPLog.0 as little-endian ushort pairs ID, Data: read at start, written after each post;
// date and time records come before a record when the date or hour changed since the last ones) and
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
        /// <summary>The last date and time records in the log (null before the first).</summary>
        static TOPLog m_LastDate, m_LastTime;
        static readonly CncFile m_OPLogFile = new CncFile(Path.Combine(LookupCncDirs("RegDir"), "OPLog.0"), WriteOPLog, ReadOPLog);

        public static bool OPLogPost(ushort nID, ushort nData) { return OPLogPost(new TOPLog(nID, nData)); }
        /// <summary>Adds the record; before any other record comes a date record when the date differs from the last one
        /// posted and a time record when the hour does (the formats of Log.PostDateTimeLog).</summary>
        public static bool OPLogPost(TOPLog log)
        {
            lock (m_OPLog)
            {
                if (!IsStamp(log.ID, EOPLog.eTOP_LOG_DATE) && !IsStamp(log.ID, EOPLog.eTOP_LOG_TIME))
                {
                    DateTime dt = DateTime.Now;
                    TOPLog date = new TOPLog((ushort)((ushort)EOPLog.eTOP_LOG_DATE + dt.Year % 100), (ushort)(dt.Month << 8 | dt.Day));
                    bool bNewDate = m_LastDate == null || m_LastDate.ID != date.ID || m_LastDate.Data != date.Data;
                    if (bNewDate) AddOPLog(date);
                    if (bNewDate || m_LastTime == null || m_LastTime.Data >> 8 != dt.Hour)
                        AddOPLog(new TOPLog((ushort)((ushort)EOPLog.eTOP_LOG_TIME + dt.Second), (ushort)(dt.Hour << 8 | dt.Minute)));
                }
                AddOPLog(new TOPLog(log.ID, log.Data));
            }
            m_OPLogFile.Changed();
            return true;
        }
        static bool IsStamp(ushort nID, EOPLog stamp) { return (nID & 0xFF00) == (ushort)stamp; }
        static void AddOPLog(TOPLog log)
        {
            m_OPLog.Add(log);
            if (IsStamp(log.ID, EOPLog.eTOP_LOG_DATE)) m_LastDate = log;
            else if (IsStamp(log.ID, EOPLog.eTOP_LOG_TIME)) m_LastTime = log;
        }

        /// <summary>Writes the whole log to OPLog.0 in the user folder (it is also written a moment after each post).</summary>
        public static bool OPLogFlush() { return m_OPLogFile.Save(); }
        static void WriteOPLog(string szFile)
        {
            using (BinaryWriter w = new BinaryWriter(File.Create(szFile)))
                lock (m_OPLog) foreach (TOPLog l in m_OPLog) { w.Write(l.ID); w.Write(l.Data); }
        }
        /// <summary>The file's records replace the log (at start and after an install).</summary>
        static void ReadOPLog(string szFile)
        {
            byte[] a = File.ReadAllBytes(szFile);
            lock (m_OPLog)
            {
                m_OPLog.Clear();
                m_LastDate = m_LastTime = null;
                for (int i = 0; i + 4 <= a.Length; i += 4) AddOPLog(new TOPLog(BitConverter.ToUInt16(a, i), BitConverter.ToUInt16(a, i + 2)));
            }
        }

        /// <summary>Reads the log newest first (a day's date record after its records), a page at a time; ReadNext answers null at the end.</summary>
        public class OPLogReader
        {
            TOPLog[] m_Logs;
            int m_nRead;
            public OPLogReader() { Restart(); }
            public void Restart() { lock (m_OPLog) m_Logs = m_OPLog.AsEnumerable().Reverse().ToArray(); m_nRead = 0; }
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
