/*
 * Copies a fixed list of path pairs between the controller's file locations and a backup folder,
 * in either direction. The constructor copies the caller's list into its own, so pairs added to
 * the caller's list afterwards are not used. CopyCNCDataTo skips source files that do not exist
 * and reports whether at least one was copied. CopyZipDataTo copies every pair without checking
 * that the source exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.BackupRestore
{
    // 通用型備份策略, 只是單純複製File
    class CommonCopy : IBackupCopy
    {
        private List<PathPair> m_PathList;

        public CommonCopy(List<PathPair> PathList)
        {
            m_PathList = new List<PathPair>();
            foreach (PathPair p in PathList)
                m_PathList.Add(p);
        }

        public Boolean CopyCNCDataTo(String szDesDir)
        {
            // Stays false when the list is empty or no source file exists, so the caller can tell
            // that nothing was backed up.
            bool bSuccess = false;
            bool exist;
            string dstPath;
            foreach (PathPair p in m_PathList)
            {
                exist = Disk.File.Exist(p.CNCPath);
                if (exist)
                {
                    // The destination is the backup folder plus the pair's relative archive path,
                    // so the archive keeps each item's sub-folder layout.
                    dstPath = szDesDir + "\\" + p.ZipPath;
                    DiskUI.m_FileCopyBox.CopyTo(p.CNCPath, dstPath,true,true);
                    bSuccess = true;
                }
            }
            return bSuccess;
        }

        public void CopyZipDataTo(String szZipDir, String szDesDir)
        {
            String srcPath;
            String dstPath;
            foreach (PathPair p in m_PathList)
            {
                srcPath = szZipDir + "\\" + p.ZipPath;
                dstPath = szDesDir + "\\" + p.CNCPath;
                DiskUI.m_FileCopyBox.CopyTo(srcPath, dstPath,true,true);
            }
        }
    }
}
