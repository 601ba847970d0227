/*
 * Builds system backups and installs packages for the controller. LocalBackup gathers the disk C
 * and disk A file lists and adds driver parameter and system info files. It then writes either one
 * archive per disk into the internal backup directories or one combined archive to an external
 * path, as the shared bInternalDisk flag chooses. Every archive carries a package.xml from
 * SavePackageXML, whose directory and registry sections follow the package type flags, and
 * ZipFiles renames each archive so its CRC is part of the name. LocalInstall checks an existing
 * archive's CRC and free space, copies it to disk C and hands it to CEInit, while progress text
 * goes to a point-to-point queue that InitMsgQueue must open before WriteMsg is used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.MessagingCE;
using System.Text;
using System.Xml;

using Calleno.MMICommon.BackupRestore;
using Calleno.MMICommon.Tools;
using File = Calleno.MMICommon.Tools.Disk.File;
using Dir = Calleno.MMICommon.Tools.Disk.Dir;

using Calleno.OpenCNC;

namespace Calleno.MMICommon.Install_Backup
{
    /// <summary>
    /// All members are static, so every caller shares bInternalDisk, Type and the message queue;
    /// Init resets the first two to their starting values.
    /// </summary>
    class SB
    {
        /// <summary>
        /// Chooses the branch in LocalBackup: true writes separate disk C and disk A archives into
        /// the internal backup directories, false writes one combined archive to the caller's path.
        /// </summary>
        static public bool bInternalDisk = false;
        static public SBType Type = SBType.Null;
        static P2PMessageQueue m_SB_MsgQue = null;

        /// <summary>
        /// Null (-1) marks that no mode has been chosen and is the value Init restores.
        /// </summary>
        public enum SBType
        {
            Null = -1,
            SB_Backup = 0,
            SB_Install = 1,
            Install = 2,
        }
        /// <summary>
        /// Bit flags: DiskC_DiskA (3) is DiskC (1) | DiskA (2), which lets SavePackageXML test each
        /// disk with a bitwise AND.
        /// </summary>
        enum EPackageType
        {
            DiskC = 1,
            DiskA = 2,
            DiskC_DiskA = 3,
        }

        //=============================================================//
        static public void Init()
        {
            bInternalDisk = false;
            Type = SBType.Null;
        }

        /// <summary>
        /// Must run before WriteMsg or DeinitMsgQueue, which use m_SB_MsgQue without a null check.
        /// </summary>
        static public void InitMsgQueue()
        {
            m_SB_MsgQue = new P2PMessageQueue(false, "SB");
        }
        static public void DeinitMsgQueue()
        {
            m_SB_MsgQue.Close();
        }
        /// <summary>
        /// Formats the text with string.Format and sends it as ASCII bytes, so any character
        /// outside ASCII reaches the reader as '?'.
        /// </summary>
        static public void WriteMsg(string szFormat, params object[] objs)
        {
            Message msg = new Message(System.Text.Encoding.ASCII.GetBytes(string.Format(szFormat, objs)), false);
            m_SB_MsgQue.Send(msg, 0);
        }
        /// <summary>
        /// Same as the other overload, but the message also carries the integer nPersent next to
        /// the text.
        /// </summary>
        static public void WriteMsg(int nPersent, string szFormat, params object[] objs)
        {
            Message msg = new Message(nPersent, System.Text.Encoding.ASCII.GetBytes(string.Format(szFormat, objs)), false);
            m_SB_MsgQue.Send(msg, 0);
        }

        /// <summary>
        /// True only when both disk C and disk A can be restored, because an internal backup is
        /// split into one archive per disk.
        /// </summary>
        static public bool bCanRestoreInternalDisk
        {
            get { return SBUtility.bCanRestoreDiskC && SBUtility.bCanRestoreDiskA; }
        }

        /// <summary>
        /// Removes the temporary SB.zip that ZipFiles writes before renaming, from both internal
        /// backup directories, and any archive in \DiskA whose name still ends in the literal
        /// _SB_CRC.
        /// </summary>
        static public void CheckAndRemoveRedundantFile()
        {
            if (Directory.Exists(SBUtility.Dir_DiskA)) File.DeletePattern(SBUtility.Dir_DiskA, "SB.zip");
            if (Directory.Exists(SBUtility.Dir_DiskC)) File.DeletePattern(SBUtility.Dir_DiskC, "SB.zip");

            if (Directory.Exists("\\DiskA")) File.DeletePattern("\\DiskA", "*_SB_CRC.zip");
        }

        /// <summary>
        /// szFile is joined to szSourceDir with a backslash; szMsg is written only on success,
        /// while a CRC or space failure shows a message box and leaves szMsg unchanged.
        /// </summary>
        static public void LocalInstall(string szSourceDir, string szFile, ref string szMsg)
        {
            string szSourceFile = szSourceDir + @"\" + szFile;
            string szTargetDir = @"\DiskC\";

            if (!File.CheckCRC(szSourceFile))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Common::CRCFail"));
                return;
            }

            if (!Disk.CheckSpace(szTargetDir, szSourceFile))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Common::LeakMemory"));
                return;
            }

            string szPackageCRC = "";
            File.GetCRC(szSourceFile, ref szPackageCRC);
            // The copy is named by its own checksum, e.g. a CRC string c gives
            // \DiskC\package_c.zip; an existing file of that name is overwritten.
            string szTargetFile = szTargetDir + "package_" + szPackageCRC + ".zip";
            System.IO.File.Copy(szSourceFile, szTargetFile, true);
            // CEInit gets the package only after the copy has finished, so the file it is given is
            // already on disk C.
            CEInit.ReplaceInstallPackage(szTargetFile);

            szMsg = ResMap.Lookup("MMI::Restore::MsgTitle") + ResMap.Lookup("MMI::Setup::InstallSuccess");
        }

        /// <summary>
        /// Both branches collect the same lists first; szFileName and szComment are used only for
        /// the external archive. Temp directories are deleted after zipping in either branch, also
        /// when ZipFiles has put an error text into szMsg.
        /// </summary>
        static public void LocalBackup(string szFileName, string szFilePath, string szComment, ref string szMsg)
        {
            List<PathPair> DiskC_Files = new List<PathPair>();
            List<PathPair> DiskA_Files = new List<PathPair>();

            //1. do init check
            Dir.CheckAndCreate(SBUtility.Dir_DiskC);
            // The internal branch zips into these directories, so they must exist before it runs.
            Dir.CheckAndCreate(SBUtility.Dir_DiskA);

            //2. get backup files (1. diskC 2. diskA 3. config files)
            SBUtility.ProcessDiskCFileList(DiskC_Files);
            SBUtility.ProcessDiskAFileList(DiskA_Files);

            //3. backup files to targets
            if (bInternalDisk)
            {
                // Driver parameter and system info files are collected in both branches and added
                // to the disk C list, so they end up in the disk C archive internally and in the
                // combined archive externally.
                ProcessDriverParamFileList(DiskC_Files, Path.Combine(SBUtility.Dir_DiskA, @"\DriverParam"));
                ProcessSystemInfoTxtFileList(DiskC_Files, Path.Combine(SBUtility.Dir_DiskA, @"\SystemInfoTxt"));

                BackupToInternalDisk(DiskC_Files, DiskA_Files, ref szMsg);

                //5. remove temp files
                SBUtility.DeleteTempDirs(SBUtility.Dir_DiskA);
            }
            else
            {
                ProcessDriverParamFileList(DiskC_Files, Path.Combine(szFilePath, @"\DriverParam"));
                ProcessSystemInfoTxtFileList(DiskC_Files, Path.Combine(szFilePath, @"\SystemInfoTxt"));

                // External backups merge the disk A files into the disk C list so a single archive
                // is produced.
                DiskC_Files.AddRange(DiskA_Files);
                BackupToExternalDisk(szFileName, szFilePath, DiskC_Files, szComment, ref szMsg);

                //5. remove temp files
                SBUtility.DeleteTempDirs(szFilePath);
            }
        }

        //=============================================================//
        static private void BackupToInternalDisk(List<PathPair> DiskC_Files, List<PathPair> DiskA_Files, ref string strMsg)
        {
            // 1. disk C 
            SavePackageXML(EPackageType.DiskC);
            // Each disk gets its own archive, and package.xml is rewritten with the matching
            // package type before it is added to that list. The disk C archive goes into Dir_DiskA
            // and the disk A archive into Dir_DiskC, each directory first cleared of files
            // matching FileFilter. An error text after zipping disk C returns before disk A is
            // touched.
            DiskC_Files.Add(new PathPair(SBUtility.PackageXML, SBUtility.PackageXML));
            PathPair[] DiskC_Zip = DiskC_Files.ToArray();
            File.DeletePattern(SBUtility.Dir_DiskA, SBUtility.FileFilter);
            ZipFiles(DiskC_Zip, SBUtility.Dir_DiskA, "SB", "", ref strMsg);

            if (strMsg.Length != 0)
                return;

            // 2. disk A
            SavePackageXML(EPackageType.DiskA);
            DiskA_Files.Add(new PathPair(SBUtility.PackageXML, SBUtility.PackageXML));
            PathPair[] DiskA_Zip = DiskA_Files.ToArray();
            File.DeletePattern(SBUtility.Dir_DiskC, SBUtility.FileFilter);
            ZipFiles(DiskA_Zip, SBUtility.Dir_DiskC, "SB", "", ref strMsg);
        }

        /// <summary>
        /// szFileName must contain ".zip", otherwise IndexOf returns -1 and Substring throws.
        /// Example: "Line1.zip" becomes "Line1_SB", while "Line1_SB.zip" stays "Line1_SB" because
        /// _SB is already present; ZipFiles then adds the CRC, giving Line1_SB_&lt;crc&gt;.zip.
        /// </summary>
        static private void BackupToExternalDisk(string szFileName, string szFilePath, List<PathPair> Disk_Files, string szComment, ref string szMsg)
        {
            //1.1 pre-backup process
            szFileName = szFileName.Substring(0, szFileName.IndexOf(".zip"));
            if (szFileName.LastIndexOf("_SB") < 0)
                szFileName += "_SB";

            //2. letftover space check
            SavePackageXML(EPackageType.DiskC_DiskA);
            Disk_Files.Add(new PathPair(SBUtility.PackageXML, SBUtility.PackageXML));
            // The space check sums the uncompressed sizes of all inputs, package.xml included;
            // every CNCPath must exist or FileInfo.Length throws.
            ulong ulBackupSize = 0;
            foreach (PathPair path in Disk_Files)
            {
                FileInfo fileInfo = new FileInfo(path.CNCPath);
                ulBackupSize += (ulong)fileInfo.Length;
            }
            ulong ulFreeSpace = Disk.GetFreeSpace(szFilePath);
            // With too little free space only szMsg is set and no archive is written.
            if (ulBackupSize > ulFreeSpace)
            {
                szMsg = szFilePath + " : " + ResMap.Lookup("MMI::Common::LeakMemory");
                return;
            }

            //3. backup to disk
            PathPair[] FilePaths = Disk_Files.ToArray();
            ZipFiles(FilePaths, szFilePath, szFileName, szComment, ref szMsg);
        }

        //=============================================================//
        static private void SavePackageXML(EPackageType pkgType)
        {
            //1. define spec
            XmlDocument TargetXML = new XmlDocument();
            // package.xml has one OpenInstaller root holding one Install element, followed by a
            // WindowsRegistry element for every package type.
            XmlElement OpenInstaller_Node = TargetXML.CreateElement("OpenInstaller");
            TargetXML.AppendChild(OpenInstaller_Node);

            //2. create package info
            XmlElement Install_Node = PackageInstallNode(TargetXML, OpenInstaller_Node);
            // DiskC (1) and DiskC_DiskA (3) pass this test and add \DiskC and \Windows entries;
            // DiskA (2) and DiskC_DiskA pass the next one and add \DiskA, so the combined type
            // lists all three directories.
            if ((pkgType & EPackageType.DiskC) > 0)
            {
                PackageDirNode(@"\DiskC", TargetXML, Install_Node);
                PackageDirNode(@"\Windows", TargetXML, Install_Node);
            }
            if ((pkgType & EPackageType.DiskA) > 0)
            {
                PackageDirNode(@"\DiskA", TargetXML, Install_Node);
            }

            //3. save hardware id and registry info to package.xml
            if ((pkgType & EPackageType.DiskC) > 0)
            {
                XmlElement WindowsRegistry_Node = TargetXML.CreateElement("WindowsRegistry");
                //3.1 cnc registry
                WindowsRegistry_Node = Calleno.MMICommon.Tools.CE.RegKey.DumpCNC(TargetXML);

                //3.2 hardware id registry
                XmlElement HWID_Node = TargetXML.CreateElement("RegValue");
                // Packages that include disk C carry the CNC registry dump from RegKey.DumpCNC;
                // PrependChild makes this DelKey entry for the Authority key the first child,
                // ahead of the dumped values.
                HWID_Node.SetAttribute("key", "HKEY_LOCAL_MACHINE");
                HWID_Node.SetAttribute("subkey", @"SOFTWARE\Calleno\OpenCNC\CNC\Authority");
                HWID_Node.SetAttribute("action", "DelKey");
                WindowsRegistry_Node.PrependChild(HWID_Node);

                //3.3 save windows registry node
                OpenInstaller_Node.AppendChild(WindowsRegistry_Node);
            }
            else if ((pkgType & EPackageType.DiskA) > 0)
            {
                // A disk A only package gets an empty WindowsRegistry element; because of the
                // else, DiskC_DiskA always takes the disk C branch above.
                XmlElement WindowsRegistry_Node = TargetXML.CreateElement("WindowsRegistry");
                OpenInstaller_Node.AppendChild(WindowsRegistry_Node);
            }

            //4. save package.xml
            TargetXML.Save(SBUtility.PackageXML);
        }

        /// <summary>
        /// Builds the Install element from the running system. For example, with WinOS.Ver 6 the
        /// platform is WindowsCE_6 and the version is the OptionProtect machine text followed by 6,
        /// an underscore and the kernel version.
        /// </summary>
        static private XmlElement PackageInstallNode(XmlDocument TargetXML, XmlElement OpenInstaller_Node)
        {
            int System_MI_Ver = WinOS.Ver;
            string strKernel = Ver.Kernel();

            string szCPU = Platform.isARM ? "ARM" : "X86";
            string strPlatform = "WindowsCE_" + System_MI_Ver.ToString();
            string pModel = Calleno.OpenCNC.Cnc.OptionProtect.Machine;
            string strVersion = pModel + System_MI_Ver.ToString() + "_" + strKernel;

            XmlElement Install_Node = TargetXML.CreateElement("Install");
            Install_Node.SetAttribute("name", "Calleno Cnc");
            Install_Node.SetAttribute("version", strVersion);
            Install_Node.SetAttribute("platform", strPlatform);
            Install_Node.SetAttribute("cpu", szCPU);
            Install_Node.SetAttribute("model", Machine.CncModel);
            OpenInstaller_Node.AppendChild(Install_Node);
            return Install_Node;
        }

        /// <summary>
        /// Each directory maps onto the same path on install, with recursion enabled.
        /// </summary>
        static private void PackageDirNode(string strDir, XmlDocument TargetXML, XmlElement Install_Node)
        {
            XmlElement DiskC_Node = TargetXML.CreateElement("Directory");
            DiskC_Node.SetAttribute("source", strDir);
            DiskC_Node.SetAttribute("destination", strDir);
            DiskC_Node.SetAttribute("recursive", "True");
            Install_Node.AppendChild(DiskC_Node);
        }

        /// <summary>
        /// Compresses to strTargetDir\strFileName.zip first, then renames the result to include its
        /// CRC. A non-empty strMsg from Compress or the CRC step ends the method before any rename.
        /// </summary>
        static private void ZipFiles(PathPair[] FilePaths, string strTargetDir, string strFileName, string szComment, ref string strMsg)
        {
            //1.create exterior zip file
            string strTmpZipPath = strTargetDir + @"\" + strFileName + ".zip";
            ZipBox zip = new ZipBox();
            zip.PutContext(ResMap.Lookup("MMI::Zip") + strFileName + ".zip");
            string[] strCNCpaths = new string[FilePaths.Length];
            string[] strZippaths = new string[FilePaths.Length];
            // Splits the pairs into two arrays matched by index: source paths on the controller
            // and the paths the files take inside the archive.
            for (int i = 0; i < FilePaths.Length; i++)
            {
                strCNCpaths[i] = FilePaths[i].CNCPath;
                strZippaths[i] = FilePaths[i].ZipPath;
            }
            strMsg = zip.Compress(strCNCpaths, strZippaths, strTmpZipPath, 5, szComment);
            if (strMsg.Length != 0)
                return;

            //2.process crc, rename zip and move to target folder
            string strCRC = "";
            bool isGetCRC = File.GetCRC(strTmpZipPath, ref strCRC);
            if (!isGetCRC)
            {
                strMsg = ResMap.Lookup("MMI::Common::CalCRCFail");
                return;
            }
            string strTargetFile;
            // A name containing _CRC has every "CRC" replaced by the checksum, e.g. Cell_CRC with
            // CRC c becomes Cell_c.zip; any other name gets _c added, e.g. SB becomes SB_c.zip.
            if (strFileName.IndexOf("_CRC") > -1)
                strTargetFile = strTargetDir + @"\" + strFileName.Replace("CRC", strCRC) + ".zip";
            else
                strTargetFile = strTargetDir + @"\" + strFileName + "_" + strCRC + ".zip";
            // An existing archive with the same checksum name is removed first so the move can
            // take that name.
            File.CheckAndRemove(strTargetFile);
            File.CheckAndMove(strTmpZipPath, strTargetFile);
        }

        //=============================================================//
        static private void ProcessDriverParamFileList(List<PathPair> Disk_Files, string szDestPath)
        {
            // Holds the error text shared through ref by all four BackupSerialParam calls.
            string strMsg = "";

            // Nothing is added unless the serial servo protocol is supported and its schema is
            // ready.
            if (!Machine.SerialServo.isProtocolSupport)
                return;

            if (!Machine.SerialServo.isSchemaReady)
                return;

            //Create DestPath
            if (!System.IO.Directory.Exists(szDestPath))
                System.IO.Directory.CreateDirectory(szDestPath);

            //X, Z, Spindle Parameter Backup
            List<string> x_serial_files = SerialParamBackup.BackupSerialParam((Calleno.OpenCNC.SerialServoEnum.AxisType)0, szDestPath, ref strMsg);
            if (strMsg.Length == 0)
            {
                foreach (string szFullPath in x_serial_files)
                {
                    string szFileName = Path.GetFileName(szFullPath);
                    Disk_Files.Add(new PathPair(szFullPath, Path.Combine("\\DriverParameter", szFileName)));
                }
            }

            //Loader Parameter Backup
            List<string> loader_serial_files = SerialParamBackup.BackupSerialParam((Calleno.OpenCNC.SerialServoEnum.AxisType)6, szDestPath, ref strMsg);
            if (strMsg.Length == 0)
            {
                foreach (string szFullPath in loader_serial_files)
                {
                    string szFileName = Path.GetFileName(szFullPath);
                    Disk_Files.Add(new PathPair(szFullPath, Path.Combine("\\DriverParameter", szFileName)));
                }
            }

            List<string> type2_serial_files = SerialParamBackup.BackupSerialParam((Calleno.OpenCNC.SerialServoEnum.AxisType)2, szDestPath, ref strMsg);
            if (strMsg.Length == 0)
            {
                foreach (string szFullPath in type2_serial_files)
                {
                    string szFileName = Path.GetFileName(szFullPath);
                    Disk_Files.Add(new PathPair(szFullPath, Path.Combine("\\DriverParameter", szFileName)));
                }
            }

            List<string> type3_serial_files = SerialParamBackup.BackupSerialParam((Calleno.OpenCNC.SerialServoEnum.AxisType)3, szDestPath, ref strMsg);
            if (strMsg.Length == 0)
            {
                foreach (string szFullPath in type3_serial_files)
                {
                    string szFileName = Path.GetFileName(szFullPath);
                    Disk_Files.Add(new PathPair(szFullPath, Path.Combine("\\DriverParameter", szFileName)));
                }
            }
        }
        /// <summary>
        /// Adds at most two text files, each stored in the archive under \SystemInfoTxt by its file
        /// name; an empty returned path adds nothing.
        /// </summary>
        static private void ProcessSystemInfoTxtFileList(List<PathPair> Disk_Files, string szDestPath)
        {
            //Create DestPath
            Dir.CheckAndCreate(szDestPath);

            // The returned string is the created file's path and serves both as the source and for
            // the name inside the archive.
            string strMsg = Calleno.MMICommon.Tools.SystemInfo.CreateConfigTxtFile(szDestPath);
            if (strMsg.Length > 0)
            {
                string szFileName = Path.GetFileName(strMsg);
                Disk_Files.Add(new PathPair(strMsg, Path.Combine("\\SystemInfoTxt", szFileName)));
            }

            SerialServoInfo.Refresh();
            string strServoInfoFile = SerialServoInfo.CreateConfigTxtFile(szDestPath);
            if (strServoInfoFile.Length > 0)
            {
                // pack System info file
                string szFileName = Path.GetFileName(strServoInfoFile);
                Disk_Files.Add(new PathPair(strServoInfoFile, Path.Combine("\\SystemInfoTxt", szFileName)));
            }
        }
    };     
}
