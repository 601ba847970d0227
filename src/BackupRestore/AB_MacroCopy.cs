/*
 * Copies macro files for backup and restore. Backup mirrors every file under the CNC macro
 * directory into the same relative path under the destination. It then copies each listed path
 * pair whose CNC file exists, checking the shared abort flag before every file. Restore copies
 * every file under the temporary folder's Macro subfolder into the CNC macro directory under the
 * destination root.
 */
using System;
using System.Collections.Generic;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.BackupRestore
{
    internal class AB_MacroCopy : IBackupCopy
    {
        #region Constructure

        /// <summary>
        /// Constructor。
        /// </summary>
        /// <param name="PathList">路徑列表。</param>
        public AB_MacroCopy(List<PathPair> PathList)
        {
            // Entries are copied into a private list, so adding or removing items in the caller's
            // list later does not change what backup processes.
            m_PathList = new List<PathPair>();
            foreach (PathPair Pair in PathList)
            {
                m_PathList.Add(Pair);
            }
        }

        #endregion //

        #region Public Method

        /// <summary>
        /// 備份檔案。
        /// </summary>
        /// <param name="szDesDir">目的地目錄。</param>
        /// <returns></returns>
        public bool CopyCNCDataTo(string szDesDir)
        {
            // Turns true once any file has been passed to CopyFile; with no macro files and no
            // existing listed files the method returns false.
            bool _IsSuccess = false;
            string _szSourceDist = Paths.CncDir.Macro;
            string _szDesDist = szDesDir + "\\" + Paths.CncDir.Macro;

            List<string> _Macro = new List<string>();
            Disk.Dir.CheckAndCreate(Paths.CncDir.Macro);

            List<string> _AllFilePath = new List<string>();
            Disk.GetAllSubFiles(_AllFilePath, _szSourceDist);
            foreach (string _MacroPath in _AllFilePath)
            {
                // An abort ends the loop; files already copied stay, and the result reflects them.
                if (AB_Status.isAbort) break;
                // Swaps the macro root for its destination form: with macro root M, the file
                // M\Sub\O1 becomes szDesDir\M\Sub\O1.
                string _MacroDesPath = _MacroPath.Replace(_szSourceDist, _szDesDist);
                Disk.File.CopyFile(_MacroPath, _MacroDesPath, false, true);
                _IsSuccess = true;
            }
            foreach (PathPair Pair in m_PathList)
            {
                if (AB_Status.isAbort) break;
                if (Disk.File.Exist(Pair.CNCPath))
                {
                    string _szZipDistPath = szDesDir + "\\" + Pair.ZipPath;
                    Disk.File.CopyFile(Pair.CNCPath, _szZipDistPath, false, true);
                    _IsSuccess = true;
                }
            }
            return _IsSuccess;
        }

        /// <summary>
        /// 還原檔案。
        /// </summary>
        /// <param name="szZipDir">Zip 暫存目錄。</param>
        /// <param name="szDesDir">目的地目錄。</param>
        public void CopyZipDataTo(string szZipDir, string szDesDir)
        {
            string _szMacroDir = Paths.CncDir.Macro;
            List<string> _Macro = new List<string>();
            Disk.GetAllSubFiles(_Macro, szZipDir + "\\Macro");
            foreach (string _szPath in _Macro)
            {
                string _szZipPath = _szPath;
                string _szFileName = System.IO.Path.GetFileName(_szZipPath);
                // Keeps everything after the Macro folder name: for a file at Tmp\Macro\Sub\O1 the
                // suffix is \Sub\O1, appended to szDesDir and the macro directory.
                string _szDistPath = szDesDir + _szMacroDir +
                    _szZipPath.Substring(_szZipPath.IndexOf("Macro\\") + "Macro".Length);
                DiskUI.m_FileCopyBox.CopyTo(_szZipPath, _szDistPath, true, true);
            }
        }

        #endregion //

        #region Member

        /// <summary>
        /// 路徑列表。
        /// </summary>
        private List<PathPair> m_PathList;
        #endregion //
    }
}
