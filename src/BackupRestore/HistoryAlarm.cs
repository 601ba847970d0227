/*
 * Describes the HistoryAlarm backup item. It reports its name and path list, and passes both copy
 * directions to a HisAlarmCopy built over the same list object.
 */
namespace Calleno.MMICommon.BackupRestore
{
    using System.Collections.Generic;
    using Calleno.MMICommon.Tools;

    class HistoryAlarm : IBackupItem
    {
        IBackupCopy m_CopyFunc;
        private List<PathPair> m_PathList;
        private string m_szDirname;

        public HistoryAlarm()
        {
            m_PathList = new List<PathPair>();
            // The list is created before InitCopyFunc, so the copier receives this same, still
            // empty list. InitPath sets only the name and adds no paths.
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
            return m_szDirname  ;
        }

        public List<PathPair> GetPathList()
        {
            return m_PathList;
        }

        private void InitPath()
        {
            m_szDirname = "HistoryAlarm";
        }

        private void InitCopyFunc()
        {
            m_CopyFunc = new HisAlarmCopy(m_PathList);
        }
    }
}
