/*
 * Shows the system settings page, an OCBrowser loaded from Brw_SystemSet_Main.xml, where the
 * controller date, time and operating mode are edited. While the screen is shown, a 300 ms timer
 * rewrites those inputs from the clock and the CNC state. On_Show starts the timer, polling and
 * refresh, and On_Hide stops all three. When an editor closes, the focused component's value is
 * written to the system date, the system time or the unit mode, with a message and refocus on bad
 * input. Edit requests without EditSystemSet authority trigger a re-read of the input line and are
 * marked handled.
 */
using System;
using System.Windows.Forms;
using Calleno.Plugins;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

using Calleno.MMICommon;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    internal class Scr_SystemSet : ScreenBase
    {

        /// <summary>
        /// Created in On_Init; every handler and override here dereferences it, so On_Init must run
        /// before any of them.
        /// </summary>
        private OCBrowser m_ocbParamSet;
        private Timer m_tmr300ms = new Timer();

        public Scr_SystemSet()
        {
            CreateScreen();
            InitFenuActionDic();
        }

        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            // Reverses On_Show: stops polling, then the timer, then browser refresh.
            UnRegisterPollingDevice();

            m_tmr300ms.Enabled = false;
            m_ocbParamSet.RefreshEnabled = false;
        }

        protected internal override void SetChildFocus()
        {
            m_ocbParamSet.Focus();
        }

        /// <summary>
        /// Polling registration and removal act only in remote TCP mode; locally both methods
        /// return at once.
        /// </summary>
        protected override void RegisterPollingDevice()
        {
            if (!OcApiTCP.IsTCPMode())
                return;

            m_ocbParamSet.RegisterPageUpdateInfo();
        }

        protected override void UnRegisterPollingDevice()
        {
            if (!OcApiTCP.IsTCPMode())
                return;
            Calleno.OpenCNC.Cnc.UnRegisterDeviceBuffer(m_ocbParamSet.Handle);
        }

        /// <summary>
        /// The browser is added to the screen before it is sized and its handlers are attached. The
        /// handlers are attached before LoadPage, and refresh stays off until On_Show.
        /// </summary>
        protected override void On_Init()
        {
            m_ocbParamSet = new OCBrowser();
            m_tmr300ms = new System.Windows.Forms.Timer();
            AddBrowserControlIntoScreen(m_ocbParamSet);

            this.m_ocbParamSet.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbParamSet.Size = new System.Drawing.Size(Width, Height);
            m_ocbParamSet.Text = "OCB_ParamSet";
            this.m_ocbParamSet.OnRequestEdit += new OCBrowser.RequestEditEventHandler(OCB_ParamSet_OnRequestEdit);
            this.m_ocbParamSet.OnEditorClose += new OCBrowser.EditorCloseEventHandler(OCB_ParamSet_OnEditorClose);
            this.m_ocbParamSet.OnErrorMessage += new OCBrowser.ErrorMessageEventHandler(OCB_ParamSet_OnErrorMessage);
            this.m_ocbParamSet.OnHintChanged += new OCBrowser.HintChangedEventHandler(OCB_ParamSet_OnHintChanged);

            m_ocbParamSet.RefreshEnabled = false;
            m_ocbParamSet.BringToFront();

            // The timer is created stopped; only On_Show enables it.
            m_tmr300ms.Interval = 300;
            m_tmr300ms.Enabled = false;
            m_tmr300ms.Tick += new EventHandler(tmr_300ms_Tick);

            m_ocbParamSet.LoadPage(Paths.Res.RePath("Screen\\SystemSet\\Brw_SystemSet_Main.xml"), true);

            m_ocbParamSet.Visible = true;
        }

        protected override void On_Show()
        {
            PutMainTitle("STR::MMI::Parameter::Title");
            // Pushes MMIConfig.ScrParam_ProgFontSize into its input on every show, so a value
            // changed elsewhere appears here.
            m_ocbParamSet.ComponentProperty["Inp_ProgFontSize.Value"] = System.Convert.ToString(MMIConfig.ScrParam_ProgFontSize);
            RegisterPollingDevice();
            m_ocbParamSet.RefreshEnabled = true;

            m_tmr300ms.Enabled = true;
        }

        private void CreateScreen()
        {
            ScreenName = "SystemSet";
            m_szHelpFile = ScreenName;
        }

        private void InitFenuActionDic()
        {
            AddAction("DoSystemSet", new DoActionHandler(DoSystemSet));
        }

        private void DoSystemSet(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
        }

        /// <summary>
        /// Date parts are written unpadded and time parts as two digits, so hour 7 gives 07 but
        /// month 7 gives 7. Because this runs every 300 ms, a rejected date or time entry is
        /// overwritten by the clock at the next tick. The op mode shown is polled from the CNC
        /// state with UCRG_TYPE.OM.
        /// </summary>
        private void tmr_300ms_Tick(object sender, System.EventArgs e)
        {
            DateTime tDateTime = new DateTime();
            tDateTime = DateTime.Now;
            m_ocbParamSet.ComponentProperty["Inp_DateSetYear.Value"] = Convert.ToString(tDateTime.Year);
            m_ocbParamSet.ComponentProperty["Inp_DateSetMonth.Value"] = Convert.ToString(tDateTime.Month);
            m_ocbParamSet.ComponentProperty["Inp_DateSetDay.Value"] = Convert.ToString(tDateTime.Day);
            m_ocbParamSet.ComponentProperty["Inp_TimeSetHour.Value"] = tDateTime.Hour.ToString("00");
            m_ocbParamSet.ComponentProperty["Inp_TimeSetMinute.Value"] = tDateTime.Minute.ToString("00");
            m_ocbParamSet.ComponentProperty["Inp_TimeSetSecond.Value"] = tDateTime.Second.ToString("00");
            m_ocbParamSet.ComponentProperty["Inp_OpMode.Value"] = Cnc.State.Polling((Int32)UCRG_TYPE.OM).ToString();
        }

        /// <summary>
        /// Without EditSystemSet authority the input line is re-read and the request marked
        /// handled, ending here. With it, the request is still marked handled when the background
        /// browser's input box is empty.
        /// </summary>
        private void OCB_ParamSet_OnRequestEdit(Object sender, OCBrowser.RequestEditEventArgs e)
        {
            if(!MMICommon.Authority.AuthoManager.CheckActionValid("EditSystemSet"))
            {
                RaiseReadInputLine();
                e.bHandled = true;
                return;
            }


            if (Sys.BackgndBrowser.ComponentProperty["Inl_Inputbox.Value"] == "")
            {
                e.bHandled = true;
            }
        }

        /// <summary>
        /// m_szFocusComponent names the edited component. Its trimmed value replaces one part of
        /// the date or time, and the other two parts come from the clock when the editor closed.
        /// For example, Inp_DateSetMonth holding " 7 " calls SetSystemDate with the current year, 7
        /// and the current day.
        /// </summary>
        private void OCB_ParamSet_OnEditorClose(Object sender, OCBrowser.EditorCloseEventArgs e)
        {
            string szValue;
            bool oRetSytDate = false;
            bool oRetSytTime = false;
            System.DateTime tDateTime = new System.DateTime();
            tDateTime = System.DateTime.Now;
            szValue = m_ocbParamSet.ComponentProperty[m_szFocusComponent + ".Value"];
            szValue = szValue.Trim();
            if (m_szFocusComponent.StartsWith("Inp_DateSet"))
            {
                // Text that is not a number or does not fit Int16 makes Convert.ToInt16 throw.
                // That shows the same date error as a false result from SetSystemDate, and both
                // refocus the browser.
                try
                {
                    switch (m_szFocusComponent)
                    {
                        case "Inp_DateSetYear":
                            {
                                oRetSytDate = WinOS.SetSystemDate(Convert.ToInt16(szValue), Convert.ToInt16(tDateTime.Month), Convert.ToInt16(tDateTime.Day));
                                break;
                            }
                        case "Inp_DateSetMonth":
                            {
                                oRetSytDate = WinOS.SetSystemDate(Convert.ToInt16(tDateTime.Year), Convert.ToInt16(szValue), Convert.ToInt16(tDateTime.Day));
                                break;
                            }
                        case "Inp_DateSetDay":
                            {
                                oRetSytDate = WinOS.SetSystemDate(Convert.ToInt16(tDateTime.Year), Convert.ToInt16(tDateTime.Month), Convert.ToInt16(szValue));
                                break;
                            }
                    }
                }
                catch
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::DateInputError"), ResMap.Lookup("MMI::Parameter::Title"));
                    m_ocbParamSet.Focus();
                    return;
                }
                if (!oRetSytDate)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::DateInputError"), ResMap.Lookup("MMI::Parameter::Title"));
                    m_ocbParamSet.Focus();
                    return;
                }

            }
            else if (m_szFocusComponent.StartsWith("Inp_TimeSet"))
            {
                // Time edits follow the same pattern: a conversion exception or a false result
                // from SetSystemTime shows the time error and refocuses the browser.
                try
                {
                    switch (m_szFocusComponent)
                    {
                        case "Inp_TimeSetHour":
                            {
                                oRetSytTime = WinOS.SetSystemTime(Convert.ToInt16(szValue), Convert.ToInt16(tDateTime.Minute), Convert.ToInt16(tDateTime.Second));
                                break;
                            }
                        case "Inp_TimeSetMinute":
                            {
                                oRetSytTime = WinOS.SetSystemTime(Convert.ToInt16(tDateTime.Hour), Convert.ToInt16(szValue), Convert.ToInt16(tDateTime.Second));
                                break;
                            }
                        case "Inp_TimeSetSecond":
                            {
                                oRetSytTime = WinOS.SetSystemTime(Convert.ToInt16(tDateTime.Hour), Convert.ToInt16(tDateTime.Minute), Convert.ToInt16(szValue));
                                break;
                            }
                    }
                }
                catch
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::TimeInputError"), ResMap.Lookup("MMI::Parameter::Title"));
                    m_ocbParamSet.Focus();
                    return;
                }
                if (!oRetSytTime)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::TimeInputError"), ResMap.Lookup("MMI::Parameter::Title"));
                    m_ocbParamSet.Focus();
                    return;
                }
            }


            else if (m_szFocusComponent == "Inp_OpMode")
            {
                // The unit mode changes only while the machine is not busy; the input value is
                // parsed with Num.IntParse and cast to Machine.UnitMode.Mode.
                if (Machine.Status.isNotBusy)
                {
                    Machine.UnitMode.SystemUnitMode = (Machine.UnitMode.Mode)Num.IntParse(m_ocbParamSet.ComponentProperty[$"Inp_OpMode.Value"]);
                }
                else
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::CannotModifyOp"), ResMap.Lookup("MMI::Parameter::Title"));
                }
            }
        }

        /// <summary>
        /// Browser errors are shown through OnErrorMessage, and focus then returns to the browser.
        /// </summary>
        private void OCB_ParamSet_OnErrorMessage(object sender, OCBrowser.ErrorMessageEventArgs e)
        {
            OnErrorMessage(e);
            m_ocbParamSet.Focus();
        }

        /// <summary>
        /// Forwards the browser's current HintLine as this screen's hint.
        /// </summary>
        private void OCB_ParamSet_OnHintChanged(Object sender, OCBrowser.HintChangedEventArgs e)
        {
            RaisePutHint(null, new ScreenBase.HintEventArgs(m_ocbParamSet.HintLine));
        }

        /// <summary>
        /// Marks the error handled and shows e.ErrorMessageID as the message text under the browser
        /// warning title.
        /// </summary>
        private void OnErrorMessage(OCBrowser.ErrorMessageEventArgs e)
        {
            e.bHandled = true;
            ShowMessageBox.Show(e.ErrorMessageID, ResMap.Lookup("OCBrowser::WarningMsgBoxTitle"));
        }

    }
}
