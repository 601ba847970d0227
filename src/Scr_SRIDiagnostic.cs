/*
 * Runs a diagnostic screen for the remote interface, listing per-station communication flags and
 * error counters for one selected COM port, ten grid rows per page. On_Init builds the browser
 * page and a 300 ms timer, both left disabled; On_Show checks that the interface initialised,
 * selects COM 1, labels the first page and starts polling, and On_Hide stops it again. Each tick
 * reads the port state, colours the running indicator, shows the scan time and then fills the
 * station rows. Named actions switch the port or page by resetting m_nComNo and m_nTopStnNo, which
 * the next tick reads.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.CallenoRemoteInterfaceStruct;


using Calleno.MMICommon.CallenoRemoteInterface;
namespace Calleno.MMICommon
{
    class Scr_SRIDiagnostic : ScreenBase
    {
        private OCBrowser m_ocbDiagnostic;
        private Timer m_tmr300ms;
        /// <summary>
        /// Selected COM port, counted from 1; it is set by On_Show and DoShowCOMState and
        /// range-checked against MaxSupportComNum on every tick before use.
        /// </summary>
        private int m_nComNo;
        /// <summary>
        /// Rows per grid page, used as the loop bound and as the page step; with stations numbered
        /// up to 16 this gives pages 1–10 and 11–16.
        /// </summary>
        private int m_nGridRepeat = 10;
        /// <summary>
        /// Station number shown in grid row 1, written by RefreshDeviceNo and read by
        /// RefreshDeviceStatus so that the polled stations match the row labels.
        /// </summary>
        private int m_nTopStnNo;

        public Scr_SRIDiagnostic()
        {
            ScreenName = "SRIDiagnostic";
            m_szHelpFile = ScreenName;
            // Actions are bound here in the constructor, so they exist before On_Init runs.
            InitFenuActionDic();
        }

        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            // [CI] Stop Timer and diag flag
            m_tmr300ms.Enabled = false;
            // Turning both off stops station polling and page refresh while the screen is hidden;
            // On_Show turns them back on.
            m_ocbDiagnostic.RefreshEnabled = false;

            return;
        }

        protected internal override void SetChildFocus()
        {
            // The browser is created only in On_Init, so it may still be null here.
            if (m_ocbDiagnostic != null)
            {
                m_ocbDiagnostic.Focus();
            }
        }

        #region [CI] Init Functions

        protected override void On_Init()
        {
            // [CI] Create components
            m_ocbDiagnostic = new OCBrowser();
            // Both components start disabled; polling begins only in On_Show after the interface
            // check passes.
            m_tmr300ms = new Timer();

            // [CI] Add Components to screen
            AddBrowserControlIntoScreen(m_ocbDiagnostic);

            // [CI] Set Screen parameters
            m_ocbDiagnostic.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbDiagnostic.Location = new Point(0, 0);
            // Initial placement only; OnResize keeps the browser matched to the client area
            // afterwards.
            m_ocbDiagnostic.Size = new Size(Width, Height);
            m_ocbDiagnostic.LoadPage(Paths.Res.RePath(@"Screen\SRIDiagnostic\Brw_SRIDiagnostic_Main.xml"), true);
            m_ocbDiagnostic.RefreshEnabled = false;

            // [CI] Init
            m_tmr300ms.Interval = 300;
            m_tmr300ms.Tick += new EventHandler(m_tmr300ms_Tick);
            m_tmr300ms.Enabled = false;
        }

        protected override  void On_Show()
        {
            if (CallenoRemoteInterface.SRI.bInitSuccess == false)
            {
                // Returning here leaves the timer and page refresh off, so a failed interface is
                // never polled and the grid is not labelled.
                ShowMessageBox.Show(CallenoRemoteInterface.SRI.ErrorMessage);
                return;
            }

            // Every show starts again at COM 1 and the first page, whatever was selected before
            // hiding.
            m_nComNo = 1;
            m_ocbDiagnostic.ComponentProperty["Lbl_ComPortTitle.Caption"] = string.Format("COM {0}", m_nComNo.ToString());
            RefreshDeviceNo(1);

            m_tmr300ms.Enabled = true;
            m_ocbDiagnostic.RefreshEnabled = true;
            m_ocbDiagnostic.Focus();
        }
        #endregion

        #region [CI] Event Handler
        protected override void OnResize(EventArgs e)
        {
            Rectangle rctClient = this.GetClientRect();
            // A resize can arrive before On_Init has created the browser.
            if (m_ocbDiagnostic != null)
            {
                m_ocbDiagnostic.Location = new Point(rctClient.X, rctClient.Y);
                m_ocbDiagnostic.Size = new Size(rctClient.Width, rctClient.Height);
            }

            base.OnResize(e);
            return;
        }

        private void InitFenuActionDic()
        {
            // Each name is mapped to its handler through AddAction; the three COM actions differ
            // only in the port number they pass on.
            AddAction("DoShowSriDiagnostic", new DoActionHandler(DoShowSriDiagnostic));
            AddAction("DoShowSriCom1State", new DoActionHandler(DoShowSriCom1State));
            AddAction("DoShowSriCom2State", new DoActionHandler(DoShowSriCom2State));
            AddAction("DoShowSriCom3State", new DoActionHandler(DoShowSriCom3State));

            AddAction("DoShowSriDiagPrevPage", new DoActionHandler(DoShowSriDiagPrevPage));
            AddAction("DoShowSriDiagNextPage", new DoActionHandler(DoShowSriDiagNextPage));
        }

        private void DoShowSriDiagnostic(Object sender, EventArgs e)
        {
            RaiseSwitchScreen();
        }

        private void DoShowSriCom1State(Object sender, EventArgs e)
        {
            DoShowCOMState(1);
        }

        private void DoShowSriCom2State(Object sender, EventArgs e)
        {
            DoShowCOMState(2);
        }

        private void DoShowSriCom3State(Object sender, EventArgs e)
        {
            DoShowCOMState(3);
        }

        private void DoShowCOMState(int nComPortNo)
        {
            // A port outside 1..MaxSupportComNum shows a message and keeps the current port and
            // page unchanged.
            if (nComPortNo <= 0 || nComPortNo > CallenoRemoteInterface.SRI.MaxSupportComNum)
            {
                ShowMessageBox.Show(ResMap.Lookup("SRIParameter::ComPort::NotSupport"));
                return;
            }

            m_nComNo = nComPortNo;
            m_ocbDiagnostic.ComponentProperty["Lbl_ComPortTitle.Caption"] = string.Format("COM {0}", m_nComNo.ToString());
            // Switching ports always goes back to the first page.
            RefreshDeviceNo(1);
        }

        private void DoShowSriDiagPrevPage(Object sender, EventArgs e)
        {
            // Previous always jumps to station 1 and Next always to m_nGridRepeat + 1 (11), so
            // there are exactly two pages and pressing Next again stays on 11.
            RefreshDeviceNo(1);
        }

        private void DoShowSriDiagNextPage(Object sender, EventArgs e)
        {
            RefreshDeviceNo(m_nGridRepeat+1);
        }
        #endregion


        private void RefreshDeviceNo(int nStartNo)
        {
            // Setting the top station first means the next timer tick polls the new page.
            m_nTopStnNo = nStartNo;
            for (int i = 0; i < m_nGridRepeat; i++)
            {
                string strRow = (i + 1).ToString();
                // Row i shows station i + nStartNo; with nStartNo = 11, rows 1–6 show stations
                // 11–16 and rows 7–10 (17 and up) are hidden.
                if (i + nStartNo > 16)
                {
                    m_ocbDiagnostic.ComponentProperty[string.Format("StatusGrid.Lab_DeviceNo[{0}].Visible", strRow)] = "False";
                    m_ocbDiagnostic.ComponentProperty[string.Format("StatusGrid.Lbl_ErrorFlag[{0}].Visible", strRow)] = "False";
                    m_ocbDiagnostic.ComponentProperty[string.Format("StatusGrid.Lbl_TimeoutFlag[{0}].Visible", strRow)] = "False";
                    m_ocbDiagnostic.ComponentProperty[string.Format("StatusGrid.Lbl_CRCErrorFlag[{0}].Visible", strRow)] = "False";
                    m_ocbDiagnostic.ComponentProperty[string.Format("StatusGrid.Lbl_ByteErrorFlag[{0}].Visible", strRow)] = "False";
                    m_ocbDiagnostic.ComponentProperty[string.Format("StatusGrid.Lbl_ErrorCode[{0}].Visible", strRow)] = "False";
                    m_ocbDiagnostic.ComponentProperty[string.Format("StatusGrid.Lbl_ErrorCount[{0}].Visible", strRow)] = "False";
                    m_ocbDiagnostic.ComponentProperty[string.Format("StatusGrid.Lbl_TimeoutCount[{0}].Visible", strRow)] = "False";
                    m_ocbDiagnostic.ComponentProperty[string.Format("StatusGrid.Lbl_CRCErrorCount[{0}].Visible", strRow)] = "False";
                    m_ocbDiagnostic.ComponentProperty[string.Format("StatusGrid.Lbl_ByteErrorCount[{0}].Visible", strRow)] = "False";
                    continue;
                }

                m_ocbDiagnostic.ComponentProperty[string.Format("StatusGrid.Lab_DeviceNo[{0}].Visible", strRow)] = "True";
                // Only visibility and the station number are set here; the flag and count captions
                // keep their old text until the next tick overwrites them.
                m_ocbDiagnostic.ComponentProperty[string.Format("StatusGrid.Lab_DeviceNo[{0}].Caption", strRow)] = (i + nStartNo).ToString();

                m_ocbDiagnostic.ComponentProperty[string.Format("StatusGrid.Lbl_ErrorFlag[{0}].Visible", strRow)] = "True";
                m_ocbDiagnostic.ComponentProperty[string.Format("StatusGrid.Lbl_TimeoutFlag[{0}].Visible", strRow)] = "True";
                m_ocbDiagnostic.ComponentProperty[string.Format("StatusGrid.Lbl_CRCErrorFlag[{0}].Visible", strRow)] = "True";
                m_ocbDiagnostic.ComponentProperty[string.Format("StatusGrid.Lbl_ByteErrorFlag[{0}].Visible", strRow)] = "True";
                m_ocbDiagnostic.ComponentProperty[string.Format("StatusGrid.Lbl_ErrorCode[{0}].Visible", strRow)] = "True";
                m_ocbDiagnostic.ComponentProperty[string.Format("StatusGrid.Lbl_ErrorCount[{0}].Visible", strRow)] = "True";
                m_ocbDiagnostic.ComponentProperty[string.Format("StatusGrid.Lbl_TimeoutCount[{0}].Visible", strRow)] = "True";
                m_ocbDiagnostic.ComponentProperty[string.Format("StatusGrid.Lbl_CRCErrorCount[{0}].Visible", strRow)] = "True";
                m_ocbDiagnostic.ComponentProperty[string.Format("StatusGrid.Lbl_ByteErrorCount[{0}].Visible", strRow)] = "True";

            }

            return;
        }

        private void RefreshDeviceStatus()
        {
            for (int i = 0; i < m_nGridRepeat; i++)
            {
                int nStnNo = i + m_nTopStnNo;
                string strRow = (i + 1).ToString();
                // Station numbers rise with the row, so the first one past 16 means every later
                // row is hidden too and the loop can stop.
                if (nStnNo > 16)
                {
                    return;
                }

                // The station state is refreshed before it is read, so GetStationDbStateData
                // returns data from this tick.
                SRI.RefreshStationState(m_nComNo, nStnNo);
                TStationDbState tStnState = new TStationDbState();

                if (!SRI.GetStationDbStateData(m_nComNo, nStnNo, ref tStnState))
                {
                    // On a failed read the row keeps whatever captions it showed before.
                    continue;
                }
                // Boolean flags are shown as their ToString text, "True" or "False".
                m_ocbDiagnostic.ComponentProperty[string.Format("StatusGrid.Lbl_ErrorFlag[{0}].Caption", strRow)] = tStnState.bErrorFlag.ToString();
                m_ocbDiagnostic.ComponentProperty[string.Format("StatusGrid.Lbl_TimeoutFlag[{0}].Caption", strRow)] = tStnState.bTimeoutFlag.ToString();
                m_ocbDiagnostic.ComponentProperty[string.Format("StatusGrid.Lbl_CRCErrorFlag[{0}].Caption", strRow)] = tStnState.bCRCErrorFlag.ToString();
                m_ocbDiagnostic.ComponentProperty[string.Format("StatusGrid.Lbl_ByteErrorFlag[{0}].Caption", strRow)] = tStnState.bByteErrorFlag.ToString();
                m_ocbDiagnostic.ComponentProperty[string.Format("StatusGrid.Lbl_ErrorCode[{0}].Caption", strRow)] = tStnState.nErrorCode.ToString();
                m_ocbDiagnostic.ComponentProperty[string.Format("StatusGrid.Lbl_ErrorCount[{0}].Caption", strRow)] = tStnState.ErrorCount.ToString();
                m_ocbDiagnostic.ComponentProperty[string.Format("StatusGrid.Lbl_TimeoutCount[{0}].Caption", strRow)] = tStnState.TimeoutCount.ToString();
                m_ocbDiagnostic.ComponentProperty[string.Format("StatusGrid.Lbl_CRCErrorCount[{0}].Caption", strRow)] = tStnState.CRCErrorCount.ToString();
                m_ocbDiagnostic.ComponentProperty[string.Format("StatusGrid.Lbl_ByteErrorCount[{0}].Caption", strRow)] = tStnState.ByteErrorCount.ToString();
            }
            return;
        }

        void m_tmr300ms_Tick(object sender, EventArgs e)
        {
            // The port state is refreshed before the range check, so this call runs even when no
            // valid port is selected.
            SRI.RefreshComPortState();

            if (m_nComNo <= 0 || m_nComNo > SRI.MaxSupportComNum)
            {
                return;
            }

            TComPortDbState tComPortState = new TComPortDbState();
            // If the port state cannot be read, the indicator, scan time and station grid all keep
            // their previous values for this tick.
            if (!SRI.GetComDbStateData(m_nComNo, ref tComPortState))
            {
                return;
            }

            if (tComPortState.bRunning)
            {
                m_ocbDiagnostic.ComponentProperty["Lbl_Status.ForeColor"] = "0,0,0";
                m_ocbDiagnostic.ComponentProperty["Lbl_Status.BackColor"] = "0,220,0";
            }else
            {
                // Using the same grey for text and background hides the status text when the port
                // is not running.
                m_ocbDiagnostic.ComponentProperty["Lbl_Status.ForeColor"] = "192,192,192";
                m_ocbDiagnostic.ComponentProperty["Lbl_Status.BackColor"] = "192,192,192";
            }

            m_ocbDiagnostic.ComponentProperty["Lbl_RealScanTime.Caption"] = tComPortState.nRealScanTime.ToString();
            // Station rows are polled only after the port state has been read successfully.
            RefreshDeviceStatus();
        }



    }
}
