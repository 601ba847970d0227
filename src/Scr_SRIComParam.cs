/*
 * Screen that shows and edits the per-port serial settings held by CallenoRemoteInterface.SRI,
 * inside a browser page loaded from an XML layout. On_Init builds the browser and a 300 ms timer.
 * On_Show checks that SRI initialized, copies each port's config into grid cells through
 * RefreshParam and starts the timer; On_Hide stops it. Each cell edit is decoded from the
 * component name, applied to that port's config with SetComConfigData, and marks the screen
 * modified. Saving goes through SaveComPortConfig, either from its own action or from the exit
 * prompt, and the timer only updates the measured scan time labels.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC.Threading;
using CallenoRemoteInterfaceStruct = Calleno.OpenCNC.CallenoRemoteInterfaceStruct;
using CallenoRemoteInterfaceEnum = Calleno.OpenCNC.CallenoRemoteInterfaceEnum;

namespace Calleno.MMICommon
{
    internal class Scr_SRIComParam : ScreenBase
    {
        #region DataMember

        /// <summary>
        /// Hosts the whole page; its ComponentProperty map is addressed with keys like
        /// "ParamGrid.Inp_Timeout[2].Value", where the bracketed number is the one-based port
        /// number.
        /// </summary>
        private OCBrowser m_ocbComParam;

        private System.Windows.Forms.Timer m_tmr300ms;

        /// <summary>
        /// Set by each accepted cell edit and cleared on show, on save and after the exit prompt;
        /// DoExitComPortInfo asks to save only while it is true.
        /// </summary>
        private bool m_bModified;
        #endregion

        #region Constructor/Init

        public Scr_SRIComParam()
        {
            this.ScreenName = "SRIComParam";
            this.m_szHelpFile = this.ScreenName;

            this.InitFenuActionDic();
        }

        protected override void On_Hide(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            // Stops both the polling timer and browser refresh while hidden; On_Show turns them
            // back on.
            this.m_tmr300ms.Enabled = false;
            this.m_ocbComParam.RefreshEnabled = false;
        }

        #endregion

        #region Private Method

        protected internal override void On_KeyDown(object sender, KeyEventArgs e)
        {
            // The browser is created only in On_Init, so until then there is nothing to act on.
            if (m_ocbComParam == null)
            {
                return;
            }

            // Return on a device-info button (e.g. ParamGrid.Btn_DeviceInfo[2]) opens that port's
            // device info; other keys and components are ignored here.
            if (m_szFocusComponent.IndexOf("Btn_DeviceInfo") >= 0)
            {
                if (e.KeyCode == Keys.Return)
                {
                    DoShowDeviceInfo(this, e);
                }
            }
        }

        protected internal override void SetChildFocus()
        {
            if (m_ocbComParam != null)
            {
                m_ocbComParam.Focus();
            }
        }

        protected override void On_Init()
        {
            this.m_ocbComParam = new OCBrowser();
            this.m_tmr300ms = new System.Windows.Forms.Timer();

            this.AddBrowserControlIntoScreen(this.m_ocbComParam);

            this.m_ocbComParam.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            this.m_ocbComParam.Location = new System.Drawing.Point(0, 0);
            this.m_ocbComParam.Size = new System.Drawing.Size(this.Width, this.Height);
            this.m_ocbComParam.OnHintChanged += new OCBrowser.HintChangedEventHandler(m_ocbComPortParam_OnHintChanged);
            this.m_ocbComParam.OnValueChanged += new OCBrowser.BrowserEventHandler(m_ocbComPortParam_OnValueChanged);
            this.m_ocbComParam.LoadPage(Paths.Res.RePath(@"Screen\SRIComParam\Brw_SRIComParam_Main.xml"), true);
            // Refresh and the timer stay off until On_Show confirms SRI is ready.
            this.m_ocbComParam.RefreshEnabled = false;

            this.m_tmr300ms.Interval = 300;
            this.m_tmr300ms.Tick += new EventHandler(m_tmr300ms_Tick);
            this.m_tmr300ms.Enabled = false;

            // Only the first three rows get COM1 to COM3 captions, whereas RefreshParam and the
            // timer iterate up to MaxSupportComNum.
            for (int i = 1; i <= 3; i++)
            {
                this.m_ocbComParam.ComponentProperty["ParamGrid.Lab_ComPortNo[" + i.ToString() + "].Caption"] = string.Format("COM{0}", i);
            }

            return;
        }

        protected override void On_Show()
        {
            // If SRI failed to initialize, its error is shown and the screen stays inert: no
            // values are loaded and neither the timer nor browser refresh starts.
            if (false == CallenoRemoteInterface.SRI.bInitSuccess)
            {
                ShowMessageBox.Show(CallenoRemoteInterface.SRI.ErrorMessage);

                return;
            }

            RefreshParam();

            // Cleared after the load, so the exit prompt only concerns edits made from here on.
            m_bModified = false;

            this.m_tmr300ms.Enabled = true;
            this.m_ocbComParam.RefreshEnabled = true;
            this.m_ocbComParam.Focus();
        }

        protected override void OnResize(EventArgs e)
        {
            Rectangle r = base.GetClientRect();

            // The browser follows the client rectangle from ScreenBase; resizes before On_Init
            // find no browser yet.
            if (m_ocbComParam != null)
            {
                m_ocbComParam.Location = new Point(r.X, r.Y);
                m_ocbComParam.Size = new Size(r.Width, r.Height);
            }

            base.OnResize(e);
        }

        private void InitFenuActionDic()
        {
            this.AddAction("DoShowSRIParam", new DoActionHandler(DoShowSRIParam));
            this.AddAction("DoExitComPortInfo", new DoActionHandler(DoExitComPortInfo));
            this.AddAction("DoSaveComPortParam", new DoActionHandler(DoSaveComPortParam));
            this.AddAction("DoShowDeviceInfo", new DoActionHandler(DoShowDeviceInfo));

            return;
        }

        private void DoShowSRIParam(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
        }

        /// <summary>
        /// Prompts only when edits are pending, and Yes saves them. The flag is cleared either way,
        /// so a second exit does not ask again about the same edits.
        /// </summary>
        private void DoExitComPortInfo(object sender, EventArgs e)
        {
            if (m_bModified == false)
            {
                return;
            }

            DialogResult dlg = ShowMessageBox.Show(ResMap.Lookup("SRIParameter::ComPort::SettingConfirm"), "", Frm_MMIMessageBox.InputButton.YesNo);

            if (DialogResult.Yes == dlg)
            {
                DoSaveComPortParam(this, null);
            }

            m_bModified = false;
        }

        private void DoSaveComPortParam(object sender, EventArgs e)
        {
            string szErrMsg = "";
            // On failure the text returned through szErrMsg is shown, otherwise a localized
            // confirmation. The modified flag is cleared in both cases.
            if (false == CallenoRemoteInterface.SRI.SaveComPortConfig(ref szErrMsg))
            {
                ShowMessageBox.Show(szErrMsg);
            }
            else
            {
                ShowMessageBox.Show(ResMap.Lookup("SRIParameter::ComPort::SettingSuccess"));
            }


            m_bModified = false;
        }

        private void DoShowDeviceInfo(object sender, EventArgs e)
        {
            if (false == CallenoRemoteInterface.SRI.bInitSuccess)
            {
                return;
            }

            // Reads the single character after '[' in the focused name:
            // ParamGrid.Btn_DeviceInfo[2] gives 2, and the action DoShowCOM2DeviceInfo is raised.
            int nComNo = Num.FastIntParse(m_szFocusComponent.Substring(m_szFocusComponent.IndexOf('[') + 1, 1));

            RaiseBrowserAction(this, new Calleno.OpenCNC.Forms.ActionEventArgs(string.Format("DoShowCOM{0}DeviceInfo", nComNo)));
        }

        private void RefreshParam()
        {
            // Loads ports 1 to MaxSupportComNum; a port whose config cannot be read keeps whatever
            // its cells showed before.
            for (int i = 1; i <= CallenoRemoteInterface.SRI.MaxSupportComNum; i++)
            {
                string szCom = i.ToString();
                CallenoRemoteInterfaceStruct.TComPortConfig stComCfg = new CallenoRemoteInterfaceStruct.TComPortConfig();
                if (false == CallenoRemoteInterface.SRI.GetComConfigData(i, ref stComCfg))
                {
                    continue;
                }

                // bEnabled is written as "1" or "0", and the enum fields as their integer values,
                // which m_ocbComPortParam_OnValueChanged later casts back.
                if (stComCfg.bEnabled == true)
                {
                    m_ocbComParam.ComponentProperty["ParamGrid.LsInp_EnableDisable[" + szCom + "].Value"] = "1";
                }
                else
                {
                    m_ocbComParam.ComponentProperty["ParamGrid.LsInp_EnableDisable[" + szCom + "].Value"] = "0";
                }
                m_ocbComParam.ComponentProperty["ParamGrid.LsInp_ProtocolType[" + szCom + "].Value"] = ((int)stComCfg.ProtocolType).ToString();
                m_ocbComParam.ComponentProperty["ParamGrid.LsInp_BuadRate[" + szCom + "].Value"] = ((int)stComCfg.BaudrateType).ToString();
                m_ocbComParam.ComponentProperty["ParamGrid.LsInp_ControlMode[" + szCom + "].Value"] = ((int)stComCfg.ControlMode).ToString();
                m_ocbComParam.ComponentProperty["ParamGrid.Inp_ScanTime[" + szCom + "].Value"] = stComCfg.nScanTime.ToString();
                m_ocbComParam.ComponentProperty["ParamGrid.Inp_Timeout[" + szCom + "].Value"] = stComCfg.nTimeout.ToString();

                //Enable or Disable
                ChangeEnableState(i, stComCfg.bEnabled);
            }
        }

        /// <summary>
        /// Enables or disables the editable cells and device-info button of one port row and sets
        /// the five cells' ForeColor to one of two color strings. The enable/disable selector
        /// itself is untouched, so a disabled port can be switched back on.
        /// </summary>
        private void ChangeEnableState(int nComNo, bool bEnabled)
        {
            string szComNo = nComNo.ToString();
            string szEnabled = bEnabled.ToString();

            string szColor = "";
            if (bEnabled)
            {
                szColor = "0,0,0";
            }
            else
            {
                szColor = "192,192,192";
            }

            m_ocbComParam.ComponentProperty["ParamGrid.LsInp_ProtocolType[" + szComNo + "].Enabled"] = szEnabled;
            m_ocbComParam.ComponentProperty["ParamGrid.LsInp_ProtocolType[" + szComNo + "].ForeColor"] = szColor;
            m_ocbComParam.ComponentProperty["ParamGrid.LsInp_BuadRate[" + szComNo + "].Enabled"] = szEnabled;
            m_ocbComParam.ComponentProperty["ParamGrid.LsInp_BuadRate[" + szComNo + "].ForeColor"] = szColor;
            m_ocbComParam.ComponentProperty["ParamGrid.LsInp_ControlMode[" + szComNo + "].Enabled"] = szEnabled;
            m_ocbComParam.ComponentProperty["ParamGrid.LsInp_ControlMode[" + szComNo + "].ForeColor"] = szColor;
            m_ocbComParam.ComponentProperty["ParamGrid.Inp_ScanTime[" + szComNo + "].Enabled"] = szEnabled;
            m_ocbComParam.ComponentProperty["ParamGrid.Inp_ScanTime[" + szComNo + "].ForeColor"] = szColor;
            m_ocbComParam.ComponentProperty["ParamGrid.Inp_Timeout[" + szComNo + "].Enabled"] = szEnabled;
            m_ocbComParam.ComponentProperty["ParamGrid.Inp_Timeout[" + szComNo + "].ForeColor"] = szColor;
            m_ocbComParam.ComponentProperty["ParamGrid.Btn_DeviceInfo[" + szComNo + "].Enabled"] = szEnabled;
        }
        #endregion

        #region Browser EventHander

        private void m_ocbComPortParam_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            this.RaisePutHint(null, new HintEventArgs(m_ocbComParam.HintLine));
            return;
        }

        private void m_ocbComPortParam_OnValueChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            //get new value
            int nPos1 = e.ComponentName.IndexOf('.');
            // Names look like ParamGrid.Inp_Timeout[3]: with '.' at 9 and '[' at 21, the property
            // is Substring(10, 11) = Inp_Timeout and the port is the character after '[', 3. Names
            // lacking either mark are ignored.
            int nPos2 = e.ComponentName.IndexOf('[');
            if (nPos1 < 0 || nPos2 < 0)
            {
                return;
            }
            // Only non-negative integer values are applied; anything else is dropped silently.
            if (false == Num.isNonNegativeInt(m_ocbComParam.ComponentProperty[e.ComponentName + ".Value"]))
            {
                return;
            }

            string szPropertyName = e.ComponentName.Substring(nPos1 + 1, nPos2 - nPos1 - 1);
            int nComNo = Num.FastIntParse(e.ComponentName.Substring(nPos2 + 1, 1));
            int nValue = Num.FastIntParse(m_ocbComParam.ComponentProperty[e.ComponentName + ".Value"]);

            //check comport count support
            if (nComNo <= 0 || nComNo > CallenoRemoteInterface.SRI.MaxSupportComNum)
            {
                // A port outside 1..MaxSupportComNum gets a not-supported message and nothing is
                // written.
                ShowMessageBox.Show(ResMap.Lookup("SRIParameter::ComPort::NotSupport"));
                return;
            }

            //get com config and update
            CallenoRemoteInterfaceStruct.TComPortConfig stComCfg = new CallenoRemoteInterfaceStruct.TComPortConfig();
            // The current config is read first, so only the edited field changes before the whole
            // struct is written back.
            if (false == CallenoRemoteInterface.SRI.GetComConfigData(nComNo, ref stComCfg))
            {
                return;
            }

            // Unrecognized property names fall through, yet the unchanged config is still written
            // back and the screen marked modified.
            switch (szPropertyName)
            {
                case "LsInp_EnableDisable":
                    // Any value above 0 enables the port, and the row's other cells are enabled or
                    // disabled at once.
                    stComCfg.bEnabled = (nValue > 0 ? true : false);
                    ChangeEnableState(nComNo, stComCfg.bEnabled);
                    break;
                case "LsInp_ProtocolType":
                    stComCfg.ProtocolType = (CallenoRemoteInterfaceEnum.EProtocolType)nValue;
                    break;
                case "LsInp_BuadRate":
                    stComCfg.BaudrateType = (CallenoRemoteInterfaceEnum.EBaudrateType)nValue;
                    break;
                case "LsInp_ControlMode":
                    stComCfg.ControlMode = (CallenoRemoteInterfaceEnum.EControlMode)nValue;
                    break;
                case "Inp_ScanTime":
                    stComCfg.nScanTime = nValue;
                    break;
                case "Inp_Timeout":
                    stComCfg.nTimeout = nValue;
                    break;
            }

            // Saving through SaveComPortConfig is a separate step in DoSaveComPortParam.
            CallenoRemoteInterface.SRI.SetComConfigData(nComNo, stComCfg);

            m_bModified = true;
        }

        private void m_tmr300ms_Tick(object sender, EventArgs e)
        {
            //refresh real time scan time
            CallenoRemoteInterface.SRI.RefreshComPortState();
            // State is refreshed once per tick before the per-port reads; a port whose state
            // cannot be read keeps its previous label.
            for (int i = 1; i <= CallenoRemoteInterface.SRI.MaxSupportComNum; i++)
            {
                string szCom = i.ToString();

                CallenoRemoteInterfaceStruct.TComPortDbState stComState = new CallenoRemoteInterfaceStruct.TComPortDbState();
                if (false == CallenoRemoteInterface.SRI.GetComDbStateData(i, ref stComState))
                {
                    continue;
                }

                m_ocbComParam.ComponentProperty["ParamGrid.Lbl_RealScanTime[" + szCom + "].Caption"] = stComState.nRealScanTime.ToString();
            }
        }

        #endregion
    }
}
