/*
 * Immutable pair of a file's path on the CNC and its path inside the backup; both are set once in
 * the constructor and only read afterwards.
 */
namespace Calleno.MMICommon.BackupRestore
{
    class PathPair
    {
        private string m_CNCPath;
        private string m_ZipPath;

        public PathPair(string CNCPath, string ZipPath)
        {
            m_CNCPath = CNCPath;
            m_ZipPath = ZipPath;
        }

        public string CNCPath
        {
            get
            {
                return m_CNCPath;
            }
        }

        public string ZipPath
        {
            get
            {
                return m_ZipPath;
            }
        }

    }
}
