/*
 * Shows the online-service QR codes in a browser page. A fenu action records the user type and
 * starts encoding, and the screen shows an encode page whose loading bar a 200 ms timer grows one
 * pixel per tick. When QRCode raises its finish event, the bitmaps are fetched and a ready flag is
 * set. The timer then runs fast until the bar is full, swaps to the scan page, fills the step
 * captions, shows the first code and changes the fenu. When several codes come back, fenu actions
 * and PageUp/PageDown page through them, and a reset action returns everything to the start state.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using Calleno.OpenCNC;
using Calleno.MMICommon.Tools;
using OcForms = Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    #region Class : Scr_OnlineService

    /// <summary>
    /// Scr_OnlineService
    /// </summary>
    internal class Scr_OnlineService : ScreenBase
    {
        #region Enum of user

        /// <summary>
        /// Selects which encode type is requested and fetched, and which captions FillStepCaption
        /// writes.
        /// </summary>
        private enum EServiceUser
        {
            Wechat,
            Common,
        }

        #endregion ------

        #region Construct

        /// <summary>
        /// Scr_OnlineService.
        /// </summary>
        public Scr_OnlineService()
        {
            CreateSreen();
            InitFenuActionDic();
        }

        #endregion

        #region Public virtual Function

        protected override void On_Hide(object sender, OcForms.ActionEventArgs e)
        {
            // Undoes the registration and refresh turned on by On_Show, and restores the fast keys
            // On_Show disabled.
            m_ocbOnlineService.UnRegisterPageUpdateInfo();
            m_ocbOnlineService.RefreshEnabled = false;

            m_FastKey.Enable();
        }

        protected internal override void On_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.PageDown:
                    // Paging keys act only after an encode has set the multi-code flag; the
                    // senders are unused, so null is passed.
                    if (m_bNeedScanMultiQR)
                    {
                        DoShowNextQR(null, null); 
                    }
                    break;

                case Keys.PageUp:
                    if (m_bNeedScanMultiQR)
                    {
                        DoShowPrevQR(null, null);
                    }
                    break;

                default:
                    break;
            }
        }

        protected internal override void SetChildFocus()
        {
            m_ocbOnlineService.Focus();
        }
        #endregion //

        #region Protected Function

        /// <summary>
        /// Builds the full-screen browser and the stopped 200 ms timer; the picture box starts at
        /// 10 by 10 and takes each bitmap's size later.
        /// </summary>
        protected override void On_Init()
        {
            m_ocbOnlineService = new OcForms.OCBrowser();
            m_tmr200ms = new Timer();

            AddBrowserControlIntoScreen(m_ocbOnlineService);
            m_ocbOnlineService.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbOnlineService.Location = new Point(0, 0);
            m_ocbOnlineService.Size = new Size(this.Width, this.Height);
            m_ocbOnlineService.BorderStyle = BorderStyle.None;

            m_tmr200ms.Interval = 200;
            m_tmr200ms.Enabled = false;
            m_tmr200ms.Tick += new EventHandler(tmr_200ms_Tick);

            m_picServiceQR = new PictureBox();
            m_picServiceQR.Size = new Size(10, 10);
            m_picServiceQR.Location = ReLayout.Point(0, 0);
            m_picServiceQR.SizeMode = PictureBoxSizeMode.Normal;
            this.Controls.Add(m_picServiceQR);

            // Subscribed once here; the handler picks which code list to fetch from
            // m_EServiceUser.
            QRCode.ServiceInfoQRFinish += new EventHandler(QRCode_OnServiceInfoQRFinish);

            m_szBrwQREncodePath = Paths.Res.RePath(@"Screen\OnlineService\Brw_OnlineService_QREncode.xml");
            m_szBrwQRScanPath = Paths.Res.RePath(@"Screen\OnlineService\Brw_OnlineService_QRScan.xml");

            // The encode page is loaded first because the loading-bar widths below are read from
            // its components.
            m_ocbOnlineService.LoadPage(m_szBrwQREncodePath, true);

            m_nLoadbarInitWidth = Num.FastIntParse(m_ocbOnlineService.ComponentProperty["Pan_LoadingBar.Width"]);
            m_nLoadBarTotalWidth = Num.FastIntParse(m_ocbOnlineService.ComponentProperty["Pan_LoadingBackgnd.Width"]);
            // The bar stops 6 pixels short of its background: a 300-wide background gives a bound
            // of 294.
            m_nLoadingBarUpperBound = m_nLoadBarTotalWidth - 6;
            m_nTickCount = m_nLoadbarInitWidth;
        }

        protected override void On_Show()
        {
            // If codes are ready and the timer has finished, the scan page is shown directly;
            // otherwise the encode page is shown and the timer started, with the ServiceInfoEncode
            // fenu the tick handler later looks for.
            if (m_bServiceQRReady && !m_tmr200ms.Enabled)
            {
                m_ocbOnlineService.LoadPage(m_szBrwQRScanPath, true);
                FillStepCaption();
                ShowServiceQR();

                RaiseChangeFenu(m_szOnlineServiceFenu);
            }
            else
            {
                m_ocbOnlineService.LoadPage(m_szBrwQREncodePath, true);

                m_tmr200ms.Enabled = true;
                RaiseChangeFenu("ServiceInfoEncode");
            }

            m_ocbOnlineService.RegisterPageUpdateInfo();
            m_ocbOnlineService.RefreshEnabled = true;

            m_FastKey.Disable();
        }

        #endregion //

        #region Private Function

        private void CreateSreen()
        {
            ScreenName = "OnlineService";
            this.Text = "OnlineService";
            m_szHelpFile = ScreenName;
        }

        private void InitFenuActionDic()
        {
            AddAction("DoShowOnlineServiceWechat", new DoActionHandler(DoShowOnlineServiceWechat));
            AddAction("DoShowOnlineServiceCommon", new DoActionHandler(DoShowOnlineServiceCommon));
            AddAction("DoResetOnlineServiceQR", new DoActionHandler(DoResetOnlineServiceQR));
            AddAction("DoShowNextQR", new DoActionHandler(DoShowNextQR));
            AddAction("DoShowPrevQR", new DoActionHandler(DoShowPrevQR));
        }

        private void DoShowOnlineServiceWechat(object sender, EventArgs e)
        {
            // While an encode is pending or its result is shown, a second request only switches
            // the screen without encoding again; DoResetOnlineServiceQR clears the flag.
            if (m_bServiceProcessing)
            {
                RaiseSwitchScreen();
                return;
            }
            m_bServiceProcessing = true;

            QRCode.Action.Encode(QRCode.EEncodeType.OnlineServiceWechat);

            // Read by the finish handler and by FillStepCaption.
            m_EServiceUser = EServiceUser.Wechat;

            RaiseSwitchScreen();
        }

        private void DoShowOnlineServiceCommon(object sender, EventArgs e)
        {
            if (m_bServiceProcessing)
            {
                RaiseSwitchScreen();
                return;
            }
            m_bServiceProcessing = true;

            QRCode.Action.Encode(QRCode.EEncodeType.OnlineServiceCommon);

            m_EServiceUser = EServiceUser.Common;

            RaiseSwitchScreen();
        }

        private void DoResetOnlineServiceQR(object sender, EventArgs e)
        {
            m_bServiceQRReady = false;

            // Before On_Init has created the timer, only the ready flag is cleared.
            if (m_tmr200ms == null)
            {
                return;
            }

            m_tmr200ms.Enabled = false;
            // Puts the loading bar back to its initial width so the next encode animates from the
            // start.
            m_nTickCount = m_nLoadbarInitWidth;
            m_ocbOnlineService.ComponentProperty["Pan_LoadingBar.Width"] = m_nTickCount.ToString();

            // Sends the picture behind the browser so the old code is hidden.
            m_picServiceQR.SendToBack();

            m_nCurQRPage = 1;

            m_bServiceProcessing = false;
        }

        private void QRCode_OnServiceInfoQRFinish(object sender, EventArgs e)
        {
            // If no show action has run, m_EServiceUser holds its default, Wechat.
            switch (m_EServiceUser)
            {
                case EServiceUser.Wechat:
                    m_bmpServiceQRList = QRCode.Action.GetQRCode(QRCode.EEncodeType.OnlineServiceWechat);
                    break;

                case EServiceUser.Common:
                    m_bmpServiceQRList = QRCode.Action.GetQRCode(QRCode.EEncodeType.OnlineServiceCommon);
                    break;
            }

            m_bServiceQRReady = true;
            // A count of one selects the single-code fenu; any other count, zero included, selects
            // the two-code fenu and turns on paging.
            if (m_bmpServiceQRList.Count == 1)
            {
                m_szOnlineServiceFenu = "OnlineService";
            }
            else
            {
                m_szOnlineServiceFenu = "OnlineService2QR";
                m_bNeedScanMultiQR = true;
            }
        }

        private void DoShowNextQR(object sender, EventArgs e)
        {
            // Clamped at the last page: on page 3 of 3 the page stays 3 and the same code is
            // redrawn.
            if (m_nCurQRPage < m_bmpServiceQRList.Count)
            {
                m_nCurQRPage++;
            }
            ShowServiceQR();
        }

        private void DoShowPrevQR(object sender, EventArgs e)
        {
            // Never goes below page 1; the code is redrawn either way.
            if (m_nCurQRPage > 1)
            {
                m_nCurQRPage--;
            }
            ShowServiceQR();
        }

        private void tmr_200ms_Tick(object sender, EventArgs e)
        {
            // Each tick widens the bar by one pixel until the bound; the count keeps rising past
            // it while the bar stays full.
            m_nTickCount++;

            if (m_nTickCount <= m_nLoadingBarUpperBound)
            {
                m_ocbOnlineService.ComponentProperty["Pan_LoadingBar.Width"] = m_nTickCount.ToString();
            }

            #region Check if the QRCode ready

            if (!m_bServiceQRReady)
            {
                return;
            }
            
            // Once codes are ready the interval drops to 1 ms so the bar fills quickly. If
            // readiness came after the bar was already full, the count is above the bound and the
            // next lines finish at once.
            m_tmr200ms.Interval = 1;

            if (m_nTickCount <= m_nLoadingBarUpperBound)
            {
                return;
            }

            #endregion //

            // Finishing restores the stopped timer, the 200 ms interval and the initial bar width,
            // ready for the next encode.
            m_tmr200ms.Enabled = false;
            m_tmr200ms.Interval = 200;
            m_ocbOnlineService.ComponentProperty["Pan_LoadingBar.Width"] = m_nLoadbarInitWidth.ToString();
            m_nTickCount = m_nLoadbarInitWidth;

            // Swaps to the scan page only if the encode page is still loaded.
            if (m_ocbOnlineService.PageName.StartsWith("OnlineService_Encode"))
            {
                m_ocbOnlineService.LoadPage(m_szBrwQRScanPath, true);

                FillStepCaption();
                ShowServiceQR();
            }

            // Changes the fenu only while the encode fenu is still active, leaving any other fenu
            // alone.
            if (Sys.Fenubar.ActiveFenu.StartsWith("ServiceInfoEncode"))
            {
                RaiseChangeFenu(m_szOnlineServiceFenu);
            }
        }

        private void FillStepCaption()
        {
            // Wechat shows four steps and blanks the recommended-app labels with border style 0;
            // the other user shows three steps, blanks step 4 and fills those labels with border
            // style 2.
            if (m_EServiceUser == EServiceUser.Wechat)
            {
                m_ocbOnlineService.ComponentProperty["Lab_QRScanTitle.Caption"] = ResMap.Lookup("Browser::OnlineService::Caption::Lab_WechatQRScanTitle");

                m_ocbOnlineService.ComponentProperty["Step1.Caption"] = ResMap.Lookup("Browser::OnlineService::Caption::WechatStep1");
                m_ocbOnlineService.ComponentProperty["Step2.Caption"] = ResMap.Lookup("Browser::OnlineService::Caption::WechatStep2");
                m_ocbOnlineService.ComponentProperty["Step3.Caption"] = ResMap.Lookup("Browser::OnlineService::Caption::WechatStep3");
                m_ocbOnlineService.ComponentProperty["Step4.Caption"] = ResMap.Lookup("Browser::OnlineService::Caption::WechatStep4");

                m_ocbOnlineService.ComponentProperty["Lab_RecApp.BorderStyle"] = "0";
                m_ocbOnlineService.ComponentProperty["Lab_RecApp.Caption"] = "";
                m_ocbOnlineService.ComponentProperty["Lab_RecApp1.Caption"] = "";
                m_ocbOnlineService.ComponentProperty["Lab_RecApp2.Caption"] = "";
                m_ocbOnlineService.ComponentProperty["Lab_RecApp3.Caption"] = "";
            }
            else
            {
                m_ocbOnlineService.ComponentProperty["Lab_QRScanTitle.Caption"] = ResMap.Lookup("Browser::OnlineService::Caption::Lab_CommonQRScanTitle");

                m_ocbOnlineService.ComponentProperty["Step1.Caption"] = ResMap.Lookup("Browser::OnlineService::Caption::CommonStep1");
                m_ocbOnlineService.ComponentProperty["Step2.Caption"] = ResMap.Lookup("Browser::OnlineService::Caption::CommonStep2");
                m_ocbOnlineService.ComponentProperty["Step3.Caption"] = ResMap.Lookup("Browser::OnlineService::Caption::CommonStep3");
                m_ocbOnlineService.ComponentProperty["Step4.Caption"] = "";

                m_ocbOnlineService.ComponentProperty["Lab_RecApp.BorderStyle"] = "2";
                m_ocbOnlineService.ComponentProperty["Lab_RecApp.Caption"] = ResMap.Lookup("Browser::OnlineService::Caption::Lab_RecApp");
                m_ocbOnlineService.ComponentProperty["Lab_RecApp1.Caption"] = ResMap.Lookup("Browser::OnlineService::Caption::Lab_RecApp1");
                m_ocbOnlineService.ComponentProperty["Lab_RecApp2.Caption"] = ResMap.Lookup("Browser::OnlineService::Caption::Lab_RecApp2");
                m_ocbOnlineService.ComponentProperty["Lab_RecApp3.Caption"] = ResMap.Lookup("Browser::OnlineService::Caption::Lab_RecApp3");
            }
        }

        private void ShowServiceQR()
        {
            // Returns while the list is empty, as before any encode finishes, so the indexing
            // below is never reached with no bitmap.
            if (m_bmpServiceQRList.Count == 0)
            {
                return;
            }

            // m_nCurQRPage is 1-based, hence the minus one.
            m_picServiceQR.Width = m_bmpServiceQRList[m_nCurQRPage-1].Width;
            m_picServiceQR.Height = m_bmpServiceQRList[m_nCurQRPage-1].Height;
            m_picServiceQR.Image = m_bmpServiceQRList[m_nCurQRPage-1];
            // Centres the bitmap on layout point (610, 264): a 200 by 200 code is placed at (510,
            // 164) before ReLayout converts it.
            m_picServiceQR.Location = ReLayout.Point((610 - m_bmpServiceQRList[m_nCurQRPage-1].Width / 2),
                                                     (264 - m_bmpServiceQRList[m_nCurQRPage-1].Height / 2));

            #region Enable fenu button

            // With a single code the first branch applies, so Prev is disabled and Next enabled.
            if (m_nCurQRPage == 1)
            {
                SetFenuButton("PrevQR", EBtn.Disable);
                SetFenuButton("NextQR", EBtn.Enable);
            }
            else if (m_nCurQRPage == m_bmpServiceQRList.Count)
            {
                SetFenuButton("PrevQR", EBtn.Enable);
                SetFenuButton("NextQR", EBtn.Disable);
            }
            else
            {
                SetFenuButton("PrevQR", EBtn.Enable);
                SetFenuButton("NextQR", EBtn.Enable);
            }

            #endregion //

            // On the encode page the picture is left behind the browser; it is raised with its
            // page label only once the scan page is loaded.
            if (m_ocbOnlineService.PageName.StartsWith("OnlineService_QRScan"))
            {
                m_picServiceQR.Update();
                m_picServiceQR.BringToFront();
                ShowPageNo();
            }
        }

        private void ShowPageNo()
        {
            // Default text used when only one code is shown.
            string szPageNo = ("[ 1 / 1 ]");

            // Several codes get a red page label such as [ 2 / 3 ]; a single code gets a black [ 1
            // / 1 ].
            if (m_bNeedScanMultiQR)
            {
                szPageNo = ("[ " + m_nCurQRPage.ToString()
                          + " / " + m_bmpServiceQRList.Count.ToString() + " ]");

                m_ocbOnlineService.ComponentProperty["Lab_PageNo.Caption"] = szPageNo;
                m_ocbOnlineService.ComponentProperty["Lab_PageNo.ForeColor"] = "255,0,0";
            }
            else
            {
                m_ocbOnlineService.ComponentProperty["Lab_PageNo.Caption"] = szPageNo;
                m_ocbOnlineService.ComponentProperty["Lab_PageNo.ForeColor"] = "0,0,0";
            }

            string szLabWidth = m_ocbOnlineService.ComponentProperty["Lab_PageNo.Width"];
            string szLabHeight = m_ocbOnlineService.ComponentProperty["Lab_PageNo.Height"];

            // Centres the label under the picture: picture left 510, width 200 and label width 80
            // give left 570; its top is half a label height below the picture's bottom.
            int nLeft = m_picServiceQR.Left + (m_picServiceQR.Width / 2) - (Num.IntParse(szLabWidth) / 2);
            int nTop = m_picServiceQR.Top + m_picServiceQR.Height + (Num.IntParse(szLabHeight) / 2);

            m_ocbOnlineService.ComponentProperty["Lab_PageNo.Left"] = nLeft.ToString();
            m_ocbOnlineService.ComponentProperty["Lab_PageNo.Top"] = nTop.ToString();
        }

        #endregion //

        #region Variable Zone

        /// <summary>
        /// Set by the two show actions; decides the fetched list and the captions.
        /// </summary>
        private EServiceUser m_EServiceUser;

        /// <summary>
        /// Online service functions.
        /// </summary>
        private OcForms.OCBrowser m_ocbOnlineService;
        private Timer m_tmr200ms;
        private PictureBox m_picServiceQR;
        /// <summary>
        /// Starts empty and is replaced by the finish handler with the fetched bitmaps.
        /// </summary>
        private List<Bitmap> m_bmpServiceQRList = new List<Bitmap>();

        /// <summary>
        /// Set by the finish handler and cleared by reset; with the timer stopped it lets On_Show
        /// skip straight to the scan page.
        /// </summary>
        private bool m_bServiceQRReady;
        private bool m_bServiceProcessing;
        /// <summary>
        /// Set when the fetched list has other than one code; enables the paging keys and the red
        /// page label.
        /// </summary>
        private bool m_bNeedScanMultiQR;

        private int m_nLoadbarInitWidth;
        private int m_nLoadBarTotalWidth;
        /// <summary>
        /// Current loading-bar width in pixels, advanced by one each timer tick.
        /// </summary>
        private int m_nTickCount;
        private int m_nLoadingBarUpperBound;

        private string m_szBrwQREncodePath = "";
        private string m_szBrwQRScanPath = "";
        private string m_szOnlineServiceFenu = "OnlineService";

        private int m_nCurQRPage = 1;


        /// <summary>
        /// Fast keys are disabled while the screen is shown and re-enabled on hide.
        /// </summary>
        private Machine.KeyBoard.FastKey m_FastKey = Machine.KeyBoard.FastKey.GetFastKey();
        #endregion //
    }

    #endregion
}
