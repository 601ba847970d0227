/*
 * Serves serial-parameter and tuning data for SPLCA-type servo devices by wrapping
 * KrnlAPI.SerialPLCAxis calls and keeping lists built from the connected devices. QueryVenderID
 * fills m_AllServoInfoList from the CNC device table and derives one vendor entry per vendor ID.
 * UpdateAllAxisList then narrows that list to axes that support serial parameters, and GetAxisInfo
 * and GetNumOfSerialServo read the result. Parameter reads, writes and restores go straight to the
 * kernel API, and writes to a few listed parameters are followed by a reload. SaveSerialParam
 * stores axis parameters one axis at a time, polling until each save finishes.
 */
using System.Collections.Generic;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Threading;

namespace Calleno.MMICommon
{
    internal sealed class SPLCAServoInfo : IServoInfo
    {
        #region --------------新版變數定義 --------------
        // 保存所有可以看到的SerialAxis 軸卡加Servo軸
        private List<Machine.SerialServo.AxisInfo> m_AllServoInfoList =
            new List<Machine.SerialServo.AxisInfo>();
        // 保存VenderID ( 供主頁面使用 )
        private List<Machine.SerialServo.VendorInfo> m_SPLCAVendorList =
            new List<Machine.SerialServo.VendorInfo>();
        // SerialParam功能的List ( 包含Spindle / Servo )
        private List<Machine.SerialServo.AxisInfo> m_SerialServoInfo =
            new List<Machine.SerialServo.AxisInfo>();
        // SerialParam功能的數量 ( 包含Spindle / Servo ) 
        private int m_nNumOfSerialServo;
        // OEM使用，保存績對軸IDList
        private List<int> m_SPLCAbsAxesIDList = new List<int>();
        #endregion

        /// <summary>
        /// 現場儲存完畢後是否需要等待OpenIPC Reload系統參數
        /// </summary>
        /// <returns>bool</returns>
        public bool isSerialParamReady()
        {
            return KrnlAPI.SerialPLCAxis.API.isSerialParamReady;
        }

        /// <summary>
        /// 取得所有SerialAxis卡與Servo軸的資料
        /// </summary>
        /// <returns>List'AxisInfo'</returns>
        public List<Machine.SerialServo.AxisInfo> GetAxisInfoList()
        {
            return m_AllServoInfoList;
        }

        /// <summary>
        /// 取得SerialParam有支援的Vendor
        /// </summary>
        /// <returns></returns>
        public List<Machine.SerialServo.VendorInfo> GetVendorInfoList()
        {
            return m_SPLCAVendorList;
        }

        /// <summary>
        /// 取得某一軸所有SerialParam規格
        /// </summary>
        /// <param name="nID"></param>
        /// <param name="nLength"></param>
        /// <param name="SerialParamSpec"></param>
        /// <param name="nHexFormat"></param>
        /// <returns></returns>
        public SerialServoEnum.EParamStatus ParamDump(int nID, int nLength,
            ref List<SerialServoStruct.TSerialParamSpec> SerialParamSpec, ref int nHexFormat)
        {
            // nLength and both ref arguments pass to the kernel unchanged. The spec list and hex
            // format come back through the refs, and the kernel's status is returned as is.
            return KrnlAPI.SerialPLCAxis.API.SerialParamDump(nID, nLength, ref SerialParamSpec, ref nHexFormat);
        }

        /// <summary>
        /// 取得某一參數目前值
        /// </summary>
        /// <param name="nID"></param>
        /// <param name="nParamNo"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool ParamGetValue(int nID, int nParamNo, ref object value)
        {
            SerialServoEnum.EParamStatus Status = KrnlAPI.SerialPLCAxis.API.SerialParamGetValue(nID, nParamNo, ref value);
            // value is filled through the ref by the kernel call, and any status other than Ready
            // gives false.
            if (Status == SerialServoEnum.EParamStatus.Ready)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 設定參數目前值 (包含執行Reload系統變數)
        /// </summary>
        /// <param name="nID"></param>
        /// <param name="nParamNo"></param>
        /// <param name="value"></param>
        public void ParamPutValue(int nID, int nParamNo, object value)
        {
            KrnlAPI.SerialPLCAxis.API.SerialParamPutValue(nID, nParamNo, value);

            // The reload runs after the write, and only for parameter numbers that isNeedReload
            // accepts.
            if (isNeedReload(nParamNo))
            {
                ParamReloadValue(nID, nParamNo);
            }
        }

        /// <summary>
        /// 設定參數目前值 (包含執行Reload系統變數)
        /// </summary>
        /// <param name="nID"></param>
        /// <param name="nParamNo"></param>
        /// <param name="value"></param>
        public void ParamRestoreValue(int nID, int nParamNo, object value)
        {
            KrnlAPI.SerialPLCAxis.API.SerialParamRestoreValue(nID, nParamNo, value);

            // Applies the same reload rule as ParamPutValue after a restore-value write.
            if (isNeedReload(nParamNo))
            {
                ParamReloadValue(nID, nParamNo);
            }
        }

        /// <summary>
        /// 若需要才需要使用此function
        /// 執行Reload系統變數值
        /// </summary>
        /// <param name="nID"></param>
        /// <param name="nParamNo"></param>
        public void ParamReloadValue(int nID, int nParamNo)
        {
            KrnlAPI.SerialPLCAxis.API.SerialParamReloadValue(nID, nParamNo);
        }

        /// <summary>
        /// 取得參數狀態
        /// </summary>
        /// <param name="nID"></param>
        /// <param name="nParamNo"></param>
        /// <returns></returns>
        public int ParamGetStatus(int nID, int nParamNo)
        {
            return KrnlAPI.SerialPLCAxis.API.SerialParamGetStatus(nID, nParamNo);
        }

        /// <summary>
        /// 是否有支援SerialParam
        /// </summary>
        /// <returns></returns>
        public bool isReady()
        {
            // Readiness means at least one SPLCA device has been listed, which depends on
            // QueryVenderID having run.
            if (m_AllServoInfoList.Count == 0)
            {
                return false;
            }
            return true;
        }

        public bool isSupportSerialParam(int nID)
        {
            return KrnlAPI.SerialPLCAxis.API.SerialParamIsSupport(nID);
        }

        public List<int> GetAbsAxesIDList()
        {
            // Returns the stored list instance, not a copy.
            return m_SPLCAbsAxesIDList;
        }

        public void ParamReset(int nID)
        {
            KrnlAPI.SerialPLCAxis.API.SerialParamReset(nID);
        }
        /*******************************
         *  OEM多功能 
         *******************************/
        #region OEM多功能
        /// <summary>
        /// 參數是否需要"Reload"
        /// </summary>
        /// <param name="nParamNo"></param>
        /// <returns></returns>
        private bool isNeedReload(int nParamNo)
        {
            // The check has a side effect: the ABSAxes and VelInterpolatorSwitch cases sleep 400
            // ms before returning true. So each write of those parameters pauses between the put
            // and the reload. The two notch filters reload with no pause.
            switch (nParamNo)
            {
                case (int)SerialServoEnum.EParamListUMIII.NotchFilter0:
                case (int)SerialServoEnum.EParamListUMIII.NotchFilter1:
                    return true;
                case (int)SerialServoEnum.EParamListUMIII.ABSAxes:
                case (int)SerialServoEnum.EParamListUMIII.VelInterpolatorSwitch:
                    MMI_Thread.Sleep(400);
                    return true;
                default:
                    return false;
            }
        }
        #endregion


		/// <summary>
        /// 大部分的SPLCA都支援ResetSPLCA
        /// </summary>
        /// <param name="VendorID"></param>
        /// <returns></returns>
        public bool isDefaultParamButtonEnable(SerialServoEnum.EVendorID VendorID)
        {
            // Scans every listed axis of the vendor and returns true as soon as one supports
            // parameter reset. For example, axes 2 and 4 of one vendor, where only axis 4 supports
            // it, still give true.
            for (int i = 0; i < m_AllServoInfoList.Count; i++)
            {
                if (m_AllServoInfoList[i].VendorID == VendorID)
                {
                    if (isSupportParamReset(m_AllServoInfoList[i].nAxisID))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool isSupportParamReset(int nID)
        {
            return KrnlAPI.SerialPLCAxis.API.isSupportParamReset(nID);
        }

        public SerialServoEnum.EParamResetStatus GetParamResetStatus(int nID)
        {
            return KrnlAPI.SerialPLCAxis.API.SerialParamGetResetStatus(nID);
           
        }

        /// <summary>
        /// 依據需要決定儲存軸上是否有顯示ParamBtn
        /// </summary>
        /// <param name="VendorID"></param>
        /// <returns></returns>
        public bool isParamSaveButtonVisible(SerialServoEnum.EVendorID VendorID)
        {
            // Only the first listed axis with this vendor decides the result; later axes of the
            // same vendor are not queried.
            for (int i = 0; i < m_AllServoInfoList.Count; i++)
            {
                if (m_AllServoInfoList[i].VendorID == VendorID)
                {
                    return KrnlAPI.SerialPLCAxis.API.SerialParamIsNeedSave(m_AllServoInfoList[i].nAxisID);
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the device list and then the vendor list. Call it before isReady,
        /// UpdateAllAxisList or the vendor-based button checks, which all read m_AllServoInfoList.
        /// </summary>
        public void QueryVenderID()
        {
            // 初始化Connect的軸卡/軸,all axes list
            InitConnectSvoList();

            // QueryVendor在SPLCAVendorList的VendorName
            for (int i = 0; i < m_AllServoInfoList.Count; i++)
            {
                // nID is the kernel axis ID of the device, which also becomes the vendor entry's
                // nID.
                int nID = m_AllServoInfoList[i].nAxisID;
              
                // Axes without serial-parameter support never contribute a vendor entry.
                if (KrnlAPI.SerialPLCAxis.API.SerialParamIsSupport(nID))
                {
                    // 提供參數數量
                    int nParamCapacity = KrnlAPI.SerialPLCAxis.API.SerialParamGetCapacity(nID);

                    SerialServoEnum.EVendorID VendorID = m_AllServoInfoList[i].VendorID;
                    Machine.SerialServo.VendorInfo vendorInfo = new Machine.SerialServo.VendorInfo();

                    // The empty-list branch and the search below add entries the same way, so the
                    // first supported axis of each vendor ID supplies that entry's nID and
                    // capacity. For example, supported axes 3 (vendor A), 5 (vendor A) and 7
                    // (vendor B) yield A with nID 3 and B with nID 7.
                    if (m_SPLCAVendorList.Count == 0)
                    {
                        vendorInfo.VendorID = VendorID;
                        vendorInfo.nID = nID;
                        vendorInfo.nParamCapacity = nParamCapacity;
                        m_SPLCAVendorList.Add(vendorInfo);
         
                    }
                    else
                    {
                        // 依照每個Vender不同的VendorID取得各自的VendorName
                        // 放到 m_SPLCAVendorList 
                        bool isExist = false;
                        for (int j = 0; j < m_SPLCAVendorList.Count; j++)
                        {
                            // 若這個VenderName已存在字典中
                            if (m_SPLCAVendorList[j].VendorID == VendorID)
                            {
                                isExist = true;
                                break;
                            }
                        }

                        if (!isExist)
                        {
                            vendorInfo.VendorID = VendorID;
                            vendorInfo.nID = nID;
                            vendorInfo.nParamCapacity = nParamCapacity;
                            m_SPLCAVendorList.Add(vendorInfo);
                        }
                    }
                }

            }
        }

        public void UpdateAllAxisList()
        {
            // Clearing first makes repeated calls rebuild the filtered list instead of growing it.
            // The count is cached at the end for GetNumOfSerialServo.
            m_SerialServoInfo.Clear();

            for (int i = 0; i < m_AllServoInfoList.Count; i++)
            {
                Machine.SerialServo.AxisInfo AxisInfo = m_AllServoInfoList[i];
                if (isSupportSerialParam(AxisInfo.nAxisID))
                {
                    m_SerialServoInfo.Add(AxisInfo);
                }
              
            }
            m_nNumOfSerialServo = m_SerialServoInfo.Count;
        }
            

        public Machine.SerialServo.AxisInfo GetAxisInfo(int nIndex)
        {
            // nIndex is a position in the filtered list from UpdateAllAxisList, not an axis ID.
            // Values outside 0 to count-1 make the List indexer throw ArgumentOutOfRangeException.
            return m_SerialServoInfo[nIndex];
        }

        public int GetNumOfSerialServo()
        {
            return m_nNumOfSerialServo;
        }
        
        /*******************************
         *  主軸調機
         ******************************/
        #region 主軸調機
        public bool TuningIsSupport(Machine.SerialServo.AxisInfo SPLCAInfo, ref bool isSupportLimit)
        {
            // Each tuning call here passes the nAxisID from SPLCAInfo to the matching kernel
            // routine and returns its result. Any ref arguments are filled by the kernel.
            return KrnlAPI.SerialPLCAxis.API.TuningIsSupport(SPLCAInfo.nAxisID, ref isSupportLimit);
        }

        public bool TuningSet1stLimit(Machine.SerialServo.AxisInfo SPLCAInfo)
        {
            return KrnlAPI.SerialPLCAxis.API.TuningSet1stLimit(SPLCAInfo.nAxisID);
        }

        public bool TuningSet2ndLimit(Machine.SerialServo.AxisInfo SPLCAInfo)
        {
            return KrnlAPI.SerialPLCAxis.API.TuningSet2ndLimit(SPLCAInfo.nAxisID);
        }

        public SerialServoEnum.ELimitCheck TuningLimitCheck(Machine.SerialServo.AxisInfo SPLCAInfo, ref double MinRange, ref double MaxRange)
        {
            return KrnlAPI.SerialPLCAxis.API.TuningLimitCheck(SPLCAInfo.nAxisID, ref MinRange, ref MaxRange);
        }

        public bool TuningGetDefault(Machine.SerialServo.AxisInfo SPLCAInfo, ref int nTuningMode, ref int nMachineType)
        {
            return KrnlAPI.SerialPLCAxis.API.TuningGetDefault(SPLCAInfo.nAxisID, ref nTuningMode, ref nMachineType);
        }

        public bool TuningSetData(Machine.SerialServo.AxisInfo SPLCAInfo, int nTuningMode, int nMachineType)
        {
            return KrnlAPI.SerialPLCAxis.API.TuningSetData(SPLCAInfo.nAxisID, nTuningMode, nMachineType);
        }

        public bool TuningStartCheck(Machine.SerialServo.AxisInfo SPLCAInfo)
        {
            return KrnlAPI.SerialPLCAxis.API.TuningStartCheck(SPLCAInfo.nAxisID);
        }

        public bool TuningStart(Machine.SerialServo.AxisInfo SPLCAInfo)
        {
            return KrnlAPI.SerialPLCAxis.API.TuningStart(SPLCAInfo.nAxisID);
        }

        public bool TuningStop(Machine.SerialServo.AxisInfo SPLCAInfo)
        {
            return KrnlAPI.SerialPLCAxis.API.TuningStop(SPLCAInfo.nAxisID);
        }
        

        public SerialServoEnum.ETuningStatus TuningGetStatus(Machine.SerialServo.AxisInfo SPLCAInfo, ref int nResult)
        {
            return KrnlAPI.SerialPLCAxis.API.TuningGetStatus(SPLCAInfo.nAxisID, ref nResult);
        }

        public bool TuningSetWatchMode(Machine.SerialServo.AxisInfo SPLCAInfo, int isWatchMode)
        {
            return KrnlAPI.SerialPLCAxis.API.TuningSetWatchMode(SPLCAInfo.nAxisID, isWatchMode);
        }
        #endregion

        public SerialServoEnum.EParamSaveResult SaveSerialParam(List<int> AxisIDList, bool isSpindle)
        {
            // Axes are saved in list order, and the loop stops at the first axis that fails, so
            // the axes after it are not saved. An empty list returns Successful.
            for (int i = 0; i < AxisIDList.Count; i++)
            {
                int nAxisID = AxisIDList[i];

                // A false return from the memory-save request shows a message and ends the whole
                // call with Not_Support.
                if (!KrnlAPI.SerialServo.API.AxisParamMemorySave(SerialServoEnum.AxisType.SPLCA, nAxisID))
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::NotSupportMemorySave"));
                    return SerialServoEnum.EParamSaveResult.Not_Support;
                }

                // 輪詢等待SaveResult
                SerialServoEnum.EParamSaveStatus SaveResult = KrnlAPI.SerialServo.API.AxisParamSaveResult(SerialServoEnum.AxisType.SPLCA, nAxisID);

                // Polls every 500 ms while the status is Querying. Any final status other than
                // Error moves on to the next axis.
                while (SaveResult == SerialServoEnum.EParamSaveStatus.Querying)
                {
                    MMI_Thread.Sleep(500);
                    SaveResult = KrnlAPI.SerialServo.API.AxisParamSaveResult(SerialServoEnum.AxisType.SPLCA, nAxisID);
                }

                // Error shows the failed-save message and returns Fail for the whole call.
                if (SaveResult == SerialServoEnum.EParamSaveStatus.Error)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::ParamSaveFailed"));
                    return SerialServoEnum.EParamSaveResult.Fail;
                }
            }
            return SerialServoEnum.EParamSaveResult.Successful;
        }

        private void InitConnectSvoList()
        {
            // The device count sets how many IDs are requested and how many entries are added, one
            // AxisInfo per ID in array order.
            int nSvoCount = Cnc.GetSvoDevNum(SerialServoEnum.AxisType.SPLCA);

            int[] nSvoIdList = Cnc.GetSvoDevIDArray(SerialServoEnum.AxisType.SPLCA, nSvoCount);
            for (int i = 0; i < nSvoCount; i++)
            {
                Machine.SerialServo.AxisInfo data = new Machine.SerialServo.AxisInfo();
                int nIndex = nSvoIdList[i];

                data.nAxisID = nIndex;
                data.nAxisType = SerialServoEnum.AxisType.SPLCA;
                // The display name comes from a resource key built from the AX_NAME axis value.
                // For example, a value of 12 gives the key "SPLCName::ID=12".
                int SPLCNANodeAddr = (int)Cnc.AxisVar[data.nAxisType, nIndex, (int)OpenCNC.Axis.AXIS_PAR.AX_NAME];
                data.szName = ResMap.Lookup("SPLCName::ID=" + SPLCNANodeAddr);

                // The SERIALNO axis value is cast straight to the vendor enum.
                data.VendorID = (SerialServoEnum.EVendorID)(Cnc.AxisVar[data.nAxisType, nIndex, (int)OpenCNC.Axis.AXIS_PAR.SERIALNO]);
                bool isSupportLimit = false;
                // Tuning support and its limit flag are read once here, when the device is listed.
                data.isSupportTuning = KrnlAPI.SerialPLCAxis.API.TuningIsSupport(nIndex, ref isSupportLimit);
                data.isSupportLimit = isSupportLimit;

                // Entries are appended to m_AllServoInfoList in device order.
                m_AllServoInfoList.Add(data);
            }
        }
    }
}
