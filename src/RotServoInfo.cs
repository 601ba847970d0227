/*
 * Implements IServoInfo for ROT-type serial servo axes. Most calls are forwarded with the axis ID
 * to KrnlAPI.Rot.API, and saving goes through KrnlAPI.SerialServo.API. QueryVenderID must run
 * first: it fills m_AllServoInfoList with the connected ROT axes and builds m_RotVendorList with
 * one entry per vendor. UpdateAllAxisList then narrows that list to axes that support serial
 * parameters, and GetAxisInfo and GetNumOfSerialServo read the narrowed list. Until QueryVenderID
 * runs, isReady is false and the vendor-based queries find nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Calleno.OpenCNC;
using Calleno.MMICommon;
using Calleno.OpenCNC.Threading;
using Calleno.KrnlAPI.SerialServo;
using Calleno.KrnlAPI.Rot;

namespace Calleno.MMICommon
{
    sealed internal class RotServoInfo : IServoInfo
    {
        /// <summary>
        /// Holds every connected ROT axis, appended by InitConnectSvoList. Nothing in this class
        /// clears it, so each call to QueryVenderID adds the axes again.
        /// </summary>
        private List<Machine.SerialServo.AxisInfo> m_AllServoInfoList = new List<Machine.SerialServo.AxisInfo>();
        private List<Machine.SerialServo.VendorInfo> m_RotVendorList = new List<Machine.SerialServo.VendorInfo>();
        /// <summary>
        /// The subset of m_AllServoInfoList whose axes support serial parameters. Each
        /// UpdateAllAxisList call rebuilds it from scratch, and m_nNumOfSerialServo caches its
        /// count.
        /// </summary>
        private List<Machine.SerialServo.AxisInfo> m_SerialServoInfo = new List<Machine.SerialServo.AxisInfo>();
        private List<int> m_ROTAbsAxesIDList = new List<int>();
        private int m_nNumOfSerialServo;

        public bool isSerialParamReady()
        {
            return Calleno.KrnlAPI.Rot.API.isSerialParamReady;
        }

        public List<Machine.SerialServo.AxisInfo> GetAxisInfoList()
        {
            return m_AllServoInfoList;
        }

        public List<Machine.SerialServo.VendorInfo> GetVendorInfoList()
        {
            return m_RotVendorList;
        }

        public SerialServoEnum.EParamStatus ParamDump(int nID, int nLength, ref List<SerialServoStruct.TSerialParamSpec> SerialParamSpec, ref int nHexFormat)
        {
            return Calleno.KrnlAPI.Rot.API.SerialParamDump(nID, nLength, ref SerialParamSpec, ref nHexFormat);
        }

        public bool ParamGetValue(int nID, int nParamNo, ref object value)
        {
            // Only Success counts as true; any other status gives false.
            SerialServoEnum.EParamStatus Status = Calleno.KrnlAPI.Rot.API.SerialParamGetValue(nID, nParamNo, ref value);

            if (Status == SerialServoEnum.EParamStatus.Success)
                return true;
            else
                return false;
        }

        public void ParamPutValue(int nID, int nParamNo, object value)
        {
            // The value is written first. For the parameter numbers that isNeedReload lists, the
            // value is then reloaded, and for two of them the call first blocks for 400 ms.
            KrnlAPI.Rot.API.SerialParamPutValue(nID, nParamNo, value);

            //need reload value after this param no change
            if (isNeedReload(nParamNo) == true)
            {
                ParamReloadValue(nID, nParamNo);
            }
        }

        public void ParamRestoreValue(int nID, int nParamNo, object value)
        {
            // Follows the same write-then-reload rule as ParamPutValue, but uses the kernel's
            // restore call for the write.
            KrnlAPI.Rot.API.SerialParamRestoreValue(nID, nParamNo, value);

            //need reload value after this param no change
            if (isNeedReload(nParamNo) == true)
            {
                ParamReloadValue(nID, nParamNo);
            }
        }

        public void ParamReloadValue(int nID, int nParamNo)
        {
            KrnlAPI.Rot.API.SerialParamReloadValue(nID, nParamNo);
        }

        public int ParamGetStatus(int nID, int nParamNo)
        {
            return Calleno.KrnlAPI.Rot.API.SerialParamGetStatus(nID, nParamNo);
        }

        public bool isReady()
        {
            // Becomes true once at least one ROT axis has been recorded, which happens only after
            // QueryVenderID finds connected axes.
            if (m_AllServoInfoList.Count == 0)
                return false;
            else
                return true;
        }

        public bool isSupportSerialParam(int nID)
        {
            return KrnlAPI.Rot.API.SerialParamIsSupport(nID);
        }

        public void ParamReset(int nID)
        {
            Calleno.KrnlAPI.Rot.API.SerialParamReset(nID);
        }

        public bool isDefaultParamButtonEnable(SerialServoEnum.EVendorID VendorID)
        {
            // Returns true as soon as any axis of the vendor supports a parameter reset, and false
            // when no axis matches or none supports it.
            for (int nAxisIndex = 0; nAxisIndex < m_AllServoInfoList.Count; nAxisIndex++ )
            {
                if (m_AllServoInfoList[nAxisIndex].VendorID == VendorID)
                {
                    if (isSupportParamReset(m_AllServoInfoList[nAxisIndex].nAxisID))
                        return true;
                }
            }

            return false;
        }

        public bool isSupportParamReset(int nID)
        {
            return Calleno.KrnlAPI.Rot.API.isSupportParamReset(nID);
        }

        public SerialServoEnum.EParamResetStatus GetParamResetStatus(int nID)
        {
            return Calleno.KrnlAPI.Rot.API.SerialParamGetResetStatus(nID);
        }

        public List<int> GetAbsAxesIDList()
        {
            return m_ROTAbsAxesIDList;
        }

        public bool isParamSaveButtonVisible(SerialServoEnum.EVendorID VendorID)
        {
            // Only the first axis with this vendor decides the answer; later axes of the same
            // vendor are not asked.
            for(int nAxisIndex=0;nAxisIndex<m_AllServoInfoList.Count;nAxisIndex++)
            {
                if (m_AllServoInfoList[nAxisIndex].VendorID == VendorID)
                {
                    return KrnlAPI.Rot.API.SerialParamIsNeedSave(m_AllServoInfoList[nAxisIndex].nAxisID);
                }
            }

            return false;
        }

		public void QueryVenderID()
		{
			// Records the connected axes, which the vendor scan below then reads.
			InitConnectSvoList();

			for(int nAxisIndex=0;nAxisIndex<m_AllServoInfoList.Count;nAxisIndex++)
			{
				//有接ROT卡才寫入ROT Vendor List & isSupported flag
				int nID = m_AllServoInfoList[nAxisIndex].nAxisID;
				// Axes without serial parameter support add no vendor entry.
				if( KrnlAPI.Rot.API.SerialParamIsSupport(nID) == true)
				{
					int nParamCapacity = KrnlAPI.Rot.API.SerialParamGetCapacity(nID);
					SerialServoEnum.EVendorID uVendorID = m_AllServoInfoList[nAxisIndex].VendorID;
					Machine.SerialServo.VendorInfo VendorInfo = new Machine.SerialServo.VendorInfo();

					// The empty-list branch and the not-found branch add the same entry, so the
					// list keeps one entry per vendor, with the ID and parameter capacity of that
					// vendor's first supported axis. Axes 1 and 2 of vendor A and axis 3 of vendor
					// B give entries A (ID 1) and B (ID 3). A repeat call adds no duplicate
					// vendors.
					if ( m_RotVendorList.Count == 0)
					{
						VendorInfo.VendorID = uVendorID;
						VendorInfo.nID = nID;
						VendorInfo.nParamCapacity = nParamCapacity;
						m_RotVendorList.Add(VendorInfo);
					}
					else
					{
						bool isVendorExist = false;
						for( int nVendorIndex=0 ; nVendorIndex<m_RotVendorList.Count ; nVendorIndex++ )
						{
							if( m_RotVendorList[nVendorIndex].VendorID == uVendorID )
							{
								isVendorExist = true;
								break;
							}
						}

						if( isVendorExist == false )
						{
							VendorInfo.VendorID = uVendorID;
							VendorInfo.nID = nID;
							VendorInfo.nParamCapacity = nParamCapacity;
							m_RotVendorList.Add(VendorInfo);
						}
					}
				}
			}
		}

        public void UpdateAllAxisList()
        {
            // Clearing first means repeated calls rebuild the list instead of growing it, and the
            // cached count below always matches it.
            m_SerialServoInfo.Clear();
            for (int i = 0; i < m_AllServoInfoList.Count; ++i)
            {
                Machine.SerialServo.AxisInfo RotInfo = m_AllServoInfoList[i];
                if (isSupportSerialParam(RotInfo.nAxisID))
                {
                    m_SerialServoInfo.Add(RotInfo);
                }
            }

            m_nNumOfSerialServo = m_SerialServoInfo.Count;
		}

		public Machine.SerialServo.AxisInfo GetAxisInfo(int nIndex)
		{
			// nIndex counts positions in the filtered list, so it must be between 0 and
			// GetNumOfSerialServo() - 1 after UpdateAllAxisList; any other value makes the List
			// indexer throw.
			return m_SerialServoInfo[nIndex];
		}

        public int GetNumOfSerialServo()
        {
            return m_nNumOfSerialServo;
        }

        bool isNeedReload(int nParamNo)
        {
            // Returns true only for 0x07EF, 0x07F1, 0x07EE and 0x0F40. The last two also sleep 400
            // ms here, so the caller's reload starts after that pause.
            switch (nParamNo)
            {
                case 0x07EF://2031:   //FrIOType
                case 0x07F1:  //2033:   //BrIOType
                    return true;
                case 0x07EE://2030:   //TemperatureCompensatingType
                case 0x0F40: //3904:   //ZmkControl
                    //wait 0.4 sec for next value reset
                    MMI_Thread.Sleep(400);
                    return true;
                default:
                    return false;
            }
        }

        void InitConnectSvoList()
        {
            //取得所有連線的單軸及主軸控制 ( 不包含標記的單軸 )
            int nTotal = Cnc.GetSvoDevNum(SerialServoEnum.AxisType.ROT);
            // The device count is read first and passed in, and the loop reads nTotal entries from
            // the returned ID array by index.
            int[] nSvoIDArray = Cnc.GetSvoDevIDArray(SerialServoEnum.AxisType.ROT, nTotal);
            for (int i = 0; i < nTotal; i++)
            {
                Machine.SerialServo.AxisInfo RotInfoList = new Machine.SerialServo.AxisInfo();

                int nAxisID = nSvoIDArray[i];
                RotInfoList.nAxisID = nAxisID;
                RotInfoList.nAxisType = SerialServoEnum.AxisType.ROT;
                int nNameResID = (int)Cnc.AxisVar[SerialServoEnum.AxisType.ROT, nAxisID, OCParam.SVRAxis.NameResID];
                // The display name is looked up through ResMap with the key "ROTName::ID="
                // followed by the resource ID read from the axis variables.
                RotInfoList.szName = ResMap.Lookup("ROTName::ID=" + nNameResID);
                RotInfoList.VendorID = (SerialServoEnum.EVendorID)Cnc.AxisVar[SerialServoEnum.AxisType.ROT, nAxisID, OCParam.SVRAxis.VendorID];

                bool isSupportLimit = false;
                // One kernel call sets both tuning flags: its return value becomes isSupportTuning
                // and its ref argument becomes isSupportLimit.
                RotInfoList.isSupportTuning = KrnlAPI.Rot.API.TuningIsSupport(nAxisID, ref isSupportLimit);
                RotInfoList.isSupportLimit = isSupportLimit;

                m_AllServoInfoList.Add(RotInfoList);
            }
        }

        public bool TuningIsSupport(Machine.SerialServo.AxisInfo RotInfo, ref bool isSupportLimit)
        {
            return KrnlAPI.Rot.API.TuningIsSupport(RotInfo.nAxisID, ref isSupportLimit);
        }

        /// <summary>
        /// This method, TuningSet2ndLimit, TuningLimitCheck and TuningStartCheck return fixed
        /// success values with no kernel call. TuningLimitCheck also leaves MinRange and MaxRange
        /// unchanged.
        /// </summary>
        public bool TuningSet1stLimit(Machine.SerialServo.AxisInfo RotInfo)
        {
            return true;
        }
        public bool TuningSet2ndLimit(Machine.SerialServo.AxisInfo RotInfo)
        {
            return true;
        }

        public SerialServoEnum.ELimitCheck TuningLimitCheck(Machine.SerialServo.AxisInfo RotInfo, ref double MinRange, ref double MaxRange)
        {
            return SerialServoEnum.ELimitCheck.Normal;
        }

        public bool TuningGetDefault(Machine.SerialServo.AxisInfo RotInfo, ref int nTuningMode, ref int nMachineType)
        {
            return KrnlAPI.Rot.API.TuningGetDefault(RotInfo.nAxisID, ref nTuningMode, ref nMachineType);
        }

        public bool TuningSetData(Machine.SerialServo.AxisInfo RotInfo, int nTuningMode, int nMachineType)
        {
            return KrnlAPI.Rot.API.TuningSetData(RotInfo.nAxisID, nTuningMode, nMachineType);
        }

        public bool TuningStartCheck(Machine.SerialServo.AxisInfo RotInfo)
        {
            return true;
        }

        public bool TuningStart(Machine.SerialServo.AxisInfo RotInfo)
        {
            return KrnlAPI.Rot.API.TuningStart(RotInfo.nAxisID);
        }

        public bool TuningStop(Machine.SerialServo.AxisInfo RotInfo)
        {
            return KrnlAPI.Rot.API.TuningStop(RotInfo.nAxisID);
        }

        public SerialServoEnum.ETuningStatus TuningGetStatus(Machine.SerialServo.AxisInfo RotInfo, ref int nResult)
        {
            return KrnlAPI.Rot.API.TuningGetStatus(RotInfo.nAxisID, ref nResult);
        }

        public bool TuningSetWatchMode(Machine.SerialServo.AxisInfo RotInfo, int isWatchMode)
        {
            return KrnlAPI.Rot.API.TuningSetWatchMode(RotInfo.nAxisID, isWatchMode);
        }

        public SerialServoEnum.EParamSaveResult SaveSerialParam(List<int> AxisIDList, bool isSpindle)
        {
            // Axes are saved one at a time in list order, and an empty list returns Success at
            // once.
            for (int nAxisIndex = 0; nAxisIndex < AxisIDList.Count; nAxisIndex++)
            {
                int nID = AxisIDList[nAxisIndex];

                // If the CNC refuses the memory save, a message is shown and IF_Discuss is
                // returned at once, so axes later in the list are not saved.
                if (KrnlAPI.SerialServo.API.AxisParamMemorySave(SerialServoEnum.AxisType.ROT, nID) == false)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::NotSupportMemorySave"));
                    return SerialServoEnum.EParamSaveResult.IF_Discuss;
                }

                SerialServoEnum.EParamSaveStatus SaveStatus = KrnlAPI.SerialServo.API.AxisParamSaveResult(SerialServoEnum.AxisType.ROT, nID);
                // Polls every 500 ms for as long as the status stays IAP_DISCUSS, blocking the
                // calling thread the whole time.
                while (SaveStatus == SerialServoEnum.EParamSaveStatus.IAP_DISCUSS)
                {
                    MMI_Thread.Sleep(500);
                    SaveStatus = KrnlAPI.SerialServo.API.AxisParamSaveResult(SerialServoEnum.AxisType.ROT, nID);
                }

                // IAP_ERROR ends the save with CNC_Fail; any other final status moves on to the
                // next axis.
                if (SaveStatus == SerialServoEnum.EParamSaveStatus.IAP_ERROR)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::ParamSaveFailed"));
                    return SerialServoEnum.EParamSaveResult.CNC_Fail;
                }
            }

            return SerialServoEnum.EParamSaveResult.Success;
        }
    }
}
