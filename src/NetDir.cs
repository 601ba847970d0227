/*
 * Maps a network share from the configuration to the local name "CNC" and tracks whether it can be
 * reached. ConnectToNetDir reads network place 0, splits its UNC path into computer and folder,
 * writes both into the configuration and calls AddConnection. AddConnection fills an unmanaged
 * resource record and calls WNetAddConnection3, retrying once after a cancel if the name is taken.
 * The result code is kept in m_nStatusCode, and Interpretation turns it into text.
 * StartUpdateSharedFolder connects once and then starts a thread that probes the share every five
 * seconds and sets bConnect.
 */
using System;
using System.IO;

using Calleno.OpenCNC.Threading;

namespace Calleno.MMICommon
{
    class NetDir
    {
        /// <summary>
        /// Values are Win32 error codes as returned by the WNet calls.
        /// </summary>
        public enum ErrorCode
        {
            NO_ERROR = 0,    // no error
            ERROR_ACCESS_DENIED = 5,
            ERROR_NOT_SUPPORTED = 50,
            ERROR_REM_NOT_LIST = 51,
            ERROR_DUP_NAME = 52,
            ERROR_BAD_NETPATH = 53,
            ERROR_NETWORK_BUSY = 54,
            ERROR_DEV_NOT_EXIST = 55,
            ERROR_TOO_MANY_CMDS = 56,
            ERROR_ADAP_HDW_ERR = 57,
            ERROR_BAD_NET_RESP = 58,
            ERROR_UNEXP_NET_ERR = 59,
            ERROR_BAD_REM_ADAP = 60,
            ERROR_BAD_NET_NAME = 67,
            ERROR_ALREADY_ASSIGNED = 85,

            ERROR_INVALID_PASSWORD = 86,
            ERROR_INVALID_PARAMETER = 87,
            ERROR_BUSY = 170,

            ERROR_BAD_DEVICE = 1200,
            ERROR_CANCELLED = 1223,
            ERROR_DEVICE_ALREADY_REMEMBERED = 1202,
            ERROR_NO_NET_OR_BAD_PATH = 1203,
            ERROR_NO_NETWORK = 1222,

        }

        /// <summary>
        /// Set by ConnectToNetDir and read by the polling thread, which skips its probe while this
        /// is empty or holds only backslashes.
        /// </summary>
        public string szRemoteFolder = "";
        /// <summary>
        /// Holds -1 until ConnectToNetDir or AddConnection stores a code.
        /// </summary>
        public int m_nStatusCode = -1;

        /// <summary>
        /// Managed holder for the resource fields; AddConnection copies them into
        /// WinApi.UnmanagedNETRESOURCEA before the call.
        /// </summary>
        private struct NETRESOURCE
        {
            internal int dwType;

            internal string szLocalName;
            internal string szRemoteName;
            internal string szComment;
            internal string szProvider;
        }


        /// <summary>
        /// Makes concurrent ConnectToNetDir calls run one at a time.
        /// </summary>
        private object m_ConnectMutex = new object();
        private static NetDir m_Wnet;

        private NetDir() { }

        public static NetDir API
        {
            get
            {
                // The first access creates the single instance, and later accesses return it.
                if (m_Wnet == null)
                    m_Wnet = new NetDir();
                return m_Wnet;
            }
        }

        private Calleno.OpenCNC.Threading.MMI_Thread m_trdUpdateConnectState;

        private bool m_bConnect = false;
        public bool bConnect
        {
            get { return m_bConnect; }
        }

        public int nStatusCode
        {
            get { return m_nStatusCode; }
        }

        private char[] MarshalHelper(string szString)
        {
            // Appends a terminating null character so the pinned array can be read as a C-style
            // string: "CNC" becomes the four chars C, N, C, \0.
            szString += "\0";
            return szString.ToCharArray();
        }

        public void StartUpdateSharedFolder()
        {
            ConnectToNetDir();
            // Started only after the first connect attempt, so the first probe runs about five
            // seconds after the connection was tried.
            m_trdUpdateConnectState = new MMI_Thread(new System.Threading.ThreadStart(UpdateConnectState));
            m_trdUpdateConnectState.IsBackground = true;
            m_trdUpdateConnectState.Priority = MMI_ThreadPriority.BelowNormal;
            m_trdUpdateConnectState.Start();
        }

        private void UpdateConnectState()
        {
            // The loop has no exit, so bConnect keeps being updated as long as the thread runs.
            while (true)
            {
                MMI_Thread.Sleep(5000);
                if (szRemoteFolder.Trim(new char[] { '\\' }).Length != 0)
                {
                    try
                    {
                        // Any exception from listing \Network\Cnc, not only a network error, marks
                        // the share as not connected.
                        Directory.GetDirectories(@"\Network\Cnc");
                        m_bConnect = true;
                    }
                    catch
                    {
                        m_bConnect = false;
                    }

                }
            }
        }

        public unsafe void AddConnection(string szRemoteName, string szLocalName, string szUserName, string szPassword)
        {
            NetDir.NETRESOURCE lpNR = new NetDir.NETRESOURCE();
            lpNR.dwType = 0/*RESOURCETYPE_ANY*/;
            lpNR.szRemoteName = szRemoteName;
            lpNR.szLocalName = szLocalName;
            lpNR.szComment = "";
            lpNR.szProvider = "";

            char[] localName = this.MarshalHelper(lpNR.szLocalName);
            char[] remoteName = this.MarshalHelper(lpNR.szRemoteName);
            char[] comment = this.MarshalHelper(lpNR.szComment);
            char[] provider = this.MarshalHelper(lpNR.szProvider);
            WinApi.UnmanagedNETRESOURCEA netResourceA = new WinApi.UnmanagedNETRESOURCEA();
            int ret = 0;
            // The arrays are pinned only inside this block, so the pointers in netResourceA are
            // valid only for the WNetAddConnection3 calls made here.
            fixed (char
                    * lpLocalName = localName, lpRemoteName = remoteName, pComment = comment, pProvider = provider)
            {

                netResourceA.nScope = 3;
                netResourceA.szlpLocalName = lpLocalName;
                netResourceA.szlpRemoteName = lpRemoteName;
                netResourceA.szlpComment = pComment;
                netResourceA.szlpProvider = pProvider;
                netResourceA.nType = lpNR.dwType;



                ret = WinApi.WNetAddConnection3(IntPtr.Zero, ref netResourceA, szPassword, szUserName, 1);
                // When the local name is already assigned, that mapping is cancelled and the call
                // is made once more with the same record, and only the second result is kept.
                if (ret == (int)ErrorCode.ERROR_ALREADY_ASSIGNED)
                {
                    CancelConnection(lpNR.szLocalName);
                    ret = WinApi.WNetAddConnection3(IntPtr.Zero, ref netResourceA, szPassword, szUserName, 1);
                }
            }
            // Stored for ConnectToNetDir, which compares it with NO_ERROR to decide success.
            m_nStatusCode = ret;
        }

        /// <summary>
        /// 功能:取消网络联机
        /// 參数:这参数是指向要断线的网络名称通常是指映射磁盘机的名称(Local name, for example: I:)的指标
        /// 说明:
        /// 返回 0:无错误 1222:没网络
        /// </summary>
        public int CancelConnection(string szConnName)
        {
            // The return code is passed back unchanged, and ConnectToNetDir does not use it.
            int ret = WinApi.WNetCancelConnection2(szConnName, 1, true);

            return ret;
        }

        public string Interpretation(int nErrorCode)
        {
            // Codes with no case here, including enum members such as ERROR_CANCELLED and
            // ERROR_BAD_DEVICE, fall through to "Unknown Error".
            switch ((ErrorCode)nErrorCode)
            {
                case ErrorCode.NO_ERROR:
                    return "No Error / Success.";

                case ErrorCode.ERROR_ACCESS_DENIED:
                    return "Access denied.";

                case ErrorCode.ERROR_NOT_SUPPORTED:
                    return "The network request is not supported.";

                case ErrorCode.ERROR_REM_NOT_LIST:
                    return "The remote computer is not available.";

                case ErrorCode.ERROR_DUP_NAME:
                    return "A duplicate name exists on the network.";

                case ErrorCode.ERROR_BAD_NETPATH:
                    return "The network path was not found.";

                case ErrorCode.ERROR_NETWORK_BUSY:
                    return "The network is busy.";

                case ErrorCode.ERROR_DEV_NOT_EXIST:
                    return "The specified network resource or device is not available.";

                case ErrorCode.ERROR_TOO_MANY_CMDS:
                    return "The network BIOS command limit has been reached.";

                case ErrorCode.ERROR_ADAP_HDW_ERR:
                    return "A network adapter hardware error has occured.";

                case ErrorCode.ERROR_BAD_NET_RESP:
                    return "The specified server cannot perform the requested operation.";

                case ErrorCode.ERROR_UNEXP_NET_ERR:
                    return "An unexpected network error has occured.";

                case ErrorCode.ERROR_BAD_REM_ADAP:
                    return "The remote adapter is incompatible.";

                case ErrorCode.ERROR_BAD_NET_NAME:
                    return "The network name cannot be found.";

                case ErrorCode.ERROR_ALREADY_ASSIGNED:
                    return "The local device name is already in use.";

                case ErrorCode.ERROR_INVALID_PASSWORD:
                    return "The specified network password is incorrect.";

                case ErrorCode.ERROR_INVALID_PARAMETER:
                    return "The parameter is incorrect.";

                case ErrorCode.ERROR_BUSY:
                    return "The requested resource is in use.";

                case ErrorCode.ERROR_NO_NETWORK:
                    return "The network is unreachable.";

                default:
                    return "Unknown Error";

            }
        }

        public bool ConnectToNetDir()
        {
            lock (m_ConnectMutex)
            {
                bool bSetupSucceeds = false;

                MMIConfig.ConfigInfo.NetPlace netDir;

                netDir = MMIConfig.ConfigInfo.GetNetWorkPlace(0);
                szRemoteFolder = netDir.szRemoteName;

                string szRemoteFolderName = "";
                string szShell = "";
                // Starts at 1222, "no network", so that value stays if the share is not a UNC path or
                // is not split.
                m_nStatusCode = 1222;
                // Example: "\\PC1\Share\Sub" gives computer name "PC1", folder "Share\Sub",
                // configured folder name "\Share\Sub\." and a mapping of the full path to "CNC".
                if (szRemoteFolder.StartsWith(@"\\"))
                {
                    szShell = szRemoteFolder;
                    szShell = szShell.Substring(2, szShell.Length - 2);
                    // pos is an index into the path with its two leading backslashes removed; 0
                    // means a third backslash follows them, and then no mapping is made.
                    int pos = szShell.IndexOf('\\');
                    if (pos > 0)
                    {
                        MMIConfig.ConfigInfo.szRemoteComputerName = szShell.Substring(0, pos);
                        szRemoteFolderName = szShell.Substring(pos + 1, szShell.Length - pos - 1);
                        MMIConfig.ConfigInfo.szRemoteFolderName = "\\" + szRemoteFolderName + "\\.";
                        // Any existing "CNC" mapping is dropped first so that the new share
                        // replaces it.
                        CancelConnection("CNC");
                        AddConnection(netDir.szRemoteName, "CNC", netDir.szUserName, netDir.szPassword);
                    }
                    // Counted as success when the connection succeeds or the folder exists, even when
                    // no backslash follows the computer name and no mapping is made.
                    bSetupSucceeds = m_nStatusCode == (int)ErrorCode.NO_ERROR || Directory.Exists(szRemoteFolder);
                }
                else
                {
                    bSetupSucceeds = false;
                }

                return bSetupSucceeds;
            }
        }
    }
}
