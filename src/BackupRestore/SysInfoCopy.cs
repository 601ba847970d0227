/*
 * Copier for system information. Backing up ignores the path list and writes a generated
 * configuration text file into a SystemInfoTxt folder under the destination, always reporting
 * true. Restoring copies each pair from the unpacked backup into the destination, joining paths
 * with a backslash.
 */
using System;
using System.Collections.Generic;

using Calleno.MMICommon.Tools;
using Dir = Calleno.MMICommon.Tools.Disk.Dir;

namespace Calleno.MMICommon.BackupRestore
{
    class SysInfoCopy : IBackupCopy
    {
        List<PathPair> m_PathList;

        public SysInfoCopy(List<PathPair> PathList)
        {
            m_PathList = new List<PathPair>();

            foreach (PathPair pair in PathList)
            {
                m_PathList.Add(pair);
            }
        }

        public bool CopyCNCDataTo(string szDesDir)
        {
            string szBackupSysInfoDir = szDesDir + @"\SystemInfoTxt";

            // The folder is created if it is missing, so the text file has a place to be written.
            Dir.CheckAndCreate(szBackupSysInfoDir);

            SystemInfo.CreateConfigTxtFile(szBackupSysInfoDir);

            return true;
        }

        public void CopyZipDataTo(string szZipDir, string szDesDir)
        {
            foreach (PathPair pair in m_PathList)
            {
                string szSourcePath = szZipDir + @"\" + pair.ZipPath;
                string szDesPath = szDesDir + @"\" + pair.CNCPath;
                Calleno.MMICommon.Tools.DiskUI.m_FileCopyBox.CopyTo(szSourcePath, szDesPath, true, true);        
            }
        }
    }
}
