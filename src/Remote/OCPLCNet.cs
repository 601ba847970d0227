/*
 * Shares a block of integer registers over the network. A node set up with ID 1 is built as an
 * OCServer, and every other positive ID as an OCClient. A client broadcasts a UDP information
 * packet with its ID, register address and length once a second until a TCP peer connects. It then
 * answers that peer's requests to collect changed registers, write registers or set a ready-status
 * bitmask, and after a disconnect it clears its snapshot, accepts again and resumes broadcasting.
 * Timer and socket callbacks run on pool threads and share the register arrays, status mask and
 * shutdown flag with the caller. Until Setup succeeds, every member only returns 0 or does
 * nothing.
 */
using System;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Net;
using System.Text;
using System.Threading;

namespace Calleno.MMICommon.Remote
{
    /// <summary>
    /// Thin wrapper that forwards every call to one node and hides whether it is a server or a
    /// client; each member checks for a missing node first, so calls before Setup (or after Setup
    /// with an ID below 1) are harmless.
    /// </summary>
    public class OCPLCNet
    {
        /// <summary>
        /// Stays null until Setup is called with an ID of at least 1.
        /// </summary>
        OCNode m_Node;
        public OCPLCNet()
        {
        }

        ~OCPLCNet()
        {
            m_Node = null;
        }

        /// <summary>
        /// Chooses the node type from the untruncated nID, then narrows the arguments with casts;
        /// in the default unchecked context nID 257 is not equal to 1, so it builds an OCClient
        /// whose byte ID wraps to 1.
        /// </summary>
        public void Setup(int nID, int nAddress, int nLength)
        {
            if (nID < 1)
                return;
            if (nID == 1)
                m_Node = new OCServer((byte)nID, (ushort)nAddress, (ushort)nLength);
            else
                m_Node = new OCClient((byte)nID, (ushort)nAddress, (ushort)nLength);
        }

        public void Setup(int nID, int nAddress, int nLength, bool bCNCMode)
        {
            if (nID < 1)
                return;
            if (nID == 1)
                m_Node = new OCServer((byte)nID, (ushort)nAddress, (ushort)nLength);
            else
                m_Node = new OCClient((byte)nID, (ushort)nAddress, (ushort)nLength);
        }

        /// <summary>
        /// Only this overload passes szIP through, so it is the only way to make the client resolve
        /// and bind a given host instead of the local host name.
        /// </summary>
        public void Setup(int nID, int nAddress, int nLength, bool bCNCMode, string szIP)
        {
            if (nID < 1)
                return;
            if (nID == 1)
                m_Node = new OCServer((byte)nID, (ushort)nAddress, (ushort)nLength);
            else
                m_Node = new OCClient((byte)nID, (ushort)nAddress, (ushort)nLength, bCNCMode, szIP);
        }

        public int ID()
        {
            if (m_Node != null)
                return m_Node.ID;
            return 0;
        }

        public int Address()
        {
            if (m_Node != null)
                return m_Node.Address;
            return 0;
        }

        public int Length()
        {
            if (m_Node != null)
                return m_Node.Length;
            return 0;
        }

        /// <summary>
        /// Same storage as SetR and GetR; the index addresses the node's 4096-entry register array
        /// directly, not relative to Address().
        /// </summary>
        public int this[int nIndex]
        {
            get
            {
                if (m_Node != null)
                    return m_Node[nIndex];
                return 0;
            }
            set
            {
                if (m_Node != null)
                    m_Node[nIndex] = value;
            }
        }

        public void SetR(int nIndex, int nValue)
        {
            if (m_Node != null)
                m_Node[nIndex] = nValue;
        }

        public int GetR(int nIndex)
        {
            if (m_Node != null)
                return m_Node[nIndex];
            return 0;
        }

        /// <summary>
        /// Bit n set means device n is ready; before any status message arrives, only the node's
        /// own bit is set.
        /// </summary>
        public uint ReadyStatus()
        {
            if (m_Node != null)
                return m_Node.ReadyStatus();
            return 0;
        }

        /// <summary>
        /// Returns the inverse of the ready mask with bit 0 cleared, so a device whose bit is clear
        /// in ReadyStatus reports as timed out.
        /// </summary>
        public uint TimeOutStatus()
        {
            if (m_Node != null)
                return m_Node.TimeOutStatus();
            return 0;
        }

        /// <summary>
        /// Does not clear m_Node, so getters keep returning the last values after Close.
        /// </summary>
        public void Close()
        {
            if (m_Node != null)

                m_Node.Close();
        }
    }

    /// <summary>
    /// Common state for both node roles: the configuration triple, the full register array that the
    /// peer reads and writes, a snapshot used for change detection, and the ready bitmask.
    /// </summary>
    internal class OCNode
    {
        protected const int m_nMax_Client = 30;
        protected const int m_nMax_ID = 32;
        protected const int m_nPort = 3333;
        protected const int m_nBoardcastPort = 33333;
        protected const int m_nTimeOutInterval = 1000;

        protected byte m_nID;               // 設備ID
        protected ushort m_nAddress;        // 區間記憶體起始位置
        protected ushort m_nLength;         // 區間記憶體長度

        /// <summary>
        /// Receive buffer reused for every read; each completed read is parsed as one message, so a
        /// message must arrive within a single read of at most 20 KB.
        /// </summary>
        protected byte[] m_Buffer = new byte[20 * 1024];
        /// <summary>
        /// Always 4096 entries, independent of m_nLength; the configured window is entries 0 to
        /// m_nLength-1.
        /// </summary>
        protected int[] m_PLC_R;                // 暫存器資料
        /// <summary>
        /// Last values sent to the peer for the window, compared entry by entry to decide which
        /// registers a CollectData reply includes.
        /// </summary>
        protected int[] m_nData;
        protected bool m_bShutdown;             // 關閉符號

        protected uint m_nReadySatus;           // 設備狀態, Bit = 0, TimeOut

        /// <summary>
        /// True until the first CollectData reply after start or reconnect, which then sends the
        /// whole window instead of only changes.
        /// </summary>
        protected bool m_bBootTime = true;

        protected System.Net.Sockets.Socket m_DebugBoardcastSocket;
        protected IPEndPoint m_DebugBoardcastIP;
        protected byte[] m_DebugBoardcastData;
        bool bConsoleOut = false;

        internal byte ID
        {
            get { return m_nID; }
        }

        internal ushort Address
        {
            get { return m_nAddress; }
        }

        internal ushort Length
        {
            get { return m_nLength; }
        }

        /// <summary>
        /// No range check beyond the array's own; an index outside 0 to 4095 throws
        /// IndexOutOfRangeException.
        /// </summary>
        internal int this[int nIndex]
        {
            get { return m_PLC_R[nIndex]; }
            set { m_PLC_R[nIndex] = value; }
        }

        /// <summary>
        /// Only sets the flag; callbacks check it to stop re-arming, and subclasses release their
        /// sockets and timers after calling this.
        /// </summary>
        internal virtual void Close()
        {
            m_bShutdown = true;
        }

        internal uint ReadyStatus()
        {
            return m_nReadySatus;
        }

        internal uint TimeOutStatus()
        {
            // Example: ready 0b1010 inverts to ...11110101, and clearing bit 0 gives ...11110100,
            // so devices 2 and 4 and above count as timed out, while bit 0 never does.
            return ~m_nReadySatus & ~(uint)0x1;
        }

        protected OCNode(byte nID, ushort nAddress, ushort nLength)
        {
            m_nID = nID;
            m_nAddress = nAddress;
            m_nLength = nLength;
            // Sized from the length, so CollectData can index it for i from 0 to m_nLength-1.
            m_nData = new int[m_nLength];
            // 設備ID = 1 保留為控制器連線設備
            m_PLC_R = new int[4 * 1024];
            // A uint shift uses only the low five bits of the count, so ID 3 gives 8, while ID 33
            // would set bit 1.
            m_nReadySatus = (uint)1 << nID;
        }

        /// <summary>
        /// Must run before DebugOut or either BoardcastDebugOut overload, since they send on this
        /// socket without checking it for null.
        /// </summary>
        protected void BoardcastDebugInit()
        {
            m_DebugBoardcastSocket = new System.Net.Sockets.Socket(AddressFamily.InterNetwork,
                                                                   SocketType.Dgram,
                                                                   ProtocolType.Udp);
            m_DebugBoardcastIP = new IPEndPoint(IPAddress.Broadcast, 44444);
            m_DebugBoardcastSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
            BoardcastDebugOut("BoardcastDebugInit");
        }

        /// <summary>
        /// bConsoleOut is never set true here, so messages go to the broadcast socket.
        /// </summary>
        protected void DebugOut(string szInfo)
        {
            if (bConsoleOut)
                ConsoleDebugOut(szInfo);
            else
                BoardcastDebugOut(szInfo);
        }

        protected void ConsoleDebugOut(string szInfo)
        {
            szInfo = "Server" + m_nID.ToString() + ":" + szInfo;
            System.Console.WriteLine(szInfo);
        }

        protected void BoardcastDebugOut(string szInfo)
        {
            szInfo = "      " + m_nID.ToString() + ":" + szInfo;
            m_DebugBoardcastData = Encoding.ASCII.GetBytes(szInfo);
            // Skips sending once Close has set the flag; the byte-array overload below has no such
            // check.
            if (!m_bShutdown) // if not close,然後送出
                m_DebugBoardcastSocket.SendTo(m_DebugBoardcastData, m_DebugBoardcastIP);
        }

        protected void BoardcastDebugOut(byte[] Info, int nSize)
        {
            m_DebugBoardcastSocket.SendTo(Info, nSize, SocketFlags.None, m_DebugBoardcastIP);
        }
    }

    /// <summary>
    /// Device side of the link: announces itself by UDP broadcast, accepts one TCP connection at a
    /// time on the fixed port, and serves that connection until it reads zero bytes or fails.
    /// </summary>
    internal class OCClient : OCNode
    {
        System.Threading.TimerCallback m_tmrBoardcastDelegate;
        System.Threading.Timer m_tmrBoardcast;

        System.Threading.TimerCallback m_tmrConnectDelegate;
        System.Threading.Timer m_tmrConnect;

        System.Net.Sockets.Socket m_BoardcastSocket;
        System.Net.Sockets.Socket m_ListenSocket;
        System.Net.IPEndPoint m_BoardcastIP;
        byte[] m_BoardcastData;
        long m_nReceiveTimeTick;
        bool m_bNetworkError;

        string m_szClientIP = "";

        /// <summary>
        /// Binds the listener first, then starts the broadcast timer (first tick immediately) and
        /// the 60 ms status check.
        /// </summary>
        internal OCClient(byte nID, ushort nAddress, ushort nLength)
            : base(nID, nAddress, nLength)
        {
            SetupListen();
            SetupBoardcast();
            SetupConnectTester();
        }

        internal OCClient(byte nID, ushort nAddress, ushort nLength, bool bCNCMode, string szIP)
            : base(nID, nAddress, nLength)
        {
            m_szClientIP = szIP;
            SetupListen();
            SetupBoardcast();
            SetupConnectTester();
        }

        ~OCClient()
        {
            Close();
        }

        /// <summary>
        /// The flag is set before the sockets close, so the accept callback that closing the
        /// listener completes returns without calling EndAccept.
        /// </summary>
        internal override void Close()
        {
            base.Close();
            if (m_tmrBoardcast != null)
                m_tmrBoardcast.Dispose();
            if (m_BoardcastSocket != null)
                m_BoardcastSocket.Close();
            if (m_tmrConnect != null)
                m_tmrConnect.Dispose();
            if (m_ListenSocket != null)
                m_ListenSocket.Close();
        }

        /// <summary>
        /// The announcement bytes are built once here; a changed ID, address or length is only
        /// broadcast after this runs again.
        /// </summary>
        void SetupBoardcast()
        {
            OCPDU Boardcast = new OCPDU();
            Boardcast.FunctionCode = OCPDU.EFunctionCode.Infomation;
            Boardcast.ID = m_nID;
            Boardcast.Address = m_nAddress;
            Boardcast.Length = m_nLength;
            m_BoardcastData = Boardcast.GetBytes();

            // 初始化廣播
            if (m_BoardcastSocket != null)
                m_BoardcastSocket.Close();
            m_BoardcastSocket = new System.Net.Sockets.Socket(AddressFamily.InterNetwork,
                                                              SocketType.Dgram,
                                                              ProtocolType.Udp);
            m_BoardcastIP = new IPEndPoint(IPAddress.Broadcast, m_nBoardcastPort);

            m_BoardcastSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);

            SetupBoardcastTimer();
        }

        void SetupBoardcastTimer()
        {
            if (m_tmrBoardcast != null)
                m_tmrBoardcast.Dispose();
            m_tmrBoardcastDelegate = new System.Threading.TimerCallback(BoardcastTimer_Tick);
            // Due time 0 fires the first tick at once, then every m_nTimeOutInterval (1000 ms).
            m_tmrBoardcast = new System.Threading.Timer(m_tmrBoardcastDelegate, null, 0, m_nTimeOutInterval);
        }

        /// <summary>
        /// Runs on a pool thread; a failed send sets m_bNetworkError, which the 60 ms tester turns
        /// into a ready-mask reset.
        /// </summary>
        void BoardcastTimer_Tick(object sender)
        {
            try
            {
                m_BoardcastSocket.SendTo(m_BoardcastData, m_BoardcastIP);
                m_bNetworkError = false;
            }
            catch
            {
                m_bNetworkError = true;
            }
        }

        /// <summary>
        /// An empty m_szClientIP resolves the local host name, otherwise the given host, and the
        /// listener binds the first IPv4 address found.
        /// </summary>
        void SetupListen()
        {
            IPHostEntry HostInfo = Dns.GetHostEntry(Dns.GetHostName());
            IPAddress[] Addresses = HostInfo.AddressList;

            if (m_szClientIP.Length == 0)
                HostInfo = Dns.GetHostEntry(Dns.GetHostName());
            else
                HostInfo = Dns.GetHostEntry(m_szClientIP);
            Addresses = HostInfo.AddressList;

            // 初始化監聽埠
            m_ListenSocket = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            m_ListenSocket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, 1);
            try
            {
                // If no IPv4 address exists, Array.Find yields null and the endpoint constructor
                // throws; the catch only prints it, so no connection can ever be accepted.
                m_ListenSocket.Bind(new IPEndPoint(Array.Find(Addresses, delegate(IPAddress a) { return a.AddressFamily == AddressFamily.InterNetwork; }), m_nPort));
                m_ListenSocket.Listen(10);
                m_ListenSocket.BeginAccept(new AsyncCallback(OnConnectRequest), m_ListenSocket);
            }
            catch (Exception e)
            {
                ConsoleDebugOut(e.ToString());
            }
        }

        void SetupConnectTester()
        {
            m_tmrConnectDelegate = new System.Threading.TimerCallback(m_tmrConnect_Tick);
            // Polls every 60 ms, starting at once.
            m_tmrConnect = new System.Threading.Timer(m_tmrConnectDelegate, null, 0, 60);
        }

        void m_tmrConnect_Tick(object sender)
        {
            // While broadcasts fail, the mask is repeatedly forced back to only this node's own
            // bit, dropping peer status from earlier status messages.
            if (m_bNetworkError)
            {
                m_nReadySatus = (uint)1 << m_nID;

            }
        }

        void OnConnectRequest(IAsyncResult ar)
        {
            // Stops broadcasting once a peer connects; no new accept is posted here, so a second
            // peer waits until the current one disconnects.
            if (m_bShutdown)
                return;
            // 關閉廣播
            m_tmrBoardcast.Dispose();
            m_bNetworkError = false;

            System.Net.Sockets.Socket sockListen = (System.Net.Sockets.Socket)ar.AsyncState;
            // 開始等待接收資料
            WaitRecieve(sockListen.EndAccept(ar));
        }

        void WaitRecieve(System.Net.Sockets.Socket sock)
        {
            // 接收訊號
            System.AsyncCallback ReceiveCallback = new System.AsyncCallback(OnReceivedData);
            // Posts one read at a time into the shared buffer; the next read is posted only after
            // the previous data has been processed.
            sock.BeginReceive(m_Buffer, 0, m_Buffer.Length, SocketFlags.None, ReceiveCallback, sock);
        }

        void OnReceivedData(IAsyncResult ar)
        {
            m_nReceiveTimeTick = System.DateTime.Now.Ticks;

            System.Net.Sockets.Socket sockClient = (System.Net.Sockets.Socket)ar.AsyncState;
            // 接收資料
            int nReadByte = 0;
            // A failed EndReceive, such as a reset connection, leaves nReadByte at 0 and takes the
            // disconnect path.
            try
            {
                nReadByte = sockClient.EndReceive(ar);
            }
            catch
            {
            }

            if (nReadByte > 0)
            {
                ProcessData(sockClient, m_Buffer, nReadByte);
                WaitRecieve(sockClient);
            }
            else
            {
                // Disconnect path: unless shutting down, it returns to the boot state so the next
                // peer gets a full snapshot, then resumes accepting and broadcasting.
                if (m_bShutdown)
                    return;
                m_nData = new int[m_nLength];
                m_bBootTime = true;
                m_nReadySatus = (uint)1 << m_nID;
                m_ListenSocket.BeginAccept(new AsyncCallback(OnConnectRequest), m_ListenSocket);
                SetupBoardcastTimer();
                SetupBoardcast();
            }
        }

        void ProcessData(System.Net.Sockets.Socket sock, byte[] Data, int nLength)
        {
            // Assumes the bytes of one read hold exactly one complete message.
            OCPDU Message = OCPDU.Parse(Data, nLength);
            switch (Message.FunctionCode)
            {
                case OCPDU.EFunctionCode.CollectData:
                    {
                        // The incoming request object is reused as the reply, with its register
                        // count cleared before registers are added.
                        Message.RegisterCount = 0;
                        // Example with address 100, length 3 and R = [5,6,7]: the first reply adds
                        // (100,5), (101,6) and (102,7); if R[1] then becomes 9, the next reply
                        // adds only (101,9).
                        if (m_bBootTime)
                        {
                            m_bBootTime = false;

                            for (ushort i = 0; i < m_nLength; i++)
                            {
                                m_nData[i] = m_PLC_R[i];
                                Message.PutRegister((ushort)(i + m_nAddress), m_PLC_R[i]);
                            }
                        }
                        else
                        {
                            for (ushort i = 0; i < m_nLength; i++)
                            {
                                if (m_nData[i] != m_PLC_R[i])
                                {
                                    m_nData[i] = m_PLC_R[i];
                                    Message.PutRegister((ushort)(i + m_nAddress), m_PLC_R[i]);
                                }
                            }
                        }
                        byte[] buffer = Message.GetBytes();
                        SendData(sock, buffer, buffer.Length);
                    }
                    break;


                case OCPDU.EFunctionCode.SendData:
                    {
                        // 更新Ｒ區暫存器資料
                        for (int i = 0; i < Message.RegisterCount; i++)
                        {
                            // Addresses index m_PLC_R directly without subtracting m_nAddress;
                            // those outside 0 to 4095 are skipped, but still counted in the reply.
                            int nRegAddress = (int)Message.DataAddress[i];
                            if (nRegAddress >= 0 && nRegAddress < m_PLC_R.Length)
                                m_PLC_R[nRegAddress] = Message.DataValue[i];
                        }

                        // 回復
                        OCPDU Response = new OCPDU();
                        // The acknowledgement carries only the function code, the ID and the count
                        // of registers received, with no data.
                        Response.FunctionCode = Message.FunctionCode;
                        Response.ID = Message.ID;
                        Response.RegisterCount = Message.RegisterCount;
                        byte[] buffer = Response.GetBytes();
                        SendData(sock, buffer, buffer.Length);
                    }
                    break;

                case OCPDU.EFunctionCode.ReadyStatus:
                    {
                        // Replaces the whole mask with the peer's value and echoes the received
                        // bytes back unchanged.
                        m_nReadySatus = Message.ReadyStatus;
                        SendData(sock, Data, nLength);
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns the number of bytes sent, or 0 when Send throws, so a broken connection is
        /// detected by the pending read, not by this method.
        /// </summary>
        private int SendData(System.Net.Sockets.Socket sock, byte[] Buffer, int nSize)
        {
            int nSend = 0;
            try
            {
                nSend = sock.Send(Buffer, nSize, SocketFlags.None);
            }
            catch
            {
                nSend = 0;
            }
            checkConnected(sock, nSend);
            return nSend;
        }

        private void checkConnected(Socket sock, int nReadByte)
        {
        }
    }
}
