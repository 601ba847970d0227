/*
 * Describes one backup item: a single rotation parameter file that is stored under the RotData
 * folder in the archive. The constructor fills the path list and then picks a copy strategy:
 * CommonDipoleCopy in TCP mode, CommonCopy otherwise. The copy calls pass straight through to that
 * strategy.
 */
using System;
using System.Collections.Generic;
using Calleno.OpenCNC;
using Calleno.KrnlAPI;

namespace Calleno.MMICommon.BackupRestore
{
    // 備份 CimRot項目
    class RotData : IBackupItem
    {
        private IBackupCopy m_CopyFunc;
        private List<PathPair> m_PathList;
        private String m_szDirname;

        public RotData()
        {
            m_PathList = new List<PathPair>();
            // InitPath must run before InitCopyFunc. CommonCopy copies the path list when it is
            // built, so any pairs added afterwards would not be copied.
            InitPath();
            InitCopyFunc();
        }

        public Boolean CopyCNCDataTo(String szDesDir)
        {
            return m_CopyFunc.CopyCNCDataTo(szDesDir);
        }

        public void CopyZipDataTo(String szZipDir, String szDesDir)
        {
            m_CopyFunc.CopyZipDataTo(szZipDir, szDesDir);
        }

        public String GetItemName()
        {
            return m_szDirname;
        }

        public List<PathPair> GetPathList()
        {
            return m_PathList;
        }

        private void InitPath()
        {
            m_szDirname = "RotData";

            m_PathList.Add(new PathPair(Paths.CncDir.Param + "\\RotParam.dat", "RotData\\RotParam.dat"));
        }

        private void InitCopyFunc()
        {
            if (OcApiTCP.IsTCPMode())
                m_CopyFunc = new CommonDipoleCopy(m_PathList);
            else
                m_CopyFunc = new CommonCopy(m_PathList);
        }
    }
}
