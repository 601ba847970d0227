/*
 * Hosts one full-size browser page where the user picks an online-service user type, then turns
 * that pick into a screen change. Focus changes on radio components update the remembered
 * selection, and the select action raises one of two browser actions depending on that selection's
 * prefix. While the screen is shown, page updates are registered and fast keys are disabled;
 * hiding undoes both. The fenu that is active when the screen opens is saved so the done action
 * can return to it.
 */
using FastKey = Calleno.MMICommon.Machine.KeyBoard.FastKey;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using System.Drawing;
using System.Windows.Forms;
namespace Calleno.MMICommon
{
    internal class Scr_ServiceUser : ScreenBase
    {
        private OCBrowser m_ocbServiceUser;
        /// <summary>
        /// Name of the remembered radio component. It starts at the Wechat option and keeps its
        /// value across hides, so On_Show re-selects the last choice.
        /// </summary>
        private string m_szSelectUserName = "UserType.RB_WechatUser";
        private string m_szPreFenu = "";
        private FastKey m_FastKey = FastKey.GetFastKey();
        
        public Scr_ServiceUser()
        {
            CreateSreen();
            InitFenuActionDic();
        }

        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            m_ocbServiceUser.UnRegisterPageUpdateInfo();
            m_ocbServiceUser.RefreshEnabled = false;
            m_FastKey.Enable();
        }
        protected internal override void SetChildFocus()
        {
            m_ocbServiceUser.Focus();
        }
        protected override void On_Init()
        {
            m_ocbServiceUser = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbServiceUser);
            m_ocbServiceUser.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbServiceUser.Location = new Point(0, 0);
            m_ocbServiceUser.Size = new Size(Width, Height);
            m_ocbServiceUser.BorderStyle = BorderStyle.None;
            m_ocbServiceUser.OnFocusChanged += OCB_ServiceUser_OnFocusChanged;
            m_ocbServiceUser.LoadPage(Paths.Res.RePath(@"Screen\OnlineService\Brw_OnlineService_User.xml"), true);
        }
        protected override void On_Show()
        {
            m_ocbServiceUser.RegisterPageUpdateInfo();
            m_ocbServiceUser.RefreshEnabled = true;

            m_ocbServiceUser.ComponentProperty[m_szSelectUserName + ".select"] = "True";
            // Fast keys stay off while this page takes input and are turned back on in On_Hide.
            m_FastKey.Disable();
            
        }
        private void CreateSreen()
        {
            ScreenName = "ServiceUser";
            Text = "ServiceUser";
            m_szHelpFile = ScreenName;
        }
        private void InitFenuActionDic()
        {
            AddAction("DoShowServiceUser", new DoActionHandler(DoShowServiceUser));
            AddAction("DoSelectServiceUser", new DoActionHandler(DoSelectServiceUser));
            AddAction("DoOnlineServiceDone", new DoActionHandler(DoOnlineServiceDone));
        }

        private void OCB_ServiceUser_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            string strPeekName = e.ComponentName;

            // Only components under the UserType radio prefix change the selection; focus on
            // anything else is ignored.
            if (!strPeekName.StartsWith("UserType.RB_"))
            {
                return;
            }

            m_szSelectUserName = strPeekName;

            string szName = strPeekName + ".Select";
            m_ocbServiceUser.ComponentProperty[szName] = "True";
        }
        private void DoShowServiceUser(object sender, System.EventArgs e)
        {
            // Captured before the switch so DoOnlineServiceDone can send the fenubar back to it.
            m_szPreFenu = Sys.Fenubar.ActiveFenu;
            RaiseSwitchScreen();
        }
        private void DoSelectServiceUser(object sender, System.EventArgs e)
        {
            // Matched by prefix. If the remembered name fits neither option, no action is raised.
            if (m_szSelectUserName.StartsWith("UserType.RB_WechatUser"))
            {
                RaiseBrowserAction(this, new ActionEventArgs("DoShowCallenoWechat"));
            }
            else if (m_szSelectUserName.StartsWith("UserType.RB_CommonUser"))
            {
                RaiseBrowserAction(this, new ActionEventArgs("DoShowOnlineServiceCommon"));
            }
        }
        private void DoOnlineServiceDone(object sender, System.EventArgs e)
        {
            RaiseChangeFenu(m_szPreFenu);
        }
    }
}
