/*
 * Shows a modal text-entry dialog and keeps the entered text in static state for the caller to
 * read afterwards through InputValue. Each Show overload builds a fresh Frm_MMIInput, wires key
 * and mouse events, and positions the form either centered or at the given coordinates. It then
 * opens the soft keyboard under the form, runs it through MMIApi.ShowDialogAndChangeFenu with
 * OK/Cancel, hides the keyboard and stores the text. A masking character set through
 * SetPasswordChar beforehand applies to the next Show only. While masking is on, letter and digit
 * keys reach the shared key handlers as a period.
 */
using System;
using System.Windows.Forms;

namespace Calleno.MMICommon
{
    public class InputBox
    {
        /// <summary>
        /// Optional callback run after every key-down in the dialog; when null, nothing is called.
        /// </summary>
        internal static GlobalObject.ScreenSaver.StopHandler StopScreenSaver = null;
        /// <summary>
        /// Uses the default title, centers the box horizontally and places it 50 pixels above
        /// vertical center: on an 800x600 screen a 400x200 box lands at (200, 150).
        /// </summary>
        public static DialogResult Show(string Prompt)
        {
            using (Frm_MMIInput mBox = new Frm_MMIInput())
            {
                // Cleared first, so InputValue does not report the previous dialog's text while
                // this one is open or if the call ends with an exception.
                m_szInputValue = string.Empty;
                // KeyPreview lets the form's key handlers see keys before the focused control, so
                // masking and the reset key work wherever focus is.
                mBox.KeyPreview = true;
                mBox.KeyDown += new KeyEventHandler(InputBox_KeyDown);
                mBox.KeyUp += new KeyEventHandler(InputBox_KeyUp);
                mBox.MouseMove += new MouseEventHandler(Sys.ScreenSaver.MouseMove);
                mBox.SetPasswordChar(m_PasswordChar);
                DialogResult enuResult = System.Windows.Forms.DialogResult.Cancel;
                mBox.SetLayout(Prompt, "Title          ", "", (Screen.PrimaryScreen.Bounds.Width - mBox.Width) / 2, (Screen.PrimaryScreen.Bounds.Height - mBox.Height) / 2 - 50);
                // The bitwise AND with Int32.MaxValue clears the sign bit, which keeps the stamp
                // non-negative after Environment.TickCount wraps to negative values.
                mBox.ActionArriveTimeTick = Environment.TickCount & Int32.MaxValue;
                // The keyboard is anchored at the form's left edge and just below its bottom (Top
                // + Height), read after SetLayout.
                SIPKeyBoard.Show(mBox.Left, mBox.Top + mBox.Height);                
                enuResult = MMIApi.ShowDialogAndChangeFenu(mBox, Frm_MMIMessageBox.InputButton.OKCancel);
                SIPKeyBoard.Hide();
                // Stored whether the user chose OK or Cancel, so callers must check the returned
                // DialogResult before using InputValue.
                m_szInputValue = mBox.InputValue;
                // Resetting here limits masking to one dialog; SetPasswordChar has to be called
                // again before each masked Show.
                m_PasswordChar = '\0';
                return enuResult;
            }
        }

        public static DialogResult Show(string Prompt, string Title)
        {
            using (Frm_MMIInput mBox = new Frm_MMIInput())
            {
                m_szInputValue = string.Empty;
                mBox.KeyPreview = true;
                mBox.KeyDown += new KeyEventHandler(InputBox_KeyDown);
                mBox.KeyUp += new KeyEventHandler(InputBox_KeyUp);
                mBox.MouseMove += new MouseEventHandler(Sys.ScreenSaver.MouseMove);
                mBox.SetPasswordChar(m_PasswordChar);
                // Caller titles get the same run of trailing spaces as the default title.
                Title = Title + "          ";
                DialogResult enuResult = System.Windows.Forms.DialogResult.Cancel;
                mBox.SetLayout(Prompt, Title, "", (Screen.PrimaryScreen.Bounds.Width - mBox.Width) / 2, (Screen.PrimaryScreen.Bounds.Height - mBox.Height) / 2 - 50);
                mBox.ActionArriveTimeTick = Environment.TickCount & Int32.MaxValue;
                SIPKeyBoard.Show(mBox.Left, mBox.Top + mBox.Height);                
                enuResult = MMIApi.ShowDialogAndChangeFenu(mBox, Frm_MMIMessageBox.InputButton.OKCancel);
                SIPKeyBoard.Hide();
                m_szInputValue = mBox.InputValue;
                m_PasswordChar = '\0';
                return enuResult;
            }
        }

        public static System.Windows.Forms.DialogResult Show(string Prompt, string Title, string Default)
        {
            using (Frm_MMIInput mBox = new Frm_MMIInput())
            {
                m_szInputValue = string.Empty;
                mBox.KeyPreview = true;
                mBox.KeyDown += new KeyEventHandler(InputBox_KeyDown);
                mBox.KeyUp += new KeyEventHandler(InputBox_KeyUp);
                mBox.MouseMove += new MouseEventHandler(Sys.ScreenSaver.MouseMove);
                mBox.SetPasswordChar(m_PasswordChar);
                Title = Title + "          ";
                DialogResult enuResult = System.Windows.Forms.DialogResult.Cancel;
                mBox.SetLayout(Prompt, Title, Default,
                                        (Screen.PrimaryScreen.Bounds.Width - mBox.Width) / 2,
                                        (Screen.PrimaryScreen.Bounds.Height - mBox.Height) / 2 - 50);
                mBox.ActionArriveTimeTick = Environment.TickCount & Int32.MaxValue;
                SIPKeyBoard.Show(mBox.Left, mBox.Top + mBox.Height);                
                enuResult = MMIApi.ShowDialogAndChangeFenu(mBox, Frm_MMIMessageBox.InputButton.OKCancel);
                SIPKeyBoard.Hide();
                m_szInputValue = mBox.InputValue;
                m_PasswordChar = '\0';
                return enuResult;
            }
        }

        /// <summary>
        /// The caller gives the left edge; the top is still computed as vertical center minus 50.
        /// </summary>
        public static System.Windows.Forms.DialogResult Show(string Prompt, string Title, string Default,int x)
        {
            using (Frm_MMIInput mBox = new Frm_MMIInput())
            {
                m_szInputValue = string.Empty;
                mBox.KeyPreview = true;
                mBox.KeyDown += new KeyEventHandler(InputBox_KeyDown);
                mBox.KeyUp += new KeyEventHandler(InputBox_KeyUp);
                mBox.MouseMove += new MouseEventHandler(Sys.ScreenSaver.MouseMove);
                mBox.SetPasswordChar(m_PasswordChar);
                Title = Title + "          ";
                DialogResult enuResult = System.Windows.Forms.DialogResult.Cancel;
                mBox.SetLayout(Prompt, Title, Default,
                                      x,
                                      (Screen.PrimaryScreen.Bounds.Height - mBox.Height) / 2 - 50);
                mBox.ActionArriveTimeTick = Environment.TickCount & Int32.MaxValue;
                SIPKeyBoard.Show(mBox.Left, mBox.Top + mBox.Height);                
                enuResult = MMIApi.ShowDialogAndChangeFenu(mBox, Frm_MMIMessageBox.InputButton.OKCancel);
                SIPKeyBoard.Hide();
                m_szInputValue = mBox.InputValue;
                m_PasswordChar = '\0';
                return enuResult;
            }
        }

        /// <summary>
        /// Both coordinates come from the caller, with no centering or clamping.
        /// </summary>
        public static DialogResult Show(string Prompt, string Title, string Default, int x, int y)
        {
            using (Frm_MMIInput mBox = new Frm_MMIInput())
            {
                m_szInputValue = string.Empty;
                mBox.KeyPreview = true;
                mBox.KeyDown += new KeyEventHandler(InputBox_KeyDown);
                mBox.KeyUp += new KeyEventHandler(InputBox_KeyUp);
                mBox.MouseMove += new MouseEventHandler(Sys.ScreenSaver.MouseMove);
                mBox.SetPasswordChar(m_PasswordChar);
                Title = Title + "          ";
                DialogResult enuResult = System.Windows.Forms.DialogResult.Cancel;
                mBox.SetLayout(Prompt, Title, Default,
                               x,
                               y);
                mBox.ActionArriveTimeTick = Environment.TickCount & Int32.MaxValue;
                SIPKeyBoard.Show(mBox.Left, mBox.Top + mBox.Height);
                enuResult = MMIApi.ShowDialogAndChangeFenu(mBox, Frm_MMIMessageBox.InputButton.OKCancel);
                SIPKeyBoard.Hide();
                m_szInputValue = mBox.InputValue;
                m_PasswordChar = '\0';
                return enuResult;
            }
        }

        /// <summary>
        /// Text from the most recent Show; empty before the first call and while a dialog is open.
        /// </summary>
        public static string InputValue { get { return m_szInputValue; } }

        /// <summary>
        /// Applies to the next Show only; '\0' disables masking.
        /// </summary>
        public static void SetPasswordChar(char PasswordChar)
        {
            m_PasswordChar = PasswordChar;
        }

        /// <summary>
        /// Only the key code equal to Keys.F17 OR-ed with Keys.NumPad9 does anything here,
        /// resetting the CNC. It runs on key-down only, after any masking.
        /// </summary>
        private static void GroupFunctionKeyAction(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.F17 | Keys.NumPad9://DUMMY_RESET:
                    Calleno.OpenCNC.Cnc.ResetCNC();
                    break;
            }
        }

        /// <summary>
        /// With masking on, KeyData values 65-90, 48-57 and 96-105 (Keys.A-Z, D0-D9,
        /// NumPad0-NumPad9) are replaced by OemPeriod before the shared handlers see them. KeyData
        /// includes modifier bits, so Shift+A or any other combination falls outside these ranges
        /// and passes through unchanged.
        /// </summary>
        private static void InputBox_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (m_PasswordChar != '\0')
            {
                if (((int)e.KeyData >= 65 && (int)e.KeyData <= 90) ||
                    ((int)e.KeyData >= 48 && (int)e.KeyData <= 57) ||
                    ((int)e.KeyData >= 96 && (int)e.KeyData <= 105))
                {
                    // Reassigning the parameter changes only what the calls below receive; the
                    // event object the form raised is left as it was.
                    e = new System.Windows.Forms.KeyEventArgs(System.Windows.Forms.Keys.OemPeriod);
                }
            }
            // Order: reset-key check first, then the shared capture handler, then the screen-saver
            // callback.
            GroupFunctionKeyAction(e);
            MMIApi.CaptureForm_KeyDown(sender, e);
            if (StopScreenSaver != null) StopScreenSaver();
        }

        /// <summary>
        /// Substitutes keys exactly as InputBox_KeyDown does, so the capture handler sees the same
        /// key on release. It skips the reset check and the screen-saver callback.
        /// </summary>
        private static void InputBox_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (m_PasswordChar != '\0')
            {
                if (((int)e.KeyData >= 65 && (int)e.KeyData <= 90) ||
                   ((int)e.KeyData >= 48 && (int)e.KeyData <= 57) ||
                   ((int)e.KeyData >= 96 && (int)e.KeyData <= 105))
                {
                    e = new System.Windows.Forms.KeyEventArgs(System.Windows.Forms.Keys.OemPeriod);
                }
            }
            MMIApi.CaptureForm_KeyUp(sender, e);
        }

        /// <summary>
        /// Shared by all overloads and both key handlers; the handlers read it while the dialog is
        /// open.
        /// </summary>
        static private char m_PasswordChar = '\0';
        static private string m_szInputValue = String.Empty;
    }
}
