/*
 * Holds a CNC version as a System.Version, built from a dotted string, an existing Version, or a
 * packed decimal integer whose digits are split into parts. Only the integer constructor sets the
 * raw Version property; the other two constructors leave it at 0. All the part accessors and
 * ToString read m_Version.
 */
#region Using Directives

using System;

#endregion

namespace Calleno.MMICommon.CNCVersionClass
{
    internal class CNCVersion
    {
        private Version m_Version;
        /// <summary>
        /// Raw packed number from the integer constructor; it stays 0 otherwise.
        /// </summary>
        private int m_nVersion;

        public CNCVersion(int Ver)
        {
            m_nVersion = Ver;

            ConvertVer(Ver);
        }

        public CNCVersion(string Ver)
        {
            // Version(string) throws on text that is not two to four dotted numbers.
            m_Version = new Version(Ver);
        }

        public CNCVersion(Version Ver)
        {
            m_Version = Ver;
        }

        public int Version
        {
            get
            {
                return (m_nVersion);
            }
        }
        public int MainVersion
        {
            get
            {
                return (m_Version.Major);
            }
        }
        public int SubVersion
        {
            get
            {
                return (m_Version.Minor);
            }
        }
        public int FixVersion
        {
            get
            {
                return (m_Version.Build);
            }
        }
        /// <summary>
        /// Returns -1 when m_Version was built with three parts, which ConvertVer does for a zero
        /// branch.
        /// </summary>
        public int BranchVersion
        {
            get
            {
                return (m_Version.Revision);
            }
        }

        public override string ToString()
        {
            return (m_Version.ToString());
        }

        /// <summary>
        /// Splits the decimal digits into 2 main, 3 sub, 3 fix and the rest as branch. For example,
        /// 1000100201 gives "10", "001", "002" and "01", so 10.1.2.1. A positive value with fewer
        /// than eight digits makes Substring throw.
        /// </summary>
        private void ConvertVer(int nVersionNumber)
        {
            int nMainVer = 0, nSubVer = 0, nFixVer = 0, nBranchVer = 0;
            string szVer = nVersionNumber.ToString();

            if (nVersionNumber > 0)
            {
                nMainVer = Num.FastIntParse(szVer.Substring(0, 2));
                nSubVer = Num.FastIntParse(szVer.Substring(2, 3));
                nFixVer = Num.FastIntParse(szVer.Substring(5, 3));
                nBranchVer = Num.FastIntParse(szVer.Substring(8));
            }
            if (nBranchVer == 0)
            {
                m_Version = new Version(nMainVer, nSubVer, nFixVer);
            }
            else
            {
                m_Version = new Version(nMainVer, nSubVer, nFixVer, nBranchVer);
            }
        }
    }
}
