/*
 * Keeps the spindle servo axes reported by the CNC and is the user interface's gateway to their
 * serial parameters, tuning and parameter saving. QueryVenderID must run first: it fills the full
 * axis list through InitConnectSvoList and builds one vendor entry per distinct vendor among the
 * axes that support serial parameters. UpdateAllAxisList then filters that full list into the
 * serial-parameter list that GetAxisInfo and GetNumOfSerialServo read. Most other methods pass an
 * axis ID straight to API, and parameter writes and restores add a reload for a few parameter
 * numbers.
 */
using System;
using System.Collections.Generic;

using Calleno.OpenCNC;
using Calleno.KrnlAPI.SerialServo;

namespace Calleno.MMICommon
{
    using AxisInfo = Machine.SerialServo.AxisInfo;
    using VendorInfo = Machine.SerialServo.VendorInfo;

    sealed class AxisServoInfo : IServoInfo
    {
        /// <summary>
        /// Count of m_SerialServoInfo, set only by UpdateAllAxisList; it stays 0 until that method
        /// runs while the CNC axes are ready.
        /// </summary>
        private int m_nNumOfSerialServo;
        /// <summary>
        /// Every spindle servo axis added by InitConnectSvoList, whether or not it supports serial
        /// parameters.
        /// </summary>
        private List<AxisInfo> m_AllServoInfoList = new List<AxisInfo>();
        /// <summary>
        /// One entry per vendor, holding the first supporting axis ID seen for that vendor and its
        /// parameter capacity.
        /// </summary>
        private List<VendorInfo> m_AxisVendorList = new List<VendorInfo>();
        /// <summary>
        /// The part of m_AllServoInfoList whose axes support serial parameters; GetAxisInfo indexes
        /// into this list.
        /// </summary>
        private List<AxisInfo> m_SerialServoInfo = new List<AxisInfo>();
        /// <summary>
        /// Reused by GetAbsAxesIDList, which clears and refills it on each call.
        /// </summary>
        private List<int> m_AbsAxesIDList = new List<int>();

        #region PUBLIC API - EVENTS 
        public Boolean isSerialParamReady()
        {
            return API.isAxesParamReady;
        }

        public List<AxisInfo> GetAxisInfoList()
        {
            // Returns the list itself, not a copy, so callers see entries that later QueryVenderID
            // calls add.
            return m_AllServoInfoList;
        }

        public List<VendorInfo> GetVendorInfoList()
        {
            return m_AxisVendorList;
        }

        public SerialServoEnum.EParamStatus ParamDump(int nID, int nLength,
                                         ref List<SerialServoStruct.TSerialParamSpec> SerialParamSpec,
                                         ref int nHexFormat)
        {
            return API.AxisParamDump(nID, nLength, ref SerialParamSpec, ref nHexFormat);
        }

        public bool ParamGetValue(int nID, int nParamNo, ref object value)
        {

            // Only PARAMSTATUS_READY counts as success; any other status makes the method return
            // false.
            SerialServoEnum.EParamStatus eStatus = API.AxisParamGetValue(nID, nParamNo, ref value);

            if (eStatus == SerialServoEnum.EParamStatus.PARAMSTATUS_READY)
            {
                return true;
            }

            return false;
        }

        public void ParamPutValue(int nID, int nParamNo, Object value)
        {
            API.AxisParamPutValue(nID, nParamNo, value);
            // For the parameter numbers isNeedReload selects, a reload is requested right after
            // the write; for some of them isNeedReload first blocks for 400 ms.
            if (isNeedReload(nParamNo))
            {
                ParamReloadValue(nID, nParamNo);
            }
        }

        public void ParamRestoreValue(int nID, int nParamNo, Object value)
        {
            API.AxisParamRestoreValue(nID, nParamNo, value);
            // Same reload rule as ParamPutValue, applied after a restore.
            if (isNeedReload(nParamNo))
            {
                ParamReloadValue(nID, nParamNo);
            }
        }

        public void ParamReloadValue(int nID, int nParamNo)
        {
            API.AxisParamReloadValue(nID, nParamNo);
        }

        public int ParamGetStatus(int nID, int nParamNo)
        {
            return API.AxisParamGetStatus(nID, nParamNo);
        }

        public Boolean isReady()
        {
            // Ready means QueryVenderID has found at least one spindle servo axis; serial
            // parameter support is not checked here.
            if (m_AllServoInfoList.Count == 0)
            {
                return false;
            }
            return true;
        }

        public bool isSupportSerialParam(int nID)
        {
            return API.SerialParamIsSupport(nID);
        }

        public void ParamReset(int nID)
        {
            API.AxisParamReset(nID);
        }

        public Boolean isDefaultParamButtonEnable(SerialServoEnum.EVendorID VendorID)
        {
            // True if any axis of the given vendor supports parameter reset, not only the first
            // axis found for that vendor.
            for (int i = 0; i < m_AllServoInfoList.Count; i++)
            {
                if (m_AllServoInfoList[i].VendorID == VendorID && isSupportParamReset(m_AllServoInfoList[i].nAxisID))
                {
                    return true;
                }
            }
            return false;
        }

        public bool isSupportParamReset(int nID)
        {
            return API.AxisIsSupportParamReset(nID);
        }

        public SerialServoEnum.EParamResetStatus GetParamResetStatus(int nID)
        {
            return API.AxisParamGetResetStatus(nID);
        }

        public Boolean isParamSaveButtonVisible(SerialServoEnum.EVendorID VendorID)
        {
            // Unlike isDefaultParamButtonEnable, only the first axis of the vendor decides the
            // answer; a vendor with no axes gives false.
            for (int i = 0; i < m_AllServoInfoList.Count; i++)
            {
                if (m_AllServoInfoList[i].VendorID == VendorID)
                {
                    return API.SerialParamIsNeedSave(m_AllServoInfoList[i].nAxisID);
                }
            }
            return false;
        }

        public List<int> GetAbsAxesIDList()
        {
            // Because the shared list is cleared, a list returned by an earlier call changes as
            // well.
            m_AbsAxesIDList.Clear();
            // Uses AXIS_NULL here, rather than the ST_SPINDLE type used elsewhere in this class.
            int nAxisNum = Cnc.GetSvoDevNum(SerialServoEnum.AxisType.AXIS_NULL);
            int[] nDevIDArray = Cnc.GetSvoDevIDArray(SerialServoEnum.AxisType.AXIS_NULL, nAxisNum);
            // nAxisNum bounds the loop, so the returned array must hold at least that many IDs.
            for (int i = 0; i < nAxisNum; i++)
            {
                if (API.isAbsEncoder(nDevIDArray[i]))
                {
                    m_AbsAxesIDList.Add(nDevIDArray[i]);
                }
            }
            return m_AbsAxesIDList;
        }

        public void QueryVenderID()
        {
            // Axes are appended to m_AllServoInfoList on each call.
            InitConnectSvoList();
            for (int i = 0; i < m_AllServoInfoList.Count; i++)
            {
                int nAxisID = m_AllServoInfoList[i].nAxisID;
                // Axes without serial parameter support add no vendor entry.
                if (API.SerialParamIsSupport(nAxisID))
                {
                    int nAxisParamNum = API.AxisParamGetCapacity(nAxisID);
                    SerialServoEnum.EVendorID EAxisVenderID = m_AllServoInfoList[i].VendorID;
                    VendorInfo AxisVendorInfo = new VendorInfo();
                    // Example: supporting axes 1 and 2 from vendor A and axis 3 from vendor B give
                    // two entries, A with nID 1 and B with nID 3; axis 2 adds nothing because its
                    // vendor is already listed.
                    if (m_AxisVendorList.Count == 0)
                    {
                        AxisVendorInfo.VendorID = EAxisVenderID;
                        AxisVendorInfo.nID = nAxisID;
                        AxisVendorInfo.nParamCapacity = nAxisParamNum;
                        m_AxisVendorList.Add(AxisVendorInfo);
                    }
                    else
                    {
                        bool isVendorExist = false;
                        for (int j = 0; j < m_AxisVendorList.Count; j++)
                        {
                            if (m_AxisVendorList[j].VendorID == EAxisVenderID)
                            {
                                isVendorExist = true;
                                break;
                            }
                        }
                        if (!isVendorExist)
                        {
                            AxisVendorInfo.VendorID = EAxisVenderID;
                            AxisVendorInfo.nID = nAxisID;
                            AxisVendorInfo.nParamCapacity = nAxisParamNum;
                            m_AxisVendorList.Add(AxisVendorInfo);
                        }
                    }
                }
            }
        }

        public void UpdateAllAxisList()
        {
            // If the CNC axes are not ready, the previous filtered list and count stay as they
            // were.
            if (!Machine.SerialServo.isCncAxisReady)
            {
                return;
            }

            m_SerialServoInfo.Clear();
            for (int i = 0; i < m_AllServoInfoList.Count; i++)
            {
                AxisInfo AxisInfo = m_AllServoInfoList[i];
                if (isSupportSerialParam(AxisInfo.nAxisID))
                {
                    m_SerialServoInfo.Add(AxisInfo);
                }
            }

            // Callers must keep GetAxisInfo indexes below this count.
            m_nNumOfSerialServo = m_SerialServoInfo.Count;
        }

        public AxisInfo GetAxisInfo(int nIndex)
        {
            // nIndex is a position in the filtered list, not an axis ID; an index past the end
            // throws ArgumentOutOfRangeException.
            return m_SerialServoInfo[nIndex];
        }

        public int GetNumOfSerialServo()
        {
            return m_nNumOfSerialServo;
        }

        /// <summary>
        /// The tuning methods use the AxisInfo only for its nAxisID; API fills isSupportLimit.
        /// </summary>
        public Boolean TuningIsSupport(AxisInfo AxisInfo, ref Boolean isSupportLimit)
        {
            return API.isSupportTuning(AxisInfo.nAxisID, ref isSupportLimit);
        }

        public Boolean TuningSet1stLimit(AxisInfo AxisInfo)
        {
            return API.SetTuning1stLimit(AxisInfo.nAxisID);
        }

        public Boolean TuningSet2ndLimit(AxisInfo AxisInfo)
        {
            return API.SetTuning2ndLimit(AxisInfo.nAxisID);
        }

        public SerialServoEnum.ELimitCheck TuningLimitCheck(AxisInfo AxisInfo, ref double MinRange, ref double MaxRange)
        {
            return API.TuningLimitCheck(AxisInfo.nAxisID, ref MinRange, ref MaxRange);
        }

        public Boolean TuningGetDefault(AxisInfo AxisInfo, ref int nTuningMode, ref int nMachineType)
        {
            return API.TuningGetDefault(AxisInfo.nAxisID, ref nTuningMode, ref nMachineType);
        }

        public Boolean TuningSetData(AxisInfo AxisInfo, int nTuningMode, int nMachineType)
        {
            return API.TuningSetData(AxisInfo.nAxisID, nTuningMode, nMachineType);
        }

        public Boolean TuningStartCheck(AxisInfo AxisInfo)
        {
            return API.TuningStartCheck(AxisInfo.nAxisID);
        }

        public Boolean TuningStart(AxisInfo AxisInfo)
        {
            return API.TuningStart(AxisInfo.nAxisID);
        }

        public Boolean TuningStop(AxisInfo AxisInfo)
        {
            return API.TuningStop(AxisInfo.nAxisID);
        }

        public SerialServoEnum.ETuningStatus TuningGetStatus(AxisInfo AxisInfo, ref int nResult)
        {
            return API.TuningGetStatus(AxisInfo.nAxisID, ref nResult);
        }

        public Boolean TuningSetWatchMode(AxisInfo AxisInfo, int isWatchMode)
        {
            return API.TuningSetWatchMode(AxisInfo.nAxisID, isWatchMode);
        }

        public SerialServoEnum.EParamSaveResult SaveSerialParam(List<int> AxisIDList, bool isSpindle)
        {
            // Axes are saved one at a time; the first unsupported or failed save shows a message
            // and returns at once, so later axes are not saved.
            for (int i = 0; i < AxisIDList.Count; i++)
            {
                int nAxisID = AxisIDList[i];
                if (!API.AxisParamMemorySave(SerialServoEnum.AxisType.ST_SPINDLE, nAxisID))
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::NotSupportMemorySave"));
                    return SerialServoEnum.EParamSaveResult.NotSupport;
                }
                SerialServoEnum.EParamSaveStatus eSaveParamStatus = API.AxisParamSaveResult(SerialServoEnum.AxisType.ST_SPINDLE, nAxisID);
                // Polls every 500 ms while the save is still in its initial state; there is no
                // time limit, so the call blocks until the status changes.
                while (eSaveParamStatus == SerialServoEnum.EParamSaveStatus.PARAMMEMORYSAVE_INIT)
                {
                    OpenCNC.Threading.MMI_Thread.Sleep(500);
                    eSaveParamStatus = API.AxisParamSaveResult(SerialServoEnum.AxisType.ST_SPINDLE, nAxisID);
                }
                if (eSaveParamStatus == SerialServoEnum.EParamSaveStatus.PARAMMEMORYSAVE_FAIL)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::ParamSaveFailed"));
                    return SerialServoEnum.EParamSaveResult.Failed;
                }
            }
            // Also returned for an empty ID list.
            return SerialServoEnum.EParamSaveResult.Sucess;
        }
        #endregion

        #region PRIVATE API
        private Boolean isNeedReload(int nParamNo)
        {
            // Only these four parameter numbers cause a reload after a write or restore; 2030 and
            // 3904 also wait 400 ms on the calling thread before returning.
            switch (nParamNo)
            {
                case 2031:
                case 2033:
                    return true;
                case 2030:
                case 3904:
                    OpenCNC.Threading.MMI_Thread.Sleep(400);
                    return true;
                default:
                    return false;
            }
        }

        private void InitConnectSvoList()
        {
            // Only ST_SPINDLE devices are collected, and each entry is tagged with that type.
            int nAxisNum = Cnc.GetSvoDevNum(SerialServoEnum.AxisType.ST_SPINDLE);
            int[] nDevIDArray = Cnc.GetSvoDevIDArray(SerialServoEnum.AxisType.ST_SPINDLE, nAxisNum);
            for (int i = 0; i < nAxisNum; i++)
            {
                AxisInfo AxisInfo = new AxisInfo();
                int nAxisID = nDevIDArray[i];
                AxisInfo.nAxisID = nAxisID;
                AxisInfo.nAxisType = SerialServoEnum.AxisType.ST_SPINDLE;
                // The axis name comes from a name handle in the CNC axis variables and is looked
                // up as a resource key, so handle 5 gives the key ASName::ID=5.
                int nNameID = (int)Cnc.AxisVar[SerialServoEnum.AxisType.ST_SPINDLE, nAxisID, EAxisVarNo.AXIS_VAR_AXIS_NAME_HANDLE];
                AxisInfo.szName = ResMap.Lookup("ASName::ID=" + nNameID);
                AxisInfo.VendorID = (SerialServoEnum.EVendorID)Cnc.AxisVar[SerialServoEnum.AxisType.ST_SPINDLE, nAxisID, EAxisVarNo.AXIS_VAR_AXIS_VENDOR_ID];
                Boolean isSupportLimit = false;
                // Tuning and limit support are read once here and kept on the entry.
                AxisInfo.isSupportTuning = API.isSupportTuning(nAxisID, ref isSupportLimit);
                AxisInfo.isSupportLimit = isSupportLimit;

                m_AllServoInfoList.Add(AxisInfo);
            }
        }
        #endregion
    }
}
