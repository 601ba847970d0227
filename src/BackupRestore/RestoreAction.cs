/*
 * Rebuilds and installs controller data from a backup archive. DoMBRestoreFile unzips the selected
 * items into UserTmp\UnCompressDir and copies them into UserTmp\PackageDir. It then adds an
 * installer XML, compresses everything into package_<crc>.zip and passes that to
 * PrepareInstallProcess. PrepareInstallProcess either sends the package over TCP or places it
 * under \DiskC and points the startup install entry at it. DoSBRestoreFile restores serial-servo
 * parameters and the boot picture from the archive and then installs the archive itself;
 * SetRestorePath and SetBackupItemMgr must run before either entry point. RecoverSysDataInstall
 * separately copies macro and NC files out of UserTmp and then deletes UserTmp.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Calleno.OpenCNC;
using Calleno.MMICommon.Install_Backup;
using Calleno.KrnlAPI.SerialServo;
using System.Windows.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.BackupRestore
{
    internal class RestoreAction
    {
        /// <summary>
        /// E_NO_DRIVER_PARAM_DATA means the archive has no DriverParameter folder. DoSBRestoreFile
        /// treats it as neither success nor failure: the restore goes on, but the pole-offset
        /// prompt stays hidden.
        /// </summary>
        private enum ESerialParamRestoreResult
        {
            E_SUCCESS,
            E_FAIL,
            E_NO_DRIVER_PARAM_DATA
        }

        /// <summary>
        /// m_szPackagePath is the full path of the source archive, and every unzip reads from it.
        /// m_szPackageName is used when DoSBRestoreFile installs that archive directly.
        /// </summary>
        private String m_szPackageName;
        private String m_szPackagePath;
        /// <summary>
        /// Set by PakingRestoreFile to the rebuilt package_&lt;crc&gt;.zip in UserTmp, then passed
        /// to PrepareInstallProcess by MBRestoreFile.
        /// </summary>
        private String m_szInstallPackageName;
        private String m_szInstallPackagePath;
        /// <summary>
        /// Selection flags indexed by (int)Install_BackupItem. The same array decides what is
        /// unzipped, copied and packed.
        /// </summary>
        private bool[] m_bSelectRestoreList;
        private IBackupItemMgr m_BackupItemMgr;

        public RestoreAction()
        {
        }

        /// <summary>
        /// 設置Restore Data的來源位置及名稱
        /// </summary>
        /// <param name="szPackagePath"></param>
        /// <param name="szPackageName"></param>
        public void SetRestorePath(String szPackagePath, String szPackageName)
        {
            this.m_szPackagePath = szPackagePath;
            this.m_szPackageName = szPackageName;
        }

        /// <summary>
        /// 設置BackupItemMgr與勾選的頁面
        /// </summary>
        /// <param name="BackupItemMgr"></param>
        /// <param name="bSelectRestoreList"></param>
        public void SetBackupItemMgr(IBackupItemMgr BackupItemMgr, bool[] bSelectRestoreList)
        {
            this.m_BackupItemMgr = BackupItemMgr;
            this.m_bSelectRestoreList = bSelectRestoreList;
        }

        #region Main-Backup

        /// <summary>
        /// MeterialBackup Restore
        /// </summary>
        public bool DoMBRestoreFile()
        {
            // Without a selection nothing is restored and the result is false.
            if (m_bSelectRestoreList == null)
                return false;

            // In TCP mode a selected OcResData item is first restored alone as a local install,
            // and the full selection then goes through the TCP transfer. The first pass moves its
            // package to \DiskC before the second pass clears UserTmp while unzipping.
            if (Calleno.OpenCNC.OcApiTCP.IsTCPMode())
            {
                if (m_bSelectRestoreList[(int)Install_BackupItem.OcResData])
                {
                    // A fresh array with only OcResData set. Its 20 entries must cover every
                    // Install_BackupItem index the helpers read.
                    bool[] bSelectRestoreList = new bool[20];
                    bSelectRestoreList[(int)Install_BackupItem.OcResData] = true;
                    if (MBRestoreFile(bSelectRestoreList, false) == false)
                        return false;
                }

                // This pass uses the full selection, OcResData included.
                return MBRestoreFile(m_bSelectRestoreList, true);
            }
            else
            {
                return MBRestoreFile(m_bSelectRestoreList, false);
            }
        }

        /// <summary>
        /// System Backup Restore
        /// </summary>
        public bool DoSBRestoreFile()
        {
            String szMessage = "";
            
            // The variable starts as E_FAIL, so when serial parameters are skipped the pole-offset
            // prompt at the end stays hidden.
            ESerialParamRestoreResult oSerialParamRestoreResult = ESerialParamRestoreResult.E_FAIL;

            // With a Calleno servo the parameters are restored without asking the user.
            if (Machine.isSerialServo)
            {
                bool doRestoreSerial = true;
                if (!Machine.SerialServo.isCallenoServo)
                {
                    // On non-Calleno servos the user must confirm; F3 and F4 are the Yes and No
                    // keys, and No is the default button.
                    DialogResult MBResult = ShowMessageBox.Show(ResMap.Lookup("MMI::SerialParamRestore::MakeSureRestoreSerial"),
                                                                "", Frm_MMIMessageBox.InputButton.YesNo, Frm_MMIMessageBox.ButtonDefault.Button2,
                                                                Keys.F3, Keys.F4);
                    if (MBResult == DialogResult.No)
                    {
                        doRestoreSerial = false;
                    }
                }
                if (doRestoreSerial)
                {
                    // Serial Servo
                    oSerialParamRestoreResult = RestoreSerialParam();
                    // Only E_FAIL stops the restore. An archive without driver parameters goes on
                    // to the boot picture step.
                    if (oSerialParamRestoreResult == ESerialParamRestoreResult.E_FAIL)
                        return false;
                }
            }

            // ARM Boot Picture
            Upgrade.ErrorCode oErrorCode = RestoreBootPicture();
            // HandleARMUpdateBootPicFail turns a failed boot picture update into a message, and
            // the restore stops before anything is installed.
            if (oErrorCode != Upgrade.ErrorCode.SUCCESS)
            {
                szMessage = HandleARMUpdateBootPicFail(oErrorCode);
                ShowMessageBox.Show(szMessage);
                return false;
            }

            // The original archive is installed as it is, without a rebuild. isDipoleRestore is
            // false, so the TCP path is never taken here.
            bool bPrepare = PrepareInstallProcess(m_szPackagePath, m_szPackageName, false);
            if (bPrepare == false)
                return false;

            //提示未作極柱補償
            if (oSerialParamRestoreResult == ESerialParamRestoreResult.E_SUCCESS
                && !Machine.SerialServo.isCallenoServo
                && Machine.SerialServo.NonSynServoRestore == Machine.SerialServo.ENonSynServoRestore.E_NOT_SUPPORT)
            {
                // The prompt needs all three conditions: parameters were actually restored, the
                // servo is not Calleno, and non-synchronous restore reports E_NOT_SUPPORT.
                ShowMessageBox.Show(ResMap.Lookup("MMI::SerialParamRestore::NeedPoleOffsetCorrection"));
            }
            return true;
        }

        /// <summary>
        /// 安裝時所需做的前置作業
        /// 1.尚未還原過重要資料
        /// 2.將壓縮好的還原資料搬至PackageDir
        /// 3.並與還原其所有   
        /// </summary>
        public static void RecoverSysDataInstall()
        {
            // Install SysData...
            ThreadWithMessage ViewConvertingAxis = new ThreadWithMessage("Install SysData", "Start Re-Install SysData...");
            // A message window runs on its own thread while the folders are copied, and it is
            // aborted once both folders have been handled.
            Calleno.OpenCNC.Threading.MMI_Thread ViewTread = new Calleno.OpenCNC.Threading.MMI_Thread(ViewConvertingAxis.ThreadProc);
            ViewTread.Start();

            String USER_TMP = Paths.Dir.UserTmp;
            String USER_NC = Paths.Dir.UserTmp + "\\NcFiles";
            String USER_MACRO = Paths.Dir.UserTmp + "\\Macro";
            String USER_HSHP = Paths.Dir.UserTmp + "\\HSHP";

            String msg = "";
            UInt64 BUFF_SIZE = 0;
            // MACRO
            String Target_Path = "";
            List<String> FILE_SOURCE = new List<String>();

            if (Directory.Exists(USER_MACRO))
            {
                DirectoryInfo RestoreSysData_di = new DirectoryInfo(USER_MACRO);
                // GetFiles("*") lists only the files directly in the folder, so subfolders are not
                // copied.
                foreach (FileInfo fi in RestoreSysData_di.GetFiles("*"))
                {
                    FILE_SOURCE.Add(USER_MACRO + "\\" + fi.Name);
                }

                Target_Path = Paths.Dir.Macro;
                BUFF_SIZE = Calleno.MMICommon.Tools.Disk.GetSize(USER_MACRO);

                // A folder is copied only if its size fits into the target's free space; otherwise
                // that copy is skipped. msg keeps only the last error, so an NC failure replaces a
                // Macro one.
                if (BUFF_SIZE > Calleno.MMICommon.Tools.Disk.GetFreeSpace(Paths.Dir.Macro))
                {
                    msg = "Disk is Full";
                }
                else if (!Calleno.MMICommon.Tools.DiskUI.m_FileCopyBox.ListCopyTo(FILE_SOURCE, Target_Path, true, true))
                {
                    msg = "Copy File Fail in Macro";
                }
            }

            // NCFILE
            if (Directory.Exists(USER_NC))
            {
                List<String> FILE_NC_SOURCE = new List<String>();
                DirectoryInfo di = new DirectoryInfo(USER_NC);
                foreach (FileInfo fi in di.GetFiles("*"))
                {
                    FILE_NC_SOURCE.Add(USER_NC + "\\" + fi.Name);
                }

                Target_Path = Paths.CncDir.NC;
                BUFF_SIZE = Calleno.MMICommon.Tools.Disk.GetSize(USER_NC);

                if (BUFF_SIZE > Calleno.MMICommon.Tools.Disk.GetFreeSpace(Paths.CncDir.NC))
                {
                    msg = "Disk is Full";
                }
                else if (!Calleno.MMICommon.Tools.DiskUI.m_FileCopyBox.ListCopyTo(FILE_NC_SOURCE, Paths.CncDir.NC, true, true))
                {
                    msg = "Copy File Fail in NCFile";
                }               
            }

            if (null != ViewTread) ViewTread.Abort();

            // Either result is shown for three seconds on a separate thread, which is then
            // aborted.
            if (msg.Length == 0)
            {
                // Re-Install Finish
                ThreadWithMessage ViewInstallFinish = new ThreadWithMessage("Re-Install Finish", "Re-Install SysData Success.");
                Calleno.OpenCNC.Threading.MMI_Thread ViewFinishTread = new Calleno.OpenCNC.Threading.MMI_Thread(ViewInstallFinish.ThreadProc);
                ViewFinishTread.Start();
                Calleno.OpenCNC.Threading.MMI_Thread.Sleep(3000);
                if (null != ViewFinishTread) ViewFinishTread.Abort();
            }
            else
            {
                ThreadWithMessage ViewInstallFail = new ThreadWithMessage("Re-Install Fail", msg);
                Calleno.OpenCNC.Threading.MMI_Thread ViewFailTread = new Calleno.OpenCNC.Threading.MMI_Thread(ViewInstallFail.ThreadProc);
                ViewFailTread.Start();
                Calleno.OpenCNC.Threading.MMI_Thread.Sleep(3000);
                if (null != ViewFailTread) ViewFailTread.Abort();
            }

            // UserTmp is deleted after either outcome.
            Tools.Disk.Dir.CheckAndRemove(USER_TMP);            
        }

        /// <summary>
        /// MeterialBackup 還原檔案
        /// </summary>
        /// <param name="bRestoreList">選擇還原內容</param>
        /// <returns>Success or Fail</returns>
        private bool MBRestoreFile(bool[] bRestoreList, bool isDipoleRestore)
        {
            // The steps run in a fixed order, each using what the one before it produced: busy
            // check, unzip, copy into PackageDir, installer XML, compression, install. A step that
            // reports failure returns false before the next one.
            if (!CheckMachineStatus())
                return false;

            // Unzip File
            if (!UnCompressFile(bRestoreList))
                return false;

            // Prepare File
            PrepareRestoreFile(bRestoreList,
                Paths.Dir.UserTmp + "\\UnCompressDir",
                Paths.Dir.UserTmp + "\\PackageDir");

            // Create OpenInstallerXml
            OpenInstallerXml OpenInstallerXml = new OpenInstallerXml();
            // The XML is written into PackageDir before packing, so it ends up inside the rebuilt
            // archive.
            OpenInstallerXml.Create(Paths.Dir.UserTmp + "\\PackageDir");

            // Pack File        
            if (!PakingRestoreFile(Paths.Dir.UserTmp + "\\PackageDir", Paths.Dir.UserTmp))
                return false;

            // Prepare Install Process
            bool bPrepare = PrepareInstallProcess(m_szInstallPackagePath, m_szInstallPackageName, isDipoleRestore);
            if (bPrepare == false)
                return false;

            // 還原NC資料且控制器為非SERVOTECH
            if (m_bSelectRestoreList[(int)Install_BackupItem.NCFile] == true
                && !Machine.SerialServo.isCallenoServo
                && Machine.SerialServo.NonSynServoRestore == Machine.SerialServo.ENonSynServoRestore.E_NOT_SUPPORT)
            {
                // The condition reads the m_bSelectRestoreList field rather than bRestoreList, so
                // during the TCP first pass it looks at the whole selection.
                ShowMessageBox.Show(ResMap.Lookup("MMI::SerialParamRestore::NeedPoleOffsetCorrection"));
            }
            return (true);
        }


        #region Unzip

        /// <summary>
        /// 檢查機台狀態
        /// </summary>
        /// <returns></returns>
        private Boolean CheckMachineStatus()
        {
            if (Machine.Status.isBusy)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Install::CNCStateCheck"),
                    ResMap.Lookup("MMI::Setup::Frm_PSetup"));
                return (false);
            }
            return (true);
        }

        /// <summary>
        /// 解開壓縮檔
        /// </summary>
        /// <param name="bList">決定解壓縮的內容</param>
        /// <returns>Success or Fail</returns>
        private Boolean UnCompressFile(Boolean[] bList)
        {
            // UserTmp is removed first, so leftovers from an earlier restore cannot get into the
            // new package.
            Tools.Disk.Dir.CheckAndRemove(Paths.Dir.UserTmp);

            ZipBox oZipBox = new ZipBox();
            oZipBox.PutTitle(ResMap.Lookup("MMI::Restore::MsgTitle"));
            oZipBox.PutContext(ResMap.Lookup("MMI::Setup::ReadInstallInfo"));

            // 需要UnCompress的資料夾
            List<String> dirList = m_BackupItemMgr.GetRestoreItemDirList(bList);
            // Selecting the Restore item also extracts the archive's whole DiskC and DiskA
            // folders.
            if(bList[(int)Install_BackupItem.Restore]){
                dirList.Add("DiskC");
                dirList.Add("DiskA");
            }

            // An empty message means success. Any text is shown under the restore title, and the
            // restore stops.
            String szMessage = oZipBox.Uncompress(m_szPackagePath, 
                                                Paths.Dir.UserTmp + "\\UnCompressDir",
                                                dirList.ToArray());

            if (szMessage.Length != 0)
            {
                ShowMessageBox.Show(szMessage, ResMap.Lookup("MMI::Restore::MsgTitle"));
                return (false);
            }
            return (true);
        }
        #endregion

        #region Prepare

        /// <summary>
        /// 準備還原檔案
        /// </summary>
        /// <param name="bList">決定還原的內容</param>
        /// <param name="szSrcDir">Restore的來源位置</param>
        /// <param name="szDestPath">Restore的目的位置</param>
        private void PrepareRestoreFile(Boolean[] bList, String szSrcDir, String szDestPath)
        {

            // 是否是開機布署
            if (!File.Exists(Paths.Dir.UserTmp + "\\StartInstall.txt"))
            {
                // The marker file exists only while CopyZipDataTo runs and is removed right after.
                // FileMode.Create makes it an empty file.
                FileStream fs = File.Open(Paths.Dir.UserTmp + "\\StartInstall.txt", System.IO.FileMode.Create);
                fs.Close();
            }

            // 若不存在 則創建資料夾
            Tools.Disk.Dir.CheckAndCreate(szDestPath);
            
            // Copy Datas to zip dir
            m_BackupItemMgr.CopyZipDataTo(bList, szSrcDir, szDestPath);

            // 移除判斷開機布署的檔案
            Tools.Disk.File.CheckAndRemove(Paths.Dir.UserTmp + "\\StartInstall.txt");
        }

        #endregion

        #region Paking

        /// <summary>
        /// 搬至PackageDir做還原檔的重組動作
        /// </summary>
        /// <param name="szSrcFolder">壓縮來源</param>
        /// <param name="szDesFolder">壓縮目的地</param>
        /// <returns>Success or Fail</returns>
        private Boolean PakingRestoreFile(String szSrcFolder, String szDesFolder)
        {
            ZipBox oZipBox = new ZipBox();
            String szMessage = "";
            List<String> szFileNameList = new List<String>();
            Tools.Disk.GetAllSubFiles(szFileNameList,szSrcFolder);
            String[] keepFileNames = new String[szFileNameList.Count];

            // Entry names are made relative to PackageDir: the offset 11 skips the ten characters
            // of "PackageDir" plus the separator after them. For example,
            // "...\UserTmp\PackageDir\Macro\a.txt" is stored as "Macro\a.txt".
            for(int i =0 ; i<keepFileNames.Length; i++)
                keepFileNames[i] = szFileNameList[i].Substring(szFileNameList[i].IndexOf("PackageDir") + 11);
            
            oZipBox.PutTitle(ResMap.Lookup("MMI::Restore::MsgTitle"));
            oZipBox.PutContext(ResMap.Lookup("MMI::Setup::CNCData"));

            // Writes UserTmp\package_.zip at compression level 5. A non-empty return value is an
            // error message.
            szMessage = oZipBox.Compress(szFileNameList.ToArray(),
                keepFileNames,
                szDesFolder + "\\package_.zip", 5, "");
            if (szMessage.Length != 0)
            {
                ShowMessageBox.Show(szMessage);
                return (false);
            }

            string szCRC = "";
            bool bIsCRCSuccess = Tools.Disk.File.GetCRC(
                    szDesFolder + "\\package_.zip", ref szCRC);
            if (!bIsCRCSuccess)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Common::CalCRCFail"));
                return (false);
            }

            // The archive is renamed after its CRC in lower case, so CRC "1A2B" gives
            // package_1a2b.zip. Its name and path are kept for PrepareInstallProcess.
            Tools.Disk.File.CheckAndMove(szDesFolder + "\\package_.zip",
                szDesFolder + "\\package_" + szCRC.ToLower() + ".zip");

            m_szInstallPackageName = "package_" + szCRC.ToLower() + ".zip";
            m_szInstallPackagePath = szDesFolder + "\\" + m_szInstallPackageName;

            return (true);
        }
        #endregion

        #region Apply Install
        /// <summary>
        /// 複製檔案
        /// </summary>
        private void TransferFile(String szPackagePath, String szPackageName)
        {
            // SoftForceInstall_Stopped is subscribed before Start, so the remote install runs when
            // the transfer stops.
            Frm_TCPFileSend TCPForm = new Frm_TCPFileSend();
            TCPForm.Stopped +=new Frm_TCPFileTransfer.FileTransferStoppedEventHandler(SoftForceInstall_Stopped);

            System.Collections.Generic.List<TFileTransferParameter> 
                FileTransferParameterList = new System.Collections.Generic.List<TFileTransferParameter>();

            TFileTransferParameter FileTransferParameter = new TFileTransferParameter();
            FileTransferParameter.szLocalFileName = szPackagePath;
            // On the remote side the package is stored in \DiskC\ServerTmp as Software.<package
            // name>.
            FileTransferParameter.szRemoteFileName = "\\DiskC\\ServerTmp\\Software." + szPackageName;
            FileTransferParameterList.Add(FileTransferParameter);

            Frm_TCPFileTransfer.TStoppedPara oStoppedArgs = new Frm_TCPFileTransfer.TStoppedPara();
            oStoppedArgs.SuccessMessage = ResMap.Lookup("MMI::Setup::Msg_Reboot");
            oStoppedArgs.FailMessage = ResMap.Lookup("MMI::Setup::Software::Failed::AutorunSetup");

            // REBOOT travels in the stopped parameters, and the stopped handler passes it to
            // OcApiTCP.Install.
            oStoppedArgs.Method = Calleno.OpenCNC.OcApiTCP.TModifyMethods.REBOOT;
            TCPForm.StoppedParameter = oStoppedArgs;
            TCPForm.Text = ResMap.Lookup("MMI::Setup::Frm_PSetup");

            TCPForm.Start(FileTransferParameterList);
            // The local package is deleted once Start returns.
            Tools.Disk.File.CheckAndRemove(szPackagePath);
        }

        private void SoftForceInstall_Stopped(Frm_TCPFileTransfer.TStoppedArgs e)
        {
            String szMessage = "";

            if (e.FinishStatus == Frm_TCPFileTransfer.TFinish.Failed)
            {
                szMessage = ResMap.Lookup("MMI::Setup::CopyFail");
                return;
            }

            Calleno.OpenCNC.OcApiTCP.TModifyError returnCode;
            // NO_ERROR leaves the message empty and leads to the success box. ERR_NOT_SUPPORT has
            // its own text, and every other code uses the FailMessage set in TransferFile.
            returnCode = Calleno.OpenCNC.OcApiTCP.Install(e.CallBackParameter.Method);
            switch (returnCode)
            {
                case Calleno.OpenCNC.OcApiTCP.TModifyError.NO_ERROR:
                    {
                        break;
                    }
                case Calleno.OpenCNC.OcApiTCP.TModifyError.ERR_FAIL:
                    {
                        szMessage = e.CallBackParameter.FailMessage;
                        break;
                    }
                case Calleno.OpenCNC.OcApiTCP.TModifyError.ERR_NOT_SUPPORT:
                    {
                        szMessage = ResMap.Lookup("MMI::Setup::RemoteNotSupport");
                        break;
                    }
                default:
                    szMessage = e.CallBackParameter.FailMessage;
                    break;
            }

            if (szMessage.Length != 0)
            {
                MessageBox.Show(szMessage);
                return;
            }

            ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::InstallSuccess"),
                ResMap.Lookup("MMI::Install::MsgTitle"), Frm_MMIMessageBox.InputButton.OK);
        }

        /// <param name="szPackagePath"></param>
        /// <param name="szPackageName"></param>
        private Boolean PrepareInstallProcess(String szPackagePath, String szPackageName, Boolean isDipoleRestore)
        {
            // The TCP path only transfers the package. The local path deletes old
            // \DiskC\package_*.zip files, places the package in \DiskC and points the startup
            // install entry at it.
            if (isDipoleRestore)
            {
                // 將產生的壓縮檔 複製到 ServerTemp下。
                TransferFile(szPackagePath, szPackageName);
            }
            else
            {                
                // 刪除舊的還原檔
                Tools.Disk.File.DeletePattern(@"\DiskC\", "package_*.zip");

                // 判斷檔名的前置詞, 是否為 "_SB" 決定這次檔案來自SB 或  MB
                if (szPackagePath.IndexOf("_SB_") < 0)          // 非SB備份資料
                {
                    // A path without "_SB_" is moved, so the source file is gone afterwards.
                    Tools.Disk.File.CheckAndMove(szPackagePath, @"\DiskC\" + szPackageName);
                }
                else                                            // 是SB備份資料
                {
                    // 檢查檔的CRC值，快速的判斷這次備份的檔案是否有誤（如F2鍵功能失敗等等）
                    // 選擇檔案後強制做檢查，就是為了怕做FTP時 傳送失敗導致 原先沒有傳送成功的
                    // 檔案成為0KB，或是傳送部份檔案失敗導致安裝出現錯誤。
                    if (!Tools.Disk.File.CheckCRC(szPackagePath))
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Common::CRCFail"));
                        return (false);
                    }
                    // 檢查備份檔 是否有足夠的記憶體空間給備份檔案
                    if(! Tools.Disk.CheckSpace(@"\DiskC\", szPackagePath))
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Common::LeakMemory"));
                        return (false);
                    }
                    // Checked packages are copied rather than moved, so the source file stays
                    // where it was.
                    Tools.DiskUI.m_FileCopyBox.CopyTo(szPackagePath, @"\DiskC\" + szPackageName, true, true);
                }
                ModifyCEInit(@"\DiskC\" + szPackageName);
            }
            return (true);
        }

        /// <summary>
        /// 修改安裝檔路徑
        /// </summary>
        /// <param name="InstallFileName"></param>
        /// <returns></returns>
        private bool ModifyCEInit(String InstallFileName)
        {
            bool bSuccess = false;
            // The startup install is redirected in one of three ways, tried in this order: OS
            // version 6 or later, then the LX platform, then OpenInstaller's autorun list.
            if (WinOS.Ver >= 6)
            {
                bSuccess = CEInit.ReplaceInstallPackage(InstallFileName);
            }
            else if (Platform.isLX)
            {

                try
                {
                    String[] szTemp;
                    using (StreamReader sr = new StreamReader("\\DiskC\\WinCE\\StartUp\\Cncmon.lnk", Encoding.UTF8))
                    {
                        // The first line is split on spaces, and tokens from index 2 on are joined
                        // back into szTemp[2]. The file is then rewritten as token 0, the quoted
                        // package path and that rest, so "A B C D" becomes A "<package>" C D. A
                        // line with fewer than three tokens throws, and the catch leaves bSuccess
                        // false.
                        szTemp = sr.ReadLine().Split(new char[] { ' ' });
                        for (int a = 3; a < szTemp.Length; ++a)
                        {
                            szTemp[2] = szTemp[2] + " " + szTemp[a];
                        }
                    }
                    using (StreamWriter sw = new StreamWriter("\\DiskC\\WinCE\\StartUp\\Cncmon.lnk", false, Encoding.UTF8))
                    {
                        sw.Write(szTemp[0] + " \"" + InstallFileName + "\" " + szTemp[2]);
                    }
                    bSuccess = true;
                }
                catch { }
            }
            else
            {

                int nCount;
                MI.OpenInstaller.AutoRunSetting tAutoRunSetting = new MI.OpenInstaller.AutoRunSetting();
                // Get the autorun setting.
                nCount = tAutoRunSetting.Count;
                // Get the last autorun install package file name. In last setting, the third attribute, is itself path!
                MI.OpenInstaller.RunSetting tAutoRunObject = tAutoRunSetting.Get(nCount - 1);
                // The last autorun entry is replaced by one that runs OpenInstaller.exe with the
                // quoted package path, followed by the old entry's file name.
                String strItemPath = tAutoRunObject.FileName;
                // Set the desinated package.
                tAutoRunSetting.Delete(nCount - 1);
                tAutoRunObject = new MI.OpenInstaller.RunSetting();
                tAutoRunObject.FileName = "\\DiskC\\Shared\\dotnet\\OpenInstaller.exe";
                tAutoRunObject.CommandLine = "\"" + InstallFileName + "\" " + strItemPath;
                tAutoRunSetting.Add(tAutoRunObject);
                bSuccess = true;
            }
            return bSuccess;
        }

        #region Serial Param

        private ESerialParamRestoreResult RestoreSerialParam()
        {
            // Creates UserTmp if it is missing, then extracts the archive's DriverParameter folder
            // into it.
            Tools.Disk.Dir.CheckAndCreate(Paths.Dir.UserTmp);

            String szBackupTempPath = Paths.Dir.UserTmp + "\\" + "DriverParameter";
            Tools.ZipFunc.EStatus zipStatus = Tools.ZipFunc.UnzipOneDirectory(m_szPackagePath, "\\DriverParameter", Paths.Dir.UserTmp);
            // EOF means the archive holds no DriverParameter folder, which is not treated as an
            // error.
            if (zipStatus == Tools.ZipFunc.EStatus.EOF)
            {
                return ESerialParamRestoreResult.E_NO_DRIVER_PARAM_DATA;
            }
            else if (zipStatus != Tools.ZipFunc.EStatus.Success)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::SerialParamRestore::UnzipFailed"));
                return ESerialParamRestoreResult.E_FAIL;
            }

            // The machine must be in the not-ready state. This is checked only after unzipping.
            if (!Machine.Status.isNotReady)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::SerialParamRestore::NeedNotReadyState"));
                return ESerialParamRestoreResult.E_FAIL;
            }

            // Each return after SerialParamRestoreStart calls SerialParamRestoreEnd first, so the
            // restore session is closed on every path shown.
            API.SerialParamRestoreStart();
            if (SerialParamRestore.RestoreSerialParam(OpenCNC.SerialServoEnum.AxisType.Feed, szBackupTempPath)
                == SerialParamRestore.ERestoreResult.Fail)
            {
                API.SerialParamRestoreEnd();
                return ESerialParamRestoreResult.E_FAIL;
            }


            // Feed axes are always restored, but SerialPLC and RotTurrent axes only when they are
            // enabled. Short-circuit evaluation skips the restore call for disabled axis types.
            if (Machine.isEnableSerialPLCAxis
                && SerialParamRestore.RestoreSerialParam(OpenCNC.SerialServoEnum.AxisType.SerialPLC, szBackupTempPath)
                == SerialParamRestore.ERestoreResult.Fail)
            {
                API.SerialParamRestoreEnd();
                return ESerialParamRestoreResult.E_FAIL;
            }

            if (Machine.isEnableRotTurrent
                && SerialParamRestore.RestoreSerialParam(OpenCNC.SerialServoEnum.AxisType.RotTurrent, szBackupTempPath)
                == SerialParamRestore.ERestoreResult.Fail)
            {
                API.SerialParamRestoreEnd();
                return ESerialParamRestoreResult.E_FAIL;
            }

            API.SerialParamRestoreEnd();

            return (ESerialParamRestoreResult.E_SUCCESS);
        }

        #endregion

        #region Boot Picture
        /// <summary>
        /// 決定要更新開機畫面
        /// </summary>
        /// <returns></returns>
        private Upgrade.ErrorCode RestoreBootPicture()
        {
            String szUnzippedBmpPath = Paths.Dir.UserTmp + "\\BootPicture";
            // The picture must be named Bootcepc.bmp inside the archive's BootPicture folder.
            String szTargetBootPic = szUnzippedBmpPath + "\\" + "Bootcepc.bmp";

            Tools.Disk.Dir.CheckAndCreate(Paths.Dir.UserTmp);

            Tools.ZipFunc.EStatus zipStatus = Tools.ZipFunc.UnzipOneDirectory(m_szPackagePath, "\\BootPicture", Paths.Dir.UserTmp);
            // An archive without a BootPicture folder counts as success, and so does declining the
            // prompt.
            if (zipStatus == Tools.ZipFunc.EStatus.EOF)
            {
                return Upgrade.ErrorCode.SUCCESS;
            }

            DialogResult MBResult = ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::SB::ConfirmRestoreBootPic"),
                                            "", Frm_MMIMessageBox.InputButton.YesNo, Frm_MMIMessageBox.ButtonDefault.Button2);
            if (MBResult == DialogResult.No)
            {
                return Upgrade.ErrorCode.SUCCESS; ;
            }

            Upgrade.ErrorCode returnCode = Upgrade.ErrorCode.ERR_BOOTSECTION;
            // ARMBootPicture's code is returned as it is. DoSBRestoreFile turns any other code
            // into a message.
            returnCode = Upgrade.ARMBootPicture(szTargetBootPic);

            return returnCode;
        }


        /// <summary>
        /// Four codes have their own text. Any other code, including ERR_BOOTSECTION, gets the
        /// unknown-failure message.
        /// </summary>
        private String HandleARMUpdateBootPicFail(Upgrade.ErrorCode ErrCode)
        {
            String szErrMsg = "";
            switch (ErrCode)
            {
                case Upgrade.ErrorCode.ERR_READ_FILE:
                    szErrMsg = ResMap.Lookup("MMI::UpdateBootPic::FileReadFail");
                    break;
                case Upgrade.ErrorCode.ERR_BMPSECTION:
                    szErrMsg = ResMap.Lookup("MMI::UpdateBootPic::UpdateFailInBootSector");
                    break;
                case Upgrade.ErrorCode.ERR_BMP_MORE_SIZE:
                    szErrMsg = ResMap.Lookup("MMI::UpdateBootPic::UpdateFailInBMPTooBig");
                    break;
                case Upgrade.ErrorCode.ERR_WRITE_DEV:
                    szErrMsg = ResMap.Lookup("MMI::UpdateBootPic::WriteFail");
                    break;
                default:
                    szErrMsg = ResMap.Lookup("MMI::UpdateBootPic::UnknownFail");
                    break;
            }
            return szErrMsg;
        }

        #endregion

        #endregion
        #endregion
    }
}
