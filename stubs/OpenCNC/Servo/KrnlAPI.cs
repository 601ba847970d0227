// Stand-in for the maker's kernel API Calleno.KrnlAPI: serial servo drives, serial PLC axes (SPLCA), rotary (ROT)
// axes and notch filters. The drives live in memory (ServoDrives, from CncSettings.xml <Servo>, with what they saved to their
// memory); parameters answer with what was last written. The kernel's tables (KrnlParamTable) are kept in its files.
// Auto tuning runs on the in-memory drive (ServoDrives); an absolute drive clears its encoder's turns with the servo off;
// other commands that need drive hardware (motor jog) answer as a drive that does not respond.
using System;
using System.Collections.Generic;
using System.Linq;
using Calleno.OpenCNC;
using E = Calleno.OpenCNC.SerialServoEnum;
using Spec = Calleno.OpenCNC.SerialServoStruct;

namespace Calleno.KrnlAPI.SerialServo
{
    public static class API
    {
        private static Drive D(int nID) { return ServoDrives.Find(DriveFamily.Serial, nID); }
        private static Drive N(int nID) { return ServoDrives.Find(DriveFamily.Normal, nID); }

        public static bool isAxesParamReady { get { return ServoDrives.Ready; } }
        public static bool isCncAxisReady { get { return ServoDrives.Ready; } }

        public static E.EParamStatus AxisParamDump(int nID, int nLength, ref List<Spec.TSerialParamSpec> spec, ref int nHexFormat) { return ServoDrives.Dump(D(nID), nLength, ref spec, ref nHexFormat); }
        public static int AxisParamGetCapacity(int nID) { return ServoDrives.Capacity(D(nID)); }
        public static E.EParamStatus AxisParamGetValue(int nID, int nNo, ref object value) { return ServoDrives.Get(D(nID), nNo, ref value); }
        public static void AxisParamPutValue(int nID, int nNo, object value) { var d = D(nID); if (d != null) d.Put(nNo, value); }
        public static void AxisParamRestoreValue(int nID, int nNo, object value) { AxisParamPutValue(nID, nNo, value); }
        public static void AxisParamReloadValue(int nID, int nNo) { ServoDrives.Reload(D(nID), nNo); }
        public static int AxisParamGetStatus(int nID, int nNo) { return ServoDrives.GetStatus(D(nID), nNo); }
        public static bool SerialParamIsSupport(int nID) { return ServoDrives.Capacity(D(nID)) > 0; }
        public static void AxisParamReset(int nID) { ServoDrives.Reset(D(nID)); }
        public static bool AxisIsSupportParamReset(int nID) { var d = D(nID); return d != null && d.Reset; }
        public static E.EParamResetStatus AxisParamGetResetStatus(int nID) { return ServoDrives.ResetStatus(D(nID)); }
        public static bool SerialParamIsNeedSave(int nID) { var d = D(nID); return d != null && d.NeedSave; }
        public static bool isAbsEncoder(int nID) { var d = D(nID); return d != null && d.Abs; }

        public static E.EParamStatus AxisParamGetValue_NormalAxis(int nID, int nNo, ref object value) { return ServoDrives.Get(N(nID), nNo, ref value); }
        public static void AxisParamPutValue_NormalAxis(int nID, int nNo, object value) { var d = N(nID); if (d != null) d.Put(nNo, value); }
        public static void AxisParamRestoreValue_NormalAxis(int nID, int nNo, object value) { AxisParamPutValue_NormalAxis(nID, nNo, value); }
        public static void AxisParamReloadValue_NormalAxis(int nID, int nNo) { ServoDrives.Reload(N(nID), nNo); }
        public static bool SerialParamIsSupport_NormalAxis(int nID) { return ServoDrives.Capacity(N(nID)) > 0; }

        public static bool AxisParamMemorySave(E.AxisType type, int nID) { return ServoDrives.MemorySave(ServoDrives.Find(type, nID)); }
        public static E.EParamSaveStatus AxisParamSaveResult(E.AxisType type, int nID) { return ServoDrives.SaveResult(ServoDrives.Find(type, nID)); }
        /// <summary>Brackets a restore; the in-memory drives take each restored value at once, so nothing is held back.</summary>
        public static void SerialParamRestoreStart() { }
        public static void SerialParamRestoreEnd() { }

        public static bool isSupportTuning(int nID, ref bool isSupportLimit) { return ServoDrives.TuningSupport(D(nID), ref isSupportLimit); }
        public static bool TuningGetDefault(int nID, ref int nTuningMode, ref int nMachineType) { return ServoDrives.TuningGetDefault(D(nID), ref nTuningMode, ref nMachineType); }
        public static bool TuningSetData(int nID, int nTuningMode, int nMachineType) { return ServoDrives.TuningSetData(D(nID), nTuningMode, nMachineType); }
        public static bool SetTuning1stLimit(int nID) { return ServoDrives.TuningSetLimit(D(nID), 0); }
        public static bool SetTuning2ndLimit(int nID) { return ServoDrives.TuningSetLimit(D(nID), 1); }
        public static E.ELimitCheck TuningLimitCheck(int nID, ref double MinRange, ref double MaxRange) { return ServoDrives.TuningLimitCheck(D(nID), ref MinRange, ref MaxRange); }
        public static bool TuningStartCheck(int nID) { return ServoDrives.TuningStartCheck(D(nID)); }
        public static bool TuningStart(int nID) { return ServoDrives.TuningStart(D(nID)); }
        public static bool TuningStop(int nID) { return ServoDrives.TuningStop(D(nID)); }
        public static bool TuningSetWatchMode(int nID, int isWatchMode) { var d = D(nID); return d != null && d.Tuning; }
        public static E.ETuningStatus TuningGetStatus(int nID, ref int nResult) { return ServoDrives.TuningStatus(D(nID), ref nResult); }

        public static int SerialStateVarServiceReg(E.AxisType type, int nID, out int nHandle) { return ServoDrives.Register(type, nID, out nHandle); }
        public static void SerialStateVarServiceUnReg(int nHandle) { ServoDrives.UnRegister(nHandle); }
        public static int SerialStateVarGetCapacity(int nHandle) { var d = ServoDrives.ByHandle(nHandle); return d == null ? 0 : d.StateVars.Count; }
        public static void SerialStateVarDump(int nHandle, int nCapacity, out List<Spec.TSerialStateVarSpec> specs, out int nDataFormat)
        {
            var d = ServoDrives.ByHandle(nHandle);
            nDataFormat = d == null ? 0 : d.HexFormat;
            specs = d == null ? new List<Spec.TSerialStateVarSpec>() : d.StateVars.Take(nCapacity)
                .Select(s => new Spec.TSerialStateVarSpec { nNo = s.No, StateVarSchema = new Spec.TStateVarSchema { nCommon = s.Common, nSigned = s.Signed } }).ToList();
        }
        public static void SerialStateVarGetValue(int nHandle, int nCapacity, out List<int> values)
        {
            var d = ServoDrives.ByHandle(nHandle);
            values = d == null ? new List<int>() : d.StateVars.Take(nCapacity).Select(s => d.StateValues[s.No]).ToList();
        }

        /// <summary>Spindle advanced-tuning data of a spindle drive (axis type ST_SPINDLE, by ID), as last set.</summary>
        public static bool SpdAdvTuningGetDefault(int nID, int nItem, ref int nValue)
        {
            var d = D(nID);
            if (d == null) return false;
            int v;
            nValue = d.Adv.TryGetValue(nItem, out v) ? v : 0;
            return true;
        }
        public static bool SpdAdvTuningSetData(int nID, int nItem, int nData) { var d = D(nID); if (d == null) return false; d.Adv[nItem] = nData; return true; }
        public static bool SpdAdvTuningSiwtchOn(int nID) { return false; }
        public static E.EMotorStatus SpdAdvTuningTurnOn(int nID) { return E.EMotorStatus.Off; }
        public static bool SpdAdvTuningTurnOff(int nID) { return false; }

        /// <summary>
        /// Gains from a wanted speed-loop bandwidth (Hz) by the usual cascade rules: speed gain = bandwidth,
        /// position gain = 2π·bandwidth/4 (1/s), integral time = 4/(2π·bandwidth), speed and torque filters
        /// at 4 and 8 times the bandwidth; times in 0.01 ms.
        /// </summary>
        public static bool GainCalculation(int nBandwidth, ref int pos, ref int spd, ref int spdInt, ref int spdFilter, ref int trqFilter)
        {
            if (nBandwidth <= 0) return false;
            double w = 2 * Math.PI * nBandwidth;
            spd = nBandwidth;
            pos = (int)Math.Round(w / 4);
            spdInt = (int)Math.Round(4 / w * 1e5);
            spdFilter = (int)Math.Round(1 / (4 * w) * 1e5);
            trqFilter = (int)Math.Round(1 / (8 * w) * 1e5);
            return true;
        }

        public static E.EClearMultiTurnAbsEncResult SerialDeviceClearMultiTurnAbsEnc(int nID)
        {
            var d = D(nID);
            if (d == null || !d.Abs) return E.EClearMultiTurnAbsEncResult.Unsupport;
            // The servo is off only while the emergency stop is pressed; the turns cleared, the axis has lost its home.
            if (!Cnc.Panel.EStop) return E.EClearMultiTurnAbsEncResult.NotSvOff;
            Cnc.AxisVar.SetHome(nID, false);
            return E.EClearMultiTurnAbsEncResult.Success;
        }
    }
}

namespace Calleno.KrnlAPI.SerialPLCAxis
{
    public static class API
    {
        private static Drive D(int nID) { return ServoDrives.Find(DriveFamily.SPLCA, nID); }

        public static int NumOfAxis { get { return Cnc.GetSvoDevNum(E.AxisType.SPLCA); } }
        public static readonly KrnlParamTable Param = new KrnlParamTable("SPLCAParam", @"SerialPLC\Param\SerialPLCParam{0}.dat", () => Enumerable.Range(1, NumOfAxis).ToArray());
        public static TSPLCAMonitor GetMonitorData(int nID) { var d = D(nID); return d == null ? new TSPLCAMonitor() : (TSPLCAMonitor)d.Monitor; }
        public static bool isSerialParamReady { get { return ServoDrives.Ready; } }

        public static E.EParamStatus SerialParamDump(int nID, int nLength, ref List<Spec.TSerialParamSpec> spec, ref int nHexFormat) { return ServoDrives.Dump(D(nID), nLength, ref spec, ref nHexFormat); }
        public static int SerialParamGetCapacity(int nID) { return ServoDrives.Capacity(D(nID)); }
        public static E.EParamStatus SerialParamGetValue(int nID, int nNo, ref object value) { return ServoDrives.Get(D(nID), nNo, ref value); }
        public static void SerialParamPutValue(int nID, int nNo, object value) { var d = D(nID); if (d != null) d.Put(nNo, value); }
        public static void SerialParamRestoreValue(int nID, int nNo, object value) { SerialParamPutValue(nID, nNo, value); }
        public static void SerialParamReloadValue(int nID, int nNo) { ServoDrives.Reload(D(nID), nNo); }
        public static int SerialParamGetStatus(int nID, int nNo) { return ServoDrives.GetStatus(D(nID), nNo); }
        public static bool SerialParamIsSupport(int nID) { return ServoDrives.Capacity(D(nID)) > 0; }
        public static void SerialParamReset(int nID) { ServoDrives.Reset(D(nID)); }
        public static bool isSupportParamReset(int nID) { var d = D(nID); return d != null && d.Reset; }
        public static E.EParamResetStatus SerialParamGetResetStatus(int nID) { return ServoDrives.ResetStatus(D(nID)); }
        public static bool SerialParamIsNeedSave(int nID) { var d = D(nID); return d != null && d.NeedSave; }

        public static bool TuningIsSupport(int nID, ref bool isSupportLimit) { return ServoDrives.TuningSupport(D(nID), ref isSupportLimit); }
        public static bool TuningGetDefault(int nID, ref int nTuningMode, ref int nMachineType) { return ServoDrives.TuningGetDefault(D(nID), ref nTuningMode, ref nMachineType); }
        public static bool TuningSetData(int nID, int nTuningMode, int nMachineType) { return ServoDrives.TuningSetData(D(nID), nTuningMode, nMachineType); }
        public static bool TuningSet1stLimit(int nID) { return ServoDrives.TuningSetLimit(D(nID), 0); }
        public static bool TuningSet2ndLimit(int nID) { return ServoDrives.TuningSetLimit(D(nID), 1); }
        public static E.ELimitCheck TuningLimitCheck(int nID, ref double MinRange, ref double MaxRange) { return ServoDrives.TuningLimitCheck(D(nID), ref MinRange, ref MaxRange); }
        public static bool TuningStartCheck(int nID) { return ServoDrives.TuningStartCheck(D(nID)); }
        public static bool TuningStart(int nID) { return ServoDrives.TuningStart(D(nID)); }
        public static bool TuningStop(int nID) { return ServoDrives.TuningStop(D(nID)); }
        public static bool TuningSetWatchMode(int nID, int isWatchMode) { var d = D(nID); return d != null && d.Tuning; }
        public static E.ETuningStatus TuningGetStatus(int nID, ref int nResult) { return ServoDrives.TuningStatus(D(nID), ref nResult); }
    }
}

namespace Calleno.KrnlAPI.Rot
{
    public static class API
    {
        private static Drive D(int nID) { return ServoDrives.Find(DriveFamily.ROT, nID); }

        public static int NumOfRotAxis { get { return Cnc.GetSvoDevNum(E.AxisType.ROT); } }
        public static readonly KrnlParamTable Param = new KrnlParamTable("RotParam", "RotParam.dat", () => NumOfRotAxis > 0 ? new[] { 0 } : new int[0]);
        public static readonly KrnlParamTable PosParam = new KrnlParamTable("RotPosParam", Param, "Pos");
        /// <summary>Monitor record of ROT axis nIndex (0-based, ROT drive ID nIndex + 1).</summary>
        public static TRotMonitor GetMonitorData(int nIndex) { var d = D(nIndex + 1); return d == null ? new TRotMonitor() : (TRotMonitor)d.Monitor; }
        public static bool isSerialParamReady { get { return ServoDrives.Ready; } }

        public static E.EParamStatus SerialParamDump(int nID, int nLength, ref List<Spec.TSerialParamSpec> spec, ref int nHexFormat) { return ServoDrives.Dump(D(nID), nLength, ref spec, ref nHexFormat); }
        public static int SerialParamGetCapacity(int nID) { return ServoDrives.Capacity(D(nID)); }
        public static E.EParamStatus SerialParamGetValue(int nID, int nNo, ref object value) { return ServoDrives.Get(D(nID), nNo, ref value); }
        public static void SerialParamPutValue(int nID, int nNo, object value) { var d = D(nID); if (d != null) d.Put(nNo, value); }
        public static void SerialParamRestoreValue(int nID, int nNo, object value) { SerialParamPutValue(nID, nNo, value); }
        public static void SerialParamReloadValue(int nID, int nNo) { ServoDrives.Reload(D(nID), nNo); }
        public static int SerialParamGetStatus(int nID, int nNo) { return ServoDrives.GetStatus(D(nID), nNo); }
        public static bool SerialParamIsSupport(int nID) { return ServoDrives.Capacity(D(nID)) > 0; }
        public static void SerialParamReset(int nID) { ServoDrives.Reset(D(nID)); }
        public static bool isSupportParamReset(int nID) { var d = D(nID); return d != null && d.Reset; }
        public static E.EParamResetStatus SerialParamGetResetStatus(int nID) { return ServoDrives.ResetStatus(D(nID)); }
        public static bool SerialParamIsNeedSave(int nID) { var d = D(nID); return d != null && d.NeedSave; }

        public static bool TuningIsSupport(int nID, ref bool isSupportLimit) { return ServoDrives.TuningSupport(D(nID), ref isSupportLimit); }
        public static bool TuningGetDefault(int nID, ref int nTuningMode, ref int nMachineType) { return ServoDrives.TuningGetDefault(D(nID), ref nTuningMode, ref nMachineType); }
        public static bool TuningSetData(int nID, int nTuningMode, int nMachineType) { return ServoDrives.TuningSetData(D(nID), nTuningMode, nMachineType); }
        public static bool TuningStart(int nID) { return ServoDrives.TuningStart(D(nID)); }
        public static bool TuningStop(int nID) { return ServoDrives.TuningStop(D(nID)); }
        public static bool TuningSetWatchMode(int nID, int isWatchMode) { var d = D(nID); return d != null && d.Tuning; }
        public static E.ETuningStatus TuningGetStatus(int nID, ref int nResult) { return ServoDrives.TuningStatus(D(nID), ref nResult); }
    }
}

namespace Calleno.KrnlAPI
{
    /// <summary>
    /// Notch filters of the drives whose notch attribute names this axis type (Axis, SPD, ...). Identification sweeps the drive's
    /// mechanics as the settings describe them (resonance="Hz" peak="dB" on the drive): after IdentifyMs the response of a
    /// lightly damped resonance there (frequency every FftStepHz Hz, gain in dB, phase in degrees) is the result, and the
    /// resonance is read from it; a drive without a resonance finds none and fails.
    /// </summary>
    public class NotchFilter
    {
        private readonly E.AxisType m_Type;
        public NotchFilter(E.AxisType type) { m_Type = type; }

        private Drive D(int nID) { return ServoDrives.All.FirstOrDefault(d => d.NotchID == nID && d.NotchFor == m_Type); }

        public List<int> SupportAxisIdList { get { return ServoDrives.All.Where(d => d.NotchFor == m_Type).Select(d => d.NotchID).ToList(); } }

        public TNotchFilterData GetData(int nID, int nFilter) { var d = D(nID); return d == null || nFilter < 1 || nFilter > 3 ? new TNotchFilterData() : d.Filters[nFilter]; }

        public bool SaveData(int nID, int nFilter, bool bEnable, int nFrequency, int nQValue, int nDepth)
        {
            var d = D(nID);
            if (d == null || nFilter < 1 || nFilter > 3) return false;
            d.Filters[nFilter] = new TNotchFilterData { bEnable = bEnable, nFrequency = nFrequency, nQValue = nQValue, nDepth = nDepth };
            return true;
        }

        /// <summary>Band of an enabled filter: centre f, width f/Q, magnitude -depth.</summary>
        public TDisplayBoundary GetBoundary(int nID, int nFilter)
        {
            var f = GetData(nID, nFilter);
            if (!f.bEnable || f.nFrequency <= 0 || f.nQValue <= 0) return new TDisplayBoundary();
            int half = f.nFrequency / (2 * f.nQValue);
            return new TDisplayBoundary { nLowerFreq = f.nFrequency - half, nMidFreq = f.nFrequency, nUpperFreq = f.nFrequency + half, nMagnitude = -f.nDepth };
        }

        private const int IdentifyMs = 2000, FftStepHz = 10, FftLength = 200;

        public void StartIdentify(int nID) { var d = D(nID); if (d != null) { d.Identify = System.Diagnostics.Stopwatch.StartNew(); d.Fft = null; } }
        public void StopIdentify(int nID) { var d = D(nID); if (d != null) d.Identify = null; }
        /// <summary>A sweep takes IdentifyMs; none running is finished.</summary>
        public bool IsIdentifyFinished(int nID) { var d = D(nID); return d?.Identify == null || d.Identify.ElapsedMilliseconds >= IdentifyMs; }
        /// <summary>A finished sweep of a drive with a resonance succeeds; its response is then the data.</summary>
        public bool IsIdentifySuccess(int nID)
        {
            var d = D(nID);
            if (d?.Identify == null || !IsIdentifyFinished(nID) || d.Resonance <= 0) return false;
            d.Fft = Response(d.Resonance, d.ResonancePeak);
            return true;
        }
        /// <summary>Frequencies, gains and phases of a second-order resonance at nResonance Hz peaking nPeak dB.</summary>
        private static int[][] Response(int nResonance, int nPeak)
        {
            double zeta = 0.5 / Math.Pow(10, nPeak / 20.0);
            int[] f = Enumerable.Range(1, FftLength).Select(i => i * FftStepHz).ToArray();
            double[] r = f.Select(x => (double)x / nResonance).ToArray();
            return new[] { f, r.Select(x => (int)Math.Round(-10 * Math.Log10((1 - x * x) * (1 - x * x) + 4 * zeta * zeta * x * x))).ToArray(),
                r.Select(x => (int)Math.Round(-Math.Atan2(2 * zeta * x, 1 - x * x) * 180 / Math.PI)).ToArray() };
        }
        private int[] Fft(int nID, int nKind, int nStart, int nLength) { var d = D(nID); return d?.Fft == null ? new int[0] : d.Fft[nKind].Skip(nStart).Take(nLength).ToArray(); }
        public int GetFftDataLength(int nID) { return Fft(nID, 0, 0, FftLength).Length; }
        public int[] GetFrequencyData(int nID, int nStart, int nLength) { return Fft(nID, 0, nStart, nLength); }
        public int[] GetGainData(int nID, int nStart, int nLength) { return Fft(nID, 1, nStart, nLength); }
        public int[] GetPhaseData(int nID, int nStart, int nLength) { return Fft(nID, 2, nStart, nLength); }
        /// <summary>The frequency of the highest gain of the result, the middle of its whole-dB plateau (0 without one).</summary>
        public int GetResonanceFrequency(int nID) { int[] g = Fft(nID, 1, 0, FftLength); return g.Length == 0 ? 0 : Fft(nID, 0, 0, FftLength)[(Array.IndexOf(g, g.Max()) + Array.LastIndexOf(g, g.Max())) / 2]; }
        public int GetResonancePeak(int nID) { int[] g = Fft(nID, 1, 0, FftLength); return g.Length == 0 ? 0 : g.Max(); }
    }
}
