/*
 * About screen that fills a browser page with product, version, hardware and platform details, and
 * turns its function-bar button orange as a warning. On_Init creates the browser once and fills
 * every label. On_Show first recolors the button, which sets m_bShowHint, then fills the hint
 * labels from that flag, and only then registers page updates and enables refresh; On_Hide undoes
 * those last two steps. The two function-bar actions either switch to this screen or return to the
 * previous one.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.Install_Backup;

namespace Calleno.MMICommon
{
    // 系統資訊
    class Scr_About : ScreenBase
    {
        public Scr_About()
        {
            // CreateScreen must run before the actions are added; it sets ScreenName, which
            // m_szHelpFile copies.
            CreateScreen();
            InitFenuActionDic();
        }

        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            // Mirrors the end of On_Show, so the page stops refreshing while the screen is hidden.
            m_ocbAbout.UnRegisterPageUpdateInfo();
            m_ocbAbout.RefreshEnabled = false;
        }

        protected override void On_Init()
        {
            m_ocbAbout = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbAbout);
            m_ocbAbout.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbAbout.Location = new System.Drawing.Point(0, 0);
            m_ocbAbout.Size = new System.Drawing.Size(this.Width, this.Height);
            m_ocbAbout.BorderStyle = BorderStyle.Fixed3D;
            m_ocbAbout.BackColor = System.Drawing.Color.White;
            // Refresh stays off until On_Show turns it on.
            m_ocbAbout.RefreshEnabled = false;
            // The font size scales with the screen, e.g. a stretch of 1.5 gives 12 × 1.5 = 18
            // points.
            m_ocbAbout.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12 * (float)MMIConfig.ScreenStretch, System.Drawing.FontStyle.Regular);

            // Any exception is swallowed, so labels after the failing step keep whatever the page
            // file gave them.
            try
            {
                m_ocbAbout.LoadPage(Paths.Res.RePath(@"Screen\About\Brw_CncAbout_Main.xml"), true);
                m_ocbAbout.ComponentProperty["Lab_SystemNameValue.Caption"] = ResMap.Lookup("ABOUT::ProductType") + "_" + Ver.Kernel();
                m_ocbAbout.ComponentProperty["Lab_MMIVerValue.Caption"] = Ver.Client();
                m_ocbAbout.ComponentProperty["Lab_KernelVerValue.Caption"] = Ver.Kernel();
                m_ocbAbout.ComponentProperty["Lab_CPUBoardInfo.Caption"] = Cnc.Hardware.MainBoardPlatformName;
                m_ocbAbout.ComponentProperty["Lab_CNCSerialNoInfo.Caption"] = Cnc.OptionProtect.SerialNo;
                // On a machine that is not serial servo, the axes string is empty, so the caption
                // ends in a bare dot, e.g. "alias.".
                m_ocbAbout.ComponentProperty["Lab_CNCModelInfo.Caption"] = String.Format("{0}.{1}", Machine.GetModelAliasName(), GetEnabledAxesNumString());
                m_ocbAbout.ComponentProperty["Lab_MachineTypeInfo.Caption"] = Cnc.OptionProtect.Machine;

                // PlatformID values Win32S, Win32Windows and Win32NT all sort at or below Win32NT,
                // so every desktop Windows family shows "Win32".
                if (Environment.OSVersion.Platform <= PlatformID.Win32NT)
                    m_ocbAbout.ComponentProperty["Lab_PlatFormVer.Caption"] = "Win32";
                else if (Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    // CE 6 and later show the generic name; older versions show the number, e.g.
                    // version 5 gives "CE5".
                    if (6 <=Tools.WinOS.Ver)
                        m_ocbAbout.ComponentProperty["Lab_PlatFormVer.Caption"] = "Windows CE";
                    else
                        m_ocbAbout.ComponentProperty["Lab_PlatFormVer.Caption"] = "CE" + Tools.WinOS.Ver;
                }
                else
                    m_ocbAbout.ComponentProperty["Lab_PlatFormVer.Caption"] = Environment.OSVersion.Platform.ToString();

                m_ocbAbout.ComponentProperty["Lab_ImageVerValue.Caption"] = Platform.NKVer.Text;

                int nBLVer = 0;
                // Only S_NOSUPPORT gives "Not Define"; any other status, failures included, goes
                // on to decode nBLVer.
                if (PlatformAPI.GetBLVersion(ref nBLVer) == PlatformApiEnum.PAPI_STATUS.S_NOSUPPORT)
                {
                    m_ocbAbout.ComponentProperty["Lab_BLVerValue.Caption"] = "Not Define";
                }
                else
                {
                    // Bits 16–23, 8–15 and 0–7 form the three parts, and the top byte is ignored,
                    // e.g. 0x00010203 gives "1.2.3".
                    int nDot1 = (nBLVer & 0x00FF0000) >> 16;
                    int nDot2 = (nBLVer & 0x0000FF00) >> 8;
                    int nDot3 = (nBLVer & 0x000000FF);
                    m_ocbAbout.ComponentProperty["Lab_BLVerValue.Caption"] = String.Format("{0}.{1}.{2}", nDot1, nDot2, nDot3);
                }
            }
            catch { }
        }

        protected override void On_Show()
        {
            // Must come before UpdateHintStatus, because it is what sets m_bShowHint.
            UpdateButtonStatus();
            UpdateHintStatus();
            m_ocbAbout.RegisterPageUpdateInfo();
            m_ocbAbout.RefreshEnabled = true;
            m_ocbAbout.Focus();
        }

        private void CreateScreen()
        {
            base.ScreenName = "About";
            this.Text = "About";
            m_szHelpFile = base.ScreenName;
        }

        private void InitFenuActionDic()
        {
            AddAction("DoAbout", new DoActionHandler(DoAbout));
            AddAction("DoExitAbout", new DoActionHandler(DoExitAbout));
        }

        private void DoAbout(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
        }

        private void DoExitAbout(object sender, EventArgs e)
        {
            RaiseBackPreScreen();
        }

        private void UpdateButtonStatus()
        {
            // The button turns orange when no internal-disk backup can be restored or the client
            // and kernel versions differ.
            if (!SB.bCanRestoreInternalDisk || Ver.Client() != Ver.Kernel())
                SetAboutOrange(true);
            else
                SetAboutOrange(false);
        }

        private void UpdateHintStatus()
        {
            // Visible takes the strings "True" or "False" from bool.ToString; hidden hints keep
            // their old captions.
            m_ocbAbout.ComponentProperty["Lab_Hint1.Visible"] = m_bShowHint.ToString();
            m_ocbAbout.ComponentProperty["Lab_Hint2.Visible"] = m_bShowHint.ToString();

            if (!m_bShowHint)
                return;

            // A missing backup takes priority; the general About hints appear only when the backup
            // exists but the versions differ.
            if (!SB.bCanRestoreInternalDisk)
            {
                m_ocbAbout.ComponentProperty["Lab_Hint1.Caption"] = ResMap.Lookup("MMI::Setup::SB::NoInternalBackup");
                m_ocbAbout.ComponentProperty["Lab_Hint2.Caption"] = ResMap.Lookup("MMI::Setup::SB::DoInternalBackup");
            }
            else
            {
                m_ocbAbout.ComponentProperty["Lab_Hint1.Caption"] = ResMap.Lookup("ABOUT::Hint1");
                m_ocbAbout.ComponentProperty["Lab_Hint2.Caption"] = ResMap.Lookup("ABOUT::Hint2");
            }
        }

        private void SetAboutOrange(bool bShow)
        {
            if (bShow)
                SetFenuButton("DoAbout", EBtn.BackColor, System.Drawing.Color.Orange);
            else
                SetFenuButton("DoAbout", EBtn.BackColor, Sys.Fenubar.BackColor);

            // Ties the hint flag to the button color, so hints show exactly when the button is
            // orange.
            m_bShowHint = bShow;
        }

        private string GetEnabledAxesNumString()
        {
            string szEnabledAxesNum = "";

            // Only serial-servo machines show an axis count, e.g. 5 enabled axes gives "5 Axes".
            if (Machine.isSerialServo)
            {
                szEnabledAxesNum = Machine.CncEnabledAxes.ToString() + " Axes";
            }

            return szEnabledAxesNum;
        }

        private OCBrowser m_ocbAbout;
        private bool      m_bShowHint;
    }
}
