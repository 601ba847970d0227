/*
 * Shows live monitor values for three axes read through API.GetMonitorData in a browser page, with
 * one column per axis and one row per item. The sixteen items are split over two pages of fourteen
 * rows. On_Init builds the browser and a 100 ms timer and loads the page, and On_Show registers
 * the page, starts the timer and returns to page 1. On_Hide undoes both. Each tick refreshes only
 * the values, while page keys and language changes also rewrite the titles.
 */
using System;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.KrnlAPI.Rot;

namespace Calleno.MMICommon
{
    class Scr_RotDiag : ScreenBase
    {
        #region 定義結構
        /// <summary>
        /// The numeric values match Monitor.nMode as ModeDisplay compares it; any other mode shows
        /// the undefined text.
        /// </summary>
        enum ERotMode : int
        {
            CCW = -2,
            CW = -1,
            MPG = 0,
            AUTO = 1
        }
		#endregion

        #region Define_Variable
        private const int TOTAL_PAGE = 2;
        /// <summary>
        /// With sixteen items, page 1 holds items 1–14 and page 2 holds items 15 and 16, leaving
        /// twelve rows hidden and blank.
        /// </summary>
        private const int ROWS_PerPage = 14;
        private const int COLS_PerPage = 3;
        private Calleno.OpenCNC.Forms.OCBrowser m_ocbRotDiag;
        private Timer m_tmr100ms;

        private int m_nPageNo = 1;

        /// <summary>
        /// Position n titles the row that FillMonitorData fills with element n. Adding an item
        /// needs a matching case there, and TOTAL_PAGE times ROWS_PerPage must cover the list
        /// length.
        /// </summary>
        private string[] m_szDataContent = new string[]{
            "Mode",
            "Running",
            "Feedhold",
            "Alarm",
            "Ready",
            "ServoOn",
            "InPosition",
            "HomeLatched",
            "TarToolNo",
            "CurToolNo",
            "CurTorqueLimit",
            "CurTorqueLoad",
            "CurPosition",
            "CurVelocity",
            "ManualContMove",
            "MPGControl"
            };
        #endregion

        #region Life_Cycle_Member_Function
        public Scr_RotDiag()
        {
            CreateSreen();
            InitFenuActionDic();
        }
        
        protected override void On_Hide(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            m_ocbRotDiag.UnRegisterPageUpdateInfo();
            m_ocbRotDiag.RefreshEnabled = false;
            m_tmr100ms.Enabled = false;
        }
       
        /// <summary>
        /// The page keys wrap around: Next on page 2 returns to page 1 and Prior on page 1 goes to
        /// page 2. Both redraw titles and data at once instead of waiting for the timer.
        /// </summary>
        protected internal override void On_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Next:
                    m_nPageNo++;
                    if (m_nPageNo > TOTAL_PAGE)
                        m_nPageNo = 1;
                    UpdateDiagInfo();
                    break;
                case Keys.Prior:
                    m_nPageNo--;
                    if (m_nPageNo < 1)
                        m_nPageNo = TOTAL_PAGE;
                    UpdateDiagInfo();
                    break;
                default:
                    break;
            }
        }

        protected internal override void SetChildFocus()
        {
            m_ocbRotDiag.Focus();
        }
        
        /// <summary>
        /// The timer is created disabled, so no monitor data is polled until On_Show enables it.
        /// </summary>
        protected override void On_Init()
        {
            m_ocbRotDiag = new Calleno.OpenCNC.Forms.OCBrowser();
            m_tmr100ms = new Timer();
            // Set Properties: CNCBrowser
            AddBrowserControlIntoScreen(m_ocbRotDiag);
            m_ocbRotDiag.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbRotDiag.Location = new System.Drawing.Point(0, 0);
            m_ocbRotDiag.Size = new System.Drawing.Size(this.Width, this.Height);
            m_ocbRotDiag.BorderStyle = System.Windows.Forms.BorderStyle.None;
            // Set Properties: tmr_100ms 
            m_tmr100ms.Interval = 100;
            m_tmr100ms.Enabled = false;
            m_tmr100ms.Tick += new System.EventHandler(tmr_100ms_Tick);
            // Subscribed here and never removed on hide, so a language change rewrites the titles
            // even while the screen is hidden.
            Machine.Param.DoLanguageChange += new Machine.Param.LanguageChange(Param_DoLanguageChange);

            //Import Rot_Diag Page
            m_ocbRotDiag.LoadPage(Paths.Res.RePath("Screen\\RotDiag\\Brw_RotDiag_Main.xml"), true);
            // Fills titles and data once right after loading, so the page is not blank before the
            // first show.
            UpdateDiagInfo();
        }

        protected override void On_Show()
        {   
            m_ocbRotDiag.RegisterPageUpdateInfo();
            m_ocbRotDiag.RefreshEnabled = true;
            m_tmr100ms.Enabled = true;

            // Every show starts on page 1, whatever page was open when the screen was hidden.
            m_nPageNo = 1;
            UpdateDiagInfo();
        }
        #endregion

        #region Public Method
        private void CreateSreen()
        {
            ScreenName = "RotDiag";
            this.Text = "RotDiag";
            m_szHelpFile = ScreenName;
        }
        private void InitFenuActionDic()
        {
            this.AddAction("DoShowRotDiagnostic", new DoActionHandler(DoShowRotDiagnostic));
        }
        private void DoShowRotDiagnostic(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
        }

        private void FillMonitorTitle()
        {
            m_ocbRotDiag.ComponentProperty["Lab_MonitorTitleHead.Caption"] = ResMap.Lookup("Browser::RotMonitor::Title");
            m_ocbRotDiag.ComponentProperty["Lab_CurNum.Caption"] = m_nPageNo.ToString();
            m_ocbRotDiag.ComponentProperty["Lab_TotalNum.Caption"] = TOTAL_PAGE.ToString();

            // Three axis column headings, numbered 1 to 3 in both their component and resource
            // keys.
            for (int i = 1; i <= 3; i++)
            {
                string szIndex = i.ToString();
                m_ocbRotDiag.ComponentProperty["Lab_AxisHead_" + szIndex + ".Caption"] = ResMap.Lookup("Browser::RotParam::AxisTitle::" + szIndex);
            }
            for (int i = 1; i <= ROWS_PerPage; i++)
            {
                // Row i of page p shows item i + (p − 1) × 14. On page 2, row 3 maps to item 17,
                // past the list, so that row is hidden and its caption cleared.
                int nIndex = i + (m_nPageNo - 1) * ROWS_PerPage ;
                string szIndex = i.ToString();
                if (nIndex <=  m_szDataContent.Length)
                {
                    string szLoc = ResMap.Lookup("Browser::RotMonitor::" + m_szDataContent[nIndex-1]);
                    m_ocbRotDiag.ComponentProperty["MonitorGrid.Lab_RotMonitorTitle[" + szIndex + "].Visible"] = "TRUE";                    
                    m_ocbRotDiag.ComponentProperty["MonitorGrid.Lab_RotMonitorTitle[" + szIndex + "].Caption"] = szLoc;
                }
                else
                {
                    m_ocbRotDiag.ComponentProperty["MonitorGrid.Lab_RotMonitorTitle[" + szIndex + "].Visible"] = "FALSE";
                    m_ocbRotDiag.ComponentProperty["MonitorGrid.Lab_RotMonitorTitle[" + szIndex + "].Caption"] = "";
                }

            }

        }

        private void FillMonitorData()
        {
            // Axis numbers in component names start at 1, while GetMonitorData takes a zero-based
            // index.
            int nAxisCount = 3;
            //fill multiple rot axis data
            for (int i = 1; i <= nAxisCount; i++)
            {
                int nRotAxisNo = i;
                TRotMonitor Monitor = API.GetMonitorData(nRotAxisNo - 1);

                for (int j = 1; j <= ROWS_PerPage; j++)
                {
                    //ComponentProperty index: "MonitorGrid.Lab_RotMonitor_(RotAxisNo)[(Element no.)].Caption"
                    //RotAxisNo: HMI fill multiple rot axis data horizontally 
                    //elementNo: Each monitoring element per column
                    string szComponetName = "MonitorGrid.Lab_RotMonitor_" + nRotAxisNo + "[" + j + "].Caption";
                    // Uses the same row-to-item mapping as FillMonitorTitle, so values stay under
                    // their titles. Items past 16 write an empty string, which clears values left
                    // over from page 1.
                    int nElementNo = j + (m_nPageNo-1) * ROWS_PerPage;
                    string szData = "";
           
                    switch (nElementNo)
                    {
                        case 1: szData = ModeDisplay(Monitor.nMode); break;
                        case 2: szData = BitDisplay(Monitor.bRunning); break;
                        case 3: szData = BitDisplay(Monitor.bFeedhold); break;
                        case 4: szData = BitDisplay(Monitor.bAlarm); break;
                        case 5: szData = BitDisplay(Monitor.bReady); break;
                        case 6: szData = BitDisplay(Monitor.bServoOn); break;
                        case 7: szData = BitDisplay(Monitor.bInPosition); break;
                        case 8: szData = BitDisplay(Monitor.bHomeLatched); break;
                        case 9: szData = TarToolDisplay(Monitor.TarToolNo); break;
                        case 10: szData = Monitor.CurToolNo.ToString(); break;
                        case 11: szData = Monitor.CurTorqueLimit.ToString(); break;
                        case 12: szData = Monitor.TorqueLoad.ToString(); break;
                        // The position is divided by 1000 and shown with three decimals, so 12345
                        // becomes "12.345".
                        case 13: szData = (Convert.ToDouble(Monitor.CurPos)/1000.0).ToString("0.000"); break;
                        case 14: szData = Monitor.CurVel.ToString(); break;
                        case 15: szData = BitDisplay(Monitor.bManualContMove); break;
                        case 16: szData = BitDisplay(Monitor.bMPGCtrl); break;
                        default: szData = ""; break;
                    }
                    m_ocbRotDiag.ComponentProperty[szComponetName] = szData;
                }
            }
        }

        /// <summary>
        /// Any nonzero flag shows as FF and zero shows as 0.
        /// </summary>
        private string BitDisplay(int nValue)
        {
            if (nValue == 0)
                return "0";
            else
                return "FF";
        }

        private string ModeDisplay(int nMode)
        {
            string szMode = "";
            switch (nMode)
            {
                case (int)ERotMode.AUTO:
                    szMode = ResMap.Lookup("Browser::RotMonitor::Mode::Auto");
                    break;
                case (int)ERotMode.MPG:
                    szMode = ResMap.Lookup("Browser::RotMonitor::Mode::MPG");
                    break;
                case (int)ERotMode.CW:
                    szMode = ResMap.Lookup("Browser::RotMonitor::Mode::CW");
                    break;
                case (int)ERotMode.CCW:
                    szMode = ResMap.Lookup("Browser::RotMonitor::Mode::CCW");
                   break;
                default:
                    szMode = ResMap.Lookup("Browser::RotMonitor::Mode::Undefined");
                    break;
            }

            return szMode;
        }
        /// <summary>
        /// A negative target tool number shows NA; zero and above show the number itself.
        /// </summary>
        private string TarToolDisplay(int nTarToolNo)
        {
            if (nTarToolNo < 0)
                return "NA";
            else
                return nTarToolNo.ToString();
        }
        /// <summary>
        /// Only values are refreshed every 100 ms; titles change only on page keys and language
        /// changes.
        /// </summary>
        private void tmr_100ms_Tick(object sender, EventArgs e)
        {
            FillMonitorData();
        }

        private void Param_DoLanguageChange()
        {
            FillMonitorTitle();
        }

        private void UpdateDiagInfo()
        {
            
            FillMonitorTitle();
            FillMonitorData();
        }
         #endregion
    }
}
