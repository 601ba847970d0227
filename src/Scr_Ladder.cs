/*
 * Builds the PLC ladder screen from three kinds of control: a browser page covering the whole
 * screen, an OCLadder control that shows the diagram, and two list views, one for held devices and
 * one for watched devices, which start hidden. On_Init creates the controls once, loads the ladder
 * definition and places everything using panel rectangles read from the page XML. On_Show and
 * On_Hide switch refreshing on and off as a pair, and On_Hide also leaves debug state. The
 * constructor registers named actions whose handlers live in the other partial files. A PLC reload
 * event reloads cnc.lad from the CNC ladder directory.
 */
using Calleno.OpenCNC;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC.Forms;
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.MMICommon.BackupRestore;
using static Calleno.MMICommon.Tools.DiskEnum;

namespace Calleno.MMICommon
{
    /// <summary>
    /// this screen shows the PLC ladder diagram (view, debug and edit)...
    /// 顯示梯形圖(檢視、除錯及編輯)...
    /// </summary>
    partial class Scr_Ladder:ScreenBase
    {
        #region Fields...

        /// <summary>
        /// Renders the screen page. Its ComponentProperty entries toggle the list title labels, and
        /// its page-update registration is paired between On_Show and On_Hide.
        /// </summary>
        private OCBrowser m_ocbCncLadder;
        /// <summary>
        /// Every view, find, debug and edit action works on this control through its current column
        /// and row or its focused cell.
        /// </summary>
        private OCLadder m_ocladCncLadder;
        private ListView m_listViewHold;
        /// <summary>
        /// Holds addresses the user added. The 100 ms timer rereads their values. TM and CT rows
        /// carry a third column with the setting.
        /// </summary>
        private ListView m_listViewWatch;
        /// <summary>
        /// Enabled only while the lists are visible: ShowWatchAndHoldList turns it on and
        /// HideWatchAndHoldList turns it off.
        /// </summary>
        private System.Windows.Forms.Timer m_tmr100ms;
        /// <summary>
        /// Set after a TCP download of the server ladder finishes, so later DoShowLadder calls
        /// switch screen without downloading again.
        /// </summary>
        private bool m_bLadderReloaded;
        /// <summary>
        /// True while the in-memory ladder has edits that are not stored. DoExitLadderEditMode
        /// checks it to decide whether to confirm and reload cnc.lad.
        /// </summary>
        private bool m_bLadderFileDirty;
        private Frm_TCPFileDownload m_frmFileDownloadWindow;
        /// <summary>
        /// Page loaded into the browser. SetComponentLayout also reads the Pan_Ladder, Pan_HoldList
        /// and Pan_WatchList rectangles from it.
        /// </summary>
        private string m_szMainBrowserXML = Paths.Res.RePath("Screen\\Ladder\\Brw_Ladder_Main.xml");
        /// <summary>
        /// Updated on every ladder focus change. Force and hold actions branch on its first letter,
        /// and it is empty when no cell is focused.
        /// </summary>
        private string m_szFocusCellName = "";
        /// <summary>
        /// The selection color marks the current mode: green for normal, grey for debug (forcing)
        /// and blue for edit.
        /// </summary>
        private Color m_clrNormalSelect = Color.FromArgb(0, 128, 0);
        private Color m_clrDebugSelect = Color.FromArgb(128, 128, 128);
        private Color m_clrEditSelect = Color.FromArgb(0, 0, 128);

        #endregion
        #region Constructors...

        /// <summary>
        /// initial...
        ///  初始化...
        /// </summary>
        public Scr_Ladder()
        {
            CreateScreen();
            InitFenuActionDic();
        }
        #endregion
        #region Functions...

        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            // Leaving the screen always drops debug state: forced I/O is disabled, the lists are
            // hidden, their timer stops, and the selection color returns to normal.
            Cnc.PLC.bForceIOEnable = false;
            HideWatchAndHoldList();
            m_ocladCncLadder.SelectColor = m_clrNormalSelect;
            m_ocladCncLadder.RefreshEnabled = false;
            m_ocbCncLadder.RefreshEnabled = false;
            // Undoes the RegisterPageUpdateInfo call made in On_Show.
            m_ocbCncLadder.UnRegisterPageUpdateInfo();
        }

        protected internal override void SetChildFocus()
        {
            m_ocladCncLadder.Focus();
        }

        protected override void On_Init()
        {
            // The browser is added first and sized to the whole screen. The ladder and the lists
            // are later positioned on top of it.
            m_ocbCncLadder = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbCncLadder);
            m_ocbCncLadder.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbCncLadder.Location = new System.Drawing.Point(0, 0);
            m_ocbCncLadder.Size = new Size(Width,Height);
            m_ocbCncLadder.BorderStyle = BorderStyle.None;
            m_ocbCncLadder.RefreshEnabled = false;
            Controls.Add(m_ocbCncLadder);

            // 順位:CncLadder>m_listViewHold>m_listViewWatch
            m_ocladCncLadder = new OCLadder();
            // Created with refresh off. On_Show turns refreshing on only once the screen is
            // visible.
            m_ocladCncLadder.RefreshEnabled = false;
            m_ocladCncLadder.Text = "ocLadder1";
            m_ocladCncLadder.ForeColor = MMIConfig.LadderForeColor;
            m_ocladCncLadder.BackColor = MMIConfig.LadderBackColor;
            // Font size scales with the screen stretch, so a stretch of 1.5 gives 15 points. The
            // two lists use the same rule.
            m_ocladCncLadder.Font = new Font(MMIConfig.DefAppFontType, 10 * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            m_ocladCncLadder.OnFocusChanged+=OCL_CncLadder_OnFocusChanged;
            Controls.Add(m_ocladCncLadder);

            m_listViewHold = new ListView();
            m_listViewHold.View = View.Details;
            m_listViewHold.FullRowSelect = true;
            m_listViewHold.Font = new Font(MMIConfig.DefAppFontType, 10 * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            m_listViewHold.CheckBoxes = false;
            // Hidden until debug mode calls ShowWatchAndHoldList.
            m_listViewHold.Visible = false;
            Controls.Add(m_listViewHold);

            m_listViewWatch = new ListView();
            m_listViewWatch.View = View.Details;
            m_listViewWatch.FullRowSelect = true;
            m_listViewWatch.Font = new Font(MMIConfig.DefAppFontType, 10 * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            m_listViewWatch.CheckBoxes = false;
            m_listViewWatch.Visible = false;
            Controls.Add(m_listViewWatch);

            // Created disabled. Once debug mode enables it, it rewrites the watch list values
            // every 100 ms.
            m_tmr100ms = new Timer();
            m_tmr100ms.Interval = 100;
            m_tmr100ms.Enabled = false;
            m_tmr100ms.Tick += m_tmr100ms_Tick;

            // The cell definition is loaded before the browser page and the layout, which sets
            // cell sizes on this control.
            m_ocladCncLadder.PutLadderXml(Paths.Res.Std.RePath("Common\\Ladder.xml"));
            m_ocbCncLadder.LoadPage(m_szMainBrowserXML, true);

            // Must run after both lists exist: it sizes them first and then derives their column
            // widths from those sizes.
            SetComponentLayout();

            // Keeps the list column captions in step with the language. The second subscription
            // reloads the diagram when the PLC is reloaded.
            Machine.Param.DoLanguageChange += Param_DoLanguageChange;
            Sys.CncEvent.CncReloadPLC += CncEvent_CncReloadPLC;
        }

        protected override void On_Show()
        {
            // Paired with the steps in On_Hide that undo it.
            m_ocbCncLadder.RegisterPageUpdateInfo();
            m_ocbCncLadder.RefreshEnabled = true;
            m_ocladCncLadder.RefreshEnabled = true;
            // The browser covers the whole screen, so the ladder is raised above it before taking
            // keyboard focus.
            m_ocladCncLadder.BringToFront();
            m_ocladCncLadder.Focus();
        }

        /// <summary>
        /// Create CncLadder screen.
        /// 建立诊断功能画面.
        /// 备注：在建构函数调用之后调用
        /// </summary>
        void CreateScreen()
        {
            // The screen name doubles as the help file name.
            ScreenName = "Ladder";
            // Set help filename.
            m_szHelpFile = ScreenName;
        }

        /// <summary>
        /// Initialize all action in mapping dictrionary.
        /// 将所有事件加入map表中
        /// </summary>
        void InitFenuActionDic()
        {
            // Each name is bound to its handler through AddAction. The handlers are in the Event
            // partial file.
            AddAction("DoShowLadder", DoShowLadder);

            AddAction("DoLadderFind", DoLadderFind);
            AddAction("DoLadderFindNext", DoLadderFindNext);
            AddAction("DoLadderFindPrev", DoLadderFindPrev);

            AddAction("DoSwitchLadderDebugMode", DoSwitchLadderDebugMode);
            AddAction("DoSwitchLadderEditMode", DoSwitchLadderEditMode);
            AddAction("DoExitLadderDebugMode", DoExitLadderDebugMode);
            AddAction("DoExitLadderEditMode", DoExitLadderEditMode);

            AddAction("DoHoldForceOn", DoHoldForceOn);
            AddAction("DoHoldForceOff", DoHoldForceOff);
            AddAction("DoReleaseHoldState", DoReleaseHoldState);

            AddAction("DoOneShotForceOn", DoOneShotForceOn);
            AddAction("DoOneShotForceOff", DoOneShotForceOff);

            AddAction("DoLadderAddWatch", DoLadderAddWatch);

            AddAction("DoFocusToLadderList", DoFocusToLadderList);
            AddAction("DoExitLadderList", DoExitLadderList);
            AddAction("DoChangeListFocus", DoChangeListFocus);
            AddAction("DoLadderListDelete", DoLadderListDelete);
            AddAction("DoLadderListDeleteAll", DoLadderListDeleteAll);

            AddAction("FireEditLadderCell", FireEditLadderCell);
            AddAction("FireStoreLadderFile", FireStoreLadderFile);

            AddAction("FireJumpToRow", FireJumpToRow);

            AddAction("FireCopyCell", FireCopyCell);
            AddAction("FirePasteCell", FirePasteCell);
            AddAction("FireDeleteCell", FireDeleteCell);

            AddAction("FireInsrtNormOpenContact", FireInsrtNormOpenContact);
            AddAction("FireInsrtNormCloseContact", FireInsrtNormCloseContact);
            AddAction("FireInsrtNormOpenCoil", FireInsrtNormOpenCoil);
            AddAction("FireInsrtPosEdgeTrigCoil", FireInsrtPosEdgeTrigCoil);
            AddAction("FireInsrtEmptyLine", FireInsrtEmptyLine);
            AddAction("FireInsrtHorizontal", FireInsrtHorizontal);
            AddAction("FireInsrtVertical", FireInsrtVertical);
        }
        
        void CncEvent_CncReloadPLC(object sender, EventArgs e)
        {
            // Reads cnc.lad from the CNC ladder directory, not the local copy, then repaints.
            m_ocladCncLadder.Reload(Paths.CncDir.Ladder + @"\cnc.lad");
            m_ocladCncLadder.Refresh();
        }

        /// <summary>
        /// Adjust Component Layout by definition in XML
        /// </summary>
        private void SetComponentLayout()
        { /// set ladder size and location
            // PanelRectangle reads the named panel from the page XML. When DataValid is false,
            // fixed fallback values are used instead.
            var oCl = new PanelRectangle(m_szMainBrowserXML, "Pan_Ladder");
            // Cell size scales with the horizontal and vertical layout stretch, independently of
            // whether the panel data is valid.
            m_ocladCncLadder.SetCellSize(Convert.ToSingle(ReLayout.HStretch), Convert.ToSingle(ReLayout.VStretch));
            if (oCl.DataValid)
            {
                m_ocladCncLadder.Location = ReLayout.Point(oCl.Left, oCl.Top);
                m_ocladCncLadder.Size = ReLayout.Size(oCl.Width, oCl.Height);
                m_ocladCncLadder.BorderStyle = oCl.PanelBorder;
            }
            else
            {
                m_ocladCncLadder.Location = new Point(0, 0);
                // Fallback: full screen height and width minus 10.
                m_ocladCncLadder.Size = new Size(Width-10, Height);
                m_ocladCncLadder.BorderStyle = BorderStyle.None;
            }

            // set holdlist size and location
            oCl = new PanelRectangle(m_szMainBrowserXML, "Pan_HoldList");
            if (oCl.DataValid)
            {
                m_listViewHold.Location = ReLayout.Point(oCl.Left, oCl.Top);
                m_listViewHold.Size = ReLayout.Size(oCl.Width, oCl.Height);
            }
            else
            {
                // Fallback coordinates still pass through ReLayout, so they scale like the XML
                // values do.
                m_listViewHold.Location = ReLayout.Point(620, 30);
                m_listViewHold.Size = ReLayout.Size(180, 200);
            }
            // Columns take about half the list width each: a list 180 wide gives 84 and 90.
            m_listViewHold.Columns.Add(ResMap.Lookup("CncLadder::Caption::Name"), (m_listViewHold.Width / 2 - 6), HorizontalAlignment.Center);
            m_listViewHold.Columns.Add(ResMap.Lookup("CncLadder::Caption::Value"), (m_listViewHold.Width / 2), HorizontalAlignment.Center);

            // set watchlist size and location
            oCl = new PanelRectangle(m_szMainBrowserXML, "Pan_WatchList");
            if (oCl.DataValid)
            {
                m_listViewWatch.Location = ReLayout.Point(oCl.Left, oCl.Top);
                m_listViewWatch.Size = ReLayout.Size(oCl.Width, oCl.Height);
            }
            else
            {
                m_listViewWatch.Location = ReLayout.Point(620, 270);
                m_listViewWatch.Size = ReLayout.Size(180, 200);
            }
            // Three columns, where the third shows TM/CT settings: a list 180 wide gives 50, 75
            // and 55.
            m_listViewWatch.Columns.Add(ResMap.Lookup("CncLadder::Caption::Name"), (m_listViewWatch.Width / 3 - 10), HorizontalAlignment.Center);
            m_listViewWatch.Columns.Add(ResMap.Lookup("CncLadder::Caption::Value"), (m_listViewWatch.Width / 3 + 15), HorizontalAlignment.Center);
            m_listViewWatch.Columns.Add(ResMap.Lookup("CncLadder::Caption::SettingValue"), (m_listViewWatch.Width / 3 - 5), HorizontalAlignment.Center);
        }
        #endregion //Private Functions...
    }
}
