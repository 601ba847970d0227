/*
 * Installs a software package picked in a file dialog, first on this machine and then, in TCP mode
 * for a package not marked isFront, on the remote peer. DoInstallSoftware refuses while the
 * machine is busy or backup space on DiskC or DiskA is short. It then passes the selected path and
 * package to Install_Software, which rebuilds the package if needed and requires a ready CRC.
 * LocalInstall checks the package, asks the user, copies it to DiskC and a backup folder, and
 * rewrites autorun so the install runs at the next start. DipoleInstall sends the file through
 * Frm_TCPFileSend, whose Stopped handler Install_Stopped runs the remote install and leaves any
 * error in m_szReturnErrMsg for DipoleInstall to show.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Threading;
using Calleno.MMICommon.Event;
using Calleno.MMICommon.Install_Backup;
using Disk = Calleno.MMICommon.Tools.Disk;
using DiskUI = Calleno.MMICommon.Tools.DiskUI;
using File = Calleno.MMICommon.Tools.Disk.File;
using WinOS = Calleno.MMICommon.Tools.WinOS;

namespace Calleno.MMICommon
{
    public class Scr_InstallSW : ScreenBase
    {
        /// <summary>
        /// Static and shared by all instances. WaitingMsg creates the box on m_WaitMsgThread, and
        /// Install_Stopped closes it.
        /// </summary>
        static Frm_MMIMessageBox m_tWaitingMsg;
        /// <summary>
        /// Created in Install_Stopped only while it is null.
        /// </summary>
        static MMI_Thread m_WaitMsgThread;

        /// <summary>
        /// Remote install error text for DipoleInstall to show. An empty string means no error.
        /// </summary>
        String m_szReturnErrMsg = "";
        public Scr_InstallSW()
        {
            CreateScreen();
            InitFenuActionDic();
        }

        /// <summary>
        /// 初始化功能鍵動作字典
        /// </summary>
        public void InitFenuActionDic()
        {
            AddAction("DoInstallSoftware", DoInstallSoftware);
        }

        /// <summary>
        /// 初始化畫面
        /// </summary>
        private void CreateScreen()
        {
            this.Text = "InstallSW";
            ScreenName = "InstallSW";
            m_szHelpFile = ScreenName;
        }

        /// <summary>
        /// 顯示視窗
        /// </summary>
        private void DoInstallSoftware(object sender, EventArgs e)
        {

            if (Machine.Status.isBusy)
            {
                ShowMessageBox.Show(
                    ResMap.Lookup("MMI::Setup::Msg_CycleStarting"),
                    ResMap.Lookup("MMI::Setup::Frm_PSetup"),
                    Frm_MMIMessageBox.InputButton.Empty);
                return;
            }

            // Backup space on DiskC and then DiskA is checked before any file is picked. Either
            // failure ends the action with a message.
            if (BackupRestore.AB_Status.DiskC_CheckBackupSpace() == false)
            {
                ShowMessageBox.Show(
                    ResMap.Lookup("MMI::AutoBackUp::StorageNotEnoughDiskC"),
                    ResMap.Lookup("MMI::Install::MsgTitle"),
                    Frm_MMIMessageBox.InputButton.Empty);
                return;
            }
            if (BackupRestore.AB_Status.DiskA_CheckBackupSpace() == false)
            {
                ShowMessageBox.Show(
                    ResMap.Lookup("MMI::AutoBackUp::StorageNotEnoughDiskA"),
                    ResMap.Lookup("MMI::Install::MsgTitle"),
                    Frm_MMIMessageBox.InputButton.Empty);
                return;
            }

            // The dialog starts from the external device reported by MMIApi. On OK it exposes the
            // chosen folder, the file name and any package it already parsed.
            DialogResult FileDialogResult = FileDialogBox.ShowInstall(ResMap.Lookup("MMI::Install::MsgTitle"), MMIApi.GetParamExternalDevice());
            if (FileDialogResult == DialogResult.OK)
            {
                Install_Software(FileDialogBox.SelectedDirPath, FileDialogBox.SelectedFileName, FileDialogBox.SelectPkg);
            }
            // These flags are created outside the OK branch, so they are set after a cancel or a
            // failed install as well.
            BackupRestore.AB_Status.Create_Flag(BackupRestore.E_AB_Action.AB_DiskC);
            BackupRestore.AB_Status.Create_Flag(BackupRestore.E_AB_Action.AB_DiskA);
            BackupRestore.AB_Status.Create_Flag(BackupRestore.E_AB_Action.AB_DiskC_OCRes);
            this.Focus();
        }

        void Install_Software(String szSrcDir, String szSrcFile, Package SelectPkg)
        {
            // For example, folder \USB and file pkg.zip give \USB\pkg.zip. A package from the
            // dialog is reused only if its full path equals this string.
            string szSrcPath = (szSrcDir + "\\" + szSrcFile);
            if (SelectPkg == null || SelectPkg.szPkgFullPath.Equals(szSrcPath) == false)
            {
                SelectPkg = new Package(szSrcPath);
            }
            // A package whose CRC is not ready is reported as not being a package before any
            // install step.
            if (SelectPkg == null || SelectPkg.isCRCReady == false)
            {
                // 所指定之來源檔案非為軟體包格式
                String szMessage = ResMap.Lookup("MMI::Setup::Software::Failed::Package");
                ShowMessageBox.Show(szMessage, ResMap.Lookup("MMI::Install::MsgTitle"), Frm_MMIMessageBox.InputButton.Empty);
                return;
            }
            LocalInstall(szSrcDir, szSrcFile, SelectPkg);
            // LocalInstall returns nothing, so the remote step is reached whatever the local step
            // did: confirmed, declined or failed.
            if (OcApiTCP.IsTCPMode())
            {
                if (SelectPkg.isFront == true)
                {
                    ///不執行對雙系統安裝 詢問抉擇
                    return;
                }
                else
                {
                    DipoleInstall(szSrcDir, szSrcFile, SelectPkg);
                }
            }
        }

        void LocalInstall(String szSrcDir, String szSrcFile, Package SelectPkg)
        {
            // Both checks can throw while parsing the package. Any exception is reported with its
            // message and ends the install like a failed check.
            try
            {
                // true checks against this machine. DipoleInstall passes false to check against
                // the remote one.
                if (PackageCheck(SelectPkg, true) == false)
                    goto Leave;

                if (PackageExternalCheck(SelectPkg) == false)
                    goto Leave;
            }
            catch (Exception e)
            {
                // 解析OpenInstaller失敗
                String sz = ResMap.Lookup("MMI::Setup::Software::Failed::Package")
                            + "\n(" + e.Message + ")";
                ShowMessageBox.Show(sz, ResMap.Lookup("MMI::Install::MsgTitle"), Frm_MMIMessageBox.InputButton.Empty);
                goto Leave;
            }

            ///---------------------------- 執行為正常挑選檔案---------------------------------
            string szMessage = ResMap.Lookup("MMI::Setup::InstallFileFound");
            szMessage += "\n";
            szMessage += ResMap.Lookup("MMI::Setup::Software::Version") + ": " + SelectPkg.Version;
            DialogResult result = ShowMessageBox.Show(szMessage, ResMap.Lookup("MMI::Install::MsgTitle"), Frm_MMIMessageBox.InputButton.YesNo);
            if (result == DialogResult.Yes)
            {
                string szSourceFile = szSrcDir + "\\" + szSrcFile;
                // The package is copied to the root of DiskC under its own name. The autorun entry
                // is later pointed at this path.
                string szDestFile = @"\DiskC\" + szSrcFile;
                string szBakDir = @"\DiskC\SoftwareBackup\temp\";
                string szBakFile = szBakDir + szSrcFile;

                //檢查空間足夠與否
                if (!Calleno.MMICommon.Tools.Disk.CheckSpace(szBakDir, szSourceFile, 2))
                {
                    ShowMessageBox.Show(
                        ResMap.Lookup("MMI::Common::DiskCLeakMemory"),
                        ResMap.Lookup("MMI::Install::MsgTitle"),
                        Frm_MMIMessageBox.InputButton.Empty);
                    goto Leave;
                }

                // The DiskC copy happens before unzipping and the autorun change. If ModifyAutoRun
                // fails, the method returns before the backup copy and before the Fenu buttons are
                // disabled.
                DiskUI.m_FileCopyBox.CopyTo(szSourceFile, szDestFile, false, false);
                SelectPkg.UnzipOpenInstaller();
                if (ModifyAutoRun(szDestFile) == false)
                {
                    ShowMessageBox.Show(
                        ResMap.Lookup("MMI::Setup::Software::Failed::AutorunSetup"),
                        ResMap.Lookup("MMI::Install::MsgTitle"),
                        Frm_MMIMessageBox.InputButton.Empty);
                    return;
                }
                Disk.Dir.CheckAndCreate(szBakDir);
                // Earlier files matching package_*.zip are deleted from the backup folder before
                // the new copy is made, so they do not pile up there.
                File.DeletePattern(szBakDir, "package_*.zip");
                DiskUI.m_FileCopyBox.CopyTo(szSourceFile, szBakFile, false, false);
                Disk.WaitFileWriteBackDisk(); //WinCE才需要sleep
                ///---------------------------------------------------如果安裝檔成功則開始滅系統的狀態列
                DisableSysFenubar();
                OpenCNC.MessageProc.ClearKeyDnUpEvent();
                MMIEvent.RaiseUpdateReadyEvent(null,
                    new MMIEventArgs("Install"));
                // On ARM the message says the install happens after reboot. Elsewhere an OK box
                // reports success.
                if (Platform.isARM)
                {
                    ShowMessageBox.Show(
                    ResMap.Lookup("MMI::Setup::Software::InstallAfterReboot"),
                        ResMap.Lookup("MMI::Install::MsgTitle")
                        );
                }
                else
                {
                    ShowMessageBox.Show(
                    ResMap.Lookup("MMI::Setup::InstallSuccess"),
                        ResMap.Lookup("MMI::Install::MsgTitle"),
                        Frm_MMIMessageBox.InputButton.OK
                        );
                }
            }
        // Single exit for every failed check and for a No answer. Only the autorun failure returns
        // directly.
        Leave:
            return;
        }

        void DipoleInstall(String szSrcDir, String szSrcFile, Package SelectPkg)
        {
            // Called with false, so a wrong product or machine model is reported with the remote
            // messages.
            if (PackageCheck(SelectPkg, false) == false)
                return;

            Frm_TCPFileSend frm_TCPFileSendFile = new Frm_TCPFileSend();
            // Install_Stopped is attached before Start. The remote install and its error text are
            // produced in that handler.
            frm_TCPFileSendFile.Stopped += new Frm_TCPFileTransfer.FileTransferStoppedEventHandler(Install_Stopped);
            List<TFileTransferParameter> Para = new List<TFileTransferParameter>();
            string szMessage = ResMap.Lookup("MMI::Setup::InstallRemoteFileFound");
            szMessage += "\n";
            szMessage += ResMap.Lookup("MMI::Setup::Software::Version") + ": " + SelectPkg.Version;
            DialogResult result = ShowMessageBox.Show(szMessage, ResMap.Lookup("MMI::Install::MsgTitle"), Frm_MMIMessageBox.InputButton.YesNo);
            if (result == DialogResult.Yes)
            {
                string szSourceFile = szSrcDir + "\\" + szSrcFile;
                {
                    TFileTransferParameter parameter = new TFileTransferParameter();
                    parameter.szLocalFileName = szSourceFile;
                    // The file is sent to ServerTmp on the remote DiskC with a "Software." prefix;
                    // for example, pkg.zip becomes \DiskC\ServerTmp\Software.pkg.zip.
                    parameter.szRemoteFileName = @"\DiskC\ServerTmp\Software." + szSrcFile;
                    Para.Add(parameter);
                }
                Frm_TCPFileTransfer.TStoppedPara TStoppedPara = new Frm_TCPFileTransfer.TStoppedPara();
                TStoppedPara.SuccessMessage = ResMap.Lookup("MMI::Setup::Msg_Reboot");
                TStoppedPara.FailMessage = ResMap.Lookup("MMI::Setup::Software::Failed::AutorunSetup");
                // Comes back as e.CallBackParameter and selects the install branch in
                // Install_Stopped. FailMessage is the fallback error text there.
                TStoppedPara.Method = OcApiTCP.TModifyMethods.INSTALL;
                frm_TCPFileSendFile.StoppedParameter = TStoppedPara;
                frm_TCPFileSendFile.Text = ResMap.Lookup("MMI::Setup::Frm_PSetup");
                m_szReturnErrMsg = "";
                // The error text is read as soon as Start returns. Only what Install_Stopped has
                // set by then is shown.
                frm_TCPFileSendFile.Start(Para);
                // m_szReturnErrMsg is cleared before each transfer and set only by Install_Stopped.
                if (m_szReturnErrMsg.Length != 0)
                {
                    ShowMessageBox.Show(m_szReturnErrMsg, ResMap.Lookup("MMI::Setup::Frm_PSetup"));
                }
            }
        }

        bool PackageCheck(Package SelectPkg, bool bCheckLocal)
        {
            // Success returns true at once. Each of the four listed mismatches picks a message,
            // and product and machine model have separate local and remote texts.
            Package.Err errPkgRet = SelectPkg.ReadAndCheckInfo(bCheckLocal);
            string szMessage = "";
            switch (errPkgRet)
            {
                case (Package.Err.Success):
                    return true;
                case (Package.Err.IncorrectCPU):
                    szMessage = ResMap.Lookup("MMI::Setup::Software::IncorrectCPU");
                    break;
                case (Package.Err.IncorrectWindowsVER):
                    szMessage = ResMap.Lookup("MMI::Setup::Software::IncorrectWindowsVER");
                    break;
                case (Package.Err.IncorrectProduct):
                    if (bCheckLocal)
                    {
                        szMessage = ResMap.Lookup("MMI::Setup::Software::IncorrectProduct");
                    }
                    else
                    {
                        szMessage = ResMap.Lookup("MMI::Setup::Software::IncorrectRemoteProduct");
                    }
                    break;
                case (Package.Err.IncorrectMachineModel):
                    if (bCheckLocal)
                    {
                        szMessage = ResMap.Lookup("MMI::Setup::Software::IncorrectMachineModel");
                    }
                    else
                    {
                        szMessage = ResMap.Lookup("MMI::Setup::Software::IncorrectRemoteMachineModel");
                    }
                    break;
            }
            // An Err value not listed above reaches this line with an empty message and still
            // returns false.
            ShowMessageBox.Show(szMessage, ResMap.Lookup("MMI::Install::MsgTitle"), Frm_MMIMessageBox.InputButton.Empty);
            return false;
        }

        bool PackageExternalCheck(Package SelectPkg)
        {
            int nErrCode = 0;
            string sErrMsg = "";
            // The code and text come back by ref. For Unknow they are joined, so 5 and "bad" give
            // "5:bad". For UnzipFail the text is replaced by the unzip message. Any other result
            // shows the checker's own text.
            Checker.Err errCheckerRet = SelectPkg.RunExtChecker(ref nErrCode, ref sErrMsg);
            switch (errCheckerRet)
            {
                case (Checker.Err.Success):
                    return true;
                case (Checker.Err.Unknow):
                    sErrMsg = nErrCode + ":" + sErrMsg;
                    break;
                case (Checker.Err.UnzipFail):
                    sErrMsg = ResMap.Lookup("MMI::UnZipFileFail");
                    break;
            }
            ShowMessageBox.Show(sErrMsg, ResMap.Lookup("MMI::Install::MsgTitle"), Frm_MMIMessageBox.InputButton.Empty);
            return false;
        }

        /// <summary>
        /// Runs on m_WaitMsgThread. Application.Run gives the box its own message loop there, so
        /// the thread lasts until the box closes.
        /// </summary>
        void WaitingMsg()
        {
            m_tWaitingMsg = new Frm_MMIMessageBox();
            m_tWaitingMsg.SetLayout(ResMap.Lookup("MMI::Setup::WaitUntilSuccess"), "", "");
            m_tWaitingMsg.Activate();
            System.Windows.Forms.Application.Run(m_tWaitingMsg);
        }

        // 完成或按下STOP按键、或是逾时
        // FileTransferStoppedEventHandler
        void Install_Stopped(Frm_TCPFileTransfer.TStoppedArgs e)
        {
            // 是否完全成功
            if (e.FinishStatus == Frm_TCPFileTransfer.TFinish.Successed)
            {

                #region 顯示正在安裝等待畫面
                // The wait box is shown only after a fully successful transfer, and only when no
                // wait thread exists yet.
                if (m_WaitMsgThread == null)
                {
                    m_WaitMsgThread = new MMI_Thread(new System.Threading.ThreadStart(WaitingMsg));
                    m_WaitMsgThread.Start();
                }
                #endregion
                // Returns the remote install result, which the switch below turns into success
                // handling or an error text.
                OcApiTCP.TModifyError eRet = OcApiTCP.Install(e.CallBackParameter.Method);
                #region 關閉正在安裝等待畫面
                if (m_WaitMsgThread != null)
                {
                    // The box is made on its own thread and the answer may come before it is up there: wait for it, as
                    // Frm_TCPFileTransfer waits for its dialog, so that CloseSafe closes it on its own thread.
                    while (m_tWaitingMsg == null || !m_tWaitingMsg.InvokeRequired)
                        MMI_Thread.Sleep(1);
                    m_tWaitingMsg.CloseSafe();

                }
                #endregion
                // Only success with Method INSTALL changes autorun and shows a message here. Every
                // other result stores text in m_szReturnErrMsg for DipoleInstall.
                switch (eRet)
                {
                    case OcApiTCP.TModifyError.TCP_MODIFY_SUCCESS:
                        if (e.CallBackParameter.Method == OcApiTCP.TModifyMethods.INSTALL)
                        {
                            // Uses the file name still held by FileDialogBox, which gives the same
                            // DiskC path LocalInstall copied to.
                            if (ModifyAutoRun("\\DiskC\\" + FileDialogBox.SelectedFileName) == true)
                            {
                                Disk.WaitFileWriteBackDisk(); //WinCE才需要sleep
                                DisableSysFenubar();
                            }
                            MMIEvent.RaiseUpdateReadyEvent(null,
                           new MMIEventArgs("Install"));
                            if (Platform.isARM)
                            {
                                ShowMessageBox.Show(
                                ResMap.Lookup("MMI::Setup::Software::InstallAfterReboot"),
                                    ResMap.Lookup("MMI::Install::MsgTitle")
                                    );
                            }
                            else
                            {
                                ShowMessageBox.Show(
                                ResMap.Lookup("MMI::Setup::InstallSuccess"),
                                    ResMap.Lookup("MMI::Install::MsgTitle"),
                                    Frm_MMIMessageBox.InputButton.OK
                                    );
                            }
                        }
                        break;
                    case OcApiTCP.TModifyError.TCP_MODIFY_CURRENT_MODIFYING:
                        m_szReturnErrMsg = e.CallBackParameter.FailMessage;
                        break;
                    case OcApiTCP.TModifyError.TCP_MODIFY_CMD_DONT_SUPPORT:
                        m_szReturnErrMsg = ResMap.Lookup("MMI::Setup::RemoteNotSupport");
                        break;
                    case OcApiTCP.TModifyError.TCP_MODIFY_INSTALLED:
                        if (e.CallBackParameter.Method == OcApiTCP.TModifyMethods.INSTALL)
                        {
                            m_szReturnErrMsg = ResMap.Lookup("MMI::Setup::Msg_HadDone");
                        }
                        else
                        {
                            m_szReturnErrMsg = e.CallBackParameter.FailMessage;
                        }
                        break;
                    default:
                        m_szReturnErrMsg = e.CallBackParameter.FailMessage;
                        break;
                }
            }
            else
            {
                // 複製檔案失敗
                m_szReturnErrMsg = ResMap.Lookup("MMI::Setup::CopyFail");
            }
        }

        public bool ModifyAutoRun(string InstallFileName)
        {
            bool bRtnVal = false;
            // There are three ways to point the next start at the package: OS version 6 or later
            // uses CEInit, an LX platform rewrites the startup shortcut, and anything else edits
            // the last autorun entry.
            if (WinOS.Ver >= 6)
            {
                bRtnVal = Calleno.MMICommon.Tools.CEInit.ReplaceInstallPackage(InstallFileName);
            }
            else if (Platform.isLX)
            {
                // Any read or write error is swallowed, which leaves the result false.
                try
                {
                    string[] fileinfo;
                    using (System.IO.StreamReader reader = new System.IO.StreamReader(@"\DiskC\WinCE\StartUp\Cncmon.lnk", System.Text.Encoding.UTF8))
                    {
                        // The first line is split on spaces, and every token from index 3 on is
                        // folded into token 2. For example, "a b c d e" leaves token 2 as "c d e".
                        fileinfo = (reader.ReadLine()).Split(' ');
                        for (int i = 3; i < fileinfo.Length; i++)
                        {
                            fileinfo[2] = fileinfo[2] + " " + fileinfo[i];
                        }
                    }
                    {
                        using (System.IO.StreamWriter writer = new System.IO.StreamWriter(@"\DiskC\WinCE\StartUp\Cncmon.lnk", false, System.Text.Encoding.UTF8))
                        {
                            // The line is rebuilt as token 0, then the quoted package path, then
                            // token 2, so token 1 is dropped. For example, "a b c d" with path P
                            // becomes a "P" c d.
                            writer.Write(fileinfo[0] + @" """ + InstallFileName + @""" " + fileinfo[2]);
                        }
                        bRtnVal = true;
                    }
                }
                catch
                {
                }
            }
            else
            {
                int Count = 0;
                MI.OpenInstaller.AutoRunSetting autoRun = new MI.OpenInstaller.AutoRunSetting();
                Count = autoRun.Count;
                // The last autorun entry is removed and replaced by the installer executable. Its
                // command line is the quoted package path followed by the old entry's file name.
                MI.OpenInstaller.RunSetting run = (MI.OpenInstaller.RunSetting)autoRun.Get(Count - 1);
                String currentEntry = run.FileName; //store original setting
                autoRun.Delete(Count - 1);
                run = new MI.OpenInstaller.RunSetting();
                run.FileName = @"\DiskC\Shared\dotnet\OpenInstaller.exe";
                run.CommandLine = @"""" + InstallFileName + @""" " + currentEntry;
                autoRun.Add(run);
                bRtnVal = true;
            }

            return bRtnVal;
        }

        /// <summary>
        /// Turns off the install, image, restore, import and device install Fenu buttons once an
        /// install has been prepared.
        /// </summary>
        private void DisableSysFenubar()
        {
            SetFenuButton("InstallSoftware", EBtn.Disable);
            SetFenuButton("InstallImage", EBtn.Disable);
            SetFenuButton("RestoreSys", EBtn.Disable);
            SetFenuButton("importSysFile", EBtn.Disable);
            SetFenuButton("DeviceInstall", EBtn.Disable);
        }
    }
}
