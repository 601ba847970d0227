/*
 * Backs up and restores authority data. Backup needs AuthoUser.xml in the CNC parameter folder and
 * requests it through DipoleDownload into an AuthoData folder. It then copies the file named by
 * AuthoManager.BackUpCncXml there as Autho.xml and removes the local AuthoUser.xml. Restore copies
 * each zip path of the list to its CNC path.
 */
using System;
using System.Collections.Generic;
using Calleno.OpenCNC;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.Authority;
namespace Calleno.MMICommon.BackupRestore
{
    class AuthoDataDipoleCopy : IBackupCopy
    {
        //Input
        private List<PathPair> m_PathList;

        private DipoleDownload m_DipoleDownload;
        
        public AuthoDataDipoleCopy(List<PathPair> PathList)
        {
            // The caller's pairs are copied into a new list, so adding or removing items in the
            // caller's list later does not change this one.
            m_PathList = new List<PathPair>();
            foreach (PathPair InPath in PathList)
            {
                m_PathList.Add(InPath);
            }

            m_DipoleDownload = new DipoleDownload();
        }

        public bool CopyCNCDataTo(string szDesDir)
        {
            List<TFileTransferParameter> CNCParam = new List<TFileTransferParameter>();


            //Try to copy since all the neccessary files exist
            {
                //Copy AuthoUser.xml
                {

                    // A missing source file returns false before anything is requested or written.
                    bool bExist = Disk.File.CncExist(Paths.CncDir.Param + @"\AuthoUser.xml");
                    if (bExist == false)
                    {
                        return false;
                    }


                    TFileTransferParameter NewItem = new TFileTransferParameter();
                    NewItem.szRemoteFileName = Paths.CncDir.Param + @"\AuthoUser.xml";
                    NewItem.szLocalFileName = szDesDir + @"\AuthoData\AuthoUser.xml";
                    CNCParam.Add(NewItem);

                    m_DipoleDownload.DownLoadDipoleData(CNCParam);
                }

                //Copy Autho.xml.nc
                string szAuthoPath = AuthoManager.BackUpCncXml();
                string szFilename = Disk.File.NameAndExt(szAuthoPath);
                // An empty name part ends the call with false, after AuthoUser.xml may already
                // have been requested into the destination.
                if (szFilename.Length == 0)
                {
                    return false;
                }

                DiskUI.m_FileCopyBox.CopyTo(szAuthoPath, szDesDir + @"\AuthoData\Autho.xml", true, true);


                // After Autho.xml is copied, the downloaded AuthoUser.xml is removed from the
                // destination, so only Autho.xml is left in AuthoData.
                Disk.File.CheckAndRemove(szDesDir + @"\AuthoData\AuthoUser.xml");

            }
            return true;
        }


        public void CopyZipDataTo(string szZipDir, string szDesDir)
        {
            // Each pair maps ZipPath under szZipDir to CNCPath under szDesDir; the results of the
            // copies are not checked.
            foreach (PathPair InPath in m_PathList)
            {
                string szSourceDir = szZipDir + "\\" + InPath.ZipPath;
                string szDestinationDir = szDesDir + "\\" + InPath.CNCPath;
                DiskUI.m_FileCopyBox.CopyTo(szSourceDir, szDestinationDir, true, true);
            }
        }
    }
}
