// Stand-in for the maker's resource string map (Calleno.OpenCNC.ResMap): looks strings up in the string tables of the resource tree.
// String table: any *.xml file under <root>\<LANG>\String\ or <root>\Common\String\, in the form src's ResString merges:
//   <ResMap> <Message Key="MMI::Setup::CopyFail">Copy failed</Message> ... </ResMap>
// Roots come from AddRes; a root added later wins (Init adds Paths.Res.ListRes from last to first, so the maker root wins);
// a Locale set before the first AddRes reads the standard root of CncSettings.xml (MMIDir Shared + StdMMIResource).
// Within a root the language folder wins over Common. Locale picks the language folder: 0 ENG, 1 CHT, 119 CHS (other codes: ENG).
// Lookup of a key with no entry answers "" (callers test Length == 0 for a missing text); RemoteLookup answers null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Calleno.OpenCNC
{
    public static class ResMap
    {
        static readonly List<string> m_Roots = new List<string>();
        static Dictionary<string, string> m_Table = new Dictionary<string, string>();
        static int m_nLocale;
        static volatile bool m_bDirty;
        static readonly object m_Lock = new object();

        public static int Locale
        {
            get { return m_nLocale; }
            set { lock (m_Lock) { m_nLocale = value; m_bDirty = true; } }
        }

        /// <summary>The language folder of the last added root, e.g. "...\OCRes\CHT".</summary>
        public static string LocaleDirectory
        {
            get { lock (m_Lock) return (m_Roots.Count > 0 ? m_Roots[m_Roots.Count - 1] + "\\" : "") + LangDir(m_nLocale); }
        }

        /// <summary>The roots added so far, the winning one last.</summary>
        internal static string[] Roots { get { lock (m_Lock) return m_Roots.ToArray(); } }

        public static void AddRes(string szRoot)
        {
            if (string.IsNullOrEmpty(szRoot)) return;
            lock (m_Lock)
            {
                m_Roots.Remove(szRoot);
                m_Roots.Add(szRoot);
                m_bDirty = true;
            }
        }

        public static string Lookup(string szKey)
        {
            if (szKey == null) return "";
            string s;
            return Table.TryGetValue(szKey, out s) ? s : "";
        }

        /// <summary>Like Lookup, but null when the key has no entry, so callers can probe for texts.</summary>
        public static string RemoteLookup(string szKey)
        {
            string s;
            return szKey != null && Table.TryGetValue(szKey, out s) ? s : null;
        }

        static string LangDir(int nLocale)
        {
            switch (nLocale) { case 1: return "CHT"; case 119: return "CHS"; default: return "ENG"; }
        }

        /// <summary>The strings of the current roots and locale, read again after a change.</summary>
        static Dictionary<string, string> Table
        {
            get
            {
                if (!m_bDirty) return m_Table;
                // Before the program adds its roots (the messages of a PC-client start that fails), the standard root serves.
                string szShared = m_Roots.Count > 0 ? null : Cnc.LookupMMIDirs("Shared");
                string szStd = szShared == null ? null : szShared + "\\" + Cnc.LookupMMIDirs("StdMMIResource");
                lock (m_Lock) if (m_bDirty) { Reload(szStd); m_bDirty = false; }
                return m_Table;
            }
        }

        static void Reload(string szStd)
        {
            Dictionary<string, string> t = new Dictionary<string, string>();
            foreach (string root in m_Roots.Count > 0 || szStd == null ? m_Roots.ToArray() : new[] { szStd })
            {
                LoadDir(t, root + "\\Common\\String");
                LoadDir(t, root + "\\" + LangDir(m_nLocale) + "\\String");
            }
            m_Table = t;
        }

        static void LoadDir(Dictionary<string, string> t, string szDir)
        {
            string dir = OsPath(szDir);
            if (!Directory.Exists(dir)) return;
            string[] files = Array.FindAll(Directory.GetFiles(dir), f => string.Equals(Path.GetExtension(f), ".xml", StringComparison.OrdinalIgnoreCase));
            Array.Sort(files, StringComparer.OrdinalIgnoreCase);
            foreach (string f in files)
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(f);
                    foreach (XmlElement m in doc.SelectNodes("/ResMap/Message"))
                        if (m.HasAttribute("Key")) t[m.GetAttribute("Key")] = m.InnerText;
                }
                catch (Exception e) when (e is XmlException || e is IOException || e is UnauthorizedAccessException) { }
            }
        }

        /// <summary>The caller's backslash path in this system's form.</summary>
        internal static string OsPath(string s)
        {
            return Path.DirectorySeparatorChar == '\\' || s == null ? s : s.Replace('\\', Path.DirectorySeparatorChar);
        }
    }
}
