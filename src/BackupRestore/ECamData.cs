/*
 * Describes a backup item holding one file, ECam.xml from the CNC parameter directory, which is
 * stored as ECamData\ECam.xml in the archive. The constructor fills the path list first and only
 * then picks a copier, because the copier is built from that list. Every copy call is passed
 * straight to that copier.
 */
using System.Collections.Generic;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.BackupRestore
{
    class ECamData : IBackupItem
    {
        #region Field
        IBackupCopy m_CopyFunc;
        List<PathPair> m_PathList;
        string m_szDirname;
        #endregion

        #region Constructor
        public ECamData()
        {
            m_PathList = new List<PathPair>();
            InitPath();
            InitCopyFunc();
        }
        #endregion

        #region Public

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
        #endregion

        #region Private
        void InitPath()
        {
            m_szDirname = "ECamData";
            m_PathList.Add(new PathPair(Paths.CncDir.Param + @"\ECam.xml", m_szDirname + @"\ECam.xml"));
        }

        void InitCopyFunc()
        {
            // The copier is chosen once, at construction, so a later change of TCP mode does not
            // affect an existing instance.
            if (OcApiTCP.IsTCPMode())
            {
                m_CopyFunc = new CommonDipoleCopy(m_PathList);
            }
            else
            {
                m_CopyFunc = new CommonCopy(m_PathList);
            }
        }
        #endregion
    }
}
