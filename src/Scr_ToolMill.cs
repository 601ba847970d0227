using System;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;
using System.Drawing;

namespace Calleno.MMICommon
{
    internal class Scr_ToolMill : ScreenBase
    {
        #region Constants And Fields
        /// <summary>
        /// Input mode read from the same register that ChangeInputMode writes: 0 means absolute and
        /// 1 means incremental. Any other value skips both the wear check and the value computation
        /// in OnEditorClose.
        /// </summary>
        int m_nInputMode = Cnc.RegistryVar[4013];
        /// <summary>
        /// Field part of the focused component name, such as "LengthWear", set by OnFocusChanged
        /// and used to choose which tool member an edit touches.
        /// </summary>
        string m_szToolFieldName = "";
        /// <summary>
        /// Full focused component name, such as "TableMill.Inp_LengthWear[3]", used to write the
        /// displayed value back or restore it.
        /// </summary>
        string m_szInputFieldName = "";

        /// <summary>
        /// m_b_6_11_21Series :
        /// When this is true. The Screen Location is different from
        /// Other Series.
        /// </summary>
        /// Because the 6 Series MMI was ported from the old MMI of other series.
        /// So The location of the 6 Series MMI is in the top-right of the screen.
        /// Other Series of MMI(7/12) is the MiddleTop.
        /// So this boolean is true in 6/11/21 Series.
        /// We need to alter the location of Screen and some MMINotify according to this boolean.
        bool m_b_6_11_21Series = (Machine.is6Series ||
                                Machine.is11Series ||
                                Machine.is21Series ||
                                Machine.is7Series ||
                                Machine.is22Series ||
                                Machine.is200_XSeries ||
                                Machine.is220Series ||
                                Machine.isSuper_XSeries ||
                                Machine.is210Series);

	    private OCBrowser m_ocbToolTable;
        private Timer     m_tmr300ms;

        /// <summary>
        /// Zero-based page index, wrapped by PageUp/PageDown within 0..m_nMaxPageCount-1.
        /// </summary>
        private int m_nPageNo;
        /// <summary>
        /// Tool numbers shown run from 1 up to this count.
        /// </summary>
        private int m_nTotalToolCount = Cnc.ToolTable.Mill.Length;
        /// <summary>
        /// Tool index being edited: m_nPageNo * m_nToolsPerPage + m_nPageRowNo, e.g. page 1, 12
        /// rows, row 3 gives tool 15.
        /// </summary>
        private int m_nToolCursorNo;
        /// <summary>
        /// One-based row on the page, parsed from the "[n]" suffix of the focused component name.
        /// </summary>
        private int m_nPageRowNo;
        /// <summary>
        /// Default rows per page; On_Init may change it to 8 for the new MMI or to the XML Grid
        /// Repeat value.
        /// </summary>
        private int m_nToolsPerPage = 12;
        /// <summary>
        /// Value the focused cell held when it got focus, or after the last accepted edit; every
        /// rejected edit writes it back to the cell.
        /// </summary>
        private double m_ToolOldValue;
        /// <summary>
        /// Decimal digits used for rounding and hint formatting, set as a side effect of every
        /// NormalizeValue call.
        /// </summary>
        private int m_nFloatPoint;
        /// <summary>
        /// Computed once in On_Init from the tool count and rows per page.
        /// </summary>
        int m_nMaxPageCount;

        /// <summary>
        /// Result of AnalysisInput: a leading A/I switches mode, a leading Z takes an axis
        /// position, anything else is a plain number.
        /// </summary>
        enum InpFormat { prefix_mode, prefix_axis, nonPrefix };
        #endregion
        public Scr_ToolMill()
        {
            // CreateScreen sets the client size to 724x410, and the Size set below then overrides
            // it with 800x470.
            CreateScreen();
            InitFenuActionDic();
            SetTitleBarVisible(false);
            SetPopupbase(true);
            this.Location = CalculateToolMillScreenLocation();
            this.Size     = ReLayout.Size(800, 470);
        }

        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            // Reverses what On_Show switches on, so the browser and timer stop refreshing while
            // the screen is hidden, and the hint line is cleared.
            m_ocbToolTable.UnRegisterPageUpdateInfo();
            m_tmr300ms.Enabled = false;
            RaisePutHint(null, new HintEventArgs(""));
            m_ocbToolTable.RefreshEnabled = false;
        }

        protected internal override void On_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                // PageDown: moves to the next page, wrapping from the last page back to page 0.
                // With 4 pages, page 3 goes to 0. The row stays the same, so the cursor moves to
                // the same row of the new page.
                case Keys.Next:
                    e.Handled   = true;
                    m_nPageNo ++;
                    if (m_nPageNo >= m_nMaxPageCount)
                    {
                        m_nPageNo = 0;
                    }
                    m_nToolCursorNo = m_nPageNo * m_nToolsPerPage + m_nPageRowNo;
                    UpdateToolMillData(m_nPageNo);
                    break;
                // PageUp: moves to the previous page, wrapping from page 0 to the last page.
                case Keys.Prior:
                    e.Handled = true;
                    m_nPageNo --;
                    if (m_nPageNo < 0)
                    {
                        m_nPageNo = m_nMaxPageCount - 1;
                    }
                    m_nToolCursorNo = m_nPageNo * m_nToolsPerPage + m_nPageRowNo;
                    UpdateToolMillData(m_nPageNo);
                    break;
            }
        }

        protected internal override void SetChildFocus()
        {
            m_ocbToolTable.Focus();
        }

        protected internal override void ProcessAction(object sender, ActionEventArgs e)
        {
            switch (e.Action)
            {
                case "DoClearXRelPos":
                    Cnc.State.RelativePosition[0] = 0;
                    break;
                case "DoClearYRelPos":
                    Cnc.State.RelativePosition[1] = 0;
                    break;
                case "DoClearZRelPos":
                    Cnc.State.RelativePosition[2] = 0;
                    break;
                // Asks first. On Yes, the length geometry of the current row's tool becomes the
                // value of Cnc.State[103] divided by ten to the power Cnc.State[263]. For example,
                // 12345 with 3 gives 12.345. Focus is returned to the browser either way.
                case "DoAutoToolLenSet":
                    {
                        if (ShowMessageBox.Show(ResMap.Lookup("MMI::Tool4M::MachTeach"),
                                                ResMap.Lookup("MMI::Tool4M::Title"),
                                                Frm_MMIMessageBox.InputButton.YesNo,
                                                Frm_MMIMessageBox.ButtonDefault.Button1) == DialogResult.Yes)
                        {
                            Cnc.TMillTool t = Cnc.ToolTable.Mill[m_nPageNo * m_nToolsPerPage + m_nPageRowNo];
                            t.LengthGeometry = Cnc.State[103] / Math.Pow(10, Cnc.State[263]);
                            Cnc.ToolTable.Mill[m_nPageNo * m_nToolsPerPage + m_nPageRowNo] = t;
                            UpdateToolMillData(m_nPageNo);
                        }
                        m_ocbToolTable.Focus();
                        break;
                    }
                case "DoClearToolPage":
                {
                    // Tool numbers on a page start at 1, so the loop below starts one past the
                    // page base.
                    const int nEmptyToolNo = 1;

                    if (DialogResult.Yes == ShowMessageBox.Show(
                                    ResMap.Lookup("MMI::Tool4M::ClrPage"),
                                    ResMap.Lookup("MMI::Tool4M::Title"),
                                    Frm_MMIMessageBox.InputButton.YesNo,
                                    Frm_MMIMessageBox.ButtonDefault.Button1))
                    {
                        // Zeros both geometries and both wears of every tool on the current page,
                        // capped at the last tool. With 12 rows, page 1 and 20 tools, it clears
                        // tools 13 to 20.
                        for (int i = (m_nPageNo * m_nToolsPerPage) + nEmptyToolNo;
                            i <= (m_nPageNo * m_nToolsPerPage) + m_nToolsPerPage && i <= m_nTotalToolCount; i++)
                        {
                            Cnc.TMillTool t = Cnc.ToolTable.Mill[i];
                            t.LengthGeometry = 0;
                            t.LengthWear = 0;
                            t.RadiusGeometry = 0;
                            t.RadiusWear = 0;
                            Cnc.ToolTable.Mill[i] = t;
                        }
                        UpdateToolMillData(m_nPageNo);
                    }
                    m_ocbToolTable.Focus();
                    break;
                }
                // Redisplays the table and refreshes the current page.
                case "ShowMenuToolSetMill":
                case "DoToolWear":
                    {
                        setScreenShow();
                        // Back to original Tool Screen location
                        if (m_b_6_11_21Series)
                        {
                            m_ocbToolTable.Location = ReLayout.Point(0, 0);
                        }
                        UpdateToolMillData(m_nPageNo);
                        break;
                    }
                // Refused while a cycle is running or in feed hold. Otherwise the confirmation
                // text is looked up by the action name itself.
                case "DoSetToolMachCoord":
                case "DoSetToolRelCoord":
                    {
                        if (Machine.Status.isCycleStartOrFeedHold)
                        {
                            ShowMessageBox.Show(ResMap.Lookup("MMI::Tool4M::SetToolLengthInthibit"),
                                                ResMap.Lookup("MMI::Tool4M::Title"));
                            return;
                        }
                        if (ShowMessageBox.Show(ResMap.Lookup("MMI::Tool4M::" + e.Action),
                                                ResMap.Lookup("MMI::Tool4M::Title"),
                                                Frm_MMIMessageBox.InputButton.OKCancel) == DialogResult.OK)
                        {
                            double dPosition = 0;
                            // The machine action reads Cnc.State[103] and the relative action
                            // reads Cnc.State[143]. Both are scaled by ten to the power
                            // Cnc.State[263].
                            if (e.Action == "DoSetToolMachCoord")
                            {
                                dPosition = Convert.ToDouble(Cnc.State[103]) / Math.Pow(10, Cnc.State[263]);
                            }
                            else
                            {
                                dPosition = Convert.ToDouble(Cnc.State[143]) / Math.Pow(10, Cnc.State[263]);
                            }
                            // Sets the length geometry of the tool under the cursor, clears its
                            // length wear, writes it back, then updates both cells of the row and
                            // puts focus on the geometry cell.
                            Cnc.TMillTool t = Cnc.ToolTable.Mill[m_nToolCursorNo];
                            t.LengthGeometry = dPosition;
                            t.LengthWear = 0;
                            Cnc.ToolTable.Mill.PutMillTool(t, m_nToolCursorNo, Calleno.OpenCNC.Cnc.ToolCompenstation.TOOL_WEAR_LENGTH);
                            m_ocbToolTable.ComponentValue["TableMill.Inp_LengthGeometry[" + m_nPageRowNo.ToString() + "]"] = t.LengthGeometry;
                            m_ocbToolTable.ComponentValue["TableMill.Inp_LengthWear[" + m_nPageRowNo.ToString() + "]"] = t.LengthWear;
                            m_ocbToolTable.SetFocusTo("TableMill.Inp_LengthGeometry[" + m_nPageRowNo.ToString() + "]");
                        }
                        break;
                    }
            }
        }
        /// <summary>
        /// Builds the browser and timer once. The order matters: the page size must be known before
        /// the page count is computed at the end.
        /// </summary>
        protected override void On_Init()
        {
            m_ocbToolTable = new OCBrowser();
            m_tmr300ms     = new Timer();

            AddBrowserControlIntoScreen(m_ocbToolTable);

            m_ocbToolTable.BorderStyle = BorderStyle.Fixed3D;
            m_ocbToolTable.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbToolTable.Location= new Point(0, 0);
            m_ocbToolTable.Size    = new Size(Width, Height);
            m_ocbToolTable.BackColor = Color.FromArgb(208, 208, 208);

            m_ocbToolTable.OnFocusChanged   += m_ocbToolTable_OnFocusChanged;
            m_ocbToolTable.OnRequestEdit    += m_ocbToolTable_OnRequestEdit;
            m_ocbToolTable.OnEditorClose    += m_ocbToolTable_OnEditorClose;
            m_ocbToolTable.OnErrorMessage   += m_ocbToolTable_OnErrorMessage;
            m_ocbToolTable.OnHintChanged    += m_ocbToolTable_OnHintChanged;
            // Refresh and the timer stay off until On_Show turns them on.
            m_ocbToolTable.RefreshEnabled   =false;   // turn off refresh until on show
            m_tmr300ms.Interval      = 300;
            m_tmr300ms.Enabled       = false;  // turn off timer until on show
            m_tmr300ms.Tick          += m_tmr300ms_Tick;

            string szToolRectFilePath   = Paths.Res.RePath("\\Screen\\ToolMill\\Brw_ToolMill_Main.xml");
            // If the XML has a valid "Pan_BackBone" panel, its scaled rectangle replaces the
            // browser's default location and size.
            PanelRectangle rect = new PanelRectangle(szToolRectFilePath, "Pan_BackBone");
            if (rect.DataValid)
            {
                m_ocbToolTable.Location = ReLayout.Point(rect.Left, rect.Top);
                m_ocbToolTable.Size     = ReLayout.Size(rect.Width, rect.Height);
            }

            m_ocbToolTable.LoadPage(szToolRectFilePath, true);
            m_nPageNo            = 0;

            // Rows per page: 12 by default and 8 on the new MMI. A non-empty Grid Repeat attribute
            // in the page XML overrides both.
            if (Machine.isNewMMI)
            {
                m_nToolsPerPage = 8;
            }

            string strRepeat = CustomApi.GetXmlAttributeValue(szToolRectFilePath, "Grid","Repeat");
            if(strRepeat.Length > 0)
            {
                m_nToolsPerPage = Num.FastIntParse(strRepeat);
            }

            // Rounds up, so a partial last page still counts. For example, 40 tools at 12 rows
            // gives 4 pages, and the last shows tools 37 to 40.
            m_nMaxPageCount = (int)Math.Ceiling(((double)m_nTotalToolCount) / ((double)m_nToolsPerPage));

            // Calling OnResize here fits the browser to the client rectangle, which replaces any
            // size taken from the panel rectangle above.
            OnResize(null);

            m_ocbToolTable.CountRefresh = Tools.AutoTest.RefreshCountEnabled;
            m_ocbToolTable.CountStorage = 20015;
        }

        protected override void On_Show()
        {
            m_ocbToolTable.BringToFront();
            m_ocbToolTable.Focus();
            m_ocbToolTable.RegisterPageUpdateInfo();
            m_tmr300ms.Enabled = true;
            m_ocbToolTable.RefreshEnabled = true;
        }

        protected override void OnResize(EventArgs e)
        {
            // Runs before On_Init has created the browser too, hence the null check.
            Rectangle rect = base.GetClientRect();

            if (m_ocbToolTable != null)
            {
                m_ocbToolTable.Size = new Size(rect.Width, rect.Height);
            }

            base.OnResize(e);
        }

        private void m_tmr300ms_Tick(object sender, EventArgs e)
        {
            // Tool values only refresh while a cycle is running.
            if (Machine.Status.isCycleStart)
            {
                UpdateToolMillData(m_nPageNo);
            }
        }
        private void ShowToolWear(object sender, EventArgs e)
        {
            // Shows the screen as a non-popup, refreshes the page and moves it right: 400 scaled
            // units on the old MMI, no shift on the new one.
            SetPopupbase(false);
       
            RaiseSwitchScreen();
            UpdateToolMillData(m_nPageNo);
            if (Machine.isNewMMI)
            {
                this.Location = CalculateToolMillScreenLocation();          
            }
            else
            {
                this.Location = CalculateToolMillScreenLocation(400, 0);
            }
            CustomApi.ChangeFenuDependOnType("MenuToolSet", 1);
        }
        /// <summary>
        /// Sets the base size, the screen name and the help file name, which is the screen name.
        /// </summary>
        private void CreateScreen()
        {
            ClientSize = ReLayout.Size(724, 410);
            ScreenName = "ToolMill";
            SetPopupbase(true);
            m_szHelpFile = ScreenName;
        }
        /// <summary>
        /// Binds the menu action names to their handlers.
        /// </summary>
        private void InitFenuActionDic()
        {
            AddAction("DoToolWearMill", new DoActionHandler(ShowToolWear));
            AddAction("ShowMenuToolSetMill", new DoActionHandler(DoShowMenuToolSet));
            AddAction("ShowMenuToolSetWithoutFenuMill", new DoActionHandler(DoShowMenuToolSetWithoutFenu));
            AddAction("ShiftToolWearMill", new DoActionHandler(ShiftToolWear));
        }
        /// <summary>
        /// On the new MMI with axis group 1, the screen becomes a 375-wide panel shifted 425 right.
        /// In every other case ShiftToolInMultiGpNewMMI decides. Offset plus width is 800 each
        /// time, the full width set in the constructor.
        /// </summary>
        private void ShiftToolWear(object sender, EventArgs e)
        {         
            if (Machine.isNewMMI && Machine.AxesGroup.CurrGpNum == 1)
            {
                this.Location = CalculateToolMillScreenLocation(425, 0);    
                this.Size = ReLayout.Size(375, 470);
            }
            else
            {
                ShiftToolInMultiGpNewMMI();
            }
        }
        #region Code from Tb_Tool.cs

        /// <summary>
        /// Forwards the browser's current hint line to the screen's hint bar.
        /// </summary>
        private void m_ocbToolTable_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            RaisePutHint(null, new HintEventArgs(m_ocbToolTable.HintLine));
        }

        /// <summary>
        /// Parses the focused component name to find the field and row. For
        /// "TableMill.Inp_LengthWear[3]", the text between "Inp_" and "[" gives "LengthWear" and
        /// the text inside the brackets gives row 3. It then remembers the tool's current value of
        /// that field.
        /// </summary>
        private void  m_ocbToolTable_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            Cnc.TMillTool m_ToolTable;
            string componentName = e.ComponentName;
            string strRow = "";

            try
            {
                // Set before parsing. A name without the expected "Inp_" and brackets throws
                // inside the try and is swallowed, so this name changes while the field, row and
                // old value keep their previous values.
                m_szInputFieldName = e.ComponentName;
                componentName = e.ComponentName;
                int nStartField = componentName.IndexOf("Inp_");
                int nStartRow = componentName.IndexOf("[");
                int nEndRow = componentName.IndexOf("]");
                m_szToolFieldName = componentName.Substring(nStartField + 4, nStartRow - nStartField - 4);
                strRow = componentName.Substring(nStartRow + 1, nEndRow - nStartRow - 1);
              
                m_nPageRowNo = Convert.ToInt32(strRow);
                m_nToolCursorNo = m_nPageNo * m_nToolsPerPage + m_nPageRowNo;

                m_ToolTable = Cnc.ToolTable.Mill[m_nToolCursorNo];
                // Any other field name leaves m_ToolOldValue unchanged.
                switch (m_szToolFieldName)
                {
                    case "ToolGeometry": 
                        m_ToolOldValue = m_ToolTable.RadiusGeometry; 
                        break;
                    case "ToolWear":     
                        m_ToolOldValue = m_ToolTable.RadiusWear;     
                        break;
                    case "LengthGeometry":
                        m_ToolOldValue = m_ToolTable.LengthGeometry; 
                        break;
                    case "LengthWear":   
                        m_ToolOldValue = m_ToolTable.LengthWear;     
                        break;
                    default         :    break;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// "A" selects absolute and "I" selects incremental. The choice is stored in the register
        /// and the field, and shown in the mode label. Any other prefix does nothing.
        /// </summary>
        private void ChangeInputMode(string szPrefix)
        {
            switch (szPrefix)
            {
                case "A":
                    Cnc.RegistryVar[4013] = 0;
                    m_nInputMode = 0;
                    m_ocbToolTable.ComponentProperty["Lab_InputMode.Caption"] = ResMap.Lookup("MMI::Tool4M::AbsInput");
                    break;
                case "I":
                    Cnc.RegistryVar[4013] = 1;
                    m_nInputMode = 1;
                    m_ocbToolTable.ComponentProperty["Lab_InputMode.Caption"] = ResMap.Lookup("MMI::Tool4M::IncInput");
                    break;
            }
        }

        /// <summary>
        /// Turns an integer count of control units into a length and records its decimal digits in
        /// m_nFloatPoint. For example, CtrlPrecision 2 turns 1234 into 1.234 with 3 digits. If the
        /// unit is not SI, the value is divided by 10 once more and one more digit is added, giving
        /// 0.1234 with 4. Unknown precisions leave the value unscaled and set 0 digits first.
        /// </summary>
        private double NormalizeValue(double Value)
        {
            //Normalize the value, convert if ctrl precision 0.001 mm
            switch (Machine.Param.CtrlPrecision)
            {
                case 1: m_nFloatPoint = 2; Value /= 100; break; //0.01 mm
                case 2: m_nFloatPoint = 3; Value /= 1000; break; //0.001 mm
                case 3: m_nFloatPoint = 4; Value /= 10000; break; //0.0001 mm
                default: m_nFloatPoint = 0; break;
            }
            //Normalize the value, convert if no "sI" and ctrl precision 0.01 inch
            if (!Machine.State.isSI_Unit)
            {
                m_nFloatPoint++;
                Value /= 10;
            }

            return Value;
        }

        /// <summary>
        /// Same as the handler without the function menu, then switches the function menu: "Offset"
        /// on a new-MMI lathe, "MenuToolSet" otherwise.
        /// </summary>
        private void DoShowMenuToolSet(object sender, EventArgs e)
        {
            DoShowMenuToolSetWithoutFenu(sender, e);
            
            if (Machine.isNewMMI && Machine.isLathe)
            {
                CustomApi.ChangeFenuDependOnType("Offset", 1);
            }
            else
            {
                CustomApi.ChangeFenuDependOnType("MenuToolSet", 1);
            }
        }

        /// <summary>
        /// Shows the screen as a full 800x470 popup at the unshifted location and refreshes the
        /// current page.
        /// </summary>
        private void DoShowMenuToolSetWithoutFenu(object sender, EventArgs e)
        {
            SetPopupbase(true);

            RaiseSwitchScreen();
            UpdateToolMillData(m_nPageNo);

            this.Size = ReLayout.Size(800, 470);
            this.Location = CalculateToolMillScreenLocation();
        }

        private bool CheckInpFormatValid(InpFormat inpType, string szRootPart)
        {
            switch (inpType)
            {
                case InpFormat.nonPrefix: //nonPrefix
                    if (!Num.isNumber(szRootPart)) return false;
                    break;
                
                case InpFormat.prefix_axis:  //prefix by axis name => nothing may follow
                    if (szRootPart.Length != 0) return false;
                    break;

                case InpFormat.prefix_mode: //prefix
                    if (szRootPart.Length == 0) break; //zero length is valid
                    if (!Num.isNumber(szRootPart)) return false; //non-number is invalid
                    break;

                default:
                    return false; //not defined format .... should not reach here
            }

            return true;
        }

        /// <summary>
        /// Splits the input line by its first character. "A12.5" gives mode "A" and root "12.5".
        /// "Z" on an enabled, visible, linear Z axis gives axis "Z" and an empty root. "3.2" gives
        /// a root of "3.2". Empty input returns nonPrefix with an empty root.
        /// </summary>
        private InpFormat AnalysisInput(out string szPrefix_Mode, out string szPrefix_Axis, out string szRootPart)
        {
            szPrefix_Mode = "";
            szPrefix_Axis = "";
            szRootPart = "";

            if (m_szInputLineValue.Length <= 0)
            {
                return InpFormat.nonPrefix;
            }

            string szPrefix = m_szInputLineValue.Substring(0, 1);

            //if 'A' or 'I' found, it must be switch mode (ABS / INC)
            //validate prefix. if prefix not match, then just skip it and take as normal input
            if (szPrefix == "A" || szPrefix == "I")
            {
                //a / i found, means input switch mode
                szPrefix_Mode = szPrefix;
                // The root keeps everything after the prefix, so a sign or digits may follow.
                szRootPart = m_szInputLineValue.Substring(1);
            }
            else if (szPrefix == "Z")
            {
                //validate prefix, if prefix not exist, just ignore it
                if (Machine.Axis.isEnable(szPrefix) &&
                                    Machine.Axis.isVisible(szPrefix) &&
                                        Machine.Axis.isLinear(szPrefix))
                {
                    // If Z fails the axis tests, the root part stays empty and nonPrefix is
                    // returned, so the number check in CheckInpFormatValid decides.
                    szPrefix_Axis = szPrefix;
                    szRootPart = m_szInputLineValue.Substring(1);
                }
            }
            else
            {
                szRootPart = m_szInputLineValue;
            }

            if (szPrefix_Mode.Length != 0) return InpFormat.prefix_mode;
            else if (szPrefix_Axis.Length != 0) return InpFormat.prefix_axis;

            return InpFormat.nonPrefix;
        }

        /// <summary>
        /// Only integer text is treated as a count of control units. Text with a decimal point is
        /// taken as a length as it is. If the integer conversion throws, the text is parsed as a
        /// plain double instead.
        /// </summary>
        private double getNormalizeVal(string szInputVal)
        {
            if (NeedToNormalize(szInputVal))
            {
                try
                {
                    //normalize the value, consider control precision
                    return NormalizeValue((long)System.Convert.ToInt64(szInputVal));
                }
                catch
                {
                    //ignore normalize if conversion not successful,
                    //just take as non normalize one
                }
            }

            return System.Convert.ToDouble(szInputVal); //however conversion failed, ignore no matter what
        }

        /// <summary>
        /// True only for text without a decimal point on a control where isStdDecType is set. For
        /// example, "1234" is normalized but "1.234" is not.
        /// </summary>
        private bool NeedToNormalize(string szInputVal)
        {
            //if integer and is deciaml handle , then normalization is needed
            if (szInputVal.IndexOf(".") < 0 && Machine.Param.isStdDecType)
            {
                return true;
            }

            return false;
        }

        /**
         * @brief set handle optioon
         */
        private void m_ocbToolTable_OnErrorMessage(object sender, OCBrowser.ErrorMessageEventArgs e)
        {
            // Marks every browser error message as handled.
            e.bHandled = true;
        }

        /**
         * @brief Handle OnRequestEdit event
         */
        private void m_ocbToolTable_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            //1. Get input line value at first
            //----------------------------------------
            m_szInputLineValue = RaiseReadInputLine();

            //2.
            //----------------------------------------
            if (!Authority.AuthoManager.CheckActionValid("EditToolSet"))
            {
                // Without the "EditToolSet" right, the edit is stopped here.
                e.bHandled = true;
                return;
            }

            //3.
            //----------------------------------------
            if (Machine.Status.isCycleStartOrFeedHold)
            {
                // During a cycle or feed hold, only geometry fields are blocked. Wear fields can
                // still be edited.
                switch (m_szToolFieldName)
                {
                    case "ToolGeometry":
                    case "LengthGeometry":
                        e.bHandled = true;
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Tool4M::SetToolLengthInthibit"),
                                            ResMap.Lookup("MMI::Tool4M::Title"));
                        break;
                }
            }
        }

        /**
         * @brief Just Put Value to Table Page
         */
        private void m_ocbToolTable_OnEditorClose(object sender, OCBrowser.EditorCloseEventArgs e)
        {
            // Runs the edit pipeline in the numbered steps below. Every rejection writes
            // m_ToolOldValue back into the cell and returns before PutMillTool.
            Cnc.TMillTool m_ToolTable = null;
            double dInputValue = 0;
            double dValueGap = 0;
            double dWearCompMax = 0;
            string szPrefix_Mode, szPrefix_Axis, szRootPart;

            //1. Analysis Format
            //--------------------------------
            InpFormat inpType = AnalysisInput(out szPrefix_Mode, out szPrefix_Axis, out szRootPart);

            //2. Check validation of the input
            //--------------------------------
            if (!CheckInpFormatValid(inpType, szRootPart))
            {
                // A bad format restores the old value. The error box is shown only when some text
                // remained after the prefix.
                m_ocbToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = m_ToolOldValue.ToString();
                if (szRootPart.Length != 0)
                {
                    ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrNumberOnly"));
                }
                return;
            }

            //3. Change Mode according to the prefix first
            //---------------------------------------------
            if (szPrefix_Mode.Length != 0)
            {
                //Change Input Mode by PrefixAIs is absolute mode , IIs incremental mode
                ChangeInputMode(szPrefix_Mode);

                //if the input just contains prefix,
                if (szRootPart.Length == 0)
                {
                    // A bare "A" or "I" only switches mode and leaves the cell unchanged.
                    m_ocbToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = m_ToolOldValue.ToString();
                    return;
                }
            }

            m_ToolTable = Cnc.ToolTable.Mill[m_nToolCursorNo];
            //4. prepare dInputValue
            //----------------------
            if (szPrefix_Axis.Length != 0)
            {
                /* Since only Z axis leagal for now (.. i hope not) */
                if (szPrefix_Axis == "Z")
                {
                    // Z takes the value of Cnc.State[143] divided by ten to the power
                    // Cnc.State[263] as the new length, whatever text the operator typed.
                    dInputValue = Convert.ToDouble(Cnc.State[143]) / Math.Pow(10, Cnc.State[263]);
                }

                // A Z entry always lands in the row's LengthGeometry cell. If another cell had
                // focus, it gets its old value back and the display target is switched.
                if (m_szToolFieldName != "LengthGeometry") m_ocbToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = m_ToolOldValue.ToString();
                m_szInputFieldName = "TableMill.Inp_LengthGeometry["+m_nPageRowNo.ToString()+"]";
            }
            else
            {
                //Normalize the input value if nessary
                //-----------------------------------
                dInputValue = Math.Round(getNormalizeVal(szRootPart), m_nFloatPoint);
            }
            m_ocbToolTable.SetFocusTo(m_szInputFieldName);
            //5. Do Check
            //-----------------------------------------------

            if (m_nInputMode == 0)
            {
                // The wear check uses the size of the change: in absolute mode the distance from
                // the current wear, in incremental mode the increment itself. For example, a limit
                // of 0.5 with wear at 0.1 rejects an absolute 0.7, because the gap is 0.6.
                if(m_szToolFieldName == "ToolWear")
                {
                    dValueGap = Math.Abs(m_ToolTable.RadiusWear - dInputValue);
                }
                else if (m_szToolFieldName == "LengthWear")
                {
                    dValueGap = Math.Abs(m_ToolTable.LengthWear - dInputValue);
                }
            }
            else if (m_nInputMode == 1)
            {
                dValueGap = Math.Abs(dInputValue);
            }

            // The limit parameter is in control units and is normalized like input. This also sets
            // m_nFloatPoint again.
            dWearCompMax = NormalizeValue(Machine.Param.WearCompMax);

            if (dValueGap > dWearCompMax)
            {
                // Only wear fields are limited. A geometry edit can exceed the gap without being
                // refused.
                if (m_szToolFieldName == "ToolWear" || m_szToolFieldName == "LengthWear")
                {
                    ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                    m_ocbToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = m_ToolOldValue.ToString();
                    return;
                }
            }

            //5. Compute the value
            //---------------------
            if (m_nInputMode == 0)
            {
                // Absolute mode replaces the field. A Z entry also zeroes the length wear and
                // shows that in the wear cell.
                switch (m_szToolFieldName)
                {
                    case "ToolGeometry": m_ToolTable.RadiusGeometry = dInputValue; break;
                    case "ToolWear": m_ToolTable.RadiusWear = dInputValue; break;
                    case "LengthGeometry":
                        m_ToolTable.LengthGeometry = dInputValue;
                        if (szPrefix_Axis == "Z")
                        {
                            m_ToolTable.LengthWear = 0;
                            m_ocbToolTable.ComponentProperty["TableMill.Inp_LengthWear[" + m_nPageRowNo.ToString() + "].Value"]
                                 = m_ToolTable.LengthWear.ToString();
                        }
                        break;
                    case "LengthWear": 
                        m_ToolTable.LengthWear = dInputValue; 
                        break;
                }
            }
            else if (m_nInputMode == 1)
            {
                // Incremental mode adds to the field, and dInputValue becomes the new total so the
                // range check tests the result. A Z entry still sets the length absolutely and
                // clears wear.
                switch (m_szToolFieldName)
                {
                    case "ToolGeometry":
                        m_ToolTable.RadiusGeometry += dInputValue;
                        dInputValue = m_ToolTable.RadiusGeometry;
                        break;
                    case "ToolWear":
                        m_ToolTable.RadiusWear += dInputValue;
                        dInputValue = m_ToolTable.RadiusWear;
                        break;
                    case "LengthGeometry":
                        if (szPrefix_Axis == "Z")
                        {
                            m_ToolTable.LengthGeometry = dInputValue;
                            m_ToolTable.LengthWear = 0;
                            m_ocbToolTable.ComponentProperty["TableMill.Inp_LengthWear[" + m_nPageRowNo.ToString() + "].Value"]
                                = m_ToolTable.LengthWear.ToString();
                        }
                        else
                        {
                            m_ToolTable.LengthGeometry += dInputValue;
                        }
                        dInputValue = m_ToolTable.LengthGeometry;
                        break;
                    case "LengthWear":
                        m_ToolTable.LengthWear += dInputValue;
                        dInputValue = m_ToolTable.LengthWear;
                        break;               
                }
            }

            //6. Check Input range
            //---------------------
            if (Machine.State.isSI_Unit)
            {
                // Range limits depend on the unit. SI uses InputMaxValue and InputMinValue, and
                // inch uses the inch pair.
                if (dInputValue > Machine.Limit.InputMaxValue
                        || dInputValue < Machine.Limit.InputMinValue)
                {
                    m_ocbToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = m_ToolOldValue.ToString();
                    ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                    return;
                }
            }
            else
            {
                if (dInputValue > Machine.Limit.InputInchMaxValue
                        || dInputValue < Machine.Limit.InputInchMinValue)
                {
                    m_ocbToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = m_ToolOldValue.ToString();
                    ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
                    return;
                }
            }

            //7. Put the Formatted Value to OCBrowser
            dInputValue = Math.Round(dInputValue, m_nFloatPoint);
            // After success the new value becomes the restore value, so a later rejection goes
            // back to it and not to the value held at focus time.
            m_ToolOldValue = dInputValue;           
            m_ocbToolTable.ComponentProperty[m_szInputFieldName + ".Value"] = dInputValue.ToString();
            
            //8. Try Put the computed value back to the ToolTable ocbw Formate        
            //------------------------------------------------------
            switch (m_szToolFieldName)
            {
                // Each edited field is written through PutMillTool with the ToolCompenstation
                // constant given in its case. Field names outside these four are not written.
                case "ToolGeometry": Cnc.ToolTable.Mill.PutMillTool(m_ToolTable, m_nToolCursorNo, Calleno.OpenCNC.Cnc.ToolCompenstation.TOOL_WEAR_RADIUS); break;
                case "ToolWear": Cnc.ToolTable.Mill.PutMillTool(m_ToolTable, m_nToolCursorNo, Calleno.OpenCNC.Cnc.ToolCompenstation.TOOL_GEOMETRY_RADIUS); break;
                case "LengthGeometry": Cnc.ToolTable.Mill.PutMillTool(m_ToolTable, m_nToolCursorNo, Calleno.OpenCNC.Cnc.ToolCompenstation.TOOL_WEAR_LENGTH); break;
                case "LengthWear": Cnc.ToolTable.Mill.PutMillTool(m_ToolTable, m_nToolCursorNo, Calleno.OpenCNC.Cnc.ToolCompenstation.TOOL_GEOMETRY_LENGTH); break;
            }
        }

        /**
         * @brief refresh the rows of the given page
         */
        private void UpdateToolMillData(int nPageNo)
        {
            // Fills rows 1 to m_nToolsPerPage for tools nPageNo * m_nToolsPerPage + row. Any
            // exception is shown in a message box.
            try
            {
                int num = 0;
                // Also sets m_nFloatPoint, which formats the "INC:+/-" hints below.
                double dWearCompMax = NormalizeValue(Machine.Param.WearCompMax);

                Cnc.TMillTool m_ToolTable = null;

                for (int i = 1;i <= m_nToolsPerPage ; i++)
                {
                    string strPageCursor = i.ToString();
                    num = nPageNo * m_nToolsPerPage + i;
                    // Rows past the last tool are hidden. For example, with 40 tools and 12 rows,
                    // page 3 hides rows 5 to 12 (tools 41 to 48).
                    if (num > m_nTotalToolCount)
                    {
                        m_ocbToolTable.ComponentProperty["TableMill.lbl_ToolNo[" + strPageCursor + "].Visible"] = "FALSE";
                        m_ocbToolTable.ComponentProperty["TableMill.Inp_LengthGeometry[" + strPageCursor + "].Visible"] = "FALSE";
                        m_ocbToolTable.ComponentProperty["TableMill.Inp_LengthWear[" + strPageCursor + "].Visible"] = "FALSE";
                        m_ocbToolTable.ComponentProperty["TableMill.Inp_ToolGeometry[" + strPageCursor + "].Visible"] = "FALSE";
                        m_ocbToolTable.ComponentProperty["TableMill.Inp_ToolWear[" + strPageCursor + "].Visible"] = "FALSE";   
                    }
                    else
                    {
                        m_ocbToolTable.ComponentProperty["TableMill.lbl_ToolNo[" + strPageCursor + "].Visible"] = "TRUE";
                        m_ocbToolTable.ComponentProperty["TableMill.Inp_LengthGeometry[" + strPageCursor + "].Visible"] = "TRUE";
                        m_ocbToolTable.ComponentProperty["TableMill.Inp_LengthWear[" + strPageCursor + "].Visible"] = "TRUE";
                        m_ocbToolTable.ComponentProperty["TableMill.Inp_ToolGeometry[" + strPageCursor + "].Visible"] = "TRUE";
                        m_ocbToolTable.ComponentProperty["TableMill.Inp_ToolWear[" + strPageCursor + "].Visible"] = "TRUE"; 

                        m_ocbToolTable.ComponentProperty["TableMill.lbl_ToolNo[" + strPageCursor + "].Caption"] = num.ToString();
                        m_ToolTable = Cnc.ToolTable.Mill[num];
                        //each table cell dedicate unique id
                        //which id + page no can be translate to physical table id

                        //1. after every attempt, check next cursor,
                        //   if the Page is drawed out of boundary, just clear the cell
                        //2. reload valut for each cell, and apply formatting
                        //2.1 update value
                        m_ocbToolTable.ComponentValue["TableMill.Inp_ToolGeometry[" + strPageCursor + "]"] = m_ToolTable.RadiusGeometry;
                        m_ocbToolTable.ComponentValue["TableMill.Inp_ToolWear[" + strPageCursor + "]"] = m_ToolTable.RadiusWear;
                        m_ocbToolTable.ComponentProperty["TableMill.Inp_ToolWear[" + strPageCursor + "].HintLabel"] = "INC:+/-" + dWearCompMax.ToString("F" + m_nFloatPoint.ToString());
                        //2.2 update value
                        m_ocbToolTable.ComponentValue["TableMill.Inp_LengthGeometry[" + strPageCursor + "]"] = m_ToolTable.LengthGeometry;
                        m_ocbToolTable.ComponentValue["TableMill.Inp_LengthWear[" + strPageCursor + "]"] = m_ToolTable.LengthWear;
                        m_ocbToolTable.ComponentProperty["TableMill.Inp_LengthWear[" + strPageCursor + "].HintLabel"] = "INC:+/-" + dWearCompMax.ToString("F" + m_nFloatPoint.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                ShowMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Other axis groups on the new MMI: group 3 gets a 533-wide panel at 267, and any other
        /// group a 400-wide panel at 400. Offset plus width is always 800.
        /// </summary>
        private void ShiftToolInMultiGpNewMMI()
        {
            int nCurrGp = Machine.AxesGroup.CurrGpNum;

            if(nCurrGp == 3)
            {
                this.Location = CalculateToolMillScreenLocation(267, 0);
                this.Size = ReLayout.Size(533, 470);
            }
            else
            {
                this.Location = CalculateToolMillScreenLocation(400, 0);
                this.Size = ReLayout.Size(400, 470);
            }
        }
        private Point CalculateToolMillScreenLocation()
        {
            return CalculateToolMillScreenLocation(0, 0);
        }
        private Point CalculateToolMillScreenLocation(int nShiftX, int nShiftY)
        {
            // Scales the backbone panel's top-left by the layout stretch and adds the shift scaled
            // by the screen stretch. For example, left 100, layout stretch 1.0, shift 400 and
            // screen stretch 1.25 give x = 600.
            PanelRectangle rect = Sys.BackgndBrowser.rectBackBone;
            int nX = (int)(rect.Left * MMIConfig.LayoutHStretch + nShiftX * MMIConfig.ScreenHStretch);
            int nY = (int)(rect.Top * MMIConfig.LayoutVStretch + nShiftY * MMIConfig.ScreenVStretch);
            return new Point(nX, nY);
        }
        #endregion
    }
}
