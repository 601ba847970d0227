/*
 * Describes the parameter backup item. It holds one path pair for param.dat under the CNC
 * parameter directory, with the same path string as both arguments. It reports itself under the
 * item name "Parameter" and hands backup and restore to an AB_CommonCopy built from that list.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Calleno.MMICommon.BackupRestore
{
    internal class AB_Parameter : IBackupItem
    {
        #region /**************Private Data **********/

        // 背景備份的拷貝處理器
        private IBackupCopy m_CopyFunc;

        // RcFiles 背景備份路徑對
        private List<PathPair> m_PathList;

        private string m_szDirname;
        #endregion

        #region /**************Public  Mehtod **********/
        public AB_Parameter()
        {
            m_PathList = new List<PathPair>();
            // InitPath must run before InitCopyFunc. The copier is built from m_PathList and would
            // otherwise receive an empty list.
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

        /// <summary>
        /// Returns the internal list itself, so any change a caller makes to it shows up in this
        /// item.
        /// </summary>
        public List<PathPair> GetPathList()
        {
            return m_PathList;
        }

        #endregion

        #region /**************Private  Mehtod **********/
        /// <summary>
        ///  初始化參數備份路徑
        /// </summary>
        private void InitPath()
        {
            m_szDirname = "Parameter";

            m_PathList.Add(new PathPair(Paths.CncDir.Param + @"\param.dat",
                                        Paths.CncDir.Param + @"\param.dat"));
        }

        /// <summary>
        /// 初始化運作
        /// </summary>
        private void InitCopyFunc()
        {
            m_CopyFunc = new AB_CommonCopy(m_PathList);
        }
        #endregion
    }
}
