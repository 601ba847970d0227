/*
 * Shows configuration entries as an editable list in a browser control, ten rows to a page, and
 * writes edits back through MMIConfig. On init it copies MMIConfig.NodeInfo into m_NodeList,
 * leaving out paths under the hidden prefixes, then loads the page layout and fills the rows. A
 * focus change reads the row number from the component name. That row and the current page give
 * m_nFocusedItemIndex, which edits, default restores and hint lookups all use to index m_NodeList.
 * Inline edits and input-box edits both go through ModifyNodeValue, which saves the value,
 * refreshes the one cached entry and redraws that row.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    class Scr_MMIConfig : ScreenBase
    {
        #region Define

        /// <summary>
        /// Rows per page; the browser grid components are numbered from 1 up to this count, and the
        /// page and index arithmetic depends on it.
        /// </summary>
        private const int m_nROWS_InThisScreen = 10;

        #endregion

        #region Member Var
            
        private OCBrowser m_ocbMMIConfig;
        /// <summary>
        /// One-based row on the current page, parsed from the focused component's bracketed index;
        /// it falls back to 1 when parsing fails.
        /// </summary>
        private int m_nFocusRow = 1;
        private string m_szFocusedComponent;
        
        private int m_nCurrentPage = 1; //Start from 1
        /// <summary>
        /// Row that held focus before the latest focus change, kept so ChangedFocusColor can
        /// restore its normal colors.
        /// </summary>
        private int m_nOldRow;
        /// <summary>
        /// Recomputed by UpdatePage; the page keys compare against it, so UpdatePage must have run
        /// before they are handled.
        /// </summary>
        private int m_nTotalPage;
        /// <summary>
        /// Zero-based position in m_NodeList of the focused row, recomputed whenever the page or
        /// the row changes.
        /// </summary>
        private int m_nFocusedItemIndex;


        /// <summary>
        /// Filtered copy of MMIConfig.NodeInfo; single entries are replaced after edits, and the
        /// whole list is rebuilt on init and on restoring all defaults.
        /// </summary>
        private List<MMIConfig.TNodeInfo> m_NodeList = new List<MMIConfig.TNodeInfo>();

        #endregion

        #region Constructor/Destructor

        public Scr_MMIConfig()            
        {
            CreateScreen();
        }

        #endregion

        #region Event
        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            // Undoes what On_Show registers, so the browser stops refreshing while the screen is
            // hidden.
            m_ocbMMIConfig.UnRegisterPageUpdateInfo();
            m_ocbMMIConfig.RefreshEnabled = false;
        }

        protected internal override void On_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                default:
                    break;
                // Change page
                case Keys.Prior:
                    // Paging wraps around: with 23 entries there are 3 pages, so PageUp on page 1
                    // goes to page 3 and PageDown on page 3 goes to page 1.
                    if (m_nCurrentPage == 1)
                    {
                        m_nCurrentPage = m_nTotalPage;
                    }
                    else
                    {
                        m_nCurrentPage--;
                    }
                    // The focused row number is kept across the page change, so the index is
                    // recomputed before redrawing. Row 5 on page 3 of 23 entries would give index
                    // 24, past the list.
                    ChangeFocusedItemIndex();
                    UpdatePage();
                    break;
                case Keys.Next:
                    if (m_nCurrentPage == m_nTotalPage)
                    {
                        m_nCurrentPage = 1;
                    }
                    else
                    {
                        m_nCurrentPage++;
                    }
                    ChangeFocusedItemIndex();
                    UpdatePage();
                    break;
            }
        }

        protected internal override void SetChildFocus()
        {
            m_ocbMMIConfig.Focus();
        }

        #endregion

        #region Overrides

        protected override void On_Init()
        {
            // The node list is built before UpdatePage, which reads it, and the handlers are
            // attached before LoadPage.
            m_ocbMMIConfig = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbMMIConfig);
            #region Common Setting
            m_ocbMMIConfig.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbMMIConfig.Location = new Point(0, 0);
            m_ocbMMIConfig.Size = new Size(Width, Height);
            m_ocbMMIConfig.BorderStyle = BorderStyle.None;
            m_ocbMMIConfig.RefreshEnabled = true;
            #endregion Common Setting


            ConstructVisibleNodeList();
            m_ocbMMIConfig.OnFocusChanged += OCB_MMIConfig_OnFocusChanged;
            m_ocbMMIConfig.OnEditorClose += OCB_MMIConfig_OnEditorClose;
            m_ocbMMIConfig.LoadPage(Paths.Res.RePath("Screen\\MMIConfig\\Brw_MMIConfig_Main.xml"), true);
            UpdatePage();
        }

        protected override void On_Show()
        {
            m_ocbMMIConfig.RegisterPageUpdateInfo();
            m_ocbMMIConfig.RefreshEnabled = true;
            UpdatePage();
        }

        #endregion

        #region Func

        private void CreateScreen()
        {
            ScreenName = "MMIConfig";
            m_szHelpFile = ScreenName;

            // Each handler is registered under a string name, and each name matches its method
            // name.
            AddAction("DoModifyValue", DoModifyValue);
            AddAction("DoSetMakerDefault", DoSetMakerDefault);
            AddAction("DoSetMakerDefaultAll", DoSetMakerDefaultAll);
            AddAction("DoSetMMIConfig", DoSetMMIConfig);
        }

        private void DoSetMMIConfig(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
        }

        private void DoModifyValue(object sender, EventArgs e)
        {
            // The box is prefilled with the focused entry's current value in upper case; an empty
            // answer leaves the entry unchanged.
            if (InputBox.Show(
                ResMap.Lookup("MMI::Parameter::InputNewValue"),
                ResMap.Lookup("MMI::Parameter::MMITitle"),
                m_NodeList[m_nFocusedItemIndex].szValue.ToUpper()
                ) == DialogResult.OK)
            {
                if (InputBox.InputValue.Length != 0)
                {
                    ModifyNodeValue(InputBox.InputValue);
                }
            }
        }

        private void DoSetMakerDefault(object sender, EventArgs e)
        {
            string szPPath = "";
            if (ShowMessageBox.Show(
                ResMap.Lookup("MMI::Parameter::SureToSetDefault"),
                ResMap.Lookup("MMI::Parameter::MMITitle"),
                Frm_MMIMessageBox.InputButton.OKCancel
                ) != DialogResult.OK)
            {
                return;
            }
            // Without the custom file there is nothing to remove, so the entry keeps its value.
            if (!System.IO.File.Exists(MMIConfig.CustomCofigFilePath))
            {
                return;
            }
            // The focused entry's node is removed from the custom file and its value is read back
            // from the files. That value is then written through ModifyNodeValue, so the cache,
            // the row and the bottom label all show it.
            szPPath = m_NodeList[m_nFocusedItemIndex].szPpath;
            MMIConfig.DeleteNode(
                MMIConfig.CustomCofigFilePath,
                szPPath
                );
            string szValue = MMIConfig.GetSingleNodeInfoFromFiles(szPPath).szValue;
            ModifyNodeValue(szValue);
            UpdatePage();
        }

        private void DoSetMakerDefaultAll(object sender, EventArgs e)
        {
            if (ShowMessageBox.Show(
                ResMap.Lookup("MMI::Parameter::SureToSetDefaultAll"),
                ResMap.Lookup("MMI::Parameter::MMITitle"),
                Frm_MMIMessageBox.InputButton.OKCancel
                ) != DialogResult.OK)
            {
                return;
            }
            if (!System.IO.File.Exists(MMIConfig.CustomCofigFilePath))
            {
                return;
            }    
            // Removes the whole "MMIConfig" node from the custom file and restores MMIConfig's
            // defaults. The list is then rebuilt, because any entry may have changed; the current
            // page and focused row are kept.
            MMIConfig.DeleteNode(
                MMIConfig.CustomCofigFilePath,
                "MMIConfig"
                );
            MMIConfig.RestoreToDefault();
            ConstructVisibleNodeList();
            UpdatePage();
        }


        void OCB_MMIConfig_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            // Update focused item
            m_szFocusedComponent = e.ComponentName;
            m_nOldRow = m_nFocusRow;
            try
            {
                // For a name such as "MMIGrid.Inp_Value[3]", nStart points just past '[' and nEnd
                // at the last ']', so the substring is "3". A name without brackets or with a
                // non-numeric index throws and lands in the catch, which sets row 1.
                int nStart = m_szFocusedComponent.IndexOf("[") + 1;
                int nEnd = m_szFocusedComponent.LastIndexOf("]");
                m_nFocusRow = Convert.ToInt32(m_szFocusedComponent.Substring(nStart, nEnd - nStart));
            }
            catch
            {
                m_nFocusRow = 1;
            }

            // The index is updated first because ShowInputHint reads it, and the colors need both
            // the old and the new row.
            ChangeFocusedItemIndex();
            ChangedFocusColor();

            // Update information at the bottom
            m_ocbMMIConfig.ComponentProperty["lbl_FocusedItemValue.Caption"] =
                ResMap.Lookup("Browser::SetMMIConfig::Caption::lbl_value::value")
                + " : "
                + m_ocbMMIConfig.ComponentValue["MMIGrid.Inp_Value[" + m_nFocusRow + "]"].ToString();
            ShowInputHint();
        }

        void OCB_MMIConfig_OnEditorClose(object sender, OCBrowser.EditorCloseEventArgs e)
        {
            // The edited cell's text is read back and trimmed; a blank result is not saved.
            string newValue = m_ocbMMIConfig.ComponentValue["MMIGrid.Inp_Value[" + m_nFocusRow + "]"].ToString().Trim();
            if (newValue.Length != 0)
            {
                ModifyNodeValue(newValue);
            }
        }

        private void UpdatePage()
        {
            // Update Page No.
            m_nTotalPage = (m_NodeList.Count - 1) / m_nROWS_InThisScreen + 1;
            m_ocbMMIConfig.ComponentProperty["lbl_PageNo.Caption"] =
                m_nCurrentPage.ToString() + " / " + m_nTotalPage.ToString();

            // Update title & value of each item 
            for (int i = 0; i < m_nROWS_InThisScreen; i++)
            {
                // One-based position in the whole list; on page 2, row 3 gives 3+10 = 13, which
                // reads m_NodeList[12]. Rows past the end of the list are hidden.
                int nIndex = i + 1 + (m_nCurrentPage - 1) * m_nROWS_InThisScreen;
                if (nIndex <= m_NodeList.Count)
                {
                    // Label's text
                    m_ocbMMIConfig.ComponentProperty["MMIGrid.Lab_Item[" + (i + 1) + "].Visible"] = "true";
                    m_ocbMMIConfig.ComponentProperty["MMIGrid.Inp_Value[" + (i + 1) + "].Visible"] = "true";
                    m_ocbMMIConfig.ComponentProperty["MMIGrid.Lab_Item[" + (i + 1) + "].Caption"] =
                        "STR::" + m_NodeList[nIndex - 1].szPpath;
                    // An empty stored value is shown as the localized system-default caption
                    // instead of a blank cell.
                    if (m_NodeList[nIndex - 1].szValue == "")
                    {
                        m_ocbMMIConfig.ComponentValue["MMIGrid.Inp_Value[" + (i + 1) + "]"] =
                            ResMap.Lookup("Browser::SetMMIConfig::Caption::SystemDefault");
                    }
                    else
                    {
                        m_ocbMMIConfig.ComponentValue["MMIGrid.Inp_Value[" + (i + 1) + "]"] =
                            m_NodeList[nIndex - 1].szValue.ToUpper();
                    }
                }
                else
                {
                    m_ocbMMIConfig.ComponentProperty["MMIGrid.Lab_Item[" + (i + 1) + "].Visible"] = "false";
                    m_ocbMMIConfig.ComponentProperty["MMIGrid.Inp_Value[" + (i + 1) + "].Visible"] = "false";
                }
            }

            // Update information at the bottom
            m_ocbMMIConfig.ComponentProperty["lbl_FocusedItemValue.Caption"] =
                ResMap.Lookup("Browser::SetMMIConfig::Caption::lbl_value::value")
                + " : "
                + m_ocbMMIConfig.ComponentValue["MMIGrid.Inp_Value[" + m_nFocusRow + "]"].ToString();
            ShowInputHint();
        }

        private void ModifyNodeValue(string szNewValue)
        {
            // Modify & Save file
            MMIConfig.ModifyNodeInfo(m_NodeList[m_nFocusedItemIndex].szPpath, szNewValue);

            // Update node list
            UpdateNodeList();

            m_ocbMMIConfig.ComponentValue["MMIGrid.Inp_Value[" + m_nFocusRow + "]"] =
                m_NodeList[m_nFocusedItemIndex].szValue.ToUpper();

            // Update information at the bottom
            m_ocbMMIConfig.ComponentProperty["lbl_FocusedItemValue.Caption"] =
                ResMap.Lookup("Browser::SetMMIConfig::Caption::lbl_value::value")
                + " : "
                + m_ocbMMIConfig.ComponentValue["MMIGrid.Inp_Value[" + m_nFocusRow + "]"].ToString();
        }

        /// <summary>
        /// 改變被選取item的顏色
        /// </summary>
        private void ChangedFocusColor()
        {
            // Old Focus
            m_ocbMMIConfig.ComponentProperty["MMIGrid.Lab_Item[" + m_nOldRow + "].ForeColor"] = "255,255,0";
            // The row that lost focus goes back to yellow text on dark gray, and the newly focused
            // row gets the reverse colors.
            m_ocbMMIConfig.ComponentProperty["MMIGrid.Lab_Item[" + m_nOldRow + "].BackColor"] = "50,50,50";

            // Focused
            m_ocbMMIConfig.ComponentProperty["MMIGrid.Lab_Item[" + m_nFocusRow + "].ForeColor"] = "50,50,50";
            m_ocbMMIConfig.ComponentProperty["MMIGrid.Lab_Item[" + m_nFocusRow + "].BackColor"] = "255,255,0";
        }

        private void ShowInputHint()
        {
            // The hint resource key is the entry's path plus "::Hint"; an empty lookup result
            // clears the hint label.
            string szHint = ResMap.Lookup(m_NodeList[m_nFocusedItemIndex].szPpath + "::Hint");
            if (szHint.Length > 0)
            {
                m_ocbMMIConfig.ComponentProperty["lbl_FocusedItemHint.Caption"] =
                    ResMap.Lookup("Browser::SetMMIConfig::Caption::InputHint")
                    + " "
                    + szHint;
            }
            else
            {
                m_ocbMMIConfig.ComponentProperty["lbl_FocusedItemHint.Caption"] = "";
            }
        }

        private void ChangeFocusedItemIndex()
        {
            // Page 2, row 4 gives 10 + 4 - 1 = 13. When the result is past the end of the list,
            // focus is sent to the first row's input, and m_nFocusedItemIndex itself is left as
            // computed here.
            m_nFocusedItemIndex = (m_nCurrentPage - 1) * m_nROWS_InThisScreen + m_nFocusRow - 1;
            if (m_nFocusedItemIndex >= m_NodeList.Count)
            {
                m_ocbMMIConfig.SetFocusTo("MMIGrid.Inp_Value[1]");
            }
        }

        private void UpdateNodeList()
        {           
            // TNodeInfo is a struct, because it is filled field by field without new. The list
            // element is therefore replaced as a whole, since changing a copy read from the list
            // would not change the list.
            MMIConfig.TNodeInfo NodeInfo;
            NodeInfo.szPpath = m_NodeList[m_nFocusedItemIndex].szPpath;
            NodeInfo.szValue = m_NodeList[m_nFocusedItemIndex].szValue;

            // Takes the value of the first entry in MMIConfig.NodeInfo whose path matches under
            // Str.Equ. If no path matches, the old cached value is kept.
            for (int i = 0; i < MMIConfig.NodeInfo.Count; i++)
            {
                if (Calleno.MMICommon.Tools.Str.Equ(NodeInfo.szPpath, MMIConfig.NodeInfo[i].szPpath))
                {
                    NodeInfo.szValue = MMIConfig.NodeInfo[i].szValue;
                    break;
                }
            }
            m_NodeList[m_nFocusedItemIndex] = NodeInfo;
        }

        private void ConstructVisibleNodeList()
        {
            // Keeps the order of MMIConfig.NodeInfo. An entry is dropped when its path starts with
            // any hidden prefix, ignoring case, so "favorite/x" is hidden too.
            m_NodeList.Clear();
            List<string> Invisiblelist = GetInvisibleList();
            for (int i = 0; i < MMIConfig.NodeInfo.Count; i++)
            {
                string szPPath = MMIConfig.NodeInfo[i].szPpath;
                bool bIsVisible = true;
                for (int j = 0; j < Invisiblelist.Count; j++)
                {
                    if (szPPath.StartsWith(Invisiblelist[j], System.StringComparison.OrdinalIgnoreCase))
                    {
                        bIsVisible = false;
                        break;
                    }
                }
                if (bIsVisible)
                {
                    m_NodeList.Add(MMIConfig.NodeInfo[i]);
                }
            }
        }
        private List<string> GetInvisibleList()
        {
            // Each prefix ends in '/', so it matches only paths inside that group, not sibling
            // paths that merely begin with the same word.
            return new List<string>{
                "Favorite/",
                "WindowStretch/",
            };
        }
        #endregion
    }
}
