/*
 * Screen that shows load and values for eight spindles on an XML page, refreshed every 300 ms
 * while visible. The constructor sets only size and names. On_Init builds the browser and timer,
 * picks the layout and reveals the load widgets. On_Show starts the timer and page updates, and
 * On_Hide stops both. Each tick writes LoadingRate and GetSpindelVal results into component
 * properties named by spindle number 1 to 8.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    class Scr_SpindleInfo : ScreenBase
    {
        #region Controls
        private OCBrowser m_ocbSpindleInfo;
        private Timer m_tmr_300ms;
        #endregion

        #region Initialization
        public Scr_SpindleInfo()
        {
            CreateScreen();
        }

        protected override void On_Init()
        {
            m_ocbSpindleInfo = new OCBrowser();
            m_tmr_300ms = new Timer();

            m_tmr_300ms.Interval = 300;
            m_tmr_300ms.Enabled = false;
            m_tmr_300ms.Tick += new EventHandler(m_tmr_300ms_Tick);

            AddBrowserControlIntoScreen(m_ocbSpindleInfo);
            m_ocbSpindleInfo.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbSpindleInfo.Location = new System.Drawing.Point(0, 0);
            m_ocbSpindleInfo.Size = new System.Drawing.Size(this.Width, this.Height);
            m_ocbSpindleInfo.BorderStyle = BorderStyle.None;
            m_ocbSpindleInfo.RefreshEnabled = false;
            m_ocbSpindleInfo.XmlDefaultSize = m_ocbSpindleInfo.Size;

            String strFilePath = "Common\\AppData\\SpindleInfo.xml";

            // More than six enabled spindles switch to the eight-spindle layout; six or fewer use
            // the default page.
            if (Machine.CncEnabledSpds > 6)
            {
                strFilePath = "Common\\AppData\\SpindleInfo8Spd.xml";
            }

            m_ocbSpindleInfo.LoadPage(Paths.Res.RePath(strFilePath), true);

            // On serial-servo machines, the load meter, load display and percent label of spindle
            // i+1 become visible only when AxisSpindle[i] lies between 0 and Axis19. For example,
            // i=0 sets Met_S1Loading.Visible.
            if (Machine.isSerialServo)
            {
                for (int i = 0; i < 8; i++)
                {
                    string strTmp = (i + 1).ToString();
                    if (Machine.Param.AxisSpindle[i] >= 0 && Machine.Param.AxisSpindle[i] <= (int)OpAxis.Axis19)
                    {
                        m_ocbSpindleInfo.ComponentProperty["Met_S" + strTmp + "Loading.Visible"] = "True";
                        m_ocbSpindleInfo.ComponentProperty["Dis_S" + strTmp + "Loading.Visible"] = "True";
                        m_ocbSpindleInfo.ComponentProperty["Lab_S" + strTmp + "Percent.Visible"] = "True";
                    }
                }//for
            }
        }
        #endregion

        #region Protected Method
        protected override void On_Hide(Object sender, ActionEventArgs e)
        {
            // Reverses On_Show step for step, so no tick or page update runs while the screen is
            // hidden.
            m_tmr_300ms.Enabled = false;
            m_ocbSpindleInfo.UnRegisterPageUpdateInfo();
            m_ocbSpindleInfo.RefreshEnabled = false;
        }

        protected override void On_Show()
        {
            m_tmr_300ms.Enabled = true;
            m_ocbSpindleInfo.Focus();
            m_ocbSpindleInfo.RegisterPageUpdateInfo();
            m_ocbSpindleInfo.RefreshEnabled = true;
        }

        protected override void OnResize(EventArgs e)
        {
            Rectangle clientRect = this.GetClientRect();
            // The browser is created in On_Init rather than the constructor, so a resize before
            // then skips it.
            if (m_ocbSpindleInfo != null)
            {
                m_ocbSpindleInfo.Location = new System.Drawing.Point(0, 0);
                m_ocbSpindleInfo.Size = new System.Drawing.Size(clientRect.Width, clientRect.Height);
            }

            base.OnResize(e);
        }

        protected internal override void On_KeyDown(Object sender, KeyEventArgs e)
        {
            // Every key reaches a bare break and the base handler is not called, so this screen
            // acts on no key.
            switch (e.KeyCode)
            {
                case Keys.Escape:
                    break;
                case Keys.Prior:
                    break;
                case Keys.Next:
                    break;
                default:
                    break;
            }
        }

        protected internal override void SetChildFocus()
        {
            m_ocbSpindleInfo.Focus();
        }
        #endregion

        #region Private Method
        void m_tmr_300ms_Tick(object sender, EventArgs e)
        {
            RefershSpindelInfo();
        }

        private void CreateScreen()
        {
            this.ClientSize = Tools.ReLayout.Size(724, 410);
            this.ScreenName = "SpindleInfo";
            // The help file key is the screen name, SpindleInfo.
            m_szHelpFile = this.ScreenName;
        }

        private void RefershSpindelInfo()
        {
            // GetSpindelVal must return at least eight values, since indices 0 to 7 are read. For
            // i=0 the load goes to Dis_S1Loading.Caption and Met_S1Loading.MeterValue, and the
            // value goes to Lab_SpdOverrideStatus1.Caption.
            Int64[] nSpds;
            nSpds = Machine.Spindle.GetSpindelVal();
            for (int i = 0; i < 8; i++)
            {
                int nload = Machine.Spindle.LoadingRate(i);
                m_ocbSpindleInfo.ComponentProperty["Dis_S" + (i + 1).ToString() + "Loading.Caption"] = nload.ToString();
                m_ocbSpindleInfo.ComponentProperty["Met_S" + (i + 1).ToString() + "Loading.MeterValue"] = nload.ToString();
                m_ocbSpindleInfo.ComponentProperty["Lab_SpdOverrideStatus" + (i + 1).ToString() + ".Caption"] = nSpds[i].ToString();
            }
        }
        #endregion

    }//classs
}
