/*
 * Lists one directory for a file browser: optional subdirectory names led by "..", followed by the
 * files matching a ';'-separated filter, sorted in the order MMIConfig.FileListSortingType gives.
 * The index-based getters treat the two lists as one sequence, with subdirectories first. The path
 * and filter setters rebuild the list at once, while SetShowSubDir and TopFolder take effect on
 * the next build or read. Non-ASCII file and directory names are passed through the Encode helpers
 * and renamed. In multi-mark mode the first lines of each file are cached during the build for
 * GetFileContent.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon;

namespace Calleno.MMICommon.OBControl
{
    class OBFileListData
    {
        /// <summary>
        /// Set this before the list is built: ReadFileComment checks it while files are listed, so
        /// turning it on afterwards leaves every cached entry empty, and GetFileContent then
        /// returns null for each file.
        /// </summary>
        public bool isMultiMark
        {
            get { return m_isMultiMark; }
            set { m_isMultiMark = value; }
        }
        private bool m_isMultiMark;
        /// <summary>
        /// Files after filtering and sorting; entry i here is overall index SubDirList.Count + i.
        /// </summary>
        public List<System.IO.FileInfo> FileList = new List<System.IO.FileInfo>();
        /// <summary>
        /// Filled only when subdirectories are shown, and then ".." is always its first entry.
        /// </summary>
        public List<string> SubDirList = new List<string>();
        private string m_szPath = "\\";
        private string m_szFilter = "*.*";
        /// <summary>
        /// Read only by GetFileName.
        /// </summary>
        private bool m_bTopFolder = true;
        public bool TopFolder
        { get { return m_bTopFolder; } set { m_bTopFolder = value; } }
        /// <summary>
        /// Holds one entry per listed file with up to five leading lines, empty unless multi-mark
        /// and comments are both on; GetFileContent looks entries up by file name.
        /// </summary>
        private List<KeyValuePair<FileInfo, List<string>>> m_FileInfoContentKeyPairList = new List<KeyValuePair<FileInfo, List<string>>>();
        private bool m_bShowSubDir = false;
        /// <summary>
        /// Does not rebuild; the change shows after the next path or filter is set. All the int
        /// setters here return 1 whatever happens.
        /// </summary>
        public int SetShowSubDir(bool bShowSubDir)
        {
            m_bShowSubDir = bShowSubDir;
            return 1;
        }
        public int SetPath(string szDirPath)
        {
            m_szPath = szDirPath;
            buildFileList();
            return 1;
        }
        public int SetPath(string szDirPath, bool bTopFolder)
        {
            m_bTopFolder = bTopFolder;
            m_szPath = szDirPath;
            buildFileList();
            return 1;
        }
        /// <summary>
        /// A null filter is ignored, and the old list stays without a rebuild.
        /// </summary>
        public int SetFilter(string szFilter)
        {
            if (szFilter == null)
                return 1;
            m_szFilter = szFilter;
            buildFileList();
            return 1;
        }
        public int SetFilter(string szFilter,bool bTopFolder)
        {
            if (szFilter == null)
                return 1;
            m_bTopFolder = bTopFolder;
            m_szFilter = szFilter;
            buildFileList();
            return 1;
        }
        /// <summary>
        /// A null path or filter leaves everything unchanged.
        /// </summary>
        public int SetPathFilter(string szDirPath, string szFilter)
        {
            if (szDirPath == null || szFilter == null)
                return 1;
            m_szPath = szDirPath;
            m_szFilter = szFilter;
            buildFileList();
            return 1;
        }
        public int SetPathFilter(string szDirPath, string szFilter,bool bTopFolder)
        {
            if (szDirPath == null || szFilter == null)
                return 1;
            m_bTopFolder = bTopFolder;
            m_szPath = szDirPath;
            m_szFilter = szFilter;
            buildFileList();
            return 1;
        }
	#region function: 檔案堆疊排序
        /// <summary>
        /// Compares file names with culture-sensitive string.Compare.
        /// </summary>
        public class myNameCompare : IComparer<FileInfo>
        {
            #region IComparer<FileInfo> 成員
            public int Compare(FileInfo x, FileInfo y)
            {
                return string.Compare(x.Name, y.Name);
            }
            #endregion
        }
        /// <summary>
        /// Ascending by length in bytes; AddFileList reverses it for the largest-first order.
        /// </summary>
        public class mySizeCompare : IComparer<FileInfo>
        {
            #region IComparer<FileInfo> 成員
            public int Compare(FileInfo x, FileInfo y)
            {
                if (x.Length > y.Length)
                {
                    return 1;
                }
                else if (x.Length == y.Length) 
                {
                    return 0;
                }
                else if (x.Length < y.Length)
                {
                    return -1;
                }
                return 0;
            }

            #endregion
        }
        /// <summary>
        /// Newest first, because a later write time compares as smaller. ByDate_LateToEarly keeps
        /// this order and ByDate_EarlyToLate reverses it; for example, files written at 10:00 and
        /// 11:00 sort as 11:00, 10:00.
        /// </summary>
        public class myDateCompare : IComparer<FileInfo>
        {
            #region IComparer<FileInfo> 成員
            public int Compare(FileInfo x, FileInfo y)
            {
                if (x.LastWriteTime > y.LastWriteTime)
                {
                    return -1;
                }
                else if (x.LastWriteTime == y.LastWriteTime)
                {
                    return 0;
                }
                else if (x.LastWriteTime < y.LastWriteTime)
                {
                    return 1;
                }
                return 0;
            }

            #endregion
        }
        /// <summary>
        /// Natural order: runs of digits compare by number and other characters by char code.
        /// Example: file7 against file10 gives the runs "07" and "010" after the leading "0"; the
        /// shorter run is the smaller number, so file7 comes first.
        /// </summary>
        public class myNameNumCompare : IComparer<FileInfo>
        {
            #region IComparer<FileInfo> 成員
            public int Compare(FileInfo x, FileInfo y)
            {
                char[] ch1 = x.Name.ToCharArray();
                char[] ch2 = y.Name.ToCharArray();
                int i = 0, j = 0;
                while (i < ch1.Length && j < ch2.Length)
                {

                    // Leading zeros are dropped and a "0" is put in front of each run, so "007"
                    // and "7" both become "07", and an all-zero run becomes "0".
                    if (Char.IsDigit(ch1[i]) && Char.IsDigit(ch2[j]))
                    {
                        bool bChOneFirst = false, bChTwoFirst = false;
                        string strCH1 = "0", strCH2 = "0";
                        while (i < ch1.Length && Char.IsDigit(ch1[i]))
                        {
                            if (!bChOneFirst)
                                bChOneFirst = ch1[i] != '0';
                            if (bChOneFirst)
                                strCH1 = strCH1 + ch1[i];
                            i++;
                        }
                        while (j < ch2.Length && Char.IsDigit(ch2[j]))
                        {

                            if (!bChTwoFirst)
                                bChTwoFirst = ch2[j] != '0';
                            if (bChTwoFirst)
                                strCH2 = strCH2 + ch2[j];
                            j++;
                        }
                        //比較長度
                        if (strCH1.Length > strCH2.Length)
                            return 1;
                        else if (strCH1.Length < strCH2.Length)
                            return -1;
                        //比較個別字元
                        if (String.Compare(strCH1, strCH2) < 0)
                            return -1;
                        else if (String.Compare(strCH1, strCH2) > 0)
                            return 1;
                        //比較結束
                        if (i == ch1.Length && j < ch2.Length)
                            return -1;
                        // When one name ends right after an equal number, that name comes first;
                        // when both end, the loop stops and the length check below decides.
                        if (i < ch1.Length && j == ch2.Length)
                            return 1;
                    }
                    else
                    {
                        // Non-digits compare by UTF-16 code and are case-sensitive, so 'B' (66)
                        // sorts before 'a' (97).
                        if (ch1[i] > ch2[j])
                            return 1;
                        else if (ch1[i] < ch2[j])
                            return -1;
                        i++;
                        j++;
                    }
                }
                // Names that differ only in leading zeros are ordered by full length: a1 comes
                // before a01.
                if (ch1.Length == ch2.Length)
                {
                    return 0;
                }
                else if (ch1.Length <= ch2.Length)
                {
                    return -1;
                }
                return 1;
            }
            #endregion
        }
        public void SortByName(List<System.IO.FileInfo> filinfo)
        {
            myNameCompare myCompare = new myNameCompare();
            filinfo.Sort(myCompare);
        }
        public void SortBySize(List<System.IO.FileInfo> filinfo)
        {
            mySizeCompare mySizeComp = new mySizeCompare();
            filinfo.Sort(mySizeComp);
        }
        public void SortByDate(List<System.IO.FileInfo> filinfo)
        {
            myDateCompare myDateComp = new myDateCompare();
            filinfo.Sort(myDateComp);
        }
        private void SortByNameNumCombine(List<System.IO.FileInfo> filinfo)
        {
            myNameNumCompare myNameNumComp = new myNameNumCompare();
            filinfo.Sort(myNameNumComp);
        }
	#endregion
        /// <summary>
        /// Clears all three lists first, so an empty path, a missing directory or an error leaves
        /// the list empty or partly built. The sort type is read from MMIConfig on every build.
        /// </summary>
        public void buildFileList()
        {
            try 
            {
                FileList.Clear();
                SubDirList.Clear();
                m_FileInfoContentKeyPairList.Clear();
                if (m_szPath.Length == 0)
                    return;
                if (!Directory.Exists(m_szPath))
                    return;
                DirectoryInfo di = new DirectoryInfo(m_szPath);
                // Subdirectory names are sorted with the default string order after any rename,
                // and ".." is put in front whatever the path.
                if (m_bShowSubDir) 
                {
                    DirectoryInfo[] dirs = di.GetDirectories();
                    for (int k = 0; k < dirs.Length; k++)
                    {
                        dirs[k] = CheckAndReNameToUnicodeDir(dirs[k]);
                        SubDirList.Add(dirs[k].Name);
                    }
                    SubDirList.Sort();
                    SubDirList.Insert(0, "..");
                }
                // A filter that contains *.* anywhere is replaced whole: "*.nc;*.*" lists every
                // file.
                if (m_szFilter.IndexOf("*.*") >= 0)
                {
                    AddFileList(di, "*.*", MMIConfig.FileListSortingType);
                }
                else
                {
                    AddFileList(di, m_szFilter, MMIConfig.FileListSortingType);
                }
            }
            catch (DirectoryNotFoundException)
            {
                // Only this case tells the user; any other failure is swallowed.
                ShowMessageBox.Show(Calleno.OpenCNC.ResMap.Lookup("MMI::DiskNotReady"));
            }
            catch
            {
            }
        }
        /// <summary>
        /// Example: ".." and two subdirectories with four files give a Length of 7; indexes 0 to 2
        /// are SubDir, 3 to 6 are File, and 7 and up give "".
        /// </summary>
        public string GetItemType(int nIndex)
        {
            if (nIndex >= (SubDirList.Count + FileList.Count))
                return "";
            if (nIndex < SubDirList.Count)
                return "SubDir";
            return "File";
        }
        /// <summary>
        /// In that layout, index 3 maps to FileList[0]. Any index error returns "".
        /// </summary>
        public string GetFileName(int nIndex)
        {
            try
            {
                if (nIndex >= (SubDirList.Count + FileList.Count))
                    return "";
                else if (nIndex == 0 && this.m_bTopFolder == false && SubDirList.Count > 0)
                    		return "..";
                if (nIndex < SubDirList.Count)
                    return SubDirList[nIndex];
                return FileList[nIndex - SubDirList.Count].Name;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Returns the length in bytes as a decimal string, or "" for a subdirectory or an index
        /// past the end.
        /// </summary>
        public string GetFileSize(int nIndex)
        {
            try
            {
                if ((nIndex < SubDirList.Count) ||
                    (nIndex >= (SubDirList.Count + FileList.Count)))
                    return "";
                return FileList[nIndex - SubDirList.Count].Length.ToString();
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// Returns an array of nLinesNum entries, with null past the file's end. It returns null
        /// for a subdirectory, an index out of range or any read error.
        /// </summary>
        public string[] GetFileContent(int nIndex, int nLinesNum)
        {
            int i;
            StreamReader sr = null;
            FileInfo fi;
            string[] szFileContent = new string[nLinesNum];
            try
            {
                if ((nIndex < SubDirList.Count) ||
                    (nIndex >= (SubDirList.Count + FileList.Count)))
                    return null;
                // In multi-mark mode the cached lines are returned instead, sized by the cache
                // rather than by nLinesNum, and an empty cache gives null. If no entry has that
                // name, the file is read below.
                if (m_isMultiMark)
                {
                    string szFileName = FileList[nIndex - SubDirList.Count].Name;
                    foreach (KeyValuePair<FileInfo, List<string>> kv in m_FileInfoContentKeyPairList)
                    {
                        if (kv.Key.Name != szFileName)
                            continue;
                        szFileContent = kv.Value.ToArray();
                        if (szFileContent.Length == 0)
                            szFileContent = null;
                        return szFileContent;
                    }
                }
                fi = FileList[nIndex - SubDirList.Count];
                // For a zip file, every entry gets the same archive comment from
                // ZipFunc.GetComment, cut before its first '#'.
                if (Calleno.MMICommon.Tools.Str.Equ(fi.Extension, ".zip"))
                {
                    for (i = 0; i < nLinesNum; i++)
                    {
                        szFileContent[i] = Calleno.MMICommon.Tools.ZipFunc.GetComment(fi.FullName);
                        int k = szFileContent[i].IndexOf("#");
                        if (k > -1)
                            szFileContent[i] = szFileContent[i].Substring(0, k);
                    }
                }
                else
                {
                    // Files are decoded with the controller's code page, so the preview shows
                    // names and comments in the same encoding as the panel. The list reads in its
                    // own thread, so a file the program writes meanwhile is shared for writing.
                    Encoding target = Encoding.GetEncoding(ComponentApi.GetCodePage());
                    // The path is built from m_szPath and the file name, not from fi.FullName.
                    using (sr = new StreamReader(new FileStream(m_szPath + "\\" + fi.Name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), target))
                    {
                        for (i = 0; i < nLinesNum; i++)
                        {
                            if (sr != null)
                            {
                                // Stopping at the end of the stream leaves the remaining entries
                                // null.
                                if (sr.EndOfStream)
                                    break;
                                szFileContent[i] = sr.ReadLine();
                            }
                        }
                    }
                }
                return szFileContent;
            }
            catch 
            {
                if (sr != null)
                    sr.Close();
                return null;
            }
            
        }
        public string GetFileDate(int nIndex)
        {
            try
            {
                if ((nIndex < SubDirList.Count) ||
                    (nIndex >= (SubDirList.Count + FileList.Count)))
                    return "";
                // In a .NET format string, '/' is the current culture's date separator, so the
                // output may show another character.
                return FileList[nIndex - SubDirList.Count].LastWriteTime.ToString("yyyy/MM/dd HH:mm:ss");
            }
            catch
            {
                return "";
            }
        }
        public int FileListLength()
        {
            return FileList.Count;
        }

        public int SubDirsListLength()
        {
            return SubDirList.Count;
        }

        // 長度以 FileList 與 SubDirsList 之總和長度來計算
        public int Length()
        {
            return (SubDirList.Count + FileList.Count);
        }
        /// <summary>
        /// Cached comment lines are kept here; the next build clears them.
        /// </summary>
        public void Clear()
        {
            SubDirList.Clear();
            FileList.Clear();
        }

        /// <summary>
        /// Splits the filter at ';', drops exact repeats, trims each pattern and collects the
        /// matching files together with their cached lines. The combined result is sorted and
        /// copied into FileList, backwards for the descending orders.
        /// </summary>
        private void AddFileList(DirectoryInfo di, string szFilter, Calleno.MMICommon.MMIConfigSpace.EFileListSortingType sortType)
        {
            List<FileInfo> tmpFILeList = new List<FileInfo>();
            List<string> tmpFilterList = new List<string>();
            string[] szSplit = szFilter.Split(";".ToCharArray());
            for (int i = 0; i < szSplit.Length; i++)
            {
                // Drops exact repeats only: "*.nc;*.nc" scans the directory once.
                if (!tmpFilterList.Exists(delegate(string splitData) {return (splitData == szSplit[i]); }))
                    tmpFilterList.Add(szSplit[i]);
            }
            for (int i = 0; i < tmpFilterList.Count; i++)
            {
                string szFilterEach = tmpFilterList[i].Trim();
                // "*." means files whose name has no dot at all, such as O1000 but not O1000.nc.
                if (szFilterEach == "*.")
                {
                    FileInfo[] fis = di.GetFiles("*");
                    for (int j = 0; j < fis.Length; j++)
                    {
                        fis[j] = CheckAndReNameToUnicodeFile(fis[j]);
                        FileInfo fi = fis[j];
                        List<string> szContentList = new List<string>();
                        if (fi.Name.IndexOf(".") < 0)
                        {
                            ReadFileComment(fi.FullName, ref szContentList);
                            tmpFILeList.Add(fi);
                            KeyValuePair<FileInfo, List<string>> fileInfoContentKeyPair = new KeyValuePair<FileInfo, List<string>>(fi, szContentList);
                            m_FileInfoContentKeyPairList.Add(fileInfoContentKeyPair);
                        }
                    }
                }
                else
                {
                    // Windows CE matches a pattern whatever the case ("Param.dat" lists param.dat), this
                    // machine's disk does not: the names are matched here as on the device.
                    Regex rxFilter = new Regex("^" + Regex.Escape(szFilterEach == "*.*" ? "*" : szFilterEach).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
                    // Example: "*.nc" becomes ^.*\.nc$ and matches PART.NC; "?" matches one
                    // character, and "*.*" becomes ^.*$.
                    FileInfo[] fis = Array.FindAll(di.GetFiles("*"), f => rxFilter.IsMatch(f.Name));
                    for (int j = 0; j < fis.Length; j++)
                    {
                        fis[j] = CheckAndReNameToUnicodeFile(fis[j]);
                        FileInfo fi = fis[j];
                        List<string> szContentList = new List<string>();
                        // Files with the extension .1, .2 or .HMF are left out for every pattern
                        // except "*.".
                        if (Calleno.MMICommon.Tools.Str.Equ(Calleno.MMICommon.Tools.Disk.File.Ext(fi.Name), ".1") ||
                            Calleno.MMICommon.Tools.Str.Equ(Calleno.MMICommon.Tools.Disk.File.Ext(fi.Name), ".2") ||
                            Calleno.MMICommon.Tools.Str.Equ(Calleno.MMICommon.Tools.Disk.File.Ext(fi.Name), ".HMF", true))
                            continue;
                        ReadFileComment(fi.FullName, ref szContentList);
                        tmpFILeList.Add(fi);
                        KeyValuePair<FileInfo, List<string>> fileInfoContentKeyPair = new KeyValuePair<FileInfo, List<string>>(fi, szContentList);
                        m_FileInfoContentKeyPairList.Add(fileInfoContentKeyPair);
                    }
                }
            }
            // Sort types not listed keep the order GetFiles returned.
            switch (sortType)
            {
                case Calleno.MMICommon.MMIConfigSpace.EFileListSortingType.ByName_AtoZ:
                case Calleno.MMICommon.MMIConfigSpace.EFileListSortingType.ByName_ZtoA:
                    SortByName(tmpFILeList);
                    break;
                case Calleno.MMICommon.MMIConfigSpace.EFileListSortingType.ByDate_LateToEarly:
                case Calleno.MMICommon.MMIConfigSpace.EFileListSortingType.ByDate_EarlyToLate:
                    SortByDate(tmpFILeList);
                    break;
                case Calleno.MMICommon.MMIConfigSpace.EFileListSortingType.BySize_SmallToBig:
                case Calleno.MMICommon.MMIConfigSpace.EFileListSortingType.BySize_BigToSmall:
                    SortBySize(tmpFILeList);
                    break;
                case Calleno.MMICommon.MMIConfigSpace.EFileListSortingType.ByName_NumberCombine:
                    SortByNameNumCombine(tmpFILeList);
                    break;
            }
            // The Z-to-A, early-to-late and big-to-small orders copy the sorted list backwards;
            // ByName_NumberCombine and the rest copy it as sorted.
            switch (sortType)
            {
                case Calleno.MMICommon.MMIConfigSpace.EFileListSortingType.ByName_ZtoA:
                case Calleno.MMICommon.MMIConfigSpace.EFileListSortingType.ByDate_EarlyToLate:
                case Calleno.MMICommon.MMIConfigSpace.EFileListSortingType.BySize_BigToSmall:
                    for (int i = 0; i < tmpFILeList.Count; i++)
                    {
                        FileList.Add(tmpFILeList[(tmpFILeList.Count - 1) - i]);
                    }
                    break;
                default:
                    for (int i = 0; i < tmpFILeList.Count; i++)
                    {
                        FileList.Add(tmpFILeList[i]);
                    }
                    break;
            }
        }
        /// <summary>
        /// Does nothing unless multi-mark and MMIConfig.isShowComment are both on. Reads up to five
        /// lines and stops after the first line containing "$1", which is kept; it returns true
        /// only when that marker is found. Example: the lines O1000, (A), $1 leave three lines in
        /// the list and return true.
        /// </summary>
        private bool ReadFileComment(string szFileName, ref List<string> szFileContentList) 
        {
            if (!m_isMultiMark)
                return false;
            if (!MMIConfig.isShowComment)
                return false;
            try
            {
                Encoding target = Encoding.GetEncoding(ComponentApi.GetCodePage());
                using (StreamReader sr = new StreamReader(szFileName, target))
                {
                    if (sr == null)
                        return false;
                    for (int i = 0; i < 5; i++)
                    {
                        // A short file returns false but keeps the lines already read in the list.
                        if (sr.EndOfStream)
                            return false;
                        szFileContentList.Add(sr.ReadLine());
                        if (szFileContentList[i].IndexOf("$1") >= 0) 
                        {
                            return true;
                        }
                    }
                }
            }
            catch
            {
                return false;
            }
            return false;
        }
        /// <summary>
        /// ASCII names are returned unchanged. Otherwise the whole path is converted from ANSI or
        /// UTF-8 and passed to Disk.Dir.CheckAndMove without overwrite; a non-empty result becomes
        /// the new DirectoryInfo, and otherwise the old one is kept. Other encoding types keep the
        /// name as it is.
        /// </summary>
        private DirectoryInfo CheckAndReNameToUnicodeDir(DirectoryInfo DirData)
        {
            string szFileName = "";
            if (Encode.isASCII(DirData.Name))
                return DirData;
            switch (Encode.GetEncodeType(DirData.Name))
            {
                case Encode.EStrType.TYPE_ANSI:
                    szFileName = Encode.ANSIToUnicode(DirData.FullName);
                    szFileName = Calleno.MMICommon.Tools.Disk.Dir.CheckAndMove(DirData.FullName, szFileName, Calleno.MMICommon.Tools.DiskEnum.EDirectoryOP.NonOverWrite);
                    if (szFileName.Length > 0)
                        DirData = new DirectoryInfo(szFileName);
                    break;
                case Encode.EStrType.TYPE_UTF8:
                    szFileName = Encode.UTF8ToUnicode(DirData.FullName);
                    szFileName = Calleno.MMICommon.Tools.Disk.Dir.CheckAndMove(DirData.FullName, szFileName, Calleno.MMICommon.Tools.DiskEnum.EDirectoryOP.NonOverWrite);
                    if (szFileName.Length > 0)
                        DirData = new DirectoryInfo(szFileName);
                    break;
            }
            return DirData;
        }
        /// <summary>
        /// Unlike the directory version, only the name is converted and joined to the directory
        /// path, and the new FileInfo is used only when the returned path exists on disk.
        /// </summary>
        private FileInfo CheckAndReNameToUnicodeFile(FileInfo FileData)
        {
            string szFileName = "";
            if (Encode.isASCII(FileData.Name))
                return FileData;
            switch (Encode.GetEncodeType(FileData.Name))
            {
                case Encode.EStrType.TYPE_ANSI:
                    szFileName = FileData.DirectoryName + "\\" + Encode.ANSIToUnicode(FileData.Name);
                    szFileName = Calleno.MMICommon.Tools.Disk.File.CheckAndMove(FileData.FullName, szFileName, Calleno.MMICommon.Tools.DiskEnum.EFileOP.NonOverWrite);
                    if (System.IO.File.Exists(szFileName))
                        FileData = new FileInfo(szFileName);
                    break;
                case Encode.EStrType.TYPE_UTF8:
                    szFileName = FileData.DirectoryName + "\\" + Encode.UTF8ToUnicode(FileData.Name);
                    szFileName = Calleno.MMICommon.Tools.Disk.File.CheckAndMove(FileData.FullName, szFileName, Calleno.MMICommon.Tools.DiskEnum.EFileOP.NonOverWrite);
                    if (System.IO.File.Exists(szFileName))
                        FileData = new FileInfo(szFileName);
                    break;
            }
            return FileData;
        }
    }
}
