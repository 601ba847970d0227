/*
 * Copies CNC data between controller folders and a backup folder. Each IBackupItem here
 * (MakerInfo, DataLog) builds a list of PathPair entries, each pairing a controller path with a
 * path inside the backup. It then hands that list to a copy object chosen by OcApiTCP.IsTCPMode
 * and forwards both copy calls to it. CopyCNCDataTo writes controller data into a backup folder,
 * and CopyZipDataTo writes an unpacked backup into a destination root. OCResCopy and SysDataCopy
 * are such copy objects: they keep their own copy of the pair list and also move fixed folder
 * trees, rebuilding each file's relative path when restoring.
 */
using System;
using System.Collections.Generic;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.BackupRestore
{
    /// <summary>
    /// Backs up the maker resource tree through a temporary folder and restores it under
    /// \DiskC\OCRes.
    /// </summary>
    class OCResCopy : IBackupCopy
    {
        /// <summary>
        /// Copies the entries into a new list, so later changes to the caller's list do not affect
        /// this object; a null list throws.
        /// </summary>
        public OCResCopy(List<PathPair> PathList)
        {
            m_PathList = new List<PathPair>();
            foreach (PathPair i in PathList)
            {
                m_PathList.Add(i);
            }
        }

        /// <summary>
        /// Copies Paths.Res.Maker.Root into Paths.Dir.UserTmp\OCRes whatever szDestFolder was
        /// passed, then prunes unsupported string files there; the result is always true.
        /// </summary>
        public bool CopyCNCDataTo(string szDestFolder)
        {
            string szSourceFolder;
            szSourceFolder = Paths.Res.Maker.Root;
            szDestFolder = Paths.Dir.UserTmp + "\\OCRes";
            // Creates the source root if it is missing, so the directory copy has a folder to read
            // even when no maker resources exist yet.
            Disk.Dir.CheckAndCreate(Paths.Res.Maker.Root);
            DiskUI.m_FileCopyBox.DirectoryCopy(szSourceFolder, szDestFolder, true);
            // The check is needed because RemoveOCResNotSupportFiles requires an existing folder.
            if (Disk.Dir.Exist(Paths.Dir.UserTmp + "\\OCRes", true)) RemoveOCResNotSupportFiles(Paths.Dir.UserTmp + "\\OCRes");
            return true;
        }

        /// <summary>
        /// Restores every file found under szZipDir\OCRes to szDesDir\DiskC\OCRes, keeping its path
        /// below OCRes.
        /// </summary>
        public void CopyZipDataTo(string szZipDir, string szDesDir)
        {
            string szRootDir = "\\DiskC\\OCRes";
            List<string> SubFileList = new List<string>();
            Disk.GetAllSubFiles(SubFileList, szZipDir + "\\OCRes");
            foreach (string SubFile in SubFileList)
            {
                string szSourceFile = SubFile;
                string szFolderName = System.IO.Path.GetFileName(SubFile);
                // IndexOf finds the first OCRes\ and +5 stops on its backslash: for
                // X\OCRes\ch1\a.xml the tail is \ch1\a.xml, giving szDesDir\DiskC\OCRes\ch1\a.xml.
                string szDestFile = (szDesDir + szRootDir + szSourceFile.Substring(szSourceFile.IndexOf("OCRes\\") + 5));
                DiskUI.m_FileCopyBox.CopyTo(szSourceFile, szDestFile, true, true);
            }
        }

        /// <summary>
        /// Precondition: szDestFolder already exists.
        /// </summary>
        private void RemoveOCResNotSupportFiles(string szDestFolder)
        {
            // Each subfolder of szDestFolder is treated as a channel; its name selects both the
            // folder and the language suffix of the files removed.
            System.IO.DirectoryInfo Zipdir = new System.IO.DirectoryInfo(szDestFolder);
            System.IO.DirectoryInfo[] ResDir = Zipdir.GetDirectories();
            string[] StringFolderNotSuport = new string[] { "AlarmPLC", "AlarmMacro", "ParamExt", "ParamExt_RBit", };
            for (int i = 0; i < ResDir.Length; i++)
            {
                System.IO.DirectoryInfo ChannelDir = ResDir[i];
                string szChannelName = ChannelDir.Name;
                string szLanguageCode = ChannelDir.Name;
                // The folder named common uses the suffix COM instead of its own name, so it maps
                // to files such as AlarmPLC_COM.xml.
                if( Str.Equ(szChannelName,"common"))szLanguageCode = "COM";

                // Removal paths are built from Paths.Dir.User, not from szDestFolder: for channel
                // ch1 and prefix ParamExt the file is
                // Paths.Dir.User\Tmp\OCRes\ch1\String\ParamExt_ch1.xml.
                string szTmpFolder = Paths.Dir.User + "\\Tmp\\OCRes\\" + szChannelName + "\\String\\";
                string suffix = "_" + szLanguageCode + ".xml";

                for (int j = 0; j < StringFolderNotSuport.Length; j++)
                {
                    string szPrefix = StringFolderNotSuport[j];
                    // Called for every channel with each of the four prefixes.
                    Disk.File.CheckAndRemove(szTmpFolder + szPrefix + suffix);

                }
            }
        }

        private List<PathPair> m_PathList;
    }
    /// <summary>
    /// Backs up four fixed folder trees plus the single files in its pair list, and restores them
    /// to the same paths below szDesDir.
    /// </summary>
    class SysDataCopy : IBackupCopy
    {
        public SysDataCopy(List<PathPair> PathList)
        {
            m_PathList = new List<PathPair>();
            foreach (PathPair i in PathList)
            {
                m_PathList.Add(i);
            }

            // Order matters: index 0 is the system data folder, which both copy methods treat
            // specially; the other three root-relative paths are reused as they stand.
            m_szCNCPathList.Add(Paths.CncDir.SysData);
            m_szCNCPathList.Add(@"\DiskC\MakerData");
            m_szCNCPathList.Add(@"\DiskC\MachineData");
            m_szCNCPathList.Add(@"\DiskA\MachineData");
        }

        /// <summary>
        /// Copies each fixed folder into szDesDir, then each listed file that exists; returns true
        /// once anything was handed to the copier.
        /// </summary>
        public bool CopyCNCDataTo(string szDesDir)
        {
            bool bNormalPath = false;
            for (int i = 0; i < this.m_szCNCPathList.Count; i++)
            {
                string szDesFolder = "";
                // The first folder lands in szDesDir\SysData; the others go to szDesDir followed
                // by the result of Disk.File.Path on their own path.
                if (i == 0)
                {
                    szDesFolder = szDesDir + @"\SysData";
                }
                else
                {
                    string szSourceFolder = Disk.File.Path(this.m_szCNCPathList[i]);
                    szDesFolder = szDesDir + szSourceFolder;
                }
                // Creating a missing source folder first gives the list copy something to read.
                Disk.Dir.CheckAndCreate(m_szCNCPathList[i]);
                List<string> szSubPathList = new List<string>();
                szSubPathList.Add(this.m_szCNCPathList[i]);
                if (szSubPathList.Count != 0)
                {
                    DiskUI.m_FileCopyBox.ListCopyTo(szSubPathList, szDesFolder, true, false);
                    bNormalPath = true;
                }
            }
            foreach (PathPair i in m_PathList)
            {
                // Pairs whose controller file is missing are skipped rather than failing the
                // backup.
                if (Disk.File.Exist(i.CNCPath))
                {
                    string szDestFile = szDesDir + "\\" + i.ZipPath;
                    DiskUI.m_FileCopyBox.CopyTo(i.CNCPath, szDestFile, true, true);
                    bNormalPath = true;
                }
            }
            return bNormalPath;
        }

        /// <summary>
        /// Reverses CopyCNCDataTo: fixed folders are read from the backup and written to szDesDir
        /// plus their controller path, then each listed file goes from szZipDir\ZipPath to
        /// szDesDir\CNCPath.
        /// </summary>
        public void CopyZipDataTo(string szZipDir, string szDesDir)
        {
            for (int iCnt = 0; iCnt < this.m_szCNCPathList.Count; iCnt++)
            {
                string szRootDir = Disk.GetRootDisk(m_szCNCPathList[iCnt]);

                List<string> SubFileList = new List<string>();
                if (iCnt == 0)
                {
                    // The system data tree is read from szZipDir\SysData\SysData, while
                    // CopyCNCDataTo targeted szDesDir\SysData.
                    Disk.GetAllSubFiles(SubFileList, szZipDir + @"\SysData\SysData");
                }
                else
                {
                    Disk.GetAllSubFiles(SubFileList, szZipDir + m_szCNCPathList[iCnt]);
                }
                foreach (string SubFile in SubFileList)
                {
                    string szSourceFile = SubFile;
                    string szFolderName = System.IO.Path.GetFileName(SubFile);
                    string szDestFile;
                    if (iCnt == 0)
                    {
                        string szTempFolder = @"SysData\SysData\";
                        string szTmp = szSourceFile.Substring(szSourceFile.IndexOf(szTempFolder) + szTempFolder.Length);
                        szDestFile = (szDesDir + m_szCNCPathList[iCnt] + @"\" + szTmp);
                    }
                    else
                    {
                        // Skips past the folder path and the backslash after it: with
                        // \DiskC\MakerData and file Z\DiskC\MakerData\a\b.xml the tail is a\b.xml,
                        // restored as szDesDir\DiskC\MakerData\a\b.xml.
                        string szTmp = szSourceFile.Substring(szSourceFile.IndexOf(m_szCNCPathList[iCnt]) + m_szCNCPathList[iCnt].Length + 1);
                        szDestFile = (szDesDir + m_szCNCPathList[iCnt] + @"\" + szTmp);
                    }
                    DiskUI.m_FileCopyBox.CopyTo(szSourceFile, szDestFile, true, true);
                }
            }
            // Listed files are copied without the existence check used in CopyCNCDataTo.
            foreach (PathPair i in m_PathList)
            {
                string szSourceFile = szZipDir + "\\" + i.ZipPath;
                string szDestFile = szDesDir + "\\" + i.CNCPath;
                DiskUI.m_FileCopyBox.CopyTo(szSourceFile, szDestFile, true, true);
            }
        }

        private List<PathPair> m_PathList;
        /// <summary>
        /// Initialised inline because the constructor appends the fixed folders to it.
        /// </summary>
        private List<string> m_szCNCPathList = new List<string>();
    }

    /// <summary>
    /// Backup item for the maker configuration file; all copying is delegated to m_CopyFunc.
    /// </summary>
    class MakerInfo : IBackupItem
    {
        public MakerInfo()
        {
            this.m_PathList = new List<PathPair>();
            // InitPath runs before InitCopyFunc so the list handed to the copy object is already
            // filled.
            this.InitPath();
            this.InitCopyFunc();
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

        public List<PathPair> GetPathList()
        {
            // Returns the internal list itself, so changes made by the caller are seen by this
            // item.
            return this.m_PathList;
        }

        private void InitPath()
        {
            m_szDirname = "MakerInfo";
            m_PathList.Add(new PathPair(Paths.CncDir.Param + "\\MakerConfigInfo.xml", "MakerInfo\\MakerConfigInfo.xml"));
        }

        private void InitCopyFunc()
        {
            // TCP mode selects CommonDipoleCopy, otherwise CommonCopy; the choice is made once, at
            // construction.
            if (OpenCNC.OcApiTCP.IsTCPMode())
            {
                m_CopyFunc = new CommonDipoleCopy(m_PathList);
            }
            else
            {
                m_CopyFunc = new CommonCopy(m_PathList);
            }
        }

        private IBackupCopy m_CopyFunc;
        private List<PathPair> m_PathList;
        private string m_szDirname;
    }

    /// <summary>
    /// Backup item for the data log files; built like MakerInfo, but its list depends on which
    /// files exist.
    /// </summary>
    class DataLog : IBackupItem
    {
        public DataLog()
        {
            this.m_PathList = new List<PathPair>();
            this.InitPath();
            this.InitCopyFunc();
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

        public List<PathPair> GetPathList()
        {
            return this.m_PathList;
        }

        private void InitPath()
        {
            m_szDirname = "DataLog";
            // Checks DataLog0.dat and DataLog1.dat under Paths.CncDir.User; only files present at
            // construction are listed, so the list can be empty.
            int szDataLogSum = 2;
            for (int i = 0; i < szDataLogSum; ++i)
            {
                string szFileName = "DataLog" + i.ToString() + ".dat";
                string szCNCPath = Paths.CncDir.User + "\\" + szFileName;
                string szZipPath = "DataLog\\" + szFileName;
                if (Disk.File.CncExist(szCNCPath))
                {
                    m_PathList.Add(new PathPair(szCNCPath, szZipPath));
                }
            }
        }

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

        private IBackupCopy m_CopyFunc;
        private List<PathPair> m_PathList;
        private string m_szDirname;
    }
}
