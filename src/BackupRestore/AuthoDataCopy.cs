/*
 * Copies a fixed list of path pairs between the controller and a backup folder in either direction
 * through the shared file-copy box. CopyCNCDataTo copies each CNC path into a destination folder
 * under its zip-relative name. CopyZipDataTo copies each zip-relative file back under a
 * destination root.
 */
using System.Collections.Generic;
using Calleno.MMICommon.Authority;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.BackupRestore
{
    class AuthoDataCopy : IBackupCopy
    {
        List<PathPair> m_PathList;

        public AuthoDataCopy(List<PathPair> PathList)
        {
            // The pairs are copied into a private list, so adding to or removing from the caller's
            // list afterwards does not change what gets copied.
            m_PathList = new List<PathPair>();

            foreach (PathPair PathNode in PathList)
            {
                m_PathList.Add(PathNode);
            }
        }

        public bool CopyCNCDataTo(string szDesDir)
        {
            string szXmlPath = AuthoManager.BackupLocalXml();
            string szXmlName = Disk.File.NameAndExt(szXmlPath);
            bool isEnable = false;

            // If the path returned for the backup XML has no file name, nothing is copied and
            // false is returned.
            if (szXmlName.Length == 0)
            {
                return false;
            }
            string szZipPath;

            foreach (PathPair PathNode in m_PathList)
            {
                szZipPath = szDesDir + "\\" + PathNode.ZipPath;
                DiskUI.m_FileCopyBox.CopyTo(PathNode.CNCPath, szZipPath, true, true);
                isEnable = true;
            }
            // True only when the list held at least one pair; an empty list returns false.
            return isEnable;
        }

        public void CopyZipDataTo(string szZipDir, string szDesDir)
        {
            string szZipPath;
            string szCNCPath;

            foreach (PathPair PathNode in m_PathList)
            {
                szZipPath = szZipDir + "\\" + PathNode.ZipPath;
                szCNCPath = szDesDir + "\\" + PathNode.CNCPath;
                DiskUI.m_FileCopyBox.CopyTo(szZipPath, szCNCPath, true, true);

            }
        }
    }
}
