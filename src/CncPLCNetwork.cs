/*
 * Shares PLC R-register values among networked nodes over UDP multicast and tracks which peers are
 * still heard from. CncPLCNetwork reads its net ID and register range from CNC parameters,
 * resolves the host's first IPv4 address, and builds a sender and a receiver on port 11000. The
 * receiver binds and joins the group in its constructor, then ReceiveBroadcastMessages starts a
 * chain of asynchronous receives, each completed datagram parsed as XML before the next receive is
 * posted. Parsed packets write R registers and refresh per-ID last-seen times, which the 50 ms
 * receive timer checks to set timeout and connect bits in R512 and R513.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    public class CncPLCNetwork
    {
        int m_nNetID;
        int m_nStartRNo;
        int m_nRLength;
        CncPLCNetworkSend m_PLCSend;
        CncPLCNetworkReceive m_PLCReceive;
        TimerCallback m_SendTimerDelegate;
        Timer m_SendTimer;
        TimerCallback m_ReceiveTimerDelegate;
        Timer m_ReceiveTimer;
        IPAddress m_mcastAddress;
        string m_szLocalIPAddress;

        public CncPLCNetwork()
        {
            // Parameters 3236 to 3238 give the net ID, the first R number and the R length; a net
            // ID of 0 leaves networking off, with no sockets or timers created.
            m_nNetID = Cnc.Param[3236];
            m_nStartRNo = Cnc.Param[3237];
            m_nRLength = Cnc.Param[3238];
            if (m_nNetID == 0)
            {
                return;
            }

            m_mcastAddress = IPAddress.Parse("224.168.100.2");
            String strHostName = Dns.GetHostName();
            IPHostEntry ipEntry = Dns.GetHostEntry(strHostName);
            // Takes the first IPv4 entry of the host's address list, which is used both as the
            // bind address and as the interface for the multicast membership.
            m_szLocalIPAddress = Array.Find(ipEntry.AddressList, delegate(IPAddress a) { return a.AddressFamily == AddressFamily.InterNetwork; }).ToString();

            m_PLCSend = new CncPLCNetworkSend(m_nNetID,m_nStartRNo, m_nRLength, m_mcastAddress, 11000, m_szLocalIPAddress);
            m_PLCReceive = new CncPLCNetworkReceive(m_nNetID, m_nStartRNo, m_nRLength, m_mcastAddress, 11000, m_szLocalIPAddress);

            m_SendTimerDelegate = new TimerCallback(m_PLCSend.SendTimer_Tick);
            // The timers start at once, the send tick every 100 ms and the receive timeout check
            // every 50 ms, on thread-pool threads separate from the socket callbacks.
            m_SendTimer = new Timer(m_SendTimerDelegate, null, 0, 100);
            m_ReceiveTimerDelegate = new TimerCallback(m_PLCReceive.ReceiveTimer_Tick);
            m_ReceiveTimer = new Timer(m_ReceiveTimerDelegate, null, 0, 50);

            // Must run after the receiver's constructor has created and bound the socket, since it
            // only posts the first asynchronous receive.
            m_PLCReceive.ReceiveBroadcastMessages();

        }
        /// <summary>
        /// Disposes the timers when the object is collected, stopping further ticks.
        /// </summary>
        ~CncPLCNetwork()
        {
            if (m_SendTimer != null)
            {
                m_SendTimer.Dispose();
            }
            if (m_ReceiveTimer != null)
            {
                m_ReceiveTimer.Dispose();
            }

        }

    }

    public class CncPLCNetworkReceive
    {
        int m_nNetID;
        int m_nStartRNo;
        int m_nRLength;
        /// <summary>
        /// Last-heard time in DateTime ticks for each net ID 0 to 31, seeded with the construction
        /// time so no ID times out immediately.
        /// </summary>
        long[] m_nNetIDTime = new long[32];
        IPAddress m_mcastAddress;
        int m_nMcastReceivePort;
        byte[] m_bytes = new byte[60000];
        Socket m_mcastReceiveSocket;
        MulticastOption mcastOption;

        public CncPLCNetworkReceive(int nID, int nSNo, int nLength, IPAddress BroadAddress,
                    int nUsePort, string szLocalIP)
        {
            m_nNetID = nID;
            m_nStartRNo = nSNo;
            m_nRLength = nLength;
            m_nMcastReceivePort = nUsePort;
            m_mcastAddress = BroadAddress;
            for (int i = 0; i < 32; i++)
            {
                m_nNetIDTime[i] = DateTime.Now.Ticks;
            }
            StartMulticast(szLocalIP);

        }
        ~CncPLCNetworkReceive()
        {
            Socket s = m_mcastReceiveSocket;
        }

        public void ReceiveTimer_Tick(object sender)
        {
            long lCheckA;
            // Only IDs 1 to 30 are checked, so IDs 0 and 31 never get a timeout bit here.
            for (int i = 1; i < 31; i++)
            {
                lCheckA = DateTime.Now.Ticks - m_nNetIDTime[i];
                // 3000000 ticks of 100 ns each is 0.3 s, so a peer silent longer than that is
                // flagged on every 50 ms tick until it is heard again.
                if (lCheckA > 3000000)
                {
                    StatusUpdate(i, true);
                }
            }

        }
        public void ReceiveBroadcastMessages()
        {
            IPEndPoint ipEPSend = new IPEndPoint(m_mcastAddress, m_nMcastReceivePort);
            EndPoint remoteSendEP = (EndPoint)ipEPSend;
            IPEndPoint ipEP = new IPEndPoint(IPAddress.Any, 0);
            EndPoint remoteEP = (EndPoint)ipEP;
            try
            {
                // With net ID 0 no receive is posted, so ReceiveData never runs.
                if (m_nNetID != 0)
                {
                    m_mcastReceiveSocket.BeginReceiveFrom(m_bytes, 0, 60000, SocketFlags.None,
                                      ref remoteEP, new AsyncCallback(ReceiveData), m_mcastReceiveSocket);
                }
            }
            catch (Exception e2)
            {
                Console.WriteLine(e2.ToString());
            }
        }

        private void StatusUpdate(int nID, bool bTimeout)
        {
            int nRTimeOut = Cnc.PLC.RRegister[512];
            int nRConnect = Cnc.PLC.RRegister[513];
            // One bit per ID: for ID 3 the mask is 8, which is cleared in R513 and set in R512 on
            // timeout, and the reverse when heard.
            int nIDBit = (1 << nID);

            if (bTimeout == true)
            {
                nRConnect = nRConnect & (~nIDBit);
                nRTimeOut = nRTimeOut | nIDBit;
            }
            else
            {
                nRTimeOut = nRTimeOut & (~nIDBit);
                nRConnect = nRConnect | nIDBit;
            }
            // Both registers are read, changed and written back without locking, while the timer
            // thread and the socket callback can both call this.
            Cnc.PLC.RRegister[512] = nRTimeOut;
            Cnc.PLC.RRegister[513] = nRConnect;
        }

        private void ReceiveData(IAsyncResult iar)
        {
            try
            {
                IPEndPoint ipEPSend = new IPEndPoint(m_mcastAddress, m_nMcastReceivePort);
                IPEndPoint ipEP = new IPEndPoint(IPAddress.Any, 0);
                EndPoint remoteEP = (EndPoint)ipEP;
                Socket remote = (Socket)iar.AsyncState;
                int recv = remote.EndReceiveFrom(iar, ref remoteEP);
                // Only the received byte count is decoded, so leftover bytes from a longer earlier
                // datagram in the shared buffer are ignored.
                String stringData = System.Text.Encoding.ASCII.GetString(m_bytes, 0, recv);
                try
                {
                    PutRValue(stringData);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                }
                // Posting the next receive here keeps the chain going; any exception in the outer
                // block ends it silently.
                EndPoint remoteSendEP = (EndPoint)ipEP;
                if (this != null)
                {
                    m_mcastReceiveSocket.BeginReceiveFrom(m_bytes, 0, 60000, SocketFlags.None,
                                  ref remoteSendEP, new AsyncCallback(ReceiveData), m_mcastReceiveSocket);
                }
            }
            catch
            {
            }
        }
        private void StartMulticast(string szLocalIP)
        {
            try
            {
                m_mcastReceiveSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                IPAddress localIPAddr = IPAddress.Parse(szLocalIP);
                EndPoint ep = (EndPoint)new IPEndPoint(localIPAddr, m_nMcastReceivePort);
                m_mcastReceiveSocket.Bind(ep);
                // Joins the group on the local interface so datagrams sent to the multicast
                // address on this port reach the bound socket.
                mcastOption = new MulticastOption(m_mcastAddress, localIPAddr);
                m_mcastReceiveSocket.SetSocketOption(SocketOptionLevel.IP,
                          SocketOptionName.AddMembership,
                         mcastOption);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }
        private void PutRValue(string szXmlString)
        {

            int nStartId, nLength, nID;
            XmlTextReader tR = new XmlTextReader(new System.IO.StringReader(szXmlString));
            nID = 0;
            while (tR.Read())
            {
                switch (tR.NodeType)
                {
                    case XmlNodeType.Element:
                        if (tR.Name == "RegPacket")
                        {
                            while (tR.MoveToNextAttribute())
                            {
                                if (tR.Name == "ID")
                                {
                                    nID = Num.FastIntParse(tR.Value);
                                    // An ID outside 0 to 31 drops the whole packet before any
                                    // register is written.
                                    if (nID < 0 || nID >= m_nNetIDTime.Length)
                                    {
                                        tR.Close();
                                        return;
                                    }
                                    m_nNetIDTime[nID] = DateTime.Now.Ticks;
                                    // A packet carrying this node's own ID marks it connected and
                                    // is otherwise ignored, so its R values are never applied
                                    // locally.
                                    if (nID == m_nNetID)
                                    {
                                        StatusUpdate(nID, false);
                                        tR.Close();
                                        return;
                                    }
                                }

                            }
                        }
                        if (tR.Name == "R")
                        {
                            // A missing N leaves key 0, which the range check skips; a missing V
                            // writes 0 to the register.
                            int nKey = 0, nValue = 0;
                            while (tR.MoveToNextAttribute())
                            {
                                if (tR.Name == "N")
                                {
                                    nKey = Num.FastIntParse(tR.Value);

                                }
                                if (tR.Name == "V")
                                {
                                    nValue = Num.FastIntParse(tR.Value);
                                }
                            }
                            // R0 is never written; keys at or above the register array length are
                            // dropped.
                            if (nKey > 0 && nKey < Cnc.PLC.RRegister.Length)
                            {
                                Cnc.PLC.RRegister[nKey] = nValue;
                            }
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (tR.Name == "RegPacket")
                        {
                            tR.Close();
                            break;
                        }
                        break;
                }
            }
            tR.Close();
            // If no RegPacket ID was read, nID is still 0, so ID 0's time is refreshed and its
            // connect bit set.
            m_nNetIDTime[nID] = DateTime.Now.Ticks;
            StatusUpdate(nID, false);

        }


    }
}
