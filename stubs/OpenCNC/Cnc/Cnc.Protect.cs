// Stand-in for the maker's controller API (Calleno.OpenCNC.Cnc): option protection, use time, hardware and firmware
// facts. Model, serial, counts and the use-time seed are data from CncSettings.xml (<OptionProtect .../>,
// <UseTime PassSeed=".." TimeRemain=".."/>, <Hardware .../>). PASSWORD CHECKS ALWAYS REFUSE: the controller's key
// algorithm is not known here, so no entered key is ever accepted (OptionProtect.putPassKey answers 1 "wrong key",
// UseTime.putPassKey 0 "wrong key"). No key is made or derived anywhere, and no setting, start or date passes a check:
// - every option and function starts off; only SetOption/SetFunction (internal: a test's own call) change them;
// - the use time is a trial: the hours of TimeRemain at the controller's first start, counted down on a monotonic
//   clock while it runs and kept in System\Data\usetime.dat (read at start, so a restart gives nothing back; no package
//   an install or restore puts in place replaces it);
//   Status answers CorrectWithTrialRemain while time remains and TimeOut at zero. Only SetRemain (internal) changes it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Calleno.OpenCNC
{
    public static partial class Cnc
    {
        public enum EOptionStatus { UnInstall = 0, Enabled = 1, Enable = Enabled, PassInput = 2, Expired = 3, Trying = 4, TryLimitTime = Trying }

        public static class OptionProtect
        {
            static string S(string szName) { return CncStore.Str("OptionProtect", szName); }
            static int N(string szName) { return CncStore.Int("OptionProtect", szName); }
            /// <summary>Status and hours left of each option set on, and the functions set on.</summary>
            static readonly Dictionary<int, KeyValuePair<EOptionStatus, int>> m_Options = new Dictionary<int, KeyValuePair<EOptionStatus, int>>();
            static readonly HashSet<int> m_Functions = new HashSet<int>();
            internal static void SetOption(int nID, EOptionStatus st, int nLeft) { lock (m_Options) m_Options[nID] = new KeyValuePair<EOptionStatus, int>(st, nLeft); }
            internal static void SetFunction(int nID, bool bOn) { lock (m_Options) { if (bOn) m_Functions.Add(nID); else m_Functions.Remove(nID); } }
            static KeyValuePair<EOptionStatus, int> Option(int nID) { lock (m_Options) { KeyValuePair<EOptionStatus, int> o; m_Options.TryGetValue(nID, out o); return o; } }

            public static string SerialNo { get { return S("SerialNo"); } }
            public static string Model { get { return S("Model"); } }
            public static string Machine { get { return S("Machine"); } }
            /// <summary>Machine type and model of this panel itself (LocalMachine=".." LocalModel=".."; same as the controller's when not set).</summary>
            public static string LocalMachine { get { return CncStore.Str("OptionProtect", "LocalMachine", Machine); } }
            public static string LocalModel { get { return CncStore.Str("OptionProtect", "LocalModel", Model); } }
            public static int Status { get { return N("Status"); } }
            /// <summary>Hours left of a time-limited key.</summary>
            public static int TimeRemain { get { return N("TimeRemain"); } }
            public static int getOptionNumber() { return N("Options"); }
            public static int getEnabledAxes() { return N("Axes"); }
            public static int getEnabledSpds() { return N("Spindles"); }
            public static int getModeGroupCoordNumber() { return N("AxesGroups"); }
            public static int getWorkPieceNumber() { return N("WorkPieces"); }
            /// <summary>1 when the function is set on, else 0.</summary>
            public static int isFunctionEnabled(int nFunctionID) { lock (m_Options) return m_Functions.Contains(nFunctionID) ? 1 : 0; }
            public static EOptionStatus isOptionEnabled(int nOptionID) { return Option(nOptionID).Key; }
            public static int TryLeftTime(int nOptionID) { return Option(nOptionID).Value; }
            /// <summary>Always refuses (1 = wrong key): see the top of this file.</summary>
            public static int putPassKey(string szKey) { return 1; }
        }

        public static class UseTime
        {
            internal static string DatFile { get { return Path.Combine(LookupCncDirs("System"), "Data", "usetime.dat"); } }
            static readonly object m_Lock = new object();
            static readonly Stopwatch m_Run = Stopwatch.StartNew();
            static DateTime m_dtStart;
            static long m_nRemainSec;
            static readonly System.Threading.Timer m_tmrSave;

            static UseTime()
            {
                // A controller without the file starts its trial today; a file it cannot read leaves no time.
                DateTime dt;
                m_dtStart = DateTime.Today;
                m_nRemainSec = CncStore.Int("UseTime", "TimeRemain") * 3600L;
                string[] a = File.Exists(DatFile) ? File.ReadAllLines(DatFile) : null;
                if (a != null && a.Length == 2 && DateTime.TryParse(a[0], CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                {
                    m_dtStart = dt;
                    m_nRemainSec = Math.Max(0, CncStore.ParseInt(a[1]));
                }
                else if (a != null) m_nRemainSec = 0;
                Save();
                m_tmrSave = new System.Threading.Timer(o => Save(), null, 10000, 10000);
                AppDomain.CurrentDomain.ProcessExit += (o, e) => Save();
            }

            /// <summary>Seconds left: those kept less the time run since.</summary>
            static long Remain() { lock (m_Lock) return Math.Max(0, m_nRemainSec - (long)m_Run.Elapsed.TotalSeconds); }
            /// <summary>Keeps what is left (line 1: start date, line 2: seconds left).</summary>
            static void Save()
            {
                lock (m_Lock)
                {
                    m_nRemainSec = Remain();
                    m_Run.Restart();
                    try { Directory.CreateDirectory(Path.GetDirectoryName(DatFile)); File.WriteAllLines(DatFile, new[] { m_dtStart.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), m_nRemainSec.ToString(CultureInfo.InvariantCulture) }); }
                    catch (IOException) { }
                }
            }
            /// <summary>Sets the seconds left (a test's own call) and keeps them.</summary>
            internal static void SetRemain(long nSeconds) { lock (m_Lock) { m_nRemainSec = nSeconds; m_Run.Restart(); } Save(); }

            /// <summary>UseTimeStatusCode: CorrectWithTrialRemain while time remains, TimeOut at zero.</summary>
            public static int Status { get { return (int)(Remain() > 0 ? UseTimeStatusCode.CorrectWithTrialRemain : UseTimeStatusCode.TimeOut); } }
            public static string PassSeed { get { return CncStore.Str("UseTime", "PassSeed"); } }
            /// <summary>Hours left (a started hour counts).</summary>
            public static int TimeRemain { get { return (int)((Remain() + 3599) / 3600); } }
            /// <summary>Always a trial here.</summary>
            public static bool NoLimit { get { return false; } }
            /// <summary>Packed start date of the trial: bits 24-31 years since 1900, 20-23 month (0-based), 15-19 day.</summary>
            public static int TimeStart { get { return (m_dtStart.Year - 1900) << 24 | (m_dtStart.Month - 1) << 20 | m_dtStart.Day << 15; } }
            /// <summary>When the time left runs out if the controller runs on.</summary>
            public static DateTime TimeSet { get { return DateTime.Now.AddSeconds(Remain()); } }
            /// <summary>Always refuses (0 = wrong key): see the top of this file.</summary>
            public static int putPassKey(string szKey) { return 0; }
        }

        public static class Hardware
        {
            static bool m_bBacklight = true;
            public static string MainBoardPlatformName { get { return CncStore.Str("Hardware", "MainBoard"); } }
            public static int CPUTemperature { get { return CncStore.Int("Hardware", "CPUTemperature"); } }
            public static int SystemTemperature { get { return CncStore.Int("Hardware", "SystemTemperature"); } }
            public static void OnPanelBacklight() { m_bBacklight = true; }
            public static void OffPanelBacklight() { m_bBacklight = false; }
        }

        public static class Firmware
        {
            public static int IOENCSupportFuncNum { get { return CncStore.Int("Firmware", "IOENCSupportFuncNum"); } }
        }

        public static class ServoNet
        {
            /// <summary>The serial servo protocol (SerialServoEnum.EProtocol as int; 0 none).</summary>
            public static int GetProtocotlType() { return CncStore.Int("ServoNet", "Protocol"); }
            public static string GetDeviceInfo(SerialServoEnum.AxisType type, int nAxisID, int nInfoNo)
            {
                XElement e = Axes(type).FirstOrDefault(x => CncStore.Int(x, "ID") == nAxisID);
                return (string)e?.Attribute("Info" + nInfoNo) ?? "";
            }
        }
    }
}
