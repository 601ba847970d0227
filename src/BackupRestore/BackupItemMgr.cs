/*
 * Runs backup and restore over items kept in a dictionary keyed by index, where position i of each
 * bool array selects the item with key i. Backup copies each selected item and appends its staged
 * size to an info string. Restore copies selected items out of an extracted zip. Size queries add
 * up item sizes on the controller or read them from the zip through the Backup helpers.
 */
using System;
using System.Collections.Generic;

namespace Calleno.MMICommon.BackupRestore
{
    class BackupItemMgr : IBackupItemMgr
    {

        Dictionary<int, IBackupItem> m_BackupItemObjList = new Dictionary<int, IBackupItem>();
        public BackupItemMgr(Dictionary<int, IBackupItem> BackupList)
        {
            // Keeps the caller's dictionary, not a copy, so later changes to it are seen here.
            m_BackupItemObjList = BackupList;
        }

        public void CopyCNCDataTo(bool[] bEnumArray, string szDesDir,ref string szCopySizeInfo)
        {
            if (bEnumArray == null)
                return;
            for (int i = 0; i < bEnumArray.Length; i++)
            {
                if (bEnumArray[i] == true)
                {
                    // A true entry whose index has no key in the dictionary throws
                    // KeyNotFoundException.
                    bool result = m_BackupItemObjList[i].CopyCNCDataTo(szDesDir);

                    if (result == true)
                    {
                        string szItemName = m_BackupItemObjList[i].GetItemName();
                        ulong size = Backup.GetItemSizeInTmpBackupDir(szItemName, szDesDir);
                        // Adds one "#NAME=size" segment per successful item: item "Registry" with
                        // 2048 bytes appends "#REGISTRY=2048".
                        szCopySizeInfo += "#" + szItemName.ToUpper() + "="+ size.ToString();
                    }
                }
            }
        }

        public void CopyZipDataTo(bool[] bEnumArray, string szSrcDir, string szDesPath)
        {
            if (bEnumArray == null)
                return;
            for (int i = 0; i < bEnumArray.Length; i++)
            {
                if (bEnumArray[i] == true)
                {
                    m_BackupItemObjList[i].CopyZipDataTo(szSrcDir, szDesPath);
                }
            }
        }

		
        public ulong GetBackupNeedSize(bool[] bEnumArray)
        {
            if (bEnumArray == null)
                return 0;
            ulong Outsize = 0;
            for (int i = 0; i < bEnumArray.Length; i++)
            {
                if (bEnumArray[i] == true)
                {
                    List<PathPair> pathPairList = m_BackupItemObjList[i].GetPathList();
                    Outsize += Backup.GetItemSizeInCnc(pathPairList);
                }
            }
            return Outsize;
        }

        public ulong GetRestoreNeedSize(bool[] bEnumArray, string szZipFilePath)
        {
            // A null array returns 0 without reaching the size helper, but an array with no true
            // entries still calls it with an empty list.
            List<string> itemNameList = new List<string>();
            if (bEnumArray == null)
                return 0;
            for (int i = 0; i < bEnumArray.Length; i++)
            {
                if (bEnumArray[i] == true)
                {
                    string szItemName = m_BackupItemObjList[i].GetItemName();
                    itemNameList.Add(szItemName);
                }
            }

            return Backup.GetItemSizeInZip(itemNameList, szZipFilePath);

        }


        public string GetZipFileComment(string szFullFilePath) 
        {
            string szOutResult = "";
            szOutResult = Calleno.MMICommon.Tools.ZipFunc.GetComment(szFullFilePath);
            // Cuts off everything from the first '#', so "Daily#REGISTRY=2048" gives "Daily"; a
            // comment without '#' is returned whole.
            if(szOutResult.ToUpper().IndexOf("#") > -1)
            {
                szOutResult = szOutResult.Substring(0, szOutResult.ToUpper().IndexOf("#"));
            }

            return szOutResult;
        }

        public bool[] GetZipDirBoolArray(string szFullFilePath)
        {
            List<string> itemNameList = new List<string>();

            //Get all item dir
            for (int i = 0; i < m_BackupItemObjList.Count; i++)
            {
                string szItemName = m_BackupItemObjList[i].GetItemName();
                itemNameList.Add(szItemName);
            }

            return Backup.isExistInZip(itemNameList, szFullFilePath);
        }

        /// <summary>
        /// Reads one item per entry of bList, so the dictionary must have at least as many entries
        /// or this throws.
        /// </summary>
        public List<string> GetRestoreItemDirList(bool[] bList)
        {
            List<string> itmeNameList = new List<string>();
            // A null bList throws here, while the other methods return early on null.
            for (int i = 0; i < bList.Length; i++)
            {
                string szItemName = m_BackupItemObjList[i].GetItemName();
                if (bList[i] == true)
                {
                    itmeNameList.Add(szItemName);
                }
            }
            return itmeNameList;
        }

        public string GetItemName(int Index)
        {
            return m_BackupItemObjList[Index].GetItemName();
        }

    }
}
