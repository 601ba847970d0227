/*
 * Detects the controller's hardware once, stores what it finds, and offers static helpers for the
 * display, the backlight, rebooting and temperature readings. A static field creates the single
 * private instance, and its constructor runs ReadHardware, ReadNKInfo and GetResolution to fill
 * the static fields. After that, the is… properties, CPU, NKVer and the screen properties just
 * return those stored values. ReadHardware sets the platform and CPU types from the registry, the
 * base-board ID and the main-board name, then reads the hardware ID, and on Windows CE 5 it stops
 * early with fixed defaults. The nested IOScan class mirrors a block of PLC bits through the
 * platform API on a background thread, but only on HHB hardware.
 */
using System;
using OpenNETCF.Win32;
using System.Diagnostics;
using System.Windows.Forms;
using Calleno.OpenCNC;
using static Calleno.OpenCNC.Cnc;
using Calleno.OpenCNC.Threading;
using System.Threading;
using Calleno.MMICommon.PlatformEnum;

namespace Calleno.MMICommon
{
    public class Platform
    {
        /// <summary>
        /// Stays Unknow on Windows CE 5, when the platform reports no hardware ID support, or when
        /// the ID has no case in ReadHardwareID.
        /// </summary>
        private static HW_ID m_HW_ID = HW_ID.Unknow;

        private const int POWER_STATE_RESET = 0x800000;
        private static Calleno.MMICommon.PlatformEnum.CPUType m_CPUType;
        private static Calleno.MMICommon.PlatformEnum.PlatformType m_PlatformType;
        private static NKVersionClass.NKVersion m_NKVer;

        /// <summary>
        /// Creating the instance here runs the constructor during static initialization, so
        /// detection fills the fields before they are read. Because static initializers run in text
        /// order, a static field with an initializer placed after this line would be reset after
        /// detection.
        /// </summary>
        private static Platform m_Platform = new Platform();

        #region Platform

        /// <summary>
        /// LCD Resolution Setting Get/Set
        /// </summary>
        private static int m_nScrWidth;
        /// <summary>
        /// Screen width and height are read once from the primary screen in the constructor.
        /// </summary>
        private static int m_nScrHeight;
        /// <summary>
        /// Set at startup from the screen size, and changed later only by a successful
        /// SetLcdResolution.
        /// </summary>
        private static PlatformEnum.ScrResolution m_ScrResolution;

        /// <summary>
        /// Checks support by reading the current resolution: any result other than Success counts
        /// as unsupported, and the width and height read are discarded.
        /// </summary>
        public static bool isSupportSetLcdResolution()
        {
            PlatformApiEnum.PAPI_LcdResResult aa;
            uint aa1 = 0;
            uint aa2 = 0;
            aa = PlatformAPI.GetLcdResolution(ref aa1, ref aa2);
            if (aa != PlatformApiEnum.PAPI_LcdResResult.Success)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Set the LCD resolution
        /// </summary>
        public static PlatformApiEnum.PAPI_LcdResResult SetLcdResolution(PlatformEnum.ScrResolution newResolution)
        {
            // Starts as NotSupport, so an enum value without a case, such as Custom, returns it
            // without calling the platform.
            PlatformApiEnum.PAPI_LcdResResult res = PlatformApiEnum.PAPI_LcdResResult.NotSupport;
            switch (newResolution)
            {
                case ScrResolution.E1024x768:
                    res = PlatformAPI.SetLcdResolution(1024, 768);
                    break;
                case ScrResolution.E800x600:
                    res = PlatformAPI.SetLcdResolution(800, 600);
                    break;
                case ScrResolution.E800x480:
                    res = PlatformAPI.SetLcdResolution(800, 480);
                    break;
            }
            // Only a successful change updates the stored enum; nScrWidth and nScrHeight keep the
            // size read at startup.
            if (res == PlatformApiEnum.PAPI_LcdResResult.Success) m_ScrResolution = newResolution;
            return res;
        }

        
        /// <summary>
        /// 開啟backlight
        /// </summary>
        public static void BackLightOn()
        {
            // The CPU type detected at startup picks the backlight call. ATOM, LX and VX use the
            // panel hardware call, PCA6773 does nothing, and every other type, including Unknow
            // and the board IDs set from the base-board ID, goes through the platform API.
            switch (CPU)
            {
                case PlatformEnum.CPUType.ATOM:
                case PlatformEnum.CPUType.LX:
                case PlatformEnum.CPUType.VX:
                    Hardware.OnPanelBacklight();
                    break;
                case PlatformEnum.CPUType.PCA6773:
                    break;
                default:
                    PlatformAPI.BackLightOn();
                    break;

            }
        }

        /// <summary>
        /// 關掉backlight
        /// </summary>
        public static void BackLightOff()
        {
            // In RD mode the method returns before any driver is called, so the backlight stays
            // on.
            if (Tools.RD.isRdMode) return;

            switch (CPU)
            {
                case PlatformEnum.CPUType.ATOM:
                case PlatformEnum.CPUType.LX:
                case PlatformEnum.CPUType.VX:
                    Hardware.OffPanelBacklight();
                    break;
                case PlatformEnum.CPUType.PCA6773:
                    break;
                default:
                    PlatformAPI.BackLightOff();
                    break;
            }
        }

        /// <summary>
        /// 開啟CNC backlight
        /// </summary>
        public static void CncBackLightOn()
        {
            // Unlike BackLightOn, this uses the panel hardware call whatever the CPU type.
            Hardware.OnPanelBacklight();
        }

        /// <summary>
        /// 關掉CNC backlight
        /// </summary>
        public static void CncBackLightOff()
        {
            Hardware.OffPanelBacklight();
        }

        /// <summary>
        /// soft reboot
        /// </summary>
        public static void SoftReboot()
        {
            PlatformApiEnum.PAPI_STATUS ret;
            ret = PlatformAPI.Reboot();
            // Only S_NOSUPPORT and S_FAIL fall back to a reset through the power state call; any
            // other status is taken as handled by the platform reboot.
            if (ret == PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT || ret == PlatformApiEnum.PAPI_STATUS.S_FAIL)
            {
                WinApi.SetSystemPowerState(null, POWER_STATE_RESET, 0);
            }
        }

        /// <summary>
        /// 目前CPU platform
        /// </summary>
        public static Calleno.MMICommon.PlatformEnum.CPUType CPU
        {
            get
            {
                return m_CPUType;
            }
        }

        /// <summary>
        /// 是否為ARM
        /// </summary>
        public static bool isARM
        {
            get
            {
                // The platform type is set only by ReadPlatformReg, or forced to X86 on Windows CE
                // 5, so isARM and isX86 are never both true.
                if (m_PlatformType == PlatformType.ARM) return true;
                return false;
            }
        }

        /// <summary>
        /// 是否為x86
        /// </summary>
        public static bool isX86
        {
            get
            {
                if (m_PlatformType == PlatformType.X86) return true;
                return false;
            }
        }

        /// <summary>
        /// 是否為ATOM
        /// </summary>
        public static bool isATOM
        {
            get
            {
                if (m_CPUType == CPUType.ATOM) return true;
                return false;
            }
        }

        /// <summary>
        /// 是否為LX
        /// </summary>
        public static bool isLX
        {
            get
            {
                if (m_CPUType == CPUType.LX) return true;
                return false;
            }
        }

        /// <summary>
        /// 是否為PCA-6773 (CPU:VX)
        /// </summary>
        public static bool is6773
        {
            get
            {
                // Tests only the PCA6773 CPU type, which ReadHardware sets from the main-board
                // name PCA-6773; boards detected as VX do not match.
                if (m_CPUType == CPUType.PCA6773) return true;
                return false;
            }
        }

        /// <summary>
        /// 是否支持Scan IO bit
        /// </summary>
        public static bool isSupportIOScan
        {
            get
            {
                // Same test as isHHB; both hardware IDs 3 and 6 map to HHB.
                if (m_HW_ID == HW_ID._HHB) return true;
                return false;
            }
        }

        /// <summary>
        /// LED測試
        /// </summary>
        internal class IOScan
        {
            /// <summary>
            /// NUM_IO_bit bits starting here, that is bits 232 to 267, are read from the PLC output
            /// image and written back to its input image.
            /// </summary>
            private const int START_bit = 232;
            private const int NUM_IO_bit = 36; // 33 IO + 1STOP + 2ScanIO

            private static MMI_Thread m_Thread;

            public static void Init()
            {
                // On boards without IO scanning this returns at once and no thread is created.
                if (!isSupportIOScan) return;
                m_Thread = new MMI_Thread(new ThreadStart(Task));
                m_Thread.Priority = MMI_ThreadPriority.BelowNormal;
                m_Thread.Start();
            }

            /// <summary>
            /// Each pass sends the current output bits to the platform, stores the returned input
            /// bits in the PLC input image, takes a new output snapshot and sends it once more
            /// before a 10 ms pause. The loop has no exit.
            /// </summary>
            private static void Task()
            {

                // baIO is filled by IOBitArray through ref and reused on every pass; both it and
                // the dump use NUM_IO_bit as their size.
                byte[] baIO = new byte[NUM_IO_bit];
                byte[] baScaningOut = PLC.OBit.Dump(START_bit, NUM_IO_bit);

                while (true)
                {
                    PlatformAPI.IOBitArray(ref baIO, baScaningOut);
                    PLC.IBit.Put(START_bit, NUM_IO_bit, baIO);

                    baScaningOut = PLC.OBit.Dump(START_bit, NUM_IO_bit);
                    // This exchange sends the fresh outputs at once. The inputs it returns are
                    // overwritten by the first exchange of the next pass before they are stored.
                    PlatformAPI.IOBitArray(ref baIO, baScaningOut);
                    MMI_Thread.Sleep(10);
                }
            }
        }

        /// <summary>
        /// 是否為AM35X
        /// </summary>
        public static bool isAM35X
        {
            get
            {
                if (m_CPUType == CPUType.AM35x) return true;
                return false;
            }
        }

        /// <summary>
        /// 是否為AM335X
        /// </summary>
        public static bool isAM335X
        {
            get
            {
                if (m_CPUType == CPUType.AM335x) return true;
                return false;
            }
        }

        /// <summary>
        /// 是否為iMX6
        /// </summary>
        public static bool isIMX6
        {
            get
            {
                if (m_CPUType == CPUType.iMX6) return true;
                return false;
            }
        }

        /// <summary>
        ///  是否支持File Flush Through
        /// </summary>
        public static bool isSupportDiskWriteThrough
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// 是否為HHB
        /// </summary>
        public static bool isHHB
        {
            get
            {
                if (m_HW_ID == HW_ID._HHB) return true;
                return false;
            }
        }       

        /// <summary>
        /// 機台的CPU溫度
        /// </summary>
        public static int CPUTemperature
        {
            get
            {
                // On Windows CE 5 the hardware reading is returned directly. Elsewhere the
                // platform API is used, and any status but S_SUCCESS gives 0, so 0 can also mean
                // the temperature could not be read.
                if (Tools.WinOS.Ver == 5) return Hardware.CPUTemperature; // WINCE5
                
                int cputemp = 0;
                PlatformApiEnum.PAPI_STATUS ret = PlatformAPI.GetCpuTemperture(ref cputemp);

                if (ret == PlatformApiEnum.PAPI_STATUS.S_SUCCESS)
                    return cputemp;

                return 0;
            }
        }

        /// <summary>
        /// IPC CPU溫度
        /// </summary>
        public static int RemoteCPUTemperature
        {
            get
            {
                // Reads the hardware value on every OS version, whereas CPUTemperature uses it
                // only on Windows CE 5.
                return Hardware.CPUTemperature;
            }
        }

        /// <summary>
        /// IPC Board溫度
        /// </summary>
        public static int RemoteSystemTemperature
        {
            get
            {
                return Hardware.SystemTemperature;
            }
        }


        /// <summary>
        /// NK version
        /// </summary>
        public static NKVersionClass.NKVersion NKVer
        {
            get
            {
                return m_NKVer;
            }
        }

        /// <summary>
        /// 目前LCD resolution
        /// </summary>
        public static PlatformEnum.ScrResolution ScrResolution
        {
            get
            {
                return m_ScrResolution;
            }
        }

        /// <summary>
        /// This is the primary screen's pixel size captured in the constructor; SetLcdResolution
        /// does not refresh it.
        /// </summary>
        public static int nScrWidth
        {
            get 
            {
                return m_nScrWidth;
            }
        }

        public static int nScrHeight
        {
            get
            {
                return m_nScrHeight;
            }
        }

        #endregion

        /// <summary>
        /// Runs once, when the static m_Platform is created; ReadHardware must finish before
        /// anything reads CPU, such as the backlight methods.
        /// </summary>
        private Platform()
        {
            ReadHardware();
            ReadNKInfo();
            GetResolution();
        }

        /// <summary>
        /// 讀取現在機台硬體配置資訊
        /// </summary>
        private void ReadHardware()
        {
            // On Windows CE 5 detection stops here with CPU Unknow and platform X86.
            // ReadPlatformReg and ReadHardwareID are skipped, so the hardware ID also stays Unknow
            // and isHHB is false.
            if (Tools.WinOS.Ver == 5) // WINCE5
            {
                m_CPUType = CPUType.Unknow; // init as unknow
                m_PlatformType = PlatformType.X86; // init as x86
                return;
            }

            ReadPlatformReg();

            string strBaseboardId = "";
            int cnt = 0;
            // The base-board ID is matched first, with 32 passed as the size the call may fill; an
            // empty or unmatched ID falls back to the main-board name below.
            PlatformAPI.GetBaseBoardID(ref strBaseboardId, 32, ref cnt);

            switch (strBaseboardId)
            {
                case "AM35x":
                    m_CPUType = CPUType.AM35x;
                    break;
                case "AM335x":
                    m_CPUType = CPUType.AM335x;
                    break;
                case "AM3354":
                    m_CPUType = CPUType.AM3354;
                    break;
                case "i.MX6":
                    m_CPUType = CPUType.iMX6;
                    break;
                default:
                    // Second lookup, by main-board name: for example "IPC-LX800" or "STLX900"
                    // gives LX and "STVX800" gives VX, while any name not listed leaves the CPU as
                    // Unknow.
                    strBaseboardId = Hardware.MainBoardPlatformName;
                    switch (strBaseboardId)
                    {
                        // x86 case
                        case "IPC-N450-AD":
                        case "IPC-N450-AE":
                            m_CPUType = CPUType.ATOM;
                            break;
                        case "IPC-LX600":
                        case "IPC-LX800":
                        case "IPC-LX900":
                        case "STLX800":
                        case "STLX900":
                            m_CPUType = CPUType.LX;
                            break;
                        case "STVX800":
                            m_CPUType = CPUType.VX;
                            break;
                        case "PCA-6773":
                            m_CPUType = CPUType.PCA6773;
                            break;
                        // x86 case

                        default:
                            m_CPUType = CPUType.Unknow;
                            break;
                    }
                    break;
            }

            // Get HW ID
            ReadHardwareID();
        }

        /// <summary>
        /// 讀取platform registry of occurence
        /// </summary>
        private void ReadPlatformReg()
        {
            string strPlatformType = "";
            // Only the Platform value is read. "ARM" gives ARM; anything else, including a missing
            // value, gives X86.
            RegistryKey Reg = Registry.LocalMachine.OpenSubKey("Hardware", true);
            object obj = Reg.GetValue("Platform");

            if (obj != null)
                strPlatformType = obj.ToString();

            switch (strPlatformType)
            {
                case "ARM":
                    m_PlatformType = PlatformType.ARM;
                    break;
                default:
                    m_PlatformType = PlatformType.X86;
                    break;
            }
        }

        /// <summary>
        ///  讀取NK訊息
        /// </summary>
        private void ReadNKInfo()
        {
            if (Tools.WinOS.Ver == 5) // WINCE5
            {
                m_NKVer = new NKVersionClass.NKVersion(0, 0, 0, 0); // init as unknow
                return;
            }


            int platform_ver = 0;
            PlatformAPI.PlatformVersion(ref platform_ver);

            RegistryKey Reg = Registry.LocalMachine.OpenSubKey("Ident", false);

            // NKRelVer and NKTestVer are parsed from their string form with Convert.ToInt32; a
            // missing value leaves 0.
            int ver = 0;
            object obj = Reg.GetValue("NKRelVer");
            if (obj != null)
                ver = Convert.ToInt32(obj.ToString());

            int test = 0;
            obj = Reg.GetValue("NKTestVer");
            if (obj != null)
                test = Convert.ToInt32(obj.ToString());
            Debug.WriteLine("NK ver" + ver + ",Test" + test);

            // The platform version is split by 100 into its first two parts: for example, 702
            // gives 7 and 2, followed by the release and test numbers from the registry.
            m_NKVer = new NKVersionClass.NKVersion(
                platform_ver / 100,
                platform_ver % 100,
                ver,
                test);
        }

        private void ReadHardwareID()
        {
            // Starts at UInt32.MaxValue, which has no case below, so a read that writes nothing
            // leaves m_HW_ID unchanged.
            uint nHW_ID = UInt32.MaxValue;
            PlatformApiEnum.PAPI_STATUS status = PlatformAPI.GetHW_ID(ref nHW_ID);
            // Only S_NOSUPPORT returns early; any other status still goes through the switch with
            // whatever value was written.
            if (status == PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT)
            {
                return;
            }
            // The codes are not in sequence: 0 and 16 map to the v1 and v2 entries of one board, 1
            // and 17 to those of another, and 3 and 6 both map to HHB. Unlisted codes keep the
            // current value.
            switch (nHW_ID)
            {
                case 0: m_HW_ID = HW_ID._3A6Av1; break;
                case 16: m_HW_ID = HW_ID._3A6Av2; break;
                case 1: m_HW_ID = HW_ID._3B6Bv1; break;
                case 17: m_HW_ID = HW_ID._3B6Bv2; break;
                case 2: m_HW_ID = HW_ID._30GM; break;
                case 3:
                case 6: m_HW_ID = HW_ID._HHB; break;
                case 4: m_HW_ID = HW_ID._21A; break;
                case 5: m_HW_ID = HW_ID._11B; break;
                case 11: m_HW_ID = HW_ID._21AH; break;
                case 8: m_HW_ID = HW_ID._HC; break;
                case 9: m_HW_ID = HW_ID._4in1; break;
                case 18: m_HW_ID = HW_ID._FC; break;
                case 21: m_HW_ID = HW_ID._FCM3; break;
            }
        }

        private void GetResolution()
        {
            m_nScrWidth = Screen.PrimaryScreen.Bounds.Width;
            m_nScrHeight = Screen.PrimaryScreen.Bounds.Height;
            // Only three exact sizes map to named resolutions; a size such as 1280x800, or a
            // rotated 600x800, gives Custom.
            if (m_nScrWidth == 800 && m_nScrHeight == 600) m_ScrResolution = ScrResolution.E800x600;
            else if (m_nScrWidth == 1024 && m_nScrHeight == 768) m_ScrResolution = ScrResolution.E1024x768;
            else if (m_nScrWidth == 800 && m_nScrHeight == 480) m_ScrResolution = ScrResolution.E800x480;
            else m_ScrResolution = ScrResolution.Custom;
        }
    }
}
