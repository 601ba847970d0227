// Stand-in for the maker's remote I/O interface (SRI): Calleno.OpenCNC.CallenoRemoteInterfaceAPI with its structs and
// enums. The COM ports, stations and modules come from CncSettings.xml <SRI> and are kept in memory:
// <SRI> <Port no="1" enabled="1" protocol="0" baudrate="0" control="0" scan="10" timeout="100"/>
//   <Station port="1" no="1" id="1"> <Module slot="1" module="1" hw="1" mode="0" serial="1001" type="DI16DO16" fw="1.0.0" rsize="2" wsize="2"/> </Station> </SRI>
// Found modules are the installed state; the saved setting starts equal to it. A firmware update changes the installed version.
// The ports, the saved settings and the installed modules are kept in System\Data\SriParam.dat (read at start and after an
// install), a line each: "Port c field=value ...", "Setting|Install c s nID=.. nModuleCount=..", "Module Setting|Install c s i field=value ...".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Calleno.OpenCNC.CallenoRemoteInterfaceEnum;
using Calleno.OpenCNC.CallenoRemoteInterfaceStruct;

namespace Calleno.OpenCNC
{
    public delegate void SriEventHandler(int nSubEventID);

    public static class CallenoRemoteInterfaceAPI
    {
        private const int MAX_PORT = 3, MAX_STATION = 16, MAX_MODULE = 16;
        private static readonly object m_Lock = new object();
        private static TComPortConfig[] m_Ports;
        private static TStationInfo[,] m_Install, m_Setting;
        private static CncFile m_File;

        private static void Init()
        {
            lock (m_Lock) { if (m_Ports == null) Load(); }
        }

        private static void Load()
        {
            XElement sri = ServoSettings.Load("SRI");
            var ports = sri.Elements("Port").Take(MAX_PORT).ToList();
            m_Ports = ports.Select(p => new TComPortConfig
            {
                bEnabled = ServoSettings.B(p, "enabled"), ProtocolType = (EProtocolType)ServoSettings.I(p, "protocol"),
                BaudrateType = (EBaudrateType)ServoSettings.I(p, "baudrate"), ControlMode = (EControlMode)ServoSettings.I(p, "control"),
                nScanTime = ServoSettings.I(p, "scan"), nTimeout = ServoSettings.I(p, "timeout")
            }).ToArray();
            m_Install = new TStationInfo[MAX_PORT, MAX_STATION];
            m_Setting = new TStationInfo[MAX_PORT, MAX_STATION];
            for (int c = 0; c < MAX_PORT; c++)
                for (int s = 0; s < MAX_STATION; s++) { m_Install[c, s] = Empty(); m_Setting[c, s] = Empty(); }
            foreach (var st in sri.Elements("Station"))
            {
                int c = ServoSettings.I(st, "port") - 1, s = ServoSettings.I(st, "no") - 1;
                if (c < 0 || c >= m_Ports.Length || s < 0 || s >= MAX_STATION) continue;
                var info = Empty();
                info.nID = ServoSettings.I(st, "id", s + 1);
                var mods = st.Elements("Module").Take(MAX_MODULE).ToList();
                info.nModuleCount = mods.Count;
                for (int i = 0; i < mods.Count; i++)
                {
                    var m = mods[i];
                    info.moduleInfoArray[i] = new TModuleInfo
                    {
                        nSlotID = ServoSettings.I(m, "slot", i + 1), nModuleID = ServoSettings.I(m, "module", i + 1), nHardwareID = ServoSettings.I(m, "hw"),
                        nDeviceMode = ServoSettings.I(m, "mode"), nSerialNo = ServoSettings.I(m, "serial"), szDeviceType = (string)m.Attribute("type") ?? "",
                        szFirmwareVer = (string)m.Attribute("fw") ?? "", nRValue_ReadSize = (short)ServoSettings.I(m, "rsize"), nRValue_WriteSize = (short)ServoSettings.I(m, "wsize"),
                        nRValue_Read = (short)ServoSettings.I(m, "rread"), nRValue_Write = (short)ServoSettings.I(m, "rwrite")
                    };
                }
                m_Install[c, s] = info;
                m_Setting[c, s] = Copy(info);
            }
            m_File = new CncFile(System.IO.Path.Combine(Cnc.LookupCncDirs("System"), "Data", "SriParam.dat"), Lines, Read);
        }

        private static string Fields(object o)
        {
            return string.Concat(o.GetType().GetFields().Where(f => !f.FieldType.IsArray).Select(f => " " + f.Name + "=" + f.GetValue(o)));
        }

        private static IEnumerable<string> Lines()
        {
            var l = new List<string>();
            lock (m_Lock)
            {
                for (int c = 0; c < m_Ports.Length; c++) l.Add("Port " + (c + 1) + Fields(m_Ports[c]));
                foreach (var kind in new[] { "Setting", "Install" })
                    for (int c = 0; c < m_Ports.Length; c++)
                        for (int s = 0; s < MAX_STATION; s++)
                        {
                            var st = (kind == "Setting" ? m_Setting : m_Install)[c, s];
                            string at = kind + " " + (c + 1) + " " + (s + 1);
                            l.Add(at + Fields(st));
                            for (int i = 0; i < MAX_MODULE; i++)
                                if (!st.moduleInfoArray[i].Equals(Empty().moduleInfoArray[0])) l.Add("Module " + at + " " + i + Fields(st.moduleInfoArray[i]));
                        }
            }
            return l;
        }

        /// <summary>The kept lines replace what they name; a station line empties the station's modules first.</summary>
        private static void Read(string[] lines)
        {
            lock (m_Lock)
                foreach (var a in lines.Select(l => l.Split(' ')))
                {
                    var e = new XElement("Kept", a.Where(w => w.Contains('=')).Select(w => new XAttribute(w.Substring(0, w.IndexOf('=')), w.Substring(w.IndexOf('=') + 1))));
                    string[] h = a.TakeWhile(w => !w.Contains('=')).ToArray();
                    bool bModule = h[0] == "Module";
                    string kind = bModule ? h.ElementAtOrDefault(1) : h[0];
                    int[] n = h.Skip(bModule ? 2 : 1).Select(w => { int x; return int.TryParse(w, out x) ? x : 0; }).ToArray();
                    if (kind == "Port" && n.Length == 1 && Valid(n[0])) m_Ports[n[0] - 1] = (TComPortConfig)ServoSettings.Fill(m_Ports[n[0] - 1], e);
                    if ((kind != "Setting" && kind != "Install") || n.Length < 2 || !Valid(n[0], n[1])) continue;
                    var st = kind == "Setting" ? m_Setting : m_Install;
                    if (!bModule) st[n[0] - 1, n[1] - 1] = (TStationInfo)ServoSettings.Fill(Empty(), e);
                    else if (n.Length == 3 && n[2] >= 0 && n[2] < MAX_MODULE)
                        st[n[0] - 1, n[1] - 1].moduleInfoArray[n[2]] = (TModuleInfo)ServoSettings.Fill(st[n[0] - 1, n[1] - 1].moduleInfoArray[n[2]], e);
                }
        }

        private static TStationInfo Empty()
        {
            var t = new TStationInfo { moduleInfoArray = new TModuleInfo[MAX_MODULE] };
            for (int i = 0; i < MAX_MODULE; i++) t.moduleInfoArray[i] = new TModuleInfo { szDeviceType = "", szFirmwareVer = "" };
            return t;
        }

        private static TStationInfo Copy(TStationInfo t)
        {
            var r = t;
            r.moduleInfoArray = (TModuleInfo[])t.moduleInfoArray.Clone();
            return r;
        }

        private static bool Valid(int nComNo) { Init(); return nComNo >= 1 && nComNo <= m_Ports.Length; }
        private static bool Valid(int nComNo, int nStnNo) { return Valid(nComNo) && nStnNo >= 1 && nStnNo <= MAX_STATION; }

        public static int ReadSupportComPortNum() { Init(); return m_Ports.Length; }

        public static bool ReadComPortConfig(int nComNo, ref TComPortConfig config)
        {
            lock (m_Lock) { if (!Valid(nComNo)) return false; config = m_Ports[nComNo - 1]; return true; }
        }

        public static bool WriteComPortConfig(int nComNo, TComPortConfig config)
        {
            lock (m_Lock) { if (!Valid(nComNo)) return false; m_Ports[nComNo - 1] = config; }
            m_File.Changed();
            return true;
        }

        /// <summary>An enabled port runs at its configured scan time; the in-memory link has no errors.</summary>
        public static bool ReadComPortDbState(int nComNo, ref TComPortDbState state)
        {
            lock (m_Lock)
            {
                if (!Valid(nComNo)) return false;
                state.bRunning = m_Ports[nComNo - 1].bEnabled;
                state.nRealScanTime = state.bRunning ? m_Ports[nComNo - 1].nScanTime : 0;
                return true;
            }
        }

        public static void ReadStationInfo(int nComNo, int nStnNo, ref TStationInfo setting, ref TStationInfo install)
        {
            lock (m_Lock)
            {
                if (!Valid(nComNo, nStnNo)) return;
                setting = Copy(m_Setting[nComNo - 1, nStnNo - 1]);
                install = Copy(m_Install[nComNo - 1, nStnNo - 1]);
            }
        }

        public static bool WriteStationInfo(int nComNo, int nStnNo, TStationInfo setting)
        {
            lock (m_Lock) { if (!Valid(nComNo, nStnNo) || setting.moduleInfoArray == null) return false; m_Setting[nComNo - 1, nStnNo - 1] = Copy(setting); return true; }
        }

        /// <summary>A station with a found module answers; its counters stay zero.</summary>
        public static bool ReadStationDbState(int nComNo, int nStnNo, ref TStationDbState state)
        {
            lock (m_Lock)
            {
                if (!Valid(nComNo, nStnNo) || !m_Ports[nComNo - 1].bEnabled || m_Install[nComNo - 1, nStnNo - 1].nID <= 0) return false;
                state = new TStationDbState();
                return true;
            }
        }

        /// <summary>Module state per slot: 1 for a found module, 0 for an empty slot.</summary>
        public static bool ReadStationState(int nComNo, int nStnNo, ref TStationState state)
        {
            lock (m_Lock)
            {
                if (!Valid(nComNo, nStnNo) || m_Install[nComNo - 1, nStnNo - 1].nID <= 0) return false;
                var inst = m_Install[nComNo - 1, nStnNo - 1];
                state.moduleStatusArray = new byte[MAX_MODULE];
                for (int i = 0; i < inst.nModuleCount; i++) state.moduleStatusArray[i] = 1;
                return true;
            }
        }

        /// <summary>
        /// Accepts the stations' settings unless two modules use overlapping R registers; then nDupID is
        /// the first R number used twice and false is returned.
        /// </summary>
        public static bool SaveStationInfo(ref int nDupID)
        {
            lock (m_Lock)
            {
                Init();
                nDupID = -1;
                var used = new HashSet<int>();
                foreach (var st in m_Setting)
                {
                    if (st.nID <= 0) continue;
                    for (int i = 0; i < st.nModuleCount && i < MAX_MODULE; i++)
                    {
                        var m = st.moduleInfoArray[i];
                        foreach (var r in Enumerable.Range(m.nRValue_Read, Math.Max(0, (int)m.nRValue_ReadSize)).Concat(Enumerable.Range(m.nRValue_Write, Math.Max(0, (int)m.nRValue_WriteSize))))
                            if (!used.Add(r)) { nDupID = r; return false; }
                    }
                }
            }
            m_File.Changed();
            return true;
        }

        /// <summary>Scanning finds the modules already known; nothing changes.</summary>
        public static void QueryModuleInfo() { Init(); }

        private static int m_nPercent = -1, m_nUpdModule;

        /// <summary>
        /// Takes the firmware file as the station would: the ticked found modules get the version written in the
        /// file's header after the module type (characters 24 to 31). Progress follows on the caller's thread as
        /// events: PRECENT_CHANGE at 50 and 100 %, UPDATE_END, Station_InfoUpdated, MACHINE_RESTART.
        /// </summary>
        public static bool UpdateFirmware(int nComNo, int nStnNo, bool[] bModuleSelected, string szFileName)
        {
            char[] head = new char[32];
            lock (m_Lock)
            {
                if (!Valid(nComNo, nStnNo) || m_nPercent >= 0 || !System.IO.File.Exists(szFileName ?? "")) return false;
                var inst = m_Install[nComNo - 1, nStnNo - 1];
                var mods = Enumerable.Range(0, Math.Min(inst.nModuleCount, bModuleSelected.Length)).Where(i => bModuleSelected[i]).ToList();
                if (mods.Count == 0) return false;
                using (var r = new System.IO.StreamReader(szFileName)) r.Read(head, 0, head.Length);
                string szVer = new string(head, 24, 8).Trim('\0', ' ');
                m_nPercent = 0;
                m_nUpdModule = mods[0] + 1;
                var timer = new System.Windows.Forms.Timer { Interval = 200 };
                timer.Tick += (s, e) =>
                {
                    lock (m_Lock) m_nPercent += 50;
                    if (m_nPercent <= 100) { Cnc.RaiseSri((int)ESubEventID.PRECENT_CHANGE); return; }
                    timer.Dispose();
                    lock (m_Lock)
                    {
                        foreach (int i in mods) m_Install[nComNo - 1, nStnNo - 1].moduleInfoArray[i].szFirmwareVer = szVer;
                        m_nPercent = -1;
                    }
                    m_File.Changed();
                    Cnc.RaiseSri((int)ESubEventID.UPDATE_END);
                    Cnc.RaiseSri((int)ESubEventID.Station_InfoUpdated);
                    Cnc.RaiseSri((int)ESubEventID.MACHINE_RESTART);
                };
                timer.Start();
                return true;
            }
        }

        /// <summary>Percent done and the module (1-based) being written, while an update runs.</summary>
        public static bool GetUpdateProgress(ref int nPercent, ref int nState)
        {
            lock (m_Lock) { if (m_nPercent < 0) return false; nPercent = m_nPercent; nState = m_nUpdModule; return true; }
        }
    }
}

namespace Calleno.OpenCNC.CallenoRemoteInterfaceStruct
{
    public struct TModuleInfo
    {
        public int nSlotID, nModuleID, nHardwareID, nDeviceMode, nSerialNo;
        public string szDeviceType, szFirmwareVer;
        public short nRValue_Read, nRValue_Write, nRValue_ReadSize, nRValue_WriteSize;
    }
    public struct TStationInfo { public int nID, nModuleCount; public TModuleInfo[] moduleInfoArray; }
    public struct TStationState { public byte[] moduleStatusArray; }
    public struct TStationDbState
    {
        public bool bErrorFlag, bTimeoutFlag, bCRCErrorFlag, bByteErrorFlag;
        public int nErrorCode, ErrorCount, TimeoutCount, CRCErrorCount, ByteErrorCount;
    }
    public struct TComPortConfig
    {
        public bool bEnabled;
        public EProtocolType ProtocolType;
        public EBaudrateType BaudrateType;
        public EControlMode ControlMode;
        public int nScanTime, nTimeout;
    }
    public struct TComPortDbState { public bool bRunning; public int nRealScanTime; }
}

namespace Calleno.OpenCNC.CallenoRemoteInterfaceEnum
{
    public enum ESubEventID { Com_ScanCompleted, ComInfo_Updated, Station_InfoUpdated, SCAN_END, PRECENT_CHANGE, UPDATE_END, MACHINE_RESTART }
    public enum EStationSetting { Disabled, Normal, Warning }
    /// <summary>The port's settings as the COM-port page lists them (Screen/SRIComParam: RTU/ASCII, the rates, half/full duplex).</summary>
    public enum EProtocolType { MODBUS_RTU, MODBUS_ASCII }
    public enum EBaudrateType { BAUD_9600, BAUD_19200, BAUD_38400, BAUD_115200 }
    public enum EControlMode { HALF_DUPLEX, FULL_DUPLEX }
}
