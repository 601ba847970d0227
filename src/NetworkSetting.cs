/*
 * Enumerates network adapters with GetAdaptersInfo, reads each adapter's TCP/IP values from the
 * registry under HKLM Comm\<adapter name>\Parms\TCPIP, and writes edited values back. Init or
 * Refresh must run first, because they fill the two static lists that every other public method
 * reads. Callers take clones from GetAdapterInfo, edit them, and pass them to SetAdpaterInfo. That
 * method compares each entry with the cached one at the same list position, writes only the values
 * that differ, and then reloads the cache. ApplyNetChange then asks the driver to rebind every
 * enumerated adapter so the new registry values take effect.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using OpenNETCF.Win32;
using Calleno.MMICommon.Tools;
namespace Calleno.MMICommon
{
    /// <summary>
    /// Holds only static state and methods, so all callers share one adapter cache.
    /// </summary>
    class NetworkSetting
    {
        #region const

        private const int MAX_ADAPTER_NAME_LENGTH = 256;
        private const int MAX_ADAPTER_DESCRIPTION_LENGTH = 128;
        private const int MAX_ADAPTER_ADDRESS_LENGTH = 8;
        /// <summary>
        /// GetAdaptersInfo returns this code when the buffer is too small, and it stores the
        /// required byte count in its size argument.
        /// </summary>
        private const int ERROR_BUFFER_OVERFLOW = 111;

        private const string REG_IPADDRESS = "IPAddress";
        private const string REG_SUBNETMASK = "SubnetMask";
        private const string REG_DEFGATEWAY = "DefaultGateway";
        private const string REG_ENABLEDHCP = "EnableDHCP";
        private const string REG_WINS = "WINS";
        private const string REG_DNS = "DNS";

        /// <summary>
        /// Names of the values that hold DHCP-assigned settings, kept apart from the static ones
        /// above and read and written separately.
        /// </summary>
        private const string REG_DHCPIPADDRESS      = "DhcpIPAddress";
        private const string REG_DHCPSUBNETMASK     = "DhcpSubnetMask";
        private const string REG_DHCPDEFGATEWAY     = "DhcpDefaultGateway";
        private const string REG_DHCPWINS           = "DhcpWINS";
        private const string REG_DHCPDNS            = "DhcpDNS";
        #endregion

        #region structure/class

        /// <summary>
        /// Mirrors one native node of an address list. pNext links to the next node, and the field
        /// order must match the native layout for PtrToStructure to read it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = (CharSet.Ansi))]
        private struct IP_ADDR_STRING
        {
            public IntPtr pNext;
            public IP_ADDRESS_STRING szIpAddress;
            public IP_ADDRESS_STRING szIpMask;
            public int nContext;
        }


        /// <summary>
        /// Managed snapshot of one adapter's registry values. szIPPath is the subkey under HKLM
        /// that SetAdpaterInfo opens for writing. String fields hold "" when the registry value is
        /// absent.
        /// </summary>
        public class CallenoIP_ADAPTER_INFO
        {
            public string szIPPath;
            public int nDHCPEnable;
            public string IPAddress;
            public string SubNetMask;
            public string DefaultGateway;
            public string DNS;
            public string WINS;

            public string IPAddress_DHCP;
            public string SubNetMask_DHCP;
            public string DefaultGateway_DHCP;
            public string DNS_DHCP;
            public string WINS_DHCP;

            /// <summary>
            /// A shallow copy is enough here, because every field is a string or an int, so
            /// assigning fields on the clone leaves the cached original unchanged.
            /// </summary>
            public CallenoIP_ADAPTER_INFO clone()
            {
                return (CallenoIP_ADAPTER_INFO)this.MemberwiseClone();
            }
        }
        private struct IP_ADDRESS_STRING
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] address;
        }
        /// <summary>
        /// Field order and sizes must match the native adapter record, or PtrToStructure misreads
        /// every later field. The name array is 260 bytes and the description array is 132.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct IP_ADAPTER_INFO
        {
            public IntPtr pNext;
            public int nComboIndex;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_ADAPTER_NAME_LENGTH + 4)]
            public byte[] adapterName;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_ADAPTER_DESCRIPTION_LENGTH + 4)]
            public byte[] adapterDescription;
            public uint nAddressLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_ADAPTER_ADDRESS_LENGTH)]
            public byte[] address;
            public int nIndex;
            public uint nType;
            public uint nDhcpEnabled;
            public IntPtr pCurrentIpAddress;
            public IP_ADDR_STRING IpAddressList;
            public IP_ADDR_STRING GatewayList;
            public IP_ADDR_STRING DhcpServer;
            public bool bHaveWins;
            public IP_ADDR_STRING PrimaryWinsServer;
            public IP_ADDR_STRING SecondaryWinsServer;
            public int nLeaseObtained;
            public int nLeaseExpires;
        }

        #endregion

        #region members
        /// <summary>
        /// Raw records from the last enumeration. ApplyNetChange takes the adapter names to rebind
        /// from this list.
        /// </summary>
        static List<IP_ADAPTER_INFO> m_IP_ADAPTER_List = new List<IP_ADAPTER_INFO>();
        /// <summary>
        /// Null until Init or Refresh runs, so GetAdapterInfo and SetAdpaterInfo need one of those
        /// to run first.
        /// </summary>
        static List<CallenoIP_ADAPTER_INFO> m_CallenoAdapterList;
        #endregion

        #region member methods
        public static void Init()
        {
            UpdateAdapterInfo();
        }

        /// <summary>
        /// Rebuilds both lists from scratch. SetAdpaterInfo calls this after writing so its next
        /// comparison uses the new values.
        /// </summary>
        public static void Refresh()
        {
            UpdateAdapterInfo();
        }

        /// <summary>
        /// Returns clones so that caller edits cannot alter the cache, which SetAdpaterInfo uses as
        /// the baseline for detecting changes.
        /// </summary>
        public static List<CallenoIP_ADAPTER_INFO> GetAdapterInfo()
        {
            List<CallenoIP_ADAPTER_INFO> li = new List<CallenoIP_ADAPTER_INFO>();

            for (int i = 0; i < m_CallenoAdapterList.Count; i++)
            {
                CallenoIP_ADAPTER_INFO AdapterInfo = m_CallenoAdapterList[i].clone();
                li.Add(AdapterInfo);
            }
            return li;
        }


        /// <summary>
        /// Pairs entries by list index. If 3 settings arrive and 2 are cached, only the first 2 are
        /// handled. Each entry's key is opened through its own szIPPath, and an entry whose key is
        /// missing is skipped.
        /// </summary>
        public static void SetAdpaterInfo(List<CallenoIP_ADAPTER_INFO> AdapterInfoList)
        {
            int nNumAdapters = Math.Min(AdapterInfoList.Count, m_CallenoAdapterList.Count);
            for (int i = 0; i < nNumAdapters; i++)
            {
                CallenoIP_ADAPTER_INFO szAdaptInfoSetting = AdapterInfoList[i];
                CallenoIP_ADAPTER_INFO szAdaptInfoOrg = m_CallenoAdapterList[i];
                RegistryKey rkey = Registry.LocalMachine.OpenSubKey(
                        szAdaptInfoSetting.szIPPath, true);
                if (rkey != null)
                {
                    if (!Str.Equ(szAdaptInfoSetting.DefaultGateway, szAdaptInfoOrg.DefaultGateway))
                    {
                        rkey.SetValue(REG_DEFGATEWAY, szAdaptInfoSetting.DefaultGateway);                        
                    }
                    if (!Str.Equ(szAdaptInfoSetting.DefaultGateway_DHCP, szAdaptInfoOrg.DefaultGateway_DHCP))
                    {
                        rkey.SetValue(REG_DHCPDEFGATEWAY, szAdaptInfoSetting.DefaultGateway_DHCP);                        
                    }
                    if (!Str.Equ(szAdaptInfoSetting.DNS, szAdaptInfoOrg.DNS))
                    {
                        rkey.SetValue(REG_DNS, szAdaptInfoSetting.DNS);               
                    }
                    if (!Str.Equ(szAdaptInfoSetting.DNS_DHCP, szAdaptInfoOrg.DNS_DHCP))
                    {
                        rkey.SetValue(REG_DHCPDNS, szAdaptInfoSetting.DNS_DHCP);                       
                    }
                    if (!Str.Equ(szAdaptInfoSetting.IPAddress, szAdaptInfoOrg.IPAddress))
                    {
                        rkey.SetValue(REG_IPADDRESS, szAdaptInfoSetting.IPAddress);
                    }
                    if (!Str.Equ(szAdaptInfoSetting.IPAddress_DHCP, szAdaptInfoOrg.IPAddress_DHCP))
                    {
                        rkey.SetValue(REG_DHCPIPADDRESS, szAdaptInfoSetting.IPAddress_DHCP);
                    }
                    // nDHCPEnable is compared as an int and written as an int, unlike the string
                    // values.
                    if (szAdaptInfoSetting.nDHCPEnable != szAdaptInfoOrg.nDHCPEnable)
                    {
                        rkey.SetValue(REG_ENABLEDHCP, szAdaptInfoSetting.nDHCPEnable);
                    }
                    if (!Str.Equ(szAdaptInfoSetting.SubNetMask, szAdaptInfoOrg.SubNetMask))
                    {
                        rkey.SetValue(REG_SUBNETMASK, szAdaptInfoSetting.SubNetMask);
                    }
                    if (!Str.Equ(szAdaptInfoSetting.SubNetMask_DHCP, szAdaptInfoOrg.SubNetMask_DHCP))
                    {
                        rkey.SetValue(REG_DHCPSUBNETMASK, szAdaptInfoSetting.SubNetMask_DHCP);
                    }
                    if (!Str.Equ(szAdaptInfoSetting.WINS, szAdaptInfoOrg.WINS))
                    {
                        rkey.SetValue(REG_WINS, szAdaptInfoSetting.WINS);
                    }
                    if (!Str.Equ(szAdaptInfoSetting.WINS_DHCP, szAdaptInfoOrg.WINS_DHCP))
                    {
                        rkey.SetValue(REG_DHCPWINS, szAdaptInfoSetting.WINS_DHCP);
                    }
                }
            }
            // Writing only changes the registry. The running network picks up the change after
            // ApplyNetChange.
            Refresh();
        }

        /// <summary>
        /// Rebinds every record in m_IP_ADAPTER_List, including any entry added by the
        /// Platform.isATOM branch. Each rebind result is ignored.
        /// </summary>
        public static void ApplyNetChange()
        {
            //rebind adapter and make change become valid
            foreach (IP_ADAPTER_INFO AdaptInfo in m_IP_ADAPTER_List)
            {
                RebindAdapter("NDS0:", ByteArrayToString(AdaptInfo.adapterName));
            }
        }
        #endregion

        #region subroutines
        /// <summary>
        /// Uses the two-call pattern. It starts with room for one record, and on overflow it grows
        /// the buffer to the size the first call reported and calls again.
        /// </summary>
        private static void GetAdapters()
        {
            int availableSpace = Marshal.SizeOf(typeof(IP_ADAPTER_INFO));

            IntPtr adapterInfo = Marshal.AllocHGlobal(availableSpace);
            // Cleared before enumeration so a Refresh does not append duplicates.
            m_IP_ADAPTER_List.Clear();

            int result = WinApi.GetAdaptersInfo(adapterInfo, ref availableSpace);

            if (result == ERROR_BUFFER_OVERFLOW)
            {
                adapterInfo = Marshal.ReAllocHGlobal(adapterInfo, new IntPtr(availableSpace));
                result = WinApi.GetAdaptersInfo(adapterInfo, ref availableSpace);
            }

            // Created empty here and filled later by UpdateAdapterInfo, or in the failure branch
            // below.
            m_CallenoAdapterList = new List<CallenoIP_ADAPTER_INFO>();

            // On failure the cache gets one entry with a fixed path and no values read.
            // m_IP_ADAPTER_List stays empty, so UpdateAdapterInfo adds nothing further and
            // ApplyNetChange rebinds nothing.
            if (result != 0)
            {
                Marshal.FreeHGlobal(adapterInfo);

                CallenoIP_ADAPTER_INFO CallenoIPInfo = new CallenoIP_ADAPTER_INFO();
                CallenoIPInfo.szIPPath = "Comm\\" + "E100CE1"
                                        + "\\Parms\\TCPIP";
                m_CallenoAdapterList.Add(CallenoIPInfo);
                return;
            }

            IntPtr adInfoPtr = adapterInfo;
            // Walks the native linked list through pNext until it reaches null. Each record is
            // copied into a managed struct before the buffer is freed.
            do
            {
                IP_ADAPTER_INFO adapterInfoStruct = (IP_ADAPTER_INFO)Marshal.PtrToStructure(adInfoPtr, typeof(IP_ADAPTER_INFO));
                m_IP_ADAPTER_List.Add(adapterInfoStruct);
                adInfoPtr = adapterInfoStruct.pNext;
            }
            while (adInfoPtr != IntPtr.Zero);
            Marshal.FreeHGlobal(adapterInfo);
        }

        /// <summary>
        /// Convert ascii byte array to string
        /// </summary>
        /// <param name="byteArray"></param>
        /// <returns></returns>
        private static string ByteArrayToString(byte[] byteArray)
        {
            // Decodes the whole fixed-size array and then strips the trailing zeros. For example,
            // the bytes "ABC" followed by 257 zeros become "ABC".
            string ret = System.Text.Encoding.UTF8.GetString(byteArray, 0, byteArray.Length);
            return ret.TrimEnd('\0');
        }

        /// <summary>
        /// Refreshes the raw adapter list, then rebuilds the settings list from the registry in the
        /// same adapter order.
        /// </summary>
        private static void UpdateAdapterInfo()
        {
            GetAdapters();

            if (Platform.isATOM)
            {
                // When Platform.isATOM is true and exactly one adapter was enumerated, a second
                // entry for a fixed registry path is added, values are written to that key, and
                // all adapters are rebound.
                if (m_IP_ADAPTER_List.Count == 1)
                {
                    IP_ADAPTER_INFO TempAdapterInfo = new IP_ADAPTER_INFO();
                    // Only adapterName is set. The loop below and ApplyNetChange read no other
                    // field.
                    TempAdapterInfo.adapterName = System.Text.Encoding.Default.GetBytes("PCI\\E1Q51CE61");
                    RegistryKey rkey = Registry.LocalMachine.OpenSubKey("Comm\\" + "PCI\\E1Q51CE61"
                                                                         + "\\Parms\\TCPIP", true);

                    rkey.SetValue(REG_IPADDRESS, "1.1.1.1");
                    rkey.SetValue(REG_SUBNETMASK, "1.1.1.1");
                    m_IP_ADAPTER_List.Add(TempAdapterInfo);
                    ApplyNetChange();
                }
            }

            // Adapters whose registry key is missing are skipped. The settings list can therefore
            // be shorter than m_IP_ADAPTER_List, and the indices of the two lists can differ.
            for (int i = 0; i < m_IP_ADAPTER_List.Count; i++)
            {
                CallenoIP_ADAPTER_INFO CallenoIPInfo = new CallenoIP_ADAPTER_INFO();
                string szAdapterName = ByteArrayToString(m_IP_ADAPTER_List[i].adapterName);
                CallenoIPInfo.szIPPath = "Comm\\" + szAdapterName
                                        + "\\Parms\\TCPIP";
                RegistryKey rkey = Registry.LocalMachine.OpenSubKey(CallenoIPInfo.szIPPath);

                if (rkey != null)
                {
                    // Only the text "1" enables DHCP. A missing value or any other value gives 0.
                    CallenoIPInfo.nDHCPEnable = ConvertRegKeyValue(
                                    rkey.GetValue(REG_ENABLEDHCP)) == "1" ? 1 : 0;
                    CallenoIPInfo.IPAddress = ConvertRegKeyValue(
                                    rkey.GetValue(REG_IPADDRESS));
                    CallenoIPInfo.DefaultGateway = ConvertRegKeyValue(
                                    rkey.GetValue(REG_DEFGATEWAY));
                    CallenoIPInfo.SubNetMask = ConvertRegKeyValue(
                                    rkey.GetValue(REG_SUBNETMASK));
                    CallenoIPInfo.DNS = ConvertRegKeyValue(
                                    rkey.GetValue(REG_DNS));
                    CallenoIPInfo.WINS = ConvertRegKeyValue(
                                    rkey.GetValue(REG_WINS));

                    CallenoIPInfo.IPAddress_DHCP = ConvertRegKeyValue(
                                    rkey.GetValue(REG_DHCPIPADDRESS));
                    CallenoIPInfo.DefaultGateway_DHCP = ConvertRegKeyValue(
                                    rkey.GetValue(REG_DHCPDEFGATEWAY));
                    CallenoIPInfo.SubNetMask_DHCP = ConvertRegKeyValue(
                                    rkey.GetValue(REG_DHCPSUBNETMASK));
                    CallenoIPInfo.DNS_DHCP = ConvertRegKeyValue(
                                    rkey.GetValue(REG_DHCPDNS));
                    CallenoIPInfo.WINS_DHCP = ConvertRegKeyValue(
                                    rkey.GetValue(REG_DHCPWINS));
                    m_CallenoAdapterList.Add(CallenoIPInfo);
                    rkey.Close();
                }
            }
        }

        /// <summary>
        /// Opens the named device and sends the adapter name as a wide string through
        /// DeviceIoControl. It returns false if the device cannot be opened or the control call
        /// fails.
        /// </summary>
        private static bool RebindAdapter(string szDeviceName, string szAdapterName)
        {
            int hDevice = WinApi.CreateFile(
                szDeviceName, // we want the named device
                0, 0, 0, // must be 0
                WinApi.OPEN_EXISTING, // the device must already be present
                WinApi.FILE_ATTRIBUTE_NORMAL, // normal file
                0); // must be 0
            if (hDevice == WinApi.INVALID_HANDLE_VALUE)
                return false;

            // Adds an explicit terminator. The BSTR is UTF-16, so the length counts 2 bytes per
            // character. "ABC" becomes 4 characters, and (4 + 1) * 2 gives 10 bytes.
            szAdapterName = szAdapterName + "\0";
            IntPtr adapterBuff = Marshal.StringToBSTR(szAdapterName);
            int adapterLen = (szAdapterName.Length + 1) * 2;

            if (!WinApi.DeviceIoControl(hDevice, 0x17002E,    // REBIND_ADAPTER
                adapterBuff, adapterLen,    // input buffer and size
                IntPtr.Zero, 0,    // output buffer and size
                0, 0))           // bytes returned, overlap
            {
                // The BSTR and the handle are released on the failure path as well as on the
                // success path.
                Marshal.FreeBSTR(adapterBuff);
                WinApi.CloseHandle(hDevice);
                return false;
            }
            Marshal.FreeBSTR(adapterBuff);

            // Close our reference, now that we have released it
            WinApi.CloseHandle(hDevice);

            return true;
        }

        /// <summary>
        /// Multi-string registry values arrive as string[], and only the first element is kept. For
        /// any other type the cast throws, and ToString is used instead, so a DWORD 1 becomes "1",
        /// which the DHCP check relies on. A null value gives "".
        /// </summary>
        private static string ConvertRegKeyValue(object keyVal)
        {
            if (keyVal == null)
                return "";

            string ret = "";

            try
            {
                ret = ((string[])keyVal)[0];
            }
            catch
            {
                ret = keyVal.ToString();
            }

            return ret;
        }


        #endregion
    }



}
