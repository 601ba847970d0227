/*
 * Shows axis and motor parameters as a grid with one row per parameter and one column per axis,
 * three axis columns at a time, pushing each value and input setting into browser components. Show
 * marks the data invalid when ParamInfo is missing. FillData then refreshes the axis headers, row
 * titles and cells for the current page window, set by m_nTopRow and m_nTopCol. Key presses, focus
 * events and JumpToParamNo move that window and the 1-based focus cell, then call FillData to
 * redraw. The focus fields are shared with the base class through SetGridFocusTo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calleno.OpenCNC;
using System.Windows.Forms;
using Calleno.OpenCNC.Forms;


////for motor parameter, axes parameter
namespace Calleno.MMICommon
{
    class AxesParamDisplay : ParamDisplayBase
    {
        List<string> m_szSupportAxesName = Machine.Axis.SupportAxesNamewithHide; //所有會顯示的軸名稱

        public AxesParamDisplay(string szXmlFile, OCBrowser OCB)
            : base(szXmlFile, OCB)
        {
            // Rows per page come from the Grid element's Repeat attribute in the page XML. When
            // the attribute is empty, m_nRowsPerPage keeps whatever value the base class set.
            string szWidgetOnPage = CustomApi.GetXmlAttributeValue(szXmlFile, "Grid", "Repeat");
            if (szWidgetOnPage.Length > 0)
                m_nRowsPerPage = Num.IntParse(szWidgetOnPage);

            m_nColsPerPage = 3;
            // This is only a starting value; FillData overwrites it with ParamInfo.ColSize before
            // drawing.
            m_nTotalCols = Machine.Axis.CountOfVisible;//要顯示的軸個數
        }

        public override void Show()
        {
            // A missing ParamInfo only clears m_bDataValid here, so the base Show still runs and
            // FillData reports the load failure in a message box.
            if (ParamInfo == null)
                m_bDataValid = false;
            else
                m_nTotalRows = ParamInfo.RowSize;
            base.Show();
        }

        public override void FillData()
        {
            if (!m_bDataValid)
            {
                ShowMessageBox.Show(ParamGroup.GroupName + " " + ResMap.Lookup("MMI::Parameter::ParamGroupLoadFail"));
                return;
            }

            // Totals are re-read on every fill, so every paging limit below uses the sizes of the
            // current ParamInfo.
            m_nTotalCols = ParamInfo.ColSize;
            m_nTotalRows = ParamInfo.RowSize;

            UpdateAxisLabel();

            try
            {
                // The loop runs over page slots, not over parameters. Slots past m_nTotalRows are
                // still visited so their leftover content gets blanked.
                for (int nRowIndex = 1; nRowIndex <= m_nRowsPerPage; nRowIndex++)
                {                  
                    UpdateTitleOfRow(nRowIndex);
                    UpdateColComponentOfRow(nRowIndex);
                }
            }
            catch
            {
                ShowMessageBox.Show("Error: SysParam => FillParamData");
            }
        }

        public override void JumpToParamNo(int nParamNo)
        {
            if (!m_bDataValid)
                return;

            // These start at -1 and are only used after isParamExist returns true and fills them.
            int nJumpRow = -1, nJumpCol = -1;

            if (!ParamGroup.isParamExist(nParamNo, ref nJumpRow, ref nJumpCol))
                return;

            //如果要跳到的軸數是軸數cnc 不支援 ，則在畫面丟出訊息
            if (!Machine.Axis.isEnable(nJumpCol))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::AxisNotOpen"));
                return;
            }

            // The formulas treat nJumpRow as zero-based. For example, nJumpRow 23 with 10 rows per
            // page gives m_nTopRow 20 and m_nFocusRow 4.
            m_nTopRow = (nJumpRow / m_nRowsPerPage) * m_nRowsPerPage;
            m_nFocusRow = (nJumpRow % m_nRowsPerPage) + 1;

            // The page column comes from the axis's position in the displayed axis list, not from
            // its raw ID. Position 4 with 3 columns per page gives m_nTopCol 3 and m_nFocusCol 2.
            // If no name matches, the column window is left as it was.
            for (int i = 0; i < m_szSupportAxesName.Count; i++)
            {
                if (Machine.Axis.GetName(nJumpCol, true) == m_szSupportAxesName[i])
                {
                    m_nTopCol = (i / m_nColsPerPage) * m_nColsPerPage;
                    m_nFocusCol = (i % m_nColsPerPage) + 1;
                    break;
                }

            }

            SetGridFocusTo(m_nFocusRow, m_nFocusCol);
            FillData();

            // After the jump, the ErrorCompensation function bar is activated unless it is already
            // showing.
            if (!Sys.Fenubar.ActiveFenuIs("ErrorCompensation"))
                Sys.ActionCenter.ChangeFenu("ErrorCompensation");
        }

        public override void OnKeyDown(KeyEventArgs e)
        {
            if (!m_bDataValid)
                return;

            // Only arrow keys are handled here. Every key, arrows included, is still passed on to
            // base.OnKeyDown at the end.
            if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down || e.KeyCode == Keys.Left || e.KeyCode == Keys.Right)
            {
                e.Handled = true;
                switch (e.KeyCode)
                {
                    case Keys.Up:
                        if (m_nFocusRow > 0)
                        {
                            m_nFocusRow--;
                            // Up and Down wrap inside the current page and never change m_nTopRow.
                            // Wrapping up from row 1 with 23 rows, top 20 and 10 per page gives
                            // 20+10 > 23, so focus goes to 23 % 10 = 3, the last filled slot.
                            if (m_nFocusRow == 0)
                            {
                                m_nFocusRow = m_nRowsPerPage;
                                if (m_nTopRow + m_nFocusRow > m_nTotalRows)
                                    m_nFocusRow = m_nTotalRows % m_nRowsPerPage;
                            }
                        }
                        break;
                    case Keys.Down:
                        m_nFocusRow++;
                        // Down wraps to slot 1 at the page end, or when the next slot would be
                        // past the last parameter.
                        if (m_nFocusRow > m_nRowsPerPage || (m_nTopRow + m_nFocusRow) > m_nTotalRows)
                            m_nFocusRow = 1;
                        break;
                    case Keys.Left:
                        if (m_nFocusCol > 0)
                        {
                            m_nFocusCol--;
                            if (m_nFocusCol == 0)
                            {
                                // On the first column page the focus stays on column 1. Otherwise
                                // the window moves back one full page and focus lands on its last
                                // column.
                                if (m_nTopCol == 0)
                                    m_nFocusCol = 1;
                                else
                                {
                                    m_nTopCol -= m_nColsPerPage;
                                    m_nFocusCol = m_nColsPerPage;
                                    SetGridFocusTo(m_nFocusRow, m_nFocusCol);
                                    FillData();
                                }
                            }
                        }
                        break;


                    case Keys.Right:
                        // Right moves only while an axis exists beyond the focused one. With 5
                        // axes, top 0 and focus 3: 3 < 5, focus becomes 4 > 3, and since 0+3 < 5
                        // the window moves to top 3 with focus 1.
                        if (m_nTopCol + m_nFocusCol < m_nTotalCols) //增加m_nTopCol條件是因為當焦點在2軸,要上切換到1 & 2軸時,會出現焦點到最右邊的問題.
                        {
                            m_nFocusCol++;
                            if (m_nFocusCol > m_nColsPerPage)
                            {
                                if (m_nTopCol + m_nColsPerPage >= m_nTotalCols)
                                    m_nFocusCol = m_nColsPerPage;
                                else
                                {
                                    m_nTopCol += m_nColsPerPage;
                                    m_nFocusCol = 1;
                                    SetGridFocusTo(m_nFocusRow, m_nFocusCol);
                                    FillData();
                                }
                            }
                        }
                        break;
                }
                // Focus is applied again after every arrow key so the browser matches the updated
                // row and column.
                SetGridFocusTo(m_nFocusRow, m_nFocusCol);
            }

            base.OnKeyDown(e);

        }

        public override void OnFocusChanged(OCBrowser.BrowserEventArgs e)
        {
            m_szFocusComponent = e.ComponentName;

            int LeftBracketIndex = m_szFocusComponent.IndexOf("["); //search for "["

            if (LeftBracketIndex < 0)   //continue if no left brecket found
                return;

            // The component name looks like "ParamGrid.Inp_AxisParam_2[5]". The text between the
            // brackets is the row, and the single character before "[" is the page column, so this
            // gives row 5 and column 2.
            int nRowAbsolute = Num.FastIntParse(m_szFocusComponent.Substring(LeftBracketIndex + 1, m_szFocusComponent.Length - LeftBracketIndex - 2));  //count the absolute row of the component             
            int nColAbsolute = Num.FastIntParse(m_szFocusComponent.Substring(LeftBracketIndex - 1, 1));   //count the absolute column of the component

            // The row is accepted only when the matching parameter exists, so clicking a blank
            // slot leaves the stored focus unchanged.
            if (((m_nTopRow + nRowAbsolute) <= m_nTotalRows) && (m_nFocusRow != nRowAbsolute))   //avoid the new focus be on the blank area. If so, quit process.
            //If the current focus row on OCB are not the same as the new, replace the current focusrow with new value.
            {
                m_nFocusRow = nRowAbsolute;
            }

            if (((m_nTopCol + nColAbsolute) <= m_nTotalCols) && (m_nFocusCol != nColAbsolute))  //avoid the new focus col be on the blank area. 
            {
                m_nFocusCol = nColAbsolute;
            }
        }

        //** protect functions *

        protected override void SetGridFocusTo(int nRow, int nCol)
        {
            // The name pattern must match the one built in UpdateColComponentOfRow and parsed in
            // OnFocusChanged.
            m_ocb.SetFocusTo(string.Format("ParamGrid.Inp_AxisParam_{0}[{1}]", nCol.ToString(), nRow.ToString()));
        }

        void UpdateAxisLabel()
        {
            if (m_nTopCol == 0) //TopCol 是第一個軸的ındex
                m_ocb.ComponentProperty["Lab_AxisPrev.Visible"] = "False";
            else
                m_ocb.ComponentProperty["Lab_AxisPrev.Visible"] = "True";

            // The next arrow is hidden once the current page already reaches the last axis column.
            if (m_nTopCol + m_nColsPerPage >= m_nTotalCols) //Topol 加上一頁能看到幾行
                m_ocb.ComponentProperty["Lab_AxisNext.Visible"] = "False";
            else
                m_ocb.ComponentProperty["Lab_AxisNext.Visible"] = "True";

            for (int col = 1; col <= m_nColsPerPage; col++)
            {

                string szComponentName = string.Format("Lab_AxisHead_{0}.Caption", col);

                int nOffsetCol = m_nTopCol + col;
                if (nOffsetCol <= m_nTotalCols)
                {
                    // The ParamInfo column title is used when one is given. Otherwise the header
                    // falls back to the displayed axis name at the same index.
                    string szTitle = ParamInfo.GetColumnTitle(nOffsetCol - 1);
                    if (szTitle == null)
                        szTitle = m_szSupportAxesName[nOffsetCol - 1];

                    m_ocb.ComponentProperty[szComponentName] = szTitle;
                }
                else
                    m_ocb.ComponentProperty[szComponentName] = "";
            }
        }

        void UpdateTitleOfRow(int nRowIndex)
        {
            int nOffsetRow = m_nTopRow + nRowIndex;

            string szBaseComponent = string.Format("ParamGrid.Lab_ParamTitle[{0}]", nRowIndex);
            string szBaseComponentNumber = string.Format("ParamGrid.Lab_ParamNo[{0}]", nRowIndex);

            string szDescript = "";
            string szParamNumber = "";

            if (nOffsetRow <= m_nTotalRows)
            {
                // Row titles and descriptions are always read from column 0 of ParamInfo. Slots
                // past m_nTotalRows keep "" and are cleared.
                if (ParamInfo[0, nOffsetRow - 1].Title.Length > 0)
                {
                    szParamNumber = ParamInfo[0, nOffsetRow - 1].Title;
                }
                if (ParamInfo[0, nOffsetRow - 1].Description.Length > 0)
                {
                    szDescript = ParamInfo[0, nOffsetRow - 1].Description;
                }
            }

            m_ocb.ComponentProperty[szBaseComponentNumber + ".Caption"] = szParamNumber;
            m_ocb.ComponentProperty[szBaseComponent + ".Caption"] = szDescript;
        }

        void UpdateColComponentOfRow(int nRowIndex)
        {
            int nOffsetRow = m_nTopRow + nRowIndex;

            for (int col = 1; col <= m_nColsPerPage; col++)
            {
                int nOffsetCol = m_nTopCol + col;

               
                string szBaseComponent = string.Format("ParamGrid.Inp_AxisParam_{0}[{1}]", col, nRowIndex);

               

                // These defaults describe a disabled, empty cell and are written as-is for slots
                // outside the parameter grid.
                string szInputRange = "";
                string szInputValue = "";
                string szFormat = "Long";
                string szIsEnable = "False";
                string szInputable = "True";
                string szInputTexrColor = "255,255,255";

                if (nOffsetRow <= m_nTotalRows && nOffsetCol <= m_nTotalCols) //PG (all List and default value ) & Cnc value (not List)
                {
                    szIsEnable = "True";
                    // A cell with a range is editable and shows its value. A cell without a range
                    // shows "---" and cannot be edited.
                    if (ParamInfo[nOffsetCol - 1, nOffsetRow - 1].Range.Length > 0)
                    {
                        szInputRange = ParamInfo[nOffsetCol - 1, nOffsetRow - 1].Range;
                        szInputValue = ParamInfo[nOffsetCol - 1, nOffsetRow - 1].Value.ToString();

                        // A range containing "H" in either case switches to hex. Size 4 gives
                        // eight digits, for example 255 becomes "000000FF", and any other size
                        // gives four digits, "00FF".
                        bool isHex = szInputRange.ToUpper().IndexOf("H") >= 0;
                        if (isHex)
                        {
                            string szSize = "Long:4H";
                            string szFomatHex = "X4";
                            if (ParamInfo[nOffsetCol - 1, nOffsetRow - 1].Size == 4)
                            {
                                szSize = "Long:8H";
                                szFomatHex = "X8";
                            }

                            szFormat = szSize;
                            szInputValue = ((int)ParamInfo[nOffsetCol - 1, nOffsetRow - 1].Value).ToString(szFomatHex);
                        }

                        // Read-only parameters are shown in yellow and cannot be edited.
                        if (ParamInfo[nOffsetCol - 1, nOffsetRow - 1].Property == ParamEnum.EParamProperty.ReadOnly)
                        {
                            szInputable = "False";
                            szInputTexrColor = "255,255,0";
                        }


                    }
                    else
                    {
                        szInputable = "False";
                        szFormat = "String";
                        szInputValue = "---";
                    }


                }

                m_ocb.ComponentProperty[szBaseComponent + ".InputRange"] = szInputRange;
                m_ocb.ComponentProperty[szBaseComponent + ".InputFormat"] = szFormat;
                m_ocb.ComponentProperty[szBaseComponent + ".Enabled"] = szIsEnable;
                m_ocb.ComponentProperty[szBaseComponent + ".Inputable"] = szInputable;
                m_ocb.ComponentProperty[szBaseComponent + ".ForeColor"] = szInputTexrColor;

                // An empty value clears the component instead of writing "", so out-of-grid slots
                // are wiped.
                if (szInputValue.Length == 0)
                    m_ocb.ClearContent(szBaseComponent);

                else
                    m_ocb.ComponentProperty[szBaseComponent + ".Value"] = szInputValue;
            }

        }

    }
}
