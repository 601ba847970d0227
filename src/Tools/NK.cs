/*
 * Decides which OS image files suit this controller and flashes them. Filter builds a file-dialog
 * style pattern from the CPU type and OS version, and IsSupportImage matches the first two parts
 * of a file name against it. IsDowngradeSupport blocks older images on newer AM335x systems, and
 * UpgradeImage sends the file to the ARM or x86 upgrade routine. Image names are split on
 * underscores into prefix, CPU and version.
 */
using System;
using System.Windows.Forms;
using Calleno.MMICommon.Install_Backup;
using Calleno.OpenCNC;
using System.IO;

namespace Calleno.MMICommon.Tools
{
    public class NK
    {
        //*******************************************************
        // Property
        //*******************************************************
        //NK版號定義 : 針對MC 6 系列
        //類型 _ CPU 型號 _ 版本號.bin
        //NK_PCA6773_1.12.bin
        //NK_AM35x_1.2.bin
        //由RD定義，若 CPU與image 不合則不允許升級
        public static string Filter
        {
            get
            {
                // Off Windows CE no pattern is offered, so IsSupportImage accepts only RD images
                // there.
                if (Environment.OSVersion.Platform != PlatformID.WinCE)
                {
                    return "";
                }

                #region 決定檔名類型
                //CPU
                string szCpuTypeName = "";
                switch (Platform.CPU)
                {
                    case PlatformEnum.CPUType.PCA6773:
                        szCpuTypeName = "6773";
                        break;
                    case PlatformEnum.CPUType.LX:
                        szCpuTypeName = "LX";
                        break;
                    case PlatformEnum.CPUType.ATOM:
                        szCpuTypeName = "ATOM";
                        break;
                    case PlatformEnum.CPUType.AM35x:
                        szCpuTypeName = "AM35x";
                        break;
                    case PlatformEnum.CPUType.AM335x:
                        szCpuTypeName = "AM335x";
                        break;
                    case PlatformEnum.CPUType.AM3354:
                        szCpuTypeName = "AM3354";
                        break;
                    case PlatformEnum.CPUType.iMX6:
                        szCpuTypeName = "i.MX6";
                        break;
                    default:
                        // CPUs not listed fall back to the mainboard platform name as their CPU
                        // token.
                        szCpuTypeName = Cnc.Hardware.MainBoardPlatformName;
                        break;
                }

                //OS
                string szRtn;
                // Is3rdGenArmOS is false only for isAM335X or isAM35X systems with an older NK
                // version. Every other CPU, x86 included, gets the single WCE7 pattern, such as
                // WCE7_6773_*.bin.
                if (Is3rdGenArmOS() == true)
                {
                    szRtn = "WCE7" + "_" + szCpuTypeName + "_" + "*" + ".bin";
                }
                else
                {
                    szRtn = "CE" + WinOS.Ver.ToString() + "_" + szCpuTypeName + "_" + "*" + ".bin";
                    // With OS version 6, NK_ and CE7_ patterns are appended after semicolons. For
                    // example, AM35x on NK 7.20 with version 6 gives
                    // CE6_AM35x_*.bin;NK_AM35x_*.bin;CE7_AM35x_*.bin.
                    if (WinOS.Ver == 6)
                    {
                        szRtn = szRtn + ";" + "NK" + "_" + szCpuTypeName + "_" + "*" + ".bin";
                        szRtn = szRtn + ";" + "CE" + "7" + "_" + szCpuTypeName + "_" + "*" + ".bin";
                    }
                }

                return szRtn;

                #endregion
            }
        }
        //*******************************************************
        // Methods
        //*******************************************************
        public static bool IsSupportImage(string szImageName)
        {
            string[] szImageNames = Disk.File.Name(szImageName).Split('_');
            // A name starting with RD, in any case, is always accepted whatever the CPU.
            if (Str.Equ(szImageNames[0], "RD") == true)
            {
                return true;
            }
            else
            {
                // Otherwise the name needs exactly three parts, and the first two are searched
                // case-insensitively in Filter. NK_AM35x_1.2.bin yields NK_AM35x, which the
                // pattern above contains, while a name with an extra underscore is rejected.
                if (szImageNames.Length == 3) // xx_xx_xx..bin
                {
                    string szPreName = szImageNames[0] + "_" + szImageNames[1];
                    if (Filter.IndexOf(szPreName, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    {   //目錄中有符合影像(檔名中時xx_xx 的那種格式)
                        return true;
                    }
                }
            }
            return false;
        }

        public static bool IsDowngradeSupport(string szImageName)
        {
            // Only AM335x systems on NK 7.52 or later restrict downgrades; every other case
            // returns true.
            if (Platform.CPU != PlatformEnum.CPUType.AM335x)
            {
                return true;
            }

            bool bIsOS7_52 = Platform.NKVer.Major > 7 ||
                             ((Platform.NKVer.Major == 7) && (Platform.NKVer.Minor >= 52));
            if (bIsOS7_52 == false)
            {
                return true;
            }

            string[] szImageNames = Disk.File.Name(szImageName).Split('_');
            if (szImageNames.Length < 3)
            {
                return true;
            }
            // The third name part gives the image version. 7.41.bin splits into 7, 41 and bin, and
            // 7.41 is below 7.52, so false is returned. A part that doesn't parse as two numbers
            // is let through.
            string[] szOSVer = szImageNames[2].Split('.');
            int image_Major, image_Minor;
            if (szOSVer.Length < 2 || !int.TryParse(szOSVer[0], out image_Major) || !int.TryParse(szOSVer[1], out image_Minor))
            {
                return true;
            }
            bool bIsImageBelowOS7_52 = (image_Major < 7) || ((image_Major == 7) && (image_Minor < 52));
            if (bIsImageBelowOS7_52 == true)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 將指定映像檔刷新
        /// </summary>
        /// <param name="szImageName">映像名稱</param>
        /// <param name="szResult">更新錯誤與否</param>
        /// <returns>更新成功與否</returns>
        public static bool UpgradeImage(string szImageName, ref string szResult)
        {
            // Stays ERR_IMG_NOSUPPORT for CPUs in neither list, so those return false without
            // flashing.
            Upgrade.ErrorCode eResult = Upgrade.ErrorCode.ERR_IMG_NOSUPPORT;
            switch (Platform.CPU)
            {
                case PlatformEnum.CPUType.AM35x:
                case PlatformEnum.CPUType.AM335x:
                case PlatformEnum.CPUType.AM3354:
                case PlatformEnum.CPUType.iMX6:
                    eResult = Upgrade.ARMImage(szImageName);
                    break;
                case PlatformEnum.CPUType.ATOM:
                case PlatformEnum.CPUType.LX:
                case PlatformEnum.CPUType.PCA6773:
                    eResult = Upgrade.X86Image(szImageName);
                    break;
                default:
                    break;
            }

            // szResult always receives the enum name, such as OK, even on success.
            szResult = eResult.ToString();
            if (eResult != Upgrade.ErrorCode.OK)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 平台是否為3rd Gen ARM OS
        /// </summary>
        /// <returns></returns>
        public static bool Is3rdGenArmOS()
        {
            // These checks need major at most 7 with minor at most 41 or at most 20. AM335x on
            // 7.41 and AM35x on 7.20 give false, while 7.52, or any platform with neither flag,
            // gives true.
            bool bBelowOSVer721 =  (Platform.NKVer.Major <= 7 && (Platform.NKVer.Minor <= 41));
            bool bBelowOSVer716 = (Platform.NKVer.Major <= 7 && (Platform.NKVer.Minor <= 20));            

            if (Platform.isAM335X)
            {
                if (bBelowOSVer721)
                {
                    return false;
                }
            }

            if (Platform.isAM35X)
            {
                if (bBelowOSVer716)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
