/*
 * Shows and edits a table of M-code groups in a browser page, with one row per group and one
 * column per M-code in that group. On_Init builds the browser and reads the group limit and the
 * per-group limit from the zone. On_Show loads the stored table and copies it into the cells. The
 * focus handler records the row and column of the focused cell, and the edit handler then checks
 * the input line and writes the number into both that cell and the in-memory table. The clear
 * actions change the same in-memory table, and only DoSaveMCodeGroupTable writes it back to the
 * zone.
 */
using Calleno.OpenCNC;
using static Calleno.OpenCNC.Cnc;
using Calleno.OpenCNC.Forms;
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace Calleno.MMICommon
{
    internal class Scr_MCodeGroupTable : ScreenBase
    {
        #region "ScreenBase member"

        //UI
        private OCBrowser m_ocbMCodeTable = null;

        //Member

        private TMCodeGroupTableZone m_MCodeGroupTableZone;
        /// <summary>
        /// In-memory copy of the table. FillMCodeTable replaces it with the zone's data, and the
        /// edit and clear actions change it until it is saved.
        /// </summary>
        private TMCodeGroupTable m_MCodeGroupTable;
        /// <summary>
        /// Number of group rows and of M-code columns per row, read from the zone in On_Init. Every
        /// loop over cells, and the browser component indices those loops build, depend on these
        /// two values.
        /// </summary>
        private int m_nMaxMCodeGroup;
        private int m_nMaxMCodePerGroup;
        /// <summary>
        /// 1-based row and column of the focused cell, set by OCB_MCodeTable_OnFocusChanged. Each
        /// use subtracts one to index into the table arrays.
        /// </summary>
        private int m_nRowNo;
        private int m_nColNo;

        public Scr_MCodeGroupTable()
        {
            CreateSreen();
            InitFenuActionDic();
        }

        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            // Refresh is turned off while the screen is hidden and turned back on at the start of
            // On_Show.
            m_ocbMCodeTable.RefreshEnabled = false;
        }

        protected internal override void SetChildFocus()
        {
            m_ocbMCodeTable.Focus();
        }

        protected override void On_Init()
        {
            m_ocbMCodeTable = new OCBrowser();

            AddBrowserControlIntoScreen(m_ocbMCodeTable);
            m_ocbMCodeTable.ScreenStretchType = (int)MMIConfig.ScreenStretchType;

            m_ocbMCodeTable.Location = new System.Drawing.Point(0, 0);
            m_ocbMCodeTable.Size = new System.Drawing.Size(Width, Height);
            m_ocbMCodeTable.BorderStyle = BorderStyle.None;
            m_ocbMCodeTable.OnFocusChanged += OCB_MCodeTable_OnFocusChanged;
            m_ocbMCodeTable.OnRequestEdit += OCB_MCodeTable_OnRequestEdit;

            m_MCodeGroupTableZone = new TMCodeGroupTableZone();
            m_MCodeGroupTable = new TMCodeGroupTable();
            m_nMaxMCodeGroup = m_MCodeGroupTableZone.nGroupCount;
            m_nMaxMCodePerGroup = m_MCodeGroupTableZone.nMCodeCount;

            //Load Style
            m_ocbMCodeTable.LoadPage(Paths.Res.RePath(@"Screen\MCodeGroupTable\Brw_MCodeGroupTable_Main.xml"), true);
        }

        protected override void On_Show()
        {
            m_ocbMCodeTable.RefreshEnabled = true;
            // Titles are filled first, then cell values. FillMCodeTable also reloads the table
            // from the zone, so each showing displays the stored data and not edits that were
            // never saved.
            FillGroupNoTitle();
            FillMCodeTable();
            m_ocbMCodeTable.SetFocusFirst();
        }

        private void CreateSreen()
        {
            ScreenName = "MCodeGroupTable";
            Text = "MCodeGroupTable";
            m_szHelpFile = ScreenName;
        }

        // 初始化Action函数对应表
        private void InitFenuActionDic()
        {
            AddAction("DoShowMCodeGroupTable", DoShowMCodeGroupTable);
            AddAction("DoSaveMCodeGroupTable", DoSaveMCodeGroupTable);
            AddAction("DoClearFocusGroupMCode", new DoActionHandler(DoClearFocusGroupMCode));
            AddAction("DoClearAllMCode", new DoActionHandler(DoClearAllMCode));
        }

        #region "Do Action"

        private void DoShowMCodeGroupTable(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
        }

        private void DoSaveMCodeGroupTable(object sender, EventArgs e)
        {
            // Writes the whole in-memory table, including the -1 markers that InsertToTable puts
            // in blank cells before an entered one. The bool result picks the failure or the
            // success message.
            bool bRet = m_MCodeGroupTableZone.SetMCodeGroupTable(m_MCodeGroupTable);
            if (!bRet)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::MCodeGroupTable::SaveFail"), ResMap.Lookup("MMI::MCodeGroupTable::Hint"));
                return;
            }
            ShowMessageBox.Show(ResMap.Lookup("MMI::MCodeGroupTable::SaveSuccess"), ResMap.Lookup("MMI::MCodeGroupTable::Hint"));
        }

        private void DoClearFocusGroupMCode(object sender, EventArgs e)
        {
            // Acts on the row that was last focused. The prompt is built from two resource strings
            // placed around the 1-based row number.
            string szHint = ResMap.Lookup("MMI::MCodeGroupTable::ClearGroupNo") + m_nRowNo.ToString() + ResMap.Lookup("MMI::MCodeGroupTable::MCode");
            if (ShowMessageBox.Show(szHint, ResMap.Lookup("MMI::MCodeGroupTable::Hint"),
                                    Frm_MMIMessageBox.InputButton.YesNo) == DialogResult.No)
            {
                return;
            }

            // 將此行mCode資料全部清除
            m_MCodeGroupTable.Table.MCodeGroup[m_nRowNo - 1].nNum = 0;
            // Resets the row's count and every M-code slot in it, and blanks the matching cells.
            // Cell names carry a 1-based column and row, so column 1 of row 4 is
            // MCodeGroup.Inp_MCodeNo_1[4].
            for (int i = 0; i < m_nMaxMCodePerGroup; i++)
            {
                m_MCodeGroupTable.Table.MCodeGroup[m_nRowNo - 1].nMCode[i] = 0;
                m_ocbMCodeTable.ComponentProperty["MCodeGroup.Inp_MCodeNo_" + (i + 1).ToString() + "[" + m_nRowNo.ToString() + "].Value"] = "";
            }
            // Focus goes back to the first cell of the cleared row.
            m_ocbMCodeTable.SetFocusTo("MCodeGroup.Inp_MCodeNo_1[" + m_nRowNo.ToString() + "]");

            // 最後一行有資料的column為所需的MCodeGroup總數
            for (int i = m_nMaxMCodeGroup - 1; i >= 0; i--)
            {
                // Scanning down from the last group, the first group that still has entries sets
                // the table count. For example, if groups 1 and 3 were filled and group 3 is
                // cleared, nNum becomes 1. If no group has entries, the loop ends without changing
                // nNum.
                if (m_MCodeGroupTable.Table.MCodeGroup[i].nNum > 0)
                {
                    m_MCodeGroupTable.nNum = i + 1;
                    break;
                }
            }
        }

        private void DoClearAllMCode(object sender, EventArgs e)
        {
            if (ShowMessageBox.Show(ResMap.Lookup("MMI::MCodeGroupTable::ClearAllMCode"), ResMap.Lookup("MMI::MCodeGroupTable::Hint"),
                                    Frm_MMIMessageBox.InputButton.YesNo) == DialogResult.No)
            {
                return;
            }
            // The table count, every group count and every slot go to zero, and all cells are
            // blanked. Focus then moves to the first cell of row 1.
            m_MCodeGroupTable.nNum = 0;
            for (int i = 0; i < m_nMaxMCodeGroup; i++)
            {
                m_MCodeGroupTable.Table.MCodeGroup[i].nNum = 0;
                for (int j = 0; j < m_nMaxMCodePerGroup; j++)
                {
                    m_MCodeGroupTable.Table.MCodeGroup[i].nMCode[j] = 0;
                    m_ocbMCodeTable.ComponentProperty["MCodeGroup.Inp_MCodeNo_" + (j + 1).ToString() + "[" + (i + 1).ToString() + "].Value"] = "";
                }
            }
            m_ocbMCodeTable.SetFocusTo("MCodeGroup.Inp_MCodeNo_1[1]");
        }

        #endregion "Do Action"

        private void OCB_MCodeTable_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            string s = e.ComponentName;
            int j = s.IndexOf("[");
            // The column is the single character before '[' and the row is everything between the
            // brackets. For MCodeGroup.Inp_MCodeNo_3[12] this gives column 3 and row 12.
            m_nColNo = Num.FastIntParse(s.Substring(j - 1, 1));
            m_nRowNo = Num.FastIntParse(s.Substring(j + 1, s.Length - j - 2)); //去除兩個中括號
        }

        private void OCB_MCodeTable_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            if (m_ocbMCodeTable == null)
            {
                return;
            }

            // Marked handled before any check, so the browser does not apply its own edit. The old
            // cell text is saved so a rejected input can be put back.
            e.bHandled = true;
            string szTmp = m_ocbMCodeTable.ComponentProperty[e.ComponentName + ".Value"];
            m_szInputLineValue = RaiseReadInputLine();
            // Input must be a non-negative integer no greater than 9999. Otherwise the cell gets
            // its old text back, a warning is shown and the table is not changed.
            if (!Num.isNonNegativeInt(m_szInputLineValue))
            {
                m_ocbMCodeTable.ComponentProperty[e.ComponentName + ".Value"] = szTmp;
                ShowMessageBox.Show(ResMap.Lookup("MMI::MCodeGroupTable::ErrNumberOnly"), ResMap.Lookup("MMI::MCodeGroupTable::Warning"));
                return;
            }
            int nRow = Convert.ToInt32(m_szInputLineValue);
            if (nRow < 0 || nRow > 9999)
            {
                m_ocbMCodeTable.ComponentProperty[e.ComponentName + ".Value"] = szTmp;
                ShowMessageBox.Show(ResMap.Lookup("MMI::MCodeGroupTable::ErrInvalidRange"), ResMap.Lookup("MMI::MCodeGroupTable::Warning"));
                return;
            }
            // The table is updated before the cell is, and InsertToTable reads the row's other
            // cells to find blanks.
            InsertToTable(nRow);
            m_ocbMCodeTable.ComponentProperty[e.ComponentName + ".Value"] = nRow.ToString();
        }

        // 將輸入數值存入TableValue中
        private void InsertToTable(int nValue)
        {
            // 檢查目前Group資料筆數
            if (m_nColNo > m_MCodeGroupTable.Table.MCodeGroup[m_nRowNo - 1].nNum)
            {
                // The group's count is raised to this column and the table's count to this row
                // whenever they are smaller, so both counts reach the furthest filled cell.
                m_MCodeGroupTable.Table.MCodeGroup[m_nRowNo - 1].nNum = m_nColNo;
            }
            if (m_nRowNo > m_MCodeGroupTable.nNum)
            {
                m_MCodeGroupTable.nNum = m_nRowNo;
            }
            m_MCodeGroupTable.Table.MCodeGroup[m_nRowNo - 1].nMCode[m_nColNo - 1] = nValue;
            // Each earlier column in the row whose cell is blank gets -1, and FillMCodeTable shows
            // -1 as blank again. For example, entering 8 in column 3 of an empty row stores -1,
            // -1, 8 with a group count of 3.
            for (int i = m_nColNo - 1; i > 0; i--)// 往後除第一個外檢查是否有空值
            {
                string szVal = m_ocbMCodeTable.ComponentProperty["MCodeGroup.Inp_MCodeNo_" + i.ToString() + "[" + m_nRowNo.ToString() + "].Value"];
                if (szVal.Length == 0)
                {
                    m_MCodeGroupTable.Table.MCodeGroup[m_nRowNo - 1].nMCode[i - 1] = -1;
                }
            }
        }

        private void FillMCodeTable()
        {
            // Reloads the table from the zone, then blanks every cell so nothing from a previous
            // showing remains.
            m_MCodeGroupTable = m_MCodeGroupTableZone.GetMCodeGroupTable();
            int nValue;
            // 全部先填回空值
            for (int i = 0; i < m_nMaxMCodeGroup; i++)
            {
                for (int j = 0; j < m_nMaxMCodePerGroup; j++)
                {
                    m_ocbMCodeTable.ComponentProperty["MCodeGroup.Inp_MCodeNo_" + (j + 1).ToString() + "[" + (i + 1).ToString() + "].Value"] = "";
                }
            }

            // 將讀到的值影射到message
            for (int i = 0; i < m_nMaxMCodeGroup; i++)
            {
                //Group的欄數為nNum, 在此數字內的才有讀取到mcode 有值，若大於數字的為空值
                if ((i + 1) <= m_MCodeGroupTable.nNum)
                {
                    // Only groups within the table count, and columns within each group's count,
                    // are copied. Negative values, which are the gap markers, stay blank.
                    for (int j = 0; j < m_nMaxMCodePerGroup; j++)
                    {
                        if ((j + 1) <= m_MCodeGroupTable.Table.MCodeGroup[i].nNum)
                        {
                            nValue = m_MCodeGroupTable.Table.MCodeGroup[i].nMCode[j];
                            if (nValue < 0)
                            {
                                m_ocbMCodeTable.ComponentProperty["MCodeGroup.Inp_MCodeNo_" + (j + 1).ToString() + "[" + (i + 1).ToString() + "].Value"] = "";
                            }
                            else
                            {
                                m_ocbMCodeTable.ComponentProperty["MCodeGroup.Inp_MCodeNo_" + (j + 1).ToString() + "[" + (i + 1).ToString() + "].Value"] = nValue.ToString();
                            }
                        }
                    }
                }
            }
        }

        private void FillGroupNoTitle()
        {
            for (int i = 1; i <= m_nMaxMCodeGroup; i++)
            {
                // Row labels are numbered from 1 up to the group limit.
                m_ocbMCodeTable.ComponentProperty["MCodeGroup.Lab_GroupNo[" + i.ToString() + "].Caption"] = i.ToString();
            }
        }

        #endregion "ScreenBase member"
    }
}
