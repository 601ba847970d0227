/*
 * Runs spindle acceleration/deceleration, spindle positioning, spindle tapping and ball bar
 * adjustments on one screen built around a single browser control. A fenu action picks a display
 * and API pair into m_CurAdjustDisplay and m_CurAdjustAPI and moves the screen to SettingParam.
 * Executing starts the API with the display's parameter list, and a 50 ms timer then polls it for
 * records. When the CNC stops being busy during Executing, the state becomes ShowResult and a 1 s
 * timer disconnects the API, finishes the dump and returns to SettingParam. Hiding the screen
 * aborts or disconnects a running procedure and clears the current pair.
 */
using System;
using System.Collections.Generic;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

using System.Drawing;
using Calleno.MMICommon;
using SerialParamConverter;
using System.Windows.Forms;

namespace Calleno.MMICommon
{
    internal class Scr_AdjustApplication : ScreenBase
    {
        #region --- Enum ---
        /// <summary>
        /// Screen workflow phase. None means no adjustment is selected and browser events are
        /// ignored; SettingParam means a display is chosen and editable; Executing means the API
        /// was started; ShowResult means the CNC finished and the screen is waiting out the 1 s
        /// delay before collecting the result.
        /// </summary>
        private enum AdjustState
        {
            None,
            SettingParam,
            Executing,
            ShowResult,
        }
        #endregion

        #region --- member variable ---
        private OCBrowser m_ocbAdjust;

        /// <summary>
        /// The active pair, assigned together by the DoShow* handlers and both null while the state
        /// is None. Handlers reached only from SettingParam or later rely on them being set.
        /// </summary>
        private AdjustDisplayBase m_CurAdjustDisplay;
        private AdjustAPI m_CurAdjustAPI;

        /// <summary>
        /// The three spindle pairs are built only when Machine.isSerialServo is true; otherwise
        /// they stay null, which the DoShow* handlers check before using them.
        /// </summary>
        private SpindleAccDecAdjustDisplay m_SpindleAccDecAdjustDisplay;
        private SpindleAccDecAdjustAPI m_SpindleAccDecAdjustAPI;

        private SpindlePositioningAdjustDisplay m_SpindlePositioningAdjustDisplay;
        private SpindlePositioningAdjustAPI m_SpindlePositioningAdjustAPI;

        private SpindleTappingAdjustDisplay m_SpindleTappingAdjustDisplay;
        private SpindleTappingAdjustAPI m_SpindleTappingAdjustAPI;

        /// <summary>
        /// The ball bar pair is always built, whatever the servo type.
        /// </summary>
        private BallBarAdjustDisplay m_BallBarAdjustDisplay;
        private BallBarAdjustAPI m_BallBarAdjustAPI;

        /// <summary>
        /// m_tmr_DumpData (50 ms) polls the running API for records; m_tmr_WaitToShowResult (1000
        /// ms) is a one-shot delay between the CNC going idle and the result being collected.
        /// </summary>
        private Timer m_tmr_DumpData;
        private Timer m_tmr_WaitToShowResult;

        private AdjustState m_adjustState;
        #endregion

        #region --- constructor ---
        public Scr_AdjustApplication()
        {
            CreateScreen();
            LoadScreen();
            InitFenuActionDic();
        }
        #endregion


        #region --- override function ---
        /// <summary>
        /// The status subscription is removed here to pair with the one added in On_Show, so
        /// re-showing does not attach the handler twice. Both timers are stopped before the API is
        /// aborted or disconnected, so no tick uses m_CurAdjustAPI after it is cleared below.
        /// </summary>
        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            Sys.CncEvent.CncStatusChanged -= new EventHandler(CncEvent_CncStatusChanged);
            if (m_adjustState == AdjustState.Executing || m_adjustState == AdjustState.ShowResult)
            {
                m_tmr_DumpData.Enabled = false;
                m_tmr_WaitToShowResult.Enabled = false;
                // A running procedure is aborted; in ShowResult the CNC program has already ended,
                // so the API is only disconnected.
                if (m_adjustState == AdjustState.Executing)
                    m_CurAdjustAPI.Abort();
                else
                    m_CurAdjustAPI.Disconnect();
                // Fast keys were disabled by DoExecuteAdjustment and must be restored when leaving
                // during a run.
                EnableFastKey(true);
            }
            m_adjustState = AdjustState.None;
            if (m_CurAdjustDisplay != null)
            {
                m_CurAdjustDisplay.ExitAdjust();
                m_CurAdjustDisplay = null;
            }
            m_CurAdjustAPI = null;
        }

        protected internal override void SetChildFocus()
        {
            m_ocbAdjust.Focus();
        }

        /// <summary>
        /// Creates the browser first because every display is constructed on it, then all four
        /// displays report completion through the one m_AdjustDisplay_OnFinishAdjustment handler.
        /// </summary>
        protected override void On_Init()
        {
            m_adjustState = AdjustState.None;

            m_ocbAdjust = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbAdjust);
            m_ocbAdjust.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbAdjust.Size = new Size(Width, Height);
            m_ocbAdjust.Text = "m_OCBAdjust";
            m_ocbAdjust.BringToFront();
            m_ocbAdjust.OnHintChanged += new OCBrowser.HintChangedEventHandler(m_OCBAdjust_OnHintChanged);
            m_ocbAdjust.OnValueChanged += new OCBrowser.BrowserEventHandler(m_OCBAdjust_OnValueChanged);

            // Spindle adjustments exist only on serial servo machines; the ball bar pair below is
            // created in every case.
            if (Machine.isSerialServo)
            {
                // init spindle adjustment
                m_SpindlePositioningAdjustDisplay = new SpindlePositioningAdjustDisplay(m_ocbAdjust);
                m_SpindlePositioningAdjustDisplay.OnFinishAdjustment += new AdjustDisplayBase.FinishAdjustEventHandler(m_AdjustDisplay_OnFinishAdjustment);
                m_SpindleAccDecAdjustDisplay = new SpindleAccDecAdjustDisplay(m_ocbAdjust);
                m_SpindleAccDecAdjustDisplay.OnFinishAdjustment += new AdjustDisplayBase.FinishAdjustEventHandler(m_AdjustDisplay_OnFinishAdjustment);
                m_SpindleTappingAdjustDisplay = new SpindleTappingAdjustDisplay(m_ocbAdjust);
                m_SpindleTappingAdjustDisplay.OnFinishAdjustment += new AdjustDisplayBase.FinishAdjustEventHandler(m_AdjustDisplay_OnFinishAdjustment);
                
                m_SpindleAccDecAdjustAPI = new SpindleAccDecAdjustAPI();
                m_SpindlePositioningAdjustAPI = new SpindlePositioningAdjustAPI();
                m_SpindleTappingAdjustAPI = new SpindleTappingAdjustAPI();
            }
            m_BallBarAdjustDisplay = new BallBarAdjustDisplay(m_ocbAdjust);
            m_BallBarAdjustDisplay.OnFinishAdjustment += new AdjustDisplayBase.FinishAdjustEventHandler(m_AdjustDisplay_OnFinishAdjustment);
            m_BallBarAdjustAPI = new BallBarAdjustAPI();

            m_CurAdjustDisplay = null;
            m_CurAdjustAPI = null;

            // Only the ball bar display reloads its descriptions on a language change.
            Machine.Param.DoLanguageChange += new Machine.Param.LanguageChange(Param_DoLanguageChange);

            // Both timers start disabled; DoExecuteAdjustment starts the dump timer and
            // CncEvent_CncStatusChanged starts the wait timer.
            m_tmr_DumpData = new Timer();
            m_tmr_DumpData.Interval = 50;
            m_tmr_DumpData.Enabled = false;
            m_tmr_DumpData.Tick += new EventHandler(m_tmr_DumpData_Tick);
            m_tmr_WaitToShowResult = new Timer();
            m_tmr_WaitToShowResult.Interval = 1000;
            m_tmr_WaitToShowResult.Enabled = false;
            m_tmr_WaitToShowResult.Tick += new EventHandler(m_tmr_WaitToShowResult_Tick);
        }

        protected override void On_Show()
        {
            Sys.CncEvent.CncStatusChanged += new EventHandler(CncEvent_CncStatusChanged);
        }

        /// <summary>
        /// The browser is null until On_Init creates it, so a resize before then only reaches the
        /// base class.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            Rectangle preferRect = base.GetClientRect();

            // set preference size and location of controls
            if (m_ocbAdjust != null)
            {
                m_ocbAdjust.Location = new Point(preferRect.X, preferRect.Y);
                m_ocbAdjust.Size = new Size(preferRect.Width, preferRect.Height);
            }

            base.OnResize(e);
        }
        #endregion

        #region --- private function ---
        private void EnableFastKey(bool bEnabled)
        {
            Machine.KeyBoard.FastKey fastKey = Machine.KeyBoard.FastKey.GetFastKey();
            if (bEnabled)
                fastKey.Enable();
            else
                fastKey.Disable();
        }

        /// <summary>
        /// Returns to the fenu matching the current display: the ball bar has its own button set,
        /// every spindle adjustment shares AdjustNext.
        /// </summary>
        private void BackPreFenu() 
        {
            if (m_CurAdjustDisplay == m_BallBarAdjustDisplay)
                RaiseChangeFenu("BallBarAdjustNext");
            else
                RaiseChangeFenu("AdjustNext");
        }

        /// <summary>
        /// Moves Executing to ShowResult once the CNC reports it is no longer busy, e.g. when the
        /// adjustment program ends. Later status events are ignored because the state is no longer
        /// Executing, so the wait timer is started only once per run.
        /// </summary>
        private void CncEvent_CncStatusChanged(object sender, EventArgs e)
        {
            if (Machine.Status.isBusy)
                return;

            if (m_adjustState != AdjustState.Executing)
                return;

            m_adjustState = AdjustState.ShowResult;
            m_tmr_WaitToShowResult.Enabled = true;
        }
        #endregion

        #region --- initial function ---
        /// <summary>
        /// Sets the screen name and help keys; m_szHelpSection is later replaced by each DoShow*
        /// handler for its own adjustment.
        /// </summary>
        private void CreateScreen()
        {
            ScreenName = "AdjustApplication";
            m_szHelpFile = ScreenName;
            m_szHelpSection = "AdjApp";
        }

        /// <summary>
        /// Maps fenu action names to handlers; the strings must match the action names the fenu
        /// raises.
        /// </summary>
        private void InitFenuActionDic()
        {
            AddAction("DoShowAdjust", new DoActionHandler(DoShowAdjust));
            AddAction("DoExitAdjust", new DoActionHandler(DoExitAdjust));
            AddAction("DoShowAccDecAdjust", new DoActionHandler(DoShowAccDecAdjust));
            AddAction("DoShowPositionAdjust", new DoActionHandler(DoShowPositionAdjust));
            AddAction("DoShowTappingAdjust", new DoActionHandler(DoShowTappingAdjust));
            AddAction("DoGenerateAdjustCode", new DoActionHandler(DoGenerateAdjustCode));
            AddAction("DoExecuteAdjustment", new DoActionHandler(DoExecuteAdjustment));
            AddAction("DoAbortExecution", new DoActionHandler(DoAbortExecution));
            AddAction("DoSetSpindlePosition", new DoActionHandler(DoSetSpindlePosition));

            AddAction("DoShowBallBarAdjust", new DoActionHandler(DoShowBallBarAdjust));

            AddAction("DoBallbarZoomIn", new DoActionHandler(DoBallbarZoomIn));
            AddAction("DoBallbarZoomOut", new DoActionHandler(DoBallbarZoomOut));
        }
        #endregion

        #region --- action handler ---
        /// <summary>
        /// Disables all three spindle buttons when there is no serial servo or no spindle in the
        /// list. Otherwise the spindle displays exist, since On_Init built them for serial servo
        /// machines, so the positioning display can be queried.
        /// </summary>
        private void DoShowAdjust(object sender, EventArgs e)
        {
            if (!Machine.isSerialServo || (Machine.SerialServo.SpindleInfoList.Count == 0))
            {
                SetFenuButton("AccDecleration", EBtn.Disable);
                SetFenuButton("Positioning", EBtn.Disable);
                SetFenuButton("Tapping", EBtn.Disable);
                return;
            }
            // Positioning is the only spindle test that also needs a spindle counted by
            // CallenoSpindleCount.
            if (m_SpindlePositioningAdjustDisplay.CallenoSpindleCount == 0)
                SetFenuButton("Positioning", EBtn.Disable);
        }

        /// <summary>
        /// Leaving is allowed only from SettingParam; during a run or while waiting for results the
        /// user is warned and sent back to the previous fenu. In SettingParam m_CurAdjustDisplay is
        /// always set, because every path into that state assigns it first.
        /// </summary>
        private void DoExitAdjust(object sender, EventArgs e)
        {
            if (m_adjustState != AdjustState.SettingParam)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::DisconnectBeforeESC"),
                    ResMap.Lookup("MMI::AdjustApplication::Warnning"),
                    Frm_MMIMessageBox.InputButton.OK);
                BackPreFenu();
                return;
            }

            // If the serial parameters cannot be saved, the screen stays on the adjustment instead
            // of moving to the tuning screen.
            if (!m_CurAdjustDisplay.SaveSerialParam())
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::NotSupportMemorySave"));
                BackPreFenu();
                return;
            }

            RaiseBrowserAction(this, new ActionEventArgs("DoShowAdjustTuning"));
        }

        /// <summary>
        /// The null check on the API covers the display too, because both are created together only
        /// for serial servo machines.
        /// </summary>
        private void DoShowAccDecAdjust(object sender, EventArgs e)
        {
            if (m_SpindleAccDecAdjustAPI == null)
                return;

            if (!Machine.Status.isAllowAdjusting)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::ModeNotSupport"),
                    ResMap.Lookup("MMI::AdjustApplication::Warnning"));
                return;
            }

            m_szHelpSection = "AccDec";
            m_CurAdjustDisplay = m_SpindleAccDecAdjustDisplay;
            m_CurAdjustAPI = m_SpindleAccDecAdjustAPI;

            // If Show fails, a message asks for serial data to be updated, but the screen still
            // switches and the state still becomes SettingParam.
            if (m_CurAdjustDisplay.Show())
            {
                RaiseChangeFenu("AdjustNext");
                // SetPosition is hidden here and shown only for positioning, the one adjustment
                // that uses DoSetSpindlePosition.
                SetFenuButton("SetPosition", EBtn.Invisible);
                SetFenuButton("AdjustGenCode", EBtn.Enable);
            }
            else
                ShowMessageBox.Show(ResMap.Lookup("MMI::SerialServo::UpdateSerialData"));

            RaiseSwitchScreen();

            m_adjustState = AdjustState.SettingParam;
        }

        private void DoShowPositionAdjust(object sender, EventArgs e)
        {
            if (m_SpindlePositioningAdjustDisplay == null)
                return;

            if (!Machine.Status.isAllowAdjusting)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::ModeNotSupport"),
                    ResMap.Lookup("MMI::AdjustApplication::Warnning"));
                return;
            }

            m_szHelpSection = "PosAdj";
            m_CurAdjustAPI = m_SpindlePositioningAdjustAPI;
            m_CurAdjustDisplay = m_SpindlePositioningAdjustDisplay;

            // Same flow as acceleration/deceleration, but the SetPosition button is made visible
            // for this adjustment.
            if (m_CurAdjustDisplay.Show())
            {
                RaiseChangeFenu("AdjustNext");
                SetFenuButton("SetPosition", EBtn.Visible);
                SetFenuButton("AdjustGenCode", EBtn.Enable);
            }
            else
                ShowMessageBox.Show(ResMap.Lookup("MMI::SerialServo::UpdateSerialData"));

            RaiseSwitchScreen();

            m_adjustState = AdjustState.SettingParam;
        }

        private void DoShowTappingAdjust(object sender, EventArgs e)
        {
            if (m_SpindleTappingAdjustDisplay == null)
                return;

            if (!Machine.Status.isAllowAdjusting)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::ModeNotSupport"),
                    ResMap.Lookup("MMI::AdjustApplication::Warnning"));
                return;
            }

            m_szHelpSection = "TapAdj";
            m_CurAdjustAPI = m_SpindleTappingAdjustAPI;
            m_CurAdjustDisplay = m_SpindleTappingAdjustDisplay;

            // Unlike the other two spindle adjustments, tapping leaves the AdjustGenCode button
            // state untouched.
            if (m_CurAdjustDisplay.Show())
            {
                RaiseChangeFenu("AdjustNext");
                SetFenuButton("SetPosition", EBtn.Invisible);
            }
            else
                ShowMessageBox.Show(ResMap.Lookup("MMI::SerialServo::UpdateSerialData"));

            RaiseSwitchScreen();

            m_adjustState = AdjustState.SettingParam;
        }

        private void DoShowBallBarAdjust(object sender, EventArgs e)
        {
            if (m_BallBarAdjustDisplay == null)
                return;

            if (!Machine.Status.isAllowAdjusting)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::ModeNotSupport"),
                    ResMap.Lookup("MMI::AdjustApplication::Warnning"));
                return;
            }

            m_szHelpSection = "BalBar";
            m_CurAdjustAPI = m_BallBarAdjustAPI;
            m_CurAdjustDisplay = m_BallBarAdjustDisplay;

            // A failed Show means no supported plane; unlike the spindle handlers, this returns
            // before switching screen, so the state keeps its previous value.
            if (!m_CurAdjustDisplay.Show())
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::NoSupportedPlane"), 
                    ResMap.Lookup("MMI::AdjustApplication::Warnning"));
                return;
            }

            RaiseChangeFenu("BallBarAdjustNext");

            RaiseSwitchScreen();

            m_adjustState = AdjustState.SettingParam;
        }

        /// <summary>
        /// Writes the spindle position only after the user confirms, and reports success or failure
        /// from the boolean result.
        /// </summary>
        private void DoSetSpindlePosition(object sender, EventArgs e)
        {
            if (m_SpindlePositioningAdjustDisplay == null)
                return;

            DialogResult result = ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::ConfirmSetPosition"),
                ResMap.Lookup("MMI::AdjustApplication::Warnning"),
                Frm_MMIMessageBox.InputButton.OKCancel);
            if (result == DialogResult.OK)
            {
                if (m_SpindlePositioningAdjustDisplay.SetSpindlePosition())
                    ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::SetSpindleAngleSuccess"));
                else
                    ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::SetSpindleAngleFail"));
            }
        }

        private void DoGenerateAdjustCode(object sender, EventArgs e)
        {
            m_CurAdjustDisplay.GenerateAdjustCode();
        }

        /// <summary>
        /// Checks run in order: the state must be SettingParam, the mode must allow adjusting, NC
        /// code must exist, the axis group must be active, and the user must confirm. Start
        /// receives the display's parameter list and its FinishAdjustment method as the completion
        /// callback.
        /// </summary>
        private void DoExecuteAdjustment(object sender, EventArgs e)
        {
            if (m_adjustState != AdjustState.SettingParam)
                return;
        
            if (!Machine.Status.isAllowAdjusting)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::ModeNotSupport"),
                    ResMap.Lookup("MMI::AdjustApplication::Warnning"));
                return;
            }

            if (m_CurAdjustDisplay.isNcCodeEmpty)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::NcCodeEmpty"),
                    ResMap.Lookup("MMI::AdjustApplication::Warnning"));
                return;
            }
            if (!m_CurAdjustDisplay.isActiveAxisGroup)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::AxisGroupIncorrect"),
                    ResMap.Lookup("MMI::AdjustApplication::Warnning"));
                return;
            }

            DialogResult result = ShowMessageBox.Show(
                ResMap.Lookup("MMI::AdjustApplication::WarnningDescripotion"),
                ResMap.Lookup("MMI::AdjustApplication::Warnning"),
                Frm_MMIMessageBox.InputButton.OKCancel);
            
            if (result != DialogResult.OK)
                return;

            List<object> paramList = m_CurAdjustDisplay.GetAdjustParamList();

            bool connectResult = m_CurAdjustAPI.Start(paramList, m_CurAdjustDisplay.FinishAdjustment);
            // If Start fails, the state stays SettingParam and no timer is started, so the user
            // can try again.
            if (!connectResult)
                return;

            // The state becomes Executing before the display starts so CncEvent_CncStatusChanged
            // can catch the CNC going idle; fast keys stay disabled until abort, result collection
            // or hide.
            m_adjustState = AdjustState.Executing;
            m_tmr_DumpData.Enabled = true;
            m_CurAdjustDisplay.ExecuteAdjustment();

            EnableFastKey(false);
        }

        /// <summary>
        /// The state is set back to SettingParam before the CNC reset, so status changes caused by
        /// the reset do not trigger the ShowResult path in CncEvent_CncStatusChanged.
        /// </summary>
        private void DoAbortExecution(object sender, EventArgs e)
        {
            if (m_adjustState != AdjustState.Executing)
                return;

            DialogResult result = ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::WarningStopAdjustment"),
                ResMap.Lookup("MMI::AdjustApplication::Warnning"),
                Frm_MMIMessageBox.InputButton.OKCancel);
            if (result != DialogResult.OK)
                return;

            m_adjustState = AdjustState.SettingParam;
            EnableFastKey(true);
            m_tmr_DumpData.Enabled = false;

            Calleno.OpenCNC.Cnc.ResetCNC();
            m_CurAdjustAPI.Abort();
        }

        /// <summary>
        /// The null check is on the ball bar field, while the cast is on the current display, so it
        /// assumes the ball bar adjustment is the one selected.
        /// </summary>
        private void DoBallbarZoomIn(object sender, EventArgs e)
        {
            if (m_BallBarAdjustDisplay == null)
                return;

            ((BallBarAdjustDisplay)m_CurAdjustDisplay).ZoomIn();
        }

        private void DoBallbarZoomOut(object sender, EventArgs e)
        {
            if (m_BallBarAdjustDisplay == null)
                return;

            ((BallBarAdjustDisplay)m_CurAdjustDisplay).ZoomOut();
        }
        #endregion

        #region --- on value changed ----
        /// <summary>
        /// In None there is no current display to ask, so hints are dropped; otherwise the hint
        /// text comes from the current display.
        /// </summary>
        private void m_OCBAdjust_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            if (m_adjustState == AdjustState.None)
                return;

            RaisePutHint(null, new HintEventArgs(m_CurAdjustDisplay.OCB_OnHintChanged()));            
        }

        /// <summary>
        /// Forwards the name of the changed browser component to the current display, which handles
        /// its own fields.
        /// </summary>
        private void m_OCBAdjust_OnValueChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            if (m_adjustState == AdjustState.None)
                return;

            m_CurAdjustDisplay.OCB_OnValueChanged(e.ComponentName);
        }

        /// <summary>
        /// Success is silent; failure and user abort each show a message. Any other state value
        /// falls through with no action.
        /// </summary>
        private void m_AdjustDisplay_OnFinishAdjustment(AdjustEnum.EAdjustState adState)
        {
            switch (adState)
            {
                case AdjustEnum.EAdjustState.AD_SUCCESS:
                    break;
                case AdjustEnum.EAdjustState.AD_FAIL:
                    ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::UnExpectedFail"));
                    break;
                case AdjustEnum.EAdjustState.AD_ABORT:
                    ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::UserAbort"));
                    break;
            }
        }


        private void Param_DoLanguageChange()
        {
            m_BallBarAdjustDisplay.ReloadDescription();
        }
        #endregion

        #region --- timer event function ---
        /// <summary>
        /// Skipped in None, which covers ticks after On_Hide cleared the state. The result of
        /// isAlive is discarded; DumpRecords pulls the latest records from the running API.
        /// </summary>
        private void m_tmr_DumpData_Tick(object sender, EventArgs e)
        {
            if (m_adjustState == AdjustState.None)
                return;

            m_CurAdjustAPI.isAlive();
            m_CurAdjustAPI.DumpRecords();
        }

        /// <summary>
        /// Disables itself first, so it fires once per run. Dump polling stops before Disconnect,
        /// so DumpRecords is not called on a disconnected API, and HandleDumpFinish runs after it.
        /// </summary>
        private void m_tmr_WaitToShowResult_Tick(object sender, EventArgs e)
        {
            m_tmr_WaitToShowResult.Enabled = false;
            m_tmr_DumpData.Enabled = false;

            m_CurAdjustAPI.Disconnect();
            m_CurAdjustAPI.HandleDumpFinish();

            // Returning to SettingParam lets the user run the adjustment again or leave through
            // DoExitAdjust.
            m_adjustState = AdjustState.SettingParam;
            EnableFastKey(true);
        }
        #endregion
    }

}
