/*
 * Hosts a full-screen browser control that loads one page from the screen resources and keeps it
 * updating only while the screen is visible. On_Init builds and sizes the browser. On_Show
 * registers for page updates, turns refresh on and raises this page's Fenu change. On_Hide undoes
 * both, so the two overrides must stay paired. The constructor only names the screen and registers
 * one action, which switches to this screen.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    class Scr_CallenoWechat : ScreenBase
    {
        /// <summary>
        /// Assigned only in On_Init. The other overrides use it without a null check, so they rely
        /// on On_Init having run first.
        /// </summary>
        OCBrowser m_ocbCallenoWechat;

        #region Public Method

        public Scr_CallenoWechat()
            :
            base()
        {
            CreateSreen();
            InitFenuActionDic();
        }

        #endregion

        #region Protected Method

        /// <summary>
        /// Reverses On_Show, so the hidden page stops receiving update registrations and stops
        /// refreshing.
        /// </summary>
        protected override void On_Hide(Object sender, ActionEventArgs e)
        {
            m_ocbCallenoWechat.UnRegisterPageUpdateInfo();
            m_ocbCallenoWechat.RefreshEnabled = false;
        }

        protected internal override void SetChildFocus()
        {
            m_ocbCallenoWechat.Focus();
        }

        protected override void On_Init()
        {
            m_ocbCallenoWechat  = new OCBrowser();

            AddBrowserControlIntoScreen(m_ocbCallenoWechat);

            m_ocbCallenoWechat.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbCallenoWechat.Location = new System.Drawing.Point(0, 0);
            // Covers the whole screen at the size it has when On_Init runs. Nothing in this class
            // resizes it later.
            m_ocbCallenoWechat.Size = new System.Drawing.Size(this.Width, this.Height);
            m_ocbCallenoWechat.BorderStyle = System.Windows.Forms.BorderStyle.None;

            m_ocbCallenoWechat.LoadPage(Paths.Res.RePath(@"Screen\OnlineService\Brw_OnlineService_SYNWechat.xml"), true);

        }

        protected override void On_Show()
        {
            m_ocbCallenoWechat.RegisterPageUpdateInfo();
            m_ocbCallenoWechat.RefreshEnabled = true;
            RaiseChangeFenu("SYNWechat");
        }

        #endregion
        #region Private Method

        private void CreateSreen()
        {
            ScreenName = "CallenoWechat";
            this.Text = "CallenoWechat";
            // The help key is copied from ScreenName, so ScreenName must be set first.
            m_szHelpFile = ScreenName;
        }

        private void InitFenuActionDic()
        {
            AddAction("DoShowCallenoWechat", DoShowCallenoWechat);
        }

        private void DoShowCallenoWechat(object sender, EventArgs e)
        {
            // Handler for the DoShowCallenoWechat action. It only asks the base to switch to this
            // screen.
            this.RaiseSwitchScreen();
        }

        #endregion
    }
}
