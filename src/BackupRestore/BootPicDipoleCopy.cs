/*
 * Backs up and restores the boot picture over the network link to the CNC. Backing up gathers
 * every path pair whose CNC file exists into one transfer list and downloads them all at once
 * through DipoleDownload. Restoring sends a single fixed bitmap from the unpacked backup to a
 * holding place on the CNC through a TCP send form, deletes the unpacked directory, and on AM or
 * IMX main boards runs an image update program on that file. The two failure handlers turn an
 * ErrorCode into a localized message box.
 */
using System;
using System.Collections.Generic;

using File = Calleno.MMICommon.Tools.Disk.File;
using Calleno.OpenCNC;
using static Calleno.MMICommon.Install_Backup.Upgrade;

namespace Calleno.MMICommon.BackupRestore
{
    class BootPicDipoleCopy : IBackupCopy
    {
        List<PathPair> m_PathList;
        DipoleDownload m_DipoleDownload;

        public BootPicDipoleCopy(List<PathPair> PathList)
        {
            // Copies the pairs into its own list, so later changes to the caller's list do not
            // affect this object.
            m_PathList = new List<PathPair>();

            foreach (PathPair pair in PathList)
            {
                m_PathList.Add(pair);
            }

            m_DipoleDownload = new DipoleDownload();
        }

        public bool CopyCNCDataTo(string szDesDir)
        {
            bool isCopySomething = false;
            List<TFileTransferParameter> TransferParameterList = new List<TFileTransferParameter>();
            foreach (PathPair pair in m_PathList)
            {
                bool isExist = File.CncExist(pair.CNCPath);
                if (isExist)
                {
                    TFileTransferParameter FileTransferParameter = new TFileTransferParameter();
                    FileTransferParameter.szRemoteFileName = pair.CNCPath;
                    // The local name joins the destination directory and the pair's
                    // backup-relative path with a backslash.
                    FileTransferParameter.szLocalFileName = szDesDir + @"\" + pair.ZipPath;
                    TransferParameterList.Add(FileTransferParameter);
                    isCopySomething = true;
                }
            }
            // Called even when no file exists, in which case the list is empty.
            m_DipoleDownload.DownLoadDipoleData(TransferParameterList);

            // True if at least one CNC file was found; this says nothing about whether the
            // download succeeded.
            return isCopySomething;
        }

        public void CopyZipDataTo(string szZipDir, string szDesDir)
        {
            //Ethernet copy to CNC
            Frm_TCPFileSend frmSend = new Frm_TCPFileSend();

            List<TFileTransferParameter> TransferParameterList = new List<TFileTransferParameter>();

            TFileTransferParameter TransferParameter = new TFileTransferParameter();
            // Only this one file is restored; m_PathList is not used on this path.
            TransferParameter.szLocalFileName = szZipDir + "\\BootPicture\\Bootcepc.bmp"; 
            TransferParameter.szRemoteFileName = @"\DiskC\Bootcepc.bmp";    //Copy to temp place
            TransferParameterList.Add(TransferParameter);

            Frm_TCPFileTransfer.TStoppedPara StoppedParameter = new Frm_TCPFileTransfer.TStoppedPara();
            StoppedParameter.SuccessMessage = ResMap.Lookup("MMI::Setup::Msg_Reboot");
            StoppedParameter.FailMessage = ResMap.Lookup("MMI::Setup::Software::Failed::AutorunSetup");
            frmSend.StoppedParameter = StoppedParameter;
            frmSend.Text = ResMap.Lookup("MMI::Setup::Frm_PSetup");
            frmSend.Start(TransferParameterList);

            File.CheckAndRemove(szZipDir);

            string szPlatformName = Cnc.Hardware.MainBoardPlatformName;
            // The image update runs only for main board names that begin with AM or IMX; on other
            // boards the file is just copied.
            if ((szPlatformName.StartsWith("AM") || szPlatformName.StartsWith("IMX")))
            {
                var Result = OpenCNC.BridgeAPI.CBridgeAPI.ProgExecute(IntPtr.Zero, @"\DiskC\Shared\Dotnet\ImgUpdate.exe", @"I DiskC\ServerTmp\Bootcepc.bmp");
            }
        }

        /// <summary>
        /// Maps each known ARM update error to its own message; any other code shows the
        /// unknown-failure text.
        /// </summary>
        private void HandleARMUpdateBootPicFail(ErrorCode ErrCode)
        {
            string szErrMSG = "";
            switch (ErrCode)
            {
                case ErrorCode.ERR_READ_FILE:
                    szErrMSG = ResMap.Lookup("MMI::UpdateBootPic::FileReadFail");
                    break;
                case ErrorCode.ERR_BMPSECTION:
                    szErrMSG = ResMap.Lookup("MMI::UpdateBootPic::UpdateFailInBootSector");
                    break;
                case ErrorCode.ERR_BMP_MORE_SIZE:
                    szErrMSG = ResMap.Lookup("MMI::UpdateBootPic::UpdateFailInBMPTooBig");
                    break;
                case ErrorCode.ERR_WRITE_DEV:
                    szErrMSG = ResMap.Lookup("MMI::UpdateBootPic::WriteFail");
                    break;
                default:
                    szErrMSG = ResMap.Lookup("MMI::UpdateBootPic::UnknownFail");
                    break;
            }
            ShowMessageBox.Show(szErrMSG, "");
        }

        /// <summary>
        /// The x86 variant tells apart only a device write failure; every other code shows the
        /// unknown-failure text.
        /// </summary>
        private void HandleX86UpdateBootPicFail(ErrorCode ErrCode)
        {
            string szErrMSG = "";
            switch (ErrCode)
            {
                case ErrorCode.ERR_WRITE_DEV:
                    szErrMSG = ResMap.Lookup("MMI::UpdateBootPic::WriteFail");
                    break;
                default:
                    szErrMSG = ResMap.Lookup("MMI::UpdateBootPic::UnknownFail");
                    break;
            }
            ShowMessageBox.Show(szErrMSG, "");
        }
    }
}
