// Stand-in for the maker's controller API (Calleno.OpenCNC.Cnc): tool tables, work coordinates, precision records,
// DNC, drive stations and general parameters, kept in memory (the tool tables and work offsets also in a file, see
// ToolTable and WorkOffsets).
// Sizes come from <ToolTable Mill=".." Lathe=".." MultiMill=".."/>, <WorkPieces Count=".."/>, <Precision Records=".."/>;
// drive stations from <Station ID=".." Type=".." Version=".."> <Module ..><Unit Key=".."/></Module> </Station>.
using System;
using System.Linq;
using System.Xml.Linq;

namespace Calleno.OpenCNC
{
    public static partial class Cnc
    {
        const int AxisCount = 18;

        /// <summary>Which value of a tool changed (the low nibble of the operator-log record).</summary>
        public enum ToolCompenstation
        {
            LengthGeometry = 0, WR_LENGTH_GEO = LengthGeometry, TOOL_GEOMETRY_LENGTH = LengthGeometry,
            LengthWear = 1, WR_LENGTH_WEAR = LengthWear, TOOL_WEAR_LENGTH = LengthWear,
            RadiusGeometry = 2, WR_RADIUS_GEO = RadiusGeometry, TOOL_GEOMETRY_RADIUS = RadiusGeometry,
            RadiusWear = 3, WR_RADIUS_WEAR = RadiusWear, TOOL_WEAR_RADIUS = RadiusWear,
            ToolNose = 4, WR_TOOL_NOSE = ToolNose, X_1 = 5, Z_1 = 6
        }

        public class TMillTool
        {
            public double LengthGeometry, LengthWear, RadiusGeometry, RadiusWear;
            internal TMillTool Copy() { return (TMillTool)MemberwiseClone(); }
        }
        /// <summary>Lengths per axis (0-based).</summary>
        public class TLatheTool
        {
            public double[] LengthGeometry = new double[AxisCount], LengthWear = new double[AxisCount];
            public double RadiusGeometry, RadiusWear;
            public short ToolNose;
            internal TLatheTool Copy()
            {
                TLatheTool t = (TLatheTool)MemberwiseClone();
                t.LengthGeometry = (double[])LengthGeometry.Clone(); t.LengthWear = (double[])LengthWear.Clone();
                return t;
            }
        }
        public class TMillMultiTool : TLatheTool
        {
            internal new TMillMultiTool Copy() { return (TMillMultiTool)base.Copy(); }
        }

        /// <summary>Stores a tool and logs the change (eTOP_LOG_TOOL_COMP_ON_CHANGE: tool number in the high byte, group and value in the low).</summary>
        static void LogToolChange(int nToolNo, int nGroup, ToolCompenstation what)
        {
            OPLogPost((ushort)EOPLog.eTOP_LOG_TOOL_COMP_ON_CHANGE, (ushort)(((nToolNo & 0xFF) << 8) | ((nGroup & 0xF) << 4) | ((int)what & 0xF)));
        }

        /// <summary>Tools are numbered 1..Length.</summary>
        public class CncMillTable : CncTable<TMillTool>
        {
            internal CncMillTable(int n) : base(n, () => new TMillTool(), t => t?.Copy(), true) { }
            public void PutMillTool(TMillTool tool, int nToolNo, ToolCompenstation what) { this[nToolNo] = tool; LogToolChange(nToolNo, 0, what); }
        }
        public class CncLatheTable : CncTable<TLatheTool>
        {
            internal CncLatheTable(int n) : base(n, () => new TLatheTool(), t => t?.Copy(), true) { }
            public void PutLatheTool(TLatheTool tool, int nToolNo, int nAxisID, ToolCompenstation what) { this[nToolNo] = tool; LogToolChange(nToolNo, nAxisID, what); }
        }
        public class CncMultiMillTable : CncTable<TMillMultiTool>
        {
            internal CncMultiMillTable(int n) : base(n, () => new TMillMultiTool(), t => t?.Copy(), true) { }
            public void PutMillMultiTool(TMillMultiTool tool, int nToolNo, int nAxisID, ToolCompenstation what) { this[nToolNo] = tool; LogToolChange(nToolNo, nAxisID, what); }
        }

        /// <summary>
        /// The tables are kept in the user folder's ToolTable.dat: a line for each tool that holds a value, "Mill No LG LW RG RW" or
        /// "Lathe|MultiMill No RG RW Nose LG0..LG17 LW0..LW17" (lengths and radii, geometry and wear; numbers in invariant format).
        /// </summary>
        public static class ToolTable
        {
            public static readonly CncMillTable Mill = new CncMillTable(CncStore.Int("ToolTable", "Mill"));
            public static readonly CncLatheTable Lathe = new CncLatheTable(CncStore.Int("ToolTable", "Lathe"));
            public static readonly CncMultiMillTable MultiMill = new CncMultiMillTable(CncStore.Int("ToolTable", "MultiMill"));

            static ToolTable()
            {
                CncFile file = new CncFile(System.IO.Path.Combine(LookupCncDirs("RegDir"), "ToolTable.dat"), Lines, Load);
                Mill.Changed = Lathe.Changed = MultiMill.Changed = file.Changed;
            }

            static double[] Values(TMillTool t) { return new[] { t.LengthGeometry, t.LengthWear, t.RadiusGeometry, t.RadiusWear }; }
            static double[] Values(TLatheTool t) { return new[] { t.RadiusGeometry, t.RadiusWear, t.ToolNose }.Concat(t.LengthGeometry).Concat(t.LengthWear).ToArray(); }
            static System.Collections.Generic.IEnumerable<string> Lines<T>(string szName, CncTable<T> table, Func<T, double[]> values)
            {
                return Enumerable.Range(0, table.Length + 1).Select(n => new { n, v = values(table[n]) }).Where(t => t.v.Any(d => d != 0))
                    .Select(t => szName + " " + t.n + " " + string.Join(" ", t.v.Select(d => d.ToString("R", System.Globalization.CultureInfo.InvariantCulture))));
            }
            static System.Collections.Generic.IEnumerable<string> Lines()
            {
                return Lines("Mill", Mill, Values).Concat(Lines("Lathe", Lathe, Values)).Concat(Lines("MultiMill", MultiMill, Values));
            }

            /// <summary>The file's tools replace all others.</summary>
            static void Load(string[] lines)
            {
                Load(Mill, lines, "Mill", 4, v => new TMillTool { LengthGeometry = v[0], LengthWear = v[1], RadiusGeometry = v[2], RadiusWear = v[3] });
                Load(Lathe, lines, "Lathe", 3 + 2 * AxisCount, v => LatheTool(new TLatheTool(), v));
                Load(MultiMill, lines, "MultiMill", 3 + 2 * AxisCount, v => LatheTool(new TMillMultiTool(), v));
            }
            static T LatheTool<T>(T t, double[] v) where T : TLatheTool
            {
                t.RadiusGeometry = v[0]; t.RadiusWear = v[1]; t.ToolNose = (short)v[2];
                Array.Copy(v, 3, t.LengthGeometry, 0, AxisCount); Array.Copy(v, 3 + AxisCount, t.LengthWear, 0, AxisCount);
                return t;
            }
            static void Load<T>(CncTable<T> table, string[] lines, string szName, int nValues, Func<double[], T> make)
            {
                for (int n = 0; n <= table.Length; n++) table[n] = make(new double[nValues]);
                foreach (string[] a in lines.Select(l => l.Split(' ')).Where(a => a[0] == szName && a.Length == nValues + 2))
                {
                    int n = CncStore.ParseInt(a[1]);
                    double d;
                    double[] v = a.Skip(2).Select(x => double.TryParse(x, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d) ? d : 0).ToArray();
                    if (n >= 0 && n <= table.Length) table[n] = make(v);
                }
            }
        }

        public static readonly CncTable<TWorkpieceFrame> WorkpieceFrame = new CncTable<TWorkpieceFrame>(CncStore.Int("WorkPieces", "Count"),
            () => new TWorkpieceFrame(), f => new TWorkpieceFrame { Origin = (double[])f.Origin.Clone() });

        /// <summary>
        /// The work offsets are kept in the user folder's WorkOffset.dat: a line for each frame that holds a value, "Frame No X0..X17"
        /// (0 the external shift, 1.. G54..), and "MPGShift X0..X17" for the MPG shift (system variables 1900.. of group 1).
        /// </summary>
        static class WorkOffsets
        {
            internal static readonly CncFile File = new CncFile(System.IO.Path.Combine(LookupCncDirs("RegDir"), "WorkOffset.dat"), Lines, Load);
            static WorkOffsets() { SystemVar.Changed = File.Changed; WorkpieceFrame.Changed = () => { File.Changed(); FollowWorkOffset(); }; }

            /// <summary>The system variable of an axis group that holds its active work coordinate (1 G54 .. 6 G59: frame 1..6).</summary>
            internal const int ActiveFrameNo = 1827;
            /// <summary>Each CNC axis' absolute position is its machine position less the active work offset of its group (the lowest
            /// bit of AXES_GROUP_OF_AXIS, group 1 when none); no program runs here to shift it otherwise.</summary>
            internal static void FollowWorkOffset()
            {
                for (int i = 0; i < AxisCount; i++)
                {
                    int nMask = Param[(int)EParameter.AXES_GROUP_OF_AXIS_1 + i], nGroup = 1;
                    while (nMask > 1 && (nMask & 1) == 0) { nMask >>= 1; nGroup++; }
                    int nFrame = Convert.ToInt32(SystemVar[nGroup, ActiveFrameNo]);
                    double d = nFrame > 0 && nFrame < WorkpieceFrame.Length ? WorkpieceFrame[nFrame].Origin[i] : 0;
                    int nAbs = State[(int)NCStructure.eFeedbackMACH + i] - (int)Math.Round(d * Math.Pow(10, State[(int)NCStructure.ePositionDP + i]));
                    if (State[(int)NCStructure.eAbsolute + i] != nAbs) State[(int)NCStructure.eAbsolute + i] = nAbs;
                }
            }

            static string Line(string szHead, double[] v) { return szHead + " " + string.Join(" ", v.Select(d => d.ToString("R", System.Globalization.CultureInfo.InvariantCulture))); }
            static double[] MPGShift()
            {
                return SystemVar.Dump((int)SysVarStructure.eMPGShift, (int)SysVarStructure.eMPGShift_Start, (int)SysVarStructure.eMPGShift_Size)
                    .Select(o => o is double ? (double)o : 0).ToArray();
            }
            static System.Collections.Generic.IEnumerable<string> Lines()
            {
                return Enumerable.Range(0, WorkpieceFrame.Length).Where(n => WorkpieceFrame[n].Origin.Any(d => d != 0)).Select(n => Line("Frame " + n, WorkpieceFrame[n].Origin))
                    .Concat(new[] { Line("MPGShift", MPGShift()) });
            }
            /// <summary>The file's offsets replace all others.</summary>
            static void Load(string[] lines)
            {
                double d;
                for (int n = 0; n < WorkpieceFrame.Length; n++) WorkpieceFrame[n] = new TWorkpieceFrame();
                for (int i = 0; i < (int)SysVarStructure.eMPGShift_Size; i++) SystemVar[(int)SysVarStructure.eMPGShift, (int)SysVarStructure.eMPGShift_Start + i] = 0.0;
                foreach (string[] a in lines.Select(l => l.Split(' ')))
                {
                    double[] v = a.Skip(a[0] == "Frame" ? 2 : 1).Select(x => double.TryParse(x, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d) ? d : 0).ToArray();
                    int n = a[0] == "Frame" && a.Length > 1 ? CncStore.ParseInt(a[1]) : -1;
                    if (n >= 0 && n < WorkpieceFrame.Length) { TWorkpieceFrame f = new TWorkpieceFrame(); Array.Copy(v, f.Origin, Math.Min(v.Length, f.Origin.Length)); WorkpieceFrame[n] = f; }
                    else if (a[0] == "MPGShift")
                        for (int i = 0; i < v.Length && i < (int)SysVarStructure.eMPGShift_Size; i++) SystemVar[(int)SysVarStructure.eMPGShift, (int)SysVarStructure.eMPGShift_Start + i] = v[i];
                }
            }
        }

        /// <summary>Record 0 is the working set (parameters 401, 402, 404, 406, 408, 3808); the others are stored records.</summary>
        public class CncPrecision
        {
            internal static readonly int[] ParamNo = { 401, 402, 404, 406, 408, 3808 };
            readonly CncTable<TPrecisionRecord> m_Records = new CncTable<TPrecisionRecord>(CncStore.Int("Precision", "Records"), () => new TPrecisionRecord(), r => r);
            public TPrecisionRecord this[int nIndex]
            {
                get
                {
                    if (nIndex != 0) return m_Records[nIndex];
                    int[] p = ParamNo.Select(n => Param[n]).ToArray();
                    return new TPrecisionRecord { CuttingTA = p[0], BellShapeTA = p[1], PostTA = p[2], CornerFeedrate = p[3], ArcRefFeedrate = p[4], RadialCmpsEnable = p[5] };
                }
                set
                {
                    if (nIndex != 0) { m_Records[nIndex] = value; return; }
                    int[] p = { value.CuttingTA, value.BellShapeTA, value.PostTA, value.CornerFeedrate, value.ArcRefFeedrate, value.RadialCmpsEnable };
                    for (int i = 0; i < p.Length; i++) Param[ParamNo[i]] = p[i];
                }
            }
        }
        public static readonly CncPrecision PrecisionRecord = new CncPrecision();

        /// <summary>Sets the working precision parameters back to their values in the settings file.</summary>
        public static void RestorePrecisionParamDefault()
        {
            CncIntBank defaults = new CncIntBank("Param", 0);
            foreach (int n in CncPrecision.ParamNo) Param[n] = defaults[n];
        }

        /// <summary>The controller's DNC block buffer: blocks put are kept until a reset (no interpreter takes them); the free size shrinks as they come.</summary>
        public static class DNC
        {
            const int BufferCapacity = 65536;
            static readonly System.Text.StringBuilder m_Blocks = new System.Text.StringBuilder();
            public static void Reset() { lock (m_Blocks) m_Blocks.Length = 0; }
            public static int GetBufferSize() { lock (m_Blocks) return Math.Max(0, BufferCapacity - m_Blocks.Length); }
            public static void PutBlocks(string szBlocks) { lock (m_Blocks) m_Blocks.Append(szBlocks); ExecuteBlocks(szBlocks); }
        }

        /// <summary>
        /// Drive stations of the settings file with their modules and units (&lt;Module Type Slot Ver SN&gt;&lt;Unit Key/&gt;).
        /// Burning in boot mode takes the given unit files as the device would: it records each file on its unit
        /// (File, Ver) and the module's new version, then reports progress in two steps. The stations keep what was
        /// written over a restart: System\Data\Drives.dat holds each station as its settings element, a line each.
        /// </summary>
        public static class DriverDevice
        {
            static readonly System.Collections.Generic.Dictionary<int, int> m_Progress = new System.Collections.Generic.Dictionary<int, int>();
            static readonly CncFile m_File;
            static DriverDevice()
            {
                m_File = new CncFile(System.IO.Path.Combine(LookupCncDirs("System"), "Data", "Drives.dat"),
                    () => Stations.Select(e => { XElement c = new XElement(e); c.SetAttributeValue("Boot", null); return c.ToString(SaveOptions.DisableFormatting); }),
                    lines => { foreach (XElement e in lines.Select(XElement.Parse)) Station(CncStore.Int(e, "ID"))?.ReplaceWith(e); });
            }
            static XElement[] Stations { get { return CncStore.Items("Station").ToArray(); } }
            static XElement Station(int nID) { return Stations.FirstOrDefault(e => CncStore.Int(e, "ID") == nID); }
            static XElement Module(int nStationID, int nModuleNo) { XElement e = Station(nStationID); return e?.Elements("Module").ElementAtOrDefault(nModuleNo); }
            public static int SynDevNum { get { return Stations.Length; } }
            public static bool isReady { get { return CncStore.Int("Stations", "Ready") != 0; } }
            public static int GetID(int nIndex) { return nIndex >= 0 && nIndex < Stations.Length ? CncStore.Int(Stations[nIndex], "ID") : -1; }
            public static int GetType(int nStationID) { XElement e = Station(nStationID); return e == null ? 0 : CncStore.Int(e, "Type"); }
            public static TDevInfo GetInfo(int nStationID)
            {
                XElement e = Station(nStationID);
                return e == null ? new TDevInfo() : new TDevInfo { nVersion = CncStore.Int(e, "Version"), nModNum = e.Elements("Module").Count() };
            }
            /// <summary>An empty slot answers its own number as slot type.</summary>
            public static TDevModule GetModuleInfo(int nStationID, int nModuleNo)
            {
                XElement m = Module(nStationID, nModuleNo);
                return m == null ? new TDevModule { nSlotType = (ushort)nModuleNo, szSN = "" } : new TDevModule
                { nType = (ushort)CncStore.Int(m, "Type"), nSlotType = (ushort)CncStore.Int(m, "Slot"), nUnitNum = m.Elements("Unit").Count(), nVer = CncStore.Int(m, "Ver"), szSN = (string)m.Attribute("SN") ?? "" };
            }
            public static TModuleUnit GetUnitInfo(int nStationID, int nModuleNo, int nUnitNo)
            {
                XElement u = Module(nStationID, nModuleNo)?.Elements("Unit").ElementAtOrDefault(nUnitNo);
                return new TModuleUnit { lpszKey = (string)u?.Attribute("Key") ?? "" };
            }
            /// <summary>Only in boot mode, and only when every unit exists and its file is there.</summary>
            public static bool ModuleBurnin(int nStationID, System.Collections.Generic.List<TUnitBurnin> units)
            {
                lock (m_Progress)
                {
                    XElement st = Station(nStationID);
                    if (st == null || (string)st.Attribute("Boot") != "1") return false;
                    foreach (TUnitBurnin b in units)
                        if (Module(nStationID, b.nModuleNo)?.Elements("Unit").ElementAtOrDefault(b.nUnitNo) == null || !System.IO.File.Exists(CncStore.OsPath(b.lpszFullFilename ?? ""))) return false;
                    foreach (TUnitBurnin b in units)
                    {
                        XElement m = Module(nStationID, b.nModuleNo);
                        m.SetAttributeValue("Ver", b.nModuleVer);
                        m.Elements("Unit").ElementAt(b.nUnitNo).SetAttributeValue("File", System.IO.Path.GetFileName(CncStore.OsPath(b.lpszFullFilename)));
                        m.Elements("Unit").ElementAt(b.nUnitNo).SetAttributeValue("Ver", b.nUnitVer);
                    }
                    m_File.Changed();
                    m_Progress[nStationID] = 0;
                    return true;
                }
            }
            public static bool OpenBootMode(int nStationID, ref bool bFailed)
            {
                XElement st = Station(nStationID);
                bFailed = st == null;
                st?.SetAttributeValue("Boot", 1);
                return true;
            }
            public static bool CloseBootMode(int nStationID, ref bool bFailed)
            {
                XElement st = Station(nStationID);
                bFailed = st == null;
                st?.SetAttributeValue("Boot", null);
                return true;
            }
            public static int GetBurninProgress(int nStationID, ref bool bFailed, ref bool bDone)
            {
                lock (m_Progress)
                {
                    int n;
                    bFailed = !m_Progress.TryGetValue(nStationID, out n);
                    n = Math.Min(100, n + 50);
                    if (!bFailed) m_Progress[nStationID] = n;
                    bDone = bFailed || n == 100;
                    return n;
                }
            }
        }

        /// <summary>General parameter groups: sizes from &lt;GeneralParam Type=".." Params=".." Ctrl=".." Descrip=".." Min=".." Max=".."/&gt;, values kept per (group, axis, number).</summary>
        public static class GeneralParam
        {
            static readonly System.Collections.Generic.Dictionary<Tuple<int, int, int>, BridgeAPIStruct.TOcVariant> m_Values = new System.Collections.Generic.Dictionary<Tuple<int, int, int>, BridgeAPIStruct.TOcVariant>();
            static XElement Group(int nType) { return CncStore.Items("GeneralParam").FirstOrDefault(e => CncStore.Int(e, "Type") == nType); }
            public static TGeneralParamCapacity GetCapacity(int nType)
            {
                XElement e = Group(nType);
                return e == null ? new TGeneralParamCapacity() : new TGeneralParamCapacity
                { nNumOfParam = CncStore.Int(e, "Params"), nParamCtrlDimension = CncStore.Int(e, "Ctrl"), nParamDescripDimension = CncStore.Int(e, "Descrip") };
            }
            static TocKey[] Keys(int nType, string szPrefix, int nCount) { return Enumerable.Range(0, nCount).Select(i => new TocKey { szKey = szPrefix + nType + "::" + i }).ToArray(); }
            public static void GetDescriptionTitles(int nType, ref TocKey[] keys) { keys = Keys(nType, "GeneralParam::Descrip::", keys.Length); }
            public static void GetCtrlTitles(int nType, ref TocKey[] keys) { keys = Keys(nType, "GeneralParam::Ctrl::", keys.Length); }
            public static bool GetParamInfos(int nType, int nStart, int nCount, int nKeys, ref TParamInfo[] infos)
            {
                XElement e = Group(nType);
                Func<string, BridgeAPIStruct.TOcVariant> v = a => new BridgeAPIStruct.TOcVariant { nValType = EOcVariantType.OCVT_Int, nIntVal = e == null ? 0 : CncStore.Int(e, a) };
                for (int i = 0; i < nCount && i < infos.Length; i++)
                    infos[i] = new TParamInfo { pParamNameKeys = Keys(nType, "GeneralParam::Name::" + (nStart + i) + "::", Math.Max(nKeys, 1)), ParamValueSpec = new TParamValueSpec { Min = v("Min"), Max = v("Max") } };
                return e != null;
            }
            /// <summary>The resource text of the key, else szDefault.</summary>
            public static string GetStringByKey(TocKey key, string szDefault)
            {
                string s = key.szKey == null ? null : ResMap.Lookup(key.szKey);
                return string.IsNullOrEmpty(s) ? szDefault : s;
            }
            public static BridgeAPIStruct.TOcVariant GetValue(int nGroup, int nAxisID, int nNo)
            {
                lock (m_Values) { BridgeAPIStruct.TOcVariant v; m_Values.TryGetValue(Tuple.Create(nGroup, nAxisID, nNo), out v); return v; }
            }
            public static void PutValue(int nGroup, int nAxisID, int nNo, BridgeAPIStruct.TOcVariant value) { lock (m_Values) m_Values[Tuple.Create(nGroup, nAxisID, nNo)] = value; }
        }
    }
}
