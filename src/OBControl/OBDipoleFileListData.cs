/*
 * Builds the listing of one CNC directory for a file list. SetPathFilter stores a path and a
 * semicolon-separated filter, then rebuilds the folder names, when folders are shown, and the
 * files that pass the filter, sorted in the configured order. Rows form one sequence with folders
 * first and files after, so each Get method subtracts the folder count to reach a file and returns
 * an empty string outside its range. File times are shown in local time through native FILETIME
 * calls. Nested comparers supply name, size, date and number-aware name orders, and two helpers
 * rename non-ASCII names on disk.
 */
using System;
using System.Collections.Generic;
using Calleno.OpenCNC;
using System.IO;
using Calleno.MMICommon;
using Calleno.MMICommon.Tools;
using System.Collections;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Component;
using System.Runtime.InteropServices;
using FILETIME = Calleno.OpenCNC.FILETIME;

namespace Calleno.MMICommon.OBControl
{
    class OBDipoleFileListData
    {
        /// <summary>
        /// Sequential layout with eight 16-bit fields in this order, so the native call fills it
        /// correctly; changing the field order breaks the marshalled values.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SYSTEMTIME
        {
            public ushort wYear;
            public ushort wMonth;
            public ushort wDayOfWeek;
            public ushort wDay;
            public ushort wHour;
            public ushort wMinute;
            public ushort wSecond;
            public ushort wMilliseconds;
        }

        /// <summary>
        /// Turns the stored UTC file time into local file time before it is split into fields.
        /// </summary>
        [DllImport("Coredll.dll", SetLastError = true)]
        static extern int FileTimeToLocalFileTime(ref FILETIME FileTime, ref FILETIME LocalFileTime);

        [DllImport("Coredll.dll", SetLastError = true)]
        static extern int FileTimeToSystemTime(ref FILETIME FileTime, ref SYSTEMTIME SystemTime);

        //=====================================================
        /// <summary>
        /// To Save File List
        /// </summary>
        private List<TMyFileInfo> m_FileList;
        /// <summary>
        /// Folder rows. They are filled only when m_bShowSubDir is set; otherwise the list stays
        /// empty and file rows start at index 0.
        /// </summary>
        private List<String> m_SubDirList;
        /// <summary>
        /// To set directory folder.
        /// </summary>
        private string m_Path = "\\";
        /// <summary>
        /// To set display filter.
        /// </summary>
        private string m_Filter = "*.*";
        /// <summary>
        /// To set the flag to show the SubDir 
        /// </summary>
        private bool m_bShowSubDir;
        /// <summary>
        /// Used only by GetFileName to decide whether row 0 reads "..".
        /// </summary>
        private bool m_bTopFolder = true;

        //=====================================================
        public List<TMyFileInfo> FileList { get { return m_FileList; } }
        public List<String> SubDirList { get { return m_SubDirList; } }
        public bool bShowSubDir { get { return m_bShowSubDir; } set { m_bShowSubDir = value; } }
        public bool TopFolder { get { return m_bTopFolder; } set { m_bTopFolder = value; } }

        //=====================================================
        public OBDipoleFileListData()
        {
            m_FileList = new List<TMyFileInfo>();
            m_SubDirList = new List<string>();
        }

        /// <summary>
        /// A null path or filter makes the call do nothing, keeping the previous lists; otherwise
        /// the lists are rebuilt at once.
        /// </summary>
        public void SetPathFilter(string DirPath, string Filter, bool IsTopFolder)
        {
            if((DirPath == null) || (Filter == null)) return;

            m_bTopFolder = IsTopFolder;

            m_Path = DirPath;
            m_Filter = Filter;
            BuildFileList();
        }

        /// <summary>
        /// With 3 folders and 5 files, indexes 0 to 2 give "SubDir", 3 to 7 give "File", and 8 or
        /// more give "".
        /// </summary>
        public string GetItemType(int Index)
        {
            if (Index >= SubDirList.Count + FileList.Count) return "";

            if (Index < SubDirList.Count)
                return "SubDir";
            else
                return "File";
        }

        public string GetFileName(int nIndex)
        {
            if ((nIndex < 0) || (nIndex >= m_SubDirList.Count + m_FileList.Count)) return "";

            // Index 0 reads ".." below the top folder when folder rows are listed, even when it
            // holds a real subfolder name. With no folder rows, index 0 is the first file.
            if ((nIndex == 0) && (m_bTopFolder == false) && (m_SubDirList.Count > 0)) return "..";

            // File rows are offset by the folder count: with 3 folders, index 4 reads
            // m_FileList[1].
            if (nIndex < m_SubDirList.Count)
            {
                return m_SubDirList[nIndex];
            }
            else
            {
                return m_FileList[nIndex - m_SubDirList.Count].cFileName;
            }
        }

        /// <summary>
        /// Folder rows and out-of-range rows give ""; a file with high word 1 and low word 5
        /// reports 4294967301.
        /// </summary>
        public string GetFileSize(int nIndex)
        {
            if ((nIndex < m_SubDirList.Count) || (nIndex >= m_SubDirList.Count + m_FileList.Count)) return "";
            // The size is built from the high and low words as one 64-bit value.
            return (((ulong)m_FileList[nIndex-m_SubDirList.Count].nFileSizeHigh << 32) + m_FileList[nIndex-m_SubDirList.Count].nFileSizeLow).ToString();
        }

        /// <summary>
        /// Folder rows and out-of-range rows give an empty string.
        /// </summary>
        public string GetFileDate(int nIndex)
        {
            if ((nIndex < m_SubDirList.Count) || (nIndex >= m_SubDirList.Count + m_FileList.Count)) return "";

            FILETIME pft = m_FileList[nIndex - m_SubDirList.Count].ftLastWriteTime;
            FILETIME localFileTime = new FILETIME();
            SYSTEMTIME systime = new SYSTEMTIME();

            // The local conversion must come first; converting the UTC value directly would show
            // UTC fields.
            FileTimeToLocalFileTime(ref pft, ref localFileTime);
            FileTimeToSystemTime(ref localFileTime, ref systime);

            // Fields are not zero-padded, so a minute of 7 prints as "7", not "07".
            return string.Format("{0}/{1}/{2} {3}:{4}:{5}", systime.wYear, systime.wMonth, systime.wDay, systime.wHour, systime.wMinute, systime.wSecond);
        }

        public string GetFileDescription(int nIndex)
        {
            if ((nIndex < m_SubDirList.Count) || (nIndex >= m_SubDirList.Count + m_FileList.Count)) return "";

            return m_FileList[nIndex - m_SubDirList.Count].FileDescription;
        }

        /// <summary>
        /// Clears both lists first, so an empty path, a missing directory or a null file array
        /// leaves them empty, apart from the ".." row added when folders are shown. A missing disk
        /// shows a message; any other exception is swallowed, and the lists keep whatever was added
        /// before it.
        /// </summary>
        private void BuildFileList()
        {
            try
            {
                m_FileList.Clear();
                m_SubDirList.Clear();

                if (m_Path.Length == 0) { return; }

                // Existence is checked through the TCP API, since the listing comes from the CNC
                // rather than the local file system.
                if (OcApiTCP.TCPDirExists(m_Path) == false) 
                {
                    return;
                }

                TMyFileInfo[] fileInfoArray = Cnc.GetCncDirFilesInfo(m_Path);

                //-------------------如果需要顯示子目錄則先加入子目錄清單----------------------
                if (m_bShowSubDir)
                {

                    // ".." is added before the scan, so it is present even when the file array
                    // turns out to be null.
                    m_SubDirList.Insert(0, "..");

                    if (fileInfoArray == null) return;

                    for (int i = 0; i < fileInfoArray.Length; i++)
                    {
                        //--------判斷是否為目錄-----------
                        if ((fileInfoArray[i].dwFileAttributes & (uint)ECncFileAttributes.FILE_ATTRIBUTE_DIRECTORY) ==
                            (uint)ECncFileAttributes.FILE_ATTRIBUTE_DIRECTORY)
                        {
                                m_SubDirList.Add(fileInfoArray[i].cFileName);
                        }

                    }
                    // The sort runs after ".." was inserted, so ".." is ordered together with the
                    // folder names rather than pinned at index 0.
                    m_SubDirList.Sort();
                }
                //-------------------開始加入檔案清單----------------------
                if (fileInfoArray == null) return;

                // A filter that contains "*.*" anywhere, such as "*.nc;*.*", is replaced by plain
                // "*.*", so every file passes exactly once.
                if (m_Filter.IndexOf ("*.*") >= 0)
                {
                    AddFileList(fileInfoArray, "*.*", MMIConfig.FileListSortingType);
                }

                else
                {
                    AddFileList(fileInfoArray, m_Filter, MMIConfig.FileListSortingType);
                }
            }
            catch (DirectoryNotFoundException)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::DiskNotReady"));
            }
            catch
            {

            }
        }

        /// <summary>
        /// Appends to m_FileList without clearing it, relying on BuildFileList having cleared it.
        /// </summary>
        private void AddFileList(TMyFileInfo[] fileInfoArray, string filter, MMIConfigSpace.EFileListSortingType sortType)
        {
            List<string> filterList = new List<string>();

            //------將過濾清單分解---------
            string[] split = filter.Split(";".ToCharArray());
            /*
             * 這邊針對重複過濾資料進行判斷
             * filter string : "*.txt;*.txt;"
             * filterList : List{"*.txt"}
             */
            foreach (string splitData in split) {
                // Only exact duplicate strings are dropped: "*.TXT" and "*.txt" both stay, and "
                // *.txt" stays beside "*.txt" even though both are trimmed later.
                if (!filterList.Exists(delegate(String data) {
                    return data == splitData;
                })) {
                    filterList.Add(splitData);
                }
            }

            // Directories are skipped here; they are listed only through m_SubDirList.
            for (int i = 0; i < fileInfoArray.Length; i++)
            {
                //--------判斷是否為目錄-----------
                if ((fileInfoArray[i].dwFileAttributes & (uint)ECncFileAttributes.FILE_ATTRIBUTE_DIRECTORY) !=
                    (uint)ECncFileAttributes.FILE_ATTRIBUTE_DIRECTORY)
                {
                    // Files with the extension .1, .2 or .HMF are never listed, whatever the
                    // filter.
                    string filePath = fileInfoArray[i].cFileName;

                    //---------過濾 .1與.2檔---------
                    if (!Str.Equ(Disk.File.Ext(filePath), ".1") &&
                        !Str.Equ(Disk.File.Ext(filePath), ".2") &&
                        !Str.Equ(Disk.File.Ext(filePath), ".HMF", true))
                    {
                        // Each matching filter entry adds the file again, so a file that matches
                        // two distinct entries, such as "*.*" and "*.txt", appears twice.
                        for (int j = 0; j < filterList.Count; j++)
                        {
                            // Other entries match on extension, so "*.nc" accepts "O1000.nc".
                            string sFilter = filterList[j].Trim();
                            //---------直接用.當檔名會被濾除，因此直接判斷----------
                            if (sFilter == "*.")
                            {
                                // Only names with no dot at all match "*.".
                                if (filePath.IndexOf(".") < 0)
                                {
                                    m_FileList.Add(fileInfoArray[i]);
                                }
                            }
                            else if (sFilter == "*.*")
                            {
                                m_FileList.Add(fileInfoArray[i]);
                            }
                            //--------若在過濾清單中則加入至要顯示的清單內-------
                            else if (Str.Equ(Disk.File.Ext(filePath),Disk.File.Ext(sFilter)))
                            {
                                m_FileList.Add(fileInfoArray[i]);
                            }

                            
                        }
                    }
                }

            }

            //----------------- 排序------------
            switch (sortType)
            {
                // The first switch sets a base order: names A to Z, dates newest first, sizes
                // smallest first. The second switch reverses it for the opposite directions, which
                // is why ByDate_LateToEarly needs no reversal and ByDate_EarlyToLate does.
                case MMIConfigSpace.EFileListSortingType.ByName_AtoZ:
                    SortByName(m_FileList);
                    break;

                case MMIConfigSpace.EFileListSortingType.ByName_ZtoA:
                    SortByName(m_FileList);
                    break;

                case MMIConfigSpace.EFileListSortingType.ByDate_LateToEarly:
                    SortByDate(m_FileList);
                    break;

                case MMIConfigSpace.EFileListSortingType.ByDate_EarlyToLate:
                    SortByDate(m_FileList);
                    break;

                case MMIConfigSpace.EFileListSortingType.BySize_SmallToBig:
                    SortBySize(m_FileList);
                    break;


                case MMIConfigSpace.EFileListSortingType.BySize_BigToSmall:
                    SortBySize(m_FileList);
                    break;


                case MMIConfigSpace.EFileListSortingType.ByName_NumberCombine:
                    SortByNameNumCombine(m_FileList);
                    break;
            }

            // Sort types that are not listed here keep the base order.
            switch (sortType)
            {
                case MMIConfigSpace.EFileListSortingType.ByName_ZtoA:
                    m_FileList.Reverse();
                    break;

                case MMIConfigSpace.EFileListSortingType.ByDate_EarlyToLate:
                    m_FileList.Reverse();
                    break;

                case MMIConfigSpace.EFileListSortingType.BySize_BigToSmall:
                    m_FileList.Reverse();
                    break;

            }
        }

        private void SortByName(List<TMyFileInfo> filinfo)
        {
            myNameCompare compareClass = new OBDipoleFileListData.myNameCompare();
            filinfo.Sort(compareClass);
        }

        private void SortBySize(List<TMyFileInfo> filinfo)
        {
            mySizeCompare compareClass = new OBDipoleFileListData.mySizeCompare();
            filinfo.Sort(compareClass);
        }

        private void SortByDate(List<TMyFileInfo> filinfo)
        {
            myDateCompare compareClass = new OBDipoleFileListData.myDateCompare();
            filinfo.Sort(compareClass);
        }

        private void SortByNameNumCombine(List<TMyFileInfo> filinfo)
        {
            myNameNumCompare compareClass = new OBDipoleFileListData.myNameNumCompare();
            filinfo.Sort(compareClass);
        }

        public class myNameCompare : IComparer<TMyFileInfo>
        {
            /// <summary>
            /// Uses the default culture-sensitive string comparison.
            /// </summary>
            public int Compare(TMyFileInfo x, TMyFileInfo y)
            {
                return (string.Compare(x.cFileName, y.cFileName));
            }
        }
        public class mySizeCompare : IComparer<TMyFileInfo>
        {
            /// <summary>
            /// Orders sizes from smallest to largest.
            /// </summary>
            public int Compare(TMyFileInfo x, TMyFileInfo y)
            {
				// Combines the high and low words into one 64-bit value, as GetFileSize does.
				ulong fileSizeX = ((ulong)x.nFileSizeHigh << 32) + x.nFileSizeLow;
				ulong fileSizeY = ((ulong)y.nFileSizeHigh << 32) + y.nFileSizeLow;

                if (fileSizeX > fileSizeY)
                {
                    return 1;
                }
                else if (fileSizeX == fileSizeY)
                {
                    return 0;
                }
                else if (fileSizeX < fileSizeY)
                {
                    return -1;
                }
                return 0;
            }
        }
        public class myDateCompare : IComparer<TMyFileInfo>
        {
            public int Compare(TMyFileInfo x, TMyFileInfo y)
            {
                // A later write time returns -1, so this sorts newest first. High words are
                // compared first and low words only on a tie; the final return 1 covers the case
                // where x's high word is smaller.
                if(x.ftLastWriteTime.dwHighDateTime > y.ftLastWriteTime.dwHighDateTime)
                {
                    return -1;
                }
                else if (x.ftLastWriteTime.dwHighDateTime == y.ftLastWriteTime.dwHighDateTime)
                {
                    if (x.ftLastWriteTime.dwLowDateTime > y.ftLastWriteTime.dwLowDateTime)
                    {
                        return -1;
                    }
                    else if (x.ftLastWriteTime.dwLowDateTime == y.ftLastWriteTime.dwLowDateTime)
                    {
                        return 0;
                    }
                    else if (x.ftLastWriteTime.dwLowDateTime < y.ftLastWriteTime.dwLowDateTime)
                    {
                        return 1;
                    }
                }
                return 1;
            }
        }

        public class myNameNumCompare : IComparer<TMyFileInfo>
        {
            public int Compare(TMyFileInfo x, TMyFileInfo y)
            {

                // A natural order for names: runs of digits are compared as numbers and other
                // characters one at a time. For example, "a9" sorts before "a10" because after the
                // common "a" the runs become "09" and "010", and the shorter one is the smaller
                // number.
                char[] array_filenameX = x.cFileName.ToCharArray();
                char[] array_filenameY = y.cFileName.ToCharArray();

                // If the loop ends with no difference, names of equal length are equal and
                // otherwise the shorter one comes first: "a7" sorts before "a007", because both
                // runs read "07" and then length 2 is less than 4.
                int cntX = 0;
                int cntY = 0;

                //------尋找數字區段的開頭,如文字開頭則先對文字做比對------
                while (cntX < array_filenameX.Length && cntY < array_filenameY.Length)
                {
                    //-------把數字區段抓出來做比較--------
                    if (Char.IsDigit(array_filenameX[cntX]) && Char.IsDigit(array_filenameY[cntY]))
                    {

                        //--------移除數字開頭的0----------
                        bool bDataValidX = false;
                        bool bDataValidY = false;


                        // Each run starts as "0" and its leading zeros are skipped, so "007" and
                        // "7" both become "07" and an all-zero run such as "000" becomes "0".
                        string strNumX = "0";
                        string strNumY = "0";


                        while (cntX < array_filenameX.Length && Char.IsDigit(array_filenameX[cntX]))
                        {
                            if (!bDataValidX)
                                bDataValidX = (array_filenameX[cntX] == '0') ? false : true;


                            if (bDataValidX)
                                strNumX += array_filenameX[cntX];

                            cntX++;

                        }
                        while (cntY < array_filenameY.Length && Char.IsDigit(array_filenameY[cntY]))
                        {
                            if (!bDataValidY)
                                bDataValidY = (array_filenameY[cntY] == '0') ? false : true;

                            if (bDataValidY)
                                strNumY += array_filenameY[cntY];

                            cntY++;
                        }

                        // With no leading zeros left, the longer digit string is the larger
                        // number; runs of equal length are then compared as text, which for digits
                        // matches numeric order.
                        if (strNumX.Length > strNumY.Length)
                            return 1;
                        else if (strNumX.Length < strNumY.Length)
                            return -1;


                        if (string.Compare(strNumX, strNumY) < 0) return -1;
                        if (string.Compare(strNumX, strNumY) > 0) return 1;


                        //------判斷是否已經無剩餘字母資料------
                        //------如兩字串字母相同則看是否有剩餘字母資料------
                        if (cntX == array_filenameX.Length && cntY < array_filenameY.Length)
                            return -1;
                        // When the numbers are equal and only one name ends at this point, that
                        // name sorts first; if both go on, the loop continues with the next
                        // characters.
                        if (cntX < array_filenameX.Length && cntY == array_filenameY.Length)
                            return 1;

                    }
                    else
                    {
                        // Non-digits, or a digit set against a non-digit, are compared by UTF-16
                        // code, which is case-sensitive: 'B' (66) sorts before 'a' (97).
                        if (array_filenameX[cntX] > array_filenameY[cntY])
                            return 1;
                        else if (array_filenameX[cntX] < array_filenameY[cntY])
                            return -1;
                        cntX++;
                        cntY++;
                    }
                }

                //-------如果兩者都已算完---------
                if (array_filenameX.Length == array_filenameY.Length) return 0;

                //-------如果X字串長度短---------
                if (array_filenameX.Length <= array_filenameY.Length) return -1;

                return 1;
            }
        }

        /// <summary>
        /// ASCII names come back unchanged. For ANSI or UTF-8 names, the full path is converted and
        /// the directory is moved to it without overwriting, and a non-empty returned name replaces
        /// DirData. Any other encoding type returns the input unchanged.
        /// </summary>
        private DirectoryInfo CheckAndReNameToUnicodeDir(DirectoryInfo DirData)
        {
            string m_NewName = "";

            if (Encode.isASCII(DirData.Name) == true)	// 若為ASCII
            {
                return DirData;		            // 則直接回傳 資料
            }

            switch (Encode.GetEncodeType(DirData.Name))
            {
                case Encode.EStrType.TYPE_ANSI:
                    m_NewName = Encode.ANSIToUnicode(DirData.FullName);
                    m_NewName = Disk.Dir.CheckAndMove(DirData.FullName, m_NewName, DiskEnum.EDirectoryOP.NonOverWrite);
                    if (m_NewName.Length != 0)
                    {
                        DirData = new DirectoryInfo(m_NewName);
                    }
                    break;
                case Encode.EStrType.TYPE_UTF8:
                    m_NewName = Encode.UTF8ToUnicode(DirData.FullName);
                    m_NewName = Disk.Dir.CheckAndMove(DirData.FullName, m_NewName, DiskEnum.EDirectoryOP.NonOverWrite);
                    if (m_NewName.Length != 0)
                    {
                        DirData = new DirectoryInfo(m_NewName);
                    }
                    break;
            }

            return DirData;
        }

        /// <summary>
        /// Like the directory version, but only the file name is converted and then joined to the
        /// unchanged directory path.
        /// </summary>
        private FileInfo CheckAndReNameToUnicodeFile(FileInfo FileData)
        {
            string m_NewName = "";

            if (Encode.isASCII(FileData.Name) == true)	// 若為ASCII
            {
                return FileData;		            // 則直接回傳 資料
            }

            switch (Encode.GetEncodeType(FileData.Name))
            {
                case Encode.EStrType.TYPE_ANSI:
                    m_NewName = FileData.DirectoryName + @"\" + Encode.ANSIToUnicode(FileData.Name);

                    m_NewName = Disk.File.CheckAndMove(FileData.FullName, m_NewName, DiskEnum.EFileOP.NonOverWrite);
                    // The new FileInfo is used only if a file exists at the path returned by the
                    // move; otherwise the original is returned.
                    if (System.IO.File.Exists(m_NewName)) 
                    {
                        FileData = new FileInfo(m_NewName);
                    }

                    break;
                case Encode.EStrType.TYPE_UTF8:
                    m_NewName = FileData.DirectoryName + @"\" + Encode.UTF8ToUnicode(FileData.Name);

                    m_NewName = Disk.File.CheckAndMove(FileData.FullName, m_NewName, DiskEnum.EFileOP.NonOverWrite);
                    if (System.IO.File.Exists(m_NewName))
                    {
                        FileData = new FileInfo(m_NewName);
                    }

                    break;
            }

            return FileData;
        }


    }
}
