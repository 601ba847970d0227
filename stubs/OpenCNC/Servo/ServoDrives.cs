// Stand-in for the controller's servo-drive side: the drives named under <Servo> in CncSettings.xml, kept in memory.
// What a drive saved to its memory is kept in System\Data\ServoParam.dat (read at start), a line each: "<family> <id> No=Value ..."
// (family: Serial, SPLCA, ROT).
// The drive list, names and vendors are the controller's <Axis Types=".." ID=".."/> entries (Cnc.GetSvoDevIDArray, Cnc.AxisVar); <Servo> holds what
// the drives themselves keep, by axis type and ID: <Servo ready="1"> <Drive type="ST_SPINDLE" id="1" abs="1" tuning="1" limit="1" tunemin="20" tunemax="1000" backlash="0" reset="1" save="1" notch="Axis" notchid="1" hex="0" resonance="820" peak="18">
//   <P no="1" size="2" count="1" common="0" hex="0" signed="0" write="1" min="0" max="100" def="0" bits="0-3,4-7"/> (drive parameters)
//   <S no="16" common="1" signed="0" value="0"/> (state variables)  <Monitor bReady="1" CurPos="0"/> (ROT/SPLCA monitor record)
// </Drive> <SPLCAParam no="1" min="0" max="10" def="0"/> <RotParam .../> <RotPosParam .../> <Convert from="1" to="2" old="10" new="12"/> </Servo>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AxisType = Calleno.OpenCNC.SerialServoEnum.AxisType;
using EParamStatus = Calleno.OpenCNC.SerialServoEnum.EParamStatus;

namespace Calleno.OpenCNC
{
    internal static class ServoSettings
    {
        /// <summary>The named child of the settings file's root, or an empty element.</summary>
        internal static XElement Load(string szName)
        {
            foreach (string dir in new[] { Path.GetDirectoryName(typeof(ServoSettings).Assembly.Location), AppDomain.CurrentDomain.BaseDirectory })
            {
                string f = Path.Combine(dir ?? "", "CncSettings.xml");
                if (File.Exists(f)) return XDocument.Load(f).Root.Element(szName) ?? new XElement(szName);
            }
            return new XElement(szName);
        }
        internal static long L(XElement e, string a, long d = 0) { var x = e.Attribute(a); return x == null ? d : x.Value.StartsWith("0x") ? Convert.ToInt64(x.Value.Substring(2), 16) : long.Parse(x.Value); }
        internal static int I(XElement e, string a, int d = 0) { return (int)L(e, a, d); }
        internal static bool B(XElement e, string a) { return I(e, a) != 0; }
        internal static T E<T>(XElement e, string a, T d) { var x = e.Attribute(a); return x == null ? d : (T)Enum.Parse(typeof(T), x.Value); }
        /// <summary>Sets the fields of a struct from the element's attributes.</summary>
        internal static object Fill(object o, XElement e)
        {
            if (e != null)
                foreach (var a in e.Attributes())
                {
                    var f = o.GetType().GetField(a.Name.LocalName);
                    if (f != null) f.SetValue(o, f.FieldType.IsEnum ? Enum.Parse(f.FieldType, a.Value) : Convert.ChangeType(a.Value, f.FieldType));
                }
            return o;
        }
    }

    internal enum DriveFamily { Serial, Normal, SPLCA, ROT }

    internal class ParamDef
    {
        public int No, Size, Count, Common, Hex, Signed, Write;
        public long Min, Max, Def;
        public List<int[]> Bits = new List<int[]>();
        public ParamDef(XElement e)
        {
            No = ServoSettings.I(e, "no"); Size = ServoSettings.I(e, "size", 2); Count = ServoSettings.I(e, "count", 1);
            Common = ServoSettings.I(e, "common"); Hex = ServoSettings.I(e, "hex"); Signed = ServoSettings.I(e, "signed");
            Write = ServoSettings.I(e, "write", 1); Min = ServoSettings.L(e, "min"); Max = ServoSettings.L(e, "max", int.MaxValue);
            Def = ServoSettings.L(e, "def", ServoSettings.L(e, "value"));
            foreach (string b in ((string)e.Attribute("bits") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                Bits.Add(b.Split('-').Select(int.Parse).ToArray());
        }
        public TParamSpec ToSpec() { return new TParamSpec { No = No, LBound = (int)Min, UBound = (int)Max }; }
    }

    /// <summary>One drive: its parameter table and values, state variables and monitor record.</summary>
    internal class Drive
    {
        public DriveFamily Family; public AxisType Type; public int ID;
        public bool Abs, Tuning, Limit, Reset, NeedSave; public AxisType? NotchFor; public int HexFormat;
        public List<ParamDef> Params, StateVars;
        public Dictionary<int, object> Values = new Dictionary<int, object>(), Saved;
        public Dictionary<int, int> Status = new Dictionary<int, int>(), StateValues = new Dictionary<int, int>(), Adv = new Dictionary<int, int>();
        public object Monitor;
        public SerialServoEnum.EParamSaveStatus SaveStatus = SerialServoEnum.EParamSaveStatus.Done;
        public SerialServoEnum.EParamResetStatus ResetStatus = SerialServoEnum.EParamResetStatus.EPrm_DONE;
        public int TuningMode, MachineType;
        /// <summary>Auto tuning: travel limits recorded (position at SetTuning*Limit, NaN unset), the travel the drive needs (tunemin/tunemax, mm), the run.</summary>
        public double[] Limits = { double.NaN, double.NaN };
        public long TuneMin, TuneMax; public bool TuneRunning; public int TuneEnd, TuneResult;
        /// <summary>Mechanical backlash of the axis the drive moves (um; EventRecorder).</summary>
        public long Backlash;
        /// <summary>The number the notch-filter API knows the drive by (notchid, else its ID; spindle drives: the spindle number).</summary>
        public int NotchID;
        public TNotchFilterData[] Filters = new TNotchFilterData[4];
        /// <summary>The mechanics' resonance (resonance, Hz; peak, dB) that notch identification finds; the running sweep and its result.</summary>
        public int Resonance, ResonancePeak; public System.Diagnostics.Stopwatch Identify; public int[][] Fft;

        public Drive(XElement e)
        {
            Type = ServoSettings.E(e, "type", AxisType.ST_SPINDLE); Family = ServoDrives.FamilyOf(Type);
            ID = ServoSettings.I(e, "id"); NotchID = ServoSettings.I(e, "notchid", ID);
            Abs = ServoSettings.B(e, "abs"); Tuning = ServoSettings.B(e, "tuning"); Limit = ServoSettings.B(e, "limit");
            Reset = ServoSettings.B(e, "reset"); NeedSave = ServoSettings.B(e, "save"); if (e.Attribute("notch") != null) NotchFor = ServoSettings.E(e, "notch", AxisType.AXIS_NULL);
            Resonance = ServoSettings.I(e, "resonance"); ResonancePeak = ServoSettings.I(e, "peak");
            HexFormat = ServoSettings.I(e, "hex"); TuneMin = ServoSettings.L(e, "tunemin"); TuneMax = ServoSettings.L(e, "tunemax"); Backlash = ServoSettings.L(e, "backlash");
            Params = e.Elements("P").Select(p => new ParamDef(p)).ToList();
            StateVars = e.Elements("S").Select(p => new ParamDef(p)).ToList();
            foreach (var p in Params) Values[p.No] = (int)p.Def;
            Saved = new Dictionary<int, object>(Values);
            foreach (var s in StateVars) StateValues[s.No] = (int)s.Def;
            Monitor = ServoSettings.Fill(Family == DriveFamily.ROT ? (object)new TRotMonitor() : new TSPLCAMonitor(), e.Element("Monitor"));
        }

        public ParamDef Param(int nNo) { return Params.FirstOrDefault(p => p.No == nNo); }

        /// <summary>Stores a value inside the parameter's range; status 1 = written, 3 = refused.</summary>
        public void Put(int nNo, object value)
        {
            var p = Param(nNo);
            if (p == null) return;
            long v;
            try { v = Convert.ToInt64(value); } catch { Status[nNo] = 3; return; }
            if (v < p.Min || v > p.Max) { Status[nNo] = 3; return; }
            Values[nNo] = (int)v; Status[nNo] = 1;
            if (NeedSave) SaveStatus = SerialServoEnum.EParamSaveStatus.Unsaved;
        }
    }

    internal static class ServoDrives
    {
        private static List<Drive> m_Drives;
        private static XElement m_Root;
        private static CncFile m_File;
        private static readonly Dictionary<int, Drive> m_StateHandles = new Dictionary<int, Drive>();
        private static int m_nNextHandle = 1;

        internal static XElement Root { get { Init(); return m_Root; } }
        internal static List<Drive> All { get { Init(); return m_Drives; } }
        internal static bool Ready { get { return ServoSettings.B(Root, "ready"); } }

        private static void Init()
        {
            lock (m_StateHandles)
            {
                if (m_Drives != null) return;
                m_Root = ServoSettings.Load("Servo");
                m_Drives = m_Root.Elements("Drive").Select(e => new Drive(e)).ToList();
                m_File = new CncFile(Path.Combine(Cnc.LookupCncDirs("System"), "Data", "ServoParam.dat"),
                    () => m_Drives.Select(d => d.Family + " " + d.ID + string.Concat(d.Saved.Select(v => " " + v.Key + "=" + v.Value))), Read);
            }
        }

        /// <summary>Each drive named by a line starts from the values it saved.</summary>
        private static void Read(string[] lines)
        {
            foreach (string[] a in lines.Select(l => l.Split(' ')).Where(a => a.Length > 1))
            {
                var d = m_Drives.FirstOrDefault(x => x.Family.ToString() == a[0] && x.ID.ToString() == a[1]);
                if (d == null) continue;
                foreach (string[] v in a.Skip(2).Select(w => w.Split('=')).Where(v => v.Length == 2 && d.Values.ContainsKey(CncStore.ParseInt(v[0]))))
                    d.Values[CncStore.ParseInt(v[0])] = CncStore.ParseInt(v[1]);
                d.Saved = new Dictionary<int, object>(d.Values);
            }
        }

        /// <summary>The controller's start: the drives and the kernel's tables come up from their files.</summary>
        internal static void Start()
        {
            Init();
            Calleno.KrnlAPI.SerialPLCAxis.API.Param.Keep();
            Calleno.KrnlAPI.Rot.API.Param.Keep();
        }

        internal static DriveFamily FamilyOf(AxisType t)
        {
            switch (t)
            {
                case AxisType.SPLC_AXIS: return DriveFamily.SPLCA;
                case AxisType.ROT_TURRET: return DriveFamily.ROT;
                case AxisType.AXIS: return DriveFamily.Normal;
                default:
                    return DriveFamily.Serial;
            }
        }

        private static bool IsAll(AxisType t) { return t == AxisType.AXIS_NULL; }

        /// <summary>Drives of an axis type (AXIS_NULL: every drive).</summary>
        internal static List<Drive> Of(AxisType t) { return All.Where(d => IsAll(t) || d.Family == FamilyOf(t)).ToList(); }
        internal static Drive Find(DriveFamily f, int nID) { return All.FirstOrDefault(d => d.Family == f && d.ID == nID); }
        internal static Drive Find(AxisType t, int nID) { return Of(t).FirstOrDefault(d => d.ID == nID); }

        internal static EParamStatus Dump(Drive d, int nLength, ref List<SerialServoStruct.TSerialParamSpec> specs, ref int nHexFormat)
        {
            if (d == null) return EParamStatus.Fail;
            specs = new List<SerialServoStruct.TSerialParamSpec>();
            foreach (var p in d.Params.Take(nLength))
            {
                var s = new SerialServoStruct.TSerialParamSpec { nNo = p.No };
                s.ParamSchema = new SerialServoStruct.TSerialParamSchema
                {
                    nSize = p.Size, nCount = p.Count, nCommon = p.Common, nHex = p.Hex, nSigned = p.Signed, nPermission = p.Write,
                    nMin = Var(p.Min), nMax = Var(p.Max),
                    SubParam = p.Bits.Select(b => new SerialServoStruct.TSubParam { nStart = b[0], nEnd = b[1], nMin = Var(0), nMax = Var((1L << (b[1] - b[0] + 1)) - 1) }).ToArray()
                };
                specs.Add(s);
            }
            nHexFormat = d.HexFormat;
            return EParamStatus.Success;
        }

        private static BridgeAPIStruct.TOcVariant Var(long v) { return new BridgeAPIStruct.TOcVariant { nValType = EOcVariantType.OCVT_Int, nIntVal = (int)v }; }

        internal static EParamStatus Get(Drive d, int nNo, ref object value)
        {
            object v;
            if (d == null || !d.Values.TryGetValue(nNo, out v)) return EParamStatus.Fail;
            value = v;
            return EParamStatus.Success;
        }

        internal static int Capacity(Drive d) { return d == null ? 0 : d.Params.Count; }
        internal static int GetStatus(Drive d, int nNo) { int s; return d != null && d.Status.TryGetValue(nNo, out s) ? s : 0; }
        internal static void Reload(Drive d, int nNo) { if (d != null && d.Values.ContainsKey(nNo)) d.Status[nNo] = 1; }

        /// <summary>Sets every parameter back to its default value.</summary>
        internal static void Reset(Drive d)
        {
            if (d == null) return;
            if (!d.Reset) { d.ResetStatus = SerialServoEnum.EParamResetStatus.EPrm_ERROR; return; }
            foreach (var p in d.Params) d.Values[p.No] = (int)p.Def;
            d.ResetStatus = SerialServoEnum.EParamResetStatus.EPrm_DONE;
        }

        internal static SerialServoEnum.EParamResetStatus ResetStatus(Drive d) { return d == null ? SerialServoEnum.EParamResetStatus.EPrm_ERROR : d.ResetStatus; }

        /// <summary>Keeps the drive's values as saved; false when the drive has no parameter memory to save to.</summary>
        internal static bool MemorySave(Drive d)
        {
            if (d == null || !d.NeedSave) return false;
            d.Saved = new Dictionary<int, object>(d.Values);
            m_File.Changed();
            d.SaveStatus = SerialServoEnum.EParamSaveStatus.Done;
            return true;
        }

        internal static SerialServoEnum.EParamSaveStatus SaveResult(Drive d) { return d == null ? SerialServoEnum.EParamSaveStatus.Error : d.SaveStatus; }

        internal static bool TuningSupport(Drive d, ref bool isSupportLimit)
        {
            isSupportLimit = d != null && d.Limit;
            return d != null && d.Tuning;
        }

        internal static bool TuningGetDefault(Drive d, ref int nMode, ref int nMachine)
        {
            if (d == null || !d.Tuning) return false;
            nMode = d.TuningMode; nMachine = d.MachineType;
            return true;
        }

        internal static bool TuningSetData(Drive d, int nMode, int nMachine)
        {
            if (d == null || !d.Tuning) return false;
            d.TuningMode = nMode; d.MachineType = nMachine;
            return true;
        }

        /// <summary>Where the drive's motor stands (mm): a CNC axis ID n is the controller's axis n-1 (machine position), a PLC axis or turret its monitor record.</summary>
        internal static double Position(Drive d)
        {
            if (d.Family == DriveFamily.SPLCA) return ((TSPLCAMonitor)d.Monitor).CurPosition / 1000.0;
            if (d.Family == DriveFamily.ROT) return ((TRotMonitor)d.Monitor).CurPos / 1000.0;
            return Cnc.State[(int)NCStructure.eFeedbackMACH + d.ID - 1] / Math.Pow(10, Cnc.State[(int)NCStructure.ePositionDP + d.ID - 1]);
        }

        /// <summary>Records the motor's present position as travel limit n (0, 1).</summary>
        internal static bool TuningSetLimit(Drive d, int n)
        {
            if (d == null || !d.Tuning || !d.Limit) return false;
            d.Limits[n] = Position(d);
            return true;
        }

        /// <summary>The travel between the limits against what the drive needs to identify the load (MinRange/MaxRange report that need).</summary>
        internal static SerialServoEnum.ELimitCheck TuningLimitCheck(Drive d, ref double MinRange, ref double MaxRange)
        {
            if (d == null) return SerialServoEnum.ELimitCheck.MIN_LIMIT;
            MinRange = d.TuneMin; MaxRange = d.TuneMax;
            double travel = Math.Abs(d.Limits[1] - d.Limits[0]);
            if (double.IsNaN(travel) || travel < d.TuneMin) return SerialServoEnum.ELimitCheck.MIN_LIMIT;
            return d.TuneMax > 0 && travel > d.TuneMax ? SerialServoEnum.ELimitCheck.MAX_LIMIT : SerialServoEnum.ELimitCheck.Normal;
        }

        /// <summary>A drive that tunes within limits starts only with a long enough travel and its motor between the limits.</summary>
        internal static bool TuningStartCheck(Drive d)
        {
            if (d == null || !d.Tuning) return false;
            if (!d.Limit) return true;
            double a = 0, b = 0, p = Position(d);
            return TuningLimitCheck(d, ref a, ref b) == SerialServoEnum.ELimitCheck.Normal && p >= Math.Min(d.Limits[0], d.Limits[1]) - 1e-9 && p <= Math.Max(d.Limits[0], d.Limits[1]) + 1e-9;
        }

        /// <summary>Starts a run that moves through the travel: 0.5 s plus 20 ms per mm (at most 3 s).</summary>
        internal static bool TuningStart(Drive d)
        {
            if (d == null || d.TuneRunning || !TuningStartCheck(d)) return false;
            double travel = d.Limit ? Math.Abs(d.Limits[1] - d.Limits[0]) : 0;
            d.TuneRunning = true; d.TuneResult = (int)SerialServoEnum.ETuningResult.ETUNINGRESULT_NORESULT;
            d.TuneEnd = Environment.TickCount + (int)Math.Min(3000, 500 + 20 * travel);
            return true;
        }

        internal static bool TuningStop(Drive d)
        {
            if (d == null) return false;
            if (d.TuneRunning) { d.TuneRunning = false; d.TuneResult = (int)SerialServoEnum.ETuningResult.BreakByUser; }
            return true;
        }

        /// <summary>
        /// Busy while the run lasts; then the drive sets its gains for the machine type's bandwidth (belt 30 Hz, ball screw 60 Hz,
        /// rigid 120 Hz) by the cascade rules of GainCalculation: P100 speed gain (Hz), P101 integral time (0.01 ms), P102 position gain (1/s).
        /// </summary>
        internal static SerialServoEnum.ETuningStatus TuningStatus(Drive d, ref int nResult)
        {
            nResult = (int)SerialServoEnum.ETuningResult.ETUNINGRESULT_NORESULT;
            if (d == null) return SerialServoEnum.ETuningStatus.Idle;
            if (d.TuneRunning && Environment.TickCount - d.TuneEnd < 0) return SerialServoEnum.ETuningStatus.ETUNINGSTATUS_NORMAL;
            if (d.TuneRunning)
            {
                int pos = 0, spd = 0, spdInt = 0, spdFilter = 0, trqFilter = 0;
                Calleno.KrnlAPI.SerialServo.API.GainCalculation(30 << Math.Max(0, Math.Min(2, d.MachineType)), ref pos, ref spd, ref spdInt, ref spdFilter, ref trqFilter);
                d.Put(100, spd); d.Put(101, spdInt); d.Put(102, pos);
                d.TuneRunning = false; d.TuneResult = (int)SerialServoEnum.ETuningResult.Success;
            }
            nResult = d.TuneResult;
            return SerialServoEnum.ETuningStatus.Idle;
        }

        internal static int Register(AxisType t, int nID, out int nHandle)
        {
            var d = Find(t, nID);
            nHandle = 0;
            if (d == null) return -1;
            lock (m_StateHandles) { nHandle = m_nNextHandle++; m_StateHandles[nHandle] = d; }
            return 0;
        }

        internal static void UnRegister(int nHandle) { lock (m_StateHandles) m_StateHandles.Remove(nHandle); }

        internal static Drive ByHandle(int nHandle) { Drive d; lock (m_StateHandles) m_StateHandles.TryGetValue(nHandle, out d); return d; }

    }
    /// <summary>
    /// A parameter table held by the kernel (ROT card, serial PLC axes), indexed by parameter number. The kernel keeps it in the
    /// controller's Param folder (System\Data), a "No=Value" line for each parameter of the table: the serial PLC axes a file each
    /// (SerialPLC\Param\SerialPLCParam{n}.dat), the turret RotParam.dat, which holds its tool positions too ("Pos{No}=Value").
    /// Written at each change, read at start (Keep) and after an install.
    /// </summary>
    public class KrnlParamTable
    {
        private readonly string m_szName, m_szFile, m_szKey = "";
        private readonly Func<int[]> m_Axes;
        private readonly KrnlParamTable m_Host;
        private KrnlParamTable m_Guest;
        private readonly Dictionary<int, CncFile> m_Files = new Dictionary<int, CncFile>();
        private readonly Dictionary<long, int> m_Values = new Dictionary<long, int>();
        /// <summary>A table kept in files of its own: szFile names axis {0}'s, axes gives the axes (0: a table without axes).</summary>
        internal KrnlParamTable(string szName, string szFile, Func<int[]> axes) { m_szName = szName; m_szFile = szFile; m_Axes = axes; }
        /// <summary>A table kept in the host's file, its numbers after szKey.</summary>
        internal KrnlParamTable(string szName, KrnlParamTable host, string szKey) { m_szName = szName; m_Host = host; m_szKey = szKey; host.m_Guest = this; }

        private static long Key(int nAxis, int nNo) { return ((long)nAxis << 32) | (uint)nNo; }

        private int Read(long key, int nNo)
        {
            int v;
            lock (m_Values) if (m_Values.TryGetValue(key, out v)) return v;
            var e = ServoDrives.Root.Elements(m_szName).FirstOrDefault(x => ServoSettings.I(x, "no") == nNo);
            return e == null ? 0 : (int)ServoSettings.L(e, "def", ServoSettings.L(e, "value"));
        }

        /// <summary>The file of the axis, read when first asked for; null for an axis the kernel does not have.</summary>
        private CncFile File(int nAxis)
        {
            if (m_Host != null) return m_Host.File(nAxis);
            lock (m_Files)
            {
                CncFile f;
                if (!m_Files.TryGetValue(nAxis, out f) && m_Axes().Contains(nAxis))
                    m_Files[nAxis] = f = new CncFile(Path.Combine(Cnc.LookupCncDirs("System"), "Data", CncStore.OsPath(string.Format(m_szFile, nAxis))), () => Lines(nAxis), l => Load(nAxis, l));
                return f;
            }
        }
        internal void Keep() { foreach (int n in m_Axes()) File(n); }

        private IEnumerable<string> Lines(int nAxis)
        {
            var l = ServoDrives.Root.Elements(m_szName).Select(e => ServoSettings.I(e, "no")).Select(n => m_szKey + n + "=" + Read(Key(nAxis, n), n)).ToList();
            return m_Guest == null ? l : l.Concat(m_Guest.Lines(nAxis));
        }

        /// <summary>The file's values replace the axis' others.</summary>
        private void Load(int nAxis, string[] lines)
        {
            foreach (var t in new[] { this, m_Guest }.Where(t => t != null))
                lock (t.m_Values)
                {
                    foreach (long k in t.m_Values.Keys.Where(k => k >> 32 == nAxis).ToArray()) t.m_Values.Remove(k);
                    foreach (string[] a in lines.Select(x => x.Split('=')).Where(a => a.Length == 2 && a[0].Length > t.m_szKey.Length && a[0].StartsWith(t.m_szKey) && char.IsDigit(a[0], t.m_szKey.Length)))
                        t.m_Values[Key(nAxis, CncStore.ParseInt(a[0].Substring(t.m_szKey.Length)))] = CncStore.ParseInt(a[1]);
                }
        }

        private int Get(int nAxis, int nNo) { File(nAxis); return Read(Key(nAxis, nNo), nNo); }
        private void Set(int nAxis, int nNo, int value)
        {
            CncFile f = File(nAxis);
            lock (m_Values) m_Values[Key(nAxis, nNo)] = value;
            if (f != null) f.Changed();
        }

        public int this[int nNo] { get { return Get(0, nNo); } set { Set(0, nNo, value); } }
        public int this[int nAxis, int nNo] { get { return Get(nAxis, nNo); } set { Set(nAxis, nNo, value); } }
        public TParamSpec[] GetSchema() { return ServoDrives.Root.Elements(m_szName).Select(e => new ParamDef(e).ToSpec()).ToArray(); }
        /// <summary>The schema of one axis (1-based), or null for an axis that does not exist.</summary>
        public TParamSpec[] GetSchema(int nAxis) { return nAxis >= 1 && nAxis <= Cnc.GetSvoDevNum(AxisType.SPLCA) ? GetSchema() : null; }
    }
}
