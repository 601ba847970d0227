/*
 * Utilities for NC program files: they check a file's name, its existence and whether it is
 * binary, test axis-group markers against the machine's current group count, and handle huge files
 * of 1,000,000 bytes or more that can have a companion .HMF file. A huge file counts as linked to
 * its HMF only when the HMF's first line equals a signature built from the huge file's last-write
 * time and size, so a change to either value breaks the link; GetCorrespondingHMF is that check
 * for DeleteHMF and LastWriteTime. A single static OCText, placed into a static panel by Initial,
 * is reused for every file load, so loads share its state. MergeHugeNc exports through HugeFile
 * and passes progress on to an optional callback.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.WinApiStruct;

namespace Calleno.MMICommon.Tools
{
    internal class NcFile
    {
        public enum EFileStatus
        {
            Normal = 0,
            NotFound,
            NameLengthExceed,
            IsBinary,
        }

        public static void Initial()
        {
            NcFilePanel.Controls.Add(NcFileOCText);
            NcFileOCText.OpMode = OCText.EOpMode.Loading;
        }

        public static bool isHugeFile(string szFilename)
        {
            if (!System.IO.File.Exists(szFilename))
                return false;

            FileInfo li_File = new FileInfo(szFilename);
            return isHugeFile(li_File);
        }

        public static bool isHugeFile(FileInfo fFile)
        {
            // The limit is inclusive: a file of exactly 1,000,000 bytes is huge, and a file that
            // does not exist never is.
            if (fFile.Exists && SIZE_HugeFile <= fFile.Length)
                return true;
            else
                return false;
        }

        public static bool DeleteHMF(string szNcFile)
        {
            string szHMFFile = GetCorrespondingHMF(szNcFile);
            // Null means no linked HMF was found; nothing is deleted and false is returned.
            if (null == szHMFFile)
                return false;
            else
            {
                Disk.File.CheckAndRemove(szHMFFile);
                return true;
            }
        }

        public static DateTime LastWriteTime(string szNcFile)
        {
            if (!System.IO.File.Exists(szNcFile))
                return new DateTime();

            FileInfo li_File = new FileInfo(szNcFile);
            // For a linked huge file, the HMF's time is reported instead of the huge file's own.
            if (isHugeFile(li_File))
            {//指向真正Nc檔
                string szHMFFilePath = GetCorrespondingHMF(szNcFile);
                if (null != szHMFFilePath)
                {
                    li_File = new FileInfo(szHMFFilePath);
                }
            }
            return li_File.LastWriteTime;
        }

        public static EFileStatus CheckNCFileValid(string szFileName)
        {
            // The trimmed name is used for both the path and the length check.
            szFileName = szFileName.Trim();
            string szFullPath = Paths.CncDir.NC + @"\" + szFileName;
            return CheckNCFileValid(szFullPath, szFileName);
        }

        public static EFileStatus CheckNCFileValid(string szFullPath, string szFileName)
        {
            // Characters above 256 count twice toward a limit of 31, e.g. 20 ASCII plus 6 wide
            // characters gives 26 + 6 = 32, which is rejected.
            int nWideCharCount = 0;
            char[] chs = szFileName.ToCharArray();
            for (int i = 0; i < chs.Length; i++)
            {
                if (chs[i] > 256)
                {
                    nWideCharCount++;
                }
            }
            // Checks run in order (length, existence, binary content); the first failure shows its
            // message and returns its status.
            if (chs.Length + nWideCharCount > 31)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AssignMain::NCNameLimit"));
                return EFileStatus.NameLengthExceed;
            }

            if (!System.IO.File.Exists(szFullPath))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Msg_FileNotFound"));
                return EFileStatus.NotFound;
            }

            if (isBinaryFile(szFullPath))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AssignMain::IsBinaryFile"));
                return EFileStatus.IsBinary;
            }

            return EFileStatus.Normal;
        }

        public static bool isFitAxesGpNumber(string szFilePath)
        {
            // Huge files get the fast check, which looks only at the first few meaningful lines
            // instead of scanning every marker.
            if (isHugeFile(szFilePath))
                return isFitAxesGpNumberByFastCheck(szFilePath);
            else
                return isFitAxesGpNumberByCompleteCheck(szFilePath);
        }

        public static int GetAxisGroupStartLineNo(string szFilePath, string szAxisGroupMark)
        {
            try
            {
                // Loads with the marker as the start argument and returns the resulting StartLine;
                // a failed load returns 0.
                NcFileOCText.LoadFile(szFilePath, szAxisGroupMark, "EOF");
            }
            catch
            {
                return 0;
            }
            int Res = NcFileOCText.StartLine;
            return Res;
        }

        public static bool MergeHugeNc(string szSrc, string szDst, CopyFileCallback callback)
        {
            bool Res = true;

            if (!System.IO.File.Exists(szSrc))
                return false;

            string szNcDstDir = Disk.File.Path(szDst);
            // The destination folder is created first so the export has somewhere to write.
            Disk.Dir.CheckAndCreate(szNcDstDir);
            // A handler is built only when a callback was given, and it is attached to the shared
            // static event just for this export.
            HugeFile.ProgressFn fn = null;
            if (null != callback)
            {
                MergeProgressData data = new MergeProgressData(szSrc, szDst, callback);
                fn = new HugeFile.ProgressFn(data.CallbackHandler);
            }
            HugeFile.ProgressEvent += fn;
            // A nonzero result from Export counts as failure: the destination path is shown in a
            // message and false is returned.
            if (0 != HugeFile.Export(szSrc, szDst))
            {
                Res = false;
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::LstCopyFail") + szDst);
            }
            HugeFile.ProgressEvent -= fn;

            return Res;
        }

        /// <summary>
        /// Holds the paths and the callback, because HugeFile's progress delegate passes only
        /// sizes; each progress call builds fresh FileInfo objects for the callback.
        /// </summary>
        private class MergeProgressData
        {
            private string _szSrc;
            private string _szDst;
            private CopyFileCallback _callback;

            public MergeProgressData(string szSrc, string szDst, CopyFileCallback callback)
            {
                _szSrc = szSrc;
                _szDst = szDst;
                _callback = callback;
            }

            public void CallbackHandler(long nFileSize, long nBytesTransferred)
            {
                _callback(new FileInfo(_szSrc), new FileInfo(_szDst), nFileSize, nBytesTransferred);
            }
        }

        private static Panel NcFilePanel = new Panel();
        private static OCText NcFileOCText = new OCText();
        private const int SIZE_HugeFile = 1000000;  // 大於一百萬Byte的檔視為巨檔 (1000000)
        private const int CHAR_PER_LINE = 256;

        /// <summary>
        /// 判斷是否是機種選項巨檔化的"巨檔"(內含"真正Nc檔")
        /// </summary>
        private static bool IsHugeFileConnected(string szHMFFilePath, string szHugeFilePath)
        {
            // Both files must exist before the HMF's first line is compared with the huge file's
            // signature.
            if (!System.IO.File.Exists(szHMFFilePath) || !System.IO.File.Exists(szHugeFilePath))
                return false;

            using (StreamReader lif_Reader = System.IO.File.OpenText(szHMFFilePath))
            {
                string szFileSignature = lif_Reader.ReadLine();
                lif_Reader.Close();
                if (Str.Equ(szFileSignature, GetFileSignature(szHugeFilePath)))
                    return true;
            }
            return false;
        }

        private static string GetFileSignature(string szFilePath)
        {
            WIN32_FIND_DATA FindFileData = new WIN32_FIND_DATA();
            string szFileSignature;
            IntPtr handle = System.IntPtr.Zero;
            handle = WinApi.FindFirstFile(szFilePath, ref FindFileData);
            if (handle != (IntPtr)WinApi.INVALID_HANDLE_VALUE)
            {
                // The signature joins high write time, low write time, high size and low size as
                // hex with no separators, e.g. a low size of 1,000,000 appears as f4240.
                szFileSignature = String.Format("{0:x}{1:x}{2:x}{3:x}",
                    FindFileData.ftLastWriteTime.dwHighDateTime,
                    FindFileData.ftLastWriteTime.dwLowDateTime,
                    FindFileData.nFileSizeHigh,
                    FindFileData.nFileSizeLow);
                WinApi.FindClose(handle);
            }
            else
                szFileSignature = "\0";
            return szFileSignature;
        }

        private static bool isBinaryFile(string szFilename)
        {
            // Only the first 1024 decoded characters are checked; any NUL among them marks the
            // file as binary, and an empty file is not binary.
            char[] chs = new char[1024];
            StreamReader sr = new StreamReader(szFilename);
            int n = sr.Read(chs, 0, 1024);
            for (int i = 0; i < n; ++i)
            {
                if (chs[i] == '\0')
                {
                    sr.Close();
                    return true;
                }
            }
            sr.Close();
            return false;
        }

        private static bool isFitAxesGpNumberByFastCheck(string szFilePath)
        {
            try
            {
                NcFileOCText.LoadFile(szFilePath, "BOF", "EOF");
            }
            catch
            {
                return false;
            }
            string szFirstAxisGpMark = "";
            // Counts only non-blank, non-comment lines that come before the first line starting
            // with "$", and stops after five of them.
            int nCheckLineNoMax = 0;
            for (int i = 0; i < NcFileOCText.LineCount; ++i)
            {
                if (5 <= nCheckLineNoMax)
                    break;

                string szSentence = NcFileOCText.LineText[i].Trim();
                if (false == szSentence.StartsWith("//") && 0 != szSentence.Length)
                {
                    if (true == szSentence.StartsWith("$"))
                    {
                        szFirstAxisGpMark = szSentence;
                        break;
                    }
                    nCheckLineNoMax++;
                }
            }

            // With one group, any marker line fails; with more, the first marker must start with
            // "$1", so a file with no marker also fails.
            if (1 == Machine.AxesGroup.CurrGpNum)
            {
                if (0 < szFirstAxisGpMark.Length)
                    return false;
            }
            else if (false == szFirstAxisGpMark.StartsWith("$1"))
            {
                return false;
            }
            return true;
        }

        private static bool isFitAxesGpNumberByCompleteCheck(string szFilePath)
        {
            try
            {
                NcFileOCText.LoadFile(szFilePath, "BOF", "EOF");
            }
            catch
            {
                return false;
            }

            int nFoundPos = NcFileOCText.Find("$", 0, int.MaxValue);
            int nLineNo;
            string szNcLine;
            int nCurrGpNum = Machine.AxesGroup.CurrGpNum;
            if (1 == nCurrGpNum)
            {
                while (0 <= nFoundPos)
                {
                    nLineNo = nFoundPos / CHAR_PER_LINE;
                    szNcLine = NcFileOCText.LineText[nLineNo].Trim();
                    // Only lines whose trimmed text starts with "$" count; a "$" elsewhere in a
                    // line is skipped by jumping to the next line.
                    if (szNcLine.StartsWith("$"))
                        return false;
                    nFoundPos = NcFileOCText.Find("$", (nLineNo + 1) * CHAR_PER_LINE, int.MaxValue);
                }
            }
            else
            {
                // Markers must run "$1", "$2", … in order, and their count must equal CurrGpNum,
                // e.g. with 2 groups, "$1" then "$2" passes, while "$1", "$2", "$3" fails once the
                // count reaches 3.
                int nMarkNum = 0;
                string szMark = "$" + (nMarkNum + 1);
                while (0 <= nFoundPos)
                {
                    nLineNo = nFoundPos / CHAR_PER_LINE;
                    szNcLine = NcFileOCText.LineText[nLineNo].Trim();
                    if (szNcLine.StartsWith("$"))
                    {
                        if (false == szNcLine.StartsWith(szMark))
                            return false;

                        nMarkNum++;
                        if (nCurrGpNum < nMarkNum)
                            return false;
                        szMark = "$" + (nMarkNum + 1);
                    }
                    nFoundPos = NcFileOCText.Find("$", (nLineNo + 1) * CHAR_PER_LINE, int.MaxValue);
                }
                if (nMarkNum != nCurrGpNum)
                    return false;
            }
            return true;
        }
        private static string GetCorrespondingHMF(string szHugeFilePath)
        {
            // Only the extension changes, e.g. PROG.NC pairs with PROG.HMF in the same folder.
            string szHMFFilePath = System.IO.Path.ChangeExtension(szHugeFilePath, "HMF");

            if (IsHugeFileConnected(szHMFFilePath, szHugeFilePath))
                return szHMFFilePath;
            else
                return null;
        }
    }
}
