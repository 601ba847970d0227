/*
 * Lets the user choose which screen each of the main menu's F6, F7 and F8 favourite buttons opens.
 * On_Init builds the browser page, fills its item slots from FavorInfo and takes the shared
 * setting list from MMIConfig. Each F-key action records which button is being edited, switches to
 * this screen and shows the current choice. SelectFavorItem then writes the focused item's name to
 * configuration under "Favorite/main-N" and updates the entry in memory. The page refreshes only
 * while the screen is shown.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    class Scr_MyFavorite : ScreenBase
    {
        /// <summary>
        /// Number of item slots on the page, slot 0 included.
        /// </summary>
        const int MAX_NUMBER = 28;

        private List<FavorInfo.BtnInfo> m_settingList;
        private OCBrowser m_ocbFavorSet;
        /// <summary>
        /// Button number written into the config path (6, 7 or 8); m_nBtnArrayIndex is the matching
        /// position, 0 to 2, in m_settingList.
        /// </summary>
        private int m_nBtnIndex;
        private int m_nBtnArrayIndex;

        public Scr_MyFavorite()
        {
            CreateScreen();
        }
        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            m_ocbFavorSet.UnRegisterPageUpdateInfo();
            m_ocbFavorSet.RefreshEnabled = false;
        }

        #region User defined function 
        protected internal override void SetChildFocus()
        {
            m_ocbFavorSet.Focus();
        }
        #endregion
        protected override void On_Init()
        {
            m_ocbFavorSet = new OCBrowser();
            m_ocbFavorSet.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbFavorSet.Size = ReLayout.Size(800, 470);
            m_ocbFavorSet.Location = new Point(0, 0);

            m_ocbFavorSet.RefreshEnabled = false;
            m_ocbFavorSet.Visible = true;
            Controls.Add(m_ocbFavorSet);

            m_ocbFavorSet.LoadPage(Paths.Res.RePath("Screen\\MyFavorite\\Brw_MyFavorite_Main.xml"), true);

            FillItemsName();

            // Taken after the page is filled; On_Show and the F-key handlers index it, so it must
            // hold at least three entries.
            m_settingList = MMIConfig.FavorSetting;
        }

        protected override void On_Show()
        {
            // Before any F-key action m_nBtnArrayIndex is 0, so the first entry is shown.
            if (Str.Equ(m_settingList[m_nBtnArrayIndex].szFenu, "main", true))
            {
                m_ocbFavorSet.ComponentProperty["lbl_SelItem.Caption"] = m_settingList[m_nBtnArrayIndex].szTitle;
            }

            m_ocbFavorSet.RegisterPageUpdateInfo();
            m_ocbFavorSet.RefreshEnabled = true;
        }

        private void CreateScreen()
        {
            ScreenName = "MyFavorite";
            m_szHelpFile = ScreenName;

            AddAction("mainF6FavorSet", new DoActionHandler(MainF6FavorSet));
            AddAction("mainF7FavorSet", new DoActionHandler(MainF7FavorSet));
            AddAction("mainF8FavorSet", new DoActionHandler(MainF8FavorSet));

            AddAction("SelFavorItem", new DoActionHandler(SelectFavorItem));
        }
        /// <summary>
        /// Slot 0 is always the empty choice named "nullSet". List entry 0 is not used, so slot k
        /// shows entry k.
        /// </summary>
        private void FillItemsName()
        {
            List<FavorInfo.ItemInfo> itemInfoList = FavorInfo.GetFavorItemList();

            m_ocbFavorSet.ComponentProperty["inp_item[0].Value"]
                = ResMap.Lookup("Browser::FavoriteItem::null");
            m_ocbFavorSet.ComponentProperty["inp_item[0].Name"] = "nullSet";

            int nMaxItemIndex = Math.Min(itemInfoList.Count, MAX_NUMBER);
            for (int iicIndex = 1; iicIndex < nMaxItemIndex; ++iicIndex)
            {
                // Renaming the slot to the item's button name first lets its value be set under
                // that name, and later lets SelectFavorItem read the choice through FocusName.
                m_ocbFavorSet.ComponentProperty["inp_item[" + iicIndex.ToString() + "].Name"]
                    = itemInfoList[iicIndex].btnName;
                m_ocbFavorSet.ComponentProperty[itemInfoList[iicIndex].btnName + ".Value"]
                    = itemInfoList[iicIndex].title;
            }

            // Example: 10 items fill slots 1 to 9 and hide 10 to 27; an empty list hides 1 to 27.
            for (int iicIndex = Math.Max(1, nMaxItemIndex); iicIndex < MAX_NUMBER; ++iicIndex)
            {
                m_ocbFavorSet.ComponentProperty["inp_item[" + iicIndex.ToString() + "].visible"]
                    = "false";
            }
        }

        private void SelectFavorItem(object sender, EventArgs e)
        {
            string szSelectItem =
                m_ocbFavorSet.ComponentProperty[m_ocbFavorSet.FocusName + ".Value"];

            m_ocbFavorSet.ComponentProperty["lbl_SelItem.Caption"] = szSelectItem;

            // Choosing the empty slot stores an empty value, which clears the button's favourite.
            if (Str.Equ(m_ocbFavorSet.FocusName, "nullSet", true))
            {
                MMIConfig.ModifyNodeInfo("Favorite/main-" + m_nBtnIndex.ToString(), "");
            }
            else
            {
                MMIConfig.ModifyNodeInfo("Favorite/main-" + m_nBtnIndex.ToString(), m_ocbFavorSet.FocusName);
            }

            // Keeps the cached list in step with the stored configuration without reloading it.
            m_settingList[m_nBtnArrayIndex].szTitle = szSelectItem;
            m_settingList[m_nBtnArrayIndex].szVal = m_ocbFavorSet.FocusName;
        }

        private void MainF6FavorSet(object sender, EventArgs e)
        {
            m_nBtnIndex = 6; m_nBtnArrayIndex = 0;
            // The labels are set after the switch, on the page already loaded in On_Init.
            RaiseSwitchScreen();

            m_ocbFavorSet.ComponentProperty["lbl_btnIndex.Caption"] = m_nBtnIndex.ToString();
            m_ocbFavorSet.ComponentProperty["lbl_SelItem.Caption"] = m_settingList[m_nBtnArrayIndex].szTitle;
        }
        private void MainF7FavorSet(object sender, EventArgs e)
        {
            m_nBtnIndex = 7; m_nBtnArrayIndex = 1;
            RaiseSwitchScreen();

            m_ocbFavorSet.ComponentProperty["lbl_btnIndex.Caption"] = m_nBtnIndex.ToString();
            m_ocbFavorSet.ComponentProperty["lbl_SelItem.Caption"] = m_settingList[m_nBtnArrayIndex].szTitle;
        }
        private void MainF8FavorSet(object sender, EventArgs e)
        {
            m_nBtnIndex = 8; m_nBtnArrayIndex = 2;
            RaiseSwitchScreen();

            m_ocbFavorSet.ComponentProperty["lbl_btnIndex.Caption"] = m_nBtnIndex.ToString();
            m_ocbFavorSet.ComponentProperty["lbl_SelItem.Caption"] = m_settingList[m_nBtnArrayIndex].szTitle;
        }
    }
}
