/*
 * Holds four version numbers and builds the display text from them once, in the constructor; the
 * properties only return the stored values.
 */
using System;

namespace Calleno.MMICommon.NKVersionClass
{
    public class NKVersion
    {
        private int m_nMajorVer;
        private int m_nMinorVer;
        private int m_nRelVer;
        private int m_nTestVer;
        private string m_szVersion;
        
        public NKVersion(int nMajorVer, int nMinorVer, int nRelVer, int nTestVer)
        {
            m_nMajorVer = nMajorVer;
            m_nMinorVer = nMinorVer;
            m_nRelVer = nRelVer;
            m_nTestVer = nTestVer;

            bool Beta_exist;

            Beta_exist = Convert.ToBoolean(m_nTestVer);
            

            bool Rel_exist;
            char TrueValue;

            Rel_exist = Convert.ToBoolean(m_nRelVer);
            // A nonzero release becomes a letter counted from A: 1 gives A and 2 gives B.
            TrueValue = (char)(m_nRelVer - 1 + 'A');

            String MajorString = m_nMajorVer.ToString();
            String MinorString = m_nMinorVer.ToString();
            String RelString = (Rel_exist == true) ? TrueValue.ToString() : "";
            String TestString = (Beta_exist == true) ? "(Beta" + m_nTestVer.ToString() + ")" : "";

            // For example, (2, 3, 1, 0) gives "2.3A " with a trailing space, and (2, 3, 0, 4)
            // gives "2.3 (Beta4)". The space is always added, even when there is no test part.
            m_szVersion = MajorString + "." + MinorString + RelString + " " + TestString;
        }

        public int Major
        {
            get { return m_nMajorVer; }
        }

        public int Minor
        {
            get { return m_nMinorVer; }
        }

        public int Release
        {
            get { return m_nRelVer; }
        }

        public int Test
        {
            get { return m_nTestVer; }
        }
        public string Text
        {
            get { return m_szVersion; }
        }
    }

}
