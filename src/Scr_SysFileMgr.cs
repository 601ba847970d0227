/*
 * Imports system files into the CNC, using a full-size browser for tip pages and a hidden child
 * Scr_FileI_E that lists the files and holds the checked set. DoQueryImportTips summarises the
 * checked files by group, and GetSelectFiles, which builds each group, also sets the flags that
 * choose which disks need auto-backup. DoImportSysFile then halts auto-backup and checks machine
 * state and backup space. It maps each name to a CNC destination and zips the files with a
 * generated installer configuration into a CRC-named package. The package is either placed in
 * DiskC for a local install or uploaded over TCP with a request for the controller to install it.
 * After an import attempt, the install, restore and import fenu buttons are disabled.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.BackupRestore;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.Event;


namespace Calleno.MMICommon
{
    internal class Scr_SysFileMgr : ScreenBase
    {
        private OCBrowser m_ocbSimpleTips;
        private Scr_FileI_E m_scrFileI_E;
        /// <summary>
        /// Set true by GetSelectFiles when it scans the PLC, Parameter, ParameterExt or MacroAlarm
        /// group with any checked file. Nothing shown resets it, so once set it stays true for the
        /// life of the screen.
        /// </summary>
        private bool m_isNeedDiskC_AB = false;
        /// <summary>
        /// Set the same way, but by the Registry group, and it governs the DiskA backup check and
        /// flag.
        /// </summary>
        private bool m_isNeedDiskA_AB = false;
        /// <summary>
        /// Filled in On_Init with the ImportConfig method and its messages, then shared by the
        /// upload form and Upload_Stopped.
        /// </summary>
        private Frm_TCPFileTransfer.TStoppedPara m_stoppedParam =new Frm_TCPFileTransfer.TStoppedPara();

        public Scr_SysFileMgr()
        {
            CreateScreen();
            InitFenuActionDic();
        }

        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            // The tips browser stops refreshing and drops behind, and the child is hidden, which
            // also restores this screen's help file name.
            base.On_Hide(null, null);
            m_ocbSimpleTips.RefreshEnabled = false;
            m_ocbSimpleTips.SendToBack();
            SubScreenHide(m_scrFileI_E);
        }
        /// <summary>
        /// Every action passed to this override goes straight to the file-list child rather than
        /// being handled here.
        /// </summary>
        protected internal override void ProcessAction(object sender, ActionEventArgs e)
        {
            m_scrFileI_E.ProcessAction(sender, e);
        }
        protected override void On_Init()
        {
            m_ocbSimpleTips = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbSimpleTips);
            m_ocbSimpleTips.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbSimpleTips.Size = new System.Drawing.Size(Width, Height);
            // Stays off until On_Show, so the tips page does not refresh while the screen is
            // hidden.
            m_ocbSimpleTips.RefreshEnabled = false;
            
            m_stoppedParam.Method = OcApiTCP.TModifyMethods.ImportConfig;
            // Both messages are built once by joining the system-file name lookup with the outcome
            // text.
            m_stoppedParam.SuccessMessage = ResMap.Lookup("MMI::SysFile::SysFileName") + ResMap.Lookup("MMI::SysFile::Import::RebootSuccess");
            m_stoppedParam.FailMessage = ResMap.Lookup("MMI::SysFile::SysFileName") + ResMap.Lookup("MMI::SysFile::Import::Fail");

        }
        protected override void On_Show()
        {
            m_ocbSimpleTips.BringToFront();
            m_ocbSimpleTips.RefreshEnabled = true;
        }
        protected override void OnResize(EventArgs e)
        {
            // The null checks cover a resize that arrives before the controls exist; each control
            // is stretched to fill the screen.
            if (m_ocbSimpleTips != null)
            {
                m_ocbSimpleTips.Location = new System.Drawing.Point(0, 0);
                m_ocbSimpleTips.Size = new System.Drawing.Size(this.Width, this.Height);
            }
            if (m_scrFileI_E != null)
            {
                m_scrFileI_E.Location = new System.Drawing.Point(0, 0);
                m_scrFileI_E.Size = new System.Drawing.Size(this.Width, this.Height);
            }
            base.OnResize(e);
        }
        private void CreateScreen()
        {
            // The child starts hidden and behind. Its browser actions are re-raised through this
            // screen's RaiseBrowserAction, so they reach the same listeners.
            m_scrFileI_E = new Scr_FileI_E();
            m_scrFileI_E.DoBrowserAction += new DoBrowserActionEventHandler(RaiseBrowserAction);
            m_scrFileI_E.SendToBack();
            m_scrFileI_E.Visible = false;
            m_scrFileI_E.Text = "m_FileI_E";
            ScreenName = "SysFileMgr";
            m_szHelpFile = ScreenName;

            Controls.Add(m_scrFileI_E);
        }
        private void InitFenuActionDic()
        {
            AddAction("DoShowSysFileTips", new DoActionHandler(DoShowSysFileTips));
            AddAction("DoSysFileImport", new DoActionHandler(DoSysFileImport));
            // The exit action is bound to the child's method directly, so leaving the list just
            // stores its checked items.
            AddAction("DoFileI_E_Exit", new DoActionHandler(m_scrFileI_E.SaveCheckedItem));
            AddAction("DoQueryImportTips", new DoActionHandler(DoQueryImportTips));
            AddAction("DoImportSysFile", new DoActionHandler(DoImportSysFile));
        }

        private void DoShowSysFileTips(object sender, ActionEventArgs e)
        {
            RaiseSwitchScreen();
            // The page loads after the switch, and the tips browser is then brought in front of
            // the child.
            m_ocbSimpleTips.LoadPage(Paths.Res.RePath(@"Screen\SysFileMgr\Brw_SysFileMgr_Tips.xml" ), true);
            m_ocbSimpleTips.BringToFront();
        }
        private void DoSysFileImport(object sender, ActionEventArgs e)
        {
            RaiseSwitchScreen();
            // The child is made visible first and then handed the same action so it can handle it.
            SubScreenShow(m_scrFileI_E);
            m_scrFileI_E.ProcessAction(sender, e);
        }
        private void DoQueryImportTips(object sender, ActionEventArgs e)
        {
            string szSelectFiles = "";
            // FULL returns every checked name, so an empty result means nothing is checked, and
            // the user is sent back to the SysFileImport fenu.
            szSelectFiles += GetSelectFiles("FULL");
            if (szSelectFiles.Length == 0)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::SysFile::Import::EmptyItem"));
                RaiseChangeFenu("SysFileImport");
                return;
            }

            RaiseSwitchScreen();
            m_ocbSimpleTips.LoadPage(Paths.Res.RePath(@"Screen\SysFileMgr\Brw_SysFileMgr_ImportTips.xml" ), true);
            // Each label shows one group from GetSelectFiles. Each call re-saves the child's
            // checks and rescans the whole list, and these calls set the backup flags that
            // DoImportSysFile reads later. The seventh row shows the source folder rather than a
            // group.
            m_ocbSimpleTips.ComponentProperty["Lab_FirstRow.Caption"] = GetSelectFiles("PLC");
            m_ocbSimpleTips.ComponentProperty["Lab_SecondRow.Caption"] = GetSelectFiles("Parameter");
            m_ocbSimpleTips.ComponentProperty["Lab_ThirdRow.Caption"] = GetSelectFiles("Registry");
            m_ocbSimpleTips.ComponentProperty["Lab_FourthRow.Caption"] = GetSelectFiles("ParameterExt");
            m_ocbSimpleTips.ComponentProperty["Lab_FifthRow.Caption"] = GetSelectFiles("MacroAlarm");
            m_ocbSimpleTips.ComponentProperty["Lab_SixthRow.Caption"] = GetSelectFiles("SPLCA");
            m_ocbSimpleTips.ComponentProperty["Lab_EighthRow.Caption"] = GetSelectFiles("ECam");
            m_ocbSimpleTips.ComponentProperty["Lab_NinthRow.Caption"] = GetSelectFiles("Rot");
            m_ocbSimpleTips.ComponentProperty["Lab_SeventhRow.Caption"] = ResMap.Lookup("MMI::SysFile::Import::FilePath") + "\n" + m_scrFileI_E.DirPath;
            m_ocbSimpleTips.ComponentProperty["Lab_ResStringRow.Caption"] = GetSelectFiles("ResString");
            m_ocbSimpleTips.BringToFront();
        }
        private void DoImportSysFile(object sender, EventArgs e)
        {
            string szSelectFiles = "";
            szSelectFiles += GetSelectFiles("FULL");
            //DoAB_Check
            AB_Status.isAbort = true;
            while (AB_Status.CurrentState != E_AB_STATE.E_AB_END)
            {
                Calleno.OpenCNC.Threading.MMI_Thread.Sleep(100);
            }

            // GetSelectFiles joins names with newlines, so each entry is one checked file name in
            // lowercase.
            string[] aryFileNames = szSelectFiles.Split(new char[] { '\n' });
            if (aryFileNames == null || aryFileNames.Length == 0)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::SysFile::SysFileName") + ResMap.Lookup("MMI::SysFile::Import::EmptyItem"));
                return;
            }

            if (Machine.Status.isBusy)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Msg_CycleStarting"), ResMap.Lookup("MMI::Setup::Frm_PSetup"));
                return;
            }
            // Space is checked only for the disks whose flags earlier group queries set.
            if (m_isNeedDiskA_AB && !AB_Status.DiskA_CheckBackupSpace())
            {
                ShowMessageBox.Show("Auto-Backup Warning : DiskA " + ResMap.Lookup("MMI::Common::LeakMemory"));
                return;
            }
            if (m_isNeedDiskC_AB && !AB_Status.DiskC_CheckBackupSpace())
            {
                ShowMessageBox.Show("Auto-Backup Warning : DiskC " + ResMap.Lookup("MMI::Common::LeakMemory"));
                return;
            }

            List<PathPair> ImportFileList = new List<PathPair>();
            List<PathPair> OCResFileList = new List<PathPair>();
            // The lists bind by position: the method's second argument receives every file and its
            // third only the resource-string files. Here OCResFileList therefore ends up with all
            // files and ImportFileList with only the resource-string files.
            GetImportFileList(aryFileNames, ref OCResFileList, ref ImportFileList);

            // In TCP mode the resource-string files are installed locally first, then all files
            // are packaged and uploaded for the remote install. Otherwise every file goes into the
            // local install package.
            if (OcApiTCP.IsTCPMode())
            {
                ImportSelectFile(ImportFileList, false);
                ImportSelectFile(OCResFileList, true);
            }
            else
            {
                ImportSelectFile(OCResFileList, false);
            }

            // The flags are written only after packaging, marking which disks auto-backup should
            // cover next.
            if (m_isNeedDiskC_AB)
            {
                AB_Status.Create_Flag(E_AB_Action.AB_DiskC);
            }
            if (m_isNeedDiskA_AB)
            {
                AB_Status.Create_Flag(E_AB_Action.AB_DiskA);
            }

            DisableSysFenubar();
            MMIEvent.RaiseUpdateReadyEvent(null, new MMIEventArgs(""));
        }
        //Private Method
        private string GetSelectFiles(string szGoroupName)
        {
            // Builds the newline-joined list of checked files that belong to one group, matching
            // on lowercase names. FULL takes every file, and a group name with no case, such as
            // ResString, yields an empty string.
            string szGFiles = "";

            m_scrFileI_E.SaveCheckedItem(this, new EventArgs());
            for (int i = 0; i < m_scrFileI_E.CheckedList.Count; i++)
            {
                // Lowercasing here means every later path mapping receives lowercase names.
                string szCurFile = m_scrFileI_E.CheckedList[i].ToLower();

                switch (szGoroupName)
                {
                    case "PLC":
                        if (Tools.Str.Equ(szCurFile, "cnc.lad") || szCurFile.StartsWith("alarmplc"))
                            szGFiles += szCurFile + "\n";
                        // Set inside the loop for each scanned file whether or not it matched, so
                        // any non-empty checked list sets the flag.
                        m_isNeedDiskC_AB = true;
                        break;

                    case "Registry":
                        if (Tools.Str.Equ(szCurFile, "registry.dat"))
                            szGFiles += szCurFile + "\n";
                        m_isNeedDiskA_AB = true;
                        break;

                    case "Parameter":
                        if (Tools.Str.Equ(szCurFile, "param.dat"))
                            szGFiles += szCurFile + "\n";

                        for (int j = 1; j <= 4; j++)
                        {
                            if (Tools.Str.Equ(szCurFile, "cparam" + j.ToString() + ".dat"))
                                szGFiles += szCurFile + "\n";
                        }
                        m_isNeedDiskC_AB = true;
                        break;

                    case "ParameterExt":
                        if (szCurFile.StartsWith("paramext"))
                            szGFiles += szCurFile + "\n";
                        m_isNeedDiskC_AB = true;
                        break;

                    case "MacroAlarm":
                        if (szCurFile.StartsWith("alarmmacro"))
                            szGFiles += szCurFile + "\n";

                        m_isNeedDiskC_AB = true;
                        break;

                    case "SPLCA":
                        // Serial PLC files are shown as one header line followed by their numbers.
                        // For example, "serialplcparam3.dat" has its first 'm' at index 13, so
                        // Substring(14, 19-13-1-4) gives "3", producing "SerialPLCParam{0}.dat\n3,
                        // ".
                        if (szCurFile.StartsWith("serialplcparam"))
                        {
                            if (szGFiles.Length == 0)
                            {
                                szGFiles += ("SerialPLCParam{0}.dat" + "\n");
                            }

                            int index = szCurFile.IndexOf("m");
                            string ret = szCurFile.Substring(index + 1, szCurFile.Length - index - 1 - 4);
                            szGFiles += ret + ", ";
                        }
                        break;

                    case "ECam":
                        if (szCurFile.StartsWith("ecam"))
                            szGFiles += szCurFile + "\n";

                        break;

                    case "Rot":
                        if (szCurFile.StartsWith("rotparam"))
                            szGFiles += szCurFile + "\n";

                        break;

                    case "FULL":
                        szGFiles += szCurFile + "\n";
                        break;
                }
            }

            // Drops the final separator: the newline for most groups, or the trailing space of ",
            // " for SPLCA, which leaves "3," in the example above.
            if (szGFiles.Length > 0)
            {
                szGFiles = szGFiles.Remove(szGFiles.Length - 1, 1);
            }
            return szGFiles;
        }
        private string GetCncFileFullPath(string szFileName)
        {
            // Returns the destination path for an import file, or an empty string for unrecognised
            // names. Fixed names map into the Ladder, Param, SysRes or User directory, each with
            // its first character removed by Substring(1). The registry, ECam and rotation names
            // are written with their stored casing.
            string tmp = szFileName.ToLower();

            switch (tmp)
            {
                case "cnc.lad": return Paths.CncDir.Ladder.Substring(1) + @"\cnc.lad";
                case "param.dat": return Paths.CncDir.Param.Substring(1) + @"\param.dat";
                case "cparam1.dat":
                case "cparam2.dat":
                case "cparam3.dat":
                case "cparam4.dat": return Paths.CncDir.Param.Substring(1) + @"\" + tmp;
                case "paramext.pxt": return Paths.CncDir.SysRes.Substring(1) + @"\paramext.pxt";
                case "registry.dat": return Paths.CncDir.User.Substring(1) + @"\Registry.dat";
                case "ecam.xml": return Paths.CncDir.Param.Substring(1) + @"\ECAM.xml";
                case "rotparam.dat": return Paths.CncDir.Param.Substring(1) + @"\RotParam.dat";
            }

            // Serial PLC files go under the Param directory's SerialPLC\Param subfolder, keeping
            // the name as passed.
            if (tmp.StartsWith("serialplcparam"))
            {
                return Paths.CncDir.Param.Substring(1) + @"\SerialPLC\Param\" + szFileName;
            }
            if (isOCResFile(szFileName))
            {
                if (isResStringFile(szFileName))
                {
                    // Resource-string files are stored as .xml. The replacement is case-sensitive,
                    // and names from GetSelectFiles arrive in lowercase.
                    szFileName = szFileName.Replace(@".str", ".xml");
                }
                // The three characters after the last underscore pick the language folder, and
                // Substring throws if fewer than three follow it. For example, "alarmplc_eng.xml"
                // gives "eng", which has no case, so Root\eng is created if missing and the path
                // ends in \eng\String\alarmplc_eng.xml.
                int index = tmp.LastIndexOf('_');
                string szExt = tmp.Substring(index + 1, 3);
                switch (szExt)
                {
                    case "com": return Paths.Res.Maker.Common.Substring(1) + @"\String\" + szFileName;
                    case "cht": return Paths.Res.Maker.CHT.Substring(1) + @"\String\" + szFileName;
                    case "chs": return Paths.Res.Maker.CHS.Substring(1) + @"\String\" + szFileName;
                }

                string szResFullPath = Paths.Res.Maker.Root.Substring(1) + @"\" + szExt;

                Disk.Dir.CheckAndCreate(szResFullPath);
                return szResFullPath + @"\String\" + szFileName;
            }

            return "";
        }
        private void GetImportFileList(string[] szFiles, ref List<PathPair> ImportFileList, ref List<PathPair> OCResFileList)
        {
            for (int i = 0; i < szFiles.Length; i++)
            {
                // The source is the child's chosen folder plus the file name. The destination
                // comes from GetCncFileFullPath and is empty for names it does not recognise.
                string szSource = m_scrFileI_E.DirPath + @"\" + szFiles[i];
                string szDestination = GetCncFileFullPath(szFiles[i]);
                PathPair pPair = new PathPair(szSource, szDestination);
                if (isResStringFile(szFiles[i]))
                {
                    OCResFileList.Add(pPair);
                }
                ImportFileList.Add(pPair);
            }
        }

        private void ProcessInstallConfigFile(string szConfigFile)
        {
            // Writes the installer configuration: an OpenInstaller root holding one Install
            // element with three recursive Directory entries, plus an empty WindowsRegistry
            // element. Each Directory entry copies a disk folder to the same name with a leading
            // backslash.
            string[] Dirs = new string[3] { "DiskC", "DiskC2", "DiskA" };

            XmlDocument xd = new XmlDocument();
            XmlElement xeOIElement = xd.CreateElement("OpenInstaller");

            xd.AppendChild(xeOIElement);

            XmlNode xnInstall = xd.CreateElement("Install");

            XmlAttribute xaName = xd.CreateAttribute("name");
            xaName.Value = "OpenCNC Application";
            XmlAttribute xaVersion = xd.CreateAttribute("version");
            xaVersion.Value = "0.0.0";

            xnInstall.Attributes.Append(xaName);
            xnInstall.Attributes.Append(xaVersion);
            for (int i = 0; i < Dirs.Length; i++)
            {
                XmlNode xnDirectory = xd.CreateElement("Directory");
                XmlAttribute xaSource = xd.CreateAttribute("source");
                xaSource.Value = Dirs[i];
                XmlAttribute xaDestination = xd.CreateAttribute("destination");
                xaDestination.Value = "\\" + Dirs[i];
                XmlAttribute xaRecursive = xd.CreateAttribute("recursive");
                xaRecursive.Value = "True";

                xnInstall.AppendChild(xnDirectory);
                xnDirectory.Attributes.Append(xaSource);
                xnDirectory.Attributes.Append(xaDestination);
                xnDirectory.Attributes.Append(xaRecursive);

                // Appending a node that is already a child moves it to the end, so Install still
                // has exactly three Directory children.
                xnInstall.AppendChild(xnDirectory);
            }
            xeOIElement.AppendChild(xnInstall);

            XmlNode xnWindowsRegistry = xd.CreateElement("WindowsRegistry");
            xeOIElement.AppendChild(xnWindowsRegistry);

            xd.Save(szConfigFile);
        }
        private void ImportSelectFile(List<PathPair> FilePathList, bool isDipoleImport)
        {
            // An empty list returns at once, so no package is built.
            if (FilePathList.Count == 0)
                return;
            List<string> cncFilePath = new List<string>();
            List<string> zipsFileName = new List<string>();
            foreach (PathPair p in FilePathList)
            {
                // CNCPath values become the first list passed to the packager and ZipPath values
                // the second, paired by index.
                cncFilePath.Add(p.CNCPath);
                zipsFileName.Add(p.ZipPath);
            }


            string szPackageName = "";
            Disk.Dir.CheckAndCreate(Paths.Dir.UserTmp);
            if (!PackageFilesToInstall(cncFilePath, zipsFileName, Paths.Dir.UserTmp, ref szPackageName))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::SysFile::SysFileName") + ResMap.Lookup("MMI::SysFile::Import::Fail"));
                return;
            }

            // On the upload path the package is sent and then deleted locally; the install result
            // is reported later in Upload_Stopped.
            if (isDipoleImport)
            {
                UploadInstallFile(szPackageName);
                Tools.Disk.File.CheckAndRemove(szPackageName);
            }
            else
            {
                // On the local path the package is moved into \DiskC\ under its own file name and
                // registered as the install package. The temp folder is then removed and the write
                // flushed before the reboot message.
                string szDestFilePath = "\\DiskC\\" + Tools.Disk.File.NameAndExt(szPackageName);
                Tools.Disk.File.CheckAndMove(szPackageName, szDestFilePath);

                Tools.CEInit.ReplaceInstallPackage(szDestFilePath);
                Disk.Dir.CheckAndRemove(Paths.Dir.UserTmp);
                Disk.WaitFileWriteBackDisk();

                if (!isDipoleImport)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::SysFile::SysFileName") + ResMap.Lookup("MMI::SysFile::Import::RebootSuccess"));
                }

            }
        }
        private bool PackageFilesToInstall(List<string> szSrcFiles, List<string> szPackageFiles, string szDstFolder, ref string szPackageFileNamePath)
        {
            // The generated configuration file is appended to both caller lists at the same index,
            // so the lists passed in are changed and the archive always contains
            // OpenInstallerConfigurationFile.xml.
            string configFile = Paths.Dir.User + @"\OpenInstallerConfigurationFile.xml";
            ProcessInstallConfigFile(configFile);
            szSrcFiles.Add(configFile);
            szPackageFiles.Add("OpenInstallerConfigurationFile.xml");

            string[] szSrc = szSrcFiles.ToArray();
            string[] szPackage = szPackageFiles.ToArray();

            ZipBox zipBox = new ZipBox();
            zipBox.PutTitle(ResMap.Lookup("MMI::Restore::MsgTitle"));
            zipBox.PutContext(ResMap.Lookup("MMI::Setup::CNCData"));
            string szErrorMsg;

            // Compress returns error text, and an empty string means success.
            szErrorMsg = zipBox.Compress(szSrc, szPackage, String.Format(@"{0}\package_.zip", szDstFolder), 5, "");
            if (szErrorMsg.Length != 0)
            {
                ShowMessageBox.Show(szErrorMsg);
                return false;
            }

            string szCRC = "";
            bool status;
            // The package is renamed to package_<crc>.zip using the lowercase CRC text, and that
            // full path is returned through the ref parameter. On either failure the path is left
            // unchanged and false is returned.
            status = Tools.Disk.File.GetCRC(String.Format(@"{0}\package_.zip", szDstFolder), ref szCRC);
            if (!status)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Common::CalCRCFail"));
                return false;
            }
            szPackageFileNamePath = String.Format(@"{0}\package_" + szCRC.ToLower() + ".zip", szDstFolder);
            Tools.Disk.File.CheckAndMove(String.Format(@"{0}\package_.zip", szDstFolder), szPackageFileNamePath);

            return true;
        }
        private void UploadInstallFile(string szPackageName)
        {
            List<TFileTransferParameter> TParam = new List<TFileTransferParameter>();
            TFileTransferParameter tFileTranslate =new TFileTransferParameter();
            tFileTranslate.szLocalFileName = szPackageName;
            // The remote name adds a "Software." prefix to the package file name; for example,
            // package_1a2b.zip becomes \DiskC\ServerTmp\Software.package_1a2b.zip.
            tFileTranslate.szRemoteFileName = "\\DiskC\\ServerTmp\\Software." + Tools.Disk.File.NameAndExt(szPackageName);
            TParam.Add(tFileTranslate);

            Frm_TCPFileSend Frm_FilePrcs = new Frm_TCPFileSend();

            // Upload_Stopped receives the outcome, and the form is also given the shared stopped
            // parameter.
            Frm_FilePrcs.Stopped += new Frm_TCPFileTransfer.FileTransferStoppedEventHandler(Upload_Stopped);
            Frm_FilePrcs.StoppedParameter = m_stoppedParam; 
            Frm_FilePrcs.Text = ResMap.Lookup("MMI::Setup::Frm_PSetup");
            Frm_FilePrcs.Start(TParam);
        }

        private void Upload_Stopped(Frm_TCPFileTransfer.TStoppedArgs e)
        {
            // Any finish other than Successed only reports the fail message, and no install is
            // requested.
            if (e.FinishStatus != Frm_TCPFileTransfer.TFinish.Successed)
            {
                ShowMessageBox.Show(m_stoppedParam.FailMessage );
                return;
            }

            //Start Install
            OcApiTCP.TModifyError status = OcApiTCP.Install(OcApiTCP.TModifyMethods.ImportConfig);
            string strMsg = "";
            // Only Success waits for disk write-back. Support gets a NotSupport prefix, and every
            // other result reuses the fail message.
            switch (status)
            {
                case OcApiTCP.TModifyError.Success:
                    Disk.WaitFileWriteBackDisk();
                    strMsg = m_stoppedParam.SuccessMessage;
                    break;
                case OcApiTCP.TModifyError.Fail:
                    strMsg = m_stoppedParam.FailMessage;
                    break;
                case OcApiTCP.TModifyError.Support:
                    strMsg =  "NotSupport : " + m_stoppedParam.FailMessage;
                    break;
                default:
                    strMsg = m_stoppedParam.FailMessage;
                    break;
            }
            ShowMessageBox.Show(strMsg);
        }


        private void SubScreenShow(ScreenBase screen)
        {
            // The help file is cleared while the child is visible and set back to ScreenName when
            // it is hidden.
            screen.setScreenShow();
            m_szHelpFile = "";
        }
        private void SubScreenHide(ScreenBase screen)
        {
            screen.setScreenHide();
            m_szHelpFile = ScreenName;
        }

        private bool isOCResFile(string szFileName)
        {
            // Resource-string files count as resource files, as do alarm PLC, macro alarm and
            // extended-parameter files found by prefix; all of these get language-folder paths.
            if (isResStringFile(szFileName))
            {
                return true;
            }
            string tmp = szFileName.ToLower();

            if (tmp.StartsWith("alarmplc_") ||
                tmp.StartsWith("alarmmacro_") ||
                tmp.StartsWith("paramext_") ||
                tmp.StartsWith("paramext_rbit_"))
            {
                return true;
            }
            return false;
        }
        private bool isResStringFile(string szFileName)
        {
            string tmp = szFileName.ToLower();
            // Matched by lowercase prefix, so the case of the name does not matter.
            if (tmp.StartsWith("string_cncops_") ||
                tmp.StartsWith("string_cncengs_") ||
                tmp.StartsWith("string_ocres_"))
            {
                return true;
            }
            return false;

        }
        private void DisableSysFenubar()
        {
            // Disables the install, image, restore, import and device-install buttons; nothing
            // shown here re-enables them.
            SetFenuButton("InstallSoftware", EBtn.Disable);
            SetFenuButton("InstallImage", EBtn.Disable);
            SetFenuButton("RestoreSys", EBtn.Disable);
            SetFenuButton("importSysFile", EBtn.Disable);
            SetFenuButton("DeviceInstall", EBtn.Disable);
        }

    }
}
