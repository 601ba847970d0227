/*
 * Backup item named "Registry" that covers two data files and passes all copying to an
 * AB_CommonCopy built over its path list. The constructor fills the list first, so the copier is
 * created with both pairs already in it.
 */
using System.Collections.Generic;

namespace Calleno.MMICommon.BackupRestore
{
    class AB_Registry : IBackupItem
    {
        IBackupCopy m_CopyFunc;
        List<PathPair> m_PathList;
        string m_szDirname;

        public AB_Registry()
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
            // Returns the field itself, so a caller that changes the list changes this item's
            // list.
            return m_PathList;
        }

        private void InitPath()
        {
            m_szDirname = "Registry";

            m_PathList.Add(new PathPair(Paths.CncDir.User + "\\Registry.dat", Paths.CncDir.User + "\\Registry.dat"));
            // The tool table pair has a different second path, under SysData\CNC, while
            // Registry.dat uses the same path on both sides.
            m_PathList.Add(new PathPair(Paths.CncDir.User + "\\ToolTable.dat", Paths.CncDir.SysData + "\\CNC\\ToolTable.dat"));
        }

        private void InitCopyFunc() 
        {     
            m_CopyFunc = new AB_CommonCopy(m_PathList);
        }
    }
}
