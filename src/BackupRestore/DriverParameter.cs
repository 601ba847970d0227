/*
 * Backup item named DriverParameter whose path list stays empty. Both copy directions are passed
 * straight to a DrvParamCopy built from that list in the constructor.
 */
using System.Collections.Generic;

namespace Calleno.MMICommon.BackupRestore
{
    class DriverParameter :IBackupItem
    {
        IBackupCopy m_CopyFunc;
        List<PathPair> m_PathList;
        string m_szDirname;

        /// <summary>
        /// InitPath runs before InitCopyFunc so that the name and list are set before the copier
        /// receives the list.
        /// </summary>
        public DriverParameter()
        {
            m_PathList = new List<PathPair>();
            InitPath();
            InitCopyFunc();
        }

        #region Public Method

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

        /// <summary>
        /// Returns the list object itself, so a caller that changes it changes this item's list.
        /// </summary>
        public List<PathPair> GetPathList()
        {
            return m_PathList;
        }

        #endregion

        #region Private Method

        private void InitPath()
        {
            m_szDirname = "DriverParameter";
        }
        private void InitCopyFunc()
        {
            m_CopyFunc = new DrvParamCopy(m_PathList);
        }

        #endregion
    }
}
