/*
 * Copies a fixed list of path pairs between the controller and a backup folder: CopyCNCDataTo
 * copies each controller file that exists into the backup folder under its zip-side name, and
 * CopyZipDataTo copies each zip-side file back to its controller path under a destination root.
 * The list is copied once, at construction.
 */
using System;
using System.Collections.Generic;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.BackupRestore
{
    class AB_CommonCopy : IBackupCopy
    {
        private List<PathPair> m_PathList;
        public AB_CommonCopy(List<PathPair> PathList)
        {
            // A fresh list means later edits to the caller's list don't change which pairs are
            // copied.
            m_PathList = new List<PathPair>();
            foreach (PathPair path in PathList)
            {
                m_PathList.Add(path);
            }
        }

        /// <summary>
        /// Copy cnc data to zip
        /// </summary>
        /// <param name="szDesDir"> to cnc Path</param>
        /// <returns>成功與否</returns>
        public bool CopyCNCDataTo(string szDesDir)
        {
            bool bExist = false;

            foreach (PathPair pathPair in this.m_PathList)
            {
                // Checked before each pair, so an abort keeps the files already copied and returns
                // whether any source existed so far.
                if (AB_Status.isAbort == true)
                    break;
                bool exist = Disk.File.Exist(pathPair.CNCPath);
                if (exist == true)
                {
                    //判斷是否存在
                    string szCNC_File = szDesDir + @"\" + pathPair.ZipPath;
                    Disk.File.CopyFile(pathPair.CNCPath, szCNC_File, false, true);
                    bExist = true;
                }
            }

            return bExist;
        }

        /// <summary>
        /// Copy zip data to cnc
        /// </summary>
        /// <param name="szZipDir"> zip Path</param>
        public void CopyZipDataTo(string szZipDir, string szDesDir)
        {
            foreach (PathPair path in this.m_PathList)
            {
                string szZip_File = szZipDir + @"\" + path.ZipPath;
                string szDes_File = szDesDir + @"\" + path.CNCPath;

                Tools.DiskUI.m_FileCopyBox.CopyTo(szZip_File, szDes_File, true, true);
            }
        }
    }
}
