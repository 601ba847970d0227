/*
 * Backs up serial servo drive parameters for one axis type to a binary file plus a readable text
 * description in a chosen folder, and returns the two resulting paths. BackupSerialParam calls
 * InitSerialBackupComponent to open the writers and progress box. CreateBackupFiles then walks the
 * serial servos, writing a text header and each parameter through the ISerialBackup action, before
 * the binary header is written and both writers close. UpdateBackupFileCRC lets the action produce
 * the final binary path, and only then are the paths recorded. All state lives in static fields
 * that each call rebuilds, so the steps must run in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    /// <summary>
    /// For Normal Axis / Spindle Axis / Tandem Axis
    /// VendorID 為識別關鍵, 與Expert SDK中的駕動器 Excel 檔案中的 Vendor ID 對應
    /// </summary>
    internal class SerialParamBackup
    {
        #region Member Variables
        // BackupSerialParam 中的左邊參數存在 m_BinWriter 的 Data Area,右邊存在 m_TxtWriter
        // m_BinWriter: .rec
        // m_TxtWriter: .txt
        static BinaryWriter m_BinWriter;
        static TextWriter m_TxtWriter;

        // 進度條
        static Frm_ProgressBox m_BackupProgressBar;

        /// <summary>
        /// Counters behind the progress percentage. The total comes from the backup info, and the
        /// current count grows by one per written parameter.
        /// </summary>
        static int m_nTotalNumOfParam;
        static int m_nCurNumOfParam;

        /// <summary>
        /// Paths returned to the caller. The list stays empty unless both the writing and the CRC
        /// step succeed.
        /// </summary>
        static List<String> m_szBackupFileList;

        // 備份檔名作為 reference
        static String m_szBackupFilePath;
        // 備份資訊檔的檔名作為 reference
        static String m_szDescriptionFilePath;

        /// <summary>
        /// Axis type, backup info and servo info are set at the start of each backup and read by
        /// every later step.
        /// </summary>
        static SerialServoEnum.AxisType m_AxisType;
        static SerialParamBackupInfo m_BackupInfo;
        static IServoInfo m_AxisServoInfo;
        #endregion

        #region Interface for Derived Class
        /// <summary>
        /// Returns an empty list when setup returns false. szErrorMsg is filled only when writing
        /// fails after setup succeeded.
        /// </summary>
        public static List<String> BackupSerialParam(SerialServoEnum.AxisType axis_type, String szDestDir, ref String szErrorMsg)
        {
            if (true == InitSerialBackupComponent(axis_type, szDestDir))
            {
                SerialParam.ISerialBackup BackupParamAction = m_BackupInfo.GetSerialBackupAction();
                if (false == CreateBackupFiles(ref BackupParamAction))
                {
                    // MMI::SerialParamBackup::CreateFailed
                    szErrorMsg = ResMap.Lookup("MMI::SerialParamBackup::CreateFailed");
                }
            }

            return m_szBackupFileList;
        }
        #endregion

        #region Private Methods
        private static bool InitSerialBackupComponent(SerialServoEnum.AxisType axis_type, String szDestDir)
        {
            m_AxisType = axis_type;
            m_BackupInfo = new SerialParamBackupInfo(m_AxisType);
            m_AxisServoInfo = Machine.SerialServo.GetServoInfo(m_AxisType);

            // for Hiding Normal Axis
            if (m_AxisType == SerialServoEnum.AxisType.AXIS_NORMAL)
            {
                // Normal axes need NormalAxisServoAPI ready, because CreateBackupFiles enumerates
                // that type through it.
                NormalAxisServoAPI.Initialize();
            }

            m_szBackupFileList = new List<String>();

            // Without a file name no file is opened, and the backup ends with the empty list.
            if("" == m_BackupInfo.szBackupFileName)
            {
                return false;
            }
            m_szBackupFilePath = szDestDir + "\\" + m_BackupInfo.szBackupFileName;
            // The description file takes the backup name plus .txt, in the same folder.
            m_szDescriptionFilePath = szDestDir + "\\" + m_BackupInfo.szBackupFileName + ".txt";

            try
            {
                // FileMode.Create overwrites an existing backup of the same name.
                FileStream FileStm = new FileStream(m_szBackupFilePath, FileMode.Create);
                m_BinWriter = new BinaryWriter(FileStm);
                m_TxtWriter = new StreamWriter(m_szDescriptionFilePath);
            }
            catch (Exception e)
            {
                // Open failures are shown to the user and end the backup.
                ShowMessageBox.Show(e.Message);
                return false;
            }

            m_BackupProgressBar = new Frm_ProgressBox();
            m_nTotalNumOfParam = m_BackupInfo.GetTotalParamCount();
            m_nCurNumOfParam = 0;
            return true;
        }

        private static bool CreateBackupFiles(ref SerialParam.ISerialBackup BackupParamAction)
        {
            // With no serial servos the writers are closed and true is returned, leaving the list
            // empty and no error text.
            if (0 == m_AxisServoInfo.GetNumOfSerialServo())
            {
                m_BackupProgressBar.Close();
                m_BinWriter.Close();
                m_TxtWriter.Close();
                return true;
            }

            // Leaves nHeaderSize bytes at the start ahead of the parameter data. The header goes
            // to WriteBackupHeader after the loop, once the servo count is known.
            m_BinWriter.Seek(m_BackupInfo.nHeaderSize, SeekOrigin.Begin);

            int nSerialServoCount = 0;

            Boolean bReturnValue = true;

            // for Hiding Normal Axis
            if (m_AxisType == SerialServoEnum.AxisType.AXIS_NORMAL)
            {
                // Normal axes are enumerated through NormalAxisServoAPI, other types through
                // m_AxisServoInfo. Either way, the first failing axis stops the loop.
                for (int i = 0; i < NormalAxisServoAPI.GetNumOfSerialServo(); i++)
                {
                    Machine.SerialServo.AxisInfo AxisInfo = NormalAxisServoAPI.GetAxisInfo(i);
                    if (false == WriteDescriptionHeader(AxisInfo))
                    {
                        bReturnValue = false;
                        break;
                    }
                    if (false == WriteSerialParamByAxis(AxisInfo, ref BackupParamAction))
                    {
                        bReturnValue = false;
                        break;
                    }
                    nSerialServoCount++;
                }
            }
            else
            {
                for (int i = 0; i < m_AxisServoInfo.GetNumOfSerialServo(); i++)
                {
                    Machine.SerialServo.AxisInfo AxisInfo = m_AxisServoInfo.GetAxisInfo(i);
                    if (false == WriteDescriptionHeader(AxisInfo))
                    {
                        bReturnValue = false;
                        break;
                    }
                    if (false == WriteSerialParamByAxis(AxisInfo, ref BackupParamAction))
                    {
                        bReturnValue = false;
                        break;
                    }
                    nSerialServoCount++;
                }
            }

            // The header is written even after a failure, carrying the count of axes completed.
            BackupParamAction.WriteBackupHeader(nSerialServoCount, m_BackupInfo, ref m_BinWriter);

            m_BackupProgressBar.Close();
            m_BinWriter.Close();
            m_TxtWriter.Close();

            // The CRC step runs only after both writers are closed.
            UpdateBackupFileCRC(ref BackupParamAction);

            // A failed axis or a failed CRC step discards the paths and reports failure.
            if (0 == m_szBackupFileList.Count || false == bReturnValue)
            {
                m_szBackupFileList.Clear();
                return false;
            }

            return true;
        }

        private static bool WriteSerialParamByAxis(Machine.SerialServo.AxisInfo AxisInfo, ref SerialParam.ISerialBackup BackupParamAction)
        {
            // Axes whose vendor ID has no driver definition are skipped, and this is not treated
            // as an error.
            SerialParamSchemaList driver_info = DriverInfoAPI.GetDriverInfoByVendorID(m_AxisType, AxisInfo.VendorID);
            if (driver_info == null)
            {
                return true;
            }

            List<String> list = driver_info.GetAllParamTitleList();
            for (int i = 0; i < list.Count; ++i)
            {
                SerialParamDef.SerialParamSchema sParam = driver_info.GetParamSchema(list[i]);
                if (null != sParam)
                {
                    // For SERVO and SPINDLE, Find Param Index by ParamNo, Single Cycle / Duel Cycle
                    if (false == BackupParamAction.WriteBackupFile(m_AxisType, AxisInfo,
                        sParam, ref m_BinWriter, ref m_TxtWriter))
                    {
                        return false;
                    }
                    m_nCurNumOfParam++;
                    UpdateProgressBar();
                }
            }

            return true;
        }

        private static bool WriteDescriptionHeader(Machine.SerialServo.AxisInfo AxisInfo)
        {
            try
            {
                m_TxtWriter.WriteLine(String.Format("Axis Name     : {0}", AxisInfo.szName));
                m_TxtWriter.WriteLine(String.Format("Axis ID       : {0}", AxisInfo.nAxisID));
                m_TxtWriter.WriteLine(String.Format("Vendor ID     : {0}", AxisInfo.VendorID.ToString()));
                m_TxtWriter.WriteLine("");
                m_TxtWriter.WriteLine("NO.               Value                 Description");
                m_TxtWriter.WriteLine("---------------------------------------------------");
            }
            catch (Exception e)
            {
                ShowMessageBox.Show("Write Description Header Error!\n" + e.ToString());
                return false;
            }
            return true;
        }

        private static void UpdateProgressBar()
        {
            // MMI::SerialServo::BackupInfo
            String szBackup = ResMap.Lookup("MMI::SerialServo::BackupInfo");
            // MMI::SerialServo::ProgressInfo
            String szProgress = ResMap.Lookup("MMI::SerialServo::ProgressInfo");
            String szUIShow = String.Format("{0} {1}/{2} {3}", szBackup, m_nCurNumOfParam, m_nTotalNumOfParam, szProgress);

            // Integer percentage: 25 of 200 parameters gives 12.
            m_BackupProgressBar.Update(szUIShow, (m_nCurNumOfParam * 100 / m_nTotalNumOfParam));
        }

        private static void UpdateBackupFileCRC(ref SerialParam.ISerialBackup BackupParamAction)
        {
            String szErrMsg = "";
            // 備份沒有東西就刪除備份檔
            if (0 == m_AxisServoInfo.GetNumOfSerialServo())
            {
                // With no serial servos both files are deleted and no path is recorded.
                File.Delete(m_szBackupFilePath);
                File.Delete(m_szDescriptionFilePath);
                return;
            }
            // GetFileCRC returns the path the binary backup ends up under, replacing the one
            // opened earlier. Any error text stops the paths from being recorded.
            m_szBackupFilePath = BackupParamAction.GetFileCRC(m_szBackupFilePath, ref szErrMsg);
            if (szErrMsg.Length > 0)
            {
                ShowMessageBox.Show(szErrMsg);
                return;
            }

            m_szBackupFileList.Add(m_szBackupFilePath);
            m_szBackupFileList.Add(m_szDescriptionFilePath);
        }
        #endregion
    }
}
