/*
 * Runs the operating-system image upgrade screen. A function-key action checks machine state and
 * free space on DiskC and DiskA, lets the user pick an image file, and after a confirmation passes
 * it to Install_Image. Install_Image refuses remote TCP mode and unsupported images. It then packs
 * the current registry dump and the Shared\Windows files into a zip under \DiskC, points the
 * startup autorun at that zip, upgrades the image, writes a reboot marker and shows the reboot
 * form. Each step must succeed before the next runs, and a failure shows a message and stops.
 */
using System;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon;
using System.Drawing;
using System.Collections.Generic;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.BackupRestore;
using Calleno.MMICommon.Event;


namespace Calleno.MMICommon
{
    internal class Scr_InstallImg : ScreenBase
    {
        /// <summary>
        /// Sets the screen name and help file, then registers DoInstallImage under the action name
        /// DoInstallImage so it can be invoked by that name.
        /// </summary>
        public Scr_InstallImg()
        {
            CreateScreen();
            InitFenuActionDic();
        }

        /// <summary>
        /// Stops browser refreshing while hidden; nothing in this class ever sets RefreshEnabled to
        /// true.
        /// </summary>
        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            m_ocbDiagTable.RefreshEnabled = false;
        }

        public void InitFenuActionDic()
        {
            AddAction("DoInstallImage", new DoActionHandler(DoInstallImage));
        }

        OCBrowser m_ocbDiagTable;
        const int nTimeOut = 3000; //3 second

        /// <summary>
        /// Creates a browser that covers the whole screen with refresh off; it is not added to the
        /// screen's controls here.
        /// </summary>
        protected override void On_Init()
        {
            m_ocbDiagTable = new OCBrowser();
            m_ocbDiagTable.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbDiagTable.Location = new Point(0, 0);
            m_ocbDiagTable.Size = new Size(Width, Height);
            m_ocbDiagTable.RefreshEnabled = false;
            m_ocbDiagTable.Text = "ocBrowser1";
        }

        private void CreateScreen()
        {
            // The help file takes the screen name, so help for this screen is looked up as
            // InstallImg.
            ScreenName = "InstallImg";
            this.m_szHelpFile = this.ScreenName;
        }

        private void DoInstallImage(object sender, EventArgs e)
        {

            // Refuses to start while the machine is busy, before any disk check or dialog.
            if (Machine.Status.isBusy)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Msg_CycleStarting"),
                    ResMap.Lookup("MMI::Setup::Frm_PSetup"));
                return;
            }

            // Both drives must have backup room; DiskC is checked first, so when both are short
            // only the DiskC message appears.
            if (!AB_Status.DiskC_CheckBackupSpace())
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AutoBackUp::StorageNotEnoughDiskC"));
                return;
            }

            if (!AB_Status.DiskA_CheckBackupSpace())
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AutoBackUp::StorageNotEnoughDiskA"));
                return;
            }

            // The dialog fills FileDialogBox.SelectedDirPath and SelectedFileName, which are read
            // only after OK here and OK on the OKCancel warning.
            DialogResult Result = FileDialogBox.ShowInstall(ResMap.Lookup("MMI::Install::MsgTitle"),
                MMIApi.GetParamExternalDevice(), NK.Filter);
            if (Result == DialogResult.OK)
            {
                if (ShowMessageBox.Show (ResMap.Lookup("MMI::Setup::ImgUpgrade::Serious"),
                        ResMap.Lookup("MMI::Setup::Frm_PSetup"),
                        Frm_MMIMessageBox.InputButton.OKCancel) == DialogResult.OK)
                {
                    Install_Image(FileDialogBox.SelectedDirPath, FileDialogBox.SelectedFileName);
                }
            }

            // These three flags are created on every path that passed the checks above, whether
            // the user cancelled, declined or an install ran.
            AB_Status.Create_Flag(E_AB_Action.AB_DiskA);
            AB_Status.Create_Flag(E_AB_Action.AB_DiskC);
            AB_Status.Create_Flag(E_AB_Action.AB_DiskC_OCRes);

            this.Focus();

        }

        /// <summary>
        /// Nothing on disk changes before the Yes answer. After it, a packing or autorun failure
        /// returns before the image is touched, and an upgrade failure removes the package zip
        /// again.
        /// </summary>
        private void Install_Image(String szDir, String szFile)
        {
            // Joins with a single backslash, e.g. directory \Usb and file img.bin give
            // \Usb\img.bin.
            string szInstallFile = szDir + "\\" + szFile;
            string szMsgTitle = ResMap.Lookup("MMI::Install::MsgTitle");

            if (OcApiTCP.IsTCPMode())//遠端不提供此功能
            {
                Frm_TCPFileSend frmSend = new Frm_TCPFileSend();
                frmSend.Stopped += new Frm_TCPFileTransfer.FileTransferStoppedEventHandler(Install_Stopped);
                List<TFileTransferParameter> ListTFileTransferParameter = new List<TFileTransferParameter>();

                // In TCP mode this fixed English message is shown and the method returns, so none
                // of the checks or install steps below run.
                ShowMessageBox.Show("Dipole not support Image update", szMsgTitle);

                return;

            }


            // Two gates on the chosen file: NK.IsSupportImage must accept it, then
            // NK.IsDowngradeSupport, each failure with its own message.
            if (!NK.IsSupportImage(szInstallFile))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::FileError"), szMsgTitle);
                return;
            }

            if (NK.IsDowngradeSupport(szInstallFile) == false)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::ImageNotSupport"), szMsgTitle);
                return;
            }

            string szMsg = ResMap.Lookup("MMI::Setup::InstallFileFound") + "\n" +
                ResMap.Lookup("MMI::Setup::Image::DontRemoveDevice");

            DialogResult tResult = ShowMessageBox.Show(szMsg, szMsgTitle,Frm_MMIMessageBox.InputButton.YesNo);
            if (tResult == DialogResult.Yes)
            {
                // 壓縮，並產生adl檔作為 autorun
                string szPackageFile = "";
                // Packing must come first because ModifyAutoRun and the failure clean-up both need
                // szPackageFile, the final CRC-named zip path it returns.
                bool bResult = PackCncPackage("\\DiskC", "OpenCNC Registry", ref szPackageFile);
                if (bResult == false)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Common::Registry") + ResMap.Lookup("MMI::Setup::LstBackFail"), szMsgTitle);
                    return;
                }

                // 修正 AutoRun
                if (!ModifyAutoRun(szPackageFile))
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Software::Failed::AutorunSetup"), szMsgTitle);
                    return;
                }

                // 安裝影像檔
                string szNewImageFile = "";
                // On failure szNewImageFile holds the error code that goes into the message rather
                // than a file name.
                bResult = NK.UpgradeImage(szInstallFile, ref szNewImageFile);
                if (bResult == false)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::ImgUpgrade::UpgradeFail") + "\nErrcode = " + szNewImageFile);
                    //清除 autorun
                    Disk.File.CheckAndRemove(szPackageFile);
                    return;
                }

                // Creates an empty Reboot.img marker in \DiskC and closes the returned stream at
                // once, so the file is not held open.
                System.IO.File.Create("\\DiskC\\Reboot.img").Close();
                Disk.WaitFileWriteBackDisk();

                // The five keys listed in DisableSysFenubar are disabled before the update-ready
                // event is raised and the topmost reboot form is shown.
                DisableSysFenubar();

                MMIEvent.RaiseUpdateReadyEvent(null, new MMIEventArgs(""));

                new frmReboot() { Visible = true, TopMost = true }.Show();

                return;
            }
        }

        
        /// <summary>
        /// Shows the copy-failure message for any finish status other than Successed; success is
        /// silent.
        /// </summary>
        void Install_Stopped(Frm_TCPFileTransfer.TStoppedArgs e)
        {
            if (e.FinishStatus == Frm_TCPFileTransfer.TFinish.Successed)
            {
                return;
            }

            ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::CopyFail"), ResMap.Lookup("MMI::Backup::MsgTitle"));
        }

        /// <summary>
        /// Returns true when the startup entry was rewritten. WinOS.Ver 6 or higher hands the job
        /// to CEInit.ReplaceInstallPackage and returns its result; otherwise Platform.isLX chooses
        /// between editing Cncmon.lnk and editing the OpenInstaller autorun list.
        /// </summary>
        public bool ModifyAutoRun( string InstallFileName )
        {
            bool Ret = false;

            // modify autorun to this file
            if( WinOS.Ver >= 6 )
            {
                Ret = CEInit.ReplaceInstallPackage(InstallFileName);
            }
            else if (Platform.isLX)
            {
                // Any exception leaves Ret false. Examples are a missing file, an empty file
                // (ReadLine gives null) or a first line with fewer than three space-separated
                // tokens.
                try
                {
                    string[] szArgvs;
                    // Reads only the first line and folds tokens from index 3 onward back into
                    // token 2, so a b c d becomes a, b, c d, d.
                    using ( System.IO.StreamReader fsr = new System.IO.StreamReader("\\DiskC\\WinCE\\StartUp\\Cncmon.lnk", System.Text.Encoding.UTF8) )
                    {
                        szArgvs = fsr.ReadLine().Split(' ');
                        for (int i = 3; i < szArgvs.Length; i++)
                        {
                            szArgvs[2] += " " + szArgvs[i];
                        }
                    }
                    // Overwrites the whole file with token 0, the quoted package path and the
                    // rejoined tail, so a b c d becomes a "pkg" c d and token 1 is dropped.
                    using ( System.IO.StreamWriter fsw = new System.IO.StreamWriter("\\DiskC\\WinCE\\StartUp\\Cncmon.lnk", false, System.Text.Encoding.UTF8) )
                    {
                        fsw.Write(szArgvs[0] + " \"" + InstallFileName + "\" " + szArgvs[2]);
                    }
                    Ret = true;
                }
                catch
                {
                }
            }
            else
            {
                // Replaces the last autorun entry. Its old FileName becomes the second argument,
                // and the new entry runs OpenInstaller.exe with the quoted package path first.
                int i;
                MI.OpenInstaller.AutoRunSetting settings = new MI.OpenInstaller.AutoRunSetting();
                i = settings.Count;
                MI.OpenInstaller.RunSetting autorun = settings.Get(i - 1);
                string InstallerPath = autorun.FileName;
                settings.Delete(i - 1);
                autorun = new MI.OpenInstaller.RunSetting();
                autorun.FileName = "\\DiskC\\Shared\\dotnet\\OpenInstaller.exe";
                autorun.CommandLine = "\"" + InstallFileName + "\" " + InstallerPath;
                settings.Add(autorun);
                Ret = true;
            }

            return Ret;
        }


        // 產生adl
        public delegate System.Xml.XmlElement DumpRegistryKeys(System.Xml.XmlDocument TargetXML);
        /// <summary>
        /// Writes the installer XML and zips it together with each file directly in Shared\Windows,
        /// archived under Windows\, then renames the zip by its CRC. Returns false when the XML is
        /// missing, compression reports anything, or the CRC fails; szPackageFile is set only on
        /// success.
        /// </summary>
        private bool PackCncPackage(string szDirPath, string szName, ref string szPackageFile)
        {
            List<string> PackingDir = new List<string>();
            List<string> DisplayDir = new List<string>();
            // 1. 註冊表 Export

            PackingDir.Add("Windows");
            DisplayDir.Add(@"\Windows");

            // Pairs archive folder Windows with destination \Windows and adds the registry element
            // built by CE.RegKey.DumpCNC.
            PrepareConfigFile( szDirPath, szName, PackingDir, DisplayDir, new DumpRegistryKeys(CE.RegKey.DumpCNC) );

            string szXmlFile = szDirPath + "\\OpenInstallerConfigurationFile.xml";
            if (!System.IO.File.Exists(szXmlFile))
                return false;

            // 2. 查詢 Shared\Windows 之檔案
            System.Collections.Generic.List<string> sAddFile = new System.Collections.Generic.List<string>();
            System.Collections.Generic.List<string> sAddArchive = new System.Collections.Generic.List<string>();

            sAddFile.Add(szXmlFile); sAddArchive.Add("OpenInstallerConfigurationFile.xml");
            // GetFiles without a search option takes top-level files only; subfolders of
            // Shared\Windows are not included.
            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(Paths.Res.RootDir + "\\Shared\\Windows");
            foreach (System.IO.FileInfo fi in di.GetFiles("*.*"))
            {
                sAddFile.Add(fi.FullName); sAddArchive.Add("Windows\\" + fi.Name);
            }

            // 3. 壓縮
            string szFullPath = szDirPath + "\\package_xxx.zip";
            ZipBox zip = new ZipBox();
            zip.PutTitle(ResMap.Lookup("MMI::Setup::ImgUpgrade::ImageSettingsTilte"));
            zip.PutContext(ResMap.Lookup("MMI::Setup::ImgUpgrade::ImageSettings"));

            // Compress returns a string, and any non-empty result counts as failure.
            if (zip.Compress(sAddFile.ToArray(), sAddArchive.ToArray(), szFullPath, 5, "").Length != 0)
                return false;

            // 4. 更名
            string szCRC = "";
            if (!Disk.File.GetCRC(szFullPath, ref szCRC))
                return false;

            // The final name is package_ followed by the CRC text. The XML is deleted and any zip
            // already carrying that name is removed before the temporary package_xxx.zip is moved
            // onto it.
            szPackageFile = szDirPath + "\\package_" + szCRC + ".zip";
            Disk.File.CheckAndRemove(szXmlFile);
            Disk.File.CheckAndRemove(szPackageFile);
            Disk.File.CheckAndMove(szFullPath, szPackageFile);

            return true;
        }

        private void DisableSysFenubar()
        {
            SetFenuButton("InstallSoftware", EBtn.Disable);
            SetFenuButton("InstallImage", EBtn.Disable);
            SetFenuButton("RestoreSys", EBtn.Disable);
            SetFenuButton("importSysFile", EBtn.Disable);
            SetFenuButton("DeviceInstall", EBtn.Disable);
        }

        /// <summary>
        /// Saves OpenInstallerConfigurationFile.xml in szDirPath as an OpenInstaller root holding
        /// an Install element (name, version 0.0.0), one recursive Directory per PackingDir entry
        /// and then the dump's element. PackingDir and DisplayDir pair by index, so DisplayDir
        /// needs at least as many entries. The dump delegate receives Doc so its element belongs to
        /// the same document, which AppendChild requires.
        /// </summary>
        static private void PrepareConfigFile(string szDirPath, string szName, List<string> PackingDir, List<string> DisplayDir, DumpRegistryKeys ptrDumpFunc)
        {
            int i;

            // 產生設定檔
            System.Xml.XmlDocument Doc = new System.Xml.XmlDocument();
            System.Xml.XmlElement OpenInstaller = Doc.CreateElement("OpenInstaller");
            Doc.AppendChild(OpenInstaller);
            System.Xml.XmlNode Package = Doc.CreateElement("Install");
            System.Xml.XmlAttribute attribute = Doc.CreateAttribute("name");
            attribute.Value = szName;
            System.Xml.XmlAttribute attribute1 = Doc.CreateAttribute("version");
            attribute1.Value = "0.0.0";
            Package.Attributes.Append(attribute);
            Package.Attributes.Append(attribute1);

            for (i = 0; i < PackingDir.Count; i++)
            {
                System.Xml.XmlNode Directory = Doc.CreateElement("Directory");
                System.Xml.XmlAttribute attribute2 = Doc.CreateAttribute("source");
                attribute2.Value = PackingDir[i];
                System.Xml.XmlAttribute attribute3 = Doc.CreateAttribute("destination");
                attribute3.Value = DisplayDir[i];
                System.Xml.XmlAttribute attribute4 = Doc.CreateAttribute("recursive");
                attribute4.Value = "True";
                Package.AppendChild(Directory);
                Directory.Attributes.Append(attribute2);
                Directory.Attributes.Append(attribute3);
                Directory.Attributes.Append(attribute4);
                Package.AppendChild(Directory);
            }

            OpenInstaller.AppendChild(Package);

            // 演算並新增 Registry
            System.Xml.XmlNode OSRegistry = ptrDumpFunc(Doc);
            OpenInstaller.AppendChild(OSRegistry);

            string szXmlFile = szDirPath + "\\OpenInstallerConfigurationFile.xml";
            Doc.Save(szXmlFile);
        }



    }
}
