/*
 * Runs a lathe tool-offset screen that shows the controller's lathe tool table in an OCBrowser, in
 * one of three tables: per-axis wear, per-axis length, or nose values. The action handlers call
 * ShowMenuToolSet, which loads a layout with SelectLayoutXml, relabels the columns with
 * ChangeToolTable and fills eight tool rows with UpdateToolLatheData; a 300 ms timer keeps
 * refilling that page while the screen is shown. Key presses move the row, the tool page and the
 * axis page, and focus events record the focused cell. When the editor closes, the typed input
 * line is parsed, validated and normalized, then UpdateToolData writes it to the tool and pushes
 * it to the controller. Arrays indexed by the ToolSetType value keep each table's page, axis page
 * and focused field across table switches.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Authority;
using Microsoft.WindowsCE.Forms;
using System.Drawing;
using Calleno.MMICommon.Tools;
using Tool = Calleno.MMICommon.Tools.ReLayout;
using math = System.Math;
using Timer = System.Windows.Forms.Timer;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Screen state is shared by every handler below: the current table type, the tool page, the
    /// axis page, and the focused row and column together decide which tool and which axis an edit
    /// reaches.
    /// </summary>
    class Scr_ToolLathe : ScreenBase
    {
        /// <summary>
        /// Result of AnalysisInput: the input line began with an A/I mode letter, began with an
        /// axis name, or was a bare number.
        /// </summary>
        private enum InpFormat
        {
            prefix_mode,
            prefix_axis,
            nonPrefix
        }

        /// <summary>
        /// Cast to int, a value indexes the per-table arrays (Wear 0, Length 1, Nose 2) and is
        /// added to 4010 to reach that table's input-mode registry slot; None (-1) is the state
        /// before any table has been chosen.
        /// </summary>
        private enum ToolSetType
        {
            None = -1,
            Wear,
            Length,
            Nose
        }
        
        #region Preparation

        //Controls
        OCBrowser m_ocbToolTable;
        /// <summary>
        /// Set up in On_Init, switched on by On_Show and off by On_Hide, so the tool page refreshes
        /// only while the screen is visible.
        /// </summary>
        Timer m_tmr300ms;

        //Variables
        private ToolSetType  m_TableType = ToolSetType.None;

        /// <summary>
        /// Zero-based tool page. Row r (1-based) of page p shows tool p * m_nToolsPerPage + r, so
        /// with 8 rows page 2 starts at tool 17.
        /// </summary>
        int m_nPageNo;
        /// <summary>
        /// Zero-based axis page. Multiplied by m_nAxisPerPage it gives axisBase, the first entry of
        /// m_nEnabledAxisNo that is shown in column 1.
        /// </summary>
        int m_nAxisPageNo;
        /// <summary>
        /// Tool number under the cursor and the index used into Cnc.ToolTable.Lathe. It is
        /// recomputed as page * rows per page + row wherever the page or row changes, e.g. page 2,
        /// row 3 gives tool 19.
        /// </summary>
        int m_nToolCursorNo;
        /// <summary>
        /// Zero-based column on the visible axis page; the browser field name uses this value plus
        /// one ("Inp_Field1" for column 0).
        /// </summary>
        int m_nPageColNo;
        /// <summary>
        /// Number of axes that are enabled, visible and linear, counted by SetupToolParam; it sets
        /// how many axis columns the Wear and Length tables have.
        /// </summary>
        int m_nEnableAxisCount;
        /// <summary>
        /// Number of tool pages, rounded up by SetupToolParam; Page Up/Down wrap around within this
        /// count.
        /// </summary>
        int m_nMaxPageCount;
        /// <summary>
        /// Decimal digits used for rounding and for the hint text. NormalizeValue sets it as a side
        /// effect, so it reflects whichever precision and unit setting that call last read.
        /// </summary>
        int m_nFloatPoint = 0;
        /// <summary>
        /// Columns per axis page. SelectLayoutXml switches it between 4 and 6 to match the layout
        /// file it loads.
        /// </summary>
        int m_nAxisPerPage = 6;
        /// <summary>
        /// One-based row inside the page, kept between 1 and m_nToolsPerPage by the Up/Down wrap.
        /// </summary>
        int m_nPageRowNo = 1;

        /// <summary>
        /// 每個PAGE的起始欄位,已經到達期捲頸欄位時不增加。
        /// </summary>
        int[] m_nTopCol = new int[4];

        /// <summary>
        /// 每個PAGE共有多少欄位。
        /// </summary>
        int[] m_nTotalCols = new int[4];

        /// <summary>
        /// 每個PAGE可容納多少欄位。
        /// </summary>
        int[] m_nColsPerPage = new int[] { 6, 6, 3, 0 };

        /// <summary>
        /// One-based machine axis numbers of the filtered axes, in axis order. Subtracting one
        /// gives the index passed to Machine.Axis.GetName and used in LengthWear/LengthGeometry.
        /// For example, if only axes 0 and 2 pass the filter, this holds {1, 3}.
        /// </summary>
        int[] m_nEnabledAxisNo = new int[12];
        /// <summary>
        /// Number of machine axis slots that SetupToolParam and UpdateToolData scan; it matches the
        /// length of m_nEnabledAxisNo.
        /// </summary>
        int m_nMaxSupAxisCount = 12;
        /// <summary>
        /// Read once when the screen object is built; it bounds the tool numbers shown and the page
        /// count.
        /// </summary>
        int m_nTotalToolCount = Cnc.ToolTable.Lathe.Length;
        int m_nToolsPerPage = 8;
        /// <summary>
        /// Field part of the focused component name, e.g. "Field2" out of
        /// "TableLathe.Inp_Field2[5]". The Nose branches of UpdateToolData use it to tell radius,
        /// wear and direction apart.
        /// </summary>
        string m_szToolFieldName = "";
        /// <summary>
        /// Full name of the focused component. The ".Value" property of this name is written back
        /// after an edit or after a rejected input.
        /// </summary>
        string m_szInputFieldName = "";
        /// <summary>
        /// Axis name taken from an input prefix. UpdateToolData uses it once and clears it, so a
        /// prefix never carries over to the next edit.
        /// </summary>
        string m_szAxisName = "";
        /// <summary>
        /// The field's value when editing starts. OnEditorClose restores it when input is rejected
        /// or only switches the input mode.
        /// </summary>
        string m_szOldString = "";
        /// <summary>
        /// 當有翻頁動作時,需記下離開表格時的FocusCompName。
        /// </summary>
        string[] m_szPageFocusComponent = new string[] { "", "", "", "" };

        /// <summary>
        /// 每個TableType記下前次選擇的頁碼(m_nPageNo)。
        /// </summary>
        int[] m_nPageFocusNo = new int[] { 0, 0, 0, 0 };

        /// <summary>
        /// 每個TableType記下前次選擇的PageAxisNo(m_nAxisPageNo)。
        /// </summary>
        int[] m_nAxisPageFocusNo = new int[] { 0, 0, 0, 0 };

        #endregion

        #region Constructor

        /// <summary>
        ///  Constructor
        /// </summary>
        public Scr_ToolLathe()
        {
            ScreenName = "ToolLathe";
            // Sets the client area to the layout's design size passed through Tool.Size.
            ClientSize = Tool.Size(724, 410);//xml size
            // Registers the action names before the screen can receive any of those actions.
            InitFenuActionDic();
            m_szHelpFile = ScreenName;
        }
        #endregion

        #region Override
        /// <summary>
        /// Stops both the timer and the browser refresh, so a hidden screen does not keep reading
        /// the tool table; On_Show turns both back on.
        /// </summary>
        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            m_tmr300ms.Enabled = false;
            m_ocbToolTable.RefreshEnabled = false;
        }

        /// <summary>
        /// Consumes only paging, arrow and Escape keys. Up/Down wrap the row within the page, Page
        /// Up/Down wrap the tool page, and Left/Right step through columns, crossing to the
        /// neighbouring axis page at either edge.
        /// </summary>
        protected internal override void On_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Prior || e.KeyCode == Keys.Next || e.KeyCode == Keys.Up ||
                e.KeyCode == Keys.Down || e.KeyCode == Keys.Left || e.KeyCode == Keys.Right ||
                e.KeyCode == Keys.Escape)
            {
                e.Handled = true;
                // Index of the current table into the per-table arrays. It assumes a table has
                // already been chosen, so m_TableType is not None here.
                int index = (int)m_TableType;

                switch (e.KeyCode)
                {
                    case Keys.Escape:
                        break;
                    case Keys.End:
                        break;
                    case Keys.Home:
                        break;
                    case Keys.Next: //下頁;
                        e.Handled = true;
                        // Wraps forward through the pages: with 40 tools and 8 rows there are 5
                        // pages, and Next on page 4 goes back to page 0. The stored page is what
                        // ChangeToolTable restores later.
                        m_nPageNo++;
                        if (m_nPageNo >= m_nMaxPageCount)
                        {
                            m_nPageNo = 0;
                        }
                        m_nPageFocusNo[index] = m_nPageNo;
                        // Keeps the same row on the new page, so the cursor tool moves by exactly
                        // one page of tools.
                        m_nToolCursorNo = m_nPageNo * m_nToolsPerPage + m_nPageRowNo;
                        UpdateToolLatheData(m_nPageNo);
                        break;
                    case Keys.Prior: //上頁;
                        e.Handled = true;
                        m_nPageNo--;
                        if (m_nPageNo < 0)
                        {
                            m_nPageNo = m_nMaxPageCount - 1;
                        }
                        m_nPageFocusNo[index] = m_nPageNo;
                        m_nToolCursorNo = m_nPageNo * m_nToolsPerPage + m_nPageRowNo;
                        UpdateToolLatheData(m_nPageNo);
                        break;
                    case Keys.Down:
                        // Row 8 plus Down wraps back to row 1.
                        m_nPageRowNo++;
                        if (m_nPageRowNo > m_nToolsPerPage)
                        {
                            m_nPageRowNo = 1;
                        }
                        SetTableFocusTo(m_nPageRowNo, m_nPageColNo);
                        break;
                    case Keys.Up:
                        // Row 1 plus Up becomes 0 and is then wrapped to the last row of the page.
                        if (m_nPageRowNo > 0)
                        {
                            m_nPageRowNo--;
                            if (m_nPageRowNo == 0)
                            {
                                m_nPageRowNo = m_nToolsPerPage;
                            }
                            SetTableFocusTo(m_nPageRowNo, m_nPageColNo);
                        }
                        break;
                    case Keys.Right: // 右移
                        // Stops at the last column overall: the absolute column is the top column
                        // plus the column on the page, and it may not move past the total column
                        // count minus one.
                        if ((m_nTopCol[index] + m_nPageColNo) >= (m_nTotalCols[index] - 1))
                        {
                            break;
                        }
                        m_nPageColNo++;

                        // Moving past the last column of the page scrolls one whole axis page.
                        // Example with 8 axes and 6 per page: Right at column 5 makes the column
                        // 6, which exceeds the page, so the top column becomes 6, the column
                        // resets to 0 and axis page 1 is stored for this table.
                        if ((m_nPageColNo + 1) > m_nAxisPerPage)
                        {
                            m_nTopCol[index] += m_nAxisPerPage;
                            m_nPageColNo = 0;
                            m_nAxisPageNo = 1;
                            m_nAxisPageFocusNo[index] = m_nAxisPageNo;
                        }
                        SetTableFocusTo(m_nPageRowNo, m_nPageColNo);
                        // ChangeToolTable ends with its own SetFocusTo on the component remembered
                        // for this table. Here it runs after SetTableFocusTo, so its focus request
                        // is the last one made.
                        ChangeToolTable(index);
                        UpdateToolLatheData(m_nPageNo);
                        break;
                    case Keys.Left:// 左移
                        // Stepping left from column 0 of the first axis page leaves the column at
                        // 0. From a later axis page it goes back one page, to the page's last
                        // column.
                        if (m_nPageColNo >= 0)
                        {
                            m_nPageColNo--;
                            if (m_nPageColNo < 0)
                            {
                                if (m_nTopCol[index] == 0)
                                {
                                    m_nPageColNo = 0;
                                    break;
                                }
                                m_nTopCol[index] -= m_nAxisPerPage;
                                m_nPageColNo = m_nAxisPerPage - 1;
                                m_nAxisPageNo = 0;
                                m_nAxisPageFocusNo[index] = m_nAxisPageNo;
                            }
                            // Relabels the columns for the axis page before SetTableFocusTo, so
                            // the computed cell is the last focus request in this case.
                            ChangeToolTable(index);
                            SetTableFocusTo(m_nPageRowNo, m_nPageColNo);
                            UpdateToolLatheData(m_nPageNo);
                        }
                        break;
                }
            }
        }

        protected internal override void SetChildFocus()
        {
            // Gives keyboard focus to the table browser, so its focus and edit events, which drive
            // every edit on this screen, receive the input.
            m_ocbToolTable.Focus();
        }

        /// <summary>
        /// Creates the browser and the timer, wires the browser events, loads the six-axis layout
        /// and leaves both refreshing mechanisms off until On_Show.
        /// </summary>
        protected override void On_Init()
        {
            // Init instance
            m_ocbToolTable = new OCBrowser();
            m_tmr300ms = new Timer();

            // Add instance to screen
            AddBrowserControlIntoScreen(m_ocbToolTable);

            // Init property of child object
            m_ocbToolTable.BorderStyle = BorderStyle.Fixed3D;
            m_ocbToolTable.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbToolTable.Location = new Point(0, 0);
            m_ocbToolTable.Size = new Size(Width, Height);
            // Add event handler of OCBrowser
            m_ocbToolTable.OnFocusChanged += new OCBrowser.BrowserEventHandler(m_ocbToolTable_OnFocusChanged);
            m_ocbToolTable.OnEditorClose += new OCBrowser.EditorCloseEventHandler(m_ocbToolTable_OnEditorClose);
            m_ocbToolTable.OnErrorMessage += new OCBrowser.ErrorMessageEventHandler(m_ocbToolTable_OnErrorMessage);
            m_ocbToolTable.OnHintChanged += new OCBrowser.HintChangedEventHandler(m_ocbToolTable_OnHintChanged);
            m_ocbToolTable.OnRequestEdit += new OCBrowser.RequestEditEventHandler(m_ocbToolTable_OnRequestEdit);

            m_ocbToolTable.BackColor = Color.FromArgb(208, 208, 208);
            // The six-axis layout is the start-up page; SelectLayoutXml may replace it once a
            // table type and the axis count are known.
            m_ocbToolTable.LoadPage(Paths.Res.RePath("Screen\\ToolLathe\\Brw_ToolLathe_Main.xml"), true);
            m_ocbToolTable.RefreshEnabled = false;
            
            m_tmr300ms.Interval = 300;
            m_tmr300ms.Enabled = false;
            m_tmr300ms.Tick += new EventHandler(m_tmr300ms_Tick);

            // Counts the filtered axes and pages once here; On_Show counts them again before each
            // display.
            SetupToolParam();
            // Fits the browser to the client rectangle now that it exists; OnResize skips the
            // browser while it is still null.
            OnResize(null);

		    m_ocbToolTable.CountRefresh = AutoTest.RefreshCountEnabled;
            m_ocbToolTable.CountStorage = 20015;
        }

        /// <summary>
        /// SetupToolParam runs before SelectLayoutXml because the axis count it produces decides
        /// between the four-axis and six-axis layouts.
        /// </summary>
        protected override void On_Show()
        {
            SetupToolParam();
            SelectLayoutXml(m_TableType);
            m_tmr300ms.Enabled = true;
            // The coordinate next-page soft key is enabled only when the controller reports more
            // enabled axes than one axis page holds.
            if (Machine.Axis.CountOfEnabled > m_nAxisPerPage)
            {
                SetFenuButton("CoordNextPage", EBtn.Enable);
            }
            else
            {
                SetFenuButton("CoordNextPage", EBtn.Disable);
            }
            m_ocbToolTable.RefreshEnabled = true;
            m_ocbToolTable.BringToFront();
            SetChildFocus();
        }

        protected override void OnResize(EventArgs e)
        {
            // Keeps the browser filling the area from GetClientRect. The null check covers resize
            // calls made before On_Init has created the browser.
            System.Drawing.Rectangle r = base.GetClientRect();
            if (m_ocbToolTable != null)
            {
                m_ocbToolTable.Location = new Point(r.X, r.Y);
                m_ocbToolTable.Size = new Size(r.Width, r.Height);
            }
            base.OnResize(e);
        }
        #endregion

        #region Action Handler
        /// <summary>
        /// 初始化Fenu Action對應表再InitilizeActions中使用
        /// </summary>
        void InitFenuActionDic()
        {
            AddAction("ShowMenuToolSetLathe", new DoActionHandler(DoShowMenuToolWear));
            AddAction("ShowMenuToolSetWithoutFenuLathe", new DoActionHandler(DoShowMenuToolWearWithoutFenu));
            AddAction("DoSetToolNose", DoShowMenuToolNose);
            AddAction("DoSetToolLength", DoShowMenuToolLength);
            AddAction("DoSetToolWear", DoShowMenuToolWear);

            AddAction("DoSwitchToolSetCoordBoxPage", DoSwitchToolSetCoordBoxPage);
            AddAction("DoToolWearLathe", DoShowMenuToolWear);
            AddAction("ShowToolOffsetLastTimeUsed", ShowToolOffsetLastTimeUsed);
            AddAction("SwitchToolWearOrLength", SwitchToolWearOrLength);
            AddAction("ShowToolOffsetLastTimeUsedFK", ShowToolOffsetLastTimeUsedFK);
        }

        /// <summary>
        /// Reopens the table that was shown last. It falls back to Wear when no table has been
        /// chosen yet, or when the last table was Length and length setting is disabled.
        /// </summary>
        void ShowToolOffsetLastTimeUsed(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            if (m_TableType == ToolSetType.None)
            {
                ShowMenuToolSet(ToolSetType.Wear, true);
                return;
            }
            else if (!Machine.Param.isSetToolLengthEnable &&
                     m_TableType == ToolSetType.Length)
            {
                ShowMenuToolSet(ToolSetType.Wear, true);
                return;
            }
            ShowMenuToolSet(m_TableType,true);
        }

        /// <summary>
        /// Unlike ShowToolOffsetLastTimeUsed, this keeps only Length (when enabled); any other last
        /// table, Nose included, opens as Wear.
        /// </summary>
        void ShowToolOffsetLastTimeUsedFK(object sender, EventArgs e)
        {
            RaiseSwitchScreen();

            if (m_TableType == ToolSetType.Length &&
                Machine.Param.isSetToolLengthEnable)
                ShowMenuToolSet(ToolSetType.Length, true);
            else
                ShowMenuToolSet(ToolSetType.Wear, true);
        }

        void DoShowMenuToolWear(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            ShowMenuToolSet(ToolSetType.Wear, true);
        }

        /// <summary>
        /// Same as the Wear action, but passes false so the soft-key menu is left as it is.
        /// </summary>
        void DoShowMenuToolWearWithoutFenu(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            ShowMenuToolSet(ToolSetType.Wear, false);
        }

        void DoShowMenuToolNose(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            ShowMenuToolSet(ToolSetType.Nose, true);
        }

        /// <summary>
        /// Does nothing, not even a screen switch, when the length-setting parameter is off.
        /// </summary>
        void DoShowMenuToolLength(object sender, EventArgs e)
        {
            if (!Machine.Param.isSetToolLengthEnable)
                return;
            RaiseSwitchScreen();
            ShowMenuToolSet(ToolSetType.Length, true);
        }

        /// <summary>
        /// Toggles between Wear and Length. Switching to Length leaves the soft keys unchanged,
        /// while switching back to Wear changes them; with length setting disabled it always shows
        /// Wear.
        /// </summary>
        void SwitchToolWearOrLength(object sender, EventArgs e)
        {
            if (!Machine.Param.isSetToolLengthEnable)
            {
                ShowMenuToolSet(ToolSetType.Wear, true);
                return;
            }
            if (m_TableType == ToolSetType.Wear) //刀偏補
            {
                ShowMenuToolSet(ToolSetType.Length, false);
            }
            else //刀刃長
            {
                ShowMenuToolSet(ToolSetType.Wear, true);
            }
        }
        /// <summary>
        /// 當刀補頁面中(刀刃長,刀偏,刀尖),按座標轉換鍵,指向AbsoluteCoord,WorkCoord,
        /// </summary>
        void DoSwitchToolSetCoordBoxPage(object sender, EventArgs e)
        {
            // Sends NextPage to both coordinate boxes of the layout, so they page together.
            m_ocbToolTable.ExecuteAction("Coord_Machine.NextPage");
            m_ocbToolTable.ExecuteAction("Coord_Absolute.NextPage"); 
        }
        #endregion

        #region Private
        /// <summary>
        /// Order matters here: m_TableType is set before SelectLayoutXml and ChangeToolTable,
        /// because both of them and UpdateToolLatheData read the per-table arrays through it. The
        /// input-mode caption comes from the same registry slot (4010 + table index) that
        /// ChangeInputMode writes and OnEditorClose reads: 0 shows absolute input, any other value
        /// shows incremental.
        /// </summary>
        private void ShowMenuToolSet(ToolSetType type, bool bChangeFenu)
        {
            PanelRectangle BackBone = Sys.BackgndBrowser.rectBackBone;
            // Places the screen at the backbone rectangle's top-left corner, scaled by the layout
            // stretch factors.
            this.Location = new Point(
                (Int32)(BackBone.Left * MMIConfig.LayoutHStretch),
                (Int32)(BackBone.Top * MMIConfig.LayoutVStretch));

            m_TableType = type;
            SelectLayoutXml(type);

            RaiseSwitchScreen();
		
            switch (type)
            {
                case ToolSetType.Wear:
                // The default label also catches None, so an unexpected type is shown as the Wear
                // table.
                default:
                    m_ocbToolTable.ComponentProperty["Lab_ToolComp.Caption"] =
                        ResMap.Lookup("MMI::Tool4T::ToolWear");
                    if (Cnc.RegistryVar[4010] == 0)
                        m_ocbToolTable.ComponentProperty["Lab_InputMode.Caption"] =
                            ResMap.Lookup("MMI::Tool4T::AbsInput");
                    else
                        m_ocbToolTable.ComponentProperty["Lab_InputMode.Caption"] =
                            ResMap.Lookup("MMI::Tool4T::IncInput");
                    ChangeToolTable(0);
                    break;
                case ToolSetType.Length:
                    m_ocbToolTable.ComponentProperty["Lab_ToolComp.Caption"] =
                        ResMap.Lookup("MMI::Tool4T::ToolLength");
                    if (Cnc.RegistryVar[4011] == 0)
                        m_ocbToolTable.ComponentProperty["Lab_InputMode.Caption"] =
                            ResMap.Lookup("MMI::Tool4T::AbsInput");
                    else
                        m_ocbToolTable.ComponentProperty["Lab_InputMode.Caption"] =
                            ResMap.Lookup("MMI::Tool4T::IncInput"); 
                    ChangeToolTable(1);
                    break;
                case ToolSetType.Nose:
                    m_ocbToolTable.ComponentProperty["Lab_ToolComp.Caption"] =
                        ResMap.Lookup("MMI::Tool4T::ToolNose");
                    if (Cnc.RegistryVar[4012] == 0)
                        m_ocbToolTable.ComponentProperty["Lab_InputMode.Caption"] =
                            ResMap.Lookup("MMI::Tool4T::AbsInput");
                    else
                        m_ocbToolTable.ComponentProperty["Lab_InputMode.Caption"] =
                            ResMap.Lookup("MMI::Tool4T::IncInput");
                    ChangeToolTable(2);
                    break;
            }
            // Fills the rows after ChangeToolTable, which has just restored m_nPageNo from the
            // page stored for this table.
            UpdateToolLatheData(m_nPageNo);
            if(bChangeFenu)
            {
                // Changes the soft-key menu only when asked; new-MMI lathes use the "Offset" menu
                // set, all others use "MenuToolSet".
                if (Machine.isNewMMI && Machine.isLathe)
                    CustomApi.ChangeFenuDependOnType("Offset", 1);
                else
                    CustomApi.ChangeFenuDependOnType("MenuToolSet", 1);
                
            }
        }

        /// <summary>
        /// Rebuilds the visible columns for a table: 0 and 1 are the Wear and Length axis tables, 2
        /// is the three-column Nose table, 3 is a single angle column. It restores the page and
        /// focused field remembered for the current table, then updates the axis-page arrows and
        /// refocuses.
        /// </summary>
        private void ChangeToolTable(int nFunction)
        {
            int j = 0;
            int k = 0;
            // First filtered axis shown on this axis page, e.g. 6 per page times axis page 1 gives
            // 6.
            int axisBase = m_nAxisPerPage * m_nAxisPageFocusNo[(int)m_TableType];
            string compName = "";

            // Refocuses the field last focused in this table, or row 1, column 1 the first time
            // the table is shown.
            if (m_szPageFocusComponent[(int)m_TableType].Length > 0)
                compName = m_szPageFocusComponent[(int)m_TableType];
            else
                compName = "TableLathe.Inp_Field1[1]";

            //若是到達首頁,末頁.則不同步更新頁碼.
            //否則會在首末頁的箭頭間跳態
            m_nPageNo = m_nPageFocusNo[(int)m_TableType];
            // The row is kept from the previous table, so the cursor tool is recomputed for the
            // restored page.
            m_nToolCursorNo = m_nPageNo * m_nToolsPerPage + m_nPageRowNo;
            if (nFunction < 2)
            {
                for (j = 1; j <= m_nToolsPerPage; j++)
                {
                    // Shows one input column per filtered axis remaining from axisBase on. With 8
                    // axes on axis page 1 that is 2 columns, and the loop after it hides columns 3
                    // to 6.
                    for (k = 1; k <= (m_nEnableAxisCount - axisBase); k++)
                    {
                        m_ocbToolTable.ComponentProperty["TableLathe.Inp_Field" + k.ToString() + "[" + j.ToString() + "].Visible"] = "True";
                        // Column 3 of every row gets the "Double:L" input format.
                        if (k == 3)
                            m_ocbToolTable.ComponentProperty["TableLathe.Inp_Field" + k.ToString() + "[" + j.ToString() + "].InputFormat"] = "Double:L";
                    }
                    for (k = (m_nEnableAxisCount - axisBase) + 1; k <= m_nAxisPerPage; k++)
                        m_ocbToolTable.ComponentProperty["TableLathe.Inp_Field" + k.ToString() + "[" + j.ToString() + "].Visible"] = "False";
                }
                k = 1;
                for (j = 0; j < m_nAxisPerPage; j++)
                {
                    // Stops labelling once the filtered axes run out, leaving k at the first
                    // unused label so the loop below can blank the rest.
                    if ((j + axisBase) > (m_nEnableAxisCount - 1))
                        break;
                    m_ocbToolTable.ComponentProperty["Lab_Field" + k.ToString() + ".Visible"] = "True";
                    if (nFunction == 0)
                    {
                        // The caption is the axis name plus the wear or length suffix, so the
                        // header names the axis that the column edits.
                        m_ocbToolTable.ComponentProperty["Lab_Field" + k.ToString() + ".Caption"]
                           = Machine.Axis.GetName(m_nEnabledAxisNo[j + axisBase] - 1) + ResMap.Lookup("MMI::Tool4T::ToolAxisWear");
                    }
                    if (nFunction == 1)
                        m_ocbToolTable.ComponentProperty["Lab_Field" + k.ToString() + ".Caption"]
                          = Machine.Axis.GetName(m_nEnabledAxisNo[j + axisBase] - 1) + ResMap.Lookup("MMI::Tool4T::ToolAxisLength");
                    k++;
                }

                for (j = k; j <= m_nAxisPerPage; j++)
                {
                    m_ocbToolTable.ComponentProperty["Lab_Field" + j.ToString() + ".Caption"] = "";
                }
            }
            if (nFunction == 2)
            {
                for (j = 1; j <= m_nToolsPerPage; j++)
                {
                    // The Nose table always has three columns: radius, nose wear and nose
                    // direction.
                    for (k = 1; k <= 3; k++)
                    {
                        m_ocbToolTable.ComponentProperty["TableLathe.Inp_Field" + k.ToString() + "[" + j.ToString() + "].Visible"] = "True";
                        if (k == 1)
                            m_ocbToolTable.ComponentProperty["Lab_Field" + k.ToString() + ".Caption"]
                            = ResMap.Lookup("MMI::Tool4T::ToolNoseRadius");
                        if (k == 2)
                            m_ocbToolTable.ComponentProperty["Lab_Field" + k.ToString() + ".Caption"]
                            = ResMap.Lookup("MMI::Tool4T::ToolNoseWear");
                        if (k == 3)
                        {
                            // The direction column takes whole numbers only, matching the 0 to 9
                            // range that UpdateToolData enforces.
                            m_ocbToolTable.ComponentProperty["TableLathe.Inp_Field" + k.ToString() + "[" + j.ToString() + "].InputFormat"] = "Long";
                            m_ocbToolTable.ComponentProperty["Lab_Field" + k.ToString() + ".Caption"]
                            = ResMap.Lookup("MMI::Tool4T::ToolNoseDir");
                        }
                    }
                    for (k = 4; k <= m_nAxisPerPage; k++)
                    {
                        m_ocbToolTable.ComponentProperty["TableLathe.Inp_Field" + k.ToString() + "[" + j.ToString() + "].Visible"] = "False";
                        m_ocbToolTable.ComponentProperty["Lab_Field" + k.ToString() + ".Caption"] = "";
                    }
                }

            }
            if (nFunction == 3)
            {
                for (j = 1; j <= m_nToolsPerPage; j++)
                {
                    m_ocbToolTable.ComponentProperty["TableLathe.Inp_Field1[" + j.ToString() + "].Visible"] = "True";
                    m_ocbToolTable.ComponentProperty["Lab_Field1.Caption"] = ResMap.Lookup("MMI::Tool4T::ToolAngle");
                    for (k = 2; k <= m_nAxisPerPage; k++)
                    {
                        m_ocbToolTable.ComponentProperty["TableLathe.Inp_Field" + k.ToString() + "[" + j.ToString() + "].Visible"] = "False";
                        m_ocbToolTable.ComponentProperty["Lab_Field" + k.ToString() + ".Caption"] = "";
                    }
                }

            }
            // Arrow visibility depends on the top column of the current table, so it is refreshed
            // every time the columns are rebuilt.
            UpdatePageArrow();
            m_ocbToolTable.SetFocusTo(compName);
        }

        /// <summary>
        /// Writes one edited value into the tool under the cursor and pushes it to the controller
        /// with PutLatheTool. For axis tables it first resolves the machine axis from the focused
        /// column or from the axis prefix. Wear limits the size of the change, Length checks the
        /// absolute range, and Nose picks radius, wear or direction by the focused field. After a
        /// write or a rejection it puts a display value into the focused field.
        /// </summary>
        private void UpdateToolData(int nInputMode, string szInputValue)
        {
            Cnc.TLatheTool tool = null;
            int row = 0;
            int axisID = 0;
            int axisBase = m_nAxisPerPage * m_nAxisPageFocusNo[(int)m_TableType];
            // Local copy taken before the prefix is cleared below; the Length branch still checks
            // it to decide whether to zero the wear.
            string szAxisName = m_szAxisName;
            double maxValue = 0;
            
            axisID = 0;
            // No axis prefix: map the focused column to a machine axis ID by skipping entries that
            // are not enabled, visible and linear, the same filter as SetupToolParam.
            if (m_szAxisName.Length == 0)
            {
                int offset = 0;
                // The column index counts filtered axes only, so each skipped axis shifts the
                // match by one. Example: axes 0 and 2 pass, axis 1 does not, column 1 on axis page
                // 0: axis 0 gives 0 against 1, axis 1 is skipped so offset is 1 and it gives 1
                // against 2, axis 2 gives 2 against 2, so axisID becomes 2.
                for (row = 1; row <= m_nMaxSupAxisCount; row++)
                {
                    if (!Machine.Axis.isEnable(row - 1)
                    || !Machine.Axis.isVisible(row - 1)
                    || !Machine.Axis.isLinear(row - 1))
                    {
                        offset++;
                    }

                    if ((row - 1) == (m_nPageColNo + offset + axisBase))
                    {
                        axisID = row - 1;
                        break;
                    }
                }
            }
            else //當ctl_axis方式指定軸.
            {
                // With a prefix, the axis is searched by name among the filtered axes, and focus
                // moves to its 1-based position among them in the current row. CheckInpFormatValid
                // accepts axis prefixes only for Length, so the Wear and Nose tables always take
                // the branch above.
                axisID = -1;
                int cols = 0;
                for (int i = 0; i < m_nMaxSupAxisCount; i++)
                {
                    if (Machine.Axis.isEnable(i) && 
                        Machine.Axis.isVisible(i) &&
                        Machine.Axis.isLinear(i))
                    {
                        cols++;
                        if (Machine.Axis.GetName(i) == m_szAxisName)
                        {
                            axisID = i;
                            m_szAxisName = "";
                            m_ocbToolTable.SetFocusTo("TableLathe.Inp_Field" + cols.ToString() + "[" + m_nPageRowNo.ToString() + "]");
                            break;
                        }
                    }
                }
                
                // An unknown axis name writes nothing and only clears the prefix, so the next edit
                // goes back to column mapping.
                if (axisID == -1)
                {
                    m_szAxisName = "";  //如果該輸入為Nose,length,查無axis,則需清除flag
                    return;
                }
            }
            // Reads the tool by the cursor number; the changed object is written back field by
            // field with PutLatheTool.
            tool = Cnc.ToolTable.Lathe[m_nToolCursorNo];
            if (m_TableType == ToolSetType.Wear && szInputValue.Length != 0)
            {
                double val = 0;
                // The limit applies to the change, not the result: absolute mode measures the
                // distance from the stored wear, incremental mode measures the increment itself.
                // Example: CtrlPrecision 2, metric, WearCompMax 500 gives a limit of 0.5; stored
                // 0.1 and absolute input 0.4 is a change of 0.3, so it is accepted and 0.4 is
                // stored.
                if (nInputMode == 0) //絕對值
                {
                    val = math.Abs(tool.LengthWear[axisID] - Convert.ToDouble(szInputValue));
                }
                else if (nInputMode == 1) //輸入相對值
                {
                    val = math.Abs(Convert.ToDouble(szInputValue));
                }
                maxValue = NormalizeValue(Machine.Param.WearCompMax);
                val = math.Round(val, m_nFloatPoint);
                if (val > maxValue)
                {
                    ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                }
                else
                {
                    if (nInputMode == 1)
                        tool.LengthWear[axisID] = tool.LengthWear[axisID] + Convert.ToDouble(szInputValue);
                    else if (nInputMode == 0)
                        tool.LengthWear[axisID] = Convert.ToDouble(szInputValue);
                    Cnc.ToolTable.Lathe.PutLatheTool(tool, m_nToolCursorNo, axisID, Cnc.ToolCompenstation.WR_LENGTH_WEAR);
                }
                // The field gets the size of the change, rounded; OnEditorClose refreshes the page
                // right afterwards with the stored value.
                m_ocbToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = val.ToString();
            }
            if (m_TableType == ToolSetType.Length)
            {
                double val = 0;
                // Incremental length adds to the stored geometry, and the sum is range-checked
                // before anything is written. An out-of-range result returns with the tool
                // unchanged.
                if (nInputMode == 1 && szInputValue.Length != 0) //輸入相對值
                {
                    val = tool.LengthGeometry[axisID] + Convert.ToDouble(szInputValue);
                    if (CheckInputValueOverFlow(val))
                    {
                        ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                        return;
                    }

                    //存訂工件原點至刀座距離
                    tool.LengthGeometry[axisID] = val;
                    // When the prefix text contains one of these letters, that axis's wear is
                    // reset to zero along with the new length geometry. Column edits without a
                    // prefix leave the wear as it is.
                    if (szAxisName.IndexOf("X") > -1 || szAxisName.IndexOf("Y") > -1 || szAxisName.IndexOf("Z") > -1 ||
                        szAxisName.IndexOf("B") > -1 || szAxisName.IndexOf("C") > -1 ||
                         szAxisName.IndexOf("U") > -1 || szAxisName.IndexOf("V") > -1 || szAxisName.IndexOf("W") > -1)
                    {
                        tool.LengthWear[axisID] = 0;
                    }
                    Cnc.ToolTable.Lathe.PutLatheTool(tool, m_nToolCursorNo, axisID, Cnc.ToolCompenstation.WR_LENGTH_GEO);

                }
                if (nInputMode == 0 && szInputValue.Length != 0) //輸入絕對值
                {
                    val = Convert.ToDouble(szInputValue);
                    if (CheckInputValueOverFlow(val))
                    {
                        ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                        return;
                    }
                    //存訂工件原點至刀座距離
                    tool.LengthGeometry[axisID] = val;
                    if (szAxisName.IndexOf("X") > -1 || szAxisName.IndexOf("Y") > -1 || szAxisName.IndexOf("Z") > -1 ||
                        szAxisName.IndexOf("B") > -1 || szAxisName.IndexOf("C") > -1 ||
                         szAxisName.IndexOf("U") > -1 || szAxisName.IndexOf("V") > -1 || szAxisName.IndexOf("W") > -1)
                    {
                        tool.LengthWear[axisID] = 0;
                    }
                    Cnc.ToolTable.Lathe.PutLatheTool(tool, m_nToolCursorNo, axisID, Cnc.ToolCompenstation.WR_LENGTH_GEO);
                }
                // If the input was empty, val is still 0 here, so 0 is what is put into the field.
                val = math.Round(val, m_nFloatPoint);
                m_ocbToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = val.ToString();
            }
            if (m_TableType == ToolSetType.Nose)
            {
                if (nInputMode == 1 && szInputValue.Length != 0) //輸入相對值
                {
                    // Field1 is the nose radius geometry; the whole resulting radius is
                    // range-checked before it is stored.
                    if (m_szToolFieldName == "Field1") //刀尖半徑,刀尖長補正,刀尖方向在Offset時類似
                    {
                        double val = tool.RadiusGeometry + Convert.ToDouble(szInputValue);
                        if (CheckInputValueOverFlow(val))
                        {
                            ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                            return;
                        }
                        tool.RadiusGeometry = val;
                        Cnc.ToolTable.Lathe.PutLatheTool(tool, m_nToolCursorNo, 0, Cnc.ToolCompenstation.WR_RADIUS_GEO);
                        val = math.Round(val, m_nFloatPoint);
                        m_ocbToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = val.ToString();
                    }
                    // Field2 follows the same change-size rule as the Wear table: in incremental
                    // mode the increment itself is compared with the normalized WearCompMax.
                    if (m_szToolFieldName == "Field2")
                    {
                        double val = math.Abs(Convert.ToDouble(szInputValue));
                        maxValue = NormalizeValue(Machine.Param.WearCompMax);
                        val = math.Round(val, m_nFloatPoint);
                        if (val > maxValue)
                        {
                            ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                        }
                        else
                        {
                            tool.RadiusWear = tool.RadiusWear + Convert.ToDouble(szInputValue);
                            Cnc.ToolTable.Lathe.PutLatheTool(tool, m_nToolCursorNo, 0, Cnc.ToolCompenstation.WR_RADIUS_WEAR);
                            m_ocbToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = val.ToString();
                        }
                    }
                    if (m_szToolFieldName == "Field3")
                    {
                        // A value outside 0 to 9 is reported; a value that does not convert to a
                        // short is ignored. In both cases the tool is still written with its
                        // current direction, and the field is reset from the tool, so a rejected
                        // entry shows the old value again.
                        try
                        {
                            short val = Convert.ToInt16(szInputValue);
                            if (val >= 0 && val <= 9)
                            {
                                tool.ToolNose = val;
                            }
                            else
                            {
                                ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                            }
                        }
                        catch
                        {
                        }
                        Cnc.ToolTable.Lathe.PutLatheTool(tool, m_nToolCursorNo, 0, Cnc.ToolCompenstation.WR_TOOL_NOSE);
                        m_ocbToolTable.ComponentProperty[m_szInputFieldName + ".Value"]
                            = tool.ToolNose.ToString();
                    }
                }
                else if (nInputMode == 0 && szInputValue.Length != 0) //輸入絕對值
                {
                    if (m_szToolFieldName == "Field1")
                    {
                        double val = Convert.ToDouble(szInputValue);
                        if (CheckInputValueOverFlow(val))
                        {
                            ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                            return;
                        }
                        tool.RadiusGeometry = val;
                        Cnc.ToolTable.Lathe.PutLatheTool(tool, m_nToolCursorNo, 0, Cnc.ToolCompenstation.WR_RADIUS_GEO);
                        val = math.Round(val, m_nFloatPoint);
                        m_ocbToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = val.ToString();
                    }
                    if (m_szToolFieldName == "Field2")
                    {
                        // In absolute mode the allowed change is measured from the stored nose
                        // wear, matching the axis wear rule.
                        double val = math.Abs(tool.RadiusWear - Convert.ToDouble(szInputValue));
                        maxValue = NormalizeValue(Machine.Param.WearCompMax);
                        val = math.Round(val, m_nFloatPoint);
                        if (val > maxValue)
                        {
                            ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                        }
                        else
                        {
                            tool.RadiusWear = Convert.ToDouble(szInputValue);
                            Cnc.ToolTable.Lathe.PutLatheTool(tool, m_nToolCursorNo, 0, Cnc.ToolCompenstation.WR_RADIUS_WEAR);
                            m_ocbToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = val.ToString();
                        }
                    }
                    if (m_szToolFieldName == "Field3")
                    {
                        try
                        {
                            short val = Convert.ToInt16(szInputValue);
                            if (val >= 0 && val <= 9)
                            {
                                tool.ToolNose = val;
                            }
                            else
                            {
                                ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                            }
                        }
                        catch
                        {
                        }
                        Cnc.ToolTable.Lathe.PutLatheTool(tool, m_nToolCursorNo, 0, Cnc.ToolCompenstation.WR_TOOL_NOSE);
                        m_ocbToolTable.ComponentProperty[m_szInputFieldName + ".Value"]
                            = tool.ToolNose.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Fills the eight rows of a page from the tool table for the current table type and axis
        /// page, and sets the wear hint text. It runs after every edit and paging action, and on
        /// each timer tick.
        /// </summary>
        private void UpdateToolLatheData(int PageNo)
        {
            try
            {
                int i = 0;
                int j = 0;
                int k = 0;
                int toolNo = 0;
                // Offsets into m_nEnabledAxisNo so the columns show the current axis page.
                int axisBase = m_nAxisPerPage * m_nAxisPageFocusNo[(int)m_TableType];
                // Also sets m_nFloatPoint, which the hint format below uses.
                double maxValue = NormalizeValue(Machine.Param.WearCompMax);
                Cnc.TLatheTool tool = null;

                for (i = 1; i <= m_nToolsPerPage; i++)
                {
                    // One-based tool number. With 38 tools, page 4 holds tools 33 to 40, so rows 7
                    // and 8 fall past the end and are hidden.
                    toolNo = PageNo * m_nToolsPerPage + i;
                    // Rows past the last tool are hidden, along with their input fields.
                    if (toolNo > m_nTotalToolCount)
                        m_ocbToolTable.ComponentProperty["TableLathe.lbl_ToolNo[" + i.ToString() + "].Visible"] = "FALSE";
                    else
                    {
                        m_ocbToolTable.ComponentProperty["TableLathe.lbl_ToolNo[" + i.ToString() + "].Visible"] = "TRUE";
                        m_ocbToolTable.ComponentProperty["TableLathe.lbl_ToolNo[" + i.ToString() + "].Caption"] = toolNo.ToString();
                        tool = Cnc.ToolTable.Lathe[toolNo];
                    }
                    if (m_TableType == ToolSetType.Nose)
                    {
                        // Input fields follow their row's tool-number label, so rows past the last
                        // tool show no editable cells.
                        for (k = 1; k <= 3; k++)
                            m_ocbToolTable.ComponentProperty["TableLathe.Inp_Field" + k.ToString() + "[" + i.ToString() + "].Visible"]
                                = (toolNo > m_nTotalToolCount) ? "FALSE" : "TRUE";
                        if (toolNo > m_nTotalToolCount)
                            continue;
                        m_ocbToolTable.ComponentProperty["TableLathe.Inp_Field1[" + i.ToString() + "].Value"]
                            = tool.RadiusGeometry.ToString();
                        m_ocbToolTable.ComponentProperty["TableLathe.Inp_Field1[" + i.ToString() + "].HintLabel"] = "";

                        m_ocbToolTable.ComponentProperty["TableLathe.Inp_Field2[" + i.ToString() + "].Value"]
                            = tool.RadiusWear.ToString();
                        m_ocbToolTable.ComponentProperty["TableLathe.Inp_Field2[" + i.ToString() + "].HintLabel"] = "";
                        // The hint shows the allowed wear change at the current precision, e.g.
                        // "INC:+/-0.500" for a limit of 0.5 with three digits.
                        m_ocbToolTable.ComponentProperty["TableLathe.Inp_Field2[" + i.ToString() + "].HintLabel"] = "INC:+/-" + maxValue.ToString("F" + m_nFloatPoint.ToString());
                        m_ocbToolTable.ComponentProperty["TableLathe.Inp_Field3[" + i.ToString() + "].Value"]
                            = tool.ToolNose.ToString();
                        m_ocbToolTable.ComponentProperty["TableLathe.Inp_Field3[" + i.ToString() + "].HintLabel"] = "0~9";
                    }
                    else
                    {
                        k = 1;
                        for (j = 0; j < m_nAxisPerPage; j++, k++)
                        {

                            // Stops at the last filtered axis, so on a partial axis page only the
                            // columns that have an axis are filled.
                            if ((j + axisBase) > (m_nEnableAxisCount - 1))
                                break;

                            if (toolNo > m_nTotalToolCount)
                            {
                                m_ocbToolTable.ComponentProperty["TableLathe.Inp_Field" + k.ToString() + "[" + i.ToString() + "].Visible"] = "FALSE";
                                continue;
                            }
                            m_ocbToolTable.ComponentProperty["TableLathe.Inp_Field" + k.ToString() + "[" + i.ToString() + "].Visible"] = "TRUE";
                            switch (m_TableType)
                            {
                                case ToolSetType.Wear:
                                    m_ocbToolTable.ComponentValue["TableLathe.Inp_Field" + k.ToString() + "[" + i.ToString() + "]"]
                                        = tool.LengthWear[m_nEnabledAxisNo[j + axisBase] - 1];
                                    m_ocbToolTable.ComponentProperty["TableLathe.Inp_Field" + k.ToString() + "[" + i.ToString() + "].HintLabel"] = "";
                                    m_ocbToolTable.ComponentProperty["TableLathe.Inp_Field" + k.ToString() + "[" + i.ToString() + "].HintLabel"] = "INC:+/-" + maxValue.ToString("F" + m_nFloatPoint.ToString());

                                    break;
                                case ToolSetType.Length:
                                    m_ocbToolTable.ComponentValue["TableLathe.Inp_Field" + k.ToString() + "[" + i.ToString() + "]"]
                                        = tool.LengthGeometry[m_nEnabledAxisNo[j + axisBase] - 1];
                                    m_ocbToolTable.ComponentProperty["TableLathe.Inp_Field" + k.ToString() + "[" + i.ToString() + "].HintLabel"] = "";
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is shown in a message box instead of leaving this method, which
                // also covers the timer calls every 300 ms.
                ShowMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Recomputes the page count and the filtered axis list from the current axis settings, and
        /// sets the column totals that the Right key and the page arrows test against.
        /// </summary>
        private void SetupToolParam()
        {
            // Rounds up so a partial last page still counts, e.g. 41 tools in rows of 8 gives 6
            // pages.
            m_nMaxPageCount = (int)math.Ceiling((double)m_nTotalToolCount / (double)m_nToolsPerPage);
            int index = 0;

            m_nEnableAxisCount = 0;

            for (int i = 0; i < m_nMaxSupAxisCount; i++)
            {
                // The same enabled, visible and linear filter is used in UpdateToolData and
                // AnalysisInput, so column numbers, axis IDs and prefixes all refer to the same
                // axis list.
                if (Machine.Axis.isEnable(i) && Machine.Axis.isVisible(i) && Machine.Axis.isLinear(i))
                {
                    m_nEnableAxisCount++;
                    m_nEnabledAxisNo[index] = i + 1;
                    index++;
                }
            }
            // Wear and Length have one column per filtered axis, Nose has three; the fourth slot
            // is left as it is.
            for (int i = 0; i < 3; i++)
            {
                switch (i)
                {
                    case 0:
                    case 1:
                        m_nTotalCols[i] = m_nEnableAxisCount;
                        break;
                    case 2:
                        m_nTotalCols[i] = 3;
                        break;
                }
            }
        }

        /// <summary>
        /// 此函式負責依光筆按下的表格類型
        /// 選擇選擇只有六軸的或四軸的xml檔
        /// 完成表格的設定
        /// </summary>
        /// <param name="toolSetType"></param>
        private void SelectLayoutXml(ToolSetType toolSetType)
        {
            switch (toolSetType)
            {
                case ToolSetType.Nose:
                    m_ocbToolTable.LoadPage(Paths.Res.RePath("Screen\\ToolLathe\\Brw_ToolLathe_Main_v2.xml"), true);
                    break;
                case ToolSetType.Wear:
                case ToolSetType.Length:
                    if (m_nEnableAxisCount <= 4)
                    {
                        m_ocbToolTable.LoadPage(Paths.Res.RePath("Screen\\ToolLathe\\Brw_ToolLathe_Main_v2.xml"), true);
                        m_nAxisPerPage = 4;
                    }
                    else
                    {
                        m_ocbToolTable.LoadPage(Paths.Res.RePath("Screen\\ToolLathe\\Brw_ToolLathe_Main.xml"), true);
                        m_nAxisPerPage = 6;
                    }
                    // Keeps the column capacity used by UpdatePageArrow in step with the layout
                    // just loaded.
                    m_nColsPerPage[0] = m_nAxisPerPage;
                    m_nColsPerPage[1] = m_nAxisPerPage;
                    break;
                case ToolSetType.None:
                    break;
            }
		    // Applied again after every page load, matching the values set in On_Init.
		    m_ocbToolTable.CountRefresh = AutoTest.RefreshCountEnabled;
            m_ocbToolTable.CountStorage = 20015;
        }

        /// <summary>
        /// Shows the previous-axes arrow when the table has scrolled right, and the next-axes arrow
        /// while columns remain beyond this page. Example with 8 axes and 6 per page: top column 0
        /// gives 0 + 6 &lt; 8, so Next is shown; top column 6 gives 12 &gt;= 8, so it is hidden.
        /// Nose with 3 of 3 columns never shows Next.
        /// </summary>
        private void UpdatePageArrow()
        {
            int i = (int)m_TableType;
            if (m_nTopCol[i] == 0)
            {
                m_ocbToolTable.ComponentProperty["Lab_AxisPrev.Visible"] = "False";
            }
            else
            {
                m_ocbToolTable.ComponentProperty["Lab_AxisPrev.Visible"] = "True";
            }
            if ((m_nTopCol[i] + m_nColsPerPage[i]) >= m_nTotalCols[i])
            {
                m_ocbToolTable.ComponentProperty["Lab_AxisNext.Visible"] = "False";
            }
            else
            {
                m_ocbToolTable.ComponentProperty["Lab_AxisNext.Visible"] = "True";
            }
        }

        private void SetTableFocusTo(int nRow, int nCol)
        {
            // Converts the zero-based column to the field number, e.g. row 3, column 0 becomes
            // "TableLathe.Inp_Field1[3]".
            m_ocbToolTable.SetFocusTo(string.Format("TableLathe.Inp_Field{0}[{1}]", (nCol + 1).ToString(), nRow.ToString()));
        }

        /// <summary>
        /// 輸入值(已轉成mm)與限制值比較。
        /// 數值輸入的限制:SI輸入 | 英吋輸入
        /// 輸出有效的布林值:輸入值超過|輸入值沒有超過
        /// </summary>
        private bool CheckInputValueOverFlow(double Value)
        {
            // True means out of range. The metric or inch limits are chosen by the machine's
            // current unit state.
            if (Machine.State.isSI_Unit)
            {//單位—公制
                if (Value > Machine.Limit.InputMaxValue ||
                    Value < Machine.Limit.InputMinValue)
                {
                    return true;
                }
            }
            else
            {//單位—英制
                if (Value > Machine.Limit.InputInchMaxValue ||
                    Value < Machine.Limit.InputInchMinValue)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 將輸入的整數,換算成小數.因為MMI系統的ToolCompensation整數小數位數不同。
        /// 這樣子換算比較好判定MMI有沒有左移。
        /// 再從MMI控制卡讀值時,array顯示的值是浮點表示法的小數數字。
        /// 木有左移 | 左移
        /// 大數點後位數==m_nFloatPoint | 大數點後位數!=m_nFloatPoint
        /// </summary>
        /// <param name="Value">未正規化的小數值</param>
        /// <returns>正規化的小數值</returns>
        private double NormalizeValue(double Value)
        {
            switch (Machine.Param.CtrlPrecision)
            {
                case 1:
                    m_nFloatPoint = 2;
                    Value = Value / 100;
                    break;
                case 2:
                    m_nFloatPoint = 3;
                    Value = Value / 1000;
                    break;
                case 3:
                    m_nFloatPoint = 4;
                    Value = Value / 10000;
                    break;
                default:
                    m_nFloatPoint = 0;
                    break;
            }

            if (!Machine.State.isSI_Unit)
            {
                m_nFloatPoint += 1;
                Value /= 10;
            }
            return Value;
        }

        /// <summary>
        /// Decides whether parsed input is acceptable for the current table and field. A mode
        /// prefix with no number is accepted so that "A" or "I" alone just switches the mode,
        /// except in the Nose direction field.
        /// </summary>
        private bool CheckInpFormatValid(InpFormat inpType, string szRootPart)
        {
            switch (inpType)
            {
                case InpFormat.nonPrefix:
                    return Num.isNumber(szRootPart);
                case InpFormat.prefix_axis:
                    if (m_TableType != ToolSetType.Length) //刀偏補,刀尖補不能輸入前導
                        return false;
                    return Num.isNumber(szRootPart);
                case InpFormat.prefix_mode:
                    if (m_TableType == ToolSetType.Nose && m_szToolFieldName == "Field3")
                        return false;
                    return (szRootPart.Length == 0 || Num.isNumber(szRootPart));
            }
            return false;
        }

        /// <summary>
        /// 解析輸入字串的前導與實際數字。
        /// 分析出的執行格式型態(nonPrefix,prefix_axis,prefix_mode)
        /// </summary>
        /// <param name="szPrefixMode">輸入模式(A絕對 | I增量)</param>
        /// <param name="szPrefixAxis">選用的軸名稱</param>
        /// <param name="szRootPart">實際數字</param>
        /// <returns>輸出分析出的執行格式型態</returns>
        private InpFormat AnalysisInput(out string szPrefixMode, out string szPrefixAxis, out string szRootPart)
        {
            szPrefixMode = "";
            szPrefixAxis = "";
            szRootPart = "";

            // An empty line is returned as a bare number with an empty number part, which
            // OnEditorClose then rejects silently.
            if (m_szInputLineValue.Length <= 0)
            {
                return InpFormat.nonPrefix;
            }

            string szLeader;
            int nPos = m_szInputLineValue.IndexOf("=");
            if (nPos >= 0)
            {
                szLeader = m_szInputLineValue.Substring(0, nPos);
                if (Machine.Axis.isEnable(szLeader) &&
                    Machine.Axis.isVisible(szLeader) &&
                    Machine.Axis.isLinear(szLeader))
                {
                    szPrefixAxis = szLeader;
                    szRootPart = m_szInputLineValue.Substring(nPos + 1);
                }
                else
                {
                    szRootPart = m_szInputLineValue;
                }
            }
            else
            {
                szLeader = m_szInputLineValue.Substring(0, 1);
                if (szLeader == "A" || szLeader == "I")
                    {
                        szPrefixMode = szLeader;
                        szRootPart = m_szInputLineValue.Substring(1);
                }
                else if (Machine.Axis.isEnable(szLeader) &&
                         Machine.Axis.isVisible(szLeader) &&
                         Machine.Axis.isLinear(szLeader))
                {
                    //當第0碼是軸名稱，且該軸啟動，
                    //第1碼是增減符號或是純數字
                    szPrefixAxis = szLeader;
                    szRootPart = m_szInputLineValue.Substring(1);
                }
                else
                {
                    szRootPart = m_szInputLineValue;
                }
            }

            // A mode prefix and an axis prefix never come from the same line, because each branch
            // above fills at most one of them.
            if (szPrefixMode.Length != 0)
                return InpFormat.prefix_mode;
            else if (szPrefixAxis.Length != 0)
                return InpFormat.prefix_axis;
            else
                return InpFormat.nonPrefix;
        }

        /// <summary>
        /// 解析傳入的輸入值是否需要正規化,小數點分析。
        /// </summary>
        /// <param name="szInputVal">輸入值,字串類型</param>
        /// <returns>回傳正規化後的值</returns>
        private double getNormalizeVal(string szInputVal)
        {
            if (NeedToNormalize(szInputVal))
            {
                try
                {
                    return NormalizeValue(Convert.ToInt64(szInputVal));
                }
                catch
                {
                }
            }
            return Convert.ToDouble(szInputVal);
        }

        /// <summary>
        /// 依MMI參數決定,是否需要做正規化
        /// </summary>
        /// <param name="szInputVal">輸入值,字串類型</param>
        /// <returns></returns>
        private bool NeedToNormalize(string szInputVal)
        {
			// The Nose direction field holds a whole code from 0 to 9 and is never scaled.
			if (m_TableType == ToolSetType.Nose && m_szToolFieldName == "Field3")
                return false;
            if ((szInputVal.IndexOf(".") < 0) && Machine.Param.isStdDecType)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Stores the current table's input mode in its registry slot (4010 + table index, 0
        /// absolute, 1 incremental) and updates the caption; any other letter changes nothing.
        /// </summary>
        private void ChangeInputMode(string szInputMode)
        {
            if (szInputMode == "A")
            {
                Cnc.RegistryVar[4010 + (int)m_TableType] = 0;
                m_ocbToolTable.ComponentProperty["Lab_InputMode.Caption"] = ResMap.Lookup("MMI::Tool4T::AbsInput");
            }
            else if (szInputMode == "I")
            {
                Cnc.RegistryVar[4010 + (int)m_TableType] = 1;
                m_ocbToolTable.ComponentProperty["Lab_InputMode.Caption"] = ResMap.Lookup("MMI::Tool4T::IncInput");
            }
        }

        private double ToolLengthMeasureInput(int nAxisID, double input)
        {
            // Combines three controller state entries for the axis, (State[181+id] +
            // State[301+id]) / 10^State[261+id], and subtracts the input. Example: 12000 and 500
            // with exponent 3 give 12.5; input 2 returns 10.5. OnEditorClose stores this result as
            // an absolute length.
            return Convert.ToDouble((Cnc.State[181 + nAxisID] + Cnc.State[301 + nAxisID]) / math.Pow(10, Cnc.State[261 + nAxisID])) - (input);
        }
        #endregion

        #region Event of OCBrowser
        /// <summary>
        /// Parses the focused component name to keep the row, column, field name and cursor tool in
        /// step with the browser. Example: "TableLathe.Inp_Field2[5]" gives field "Field2", row 5
        /// and column 1. The column comes from the field name's last character, so only Field1 to
        /// Field9 map correctly.
        /// </summary>
        void m_ocbToolTable_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            string szTemp = "";
            string szRow = "";
            int nPos_Inp,
                nPos_LBracket,
                nPos_RBracket;

            try
            {
                // Assigned before parsing, so the input-field name follows focus even when a name
                // without "Inp_" or brackets makes the parsing below throw and be skipped.
                m_szInputFieldName = e.ComponentName;
                szTemp = e.ComponentName;
                nPos_Inp = szTemp.IndexOf("Inp_");
                nPos_LBracket = szTemp.IndexOf("[");
                nPos_RBracket = szTemp.IndexOf("]");
                m_szToolFieldName = szTemp.Substring(nPos_Inp + 4, (nPos_LBracket - nPos_Inp) - 4);
                szRow = szTemp.Substring(nPos_LBracket + 1, (nPos_RBracket - nPos_LBracket) - 1);
                m_nPageRowNo = Convert.ToInt32(szRow);
                m_nPageColNo = Convert.ToInt32(m_szToolFieldName.Substring(m_szToolFieldName.Length - 1, 1)) - 1;
                m_nToolCursorNo = m_nPageNo * m_nToolsPerPage + Convert.ToInt32(szRow);

                // Remembered per table so ChangeToolTable can put focus back on this field when
                // the table is shown again.
                m_szPageFocusComponent[(int)m_TableType] = e.ComponentName;
            }
            catch
            {
            }
        }

        void m_ocbToolTable_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            // Passes the browser's current hint line on to the screen's hint display.
            RaisePutHint(null, new HintEventArgs(m_ocbToolTable.HintLine));
        }

        void m_ocbToolTable_OnErrorMessage(object sender, OCBrowser.ErrorMessageEventArgs e)
        {
            // Marks every browser error event as handled and does nothing else with it.
            e.bHandled = true;
        }

        /// <summary>
        /// Decides whether an edit may start. It reads the input line first, then checks the edit
        /// right for the current table, and stops the edit by setting bHandled when it is refused.
        /// It saves the old field value for possible restoration.
        /// </summary>
        void m_ocbToolTable_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            m_szInputLineValue = RaiseReadInputLine();
            string szKey = "";
            if (m_TableType == ToolSetType.Wear)
            {
                szKey = "EditToolWear";
            }
            else if (m_TableType == ToolSetType.Length)
            {
                szKey = "EditToolLength";
            }
            else if (m_TableType == ToolSetType.Nose)
            {
                szKey = "EditToolNose";
            }
            if (!AuthoManager.CheckActionValid(szKey))
            {
                e.bHandled = true;
                return;
            }

            m_szOldString = m_ocbToolTable.ComponentProperty[e.ComponentName + ".Value"];

            bool noseRadius = (m_TableType == ToolSetType.Nose && m_szToolFieldName == "Field2");
            // Wear and the Nose table's Field2 may be edited at any time; every other edit, Length
            // and the other Nose fields, is refused while a cycle is running or in feed hold.
            if (m_TableType == ToolSetType.Wear || noseRadius)
            {

                return;
            }
            if (Machine.Status.isCycleStartOrFeedHold)
            {
                e.bHandled = true;
                ShowMessageBox.Show(
                    ResMap.Lookup("MMI::Tool4T::SetToolLengthInthibit"),
                    ResMap.Lookup("MMI::Tool4T::Title"));
                return;
            }
        }

        /// <summary>
        /// Completes an edit: parse and validate the input line, apply any mode or axis prefix,
        /// normalize and round the number, pick the input mode, write through UpdateToolData, then
        /// refresh the page and refocus the table.
        /// </summary>
        void m_ocbToolTable_OnEditorClose(object sender, OCBrowser.EditorCloseEventArgs e)
        {
            int nInputMode = 0;
            string szPrefixMode,
                szPrefixAxis,
                szRootPart;
            InpFormat ifType = AnalysisInput(out szPrefixMode, out szPrefixAxis, out szRootPart);
            if (!CheckInpFormatValid(ifType, szRootPart))
            {
                // Rejected input restores the old text; the message appears only if something was
                // typed, so an empty line is dropped quietly.
                m_ocbToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = m_szOldString;
                if (szRootPart.Length != 0 ||
                    szPrefixAxis.Length != 0 ||
                    szPrefixMode.Length != 0)
                {
                    ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrNumberOnly"));
                }
                return;
            }
            if (szPrefixAxis.Length != 0)
            {
                m_szAxisName = szPrefixAxis;
            }
            // A mode prefix is stored before any value is written. Alone, as in "I", it only
            // switches the mode and restores the field.
            if (szPrefixMode.Length != 0)
            {
                ChangeInputMode(szPrefixMode);
                if (szRootPart.Length == 0)
                {
                    m_ocbToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = m_szOldString;
                    return;
                }
            }

            double fVal = getNormalizeVal(szRootPart);
            // Rounds to the digit count last set by NormalizeValue, which UpdateToolLatheData
            // calls on every refresh.
            fVal = math.Round(fVal, m_nFloatPoint);
            string szInputVal = fVal.ToString();
            // An axis-prefixed Length entry is turned into a length with ToolLengthMeasureInput
            // and is always written as absolute, whatever mode the table is in.
            if (m_TableType == ToolSetType.Length && szPrefixAxis.Length != 0)
            {
                szInputVal = ToolLengthMeasureInput(Machine.Axis.GetID(m_szAxisName), Convert.ToDouble(szInputVal)).ToString();
                nInputMode = 0;
            }
            else
            {
                // Otherwise the table's stored registry mode decides between absolute (0) and
                // incremental (1) writing in UpdateToolData.
                nInputMode = Cnc.RegistryVar[4010 + ((int)m_TableType)];
            }
            UpdateToolData(nInputMode, szInputVal);
            // Refills the page at once, so fields that UpdateToolData filled with a change size or
            // a rounded value show the stored tool data again.
            UpdateToolLatheData(m_nPageNo);
            m_ocbToolTable.Focus();
        }

        #endregion

        /// <summary>
        /// Every 300 ms it refills the current page and shows Cnc.State[2] as a four-digit caption,
        /// e.g. 7 becomes "0007".
        /// </summary>
        void m_tmr300ms_Tick(object sender, EventArgs e)
        {
            UpdateToolLatheData(m_nPageNo);
            m_ocbToolTable.ComponentProperty["Lab_ToolNo.Caption"] = Cnc.State[2].ToString("0000");//現在刀號
        }
    }
}
