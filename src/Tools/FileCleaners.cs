using System;
using System.Collections.Generic;
using System.IO;

namespace Calleno.MMICommon.Tools
{
    /// <summary>
    /// Deletes aged files under each work root and removes folders left empty, while keeping the
    /// roots themselves.
    /// </summary>
    public class FileCleaners
    {
        private List<string> m_workRootDirs;
        public FileCleaners()
        {
            m_workRootDirs = new List<string>();
        }
        public List<string> WorkRootDirs
        {
            get { return m_workRootDirs; }
        }

        /// <summary>
        /// Remove the lifetime of the files are larger than  "nDaysOfLifeTime" and not exist in excludeFiles
        /// in WorkRootDirs.
        /// </summary>
        public int Clear(int nDaysOfLifeTime, List<string> excludeFiles, List<string> excludeDirs)
        {
            // Only removed files are counted; deleted folders add nothing.
            int nRemovedCount = 0;
            for (int i = 0; i < m_workRootDirs.Count; i++)
            {
                nRemovedCount += ClearDirRecursive(m_workRootDirs[i], nDaysOfLifeTime, excludeFiles, excludeDirs);
            }
            return nRemovedCount;
        }

        private int ClearDirRecursive(string szDir, int nDaysOfLifeTime, List<string> excludeFiles, List<string> excludeDirs)
        {
            //return if source file not found
            if (!Directory.Exists(szDir))
            { return 0; }
            int nRemovedCount = 0;
            // the directory is exist in excludeDirs, then return 
            DirectoryInfo curDir = new DirectoryInfo(szDir);
            string strCurDir = curDir.Name;
            // Matching is by folder name alone, at any depth, and it skips the whole subtree,
            // including its files and children.
            for (int n = 0; n < excludeDirs.Count; n++)
            {
                if (Str.Equ(strCurDir, excludeDirs[n]))
                    return 0;
            }
            // Get the sub-directoris recursively.
            DirectoryInfo[] childDirs = curDir.GetDirectories();
            // Children are cleared first so that a folder emptied here can be seen as empty when
            // its parent is checked.
            for (int i = 0; i < childDirs.Length; i++)
            {
                nRemovedCount += ClearDirRecursive(childDirs[i].FullName, nDaysOfLifeTime, excludeFiles, excludeDirs);
            }

            // Then trace into the file of the curDir.
            // And remove the empty directory here. 
            nRemovedCount += ClearDir(curDir, nDaysOfLifeTime, excludeFiles, excludeDirs);

            return nRemovedCount;
        }
        /// <summary>
        /// Remove old files  and empty directory for dir.
        /// </summary>
        /// <param name="dir"></param>
        /// <param name="nDaysOfLifeTime"></param>
        private int ClearDir(DirectoryInfo dir, int nDaysOfLifeTime, List<string> excludeFiles, List<string> excludeDirs)
        {
            int nRemovedCount = 0;
            //remove files
            FileInfo[] files = dir.GetFiles();
            for (int i = 0; i < files.Length; i++)
            {
                // check if the file is a exclude file.
                bool bExclude = false;

                for (int j = 0; j < excludeFiles.Count; j++)
                {
                    if (Str.Equ(files[i].Name, excludeFiles[j]))
                    {
                        bExclude = true;
                        break;
                    }
                }

                // check if older than days
                if (bExclude == false)
                {
                    // TimeSpan.Days truncates: a file written 2 days 23 hours ago gives 2. With
                    // nDaysOfLifeTime 0, every file that is not excluded is removed. A future
                    // write time gives negative days and the file is kept.
                    TimeSpan elipsedTime = System.DateTime.Now - files[i].LastWriteTime;
                    if (elipsedTime.Days >= nDaysOfLifeTime)
                    {
                        Disk.File.CheckAndRemove(files[i].FullName);
                        nRemovedCount++;
                    }
                }
            }

            //remove rather old folders
            bool bWorkRootDir = false;
            // Checked after the deletions above. An excluded file keeps its folder non-empty, so
            // the folder survives.
            bool bNoSubDirAndFilesExist = dir.GetDirectories().Length == 0 &&
                                    dir.GetFiles().Length == 0;
            if (bNoSubDirAndFilesExist)
            {
                for (int i = 0; i < m_workRootDirs.Count; i++)
                {
                    // Roots are normalised with GetFullPath so a relative root still matches
                    // DirectoryInfo.FullName and is never removed.
                    if (Str.Equ(dir.FullName, Path.GetFullPath(m_workRootDirs[i])))
                    {
                        bWorkRootDir = true;
                        break;
                    }
                }
                if (!bWorkRootDir)
                {
                    Disk.Dir.CheckAndRemove(dir.FullName);
                }
            }
            return nRemovedCount;
        }
    }
}
