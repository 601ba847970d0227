/*
 * Encodes and decodes the packets exchanged between the server and its client nodes. Every packet
 * starts with a function-code byte and a node-ID byte, followed by little-endian fields.
 * Infomation carries an address and a length; CollectData and SendData carry a 2-byte register
 * count plus 6-byte records of a 2-byte address and a 4-byte signed value; ReadyStatus carries a
 * 4-byte bitmask. Outgoing registers are staged with PutRegister into lists that GetBytes writes
 * out, while Parse fills the DataAddress and DataValue arrays directly. TransToArray copies the
 * lists into those arrays, so both kinds of PDU can be read the same way.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Calleno.MMICommon.Remote
{
    class OCPDU
    {
        public enum EFunctionCode
        {
            Infomation  = 0x01,
            CollectData = 0x02,
            SendData    = 0x03,
            ReadyStatus = 0x04,
            ErrorCode   = 0x80,
        };
        public enum EPackType
        {
            Request,
            Resopnse,
            Error,
        };

        public EFunctionCode FunctionCode;
        /// <summary>
        /// Parallel arrays in which entry i of both forms one register; they are filled by Parse or
        /// TransToArray, never by PutRegister.
        /// </summary>
        public UInt16[] DataAddress;
        public int[] DataValue;
        public bool isRequestPackage;
        /// <summary>
        /// One bit per node ID; bit n set means node n answered in time.
        /// </summary>
        public UInt32 ReadyStatus;
        /// <summary>
        /// Holds the last buffer built by GetBytes; each call replaces it.
        /// </summary>
        private byte[] m_Data;
        /// <summary>
        /// Staging lists filled by PutRegister and read by GetBytes, GetDataBytes and TransToArray;
        /// m_nRegisterCount tracks their length.
        /// </summary>
        private List<UInt16> m_nTempDataAddress = new List<UInt16>();
        private List<Int32> m_nTempDataValue = new List<Int32>();

        private byte m_ID;
        public byte ID
        {
            get
            {
                return m_ID;
            }

            set
            {
                // Node IDs fit 0 to 31, the range of the ReadyStatus bits; larger values are
                // stored as 0 instead of being rejected.
                if (value > 31)
                {
                    m_ID = 0;
                }
                else
                {
                    m_ID = value;
                }
            }
        }

        private UInt16 m_nAddress;
        public UInt16 Address
        {
            get
            {
                return m_nAddress;
            }

            set
            {
                // Only register addresses from 0x0400 to 0x0FFF are kept; anything else is stored
                // as 0, which GetBytes then treats as no address and answers with a 2-byte
                // Infomation packet.
                if (value < 0x0400 || value > 0x0FFF)
                {
                    m_nAddress = 0x0000;
                }
                else
                {
                    m_nAddress = value;
                }
            }
        }
        
        private UInt16 m_nLength;
        public UInt16 Length
        {
            get
            {
                return m_nLength;
            }

            set
            {
                // Lengths above 3072 are stored as 0.
                if (value < 0 || value > 3072)
                {
                    m_nLength = 0x0000;
                }
                else
                {
                    m_nLength = value;
                }
            }
        }

        private UInt16 m_nRegisterCount;
        public UInt16 RegisterCount
        {
            get
            {
                return m_nRegisterCount;
            }

            set
            {
                // The cap applies only when the count is assigned through this setter, as Parse
                // does; PutRegister increments the backing field directly.
                if (value < 0 || value > 3072)
                {
                    m_nRegisterCount = 0x0000;
                }
                else
                {
                    m_nRegisterCount = value;
                }
            }
        }

        public OCPDU()
        {
        
        }

        /// <summary>
        /// Decodes one packet from the first nLength bytes of Buffer. Fields whose bytes are
        /// missing keep their defaults, and an unknown function code yields only the code and the
        /// ID.
        /// </summary>
        public static OCPDU Parse(byte[] Buffer, int nLength)
        {
            if (nLength < 2)
            {
                Exception ex = new Exception("PDU size < 2");
            }

            // Clips the length to the buffer, so the size checks below always stay inside it.
            nLength = Math.Min(nLength, Buffer.Length);

            OCPDU PDU = new OCPDU();

            PDU.FunctionCode = (EFunctionCode) Buffer[0];
            // Goes through the ID setter, so IDs above 31 arrive as 0.
            PDU.ID = Buffer[1];

            switch (PDU.FunctionCode)
            {
                case EFunctionCode.Infomation:
                    {
                        if (nLength >= 6)
                        {
                            // The low byte comes first: bytes 0x00 then 0x04 give address 0x0400.
                            PDU.Address = (UInt16)((Buffer[3] << 8) + Buffer[2]);
                            PDU.Length = (UInt16)((Buffer[5] << 8) + Buffer[4]);
                        }
                    }
                    break;

                case EFunctionCode.CollectData:
                    {
                        if (nLength >= 4)
                        {
                            PDU.RegisterCount = (UInt16)((Buffer[3] << 8) + Buffer[2]);

                            // Uses the smaller of the header count and the number of whole records
                            // present. 16 bytes give (16-4)/6 = 2 records, so a header count of 5
                            // becomes 2 while a header count of 1 stays 1. A trailing partial
                            // record is dropped by the integer division.
                            int RegisterCount = (nLength - 4) / 6;

                            if (RegisterCount != PDU.RegisterCount)
                            {
                                RegisterCount = Math.Min(RegisterCount, (int)PDU.RegisterCount);
                                PDU.RegisterCount = (UInt16)RegisterCount;
                            }

                            PDU.DataAddress = new UInt16[RegisterCount];
                            PDU.DataValue = new Int32[RegisterCount];

                            for (int i = 0; i < RegisterCount; i++)
                            {
                                // Record i starts at byte 4+6i: its address is in bytes 4+6i and
                                // 5+6i, and its value in bytes 6+6i to 9+6i, so record 1 uses
                                // bytes 10 to 15. Shifting the top byte into bit 24 lets negative
                                // values come back signed.
                                PDU.DataAddress[i] = (UInt16)((Buffer[4 + i * 6 + 1] << 8) + Buffer[4 + i * 6]);
                                PDU.DataValue[i] = (Buffer[6 + i * 6 + 3] << 24) + (Buffer[6 + i * 6 + 2] << 16) + (Buffer[6 + i * 6 + 1] << 8) + Buffer[6 + i * 6];
                            }
                        }
                    }
                    break;

                case EFunctionCode.SendData:
                    {
                        if (nLength >= 4)
                        {
                            PDU.RegisterCount = (UInt16)((Buffer[3] << 8) + Buffer[2]);
                        }
                        // Unlike CollectData, a 4-byte SendData packet keeps its header count and
                        // leaves the arrays null, so readers of the arrays must allow for null.
                        if (nLength > 4)
                        {
                            int RegisterCount = (nLength - 4) / 6;

                            if (RegisterCount != PDU.RegisterCount)
                            {
                                RegisterCount = Math.Min(RegisterCount, (int)PDU.RegisterCount);
                                PDU.RegisterCount = (UInt16)RegisterCount;
                            }

                            PDU.DataAddress = new UInt16[RegisterCount];
                            PDU.DataValue = new Int32[RegisterCount];

                            for (int i = 0; i < RegisterCount; i++)
                            {
                                PDU.DataAddress[i] = (UInt16)((Buffer[4 + i * 6 + 1] << 8) + Buffer[4 + i * 6]);
                                PDU.DataValue[i] = (Buffer[6 + i * 6 + 3] << 24) + (Buffer[6 + i * 6 + 2] << 16) + (Buffer[6 + i * 6 + 1] << 8) + Buffer[6 + i * 6];
                            }
                        }
                    }
                    break;

                case EFunctionCode.ReadyStatus:
                    if (nLength >= 6)
                    {
                        // Builds the bitmask low byte first, in the order GetBytes writes it.
                        PDU.ReadyStatus = (((UInt32)Buffer[5]) << 24) + (((UInt32)Buffer[4]) << 16) + (((UInt32)Buffer[3]) << 8) + ((UInt32)Buffer[2]); 
                    }
                    break;
            }

            return PDU;
        }

        /// <summary>
        /// Records one register in the staging lists and returns the new count; the arrays change
        /// only on a later TransToArray.
        /// </summary>
        public Int32 PutRegister(UInt16 nAddress, Int32 nValue)
        {
            if (nAddress > 0x0FFF)
            {
                Exception ex = new Exception();
            }

            m_nRegisterCount++;
            m_nTempDataAddress.Add(nAddress);
            m_nTempDataValue.Add(nValue);

            return m_nRegisterCount;
        }

        /// <summary>
        /// Resets only the staging lists and the count; DataAddress and DataValue keep their last
        /// contents.
        /// </summary>
        public void ClearData()
        {
            m_nRegisterCount = 0;
            m_nTempDataAddress.Clear();
            m_nTempDataValue.Clear();
        }

        /// <summary>
        /// Each branch sizes the buffer and fills the payload, and the two header bytes are written
        /// last for every code. BitConverter writes in host byte order, which matches the
        /// little-endian layout Parse reads on little-endian hosts.
        /// </summary>
        public byte[] GetBytes()
        {
            switch (FunctionCode)
            {
                case EFunctionCode.Infomation:
                    // Address is 0 whenever its setter rejected a value, so this chooses between a
                    // full 6-byte announcement and a bare 2-byte one.
                    if (Address > 0)
                    {
                        m_Data = new byte[6];
                        m_Data[2] = (byte)(Address & 0x00FF);
                        m_Data[3] = (byte)((Address & 0xFF00) >> 8);
                        m_Data[4] = (byte)(Length & 0x00FF);
                        m_Data[5] = (byte)((Length & 0xFF00) >> 8);
                    }
                    else
                    {
                        m_Data = new byte[2];
                    }
                    break;

                case EFunctionCode.CollectData:
                    // Three registers give 4 + 3*6 = 22 bytes. Without registers, a request is
                    // just the 2-byte header, while a reply carries an explicit count of 0 in 4
                    // bytes.
                    if (m_nRegisterCount > 0)
                    {
                        m_Data = new byte[4 + m_nRegisterCount * 6];
                        m_Data[2] = (byte)(m_nRegisterCount & 0x00FF);
                        m_Data[3] = (byte)((m_nRegisterCount & 0xFF00) >> 8);

                        int i = 0;
                        // Addresses and values are written in two passes over the parallel lists;
                        // this relies on both lists having the same length, which PutRegister
                        // keeps.
                        foreach (UInt16 DataAddress in m_nTempDataAddress)
                        {
                            byte[] DataAddressBytes = BitConverter.GetBytes(DataAddress);
                            m_Data[4 + i * 6] = DataAddressBytes[0];
                            m_Data[4 + i * 6 + 1] = DataAddressBytes[1];
                            i++;
                        }
                        i = 0;
                        foreach (Int32 DataValue in m_nTempDataValue)
                        {
                            byte[] DataValueBytes = BitConverter.GetBytes(DataValue);
                            m_Data[6 + i * 6] = DataValueBytes[0];
                            m_Data[6 + i * 6 + 1] = DataValueBytes[1];
                            m_Data[6 + i * 6 + 2] = DataValueBytes[2];
                            m_Data[6 + i * 6 + 3] = DataValueBytes[3];
                            i++;
                        }
                    }
                    else if (isRequestPackage)
                    {
                        m_Data = new byte[2];
                    }
                    else
                    {
                        m_Data = new byte[4];
                        m_Data[2] = 0;
                        m_Data[3] = 0;
                    }
                    break;
                case EFunctionCode.SendData:
                    // Only a request with staged registers carries records; a reply, or a request
                    // with nothing to send, is 4 bytes.
                    if (m_nRegisterCount > 0 && isRequestPackage)
                    {
                        m_Data = new byte[4 + m_nRegisterCount * 6];

                        int i = 0;
                        foreach (UInt16 DataAddress in m_nTempDataAddress)
                        {
                            byte[] DataAddressBytes = BitConverter.GetBytes(DataAddress);
                            m_Data[4 + i * 6] = DataAddressBytes[0];
                            m_Data[4 + i * 6 + 1] = DataAddressBytes[1];
                            i++;
                        }
                        i = 0;
                        foreach (Int32 DataValue in m_nTempDataValue)
                        {
                            byte[] DataValueBytes = BitConverter.GetBytes(DataValue);
                            m_Data[6 + i * 6] = DataValueBytes[0];
                            m_Data[6 + i * 6 + 1] = DataValueBytes[1];
                            m_Data[6 + i * 6 + 2] = DataValueBytes[2];
                            m_Data[6 + i * 6 + 3] = DataValueBytes[3];
                            i++;
                        }
                    }
                    else
                    {
                        m_Data = new byte[4];
                    }
                    // Written after sizing in both branches, so a 4-byte reply still reports the
                    // staged count.
                    m_Data[2] = (byte)(m_nRegisterCount & 0x00FF);
                    m_Data[3] = (byte)((m_nRegisterCount & 0xFF00) >> 8);
                    break;

                case EFunctionCode.ReadyStatus:
                    m_Data = new byte[6];
                    byte[] bValue = BitConverter.GetBytes(ReadyStatus);
                    m_Data[2] = bValue[0];
                    m_Data[3] = bValue[1];
                    m_Data[4] = bValue[2];
                    m_Data[5] = bValue[3];
                    break;
            }

            m_Data[0] = (byte)FunctionCode;
            m_Data[1] = m_ID;
            return m_Data;
        }

        /// <summary>
        /// Produces the same records as GetBytes without the 4-byte header, so record i starts at
        /// byte 6i and its value at byte 2+6i. Returns null when nothing is staged.
        /// </summary>
        public byte[] GetDataBytes()
        {
            byte[] Value = null;
            if (m_nRegisterCount > 0)
            {
                Value = new byte[m_nRegisterCount * 6];

                int i = 0;
                foreach (UInt16 DataAddress in m_nTempDataAddress)
                {
                    byte[] DataAddressBytes = BitConverter.GetBytes(DataAddress);
                    Value[i * 6] = DataAddressBytes[0];
                    Value[i * 6 + 1] = DataAddressBytes[1];
                    i++;
                }
                i = 0;
                foreach (Int32 DataValue in m_nTempDataValue)
                {
                    byte[] DataValueBytes = BitConverter.GetBytes(DataValue);
                    Value[2 + i * 6] = DataValueBytes[0];
                    Value[2 + i * 6 + 1] = DataValueBytes[1];
                    Value[2 + i * 6 + 2] = DataValueBytes[2];
                    Value[2 + i * 6 + 3] = DataValueBytes[3];
                    i++;
                }
            }
            return Value;
        }

        /// <summary>
        /// Must be called before a locally built PDU reaches code that reads DataAddress and
        /// DataValue, such as the merge in OCClientService.SendData.
        /// </summary>
        public void TransToArray()
        {
            DataAddress = new UInt16[m_nTempDataAddress.Count];
            DataValue = new Int32[m_nTempDataAddress.Count];

            int i = 0;
            foreach (UInt16 Address in m_nTempDataAddress)
            {
                DataAddress[i] = Address;
                i++;
            }
      
            i = 0;
            foreach (Int32 Value in m_nTempDataValue)
            {
                DataValue[i] = Value;
                i++;
            }
        }

        /// <summary>
        /// Tests bit nIndex of ReadyStatus; index 5 checks mask 0x20. nIndex should stay within 0
        /// to 31, since C# masks the shift count and 32 would test bit 0 again.
        /// </summary>
        public bool GetReadyStatus(int nIndex)
        {
            if ((ReadyStatus & (UInt32)(0x0001 << nIndex)) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public void SetReadyStatus(int nIndex, bool bValue)
        {
            if (bValue)
            {
                ReadyStatus |= (UInt32)(0x1 << nIndex);
            }
            else
            {
                // The complement clears only bit nIndex and keeps the other bits.
                ReadyStatus &= ~(UInt32)(0x1 << nIndex);
            }
        }

        /// <summary>
        /// A timeout is stored as the absence of the ready bit, so setting timeout to true clears
        /// that bit.
        /// </summary>
        public bool GetTimeOutStatus(int nIndex)
        {
            return !GetReadyStatus(nIndex);
        }

        public void SetTimeOutStatus(int nIndex, bool bValue)
        {
            SetReadyStatus(nIndex, !bValue);
        }

    }
}
