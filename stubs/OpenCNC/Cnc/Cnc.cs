// Stand-in for the maker's controller API (Calleno.OpenCNC.Cnc): directories, events, programs, part counts,
// NC folder listings and the other controller calls. There is no interpreter or motion here: programs are
// assigned and blocks accepted, but nothing moves; every value read is the one last written or set in
// CncSettings.xml (&lt;Value Name=".." Value=".."/&gt; holds the named values such as overrides and part counts).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Calleno.OpenCNC
{
    public static partial class Cnc
    {
        #region Directories
        /// <summary>&lt;MMIDir Key=".." Folder=".."/&gt; answers that folder below the output folder; Value=".." answers the text.</summary>
        public static string LookupMMIDirs(string szKey)
        {
            XElement e = CncStore.Items("MMIDir").FirstOrDefault(x => (string)x.Attribute("Key") == szKey);
            if (e == null) return null;
            string szFolder = (string)e.Attribute("Folder");
            return szFolder != null ? Path.GetFullPath(Path.Combine(CncStore.OutDir, CncStore.OsPath(szFolder))) : (string)e.Attribute("Value");
        }

        /// <summary>A folder of this side's work tree (&lt;Dirs Work=".."/&gt; below the output folder), created when first asked.
        /// With the PC-client link up this side is the PC: its tree is &lt;TcpServer ClientWork=".."/&gt;, the controller's stays Work.</summary>
        public static string LookupDirs(string szKey)
        {
            return WorkDir(szKey, OcApiTCP.IsTCPMode() ? CncStore.Str("TcpServer", "ClientWork", "work/PCClient") : CncStore.Str("Dirs", "Work", "work"));
        }
        /// <summary>A folder of the controller's work tree.</summary>
        public static string LookupCncDirs(string szKey) { return WorkDir(szKey, CncStore.Str("Dirs", "Work", "work")); }
        static string WorkDir(string szKey, string szWork)
        {
            string szSub = CncStore.Str("Dirs", szKey, szKey);
            string szDir = Path.GetFullPath(Path.Combine(CncStore.OutDir, CncStore.OsPath(szWork), CncStore.OsPath(szSub)));
            Directory.CreateDirectory(szDir);
            return szDir;
        }

        /// <summary>The entries of a controller folder: folders first, then files; null if the folder does not exist.</summary>
        public static TMyFileInfo[] GetCncDirFilesInfo(string szPath)
        {
            DirectoryInfo di = new DirectoryInfo(CncStore.OsPath(szPath));
            if (!di.Exists) return null;
            return di.GetDirectories().Cast<FileSystemInfo>().Concat(di.GetFiles()).Select(fi =>
            {
                long t = fi.LastWriteTimeUtc.ToFileTimeUtc();
                long n = fi is FileInfo ? ((FileInfo)fi).Length : 0;
                return new TMyFileInfo
                {
                    dwFileAttributes = (uint)fi.Attributes & 0xFFFF,
                    ftLastWriteTime = new FILETIME { dwLowDateTime = (uint)t, dwHighDateTime = (uint)(t >> 32) },
                    nFileSizeHigh = (uint)(n >> 32), nFileSizeLow = (uint)n,
                    cFileName = fi.Name,
                    FileDescription = fi is FileInfo ? Description(fi.FullName) : ""
                };
            }).ToArray();
        }
        static string Description(string szFile)
        {
            try { return System.Diagnostics.FileVersionInfo.GetVersionInfo(szFile).FileDescription ?? ""; }
            catch (Exception) { return ""; }
        }
        #endregion

        #region Events
        public static event EventHandler OnAlarmChanged, OnParamChanged, OnCncShutdown, OnResetHappen, OnCncModeChanged,
            OnCncStatusChanged, OnAbsCoordChanged, SvoPowerOff, OnReloadPLC;
        public static event CheckedRegisterEventHandler OnCheckedRegisterValueChanged;
        public static event SriEventHandler OnSriEventHappen;
        internal static void RaiseSri(int nSubEventID) { OnSriEventHappen?.Invoke(nSubEventID); }
        static void Raise(EventHandler h) { h?.Invoke(null, EventArgs.Empty); }
        #endregion

        #region Named values
        static readonly Dictionary<string, int> m_Values = CncStore.Items("Value").ToDictionary(e => (string)e.Attribute("Name"), e => CncStore.Int(e, "Value"));
        static int Value(string szName) { lock (m_Values) { int n; return m_Values.TryGetValue(szName, out n) ? n : 0; } }
        static void SetValue(string szName, int n) { lock (m_Values) m_Values[szName] = n; }

        public static int GetPartCountNumber() { return Value("PartCount"); }
        public static void PutPartCountNumber(int n) { SetValue("PartCount", n); }
        public static int GetTotalPartCountNumber() { return Value("TotalPartCount"); }
        public static void PutTotalPartCountNumber(int n) { SetValue("TotalPartCount", n); }
        public static int GetRequiredPartCountNumber() { return Value("RequiredPartCount"); }
        public static void PutRequiredPartCountNumber(int n) { SetValue("RequiredPartCount", n); }
        public static int GetRapidTravelOverride() { return Value("RapidTravelOverride"); }
        public static long GetSpindleOverride(int nSpindleID) { return Value("SpindleOverride" + nSpindleID); }
        public static int GetAxisLoad(int nAxisID) { return Value("AxisLoad" + nAxisID); }
        public static int GetLoaderAxesNumber() { return Value("LoaderAxes"); }
        public static bool IsRecordModeEnabled() { return Value("RecordMode") != 0; }
        public static void RecordModeStart() { SetValue("RecordModeStarted", 1); }
        public static void ClearAccCycleTime() { PLC.RRegister[1011] = 0; }
        public static void ClearHint() { SetValue("Hint", 0); }

        public static int GetSpdPosingHomeOffset(int nSpindleID) { return Value("SpdHomeOffset" + nSpindleID); }
        public static void SetSpdPosingHomeOffset(int nSpindleID, int nOffset) { SetValue("SpdHomeOffset" + nSpindleID, nOffset); }
        /// <summary>Keeps the offset as the spindle's saved one.</summary>
        public static bool SaveSpdPosingHomeOffset(int nSpindleID) { SetValue("SpdHomeOffsetSaved" + nSpindleID, GetSpdPosingHomeOffset(nSpindleID)); return true; }
        public static int GetSpdEncFeedbackPos(int nSpindleID) { return Value("SpdEncFeedbackPos" + nSpindleID); }

        /// <summary>Takes the group's current spindle angle difference (thousandths of a degree) as its delta angle.</summary>
        public static void SetSyncSpdPosData(int nGroupID) { SetValue("SyncSpdDelta" + nGroupID, Value("SyncSpdDiff" + nGroupID)); }
        public static bool GetSyncSpdPosData(int nGroupID, ref double dDeltaAngle, ref double dDiffAngle)
        {
            dDeltaAngle = Value("SyncSpdDelta" + nGroupID) / 1000.0;
            dDiffAngle = Value("SyncSpdDiff" + nGroupID) / 1000.0;
            return true;
        }

        static TMakerConfigInfo m_MakerConfig = new TMakerConfigInfo
        {
            Model = CncStore.Str("MakerConfig", "Model"), MachSN = CncStore.Str("MakerConfig", "MachSN"), Date = CncStore.Str("MakerConfig", "Date"),
            DevSN = CncStore.Str("MakerConfig", "DevSN"), Phone = CncStore.Str("MakerConfig", "Phone")
        };
        public static bool GetMakerConfigInfo(ref TMakerConfigInfo info) { info = m_MakerConfig; return true; }
        public static bool PutMakerConfigInfo(TMakerConfigInfo info) { m_MakerConfig = info; return true; }
        #endregion

        #region Programs
        /// <summary>The program being edited, kept as the string of registry variable 4071 (an editor page's OCText reads it through FileSource "L4071").</summary>
        public static string EditProgramName
        {
            get { return RegistryVar.GetString(CncRegistry.EditProgramNo); }
            set { RegistryVar.PutString(CncRegistry.EditProgramNo, value); }
        }
        public static string NcSubDirEditName = CncStore.Str("Program", "EditSubDir");
        public static string NcSubDirProgName = CncStore.Str("Program", "MainSubDir");
        public static bool bWorkRecordAccess;

        /// <summary>A group's main program; group 1's name is kept as the string of registry variable 4070 (a page's FileSource "L4070");
        /// its line (where a restart begins) is state 30 + 2 * group (32 for group 1, 34 for group 2).</summary>
        class TProgram
        {
            public int nGroup;
            public int nLine { get { return State[30 + 2 * nGroup]; } set { State[30 + 2 * nGroup] = value; } }
            string m_szName = "";
            public string szName
            {
                get { return nGroup == 1 ? RegistryVar.GetString(CncRegistry.MainProgramNo) : m_szName; }
                set { if (nGroup == 1) RegistryVar.PutString(CncRegistry.MainProgramNo, value); else m_szName = value; }
            }
        }
        static readonly Dictionary<int, TProgram> m_Programs = new Dictionary<int, TProgram>();
        static TProgram Program(int nGroup)
        {
            lock (m_Programs)
            {
                TProgram p;
                if (!m_Programs.TryGetValue(nGroup, out p)) m_Programs[nGroup] = p = new TProgram { nGroup = nGroup };
                return p;
            }
        }

        /// <summary>Makes the file (or DNC name) the group's main program, starting at nStartLine.</summary>
        public static void AssignMainProgram(int nGroup, string szPath, int nMode, int nStartLine)
        {
            TProgram p = Program(nGroup);
            p.szName = Path.GetFileName(CncStore.OsPath(szPath ?? ""));
            p.nLine = nStartLine;
        }

        /// <summary>Sets the line a restart of the group begins at (nCode: the searched code, -1 for a line number).</summary>
        public static void PutBreakLineNo(int nGroup, int nCode, int nLine) { Program(nGroup).nLine = nLine; }

        static string m_szLastBlocks = "";
        /// <summary>Accepts NC blocks for immediate execution: they are kept; a unit code (G20/G70 inch, G21/G71 metric) sets state 13;
        /// only motion a listener records is followed (stubs/OpenCNC/Servo/Recorder.cs).</summary>
        public static void ExecuteBlocks(string szBlocks)
        {
            m_szLastBlocks = szBlocks;
            System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(szBlocks ?? "", @"G0*(2[01]|7[01])(?!\d)", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.RightToLeft);
            if (m.Success) State[13] = m.Groups[1].Value.EndsWith("0") ? 1 : 0;
            EventRecorder.Run(szBlocks);
        }

        public static class Robot
        {
            public static string MainProgramWithCYCExt
            {
                get { string s = Program(1).szName; return s.Length == 0 ? "" : Path.ChangeExtension(s, ".CYC"); }
            }
        }
        #endregion

        #region Control
        /// <summary>The controller's start (before the program's first call, after the installs): its registry values, tool tables,
        /// work offsets, absolute homes, drives and kernel tables come up from their files, each axis group starts in G54, it holds its ladder file and the firmware
        /// files (&lt;module type&gt;.bin in the Dirs Firmware folder, from the output folder's Firmware when missing) from then on,
        /// and the operator panel stands as the settings say.</summary>
        internal static void Start()
        {
            _ = RegistryVar; _ = ToolTable.Mill; _ = WorkOffsets.File; _ = PLC.LadderFile; ServoDrives.Start();
            for (int g = 1; g <= OptionProtect.getModeGroupCoordNumber(); g++) SystemVar[g, WorkOffsets.ActiveFrameNo] = 1;
            WorkOffsets.FollowWorkOffset();
            string szShipped = Path.Combine(CncStore.OutDir, "Firmware"), szFirmware = LookupCncDirs("Firmware");
            if (Directory.Exists(szShipped))
                foreach (string f in Directory.GetFiles(szShipped))
                    if (!File.Exists(Path.Combine(szFirmware, Path.GetFileName(f)))) File.Copy(f, Path.Combine(szFirmware, Path.GetFileName(f)));
            Panel.Start();
        }

        /// <summary>The operator panel, hardware this machine lacks: its position at start is &lt;Panel Mode=".." EStop="0|1" Homed="0|1"/&gt;;
        /// its jog is &lt;Panel MachPos{n}=".." SPLCAPos{n}=".."/&gt; (mm), read again whenever the settings file changes while the controller runs.</summary>
        internal static class Panel
        {
            /// <summary>The emergency stop is pressed: the controller stays not ready.</summary>
            internal static bool EStop { get { return CncStore.Int("Panel", "EStop") != 0; } }
            /// <summary>The CNC axes are homed.</summary>
            internal static bool Homed { get { return CncStore.Int("Panel", "Homed") != 0; } }
            /// <summary>The mode switch sets the mode (an ECncMode name; state 5, which R13 reports); homed axes set their home bits
            /// (axis ID n: S(15+n), so X, Y, Z are S16-S18).</summary>
            internal static void Start()
            {
                ECncMode mode;
                if (Enum.TryParse(CncStore.Str("Panel", "Mode", "AUTO"), out mode)) State[KState.EOperating_Mode] = (int)mode;
                if (Homed) foreach (XElement e in Axes(SerialServoEnum.AxisType.AXIS)) PLC.SBit[15 + CncStore.Int(e, "ID")] = SBitState.ON;
                m_tmrJog = new System.Threading.Timer(o => Jog(), null, 0, 500);
            }

            static System.Threading.Timer m_tmrJog;
            static DateTime m_tSettings;
            /// <summary>The jog: when the settings file has changed, each MachPos{n} of its &lt;Panel&gt; moves CNC axis ID n (the controller's
            /// axis n-1) to that machine position, its relative position by the same distance and its absolute one with it (WorkOffsets), as the operator jogs it there,
            /// and each SPLCAPos{n} serial PLC axis n to that position; a file being written is read at the next look.</summary>
            static void Jog()
            {
                DateTime t = File.GetLastWriteTimeUtc(CncStore.SettingsFile);
                if (t == m_tSettings) return;
                XElement panel;
                try { panel = XDocument.Load(CncStore.SettingsFile).Root.Element("Panel"); }
                catch (Exception) { return; }
                m_tSettings = t;
                foreach (XAttribute a in panel == null ? new XAttribute[0] : panel.Attributes().Where(x => x.Name.LocalName.StartsWith("MachPos") || x.Name.LocalName.StartsWith("SPLCAPos")).ToArray())
                {
                    bool bPLC = a.Name.LocalName.StartsWith("SPLCAPos");
                    int n = CncStore.ParseInt(a.Name.LocalName.Substring(bPLC ? 8 : 7));
                    double d;
                    Drive plc = bPLC ? ServoDrives.Find(DriveFamily.SPLCA, n) : null;
                    if (n <= 0 || (bPLC && plc == null) || !double.TryParse(a.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d)) continue;
                    if (bPLC) { TSPLCAMonitor m = (TSPLCAMonitor)plc.Monitor; m.CurPosition = (int)Math.Round(d * 1000); plc.Monitor = m; continue; }
                    int nMove = (int)Math.Round(d * Math.Pow(10, State[(int)NCStructure.ePositionDP + n - 1])) - State[(int)NCStructure.eFeedbackMACH + n - 1];
                    foreach (NCStructure p in new[] { NCStructure.eFeedbackMACH, NCStructure.eFeedbackREL }) State[(int)p + n - 1] += nMove;
                }
                WorkOffsets.FollowWorkOffset();
            }
        }

        /// <summary>Moves pending alarms to the history and leaves a not-ready controller ready (not while the emergency stop is pressed).</summary>
        public static void ResetCNC()
        {
            Alarm.Clear();
            if (State.CncStatus == ECncStatus.NOT_READY && !Panel.EStop) State[CncState.StatusNo] = (int)ECncStatus.READY;
            Raise(OnResetHappen);
        }

        public static void NcStartControlSystem()
        {
            if (State.CncStatus == ECncStatus.NOT_READY && !Panel.EStop) State[CncState.StatusNo] = (int)ECncStatus.READY;
        }

        /// <summary>Sets the machine position (in the axis' least input units) of axis ID nAxisID (the controller's axis n-1) where it
        /// stands: its absolute home is then set.</summary>
        public static void NcSetMachinePosition(int nAxisID, int nValue) { State[(int)NCStructure.eFeedbackMACH + nAxisID - 1] = nValue; AxisVar.SetHome(nAxisID, true); }

        /// <summary>A work coordinate can be written while the controller is not running a program.</summary>
        public static bool IsCoordSysWritable(int nCoordSysType, int nIndex)
        {
            return nIndex >= 0 && nIndex < WorkpieceFrame.Length && State.CncStatus <= ECncStatus.READY;
        }

        static readonly Dictionary<IntPtr, List<CncDeviceObject>> m_DeviceBuffers = new Dictionary<IntPtr, List<CncDeviceObject>>();
        /// <summary>Registers the values a window polls.</summary>
        public static void RegisterDeviceBuffer(IntPtr hWnd, IEnumerable<CncDeviceObject> devices) { lock (m_DeviceBuffers) m_DeviceBuffers[hWnd] = devices.ToList(); }
        public static void UnRegisterDeviceBuffer(IntPtr hWnd) { lock (m_DeviceBuffers) m_DeviceBuffers.Remove(hWnd); }

        /// <summary>A device's value as text, e.g. "R100", "@1000", "L4004" (strings) or "P17", "#1822".</summary>
        public static string GetDeviceValueString(string szDevice, string szType)
        {
            szDevice = (szDevice ?? "").Trim();
            if (szDevice.Length < 2) return "";
            int n = CncStore.ParseInt(szDevice.Substring(1));
            bool bString = szType == "String";
            switch (char.ToUpperInvariant(szDevice[0]))
            {
                case 'R': return bString ? PLC.RRegister.GetString(n) : PLC.RRegister[n].ToString();
                case 'L': return bString ? RegistryVar.GetString(n) : RegistryVar[n].ToString();
                case '@': return GlobalVar.GetString(n);
                case '#': return Convert.ToString(SystemVar[1, n]);
                case 'P': return Param[n].ToString();
            }
            return "";
        }
        #endregion

        #region Servo devices
        /// <summary>The configured axes (&lt;Axis Types=".." ID=".."/&gt;) of a type (names parsed, so aliases match); AXIS_NULL means every CNC axis (not serial PLC axes or turrets).</summary>
        static IEnumerable<XElement> Axes(SerialServoEnum.AxisType type)
        {
            SerialServoEnum.AxisType t;
            return CncStore.Items("Axis").Where(e => type == SerialServoEnum.AxisType.AXIS_NULL
                ? !((string)e.Attribute("Types") ?? "").Split(' ').All(n => Enum.TryParse(n, out t) && (t == SerialServoEnum.AxisType.SPLCA || t == SerialServoEnum.AxisType.ROT))
                : ((string)e.Attribute("Types") ?? "").Split(' ').Any(n => Enum.TryParse(n, out t) && t == type));
        }
        public static int GetSvoDevNum(SerialServoEnum.AxisType type) { return Axes(type).Count(); }
        public static int[] GetSvoDevIDArray(SerialServoEnum.AxisType type, int nCount) { return Axes(type).Take(nCount).Select(e => CncStore.Int(e, "ID")).ToArray(); }
        #endregion

        #region I/O mapping
        /// <summary>The tables are the &lt;IOMapEntry&gt; of CncSettings.xml until SaveTable stores others; RestoreDefaultTable goes back to them.</summary>
        static readonly Dictionary<int, TMapTable[][]> m_IOMaps = new Dictionary<int, TMapTable[][]>();
        public static bool IOMap_isSRIEnabled { get { return CncStore.Int("IOMap", "SRI") != 0; } }
        public static bool IOMap_isRestorable { get { return CncStore.Items("IOMapEntry").Any(); } }
        /// <summary>&lt;IOMap Hint=".."/&gt;: the id of a "not supported" hint; -1 (none) when not set.</summary>
        public static int IOMap_Hint { get { return CncStore.Int("IOMap", "Hint", -1); } }
        public static bool IOMap_GetTableLength(int nType, ref int nLengthI, ref int nLengthO, ref bool bFileGood)
        {
            TMapTable[][] t = IOMap(nType);
            nLengthI = t[0].Length; nLengthO = t[1].Length; bFileGood = true;
            return true;
        }
        public static bool IOMap_LoadTable(int nType, int nLengthI, int nLengthO, ref TMapTable[] tableI, ref TMapTable[] tableO)
        {
            TMapTable[][] t = IOMap(nType);
            tableI = t[0].Take(nLengthI).ToArray(); tableO = t[1].Take(nLengthO).ToArray();
            return true;
        }
        public static void IOMap_SaveTable(int nType, int nLengthI, int nLengthO, TMapTable[] tableI, TMapTable[] tableO, ref bool bSave, ref int nMsgID, ref string szErrIO)
        {
            lock (m_IOMaps) m_IOMaps[nType] = new[] { tableI.Take(nLengthI).ToArray(), tableO.Take(nLengthO).ToArray() };
            bSave = true; nMsgID = 0; szErrIO = "";
        }
        public static bool IOMap_RestoreDefaultTable(int nType, ref int nMsgID) { nMsgID = 0; lock (m_IOMaps) m_IOMaps.Remove(nType); return IOMap_isRestorable; }
        static TMapTable[][] IOMap(int nType)
        {
            lock (m_IOMaps) { TMapTable[][] t; return m_IOMaps.TryGetValue(nType, out t) ? t : new[] { IOMapEntries(nType, "I"), IOMapEntries(nType, "O") }; }
        }
        static TMapTable[] IOMapEntries(int nType, string szTable)
        {
            return CncStore.Items("IOMapEntry").Where(e => CncStore.Int(e, "Type") == nType && (string)e.Attribute("Table") == szTable).Select(e => new TMapTable
            {
                Table_RO = new TMapTableRO { szName = (string)e.Attribute("Name") ?? "", szPort = (string)e.Attribute("Port") ?? "", nLength = CncStore.Int(e, "Length"), nEnable = CncStore.Int(e, "Enable") },
                Table_RW = new TMapTableRW { nStartBit = CncStore.Int(e, "Start") }
            }).ToArray();
        }
        #endregion
    }
}
