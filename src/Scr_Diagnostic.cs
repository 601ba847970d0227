/*
 * Shows live CNC controller data in one OCBrowser control: PLC I, O, C, S and A bit tables, R
 * registers, timers, counters, system debug data, global variables, coordinate system variables
 * and a fast system-data summary. Menu actions registered by name in InitFenuActionDic load the
 * matching browser page and set m_nDiag_DataType, which paging and redrawing both switch on. While
 * the screen is shown, a 100 ms WinForms timer calls UpdateDiagData, which dumps one page of the
 * selected data from Cnc and writes it into browser captions. Global variables are laid out by
 * GlobalPage only when their page changes. Page Up, Page Down and the Goto dialogs move per-mode
 * page indexes, which the next redraw reads.
 */
using System;
using System.Windows.Forms;
using Calleno.OpenCNC.Forms;

using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    /// <summary>
    /// All per-mode page positions live in fields, and no DoShow handler resets them, so leaving a
    /// mode and coming back resumes at the same page.
    /// </summary>
    internal class Scr_Diagnostic : ScreenBase
    {
        private enum LogFindMode : ushort
        {
            Date = 1,
            Time,
            TimeNextPrev,
            IBit,
            Alarm
        }

        public enum SelectStep
        {
            SELECTITEM = 0,
            FILENAME,
            FILECOMMENT,
            QUERY,
            INTERNALSBQUERY,
            FILEANDITEM,
            BACKFILENAME,
            BACKFILECOMMENT,
            BACKSELECTITEM,
            BACKFILEANDITEM
        }
        /// <summary>
        /// Serves as the mode code for system data: it is the case label in KeyProcess and
        /// UpdateDiagData and the value DoDisplaySysData stores. System data pages themselves run 0
        /// to 10 through literals.
        /// </summary>
        const int m_nGridSystemDataMaxPage = 11;
        /// <summary>
        /// Number of timer or counter pages (0 to 3, 64 entries each, 256 in all), and also the
        /// number of rows UpdateDiagData draws per page.
        /// </summary>
        const int m_nTimerCounterPage = 4;
        /// <summary>
        /// Holds the latest 260-byte bit dump; the initial array is replaced by each Cnc dump in
        /// UpdateDiagData.
        /// </summary>
        private byte[] m_BitsData = new byte[260];
        OCBrowser m_ocbDiagTable;
        /// <summary>
        /// Drives UpdateDiagData every 100 ms; it runs only between On_Show and On_Hide.
        /// </summary>
        System.Windows.Forms.Timer m_tmr_100ms;
        /// <summary>
        /// ForeColor of Dis_Col1, read from the IOCSA page XML in On_Init and used to restore a red
        /// bit cell once its byte is no longer 0xFF.
        /// </summary>
        private string m_szIOCSANormalForeColor;

        private bool m_isIBitPage = true;
        /// <summary>
        /// Register page count: 410 pages of 160 registers cover indexes 0 to 65535 (410 × 160 =
        /// 65600).
        /// </summary>
        private int m_nGridRegMaxPage;
        /// <summary>
        /// Current display mode: 0 to 4 are I, O, C, S and A bits, 5 registers, 6 timers, 7
        /// counters, 11 system data, 12 global variables, 13 coordinate variables and 14 fast
        /// system data. Set by the DoShow handlers and read by KeyProcess and UpdateDiagData.
        /// </summary>
        private int m_nDiag_DataType;
        /// <summary>
        /// Half index (0 or 1) for each bit table; half 1 starts at bit byte 260.
        /// </summary>
        private int m_nIndex_I,
                         m_nIndex_O,
                         m_nIndex_C,
                         m_nIndex_S,
                         m_Index_A;
        /// <summary>
        /// Page index for each mode. m_nm_nTimerPageIndex is the one used for counters, separate
        /// from m_nTimerPageIndex, so timers and counters page independently.
        /// </summary>
        private int m_nSysDataPageIndex,
                         m_nRegisterPageIndex,
                         m_nGlobalPageIndex,
                         m_nCoordPageIndex,
                         m_nTimerPageIndex,
                         m_nm_nTimerPageIndex;
        #region Init
        /// <summary>
        /// Sets the screen names, the register page count and the action table. The browser and
        /// timer are built later, in On_Init.
        /// </summary>
        public Scr_Diagnostic()
        {
            CreateScreen();
            m_nGridRegMaxPage = 410;
            InitFenuActionDic();
        }

        #region Fenu Event
        /// <summary>
        /// Stops the timer, stops browser refresh and drops update registration so no dumps run
        /// while the screen is hidden; On_Show reverses all three.
        /// </summary>
        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            m_ocbDiagTable.UnRegisterPageUpdateInfo();
            m_tmr_100ms.Enabled = false;
            m_ocbDiagTable.RefreshEnabled = false;
        }

        /// <summary>
        /// Forwards every key to KeyProcess, which acts only on Page Up and Page Down.
        /// </summary>
        protected internal override void On_KeyDown(object sender, KeyEventArgs e)
        {
            KeyProcess(e);
        }

        #endregion

        protected internal override void SetChildFocus()
        {
            // The null check covers calls made before On_Init has created the browser.
            if (m_ocbDiagTable != null)
            {
                m_ocbDiagTable.Focus();
            }
        }

        public void InitFenuActionDic()
        {
            AddAction("ShowMenuDiagnostic", DoShowPLC_I_Bit);
            AddAction("DoBackToSysFile", SwitchPreScreen);
            AddAction("ShowMenuPLC", DoShowPLC_I_Bit);
            AddAction("DoShowPLC.I.Bit", DoShowPLC_I_Bit);
            AddAction("DoShowPLC.IO.Bit", DoShowPLC_IO_Bit);
            AddAction("DoShowPLC.O.Bit", DoShowPLC_O_Bit);
            AddAction("DoShowPLC.C.Bit", DoShowPLC_C_Bit);
            AddAction("DoShowPLC.S.Bit", DoShowPLC_S_Bit);
            AddAction("DoShowPLC.A.Bit", DoShowPLC_A_Bit);
            AddAction("DoShowPLC.Reg", DoShowPLC_Reg);
            AddAction("DoPLCRegGoTo", GotoPLCRegVar);
            AddAction("DoShowPLC.Timer", DoShowPLC_Timer);
            AddAction("DoShowPLC.Counter", DoShowPLC_Counter);
            AddAction("DoDisplaySysData", DoDisplaySysData);
            AddAction("DoSysDataGoTo", DoSysDataGoTo);
            AddAction("DoDisplayComVar", DoDisplayComVar);
            AddAction("DoComVarGoTo", GotoComVar);
            AddAction("DoClearInput", DoClearInput);
            AddAction("DoDisplayCoordVar", DoDisplayCoordVar);
            AddAction("DoCoordVarGoTo", GotoCoordVar);
            AddAction("DoShowFastSysData", DoShowFastSysData);
            AddAction("DoShowFastAxiesData", DoShowFastAxiesData);
        }
        /// <summary>
        /// Builds a full-size browser and the 100 ms timer, both left disabled until On_Show starts
        /// them.
        /// </summary>
        protected override void On_Init()
        {
            m_ocbDiagTable = new OCBrowser();
            this.AddBrowserControlIntoScreen(m_ocbDiagTable);

            m_ocbDiagTable.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbDiagTable.Location = new System.Drawing.Point(0, 0);
            m_ocbDiagTable.Size = new System.Drawing.Size(Width, Height);
            m_ocbDiagTable.RefreshEnabled = false;
            m_ocbDiagTable.Text = "ocBrowser1";
            m_tmr_100ms = new System.Windows.Forms.Timer();
            m_tmr_100ms.Interval = 100;
            m_tmr_100ms.Enabled = false;
            m_tmr_100ms.Tick += new EventHandler(tmr_100ms_Tick);
            // Loads each page XML in turn. The IOCSA page is loaded last, which matches the
            // default mode 0 and the I Bits title set next.
            m_ocbDiagTable.LoadPage(Paths.Res.RePath(@"Screen\Diagnostic\Brw_Diagnostic_Main.xml"), true);
            m_ocbDiagTable.LoadPage(Paths.Res.RePath(@"Screen\Diagnostic\Brw_Diagnostic_SysData.xml"), true);
            m_ocbDiagTable.LoadPage(Paths.Res.RePath(@"Screen\Diagnostic\Brw_Diagnostic_Register.xml"), true);
            m_ocbDiagTable.LoadPage(Paths.Res.RePath(@"Screen\Diagnostic\Brw_Diagnostic_IOCSA.xml"), true);
            m_ocbDiagTable.ComponentProperty["lbl_TableTitle.Caption"] = "I Bits";
            // Reads the bit cells' default text color from the same XML so UpdateDiagData can
            // restore it after showing a cell in red.
            m_szIOCSANormalForeColor = CustomApi.GetXmlNodeSubValue(Paths.Res.RePath(@"Screen\Diagnostic\Brw_Diagnostic_IOCSA.xml"),
                                       "Dis_Col1", "ForeColor");

        }
        #region Show & Hide
        protected override void On_Show()
        {
            // Mirrors On_Hide: registers the page again, then resumes the 100 ms redraw and
            // browser refresh.
            m_ocbDiagTable.RegisterPageUpdateInfo();
            m_ocbDiagTable.BringToFront();
            m_tmr_100ms.Enabled = true;
            m_ocbDiagTable.RefreshEnabled = true;
            PutMainTitle("STR::MMI::Diagnostic::Title");
        }
        #endregion
        /// <summary>
        /// Outer guard around UpdateDiagData, which already has its own catch. The timer stays
        /// enabled after an error, so the next tick tries again.
        /// </summary>
        private void tmr_100ms_Tick(object sender, EventArgs e)
        {
            try
            {
                UpdateDiagData();
            }
            catch (Exception ex)
            {
                ShowMessageBox.Show(@"DiagTimer " + ex.Message);
            }
        }                        
        #endregion
        #region Screen
        /// <summary>
        /// Names the screen and its help file Diagnostic; the help section within that file is set
        /// per mode by the DoShow handlers.
        /// </summary>
        private void CreateScreen()
        {            
            this.ClientSize = new System.Drawing.Size(this.Width, this.Height);
            this.Text = "Diagnostic";

            ScreenName = "Diagnostic";
            m_szHelpFile = ScreenName;
        }
        #endregion


        #region Cycled task
        /// <summary>
        /// Page Down (Keys.Next) moves the page index for the current mode forward. Bit tables have
        /// only two halves, so the key simply toggles 0 and 1. Register, timer, counter and system
        /// data pages wrap at the end and are redrawn by the next timer tick. Global and coordinate
        /// pages stop at their last page and are redrawn here at once.
        /// </summary>
        private void KeyProcess(System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == System.Windows.Forms.Keys.Next)
            {
                switch (m_nDiag_DataType)
                {
                    case 0:
                        if (m_nIndex_I == 0)
                        {
                            m_nIndex_I = 1;
                        }
                        else
                        {
                            m_nIndex_I = 0;
                        }
                        break;
                    case 1:
                        if (m_nIndex_O == 0)
                        {
                            m_nIndex_O = 1;
                        }
                        else
                        {
                            m_nIndex_O = 0;
                        }
                        break;
                    case 2:
                        if (m_nIndex_C == 0)
                        {
                            m_nIndex_C = 1;
                        }
                        else
                        {
                            m_nIndex_C = 0;
                        }
                        break;
                    case 3:
                        if (m_nIndex_S == 0)
                        {
                            m_nIndex_S = 1;
                        }
                        else
                        {
                            m_nIndex_S = 0;
                        }
                        break;
                    case 4:
                        if (m_Index_A == 0)
                        {
                            m_Index_A = 1;
                        }
                        else
                        {
                            m_Index_A = 0;
                        }
                        break;
                    case 5:
                        // Wraps: from page 409 the next key goes to page 0.
                        if (m_nRegisterPageIndex < m_nGridRegMaxPage - 1)
                        {
                            m_nRegisterPageIndex++;
                        }
                        else
                        {
                            m_nRegisterPageIndex = 0;
                        }
                        break;
                    case 6:
                        if (m_nTimerPageIndex < m_nTimerCounterPage - 1)
                        {
                            m_nTimerPageIndex++;
                        }
                        else
                        {
                            m_nTimerPageIndex = 0;
                        }
                        break;
                    case 7:
                        if (m_nm_nTimerPageIndex < m_nTimerCounterPage - 1)
                        {
                            m_nm_nTimerPageIndex++;
                        }
                        else
                        {
                            m_nm_nTimerPageIndex = 0;
                        }
                        break;
                    // System data has 11 pages, 0 to 10, of 80 entries each.
                    case m_nGridSystemDataMaxPage:
                        if (m_nSysDataPageIndex < 10)
                        {
                            m_nSysDataPageIndex++;
                        }
                        else
                        {
                            m_nSysDataPageIndex = 0;
                        }
                        break;
                    case 12:
                        // Highest global page. Each page holds 48 entries; GlobalPage shows how
                        // positions map to variable numbers.
                        const int GLOBAL_MAX_INDEX = 1909;
                        if (m_nGlobalPageIndex < GLOBAL_MAX_INDEX)
                        {
                            m_nGlobalPageIndex++;
                        }
                   
                        // Redraws even when already at the last page, which also rebinds the input
                        // fields.
                        GlobalPage(m_nGlobalPageIndex);
                        break;
                    case 13:
                        // Last coordinate page; pages 0 to 833 of 48 entries cover numbers 1 to
                        // 40032.
                        const int COORD_MAX_INDEX_833 = 833;
                        if (m_nCoordPageIndex < COORD_MAX_INDEX_833)
                        {
                            m_nCoordPageIndex++;
                        }
                        CoordPage(m_nCoordPageIndex);
                        // Puts focus back on the first field after the redraw.
                        m_ocbDiagTable.SetFocusFirst();
                        break;
                    default:
                        break;
                }
            }
            // Page Up mirrors Page Down. It toggles bit halves, wraps registers, timers, counters
            // and system data back to their last page, and stops globals and coordinates at page
            // 0.
            if (e.KeyCode == System.Windows.Forms.Keys.Prior)
            {
                switch (m_nDiag_DataType)
                {
                    case 0:
                        if (m_nIndex_I == 0)
                        {
                            m_nIndex_I = 1;
                        }
                        else
                        {
                            m_nIndex_I = 0;
                        }
                        break;
                    case 1:
                        if (m_nIndex_O == 0)
                        {
                            m_nIndex_O = 1;
                        }
                        else
                        {
                            m_nIndex_O = 0;
                        }
                        break;
                    case 2:
                        if (m_nIndex_C == 0)
                        {
                            m_nIndex_C = 1;
                        }
                        else
                        {
                            m_nIndex_C = 0;
                        }
                        break;
                    case 3:
                        if (m_nIndex_S == 0)
                        {
                            m_nIndex_S = 1;
                        }
                        else
                        {
                            m_nIndex_S = 0;
                        }
                        break;
                    case 4:
                        if (m_Index_A == 0)
                        {
                            m_Index_A = 1;
                        }
                        else
                        {
                            m_Index_A = 0;
                        }
                        break;
                    case 5:
                        if (m_nRegisterPageIndex > 0)
                        {
                            m_nRegisterPageIndex--;
                        }
                        else
                        {
                            // Page 0 wraps back to the last register page, 409.
                            m_nRegisterPageIndex = m_nGridRegMaxPage - 1;
                        }
                        break;
                    case 6:
                        if (m_nTimerPageIndex > 0)
                        {
                            m_nTimerPageIndex--;
                        }
                        else
                        {
                            m_nTimerPageIndex = m_nTimerCounterPage - 1;
                        }
                        break;
                    case 7:
                        if (m_nm_nTimerPageIndex > 0)
                        {
                            m_nm_nTimerPageIndex--;
                        }
                        else
                        {
                            m_nm_nTimerPageIndex = m_nTimerCounterPage - 1;
                        }
                        break;
                    case m_nGridSystemDataMaxPage:
                        if (m_nSysDataPageIndex > 0)
                        {
                            m_nSysDataPageIndex--;
                        }
                        else
                        {
                            // Page 0 wraps back to system data page 10.
                            m_nSysDataPageIndex = 10;
                        }
                        break;
                    case 12:
                        if (m_nGlobalPageIndex > 0)
                        {
                            m_nGlobalPageIndex--;
                        }

                        GlobalPage(m_nGlobalPageIndex);
                        break;
                    case 13:
                        if (m_nCoordPageIndex > 0)
                        {
                            m_nCoordPageIndex--;
                        }
                        CoordPage(m_nCoordPageIndex);
                        m_ocbDiagTable.SetFocusFirst();
                        break;
                    default:
                        break;
                }
            }

        }
        #endregion
        /// <summary>
        /// Runs every 100 ms. The first switch dumps 260 bit bytes for modes 0 to 4, starting at
        /// half × 260, into m_BitsData. The second switch formats the current mode into browser
        /// captions; modes other than bits fetch their own dump there. Any exception is shown in a
        /// message box and the tick ends.
        /// </summary>
        private void UpdateDiagData()
        {
            int i, j, arrCellPos;
            int temp = 0;
            try
            {
                switch (m_nDiag_DataType)
                {
                    case 0:
                        m_BitsData = Cnc.PLC.IBit.Dump(m_nIndex_I * 260, 260);
                        temp = m_nIndex_I;
                        break;
                    case 1:
                        m_BitsData = Cnc.PLC.OBit.Dump(m_nIndex_O * 260, 260);
                        temp = m_nIndex_O;
                        break;
                    case 2:
                        m_BitsData = Cnc.PLC.CBit.Dump(m_nIndex_C * 260, 260);
                        temp = m_nIndex_C;
                        break;
                    case 3:
                        m_BitsData = Cnc.PLC.SBit.Dump(m_nIndex_S * 260, 260);
                        temp = m_nIndex_S;
                        break;
                    case 4:
                        m_BitsData = Cnc.PLC.ABit.Dump(m_Index_A * 260, 260);
                        temp = m_Index_A;
                        break;
                }
                switch (m_nDiag_DataType)
                {
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                        {

                            // Draws 13 rows of 20 cells, which is 260 bytes per half. Each row
                            // label is the absolute index of the row's first byte: half 1, row 3
                            // gives 260 + 40 = 300.
                            for (i = 1; i <= 13; i++)
                            {
                                string isti = i.ToString();
                                arrCellPos = temp * 260 + (i - 1) * 20;
                                m_ocbDiagTable.ComponentProperty[@"BitsTable.lbl_GrdFlow[" + isti + @"].Caption"] = (arrCellPos).ToString();
                                for (j = 1; j <= 20; j++)
                                {
                                    string istj = j.ToString();
                                    // Stops a row once the absolute index passes 511, so bit
                                    // tables show 512 entries. In half 1, row 13 covers 500 to
                                    // 511, and cells 13 to 20 of that row are left untouched.
                                    if ((temp * 260 + (i - 1) * 20 + j - 1) > 511)
                                    {
                                        break;
                                    }
                                    // Shows each byte as a flag: 0xFF appears as "FF" in red, and
                                    // any other value appears as "0" in the normal color.
                                    if ((m_BitsData[(i - 1) * 20 + j - 1]) != 0xFF)
                                    {
                                        m_ocbDiagTable.ComponentProperty[@"BitsTable.Dis_Col" + istj + @"[" + isti + @"].ForeColor"] = m_szIOCSANormalForeColor;
                                        m_ocbDiagTable.ComponentProperty[@"BitsTable.Dis_Col" + istj + @"[" + isti + @"].Caption"] = "0";
                                    }
                                    else
                                    {
                                        m_ocbDiagTable.ComponentProperty[@"BitsTable.Dis_Col" + istj + @"[" + isti + @"].ForeColor"] = "255,0,0";
                                        m_ocbDiagTable.ComponentProperty[@"BitsTable.Dis_Col" + istj + @"[" + isti + @"].Caption"] = "FF";
                                    }
                                }
                            }
                            break;
                        }
                    case 5:
                        {
                            // One register page is 160 values, shown as 16 rows of 10; page 6
                            // starts at register 960.
                            int[] iRbits = Cnc.PLC.RRegister.Dump(m_nRegisterPageIndex * 160, 160);
                            const int MAX_DISPLAY_VALUE = 65535;
                            for (i = 1; i <= 16; i++)
                            {
                                string istRow = i.ToString();
                                arrCellPos = m_nRegisterPageIndex * 160 + (i - 1) * 10;
                                // Blanks labels and cells beyond 65535, which happens only on page
                                // 409. That page starts at 65440, and row 10 covers 65530 to
                                // 65539, so its last four cells are blank and rows 11 to 16 are
                                // empty.
                                if (arrCellPos <= MAX_DISPLAY_VALUE)
                                {
                                    m_ocbDiagTable.ComponentProperty[@"RegisterTable.lbl_GrdFlow[" + istRow + @"].Caption"] = (arrCellPos).ToString();
                                }
                                else
                                {
                                    m_ocbDiagTable.ComponentProperty[@"RegisterTable.lbl_GrdFlow[" + istRow + @"].Caption"] = "";
                                }
                                for (j = 1; j <= 10; j++)
                                {
                                    string istCol = j.ToString();
                                    if ((arrCellPos + j - 1) <= MAX_DISPLAY_VALUE)
                                    {
                                        m_ocbDiagTable.ComponentProperty[@"RegisterTable.lbl_Col" + istCol + @"[" + istRow + @"].Caption"] = iRbits[(i - 1) * 10 + j - 1].ToString();
                                    }
                                    else
                                    {
                                        m_ocbDiagTable.ComponentProperty[@"RegisterTable.lbl_Col" + istCol + @"[" + istRow + @"].Caption"] = "";
                                    }
                                }
                            }
                            break;
                        }
                    case 6:
                        {

                            // The 80-element array is replaced by the 64-entry dump on the next
                            // line. Four rows of 16 make up the page, and entry number = page × 64
                            // + (row − 1) × 16 + column − 1; for example, page 2, row 3, column 5
                            // gives 128 + 32 + 4 = 164.
                            TPlcTimer[] Timer = new TPlcTimer[80];
                            Timer = Cnc.PLC.Timer.Dump(m_nTimerPageIndex * 64, 64);
                            for (i = 1; i <= m_nTimerCounterPage; i++)
                            {
                                string istRow = i.ToString();
                                for (j = 1; j <= 16; j++)
                                {
                                    string istCol = j.ToString();
                                    arrCellPos = m_nTimerPageIndex * 64 + (i - 1) * 16 + j - 1;
                                    // Builds the key from the row number, then the column in
                                    // brackets: lbl_GrdFlowCol{row}[{col}]. The bit and register
                                    // tables use the opposite nesting.
                                    m_ocbDiagTable.ComponentProperty[@"TimerCounterTable.lbl_GrdFlowCol" + istRow + @"[" + istCol + @"].Caption"] = (arrCellPos).ToString();
                                    // Timers show elapsed value and setting; the counter branch
                                    // below fills the same labels with Count in place of Elapse.
                                    m_ocbDiagTable.ComponentProperty[@"TimerCounterTable.lbl_Value" + istRow + @"[" + istCol + @"].Caption"] = Timer[(i - 1) * 16 + j - 1].Elapse.ToString();
                                    m_ocbDiagTable.ComponentProperty[@"TimerCounterTable.lbl_Set" + istRow + @"[" + istCol + @"].Caption"] = Timer[(i - 1) * 16 + j - 1].Setting.ToString();
                                }
                            }
                            break;
                        }
                    case 7:
                        {

                            // Same layout and labels as timers, paged by m_nm_nTimerPageIndex.
                            TPlcCounter[] Counter = new TPlcCounter[80];
                            Counter = Cnc.PLC.Counter.Dump(m_nm_nTimerPageIndex * 64, 64);
                            for (i = 1; i <= m_nTimerCounterPage; i++)
                            {
                                string istRow = i.ToString();

                                for (j = 1; j <= 16; j++)
                                {
                                    string istCol = j.ToString();
                                    arrCellPos = m_nm_nTimerPageIndex * 64 + (i - 1) * 16 + j - 1;
                                    m_ocbDiagTable.ComponentProperty[@"TimerCounterTable.lbl_GrdFlowCol" + istRow + @"[" + istCol + @"].Caption"] = (arrCellPos).ToString();
                                    m_ocbDiagTable.ComponentProperty[@"TimerCounterTable.lbl_Value" + istRow + @"[" + istCol + @"].Caption"] = Counter[(i - 1) * 16 + j - 1].Count.ToString();
                                    m_ocbDiagTable.ComponentProperty[@"TimerCounterTable.lbl_Set" + istRow + @"[" + istCol + @"].Caption"] = Counter[(i - 1) * 16 + j - 1].Setting.ToString();
                                }
                            }
                            break;
                        }
                    case m_nGridSystemDataMaxPage:
                        const int SYSTEM_VAR_SIZE = 80;
                        // Shows 80 debug values per page as 5 rows of 16; page 3 starts at entry
                        // 240.
                        int[] SysData = Cnc.DebugVar.Dump(m_nSysDataPageIndex * SYSTEM_VAR_SIZE, SYSTEM_VAR_SIZE);

                        // On page 0 only, replaces entries 77 and 78 of the dump with memory
                        // figures measured here before display.
                        if (m_nSysDataPageIndex == 0)
                        {
                            const int DATA_INDEX_PHY_AVAIL_MEM = 77;
                            const int DATA_INDEX_MMIAVAIL_MEM = 78;

                            uint PhysicalMemoryStatusAvl = Tools.WinOS.Mem.GetPhysicalAvailable();
                            // MMI available memory is taken as the smaller of the physical and
                            // virtual available amounts.
                            uint MMIMemoryStatusAvl = Math.Min(PhysicalMemoryStatusAvl, Tools.WinOS.Mem.GetVirtualAvailable());
                            // Caps the uint results at Int32.MaxValue because the array is int and
                            // Convert.ToInt32 throws above that.
                            if (PhysicalMemoryStatusAvl > Int32.MaxValue)
                            {
                                SysData[DATA_INDEX_PHY_AVAIL_MEM] = Int32.MaxValue;
                            }
                            else
                            {
                                SysData[DATA_INDEX_PHY_AVAIL_MEM] = Convert.ToInt32(PhysicalMemoryStatusAvl);
                            }

                            if (MMIMemoryStatusAvl > Int32.MaxValue)
                            {
                                SysData[DATA_INDEX_MMIAVAIL_MEM] = Int32.MaxValue;
                            }
                            else
                            {
                                SysData[DATA_INDEX_MMIAVAIL_MEM] = Convert.ToInt32(MMIMemoryStatusAvl);
                            }
                        }
                        for (i = 1; i <= 5; i++)
                        {
                            string istRow = i.ToString();
                            for (j = 1; j <= 16; j++)
                            {
                                string istCol = j.ToString();
                                arrCellPos = m_nSysDataPageIndex * SYSTEM_VAR_SIZE + (i - 1) * 16 + j - 1;
                                m_ocbDiagTable.ComponentProperty[@"SystemDataTable.lbl_GrdFlowCol" + istRow + @"[" + istCol + @"].Caption"] = (arrCellPos).ToString();
                                m_ocbDiagTable.ComponentProperty[@"SystemDataTable.Dis_Col" + istRow + @"[" + istCol + @"].Caption"] = SysData[(i - 1) * 16 + j - 1].ToString();
                            }
                        }
                        break;
                    case 13:
                        // Reads coordinate values again on every tick; global variables (mode 12)
                        // have no branch here.
                        CoordPage(m_nCoordPageIndex);
                        break;
                    case 14:
                        // Mode 14 fills physical memory, MMI memory (the same min as above), the
                        // CNC model and debug entry 79 into lbl_KernelVersion, all read fresh each
                        // tick.
                        m_ocbDiagTable.ComponentProperty[@"lbl_PhysicalMemAvail.Caption"] = Tools.WinOS.Mem.GetPhysicalAvailable().ToString();
                        uint MMIMemoryStatusAvl1 = Math.Min(Tools.WinOS.Mem.GetPhysicalAvailable(), Tools.WinOS.Mem.GetVirtualAvailable());
                        m_ocbDiagTable.ComponentProperty[@"lbl_MMIMemAvail.Caption"] = MMIMemoryStatusAvl1.ToString();
                        m_ocbDiagTable.ComponentProperty[@"lbl_CncModel.Caption"] = Machine.CncModel;
                        m_ocbDiagTable.ComponentProperty[@"lbl_KernelVersion.Caption"] = Cnc.DebugVar.Dump(79, 1)[0].ToString();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                ShowMessageBox.Show(@"Diag Update " + ex.Message);
            }
        }
        /// <summary>
        /// Lays out one page of 48 global variables as 3 columns of 16 input fields. A running
        /// position page × 48 + (column − 1) × 16 + row, starting at 1, is mapped to variable
        /// numbers. Positions 1 to 1999 stay as they are, 2000 to 6095 become 10000 to 14095, 6096
        /// to 26095 become 60000 to 79999, and 26096 upward become 100000 upward. GotoComVar
        /// applies the inverse mapping.
        /// </summary>
        private void GlobalPage(int PageIndex)
        {
            int j, arrCellPos;
            const int GLOBAL_TOTAL_NUMBER_IN_BROWSER = 3;
            const int GLOBAL_TOTAL_NUMBER_IN_COLUMN = 16;
            try
            {
                for (int i = 1; i <= GLOBAL_TOTAL_NUMBER_IN_BROWSER; i++)
                {
                    string istCol = i.ToString();
                    for (j = 1; j <= GLOBAL_TOTAL_NUMBER_IN_COLUMN; j++)
                    {
                        string istRow = j.ToString();
                        // Example: page 41 starts at 1969, and column 2 ends at 2000, which the
                        // next step turns into 10000. That page therefore shows 1969 to 1999, then
                        // 10000 to 10016.
                        arrCellPos = PageIndex * GLOBAL_TOTAL_NUMBER_IN_BROWSER * GLOBAL_TOTAL_NUMBER_IN_COLUMN + (i - 1) * GLOBAL_TOTAL_NUMBER_IN_COLUMN + j;
                        if ((arrCellPos >= 2000) && (arrCellPos < 6096))
                        {
                            arrCellPos = arrCellPos + 8000;
                        }
                        else if ((arrCellPos > 6095) && (arrCellPos < 26096))
                        {
                            arrCellPos = arrCellPos + 60000 - 6096;
                        }
                        else if (arrCellPos > 26095)
                        {
                            arrCellPos = arrCellPos + 100000 - 26096;
                        }
                        // 165536 is one past the highest mapped number, 165535. Numbers below it
                        // get an enabled input bound to storage "@number"; higher ones are
                        // blanked, bound to "@0" and disabled.
                        int TotalGlobalVariableNumber = 165536;
                        if (arrCellPos < TotalGlobalVariableNumber)
                        {
                            m_ocbDiagTable.ComponentProperty["GlobalDataTable.lbl_GrdFlowCol" + istCol.ToString() + "[" + istRow + "]" + ".Caption"] = (arrCellPos).ToString();
                            m_ocbDiagTable.ComponentProperty["GlobalDataTable.Inp_Col" + istCol.ToString() + "[" + istRow + "]" + ".Enabled"] = "True";
                            m_ocbDiagTable.ComponentProperty["GlobalDataTable.Inp_Col" + istCol.ToString() + "[" + istRow + "]" + ".InputStorage"] = "@" + (arrCellPos).ToString();
                            // Numbers 401 to 655, 10000 to 14095 and 100000 to 165535 are edited
                            // as integers; every other number uses the Double:5F input format.
                            if (((arrCellPos >= 401) && (arrCellPos <= 655))
                                || ((arrCellPos >= 10000) && (arrCellPos <= 14095))
                                || ((arrCellPos >= 100000) && (arrCellPos <= 165535)))
                            {
                                m_ocbDiagTable.ComponentProperty["GlobalDataTable.Inp_Col" + istCol.ToString() + "[" + istRow + "]" + ".InputFormat"] = "Long";
                            }
                            else
                            {
                                m_ocbDiagTable.ComponentProperty["GlobalDataTable.Inp_Col" + istCol.ToString() + "[" + istRow + "]" + ".InputFormat"] = "Double:5F";
                            }
                        }
                        else
                        {
                            m_ocbDiagTable.ComponentProperty["GlobalDataTable.lbl_GrdFlowCol" + istCol.ToString() + "[" + istRow + "]" + ".Caption"] = "";
                            m_ocbDiagTable.ComponentProperty["GlobalDataTable.Inp_Col" + istCol.ToString() + "[" + istRow + "]" + ".InputStorage"] = "@0";
                            m_ocbDiagTable.ComponentProperty["GlobalDataTable.Inp_Col" + istCol.ToString() + "[" + istRow + "]" + ".Enabled"] = "False";
                        }
                    }
                }
                m_ocbDiagTable.SetFocusFirst();
                // Drops and redoes registration after the storage bindings above change.
                m_ocbDiagTable.UnRegisterPageUpdateInfo();
                m_ocbDiagTable.RegisterPageUpdateInfo();
            }
            catch (Exception ex)
            {
                ShowMessageBox.Show(@"Global Var " + ex.Message);
            }
        }
        /// <summary>
        /// Shows 48 system variables per page from Cnc.SystemVar, as 3 columns of 16 labels
        /// numbered page × 48 + (column − 1) × 16 + row, starting at 1. Numbers 1000 to 1044 and
        /// 1048 to 1058 show as integers, others as doubles with five decimals, and null entries as
        /// blank. Called on every tick in mode 13 as well as on paging and Goto.
        /// </summary>
        private void CoordPage(int PageIndex)
        {
            int i, j, arrCellPos;
            const int TOTAL_ROW_IN_WIDGET = 16;
            const int TOTAL_COLUMN_IN_WIDGET = 3;
            const int TOTAL_DISPLAYED_COAORD_VARIABLE = 48;
            try
            {
                // The dump starts at number page × 48 + 1, so dump slot k holds label number page
                // × 48 + k + 1. The loop reads slot (column − 1) × 16 + row − 1.
                object[] o = Cnc.SystemVar.Dump(1, PageIndex * TOTAL_DISPLAYED_COAORD_VARIABLE + 1, TOTAL_DISPLAYED_COAORD_VARIABLE);
                for (i = 1; i <= TOTAL_COLUMN_IN_WIDGET; i++)
                {
                    string istCol = i.ToString();
                    for (j = 1; j <= TOTAL_ROW_IN_WIDGET; j++)
                    {
                        string istRow = j.ToString();
                        arrCellPos = PageIndex * TOTAL_DISPLAYED_COAORD_VARIABLE +
                            (i - 1) * TOTAL_ROW_IN_WIDGET + j;
                        m_ocbDiagTable.ComponentProperty["CoordDataTable.lbl_GrdFlowCol" + istCol.ToString() + "[" + istRow + "]" + ".Caption"] = (arrCellPos).ToString();
                        m_ocbDiagTable.ComponentProperty["CoordDataTable.lbl_Col" + istCol.ToString() + "[" + istRow + "]" + ".Enabled"] = "True";
                        if (o[(i - 1) * TOTAL_ROW_IN_WIDGET + j - 1] != null)
                        {
                            const int MIN_UINT32_INDEX = 1000;
                            const int MAX_UINT32_INDEX1 = 1044;
                            const int MIN_UINT32_INDEX2 = 1048;
                            const int MAX_UINT32_INDEX2 = 1058;
                            const string UINT32_FORMAT = "F5";

                            // Example: page 20 starts at 961; column 3, row 8 is 960 + 32 + 8 =
                            // 1000, the first integer-format number.
                            if ((arrCellPos >= MIN_UINT32_INDEX && arrCellPos <= MAX_UINT32_INDEX1) || (arrCellPos >= MIN_UINT32_INDEX2 && arrCellPos <= MAX_UINT32_INDEX2))
                            {
                                m_ocbDiagTable.ComponentProperty["CoordDataTable.lbl_Col" + istCol.ToString() + "[" + istRow + "]" + ".Caption"] = Convert.ToInt32(o[(i - 1) * TOTAL_ROW_IN_WIDGET + j - 1]).ToString();
                            }
                            else
                            {
                                m_ocbDiagTable.ComponentProperty["CoordDataTable.lbl_Col" + istCol.ToString() + "[" + istRow + "]" + ".Caption"] = Convert.ToDouble(o[(i - 1) * TOTAL_ROW_IN_WIDGET + j - 1]).ToString(UINT32_FORMAT);
                            }                                                      
                        }
                        else
                        {
                            m_ocbDiagTable.ComponentProperty["CoordDataTable.lbl_Col" + istCol.ToString() + "[" + istRow + "]" + ".Caption"] = "";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ShowMessageBox.Show(@"Coord. Var. " + ex.Message);
            }
        }
        /// <summary>
        /// Converts an entered system data number to its page: the number is clamped to 0 to 479,
        /// then divided by 80, so 250 goes to page 3 and anything from 400 up goes to page 5. A
        /// parse error or cancel leaves the page as it was; the next tick redraws.
        /// </summary>
        private void GotoSysData()
        {
            if (InputBox.Show(Calleno.OpenCNC.ResMap.Lookup("MMI::Diagnostic::InputSysDataNo."), Calleno.OpenCNC.ResMap.Lookup("MMI::Diagnostic::GoSysDataNo."), "") == DialogResult.OK)
            {
                try
                {
                    int nInputNumber = Num.IntParse(InputBox.InputValue);
                    if (nInputNumber < 0) nInputNumber = 0;
                    if (nInputNumber >= 480) nInputNumber = 479;
                    m_nSysDataPageIndex = nInputNumber / 80;
                }
                catch { }
            }
        }

        #region func
        private void SwitchPreScreen(object sender, EventArgs e)
        {
            RaiseBackPreScreen();
        }
        /// <summary>
        /// Each DoShow handler follows the same order: call RaiseSwitchScreen, set
        /// m_nDiag_DataType, load the page XML, then set the title and help section. The mode's
        /// page index is kept, so the next tick draws the last viewed half.
        /// </summary>
        private void DoShowPLC_I_Bit(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            m_nDiag_DataType = 0;
            m_ocbDiagTable.LoadPage(Paths.Res.RePath(@"Screen\Diagnostic\Brw_Diagnostic_IOCSA.xml"), true);
            m_ocbDiagTable.ComponentProperty["lbl_TableTitle.Caption"] = "I Bits";
            m_szHelpSection = "IBit";
        }

        private void DoShowPLC_IO_Bit(object sender, System.EventArgs e)
        {
            if (m_isIBitPage)
            {
                DoShowPLC_I_Bit(sender, e);
            }
            else
            {
                DoShowPLC_O_Bit(sender, e);
            }
            m_isIBitPage = !m_isIBitPage;
        }

        private void DoShowPLC_O_Bit(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            m_nDiag_DataType = 1;
            m_ocbDiagTable.LoadPage(Paths.Res.RePath(@"Screen\Diagnostic\Brw_Diagnostic_IOCSA.xml"), true);
            m_ocbDiagTable.ComponentProperty["lbl_TableTitle.Caption"] = "O Bits";
            m_szHelpSection = "OBit";

        }
        private void DoShowPLC_C_Bit(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            m_nDiag_DataType = 2;
            m_ocbDiagTable.LoadPage(Paths.Res.RePath(@"Screen\Diagnostic\Brw_Diagnostic_IOCSA.xml"), true);
            m_ocbDiagTable.ComponentProperty["lbl_TableTitle.Caption"] = "C Bits";
            m_szHelpSection = "CBit";
        }
        private void DoShowPLC_S_Bit(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            m_nDiag_DataType = 3;
            m_ocbDiagTable.LoadPage(Paths.Res.RePath(@"Screen\Diagnostic\Brw_Diagnostic_IOCSA.xml"), true);
            m_ocbDiagTable.ComponentProperty["lbl_TableTitle.Caption"] = "S Bits";
            m_szHelpSection = "SBit";
        }
        private void DoShowPLC_A_Bit(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            m_nDiag_DataType = 4;
            m_ocbDiagTable.LoadPage(Paths.Res.RePath(@"Screen\Diagnostic\Brw_Diagnostic_IOCSA.xml"), true);
            m_ocbDiagTable.ComponentProperty["lbl_TableTitle.Caption"] = "A Bits";
            m_szHelpSection = "ABit";
        }
        private void DoShowPLC_Reg(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            m_nDiag_DataType = 5;
            m_ocbDiagTable.LoadPage(Paths.Res.RePath(@"Screen\Diagnostic\Brw_Diagnostic_Register.xml"), true);
            m_szHelpSection = "RBit";
        }

        /// <summary>
        /// Converts an entered register number to its 160-register page, capping at 65535 (page
        /// 409): 1000 goes to page 6, which starts at 960. After OK, focus returns to the browser
        /// even when parsing fails.
        /// </summary>
        private void GotoPLCRegVar(object sender, EventArgs e)
        {
            if (InputBox.Show(Calleno.OpenCNC.ResMap.Lookup("MMI::Diagnostic::InputPLCRegNo."), Calleno.OpenCNC.ResMap.Lookup("MMI::Diagnostic::GoPLCRegNo."), "") == DialogResult.OK)
            {
                try
                {
                    int inputValue = Num.IntParse(InputBox.InputValue);
                    const int MAX_DISPLAY_VALUE = 65535;
                    if (inputValue > MAX_DISPLAY_VALUE)
                    {
                        inputValue = MAX_DISPLAY_VALUE;
                    }
                    m_nRegisterPageIndex = inputValue / 160;
                }
                catch { }
                m_ocbDiagTable.Focus();
            }
        }
        private void DoShowPLC_Timer(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            m_nDiag_DataType = 6;
            m_ocbDiagTable.LoadPage(Paths.Res.RePath(@"Screen\Diagnostic\Brw_Diagnostic_TimerCounter.xml"), true);
            m_ocbDiagTable.ComponentProperty["lbl_TableTitle.Caption"] = "Timer";
            m_szHelpSection = "Timer";
        }
        private void DoShowPLC_Counter(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            m_nDiag_DataType = 7;
            m_ocbDiagTable.LoadPage(Paths.Res.RePath(@"Screen\Diagnostic\Brw_Diagnostic_TimerCounter.xml"), true);
            m_ocbDiagTable.ComponentProperty["lbl_TableTitle.Caption"] = "Counter";
            m_szHelpSection = "Counter";

        }
        private void DoDisplaySysData(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            // Stores the constant 11 as the mode code for system data.
            m_nDiag_DataType = m_nGridSystemDataMaxPage;
            m_ocbDiagTable.LoadPage(Paths.Res.RePath(@"Screen\Diagnostic\Brw_Diagnostic_SysData.xml"), true);            
            m_szHelpSection = "SysData";  

            //Cycle time test
            m_ocbDiagTable.CountRefresh = Tools.AutoTest.RefreshCountEnabled;
            m_ocbDiagTable.CountStorage = 20016;
        }
        /// <summary>
        /// Resets focus after the dialog whether or not a page was chosen.
        /// </summary>
        private void DoSysDataGoTo(object sender, EventArgs e)
        {
            GotoSysData();
            m_ocbDiagTable.SetFocusFirst();
            m_ocbDiagTable.Focus();
        }
        /// <summary>
        /// Draws the stored global page once, here, because UpdateDiagData has no branch for mode
        /// 12.
        /// </summary>
        private void DoDisplayComVar(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            m_nDiag_DataType = 12;
            m_ocbDiagTable.LoadPage(Paths.Res.RePath(@"Screen\Diagnostic\Brw_Diagnostic_Main.xml"), true);
            GlobalPage(m_nGlobalPageIndex);
            m_szHelpSection = "Global";
        }
        /// <summary>
        /// Applies the inverse of GlobalPage's mapping. Numbers in the gaps 2000–9999, 14096–59999
        /// and 80000–99999 snap to the last number before the gap. Numbers 10000 to 14095 lose
        /// 8000, 60000 to 79999 map to positions from 6096 on, and 100000 upward map to positions
        /// from 26096 on. The resulting position gives the page, column and row, and focus moves to
        /// that input.
        /// </summary>
        private void GotoComVar(object sender, EventArgs e)
        {
            if (InputBox.Show(Calleno.OpenCNC.ResMap.Lookup("MMI::Diagnostic::InputComVarNo."), Calleno.OpenCNC.ResMap.Lookup("MMI::Diagnostic::GoComVarNo."), "") == DialogResult.OK)
            {
                try
                {
                    int inputVal = Num.IntParse(InputBox.InputValue);
                    if (inputVal > 1999 && inputVal < 10000)
                    {
                        inputVal = 1999;
                    }
                    else if (inputVal > 14095 && inputVal < 60000)
                    {
                        inputVal = 14095;
                    }
                    else if (inputVal > 79999 && inputVal < 100000)
                    {
                        inputVal = 79999;
                    }
                    else if (inputVal >= 10000 && inputVal < 60000)
                    {
                        inputVal = inputVal - 8000;
                    }
                    else if (inputVal >= 60000 && inputVal < 100000)
                    {
                        inputVal = inputVal - 60000 + 6096;
                    }
                    else if (inputVal >= 100000)
                    {
                        inputVal = inputVal - 100000 + 26096;
                    }
                    const int GLOBAL_INDEX_PER_PAGE = 48;
                    const int TOTAL_ROW_IN_WIDGET = 16;
                    // Example: 10000 becomes 2000; (2000 − 1) / 48 is page 41 with remainder 31,
                    // so the column is 1 + 31 / 16 = 2 and the row is 1 + 31 % 16 = 16, matching
                    // GlobalPage.
                    m_nGlobalPageIndex = (inputVal - 1) / GLOBAL_INDEX_PER_PAGE;
                    GlobalPage(m_nGlobalPageIndex);
                    int istCol = 1 + ((inputVal - 1) % GLOBAL_INDEX_PER_PAGE) / TOTAL_ROW_IN_WIDGET;
                    int istRow = 1 + ((inputVal - 1) % GLOBAL_INDEX_PER_PAGE) % TOTAL_ROW_IN_WIDGET;
                    m_ocbDiagTable.SetFocusTo("GlobalDataTable.Inp_Col" + istCol + "[" + istRow + "]");
                }
                catch { }
            }
        }
        private void DoClearInput(object sender, EventArgs e)
        {
            // Clears whichever browser field currently has focus.
            m_ocbDiagTable.ClearContent(m_ocbDiagTable.FocusName);
        }
        private void DoDisplayCoordVar(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            m_nDiag_DataType = 13;
            m_ocbDiagTable.LoadPage(Paths.Res.RePath(@"Screen\Diagnostic\Brw_Diagnostic_Coord.xml"), true);
            // Draws the stored coordinate page immediately; after that, the timer keeps refreshing
            // it.
            CoordPage(m_nCoordPageIndex);
            m_ocbDiagTable.SetFocusFirst();
            m_szHelpSection = "Coord";

        }
        /// <summary>
        /// Jumps to an entered coordinate number: 1000 gives page 20 with remainder 39, so column
        /// 3, row 8, and focus moves to that label. A parse error or cancel leaves the page as it
        /// was.
        /// </summary>
        private void GotoCoordVar(object sender, EventArgs e)
        {
            if (InputBox.Show(Calleno.OpenCNC.ResMap.Lookup("MMI::Diagnostic::InputCoordVarNo."), Calleno.OpenCNC.ResMap.Lookup("MMI::Diagnostic::GoCoordVarNo."), "") == DialogResult.OK)
            {
                try
                {
                    int inputVal = Num.IntParse(InputBox.InputValue);
                    m_nCoordPageIndex = (inputVal - 1) / 48;
                    CoordPage(m_nCoordPageIndex);
                    int istCol = 1 + ((inputVal - 1) % 48) / 16;
                    int istRow = 1 + ((inputVal - 1) % 48) % 16;
                    m_ocbDiagTable.SetFocusTo("CoordDataTable.lbl_Col" + istCol + "[" + istRow + "]");
                }
                catch { }
            }
        }
        private void DoShowFastSysData(object sender, System.EventArgs e)
        {
            RaiseSwitchScreen();
            // Mode 14 has no paging; UpdateDiagData refreshes its labels each tick.
            m_nDiag_DataType = 14;
            m_ocbDiagTable.LoadPage(Paths.Res.RePath(@"Screen\Diagnostic\Brw_Diagnostic_FastSysData.xml"), true);
            m_szHelpSection = "FastSysData";
        }
        /// <summary>
        /// Loads the fast axes page and its help section without changing m_nDiag_DataType.
        /// </summary>
        void DoShowFastAxiesData(object sender, System.EventArgs e)
        {
            RaiseSwitchScreen();
            m_ocbDiagTable.LoadPage(Paths.Res.RePath(@"Screen\Diagnostic\Brw_Diagnostic_FastAxesData.xml"), true);
            m_szHelpSection = "FastAxData";
        }
        #endregion
    }

}
