/*
 * Periodically reports a window of PLC R registers to a UDP multicast group as a short XML-style
 * ASCII packet, listing only registers whose value changed since the last report. The constructor
 * stores the window and group, zeroes a per-register copy of the last sent values and creates the
 * sending socket. Each SendTimer_Tick call then builds the packet from
 * Calleno.OpenCNC.Cnc.PLC.RRegister and sends it.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;

namespace Calleno.MMICommon
{
    public class CncPLCNetworkSend
    {
        int m_nNetID = 0;                // PLC network id
        int m_nStartRNo = 0;             // StartRNo
        int m_nRLength = 0;              // RLength
        /// <summary>
        /// Last value sent for each register in the window, indexed by register number minus
        /// m_nStartRNo; because it starts at zero, the first packet lists only non-zero registers.
        /// </summary>
        int[] m_nRValueBackup = null;    // RValueBackup
        IPAddress m_mcastAddress;        // BroadCast Address
        int m_nMcastSendPort;            // McastSendPort
        Socket m_mcastSendSocket;        // UDP 廣播 Socket

        // 建構函數
        public CncPLCNetworkSend(int nID, int nSNo, int nLength, IPAddress BroadAddress, int nUsePort, string szLocalIP)
        {
            m_nNetID = nID;
            m_nStartRNo = nSNo;
            m_nRLength = nLength;
            m_mcastAddress = BroadAddress;
            m_nMcastSendPort = nUsePort;
            m_nRValueBackup = new int[m_nRLength];

            // 將array 上 default value 設定為 0.
            for (int i = 0; i < m_nRLength; i++)
                m_nRValueBackup[i] = 0;

            // 因為需依據廣播Port及廣播Address來使用Socket Library函數就需加入廣播群
            JoinMulticastGroup(szLocalIP);
        }

        // 廣播Timer
        public void SendTimer_Tick(System.Object sender)
        {
            BroadcastMessage();
        }

        // 建立廣播的Socket
        private void JoinMulticastGroup(string szLocalIP)
        {
            try
            {
                // Create socket for sending to multicast
                this.m_mcastSendSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                IPAddress localIPAddress = IPAddress.Parse(szLocalIP);

                // bind to local endpoint 
                IPEndPoint IPLocal = new IPEndPoint(localIPAddress, 0);
                // Port 0 lets the system pick a free local port, while the given address fixes
                // which interface the datagrams leave from.
                this.m_mcastSendSocket.Bind(IPLocal);

                // Define an Multicast Option
                MulticastOption mcastOption = new MulticastOption(m_mcastAddress, localIPAddress);

                // Add this socket with Multicast Option
                m_mcastSendSocket.SetSocketOption(SocketOptionLevel.IP,
                      SocketOptionName.AddMembership, mcastOption);

            }
            catch (Exception e)
            {
                // On failure the error is only printed, and later sends then fail inside
                // BroadcastMessage, where they are caught.
                Console.WriteLine("\n" + e.ToString());
            }
        }

        // 廣播訊息
        private void BroadcastMessage()
        {
            try
            {
                // A zero network id or an empty window turns sending off entirely.
                if (m_nNetID != 0 && m_nRLength != 0)
                {
                    IPEndPoint groupEP = new IPEndPoint(m_mcastAddress, m_nMcastSendPort);
                    m_mcastSendSocket.SendTo(Encoding.ASCII.GetBytes(GetRValue()), groupEP);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("\n" + e.ToString());
            }
        }

        // 取得所有的R值做LOOP
        private string GetRValue()
        {
            int i = 0;
            string szRegPacket = "<RegPacket ID=\"" + m_nNetID.ToString() + "\">";
            for (i = m_nStartRNo; i < m_nStartRNo + m_nRLength; i++)
            {
                // Example: with m_nStartRNo 100 and m_nRLength 3, registers 100 to 102 are
                // compared with backup slots 0 to 2; if only R101 went from 0 to 5, the packet is
                // <RegPacket ID="n"><R N="101" V="5"/></RegPacket>, and the backup update below
                // keeps that change from being sent again.
                if (m_nRValueBackup[i - m_nStartRNo] != Calleno.OpenCNC.Cnc.PLC.RRegister[i])
                {
                    szRegPacket = szRegPacket + "<R N=\"" + i.ToString() + "\" V=\"" + Calleno.OpenCNC.Cnc.PLC.RRegister[i].ToString() + "\"/>";
                    m_nRValueBackup[i - m_nStartRNo] = Calleno.OpenCNC.Cnc.PLC.RRegister[i];
                }
            }
            // The closing tag is always added, so a tick with no changes still sends an empty
            // RegPacket.
            szRegPacket = szRegPacket + "</RegPacket>";
            return szRegPacket;
        }
    }
}
