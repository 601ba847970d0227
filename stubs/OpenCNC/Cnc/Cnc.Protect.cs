// Stand-in for the maker's controller API (Calleno.OpenCNC.Cnc): option protection, use time, hardware and firmware
// facts. All of it is data from CncSettings.xml (<OptionProtect .../>, <Option ID=".." Status=".." Left=".."/>,
// <UseTime .../>, <Hardware .../>). PASSWORD CHECKS ALWAYS REFUSE: the controller's key algorithm is not known
// here, so no entered key is ever accepted (OptionProtect.putPassKey answers 1 "wrong key", UseTime.putPassKey 0
// "wrong key") and nothing changes the protection state. No key is made or derived anywhere.
using System;
using System.Globalization;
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
            static XElement Option(int nID) { return CncStore.Items("Option").FirstOrDefault(e => CncStore.Int(e, "ID") == nID); }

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
            /// <summary>1 when the function number is listed in Functions="..", else 0.</summary>
            public static int isFunctionEnabled(int nFunctionID)
            {
                return S("Functions").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).Contains(nFunctionID.ToString(CultureInfo.InvariantCulture)) ? 1 : 0;
            }
            public static EOptionStatus isOptionEnabled(int nOptionID)
            {
                XElement e = Option(nOptionID);
                EOptionStatus st;
                return e != null && Enum.TryParse((string)e.Attribute("Status"), out st) ? st : EOptionStatus.UnInstall;
            }
            public static int TryLeftTime(int nOptionID) { XElement e = Option(nOptionID); return e == null ? 0 : CncStore.Int(e, "Left"); }
            /// <summary>Always refuses (1 = wrong key): see the top of this file.</summary>
            public static int putPassKey(string szKey) { return 1; }
        }

        public static class UseTime
        {
            static int N(string szName) { return CncStore.Int("UseTime", szName); }
            public static int Status { get { return N("Status"); } }
            public static string PassSeed { get { return CncStore.Str("UseTime", "PassSeed"); } }
            /// <summary>Hours left.</summary>
            public static int TimeRemain { get { return N("TimeRemain"); } }
            public static bool NoLimit { get { return N("NoLimit") != 0; } }
            /// <summary>Packed start date: bits 24-31 years since 1900, 20-23 month (0-based), 15-19 day.</summary>
            public static int TimeStart { get { return N("TimeStart"); } }
            public static DateTime TimeSet
            {
                get { DateTime t; DateTime.TryParse(CncStore.Str("UseTime", "TimeSet"), CultureInfo.InvariantCulture, DateTimeStyles.None, out t); return t; }
            }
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
