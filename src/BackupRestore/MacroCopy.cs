/*
 * Copies macro files between the CNC and a backup folder, together with the file pairs given at
 * construction. Backing up copies the whole macro directory into a Macro subfolder of the
 * destination. It also gathers three alarm-macro string files into a user temp folder. Restoring
 * walks every file under the archive's Macro folder and writes each one back beneath the CNC macro
 * directory, then copies each stored path pair from archive to CNC.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.BackupRestore
{
    class MacroCopy : IBackupCopy
    {
        #region Field

        List<PathPair> m_PathList;

        #endregion

        #region Constructor
        
        public MacroCopy(List<PathPair> PathList)
        {
            // The list is copied entry by entry, so entries added later to the caller's list do
            // not reach this copier.
            m_PathList = new List<PathPair>();
            foreach (PathPair pair in PathList)
            {
                m_PathList.Add(pair);
            }
        }

        #endregion
        #region Public
        public bool CopyCNCDataTo(string szDesDir)
        {
            string szSrcDir = Paths.CncDir.Macro;
            string szSaveDir = szDesDir + "\\" + @"Macro";
            string szFullfile = "";
       
            Disk.Dir.CheckAndCreate(szSrcDir);
            DiskUI.m_FileCopyBox.DirectoryCopy(szSrcDir, szSaveDir, true);
            
            //Copy Macro Strings
            List<string> szFullfileList = new List<string>();
            // The alarm-macro strings go to the user temp folder, not under szDesDir, so szSaveDir
            // is reused for a different target here.
            szSaveDir = Paths.Dir.UserTmp + "\\AlarmMacro";
            szFullfile = Paths.Res.Maker.Common + @"\String\AlarmMacro_COM.xml";
            szFullfileList.Add(szFullfile);
            szFullfile = Paths.Res.Maker.CHT + @"\String\AlarmMacro_CHT.xml";
            szFullfileList.Add(szFullfile);
            szFullfile = Paths.Res.Maker.CHS + @"\String\AlarmMacro_CHS.xml";
            szFullfileList.Add(szFullfile);
            DiskUI.m_FileCopyBox.ListCopyTo(szFullfileList, szSaveDir, true, false);

            // Returns true whatever the copy calls above did, since their outcomes are not read.
            return true;
        }

        public void CopyZipDataTo(string szZipDir, string szDesDir)
        {
            string szTargetDir = Paths.CncDir.Macro;
            List<string> FileList = new List<string>();

            Disk.GetAllSubFiles(FileList, szZipDir + @"\" + @"Macro");

            foreach (string szSORPath in FileList)
            {
                string szSourceFile = szSORPath;
                string szZipName = Path.GetFileName(szSourceFile);
                // IndexOf finds the first "Macro\" and +5 keeps its trailing backslash. For
                // example, "D:\Zip\Macro\Sub\O9000" yields "\Sub\O9000", which is appended to
                // szDesDir plus the CNC macro directory, so subfolders are kept.
                string szDestFile = szDesDir + szTargetDir + szSourceFile.Substring(szSourceFile.IndexOf(@"Macro\") + 5);
                DiskUI.m_FileCopyBox.CopyTo(szSourceFile, szDestFile, true, true);
            }

            foreach (PathPair pair in m_PathList)
            {
                string szSourceFile = szZipDir + @"\" + pair.ZipPath;
                string szDestFile = szDesDir + @"\" + pair.CNCPath;
                DiskUI.m_FileCopyBox.CopyTo(szSourceFile, szDestFile, true, true);
            }

        }

        #endregion
    }
 }
