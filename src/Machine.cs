/*
 * Gathers the controller's model, machine type, option, parameter and status data into static
 * fields and nested classes. The static constructor reads the model and machine strings once. From
 * them and from Param it derives per-model, series, machine-type, keyboard and feature flags, then
 * builds the spindle objects. Param, Axis and AxesGroup load their own tables in static
 * initializers on first use, and Refresh re-reads the changeable parameters and recounts axes.
 * SerialServo.Initialize starts a timer that polls until servo parameters are loaded and then
 * records absolute-encoder axes. The remaining classes wrap live status, unit mode, limits, fast
 * keys and option trial countdowns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.MMICommon;
using Calleno.MMICommon.Tools;
using static Calleno.OpenCNC.SerialServoEnum;
using Calleno.OpenCNC.Threading;

namespace Calleno.MMICommon
{
    /// <summary>
    /// 機台狀態資訊
    /// </summary>
    public class Machine
    {
        #region Model    
        #region Basic Model
        /// <summary>
        /// Created with the class but inert until SerialServo.Initialize attaches the tick handler
        /// and enables it. Being a Windows Forms timer, its Tick runs on the thread that owns the
        /// message loop, so polling needs a running message loop.
        /// </summary>
        private static System.Windows.Forms.Timer m_tmrLoadParam = new System.Windows.Forms.Timer();

        /// <summary>
        /// CNC Model
        /// </summary>
        internal static string CncModel;

        /// <summary>
        /// CNC Machine Type
        /// </summary>
        internal static string CncMachine;

        /// <summary>
        /// Is support MMI3 Series models
        /// </summary>
        internal static bool is3Series;

        /// <summary>
        /// Is support MMI6 Series models
        /// </summary>
        public static bool is6Series;

        /// <summary>
        /// Is support MMI6D Series models
        /// </summary>
        internal static bool is6DSeries;

        /// <summary>
        /// Is support MMI7 Series models
        /// </summary>
        internal static bool is7Series;

        /// <summary>
        /// Is support MMI11 Series models
        /// </summary>
        internal static bool is11Series;

        /// <summary>
        /// Is support MMI21 Series models
        /// </summary>
        internal static bool is21Series;

        /// <summary>
        /// Is support MMI22 Series models
        /// </summary>
        internal static bool is22Series;

        /// <summary>
        /// Is support MMI200 Series models
        /// </summary>
        internal static bool is200Series;

        /// <summary>
        /// Is support MMI200_X Series models
        /// </summary>
        internal static bool is200_XSeries;

        /// <summary>
        /// Is support MMI200 Super_X Series models
        /// </summary>
        internal static bool isSuper_XSeries;

        /// <summary>
        /// Is support MMI210 Series models
        /// </summary>
        internal static bool is210Series;

        /// <summary>
        /// Is support MMI220 Series models
        /// </summary>
        internal static bool is220Series;

        /// <summary>
        /// Is support MMI610 Series models
        /// </summary>
        internal static bool is610Series;

        /// <summary>
        /// Is support MMI for eHMC models
        /// </summary>
        internal static bool isEHMC;

        /// <summary>
        /// Is support MMI for FC models
        /// </summary>
        internal static bool isFC;
        /// <summary>
        /// 是否是5系列forHC模式
        /// </summary>
        internal static bool isHCSeries;
        /// <summary>
        /// 是否是EBase系列
        /// </summary>
        internal static bool isEBase;
        /// <summary>
        /// Is support MMI for new style models
        /// </summary>
        internal static bool isNewMMI;

        /// <summary>
        /// Is support MMI for Robot models
        /// </summary>
        internal static bool isRobot;

        /// <summary>
        /// Is support MMI for glass grinding machine models
        /// </summary>
        internal static bool isGG;

        /// <summary>
        /// Is support MMI for Mill models
        /// </summary>
        internal static bool isMill;

        /// <summary>
        /// Is support MMI for Lathe models
        /// </summary>
        internal static bool isLathe;

        /// <summary>
        /// Is support MMI for CARV models
        /// </summary>
        internal static bool isCARV;

        /// <summary>
        /// Is support MMI for WOOD models
        /// </summary>
        internal static bool isWOOD;

        /// <summary>
        /// Is support MMI for Drill models
        /// </summary>
        internal static bool isDrill;
        /// <summary>
        /// Is support MMI for Delta models
        /// </summary>
        public static bool isDelta;

        /// <summary>
        /// Is support MMI for Scara models
        /// </summary>
        public static bool isScara;

        /// <summary>
        /// Is support MMI for Artic models
        /// </summary>
        public static bool isArtic;

        /// <summary>
        /// Is support MMI for Gantry models
        /// </summary>
        public static bool isGantry;

        /// <summary>
        /// Is support MMI for 5 keys fenu
        /// </summary>
        internal static bool is5KeyFenu;

        /// <summary>
        /// Is support MMI for 8 keys fenu
        /// </summary>
        internal static bool is8KeyFenu;

        /// <summary>
        /// Is support MMI for 8 keys fenu support Alarm LED
        /// </summary>
        internal static bool isFenuType2;

        /// <summary>
        /// Is support XFC 3A keyboard
        /// </summary>
        internal static bool is3AKeyborad;
        /// <summary>
        /// 是否支持MPG的Shift功能
        /// </summary>
        internal static bool MPGShiftUsable;
        /// <summary>
        /// Is support Serial Servo
        /// </summary>
        internal static bool isSerialServo;
        /// <summary>
        /// Is support MMI for HHB models
        /// </summary>
        internal static bool isHHB;

        /// <summary>
        /// 是否為 HHB Layout，81R也是相同外型, 但非手持機
        /// </summary>
        internal static bool isHHBLayout;

        /// <summary>
        /// 是否無主軸 Axis
        /// </summary>
        internal static bool isNoSpindleAxis;
        /// <summary>
        /// 是否有開啟 AxesGroup
        /// </summary>
        internal static bool isEnableAxesGroup;
        /// <summary>
        /// 是否有開啟 5軸功能
        /// </summary>
        internal static bool isEnable5Axes;
        /// <summary>
        /// 是否有開啟 Plug-In functions
        /// </summary>
        internal static bool isEnablePlugIn;
        /// <summary>
        /// 是否有開啟 Serial PLC Axis
        /// </summary>
        internal static bool isEnableSerialPLCAxis;

        /// <summary>
        /// 是否有開啟旋轉刀台(利用PLC控制)
        /// </summary>
        internal static bool isEnableRotTurrent;   
     
        /// <summary>
        /// 是否有開啟 ECam功能(目前只有HC可以開啟)
        /// </summary>
        internal static bool isEnableECam;

        /// <summary>
        /// 是否有開啟 STCP功能
        /// </summary>
        internal static bool isEnableSTCP;
        /// <summary>
        /// 是否開啟記錄模式
        /// </summary>
        internal static bool isRecordModeEnabled;

        #endregion basic model list

        #region CNC可用狀態
        /// <summary>
        /// CNC可使用的工件座標系統數量
        /// </summary>
        internal static int CncWorkPieceNum;

        /// <summary>
        /// 使否支援多工件刀具表
        /// 在IsMultiToolTable今後可以整合成一個判斷式,但是目前只要使用MMICommon.dll的地方
        /// 全都需要再重build一次...
        /// </summary>
        internal static bool isMultiToolTable;

        /// <summary>
        /// 顯示這個Model可使用的軸數
        /// </summary>
        public static int CncEnabledAxes;

        /// <summary>
        /// 顯示這個Model可使用的主軸數
        /// </summary>
        internal static int CncEnabledSpds;

        /// <summary>
        /// 顯示Loader的軸數
        /// </summary>
        internal static int CncLoaderAxes;

        /// <summary>
        /// 是否支援只有兩個軸群組的設定
        /// </summary>
        internal static bool isAxesGroupNumLimit;

        /// <summary>
        /// 是否OS還沒有提供Model
        /// </summary>
        private static bool isModelNotDefine;

        #endregion CNC可用狀態

        #region 各Model代號
        /// <summary>
        /// Exact-match flags for single model codes, each set once in the static constructor by
        /// comparing CncModel. At most one of them can be true, and the series flags are
        /// OR-combinations of them.
        /// </summary>
        private static bool is3A;
        private static bool is3B;
        private static bool is3S;
        private static bool is6A;
        private static bool is6B;
        private static bool is6D;
        private static bool is6D_H;
        private static bool is6A_E;
        private static bool is6B_E;
        private static bool is11A;
        private static bool is11B;
        private static bool is11A_X;
        private static bool is11B_X;
        private static bool is21A;
        private static bool is21B;
        private static bool is21A_X;
        private static bool is21B_X;
        private static bool is21A_H;
        private static bool is21B_H;
        private static bool is21A_E;
        private static bool is21B_E;

        /// <summary>
        /// These flags combine a model code with CncMachine, so one code can map to different
        /// flags. "60A" sets is60WA on a WOOD machine and is60CA on a Cutting machine, and neither
        /// on any other machine type.
        /// </summary>
        private static bool is80SC;
        private static bool is60WA;
        private static bool is610WA_H;
        private static bool is610WB_H;
        private static bool is60CA;
        private static bool is200A;
        private static bool is200A_X;
        private static bool is200A_5;
        private static bool is200A_X5;
        private static bool is200B;
        private static bool is200B_X;
        private static bool is200B_5;
        private static bool is200B_X5;
        private static bool is210A_H;
        private static bool is210B_H;
        private static bool is210A_H5;
        private static bool is210B_H5;
        private static bool isSUPER_X;
        private static bool is81R;
        private static bool is7A;
        private static bool is22A;
        private static bool is22B;
        private static bool is220A;
        private static bool is220B;
        private static bool is220A_5;
        private static bool is220B_5;

        #endregion
        /// <summary>
        /// An option counts as usable when the protection layer reports it either fully enabled or
        /// in its time-limited trial; any other status returns false.
        /// </summary>
        internal static bool isOptionCanUse(int nOptionID)
        {
            return (Calleno.OpenCNC.Cnc.OptionProtect.isOptionEnabled(nOptionID) == Calleno.OpenCNC.Cnc.EOptionStatus.Enable ||
                    Calleno.OpenCNC.Cnc.OptionProtect.isOptionEnabled(nOptionID) == Calleno.OpenCNC.Cnc.EOptionStatus.TryLimitTime);
        }
        /// <summary>
        /// Null and empty model codes both give "Not Define" without the prefix; every other code,
        /// including unknown ones, comes back with the prefix added.
        /// </summary>
        internal static string GetModelAliasName()
        {
            string strModel = CncModel;

            if (strModel == null || strModel == "")                 // 未知Model
            {
                strModel = "Not Define";
                return strModel;
            }

            // The short model code "S" is shown as "SUPER". For example, "S" becomes "CALLENO
            // SUPER" and "21A" becomes "CALLENO 21A".
            if (strModel == "S")                                    // Super-X
            {
                strModel = "SUPER";
            }

            strModel = "CALLENO " + strModel;
            return strModel;
        }
        #endregion Model

        #region 初始化
        /// <summary>
        /// Field initializers such as the timer, m_Spindle and m_Param run before this body, so
        /// Param is already loaded and m_Spindle exists for the loop at the end. The statements
        /// below depend on their order: series flags need the model flags, feature flags need the
        /// series flags, and GetAxesGroupNumLimit needs both the series flags and isModelNotDefine.
        /// </summary>
        static Machine()
        {
            // The model and machine strings are read only here, so every flag derived from them
            // describes the controller as it was when Machine was first touched.
            CncModel = Calleno.OpenCNC.Cnc.OptionProtect.Model;
            CncMachine = Calleno.OpenCNC.Cnc.OptionProtect.Machine;
            // Null and empty model strings are treated alike; this flag later forces
            // GetAxesGroupNumLimit to return true.
            isModelNotDefine = (CncModel == "" || CncModel == null);

            // 各Model代號
            is3A = (CncModel == "3A");
            is3B = (CncModel == "3B");
            is3S = (CncModel == "3S");
            is6A = (CncModel == "6A");
            is6B = (CncModel == "6B");
            is6D = (CncModel == "6D");
            is6D_H = (CncModel == "6D-H");
            is6A_E = (CncModel == "6A-E");
            is6B_E = (CncModel == "6B-E");
            is7A = (CncModel == "7A");
            is11A = (CncModel == "11A");
            is11B = (CncModel == "11B");
            is11A_X = (CncModel == "11A-X");
            is11B_X = (CncModel == "11B-X");
            is21A = (CncModel == "21A");
            is21B = (CncModel == "21B");
            is21A_X = (CncModel == "21A-X");
            is21B_X = (CncModel == "21B-X");
            is21A_H = (CncModel == "21A-H");
            is21B_H = (CncModel == "21B-H");
            is21A_E = (CncModel == "21A-E");
            is21B_E = (CncModel == "21B-E");
            is22A = (CncModel == "22A");
            is22B = (CncModel == "22B");
            // 80S counts only on a CARV machine, and 60A splits by machine type, so the same model
            // string can set different flags or none.
            is80SC = (CncModel == "80S" && CncMachine == "CARV");
            is60WA = (CncModel == "60A" && CncMachine == "WOOD");
            is610WA_H = (CncModel == "610A-H" && CncMachine == "WOOD");
            is610WB_H = (CncModel == "610B-H" && CncMachine == "WOOD");
            is60CA = (CncModel == "60A" && CncMachine == "Cutting");
            is200A = (CncModel == "200A");
            is200A_X = (CncModel == "200A-X");
            is200A_5 = (CncModel == "200A-5");
            is200A_X5 = (CncModel == "200A-X5");
            is200B = (CncModel == "200B");
            is200B_X = (CncModel == "200B-X");
            is200B_5 = (CncModel == "200B-5");
            is200B_X5 = (CncModel == "200B-X5");
            isSUPER_X = (CncModel == "SUPER-X");
            is210A_H = (CncModel == "210A-H");
            is210B_H = (CncModel == "210B-H");
            is210A_H5 = (CncModel == "210A-H5");
            is210B_H5 = (CncModel == "210B-H5");
            is220A = (CncModel == "220A");
            is220B = (CncModel == "220B");
            is220A_5 = (CncModel == "220A-5");
            is220B_5 = (CncModel == "220B-5");

            // 系列
            is3Series = is3A || is3B || is3S;
            // A model can fall into more than one grouping: 6D and 6D-H set both is6Series and
            // is6DSeries, and the four -E models also set isEBase further down.
            is6Series = is6A || is6B || is6D || is6D_H || is6A_E || is6B_E;
            is6DSeries = is6D || is6D_H;
            is7Series = is7A;
            is11Series = is11A || is11B || is11A_X || is11B_X;
            is21Series = is21A || is21B || is21A_H || is21B_H || is21A_E || is21B_E || is21A_X || is21B_X;
            is22Series = is22A || is22B;
            isSuper_XSeries = isSUPER_X;
            // Plain and -5 variants of 200A/200B go to is200Series, while -X and -X5 variants go
            // to is200_XSeries; the two sets do not overlap.
            is200Series = is200A || is200A_5 || is200B || is200B_5;
            is200_XSeries = is200A_X || is200A_X5 || is200B_X || is200B_X5;
            is210Series = is210A_H || is210B_H || is210A_H5 || is210B_H5;
            is220Series = is220A || is220B || is220A_5 || is220B_5;
            is610Series = is610WA_H || is610WB_H;
            // The HC group is decided by machine type rather than model code, so isEnableECam
            // later follows the machine string alone.
            isEHMC = (Calleno.OpenCNC.Cnc.OptionProtect.Machine == "eHMC");
            isFC = (Calleno.OpenCNC.Cnc.OptionProtect.Machine == "FC");
            isHCSeries = isEHMC || isFC;
            isEBase = is6A_E || is6B_E || is21A_E || is21B_E;
            // is200Series is not in this list, so a plain 200A, 200B, 200A-5 or 200B-5 leaves
            // isNewMMI false, while their -X counterparts set it.
            isNewMMI = is3Series || is6Series || is11Series || is21Series || is210Series || isHCSeries || is80SC || is60WA ||
                       is610Series || is60CA || is7Series || is22Series || is220Series || is200_XSeries || isSuper_XSeries;

            // 機型
            isGG = (Calleno.OpenCNC.Cnc.OptionProtect.Machine == "GlassGrind");
            // These machine types are matched with exact, case-sensitive ==, whereas the four
            // robot types below go through Str.Equ. A machine string matches at most one of these
            // six types.
            isMill = (Calleno.OpenCNC.Cnc.OptionProtect.Machine == "Mill");
            isLathe = (Calleno.OpenCNC.Cnc.OptionProtect.Machine == "Lathe");
            isCARV = (Calleno.OpenCNC.Cnc.OptionProtect.Machine == "CARV");
            isWOOD = (Calleno.OpenCNC.Cnc.OptionProtect.Machine == "WOOD");
            isDrill = (Calleno.OpenCNC.Cnc.OptionProtect.Machine == "Drill");
            isDelta = Str.Equ(Calleno.OpenCNC.Cnc.OptionProtect.Machine, "DELTA");
            isScara = Str.Equ(Calleno.OpenCNC.Cnc.OptionProtect.Machine, "SCARA");
            isArtic = Str.Equ(Calleno.OpenCNC.Cnc.OptionProtect.Machine, "ARTIC");
            isGantry = Str.Equ(Calleno.OpenCNC.Cnc.OptionProtect.Machine, "GANTRY");

            // 按鍵
            is5KeyFenu = (Machine.Param.FenuType == 0);
            // FenuType 0, 1 and 2 select exactly one of these flags; any other value leaves all
            // three false.
            is8KeyFenu = (Machine.Param.FenuType == 1);
            isFenuType2 = (Machine.Param.FenuType == 2);
            // isRobot must come after the four robot machine-type flags it combines.
            isRobot = isArtic || isGantry || isDelta || isScara;
            is3AKeyborad = (Machine.Param.KeyboardType == 13);
            // Example: on a Mill where one axis has AxesGroupOfAxis 3 (groups 1 and 2),
            // isAxisOnlyExistInOnAxesGroup is false, so MPG shift is unavailable even though the
            // machine type qualifies.
            MPGShiftUsable = (isMill || isGG) && Machine.Param.isAxisOnlyExistInOnAxesGroup();

            // 功能
            isSerialServo = Machine.SerialServo.isProtocolSupport;
            isNoSpindleAxis = Machine.Param.isNoSpindleAxis();
            isEnableAxesGroup = Machine.Param.isEnableAxesGroup();
            // Any one of function IDs 41, 42 or 57 reporting 1 enables 5-axis support; no other
            // return value counts.
            isEnable5Axes = (Calleno.OpenCNC.Cnc.OptionProtect.isFunctionEnabled(41) == 1) ||
                            (Calleno.OpenCNC.Cnc.OptionProtect.isFunctionEnabled(42) == 1) ||
                            (Calleno.OpenCNC.Cnc.OptionProtect.isFunctionEnabled(57) == 1);
            isEnablePlugIn = (Calleno.OpenCNC.Cnc.OptionProtect.isFunctionEnabled(13) == 1);
            // Needs serial-servo support and one of the listed series. For example, a 3-series or
            // 11-series model with serial servo still leaves this flag false.
            isEnableSerialPLCAxis = isSerialServo && (isHCSeries || is21Series || is6DSeries || is200Series || is200_XSeries ||
                                    is7Series || is22Series || is220Series || is210Series || isEBase);
            // Option 32 must be fully enabled here. Unlike isOptionCanUse, a time-limited trial of
            // that option does not count, although function 17 alone can still turn the flag on.
            isEnableRotTurrent = (Calleno.OpenCNC.Cnc.OptionProtect.isOptionEnabled(32) == Calleno.OpenCNC.Cnc.EOptionStatus.Enable) ||
                                 (Calleno.OpenCNC.Cnc.OptionProtect.isFunctionEnabled(17) == 1);
            // Both options 12 and 26 must be usable, and either may be in its trial period.
            isEnableSTCP = isOptionCanUse(12) && isOptionCanUse(26);
            isEnableECam = isHCSeries;
            isRecordModeEnabled = Calleno.OpenCNC.Cnc.IsRecordModeEnabled();
            isMultiToolTable = Machine.Param.isMultiToolTable();

            // 手持機
            is81R = (CncModel == "81R");
            // isHHBLayout is the flag to test for the hand-held screen layout, since it also
            // covers the 81R model code that isHHB does not.
            isHHB = Platform.isHHB;
            isHHBLayout = isHHB || is81R;

            // CNC可用狀態
            CncWorkPieceNum = GetMaxWorkPieceNum();
            isAxesGroupNumLimit = GetAxesGroupNumLimit();
            CncEnabledAxes = Calleno.OpenCNC.Cnc.OptionProtect.getEnabledAxes();
            CncEnabledSpds = Calleno.OpenCNC.Cnc.OptionProtect.getEnabledSpds();
            CncLoaderAxes = Calleno.OpenCNC.Cnc.GetLoaderAxesNumber();

            // m_Spindle has exactly Spindle.Num entries; this loop fills each slot with a Spindle
            // bound to its zero-based index.
            for (int i = 0; i < Spindle.Num; i++)
            {
                m_Spindle[i] = new Machine.Spindle(i);
            }
        }

        /// <summary>
        /// Indexes the array directly, so an ID outside 0 to 7 throws IndexOutOfRangeException
        /// rather than returning null.
        /// </summary>
        private static Machine.Spindle GetSpindle(int nSpindleID)
        {
            return m_Spindle[nSpindleID];
        }

        /// <summary>
        /// True for the EZ2, EZ3 and EZ4 codes, for the 3, 6 and 7 series, and for an undefined
        /// model. Every other model, including unknown non-empty codes, returns false.
        /// </summary>
        private static bool GetAxesGroupNumLimit()
        {
            if (CncModel == "EZ2" || CncModel == "EZ3" || CncModel == "EZ4" || is3Series || is6Series || is7Series || isModelNotDefine)
            {
                return true;
            }
            return false;
        }

        private static int GetMaxWorkPieceNum()
        {
            return Calleno.OpenCNC.Cnc.OptionProtect.getWorkPieceNumber();
        }
        #endregion 初始化

        #region 由OS提供指令的函式
        /// <summary>
        /// 刷新
        /// </summary>
        internal static void Refresh()
        {
            // Param must refresh first because Axis.Refresh recounts linear axes from
            // Param.AxisType, which Param.Refresh reloads. The axis enabled and visible tables
            // themselves are not reloaded.
            Param.Refresh();
            Axis.Refresh();
        }

        /// <summary>
        /// 檢查檔案是否在使用中
        /// </summary>
        /// <param name="szFileName">檔案名稱</param>
        /// <returns>在使用中</returns>
        internal static bool isFileInUse(String szFileName)
        {
            // Returns true when the name matches the main program path, the currently executing
            // program path or the edit program path. Each path is built as a directory, a
            // backslash and the file name the controller reports, and the checks stop at the first
            // match.
            String path = "";

            // 加工中
            path = Paths.CncDir.CurMainProgNC + "\\" + Calleno.OpenCNC.Cnc.State.MainProgram(1);
            if (Calleno.MMICommon.Tools.Disk.File.PathEqu(szFileName, path))
            {
                return true;
            }

            // 執行中
            path = Paths.CncDir.CurMainProgNC + "\\" + Calleno.OpenCNC.Cnc.State.CurrentExeProgram(1);
            if (Calleno.MMICommon.Tools.Disk.File.PathEqu(szFileName, path))
            {
                return true;
            }

            // 編輯中
            path = Paths.CncDir.CurEditNC + "\\" + Calleno.OpenCNC.Cnc.EditProgramName;
            if (Calleno.MMICommon.Tools.Disk.File.PathEqu(szFileName, path))
            {
                return true;
            }

            // On the robot screen type the name is compared directly with the robot main program
            // name rather than with a built path.
            if (MMIConfig.GetCncType() == Calleno.MMICommon.MMIConfigSpace.EMMIScreenType.ROBOT && Str.Equ(szFileName, Calleno.OpenCNC.Cnc.Robot.MainProgramWithCYCExt))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 檢查資料夾是否在使用中
        /// </summary>
        /// <param name="szDirName">資料夾名稱</param>
        /// <returns>在使用中</returns>
        internal static bool isFolderInUse(String szDirName)
        {
            // Compares with == only, so the match is exact and case-sensitive; any other folder,
            // including a parent of these two, is reported as not in use.
            if (szDirName == Calleno.OpenCNC.Cnc.NcSubDirEditName)
            {
                return true;
            }
            if (szDirName == Calleno.OpenCNC.Cnc.NcSubDirProgName)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 調整模式啟動
        /// </summary>
        /// <returns>啟動</returns>
        internal static bool isAdjustStart()
        {
            // R register 900 above zero means started. isAdjustEnd tests for exactly zero, so a
            // negative value makes both methods return false.
            return (Calleno.OpenCNC.Cnc.PLC.RRegister[900] > 0) ? true : false;

        }

        /// <summary>
        /// 調整模式結束
        /// </summary>
        /// <returns>結束</returns>
        internal static bool isAdjustEnd()
        {
            return (Calleno.OpenCNC.Cnc.PLC.RRegister[900] == 0) ? true : false;
        }
        #endregion 由OS提供指令的函式

        #region 主軸資訊
        /// <summary>
        /// 主軸資訊(Calleno.OpenCNC.Cnc.PLC.RRegister[450]~Calleno.OpenCNC.Cnc.PLC.RRegister[460][567][1300])
        /// </summary>
        private static Machine.Spindle[] m_Spindle = new Machine.Spindle[8];

        /// <summary>
        /// Constructing this instance at class load runs Param's constructor. That builds the
        /// per-axis Kp trackers and performs the first Param.Refresh before Machine's static
        /// constructor body reads Param.
        /// </summary>
        private static Machine.Param m_Param = new Machine.Param();

        /// <summary>
        /// 主軸資訊類別
        /// </summary>
        internal class Spindle
        {
            /// <summary>
            /// 主軸資訊最大數目
            /// </summary>
            public const int Num = 8;

            /// <summary>
            /// 建構子
            /// </summary>
            /// <param name="nSpindleID">主軸編號</param>
            internal Spindle(int nSpindleID)
            {
                m_nSpindleID = nSpindleID;
            }

            /// <summary>
            /// 主軸編號
            /// </summary>
            private int m_nSpindleID;

            /// <summary>
            /// Does nothing when no spindle motor is configured. Otherwise, for each of the eight
            /// spindle slots mapped to an axis number from 1 to 18, it copies that slot's bit of R
            /// register 582 into Off_StatusInAxisID for the axis. Axes not mapped by any slot keep
            /// whatever value they had.
            /// </summary>
            public static void Off_StatusUpdate()
            {
                if (Machine.isNoSpindleAxis)
                {
                    return;
                }

                int i;
                for (i = 0; i < Num; i++)
                {
                    int nAx = (Machine.Param.AxisSpindle[i]);
                    if (nAx > 0 && nAx <= 18)
                    {
                        // Slot i uses bit i+1, so bit 0 is never read. Example: slot 2 mapped to
                        // axis 5, with the register at 8 (bit 3 set), marks axis 5 true.
                        int nBitIdx = 1 << (i + 1);
                        if ((nBitIdx & Cnc.PLC.RRegister[582]) > 0) // 1表示沒有回零了
                        {
                            Off_StatusInAxisID[nAx] = true;
                        }
                        else
                        {
                            Off_StatusInAxisID[nAx] = false;
                        }
                    }
                }
            }

            /// <summary>
            /// Sized 19 so that axis numbers 1 to 18 index it directly; element 0 is never written
            /// by Off_StatusUpdate.
            /// </summary>
            public static bool[] Off_StatusInAxisID = new bool[19];

            /// <summary>
            /// AxesGroup使用到的 spindle loadingrate (%)
            /// </summary>
            public int LoadingRate()
            {
                return LoadingRate(m_nSpindleID);
            }

            /// <summary>
            /// AxesGroup使用到的 spindle loadingrate (%)
            /// </summary>
            public static int LoadingRate(int nSpindleID)
            {
                // Polls item 451 plus the zero-based spindle ID, so spindle 0 reads item 451 and
                // spindle 7 reads item 458. The sign is dropped before returning.
                return Math.Abs(Calleno.OpenCNC.Cnc.State.Polling(451 + nSpindleID));
            }
            /// <summary>
            /// AxesGroup使用到的 spindle override(%)
            /// </summary>
            public static long[] GetSpindelVal()
            {
                // The controller numbers spindles from 1, so spindle n's override lands at index
                // n-1 of the returned eight-element array.
                long[] i64Val = new long[Spindle.Num];
                for (int i = 1; i <= Spindle.Num; i++)
                {
                    i64Val[i - 1] = Cnc.GetSpindleOverride(i);
                }
                return i64Val;
            }
        }
        #endregion 主軸資訊

        #region 單位模式
        /// <summary>
        /// 系統單位模式
        /// </summary>
        internal class UnitMode
        {
            public enum Mode
            {
                Metric = 0,
                Inch = 1
            }

            /// <summary>
            /// 目前系統單位模式(System_State[13])
            /// </summary>
            public static Mode SystemUnitMode
            {
                get
                {
                    return (Calleno.OpenCNC.Cnc.State[13] == 0) ? Mode.Metric : Mode.Inch;
                }
                set
                {
                    // Setting the mode that is already active does nothing. Otherwise the call
                    // blocks for half a second and then sends the switching G-code as an NC block.
                    if (value == SystemUnitMode)
                    {
                        return;
                    }
                    MMI_Thread.Sleep(500);
                    Calleno.OpenCNC.Cnc.ExecuteBlocks(GetNcCode(value));
                }
            }

            /// <summary>
            /// 取得切換單位用的NC指令
            /// </summary>
            public static string GetNcCode(Mode unitMode)
            {
                // ControlType 2 or 3 uses the G20/G21 pair; every other value, including 0, 1 and
                // 4 and above, uses G70/G71. Example: ControlType 2 with Metric yields "G21",
                // while ControlType 0 yields "G71".
                bool isType70 = (Machine.Param.ControlType <= 1 || Machine.Param.ControlType >= 4);
                switch (unitMode)
                {
                    case Mode.Metric:
                        return isType70 ? "G71" : "G21";
                    case Mode.Inch:
                        return isType70 ? "G70" : "G20";
                    default:
                        return "";
                }
            }
        }
        #endregion 單位模式

        #region 機台狀態資訊
        /// <summary>
        /// 機台狀態資訊
        /// </summary>
        internal class State
        {
            /// <summary>
            /// isSI_Unit (System_State[13])
            /// </summary>
            public static bool isSI_Unit
            {
                get
                {
                    // Compares state item 76 with the character code of 'G'; any other value is
                    // treated as inch.
                    return ((Calleno.OpenCNC.Cnc.State[76] == 'G') ? true : false);
                }
            }

            #region MMI內部實作專用的函式
            /// <summary>
            /// 顯示小數點右邊幾碼(線性軸專用)(System_State[12])
            /// </summary>
            internal static int DecPtForLinearAxis
            {
                get
                {
                    // Used as the power of ten that AxesGroup.Feedrate divides raw feed values by.
                    return Calleno.OpenCNC.Cnc.State[12];
                }
            }
            #endregion MMI內部實作專用的函式
        }
        #endregion 機台狀態資訊

        #region 伺服器通訊狀態檢查(內含KRNL的函式)
        /// <summary>
        /// 伺服器狀態資訊
        /// </summary>
        internal class SerialServo
        {
            /// <summary>
            /// One info object per servo family, created when SerialServo is first used.
            /// GetServoInfo and the readiness and tuning checks all share these instances.
            /// </summary>
            private static IServoInfo m_AxisServoInfo = new AxisServoInfo();
            private static IServoInfo m_SPLCAServoInfo = new SPLCAServoInfo();
            private static IServoInfo m_RotServoInfo = new RotServoInfo();
            public struct AxisInfo
            {
                public EVendorID VendorID;
                public int nAxisID;
                public String szName;
                public AxisType nAxisType;
                public bool isSupportTuning;     // 是否支援提頻相關功能
                public bool isSupportLimit;      // 是否支援正負極限相關功能
            }
            public enum ENonSynServoRestore
            {
                E_NOT_CONNECT,
                E_SUPPORT,
                E_NOT_SUPPORT
            }

            /// <summary>
            /// 依軸種類取得伺服資訊
            /// </summary>
            public static IServoInfo GetServoInfo(AxisType axisType)
            {
                // Plain axes, spindles and axis-spindles share one info object. Any axis type not
                // listed returns null, so callers must check the result before using it.
                switch (axisType)
                {
                    case AxisType.AXIS:
                    case AxisType.SPINDLE:
                    case AxisType.AXIS_SPINDLE:
                        return m_AxisServoInfo;
                    case AxisType.SPLC_AXIS:
                        return m_SPLCAServoInfo;
                    case AxisType.ROT_TURRET:
                        return m_RotServoInfo;
                    default:
                        return null;
                }
            }

            // Protocol
            public static EProtocol Protocol
            {
                get { return (EProtocol)Cnc.ServoNet.GetProtocotlType(); }
            }

            public static bool isProtocolSupport
            {
                get
                {
                    // Any protocol other than Undefined counts as supported; this value seeds
                    // Machine.isSerialServo once at start-up.
                    if (Protocol != EProtocol.Undefined)
                        return true;
                    else
                        return false;
                }
            }

            public static bool isCncAxisReady
            {
                get
                {
                    return KrnlAPI.SerialServo.API.isCncAxisReady;
                }
            }

            public static bool isSchemaReady
            {
                get
                {
                    return DriverInfoAPI.isReady;
                }
            }

            public static bool isCallenoServo
            {
                get
                {
                    bool bResult = false;

                    // True only when state item 55 is zero; any nonzero value gives false.
                    if (Cnc.State[55] == 0)  // 非新世代
                    {
                        bResult = true;
                    }
                    else
                    {
                        bResult = false;
                    }

                    return bResult;
                }
            }

            public static ENonSynServoRestore NonSynServoRestore
            {
                get
                {
                    // State item 54 is cast directly, so 0, 1 and 2 map to E_NOT_CONNECT,
                    // E_SUPPORT and E_NOT_SUPPORT in declaration order. Any other value produces
                    // an unnamed enum value.
                    return (ENonSynServoRestore)Cnc.State[54];
                }
            }

            public static bool isSerialParamReady
            {
                get
                {
                    // Axis servos are always required. Serial PLC axes and the rotary turret are
                    // checked only when their feature flags from Machine's static constructor are
                    // set.
                    if (!m_AxisServoInfo.isSerialParamReady())
                        return false;
                    if (isEnableSerialPLCAxis && !m_SPLCAServoInfo.isSerialParamReady())
                        return false;
                    if (isEnableRotTurrent && !m_RotServoInfo.isSerialParamReady())
                        return false;
                    return true;
                }
            }

            //取得Vendor相關資訊
            public struct VendorInfo
            {
                public EVendorID VendorID;
                public int nID;
                public int nParamCapacity;
            }

            //檢查是否是支援的vendor
            public static bool isVendorSupport(EVendorID VendorID)
            {
                // Returns true only for the vendor IDs listed here; every other value falls
                // through to false.
                switch (VendorID)
                {
                    case EVendorID.YASKAWA_1:
                    case EVendorID.YASKAWA_MECHATROLINKII_1:
                    case EVendorID.YASKAWA_MECHATROLINKIII_1:
                    case EVendorID.YASKAWA_2:
                    case EVendorID.YASKAWA_3:
                    case EVendorID.YASKAWA_MECHATROLINKII_2:
                    case EVendorID.SANYO:
                    case EVendorID.SANYO_1:
                    case EVendorID.SANYO_2:
                    case EVendorID.PANASONIC_MINAS_A4:
                    case EVendorID.PANASONIC_MINAS_A5:
                    case EVendorID.PANASONIC_MINAS_A5L:
                    case EVendorID.PANASONIC_MINAS_A5N_P1:
                    case EVendorID.PANASONIC_MINAS_A5N_P2:
                    case EVendorID.PANASONIC_MINAS_A5B:
                    case EVendorID.PANASONIC_MINAS_A6B:
                    case EVendorID.PANASONIC_MINAS_A5N_P3:
                    case EVendorID.HIGHLIGHT_MECHATROLINKII_1:
                    case EVendorID.HIGHLIGHT_MECHATROLINKII_2:
                    case EVendorID.FUJI_SCSAP2:
                    case EVendorID.FUJI_SCSAP2_NEW_PROLOG:
                    case EVendorID.FUJI_SCSAP2_SYN_STAR:
                    case EVendorID.FUJI_SCSAP2_SV_NET:
                    case EVendorID.FUJI_SCSAP2_XINJE:    
                        return true;
                    default:
                        break;
                }
                return false;
            }

            // 做為Preset Calleno's Servo Param時的EVendorID轉換函式
            public static EVendorID TransferTo_OldVendor(EVendorID vendorID)
            {
                // A value whose name lacks "_OLD" is mapped to the member named with "_OLD"
                // appended. When no such member exists, Enum.Parse throws and the input is
                // returned unchanged; names already containing "_OLD" pass through.
                if (vendorID.ToString().IndexOf("_OLD") < 0)
                {
                    try
                    {
                        return (EVendorID)Enum.Parse(typeof(EVendorID), vendorID.ToString() + "_OLD");
                    }
                    catch
                    {
                        return vendorID;
                    }
                }
                return vendorID;
            }

            public static EVendorID TransferTo_NewVendor(EVendorID vendorID)
            {
                // Removes every "_OLD" occurrence from the name and parses the result. If that
                // name is not a member, the original value comes back; values without "_OLD" pass
                // through.
                if (vendorID.ToString().IndexOf("_OLD") >= 0)
                {
                    try
                    {

                        return (EVendorID)Enum.Parse(typeof(EVendorID), vendorID.ToString().Replace("_OLD", ""));
                    }
                    catch
                    {
                        return vendorID;
                    }
                }
                return vendorID;
            }

            /// <summary>
            /// 串列伺服 取得驅動適配卡資訊
            /// </summary>
            /// <param name="eAxisType">軸種類</param>
            /// <param name="nAxisID">軸設定號</param>
            /// <param name="nDeviceInfoNum">Device Info第幾個資訊</param>
            /// <returns>Vendor Name</returns>
            public static string GetDeviceInfo(AxisType eAxisType, int nAxisID, int nDeviceInfoNum)
            {
                return Cnc.ServoNet.GetDeviceInfo(eAxisType, nAxisID, nDeviceInfoNum);
            }

            public int GetProtocolType()
            {
                return Cnc.ServoNet.GetProtocotlType();
            }

            public static void LoadSerialParam()
            {
                if (isSchemaReady)
                {
                    return;
                }
                // Returns at once when the schema is already ready. Otherwise it blocks the
                // caller, waking every 1.5 seconds to call isLoadParamFinished until that reports
                // true, and updates the progress box on each pass.
                Frm_ProgressBox s = new Frm_ProgressBox();
                int nProgress = 10;

                while (!isLoadParamFinished())
                {
                    s.ControlBox = false;
                    s.Update(ResMap.Lookup("MMI::SerialServo::UpdateSerialData"), nProgress);
                    MMI_Thread.Sleep(1500);

                    // Progress starts at 10 and climbs by one per pass up to 99. After 89 passes
                    // the bar stays at 99 until loading ends and 100 is shown.
                    if (nProgress < 99)
                    {
                        nProgress++;
                    }
                }

                s.Update(ResMap.Lookup("MMI::SerialServo::UpdateSerialData"), 100);
                s = null;
            }

            /// <summary>
            /// Runs each second once Initialize has started the timer and returns early while
            /// loading is unfinished. On the first finished tick it turns itself off and captures
            /// the absolute-encoder axes.
            /// </summary>
            private static void m_tmrLoadParam_Tick(object sender, EventArgs e)
            {
                if (!isLoadParamFinished())
                {
                    return;
                }

                // The timer is disabled before the list is read, so this completion work runs
                // once.
                m_tmrLoadParam.Enabled = false;

                // m_bAbsUsage stays false until this point, so EnableAbsHomeSet reports false
                // until the timer has seen loading finish.
                m_AbsUsageAxesID = m_AxisServoInfo.GetAbsAxesIDList();

                // 是否要開啟精準寸動設定
                m_bAbsUsage = m_AbsUsageAxesID.Count > 0 ? true : false;
            }

            #region 進階提頻功能
            // 非同息,斷電記憶體喪失後會設定確認旗標, 第一次進來在做

            /// <summary>
            /// 是否支援Tuning Function
            /// </summary>
            public static bool isEnableAutoTuning
            {
                get
                {
                    AxisInfo info;

                    // Scans the axis, serial PLC axis and rotary turret servos in that order and
                    // returns true at the first one that supports tuning. It returns false when
                    // none does or all three lists are empty.
                    for (int i = 0; i < m_AxisServoInfo.GetNumOfSerialServo(); i++)
                    {
                        info = m_AxisServoInfo.GetAxisInfo(i);
                        if (info.isSupportTuning)
                            return true;
                    }
                    for (int i = 0; i < m_SPLCAServoInfo.GetNumOfSerialServo(); i++)
                    {
                        info = m_SPLCAServoInfo.GetAxisInfo(i);
                        if (info.isSupportTuning)
                            return true;
                    }
                    for (int i = 0; i < m_RotServoInfo.GetNumOfSerialServo(); i++)
                    {
                        info = m_RotServoInfo.GetAxisInfo(i);
                        if (info.isSupportTuning)
                            return true;
                    }
                    return false;
                }
            }

            /// <summary>
            /// Only axis-spindles (GetAxisType 1) are handled: the axis-spindle ID is turned into a
            /// spindle number and the kernel fills in the default. Any other axis returns 0 without
            /// a kernel call.
            /// </summary>
            private static int GetAdvTuningDefault(int nAxisID, EAdvTuningIndex Item)
            {
                int nIntAxisType = GetAxisType(nAxisID);
                int nID = nAxisID;
                int nReturnValue = 0;

                switch (nIntAxisType)
                {
                    case 1:
                        {
                            nID = GetSpindleIDByAxSpdID(nAxisID);
                            KrnlAPI.SerialServo.API.SpdAdvTuningGetDefault(nID, (int)Item, ref nReturnValue);
                        }
                        break;
                    default:
                        break;
                }

                return nReturnValue;
            }

            public static int AdvTuningGetDefault(int nAxisID, String szItem)
            {
                // The item name is parsed case-insensitively into EAdvTuningIndex. An unknown name
                // returns 0, the same value a non-spindle axis gives, so 0 alone does not tell the
                // cases apart.
                EAdvTuningIndex Item = EAdvTuningIndex.AdaptSpeedDetectCoeff;
                try
                {
                    Item = (EAdvTuningIndex)Enum.Parse(typeof(EAdvTuningIndex), szItem, true);
                }
                catch
                {
                    return 0;
                }

                return GetAdvTuningDefault(nAxisID, Item);
            }

            /// <summary>
            /// Mirrors GetAdvTuningDefault: only axis-spindles reach the kernel, and every other
            /// axis returns false without writing.
            /// </summary>
            private static bool AdvTuningSetData(int nAxisID, EAdvTuningIndex Item, int nData)
            {
                int nIntAxisType = GetAxisType(nAxisID);
                int nID = nAxisID;
                bool isSuccess = false;

                switch (nIntAxisType)
                {
                    case 1:
                        {
                            nID = GetSpindleIDByAxSpdID(nAxisID);
                            isSuccess = KrnlAPI.SerialServo.API.SpdAdvTuningSetData(nID, (int)Item, nData);
                        }
                        break;
                    default:
                        break;
                }

                return isSuccess;
            }

            public static bool AdvTuningSetData(int nAxisID, String szItem, int nData)
            {
                // An item name that is not an EAdvTuningIndex member returns false before any
                // write.
                EAdvTuningIndex Item = EAdvTuningIndex.AdaptSpeedDetectCoeff;
                try
                {
                    Item = (EAdvTuningIndex)Enum.Parse(typeof(EAdvTuningIndex), szItem, true);
                }
                catch
                {
                    return false;
                }

                return AdvTuningSetData(nAxisID, Item, nData);
            }
            #endregion 進階提頻功能

            #region 精準寸動
            /// <summary>
            /// Both are replaced by the load-parameter tick; until it runs, the list is empty and
            /// the flag is false.
            /// </summary>
            private static bool m_bAbsUsage = false;
            private static List<int> m_AbsUsageAxesID = new List<int>();

            // 精準寸動設定按鈕是否可以開啟
            public static bool EnableAbsHomeSet()
            {
                // All three conditions must hold: CNC status READY, mode EXE_MANUAL, and at least
                // one absolute-encoder axis recorded by the timer.
                if (Machine.Status.isReady && Cnc.State.CncMode == Calleno.OpenCNC.Cnc.ECncMode.EXE_MANUAL && m_bAbsUsage)
                {
                    return true;
                }
                return false;
            }

            // 取得攜決絕位置Encoder軸號
            public static List<int> AbsUsageAxisIDList
            {
                get
                {
                    // Returns the stored list itself. The tick replaces the field with a new list,
                    // so a caller holding an earlier reference keeps the old one.
                    return m_AbsUsageAxesID;
                }
            }
            #endregion 精準寸動

            #region Initial
            /// <summary>
            /// Ensures the vendor query and axis list update in isLoadParamFinished happen once,
            /// even though loading is polled many times.
            /// </summary>
            private static bool m_bGetVendorID = false;
            public static void Initialize()
            {
                // Each call adds another Tick handler to the shared timer and enables it with a
                // one-second interval.
                m_tmrLoadParam.Tick += new EventHandler(m_tmrLoadParam_Tick);
                m_tmrLoadParam.Interval = 1000;
                m_tmrLoadParam.Enabled = true;
            }

            #endregion

            #region 私有函式
            /// <summary>
            /// 檢查所有的串列伺服參數是否已經下載完成
            /// </summary>
            /// <returns></returns>
            private static bool isLoadParamFinished()
            {
                // Once the schema is ready this returns true at once. Before that, it returns
                // false until the axis and serial PLC servo parameters (and turret ones when
                // enabled) are ready. It then queries vendors once, collects spindle entries,
                // starts the schema dump and returns true.
                if (!isSchemaReady)
                {
                    // 生成軸的TABLE 要使用
                    if (!m_AxisServoInfo.isSerialParamReady())
                        return false;

                    if (!m_SPLCAServoInfo.isSerialParamReady())
                        return false;

                    if (isEnableRotTurrent && !m_RotServoInfo.isSerialParamReady())
                        return false;

                    if (!m_bGetVendorID)
                    {
                        m_AxisServoInfo.QueryVenderID();
                        m_AxisServoInfo.UpdateAllAxisList();

                        m_SPLCAServoInfo.QueryVenderID();
                        m_SPLCAServoInfo.UpdateAllAxisList();

                        if (isEnableRotTurrent)
                        {
                            m_RotServoInfo.QueryVenderID();
                            m_RotServoInfo.UpdateAllAxisList();
                        }

                        m_bGetVendorID = true;
                    }
                    // Reads the axis servo list, which UpdateAllAxisList has already built on the
                    // first pass that reaches here.
                    GetAxisSpindleList();   // 主軸相關使用到

                    // 參數載入完成後 SerialParamDump Schema產生的過程
                    DriverInfoAPI.SerialParamDump();

                }
                return true;
            }

            private static int GetAxisType(int nAxisID)
            {
                // Returns 1 when the axis-spindle name starts with "S", and 0 otherwise.
                return (isSpindleAxis(nAxisID)) ? 1 : 0;
            }

            private static void GetAxisSpindleList()
            {
                // Keeps only axis servos whose name starts with "S" and sorts them by the number
                // after the S. S1, S2 and S10 therefore come out in numeric order rather than
                // string order.
                List<AxisInfo> Info = m_AxisServoInfo.GetAxisInfoList();
                for (int i = 0; i < Info.Count; i++)
                {
                    if (Info[i].szName.StartsWith("S"))
                    {
                        m_SpindleInfoList.Add(Info[i]);
                    }

                }

                m_SpindleInfoList.Sort(CompareSpdNum);
            }

            // 主軸排序用
            private static int CompareSpdNum(AxisInfo info_A, AxisInfo info_B)
            {
                // Compares only the numeric parts after the leading character. Example: "S10" and
                // "S2" give 10 and 2, so S2 sorts first.
                int nNumA = Num.FastIntParse(info_A.szName.Substring(1));
                int nNumB = Num.FastIntParse(info_B.szName.Substring(1));
                return ( nNumA < nNumB)? -1 : 1;
            }
            #endregion
            #region 查詢SpindleInfo
            // SpindleInfoList
            private static List<AxisInfo> m_SpindleInfoList = new List<AxisInfo>();
            public static List<AxisInfo> SpindleInfoList
            {
                get
                {
                    return m_SpindleInfoList;
                }
            }

            public static int GetSpindleIDByAxSpdID(int nAxSpdID)
            {
                // Reads the axis-spindle's name key from the axis variables, looks up the
                // "ASName::ID=" resource and returns the number after a leading S. Example: a
                // resolved name "S3" gives 3, and a name without the leading S gives 0.
                int nIndex = (int)Calleno.OpenCNC.Cnc.AxisVar[AxisType.AXIS_SPINDLE, nAxSpdID, (int)EAxis_Description.NET_AS_NAME];
                String szName = ResMap.Lookup("ASName::ID=" + nIndex.ToString());

                if (!szName.StartsWith("S"))
                    return 0;

                return Num.FastIntParse(szName.Substring(1));
            }

            /// <summary>
            /// isSpindleAxis
            /// </summary>
            /// <param name="nAxSpdID"></param>
            /// <returns></returns>
            public static bool isSpindleAxis(int nAxSpdID)
            {
                // Uses the same name lookup as GetSpindleIDByAxSpdID but only reports whether the
                // resolved name begins with S.
                int nIndex = (int)Calleno.OpenCNC.Cnc.AxisVar[AxisType.AXIS_SPINDLE, nAxSpdID, (int)EAxis_Description.NET_AS_NAME];
                String szName = ResMap.Lookup("ASName::ID=" + nIndex.ToString());

                if (!szName.StartsWith("S"))
                    return false;

                return true;
            }
            #endregion
        }
        #endregion 伺服器通訊狀態檢查(內含KRNL的函式)

        #region 軸資訊
        /// <summary>
        /// 軸資訊
        /// </summary>
        public class Axis
        {
            /// <summary>
            /// 機台軸數
            /// </summary>
            public const int Num = 18;

            /// <summary>
            /// Computed in the static constructor and recomputed by Refresh. CountOfEnabled counts
            /// only visible linear axes, while CountOfVisible counts every visible configured one.
            /// </summary>
            public static int CountOfEnabled;
            public static int CountOfVisible;

            /// <summary>
            /// Built once from the servo device list. The ID lists hold 1-based device IDs and the
            /// name lists hold names, both in device order; the plain variants leave hidden axes
            /// out and the withHide variants keep them.
            /// </summary>
            public static readonly List<int> SupportAxesID;
            public static readonly List<int> SupportAxesIDwithHide;
            public static readonly List<String> SupportAxesName;
            public static readonly List<String> SupportAxesNamewithHide;
            public static readonly List<int> SupportAbsAxesID;

            // 已設定的軸號
            private static readonly Dictionary<int, bool> IsVisibleTable;
            // 軸名稱表
            private static readonly Dictionary<int, String> AxisTable;

            /// <summary>
            /// The tables must be built before the lists and counts below, since those read
            /// IsVisibleTable and AxisTable. SupportAbsAxesID reads Param.AbsoluteType rather than
            /// the device list.
            /// </summary>
            static Axis()
            {
                int nDevNum = Calleno.OpenCNC.Cnc.GetSvoDevNum(AxisType.AXIS); // 有設定的scr軸號
                int[] nAxisIDArray = Calleno.OpenCNC.Cnc.GetSvoDevIDArray(AxisType.AXIS, nDevNum);

                IsVisibleTable = GetIsVisibleTable(nAxisIDArray);
                AxisTable = GetAxisTable(nAxisIDArray);
                SupportAxesID = GetSupportAxesID(nAxisIDArray, false);
                SupportAxesIDwithHide = GetSupportAxesID(nAxisIDArray, true);
                SupportAxesName = GetSupportAxesName(nAxisIDArray, false);
                SupportAxesNamewithHide = GetSupportAxesName(nAxisIDArray, true);

                CountOfEnabled = GetCountOfEnabled();
                CountOfVisible = GetCountOfVisible();
                SupportAbsAxesID = GetAbsoluteAxesID();
            }
            private static Dictionary<int, bool> GetIsVisibleTable(int[] nAxisIDArray)
            {
                Dictionary<int, bool> DictTable = new Dictionary<int, bool>();
                for (int i = 0; i < nAxisIDArray.Length; i++)
                {
                    bool bIsHidden = Calleno.OpenCNC.Cnc.AxisVar.AxisIsHidden(nAxisIDArray[i]);
                    bool bIsVisible = !bIsHidden;
                    // Keys are the device ID minus one, so device 1 is key 0, and isEnable,
                    // isVisible and GetName take this zero-based index. A repeated device ID would
                    // make Add throw and fail the type initializer.
                    DictTable.Add((nAxisIDArray[i] - 1), bIsVisible);
                }

                return DictTable;
            }
            private static Dictionary<int, String> GetAxisTable(int[] nAxisIDArray)
            {
                Dictionary<int, String> Dictable = new Dictionary<int, String>();
                for (int i = 0; i < nAxisIDArray.Length; i++)
                {
                    int nIndex = Calleno.OpenCNC.Cnc.AxisVar.AxisNameKey(AxisType.AXIS, nAxisIDArray[i]);
                    // Names come from the "AxisName::ID=" resource for each axis's name key. They
                    // are resolved once here and are not reloaded by Refresh.
                    Dictable.Add((nAxisIDArray[i] - 1), ResMap.Lookup("AxisName::ID=" + nIndex));
                }

                return Dictable;
            }
            private static List<int> GetSupportAxesID(int[] nAxisIDArray, bool isWithHideAxes)
            {
                List<int> ListAxesID = new List<int>();
                for (int i = 0; i < nAxisIDArray.Length; i++)
                {
                    // Converts to the zero-based key for the visibility lookup, then adds the
                    // 1-based ID back, so the result holds device IDs in device order.
                    int nAxisID = nAxisIDArray[i] - 1;
                    bool bIsVisible = IsVisibleTable[nAxisID];
                    if (bIsVisible || isWithHideAxes)
                    {
                        ListAxesID.Add(nAxisID + 1);
                    }
                }
                return ListAxesID;
            }
            private static List<String> GetSupportAxesName(int[] nAxisIDArray, bool isWithHideAxes)
            {
                List<String> ListAxesName = new List<String>();
                for (int i = 0; i < nAxisIDArray.Length; i++)
                {
                    int nAxisID = nAxisIDArray[i] - 1;
                    bool bIsVisible = IsVisibleTable[nAxisID];
                    String szAxisName = AxisTable[nAxisID];

                    if (bIsVisible || isWithHideAxes)
                    {
                        ListAxesName.Add(szAxisName);
                    }
                }

                return ListAxesName;
            }
            /// <summary>
            /// Scans indexes 0 to 17, counting axes that are configured, visible and linear; rotary
            /// axes are left out.
            /// </summary>
            private static int GetCountOfEnabled()
            {
                int j = 0;
                int nCountOfEnabledLinearAxes = 0;

                for (j = 0; j < Machine.Axis.Num; j++)
                {
                    if (isEnable(j) && isVisible(j) && isLinear(j))
                    {
                        nCountOfEnabledLinearAxes++;
                    }
                }

                return nCountOfEnabledLinearAxes;
            }

            private static int GetCountOfVisible()
            {
                int j = 0;
                int nCountOfVisible = 0;

                for (j = 0; j < Machine.Axis.Num; j++)
                {
                    if (isEnable(j) && isVisible(j))
                    {
                        nCountOfVisible++;
                    }
                }

                return nCountOfVisible;
            }

            /// <summary>
            /// Does not consult the device list: any index 0 to 17 whose AbsoluteType is 3 is
            /// included and reported as index plus one.
            /// </summary>
            private static List<int> GetAbsoluteAxesID()
            {
                List<int> AbsAxesID = new List<int>();
                for (int i = 0; i < Axis.Num; i++)
                {
                    if (Machine.Axis.isAbsolute(i))
                    {
                        AbsAxesID.Add(i + 1);
                    }
                }
                
                return AbsAxesID;
            }

            /// <summary>
            /// 軸有沒有被設定(System_Param[1])
            /// </summary>
            /// <param name="nAxisID">軸ID(1~18)</param>
            /// <returns>有沒有被設定</returns>
            public static bool isEnable(int nAxisID)
            {
                // True when the zero-based index has an entry in AxisTable, that is, when device
                // ID index+1 was configured at load.
                return AxisTable.ContainsKey(nAxisID);
            }

            /// <summary>
            /// 軸有沒有被設定為可以看見(System_Param[1]通常與isEnable相同，但Encoder有可能被擋掉)
            /// </summary>
            /// <param name="nAxisID">軸ID(1~18)</param>
            /// <returns>有沒有被設定</returns>
            public static bool isVisible(int nAxisID)
            {
                // A missing index gives false rather than throwing.
                return IsVisibleTable.ContainsKey(nAxisID) && IsVisibleTable[nAxisID];
            }

            /// <summary>
            /// 軸有沒有被設定
            /// </summary>
            /// <param name="axisName">軸名稱</param>
            /// <returns>有沒有被設定</returns>
            public static bool isEnable(String axisName)
            {
                // An unknown or empty name resolves to -1, which has no table entry, so the name
                // overloads return false for it.
                int nAxisID = GetID(axisName);
                return isEnable(nAxisID);
            }

            /// <summary>
            /// 軸有沒有被設定為可以看見
            /// </summary>
            /// <param name="axisName">軸名稱</param>
            /// <returns>有沒有被設定</returns>
            public static bool isVisible(String axisName)
            {
                int nAxisID = GetID(axisName);
                return isVisible(nAxisID);
            }

            /// <summary>
            /// 直線軸
            /// </summary>
            /// <param name="nAxisID">軸ID</param>
            /// <returns>直線軸</returns>
            public static bool isLinear(int nAxisID)
            {
                // Type 0 is linear, and any other value is treated as rotary. An index outside 0
                // to 17 reads 0 through ArrayWrapper and so counts as linear.
                return (Machine.Param.AxisType[nAxisID] == 0);
            }

            public static bool isRotation(int nAxisID)
            {
                return isLinear(nAxisID) ? false : true;
            }
            /// <summary>
            /// 直線軸
            /// </summary>
            /// <param name="axisName">軸名稱</param>
            /// <returns>直線軸</returns>
            public static bool isLinear(String axisName)
            {
                int nAxisID = GetID(axisName);
                return isLinear(nAxisID);
            }

            /// <summary>
            /// 是否為絕對式編碼器(System_Param[Calleno.OpenCNC.Cnc.PrAbsolute + nAxisID - 1])
            /// </summary>
            /// <param name="nAxisID">軸ID(1~18)</param>
            /// <returns>絕對式編碼器</returns>
            public static bool isAbsolute(int nAxisID)
            {
                // Only AbsoluteType 3 counts as an absolute encoder; every other value gives
                // false.
                return (Machine.Param.AbsoluteType[nAxisID] == 3);
            }

            /// <summary>
            /// 直徑模式(System_Param[Calleno.OpenCNC.Cnc.PrIsDiameterType + nAxisID - 1])
            /// </summary>
            /// <param name="nAxisID">軸ID(1~18)</param>
            /// <returns>直徑模式</returns>
            public static bool isDiameterType(int nAxisID)
            {
                // Any nonzero parameter value means diameter mode.
                return (Machine.Param.isDiameterType[nAxisID] != 0);
            }

            /// <summary>
            /// 直徑模式
            /// </summary>
            /// <param name="szAxisName">軸名稱</param>
            /// <returns>直徑模式</returns>
            public static bool isDiameterType(String szAxisName)
            {
                int nAxisID = GetID(szAxisName);
                return isDiameterType(nAxisID);
            }

            /// <summary>
            /// 取得機台軸資訊
            /// </summary>
            /// <param name="AxisName">軸名稱</param>
            /// <returns></returns>
            public static int GetID(String AxisName)
            {
                // Returns the zero-based key of the first AxisTable entry whose name matches
                // through Str.Equ with its third argument true. Returns -1 for an empty or
                // unmatched name.
                if (AxisName.Length == 0)
                {
                    return -1;
                }
                foreach (KeyValuePair<int, String> axisName in AxisTable)
                {
                    if (Str.Equ(axisName.Value, AxisName, true))
                    {
                        return (axisName.Key);
                    }
                }
                return -1;
            }

            /// <summary>
            /// 取指定軸編號軸名稱字串&nbsp(isDoubleAndName為非時)
            /// </summary>
            /// <param name="nAxisID">軸編號(import)</param>
            /// <returns>軸名稱字串</returns>
            public static String GetName(int nAxisID)
            {
                return GetName(nAxisID, false);
            }

            /// <summary>
            /// 取指定軸編號軸名稱字串&nbsp(isDoubleAndName為非時)
            /// </summary>
            /// <param name="nAxisID">軸編號(import)</param>
            /// <param name="isGetHideAxisName">取隱藏的軸</param>
            /// <returns>軸名稱字串</returns>
            public static String GetName(int nAxisID, bool isGetHideAxisName)
            {
                String szName = "";
                // Returns an empty string for an index outside 0 to 17 or for an axis that is not
                // configured. A hidden axis also gives an empty string unless isGetHideAxisName is
                // true.
                if (nAxisID < 0 || nAxisID >= Machine.Axis.Num)
                {
                    return szName;
                }
                if (!AxisTable.ContainsKey(nAxisID))
                {
                    return szName;
                }
                if (!isGetHideAxisName && !IsVisibleTable[nAxisID])
                {
                    return szName;
                }
                return AxisTable[nAxisID];
            }

            /// <summary>
            /// 取指定軸群組中以指定字首開頭且編號最小的軸名稱
            /// </summary>
            /// <param name="szAxis">軸名稱字首(import)</param>
            /// <param name="nAxisGroup">軸群組(import)</param>
            /// <returns>軸名稱字串</returns>
            public static String GetMinAxisName(String szAxis, int nAxisGroup)
            {
                // Collects the names of configured axes in the group, hidden ones included, and
                // keeps the one that has the prefix and the smallest numeric suffix below 100.
                // Example: prefix "X" over X3, X1 and Y1 returns "X1"; no match returns an empty
                // string.
                List<String> listAxesName = Machine.Axis.GetSupportAxesName(nAxisGroup, true);
                int nMinValue = 100;
                string szMinAxisName = "";
                foreach (string szAxisName in listAxesName)
                {
                    if (szAxisName.StartsWith(szAxis))
                    {
                        // A one-character name wins as soon as it is reached and ends the scan.
                        if (szAxisName.Length == 1)
                        {
                            szMinAxisName = szAxisName;
                            break;
                        }
                        int nValue = Calleno.MMICommon.Num.FastIntParse(szAxisName.Substring(1));
                        if (nValue < nMinValue)
                        {
                            nMinValue = nValue;
                            szMinAxisName = szAxisName;
                        }
                    }
                }

                return szMinAxisName;
            }

            /// <summary>
            /// 軸負載%數(System_State[321][331]...)
            /// </summary>
            /// <param name="nAxisID">軸編號(import)</param>
            /// <returns>軸負載%數</returns>
            public static int LoadingRate(int nAxisID)
            {
                // The sign of the controller's load value is dropped, so the result is a
                // magnitude.
                return Math.Abs(Calleno.OpenCNC.Cnc.GetAxisLoad(nAxisID));
            }

            /// <summary>
            /// 是否為主軸
            /// 備註：內有迴圈，請勿多次呼叫
            /// </summary>
            /// <param name="nAxisID">軸ID(1~18)</param>
            /// <returns>主軸</returns>
            public static bool isSpindleAxis(int nAxisID)
            {
                // Looks through the eight spindle slots for one mapped to this axis number with a
                // nonzero motor type. A mapping to a slot whose motor type is 0 does not count.
                for (int i = 0; i < 8; i++)
                {
                    int nAx = (Machine.Param.AxisSpindle[i]);
                    if (nAx == nAxisID)
                    {
                        if (Machine.Param.SpindleMotorType[i] != 0)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// 解析度(System_Param[Calleno.OpenCNC.Cnc.PrScrResolution + nAxisID - 1])
            /// </summary>
            /// <param name="nAxisID">軸編號(import)</param>
            /// <returns>解析度</returns>
            public static int Resolution(int nAxisID)
            {
                return Machine.Param.SensorResolution[nAxisID];
            }

            /// <summary>
            /// 增倍設定(System_Param[Calleno.OpenCNC.Cnc.PrScrMultiple + nAxisID - 1])
            /// </summary>
            /// <param name="nAxisID">軸編號(import)</param>
            /// <returns>增倍設定</returns>
            public static int FeedbackMultiple(int nAxisID)
            {
                return Machine.Param.FeedbackMultiple[nAxisID];
            }

            /// <summary>
            /// 減速比(System_Param[Calleno.OpenCNC.Cnc.prScrTeethRatio+nAxisID*2-2]/System_Param[Calleno.OpenCNC.Cnc.prScrTeethRatio+nAxisID*2-1])
            /// </summary>
            /// <param name="nAxisID">軸編號(import)</param>
            /// <returns>減速比</returns>
            public static double TeethRatio(int nAxisID)
            {
                // Divides motor teeth by screw teeth, both read as a pair from ScrewTeeth.
                // Example: screw 40 and motor 20 give 0.5. Because the division is done in double,
                // a zero screw count yields Infinity, or NaN when both are zero.
                double ScrTeeth = ScrewTeeth(nAxisID);
                double MtrTeeth = MotorTeeth(nAxisID);
                return MtrTeeth / ScrTeeth;
            }

            /// <summary>
            /// 螺桿導程(System_Param[Calleno.OpenCNC.Cnc.PrScrPitch + nAxisID - 1])
            /// </summary>
            /// <param name="nAxisID">軸編號(import)</param>
            /// <returns>螺桿導程</returns>
            public static double Pitch(int nAxisID)
            {
                return Machine.Param.ScrewPitch[nAxisID];
            }

            /// <summary>
            /// 是否屬於指定軸群組
            /// </summary>
            /// <param name="nAxisID">軸ID(1~18)</param>
            /// <param name="nAxisGroup">軸群組數</param>
            /// <returns>屬於指定軸群組</returns>
            public static bool isBelongToAxisGroup(int nAxisID, int nAxisGroup)
            {
                // Bit (group - 1) of the axis's group mask decides membership. Example: mask 5
                // (binary 101) belongs to groups 1 and 3 but not 2. An index outside the array
                // reads 0 and belongs to no group.
                return ((Machine.Param.AxesGroupOfAxis[nAxisID] >> (nAxisGroup - 1)) & 1) > 0 ? true : false;
            }

            /// <summary>
            /// 指定軸群組是否可被動點動
            /// </summary>
            /// <param name="nAxisGroup">軸群組數</param>
            /// <returns>可被動點動</returns>
            public static bool isActiveAxisGroup(int nAxisGroup)
            {
                // R register 21 names the active group. A value of 0 leaves every group active;
                // otherwise only the matching group is.
                int nActiveCoord = Calleno.OpenCNC.Cnc.PLC.RRegister[21];
                if (nActiveCoord != 0 && nAxisGroup != nActiveCoord)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// 刷新
            /// </summary>
            public static void Refresh()
            {
                // Only the counts are recomputed, while device lists, names and visibility stay as
                // loaded. A change in axis type therefore alters CountOfEnabled, but adding an
                // axis does not.
                CountOfEnabled = GetCountOfEnabled();
                CountOfVisible = GetCountOfVisible();
            }

            private static List<String> GetSupportAxesName(int nAxisGroup, bool isGetHideAxis)
            {
                List<String> ListAxesName = new List<String>();
                // Passes the caller's hidden flag to GetName, so when it is false, hidden axes
                // come back as empty strings and are skipped.
                for (int i = 0; i < Machine.Axis.Num; i++)
                {
                    if (isEnable(i) && (isBelongToAxisGroup(i, nAxisGroup)))
                    {
                        String szAxisName = GetName(i, isGetHideAxis);
                        if (szAxisName.Length > 0)
                            ListAxesName.Add(szAxisName);
                    }
                }
                return ListAxesName;
            }

            private static int ScrewTeeth(int nAxisID)
            {
                // ScrewTeeth holds two entries per axis: screw teeth at index*2 and motor teeth at
                // index*2+1. For index 1 that is entries 2 and 3.
                return Machine.Param.ScrewTeeth[(nAxisID * 2)];
            }

            private static int MotorTeeth(int nAxisID)
            {
                return Machine.Param.ScrewTeeth[(nAxisID * 2) + 1];
            }

            public static bool isHomeOK(int nAxisID)
            {
                // Only SET counts as homed; UNSET, FAIL, SEARCHING and WAITSET all give false.
                if (Machine.Axis.GetHomeStatus(nAxisID) == E_Home_Status.SET)
                    return true;
                else
                    return false;
            }

            #region GetHomeStatus
            /// <summary>
            /// GetHomeStatus casts the raw status number straight to this enum, so these numeric
            /// values decide how each raw status is read.
            /// </summary>
            public enum E_Home_Status 
            { 
                UNSET = 0, 
                SET = 1, 
                FAIL = 2, 
                SEARCHING = 3, 
                WAITSET = 999 
            };

            public static E_Home_Status GetHomeStatus(int nAxisID)
            {
                return (E_Home_Status)Calleno.OpenCNC.Cnc.AxisVar.SearchOriginStatus(nAxisID);
            }
            #endregion

            public static double GetPitchCompSpace(int nAxisID)
            {
                return Calleno.OpenCNC.Cnc.AxisVar.PitchCompSpace(nAxisID);
            }

            public static long GetPitchCompHomeIndex(int nAxisID)
            {
                return Calleno.OpenCNC.Cnc.AxisVar.PitchCompHomeIndex(nAxisID);
            }

        }
        #endregion 軸資訊

        #region AxesGroup資訊
        /// <summary>
        /// AxesGroup資訊(Coord_State[41]~Coord_State[48])
        /// </summary>
        internal class AxesGroup
        {
            #region GetValue
            #region GetAnnexValue
            /// <summary>
            /// 是否啟用了 AxesGroup
            /// </summary>
            /// <returns></returns>
            public static bool isExist(int nGroupID)
            {
                // Forwards to the parameter layer on each call; nothing is cached here.
                return Calleno.OpenCNC.Cnc.Param.isCoordExist(nGroupID);
            }

            /// <summary>
            /// 進給率%
            /// </summary>
            /// <param name="GroupID"></param>
            /// <returns></returns>
            public static String Feedrate(int GroupID)
            {
                double dFeedRate;
                // Groups 1 to 4 read their own feed-rate register; any other group ID falls back
                // to group 1's register.
                switch (GroupID)
                {
                    case 1:
                        dFeedRate = Cnc.PLC.RRegister.Polling((int)EPLC_RRegister.FeedRateGP1);
                        break;
                    case 2:
                        dFeedRate = Cnc.PLC.RRegister.Polling((int)EPLC_RRegister.FeedRateGP2);
                        break;
                    case 3:
                        dFeedRate = Cnc.PLC.RRegister.Polling((int)EPLC_RRegister.FeedRateGP3);
                        break;
                    case 4:
                        dFeedRate = Cnc.PLC.RRegister.Polling((int)EPLC_RRegister.FeedRateGP4);
                        break;
                    default:
                        dFeedRate = Cnc.PLC.RRegister.Polling((int)EPLC_RRegister.FeedRateGP1);
                        break;
                }
                // The raw value is scaled by the linear-axis decimal count, then shown with one
                // decimal in SI units and two in inch. Example: raw 12345 with 3 decimals gives
                // 12.345, shown as "12.3" in SI.
                dFeedRate /= Math.Pow(10, Machine.State.DecPtForLinearAxis);
                return Machine.State.isSI_Unit ? dFeedRate.ToString("0.0") : dFeedRate.ToString("0.00");
            }

            /// <summary>
            /// 主軸轉速
            /// </summary>
            /// <param name="GroupID"></param>
            /// <returns></returns>
            public static String SpindleSpeed(int GroupID)
            {
                return Cnc.CoordStateVar.Polling(GroupID, (int)ECoordState.ActiveSpdSpeed).ToString();
            }

            /// <summary>
            /// 此Group啟用的主軸負載
            /// </summary>
            /// <param name="GroupID"></param>
            /// <returns></returns>
            public static int LoadingRate(int GroupID)
            {
                // The polled rate of the group's active spindle is converted to int and its sign
                // dropped.
                int nResult = Convert.ToInt32(Cnc.CoordStateVar.Polling(GroupID, (int)ECoordState.ActiveSpdCurrRate));
                return Math.Abs(nResult);
            }
            #endregion GetAnnexValue
            #endregion GetValue

            #region GetProperties
            public const int MAX_GROUPNUMBER = 4;

            /// <summary>
            /// Static initializers run in textual order, so this count must stay declared above the
            /// two arrays it sizes. Declared below them, it would still be 0 when they are created,
            /// and the arrays would have zero length.
            /// </summary>
            private static int m_nAxisGroupNum = Calleno.OpenCNC.Cnc.OptionProtect.getModeGroupCoordNumber();
            private static int[] m_nAutoAxesGroupStartLineNo = new int[m_nAxisGroupNum];
            private static int[] m_nMDIAxesGroupStartLineNo = new int[m_nAxisGroupNum];
            public static int[] AutoProgStartLineNo
            { 
                get 
                {
                    return m_nAutoAxesGroupStartLineNo;
                }
                set
                {
                    // The setters replace the array reference rather than its contents, so a
                    // caller may install an array of a different length.
                    m_nAutoAxesGroupStartLineNo = value;
                }
            }
            public static int[] MDIProgStartLineNo
            {
                get
                {
                    return m_nMDIAxesGroupStartLineNo;
                }
                set
                {
                    m_nMDIAxesGroupStartLineNo = value;
                }
            }
            #endregion GetProperties

            #region GetVariableByGroup
            public static int CurrGpNum
            {
                get
                {
                    return m_nAxisGroupNum;
                }
            }
            #endregion

            #region 私有Function
            /// <summary>
            /// SpindleID
            /// </summary>
            /// <param name="GroupID"></param>
            /// <returns></returns>
            private static int SpindleID(int GroupID)
            {
                // Reads R register 790 plus the group ID.
                return Cnc.PLC.RRegister[790 + GroupID];
            }

            /// <summary>
            /// The error flag turns every call site into a compile error, so callers cannot build
            /// against this method.
            /// </summary>
            [Obsolete("Machine.AxesGroup.ActiveSpindle(GroupID).LoadingRate() 不再支援! 請改用Machine.AxesGroup.LoadingRate(GroupID)", true)]
            public static Spindle ActiveSpindle(int GroupID)
            {
                return null;
            }
            #endregion 私有Function
        }
        #endregion AxesGroup資訊

        #region Parameter資訊
        /// <summary>
        /// Parameter資訊
        /// </summary>
        public class Param
        {
            #region Parameter(System_Param)相關函式
            /// <summary>
            /// Tracks one system parameter: nValue holds the last value read, and m_PreValue holds
            /// the value already reported, so isChange reports each change once.
            /// </summary>
            internal class Pr
            {
                internal int nValue;
                private int m_PrNum;
                private int m_PreValue;

                internal Pr(int nPrNumber)
                {
                    m_PrNum = nPrNumber;
                    nValue = Calleno.OpenCNC.Cnc.Param[m_PrNum];
                    m_PreValue = nValue;
                }

                internal bool isChange()
                {
                    // Always re-reads nValue, then returns true only the first time a new value is
                    // seen. A second caller polling the same Pr after the first gets false for
                    // that change.
                    nValue = Calleno.OpenCNC.Cnc.Param[m_PrNum];
                    if (nValue == m_PreValue)
                    {
                        return false;
                    }
                    m_PreValue = nValue;
                    return true;
                }
            }

            //Create a wrapper with that behavior
            public class ArrayWrapper<T>
            {
                /// <summary>
                /// Wraps a parameter array so that out-of-range access does no harm: reads give
                /// default(T) and writes are ignored, which lets callers index with unchecked axis
                /// numbers.
                /// </summary>
                private T[] _arr;
                public ArrayWrapper(T[] arr) { _arr = arr; }
                public T this[int index]
                {
                    get { return (index < 0 || index >= _arr.Length) ? default(T) : _arr[index]; }
                    set { if (index >= 0 && index < _arr.Length) _arr[index] = value; }
                }
                public void Reset(T[] new_arr) {
                    // Swaps in a new array while the readonly field holding the wrapper stays the
                    // same, so holders of the wrapper see refreshed data.
                    _arr = new_arr;
                }
            }

            /// <summary>
            /// These trackers are initialized before isTouchEnable further down, which reads
            /// PrTouchType. Moved below it, PrTouchType would still be null when checkTouchEnable
            /// runs.
            /// </summary>
            internal static Pr PrInterplationTick = new Pr((int)EParameter.INTERPLATION_TICK);
            internal static Pr PrDisk2_ID = new Pr((int)EParameter.DISK2_ID);
            internal static Pr PrScrResolution = new Pr((int)EParameter.SCR_RESOLUTION);
            internal static Pr PrToolMgr = new Pr((int)EParameter.TOOL_MGR);
            internal static Pr PrSetToolLength = new Pr((int)EParameter.SET_TOOL_LENGTH);
            internal static Pr PrTouchType = new Pr((int)EParameter.TOUCH_TYPE);

            public delegate void LanguageChange();
            /// <summary>
            /// Handlers are stored in am, and add and remove are synchronized so concurrent
            /// subscriptions do not overwrite one another. Refresh raises the event when the
            /// language parameter changes.
            /// </summary>
            public static event LanguageChange DoLanguageChange
            {
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
                add
                {
                    am += value;
                }
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
                remove
                {
                    am -= value;
                }
            }
            /// <summary>
            /// Each wrapper is filled with one parameter per axis, starting at the listed parameter
            /// number and read once at class load. Of these, only AxisType and isDiameterType are
            /// reloaded by Refresh.
            /// </summary>
            public static readonly ArrayWrapper<int> AxisCorrespond = new ArrayWrapper<int>(GetAxisArray((int)EParameter.AXIS_CORRESPOND, Machine.Axis.Num));
            public static readonly ArrayWrapper<int> MotionReverse = new ArrayWrapper<int>(GetAxisArray((int)EParameter.MOTION_REVERSE, Machine.Axis.Num));
            public static readonly ArrayWrapper<int> SensorResolution = new ArrayWrapper<int>(GetAxisArray((int)EParameter.SCR_RESOLUTION, Machine.Axis.Num));
            public static readonly ArrayWrapper<int> FeedbackMultiple = new ArrayWrapper<int>(GetAxisArray((int)EParameter.SCR_MULTIPLE, Machine.Axis.Num));
            /// <summary>
            /// ScrewTeeth reads two parameters per axis, 36 in all, as screw/motor pairs.
            /// </summary>
            public static readonly ArrayWrapper<int> ScrewTeeth = new ArrayWrapper<int>(GetAxisArray((int)EParameter.SCR_TEETH_RATIO, Machine.Axis.Num * 2));
            public static readonly ArrayWrapper<int> ScrewPitch = new ArrayWrapper<int>(GetAxisArray((int)EParameter.SCR_PITCH, Machine.Axis.Num));
            public static readonly ArrayWrapper<int> AxisKp = new ArrayWrapper<int>(GetAxisArray((int)EParameter.AXIS_KP_1, Machine.Axis.Num));
            public static readonly ArrayWrapper<int> AbsoluteType = new ArrayWrapper<int>(GetAxisArray((int)EParameter.ABSOLUTE, Machine.Axis.Num));
            public static readonly ArrayWrapper<int> AxisType = new ArrayWrapper<int>(GetAxisArray((int)EParameter.AXIS_TYPE, Machine.Axis.Num));
            public static readonly ArrayWrapper<int> isDiameterType = new ArrayWrapper<int>(GetAxisArray((int)EParameter.IS_DIAMETER_TYPE, Machine.Axis.Num));
            public static readonly ArrayWrapper<int> AxisName = new ArrayWrapper<int>(GetAxisArray((int)EParameter.AXIS_NAME_1, Machine.Axis.Num));
            public static readonly ArrayWrapper<int> AxesGroupOfAxis = new ArrayWrapper<int>(GetAxisArray((int)EParameter.AXES_GROUP_OF_AXIS_1, Machine.Axis.Num));
            /// <summary>
            /// The spindle tables cover eight slots, one per spindle, rather than one per axis.
            /// </summary>
            public static readonly ArrayWrapper<int> AxisSpindle = new ArrayWrapper<int>(GetAxisArray((int)EParameter.AXIS_SPINDLE_1, 8));
            public static readonly ArrayWrapper<int> SpindleMotorType = new ArrayWrapper<int>(GetAxisArray((int)EParameter.SPINDLE_MOTOR_TYPE_1, 8));
            public static int ExtDisk_ID;
            public static bool isSysMgrVisible;
            public static bool isSpindlePosDisplay;
            public static bool isToolMgrEnable;
            public static bool isSetWorkPieceCoordVisible;
            public static bool isSetToolLengthEnable;
            public static int WearCompMax;
            /// <summary>
            /// These readonly flags are read once at class load and are not updated by Refresh.
            /// </summary>
            public static readonly bool isSaveToolData = (Calleno.OpenCNC.Cnc.Param[(int)EParameter.IS_DATA_TOOL_SAVE] == 1 ? true : false);
            public static readonly bool isStdDecType = (Calleno.OpenCNC.Cnc.Param[(int)EParameter.IS_PUNCH_CORE_CDT] == 0 ? true : false);
            /// <summary>
            /// G95 feed mode is on when the parameter is 2, or when it is 0 on a Lathe machine; 1
            /// and any other value leave it off.
            /// </summary>
            public static readonly bool isG95FeedMode = (((Calleno.OpenCNC.Cnc.Param[(int)EParameter.IS_FEED_PER_SPINDLE] == 2) ||
                ((Calleno.OpenCNC.Cnc.Param[(int)EParameter.IS_FEED_PER_SPINDLE] == 0) && (Calleno.OpenCNC.Cnc.OptionProtect.Machine == "Lathe"))) ? true : false);

            /// <summary>
            /// Evaluated once from the touch-type tracker at class load; TouchType_isChange does
            /// not recompute it.
            /// </summary>
            public static bool isTouchEnable = checkTouchEnable();
            /// <summary>
            /// 控制精度(System_Param[Calleno.OpenCNC.Cnc.PrCtrlPrecision])
            /// </summary>
            public static readonly int CtrlPrecision = Calleno.OpenCNC.Cnc.Param[(int)EParameter.CTRL_PRECISION];
            public static readonly int NumOfAxesGroup = Calleno.OpenCNC.Cnc.Param[(int)EParameter.NUM_OF_AXES_GROUP];
            public static readonly int ControlType = Calleno.OpenCNC.Cnc.Param[(int)EParameter.CONTROL_TYPE];
            public static readonly int CS_Ver = Calleno.OpenCNC.Cnc.Param[(int)EParameter.CS_VERSION];
            public static readonly int KeyboardType = Calleno.OpenCNC.Cnc.Param[(int)EParameter.MMI_KEYBOARD_CONFIG];
            internal static readonly int FenuType = Calleno.OpenCNC.Cnc.Param[(int)EParameter.FENU_TYPE];
            /// <summary>
            /// Holds the language last applied; Refresh compares against it to decide whether to
            /// switch the resource locale.
            /// </summary>
            public static int Language = Calleno.OpenCNC.Cnc.Param[(int)EParameter.SYSTEM_LANGUAGE];
            static LanguageChange am;
            /// <summary>
            /// Filled by the Param constructor with one tracker per axis Kp parameter.
            /// CncKpChange_isChange needs a constructed Param first, or it meets null entries.
            /// </summary>
            private static Pr[] CncKpPr = new Pr[Machine.Axis.Num];
            #region Pr
            public static int InterplationTick
            {
                get
                {
                    return PrInterplationTick.nValue;
                }
            }
            public static int Disk2_ID
            {
                get
                {
                    return PrDisk2_ID.nValue;
                }
            }
            public static bool Disk2_ID_isChange()
            {
                return PrDisk2_ID.isChange();
            }
            public static int ScrResolution
            {
                get
                {
                    return PrScrResolution.nValue;
                }
            }
            /// <summary>
            /// A parameter value of 0 takes the primary screen's working area. Values above 1 give
            /// 1024 wide, and 1 or any negative value gives 800; the height follows the same split
            /// with 768 and 600.
            /// </summary>
            public static int ScrResolutionWidth
            {
                get
                {
                    if (ScrResolution == 0) //ScrResolution == 0, full screen
                    {
                        return GetFullScrResolutionWidth();
                    }
                    else if (ScrResolution > 1)
                    {
                        return 1024;
                    }
                    else
                    {
                        return 800;
                    }
                }
            }
            public static int ScrResolutionHeight
            {
                get
                {
                    if (ScrResolution == 0) //ScrResolution == 0, full screen
                    {
                        return GetFullScrResolutionHeight();
                    }
                    else if (ScrResolution > 1)
                    {
                        return 768;
                    }
                    else
                    {
                        return 600;
                    }
                }
            }
            public static bool ScrResolution_isChange()
            {
                return PrScrResolution.isChange();
            }
            public static int ToolMgr
            {
                get
                {
                    return PrToolMgr.nValue;
                }
            }
            public static bool ToolMgr_isChange()
            {
                return PrToolMgr.isChange();
            }
            public static int SetToolLength
            {
                get
                {
                    return PrSetToolLength.nValue;
                }
            }
            public static bool SetToolLength_isChange()
            {
                return PrSetToolLength.isChange();
            }
            /// <summary>
            /// Returns the 1-based number of the first axis whose Kp changed, or -1 when none did.
            /// Because it stops at the first hit, changes on later axes stay pending and are
            /// reported on following calls.
            /// </summary>
            public static int CncKpChange_isChange()
            {
                int nRet = -1;
                for (int i = 0; i < Machine.Axis.Num; i++)
                {
                    if (CncKpPr[i].isChange())
                    {
                        nRet = i + 1;    //Axis Number
                        return nRet;
                    }
                }
                return nRet;
            }
            public static int TouchType
            {
                get
                {
                    return PrTouchType.nValue;
                }
            }
            public static bool TouchType_isChange()
            {
                return PrTouchType.isChange();                
            }
            #endregion

            #region 資料打包、運算函式
            /// <summary>
            /// Param
            /// </summary>
            public Param()
            {
                // Each construction replaces all per-axis Kp trackers with fresh ones, which also
                // resets their change baselines, and then refreshes.
                for (int i = 0; i < Machine.Axis.Num; i++)
                {
                    CncKpPr[i] = new Pr((int)EParameter.AXIS_KP_1 + i);
                }
                Refresh();
            }

            /// <summary>
            /// 刷新
            /// </summary>
            public static void Refresh()
            {
                // Re-reads the parameters that can change at run time; the readonly fields and the
                // other per-axis wrappers keep their load-time values.
                ExtDisk_ID = Calleno.OpenCNC.Cnc.Param[(int)EParameter.EXT_DISK_ID];
                AxisType.Reset(GetAxisArray((int)EParameter.AXIS_TYPE, Machine.Axis.Num));
                isDiameterType.Reset(GetAxisArray((int)EParameter.IS_DIAMETER_TYPE, Machine.Axis.Num));
                isSysMgrVisible = (Calleno.OpenCNC.Cnc.Param[(int)EParameter.IS_DISK2_VISIBLE] == 1 ? true : false);
                isSpindlePosDisplay = (Calleno.OpenCNC.Cnc.Param[(int)EParameter.SHOW_SPD_POS] == 1 ? true : false);
                isToolMgrEnable = (Calleno.OpenCNC.Cnc.Param[(int)EParameter.TOOL_MGR] == 1 ? true : false);
                isSetWorkPieceCoordVisible = Calleno.OpenCNC.Cnc.Param[(int)EParameter.IS_WORK_PIECE_DISABLE] == 0 ? true : false;
                isSetToolLengthEnable = Calleno.OpenCNC.Cnc.Param[(int)EParameter.SET_TOOL_LENGTH] == 0 ? true : false;
                WearCompMax = Calleno.OpenCNC.Cnc.Param[(int)EParameter.WEAR_COMPENSATION_MAX];
                int nLanguage = Calleno.OpenCNC.Cnc.Param[(int)EParameter.SYSTEM_LANGUAGE];
                // The locale is switched and the event raised only when the language actually
                // differs, so repeated refreshes with the same language do nothing here.
                if (Language != nLanguage)
                {
                    Language = nLanguage;
                    ResMap.Locale = nLanguage;
                    RaiseLanguageChange();
                }
            }
            internal static bool checkTouchEnable()
            {
                // Both platform branches accept the same inclusive range from ASR to IRT_IRT. On a
                // platform that is neither ARM nor x86, touch is off.
                if (Platform.isARM && (PrTouchType.nValue >= (int)ETouchPanel.ASR && PrTouchType.nValue <= (int)ETouchPanel.IRT_IRT))
                {
                    return true;
                }
                if (Platform.isX86 && (PrTouchType.nValue >= (int)ETouchPanel.ASR && PrTouchType.nValue <= (int)ETouchPanel.IRT_IRT))
                {
                    return true;
                }
                return false;
            }
            internal static bool isNoSpindleAxis()
            {
                // True only when all eight spindle motor types are zero or negative; a single
                // positive type is enough to return false.
                for (int i = 0; i < 8; i++)
                {
                    if (Machine.Param.SpindleMotorType[i] > 0)
                    {
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// Reads nLengthToRead consecutive parameters starting at nFirst. Example: nFirst 100
            /// and length 3 read parameters 100, 101 and 102.
            /// </summary>
            internal static int[] GetAxisArray(int nFirst, int nLengthToRead)
            {
                int[] nResultArray = new int[nLengthToRead];
                for (int i = 0; i < nLengthToRead; i++)
                {
                    nResultArray[i] = Calleno.OpenCNC.Cnc.Param[nFirst + i];
                }
                return nResultArray;
            }
            internal static bool isEnableAxesGroup()
            {
                // Needs more than one axes group in the parameters and at least one qualifying
                // axis. That axis must have a group mask above 1 (some group other than group 1
                // alone) and a correspondence value above 0.
                if (NumOfAxesGroup > 1)
                {
                    for (int i = 0; i < Machine.Axis.Num; i++)
                    {
                        // 軸在不只一個 axes group 與 axis 要有 correspond
                        if (AxesGroupOfAxis[i] > 1 && AxisCorrespond[i] > 0)
                            return true;
                    }
                }
                return false;
            }
            internal static bool isAxisOnlyExistInOnAxesGroup()
            {
                for (int i = 0; i < Machine.Axis.Num; i++)
                {
                    // 代表軸只能屬於一個Axes Group
                    var v = AxesGroupOfAxis[i];
                    // v & (v - 1) clears the lowest set bit, so a nonzero result means two or more
                    // groups. Example: 6 (binary 110) & 5 gives 4, so the axis is shared and the
                    // method returns false, while 4 & 3 gives 0.
                    if (v > 0 && (v & (v - 1)) > 0)
                        return false;
                }
                return true;
            }
            internal static bool isMultiToolTable()
            {
                // True only when state item 50 equals 1.
                int tmp0 = Cnc.State[50];
                if (tmp0 == 1)
                    return true;
                else
                    return false;
            }
            #endregion 資料打包、運算函式

            private static void RaiseLanguageChange()
            {
                // Nothing happens when no handler is subscribed; handlers run synchronously on the
                // thread calling Refresh.
                if (am == null)
                    return;

                am();
            }
            #region Function for PrScrResolution
            private static int GetFullScrResolutionWidth()
            {
                // WorkingArea excludes taskbars and docked toolbars, so it can be smaller than the
                // full screen bounds.
                return Screen.PrimaryScreen.WorkingArea.Width;
            }
            private static int GetFullScrResolutionHeight()
            {
                return Screen.PrimaryScreen.WorkingArea.Height;
            }
            #endregion
            #endregion Parameter(System_Param)相關函式
        }
        #endregion Parameter資訊

        #region Status資訊
        /// <summary>
        /// Status資訊
        /// </summary>
        public class Status
        {
            public static bool isBusy
            {
                get
                {
                    // Relies on the ECncStatus ordering: every status declared after READY counts
                    // as busy, while READY and earlier ones do not.
                    return (Calleno.OpenCNC.Cnc.State.CncStatus > Calleno.OpenCNC.Cnc.ECncStatus.READY) ? true : false;
                }
            }
            public static bool isNotBusy
            {
                get
                {
                    return !isBusy;
                }
            }
            public static bool isReady
            {
                get
                {
                    return (Calleno.OpenCNC.Cnc.State.CncStatus == Calleno.OpenCNC.Cnc.ECncStatus.READY) ? true : false;
                }
            }
            public static bool isNotReady
            {
                get
                {
                    // Tests NOT_READY directly, so isNotReady is not the same as !isReady; busy
                    // statuses make both false.
                    return (Calleno.OpenCNC.Cnc.State.CncStatus == Calleno.OpenCNC.Cnc.ECncStatus.NOT_READY) ? true : false;
                }
            }
            public static bool isCycleStart
            {
                get
                {
                    return (Calleno.OpenCNC.Cnc.State.CncStatus == Calleno.OpenCNC.Cnc.ECncStatus.CYCLE_START) ? true : false;
                }
            }
            public static bool isFeedHold
            {
                get
                {
                    return (Calleno.OpenCNC.Cnc.State.CncStatus == Calleno.OpenCNC.Cnc.ECncStatus.FEED_HOLD) ? true : false;
                }
            }
            public static bool isBStop
            {
                get
                {
                    return (Calleno.OpenCNC.Cnc.State.CncStatus == Calleno.OpenCNC.Cnc.ECncStatus.B_STOP) ? true : false;
                }
            }
            public static bool isCycleStartOrFeedHold
            {
                get
                {
                    // The status is read once so both comparisons see the same value.
                    Calleno.OpenCNC.Cnc.ECncStatus Status = Calleno.OpenCNC.Cnc.State.CncStatus;
                    return ((Status == Calleno.OpenCNC.Cnc.ECncStatus.CYCLE_START) ||
                        (Status == Calleno.OpenCNC.Cnc.ECncStatus.FEED_HOLD)) ? true : false;
                }
            }
            /// <summary>
            //  [return] 有沒有可能改到VariableSetPage
            //  目前判斷式: isReady() == true && Cnc.State.CncMode == jog
            /// </summary>
            public static bool isAllowAdjusting
            {
                get
                {
                    // Requires READY status and one of the EDIT_MANUAL, EXE_TEACH or EDIT_AUTO
                    // modes; any other mode returns false.
                    if (Cnc.State.CncStatus != Cnc.ECncStatus.READY)
                    {
                        return false;
                    }
                    if ((Cnc.State.CncMode == Cnc.ECncMode.EDIT_MANUAL) || (Cnc.State.CncMode == Cnc.ECncMode.EXE_TEACH) || (Cnc.State.CncMode == Cnc.ECncMode.EDIT_AUTO))
                    {
                        return true;
                    }
                    return false;
                }
            }
        }
        #endregion

        /// <summary>
        /// 常數
        /// </summary>
        internal class Def
        {
            public const double MilliPerInch = 25.4;
        }

        #region CNC Key
        /// <summary>
        /// 鍵盤
        /// </summary>
        internal class KeyBoard
        {
            /// <summary>
            /// 功能快捷鍵
            /// </summary>
            internal class FastKey
            {
                #region private shared variables
                private static bool m_bEnabled;
                private static FastKey m_fastKey;
                #endregion private shared variables

                #region public shared functions
                /// <summary>
                /// 取得功能快捷鍵Singleton
                /// </summary>
                /// <returns>功能快捷鍵Singleton</returns>
                public static FastKey GetFastKey()
                {
                    // Created lazily on the first request, and the constructor captures the
                    // configured enable state only at that moment.
                    if (m_fastKey == null)
                    {
                        m_fastKey = new FastKey();
                    }
                    return m_fastKey;
                }
                #endregion public shared functions

                #region private constructors
                /// <summary>
                /// 功能快捷鍵
                /// </summary>
                private FastKey()
                {
                    // m_bEnabled is static, so every FastKey reference shares the same flag.
                    m_bEnabled = MMIConfig.FastKeyEnable;
                }
                #endregion private constructors

                #region public functions
                /// <summary>
                /// 快捷鍵有沒有致能
                /// </summary>
                public bool isEnabled
                {
                    get
                    {
                        return m_bEnabled;
                    }
                }

                /// <summary>
                /// 此函式只能在主視窗之KeyDown事件中呼叫。
                /// 快捷鍵禁能
                /// </summary>
                /// <returns>致能結果</returns>
                public bool Disable()
                {
                    // Always succeeds and returns true.
                    m_bEnabled = false;
                    return true;
                }

                /// <summary>
                /// 此函式只能在主視窗之KeyDown事件中呼叫。
                /// 快捷鍵致能
                /// </summary>
                /// <returns>致能結果</returns>
                public bool Enable()
                {
                    // Fast keys cannot be enabled while configuration disables them: the flag is
                    // forced false and false is returned.
                    if (!MMIConfig.FastKeyEnable)
                    {
                        m_bEnabled = false;
                        return false;
                    }
                    m_bEnabled = true;
                    return true;
                }

                /// <summary>
                /// 此函式只能在主視窗之KeyDown事件中呼叫。
                /// 檢查是否為MMI快捷鍵
                /// </summary>
                /// <param name="nKeyCode">按鍵代號</param>
                /// <returns>致能結果</returns>
                public bool isMMIHotKeys(System.Windows.Forms.Keys nKeyCode)
                {
                    // The Windows Forms key code is cast straight to Machine.Keys, so a raw key
                    // code equal to one of these values matches. G1 to G8 and Reset are not hot
                    // keys.
                    switch ((Machine.Keys)nKeyCode)
                    {
                        case Machine.Keys.Offset:
                        case Machine.Keys.Position:
                        case Machine.Keys.Program:
                        case Machine.Keys.GraphTeach:
                        case Machine.Keys.Monitor:
                        case Machine.Keys.Help:
                        case Machine.Keys.Alarm:
                        case Machine.Keys.Guidence:
                        case Machine.Keys.Diagnosis:
                        case Machine.Keys.Parameter:
                        case Machine.Keys.Table:
                            return true;
                        default:
                            return false;
                    }
                }
                #endregion public functions
            }
        }

        /// <summary>
        /// 快捷鍵動作
        /// </summary>
        internal enum HKAction
        {
            POS = 0,
            PROG = 1,
            TEACH = 2,
            MON = 3,
            ALARM = 4,
            DIAG = 5,
            PARAM = 6,
            OFFSET = 7
        }

        /// <summary>
        /// CNC按鍵代號
        /// </summary>
        internal enum Keys
        {
            /// <summary>
            /// isMMIHotKeys compares these values with raw key codes through a cast, so changing a
            /// number changes which physical key matches.
            /// </summary>
            G1 = 209,
            G2 = 210,
            G3 = 211,
            G4 = 212,
            G5 = 213,
            G6 = 214,
            G7 = 215,
            G8 = 216,
            Reset = 233,
            Position = 234,
            Program = 235,
            GraphTeach = 236,
            Monitor = 237,
            Help = 238,
            Alarm = 239,
            Guidence = 240,
            Diagnosis = 241,
            Parameter = 242,
            Table = 243,
            Offset = 194
        }
        #endregion CNC Key

        #region Software Limit
        /// <summary>
        /// Limit 範圍值
        /// </summary>
        internal class Limit
        {
            private static double m_Maxvalue;
            private static double m_Minvalue;

            public static double InputMaxValue
            {
                get
                {
                    return m_Maxvalue;
                }
            }

            public static double InputMinValue
            {
                get
                {
                    return m_Minvalue;
                }
            }

            /// <summary>
            /// The inch properties return the same stored values as the plain ones; unit conversion
            /// happens once, in GetLimitValue.
            /// </summary>
            public static double InputInchMaxValue
            {
                get
                {
                    return m_Maxvalue;
                }
            }

            public static double InputInchMinValue
            {
                get
                {
                    return m_Minvalue;
                }
            }

            /// <summary>
            /// 獲取Limit值
            /// </summary>
            public static void GetLimitValue()
            {
                // Both bounds stay 0 until this is called, and it must be called again after a
                // precision or unit change for them to follow.
                m_Maxvalue = NormalizeLimitValue(Int32.MaxValue);
                m_Minvalue = NormalizeLimitValue(Int32.MinValue);
            }

            private static double NormalizeLimitValue(int Val)
            {
                double dVal = 0;
                double dResult = 0;

                // Precision 1, 2 and 3 divide by 100, 1000 and 10000; any other precision leaves
                // the value at 0. Example: precision 2 turns 2147483647 into 2147483.647.
                switch (Machine.Param.CtrlPrecision)
                {
                    case 1:
                        dVal = System.Convert.ToDouble(Val) / 100;
                        break;
                    case 2:
                        dVal = System.Convert.ToDouble(Val) / 1000;
                        break;
                    case 3:
                        dVal = System.Convert.ToDouble(Val) / 10000;
                        break;
                }

                // In inch mode the millimetre value is divided by 25.4, so the example above
                // becomes about 84546.6.
                if (!Machine.State.isSI_Unit)
                {
                    dResult = dVal / 25.4;
                }
                else
                {
                    dResult = dVal;
                }

                return dResult;
            }
        }
        #endregion
        #region OptionTry
        /// <summary>
        /// OptionTry
        /// </summary>
        internal class OptionTry
        {
            /// <summary>
            /// OPTIONTryCountDown is in days and is multiplied by 24 wherever it is compared with
            /// the hour counts from TryLeftTime. At most OPTIONTryCount trial options are tracked.
            /// </summary>
            private const int OPTIONTryCountDown    = 7; // 24hr * 7 = 168hr
            private const int OPTIONTryCount        = 6;
            private static int[] m_OptionTry    = new int[OPTIONTryCount];
            private static int m_nOptionTryCount = 0;

            /// <summary>
            /// 取得Option試用狀態列表
            /// </summary>
            /// <returns></returns>
            public static void updateTryIDList()
            {
                // Scans options from 1 to the reported option count and records the first six
                // found in trial status, stopping once six are stored. Slots beyond the new count
                // keep old IDs, but the readers only loop up to m_nOptionTryCount.
                m_nOptionTryCount = 0;
                for (int i = 1; i <= Cnc.OptionProtect.getOptionNumber(); i++)
                {
                    if(m_nOptionTryCount >= OPTIONTryCount)
                        return;
                        
                    if (Cnc.OptionProtect.isOptionEnabled(i) == Cnc.EOptionStatus.TryLimitTime)
                    {
                        m_OptionTry[m_nOptionTryCount] = i;
                        m_nOptionTryCount++;
                    }
                }
            }

            /// <summary>
            /// 取得是否進入ShowEnable
            /// </summary>
            /// <returns></returns>
            public static bool isInCountDown()
            {
                int tmpCnt;
                for (int i = 0; i < m_nOptionTryCount; i++)
                {
                    // True when any recorded trial option has fewer than 168 hours left; false
                    // when no options are recorded.
                    tmpCnt = Calleno.OpenCNC.Cnc.OptionProtect.TryLeftTime(m_OptionTry[i]);
                    if (tmpCnt < OPTIONTryCountDown * 24)
                        return true;
                }
                return false;
            }

            /// <summary>
            /// 取得各Option中最小剩餘時間次數
            /// </summary>
            /// <returns></returns>
            public static int getMinLeftTime()
            {
                // Returns the smallest remaining time under 168 hours among the recorded trials,
                // or 0 when none is under. A result of 0 therefore also comes back when no trials
                // are recorded.
                int nTmpLeftTime    = OPTIONTryCountDown * 24;
                int nMinLeftTime    = OPTIONTryCountDown * 24;
                
                for (int i = 0; i < m_nOptionTryCount; i++)
                {
                    nTmpLeftTime = Cnc.OptionProtect.TryLeftTime(m_OptionTry[i]);
                    if (nTmpLeftTime < OPTIONTryCountDown * 24 && nTmpLeftTime < nMinLeftTime )
                    {
                        nMinLeftTime = nTmpLeftTime;
                    }
                }

                if (nMinLeftTime < OPTIONTryCountDown * 24)
                {
                    return nMinLeftTime;
                }

                return 0;
            }

            /// <summary>
            /// 獲取AllOption 倒數顯示字串
            /// </summary>
            /// <returns></returns>
            public static string getAllCountDownHint()
            {
                // Lists trials with under 168 hours left, while get24HrCountDownHint lists only
                // those under 24.
                return getCountDownHint(OPTIONTryCountDown * 24);
            }

            /// <summary>
            /// 獲取24HR倒數顯示字串
            /// </summary>
            /// <returns></returns>
            public static string get24HrCountDownHint()
            {
                return getCountDownHint(24);
            }

            /// <summary>
            /// 獲取倒數字串
            /// </summary>
            /// <returns></returns>
            private static string getCountDownHint(int nLeftTime)
            {
                // Builds one block of text: a header line before the first qualifying option, then
                // one line per option whose hours left are below nLeftTime. Returns an empty
                // string when no option qualifies.
                string szText       = "";
                int nTmpLeftTime    = 0;
                int nDay            = 0;
                int nCurOptionID    = 0;

                for (int i = 0; i < m_nOptionTryCount; i++)
                {
                    nCurOptionID = m_OptionTry[i];
                    nTmpLeftTime = Cnc.OptionProtect.TryLeftTime(nCurOptionID);

                    if (nTmpLeftTime < nLeftTime)
                    {
                        if (szText == "")
                            szText += ResMap.Lookup("MMI::SysInfo::TryEndHint") + "\n";
                        else
                            szText += "\n";

                        // Each line holds the two-digit option ID, its name resource and the
                        // time-left label, for example "07. <name>. <label>" followed by the time.
                        szText += nCurOptionID.ToString("00")
                               + ". "
                               + ResMap.Lookup("MMI::SysInfo::Option" + nCurOptionID.ToString())
                               + ". "
                               + ResMap.Lookup("MMI::SysInfo::TryLeftTime");
                        // 剩餘時間顯示
                        if (nTmpLeftTime > 24)
                        {
                            // Above 24 hours the time is shown in whole days by integer division,
                            // so 50 hours shows as 2 days; 24 hours or less is shown in hours.
                            nDay = nTmpLeftTime / 24;
                            szText += nDay.ToString()
                                   + ResMap.Lookup("MMI::Password::Day");
                        }
                        else
                        {
                            szText += nTmpLeftTime.ToString()
                                   + ResMap.Lookup("MMI::Password::Hour");
                        }
                    }
                }
                return szText;
            }
        }
        #endregion
    }
}
