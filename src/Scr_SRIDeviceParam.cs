/*
 * Lists the enabled SRI stations on one COM port, shows the chosen station's parameters in a
 * browser panel, and lets the user edit, save, disable or sync them, or push module firmware. The
 * constructor maps Fenu action names to the Do handlers, and On_Init builds the three controls and
 * hooks the browser, SRI and language events that every later handler relies on. Moving the cursor
 * in the driver list sets m_nStationNo and refills the parameter display. m_bEditModule and
 * m_bUpdateModule decide where keys and focus go. SRI events advance or close the progress box
 * that a firmware update opens, and a scan end rebuilds the driver list.
 */
using System;
using System.Collections.Generic;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using System.Windows.Forms;
using Calleno.MMICommon.OBControl;
using Calleno.MMICommon.CallenoRemoteInterface;
using Calleno.MMICommon.Tools;
using System.Drawing;


namespace Calleno.MMICommon
{
    /// <summary>
    /// Screen that switches between three modes: browsing the driver list, editing one station's
    /// parameters, and picking modules for a firmware update.
    /// </summary>
    class Scr_SRIDeviceParam : ScreenBase
    {
        /// <summary>
        /// Left-hand list of enabled stations; each entry's label is the "Device::No" text followed
        /// by the station ID.
        /// </summary>
        OBDriverList            m_DriverListView;
        /// <summary>
        /// Browser panel that fills the whole client area; m_deviceParamDisplay draws into it.
        /// </summary>
        OCBrowser               m_ocbDeviceParam;
        /// <summary>
        /// Loads and edits the parameters of station StationNo on port ComNo, using
        /// m_ocbDeviceParam.
        /// </summary>
        SRIDeviceParamDisplay   m_deviceParamDisplay;
        /// <summary>
        /// Checkbox list of the current station's modules; it is shown only while a firmware update
        /// is being chosen.
        /// </summary>
        ListView                m_ModuleListView;
        /// <summary>
        /// Created only after SRI.UpdateFirmware accepts a request, and set back to null whenever
        /// an SRI event closes it, so later events skip it.
        /// </summary>
        Frm_ProgressBox frm_ProgressBar;

        /// <summary>
        /// Port number from 1 to SRI.MaxSupportComNum, set by DoShowCOMDeviceInfo and handed to the
        /// display in On_Show.
        /// </summary>
        int     m_nComNo;
        /// <summary>
        /// Station number parsed from the driver list cursor; RefreshDeviceListView resets it to 0
        /// when the port has no enabled station.
        /// </summary>
        int     m_nStationNo;
        bool    m_bEditModule;      // 此值為true時，方向鍵的作用在於游標移動於任一指令的數值，而此值為false時方向鍵的作用在於游標移動於任一指令類別
        bool    m_bUpdateModule;    // 此值為true時，進行模組韌體更新
        bool    m_bModified;        // true: 數值被修改

        /// <summary>
        /// Registers the Fenu actions at construction, so they exist before On_Init or On_Show run.
        /// </summary>
        public Scr_SRIDeviceParam()
        {
            base.ScreenName = "SRIDeviceParam";
            base.m_szHelpFile = this.ScreenName;
            InitFenuActionDic();
        }

        /// <summary>
        /// Hides the parameter display that On_Show shows.
        /// </summary>
        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            m_deviceParamDisplay.Hide();
        }

        /// <summary>
        /// Keys go to the parameter display only in edit mode; outside it this handler does nothing
        /// with them.
        /// </summary>
        protected internal override void On_KeyDown(object sender, KeyEventArgs e)
        {
            if (m_bEditModule)
            {
                m_deviceParamDisplay.OnKeyDown(e);
                if (e.Handled == true)
                { 
                    return;
                }
            }
        }

        /// <summary>
        /// Edit mode takes priority, then update mode, then the driver list. DoUpdateFirmware
        /// clears m_bEditModule, which is why the module list gets focus there.
        /// </summary>
        protected internal override void SetChildFocus()
        {
            if (m_bEditModule)
                m_deviceParamDisplay.Focus();
            else
            {
                if (m_bUpdateModule)
                    m_ModuleListView.Focus();
                else
                    m_DriverListView.SetFocus();
            }
        }

        /// <summary>
        /// Sizes and positions are base values scaled by ReLayout stretch factors; for example a
        /// width of 120 with HStretch 1.5 becomes 180. OnResize recomputes them from the client
        /// rectangle.
        /// </summary>
        protected override void On_Init()
        {
            // Driver ListView
            m_DriverListView = new OBDriverList(OBControl.ImagePicture.SRIImageList);
            this.m_ocbDeviceParam = new OCBrowser();
            m_ModuleListView = new ListView();

            m_DriverListView.ImageSize = new System.Drawing.Size((int)(60 * MMICommon.Tools.ReLayout.HStretch), (int)(60 * MMICommon.Tools.ReLayout.VStretch));
            m_DriverListView.Location = MMICommon.Tools.ReLayout.Point(20, 50);
            m_DriverListView.Size = new System.Drawing.Size((int)(120 * MMICommon.Tools.ReLayout.HStretch), this.Height - (int)(72 * MMICommon.Tools.ReLayout.VStretch));
            m_DriverListView.BackColor = Color.White;
            this.m_DriverListView.OnCursorChange            += new OBDriverList.OnCursorChangeEventHandler(m_DriverListView_OnCursorChange);
            this.m_DriverListView.OnDriverSelected          += new OBDriverList.OnDriverSelectedEventHandler(m_DriverListView_OnDriverSelected);
            this.Controls.Add(m_DriverListView);

            // DeviceParamDisplay
            this.AddBrowserControlIntoScreen(this.m_ocbDeviceParam);
            this.m_ocbDeviceParam.ScreenStretchType         = (int)MMIConfig.ScreenStretchType;
            this.m_ocbDeviceParam.Location                  = new System.Drawing.Point(0, 0);
            this.m_ocbDeviceParam.Size                      = new System.Drawing.Size(this.Width, this.Height);
            this.m_ocbDeviceParam.RefreshEnabled            = false;
            // The editor events are wired only when Cnc.IOMap_isSRIEnabled is false. When it is
            // true, closing an editor never updates m_bModified.
            if (!Cnc.IOMap_isSRIEnabled)
            {
                this.m_ocbDeviceParam.OnFocusChanged            += new OCBrowser.BrowserEventHandler(this.m_ocbDeviceParam_OnFocusChanged);
                this.m_ocbDeviceParam.OnRequestEdit             += new OCBrowser.RequestEditEventHandler(this.m_ocbDeviceParam_OnRequestEdit);
                this.m_ocbDeviceParam.OnEditorClose             += new OCBrowser.EditorCloseEventHandler(this.m_ocbDeviceParam_OnEditorClose);
            }
            // The display's layout comes from the screen's XML resource, and the display renders
            // into the browser created above.
            this.m_deviceParamDisplay = new SRIDeviceParamDisplay(Paths.Res.RePath(@"Screen\SRIDeviceParam\Brw_SRIDeviceParam_Main.xml"), m_ocbDeviceParam);

            // Module ListView
            m_ModuleListView.Location   = MMICommon.Tools.ReLayout.Point(155, 50);
            m_ModuleListView.Size       = new System.Drawing.Size((int)(625 * MMICommon.Tools.ReLayout.HStretch), this.Height - (int)(70 * MMICommon.Tools.ReLayout.VStretch));
            m_ModuleListView.Font       = new Font(MMIConfig.DefAppFontType, 12f * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            m_ModuleListView.BackColor  = Color.White;
            m_ModuleListView.View       = View.Details;
            // Checkboxes mark which modules DoUpdateModuleFirmware sends for update;
            // DoSelectModule toggles them.
            m_ModuleListView.CheckBoxes = true;
            m_ModuleListView.CheckBoxes = true;
            m_ModuleListView.FullRowSelect = true;
            // Column 0 holds the 1-based module number. DoUpdateModuleFirmware parses it back and
            // uses it to find the row again.
            m_ModuleListView.Columns.Add(ResMap.Lookup("SRIParameter::Module::No"), (int)(83 * MMICommon.Tools.ReLayout.HStretch), HorizontalAlignment.Center);
            m_ModuleListView.Columns.Add(ResMap.Lookup("SRIParameter::Module::Type"), (int)(150 * MMICommon.Tools.ReLayout.HStretch), HorizontalAlignment.Center);
            m_ModuleListView.Columns.Add(ResMap.Lookup("SRIParameter::Module::FirmwareVer"), (int)(150 * MMICommon.Tools.ReLayout.HStretch), HorizontalAlignment.Center);
            this.Controls.Add(m_ModuleListView);
            
            // These subscriptions are added once, in On_Init, and stay active while the screen is
            // hidden.
            Cnc.OnSriEventHappen                            += new SriEventHandler(Cnc_OnSriEventHappen);
            Machine.Param.DoLanguageChange                  += new Machine.Param.LanguageChange(Param_DoLanguageChange);
        }
        /// <summary>
        /// ComNo must be set before Show so the display reads the port chosen in
        /// DoShowCOMDeviceInfo. RefreshDeviceListView then rebuilds the list and enables or
        /// disables the Edit and Disable buttons.
        /// </summary>
        protected override void On_Show()
        {
            m_deviceParamDisplay.ComNo = m_nComNo;

            m_deviceParamDisplay.Show();
            RefreshDeviceListView();
            m_DriverListView.BringToFront();
            m_DriverListView.SetFocus();
        }

        /// <summary>
        /// The null checks matter because a resize can arrive before On_Init has created the
        /// controls.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            System.Drawing.Rectangle rect = base.GetClientRect();

            if(m_DriverListView != null)
            {
                m_DriverListView.Location = new System.Drawing.Point(rect.X + (int)(20 * MMICommon.Tools.ReLayout.HStretch), rect.Y + (int)(50 * MMICommon.Tools.ReLayout.VStretch));
                m_DriverListView.Size = new System.Drawing.Size((int)(120 * MMICommon.Tools.ReLayout.HStretch), rect.Height - (int)(72 * Tools.ReLayout.VStretch));
                m_DriverListView.ImageSize = new System.Drawing.Size((int)(60 * MMICommon.Tools.ReLayout.HStretch), (int)(60 * MMICommon.Tools.ReLayout.VStretch));
            }

            if (m_ocbDeviceParam != null)
            {
                m_ocbDeviceParam.Location = new System.Drawing.Point(rect.X, rect.Y);
                m_ocbDeviceParam.Size = new System.Drawing.Size(rect.Width, rect.Height);
            }

            if(m_ModuleListView != null)
            {
                // Unlike On_Init, the offsets here are added to the client rectangle's origin and
                // scaled by the stretch factors.
                m_ModuleListView.Location = new System.Drawing.Point(rect.X + (int)(155 * MMICommon.Tools.ReLayout.HStretch), rect.Y + (int)(50 * MMICommon.Tools.ReLayout.VStretch));
                m_ModuleListView.Size = new System.Drawing.Size((int)(625 * MMICommon.Tools.ReLayout.HStretch), rect.Height - (int)(70 * MMICommon.Tools.ReLayout.VStretch));
            }

            base.OnResize(e);
        }

        #region Fenu Functions
        /// <summary>
        /// Each key is the action name that a Fenu button fires, bound to the handler with the same
        /// name.
        /// </summary>
        private void InitFenuActionDic()
        {
            this.AddAction("DoShowCOM1DeviceInfo",      new DoActionHandler(this.DoShowCOM1DeviceInfo));
            this.AddAction("DoShowCOM2DeviceInfo",      new DoActionHandler(this.DoShowCOM2DeviceInfo));
            this.AddAction("DoShowCOM3DeviceInfo",      new DoActionHandler(this.DoShowCOM3DeviceInfo));
            this.AddAction("DoEditDevice",              new DoActionHandler(this.DoEditDevice));
            this.AddAction("DoDisableDevice",           new DoActionHandler(this.DoDisableDevice));
            this.AddAction("DoExitModuleInfo",          new DoActionHandler(this.DoExitModuleInfo));
            this.AddAction("DoUpdateDeviceParam",       new DoActionHandler(this.DoUpdateDeviceParam));
            this.AddAction("DoSaveDeviceParam",         new DoActionHandler(this.DoSaveDeviceParam));
            this.AddAction("DoUpdateFirmware",          new DoActionHandler(this.DoUpdateFirmware));
            this.AddAction("DoSelectModule",            new DoActionHandler(this.DoSelectModule));
            this.AddAction("DoUpdateModuleFirmware",    new DoActionHandler(this.DoUpdateModuleFirmware));
            this.AddAction("DoExitFirmwareUpdate",      new DoActionHandler(this.DoExitFirmwareUpdate));
        }
        #endregion

        #region Do Functions
        private void DoShowCOM1DeviceInfo(object sender, EventArgs e)
        {
            DoShowCOMDeviceInfo(1);
        }

        private void DoShowCOM2DeviceInfo(object sender, EventArgs e)
        {
            DoShowCOMDeviceInfo(2);
        }

        private void DoShowCOM3DeviceInfo(object sender, EventArgs e)
        {
            DoShowCOMDeviceInfo(3);
        }

        /// <summary>
        /// Accepts ports 1 to SRI.MaxSupportComNum. For example, if that maximum is 2, COM3 shows
        /// the NotSupport message and keeps the current port. Otherwise it records the port and
        /// switches the Fenu and the screen.
        /// </summary>
        private void DoShowCOMDeviceInfo(int nComNo)
        {
            if (nComNo <= 0 || nComNo > SRI.MaxSupportComNum)
            {
                ShowMessageBox.Show(ResMap.Lookup("SRIParameter::ComPort::NotSupport"));
                return;
            }

            // show COM info
            m_nComNo = nComNo;
            RaiseChangeFenu("SRIDeviceInfo");
            RaiseSwitchScreen();
        }

        /// <summary>
        /// Disabling the driver list keeps its cursor from moving during an edit, because a cursor
        /// change calls FillData and would reload another station over the values being edited.
        /// </summary>
        private void DoEditDevice(object sender, EventArgs e)
        {
            m_bEditModule = true;

            m_DriverListView.Enabled = false;
            m_deviceParamDisplay.SetFocusToFirst();
        }

        /// <summary>
        /// After a Yes, it deletes the station and refreshes the list first, so the list shows the
        /// deletion even when SaveAllStation then fails and displays SRI's message.
        /// </summary>
        private void DoDisableDevice(object sender, EventArgs e)
        {
            System.Windows.Forms.DialogResult j = System.Windows.Forms.DialogResult.Abort;

            j = ShowMessageBox.Show(ResMap.Lookup("SRIParameter::Device::DisableDeviceConfirm"), "",
                    Frm_MMIMessageBox.InputButton.YesNo);
            if (j == System.Windows.Forms.DialogResult.Yes)
            {
                if (!SRI.DeleteStation(m_nComNo, m_nStationNo))
                {
                    ShowMessageBox.Show(ResMap.Lookup("SRIParameter::Device::SettingError"));
                    return;
                }

                RefreshDeviceListView();

                string szStainMessage = "";
                if (!SRI.SaveAllStation(ref szStainMessage))
                {
                    ShowMessageBox.Show(szStainMessage);
                }
                else
                {
                    ShowMessageBox.Show(ResMap.Lookup("SRIParameter::Device::DisableDeviceSuccess"));
                }
                
                m_DriverListView.SetFocus();
            }
        }

        /// <summary>
        /// Leaves edit mode for the driver list. It gives up if the user answers No to the
        /// settings-differ prompt, which appears when the state is 1.
        /// </summary>
        private void DoExitModuleInfo(object sender, EventArgs e)
        {
            int deffState = SRI.GetStationSettingState(m_nComNo, m_nStationNo);
            System.Windows.Forms.DialogResult j;

            if (deffState == 1)
            {
                j = ShowMessageBox.Show(ResMap.Lookup("SRIParameter::Device::DifferentConfirm"), "",
                        Frm_MMIMessageBox.InputButton.YesNo);
                if (j != System.Windows.Forms.DialogResult.Yes)
                {
                    return;
                }
            }

            // Answering No to saving still clears m_bModified, so the unsaved edits are no longer
            // tracked.
            if (m_bModified)
            {
                j = ShowMessageBox.Show(ResMap.Lookup("SRIParameter::ComPort::SettingConfirm"), "",
                    Frm_MMIMessageBox.InputButton.YesNo);

                if (j == System.Windows.Forms.DialogResult.Yes)
                {
                    DoSaveDeviceParam(this, null);
                }

                m_bModified = false;
            }

            m_bEditModule = false;
            m_deviceParamDisplay.Focus();
            // Builds the same "Device::No" + number label that RefreshDeviceListView uses, so the
            // cursor returns to the station that was being edited.
            string szDeviceID = string.Format("{0}{1}" ,ResMap.Lookup("SRIParameter::Device::No"), m_nStationNo.ToString());
            m_DriverListView.Enabled = true;
            m_DriverListView.SetFocusTo(szDeviceID);
        }

        /// <summary>
        /// After sync it refills the display and sets m_bModified, so DoExitModuleInfo later offers
        /// to save the synced values.
        /// </summary>
        private void DoUpdateDeviceParam(object sender, EventArgs e)
        {
            System.Windows.Forms.DialogResult j = System.Windows.Forms.DialogResult.Abort;

            j = ShowMessageBox.Show(ResMap.Lookup("SRIParameter::Device::UpdarteParamConfirm"), "",
                    Frm_MMIMessageBox.InputButton.YesNo);
            if (j == System.Windows.Forms.DialogResult.Yes)
            {
                SRI.SyncStationSetting(m_nComNo, m_nStationNo);
                m_deviceParamDisplay.StationNo = m_nStationNo;
                m_deviceParamDisplay.FillData();
                m_bModified = true;
            }

        }

        /// <summary>
        /// Writes the station, then saves all stations. A write failure returns with m_bModified
        /// unchanged. A save failure still clears it and refreshes the list. DoExitModuleInfo also
        /// calls this with a null EventArgs.
        /// </summary>
        private void DoSaveDeviceParam(object sender, EventArgs e)
        {
            System.Windows.Forms.DialogResult j = System.Windows.Forms.DialogResult.Abort;

            j = ShowMessageBox.Show(ResMap.Lookup("SRIParameter::Device::SaveConfirm"), "",
                    Frm_MMIMessageBox.InputButton.YesNo);

            if (j == System.Windows.Forms.DialogResult.Yes)
            {
                if (!SRI.WriteStationSetting(m_nComNo, m_nStationNo))
                {
                    ShowMessageBox.Show(ResMap.Lookup("SRIParameter::Device::WriteError"));
                    return;
                }

                string szStainMessage = "";
                if (!SRI.SaveAllStation(ref szStainMessage))
                {
                    ShowMessageBox.Show(szStainMessage);
                }
                else
                {
                    ShowMessageBox.Show(ResMap.Lookup("SRIParameter::Device::SettingSuccess"));
                }
                m_bModified = false;
                RefreshDeviceListView();
                m_ocbDeviceParam.Focus();
            }
        }

        /// <summary>
        /// Switches to update mode and relabels the panel title. If the station's install data
        /// can't be read, it returns with the mode flags already switched but the module list empty
        /// and neither shown nor focused.
        /// </summary>
        private void DoUpdateFirmware(object sender, EventArgs e)
        {
            m_bEditModule = false;
            m_bUpdateModule = true;

            m_ocbDeviceParam.ComponentProperty["Lbl_ModuleTitle.Caption"] = ResMap.Lookup("SRIParameter::Device::FirmwareUpdate");
            m_ModuleListView.Items.Clear();

            // With no port or no station (for example m_nStationNo 0 on an empty port), the list
            // is shown empty.
            if (m_nComNo > 0 && m_nStationNo > 0)
            {
                Calleno.OpenCNC.CallenoRemoteInterfaceStruct.TStationInfo stationInfo = new Calleno.OpenCNC.CallenoRemoteInterfaceStruct.TStationInfo();
                
                // Fill Module ListView
                if (!SRI.GetStationInstallData(m_nComNo, m_nStationNo, ref stationInfo))
                {
                    return;
                }
                for (int i = 0; i < stationInfo.nModuleCount; i++)
                {
                    Calleno.OpenCNC.CallenoRemoteInterfaceStruct.TModuleInfo tModuleInfo = stationInfo.moduleInfoArray[i];
                    // Rows are numbered from 1, so the third module reads "3".
                    // DoUpdateModuleFirmware relies on row index = number - 1.
                    ListViewItem item = new ListViewItem((i + 1).ToString());
                    item.SubItems.Add(tModuleInfo.szDeviceType);
                    item.SubItems.Add(tModuleInfo.szFirmwareVer);
                    m_ModuleListView.Items.Add(item);
                }
            }

            // Focusing row 0 gives DoSelectModule a FocusedItem to toggle.
            if (m_ModuleListView.Items.Count > 0)
            {
                m_ModuleListView.Items[0].Focused = true;
                m_ModuleListView.Items[0].Selected = true;
            }

            m_ModuleListView.Visible = true;
            m_ModuleListView.BringToFront();
            m_ModuleListView.Focus();
        }

        /// <summary>
        /// Toggles the checkbox of the focused row and keeps focus in the list, so the arrow keys
        /// keep working.
        /// </summary>
        private void DoSelectModule(object sender, EventArgs e)
        {
            if (m_ModuleListView.Items.Count > 0)
            {
                ListViewItem item = m_ModuleListView.FocusedItem;
                item.Checked = !item.Checked;
                m_ModuleListView.Focus();
            }
        }

        /// <summary>
        /// Collects the numbers of the checked rows, requires at least one, and requires every
        /// checked row to have a non-empty device type equal to the first one. It then sends the
        /// request and opens the progress box at 0.
        /// </summary>
        private void DoUpdateModuleFirmware(object sender, EventArgs e)
        {
            //檢查是否都已經勾選
            List<int> l_modIDList = new List<int>();

            for (int i = 0; i < m_ModuleListView.Items.Count; ++i)
            {
                ListViewItem item = m_ModuleListView.Items[i];
                if (item.Checked)
                    l_modIDList.Add(Num.FastIntParse(item.SubItems[0].Text));
            }

            //檢查CheckList都有內容
            if (l_modIDList.Count == 0)
            {
                ShowMessageBox.Show
                    (ResMap.Lookup("SRIParameter::Module::UpdateFirmware::ListEmpty"));
                return;
            }

            //檢查DeviceType欄位都不為空
            string device_type = m_ModuleListView.Items[l_modIDList[0] - 1].SubItems[1].Text;
            if (device_type.Length == 0)
            {
                ShowMessageBox.Show
                    (ResMap.Lookup("SRIParameter::Module::UpdateFirmware::DeviceTypeErr"));
                return;
            }

            for (int i = 1; i < l_modIDList.Count; i++)
            {
                ListViewItem item = m_ModuleListView.Items[l_modIDList[i] - 1];
                string device_type_c = item.SubItems[1].Text;
                if (device_type_c.Length == 0)
                {
                    ShowMessageBox.Show
                        (ResMap.Lookup("SRIParameter::Module::UpdateFirmware::DeviceTypeErr"));
                    return;
                }

                if (!Str.Equ(device_type, device_type_c))
                {
                    ShowMessageBox.Show
                        (ResMap.Lookup("SRIParameter::Module::UpdateFirmware::DeviceTypeNotSame"));
                    return;
                }
            }

            string szMessage = "";
            bool bUpdate =
                SRI.UpdateFirmware(m_nComNo, m_nStationNo, device_type, l_modIDList, ref szMessage);
            if (!bUpdate)
            {
                ShowMessageBox.Show(szMessage);//更新韌體指令無法送出
                return;
            }

            //更新進度條
            frm_ProgressBar = new Frm_ProgressBox();
            frm_ProgressBar
                .Update(ResMap.Lookup("SRIParameter::Module::UpdateFirmware::Hint"), 0);
        }

        /// <summary>
        /// Returns to edit mode, not to the driver list, and hides the module list behind the
        /// browser.
        /// </summary>
        private void DoExitFirmwareUpdate(object sender, EventArgs e)
        {
            m_bEditModule = true;
            m_bUpdateModule = false;

            m_ocbDeviceParam.ComponentProperty["Lbl_ModuleTitle.Caption"] = ResMap.Lookup("SRIParameter::Device::ModuleTitle");
            m_ModuleListView.Visible = false;
            m_ModuleListView.SendToBack();
            m_ocbDeviceParam.Focus();
        }
        #endregion

        /// <summary>
        /// Cuts the "Device::No" prefix from the selected label by its length. For example, prefix
        /// + "5" leaves "5", which selects station 5. A tail that isn't a non-negative integer
        /// keeps the previous station.
        /// </summary>
        private void m_DriverListView_OnCursorChange(object sender, OBDriverList.SelectEventArgs e)
        {
            string szDeviceIDTail = e.SelectDevice.Substring(ResMap.Lookup("SRIParameter::Device::No").Length);

            if (Num.isNonNegativeInt(szDeviceIDTail))
            {
                m_nStationNo = Num.FastIntParse(szDeviceIDTail);
                m_deviceParamDisplay.StationNo = m_nStationNo;
                m_deviceParamDisplay.FillData();

            }
        }

        /// <summary>
        /// Selecting a device when not already editing enters edit mode and switches to the
        /// SRIModuleInfo Fenu.
        /// </summary>
        private void m_DriverListView_OnDriverSelected(object sender, OBDriverList.SelectEventArgs e)
        {
            if (!m_bEditModule)
            {
                DoEditDevice(this, e);
                RaiseChangeFenu("SRIModuleInfo");
            }

        }

        /// <summary>
        /// The three browser handlers forward to the display; they are wired only when
        /// IOMap_isSRIEnabled is false.
        /// </summary>
        private void m_ocbDeviceParam_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            if (m_deviceParamDisplay != null)
            {
                m_deviceParamDisplay.OnFocusChanged(e);
            }
        }

        private void m_ocbDeviceParam_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            if (m_deviceParamDisplay != null)
            {
                m_deviceParamDisplay.OnRequestEdit();
            }
        }

        private void m_ocbDeviceParam_OnEditorClose(object sender, OCBrowser.EditorCloseEventArgs e)
        {
            if (m_deviceParamDisplay != null)
            {
                m_deviceParamDisplay.OnEditorClose();
                // Overwrites m_bModified with whatever the display reports after each editor
                // closes.
                m_bModified = m_deviceParamDisplay.isParamModified;
            }
        }

        /// <summary>
        /// UPDATE_END and MACHINE_RESTART close the progress box, and a restart also shows a
        /// notice. PRECENT_CHANGE reads the progress and either closes the box when the read fails
        /// or updates it with nWorkingStation. SCAN_END rebuilds the driver list.
        /// </summary>
        private void Cnc_OnSriEventHappen(int nSubEventID)
        {
            int nWorkingStation = 0, nWorkingModule = 0;

            switch (nSubEventID)
            {
                case (int)Calleno.OpenCNC.CallenoRemoteInterfaceEnum.ESubEventID.UPDATE_END:
                    if (frm_ProgressBar != null)
                    {
                        frm_ProgressBar.Close();
                        frm_ProgressBar = null;
                    }
                    break;
                case (int)Calleno.OpenCNC.CallenoRemoteInterfaceEnum.ESubEventID.MACHINE_RESTART:
                    if (frm_ProgressBar != null)
                    {
                        frm_ProgressBar.Close();
                        frm_ProgressBar = null;
                    }
                    ShowMessageBox
                        .Show(ResMap.Lookup("SRIParameter::Module::UpdateFirmware::Restart"));//出現提示訊息
                    break;
                case (int)Calleno.OpenCNC.CallenoRemoteInterfaceEnum.ESubEventID.PRECENT_CHANGE:
                    bool bGotProgress =
                        SRI.GetUpdateProgress(ref nWorkingStation, ref nWorkingModule);
                    if (!bGotProgress)
                    {
                        if (frm_ProgressBar != null)
                        {
                            frm_ProgressBar.Close();
                            frm_ProgressBar = null;
                        }
                    }
                    else
                    {
                        if (frm_ProgressBar != null)
                        {
                            frm_ProgressBar
                                .Update(ResMap.Lookup("SRIParameter::Module::UpdateFirmware::Hint"), nWorkingStation);
                        }
                    }
                    break;
                case (int)Calleno.OpenCNC.CallenoRemoteInterfaceEnum.ESubEventID.SCAN_END:
                    RefreshDeviceListView();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Columns are added in On_Init; before that the list has none, and the method returns.
        /// </summary>
        private void Param_DoLanguageChange()
        {
            if (m_ModuleListView != null)
            {
                if (m_ModuleListView.Columns.Count == 0)
                    return;
                m_ModuleListView.Columns[0].Text = ResMap.Lookup("SRIParameter::Module::No");
                m_ModuleListView.Columns[1].Text = ResMap.Lookup("SRIParameter::Module::Type");
                m_ModuleListView.Columns[2].Text = ResMap.Lookup("SRIParameter::Module::FirmwareVer");
            }
        }

        /// <summary>
        /// Scans station slots 1 to 16 on the current port. Each enabled slot is added with its ID
        /// label and its setting state. With none, station 0 is loaded into the display and Edit
        /// and Disable are greyed out.
        /// </summary>
        private void RefreshDeviceListView()
        {
            if (m_DriverListView == null)
                return;
            m_DriverListView.Clear();

            for (int i = 1; i <= 16; i++)
            {
                if (SRI.GetStationEnabled(m_nComNo, i))
                {
                    string szDeviceName = string.Format("{0}{1}", ResMap.Lookup("SRIParameter::Device::No"), SRI.GetStationID(m_nComNo, i).ToString());
                    m_DriverListView.AddDeviceToListView(szDeviceName, SRI.GetStationSettingState(m_nComNo, i));
                    m_DriverListView.AddDeviceToList(szDeviceName);
                }
            }

            if (m_DriverListView.TotalDeviceCount == 0)
            {
                m_nStationNo = 0;
                m_deviceParamDisplay.StationNo = m_nStationNo;
                m_deviceParamDisplay.FillData();
                SetFenuButton("EditDevice", EBtn.Disable);
                SetFenuButton("DisableDevice", EBtn.Disable);
            }
            else
            {
                SetFenuButton("EditDevice", EBtn.Enable);
                SetFenuButton("DisableDevice", EBtn.Enable);
            }
        }

    }
}
