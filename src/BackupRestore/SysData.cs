/*
 * Describes the system-data backup item. It holds the serial PLC register files when their folder
 * exists, plus the rotation and SRI register files, all stored under SysData in the archive. The
 * path list is built first and then given to a SysData-specific copier, dipole or plain depending
 * on TCP mode. The public calls forward to that copier.
 */
using System.Collections.Generic;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.BackupRestore
{
    class SysData : IBackupItem
    {
        #region Field
        IBackupCopy m_CopyFunc;
        List<PathPair> m_PathList;
        string m_szDirname;
        #endregion

        #region Constructor
        public SysData()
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
            m_szDirname = "SysData";
            string szPath = Paths.CncDir.Param + @"\SerialPLC\Registry";
            // The 32 register entries are added only if the Registry folder exists at construction
            // time. Individual files are not checked, so all 32 pairs are listed even if some
            // files are absent.
            if (Tools.Disk.Dir.Exist(szPath))
            {
                string szFilePath;
                string szZipPath;
                for (int i = 1; i <= 32; i++)
                {
                    szFilePath = szPath + @"\SerialPLCReg" + i.ToString() + ".dat";
                    // The archive side uses the literal "SysData" rather than m_szDirname; both
                    // hold the same text, so renaming one would split them. For example, i = 7
                    // gives SysData\SerialPLCReg7.dat.
                    szZipPath = "SysData" + @"\SerialPLCReg" + i.ToString() + ".dat";
                    m_PathList.Add(new PathPair(szFilePath, szZipPath));
                }
            }

            #region Rot
            string szRotFile = Paths.CncDir.Param + @"\RotReg.dat";
            m_PathList.Add(new PathPair(szRotFile, @"SysData" + @"\RotReg.dat"));
            #endregion

            #region SRI
            string szSriFile = Paths.CncDir.Param + @"\SriReg.dat";
            m_PathList.Add(new PathPair(szSriFile, @"SysData" + @"\SriReg.dat"));
            #endregion
        }

        void InitCopyFunc()
        {
            if (OcApiTCP.IsTCPMode())
            {
                m_CopyFunc = new SysDataDipoleCopy(m_PathList);
            }
            else
            {
                m_CopyFunc = new SysDataCopy(m_PathList);
            }
        }
        #endregion
    }
}
