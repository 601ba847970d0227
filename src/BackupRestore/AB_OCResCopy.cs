/*
 * Copies the maker resource tree into the backup staging area under DiskC\OCRes, and copies an
 * OCRes folder from an extracted zip to a DiskC\OCRes subfolder of a given destination. Both
 * methods walk every file found below the source root and rebuild each target path from that
 * file's own path.
 */
using System;
using System.Collections.Generic;

namespace Calleno.MMICommon.BackupRestore
{
    class AB_OCResCopy : IBackupCopy
    {
        List<PathPair> m_PathList;
        public AB_OCResCopy(List<PathPair> PathList)
        {
            m_PathList = new List<PathPair>();
            foreach(PathPair pThis in PathList){
                m_PathList.Add(pThis);
            }
        }

        public bool CopyCNCDataTo(string szDestFolder)
        {
            // Stays false unless the loop copies at least one file, so an empty source tree or an
            // abort before the first file reports false.
            bool bResult = false;
            string szOCResTmpPath = "";

            //判断物理路径中有没有，如果有复制到临时文件夹
            szOCResTmpPath = Paths.Res.Maker.Root;
            Tools.Disk.Dir.CheckAndCreate(Paths.Res.Maker.Root);
            // The argument is overwritten here, so files always go to the user temp backup folder.
            szDestFolder = Paths.Dir.UserTmpAB + "\\DiskC\\OCRes";

            List<string> szAllFile = new List<string>();
            Tools.Disk.GetAllSubFiles(szAllFile, szOCResTmpPath);
            foreach (string szRUN in szAllFile)
            {
                if (AB_Status.isAbort == true)
                    break;
                string szDes = szRUN.Replace(szOCResTmpPath, szDestFolder);
                Tools.Disk.File.CopyFile(szRUN, szDes, false, false);
                bResult = true;
            }

            return bResult;
        }

        public void CopyZipDataTo(string szZipDir, string szDesDir)
        {
            string szRemovePath = "\\DiskC\\OCRes";
            List<string> szAllFile = new List<string>();
            Tools.Disk.GetAllSubFiles(szAllFile, szZipDir + "\\OCRes");
            foreach (string szRUN in szAllFile)
            {
                string szSourcePath = szRUN;
                // The cut starts at the backslash after the first "OCRes\", so "X\OCRes\a\b.txt"
                // yields "\a\b.txt" and the file lands at szDesDir + "\DiskC\OCRes\a\b.txt".
                string szTargetPath = szDesDir + szRemovePath + szSourcePath.Substring((szSourcePath.IndexOf("OCRes\\")+6) - 1);

                // Copy the file to the destination.
                Tools.DiskUI.m_FileCopyBox.CopyTo(szSourcePath, szTargetPath, true, true);
            }
        }
    }
}
