/*
 * Gives a set of overloads that all feed one private Show. That method builds a Frm_MMIMessageBox
 * with buttons, a default button, Esc handling and two function keys, shows it modally through
 * MMIApi, then disposes it. Three spaces are appended to the title, and the padded title is used
 * to look for an open box with the same title. If one is found, no new box opens and Abort is
 * returned. The tick overload arms a shared static timer that later posts WM_CLOSE to the box
 * titled "AutoClosedMessage".
 */
using System;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    public class ShowMessageBox
    {
        /// <summary>
        /// One timer is shared by all auto-closing boxes. Each call overwrites its Interval, so
        /// only one countdown is tracked at a time.
        /// </summary>
        static Timer m_tmrTick = new Timer();
        public static DialogResult Show(string Prompt)
        {
            return Show(Prompt, "MessageBox", Frm_MMIMessageBox.InputButton.OK, Frm_MMIMessageBox.ButtonDefault.Button1, false, 0, Keys.F1, Keys.F2);
        }
        public static DialogResult Show(string Prompt, string Title)
        {
            return Show(Prompt, Title, Frm_MMIMessageBox.InputButton.OK, Frm_MMIMessageBox.ButtonDefault.Button1, false, 0, Keys.F1, Keys.F2);
        }
        public static DialogResult Show(string Prompt, string Title, Frm_MMIMessageBox.InputButton buttons)
        {
            return Show(Prompt, Title, buttons, Frm_MMIMessageBox.ButtonDefault.Button1, false, 0, Keys.F1, Keys.F2);
        }
        public static DialogResult Show(string Prompt, string Title, Frm_MMIMessageBox.InputButton buttons, bool bUseEsc)
        {
            return Show(Prompt, Title, buttons, Frm_MMIMessageBox.ButtonDefault.Button1, bUseEsc, 0, Keys.F1, Keys.F2);
        }
        public static DialogResult Show(string Prompt, string Title, Frm_MMIMessageBox.InputButton buttons, Frm_MMIMessageBox.ButtonDefault nButton)
        {
            return Show(Prompt, Title, buttons, nButton, false, 0, Keys.F1, Keys.F2);
        }
        /// <summary>
        /// nTick becomes the Windows Forms timer interval in milliseconds, so Show("Done", 2000)
        /// closes the box after about 2 s. A value of 0 or less never closes it.
        /// </summary>
        public static void Show(string Prompt, int nTick)
        {
            Show(Prompt, "AutoClosedMessage", Frm_MMIMessageBox.InputButton.None, Frm_MMIMessageBox.ButtonDefault.Button1, false, nTick, Keys.F1, Keys.F2);
        }
        /// <summary>
        /// Accepts only a one-button style, OK or None, and a key within range. Otherwise an error
        /// box is shown instead and its result returned.
        /// </summary>
        public static DialogResult Show(string Prompt, string Title, Frm_MMIMessageBox.InputButton buttons, Keys key1)
        {
            if (GetBtnNumFromStyle(buttons) != 1)
                return Show(ResMap.Lookup("MMI::Common::KeyArgNumIncorrect"), "Error");
            if (isInvalidKey(key1))
                return Show(ResMap.Lookup("MMI::Common::MsgBoxKeyInvalid"), "Error");
            return Show(Prompt, Title, buttons, Frm_MMIMessageBox.ButtonDefault.Button1, false, 0, key1, Keys.F2);
        }
        public static DialogResult Show(string Prompt, string Title, Frm_MMIMessageBox.InputButton buttons, Keys key1, Keys key2)
        {
            if (GetBtnNumFromStyle(buttons) != 2)
                return Show(ResMap.Lookup("MMI::Common::KeyArgNumIncorrect"), "Error");
            // The pair is rejected if either key is out of range or both are the same key.
            if (isInvalidKeyPair(key1, key2))
                return Show(ResMap.Lookup("MMI::Common::MsgBoxKeyInvalid"), "Error");
            return Show(Prompt, Title, buttons, Frm_MMIMessageBox.ButtonDefault.Button1, false, 0, key1, key2);
        }
        public static DialogResult Show(string Prompt, string Title, Frm_MMIMessageBox.InputButton buttons, Frm_MMIMessageBox.ButtonDefault nButton, Keys key1, Keys key2)
        {
            if (GetBtnNumFromStyle(buttons) != 2)
                return Show(ResMap.Lookup("MMI::Common::KeyArgNumIncorrect"), "Error");
            if (isInvalidKeyPair(key1, key2))
                return Show(ResMap.Lookup("MMI::Common::MsgBoxKeyInvalid"), "Error");
            return Show(Prompt, Title, buttons, nButton, false, 0, key1, key2);
        }

        static DialogResult Show(string szPrompt, string szTitle, Frm_MMIMessageBox.InputButton buttons, Frm_MMIMessageBox.ButtonDefault nButton, bool bUseEsc, int nTick, Keys key1, Keys key2)
        {
            // CloseMessageBox searches for "AutoClosedMessage   " with these same three spaces, so
            // the suffix and that literal must stay in step.
            szTitle = szTitle + "   ";
            IntPtr sourcehwnd = WinApi.FindWindow(null, szTitle);
            if (sourcehwnd != IntPtr.Zero)
            {
                // Abort is returned because a window with this exact title already exists.
                return DialogResult.Abort;
            }
            Frm_MMIMessageBox msgbox = new Frm_MMIMessageBox(buttons, nButton, key1, key2);
            msgbox.KeyPreview = true;
            msgbox.KeyDown += new KeyEventHandler(MMIApi.CaptureForm_KeyDown);
            msgbox.KeyUp += new KeyEventHandler(MMIApi.CaptureForm_KeyUp);
            msgbox.SetLayout(szPrompt, szTitle, "");
            msgbox.UseEsc = bUseEsc;
            if (nTick > 0)
            {
                m_tmrTick.Interval = nTick;
                m_tmrTick.Enabled = true;
                // The handler is attached on every tick call and detached only when it fires.
                m_tmrTick.Tick += new EventHandler(m_tmrTick_Tick);
            }

            DialogResult rel = MMIApi.ShowDialogAndChangeFenu(msgbox, buttons);
            msgbox.Dispose();
            return rel;
        }

        /// <summary>
        /// On the tick it closes the box, disables the timer and detaches itself. Detaching with a
        /// new delegate works because delegates compare equal by target and method.
        /// </summary>
        static void m_tmrTick_Tick(object sender, EventArgs e)
        {
            CloseMessageBox("AutoClosedMessage   ");

            m_tmrTick.Enabled = false;
            m_tmrTick.Tick -= new EventHandler(m_tmrTick_Tick);
        }
        static void CloseMessageBox(string szTitle)
        {
            IntPtr hwnd = WinApi.FindWindow(null, szTitle);
            if (hwnd != IntPtr.Zero)
            {
                WinApi.PostMessage(hwnd, WinMsg.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            }
        }
        static bool isInvalidKeyPair(Keys key1, Keys key2)
        {
            if (isInvalidKey(key1) || isInvalidKey(key2)) return true;
            if (key1 == key2) return true;
            return false;
        }
        /// <summary>
        /// The allowed range depends on the key layout: F1–F5 for 5-key, F1–F8 for 8-key or type 2.
        /// If several flags are set, any failing check rejects the key, so the narrowest range
        /// applies. With no flag set, any key passes.
        /// </summary>
        static bool isInvalidKey(Keys key1)
        {
            if (Machine.is5KeyFenu)
            {
                if ((int)key1 < (int)Keys.F1 || (int)key1 > (int)Keys.F5) return true;
            }
            if (Machine.is8KeyFenu)
            {
                if ((int)key1 < (int)Keys.F1 || (int)key1 > (int)Keys.F8) return true;
            }
            if (Machine.isFenuType2)
            {
                if ((int)key1 < (int)Keys.F1 || (int)key1 > (int)Keys.F8) return true;
            }
            return false;
        }
        /// <summary>
        /// Maps a button style to its button count: Empty gives 0, OK and None give 1, and any
        /// other style gives 2.
        /// </summary>
        static int GetBtnNumFromStyle(Frm_MMIMessageBox.InputButton ButtonStyle)
        {
            switch (ButtonStyle)
            {
                case Frm_MMIMessageBox.InputButton.Empty:
                    return 0;
                case Frm_MMIMessageBox.InputButton.OK:
                case Frm_MMIMessageBox.InputButton.None:
                    return 1;
                default:
                    return 2;
            }
        }
    }
}
