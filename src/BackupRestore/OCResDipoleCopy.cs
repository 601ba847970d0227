/*
 * Backs up and restores the whole OCRes resource tree rather than a fixed list of paths.
 * CopyCNCDataTo asks the CNC for every file under its OCRes folder and queues the files that exist
 * for one batched download into an OCRes folder under the destination. It then deletes certain
 * alarm and parameter string files from the user Tmp copy. CopyZipDataTo copies each file found
 * under the zip's OCRes folder to the matching place under \DiskC\OCRes in the destination.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC.BridgeAPI;

namespace Calleno.MMICommon.BackupRestore
{
    class OCResDipoleCopy : IBackupCopy
    {
        private List<PathPair> m_PathList = null;
        private DipoleDownload m_DipoleDownload = null;

        public OCResDipoleCopy(List<PathPair> PathList)
        {
            m_PathList = new List<PathPair>();
            foreach (PathPair path in PathList)
            {
                m_PathList.Add(path);
            }
            m_DipoleDownload = new DipoleDownload();
        }

        public bool CopyCNCDataTo(string szDestFolder)
        {
            List<TFileTransferParameter> FileTransParaList = new List<TFileTransferParameter>();
            bool isCopyOK = false;
            string szCompFileName = "";

            // The CNC returns all file names in one semicolon-separated string. If that query
            // fails, nothing is downloaded and false is returned.
            if (CBridgeAPI.TCPGetAllFileList(Paths.Dir.CncOCRes, ref szCompFileName) == false)
                return false;
            //截取OCResources下的使用者路徑及檔名 ( ex: \\DiskC\\OCResources\\ModeSelection\\ModeXXX )
            String[] CompFileArray = szCompFileName.Split(new Char[] { ';' });
            foreach (string FileName in CompFileArray)
            {
                // An empty entry, such as the one a trailing semicolon produces, is skipped.
                if (FileName.Length == 0)
                    continue;

                // Entries without "OCRes\" are ignored. That marker is six characters long, so
                // nDirIndex + 5 points at the backslash after OCRes: for
                // "\DiskC\OCRes\zh-TW\a.xml" the kept part is "\zh-TW\a.xml".
                int nDirIndex = FileName.IndexOf("OCRes\\");
                if (nDirIndex >= 0)
                {
                    TFileTransferParameter FileParam;
                    FileParam.szLocalFileName = szDestFolder + "\\OCRes\\" + FileName.Substring(nDirIndex + 5);
                    if (Disk.File.CncExist(FileName) == true)
                    {
                        FileParam.szRemoteFileName = FileName;
                        FileTransParaList.Add(FileParam);
                        isCopyOK = true;
                    }
                }
            }

            m_DipoleDownload.DownLoadDipoleData(FileTransParaList);

            // Cleanup runs after the download, so the files to remove are already present, and
            // only when the user Tmp folder holds an OCRes copy.
            if (Disk.Dir.Exist(Paths.Dir.UserTmp + "\\OCRes", true))
            {
                RemoveOCResNotSupportFiles(Paths.Dir.UserTmp + "\\OCRes");
            }

            return isCopyOK;
        }

        public void CopyZipDataTo(string szZipDir, string szDesDir)
        {
            string szTemp = "\\DiskC\\OCRes";

            List<string> FileList = new List<string>();
            Disk.GetAllSubFiles(FileList, szZipDir + "\\OCRes");

            foreach (string szSourceFile in FileList)
            {
                string szFileName = szSourceFile;
                // The part after OCRes keeps its leading backslash, so
                // "<zip>\OCRes\zh-TW\String\a.xml" becomes
                // "<dest>\DiskC\OCRes\zh-TW\String\a.xml".
                string szDestFile = szDesDir + szTemp + szFileName.Substring(szFileName.IndexOf("OCRes\\") + 5);

                DiskUI.m_FileCopyBox.CopyTo(szSourceFile, szDestFile, true, true);
            }
        }

        /// <summary>
        /// Remove files not support in MMI. (ex: Common\\String\\AlarmPLC_COM.xml)
        /// </summary>
        private void RemoveOCResNotSupportFiles(string szDestFolder)
        {
            DirectoryInfo Folder = new DirectoryInfo(szDestFolder);
            DirectoryInfo[] subFolder = Folder.GetDirectories();
            string[] FilterResID = { "AlarmPLC", "AlarmMacro", "ParamExt", "ParamExt_RBit" };

            // Only the direct subfolders are visited, and each one yields one file suffix.
            for (int i = 0; i < subFolder.Length; i++)
            {
                DirectoryInfo folderItem = subFolder[i];
                string szFolderName = folderItem.Name;
                string szFileSuffix = folderItem.Name;

                // The folder named common maps to the suffix COM, and any other folder uses its
                // own name. So folder zh-TW leads to removing AlarmPLC_zh-TW.xml,
                // AlarmMacro_zh-TW.xml, ParamExt_zh-TW.xml and ParamExt_RBit_zh-TW.xml from its
                // String folder.
                if (Str.Equ(szFolderName, "common"))
                    szFileSuffix = "COM";

                // The folders are listed from szDestFolder, but the path of each file to remove is
                // built from Paths.Dir.User plus \Tmp\OCRes.
                string szDirPath = Paths.Dir.User + "\\Tmp\\OCRes\\" + szFolderName + "\\String\\";
                string szSubFileName = "_" + szFileSuffix + ".xml";

                for (int j = 0; j < FilterResID.Length; j++)
                {
                    string szSubStr = FilterResID[j];
                    Disk.File.CheckAndRemove(szDirPath + szSubStr + szSubFileName);     //EX: \\DiskC\\Tmp\\OCResources\\zh-TW\\String\\AlarmPLC_COM.xml
                }
            }

        }

    }
}
