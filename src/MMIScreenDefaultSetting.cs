/*
 * Builds the list of screen names enabled for the current CNC type. Init must run before
 * GetEnableScreen, because Init creates the list; calling Init again replaces the old list with a
 * rebuilt one. Init picks a full set for the default type and any unmatched type, or a reduced set
 * for the robot type. Both sets are composed from group helpers, several of which add entries only
 * when Machine flags allow.
 */
using System.Collections.Generic;

namespace Calleno.MMICommon
{
    internal class MMIScreenDefaultSetting
    {
        #region members
        /// <summary>
        /// Shared by all callers. GetEnableScreen returns this instance itself, so a change made by
        /// one caller is seen by every other caller until the next Init.
        /// </summary>
        private static List<string> m_EnableScreen;
        #endregion

        #region Public Function
        public static void Init() 
        {
            m_EnableScreen = new List<string>();
            // Any type other than ROBOT, including values with no case of their own, falls through
            // to the full set.
            switch (MMIConfig.GetCncType()) 
            {
                case MMIConfigSpace.EMMIScreenType.ROBOT:
                    {
                        Init_ROBOT();
                        break;
                    }
                case MMIConfigSpace.EMMIScreenType.Default:
                default:
                    {

                        Init_ALL();
                        break;
                    }
            }
        }

        public static List<string> GetEnableScreen() 
        {
            // Returns null if Init has not been called yet.
            return m_EnableScreen;
        }
        #endregion

        #region Private Function 

        #region Init List
        /// <summary>
        /// Like every helper below, appends to the list created in Init; called first it would
        /// throw NullReferenceException.
        /// </summary>
        private static void Init_Base() 
        {
            m_EnableScreen.Add("Scr_WorkPiece");
            m_EnableScreen.Add("Scr_Param");
            m_EnableScreen.Add("Scr_SystemSet");
            m_EnableScreen.Add("Scr_ClientConf");
            m_EnableScreen.Add("Scr_ServerConf");
            m_EnableScreen.Add("Scr_DipoleLog");
            m_EnableScreen.Add("Scr_AuthoManager");
            m_EnableScreen.Add("Scr_MMIConfig");
            m_EnableScreen.Add("Scr_NetSet");
            m_EnableScreen.Add("Scr_WifiSet");
            m_EnableScreen.Add("Scr_About");
            m_EnableScreen.Add("Scr_PopupAutho");
            m_EnableScreen.Add("Scr_AdjustApplication");
            m_EnableScreen.Add("Scr_TuningMenu");
            m_EnableScreen.Add("Scr_NotchFilter_Laser");
            m_EnableScreen.Add("Scr_NotchFilter_Spd");
            m_EnableScreen.Add("Scr_NotchFilter_Axis");
            m_EnableScreen.Add("Scr_MCodeGroupTable");
            m_EnableScreen.Add("Scr_MakerInfo");
            m_EnableScreen.Add("Scr_CallenoEagleEye");
        }


        private static void Init_HSHP() {
            m_EnableScreen.Add("Scr_HSHPParam");
        }

        /// <summary>
        /// Backup and restore screens belong to this group, so both configurations include them.
        /// </summary>
        private static void Init_Dianostic() {
            m_EnableScreen.Add("Scr_ExportItem");
            m_EnableScreen.Add("Scr_Diagnostic");
            m_EnableScreen.Add("Scr_InstallSW");
            m_EnableScreen.Add("Scr_Backup");
            m_EnableScreen.Add("Scr_Restore");
            m_EnableScreen.Add("Scr_MacroMgr");
            m_EnableScreen.Add("Scr_SysFileMgr");
            m_EnableScreen.Add("Scr_SelBootPic");
            m_EnableScreen.Add("Scr_InstallImg");
            m_EnableScreen.Add("Scr_OpLogData");
            m_EnableScreen.Add("Scr_SystemInfo");
            m_EnableScreen.Add("Scr_Ladder");
            m_EnableScreen.Add("Scr_DriverDiag");
        }

        private static void Init_Tool() {
            #region Tool
            m_EnableScreen.Add("Scr_ToolManagement");
            // Lathe machines get the lathe tool screens. Otherwise the multi-table mill screen
            // needs both flags, and any other non-lathe machine gets the single mill tool screen.
            if (Machine.isLathe)
            {
                m_EnableScreen.Add("Scr_ToolLathe");
                m_EnableScreen.Add("Scr_LatheWorkpieceShift");
            }
            else 
            {
                m_EnableScreen.Add("Scr_ToolNo");
                if (Machine.isMultiToolTable && Machine.isMill)
                {
                    m_EnableScreen.Add("Scr_MultiToolMill");
                }
                else 
                {
                    m_EnableScreen.Add("Scr_ToolMill");    
                }
            }
            #endregion
        }


        private static void Init_MonitorAndTxtSeries() {
            #region Monitor

            // Exactly one axes group gets the single monitor screen; any other count, including 0
            // or more than 3, gets exactly the three S1 to S3 screens.
            if (Machine.AxesGroup.CurrGpNum == 1)
            {
                m_EnableScreen.Add("Scr_Monitor");
            }
            else 
            {
                m_EnableScreen.Add("Scr_MonitorS1");
                m_EnableScreen.Add("Scr_MonitorS2");
                m_EnableScreen.Add("Scr_MonitorS3");
            }

            #endregion
            #region Txt Series
            m_EnableScreen.Add("Scr_DeltaAngle");
            m_EnableScreen.Add("Scr_TxtEditor");
            m_EnableScreen.Add("Scr_FileMgr");
            m_EnableScreen.Add("Scr_Simu");
            m_EnableScreen.Add("Scr_WorkRecord");
            m_EnableScreen.Add("Scr_MDI");
            m_EnableScreen.Add("Scr_FileSel");
            m_EnableScreen.Add("Scr_SimuParam");
            #endregion
        }

        private static void Init_AutoToolSeries() {
            m_EnableScreen.Add("Scr_FeatureCoordinate");
            m_EnableScreen.Add("Scr_AutoCenter");
            m_EnableScreen.Add("Scr_AutoTool");
        }

        private static void Init_CustomSeries() {
            m_EnableScreen.Add("Scr_MyFavorite");
            m_EnableScreen.Add("Scr_KeyBoard");
            m_EnableScreen.Add("Scr_PopupInput");
            m_EnableScreen.Add("Scr_CallenoFileSystem");
            m_EnableScreen.Add("Scr_FileCleanSetting");
        }

        /// <summary>
        /// Init_Alarm, Init_SRI, Init_IOMappingTable and Init_Home add fixed names with no machine
        /// checks.
        /// </summary>
        private static void Init_Alarm() {
            m_EnableScreen.Add("Scr_Alarm");
        }

        private static void Init_DeviceManager()
        {
            m_EnableScreen.Add("Scr_DeviceManager");
        }

        private static void Init_SerialSeries() {
            // Without serial servo, none of the serial screens are added, even when the PLC-axis
            // or turret flags are set.
            if (!Machine.isSerialServo) { return;}
            m_EnableScreen.Add("Scr_SerialParamMenu");
            m_EnableScreen.Add("Scr_SerialParam");
            m_EnableScreen.Add("Scr_SerialParamReset");
            m_EnableScreen.Add("Scr_AutoTune");
            m_EnableScreen.Add("Scr_AbsoluteSetting");
            m_EnableScreen.Add("Scr_SerialServoInfo");
            // The PLC-axis and turret pairs are independent, so either, both or neither may be
            // added.
            if (Machine.isEnableSerialPLCAxis) {
                m_EnableScreen.Add("Scr_SPLCACncParam");
                m_EnableScreen.Add("Scr_SPLCADiag");
            }
            if (Machine.isEnableRotTurrent) {
                m_EnableScreen.Add("Scr_RotCncParam");
                m_EnableScreen.Add("Scr_RotDiag");
            }
        }

        private static void Init_SRI() {
            m_EnableScreen.Add("Scr_SRIDiagnostic");
            m_EnableScreen.Add("Scr_SRIComParam");
            m_EnableScreen.Add("Scr_SRIDeviceParam");
        }

        private static void Init_ParallelMech() {
            m_EnableScreen.Add("Scr_ParallelMechParam");
        }

        private static void Init_OnlineService()
        {
            m_EnableScreen.Add("Scr_ServiceUser");
            m_EnableScreen.Add("Scr_CallenoWechat");
            m_EnableScreen.Add("Scr_OnlineService");
        }

        private static void Init_IOMappingTable() {
            m_EnableScreen.Add("Scr_IOMappingTable");
        }

        private static void Init_Home() { 
            m_EnableScreen.Add("Scr_AppHome");
        }
        #endregion

        #region Enable List
        /// <summary>
        /// The call order only sets the order of names in the list. No helper checks for
        /// duplicates, and the groups called here add distinct names.
        /// </summary>
        private static void Init_ALL()
        {
            Init_Base();
            Init_HSHP();
            Init_Dianostic();
            Init_Tool();
            Init_MonitorAndTxtSeries();
            Init_AutoToolSeries();
            Init_CustomSeries();
            Init_Alarm();
            Init_SerialSeries();
            Init_SRI();
            Init_ParallelMech();
            Init_DeviceManager();
            Init_OnlineService();
            Init_IOMappingTable();
            Init_Home();

        }


        /// <summary>
        /// The robot set skips the HSHP, tool, monitor, auto-tool and parallel-mechanism groups. It
        /// adds five text-series screens by hand instead of calling Init_MonitorAndTxtSeries,
        /// leaving out Scr_DeltaAngle, Scr_Simu and Scr_SimuParam. Device manager comes after Home
        /// here, so the list order differs from the full set.
        /// </summary>
        private static void Init_ROBOT()
        {
            #region Turn On
            Init_Base();
            Init_Dianostic();
            Init_CustomSeries();
            Init_Alarm();
            Init_SerialSeries();
            Init_SRI();
            Init_OnlineService();
            Init_IOMappingTable();
            Init_Home();
            Init_DeviceManager();
            m_EnableScreen.Add("Scr_TxtEditor");
            m_EnableScreen.Add("Scr_FileMgr");
            m_EnableScreen.Add("Scr_MDI");
            m_EnableScreen.Add("Scr_FileSel");
            m_EnableScreen.Add("Scr_WorkRecord");
            #endregion
        }



        #endregion
        #endregion
    }



}
