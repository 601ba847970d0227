/*
 * Popup screen with no close button that shows the reboot hint page from RebootHint.xml in a
 * browser control filling the whole screen. The control is built once in On_Init with refreshing
 * off. Refreshing is switched on in On_Show and off again in On_Hide, so the page only refreshes
 * while the screen is visible.
 */
using System.Windows.Forms;
using System.Drawing;

using Calleno.OpenCNC.Forms;

using Calleno.MMICommon.Tools;
namespace Calleno.MMICommon
{
    class Scr_RebootHint : ScreenBase
    {
        OCBrowser m_ocbRebootHint;

        public Scr_RebootHint()
        {
            ScreenName = "Scr_RebootHint";
            m_szHelpFile = this.ScreenName;
            // The 410 by 320 design size is passed through ReLayout.Size before use.
            this.ClientSize = ReLayout.Size(410, 320);
            this.CloseButtonVisible = false;
            this.SetPopupbase(true);
        }

        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            m_ocbRebootHint.RefreshEnabled = false;
        }

        protected override void On_Init()
        {
            m_ocbRebootHint = new OCBrowser();
            this.AddBrowserControlIntoScreen(m_ocbRebootHint);
            m_ocbRebootHint.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbRebootHint.Location = new Point(0, 0);
            m_ocbRebootHint.Size = new Size(this.Width, this.Height);
            m_ocbRebootHint.BorderStyle = BorderStyle.None;
            m_ocbRebootHint.Text = "OCB_RebootHint";
            string szFile = Paths.Res.RePath("\\Common\\AppData\\RebootHint.xml");
            m_ocbRebootHint.LoadPage(szFile, true);
            m_ocbRebootHint.RefreshEnabled = false;
        }

        protected override void On_Show()
        {
            m_ocbRebootHint.RefreshEnabled = true;
        }
    }
}
