/*
 * Shows a maker configuration record on a page drawn by an OCBrowser, and lets users with the
 * right authority edit it. On_Init creates the browser, hooks its focus, edit and hint events,
 * reads the record from Cnc once, and loads the page layout. On_Show needs that browser, so it
 * must run after On_Init: it pushes the cached record into the page inputs and then enables or
 * disables them by authority. Each edit writes one field into the cached record, writes the whole
 * record back to Cnc and repaints. m_bEditAuthority, set on each show, decides how focus is given
 * and whether hints are passed on.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;


using Calleno.MMICommon.Authority;
using Calleno.MMICommon;


namespace Calleno.MMICommon
{
    internal class Scr_MakerInfo : ScreenBase
    {
        public Scr_MakerInfo()
        {
            this.CreateSreen();
            this.InitFenuActionDic();
        }

        /// <summary>
        /// Name of the last focused page component, kept by OCB_MakerInfo_OnFocusChanged; it stays
        /// empty until the first focus event, so an early SetChildFocus passes "".
        /// </summary>
        private string m_szFocusCompName = "";
        private OCBrowser m_ocbMakerInfo;
        /// <summary>
        /// Cached record: filled once in On_Init, changed field by field in
        /// OCB_MakerInfo_OnRequestEdit, and always written back to Cnc whole.
        /// </summary>
        private TMakerConfigInfo m_tMakerConfigInfo;
        /// <summary>
        /// False until ChechAuthority first runs in On_Show.
        /// </summary>
        bool m_bEditAuthority;

        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            // Undoes the registration and refresh switched on in On_Show.
            this.m_ocbMakerInfo.UnRegisterPageUpdateInfo();
            this.m_ocbMakerInfo.RefreshEnabled = false;
        }
        protected override void On_Init()
        {
            this.m_ocbMakerInfo = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbMakerInfo);
            this.m_ocbMakerInfo.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            this.m_ocbMakerInfo.Location = new Point(0, 0);
            this.m_ocbMakerInfo.Size = new Size(this.Width, this.Height);
            this.m_ocbMakerInfo.BorderStyle = BorderStyle.None;
            this.m_ocbMakerInfo.OnFocusChanged += new OCBrowser.BrowserEventHandler(this.OCB_MakerInfo_OnFocusChanged);
            this.m_ocbMakerInfo.OnRequestEdit += new OCBrowser.RequestEditEventHandler(this.OCB_MakerInfo_OnRequestEdit);
            this.m_ocbMakerInfo.OnHintChanged += new OCBrowser.HintChangedEventHandler(this.OCB_MakerInfo_OnHintChanged);
            // The record is read only here, so later shows repaint the cached copy rather than
            // read Cnc again.
            this.GetMakerConfigInfo();

            this.m_ocbMakerInfo.LoadPage(Paths.Res.RePath(@"Screen\MakerInfo\Brw_MakerInfo_Main.xml"), true);

        }
        protected override void On_Show()
        {
            this.m_ocbMakerInfo.RegisterPageUpdateInfo();
            this.m_ocbMakerInfo.RefreshEnabled = true;
            this.UpdateMakerInfo();
            // Values are pushed before the enabled state is set, and the authority check repeats
            // on every show.
            ChechAuthority();
        }
        protected internal override void SetChildFocus()
        {
            // Without edit authority the browser gets only a fake focus on the last focused
            // component, not real input focus.
            if (!m_bEditAuthority)
            {
                this.m_ocbMakerInfo.SetFakeFocus(m_szFocusCompName, 0);
            }
            else
            {
                this.m_ocbMakerInfo.Focus();
            }
        }

        private void CreateSreen()
        {
            this.ScreenName = "MakerInfo";
            this.Text = "MakerInfo";
            m_szHelpFile = ScreenName;
        }
        private void InitFenuActionDic()
        {
            this.AddAction("DoShowMakerInfo", new DoActionHandler(this.DoShowMakerInfo));
        }

        void OCB_MakerInfo_OnRequestEdit(Object sender, OCBrowser.RequestEditEventArgs e)
        {
            // Marked handled before any check, so rejected input also counts as handled.
            e.bHandled = true;
            m_szInputLineValue = RaiseReadInputLine();
            bool bLimit = false;
            // Limits are 10 characters for Inp_Model, Inp_SN, Inp_Date and Inp_DPSN, and 18 for
            // Inp_Tel. For example, an 11-character serial sets bLimit, and the inner break leaves
            // only the switch, so MachSN is unchanged. A component name not listed here changes no
            // field, but the record is still written back and repainted.
            switch (e.ComponentName)
            {
                case "Inp_Model":
                    if (m_szInputLineValue.Length > 10)
                    {
                        bLimit = true;
                        break;
                    }
                    m_tMakerConfigInfo.Model = m_szInputLineValue;
                    break;
                case "Inp_SN":
                    if (m_szInputLineValue.Length > 10)
                    {
                        bLimit = true;
                        break;
                    }
                    m_tMakerConfigInfo.MachSN = m_szInputLineValue;
                    break;
                case "Inp_Date":
                    if (m_szInputLineValue.Length > 10)
                    {
                        bLimit = true;
                        break;
                    }
                    m_tMakerConfigInfo.Date = m_szInputLineValue;
                    break;
                case "Inp_DPSN":
                    if (m_szInputLineValue.Length > 10)
                    {
                        bLimit = true;
                        break;
                    }
                    m_tMakerConfigInfo.DevSN = m_szInputLineValue;
                    break;
                case "Inp_Tel":
                    if (m_szInputLineValue.Length > 18)
                    {
                        bLimit = true;
                        break;
                    }
                    m_tMakerConfigInfo.Phone = m_szInputLineValue;
                    break;
            }
            // Rejected input shows a warning and returns before anything is written to Cnc.
            if (bLimit)
            {
                string msg = ResMap.Lookup("MMI::MakerInfo::LengthLimit");
                ShowMessageBox.Show(msg, ResMap.Lookup("MMI::MakerInfo::Warning"));
                return;
            }
            // The whole cached record is written back, then repainted, so the page shows the
            // stored text.
            this.PutMakerConfigInfo();
            this.UpdateMakerInfo();
        }

        void OCB_MakerInfo_OnFocusChanged(Object sender, OCBrowser.BrowserEventArgs e)
        {
            m_szFocusCompName = e.ComponentName;
        }
        void OCB_MakerInfo_OnHintChanged(Object sender, OCBrowser.HintChangedEventArgs e)
        {
            // Hints reach the rest of the interface only with edit authority.
            if (!m_bEditAuthority)
            {
                return;
            }
            this.RaisePutHint(null, new HintEventArgs(this.m_ocbMakerInfo.HintLine));
        }

        /// <summary>
        /// Registered as an action in InitFenuActionDic; it asks for a switch to this screen.
        /// </summary>
        private void DoShowMakerInfo(Object sender, EventArgs e)
        {
            this.RaiseSwitchScreen();
        }

        private void GetMakerConfigInfo()
        {
            // Passed by ref so Cnc can assign the field directly.
            Cnc.GetMakerConfigInfo(ref m_tMakerConfigInfo);
        }

        private void PutMakerConfigInfo()
        {
            Cnc.PutMakerConfigInfo(m_tMakerConfigInfo);
        }

        /// <summary>
        /// Sets the flag and the same six components to the strings "False" or "True" together, so
        /// each input's enabled state matches m_bEditAuthority.
        /// </summary>
        private void ChechAuthority()
        {
            if (!AuthoManager.CheckActionValid("EditMakerInfo", false))
            {
                m_bEditAuthority = false;
                m_ocbMakerInfo.ComponentProperty["Inp_Model.Enabled"] = "False";
                m_ocbMakerInfo.ComponentProperty["Inp_SN.Enabled"] = "False";
                m_ocbMakerInfo.ComponentProperty["Inp_Date.Enabled"] = "False";
                m_ocbMakerInfo.ComponentProperty["Inp_DPSN.Enabled"] = "False";
                m_ocbMakerInfo.ComponentProperty["Inp_Tel.Enabled"] = "False";
                m_ocbMakerInfo.ComponentProperty["Lab_MakerCodeValue.Enabled"] = "False";
            }
            else
            {
                m_bEditAuthority = true;
                m_ocbMakerInfo.ComponentProperty["Inp_Model.Enabled"] = "True";
                m_ocbMakerInfo.ComponentProperty["Inp_SN.Enabled"] = "True";
                m_ocbMakerInfo.ComponentProperty["Inp_Date.Enabled"] = "True";
                m_ocbMakerInfo.ComponentProperty["Inp_DPSN.Enabled"] = "True";
                m_ocbMakerInfo.ComponentProperty["Inp_Tel.Enabled"] = "True";
                m_ocbMakerInfo.ComponentProperty["Lab_MakerCodeValue.Enabled"] = "True";
            }
        }

        private void UpdateMakerInfo()
        {
            this.m_ocbMakerInfo.ComponentProperty["Inp_Model.Value"] = m_tMakerConfigInfo.Model;
            this.m_ocbMakerInfo.ComponentProperty["Inp_SN.Value"] = m_tMakerConfigInfo.MachSN;
            this.m_ocbMakerInfo.ComponentProperty["Inp_Date.Value"] = m_tMakerConfigInfo.Date;
            this.m_ocbMakerInfo.ComponentProperty["Inp_DPSN.Value"] = m_tMakerConfigInfo.DevSN;
            this.m_ocbMakerInfo.ComponentProperty["Inp_Tel.Value"] = m_tMakerConfigInfo.Phone;

            // The caption is set only when PassSeed is longer than 5 characters: a 6-character
            // value "Abcdef" shows as "A***". Shorter values leave the label's previous caption in
            // place.
            if (Cnc.UseTime.PassSeed.Length > 5)
            {
                m_ocbMakerInfo.ComponentProperty["Lab_MakerCodeValue.Caption"] = Cnc.UseTime.PassSeed.Substring(0, 1) + "***";
            }
           
        }

    }
}
