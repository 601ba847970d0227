/*
 * Runs the simulation screen of a CNC operator interface. It builds a view that draws the NC
 * program's path, a coordinate panel, a program text view and an alarm list, and lays them out
 * using the screen's stretch factor. While the screen is shown, a 100 ms timer moves the program
 * cursor to the simulated line and refreshes the axis positions and the header line. Each tick
 * also calls SetSimuParamAndPlay, which restarts the simulation only when the edited program's
 * path, its write time, or a set of polled registry and state values differs from what was last
 * used. Menu actions step, undo, continue, zoom, reset or abort the simulation, and events from
 * the view rebuild the alarm list, show the drawn extents and set the undo button after a step.
 * Hiding the screen stops the timer, the simulation and refreshing, and only On_Show starts them
 * again.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Classname: 模擬畫面.
    /// 
    /// Description: Simulation
    /// </summary>
    class Scr_Simu : ScreenBase
    {
        /// <summary>
        /// Header label at the top left; after a run completes it shows the drawn extents as max
        /// and min pairs for each axis.
        /// </summary>
        private OCLabel m_oclMargin;
        /// <summary>
        /// Header label at the top right that shows the program path, the axis group when groups
        /// are enabled, and the current line; every timer tick rewrites it.
        /// </summary>
        private OCLabel m_oclSimuLineData;
        private OCLabel m_oclAlarmTitle;
        /// <summary>
        /// The drawing view that runs the simulation; its LineNo, GroupID, Position and AxisName
        /// feed the display updates made on each tick.
        /// </summary>
        private OCSimuView m_ocsSimu;
        /// <summary>
        /// Coordinate panel built from an XML page; its components are reached by string keys such
        /// as "Coord_Simulation_CBDefAxis1.Visible".
        /// </summary>
        private OCBrowser m_ocbSimuCoord;

        /// <summary>
        /// Program text view whose LineNo is moved on each tick to follow the simulation.
        /// </summary>
        private OCText m_octSimuProg;
        private ListBox m_lstboxSimuAlarm;

        /// <summary>
        /// Enabled only between On_Show and On_Hide; each tick polls the view and may reload the
        /// simulation.
        /// </summary>
        private System.Windows.Forms.Timer m_tmr100ms;
        //
        private static readonly int MAX_SIMUSETTINGITEM = 15;
        /// <summary>
        /// Write time of the program, recorded just before the last Play; isSimuProgramModified
        /// compares the file's current time against it.
        /// </summary>
        private DateTime m_SimuLastWriteTime;
        /// <summary>
        /// Offset of the loaded axis group within the whole program file. The tick adds it to the
        /// view's line only for group 1, and only the axis-group branch of updateProgram writes it.
        /// </summary>
        private int m_nSimuStartLineNo;
        /// <summary>
        /// Set by DoStep and UndoStep so that the next OnDrawEnd updates the undo button once and
        /// then clears the flag.
        /// </summary>
        private bool m_bCheckUndoBtnState;
        /// <summary>
        /// Registry indices that GetSimuSetting polls; a change in any of them makes the simulation
        /// reload. The list order decides which snapshot slot each value fills.
        /// </summary>
        readonly int[] m_nLRegListArray = new int[] 
        { 
				/* [01]模擬區塊顯示座標範圍_MIN_X	*/ 4000,
				/* [02]模擬區塊顯示座標範圍_MIN_Y	*/ 4001,
				/* [03]模擬區塊顯示座標範圍_MIN_Z	*/ 4002,
				/* [04]模擬區塊顯示座標範圍_MAX_X	*/ 4003,

				/* [05]模擬區塊顯示座標範圍_MIN_X	*/ 4008,

				/* [06]模擬區塊座標範圍_左下角(MinX)	*/ 4030,
				/* [07]模擬區塊座標範圍_左下角(MinY)	*/ 4031,
				/* [08]模擬區塊座標範圍_左下角(MinZ)	*/ 4032,
				/* [09]模擬區塊座標範圍_右上角(MaxX)	*/ 4033,
				/* [10]模擬區塊座標範圍_右上角(MaxY)	*/ 4034,
				/* [11]模擬區塊座標範圍_右上角(MaxZ)	*/ 4035,

				/* [12]模擬區塊座標範圍_左下角(MinX)	*/ 4036,
				/* [13]模擬區塊座標範圍_左下角(MinY)	*/ 4037,
				/* [14]模擬區塊座標範圍_左下角(MinZ)	*/ 4038
		};
        /// <summary>
        /// Snapshot of the last settings seen. On_Init fills it first, and isSimuSettingChange
        /// overwrites it when it finds a difference.
        /// </summary>
        int[] m_nSimuSettingValBakArray = new int[MAX_SIMUSETTINGITEM];
        /// <summary>
        /// 構造函數
        /// </summary>
        public Scr_Simu()
        {
            // CreateScreen only sets the size, name and actions; the child controls are created
            // later, in On_Init.
            CreateScreen();
        }

        /// <summary>
        /// Undoes what On_Show set up. With the timer off, no tick calls SetSimuParamAndPlay, so
        /// playback cannot be restarted while the screen is hidden.
        /// </summary>
        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            // Unregister for update events when hiding the screen
            m_ocbSimuCoord.UnRegisterPageUpdateInfo();

            // Stop Timer
            m_tmr100ms.Enabled = false;

            // Stop Simulation.
            m_ocsSimu.Abort();

            // Stop component to refresh
            m_ocbSimuCoord.RefreshEnabled = false;
            m_ocsSimu.RefreshEnabled = false;
        }

        protected internal override void SetChildFocus()
        {
            // Force the keyboard focus to go to the OCSimuView (child) component
            //   of this screen
            m_ocsSimu.Focus();
        }

        /// <summary>
        /// Creates and sets up all child components of the screen
        /// </summary>
        protected override void On_Init()
        {
            // All child controls are created before any property is set, so the setup below and
            // the OnResize call can reach each one.
            m_oclMargin = new OCLabel();
            m_oclSimuLineData = new OCLabel();
            m_oclAlarmTitle = new OCLabel();
            m_ocsSimu = new OCSimuView();
            m_ocbSimuCoord = new OCBrowser();
            m_octSimuProg = new OCText();
            m_lstboxSimuAlarm = new ListBox();
            m_tmr100ms = new System.Windows.Forms.Timer();

            // 
            // m_oclMargin
            // 
            m_oclMargin.BorderStyle = BorderStyle.Fixed3D;
            m_oclMargin.Font = new Font(MMIConfig.DefAppFontType, 10 * (float)MMIConfig.ScreenStretch, FontStyle.Regular);

            // 
            // m_oclSimuLineData
            // 
            m_oclSimuLineData.BorderStyle = BorderStyle.Fixed3D;
            m_oclSimuLineData.Font = new Font(MMIConfig.DefAppFontType, 12 * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            m_oclSimuLineData.Font = new Font(MMIConfig.DefAppFontType, 10 * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            // 
            // m_ocsSimu
            // 
            m_ocsSimu.BorderStyle = BorderStyle.Fixed3D;
            // These view events drive the rest of the screen: OnComplete fills the extents label,
            // OnAlarm rebuilds the alarm list, and OnDrawEnd sets the undo button.
            m_ocsSimu.OnComplete += new EventHandler(Smu_Simulation_OnComplete);
            m_ocsSimu.OnAlarm += new EventHandler(Smu_Simulation_OnAlarm);
            m_ocsSimu.OnDrawEnd += new EventHandler(Smu_Simulation_OnDrawEnd);
            // Refreshing stays off until On_Show turns it on, and On_Hide turns it off again.
            m_ocsSimu.RefreshEnabled = false;
            m_ocsSimu.BackColor = MMIConfig.SimulationBackColor;

            // 
            // m_ocbSimuCoord
            //
            AddBrowserControlIntoScreen(m_ocbSimuCoord);
            m_ocbSimuCoord.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbSimuCoord.BorderStyle = BorderStyle.Fixed3D;
            m_ocbSimuCoord.RefreshEnabled = false;
            m_ocbSimuCoord.XmlDefaultSize = new Size(296, 223);
            // 
            // m_octSimuProg
            // 
            m_octSimuProg.Font = new Font(MMIConfig.ProgFontType, MMIConfig.ScrParam_ProgFontSize * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            m_octSimuProg.BorderStyle = BorderStyle.Fixed3D;
            m_octSimuProg.BackColor = MMIConfig.Simu_SimuProgBackColor;
            m_octSimuProg.ForeColor = MMIConfig.Simu_SimuProgForeColor;

            // 
            // m_lstboxSimuAlarm
            // 
            m_lstboxSimuAlarm.Location = new System.Drawing.Point(0, this.Height - 80);
            // This position and size are only provisional; the OnResize call below replaces them
            // with values scaled by the stretch factor.
            m_lstboxSimuAlarm.Size = new System.Drawing.Size(((this.Width * 2) / 3) - 30, 80);
            m_lstboxSimuAlarm.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12 * (float)MMIConfig.ScreenStretch, System.Drawing.FontStyle.Regular);
            m_lstboxSimuAlarm.BackColor = MMIConfig.Simu_SimuAlarmBackColor;
            m_lstboxSimuAlarm.ForeColor = MMIConfig.Simu_SimuAlarmForeColor;

            // 
            // m_tmr100ms
            // 
            m_tmr100ms.Enabled = false;
            // Fires every 100 ms, but stays disabled until On_Show.
            m_tmr100ms.Interval = 100;
            m_tmr100ms.Tick += new System.EventHandler(this.tmr_100ms_Tick);

            // Scr_Simu
            // 
            this.Controls.Add(this.m_ocsSimu);

            this.Controls.Add(this.m_octSimuProg);
            
            this.Controls.Add(this.m_lstboxSimuAlarm);
            this.Controls.Add(this.m_oclMargin);
            this.Controls.Add(this.m_oclSimuLineData);
            this.Controls.Add(this.m_oclAlarmTitle);

            // Runs the layout now that every control exists; the null argument is only passed on
            // to the base class.
            this.OnResize(null);

            // Loads the coordinate page; UpdateSimuCoord later sets properties on the components
            // this page defines.
            m_ocbSimuCoord.LoadPage(Paths.Res.RePath("Screen\\Simu\\Brw_Simu_Main.xml"), true);

            // Takes the first settings snapshot, so isSimuSettingChange reports only changes made
            // after the screen was created.
            m_nSimuSettingValBakArray = GetSimuSetting();
        }

        protected override void On_Show()
        {
            m_ocbSimuCoord.RegisterPageUpdateInfo();

            // Starts the 100 ms polling; from now on, each tick may reload the simulation.
            m_tmr100ms.Enabled = true;

            
            m_oclAlarmTitle.Text = ResMap.Lookup("MMI::Simu::AlarmList");

            // Refresh component
            m_ocbSimuCoord.RefreshEnabled = true;
            m_ocsSimu.RefreshEnabled = true;

            // Loads and plays the program at once if a reload check finds a difference, instead of
            // waiting for the first tick.
            SetSimuParamAndPlay();

            // Undo starts out disabled; only OnDrawEnd, after a step or an undo, can enable it.
            SetFenuButton("UndoStep", EBtn.Disable);
        }

        /// <summary>
        /// Layout the components when the screen is resized.
        /// </summary>
        /// <remarks>
        /// Called whenever the screen is resized
        /// </remarks>
        protected override void OnResize(EventArgs e)
        {
            // Get the client area of the screen excluding the title bar
            Rectangle rcClient = GetClientRect();


            // Layout the margin line
            if (m_oclMargin != null)
            {
                // Every control is checked for null because the layout can run before On_Init has
                // created them, for instance when CreateScreen sets ClientSize. In the header row,
                // the margin label takes the width minus 200 scaled pixels and the line label
                // takes the last 200.
                m_oclMargin.Location = new System.Drawing.Point(rcClient.X, rcClient.Y);
                m_oclMargin.Size = new System.Drawing.Size(rcClient.Width - (int)(200 * MMIConfig.ScreenStretch), (int)(20 * MMIConfig.ScreenStretch));
            }

            // Layout the label of current section point and line number
            if (m_oclSimuLineData != null)
            {
                m_oclSimuLineData.Location = new System.Drawing.Point(rcClient.Width - (int)(200 * MMIConfig.ScreenStretch), rcClient.Y);
                m_oclSimuLineData.Size = ReLayout.Size(200, 20);
            }

            // Layout the alarm history
            if (m_oclAlarmTitle != null)
            {
                m_oclAlarmTitle.Location = new System.Drawing.Point(rcClient.X, rcClient.Height - (int)(107 * MMIConfig.ScreenStretch));
                m_oclAlarmTitle.Size = ReLayout.Size(200, 20);
            }


            // Layout the simulation view
            if (m_ocsSimu != null)
            {
                m_ocsSimu.Location = new System.Drawing.Point(rcClient.X, rcClient.Y + (int)(20 * MMIConfig.ScreenStretch));
                // Example with stretch 1 and a client area of 900 by 500: the view starts 20
                // pixels down and is 900*2/3-30 = 570 wide and 500-130 = 370 high, which leaves
                // the bottom for the alarm title and list.
                m_ocsSimu.Size = new System.Drawing.Size((rcClient.Width * 2 / 3) - (int)(30 * MMIConfig.ScreenStretch), rcClient.Height - (int)(130 * MMIConfig.ScreenStretch));
            }

            // Layout the information list component.
            if (m_ocbSimuCoord != null)
            {
                // The right column starts where the view ends (x = 570 in the same example) and is
                // 900/3+30 = 330 wide; the coordinate panel takes the upper half, (500-24)/2 = 238
                // high.
                m_ocbSimuCoord.Location = new System.Drawing.Point((rcClient.Width * 2 / 3) - (int)(30 * MMIConfig.ScreenStretch), rcClient.Y + (int)(20 * MMIConfig.ScreenStretch));
                m_ocbSimuCoord.Size = new System.Drawing.Size((rcClient.Width / 3) + (int)(30 * MMIConfig.ScreenStretch), (rcClient.Height - (int)(24 * MMIConfig.ScreenStretch)) / 2);
            }

            if (m_octSimuProg != null)
            {

                // The program view fills the lower half of the right column, one scaled pixel to
                // the right of the panel; in the example it sits at x = 571, y = 20+(500-20)/2 =
                // 260, with a size of 329 by 240.
                m_octSimuProg.Location = new System.Drawing.Point((rcClient.Width * 2 / 3) - (int)(29 * MMIConfig.ScreenStretch), (int)(20 * MMIConfig.ScreenStretch) + (rcClient.Height - (int)(20 * MMIConfig.ScreenStretch)) / 2);
                m_octSimuProg.Size = new System.Drawing.Size(rcClient.Width / 3 + (int)(29 * MMIConfig.ScreenStretch), (rcClient.Height - (int)(20 * MMIConfig.ScreenStretch)) / 2);
            }

            // Layout the alarm message component
            if (m_lstboxSimuAlarm != null)
            {
                // The alarm list sits 90 scaled pixels above the client bottom, below the alarm
                // title placed 107 above it, and has the same width as the simulation view.
                m_lstboxSimuAlarm.Location = new System.Drawing.Point(rcClient.X, rcClient.Height - (int)(90 * MMIConfig.ScreenStretch));
                m_lstboxSimuAlarm.Size = new System.Drawing.Size(((rcClient.Width * 2) / 3) - (int)(30 * MMIConfig.ScreenStretch), (int)(90 * MMIConfig.ScreenStretch));
            }
            base.OnResize(e);
        }

        /// <summary>
        /// Perform creation of all contained components of the screen,
        /// plus set basic information about the screen
        /// </summary>
        private void CreateScreen()
        {
            // Setting the client size can trigger OnResize here, before On_Init has created any
            // child control.
            this.ClientSize = ReLayout.Size(724, 410);

            // Set the name of the screen. Also used to find context sensative
            // help files.
            ScreenName = "Simu";

            // Add all the actions (Cause 'callback functions' to be called) that
            // this screen might need.
            AddAction("ShowMenuSimulation", this.SwitchSimuScr);
            // Each action name is bound to a handler below; step, undo, continue, zoom, reset and
            // abort all act on m_ocsSimu.
            AddAction("DoStep", DoStep);
            AddAction("UndoStep", UndoStep);
            AddAction("DoContinue", DoContinue);
            AddAction("DoZoom", DoZoom);
            AddAction("DoReset", DoReset);
            AddAction("DoAbort", DoAbort);

            // Set help file path ex: "screens/ScreenName_help.rtf'
            m_szHelpFile = ScreenName;

        }

        private void SwitchSimuScr(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
        }

        /// <summary>
        /// Once per step. Call OCSimuView.Step to draw the next section
        /// of the NC-program.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DoStep(object sender, EventArgs e)
        {
            if (m_ocsSimu != null)
            {
                m_ocsSimu.Step();
                // Asks OnDrawEnd to set the undo button once the stepped section has been drawn.
                m_bCheckUndoBtnState = true;
            }

        }

        /// <summary>
        /// Once per undo. Call OCSimuView.UndoStep to draw the last section
        /// of the NC-program.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UndoStep(object sender, EventArgs e)
        {
            if (m_ocsSimu != null)
            {
                m_ocsSimu.UndoStep();
                // As in DoStep, the undo button is checked again after the next draw.
                m_bCheckUndoBtnState = true;
            }
        }

        /// <summary>
        /// Continues Simulation from currently paused state.    
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DoContinue(object sender, EventArgs e)
        {
            if (m_ocsSimu != null)
            {
                // The unit mode is read again before playing. Unlike SetSimuParamAndPlay, this
                // path calls Play without a margin and without reloading the program.
                if (Cnc.State[13] == 0) // mm/inch
                {
                    m_ocsSimu.GridUnitMode = OCSimuView.EGridUnitMode.M;
                }
                else
                {
                    m_ocsSimu.GridUnitMode = OCSimuView.EGridUnitMode.Inch;
                }
                m_ocsSimu.Play();

                //馬桶功能圖片 Disable
                SetFenuButton("UndoStep", EBtn.Disable);
            }
        }

        /// <summary>
        /// Once per zoom, toggles zooming
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DoZoom(object sender, EventArgs e)
        {
            if (m_ocsSimu != null)
            {
                // After zooming, undo stays disabled until a later step or undo enables it again
                // through OnDrawEnd.
                m_ocsSimu.ToggleZoomFrame();

                //馬桶功能圖片 Disable
                SetFenuButton("UndoStep", EBtn.Disable);
            }
        }

        /// <summary>
        /// Once per reset, cancels zooming
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DoReset(object sender, EventArgs e)
        {
            if (m_ocsSimu != null)
            {
                m_ocsSimu.CancelZoom();

                //馬桶功能圖片 Disable
                SetFenuButton("UndoStep", EBtn.Disable);
            }
        }

        /// <summary>
        /// Called in response to pressing the abort button 
        /// to abort simulation.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DoAbort(object sender, EventArgs e)
        {
            if (m_ocsSimu != null)
            {
                // Abort leaves the undo button as it is and keeps the timer running, so a later
                // tick replays the program if a reload check finds a difference.
                m_ocsSimu.Abort();
            }
        }


        /// <summary>
        /// Once per 100ms. Display current location and line of the simulation.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tmr_100ms_Tick(object sender, EventArgs e)
        {
            int line_number = m_ocsSimu.LineNo - 1;
            if (line_number < 0)
                line_number = 0;
            if (m_ocsSimu.GroupID == 1)
            {
                m_octSimuProg.LineNo = line_number + m_nSimuStartLineNo;
            }
            else
            {
                m_octSimuProg.LineNo = line_number;
            }
            UpdateSimuCoord();
            // After "L" the header shows the raw view line, not the adjusted one; the path is cut
            // down by SimuProgRepath.
            if (Machine.isEnableAxesGroup)
                m_oclSimuLineData.Text = " :" + SimuProgRepath() + ",$" + m_ocsSimu.GroupID + " L" + m_ocsSimu.LineNo;
            else
                m_oclSimuLineData.Text = " :" + SimuProgRepath() + " L" + m_ocsSimu.LineNo;
            // Runs on every tick, but returns at once unless isSimuNeedReload finds that the
            // program path, the write time or a polled setting has changed.
            SetSimuParamAndPlay();
        }

        /// <summary>
        /// Update position of each axis in simulation coordinate.
        /// </summary>
        private void UpdateSimuCoord()
        {
            // Refreshes the spindle status first, so SetSimuAxisPos reads current values from
            // Off_StatusInAxisID.
            Machine.Spindle.Off_StatusUpdate();
            string[] szAxisNameLbl;
            int[] nPosLbl;
            GetDisplayOrder(out szAxisNameLbl, out nPosLbl);
            // There are six label slots. GetDisplayOrder leaves the unused trailing slots null,
            // and for those slots both the axis name and its value are hidden.
            for (int i = 0; i < szAxisNameLbl.Length; i++)
            {
                if (string.IsNullOrEmpty(szAxisNameLbl[i]))
                {
                    m_ocbSimuCoord.ComponentProperty["Coord_Simulation_CBDefAxis" + (i + 1).ToString() + ".Visible"] = "false";
                    m_ocbSimuCoord.ComponentProperty["Coord_Simulation_CBDefDsp" + (i + 1).ToString() + ".Visible"] = "false";
                    continue;
                }
                m_ocbSimuCoord.ComponentProperty["Coord_Simulation_CBDefAxis" + (i + 1).ToString() + ".Visible"] = "true";
                m_ocbSimuCoord.ComponentProperty["Coord_Simulation_CBDefDsp" + (i + 1).ToString() + ".Visible"] = "true";
                m_ocbSimuCoord.ComponentProperty["Coord_Simulation_CBDefAxis" + (i + 1).ToString() + ".Caption"] = szAxisNameLbl[i];
                SetSimuAxisPos(i + 1, nPosLbl[i], szAxisNameLbl[i]);
            }
        }

        /// <summary>
        /// Get display order of axis position and name
        /// </summary>
        /// <param name="szAxisNameLbl"></param>
        /// <param name="nPosLbl"></param>
        private void GetDisplayOrder(out string[] szAxisNameLbl, out int[] nPosLbl)
        {
            //取得目前的軸名稱順序
            string[] szAxisName = new string[6] { m_ocsSimu.AxisName[0], m_ocsSimu.AxisName[1], m_ocsSimu.AxisName[2], m_ocsSimu.AxisName[3], m_ocsSimu.AxisName[4], m_ocsSimu.AxisName[5] };
            // Copies the first six names and the raw integer positions from the view, so the view
            // must provide at least six of each.
            int[] nPos = new int[6] { m_ocsSimu.Position[0], m_ocsSimu.Position[1], m_ocsSimu.Position[2], m_ocsSimu.Position[3], m_ocsSimu.Position[4], m_ocsSimu.Position[5] };

            //Swap Axis Name if Mill or Lathe
            if (Machine.isLathe)
            {  //Lathe
                // On a lathe, slots 1 and 2 are swapped, names and positions together, which
                // reverses the order of that pair on the display.
                string szTempAName;
                int nTempPos;
                szTempAName = szAxisName[1];
                szAxisName[1] = szAxisName[2];
                szAxisName[2] = szTempAName;
                nTempPos = nPos[1];
                nPos[1] = nPos[2];
                nPos[2] = nTempPos;
            }

            // Compacts the list: non-empty names move to the front in their order and the rest
            // stay null. Example: lathe names X, Y, Z, "", "", "" become X, Z, Y after the swap,
            // filling labels 1 to 3 and leaving 4 to 6 null.
            szAxisNameLbl = new string[6];
            nPosLbl = new int[6];
            int j = 0;
            for (int i = 0; i < szAxisName.Length; i++)
            {
                // Only "" is skipped here; a null name would be copied over and then hidden by the
                // IsNullOrEmpty check in UpdateSimuCoord.
                if (szAxisName[i] == "")
                    continue;
                szAxisNameLbl[j] = szAxisName[i];
                nPosLbl[j] = nPos[i];
                j++;
            }
        }

        /// <summary>
        /// Update simulation position with position 
        /// </summary>
        /// <param name="nIndex">index of label</param>
        /// <param name="nPos"></param>
        /// <param name="szAxisName"></param>
        private void SetSimuAxisPos(int nIndex, int nPos, string szAxisName)
        {
            double nshowPos = 0;

            // The axis ID is one-based and selects state entry 260 + ID, which holds that axis's
            // number of decimal places.
            int nAxisID = Machine.Axis.GetID(szAxisName) + 1;
            int nAxisDecPoint = Cnc.State[260 + nAxisID];
            // A running spindle axis shows its position only when that display is enabled
            if (Machine.Axis.isSpindleAxis(nAxisID) && false == Machine.Spindle.Off_StatusInAxisID[nAxisID] && false == Machine.Param.isSpindlePosDisplay)
            {
                nshowPos = 0;
            }
            else
            {
                // Raw positions are integers scaled by 10 to the power of the decimals: 12345 with
                // 3 decimals becomes 12.345.
                nshowPos = (double)nPos / (Math.Pow(10, nAxisDecPoint));
            }
            // For 2 to 5 decimals the caption uses exactly that many; any other count, including
            // 0, 1 or more than 5, is shown with three. Example: 150 with 2 decimals gives "1.50".
            switch (nAxisDecPoint)
            {
                case 2:
                    m_ocbSimuCoord.ComponentProperty["Coord_Simulation_CBDefDsp" + nIndex.ToString() + ".Caption"] = nshowPos.ToString("0.00");
                    break;
                case 3:
                    m_ocbSimuCoord.ComponentProperty["Coord_Simulation_CBDefDsp" + nIndex.ToString() + ".Caption"] = nshowPos.ToString("0.000");
                    break;
                case 4:
                    m_ocbSimuCoord.ComponentProperty["Coord_Simulation_CBDefDsp" + nIndex.ToString() + ".Caption"] = nshowPos.ToString("0.0000");
                    break;
                case 5:
                    m_ocbSimuCoord.ComponentProperty["Coord_Simulation_CBDefDsp" + nIndex.ToString() + ".Caption"] = nshowPos.ToString("0.00000");
                    break;
                default:
                    m_ocbSimuCoord.ComponentProperty["Coord_Simulation_CBDefDsp" + nIndex.ToString() + ".Caption"] = nshowPos.ToString("0.000");
                    break;
            }
        }

        /// <summary>
        /// Task when simulation alarm happens.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Smu_Simulation_OnAlarm(object sender, EventArgs e)
        {
            // Each alarm rebuilds the whole list from the view's alarm history.
            RefreshSimulationAlarm();
        }

        /// <summary>
        /// Task when simulation complete.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Smu_Simulation_OnComplete(object sender, EventArgs e)
        {
            // The extents are shown as (max, min) for each axis, taken from the view's
            // ObjectMargin once the run completes.
            m_oclMargin.Text = "X=(" + m_ocsSimu.ObjectMargin.Xmax.ToString() + ", " + m_ocsSimu.ObjectMargin.Xmin.ToString() + ") Y=(" + m_ocsSimu.ObjectMargin.Ymax.ToString() + ", " + m_ocsSimu.ObjectMargin.Ymin.ToString() + ") Z=(" + m_ocsSimu.ObjectMargin.Zmax.ToString() + ", " + m_ocsSimu.ObjectMargin.Zmin.ToString() + ")";
        }

        /// <summary>
        /// Task when draw end.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Smu_Simulation_OnDrawEnd(object sender, EventArgs e)
        {
            // Skips draws that do not follow a step or an undo, so plain playback leaves the undo
            // button unchanged.
            if (false == m_bCheckUndoBtnState)
                return;
            if (m_ocsSimu.bUndoEnable)
            {//馬桶功能圖片 Enable
                SetFenuButton("UndoStep", EBtn.Enable);
            }
            else
            {//馬桶功能圖片 Disable
                SetFenuButton("UndoStep", EBtn.Disable);
            }
            // Cleared so that only the first draw after each step or undo sets the button.
            m_bCheckUndoBtnState = false;
        }

        /// <summary>
        /// Set simulation parameter before simulation begin.
        /// </summary>
        private void SetSimuParamAndPlay()
        {
            // Everything below is skipped when nothing relevant has changed, so the call on every
            // tick costs only these checks.
            if (false == isSimuNeedReload())
                return;

            //Stop Simulation.
            m_ocsSimu.Abort();

            // Built the same way as the path in isSimuProgramChanged and isSimuProgramModified, so
            // those checks compare against this string.
            string szProgramName = Paths.CncDir.CurEditNC + "\\" + Cnc.EditProgramName;

            // Edit area synchronize
            int nSimuGroupID;       //record which G Group file is loading
            int nSimuStartLineNo;   //record the G Group file start no
            // The program view and the simulation get the same group and start line; if an
            // exception is caught, updateProgram shows a message and leaves the defaults.
            updateProgram(szProgramName, out nSimuGroupID, out nSimuStartLineNo);

            // Set Simulation data
            m_lstboxSimuAlarm.Items.Clear();
            m_octSimuProg.OpMode = OCText.EOpMode.EOPMODE_NCEDIT;
            m_ocsSimu.StartLineNumber = nSimuStartLineNo;
            ComponentApi.SetSimulationInfo(m_ocsSimu, OCSimuView.EOpMode.EOPMODE_SIMULATION, szProgramName, nSimuGroupID);

            // NC Simulation Range.
            OCSimuView.TObjectMargin tNewMargin = new OCSimuView.TObjectMargin();

            // The margin comes from registry entries 4033 to 4038. These are also among the polled
            // settings, so editing them forces a reload that applies the new margin.
            tNewMargin.Xmin = Convert.ToDouble(Cnc.RegistryVar[4033]);
            tNewMargin.Ymin = Convert.ToDouble(Cnc.RegistryVar[4034]);
            tNewMargin.Zmin = Convert.ToDouble(Cnc.RegistryVar[4035]);
            tNewMargin.Xmax = Convert.ToDouble(Cnc.RegistryVar[4036]);
            tNewMargin.Ymax = Convert.ToDouble(Cnc.RegistryVar[4037]);
            tNewMargin.Zmax = Convert.ToDouble(Cnc.RegistryVar[4038]);

            // Draw Range.
            SetSimuDrawRange();

            // Mm / Inch
            if (Cnc.State[13] == 0) // mm/inch
            {
                m_ocsSimu.GridUnitMode = OCSimuView.EGridUnitMode.M;
            }
            else
            {
                m_ocsSimu.GridUnitMode = OCSimuView.EGridUnitMode.Inch;
            }

            // The write time is taken for the view's MainProgram. When that equals the edit path,
            // isSimuProgramModified compares times of the same file.
            m_SimuLastWriteTime = GetProgramModifiedTime(m_ocsSimu.MainProgram);
            // Play receives the new margin here, unlike in DoContinue.
            m_ocsSimu.Play(tNewMargin);

        }

        private void updateProgram(string szSimuProgName, out int nSimuGroupID, out int nSimuStartLineNo)
        {
            // These defaults (group 1, start 0) hold when axis groups are off, when no group
            // matches the editor focus, or when an exception is caught.
            nSimuGroupID = 1;
            nSimuStartLineNo = 0;
            try
            {
                if (Machine.isEnableAxesGroup)
                {
                    // Loads only the part of the file that belongs to the focused group: group 1
                    // runs from "BOF" to "$2", the last group from its "$n" to "EOF", and any
                    // other from "$i" to "$(i+1)". Example with three groups and focus 2: "$2" to
                    // "$3".
                    for (int i = 1; i <= Machine.AxesGroup.CurrGpNum; i++)
                    {
                        if (ScreenVar.ScrTxEditorFocus == i)
                        {
                            //Show Axis Group 1 Program
                            if (i == 1)
                            {
                                m_octSimuProg.LoadFile(szSimuProgName, "BOF", "$2");
                            }
                            else if (i == Machine.AxesGroup.CurrGpNum)
                            {
                                m_octSimuProg.LoadFile(szSimuProgName, "$" + i.ToString(), "EOF");
                            }
                            else
                            {
                                m_octSimuProg.LoadFile(szSimuProgName, "$" + i.ToString(), "$" + (i + 1).ToString());
                            }
                            nSimuStartLineNo = MMICommon.Tools.NcFile.GetAxisGroupStartLineNo(szSimuProgName, "$" + i.ToString());
                            nSimuGroupID = i;
                            break;
                        }
                    }
                    // Get Axis Group File Start LineNo
                    if (nSimuStartLineNo >= 0)
                    {
                        // A negative start line is stored as 0 in the field, but the out value
                        // keeps it before the +1 below. Example: start 120 stores 120 and returns
                        // 121, while -1 stores 0 and returns 0.
                        m_nSimuStartLineNo = nSimuStartLineNo;
                    }
                    else
                    { m_nSimuStartLineNo = 0; }
                    nSimuStartLineNo = nSimuStartLineNo + 1;    //Without $Note
                }
                else
                    m_octSimuProg.LoadFile(szSimuProgName);
            }
            catch (Exception ex)
            {
                // The message shows the exception text followed by the program path, under the
                // looked-up simulation caption.
                ShowMessageBox.Show(ex.Message + szSimuProgName, ResMap.Lookup("MMI::Simu::SimuGraph"));
            }
        }

        private bool isSimuNeedReload()
        {
            // The checks run in this order and stop at the first hit. So isSimuSettingChange,
            // which also refreshes the snapshot, runs only when the path and write time are
            // unchanged; a setting change seen together with a program change is reported again on
            // a later tick.
            if (isSimuProgramChanged())
                return true;
            if (isSimuProgramModified())
                return true;
            if (isSimuSettingChange())
                return true;
            return false;
        }
        private bool isSimuProgramChanged()
        {
            // Exact string comparison: any difference in the path text counts as a new program.
            if (m_ocsSimu.MainProgram != Paths.CncDir.CurEditNC + "\\" + Cnc.EditProgramName)
                return true;
            return false;
        }
        private bool isSimuProgramModified()
        {
            DateTime nModifiedTime = GetProgramModifiedTime(Paths.CncDir.CurEditNC + "\\" + Cnc.EditProgramName);
            if (m_SimuLastWriteTime != nModifiedTime)
                return true;
            return false;
        }
        private bool isSimuSettingChange()
        {
            int[] nSetting = GetSimuSetting();
            // On the first differing slot the whole snapshot is replaced and true is returned, so
            // each change is reported only once.
            for (int i = 0; i < MAX_SIMUSETTINGITEM; i++)
            {
                if (m_nSimuSettingValBakArray[i] != nSetting[i])
                {
                    for (int j = 0; j < MAX_SIMUSETTINGITEM; j++)
                    {
                        m_nSimuSettingValBakArray[j] = nSetting[j];
                    }
                    return true;
                }
            }
            return false;
        }
        private int[] GetSimuSetting()
        {
            // Slots 0 to 13 take the registry values in list order and slot 14 takes state 13. The
            // array is sized by the constant, so the list must stay one shorter than
            // MAX_SIMUSETTINGITEM.
            int[] nReturnVal = new int[MAX_SIMUSETTINGITEM];
            for (int i = 0; i < m_nLRegListArray.Length; i++)
            {
                nReturnVal[i] = Cnc.RegistryVar.Polling(m_nLRegListArray[i]);
            }
            nReturnVal[m_nLRegListArray.Length] = Cnc.State.Polling(13);
            return nReturnVal;
        }
        private DateTime GetProgramModifiedTime(string szNcFile)
        {
            return MMICommon.Tools.NcFile.LastWriteTime(szNcFile);
        }

        /// <summary>
        /// Set Simulation draw range.
        /// </summary>
        private void SetSimuDrawRange()
        {
            // Registry strings 4004 and 4006 are parsed into the start and end values that are
            // passed to SetDrawRange.
            string szBlockStart = Cnc.RegistryVar.GetString(4004);
            string szBlockEnd = Cnc.RegistryVar.GetString(4006);
            // -1 marks a value as unset; each string yields either a line or a position, never
            // both.
            int nBlockStartLine = -1;
            int nBlockEndLine = -1;
            int nBlockStartPos = -1;
            int nBlockEndPos = -1;
            #region [Get Setting Value]
            if (szBlockStart.Length > 0)
            {
                if (szBlockStart[0] == 'N')
                {
                    try
                    {
                        nBlockStartLine = Convert.ToInt32(szBlockStart.Substring(1));
                    }
                    catch { }
                }
                else
                {
                    try
                    {
                        nBlockStartPos = Convert.ToInt32(szBlockStart);
                    }
                    catch { }
                }
            }

            if (szBlockEnd.Length > 0)
            {
                // The end string follows the same rule as the start string.
                if (szBlockEnd[0] == 'N')
                {
                    try
                    {
                        nBlockEndLine = Convert.ToInt32(szBlockEnd.Substring(1));
                    }
                    catch { }
                }
                else
                {
                    try
                    {
                        nBlockEndPos = Convert.ToInt32(szBlockEnd);
                    }
                    catch { }
                }
            }
            #endregion

            #region [Input to Simulation]
            m_ocsSimu.SetDrawRange(nBlockStartLine, nBlockEndLine, nBlockStartPos, nBlockEndPos);
            #endregion
        }

        /// <summary>
        /// Retrieve latest alarm message, and update list-box control.
        /// </summary>
        private void RefreshSimulationAlarm()
        {
            try
            {
                TAlarmInfo[] objAlarmHistory = m_ocsSimu.Alarm.Dump();
                // The list is cleared before the null check, so a null dump leaves it empty.
                m_lstboxSimuAlarm.Items.Clear();

                if (objAlarmHistory == null)
                {
                    return;
                }

                for (int i = 0; i < objAlarmHistory.Length; i++)
                {
                    // Inserting each entry at index 0 shows the dump in reverse order, with its
                    // last element on top.
                    m_lstboxSimuAlarm.Items.Insert(0, MMIApi.AlarmInfo(false, objAlarmHistory[i]));
                }
            }
            catch (Exception ex)
            {
                ShowMessageBox.Show("Error: ScrAlarm => RefreshHistoryAlarm" + ex.Message);
            }
        }
        /// <summary>
        /// 修改模擬程式顯示路徑
        ///解決顯示過含有Nc目錄
        /// </summary>
        /// <returns></returns>
        private string SimuProgRepath()
        {
            string temp = m_ocsSimu.MainProgram;
            // Cuts the path after the last "NcFiles" and one separator: "...\NcFiles\Sub\O1"
            // becomes "Sub\O1". A path without "NcFiles" is shown whole.
            int inxFind = temp.LastIndexOf("NcFiles");
            if (inxFind < 0)
                return temp;
            temp = temp.Substring(inxFind + "NcFiles\\".Length);
            return temp;
        }
    }
}
