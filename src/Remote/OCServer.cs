/*
 * Runs the server node that shares registers with up to 30 client nodes over TCP. One thread
 * listens for UDP Infomation broadcasts and connects back to each new sender. Another thread runs
 * a repeating cycle: ask every client for its changed registers while gathering the server's own,
 * wait until all answer or one second passes, push the merged changes to every client and apply
 * theirs locally, wait again, then send the ready bitmask. Replies arrive on asynchronous receive
 * callbacks that mark per-ID flags and can end a wait early. Joining and dropped clients are
 * staged in side lists under a lock on m_AddClientList and applied at the top of each pass.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Calleno.OpenCNC.Threading;

namespace Calleno.MMICommon.Remote
{
    internal class OCServer : OCNode
    {
        private const int m_nMax_ID = 32;

        /// <summary>
        /// The states follow the order of the cycle; None keeps the routine idle until the first
        /// client is added.
        /// </summary>
        private enum EServerStatus
        {
            None,
            CollectData,
            WaitCollectData,
            SendData,
            WaitSendData,
            SendReadyStatus,
        }

        #region Fields

        private bool m_bServerOn = true;
        private Socket m_ReceiveSocket = null;
        private MMI_Thread m_ReceiveClientIPThread;
        private MMI_Thread m_ServerRoutineThread;
        private EServerStatus m_ServerStatus = EServerStatus.None;
        private TcpClient m_client;

        #endregion // Fields

        #region Properties

        /// <summary>
        /// Indexed by node ID; true means no answer is pending. Slot 0 is unused and slot 1 belongs
        /// to the server itself.
        /// </summary>
        private bool[] m_bCollectState = new bool[m_nMax_ID];
        private bool[] m_bSendState = new bool[m_nMax_ID];
        private int m_nClientNum = 0;
        /// <summary>
        /// Holds the DateTime ticks, in 100 ns units, taken when a request round starts; the
        /// one-second timeouts are measured from it.
        /// </summary>
        private long m_RequestTimeTick = 0;

        /// <summary>
        /// Holds the latest collected packet per node ID, with slot 1 holding the server's own
        /// changes; it is emptied after each send round.
        /// </summary>
        OCPDU[] m_AllPDU = new OCPDU[m_nMax_ID];
        List<OCClientService> m_ClientList = new List<OCClientService>(m_nMax_ID - 2);
        List<OCClientService> m_AddClientList = new List<OCClientService>(m_nMax_ID - 2);
        List<OCClientService> m_DelClientList = new List<OCClientService>(m_nMax_ID - 2);
        /// <summary>
        /// Accumulates one ready bit per node across rounds and is sent to the clients as the
        /// ReadyStatus packet.
        /// </summary>
        OCPDU m_ReadyStatusPDU = new OCPDU();

        #endregion // Properties

        #region Constructors and disposers

        internal OCServer(byte nID, ushort nAddress, ushort nLength) : base(nID, nAddress, nLength)
        {
            // Every ID starts as answered, so IDs without a connected client never hold up
            // CheckCollectState or CheckSendState; only connected IDs are cleared each round.
            for (int i = 1; i < m_nMax_ID; i++)
            {
                m_bCollectState[i] = true;
                m_bSendState[i] = true;
            }

            m_ReceiveClientIPThread = new MMI_Thread(SetupReceiveClientIP);
            m_ReceiveClientIPThread.Priority = MMI_ThreadPriority.Normal;
            m_ReceiveClientIPThread.Start();

            m_ServerRoutineThread = new MMI_Thread(ServerRoutine);
            m_ServerRoutineThread.Priority = MMI_ThreadPriority.Normal;
            m_ServerRoutineThread.Start();
        }

        ~OCServer()
        {
            Close();
        }

        /// <summary>
        /// Clearing m_bServerOn lets ServerRoutine leave its loop on its next check; the listener
        /// thread is aborted because it may be blocked in ReceiveFrom.
        /// </summary>
        internal override void Close()
        {
            base.Close();

            m_bServerOn = false;
            m_ReceiveClientIPThread.Abort();
            m_ReceiveSocket.Close();
        }
        #endregion // Constructors and disposers

        #region Callback

        /// <summary>
        /// Connects back to the announced address on m_nPort. On failure it shows a message and
        /// returns null, and the caller then skips that announcement.
        /// </summary>
        internal Socket Connect(String szClientIP)
        {
            m_client = new TcpClient();
            m_client.Client.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, 1);
            try
            {
                m_client.Connect(szClientIP, m_nPort);
            }

            catch
            {
                ShowMessageBox.Show("Connect error! Please check client IP address.");
            }

            if (m_client.Client.Connected)
            {
                return m_client.Client;
            }

            return null;
        }
        #endregion // Callback

        #region Threads
        internal void ServerRoutine()
        {
            while (m_bServerOn)
            {
                // The staging lists let the listener and the receive callbacks change membership
                // without altering m_ClientList while this thread iterates it.
                lock (m_AddClientList)
                {
                    if (m_AddClientList.Count > 0)
                    {
                        foreach (OCClientService Client in m_AddClientList)
                        {
                            m_ClientList.Add(Client);
                        }
                        m_AddClientList.Clear();
                    }

                    if (m_DelClientList.Count > 0)
                    {
                        foreach (OCClientService Client in m_DelClientList)
                        {
                            m_ClientList.Remove(Client);
                        }
                        m_DelClientList.Clear();
                    }
                }

                if (m_ClientList.Count > 0)
                {
                    switch (m_ServerStatus)
                    {
                        case EServerStatus.CollectData:

                        #region CollectData
                        {
                            m_RequestTimeTick = DateTime.Now.Ticks;

                            // Slot 1 is the server's own entry and stays pending only while
                            // CollectMyDirtyData runs.
                            m_bCollectState[1] = false;

                            foreach (OCClientService Client in m_ClientList)
                            {
                                m_bCollectState[Client.ID] = false;
                                Client.Collect();
                            }
                            m_AllPDU[1] = CollectMyDirtyData();

                            m_bCollectState[1] = true;

                            // CheckCollectState advances only from WaitCollectData, so replies
                            // that arrived while the state was still CollectData did nothing.
                            // Calling it right after the switch closes a round in which every
                            // client has already answered.
                            m_ServerStatus = EServerStatus.WaitCollectData;

                            CheckCollectState();
                        }
                        break;

                        #endregion

                        case EServerStatus.WaitCollectData:

                        #region WaitCollectData
                        {
                            TimeSpan ts = new TimeSpan(DateTime.Now.Ticks - m_RequestTimeTick);

                            // After one second each silent client is treated as answered and its
                            // ready bit is cleared, so one dead node cannot stall the cycle.
                            if (ts.TotalMilliseconds > 1000)
                            {
                                foreach (OCClientService client in m_ClientList)
                                {
                                    if (!m_bCollectState[client.ID])
                                    {
                                        m_bCollectState[client.ID] = true;
                                        m_ReadyStatusPDU.SetTimeOutStatus(client.ID, true);
                                    }
                                }

                                m_ServerStatus = EServerStatus.SendData;
                            }
                            else
                            {
                                MMI_Thread.Sleep(1);
                            }
                        }
                        break;    

                        #endregion

                        case EServerStatus.SendData:

                        #region SendData
                        {
                            m_RequestTimeTick = DateTime.Now.Ticks;

                            m_bSendState[1] = false;

                            foreach (OCClientService Client in m_ClientList)
                            {
                                m_bSendState[Client.ID] = false;
                                // Each client receives the merged changes of all other slots,
                                // never its own slot.
                                Client.SendData(m_AllPDU);
                            }

                            UpdateDirtyDataToMe(m_AllPDU);

                            m_bSendState[1] = true;

                            m_ServerStatus = EServerStatus.WaitSendData;

                            CheckSendState();

                            // Emptying the slots means a client that misses the next collect round
                            // contributes nothing, instead of resending its old data.
                            for (int i = 1; i < m_nMax_ID; i++)
                            {
                                m_AllPDU[i] = null;
                            }
                        }
                        break;

                        #endregion

                        case EServerStatus.WaitSendData:

                        #region WaitSendData
                        {
                            TimeSpan ts = new TimeSpan(DateTime.Now.Ticks - m_RequestTimeTick);

                            if (ts.TotalMilliseconds > 1000)
                            {
                                foreach (OCClientService client in m_ClientList)
                                {
                                    if (!m_bSendState[client.ID])
                                    {
                                        m_bSendState[client.ID] = true;
                                        m_ReadyStatusPDU.SetTimeOutStatus(client.ID, true);
                                    }
                                }

                                m_ServerStatus = EServerStatus.SendReadyStatus;
                            }
                            else
                            {
                                MMI_Thread.Sleep(1);
                            }
                        }
                        break;   
                        #endregion

                        case EServerStatus.SendReadyStatus:

                        #region SendReadyStatus
                        {
                            // The state is set before sending, so the next pass starts a new
                            // collect round. The published mask reflects bits set by replies and
                            // cleared by timeouts; a bit stays set from an earlier round until
                            // that node times out.
                            m_ServerStatus = EServerStatus.CollectData;
                            m_nReadySatus = m_ReadyStatusPDU.ReadyStatus;

                            foreach (OCClientService client in m_ClientList)
                            {
                                client.SendReadyStatus(m_ReadyStatusPDU);
                            }
                        }
                        break;  
                            #endregion
                    }
                }
                else
                {
                    // With no clients yet, the loop polls slowly.
                    MMI_Thread.Sleep(100);
                }
            }
        }
        #endregion // Threads

        #region Methods

        /// <summary>
        /// Listens on the broadcast port for Infomation announcements until 30 clients are counted,
        /// which fills IDs 2 to 31 with the server at 1. ReceiveFrom overwrites ClientIPEnd with
        /// each sender's address, which is then used to connect back.
        /// </summary>
        private void SetupReceiveClientIP()
        {
            m_ReceiveSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            IPEndPoint ipUDP = new IPEndPoint(IPAddress.Any, m_nBoardcastPort);

            m_ReceiveSocket.Bind(ipUDP);
            EndPoint ClientIPEnd = ipUDP;

            byte[] Buffer = new byte[128];

            while (m_nClientNum < (m_nMax_ID - 2))
            {
                int nLength = m_ReceiveSocket.ReceiveFrom(Buffer, ref ClientIPEnd);
                OCPDU PDU = OCPDU.Parse(Buffer, nLength);

                if (PDU.FunctionCode == OCPDU.EFunctionCode.Infomation)
                {
                    if (!CheckConnect(PDU.ID))
                    {
                        string ClientIP = ((IPEndPoint)ClientIPEnd).Address.ToString();

                        Socket sock = Connect(ClientIP);

                        if (sock != null)
                        {
                            // Receiving starts before the client is staged, so a receive is
                            // already pending when the first collect request goes out.
                            WaitRecieve(sock);

                            OCClientService newClient = new OCClientService(sock);
                            // PDU.Address and PDU.Length were already range-checked by their
                            // setters during Parse.
                            newClient.SetClient(PDU.ID, PDU.Address, PDU.Length);

                            lock (m_AddClientList)
                            {
                                m_AddClientList.Add(newClient);
                            }
                            m_nClientNum++;

                            // Makes the next CollectMyDirtyData send every register, so a new
                            // client starts from a full copy.
                            m_bBootTime = true;

                            if (m_ServerStatus == EServerStatus.None)
                            {
                                m_ServerStatus = EServerStatus.CollectData;
                            }
                        }
                    }
                }
            }

            m_ReceiveSocket.Close();
        }

        /// <summary>
        /// Tells whether a live client already holds nID. A dead entry with that ID is dropped from
        /// the staging list at once or queued for removal from the main list, and the count is
        /// lowered so the ID can join again.
        /// </summary>
        private bool CheckConnect(int nID)
        {
            lock (m_AddClientList)
            {
                foreach (OCClientService Client in m_AddClientList)
                {
                    if (Client.ID == nID)
                    {
                        if (Client.Connected)
                        {
                            return true;
                        }
                        else
                        {
                            // Returning right after Remove keeps the foreach from going on over
                            // the changed list.
                            m_AddClientList.Remove(Client);
                            m_nClientNum--;
                            return false;
                        }
                    }
                }

                foreach (OCClientService Client in m_ClientList)
                {
                    if (Client.ID == nID)
                    {
                        if (Client.Connected)
                        {
                            return true;
                        }
                        else
                        {
                            m_DelClientList.Add(Client);
                            m_nClientNum--;
                            return false;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Each receive gets its own buffer sized like m_Buffer, passed with the socket as the
        /// callback state so the callback knows which connection the bytes came from.
        /// </summary>
        private void WaitRecieve(Socket sock)
        {
            AsyncCallback recieveData = new AsyncCallback(OnReceivedData);
            byte[] buffer = new byte[m_Buffer.Length];
            sock.BeginReceive(buffer, 0, buffer.Length, SocketFlags.None,
                recieveData, new KeyValuePair<Socket, byte[]>(sock, buffer));
        }

        private void OnReceivedData(IAsyncResult ar)
        {
            KeyValuePair<Socket, byte[]> state = (KeyValuePair<Socket, byte[]>)ar.AsyncState;
            Socket Client = state.Key;

            int nLength = 0;

            // A failed EndReceive leaves nLength at 0 and is handled the same way as the peer
            // closing the connection.
            try
            {
               nLength = Client.EndReceive(ar);
            }
            catch
            {
 
            }

            if (nLength > 0)
            {
                // Each completed receive is parsed as one packet before the next receive is
                // started.
                ProcessData(state.Value, nLength);
                WaitRecieve(Client);
            }
            else
            {
                lock (m_AddClientList)
                {
                    foreach (OCClientService Received_Client in m_ClientList)
                    {
                        if (Received_Client.Sock == Client)
                        {
                            // Marking the service disconnected turns its sends into no-ops and
                            // lets CheckConnect accept its ID again. The boot flag set below makes
                            // the server's next collect send all of its registers.
                            Received_Client.Connected = false;
                        }
                    }
                }
                Client.Close();
                m_bBootTime = true;
            }
        }

        /// <summary>
        /// Collect replies are stored by ID for the next send round, and send replies only
        /// acknowledge. Both kinds set the node's ready bit and may end the current wait; other
        /// codes are ignored.
        /// </summary>
        private void ProcessData(byte[] Data, Int32 nDataLength)
        {
            OCPDU PDU = OCPDU.Parse(Data, nDataLength);

            switch (PDU.FunctionCode)
            {
                default:

                    break;

                case OCPDU.EFunctionCode.CollectData:
                    {
                        m_AllPDU[PDU.ID] = PDU;
                        m_bCollectState[PDU.ID] = true;
                        m_ReadyStatusPDU.SetReadyStatus(PDU.ID, true);

                        CheckCollectState();
                    }
                    break;

                case OCPDU.EFunctionCode.SendData:
                    {
                        m_bSendState[PDU.ID] = true;
                        m_ReadyStatusPDU.SetReadyStatus(PDU.ID, true);

                        CheckSendState();
                    }
                    break;
            }
        }

        /// <summary>
        /// Ends the collect wait only when every ID from 1 to 31 has answered and the routine is
        /// actually waiting. It is called both from the routine thread and from the receive
        /// callbacks.
        /// </summary>
        private void CheckCollectState()
        {
            for (int i = 1; i < m_nMax_ID; i++)
            {
                if (!m_bCollectState[i])
                {
                    return;
                }
            }

            if (m_ServerStatus == EServerStatus.WaitCollectData)
            {
                m_ServerStatus = EServerStatus.SendData;
            }
        }

        private void CheckSendState()
        {
            for (int i = 1; i < m_nMax_ID; i++)
            {
                if (!m_bSendState[i])
                {
                    return;
                }
            }

            if (m_ServerStatus == EServerStatus.WaitSendData)
            {
                m_ServerStatus = EServerStatus.SendReadyStatus;
            }
        }

        /// <summary>
        /// Builds the server's own slot-1 contribution as a SendData PDU. At boot time all
        /// m_nLength registers are sent; otherwise only those differing from the copy in m_nData,
        /// which is updated as they are sent. Register i goes out under address m_nAddress + i, so
        /// 0x0400 + 3 gives 0x0403.
        /// </summary>
        private OCPDU CollectMyDirtyData()
        {
            OCPDU PDU = new OCPDU();
            PDU.ID = 1;
            PDU.FunctionCode = OCPDU.EFunctionCode.SendData;
            m_ReadyStatusPDU.SetReadyStatus(PDU.ID, true);

            if (m_bBootTime)
            {
                m_bBootTime = false;

                for (UInt16 i = 0; i < m_nLength; i++)
                {
                    m_nData[i] = m_PLC_R[i];
                    PDU.PutRegister((UInt16)(i + m_nAddress), m_PLC_R[i]);
                }
            }
            else
            {
                for (UInt16 i = 0; i < m_nLength; i++)
                {
                    if (m_nData[i] != m_PLC_R[i])
                    {
                        m_nData[i] = m_PLC_R[i];
                        PDU.PutRegister((UInt16)(i + m_nAddress), m_PLC_R[i]);
                    }
                }
            }
            // The merge in OCClientService.SendData reads the arrays, not the staging lists.
            PDU.TransToArray();
            return PDU;
        }

        /// <summary>
        /// Applies the other nodes' collected changes to m_PLC_R, skipping slot 1, which holds the
        /// server's own data; slots of clients that did not answer are null and skipped.
        /// </summary>
        private void UpdateDirtyDataToMe(OCPDU[] AllPDU)
        {
            m_ReadyStatusPDU.SetReadyStatus(1, true);

            for (int i = 2; i < m_nMax_ID; i++)
            {
                if (AllPDU[i] != null)
                {
                    // Takes the smaller of the count and the array length, and 0 for a null array,
                    // because a parsed SendData packet can carry a count without arrays.
                    int nCount = Math.Min((int)AllPDU[i].RegisterCount, AllPDU[i].DataAddress == null ? 0 : AllPDU[i].DataAddress.Length);
                    for (int j = 0; j < nCount; j++)
                    {
                        // Addresses above 0x0FFF are skipped; every other address indexes m_PLC_R
                        // directly.
                        if (AllPDU[i].DataAddress[j] > 0x0FFF)
                        {
                            continue;
                        }
                        m_PLC_R[AllPDU[i].DataAddress[j]] = AllPDU[i].DataValue[j];
                    }
                }
            }
        }

        #endregion // Methods
    }
}
