// Stand-in for the maker's servo/device data types in Calleno.OpenCNC: drive parameter and state-variable specs,
// register-buffer device objects, ROT/SPLCA monitor records, notch-filter data, drive-station info, and index enums.
// Enum values are this stand-in's own numbering.

namespace Calleno.OpenCNC
{
    public static class SerialServoStruct
    {
        public struct TSerialParamSpec { public int nNo; public TSerialParamSchema ParamSchema; }
        public struct TSerialParamSchema
        {
            public int nSize, nCount, nCommon, nHex, nSigned, nPermission;
            public BridgeAPIStruct.TOcVariant nMin, nMax;
            public TSubParam[] SubParam;
        }
        public struct TSubParam { public int nStart, nEnd; public BridgeAPIStruct.TOcVariant nMin, nMax; }
        public struct TSerialStateVarSpec { public int nNo; public TStateVarSchema StateVarSchema; }
        public struct TStateVarSchema { public int nCommon, nSigned; }
    }

    /// <summary>One controller value to poll into a register buffer (Cnc.RegisterDeviceBuffer).</summary>
    public class CncDeviceObject
    {
        public readonly EDevice_Type Type;
        public readonly int No, Index, Length;
        public readonly EOcVariantType VarType;
        public CncDeviceObject(EDevice_Type type, int nNo) : this(type, nNo, 0) { }
        public CncDeviceObject(EDevice_Type type, int nNo, int nIndex) : this(type, nNo, nIndex, EOcVariantType.OCVT_Int, 0) { }
        public CncDeviceObject(EDevice_Type type, int nNo, int nIndex, EOcVariantType varType, int nLength)
        {
            Type = type; No = nNo; Index = nIndex; VarType = varType; Length = nLength;
        }
    }

    public enum EDevice_Type
    {
        H, IN, OU, EC, SVR, Vs, wS, PLCBit, PLC_R, RRegister, eRRegister, ENUM_PLC_REGISTER, eRegistryVar, eSTATE, eSpindle, eFeedrate,
        SPEED, Gain, FAssign, EDT_MCRF, EDT_PARAMETER, EDT_SYSVAR, EDT_RSYSVAR, DEVICETYPE_G, DEVICETYPE_K, DEVICETYPE_R, DEVICETYPE_S, DEVICETYPE_Z
    }

    public enum EOcVariantType { OCVT_Int, BYTE }

    public enum HW_ID { Unknow, _3A6Av1, _3A6Av2, _3B6Bv1, _3B6Bv2, _30GM, _HHB, _21A, _11B, _21AH, _HC, _4in1, _FC, _FCM3 }

    public struct TRotMonitor
    {
        public int nMode, bRunning, bFeedhold, bAlarm, bReady, bServoOn, bInPosition, bHomeLatched, bManualContMove, bMPGCtrl;
        public int TarToolNo, CurToolNo, CurTorqueLimit, TorqueLoad, CurPos, CurVel;
    }

    public struct TSPLCAMonitor
    {
        public int nMode, bRunning, bFeedhold, bAlarm, bReady, bReached, bAbsMode, bServoOn, bMPGCtrl;
        public int TargetPosition, TargetVelocity, CurPosition, CurVelocity;
    }

    /// <summary>Spindle advanced-tuning items (Enum.Parse'd from item names).</summary>
    public enum EAdvTuningIndex { POSITION_GAIN, SPEED_GAIN, SPEED_INTEGRAL_TIME, SPEED_FILTER_TIME, TORQUE_FILTER_TIME, ACCELERATION, JERK, JOGSPEED, AdaptSpeedDetectCoeff }

    public struct TNotchFilterData { public bool bEnable; public int nFrequency, nQValue, nDepth; }
    /// <summary>The page and the two graphs a notch-filter screen draws on.</summary>
    public class NotchFilterDisplayUnits { public Forms.OCBrowser OCB; public Forms.OCGraph GainGraph, PhaseGraph; }
    public struct TDisplayBoundary { public int nLowerFreq, nMidFreq, nUpperFreq, nMagnitude; }

    /// <summary>Axis-variable numbers (Cnc.AxisVar): 0 = name handle, 1 = vendor ID.</summary>
    public enum EAxisVarNo { AXIS_VAR_AXIS_NAME_HANDLE = 0, AXIS_VAR_AXIS_VENDOR_ID = 1 }
    public enum AxisVar { NAME = 0, AXISCONFIG_VENDORID = 1 }
    public enum EAxis_Description { NET_AS_NAME = 0 }
    public enum OpAxis { Axis19 = 18 }
    /// <summary>Controller state numbers (Cnc.State): 5 = operating mode.</summary>
    public enum UCRG_TYPE { OM = 5 }
    /// <summary>Parameter 17 (control precision) and its values, as the controller stand-in numbers them (CtrlPrecision).</summary>
    public enum ModulParameterSetting { eInputScalingBasic = 17, eInputScalingBasic_0_01 = 1, eInputScalingBasic_0_001 = 2, eInputScalingBasic_0_0001 = 3 }

    public struct TDevInfo { public int nVersion, nModNum; }
    public struct TDevModule { public ushort nType, nSlotType; public int nUnitNum, nVer; public string szSN; }
    public struct TModuleUnit { public string lpszKey; }
    public struct TUnitBurnin { public int nModuleNo, nUnitNo; public short nModuleVer, nUnitVer; public string lpszFullFilename; }
}

namespace Calleno.OpenCNC
{
    /// <summary>Axis-variable numbers of serial PLC axes (Cnc.AxisVar): 0 = name node address, 1 = vendor ID.</summary>
    public static class Axis { public enum AXIS_PAR { AX_NAME = 0, SERIALNO = 1 } }
}
