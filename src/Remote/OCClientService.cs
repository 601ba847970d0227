/*
 * Wraps one TCP connection from the server to a single client node and sends that node the three
 * request packets of the exchange cycle. OCServer creates it with a socket that is already
 * connected and calls SetClient to record the node's ID. It then sends collect, merged-data and
 * ready-status requests in turn, and its receive callback clears Connected when the peer drops.
 * All sends are synchronous and their failures are swallowed, so a dead link shows up only through
 * Connected.
 */
using System;
using System.Net.Sockets;
using Calleno.OpenCNC.Threading;

namespace Calleno.MMICommon.Remote
{
    class OCClientService
    {
        private const int m_nMax_ID = 32;

        #region Fields

        private Socket m_Connection;
        private byte m_nID;
        private ushort m_nAddress;
        private ushort m_nLength;

        #endregion // Fields

        #region Properties

        /// <summary>
        /// Written by OCServer's receive callback as well as by Close; while it is false, every
        /// send method returns without sending.
        /// </summary>
        public bool Connected = false;

        #endregion // Properties

        #region Constructors and disposers

        internal OCClientService(Socket Connection)
        {
            m_Connection = Connection;
            Connected = true;
        }

        ~OCClientService()
        {
            Close();
        }

        internal void SetClient(byte nID, ushort nAddress, ushort nLength)
        {
            m_nID = nID;
            m_nAddress = nAddress;
            m_nLength = nLength;
        }
        #endregion // Constructors and disposers

        #region Callback

        internal byte ID
        {
            get { return m_nID; }
        }

        internal Socket Sock
        {
            get { return m_Connection; }
        }

        #endregion // Callback

        #region Methods

        internal void Close()
        {
            if (m_Connection != null) m_Connection.Close();
            m_Connection = null;
            Connected = false;
        }

        /// <summary>
        /// Only valid while the connection is open, since Close sets the socket to null; the text
        /// holds the remote address and port.
        /// </summary>
        internal string GetIP()
        {
            return m_Connection.RemoteEndPoint.ToString();
        }

        internal void Collect()
        {
            if (!Connected)
            {
                return;
            }

            OCPDU PDU = new OCPDU();
            PDU.FunctionCode = OCPDU.EFunctionCode.CollectData;
            PDU.ID = m_nID;
            PDU.isRequestPackage = true;

            byte[] d = PDU.GetBytes();
            SendData(d, d.Length);
        }

        /// <summary>
        /// Merges the registers of every slot from 1 to 31 except this client's own into one
        /// SendData request, so each client gets the other nodes' changes but never its own. The
        /// array must hold at least 32 entries, and filled slots need the DataAddress and DataValue
        /// arrays that Parse or TransToArray provide; slot 0 is never read.
        /// </summary>
        internal void SendData(OCPDU[] AllPDU)
        {
            if (!Connected)
            {
                return;
            }

            OCPDU PDU = new OCPDU();
            PDU.FunctionCode = OCPDU.EFunctionCode.SendData;
            PDU.ID = m_nID;
            PDU.isRequestPackage = true;

            for (int i = 1; i < m_nMax_ID; i++)
            {
                if (i != m_nID)
                {
                    if (AllPDU[i] != null)
                    {
                        for (int j = 0; j < AllPDU[i].RegisterCount; j++)
                        {
                            PDU.PutRegister(AllPDU[i].DataAddress[j], AllPDU[i].DataValue[j]);
                        }
                    }
                }
            }

            byte[] d = PDU.GetBytes();
            SendData(d, d.Length);
        }

        /// <summary>
        /// Writes the function code, ID and request flag into the caller's PDU, so a PDU shared
        /// across clients is left carrying the ID of the last client sent.
        /// </summary>
        internal void SendReadyStatus(OCPDU PDU)
        {
            if (!Connected)
            {
                return;
            }

            PDU.FunctionCode = OCPDU.EFunctionCode.ReadyStatus;
            PDU.ID = m_nID;
            PDU.isRequestPackage = true;
            byte[] d = PDU.GetBytes();
            SendData(d, d.Length);
        }

        /// <summary>
        /// Returns the number of bytes sent, or 0 when Send throws; the callers ignore this value.
        /// </summary>
        private int SendData(byte[] Buffer, int nSize)
        {
            int ret = 0;
            try
            {
                ret = m_Connection.Send(Buffer, nSize, SocketFlags.None);
            }
            catch
            {
                ret = 0;
            }
            return ret;
        }

        #endregion // Methods
    }
}
