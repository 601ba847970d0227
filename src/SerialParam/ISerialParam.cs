/*
 * Declares three contracts for serial servo parameters: writing a backup, reading one back, and
 * reaching one kind of servo axis for parameter and tuning work. A backup writer takes the axis
 * count once for the header and is then called per axis with the same writers. Parameter calls
 * address an axis by integer id, while tuning calls take its AxisInfo.
 */
using System.Collections.Generic;
using System.IO;

using Calleno.OpenCNC;

namespace Calleno.MMICommon.SerialParam
{
    /// <summary>
    /// 伺服參數備份格式: 檔頭, 每個參數的二進位與文字記錄, 最後以 CRC 更名
    /// </summary>
    interface ISerialBackup
    {
        /// <summary>
        /// BinWriter is passed by ref, so an implementation may replace the writer the caller then
        /// keeps using.
        /// </summary>
        void WriteBackupHeader(int nNumOfAxis, SerialParamBackupInfo BackupInfo, ref BinaryWriter BinWriter);
        bool WriteBackupFile(SerialServoEnum.AxisType axis_type, Machine.SerialServo.AxisInfo AxisInfo,
            global::Calleno.MMICommon.SerialParamDef.SerialParamSchema ParamSchema, ref BinaryWriter BinWriter, ref TextWriter TxtWriter);
        /// <summary>
        /// szMsg is by ref so a message can come back beside the CRC string.
        /// </summary>
        string GetFileCRC(string szFilePath, ref string szMsg);
    }

    /// <summary>
    /// 伺服參數還原格式: 檢查檔頭與軸數後寫回參數
    /// </summary>
    interface ISerialRestore
    {
        /// <summary>
        /// Takes the raw header bytes of a backup file and answers whether they match this format.
        /// </summary>
        bool isLegalFile(byte[] BackupFileHeader);
        bool CheckNumOfAxis();
        void RestoreSerialParam(ref string szHintMsg);
    }
}

namespace Calleno.MMICommon
{
    using AxisInfo = Machine.SerialServo.AxisInfo;
    using VendorInfo = Machine.SerialServo.VendorInfo;

    /// <summary>
    /// 一類伺服軸 (一般軸, SerialPLC 軸, 刀塔) 的參數與調機操作, 由 Machine.SerialServo.GetServoInfo 依軸種類取得
    /// </summary>
    interface IServoInfo
    {
        bool isSerialParamReady();
        List<AxisInfo> GetAxisInfoList();
        List<VendorInfo> GetVendorInfoList();
        /// <summary>
        /// Fills SerialParamSpec and nHexFormat through ref and reports the outcome as an
        /// EParamStatus.
        /// </summary>
        SerialServoEnum.EParamStatus ParamDump(int nID, int nLength, ref List<SerialServoStruct.TSerialParamSpec> SerialParamSpec, ref int nHexFormat);
        /// <summary>
        /// The value comes back boxed through the ref object; the bool is the call's success
        /// result.
        /// </summary>
        bool ParamGetValue(int nID, int nParamNo, ref object value);
        void ParamPutValue(int nID, int nParamNo, object value);
        void ParamRestoreValue(int nID, int nParamNo, object value);
        int ParamGetStatus(int nID, int nParamNo);
        bool isReady();
        void ParamReset(int nID);
        bool isDefaultParamButtonEnable(SerialServoEnum.EVendorID VendorID);
        bool isSupportParamReset(int nID);
        SerialServoEnum.EParamResetStatus GetParamResetStatus(int nID);
        bool isParamSaveButtonVisible(SerialServoEnum.EVendorID VendorID);
        List<int> GetAbsAxesIDList();
        void QueryVenderID();
        void UpdateAllAxisList();
        AxisInfo GetAxisInfo(int nIndex);
        int GetNumOfSerialServo();
        bool TuningSet1stLimit(AxisInfo AxisInfo);
        bool TuningSet2ndLimit(AxisInfo AxisInfo);
        SerialServoEnum.ELimitCheck TuningLimitCheck(AxisInfo AxisInfo, ref double MinRange, ref double MaxRange);
        bool TuningGetDefault(AxisInfo AxisInfo, ref int nTuningMode, ref int nMachineType);
        bool TuningSetData(AxisInfo AxisInfo, int nTuningMode, int nMachineType);
        bool TuningStartCheck(AxisInfo AxisInfo);
        bool TuningStart(AxisInfo AxisInfo);
        bool TuningStop(AxisInfo AxisInfo);
        SerialServoEnum.ETuningStatus TuningGetStatus(AxisInfo AxisInfo, ref int nResult);
        bool TuningSetWatchMode(AxisInfo AxisInfo, int isWatchMode);
        SerialServoEnum.EParamSaveResult SaveSerialParam(List<int> AxisIDList, bool isSpindle);
    }
}
