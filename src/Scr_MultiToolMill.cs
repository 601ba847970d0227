/*
 * Shows and edits a milling tool-offset table with several axes, in a browser-page control, and
 * switches between three views: length wear per axis, length geometry per axis, and radius
 * geometry, radius wear and nose number. Menu actions call ShowMenuToolSet, which records the
 * table type, relabels the columns through ChangeToolTable and fills eight rows per page from
 * Cnc.ToolTable.MultiMill through UpdateToolMillData. Key presses and browser focus events keep
 * the page, row, column and tool-cursor fields in step, and every later read and write depends on
 * those shared fields. When an editor closes, the typed line is split into an optional mode or
 * axis prefix and a number, then checked, scaled for the control precision and written back
 * through UpdateToolData. While the screen is shown, a 300 ms timer refreshes the page only during
 * cycle start.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Most per-view arrays below are indexed by (int)m_TableType, so each table type keeps its own
    /// page, axis page, focused cell and column layout; they can only be indexed after
    /// ShowMenuToolSet has set a real type, because -1 is not a valid index.
    /// </summary>
    class Scr_MultiToolMill : ScreenBase
    {
        /// <summary>
        /// Hosts the page loaded in On_Init; every cell is read and written by component-name
        /// strings such as "TableMill.Inp_Field3[5]" (column 3, row 5).
        /// </summary>
        OCBrowser m_ocbMultiToolTable;
        /// <summary>
        /// Created in On_Init and enabled only between On_Show and On_Hide.
        /// </summary>
        Timer m_tmr300ms;
        /// <summary>
        /// The values serve both as indices into the per-type arrays and as offsets from registry
        /// variable 4010, where each type's input-mode flag is kept (0 absolute, 1 incremental).
        /// </summary>
        enum ToolSetType
        {
            None = -1,
            Wear = 0,
            Length = 1,
            Nose = 2
        }
        //toolSetType is Nose, Only Field1 and Field2 have float input
        string[] m_szPageFocusComponent = { "", "", "", "" };
        /// <summary>
        /// Holds the tool page last viewed for each table type; ChangeToolTable copies it back into
        /// m_nPageNo.
        /// </summary>
        int[] m_nPageFocusNo = new int[4];
        /// <summary>
        /// Holds the horizontal axis page for each table type; multiplied by m_nAxisPerPage it
        /// gives the first index into m_nEnabledAxisNo that is shown, so axis page 1 starts at
        /// index 6.
        /// </summary>
        int[] m_nAxisPageFocusNo = new int[4];
        /// <summary>
        /// The result of AnalysisInput: prefix_mode for a leading A or I, prefix_axis for an
        /// axis-name prefix, and nonPrefix for a plain number or an empty line.
        /// </summary>
        enum InpFormat
        {
            prefix_mode,
            prefix_axis,
            nonPrefix
        }
        /// <summary>
        /// Stays in 0..m_nMaxPageCount-1 and wraps on PageUp and PageDown.
        /// </summary>
        int m_nPageNo;//目前是第幾頁
        /// <summary>
        /// Also the number of Inp_Field and Lab_Field columns that the loops address.
        /// </summary>
        int m_nAxisPerPage = 6;//每頁6軸
        int m_nAxisPageNo;//橫軸位於第幾頁
        /// <summary>
        /// Always derived as page * m_nToolsPerPage + row, so page 2 row 3 gives tool 19;
        /// UpdateToolData uses it directly as the MultiMill index.
        /// </summary>
        int m_nToolCursorNo;//刀號在工具表(1-128)
        /// <summary>
        /// A zero-based column, one less than the digit in the focused field name ("Field1" gives
        /// 0).
        /// </summary>
        int m_nPageColNo; //目前畫面 Cursor Column
        /// <summary>
        /// One-based, kept in 1..m_nToolsPerPage by the Up and Down keys.
        /// </summary>
        int m_nPageRowNo = 1; //目前畫面 Cursor Row(共 8 rows)

        /// <summary>
        /// Stays None until a menu action calls ShowMenuToolSet.
        /// </summary>
        ToolSetType m_TableType = ToolSetType.None;
        //Tool Table Info.
        int[] m_nTopCol = new int[4]; //表示在第幾軸
        int[] m_nTotalCols = new int[4]; //總共多少組可顯示的補正軸數
        /// <summary>
        /// Read only by UpdatePageArrow to decide whether a next-axis arrow is needed.
        /// </summary>
        int[] m_nColsPerPage = { 6, 6, 3, 0 }; //每頁可顯示幾組軸別
        /// <summary>
        /// Holds the one-based machine axis numbers of the qualifying axes, packed from index 0;
        /// only the first m_nEnableAxisCount entries are filled.
        /// </summary>
        int[] m_nEnabledAxisNo = new int[12];
        int m_nEnableAxisCount; //總共幾軸
        int m_nMaxSupAxisCount = 12; //最大 12 軸
        /// <summary>
        /// Filled by SetupToolParam as the ceiling of the tool count divided by the tools per page.
        /// </summary>
        int m_nMaxPageCount = 0;
        /// <summary>
        /// Read once, when the field is initialised.
        /// </summary>
        int m_nTotalToolCount = Cnc.ToolTable.MultiMill.Length;
        int m_nToolsPerPage = 8;
        /// <summary>
        /// The name between "Inp_" and "[" of the focused cell, for example "Field2"; the Nose
        /// branches pick the value they edit by it.
        /// </summary>
        string m_szToolFieldName = "";
        /// <summary>
        /// The full component name of the focused cell; rejected or committed input is written back
        /// to its ".Value".
        /// </summary>
        string m_szInputFieldName = "";
        /// <summary>
        /// Set from an axis prefix in the input line; UpdateToolData clears it once it has used the
        /// name.
        /// </summary>
        string m_szAxisName = "";
        /// <summary>
        /// Captured when an edit starts and written back if the input is rejected or only changes
        /// the mode.
        /// </summary>
        string m_szOldString = "";
        /// <summary>
        /// Set as a side effect of NormalizeValue and used for every rounding and hint format; it
        /// stays 0 until NormalizeValue first runs.
        /// </summary>
        int m_nFloatPoint = 0;


        /// <summary>
        /// CreateScreen sets the screen name before the actions are registered; the screen is
        /// placed at the background backbone rectangle scaled by the layout stretch factors.
        /// </summary>
        public Scr_MultiToolMill():base()
        {
            CreateScreen();
            InitFenuActionDic();
            PanelRectangle rectBackBone = Sys.BackgndBrowser.rectBackBone;
            this.Location = new Point((int)(rectBackBone.Left * MMIConfig.LayoutHStretch),
                                 (int)(rectBackBone.Top * MMIConfig.LayoutVStretch));
            this.Size = ReLayout.Size(800, 470);
        }

        /// <summary>
        /// Reverses On_Show: it stops page updates, the refresh timer and browser refreshing, and
        /// clears the hint line.
        /// </summary>
        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            m_ocbMultiToolTable.UnRegisterPageUpdateInfo();
            m_tmr300ms.Enabled = false;
            RaisePutHint(null, new HintEventArgs(""));
            m_ocbMultiToolTable.RefreshEnabled = false;
        }
        /// <summary>
        /// Handles only paging, arrow and Escape keys and marks them handled; Escape does nothing
        /// else. Row moves wrap within the page, and column moves scroll the axis columns six at a
        /// time.
        /// </summary>
        protected internal override void On_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.PageUp
                || e.KeyCode == Keys.PageDown
                || e.KeyCode == Keys.Up
                || e.KeyCode == Keys.Down
                || e.KeyCode == Keys.Left
                || e.KeyCode == Keys.Right
                || e.KeyCode == Keys.Escape)
            {
                e.Handled = true;
                // The current table type, used as the index into the per-type arrays.
                int nFunction = (int)m_TableType;
                switch (e.KeyCode)
                {
                    case Keys.PageDown:
                        e.Handled = true;
                        m_nPageNo++;
                        // Wraps forward, so with 16 pages PageDown on page 15 returns to page 0.
                        if (m_nPageNo >= m_nMaxPageCount)
                        {
                            m_nPageNo = 0;
                        }
                        m_nPageFocusNo[nFunction] = m_nPageNo;
                        // Keeps the same row on the new page, so page 1 row 3 points at tool 11.
                        m_nToolCursorNo = (m_nPageNo * m_nToolsPerPage) + m_nPageRowNo;
                        UpdateToolMillData(m_nPageNo);
                        break;
                    case Keys.PageUp:
                        e.Handled = true;
                        m_nPageNo--;
                        if (m_nPageNo < 0)
                        {
                            m_nPageNo = m_nMaxPageCount - 1;
                        }
                        m_nPageFocusNo[nFunction] = m_nPageNo;
                        m_nToolCursorNo = (m_nPageNo * m_nToolsPerPage) + m_nPageRowNo;
                        UpdateToolMillData(m_nPageNo);
                        break;
                    case Keys.Down:
                        m_nPageRowNo++;
                        // Down from the last row wraps to row 1.
                        if (m_nPageRowNo > m_nToolsPerPage)
                        {
                            m_nPageRowNo = 1;
                        }
                        SetTableFocusTo(m_nPageRowNo, m_nPageColNo);
                        break;
                    case Keys.Up:
                        // Up from row 1 reaches 0 and wraps to the last row, so the row never
                        // stays at 0.
                        if (m_nPageRowNo <= 0)
                        {
                            break;
                        }
                        m_nPageRowNo--;
                        if (m_nPageRowNo == 0)
                        {
                            m_nPageRowNo = m_nToolsPerPage;
                        }
                        SetTableFocusTo(m_nPageRowNo, m_nPageColNo);
                        break;
                    case Keys.Right:
                        // Stops at the last axis column: the top column plus the page column is
                        // the absolute column, so with 4 axes, top 0 and column 3, 3 >= 3 and
                        // nothing moves.
                        if (m_nTopCol[nFunction] + m_nPageColNo >= (m_nTotalCols[nFunction] - 1))
                        {
                            break;
                        }
                        m_nPageColNo++;
                        // Stepping past the sixth column scrolls to the next group of six axes,
                        // returns to column 0 and records axis page 1; with at most 12 axes only
                        // pages 0 and 1 occur.
                        if ((m_nPageColNo + 1) > m_nAxisPerPage)
                        {
                            m_nTopCol[nFunction] = m_nTopCol[nFunction] + m_nAxisPerPage;
                            m_nPageColNo = 0;
                            m_nAxisPageNo = 1;
                            m_nAxisPageFocusNo[nFunction] = m_nAxisPageNo;
                        }
                        SetTableFocusTo(m_nPageRowNo, m_nPageColNo);
                        // The headers and visible fields must be rebuilt for the new axis group
                        // before the values are refilled.
                        ChangeToolTable(nFunction);
                        UpdateToolMillData(m_nPageNo);
                        break;
                    case Keys.Left:
                        if (m_nPageColNo < 0)
                        {
                            break;
                        }
                        m_nPageColNo--;
                        if (m_nPageColNo < 0)
                        {
                            // Already on the first axis group, so the cursor stays on column 0 and
                            // the method returns without a refresh.
                            if (m_nTopCol[nFunction] == 0)
                            {
                                m_nPageColNo = 0;
                                return;
                            }
                            // Scrolls back one group and puts the cursor on its last column, axis
                            // page 0.
                            m_nTopCol[nFunction] = m_nTopCol[nFunction] - m_nAxisPerPage;
                            m_nPageColNo = m_nAxisPerPage - 1;
                            m_nAxisPageNo = 0;
                            m_nAxisPageFocusNo[nFunction] = m_nAxisPageNo;
                        }
                        ChangeToolTable(nFunction);
                        SetTableFocusTo(m_nPageRowNo, m_nPageColNo);
                        UpdateToolMillData(m_nPageNo);
                        break;
                }
            }
        }

        #region Method
        protected internal override void SetChildFocus()
        {
            m_ocbMultiToolTable.Focus();
        }

        /// <summary>
        /// Builds and wires the browser, loads the page definition and works out the page count and
        /// axis list once; the timer stays off until On_Show.
        /// </summary>
        protected override void On_Init()
        {
            m_ocbMultiToolTable = new OCBrowser();
            m_tmr300ms = new Timer();
            this.AddBrowserControlIntoScreen(m_ocbMultiToolTable);

            m_ocbMultiToolTable.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            m_ocbMultiToolTable.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbMultiToolTable.Location = new System.Drawing.Point(0, 0);
            m_ocbMultiToolTable.Size = new System.Drawing.Size(this.Width, this.Height);
            // Focus changes track the cursor, edit requests are gated, editor closes commit
            // values, browser error messages are suppressed and hint changes are forwarded.
            m_ocbMultiToolTable.OnFocusChanged += new OCBrowser.BrowserEventHandler(m_ocbToolTable_OnFocusChanged);
            m_ocbMultiToolTable.OnRequestEdit += new OCBrowser.RequestEditEventHandler(m_ocbToolTable_OnRequestEdit);
            m_ocbMultiToolTable.OnEditorClose += new OCBrowser.EditorCloseEventHandler(m_ocbToolTable_OnEditorClose);
            m_ocbMultiToolTable.OnErrorMessage += new OCBrowser.ErrorMessageEventHandler(m_ocbToolTable_OnErrorMessage);
            m_ocbMultiToolTable.OnHintChanged += new OCBrowser.HintChangedEventHandler(m_ocbToolTable_OnHintChanged);
            m_ocbMultiToolTable.BackColor = System.Drawing.Color.FromArgb(208, 208, 208);
            m_ocbMultiToolTable.RefreshEnabled = false;

            m_tmr300ms.Interval = 300;
            m_tmr300ms.Enabled = false;
            m_tmr300ms.Tick += new EventHandler(m_tmr300ms_Tick);
            string szPath = Paths.Res.RePath(@"\Screen\MultiToolMill\Brw_MultiToolMill_Main.xml");
            m_ocbMultiToolTable.LoadPage(szPath, true);
            m_nPageNo = 0;
            m_nToolsPerPage = 8;
            // The page count and enabled-axis list are computed here only once, so axis changes
            // made later are not picked up by this screen.
            SetupToolParam();
            OnResize(null);

            m_ocbMultiToolTable.CountRefresh = AutoTest.RefreshCountEnabled;
            m_ocbMultiToolTable.CountStorage = 20015;

        }

        /// <summary>
        /// Registers page updates, starts the 300 ms timer and enables refreshing; On_Hide undoes
        /// each step.
        /// </summary>
        protected override void On_Show()
        {
            m_ocbMultiToolTable.BringToFront();
            m_ocbMultiToolTable.Focus();

            m_ocbMultiToolTable.RegisterPageUpdateInfo();

            m_tmr300ms.Enabled = true;

            m_ocbMultiToolTable.RefreshEnabled = true;
        }

        protected override void OnResize(EventArgs e)
        {
            Rectangle rectTopBrowserArea = GetClientRect();

            // The check lets the method run before On_Init has created the browser.
            if (m_ocbMultiToolTable != null)
                m_ocbMultiToolTable.Size = new Size(rectTopBrowserArea.Width, rectTopBrowserArea.Height);
            
            base.OnResize(e);
        }

        void CreateScreen()
        {
            ScreenName = "Scr_MultiToolMill";
            m_szHelpFile = ScreenName;
        }

        /// <summary>
        /// Maps menu action names to handlers; "ShowMenuToolSetMill" and "ShowToolWear" both open
        /// the wear view.
        /// </summary>
        void InitFenuActionDic()
        {
            this.AddAction("ShowMenuToolSetMill", ShowToolWear);
            this.AddAction("ShowToolWear", ShowToolWear);
            this.AddAction("ShowToolLength", ShowToolLength);
            this.AddAction("ShowToolRadius", ShowToolRadius);
        }

        void m_tmr300ms_Tick(object sender, EventArgs e)
        {
            // Refreshes only while a cycle is running, so values the running program changes reach
            // the current page.
            if (Machine.Status.isCycleStart)
            {
                UpdateToolMillData(m_nPageNo);
            }
        }

        void m_ocbToolTable_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            RaisePutHint(null, new HintEventArgs(m_ocbMultiToolTable.HintLine));
        }

        /// <summary>
        /// Parses a focused name such as "TableMill.Inp_Field3[5]" into field "Field3", row 5 and
        /// column 2, and sets the tool cursor to page * 8 + 5. A name that does not fit throws, and
        /// the empty catch then leaves the earlier values, except m_szInputFieldName, which is
        /// already updated.
        /// </summary>
        void m_ocbToolTable_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            string szCompName;
            string szRow;
            int nAnchorA = 0;
            int nAnchorB = 0;
            int nAnchorC = 0;

            try
            {
                m_szInputFieldName = e.ComponentName;
                szCompName = e.ComponentName;
                nAnchorA = szCompName.IndexOf("Inp_");
                nAnchorB = szCompName.IndexOf("[");
                nAnchorC = szCompName.IndexOf("]");
                // Takes the text after "Inp_" up to "[".
                m_szToolFieldName = szCompName.Substring(nAnchorA + 4, nAnchorB - nAnchorA - 4);
                szRow = szCompName.Substring(nAnchorB + 1, nAnchorC - nAnchorB - 1);
                m_nPageRowNo = Convert.ToInt32(szRow);
                // Only the last character of the field name is read, which covers Field1 to
                // Field6.
                m_nPageColNo = Convert.ToInt32(m_szToolFieldName.Substring(m_szToolFieldName.Length - 1, 1)) - 1;
                m_nToolCursorNo = (m_nPageNo * m_nToolsPerPage) + Convert.ToInt32(szRow);
                // Remembered per type so that ChangeToolTable can restore the focus when the view
                // changes back.
                m_szPageFocusComponent[(int)m_TableType] = e.ComponentName;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs after an edit: it splits the input line, checks it, applies a mode change, converts
        /// the number, writes it through UpdateToolData, then repaints the page and refocuses the
        /// table.
        /// </summary>
        void m_ocbToolTable_OnEditorClose(object sender, OCBrowser.EditorCloseEventArgs e)
        {
            int inputMode = 0;
            string szPrefixMode;
            string szPrefixAxis;
            string szRootPart;
            InpFormat type = AnalysisInput(out szPrefixMode, out szPrefixAxis, out szRootPart);
            if (!CheckInpFormatValid(type, szRootPart))
            {
                // Rejected input restores the cell; the message appears only if something was
                // typed, so an empty line restores it quietly.
                m_ocbMultiToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = m_szOldString;
                if (szRootPart.Length != 0 || szPrefixAxis.Length != 0 || szPrefixMode.Length != 0)         
                    ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrNumberOnly"));
                return;
            }
            if (szPrefixAxis.Length != 0)
            {
                // UpdateToolData reads this to choose the target axis and then clears it.
                m_szAxisName = szPrefixAxis;
            }
            if (szPrefixMode.Length != 0)
            {
                // The mode change is stored in the registry and stays in force for later edits; a
                // bare "A" or "I" changes only the mode and restores the cell.
                this.ChangeInputMode(szPrefixMode);
                if (szRootPart.Length == 0)
                {
                    m_ocbMultiToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = m_szOldString;
                    return;
                }
            }

            // With standard decimal input, a 1 µm control and metric units, "1234" becomes 0.1234
            // and is rounded to 4 places.
            double value = Math.Round(getNormalizeVal(szRootPart), m_nFloatPoint);
            string szRootPart_ = value.ToString();
            if (m_TableType == ToolSetType.Length && szPrefixAxis.Length != 0)
            {
                // An axis-prefixed length value goes through ToolLengthMeasureInput and is then
                // always applied as an absolute value.
                szRootPart_ = ToolLengthMeasureInput(Machine.Axis.GetID(m_szAxisName), Convert.ToDouble(szRootPart_)).ToString();
                inputMode = 0;
            }
            else
            {
                // Otherwise the stored mode flag for the current table type decides between
                // absolute (0) and incremental (1).
                inputMode = Cnc.RegistryVar[4010 + (int)m_TableType];
            }
            UpdateToolData(inputMode, szRootPart_);
            UpdateToolMillData(m_nPageNo);
            m_ocbMultiToolTable.Focus();
        }

        void m_ocbToolTable_OnErrorMessage(object sender, OCBrowser.ErrorMessageEventArgs e)
        {
            // Marking the event handled keeps the browser's own error messages from appearing.
            e.bHandled = true;
        }

        /// <summary>
        /// Reads the input line before the edit starts, because AnalysisInput later parses
        /// m_szInputLineValue, and checks the edit right for the current table type.
        /// </summary>
        void m_ocbToolTable_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            m_szInputLineValue = RaiseReadInputLine();

            string szAuthoKey = "";

            if (m_TableType == ToolSetType.Wear)
                szAuthoKey = "EditToolWear";
            else if (m_TableType == ToolSetType.Length)
                szAuthoKey = "EditToolLength";
            else if (m_TableType == ToolSetType.Nose)
                szAuthoKey = "EditToolNose";

            if (!Calleno.MMICommon.Authority.AuthoManager.CheckActionValid(szAuthoKey))
            {
                // A refused request is marked handled and returns before the old value is
                // captured.
                e.bHandled = true;
                return;
            }

            // Snapshot of the cell value, restored later if the input is rejected.
            m_szOldString = m_ocbMultiToolTable.ComponentProperty[e.ComponentName + ".Value"];

            bool bNotAllowInputField2 = (m_TableType == ToolSetType.Nose && m_szToolFieldName == "Field2");

            // Wear cells and the Nose Field2 cell stay editable during a cycle; all other cells
            // are blocked while a cycle is started or in feed hold.
            if (m_TableType == ToolSetType.Wear || bNotAllowInputField2)
            {
                return;
            }
            if (Machine.Status.isCycleStartOrFeedHold)
            {
                e.bHandled = true;
                ShowMessageBox.Show(ResMap.Lookup("MMI::Tool4T::SetToolLengthInthibit"), ResMap.Lookup("MMI::Tool4T::Title"));
            }
        }

        /// <summary>
        /// Besides opening the wear view, it switches the function-key menu to "MillToolSetHCode".
        /// </summary>
        void ShowToolWear(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            RaiseChangeFenu("MillToolSetHCode");
            ShowMenuToolSet(ToolSetType.Wear);
        }
        void ShowToolLength(object sender, EventArgs e)
        {
            ShowMenuToolSet(ToolSetType.Length);
        }

        void ShowToolRadius(object sender, EventArgs e)
        {
            ShowMenuToolSet(ToolSetType.Nose);
        }

        /// <summary>
        /// Repositions the screen, records the table type, sets the title and the
        /// absolute/incremental caption from that type's registry flag (0 absolute, anything else
        /// incremental), rebuilds the columns and refills the current page.
        /// </summary>
        void ShowMenuToolSet(ToolSetType type)
        {
            PanelRectangle rectBackBone = Sys.BackgndBrowser.rectBackBone;
            this.Location = new Point((int)(rectBackBone.Left * MMIConfig.LayoutHStretch),
                                (int)(rectBackBone.Top * MMIConfig.LayoutVStretch));
            m_TableType = type;

            RaiseSwitchScreen();
            switch (type)
            {
                case ToolSetType.Length:
                    m_ocbMultiToolTable.ComponentProperty["Lab_ToolComp.Caption"] = ResMap.Lookup("MMI::Tool4T::ToolLength");
                    if (Cnc.RegistryVar[4011] == 0)
                    {
                        m_ocbMultiToolTable.ComponentProperty["Lab_InputMode.Caption"] = ResMap.Lookup("MMI::Tool4T::AbsInput");
                    }
                    else
                    {
                        m_ocbMultiToolTable.ComponentProperty["Lab_InputMode.Caption"] = ResMap.Lookup("MMI::Tool4T::IncInput");
                    }
                    ChangeToolTable(1);
                    break;
                case ToolSetType.Nose:
                    m_ocbMultiToolTable.ComponentProperty["Lab_ToolComp.Caption"] = ResMap.Lookup("MMI::Tool4T::ToolNose");
                    if (Cnc.RegistryVar[4012] == 0)
                    {
                        m_ocbMultiToolTable.ComponentProperty["Lab_InputMode.Caption"] = ResMap.Lookup("MMI::Tool4T::AbsInput");
                    }
                    else
                    {
                        m_ocbMultiToolTable.ComponentProperty["Lab_InputMode.Caption"] = ResMap.Lookup("MMI::Tool4T::IncInput");
                    }
                    ChangeToolTable(2);
                    break;
                default:
                    m_ocbMultiToolTable.ComponentProperty["Lab_ToolComp.Caption"] = ResMap.Lookup("MMI::Tool4T::ToolWear");
                    if (Cnc.RegistryVar[4010] == 0)
                    {
                        m_ocbMultiToolTable.ComponentProperty["Lab_InputMode.Caption"] = ResMap.Lookup("MMI::Tool4T::AbsInput");
                    }
                    else
                    {
                        m_ocbMultiToolTable.ComponentProperty["Lab_InputMode.Caption"] = ResMap.Lookup("MMI::Tool4T::IncInput");
                    }
                    ChangeToolTable(0);
                    break;

            }
            UpdateToolMillData(m_nPageNo);
        }

        /// <summary>
        /// Converts a zero-based column into a one-based field name, so row 3 column 0 focuses
        /// "TableMill.Inp_Field1[3]".
        /// </summary>
        void SetTableFocusTo(int nRow, int nCol)
        {
            m_ocbMultiToolTable.SetFocusTo("TableMill.Inp_Field" + (nCol + 1).ToString() + "[" + nRow.ToString() + "]");
        }


        /// <summary>
        /// Shows the previous-axis arrow when the view is scrolled right, and the next-axis arrow
        /// when columns exist beyond this page; with 8 axes and top 0, 0 + 6 &lt; 8, so the next
        /// arrow shows.
        /// </summary>
        void UpdatePageArrow()
        {
            int nFunction = (int)m_TableType;
            if (m_nTopCol[nFunction] == 0)
            {
                m_ocbMultiToolTable.ComponentProperty["Lab_AxisPrev.Visible"] = "False";
            }
            else
            {
                m_ocbMultiToolTable.ComponentProperty["Lab_AxisPrev.Visible"] = "True";
            }
            if ((m_nTopCol[nFunction] + m_nColsPerPage[nFunction]) >= m_nTotalCols[nFunction])
            {
                m_ocbMultiToolTable.ComponentProperty["Lab_AxisNext.Visible"] = "False";
            }
            else
            {
                m_ocbMultiToolTable.ComponentProperty["Lab_AxisNext.Visible"] = "True";
            }
        }

        /// <summary>
        /// With 20 tools and 8 per page, the ceiling gives 3 pages.
        /// </summary>
        void SetupToolParam()
        {
            m_nMaxPageCount = (int)Math.Ceiling(m_nTotalToolCount / (double)m_nToolsPerPage);

            int j = 0;
            m_nEnableAxisCount = 0;
            // Keeps each enabled, visible, linear axis whose name starts with "Z", storing its
            // one-based number; if only axes 2 and 5 qualify, the list becomes {3, 6} with a count
            // of 2.
            for (int i = 0; i < m_nMaxSupAxisCount; i++)
            {
                if (Machine.Axis.isEnable(i)
                    && Machine.Axis.isVisible(i)
                        && Machine.Axis.isLinear(i))
                {
                    string szAxisName = Machine.Axis.GetName(i);
                    if (szAxisName.StartsWith("Z"))
                    {
                        m_nEnableAxisCount++;
                        m_nEnabledAxisNo[j] = i + 1;
                        j++;
                    }

                }
            }
            m_nTotalCols[(int)ToolSetType.Wear] = m_nEnableAxisCount;
            m_nTotalCols[(int)ToolSetType.Length] = m_nEnableAxisCount;
            // The Nose view always has three fixed columns, whatever axes exist.
            m_nTotalCols[(int)ToolSetType.Nose] = 3;
        }

        /// <summary>
        /// Fills the eight rows of the given page for the current view; any exception is shown in a
        /// message box instead of propagating.
        /// </summary>
        void UpdateToolMillData(int PageNo)
        {
            try
            {
                int i = 0;
                int j = 0;
                int k = 0;
                int n = 0;
                // The offset of the first shown axis within m_nEnabledAxisNo, taken from the
                // current axis page.
                int m = m_nAxisPerPage * m_nAxisPageFocusNo[(int)m_TableType];
                // Besides giving the limit, this call sets m_nFloatPoint, which the hint formats
                // below use.
                double maxWear = NormalizeValue(Machine.Param.WearCompMax);
                Cnc.TMillMultiTool rst = null;
                for (i = 1; i <= m_nToolsPerPage; i++)
                {
                    // The tool number for row i; MultiMill is indexed with it directly.
                    n = (PageNo * m_nToolsPerPage) + i;
                    // Rows past the last tool are hidden, along with their input fields.
                    if (n > m_nTotalToolCount)
                    {
                        m_ocbMultiToolTable.ComponentProperty["TableMill.lbl_ToolNo[" + i.ToString() + "].Visible"] = "FALSE";
                    }
                    else
                    {
                        m_ocbMultiToolTable.ComponentProperty["TableMill.lbl_ToolNo[" + i.ToString() + "].Visible"] = "TRUE";
                        m_ocbMultiToolTable.ComponentProperty["TableMill.lbl_ToolNo[" + i.ToString() + "].Caption"] = n.ToString();
                        rst = Cnc.ToolTable.MultiMill[n];
                    }
                    // The Nose view fills three fixed fields per row and skips the axis loop; rows
                    // past the last tool only get their fields hidden.
                    if (m_TableType == ToolSetType.Nose)
                    {
                        for (k = 1; k <= 3; k++)
                            m_ocbMultiToolTable.ComponentProperty["TableMill.Inp_Field" + k.ToString() + "[" + i.ToString() + "].Visible"]
                                = (n > m_nTotalToolCount) ? "FALSE" : "TRUE";
                        if (n > m_nTotalToolCount)
                            continue;
                        m_ocbMultiToolTable.ComponentProperty["TableMill.Inp_Field1[" + i.ToString() + "].Value"] = rst.RadiusGeometry.ToString();
                        m_ocbMultiToolTable.ComponentProperty["TableMill.Inp_Field1[" + i.ToString() + "].HintLabel"] = "";
                        m_ocbMultiToolTable.ComponentProperty["TableMill.Inp_Field2[" + i.ToString() + "].Value"] = rst.RadiusWear.ToString();
                        m_ocbMultiToolTable.ComponentProperty["TableMill.Inp_Field2[" + i.ToString() + "].HintLabel"] = "";
                        // Shows the allowed increment, +/- the maximum wear, with m_nFloatPoint
                        // decimals.
                        m_ocbMultiToolTable.ComponentProperty["TableMill.Inp_Field2[" + i.ToString() + "].HintLabel"] = "INC:+/-" + maxWear.ToString("F" + m_nFloatPoint.ToString());
                        m_ocbMultiToolTable.ComponentProperty["TableMill.Inp_Field3[" + i.ToString() + "].Value"] = rst.ToolNose.ToString();
                        // Matches the 0 to 9 range that UpdateToolData enforces for the nose
                        // number.
                        m_ocbMultiToolTable.ComponentProperty["TableMill.Inp_Field3[" + i.ToString() + "].HintLabel"] = "0~9";
                        continue;
                    }
                    j = 1;
                    k = 0;
                    // Column j (one-based) shows enabled-axis entry k + m; the loop stops once the
                    // enabled axes run out.
                    for (; k < m_nAxisPerPage; j++, k++)
                    {
                        if ((k + m) > (m_nEnableAxisCount - 1))
                        {
                            break;
                        }

                        if (n > m_nTotalToolCount)
                        {
                            m_ocbMultiToolTable.ComponentProperty["TableMill.Inp_Field" + j.ToString() + "[" + i.ToString() + "].Visible"] = "FALSE";
                            continue;
                        }
                        else
                        {
                            m_ocbMultiToolTable.ComponentProperty["TableMill.Inp_Field" + j.ToString() + "[" + i.ToString() + "].Visible"] = "TRUE";
                        }

                        switch (m_TableType)
                        {
                            case ToolSetType.Wear:
                                // The stored axis numbers are one-based, hence the -1 when
                                // indexing the per-axis wear array.
                                m_ocbMultiToolTable.ComponentValue["TableMill.Inp_Field" + j.ToString() + "[" + i.ToString() + "]"] = rst.LengthWear[m_nEnabledAxisNo[k + m] - 1];
                                m_ocbMultiToolTable.ComponentProperty["TableMill.Inp_Field" + j.ToString() + "[" + i.ToString() + "].HintLabel"] = "";
                                m_ocbMultiToolTable.ComponentProperty["TableMill.Inp_Field" + j.ToString() + "[" + i.ToString() + "].HintLabel"] = "INC:+/-" + maxWear.ToString("F" + m_nFloatPoint.ToString());
                                break;
                            case ToolSetType.Length:
                                m_ocbMultiToolTable.ComponentValue["TableMill.Inp_Field" + j.ToString() + "[" + i.ToString() + "]"] = rst.LengthGeometry[m_nEnabledAxisNo[k + m] - 1];
                                m_ocbMultiToolTable.ComponentProperty["TableMill.Inp_Field" + j.ToString() + "[" + i.ToString() + "].HintLabel"] = "";
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ShowMessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Resolves the machine axis index j, then applies the value in absolute or incremental
        /// mode to the tool at m_nToolCursorNo, checks its range, stores it with PutMillMultiTool
        /// and shows the result in the focused cell.
        /// </summary>
        void UpdateToolData(int nInputMode, string szInputValue)
        {
            Cnc.TMillMultiTool rst = null;
            int j = 0;
            int k = 0;
            int m = m_nAxisPerPage * m_nAxisPageFocusNo[(int)m_TableType];
            // A copy is kept because m_szAxisName is cleared during the search, while the wear
            // reset below still needs the name.
            string szVolatileAxisName = m_szAxisName;
            double tmp = 0;
            double maxWear = 0;
            if (m_szAxisName.Length == 0)
            {
                // With no axis prefix, the loop walks the machine axes and counts those that fail
                // the conditions in k, until ax-1 equals column + k + axis offset. If axis 0 fails
                // and axis 1 passes, column 0 maps to j = 1.
                for (int ax = 1; ax <= (m_nMaxSupAxisCount); ax++)
                {
                    if ((Machine.Param.AxisCorrespond[ax - 1] == 0)
                        || (Machine.Param.AxisType[ax - 1] != 0)
                        || (Machine.Param.AxisName[ax - 1] > 10000)
                        || (Machine.Param.AxisName[ax - 1] > 399)
                        || (Machine.Param.AxisName[ax - 1] < 300))
                    {
                        k++;
                    }
                    if ((ax - 1) == (this.m_nPageColNo + k + m))
                    {
                        j = ax - 1;
                        break;
                    }
                }
            }
            else
            {
                j = -1;
                k = 0;
                // With an axis prefix, the loop looks for that name among the enabled, visible,
                // linear axes and moves focus to column k. Only the increment depends on the "Z"
                // test; the block after it runs for every such axis.
                for (int ax = 0; ax < (m_nMaxSupAxisCount); ax++)
                {
                    if (Machine.Axis.isEnable(ax) && Machine.Axis.isVisible(ax)
                        && Machine.Axis.isLinear(ax))
                    {
                        if (Machine.Axis.GetName(ax).StartsWith("Z"))
                            k++;
                        {
                            if (Machine.Axis.GetName(ax) == m_szAxisName)
                            {
                                j = ax;
                                m_szAxisName = "";
                                m_ocbMultiToolTable.SetFocusTo("TableMill.Inp_Field" + k.ToString() + "[" + m_nPageRowNo.ToString() + "]");
                                break;
                            }
                        }


                    }
                }
                // An axis name that matches nothing clears the prefix and returns without writing.
                if (j == -1)
                {
                    m_szAxisName = "";
                    return;
                }
            }
            //Index j: 機械軸位置
            //m_nToolCursorNo: 刀補頁中刀號
            rst = Cnc.ToolTable.MultiMill[m_nToolCursorNo];
            if ((m_TableType == ToolSetType.Wear) && (szInputValue.Length != 0)) //Wear
            {
                if (nInputMode == 0)
                {
                    //Wear: 磨耗= 現在值 - (輸入值)
                    tmp = Math.Abs(rst.LengthWear[j] - Convert.ToDouble(szInputValue));
                }
                else if (nInputMode == 1)
                {
                    // In incremental mode the magnitude of the increment itself is checked.
                    tmp = Math.Abs(Convert.ToDouble(szInputValue));
                }
                maxWear = NormalizeValue(Machine.Param.WearCompMax);
                tmp = Math.Round(tmp, m_nFloatPoint);
                if (tmp > maxWear)
                {
                    ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                }
                else
                {
                    if (nInputMode == 1)
                    {
                        rst.LengthWear[j] = rst.LengthWear[j] + Convert.ToDouble(szInputValue);
                    }
                    else if (nInputMode == 0)
                    {
                        rst.LengthWear[j] = Convert.ToDouble(szInputValue);
                    }
                    Cnc.ToolTable.MultiMill.PutMillMultiTool(rst, m_nToolCursorNo, j, Cnc.ToolCompenstation.LengthWear);
                }
                // The cell shows tmp, the size of the change, whether or not it was accepted; the
                // page refresh after this call repaints it from the table.
                m_ocbMultiToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = tmp.ToString();
            }
            if (m_TableType == ToolSetType.Length)
            {
                //Length: 實體長度(由輸入值計算決定)
                if ((nInputMode == 1) && (szInputValue.Length != 0))
                {
                    tmp = rst.LengthGeometry[j] + Convert.ToDouble(szInputValue);

                    // Checks the result against the machine input limits for the current unit
                    // system; on overflow it returns before anything is stored.
                    if (CheckInputValueOverFlow(tmp))
                    {
                        ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                        return;
                    }

                    rst.LengthGeometry[j] = tmp;
                    // When the axis prefix contains any of these letters, that axis's wear is
                    // reset together with the new geometry; without a prefix the name is empty and
                    // the wear is left alone.
                    if ((szVolatileAxisName.IndexOf("X") > -1) || (szVolatileAxisName.IndexOf("Y") > -1)
                        || (szVolatileAxisName.IndexOf("Z") > -1) || (szVolatileAxisName.IndexOf("B") > -1)
                        || (szVolatileAxisName.IndexOf("C") > -1) || (szVolatileAxisName.IndexOf("U") > -1)
                        || (szVolatileAxisName.IndexOf("V") > -1) || (szVolatileAxisName.IndexOf("W") > -1))
                    {
                        rst.LengthWear[j] = 0;
                    }

                    Cnc.ToolTable.MultiMill.PutMillMultiTool(rst, m_nToolCursorNo, j, Cnc.ToolCompenstation.LengthGeometry);
                }
                if ((nInputMode == 0) && (szInputValue.Length != 0))
                {
                    tmp = Convert.ToDouble(szInputValue);

                    if (CheckInputValueOverFlow(tmp))
                    {
                        ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                        return;
                    }

                    rst.LengthGeometry[j] = tmp;
                    if ((szVolatileAxisName.IndexOf("X") > -1) || (szVolatileAxisName.IndexOf("Y") > -1)
                        || (szVolatileAxisName.IndexOf("Z") > -1) || (szVolatileAxisName.IndexOf("B") > -1)
                        || (szVolatileAxisName.IndexOf("C") > -1) || (szVolatileAxisName.IndexOf("U") > -1)
                        || (szVolatileAxisName.IndexOf("V") > -1) || (szVolatileAxisName.IndexOf("W") > -1))
                    {
                        rst.LengthWear[j] = 0;
                    }

                    Cnc.ToolTable.MultiMill.PutMillMultiTool(rst, m_nToolCursorNo, j, Cnc.ToolCompenstation.LengthGeometry);
                }
                // If neither branch ran because the value was empty, tmp is still 0 and the cell
                // shows 0.
                tmp = Math.Round(tmp, m_nFloatPoint);
                m_ocbMultiToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = tmp.ToString();
            }
            if (m_TableType == ToolSetType.Nose)
            {
                // In incremental mode Field1 adds to the radius geometry, Field2 adds to the
                // radius wear within the wear limit, and Field3 sets the nose number.
                if ((nInputMode == 1) && (szInputValue.Length != 0))
                {
                    if (m_szToolFieldName == "Field1") //刀徑
                    {
                        //Nose for Radius
                        {
                            double geoLeg = rst.RadiusGeometry + Convert.ToDouble(szInputValue);

                            if (CheckInputValueOverFlow(geoLeg))
                            {
                                ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                                return;
                            }

                            rst.RadiusGeometry = geoLeg;
                            Cnc.ToolTable.MultiMill.PutMillMultiTool(rst, m_nToolCursorNo, 0, Cnc.ToolCompenstation.RadiusGeometry);
                            geoLeg = Math.Round(geoLeg, m_nFloatPoint);
                            m_ocbMultiToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = geoLeg.ToString();
                        }
                    }
                    if (m_szToolFieldName == "Field2") //磨耗
                    {
                        //Radius
                        {
                            double radWear = 0;
                            // Only the magnitude of the increment is checked against the wear
                            // limit; the signed value is added.
                            radWear = Math.Abs(Convert.ToDouble(szInputValue));
                            maxWear = NormalizeValue(Machine.Param.WearCompMax);
                            radWear = Math.Round(radWear, m_nFloatPoint);
                            if (radWear > maxWear)
                            {
                                ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                            }
                            else
                            {
                                rst.RadiusWear = rst.RadiusWear + Convert.ToDouble(szInputValue);
                                Cnc.ToolTable.MultiMill.PutMillMultiTool(rst, m_nToolCursorNo, 0, Cnc.ToolCompenstation.RadiusWear);
                                m_ocbMultiToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = radWear.ToString();
                            }
                        }
                    }
                    if (m_szToolFieldName == "Field3")
                    {
                        try
                        {
                            // Convert.ToInt16 throws for text such as "2.5" or values outside the
                            // short range; the catch then leaves the nose number as it was, but
                            // the record is still written and shown.
                            short angle = Convert.ToInt16(szInputValue);
                            if (angle >= 0 && angle <= 9)
                            {
                                rst.ToolNose = angle;
                            }
                            else
                            {
                                ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                            }
                        }
                        catch { }
                        Cnc.ToolTable.MultiMill.PutMillMultiTool(rst, m_nToolCursorNo, 0, Cnc.ToolCompenstation.ToolNose);
                        m_ocbMultiToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = rst.ToolNose.ToString();
                    }
                }
                // Absolute mode: Field1 replaces the radius geometry after a range check, Field2
                // replaces the radius wear and Field3 sets the nose number.
                if ((nInputMode == 0) && (szInputValue.Length != 0))
                {
                    if (m_szToolFieldName == "Field1")
                    {
                        //Radius
                        {
                            double geo = Convert.ToDouble(szInputValue);

                            if (CheckInputValueOverFlow(geo))
                            {
                                ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                                return;
                            }

                            rst.RadiusGeometry = geo;
                            Cnc.ToolTable.MultiMill.PutMillMultiTool(rst, m_nToolCursorNo, 0, Cnc.ToolCompenstation.RadiusGeometry);
                            geo = Math.Round(geo, m_nFloatPoint);
                            m_ocbMultiToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = geo.ToString();
                        }
                    }
                    if (m_szToolFieldName == "Field2") //磨耗
                    {
                        //Radius
                        {
                            double radWear = 0;
                            // As in the wear table, absolute mode limits the difference between
                            // the current and new wear, not the new value itself.
                            radWear = Math.Abs(rst.RadiusWear - Convert.ToDouble(szInputValue));
                            maxWear = NormalizeValue(Machine.Param.WearCompMax);
                            radWear = Math.Round(radWear, m_nFloatPoint);
                            if (radWear > (maxWear))
                            {
                                ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                            }
                            else
                            {
                                rst.RadiusWear = Convert.ToDouble(szInputValue);
                                Cnc.ToolTable.MultiMill.PutMillMultiTool(rst, m_nToolCursorNo, 0, Cnc.ToolCompenstation.RadiusWear);
                                // The cell shows the size of the change, radWear, rather than the
                                // new wear value.
                                m_ocbMultiToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = radWear.ToString();
                            }
                        }
                    }
                    if (m_szToolFieldName == "Field3")
                    {
                        {
                            try
                            {
                                short angle = Convert.ToInt16(szInputValue);
                                if (angle >= 0 && angle <= 9)
                                {
                                    rst.ToolNose = angle;
                                }
                                else
                                {
                                    ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                                }
                            }
                            catch { }
                            Cnc.ToolTable.MultiMill.PutMillMultiTool(rst, m_nToolCursorNo, 0, Cnc.ToolCompenstation.ToolNose);
                            m_ocbMultiToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = rst.ToolNose.ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Restores this type's page and focused cell, recomputes the tool cursor, then sets which
        /// input columns are visible and what the headers say: one column per enabled axis for
        /// types 0 and 1, three fixed columns for type 2. It ends by updating the page arrows and
        /// setting focus.
        /// </summary>
        void ChangeToolTable(int nFunction)
        {
            int i = 0;
            int j = 0;
            int m = m_nAxisPerPage * m_nAxisPageFocusNo[(int)m_TableType];

            string szFocusControl = "";

            if (m_szPageFocusComponent[(int)m_TableType].Length > 0)
                szFocusControl = m_szPageFocusComponent[(int)m_TableType];
            else
                szFocusControl = "TableMill.Inp_Field1[1]";

            m_nPageNo = m_nPageFocusNo[(int)m_TableType];
            // Uses the current row, so the cursor keeps its row while the page number changes.
            m_nToolCursorNo = (m_nPageNo * m_nToolsPerPage) + m_nPageRowNo;
            if (nFunction < 2)
            {
                for (i = 1; i <= m_nToolsPerPage; i++)
                {
                    // With 8 axes on axis page 1, m is 6, so columns 1 and 2 are shown and the
                    // next loop hides columns 3 to 6.
                    for (j = 1; (j <= (m_nEnableAxisCount - m)); j++)
                    {
                        m_ocbMultiToolTable.ComponentProperty["TableMill.Inp_Field" + j.ToString() + "[" + i.ToString() + "].Visible"] = "True";
                        // Column 3 gets the "Double:L" input format, which the Nose view also uses
                        // for its third column.
                        if (j == 3)
                            m_ocbMultiToolTable.ComponentProperty["TableMill.Inp_Field" + j.ToString() + "[" + i.ToString() + "].InputFormat"] = "Double:L";
                    }
                    for (j = (m_nEnableAxisCount - m) + 1; (j <= m_nAxisPerPage); j++)
                    {
                        m_ocbMultiToolTable.ComponentProperty["TableMill.Inp_Field" + j.ToString() + "[" + i.ToString() + "].Visible"] = "False";
                    }
                }
                j = 1;
                // Each header caption is the axis name plus a wear or length suffix, taken from
                // the same axis offset m as the data.
                for (i = 0; (i < m_nAxisPerPage); i++)
                {
                    if ((i + m) > (m_nEnableAxisCount - 1))
                    {
                        break;
                    }
                    m_ocbMultiToolTable.ComponentProperty["Lab_Field" + j.ToString() + ".Visible"] = "True";

                    if (nFunction == 0)
                    {
                        m_ocbMultiToolTable.ComponentProperty["Lab_Field" + j.ToString() + ".Caption"] = Machine.Axis.GetName(m_nEnabledAxisNo[i + m] - 1) + ResMap.Lookup("MMI::Tool4T::ToolAxisWear");
                    }
                    if (nFunction == 1)
                    {
                        m_ocbMultiToolTable.ComponentProperty["Lab_Field" + j.ToString() + ".Caption"] = Machine.Axis.GetName(m_nEnabledAxisNo[i + m] - 1) + ResMap.Lookup("MMI::Tool4T::ToolAxisLength");
                    }
                    j++;
                }
                // Clears the headers of columns left without an axis.
                for (i = j; (i <= m_nAxisPerPage); i++)
                {
                    m_ocbMultiToolTable.ComponentProperty["Lab_Field" + i.ToString() + ".Caption"] = "";
                }
            }
            if (nFunction == 2)
            {
                // The Nose view uses fixed captions, and columns 4 to 6 are hidden and blanked.
                m_ocbMultiToolTable.ComponentProperty["Lab_Field1.Caption"] = ResMap.Lookup("MMI::Tool4T::ToolRadius");
                m_ocbMultiToolTable.ComponentProperty["Lab_Field2.Caption"] = ResMap.Lookup("MMI::Tool4T::ToolRadiusWear");
                m_ocbMultiToolTable.ComponentProperty["Lab_Field3.Caption"] = ResMap.Lookup("MMI::Tool4T::ToolNose");
                for (i = 1; i <= m_nToolsPerPage; i++)
                {
                    for (j = 1; j <= 3; j++)
                    {
                        m_ocbMultiToolTable.ComponentProperty["TableMill.Inp_Field" + j.ToString() + "[" + i.ToString() + "].Visible"] = "True";
                    }
                    for (j = 4; j <= m_nAxisPerPage; j++)
                    {
                        m_ocbMultiToolTable.ComponentProperty["TableMill.Inp_Field" + j.ToString() + "[" + i.ToString() + "].Visible"] = "False";
                        m_ocbMultiToolTable.ComponentProperty["Lab_Field" + j.ToString() + ".Caption"] = "";
                    }
                }
            }
            if (nFunction == 3)
            {
                for (i = 1; i <= m_nToolsPerPage; i++)
                {
                    m_ocbMultiToolTable.ComponentProperty["TableMill.Inp_Field1[" + i.ToString() + "].Visible"] = "True";
                    m_ocbMultiToolTable.ComponentProperty["Lab_Field1.Caption"] = ResMap.Lookup("MMI::Tool4T::ToolAngle");
                    for (j = 2; j <= m_nAxisPerPage; j++)
                    {
                        m_ocbMultiToolTable.ComponentProperty["TableMill.Inp_Field" + j.ToString() + "[" + i.ToString() + "].Visible"] = "False";
                        m_ocbMultiToolTable.ComponentProperty["Lab_Field" + j.ToString() + ".Caption"] = "";
                    }
                }
            }
            UpdatePageArrow();
            m_ocbMultiToolTable.SetFocusTo(szFocusControl);
        }

        /// <summary>
        /// "A" stores 0 (absolute) and "I" stores 1 (incremental) at 4010 + table type and updates
        /// the caption; any other text changes nothing.
        /// </summary>
        void ChangeInputMode(string szInputMode)
        {
            if (szInputMode == "A")
            {
                Cnc.RegistryVar[4010 + (int)m_TableType] = 0;
                m_ocbMultiToolTable.ComponentProperty["Lab_InputMode.Caption"] = ResMap.Lookup("MMI::Tool4T::AbsInput");
            }
            else if (szInputMode == "I")
            {
                Cnc.RegistryVar[4010 + (int)m_TableType] = 1;
                m_ocbMultiToolTable.ComponentProperty["Lab_InputMode.Caption"] = ResMap.Lookup("MMI::Tool4T::IncInput");
            }
        }

        /// <summary>
        /// Plain input must be a number; an axis prefix is accepted only in the Length view; a mode
        /// prefix may stand alone, but not on the Nose Field3 cell.
        /// </summary>
        bool CheckInpFormatValid(InpFormat inpType, string szRootPart)//I=5 or  NumberOnly
        {
            switch (inpType)
            {
                case InpFormat.nonPrefix:
                    return Num.isNumber(szRootPart);
                case InpFormat.prefix_axis:
                    if (m_TableType != ToolSetType.Length)
                    {
                        return false;
                    }
                    else
                    {
                        return Num.isNumber(szRootPart);
                    }
                case InpFormat.prefix_mode:
                    //增減只有刀徑和刀補，因此只會進到這個位子
                    //Comp length&wear has two sub function
                    //Radius change can have angle no.(can only possible len 1)
                    if ((m_TableType == ToolSetType.Nose) && 
                        (m_szToolFieldName == "Field3"))
                        return false;
                        

                    // An empty remainder is allowed here, so "A" or "I" alone changes only the
                    // mode.
                    return (szRootPart.Length == 0 || Num.isNumber(szRootPart));
                default:
                    return false;
            }
        }

        InpFormat AnalysisInput(out string szPrefixMode, out string szPrefixAxis, out string szRootPart)
        {
            szPrefixMode = "";
            szPrefixAxis = "";
            szRootPart = "";
            if (m_szInputLineValue.Length <= 0)
            {
                // An empty line gives nonPrefix with all three parts empty.
                return InpFormat.nonPrefix;
            }

            string szTmp;
            int nAnchor = m_szInputLineValue.IndexOf("=");
            if (nAnchor >= 0)
            {
                szTmp = m_szInputLineValue.Substring(0, nAnchor);
                if (Machine.Axis.isEnable(szTmp)
                    && Machine.Axis.isVisible(szTmp)
                        && Machine.Axis.isLinear(szTmp))
                {
                    szPrefixAxis = szTmp;
                    szRootPart = m_szInputLineValue.Substring(nAnchor + 1);
                }
                else
                {
                    // The whole text, including the "=", stays as the value, which then has to
                    // pass the number check.
                    szRootPart = m_szInputLineValue;
                }
            }
            else
            {
                szTmp = m_szInputLineValue.Substring(0, 1);
                if (szTmp == "A" || szTmp == "I")
                {
                    szPrefixMode = szTmp;
                    szRootPart = m_szInputLineValue.Substring(1);
                }
                else if (Machine.Axis.isEnable(szTmp) 
                        && Machine.Axis.isVisible(szTmp)
                            && Machine.Axis.isLinear(szTmp))
                {
                    szPrefixAxis = szTmp;
                    szRootPart = m_szInputLineValue.Substring(1);
                }
                else
                {
                    szRootPart = m_szInputLineValue;
                }
            }
            if (!string.IsNullOrEmpty(szPrefixMode))
            {
                return InpFormat.prefix_mode;
            }
            else if (!string.IsNullOrEmpty(szPrefixAxis))
            {
                return InpFormat.prefix_axis;
            }
            else
            {
                return InpFormat.nonPrefix;
            }
        }

        /// <summary>
        /// Turns an integer in control units into a decimal value and sets m_nFloatPoint to match.
        /// Control_1um divides by 10000 with 4 places; inch units divide by a further 10 and add
        /// one place, so 12345 becomes 0.12345 with 5 places.
        /// </summary>
        double NormalizeValue(double Value)
        {
            switch (Machine.Param.CtrlPrecision)
            {
                case (int)CtrlPrecision.Control_10nm:
                    m_nFloatPoint = 2;
                    Value = Value / 100;
                    break;
                case (int)CtrlPrecision.Control_100nm:
                    m_nFloatPoint = 3;
                    Value = Value / 1000;
                    break;
                case (int)CtrlPrecision.Control_1um:
                    m_nFloatPoint = 4;
                    Value = Value / 10000;
                    break;
                default:
                    // An unlisted precision leaves the value unscaled with 0 decimals, or 1 in
                    // inch units.
                    m_nFloatPoint = 0;
                    break;
            }
            if (Machine.State.isSI_Unit == false)
            {
                m_nFloatPoint++;
                Value = Value / 10;
            }
            return Value;
        }


        /// <summary>
        /// Scaling applies only to text without a decimal point, and only when standard decimal
        /// input is set; the nose number is never scaled because it is an integer index.
        /// </summary>
        bool NeedToNormalize(string szInputVal)
        {
            if ((m_TableType == ToolSetType.Nose) && (m_szToolFieldName == "Field3"))
                return false;

            if (szInputVal.IndexOf(".") < 0
                && Machine.Param.isStdDecType)
            {
                return true;
            }
            return false;
        }

        double getNormalizeVal(string szInputVal)
        {
            if (NeedToNormalize(szInputVal))
            {
                try
                {
                    return NormalizeValue(Convert.ToInt64(szInputVal));
                }
                catch { }
            }
            return Convert.ToDouble(szInputVal);
        }

        /// <summary>
        /// Returns the sum of two controller state values for this axis, divided by 10 raised to a
        /// third state value, minus the input. Sums of 500000 with an exponent of 4 give 50, and an
        /// input of 10 then gives 40.
        /// </summary>
        double ToolLengthMeasureInput(int nAxisID, double input)
        {
            return Convert.ToDouble((Cnc.State[181 + nAxisID]
                                        + Cnc.State[301 + nAxisID])
                                        / Math.Pow(10, Cnc.State[261 + nAxisID]))
                                        - input;
        }



        /// <summary>
        /// Returns true only when the value lies strictly outside the input limits of the current
        /// unit system, so values equal to a limit pass.
        /// </summary>
        bool CheckInputValueOverFlow(double Value)
        {
            if (Machine.State.isSI_Unit)//metric unit
            {
                if (Value > Machine.Limit.InputMaxValue || Value < Machine.Limit.InputMinValue)
                {
                    return true;
                }
            }
            else//英制
            {
                if (Value > Machine.Limit.InputInchMaxValue || Value < Machine.Limit.InputInchMinValue)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
    }
}
