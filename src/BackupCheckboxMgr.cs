/*
 * Drives the backup item checkboxes on an OCBrowser page by writing and reading string component
 * properties named BackupItemGroup.<item>.Select, .Enabled or .Visible, with the values "True" or
 * "False". Each construction builds the item list from the EBackupItem values, so an item's list
 * index, its m_nOrder and its enum value all match. The select, enable, visibility and focus calls
 * push state to the page. UpdateItemList pulls the Select states back into the cached list.
 * GetCheckedList refreshes that cache itself, while isAnyItemsChecked and isItemChecked(int) only
 * see the last refresh.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Calleno.OpenCNC.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.BackupRestore;


namespace Calleno.MMICommon
{
    class BackupCheckboxMgr
    {

        /// <summary>
        /// Index into m_ItemsList of the item that last got focus through FocusNextItem or
        /// FocusFirstEnableItem. It is static, so all instances share it, and it starts at 0.
        /// </summary>
        static private                  int                                 m_nFocusIndex;
        /// <summary>
        /// Loop bound used by the per-item methods instead of m_ItemsList.Count. initialItemsList
        /// and UpdateItemNum set it, so it has to be refreshed whenever the list changes.
        /// </summary>
        static private int m_nItemsNum;
        /// <summary>
        /// Static, so each constructor call replaces the list seen by all instances with a freshly
        /// built one.
        /// </summary>
        static private List<m_CheckBoxProperty> m_ItemsList;
        private IBackupItemMgr m_BackupItemMgr;
        private BackupItemList m_BackupItemList;
       

        public BackupCheckboxMgr()
        {
            m_BackupItemList = new BackupItemList();
            m_BackupItemMgr = new BackupItemMgr(m_BackupItemList.GetBackupItemList());
            m_ItemsList = new List<m_CheckBoxProperty>();
            // The list was created on the line above and is empty here, so initialItemsList always
            // runs and adds one entry per EBackupItem value.
            if (m_ItemsList.Count == 0)
            {
                initialItemsList();
            }
        }



        /// <summary>
        /// Marks the checkbox at list position ItemIndex as selected on the page. An index outside
        /// 0..m_nItemsNum-1 makes the List indexer in GetItemNamebyID throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void SelectItem(OCBrowser ocBrowser, int ItemIndex)
        {
            string szItemName = GetItemNamebyID(ItemIndex);
            string str = "BackupItemGroup." + szItemName + ".Select";
            ocBrowser.ComponentProperty[str] = "True";
        }


        public void UnSelectItem(OCBrowser ocBrowser, int ItemIndex)
        {
            string szItemName = GetItemNamebyID(ItemIndex);
            string str = "BackupItemGroup." + szItemName + ".Select";
            ocBrowser.ComponentProperty[str] = "False";
        }

        /// <summary>
        /// CallenoBackup and SelectAll sit outside the indexed list, so they are only reached
        /// through these fixed names.
        /// </summary>
        public void SelectCallenoBackUp(OCBrowser ocBrowser)
        {
            string str = "BackupItemGroup." + "CallenoBackup" + ".Select";
            ocBrowser.ComponentProperty[str] = "True";
        }

        public void UnSelectCallenoBackUp(OCBrowser ocBrowser)
        {
            string str = "BackupItemGroup." + "CallenoBackup" + ".Select";
            ocBrowser.ComponentProperty[str] = "False";
        }

        public void SelectAllMBItem(OCBrowser ocBrowser)
        {
            string str = "BackupItemGroup." + "SelectAll" + ".Select";
            ocBrowser.ComponentProperty[str] = "True";
        }

        /// <summary>
        /// Only the indexed items are cleared. The CallenoBackup and SelectAll boxes keep their
        /// state.
        /// </summary>
        public void UnSelectAllMBItem(OCBrowser ocBrowser)
        {
            string str = "";
            for (int nItemID = 0; nItemID < m_nItemsNum; nItemID++)
            {
                str = "BackupItemGroup." + m_ItemsList[nItemID].m_szParmName + ".Select";
                ocBrowser.ComponentProperty[str] = "False";
            }
        }

        /// <summary>
        /// Toggles the Select property of whatever component the browser reports as focused, which
        /// need not be a list item. Any value other than "True", including an empty string, flips
        /// to "True".
        /// </summary>
        public void SwitchFocusedItem(OCBrowser ocBrowser)
        {
            string szFieldName = ocBrowser.FocusName;
            string szSelectProperty = szFieldName + ".Select";
            if (ocBrowser.ComponentProperty[szSelectProperty] == "True")
            {
                ocBrowser.ComponentProperty[szSelectProperty] = "False";
            }
            else
            {
                ocBrowser.ComponentProperty[szSelectProperty] = "True";
            }
        }

        public void EnableItem(OCBrowser ocBrowser, int ItemIndex)
        {
            string szItemName = GetItemNamebyID(ItemIndex);
            string str = "BackupItemGroup." + szItemName + ".Enabled";
            ocBrowser.ComponentProperty[str] = "True";
        }

        public void DisableItem(OCBrowser ocBrowser, int ItemIndex)
        {
            string szItemName = GetItemNamebyID(ItemIndex);
            string str = "BackupItemGroup." + szItemName + ".Enabled";
            ocBrowser.ComponentProperty[str] = "False";
        }

        public void InvisibleItem(OCBrowser ocBrowser, int ItemIndex)
        {
            string szItemName = GetItemNamebyID(ItemIndex);
            string str = "BackupItemGroup." + szItemName + ".Visible" ;
            ocBrowser.ComponentProperty[str] = "False";
        }

        public void EnableAllItem(OCBrowser ocBrowser)
        {
            string str;
            for (int nItemID = 0; nItemID < m_nItemsNum; nItemID++)
            {
                str = "BackupItemGroup." + m_ItemsList[nItemID].m_szParmName + ".Enabled";
                ocBrowser.ComponentProperty[str] = "True";
            }

            str = "BackupItemGroup." + "CallenoBackup" + ".Enabled";
            ocBrowser.ComponentProperty[str] = "True";

            str = "BackupItemGroup." + "SelectAll" + ".Enabled";
            ocBrowser.ComponentProperty[str] = "True";
        }

        /// <summary>
        /// Goes through DisableItem for each list item, whereas EnableAllItem writes the properties
        /// inline. Both also cover the CallenoBackup and SelectAll boxes.
        /// </summary>
        public void DisableAllItem(OCBrowser ocBrowser)
        {
            for (int nItemID = 0; nItemID < m_nItemsNum; nItemID++)
            {
                DisableItem(ocBrowser, nItemID);
            }
            string str = "BackupItemGroup." + "CallenoBackup" + ".Enabled";
            ocBrowser.ComponentProperty[str] = "False";

            str = "BackupItemGroup." + "SelectAll" + ".Enabled";
            ocBrowser.ComponentProperty[str] = "False";
        }

        public void InVisbleAllItem(OCBrowser ocBrowser)
        {
            for (int nItemID = 0; nItemID < m_nItemsNum; nItemID++)
            {
                InvisibleItem(ocBrowser, nItemID);
            }
            string str = "BackupItemGroup." + "CallenoBackup" + ".Visible";
            ocBrowser.ComponentProperty[str] = "False";

            str = "BackupItemGroup." + "SelectAll" + ".Visible";
            ocBrowser.ComponentProperty[str] = "False";
        }

        public void EnableSelectAllBtn(OCBrowser ocBrowser)
        {
            string str;
            str = "BackupItemGroup." + "SelectAll" + ".Enabled";
            ocBrowser.ComponentProperty[str] = "True";
        }

        public void DisableSelectAllBtn(OCBrowser ocBrowser)
        {
            string str;
            str = "BackupItemGroup." + "SelectAll" + ".Enabled";
            ocBrowser.ComponentProperty[str] = "False";
        }

        public void EnableCallenoBackUp(OCBrowser ocBrowser)
        {
            string str;
            str = "BackupItemGroup." + "CallenoBackup" + ".Enabled";
            ocBrowser.ComponentProperty[str] = "True";
        }

        public void DisableCallenoBackUp(OCBrowser ocBrowser)
        {
            string str;
            str = "BackupItemGroup." + "CallenoBackup" + ".Enabled";
            ocBrowser.ComponentProperty[str] = "False";
        }

        /// <summary>
        /// Copies each item's Select property from the page into m_isChecked. An empty string is
        /// read as "False". Text other than True or False (case-insensitive) makes
        /// Convert.ToBoolean throw FormatException. Writing through m_nOrder hits the same entry as
        /// nItemID, because initialItemsList sets each order equal to its position.
        /// </summary>
        public void UpdateItemList(OCBrowser ocBrowser)
        {
            string str;
            int nItemOrder;
            for (int nItemID = 0; nItemID < m_nItemsNum; nItemID++)
            {
                m_CheckBoxProperty signalItem = m_ItemsList[nItemID];
                nItemOrder = signalItem.m_nOrder;
                str = "BackupItemGroup." + signalItem.m_szParmName + ".Select";
                string szChecked = ocBrowser.ComponentProperty[str];
                if (szChecked.Length == 0)
                    szChecked = "False";
                bool check = Convert.ToBoolean(szChecked);
                m_ItemsList[nItemOrder].m_isChecked = check;
            }
        }

        /// <summary>
        /// Moves focus to the next enabled item after m_nFocusIndex, wrapping around and skipping
        /// the current item. With 5 items and focus at 3, the candidates are 4, 0, 1 and 2 in that
        /// order. If none has Enabled equal to "True", focus and m_nFocusIndex stay unchanged. With
        /// fewer than two items the loop never runs, so the modulo never divides by zero.
        /// </summary>
        public void FocusNextItem(OCBrowser ocBrowser)
        {
            for (int itemIndex = 1; itemIndex < m_nItemsNum; itemIndex++)
            {
                int nItemID = (m_nFocusIndex + itemIndex ) % m_nItemsNum;

                string szItemName = GetItemNamebyID(nItemID);
                string szItemEnabled = ocBrowser.ComponentProperty["BackupItemGroup." + szItemName + ".Enabled"];
                if (szItemEnabled == "True")
                {
                    ocBrowser.SetFocusTo("BackupItemGroup." + szItemName);
                    m_nFocusIndex = nItemID;
                    break;
                }
            }
        }

        /// <summary>
        /// Scans from index 0 and focuses the first item whose Enabled property is exactly "True".
        /// It records that item in m_nFocusIndex so FocusNextItem continues from there. If no item
        /// is enabled, nothing changes.
        /// </summary>
        public void FocusFirstEnableItem(OCBrowser ocBrowser)
        {
            for (int itemIndex = 0; itemIndex < m_nItemsNum; itemIndex++)
            {
                string szItemName = GetItemNamebyID(itemIndex);
                string szItemEnabled = ocBrowser.ComponentProperty["BackupItemGroup." + szItemName + ".Enabled"];
                if (szItemEnabled == "True")
                {
                    ocBrowser.SetFocusTo("BackupItemGroup." + szItemName);
                    m_nFocusIndex = itemIndex;
                    break;
                }
            }
        }

        /// <summary>
        /// Refreshes the cache from the page first, then returns one flag per item in list order,
        /// so checkList[i] belongs to the item whose EBackupItem value is i.
        /// </summary>
        public bool[] GetCheckedList(OCBrowser ocBrowser)
        {
            UpdateItemList(ocBrowser);
            bool[] checkList = new bool[m_nItemsNum];
            for (int nCheckSta = 0; nCheckSta < m_ItemsList.Count; nCheckSta++)
            {
                m_CheckBoxProperty signalItem = m_ItemsList[nCheckSta];
                checkList[nCheckSta] = signalItem.m_isChecked;
            }

            
            return checkList;
        }

        public List<string> GetItemList()
        {
            List<String> itemList = new List<string>();
            for (int nItemID = 0; nItemID < m_nItemsNum; nItemID++)
            {
                itemList.Add(m_ItemsList[nItemID].m_szParmName);
            }
            return itemList;
        }

        public int GetItemsNum()
        {
            return m_nItemsNum;
        }

        public string GetItemNamebyID(int nItemID)
        {
            return m_ItemsList[nItemID].m_szParmName;
        }

        /// <summary>
        /// Reads only the cached flags, so the result reflects the last UpdateItemList or
        /// GetCheckedList call, not the page's current state.
        /// </summary>
        public bool isAnyItemsChecked()
        {
            for (int nCheckSta = 0; nCheckSta < m_nItemsNum; nCheckSta++)
            {
                m_CheckBoxProperty signalItem = m_ItemsList[nCheckSta];
                if (signalItem.m_isChecked == true)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A missing (null) property counts as unchecked. Any other value goes through
        /// Convert.ToBoolean, which throws FormatException for text other than True or False.
        /// </summary>
        public bool isSBSelected(OCBrowser ocBrowser)
        {
            string str = "BackupItemGroup." + "CallenoBackup" + ".Select";
            string s = ocBrowser.ComponentProperty[str];
            if (s == null)
            {
                s = "False";
            }
            bool check = Convert.ToBoolean(s);
            return check;
        }

        /// <summary>
        /// Reads the page directly and bypasses the cache. Convert.ToBoolean returns false for a
        /// null string and throws FormatException for text other than True or False.
        /// </summary>
        public bool isItemChecked(OCBrowser ocBrowser, string szItemName)
        {
            string str = "BackupItemGroup." + szItemName + ".Select";
            string s = ocBrowser.ComponentProperty[str];
            bool check = Convert.ToBoolean(s);
            return check;
        }

        /// <summary>
        /// Returns the cached flag from the last refresh, not the page's live state.
        /// </summary>
        public bool isItemChecked(int nItemID)
        {
            return m_ItemsList[nItemID].m_isChecked;
        }

        private void initialItemsList()
        {
            // The list holds one item per EBackupItem value, named from it.
            for (int nOrder = 0; nOrder < (int)EBackupItem.Count; nOrder++)
            {
                // The enum name becomes the component name, so each checkbox is addressed on the
                // page as BackupItemGroup.<EBackupItem name>.
                string szParmName = ((EBackupItem)nOrder).ToString();
                m_ItemsList.Add(new m_CheckBoxProperty(nOrder, szParmName, false));

            }
            m_nItemsNum = m_ItemsList.Count;
        }

        /// <summary>
        /// Resyncs the loop bound with the list, since the per-item loops stop at m_nItemsNum
        /// rather than at Count.
        /// </summary>
        private void UpdateItemNum()
        {
            m_nItemsNum = m_ItemsList.Count;
        }

        /// <summary>
        /// Throws a plain Exception carrying the given message; it tests no condition itself.
        /// </summary>
        private void ASSERT(string str)
        {
            throw new Exception(str);
        }

        /// <summary>
        /// Per-item record. m_nOrder is the item's EBackupItem value and list position,
        /// m_szParmName is its component name under BackupItemGroup, and m_isChecked holds the
        /// Select state from the last UpdateItemList.
        /// </summary>
        private class m_CheckBoxProperty
        {
            public m_CheckBoxProperty(int nOrder, string szParmName, bool isChecked)
            {
                m_nOrder = nOrder;
                m_szParmName = szParmName;
                m_isChecked = isChecked;
            }
            public int m_nOrder;
            public string m_szParmName;
            public bool m_isChecked;
        }
    }
}
