/*
 * Shows general parameter type 7 as a grid with one row per parameter and one column per control
 * dimension, three columns and a configurable number of rows at a time. The constructor reads the
 * sizes, descriptors and title keys from Cnc.GeneralParam. FillData then writes description
 * titles, row titles, values and column headers to the OCBrowser page. Arrow keys move the 1-based
 * focus and scroll rows or columns a page at a time, and focus changes from the browser are parsed
 * back into the focus fields.
 */
using System;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
namespace Calleno.MMICommon
{
    internal class VelGlitchParamDisplay : ParamDisplayBase
    {
        private const int VelGlitchParamType = 7;

        private TocKey[] m_DecriptionKeys;
        private TocKey[] m_CtrlKeys;

        public VelGlitchParamDisplay(string szXmlFile, OCBrowser OCB)
            : base(szXmlFile, OCB)
        {
            // The Grid element's Repeat attribute, when present, sets the rows per page; otherwise
            // the base default of 16 stays.
            string szRepeat = CustomApi.GetXmlAttributeValue(szXmlFile, "Grid", "Repeat");
            if (szRepeat.Length != 0)
                m_nRowsPerPage = Num.IntParse(szRepeat);

            m_nColsPerPage = 3;
            // Sizes and data are loaded once, here, not on each Show.
            BasicLayout();
        }
        public override void Show()
        {
            // A missing zone marks the data invalid before base.Show calls FillData, which then
            // shows the load-fail message.
            if (ParamInfo == null)
                m_bDataValid = false;

            base.Show();
        }
        public override void FillData()
        {
            if (m_bDataValid == false)
            {
                // No parameter group is assigned to this table, so the message has no group name.
                ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::ParamGroupLoadFail"));
                return;
            }

            // description titles
            for (int i = 0; i < m_DecriptionKeys.Length; i++)
            {
                // Description labels are numbered from 1, and each gets the text for its
                // description key.
                string szName = string.Format("Lab_Param_Description{0}.Caption", i + 1);
                m_ocb.set_ComponentProperty(szName, Cnc.GeneralParam.GetStringByKey(m_DecriptionKeys[i], "EPT_AXIS_VEL_GLITCH_DescripTitle"));
            }

            UpdateTitleOfRows();
            UpdateParamValues();
            UpdateAxisLabel();
        }
        public override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
        {
            if (m_bDataValid == false)
                return;

            // Arrow keys are always consumed here, so base.OnKeyDown only pages, on PageUp and
            // PageDown.
            if (e.KeyCode == System.Windows.Forms.Keys.Up || e.KeyCode == System.Windows.Forms.Keys.Down
                || e.KeyCode == System.Windows.Forms.Keys.Left || e.KeyCode == System.Windows.Forms.Keys.Right)
            {
                e.Handled = true;
                switch (e.KeyCode)
                {
                    case System.Windows.Forms.Keys.Up:
                        if (m_nFocusRow > 1)
                        {
                            m_nFocusRow--;
                        }
                        else if (m_nTopRow > 0)
                        {
                            // go to previous page
                            m_nFocusRow = 1;
                            // Moving up past the first row goes to the previous page but lands on
                            // its first row.
                            m_nTopRow -= m_nRowsPerPage;
                            UpdateTitleOfRows();
                            UpdateParamValues();
                        }
                        break;
                    case System.Windows.Forms.Keys.Down:
                        // Down moves within the page while the next row exists, otherwise to the
                        // first row of the next page, and on the last row of the last page back to
                        // row 1 of that page. Example: with 20 rows at 16 per page, top row 16 and
                        // focus row 4, the checks 20 < 20 both fail, so focus goes to row 1.
                        if (m_nFocusRow < m_nRowsPerPage && m_nTopRow + m_nFocusRow < m_nTotalRows)
                        {
                            m_nFocusRow++;
                        }
                        else if (m_nTopRow + m_nRowsPerPage < m_nTotalRows)
                        {
                            // go to next page
                            m_nFocusRow = 1;
                            m_nTopRow += m_nRowsPerPage;
                            UpdateTitleOfRows();
                            UpdateParamValues();
                        }
                        else
                        {
                            m_nFocusRow = 1;
                        }
                        break;
                    case System.Windows.Forms.Keys.Left:
                        if (m_nFocusCol > 1)
                        {
                            m_nFocusCol--;
                        }
                        else if (m_nTopCol > 0)
                        {
                            // Left past the first column always returns to the first column page
                            // and focuses its last column.
                            m_nTopCol = 0;
                            m_nFocusCol = m_nColsPerPage;
                            UpdateAxisLabel();
                            UpdateParamValues();
                        }
                        break;
                    case System.Windows.Forms.Keys.Right:
                        // Right on the last column of the last page does nothing. Example: with 5
                        // columns at 3 per page and focus column 3 on the first page, 3 < 3 fails
                        // and 0 + 3 < 5 holds, so the view shifts to columns 4 and 5 with focus
                        // column 1.
                        if (m_nFocusCol < m_nColsPerPage && m_nTopCol + m_nFocusCol < m_nTotalCols)
                        {
                            m_nFocusCol++;
                        }
                        else if (m_nTopCol + m_nColsPerPage < m_nTotalCols)
                        {
                            m_nFocusCol = 1;
                            m_nTopCol += m_nColsPerPage;
                            UpdateAxisLabel();
                            UpdateParamValues();
                        }
                        break;
                }
                SetGridFocusTo(m_nFocusRow, m_nFocusCol);
            }

            base.OnKeyDown(e);
        }
        public override void OnFocusChanged(OCBrowser.BrowserEventArgs e)
        {
            m_szFocusComponent = e.ComponentName;

            // Names without a bracket leave the focus fields as they were.
            int nOpen = m_szFocusComponent.IndexOf("[");
            if (nOpen < 0)
                return;

            int nClose = m_szFocusComponent.IndexOf("]");
            int nUnderline = m_szFocusComponent.LastIndexOf("_");
            // The column is the text between the last underscore and the bracket, and the row is
            // the text inside the brackets; the name must match the format SetGridFocusTo builds.
            // Example: ParamGrid.Inp_AxisParam_2[5] gives column 2 and row 5.
            string szCol = m_szFocusComponent.Substring(nUnderline + 1, nOpen - nUnderline - 1);
            string szRow = m_szFocusComponent.Substring(nOpen + 1, nClose - nOpen - 1);
            m_nFocusCol = Num.FastIntParse(szCol);
            m_nFocusRow = Num.FastIntParse(szRow);
        }
        protected override void SetGridFocusTo(int nRow, int nCol)
        {
            m_ocb.SetFocusTo(string.Format("ParamGrid.Inp_AxisParam_{0}[{1}]", nCol, nRow));
        }
        private void BasicLayout()
        {
            TGeneralParamCapacity capacity = Cnc.GeneralParam.GetCapacity(VelGlitchParamType);
            m_nTotalCols = capacity.nParamCtrlDimension;
            m_nTotalRows = capacity.nNumOfParam;
            // The key arrays are sized here before ConstructParamInfo reads the description count
            // and ConstructTitles fills them by reference, so this order matters.
            m_DecriptionKeys = new TocKey[capacity.nParamDescripDimension];
            m_CtrlKeys = new TocKey[capacity.nParamCtrlDimension];

            ConstructParamInfo();
            ConstructTitles();
        }
        private void ConstructTitles()
        {
            Cnc.GeneralParam.GetDescriptionTitles(VelGlitchParamType, ref m_DecriptionKeys);
            Cnc.GeneralParam.GetCtrlTitles(VelGlitchParamType, ref m_CtrlKeys);
        }
        private void ConstructParamInfo()
        {
            // The zone is indexed [column, row], both zero-based.
            ParamInfo = new ParamDescriptorZone(ParamEnum.EParamType.EPT_AXIS_VEL_GLITCH, m_nTotalCols, m_nTotalRows);

            TParamInfo[] infos = new TParamInfo[m_nTotalRows];
            bool bSuccess = Cnc.GeneralParam.GetParamInfos(VelGlitchParamType, 0, m_nTotalRows, m_DecriptionKeys.Length, ref infos);
            // When the read fails the data is marked invalid, so FillData shows the load-fail
            // message instead of the default entries.
            if (bSuccess == false)
            {
                m_bDataValid = false;
                return;
            }

            for (int nRow = 0; nRow < m_nTotalRows; nRow++)
            {
                for (int nCol = 0; nCol < m_nTotalCols; nCol++)
                {
                    // Each cell gets its row's info and its own column index, and the row's
                    // zero-based index is passed as text.
                    ParamInfo[nCol, nRow].LoadParamInfo(nRow.ToString(), infos[nRow], nCol);
                }
            }
        }
        private void UpdateTitleOfRows()
        {
            // Titles are written for the rows of the current page, and each grid label's index is
            // the row within the page plus 1.
            for (int nRow = m_nTopRow; nRow < m_nTopRow + m_nRowsPerPage; nRow++)
            {
                string szName = string.Format("ParamGrid.Lab_ParamTitle[{0}]", nRow - m_nTopRow + 1);
                if (nRow >= m_nTotalRows)
                {
                    m_ocb.set_ComponentProperty(szName + ".Caption", "");
                    continue;
                }

                // Row titles come from the column 0 descriptor of each row.
                m_ocb.set_ComponentProperty(szName + ".Caption", ParamInfo[0, nRow].Description);
            }
        }
        private void UpdateParamValues()
        {
            // The focus row and column held on entry are what the fields hold when the method
            // returns.
            int nFocusRow = m_nFocusRow;
            int nFocusCol = m_nFocusCol;

            string szName, szRange, szValue;
            for (int nRow = m_nTopRow; nRow < m_nTopRow + m_nRowsPerPage; nRow++)
            {
                for (int nCol = m_nTopCol; nCol < m_nTopCol + m_nColsPerPage; nCol++)
                {
                    szName = string.Format("ParamGrid.Inp_AxisParam_{0}[{1}]", nCol - m_nTopCol + 1, nRow - m_nTopRow + 1);
                    // Cells past the data are cleared and disabled; a range is written only when
                    // the descriptor has one, so an empty range writes nothing.
                    if (nRow >= m_nTotalRows || nCol >= m_nTotalCols)
                    {
                        m_ocb.ClearContent(szName);
                        m_ocb.set_ComponentProperty(szName + ".Enabled", "False");
                    }
                    else
                    {
                        m_ocb.set_ComponentProperty(szName + ".Enabled", "True");
                        if (ParamInfo[nCol, nRow].Range.Length > 0)
                        {
                            szRange = ParamInfo[nCol, nRow].Range;
                            m_ocb.set_ComponentProperty(szName + ".InputRange", szRange);
                        }
                        szValue = ParamInfo[nCol, nRow].Value.ToString();
                        m_ocb.set_ComponentProperty(szName + ".Value", szValue);
                    }
                }
            }

            m_nFocusRow = nFocusRow;
            m_nFocusCol = nFocusCol;
        }
        private void UpdateAxisLabel()
        {
            // The previous-axis marker is hidden on the first column page, and the next-axis
            // marker is hidden when no columns lie beyond this page. Example: with 5 columns and
            // top column 3, 3 + 3 >= 5 hides the next marker, headers 1 and 2 show columns 4 and
            // 5, and header 3 is blank and disabled.
            if (m_nTopCol == 0)
                m_ocb.set_ComponentProperty("Lab_AxisPrev.Visible", "False");
            else
                m_ocb.set_ComponentProperty("Lab_AxisPrev.Visible", "True");

            if (m_nTopCol + m_nColsPerPage >= m_nTotalCols)
                m_ocb.set_ComponentProperty("Lab_AxisNext.Visible", "False");
            else
                m_ocb.set_ComponentProperty("Lab_AxisNext.Visible", "True");

            for (int nCol = m_nTopCol; nCol < m_nTopCol + m_nColsPerPage; nCol++)
            {
                string szCaption = string.Format("Lab_AxisHead_{0}.Caption", nCol + 1 - m_nTopCol);
                string szEnable = string.Format("Lab_AxisHead_{0}.Enable", nCol + 1 - m_nTopCol);
                if (nCol < m_nTotalCols)
                {
                    m_ocb.set_ComponentProperty(szCaption, Cnc.GeneralParam.GetStringByKey(m_CtrlKeys[nCol], ""));
                    m_ocb.set_ComponentProperty(szEnable, "True");
                }
                else
                {
                    m_ocb.set_ComponentProperty(szCaption, "");
                    m_ocb.set_ComponentProperty(szEnable, "False");
                }
            }
        }
    }
}
