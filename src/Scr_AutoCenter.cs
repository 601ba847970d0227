/*
 * Hosts an OCBrowser page for finding a workpiece center and writing that center into a workpiece
 * coordinate frame. Registry variables 4022 and 4023 choose among the main, manual and three-point
 * pages, both when the screen is shown and when the mode field is edited, and
 * SwitchAutoCenterScreen applies the same test to pick the menu. Teach actions copy positions from
 * PLC registers 31 and 32 into a register block. The manual handlers keep X and Y midpoints in
 * registers 1026 and 1029, and the three-point handler overwrites those same two registers with a
 * fitted circle center. DoLatchAuxCord scales registers 1026 and 1029 into the chosen frame's
 * origin, while DoAutoCenterStart sends the page values to the controller as one G999000 block.
 * Edits arrive through OnRequestEdit, which uses the focus field recorded by OnFocusChanged and
 * caches numeric inputs in fields so that page reloads can restore them.
 */
using System;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Screen whose actions are dispatched by name through the table built in CreateScreen; On_Init
    /// builds the browser, and On_Show and On_Hide start and stop its refresh.
    /// </summary>
    class Scr_AutoCenter : ScreenBase
    {
        #region private var

        /// <summary>
        /// Single browser control that every handler reads and writes page inputs through; OnResize
        /// tolerates it being null, but the other members assume On_Init has already created it.
        /// </summary>
        private OCBrowser m_ocbAutoCenter;       // Auto Center OCBrowser
        /// <summary>
        /// Name of the page component that last took focus, set by OCB_AutoCenter_OnFocusChanged;
        /// OnRequestEdit switches on it to decide which input the typed value belongs to.
        /// </summary>
        private string m_szFocusField;                     // Focus field
        /// <summary>
        /// Holds "0" or "1" once set and becomes the P word of the G999000 block; On_Show refreshes
        /// it from Inp_OUTINMode and keeps the old value when that field holds anything else.
        /// </summary>
        private string m_szInOutOption;                   // 圖檔選項(內、外)
        /// <summary>
        /// Cached copies of the five main-page inputs, starting at 0 and changed only by non-empty
        /// edits (m_SafeZ also by DoZSafeHeightTeach); they are written back into the page whenever
        /// the main page is reloaded, so reloading keeps what was entered.
        /// </summary>
        private double m_LengthCenter, m_WidthCenter, m_Feedrate, m_SafeZ, m_SaftHeight;

        #endregion

        #region Constructor

        /// <summary>
        /// Scr_AutoCenter
        /// 
        /// 螢幕類別，功能是讓客戶設定AutoCenter。
        /// </summary>
        public Scr_AutoCenter()
        {
            // Only sets the size, screen name and action table; the browser itself is built later
            // in On_Init.
            CreateScreen();
        }

        #endregion

        #region "Public Function"

        /// <summary>
        /// On_Hide
        /// 
        /// 隱藏螢幕
        /// </summary>
        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            // unregister page update information
            m_ocbAutoCenter.UnRegisterPageUpdateInfo();

            // Clearing the hint line removes the last browser hint that OnHintChanged forwarded
            // while the screen was visible.
            RaisePutHint(null, new HintEventArgs(""));
            // Refresh stays off while hidden; On_Show turns it back on only after registering page
            // updates again.
            m_ocbAutoCenter.RefreshEnabled = false;
        }


        /// <summary>
        /// Set child focus
        /// </summary>
        protected internal override void SetChildFocus()
        {
            // Gives the browser keyboard focus so that its components, not the screen, receive
            // keys.
            m_ocbAutoCenter.Focus();
        }

        #endregion

        #region "Override Functions"

        /// <summary>
        /// On_Init
        /// 
        /// 畫面初始化程式碼，產生 ScreenBase 時會自動執行。
        /// </summary>
        protected override void On_Init()
        {
            m_ocbAutoCenter = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbAutoCenter);
            // Stretch mode comes from MMIConfig; the cast turns the enum into the int the browser
            // takes.
            m_ocbAutoCenter.ScreenStretchType = (int)MMIConfig.ScreenStretchType; 

            m_ocbAutoCenter.Location = new Point(0, 0);
            // Starts at the full screen size; OnResize later fits it to the client rectangle.
            m_ocbAutoCenter.Size = new Size(this.Width, this.Height);
            m_ocbAutoCenter.BorderStyle = BorderStyle.None;

            // These three handlers are the only path from page events to this screen: focus
            // changes feed m_szFocusField, hint changes go to the hint line and edit requests go
            // to OnRequestEdit.
            m_ocbAutoCenter.OnFocusChanged += new OCBrowser.BrowserEventHandler(OCB_AutoCenter_OnFocusChanged);
            m_ocbAutoCenter.OnHintChanged += new OCBrowser.HintChangedEventHandler(OCB_AutoCenter_OnHintChanged);
            m_ocbAutoCenter.OnRequestEdit += new OCBrowser.RequestEditEventHandler(OCB_AutoCenter_OnRequestEdit);

            // Refresh stays disabled until On_Show registers the page updates.
            m_ocbAutoCenter.RefreshEnabled = false;

            m_ocbAutoCenter.BringToFront();

            // Only a starting page; On_Show loads a page again from the registry variables every
            // time the screen appears.
            m_ocbAutoCenter.LoadPage(Paths.Res.RePath(@"Screen\AutoCenter\Brw_AutoCenter_Main.xml"), true);
        }

        /// <summary>
        /// On_Show
        /// 
        /// 顯示螢幕
        /// </summary>
        protected override void On_Show()
        {
            // Both 4022 and 4023 at 0 gives the manual page, 4022 at 0 with 4023 nonzero gives the
            // three-point page, and any nonzero 4022 gives the main page; SwitchAutoCenterScreen
            // and the Inp_Mode edit use the same test.
            if (Cnc.RegistryVar[4022] == 0)
            {
                if (Cnc.RegistryVar[4023] == 0)
                    m_ocbAutoCenter.LoadPage(Paths.Res.RePath(@"Screen\AutoCenter\Brw_AutoCenter_Manual.xml"), true);
                else
                    m_ocbAutoCenter.LoadPage(Paths.Res.RePath(@"Screen\AutoCenter\Brw_AutoCenter_ThreePts.xml"), true);
            }
            else
            {
                m_ocbAutoCenter.LoadPage(Paths.Res.RePath(@"Screen\AutoCenter\Brw_AutoCenter_Main.xml"), true);

                // The freshly loaded main page is filled from the cached fields, so a cached
                // m_LengthCenter of 120.5 shows as "120.5"; the manual and three-point pages are
                // not filled.
                m_ocbAutoCenter.ComponentProperty["Inp_Length.Value"] = m_LengthCenter.ToString();
                m_ocbAutoCenter.ComponentProperty["Inp_Width.Value"] = m_WidthCenter.ToString();
                m_ocbAutoCenter.ComponentProperty["Inp_SafeDistance.Value"] = m_SaftHeight.ToString();
                m_ocbAutoCenter.ComponentProperty["Inp_Feedrate.Value"] = m_Feedrate.ToString();
                m_ocbAutoCenter.ComponentProperty["Inp_ZCoord.Value"] = m_SafeZ.ToString();
            }

            // Read after the page switch, so the option follows whichever page was just loaded.
            if (m_ocbAutoCenter.ComponentProperty["Inp_OUTINMode.Value"] == "0")
                m_szInOutOption = "0";
            else if (m_ocbAutoCenter.ComponentProperty["Inp_OUTINMode.Value"] == "1")
                m_szInOutOption = "1";

            // register page update information
            m_ocbAutoCenter.RegisterPageUpdateInfo();
            m_ocbAutoCenter.Focus();

            // Registration comes before enabling refresh, mirroring On_Hide, which unregisters
            // before disabling it.
            m_ocbAutoCenter.RefreshEnabled = true;
        }


        /// <summary>
        /// OnResize
        /// 
        /// This function should not be called manually.
        /// </summary>
        /// <param name="e"> An System.EventArgs that contains the event data. </param>
        protected override void OnResize(System.EventArgs e)
        {
            // The browser is refitted to this rectangle on every resize, once it exists.
            Rectangle rectClient = GetClientRect(); //取得可以顯示的client 高寬

            // set browser's height, location
            if (m_ocbAutoCenter != null)
            {
                m_ocbAutoCenter.Location = new Point(rectClient.X, rectClient.Y);
                m_ocbAutoCenter.Size = new Size(rectClient.Width, rectClient.Height);
            }

            // call base
            base.OnResize(e);
        }

        #endregion

        #region "Private Function"

        /// <summary>
        /// CreateScreen
        /// 
        /// 產生 ScreenBase
        /// </summary>
        private void CreateScreen()
        {
            //Initial user form property
            ClientSize = ReLayout.Size(724, 410);
            ScreenName = "AutoCenter";          // 必須跟程式類別名稱相同
            // The help file shares the screen name, "AutoCenter".
            m_szHelpFile = this.ScreenName;

            // Each action name is bound to its handler; SwitchAutoCenterScreen is registered as
            // "DoAutoCenter", the action OnRequestEdit raises after a mode or option change.
            AddAction("DoAutoCenter", new DoActionHandler(SwitchAutoCenterScreen));
            AddAction("DoTeachPx1", new DoActionHandler(DoTeachPx1));
            AddAction("DoTeachPx2", new DoActionHandler(DoTeachPx2));
            AddAction("DoTeachPy1", new DoActionHandler(DoTeachPy1));
            AddAction("DoTeachPy2", new DoActionHandler(DoTeachPy2));
            AddAction("DoAutoCenterStart", new DoActionHandler(DoAutoCenterStart));
            AddAction("DoZSafeHeightTeach", new DoActionHandler(DoZSafeHeightTeach));
            AddAction("DoTeach3PtsP1", new DoActionHandler(DoTeach3PtsP1));
            AddAction("DoTeach3PtsP2", new DoActionHandler(DoTeach3PtsP2));
            AddAction("DoTeach3PtsP3", new DoActionHandler(DoTeach3PtsP3));
            AddAction("Do3PtsCenterResult", new DoActionHandler(Do3PtsCenterResult));
            AddAction("DoLatchAuxCord", new DoActionHandler(DoLatchAuxCord));
        }


        /// <summary>
        /// SwitchAutoCenterScreen
        /// 
        /// 切換畫面
        /// </summary>
        private void SwitchAutoCenterScreen(object sender, EventArgs e)
        {
            // The menu choice uses the same registry test as the page choice in On_Show, so menu
            // and page agree.
            if (Cnc.RegistryVar[4022] == 0)
            {
                if (Cnc.RegistryVar[4023] == 0)
                    RaiseChangeFenu("ManualCenter");            // 選單設定為ManualCenter
                else
                    RaiseChangeFenu("ThreePtsCenter");
            }
            else
            {
                RaiseChangeFenu("AutoCenter");            // 選單設定為AutoCenter
            }
            RaiseSwitchScreen();        // 切換回AUTO Run
            // The favor buttons are rebuilt only on the new MMI with an 8-key or type-2 menu bar.
            if (Machine.isNewMMI)
            {
                if (Machine.is8KeyFenu || Machine.isFenuType2) // 新增加工設定的按鈕
                    Sys.Fenubar.InitFavorBtn();
            }
        }


        /// <summary>
        /// DoTeachPx1
        /// 
        /// 螢幕可使用之動作
        /// </summary>
        /// <param name="sender"> Event source. </param>
        /// <param name="e"> An System.EventArgs that contains the event data. </param>
        private void DoTeachPx1(object sender, EventArgs e)
        {
            // SBit 16 gates X teaching; when it is 0 only the not-home message appears and no
            // register changes.
            if (Cnc.PLC.SBit[16] == 0)
                ShowMessageBox.Show("X " + ResMap.Lookup(@"MMI::Axis::Not_Home"), ResMap.Lookup("MMI::AutoCenter::Title"));
            else
            {
                // The midpoint is recomputed from both stored points, so Px1 and Px2 can be taught
                // in either order; for example 1000 and 3000 give 2000 in register 1026.
                Cnc.PLC.RRegister[1024] = Cnc.PLC.RRegister[31];                                                   // X方向第一點
                Cnc.PLC.RRegister[1026] = (Cnc.PLC.RRegister[1024] + Cnc.PLC.RRegister[1025]) / 2;           // X方向中心點
            }
        }


        /// <summary>
        /// DoTeachPx2
        /// 
        /// 螢幕可使用之動作
        /// </summary>
        /// <param name="sender"> Event source. </param>
        /// <param name="e"> An System.EventArgs that contains the event data. </param>
        private void DoTeachPx2(object sender, EventArgs e)
        {
            if (Cnc.PLC.SBit[16] == 0)
                ShowMessageBox.Show("X " + ResMap.Lookup(@"MMI::Axis::Not_Home"), ResMap.Lookup("MMI::AutoCenter::Title"));
            else
            {
                // Mirrors DoTeachPx1 for the second X point; register 1026 takes the midpoint with
                // whatever register 1024 currently holds.
                Cnc.PLC.RRegister[1025] = Cnc.PLC.RRegister[31];                                                   // X方向第二點
                Cnc.PLC.RRegister[1026] = (Cnc.PLC.RRegister[1024] + Cnc.PLC.RRegister[1025]) / 2;           // X方向中心點
            }
        }


        /// <summary>
        /// DoTeachPy1
        /// 
        /// 螢幕可使用之動作
        /// </summary>
        /// <param name="sender"> Event source. </param>
        /// <param name="e"> An System.EventArgs that contains the event data. </param>
        private void DoTeachPy1(object sender, EventArgs e)
        {
            // Y teaching uses SBit 17 and position register 32, with its points in registers 1027
            // and 1028 and the midpoint in 1029.
            if (Cnc.PLC.SBit[17] == 0)
                ShowMessageBox.Show("Y " + ResMap.Lookup(@"MMI::Axis::Not_Home"), ResMap.Lookup("MMI::AutoCenter::Title"));
            else
            {
                Cnc.PLC.RRegister[1027] = Cnc.PLC.RRegister[32];                                                   // Y方向第一點
                Cnc.PLC.RRegister[1029] = (Cnc.PLC.RRegister[1027] + Cnc.PLC.RRegister[1028]) / 2;           // Y方向中心點
            }
        }


        /// <summary>
        /// DoTeachPy2
        /// 
        /// 螢幕可使用之動作
        /// </summary>
        /// <param name="sender"> Event source. </param>
        /// <param name="e"> An System.EventArgs that contains the event data. </param>
        private void DoTeachPy2(object sender, EventArgs e)
        {
            if (Cnc.PLC.SBit[17] == 0)
                ShowMessageBox.Show("Y " + ResMap.Lookup(@"MMI::Axis::Not_Home"), ResMap.Lookup("MMI::AutoCenter::Title"));
            else
            {
                // Second Y point; like the X pair, the midpoint is recomputed from both stored
                // values.
                Cnc.PLC.RRegister[1028] = Cnc.PLC.RRegister[32];                                                   // Y方向第二點
                Cnc.PLC.RRegister[1029] = (Cnc.PLC.RRegister[1027] + Cnc.PLC.RRegister[1028]) / 2;           // Y方向中心點
            }
        }


        /// <summary>
        /// DoAutoCenterStart
        /// 
        /// 螢幕可使用之動作
        /// </summary>
        /// <param name="sender"> Event source. </param>
        /// <param name="e"> An System.EventArgs that contains the event data. </param>
        private void DoAutoCenterStart(object sender, EventArgs e)
        {
            // X and Y must both pass their bit checks before the mode check runs, and Auto mode is
            // required before any block is sent.
            if (Cnc.PLC.SBit[16] == 0 || Cnc.PLC.SBit[17] == 0)
                ShowMessageBox.Show("X or Y " + ResMap.Lookup(@"MMI::Axis::Not_Home"), ResMap.Lookup("MMI::AutoCenter::Title"));
            else
            {
                if (Cnc.State.CncMode != Cnc.ECncMode.Auto)
                {
                    ShowMessageBox.Show(ResMap.Lookup(@"MMI::AutoCenter::NotInAuto"), ResMap.Lookup("MMI::AutoCenter::Title"));
                    return;
                }

                // The block is built from the page's current text, not from the cached fields;
                // inputs 100, 50, 5, 1000, -20 with option 1 give "G999000 I100 J50 H5 F1000 Z-20
                // P1".
                string szCmd = "G999000";
                szCmd += " I" + m_ocbAutoCenter.ComponentProperty["Inp_Length.Value"];                        // 長度
                szCmd += " J" + m_ocbAutoCenter.ComponentProperty["Inp_Width.Value"];                         // 寬度
                szCmd += " H" + m_ocbAutoCenter.ComponentProperty["Inp_SafeDistance.Value"];                  // 下降安全高度
                szCmd += " F" + m_ocbAutoCenter.ComponentProperty["Inp_Feedrate.Value"];                      // 進給
                szCmd += " Z" + m_ocbAutoCenter.ComponentProperty["Inp_ZCoord.Value"];                        // Z 安全高
                szCmd += " P" + m_szInOutOption.ToString();                                                   // 內圓 or 外圓

                // Sent as one block; nothing here waits for it or reads back a result.
                Cnc.ExecuteBlocks(szCmd);
            }
        }


        /// <summary>
        /// DoZSafeHeightTeach
        /// 
        /// 螢幕可使用之動作
        /// </summary>
        /// <param name="sender"> Event source. </param>
        /// <param name="e"> An System.EventArgs that contains the event data. </param>
        private void DoZSafeHeightTeach(object sender, EventArgs e)
        {
            // SBit 18 gates the Z teach the same way SBit 16 and 17 gate X and Y.
            if (Cnc.PLC.SBit[18] == 0)
                ShowMessageBox.Show("Z " + ResMap.Lookup(@"MMI::Axis::Not_Home"), ResMap.Lookup("MMI::AutoCenter::Title"));
            else
            {
                Frm_MMIMessageBox.InputButton nButton = Frm_MMIMessageBox.InputButton.YesNo;                        // Button selected

                // 提示是否要做設定
                if (ShowMessageBox.Show(ResMap.Lookup(@"MMI::AutoCenter::DoCoordSet"), ResMap.Lookup("MMI::AutoCenter::Title"), nButton) == DialogResult.Yes)
                {
                    // Index 263 of Cnc.State is used as the power-of-ten exponent for the raw
                    // value at index 103.
                    UInt16 nflag = 263;

                    // Raw value -123456 with exponent 3 gives -123.456.
                    double ZMPos = (double)Cnc.State[103] / Math.Pow(10, Cnc.State[nflag]);           // 機械座標位置
                    m_ocbAutoCenter.ComponentProperty["Inp_ZCoord.Value"] = ZMPos.ToString("0.000");
                    // Formatting to three decimals and parsing the text back keeps m_SafeZ equal
                    // to what the field shows, so a later main-page reload restores the same
                    // number.
                    m_SafeZ = Convert.ToDouble(m_ocbAutoCenter.ComponentProperty["Inp_ZCoord.Value"]);
                }
            }
        }

        /// <summary>
        /// 3點定圓中心。
        /// </summary>
        private void DoTeach3PtsP1(object sender, EventArgs e)
        {
            // Each three-point teach needs both X and Y checks and stores one X,Y pair: P1 in
            // 5910/5911, P2 in 5912/5913 and P3 in 5914/5915, the order Do3PtsCenterResult reads
            // them back.
            if (Cnc.PLC.SBit[16] == 0 || Cnc.PLC.SBit[17] == 0)
                ShowMessageBox.Show("X or Y " + ResMap.Lookup(@"MMI::Axis::Not_Home"), ResMap.Lookup("MMI::AutoCenter::Title"));
            else
            {
                Cnc.PLC.RRegister[5910] = Cnc.PLC.RRegister[31];   // X向量
                Cnc.PLC.RRegister[5911] = Cnc.PLC.RRegister[32];   // Y向量
            }
        }

        /// <summary>
        /// Second pair of the three-point block, registers 5912 and 5913.
        /// </summary>
        private void DoTeach3PtsP2(object sender, EventArgs e)
        {
            if (Cnc.PLC.SBit[16] == 0 || Cnc.PLC.SBit[17] == 0)
                ShowMessageBox.Show("X or Y " + ResMap.Lookup(@"MMI::Axis::Not_Home"), ResMap.Lookup("MMI::AutoCenter::Title"));
            else
            {
                Cnc.PLC.RRegister[5912] = Cnc.PLC.RRegister[31];   // X向量
                Cnc.PLC.RRegister[5913] = Cnc.PLC.RRegister[32];   // Y向量
            }
        }

        /// <summary>
        /// Last pair of the six-register block, registers 5914 and 5915.
        /// </summary>
        private void DoTeach3PtsP3(object sender, EventArgs e)
        {
            if (Cnc.PLC.SBit[16] == 0 || Cnc.PLC.SBit[17] == 0)
                ShowMessageBox.Show("X or Y " + ResMap.Lookup(@"MMI::Axis::Not_Home"), ResMap.Lookup("MMI::AutoCenter::Title"));
            else
            {
                Cnc.PLC.RRegister[5914] = Cnc.PLC.RRegister[31];       // X向量
                Cnc.PLC.RRegister[5915] = Cnc.PLC.RRegister[32];       // Y向量
            }
        }

        /// <summary>
        /// 3點定圓算出的中心。(圓心 = X,Y, 半徑= C)
        /// C代表center
        /// </summary>
        private void Do3PtsCenterResult(object sender, EventArgs e)
        {
            int[] npArray;
            // Dump reads six consecutive registers starting at 5910, which are split below into
            // x1, y1, x2, y2, x3, y3.
            npArray = Cnc.PLC.RRegister.Dump(5910, 6);

            double x1 = (double)npArray[0], y1 = (double)npArray[1], x2 = (double)npArray[2],
                   y2 = (double)npArray[3], x3 = (double)npArray[4], y3 = (double)npArray[5];

            // 三點共線報錯:行列式為0。(x-x1)/(x-x2) = (y-y1)/(y-y2)
            double res =             x1 * (y3 - y2) + x2 * (y1 - y3) + x3 * (y2 - y1);    // 行列式為0就報錯
            // The res value above is zero exactly when the three points are collinear, and it
            // divides both center formulas; if the try block fails, no register is written.
            int cX = 0, cY = 0, cR = 0;

            // For collinear or repeated points res is 0, the division gives infinity or NaN, and
            // Convert.ToInt32 throws OverflowException, which the catch turns into the
            // point-in-line message.
            try
            {
                // Worked example: points (0,0), (2,0) and (0,2) give res -4, cX = (0 - 8) / -8 = 1
                // and cY = -1 * 8 / -8 = 1.
                cX = Convert.ToInt32(((y2 - y1) * (Math.Pow(x3, 2) - Math.Pow(x1, 2) + Math.Pow(y3, 2) - Math.Pow(y1, 2))
                    - ((y3 - y1) * (Math.Pow(x2, 2) - Math.Pow(x1, 2) + Math.Pow(y2, 2) - Math.Pow(y1, 2)))) / (2 * res));
                cY = Convert.ToInt32(-1 * ((x2 - x1) * (Math.Pow(x3, 2) - Math.Pow(x1, 2) + Math.Pow(y3, 2) - Math.Pow(y1, 2))
                    - ((x3 - x1) * (Math.Pow(x2, 2) - Math.Pow(x1, 2) + Math.Pow(y2, 2) - Math.Pow(y1, 2)))) / (2 * res));
                // The radius is the distance from the rounded center to the first point, and
                // Convert.ToInt32 rounds to the nearest integer; in the example, sqrt(2) becomes
                // 1.
                cR = Convert.ToInt32(Math.Sqrt(Math.Pow((cX - x1), 2) + Math.Pow((cY - y1), 2)));

                // The center overwrites registers 1026 and 1029, the same ones the X and Y
                // midpoint teaches fill, so DoLatchAuxCord uses whichever result was written last.
                Cnc.PLC.RRegister[1026] = cX;             // Center X
                Cnc.PLC.RRegister[1029] = cY;             // Center Y
                Cnc.PLC.RRegister[5916] = cR;             // Radius
            }
            catch
            {
                ShowMessageBox.Show(ResMap.Lookup(@"MMI::ManualCenter::PointInLine"));
            }
        }
        /// <summary>
        /// OCB_AutoCenter_OnHintChanged
        /// 
        /// 輸入Hint行
        /// </summary>
        /// <param name="sender"> Event source. </param>
        /// <param name="e"> An System.EventArgs that contains the event data. </param>
        private void OCB_AutoCenter_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            // Copies the browser's current hint line to the screen's hint area.
            RaisePutHint(null, new HintEventArgs(m_ocbAutoCenter.HintLine));
        }


        /// <summary>
        /// OCB_AutoCenter_OnFocusChanged
        /// 
        /// 輸入欄位改變
        /// </summary>
        /// <param name="sender"> Event source. </param>
        /// <param name="e"> An System.EventArgs that contains the event data. </param>
        private void OCB_AutoCenter_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            // Only the name is kept; OnRequestEdit reads it when the next edit arrives.
            m_szFocusField = e.ComponentName;
        }


        /// <summary>
        /// OCB_AutoCenter_OnRequestEdit
        /// 
        /// 輸入功能
        /// </summary>
        /// <param name="sender"> Event source. </param>
        /// <param name="e"> An System.EventArgs that contains the event data. </param>
        private void OCB_AutoCenter_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            // Marked handled on every path, including the early return after the authority check.
            e.bHandled = true;
            // ProcessInputLine blanks the typed text unless it parses as a double, so "12.5"
            // passes and "abc" becomes empty.
            m_szInputLineValue = RaiseReadInputLine();      // 打Txt輸入
            ProcessInputLine(m_szInputLineValue);           // 檢查輸入值

            // Without the EditAutoCenter right the edit stops here: no field, cache or page
            // changes, and focus is not reset.
            if (!Authority.AuthoManager.CheckActionValid("EditAutoCenter"))
                return;

            // The empty-input checks in the numeric cases let a blanked value leave those fields
            // and their cache untouched.
            switch (m_szFocusField)
            {
                // The typed value is stored, but the next page depends only on registry variables
                // 4022 and 4023; each branch then goes back one menu level and raises
                // DoAutoCenter, which runs SwitchAutoCenterScreen.
                case "Inp_Mode":
                    m_ocbAutoCenter.ComponentValue[m_szFocusField] = m_szInputLineValue;
                    if (Cnc.RegistryVar[4022] == 0)
                    {
                        if (Cnc.RegistryVar[4023] == 0)
                        {
                            m_ocbAutoCenter.LoadPage(Paths.Res.RePath(@"Screen\AutoCenter\Brw_AutoCenter_Manual.xml"), true);
                            RaiseChangeFenu("..");      // 回上層
                            RaiseBrowserAction(this, new ActionEventArgs("DoAutoCenter"));
                        }
                        else
                        {
                            m_ocbAutoCenter.LoadPage(Paths.Res.RePath(@"Screen\AutoCenter\Brw_AutoCenter_ThreePts.xml"), true);  // 切換為3點中心
                            RaiseChangeFenu("..");      // 回上層
                            RaiseBrowserAction(this, new ActionEventArgs("DoAutoCenter"));
                        }
                    }
                    else
                    {
                        m_ocbAutoCenter.LoadPage(Paths.Res.RePath(@"Screen\AutoCenter\Brw_AutoCenter_Main.xml"), true);      // Original Page

                        // As in On_Show, the reloaded main page is refilled from the cached
                        // fields.
                        m_ocbAutoCenter.ComponentProperty["Inp_Length.Value"] = m_LengthCenter.ToString();
                        m_ocbAutoCenter.ComponentProperty["Inp_Width.Value"] = m_WidthCenter.ToString();
                        m_ocbAutoCenter.ComponentProperty["Inp_SafeDistance.Value"] = m_SaftHeight.ToString();
                        m_ocbAutoCenter.ComponentProperty["Inp_Feedrate.Value"] = m_Feedrate.ToString();
                        m_ocbAutoCenter.ComponentProperty["Inp_ZCoord.Value"] = m_SafeZ.ToString();
                        RaiseChangeFenu("..");      // 回上層
                        RaiseBrowserAction(this, new ActionEventArgs("DoAutoCenter"));
                    }
                    break;
                // When 4022 is not 1, "0" loads the manual page and "1" loads the three-point
                // page, each followed by the menu return and DoAutoCenter; when 4022 is 1 the
                // option is only stored, and other values change nothing but the field.
                case "Inp_OUTINMode":                                                                       // If change the Mode
                    m_ocbAutoCenter.ComponentValue[m_szFocusField] = m_szInputLineValue;
                    if (Cnc.RegistryVar[4022] != 1)
                    {
                        if (m_szInputLineValue == "0")                                                          // 外圓
                        {
                            m_szInOutOption = "0";
                            m_ocbAutoCenter.LoadPage(Paths.Res.RePath(@"Screen\AutoCenter\Brw_AutoCenter_Manual.xml"), true);
                            RaiseChangeFenu("..");      // 回上層
                            RaiseBrowserAction(this, new ActionEventArgs("DoAutoCenter"));
                        }

                        if (m_szInputLineValue == "1")                                                          // 內圓
                        {
                            m_szInOutOption = "1";
                            m_ocbAutoCenter.LoadPage(Paths.Res.RePath(@"Screen\AutoCenter\Brw_AutoCenter_ThreePts.xml"), true);   // 切換為3點中心
                            RaiseChangeFenu("..");      // 回上層
                            RaiseBrowserAction(this, new ActionEventArgs("DoAutoCenter"));
                        }
                    }
                    else
                    {
                        if (m_szInputLineValue == "0")                                                          // 外圓
                            m_szInOutOption = "0";

                        if (m_szInputLineValue == "1")                                                          // 內圓
                            m_szInOutOption = "1";
                    }
                    break;
                // Numeric fields update the cache first and then show the parsed double, so
                // "050.0" becomes 50; the cache is what main-page reloads restore.
                case "Inp_Length":
                    if (m_szInputLineValue == "") break;
                    m_LengthCenter = Convert.ToDouble(m_szInputLineValue);
                    m_ocbAutoCenter.ComponentValue[m_szFocusField] = m_LengthCenter;
                    break;
                case "Inp_Width":
                    if (m_szInputLineValue == "") break;
                    m_WidthCenter = Convert.ToDouble(m_szInputLineValue);
                    m_ocbAutoCenter.ComponentValue[m_szFocusField] = m_WidthCenter;
                    break;
                case "Inp_SafeDistance":
                    if (m_szInputLineValue == "") break;
                    m_SaftHeight = Convert.ToDouble(m_szInputLineValue);
                    m_ocbAutoCenter.ComponentValue[m_szFocusField] = m_SaftHeight;
                    break;
                case "Inp_Feedrate":
                    if (m_szInputLineValue == "") break;
                    m_Feedrate = Convert.ToDouble(m_szInputLineValue);
                    m_ocbAutoCenter.ComponentValue[m_szFocusField] = m_Feedrate;
                    break;
                case "Inp_ZCoord":
                    if (m_szInputLineValue == "") break;
                    m_SafeZ = Convert.ToDouble(m_szInputLineValue);
                    m_ocbAutoCenter.ComponentValue[m_szFocusField] = m_SafeZ;
                    break;
                // Kept as text; DoLatchAuxCord parses it as an integer later, so a value like
                // "1.5" is accepted here but refused there.
                case "Inp_WorkPieceNo":
                    m_ocbAutoCenter.ComponentProperty["Inp_WorkPieceNo.Value"] = m_szInputLineValue.ToString();
                    break;
                // Any other focused component receives the input as text, which may be empty.
                default:
                    m_ocbAutoCenter.ComponentValue[m_szFocusField] = m_szInputLineValue;
                    break;
            }

            // Focus returns to the browser after every edit that passed the authority check,
            // including after a page reload.
            m_ocbAutoCenter.Focus();
        }


        /// <summary>
        /// 更改工件座標系功能
        /// </summary>
        private void DoLatchAuxCord(object sender, EventArgs e)
        {
            // An empty or non-integer workpiece field gets the same message as a frame that
            // cannot be written.
            int nWorkpieceFrameIndex;

            // The Yes/No confirmation below is shown only when the index parses and the controller
            // reports it writable.
            if (!int.TryParse(m_ocbAutoCenter.ComponentProperty["Inp_WorkPieceNo.Value"], out nWorkpieceFrameIndex) || isWritableWorkPiece(nWorkpieceFrameIndex) == false)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Machine::SetInhibit"), ResMap.Lookup("MMI::Machine::Title"));
                return;
            }
            DialogResult nAnser = ShowMessageBox.Show(
                ResMap.Lookup("MMI::Machine::SetAuxToAssignCoord"),
                ResMap.Lookup("MMI::Machine::Title"),
                Frm_MMIMessageBox.InputButton.YesNo);

            // Only an explicit No stops the write; any other dialog result proceeds.
            if (nAnser == DialogResult.No)
                return;

            // The frame's X and Y origins are changed and the frame is stored back at the end; its
            // other components are not touched here.
            TWorkpieceFrame xWorkpieceFrame = Cnc.WorkpieceFrame[nWorkpieceFrameIndex];
            double fInputUnit = 0.001;
            // Cnc.Param[17] selects the size of one register count: 1 gives 0.01, 2 gives 0.001, 3
            // gives 0.0001, and any other value keeps the 0.001 default.
            switch (Cnc.Param[17])
            {
                case 1:
                    fInputUnit = (double)0.01;
                    break;
                case 2:
                    fInputUnit = (double)0.001;
                    break;
                case 3:
                    fInputUnit = (double)0.0001;
                    break;
            }

            double fMM_To_inch = 25.4;
            // In inch mode the unit is divided by 25.4; register 12345 at 0.001 gives 12.345 in SI
            // mode, or about 0.486 otherwise.
            double fPositionToSet = (Machine.State.isSI_Unit == false) ? fInputUnit / fMM_To_inch : fInputUnit;
            xWorkpieceFrame.Origin[0] = Cnc.PLC.RRegister[1026] * fPositionToSet;
            xWorkpieceFrame.Origin[1] = Cnc.PLC.RRegister[1029] * fPositionToSet;

            // When MPG shift is usable, system variables [1,1881] and [1,1882] are zeroed before
            // the frame is stored.
            if (Machine.MPGShiftUsable)
            {
                Cnc.SystemVar[1, 1881] = 0.000;
                Cnc.SystemVar[1, 1882] = 0.000;
            }
            // Stores the frame under the same index that passed the writability check.
            Cnc.WorkpieceFrame[nWorkpieceFrameIndex] = xWorkpieceFrame;
        }

        bool isWritableWorkPiece(int nWorkpieceFrameIndex)
        {
            // Wraps the controller check, with its first argument fixed at 1.
            return Cnc.IsCoordSysWritable(1, nWorkpieceFrameIndex);
        }

        #endregion

        #region Other Function

        /// <summary>
        /// Process InputLine 的輸入
        /// </summary>
        /// <param name="Value">InputLine 的值</param>
        private void ProcessInputLine(string Value)
        {
            // 是否輸入單位
            try
            {
                // Only the parse outcome matters and the converted value is discarded; a failure
                // blanks the shared m_szInputLineValue, which OnRequestEdit reads afterwards.
                Convert.ToDouble(Value);
            }
            catch
            {
                m_szInputLineValue = "";
            }
        }
        #endregion
    }
}
