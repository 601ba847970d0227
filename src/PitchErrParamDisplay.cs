/*
 * Drives a parameter page that lays out pitch-error compensation values as a grid: three axes per
 * screen, two rows per axis, and ten columns of compensation points. The two rows of an axis are
 * its positive and negative entries, taken from IndexArray2D[id*2] and [id*2+1]. Show builds the
 * axis list once, and FillData and UpdateAxisData push captions, visibility and input bindings to
 * browser components, while key, focus and jump handlers move a 1-based page focus row and column.
 * Each axis keeps its own horizontal offset in m_nAxisTopCol, so scrolling one axis leaves the
 * others where they were. m_nFocusAxisIndex must be current before SetGridFocusTo runs, because
 * the component name is built from it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

/// Implemeted feature:
/// 1. Jump to param for shortcuts & relation

namespace Calleno.MMICommon
{
    internal class PitchErrParamDisplay : ParamDisplayBase
    {
        /// <summary>
        /// Zero-based position in m_szSupportPitchErrAxesName of the focused axis. Most handlers
        /// derive it as (m_nTopRow + m_nFocusRow + 1) / m_nRowsPerAxis - 1; for example, top row 6
        /// and focus row 3 give 10 / 2 - 1 = 4.
        /// </summary>
        private int m_nFocusAxisIndex = 0;
        private int m_nRowsPerAxis = 2;         //一個軸佔幾個row
        private int m_nAxesPerPage = 3;         //一個畫面顯示幾個軸
        /// <summary>
        /// Per-axis zero-based offset of the first point column on screen. It is only ever set to 0
        /// or moved in steps of m_nColsPerPage, and it is kept across page changes so each axis
        /// returns to the block last viewed.
        /// </summary>
        private int[] m_nAxisTopCol;            //記錄各軸目前的頂端col
        /// <summary>
        /// Number of compensation points per axis. ConstructSupportPitchErrAxesListAndCols sets
        /// each entry to 100, which gives ten column blocks per axis.
        /// </summary>
        private int[] m_nAxisTotalCols;         //記錄各軸有幾個Col
        /// <summary>
        /// Null until the first Show, which then builds it together with both column arrays.
        /// </summary>
        private List<string> m_szSupportPitchErrAxesName;

        public PitchErrParamDisplay(string szXmlFile, OCBrowser OCB)
            : base(szXmlFile, OCB)
        {
            // Six rows per page: two rows per axis times three axes.
            m_nRowsPerPage = m_nRowsPerAxis * m_nAxesPerPage;
            m_nColsPerPage = 10;
        }

        public override void Show()
        {
            // An empty index table marks the page invalid. FillData then shows a load-failure
            // message, and most handlers return early.
            if (ParamGroup.IndexArray2D.Count == 0)
                m_bDataValid = false;

            // The axis list and column arrays are built only once, on the first Show.
            if (m_szSupportPitchErrAxesName == null)
                ConstructSupportPitchErrAxesListAndCols();

            base.Show();
        }

        public override void FillData()
        {
            if (!m_bDataValid)
            {
                ShowMessageBox.Show(ParamGroup.GroupName + " " +
                                    ResMap.Lookup("MMI::Parameter::ParamGroupLoadFail"));
                return;
            }
            // First 0-based axis position on the current page. Top row 6 gives 6 / 6 * 3 = 3, so
            // axes 4, 5 and 6 (1-based, as UpdateAxisData expects) are redrawn.
            int nPageIndex = m_nTopRow / m_nRowsPerPage * m_nAxesPerPage;

            // Slots past the end of the axis list are still passed in, so UpdateAxisData can hide
            // them.
            for (int i = 1; i <= m_nAxesPerPage; i++)
                UpdateAxisData(nPageIndex + i);
        }

        public override void JumpToFirstParam()
        {
            if (!m_bDataValid) return;

            // Every axis offset is reset so the first parameter shows from column 1 before the
            // base class places focus.
            m_nFocusAxisIndex = 0;
            for (int i = 0; i < m_szSupportPitchErrAxesName.Count; ++i)
                m_nAxisTopCol[i] = 0;
            base.JumpToFirstParam();
        }

        public override void JumpToParamNo(int nParamNo)
        {
            if (!m_bDataValid) return;

            // Find the Row & Col# of nParamNo
            int nRow = -1, nCol = -1;
            // isParamExist gives the parameter's row in IndexArray2D and its 0-based point column.
            // Parameter numbers it does not find are ignored.
            if (!ParamGroup.isParamExist(nParamNo, ref nRow, ref nCol)) return;

            // Rows come in pairs per axis ID: row 2n is that axis's positive entry and row 2n+1
            // its negative one.
            int nAxis = nRow / m_nRowsPerAxis;
            if (!Machine.Axis.isEnable(nAxis))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::AxisNotOpen"));
                return;
            }

            // Find the Top-Row to display nParamNo
            for (int i = 0; i < m_szSupportPitchErrAxesName.Count; ++i)
            {
                // The axis ID has to be turned into its position in the supported list, because
                // pages are laid out by that position and not by ID.
                if (Machine.Axis.GetName(nAxis, true) == m_szSupportPitchErrAxesName[i])
                {
                    // Example: position i = 4 with an odd nRow gives top row 4 / 3 * 6 = 6 and
                    // focus row 4 % 3 * 2 + 1 + 1 = 4. That is the negative row of the second slot
                    // on the second page.
                    m_nTopRow = i / m_nAxesPerPage * m_nRowsPerPage;
                    m_nFocusRow = i % m_nAxesPerPage * m_nRowsPerAxis + (nRow % 2) + 1;
                    m_nFocusAxisIndex = (m_nTopRow + m_nFocusRow + 1) / m_nRowsPerAxis - 1;
                    break;
                }
            }

            // Scrolls the axis to the ten-column block holding the point. For example, nCol 23
            // gives offset 20 and focus column 23 % 10 + 1 = 4.
            m_nAxisTopCol[m_nFocusAxisIndex] = nCol / m_nColsPerPage * m_nColsPerPage;
            m_nFocusCol = (nCol % m_nColsPerPage) + 1;

            // Focus is set before FillData redraws the page. The PitchTable function bar is
            // switched to afterwards, only if it is not already active.
            SetGridFocusTo(m_nFocusRow, m_nFocusCol);
            FillData();

            if (!Sys.Fenubar.ActiveFenuIs("PitchTable"))
            {
                Sys.ActionCenter.ChangeFenu("PitchTable");
            }
        }

        public override void OnKeyDown(KeyEventArgs e)
        {
            if (!m_bDataValid) return;

            // Arrow keys are handled here and marked Handled, yet every key, arrows included,
            // still reaches base.OnKeyDown at the end.
            if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down ||
                e.KeyCode == Keys.Left || e.KeyCode == Keys.Right)
            {
                e.Handled = true;
                switch (e.KeyCode)
                {
                    case Keys.Up:   // up
                        // Moving up from the first row wraps to the last row of the page, clipped
                        // on a partly filled last page. With 4 axes (8 rows) and top row 6, row 1
                        // wraps to 6, and since 12 > 8 it becomes 8 % 6 = 2.
                        if (m_nFocusRow > 0)
                        {
                            m_nFocusRow--;
                            if (m_nFocusRow == 0)
                            {
                                m_nFocusRow = m_nRowsPerPage;
                                if ((m_nTopRow + m_nFocusRow) > m_nTotalRows) m_nFocusRow = m_nTotalRows % m_nRowsPerPage;
                            }
                            m_nFocusAxisIndex = (m_nTopRow + m_nFocusRow + 1) / m_nRowsPerAxis - 1;
                        }
                        break;
                    case Keys.Down: // down
                        // Moving down wraps to row 1 after row 6, or after the last row that
                        // exists on a partial page.
                        m_nFocusRow++;
                        if (m_nFocusRow > m_nRowsPerPage || (m_nTopRow + m_nFocusRow) > m_nTotalRows) m_nFocusRow = 1;
                        m_nFocusAxisIndex = (m_nTopRow + m_nFocusRow + 1) / m_nRowsPerAxis - 1;
                        break;
                    case Keys.Left: // left
                        if (m_nFocusCol > 0)
                        {
                            m_nFocusCol--;
                            if (m_nFocusCol == 0)
                            {
                                // At the left edge of a block, focus stays on column 1 if this is
                                // the first block. Otherwise the axis scrolls back ten points and
                                // focus lands on the block's last column.
                                if (m_nAxisTopCol[m_nFocusAxisIndex] == 0)
                                    m_nFocusCol = 1;
                                else
                                {
                                    m_nAxisTopCol[m_nFocusAxisIndex] -= m_nColsPerPage;
                                    m_nFocusCol = m_nColsPerPage;
                                    SetGridFocusTo(m_nFocusRow, m_nFocusCol);
                                    UpdateAxisData(m_nFocusAxisIndex + 1);
                                }
                            }
                        }
                        break;
                    case Keys.Right: //right
                        // Focus only moves right while the absolute point (offset + focus column)
                        // is below the axis total, so it never passes the last point.
                        if (m_nAxisTopCol[m_nFocusAxisIndex] + m_nFocusCol < m_nAxisTotalCols[m_nFocusAxisIndex])
                        {
                            m_nFocusCol++;
                            if (m_nFocusCol > m_nColsPerPage)
                            {
                                // Stepping past column 10 either stays on column 10 when no
                                // further block exists, or scrolls forward ten points and lands on
                                // column 1.
                                if (m_nAxisTopCol[m_nFocusAxisIndex] + m_nColsPerPage >= m_nAxisTotalCols[m_nFocusAxisIndex])
                                    m_nFocusCol = m_nColsPerPage;
                                else
                                {
                                    m_nAxisTopCol[m_nFocusAxisIndex] += m_nColsPerPage;
                                    m_nFocusCol = 1;
                                    SetGridFocusTo(m_nFocusRow, m_nFocusCol);
                                    UpdateAxisData(m_nFocusAxisIndex + 1);
                                }
                            }
                        }
                        break;
                }
                // Re-applied for every arrow key so browser focus matches the updated row and
                // column even when nothing scrolled.
                SetGridFocusTo(m_nFocusRow, m_nFocusCol);
            }

            base.OnKeyDown(e);
        }

        public override void OnFocusChanged(OCBrowser.BrowserEventArgs e)
        {
            // The name is stored even for components outside the grid. Only names containing a
            // bracket are parsed further.
            m_szFocusComponent = e.ComponentName;

            int nTmp = m_szFocusComponent.IndexOf("[");
            if (nTmp < 0) return;

            // Parses names shaped like InpParamGrid_Axis2.Inp[col][row]. The single digit after
            // Axis is the page slot, the first bracket holds the column and the last bracket holds
            // the grid row.
            String szFocusGrid = m_szFocusComponent.Substring(m_szFocusComponent.IndexOf("[")).Replace(" ", "");
            int nAxisGrid = Num.FastIntParse(m_szFocusComponent.Substring(m_szFocusComponent.IndexOf("Axis") + 4, 1));
            int nFocusCol = Num.FastIntParse(szFocusGrid.Substring(1, szFocusGrid.IndexOf("]") - 1));
            int nFocusRow = Num.FastIntParse(szFocusGrid.Substring(szFocusGrid.LastIndexOf("[") + 1, szFocusGrid.LastIndexOf("]") - szFocusGrid.LastIndexOf("[") - 1));
            // Turns the grid row into a page row: slot 2, grid row 1 becomes page row 3.
            nFocusRow += (nAxisGrid - 1) * m_nRowsPerAxis;

            // Focus follows the click only onto rows and points that exist, so blank cells of a
            // partial page or block leave it unchanged.
            if (m_nTopRow + nFocusRow <= m_nTotalRows && m_nFocusRow != nFocusRow)
            {
                m_nFocusRow = nFocusRow;
                m_nFocusAxisIndex = (m_nTopRow + m_nFocusRow + 1) / m_nRowsPerAxis - 1;
            }
            if (m_nAxisTopCol[m_nFocusAxisIndex] + nFocusCol <= m_nAxisTotalCols[m_nFocusAxisIndex] && m_nFocusCol != nFocusCol)
            {
                m_nFocusCol = nFocusCol;
            }
        }

        public void GoToAxisHome()
        {
            if (!m_bDataValid) return;

            // Builds a parameter number from the focused axis ID: 8000 plus 200 per ID plus the
            // value of Cnc.Param[1341 + ID]. It then reuses JumpToParamNo to scroll and focus
            // there.
            int nAxisID = Machine.Axis.GetID(m_szSupportPitchErrAxesName[m_nFocusAxisIndex]);
            JumpToParamNo(8000 + nAxisID * 200 + Cnc.Param[1341 + nAxisID]);
        }

        public void ShowPrev10Point()
        {
            if (!m_bDataValid) return;

            // Pages the focused axis one block back, with focus on column 1 of the new block.
            if (m_nAxisTopCol[m_nFocusAxisIndex] > 0)
            {
                m_nAxisTopCol[m_nFocusAxisIndex] -= m_nColsPerPage;
                m_nFocusCol = 1;
                SetGridFocusTo(m_nFocusRow, m_nFocusCol);
                UpdateAxisData(m_nFocusAxisIndex + 1);
            }
        }

        public void ShowNext10Point()
        {
            if (!m_bDataValid) return;

            // Pages forward only when another block exists beyond the current ten points.
            if (m_nAxisTopCol[m_nFocusAxisIndex] + m_nColsPerPage < m_nAxisTotalCols[m_nFocusAxisIndex])
            {
                m_nAxisTopCol[m_nFocusAxisIndex] += m_nColsPerPage;
                m_nFocusCol = 1;
                SetGridFocusTo(m_nFocusRow, m_nFocusCol);
                UpdateAxisData(m_nFocusAxisIndex + 1);
            }
        }

        protected override void PageUp()
        {
            // Page changes keep each axis's column offset and put focus on the first cell of the
            // new page.
            if ((m_nTopRow - m_nRowsPerPage) >= 0)
            {
                m_nTopRow -= m_nRowsPerPage;
                m_nFocusRow = 1;
                m_nFocusCol = 1;
                m_nFocusAxisIndex = (m_nTopRow + m_nFocusRow + 1) / m_nRowsPerAxis - 1;
                SetGridFocusTo(m_nFocusRow, m_nFocusCol);
                FillData();
            }
        }

        protected override void PageDown()
        {
            // A next page exists only if its top row still falls inside the total. With 8 rows,
            // top row 6 stops here because 12 is not below 8.
            if ((m_nTopRow + m_nRowsPerPage) < m_nTotalRows)
            {
                m_nTopRow += m_nRowsPerPage;
                m_nFocusRow = 1;
                m_nFocusCol = 1;
                m_nFocusAxisIndex = (m_nTopRow + m_nFocusRow + 1) / m_nRowsPerAxis - 1;
                SetGridFocusTo(m_nFocusRow, m_nFocusCol);
                FillData();
            }
        }

        protected override void SetGridFocusTo(int nRow, int nCol)
        {
            // The slot comes from m_nFocusAxisIndex, not from nRow, so callers must update the
            // index first. Odd page rows map to grid row 1 and even ones to grid row 2, via 2 -
            // nRow % 2.
            string szAxisNo = ((m_nFocusAxisIndex) % m_nAxesPerPage + 1).ToString();
            string szCol = nCol.ToString();
            string szRow = (m_nRowsPerAxis - nRow % m_nRowsPerAxis).ToString();
            m_ocb.SetFocusTo("InpParamGrid_Axis" + szAxisNo + ".Inp[" + szCol + "][" + szRow + "]");
        }

        private void UpdateAxisData(int nAxisIndex)
        {
            // nAxisIndex is a 1-based position in the axis list and maps to page slot 1 to 3; for
            // example, 5 gives slot 2.
            int nAxisNo = (nAxisIndex - 1) % m_nAxesPerPage + 1;
            string szAxisNo = nAxisNo.ToString();
            string szColNo = "";

            string szLab_AxisTitle = "Lab_Axis" + szAxisNo;
            string szLab_PrevCol = "Lab_ParamPrev_Axis" + szAxisNo;
            string szLab_NextCol = "Lab_ParamNext_Axis" + szAxisNo;
            string szLabDisGrid_Pos = "LabDisGrid_Axis" + szAxisNo + ".Lab[0][1]";
            string szLab_GridPos = "InpParamGrid_Axis" + szAxisNo + ".Lab[0][1]";
            string szLab_GridNeg = "InpParamGrid_Axis" + szAxisNo + ".Lab[0][2]";
            string szLab_GridColAxis = "", szLab_GridDistFromHome = "", szInp_Grid = "";

            // Page update info is unregistered while the many properties change and registered
            // again at the end of the method.
            m_ocb.UnRegisterPageUpdateInfo();

            // Positions beyond the axis list leave the slot with an empty title and hidden cells.
            if (nAxisIndex <= m_szSupportPitchErrAxesName.Count)
            {
                int nAxisID = Machine.Axis.GetID(m_szSupportPitchErrAxesName[nAxisIndex - 1]);
                // Parameter indices for the positive and negative rows of this axis, each looked
                // up by 0-based point number.
                List<int> pIndex = ParamGroup.IndexArray2D[nAxisID * 2];
                List<int> nIndex = ParamGroup.IndexArray2D[nAxisID * 2 + 1];

                m_ocb.ComponentProperty[szLab_AxisTitle + ".Caption"] = m_szSupportPitchErrAxesName[nAxisIndex - 1];
                m_ocb.ComponentProperty[szLabDisGrid_Pos + ".Visible"] = "True";
                m_ocb.ComponentProperty[szLab_GridPos + ".Caption"] = ResMap.Lookup("Browser::SysParam_PitchError::Caption::Positive");
                m_ocb.ComponentProperty[szLab_GridPos + ".Visible"] = "True";
                m_ocb.ComponentProperty[szLab_GridNeg + ".Caption"] = ResMap.Lookup("Browser::SysParam_PitchError::Caption::Negative");
                m_ocb.ComponentProperty[szLab_GridNeg + ".Visible"] = "True";

                int nColTop = m_nAxisTopCol[nAxisIndex - 1];
                int nColTotal = m_nAxisTotalCols[nAxisIndex - 1];

                // The previous and next arrows show only when the axis has points before or after
                // the visible block.
                if (nColTop == 0)
                    m_ocb.ComponentProperty[szLab_PrevCol + ".Visible"] = "False";
                else
                    m_ocb.ComponentProperty[szLab_PrevCol + ".Visible"] = "True";

                if ((nColTop + m_nColsPerPage) >= nColTotal)
                    m_ocb.ComponentProperty[szLab_NextCol + ".Visible"] = "False";
                else
                    m_ocb.ComponentProperty[szLab_NextCol + ".Visible"] = "True";

                for (int i = 1; i <= m_nColsPerPage; ++i)
                {
                    // Points past nColTotal get empty captions and no storage binding in place of
                    // data.
                    if (nColTop + i <= nColTotal)
                    {
                        szColNo = i.ToString();
                        szLab_GridColAxis = "LabNoGrid_Axis" + szAxisNo + ".Lab[" + szColNo + "][1]";
                        m_ocb.ComponentProperty[szLab_GridColAxis + ".Caption"] = (nColTop + i).ToString();
                        m_ocb.ComponentProperty[szLab_GridColAxis + ".Visible"] = "True";

                        szLab_GridDistFromHome = "LabDisGrid_Axis" + szAxisNo + ".Lab[" + szColNo + "][1]";
                        // The distance label is computed from the 1-based point number nColTop +
                        // i.
                        m_ocb.ComponentProperty[szLab_GridDistFromHome + ".Caption"] = GetDistanceFromHome(nAxisID, nColTop + i).ToString();
                        m_ocb.ComponentProperty[szLab_GridDistFromHome + ".Visible"] = "True";

                        szInp_Grid = "InpParamGrid_Axis" + szAxisNo + ".Inp[" + szColNo + "][1]";
                        // Each input cell binds to storage named P plus the parameter number, with
                        // its range taken from that parameter's spec.
                        m_ocb.ComponentProperty[szInp_Grid + ".InputStorage"] = "P" + ParamSpec[pIndex[nColTop + i - 1]].No;
                        m_ocb.ComponentProperty[szInp_Grid + ".InputRange"] = ParamGroup.GetParamRange(ParamSpec[pIndex[nColTop + i - 1]]);
                        m_ocb.ComponentProperty[szInp_Grid + ".Enabled"] = "True";
                        m_ocb.ComponentProperty[szInp_Grid + ".Visible"] = "True";

                        szInp_Grid = "InpParamGrid_Axis" + szAxisNo + ".Inp[" + szColNo + "][2]";
                        m_ocb.ComponentProperty[szInp_Grid + ".InputStorage"] = "P" + ParamSpec[nIndex[nColTop + i - 1]].No;
                        m_ocb.ComponentProperty[szInp_Grid + ".InputRange"] = ParamGroup.GetParamRange(ParamSpec[nIndex[nColTop + i - 1]]);
                        m_ocb.ComponentProperty[szInp_Grid + ".Enabled"] = "True";
                        m_ocb.ComponentProperty[szInp_Grid + ".Visible"] = "True";
                    }
                    else
                    {
                        szColNo = i.ToString();
                        szLab_GridColAxis = "LabNoGrid_Axis" + szAxisNo + ".Lab[" + szColNo + "][1]";
                        m_ocb.ComponentProperty[szLab_GridColAxis + ".Caption"] = "";
                        m_ocb.ComponentProperty[szLab_GridColAxis + ".Visible"] = "True";

                        szLab_GridDistFromHome = "LabDisGrid_Axis" + szAxisNo + ".Lab[" + szColNo + "][1]";
                        m_ocb.ComponentProperty[szLab_GridDistFromHome + ".Caption"] = "";
                        m_ocb.ComponentProperty[szLab_GridDistFromHome + ".Visible"] = "True";

                        szInp_Grid = "InpParamGrid_Axis" + szAxisNo + ".Inp[" + szColNo + "][1]";
                        m_ocb.ComponentProperty[szInp_Grid + ".InputStorage"] = "";
                        m_ocb.ComponentProperty[szInp_Grid + ".Visible"] = "False";
                        m_ocb.ComponentProperty[szInp_Grid + ".Visible"] = "True";

                        szInp_Grid = "InpParamGrid_Axis" + szAxisNo + ".Inp[" + szColNo + "][2]";
                        m_ocb.ComponentProperty[szInp_Grid + ".InputStorage"] = "";
                        m_ocb.ComponentProperty[szInp_Grid + ".Visible"] = "False";
                        m_ocb.ComponentProperty[szInp_Grid + ".Visible"] = "True";
                    }
                }
            }
            else
            {
                m_ocb.ComponentProperty[szLab_AxisTitle + ".Caption"] = "";
                m_ocb.ComponentProperty[szLab_PrevCol + ".Visible"] = "False";
                m_ocb.ComponentProperty[szLab_NextCol + ".Visible"] = "False";
                m_ocb.ComponentProperty[szLabDisGrid_Pos + ".Visible"] = "False";
                m_ocb.ComponentProperty[szLab_GridPos + ".Visible"] = "False";
                m_ocb.ComponentProperty[szLab_GridNeg + ".Visible"] = "False";

                for (int i = 1; i <= m_nColsPerPage; i++)
                {
                    szColNo = i.ToString();
                    szLab_GridColAxis = "LabNoGrid_Axis" + szAxisNo + ".Lab[" + szColNo + "][1]";
                    m_ocb.ComponentProperty[szLab_GridColAxis + ".Visible"] = "False";

                    szLab_GridDistFromHome = "LabDisGrid_Axis" + szAxisNo + ".Lab[" + szColNo + "][1]";
                    m_ocb.ComponentProperty[szLab_GridDistFromHome + ".Visible"] = "False";

                    szInp_Grid = "InpParamGrid_Axis" + szAxisNo + ".Inp[" + szColNo + "][1]";
                    m_ocb.ComponentProperty[szInp_Grid + ".InputStorage"] = "";
                    m_ocb.ComponentProperty[szInp_Grid + ".Visible"] = "False";

                    szInp_Grid = "InpParamGrid_Axis" + szAxisNo + ".Inp[" + szColNo + "][2]";
                    m_ocb.ComponentProperty[szInp_Grid + ".InputStorage"] = "";
                    m_ocb.ComponentProperty[szInp_Grid + ".Visible"] = "False";
                }
            }

            m_ocb.RegisterPageUpdateInfo();
        }

        private string GetDistanceFromHome(int nAxisID, int nParamNo)
        {
            string szResult = "";
            long lPitchCompHome = Machine.Axis.GetPitchCompHomeIndex(nAxisID + 1);
            // Distance is (point - home index) * spacing, with both values looked up by nAxisID +
            // 1. Point 5, home 3 and spacing 10 give "+20"; point 3, home 5 and spacing 12.25 give
            // "-24.5".
            double fRouteFromHome = (nParamNo - lPitchCompHome) * Machine.Axis.GetPitchCompSpace(nAxisID + 1);

            //CNC的誤差補償間隔為0.1um, 因此四捨五入到0.1um
            szResult = String.Format("{0:0.#}", fRouteFromHome);

            //若大於0則加入正號, 若為0及負數則正常顯示即可
            if (fRouteFromHome > 0) szResult = "+" + szResult;

            return szResult;
        }

        private void ConstructSupportPitchErrAxesListAndCols()
        {
            m_szSupportPitchErrAxesName = new List<string>();

            List<string> szAllAxes = Machine.Axis.SupportAxesNamewithHide;
            for (int i = 0; i < szAllAxes.Count; ++i)
            {
                int nAxisID = Machine.Axis.GetID(szAllAxes[i]);
                // An axis is kept only when ID * 2 + 1 falls below Paramsize. For example, a
                // Paramsize of 16 admits IDs 0 to 7.
                if (nAxisID < ParamGroup.Paramsize / 2)
                    m_szSupportPitchErrAxesName.Add(szAllAxes[i]);
            }

            // Two rows per kept axis. This total bounds focus movement and paging.
            m_nTotalRows = m_szSupportPitchErrAxesName.Count * m_nRowsPerAxis;

            //依據各軸紀錄上次查看的位置
            m_nAxisTopCol = new int[m_szSupportPitchErrAxesName.Count];
            m_nAxisTotalCols = new int[m_szSupportPitchErrAxesName.Count];
            for (int i = 0; i < m_szSupportPitchErrAxesName.Count; ++i)
            {
                m_nAxisTopCol[i] = 0;
                m_nAxisTotalCols[i] = 100;
            }
        }
    }
}
