/*
 * Drives one authority popup that serves three forms on a single browser page: log-in, password
 * reset and password change. A Show action sets m_ShowType, switches to this screen, writes the
 * captions and makes that mode's fields visible and enabled. On_Show then sizes the popup from the
 * mode and starts page refresh. Do actions read the fields and call AuthoManager, then show its
 * error text or move on, while Exit actions blank the fields and return to the previous screen.
 * On_Hide undoes the mode's visibility and resets m_ShowType to Null, so each Show action must set
 * the mode again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Authority;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    internal class Scr_PopupAutho : ScreenBase
    {
        /// <summary>
        /// Which form the shared page currently shows. Null means none: On_Show then does no
        /// resizing or refresh registration, and On_Hide hides no fields.
        /// </summary>
        private enum EShowType
        {
            Null,
            StdLogIn,
            ResetPassword,
            ChangePassword
        }

        /// <summary>
        /// Written by the Show actions and read by On_Show, On_Hide and the focus handler; it is
        /// reset to Null on every hide.
        /// </summary>
        private EShowType m_ShowType;

        /// <summary>
        /// The one browser control holding the fields of all three forms; the modes differ only in
        /// which components are visible and enabled.
        /// </summary>
        private OCBrowser m_ocbActive;
        /// <summary>
        /// Client sizes picked by On_Show: the change-password size for ChangePassword, and the
        /// log-in size for both StdLogIn and ResetPassword, since those two use the same fields.
        /// </summary>
        private Size m_SizeForStdLogIn;
        private Size m_SizeForChangePwd;

        public Scr_PopupAutho()
        {
            CreateScreen();
            SetPopupbase(true);
            ScreenName = "PopupAutho";
        }

        /// <summary>
        /// Hides and disables only the fields that the current mode turned on, then stops page
        /// updates so the hidden popup no longer refreshes. If m_ShowType is already Null no fields
        /// change, but updates are still unregistered.
        /// </summary>
        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            switch (m_ShowType)
            {
                case EShowType.StdLogIn:
                case EShowType.ResetPassword:
                    m_ocbActive.ComponentProperty["Inp_UserName.Enabled"] = "False";
                    m_ocbActive.ComponentProperty["Inp_UserPassword.Enabled"] = "False";
                    m_ocbActive.ComponentProperty["Lab_Name.Visible"] = "False";
                    m_ocbActive.ComponentProperty["Lab_Password.Visible"] = "False";
                    m_ocbActive.ComponentProperty["Inp_UserName.Visible"] = "False";
                    m_ocbActive.ComponentProperty["Inp_UserPassword.Visible"] = "False";
                    break;
                case EShowType.ChangePassword:
                    m_ocbActive.ComponentProperty["Inp_NowPassword.Enabled"] = "False";
                    m_ocbActive.ComponentProperty["Inp_NewPassword.Enabled"] = "False";
                    m_ocbActive.ComponentProperty["Inp_ConfirmPassword.Enabled"] = "False";
                    m_ocbActive.ComponentProperty["Lab_NowPassword.Visible"] = "False";
                    m_ocbActive.ComponentProperty["Lab_NewPassword.Visible"] = "False";
                    m_ocbActive.ComponentProperty["Lab_ConfirmPassword.Visible"] = "False";
                    m_ocbActive.ComponentProperty["Inp_NowPassword.Visible"] = "False";
                    m_ocbActive.ComponentProperty["Inp_NewPassword.Visible"] = "False";
                    m_ocbActive.ComponentProperty["Inp_ConfirmPassword.Visible"] = "False";
                    break;
            }
            m_ocbActive.UnRegisterPageUpdateInfo();
            m_ocbActive.RefreshEnabled = false;
            // With the mode cleared, a later On_Show that no Show action precedes leaves the size
            // and refresh untouched.
            m_ShowType = EShowType.Null;
        }

        /// <summary> 此副程式會在 Key 被按下時被呼叫 </summary>
        protected internal override void On_KeyDown(object sender, KeyEventArgs e)
        {
            //For OP Log
            if (m_szFocusComponent == "Inp_UserPassword" || m_szFocusComponent == "Inp_NowPassword"
                || m_szFocusComponent == "Inp_NewPassword" || m_szFocusComponent == "Inp_ConfirmPassword")
            {
                // Only letter, digit and symbol keys set the flag, so typed password characters stay out
                // of the operation log while navigation keys are still logged.
                if ((e.KeyCode >= Keys.A && e.KeyCode <= Keys.Z) ||
                    (e.KeyCode >= Keys.D0 && e.KeyCode <= Keys.D9) ||
                    (e.KeyCode >= Keys.NumPad0 && e.KeyCode <= Keys.NumPad9) ||
                    (e.KeyCode >= Keys.Multiply && e.KeyCode <= Keys.Divide) ||
                    (e.KeyCode >= Keys.OemSemicolon && e.KeyCode <= Keys.OemBackslash))
                {
                    // This class only sets the flag to true; nothing here clears it.
                    MMIApi.bProtectOPLogPostKeydown = true;
                }
            }
        }

        /// <summary>
        /// Keyboard focus for the screen goes straight to the browser that holds the input fields.
        /// </summary>
        protected internal override void SetChildFocus()
        {
            m_ocbActive.Focus();
        }

        #region "Event Handlers"

        /// <summary>
        /// Sets the popup's scaled position and starting size, builds the browser at that size and
        /// loads the page once. Refresh stays off until On_Show turns it on for a chosen mode.
        /// </summary>
        protected override void On_Init()
        {
            Location = ReLayout.Point(230, 150);
            Size = ReLayout.Size(340, 230);

            m_ocbActive = new OCBrowser();
            m_ocbActive.Size = Size;
            AddBrowserControlIntoScreen(m_ocbActive);
            m_ocbActive.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbActive.Location = new Point(0, 0);
            m_ocbActive.RefreshEnabled = false;
            m_ocbActive.OnFocusChanged += new OCBrowser.BrowserEventHandler(m_ActiveOCB_OnFocusChanged);

            // ReLayout scales these design sizes the same way as the position and size above; the
            // log-in form is 40 units shorter than the change-password form (190 versus 230).
            m_SizeForStdLogIn = ReLayout.Size(340, 190);
            m_SizeForChangePwd = ReLayout.Size(340, 230);

            m_ocbActive.LoadPage(Paths.Res.RePath(@"Screen\PopupAutho\Brw_PopupAutho_Main.xml"), true);
        }

        /// <summary>
        /// Order matters here. ClientSize is set first so that Size, which the browser copies,
        /// reflects the chosen mode before the browser is raised and starts refreshing.
        /// </summary>
        protected override void On_Show()
        {
            if (m_ShowType != EShowType.Null)
            {
                if (m_ShowType == EShowType.ChangePassword)
                    ClientSize = m_SizeForChangePwd;
                else
                    ClientSize = m_SizeForStdLogIn;

                m_ocbActive.Size = Size;
                m_ocbActive.BringToFront();
                m_ocbActive.RegisterPageUpdateInfo();
                m_ocbActive.RefreshEnabled = true;
            }
        }

        #endregion

        #region "Defined Events"

        /// <summary>
        /// Binds each action name to its handler so the popup's page and menus can trigger them by
        /// string; a name with no entry here reaches no handler.
        /// </summary>
        private void CreateScreen()
        {
            AddAction("ShowLogIn", new DoActionHandler(ShowLogIn));
            AddAction("DoLogIn", new DoActionHandler(DoLogIn));
            AddAction("DoExitLogIn", new DoActionHandler(DoExitLogIn));
            AddAction("DoLogOut", new DoActionHandler(DoLogOut));
            AddAction("ShowForgetPassword", new DoActionHandler(ShowForgetPassword));
            AddAction("ShowResetPassword", new DoActionHandler(ShowResetPassword));
            AddAction("DoResetPassword", new DoActionHandler(DoResetPassword));
            AddAction("DoExitResetPassword", new DoActionHandler(DoExitResetPassword));
            AddAction("ShowChangePassword", new DoActionHandler(ShowChangePassword));
            AddAction("DoChangePassword", new DoActionHandler(DoChangePassword));
            AddAction("DoExitChangePassword", new DoActionHandler(DoExitChangePassword));
        }
        #region "I/O Functions"

        /// <summary>
        /// The mode is set before the screen switch because On_Show reads m_ShowType to pick the
        /// size. Only the name and password fields are turned on; the change-password fields stay
        /// as On_Hide left them.
        /// </summary>
        private void ShowLogIn(object sender, EventArgs e)
        {
            m_ShowType = EShowType.StdLogIn;

            RaiseSwitchScreen();

            m_ocbActive.ComponentProperty["Lab_Title.Caption"] = ResMap.Lookup("Autho::TitleLogIn");
            m_ocbActive.ComponentProperty["Lab_Prompt.Caption"] = ResMap.Lookup("Autho::PromptInputNamePwd");
            m_ocbActive.ComponentProperty["Lab_Password.Caption"] = ResMap.Lookup("Autho::Lab_Password");

            m_ocbActive.ComponentProperty["Lab_Name.Visible"] = "True";
            m_ocbActive.ComponentProperty["Lab_Password.Visible"] = "True";
            m_ocbActive.ComponentProperty["Inp_UserName.Visible"] = "True";
            m_ocbActive.ComponentProperty["Inp_UserPassword.Visible"] = "True";
            m_ocbActive.ComponentProperty["Inp_UserName.Enabled"] = "True";
            m_ocbActive.ComponentProperty["Inp_UserPassword.Enabled"] = "True";
        }

        /// <summary>
        /// AuthoManager.LogIn reports failure through its return value and fills szError by
        /// reference. On failure the error is shown and the popup stays open with the entered text.
        /// On success RaiseChangeFenu("..") is called without clearing the fields.
        /// </summary>
        private void DoLogIn(object sender, EventArgs e)
        {
            string szError = "";
            bool bLogInSuccess;
            string szUserName = m_ocbActive.ComponentValue["Inp_UserName"].ToString();
            string szUserPassword = m_ocbActive.ComponentValue["Inp_UserPassword"].ToString();

            bLogInSuccess = AuthoManager.LogIn(szUserName, szUserPassword, ref szError);

            if (!bLogInSuccess)
            {
                ShowMessageBox.Show(szError, ResMap.Lookup("Autho::Error"));
                return;
            }

            RaiseChangeFenu("..");
        }

        /// <summary>
        /// Each field's EmptyVal is switched to "accept" only for the write of an empty value, then
        /// set back to "ignor". The value write sits between the two, so reordering them changes
        /// whether the empty value is taken.
        /// </summary>
        private void DoExitLogIn(object sender, EventArgs e)
        {
            m_ocbActive.ComponentProperty["Inp_UserName.EmptyVal"] = "accept";
            m_ocbActive.ComponentProperty["Inp_UserName.Value"] = "";
            m_ocbActive.ComponentProperty["Inp_UserName.EmptyVal"] = "ignor";

            m_ocbActive.ComponentProperty["Inp_UserPassword.EmptyVal"] = "accept";
            m_ocbActive.ComponentProperty["Inp_UserPassword.Value"] = "";
            m_ocbActive.ComponentProperty["Inp_UserPassword.EmptyVal"] = "ignor";

            RaiseBackPreScreen();
        }

        /// <summary>
        /// Logs out through AuthoManager without changing the popup's mode or fields.
        /// </summary>
        private void DoLogOut(object sender, EventArgs e)
        {
            AuthoManager.LogOut();
        }

        /// <summary>
        /// Only shows a fixed message with an OK button; no state changes.
        /// </summary>
        private void ShowForgetPassword(object sender, EventArgs e)
        {
            ShowMessageBox.Show(ResMap.Lookup("Autho::ForgetPassword"),
                ResMap.Lookup("Autho::TitleForgetPassword"),
                Frm_MMIMessageBox.InputButton.OK);

            return;
        }

        /// <summary>
        /// Reuses the log-in fields. In this mode the password input carries the validated number,
        /// which is how DoResetPassword reads it, and its label caption is swapped to match.
        /// </summary>
        private void ShowResetPassword(object sender, EventArgs e)
        {
            m_ShowType = EShowType.ResetPassword;

            RaiseSwitchScreen();

            m_ocbActive.ComponentProperty["Lab_Title.Caption"] = ResMap.Lookup("Autho::TitleResetPassword");
            m_ocbActive.ComponentProperty["Lab_Prompt.Caption"] = ResMap.Lookup("Autho::PromptResetPwd");
            m_ocbActive.ComponentProperty["Lab_Password.Caption"] = ResMap.Lookup("Autho::Lab_ResetPassword");

            m_ocbActive.ComponentProperty["Lab_Name.Visible"] = "True";
            m_ocbActive.ComponentProperty["Lab_Password.Visible"] = "True";
            m_ocbActive.ComponentProperty["Inp_UserName.Visible"] = "True";
            m_ocbActive.ComponentProperty["Inp_UserPassword.Visible"] = "True";
            m_ocbActive.ComponentProperty["Inp_UserName.Enabled"] = "True";
            m_ocbActive.ComponentProperty["Inp_UserPassword.Enabled"] = "True";
        }

        /// <summary>
        /// Here Inp_UserPassword holds the validated number, not a password. Unlike DoLogIn,
        /// success is confirmed with a message box before RaiseChangeFenu("..").
        /// </summary>
        private void DoResetPassword(object sender, EventArgs e)
        {
            string szError = "";
            bool bResetSuccess;
            string szUserName = m_ocbActive.ComponentValue["Inp_UserName"].ToString();
            string szValidatedNumber = m_ocbActive.ComponentValue["Inp_UserPassword"].ToString();

            bResetSuccess = AuthoManager.ResetPassword(szUserName, szValidatedNumber, ref szError);

            if (!bResetSuccess)
            {
                ShowMessageBox.Show(szError, ResMap.Lookup("Autho::Error"));
                return;
            }

            ShowMessageBox.Show(ResMap.Lookup("Autho::ResetPasswordSuccess"),
                ResMap.Lookup("Autho::Success"));
            RaiseChangeFenu("..");
        }

        /// <summary>
        /// Same empty-value clearing as DoExitLogIn, since reset mode uses the same two inputs.
        /// </summary>
        private void DoExitResetPassword(object sender, EventArgs e)
        {
            m_ocbActive.ComponentProperty["Inp_UserName.EmptyVal"] = "accept";
            m_ocbActive.ComponentProperty["Inp_UserName.Value"] = "";
            m_ocbActive.ComponentProperty["Inp_UserName.EmptyVal"] = "ignor";

            m_ocbActive.ComponentProperty["Inp_UserPassword.EmptyVal"] = "accept";
            m_ocbActive.ComponentProperty["Inp_UserPassword.Value"] = "";
            m_ocbActive.ComponentProperty["Inp_UserPassword.EmptyVal"] = "ignor";

            RaiseBackPreScreen();
        }

        /// <summary>
        /// Requires the EditAuthority action to be allowed. If it is not, the method returns before
        /// touching m_ShowType or any field, so nothing is shown.
        /// </summary>
        private void ShowChangePassword(object sender, EventArgs e)
        {
            if (!AuthoManager.CheckActionValid("EditAuthority"))
                return;

            m_ShowType = EShowType.ChangePassword;

            RaiseSwitchScreen();

            m_ocbActive.ComponentProperty["Lab_Title.Caption"] = ResMap.Lookup("Autho::TitleChangePassword");
            m_ocbActive.ComponentProperty["Lab_Prompt.Caption"] = ResMap.Lookup("Autho::PromptChangePwd");

            m_ocbActive.ComponentProperty["Lab_NowPassword.Visible"] = "True";
            m_ocbActive.ComponentProperty["Lab_NewPassword.Visible"] = "True";
            m_ocbActive.ComponentProperty["Lab_ConfirmPassword.Visible"] = "True";
            m_ocbActive.ComponentProperty["Inp_NowPassword.Visible"] = "True";
            m_ocbActive.ComponentProperty["Inp_NewPassword.Visible"] = "True";
            m_ocbActive.ComponentProperty["Inp_ConfirmPassword.Visible"] = "True";
            m_ocbActive.ComponentProperty["Inp_NowPassword.Enabled"] = "True";
            m_ocbActive.ComponentProperty["Inp_NewPassword.Enabled"] = "True";
            m_ocbActive.ComponentProperty["Inp_ConfirmPassword.Enabled"] = "True";

            //switch to change password page, which has diffrent size of browser without popup titlebar and keypad.
            RaiseChangeFenu("ChangePassword");
        }

        /// <summary>
        /// The three entered values go to AuthoManager.ChangePassword unchanged; any check of the
        /// new password against the confirmation is left to that call. An error keeps the popup
        /// open.
        /// </summary>
        private void DoChangePassword(object sender, EventArgs e)
        {
            string szError = "";
            bool bChangeSuccess;
            string szNowPassword = m_ocbActive.ComponentValue["Inp_NowPassword"].ToString();
            string szNewPassword = m_ocbActive.ComponentValue["Inp_NewPassword"].ToString();
            string szConfirmPassword = m_ocbActive.ComponentValue["Inp_ConfirmPassword"].ToString();

            bChangeSuccess = AuthoManager.ChangePassword(szNowPassword, szNewPassword, szConfirmPassword, ref szError);

            if (!bChangeSuccess)
            {
                ShowMessageBox.Show(szError, ResMap.Lookup("Autho::Error"));
                return;
            }

            ShowMessageBox.Show(ResMap.Lookup("Autho::ChangePasswordSuccess"),
                ResMap.Lookup("Autho::Success"));
            RaiseChangeFenu("..");
        }

        /// <summary>
        /// Clears all three change-password inputs with the same accept, write, ignor order used by
        /// the other exit actions.
        /// </summary>
        private void DoExitChangePassword(object sender, EventArgs e)
        {
            m_ocbActive.ComponentProperty["Inp_NowPassword.EmptyVal"] = "accept";
            m_ocbActive.ComponentProperty["Inp_NowPassword.Value"] = "";
            m_ocbActive.ComponentProperty["Inp_NowPassword.EmptyVal"] = "ignor";

            m_ocbActive.ComponentProperty["Inp_NewPassword.EmptyVal"] = "accept";
            m_ocbActive.ComponentProperty["Inp_NewPassword.Value"] = "";
            m_ocbActive.ComponentProperty["Inp_NewPassword.EmptyVal"] = "ignor";

            m_ocbActive.ComponentProperty["Inp_ConfirmPassword.EmptyVal"] = "accept";
            m_ocbActive.ComponentProperty["Inp_ConfirmPassword.Value"] = "";
            m_ocbActive.ComponentProperty["Inp_ConfirmPassword.EmptyVal"] = "ignor";

            RaiseBackPreScreen();
        }

        #endregion

        #region "Browser Event Handler"

        /// <summary>
        /// Picks a hint for the newly focused field according to the mode, then flags password
        /// fields for the operation log, as On_KeyDown does for keys.
        /// </summary>
        private void m_ActiveOCB_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            switch (m_ShowType)
            {
                case EShowType.StdLogIn:
                    if (m_szFocusComponent == "Inp_UserPassword")
                    {
                        string szUserName = m_ocbActive.ComponentProperty["Inp_UserName.Value"];
                        // The validated number comes from AuthoManager for whatever name is
                        // currently typed. If either the name or that number is empty, no hint is
                        // shown. Returning here also skips the operation-log flag at the end of
                        // the method.
                        string szValidatedNumber = AuthoManager.GetValidatedNumber(szUserName);

                        if (szUserName.Length == 0 || szValidatedNumber.Length == 0)
                            return;

                        // In log-in mode the number hint appears only for this one fixed user
                        // name. Reset mode below uses the opposite test, so every other name gets
                        // the hint only when resetting.
                        if (szUserName == ("CALLENO"))
                        {
                            RaisePutHint(null, new HintEventArgs(
                                String.Format(ResMap.Lookup("Autho::LogInValidateNumberHint"), szValidatedNumber)));
                        }
                    }
                    else
                    {
                        // Focus on any other field clears the hint, so a hint left from the
                        // password field does not linger.
                        RaisePutHint(null, new HintEventArgs(""));
                    }
                    break;
                case EShowType.ResetPassword:
                    if (m_szFocusComponent == "Inp_UserPassword")
                    {
                        string szUserName = m_ocbActive.ComponentProperty["Inp_UserName.Value"];
                        string szValidatedNumber = AuthoManager.GetValidatedNumber(szUserName);

                        if (szUserName.Length == 0 || szValidatedNumber.Length == 0)
                            return;

                        if (szUserName != ("CALLENO"))
                        {
                            RaisePutHint(null, new HintEventArgs(
                                String.Format(ResMap.Lookup("Autho::ResetValidateNumberHint"), szValidatedNumber)));
                        }
                    }
                    else
                    {
                        RaisePutHint(null, new HintEventArgs(""));
                    }
                    break;
                case EShowType.ChangePassword:
                    if (m_szFocusComponent == "Inp_NewPassword" ||
                        m_szFocusComponent == "Inp_ConfirmPassword")
                    {
                        // Only the new and confirm inputs get the expression hint; the
                        // current-password input clears it.
                        RaisePutHint(null, new HintEventArgs(ResMap.Lookup("Autho::ExpressionHint")));
                    }
                    else
                    {
                        RaisePutHint(null, new HintEventArgs(""));
                    }
                    break;
            }
            //For OP Log
            if (m_szFocusComponent == "Inp_UserPassword" || m_szFocusComponent == "Inp_NowPassword"
                || m_szFocusComponent == "Inp_NewPassword" || m_szFocusComponent == "Inp_ConfirmPassword")
            {
                // Set when focus enters a password field, before any key is pressed, in addition
                // to the per-key setting in On_KeyDown.
                MMIApi.bProtectOPLogPostKeydown = true;
            }
        }

        #endregion

        #endregion
    }
}
