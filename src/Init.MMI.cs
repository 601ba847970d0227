/*
 * Runs the MMI startup in three static phases and keeps a few helpers for maintaining the maker
 * resource tree. MMI_Phase1 loads the resource folders into ResMap, merges the layered MMIConfig
 * files and prepares disks, fonts, registry values and the main NC program. MMI_Phase2 wires the
 * authority event, shows the first screen and runs the initialized actions. MMI_LastPhase builds
 * the background page, Fenu button states and polled devices, enables timers and CNC events,
 * handles backups and reboot, and finally starts the control system. Later phases use state set up
 * in phase 1, such as ResMap entries, MMIConfig values and the CNC event system that is
 * initialized there and enabled at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Calleno.OpenCNC;
using OpenNETCF.Win32;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Static-only container for the startup sequence; its one piece of state is m_CanCycle.
    /// </summary>
    internal sealed class Init
    {
        /// <summary>
        /// Stays null until MMI_Phase1 creates it, after the limit values have been read.
        /// </summary>
        public static MMICommon.CanCycleUtil m_CanCycle;   

        //# 為了清除老的 Std 檔案, 特別加了此 Func. 新機種不須 Call, 也不必維持此 Func. 
        public static void DelStdFilesInOCRes()
        {
            // The cleanup runs only while at least one of the three marker images still exists
            // under the maker Common folder.
            if (NeedToDelStdFilesInOCRes())
            {
                Install_Backup.SB.WriteMsg("MMI: DelStdFilesInOCRes");
                // Removes every maker resource file that has a copy at the same relative path
                // under any standard root.
                DelStdFile(Paths.Res.Maker.Root);
                // Removing the markers makes the check above return false, so later boots skip the
                // cleanup.
                DelCheckFiles();
            }
        }

        public static void CreateOCResStructure()
        {
            // Builds the fixed folder tree under the maker Common folder; CustomFenu is created
            // before its two subfolders.
            string common = Paths.Res.Maker.Common;

            Tools.Disk.Dir.CheckAndCreate(common);
            Tools.Disk.Dir.CheckAndCreate(common + "\\AppData");
            Tools.Disk.Dir.CheckAndCreate(common + "\\CustomFenu");
            Tools.Disk.Dir.CheckAndCreate(common + "\\CustomFenu\\ModifyFenu");
            Tools.Disk.Dir.CheckAndCreate(common + "\\CustomFenu\\AttachFenu");
            Tools.Disk.Dir.CheckAndCreate(common + "\\Schema");
            Tools.Disk.Dir.CheckAndCreate(common + "\\CanCycle");
            Tools.Disk.Dir.CheckAndCreate(common + "\\Image");
        }

        public static void MMI_Phase1()
        {
            Install_Backup.SB.WriteMsg(40, "MMI: Init.MMI_Phase 1");

            // Initialized here but enabled only near the end of MMI_LastPhase, so no CNC events
            // are processed during the rest of startup.
            Sys.CncEvent.Init();

            // 到 MMIConfig.init() 之前, 不可 call Registry. 
            // 如果語系字静巨档都放在 OCRes,  表示前一个安装程序地版本最低是民国 101 年 1月後.
            ResMap.Locale = Machine.Param.Language;
            List<string> Folders = Paths.Res.ListRes;
            // Folders are added from last to first; with three entries the order is [2], [1], [0].
            for (int i = Folders.Count - 1; i >= 0; i--)
            {
                ResMap.AddRes(Folders[i]); 
            }

            // Runs before any config is loaded, so a pending upgrade reboot happens before further
            // setup.
            Install_Backup.Upgrade.CheckFlagAndReboot();

            string std_file = Paths.Res.Std.RePath("Common\\MMIConfig.xml");
            string maker_file = Paths.Res.Maker.RePath("Common\\MMIConfig.xml");
            // Unlike the two lines above, the customer file is not passed through RePath; it is
            // joined directly to the maker root.
            string customer_file = Path.Combine(Paths.Res.Maker.Root, "Common\\MMIConfig_Customer.xml");

            List<string> Roots = new List<string>();
            // Each product root R contributes R\Common\MMIConfig.xml, kept in root order.
            for (int i = 0; i < Paths.Res.Prd.Roots.Count; i++)
            {
                Roots.Add(Paths.Res.Prd.Roots[i] + "\\Common\\MMIConfig.xml");
            }

            // Merges the standard, maker, customer and product config layers; everything below
            // that reads MMIConfig depends on this call.
            MMIConfig.Init(std_file, maker_file, customer_file, Roots);

            Machine.Limit.GetLimitValue();
            // Created after the limit values are read and before the ConfigInfo files load.
            m_CanCycle = new CanCycleUtil();
    
            // MMIConfig.Init() 需先被呼叫. 
            MMIConfig.ConfigInfo.Init(Paths.Res.Maker.Root + "\\Common\\ConfigInfo.xml");
            MMIConfig.WifiConfigInfo.Init(Paths.Res.Maker.Root + "\\Common\\ConfigInfo_Wifi.xml");

            // Reads MMIConfig.ExtFontFolder, ProgFontType and SysFontPath, so it must stay after
            // MMIConfig.Init.
            LoadCEResource();
       
            // Creates the NC folder before the anti-virus step and the FTP setup below use
            // Paths.CncDir.NC.
            CheckAndBuildNcFiles();
            ProtectedKavoVirus();
            
            SIPKeyBoard.Initial();

            Tools.CE.RegKey.Initial();
            Tools.CE.FTP.ConfigServer(Paths.CncDir.NC);  //for FTP_API 配置 FTP_API DLL

            Install_Backup.Upgrade.SB();

            Install_Backup.Upgrade.SEE_Station();

            // Deletes leftover package and SB zip files from the root of \DiskC at every boot.
            Tools.Disk.File.DeletePattern(@"\DiskC", "package_*.zip");
            Tools.Disk.File.DeletePattern(@"\DiskC", "*SB_*.zip");

            Tools.Disk.Dir.CheckAndRemove(@"\DiskC\Fonts_del");

            Tools.Touch.Initial();

            // Serial servo setup runs only on machines with that flag; InitFenuButtonStatus uses
            // the same flag later.
            if (Machine.isSerialServo)
            {
                Machine.SerialServo.Initialize();
            }

            // NcFile is initialized before InitialMainProg assigns the main program.
            Tools.NcFile.Initial();

            InitialMainProg();

            Sys.ActionCenter.Init();

            // A RegistryVersion of 0 marks a registry that was never initialized, so default
            // colours are written to 4001, 4002 and 4008.
            if (Cnc.RegistryVar.RegistryVersion == 0)
            {
                // 沒有初始化過的 Registry 需要設定不影響 MMI 的值. 以免 4008 用掉 4001 時對 Mill 畫面造成影響. 
                Cnc.RegistryVar[4001] = 0xff00ff;       // purple  watch/dog 演算法
                Cnc.RegistryVar[4002] = 0xFFFF00;       // YELLOW  watch/dog 演算法
                Cnc.RegistryVar[4008] = 0xff00ff;       // purple  tool load meter  
                //4008 應該不會有問題. 因為之前不認為此值重要, 所以被自己用了. 如果會壤到 Mill, 表示當初沒有用足夠的空間, 修正如下. 
            }
            else
            {
                // For an older registry where 4008 is still 0, it copies 4001; for example 4001 =
                // 0xff00ff gives 4008 = 0xff00ff. A non-zero 4008 is left unchanged.
                if (Cnc.RegistryVar[4008] == 0)
                {
                    //此時的 Registry 是舊的 reg 檔. 且 4008 沒有用到. 表示原本的 reg 使用版本的是民國 103 年以前的版本. 需轉換. 
                    Cnc.RegistryVar[4008] = Cnc.RegistryVar[4001];
                }
            }
        }

        public static void MMI_Phase2()
        {
            Install_Backup.SB.WriteMsg("MMI: Init.MMI_Phase 2");

            Sys.BackgndActionList.Init();

            // The handler is added each time this method runs, so AuthoFenu reacts to every user
            // change.
            Authority.AuthoManager.OnUserChanged += Authority.AuthoFenu.OnUserChanged;
            Tools.CE.AntiVirusCheck();

            Tools.CE.RegKey.StatusDaylightSaving(false);

            Sys.ScreenManager.ShowFirstScreen();
            // When the client and kernel versions differ, the warning popup action is processed
            // after the first screen is shown.
            if (Ver.Client() != Ver.Kernel())
            {
                    Sys.ActionCenter.ProcessOld(null, new OpenCNC.Forms.ActionEventArgs("POPUPXML_VerConfictWarning.xml_430_300"));
               
            }
            // Runs whether or not the version warning was shown.
            Sys.ActionCenter.ProcessOld(null, new OpenCNC.Forms.ActionEventArgs("DLL_InitializedActs"));
            // Writes the product version to the registry last; it needs ResMap, which was filled
            // in phase 1.
            WriteRegInfo();
        }

        public static void MMI_LastPhase()
        {
            Install_Backup.SB.WriteMsg("MMI: Init.MMI_LastPhase");

            // Loads the background page; InitDipoleStatus and RegisterPollingDevice below use this
            // same BackgndBrowser.
            Sys.BackgndBrowser.LoadBackgndPage();

            Tools.AutoTest.SetFrmBackgndFreqUpdate();

            Install_Backup.SB.WriteMsg("MMI: InitDipoleStatus()");
            InitDipoleStatus();

            Install_Backup.SB.WriteMsg(98, "MMI: InitFenuButtonStatus()");
            InitFenuButtonStatus();

            // Registers the device buffer before the timer and IO scan start.
            RegisterPollingDevice();

            Sys.Timer.Enable();
            
            Platform.IOScan.Init();

            // In TCP mode, alarms are checked again just before CNC events are enabled.
            if (OcApiTCP.IsTCPMode())
            {
                Sys.CncEvent.TcpAlarmReCheck();
            }

            // Enables the event system that was initialized at the start of MMI_Phase1.
            Sys.CncEvent.Enable();

            BackupValidPackage();

            NetDir.API.StartUpdateSharedFolder();

            // Before the restart dialog, it waits for pending file writes to reach the disk.
            if (Install_Backup.Upgrade.NeedReboot())
            {
                Tools.Disk.WaitFileWriteBackDisk();
                Install_Backup.Upgrade.ShowRestartDialog();
            }

            BackupRestore.AB.Action.Start();

            RegisterChangeRegistryEvent();

            // Each helper program is started only if its executable is present, with null
            // arguments.
            Tools.Disk.File.CheckAndExecute("\\DiskC\\Shared\\DOTNET\\CallenoFTP.exe", null);

            Tools.Disk.File.CheckAndExecute("\\DiskC\\Shared\\DOTNET\\CallenoLayerServer.exe", null);

            Tools.AutoTest.LogBootTime();

            // Boot OK
            Install_Backup.SB.WriteMsg("MMI: NcStartControlSystem()");
            // Starting the control system is the final step, after every listener, device and
            // timer is in place.
            Cnc.NcStartControlSystem();

            // The "*" message is written after NcStartControlSystem returns.
            Install_Backup.SB.WriteMsg("*");
        }

        // 已 call MMIConfig.Init(), 但尚未 call Machine.init(). 
        // 此 func 不可 call Machine.Init(), 也不可 call 任何 Util 的功能.
        private static bool NeedToDelStdFilesInOCRes()
        {
            string common = Paths.Res.Maker.Common;

            // Returns true if any one of the three files exists.
            if (File.Exists(common + "\\Image\\file.bbs") ||
                File.Exists(common + "\\Image\\anticlockwise.bmp") ||
                File.Exists(common + "\\Image\\anticlockwise.jpg"))
            {
                return true;
            }

            return false;
        }

        private static void DelCheckFiles()
        {
            // Clears the same three marker files that NeedToDelStdFilesInOCRes checks.
            string common = Paths.Res.Maker.Common;

            Tools.Disk.File.CheckAndRemove(common + "\\Image\\file.bbs");
            Tools.Disk.File.CheckAndRemove(common + "\\Image\\anticlockwise.bmp");
            Tools.Disk.File.CheckAndRemove(common + "\\Image\\anticlockwise.jpg");
        }

        // OCRes 內的所有檔案. 只要在 Roots 裏找到名子相同檔案. 就認定此 OCRes 檔案是舊機種的檔案.
        // 因為不知出現在老環境裏的路徑在那個系統資料夾下, 所以 c 環境. 一定要盡量在 std 與 Cube_i 不同機種版號裏更新. 或者直接全部清掉後, 讓出問題的環境. 再 Update 就好. 
        private static void DelStdFile(string delDir)
        {
            // Only files inside subfolders are checked, at any depth; files directly in delDir
            // itself are never examined.
            foreach (string folder in Directory.GetDirectories(delDir))
            {
                foreach (string filenameInOCRes in Directory.GetFiles(folder))
                {
                    string stdFilename = getStdFilename(filenameInOCRes);
                    // getStdFilename returns "" when no standard copy exists, and File.Exists("")
                    // is false, so those files are kept.
                    if (File.Exists(stdFilename))
                    {
                        Tools.Disk.File.CheckAndRemove(filenameInOCRes);
                    }
                }

                // Recursion goes depth-first through every subfolder of the current folder.
                DelStdFile(folder);
            }
        }

        // 把 OCRes 內的所有檔案.取得標準檔名.  把 OCRes\abc\efg.123. 經由 ConvertFilename 轉換成 C:\SysMgrFramework\Common\abc\efg.123. 
        // 把 d:\a\b\c\OCRes\abc\efg.123. 經由 ConvertFilename 轉換成 C:\SysMgrFramework\Common\abc\efg.123. 
        private static string getStdFilename(string filenameInOCRes)
        {
            // Assumes the path starts with Maker.Root. Example: root \A\OCRes and file
            // \A\OCRes\Common\x.bmp give \Common\x.bmp.
            string fromRootPath = filenameInOCRes.Substring(Paths.Res.Maker.Root.Length);   // 只有採用RemovePrefix 方法時, 此段可以不用做.

            // Standard roots are checked in order and the first existing match wins; root \S with
            // \Common\x.bmp gives \S\Common\x.bmp.
            for (int i = 0; i < Paths.Res.Std.Roots.Count; i++)
            {
                string fileInRoot = Paths.Res.Std.Roots[i] + fromRootPath;
                if (File.Exists(fileInRoot))
                {
                    return fileInRoot;
                }
            }

            return "";
        }

        private static void LoadCEResource()
        {
            // The font link entry is set up before the external font files are loaded.
            InitProgFontLink();

            string fontFolder;
            // Load External Font Files
            for (int i = 0; i < Directory.GetDirectories(MMIConfig.ExtFontFolder).Length; ++i)
            {
                fontFolder = Directory.GetDirectories(MMIConfig.ExtFontFolder)[i];

                // GetDirectories returns paths that already start with ExtFontFolder; when that
                // path is rooted, Path.Combine returns the subfolder path unchanged.
                Tools.CEResAPI.LoadFontFiles(Path.Combine(MMIConfig.ExtFontFolder, fontFolder));
            }
        }

        private static void CheckAndBuildNcFiles()
        {
            // Any exception from creating the folder is swallowed, so startup continues without
            // it.
            try {  Tools.Disk.Dir.CheckAndCreate(Paths.CncDir.NC); }
            catch { } //for ME Station 此部分應該在以前沒有對以下try catch, 但因無修改原因. 暫只做舊環境保護. 
        }

        // 為防止有人把毒藏在 U 然後讓機台中毒. MMI 開機時會以簡單的方式刪除可能的毒, 以提高機台的防毒能力
        private static void ProtectedKavoVirus()
        {
            //增加 AntVirus 初始化.
            if (Paths.CncDir.NC.Split('\\').Length < 2)
            {
                // A path with fewer than two segments has no drive folder to protect, so nothing
                // is done.
                return;
            }
            // With NC = \DiskC\NC, Split gives "", "DiskC" and "NC", so diskC becomes \DiskC.
            string diskC = "\\" + Paths.CncDir.NC.Split('\\')[1];
            
            // The first exception stops the remaining removals silently.
            try
            {
                string fileName = @"\DiskC\Shared\Dotnet\LPK.dll";
                Tools.Disk.File.CheckAndRemove(fileName);     // 删除残留的毒

                fileName = diskC + @"\AutoRun.inf";
                Tools.Disk.File.CheckAndRemove(fileName);      // 删除残留的毒
                Tools.Disk.Dir.CheckAndCreate(fileName);    // 用同名文件夹让毒文件无法把毒写入

                fileName = diskC + @"\NTDELECT.COM";
                Tools.Disk.File.CheckAndRemove(fileName);      // 删除残留的毒
                Tools.Disk.Dir.CheckAndCreate(fileName);    // 用同名文件夹让毒文件无法把毒写入
            }
            catch { }
        }

        private static void InitProgFontLink()
        {
            // Opens the system font link key with write access.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"\Software\Microsoft\FontLink\SystemLink", true);

            string progFontType = MMIConfig.ProgFontType;
            // If a value with the ProgFontType name already exists, matched with Str.Equ, the key
            // is left as it is.
            foreach (string keyName in key.GetValueNames())
            {
                if (Calleno.MMICommon.Tools.Str.Equ(keyName, progFontType))
                {
                    return;
                }
            }

            string font = "";
            // ARM builds link the .ttc font file and other builds link the .ac3 file; both use the
            // PMingLiU face.
            if (Platform.isARM)
            {
                font = MMIConfig.SysFontPath + "\\mingliu.ttc,PMingLiU";
            }
            else
            {
                font = MMIConfig.SysFontPath + "\\mingliu.ac3,PMingLiU";
            }
            // The value is written, then flushed and closed so it reaches the stored registry.
            key.SetValue(progFontType, font);

            key.Flush();
            key.Close();
        }

        private static void WriteRegistryKey(string SubKey, string KeyName, string KeyValue)
        {
            // Opens a writable subkey under LocalMachine, sets one string value, then flushes and
            // closes it.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(SubKey, true);
            key.SetValue(KeyName, KeyValue);

            key.Flush();
            key.Close();
        }

        private static void BackupValidPackage()
        {
            // Without the temp folder there is no staged package to promote.
            if (!Directory.Exists(@"\DiskC\SoftwareBackup\temp"))
                return;

            string[] temp_packages = Directory.GetFiles(@"\DiskC\SoftwareBackup\temp\",  "package_*.zip");
            // If temp holds no package, the existing packages in SoftwareBackup are left alone.
            if (0 == temp_packages.Length)
            { 
                return; 
            }

            // Existing packages are removed before the new one is moved in.
            Tools.Disk.File.DeletePattern(@"\DiskC\SoftwareBackup", "package_*.zip");

            // Only the first matching temp package is moved.
            string source = temp_packages[0];
            // For example, \DiskC\SoftwareBackup\temp\package_x.zip becomes
            // \DiskC\SoftwareBackup\package_x.zip.
            string dest = source.Replace("temp\\", "");              // 除去備份時, 暫時放置的資料夾. 
            Tools.Disk.File.CheckAndMove(source, dest);
        }

        private static void RegisterPollingDevice()
        {

            // Device polling buffers are registered only in TCP mode.
            if (!Calleno.OpenCNC.OcApiTCP.IsTCPMode())
            {
                return;
            }

            //# 也有註冊 polling buffer 之 device

            List<CncDeviceObject> listDevice = new List<CncDeviceObject>();

            listDevice.Add(new CncDeviceObject(EDevice_Type.IN, 5998));                // gsPrevPresentG65P

            // Adds seven consecutive Vs entries, 90 to 96.
            for (int i = 0; i < 7; i++)
            {
                listDevice.Add(new CncDeviceObject(EDevice_Type.Vs, 90 + i));   // gsSans
            }
            listDevice.Add(new CncDeviceObject(EDevice_Type.H, 25));     // ssSCoor
            listDevice.Add(new CncDeviceObject(EDevice_Type.IN, 21));      // glModals
            listDevice.Add(new CncDeviceObject(EDevice_Type.H, 28));     // ssAbsCoor    // 選擇 axis 的軸名, 再去找座標值
            listDevice.Add(new CncDeviceObject(EDevice_Type.H, 31));     // ssRelCoor    // 選擇 axis 的軸名, 再去找座標值
            listDevice.Add(new CncDeviceObject(EDevice_Type.H, 33));     // ssFeedOverride
            listDevice.Add(new CncDeviceObject(EDevice_Type.H, 32));     // ssSpindleOverride
            listDevice.Add(new CncDeviceObject(EDevice_Type.H,  34));     // ssRapidOverride
            listDevice.Add(new CncDeviceObject(EDevice_Type.H, 10));     // ssAxisSignal //TAG_HIGH_FREQ
            listDevice.Add(new CncDeviceObject(EDevice_Type.H, 11));     // ssEmgcStop   //TAG_HIGH_FREQ
            listDevice.Add(new CncDeviceObject(EDevice_Type.H, 56));     // ssSpindleInfo
            listDevice.Add(new CncDeviceObject(EDevice_Type.H, 57));     // ssFeedInfo
            listDevice.Add(new CncDeviceObject(EDevice_Type.H, 58));     // ssRapidInfo
            listDevice.Add(new CncDeviceObject(EDevice_Type.H, 59));     // ssPath3DInfo
            listDevice.Add(new CncDeviceObject(EDevice_Type.wS, 34));   // 16h //for MachineState 使用. Control state.   // # 俱 macro
            listDevice.Add(new CncDeviceObject(EDevice_Type.IN, 43));      // 14h	// for SpindleRPM
            listDevice.Add(new CncDeviceObject(EDevice_Type.Vs, 89));     // m4h	// timer parking
            listDevice.Add(new CncDeviceObject(EDevice_Type.IN, 13));      // 3h // 此值 Melody 取用機率高
            listDevice.Add(new CncDeviceObject(EDevice_Type.H, 13));     // 3h
            listDevice.Add(new CncDeviceObject(EDevice_Type.H, 12));     // 4h
            listDevice.Add(new CncDeviceObject(EDevice_Type.H, 14));     // 6h // 此值 Melody 取用機率低
            listDevice.Add(new CncDeviceObject(EDevice_Type.OU, 17));      // 11h
            listDevice.Add(new CncDeviceObject(EDevice_Type.H, 76)); // msg_cnc_root_status

            listDevice.Add(new CncDeviceObject(EDevice_Type.SVR, 1000));   //SVR		// for Tool Management 用
            // Paths.CncDir.MPos  has conflict 1000. But I change to 1500. so GG no problem.

            listDevice.Add(new CncDeviceObject(EDevice_Type.EC, 4770, 0, EOcVariantType.BYTE, 0));//BYTE	// cnc state
            // Users xml KeyBoard macro is 配合 RT
            listDevice.Add(new CncDeviceObject(EDevice_Type.EC, 4000));	            // RT_TorqueRate  // read only
            listDevice.Add(new CncDeviceObject(EDevice_Type.EC, 4001));	            // RTReg1         // read/write
            listDevice.Add(new CncDeviceObject(EDevice_Type.EC, 4002));	            // RTReg2         
            listDevice.Add(new CncDeviceObject(EDevice_Type.EC, 4003));	            // RTReg3         
            listDevice.Add(new CncDeviceObject(EDevice_Type.EC, 4008));	            // RTReg8         
            listDevice.Add(new CncDeviceObject(EDevice_Type.EC, 4030));	            // 瞬时值
            listDevice.Add(new CncDeviceObject(EDevice_Type.EC, 4031));
            listDevice.Add(new CncDeviceObject(EDevice_Type.EC, 4032));

            // main.cs server config seems wrong, so add this
            listDevice.Add(new CncDeviceObject(EDevice_Type.EC, 4033));	            // RTReg9
            listDevice.Add(new CncDeviceObject(EDevice_Type.EC, 4034));	            // RTReg10
            listDevice.Add(new CncDeviceObject(EDevice_Type.EC, 4035));	            // RTReg11
            listDevice.Add(new CncDeviceObject(EDevice_Type.EC, 4036));	            // RTReg12
            listDevice.Add(new CncDeviceObject(EDevice_Type.EC, 4037));	            // RTReg13
            listDevice.Add(new CncDeviceObject(EDevice_Type.EC, 4038));	            // RTReg14

            listDevice.Add(new CncDeviceObject(EDevice_Type.SVR, 909));	            // System Port
            listDevice.Add(new CncDeviceObject(EDevice_Type.SVR, 910));	            // System Port

            listDevice.Add(new CncDeviceObject(EDevice_Type.H, 5));	                // MethodID
            listDevice.Add(new CncDeviceObject(EDevice_Type.IN, 5901));
            listDevice.Add(new CncDeviceObject(EDevice_Type.IN, 5902));

            listDevice.Add(new CncDeviceObject(EDevice_Type.IN, 5903));             // for HMI monitor
            listDevice.Add(new CncDeviceObject(EDevice_Type.IN, 5904));             // for HMI monitor

            // The whole list is registered in one call under the background browser's IdKey.
            Cnc.RegisterDeviceBuffer(Sys.BackgndBrowser.IdKey, listDevice);
        }

        private static void InitFenuButtonStatus()
        {
            // Any of the five machine types counts as mill family for the AutoTool button.
            bool isMill = Machine.isMill || Machine.isGG || Machine.isCARV || Machine.isWOOD || Machine.isDrill;
            if (isMill)  // 铣床系统
            {
                Sys.Fenubar.Button["AutoTool"].Visible();
            }
            else
                Sys.Fenubar.Button["AutoTool"].Invisible();

            if (Machine.Param.isSysMgrVisible)
            {
                Sys.Fenubar.Button["SystemManager"].Visible();
            }
            else
                Sys.Fenubar.Button["SystemManager"].Invisible();

            if (Machine.Param.isSetWorkPieceCoordVisible)
            {
                Sys.Fenubar.Button["WorkPiece"].Visible();
            }
            else
                Sys.Fenubar.Button["WorkPiece"].Invisible();

            if (Machine.Param.isTouchEnable)
            {
                Sys.Fenubar.Button["TouchAdjust"].Enable();
            }
            else
                Sys.Fenubar.Button["TouchAdjust"].Disable();

            // The flag works in reverse here: enabling axes groups hides the DNC file manager.
            if (Machine.isEnableAxesGroup)
            {
                Sys.Fenubar.Button["DNCProgramFileManager"].Invisible();
            }
            else
                Sys.Fenubar.Button["DNCProgramFileManager"].Visible();

            if (Machine.isOptionCanUse(13))
            {
                Sys.Fenubar.Button["FeatureCoord"].Enable();
            }
            else
                Sys.Fenubar.Button["FeatureCoord"].Disable();


            // On serial servo machines, SerialTunning is shown but disabled.
            if (Machine.isSerialServo)
            {
                Sys.Fenubar.Button["SerialTunning"].Visible();
                Sys.Fenubar.Button["SerialTunning"].Disable();
                Sys.Fenubar.Button["NormalAxisInfo"].Visible();
                Sys.Fenubar.Button["SpindleInfo"].Visible();
            }
            else
            {
                Sys.Fenubar.Button["SerialTunning"].Invisible();
                Sys.Fenubar.Button["NormalAxisInfo"].Invisible();
                Sys.Fenubar.Button["SpindleInfo"].Invisible();
            }

            if (Machine.MPGShiftUsable)
            {
                Sys.Fenubar.Button["MPGShift"].Visible();
            }
            else
                Sys.Fenubar.Button["MPGShift"].Invisible();

            // Kernel Server Set 功能
            bool isExistedOCAPIServerWINCE = File.Exists(@"\DiskC\Shared\DOTNET\OCAPIServer_WINCE.exe");
            // KernelServSet is shown only when the server executable exists on disk.
            if (isExistedOCAPIServerWINCE)
            {
                Sys.Fenubar.Button["KernelServSet"].Visible();
            }
            else
                Sys.Fenubar.Button["KernelServSet"].Invisible();


            if (Machine.Param.isToolMgrEnable)
            {
                Sys.Fenubar.Button["ToolManagement"].Visible();
            }
            else
                Sys.Fenubar.Button["ToolManagement"].Invisible();

            // 若6系列功能後台沒開就關掉按钮
            bool isWorkingListVisible = Machine.is6Series &&
                                   (Cnc.OptionProtect.isFunctionEnabled(34) != 1);
            // When this flag is true, meaning a 6-series machine whose function 34 check is not 1,
            // the button is disabled and hidden; otherwise it is enabled and shown.
            if (isWorkingListVisible)
            {
                Sys.Fenubar.Button["mainnext.WorkingList"].Disable();
                Sys.Fenubar.Button["mainnext.WorkingList"].Invisible();
            }
            else 
            {
                Sys.Fenubar.Button["mainnext.WorkingList"].Enable();
                Sys.Fenubar.Button["mainnext.WorkingList"].Visible();
            }

            // The authority manager is initialized here; if that fails, all five login-related
            // buttons are disabled.
            if (!Authority.AuthoManager.Init())
            {
                Sys.Fenubar.Button["LogIn"].Disable();
                Sys.Fenubar.Button["LogOut"].Disable();
                Sys.Fenubar.Button["ForgetPassword"].Disable();
                Sys.Fenubar.Button["AuthorityManager"].Disable();
                Sys.Fenubar.Button["ResetPassword"].Disable();
            }
        }

        private static void RegisterChangeRegistryEvent()
        {
            // 增加修改 Registry ID:30 ,32 和 ID:48的监听, 使之可以触发备份selfExecList.cfg的动作
            BackupRestore.AB_Status.m_nAutoBackupListenId = Cnc.Listener_Init(2048);

            // Each event has only nEvtID set; the other fields are zero, and it is registered with
            // the same arguments 6 and 0.
            Cnc.CEvt evt = new Cnc.CEvt();
            evt.nEvtID = 32;
            evt.nEvtArg = 0;
            evt.nStartID = 0;
            evt.nStartArg = 0;
            evt.nEndID = 0;
            evt.nEndArg = 0;
            Cnc.Listener_Register(BackupRestore.AB_Status.m_nAutoBackupListenId, evt, 6, 0);

            // Same setup as above for event 30.
            Cnc.CEvt evt1 = new Cnc.CEvt();
            evt1.nEvtID = 30;
            evt1.nEvtArg = 0;
            evt1.nStartID = 0;
            evt1.nStartArg = 0;
            evt1.nEndID = 0;
            evt1.nEndArg = 0;
            Cnc.Listener_Register(BackupRestore.AB_Status.m_nAutoBackupListenId, evt1, 6, 0);

            // Same setup as above for event 48.
            Cnc.CEvt evt2 = new Cnc.CEvt();
            evt2.nEvtID = 48;
            evt2.nEvtArg = 0;
            evt2.nStartID = 0;
            evt2.nStartArg = 0;
            evt2.nEndID = 0;
            evt2.nEndArg = 0;
            Cnc.Listener_Register(BackupRestore.AB_Status.m_nAutoBackupListenId, evt2, 6, 0);
        }

        private static void InitialMainProg()
        {
            // In AUTO_MACRO mode the main program is left untouched.
            if (Cnc.State.CncMode == Cnc.ECncMode.AUTO_MACRO) return;

            // If the main program for argument 1 is "NETDNC", the DNC state is reset and the main
            // program is cleared instead of being reassigned.
            if(Cnc.State.MainProgram(1)== "NETDNC")
            {
                Install_Backup.SB.WriteMsg("MMI: NETDNC;");
                Cnc.DNC.Reset();
                Cnc.AssignMainProgram(1, "", 0, 1);
                return;
            }
            // Otherwise, the program currently running for argument 1 is assigned again as the
            // main program.
            MMIApi.AssignMainProgram(Cnc.State.CurrentExeProgram(1));
        }

        private static void InitDipoleStatus()
        {
            string tcpInfo = ""; 

            // IsTCPMode fills tcpInfo, which is shown on a second line under the looked-up caption
            // text.
            if (OcApiTCP.IsTCPMode(ref tcpInfo))
            {              
                Sys.BackgndBrowser.ComponentProperty["Tcp_Mode.Caption"] = Calleno.OpenCNC.ResMap.Lookup("TCP::ConnectTo") + "\n" + tcpInfo;
            }
            else
            {
                // Outside TCP mode, the TCP status element is hidden.
                Sys.BackgndBrowser.ComponentProperty["Tcp_Mode.Visible"] = "False";
            }
        }
        private static void WriteRegInfo()
        {
            RegistryKey CNC_Registry = Registry.LocalMachine.OpenSubKey(@"Software\Calleno\OpenCNC\CNC", true);

            // If the CNC key does not exist, nothing is written.
            if (CNC_Registry != null)
            {
                string product_version = ResMap.Lookup("ProductVerValue");
                // An empty ProductVerValue lookup falls back to the client version string.
                if (product_version.Length > 0)
                {
                    CNC_Registry.SetValue("ProductVersion", product_version);
                }
                else
                {
                    CNC_Registry.SetValue("ProductVersion", Ver.Client());
                }

                CNC_Registry.Flush();
                CNC_Registry.Close();
            }
        }
    }
}
