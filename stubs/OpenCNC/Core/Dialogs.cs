// Stand-in for the maker's small UI services: MultiInputBox (a modal box with one titled input line per argument) and
// CallenoSIP (the controller's soft input panel; here its state only: shown or hidden, position, current input method (in the CE registry),
// since this machine has a physical keyboard).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Calleno.OpenCNC
{
    public static class MultiInputBox
    {
        /// <summary>The values entered in the last box shown, one per argument.</summary>
        public static List<string> InputValueList = new List<string>();
        /// <summary>Called on each key in the box, so the screen saver stays off while typing.</summary>
        public static Action StopScreenSaver;

        public static DialogResult Show(string szTitle, string szMessage, int nArgsNum, List<string> szTitleList, List<string> szValueList)
        {
            using (Form f = new Form())
            {
                f.Text = szTitle;
                f.FormBorderStyle = FormBorderStyle.FixedDialog;
                f.StartPosition = FormStartPosition.CenterScreen;
                f.MinimizeBox = f.MaximizeBox = false;
                f.KeyPreview = true;
                f.KeyDown += (s, e) => StopScreenSaver?.Invoke();
                f.ClientSize = new Size(360, 80 + 28 * nArgsNum);
                f.Controls.Add(new Label { Text = szMessage, Location = new Point(10, 8), Size = new Size(340, 20) });
                TextBox[] boxes = new TextBox[nArgsNum];
                for (int i = 0; i < nArgsNum; i++)
                {
                    f.Controls.Add(new Label { Text = i < szTitleList.Count ? szTitleList[i] : "", Location = new Point(10, 36 + 28 * i), Size = new Size(140, 20) });
                    boxes[i] = new TextBox { Text = i < szValueList.Count ? szValueList[i] : "", Location = new Point(155, 34 + 28 * i), Size = new Size(195, 20) };
                    f.Controls.Add(boxes[i]);
                }
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(190, 44 + 28 * nArgsNum) };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(275, 44 + 28 * nArgsNum) };
                f.Controls.Add(ok);
                f.Controls.Add(cancel);
                f.AcceptButton = ok;
                f.CancelButton = cancel;
                DialogResult r = f.ShowDialog();
                if (r == DialogResult.OK)
                {
                    InputValueList = new List<string>();
                    foreach (TextBox b in boxes) InputValueList.Add(b.Text.Trim());
                }
                return r;
            }
        }
    }

    public static class CallenoSIP
    {
        static bool m_bShown;
        static Point m_Pos;

        public static void ShowIM(bool bShow) { m_bShown = bShow; }
        /// <summary>Shows a hidden panel and hides a shown one.</summary>
        public static void SwitchIM(bool bSwitch) { m_bShown = !m_bShown; }
        public static void SetIMPos(int nLeft, int nTop) { m_Pos = new Point(nLeft, nTop); }
        /// <summary>Makes the registered input method named "Calleno" the current one (HKCU\ControlPanel\Sip "DefaultIM", as CE keeps it).</summary>
        public static void SetCurrentIMToCalleno()
        {
            using (Microsoft.Win32.RegistryKey clsids = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("CLSID"))
                foreach (string clsid in clsids == null ? new string[0] : clsids.GetSubKeyNames())
                    using (Microsoft.Win32.RegistryKey k = clsids.OpenSubKey(clsid))
                        if (k.OpenSubKey("IsSIPInputMethod") != null && Convert.ToString(k.GetValue("")) == "Calleno")
                            using (Microsoft.Win32.RegistryKey sip = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"ControlPanel\Sip")) sip.SetValue("DefaultIM", clsid);
        }
    }
}
