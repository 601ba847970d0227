/*
 * Holds the paging and focus state for a parameter grid shown in an OCBrowser page, along with the
 * actions such grids share: loading and showing the page, page up and down, and reading or writing
 * the focused parameter. Rows and columns are tracked as a zero-based top index plus a 1-based
 * focus position within the page. Subclasses fill ParamInfo, override FillData to write the grid
 * and override SetGridFocusTo to move focus. Show, paging and jumps call FillData after changing
 * the top row.
 */
using System;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Authority;
namespace Calleno.MMICommon
{
    internal class ParamDisplayBase
    {
        # region Current data
        public ParamFilter ParamGroup;
        public TParamSpec[] ParamSpec;
        public ParamDescriptorZone ParamInfo;
        /// <summary>
        /// Set false when required data is missing, and most actions return at once while it is
        /// false; nothing here sets it back to true.
        /// </summary>
        protected bool m_bDataValid;
        # endregion

        # region Current status
        protected OCBrowser m_ocb;
        protected string m_szXmlFile;
        protected string m_szFocusComponent;
        protected string m_szOldValueBackup;
        protected string m_szInputValue;
        protected int m_nTopRow;
        protected int m_nFocusRow;
        protected int m_nRowsPerPage;
        protected int m_nTotalRows;
        protected int m_nTopCol;
        protected int m_nFocusCol;
        protected int m_nColsPerPage;
        protected int m_nTotalCols;
        # endregion
        public int TotalPage
        {
            get
            {
                // Needs a nonzero m_nRowsPerPage. Example: 33 rows at 16 per page give 32/16+1 = 3
                // pages, and zero rows give 1, since -1/16 truncates to 0.
                return (m_nTotalRows - 1) / m_nRowsPerPage + 1;
            }
        }
        public int CurrentPage
        {
            get
            {
                // 1-based page number; top row 32 at 16 per page is page 3.
                return m_nTopRow / m_nRowsPerPage + 1;
            }
        }
        public int FocusColumNo
        {
            get
            {
                return m_nTopCol + m_nFocusCol;
            }
        }
        public int FocusRowNo
        {
            get
            {
                // Absolute row, 1-based because the focus row is; top row 16 with focus row 3
                // gives 19.
                return m_nTopRow + m_nFocusRow;
            }
        }
        public ParamDisplayBase(string szXmlFile, OCBrowser OCB)
        {
            ParamGroup = null;
            ParamSpec = null;

            m_szXmlFile = szXmlFile;
            m_ocb = OCB;

            m_bDataValid = true;

            m_szFocusComponent = "";
            m_szOldValueBackup = "";

            m_nTopRow = 0;
            // Focus positions are 1-based within the page, and 16 rows per page is a default that
            // a subclass may replace.
            m_nFocusRow = 1;
            m_nRowsPerPage = 16;
            m_nTotalRows = 0;

            m_nTopCol = 0;
            m_nFocusCol = 1;
            m_nColsPerPage = 1;
            m_nTotalCols = 0;
        }
        /// <summary>
        /// The page is loaded before FillData because FillData writes into its components; only
        /// then is it made visible and brought to the front.
        /// </summary>
        public virtual void Show()
        {
            if (m_ocb == null)
                return;

            // load page
            m_ocb.LoadPage(m_szXmlFile, true);
            // fill in data (and set row/col)
            FillData();
            // show content
            m_ocb.Visible = true;
            m_ocb.RefreshEnabled = true;
            m_ocb.BringToFront();
        }
        public virtual void SwitchPage(int nPageNo)
        {
            // nPageNo is zero-based here, unlike CurrentPage. Example: with 33 rows at 16 per
            // page, page 2 is accepted with top row 32, and page 3 is rejected since 48 > 33.
            if (nPageNo < 0)
                return;

            if (nPageNo * m_nRowsPerPage > m_nTotalRows)
            {
                return;
            }

            // set to page where element is
            m_nTopRow = nPageNo * m_nRowsPerPage;
            FillData();
        }
        public virtual void Hide()
        {
            if (m_ocb == null)
                return;

            // hide
            m_ocb.SendToBack();
            m_ocb.Visible = false;
            m_ocb.RefreshEnabled = false;
        }
        public virtual void FillData()
        {
            // The base only checks that all three data objects exist; subclasses write the grid.
            if (ParamInfo == null || ParamGroup == null || ParamSpec == null)
            {
                m_bDataValid = false;
                return;
            }
        }
        public virtual void FillPageNo()
        {
        }
        public virtual void SetCurrentParam(string szVal)
        {
            ParamDescriptor descriptor = GetCurrentParamDescriptor();
            if (descriptor == null)
                return;

            // A range containing H, in either case, marks a hex parameter; text that is not a
            // number in that base makes Convert throw a FormatException.
            bool isHex = (descriptor.Range.ToUpper().IndexOf("H") >= 0);
            if (isHex)
                descriptor.Value = Convert.ToInt32(szVal, 16);
            else
                descriptor.Value = Convert.ToInt32(szVal);
        }
        public virtual string GetCurrentParam()
        {
            string val = "";
            ParamDescriptor descriptor = GetCurrentParamDescriptor();
            if (descriptor == null)
                return val;

            bool isHex = (descriptor.Range.ToUpper().IndexOf("H") >= 0);
            if (isHex)
                val = ((int)descriptor.Value).ToString("X4");
            else
                val = descriptor.Value.ToString();
            return val;
        }
        public virtual int GetParamStatus()
        {
            int val = 0;
            ParamDescriptor descriptor = GetCurrentParamDescriptor();
            if (descriptor == null)
                return val;

            val = descriptor.Status;
            return val;
        }
        public virtual void Focus()
        {
            if (m_ocb == null)
                return;
            SetGridFocusTo(m_nFocusRow, m_nFocusCol);
        }
        public virtual void JumpToFirstParam()
        {
            // show first param available
            if (m_bDataValid == false)
                return;

            m_nTopRow = 0;
            m_nFocusRow = 1;
            m_nTopCol = 0;
            m_nFocusCol = 1;

            SetGridFocusTo(m_nFocusRow, m_nFocusCol);
            FillData();
        }
        public virtual void JumpToParamNo(int nParamNo)
        {
            if (m_bDataValid == false)
                return;

            if (!this.ParamGroup.isParamExist(nParamNo))
                return;
        }
        public virtual ParamDescriptor GetCurrentParamDescriptor()
        {
            if (ParamInfo == null)
                return null;

            if (m_szFocusComponent == null)
                return null;

            int iCol, iRow;
            int nPos = m_szFocusComponent.IndexOf("[");
            if (nPos < 0)
                return null;

            // The focused name must end with a bracketed row and have a one-digit column just
            // before the bracket. Example: Inp_AxisParam_2[5] with top row 16 and top column 0
            // gives ParamInfo[1, 20].
            iRow = Num.FastIntParse(m_szFocusComponent.Substring(nPos + 1, m_szFocusComponent.Length - nPos - 2));
            iCol = Num.FastIntParse(m_szFocusComponent.Substring(nPos - 1, 1));

            return ParamInfo[m_nTopCol + iCol - 1, m_nTopRow + iRow - 1];
        }
        public virtual void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
        {
            if (m_bDataValid == false)
                return;

            // Only keys not yet handled by a subclass are looked at here, and paging marks them
            // handled.
            if (e.Handled == false)
            {
                // page up
                if (e.KeyCode == System.Windows.Forms.Keys.PageUp)
                {
                    PageUp();
                    e.Handled = true;
                    return;
                }

                // page down
                if (e.KeyCode == System.Windows.Forms.Keys.PageDown)
                {
                    PageDown();
                    e.Handled = true;
                    return;
                }
            }
        }
        public virtual void OnFocusChanged(OCBrowser.BrowserEventArgs e)
        {
            m_szFocusComponent = e.ComponentName;
        }
        public virtual bool OnRequestEdit()
        {
            // The current value is saved before the permission check, so it is backed up even when
            // editing is refused; the action name is built from the group, for example
            // EditAxisParam for group Axis.
            m_szOldValueBackup = m_ocb.get_ComponentProperty(m_szFocusComponent + ".Value");
            if (AuthoManager.CheckActionValid("Edit" + ParamGroup.GroupName + "Param"))
            {
                return true;
            }
            return false;
        }
        public virtual void OnEditorClose()
        {
        }
        public virtual string OnHintChanged()
        {
            return m_ocb.HintLine;
        }
        public virtual void ReadInputLine(string Value)
        {
            m_szInputValue = Value;
        }
        protected virtual void PageUp()
        {
            // Moves only when a whole earlier page exists, and the focus row stays the same.
            if (m_nTopRow - m_nRowsPerPage >= 0)
            {
                m_nTopRow -= m_nRowsPerPage;
                SetGridFocusTo(m_nFocusRow, m_nFocusCol);
                FillData();
            }
        }
        protected virtual void PageDown()
        {
            if (m_nTopRow + m_nRowsPerPage < m_nTotalRows)
            {
                m_nTopRow += m_nRowsPerPage;
                // On the last page the focus row is clamped to that page's row count. Example: 20
                // rows at 16 per page, with top row 16 and focus row 10, give focus row 20 % 16 =
                // 4.
                if ((m_nTopRow / m_nRowsPerPage) == (m_nTotalRows / m_nRowsPerPage) // is the last page
                    && m_nFocusRow > (m_nTotalRows % m_nRowsPerPage)) // current row > no of rows in last page
                {
                    m_nFocusRow = m_nTotalRows % m_nRowsPerPage;
                }
                SetGridFocusTo(m_nFocusRow, m_nFocusCol);
                FillData();
            }
        }
        /// <summary>
        /// Empty here; grids that can take focus override it.
        /// </summary>
        protected virtual void SetGridFocusTo(int nRow, int nCol)
        {
        }
    }
}
