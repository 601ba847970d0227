/*
 * Shows a small centered popup listing every supported axis name beside a value read from the CNC,
 * five axes per page, paged with PageDown and PageUp. A 300 ms timer refreshes the values only
 * while the popup is shown. A second 300 ms timer, started at init and not stopped on hide,
 * watches bit 0 of PLC register R606. On each change of that bit it either switches screens,
 * clears the bit with a hint, or leaves the MPG function bar, and a CNC mode change re-runs the
 * same decision. The ExitMPG action clears the bit and returns to the previous screen.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Scr_PopupMPG 的簡述.
    /// </summary>
    internal class Scr_PopupMPG : Calleno.MMICommon.ScreenBase
    {
        public Scr_PopupMPG()
        {
            CreateScreen();
            RegisterPollingDevice();
        }

        /// <summary>
        /// Rows per page; axis i shows on page i / 5, in row i % 5.
        /// </summary>
        const int MAX_DSPAXES = 5;//最大支援軸數
        List<int> m_AxesNumList;
        /// <summary>
        /// Two labels per axis: index 2i is the name and 2i+1 the value.
        /// </summary>
        List<Label> m_ListLabel;
        int m_nCurrentPage;
        Timer m_tmr_300ms;
        Timer m_tmr_300ms_MPGshift;
        /// <summary>
        /// Last seen state of R606 bit 0; it starts false, so a bit already set when polling begins
        /// counts as a change.
        /// </summary>
        bool m_bR606;

        /// <summary>
        /// Stops only the value refresh; the R606 watcher keeps running.
        /// </summary>
        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            m_tmr_300ms.Enabled = false;
        }

        protected internal override void On_KeyDown(object sender, KeyEventArgs e)
        {
            // Rounds up: 7 axes give 1 + 1 = 2 pages, and 10 axes give exactly 2.
            int nTotalPage = (m_AxesNumList.Count / MAX_DSPAXES) +
                             ((m_AxesNumList.Count % MAX_DSPAXES) > 0 ? 1 : 0);// /軸數畫面數
            switch (e.KeyData)
            {
                // Both keys wrap around: Next on the last page returns to page 0, and Prior on
                // page 0 goes to the last page.
                case Keys.Next:
                    {
                        ++m_nCurrentPage;
                        if (m_nCurrentPage >= nTotalPage)
                        {
                            m_nCurrentPage = 0;
                        }
                    } break;
                case Keys.Prior:
                    {
                        --m_nCurrentPage;
                        if (m_nCurrentPage < 0)
                        {
                            m_nCurrentPage = nTotalPage - 1;
                        }
                    } break;
            }
            // Shows only the label pairs on the current page; with 7 axes on page 1, axes 5 and 6
            // are shown and axes 0 to 4 hidden.
            for (int i = 0; i < m_AxesNumList.Count; i++)
            {
                if (i / MAX_DSPAXES == m_nCurrentPage)
                {
                    m_ListLabel[2 * i].Visible = true;
                    m_ListLabel[2 * i + 1].Visible = true;
                }
                else
                {
                    m_ListLabel[2 * i].Visible = false;
                    m_ListLabel[2 * i + 1].Visible = false;
                }
            }
        }

        protected internal override void ProcessAction(object sender, ActionEventArgs e)
        {
            try
            {
                // Any exception from the lookup or the handler is swallowed, so an unregistered
                // action name does nothing.
                this.UniqueActions[e.Action].Invoke(sender, e);
            }
            catch
            { }
        }

        protected override void On_Init()
        {
            m_tmr_300ms_MPGshift = new System.Windows.Forms.Timer();
            m_tmr_300ms = new System.Windows.Forms.Timer();
            m_ListLabel = new List<Label>();
            List<string> axesNameList = Machine.Axis.SupportAxesName;
            // Labels are created from axesNameList, but paging and refresh index them by
            // m_AxesNumList, so the two lists must have the same length.
            m_AxesNumList = Machine.Axis.SupportAxesID;

            for (int i = 0; i < axesNameList.Count; i++)
            {
                Label TitleLabel = new Label();
                // Each row sits 35 layout units below the previous one; the row restarts every
                // five axes, so all pages share the same area.
                TitleLabel.Location = Tools.ReLayout.Point(50, 40 + (i % MAX_DSPAXES) * 35);
                TitleLabel.Font = new Font(MMIConfig.DefAppFontType,
                    20 * (float)(MMIConfig.ScreenStretch), FontStyle.Bold);
                TitleLabel.Size = Tools.ReLayout.Size(80, 30);
                TitleLabel.Text = axesNameList[i];
                Controls.Add(TitleLabel);
                m_ListLabel.Add(TitleLabel);

                Label ValueLabel = new Label();
                ValueLabel.Location = Tools.ReLayout.Point(110, 40 + (i % MAX_DSPAXES) * 35);
                ValueLabel.Font = new Font (MMIConfig.DefAppFontType,
                    20 * (float)(MMIConfig.ScreenStretch), FontStyle.Bold);
                ValueLabel.Size = Tools.ReLayout.Size(120, 30);
                ValueLabel.ForeColor = Color.White;
                ValueLabel.TextAlign = ContentAlignment.TopRight;
                Controls.Add(ValueLabel);
                m_ListLabel.Add(ValueLabel);
            }

            m_tmr_300ms.Interval = 300;
            m_tmr_300ms.Enabled = false;
            m_tmr_300ms.Tick += new System.EventHandler(tmr_300ms_Tick);

            m_tmr_300ms_MPGshift.Interval = 300;
            m_tmr_300ms_MPGshift.Enabled = true;
            m_tmr_300ms_MPGshift.Tick += new System.EventHandler(m_tmr_300ms_MPGshift_Tick);

            Sys.CncEvent.CncModeChanged += new System.EventHandler(On_CncModeChanged);

            // Applies the popup size, colors and position now that m_ListLabel exists.
            OnResize(null);
        }

        /// <summary>
        /// Restarts the value refresh and restores visibility for the page last shown.
        /// </summary>
        protected override void On_Show()
        {
            m_tmr_300ms.Enabled = true;
            for (int i = 0; i < m_AxesNumList.Count; i++)
            {
                if (i / MAX_DSPAXES == m_nCurrentPage)
                {
                    m_ListLabel[2 * i].Visible = true;
                    m_ListLabel[2 * i + 1].Visible = true;
                }
                else
                {
                    m_ListLabel[2 * i].Visible = false;
                    m_ListLabel[2 * i + 1].Visible = false;
                }
            }
            PutTitleString(ResMap.Lookup("MMI::MPGShift::MPGTitle"));
            RaiseChangeFenu("MPGMessage");
        }

        protected override void OnResize(EventArgs e)
        {
            // Skipped until On_Init has created the label list; the popup is then centered in an
            // 800 by 600 layout scaled by the stretch factors.
            if (m_ListLabel != null)
            {
                TitleForeColor = Color.White;
                TitleBackColor = Color.FromArgb(0, 128, 128);

                ClientSize = Tools.ReLayout.Size(300,225);
                Location = new Point((int)Math.Round(800 * MMIConfig.LayoutHStretch / 2.0 - this.Width / 2),
                (int)Math.Round(600 * MMIConfig.LayoutVStretch / 2.0 - this.Height / 2));
                BackColor = Color.FromArgb(192, 192, 192);
            }
            base.OnResize(e);
        }

        protected override void RegisterPollingDevice()
        {
            // R606 is registered with the device buffer for background polling only in TCP mode;
            // otherwise nothing is registered.
            if (!OcApiTCP.IsTCPMode())
            {
                return;
            }
            List<CncDeviceObject> tDevObjlist = new List<CncDeviceObject>();
            tDevObjlist.Add(new CncDeviceObject(EDevice_Type.ENUM_PLC_REGISTER, 606));
            Cnc.RegisterDeviceBuffer(Sys.BackgndBrowser.IdKey, tDevObjlist);
        }

        private void CreateScreen()
        {
            CloseButtonVisible = false;
            SetPopupbase(true);
            Priority = ScreenPriority.UserTime;
            ClientSize = Tools.ReLayout.Size(300, 225);
            ScreenName = "ScrPopupMPG";
            m_szHelpFile = ScreenName;

            //
            // 增加螢幕方法
            //
            AddAction("ExitMPG", ExitMPG);
        }

        private void ExitMPG(object sender, EventArgs e)
        {
            //清掉r606 
            Cnc.PLC.RRegister[606] &= ~1;
            // On its next tick, if the MPG-shift timer last saw the bit set, it sees the bit
            // cleared and leaves the MPG function bar if that bar is active.
            RaiseBackPreScreen();
        }
        private void tmr_300ms_Tick(object sender, EventArgs e)
        {
            // An exception ends this tick's refresh and leaves the remaining labels with their old
            // text.
            try
            {
                for (int i = 0; i < m_AxesNumList.Count; i++)
                {
                    int nActAxisId = Machine.Axis.SupportAxesID[i];
                   
                    // Decimal places for each axis come from the CNC state; the value is rounded
                    // to that many places, then padded with zeros, because rounding keeps no
                    // trailing zeros.
                    byte nDecimalPt = Convert.ToByte(Cnc.State[260 + nActAxisId]);

                    string str = Math.Round(
                            Convert.ToDouble(Cnc.SystemVar[1, 1881 + nActAxisId - 1]),
                            nDecimalPt
                        ).ToString();

                    // Example: 3 places and a rounded "12.5" give 3 - 1 = 2 zeros, so "12.500"; a
                    // whole "12" gets a "." and three zeros, giving "12.000".
                    int nNeedZero = nDecimalPt - ((str.IndexOf(".") > -1) ? str.Length - str.IndexOf(".") - 1 : 0);

                    if (str.IndexOf(".") == -1) { str += "."; }
                    for (int j = 0; j < nNeedZero; j++) { str += "0"; }

                    m_ListLabel[2 * i + 1].Text = str;
                }
            }
            catch { }
        }

        private void m_tmr_300ms_MPGshift_Tick(object sender, EventArgs e)
        {
            bool bR606 = (Cnc.PLC.RRegister.Polling(606) & 1) > 0;
            // Acts only on a change of the bit, not on its level.
            if (m_bR606 != bR606)
            {
                m_bR606 = bR606;
                DealWithMPGShift(m_bR606);
            }
        }

        private void DealWithMPGShift(bool bTrigger)
        {
            Cnc.ECncMode nMode = Cnc.State.CncMode;
            if (bTrigger)
            {
                // With the bit set in AUTO or MDI mode the screen is switched. In any other mode
                // the bit is cleared and a hint is shown, and the next poll sees that as a change
                // to false.
                if (nMode == Cnc.ECncMode.AUTO || nMode == Cnc.ECncMode.MDI)
                {
                    RaiseSwitchScreen();
                    return;
                }
                //清掉r606 
                Cnc.PLC.RRegister[606] &= ~1;
                ShowMessageBox.Show(ResMap.Lookup("MMI::MPGShift::Hint"));
                return;
            }
            // When the bit is clear, leaves the MPGMessage function bar that On_Show selected by
            // requesting the ".." function bar.
            if (Sys.Fenubar.ActiveFenuIs("MPGMessage"))
            {
                RaiseChangeFenu("..");
            }
        }

        private void On_CncModeChanged(object sender, EventArgs e)
        {
            // Re-evaluates the last seen bit state against the new mode, so switching into AUTO or
            // MDI while the bit is set triggers the screen switch.
            DealWithMPGShift(m_bR606);
        }
    }
}
