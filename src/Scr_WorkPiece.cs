/*
 * Shows and edits the CNC's workpiece coordinate frames in a paged browser table. Each table page
 * holds two blocks of RowCount rows (TableTop and TableBottom), and each axis page shows up to
 * five visible axes. Table index 0 is the external shift frame, Cnc.WorkpieceFrame[0]. When
 * Machine.MPGShiftUsable is set, index 3 is an MPG shift row backed by system variables, and every
 * later index maps to the frame one lower. On_Init sizes the table, builds the axis map in
 * SelectionAxis and lays out the cells; the focus handler records the selected row and axis, which
 * the edit, popup, latch and clear handlers read, while a 300 ms timer redraws values while shown.
 */
using System;

using System.Drawing;
using System.Windows.Forms;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.Authority;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Work piece coordinate screen.
    /// </summary>
    class Scr_WorkPiece : ScreenBase
    {
        #region Class declaration
        /// <summary>
        /// The coordinate setting type.
        /// </summary>
        private int m_nSettingType = (int)EWorkPieceSettingType.ERel;
        /// <summary>
        /// The number of page for coord
        /// </summary>
        private int m_nCoordPageNumber = 4;

        /// <summary>
        /// The max number of workpiece
        /// </summary>
        private int m_nMaxWorkPieceNum = Machine.CncWorkPieceNum;

        /// <summary>
        /// The number of row.
        /// </summary>
        private int m_nWorkPieceLineCount = 3;

        /// <summary>
        /// The number of axes shown on one coord page.
        /// </summary>
        private const int m_nMaxCoordCount = 5;

        /// <summary>
        /// PageNo of MPGShift in workpiece screen.
        /// </summary>
        private const int m_nMPGShiftPageNo = 0;
        /// <summary>
        /// WorkPieceNo of MPGShift in workpiece screen.
        /// </summary>
        private const int m_nMPGShiftWorkPieceNo = 3;

        #endregion
        #region UI Declaration
        /// <summary>
        /// Class object of ICON browser of this screen.
        /// This object defines contents of ICON queue.
        /// </summary>
        OCBrowser m_ocbWorkPiece;
        /// <summary>
        /// Drives the periodic redraw of the current table page; it is created disabled in On_Init,
        /// enabled in On_Show and disabled again in On_Hide, so values are only polled while the
        /// screen is visible.
        /// </summary>
        Timer m_tmr300ms;
        /// <summary>
        /// The string is array to store the name of each group of axis.
        /// </summary>
        string[] m_szAxisNameWorkpiece = new string[18];

        /// <summary>
        /// The integer is array to store the index number of each group of axis.
        /// </summary>
        int[] m_nAxisNumberWorkpiece = new int[18];

        /// <summary>
        /// It is array to record the page in which the aixs are hidden.
        /// </summary>
        bool[] m_bHiddenAxis = new bool[18];

        /// <summary>
        /// The row record now position of the cursor.
        /// </summary>
        int m_nCoordPageNo = 0;

        /// <summary>
        /// View the number of pages was placed.
        /// </summary>
        int m_nPageNo = 0;

        /// <summary>
        /// Cursor position row.
        /// </summary>
        int m_nPieceNo = 0;

        /// <summary>
        /// Cursor column position.
        /// </summary>
        int m_nAxisNo = 0;

        /// <summary>
        /// Cursor position Axispara name.
        /// </summary>
        string m_szInputFieldName;

        /// <summary>
        /// The number of page of workpieceTable.
        /// </summary>
        int m_nWorkPiecePageCount;

        /// <summary>
        /// The Count of WorkPiece Page
        /// </summary>
        int m_nWorkPiecePage;

        /// <summary>
        /// Record number now cursor in AxisNo column position
        /// </summary>
        int m_nAxisNumberNow;

        #endregion

        #region conction and create Function
        /// <summary>
        /// Connection that the constructor. 
        /// </summary>
        public Scr_WorkPiece()
        {
            // Only sizes the screen and registers actions; the browser control and timer are built
            // later in On_Init, and the other members assume that has run.
            CreateScreen();
        }
        /// <summary>
        /// Create UI screen.
        /// </summary>
        private void CreateScreen()
        {
            // The 724 × 410 design size goes through ReLayout; setting ClientSize here raises
            // OnResize before the browser exists, which is why OnResize checks for null.
            this.ClientSize = ReLayout.Size(724, 410);
            ScreenName = "WorkPiece";
            // Each AddAction binds an action name to a handler. The latch, increment and teach
            // handlers only record a setting type and then go through ShowMessage, which applies
            // the change after confirmation.
            AddAction("ShowMenuWorkPieceCord", new DoActionHandler(SwitchWorkpieceScreen));
            AddAction("ShowMenuWorkPieceCordWithoutFenu", new DoActionHandler(ShowMenuWorkPieceCordWithoutFenu));
            AddAction("LatchMachCordCheck", new DoActionHandler(LatchMachCordCheck));
            AddAction("LatchRelCordCheck", new DoActionHandler(LatchRelCordCheck));
            AddAction("LatchAuxCordCheck", new DoActionHandler(LatchAuxCordCheck));
            AddAction("CoordIncInputCheck", new DoActionHandler(CoordIncInputCheck));
            AddAction("MachCoordTeachCheck", new DoActionHandler(MachCoordTeachCheck));
            AddAction("DoSwitchNextWorkpiecePage", new DoActionHandler(DoSwitchNextWorkpiecePage));
            AddAction("ClearCurrentWorkPieceTable", new DoActionHandler(ClearCurrentWorkPieceTable));
            // The help file key reuses the screen name.
            m_szHelpFile = ScreenName;
        }
        #endregion
        #region Function of BaseClass Override
        /// <summary>
        /// Stops page-update registration, the timer and browser refresh while hidden; On_Show
        /// turns all three back on, so the two must stay paired.
        /// </summary>
        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            m_ocbWorkPiece.UnRegisterPageUpdateInfo();
            m_tmr300ms.Enabled = false;

            m_ocbWorkPiece.RefreshEnabled = false;
        }
        /// <summary>
        /// Page Down and Page Up step through workpiece table pages and wrap at both ends: with 6
        /// pages, page 5 + 1 becomes 0 and page 0 − 1 becomes 5. Layout is redone before the data
        /// so rows past the last workpiece are hidden before titles and values are written. Keys
        /// other than these two are not marked handled.
        /// </summary>
        protected internal override void On_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Next)     // Next Page Key
            {
                e.Handled = true;
                m_nPageNo++;
                if (m_nPageNo >= m_nWorkPiecePage)
                    m_nPageNo = 0;
                UpdateLayout();
                UpdateWorkPieceData(m_nPageNo);
                return;
            }
            if (e.KeyCode == Keys.Prior)    // Previous Page Key
            {
                e.Handled = true;
                m_nPageNo--;
                if (m_nPageNo < 0)
                    m_nPageNo = m_nWorkPiecePage - 1;
                UpdateLayout();
                UpdateWorkPieceData(m_nPageNo);
                return;
            }
        }
        /// <summary>
        /// Hands keyboard focus to the browser so cursor and Enter keys reach the table.
        /// </summary>
        protected internal override void SetChildFocus()
        {
            m_ocbWorkPiece.Focus();
        }




        /// <summary>
        /// Only popup-input completion is handled; the type test on the sender guards the cast, and
        /// any other action name or sender falls through without effect.
        /// </summary>
        protected internal override void ProcessAction(object sender, ActionEventArgs e)
        {
            // Check the action name
            switch (e.Action)
            {
                case "ScrPopupInputModifyFinish":
                    if (sender is Scr_PopupInput)
                        DoScrPopupInputModifyFinish((Scr_PopupInput)sender);
                    break;
            }
        }
        /// <summary>
        /// Screen UI initiailzation function. All UI controls must be created in this callback 
        /// function.
        /// </summary>
        protected override void On_Init()
        {
            // Controls are created here rather than in the constructor; every other member relies
            // on m_ocbWorkPiece and m_tmr300ms existing after this runs.
            m_ocbWorkPiece = new OCBrowser();
            m_tmr300ms = new Timer();

            AddBrowserControlIntoScreen(m_ocbWorkPiece);
            m_ocbWorkPiece.ScreenStretchType = (int)MMIConfig.ScreenStretchType;

            m_ocbWorkPiece.Location = new Point(0, 0);
            m_ocbWorkPiece.Size = new Size(Width, Height);

            // Enter on a cell raises OnRequestEdit for direct value entry, and moving the cursor
            // raises OnFocusChanged, which keeps m_nPieceNo, m_nAxisNo and m_nAxisNumberNow
            // current for every edit path.
            m_ocbWorkPiece.OnRequestEdit +=
            new OCBrowser.RequestEditEventHandler(m_ocbWorkPiece_OnRequestEdit);
            m_ocbWorkPiece.OnFocusChanged +=
             new OCBrowser.BrowserEventHandler(m_ocbWorkPiece_OnFocusChanged);
            // Disable refresh until we have set up our data.
            m_ocbWorkPiece.RefreshEnabled = false;
            m_ocbWorkPiece.BringToFront();
            // The timer starts disabled; On_Show enables it.
            m_tmr300ms.Interval = 300;
            m_tmr300ms.Enabled = false;
            m_tmr300ms.Tick += new EventHandler(m_tmr_300ms_Tick);

            //Read MMI.xml
            try
            {
                string szGetValue;

                // Both attributes are read from the same layout XML that is loaded as the page. An
                // empty attribute keeps the current default (Machine.CncWorkPieceNum and 3 rows);
                // any exception while reading or parsing replaces both with 32 workpieces and 3
                // rows, even if one was already read.
                szGetValue = CustomApi.GetXmlAttributeValue(Paths.Res.RePath(@"Screen\WorkPiece\Brw_WorkPiece_Main.xml"), "Screen", "WorkPieceNumber");
                if (szGetValue.Length != 0)
                {
                    m_nMaxWorkPieceNum = Num.FastIntParse(szGetValue);
                }
                szGetValue = CustomApi.GetXmlAttributeValue(Paths.Res.RePath(@"Screen\WorkPiece\Brw_WorkPiece_Main.xml"), "Screen", "RowCount");
                if (szGetValue.Length != 0)
                {
                    m_nWorkPieceLineCount = Num.FastIntParse(szGetValue);
                }
            }
            catch
            {
                m_nMaxWorkPieceNum = 32;
                m_nWorkPieceLineCount = 3;
            }
            // Two blocks of RowCount rows make one table page, so with 3 rows a page shows 6
            // frames.
            m_nWorkPiecePageCount = m_nWorkPieceLineCount * 2;
            // Page count rounds up and includes the external shift row and, when usable, the MPG
            // shift row. Example: 32 workpieces plus 2 rows with 6 rows per page gives ceil(34 / 6)
            // = 6 pages.
            m_nWorkPiecePage = (int)Math.Ceiling((double)(m_nMaxWorkPieceNum + 1 + (Machine.MPGShiftUsable ? 1 : 0)) / m_nWorkPiecePageCount);

            // The page is loaded after the sizes are known but before SelectionAxis and
            // UpdateLayout, which set properties on its components.
            m_ocbWorkPiece.LoadPage(Paths.Res.RePath(@"Screen\WorkPiece\Brw_WorkPiece_Main.xml"), true);

            // Cursor and page state restart at the first table page, first row and first axis
            // page.
            m_nPageNo = 0;
            m_nPieceNo = 0;
            m_nAxisNo = 0;
            m_nCoordPageNo = 0;

            // Builds the slot arrays and m_nCoordPageNumber that UpdateLayout, UpdateWorkPieceData
            // and On_Show read.
            SelectionAxis();

            #region Settings of Dynamic Title and its component
            // Clears the five axis captions of every top row i and its matching bottom row i +
            // RowCount; captions are later filled only for visible axes, so other columns keep an
            // empty caption. Example with 3 rows: top rows 0–2 pair with bottom rows 3–5.
            for (int i = 0; i < m_nWorkPieceLineCount; i++)
            {
                string ShortStringI = i.ToString();

                m_ocbWorkPiece.ComponentProperty["TableTop.lbl_Axis_" + ShortStringI + "[1].Caption"] = "";
                m_ocbWorkPiece.ComponentProperty["TableTop.lbl_Axis_" + ShortStringI + "[2].Caption"] = "";
                m_ocbWorkPiece.ComponentProperty["TableTop.lbl_Axis_" + ShortStringI + "[3].Caption"] = "";
                m_ocbWorkPiece.ComponentProperty["TableTop.lbl_Axis_" + ShortStringI + "[4].Caption"] = "";
                m_ocbWorkPiece.ComponentProperty["TableTop.lbl_Axis_" + ShortStringI + "[5].Caption"] = "";

                string ShortStringJ = (i + m_nWorkPieceLineCount).ToString();
                m_ocbWorkPiece.ComponentProperty["TableBottom.lbl_Axis_" + ShortStringJ + "[1].Caption"] = "";
                m_ocbWorkPiece.ComponentProperty["TableBottom.lbl_Axis_" + ShortStringJ + "[2].Caption"] = "";
                m_ocbWorkPiece.ComponentProperty["TableBottom.lbl_Axis_" + ShortStringJ + "[3].Caption"] = "";
                m_ocbWorkPiece.ComponentProperty["TableBottom.lbl_Axis_" + ShortStringJ + "[4].Caption"] = "";
                m_ocbWorkPiece.ComponentProperty["TableBottom.lbl_Axis_" + ShortStringJ + "[5].Caption"] = "";
            }
            #endregion

            // First visibility pass for table page 0 and axis page 0.
            UpdateLayout();
            m_ocbWorkPiece.CountRefresh = AutoTest.RefreshCountEnabled;
            m_ocbWorkPiece.CountStorage = 20012;

        }

        /// <summary>
        /// Re-registers page updates and restarts the timer, then enables the next-axis-page soft
        /// key only when the visible axes need more than one page of five. Data is written before
        /// RefreshEnabled is turned on so the first refresh shows current values.
        /// </summary>
        protected override void On_Show()
        {
            m_ocbWorkPiece.RegisterPageUpdateInfo();
            m_tmr300ms.Enabled = true;

            if (m_nCoordPageNumber > 1)
                SetFenuButton("WorkpieceNextPage", EBtn.Enable);
            else
                SetFenuButton("WorkpieceNextPage", EBtn.Disable);

            UpdateWorkPieceData(m_nPageNo);

            m_ocbWorkPiece.Focus();
            m_ocbWorkPiece.RefreshEnabled = true;

            PutMainTitle("STR::Fenu::Main::MenuMachine");
        }

        /// <summary>
        /// CreateScreen's ClientSize change raises this before On_Init has created the browser,
        /// hence the null check; once created, the browser always fills the client rectangle.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            Rectangle rectScreen = GetClientRect();
            if (m_ocbWorkPiece != null)
            {
                m_ocbWorkPiece.Location = new Point(rectScreen.X, rectScreen.Y);
                m_ocbWorkPiece.Size = new Size(rectScreen.Width, rectScreen.Height);
            }

            base.OnResize(e);
        }
        #endregion
        #region Timer Processing function
        /// <summary>
        /// Every 300 ms rewrites titles and values of the current table page from the CNC. When MPG
        /// shift is usable it then rewrites the MPG shift row from its system variables one element
        /// at a time; that second step only acts on table page 0.
        /// </summary>
        void m_tmr_300ms_Tick(object sender, EventArgs e)
        {

            UpdateWorkPieceData(m_nPageNo);
            if (Machine.MPGShiftUsable)
            {
                UpdateMPGShiftWorkPieceData(m_nPageNo, m_nMPGShiftPageNo, m_nMPGShiftWorkPieceNo);
            }
        }
        #endregion

        #region Customer's action handler
        /// <summary>
        /// When the <b>ShowMenuWorkPieceCord</b> is called, this function will be called
        /// to switch to this screen.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">An <code>EventArgs</code> that contains the event data.</param>
        private void SwitchWorkpieceScreen(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
        }

        /// <summary>
        /// When the <b>ShowMenuWorkPieceCordWithoutFenu</b> is called, the function
        /// will be invoked to change screen without changeing fenu.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">An <code>EventArgs</code> that contains the event data.</param>
        private void ShowMenuWorkPieceCordWithoutFenu(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            // After switching, the soft-key menu is changed to the "Offset" set with argument 1.
            CustomApi.ChangeFenuDependOnType("Offset", 1);
        }

        /// <summary>
        /// When the <b>LatchMachCordCheck</b> is called, the function
        /// will be invoked. It will show the confirmation message box and 
        /// change the machine coordinate by the mode latched. 
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">An <code>EventArgs</code> that contains the event data.</param>
        private void LatchMachCordCheck(object sender, EventArgs e)
        {
            // The setting type must be stored before ShowMessage, because ShowMessage passes
            // m_nSettingType to sncLatchMachCord once the user confirms.
            m_nSettingType = (int)EWorkPieceSettingType.EMach;
            ShowMessage(ResMap.Lookup("MMI::Machine::SetMachCoord"), ResMap.Lookup("MMI::Machine::Title"));

        }
        /// <summary>
        /// When the <b>LatchRelCordCheck</b> is called, the function
        /// will be invoked. It will show the confirmation message box and 
        /// change the relative coordinate by the mode latched. 
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">An <code>EventArgs</code> that contains the event data.</param>
        private void LatchRelCordCheck(object sender, EventArgs e)
        {
            // Relative mode: on confirmation the selected axis origin becomes its relative
            // feedback position.
            m_nSettingType = (int)EWorkPieceSettingType.ERel;
            ShowMessage(ResMap.Lookup("MMI::Machine::SetRelCoord"), ResMap.Lookup("MMI::Machine::Title"));
        }
        /// <summary>
        /// When the <b>LatchAuxCordCheck</b> is called, the function
        /// will be invoked. It will show the confirmation message box and 
        /// change the Auxillary coordinate by the mode latched. 
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">An <code>EventArgs</code> that contains the event data.</param>
        private void LatchAuxCordCheck(object sender, EventArgs e)
        {
            // Auxiliary mode only changes CNC axes 0–2 from PLC registers; for any other selected
            // axis confirmation writes the origin back unchanged.
            m_nSettingType = (int)EWorkPieceSettingType.EAux;
            ShowMessage(ResMap.Lookup("MMI::Machine::SetAuxCoord"), ResMap.Lookup("MMI::Machine::Title"));
        }
        /// <summary>
        /// When the <b>CoordIncInputCheck</b> is called, the function
        /// will be invoked. It will show the confirmation message box and 
        /// change the coordinate by the mode latched. 
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">An <code>EventArgs</code> that contains the event data.</param>
        private void CoordIncInputCheck(object sender, EventArgs e)
        {
            // Increment mode adds the number on the input line to the current origin; non-numeric
            // input leaves the frame unchanged.
            m_nSettingType = (int)EWorkPieceSettingType.EIncrement;
            ShowMessage(ResMap.Lookup("MMI::Machine::CoordIncInput"), ResMap.Lookup("MMI::Machine::Title"));
        }
        /// <summary>
        /// Show the confirmation message box and set the coordinate to the machine
        /// coordinate plus the input value.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">An <code>EventArgs</code> that contains the event data.</param>
        private void MachCoordTeachCheck(object sender, EventArgs e)
        {
            // Teach mode sets the origin to the machine position plus the input-line number.
            m_nSettingType = (int)EWorkPieceSettingType.EMachTeach;
            ShowMessage(ResMap.Lookup("MMI::Machine::MachCoordTeach"), ResMap.Lookup("MMI::Machine::Title"));
        }

        /// <summary>
        /// Switch to the next page of axes.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">An <code>EventArgs</code> that contains the event data.</param>
        private void DoSwitchNextWorkpiecePage(object sender, EventArgs e)
        {
            // Moves the Coord_Machine and Coord_Relative components to their next page together
            // with the table's axis page.
            m_ocbWorkPiece.ExecuteAction("Coord_Machine.NextPage");
            m_ocbWorkPiece.ExecuteAction("Coord_Relative.NextPage");

            // The focused cell name is captured before the page change; after the relayout the
            // focus handler is replayed with it so m_nAxisNo and m_nAxisNumberNow are recomputed
            // for the new axis page, and the cursor returns to the same cell position. Example:
            // column 2 means slot 2 on axis page 0 and slot 7 after advancing.
            string szInputFieldName = m_szInputFieldName;

            // Wraps to axis page 0 after the last; with 7 visible axes there are 2 pages, so page
            // 1 advances to 0.
            m_nCoordPageNo++;
            if (m_nCoordPageNo >= m_nCoordPageNumber)
                m_nCoordPageNo = 0;
            UpdateLayout();
            UpdateWorkPieceData(m_nPageNo);
            m_ocbWorkPiece_OnFocusChanged(this, new OCBrowser.BrowserEventArgs(szInputFieldName, m_ocbWorkPiece.PageName));
            m_ocbWorkPiece.SetFocusTo(szInputFieldName);

        }
        // Show the confirmation message box.
        private void ShowMessage(string Prompt, string Title)
        {
            // Guards every latch and teach action. The MPG shift row cannot be set this way and
            // only shows a notice; a frame the CNC reports as not writable shows the inhibit
            // message; only a Yes answer applies m_nSettingType through sncLatchMachCord. Focus
            // returns to the browser on every path.
            int nCurWorkPieceIndex;
            int nOffset;
            GetCurWorkPieceIndexAndOffset(out nCurWorkPieceIndex, out nOffset);

            if (nCurWorkPieceIndex == m_nMPGShiftWorkPieceNo && Machine.MPGShiftUsable)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Machine::MPGTeachMsg"),
                                  ResMap.Lookup("MMI::Machine::Title"),
                                  Frm_MMIMessageBox.InputButton.OK);
                m_ocbWorkPiece.Focus();
                return;
            }
            else if (!isWritableWorkPiece(nCurWorkPieceIndex))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Machine::SetInhibit"), ResMap.Lookup("MMI::Machine::Title"));
                m_ocbWorkPiece.Focus();
                return;
            }

            if (ShowMessageBox.Show(Prompt,
                                    Title,
                                    Frm_MMIMessageBox.InputButton.YesNo) == DialogResult.Yes)
                sncLatchMachCord(m_nSettingType);

            m_ocbWorkPiece.Focus();
        }

        /// <summary>
        /// It is used to confirm the X or Z or C axis which you've selected.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">An <code>EventArgs</code> that contains the event data.</param>
        void m_ocbWorkPiece_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            // Parses a cell name such as "TableBottom.Inp_Axis_4[2]": the digits between
            // "Inp_Axis_" (9 characters) and "[" give the page row (4), and the number inside the
            // brackets gives the 1-based column (2). The slot is column + axis page × 5, so on
            // axis page 1 it is 7, and m_nAxisNumberWorkpiece[6] gives the CNC axis number that
            // every edit path uses.
            try
            {
                string szFocusName = e.ComponentName;
                // The name is stored before parsing, so it changes even when the parse below
                // throws; the empty catch then leaves the previous row and axis values in place.
                m_szInputFieldName = e.ComponentName;
                string strValueS, strValueE;
                int si = szFocusName.IndexOf("Inp_Axis_") + 9;
                int sj = szFocusName.IndexOf("[");
                int sk = szFocusName.IndexOf("]");
                strValueS = szFocusName.Substring(si, sj - si);

                strValueE = szFocusName.Substring(sj + 1,
                                                  sk - sj - 1);
                m_nPieceNo = Num.FastIntParse(strValueS);
                m_nAxisNo = Num.FastIntParse(strValueE) + m_nCoordPageNo * 5;
                m_nAxisNumberNow = m_nAxisNumberWorkpiece[m_nAxisNo - 1];
            }
            catch { }
        }
        /// <summary>
        /// The function used to select the axis by the location of the picecr.
        /// </summary>
        private void SelectionAxis()
        {
            #region Reset arrays of axes data.
            // Reset the axis information we have stored.
            for (int i = 0; i < 18; i++)
            {
                // Every slot starts hidden with an empty name, so slots that no axis fills stay
                // invisible in UpdateLayout; only names and hidden flags are reset here.
                m_szAxisNameWorkpiece[i] = "";
                m_bHiddenAxis[i] = true;
            }
            #endregion

            string szName = "";
            int nShowAxisCount = 0;

            // Hidden axes are collected separately so they can be appended after all visible ones.
            string[] szHiddenAxisName = new string[18];
            int[] nHiddenAxisNumberGroup = new int[18];
            int nHiddenAxisCount = 0;

            for (int i = 0; i < 18; i++)
            {
                // if the axis has a corresponding axis
                if (Machine.Param.AxisCorrespond[i] > 0)
                {
                    //Check if it is hidden axis
                    bool bHidden = false;
                    // Axis name codes 100–999 are shown; codes 10100–10999 are the same range plus
                    // 10000 and mark a hidden axis. Example: 10205 becomes 205 with bHidden set.
                    // Any other code, or an axis whose correspondence is not positive, gets no
                    // slot at all.
                    int nAxisName = (int)Machine.Param.AxisName[i];
                    if (nAxisName >= 10100 && nAxisName <= 10999)
                    {
                        bHidden = true;
                        nAxisName = nAxisName - 10000;
                    }

                    if ((nAxisName >= 100 && nAxisName <= 999))
                    {
                        szName = Machine.Axis.GetName(i);
                        //当为隐藏轴时，先将其储存。
                        if (bHidden)
                        {
                            szHiddenAxisName[nHiddenAxisCount] = szName;
                            nHiddenAxisNumberGroup[nHiddenAxisCount] = i;
                            nHiddenAxisCount++;
                        }
                        else
                        {
                            // Visible axes are packed into consecutive slots from 0 in CNC axis
                            // order, so a slot index is not the CNC axis number;
                            // m_nAxisNumberWorkpiece maps each slot back.
                            m_bHiddenAxis[nShowAxisCount] = false;
                            m_szAxisNameWorkpiece[nShowAxisCount] = szName;
                            m_nAxisNumberWorkpiece[nShowAxisCount] = i;
                            nShowAxisCount++;
                        }
                    }
                }
            }

            // Axis pages are counted from visible axes only, rounding up: 7 visible gives (6 / 5)
            // + 1 = 2, 5 gives 1, and 0 gives (−1 / 5) + 1 = 1 because integer division truncates
            // toward zero.
            m_nCoordPageNumber = ((nShowAxisCount - 1) / 5) + 1;

            // 将储存的隐藏排在最后一页
            for (int i = 0; i < nHiddenAxisCount; i++)
            {
                // Hidden axes take the slots after the last visible one and keep their hidden
                // flag, so their cells stay invisible in every layout and data pass.
                m_bHiddenAxis[nShowAxisCount] = true;
                m_szAxisNameWorkpiece[nShowAxisCount] = szHiddenAxisName[i];
                m_nAxisNumberWorkpiece[nShowAxisCount] = nHiddenAxisNumberGroup[i];
                nShowAxisCount++;
            }
        }

        /// <summary>
        /// The function used to update the layout by the address of the cursor.
        /// </summary>
        private void UpdateLayout()
        {
            // For each top row i and its bottom row i + RowCount, sets Visible on the label and
            // input of columns 1–5 of the current axis page. A column is shown only when its
            // 1-based slot j exists and is not hidden. Rows whose table index lies past the last
            // workpiece are then hidden as a whole. Properties are passed as the strings "true"
            // and "false".
            int i;
            for (i = 0; i < m_nWorkPieceLineCount; i++)
            {
                int nMPGShiftSubstractNum = 0;
                string szIndex = i.ToString();
                // j runs over the five 1-based slots of the axis page, and nj is the column number
                // 1–5 in the component name. Example: axis page 3 gives j = 16–20, and columns 4
                // and 5 (j 19 and 20) are hidden because only 18 slots exist.
                for (int j = m_nCoordPageNo * m_nMaxCoordCount + 1; j <= m_nCoordPageNo * m_nMaxCoordCount + m_nMaxCoordCount; j++)
                {
                    string nj = (j - m_nCoordPageNo * m_nMaxCoordCount).ToString();

                    if (j <= 18)
                    {
                        if (m_bHiddenAxis[j - 1] == false)
                        {
                            m_ocbWorkPiece.ComponentProperty[string.Format("TableTop.lbl_Axis_{0}[{1}].Visible", szIndex, nj)] = "true";
                            m_ocbWorkPiece.ComponentProperty[string.Format("TableTop.Inp_Axis_{0}[{1}].Visible", szIndex, nj)] = "true";
                        }
                        else
                        {
                            m_ocbWorkPiece.ComponentProperty[string.Format("TableTop.lbl_Axis_{0}[{1}].Visible", szIndex, nj)] = "false";
                            m_ocbWorkPiece.ComponentProperty[string.Format("TableTop.Inp_Axis_{0}[{1}].Visible", szIndex, nj)] = "false";
                        }
                    }
                    else
                    {
                        m_ocbWorkPiece.ComponentProperty[string.Format("TableTop.lbl_Axis_{0}[{1}].Visible", szIndex, nj)] = "false";
                        m_ocbWorkPiece.ComponentProperty[string.Format("TableTop.Inp_Axis_{0}[{1}].Visible", szIndex, nj)] = "false";
                    }
                }
                // Bottom row names continue after the top rows, so top row i pairs with bottom row
                // i + RowCount.
                int nJ = i + m_nWorkPieceLineCount;
                string jIndex = nJ.ToString();
                for (int j = m_nCoordPageNo * m_nMaxCoordCount + 1; j <= m_nCoordPageNo * m_nMaxCoordCount + m_nMaxCoordCount; j++)
                {
                    string nj = (j - m_nCoordPageNo * m_nMaxCoordCount).ToString();

                    if (j <= 18)
                    {
                        if (m_bHiddenAxis[j - 1] == false)
                        {
                            m_ocbWorkPiece.ComponentProperty[string.Format("TableBottom.lbl_Axis_{0}[{1}].Visible", jIndex, nj)] = "true";
                            m_ocbWorkPiece.ComponentProperty[string.Format("TableBottom.Inp_Axis_{0}[{1}].Visible", jIndex, nj)] = "true";
                        }
                        else
                        {
                            m_ocbWorkPiece.ComponentProperty[string.Format("TableBottom.lbl_Axis_{0}[{1}].Visible", jIndex, nj)] = "false";
                            m_ocbWorkPiece.ComponentProperty[string.Format("TableBottom.Inp_Axis_{0}[{1}].Visible", jIndex, nj)] = "false";
                        }
                    }
                    else
                    {
                        m_ocbWorkPiece.ComponentProperty[string.Format("TableBottom.lbl_Axis_{0}[{1}].Visible", jIndex, nj)] = "false";
                        m_ocbWorkPiece.ComponentProperty[string.Format("TableBottom.Inp_Axis_{0}[{1}].Visible", jIndex, nj)] = "false";
                    }
                }



                // When MPG shift is used, the workpieces from the MPG shift row on are shifted by one.
                int nMPGShiftCurIndex1 = m_nPageNo * m_nWorkPiecePageCount + i;
                // From table index 3 on, one row is the MPG shift row, so the workpiece count is
                // compared against index − 1; the subtraction found for the top row is reused for
                // the bottom row below.
                if (nMPGShiftCurIndex1 >= m_nMPGShiftWorkPieceNo && Machine.MPGShiftUsable)
                    nMPGShiftSubstractNum = 1;
                // Example with 32 workpieces and MPG shift: table index 33 − 1 = 32 stays visible,
                // and index 34 − 1 = 33 > 32 is hidden. Without MPG shift, index 32 is the last
                // one shown.
                if (nMPGShiftCurIndex1 - nMPGShiftSubstractNum > m_nMaxWorkPieceNum)
                {
                    for (int j = m_nCoordPageNo * m_nMaxCoordCount + 1; j <= m_nCoordPageNo * m_nMaxCoordCount + m_nMaxCoordCount; j++)
                    {
                        string nj = (j - m_nCoordPageNo * m_nMaxCoordCount).ToString();
                        m_ocbWorkPiece.ComponentProperty[string.Format("TableTop.lbl_Axis_{0}[{1}].Visible", szIndex, nj)] = "false";
                        m_ocbWorkPiece.ComponentProperty[string.Format("TableTop.Inp_Axis_{0}[{1}].Visible", szIndex, nj)] = "false";
                    }
                }
                nJ = i + m_nWorkPieceLineCount;
                jIndex = nJ.ToString();
                int nMPGShiftCurIndex2 = m_nPageNo * m_nWorkPiecePageCount + nJ;
                if (nMPGShiftCurIndex2 - nMPGShiftSubstractNum > m_nMaxWorkPieceNum)
                {
                    for (int j = m_nCoordPageNo * m_nMaxCoordCount + 1; j <= m_nCoordPageNo * m_nMaxCoordCount + m_nMaxCoordCount; j++)
                    {
                        string nj = (j - m_nCoordPageNo * m_nMaxCoordCount).ToString();
                        m_ocbWorkPiece.ComponentProperty[string.Format("TableBottom.lbl_Axis_{0}[{1}].Visible", jIndex, nj)] = "false";
                        m_ocbWorkPiece.ComponentProperty[string.Format("TableBottom.Inp_Axis_{0}[{1}].Visible", jIndex, nj)] = "false";
                    }
                }
            }
        }
        /// <summary>
        /// The Function used to update the work piece data.
        /// </summary>
        private void UpdateWorkPieceData(int nPageNo)
        {
            // For each row of the requested table page, builds a title from the table index and
            // writes the axis values of the current axis page. Rows past the last workpiece get an
            // empty title and no values. nCurIndex is the table index plus 53, so it reads as a
            // G-code number: index 1 gives 54.
            int i, j, nOffset;
            TWorkpieceFrame wf;

            string szTitle = "";

            for (i = 0; i < m_nWorkPiecePageCount; i++)
            {
                nOffset = 0;
                string szIndex = i.ToString();

                // Example: table page 1 with 6 rows, row 2 is table index 8, so nCurIndex is 61.
                int nCurIndex = 53 + nPageNo * m_nWorkPiecePageCount + i;

                #region Add for MPGShift item.
                // Add for MPGShift item.
                if (nCurIndex == 53) // first row: external shift
                {
                    szTitle = ResMap.Lookup("MMI::Machine::ExternalShift");
                }
                else if (nCurIndex == 56 && Machine.MPGShiftUsable) // MPG shift row
                {
                    szTitle = ResMap.Lookup("MMI::Machine::MPGShift");
                }

                // The workpiece from G54 will be shifted if the machine supports MPG shift function.
                if (nCurIndex > 55
                    && Machine.MPGShiftUsable)
                {
                    // With MPG shift usable, every row after nCurIndex 55 maps to the frame one
                    // lower. The MPG row itself (56) also gets nOffset 1, but its data comes from
                    // system variables instead.
                    nOffset = 1;
                }

                // nIndex is the G54P number counting only workpiece frames: 1 for G54, 2 for G55,
                // and so on. A resource text G54P<n>, when present, replaces the generated title.
                int nIndex = nCurIndex - 53 - nOffset;
                if (ResMap.Lookup("MMI::Machine::G54P" + nIndex.ToString()).Length == 0)
                {
                    // Generated titles without MPG shift: index 1–2 give G54P1(G54) and
                    // G54P2(G55), 3–6 give G56–G59, 7–15 give G59.1–G59.9, and 16–100 give plain
                    // G54P16–G54P100. With MPG shift each range starts one row later and the G
                    // number drops by nOffset; for example, nCurIndex 57 gives G54P3(G56).
                    if (nCurIndex >= 54
                        && nCurIndex <= 55)
                    {
                        szTitle = "G54P" + nIndex.ToString() + "(G" + nCurIndex.ToString() + ")";
                    }
                    if (nCurIndex >= 56 + nOffset
                        && nCurIndex <= 59 + nOffset)
                    {
                        szTitle = "G54P" + nIndex.ToString()
                                         + "(G" + (nCurIndex - nOffset).ToString() + ")";
                    }
                    if (nCurIndex >= 60 + nOffset
                        && nCurIndex <= 68 + nOffset)
                    {
                        // Example: nCurIndex 62 without MPG shift gives nIndex 9, j = 3 and the
                        // title G54P9(G59.3).
                        j = nCurIndex - 59 - nOffset;
                        szTitle = "G54P" + nIndex.ToString() + "(G59." + j.ToString() + ")";
                    }
                    if (nCurIndex >= 69 + nOffset
                        && nCurIndex <= 153 + nOffset)
                    {
                        szTitle = "G54P" + nIndex.ToString();
                    }
                }
                else
                {
                    szTitle = ResMap.Lookup("MMI::Machine::G54P" + nIndex.ToString());
                }
                #endregion

                // The title is written first and then blanked when the frame index (table index −
                // nOffset) exceeds the workpiece count.
                m_ocbWorkPiece.ComponentProperty["lbl_Title_" + szIndex + ".Caption"] = szTitle;

                // Add for MPGShift item.
                if ((nPageNo * m_nWorkPiecePageCount + i - nOffset) > m_nMaxWorkPieceNum)
                {
                    m_ocbWorkPiece.ComponentProperty["lbl_Title_" + szIndex + ".Caption"] = "";
                }
                else
                {
                    if (nCurIndex == 53)
                    {
                        // Index 0 reads frame 0 directly; nOffset is 0 there.
                        wf = Cnc.WorkpieceFrame[0];
                    }
                    else if (nCurIndex == 56
                        && Machine.MPGShiftUsable)
                    {
                        // The MPG shift row has no workpiece frame. A frame is built from one Dump
                        // of the MPG shift system variables, taking values only for axes whose
                        // AxesGroupOfAxis is 1 and 0.0 for the rest.
                        wf = new TWorkpieceFrame();
                        Object[] objSystemVar = Cnc.SystemVar.Dump((int)SysVarStructure.eMPGShift,
                                                                (int)SysVarStructure.eMPGShift_Start,
                                                                (int)SysVarStructure.eMPGShift_Size);
                        for (j = 0; j < 18; ++j)
                        {
                            if (Machine.Param.AxesGroupOfAxis[j] == 1)
                            {
                                wf.Origin[j] = Convert.ToDouble(objSystemVar[j]);
                            }
                            else
                            {
                                wf.Origin[j] = 0.0;
                            }
                        }
                    }
                    else
                    {
                        // All other rows read the frame at table index − nOffset; with MPG shift,
                        // index 8 reads frame 7.
                        wf = Cnc.WorkpieceFrame[nPageNo * m_nWorkPiecePageCount + i - nOffset];
                    }

                    // Rows below RowCount belong to TableTop and the rest to TableBottom; szIndex
                    // is the page row in both, matching the names UpdateLayout uses.
                    if (i < m_nWorkPieceLineCount)
                    {
                        for (j = m_nCoordPageNo * m_nMaxCoordCount + 1; j <= m_nCoordPageNo * m_nMaxCoordCount + m_nMaxCoordCount; j++)
                        {
                            string nj = (j - m_nCoordPageNo * m_nMaxCoordCount).ToString();
                            if (j <= 18)
                            {
                                if (m_bHiddenAxis[j - 1] == false)
                                {
                                    // Only visible slots are written. The value is the origin of
                                    // the CNC axis mapped from the slot, formatted with five
                                    // decimals.
                                    m_ocbWorkPiece.ComponentProperty[string.Format("TableTop.lbl_Axis_{0}[{1}].Caption", szIndex, nj)] = m_szAxisNameWorkpiece[j - 1].ToString();
                                    int nAxisNumber = m_nAxisNumberWorkpiece[j - 1];
                                    m_ocbWorkPiece.ComponentProperty[string.Format("TableTop.Inp_Axis_{0}[{1}].Value", szIndex, nj)] = wf.Origin[nAxisNumber].ToString("0.00000");
                                }
                            }
                        }
                    }
                    else
                    {
                        for (j = m_nCoordPageNo * m_nMaxCoordCount + 1; j <= m_nCoordPageNo * m_nMaxCoordCount + m_nMaxCoordCount; j++)
                        {
                            string nj = (j - m_nCoordPageNo * m_nMaxCoordCount).ToString();
                            if (j <= 18)
                            {
                                if (m_bHiddenAxis[j - 1] == false)
                                {
                                    m_ocbWorkPiece.ComponentProperty[string.Format("TableBottom.lbl_Axis_{0}[{1}].Caption", szIndex, nj)] = m_szAxisNameWorkpiece[j - 1].ToString();
                                    int nAxisNumber = m_nAxisNumberWorkpiece[j - 1];
                                    m_ocbWorkPiece.ComponentProperty[string.Format("TableBottom.Inp_Axis_{0}[{1}].Value", szIndex, nj)] = wf.Origin[nAxisNumber].ToString("0.00000");
                                }
                            }
                        }
                    }
                }
            }
        }

        private void UpdateMPGShiftWorkPieceData(int nPageNo,
                                                 int nMPGShiftPageNo,
                                                 int nMPGShiftWorkPieceNo)
        {
            // Only acts when the MPG shift row is on screen, which is table page 0. Row number 3
            // decides whether it sits in the top or bottom table; with the default 3 rows it is
            // the bottom one.
            if (nPageNo != nMPGShiftPageNo)
                return;

            int j;
            // Each system variable is read separately per axis, with axes outside group 1 shown as
            // 0.0, matching GetCurWorkpieceFrame. Because the timer runs this after
            // UpdateWorkPieceData, these values are the ones left on screen for the MPG row.
            TWorkpieceFrame wf = new TWorkpieceFrame();
            for (int i = 0; i < 18; i++)
            {
                if (Machine.Param.AxesGroupOfAxis[i] == 1)
                {
                    wf.Origin[i] = Convert.ToDouble(Cnc.SystemVar[(int)SysVarStructure.eMPGShift,
                                                                  (int)SysVarStructure.eMPGShift_Start + i]);
                }
                else
                {
                    wf.Origin[i] = 0.0;
                }
            }

            string szIndex = nMPGShiftWorkPieceNo.ToString();
            string nj;
            if (nMPGShiftWorkPieceNo < m_nWorkPieceLineCount)
            {
                for (j = m_nCoordPageNo * m_nMaxCoordCount + 1; j <= m_nCoordPageNo * m_nMaxCoordCount + m_nMaxCoordCount; j++)
                {
                    nj = (j - m_nCoordPageNo * m_nMaxCoordCount).ToString();
                    if (j <= 18)
                    {
                        if (m_bHiddenAxis[j - 1] == false)
                        {
                            m_ocbWorkPiece.ComponentProperty[string.Format("TableTop.lbl_Axis_{0}[{1}].Caption", szIndex, nj)] = m_szAxisNameWorkpiece[j - 1].ToString();
                            int nAxisNumber = m_nAxisNumberWorkpiece[j - 1];
                            m_ocbWorkPiece.ComponentProperty[string.Format("TableTop.Inp_Axis_{0}[{1}].Value", szIndex, nj)] = wf.Origin[nAxisNumber].ToString("0.00000");
                        }
                    }
                }
            }
            else
            {
                for (j = m_nCoordPageNo * m_nMaxCoordCount + 1; j <= m_nCoordPageNo * m_nMaxCoordCount + m_nMaxCoordCount; j++)
                {
                    nj = (j - m_nCoordPageNo * m_nMaxCoordCount).ToString();
                    if (j <= 18)
                    {
                        if (m_bHiddenAxis[j - 1] == false)
                        {
                            m_ocbWorkPiece.ComponentProperty[string.Format("TableBottom.lbl_Axis_{0}[{1}].Caption", szIndex, nj)] = m_szAxisNameWorkpiece[j - 1].ToString();
                            int nAxisNumber = m_nAxisNumberWorkpiece[j - 1];
                            m_ocbWorkPiece.ComponentProperty[string.Format("TableBottom.Inp_Axis_{0}[{1}].Value", szIndex, nj)] = wf.Origin[nAxisNumber].ToString("0.00000");
                        }
                    }

                }
            }
        }
        /// <summary>
        /// The Function is the handler when you set differrent mode for Zeo Point
        /// </summary>
        /// <param name="AutoSetMode">
        /// Zeo Point auto set the mode.                             
        ///   =0     Machine Mode
        ///   =1     Relative Mode
        ///   =2     Auxiliary Mode
        ///   =9     Incremental Input Mode
        ///   =10     Machine Teach Mode
        /// </param>
        private void sncLatchMachCord(int AutoSetMode)
        {
            // Locates the frame from the cursor and changes only the origin of the selected CNC
            // axis (m_nAxisNumberNow) according to the mode. It then clears that axis's MPG shift
            // value for every mode except increment, shows the new value in the focused cell and
            // writes the frame back. Any exception, such as a non-numeric input line in increment
            // or teach mode, skips the rest and only refocuses, so nothing is written.
            try
            {
                int nCurWorkPieceIndex;
                int nOffset;
                GetCurWorkPieceIndexAndOffset(out nCurWorkPieceIndex, out nOffset);
                TWorkpieceFrame wf;
                wf = GetCurWorkpieceFrame(nCurWorkPieceIndex, nOffset);
                switch (AutoSetMode)
                {
                    case (int)EWorkPieceSettingType.EMach:  //set to machine coordinate
                        // Feedback is an integer count scaled by the axis's position decimal
                        // places: a feedback of 123456 with 3 places gives 123456 / 10^3 =
                        // 123.456.
                        wf.Origin[m_nAxisNumberNow] = Cnc.State[(int)NCStructure.eFeedbackMACH + m_nAxisNumberNow]
                                                       / Math.Pow(10, Cnc.State[(int)NCStructure.ePositionDP + m_nAxisNumberNow]);
                        break;
                    case (int)EWorkPieceSettingType.ERel:  //set to Relative coordinate
                        wf.Origin[m_nAxisNumberNow] = Cnc.State[(int)NCStructure.eFeedbackREL + m_nAxisNumberNow]
                                                       / Math.Pow(10, Cnc.State[(int)NCStructure.ePositionDP + m_nAxisNumberNow]);
                        break;
                    case (int)EWorkPieceSettingType.EAux:  //set to Auxillary coordinate
                        double dbFactor = 0.001;
                        // PLC relative registers are scaled by the basic input unit, defaulting to
                        // 0.001 when the parameter matches none of the listed cases; in inch mode
                        // the factor is also divided by MilliPerInch. Example: register 5000 at
                        // 0.001 in metric gives 5.0.
                        int nUnit = (int)Cnc.Param[(int)ModulParameterSetting.eInputScalingBasic];
                        switch (nUnit)
                        {
                            case (int)ModulParameterSetting.eInputScalingBasic_0_01:
                                dbFactor = 0.01;
                                break;
                            case (int)ModulParameterSetting.eInputScalingBasic_0_001:
                                dbFactor = 0.001;
                                break;
                            case (int)ModulParameterSetting.eInputScalingBasic_0_0001:
                                dbFactor = 0.0001;
                                break;
                        }
                        double metric_inch = Machine.State.isSI_Unit ? dbFactor : dbFactor / Machine.Def.MilliPerInch;

                        // Only CNC axis numbers 0, 1 and 2 have PLC registers here; for any other
                        // selected axis the origin stays as read and is written back unchanged.
                        switch (m_nAxisNumberNow)
                        {
                            case 0:  //Setting auxillary mode of X axis
                                wf.Origin[0] = Cnc.PLC.RRegister[(int)OPStructure.eXRelativePosition] * metric_inch;
                                break;
                            case 1:  //Setting auxillary mode of Y axis
                                wf.Origin[1] = Cnc.PLC.RRegister[(int)OPStructure.eYRelativePosition] * metric_inch;
                                break;
                            case 2:  //Setting auxillary mode of Z axis
                                wf.Origin[2] = Cnc.PLC.RRegister[(int)OPStructure.eZRelativePosition] * metric_inch;
                                break;
                        }
                        break;
                    case (int)EWorkPieceSettingType.EIncrement:  //Working the coordinate to be inputted
                        m_szInputLineValue = RaiseReadInputLine();
                        ProcessInputLine(m_szInputLineValue);
                        wf.Origin[m_nAxisNumberNow] += Convert.ToDouble(m_szInputLineValue);
                        break;
                    case (int)EWorkPieceSettingType.EMachTeach:  //machine coordinate plus the input value
                        m_szInputLineValue = RaiseReadInputLine();
                        ProcessInputLine(m_szInputLineValue);
                        // Example: a machine position of 100.000 with input 2.5 sets the origin to
                        // 102.5.
                        wf.Origin[m_nAxisNumberNow] = Cnc.State[(int)NCStructure.eFeedbackMACH + m_nAxisNumberNow]
                                                      / Math.Pow(10, Cnc.State[(int)NCStructure.ePositionDP + m_nAxisNumberNow])
                                                      + Convert.ToDouble(m_szInputLineValue);
                        break;
                }

                // Modes that set an absolute origin also zero the MPG shift value of the same
                // axis; increment mode keeps it.
                if (Machine.MPGShiftUsable)
                {
                    // Reset MPG Shift status.
                    if (AutoSetMode == (int)EWorkPieceSettingType.EMach ||   //set to machine coordinate
                        AutoSetMode == (int)EWorkPieceSettingType.ERel ||  //set to Relative coordinate
                        AutoSetMode == (int)EWorkPieceSettingType.EAux ||  //set to Auxillary coordinate
                        AutoSetMode == (int)EWorkPieceSettingType.EMachTeach)
                    {
                        Cnc.SystemVar[(int)SysVarStructure.eMPGShift,
                                      (int)SysVarStructure.eMPGShift_Start + m_nAxisNumberNow] = 0.0;
                    }
                }
                // The focused cell shows the new value before the frame is written back; later
                // timer refreshes read the stored value.
                m_ocbWorkPiece.ComponentProperty["" + m_szInputFieldName + ".Value"] = wf.Origin[m_nAxisNumberNow].ToString("0.00000");

                // Write-back follows the same routing as the read: index 0 goes to frame 0, the
                // MPG row goes to the MPG system variables for group-1 axes, and any other row
                // goes to frame index − nOffset.
                if (nCurWorkPieceIndex == 0)
                {
                    Cnc.WorkpieceFrame[0] = wf;
                }
                else if (nCurWorkPieceIndex == m_nMPGShiftWorkPieceNo && Machine.MPGShiftUsable)
                {
                    for (int i = 0; i < 18; i++)
                    {
                        if (Machine.Param.AxesGroupOfAxis[i] == 1)
                        {
                            Cnc.SystemVar[(int)SysVarStructure.eMPGShift,
                                          (int)SysVarStructure.eMPGShift_Start + i] =
                                                                               wf.Origin[i];
                        }
                    }
                }
                else
                {
                    Cnc.WorkpieceFrame[nCurWorkPieceIndex - nOffset] = wf;
                }
                m_ocbWorkPiece.Focus();
            }
            catch
            {
                m_ocbWorkPiece.Focus();
            }
        }
        #endregion
        #region OCBrowser Ôiá•ÅæòGçΩòGòqõ╤≈═Æ·àLÌEãã
        /// <summary>
        /// The callback function when user presses Enter key.
        /// Display input line to let user input data on the input line
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">An <code>EventArgs</code> that contains the event data.</param>
        void m_ocbWorkPiece_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            // Without edit rights, the input line is still read and passed through
            // ProcessInputLine, then dropped with no value written.
            e.bHandled = true;        // This event will stop handling by others.
            int nCurWorkPieceIndex;
            int nOffset;
            GetCurWorkPieceIndexAndOffset(out nCurWorkPieceIndex, out nOffset);
            bool isFlag = Checkauthority(nCurWorkPieceIndex);
            if (isFlag == false)
            {
                m_szInputLineValue = RaiseReadInputLine();
                ProcessInputLine(m_szInputLineValue);
                m_ocbWorkPiece.Focus();
                return;
            }

            // Get CoordinateFrame structure.
            TWorkpieceFrame wf = GetCurWorkpieceFrame(nCurWorkPieceIndex, nOffset);

            // ProcessInputLine turns non-numeric text into an empty string, so such text reaches
            // SetValueIntoWorkpieceFram as empty and leaves the value unchanged without a message.
            // The range message therefore appears only for numbers outside the limits.
            m_szInputLineValue = RaiseReadInputLine();
            // Prcoess the line to fit for next state.
            ProcessInputLine(m_szInputLineValue);


            // An empty input leaves the value unchanged.
            bool isValueAccept = SetValueIntoWorkpieceFram(ref wf, m_szInputLineValue, m_nAxisNumberNow);
            // A rejected value still continues to the write-back below, with the frame as it was
            // read.
            if (!isValueAccept)
            {
                ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrInvalidRange"));
            }

            // For the MPG shift row, only the edited axis's system variable is written and an
            // operation log entry is posted; other rows replace the whole frame at index −
            // nOffset.
            if (nCurWorkPieceIndex == m_nMPGShiftWorkPieceNo && Machine.MPGShiftUsable)
            {
                Cnc.SystemVar[(int)SysVarStructure.eMPGShift,
                              (int)SysVarStructure.eMPGShift_Start + m_nAxisNumberNow] = wf.Origin[m_nAxisNumberNow];
                Cnc.OPLogPost((ushort)OPMessage.ID.MPGShiftChangeValue, 101/*eOPM_Normal*/);
            }
            else
            {
                Cnc.WorkpieceFrame[nCurWorkPieceIndex - nOffset] = wf;
            }
            m_ocbWorkPiece.ComponentProperty["" + m_szInputFieldName + ".Value"] = wf.Origin[m_nAxisNumberNow].ToString("0.00000");
        }

        private void GetCurWorkPieceIndexAndOffset(out int nIndex, out int nOffset)
        {
            // Table index = page × rows per page + page row; with 6 rows, page 1 and row 2 give 8.
            // nOffset is 1 from index 3 on when MPG shift is usable, so the frame is index −
            // nOffset. For index 3 itself, callers use the MPG system variables instead.
            nIndex = m_nPageNo * m_nWorkPiecePageCount + m_nPieceNo;
            nOffset = 0;
            if (nIndex >= m_nMPGShiftWorkPieceNo && Machine.MPGShiftUsable)
            {
                nOffset = 1;
            }
        }

        /// <summary>
        /// Three gates in order: the EditWorkPiece action right, which fails without a message; the
        /// parameter enabling workpiece coordinate setting; and the CNC's writable check for the
        /// table index. The last two show a message before returning false.
        /// </summary>
        private bool Checkauthority(int nWorkpieceFrameIndex)
        {
            // Check authority valid.
            if (!AuthoManager.CheckActionValid("EditWorkPiece"))
            {
                return false;
            }

            // Check whether the feature is enable.
            if (!Machine.Param.isSetWorkPieceCoordVisible)
            {// Not allow to edit work piece. Show message.
                ShowMessageBox.Show(ResMap.Lookup("MMI::Machine::WorkPieceDisabled"),
                                 ResMap.Lookup("MMI::Machine::Title"));

                return false;
            }

            if (!isWritableWorkPiece(nWorkpieceFrameIndex))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Machine::SetInhibit"),
                                    ResMap.Lookup("MMI::Machine::Title"));

                return false;
            }

            return true;
        }

        /// <summary>
        /// For the MPG shift row, a frame is assembled from the MPG system variables with axes
        /// outside group 1 set to 0.0; otherwise the stored frame at index − nOffset is returned.
        /// Each caller here writes the result back through the matching branch.
        /// </summary>
        private TWorkpieceFrame GetCurWorkpieceFrame(int nWorkpieceFrameIndex, int nOffset)
        {
            TWorkpieceFrame wf;
            if (nWorkpieceFrameIndex == m_nMPGShiftWorkPieceNo && Machine.MPGShiftUsable)
            {
                wf = new TWorkpieceFrame();
                for (int i = 0; i < 18; i++)
                {
                    if (Machine.Param.AxesGroupOfAxis[i] == 1)
                    {
                        wf.Origin[i] = Convert.ToDouble(Cnc.SystemVar[(int)SysVarStructure.eMPGShift,
                                                                      (int)SysVarStructure.eMPGShift_Start + i]);
                    }
                    else
                    {
                        wf.Origin[i] = 0.0;
                    }
                }
            }
            else
            {
                wf = Cnc.WorkpieceFrame[nWorkpieceFrameIndex - nOffset];
            }

            return wf;
        }


        private bool SetValueIntoWorkpieceFram(ref TWorkpieceFrame wf,
                                               string szInupt,
                                               int nAxisNumber)
        {
            if (szInupt.Length != 0)
            {
                double dInputValue;
                try
                {
                    dInputValue = Convert.ToDouble(szInupt);
                }
                catch
                {
                    return false;
                }
                bool isValueAccept = isValueAcceptable(dInputValue);
                if (!isValueAccept)
                {
                    return false;
                }
                else
                {
                    wf.Origin[nAxisNumber] = dInputValue;
                }
            }

            return true;
        }
        /// <summary>
        /// Determine whether the dInputValue will overflow.
        /// </summary>
        /// <param name="dInputValue"></param>
        /// <returns></returns>
        private bool isValueAcceptable(double dInputValue)
        {
            // Bounds are inclusive and chosen by the current unit system: metric uses
            // InputMinValue to InputMaxValue, inch uses the inch limits. A value equal to a limit
            // is accepted.
            if (Machine.State.isSI_Unit)
            {
                if (dInputValue > Machine.Limit.InputMaxValue
                    || dInputValue < Machine.Limit.InputMinValue)
                {
                    return false;
                }
            }
            else
            {
                if (dInputValue > Machine.Limit.InputInchMaxValue
                    || dInputValue < Machine.Limit.InputInchMinValue)
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Determine whether the workpiece frame i writable.
        /// </summary>
        /// <param name="nCoordSystemFrameIndex">Workpiece frame index.</param>
        /// <returns></returns>
        private bool isWritableWorkPiece(int nCoordSystemFrameIndex)
        {
            // Converts the table index into the CNC's coordinate-system type and workpiece number
            // before asking the CNC. Example with MPG shift: index 0 gives the G52 type, 3 gives
            // the MPG shift type, and 5 gives workpiece 4.
            int nCoordSystemType = GetCoordSystemType(nCoordSystemFrameIndex);
            int nWorkPieceIndex = GetWorkPieceIndex(nCoordSystemFrameIndex);
            return Cnc.IsCoordSysWritable(nCoordSystemType, nWorkPieceIndex);
        }
        /// <summary>
        /// Get Coordinate system type.
        /// </summary>
        /// <param name="nCoordSystemFrameIndex">Workpiece frame index.</param>
        /// <returns></returns>
        private int GetCoordSystemType(int nCoordSystemFrameIndex)
        {
            // The initial 1 is replaced in every branch.
            int nCoordSystemType = 1;
            if (nCoordSystemFrameIndex == 0)
            {
                nCoordSystemType = (int)ECoordSysType.eCS_G52;
            }
            else if (Machine.MPGShiftUsable
                     && nCoordSystemFrameIndex == m_nMPGShiftWorkPieceNo)
            {
                nCoordSystemType = (int)ECoordSysType.eCS_MPGShift;
            }
            else
            {
                nCoordSystemType = (int)ECoordSysType.eCS_WorkPiece;
            }

            return nCoordSystemType;
        }
        /// <summary>
        /// Get WorkPiece index.
        /// </summary>
        /// <param name="nCoordSystemFrameIndex">Workpiece frame index.</param>
        /// <returns></returns>
        private int GetWorkPieceIndex(int nCoordSystemFrameIndex)
        {
            // Only indices after the MPG row are shifted down; index 3 itself stays 3 because
            // GetCoordSystemType already marks it as the MPG shift type.
            int nWorkPieceIndex = nCoordSystemFrameIndex;
            if (Machine.MPGShiftUsable
                && nWorkPieceIndex > m_nMPGShiftWorkPieceNo)
            {
                nWorkPieceIndex--;
            }

            return nWorkPieceIndex;
        }

        /// <summary>
        /// Do the input line modify action when the input line gets the
        /// result.
        /// </summary>
        /// <param name="Scr"></param>
        private void DoScrPopupInputModifyFinish(Scr_PopupInput Scr)
        {
            // Runs when the popup input screen finishes. Authority is checked against the cursor's
            // table index, then the modify type selects the text boxes used: box 1 for absolute or
            // incremental, and boxes 1–3 (from, to, amount) for mass modify. Any other type does
            // nothing.
            int nCurWorkPieceIndex;
            int nOffset;
            GetCurWorkPieceIndexAndOffset(out nCurWorkPieceIndex, out nOffset);
            bool isFlag = Checkauthority(nCurWorkPieceIndex);
            if (isFlag == false)
            {
                return;
            }

            // Do the operation.
            Scr_PopupInput.ModifyType modifyType = Scr.GetModifyType();
            switch (modifyType)
            {
                case Scr_PopupInput.ModifyType.Type_Absolute:
                    DoAbsoluteModify(Scr.GetTxtBoxContent(1));
                    break;
                case Scr_PopupInput.ModifyType.Type_Incremental:
                    DoIncrementalModify(Scr.GetTxtBoxContent(1));
                    break;
                case Scr_PopupInput.ModifyType.Type_MassModify:
                    DoMassModify(Scr.GetTxtBoxContent(1),
                                 Scr.GetTxtBoxContent(2),
                                 Scr.GetTxtBoxContent(3));
                    break;
            }
        }

        private void DoAbsoluteModify(string szModifyValue)
        {
            // Get origin
            int nCurWorkPieceIndex;
            int nOffset;
            // Follows the same path as direct Enter editing, but a rejected value returns silently
            // with nothing written, and the text is parsed without ProcessInputLine. Empty text
            // writes the frame back unchanged.
            GetCurWorkPieceIndexAndOffset(out nCurWorkPieceIndex, out nOffset);
            TWorkpieceFrame wf = GetCurWorkpieceFrame(nCurWorkPieceIndex, nOffset);
            bool isValueAccept = SetValueIntoWorkpieceFram(ref wf, szModifyValue, m_nAxisNumberNow);
            if (!isValueAccept)
            {
                return;
            }

            if (nCurWorkPieceIndex == m_nMPGShiftWorkPieceNo && Machine.MPGShiftUsable)
            {
                Cnc.SystemVar[(int)SysVarStructure.eMPGShift,
                              (int)SysVarStructure.eMPGShift_Start + m_nAxisNumberNow] = wf.Origin[m_nAxisNumberNow];
                Cnc.OPLogPost((ushort)OPMessage.ID.MPGShiftChangeValue, 101/*eOPM_Normal*/);
            }
            else
            {
                Cnc.WorkpieceFrame[nCurWorkPieceIndex - nOffset] = wf;
            }

            m_ocbWorkPiece.ComponentProperty["" + m_szInputFieldName + ".Value"] = wf.Origin[m_nAxisNumberNow].ToString("0.00000");
        }

        private void DoIncrementalModify(string szModifyValue)
        {
            double dModifyValue = 0.0;
            try
            {
                // A parse failure returns without any change.
                dModifyValue = Convert.ToDouble(szModifyValue);
            }
            catch
            {
                return ;
            }

            // The limits are checked on the increment itself, not on the resulting origin.
            // Example: an origin of 10 plus 2.5 gives 12.5.
            bool isValueAccept = isValueAcceptable(dModifyValue);
            if (!isValueAccept)
            {
                return;
            }

            int nCurWorkPieceIndex;
            int nOffset;
            GetCurWorkPieceIndexAndOffset(out nCurWorkPieceIndex, out nOffset);
            TWorkpieceFrame wf = GetCurWorkpieceFrame(nCurWorkPieceIndex, nOffset);
            wf.Origin[m_nAxisNumberNow] += dModifyValue;

            if (nCurWorkPieceIndex == m_nMPGShiftWorkPieceNo && Machine.MPGShiftUsable)
            {
                Cnc.SystemVar[(int)SysVarStructure.eMPGShift,
                              (int)SysVarStructure.eMPGShift_Start + m_nAxisNumberNow] = wf.Origin[m_nAxisNumberNow];
                Cnc.OPLogPost((ushort)OPMessage.ID.MPGShiftChangeValue, 101/*eOPM_Normal*/);
            }
            else
            {
                Cnc.WorkpieceFrame[nCurWorkPieceIndex - nOffset] = wf;
            }

            m_ocbWorkPiece.ComponentProperty["" + m_szInputFieldName + ".Value"] = wf.Origin[m_nAxisNumberNow].ToString("0.00000");
        }

        private void DoMassModify(string szFrom, string szEnd, string szModifyValue)
        {
            int from;
            int end;
            double nModifyValue;
            try
            {
                // from and end are 1-based CNC axis numbers used as Origin[i − 1], not screen
                // slots; any parse failure returns without change.
                from = Convert.ToInt32(szFrom);
                end = Convert.ToInt32(szEnd);
                nModifyValue = Convert.ToDouble(szModifyValue);
            }
            catch
            {
                return ;
            }

            bool isValueAccept = isValueAcceptable(nModifyValue);
            if (!isValueAccept)
            {
                return;
            }

            int nCurWorkPieceIndex;
            int nOffset;
            GetCurWorkPieceIndexAndOffset(out nCurWorkPieceIndex, out nOffset);
            TWorkpieceFrame wf = GetCurWorkpieceFrame(nCurWorkPieceIndex, nOffset);

            // The range is clamped to 1–18, so from 0 and end 25 affect all 18 axes. When from is
            // greater than end nothing is added, though the frame is still written back.
            from = from > 1 ? from : 1;
            end = end < 18 ? end : 18;

            if (nCurWorkPieceIndex == m_nMPGShiftWorkPieceNo && Machine.MPGShiftUsable)
            {
                // In the MPG row, every axis in range is written and logged once per axis,
                // including axes outside group 1.
                for (int i = from; i <= end; i++)
                {
                    wf.Origin[i - 1] += nModifyValue;
                    Cnc.SystemVar[(int)SysVarStructure.eMPGShift,
                                  (int)SysVarStructure.eMPGShift_Start + i - 1] = wf.Origin[i - 1];
                    Cnc.OPLogPost((ushort)OPMessage.ID.MPGShiftChangeValue, 101/*eOPM_Normal*/);
                }
            }
            else
            {
                for (int i = from; i <= end; i++)
                {
                    // The whole frame is written once after all additions; the focused cell is not
                    // updated here and shows the new value on the next timer refresh.
                    wf.Origin[i - 1] += nModifyValue;
                }
                Cnc.WorkpieceFrame[nCurWorkPieceIndex - nOffset] = wf;
            }
        }

        private void ClearCurrentWorkPieceTable(object sender, EventArgs e)
        {
            // Only a No answer stops here; any other result proceeds. Confirmation comes before
            // the authority check, so the rights and writable messages appear after the user
            // agrees.
            DialogResult result = ShowMessageBox.Show(ResMap.Lookup("MMI::Message::ClearCurrentWorkPieceTable"),
                                                     "ClearCurrentWorkPieceTable",
                                                      Frm_MMIMessageBox.InputButton.YesNo);

            if (result == DialogResult.No)
            {
                return;
            }


            int nCurWorkPieceIndex;
            int nOffset;
            GetCurWorkPieceIndexAndOffset(out nCurWorkPieceIndex, out nOffset);
            if (!Checkauthority(nCurWorkPieceIndex))
            {
                m_ocbWorkPiece.Focus();
                return;
            }
            // A newly constructed frame replaces the selected frame; for the MPG row, each of the
            // 18 system variables is set from it and logged per axis.
            TWorkpieceFrame wf = new TWorkpieceFrame();

            if (nCurWorkPieceIndex == m_nMPGShiftWorkPieceNo && Machine.MPGShiftUsable)
            {
                for (int i = 1; i <= 18; i++)
                {
                    Cnc.SystemVar[(int)SysVarStructure.eMPGShift,
                                  (int)SysVarStructure.eMPGShift_Start + i - 1] = wf.Origin[i - 1];
                    Cnc.OPLogPost((ushort)OPMessage.ID.MPGShiftChangeValue, 101/*eOPM_Normal*/);
                }
            }
            else
            {
                Cnc.WorkpieceFrame[nCurWorkPieceIndex - nOffset] = wf;
            }
        }


        /// <summary>
        /// Only validates: the parsed number is discarded, and non-numeric text sets
        /// m_szInputLineValue to empty. Every caller here passes that field itself, so such input
        /// becomes an empty string that the callers treat as no value.
        /// </summary>
        private void ProcessInputLine(string Value)
        {
            try
            {
                double mm = Convert.ToDouble(Value);
            }
            catch
            {
                m_szInputLineValue = "";
            }
        }
        #endregion
    }
}
