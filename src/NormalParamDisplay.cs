/*
 * Shows one page of a parameter group in a browser grid whose rows are numbered from 1. m_nTopRow
 * is the zero-based index of the first parameter on the page, and FillData, FillPageNo,
 * JumpToParamNo and OnEditorClose read or move it in steps of m_nRowsPerPage. Focus changes take
 * the row from the focused component's name and recolor the old and new rows' labels. The page
 * size and label colors come from the XML file passed to the constructor.
 */
using System;
using System.Windows.Forms;

using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    internal class NormalParamDisplay : ParamDisplayBase
    {
        /// <summary>
        /// Last highlighted grid row; it starts at 1 and is the row OnFocusChanged restores when
        /// focus leaves the grid.
        /// </summary>
        int m_nPreFocusRow = 1;
        string m_szNoForeColor = "", m_szNoBackColor = "", m_szTitleForeColor = "", m_szTitleBackColor = "";
        public NormalParamDisplay(string szXmlFile, OpenCNC.Forms.OCBrowser OCB)
            : base(szXmlFile, OCB)
        {
            // A Grid Repeat attribute in the XML overrides m_nRowsPerPage; an empty value keeps
            // the inherited one.
            string szRowsPerPage = CustomApi.GetXmlAttributeValue(szXmlFile, "Grid", "Repeat");
            if (szRowsPerPage.Length > 0)
                m_nRowsPerPage = Num.IntParse(szRowsPerPage);
            m_szNoForeColor = CustomApi.GetXmlNodeSubValue(szXmlFile, "Lab_ParamNo", "ForeColor");
            m_szNoBackColor = CustomApi.GetXmlNodeSubValue(szXmlFile, "Lab_ParamNo", "BackColor");
            m_szTitleForeColor = CustomApi.GetXmlNodeSubValue(szXmlFile, "Lab_ParamTitle", "ForeColor");
            m_szTitleBackColor = CustomApi.GetXmlNodeSubValue(szXmlFile, "Lab_ParamTitle", "BackColor");
            // Colors missing from the XML fall back to fixed R,G,B strings.
            if (m_szNoForeColor.Length == 0)
                m_szNoForeColor = "128,0,0";
            if (m_szNoBackColor.Length == 0)
                m_szNoBackColor = "255,255,0";
            if (m_szTitleForeColor.Length == 0)
                m_szTitleForeColor = "128,128,128";
            if (m_szTitleBackColor.Length == 0)
                m_szTitleBackColor = "255,255,0";
        }
        public override void Show()
        {
            // The total is read from the group's size each time the display is shown.
            m_nTotalRows = ParamGroup.Paramsize;
            base.Show();	//call base display fct.
        }
        public override void FillData()
        {
            if (ParamGroup == null || ParamSpec == null)
                return;
            // Page updates stay unregistered while the grid is rewritten; on an exception the
            // method returns before registering them again.
            m_ocb.UnRegisterPageUpdateInfo();
            try
            {
                for (int i = 1; i <= m_nRowsPerPage; i++)
                {
                    string szGrid = i.ToString();
                    // Grid row i shows the parameter at position m_nTopRow + i - 1 of IndexArray.
                    // Example: 25 parameters, 10 rows per page and top row 20 fill rows 1 to 5 and
                    // blank and disable rows 6 to 10.
                    if (m_nTopRow + i <= m_nTotalRows)
                    {
                        int idxParam = ParamGroup.IndexArray[m_nTopRow + i - 1];
                        string szTitle = ParamGroup.GetParamTitle(ParamSpec[idxParam]);
                        if (szTitle.Length == 0)
                            szTitle = ParamSpec[idxParam].Title;
                        m_ocb.ComponentProperty["ParamGrid.Lab_ParamNo[" + szGrid + "].Caption"] = ParamSpec[idxParam].No.ToString();
                        m_ocb.ComponentProperty["ParamGrid.Lab_ParamTitle[" + szGrid + "].Caption"] = szTitle;
                        // The input stores into P followed by the parameter number.
                        m_ocb.ComponentProperty["ParamGrid.Inp_Param[" + szGrid + "].InputStorage"] = "P" + ParamSpec[idxParam].No.ToString();
                        m_ocb.ComponentProperty["ParamGrid.Inp_Param[" + szGrid + "].InputRange"] = ParamGroup.GetParamRange(ParamSpec[idxParam]);
                        m_ocb.ComponentProperty["ParamGrid.Inp_Param[" + szGrid + "].Enabled"] = "True";
                    }
                    else
                    {
                        m_ocb.ComponentProperty["ParamGrid.Lab_ParamNo[" + szGrid + "].Caption"] = "";
                        m_ocb.ComponentProperty["ParamGrid.Lab_ParamTitle[" + szGrid + "].Caption"] = "";
                        m_ocb.ComponentProperty["ParamGrid.Inp_Param[" + szGrid + "].InputStorage"] = "";
                        m_ocb.ComponentProperty["ParamGrid.Inp_Param[" + szGrid + "].InputRange"] = "";
                        m_ocb.ComponentProperty["ParamGrid.Inp_Param[" + szGrid + "].Enabled"] = "False";
                    }
                }
            }
            catch
            {
                ShowMessageBox.Show("Error: SysParam => FillParamData");
                return;
            }
            m_ocb.RegisterPageUpdateInfo();
            FillPageNo();
        }
        public override void FillPageNo()
        {
            // The page count rounds up: 25 rows at 10 per page gives 3 pages. m_nRowsPerPage must
            // be nonzero.
            int nTotalPage = m_nTotalRows / m_nRowsPerPage;
            if (m_nTotalRows % m_nRowsPerPage != 0)
                nTotalPage++;

            if (Str.Equ(m_ocb.ComponentProperty["lbl_TotalPageNumber.Visible"], "TRUE"))
                m_ocb.ComponentProperty["lbl_TotalPageNumber.Caption"] = nTotalPage.ToString();
            if (Str.Equ(m_ocb.ComponentProperty["Inp_ParamPageNo.Visible"], "TRUE"))
            {
                // The page shown is one-based: top row 20 at 10 rows per page is page 3.
                m_ocb.ComponentValue["Inp_ParamPageNo"] = m_nTopRow / m_nRowsPerPage + 1;
                m_ocb.ComponentProperty["Inp_ParamPageNo.InputRange"] = "1~" + nTotalPage.ToString();
            }
        }
        public override void JumpToParamNo(int nParamNo)
        {
            int nIdxGroup = -1, nIdxSpec = -1;
            if (!ParamGroup.isParamExist(nParamNo, ref nIdxGroup, ref nIdxSpec))
                return;
            // Moves to the page holding the parameter: group index 23 at 10 rows per page gives
            // top row 20 and focus row 4. Nothing happens if the number is not in the group.
            m_nTopRow = nIdxGroup / m_nRowsPerPage * m_nRowsPerPage;
            m_nFocusRow = (nIdxGroup % m_nRowsPerPage) + 1;
            SetGridFocusTo(m_nFocusRow, 1);
            FillData();
        }
        public override void OnFocusChanged(OpenCNC.Forms.OCBrowser.BrowserEventArgs e)
        {
            m_szFocusComponent = e.ComponentName;
            // Grid components carry a row in brackets, e.g. ParamGrid.Inp_Param[4]; the text
            // between '[' and the last character is parsed as the row, so the name must end with
            // ']'.
            int nLen = m_szFocusComponent.IndexOf("[");
            if (nLen < 0)
            {
                // Focus outside the grid clears the previous row's highlight; a new row of 0 skips
                // highlighting, and m_nPreFocusRow keeps its value.
                ChangeRowColor(m_nPreFocusRow, 0);
                return;
            }
            int nRow = Num.FastIntParse(m_szFocusComponent.Substring(nLen + 1, m_szFocusComponent.Length - nLen - 2));
            ChangeRowColor(m_nPreFocusRow, nRow);
            m_nFocusRow = nRow;
            m_nPreFocusRow = nRow;
        }
        public override bool OnRequestEdit()
        {
            // The page number input is always editable; other components follow the base rules.
            if (m_szFocusComponent == "Inp_ParamPageNo")
                return true;
            return base.OnRequestEdit();
        }
        public override void OnEditorClose()
        {
            if (Str.Equ(m_ocb.ComponentProperty["Inp_ParamPageNo.Visible"], "TRUE"))
            {
                // A typed page below 1 becomes 1 and one above the page count becomes the last
                // page, so with 3 pages an input of 7 gives top row 20. The grid is refilled only
                // if the top row changes, and input that fails to parse puts the current page back
                // in the box.
                int nTotalPage = m_nTotalRows / m_nRowsPerPage;
                if (m_nTotalRows % m_nRowsPerPage != 0)
                    nTotalPage++;
                string szPageNo = m_ocb.ComponentProperty["Inp_ParamPageNo.Value"];
                try
                {
                    int nPageNo = Num.IntParse(szPageNo);
                    if (nPageNo <= 0) nPageNo = 1;
                    if (nPageNo > nTotalPage) nPageNo = nTotalPage;
                    if (m_nTopRow != (nPageNo - 1) * m_nRowsPerPage)
                    {
                        m_nTopRow = (nPageNo - 1) * m_nRowsPerPage;
                        FillData();
                    }
                }
                catch
                {
                    m_ocb.ComponentValue["Inp_ParamPageNo"] = m_nTopRow / m_nRowsPerPage + 1;
                }
            }
        }

        protected override void SetGridFocusTo(int nRow, int nCol)
        {
            m_ocb.SetFocusTo(string.Format("ParamGrid.Inp_Param[{0}]", nRow.ToString()));
        }
        /// <summary>
        /// Row 0 means no row for that side. The old row gets the configured colors back, while the
        /// new row gets fixed literal colors, not the configured ones.
        /// </summary>
        void ChangeRowColor(int nOldRow, int nNewRow)
        {
            string szRow = "";
            if (nOldRow != 0)
            {
                szRow = nOldRow.ToString();
                m_ocb.ComponentProperty["ParamGrid.Lab_ParamNo[" + szRow + "].ForeColor"] = m_szNoForeColor;
                m_ocb.ComponentProperty["ParamGrid.Lab_ParamNo[" + szRow + "].BackColor"] = m_szNoBackColor;
                m_ocb.ComponentProperty["ParamGrid.Lab_ParamTitle[" + szRow + "].ForeColor"] = m_szTitleForeColor;
                m_ocb.ComponentProperty["ParamGrid.Lab_ParamTitle[" + szRow + "].BackColor"] = m_szTitleBackColor;
            }
            if (nNewRow != 0)
            {
                szRow = nNewRow.ToString();
                m_ocb.ComponentProperty["ParamGrid.Lab_ParamNo[" + szRow + "].ForeColor"] = "128,0,0";
                m_ocb.ComponentProperty["ParamGrid.Lab_ParamNo[" + szRow + "].BackColor"] = "255,255,0";
                m_ocb.ComponentProperty["ParamGrid.Lab_ParamTitle[" + szRow + "].ForeColor"] = "128,128,128";
                m_ocb.ComponentProperty["ParamGrid.Lab_ParamTitle[" + szRow + "].BackColor"] = "255,255,0";
            }
        }
    };
}
