/*
 * Caches one COM port's configuration and database state, read from and written to through
 * CallenoRemoteInterfaceAPI by port number. The constructor reads the configuration once and
 * records whether that worked; if it failed, it puts an error message into the caller's string,
 * and SaveConfig and ReadDbState then return false. The setters change only the cached
 * configuration, which reaches the API only when SaveConfig is called.
 */
using Calleno.OpenCNC;
using Calleno.OpenCNC.CallenoRemoteInterfaceStruct;
using Calleno.OpenCNC.CallenoRemoteInterfaceEnum;

namespace Calleno.MMICommon.CallenoRemoteInterface
{
    class ComPortInfo
    {
        private int m_nComNo;
        private bool m_bInitSuccess;
        private TComPortConfig m_Config;
        private TComPortDbState m_DbState;

        /// <summary>
        /// The only property with a getter; the other settings are read back through GetConfigData.
        /// </summary>
        public bool bEnabled
        {
            set { m_Config.bEnabled = value;  }
            get { return m_Config.bEnabled; }
        }

        public EProtocolType ProtocolType
        {
            set { m_Config.ProtocolType = value; }
        }

        public EBaudrateType BaudrateType
        {
            set { m_Config.BaudrateType = value; }
        }

        public EControlMode ControlMode
        {
            set { m_Config.ControlMode = value; }
        }

        public int ScanTime
        {
            set { m_Config.nScanTime = value; }
        }

        public int Timeout
        {
            set { m_Config.nTimeout = value; }
        }

        public ComPortInfo(int nComNo, ref string szErrMsg)
        {
            m_nComNo = nComNo;
            // m_bInitSuccess is set only here, so a later successful call to ReadConfig does not
            // re-enable SaveConfig or ReadDbState.
            m_bInitSuccess = ReadConfig();
            if (m_bInitSuccess == false)
            {
                // On success szErrMsg is left as the caller passed it, e.g. COM3 failing gives
                // "COM3 error.".
                szErrMsg = string.Format("COM{0} error.", m_nComNo);
            }
        }

        public bool ReadConfig()
        {
            return CallenoRemoteInterfaceAPI.ReadComPortConfig(m_nComNo, ref m_Config);
        }

        public bool SaveConfig()
        {
            if (m_bInitSuccess == false)
            {
                return false;
            }
            return CallenoRemoteInterfaceAPI.WriteComPortConfig(m_nComNo, m_Config);
        }

        public bool ReadDbState()
        {
            if (m_bInitSuccess == false)
            {
                return false;
            }
            // A disabled port reports success without reading, so m_DbState keeps its previous
            // contents, or its default value if it was never read.
            if (m_Config.bEnabled == false)
            {
                return true;
            }
            return CallenoRemoteInterfaceAPI.ReadComPortDbState(m_nComNo, ref m_DbState);
        }

        public TComPortConfig GetConfigData()
        {
            return m_Config;
        }

        public TComPortDbState GetDbStateData()
        {
            return m_DbState;
        }

    }
}
