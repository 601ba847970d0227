/*
 * Sets the touch-screen driver entries in the registry from Machine.Param.TouchType and launches
 * touch calibration. Initial sets the cursor and calls ModifyTouchDriverSetting, which runs the
 * ARM or x86 routine. The x86 driver keys are never deleted: a driver is switched off by writing
 * Port 0 or Context 0 and back on by writing its port or Context 1, and a full set of values is
 * written only when the key is not already set up. On ARM, serial entries are deleted or created
 * instead, and two touch types set the device map DriverName. Every write is flushed before its
 * key is closed.
 */
using System;
using OpenNETCF.Win32;

namespace Calleno.MMICommon.Tools
{
    class Touch
    {
        #region Touch
        /// <summary>
        /// Port and protocol values that Add_PMSer writes. On x86, type 1 on newer systems uses the
        /// COM4 pair, and types 3 and 4 use COM1.
        /// </summary>
        const uint Touch_COM1 = 1;
        const uint Touch_COM4 = 4;
        const uint Touch_PM9000 = 1;
        const uint Touch_PM6000 = 3;

        /// <summary>
        /// Key and value names used under Registry.LocalMachine. The driver subkeys sit below
        /// Drivers\BuiltIn, except TouchKit, which sits below Drivers.
        /// </summary>
        const string REG_BUILDIN_PATH = @"Drivers\BuiltIn";
        const string REG_DMC9X00_PATH = @"Dmc9x00";        
        const string REG_INDEX = "Index";
        const string REG_DLL = "Dll";
        const string REG_PREFIX = "Prefix";
        const string REG_ORDER = "Order";
        const string REG_PORT = "Port";
        const string REG_PMODE = "pmode";
        const string REG_CAX1 = "cax1";
        const string REG_CAY1 = "cay1";
        const string REG_CAX2 = "cax2";
        const string REG_CAY2 = "cay2";


        const string REG_DRIVERS_PATH = "Drivers";
        const string REG_TOUCHKIT_PATH = "TouchKit";
        const string REG_TOUCHKIT1_PATH = "TouchKit1";
        const string REG_RBSIZE = "RBSIZE";
        const string REG_RBTIME = "RBTIME";
        const string REG_FLAGS = "FLAGS";
        const string REG_ZFILTERTHRESHOLD = "ZFilterThreshold";
        const string REG_ZFILTERBOUND = "ZFilterBound";
        const string REG_SOUNDTYPE = "SoundType";
        const string REG_CONTEXT = "Context";

        const string REG_PMSer_PATH = "PMSer";
        const string REG_PMSer_PROTOCOL = "Protocol";
        const string REG_PMSer_BAUDRATE = "Baudrate";
        const string REG_PMSer_MINADX = "MinADX";
        const string REG_PMSer_MINADY = "MinADY";
        const string REG_PMSer_MAXADX = "MaxADX";
        const string REG_PMSer_MAXADY = "MaxADY";
        #endregion
        /// <summary>
        /// Native calibration entry point in coredll.dll. DoTouchCalibration calls it only when
        /// neither external calibration program applies, and ignores its result.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("coredll.dll", SetLastError = true)]
        static extern bool TouchCalibrate();

        /// <summary>
        /// Touch type 9 keeps the cursor visible; every other type hides it before the driver
        /// entries are rewritten.
        /// </summary>
        public static void Initial()
        {
            if (Machine.Param.TouchType != 9)
            {
                WinApi.ShowCursor(false);
            }
            ModifyTouchDriverSetting();
        }

        /// <summary>
        /// The two platform checks are separate ifs, so each routine whose flag is set runs.
        /// </summary>
        public static void ModifyTouchDriverSetting()
        {
            if (Platform.isARM)
            {
                ARMModifyTouchSetting();
            }

            if (Platform.isX86)
            {
                x86ModifyTouchSetting();
            }
        }

        /// <summary>
        /// Chooses the calibrator by version. WinOS.Ver up to 6 starts calibrate.exe; newer systems
        /// with stylus calibration support start the stylus calibration program with "-m 9"; the
        /// rest call TouchCalibrate directly. Only a process launch can report false, when
        /// WinApi.CreateProcess returns 0; the direct call always reports true.
        /// </summary>
        public static bool DoTouchCalibration()
        {
            int RetValue = 0;

            if (WinOS.Ver <= 6)
            {
                RetValue = WinApi.CreateProcess(@"\Windows\calibrate.exe", "",
                             System.IntPtr.Zero, System.IntPtr.Zero, 0, 0, System.IntPtr.Zero, System.IntPtr.Zero, System.IntPtr.Zero, null);
            }
            else if (isStylusCalibrationSupport())
            {
                RetValue = WinApi.CreateProcess(@"\Windows\pm-tchcalib.exe", "-m 9",
                             System.IntPtr.Zero, System.IntPtr.Zero, 0, 0, System.IntPtr.Zero, System.IntPtr.Zero, System.IntPtr.Zero, null);
            }
            else
            {
                TouchCalibrate();
                return true;
            }

            if (RetValue == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        #region is touch exist
        /// <summary>
        /// True when the COM1 or COM2 serial touch entry under Drivers\BuiltIn\Touch has a Model
        /// value, the value Add232Touch_ARM_PenMount writes. COM1 is checked first and returns at
        /// once.
        /// </summary>
        static bool isARM_RS232TouchExist()
        {
            RegistryKey KeyTouchkitARM;
            object oValue = null;

            KeyTouchkitARM = Registry.LocalMachine.OpenSubKey("Drivers\\BuiltIn\\Touch\\COM1", true);
            if (KeyTouchkitARM != null)
            {
                oValue = KeyTouchkitARM.GetValue("Model");
                if (oValue != null)
                {
                    KeyTouchkitARM.Close();
                    return true;
                }
            }


            KeyTouchkitARM = Registry.LocalMachine.OpenSubKey("Drivers\\BuiltIn\\Touch\\COM2", true);
            if (KeyTouchkitARM != null)
            {
                oValue = KeyTouchkitARM.GetValue("Model");
                if (oValue != null)
                {
                    KeyTouchkitARM.Close();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True when any of the TouchKit1, Dmc9x00 or PMSer entries under Drivers\BuiltIn has a Dll
        /// value. A key that exists without Dll does not count.
        /// </summary>
        static bool isx86TouchExist()
        {
            RegistryKey TouchKitKey, DmcKey, PMSerkey;
            object oTouchKitDll = null, oDmcDll = null, oPMSerDll = null;

            TouchKitKey = Registry.LocalMachine.OpenSubKey(REG_BUILDIN_PATH + "\\" + REG_TOUCHKIT1_PATH, true);
            if (TouchKitKey != null)
            {
                oTouchKitDll = TouchKitKey.GetValue(REG_DLL);
                TouchKitKey.Close();
            }

            DmcKey = Registry.LocalMachine.OpenSubKey(REG_BUILDIN_PATH + "\\" + REG_DMC9X00_PATH, true);
            if (DmcKey != null)
            {
                oDmcDll = DmcKey.GetValue(REG_DLL);
                DmcKey.Close();
            }


            PMSerkey = Registry.LocalMachine.OpenSubKey(REG_BUILDIN_PATH + "\\" + REG_PMSer_PATH, true);
            if (PMSerkey != null)
            {
                oPMSerDll = PMSerkey.GetValue(REG_DLL);
                PMSerkey.Close();
            }

            if (oDmcDll == null && oTouchKitDll == null && oPMSerDll == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        #endregion

        #region stylus calibration check
        /// <summary>
        /// Example: kernel 7.50 or 7.60 passes the first test, 7.49.1 passes the second, and 7.49.0
        /// or 7.48 returns false.
        /// </summary>
        static bool isStylusCalibrationSupport()
        {
            var NativeVer = Platform.NKVer;

            if (NativeVer.Major >= 7 && NativeVer.Minor >= 50)
            {
                return true;
            }
            else if (NativeVer.Major == 7 && (NativeVer.Minor == 49) && (NativeVer.Release >= 1))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion


        #region touch driver modification
        /// <summary>
        /// TouchKit is disabled first on every path, so only type 5 ends with it enabled. Types 1
        /// and 2 delete both serial entries and set the device map DriverName, each type to its own
        /// DLL. Types 3 and 4 keep a serial entry on COM1 or COM2 respectively, delete the other
        /// one, and leave DriverName as it is. Any other type deletes the serial entries only if
        /// one is found.
        /// </summary>
        static void ARMModifyTouchSetting()
        {
            Remove_TouchKit();

            switch (Machine.Param.TouchType)
            {
                case 1:
                    Remove232Touch_ARM_PenMount("COM1");
                    Remove232Touch_ARM_PenMount("COM2");
                    SetUsbTouch_ARM_PenMount();
                    break;

                case 2:
                    Remove232Touch_ARM_PenMount("COM1");
                    Remove232Touch_ARM_PenMount("COM2");
                    SetUsbTouch_ARM_elo();
                    break;

                case 3:
                    Remove232Touch_ARM_PenMount("COM2");
                    Add232Touch_ARM_PenMount("COM1");
                    break;

                case 4:
                    Remove232Touch_ARM_PenMount("COM1");
                    Add232Touch_ARM_PenMount("COM2");
                    break;

                case 5:
                    Remove232Touch_ARM_PenMount("COM1");
                    Remove232Touch_ARM_PenMount("COM2");
                    Add_TouchKit();
                    break;

                default:
                    if (isARM_RS232TouchExist())
                    {
                        Remove232Touch_ARM_PenMount("COM1");
                        Remove232Touch_ARM_PenMount("COM2");
                    }
                    break;
            }
        }

        /// <summary>
        /// Disables the drivers that are present first, then enables only the one TouchType names.
        /// Unlisted types leave everything disabled. When no x86 entry has a Dll value, nothing is
        /// disabled beforehand.
        /// </summary>
        static void x86ModifyTouchSetting()
        {

            if (isx86TouchExist())
            {
                // OS version 6 and up pairs with PMSer and older systems pair with Dmc9x00.
                // Types 3 and 4 use PMSer on any version, so older systems disable it too.
                if (WinOS.Ver >= 6)
                {
                    Remove_PMSer();
                }
                else
                {
                    Remove_Dmc9x00();
                    Remove_PMSer();
                }
                Remove_TouchKit();
            }

            switch (Machine.Param.TouchType)
            {

                // Type 1 depends on the OS version: version 6 and up runs PMSer on COM4 with the
                // PM9000 protocol value, and older systems enable Dmc9x00.
                case 1:
                    if (WinOS.Ver >= 6)
                    {
                        Add_PMSer(Touch_COM4, Touch_PM9000);
                    }
                    else
                    {
                        Add_Dmc9x00();
                    }
                    break;

                case 2:
                    Add_TouchKit();
                    break;

                case 3:
                    Add_PMSer(Touch_COM1, Touch_PM9000);
                    break;

                case 4:
                    Add_PMSer(Touch_COM1, Touch_PM6000);
                    break;


                default:
                    break;
            }
        }

        /// <summary>
        /// Disables TouchKit, then turns Dmc9x00 on. An existing key only gets Port 1 and keeps all
        /// its other values. A missing key is created, and each value is written only when absent
        /// or different. Port 1 here and Port 0 in Remove_Dmc9x00 act as the on and off switch.
        /// </summary>
        static void Add_Dmc9x00()
        {
            RegistryKey KeyBuildInHome;
            RegistryKey KeyDmcHome;
            object oValue;

            Remove_TouchKit();
            // Drivers\BuiltIn is opened without a null check, so this code assumes the key exists.
            KeyBuildInHome = Registry.LocalMachine.OpenSubKey(REG_BUILDIN_PATH, true);
            KeyDmcHome = KeyBuildInHome.OpenSubKey(REG_DMC9X00_PATH, true);

            if (KeyDmcHome != null)
            {
                KeyDmcHome.SetValue(REG_PORT, (int)1);

                KeyDmcHome.Flush();
                KeyBuildInHome.Flush();

                KeyDmcHome.Close();
                KeyBuildInHome.Close();

                return;
            }


            if (KeyDmcHome == null)
            {
                KeyDmcHome = KeyBuildInHome.CreateSubKey(REG_DMC9X00_PATH);
            }

            // Each check below compares before writing, so a key that already holds the expected
            // value is not rewritten. A stored value that is not numeric makes Convert.ToInt32
            // throw.
            oValue = KeyDmcHome.GetValue(REG_INDEX);
            if ((oValue == null) || (Convert.ToInt32(oValue) != 8))
            {
                KeyDmcHome.SetValue(REG_INDEX, (int)8);
            }

            oValue = KeyDmcHome.GetValue(REG_DLL);
            if ((oValue == null) || (Convert.ToString(oValue) != "dmc9x00.dll"))
            {
                KeyDmcHome.SetValue(REG_DLL, "dmc9x00.dll");
            }

            oValue = KeyDmcHome.GetValue(REG_PREFIX);
            if ((oValue == null) || (Convert.ToString(oValue) != "SRM"))
            {
                KeyDmcHome.SetValue(REG_PREFIX, "SRM");
            }

            oValue = KeyDmcHome.GetValue(REG_ORDER);
            if ((oValue == null) || (Convert.ToInt32(oValue) != 4))
            {
                KeyDmcHome.SetValue(REG_ORDER, (int)4);
            }

            oValue = KeyDmcHome.GetValue(REG_PORT);
            if ((oValue == null) || (Convert.ToInt32(oValue) != 1))
            {
                KeyDmcHome.SetValue(REG_PORT, (int)1);
            }

            oValue = KeyDmcHome.GetValue(REG_PMODE);
            if ((oValue == null) || (Convert.ToInt32(oValue) != 1))
            {
                KeyDmcHome.SetValue(REG_PMODE, (int)1);
            }

            oValue = KeyDmcHome.GetValue(REG_CAX1);
            if ((oValue == null) || (Convert.ToInt32(oValue) != 4672))
            {
                KeyDmcHome.SetValue(REG_CAX1, (int)4672);
            }

            oValue = KeyDmcHome.GetValue(REG_CAY1);
            if ((oValue == null) || (Convert.ToInt32(oValue) != 11344))
            {
                KeyDmcHome.SetValue(REG_CAY1, (int)11344);
            }

            oValue = KeyDmcHome.GetValue(REG_CAX2);
            if ((oValue == null) || (Convert.ToInt32(oValue) != 55984))
            {
                KeyDmcHome.SetValue(REG_CAX2, (int)55984);
            }

            oValue = KeyDmcHome.GetValue(REG_CAY2);
            if ((oValue == null) || (Convert.ToInt32(oValue) != 58016))
            {
                KeyDmcHome.SetValue(REG_CAY2, (int)58016);
            }

            KeyDmcHome.Flush();
            KeyBuildInHome.Flush();
            KeyDmcHome.Close();
            KeyBuildInHome.Close();
        }

        /// <summary>
        /// Disables the driver paired with the OS version (PMSer from version 6, Dmc9x00 before),
        /// then enables TouchKit. If TouchKit1 already has a Dll value, only Context 1 is written.
        /// Otherwise the shared Drivers\TouchKit settings are filled in first and the TouchKit1
        /// entry is completed, reusing the key when it exists without Dll and creating it when it
        /// is absent.
        /// </summary>
        static void Add_TouchKit()
        {
            RegistryKey KeyBuildInHome;
            RegistryKey KeyTouchkitTTD;
            RegistryKey KeyTouchkitHome;
            RegistryKey KeyDrivers;
            object oValue;

            if (WinOS.Ver >= 6)
            {
                Remove_PMSer();
            }
            else
            {
                Remove_Dmc9x00();
            }

            KeyBuildInHome = Registry.LocalMachine.OpenSubKey(REG_BUILDIN_PATH, true);
            KeyTouchkitTTD = KeyBuildInHome.OpenSubKey(REG_TOUCHKIT1_PATH, true);

            if (KeyTouchkitTTD != null)
            {
                oValue = KeyTouchkitTTD.GetValue(REG_DLL);
                if (oValue != null)
                {
                    KeyTouchkitTTD.SetValue(REG_CONTEXT, (int)1);

                    KeyTouchkitTTD.Flush();
                    KeyBuildInHome.Flush();

                    KeyTouchkitTTD.Close();
                    KeyBuildInHome.Close();

                    return;
                }
            }
            // KeyBuildInHome stays open through this block, because the TouchKit1 entry is written
            // after the Drivers\TouchKit settings.
            KeyDrivers = Registry.LocalMachine.OpenSubKey(REG_DRIVERS_PATH, true);
            KeyTouchkitHome = KeyDrivers.OpenSubKey(REG_TOUCHKIT_PATH, true);

            if (KeyTouchkitHome == null)
            {
                KeyTouchkitHome = KeyDrivers.CreateSubKey(REG_TOUCHKIT_PATH);
            }

            oValue = KeyTouchkitHome.GetValue(REG_RBSIZE);
            if ((oValue == null) || (Convert.ToInt32(oValue) != 2048))
            {
                KeyTouchkitHome.SetValue(REG_RBSIZE, (int)2048);
            }

            oValue = KeyTouchkitHome.GetValue(REG_RBTIME);
            if ((oValue == null) || (Convert.ToInt32(oValue) != 10000000))
            {
                KeyTouchkitHome.SetValue(REG_RBTIME, (int)10000000);
            }

            oValue = KeyTouchkitHome.GetValue(REG_FLAGS);
            if ((oValue == null) || (Convert.ToInt32(oValue) != 1))
            {
                KeyTouchkitHome.SetValue(REG_FLAGS, (int)1);
            }

            oValue = KeyTouchkitHome.GetValue(REG_ZFILTERTHRESHOLD);
            if ((oValue == null) || (Convert.ToInt32(oValue) != 2048))
            {
                KeyTouchkitHome.SetValue(REG_ZFILTERTHRESHOLD, (int)2048);
            }

            oValue = KeyTouchkitHome.GetValue(REG_ZFILTERBOUND);
            if ((oValue == null) || (Convert.ToInt32(oValue) != 1048577))
            {
                KeyTouchkitHome.SetValue(REG_ZFILTERBOUND, (int)1048577);
            }

            oValue = KeyTouchkitHome.GetValue(REG_SOUNDTYPE);
            if ((oValue == null) || (Convert.ToInt32(oValue) != 0))
            {
                KeyTouchkitHome.SetValue(REG_SOUNDTYPE, (int)0);
            }

            KeyDrivers.Flush();
            KeyTouchkitHome.Flush();

            KeyDrivers.Close();
            KeyTouchkitHome.Close();

            // KeyTouchkitTTD is still set here when the key existed without a Dll value, so only a
            // missing key is created.
            if (KeyTouchkitTTD == null)
            {
                KeyTouchkitTTD = KeyBuildInHome.CreateSubKey(REG_TOUCHKIT1_PATH);
            }

            oValue = KeyTouchkitTTD.GetValue(REG_DLL);
            if ((oValue == null) || (Convert.ToString(oValue) != "TouchKit.dll"))
            {
                KeyTouchkitTTD.SetValue(REG_DLL, "TouchKit.dll");
            }

            oValue = KeyTouchkitTTD.GetValue(REG_ORDER);
            if ((oValue == null) || (Convert.ToInt32(oValue) != 1))
            {
                KeyTouchkitTTD.SetValue(REG_ORDER, (int)1);
            }

            oValue = KeyTouchkitTTD.GetValue(REG_PREFIX);
            if ((oValue == null) || (Convert.ToString(oValue) != "TKT"))
            {
                KeyTouchkitTTD.SetValue(REG_PREFIX, "TKT");
            }

            oValue = KeyTouchkitTTD.GetValue(REG_INDEX);
            if ((oValue == null) || (Convert.ToInt32(oValue) != 1))
            {
                KeyTouchkitTTD.SetValue(REG_INDEX, (int)1);
            }

            oValue = KeyTouchkitTTD.GetValue(REG_CONTEXT);
            if ((oValue == null) || (Convert.ToInt32(oValue) != 1))
            {
                KeyTouchkitTTD.SetValue(REG_CONTEXT, (int)1);
            }

            KeyBuildInHome.Flush();
            KeyTouchkitTTD.Flush();

            KeyBuildInHome.Close();
            KeyTouchkitTTD.Close();
        }

        /// <summary>
        /// Disables TouchKit, then enables PMSer on ComPort with Protocol. When the key already has
        /// a Dll value, only Port and Protocol are rewritten. Otherwise the existing or newly
        /// created key gets the full set, each value written only when absent or different.
        /// </summary>
        static void Add_PMSer(uint ComPort, uint Protocol)
        {
            RegistryKey KeyBuildInHome;
            RegistryKey PMSerkey;
            object oValue;

            Remove_TouchKit();

            KeyBuildInHome = Registry.LocalMachine.OpenSubKey(REG_BUILDIN_PATH, true);
            PMSerkey = KeyBuildInHome.OpenSubKey(REG_PMSer_PATH, true);

            if (PMSerkey != null)
            {
                oValue = PMSerkey.GetValue(REG_DLL);
                if (oValue != null)
                {
                    PMSerkey.SetValue(REG_PORT, ComPort);
                    PMSerkey.SetValue(REG_PMSer_PROTOCOL, Protocol);

                    PMSerkey.Flush();
                    KeyBuildInHome.Flush();

                    PMSerkey.Close();
                    KeyBuildInHome.Close();

                    return;
                }
            }
            else
            {
                PMSerkey = KeyBuildInHome.CreateSubKey(REG_PMSer_PATH);
            }

            oValue = PMSerkey.GetValue(REG_INDEX);
            if ((oValue == null) || (Convert.ToInt32(oValue) != 2))
            {
                PMSerkey.SetValue(REG_INDEX, 2);
            }

            oValue = PMSerkey.GetValue(REG_DLL);
            if ((oValue == null) || (Convert.ToString(oValue) != "pmser.dll"))
            {
                PMSerkey.SetValue(REG_DLL, "pmser.dll");
            }

            oValue = PMSerkey.GetValue(REG_PREFIX);
            if ((oValue == null) || (Convert.ToString(oValue) != "PMT"))
            {
                PMSerkey.SetValue(REG_PREFIX, "PMT");
            }

            oValue = PMSerkey.GetValue(REG_ORDER);
            if ((oValue == null) || (Convert.ToInt32(oValue) != 3))
            {
                PMSerkey.SetValue(REG_ORDER, 3);
            }

            oValue = PMSerkey.GetValue(REG_PORT);
            // Convert.ToInt32 gives an int and ComPort is a uint, so both are widened to long for
            // the comparison.
            if ((oValue == null) || (Convert.ToInt32(oValue) != ComPort))
            {
                PMSerkey.SetValue(REG_PORT, ComPort);
            }

            oValue = PMSerkey.GetValue(REG_PMSer_PROTOCOL);
            if ((oValue == null) || (Convert.ToInt32(oValue) != Protocol))
            {
                PMSerkey.SetValue(REG_PMSer_PROTOCOL, Protocol);
            }

            oValue = PMSerkey.GetValue(REG_PMSer_BAUDRATE);
            if ((oValue == null) || (Convert.ToInt32(oValue) != 19200))
            {
                PMSerkey.SetValue(REG_PMSer_BAUDRATE, 19200);
            }

            oValue = PMSerkey.GetValue(REG_PMSer_MINADX);
            if ((oValue == null) || (Convert.ToInt32(oValue) != 51))
            {
                PMSerkey.SetValue(REG_PMSer_MINADX, 51);
            }

            oValue = PMSerkey.GetValue(REG_PMSer_MINADY);
            if ((oValue == null) || (Convert.ToInt32(oValue) != 103))
            {
                PMSerkey.SetValue(REG_PMSer_MINADY, 103);
            }

            oValue = PMSerkey.GetValue(REG_PMSer_MAXADX);
            if ((oValue == null) || (Convert.ToInt32(oValue) != 888))
            {
                PMSerkey.SetValue(REG_PMSer_MAXADX, 888);
            }

            oValue = PMSerkey.GetValue(REG_PMSer_MAXADY);
            if ((oValue == null) || (Convert.ToInt32(oValue) != 937))
            {
                PMSerkey.SetValue(REG_PMSer_MAXADY, 937);
            }

            PMSerkey.Flush();
            KeyBuildInHome.Flush();

            PMSerkey.Close();
            KeyBuildInHome.Close();
        }

        /// <summary>
        /// Switches Dmc9x00 off by writing Port 0 and leaves the key and its other values in place,
        /// so Add_Dmc9x00 can turn it back on through Port alone. Does nothing to Dmc9x00 when its
        /// key is absent.
        /// </summary>
        static void Remove_Dmc9x00()
        {
            RegistryKey KeyBuildInHome;
            RegistryKey KeyDmcHome;

            KeyBuildInHome = Registry.LocalMachine.OpenSubKey(REG_BUILDIN_PATH, true);
            KeyDmcHome = KeyBuildInHome.OpenSubKey(REG_DMC9X00_PATH, true);

            if (KeyDmcHome != null)
            {
                KeyDmcHome.SetValue(REG_PORT, 0);

                KeyDmcHome.Flush();
                KeyBuildInHome.Flush();

                KeyDmcHome.Close();
            }
            KeyBuildInHome.Close();
        }

        /// <summary>
        /// Context 0 disables TouchKit1 but keeps its Dll value, so a later Add_TouchKit takes its
        /// short path and only writes Context 1.
        /// </summary>
        static void Remove_TouchKit()
        {
            RegistryKey KeyBuildInHome;
            RegistryKey KeyTouchkitTTD;

            KeyBuildInHome = Registry.LocalMachine.OpenSubKey(REG_BUILDIN_PATH, true);
            KeyTouchkitTTD = KeyBuildInHome.OpenSubKey(REG_TOUCHKIT1_PATH, true);

            if (KeyTouchkitTTD != null)
            {
                KeyTouchkitTTD.SetValue(REG_CONTEXT, 0);

                KeyTouchkitTTD.Flush();
                KeyBuildInHome.Flush();

                KeyTouchkitTTD.Close();
            }

            KeyBuildInHome.Close();
        }

        /// <summary>
        /// Applies the same Port 0 switch to PMSer. The key and its Dll stay, so a later Add_PMSer
        /// only rewrites Port and Protocol.
        /// </summary>
        static void Remove_PMSer()
        {
            RegistryKey KeyBuildInHome;
            RegistryKey KeyDmcHome;

            KeyBuildInHome = Registry.LocalMachine.OpenSubKey(REG_BUILDIN_PATH, true);
            KeyDmcHome = KeyBuildInHome.OpenSubKey(REG_PMSer_PATH, true);

            if (KeyDmcHome != null)
            {
                KeyDmcHome.SetValue(REG_PORT, 0);

                KeyDmcHome.Flush();
                KeyBuildInHome.Flush();

                KeyDmcHome.Close();
            }
            KeyBuildInHome.Close();
        }

        /// <summary>
        /// Sets the device map DriverName for ARM touch type 1; returns without writing when
        /// HARDWARE\DEVICEMAP\TOUCH is absent.
        /// </summary>
        static void SetUsbTouch_ARM_PenMount()
        {
            RegistryKey keyBuildInHome;

            keyBuildInHome = Registry.LocalMachine.OpenSubKey("HARDWARE\\DEVICEMAP\\TOUCH", true);
            if (keyBuildInHome == null)
                return;

            keyBuildInHome.SetValue("DriverName", "pm-tchproxy.dll");
            keyBuildInHome.Flush();
            keyBuildInHome.Close();
        }
        /// <summary>
        /// The ARM type 2 counterpart, writing a different DriverName under the same condition.
        /// </summary>
        static void SetUsbTouch_ARM_elo()
        {
            RegistryKey keyBuildInHome;

            keyBuildInHome = Registry.LocalMachine.OpenSubKey("HARDWARE\\DEVICEMAP\\TOUCH", true);
            if (keyBuildInHome == null)
                return;

            keyBuildInHome.SetValue("DriverName", "Touch.dll");
            keyBuildInHome.Flush();
            keyBuildInHome.Close();
        }

        /// <summary>
        /// Deletes the whole COM subkey. The false argument keeps DeleteSubKey from throwing when
        /// the subkey is already gone, so calling this for a port with no entry has no effect.
        /// </summary>
        static void Remove232Touch_ARM_PenMount(string szComPort)
        {
            RegistryKey keyBuildInTouch;

            keyBuildInTouch = Registry.LocalMachine.OpenSubKey("Drivers\\BuiltIn\\Touch", true);
            if (keyBuildInTouch != null)
            {
                keyBuildInTouch.DeleteSubKey(szComPort, false);
                keyBuildInTouch.Flush();
                keyBuildInTouch.Close();
            }
        }

        /// <summary>
        /// Creates or opens the COM subkey and writes Model and BaudRate. Model is the value
        /// isARM_RS232TouchExist looks for. Nothing is written when Drivers\BuiltIn\Touch is
        /// absent.
        /// </summary>
        static void Add232Touch_ARM_PenMount(string szComPort)
        {
            RegistryKey keyBuildInTouch;
            RegistryKey keyCOM;

            keyBuildInTouch = Registry.LocalMachine.OpenSubKey("Drivers\\BuiltIn\\Touch", true);
            if (keyBuildInTouch != null)
            {
                keyCOM = keyBuildInTouch.CreateSubKey(szComPort);
                if (keyCOM != null)
                {
                    keyCOM.SetValue("Model", 0x9000);
                    keyCOM.SetValue("BaudRate", 19200);
                    keyCOM.Flush();
                    keyCOM.Close();
                }
                keyBuildInTouch.Flush();
                keyBuildInTouch.Close();
            }
        }
        #endregion
    }
}
