/*
 * Keeps a static, process-wide model of the serial ports and of sixteen stations on each port, and
 * gives screens one-based accessors that read, change, save and firmware-update them. The static
 * constructor asks CallenoRemoteInterfaceAPI how many ports are supported, builds a ComPortInfo
 * for each port and a StationInfo for each port and station, and only then sets m_bInitSuccess and
 * subscribes to Cnc.OnSriEventHappen. Every public member except GetUpdateProgress checks
 * m_bInitSuccess first. Port and station arguments are checked by isComValid and isStationValid
 * before being turned into zero-based array indexes. When the controller reports updated station
 * information, the event handler reloads every port's configuration and every station's data into
 * these objects.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;


using Calleno.OpenCNC;
using Calleno.OpenCNC.CallenoRemoteInterfaceEnum;
using Calleno.OpenCNC.CallenoRemoteInterfaceStruct;

namespace Calleno.MMICommon.CallenoRemoteInterface
{
    internal class SRI
    {
        /// <summary>
        /// Port numbers as the public methods take them; they start at one, so COM1 maps to index 0
        /// of m_ComPortInfos.
        /// </summary>
        public const int COM1 = 1;
        public const int COM2 = 2;
        public const int COM3 = 3;

        /// <summary>
        /// Set true only at the end of the static constructor; while false every accessor returns
        /// its failure value, so one port that fails to initialise disables the whole class.
        /// </summary>
        private static bool m_bInitSuccess;
        /// <summary>
        /// Holds the looked-up init error text plus the ComPortInfo hint when port construction
        /// fails; stays empty after a successful start.
        /// </summary>
        private static string m_szErrMsg;
        /// <summary>
        /// Number of ports reported by the API at start-up; it bounds every port loop and
        /// isComValid, and if it is 0 every port number is rejected.
        /// </summary>
        private static int m_nMaxSupportComNum;
        /// <summary>
        /// One entry per supported port, indexed by port number minus one; slots at or beyond
        /// m_nMaxSupportComNum stay null.
        /// </summary>
        private static ComPortInfo[] m_ComPortInfos;
        /// <summary>
        /// Indexed [port - 1, station - 1]; for example port 2, station 5 is m_StationInfos[1, 4].
        /// </summary>
        private static StationInfo[,] m_StationInfos;


        /// <summary>
        /// Read-only view of m_bInitSuccess; when it is false because port construction failed,
        /// ErrorMessage holds the reason.
        /// </summary>
        public static bool bInitSuccess
        {
            get { return m_bInitSuccess; }
        }

        public static string ErrorMessage
        {
            get { return m_szErrMsg; }
        }

        /// <summary>
        /// Upper bound for the port numbers the other members accept, which run from 1 to this
        /// value.
        /// </summary>
        public static int MaxSupportComNum
        {
            get { return m_nMaxSupportComNum; }
        }

        /// <summary>
        /// 取得com口設定資訊,一個一個取並需與GUI同步.
        /// </summary>
        /// <param name="nComNo"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool GetComConfigData(int nComNo, ref TComPortConfig data)
        {
            // Fails without touching data when start-up failed or nComNo is outside
            // 1..MaxSupportComNum, so callers must check the result before using data.
            if (m_bInitSuccess == false || isComValid(nComNo) == false)
            {
                return false;
            }
            // nComNo is one-based, so COM1 reads slot 0.
            data = m_ComPortInfos[nComNo - 1].GetConfigData();
            return true;
        }

        /// <summary>
        /// 設定指定com口設定資訊.
        /// </summary>
        /// <param name="nComNo"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool SetComConfigData(int nComNo, TComPortConfig data)
        {
            if (m_bInitSuccess == false || isComValid(nComNo) == false)
            {
                return false;
            }
            // Only the in-memory ComPortInfo is changed here; SaveComPortConfig is the call that
            // writes the configuration out.
            m_ComPortInfos[nComNo - 1].bEnabled = data.bEnabled;
            m_ComPortInfos[nComNo - 1].ProtocolType = data.ProtocolType;
            m_ComPortInfos[nComNo - 1].BaudrateType = data.BaudrateType;
            m_ComPortInfos[nComNo - 1].ControlMode  = data.ControlMode;
            // The struct fields nScanTime and nTimeout map onto the ScanTime and Timeout
            // properties.
            m_ComPortInfos[nComNo - 1].ScanTime     = data.nScanTime;
            m_ComPortInfos[nComNo - 1].Timeout      = data.nTimeout;
            return true;
        }

        /// <summary>
        /// 取得com口的除錯資訊及目前設定狀態.
        /// </summary>
        /// <param name="nComNo"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool GetComDbStateData(int nComNo, ref TComPortDbState data)
        {
            if (m_bInitSuccess == false || isComValid(nComNo) == false)
            {
                return false;
            }
            data = m_ComPortInfos[nComNo - 1].GetDbStateData();
            return true;
        }

        /// <summary>
        /// 儲存com口設定至ini檔.
        /// </summary>
        /// <param name="szErrMsg"></param>
        /// <returns></returns>
        public static bool SaveComPortConfig(ref string szErrMsg)
        {
            if (m_bInitSuccess == false)
            {
                szErrMsg = ResMap.Lookup("SRIParameter::ComPort::InitError");
                return false;
            }
            bool bRet = false;
            for (int nIdx = 0; nIdx < m_nMaxSupportComNum; nIdx += 1)
            {
                bRet = m_ComPortInfos[nIdx].SaveConfig();
            }
            return bRet;
        }

        /// <summary>
        /// 刷新所有com口的目前設定狀態.
        /// </summary>
        public static void RefreshComPortState()
        {
            if (m_bInitSuccess == false)
            {
                return;
            }
            // Walks indexes 0 to MaxSupportComNum - 1 only, so the null slots of unsupported ports
            // are never touched.
            for (int nIdx = 0; nIdx < m_nMaxSupportComNum; nIdx += 1)
            {
                m_ComPortInfos[nIdx].ReadDbState();
            }
        }

        /// <summary>
        /// 取得device安裝資訊, 一個一個取並需與GUI同步.
        /// </summary>
        /// <param name="nComNo"></param>
        /// <param name="nStationNo"></param>
        /// <param name="installData"></param>
        /// <returns></returns>
        public static bool GetStationInstallData(int nComNo, int nStationNo, ref TStationInfo installData)
        {
            // Both numbers are one-based: the port must lie in 1..MaxSupportComNum and the station
            // in 1..16.
            if (m_bInitSuccess == false || isComValid(nComNo) == false || isStationValid(nStationNo) == false)
            {
                return false;
            }
            installData = m_StationInfos[nComNo - 1, nStationNo - 1].GetInstallStatusData();
            return true;
        }

        /// <summary>
        /// 取得device目前設定狀態.
        /// </summary>
        /// <param name="nComNo"></param>
        /// <param name="nStationNo"></param>
        /// <param name="paramData"></param>
        /// <returns></returns>
        public static bool GetStationParamData(int nComNo, int nStationNo, ref TStationInfo paramData)
        {
            if (m_bInitSuccess == false || isComValid(nComNo) == false || isStationValid(nStationNo) == false)
            {
                return false;
            }
            paramData = m_StationInfos[nComNo - 1, nStationNo - 1].GetParamSettingData();
            return true;
        }

        /// <summary>
        /// 取得device的運作狀態.
        /// </summary>
        /// <param name="nComNo"></param>
        /// <param name="nStationNo"></param>
        /// <param name="stateData"></param>
        /// <returns></returns>
        public static bool GetStationDbStateData(int nComNo, int nStationNo, ref TStationDbState stateData)
        {
            if (m_bInitSuccess == false || isComValid(nComNo) == false || isStationValid(nStationNo) == false)
            {
                return false;
            }
            stateData = m_StationInfos[nComNo - 1, nStationNo - 1].GetDebugStateData();
            return true;
        }

        /// <summary>
        /// 取得device啟用狀態.
        /// </summary>
        /// <param name="nComNo"></param>
        /// <param name="nStationNo"></param>
        /// <returns></returns>
        public static bool GetStationEnabled(int nComNo, int nStationNo)
        {
            // A false result cannot be told apart from a disabled station, because invalid
            // arguments and failed start-up also yield false.
            if (m_bInitSuccess == false || isComValid(nComNo) == false || isStationValid(nStationNo) == false)
            {
                return false;
            }
            return m_StationInfos[nComNo - 1, nStationNo - 1].bEnabled;
        }

        /// <summary>
        /// 取得device id.
        /// </summary>
        /// <param name="nComNo"></param>
        /// <param name="nStationNo"></param>
        /// <returns></returns>
        public static int GetStationID(int nComNo, int nStationNo)
        {
            // -1 marks invalid arguments or failed start-up, so callers should treat a negative
            // result as an error.
            if (m_bInitSuccess == false || isComValid(nComNo) == false || isStationValid(nStationNo) == false)
            {
                return -1;
            }
            return m_StationInfos[nComNo - 1, nStationNo - 1].ID;
        }

        /// <summary>
        /// 取得device目前狀態.
        /// </summary>
        /// <param name="nComNo"></param>
        /// <param name="nStationNo"></param>
        /// <returns></returns>
        public static int GetStationSettingState(int nComNo, int nStationNo)
        {
            if (m_bInitSuccess == false || isComValid(nComNo) == false || isStationValid(nStationNo) == false)
            {
                return -1;
            }
            // The setting-state enum is cast to int so it shares the return value with the -1
            // error marker.
            return (int)m_StationInfos[nComNo - 1, nStationNo - 1].SettingState;
        }

        /// <summary>
        /// 刷新指定device的目前設定和運作狀態.(最好是在進入透過SRI和device溝通的畫面時,呼叫一次)
        /// </summary>
        /// <param name="nComNo"></param>
        /// <param name="nStationNo"></param>
        public static void RefreshStationState(int nComNo, int nStationNo)
        {
            if (m_bInitSuccess == false || isComValid(nComNo) == false || isStationValid(nStationNo) == false)
            {
                return;
            }
            // The database state and then the module state are reloaded, for this one station
            // only.
            m_StationInfos[nComNo - 1, nStationNo - 1].ReadDbState();
            m_StationInfos[nComNo - 1, nStationNo - 1].ReadModuleState();
        }

        /// <summary>
        /// 刪除指定的device.
        /// </summary>
        /// <param name="nComNo"></param>
        /// <param name="nStationNo"></param>
        /// <returns></returns>
        public static bool DeleteStation(int nComNo, int nStationNo)
        {
            if (m_bInitSuccess == false || isComValid(nComNo) == false || isStationValid(nStationNo) == false)
            {
                return false;
            }
            // Reset clears the station object, then WriteToMemory pushes the cleared settings out;
            // the method returns the write's result.
            m_StationInfos[nComNo - 1, nStationNo - 1].Reset();
            return m_StationInfos[nComNo - 1, nStationNo - 1].WriteToMemory();
        }

        /// <summary>
        /// 儲存所有device設定資料.
        /// </summary>
        /// <param name="szErrMsg"></param>
        /// <returns></returns>
        public static bool SaveAllStation(ref string szErrMsg)
        {
            if (m_bInitSuccess == false)
            {
                szErrMsg = ResMap.Lookup("SRIParameter::ComPort::InitError");
                return false;
            }
            // The API reports a duplicated ID through nDupID; it starts at -1, so a value of 0 or
            // more after a failed save means a duplicate was found.
            int nDupID = -1;
            if (false == CallenoRemoteInterfaceAPI.SaveStationInfo(ref nDupID))
            {
                if (nDupID >= 0)
                {
                    // Example: a duplicate ID of 7 gives "7 " followed by the looked-up
                    // duplicate-bit text.
                    szErrMsg = string.Format("{0} {1}", nDupID.ToString(), ResMap.Lookup("SRIParameter::Device::RepeatRBit"));
                }
                else
                {
                    // A negative nDupID means the save failed for another reason, so the generic
                    // setting error is reported.
                    szErrMsg = ResMap.Lookup("SRIParameter::Device::SettingError");
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// 同步stataion安裝狀態和設定狀態.
        /// </summary>
        /// <param name="nComNo"></param>
        /// <param name="nStationNo"></param>
        public static void SyncStationSetting(int nComNo, int nStationNo)
        {
            if (m_bInitSuccess == false || isComValid(nComNo) == false || isStationValid(nStationNo) == false)
            {
                return;
            }
            // Only the selected station's StationInfo is synchronised; other stations are
            // untouched.
            m_StationInfos[nComNo - 1, nStationNo - 1].SyncSettingWithInstall();
        }

        /// <summary>
        /// 把目前設定寫入記憶體中.
        /// </summary>
        /// <param name="nComNo"></param>
        /// <param name="nStationNo"></param>
        /// <returns></returns>
        public static bool WriteStationSetting(int nComNo, int nStationNo)
        {
            if (m_bInitSuccess == false || isComValid(nComNo) == false || isStationValid(nStationNo) == false)
            {
                return false;
            }
            return m_StationInfos[nComNo - 1, nStationNo - 1].WriteToMemory();
        }

        /// <summary>
        /// 設定指定的device的module的read r值.
        /// </summary>
        /// <param name="nComNo"></param>
        /// <param name="nStationNo"></param>
        /// <param name="nModuleNo"></param>
        /// <param name="nRValue"></param>
        /// <returns></returns>
        public static bool SetModuleReadRValue(int nComNo, int nStationNo, int nModuleNo, int nRValue)
        {
            if (m_bInitSuccess == false || isComValid(nComNo) == false || isStationValid(nStationNo) == false)
            {
                return false;
            }
            // nModuleNo is not range-checked here, unlike the port and station numbers;
            // StationInfo receives it as given.
            return m_StationInfos[nComNo - 1, nStationNo - 1].SetModuleReadRValue(nModuleNo, nRValue);
        }

        /// <summary>
        /// 設定指定的device的module的write r值.
        /// </summary>
        /// <param name="nComNo"></param>
        /// <param name="nStationNo"></param>
        /// <param name="nModuleNo"></param>
        /// <param name="nRValue"></param>
        /// <returns></returns>
        public static bool SetModuleWriteRValue(int nComNo, int nStationNo, int nModuleNo, int nRValue)
        {
            if (m_bInitSuccess == false || isComValid(nComNo) == false || isStationValid(nStationNo) == false)
            {
                return false;
            }
            return m_StationInfos[nComNo - 1, nStationNo - 1].SetModuleWriteRValue(nModuleNo, nRValue);
        }

        /// <summary>
        /// 透過device type, 尋找update file.
        /// </summary>
        /// <param name="szDeviceType"></param>
        /// <param name="szErrMsg"></param>
        /// <returns></returns>
        public static string GetSupportUpdateFirmware(string szDeviceType, ref string szErrMsg)
        {
            // An empty string is the only failure value; callers test its Length, as
            // UpdateFirmware does.
            if (m_bInitSuccess == false)
            {
                return "";
            }
            // 檔名是根據device type.
            string szFileName = "\\DiskC\\OpenCnc\\Firmware\\" + szDeviceType + ".bin";
            // Example: device type "ABCDEFGH" gives \DiskC\OpenCnc\Firmware\ABCDEFGH.bin; a
            // missing file is reported through szErrMsg.
            if (File.Exists(szFileName) == false)
            {
                szErrMsg = ResMap.Lookup("SRIParameter::Module::UpdateFirmware::MissFile");
                return "";
            }
            try
            {
                // Only the first 96 characters are read, which covers the device-type field at
                // positions 16 to 23.
                char[] cData = new char[96];
                using (FileStream fs = new FileStream(szFileName, FileMode.Open))
                {
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        sr.Read(cData, 0, 96);
                    }
                }
                // Characters 16 to 23 hold the device type the file was built for; if the file is
                // shorter, the unread slots stay '\0' and the comparison below fails.
                string szString = new string(cData).Substring(16, 8);
                // The comparison is exact and ordinal, so szDeviceType must be exactly those eight
                // characters: "ABCDEFGH" can match, but "ABC" never can.
                if (String.Equals(szDeviceType, szString) == false)
                {
                    szErrMsg = ResMap.Lookup("SRIParameter::Module::UpdateFirmware::FileErr");
                    return "";
                }
            }
            catch (Exception ex)
            {
                // Open or read errors put the exception text into szErrMsg, and the empty string
                // signals failure.
                szErrMsg = ex.Message;
                return "";
            }
            return szFileName;
        }

        /// <summary>
        /// 更新指定的device及其module.
        /// </summary>
        /// <param name="nComNo"></param>
        /// <param name="nStationNo"></param>
        /// <param name="szDeviceType"></param>
        /// <param name="nModuleNoList"></param>
        /// <param name="szErrMsg"></param>
        /// <returns></returns>
        public static bool UpdateFirmware(int nComNo, int nStationNo, string szDeviceType, List<int> nModuleNoList, ref string szErrMsg)
        {
            if (m_bInitSuccess == false || isComValid(nComNo) == false || isStationValid(nStationNo) == false)
            {
                return false;
            }
            // The firmware file is validated first, so a missing or mismatched file stops the
            // update before any module mask is built.
            string szFileName = GetSupportUpdateFirmware(szDeviceType, ref szErrMsg);
            if (szFileName.Length == 0)
            {
                return false;
            }
            // Mask of the sixteen modules. Module numbers are one-based, so the list [1, 3] sets
            // indexes 0 and 2, and a repeated number just sets the same flag again.
            bool[] bModuleArray = new bool[16];
            for (int nIdx = 0; nIdx < nModuleNoList.Count; nIdx += 1)
            {
                int nModuleIdx = nModuleNoList[nIdx] - 1;
                // Any number outside 1..16 aborts the whole request before
                // StationInfo.UpdateFirmware is called; this error text is fixed English, not a
                // resource lookup.
                if (nModuleIdx < 0 || nModuleIdx >= 16)
                {
                    szErrMsg = "The index of module is out of range";
                    return false;
                }
                bModuleArray[nModuleIdx] = true;
            }
            return m_StationInfos[nComNo - 1, nStationNo - 1].UpdateFirmware(bModuleArray, szFileName);
        }

        /// <summary>
        /// 取得目前韌體更新進度.
        /// </summary>
        /// <param name="nPercent"></param>
        /// <param name="nState"></param>
        /// <returns></returns>
        public static bool GetUpdateProgress(ref int nPercent, ref int nState)
        {
            // Unlike the other members, this does not check m_bInitSuccess or any port or station;
            // it only forwards to the API.
            return CallenoRemoteInterfaceAPI.GetUpdateProgress(ref nPercent, ref nState);
        }

        #region Initial
        /// <summary>
        /// Runs once, on first use of SRI. The arrays are sized for three ports and sixteen
        /// stations, but only the first MaxSupportComNum ports are filled.
        /// </summary>
        static SRI()
        {
            m_bInitSuccess = false;
            m_szErrMsg = "";
            m_nMaxSupportComNum = 0;
            m_ComPortInfos = new ComPortInfo[3];
            m_StationInfos = new StationInfo[3, 16];
            string szErrHint = "";
            m_nMaxSupportComNum = CallenoRemoteInterfaceAPI.ReadSupportComPortNum();
            for (int nIdx = 0; nIdx < m_nMaxSupportComNum; nIdx += 1)
            {
                m_ComPortInfos[nIdx] = new ComPortInfo(nIdx + 1, ref szErrHint);
                // ComPortInfo reports problems through szErrHint; the first non-empty hint stops
                // construction, leaving m_bInitSuccess false and the event unsubscribed.
                if (szErrHint.Length > 0)
                {
                    // Example: a hint "X" yields the looked-up text, a newline, then "(X)".
                    m_szErrMsg = ResMap.Lookup("SRIParameter::ComPort::InitError") + "\n(" + szErrHint + ")";
                    return;
                }
            }
            for (int nComNo = 0; nComNo < m_nMaxSupportComNum; nComNo += 1)
            {
                for (int nStationNo = 0; nStationNo < 16; nStationNo += 1)
                {
                    m_StationInfos[nComNo, nStationNo] = new StationInfo(nComNo + 1, nStationNo + 1);
                }
            }
            m_bInitSuccess = true;
            // Subscribed last, so events are only handled once every array slot in use holds an
            // object.
            Cnc.OnSriEventHappen += Cnc_OnSriEventHappen;
        }

        /// <summary>
        /// The valid range is 1 to m_nMaxSupportComNum inclusive; 0, negative numbers and higher
        /// numbers return false.
        /// </summary>
        private static bool isComValid(int nComNo)
        {
            if (nComNo <= 0 || nComNo > m_nMaxSupportComNum)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stations are numbered 1 to 16 on every port, matching the second dimension of
        /// m_StationInfos.
        /// </summary>
        private static bool isStationValid(int nStationNo)
        {
            if (nStationNo <= 0 || nStationNo > 16)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Handles remote-interface events that Cnc raises with an integer sub-event ID, cast here
        /// to ESubEventID; IDs not listed are ignored.
        /// </summary>
        private static void Cnc_OnSriEventHappen(int nSubEventID)
        {
            ESubEventID SubEventID = (ESubEventID)nSubEventID;
            switch (SubEventID)
            {
                // A finished port scan is followed by a module information query to the API.
                case ESubEventID.Com_ScanCompleted:
                    {
                        //query info
                        CallenoRemoteInterfaceAPI.QueryModuleInfo();
                        break;
                    }
                // Accepted but has no effect here.
                case ESubEventID.ComInfo_Updated:
                    {
                        break;
                    }
                case ESubEventID.Station_InfoUpdated:
                    {
                        // Reloads each supported port's configuration and all sixteen stations on
                        // that port.
                        for (int nComNo = 0; nComNo < m_nMaxSupportComNum; nComNo += 1)
                        {
                            m_ComPortInfos[nComNo].ReadConfig();
                            for (int nStationNo = 0; nStationNo < 16; nStationNo += 1)
                            {
                                m_StationInfos[nComNo, nStationNo].ReadInfo();
                            }
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }
        #endregion
    }
}
