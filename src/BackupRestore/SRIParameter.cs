/*
 * Backup item for two SRI data files in the CNC parameter directory, stored under SriParameter in
 * the backup. The copier is chosen once, at construction: the dipole copier in TCP mode, otherwise
 * the common copier, and both receive the same path list.
 */
using System.Collections.Generic;

namespace Calleno.MMICommon.BackupRestore
{
    class SRIParameter : IBackupItem
    {
        IBackupCopy m_CopyFunc;
        List<PathPair> m_PathList;

        string m_szDirname;

        public SRIParameter()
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

        public List<PathPair> GetPathList(){
            return m_PathList;
        }

        private void InitPath()
        {
            m_szDirname = "SriParameter";

            // Each pair maps a file in the CNC parameter directory to a path relative to the
            // backup root, for example SriParam.dat to SriParameter\SriParam.dat.
            m_PathList.Add(new PathPair(
                                Paths.CncDir.Param + @"\SriParam.dat",
                                @"SriParameter\SriParam.dat"));
            m_PathList.Add(new PathPair(
                                Paths.CncDir.Param + @"\SriReg.dat",
                                @"SriParameter\SriReg.dat"));
        }

        private void InitCopyFunc()
        {
            // The mode is read only here, so a change of TCP mode after construction does not
            // switch the copier.
            if (OpenCNC.OcApiTCP.IsTCPMode())
            {
                m_CopyFunc = new CommonDipoleCopy(m_PathList);
            }
            else
            {
                m_CopyFunc = new CommonCopy(m_PathList);
            }
        }
    }
}
