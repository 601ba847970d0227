/*
 * Works out how one serial-servo axis type's parameters are backed up: the file name, the header
 * size, and which backup and restore classes to use. Each choice depends on the servo protocol and
 * the axis type. The E_SYN_MIII protocol with normal axes is handled separately throughout, with
 * its own name, a shorter header, and the M2 backup and restore classes. GetTotalParamCount adds
 * up the parameter titles of each servo's driver across all servos of the axis type.
 */
using Calleno.MMICommon.SerialParam;
using Calleno.OpenCNC;

using ParamEnum = Calleno.MMICommon.ParamEnum;

namespace Calleno.MMICommon
{
    /// <summary>
    /// The name, header size and servo interface are fixed in the constructor from the protocol at
    /// that moment. A later protocol change is not reflected.
    /// </summary>
    class SerialParamBackupInfo
    {
        #region Field
        const int M2_HEADER_SIZE = 12; //M2: HeaderSize(2Byte) + Count(8Byte) + BackupFileFlag(2Byte)
        const int HEADER_SIZE = 24; //HeaderSize(2Byte) + Count(8Byte) + BackupFileFlag(2Byte) + OldDataFlag(2Byte) + BackupTime(10Byte)
        /// <summary>
        /// One static array shared by all instances; the BackupFileHeader property returns this
        /// same array.
        /// </summary>
        static byte[] m_BackupFileHeader = { 0xFF, 0x1D, 0xDB, 0x07, 0x04, 0x1D, 0x00, 0x00 }; //FileDesp 1.00.024
        SerialServoEnum.AxisType m_AxisType;
        string m_szFileName = "";
        /// <summary>
        /// Either M2_HEADER_SIZE or HEADER_SIZE, set in InitSerialParamBackupInfo.
        /// </summary>
        int m_nHeaderSize;
        IServoInfo m_AxisServoInfo;
        #endregion

        #region Constructor
        public SerialParamBackupInfo(SerialServoEnum.AxisType SerialAxisType)
        {
            m_AxisType = SerialAxisType;
            InitSerialParamBackupInfo();
        }
        #endregion

        #region Propertys

        /// <summary>
        /// Serial Backup File Header
        /// </summary>
        public byte[] BackupFileHeader
        {
            get { return m_BackupFileHeader; }
        }

        /// <summary>
        /// Backup file name with ext.
        /// </summary>
        public string szBackupFileName
        {
            get { return m_szFileName; }
        }
        /// <summary>
        /// Header Size of Serial File Data.
        /// </summary>
        public int nHeaderSize
        {
            get { return m_nHeaderSize; }
        }
        #endregion

        #region Method

        /// <summary>
        /// Never returns null. E_SYN_MIII with normal axes gets the M2 backup, and every other
        /// combination gets the general one.
        /// </summary>
        public ISerialBackup GetSerialBackupAction()
        {
            ISerialBackup SerialBackupAction = null;

            if (Machine.SerialServo.Protocol == SerialServoEnum.EProtocol.E_SYN_MIII && m_AxisType == SerialServoEnum.AxisType.NorAxis)
            {
                SerialBackupAction = new BackupM2Param();
            }
            else
            {
                SerialBackupAction = new BackupParam();
            }

            return SerialBackupAction;
        }

        /// <summary>
        /// Returns null for any protocol outside the four listed. Under E_SYN_MIII only normal axes
        /// use the M2 restore. Other axis types, and the other three protocols, use RestoreParam
        /// with the axis type.
        /// </summary>
        public ISerialRestore GetSerialRestoreAction(string szRestoreFilePath)
        {
            ISerialRestore SerialRestoreAction = null;
            switch (Machine.SerialServo.Protocol)
            {
                case SerialServoEnum.EProtocol.E_SYN_MIII:
                    if (m_AxisType == SerialServoEnum.AxisType.NorAxis)
                    {
                        SerialRestoreAction = new RestoreM2Param(szRestoreFilePath);
                    }
                    else
                    {
                        SerialRestoreAction = new RestoreParam(m_AxisType, szRestoreFilePath);
                    }
                    break;
                case SerialServoEnum.EProtocol.E_SYN_MIIPLUS:
                case SerialServoEnum.EProtocol.ECAT_SYN_MIII:
                case SerialServoEnum.EProtocol.ECAT_SYN_MIIPLUS:
                    SerialRestoreAction = new RestoreParam(m_AxisType, szRestoreFilePath);
                    break;
            }

            return SerialRestoreAction;
        }
        /// <summary>
        /// Counts parameter titles, not servos: each servo's driver is found by vendor ID and its
        /// full title list is added. Servos with no known driver add nothing, so two servos with 50
        /// and 30 titles plus one unknown vendor give 80.
        /// </summary>
        public int GetTotalParamCount()
        {
            int nTotalParamCount = 0;
            if (m_AxisType == SerialServoEnum.AxisType.NorAxis)
            {
                // Normal axes are enumerated through NormalAxisServoAPI; other types go through
                // the servo interface kept from the constructor.
                nTotalParamCount = NormalAxisServoAPI.GetNumOfSerialServo();
            }
            else
            {
                nTotalParamCount = m_AxisServoInfo.GetNumOfSerialServo();
            }

            int totalCount = 0;
            for (int i = 0; i < nTotalParamCount; i++)
            {
                Machine.SerialServo.AxisInfo info;
                if (m_AxisType == SerialServoEnum.AxisType.NorAxis)
                {
                    info = NormalAxisServoAPI.GetAxisInfo(i);
                }
                else
                {
                    info = m_AxisServoInfo.GetAxisInfo(i);
                }

                SerialParamSchemaList driver = DriverInfoAPI.GetDriverInfoByVendorID(m_AxisType, info.VendorID);

                if (driver != null)
                {
                    int count = driver.GetAllParamTitleList().Count;
                    totalCount += count;
                }
            }

            return totalCount;
        }
        #endregion
        #region Private Method
        private void InitSerialParamBackupInfo()
        {
            // The file name is set first; it reads only the protocol and the axis type, not the
            // servo interface.
            InitBackupFileName();
            m_AxisServoInfo = Machine.SerialServo.GetServoInfo(m_AxisType);

            //根據Axis的類型給予HEADER_SIZE
            if (Machine.SerialServo.Protocol == SerialServoEnum.EProtocol.E_SYN_MIII && m_AxisType == SerialServoEnum.AxisType.NorAxis)
            {
                m_nHeaderSize = M2_HEADER_SIZE;
            }
            else
            {
                m_nHeaderSize = HEADER_SIZE;
            }
        }
        /// <summary>
        /// The name is the protocol enum's name, an underscore, then the type suffix; for example
        /// E_SYN_MIIPLUS with SPLCA_Axis gives "E_SYN_MIIPLUS_SPLCA_SerialParam". Under E_SYN_MIII
        /// only non-normal axes get this form. For the two ECAT protocols only NorAxis and Ecat_NAx
        /// are named. Other axis types there, and any other protocol, keep the empty name.
        /// </summary>
        private void InitBackupFileName()
        {
            switch (Machine.SerialServo.Protocol)
            {
                case SerialServoEnum.EProtocol.E_SYN_MIII:
                    if (m_AxisType == SerialServoEnum.AxisType.NorAxis)
                    {
                        m_szFileName = "TunningParam";
                    }
                    else
                    {
                        m_szFileName = Machine.SerialServo.Protocol + "_" + GetFilenameFormat();
                    }
                    break;
                case SerialServoEnum.EProtocol.E_SYN_MIIPLUS:
                    m_szFileName = Machine.SerialServo.Protocol + "_" + GetFilenameFormat();
                    break;
                case SerialServoEnum.EProtocol.ECAT_SYN_MIII:
                case SerialServoEnum.EProtocol.ECAT_SYN_MIIPLUS:
                    if (m_AxisType == SerialServoEnum.AxisType.NorAxis || m_AxisType == SerialServoEnum.AxisType.Ecat_NAx)
                    {
                        m_szFileName = Machine.SerialServo.Protocol + "_" + GetFilenameFormat();
                    }
                    break;
            }
        }
        /// <summary>
        /// An axis type outside the four listed gives an empty suffix, so the name ends in "_".
        /// </summary>
        private string GetFilenameFormat()
        {
            string szTypeFormat = "";
            switch (m_AxisType)
            {
                case SerialServoEnum.AxisType.NorAxis: szTypeFormat = "SerialParam"; break;
                case SerialServoEnum.AxisType.Ecat_NAx: szTypeFormat = "AxSpd_SerialParam"; break;
                case SerialServoEnum.AxisType.SPLCA_Axis: szTypeFormat = "SPLCA_SerialParam"; break;
                case SerialServoEnum.AxisType.ROT_Axis: szTypeFormat = "Rot_SerialParam"; break;
            }
            return szTypeFormat;
        }

        #endregion
    }
}
