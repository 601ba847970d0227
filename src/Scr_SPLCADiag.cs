/*
 * Shows monitor data for serial PLC axes on a browser page, three axes per page and thirteen data
 * rows per axis. On_Init loads the page layout, works out the page count and fills the row titles,
 * the data and the page arrows. While the screen is shown, a 100 ms timer keeps the data fresh;
 * hiding the screen stops the timer and the page refresh. The Left and Right keys change the page,
 * and a language change rewrites the row titles.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


namespace Calleno.MMICommon
{
    class Scr_SPLCADiag : ScreenBase
    {
        /// <summary>
        /// Resource key suffixes for the row titles. Row nRow uses entry nRow-1, so this order must
        /// match the case order in FillMonitorData.
        /// </summary>
        private string[] m_szDataContent = 
        { 
            "Mode", "Running", "Feedhold", "Alarm", "Ready", "InPosition", "AbsMode", "ServoOn", 
            "TargetPosition", "TargetVelocity", "CurPosition", "CurVelocity", "MPGControl"
        };

	/// <summary>
	/// FillMonitorTitle indexes m_szDataContent up to this count, so it must not exceed that
	/// array's length of 13.
	/// </summary>
	private const int ROWS_PerPage = 13;
        private const int COLS_PerPage = 3;

        private OpenCNC.Forms.OCBrowser m_ocbSPLCADiag;
        private System.Windows.Forms.Timer m_tmr100ms;

        /// <summary>
        /// The current page is 1-based and kept between 1 and m_nTotalPage by On_KeyDown.
        /// </summary>
        private int m_nCurrentPage;
        private int m_nTotalPage;

        public Scr_SPLCADiag()
        {
            CreateScreen();
            InitFenuActionDic();
        }

        protected override void On_Hide(object sender, OpenCNC.Forms.ActionEventArgs e)
        {
            m_ocbSPLCADiag.UnRegisterPageUpdateInfo();
            m_ocbSPLCADiag.RefreshEnabled = false;
            // Stops the 100 ms refresh so no data is read while the screen is hidden.
            m_tmr100ms.Enabled = false;
        }

        /// <summary>
        /// Changing the page updates only the arrow labels here; the new page's data appears on the
        /// next timer tick.
        /// </summary>
        protected internal override void On_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyData)
            {
                case Keys.Right:
                    if (m_nCurrentPage < m_nTotalPage)
                    {
                        m_nCurrentPage++;
                        ChangeLabelState();
                    }
                    break;

                case Keys.Left:
                    if (m_nCurrentPage > 1)
                    {
                        m_nCurrentPage--;
                        ChangeLabelState();
                    }
                    break;

                default:
                    break;
            }
        }

        protected internal override void SetChildFocus()
        {
            m_ocbSPLCADiag.Focus();
        }

        protected override void On_Init()
        {
            m_ocbSPLCADiag = new OpenCNC.Forms.OCBrowser();
            m_tmr100ms = new System.Windows.Forms.Timer();
            AddBrowserControlIntoScreen(m_ocbSPLCADiag);

            m_ocbSPLCADiag.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbSPLCADiag.Location = new System.Drawing.Point(0, 0);
            m_ocbSPLCADiag.Size = new System.Drawing.Size(Width, Height);
            m_ocbSPLCADiag.BorderStyle = BorderStyle.None;

            m_tmr100ms.Interval = 100;
            m_tmr100ms.Enabled = false;
            m_tmr100ms.Tick += new System.EventHandler(tmr_100ms_Tick);
            Machine.Param.DoLanguageChange += new Machine.Param.LanguageChange(Param_DoLanguageChange);

            //===============================
            //自行初始化
            m_nCurrentPage = 1;
            // Rounds up, so seven axes give 7/3 = 2, plus 1 for the remainder, which makes 3
            // pages.
            m_nTotalPage = KrnlAPI.SerialPLCAxis.API.NumOfAxis / COLS_PerPage;
            if ((KrnlAPI.SerialPLCAxis.API.NumOfAxis % COLS_PerPage) != 0)
            {
                m_nTotalPage++;
            }
            // The page must be loaded before any ComponentProperty is written, because those
            // writes address its components.
            m_ocbSPLCADiag.LoadPage(Paths.Res.RePath("Screen\\SPLCADiag\\Brw_SPLCADiag_Main.xml"), true);
            FillMonitorTitle();
            FillMonitorData();
            ChangeLabelState();
        }

        protected override void On_Show()
        {
            m_ocbSPLCADiag.RegisterPageUpdateInfo();
            m_ocbSPLCADiag.RefreshEnabled = true;
            m_tmr100ms.Enabled = true;
        }

        private void CreateScreen()
        {
            ScreenName = "SPLCADiag";
            Text = ScreenName;
            m_szHelpFile = ScreenName;
        }

        private void InitFenuActionDic()
        {
            AddAction("DoShowSPLCADiagnostic", new DoActionHandler(DoShowSPLCADiagnostic));
        }

        private void DoShowSPLCADiagnostic(object sender, System.EventArgs e)
        {
            RaiseSwitchScreen();
        }

        private void FillMonitorTitle()
        {
            // Writes the localized title for each of the thirteen rows into the grid's title
            // column.
            for (int nRow = 1; nRow <= ROWS_PerPage; nRow++)
            {
                string szIndex = nRow.ToString();
                string szResName = "Browser::SPLCAMonitor::" + m_szDataContent[nRow-1];
                string szResString = OpenCNC.ResMap.Lookup(szResName);
                m_ocbSPLCADiag.ComponentProperty["MonitorGrid.Lab_SPLCAMonitorTitle[" + szIndex + "].Caption"] = szResString;
            }
        }

        private void FillMonitorData()
        {
            for (int nCol = 1; nCol <= COLS_PerPage; nCol++)
            {
                // Gives the 1-based axis number, so page 2, column 1 shows axis 1 + 1*3 = 4.
                int nAxis = nCol + (m_nCurrentPage - 1) * COLS_PerPage;
                // Columns past the last axis are blanked. With seven axes, page 3 shows axis 7 in
                // column 1 and leaves columns 2 and 3 empty.
                if (nAxis > KrnlAPI.SerialPLCAxis.API.NumOfAxis)
                {
                    m_ocbSPLCADiag.ComponentProperty["Lab_AxisHead_" + nCol.ToString() + ".Caption"] = "";

                    for (int nRow = 1; nRow <= ROWS_PerPage; ++nRow)
                    {
                        string szMonitorId = string.Format("MonitorGrid.Lab_SPLCAMonitor_{0}[{1}].Caption", nCol, nRow);
                        m_ocbSPLCADiag.ComponentProperty[szMonitorId] = "";
                    }
                }
                else
                {
                    OpenCNC.TSPLCAMonitor MonitoringData;
                    MonitoringData = KrnlAPI.SerialPLCAxis.API.GetMonitorData(nAxis);

                    //轴名称
                    string szResString;
                    //轴名称　-　No.
                    szResString = OpenCNC.ResMap.Lookup("Browser::SPLCAParam::AxisTitle::No") + nAxis.ToString();
                    //轴名称　-　轴
                    szResString += OpenCNC.ResMap.Lookup("Browser::SPLCAParam::AxisTitle::Axis");
                    m_ocbSPLCADiag.ComponentProperty["Lab_AxisHead_" + nCol.ToString() + ".Caption"] = szResString;

                    for (int nRow = 1; nRow <= ROWS_PerPage; nRow++)
                    {
                        string szMonitorId = string.Format("MonitorGrid.Lab_SPLCAMonitor_{0}[{1}].Caption", nCol, nRow);
                        string szMonitorData;
                        // Cases 0 to 12 match the entries of m_szDataContent in order.
                        switch (nRow - 1)
                        {
                            //模式显示
                            case 0:
                                szMonitorData = ModeDisplay(MonitoringData.nMode);
                                break;
                            case 1:
                                szMonitorData = BitDisplay(MonitoringData.bRunning);
                                break;
                            case 2:
                                szMonitorData = BitDisplay(MonitoringData.bFeedhold);
                                break;
                            case 3:
                                szMonitorData = BitDisplay(MonitoringData.bAlarm);
                                break;
                            case 4:
                                szMonitorData = BitDisplay(MonitoringData.bReady);
                                break;
                            case 5:
                                szMonitorData = BitDisplay(MonitoringData.bReached);
                                break;
                            case 6:
                                szMonitorData = BitDisplay(MonitoringData.bAbsMode);
                                break;
                            case 7:
                                szMonitorData = BitDisplay(MonitoringData.bServoOn);
                                break;
                            //10进制、三位小数显示
                            case 8:
                                // The raw position is divided by 1000 and shown with three
                                // decimals, so 12345 gives "12.345".
                                double TargetPosition = Convert.ToDouble(MonitoringData.TargetPosition) / 1000;
                                szMonitorData = TargetPosition.ToString("0.000");
                                break;
                            //10进制显示
                            case 9:
                                // The velocity is shown as its raw value, with no scaling.
                                szMonitorData = MonitoringData.TargetVelocity.ToString();
                                break;
                            //10进制、三位小数显示
                            case 10:
                                double CurPosition = Convert.ToDouble(MonitoringData.CurPosition) / 1000;
                                szMonitorData = CurPosition.ToString("0.000");
                                break;
                            //10进制显示
                            case 11:
                                szMonitorData = MonitoringData.CurVelocity.ToString();
                                break;
                            case 12:
                                szMonitorData = BitDisplay(MonitoringData.bMPGCtrl);
                                break;
                            // This case is reached only if ROWS_PerPage is raised above 13.
                            default:
                                szMonitorData = "---";
                                break;
                        }
                        m_ocbSPLCADiag.ComponentProperty[szMonitorId] = szMonitorData;
                    }
                }
            }
        }

        private void ChangeLabelState()
        {
            // The previous and next arrows are hidden on the first and last pages. Visibility is
            // set with the strings "True" and "False".
            if (m_nCurrentPage == 1)
            {
                m_ocbSPLCADiag.ComponentProperty["Lab_AxisPrev.Visible"] = "False";
            }
            else
            {
                m_ocbSPLCADiag.ComponentProperty["Lab_AxisPrev.Visible"] = "True";
            }

            if (m_nCurrentPage == m_nTotalPage)
            {
                m_ocbSPLCADiag.ComponentProperty["Lab_AxisNext.Visible"] = "False";
            }
            else
            {
                m_ocbSPLCADiag.ComponentProperty["Lab_AxisNext.Visible"] = "True";
            }
        }

        /// <summary>
        /// Any nonzero flag shows as "FF", and zero shows as "0".
        /// </summary>
        private string BitDisplay(int nValue)
        {
            if (nValue != 0)
            {
                return "FF";
            }
            else
            {
                return "0";
            }
        }

        /// <summary>
        /// Modes 0, 1 and 2 map to localized names, and any other mode shows as its number.
        /// </summary>
        private string ModeDisplay(int nMode)
        {
            if (nMode == 0)
            {
                return OpenCNC.ResMap.Lookup("Browser::SPLCAMonitor::Mode::Posing");
            }
            else if (nMode == 1)
            {
                return OpenCNC.ResMap.Lookup("Browser::SPLCAMonitor::Mode::Velocity");
            }
            else if (nMode == 2)
            {
                return OpenCNC.ResMap.Lookup("Browser::SPLCAMonitor::Mode::MPG");
            }
            else
            {
                return nMode.ToString();
            }
        }

        /// <summary>
        /// Rewrites the current page's headers and data every 100 ms while the screen is shown.
        /// </summary>
        private void tmr_100ms_Tick(object sender, System.EventArgs e)
        {
            FillMonitorData();
        }

        /// <summary>
        /// Rewrites only the row titles; the axis headers take the new language on the next timer
        /// tick.
        /// </summary>
        private void Param_DoLanguageChange()
        {
            FillMonitorTitle();
        }

    }
}
