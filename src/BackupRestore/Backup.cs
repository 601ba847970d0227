/*
 * Answers size and presence questions for backup items in three places: the CNC paths, a backup
 * zip, and the directory given as szUnZipDir. Both zip queries read the zip's folder list from
 * ZipBox.fetchZipDirList and match its entry names against the requested item names with Str.Equ.
 * A null or empty folder list counts as nothing found. The methods keep no state and can be called
 * in any order.
 */
namespace Calleno.MMICommon.BackupRestore
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Calleno.MMICommon.Tools;

    class Backup
    {
        public static bool[] isExistInZip(List<string> szDirNameList, string szZipFilePath)
        {
            // One slot per requested name, in the same order. A slot stays false unless a zip
            // folder matches that name.
            bool[] ItemExist = new bool[szDirNameList.Count];
            System.Array.Clear(ItemExist, 0, szDirNameList.Count);
            List<ZipBox.FolderSizeInfo> FolderList = ZipBox.fetchZipDirList(szZipFilePath);
            if (FolderList == null || FolderList.Count == 0)
            {
                return ItemExist;
            }
            for (int i = 0; i < FolderList.Count; i++)
            {
                ZipBox.FolderSizeInfo FolderInfo = FolderList[i];
                for (int j = 0; j < szDirNameList.Count; j++)
                {
                    // Each zip folder marks only the first name it matches, so a name listed twice
                    // gets true only at its first position.
                    if (Str.Equ(szDirNameList[j], FolderInfo.Name))
                    {
                        ItemExist[j] = true;
                        break;
                    }
                }
                // Add Alarm Macro Condition
                if (Str.Equ("AlarmMacro", FolderInfo.Name))
                {
                    // An AlarmMacro folder always sets slot 3, whatever names were asked for. The
                    // list must therefore hold at least four names whenever the zip can contain
                    // that folder.
                    ItemExist[3] = true;
                }
            }
            return ItemExist;
        }

        public static ulong GetItemSizeInCnc(List<PathPair> PathList)
        {
            ulong Size = 0;
            foreach (PathPair pair in PathList)
            {
                Size += Disk.GetSize(pair.CNCPath);
            }
            return Size;
        }

        public static ulong GetItemSizeInZip(List<string> szDirNameList, string szZipFilePath)
        {
            ulong Size = 0;
            List<ZipBox.FolderSizeInfo> FolderList = ZipBox.fetchZipDirList(szZipFilePath);
            if (FolderList == null || FolderList.Count == 0)
            {
                return 0;
            }
            // Each name adds the size of the first zip folder that matches it, and a name with no
            // match adds nothing. For example, names A and B against folders A (10) and C (5) give
            // 10.
            for (int i = 0; i < szDirNameList.Count; i++)
            {
                for (int j = 0; j < FolderList.Count; j++)
                {
                    ZipBox.FolderSizeInfo FolderInfo = FolderList[j];
                    if (Str.Equ(szDirNameList[i], FolderInfo.Name))
                    {
                        Size += (ulong) FolderInfo.FolderSize;
                        break;
                    }
                }
            }
            return Size;
        }

        public static ulong GetItemSizeInTmpBackupDir(string szDirName, string szUnZipDir)
        {
            ulong Size=0;

            DirectoryInfo folderInfo = new DirectoryInfo(szUnZipDir + @"\" + szDirName);
            Size += Disk.Dir.GetSize(folderInfo);

            // Macro also counts the AlarmMacro folder beside it; every other name counts only its
            // own folder.
            switch (szDirName)
            {
                case @"Macro":
                    folderInfo = new DirectoryInfo(szUnZipDir + @"\AlarmMacro");
                    Size += Disk.Dir.GetSize(folderInfo);
                    break;
            }
            return Size;
        }

    }
}
