/*
 * A screen for resetting serial servo parameters to their defaults on operator-chosen axes and
 * spindles. One of three actions picks the axis group (all, SPLC or ROT), loads the matching
 * browser page and fills its checkbox slots through InitMenu. DoSelectCurFocusItem toggles the
 * focused checkbox. DoResetParam checks the CNC status, gathers the selected axes through
 * UpdateResetAxisList and starts a reset on each one. A one-second timer then runs CheckResetDone
 * until no axis is still in progress, and it reports any failures. InitMenu and
 * UpdateResetAxisList must number the slots the same way.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using static Calleno.OpenCNC.Cnc;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC.Threading;

namespace Calleno.MMICommon
{
    internal class Scr_SerialParamReset : ScreenBase
    {        
        #region Dlcare private member variable
        private OCBrowser m_ocbSerialParam;
        /// <summary>
        /// Relative page paths; Paths.Res.RePath resolves them when a page is loaded.
        /// </summary>
        private string m_szBrowserResetNormalAxis = @"Screen\SerialParamReset\Brw_SerialParamReset_main.xml";
        private string m_szBrowserResetSPLCAxis = @"Screen\SerialParamReset\Brw_SerialParamReset_PLC.xml";
        private string m_szBrowserResetRotAxis = @"Screen\SerialParamReset\Brw_SerialParamReset_ROT.xml";
        /// <summary>
        /// Set by the browser focus event and used to build the "&lt;name&gt;.Select" property that
        /// DoSelectCurFocusItem toggles.
        /// </summary>
        private string m_szCurrentFocusName;
        /// <summary>
        /// Created for each reset run in DoResetParam, then closed and set to null in
        /// CheckResetDone.
        /// </summary>
        Frm_ProgressBox m_ProgressBar;
        private Timer m_tmrCheckResetDone;
        /// <summary>
        /// Replaced by each group-selection action, so InitMenu, the reset calls and the status
        /// polling all work on the group chosen last.
        /// </summary>
        private IServoInfo AxisServoInfo;
        private SerialServoEnum.AxisType m_CurAxisType;
        public struct AxisResetInfo
        {
            public int nAxisID;
            public string szAxisName;
        }
        /// <summary>
        /// Number of axis checkbox slots that ClearResetMenu hides. It stays 0 until a
        /// group-selection action has run.
        /// </summary>
        private int m_nMaxAxisNum;
        /// <summary>
        /// Filled by UpdateResetAxisList, read by ResetSerialParam and by each timer tick, and
        /// cleared once all resets have finished.
        /// </summary>
        List<AxisResetInfo> m_ResetAxisList = new List<AxisResetInfo>();
        #endregion // Dlcare private member variable

        #region Dlcare Interface
        public Scr_SerialParamReset()
        {
            ScreenName = "SerialParamReset";
            m_szHelpFile = ScreenName;
            // Registers each handler under its action name. The names must match the ones the
            // screen's pages and menus invoke.
            InitFenuActionDic();
            // Starts with the all-axes group; each selection action overwrites it.
            AxisServoInfo = Machine.SerialServo.GetServoInfo(SerialServoEnum.AxisType.AType_All);
        }
        #endregion // Dlcare Interface

        #region Dlcare OverRide
        protected override void On_Init()
        {            
            /* browser */
            m_ocbSerialParam = new OCBrowser();
            /* push to controls list */
            AddBrowserControlIntoScreen(m_ocbSerialParam);
            /* set browser property*/
            m_ocbSerialParam.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbSerialParam.Location = new Point(0, 0);
            m_ocbSerialParam.Size = new Size(Width, Height);
            m_ocbSerialParam.BorderStyle = BorderStyle.None;
            m_ocbSerialParam.OnFocusChanged += OCB_SerialParam_OnFocusChanged;
            #region Re-layout
            this.ClientSize = Tools.ReLayout.Size(800, 470);
            #endregion
            m_tmrCheckResetDone = new Timer();
            // Polls once per second. The timer stays disabled until DoResetParam starts a reset
            // run.
            m_tmrCheckResetDone.Interval = 1000;
            m_tmrCheckResetDone.Enabled = false;
            m_tmrCheckResetDone.Tick += CheckResetDone;
        }

        protected override void On_Show()
        {
            m_ocbSerialParam.Focus();
        }

        protected override void OnResize(EventArgs e)
        {
            // The browser is created only in On_Init, so a resize before that finds it null and
            // only the base handling runs.
            Rectangle screenRect = GetClientRect();
            // set browser
            if (m_ocbSerialParam != null)
            {
                m_ocbSerialParam.Location = new Point(screenRect.X, screenRect.Y);
                m_ocbSerialParam.Size = new Size(screenRect.Width, screenRect.Height);
            }
            base.OnResize(e);
        }
        #endregion OverRide

        #region Dlcare utility function
        private void InitFenuActionDic()
        {
            AddAction("DoResetSerialNormal", DoResetSerialNormal);
            AddAction("DoResetSerialPLC", DoResetSerialPLC);
            AddAction("DoResetSerialROT", DoResetSerialROT);
            AddAction("ExitSerialDefault", ExitSerialDefault);
            AddAction("DoSelectCurFocusItem", DoSelectCurFocusItem);
            AddAction("DoRestoreParam", DoResetParam);
        }

        /// <summary>
        /// The servo info, the axis type and the slot count are set before InitMenu, because
        /// InitMenu and ClearResetMenu read them. InitMenu runs after LoadPage so its property
        /// writes land on the newly loaded page's components.
        /// </summary>
        private void DoResetSerialNormal(object sender, EventArgs e)
        {
            AxisServoInfo = Machine.SerialServo.GetServoInfo(SerialServoEnum.AxisType.AType_All);
            m_CurAxisType = SerialServoEnum.AxisType.AType_All;
            // Axis checkbox slots to hide on this page.
            m_nMaxAxisNum = 18;
            RaiseSwitchScreen();
            m_ocbSerialParam.LoadPage(Paths.Res.RePath(m_szBrowserResetNormalAxis), true);
            InitMenu();
        }
        private void DoResetSerialPLC(object sender, EventArgs e)
        {
            AxisServoInfo = Machine.SerialServo.GetServoInfo(SerialServoEnum.AxisType.AType_SPLC);
            m_CurAxisType = SerialServoEnum.AxisType.AType_SPLC;
            // Axis checkbox slots to hide on the SPLC page.
            m_nMaxAxisNum = 32;
            RaiseSwitchScreen();
            m_ocbSerialParam.LoadPage(Paths.Res.RePath(m_szBrowserResetSPLCAxis), true);
            InitMenu();
        }
        private void DoResetSerialROT(object sender, EventArgs e)
        {
            AxisServoInfo = Machine.SerialServo.GetServoInfo(SerialServoEnum.AxisType.AType_ROT);
            m_CurAxisType = SerialServoEnum.AxisType.AType_ROT;
            // Axis checkbox slots to hide on the ROT page.
            m_nMaxAxisNum = 3;
            RaiseSwitchScreen();
            m_ocbSerialParam.LoadPage(Paths.Res.RePath(m_szBrowserResetRotAxis), true);
            InitMenu();
        }

        private void ExitSerialDefault(object sender, EventArgs e)
        {
            RaiseBackPreScreen();
        }

        private void OCB_SerialParam_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            // Holds the component name only; the Select property is built from it when the toggle
            // action runs.
            m_szCurrentFocusName = e.ComponentName;
        }

        /// <summary>
        /// Hides all slots, then gives one slot to each servo that supports parameter reset, in
        /// servo order. In the all-axes group a spindle axis takes the next spindle slot and any
        /// other axis takes the next axis slot; in the other groups every axis takes an axis slot.
        /// For example, with servos X, S1 and Y (S1 a spindle), X gets AxisItem1, S1 gets
        /// SpindleItem1 and Y gets AxisItem2.
        /// </summary>
        private void InitMenu()
        {
            string szCaption = "";
            string szVisible = "";
            bool bHasAxes = false;
            bool bHasSpindle = false;
            ClearResetMenu();

            int axisIdx = 1;
            int spindleIdx = 1;

            for (int i = 0; i < AxisServoInfo.GetNumOfSerialServo(); ++i)
            {
                Machine.SerialServo.AxisInfo tAxisInfo = AxisServoInfo.GetAxisInfo(i);
                if (!AxisServoInfo.isSupportParamReset(tAxisInfo.nAxisID)) continue;

                if (m_CurAxisType == SerialServoEnum.AxisType.AType_All && Machine.SerialServo.isSpindleAxis(tAxisInfo.nAxisID))
                {
                    szCaption = string.Format("SpindleItem.Cbx_SpindleItem{0}.Caption", spindleIdx);
                    // The index is post-incremented only here, so the Caption and Visible keys
                    // share the same slot number before it advances.
                    szVisible = string.Format("SpindleItem.Cbx_SpindleItem{0}.Visible", spindleIdx++);
                    m_ocbSerialParam.ComponentProperty[szCaption] = tAxisInfo.szName;
                    m_ocbSerialParam.ComponentProperty[szVisible] = "True";
                    bHasSpindle = true;
                }
                else
                {
                    szCaption = string.Format("AxisItem.Cbx_AxisItem{0}.Caption", axisIdx);
                    szVisible = string.Format("AxisItem.Cbx_AxisItem{0}.Visible", axisIdx++);
                    m_ocbSerialParam.ComponentProperty[szCaption] = tAxisInfo.szName;
                    m_ocbSerialParam.ComponentProperty[szVisible] = "True";
                    bHasAxes = true;
                }
            }
            // A group that received no entry also has its select-all checkbox hidden.
            if (!bHasAxes) m_ocbSerialParam.ComponentProperty["AxisItem.Cbx_SelectAllAxes.Visible"] = "False";
            if (!bHasSpindle) m_ocbSerialParam.ComponentProperty["SpindleItem.Cbx_SelectAllSpindle.Visible"] = "False";
        }


        private void ClearResetMenu()
        {
            // Spindle slots are hidden only in the all-axes group, because only that group places
            // spindles in them.
            if (m_CurAxisType == SerialServoEnum.AxisType.AType_All)
            {
                // Eight spindle slots are cleared.
                for (int i = 0; i < 8; i++)
                {
                    string szVisible = string.Format("SpindleItem.Cbx_SpindleItem{0}.Visible", i + 1);
                    m_ocbSerialParam.ComponentProperty[szVisible] = "False";
                }
            }

            for (int i = 0; i < m_nMaxAxisNum; i++)
            {
                string szVisible = string.Format("AxisItem.Cbx_AxisItem{0}.Visible", i + 1);
                m_ocbSerialParam.ComponentProperty[szVisible] = "False";
            }
        }

        private void DoSelectCurFocusItem(object sender, EventArgs e)
        {
            string szSelectItemFocus = string.Format("{0}.Select", m_szCurrentFocusName);
            // Only the exact strings "False" and "True" are toggled; any other value of the
            // property is left unchanged.
            if (m_ocbSerialParam.ComponentProperty[szSelectItemFocus] == "False")
            {
                m_ocbSerialParam.ComponentProperty[szSelectItemFocus] = "True";
            }
            else if (m_ocbSerialParam.ComponentProperty[szSelectItemFocus] == "True")
            {
                m_ocbSerialParam.ComponentProperty[szSelectItemFocus] = "False";
            }
        }

        private void DoResetParam(object sender, EventArgs e)
        {
            // A reset starts only when the CNC reports the transferable status; otherwise a
            // message is shown and nothing changes.
            if (State.CncStatus != ECncStatus.EStatus_Transferable)
            {
                ShowMessageBox.Show(ResMap.Lookup("Browser::RestoreSerialDefault::TransferNotReady"));
                return;
            }
            m_ProgressBar = new Frm_ProgressBox();
            m_ProgressBar.Update(ResMap.Lookup("Browser::RestoreSerialDefault::OngoingReset"), 0);
            ResetSerialParam();
            // Progress moves to 50 once all resets have been started, and CheckResetDone moves it
            // to 100. Starting the timer is the last step, so polling only ever sees a filled axis
            // list.
            m_ProgressBar.Update(ResMap.Lookup("Browser::RestoreSerialDefault::OngoingReset"), 50);
            m_tmrCheckResetDone.Enabled = true;
        }

        /// <summary>
        /// Only starts a reset on each selected axis; completion is detected later by polling the
        /// reset status.
        /// </summary>
        private void ResetSerialParam()
        {
            UpdateResetAxisList();
            for (int i = 0; i < m_ResetAxisList.Count; i++)
            {
                int nAxisID = m_ResetAxisList[i].nAxisID;
                AxisServoInfo.ParamReset(nAxisID);
            }
        }

        private void UpdateResetAxisList()
        {
            string szVisible = "";
            string szSelect = "";
            // Rebuilt from the current checkbox states on every reset, so a selection change
            // between runs takes effect.
            m_ResetAxisList.Clear();
            int axisIdx = 1;
            int spindleIdx = 1;

            // Like InitMenu, this loop skips axes without reset support, so the slot numbers here
            // and in InitMenu line up.
            for (int i = 0; i < AxisServoInfo.GetNumOfSerialServo(); ++i)
            {
                Machine.SerialServo.AxisInfo tAxisInfo = AxisServoInfo.GetAxisInfo(i);
                if (!AxisServoInfo.isSupportParamReset(tAxisInfo.nAxisID)) continue;

                if (m_CurAxisType == SerialServoEnum.AxisType.AType_All && Machine.SerialServo.isSpindleAxis(tAxisInfo.nAxisID))
                {
                    szVisible = string.Format("SpindleItem.Cbx_SpindleItem{0}.Visible", spindleIdx);
                    szSelect = string.Format("SpindleItem.Cbx_SpindleItem{0}.Select", spindleIdx);
                    string szCaption = string.Format("SpindleItem.Cbx_SpindleItem{0}.Caption", spindleIdx);
                    spindleIdx++;
                }
                else
                {
                    szVisible = string.Format("AxisItem.Cbx_AxisItem{0}.Visible", axisIdx);
                    szSelect = string.Format("AxisItem.Cbx_AxisItem{0}.Select", axisIdx);
                    string szCaption = string.Format("AxisItem.Cbx_AxisItem{0}.Caption", axisIdx);
                    axisIdx++;
                }

                // Selected means the slot is not hidden and its Select property is not "False".
                if (m_ocbSerialParam.ComponentProperty[szVisible] == "False" || m_ocbSerialParam.ComponentProperty[szSelect] == "False")
                    continue;

                AxisResetInfo tResetInfo = new AxisResetInfo();
                tResetInfo.nAxisID = tAxisInfo.nAxisID;
                tResetInfo.szAxisName = tAxisInfo.szName;
                m_ResetAxisList.Add(tResetInfo);
            }
        }

        /// <summary>
        /// Returns on the first axis still in progress and leaves the timer running, so the whole
        /// list is checked again on the next tick. Failed axes are collected only on the pass where
        /// none is still going. For example, if axis A has finished and axis B is still going, the
        /// tick returns; if on a later tick A has finished and B reports an error, the message
        /// lists B.
        /// </summary>
        private void CheckResetDone(object sender, EventArgs e)
        {
            SerialServoEnum.EParamResetStatus eStatus;
            string szWarningMsg = "";
            for (int i = 0; i < m_ResetAxisList.Count; i++)
            {
                int nAxisID = m_ResetAxisList[i].nAxisID;
                eStatus = AxisServoInfo.GetParamResetStatus(nAxisID);
                if (eStatus == SerialServoEnum.EParamResetStatus.EPrm_GOING)
                    return;

                if (eStatus == SerialServoEnum.EParamResetStatus.EPrm_ERROR)
                    szWarningMsg += "\n" + m_ResetAxisList[i].szAxisName;
            }

            // The timer is disabled before any message box is shown, so it cannot fire again while
            // the box is open.
            m_tmrCheckResetDone.Enabled = false;
            m_ProgressBar.Update(ResMap.Lookup("Browser::RestoreSerialDefault::OngoingReset"), 100);
            if (m_ProgressBar != null)
            {
                m_ProgressBar.Close();
                m_ProgressBar = null;
            }
            // Clearing the list leaves nothing to poll before the next reset run.
            m_ResetAxisList.Clear();

            if (szWarningMsg.Length > 0)
            {
                // The failure text comes first, then one failed axis name per line.
                szWarningMsg = ResMap.Lookup("Browser::RestoreSerialDefault::ResetSerialAxisFail") + szWarningMsg;
                ShowMessageBox.Show(szWarningMsg);
                return;
            }

            ShowMessageBox.Show(ResMap.Lookup("Browser::RestoreSerialDefault::RestoreSerialSuccess"));
        }
        #endregion Dlcare utility function
    }
}    
