/*
 * Moves a fixed list of path pairs between the CNC and a local folder. CopyCNCDataTo downloads the
 * CNC files that exist to <dest>\ZipPath in one batch, and CopyZipDataTo copies each <zip>\ZipPath
 * back to <dest>\CNCPath.
 */
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC.BridgeAPI;

namespace Calleno.MMICommon.BackupRestore
{
    class CommonDipoleCopy : IBackupCopy
    {
        private List<PathPair> m_PathList = null;
        private DipoleDownload m_DipoleDownload = null;

        public CommonDipoleCopy(List<PathPair> PathList)
        {
            // The pairs are copied into a private list, and as structs they are copied by value,
            // so later edits to the caller's list have no effect here.
            m_PathList = new List<PathPair>();
            foreach (PathPair path in PathList)
            {
                m_PathList.Add(path);
            }
            m_DipoleDownload = new DipoleDownload();
        }

        public bool CopyCNCDataTo(string szDesDir)
        {
            bool isCopyed = false;

            List<TFileTransferParameter> FileParamList = new List<TFileTransferParameter>();

            foreach (PathPair path in m_PathList)
            {
                // Pairs whose CNC file is missing are left out of the batch; the result is true
                // when at least one file was queued.
                bool isExist = Disk.File.CncExist(path.CNCPath);
                if (isExist == true)
                {
                    TFileTransferParameter FileParam = new TFileTransferParameter();
                    FileParam.szRemoteFileName = path.CNCPath;
                    FileParam.szLocalFileName = szDesDir + "\\" + path.ZipPath;
                    FileParamList.Add(FileParam);
                    isCopyed = true;
                }
            }

            // The download call runs even when nothing was queued, and is then passed an empty
            // list.
            m_DipoleDownload.DownLoadDipoleData(FileParamList);

            return isCopyed;
        }

        public void CopyZipDataTo(string szZipDir, string szDesDir)
        {
            foreach (PathPair path in m_PathList)
            {
                string szSource = szZipDir + "\\" + path.ZipPath;
                string szDest = szDesDir + "\\" + path.CNCPath;

                // Every pair is copied with no check that the source exists in the zip folder.
                DiskUI.m_FileCopyBox.CopyTo(szSource, szDest, true, true);
            }
        }
    }
}
