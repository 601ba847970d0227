// Stand-in for the maker's file-name encoding helper (Encode, in namespace Calleno because src calls it from files that
// import no Calleno.OpenCNC namespace). A name read from a foreign disk may carry its bytes one per character; such a name
// (all characters below 0x100) is told apart as UTF-8 (when its bytes are valid UTF-8) or ANSI (the system code page) and
// decoded. Path segments that already hold wider characters are left as they are.
using System;
using System.Text;

namespace Calleno
{
    public static class Encode
    {
        public enum EStrType { TYPE_ANSI, TYPE_UTF8, TYPE_UNICODE }

        static readonly Encoding m_Utf8 = new UTF8Encoding(false, true);

        public static bool isASCII(string s)
        {
            foreach (char c in s) if (c > 0x7F) return false;
            return true;
        }

        static byte[] Bytes(string s)
        {
            foreach (char c in s) if (c > 0xFF) return null;
            return Array.ConvertAll(s.ToCharArray(), c => (byte)c);
        }

        public static EStrType GetEncodeType(string s)
        {
            byte[] b = Bytes(s);
            if (b == null) return EStrType.TYPE_UNICODE;
            try { m_Utf8.GetString(b); return EStrType.TYPE_UTF8; }
            catch (DecoderFallbackException) { return EStrType.TYPE_ANSI; }
        }

        public static string ANSIToUnicode(string s) { return Convert(s, Encoding.GetEncoding(ComponentApi.GetCodePage())); }
        public static string UTF8ToUnicode(string s) { return Convert(s, Encoding.UTF8); }

        static string Convert(string s, Encoding enc)
        {
            string[] parts = s.Split('\\', '/');
            int pos = 0;
            StringBuilder sb = new StringBuilder();
            foreach (string p in parts)
            {
                byte[] b = isASCII(p) ? null : Bytes(p);
                sb.Append(b == null ? p : enc.GetString(b));
                pos += p.Length;
                if (pos < s.Length) sb.Append(s[pos++]);
            }
            return sb.ToString();
        }
    }
}
