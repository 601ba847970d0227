/*
 * Provides static file, directory and disk helpers for the MMI. Disk.File and Disk.Dir wrap
 * System.IO for path parsing, existence checks, copies, moves and deletes. The outer Disk methods
 * measure sizes and free space; GetFreeSpace reduces a path to its device root through GetRootDisk
 * and GetCEDevice before calling WinApi.GetDiskFreeSpaceEx. The safe copy paths stage new content
 * as "<dest>.bak" and park the old destination as "<dest>.bak2" before swapping them. Most helpers
 * report failure by returning false, an empty string or zero, or by showing a message box, while
 * the CopyFileEx-based Disk.CopyFile throws IOException.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;        //Message box

//for File Version
using System.Diagnostics;

//for disk drive query
using System.ComponentModel;
using System.Runtime.InteropServices;

using MI.OpenInstaller;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Threading;
using Calleno.MMICommon.Tools;           //for system disk
using static Calleno.MMICommon.Tools.DiskEnum;

namespace Calleno.MMICommon.Tools
{
    public class Disk
    {
        /// <summary>
        /// Static helpers for single files. The name helpers pass straight through to
        /// System.IO.Path, so a path that ends in a separator, such as "C:\test\", yields an empty
        /// file name.
        /// </summary>
        public class File
        {
            /// <summary>
            /// Get file name and ext name from a full pathname
            /// Like "C:\test\a.nc" to "a.nc"
            /// <param name="szFullname">Full pathname</param>
            /// <returns>File name</returns>
            /// </summary>
            public static string NameAndExt(string szFullname)
            {
                return System.IO.Path.GetFileName(szFullname);
            }
            /// <summary>
            /// Get file path from a full pathname
            /// Like "C:\test\a.nc" to "C:\test"
            /// <param name="szFullname">Full pathname</param>
            /// <returns>File path</returns>
            /// </summary>
            public static string Path(string szFullname)
            {
                return System.IO.Path.GetDirectoryName(szFullname);
            }
            /// <summary>
            /// Get pure file name from a full pathname
            /// Like "C:\test\a.nc" to "a"
            /// <param name="szFullname">Full pathname</param>
            /// <returns>File name</returns>
            /// </summary>
            public static string Name(string szFullname)
            {
                return System.IO.Path.GetFileNameWithoutExtension(szFullname);
            }
            /// <summary>
            /// Get pure file name from a full pathname
            /// Like "C:\test\a.nc" to ".nc"
            /// <param name="szFullname">Full pathname</param>
            /// <returns>File ext name</returns>
            /// </summary>
            public static string Ext(string szFullname)
            {
                return System.IO.Path.GetExtension(szFullname);
            }
            /// <summary>
            /// Check if ext name equals to a string
            /// Like "C:\test\a.nc" equal to ".nc"
            /// <param name="szFullname">Full pathname</param>
            /// <param name="szExt">File ext name</param>
            /// <returns>Result</returns>
            /// </summary>
            public static bool ExtEqu(string szFullname, string szExt)
            {
                // GetExtension returns the extension with its dot, ".nc" for "C:\test\a.nc", or an
                // empty string when there is none, and that value is what Str.Equ compares with
                // szExt.
                return Str.Equ(System.IO.Path.GetExtension(szFullname), szExt);
            }
            /// <summary>
            /// Check if ext name not equals to a string
            /// Like "C:\test\a.nc" not equal to ".nc"
            /// <param name="szFullname">Full pathname</param>
            /// <param name="szExt">File ext name</param>
            /// <returns>Result</returns>
            /// </summary>
            public static bool ExtNotEqu(string szFullname, string szExt)
            {
                return Str.NotEqu(System.IO.Path.GetExtension(szFullname), szExt);
            }

            //Check the file name is Valid
            public static bool IsValidFilename(string ProgFilename)
            {
                // The space counts as an invalid character too. Each entry is searched as a
                // substring, so one occurrence anywhere rejects the name, and an empty name
                // passes.
                string[] invalidChar = { "\"", "<", ">", "|", ":", "*", "?", @"\", "/", " " };

                int i;

                for (i = 0; i < invalidChar.Length; i++)
                {
                    if (ProgFilename.IndexOf(invalidChar[i]) != -1)
                        return false;
                }
                return true;
            }

            //Check the file name is the same
            public static bool PathEqu(string szFile1, string szFile2)
            {
                // GetFullPath resolves relative parts first, so "C:\a\..\b.nc" and "C:\b.nc"
                // become the same string before Str.Equ compares them.
                string fileFullName1 = System.IO.Path.GetFullPath(szFile1);
                string fileFullName2 = System.IO.Path.GetFullPath(szFile2);

                if (Str.Equ(fileFullName1, fileFullName2))
                    return true;
                else
                    return false;
            }

            //Check the file name is Valid NC File format
            public static bool IsValidExtension(string ProgFilename, string FilenameFilters)
            {
                // Any "*.*" entry in the filter list accepts every file name without checking
                // extensions.
                if (FilenameFilters.IndexOf("*.*") >= 0)
                    return true;

                // Filters are separated by ";". For "*.nc;*.txt" the loop compares the file's
                // extension with ".nc" and then ".txt", returning at the first match.
                foreach (string filter in FilenameFilters.Split(";".ToCharArray()))
                {
                    string filterExt = Ext(filter);
                    if (ExtEqu(ProgFilename, filterExt))
                        return true;
                }
                return false;
            }
            //Check the file is MultiCoord 
            public static bool IsMultiCoordFile(string szFileName)
            {
                StreamReader aReadSeam = new StreamReader(szFileName);
                if (aReadSeam == null) return false;

                // Only the first five lines are examined. The file counts as multi-coordinate if
                // one of them contains "$1"; a file that ends sooner, or has no "$1" in those
                // lines, gives false.
                for (int i = 0; i < 5; i++)
                {
                    if (aReadSeam.EndOfStream == true)
                    {
                        aReadSeam.Close();
                        return false;
                    }

                    if (aReadSeam.ReadLine().IndexOf("$1") >= 0)
                    {
                        aReadSeam.Close();
                        return true;
                    }
                }
                aReadSeam.Close();
                return false;
            }

            /// <summary>
            /// Returns false for a missing directory; otherwise returns true as soon as one file
            /// matching the wildcard pattern still exists.
            /// </summary>
            public static bool CheckPattern(string szDir, string szSearchPattern)
            {
                if (Directory.Exists(szDir) == false)
                    return false;

                string[] files = Directory.GetFiles(szDir, szSearchPattern);
                for (int i = 0; i < files.Length; )
                {
                    string file = files[i++];
                    if (System.IO.File.Exists(file) == true)
                        return true;
                }
                return false;
            }

            public static void DeletePattern(string szDir, string szSearchPattern)
            {
                DeletePattern(szDir, szSearchPattern, "");
            }

            /// <summary>
            /// szExcludePattern is matched as a plain substring of the full path. An empty exclude
            /// deletes every match, while "keep" would spare "C:\d\keep.nc". The directory must
            /// exist, because Directory.GetFiles throws for a missing one.
            /// </summary>
            public static void DeletePattern(string szDir, string szSearchPattern, string szExcludePattern)
            {
                string[] files = Directory.GetFiles(szDir, szSearchPattern);
                for (int i = 0; i < files.Length; )
                {
                    string file = files[i++];
                    if ((szExcludePattern.Length == 0) || (file.IndexOf(szExcludePattern) < 0))
                        System.IO.File.Delete(file);
                }
            }
            public static bool GetCRC(string szFullname, ref string szCheckSum)
            {
                if (!System.IO.File.Exists(szFullname))
                {
                    szCheckSum = "";
                    return false;
                }

                // The CRC is formatted as eight uppercase hex digits with leading zeros, so 0x1A2B
                // becomes "00001A2B".
                szCheckSum = string.Format("{0:X8}", FileCrc32.GetFileCrc32(szFullname));
                return true;
            }

            /// <summary>
            /// Reads the expected CRC from the file name: the lowercased name without extension is
            /// split on "_", and the last piece is parsed as hex. "setup_1a2b3c4d.exe" gives
            /// "1a2b3c4d", which is 439041101. A name with no "_" parses the whole name, so "abc"
            /// gives 2748. Any parse error returns 0.
            /// </summary>
            public static long GetCrc32Signature(string filename)
            {
                long fileCrc32 = 0;
                try
                {
                    string[] splittingString = System.IO.Path.GetFileNameWithoutExtension(filename.ToLower()).Split("_".ToCharArray());
                    string lastString = splittingString[splittingString.Length - 1];
                    fileCrc32 = Convert.ToInt64(lastString, 16);
                }
                catch
                {
                }

                return fileCrc32;
            }
            public static bool CheckCRC(string szFullname)
            {
                if (!System.IO.File.Exists(szFullname))
                    return false;
                // Compares the CRC computed from the content with the one embedded in the name; a
                // missing file gives false before any CRC is computed.
                return (FileCrc32.GetFileCrc32(szFullname) == GetCrc32Signature(szFullname));
            }

            public static System.Diagnostics.Process CheckAndExecute(string szFullname, string szArgument)
            {
                if (!System.IO.File.Exists(szFullname))
                    return null;
                // Returns null when the file is missing; otherwise returns the started process
                // with szArgument as its command line.
                return System.Diagnostics.Process.Start(szFullname, szArgument);
            }

            public static void CheckAndRemove(string szFullname)
            {
                try
                {
                    // The attributes are reset to Normal first, so a read-only or hidden file can
                    // still be deleted. The return values of both WinApi calls are not checked,
                    // and only exceptions reach the message box.
                    WinApi.SetFileAttributes(szFullname, (int)FileAttributes.Normal);
                    WinApi.DeleteFile(szFullname);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
            }

            public static void CheckAndMove(string szSrcFullFileName, string szDescFullFileName)
            {
                // The destination directory is created before the source is checked. Any failed
                // move, such as onto an existing destination, is swallowed and leaves both files
                // as they were.
                Dir.CheckAndCreate(System.IO.Path.GetDirectoryName(szDescFullFileName));

                if (System.IO.File.Exists(szSrcFullFileName))
                {
                    try
                    {
                        System.IO.File.Move(szSrcFullFileName, szDescFullFileName);
                    }
                    catch
                    {
                    }
                }
            }

            /// <summary>
            /// move source file to destinate file
            /// </summary>
            /// <param name="szSrcFullFileName"></param>
            /// <param name="szDescFullFileName"></param>
            /// <param name="moveAction"></param>
            /// <returns>empty if move fail, else return effect file name</returns>
            public static string CheckAndMove(string szSrcFullFileName, string szDescFullFileName, EFileOP moveAction)
            {
                Dir.CheckAndCreate(System.IO.Path.GetDirectoryName(szDescFullFileName));

                string szDescFullFileNameEffect = szDescFullFileName;
                if (System.IO.File.Exists(szSrcFullFileName))
                {
                    try
                    {
                        switch (moveAction)
                        {
                            case EFileOP.OverWrite:     //just overwrite
                                if (System.IO.File.Exists(szDescFullFileNameEffect))
                                    System.IO.File.Delete(szDescFullFileNameEffect);
                                System.IO.File.Move(szSrcFullFileName, szDescFullFileNameEffect);
                                break;
                            // NonOverWrite appends "_1", "_2" and so on until the name is taken by
                            // neither a file nor a directory. With "C:\d\a.nc" and "C:\d\a_1.nc"
                            // both present, the file goes to "C:\d\a_2.nc".
                            case EFileOP.NonOverWrite:  //check if have filename , add suffix 
                                {
                                    string path = System.IO.Path.GetDirectoryName(szDescFullFileNameEffect);
                                    string file = System.IO.Path.GetFileNameWithoutExtension(szDescFullFileNameEffect);
                                    string ext = System.IO.Path.GetExtension(szDescFullFileNameEffect);

                                    int index = 1;      //start from 1
                                    while ((System.IO.File.Exists(szDescFullFileNameEffect) || System.IO.Directory.Exists(szDescFullFileNameEffect)))
                                    {
                                        szDescFullFileNameEffect = path + "\\" + file + "_" + index.ToString();
                                        if (ext.Length != 0)
                                            szDescFullFileNameEffect += ext;
                                        index++;
                                    }

                                    System.IO.File.Move(szSrcFullFileName, szDescFullFileNameEffect);
                                }
                                break;
                            default:
                                break;
                        }

                        // Returns the name actually used, which differs from szDescFullFileName
                        // when a suffix was added. Any exception while deleting or moving returns
                        // "".
                        return szDescFullFileNameEffect;
                    }
                    catch
                    {
                        return "";
                    }
                }
                else
                {
                    return "";
                }
            }
            public static void SetHidden(string szFullname)
            {
                FileInfo aFile = new System.IO.FileInfo(szFullname);
                // Assigning Hidden replaces every other attribute, so a read-only file loses
                // ReadOnly. Nothing changes only when the attributes are exactly Hidden.
                if (aFile.Attributes != System.IO.FileAttributes.Hidden)
                    aFile.Attributes = FileAttributes.Hidden;
            }

            public static void SetWritable(string szFullname)
            {
                if (System.IO.File.Exists(szFullname))
                {
                    FileInfo aFile = new System.IO.FileInfo(szFullname);
                    // Only the ReadOnly bit is cleared; Hidden, System and the other bits are
                    // kept.
                    if ((aFile.Attributes & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
                        aFile.Attributes &= ~System.IO.FileAttributes.ReadOnly;
                }
            }

            public static void SafeRename(string szNewFile, string szDstFile)
            {
                // If the new file is missing, the destination is left untouched.
                if (System.IO.File.Exists(szNewFile) == false)
                    return;

                // The old file is first moved aside to "<name>tmp", then the new file takes its
                // name, and only then is the old copy removed. An old "tmp" left behind is cleared
                // first so the move aside can succeed. A new file that could not take the name
                // gives it back to the old one.
                string szTmp = szDstFile + "tmp";
                CheckAndRemove(szTmp);
                CheckAndMove(szDstFile, szTmp);
                CheckAndMove(szNewFile, szDstFile);
                if (System.IO.File.Exists(szNewFile))
                    CheckAndMove(szTmp, szDstFile);
                CheckAndRemove(szTmp);
            }

            public static ulong GetSize(string szSrc)
            {
                FileInfo fiSrc = new FileInfo(szSrc);
                // A missing file counts as size 0.
                if (fiSrc.Exists == false)
                    return 0;
                return (ulong)fiSrc.Length;
            }


            /*
             * Use function to get FileVersion	
             */
            public static Version GetVersion(string szFile)
            {

                // A missing file reports version 0.0.0.0.
                if (!System.IO.File.Exists(szFile)) return new Version(0, 0, 0, 0);

                FileVersionInfo prod_ver = FileVersionInfo.GetVersionInfo(szFile);
                return new Version(prod_ver.FileMajorPart, prod_ver.FileMinorPart, prod_ver.FileBuildPart, prod_ver.FilePrivatePart);
            }

            /**
             * Use function to copy file
             */
            public static bool CopyFile(string szSrcFile, string szDstFile, bool bRemoveSrc, bool bSafe)
            {
                FileInfo fiSrc = new FileInfo(szSrcFile);
                FileInfo fiDst = new FileInfo(szDstFile);

                // The same-file check compares the strings as given, so two different spellings of
                // one path are not caught here.
                if ((System.IO.File.Exists(szSrcFile) == false)
                    || (szSrcFile == szDstFile))
                    return false;

                if (System.IO.File.Exists(szDstFile) == true)
                {
                    // An existing destination is replaced either through the staged SafeCopy or by
                    // an overwriting copy. A new destination gets its directory created and a
                    // non-overwriting copy.
                    if (bSafe)
                    {
                        if (SafeCopy(fiSrc.FullName, fiDst.FullName) == false)
                            return false;
                    }
                    else if (SystemCopy(fiSrc.FullName, fiDst.FullName, true) == false)
                        return false;
                }
                else
                {
                    Dir.CheckAndCreate(Path(szDstFile));
                    if (SystemCopy(fiSrc.FullName, fiDst.FullName) == false)
                        return false;
                }

                // The source is removed only after the copy steps succeed.
                if (bRemoveSrc)
                    CheckAndRemove(fiSrc.FullName);
                return true;
            }

            /// <summary>
            /// Get file content
            /// </summary>
            /// <param name="szFullpathFileName">Full path & file name</param>
            /// <returns>File content</returns>
            /// This function is used to get file content, Only one line content is valid
            public static string GetFileContent(string szFullpathFileName)
            {
                // Returns only the first line. On any open or read error the result stays "", and
                // an empty file gives null from ReadLine.
                string szRet = "";
                StreamReader reader = null;

                try
                {
                    reader = new StreamReader(szFullpathFileName);
                    if (reader != null)
                    {
                        szRet = reader.ReadLine();
                    }
                }
                catch
                {

                }

                if (reader != null)
                {
                    reader.Close();
                }

                return szRet;
            }


            /// <summary>
            /// Specify Local File to Exist()
            /// </summary>
            public static bool Exist(string szFile)
            {
                // In TCP mode the path is checked on the remote side through OcApiTCP rather than
                // on the local file system.
                if (OcApiTCP.IsTCPMode() == true)
                {
                    return OcApiTCP.TCPFileExists(szFile);
                }
                return System.IO.File.Exists(szFile);
            }

            /// <summary>
            /// Specify Local File to Exist()
            /// </summary>
            public static bool CncExist(string szFile)
            {
                // Follows the same rule as Exist: TCP mode asks OcApiTCP, otherwise the local file
                // system is checked.
                if (OcApiTCP.IsTCPMode() == true)
                {
                    return OcApiTCP.TCPFileExists(szFile);
                }
                return System.IO.File.Exists(szFile);
            }

            //Get File Last Modify Time
            public static System.DateTime LastModifyTime(string szFileName)
            {
                System.IO.FileInfo fInfo = new System.IO.FileInfo(szFileName);
                // A missing file reports the current time as its last write time.
                if (fInfo.Exists == false)
                    return System.DateTime.Now;
                return fInfo.LastWriteTime;
            }

            /// <summary>
            /// File Operate (copy and other) ensure that not overwrite when fail
            /// </summary>
            /// <param name="szSrcFile">source file</param>
            /// <param name="szDesFile">destinate file</param>
            /// <returns>result</returns>
            private static bool SafeCopy(string szSrcFile, string szDesFile)
            {
                bool bSucess = true;

                try
                {
                    // Copies to "<dest>.bak" first and parks the old destination as "<dest>.bak2"
                    // before renaming the copy into place. If a step fails, the old content
                    // survives either under its own name or as ".bak2". For "C:\p.nc" the names
                    // used are "C:\p.nc.bak" and "C:\p.nc.bak2".
                    System.IO.File.Copy(szSrcFile, szDesFile + ".bak", true);
                    CheckAndRemove(szDesFile + ".bak2");
                    if (System.IO.File.Exists(szDesFile))
                        System.IO.File.Move(szDesFile, szDesFile + ".bak2");   // ensure not overwrite
                    System.IO.File.Move(szDesFile + ".bak", szDesFile);  // move to destinate
                    CheckAndRemove(szDesFile + ".bak2");
                }
                catch (Exception ex)
                {
                    // Errors are shown in a message box and reported as false rather than thrown.
                    MessageBox.Show(ex.ToString());
                    bSucess = false;
                }
                return bSucess;
            }

            private static bool SystemCopy(string szSrcFile, string szDesFile)
            {
                bool bResult = SystemCopy(szSrcFile, szDesFile, false);
                return bResult;
            }

            private static bool SystemCopy(string szSrcFile, string szDesFile, bool bOverWrite)
            {
                try
                {
                    // Without bOverWrite, File.Copy throws when the destination exists; that is
                    // caught here, shown and returned as false.
                    System.IO.File.Copy(szSrcFile, szDesFile, bOverWrite);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                    return false;
                }
                return true;
            }

        }
        /// <summary>
        /// Static helpers for directories. Paths are joined with "\\", and most methods treat a
        /// missing directory as empty or absent.
        /// </summary>
        public class Dir
        {
            /// <summary>
            /// create local directory if it does not exist
            /// </summary>
            /// <param name="szDir">total path for directory</param>
            /// This function is used to check the local directory whether exist.
            public static void CheckAndCreate(string szDir)
            {
                if (System.IO.Directory.Exists(szDir) == false)
                {
                    // CreateDirectory also creates any missing parent directories.
                    System.IO.Directory.CreateDirectory(szDir);
                }
            }

            /// <summary>
            /// clear the existed directory
            /// </summary>
            /// <param name="target_dir">total path for the specified directory</param>
            /// <returns>result</returns>
            /// This function is used to clear the local directory whether exist.
            public static bool DeleteDirectory(string target_dir)
            {
                bool result = false;
                // GetFiles throws for a missing directory, so callers such as Dir.CheckAndRemove
                // check existence first.
                string[] files = System.IO.Directory.GetFiles(target_dir);
                string[] dirs = Directory.GetDirectories(target_dir);

                // 刪除文件屬性，使之可以隨便刪除
                foreach (string file in files)
                {
                    FileInfo info = new FileInfo(file);
                    info.Attributes &= ~(FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System);
                    info.Delete();
                }

                // Subdirectories are emptied recursively before the non-recursive
                // Directory.Delete, which succeeds only on an empty directory.
                foreach (string dir in dirs)
                {
                    DeleteDirectory(dir);
                }
                System.IO.Directory.Delete(target_dir, false);
                return result;
            }

            /// <summary>
            /// Check and Remove a specific
            /// </summary>
            /// <param name="szDir"></param>
            public static void CheckAndRemove(string szDir)
            {
                if (System.IO.Directory.Exists(szDir))
                {
                    DeleteDirectory(szDir);
                }
            }

            /// <summary>
            /// remove it and recreate again , will check out have enough space
            /// </summary>
            /// <param name="szDir"></param>
            /// <returns></returns>
            public static bool CheckAndReCreate(string szDir)
            {
                Dir.CheckAndRemove(szDir);
                // The free-space check needs 2048 bytes per path segment. "\Hard Disk\NC\Tmp"
                // splits into four parts (the leading empty one included), so it needs 8192 bytes,
                // and with less the method returns false after the old directory is already
                // removed.
                ulong dFreeSpace = Disk.GetFreeSpace(szDir);

                string[] szDirs = szDir.Split("\\".ToCharArray());
                ulong n = (ulong)szDirs.Length;

                if (dFreeSpace < 2048ul * n)
                    return false;

                System.IO.Directory.CreateDirectory(szDir);
                return true;
            }

            public static string CheckAndMove(string szSrcDirName, string szDescDirName, EDirectoryOP moveAction)
            {
                string szDescDirNameEffect = szDescDirName;
                if (System.IO.Directory.Exists(szSrcDirName))
                {
                    try
                    {
                        switch (moveAction)
                        {
                            // OverWrite deletes an existing destination with all its contents
                            // before moving.
                            case EDirectoryOP.OverWrite:        //just overwrite
                                if (System.IO.Directory.Exists(szDescDirNameEffect))
                                    System.IO.Directory.Delete(szDescDirNameEffect, true);
                                System.IO.Directory.Move(szSrcDirName, szDescDirNameEffect);
                                break;
                            case EDirectoryOP.NonOverWrite:     //check if have dirname , add suffix 
                                {
                                    int index = 1;      //start from 1
                                    while ((Directory.Exists(szDescDirNameEffect) || System.IO.File.Exists(szDescDirNameEffect)))
                                    {
                                        // The suffix is always added to the original name, so the
                                        // tries go "D:\x_1", "D:\x_2" and so on, never "D:\x_1_1".
                                        szDescDirNameEffect = szDescDirName + "_" + index.ToString();
                                        index++;
                                    }
                                    System.IO.Directory.Move(szSrcDirName, szDescDirNameEffect);
                                }
                                break;
                            default:
                                break;
                        }

                        // Returns the directory name actually used, or "" when the move throws or
                        // the source is missing.
                        return szDescDirNameEffect;
                    }
                    catch
                    {
                        return "";
                    }
                }
                else
                {
                    return "";
                }
            }

            /// <summary>
            /// Get all files from a directory
            /// </summary>
            /// <param name="szSrcDir"></param>
            /// <returns></returns>
            public static List<string> GetFiles(string szSrcDir, bool bRecursive)
            {
                return GetFiles(szSrcDir, "", bRecursive);
            }

            /// <summary>
            /// szPattern is a case-insensitive substring of the file name, not a wildcard. An empty
            /// pattern matches every file, because IndexOf of an empty string returns 0.
            /// </summary>
            public static List<string> GetFiles(string szSrcDir, string szPattern, bool bRecursive)
            {
                List<string> szFileList = new List<string>();
                DirectoryInfo diSrcDir = new DirectoryInfo(szSrcDir);
                if (diSrcDir.Exists == false)
                    return szFileList;

                FileInfo[] fiArray = diSrcDir.GetFiles();
                for (int i = 0; i < fiArray.Length; ++i)
                    if (fiArray[i].Name.IndexOf(szPattern, System.StringComparison.CurrentCultureIgnoreCase) >= 0)
                        szFileList.Add(szSrcDir + "\\" + fiArray[i].Name);

                if (bRecursive)
                {
                    DirectoryInfo[] diArray = diSrcDir.GetDirectories();
                    for (int i = 0; i < diArray.Length; ++i)
                    {
                        szFileList.AddRange(GetFiles(szSrcDir + "\\" + diArray[i].Name, szPattern, bRecursive));
                    }
                }

                return szFileList;
            }

            public static ulong GetSize(string szSrc)
            {
                return GetSize(new DirectoryInfo(szSrc));
            }

            /// <summary>
            /// Adds up file lengths recursively through all subdirectories; a missing directory
            /// counts as 0.
            /// </summary>
            public static ulong GetSize(DirectoryInfo diSrc)
            {
                ulong nSize = 0;
                if (diSrc.Exists == false)
                    return nSize;

                FileInfo[] fiArray = diSrc.GetFiles();
                for (int i = 0; i < fiArray.Length; ++i)
                    nSize += (ulong)fiArray[i].Length;

                DirectoryInfo[] diArray = diSrc.GetDirectories();
                for (int i = 0; i < diArray.Length; ++i)
                    nSize += GetSize(diArray[i]);

                return nSize;
            }

            public static bool Exist(string szDir)
            {
                if (OcApiTCP.IsTCPMode() == true)
                {
                    // TCP中的路徑為CE路徑無法使用Directory.Exist判別
                    return Exist(szDir, false);
                }
                else
                {
                    return Exist(szDir, true);
                }
            }

            /// <summary>
            /// [for CNC] override again, can choose to local or CNC to exist
            /// </summary>
            /// <param name="szDir"></param>
            /// <param name="isLocal"></param>
            /// <returns></returns>
            public static bool Exist(string szDir, bool isLocal)
            {
                // Local exceptions, such as a badly formed path, give false instead of
                // propagating. The remote check goes to OcApiTCP.TCPDirExists.
                bool bRingBack = false;
                if (isLocal)
                {
                    try
                    {
                        bRingBack = System.IO.Directory.Exists(szDir);
                    }
                    catch
                    {
                    }
                }
                else
                    bRingBack = OcApiTCP.TCPDirExists(szDir);

                return bRingBack;
            }

            /// <summary>
            /// Copy a Directory , support whether overwrite and copy Directory recursive
            /// </summary>
            /// <param name="szSrcDir">source dir</param>
            /// <param name="szDesDir">destinate dir</param>
            /// <param name="isCopySubDir">Copy Directory Recursive</param>
            /// This function is copy a Directory , support whether overwrite and copy Directory recursive
            public static void Copy(string szSrcDir, string szDesDir, bool isCopySubDir)
            {
                DirectoryInfo dir = new DirectoryInfo(szSrcDir);
                // The subdirectory list is taken before the destination is created, so a
                // destination nested inside the source is not copied into itself.
                DirectoryInfo[] subDirs = dir.GetDirectories();

                // If the source directory does not exist, show a message.
                if (!dir.Exists)
                {
                    MessageBox.Show("Source directory does not exist or could not be found: " + szSrcDir);
                }

                // If the destination directory does not exist, create it.
                if (!Directory.Exists(szDesDir))
                {
                    Directory.CreateDirectory(szDesDir);
                }


                // Get the files in the directory and copy them to the new location.
                FileInfo[] files = dir.GetFiles();
                foreach (System.IO.FileInfo file in files)
                {
                    string temppath = Path.Combine(szDesDir, file.Name);
                    // Files already at the destination are overwritten.
                    file.CopyTo(temppath, true);
                }

                // If copying subdirectories, copy them and their contents to new location.
                if (isCopySubDir)
                {
                    foreach (System.IO.DirectoryInfo subdir in subDirs)
                    {
                        string temppath = Path.Combine(szDesDir, subdir.Name);
                        Copy(subdir.FullName, temppath, isCopySubDir);
                    }
                }
            }
        }
        /// <summary>
        /// Returns total free bytes on the volume holding szDir. Null or empty input, or a failed
        /// API call, gives 0.
        /// </summary>
        public static ulong GetFreeSpace(string szDir)
        {
            if (szDir == null || szDir.Length == 0)
                return 0;

            bool bResult;
            ulong FreeBytesAvailable = 0;
            ulong TotalNumberOfBytes = 0;
            ulong TotalNumberOfFreeBytes = 0;

            string szDrv = "";
            // Paths under "\Network" go to the API whole; every other path is reduced to its
            // device root first.
            if (szDir.StartsWith(@"\Network", System.StringComparison.OrdinalIgnoreCase) == true)
                szDrv = szDir;
            else
                szDrv = GetRootDisk(szDir);

            bResult = WinApi.GetDiskFreeSpaceEx(szDrv, ref FreeBytesAvailable, ref TotalNumberOfBytes, ref TotalNumberOfFreeBytes);

            if (bResult)
            {
                return TotalNumberOfFreeBytes;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Get WinCE Device ID
        /// Like "\flash" or "\Hard Disk"
        /// This is used for SetupAPI
        /// </summary>
        public static string GetRootDisk(string szPath)
        {
            if (szPath == null || szPath.Length == 0)
                return "";
            // Any path starting with "\Network", in any letter case, maps to "\Network" itself.
            if (szPath.StartsWith(@"\Network", System.StringComparison.OrdinalIgnoreCase) == true)
                return @"\Network";

            string szFullPath = "";
            string szDisk = "";
            szFullPath = System.IO.Path.GetFullPath(szPath);
            szDisk = GetCEDevice(szFullPath);

            return szDisk;
        }

        private static string GetCEDevice(string szPath)
        {
            string szFullPath = "";

            try
            {
                szFullPath = System.IO.Path.GetFullPath(szPath);
            }
            catch
            {
            }
            // Under Mono the full path comes back with "/" separators; the device is still its first segment.
            szFullPath = szFullPath.Replace(System.IO.Path.DirectorySeparatorChar, '\\');

            // Paths that do not start with a backslash, including drive-letter paths such as
            // "C:\x" and the empty string left by a failed GetFullPath, have no device and give
            // "".
            if (szFullPath.StartsWith("\\") == false)
            {
                return "";
            }

            // Splitting "\flash\nc\a.nc" gives "", "flash", "nc", "a.nc", so the device is
            // "\flash". "\\server" gives an empty second piece and returns "".
            string[] szFile = szFullPath.Split("\\".ToCharArray());
            if (szFile[1].Length == 0)
            {
                return "";
            }

            return "\\" + szFile[1];
        }

        public static bool CheckSpace(string szDir, string szFile)
        {
            return Disk.CheckSpace(szDir, szFile, 1);
        }

        public static bool CheckSpace(string szDir, string szFile, int nTimes)
        {
            FileInfo finfo = new FileInfo(szFile);
            // The file's size times nTimes must fit in the free space: a 10 MB file with nTimes 2
            // needs 20 MB free. FileInfo.Length throws if szFile does not exist.
            if ((ulong)(finfo.Length * nTimes) > Disk.GetFreeSpace(szDir))
                return false;

            return true;
        }

        /// <summary>
        /// Appends into the caller's list rather than returning a new one, walking all
        /// subdirectories and skipping ".HMF" files.
        /// </summary>
        public static void GetAllSubFiles(List<string> szFileList, string szSrcDir)
        {
            DirectoryInfo diSrcDir = new DirectoryInfo(szSrcDir);
            if (diSrcDir.Exists == false) return;

            FileInfo[] fiArray = diSrcDir.GetFiles();
            for (int i = 0; i < fiArray.Length; ++i)
                if (Str.NotEqu(fiArray[i].Extension, ".HMF"))		//新增排除/FlashDisk/HelicalTrans.HMF
                    szFileList.Add(szSrcDir + "\\" + fiArray[i].Name);

            DirectoryInfo[] diArray = diSrcDir.GetDirectories();
            for (int i = 0; i < diArray.Length; ++i)
                GetAllSubFiles(szFileList, szSrcDir + "\\" + diArray[i].Name);
        }

        public static ulong GetSize(string szSrc)
        {
            // An existing directory is sized recursively; anything else is treated as a file, and
            // a missing path counts as 0.
            if (System.IO.Directory.Exists(szSrc))
                return Disk.Dir.GetSize(szSrc);
            else
                return Disk.File.GetSize(szSrc);
        }

        public static ulong GetSize(List<string> szSrcList)
        {
            ulong nSize = 0;

            // Sums each entry's size, so a missing entry adds 0 and a file listed twice is counted
            // twice.
            for (int i = 0; i < szSrcList.Count; ++i)
                nSize += GetSize(szSrcList[i]);

            return nSize;
        }


        /// <summary>
        /// flush disk cache, for Flash Disk
        /// </summary>
        public static void WaitFileWriteBackDisk()
        {
            // Platforms with write-through return at once. Others block the calling thread for 5
            // seconds so the cache can reach the flash disk.
            if (Platform.isSupportDiskWriteThrough == true) //support writethrough
                return;

            int nFileCacheFlushDelayMs = 5000;           //give time to flush cache
            MMI_Thread.Sleep(nFileCacheFlushDelayMs);
        }

        /// <summary>
        /// Copy file by Ap2.Exe(Win32 API emulation)
        /// </summary>
        /// <param name="szSrc"></param>
        /// <param name="szDst"></param>
        /// <param name="options"></param>
        /// <param name="callback"></param>
        /// <param name="bRemoveSrc"></param>
        /// <param name="bSafe"></param>
        /// <returns></returns>
        public static bool CopyFile(string szSrc, string szDst, CopyFileOptions options, CopyFileCallback callback, bool bRemoveSrc, bool bSafe)
        {
            FileInfo fiSrc = new FileInfo(szSrc);
            FileInfo fiDst = new FileInfo(szDst);

            // The user callback is wrapped in a CopyProgress that knows both files; without a
            // callback, a null routine goes to CopyFileEx.
            CopyProgress.Routine cb = null;
            if (callback != null)
            {
                CopyProgress cp = new CopyProgress(fiSrc, fiDst, callback);
                cb = new CopyProgress.Routine(cp.CallbackHandler);
            }

            string szDstPath = File.Path(szDst);
            Dir.CheckAndCreate(szDstPath); 

            if (bSafe)
            {
                // Safe mode uses the same ".bak" and ".bak2" swap as SafeCopy, but failures come
                // out as IOException rather than a message box. A leftover ".bak" is removed first
                // so the copy starts clean.
                File.CheckAndRemove(fiDst.FullName + ".bak"); // ensure not overwrite
                bool cancel = false;
                bool result = WinApi.CopyFileEx(fiSrc.FullName, fiDst.FullName + ".bak", cb, IntPtr.Zero, ref cancel, (int)options);
                if (result == false)
                {
                    if (Marshal.GetLastWin32Error() == 0x70) // Disk is Full
                    {
                        // 0x70 disk is full while invoked by non-MMI modules, throw:no disk available
                        throw new IOException("Disk is Full");
                    }
                    else
                        throw new IOException(new Win32Exception().Message + "Error Code :" + Marshal.GetLastWin32Error().ToString());
                }

                File.CheckAndRemove(fiDst.FullName + ".bak2");
                if (System.IO.File.Exists(fiDst.FullName))
                    System.IO.File.Move(fiDst.FullName, fiDst.FullName + ".bak2");
                System.IO.File.Move(fiDst.FullName + ".bak", fiDst.FullName);
                File.CheckAndRemove(fiDst.FullName + ".bak2");
            }
            else
            {
                // Warning: not safe
                bool cancel = false;
                // The unsafe path copies straight onto the destination, so a failure part-way can
                // leave it partly written.
                bool result = WinApi.CopyFileEx(fiSrc.FullName, fiDst.FullName, cb, IntPtr.Zero, ref cancel, (int)options);
                if (result == false)
                    throw new IOException(new Win32Exception().Message);
            }

            // The source is removed only once the copy and any swap have finished, since every
            // failure above leaves by an exception.
            if (bRemoveSrc)
                File.CheckAndRemove(fiSrc.FullName);
            return true;
        }
    }
}
