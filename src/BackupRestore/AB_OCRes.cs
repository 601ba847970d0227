/*
 * Acts as the backup item named "OCRes": it reports that name and its path list, and passes both
 * copy directions to an AB_OCResCopy built over that list at construction.
 */
using System.Collections.Generic;
using Calleno.OpenCNC;

using Calleno.MMICommon.Tools;
namespace Calleno.MMICommon.BackupRestore
{
    class AB_OCRes : IBackupItem
    {
        private IBackupCopy m_CopyFunc;
        private List<PathPair> m_PathList;
        private string m_szDirname;



        public AB_OCRes()
        {
            // The list must exist before InitCopyFunc runs, because AB_OCResCopy is given
            // m_PathList; GetPathList returns that same list object, which starts empty.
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
            m_CopyFunc = new AB_OCResCopy(m_PathList);
        }
    };
}
