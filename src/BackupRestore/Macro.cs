/*
 * Backup item Macro that lists three alarm-macro XML files, each paired with its CNC path and its
 * path inside the backup. It picks the copier by connection mode: MacroDipoleCopy when OcApiTCP
 * reports TCP mode, MacroCopy otherwise. The copy methods only forward to that copier.
 */
using System.Collections.Generic;


namespace Calleno.MMICommon.BackupRestore
{
    class Macro : IBackupItem
    {
        IBackupCopy m_CopyFunc;
        List<PathPair> m_PathList;
        string m_szDirname;

        /// <summary>
        /// InitPath must run before InitCopyFunc, because MacroDipoleCopy copies the list's entries
        /// when it is built and would miss any added afterwards.
        /// </summary>
        public Macro()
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

        public List<PathPair> GetPathList()
        {
            return m_PathList;
        }

        #endregion

        #region Private Method

        private void InitPath()
        {
            m_szDirname = "Macro";
            
            // alarmmacro path
            string szCncFile = @"DiskC\OCRes\Common\String" + "\\" + "AlarmMacro_COM.xml";
            m_PathList.Add(new PathPair(szCncFile, @"\AlarmMacro\AlarmMacro_COM.xml"));

            szCncFile = @"DiskC\OCRes\CHT\String" + "\\" + "AlarmMacro_CHT.xml";
            m_PathList.Add(new PathPair(szCncFile, @"\AlarmMacro\AlarmMacro_CHT.xml"));

            szCncFile = @"DiskC\OCRes\CHS\String" + "\\" + "AlarmMacro_CHS.xml";
            m_PathList.Add(new PathPair(szCncFile, @"\AlarmMacro\AlarmMacro_CHS.xml"));
        }
        /// <summary>
        /// The mode is read once, at construction, so a later switch between modes is not reflected
        /// in this item.
        /// </summary>
        private void InitCopyFunc()
        {
            if (OpenCNC.OcApiTCP.IsTCPMode())
            {
                m_CopyFunc = new MacroDipoleCopy(m_PathList);
            }
            else
            {
                m_CopyFunc = new MacroCopy(m_PathList);
            }
        }

        #endregion
    }
}
