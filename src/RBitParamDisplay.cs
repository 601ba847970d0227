/*
 * Shows a page of 16 bit-flag parameters as a 16×16 grid of single-bit inputs on the browser page,
 * with each row's number, title and hex value beside it. FillData reads each parameter from
 * Cnc.Param and splits it into bits, column 1 being bit 15. OnEditorClose accepts an edited cell
 * only if it is 0 or 1, rebuilds the row's 16 bits into a value and writes it back. Focus changes
 * and refills update a bit comment looked up from the focused cell's parameter and bit. Cell
 * background colours are captured once after the page loads so greyed cells can be restored.
 */
using System;
using System.Windows.Forms;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    class RBitParamDisplay : ParamDisplayBase
    {
        /// <summary>
        /// Background colour of each grid cell as loaded from the page, indexed [row - 1, col - 1];
        /// FillData writes these back whenever a row is enabled or blanked.
        /// </summary>
        private String[,] m_szInputBackColor;
        //===================================================================================
        public RBitParamDisplay(string szXmlFile, OCBrowser OCB)
            : base(szXmlFile, OCB)
        {
            m_nRowsPerPage = 16;
            m_nColsPerPage = 16;
            // The page must be loaded before BackupBackColor reads cell colours from it.
            m_ocb.LoadPage(m_szXmlFile, true);
            BackupBackColor();
        }
        //===================================================================================
        public override void Show()
        {
            // The row count used for paging is the size of the current parameter group.
            m_nTotalRows = ParamGroup.Paramsize;
            base.Show();
            m_ocb.Focus();
        }
        //===================================================================================
        public override void FillData()
        {
            // There is nothing to show until both a group and its specs are assigned.
            if (ParamGroup == null || ParamSpec == null)
                return;

            try
            {
                for (int i = 1; i <= m_nRowsPerPage; i++)
                {
                    bool bReadOnly = false;
                    string szRow = i.ToString();
                    string szLab_ParamNo = string.Format("ParamGrid.Lab_ParamNo[{0}]", szRow);
                    string szLab_ParamTitle = string.Format("ParamGrid.Lab_ParamTitle[{0}]", szRow);
                    string szLab_ParamVal = string.Format("ParamGrid.Lab_ParamVal[{0}]", szRow);
                    string szInp_ColComponent = "";

                    // Grid row i shows the group entry at m_nTopRow + i - 1; rows past the end of
                    // the group are blanked in the else branch.
                    if (m_nTopRow + i <= m_nTotalRows)
                    {
                        int No = ParamGroup.IndexArray[m_nTopRow + i - 1];
                        int nValue = Cnc.Param[ParamSpec[No].No];
                        // A value outside 0..0xFFFF can't be shown as 16 bits, so the whole row is
                        // disabled and greyed, and its hex caption is cleared.
                        if (nValue < 0 || nValue > 0xffff)
                            bReadOnly = true;

                        m_ocb.ComponentProperty[szLab_ParamNo + ".Caption"] = ParamSpec[No].No.ToString();
                        m_ocb.ComponentProperty[szLab_ParamTitle + ".Caption"] = ParamGroup.GetParamTitle(ParamSpec[No]);
                        m_ocb.ComponentProperty[szLab_ParamVal + ".Caption"] = "0x" + nValue.ToString("X4");

                        // Binary digits are padded to 16 with the most significant first: 0x0005
                        // gives "0000000000000101", so column 1 holds bit 15 and column 16 holds
                        // bit 0.
                        string szArray = Convert.ToString(nValue, 2).PadLeft(16, '0');

                        // If the string is longer than the grid width, only its low 16 digits are
                        // kept.
                        if (szArray.Length > m_nColsPerPage)
                            szArray = szArray.Substring(szArray.Length - 16, 16);

                        for (int j = 1; j <= m_nColsPerPage; j++)
                        {
                            szInp_ColComponent = string.Format("ParamGrid.Inp_Param[{0}][{1}]",
                                                                szRow, j.ToString());
                            if (bReadOnly)
                            {
                                m_ocb.ComponentProperty[szInp_ColComponent + ".Enabled"] = "False";
                                m_ocb.ComponentProperty[szInp_ColComponent + ".BackColor"] = "128,128,128";
                                m_ocb.ComponentProperty[szInp_ColComponent + ".Value"] = "";
                                m_ocb.ComponentProperty[szLab_ParamVal + ".Caption"] = "";
                            }
                            else
                            {
                                m_ocb.ComponentProperty[szInp_ColComponent + ".Enabled"] = "True";
                                m_ocb.ComponentProperty[szInp_ColComponent + ".BackColor"] = m_szInputBackColor[i - 1, j - 1];
                                m_ocb.ComponentProperty[szInp_ColComponent + ".Value"] = szArray[j - 1].ToString();
                            }
                        }
                    }
                    else
                    {
                        m_ocb.ComponentProperty[szLab_ParamNo + ".Caption"] = "";
                        m_ocb.ComponentProperty[szLab_ParamTitle + ".Caption"] = "";
                        m_ocb.ComponentProperty[szLab_ParamVal + ".Caption"] = "";

                        for (int j = 1; j <= m_nColsPerPage; j++)
                        {
                            szInp_ColComponent = string.Format("ParamGrid.Inp_Param[{0}][{1}]",
                                                                szRow, j.ToString());
                            m_ocb.ComponentProperty[szInp_ColComponent + ".Value"] = "";
                            m_ocb.ComponentProperty[szInp_ColComponent + ".Enabled"] = "False";
                            // Empty rows keep their original colour but are disabled so they can't
                            // be edited.
                            m_ocb.ComponentProperty[szInp_ColComponent + ".BackColor"] = m_szInputBackColor[i - 1, j - 1];
                        }
                    }
                }
                // Refreshes the bit comment for the focused cell, because its row may now show a
                // different parameter.
                UpdateBitCmt();
            }
            catch
            {
                ShowMessageBox.Show("Error: SysParam => FillParamData");
                return;
            }

            FillPageNo();
        }
        //===================================================================================
        public override void FillPageNo()
        {
            // The page count rounds up: 40 rows at 16 per page gives 2 with remainder 8, so 3
            // pages.
            int nTemp = m_nTotalRows / m_nRowsPerPage;
            if (m_nTotalRows % m_nRowsPerPage != 0)
                nTemp++;
            // The total-page caption is written only while its label reports Visible as TRUE.
            if (Tools.Str.Equ(m_ocb.ComponentProperty["lbl_TotalPageNumber.Visible"], "TRUE"))
                m_ocb.ComponentProperty["lbl_TotalPageNumber.Caption"] = nTemp.ToString();

            if (Tools.Str.Equ(m_ocb.ComponentProperty["Inp_ParamPageNo.Visible"], "TRUE"))
            {
                // The current page is 1-based and comes from the top row, so top row 32 gives page
                // 3; the input range limits page entry to 1 through the page count.
                m_ocb.ComponentValue["Inp_ParamPageNo"] = m_nTopRow / m_nRowsPerPage + 1;
                m_ocb.ComponentProperty["Inp_ParamPageNo.InputRange"] = "1~" + nTemp.ToString();
            }
        }
        //===================================================================================
        public override void JumpToParamNo(int nParamNo)
        {
            int nIndex = -1;
            int nPos = -1;
            // nIndex is the parameter's position within the group; an unknown number leaves the
            // view unchanged.
            if (this.ParamGroup.isParamExist(nParamNo, ref nIndex, ref nPos) == false)
                return;

            // The top row snaps to the start of the page holding the parameter, and focus goes to
            // its row on that page: index 37 gives top row 32 and focus row 6.
            this.m_nTopRow = ((nIndex / this.m_nRowsPerPage) * this.m_nRowsPerPage);
            this.m_nFocusRow = nIndex % this.m_nRowsPerPage + 1;
            this.SetGridFocusTo(this.m_nFocusRow, 1);
            this.FillData();
        }
        //===================================================================================
        public override void OnFocusChanged(OCBrowser.BrowserEventArgs e)
        {
            m_szFocusComponent = e.ComponentName;
            // Only grid cells have bracketed names, so any other component clears the bit comment.
            int Temp_R = m_szFocusComponent.IndexOf("[");
            if (Temp_R < 0)
            {
                m_ocb.ComponentProperty["lbl_BitCmt.Caption"] = "";
                return;
            }

            UpdateBitCmt();
        }
        //===================================================================================
        public override bool OnRequestEdit()
        {
            // The page-number input is always editable, whatever the base class decides for other
            // components.
            if (m_szFocusComponent == "Inp_ParamPageNo")
                return true;
            return base.OnRequestEdit();
        }
        //===================================================================================
        public override void OnEditorClose()
        {
            // Invalid input puts back the value the cell held before editing.
            if (CheckInpFormatValid() == false)
            {
                m_ocb.ComponentProperty[m_szFocusComponent + ".Value"] = m_szOldValueBackup;
                return;
            }
            m_ocb.ComponentProperty[m_szFocusComponent + ".Value"] = m_szInputValue;

            // The text between the first pair of brackets is the grid row, so
            // "ParamGrid.Inp_Param[3][5]" gives "3".
            string szR = m_szFocusComponent.Substring(m_szFocusComponent.IndexOf("[") + 1, 
                m_szFocusComponent.IndexOf("]") - m_szFocusComponent.IndexOf("[") - 1);
            int nBit = 0;
            try
            {
                // The parameter number is read back from the row's label, so the row must already
                // have been filled by FillData.
                int nParamNo = Num.IntParse(m_ocb.ComponentProperty["ParamGrid.Lab_ParamNo[" + szR + "].Caption"]);
                for (int j = 1; j <= 16; j++)
                {
                    int nTemp = Num.IntParse(m_ocb.ComponentProperty["ParamGrid.Inp_Param[" + szR + "][" + j.ToString() + "].Value"]);
                    // Column j sets bit 16 - j: a 1 in column 1 adds 0x8000 and a 1 in column 16
                    // adds 1, so the columns reassemble the value that FillData split.
                    nBit += (nTemp << (16 - j));
                }
                Cnc.Param[nParamNo] = nBit;
                // The hex caption is read from Cnc.Param after the write, so it shows what the
                // parameter holds afterwards.
                m_ocb.ComponentProperty["ParamGrid.Lab_ParamVal[" + szR + "].Caption"] = "0x" + Cnc.Param[nParamNo].ToString("X4");
            }
            catch
            {
                // Any parse or write failure restores the cell's previous value.
                m_ocb.ComponentProperty[m_szFocusComponent + ".Value"] = m_szOldValueBackup;
            }

        }
        //===================================================================================
        protected override void SetGridFocusTo(int nRow, int nCol)
        {
            // Focuses the row-level grid component; the column argument isn't used.
            m_ocb.SetFocusTo(string.Format("ParamGrid.Inp_Param[{0}]", nRow.ToString()));
        }
        //===================================================================================
        private void BackupBackColor() 
        {
            // Reads every cell's BackColor once, right after the page is loaded.
            m_szInputBackColor = new String[m_nRowsPerPage, m_nColsPerPage];
            for (int i = 0; i < m_nRowsPerPage; i++)
            {
                for (int j = 0; j < m_nColsPerPage; j++)
                {
                    string szInp_ColComponent = string.Format("ParamGrid.Inp_Param[{0}][{1}]",
                                                                (i + 1), (j + 1));
                    m_szInputBackColor[i, j] = m_ocb.ComponentProperty[szInp_ColComponent + ".BackColor"];
                }
            }
        }
        //===================================================================================
        private void UpdateBitCmt()
        {
            // Does nothing while no component has focus.
            if (m_szFocusComponent.Length > 0)
            {
                // The row comes from the first bracket pair and the 0-based column from the last:
                // "ParamGrid.Inp_Param[3][5]" gives row 3 and column 4.
                int nRow = Num.FastIntParse(m_szFocusComponent.Substring(m_szFocusComponent.IndexOf("[") + 1,
                    m_szFocusComponent.IndexOf("]") - m_szFocusComponent.IndexOf("[") - 1));
                int nCol = Num.FastIntParse(m_szFocusComponent.Substring(m_szFocusComponent.LastIndexOf("[") + 1,
                    m_szFocusComponent.LastIndexOf("]") - m_szFocusComponent.LastIndexOf("[") - 1)) - 1;

                int nParamNo = Num.FastIntParse(m_ocb.ComponentProperty["ParamGrid.Lab_ParamNo[" + nRow.ToString() + "].Caption"]);
                string szParamKey = "R";
                // Parameters 3401–3420 form the key by subtracting 3320, so 3401 gives R81; all
                // other numbers subtract 2620.
                if (nParamNo <= 3420 && nParamNo >= 3401)
                    szParamKey += (nParamNo - 3320).ToString();
                else
                    szParamKey += (nParamNo - 2620).ToString();
                // Bit numbers count down from the left, so column index 0 looks up bit 15, as in
                // "MLCRBitCmt::R81.15".
                m_ocb.ComponentProperty["lbl_BitCmt.Caption"] =
                    ResMap.Lookup("MLCRBitCmt::" + szParamKey + "." + (15 - nCol).ToString());

            }
        }
        //===================================================================================
        private bool CheckInpFormatValid()
        {
            int nValue;
            try
            {
                // Convert.ToInt32 throws on non-numeric text, which is reported as a numbers-only
                // error.
                nValue = Convert.ToInt32(m_szInputValue);
            }
            catch
            {
                ShowMessageBox.Show(
                    ResMap.Lookup("OCBrowser::ErrNumberOnly"),
                    ResMap.Lookup("OCBrowser::WarningMsgBoxTitle"));
                return false;
            }
            // Each cell holds a single bit, so only 0 and 1 are accepted.
            if (nValue != 0 && nValue != 1)
            {
                ShowMessageBox.Show(
                    ResMap.Lookup("OCBrowser::ErrInvalidRange"),
                    ResMap.Lookup("OCBrowser::WarningMsgBoxTitle"));
                return false;
            }
            return true;
        }
        //===================================================================================
    }
}
