/*
 * Defines the backup item for the operation log files OPLog.0 to OPLog.2 in the CNC user
 * directory. The constructor first collects the files that exist into the path list, then builds a
 * copier from that list. It picks the copier by whether the CNC connection is in TCP mode, and the
 * two copy methods only forward to it.
 */
using System.Collections.Generic;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.BackupRestore
{
    #region Class : OPLog

    /// <summary>
    /// 備份 OPLog。
    /// </summary>
    internal class OPLog : IBackupItem
    {
        #region Construct

        /// <summary>
        /// Constructor。
        /// </summary>
        public OPLog()
        {
            m_PathList = new List<PathPair>();

            // Must run before InitCopyFunc, since the copier is constructed from the path list and
            // needs the found files in it.
            InitPath();
            InitCopyFunc();
        }

        #endregion //

        #region Method

        /// <summary>
        /// 備份檔案。
        /// </summary>
        /// <param name="szDesDir">目的地目錄。</param>
        /// <returns></returns>
        public bool CopyCNCDataTo(string szDesDir)
        {
            return m_CopyFunc.CopyCNCDataTo(szDesDir);
        }

        /// <summary>
        /// 還原檔案。
        /// </summary>
        /// <param name="szZipDir">Zip 暫存目錄。</param>
        /// <param name="szDesDir">目的地目錄。</param>
        public void CopyZipDataTo(string szZipDir, string szDesDir)
        {
            m_CopyFunc.CopyZipDataTo(szZipDir, szDesDir);
        }

        /// <summary>
        /// 取得此備份項目名稱。
        /// </summary>
        /// <returns></returns>
        public string GetItemName()
        {
            // Set to "OPLog" by InitPath during construction.
            return m_szDirname;
        }

        /// <summary>
        /// 取得所有需備份的路徑。
        /// </summary>
        /// <returns></returns>
        public List<PathPair> GetPathList()
        {
            // Returns the internal list itself, so changes made by a caller affect this item's
            // list.
            return m_PathList;
        }

        #endregion //

        #region Private Method

        /// <summary>
        /// 初始化路徑。
        /// </summary>
        private void InitPath()
        {
            m_szDirname = "OPLog";
            int nPreservedFileCount = 2;
            // The bound is inclusive, giving three candidates: OPLog.0, OPLog.1 and OPLog.2.
            for (int i = 0; i <= nPreservedFileCount; i++)
            {
                string szFile = "OPLog." + i.ToString();
                string szCncPath = Paths.CncDir.User + "\\" + szFile;
                string szZipPath = "OPLog\\" + szFile;
                // Only files present at construction are listed; each maps to a zip entry such as
                // OPLog\OPLog.1.
                if (Disk.File.CncExist(szCncPath))
                {
                    m_PathList.Add(new PathPair(szCncPath, szZipPath));
                }
            }
        }

        /// <summary>
        /// 初始化備份方法。
        /// </summary>
        private void InitCopyFunc()
        {
            if (OpenCNC.OcApiTCP.IsTCPMode())
            {
                m_CopyFunc = new CommonDipoleCopy(m_PathList);
            }
            else
            {
                m_CopyFunc = new CommonCopy(m_PathList);
            }
        }

        #endregion //

        #region Member

        /// <summary>
        /// 備份方法。
        /// </summary>
        private IBackupCopy m_CopyFunc;

        /// <summary>
        /// 路徑列表。
        /// </summary>
        private List<PathPair> m_PathList;

        /// <summary>
        /// 此備份項目名稱。
        /// </summary>
        private string m_szDirname;

        #endregion //
    }

    #endregion //
}
