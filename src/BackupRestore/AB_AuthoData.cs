/*
 * Backup item for the authority XML file, with one path pair that maps AuthoManager.AuthoXMLPath
 * to that same path. Backing up first has AuthoManager write a local backup XML, copies only if
 * that gives a file name, and removes the maker backup XML afterwards; restoring is handed
 * straight to AB_CommonCopy.
 */
using System.Collections.Generic;

using Calleno.MMICommon.Authority;

namespace Calleno.MMICommon.BackupRestore
{
    class AB_AuthoData : IBackupItem
    {
        IBackupCopy m_CopyFunc;
        List<PathPair> m_PathList;

        string m_szDirname;

        public AB_AuthoData()
        {
            m_PathList = new List<PathPair>();
            InitPath();
            InitCopyFunc();
        }

        public bool CopyCNCDataTo(string szDesDir)
        {
            string szSourceFilePath = AuthoManager.BackupLocalXml();
            string szFileName = Tools.Disk.File.NameAndExt(szSourceFilePath);
            // An empty file name means the backup XML was not produced, so nothing is copied and
            // false is returned.
            if (szFileName.Length == 0)//backup xml file failed
            {
                return false;
            }
            bool Result = m_CopyFunc.CopyCNCDataTo(szDesDir);
            // Runs after the copy whatever its result, so the maker backup XML is removed even
            // when copying fails.
            AuthoManager.RemoveMakerBackupXml();
            return Result;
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
            m_szDirname = "AuthoData";
            m_PathList.Add(new PathPair(
                                    AuthoManager.AuthoXMLPath,
                                    AuthoManager.AuthoXMLPath));
        }

        private void InitCopyFunc()
        {
            m_CopyFunc = new AB_CommonCopy(m_PathList);
        }
    }
}
