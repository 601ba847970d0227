// Stand-in for the maker's huge-NC-file helper (Calleno.OpenCNC.HugeFile): exports a huge NC file
// into a plain file at the destination, block by block, reporting (size, bytes done) through
// ProgressEvent. Export answers 0 on success, else a Win32-style error code (2 source not found,
// 3 path not found, 5 access denied, 29 write fault).
using System;
using System.IO;

namespace Calleno.OpenCNC
{
    public static class HugeFile
    {
        public delegate void ProgressFn(long nFileSize, long nBytesTransferred);
        public static event ProgressFn ProgressEvent;

        const int BLOCK = 1 << 20;

        static string OsPath(string s) { return Path.DirectorySeparatorChar == '\\' ? s : s.Replace('\\', '/'); }

        public static int Export(string szSrc, string szDst)
        {
            szSrc = OsPath(szSrc);
            szDst = OsPath(szDst);
            if (!File.Exists(szSrc)) return 2;
            string tmp = szDst + ".tmp";
            try
            {
                using (FileStream src = File.OpenRead(szSrc))
                using (FileStream dst = File.Create(tmp))
                {
                    long size = src.Length, done = 0;
                    byte[] buf = new byte[BLOCK];
                    ProgressEvent?.Invoke(size, 0);
                    int n;
                    while ((n = src.Read(buf, 0, buf.Length)) > 0)
                    {
                        dst.Write(buf, 0, n);
                        done += n;
                        ProgressEvent?.Invoke(size, done);
                    }
                }
                if (File.Exists(szDst)) File.Delete(szDst);
                File.Move(tmp, szDst);
                return 0;
            }
            catch (Exception e)
            {
                try { if (File.Exists(tmp)) File.Delete(tmp); } catch (IOException) { }
                if (e is DirectoryNotFoundException) return 3;
                if (e is UnauthorizedAccessException) return 5;
                if (e is IOException) return 29;
                throw;
            }
        }
    }
}
