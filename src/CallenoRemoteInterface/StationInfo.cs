/*
 * Keeps one remote-interface station's configured parameter settings beside the installed status
 * read from the interface, and compares the two. The constructor allocates 16 module slots on each
 * side, reads both through the API and clamps out-of-range values. Callers then edit the settings
 * (reset, copy from install, set R values), push them with WriteToMemory, and poll module and
 * debug state. ID, bEnabled and SettingState are all derived from the two station IDs and the
 * per-module fields.
 */
using Calleno.OpenCNC;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC.CallenoRemoteInterfaceStruct;
using Calleno.OpenCNC.CallenoRemoteInterfaceEnum;

namespace Calleno.MMICommon.CallenoRemoteInterface {
	internal class StationInfo
    {
        private int m_nComNo;
        private int m_nStnNo;

        private TStationInfo m_ParamSetting;
        private TStationInfo m_InstallStatus;
        private TStationState m_ModuleState;
        private TStationDbState m_DebugState;

        /// <summary>
        /// True when either side names the station, so a station that is installed but not
        /// configured still counts as enabled.
        /// </summary>
        public bool bEnabled
        {
            get
            {
                return ( m_InstallStatus.nID > 0 || m_ParamSetting.nID > 0);
            }
        }

        public int ID
        {
            get
            {
                // Agreement wins first, then the installed ID, then the setting. Installed 3 with
                // setting 0 gives 3, installed 0 with setting 5 gives 5, and installed 3 with
                // setting 5 gives 3.
                if (m_InstallStatus.nID == m_ParamSetting.nID)
                    return m_ParamSetting.nID;
                else if (m_InstallStatus.nID > 0)
                    return m_InstallStatus.nID;
                else
                    return m_ParamSetting.nID;
            }
        }        

        public EStationSetting SettingState          
        {
            get
            {
                // Differing station IDs decide the result on their own: a setting of 0 means
                // Disabled even when hardware is installed, and any other mismatch is a Warning.
                if (m_ParamSetting.nID != m_InstallStatus.nID)
                {
                    if (m_ParamSetting.nID == 0)
                        return EStationSetting.Disabled;
                    else
                        return EStationSetting.Warning;
                }

                // With equal IDs, a Warning comes from the first of the 16 modules whose slot,
                // hardware ID, serial number, device type or firmware text differ. Module ID,
                // device mode and R values are not compared, so equal IDs with all modules
                // matching give Normal.
                for (int i = 1; i <= 16; i++)
                {
                    var p = m_ParamSetting.moduleInfoArray[i - 1];
                    var s = m_InstallStatus.moduleInfoArray[i-1];
                    if (p.nSlotID != s.nSlotID || 
                        p.nHardwareID != s.nHardwareID ||
                        p.nSerialNo != s.nSerialNo ||
                        p.szDeviceType != s.szDeviceType ||
                        p.szFirmwareVer != s.szFirmwareVer)
                    {
                        return EStationSetting.Warning;
                    }
                }

                return EStationSetting.Normal;
            }
        }

        public StationInfo(int nComNo, int nStnNo)
        {
            m_nComNo = nComNo;
            m_nStnNo = nStnNo;

            m_ParamSetting = new TStationInfo();
            m_ParamSetting.moduleInfoArray = new TModuleInfo[16];

            m_InstallStatus = new TStationInfo();
            m_InstallStatus.moduleInfoArray = new TModuleInfo[16];

            for (int i = 0; i < 16; i++)
            {
                m_ParamSetting.moduleInfoArray[i] = new TModuleInfo();
                // Empty strings keep the device type and firmware fields from being null before
                // ReadInfo runs.
                m_ParamSetting.moduleInfoArray[i].szFirmwareVer = "";
                m_ParamSetting.moduleInfoArray[i].szDeviceType = "";

                m_InstallStatus.moduleInfoArray[i] = new TModuleInfo();
                m_InstallStatus.moduleInfoArray[i].szFirmwareVer = "";
                m_InstallStatus.moduleInfoArray[i].szDeviceType = "";
            }

            m_ModuleState = new TStationState();
            m_ModuleState.moduleStatusArray = new byte[16];                     

            m_DebugState = new TStationDbState();

            // Fills both structures in place through ref arguments. The range checks below run
            // afterwards, so they apply to the values just read.
            ReadInfo();

            //防呆           
            if (m_InstallStatus.nID < 0 || m_InstallStatus.nID > 16)
            {
                m_InstallStatus.nID = 0;
            }
            if (m_InstallStatus.nModuleCount < 0 || m_InstallStatus.nModuleCount > 16)
            {
                m_InstallStatus.nModuleCount = 0;
            }

            //防呆
            if (m_ParamSetting.nID < 0 || m_ParamSetting.nID > 16)
            {
                m_ParamSetting.nID = 0;
            }
            if (m_ParamSetting.nModuleCount < 0 || m_ParamSetting.nModuleCount > 16)
            {
                m_ParamSetting.nModuleCount = 0;
            }                              
        }

        public void ReadInfo()
        {
            CallenoRemoteInterfaceAPI.ReadStationInfo(m_nComNo, m_nStnNo, ref m_ParamSetting, ref m_InstallStatus);            
        }

        public bool ReadDbState()
        {
            // False only when the interface failed to initialise. A station with no configured ID
            // skips the read but reports success, and the last debug state stays unchanged.
            if (false == SRI.bInitSuccess)
                return false;                      

            if (m_ParamSetting.nID <= 0)
                return true;

            return CallenoRemoteInterfaceAPI.ReadStationDbState(m_nComNo, m_nStnNo, ref m_DebugState);
        }

        public bool ReadModuleState()
        {
            if (false == SRI.bInitSuccess)
                return false;            

            if (m_ParamSetting.nID <= 0)
                return true;

            return CallenoRemoteInterfaceAPI.ReadStationState(m_nComNo, m_nStnNo, ref m_ModuleState);
        }

        public void Reset()
        {
            // Sets the configured ID, count, per-module identity and R values to zero or empty;
            // slot IDs and the install side are not touched. SettingState then reports Disabled
            // whenever hardware is installed.
            m_ParamSetting.nID = 0;
            m_ParamSetting.nModuleCount = 0;
            for (int i = 0; i < 16; ++i)
            {
                m_ParamSetting.moduleInfoArray[i].nModuleID = 0;
                m_ParamSetting.moduleInfoArray[i].nHardwareID = 0;
                m_ParamSetting.moduleInfoArray[i].nDeviceMode = 0;
                m_ParamSetting.moduleInfoArray[i].nSerialNo = 0;
                m_ParamSetting.moduleInfoArray[i].szDeviceType = "";
                m_ParamSetting.moduleInfoArray[i].szFirmwareVer = "";
                m_ParamSetting.moduleInfoArray[i].nRValue_Read = 0;
                m_ParamSetting.moduleInfoArray[i].nRValue_Write = 0;
                m_ParamSetting.moduleInfoArray[i].nRValue_ReadSize = 0;
                m_ParamSetting.moduleInfoArray[i].nRValue_WriteSize = 0;
            }           
        }

        public void SyncSettingWithInstall()
        {
            m_ParamSetting.nID = m_InstallStatus.nID;
            m_ParamSetting.nModuleCount = m_InstallStatus.nModuleCount;

            for (int i = 0; i < 16; ++i)
            {
                m_ParamSetting.moduleInfoArray[i].nSlotID = m_InstallStatus.moduleInfoArray[i].nSlotID;
                m_ParamSetting.moduleInfoArray[i].nModuleID = m_InstallStatus.moduleInfoArray[i].nModuleID; 
                m_ParamSetting.moduleInfoArray[i].nHardwareID = m_InstallStatus.moduleInfoArray[i].nHardwareID; 
                m_ParamSetting.moduleInfoArray[i].nDeviceMode = m_InstallStatus.moduleInfoArray[i].nDeviceMode; 
                m_ParamSetting.moduleInfoArray[i].nSerialNo = m_InstallStatus.moduleInfoArray[i].nSerialNo; 
                m_ParamSetting.moduleInfoArray[i].szDeviceType = m_InstallStatus.moduleInfoArray[i].szDeviceType; 
                m_ParamSetting.moduleInfoArray[i].szFirmwareVer = m_InstallStatus.moduleInfoArray[i].szFirmwareVer;
                m_ParamSetting.moduleInfoArray[i].nRValue_ReadSize = m_InstallStatus.moduleInfoArray[i].nRValue_ReadSize;
                m_ParamSetting.moduleInfoArray[i].nRValue_WriteSize = m_InstallStatus.moduleInfoArray[i].nRValue_WriteSize;

                // R values are kept unless the installed module has no read or write area, in
                // which case they are zeroed. Every other module field is overwritten from the
                // install side.
                if (m_ParamSetting.moduleInfoArray[i].nRValue_ReadSize == 0)
                    m_ParamSetting.moduleInfoArray[i].nRValue_Read = 0;
                if (m_ParamSetting.moduleInfoArray[i].nRValue_WriteSize == 0)
                    m_ParamSetting.moduleInfoArray[i].nRValue_Write = 0;
            }
        }
        

        public bool WriteToMemory()
        {
            // Only the settings side is sent; the installed status is never written by this class.
            return CallenoRemoteInterfaceAPI.WriteStationInfo(m_nComNo, m_nStnNo, m_ParamSetting);
        }

        public TStationInfo GetParamSettingData()
        {
            return m_ParamSetting;
        }

        public TStationInfo GetInstallStatusData()
        {
            return m_InstallStatus;
        }

        public TStationDbState GetDebugStateData()
        {
            return m_DebugState;
        }

        /// <summary>
        /// nModuleNo is 1-based, so 1 maps to index 0, and it must be 1..16. The value is stored
        /// only if the module has a read area, and the short cast keeps the low 16 bits, so 70000
        /// becomes 4464.
        /// </summary>
        public bool SetModuleReadRValue(int nModuleNo, int nRValue)
        {
            if ( m_ParamSetting.moduleInfoArray[nModuleNo-1].nRValue_ReadSize <= 0)
                return false;

            m_ParamSetting.moduleInfoArray[nModuleNo - 1].nRValue_Read = (short)nRValue;            

            return true;
        }

        public bool SetModuleWriteRValue(int nModuleNo, int nRValue)
        {
            if (m_ParamSetting.moduleInfoArray[nModuleNo - 1].nRValue_WriteSize <= 0)
                return false;

            m_ParamSetting.moduleInfoArray[nModuleNo - 1].nRValue_Write = (short)nRValue;
            return true;
        }

        public bool UpdateFirmware(bool[] bModuleSelected, string szFileName)
        {
            // Deselects every slot whose installed slot ID is 0 by changing the caller's array in
            // place, so the array needs at least 16 entries.
            for (int i = 0; i < 16; ++i)
            {
                if (m_InstallStatus.moduleInfoArray[i].nSlotID == 0)
                    bModuleSelected[i] = false;
            }

            return CallenoRemoteInterfaceAPI.UpdateFirmware(m_nComNo, m_nStnNo, bModuleSelected, szFileName);
        }
    }
}
