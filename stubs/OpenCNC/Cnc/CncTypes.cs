// Stand-in for the maker's controller API (Calleno.OpenCNC.Cnc): records, enums and index numbers that travel
// through Cnc members. Numbering of enums and index constants is this stand-in's own (kept consistent with
// CncSettings.xml and with the numbers the program uses directly, e.g. State[13] metric, State[261..] decimals).
using System;

namespace Calleno.OpenCNC
{
    public struct TAlarmInfo
    {
        public EAlarmClassID ClassID;
        public int AlarmID;
        public int ObjectID;
        public DateTime Time;
        public string HintText;
    }

    public enum EAlarmClassID
    {
        OP, PLC, MOTION, Motion, MACRO, Macro, COMPILER, Compiler, COORDINATE, Coordinate, Interpreter, SPD, Spindle, SpindleServo,
        Servo, ROT, SPLCA, SERIALPLCAXIS, SRI, STA, Station, BGND, BackgndExe, FB, MSG, Message, PC, PCH, OSV, Operation,
        System, SysClassCritical, SysClassFatal, Normal_HW, Normal_HW500, Normal_SW, Protect_RT, Protect_SW, EXCEPTION,
        ProcedureHint, G01Tracking, LASERCTRL, LaserCtrl, CIP, ENIP, EIP_CIP, EIP_ENIP, EAC_MMI, _16BitHex,
        Axis_Amp, Axis_HW, Axis_SW, AX_Critical_Driver, AX_Critical_Motor, AX_Fatal_CNC, AX_Fatal_Commu, AX_Fatal_Driver,
        ECAT_DRIVER, ECAT_PARAM_ALARM, ECAT_PARAM_WARNING, RTEX_PARAM_ALARM, RTEX_PARAM_WARNING,
        DRV_ECAT_DELTA, DRV_ECAT_MITSU_ALM, DRV_ECAT_MITSU_WRN, DRV_ECAT_PANASONIC_ALM, DRV_ECAT_PANASONIC_WARN,
        DRV_M2_CALLENO, DRV_M2_YASKAWA, DRV_M3_CALLENO, DRV_M3_YASKAWA, DRV_RTEX_PANASONIC_ALM, DRV_RTEX_PANASONIC_WARN,
        DRV_SERVOVALUE_ERR_ECAT_SVTRONIX, DRV_SERVOVALUE_WRN_ECAT_SVTRONIX,
        Drv_3ERR, Drv_DELTA, Drv_ECAT_DELTA, Drv_ECAT_MITSU_ALM, Drv_ECAT_MITSU_WRN, Drv_ECAT_PSONIC_ALM, Drv_ECAT_PSONIC_WARN,
        Drv_ECAT_SVTRONIX_ALM, Drv_ECAT_SVTRONIX_WRN, Drv_M2_CALLENO, Drv_M2_YASKAWA, Drv_M3_CALLENO, Drv_M3_YASKAWA,
        Drv_RTEX_PSONIC_ALM, Drv_RTEX_PSONIC_WARN,
        ROBOTALARM, ROBOTCRITICAL, ROBOTWARNING, ROBOT_CRITICAL, ROBOT_WARNING, RobotAlarm, RobotCritical, RobotWarn,
        eMC_Comm, eMC_Core, eMC_Manual, eMC_Motion, eMC_Operation, eMC_PLC, eMC_PLCH, eMC_SpeedControl, eMC_Unknown,
        eSM_Background, eSM_LaserAlarm, eSM_M2Syn, eSM_M2Yas, eSM_M3Syn, eSM_M3Yas, eSM_Messages, eSM_Robot,
        eSM_RotaryAxisAlarm, eSM_SPLCAlarm, eSM_SRI, eSM_Servo, eSM_StationAlarm,
        MaxNumClass
    }

    /// <summary>One parameter's number, bounds and title (Cnc.Param.GetSchema); ordered by number (the program binary-searches the schema).</summary>
    public struct TParamSpec : IComparable<TParamSpec>
    {
        public int No, LBound, UBound;
        public string Title;
        public int CompareTo(TParamSpec other) { return No.CompareTo(other.No); }
    }

    /// <summary>Parameter numbers; the per-axis ones start a run of 18 (SCR_TEETH_RATIO: 36, spindle ones: 8).</summary>
    public enum EParameter
    {
        CTRL_PRECISION = 17,
        AXIS_CORRESPOND = 21, MOTION_REVERSE = 41, SCR_RESOLUTION = 61, SCR_MULTIPLE = 81, SCR_TEETH_RATIO = 101, SCR_PITCH = 141,
        ABSOLUTE = 161, AXIS_TYPE = 181, IS_DIAMETER_TYPE = 201, AXIS_NAME_1 = 221, AXES_GROUP_OF_AXIS_1 = 241, AXIS_KP_1 = 261,
        AXIS_SPINDLE_1 = 281, SPINDLE_MOTOR_TYPE_1 = 291,
        SYSTEM_LANGUAGE = 3901, CS_VERSION, MMI_KEYBOARD_CONFIG, FENU_TYPE, CONTROL_TYPE, TOOL_MGR, SHOW_SPD_POS, SET_TOOL_LENGTH,
        NUM_OF_AXES_GROUP, IS_WORK_PIECE_DISABLE, IS_PUNCH_CORE_CDT, IS_FEED_PER_SPINDLE, IS_DISK2_VISIBLE, IS_DATA_TOOL_SAVE,
        EXT_DISK_ID, DISK2_ID, TOUCH_TYPE, WEAR_COMPENSATION_MAX, INTERPLATION_TICK
    }

    /// <summary>
    /// Operator-log event IDs. Date (0x03YY), time (0x04SS) and alarm (0x0C00 | class) records carry a payload in the
    /// low byte and are told apart by ID &amp; 0xF00, as the log screen searches them; the other IDs avoid those ranges.
    /// </summary>
    public enum EOPLog : ushort
    {
        eTOP_LOG_DATE = 0x0300, eTOP_LOG_TIME = 0x0400, eTOP_LOG_ALARM = 0x0C00, eTOP_LOG_TOOL_COMP_ON_CHANGE = 0x0101,
        eUSER_LOGIN = 0x0501, eUSER_ACTION, eUSER_ACTION_EXT, eUSER_ON_CHANGE, eUSER_ON_CHANGE_NAME
    }

    public static class OPMessage
    {
        public enum ID : ushort { MPGShiftChangeValue = 0x0701 }
    }

    public class TWorkpieceFrame
    {
        /// <summary>Origin per axis (Machine.Axis.Num = 18 axes).</summary>
        public double[] Origin = new double[18];
    }

    [Flags]
    public enum ECncFileAttributes : uint { FILE_ATTRIBUTE_READONLY = 0x01, FILE_ATTRIBUTE_HIDDEN = 0x02, FILE_ATTRIBUTE_DIRECTORY = 0x10 }

    /// <summary>One entry of a controller folder listing (Cnc.GetCncDirFilesInfo).</summary>
    public struct TMyFileInfo
    {
        public uint dwFileAttributes;
        public FILETIME ftLastWriteTime;
        public uint nFileSizeHigh, nFileSizeLow;
        public string cFileName;
        /// <summary>The file's version-information description (empty for other files).</summary>
        public string FileDescription;
    }

    public struct TPlcTimer { public int Setting, Elapse; }
    public struct TPlcCounter { public int Setting, Count; }

    public struct TPrecisionRecord { public int CuttingTA, BellShapeTA, PostTA, CornerFeedrate, ArcRefFeedrate, RadialCmpsEnable; }

    public struct TMakerConfigInfo { public string Model, MachSN, Date, DevSN, Phone; }

    public struct TReloadStatus { public bool isVersionSupport, bCncStateErr, bSPlcStateErr, bRotStateErr, bLaserStateErr; }

    /// <summary>One I/O mapping row: fixed part (name, port, length, enable) and the start bit the user sets.</summary>
    public struct TMapTable
    {
        public TMapTableRO Table_RO;
        public TMapTableRW Table_RW;
    }
    public struct TMapTableRO { public string szName, szPort; public int nLength, nEnable; }
    public struct TMapTableRW { public int nStartBit; }

    public struct TocKey { public string szKey; }
    public struct TGeneralParamCapacity { public int nNumOfParam, nParamCtrlDimension, nParamDescripDimension; }
    public struct TParamValueSpec { public BridgeAPIStruct.TOcVariant Min, Max; }
    public struct TParamInfo
    {
        public TocKey[] pParamNameKeys;
        public TParamValueSpec ParamValueSpec;
    }

    /// <summary>M-code groups: group i holds nNum M codes in nMCode.</summary>
    public class TMCodeGroupTable
    {
        public int nNum;
        public TMCodeGroups Table = new TMCodeGroups();
        internal TMCodeGroupTable Copy()
        {
            TMCodeGroupTable t = new TMCodeGroupTable { nNum = nNum };
            for (int i = 0; i < Table.MCodeGroup.Length; i++)
                t.Table.MCodeGroup[i] = new TMCodeGroup { nNum = Table.MCodeGroup[i].nNum, nMCode = (int[])Table.MCodeGroup[i].nMCode.Clone() };
            return t;
        }
    }
    public class TMCodeGroups
    {
        public TMCodeGroup[] MCodeGroup = TMCodeGroupTableZone.NewGroups();
    }
    public struct TMCodeGroup { public int nNum; public int[] nMCode; }

    /// <summary>The controller's M-code group table; its size comes from &lt;MCodeGroupTable Groups=".." MCodes=".."/&gt;.</summary>
    public class TMCodeGroupTableZone
    {
        static TMCodeGroupTable m_Stored;
        public int nGroupCount { get { return CncStore.Int("MCodeGroupTable", "Groups"); } }
        public int nMCodeCount { get { return CncStore.Int("MCodeGroupTable", "MCodes"); } }
        internal static TMCodeGroup[] NewGroups()
        {
            TMCodeGroup[] a = new TMCodeGroup[CncStore.Int("MCodeGroupTable", "Groups")];
            for (int i = 0; i < a.Length; i++) a[i].nMCode = new int[CncStore.Int("MCodeGroupTable", "MCodes")];
            return a;
        }
        public TMCodeGroupTable GetMCodeGroupTable() { lock (typeof(TMCodeGroupTableZone)) return (m_Stored ?? new TMCodeGroupTable()).Copy(); }
        public bool SetMCodeGroupTable(TMCodeGroupTable t) { lock (typeof(TMCodeGroupTableZone)) m_Stored = t.Copy(); return true; }
    }

    /// <summary>Use-time status codes (Cnc.UseTime.Status); a hardware mismatch adds HarewareNotMatchStartIndex.</summary>
    public enum UseTimeStatusCode { Correct = 0, CorrectWithTrialRemain = 1, TimeModified = 2, TimeOut = 3, ExpiredOption = 10, HarewareNotMatchStartIndex = 1000 }

    /// <summary>State numbers (Cnc.State).</summary>
    public static class KState
    {
        public const int EOperating_Mode = 5, EChangeAxisGroup_State = 7, EMetric = 13;
    }
    public static class eState { public const int State_LengthUnit = KState.EMetric; }

    /// <summary>State number of axis 0 of each per-axis block (Cnc.State).</summary>
    public enum NCStructure { eAbsolute = 101, eFeedbackREL = 141, eFeedbackMACH = 181, eRemain = 221, ePositionDP = 261 }

    /// <summary>System-variable group and numbers of the MPG shift (Cnc.SystemVar).</summary>
    public enum SysVarStructure { eMPGShift = 1, eMPGShift_Start = 1900, eMPGShift_Size = 18 }

    /// <summary>R registers of the operator panel's relative position.</summary>
    public enum OPStructure { eXRelativePosition = 5920, eYRelativePosition, eZRelativePosition }

    /// <summary>R registers of the axis groups' feedrates (R1010 and R1011 are the work and cycle times).</summary>
    public enum EPLC_RRegister { FeedRateGP1 = 1030, FeedRateGP2, FeedRateGP3, FeedRateGP4 }

    /// <summary>Axis-group state variables (Cnc.CoordStateVar).</summary>
    public enum ECoordState { ActiveSpdSpeed = 1, ActiveSpdCurrRate = 2 }

    public enum EWorkPieceSettingType { EMach, ERel, EAux, EIncrement, EMachTeach }

    /// <summary>Coordinate system types of Cnc.IsCoordSysWritable.</summary>
    public enum ECoordSysType { eCS_WorkPiece = 1, eCS_G52 = 2, eCS_MPGShift = 3 }

    /// <summary>Values of parameter 17 (control precision): 1 = 0.01 mm, 2 = 1 um, 3 = 100 nm, 4 = 10 nm.</summary>
    public enum CtrlPrecision { Control_10um = 1, Control_1um = 2, Control_100nm = 3, Control_10nm = 4 }

    /// <summary>Touch panel types (parameter TOUCH_TYPE); ASR..IRT_IRT are touch panels.</summary>
    public enum ETouchPanel { NONE = 0, ASR = 1, IRT_IRT = 2 }

    /// <summary>Operator-log IDs of PLC input-bit records.</summary>
    public enum E_LogType : ushort { PLCBOOL = 0x0801, PLCBOOLEVENT = 0x0802 }

    public static class SBitState { public const int OFF = 0, ON = 255; }

    public class RegisterValueChangeArgs : EventArgs { }
    public delegate void CheckedRegisterEventHandler(RegisterValueChangeArgs e);
}
