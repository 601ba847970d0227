/*
 * Shows one station's installed modules beside its configured modules in two paged grids, and lets
 * the user edit each configured module's read and write start addresses. The caller sets ComNo and
 * StationNo, then FillData pulls both module lists through SRI and writes captions, visibility,
 * colors and input values into the browser's component properties. Focus is tracked as a row (1
 * for the read-address input, 2 for the write-address input) and a 1-based column within the page
 * that starts after m_nTopCol. Left/Right and PageUp/PageDown shift m_nTopCol by a page and
 * refill. OnRequestEdit backs up the old value, and OnEditorClose writes the new value to the
 * module or restores the backup.
 */
using System;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using TStationInfo = Calleno.OpenCNC.CallenoRemoteInterfaceStruct.TStationInfo;
using TModuleInfo = Calleno.OpenCNC.CallenoRemoteInterfaceStruct.TModuleInfo;
using SRI = Calleno.MMICommon.CallenoRemoteInterface.SRI;
namespace Calleno.MMICommon
{
    /// <summary>
    /// 連線裝置-參數設定畫面
    /// </summary>
    class SRIDeviceParamDisplay : ParamDisplayBase
    {
        /// <summary>
        /// Grid name prefixes for composed component names such as
        /// "InstallGrid.Lbl_ModuleNo[1].Visible". The first grid shows installed modules and the
        /// second shows parameter settings.
        /// </summary>
        private const string GRID_DEVICE_INFO = "InstallGrid";
        private const string GRID_SYS_PARAM   = "ParamGrid";

        //文字顏色
        private const string COLOR_BLACK = "0,0,0";
        /// <summary>
        /// Colors are "R,G,B" strings assigned to ForeColor. Red marks a configured module whose
        /// type or firmware differs from the installed module in the same position.
        /// </summary>
        private const string COLOR_RED   = "255,0,0";

        /// <summary>
        /// SerialCommunication Port No
        /// </summary>
        private int m_nComNo;
        /// <summary>
        /// Write-only. Both this and StationNo must be above zero before FillData, or the screen is
        /// cleared instead of filled.
        /// </summary>
        public int ComNo
        {
            set{ m_nComNo = value; }
        }

        /// <summary>
        /// StationNo
        /// </summary>
        private int m_nStationNo;
        /// <summary>
        /// Also passed as the station argument to every SRI read and write call.
        /// </summary>
        public int StationNo
        {
            set { m_nStationNo = value; }
        }

        //是否修改成功
        private bool m_isParamModified;

        /// <summary>
        /// 模組編號
        /// </summary>
        private int m_nModuleNo;

        /// <summary>
        /// 模組總數
        /// </summary>
        private int m_nModuleCount;

        /// <summary>
        /// Columns per page come from the Grid element's Repeat attribute when it is non-empty;
        /// otherwise the base value stays. At most 16 module columns and 2 rows are navigable.
        /// Focus starts at (0,0), which SetGridFocusTo treats as the write row.
        /// </summary>
        public SRIDeviceParamDisplay(string xmlFile, OCBrowser OCB) : base(xmlFile, OCB)
        {
            string szRepeat = CustomApi.GetXmlAttributeValue(xmlFile, "Grid", "Repeat");
            if (0 != szRepeat.Length)
                m_nColsPerPage = Num.IntParse(szRepeat);
            m_nTotalCols = 16;
            m_nRowsPerPage = 2;
            m_nTotalRows = 2;
            m_nFocusRow = 0;
            m_nFocusCol = 0;
        }

        /// <summary>
        /// Moves browser focus to the first component without changing the stored row or column.
        /// </summary>
        public void SetFocusToFirst()
        {
            m_ocb.SetFocusFirst();
        }

        //是否修改成功
        public bool isParamModified
        {
            // Reset to false at each close of an indexed editor. It is true only when the new
            // value differed from the backup and the SRI set call returned true; an unchanged
            // value leaves it false.
            get { return m_isParamModified; }
        }

        #region 填資料
        public override void FillData()
        {
            // Reloads using the current m_nTopCol, so the paging code updates m_nTopCol before
            // calling this.
            RefreshModuleInfo();
        }
        #endregion

        #region Focus
        public override void Focus()
        {
            // When no component has been focused yet, focus goes to the first component; otherwise
            // the base class handles it.
            if (m_szFocusComponent == "")
            {
                //設定OpenCNC中對焦的元件
                m_ocb.SetFocusFirst();
            }
            else
            {
                base.Focus();
            }
        }
        #endregion

        #region 鍵盤按鍵
        public override void OnKeyDown(KeyEventArgs e)
        {
            // Left/Right are consumed only for indexed grid inputs. For names without "[", the
            // method returns after marking the key handled, so the base never sees it. Other keys
            // go straight to the base.
            if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right)
            {
                e.Handled = true;

                int nIndex = m_szFocusComponent.IndexOf("[");
                if (nIndex < 0)
                    return;

                switch (e.KeyCode)
                {
                case Keys.Left:
                    // Columns are 1-based within a page. Example with 4 per page: at top 4, column
                    // 1, Left gives column 0, so the page moves back to top 0 and focus lands on
                    // column 4 (module 4). On the first page, column 0 snaps back to 1 and focus
                    // stays put.
                    if (m_nFocusCol > 0)
                    {
                        m_nFocusCol--;
                        if (m_nFocusCol == 0)
                        {
                            if (m_nTopCol == 0)
                            {
                                m_nFocusCol = 1;
                            }
                            else
                            {
                                m_nTopCol -= m_nColsPerPage;
                                m_nFocusCol = m_nColsPerPage;
                                SetGridFocusTo(m_nFocusRow, m_nFocusCol);
                                this.FillData();
                            }
                        }
                    }
                    break;

                case Keys.Right:
                    // Right moves only while the absolute module number m_nTopCol+m_nFocusCol is
                    // below both 16 and m_nModuleCount. Example: 4 per page, 6 modules, top 4,
                    // column 2 gives module 6; since 6 < 6 fails, nothing happens.
                    if ((m_nTopCol + m_nFocusCol) < m_nTotalCols && (m_nTopCol + m_nFocusCol) < m_nModuleCount)
                    {
                        m_nFocusCol++;
                        if (m_nFocusCol > m_nColsPerPage)
                        {
                            // Past a page's last column: if the next page would start at or beyond
                            // 16, focus is held on the last column. Otherwise the grid flips
                            // forward one page and focus lands on column 1.
                            if ((m_nTopCol + m_nColsPerPage) >= m_nTotalCols)
                            {
                                m_nFocusCol = m_nColsPerPage;
                            }
                            else
                            {
                                m_nTopCol += m_nColsPerPage;
                                m_nFocusCol = 1;
                                SetGridFocusTo(m_nFocusRow, m_nFocusCol);
                                this.FillData();
                            }
                        }
                    }
                    break;
                }
                // Re-applies focus after every Left/Right, including the snap-back cases, so the
                // focused component matches the stored row and column.
                SetGridFocusTo(m_nFocusRow, m_nFocusCol);
            }
            // Reached for every key except the early return above. For Left/Right the event
            // already has Handled set.
            base.OnKeyDown(e);
        }
        #endregion

        /// <summary>
        /// 切換項目時觸發
        /// </summary>
        /// <param name="e"></param>
        public override void OnFocusChanged(OCBrowser.BrowserEventArgs e)
        {
            // Stores the name, e.g. "ParamGrid.Inp_ReadStartAddress[3]", before the "[" check, so
            // components without "[" also update it.
            m_szFocusComponent = e.ComponentName;

            int nIndex = m_szFocusComponent.IndexOf("[");
            int nRow = 0;
            int nCol = 0;
            if (nIndex < 0)
                return;

            // An indexed component without this text after position 0, including the write-address
            // inputs, maps to row 2.
            if (m_szFocusComponent.IndexOf("Inp_ReadStartAddress") > 0)
            {
                nRow = 1;
            }
            else
            {
                nRow = 2;
            }

            // Parses the text between "[" and the final character. For "...[3]", the substring
            // skips "[" and drops "]", giving 3.
            nCol = Num.FastIntParse(m_szFocusComponent.Substring(nIndex + 1, m_szFocusComponent.Length - nIndex - 2));
            // Row and column are taken only while the top offset plus the value stays within 2
            // rows and 16 columns.
            if ((m_nTopRow + nRow) <= m_nTotalRows && m_nFocusRow != nRow)
            {
                m_nFocusRow = nRow;
            }
            if ((m_nTopCol + nCol) <= m_nTotalCols && m_nFocusCol != nCol)
            {
                m_nFocusCol = nCol;
            }

            // Absolute 1-based module number later sent to SRI. For example, top 4 and column 2
            // give module 6.
            m_nModuleNo = m_nTopCol + m_nFocusCol;
        }
        #region 要求修改
        /// <summary>
        /// The backup is compared against the new value on close and written back if the edit
        /// fails.
        /// </summary>
        public override bool OnRequestEdit()
        {
            //記錄原值
            m_szOldValueBackup = m_ocb.ComponentProperty[m_szFocusComponent + ".Value"];
            return true;
        }
        #endregion

        #region 編輯完離開
        public override void OnEditorClose()
        {
            // Components without "[" after the first character are ignored on close.
            if (m_szFocusComponent.IndexOf("[") > 0)
            {
                m_isParamModified = false;

                //輸入值為非負整數時，將資料寫入該站
                if (Num.isNonNegativeInt(m_ocb.ComponentProperty[m_szFocusComponent + ".Value"]))
                {
                    // The non-negative check above guards this trimmed parse. If the value equals
                    // the backup, the method returns with m_isParamModified false and shows no
                    // message.
                    int nNewValue = Num.IntParseWithTrim(m_ocb.ComponentProperty[m_szFocusComponent + ".Value"]);

                    //值沒有修改
                    if (nNewValue == Num.FastIntParse(m_szOldValueBackup))
                        return;

                    // 修改該站的暫存器              
                    //依據項目決定讀/寫
                    if (m_szFocusComponent.IndexOf("Inp_ReadStartAddress") >= 0)
                    {
                        // Uses the port, the station and the module number from the last
                        // OnFocusChanged. The returned flag decides whether the new value stays.
                        m_isParamModified = SRI.SetModuleReadRValue( m_nComNo, m_nStationNo, m_nModuleNo, nNewValue);
                    }
                    else if (m_szFocusComponent.IndexOf("Inp_WriteStartAddress") >= 0)
                    {
                        m_isParamModified = SRI.SetModuleWriteRValue(m_nComNo, m_nStationNo, m_nModuleNo, nNewValue);
                    }
                }

                //還原
                if (m_isParamModified == false)
                {
                    // Reached for negative or non-numeric input, a failed SRI call, or a name
                    // matching neither address input. The displayed value reverts to the backup
                    // before the localized error is shown.
                    m_ocb.ComponentProperty[m_szFocusComponent + ".Value"] = m_szOldValueBackup;
                    ShowMessageBox.Show(ResMap.Lookup("SRIParameter::Device::SettingError"), "Error");
                }
            }
        }
        #endregion

        /// <summary>
        /// 設定 Focus
        /// </summary>
        /// <param name="row"></param>
        /// <param name="col"></param>
        protected override void SetGridFocusTo(int row, int col)
        {
            // Row 1 targets the read-address input; any other row, including 0, targets the
            // write-address input. The column is page-relative, from 1 to m_nColsPerPage.
            if (row == 1)
            {
                m_ocb.SetFocusTo(string.Format("ParamGrid.Inp_ReadStartAddress[{0}]", col.ToString()));
            }
            else
            {
                m_ocb.SetFocusTo(string.Format("ParamGrid.Inp_WriteStartAddress[{0}]", col.ToString()));
            }
        }

        /// <summary>
        /// 上頁
        /// </summary>
        protected override void PageUp()
        {
            // Goes back only if a whole page fits before the current top, then focuses column 1 in
            // the same row. With 4 per page, top 4 becomes 0; top 2 stays, because 2 - 4 < 0.
            if ((m_nTopCol - m_nColsPerPage) >= 0)
            {
                m_nTopCol -= m_nColsPerPage;
                m_nFocusCol = 1;
                SetGridFocusTo(m_nFocusRow, m_nFocusCol);
                this.FillData();
            }
        }

        /// <summary>
        /// 下頁
        /// </summary>
        protected override void PageDown()
        {
            // Goes forward while the next page starts before the module count. With 4 per page and
            // 6 modules, top 0 becomes 4; from 4, 8 < 6 fails.
            if ((m_nTopCol + m_nColsPerPage) < m_nModuleCount)
            {
                m_nTopCol += m_nColsPerPage;
                m_nFocusCol = 1;
                SetGridFocusTo(m_nFocusRow, m_nFocusCol);
                this.FillData();
            }
        }
        #region 寫入資料到畫面

        /// <summary>
        /// 刷新畫面資訊
        /// </summary>
        private void RefreshModuleInfo()
        {
            // Unfilled structs go to the refresh methods on the clearing path below.
            TStationInfo DeviceInfo = new TStationInfo();
            TStationInfo ParamSetting = new TStationInfo();
            if (m_nComNo > 0 && m_nStationNo > 0)
            {
                //顯示站號
                m_ocb.ComponentProperty["Lbl_DeviceNoTitle.Caption"] = ResMap.Lookup("SRIParameter::Device::No") + " " + m_nStationNo.ToString();

                //------ 取得資訊
                //安裝的模組
                if (SRI.GetStationInstallData(m_nComNo, m_nStationNo, ref DeviceInfo) == false
                    //參數設定
                    || SRI.GetStationParamData(m_nComNo, m_nStationNo, ref ParamSetting) == false)
                {
                    // If either SRI query fails, both grids are emptied and the count is zero, so
                    // Right and PageDown cannot move.
                    m_nModuleCount = 0;
                    RefreshInstallModules(new TStationInfo(), false);
                    RefreshSettingModules(new TStationInfo(), new TStationInfo(), false);
                    return;
                }
                 
                // The larger of the two counts bounds navigation. For example, 5 installed and 7
                // configured give 7.
                if (DeviceInfo.nModuleCount > ParamSetting.nModuleCount)
                    m_nModuleCount = DeviceInfo.nModuleCount;
                else
                    m_nModuleCount = ParamSetting.nModuleCount;

                //------ 填入資料
                //安裝的模組
                RefreshInstallModules(DeviceInfo, true);
                //參數設定
                RefreshSettingModules(DeviceInfo, ParamSetting, true);
            }
            else
            {
                //------ 清除資料
                //顯示站號
                m_ocb.ComponentProperty["Lbl_DeviceNoTitle.Caption"] = "";
                // A zero count blocks Right and PageDown until valid port and station numbers are
                // set.
                m_nModuleCount = 0;

                //安裝的模組
                RefreshInstallModules(DeviceInfo, false);
                //參數設定
                RefreshSettingModules(DeviceInfo, ParamSetting, false);
            } 
        }

        /// <summary>
        /// 刷新整個表格資訊
        /// </summary>
        private void RefreshInstallModules(TStationInfo DeviceInfo, bool bVisible)
        {
            // The caption shows the installed count, e.g. "(5)". It is set even when the columns
            // are hidden.
            m_ocb.ComponentProperty["Lbl_InstallModuleCount.Caption"] = string.Format("({0})", DeviceInfo.nModuleCount.ToString());
            // Page column i shows module m_nTopCol+i, read from array index m_nTopCol+i-1. Columns
            // past the count, or all columns when bVisible is false, are hidden with an empty
            // module.
            for (int i = 1; i <= m_nColsPerPage; i++)
            {
                int nCol = m_nTopCol + i;
                TModuleInfo ModuleInfo = new TModuleInfo();
                if (bVisible && nCol <= DeviceInfo.nModuleCount)
                {
                    ModuleInfo = DeviceInfo.moduleInfoArray[nCol-1];
                    UpdateGridColumn(GRID_DEVICE_INFO, i, true, ModuleInfo);
                }
                else
                {
                    UpdateGridColumn(GRID_DEVICE_INFO, i, false, ModuleInfo);
                }
            }

            //是否顯示翻頁符號
            if (DeviceInfo.nModuleCount == 0)
            {
                // With no modules, both arrows hide. Otherwise the previous arrow shows when
                // m_nTopCol > 0 and the next arrow when the count exceeds
                // m_nTopCol+m_nColsPerPage; e.g. 6 modules, 4 per page, top 0 shows only the next
                // arrow.
                m_ocb.ComponentProperty["Lbl_I_PrePage.Visible"] = "False";
                m_ocb.ComponentProperty["Lbl_I_NextPage.Visible"] = "False";
            }
            else
            {
                if (m_nTopCol > 0)
                {
                    m_ocb.ComponentProperty["Lbl_I_PrePage.Visible"] = "True";
                }
                else
                {
                    m_ocb.ComponentProperty["Lbl_I_PrePage.Visible"] = "False";
                }
                if (DeviceInfo.nModuleCount > (m_nTopCol + m_nColsPerPage))
                {
                    m_ocb.ComponentProperty["Lbl_I_NextPage.Visible"] = "True";
                }
                else
                {
                    m_ocb.ComponentProperty["Lbl_I_NextPage.Visible"] = "False";
                }
            }
        }

        /// <summary>
        /// 刷新整個表格資訊
        /// </summary>
        private void RefreshSettingModules(TStationInfo DeviceInfo, TStationInfo ParamSetting, bool bVisible)
        {
            // Same layout as the installed grid, but bounded by the configured count. Each visible
            // column is also compared with the installed module at the same array index.
            m_ocb.ComponentProperty["Lbl_SettingModuleCount.Caption"] = string.Format("({0})", ParamSetting.nModuleCount.ToString());
            for (int i = 1; i <= m_nColsPerPage; i++)
            {
                int nCol = m_nTopCol + i;
                TModuleInfo ModuleInfo = new TModuleInfo();
                if (bVisible && nCol <= ParamSetting.nModuleCount)
                {
                    ModuleInfo = ParamSetting.moduleInfoArray[nCol-1];
                    UpdateGridColumn(GRID_SYS_PARAM, i, true, ModuleInfo);
                    //比較
                    TModuleInfo DeviceModule = DeviceInfo.moduleInfoArray[nCol-1];
                    // Colors this column's type and firmware labels in the parameter grid.
                    CompareModuleInfo(i, DeviceModule, ModuleInfo);
                }
                else
                {
                    UpdateGridColumn(GRID_SYS_PARAM, i, false, ModuleInfo);
                }
            }

            //是否顯示翻頁符號
            if (ParamSetting.nModuleCount == 0)
            {
                // Same arrow rule as the installed grid, using the parameter grid's own arrow
                // labels and count.
                m_ocb.ComponentProperty["Lbl_P_PrePage.Visible"] = "False";
                m_ocb.ComponentProperty["Lbl_P_NextPage.Visible"] = "False";
            }
            else
            {
                if (m_nTopCol > 0)
                {
                    m_ocb.ComponentProperty["Lbl_P_PrePage.Visible"] = "True";
                }
                else
                {
                    m_ocb.ComponentProperty["Lbl_P_PrePage.Visible"] = "False";
                }
                if (ParamSetting.nModuleCount > (m_nTopCol + m_nColsPerPage))
                {
                    m_ocb.ComponentProperty["Lbl_P_NextPage.Visible"] = "True";
                }
                else
                {
                    m_ocb.ComponentProperty["Lbl_P_NextPage.Visible"] = "False";
                }
            }
        }

        /// <summary>
        /// 模組欄位資訊
        /// </summary>
        /// <param name="nIndex"></param>
        private void UpdateGridColumn(string szGridName, int nIndex, bool bVisible, TModuleInfo ModuleInfo)
        {
            // Names combine grid, label and page column, e.g. "ParamGrid.Lbl_ModuleNo[2].Caption".
            // The module-number caption shows the absolute number, not the page column.
            string szVisible = (bVisible ? "True" : "False");   
            //顯示/不顯示該欄
            m_ocb.ComponentProperty[szGridName + ".Lbl_ModuleNo[" + nIndex + "].Visible"] = szVisible;
            m_ocb.ComponentProperty[szGridName + ".Lbl_ModuleType[" + nIndex + "].Visible"] = szVisible;
            m_ocb.ComponentProperty[szGridName + ".Lbl_FirmwareVer[" + nIndex + "].Visible"] = szVisible;

            // Hidden columns change only visibility and keep their earlier captions.
            if (bVisible)
            {
                int nIdx = m_nTopCol + nIndex;
                m_ocb.ComponentProperty[szGridName + ".Lbl_ModuleNo[" + nIndex + "].Caption"] = nIdx.ToString();
                m_ocb.ComponentProperty[szGridName + ".Lbl_ModuleType[" + nIndex + "].Caption"] = ModuleInfo.szDeviceType;
                m_ocb.ComponentProperty[szGridName + ".Lbl_FirmwareVer[" + nIndex + "].Caption"] = ModuleInfo.szFirmwareVer;
            }

            // Address inputs are updated only for the parameter grid and only while
            // Cnc.IOMap_isSRIEnabled is false. Otherwise the inputs keep whatever state they had.
            if (szGridName == GRID_SYS_PARAM && !Cnc.IOMap_isSRIEnabled)
                UpdateGridInput(nIndex, bVisible, ModuleInfo);
        }

        /// <summary>
        /// INPUT資訊
        /// </summary>
        /// <param name="nIndex"></param>
        private void UpdateGridInput(int nIndex, bool bVisible, TModuleInfo ModuleInfo)
        {
            //顯示「Read Start Address」和「Write Start Address」
            m_ocb.ComponentProperty["Lbl_P_ReadStartAddress.Visible"] = "True";
            // Both address row headers are shown on each call, even when the column itself is
            // hidden.
            m_ocb.ComponentProperty["Lbl_P_WriteStartAddress.Visible"] = "True";

            string szVisible = (bVisible ? "True" : "False");
            //顯示/不顯示該欄
            m_ocb.ComponentProperty[GRID_SYS_PARAM + ".Inp_ReadStartAddress[" + nIndex + "].Visible"] = szVisible;
            m_ocb.ComponentProperty[GRID_SYS_PARAM + ".Inp_WriteStartAddress[" + nIndex + "].Visible"] = szVisible;

            if (bVisible)
            {
                // The read address is editable and shows its value only when the module has a
                // positive read size. Otherwise the input is locked and blank.
                if (ModuleInfo.nRValue_ReadSize > 0)
                {
                    m_ocb.ComponentProperty[GRID_SYS_PARAM + ".Inp_ReadStartAddress[" + nIndex + "].Inputable"] = "True";
                    m_ocb.ComponentProperty[GRID_SYS_PARAM + ".Inp_ReadStartAddress[" + nIndex + "].Value"] = ModuleInfo.nRValue_Read.ToString();
                }
                else
                {
                    m_ocb.ComponentProperty[GRID_SYS_PARAM + ".Inp_ReadStartAddress[" + nIndex + "].Inputable"] = "False";
                    m_ocb.ComponentProperty[GRID_SYS_PARAM + ".Inp_ReadStartAddress[" + nIndex + "].Value"] = "";
                }

                // Same rule for the write address, based on the write size.
                if (ModuleInfo.nRValue_WriteSize > 0)
                {
                    m_ocb.ComponentProperty[GRID_SYS_PARAM + ".Inp_WriteStartAddress[" + nIndex + "].Inputable"] = "True";
                    m_ocb.ComponentProperty[GRID_SYS_PARAM + ".Inp_WriteStartAddress[" + nIndex + "].Value"] = ModuleInfo.nRValue_Write.ToString();
                }
                else
                {
                    m_ocb.ComponentProperty[GRID_SYS_PARAM + ".Inp_WriteStartAddress[" + nIndex + "].Inputable"] = "False";
                    m_ocb.ComponentProperty[GRID_SYS_PARAM + ".Inp_WriteStartAddress[" + nIndex + "].Value"] = "";
                }
            }
        }


        /// <summary>
        /// 比較兩個模組
        /// </summary>
        /// <param name="nIndex"></param>
        /// <param name="DeviceModule"></param>
        /// <param name="ParamModule"></param>
        private void CompareModuleInfo(int nIndex, TModuleInfo DeviceModule, TModuleInfo ParamModule)
        {
            // Plain string equality, so any difference in type or firmware text, including letter
            // case, turns that label red.
            if (DeviceModule.szDeviceType == ParamModule.szDeviceType)
            {
                m_ocb.ComponentProperty[GRID_SYS_PARAM + ".Lbl_ModuleType[" + nIndex + "].ForeColor"] = COLOR_BLACK;
            }
            else
            {
                m_ocb.ComponentProperty[GRID_SYS_PARAM + ".Lbl_ModuleType[" + nIndex + "].ForeColor"] = COLOR_RED;
            }

            if (DeviceModule.szFirmwareVer == ParamModule.szFirmwareVer)
            {
                m_ocb.ComponentProperty[GRID_SYS_PARAM + ".Lbl_FirmwareVer[" + nIndex + "].ForeColor"] = COLOR_BLACK;
            }
            else
            {
                m_ocb.ComponentProperty[GRID_SYS_PARAM + ".Lbl_FirmwareVer[" + nIndex + "].ForeColor"] = COLOR_RED;
            }
        }
        #endregion
    }
}
