/*
 * Groups Windows CE system helpers for the controller UI. One check turns the presence of a log
 * file into a PLC bit, and another part sets up the FTP server in the registry. Registry helpers
 * tune the shell, set daylight saving, store a version string per resource and dump selected keys
 * into an XML element. Every registry write opens its key for writing and creates it first when it
 * is missing. Errors are swallowed in the shell and clock setters but reach the caller from the
 * FTP and version-string helpers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Calleno.OpenCNC;
using static Calleno.OpenCNC.Cnc;
using Calleno.MMICommon.Install_Backup;
using System.Management;
using System.IO;
using OpenNETCF.Win32;
using System.Security.Cryptography;
using System.Xml;
using System.Security.AccessControl;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.BackupRestore;
using System.Xml.XPath;

namespace Calleno.MMICommon.Tools
{
    class CE
    {
        //*******************************************************
        // Anti-Virus
        //*******************************************************
        public static void AntiVirusCheck()
        {
            // The log file works as a one-shot signal: it is removed once seen and PLC S bit 97 is
            // set to 255. A later call finds no file and leaves the bit as it is.
            if (System.IO.File.Exists("\\DiskC\\CRC_Chk.log") == true)
            {
                Calleno.MMICommon.Tools.Disk.File.CheckAndRemove("\\DiskC\\CRC_Chk.log");
                Cnc.PLC.SBit[97] = 255;
            }
        }

        //*******************************************************
        // FTP
        //*******************************************************
        internal class FTP
        {

            /// <summary>
            /// Empty until ConfigServer runs; afterwards it holds whatever DefaultDir the registry
            /// contains.
            /// </summary>
            private static string m_szDefaultPath = "";
            public static string DefaultPath
            {
                get
                {
                    return m_szDefaultPath;
                }
            }

            //*******************************************************
            // 設定FTPServer （CE.FTP.ConfigServer）
            //*******************************************************
            public static void ConfigServer(string DataDiskPath)
            {
                OpenNETCF.Win32.RegistryKey FTPKey = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey("Comm\\FTPD", true);

                // Creates the FTP key if it is absent. There is no exception handling, so a
                // registry failure reaches the caller.
                if (FTPKey == null)
                    FTPKey = OpenNETCF.Win32.Registry.LocalMachine.CreateSubKey("Comm\\FTPD");
                FTPKey.SetValue("IsEnabled", 1);
                FTPKey.SetValue("UseAuthentication", 0);
                FTPKey.SetValue("AllowAnonymous", 1);
                FTPKey.SetValue("AllowAnonymousUpload", 1);
                // In RD mode the existing DefaultDir is kept, so DataDiskPath is ignored there.
                if (RD.isRdMode == false)
                {
                    FTPKey.SetValue("DefaultDir", DataDiskPath);
                }

                // Reading the value back makes DefaultPath match the registry in both modes. A
                // missing value becomes an empty string through Convert.ToString.
                object obj = FTPKey.GetValue("DefaultDir");
                m_szDefaultPath = Convert.ToString(obj);
            }

        }

        internal class RegKey
        {
            /// <summary>
            /// Initial system setting
            /// </summary>
            public static void Initial()
            {
                // NO Touch ,NO OnScreenKeypad
                if (Platform.CPU == PlatformEnum.CPUType.LX)
                {
                    // OnTop is set before AutoHide. Each setter catches its own errors, so a
                    // failure in the first doesn't stop the second.
                    StatusOnTop(false);
                    StatusAutoHide(true);
                }
            }


            //匯出所有machine及分支
            public static XmlElement DumpCNC(XmlDocument TargetXML)
            {
                // Each append step receives and returns the same parent, adding local machine,
                // classes root and current user keys in that order.
                XmlElement WindowsRegistry_Node = TargetXML.CreateElement("WindowsRegistry");
                WindowsRegistry_Node = DumpAppendLocalMachine(TargetXML, WindowsRegistry_Node);
                WindowsRegistry_Node = DumpAppendClassesRoot(TargetXML, WindowsRegistry_Node);
                WindowsRegistry_Node = DumpAppendCurrentUser(TargetXML, WindowsRegistry_Node);
                return WindowsRegistry_Node;
            }


            public static XmlElement DumpAppendLocalMachine(XmlDocument TargetXML, XmlElement WindowsRegistry_Node)
            {
                // input all path that you want to dump.
                List<string> paths = new List<string>();
                // Only these subtrees are exported; add a path here to include another local
                // machine key in the XML.
                paths.Add("init");
                paths.Add(@"Software\Calleno");
                paths.Add(@"System\CurrentControlSet\Control\Layouts\00000409\PS2_AT");
                paths.Add(@"Drivers\BuiltIn\TouchKit1");
                paths.Add(@"Drivers\HID\LoadClients\Default\Default\1_6\Keyboard");
                paths.Add(@"Comm\EMAC1\Parms\TCPIP");
                paths.Add(@"Comm\PCI\E100CE1\Parms\TCPIP");
                paths.Add(@"Comm\PCI\E1Q51CE61\Parms\TCPIP");
                paths.Add(@"HARDWARE\DEVICEMAP\TOUCH");
                paths.Add(@"Software\Microsoft\FontLink\SystemLink");

                // The dump call gets the target document to create nodes and the parent to append
                // to. Its returned element is what DumpCNC passes to the next step.
                return OpenNETCF.Win32.Registry.DumpWindowsLocalMachneRegistry(TargetXML, WindowsRegistry_Node, paths);
            }
            public static XmlElement DumpAppendClassesRoot(XmlDocument TargetXML, XmlElement WindowsRegistry_Node)
            {
                // input all path that you want to dump.
                List<string> paths = new List<string>();
                // The other two hives export only one class registration and the installed
                // input-method list.
                paths.Add(@"CLSID\{C8311F61-12DF-4107-B5EA-B0B0D55CEC50}");

                return OpenNETCF.Win32.Registry.DumpWindowsClassesRootRegistry(TargetXML, WindowsRegistry_Node, paths);
            }
            public static XmlElement DumpAppendCurrentUser(XmlDocument TargetXML, XmlElement WindowsRegistry_Node)
            {
                // input all path that you want to dump.
                List<string> paths = new List<string>();
                paths.Add(@"ControlPanel\SIP\Installed");

                return OpenNETCF.Win32.Registry.DumpWindowsCurrentUserRegistry(TargetXML, WindowsRegistry_Node, paths);
            }

            /// <summary>
            /// Enable/Disable Daylight Saving(HKLM/software/microsoft/clock/AutoDST)
            /// </summary>
            public static void StatusDaylightSaving(bool bEnable)
            {
                int iValue = bEnable == true ? 1 : 0;
                string szPath = @"software\microsoft\clock";
                // After CreateSubKey the key is opened again for writing. Any exception, including
                // a failed create, is ignored, so the caller gets no sign that the setting was not
                // stored.
                try
                {
                    OpenNETCF.Win32.RegistryKey StateKey = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(szPath, true);
                    if (StateKey == null)
                    {
                        OpenNETCF.Win32.Registry.LocalMachine.CreateSubKey(szPath);
                        StateKey = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(szPath, true);
                    }
                    if (StateKey != null)
                    {
                        StateKey.SetValue("AutoDST", iValue);
                    }
                }
                catch
                {
                    ;//Don't think of it as an error
                }
            }

            /// <summary>
            /// 設定PRD MMIRes檔案版本資訊
            /// </summary>
            /// <param name="szName">defined in "Calleno.OpenCNC.PRDMMIRES"</param>
            ///*****************************************///
            public static void SetPrdMMIResVer(string szName, string szVer)
            {

                // Stores one version string per resource name under a shared key. Unlike the shell
                // setters, this has no try block, so registry exceptions propagate.
                string szPath = @"Software\Calleno\OpenCnc\CNC\PrdMMIRes";
                RegistryKey StateKey = Registry.LocalMachine.OpenSubKey(szPath, true);
                if (StateKey == null)
                {
                    Registry.LocalMachine.CreateSubKey(szPath);
                    StateKey = Registry.LocalMachine.OpenSubKey(szPath, true);
                }
                if (StateKey != null)
                {
                    // An existing value with the same name is overwritten, so each resource keeps
                    // only its latest version.
                    StateKey.SetValue(szName, szVer);
                }
            }

            /// <summary>
            /// 讀取PRD MMIRes檔案版本資訊
            /// </summary>
            /// <param name="szName">defined in "Calleno.OpenCNC.PRDMMIRES"</param>
            ///*****************************************///
            public static string GetPrdMMIResVer(string szName)
            {
                string szPath = @"Software\Calleno\OpenCnc\CNC\PrdMMIRes";
                RegistryKey StateKey = Registry.LocalMachine.OpenSubKey(szPath, true);
                if (StateKey == null)
                {
                    // A missing key and a missing value each show a localized message box and
                    // return an empty string, so callers can't tell the two cases apart by the
                    // result.
                    MessageBox.Show(ResMap.Lookup("MMI::WinReg::KeyNotExist"));
                    return "";
                }
                else
                {
                    object obj = StateKey.GetValue(szName);
                    if (obj == null)
                    {
                        MessageBox.Show(szName + ": " + ResMap.Lookup("MMI::WinReg::PrdMMIResNotRegister"));
                        return "";
                    }
                    else
                    {
                        // The stored value is returned through ToString, so a non-string value
                        // comes back as text.
                        return obj.ToString();
                    }
                }
            }

            /// <summary>
            /// 清除PRD MMIRes檔案版本資訊
            /// </summary>
            /// <param name="szName">defined in "Calleno.OpenCNC.PRDMMIRES"</param>
            ///*****************************************///
            public static void ClearPrdMMIResVer(string szName)
            {
                string szPath = @"Software\Calleno\OpenCnc\CNC\PrdMMIRes";
                RegistryKey StateKey = Registry.LocalMachine.OpenSubKey(szPath, true);
                // A missing key counts as nothing to clear and returns quietly.
                if (StateKey == null)
                {
                    return;
                }
                else
                {
                    // Deletes only the named value; the key and the other resources' versions
                    // remain.
                    StateKey.DeleteValue(szName);
                }
            }
            /*****************************************/
            // Status OnTop (HKLM/software/microsoft/shell/OnTop/Default)
            /*****************************************/
            private static void StatusOnTop(bool bEnable)
            {
                int iValue = bEnable == true ? 1 : 0;
                try
                {
                    // Uses the same open, create and reopen pattern as StatusDaylightSaving, with
                    // failures ignored. Initial passes false, so Default under OnTop becomes 0.
                    OpenNETCF.Win32.RegistryKey StateKey = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(@"software\microsoft\shell\OnTop", true);
                    if (StateKey == null)
                    {
                        OpenNETCF.Win32.Registry.LocalMachine.CreateSubKey(@"software\microsoft\shell\OnTop");
                        StateKey = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(@"software\microsoft\shell\OnTop", true);
                    }
                    if (StateKey != null)
                    {
                        StateKey.SetValue("Default", iValue);
                    }
                }
                catch
                {
                    //Don't think of it as an error
                }
            }

            /*****************************************/
            // Status AutoHide (HKLM/software/microsoft/shell/AutoHide/Default)
            /*****************************************/
            private static void StatusAutoHide(bool bEnable)
            {
                int iValue = bEnable == true ? 1 : 0;
                try
                {
                    // Initial passes true here, so Default under AutoHide becomes 1 on LX boards.
                    OpenNETCF.Win32.RegistryKey StateKey = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(@"software\microsoft\shell\AutoHide", true);
                    if (StateKey == null)
                    {
                        OpenNETCF.Win32.Registry.LocalMachine.CreateSubKey(@"software\microsoft\shell\AutoHide");
                        StateKey = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey(@"software\microsoft\shell\AutoHide", true);
                    }
                    if (StateKey != null)
                    {
                        StateKey.SetValue("Default", iValue);
                    }
                }
                catch
                {
                    //Don't think of it as an error
                }
            }
        }
    }
}
