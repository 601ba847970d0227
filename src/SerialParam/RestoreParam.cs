/*
 * Restores serial servo parameters from a binary backup file. The calls are meant to run in order:
 * isLegalFile checks that the file exists, checks its CRC, opens a reader on it, reads the header
 * and compares the 8-byte signature. CheckNumOfAxis compares the saved axis count with the current
 * count and lets the user confirm a mismatch. RestoreSerialParam reads every record, groups the
 * records by vendor and axis, writes them to the servos (converting between driver generations
 * where needed) and then saves the parameters for the listed vendors. The shared reader is closed
 * on a signature mismatch, when the user declines, or after the restore. Normal axes go through
 * NormalAxisServoAPI; other axis types go through IServoInfo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC.Threading;

namespace Calleno.MMICommon.SerialParam
{
    internal class RestoreParam : ISerialRestore
    {
        #region Private member variable
        private string m_szSourceFilePath = "";
        private FileStream m_InputStream;
        private BinaryReader m_BinReader;
        /// <summary>
        /// Header values: byte offset of the first record, the stride between records, the saved
        /// axis count and the total record count.
        /// </summary>
        private int m_nTotalHeaderSize;
        private int m_nParamSize;
        private int m_nNumOfAxis;
        private int m_nTotalNumOfParam;
        private IServoInfo m_AxisServoInfo;
        /// <summary>
        /// First 8 bytes of the backup file, compared against the caller's expected signature.
        /// </summary>
        private byte[] m_SerialBackupHeader = new byte[8];
        private SerialServoEnum.AxisType m_AxisType;
        #endregion // End Of Private member variable

        #region Interface
        public RestoreParam(SerialServoEnum.AxisType axis_type, string szSourceFilePath)
        {
            m_szSourceFilePath = szSourceFilePath;
            m_AxisServoInfo = Machine.SerialServo.GetServoInfo(axis_type);
            m_AxisType = axis_type;
            // Only the normal axis type is routed through NormalAxisServoAPI, so only that type
            // initializes it here.
            if (m_AxisType == SerialServoEnum.AxisType.AType_Normal)
                NormalAxisServoAPI.Initialize();
        }

        /// <summary>
        /// BackupFileHeader needs at least 8 bytes. A true result leaves the reader open and the
        /// header fields set, and the next two methods depend on both.
        /// </summary>
        public bool isLegalFile(byte[] BackupFileHeader)
        {
            if (!File.Exists(m_szSourceFilePath)) return false;
            if (!Tools.Disk.File.CheckCRC(m_szSourceFilePath)) return false;            
            GetHeaderValue();
            for (int i = 0; i < 8; ++i)
            {
                if (m_SerialBackupHeader[i] != BackupFileHeader[i])
                {
                    m_BinReader.Close();
                    return false;
                }
            }
            return true;
        }
                
        public bool CheckNumOfAxis()
        {
            // The axis list is refreshed before counting, so the comparison uses the current
            // configuration.
            m_AxisServoInfo.UpdateAllAxisList();
            if (m_nNumOfAxis == m_AxisServoInfo.GetNumOfSerialServo())
                return true;
            // On a count mismatch the user may still choose Yes to continue; choosing No closes
            // the reader.
            DialogResult szMessageResult = ShowMessageBox.Show(ResMap.Lookup("MMI::SerialServo::ConfirmRestoration"),"Hint", Frm_MMIMessageBox.InputButton.YesNo);
            if (szMessageResult == DialogResult.Yes)
                return true;
            m_BinReader.Close();
            return false;
        }

        /// <summary>
        /// Each record is reached by an absolute seek to TotalHeaderSize + i * ParamSize, so any
        /// bytes past the 21 read per record are skipped. For example, with a 24-byte header and a
        /// 32-byte stride, record 2 starts at 88.
        /// </summary>
        public void RestoreSerialParam(ref string szHintMsg)
        {
            Dictionary<string, List<SerialParamConverter.RestoreDataFormat>> allDatas = 
                new Dictionary<string, List<SerialParamConverter.RestoreDataFormat>>();
            int nData = m_nTotalHeaderSize;
            for (int i = 0; i < m_nTotalNumOfParam; ++i)
            {
                m_BinReader.BaseStream.Seek(nData, SeekOrigin.Begin);
                SerialParamConverter.RestoreDataFormat tmpData = new SerialParamConverter.RestoreDataFormat();
                tmpData.nPermission = m_BinReader.ReadByte();
                // The stored vendor ID is mapped through TransferTo_NewVendor before it is used in
                // the grouping key.
                tmpData.nVendorID = (int)(Machine.SerialServo.TransferTo_NewVendor((SerialServoEnum.EVendorID)m_BinReader.ReadInt32()));
                // Axis IDs are stored zero-based in the file and turned one-based here to match
                // the servo axis info.
                tmpData.nAxisID = m_BinReader.ReadInt32() + 1;
                tmpData.nParamNo = m_BinReader.ReadInt32();
                tmpData.nValue = m_BinReader.ReadInt64();
                // The key joins the vendor enum name and the axis ID, for example
                // "EVenID_Driver28_3"; RestoreParamToServo builds the same form from live axis
                // info.
                string szKey = ((SerialServoEnum.EVendorID)tmpData.nVendorID).ToString() + "_" + tmpData.nAxisID.ToString();
                if (allDatas.ContainsKey(szKey) == false)
                    allDatas.Add(szKey, new List<SerialParamConverter.RestoreDataFormat>());
                allDatas[szKey].Add(tmpData);
                nData = nData + m_nParamSize;
            }
            // The servos are written first and saved second; the reader is closed last.
            RestoreParamToServo(allDatas, ref szHintMsg);
            SaveSerialParamToServo();
            m_BinReader.Close();
        }
        #endregion // End Of Interface

        #region Private member function
        /// <summary>
        /// Header layout: an 8-byte signature at offset 0, then four little-endian Int32 values at
        /// offsets 8, 12, 16 and 20 (total header size, parameter size, axis count and total
        /// parameter count).
        /// </summary>
        private void GetHeaderValue()
        {
            m_InputStream = new FileStream(m_szSourceFilePath, FileMode.OpenOrCreate);
            m_BinReader = new BinaryReader(m_InputStream);
            m_BinReader.Read(m_SerialBackupHeader, 0, 8);
            m_nTotalHeaderSize = m_BinReader.ReadInt32();                                                                                   
            m_nParamSize = m_BinReader.ReadInt32();
            m_nNumOfAxis = m_BinReader.ReadInt32();
            m_nTotalNumOfParam = m_BinReader.ReadInt32();   
        }

        /// <summary>
        /// Driver22 and DriverR22 give 1, Driver28 and DriverR28 give 2, and any other vendor gives
        /// 0.
        /// </summary>
        private int GetGeneraion(SerialServoEnum.EVendorID eVendorID)
        {
            if (eVendorID == SerialServoEnum.EVendorID.EVenID_Driver22 ||
                eVendorID == SerialServoEnum.EVendorID.EVenID_DriverR22)
                return 1;
            if (eVendorID == SerialServoEnum.EVendorID.EVenID_Driver28 ||
                eVendorID == SerialServoEnum.EVendorID.EVenID_DriverR28)
                return 2;
            return 0;
        }

        private SerialParamConverter.EConvertStatus ConvertSerialParam(SerialServoEnum.EVendorID eOldVenderID,
                                                SerialServoEnum.EVendorID eNewVenderID,
                                                List<SerialParamConverter.RestoreDataFormat> dataList)
        {
            int nOldGen = GetGeneraion(eOldVenderID);
            int nNewGen = GetGeneraion(eNewVenderID);
            SerialParamConverter.ParamConverter paramConverter = new SerialParamConverter.ParamConverter();
            //V1 axis to V2 axis, change driver param make compatibility.
            return paramConverter.ConvertSerialParam(nOldGen, nNewGen, dataList);
        }

        /// <summary>
        /// When conversion succeeds, every record's vendor ID is rewritten to the new vendor, so
        /// the records are written as data for the driver now fitted.
        /// </summary>
        private SerialParamConverter.EConvertStatus Compatibility(SerialServoEnum.EVendorID eOldVenderID,
                                                SerialServoEnum.EVendorID eNewVenderID,
                                                List<SerialParamConverter.RestoreDataFormat> dataList)
        {
            SerialParamConverter.EConvertStatus status = ConvertSerialParam(eOldVenderID, eNewVenderID, dataList);
            if (status == SerialParamConverter.EConvertStatus.ESuccess)
            {
                int nTmpVendorID = (int)eNewVenderID;
                for (int i = 0; i < dataList.Count; ++i) dataList[i].nVendorID = nTmpVendorID;
            }
            return status;
        }

        /// <summary>
        /// Goes through the servos present now. Each servo looks up records under its current
        /// vendor and axis ID. If there are none, it tries the vendor that VendorID_V1toV2 maps it
        /// to and converts those records. For example, a Driver22 axis 2 with no
        /// "EVenID_Driver22_2" records uses "EVenID_Driver28_2" and converts them from generation 2
        /// to generation 1. A vendor that the mapping leaves unchanged finds the same missing key
        /// again and is skipped.
        /// </summary>
        private void RestoreParamToServo(Dictionary<string, List<SerialParamConverter.RestoreDataFormat>> allDatas,ref string szHintMsg)
        {
            Frm_ProgressBox ProgBar = new Frm_ProgressBox();
            int nCount = 0;
            for (int i = 0; i < GetNumOfSerialServo(); ++i)
            {
                Machine.SerialServo.AxisInfo tAxisInfo = GetAxisInfo(i);
                string szKey = ((SerialServoEnum.EVendorID)tAxisInfo.VendorID).ToString() + "_" + tAxisInfo.nAxisID.ToString();
                if (allDatas.ContainsKey(szKey) == false)
                {
                    szKey = ((SerialServoEnum.EVendorID)VendorID_V1toV2(tAxisInfo.VendorID)).ToString() + "_" + tAxisInfo.nAxisID.ToString();
                    if (allDatas.ContainsKey(szKey) == false) continue;

                    SerialParamConverter.EConvertStatus eStatus = Compatibility((SerialServoEnum.EVendorID)VendorID_V1toV2(tAxisInfo.VendorID), 
                                                                                    tAxisInfo.VendorID, allDatas[szKey]);
                    if(eStatus == SerialParamConverter.EConvertStatus.ESuccess)
                    {
                        szHintMsg += ((SerialServoEnum.EVendorID)tAxisInfo.VendorID).ToString() + 
                                        " Axis-" + Machine.Axis.GetName(tAxisInfo.nAxisID - 1) + " " +
                                        ResMap.Lookup("SerialDriveMsg::ConvertStatus::Success") + "\n\n";
                    }
                    else
                    {
                        szHintMsg += "ErrorCode : " + ((int)eStatus).ToString() + ", " +
                                        ((SerialServoEnum.EVendorID)tAxisInfo.VendorID).ToString() +
                                        " Axis-" + Machine.Axis.GetName(tAxisInfo.nAxisID - 1) +
                                        ResMap.Lookup("SerialDriveMsg::ConvertStatus::Fail") + "\n\n";
                        // A failed conversion adds an error line with the numeric status and skips
                        // this axis without writing any values.
                        continue;
                    }
                }
                for (int j = 0; j < allDatas[szKey].Count; ++j)
                {
                    SerialParamConverter.RestoreDataFormat tmpData = allDatas[szKey][j];
                    // Only records with a non-zero permission byte are written, but every record
                    // counts toward the progress.
                    if (tmpData.nPermission != 0)
                    {
                        // Convert.ToInt32 throws OverflowException when the stored 64-bit value
                        // lies outside the Int32 range.
                        ParamRestoreValue(tAxisInfo.nAxisID, tmpData.nParamNo, Convert.ToInt32(tmpData.nValue));
                        MMI_Thread.Sleep(20);
                    }
                    ++nCount;
                    string szProgress1 = ResMap.Lookup("MMI::SerialServo::RestoreInfo");
                    string szProgress2 = ResMap.Lookup("MMI::SerialServo::ProgressInfo");
                    String szProgress = szProgress1 + " " + nCount + "/" + m_nTotalNumOfParam + " " + szProgress2;
                    // Integer percentage: for example, 3 of 8 records gives 3 * 100 / 8 = 37.
                    ProgBar.Update(szProgress, (nCount) * 100 / m_nTotalNumOfParam);
                }                
            }
            ProgBar.Close();
        }
          
        /// <summary>
        /// This and the next helpers send normal axes to NormalAxisServoAPI and other axis types to
        /// the IServoInfo for the type.
        /// </summary>
        private int GetNumOfSerialServo()
        {
            if (m_AxisType == SerialServoEnum.AxisType.AType_Normal)
                return NormalAxisServoAPI.GetNumOfSerialServo();
            return m_AxisServoInfo.GetNumOfSerialServo();
        }

        private Machine.SerialServo.AxisInfo GetAxisInfo(int nIdx)
        {
            if (m_AxisType == SerialServoEnum.AxisType.AType_Normal)
                return NormalAxisServoAPI.GetAxisInfo(nIdx);
            return m_AxisServoInfo.GetAxisInfo(nIdx);
        }

        private void ParamRestoreValue(int nAxisID, int nParamNo, int nParamValue)
        {
            if (m_AxisType == SerialServoEnum.AxisType.AType_Normal)
                NormalAxisServoAPI.ParamRestoreValue(nAxisID, nParamNo, nParamValue);
            else
                m_AxisServoInfo.ParamRestoreValue(nAxisID, nParamNo, nParamValue);
        }

        /// <summary>
        /// Driver22 maps to Driver28 and DriverR22 maps to DriverR28; every other vendor is
        /// returned unchanged.
        /// </summary>
        private SerialServoEnum.EVendorID VendorID_V1toV2(SerialServoEnum.EVendorID vendorID)
        {
            switch (vendorID)
            {
                case SerialServoEnum.EVendorID.EVenID_Driver22:
                    return SerialServoEnum.EVendorID.EVenID_Driver28;
                case SerialServoEnum.EVendorID.EVenID_DriverR22:
                    return SerialServoEnum.EVendorID.EVenID_DriverR28;
                default:
                    return vendorID;
            }
        }

        private void SaveSerialParam(List<int> axisIDList)
        {
            if (m_AxisType == SerialServoEnum.AxisType.AType_Normal)
                NormalAxisServoAPI.SaveSerialParam(axisIDList);
            else
                m_AxisServoInfo.SaveSerialParam(axisIDList, false);
        }

        /// <summary>
        /// Collects the axis IDs of present servos whose vendor is in the listed set. The save call
        /// runs only when at least one axis matched.
        /// </summary>
        private void SaveSerialParamToServo()
        {
            List<int> axisIDList = new List<int>();
            for (int i = 0; i < GetNumOfSerialServo(); ++i)
            {
                Machine.SerialServo.AxisInfo tAxisInfo = GetAxisInfo(i);
                switch((SerialServoEnum.EVendorID)tAxisInfo.VendorID)
                {
                    case SerialServoEnum.EVendorID.EVenID_Driver22:
                    case SerialServoEnum.EVendorID.EVenID_Driver32:
                    case SerialServoEnum.EVendorID.EVenID_Driver52:
                    case SerialServoEnum.EVendorID.EVenID_Driver53:
                    case SerialServoEnum.EVendorID.EVenID_Driver81:
                    case SerialServoEnum.EVendorID.EVenID_Driver54:
                    case SerialServoEnum.EVendorID.EVenID_Driver55:
                        axisIDList.Add(tAxisInfo.nAxisID);
                        break;
                }                              
            }
            if(axisIDList.Count > 0)
                SaveSerialParam(axisIDList);
        }
        #endregion // End Of Private member function
    }
}
