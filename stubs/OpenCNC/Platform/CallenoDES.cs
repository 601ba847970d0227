// Stand-in for the maker's resource-file reader (Calleno.CallenoDES). On the real controller a
// resource file may be stored encrypted and this class would decode it; this stand-in decrypts
// nothing and holds no decoder: it opens the file exactly as it is on disk (the plain XML that res/
// holds). Both answer null when the file cannot be opened, as the callers test.
// Namespace Calleno: every caller lies under Calleno.MMICommon, not all of them import Calleno.OpenCNC.
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace Calleno
{
    public static class CallenoDES
    {
        static FileStream Open(string szPath)
        {
            try
            {
                return File.OpenRead(Path.DirectorySeparatorChar == '\\' ? szPath : szPath.Replace('\\', '/'));
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                return null;
            }
        }

        // The XML's own encoding declaration applies.
        public static XmlTextReader XmlReader(string szPath)
        {
            FileStream fs = Open(szPath);
            return fs == null ? null : new XmlTextReader(fs);
        }

        public static StreamReader Reader(string szPath)
        {
            FileStream fs = Open(szPath);
            return fs == null ? null : new StreamReader(fs, Encoding.UTF8, true);
        }
    }
}
