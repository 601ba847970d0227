/*
 * Runs a two-panel authority screen: a paged list of user names on the left and a paged grid of
 * action rights on the right, each drawn by an OCBrowser page loaded from an XML file. Menu
 * actions registered in CreateScreen pick a single-user view (the rights of "U" or "DEFAULT") or a
 * multi-user view with the name list, and each handler resets the page and row cursors before
 * redrawing. Redraws go through RefreshNameData and RefreshAuthoData, which write
 * ComponentProperty values row by row, while the focus-change handlers track the selected row and
 * keep the highlight and the menu buttons in step. User and rights changes are stored through
 * AuthoManager, and after each success the local name list is patched to match instead of being
 * reloaded.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.Authority;
using Calleno.MMICommon.BackupRestore;
using Calleno.MMICommon.Tools;
using System.Collections.Generic;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Screen that holds the view mode, the page and row cursors of both grids, and the local copy
    /// of end-user names shared by every handler below.
    /// </summary>
    internal class Scr_AuthoManager : ScreenBase
    {
        #region - Enum -
        /// <summary>
        /// The layouts On_Show can build; Null is the state after an exit, and On_Show does nothing
        /// for it.
        /// </summary>
        private enum EShowType
        {
            Null,
            SingleUser,  
            MutliUser,
        }
        #endregion

        #region - Parameter -
        #region - Screen -
        /// <summary>
        /// Starts as Null, the enum's first value; the Show... actions set it and both exit
        /// handlers put it back to Null.
        /// </summary>
        EShowType m_ShowType = new EShowType();
        /// <summary>
        /// Browser that currently owns focus. Null means the screen has not been laid out since the
        /// last exit, so On_Show positions and shows the browsers only while this is null.
        /// </summary>
        private OCBrowser m_ocbActive = null;
        private OCBrowser m_ocbNameList; // User list
        private OCBrowser m_ocbAuthoSetting; // Action list
        private Point m_PointForSingleUser;
        private Point m_PointForMultiUser;
        #endregion

        #region - Authority Setting -
        /// <summary>
        /// Derived in RefreshAuthoData from the action count; the PageDown handler of the rights
        /// grid stops at this page.
        /// </summary>
        private int m_nAuthoTotalPages;
        private int m_nAuthoPageIndex;  // Start from 1
        /// <summary>
        /// RefreshFenuAndHint disables the value buttons when this is 0, and DoClose, DoOpen and
        /// DoDisplayOnly combine it with the page index to pick the action.
        /// </summary>
        private int m_nAuthoGridIndex;  // Start from 1, 0 for none of the grid is being edited
        /// <summary>
        /// Rows per rights page, read from the AuthoGrid.Repeat property of the loaded page in
        /// On_Init; every page and offset calculation multiplies or divides by it.
        /// </summary>
        private int m_nAuthoGridRepeat;              
        /// <summary>
        /// Names of all actions, loaded on the first ShowAuthorityManager and kept; row r of page p
        /// shows entry (p-1)*m_nAuthoGridRepeat + r - 1.
        /// </summary>
        private List<string> m_szActionList;
        #endregion
        
        #region - Name List - 
        /// <summary>
        /// 1-based page of the name list; page p shows names from index (p-1)*m_nNameGridRepeat.
        /// </summary>
        private int m_nNamePageIndex;
        /// <summary>
        /// OCB_NameList_OnFocusChanged updates it, and RefreshNameData loads rights itself only
        /// when asked to focus this same row.
        /// </summary>
        private int m_nNameGridIndex;  // Start from 1
        /// <summary>
        /// Rows per name-list page, read from the NameGrid.Repeat property in On_Init.
        /// </summary>
        private int m_nNameGridRepeat;
        #endregion
        
        #region - Screen Redisplay -
        /// <summary>
        /// Paths filled by SetBrowserXML from the constructor; On_Init loads the pages from them
        /// and reads default colours out of the setting file.
        /// </summary>
        private string m_szOCBNameList_XML = "";
        private string m_szOCBAuthoSetting_XML = "";
        /// <summary>
        /// Read once in On_Init from the setting XML; ChangeRowColor writes the No and Title pairs
        /// back when a row loses its highlight, and DoExitAuthoritySetting restores the name and
        /// password fore colour.
        /// </summary>
        private string m_szNamePwdForeColor = "";
        private string m_szNamePwdBackColor = "";
        private string m_szTitleForeColor = "";
        private string m_szTitleBackColor = "";
        private string m_szNoForeColor = "";
        private string m_szNoBackColor = "";
        #endregion

        #region - User Name -
        /// <summary>
        /// User whose rights the grid shows and whose password Inp_UserPassword changes: "U" or
        /// "DEFAULT" in single-user view, the selected name-list entry in multi-user view.
        /// </summary>
        string m_szEditUserName = "";
        /// <summary>
        /// End-user names in display order, filled in On_Init and patched after each add, copy,
        /// rename and delete so it matches AuthoManager without a reload.
        /// </summary>
        List<string> m_szEndUserNameList = new List<string>();
        #endregion
        #endregion

        /// <summary>
        /// Registers the actions and sets the XML paths before anything is loaded; the help file
        /// shares the screen name.
        /// </summary>
        public Scr_AuthoManager()
        {
            CreateScreen();
            SetBrowserXML();
            ScreenName = "AuthoManager";
            m_szHelpFile = ScreenName;
        }

        /// <summary>
        /// Both browsers stop refreshing while hidden; On_Show turns refresh back on only when it
        /// lays the screen out again.
        /// </summary>
        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            m_ocbAuthoSetting.SendToBack();
            m_ocbNameList.SendToBack();
            m_ocbNameList.RefreshEnabled = false;
            m_ocbAuthoSetting.RefreshEnabled = false;
        }

        /// <summary>
        /// Puts focus back on the selected name row while the name list is active, otherwise on
        /// whatever the setting browser holds.
        /// </summary>
        protected internal override void SetChildFocus()
        {
            if (m_ocbActive != null)
            {
                if (m_ocbActive == m_ocbNameList)
                {
                    m_ocbActive.SetFocusTo("NameGrid.Inp_Name[" + m_nNameGridIndex + "]");
                }
                else
                {
                    m_ocbActive.Focus();
                }
            }
        }

        /// <summary>
        /// Builds both browsers, wires their events, loads the XML pages and reads grid sizes and
        /// default colours from them. The name list starts at x 2 and is 118 wide, so it ends at x
        /// 120.
        /// </summary>
        protected override void On_Init()
        {
            ClientSize = ReLayout.Size(800, 470);
            BackColor = Color.FromArgb(0xC0, 0xC0, 0xC0);

            m_ocbNameList = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbNameList);
            m_ocbNameList.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbNameList.Location = ReLayout.Point(2, 2);
            m_ocbNameList.Size = ReLayout.Size(118, 468);
            m_ocbNameList.RefreshEnabled = false;
            m_ocbNameList.KeyDown += OCB_NameList_KeyDown;
            // Both browsers share OCB_OnRequestEdit; only the setting browser listens for editor
            // close, because names and passwords are committed there.
            m_ocbNameList.OnRequestEdit += OCB_OnRequestEdit;
            m_ocbNameList.OnFocusChanged += OCB_NameList_OnFocusChanged;

            m_ocbAuthoSetting = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbAuthoSetting);
            m_ocbAuthoSetting.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbAuthoSetting.Size = ReLayout.Size(680, 470);
            m_ocbAuthoSetting.BackColor = Color.FromArgb(0xC0, 0xC0, 0xC0);
            m_ocbAuthoSetting.RefreshEnabled = false;
            m_ocbAuthoSetting.KeyDown += OCB_AuthoSetting_KeyDown;
            m_ocbAuthoSetting.OnRequestEdit += OCB_OnRequestEdit;
            m_ocbAuthoSetting.OnEditorClose += OCB_AuthoSetting_OnEditorClose;
            m_ocbAuthoSetting.OnFocusChanged += OCB_AuthoSetting_OnFocusChanged;

            // The single-user view moves the setting browser to x 60 since the name list is
            // hidden; the multi-user view puts it at x 120, right after the list.
            m_PointForSingleUser = ReLayout.Point(60, 3);
            m_PointForMultiUser = ReLayout.Point(120, 3);

            // Initial value
            m_ocbNameList.LoadPage(m_szOCBNameList_XML, true);
            m_ocbAuthoSetting.LoadPage(m_szOCBAuthoSetting_XML, true);

            // Must follow LoadPage, because the row counts come from the loaded pages.
            m_nNameGridRepeat = Num.FastIntParse(m_ocbNameList.ComponentProperty["NameGrid.Repeat"]);
            m_nAuthoGridRepeat = Num.FastIntParse(m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Repeat"]);

            // Taken from the file rather than the live browser, so these stay the unhighlighted
            // values whatever ChangeRowColor has written since.
            m_szNoForeColor = CustomApi.GetXmlNodeSubValue(m_szOCBAuthoSetting_XML, "Lab_ItemNo", "ForeColor");
            m_szNoBackColor = CustomApi.GetXmlNodeSubValue(m_szOCBAuthoSetting_XML, "Lab_ItemNo", "BackColor");
            m_szTitleForeColor = CustomApi.GetXmlNodeSubValue(m_szOCBAuthoSetting_XML, "Lab_ItemTitle", "ForeColor");
            m_szTitleBackColor = CustomApi.GetXmlNodeSubValue(m_szOCBAuthoSetting_XML, "Lab_ItemTitle", "BackColor");
            m_szNamePwdForeColor = CustomApi.GetXmlNodeSubValue(m_szOCBAuthoSetting_XML, "Inp_UserName", "ForeColor");
            m_szNamePwdBackColor = CustomApi.GetXmlNodeSubValue(m_szOCBAuthoSetting_XML, "Inp_UserName", "BackColor");

            // Names containing "SAMPLE" are moved ahead of the rest.
            m_szEndUserNameList = RealignNameList(AuthoManager.GetEndUserNameList().ToArray());
        }

        /// <summary>
        /// Sets captions, visibility and enabled state for the current view on every show, but
        /// positions the browsers and chooses focus only while m_ocbActive is null.
        /// </summary>
        protected override void On_Show()
        {
            switch (m_ShowType)
            {
                case EShowType.SingleUser:
                    // "DEFAULT" gets its own title; the only other single-user name, set by
                    // ShowEndUserRights, is "U".
                    if (m_szEditUserName == "DEFAULT")
                    {
                        m_ocbAuthoSetting.ComponentProperty["Lab_Title.Caption"] = ResMap.Lookup("Autho::Lab_TitleOfDefault");
                    }
                    else
                    {
                        m_ocbAuthoSetting.ComponentProperty["Lab_Title.Caption"] = ResMap.Lookup("Autho::Lab_TitleOfEndUser");
                    }
                    m_ocbAuthoSetting.ComponentProperty["Lab_Title.Visible"] = "True";

                    // The single-user view hides and disables the name and password fields, so
                    // focus stays on grid rows and m_nAuthoGridIndex keeps pointing at one.
                    m_ocbAuthoSetting.ComponentProperty["Lab_Name.Visible"] = "False";
                    m_ocbAuthoSetting.ComponentProperty["Lab_Password.Visible"] = "False";
                    m_ocbAuthoSetting.ComponentProperty["Inp_UserName.Visible"] = "False";
                    m_ocbAuthoSetting.ComponentProperty["Inp_UserPassword.Visible"] = "False";

                    m_ocbAuthoSetting.ComponentProperty["Inp_UserName.Enabled"] = "False";
                    m_ocbAuthoSetting.ComponentProperty["Inp_UserPassword.Enabled"] = "False";

                    // First layout of the single-user view: rights grid in front and active, name
                    // list hidden and not refreshing.
                    if (m_ocbActive == null)
                    {
                        m_ocbAuthoSetting.Location = m_PointForSingleUser;
                        m_ocbAuthoSetting.BringToFront();
                        m_ocbAuthoSetting.RefreshEnabled = true;
                        m_ocbNameList.SendToBack();
                        m_ocbNameList.Visible = false;
                        m_ocbNameList.RefreshEnabled = false;
                        m_ocbActive = m_ocbAuthoSetting;
                        m_ocbActive.SetFocusFirst();
                    }
                    break;
                case EShowType.MutliUser:
                    m_ocbAuthoSetting.ComponentProperty["Lab_Title.Visible"] = "False";

                    m_ocbAuthoSetting.ComponentProperty["Lab_Name.Visible"] = "True";
                    m_ocbAuthoSetting.ComponentProperty["Lab_Password.Visible"] = "True";
                    m_ocbAuthoSetting.ComponentProperty["Inp_UserName.Visible"] = "True";
                    m_ocbAuthoSetting.ComponentProperty["Inp_UserPassword.Visible"] = "True";

                    m_ocbAuthoSetting.ComponentProperty["Inp_UserName.Enabled"] = "True";
                    m_ocbAuthoSetting.ComponentProperty["Inp_UserPassword.Enabled"] = "True";

                    // First layout of the multi-user view: both browsers shown, the name list
                    // brought in front last and made active.
                    if (m_ocbActive == null)
                    {
                        m_ocbAuthoSetting.Location = m_PointForMultiUser;
                        m_ocbAuthoSetting.BringToFront();
                        m_ocbAuthoSetting.RefreshEnabled = true;
                        m_ocbNameList.BringToFront();
                        m_ocbNameList.Visible = true;
                        m_ocbNameList.RefreshEnabled = true;
                        m_ocbActive = m_ocbNameList;
                        m_ocbActive.SetFocusFirst();
                    }
                    break;
            }
        }

        #region - Screen Initial -
        /// <summary>
        /// Maps menu action names to handlers; the names must match those the menu raises.
        /// </summary>
        private void CreateScreen()
        {
            AddAction("ShowAuthorityManager", ShowAuthorityManager);
            AddAction("DoExitAuthorityManager", DoExitAuthorityManager);

            AddAction("ShowEndUserRights", ShowEndUserRights);
            AddAction("ShowMultiUserRights", ShowMultiUserRights);
            AddAction("ShowDefaultRights", ShowDefaultRights);

            AddAction("DoExitAuthoritySetting", DoExitAuthoritySetting);

            AddAction("DoAddUser", DoAddUser);
            AddAction("DoCopyUser", DoCopyUser);
            AddAction("DoEditUser", DoEditUser);
            AddAction("DoFindUser", DoFindUser);
            AddAction("DoDeleteUser", DoDeleteUser);

            AddAction("DoClose", DoClose);
            AddAction("DoOpen", DoOpen);
            AddAction("DoDisplayOnly", DoDisplayOnly);
        }
        #endregion

        #region - Function -
        /// <summary>
        /// Restores row nOldRow to the colours read from the XML and paints row nNewRow with fixed
        /// highlight colours. Zero on either side means no row: ChangeRowColor(0, 1) only
        /// highlights row 1, ChangeRowColor(3, 0) only clears row 3.
        /// </summary>
        private void ChangeRowColor(int nOldRow, int nNewRow)
        {
            if (nOldRow != 0)
            {
                var rowIndex = nOldRow.ToString();
                m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Lab_ItemNo[" + rowIndex + "].ForeColor"] = m_szNoForeColor;
                m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Lab_ItemNo[" + rowIndex + "].BackColor"] = m_szNoBackColor;
                m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Lab_ItemTitle[" + rowIndex + "].ForeColor"] = m_szTitleForeColor;
                m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Lab_ItemTitle[" + rowIndex + "].BackColor"] = m_szTitleBackColor;
            }
            if (nNewRow != 0)
            {
                var rowIndex = nNewRow.ToString();
                m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Lab_ItemNo[" + rowIndex + "].ForeColor"] = "128,128,128";
                m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Lab_ItemNo[" + rowIndex + "].BackColor"] = "255,255,0";
                m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Lab_ItemTitle[" + rowIndex + "].ForeColor"] = "128,128,128";
                m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Lab_ItemTitle[" + rowIndex + "].BackColor"] = "255,255,0";
            }
        }

        /// <summary>
        /// Returns a new list with every name containing "SAMPLE" first and the others after, each
        /// group in input order; ["A", "SAMPLE1", "B"] becomes ["SAMPLE1", "A", "B"]. The match is
        /// case-sensitive and may fall anywhere in the name.
        /// </summary>
        private List<string> RealignNameList(string[] szNameArray)
        {
            List<string> rszNameList = new List<string>(), szSample = new List<string>(), szUser = new List<string>();

            for (int nIndex = 0; nIndex < szNameArray.Length; nIndex++)
            {
                if (szNameArray[nIndex].IndexOf("SAMPLE") >= 0)
                {
                    szSample.Add(szNameArray[nIndex]);
                }
                else
                {
                    szUser.Add(szNameArray[nIndex]);
                }
            }
            rszNameList.AddRange(szSample);
            rszNameList.AddRange(szUser);

            return rszNameList;
        }

        /// <summary>
        /// Fills every row of the current name page, enabling rows that have a name and blanking
        /// and disabling the rest, then focuses row nFocusIndex. With 10 rows on page 2, rows 1 to
        /// 10 show entries 10 to 19. Rights are loaded here only when nFocusIndex equals
        /// m_nNameGridIndex; OCB_NameList_OnFocusChanged is the handler that loads them for a newly
        /// focused row.
        /// </summary>
        private void RefreshNameData(List<string> szNameList, int nFocusIndex)
        {
            int nStartIndex = (m_nNamePageIndex - 1) * m_nNameGridRepeat;
            for (int nDrawIndex = 0; nDrawIndex < m_nNameGridRepeat; ++nDrawIndex)
            {
                string rowIndex = (nDrawIndex + 1).ToString();
                if ((nStartIndex + nDrawIndex) < szNameList.Count)
                {
                    // Filled rows get EmptyVal "ignor" and empty rows "accept", the same pairing
                    // RefreshAuthoData and RefreshWithEmpty use.
                    m_ocbNameList.ComponentProperty["NameGrid.Inp_Name[" + rowIndex + "].EmptyVal"] = "ignor";
                    m_ocbNameList.ComponentProperty["NameGrid.Inp_Name[" + rowIndex + "].Value"] = szNameList[nStartIndex + nDrawIndex];
                    m_ocbNameList.ComponentProperty["NameGrid.Inp_Name[" + rowIndex + "].Enabled"] = "true";
                }
                else
                {
                    m_ocbNameList.ComponentProperty["NameGrid.Inp_Name[" + rowIndex + "].EmptyVal"] = "accept";
                    m_ocbNameList.ComponentProperty["NameGrid.Inp_Name[" + rowIndex + "].Value"] = "";
                    m_ocbNameList.ComponentProperty["NameGrid.Inp_Name[" + rowIndex + "].Enabled"] = "false";
                }
            }

            if (nFocusIndex == m_nNameGridIndex)
            {
                // The name is read back from the row just written, so it is the entry at that page
                // position.
                m_szEditUserName = m_ocbNameList.ComponentProperty["NameGrid.Inp_Name[" + nFocusIndex.ToString() + "].Value"];
                RefreshAuthoData(m_szEditUserName);
            }
            m_ocbNameList.SetFocusTo("NameGrid.Inp_Name[" + nFocusIndex + "]");
        }

        /// <summary>
        /// Draws rights page m_nAuthoPageIndex for szName and, in multi-user view, its name and
        /// password. An empty name returns with nothing changed. The page's values come from one
        /// GetItemValue call; a null result shows an error and returns before any grid row is
        /// written, after the page captions are already set.
        /// </summary>
        private void RefreshAuthoData(string szName)
        {
            if (szName.Length <= 0) return;

            if (m_ShowType == EShowType.MutliUser)
            {
                m_ocbAuthoSetting.ComponentProperty["Inp_UserName.Value"] = szName;
                m_ocbAuthoSetting.ComponentProperty["Inp_UserPassword.Value"] = AuthoManager.GetUserPassword(szName);
            }

            // Ceiling division: 25 actions at 10 rows give (24/10)+1 = 3 pages; an empty list
            // gives (-1/10)+1 = 1, since integer division truncates toward zero.
            m_nAuthoTotalPages = ((m_szActionList.Count - 1) / m_nAuthoGridRepeat) + 1;
            m_ocbAuthoSetting.ComponentProperty["lbl_TotalPages.Caption"] = m_nAuthoTotalPages.ToString();
            m_ocbAuthoSetting.ComponentProperty["lbl_PageIndex.Caption"] = m_nAuthoPageIndex.ToString();

            // Page 3 with 10 rows starts at index 20, so a 25-action list collects 5 actions and
            // rows 6 to 10 are blanked below.
            int nStartIndex = (m_nAuthoPageIndex - 1) * m_nAuthoGridRepeat;
            List<string> szDrawActionList = new List<string>();
            List<int> szDrawValueList = new List<int>();
            for (int nDrawIndex = 0; nDrawIndex < m_nAuthoGridRepeat; ++nDrawIndex)
            {
                if ((nStartIndex + nDrawIndex) < m_szActionList.Count)
                {
                    szDrawActionList.Add(m_szActionList[nStartIndex + nDrawIndex]);
                }
            }
            // The values are read by position, one for each entry of szDrawActionList in the same
            // order.
            szDrawValueList = AuthoManager.GetItemValue(szName, szDrawActionList);
            if (szDrawValueList == null)
            {
                ShowMessageBox.Show(ResMap.Lookup("Autho::Error"), ResMap.Lookup("Autho::Error"));
                return;
            }

            for (int i = 0; i < m_nAuthoGridRepeat; i++)
            {
                string rowIndex = (i + 1).ToString();
                // Item number is the action's 1-based position in the whole list: row 1 of page 2
                // with 10 rows shows 11.
                string stt = (nStartIndex + i + 1).ToString();
                if (i < szDrawActionList.Count)
                {
                    int nValue = szDrawValueList[i];
                    string szShowValue = "";
                    // 0 shows Close; 1 shows Open for DisplayOnlySetable actions and DisplayOnly
                    // for the others; 2 and any other value show Open. DoOpen relies on this by
                    // storing 1 for DisplayOnlySetable actions and 2 for the rest.
                    switch (nValue)
                    {
                        case 0:
                            szShowValue = ResMap.Lookup("AuthoValueClose");
                            break;
                        case 1:
                            if (AuthoManager.GetItemSetType(szDrawActionList[i]) == AuthoManager.DisplayType.DisplayOnlySetable)
                            {
                                szShowValue = ResMap.Lookup("AuthoValueOpen");
                            }
                            else
                            {
                                szShowValue = ResMap.Lookup("AuthoValueDisplayOnly");
                            }
                            break;
                        case 2:
                        default:
                            szShowValue = ResMap.Lookup("AuthoValueOpen");
                            break;
                    }
                    m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Lab_ItemNo[" + rowIndex + "].Caption"] = stt;
                    // Title text is looked up under "Autho::" plus the action name.
                    m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Lab_ItemTitle[" + rowIndex + "].Caption"] = ResMap.Lookup("Autho::" + szDrawActionList[i]);
                    m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Inp_ItemValue[" + rowIndex + "].EmptyVal"] = "ignor";
                    m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Inp_ItemValue[" + rowIndex + "].Value"] = szShowValue;
                    m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Inp_ItemValue[" + rowIndex + "].Enabled"] = "True";
                }
                else
                {
                    m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Lab_ItemNo[" + rowIndex + "].Caption"] = "";
                    m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Lab_ItemTitle[" + rowIndex + "].Caption"] = "";
                    m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Inp_ItemValue[" + rowIndex + "].EmptyVal"] = "accept";
                    m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Inp_ItemValue[" + rowIndex + "].Value"] = "";
                    m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Inp_ItemValue[" + rowIndex + "].Enabled"] = "False";
                }
            }
        }

        /// <summary>
        /// Clears both browsers for a multi-user view with no end users: every name row and rights
        /// row blank and disabled, name, password and page captions emptied.
        /// </summary>
        private void RefreshWithEmpty()
        {
            for (int i = 1; i <= m_nNameGridRepeat; i++)
            {
                m_ocbNameList.ComponentProperty["NameGrid.Inp_Name[" + i + "].EmptyVal"] = "accept";
                m_ocbNameList.ComponentProperty["NameGrid.Inp_Name[" + i + "].Value"] = "";
                m_ocbNameList.ComponentProperty["NameGrid.Inp_Name[" + i + "].Enabled"] = "false";
            }

            // EmptyVal is set to "accept" while the empty value is written and put back to "ignor"
            // right after.
            m_ocbAuthoSetting.ComponentProperty["Inp_UserName.EmptyVal"] = "accept";
            m_ocbAuthoSetting.ComponentProperty["Inp_UserName.Value"] = "";
            m_ocbAuthoSetting.ComponentProperty["Inp_UserName.EmptyVal"] = "ignor";
            m_ocbAuthoSetting.ComponentProperty["Inp_UserPassword.EmptyVal"] = "accept";
            m_ocbAuthoSetting.ComponentProperty["Inp_UserPassword.Value"] = "";
            m_ocbAuthoSetting.ComponentProperty["Inp_UserPassword.EmptyVal"] = "ignor";

            m_ocbAuthoSetting.ComponentProperty["lbl_TotalPages.Caption"] = "";
            m_ocbAuthoSetting.ComponentProperty["lbl_PageIndex.Caption"] = "";
            for (int i = 0; i < m_nAuthoGridRepeat; i++)
            {
                string rowIndex = (i + 1).ToString();
                m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Lab_ItemTitle[" + rowIndex + "].Caption"] = "";
                m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Inp_ItemValue[" + rowIndex + "].EmptyVal"] = "accept";
                m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Inp_ItemValue[" + rowIndex + "].Value"] = "";
                m_ocbAuthoSetting.ComponentProperty["AuthoGrid.Inp_ItemValue[" + rowIndex + "].Enabled"] = "false";
            }
        }

        /// <summary>
        /// Sets the Close, Open and DisplayOnly buttons and the hint from the selected row. With
        /// row 0 all three are disabled and the hint depends on whether the name field has focus;
        /// with a row, Close and Open are enabled and DisplayOnly only for actions whose set type
        /// is not DisplayOnlySetable.
        /// </summary>
        private void RefreshFenuAndHint()
        {
            // For the CALLENO user this returns at once, so the value buttons and the hint are
            // left in whatever state they already had.
            if (AuthoManager.CurrentUser == "CALLENO") { return; }

            if (m_nAuthoGridIndex == 0)
            {
                SetFenuButton("Close", EBtn.Disable);
                SetFenuButton("Open", EBtn.Disable);
                SetFenuButton("DisplayOnly", EBtn.Disable);
                if (m_szFocusComponent == "Inp_UserName")
                {
                    RaisePutHint(null, new HintEventArgs(ResMap.Lookup("Autho::NameExpressionHint")));
                }
                else
                {
                    RaisePutHint(null, new HintEventArgs(ResMap.Lookup("Autho::ExpressionHint")));
                }
            }
            else
            {
                // Row 3 of page 2 with 10 rows gives start 10 and action index 12.
                int nStartIndex = (m_nAuthoPageIndex - 1) * m_nAuthoGridRepeat;
                int nActionIndex = nStartIndex + m_nAuthoGridIndex - 1;

                if (nActionIndex >= 0 && nActionIndex <= m_szActionList.Count)
                {
                    string szAction = m_szActionList[nActionIndex];

                    if (AuthoManager.GetItemSetType(szAction) == AuthoManager.DisplayType.DisplayOnlySetable)
                    {
                        SetFenuButton("Close", EBtn.Enable);
                        SetFenuButton("Open", EBtn.Enable);
                        SetFenuButton("DisplayOnly", EBtn.Disable);
                        RaisePutHint(null, new HintEventArgs(""));
                    }
                    else
                    {
                        SetFenuButton("Close", EBtn.Enable);
                        SetFenuButton("Open", EBtn.Enable);
                        SetFenuButton("DisplayOnly", EBtn.Enable);
                        RaisePutHint(null, new HintEventArgs(""));
                    }
                }
            }

        }

        /// <summary>
        /// Commits a rename typed on the input line. The old name is read from the focused field
        /// before it is overwritten. On failure AuthoManager fills szMsg, which is shown, and
        /// nothing on screen or in the list changes; on success the name field, the selected name
        /// row, m_szEditUserName and the first matching local entry take the new name.
        /// </summary>
        private void SetUserName()
        {
            string szOldName = m_ocbAuthoSetting.ComponentProperty[m_szFocusComponent + ".Value"];
            string szNewName = m_szInputLineValue;
            string szMsg = "";
            bool successful = AuthoManager.SetUserName(szOldName, szNewName, ref szMsg);
            if (!successful)
            {
                ShowMessageBox.Show(szMsg, ResMap.Lookup("Autho::Error"));
                return;
            }
            m_ocbAuthoSetting.ComponentProperty[m_szFocusComponent + ".Value"] = szNewName;
            m_ocbNameList.ComponentProperty["NameGrid.Inp_Name[" + m_nNameGridIndex + "].Value"] = szNewName;
            m_szEditUserName = szNewName;

            for (int i = 0; i < m_szEndUserNameList.Count; i++)
            {
                if (m_szEndUserNameList[i] == szOldName)
                {
                    m_szEndUserNameList[i] = szNewName;
                    break;
                }
            }
        }

        /// <summary>
        /// Stores the input line as the password of m_szEditUserName; the field shows the new value
        /// only when AuthoManager accepts it.
        /// </summary>
        private void SetUserPassword()
        {
            string szMsg = "";
            bool successful = AuthoManager.SetUserPassword(m_szEditUserName, m_szInputLineValue, ref szMsg);
            if (!successful)
            {
                ShowMessageBox.Show(szMsg, ResMap.Lookup("Autho::Error"));
                return;
            }
            m_ocbAuthoSetting.ComponentProperty[m_szFocusComponent + ".Value"] = m_szInputLineValue;
        }

        /// <summary>
        /// Rejects a name or a password longer than 8 characters, shows an error and raises
        /// "SetValue" again so the user stays in edit mode; DoExitAuthoritySetting leaves the
        /// setting browser only when this returns true.
        /// </summary>
        private bool CheckSettingValue()
        {
            if (m_ocbAuthoSetting.ComponentProperty["Inp_UserName.Value"].Length > 8)
            {
                ShowMessageBox.Show(ResMap.Lookup("Autho::NameLengthIllegal"), ResMap.Lookup("Autho::TitleError"));
                this.RaiseChangeFenu("SetValue");
                return false;
            }
            if (m_ocbAuthoSetting.ComponentProperty["Inp_UserPassword.Value"].Length > 8)
            {
                ShowMessageBox.Show(ResMap.Lookup("Autho::PasswordLengthIllegal"), ResMap.Lookup("Autho::TitleError"));
                this.RaiseChangeFenu("SetValue");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Both paths are resolved through Paths.Res.RePath; On_Init loads them.
        /// </summary>
        private void SetBrowserXML()
        {
            m_szOCBNameList_XML = Paths.Res.RePath(@"Screen\AuthoManager\Brw_AuthoManager_NameList.xml");
            m_szOCBAuthoSetting_XML = Paths.Res.RePath(@"Screen\AuthoManager\Brw_AuthoManager_Setting.xml");
        }

        /// <summary>
        /// Copy, edit, find and delete need at least one end user; called after every change to the
        /// list count.
        /// </summary>
        private void UpdateMultiUserRightsBtnState()
        {
            if (m_szEndUserNameList.Count == 0)
            {
                SetFenuButton("MultiUserCopy", EBtn.Disable);
                SetFenuButton("MultiUserEdit", EBtn.Disable);
                SetFenuButton("MultiUserFind", EBtn.Disable);
                SetFenuButton("MultiUserDelete", EBtn.Disable);
            }
            else
            {
                SetFenuButton("MultiUserCopy", EBtn.Enable);
                SetFenuButton("MultiUserEdit", EBtn.Enable);
                SetFenuButton("MultiUserFind", EBtn.Enable);
                SetFenuButton("MultiUserDelete", EBtn.Enable);
            }
        }
        #endregion

        #region - Event Bind -
        /// <summary>
        /// Loads the action list on first use and reuses it afterwards, then loads the screen and
        /// picks a menu stage from CurrentUser: "M" gets AuthorityManagerForMaker, "U" gets
        /// AuthorityManagerForAdmin, the first case has its own stage, and any other user leaves
        /// the menu unchanged.
        /// </summary>
        private void ShowAuthorityManager(object sender, EventArgs e)
        {
            if (m_szActionList == null)
            {
                m_szActionList = AuthoManager.GetActionList();
            }

            LoadScreen();

            string szStage = "";
            switch (AuthoManager.CurrentUser)
            {
                case "CALLENO":
                    szStage = "AuthorityManagerForCalleno"; break;
                case "M":
                    szStage = "AuthorityManagerForMaker"; break;
                case "U":
                    szStage = "AuthorityManagerForAdmin"; break;
                default:
                    break;
            }
            if (szStage.Length > 0)
            {
                RaiseChangeFenu(szStage);
            }
        }

        /// <summary>
        /// Clearing m_ocbActive makes the next On_Show lay the browsers out again.
        /// </summary>
        private void DoExitAuthorityManager(object sender, EventArgs e)
        {
            m_ShowType = EShowType.Null;
            m_ocbActive = null;
        }

        /// <summary>
        /// Single-user view of the "U" rights from page 1, row 1. ChangeRowColor(0, 1) only
        /// highlights, since no row was selected before; the buttons follow that row.
        /// </summary>
        private void ShowEndUserRights(object sender, EventArgs e)
        {
            m_ShowType = EShowType.SingleUser;
            m_szEditUserName = "U";
            m_nAuthoPageIndex = 1;
            m_nAuthoGridIndex = 1;
            RefreshAuthoData(m_szEditUserName);
            ChangeRowColor(0, m_nAuthoGridIndex);
            RefreshFenuAndHint();

            RaiseSwitchScreen();
        }

        /// <summary>
        /// Resets both cursors to page 1, row 1. Because m_nNameGridIndex is already 1,
        /// RefreshNameData with focus row 1 loads the first name's rights itself; an empty list
        /// takes the blank path instead.
        /// </summary>
        private void ShowMultiUserRights(object sender, EventArgs e)
        {
            m_ShowType = EShowType.MutliUser;
            m_nNamePageIndex = 1;
            m_nNameGridIndex = 1;
            m_nAuthoPageIndex = 1;
            m_nAuthoGridIndex = 1;

            if (m_szEndUserNameList.Count == 0)
            {
                RefreshWithEmpty();
            }
            else
            {
                RefreshNameData(m_szEndUserNameList, 1);
            }
            UpdateMultiUserRightsBtnState();

            RaiseSwitchScreen();
        }

        /// <summary>
        /// Same as ShowEndUserRights but for the "DEFAULT" rights, which also selects the default
        /// title in On_Show.
        /// </summary>
        private void ShowDefaultRights(object sender, EventArgs e)
        {
            m_ShowType = EShowType.SingleUser;
            m_szEditUserName = "DEFAULT";
            m_nAuthoPageIndex = 1;
            m_nAuthoGridIndex = 1;
            RefreshAuthoData(m_szEditUserName);
            ChangeRowColor(0, m_nAuthoGridIndex);
            RefreshFenuAndHint();

            RaiseSwitchScreen();
        }

        /// <summary>
        /// In multi-user view with the setting browser active, exit goes back to the name list once
        /// CheckSettingValue passes: name and password locked and recoloured, row highlight
        /// cleared, focus on the selected name. Every other case leaves the screen: highlight
        /// cleared, row index 0, view Null, and m_ocbActive null for the next layout.
        /// </summary>
        private void DoExitAuthoritySetting(object sender, EventArgs e)
        {
            if (m_ShowType == EShowType.MutliUser
                && m_ocbActive == m_ocbAuthoSetting)
            {
                if (CheckSettingValue())
                {
                    m_ocbAuthoSetting.ComponentProperty["Inp_UserName.ForeColor"] = m_szNamePwdForeColor;
                    m_ocbAuthoSetting.ComponentProperty["Inp_UserPassword.ForeColor"] = m_szNamePwdForeColor;
                    m_ocbAuthoSetting.ComponentProperty["Inp_UserName.Inputable"] = "False";
                    m_ocbAuthoSetting.ComponentProperty["Inp_UserPassword.Inputable"] = "False";
                    ChangeRowColor(m_nAuthoGridIndex, 0);

                    RaisePutHint(null, new HintEventArgs(""));
                    m_ocbActive = m_ocbNameList;
                    m_ocbActive.SetFocusTo("NameGrid.Inp_Name[" + m_nNameGridIndex + "]");
                }
            }
            else
            {
                ChangeRowColor(m_nAuthoGridIndex, 0);
                m_nAuthoGridIndex = 0;
                RaiseBackPreScreen();
                m_ShowType = EShowType.Null;
                m_ocbActive = null;
            }
        }

        /// <summary>
        /// Needs EditAuthority. Picks the first free name among "NEW", "NEW1", "NEW2" and so on by
        /// checking the local list, so with "NEW" and "NEW1" present the user is "NEW2". If
        /// AuthoManager.AddUser returns false, nothing local changes.
        /// </summary>
        private void DoAddUser(object sender, EventArgs e)
        {
            if (!AuthoManager.CheckActionValid("EditAuthority")) { return; }
            string szUserName = "NEW";
            int nNewNameSub = 0;
            while (m_szEndUserNameList.Contains(szUserName))
            {
                nNewNameSub++;
                szUserName = "NEW" + nNewNameSub.ToString();
            }

            if (!AuthoManager.AddUser(szUserName)) { return; }

            m_szEndUserNameList.Add(szUserName);
            // The new user is last: with 10 rows and 11 users the page is (10/10)+1 = 2 and the
            // row 11 % 10 = 1; with 20 users, page 2 and remainder 0 maps to row 10.
            m_nNamePageIndex = ((m_szEndUserNameList.Count - 1) / m_nNameGridRepeat) + 1;
            int nFocusIndex = m_szEndUserNameList.Count % m_nNameGridRepeat;
            if (nFocusIndex == 0)
            {
                RefreshNameData(m_szEndUserNameList, m_nNameGridRepeat);
            }
            else
            {
                RefreshNameData(m_szEndUserNameList, nFocusIndex);
            }
            UpdateMultiUserRightsBtnState();

            // Switches to the SetValue menu and the setting browser, so the new user's entries can
            // be edited at once.
            RaiseChangeFenu("SetValue");
            m_ocbActive = m_ocbAuthoSetting;
            m_ocbActive.SetFocusFirst();
            AB_Status.Create_Flag(E_AB_Action.AB_DiskC);
        }

        /// <summary>
        /// Copies the user in the focused name row to a name typed in the input box; a cancelled
        /// box does nothing, and a false return from CopyUser stops before any local change.
        /// </summary>
        private void DoCopyUser(object sender, EventArgs e)
        {
            if (!AuthoManager.CheckActionValid("EditAuthority")) { return; }
            DialogResult Result = InputBox.Show(ResMap.Lookup("Autho::PromptCopyUserName"), ResMap.Lookup("Autho::Lab_Title"), "");

            if (Result == DialogResult.OK)
            {
                string szFromUser = m_ocbNameList.ComponentProperty[m_szFocusComponent + ".Value"];
                string szToUser = InputBox.InputValue;

                if (!AuthoManager.CopyUser(szFromUser, szToUser)) { return; }
                // Keeps the last entry equal to the source; if none matches, nIndex stays 0 and
                // the copy goes in at position 1.
                int nIndex = 0;
                for (int i = 0; i < m_szEndUserNameList.Count; i++)
                {
                    if (m_szEndUserNameList[i] == szFromUser)
                    {
                        nIndex = i;
                    }
                }

                m_szEndUserNameList.Insert(nIndex+1, szToUser);

                // The copy sits one row below the source: from the last row of a page it moves to
                // row 1 of the next page, otherwise to the next row.
                if (m_nNameGridIndex == m_nNameGridRepeat)
                {
                    m_nNamePageIndex++;
                    RefreshNameData(m_szEndUserNameList, 1);                    
                }
                else
                {
                    RefreshNameData(m_szEndUserNameList, m_nNameGridIndex+1);  
                }

                RaiseChangeFenu("SetValue");
                m_ocbActive = m_ocbAuthoSetting;
                m_ocbActive.SetFocusFirst();
                AB_Status.Create_Flag(E_AB_Action.AB_DiskC);
            }
        }

        /// <summary>
        /// Makes the name and password fields editable; DoExitAuthoritySetting sets them back to
        /// not inputable.
        /// </summary>
        private void DoEditUser(object sender, EventArgs e)
        {
            if (!AuthoManager.CheckActionValid("EditAuthority")) { return; }

            m_ocbAuthoSetting.ComponentProperty["Inp_UserName.Inputable"] = "True";
            m_ocbAuthoSetting.ComponentProperty["Inp_UserPassword.Inputable"] = "True";

            RaiseChangeFenu("SetValue");
            m_ocbActive = m_ocbAuthoSetting;
            m_ocbActive.SetFocusFirst();
            AB_Status.Create_Flag(E_AB_Action.AB_DiskC);
        }

        /// <summary>
        /// Looks for an exact, case-sensitive match of the typed name and shows the first hit.
        /// Index 9 with 10 rows gives page 1 and (9+1) % 10 = 0, mapped to row 10; index 12 gives
        /// page 2, row 3.
        /// </summary>
        private void DoFindUser(object sender, EventArgs e)
        {
            if (!AuthoManager.CheckActionValid("EditAuthority")) { return; }

            bool bFound = false;
            DialogResult Result = InputBox.Show(ResMap.Lookup("Autho::PromptFindUser"), ResMap.Lookup("Autho::TitleFindUser"));

            if (Result == DialogResult.OK)
            {
                for (int i = 0; i < m_szEndUserNameList.Count; i++)
                {
                    if (InputBox.InputValue == m_szEndUserNameList[i])
                    {
                        bFound = true;
                        m_nNamePageIndex = (i / m_nNameGridRepeat) + 1;
                        int nFocusIndex = (i + 1) % m_nNameGridRepeat;
                        if (nFocusIndex == 0)
                        {
                            RefreshNameData(m_szEndUserNameList, m_nNameGridRepeat);
                        }
                        else
                        {
                            RefreshNameData(m_szEndUserNameList, nFocusIndex);
                        }
                        break;
                    }
                }

                if (!bFound)
                {
                    ShowMessageBox.Show(ResMap.Lookup("Autho::NameIsNotFound"), ResMap.Lookup("Autho::Error"));
                }
            }
        }

        /// <summary>
        /// Deletes the user in the selected name row after confirmation. A false return from
        /// DeleteUser shows an error and returns; otherwise the first matching local entry is
        /// removed and a row is chosen for focus.
        /// </summary>
        private void DoDeleteUser(object sender, EventArgs e)
        {
            if (!AuthoManager.CheckActionValid("EditAuthority")) { return; }
            string szDeleteUser = m_ocbNameList.ComponentProperty["NameGrid.Inp_Name[" + m_nNameGridIndex + "].value"];
            DialogResult Result = ShowMessageBox.Show(ResMap.Lookup("Autho::PromptDeleteUser"), ResMap.Lookup("Autho::TitleDeleteUser"));

            if (Result == DialogResult.OK)
            {
                if (!AuthoManager.DeleteUser(szDeleteUser))
                {
                    ShowMessageBox.Show(ResMap.Lookup("Autho::DeleteUserFail"), ResMap.Lookup("Autho::TitleError"));
                    return;
                }

                m_szEndUserNameList.Remove(szDeleteUser);
                // The selected position is row + (page-1)*repeat. If fewer names remain than that,
                // the row is past the end: focus moves up a row, to the last row of the previous
                // page from row 1, or everything is cleared when no page is left. With 10 rows,
                // page 2, row 1 and 11 names, 10 < 11 gives page 1, row 10. Otherwise the next
                // name has moved into the same row.
                if (m_szEndUserNameList.Count < m_nNameGridIndex + (m_nNamePageIndex - 1) * m_nNameGridRepeat)
                {
                    if (m_nNameGridIndex == 1)
                    {
                        if (m_nNamePageIndex > 1)
                        {
                            m_nNamePageIndex--;
                            RefreshNameData(m_szEndUserNameList, m_nNameGridRepeat);
                        }
                        else
                        {
                            RefreshWithEmpty();
                        }
                    }
                    else
                    {
                        RefreshNameData(m_szEndUserNameList, m_nNameGridIndex - 1);
                    }
                }
                else
                {
                    RefreshNameData(m_szEndUserNameList, m_nNameGridIndex);
                }
            }
            UpdateMultiUserRightsBtnState();
            AB_Status.Create_Flag(E_AB_Action.AB_DiskC);
        }

        /// <summary>
        /// Stores 0 (shown as Close) for the selected action for each user from
        /// GetUserListForItemSet. A false return from SetItemValue counts as failure: its message
        /// is shown and the loop goes on with the next user. Only the cell of m_szEditUserName is
        /// redrawn.
        /// </summary>
        private void DoClose(object sender, EventArgs e)
        {
            if (!bCheckAuthoValueEditable()) { return; }
            bool error;
            bool anySaved = false;
            string szMsg = "";
            List<string> szUserList = new List<string>();
            int nStartIndex = (m_nAuthoPageIndex - 1) * m_nAuthoGridRepeat;
            // Same page and row arithmetic as RefreshFenuAndHint; the guard above keeps focus off
            // the name and password fields, so the row index is a grid row.
            string szAction = m_szActionList[nStartIndex + m_nAuthoGridIndex - 1];

            szUserList = GetUserListForItemSet(AuthoManager.CurrentUser);
            foreach (string name in szUserList)
            {
                error = AuthoManager.SetItemValue(name, szAction, 0, ref szMsg);
                if (!error)
                {
                    ShowMessageBox.Show(szMsg, ResMap.Lookup("Autho::Error"));
                    continue;
                }
                if (name == m_szEditUserName)
                {
                    m_ocbAuthoSetting.ComponentProperty[m_szFocusComponent + ".Value"] = ResMap.Lookup("AuthoValueClose");
                }
                anySaved = true;
            }
            if (anySaved)
            {
                AB_Status.Create_Flag(E_AB_Action.AB_DiskC);
            }
        }

        /// <summary>
        /// Stores 1 for DisplayOnlySetable actions and 2 for the rest; RefreshAuthoData shows both
        /// as Open.
        /// </summary>
        private void DoOpen(object sender, EventArgs e)
        {
            if (!bCheckAuthoValueEditable()) { return; }
            bool error;
            bool anySaved = false;
            string szMsg = "";
            List<string> szUserList = new List<string>();
            int nStartIndex = (m_nAuthoPageIndex - 1) * m_nAuthoGridRepeat;
            string szAction = m_szActionList[nStartIndex + m_nAuthoGridIndex - 1];

            szUserList = GetUserListForItemSet(AuthoManager.CurrentUser);
            foreach (string name in szUserList)
            {
                if (AuthoManager.GetItemSetType(szAction) == AuthoManager.DisplayType.DisplayOnlySetable)
                {
                    error = AuthoManager.SetItemValue(name, szAction, 1, ref szMsg);
                }
                else
                {
                    error = AuthoManager.SetItemValue(name, szAction, 2, ref szMsg);
                }

                if (!error)
                {
                    ShowMessageBox.Show(szMsg, ResMap.Lookup("Autho::Error"));
                    continue;
                }
                if (name == m_szEditUserName)
                {
                    m_ocbAuthoSetting.ComponentProperty[m_szFocusComponent + ".Value"] = ResMap.Lookup("AuthoValueOpen");
                }
                anySaved = true;
            }
            if (anySaved)
            {
                AB_Status.Create_Flag(E_AB_Action.AB_DiskC);
            }
        }

        /// <summary>
        /// Stores 1; RefreshFenuAndHint enables this button only for actions that are not
        /// DisplayOnlySetable, for which 1 shows as DisplayOnly.
        /// </summary>
        private void DoDisplayOnly(object sender, EventArgs e)
        {
            if (!bCheckAuthoValueEditable()) { return; }
            bool error;
            bool anySaved = false;
            string szMsg = "";
            List<string> szUserList = new List<string>();
            int nStartIndex = (m_nAuthoPageIndex - 1) * m_nAuthoGridRepeat;
            string szAction = m_szActionList[nStartIndex + m_nAuthoGridIndex - 1];

            szUserList = GetUserListForItemSet(AuthoManager.CurrentUser);
            foreach (string name in szUserList)
            {
                error = AuthoManager.SetItemValue(name, szAction, 1, ref szMsg);
                if (!error)
                {
                    ShowMessageBox.Show(szMsg, ResMap.Lookup("Autho::Error"));
                    continue;
                }
                if (name == m_szEditUserName)
                {
                    m_ocbAuthoSetting.ComponentProperty[m_szFocusComponent + ".Value"] = ResMap.Lookup("AuthoValueDisplayOnly");
                }
                anySaved = true;
            }
            if (anySaved)
            {
                AB_Status.Create_Flag(E_AB_Action.AB_DiskC);
            }
        }

        /// <summary>
        /// Users a single rights change is written to. "M" writes "U", "DEFAULT" and every end
        /// user, so one change by "M" reaches all of them; "U" writes only the user being edited.
        /// </summary>
        private List<string> GetUserListForItemSet(string szCurrentUser)
        {
            List<string> szUserList = new List<string>();

            // Only M and U have targets here. CALLENO and any other user get an empty list.
            if (szCurrentUser == "M")
            {
                szUserList.Add("U");
                szUserList.Add("DEFAULT");
                szUserList.AddRange(m_szEndUserNameList);
            }
            else if (szCurrentUser == "U")
            {
                szUserList.Add(m_szEditUserName);
            }

            return szUserList;
        }

        /// <summary>
        /// Value buttons act only with EditAuthority and while focus is on a grid cell rather than
        /// the name or password field.
        /// </summary>
        private bool bCheckAuthoValueEditable()
        {
            if (!AuthoManager.CheckActionValid("EditAuthority")) { return false; }
            if (m_szFocusComponent == "Inp_UserName" || m_szFocusComponent == "Inp_UserPassword") { return false; }
            return true;
        }

        /// <summary>
        /// For the name and password fields the input line is read and kept through
        /// ProcessInputLine; for other components the request is marked handled instead. Without
        /// EditAuthority it returns doing neither.
        /// </summary>
        private void OCB_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            if (!AuthoManager.CheckActionValid("EditAuthority")) { return; }
            if (m_szFocusComponent == "Inp_UserName" || m_szFocusComponent == "Inp_UserPassword")
            {
                ProcessInputLine(this.RaiseReadInputLine());
            }
            else
            {
                e.bHandled = true;
            }
        }

        /// <summary>
        /// PageUp and PageDown (Keys.Prior and Keys.Next) turn rights pages within 1 to
        /// m_nAuthoTotalPages. The redraw keeps the row number, so the highlight stays on the same
        /// row. On row 1 focus cannot change, so the buttons are refreshed here; otherwise focus
        /// moves to row 1 and the focus handler moves the highlight and buttons.
        /// </summary>
        private void OCB_AuthoSetting_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Prior)
            {
                if (m_nAuthoPageIndex == 1) { return; }
                m_nAuthoPageIndex--;
                RefreshAuthoData(m_szEditUserName);
                if (m_nAuthoGridIndex == 1)
                {
                    RefreshFenuAndHint();
                }
                else
                {
                    m_ocbAuthoSetting.SetFocusTo("AuthoGrid.Inp_ItemValue[1]");
                }
            }

            if (e.KeyCode == Keys.Next)
            {
                if (m_nAuthoPageIndex == m_nAuthoTotalPages) { return; }
                m_nAuthoPageIndex++;
                RefreshAuthoData(m_szEditUserName);
                if (m_nAuthoGridIndex == 1)
                {
                    RefreshFenuAndHint();
                }
                else
                {
                    m_ocbAuthoSetting.SetFocusTo("AuthoGrid.Inp_ItemValue[1]");
                }
            }
        }

        /// <summary>
        /// Tracks focus in the setting browser. On the name or password field the two fields swap
        /// colours, the row highlight is cleared and the row index becomes 0. On a grid cell the
        /// row is parsed from the focus name: "AuthoGrid.Inp_ItemValue[3]" gives the text between
        /// "[" and the last character, 3.
        /// </summary>
        private void OCB_AuthoSetting_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            if (m_szFocusComponent == "Inp_UserName")
            {
                m_ocbAuthoSetting.ComponentProperty["Inp_UserName.ForeColor"] = "128,128,128";
                m_ocbAuthoSetting.ComponentProperty["Inp_UserPassword.ForeColor"] = "0,255,0";
                ChangeRowColor(m_nAuthoGridIndex, 0);
                m_nAuthoGridIndex = 0;
                RefreshFenuAndHint();
            }
            else if (m_szFocusComponent == "Inp_UserPassword")
            {
                m_ocbAuthoSetting.ComponentProperty["Inp_UserName.ForeColor"] = "0,255,0";
                m_ocbAuthoSetting.ComponentProperty["Inp_UserPassword.ForeColor"] = "128,128,128";
                ChangeRowColor(m_nAuthoGridIndex, 0);
                m_nAuthoGridIndex = 0;
                RefreshFenuAndHint();
            }
            else
            {
                m_ocbAuthoSetting.ComponentProperty["Inp_UserName.ForeColor"] = "0,255,0";
                m_ocbAuthoSetting.ComponentProperty["Inp_UserPassword.ForeColor"] = "0,255,0";

                int nStart = m_szFocusComponent.IndexOf("[");
                int nNewIndex = Num.FastIntParse(m_szFocusComponent.Substring(nStart + 1, m_szFocusComponent.Length - nStart - 2));
                // Refocusing the same row leaves the highlight and buttons as they are.
                if (nNewIndex == m_nAuthoGridIndex) { return; }
                ChangeRowColor(m_nAuthoGridIndex, nNewIndex);
                m_nAuthoGridIndex = nNewIndex;
                RefreshFenuAndHint();
            }
        }

        /// <summary>
        /// Commits the editor for the name or password field; edits closed on grid cells are
        /// ignored here.
        /// </summary>
        private void OCB_AuthoSetting_OnEditorClose(object sender, OCBrowser.EditorCloseEventArgs e)
        {
            switch (m_szFocusComponent)
            {
                case "Inp_UserName":
                    SetUserName();
                    break;
                case "Inp_UserPassword":
                    SetUserPassword();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// PageUp and PageDown over name pages, focusing row 1 of the new page. PageDown stops once
        /// the current page reaches the end: 10 rows, 20 names, page 2 gives 20 &gt;= 20.
        /// </summary>
        private void OCB_NameList_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Prior)
            {
                if (m_nNamePageIndex == 1) { return; }
                m_nNamePageIndex--;
                RefreshNameData(m_szEndUserNameList, 1);
            }

            if (e.KeyCode == Keys.Next)
            {
                if (m_nNamePageIndex * m_nNameGridRepeat >= m_szEndUserNameList.Count) { return; }
                m_nNamePageIndex++;
                RefreshNameData(m_szEndUserNameList, 1);
            }
        }

        /// <summary>
        /// Multi-user view only. Focus on a row holding m_szEditUserName does nothing, which also
        /// covers a row RefreshNameData has just loaded. Otherwise the border style moves from the
        /// old row to the new one, the rights page resets to 1, and that user's rights are drawn.
        /// </summary>
        private void OCB_NameList_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            if (m_ShowType == EShowType.MutliUser)
            {
                if (m_szEditUserName == m_ocbNameList.ComponentProperty[m_szFocusComponent + ".Value"]) { return; }
                int nStart = m_szFocusComponent.IndexOf("[");
                int nNewIndex = Num.FastIntParse(m_szFocusComponent.Substring(nStart + 1, m_szFocusComponent.Length - nStart - 2));
                m_ocbNameList.ComponentProperty["NameGrid.Inp_Name[" + m_nNameGridIndex + "].BorderStyle"] = "1";
                m_nNameGridIndex = nNewIndex;
                m_ocbNameList.ComponentProperty[m_szFocusComponent + ".BorderStyle"] = "0";

                m_nAuthoPageIndex = 1;
                m_szEditUserName = m_ocbNameList.ComponentProperty[m_szFocusComponent + ".Value"];
                RefreshAuthoData(m_szEditUserName);
            }
        }

        /// <summary>
        /// Keeps the input-line value for SetUserName and SetUserPassword; it is blanked while the
        /// name list has focus, since names are not edited there.
        /// </summary>
        private void ProcessInputLine(string InputValue)
        {
            if (m_ocbNameList.Focused)
            {
                m_szInputLineValue = "";
                return;
            }

            m_szInputLineValue = InputValue;
        }
        #endregion
    }
}
