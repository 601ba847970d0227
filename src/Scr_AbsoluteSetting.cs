/*
 * Shows the axes that use absolute encoders in pages of eight rows inside a browser page, with
 * each axis's home status as a coloured label, and lets the operator set the machine home or clear
 * the multi-turn encoder of the focused axis. m_AbsAxisStatusList runs parallel to
 * Machine.SerialServo.AbsUsageAxisIDList: On_Show fills it from the axes, a one-second timer
 * refreshes it while the screen is shown, and UpdatePageContext renders the current page from it.
 * Browser focus events track the focused row, and the number at the end of its name plus the
 * current page give the list index used by both actions. Leaving is refused while any axis is
 * still searching for home.
 */
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using System;
using System.Drawing;
using System.Windows.Forms;


namespace Calleno.MMICommon
{
    class Scr_AbsoluteSetting : ScreenBase
    {
        #region --- static property ---
        /// <summary>
        /// Rows per page; UpdatePageContext writes to Btn_Axis_1 to Btn_Axis_8 and Lab_Status_1 to
        /// Lab_Status_8 on every redraw.
        /// </summary>
        const int MAX_Row = 8;
        #endregion

        #region --- Private property ---
        /// <summary>
        /// Guards the one-time allocation of m_AbsAxisStatusList in InitialAxesStatusList.
        /// </summary>
        bool m_isInitial = false;
        /// <summary>
        /// Pages are 1-based; the total is recomputed on each show from the axis count.
        /// </summary>
        int m_nKeepTotalPage = 1, m_nKeepCurrentPage = 1;
        /// <summary>
        /// Names come from the browser's focus events; the number after the last underscore of the
        /// current name selects the row for actions.
        /// </summary>
        string m_szCurrentFocusName = "", m_szLastFocusName = "";
        private Timer m_tmr1000ms = null;
        private OCBrowser m_ocbAbsoluteSetting = null;
        /// <summary>
        /// Per-axis home status, indexed like AbsUsageAxisIDList. It can hold WAITSET, which this
        /// screen sets itself when an axis reports home OK.
        /// </summary>
        private Machine.Axis.E_Home_Status[] m_AbsAxisStatusList = null;
        #endregion

        #region --- public method ---

        public Scr_AbsoluteSetting()
        {
            this.ScreenName = "AbsoluteSetting";
            m_szHelpFile = ScreenName;
            InitFenuActionDic();
        }

        protected override void On_Init()
        {
            m_ocbAbsoluteSetting = new OCBrowser();
            m_tmr1000ms = new Timer();


            AddBrowserControlIntoScreen(m_ocbAbsoluteSetting);
            m_ocbAbsoluteSetting.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbAbsoluteSetting.Location = new System.Drawing.Point(0, 0);
            m_ocbAbsoluteSetting.Size = new Size(this.Width, this.Height);

            m_tmr1000ms.Interval = 1000;
            m_tmr1000ms.Tick += new EventHandler(tmr_1000ms_Tick);
            // The timer stays off until On_Show, so the status list exists before the first tick
            // reads it.
            m_tmr1000ms.Enabled = false;

            m_ocbAbsoluteSetting.OnFocusChanged += OCB_AbsoluteSetting_OnFocusChanged;
            ClientSize = ReLayout.Size(800, 470);
            m_ocbAbsoluteSetting.LoadPage(Paths.Res.RePath(@"Screen\AbsoluteSetting\Brw_AbsoluteSetting_Main.xml"), true);

        }

        protected override void On_Show()
        {
            // Order matters: pages are counted and the status list filled before UpdatePageContext
            // reads both.
            CalculateTotalPage();
            InitialAxesStatusList();
            UpdatePageContext();
            m_ocbAbsoluteSetting.Focus();

            m_tmr1000ms.Enabled = true;
        }

        protected override void OnResize(EventArgs e)
        {
            Rectangle clientRect = GetClientRect();
            //--- modify control width and height ---
            if (m_ocbAbsoluteSetting != null)
            {
                m_ocbAbsoluteSetting.Location = new System.Drawing.Point(clientRect.X, clientRect.Y);
                m_ocbAbsoluteSetting.Size = new Size(clientRect.Width, clientRect.Height);
            }

            base.OnResize(e);
        }

        protected override void On_Hide(Object sender, ActionEventArgs e)
        {
            // Axes left as WAITSET while the screen was open are recorded as SET when it hides.
            for (int i = 0; i < Machine.SerialServo.AbsUsageAxisIDList.Count; i++)
            {
                if (m_AbsAxisStatusList[i] == Machine.Axis.E_Home_Status.WAITSET)
                {
                    m_AbsAxisStatusList[i] = Machine.Axis.E_Home_Status.SET;
                }
            }
            m_tmr1000ms.Enabled = false;
        }

        #endregion

        #region --- private method ---

        #region -- Ctrl --
        private void InitFenuActionDic()
        {
            AddAction("DoShowAbsHomeSet", DoShowAbsHomeSet);
            AddAction("ExitAbsHomeSet", ExitAbsHomeSet);
        }

        private void DoShowAbsHomeSet(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            RaiseChangeFenu("AbsHomeSet");
        }

        private void ExitAbsHomeSet(object sender, EventArgs e)
        {
            // Home search must finish first: if any absolute axis is still SEARCHING, the operator
            // is warned and kept on the AbsHomeSet fenu.
            foreach (int nAxisNum in Machine.SerialServo.AbsUsageAxisIDList)
            {
                if (Machine.Axis.GetHomeStatus(nAxisNum) == Machine.Axis.E_Home_Status.SEARCHING)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::AbsoluteSetting::NoLeaveBeforeSearchHomeDone"));
                    RaiseChangeFenu("AbsHomeSet");
                    return;
                }
            }
            RaiseBackPreScreen();
            RaiseChangeFenu("SerialTunning");
        }

        protected internal override void On_KeyDown(Object sender, KeyEventArgs e)
        {
            // Page Down moves forward and Page Up moves back; both wrap around at the ends.
            if (e.KeyCode == Keys.Next)
            {
                ChangeCurrentPageUp(false);
                return;
            }
            if (e.KeyCode == Keys.Prior)
            {
                ChangeCurrentPageUp(true);
                return;
            }
        }

        protected internal override void ProcessAction(Object sender, ActionEventArgs e)
        {
            DialogResult tUserSureAbsSet;
            int nSelectIndex;
            int nAxisID;

            switch (e.Action)
            {
                case "DoSetMachineHome":
                    // Home set is refused with a message box when the servo layer reports it is
                    // not allowed now.
                    if (!Machine.SerialServo.EnableAbsHomeSet())
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::AbsoluteSetting::AbsHomeSetEntranceCondition"), "",
                                            Frm_MMIMessageBox.InputButton.OK);
                        return;
                    }

                    // Row index from the focused name, whose trailing number is 1-based within the
                    // page. Example: page 2 with Btn_Axis_3 focused gives (2 - 1) * 8 + 3 - 1 =
                    // 10, the eleventh axis in the list.
                    nSelectIndex = (m_nKeepCurrentPage - 1) * MAX_Row + Convert.ToInt32(m_szCurrentFocusName.Substring(m_szCurrentFocusName.LastIndexOf("_") + 1)) - 1;
                    // Focus on an empty row of the last page gives an index past the list, and
                    // nothing is done.
                    if (nSelectIndex < 0 || nSelectIndex >= Machine.SerialServo.AbsUsageAxisIDList.Count) break;
                    tUserSureAbsSet = DialogResult.Yes;

                    // An axis that is already SET or waiting to be set needs a Yes from the
                    // operator before its home is overwritten; other statuses go straight through.
                    if (m_AbsAxisStatusList[nSelectIndex] == Machine.Axis.E_Home_Status.WAITSET ||
                        m_AbsAxisStatusList[nSelectIndex] == Machine.Axis.E_Home_Status.SET)
                    {
                        tUserSureAbsSet = ShowMessageBox.Show(ResMap.Lookup("MMI::AbsoluteSetting::QueryUpdateSet"),
                                                              ResMap.Lookup("MMI::AbsoluteSetting::AbsUpdateTitle"),
                                                              Frm_MMIMessageBox.InputButton.YesNo);
                    }

                    if (tUserSureAbsSet != DialogResult.Yes) break;

                    nAxisID = Machine.SerialServo.AbsUsageAxisIDList[nSelectIndex];
                    // The page is not redrawn here; the displayed status is refreshed from the
                    // axis on the next timer tick.
                    SetAbsHome(nAxisID);
                    break;

                case "DoResumeAbsHomeSet":
                    // Redraws the page, which also sets every visible status label back to
                    // Enabled.
                    UpdatePageContext();
                    break;

                case "DoSuspendAbsHomeSet":
                    // Disables all eight status labels, including hidden rows, until
                    // DoResumeAbsHomeSet redraws the page.
                    for (int i = 0; i < MAX_Row; i++)
                    {
                            m_ocbAbsoluteSetting.ComponentProperty[String.Format("Lab_Status_{0}.Enabled", (i + 1))] = "False";
                    }
                    break;

                case "DoClearEncoder":
                    // Clearing is only allowed while Machine.Status.isNotReady is true; otherwise
                    // a message shows the entry condition.
                    if (!Machine.Status.isNotReady)
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::AbsoluteSetting::AbsEncClearEntranceCondition"), "",
                                            Frm_MMIMessageBox.InputButton.OK);
                        return;
                    }

                    // Same page-and-suffix index as for DoSetMachineHome.
                    nSelectIndex = (m_nKeepCurrentPage - 1) * MAX_Row + Convert.ToInt32(m_szCurrentFocusName.Substring(m_szCurrentFocusName.LastIndexOf("_") + 1)) - 1;
                    if (nSelectIndex < 0 || nSelectIndex >= Machine.SerialServo.AbsUsageAxisIDList.Count) break;
                    nAxisID = Machine.SerialServo.AbsUsageAxisIDList[nSelectIndex];
                    ClearMultiTurnAbsEnc(nAxisID);
                    break;
            }
        }
        #endregion

        private void UpdateAbsAxisStatus(int nAbsAxisNum, Machine.Axis.E_Home_Status tType)
        {
            // Stores one axis's status by list index and redraws the whole page.
            m_AbsAxisStatusList[nAbsAxisNum] = tType;
            UpdatePageContext();
        }

        void ClearMultiTurnAbsEnc(int nAxisID)
        {
            // The kernel call returns one of the four results below, and each is mapped to a
            // message and an RGB colour string.
            var tRet = Calleno.KrnlAPI.SerialServo.API.SerialDeviceClearMultiTurnAbsEnc(nAxisID);
            string szMessage = "";
            string szColor = "";

            // A result outside these four leaves both strings empty.
            switch (tRet)
            {
                case SerialServoEnum.EClearMultiTurnAbsEncResult.Unsupport:
                    szMessage = ResMap.Lookup("MMI::AbsoluteSetting::ClearEncNotSupport");
                    szColor = "128, 128, 128";
                    break;
                case SerialServoEnum.EClearMultiTurnAbsEncResult.NotSvOff:
                    szMessage = ResMap.Lookup("MMI::AbsoluteSetting::ClearEncNotSVOff");
                    szColor = "255, 0, 0";
                    break;
                case SerialServoEnum.EClearMultiTurnAbsEncResult.Success:
                    szMessage = ResMap.Lookup("MMI::AbsoluteSetting::ClearEncSuccess");
                    szColor = "0, 255, 0";
                    break;
                case SerialServoEnum.EClearMultiTurnAbsEncResult.Fail:
                    szMessage = ResMap.Lookup("MMI::AbsoluteSetting::ClearEncFail");
                    szColor = "255,128,0";
                    break;
            }

            // The focused row's caption names the axis in the result area, so the clear result
            // appears beside the axis it was run on.
            m_ocbAbsoluteSetting.ComponentProperty["Lab_Axis_ClearEnc.Caption"] = m_ocbAbsoluteSetting.ComponentProperty[m_szCurrentFocusName + ".Caption"];
            m_ocbAbsoluteSetting.ComponentProperty["Lab_Status_ClearEnc.Caption"] = szMessage;
            m_ocbAbsoluteSetting.ComponentProperty["Lab_Status_ClearEnc.ForeColor"] = szColor;
        }

        private void SetAbsHome(int nAxisID)
        {
            // Sets the machine position of the axis to 0 through the CNC call.
            Cnc.NcSetMachinePosition(nAxisID, 0);
        }

        void OCB_AbsoluteSetting_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            // The previously focused component goes back to a black background, and the new one is
            // highlighted yellow.
            m_szLastFocusName = m_szCurrentFocusName;
            m_szCurrentFocusName = e.ComponentName;
            m_ocbAbsoluteSetting.ComponentProperty[m_szLastFocusName + ".BackColor"] = "0,0,0";
            m_ocbAbsoluteSetting.ComponentProperty[m_szCurrentFocusName + ".BackColor"] = "255,255,0";
        }



        //----- method ---------------------------------------
        void CalculateTotalPage()
        {
            // Ceiling division: 17 axes give 17 / 8 = 2 plus 1 for the remainder, so 3 pages; 16
            // give exactly 2, and an empty list gives 0.
            m_nKeepTotalPage = Machine.SerialServo.AbsUsageAxisIDList.Count / MAX_Row;
            m_nKeepTotalPage += Machine.SerialServo.AbsUsageAxisIDList.Count % MAX_Row > 0 ? 1 : 0;
        }
        //----- method ---------------------------------------
        void ChangeCurrentPageUp(bool isPageup)
        {
            if (isPageup == true)
            {
                // Moving back from page 1 wraps to the last page.
                m_nKeepCurrentPage--;
                if (m_nKeepCurrentPage < 1)
                {
                    m_nKeepCurrentPage = m_nKeepTotalPage;
                }

            }
            else
            {
                m_nKeepCurrentPage++;
                if (m_nKeepCurrentPage > m_nKeepTotalPage)
                {
                    m_nKeepCurrentPage = 1;
                }
            }
            UpdatePageContext();
        }

        void InitialAxesStatusList()
        {
            // The array is sized from the axis count on the first show only. Later shows reuse it
            // and reload every entry from Machine.Axis.GetHomeStatus.
            if (m_isInitial == false)
            {
                m_AbsAxisStatusList = new Machine.Axis.E_Home_Status[Machine.SerialServo.AbsUsageAxisIDList.Count];
                m_isInitial = true;
            }

            for (int nIndex = 0; nIndex < Machine.SerialServo.AbsUsageAxisIDList.Count; nIndex++)
            {
                m_AbsAxisStatusList[nIndex] = Machine.Axis.GetHomeStatus(Machine.SerialServo.AbsUsageAxisIDList[nIndex]);
            }
        }

        void UpdatePageContext()
        {
            // calcute current page axis count
            int nRealRow = Math.Min(MAX_Row, Machine.SerialServo.AbsUsageAxisIDList.Count - (m_nKeepCurrentPage - 1) * MAX_Row);

            // nRealRow is the number of axes on this page. With 17 axes, page 3 gives min(8, 17 -
            // 16) = 1, so row 1 is filled and rows 2 to 8 are hidden.
            for (int nBtnNum = 0; nBtnNum < MAX_Row; nBtnNum++)
            {
                if (nRealRow > nBtnNum)
                {
                    int nAxisListIndex = ((int)m_nKeepCurrentPage - 1) * MAX_Row + nBtnNum;
                    m_ocbAbsoluteSetting.ComponentProperty[String.Format("Btn_Axis_{0}.Visible", (nBtnNum + 1))] = "True";
                    // The axis ID taken from the list is passed to GetName minus one.
                    m_ocbAbsoluteSetting.ComponentProperty[String.Format("Btn_Axis_{0}.Caption", (nBtnNum + 1))] = Machine.Axis.GetName(Machine.SerialServo.AbsUsageAxisIDList[nAxisListIndex] - 1, true);
                    m_ocbAbsoluteSetting.ComponentProperty[String.Format("Lab_Status_{0}.Visible", (nBtnNum + 1))] = "True";
                    // Re-enabling the label undoes DoSuspendAbsHomeSet.
                    m_ocbAbsoluteSetting.ComponentProperty[String.Format("Lab_Status_{0}.Enabled", (nBtnNum + 1))] = "True";
                    m_ocbAbsoluteSetting.ComponentProperty[String.Format("Lab_Status_{0}.Caption", (nBtnNum + 1))] = GetAbsAxisStatus(nAxisListIndex);
                    m_ocbAbsoluteSetting.ComponentProperty[String.Format("Lab_Status_{0}.BackColor", (nBtnNum + 1))] = GetAbsAxisBackColor(nAxisListIndex);
                }
                else
                {
                    m_ocbAbsoluteSetting.ComponentProperty[String.Format("Btn_Axis_{0}.Visible", (nBtnNum + 1))] = "False";
                    m_ocbAbsoluteSetting.ComponentProperty[String.Format("Lab_Status_{0}.Visible", (nBtnNum + 1))] = "False";
                }

            }
            // Page indicator in the form [current/total], for example [2/3].
            m_ocbAbsoluteSetting.ComponentProperty["Lab_Page.Caption"] = String.Format("[{0}/{1}]", m_nKeepCurrentPage, m_nKeepTotalPage);
        }

        void tmr_1000ms_Tick(Object sender, EventArgs e)
        {
            for (int nIndex = 0; nIndex < Machine.SerialServo.AbsUsageAxisIDList.Count; nIndex++)
            {
                // An axis reporting home OK is shown as WAITSET unless it is already SET, and that
                // WAITSET lasts until On_Hide turns it into SET. Axes that are not home OK take
                // their status straight from the axis.
                if (Machine.Axis.isHomeOK(Machine.SerialServo.AbsUsageAxisIDList[nIndex]))
                {
                    if (m_AbsAxisStatusList[nIndex] != Machine.Axis.E_Home_Status.SET)
                    {
                        m_AbsAxisStatusList[nIndex] = Machine.Axis.E_Home_Status.WAITSET;
                    }
                }
                else
                {
                    m_AbsAxisStatusList[nIndex] = Machine.Axis.GetHomeStatus(Machine.SerialServo.AbsUsageAxisIDList[nIndex]);
                }
            }
            // The whole page is redrawn on every tick.
            UpdatePageContext();
        }
        //----- method ---------------------------------------
        string GetAbsAxisStatus(int nAbsAxisNum)
        {
            // An out-of-range index yields an empty caption instead of throwing.
            if (nAbsAxisNum < 0 ||
                nAbsAxisNum >= Machine.SerialServo.AbsUsageAxisIDList.Count)
            {
                return "";
            }
            string szStatus = "";

            // A status not listed here also gives an empty caption.
            switch (m_AbsAxisStatusList[nAbsAxisNum])
            {
                case Machine.Axis.E_Home_Status.UNSET:
                    szStatus = ResMap.Lookup("MMI::AbsoluteSetting::TippsUnsetContext");
                    break;
                case Machine.Axis.E_Home_Status.WAITSET:
                    szStatus = ResMap.Lookup("MMI::AbsoluteSetting::TippsWaitSetContext");
                    break;
                case Machine.Axis.E_Home_Status.SET:
                    szStatus = ResMap.Lookup("MMI::AbsoluteSetting::TippsSetContext");
                    break;
                case Machine.Axis.E_Home_Status.SEARCHING:
                    szStatus = ResMap.Lookup("MMI::AbsoluteSetting::TippsSearchContext");
                    break;
                case Machine.Axis.E_Home_Status.FAIL:
                    szStatus = ResMap.Lookup("MMI::AbsoluteSetting::TippsFailContext");
                    break;
            }
            return szStatus;
        }

        string GetAbsAxisBackColor(int nAbsAxisNum)
        {
            if (nAbsAxisNum < 0 ||
                nAbsAxisNum >= Machine.SerialServo.AbsUsageAxisIDList.Count)
            {
                return "";
            }
            string szColor = "";

            // RGB strings: red for unset, yellow for waiting, green for set, purple for searching
            // and orange for failed.
            switch (m_AbsAxisStatusList[nAbsAxisNum])
            {
                case Machine.Axis.E_Home_Status.UNSET:
                    szColor = "255,0,0";
                    break;
                case Machine.Axis.E_Home_Status.WAITSET:
                    szColor = "255,255,0";
                    break;
                case Machine.Axis.E_Home_Status.SET:
                    szColor = "0,255,0";
                    break;
                case Machine.Axis.E_Home_Status.SEARCHING:
                    szColor = "128,0,255";
                    break;
                case Machine.Axis.E_Home_Status.FAIL:
                    szColor = "255,128,0";
                    break;
            }
            return szColor;
        }

        #endregion
    }

}
