/*
 * Shows a help page in a modal browser form, with layout and cursor positions scaled by the
 * ReLayout stretch factors. HelpBox.Show builds a Frm_Help, subscribes the shared MMIApi key
 * handlers plus its own reset handler, navigates to the help file, then blocks in ShowDialog and
 * disposes the form. Frm_Help picks the file from the locale help folder or the Common help
 * folder, and on WinCE clicks its own window once the page loads. Parameter 3251 read at
 * construction decides whether the cursor is hidden and later moved.
 */
using System.Windows.Forms;
using System;


using System.Drawing;
using System.IO;

using static Calleno.MMICommon.ScreenBase;

using Calleno.MMICommon.Tools;
using static Calleno.MMICommon.Paths;
using Calleno.OpenCNC;


namespace Calleno.MMICommon
{
    public class HelpBox
    {
        internal static DialogResult Show(CncHelpEventArgs HelpPath)
        {
            // Navigation happens before ShowDialog, so the page starts loading while the form is
            // still hidden.
            Frm_Help tHelpFile = new Frm_Help();
            tHelpFile.KeyPreview = true;
            tHelpFile.KeyDown += new KeyEventHandler(MMIApi.CaptureForm_KeyDown);
            tHelpFile.KeyDown += new KeyEventHandler(m_HelpBox_KeyDown);
            tHelpFile.KeyUp += new KeyEventHandler(MMIApi.CaptureForm_KeyUp);
            tHelpFile.HelpNavigate(HelpPath);
            // Uses the same scaled point (750, 70) that Help_Browser_DocumentCompleted clicks on
            // WinCE.
            WinApi.SetCursorPos((int)(750 * ReLayout.HStretch), (int)(70*ReLayout.VStretch));
            DialogResult tDialogResult = tHelpFile.ShowDialog();
            // The result is read before Dispose, so the caller still gets it after the form is
            // gone.
            tHelpFile.Dispose();
            
            return tDialogResult;
        }

        static void m_HelpBox_KeyDown(object sender, KeyEventArgs e)
        {
            GroupFunctionKeyAction(e);
        }

        static void GroupFunctionKeyAction(KeyEventArgs e)
        {
            // Only the key code equal to the case value resets the CNC; every other key returns
            // with nothing done.
            switch (e.KeyCode)
            {
                case (Keys.NumPad9 | Keys.F17):
                    Cnc.ResetCNC();
                    break;
                default:
                    return;

            }
        }
    }

    public class Frm_Help : Form
    {

        private double m_HStretch;
        private double m_VStretch;


        private System.Windows.Forms.WebBrowser Help_Browser;

        /// <summary>
        /// Read once when the form is built, so a later change to parameter 3251 does not affect
        /// this form.
        /// </summary>
        private int m_nPr3251 = Cnc.Param[3251];

        public Frm_Help()
            : base()
        {
            CreateScreen();
        }
        internal void HelpNavigate(CncHelpEventArgs HelpPath)
        {
            string tFilePath = "";

            // Only the last backslash-separated segment of the locale directory is used. For
            // example, "Lang\\de" gives "de", so the file is looked up under "de\\Help\\".
            string[] Locale_Dir = ResMap.LocaleDirectory.Split('\\');

            if (System.IO.File.Exists(Res.RePath(Locale_Dir[Locale_Dir.Length - 1] + "\\Help\\" + HelpPath.HelpFile)))
            {
                // With a section, it is added as a "#" fragment so the browser jumps to that
                // anchor.
                if (HelpPath.HelpSection.Length == 0)
                    tFilePath = "file:\\\\" + Res.RePath(Locale_Dir[Locale_Dir.Length - 1] + "\\Help\\" + HelpPath.HelpFile);
                else
                    tFilePath = "file:\\\\" + Res.RePath(Locale_Dir[Locale_Dir.Length - 1] + "\\Help\\" + HelpPath.HelpFile) + "#" + HelpPath.HelpSection;
            }
            else
            {
                if (System.IO.File.Exists(Res.RePath("\\Common\\Help\\" + HelpPath.HelpFile)))
                {
                    if (HelpPath.HelpSection.Length == 0)
                        tFilePath = "file:\\\\" + Res.RePath("Common\\Help\\" + HelpPath.HelpFile);
                    else
                        tFilePath = "file:\\\\" + Res.RePath("Common\\Help\\" + HelpPath.HelpFile) + "#" + HelpPath.HelpSection;
                }
            }

            // If neither file exists, tFilePath stays empty. new Uri("") then throws, and the
            // catch below shows the message in place of a page.
            this.Text = "Cnc Help " + tFilePath;
            try
            {
                Help_Browser.Navigate(new Uri(tFilePath));

            }
            catch (Exception ex)
            {
                Help_Browser.DocumentText = ex.Message + " " + tFilePath + " not found!";
            }
        }
        protected override void Dispose(bool disposing)
        {
            // The browser is disposed before the form's own disposal runs.
            Help_Browser.Dispose();
            base.Dispose(disposing);
        }
        protected override void OnClosed(EventArgs e)
        {
            // The cursor goes to the corner on close unless parameter 3251 is 9.
            if (m_nPr3251 != 9)
            {
                WinApi.SetCursorPos(0, 0);
            }
            base.OnClosed(e);
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // base.OnKeyDown raises KeyDown, so if any subscriber marks the key handled, Escape
            // does not close the form.
            if (e.Handled == false)
            {
                if (e.KeyCode == Keys.Escape)
                {
                    this.DialogResult = DialogResult.OK;
                    this.Close();
                }
            }
        }

        private void CreateScreen()
        {

			m_HStretch = ReLayout.HStretch;
			m_VStretch = ReLayout.VStretch;

            Help_Browser = new System.Windows.Forms.WebBrowser();
            Help_Browser.Dock = System.Windows.Forms.DockStyle.Fill;
            Help_Browser.Location = new System.Drawing.Point(1, 1);
            Help_Browser.Name = "Help_Browser";
            Help_Browser.TabIndex = 0;
            Help_Browser.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(Help_Browser_DocumentCompleted);

			// The 35,40 position and 724x450 client size are base values multiplied by the stretch
			// factors. For example, an HStretch of 2 gives a width of 1448.
			this.Location = new System.Drawing.Point((int)(35 * m_HStretch), (int)(40 * m_VStretch));
			this.ClientSize = new System.Drawing.Size((int)(724 * m_HStretch), (int)(450 * m_VStretch));
            this.Controls.Add(this.Help_Browser);
            this.KeyPreview = true;
            this.Text = "Cnc Help";
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Frm_Help";
            
        }

        private void Help_Browser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            Help_Browser.Location = new System.Drawing.Point(0, 0);

            // On WinCE, it presses and releases the left button at the scaled point, then hides
            // the cursor unless parameter 3251 is 9.
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                WinApi.SetCursorPos((int)(750 * m_HStretch), (int)(70 * m_VStretch));
                WinApi.mouse_event(WinApi.MEF_LEFTDOWN, 0, 0, 0, new IntPtr());
                WinApi.mouse_event(WinApi.MEF_LEFTUP, 0, 0, 0, new IntPtr());

                if (m_nPr3251 != 9)
                {
                    Cursor.Hide();
                }
            }
        }
    }
}
