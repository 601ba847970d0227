/*
 * Packs files into a zip archive with SharpZipLib and unpacks a whole archive, the files under one
 * folder, or a single file; it also reads the archive comment from the end of the file. The array
 * form of Compress opens one ZipOutputStream and passes each file to the per-file Compress.
 * Uncompress reads the archive in order through a ZipInputStream. UnzipOneDirectory and
 * UnzipOneFile open a ZipFile, find entries with FindDirectoryFile or FindEntry, and write each
 * one with StreamToFile. Compress and Uncompress report errors in a message box, while the Unzip
 * methods return an EStatus code.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using Calleno.OpenCNC;


namespace Calleno.MMICommon.Tools
{
    class ZipFunc
    {

        /// <summary>
        /// Result codes of UnzipOneDirectory and UnzipOneFile: NoName for an empty archive name or
        /// search name, EOF when no entry matches, and WriteFail when an entry name is rejected or
        /// a write fails.
        /// </summary>
        public enum EStatus
        {
            Success = 0,
            NoName,
            EOF,
            WriteFail
        }
        
        /// <summary>
        /// Number of bytes that GetComment reads from the end of the archive when it looks for the
        /// comment text.
        /// </summary>
        private const int MAXCOMMENT = 450;

        /// <summary>
        /// 壓縮多個檔案
        /// </summary>
        /// <param name="szFileNames">壓縮檔案路徑</param>
        /// <param name="szDisplayFiles">顯示檔案路徑</param>
        /// <param name="szZipFileName">Zip 檔案路徑名稱</param>
        /// <param name="nLevel">壓縮層數</param>
        /// <param name="szComment">註解內容</param>
        public static void Compress(string[] szFileNames, string[] szDisplayFiles, string szZipFileName, int nLevel, string szComment)
        {
            // File.Create replaces any existing archive at szZipFileName, so entries are never
            // appended to an old zip.
            using (ZipOutputStream ZipFileStream = new ZipOutputStream(File.Create(szZipFileName)))
            {
                ZipFileStream.SetLevel(nLevel);
                // szDisplayFiles is read at the same index as szFileNames, so it must be at least
                // as long; each display path becomes the entry name inside the archive.
                for (int i = 0; i < szFileNames.Length; i++)
                {
                    // The per-file overload catches its own exceptions, so an unreadable file
                    // shows a message and the loop goes on with the next file.
                    Compress(szFileNames[i], szDisplayFiles[i], ZipFileStream, nLevel, szComment);
                }
                ZipFileStream.Close();
            }
        }

        /// <summary>
        /// Zip 
        /// </summary>
        /// <param name="szFileName">壓縮檔案路徑</param>
        /// <param name="szDisplayFile">顯示檔案路徑</param>
        /// <param name="ZipFileStream">ZIP 檔案 Stream</param>
        /// <param name="nLevel">壓縮層數</param>
        /// <param name="szComment">註解內容</param>
        public static void Compress(string szFileName, string szDisplayFile, ZipOutputStream ZipFileStream, int nLevel, string szComment)
        {
            try
            {
                ZipFileStream.SetLevel(nLevel);
                // szDisplayFile is the name stored in the archive and does not depend on where
                // szFileName is on disk; for example, a source at C:\data\a.nc can be stored as
                // "prog/a.nc".
                ZipEntry ZipEntry = new ZipEntry(szDisplayFile);
                ZipFileStream.PutNextEntry(ZipEntry);
                // FileShare.Read lets other readers keep the source file open while it is copied.
                using (System.IO.FileStream SourceFileStream = new System.IO.FileStream(szFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                {
                    byte[] FileBuffer = new byte[4096];
                    int nLength = 0;
                    // Copies the file in 4096-byte blocks until Read returns 0 at the end of the
                    // file.
                    while ((nLength = SourceFileStream.Read(FileBuffer, 0, FileBuffer.Length)) > 0)
                    {
                        ZipFileStream.Write(FileBuffer, 0, nLength);
                    }
                }
                // An empty comment leaves the archive comment unset; szComment must not be null,
                // because Length is read from it.
                if (szComment.Length != 0)
                {
                    ZipFileStream.SetComment(szComment);
                }
            }
            catch (Exception ex)
            {
                // The message is the localized resource text, then the exception message on a new
                // line.
                string szMessage = ResMap.Lookup("MMI::ZipFileFail") + "\n" + ex.Message;
                ShowMessageBox.Show(szMessage);
            }
        }

        /// <summary>
        /// 解壓縮
        /// </summary>
        /// <param name="szZipFileName">Zip 檔案名稱</param>
        /// <param name="szTargetPath">解壓縮資料夾名稱</param>
        public static void Uncompress(string szZipFileName, string szTargetPath)
        {
            try
            {
                using (ZipInputStream ZipFileStream = new ZipInputStream(File.OpenRead(szZipFileName)))
                {
                    // Creates the target folder, including any missing parent folders, when it
                    // does not exist.
                    DirectoryInfo Directorys = new DirectoryInfo(szTargetPath);
                    if (!Directorys.Exists)
                    {
                        Directorys.Create();
                    }
                    ZipEntry entry;
                    while ((entry = ZipFileStream.GetNextEntry()) != null)
                    {
                        // Skips directory entries and also names that are rooted or contain a
                        // colon or a ".." segment, without any message, so no file is written
                        // outside szTargetPath.
                        if (entry.IsDirectory || IsRelativeEntryName(entry.Name) == false)
                        {
                            continue;
                        }

                        int size = 2048;
                        byte[] data = new byte[2048];
                        // Zip names use '/', so they are changed to '\' and added to the full
                        // target path; for example, "sub/a.txt" under C:\out becomes
                        // C:\out\sub\a.txt.
                        string szDstFile = Directorys.FullName + "\\" + entry.Name.Replace('/', '\\');
                        Disk.Dir.CheckAndCreate(Disk.File.Path(szDstFile));
                        // FileMode.Create overwrites an existing file with the same name.
                        using (FileStream fileStream = new FileStream(szDstFile, FileMode.Create))
                        {
                            while (true)
                            {
                                // ZipInputStream.Read returns data from the current entry only and
                                // gives 0 at its end, so this loop stops for each entry and
                                // GetNextEntry then moves to the next.
                                size = ZipFileStream.Read(data, 0, data.Length);
                                if (size > 0)
                                {
                                    fileStream.Write(data, 0, size);
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                    ZipFileStream.Close();
                }
            }
            catch (Exception ex)
            {
                // Any exception stops the remaining entries, and files already extracted stay on
                // disk.
                ShowMessageBox.Show(ResMap.Lookup("MMI::UnZipFileFail") + "\n" + ex.Message);
            }
        }

        /// <summary>
        /// 解壓縮單一目錄到指定目錄
        /// </summary>
        /// <param name="szZipFileName">Zip 檔案名稱</param>
        /// <param name="szSearchDir">要解壓縮的資料夾名稱</param>
        /// <param name="szDestDirPath">目的資料夾名稱</param>
        public static EStatus UnzipOneDirectory(string szZipFile, string szSearchDir, string szDestDirPath)
        {
            // Null arguments are not checked here; reading Length on null throws.
            if (szZipFile.Length == 0 || szSearchDir.Length == 0)
            {
                return EStatus.NoName;
            }

            ZipFile ZipFile = new ZipFile(File.OpenRead(szZipFile));
            // This list is replaced through the out argument below; nIndexOfEntryList[i] holds the
            // archive index of ZipEntryList[i].
            List<int> nIndexOfEntryList = new List<int>();
            List<ZipEntry> ZipEntryList = FindDirectoryFile(ZipFile, szSearchDir, out nIndexOfEntryList);

            // EOF here means the archive has no file under szSearchDir.
            if (ZipEntryList.Count == 0)
            {
                ZipFile.Close();
                return EStatus.EOF;
            }

            // Extraction stops at the first rejected name or failed write and returns WriteFail in
            // both cases; files written before that point stay on disk.
            for (int i = 0; i < ZipEntryList.Count; i++)
            {
                if (IsRelativeEntryName(ZipEntryList[i].Name) == false)
                {
                    ZipFile.Close();
                    return EStatus.WriteFail;
                }
                // Keeps the full entry name, including any folders above szSearchDir, under
                // szDestDirPath; for example, entry "a/prog/x.nc" searched as "prog" is written to
                // dest\a/prog/x.nc, with its '/' left as it is.
                string DestFileName = szDestDirPath + "\\" + ZipEntryList[i].Name;

                bool Ret = StreamToFile(ZipFile.GetInputStream(nIndexOfEntryList[i]), ZipEntryList[i], DestFileName);
                if (Ret == false)
                {
                    ZipFile.Close();
                    return EStatus.WriteFail;
                }
            }
            ZipFile.Close();
            return EStatus.Success;
        }

        /// <summary>
        /// 解壓縮單一檔案
        /// </summary>
        /// <param name="szZipFile">Zip 檔案</param>
        /// <param name="szSrcFile">受壓縮的原始檔案（相對於 Zip 檔路徑）</param>
        public static EStatus UnzipOneFile(string szZipFile, string szSrcFile)
        {
            // A null destination makes the entry be written under its own name, resolved against
            // the current directory.
            return UnzipOneFile(szZipFile, szSrcFile, null);
        }

        /// <summary>
        /// 解壓縮單一檔案
        /// </summary>
        /// <param name="szZipFile">Zip 檔案</param>
        /// <param name="szSrcFile">受壓縮的原始檔案（相對於 Zip 檔路徑）</param>
        /// <param name="szDstFile">解壓縮檔案存放路徑（NULL 表示為原始路徑）</param>
        public static EStatus UnzipOneFile(string szZipFile, string szSrcFile, string szDstFile)
        {
            if (szZipFile.Length == 0 || szSrcFile.Length == 0)
            {
                return EStatus.NoName;
            }

            ZipEntry ZipEntry;
            int nIndexOfEntry = 0;
            ZipFile ZipFile = new ZipFile(File.OpenRead(szZipFile));
            // Matching compares names with '\' separators, so szSrcFile must use '\' between
            // folders.
            ZipEntry = FindEntry(ZipFile, szSrcFile, out nIndexOfEntry);


            if (ZipEntry == null)
            {
                ZipFile.Close();
                return EStatus.EOF;
            }

            bool Ret = false;
            if (szDstFile == null)
            {
                // ZipEntry.Name keeps its '/' separators here and is resolved against the
                // process's current directory.
                Ret = StreamToFile(ZipFile.GetInputStream(nIndexOfEntry), ZipEntry, ZipEntry.Name);
            }
            else
            {
                Ret = StreamToFile(ZipFile.GetInputStream(nIndexOfEntry), ZipEntry, szDstFile);
            }
            if (Ret == false)
            {
                ZipFile.Close();
                return EStatus.WriteFail;
            }


            ZipFile.Close();
            return EStatus.Success;
        }

        /// <summary>
        /// Zip 註解
        /// </summary>
        /// <param name="szFullName">檔案路徑</param>
        /// <returns>註解內容</returns>
        public static string GetComment(string szFullName)
        {
            // Stays "" when fewer than MAXCOMMENT bytes could be read.
            string szComment = "";

            FileStream Stream = new FileStream(szFullName, FileMode.Open);
            byte[] Data = new byte[MAXCOMMENT];
            // Moves to MAXCOMMENT bytes before the end of the file; for a file shorter than that,
            // the offset is negative and Seek throws an exception.
            Stream.Seek(Stream.Length - MAXCOMMENT, SeekOrigin.Begin);
            int Length = Stream.Read(Data, 0, MAXCOMMENT);
            Stream.Close();

            //假設有註解
            if (Length == MAXCOMMENT)
            {
                int nIndex = -1; //存放註解開始的位置
                // Searches backwards for the last zero byte and takes everything after it as the
                // comment; if no zero byte is found, nIndex stays -1 and all 450 bytes are
                // decoded.
                for (int i = MAXCOMMENT - 1; i >= 0; --i)
                {
                    if (Data[i] == 0x00) //註解前會補上 0x00
                    {
                        nIndex = i;
                        break;
                    }
                }
                UTF8Encoding Encode = new UTF8Encoding();

                // If the last zero byte is at index 440, the count is 450 - 1 - 440 = 9, so bytes
                // 441 to 449 are decoded as UTF-8.
                szComment = Encode.GetString(Data, nIndex + 1, MAXCOMMENT - 1 - nIndex);
            }
            Stream.Close();
            return szComment;
        }

        //搜尋符合目的地的Entry
        private static ZipEntry FindEntry(ZipFile zip, string szSrcFile, out int nIndexOfEntry)
        {
            // The first matching name is returned, so any later entry with the same name is never
            // reached.
            for (int i = 0; i < zip.Count; i++)
            {
                ZipEntry ZipEntry = zip[i];
                string szname = ZipEntry.Name.Replace(@"/", @"\");  //Zip裡頭Delimiter是/, 需換成 "\"
                if (Str.Equ(szname, szSrcFile))
                {
                    {
                        nIndexOfEntry = i;
                        return ZipEntry;
                    }
                }
            }
            // Returns -1 together with null, so callers test the entry and not the index.
            nIndexOfEntry = -1;
            return null;
        }

        private static List<ZipEntry> FindDirectoryFile(ZipFile zip, string szSearchDir, out List<int> nIndexOfEntryList)
        {

            List<ZipEntry> ZipEntryList = new List<ZipEntry>();
            nIndexOfEntryList = new List<int>();
            // Makes the folder name use '\' separators with one trailing '\' and no leading one;
            // for example, "/prog/" and "prog" both become "prog\".
            string szDir = szSearchDir.Replace(@"/", @"\").Trim('\\') + "\\";
            for (int i = 0; i < zip.Count; i++)
            {
                ZipEntry ZipEntry = zip[i];
                string szname = ZipEntry.Name.Replace(@"/", @"\");  //Zip裡頭Delimiter是/, 需換成 "\"
                // Takes files whose path starts with the folder or contains it as a later folder,
                // including files in its subfolders; "prog\a.nc" and "x\prog\b.nc" match "prog\",
                // but "myprog\c.nc" does not, because of the leading '\'.
                if (!ZipEntry.IsDirectory && (szname.StartsWith(szDir) || szname.IndexOf("\\" + szDir) >= 0))
                {
                    ZipEntryList.Add(ZipEntry);
                    nIndexOfEntryList.Add(i);
                }
            }
            return ZipEntryList;
        }

        //Entry 名稱須為相對路徑且不可含有上層目錄 ".."
        private static bool IsRelativeEntryName(string szEntryName)
        {
            // Accepts both kinds of separator; "a/../b" splits into "a", "..", "b" and is
            // rejected, and a colon anywhere rejects drive letters and similar names.
            string szName = szEntryName.Replace('/', '\\');
            if (Path.IsPathRooted(szName) || szName.IndexOf(':') >= 0)
            {
                return false;
            }
            foreach (string szPart in szName.Split('\\'))
            {
                // Trim also rejects segments such as ".. " that have spaces around them.
                if (szPart.Trim() == "..")
                {
                    return false;
                }
            }
            return true;
        }

        //將內容串流寫到szDstFile
        private static bool StreamToFile(Stream stream, ZipEntry entry, string szDstFile)
        {
            byte[] Data = new byte[65536];  //64K
            try
            {
                string path = Disk.File.Path(szDstFile);
                Disk.Dir.CheckAndCreate(path);

                int Length;
                // FileMode.Create overwrites an existing file at szDstFile.
                FileStream FileStream = new FileStream(szDstFile, FileMode.Create);
                while (true)
                {
                    Length = stream.Read(Data, 0, Data.Length);
                    if (Length > 0)
                    { FileStream.Write(Data, 0, Length); }
                    else
                    { break; }
                }

                System.IO.FileInfo NewFileInfo = new System.IO.FileInfo(szDstFile);
                // Copies the entry's stored external attributes onto the new file; the raw value
                // is cast directly to FileAttributes flags.
                NewFileInfo.Attributes = (FileAttributes)entry.ExternalFileAttributes;
                FileStream.Close();

            }
            catch
            {
                // Any exception, including one from creating the folder or setting the attributes,
                // becomes false, which callers turn into WriteFail.
                return false;
            }
            return true;

        }

    }
}
