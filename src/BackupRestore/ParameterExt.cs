/*
 * Describes the parameter-extension backup item: a .PXT file from the CNC system resource
 * directory plus six language string files, each mapped flat into the ParameterExt folder of the
 * archive. The constructor builds the path list, then picks a dipole or plain copier from TCP mode
 * and hands it that list. The copy methods forward to that copier, and GetPathList returns the
 * same list instance the copier received.
 */
using System;
using System.Collections.Generic;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.BackupRestore
{
    class ParameterExt : IBackupItem
    {
        #region Field
        IBackupCopy m_CopyFunc;
        List<PathPair> m_PathList;
        string m_szDirname;
        #endregion

        #region Constructor
        public ParameterExt()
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
            m_szDirname = "ParameterExt";

            // Scratch variables reused for each string-file pair below; each pair is added to the
            // list before they are overwritten.
            string szLanRs = "";
            string szZipPath = "";

            #region PXT
            // The archive side becomes ParameterExt\PARAMEXT.PXT.
            m_PathList.Add(new PathPair(Paths.CncDir.SysRes + @"\PARAMEXT" + @".PXT", m_szDirname + @"\PARAMEXT" + @".PXT"));
            #endregion

            #region ParamExt
            // Unlike the PXT entry, these CNC-side paths are fixed relative strings starting at
            // DiskC\OCRes, not values taken from Paths.
            szLanRs = @"DiskC\OCRes" + @"\Common" + @"\String\ParamExt_COM.xml";
            szZipPath = m_szDirname + @"\ParamExt_COM.xml";
            m_PathList.Add(new PathPair(szLanRs, szZipPath));

            szLanRs = @"DiskC\OCRes" + @"\CHT" + @"\String\ParamExt_CHT.xml";
            szZipPath = m_szDirname + @"\ParamExt_CHT.xml";
            m_PathList.Add(new PathPair(szLanRs, szZipPath));

            szLanRs = @"DiskC\OCRes" + @"\CHS" + @"\String\ParamExt_CHS.xml";
            szZipPath = m_szDirname + @"\ParamExt_CHS.xml";
            m_PathList.Add(new PathPair(szLanRs, szZipPath));
                        
            // The Rbit files repeat the same pattern of Common, CHT and CHS variants, each stored
            // flat in the item folder. For example, the CHT variant becomes
            // ParameterExt\ParamExt_Rbit_CHT.xml.
            szLanRs = @"DiskC\OCRes" + @"\Common" + @"\String\ParamExt_Rbit_COM.xml";
            szZipPath = m_szDirname + @"\ParamExt_Rbit_COM.xml";
            m_PathList.Add(new PathPair(szLanRs, szZipPath));

            szLanRs = @"DiskC\OCRes" + @"\CHT" + @"\String\ParamExt_Rbit_CHT.xml";
            szZipPath = m_szDirname + @"\ParamExt_Rbit_CHT.xml";
            m_PathList.Add(new PathPair(szLanRs, szZipPath));

            szLanRs = @"DiskC\OCRes" + @"\CHS" + @"\String\ParamExt_Rbit_CHS.xml";
            szZipPath = m_szDirname + @"\ParamExt_Rbit_CHS.xml";
            m_PathList.Add(new PathPair(szLanRs, szZipPath));
            #endregion

        }

        void InitCopyFunc()
        {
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
