/*
 * Shows and edits a 96-tool life table kept in a 1000-word block mirrored between registry
 * variables and PLC R registers from index 2100. Tool n owns ten words from offset 10*n: 0 turret,
 * 1 group, 2 flag bits, 3 current life, 4 max life, 5 announce life, 6 status. When tool
 * management is enabled at construction, the block is copied from registry to R, and the browser
 * and a 300 ms timer are built. Each tick reads the R block, writes changed words to the registry,
 * recomputes statuses and, while shown, fills twelve rows. Edits write R registers only, so the
 * next tick persists them.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using System.Text.RegularExpressions;

namespace Calleno.MMICommon
{
    class Scr_ToolManagement : ScreenBase
    {
        /// <summary>
        /// Highest tool number and the upper bound for turret and group input; eight pages of
        /// twelve rows end exactly at tool 96.
        /// </summary>
        private const int MAX_TOOL_NUM = 96;
        OCBrowser m_ocbToolManagement;
        Timer m_tmr300ms;
        bool m_bOnShow = false;
        /// <summary>
        /// Zero-based page shown, 0 to 7; row r (1 to 12) on page p is tool 12*p + r.
        /// </summary>
        int m_nPageNo = 0;
        /// <summary>
        /// Last known copy of the 1000-word block; the tick compares against it to decide which
        /// words go to the registry, so it must be seeded before the first tick.
        /// </summary>
        int[] m_nToolMgrBuf = new int[1000];

        public Scr_ToolManagement()
        {
            ScreenName = "ToolManagement";
            m_szHelpFile = ScreenName;

            // The browser control and the timer are created only on this path, when tool
            // management is enabled at construction.
            if (Machine.Param.isToolMgrEnable)
            {
                WriteLtoR();
                On_Init();
            }

            // Tool management can be toggled later; the handler updates the fenu button and
            // re-seeds or stops the register syncing.
            Sys.CncEvent.CncParamChanged += new EventHandler(OnParamChanged);

            InitFenuActionDic();
        }

        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            RaisePutHint(null, new HintEventArgs(""));
            // Stops browser refresh; the tick keeps syncing registers while hidden but skips row
            // updates once m_bOnShow is false.
            m_ocbToolManagement.RefreshEnabled = false;
            m_bOnShow = false;

        }

        protected internal override void On_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.PageDown:
                    m_nPageNo++;
                    // Wraps past the last page 7 back to 0, and PageUp wraps 0 to 7, keeping shown
                    // tool numbers within 1 to 96.
                    if (m_nPageNo > 7)
                    {
                        m_nPageNo = 0;
                    }
                    break;
                case Keys.PageUp:
                    m_nPageNo--;
                    if (m_nPageNo < 0)
                    {
                        m_nPageNo = 7;
                    }
                    break;
                default:
                    break;
            }

        }

        protected internal override void SetChildFocus()
        {
            m_ocbToolManagement.Focus();
        }

        protected override void On_Init()
        {
            m_ocbToolManagement = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbToolManagement);
            m_ocbToolManagement.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            //Location & Size
            m_ocbToolManagement.Location = new Point(0, 0);
            m_ocbToolManagement.Size = new Size(Width, Height);
            //Color
            m_ocbToolManagement.BackColor = Color.FromArgb(0xD0, 0xD0, 0xD0);

            // Stays hidden until On_Show makes it visible, brings it to front and enables refresh.
            m_ocbToolManagement.Visible = false;

            m_ocbToolManagement.OnRequestEdit += new OCBrowser.RequestEditEventHandler(m_ocbToolManagement_OnRequestEdit);
            m_ocbToolManagement.OnHintChanged += new OCBrowser.HintChangedEventHandler(m_ocbToolManagement_OnHintChanged);
            m_ocbToolManagement.LoadPage(Paths.Res.RePath("Screen\\ToolManagement\\Brw_ToolManagement_main.xml"), true);
            m_ocbToolManagement.RefreshEnabled = false;



            m_tmr300ms = new Timer();
            m_tmr300ms.Interval = 300;
            m_tmr300ms.Tick += new EventHandler(m_tmr300ms_Tick);
            // The timer starts at once, so register syncing runs even before the screen is first
            // shown.
            m_tmr300ms.Enabled = true;
        }

        protected override void On_Show()
        {
            m_ocbToolManagement.Visible = true;
            m_ocbToolManagement.BringToFront();
            m_ocbToolManagement.Focus();
            m_ocbToolManagement.RefreshEnabled = true;
            m_bOnShow = true;
            // Each show starts at page 0, tools 1 to 12.
            m_nPageNo = 0;
        }

        protected override void OnResize(EventArgs e)
        {
            Rectangle rect = GetClientRect();

            // Null when the constructor skipped On_Init because tool management was disabled.
            if (m_ocbToolManagement != null)
            {
                m_ocbToolManagement.Location = new Point(rect.X, rect.Y);
                m_ocbToolManagement.Size = new Size(rect.Width, rect.Height);
            }
            base.OnResize(e);
        }

        /// <summary>
        /// Copies registry variables 2100 to 3099 into the same R registers and into the buffer, so
        /// the first tick finds no difference and writes nothing back.
        /// </summary>
        void WriteLtoR()
        {
            for (int i = 0; i < 1000; i++)
            {
                int nTemp = Cnc.RegistryVar[2100 + i];
                Cnc.PLC.RRegister[2100 + i] = nTemp;
                m_nToolMgrBuf[i] = nTemp;
            }
        }

        void InitFenuActionDic()
        {
            // Registers the fenu action that switches to this screen.
            AddAction("ShowMenuTooManager", new DoActionHandler(ShowMenuTooManager));
        }

        void ShowMenuTooManager(Object sender, EventArgs e)
        {
            RaiseSwitchScreen();
        }
        void OnParamChanged(object sender, EventArgs e)
        {
            // Acts only when the tool management parameter itself changed.
            if (Machine.Param.ToolMgr_isChange()) // ToolMgr is changed
            {
                changeToolManagBtn();
                P3228Change();

            }

        }
        /// <summary>
        /// Button visibility follows the enable flag.
        /// </summary>
        private void changeToolManagBtn()
        {
            if (Machine.Param.isToolMgrEnable)
            {
                Sys.Fenubar.Button["ToolManagement"].Visible();
            }
            else
            {
                Sys.Fenubar.Button["ToolManagement"].Invisible();
            }
        }

        /// <summary>
        /// When enabled, re-seeds R registers from the registry and reloads the screen; the timer
        /// runs only while enabled.
        /// </summary>
        void P3228Change()
        {
            if (Machine.Param.isToolMgrEnable)
            {
                WriteLtoR();
                LoadScreen();
            }

            m_tmr300ms.Enabled = Machine.Param.isToolMgrEnable;
        }

        void SetRValue(string szComponentName)
        {
            // Takes the number between the brackets and adds one for a 1-based row; "inp_Turr[3]"
            // on page 2 gives row 4 and tool 28, whose turret word is R register 2100 + 280 =
            // 2380.
            int nRow = Convert.ToInt32(szComponentName.Substring(szComponentName.IndexOf("[") + 1, szComponentName.IndexOf("]") - (szComponentName.IndexOf("[") + 1))) + 1;
            int nToolId = (12 * m_nPageNo) + nRow;
            // Turret and group share one check: non-numeric input or values outside 0 to 96 show a
            // message and write nothing.
            if (szComponentName.StartsWith("inp_Turr") || szComponentName.StartsWith("inp_Gp"))
            {
                int nNum = 0;
                try
                {
                    nNum = Convert.ToInt32(m_szInputLineValue);
                }
                catch
                {
                    ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrNumberOnly"));
                    return;
                }

                if (nNum > MAX_TOOL_NUM || nNum < 0)
                {
                    ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                    return;
                }

                if (szComponentName.StartsWith("inp_Turr"))
                {
                    Cnc.PLC.RRegister[2100 + (nToolId * 10) + 0] = nNum;
                }
                else // szComponentName.StartsWith("inp_Gp")
                {
                    Cnc.PLC.RRegister[2100 + (nToolId * 10) + 1] = nNum;
                }

            }
            if (szComponentName.StartsWith("inp_infoLU"))
            {
                switch (m_szInputLineValue.ToUpper())
                {
                    case "L":
                        // Flag word bits are 0x02 L/U, 0x04 B/N, 0x08 T/C and 0x10 R/-; each
                        // letter sets or clears only its bit, and any other input changes nothing.
                        Cnc.PLC.RRegister[2100 + (nToolId * 10) + 2] = Cnc.PLC.RRegister[2100 + (nToolId * 10) + 2] |  0x02;
                        break;
                    case "U":
                        Cnc.PLC.RRegister[2100 + (nToolId * 10) + 2] = Cnc.PLC.RRegister[2100 + (nToolId * 10) + 2] & ~0x02;
                        break;
                    default:
                        break;
                }
            }
            if (szComponentName.StartsWith("inp_infoBN"))
            {
                switch (m_szInputLineValue.ToUpper())
                {
                    case "B":
                        Cnc.PLC.RRegister[2100 + (nToolId * 10) + 2] = Cnc.PLC.RRegister[2100 + (nToolId * 10) + 2] |  0x04;
                        break;
                    case "N":
                        Cnc.PLC.RRegister[2100 + (nToolId * 10) + 2] = Cnc.PLC.RRegister[2100 + (nToolId * 10) + 2] & ~0x04;
                        break;
                    default:
                        break;
                }
            }
            if (szComponentName.StartsWith("inp_infoTC"))
            {
                switch (m_szInputLineValue.ToUpper())
                {
                    case "T":
                        Cnc.PLC.RRegister[2100 + (nToolId * 10) + 2] = Cnc.PLC.RRegister[2100 + (nToolId * 10) + 2] |  0x08;
                        break;
                    case "C":
                        Cnc.PLC.RRegister[2100 + (nToolId * 10) + 2] = Cnc.PLC.RRegister[2100 + (nToolId * 10) + 2] & ~0x08;
                        break;
                    default:
                        break;
                }
            }
            if (szComponentName.StartsWith("inp_infoR"))
            {
                switch (m_szInputLineValue.ToUpper())
                {
                    case "R":
                        Cnc.PLC.RRegister[2100 + (nToolId * 10) + 2] = Cnc.PLC.RRegister[2100 + (nToolId * 10) + 2] |  0x10;
                        break;
                    case "-":
                        Cnc.PLC.RRegister[2100 + (nToolId * 10) + 2] = Cnc.PLC.RRegister[2100 + (nToolId * 10) + 2] & ~0x10;
                        break;
                    default:
                        break;
                }
            }
            if (szComponentName.StartsWith("inp_curLife"))
            {
                // TransperToSec returns -1 for input it cannot parse, so negative results are
                // dropped without a message.
                int value = TransperToSec(m_szInputLineValue);

                if (value >= 0)
                {
                    Cnc.PLC.RRegister[2100 + (nToolId * 10) + 3] = value;
                }
            }
            if (szComponentName.StartsWith("inp_maxLife"))
            {
                int value = TransperToSec(m_szInputLineValue);

                if (value >= 0)
                {
                    Cnc.PLC.RRegister[2100 + (nToolId * 10) + 4] = value;
                }
            }
            if (szComponentName.StartsWith("inp_announce"))
            {
                int value = TransperToSec(m_szInputLineValue);

                if (value >= 0)
                {
                    Cnc.PLC.RRegister[2100 + (nToolId * 10) + 5] = value;
                }
            }
            if (szComponentName.StartsWith("inp_status"))
            {
                try
                {
                    int value = Convert.ToInt32((m_szInputLineValue));
                    // Numbers 0 to 5 are stored as the status, any other number stores 0, and
                    // non-numeric input is ignored.
                    if (value >= 0 && value <= 5)
                    {
                        Cnc.PLC.RRegister[2100 + (nToolId * 10) + 6] = Convert.ToInt32(m_szInputLineValue);
                    }
                    else
                    {
                        Cnc.PLC.RRegister[2100 + (nToolId * 10) + 6] = 0;
                    }
                }
                catch
                {
                }

            }
        }

        /// <summary>
        /// Accepts three one- or two-digit fields split by slashes or colons, or a plain number.
        /// The first field counts as is, the second times 60, the third times 3600, so "30:15:2"
        /// gives 30 + 900 + 7200 = 8130. Returns -1 when nothing matches or conversion fails.
        /// </summary>
        int TransperToSec(string str)
        {
            Regex MMdd = new Regex(@"^[0-9]{1,2}/[0-9]{1,2}/[0-9]{1,2}$");
            Regex HHmm = new Regex(@"^[0-9]{1,2}:[0-9]{1,2}:[0-9]{1,2}$");
            int value = -1;
            try
            {
                if (MMdd.IsMatch(str))
                {

                    string[] strBuf = str.Split('/');
                    value = Convert.ToInt32(strBuf[0]) + Convert.ToInt32(strBuf[1]) * 60 + Convert.ToInt32(strBuf[2]) * 3600;

                }
                else if (HHmm.IsMatch(str))
                {

                    string[] strBuf = str.Split(':');
                    value = Convert.ToInt32(strBuf[0]) + Convert.ToInt32(strBuf[1]) * 60 + Convert.ToInt32(strBuf[2]) * 3600;

                }
                else if (Num.isNumber(str))
                {
                    value = Convert.ToInt32(str);

                }
            }
            catch
            {

            }

            return value;
        }

        void m_tmr300ms_Tick(object sender, EventArgs e)
        {
            // Disabled while working and re-enabled at the end, so the interval restarts only
            // after this tick's work is done.
            m_tmr300ms.Enabled = false;
            int[] nLr2100 = new int[1000];
            nLr2100 = Cnc.PLC.RRegister.Dump(2100, 1000);
            for (int i = 0; i < 1000; i++)
            {
                // Only words changed since the last tick are written to the registry; the buffer
                // takes the fresh value either way.
                if (nLr2100[i] != m_nToolMgrBuf[i])
                {
                    Cnc.RegistryVar[2100 + i] = nLr2100[i];
                }
                m_nToolMgrBuf[i] = nLr2100[i];
            }
            // Works on the values just read; statuses it writes to R registers differ from the
            // buffer and reach the registry on the next tick.
            UpdateToolStatus();

            if (m_bOnShow)
            {
                for (int i = 1; i <= 12; i++)
                {
                    int nToolId = (12 * m_nPageNo) + i;

                    // Row labels use two digits, e.g. tool 5 shows "05".
                    m_ocbToolManagement.ComponentProperty["lal_No[" + (i - 1) + "].Caption"] = nToolId.ToString("00");
                    m_ocbToolManagement.ComponentProperty["inp_Turr[" + (i - 1) + "].Value"] = m_nToolMgrBuf[(10 * nToolId) + 0].ToString();
                    m_ocbToolManagement.ComponentProperty["inp_Gp[" + (i - 1) + "].Value"] = m_nToolMgrBuf[(10 * nToolId) + 1].ToString();

                    if ((m_nToolMgrBuf[(10 * nToolId) + 2] & 0x02) != 0)
                    {
                        m_ocbToolManagement.ComponentProperty["inp_infoLU[" + (i - 1) + "].Value"] = "L";
                    }
                    else
                    {
                        m_ocbToolManagement.ComponentProperty["inp_infoLU[" + (i - 1) + "].Value"] = "U";
                    }
                    if ((m_nToolMgrBuf[(10 * nToolId) + 2] & 0x04) != 0)
                    {
                        m_ocbToolManagement.ComponentProperty["inp_infoBN[" + (i - 1) + "].Value"] = "B";
                    }
                    else
                    {
                        m_ocbToolManagement.ComponentProperty["inp_infoBN[" + (i - 1) + "].Value"] = "N";
                    }
                    if ((m_nToolMgrBuf[(10 * nToolId) + 2] & 0x08) != 0)
                    {
                        m_ocbToolManagement.ComponentProperty["inp_infoTC[" + (i - 1) + "].Value"] = "T";
                    }
                    else
                    {
                        m_ocbToolManagement.ComponentProperty["inp_infoTC[" + (i - 1) + "].Value"] = "C";
                    }
                    if ((m_nToolMgrBuf[(10 * nToolId) + 2] & 0x10) != 0)
                    {
                        m_ocbToolManagement.ComponentProperty["inp_infoR[" + (i - 1) + "].Value"] = "R";
                    }
                    else
                    {
                        m_ocbToolManagement.ComponentProperty["inp_infoR[" + (i - 1) + "].Value"] = "-";
                    }
                    // Bit 0x08 (T) also switches the three life fields to time input format;
                    // otherwise they take long values.
                    string strType = "Long";
                    if ((m_nToolMgrBuf[(10 * nToolId) + 2] & 0x08) != 0)
                    {
                        strType = "Time";
                    }

                    m_ocbToolManagement.ComponentProperty["inp_curLife[" + (i - 1) + "].InputFormat"] = strType;
                    m_ocbToolManagement.ComponentProperty["inp_maxLife[" + (i - 1) + "].InputFormat"] = strType;
                    m_ocbToolManagement.ComponentProperty["inp_announce[" + (i - 1) + "].InputFormat"] = strType;

                    m_ocbToolManagement.ComponentValue["inp_curLife[" + (i - 1) + "]"] = m_nToolMgrBuf[(10 * nToolId) + 3];
                    m_ocbToolManagement.ComponentValue["inp_maxLife[" + (i - 1) + "]"] = m_nToolMgrBuf[(10 * nToolId) + 4];
                    m_ocbToolManagement.ComponentValue["inp_announce[" + (i - 1) + "]"] = m_nToolMgrBuf[(10 * nToolId) + 5];


                    // Status words outside 1 to 5 fall into the default and show the same text as
                    // NO_MANAGE.
                    switch (m_nToolMgrBuf[(10 * nToolId) + 6])
                    {
                        case (int)ToolStatus.NOT_USE:
                            {
                                m_ocbToolManagement.ComponentValue["inp_status[" + (i - 1) + "]"] = ResMap.Lookup("ToolManagement::Disable");
                                break;
                            }
                        case (int)ToolStatus.USABLE:
                            {
                                m_ocbToolManagement.ComponentValue["inp_status[" + (i - 1) + "]"] = ResMap.Lookup("ToolManagement::Enable");
                                break;
                            }
                        case (int)ToolStatus.PRE_WARN_LIFE_END:
                            {
                                m_ocbToolManagement.ComponentValue["inp_status[" + (i - 1) + "]"] = ResMap.Lookup("ToolManagement::AlmostOver");
                                break;
                            }
                        case (int)ToolStatus.LIFE_END:
                            {
                                m_ocbToolManagement.ComponentValue["inp_status[" + (i - 1) + "]"] = ResMap.Lookup("ToolManagement::Over");
                                break;
                            }
                        case (int)ToolStatus.DAMAGE:
                            {
                                m_ocbToolManagement.ComponentValue["inp_status[" + (i - 1) + "]"] = ResMap.Lookup("ToolManagement::Damage");
                                break;
                            }
                        case (int)ToolStatus.NO_MANAGE:
                        default:
                            {
                                m_ocbToolManagement.ComponentValue["inp_status[" + (i - 1) + "]"] = ResMap.Lookup("ToolManagement::NoMNG");
                                break;
                            }
                    }

                }
            }

            m_tmr300ms.Enabled = true;
        }

        void m_ocbToolManagement_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            m_szInputLineValue = RaiseReadInputLine();
            // Empty input is marked handled and nothing is written.
            if (m_szInputLineValue.Length == 0)
            {
                e.bHandled = true;
                return;
            }
            // When tool management is disabled, the request is left unhandled for the browser.
            if (Machine.Param.isToolMgrEnable)
            {
                e.bHandled = true;
                SetRValue(e.ComponentName);
            }
        }
        void m_ocbToolManagement_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            RaisePutHint(null, new HintEventArgs(m_ocbToolManagement.HintLine));
        }

        /// <summary>
        /// Recomputes the status of each of tools 1 to 96 whose status is not NO_MANAGE, NOT_USE or
        /// DAMAGE. With max life 1000 and announce 100 the threshold is 900: current 950 gives
        /// PRE_WARN_LIFE_END, 1000 or more gives LIFE_END, 900 or less gives USABLE.
        /// </summary>
        void UpdateToolStatus()
        {
            int nRSFLG_TLIFE = 0;
            for (int i = 1; i <= MAX_TOOL_NUM; i++)
            {
                int nToolStatus = m_nToolMgrBuf[(10 * i) + 6];
                if (nToolStatus != (int)ToolStatus.NO_MANAGE && nToolStatus != (int)ToolStatus.NOT_USE &&
                    nToolStatus != (int)ToolStatus.DAMAGE)
                {
                    int nCurrentLife = m_nToolMgrBuf[(10 * i) + 3];
                    int nMaxLife = m_nToolMgrBuf[(10 * i) + 4];
                    int nAlmostOverLife = m_nToolMgrBuf[(10 * i) + 5];
                    int nToalRemaining = nMaxLife - nAlmostOverLife;

                    if (nCurrentLife >= nMaxLife)
                    {
                        Cnc.PLC.RRegister[2100 + (10 * i) + 6] = (int)ToolStatus.LIFE_END;
                        nRSFLG_TLIFE = 1;
                    }
                    else if (nCurrentLife > nToalRemaining)
                    {
                        Cnc.PLC.RRegister[2100 + (10 * i) + 6] = (int)ToolStatus.PRE_WARN_LIFE_END;

                    }
                    else
                    {
                        Cnc.PLC.RRegister[2100 + (10 * i) + 6] = (int)ToolStatus.USABLE;
                    }
                }
            }
            // Set to 1 when any tool reached LIFE_END in this pass, else 0; index 3100 lies just
            // past the mirrored block, so the tick never copies it to the registry.
            Cnc.PLC.RRegister[3100] = nRSFLG_TLIFE;
        }
        /// <summary>
        /// Values of each tool's status word at offset 6, shared by the tick display and
        /// UpdateToolStatus.
        /// </summary>
        enum ToolStatus
        {
            NO_MANAGE = 0,
            NOT_USE = 1,
            USABLE = 2,
            PRE_WARN_LIFE_END = 3,
            LIFE_END = 4,
            DAMAGE = 5
        }

    }
}
