// Stand-in for the maker's board-support layer (Calleno.OpenCNC.PlatformAPI / PlatformApiEnum): the
// controller board's LCD, backlight, reboot, panel I/O and identity calls. This machine has no such
// board: the LCD resolution answers the last one set (at first the X screen's size), the backlight
// and the panel output bits are kept as state, the CPU temperature comes from /sys/class/thermal
// when the machine has it; reboot, board ID, hardware ID, platform and bootloader version answer
// S_NOSUPPORT.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Calleno.OpenCNC
{
    public class PlatformApiEnum
    {
        public enum PAPI_STATUS { S_SUCCESS = 0, S_FAIL, S_NOSUPPORT }
        public enum PAPI_LcdResResult { Success = 0, NotSupport }
    }

    public static class PlatformAPI
    {
        static uint m_nLcdWidth, m_nLcdHeight;
        static bool m_bBackLight = true;
        static byte[] m_baOut = new byte[0];

        static void ReadScreen()
        {
            if (m_nLcdWidth != 0) return;
            var b = Screen.PrimaryScreen.Bounds;
            m_nLcdWidth = (uint)b.Width;
            m_nLcdHeight = (uint)b.Height;
        }

        public static PlatformApiEnum.PAPI_LcdResResult GetLcdResolution(ref uint nWidth, ref uint nHeight)
        {
            ReadScreen();
            nWidth = m_nLcdWidth;
            nHeight = m_nLcdHeight;
            return PlatformApiEnum.PAPI_LcdResResult.Success;
        }

        // Kept as the LCD setting; the X screen itself does not change size.
        public static PlatformApiEnum.PAPI_LcdResResult SetLcdResolution(uint nWidth, uint nHeight)
        {
            if (nWidth == 0 || nHeight == 0) return PlatformApiEnum.PAPI_LcdResResult.NotSupport;
            m_nLcdWidth = nWidth;
            m_nLcdHeight = nHeight;
            return PlatformApiEnum.PAPI_LcdResResult.Success;
        }

        public static void BackLightOn() { m_bBackLight = true; }
        public static void BackLightOff() { m_bBackLight = false; }

        // A PC under Mono is not rebooted by the program.
        public static PlatformApiEnum.PAPI_STATUS Reboot() { return PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT; }

        // Panel I/O: baOut (the output bits) is kept; baIO receives the panel's input bits, which
        // with no panel attached are all off.
        public static void IOBitArray(ref byte[] baIO, byte[] baOut)
        {
            m_baOut = baOut == null ? new byte[0] : (byte[])baOut.Clone();
            if (baIO != null) Array.Clear(baIO, 0, baIO.Length);
        }

        // Degrees Celsius from the machine's thermal zone (CPU/package zone first), if it has one.
        public static PlatformApiEnum.PAPI_STATUS GetCpuTemperture(ref int nTemp)
        {
            const string dir = "/sys/class/thermal";
            try
            {
                if (!Directory.Exists(dir)) return PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT;
                var zones = Directory.GetDirectories(dir, "thermal_zone*").OrderBy(z => z).ToList();
                string zone = zones.FirstOrDefault(z =>
                {
                    string t = File.Exists(Path.Combine(z, "type")) ? File.ReadAllText(Path.Combine(z, "type")).ToLower() : "";
                    return t.Contains("cpu") || t.Contains("pkg") || t.Contains("soc");
                }) ?? zones.FirstOrDefault();
                if (zone == null) return PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT;
                int milli;
                if (!int.TryParse(File.ReadAllText(Path.Combine(zone, "temp")).Trim(), out milli))
                    return PlatformApiEnum.PAPI_STATUS.S_FAIL;
                nTemp = milli / 1000;
                return PlatformApiEnum.PAPI_STATUS.S_SUCCESS;
            }
            catch (IOException) { return PlatformApiEnum.PAPI_STATUS.S_FAIL; }
            catch (UnauthorizedAccessException) { return PlatformApiEnum.PAPI_STATUS.S_FAIL; }
        }

        public static PlatformApiEnum.PAPI_STATUS GetBaseBoardID(ref string szID, int nMaxLen, ref int nLen)
        {
            szID = "";
            nLen = 0;
            return PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT;
        }

        public static PlatformApiEnum.PAPI_STATUS PlatformVersion(ref int nVer) { return PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT; }
        public static PlatformApiEnum.PAPI_STATUS GetHW_ID(ref uint nID) { return PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT; }
        public static PlatformApiEnum.PAPI_STATUS GetBLVersion(ref int nVer) { return PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT; }
    }
}
