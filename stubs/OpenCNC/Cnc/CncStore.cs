// Stand-in for the maker's controller API (Calleno.OpenCNC.Cnc): the in-memory stores behind it.
// The controller keeps its state here; reads answer what was last written. Initial values come from
// CncSettings.xml next to OpenCNC.dll (root <CncSettings>); a value nobody set reads 0 / "" / default.
// Numbered values in the settings: <Param No=".." Value=".." Min=".." Max=".." Title=".."/>, <State .../>,
// <Registry .../>, <R .../>, <Global .../>, <SystemVar Group=".." No=".." Value=".."/>, <DebugVar .../>.
// A store the controller keeps on disk (registry variables, tool tables, work offsets, operator log) has a CncFile: its own file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Calleno.OpenCNC
{
    internal static class CncStore
    {
        internal static readonly string OutDir = Path.GetDirectoryName(typeof(Cnc).Assembly.Location);
        internal static readonly string SettingsFile = Path.Combine(OutDir, "CncSettings.xml");
        internal static readonly XElement Settings = Load();

        static XElement Load()
        {
            return File.Exists(SettingsFile) ? XDocument.Load(SettingsFile).Root : new XElement("CncSettings");
        }

        /// <summary>The attribute of the first element of that name, or szDefault.</summary>
        internal static string Str(string szElement, string szAttr, string szDefault = "")
        {
            XElement e = Settings.Element(szElement);
            return (string)e?.Attribute(szAttr) ?? szDefault;
        }
        internal static int Int(string szElement, string szAttr, int nDefault = 0)
        {
            string s = Str(szElement, szAttr, null);
            return s == null ? nDefault : ParseInt(s);
        }
        internal static int ParseInt(string s)
        {
            s = (s ?? "").Trim();
            if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) return (int)Convert.ToUInt32(s.Substring(2), 16);
            int n; return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out n) ? n : 0;
        }
        internal static int Int(XElement e, string szAttr) { return ParseInt((string)e.Attribute(szAttr)); }
        internal static IEnumerable<XElement> Items(string szName) { return Settings.Elements(szName); }

        /// <summary>A path of the controller (backslashes) as this machine's path.</summary>
        internal static string OsPath(string s)
        {
            return Path.DirectorySeparatorChar == '\\' ? s : s.Replace('\\', '/');
        }
    }

    /// <summary>Numbered int values of the controller (parameters, states, registers...).</summary>
    public class CncIntBank
    {
        readonly Dictionary<int, int> m_Values = new Dictionary<int, int>();
        readonly int m_nLength;
        /// <summary>Told of a number whose value or string changed.</summary>
        internal event Action<int> Changed;

        internal CncIntBank(string szSetting, int nLength)
        {
            m_nLength = nLength;
            foreach (XElement e in CncStore.Items(szSetting))
                m_Values[CncStore.Int(e, "No")] = CncStore.Int(e, "Value");
        }

        public int this[int nNo]
        {
            get { lock (m_Values) { int n; return m_Values.TryGetValue(nNo, out n) ? n : 0; } }
            set
            {
                bool bChanged;
                lock (m_Values) { bChanged = this[nNo] != value; m_Values[nNo] = value; }
                if (bChanged) Changed?.Invoke(nNo);
            }
        }
        public int Polling(int nNo) { return this[nNo]; }
        internal int[] Numbers() { lock (m_Values) return m_Values.Keys.OrderBy(n => n).ToArray(); }
        public int Length { get { return m_nLength; } }
        public int[] Dump(int nStart, int nCount)
        {
            int[] a = new int[nCount];
            for (int i = 0; i < nCount; i++) a[i] = this[nStart + i];
            return a;
        }

        readonly Dictionary<int, string> m_Strings = new Dictionary<int, string>();
        /// <summary>The string last put at nNo (strings are kept beside the numbers), or "".</summary>
        public string GetString(int nNo) { lock (m_Values) { string s; return m_Strings.TryGetValue(nNo, out s) ? s : ""; } }
        public void PutString(int nNo, string szValue)
        {
            bool bChanged;
            lock (m_Values) { bChanged = GetString(nNo) != (szValue ?? ""); m_Strings[nNo] = szValue ?? ""; }
            if (bChanged) Changed?.Invoke(nNo);
        }
        internal int[] StringNumbers() { lock (m_Values) return m_Strings.Keys.OrderBy(n => n).ToArray(); }
    }

    /// <summary>Numbered PLC bits (0 or 255); a forced bit with hold keeps its value until released.</summary>
    public class CncBitBank
    {
        readonly Dictionary<int, byte> m_Bits = new Dictionary<int, byte>();
        readonly SortedSet<int> m_Hold = new SortedSet<int>();
        readonly int m_nLength;

        internal CncBitBank(string szKind, int nLength)
        {
            m_nLength = nLength;
            foreach (XElement e in CncStore.Items("Bit").Where(x => (string)x.Attribute("Kind") == szKind))
                m_Bits[CncStore.Int(e, "No")] = (byte)CncStore.Int(e, "Value");
        }

        public byte this[int nNo]
        {
            get { lock (m_Bits) { byte b; return m_Bits.TryGetValue(nNo, out b) ? b : (byte)0; } }
            set
            {
                byte o;
                lock (m_Bits) { if (m_Hold.Contains(nNo)) return; m_Bits.TryGetValue(nNo, out o); m_Bits[nNo] = value; }
                if (o != value && Changed != null) Changed(nNo, value);
            }
        }
        /// <summary>Told of a bit that changed (the A bits raise PLC alarms).</summary>
        internal Action<int, byte> Changed;
        public byte Polling(int nNo) { return this[nNo]; }
        public int Length { get { return m_nLength; } }
        public byte[] Dump(int nStart, int nCount)
        {
            byte[] a = new byte[nCount];
            for (int i = 0; i < nCount; i++) a[i] = this[nStart + i];
            return a;
        }
        public void Put(int nStart, int nCount, byte[] baValues)
        {
            for (int i = 0; i < nCount && i < baValues.Length; i++) this[nStart + i] = baValues[i];
        }
        public void Force(int nNo, byte nValue, bool bHold)
        {
            lock (m_Bits)
            {
                m_Bits[nNo] = nValue;
                if (bHold) m_Hold.Add(nNo); else m_Hold.Remove(nNo);
            }
        }
        public void ReleaseHold(int nNo) { lock (m_Bits) m_Hold.Remove(nNo); }
        internal void ReleaseAll() { lock (m_Bits) m_Hold.Clear(); }
        public int[] GetHoldArray(int nMax) { lock (m_Bits) return m_Hold.Take(nMax).ToArray(); }
    }

    /// <summary>
    /// A fixed-size table of records; reads hand out copies, so only assignment stores a change.
    /// A one-based table (tools 1..Length) also keeps entry 0.
    /// </summary>
    public class CncTable<T>
    {
        readonly T[] m_Items;
        readonly int m_nLength;
        readonly Func<T, T> m_Copy;
        internal CncTable(int nLength, Func<T> create, Func<T, T> copy, bool bOneBased = false)
        {
            m_nLength = Math.Max(nLength, 0);
            m_Items = new T[m_nLength + (bOneBased ? 1 : 0)];
            for (int i = 0; i < m_Items.Length; i++) m_Items[i] = create();
            m_Copy = copy;
        }
        public T this[int nIndex]
        {
            get { lock (m_Items) return m_Copy(m_Items[nIndex]); }
            set { lock (m_Items) m_Items[nIndex] = m_Copy(value); Changed?.Invoke(); }
        }
        /// <summary>Told after each record stored.</summary>
        internal Action Changed;
        public int Length { get { return m_nLength; } }
        public T[] Dump(int nStart, int nCount)
        {
            T[] a = new T[nCount];
            for (int i = 0; i < nCount; i++) a[i] = nStart + i < m_Items.Length ? this[nStart + i] : default(T);
            return a;
        }
    }

    /// <summary>
    /// A file the controller keeps a store in (its lines, or another format, made and read by the store): read when the store
    /// comes up (written then when missing) and again after an install (ReadAll); written a moment after a change, once
    /// for all the changes made until then, and when the process ends.
    /// </summary>
    internal sealed class CncFile
    {
        const int SaveDelayMs = 200;
        static readonly List<CncFile> m_All = new List<CncFile>();
        readonly string m_szPath;
        readonly Action<string> m_Write, m_Read;
        readonly System.Threading.Timer m_Timer;
        bool m_bPending, m_bLoading;

        static CncFile() { AppDomain.CurrentDomain.ProcessExit += (o, e) => SaveAll(); }

        internal CncFile(string szPath, Func<IEnumerable<string>> lines, Action<string[]> load)
            : this(szPath, f => File.WriteAllLines(f, lines().ToArray()), f => load(File.ReadAllLines(f))) { }

        /// <summary>A file of another format: write and read take the file's path.</summary>
        internal CncFile(string szPath, Action<string> write, Action<string> read)
        {
            m_szPath = szPath; m_Write = write; m_Read = read;
            m_Timer = new System.Threading.Timer(o => Save());
            lock (m_All) m_All.Add(this);
            Read();
        }

        internal void Changed()
        {
            lock (this) { if (m_bLoading || m_bPending) return; m_bPending = true; }
            m_Timer.Change(SaveDelayMs, System.Threading.Timeout.Infinite);
        }

        /// <summary>Writes the file now; false when it can't be written.</summary>
        internal bool Save()
        {
            lock (this)
            {
                m_bPending = false;
                try { Directory.CreateDirectory(Path.GetDirectoryName(m_szPath)); m_Write(m_szPath); return true; }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) { return false; }
            }
        }

        void Read()
        {
            lock (this)
            {
                if (!File.Exists(m_szPath)) { Save(); return; }
                m_bLoading = true;
                try { m_Read(m_szPath); }
                finally { m_bLoading = false; }
            }
        }

        static CncFile[] All() { lock (m_All) return m_All.ToArray(); }
        /// <summary>Writes the changes not yet written (before an install puts files back, so no later write undoes them).</summary>
        internal static void SaveAll() { foreach (CncFile f in All()) lock (f) if (f.m_bPending) f.Save(); }
        /// <summary>Each store takes its file again (after an install).</summary>
        internal static void ReadAll() { foreach (CncFile f in All()) f.Read(); }
    }
}
