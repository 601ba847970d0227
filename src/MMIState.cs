/*
 * Drives the MMI's background status display and its hotkey screen navigation. Keyboard hotkeys
 * arrive through MMIHotKeyProcess and PLC C bits are polled every 50 ms; both notify
 * OnHotKeyProcess subscribers and then run a semicolon-separated action string through
 * Sys.ActionCenter. The constructor builds the default action table, lets a hotkey config file
 * override entries, and only then subscribes to the shared 50, 300 and 1000 ms timers. The 300 ms
 * tick refreshes work-offset, program-title, channel and alarm labels on Sys.BackgndBrowser. The
 * 1000 ms tick updates the clock and tries the use-time countdown hint once.
 */
using Calleno.MMICommon.GlobalObject;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using System;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using Calleno.MMICommon.ActionSpace;


namespace Calleno.MMICommon
{
    class MMIState
    {
        public delegate void hOnHotKeyProcess();
        /// <summary>
        /// Raised immediately before each hotkey or C-bit screen action is dispatched, so
        /// subscribers run ahead of the screen switch.
        /// </summary>
        public event hOnHotKeyProcess OnHotKeyProcess;

        /// <summary>
        /// Last polled value of S bit 34, kept between 300 ms ticks so that only its change from 0
        /// to nonzero triggers the work record and the part-count message.
        /// </summary>
        private byte m_s_NowS34;
        /// <summary>
        /// One hotkey slot. szAction holds one or more action names separated by semicolons, which
        /// ProcessOld executes. isCustomAct marks a value taken from the config file, which stops
        /// the PROG and OFFSET slots from being recomputed on each press.
        /// </summary>
        private struct HKAction
        {
            public string szAction;
            public bool isCustomAct;
        }

        /// <summary>
        /// Alternates on each 300 ms tick while an alarm or warning is active, which makes the
        /// alarm label flash; it is not reset when the alarms clear.
        /// </summary>
        private bool m_blnAlarmFlashFlag;
        /// <summary>
        /// Counts how many times UseTimeProcess has shown its hint; while it is below 4 the hint is
        /// shown whatever time remains.
        /// </summary>
        private int m_nCountDownTimes;
        /// <summary>
        /// Last K28 value drawn on the channel labels. It starts at 0, so the labels are first
        /// repainted only when K28 becomes nonzero.
        /// </summary>
        private int m_nKeepK28;
        /// <summary>
        /// Indexed by the Machine.HKAction value cast to int, so it needs HK_COUNT slots covering
        /// every enum value used here.
        /// </summary>
        private HKAction[] m_hkArray;
        /// <summary>
        /// Previous 50 ms sample of C bits 90 to 96, with index 0 holding bit 90, used for
        /// rising-edge detection.
        /// </summary>
        private byte[] m_LastCBits = new byte[7];
        /// <summary>
        /// One flag per C bit. It is true when a rising edge arrived while the screen manager
        /// refused actions, and the request stays pending until a later tick can run it.
        /// </summary>
        private bool[] m_ScreenChangeState = new bool[7];
        private int HK_COUNT = 8;
        /// <summary>
        /// Ensures the use-time hint is attempted only on the first 1000 ms tick.
        /// </summary>
        private bool m_bShowUseTimeHint = false;

        /// <summary>
        /// Order matters here. Defaults are filled before SetHKAction so that config entries
        /// overwrite them, and the timer handlers are attached last so no tick runs before the
        /// action table exists.
        /// </summary>
        public MMIState()
        {
            for (int i = 0; i < 7; i++)
            {
                m_LastCBits[i] = 0;
            }
            InitHKAction();
            if (HKConfigFile.isExist())
            {
                HKConfigFile.InitConfigNode();
                SetHKAction();
            }
            Machine.OptionTry.updateTryIDList();

            Sys.Timer.Tick_50ms += new EventHandler(backgndtmr_50ms_Tick);
            Sys.Timer.Tick_300ms += new EventHandler(backgndtmr_300ms_Tick);
            Sys.Timer.Tick_1000ms += new EventHandler(backgndtmr_1000ms_Tick);
        }

        /// <summary>
        /// Handles key-down events. It reads AcceptAction once, then maps each F17 combination to
        /// one hotkey slot. When the screen manager is not accepting actions, every screen hotkey
        /// is dropped rather than queued, unlike the C-bit path.
        /// </summary>
        public void MMIHotKeyProcess(object sender, KeyEventArgs e)
        {
            bool bAcceptAct = Sys.ScreenManager.AcceptAction;

            Machine.KeyBoard.FastKey C2 = Machine.KeyBoard.FastKey.GetFastKey();
            // This reset combination is checked before the MMI-hotkey and enabled filters, so it
            // resets the CNC even when fast keys are disabled.
            if (e.KeyCode == (Keys.F17 | Keys.NumPad9))
            {
                Cnc.ResetCNC();
            }
            // Keys the fast-key table does not treat as MMI hotkeys, and any key while fast keys
            // are disabled, stop here without an action.
            if (!(C2.isMMIHotKeys(e.KeyCode)))
                return;
            if (!C2.isEnabled)
                return;

            switch (e.KeyCode)
            {
                case Keys.F17 | Keys.Multiply:       //機械畫面
                    if (bAcceptAct)
                    {
                        OnHotKeyProcess();
                        ProcessHKAction(Machine.HKAction.POS);
                    }
                    break;
                case Keys.F17 | Keys.Add:       //程式畫面
                    if (bAcceptAct)
                    {
                        // On the 3A keyboard the default program action depends on the active
                        // screen, so it is recomputed on each press; a config override is left as
                        // it is.
                        if (Machine.is3AKeyborad && !m_hkArray[(int)Machine.HKAction.PROG].isCustomAct)
                            m_hkArray[(int)Machine.HKAction.PROG].szAction = GetProgramAct();

                        OnHotKeyProcess();
                        ProcessHKAction(Machine.HKAction.PROG);
                    }
                    break;
                case Keys.F17 | Keys.Separator:    //教導畫面
                    if (bAcceptAct)
                    {
                        bool isOptCustomHK = m_hkArray[(int)Machine.HKAction.TEACH].isCustomAct;
                        // With axes groups enabled, the default teach action is refused with a
                        // warning and no event is raised; a custom teach action still runs.
                        if (!isOptCustomHK && Machine.isEnableAxesGroup)
                        {
                            ShowMessageBox.Show(ResMap.Lookup("MMI::FastKeyWarning::MultiProgramTeach"));
                            break;
                        }

                        OnHotKeyProcess();
                        ProcessHKAction(Machine.HKAction.TEACH);
                    }
                    break;
                case Keys.F17 | Keys.Subtract:      //狀態
                    if (bAcceptAct)
                    {
                        OnHotKeyProcess();
                        ProcessHKAction(Machine.HKAction.MON);
                    }
                    break;
                case Keys.F17 | Keys.Divide:       //錯誤畫面
                    if (bAcceptAct)
                    {
                        OnHotKeyProcess();
                        ProcessHKAction(Machine.HKAction.ALARM);
                    }
                    break;
                case Keys.F17 | Keys.F2:       // 診斷
                    if (bAcceptAct)
                    {
                        OnHotKeyProcess();
                        ProcessHKAction(Machine.HKAction.DIAG);
                    }
                    break;
                case Keys.F17 | Keys.F3:       // 參數
                    if (bAcceptAct)
                    {
                        OnHotKeyProcess();
                        ProcessHKAction(Machine.HKAction.PARAM);
                    }
                    break;
                case Keys.F17 | Keys.B:   // 刀具轉換
                    if (bAcceptAct)
                    {
                        // Unless a custom action is configured, the offset action is chosen again on
                        // every press because it depends on the active screen and the machine type.
                        if (!this.m_hkArray[(int)Machine.HKAction.OFFSET].isCustomAct)
                            this.m_hkArray[(int)Machine.HKAction.OFFSET].szAction = this.GetOffsetAction();
                        OnHotKeyProcess();
                        ProcessHKAction(Machine.HKAction.OFFSET);
                    }
                    break;
            }
        }

        /// <summary>
        /// Folds the hardware-mismatch codes back onto the base status codes by subtracting the
        /// start index. A status equal to the start index plus k is reported as k, so callers
        /// compare against a single set of codes.
        /// </summary>
        public int GetUseTimeStatus()
        {
            int status = Cnc.UseTime.Status;

            if (status >= (int)UseTimeStatusCode.HarewareNotMatchStartIndex)
            {
                status = status - (int)UseTimeStatusCode.HarewareNotMatchStartIndex;

            }

            return status;
        }

        /// <summary>
        /// True when the folded use-time status is CorrectWithTrialRemain or ExpiredOption, or when
        /// any option trial is counting down.
        /// </summary>
        public bool NeedShowCountDownHint()
        {
            if (GetUseTimeStatus() == (int)UseTimeStatusCode.CorrectWithTrialRemain ||
                GetUseTimeStatus() == (int)UseTimeStatusCode.ExpiredOption ||
                Machine.OptionTry.isInCountDown())
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Builds the licence countdown text from Cnc.UseTime.TimeRemain. Above 24 it shows whole
        /// days, so 50 gives 50 / 24 = 2 days; otherwise it shows the raw hours. The second line
        /// shows the kernel version, or a mismatch or invalid-upgrade note, plus the check number.
        /// The third line shows the CNC serial.
        /// </summary>
        public string UseTimeCountDownString()
        {
            int wCvrtIntHour;
            int wCvrtIntDay;
            int status = Cnc.UseTime.TimeRemain;
            String sMMIKernelVer;
            String sOut;

            sOut = "";


            // Uses the raw status here, not GetUseTimeStatus, because the mismatch range must be
            // recognized before it is folded.
            if (Cnc.UseTime.Status >= (int)UseTimeStatusCode.HarewareNotMatchStartIndex)
            {
                sMMIKernelVer = ResMap.Lookup("MMI::Password::HarewareNotMatch");
            }
            else if (Cnc.UseTime.Status == (int)UseTimeStatusCode.ExpiredOption)
            {
                sMMIKernelVer = ResMap.Lookup("MMI::Password::InvalidUpgrade");
            }
            else
            {
                sMMIKernelVer = "V" + Ver.Kernel();
            }

            // A value of exactly 24 still takes the hour branch, so the day form starts at 25.
            if (Convert.ToInt32(status) > 24)
            {
                wCvrtIntDay = Convert.ToInt32(status) / 24;
                sOut = sOut + ResMap.Lookup("MMI::Password::Daywarning") + wCvrtIntDay +
                     ResMap.Lookup("MMI::Password::Day") +
                  "\n" + sMMIKernelVer +
                  ResMap.Lookup("MMI::Password::CheckNo") + MMIApi.UseTimeSeedMaskMaker() +
                  "\n" + ResMap.Lookup("MMI::Password::CncSerial") + " " + Cnc.OptionProtect.SerialNo;
            }
            else
            {
                wCvrtIntHour = Convert.ToInt32(status);
                sOut = sOut + ResMap.Lookup("MMI::Password::24hrwarning") + wCvrtIntHour +
                    ResMap.Lookup("MMI::Password::Hour") +
                 "\n" + sMMIKernelVer +
                 ResMap.Lookup("MMI::Password::CheckNo") + MMIApi.UseTimeSeedMaskMaker() +
                 "\n" + ResMap.Lookup("MMI::Password::CncSerial") + " " + Cnc.OptionProtect.SerialNo;
            }

            return sOut;
        }

        /// <summary>
        /// Shows the countdown message box. The use-time text is included only for the two use-time
        /// states, followed by the option-trial hints. The first four calls always show the
        /// all-trials hint. After that, a box appears only when the use time or the shortest trial
        /// has between 1 and 23 left, and it uses the 24-hour hint.
        /// </summary>
        public void UseTimeProcess()
        {
            string output = "";


            if (NeedShowCountDownHint() == false)
            {
                return;
            }
            int timeRemain = Cnc.UseTime.TimeRemain;
            // Shortest remaining time among option trials, checked against the same 0 to 24 window
            // as timeRemain.
            int tryRemain = Machine.OptionTry.getMinLeftTime();

            if (GetUseTimeStatus() == (int)UseTimeStatusCode.CorrectWithTrialRemain ||
                GetUseTimeStatus() == (int)UseTimeStatusCode.ExpiredOption)
            {
                output += UseTimeCountDownString() + '\n';
            }

            if (m_nCountDownTimes < 4)
            {
                m_nCountDownTimes += 1;
                output += Machine.OptionTry.getAllCountDownHint();
                ShowMessageBox.Show(output, ResMap.Lookup("MMI::Password::Title"));
                return;
            }
            else if (timeRemain > 0 && timeRemain < 24 ||
                     tryRemain > 0 && tryRemain < 24)
            {
                m_nCountDownTimes += 1;
                output += Machine.OptionTry.get24HrCountDownHint();
                ShowMessageBox.Show(output, ResMap.Lookup("MMI::Password::Title"));
                return;
            }

        }

        /// <summary>
        /// Each second writes the date as year/month/day without zero padding, and the time as
        /// zero-padded hh:mm:ss, to the background labels.
        /// </summary>
        private void backgndtmr_1000ms_Tick(object sender, EventArgs e)
        {
            DateTime localTime = System.DateTime.Now;
            Sys.BackgndBrowser.ComponentProperty["Lab_Date.Caption"] = localTime.Year + "/" + localTime.Month + "/" + localTime.Day;
            Sys.BackgndBrowser.ComponentProperty["Lab_Time.Caption"] = localTime.Hour.ToString("00") + ":" + localTime.Minute.ToString("00") + ":" + localTime.Second.ToString("00");

            // The use-time hint runs on the first tick only, so it is attempted once per MMIState
            // instance.
            if (!m_bShowUseTimeHint)
            {
                m_bShowUseTimeHint = true;
                this.UseTimeProcess();
            }
        }

        /// <summary>
        /// Passes the current AcceptAction flag so that C-bit requests arriving while the screen is
        /// busy can be deferred.
        /// </summary>
        private void backgndtmr_50ms_Tick(object sender, EventArgs e)
        {
            this.backgndtmr_CBitHotKeyDetect(Sys.ScreenManager.AcceptAction);
        }

        /// <summary>
        /// Turns each change of C bits 90 to 96 from 0 to nonzero into a screen action. If actions
        /// are not accepted, the edge is recorded in m_ScreenChangeState and replayed on the first
        /// later tick where they are. For example, bit 92 rising while busy sets index 2; the next
        /// accepting tick runs ShowMenuRun and clears the flag.
        /// </summary>
        private void backgndtmr_CBitHotKeyDetect(bool isAcceptAction)
        {
            try
            {
                byte[] NowCBits = { Cnc.PLC.CBit.Polling(90),
                    Cnc.PLC.CBit.Polling(91),Cnc.PLC.CBit.Polling(92),
                    Cnc.PLC.CBit.Polling(93),Cnc.PLC.CBit.Polling(94),
                    Cnc.PLC.CBit.Polling(95),Cnc.PLC.CBit.Polling(96)};
                bool isScreenCoverChange = false;

                for (int iCBit = 0; iCBit < NowCBits.Length; iCBit++)
                {
                    // Only a change from zero counts. A bit held nonzero does not retrigger, and
                    // it must return to zero before it can fire again.
                    isScreenCoverChange = m_LastCBits[iCBit] == 0 && NowCBits[iCBit] > 0;

                    if (isScreenCoverChange || m_ScreenChangeState[iCBit] == true)
                    {
                        if (!isAcceptAction)
                        {
                            m_ScreenChangeState[iCBit] = true;
                            continue;
                        }
                        m_ScreenChangeState[iCBit] = false;
                        switch (iCBit)
                        {
                            case 0:
                                OnHotKeyProcess();
                                Sys.ActionCenter.Process(ActionType.ScreenMrg, "ShowMenuProgram");
                                break;
                            case 1:
                                OnHotKeyProcess();
                                // Runs the MainF3 custom XML actions, then switches the
                                // function-key bar to MainF3.
                                Sys.ActionCenter.ProcessOld(this, new ActionEventArgs("CUSTOMXML_MainF3.Xml"));
                                
                                Sys.ActionCenter.ChangeFenu("MainF3");
                                break;
                            case 2:
                                OnHotKeyProcess();
                                Sys.ActionCenter.Process(ActionType.ScreenMrg, "ShowMenuRun");
                                break;
                            case 3:
                                OnHotKeyProcess();
                                Sys.ActionCenter.Process(ActionType.ScreenMrg, "ShowMenuMachine");
                                Sys.ActionCenter.ChangeFenu("Machine");
                                break;
                            case 4:
                                OnHotKeyProcess();
                                // Mill machines run DoToolWearMill; every other machine type opens
                                // the tool-set menu.
                                if (Machine.isMill)
                                {
                                    Sys.ActionCenter.Process(ActionType.ScreenMrg, "DoToolWearMill");
                                }
                                else
                                {
                                    Sys.ActionCenter.Process(ActionType.ScreenMrg, "ShowMenuToolSet");
                                }
                                break;
                            case 5:
                                break;
                            case 6:
                                OnHotKeyProcess();
                                Sys.ActionCenter.Process(ActionType.ScreenMrg, "ShowMenuProgram");
                                Sys.ActionCenter.Process(ActionType.ScreenMrg, "ShowProgramFileMang");
                                CustomApi.ChangeFenuDependOnType("ProgramFileMang", 0);
                                break;
                        }
                    }
                }//for
                // Saved after the loop so every index compares against the previous tick. If
                // polling throws, the old samples are kept and the same edge is checked again on
                // the next tick.
                m_LastCBits = NowCBits;

            }
            catch (Exception ee)
            {
                ShowMessageBox.Show("Error: MMIState => backgndtmr_50ms_Tick " + ee.Message);
            }
        }

        /// <summary>
        /// Every 300 ms, refreshes the per-group work-offset and program-title labels, the channel
        /// colours, the alarm flash and the part-count edge.
        /// </summary>
        private void backgndtmr_300ms_Tick(object sender, EventArgs e)
        {
            int num;
            byte historyS;
            bool isDNCRunning = Cnc.State.CurrentExeProgram(1) == "FILEDNC";

            // Walks axis groups from the current group count down to 1. The label names carry the
            // group number, e.g. Lab_WorkPiece2 for group 2.
            for (int i = (int)Machine.AxesGroup.CurrGpNum; i >= 1; i--)
            {

                try
                {
                    num = Convert.ToInt32(Cnc.SystemVar[i, 1827]);
                }
                catch
                {
                    // An unreadable value falls back to 1, which displays as G54.
                    num = 1;
                }

                string sbLabelName = "Lab_WorkPiece" + i.ToString() + ".Caption";

                // Traced mapping: 1 to 6 plus 53 give G54 to G59, 7 to 15 minus 6 give G59.1 to
                // G59.9, and 16 or more shows as G54P followed by the number, so 20 gives G54P20;
                // 0 would give G53.
                if (num <= 6)
                {
                    num += 53;
                    Sys.BackgndBrowser.ComponentProperty[sbLabelName] = "G" + num.ToString();
                }
                else if (num > 6 && num < 16)
                {
                    num -= 6;
                    Sys.BackgndBrowser.ComponentProperty[sbLabelName] = "G59." + num.ToString();
                }
                else
                {
                    Sys.BackgndBrowser.ComponentProperty[sbLabelName] = "G54P" + num.ToString();
                }
                try
                {
                    string curProg = "";
                    // In DNC mode the same title goes to both shared labels, and the continue
                    // skips UpdateK28LabelColor for this group.
                    if (isDNCRunning)
                    {
                        curProg = "DNC : " + Path.GetFileName(DNCVar.DNC_FileName) + " N" + Cnc.State.Polling(11).ToString() +
                                              " L" + Cnc.State.Polling(10).ToString();

                        Sys.BackgndBrowser.ComponentProperty["Lab_ProgTitle.Caption"] = curProg;
                        Sys.BackgndBrowser.ComponentProperty["Lab_ProgTitle1.Caption"] = curProg;
                        continue;
                    }
                    else if (Machine.isEnableAxesGroup)
                    {
                        // Each group reads its own N and L values from polling addresses 29 + 2i
                        // and 30 + 2i, so group 1 uses 31 and 32. It writes only its own numbered
                        // title label.
                        curProg = CurProgName(i) + ", N" + Cnc.State.Polling((ushort)(29 + 2 * i)).ToString() +
                                   " L" + Cnc.State.Polling((ushort)(30 + 2 * i)).ToString();
                        Sys.BackgndBrowser.ComponentProperty["Lab_ProgTitle" + i.ToString() + ".Caption"] = curProg;
                    }
                    else
                    {
                        curProg = CurProgName(i) + " N" + Cnc.State.Polling(11).ToString() +
                                            " L" + Cnc.State.Polling(10).ToString();

                        Sys.BackgndBrowser.ComponentProperty["Lab_ProgTitle.Caption"] = curProg;
                        Sys.BackgndBrowser.ComponentProperty["Lab_ProgTitle1.Caption"] = curProg;
                    }
                }
                catch
                {
                    // Only the shared title label is cleared on failure; the numbered group labels
                    // keep their previous text.
                    Sys.BackgndBrowser.ComponentProperty["Lab_ProgTitle.Caption"] = "";
                }

                // Called once per group, but UpdateK28LabelColor returns early when K28 is
                // unchanged, so the repaint happens at most once per change.
                this.UpdateK28LabelColor();

            }//for End

            // If polling 56 or 57 is nonzero, the label flashes red and white. Otherwise, if 58 or
            // 59 is nonzero, it flashes yellow and white. When all four are zero it stays white,
            // so the red branch takes priority.
            int alarmLevel = Cnc.State.Polling(56);
            if (alarmLevel != 0 || Cnc.State.Polling(57) != 0)
            {
                if (m_blnAlarmFlashFlag)
                {
                    Sys.BackgndBrowser.ComponentProperty["Lab_Alarm.BackColor"] = "255,0,0";
                }
                else
                {
                    Sys.BackgndBrowser.ComponentProperty["Lab_Alarm.BackColor"] = "255,255,255";
                }

                m_blnAlarmFlashFlag = !m_blnAlarmFlashFlag;
            }
            else if (Cnc.State.Polling(58) != 0 || Cnc.State.Polling(59) != 0)
            {
                if (m_blnAlarmFlashFlag)
                {
                    Sys.BackgndBrowser.ComponentProperty["Lab_Alarm.BackColor"] = "255,255,0";
                }
                else
                {
                    Sys.BackgndBrowser.ComponentProperty["Lab_Alarm.BackColor"] = "255,255,255";
                }

                m_blnAlarmFlashFlag = !m_blnAlarmFlashFlag;
            }
            else
            {
                Sys.BackgndBrowser.ComponentProperty["Lab_Alarm.BackColor"] = "255,255,255";
            }

            // The work record and the part-count message fire once when S34 goes from 0 to
            // nonzero. Because the field starts at 0, a bit already set at startup fires on the
            // first tick.
            historyS = m_s_NowS34;
            m_s_NowS34 = Cnc.PLC.SBit.Polling(34);
            if (historyS == 0 && m_s_NowS34 != 0)
            {
                Sys.ActionCenter.Process(ActionType.ScreenMrg, "DoAddWorkRecord");
                ShowMessageBox.Show(ResMap.Lookup("MMI::Run::PartCountReach"), ResMap.Lookup("MMI::Run::Title"));
            }
        }

        /// <summary>
        /// Fills all HK_COUNT slots with the built-in action strings; each string lists ProcessOld
        /// actions separated by semicolons, which run in order.
        /// </summary>
        private void InitHKAction()
        {
            // Allocating a new array drops any earlier custom entries, so SetHKAction must run
            // after this.
            m_hkArray = new HKAction[HK_COUNT];
            for (int i = 0; i < HK_COUNT; i++)
                m_hkArray[i].isCustomAct = false;

            m_hkArray[(int)Machine.HKAction.POS].szAction = "ShowMenuMachine;FenuLinkTo_Machine";
            m_hkArray[(int)Machine.HKAction.PROG].szAction = "ExitProgramTeach;ShowMenuProgram";
            m_hkArray[(int)Machine.HKAction.TEACH].szAction = "ShowMenuProgram;FenuLinkTo_ProgramTeach;ShowMenuTeach";
            m_hkArray[(int)Machine.HKAction.MON].szAction = "ShowMenuRun";
            m_hkArray[(int)Machine.HKAction.ALARM].szAction = "ShowMenuAlarm;FenuLinkTo_Alarm";
            m_hkArray[(int)Machine.HKAction.DIAG].szAction = "ShowMenuDiagnostic;FenuLinkTo_Diagnostic";
            m_hkArray[(int)Machine.HKAction.PARAM].szAction = "ShowMenuParameter;FenuLinkTo_Parameter";
            m_hkArray[(int)Machine.HKAction.OFFSET].szAction = "ShowMenuToolSetWithoutShift";
        }

        /// <summary>
        /// Repaints the four channel labels only when K28 changes. All four go grey, then bits 1 to
        /// 4 of K28 turn Lab_CNC1 to Lab_CNC4 yellow. For K28 = 6, binary 110, bits 1 and 2 are
        /// set, so CNC1 and CNC2 turn yellow; bit 0 is never shown.
        /// </summary>
        private void UpdateK28LabelColor()
        {
            ushort Data;

            int K28 = Cnc.State.Polling(28);
            if (K28 == this.m_nKeepK28)
                return;
            this.m_nKeepK28 = K28;


            for (int i = 1; i <= 4; i++)
                Sys.BackgndBrowser.ComponentProperty["Lab_CNC" + i.ToString() + ".BackColor"] = "192,192,192";

            Data = 1;
            Data <<= (1);
            if ((Data & K28) == Data)
            {
                Sys.BackgndBrowser.ComponentProperty["Lab_CNC1.BackColor"] = "255,255,0";
            }
            Data = 1;
            Data <<= (2);
            if ((Data & K28) == Data)
            {
                Sys.BackgndBrowser.ComponentProperty["Lab_CNC2.BackColor"] = "255,255,0";
            }
            Data = 1;
            Data <<= (3);
            if ((Data & K28) == Data)
            {
                Sys.BackgndBrowser.ComponentProperty["Lab_CNC3.BackColor"] = "255,255,0";
            }
            Data = 1;
            Data <<= (4);
            if ((Data & K28) == Data)
            {
                Sys.BackgndBrowser.ComponentProperty["Lab_CNC4.BackColor"] = "255,255,0";
            }
        }

        /// <summary>
        /// Returns the group's executing program in upper case. It adds the NC subdirectory name as
        /// a prefix only when one is set and the file exists there. With subdirectory A and program
        /// O100, it returns A\O100 if NC\A\O100 exists, otherwise O100.
        /// </summary>
        private string CurProgName(int nAxesGp)
        {
            string curExeProg;
            string szReport;

            curExeProg = Cnc.State.CurrentExeProgram(nAxesGp).ToUpper();

            if (Cnc.NcSubDirProgName == CustomApi.CallenoVacant || Cnc.NcSubDirProgName == "")
                szReport = "";
            else
                szReport = Cnc.NcSubDirProgName;

            if (szReport.Length == 0)
                return curExeProg;

            if (File.Exists(Paths.CncDir.NC + "\\" + szReport + "\\" + curExeProg))
                return szReport + "\\" + curExeProg;


            return curExeProg;
        }

        /// <summary>
        /// Replaces default slots with the non-empty entries from the config file and flags them as
        /// custom; null or empty entries keep the default. The returned array must hold at least
        /// HK_COUNT entries.
        /// </summary>
        private void SetHKAction()
        {
            string[] cusAct = HKConfigFile.CusHKAction();
            for (int i = 0; i < HK_COUNT; i++)
            {
                if (cusAct[i] != null && cusAct[i].Length > 0)
                {
                    m_hkArray[i].isCustomAct = true;
                    m_hkArray[i].szAction = cusAct[i];
                }
            }
        }

        /// <summary>
        /// Inside Scr_TxtEditor, the program hotkey opens ShowProgramFileMang and switches the
        /// function-key bar as a side effect; on any other screen it runs ShowMenuProgram.
        /// </summary>
        private string GetProgramAct()
        {
            string act;

            if (Sys.ScreenManager.ActiveScreen.GetType().Name == "Scr_TxtEditor")
            {
                act = "ShowProgramFileMang";
                CustomApi.ChangeFenuDependOnType("ProgramFileMang", 0);
            }
            else
                act = "ShowMenuProgram";

            return act;
        }

        /// <summary>
        /// Picks the offset hotkey action from the active screen and the machine type.
        /// Scr_WorkPiece gives ShowMenuToolSetWithoutShift. On a lathe, Scr_ToolLathe gives
        /// SwitchToolWearOrLength and other screens give ShowToolOffsetLastTimeUsedFK. Other
        /// machines get the workpiece coordinate menu. The Offset function-key bar change runs
        /// first on every call.
        /// </summary>
        private string GetOffsetAction()
        {
            CustomApi.ChangeFenuDependOnType("Offset", 1);
            string output = "";

            if (Sys.ScreenManager.ActiveScreen.GetType().Name == "Scr_WorkPiece")
            {
                output = "ShowMenuToolSetWithoutShift";
            }
            else if (Machine.isLathe)
            {
                if (Sys.ScreenManager.ActiveScreen.GetType().Name == "Scr_ToolLathe")
                {
                    output = "SwitchToolWearOrLength";
                }
                else
                {
                    output = "ShowToolOffsetLastTimeUsedFK";
                }
            }
            else
            {
                output = "ShowMenuWorkPieceCord;FenuLinkTo_MenuWorkPieceCord";
            }

            return output;
        }

        /// <summary>
        /// Passes the slot's whole action string to ActionCenter.ProcessOld; callers raise
        /// OnHotKeyProcess before calling this.
        /// </summary>
        private void ProcessHKAction(Machine.HKAction key)
        {
            string sAct = this.m_hkArray[(int)key].szAction;
            Sys.ActionCenter.ProcessOld(this, new ActionEventArgs(sAct));
        }


    } //class MMIState
}// namespace Calleno.MMICommon
