/*
 * Shows and edits the controller's input and output mapping tables in a browser control that has
 * two paged grids, one for input entries and one for output entries. On_Init loads the page layout
 * XML and reads the rows per page and the row colours from it, then pulls both tables from Cnc.
 * On_Show registers for updates and calls RefreshScreenInfo, which reloads the tables and redraws
 * both grids. Each accepted start-point edit is written into the in-memory array at the index
 * built from the current page and the focused row, and then both whole arrays go back through
 * Cnc.IOMap_SaveTable. Fenu actions switch between digital and analog tables, restore the
 * defaults, or leave the screen. Key handling, FillTableInfo and the hint code all share the
 * per-grid page counters and the focused-grid state.
 */
using System;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.MMICommon.Dialog;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    internal class Scr_IOMappingTable : ScreenBase
    {
        # region Private Enum

        /// <summary>
        /// Chooses which grid FillTableInfo redraws and which grid has focus. IOBit means both and
        /// is only passed to FillTableInfo; the focus field only ever holds IBit or OBit.
        /// </summary>
        private enum EMappingTable
        {
            IBit       = 0,
            OBit       = 1,
            IOBit      = 2,
        }

        /// <summary>
        /// The value is cast to int and passed as the table kind to every Cnc.IOMap_* call. It also
        /// sets the allowed start-point range: -1..511 for Digital and -1..65535 for Analog.
        /// </summary>
        private enum ETableType
        {
            Digital = 1,
            Analog  = 2,
        }
        #endregion

        #region Private Member

        OCBrowser m_ocbIOMappingTable;

        /// <summary>
        /// Input and output entries from Cnc.IOMap_LoadTable. Both are replaced only when a load
        /// succeeds, edits change nStartBit in place, and both whole arrays are sent back on every
        /// save.
        /// </summary>
        private TMapTable[] m_MapTable_I;
        private TMapTable[] m_MapTable_O;

        /// <summary>
        /// Starts as IBit (enum value 0), so page keys act on the input grid until a focus event
        /// names a grid.
        /// </summary>
        private EMappingTable m_EFocusedTable;

        /// <summary>
        /// Taken from the Grid Repeat attribute of the page XML. It is the divisor for the page
        /// counts and the multiplier for array indexes, so it must be set before LoadIOMapTable
        /// runs.
        /// </summary>
        private int m_nRowPerPage;
        private int m_nTableLength_I;
        private int m_nTableLength_O;
        /// <summary>
        /// Page count is ceil(length / rows per page): 25 entries with 10 rows gives 3 pages. Zero
        /// entries give 0 pages, which turns paging off and hides both page hints.
        /// </summary>
        private int m_nTableTotalPage_I;
        private int m_nTableTotalPage_O;
        /// <summary>
        /// Current pages are 1-based and reset to 1 after a mode switch or a default restore,
        /// because the reloaded table can have a different length.
        /// </summary>
        private int m_nTableCurPageNo_I;
        private int m_nTableCurPageNo_O;
        /// <summary>
        /// 1-based grid row of the last focused start-point input, parsed from the component name.
        /// m_nPreFocusRow is the row to un-highlight on the next focus change; both hold the same
        /// value after each change.
        /// </summary>
        private int m_nFocusRow = 1;
        private int m_nPreFocusRow = 1;

        /// <summary>
        /// Set by IOMap_GetTableLength. When it is false, ChangeFenubuttonState warns that the file
        /// is damaged and disables saving.
        /// </summary>
        private bool m_bFileGood;

        /// <summary>
        /// Colours read from the page XML. The title colours repaint a row's labels when that row
        /// loses the highlight.
        /// </summary>
        private string m_szInputForeColor = "";
        private string m_szInputBackColor = "";
        private string m_szTitleForeColor = "";
        private string m_szTitleBackColor = "";

        /// <summary>
        /// Current table kind. It starts as Digital and is toggled by SwitchIOTableMode.
        /// </summary>
        private ETableType m_tableType = ETableType.Digital;

        #endregion

        #region Constructor
        /// <summary>
        /// Only sets names and registers actions here; the browser control is created later in
        /// On_Init.
        /// </summary>
        public Scr_IOMappingTable()
        {
            this.CreateScreen();
            this.InitFenuActionDic();
        }
        #endregion 

        #region Override
        /// <summary>
        /// Undoes what On_Show set up, so a hidden screen gets no page updates and no refreshes.
        /// </summary>
        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            this.m_ocbIOMappingTable.UnRegisterPageUpdateInfo();
            this.m_ocbIOMappingTable.RefreshEnabled = false;
        }

        /// <summary>
        /// PageUp and PageDown move only the focused grid's page, then redraw that grid and
        /// recompute the hints for both grids. Other keys are ignored.
        /// </summary>
        protected internal override void On_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case System.Windows.Forms.Keys.PageDown:
                    if (m_EFocusedTable == EMappingTable.IBit)
                    {
                        PageDown(ref m_nTableCurPageNo_I, ref m_nTableTotalPage_I);
                    }
                    else
                    {
                        PageDown(ref m_nTableCurPageNo_O, ref m_nTableTotalPage_O);
                    }

                    // Only the focused grid is redrawn; the other grid keeps its page and
                    // contents.
                    FillTableInfo(m_EFocusedTable);
                    ChangeHintState();
                    break;
                case System.Windows.Forms.Keys.PageUp:
                    if (m_EFocusedTable == EMappingTable.IBit)
                    {
                        PageUp(ref m_nTableCurPageNo_I, ref m_nTableTotalPage_I);
                    }
                    else
                    {
                        PageUp(ref m_nTableCurPageNo_O, ref m_nTableTotalPage_O);
                    }

                    FillTableInfo(m_EFocusedTable);
                    ChangeHintState();
                    break;
            }
        }

        protected internal override void SetChildFocus()
        {
            this.m_ocbIOMappingTable.Focus();
        }
        
        /// <summary>
        /// Order matters here. The browser must exist and be added before any ComponentProperty
        /// access, the page must be loaded before rows per page are read, and rows per page must be
        /// set before LoadIOMapTable divides by it.
        /// </summary>
        protected override void On_Init()
        {
            this.m_ocbIOMappingTable = new OCBrowser();
            AddBrowserControlIntoScreen(this.m_ocbIOMappingTable);
            this.m_ocbIOMappingTable.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            this.m_ocbIOMappingTable.Location          = ReLayout.Point(0, 0);
            this.m_ocbIOMappingTable.Size              = ReLayout.Size(800, 470);
            this.m_ocbIOMappingTable.BorderStyle       = System.Windows.Forms.BorderStyle.None;
            this.m_ocbIOMappingTable.RefreshEnabled    = false;
            this.m_ocbIOMappingTable.Visible           = true;
            
            this.m_ocbIOMappingTable.OnHintChanged     += new OCBrowser.HintChangedEventHandler(m_ocbIOMappingTable_OnHintChanged);
            this.m_ocbIOMappingTable.OnFocusChanged    += new OCBrowser.BrowserEventHandler(m_ocbIOMappingTable_OnFocusChanged);
            this.m_ocbIOMappingTable.OnRequestEdit     += new OCBrowser.RequestEditEventHandler(m_ocbIOMappingTable_OnRequestEdit);
           
            string szFile;
            szFile = Paths.Res.RePath("Screen\\IOMappingTable\\Brw_IOMappingTable_Main.xml");
            this.m_ocbIOMappingTable.LoadPage(szFile, true);
            // Rows per page come from the XML file itself. RefreshScreenInfo instead reads the
            // live IOTableGrid.Repeat property for its range loop.
            this.m_nRowPerPage = Num.IntParse(CustomApi.GetXmlAttributeValue(szFile, "Grid", "Repeat"));

            this.m_szInputForeColor = CustomApi.GetXmlNodeSubValue(szFile, "Inp_StartPoint_I", "ForeColor");
            this.m_szInputBackColor = CustomApi.GetXmlNodeSubValue(szFile, "Inp_StartPoint_I", "BackColor");
            this.m_szTitleForeColor = CustomApi.GetXmlNodeSubValue(szFile, "Lab_Name_I", "ForeColor");
            this.m_szTitleBackColor = CustomApi.GetXmlNodeSubValue(szFile, "Lab_Name_I", "BackColor");

            // The default-restore button is usable only while Cnc reports that the default table
            // can be restored.
            bool isRestorable = Cnc.IOMap_isRestorable;
            if (isRestorable)
            {
                Sys.Fenubar.Button["DefaultIOSetting"].Enable();
            }
            else
            {
                Sys.Fenubar.Button["DefaultIOSetting"].Disable();
            }

            // LoadIOMapTable also runs SaveAndUpdateSettingState, which writes the status label,
            // so the page must already be loaded at this point.
            UpdateIOMapSupportHint();
            LoadIOMapTable();
            // Page numbers stay 0 until here; nothing draws the grids before On_Show refreshes the
            // screen.
            m_nTableCurPageNo_I = 1;
            m_nTableCurPageNo_O = 1;
        }
        
        protected override void On_Show()
        {
            // Every show re-registers updates and reloads the tables, so the grids reflect the
            // controller's current state each time the screen appears.
            this.m_ocbIOMappingTable.RegisterPageUpdateInfo();
            this.m_ocbIOMappingTable.RefreshEnabled = true;
            
            RefreshScreenInfo();
        }
        #endregion 

        #region Screen Init
        private void CreateScreen()
        {
            this.ScreenName = "IOMappingTable";
            this.Text = "IOMappingTable";

            // The screen name doubles as the help file key.
            this.m_szHelpFile = this.ScreenName;
        }
        /// <summary>
        /// Binds fenu action names to handlers; these strings must match the action names the
        /// fenubar fires.
        /// </summary>
        private void InitFenuActionDic()
        {
            this.AddAction("DoShowIOMappingTable", new DoActionHandler(DoShowIOMappingTable));
            this.AddAction("SwitchIOTableMode", new DoActionHandler(SwitchIOTableMode));
            this.AddAction("DoDefaultIOSetting", new DoActionHandler(DoDefaultIOSetting));
            this.AddAction("DoExitIOMappingTable", new DoActionHandler(DoExitIOMappingTable));
        }
        #endregion 

        #region Browser Action Handler

        private void DoShowIOMappingTable(object sender, EventArgs e)
        {
            this.RaiseSwitchScreen();
        }

        /// <summary>
        /// Toggles between Digital and Analog, resets both grids to page 1, and lets
        /// RefreshScreenInfo reload the other table kind and redraw.
        /// </summary>
        private void SwitchIOTableMode(object sender, EventArgs e)
        {
            if (m_tableType == ETableType.Digital)
            {
                m_tableType = ETableType.Analog;
            }
            else
            {
                m_tableType = ETableType.Digital;
            }
            m_nTableCurPageNo_I = 1;
            m_nTableCurPageNo_O = 1;

            RefreshScreenInfo();
        }

        /// <summary>
        /// Sends both arrays and their lengths to IOMap_SaveTable. The returned message ID plus the
        /// error IO text become the status caption, drawn black when bSave is true and red
        /// otherwise. Runs after every successful load and every accepted edit.
        /// </summary>
        private void SaveAndUpdateSettingState()
        {          
            bool  bSave        = false;
            int   nMsgID       = 0;
            string szErrIO      = "";

            // The lengths here are the ones from the latest IOMap_GetTableLength call.
            Cnc.IOMap_SaveTable((int)m_tableType, this.m_nTableLength_I, this.m_nTableLength_O, this.m_MapTable_I, this.m_MapTable_O, ref bSave, ref nMsgID, ref szErrIO); 

            this.m_ocbIOMappingTable.ComponentProperty["lbl_CheckSetting.Caption"] = GetSaveTableErrMgs(nMsgID,szErrIO);
           
            if (bSave)
            {
                this.m_ocbIOMappingTable.ComponentProperty["lbl_CheckSetting.ForeColor"] = "0,0,0";
            }
            else
            {
                this.m_ocbIOMappingTable.ComponentProperty["lbl_CheckSetting.ForeColor"] = "255,0,0";
            }
        }
        /// <summary>
        /// Asks for confirmation with No as the default button, and does nothing if the user
        /// declines. On a failed restore it shows an error and keeps the current data. On success
        /// it resets the pages, reloads, and shows the message chosen by outMsgID.
        /// </summary>
        private void DoDefaultIOSetting(object sender, EventArgs e)
        {
            DialogResult dr = ShowMessageBox.Show(ResMap.Lookup("Browser::IOMappingTable::Hint::DefaultSetting"), 
                                                  ResMap.Lookup("Browser::IOMappingTable::Hint::Title"), 
                                                  Frm_MMIMessageBox.InputButton.YesNo,
                                                  Frm_MMIMessageBox.ButtonDefault.Button2);
            if (dr == DialogResult.No)
            {
                return;
            }
            int outMsgID = 0;
            bool isOK = Cnc.IOMap_RestoreDefaultTable((int)m_tableType, ref outMsgID);

            if (!isOK)
            {
                ShowMessageBox.Show(ResMap.Lookup("Browser::IOMappingTable::RestoreDefaultFail"), 
                                    ResMap.Lookup("Browser::IOMappingTable::Hint::Title"));
                return;
            }

            m_nTableCurPageNo_I = 1;
            m_nTableCurPageNo_O = 1;

            RefreshScreenInfo();
            ShowMessageBox.Show(ResMap.Lookup("MMI::IOMappingTable::RestoreMsg::ID=" + outMsgID.ToString()),
                                ResMap.Lookup("Browser::IOMappingTable::Hint::Title"));

            // This runs after RefreshScreenInfo, so it re-enables saving even if
            // ChangeFenubuttonState has just disabled it.
            Sys.Fenubar.Button["SaveIOTable"].Enable();
        }

        private void DoExitIOMappingTable(object sender, EventArgs e)
        {
            RaiseBackPreScreen();
        }
        #endregion 

        #region Screen Info Handler 

        /// <summary>
        /// Sets the type caption, the storage letters and each row's input range for the current
        /// table kind. It then reloads the data, updates the save button, redraws both grids and
        /// recomputes the hints; the load must come before FillTableInfo so the arrays and page
        /// counts are current.
        /// </summary>
        private void RefreshScreenInfo()
        {
            // The row count comes from the grid control. The loops below run from 1 to this count
            // to match the 1-based component indexes.
            int nRepeat = Convert.ToInt32(this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Repeat"]);

            if (m_tableType == ETableType.Digital)
            {
                m_ocbIOMappingTable.ComponentProperty["lblTableType.Caption"] = ResMap.Lookup("MMI::IOMappingTable::DigitalType");
                m_ocbIOMappingTable.ComponentProperty["Lab_StorageI.Caption"] = "I";
                m_ocbIOMappingTable.ComponentProperty["Lab_StorageO.Caption"] = "O";
              

                // These range strings match the checks in m_ocbIOMappingTable_OnRequestEdit for
                // the digital kind.
                for (int i = 1; i <= nRepeat; i++)
                {
                    //Input Start Point Digital type 
                    m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Inp_StartPoint_I[" + i.ToString() + "].InputRange"] = "-1~511";
                    m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Inp_StartPoint_O[" + i.ToString() + "].InputRange"] = "-1~511";
                }
            }
            else
            {
                m_ocbIOMappingTable.ComponentProperty["lblTableType.Caption"] = ResMap.Lookup("MMI::IOMappingTable::AnalogType");
                m_ocbIOMappingTable.ComponentProperty["Lab_StorageI.Caption"] = "R";
                m_ocbIOMappingTable.ComponentProperty["Lab_StorageO.Caption"] = "R";

                // These range strings match the checks in m_ocbIOMappingTable_OnRequestEdit for
                // the analog kind.
                for (int i = 1; i <= nRepeat; i++)
                {
                    //Input Start Point Analog type
                   
                    m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Inp_StartPoint_I[" + i.ToString() + "].InputRange"] = "-1~65535";
                    m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Inp_StartPoint_O[" + i.ToString() + "].InputRange"] = "-1~65535";

                }

            }

            this.LoadIOMapTable();
            ChangeFenubuttonState();
            this.FillTableInfo(EMappingTable.IOBit);
            ChangeHintState();
        }

        #endregion 

        #region Browser Event Handler

        /// <summary>
        /// The row is the text between the first '[' and the last character, so the name must end
        /// in ']'. For example, "IOTableGrid.Inp_StartPoint_O[12]" has '[' at index 28, and
        /// Substring(29, 2) gives 12. Names without '[' leave all focus state unchanged.
        /// </summary>
        private void m_ocbIOMappingTable_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            string szFocusedComponent = e.ComponentName;
            // Captured before the update so that the previous row in the previously focused grid
            // can lose its highlight.
            EMappingTable oldFocusedTable = m_EFocusedTable;

            int nLocationOfI              = szFocusedComponent.IndexOf("[");
            if (nLocationOfI < 0)
            {
                return; 
            }

            int nRow                      = Num.FastIntParse(szFocusedComponent.Substring(nLocationOfI+1, szFocusedComponent.Length - nLocationOfI - 2));

            // Only names containing Inp_StartPoint_I after position 0 count as the input grid; any
            // other bracketed component counts as the output grid.
            if (szFocusedComponent.LastIndexOf("Inp_StartPoint_I") > 0)
            {
               m_EFocusedTable = EMappingTable.IBit;
            }
            else
            {
               m_EFocusedTable = EMappingTable.OBit;
            }

            // Recolours the rows first, then stores the new row, so the next change knows which
            // row to restore.
            this.ChangeRowColor(m_nPreFocusRow, oldFocusedTable, nRow, m_EFocusedTable);
             m_nFocusRow     = nRow;
             m_nPreFocusRow  = nRow;
        }
        
        private void m_ocbIOMappingTable_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            // Forwards the browser's current hint line to the screen's hint area.
            this.RaisePutHint(null, new HintEventArgs(this.m_ocbIOMappingTable.HintLine));
        }

        /// <summary>
        /// Marks the request as handled and reads a line from the input line. An empty line
        /// cancels, non-numeric text shows a format warning, and a value outside the current kind's
        /// range shows a range warning. Otherwise the value goes to the grid, then to the array
        /// entry, then gets saved.
        /// </summary>
        private void m_ocbIOMappingTable_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            e.bHandled = true;

            int nNewStartBit;
            string szOldStartBit = this.m_ocbIOMappingTable.ComponentProperty[e.ComponentName + ".Value"];
            string szNewStartBit = RaiseReadInputLine();
            bool isOutOfRange    = false;
            if (szNewStartBit.Length == 0)
            {
                return;
            }

            try
            {
                // Parse errors are caught here and reported as a format warning, so they never
                // reach the array.
                nNewStartBit = Num.IntParse(szNewStartBit);
            }
            catch
            {
                ShowMessageBox.Show(ResMap.Lookup("Browser::IOMappingTable::FormatWrong"),
                                    ResMap.Lookup("Browser::IOMappingTable::Warning::Title"));
                return;
            }


            // A value of 512, for example, is rejected for digital tables but accepted for analog
            // ones; -1 is allowed for both.
            if (m_tableType == ETableType.Digital)
            {
                if (nNewStartBit < -1 || nNewStartBit > 511)
                {
                    isOutOfRange = true;
                }
            }
            else
            {
                if (nNewStartBit < -1 || nNewStartBit > 65535)
                {
                    isOutOfRange = true;
                }
            }
            if (isOutOfRange)
            {
                ShowMessageBox.Show(ResMap.Lookup("Browser::IOMappingTable::OutOfRange"),
                                    ResMap.Lookup("Browser::IOMappingTable::Warning::Title"));
                return;
            }
            // The grid is updated first, and the array value below is parsed back from this same
            // property, so the grid and the array hold the same number.
            this.m_ocbIOMappingTable.ComponentProperty[e.ComponentName + ".Value"] = szNewStartBit;

            if (m_EFocusedTable == EMappingTable.IBit)
            {
                // Index is (page - 1) * rows + row - 1: page 2 with 10 rows per page and row 3
                // focused gives 12. It relies on the focus fields from the last focus change, not
                // on e.ComponentName.
                int nInternalMapTably_I = (m_nTableCurPageNo_I - 1) * m_nRowPerPage + m_nFocusRow - 1;
                this.m_MapTable_I[nInternalMapTably_I].Table_RW.nStartBit = Convert.ToInt32(this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Inp_StartPoint_I[" + (this.m_nFocusRow) + "].Value"]);
            }
            else
            {
                int nInternalMapTably_O = (m_nTableCurPageNo_O - 1) * m_nRowPerPage + m_nFocusRow - 1;
                this.m_MapTable_O[nInternalMapTably_O].Table_RW.nStartBit = Convert.ToInt32(this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Inp_StartPoint_O[" + (this.m_nFocusRow) + "].Value"]);
            }
            // Every accepted edit saves both full tables at once and refreshes the status caption.
            SaveAndUpdateSettingState();
        }

        #endregion 

        #region Display Handler

        /// <summary>
        /// Each grid row i (component index i + 1) shows array entry (page - 1) * rows + i. Entries
        /// past the end of the array leave the row blank with its input disabled. Nothing is drawn
        /// until both arrays are loaded.
        /// </summary>
        private void FillTableInfo(EMappingTable ETable)
        {
            if (this.m_MapTable_I == null || this.m_MapTable_O == null)
            {
                return;
            }

           int nMapTabel_I;
           int nMapTabel_O;

           if (ETable == EMappingTable.IBit || ETable == EMappingTable.IOBit)
           {
               for (int i = 0; i < this.m_nRowPerPage; i++)
               {
                   nMapTabel_I = (this.m_nTableCurPageNo_I - 1) * this.m_nRowPerPage + i;
                   // Last-page example: with 25 entries and 10 rows, page 3 covers indexes 20..29,
                   // so rows 6 to 10 are blanked.
                   if (nMapTabel_I < this.m_MapTable_I.Length)
                   {
                       this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Lab_Name_I[" + (i + 1).ToString() + "].Caption"] = this.m_MapTable_I[nMapTabel_I].Table_RO.szName;
                       this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Lab_Port_I[" + (i + 1).ToString() + "].Caption"] = PortStringTreatment(this.m_MapTable_I[nMapTabel_I].Table_RO.szPort);
                       this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Lab_Length_I[" + (i + 1).ToString() + "].Caption"] = this.m_MapTable_I[nMapTabel_I].Table_RO.nLength.ToString();
                       this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Inp_StartPoint_I[" + (i + 1).ToString() + "].Value"] = this.m_MapTable_I[nMapTabel_I].Table_RW.nStartBit.ToString();
                       this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Inp_StartPoint_I[" + (i + 1).ToString() + "].Enabled"] = "TRUE";

                       // An entry whose nEnable is 0 shows N/A in the hardware column; any other
                       // value leaves that column empty.
                       if (this.m_MapTable_I[nMapTabel_I].Table_RO.nEnable == 0)
                       {
                           this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Lab_HardWareConnect_I[" + (i + 1).ToString() + "].Caption"] = "N/A";
                       }
                       else
                       {
                           this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Lab_HardWareConnect_I[" + (i + 1).ToString() + "].Caption"] = "";
                       }
                   }
                   else
                   {
                       this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Lab_Name_I[" + (i + 1).ToString() + "].Caption"] = "";
                       this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Lab_Port_I[" + (i + 1).ToString() + "].Caption"] = "";
                       this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Lab_Length_I[" + (i + 1).ToString() + "].Caption"] = "";
                       this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Inp_StartPoint_I[" + (i + 1).ToString() + "].Value"] = "";
                       this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Inp_StartPoint_I[" + (i + 1).ToString() + "].Enabled"] = "FALSE";
                       // The disable hint is hidden only on blank rows; filled rows leave its
                       // visibility as it was.
                       this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Lab_DisableHint_I[" + (i + 1).ToString() + "].Visible"] = "FALSE";
                       this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Lab_HardWareConnect_I[" + (i + 1).ToString() + "].Caption"] = "";
                   }
               }           
           }

           if (ETable == EMappingTable.OBit || ETable == EMappingTable.IOBit)
           {
               for (int i = 0; i < this.m_nRowPerPage; i++)
               {
                   nMapTabel_O = (this.m_nTableCurPageNo_O - 1) * this.m_nRowPerPage + i;
                   // Same mapping as the input grid, using the output page number and the output
                   // array.
                   if (nMapTabel_O < this.m_MapTable_O.Length)
                   {
                       this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Lab_Name_O[" + (i + 1).ToString() + "].Caption"] = this.m_MapTable_O[nMapTabel_O].Table_RO.szName;
                       this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Lab_Port_O[" + (i + 1).ToString() + "].Caption"] = PortStringTreatment(this.m_MapTable_O[nMapTabel_O].Table_RO.szPort);
                       this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Lab_Length_O[" + (i + 1).ToString() + "].Caption"] = this.m_MapTable_O[nMapTabel_O].Table_RO.nLength.ToString();
                       this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Inp_StartPoint_O[" + (i + 1).ToString() + "].Value"] = this.m_MapTable_O[nMapTabel_O].Table_RW.nStartBit.ToString();
                       this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Inp_StartPoint_O[" + (i + 1).ToString() + "].Enabled"] = "TRUE";

                       if (this.m_MapTable_O[nMapTabel_O].Table_RO.nEnable == 0)
                       {
                           this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Lab_HardWareConnect_O[" + (i + 1).ToString() + "].Caption"] = "N/A";
                       }
                       else
                       {
                           this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Lab_HardWareConnect_O[" + (i + 1).ToString() + "].Caption"] = "";
                       }
                   }
                   else
                   {
                       this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Lab_Name_O[" + (i + 1).ToString() + "].Caption"] = "";
                       this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Lab_Port_O[" + (i + 1).ToString() + "].Caption"] = "";
                       this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Lab_Length_O[" + (i + 1).ToString() + "].Caption"] = "";
                       this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Inp_StartPoint_O[" + (i + 1).ToString() + "].Value"] = "";
                       this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Inp_StartPoint_O[" + (i + 1).ToString() + "].Enabled"] = "FALSE";
                       this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Lab_DisableHint_O[" + (i + 1).ToString() + "].Visible"] = "FALSE";
                       this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Lab_HardWareConnect_O[" + (i + 1).ToString() + "].Caption"] = "";
                   }
               }                             
           }         
        }

        /// <summary>
        /// Recomputes the page arrows for both grids, because callers change only one page or
        /// reload both.
        /// </summary>
        private void ChangeHintState()
        {
            this.ChangeITableHintState();
            this.ChangeOTableHintState();
        }

        /// <summary>
        /// With 0 pages both arrows are hidden. Otherwise the up arrow is hidden on page 1 and the
        /// down arrow on the last page, so page 2 of 3 shows both.
        /// </summary>
        private void ChangeITableHintState()
        {
            if (this.m_nTableTotalPage_I == 0)
            {
                this.m_ocbIOMappingTable.ComponentProperty["Lab_PageUpHint_I.Visible"] = "FALSE";
                this.m_ocbIOMappingTable.ComponentProperty["Lab_PageDownHint_I.Visible"] = "FALSE";
                return;
            }

            if (this.m_nTableCurPageNo_I <= 1)
            {
                this.m_ocbIOMappingTable.ComponentProperty["Lab_PageUpHint_I.Visible"] = "FALSE";
            }
            else
            {
                this.m_ocbIOMappingTable.ComponentProperty["Lab_PageUpHint_I.Visible"] = "TRUE";
            }

            if (this.m_nTableCurPageNo_I >= m_nTableTotalPage_I)
            {
                this.m_ocbIOMappingTable.ComponentProperty["Lab_PageDownHint_I.Visible"] = "FALSE";
            }
            else
            {
                this.m_ocbIOMappingTable.ComponentProperty["Lab_PageDownHint_I.Visible"] = "TRUE";
            }
        }

        /// <summary>
        /// Same rules as the input grid, applied to the output page counters.
        /// </summary>
        private void ChangeOTableHintState()
        {
            if (this.m_nTableTotalPage_O == 0)
            {
                this.m_ocbIOMappingTable.ComponentProperty["Lab_PageUpHint_O.Visible"] = "FALSE";
                this.m_ocbIOMappingTable.ComponentProperty["Lab_PageDownHint_O.Visible"] = "FALSE";
                return;
            }

            if (this.m_nTableCurPageNo_O <= 1)
            {
                this.m_ocbIOMappingTable.ComponentProperty["Lab_PageUpHint_O.Visible"] = "FALSE";
            }
            else
            {
                this.m_ocbIOMappingTable.ComponentProperty["Lab_PageUpHint_O.Visible"] = "TRUE";
            }

            if (this.m_nTableCurPageNo_O >= m_nTableTotalPage_O)
            {
                this.m_ocbIOMappingTable.ComponentProperty["Lab_PageDownHint_O.Visible"] = "FALSE";
            }
            else
            {
                this.m_ocbIOMappingTable.ComponentProperty["Lab_PageDownHint_O.Visible"] = "TRUE";
            }
        }

        /// <summary>
        /// Moves forward one page and clamps at the last page, so page 3 of 3 stays 3. With 0 pages
        /// it changes nothing.
        /// </summary>
        private void PageDown(ref int nCurPageNo, ref int nTotalPage)
        {
            if (nTotalPage == 0)
            {
                return;
            }
            nCurPageNo += 1;
            if (nCurPageNo > nTotalPage)
            {
                nCurPageNo = nTotalPage;
            }
        }

        /// <summary>
        /// Moves back one page and clamps at 1. With 0 pages it changes nothing, so the page number
        /// keeps its value.
        /// </summary>
        private void PageUp(ref int nCurPageNo, ref int nTotalPage)
        {
            if (nTotalPage == 0)
            {
                return;
            }
            nCurPageNo -= 1;
            if (nCurPageNo < 1)
            {
                nCurPageNo = 1;
            }
        }
        #endregion 

        #region IO Table Helper

        /// <summary>
        /// First gets the lengths and the file state, then loads into new arrays of exactly those
        /// sizes. The arrays and page counts are replaced only if the load succeeds, but the length
        /// fields are already updated by the first call.
        /// </summary>
        private bool LoadIOMapTable()
        {            
            if (!Cnc.IOMap_GetTableLength((int)m_tableType, ref this.m_nTableLength_I, ref this.m_nTableLength_O, ref this.m_bFileGood))
            {
                return false;
            }
            
            TMapTable[] tempTable_I = new TMapTable[this.m_nTableLength_I];
            TMapTable[] tempTable_O = new TMapTable[this.m_nTableLength_O];

            if (Cnc.IOMap_LoadTable((int)m_tableType, m_nTableLength_I, m_nTableLength_O, ref tempTable_I, ref tempTable_O))
            {
                this.m_MapTable_I = tempTable_I;
                this.m_MapTable_O = tempTable_O;
                // Ceiling division: an output length of 0 gives 0 pages, which the paging and hint
                // code treat as no paging.
                this.m_nTableTotalPage_I = (int)Math.Ceiling((double)this.m_nTableLength_I / this.m_nRowPerPage);
                this.m_nTableTotalPage_O = (int)Math.Ceiling((double)this.m_nTableLength_O / this.m_nRowPerPage);
               
                this.SaveAndUpdateSettingState();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Enables saving first, then disables it, with a warning message, for a damaged file, or
        /// silently when both tables are empty. The result is true only when saving stays enabled.
        /// </summary>
        private bool ChangeFenubuttonState()
        {
            Sys.Fenubar.Button["SaveIOTable"].Enable();
            if (!m_bFileGood)
            {
                ShowMessageBox.Show(ResMap.Lookup("Browser::IOMappingTable::FileDamaged"));
                Sys.Fenubar.Button["SaveIOTable"].Disable();
                return false;
            }
            else if (this.m_nTableLength_I == 0 && this.m_nTableLength_O == 0)
            {
                Sys.Fenubar.Button["SaveIOTable"].Disable();
                return false;
            }
            return true;           
        }

        private void UpdateIOMapSupportHint()
        {        
            // A negative Cnc.IOMap_Hint hides the not-supported label. Any other value selects the
            // localized message with that ID.
            if (Cnc.IOMap_Hint < 0)
            {
                m_ocbIOMappingTable.ComponentProperty["Lab_NotSupportHint.Visible"] = "FALSE";
                m_ocbIOMappingTable.ComponentProperty["Lab_NotSupportHint.Caption"] = "";
            }
            else
            {
                m_ocbIOMappingTable.ComponentProperty["Lab_NotSupportHint.Visible"] = "TRUE";
                m_ocbIOMappingTable.ComponentProperty["Lab_NotSupportHint.Caption"] = ResMap.Lookup("MMI::IOMappingTable::Hint::ID=" + Cnc.IOMap_Hint.ToString());
            }           
        }
        
        /// <summary>
        /// Restores the title colours on the old row of the old grid, then paints the new row dark
        /// red on yellow. Row 0 is skipped, and only the label columns are recoloured. When the old
        /// and new rows match, the highlight is applied last and wins.
        /// </summary>
        private void ChangeRowColor(int nOldRow, EMappingTable EOldFoucusTable, int nNewRow, EMappingTable ENewFoucusTable)
        {
            string szRow   = "";
            string szTableOld = "I";
            string szTableNew = "I";

            if (EOldFoucusTable == EMappingTable.IBit)
            {
                szTableOld = "I";
            }
            else
            {
                szTableOld = "O";
            }

            if (ENewFoucusTable == EMappingTable.IBit)
            {
                szTableNew = "I";
            }
            else
            {
                szTableNew = "O";
            }

            if (nOldRow != 0)
            {
                szRow = nOldRow.ToString();
                this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Lab_Name_" + szTableOld + "[" + szRow + "].ForeColor"]            = this.m_szTitleForeColor;
                this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Lab_HardWareConnect_" + szTableOld + "[" + szRow + "].ForeColor"] = this.m_szTitleForeColor;
                this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Lab_Port_" + szTableOld + "[" + szRow + "].ForeColor"]            = this.m_szTitleForeColor;
                this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Lab_Length_" + szTableOld + "[" + szRow + "].ForeColor"]          = this.m_szTitleForeColor;
                
                this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Lab_Name_" + szTableOld + "[" + szRow + "].BackColor"]            = this.m_szTitleBackColor;
                this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Lab_HardWareConnect_" + szTableOld + "[" + szRow + "].BackColor"] = this.m_szTitleBackColor;
                this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Lab_Port_" + szTableOld + "[" + szRow + "].BackColor"]            = this.m_szTitleBackColor;
                this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Lab_Length_" + szTableOld + "[" + szRow + "].BackColor"]          = this.m_szTitleBackColor;
            }

            if (nNewRow != 0)
            {
                szRow = nNewRow.ToString();
                this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Lab_Name_" + szTableNew + "[" + szRow + "].ForeColor"]            = "128,0,0";
                this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Lab_HardWareConnect_" + szTableNew + "[" + szRow + "].ForeColor"] = "128,0,0";
                this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Lab_Port_" + szTableNew + "[" + szRow + "].ForeColor"]            = "128,0,0";
                this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Lab_Length_" + szTableNew + "[" + szRow + "].ForeColor"]          = "128,0,0";

                this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Lab_Name_" + szTableNew + "[" + szRow + "].BackColor"]            = "255,255,0";
                this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Lab_HardWareConnect_" + szTableNew + "[" + szRow + "].BackColor"] = "255,255,0";
                this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Lab_Port_" + szTableNew + "[" + szRow + "].BackColor"]            = "255,255,0";
                this.m_ocbIOMappingTable.ComponentProperty["IOTableGrid.Lab_Length_" + szTableNew + "[" + szRow + "].BackColor"]          = "255,255,0";
            }

        }

        /// <summary>
        /// Any port text containing NONE is shown as empty; for example, "NONE" becomes "" and
        /// other text passes through unchanged.
        /// </summary>
        private string PortStringTreatment(string szPort)
        {
            if (szPort.IndexOf("NONE") >= 0)
            {
                return "";
            }

            return szPort;
        }

        /// <summary>
        /// Looks up the localized save message for the ID and appends the error IO text; ID 3 uses
        /// the key ending "SaveMsg::ID=3".
        /// </summary>
        private string GetSaveTableErrMgs(int nMsgID, string szErrIO)
        {
            return ResMap.Lookup("MMI::IOMappingTable::SaveMsg::ID=" + nMsgID.ToString()) + szErrIO;
        }
        #endregion 
    }
}
