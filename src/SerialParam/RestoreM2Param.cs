/*
 * Restores servo parameters from a binary backup file to the machine's serial servos. The public
 * methods depend on being called in order: isLegalFile opens the file and loads its 8-byte header,
 * record count and trailing version and axis count; CheckNumOfAxis uses those loaded values; and
 * RestoreSerialParam reads the records through the same open reader. The reader is closed when a
 * check rejects the file or when the restore ends. RestoreSerialParam groups the fixed-size
 * records by vendor and axis and writes each group to the matching servo. A group saved under the
 * vendor's other generation is first converted through ParamConverter.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using SerialParamConverter;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Threading;

namespace Calleno.MMICommon.SerialParam
{
    class RestoreM2Param : ISerialRestore
    {
        #region --- static property ---
        /// <summary>
        /// The version and axis count are the file's last 8 bytes: two Int32 values read starting 8
        /// bytes before the end.
        /// </summary>
        const int INDEX_VERSION = -8;
        /// <summary>
        /// Records begin after the 8-byte header and the Int32 record count: 8 + 4 = 12.
        /// </summary>
        const int INDEX_START_OF_PARAM = 12;
        /// <summary>
        /// Only a file whose trailing version equals this value has its axis count checked.
        /// </summary>
        const int VERSION = 999;
        #endregion

        #region --- Private property ---
        string m_szSourceFilePath;
        FileStream m_InputStream;
        BinaryReader m_BinReader;

        int m_nTotalNumOfParam;
        int m_nVersion;
        int m_nNumOfAxis;

        /// <summary>
        /// Filled from the first 8 bytes of the file and compared byte by byte with the caller's
        /// expected header.
        /// </summary>
        byte[] m_SerialBackupHeader = new byte[8];
        #endregion

        #region --- public method ---

        //- constructor -
        public RestoreM2Param(string szSourceFilePath)
        {
            m_szSourceFilePath = szSourceFilePath;
            NormalAxisServoAPI.Initialize();
        }

        public bool isLegalFile(byte[] BackupFileHeader)
        {
            do
            {
                // A missing file is rejected before anything is opened.
                if (!File.Exists(m_szSourceFilePath))
                {
                    break;
                }

                // Opens the reader and loads the header, record count, version and axis count in
                // one pass.
                GetHeaderValue();

                // BackupFileHeader must hold at least 8 bytes. A mismatch closes the reader, and a
                // match leaves it open for the following calls.
                for (int index = 0; index < 8; index++)
                {
                    if (m_SerialBackupHeader[index] != BackupFileHeader[index])
                    {
                        m_BinReader.Close();
                        return false;
                    }
                }
                return true;

            } while (false);
            return false;
        }

        public bool CheckNumOfAxis()
        {
            // A file with any other version passes without an axis check.
            if (m_nVersion != VERSION)
            {
                return true;
            }

            if (m_nNumOfAxis == NormalAxisServoAPI.GetNumOfSerialServo())
            {
                return true;
            }

            // On a mismatch the operator decides; answering No closes the reader and rejects the
            // restore.
            DialogResult tConfirmResult = ShowMessageBox.Show(ResMap.Lookup("MMI::SerialServo::ConfirmRestoration"), "Hint"
                                                 , Frm_MMIMessageBox.InputButton.YesNo);
            if (tConfirmResult == DialogResult.Yes)
            {
                return true;
            }
            m_BinReader.Close();
            return false;
        }

        public void RestoreSerialParam(ref string szHintMsg)
        {
            Dictionary<string, List<RestoreDataFormat>> AllParamData = new Dictionary<string, List<RestoreDataFormat>>();
            // Skips the header; GetHeaderValue left the reader at the end of the file after
            // reading the trailer.
            m_BinReader.BaseStream.Seek(INDEX_START_OF_PARAM, SeekOrigin.Begin);
            //--- Set Read Value ----
            for (int i = 0; i < m_nTotalNumOfParam; i++)
            {
                RestoreDataFormat _RestoreData = new RestoreDataFormat();
                // Each record is 1 + 4 + 2 + 4 + 4 + 8 = 23 bytes, read field by field in this
                // order.
                _RestoreData.nPermission = m_BinReader.ReadByte();
                // The stored vendor ID is mapped to the current vendor numbering as it is read.
                _RestoreData.nVendorID = (int)Machine.SerialServo.TransferTo_NewVendor((SerialServoEnum.EVendorID)m_BinReader.ReadInt32());
                _RestoreData.nAxisID = PortIDtoAxisID(m_BinReader.ReadInt16());
                // The stored parameter number is offset by 8 * 1024, so a stored 8200 becomes 8.
                _RestoreData.nParamNo = m_BinReader.ReadInt32() - 8 * 1024;
                m_BinReader.ReadInt32();  // size
                _RestoreData.nValue = m_BinReader.ReadInt64();

                // Records are grouped by vendor name and axis ID joined with an underscore;
                // RestoreParamToServo builds the same key from each servo's axis info.
                string szPair = String.Concat((SerialServoEnum.EVendorID)_RestoreData.nVendorID, "_", _RestoreData.nAxisID);
                if (!AllParamData.ContainsKey(szPair))
                {
                    AllParamData.Add(szPair, new List<RestoreDataFormat>());
                }
                AllParamData[szPair].Add(_RestoreData);
            }
            RestoreParamToServo(AllParamData, ref szHintMsg);

            // Runs only after every group has been written.
            SaveSerialParamToServo();
            m_BinReader.Close();
        }

        #endregion
        #region --- private method ---

        //- Special Recovery ---
        private SerialServoEnum.EVendorID VendorID_V1toV2(SerialServoEnum.EVendorID vendorID)
        {
            switch (vendorID)
            {
                case SerialServoEnum.EVendorID.Calleno_FAGOR_5oV:
                    return SerialServoEnum.EVendorID.Calleno_Fagor;

                case SerialServoEnum.EVendorID.Calleno_YaskawaSigmaII:
                    return SerialServoEnum.EVendorID.Calleno_YaskawaSigmaII_PA;

                default:
                    return vendorID;
            }
        }

        private int PortIDtoAxisID(int nPortID)
        {
            // Searches the first 18 entries of AxisCorrespond for the port and returns the 1-based
            // position; a port that is not found gives axis 0.
            for (int i = 0; i < 18; i++)
            {
                if (Machine.Param.AxisCorrespond[i] == nPortID)
                {
                    return (i + 1);
                }
            }
            return 0;
        }

        private void GetHeaderValue()
        {
            m_InputStream = new FileStream(m_szSourceFilePath,
                                                    FileMode.OpenOrCreate);
            m_BinReader = new BinaryReader(m_InputStream);

            m_BinReader.Read(m_SerialBackupHeader, 0, (int)m_SerialBackupHeader.Length);
            m_nTotalNumOfParam = m_BinReader.ReadInt32();

            m_BinReader.BaseStream.Seek(INDEX_VERSION, SeekOrigin.End);
            m_nVersion = m_BinReader.ReadInt32();
            m_nNumOfAxis = m_BinReader.ReadInt32();
        }

        private int GetGeneraion(SerialServoEnum.EVendorID eVendorID)
        {
            // Vendors that VendorID_V1toV2 maps from are generation 1 and their targets are
            // generation 2; any other vendor is 0.
            switch (eVendorID)
            {
                case SerialServoEnum.EVendorID.Calleno_FAGOR_5oV:
                case SerialServoEnum.EVendorID.Calleno_YaskawaSigmaII:
                    {
                        return 1;
                    }

                case SerialServoEnum.EVendorID.Calleno_Fagor:
                case SerialServoEnum.EVendorID.Calleno_YaskawaSigmaII_PA:
                    {
                        return 2;
                    }

                default:
                    {
                        return 0;
                    }
            }
        }

        private EConvertStatus ConvertSerialParam(SerialServoEnum.EVendorID eOldVenderID, SerialServoEnum.EVendorID eNewVenderID,
                                                     List<RestoreDataFormat> dataList)
        {
            int oldGeneration = GetGeneraion(eOldVenderID);
            int newGeneration = GetGeneraion(eNewVenderID);

            ParamConverter Convert = new ParamConverter();
            return Convert.ConvertSerialParam(oldGeneration, newGeneration, dataList);
        }

        /// <summary>
        /// if file miss some param of servo, Check same parama of other Ver.
        /// </summary>
        /// <param name="eOldVenderID"></param>
        /// <param name="eNewVenderID"></param>
        /// <param name="dataList"></param>
        /// <returns></returns>
        private EConvertStatus Compatibility(SerialServoEnum.EVendorID eOldVenderID, SerialServoEnum.EVendorID eNewVenderID,
                                                     List<RestoreDataFormat> dataList)
        {
            EConvertStatus retParamStatus = ConvertSerialParam(eOldVenderID, eNewVenderID, dataList);

            // Only a successful conversion relabels the records with the servo's vendor; on
            // failure the list keeps its old vendor and is not restored.
            if (retParamStatus == EConvertStatus.Success)
            {
                int nVID = (int)eNewVenderID;
                for (int index = 0; index < dataList.Count; index++)
                {
                    dataList[index].nVendorID = nVID;
                }
            }

            return retParamStatus;
        }

        private void RestoreParamToServo(Dictionary<string, List<RestoreDataFormat>> allDatas, ref string szHintMsg)
        {
            Frm_ProgressBox _frmProgressBox = new Frm_ProgressBox();
            int nReadIndex = 0;
            // servo of MMI
            for (int index_servo = 0; index_servo < NormalAxisServoAPI.GetNumOfSerialServo(); index_servo++)
            {
                Machine.SerialServo.AxisInfo tmpAxisInfo = NormalAxisServoAPI.GetAxisInfo(index_servo);
                //--- Format "Vendor_ID" + "_" + "AxisID" ---
                string szPair = String.Concat(tmpAxisInfo.VendorID, "_", tmpAxisInfo.nAxisID);

                //-- No Data belong to current Servo , then do Compatibility
                if (!allDatas.ContainsKey(szPair))
                {
                    // Falls back to records stored under the vendor that VendorID_V1toV2 maps the
                    // servo's vendor to. A vendor it does not map gives the same key again, so
                    // that servo is skipped.
                    szPair = String.Concat(VendorID_V1toV2(tmpAxisInfo.VendorID), "_", tmpAxisInfo.nAxisID);

                    if (!allDatas.ContainsKey(szPair))
                    {
                        continue;
                    }

                    // The group is converted in place, from the mapped vendor's generation to the
                    // servo's, before it is written.
                    EConvertStatus eRetStatus = Compatibility(VendorID_V1toV2(tmpAxisInfo.VendorID),
                                                              tmpAxisInfo.VendorID, allDatas[szPair]);

                    if (eRetStatus == EConvertStatus.Success)
                    {
                        szHintMsg = ResMap.Lookup("SerialDriveMsg::ConvertStatus::Success");
                    }
                    else
                    {
                        // On failure the hint names the vendor and the servo is skipped; a later
                        // servo can overwrite szHintMsg.
                        szHintMsg = tmpAxisInfo.VendorID.ToString() + ResMap.Lookup("SerialDriveMsg::ConvertStatus::Fail");
                        continue;
                    }
                }

                //-- Restore Data ---
                for (int nParamIndex = 0; nParamIndex < allDatas[szPair].Count; nParamIndex++)
                {
                    RestoreDataFormat _RestoreData = allDatas[szPair][nParamIndex];

                    //--- Put Value ----
                    if (_RestoreData.nPermission != 0)
                    {
                        // Only records with a non-zero permission byte are written, and each write
                        // is followed by a 20 ms pause. Convert.ToInt32 throws for values outside
                        // the Int32 range.
                        NormalAxisServoAPI.ParamRestoreValue(tmpAxisInfo.nAxisID,
                                                             _RestoreData.nParamNo,
                                                             Convert.ToInt32(_RestoreData.nValue));
                        MMI_Thread.Sleep(20);
                    }

                    //--- Show Progress ----
                    nReadIndex++;
                    string szReadingPanel = ResMap.Lookup("MMI::SerialServo::RestoreInfo");
                    string szPanelProgressed = ResMap.Lookup("MMI::SerialServo::ProgressInfo");
                    string szReadInfo = String.Format("{0} {1}/{2} {3}", szReadingPanel, nReadIndex,
                                                                         m_nTotalNumOfParam, szPanelProgressed);
                    // Progress counts records of matched servos against the file's total, so 50 of
                    // 200 gives 25 percent, and records for servos not on the machine are never
                    // counted. This line runs only when a record exists, so the total is not zero
                    // here.
                    _frmProgressBox.Update(szReadInfo, nReadIndex * 100 / m_nTotalNumOfParam);
                }
            }
            _frmProgressBox.Close();
        }

        private void SaveSerialParamToServo()
        {
            for (int index_servo = 0; index_servo < NormalAxisServoAPI.GetNumOfSerialServo(); index_servo++)
            {
                Machine.SerialServo.AxisInfo tmpAxisInfo = NormalAxisServoAPI.GetAxisInfo(index_servo);
                // Only FAGOR_5oV servos get parameter 2030 set to 1 after the restore.
                if (tmpAxisInfo.VendorID == SerialServoEnum.EVendorID.Calleno_FAGOR_5oV)
                {
                    NormalAxisServoAPI.ParamPutValue(tmpAxisInfo.nAxisID, 2030, 1);
                }
            };
        }


        #endregion
    }
}
