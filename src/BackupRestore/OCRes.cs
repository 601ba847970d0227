/*
 * Backup item named OCRes. InitPath only sets the directory name and adds no path pairs, so the
 * list that GetPathList returns starts empty, and OCResCopy receives that same list instance. Both
 * copy directions, from the CNC and from an unpacked backup, are handed straight to OCResCopy.
 */
using System.Collections.Generic;

namespace Calleno.MMICommon.BackupRestore
{
    class OCRes : IBackupItem
    {
        IBackupCopy m_CopyFunc;
        List<PathPair> m_PathList;

        string m_szDirname;

        public OCRes()
        {
            m_PathList = new List<PathPair>();
            InitPath();
            InitCopyFunc();
        }

        public bool CopyCNCDataTo(string szDesDir)
        {
            return m_CopyFunc.CopyCNCDataTo(szDesDir);
        }

        public void CopyZipDataTo(string szZipDir, string szDesDir)
        {
            m_CopyFunc.CopyZipDataTo(szZipDir, szDesDir);
        }

        public string GetItemName()
        {
            return m_szDirname;
        }

        public List<PathPair> GetPathList()
        {
            return m_PathList;
        }

        private void InitPath()
        {
            m_szDirname = "OCRes";
        }

        private void InitCopyFunc()
        {
            m_CopyFunc = new OCResCopy(m_PathList);
        }
    }
}
