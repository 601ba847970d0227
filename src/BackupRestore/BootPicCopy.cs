/*
 * Copies boot picture files out to a backup folder, and on restore installs a bitmap from the
 * archive as the boot picture through the platform's upgrade routine. Backup walks the stored path
 * pairs, while restore ignores them and uses the fixed path BootPicture\Bootcepc.bmp under the
 * archive folder. ARM and x86 call different upgrade routines and have separate error handlers.
 * Each handler turns a failure code into a localized message box.
 */
using System;
using System.Collections.Generic;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.BackupRestore
{
    /// <summary>
    ///  美化監看開機畫面拷貝器
    ///  負責美化監看開機畫面備份與還原的職責
    /// </summary>
    internal class BootPicCopy : IBackupCopy
    {
        #region /**************Private Data **********/

        private List<PathPair> m_PathList;

        #endregion

        #region /**************Public  Mehtod **********/

        /// <summary>
        /// 建構子
        /// </summary>
        /// <param name="PathList"></param>
        public BootPicCopy(List<PathPair> PathList)
        {
            // The entries are copied into a new list, so adding or removing items in the caller's
            // list later does not change what this copier backs up.
            m_PathList = new List<PathPair>();

            foreach (PathPair path in PathList)
            {
                m_PathList.Add(path);
            }
        }


        public bool CopyCNCDataTo(string szDesDir)
        {
            string szDesPath;
            foreach (PathPair path in m_PathList)
            {
                // Each destination is the target folder joined with the pair's ZipPath. For
                // example, "X" and "Y\Z.bmp" give "X\Y\Z.bmp"; the source is the pair's CNCPath.
                szDesPath = szDesDir + "\\" + path.ZipPath;
                Tools.DiskUI.m_FileCopyBox.CopyTo(path.CNCPath, szDesPath, false, false);
            }

            // The result is true in every case; nothing here inspects the outcome of the copies.
            return true;
        }

        public void CopyZipDataTo(string szZipDir, string szDesDir)
        {
            // 執行美化監看開機畫面
            if (Platform.isARM)
            {
                Install_Backup.Upgrade.ErrorCode Error = Install_Backup.Upgrade.ErrorCode.ERR_BOOTSECTION;
                // The upgrade routine's integer result is cast into the error enum and replaces
                // the ERR_BOOTSECTION start value.
                Error = (Install_Backup.Upgrade.ErrorCode)
                    (Install_Backup.Upgrade.ARMBootPicture(szZipDir + "\\BootPicture" + @"\Bootcepc.bmp"));

                if (Error != Install_Backup.Upgrade.ErrorCode.NO_ERROR)
                {
                    HandleARMUpdateBootPicFail(Error);
                    return;
                }
            }
            else if (Platform.isX86)
            {
                // ARM 跟 x86 的機制不同
                // 在X86中 替換檔案之後，開機時會自動偵測。
                Install_Backup.Upgrade.ErrorCode Error = Install_Backup.Upgrade.ErrorCode.ERR_BOOTSECTION;
                Error = (Install_Backup.Upgrade.ErrorCode)
                    (Install_Backup.Upgrade.X86BootPicture(szZipDir + "\\BootPicture" + @"\Bootcepc.bmp"));

                if (Error != Install_Backup.Upgrade.ErrorCode.NO_ERROR)
                {
                    HandleX86UpdateBootPicFail(Error);
                }
            }
        }
        
        #endregion

        #region /**************Private  Mehtod **********/

        /// <summary>
        /// Maps four ARM failure codes to their own resource messages and any other code to the
        /// unknown-failure message, then shows it.
        /// </summary>
        private void HandleARMUpdateBootPicFail(Install_Backup.Upgrade.ErrorCode ErrCode)
        {
            string szErrMsg = "";
            switch (ErrCode)
            {
                case Install_Backup.Upgrade.ErrorCode.ERR_READ_FILE: szErrMsg = ResMap.Lookup("MMI::UpdateBootPic::FileReadFail");
                    break;
                case Install_Backup.Upgrade.ErrorCode.ERR_BMPSECTION: szErrMsg = ResMap.Lookup("MMI::UpdateBootPic::UpdateFailInBootSector");
                    break;
                case Install_Backup.Upgrade.ErrorCode.ERR_BMP_MORE_SIZE: szErrMsg = ResMap.Lookup("MMI::UpdateBootPic::UpdateFailInBMPTooBig");
                    break;
                case Install_Backup.Upgrade.ErrorCode.ERR_WRITE_DEV: szErrMsg = ResMap.Lookup("MMI::UpdateBootPic::WriteFail");
                    break;
                default: szErrMsg = ResMap.Lookup("MMI::UpdateBootPic::UnknownFail");
                    break;
            }
            ShowMessageBox.Show(szErrMsg, "");
        }
        /// <summary>
        /// On x86 only a write failure has its own message; every other code shows the
        /// unknown-failure text.
        /// </summary>
        private void HandleX86UpdateBootPicFail(Install_Backup.Upgrade.ErrorCode ErrCode)
        {
            string szErrMsg = "";
            switch (ErrCode)
            {
                case Install_Backup.Upgrade.ErrorCode.ERR_WRITE_DEV: szErrMsg = ResMap.Lookup("MMI::UpdateBootPic::WriteFail");
                    break;
                default: szErrMsg = ResMap.Lookup("MMI::UpdateBootPic::UnknownFail");
                    break;
            }
            ShowMessageBox.Show(szErrMsg, "");
        }

        #endregion
    }
}
