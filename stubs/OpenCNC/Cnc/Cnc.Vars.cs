// Stand-in for the maker's controller API (Calleno.OpenCNC.Cnc): parameters, states, registry values, macro and
// system variables, axis variables. State numbers: 5 CNC mode (ECncMode; R13 reports it), 6 CNC status (ECncStatus), 13 metric (0)
// or inch, 16 current tool, 32 + 2 * (group - 1) the group's program line, 76 'G' while metric (follows 13); per axis (0-based) 101.. absolute, 141.. relative, 181.. machine,
// 221.. remaining, 261.. decimal places of the positions (NCStructure). Writes to 5, 6 and the absolute block raise their events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Calleno.OpenCNC
{
    public static partial class Cnc
    {
        /// <summary>Own numbering; MDI = 3 matches State[KState.EOperating_Mode] == 3 in the program.</summary>
        public enum ECncMode { MODE_EDIT = 0, EDIT_AUTO = 1, AUTO = 2, Auto = AUTO, MDI = 3, MODE_MDI = MDI, EDIT_MANUAL = 4, EXE_MANUAL = 5, EXE_TEACH = 6, Dnc = 7, AUTO_MACRO = 8 }
        /// <summary>Ordered as the program expects: above READY is busy; up to Break moves the editors back to row 1.</summary>
        public enum ECncStatus { NOT_READY = 0, READY = 1, EStatus_Transferable = READY, B_STOP = 2, Break = B_STOP, CYCLE_START = 3, Busy = CYCLE_START, FEED_HOLD = 4 }

        public static readonly CncParam Param = new CncParam();
        public static readonly CncState State = new CncState();
        public static readonly CncRegistry RegistryVar = new CncRegistry();
        public static readonly CncIntBank DebugVar = new CncIntBank("DebugVar", 0);
        /// <summary>Macro variables (group 0); an unset one reads as Vacant.</summary>
        public static readonly CncVars GlobalVar = new CncVars("Global", true);
        /// <summary>System variables by axis group.</summary>
        public static readonly CncVars SystemVar = new CncVars("SystemVar", false);
        public static readonly CncVars CoordStateVar = new CncVars("CoordStateVar", false);
        public static readonly CncAxisVar AxisVar = new CncAxisVar();

        public class CncParam : CncIntBank
        {
            internal CncParam() : base("Param", 0)
            {
                Changed += n => { Save(); Raise(OnParamChanged); };
                if (System.IO.File.Exists(DatFile)) Reload(); else Save();
            }

            /// <summary>The kernel's parameter file (System\Data\param.dat, a "No=Value" line each): written at each change,
            /// read at start and when the controller restarts after an install (Reload); a first start takes CncSettings.xml.</summary>
            static string DatFile { get { return System.IO.Path.Combine(LookupCncDirs("System"), "Data", "param.dat"); } }
            bool m_bLoading;
            void Save()
            {
                if (m_bLoading) return;
                try { lock (this) { System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(DatFile)); System.IO.File.WriteAllLines(DatFile, Numbers().Select(n => n + "=" + this[n])); } }
                catch (System.IO.IOException) { }
            }
            internal void Reload()
            {
                if (!System.IO.File.Exists(DatFile)) return;
                Dictionary<int, int> v = System.IO.File.ReadAllLines(DatFile).Select(l => l.Split('=')).Where(a => a.Length == 2)
                    .ToDictionary(a => CncStore.ParseInt(a[0]), a => CncStore.ParseInt(a[1]));
                m_bLoading = true;
                try { foreach (int n in Numbers().Union(v.Keys).ToArray()) { int x; this[n] = v.TryGetValue(n, out x) ? x : 0; } }
                finally { m_bLoading = false; }
                Save();
            }

            /// <summary>The parameters of the settings file that give bounds or a title, and each &lt;ParamRange From To Min Max/&gt;, by number.</summary>
            public TParamSpec[] GetSchema()
            {
                return CncStore.Items("Param").Where(e => e.Attribute("Min") != null || e.Attribute("Title") != null)
                    .Select(e => new TParamSpec { No = CncStore.Int(e, "No"), LBound = CncStore.Int(e, "Min"), UBound = CncStore.Int(e, "Max"), Title = (string)e.Attribute("Title") ?? "" })
                    .Concat(CncStore.Items("ParamRange").SelectMany(e => Enumerable.Range(CncStore.Int(e, "From"), CncStore.Int(e, "To") - CncStore.Int(e, "From") + 1)
                        .Select(n => new TParamSpec { No = n, LBound = CncStore.Int(e, "Min"), UBound = CncStore.Int(e, "Max"), Title = "" })))
                    .OrderBy(s => s.No).ToArray();
            }

            public bool isCoordExist(int nGroupID) { return nGroupID >= 1 && nGroupID <= OptionProtect.getModeGroupCoordNumber(); }
        }

        public class CncState : CncIntBank
        {
            internal const int StatusNo = 6, UnitNo = 76;
            /// <summary>The PLC's mode register, which reports the mode (state 5) as the PLC does.</summary>
            internal const int ModeRegister = 13;
            internal CncState() : base("State", 0)
            {
                this[UnitNo] = this[KState.EMetric] == 0 ? 'G' : 0;
                Changed += n =>
                {
                    if (n == KState.EOperating_Mode) { PLC.RRegister[ModeRegister] = this[n]; Raise(OnCncModeChanged); }
                    else if (n == StatusNo) Raise(OnCncStatusChanged);
                    else if (n == KState.EMetric) this[UnitNo] = this[n] == 0 ? 'G' : 0;
                    else if (n >= (int)NCStructure.eAbsolute && n < (int)NCStructure.eFeedbackREL) Raise(OnAbsCoordChanged);
                };
                RelativePosition = new CncView(this, (int)NCStructure.eFeedbackREL);
            }
            public ECncMode CncMode { get { return (ECncMode)this[KState.EOperating_Mode]; } }
            public ECncStatus CncStatus { get { return (ECncStatus)this[StatusNo]; } }
            /// <summary>Relative position by axis (0-based).</summary>
            public readonly CncView RelativePosition;

            public string MainProgram(int nGroup) { return Program(nGroup).szName; }
            public string SysMainProgram(int nGroup) { return Program(nGroup).szName; }
            /// <summary>Nothing executes here, so the executing program is the main program.</summary>
            public string CurrentExeProgram(int nGroup) { return Program(nGroup).szName; }
            public int CurrentExecuteBlockLineno(int nGroup) { return Program(nGroup).nLine; }
        }

        /// <summary>A run of numbered values seen from a base number.</summary>
        public class CncView
        {
            readonly CncIntBank m_Bank;
            readonly int m_nBase;
            internal CncView(CncIntBank bank, int nBase) { m_Bank = bank; m_nBase = nBase; }
            public int this[int nIndex] { get { return m_Bank[m_nBase + nIndex]; } set { m_Bank[m_nBase + nIndex] = value; } }
        }

        /// <summary>Registry values, kept in the user folder's Registry.dat: a line each, "No=Value" for a number, "No$=Text" for a string.
        /// A controller without that file starts from the settings.</summary>
        public class CncRegistry : CncIntBank
        {
            internal const int MainProgramNo = 4070, EditProgramNo = 4071;
            internal CncRegistry() : base("Registry", 0)
            {
                PutString(MainProgramNo, CncStore.Str("Program", "Main"));
                PutString(EditProgramNo, CncStore.Str("Program", "Edit"));
                CncFile file = new CncFile(System.IO.Path.Combine(LookupCncDirs("RegDir"), "Registry.dat"), Lines, Load);
                Changed += n => file.Changed();
            }
            IEnumerable<string> Lines() { return Numbers().Select(n => n + "=" + this[n]).Concat(StringNumbers().Select(n => n + "$=" + GetString(n))); }
            /// <summary>The file's values replace all others.</summary>
            void Load(string[] lines)
            {
                foreach (int n in Numbers()) this[n] = 0;
                foreach (int n in StringNumbers()) PutString(n, "");
                foreach (string[] a in lines.Select(l => l.Split(new[] { '=' }, 2)).Where(a => a.Length == 2))
                    if (a[0].EndsWith("$")) PutString(CncStore.ParseInt(a[0].TrimEnd('$')), a[1]);
                    else this[CncStore.ParseInt(a[0])] = CncStore.ParseInt(a[1]);
            }
            public int RegistryVersion { get { return CncStore.Int("Registry", "Version"); } }
            public string PollingString(int nNo) { return GetString(nNo); }
        }

        /// <summary>Variables by (group, number): numbers are kept as double, text as string; unset ones read Vacant or 0.0.</summary>
        public class CncVars
        {
            readonly Dictionary<long, object> m_Values = new Dictionary<long, object>();
            readonly bool m_bVacant;
            internal CncVars(string szSetting, bool bVacant)
            {
                m_bVacant = bVacant;
                foreach (XElement e in CncStore.Items(szSetting))
                {
                    string s = (string)e.Attribute("Value") ?? "";
                    double d;
                    this[CncStore.Int(e, "Group"), CncStore.Int(e, "No")] = double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d) ? (object)d : s;
                }
            }
            static long Key(int nGroup, int nNo) { return ((long)nGroup << 32) | (uint)nNo; }

            public object this[int nGroup, int nNo]
            {
                get { lock (m_Values) { object o; return m_Values.TryGetValue(Key(nGroup, nNo), out o) ? o : m_bVacant ? new Vacant() : (object)0.0; } }
                set
                {
                    lock (m_Values)
                        if (value == null || value is Vacant) m_Values.Remove(Key(nGroup, nNo));
                        else m_Values[Key(nGroup, nNo)] = value is string ? value : Convert.ToDouble(value);
                    Changed?.Invoke();
                }
            }
            /// <summary>Told after each value stored.</summary>
            internal Action Changed;
            public object this[int nNo] { get { return this[0, nNo]; } set { this[0, nNo] = value; } }
            public object Polling(int nGroup, int nNo) { return this[nGroup, nNo]; }
            public object Polling(int nNo) { return this[0, nNo]; }
            public object[] Dump(int nGroup, int nStart, int nCount)
            {
                object[] a = new object[nCount];
                for (int i = 0; i < nCount; i++) a[i] = this[nGroup, nStart + i];
                return a;
            }
            public string GetString(int nNo) { object o = this[0, nNo]; return o is Vacant ? "" : Convert.ToString(o, System.Globalization.CultureInfo.InvariantCulture); }
            public void PutString(int nNo, string szValue) { this[0, nNo] = szValue ?? ""; }
        }

        /// <summary>
        /// Axis variables from &lt;Axis Types=".." ID=".." NameKey=".." Hidden="0|1" Home=".." PitchSpace=".." PitchHome=".." V{n}=".."/&gt;:
        /// item 0 is the name key (resource AxisName::ID=..), item n reads attribute V{n}; a CNC axis ID n without V2/V10 has
        /// item 2 = its machine position (controller axis n-1) and item 10 = its decimal places (SerialServoEnum.EAxisVar).
        /// </summary>
        public class CncAxisVar
        {
            static XElement Axis(SerialServoEnum.AxisType type, int nID) { return Axes(type).FirstOrDefault(e => CncStore.Int(e, "ID") == nID); }
            static int Attr(SerialServoEnum.AxisType type, int nID, string szName) { XElement e = Axis(type, nID); return e == null ? 0 : CncStore.Int(e, szName); }

            public double this[SerialServoEnum.AxisType type, int nID, int nItem]
            {
                get
                {
                    XElement e = Axis(type, nID);
                    if (e != null && (nItem == 2 || nItem == 10) && e.Attribute("V" + nItem) == null && type != SerialServoEnum.AxisType.SPLCA && type != SerialServoEnum.AxisType.ROT)
                        return nItem == 10 ? State[(int)NCStructure.ePositionDP + nID - 1] : State[(int)NCStructure.eFeedbackMACH + nID - 1] / Math.Pow(10, State[(int)NCStructure.ePositionDP + nID - 1]);
                    return Attr(type, nID, nItem == 0 ? "NameKey" : "V" + nItem);
                }
            }
            public double this[SerialServoEnum.AxisType type, int nID, EAxisVarNo item] { get { return this[type, nID, (int)item]; } }
            public bool AxisIsHidden(int nID) { return Attr(SerialServoEnum.AxisType.AXIS_NULL, nID, "Hidden") != 0; }
            public int AxisNameKey(SerialServoEnum.AxisType type, int nID) { return Attr(type, nID, "NameKey"); }
            readonly Dictionary<int, int> m_Home = new Dictionary<int, int>();
            readonly CncFile m_HomeFile;
            /// <summary>The absolute homes set (1) or lost (0) on the drives are kept in System\Data\AbsHome.dat, an "ID=0|1" line each.</summary>
            internal CncAxisVar()
            {
                m_HomeFile = new CncFile(System.IO.Path.Combine(LookupCncDirs("System"), "Data", "AbsHome.dat"), () => { lock (m_Home) return m_Home.Select(h => h.Key + "=" + h.Value).ToArray(); },
                    lines => { lock (m_Home) { m_Home.Clear(); foreach (string[] a in lines.Select(l => l.Split('=')).Where(a => a.Length == 2)) m_Home[CncStore.ParseInt(a[0])] = CncStore.ParseInt(a[1]); } });
            }
            /// <summary>The axis' home as last set (1) or lost (0) on its drive; before that its Home attribute, without one 1 (set) when the panel starts homed.</summary>
            public int SearchOriginStatus(int nID)
            {
                lock (m_Home) { int n; if (m_Home.TryGetValue(nID, out n)) return n; }
                XElement e = Axis(SerialServoEnum.AxisType.AXIS_NULL, nID); return e == null ? 0 : e.Attribute("Home") != null ? CncStore.Int(e, "Home") : Panel.Homed ? 1 : 0;
            }
            internal void SetHome(int nID, bool bSet) { lock (m_Home) m_Home[nID] = bSet ? 1 : 0; m_HomeFile.Changed(); }
            public int PitchCompSpace(int nID) { return Attr(SerialServoEnum.AxisType.AXIS_NULL, nID, "PitchSpace"); }
            public int PitchCompHomeIndex(int nID) { return Attr(SerialServoEnum.AxisType.AXIS_NULL, nID, "PitchHome"); }
        }
    }
}
