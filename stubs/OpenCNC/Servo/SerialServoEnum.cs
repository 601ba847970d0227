// Stand-in for the maker's Calleno.OpenCNC.SerialServoEnum: the enums of the serial servo-drive API.
// Values are this stand-in's own; names the callers use as synonyms share one value.
namespace Calleno.OpenCNC
{
    public static class SerialServoEnum
    {
        /// <summary>Axis kinds; the callers' many names for one kind share its value (AXIS_NULL: no kind, every axis). The CNC's own servo
        /// devices are kind 0, as the callers' default(AxisType) takes them (ball bar); the system backup names
        /// the kinds it saves by number: 0 the CNC's drives, 6 the normal (loader) axes, 2 the PLC axes, 3 the turret.</summary>
        public enum AxisType
        {
            AXIS_NULL = 4,
            // Plain (feed, linear) axis; NormalAxisServoAPI's "normal axis".
            AXIS = 6, EAT_Axis = AXIS, NORMAL_AXIS = AXIS, NormalAxis = AXIS, NorAxis = AXIS, AType_Normal = AXIS, AXIS_NORMAL = AXIS,
            XYZ_AXIS = AXIS, X_Axis = AXIS, axis = AXIS, Linear = AXIS, SVO = AXIS,
            // Spindle.
            SPINDLE = 1, Spindle = SPINDLE, SPD = SPINDLE, MainSpd = SPINDLE,
            // The CNC's own servo devices, axes and spindles together (AxisServoInfo's list, "ASName").
            AXIS_SPINDLE = 0, ST_SPINDLE = AXIS_SPINDLE, EAT_Virtual_SV = AXIS_SPINDLE, Axis = AXIS_SPINDLE, AXIS_TYPE_MOTION = AXIS_SPINDLE,
            AXIS_TYPE_SERIAL = AXIS_SPINDLE, CNC = AXIS_SPINDLE, Feed = AXIS_SPINDLE, RUNNING_AXIS = AXIS_SPINDLE, Tool = AXIS_SPINDLE,
            Calleno = AXIS_SPINDLE, Ecat_NAx = AXIS_SPINDLE, AType_All = AXIS_SPINDLE,
            // Serial PLC axis.
            SPLC_AXIS = 2, EAT_Spindle = SPLC_AXIS, SPLCA = SPLC_AXIS, SPLCA_Axis = SPLC_AXIS, SPLA = SPLC_AXIS, AType_SPLC = SPLC_AXIS,
            AXIS_TYPE_SPLC = SPLC_AXIS, SerialPLC = SPLC_AXIS, PLC = SPLC_AXIS, SPindle = SPLC_AXIS,
            // Rotary turret / table.
            ROT_TURRET = 3, EAT_Rot = ROT_TURRET, ROT = ROT_TURRET, ROT_Axis = ROT_TURRET, AType_ROT = ROT_TURRET, AXIS_TYPE_ROT = ROT_TURRET,
            RotTurrent = ROT_TURRET, RotaryTable = ROT_TURRET,
            EAT_Axis_1 = 5
        }
        public enum EAxisVar { MachCoord = 2, UnitIndex = 10 }
        public enum EClearMultiTurnAbsEncResult { Success, Fail, NotSvOff, Unsupport }
        public enum EDisplayFormat { INT = 0, EDF_INT = INT, Hex = 1 }
        public enum EFunctionType { CNC, SPindle, RotaryTable }
        public enum ELimitCheck { Normal, MIN_LIMIT, MAX_LIMIT }
        public enum EMotorStatus { Off }
        public enum EParamDef { NORMAL_PARAM = 0, COMM_PARAM = 1 }
        public enum EParamListUMIII { ABSAxes, NotchFilter0, NotchFilter1, VelInterpolatorSwitch }
        public enum EParamResetStatus { EPrm_DONE, EPrm_GOING, EPrm_ERROR }
        public enum EParamSaveResult
        {
            Success = 0, Successful = Success, Sucess = Success, Fail = 1, FAIL = Fail, Failed = Fail, Failure = Fail, fail = Fail,
            CNC_Fail = Fail, NotSupport = 2, Not_Support = NotSupport, IF_Discuss = NotSupport
        }
        public enum EParamSaveStatus
        {
            Done = 0, IN_PROGRESS = 1, PARAMMEMORYSAVE_INIT = IN_PROGRESS, IAP_DISCUSS = IN_PROGRESS, Querying = IN_PROGRESS,
            FAIL = 2, PARAMMEMORYSAVE_FAIL = FAIL, IAP_ERROR = FAIL, Error = FAIL, Unsaved = 3
        }
        public enum EParamStatus { Success = 0, GET_SUCCESS = Success, PARAMSTATUS_READY = Success, Ready = Success, Fail = 1 }
        // E_SYN_MIIPLUS / E_SYN_MIII: the Mechatrolink-II / -III links under the names the drive-parameter backup uses.
        public enum EProtocol { Undefined, Mechatrolink, Mechatrolink3, EtherCat, ECAT_SYN_MIIPLUS, ECAT_SYN_MIII, ModbusRtuSlave, E_SYN_MIIPLUS = Mechatrolink, E_SYN_MIII = Mechatrolink3 }
        public enum ETuningResult
        {
            ETUNINGRESULT_NORESULT = 0, None = ETUNINGRESULT_NORESULT, ETUNING_RESULT_NONE = ETUNINGRESULT_NORESULT,
            BeforeAutoTuning = ETUNINGRESULT_NORESULT, Success = 1, nResultSucceed = Success, BreakByUser, ETUNINGRESULT_ALM_OCCUR,
            ETUNINGRESULT_INERTIA_ESTIMATE_ERR, ETUNINGRESULT_INTERUP_BYABNORMAL, ETUNINGRESULT_OPERATION_ERR,
            ETUNINGRESULT_STOP_BY_PLC, ETUNINGRESULT_STOP_BY_POWEROFF, ETUNINGRESULT_TUNING_FAIL, ETUNING_RESULT_BREAK,
            ETUNING_RESULT_STOP, Error, nAbnormalFactor, nInertiaEstimateError, nServoError, nStopByUserCancel, nTunningFail,
            nWrongOperation
        }
        /// <summary>Tuning items; the flows name the machine type TYPE and the mode MODE (their ToString(), as the flows compare them; this order gives those names).</summary>
        public enum ETuningSelect { ETUNINGSELECT_MACHINETYPE = 0, TYPE = ETUNINGSELECT_MACHINETYPE, Machine = ETUNINGSELECT_MACHINETYPE, MODE = 1, ETUNINGSELECT_TUNINGMODE = MODE, Position, Spindle, Velocity }
        public enum ETuningStatus
        {
            Idle = 0, ETUNINGSTATUS_NORMAL = 1, ETUNING_STATUS_BUSY = ETUNINGSTATUS_NORMAL, Working = ETUNINGSTATUS_NORMAL,
            nTuningProcessing = ETUNINGSTATUS_NORMAL, onTuning = ETUNINGSTATUS_NORMAL
        }
        public enum EVendorID
        {
            // Calleno_M3 keeps 12 (the settings file's V1); the menu's, the parameter tables' and the tuning flows' names for one drive share its value
            // (MITSUBISHI_JE_SERIES: SerialParamSchemaList reads back the P/D0/D1/Fn numbers DriverInfo writes for CALLENO).
            Unknown, CALLENO_Extend, CALLENO_V2, CALLENO_Virtual, CallenoSPEJH, CallenoSPJH, Calleno_FAGOR_5oV, Calleno_Fagor,
            Calleno_M2, Calleno_M3 = 12, Calleno_M3_EtherCAT, Calleno_YaskawaSigmaII, Calleno_YaskawaSigmaII_PA,
            EVednor_PANASONIC_A6B, EVednor_PANASONIC_A6N, EVenID_Driver22, EVenID_Driver28, EVenID_Driver32, EVenID_Driver52,
            EVenID_Driver53, EVenID_Driver54, EVenID_Driver55, EVenID_Driver81, EVenID_DriverR22, EVenID_DriverR28,
            EVendorID_YASKAWA_SIGMA_Generic, EVendor_3rd_PARTY, EVendor_3rd_PARTY_Extend, EVendor_DELTA_ECAT_A2E, EVendor_Invalid,
            EVendor_PANASONIC_A5B, FUJI_SCSAP2, FUJI_SCSAP2_NEW_PROLOG, FUJI_SCSAP2_SV_NET, FUJI_SCSAP2_SYN_STAR,
            FUJI_SCSAP2_XINJE, HIGHLIGHT_MECHATROLINKII_1, HIGHLIGHT_MECHATROLINKII_2, HT, MITSUBISHI_ECAT_J3, MITSUBISHI_ECAT_J4,
            MITSUBISHI_MR_E_SERIES, MITSUBISHI_MR_J2S_SERIES, MITSUBISHI_MR_J4_SERIES, PANASONIC_A_SERIES,
            PANASONIC_MINAS_A4, PANASONIC_MINAS_A5, PANASONIC_MINAS_A5B, PANASONIC_MINAS_A5L, PANASONIC_MINAS_A5N_P1,
            PANASONIC_MINAS_A5N_P2, PANASONIC_MINAS_A5N_P3, PANASONIC_MINAS_A6B, PHASE_AMP_TAMAGAWA2500LINE__10450,
            RENISHAW_T_GRID, SANYO, SANYO_1, SANYO_2, SPACE_VECTOR_TAMAGAWA17bitABS_10472, SPACE_VECTOR_TAMAGAWA17bitInc_10475,
            SYN1040, SYN2040, SYN9040, TAMAGAWA13bitABS__10440, TAMAGAWA13bitINC__10441, TAMAGAWA13bit__10443, TAMAGAWA17_10471,
            TAMAGAWA17bitABS_10470, TAMAGAWA1Mlinear_type1_10521, TAMAGAWA1Mlinear_type2_10523, TC, VID_ALLEN_BRADLEY,
            VID_ALLEN_BRADLEY_C2, VID_ALLEN_BRADLEY_C3, VID_ALLEN_BRADLEY_C4, VID_ALLEN_BRADLEY_VND_DRIVE, VID_COPLEY,
            VID_COPLEY_PRT, VID_COPLEY_WITH_CUSTOM_PL, YASKAWA_1, YASKAWA_2, YASKAWA_3, YASKAWA_MECHATROLINKIII_1,
            YASKAWA_MECHATROLINKII_1, YASKAWA_MECHATROLINKII_2, YASKAWA_SERVOPACK, YASKAWA_SIGMA_2, YASKAWA_SIGMA_5,
            YASKAWA_SIGMA_5_Extend, YASKAWA_SIGMA_7S, YASKAWA_SIGMA_7S_Extend, YASKAWA_SIGMA_M, YASKAWA_SIGMA_M_Extend,
            YASKAWA_Spindle, YASKAWA_Spindle_2019, Yaskawa, Yaskawa2, YaskawaEtherCAT, YaskawaEtherCAT_Spindle, YaskawaExAdvanced,
            YaskawaExG4, YaskawaMp2600ia, YaskawaMp3000ia, YaskawaMp3200asme2_CC_In, Yaskawa_SERVO_AXIS, Yaskawa_SERVO_SPINDLE,
            CALLENO = Calleno_M3, Calleno = Calleno_M3, MITSUBISHI_JE_SERIES = Calleno_M3, EcatCalleno = CALLENO_V2, MechatrolinkVendor2 = CALLENO_Extend,
            YaskawaSigma5 = YASKAWA_SIGMA_5, MechatrolinkVendor1 = YASKAWA_SIGMA_5_Extend, YaskawaSigma7S = YASKAWA_SIGMA_7S,
            MechatrolinkVendor3 = YASKAWA_SIGMA_7S_Extend, YaskawaSigmaM = YASKAWA_SIGMA_M, MechatrolinkVendor5 =
            YASKAWA_SIGMA_M_Extend, Calleno3rdParty = EVendor_3rd_PARTY, MechatrolinkVendor7 = EVendor_3rd_PARTY_Extend, DeltaA2E
            = EVendor_DELTA_ECAT_A2E, PanasonicA5B = EVendor_PANASONIC_A5B, PanasonicA6B = EVednor_PANASONIC_A6B, PanasonicA6N =
            EVednor_PANASONIC_A6N, MitsubishiJ4 = MITSUBISHI_ECAT_J4
        }
        public enum SI_UNIT { PLC }
    }
}
