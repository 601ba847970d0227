/*
 * Copies macro data between the CNC and a backup folder over the TCP (dipole) link. CopyCNCDataTo
 * gathers the fixed path pairs, plus every file the CNC lists in its macro directory, into one
 * transfer list and downloads it in a single call. CopyZipDataTo copies files from an extracted
 * backup's Macro folder back under the CNC macro directory.
 */
using System.Collections.Generic;
using System.IO;
using System;
using Calleno.OpenCNC;
using Calleno.OpenCNC.BridgeAPI;

namespace Calleno.MMICommon.BackupRestore
{
    class MacroDipoleCopy : IBackupCopy
    {
        #region Private Variable
        List<PathPair> m_PathList;
        DipoleDownload m_DipoleDownload;
        #endregion

        /// <summary>
        /// Takes its own copy of the list, so later changes to the caller's list do not reach this
        /// copier.
        /// </summary>
        public MacroDipoleCopy(List<PathPair> PathList)
        {
            m_PathList = new List<PathPair>();
            foreach (PathPair path in PathList)
            {
                m_PathList.Add(path);
            }
            m_DipoleDownload = new DipoleDownload();
        }

        public bool CopyCNCDataTo(string szDesDir)
        {
            List<TFileTransferParameter> FileInfo = new List<TFileTransferParameter>();
            bool bItemExist = false;
            
            foreach (PathPair path in m_PathList)
            {
                if (Calleno.MMICommon.Tools.Disk.File.CncExist(path.CNCPath))
                {
                    TFileTransferParameter MFile = new TFileTransferParameter();
                    MFile.szRemoteFileName = path.CNCPath;
                    MFile.szLocalFileName = szDesDir + @"\" + path.ZipPath;
                    FileInfo.Add(MFile);
                    bItemExist = true;
                }
            }

            // The CNC returns names separated by ';'. Empty pieces, such as one after a trailing
            // separator, are skipped below.
            string szAllMacroList = "";
            CBridgeAPI.TCPGetAllFileList(Paths.CncDir.Macro, ref szAllMacroList);

            string[] szAllMacros = szAllMacroList.Split(';');
            foreach (string szMacro in szAllMacros)
            {
                if (szMacro.Length == 0)
                    continue;

                TFileTransferParameter MFile = new TFileTransferParameter();
                // Keeps the path below the macro directory so that subfolders survive, while a
                // name outside that directory keeps only its file name. For example, the macro
                // directory plus \Sub\O100 becomes Sub\O100 and is saved as
                // szDesDir\Macro\Sub\O100.
                string szRelMacro = szMacro.StartsWith(Paths.CncDir.Macro, StringComparison.OrdinalIgnoreCase)
                    ? szMacro.Substring(Paths.CncDir.Macro.Length).TrimStart('\\')
                    : Path.GetFileName(szMacro);
                MFile.szLocalFileName = szDesDir + "\\Macro\\" + szRelMacro;
                if (Calleno.MMICommon.Tools.Disk.File.CncExist(szMacro))
                {
                    MFile.szRemoteFileName = szMacro;
                    FileInfo.Add(MFile);
                    bItemExist = true;
                }
            }

            // The download runs even when nothing was queued. The return value is true only if at
            // least one file was queued.
            m_DipoleDownload.DownLoadDipoleData(FileInfo);
            return bItemExist;
        }

        public void CopyZipDataTo(string szZipDir, string szDesDir)
        {
            string szMacroDir = Paths.CncDir.Macro;

            List<string> lSubFileList = new List<string>();
            Calleno.MMICommon.Tools.Disk.GetAllSubFiles(lSubFileList, szZipDir + "\\Macro");
            foreach (String szSourceName in lSubFileList)
            {
                String szSourceFileName = szSourceName;
                String szCutSourceFileName = Path.GetFileName(szSourceFileName);
                // IndexOf of Macro\ plus 5 lands on the backslash after Macro, so a source
                // D:\z\Macro\Sub\a yields \Sub\a, which is appended to szDesDir and the macro
                // directory.
                String szDestFileName = szDesDir + szMacroDir + szSourceFileName.Substring(szSourceFileName.IndexOf("Macro\\") + 5);

                Calleno.MMICommon.Tools.DiskUI.m_FileCopyBox.CopyTo(szSourceFileName, szDestFileName, true, true);
            }
        }
    }
}
