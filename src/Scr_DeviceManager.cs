/*
 * Drives a browser page that lists drive stations four per page, shows the focused station's
 * device type and modules, and installs driver packages onto it. Page keys move m_nPageNo and
 * ShowStationItems fills the station buttons for that page. Each focus change recomputes
 * m_nSelStaionID from the focused button name before the labels are refreshed. Installing runs a
 * fixed chain: checks on machine state, package name, driver type and format version; extraction
 * into DIR_INSTALL; matching the package configuration against the station's modules and units;
 * user confirmation; then boot mode, burning with progress polling, and leaving boot mode. Device
 * state is read through Cnc.DriverDevice and shown through m_ocb.ComponentProperty.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon.Install_Backup;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Threading;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC.Forms;
using System.Xml;

namespace Calleno.MMICommon
{
    class Scr_DeviceManager : ScreenBase
    {
        #region init

        /// <summary>
        /// Browser hosting the DeviceManager.xml page; it is created in On_Init, so SetChildFocus
        /// and the display methods expect On_Init to have run.
        /// </summary>
        OCBrowser m_ocb;
        /// <summary>
        /// Station buttons per page, addressed as btn_Device1 to btn_Device4 on the page.
        /// </summary>
        const int MAX_STATION_PERPAGE = 4;
        int m_nPageNo = 0;
        /// <summary>
        /// Station ID that the install and information views act on; it stays -1 until
        /// UpdateSelStationID first runs on a focus change.
        /// </summary>
        int m_nSelStaionID = -1;

        /// <summary>
        /// Registers the menu actions by name; the browser itself is only built in On_Init.
        /// </summary>
        public Scr_DeviceManager()
        {
            this.ScreenName = "Scr_DeviceManager";
            m_szHelpFile = this.ScreenName;
            InitFenuActionDic();
        }

        protected internal override void SetChildFocus()
        {
            this.m_ocb.Focus();
        }
        protected internal override void On_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                // Page Up stops at page 0.
                case Keys.Prior:
                    {
                        if (m_nPageNo - 1 < 0)
                        {
                            return;
                        }
                        m_nPageNo--;
                        // Buttons are refreshed first, since the station information is derived
                        // from the focused button and the new page number.
                        ShowStationItems();
                        ShowStationInformation();
                    } break;

                case Keys.Next:
                    {
                        // The last page index is (SynDevNum - 1) / 4 with integer division, so 9
                        // stations give pages 0 to 2 and 8 stations give pages 0 and 1.
                        if (m_nPageNo + 1 > (Cnc.DriverDevice.SynDevNum - 1) / MAX_STATION_PERPAGE)
                        {
                            return;
                        }
                        m_nPageNo++;
                        ShowStationItems();
                        ShowStationInformation();
                    } break;

                default:
                    {
                        return;
                    }
            }
        }
        /// <summary>
        /// Builds the full-screen browser, loads the page, and subscribes to focus changes, which
        /// drive the station information display.
        /// </summary>
        protected override void On_Init()
        {
            m_ocb = new OCBrowser();
            this.AddBrowserControlIntoScreen(m_ocb);
            m_ocb.ScreenStretchType = (int)(MMIConfig.ScreenStretchType);

            m_ocb.Location = new System.Drawing.Point(0, 0);
            m_ocb.Size = new System.Drawing.Size(this.Width, this.Height);
            m_ocb.LoadPage(Paths.Res.RePath(@"\Common\AppData\DeviceManager.xml"), true);

            m_ocb.OnFocusChanged += new OCBrowser.BrowserEventHandler(m_ocb_OnFocusChanged);
        }
        private void InitFenuActionDic()
        {
            this.AddAction("ShowDeviceManager", this.ShowDeviceManager);
            this.AddAction("SelectDeviceInstallPackage", this.SelectDeviceInstallPackage);
        }
        /// <summary>
        /// Bound to the ShowDeviceManager action. With the driver not ready or no devices, it warns
        /// and goes back one menu level; otherwise it switches to this screen and fills the station
        /// buttons for the current page.
        /// </summary>
        private void ShowDeviceManager(object sender, EventArgs e)
        {
            if (!Cnc.DriverDevice.isReady || Cnc.DriverDevice.SynDevNum==0)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Software::SynDriverNotReady"), "");
                this.RaiseChangeFenu("..");
                return;
            }

            this.RaiseSwitchScreen();
           
            ShowStationItems();
           
        }
        /// <summary>
        /// Bound to the SelectDeviceInstallPackage action and works on the station held in
        /// m_nSelStaionID. Each failed check shows a message and stops before anything is sent to
        /// the device. Once boot mode is open, CloseBootMode runs after FileBurnin whether or not
        /// burning succeeded, since FileBurnin reports its own failures and returns nothing.
        /// </summary>
        private void SelectDeviceInstallPackage(object sender, EventArgs e)
        {
            // Installation is allowed only while the machine reports the not-ready state.
            if (!Machine.Status.isNotReady)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Software::mustBeNotReady"), "");
                return;
            }

            DialogResult dr=FileDialogBox.ShowInstall(ResMap.Lookup("MMI::Install::MsgTitle"), MMIApi.GetParamExternalDevice(), "CallenoDriver_*.zip");
            if (dr != DialogResult.OK)
            {
                return;
            }

            // The selected zip is opened as a package and kept in FileDialogBox.SelectPkg for the
            // checks below.
            FileDialogBox.SelectPkg = new Package(Path.Combine(FileDialogBox.SelectedDirPath, FileDialogBox.SelectedFileName));

            //檢查檔名開頭
            if (!FileDialogBox.SelectPkg.SysName.StartsWith("CallenoDriver_"))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Software::NOTDriverPackage"), "");
                return;
            }

            int nDevType = Cnc.DriverDevice.GetType(m_nSelStaionID);
            // The package must declare the driver type of the selected station.
            Package.Err ret = FileDialogBox.SelectPkg.ReadAndCheckDriverType(nDevType);
            if (ret != Package.Err.Success)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Software::IncorrectDriverType"), "");
                return;
            }

            // Compares the station's format version against the FORMAT_VERSION constant, not
            // against a value taken from the package.
            if (!CheckFormatVersion(FORMAT_VERSION))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Software::Failed::FormatVersion"), "");
                return;
            }

            string path = Path.Combine(FileDialogBox.SelectedDirPath, FileDialogBox.SelectedFileName);
            // Extracts into DIR_INSTALL, where GetXmlUnits reads the configuration file.
            Uncompress(path, DIR_INSTALL);

            // An empty list means no package module matched any station module unit for unit.
            List<TModuleBurnin> burnin_modules = GetBurninModules();
            if (burnin_modules.Count <= 0)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Software::NoModMatchInstall"), "");
                return;
            }


            string szDispMsg = "";
            // Each line names a matched module by the station module type of its first unit and
            // shows the package's module version; for example, type 2 and version 0x1203 give the
            // key ending ModType0X0002 and "v.1.2.3".
            for (int i = 0; i < burnin_modules.Count; ++i)
            {
                //顯示模組
                string szModType = "Browser::DeviceManager::ModType0X";
                ushort type = Cnc.DriverDevice.GetModuleInfo(m_nSelStaionID, burnin_modules[i].units[0].nModuleNo).nType;
                string szModName = ResMap.Lookup(szModType + type.ToString("X4"));
                string szModVer = Ver_IntToString(burnin_modules[i].units[0].nModuleVer);
                szDispMsg += (szModName + " v." + szModVer + "\n");
            }

            szDispMsg = ResMap.Lookup("MMI::Setup::Software::InstallItems") + "\n\n" + szDispMsg + "\n" + ResMap.Lookup("MMI::Setup::Software::HintAndConfirmInstall");
            DialogResult AreYouSure = ShowMessageBox.Show(szDispMsg, "", Frm_MMIMessageBox.InputButton.OKCancel);
            if (AreYouSure == DialogResult.Cancel)
            {
                return;
            }

            //開機模式
            if (!OpenBootMode(m_nSelStaionID))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Software::TheFollowingBurninFail"));
                return;
            }
            //燒錄
            FileBurnin(m_nSelStaionID, burnin_modules);
            //離開開機模式
            CloseBootMode(m_nSelStaionID);
        }

        /// <summary>
        /// Parses szVersion as three dotted integers and compares them with the station's nVersion,
        /// unpacked as top nibble, next nibble and low byte. With nVersion 0x1000 the station reads
        /// as 1.0.0 and matches FORMAT_VERSION. A part count other than three, a non-numeric part,
        /// or any differing part returns false.
        /// </summary>
        private bool CheckFormatVersion(string szVersion)
        {
            if (szVersion == null || szVersion.Length == 0)
                return false;

            string[] szVerValue = szVersion.Split(".".ToCharArray());
            int[] nVerValue = new int[FORMAT_VERSION_CNT];

            if (szVerValue.Length != FORMAT_VERSION_CNT)
                return false;

            //轉換為數值
            for (int i = 0; i < FORMAT_VERSION_CNT; ++i)
            {
                try
                {
                    nVerValue[i] = System.Convert.ToInt32(szVerValue[i]);
                }
                catch
                {
                    return false;
                }
            }

            TDevInfo devinfo = new TDevInfo();
            devinfo = Cnc.DriverDevice.GetInfo(m_nSelStaionID);
            int nSysVer = devinfo.nVersion;

            int[] nSysFormatVer = new int[FORMAT_VERSION_CNT];
            nSysFormatVer[0] = (nSysVer & 0xF000) >> 12;
            nSysFormatVer[1] = (nSysVer & 0x0F00) >> 8;
            nSysFormatVer[2] = nSysVer & 0x00FF;

            for (int i = 0; i < FORMAT_VERSION_CNT; ++i)
            {
                if (nSysFormatVer[i] != nVerValue[i])
                {
                    return false;
                }
            }
            return true;
        }

        #endregion
        /// <summary>
        /// Turns the focused button name into a station ID: "btn_Device3" on page 1 gives index 3 +
        /// 1 * 4 - 1 = 6, whose ID comes from Cnc.DriverDevice.GetID. This expects the browser
        /// focus to be on a station button.
        /// </summary>
        private void UpdateSelStationID()
        {
            int nBtnNo = Num.IntParse(m_ocb.FocusName.Substring("btn_Device".Length));
            int nStationIndex = (nBtnNo) + m_nPageNo * MAX_STATION_PERPAGE - 1; //(0,1,2,3) +m_PageNum*4
            m_nSelStaionID = Cnc.DriverDevice.GetID(nStationIndex);
        }
        /// <summary>
        /// Every focus move in the browser recomputes the selected station and refreshes its
        /// labels.
        /// </summary>
        void m_ocb_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            ShowStationInformation();
        }
        /// <summary>
        /// Flattens the units of all matched modules into one list, starts a single ModuleBurnin
        /// call, then waits on UpdateBurninProgress; each outcome is reported here by message box.
        /// </summary>
        private void FileBurnin(int nStationID,List<TModuleBurnin> modlues)
        {
            List<TUnitBurnin> unit = new List<TUnitBurnin>();
            for (int i = 0; i < modlues.Count; i++) 
            {
                unit.AddRange(modlues[i].units);
            }
            if (!Cnc.DriverDevice.ModuleBurnin(nStationID, unit))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Software::TheFollowingBurninFail"), "");
                return;
            }
            if (!UpdateBurninProgress(m_nSelStaionID))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Software::TheFollowingBurninFail"), "");
                return;
            }
            ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Software::BurninSuccess"), "");
        }
        /// <summary>
        /// Reads OpenInstallerConfigurationFile.xml from the extracted package into one unit list
        /// per Module element, in document order. Units whose filename fails IsInstallFileName are
        /// skipped. Each kept unit carries its module's version and its own version, both packed by
        /// Ver_StringToInt, plus its path under DIR_INSTALL and its key for matching. A module
        /// whose units are all skipped still yields an empty list.
        /// </summary>
        private List<List<XmlUnit>> GetXmlUnits()
        {
            List<List<XmlUnit>> Module_units_Package = new List<List<XmlUnit>>();         

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(DIR_INSTALL + "\\OpenInstallerConfigurationFile.xml");
            XmlNodeList listModule = xmlDoc.SelectNodes("OpenInstaller/Module");

            for (int i = 0; i < listModule.Count; ++i)
            {
                List<XmlUnit> units = new List<XmlUnit>();
                XmlNodeList listUnit = listModule[i].SelectNodes("Unit");
                for (int j = 0; j < listUnit.Count; ++j)
                {
                    string szUnitFilename = listUnit[j].Attributes["filename"].Value;
                    if (!IsInstallFileName(szUnitFilename))
                    {
                        continue;
                    }
                    XmlUnit var = new XmlUnit();
                    var.unit = new TUnitBurnin();
                    var.unit.nModuleVer = (Int16)Ver_StringToInt(listModule[i].Attributes["version"].Value);
                    var.unit.nUnitVer = (Int16)Ver_StringToInt(listUnit[j].Attributes["version"].Value);
                    var.unit.lpszFullFilename = DIR_INSTALL + "\\" + szUnitFilename;
                    var.szKey = listUnit[j].Attributes["key"].Value;
                    units.Add(var);
                }
                Module_units_Package.Add(units);
            }
            return Module_units_Package;
        }
        /// <summary>
        /// Accepts only a relative name with no ".." segment, splitting on both slash kinds:
        /// "fw/app.bin" passes, while "fw\..\x.bin" and a rooted path fail.
        /// </summary>
        private static bool IsInstallFileName(string szFileName)
        {
            if (szFileName == null || szFileName.Length == 0 || Path.IsPathRooted(szFileName))
            {
                return false;
            }
            foreach (string szPart in szFileName.Split('\\', '/'))
            {
                if (szPart.Trim() == "..")
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Tries every package module against every station module number, and each pairing that
        /// MatchesCNCModule accepts becomes one entry. One package module can therefore be
        /// installed onto several station modules with the same unit layout.
        /// </summary>
        private List<TModuleBurnin> GetBurninModules()
        {
            List<TModuleBurnin> burnin_modules = new List<TModuleBurnin>();
            List<List<XmlUnit>> Module_units_Package = GetXmlUnits();
            int nModNum = Cnc.DriverDevice.GetInfo(m_nSelStaionID).nModNum;
            for (int i = 0; i < Module_units_Package.Count; ++i)
            {
                List<XmlUnit> units_package = Module_units_Package[i];
                for (int nModuleNo = 0; nModuleNo < nModNum; ++nModuleNo)
                {
                    List<TUnitBurnin> burnin_units = new List<TUnitBurnin>();
                    burnin_units = MatchesCNCModule(units_package, nModuleNo);
                    if (burnin_units.Count > 0)
                    {
                        TModuleBurnin var = new TModuleBurnin();
                        var.units = burnin_units;
                        burnin_modules.Add(var);
                    }
                }
            }
            return burnin_modules;
        }
        /// <summary>
        /// Builds burn entries for station module nModNo from one package module, reading the
        /// station module's units first. If the unit counts differ, or any package unit finds no
        /// station unit with an equal key, the result is empty. Otherwise each key match adds an
        /// entry using station unit index k and the package's versions and file, so package units
        /// [B, A] against station units [A, B] yield units 1 and 0 in that order.
        /// </summary>
        private List<TUnitBurnin> MatchesCNCModule(List<XmlUnit> units_package, int nModNo)
        {
            int nUnitNum = Cnc.DriverDevice.GetModuleInfo(m_nSelStaionID, nModNo).nUnitNum;
            List<TModuleUnit> units_cnc = new List<TModuleUnit>();
            for (int nUnitNo = 0; nUnitNo < nUnitNum; ++nUnitNo)
            {
                units_cnc.Add(Cnc.DriverDevice.GetUnitInfo(m_nSelStaionID, nModNo, nUnitNo));
            }
            List<TUnitBurnin> burnin_units = new List<TUnitBurnin>();
            if (units_cnc.Count != units_package.Count)
            {
                return burnin_units;
            }
            for (int j = 0; j < units_package.Count; ++j)
            {
                bool isUpdate = false;
                string key_package = units_package[j].szKey;
                for (int k = 0; k < units_cnc.Count; ++k)
                {
                    string key_cnc = units_cnc[k].lpszKey;
                    if (Str.Equ(key_cnc, key_package))
                    {
                        isUpdate = true;
                        TUnitBurnin besck;
                        besck = new TUnitBurnin();
                        besck.nModuleNo = nModNo;
                        besck.nModuleVer = units_package[j].unit.nModuleVer;
                        besck.nUnitNo = k;
                        besck.nUnitVer = units_package[j].unit.nUnitVer;
                        besck.lpszFullFilename = units_package[j].unit.lpszFullFilename;
                        burnin_units.Add(besck);
                    }
                }
                // One unmatched package unit rejects the whole module.
                if (!isUpdate)
                {
                    burnin_units.Clear();
                    return burnin_units;
                }
            }
            return burnin_units;
            
        }
        /// <summary>
        /// Same key matching as MatchesCNCModule on lists supplied by the caller, except that a
        /// package unit without a match simply adds nothing instead of emptying the result.
        /// </summary>
        private List<TUnitBurnin> isModuleEqu(List<TModuleUnit> units_cnc, List<XmlUnit> units_package, int nModNo)
        {
            List<TUnitBurnin> burnin_units = new List<TUnitBurnin>();
            if (units_cnc.Count != units_package.Count)
            {
                return burnin_units;
            }
            for (int j = 0; j < units_package.Count; ++j)
            {
                string key_package = units_package[j].szKey;
                for (int k = 0; k < units_cnc.Count; ++k)
                {
                    string key_cnc = units_cnc[k].lpszKey;
                    if (Str.Equ(key_cnc, key_package))
                    {
                        TUnitBurnin besck = new TUnitBurnin();
                        besck.nModuleNo = nModNo;
                        besck.nModuleVer = units_package[j].unit.nModuleVer;
                        besck.nUnitNo = k;
                        besck.nUnitVer = units_package[j].unit.nUnitVer;
                        besck.lpszFullFilename = units_package[j].unit.lpszFullFilename;                 
                        burnin_units.Add(besck);
                    }
                }
            }          
            return burnin_units;
        }
        /// <summary>
        ///  (version)->(integer)  rrmmFFFF
        /// </summary>
        /// <param name="szValue"> EX: "1.2.3"</param>
        /// <returns></returns>
        private int Ver_StringToInt(string szValue)
        {
            // Anything other than three dotted parts returns -1. The parts are shifted and ORed,
            // so "1.2.3" becomes 0x1203. The packing only round-trips through Ver_IntToString when
            // the first two parts are at most 15 and the last is at most 255.
            string[] szArray = szValue.Split(new char[] { '.' });
            if (szArray.Length != 3) return -1;

            int x = Num.FastIntParse(szArray[0]) << 12,
                y = Num.FastIntParse(szArray[1]) << 8,
                z = Num.FastIntParse(szArray[2]);

            return (x | y | z);
        }
        /// <summary>
        /// (integer)->(version) rrmmFFFF
        /// </summary>
        /// <param name="nValue"> EX: 0x123F </param>
        /// <returns></returns>
        private string Ver_IntToString(int nValue)
        {
            // Unpacks the same layout: 0x123F gives 1, 2 and 0x3F, so the result is "1.2.63".
            int hi = (nValue & 0xF000) >> 12,
                mi = (nValue & 0x0F00) >> 8,
                lo = (nValue & 0x00FF);
            return (hi + "." + mi + "." + lo);
        }
        /// <summary>
        /// Must run after the page buttons are current, since UpdateSelStationID reads the focused
        /// button.
        /// </summary>
        private void ShowStationInformation()
        {
            UpdateSelStationID();

            ShowDevType(m_nSelStaionID);
            ShowModualeInfo(m_nSelStaionID);
        }
        /// <summary>
        /// Fills buttons 1 to 4 for the current page from station indexes page * 4 to page * 4 + 3;
        /// for example, page 1 button 2 uses index 5. A station index whose ID is not positive
        /// hides its button.
        /// </summary>
        private void ShowStationItems()
        {
            for (int BtnNo = 1; BtnNo <= MAX_STATION_PERPAGE; ++BtnNo)
            {
                int nStationIndex = m_nPageNo * MAX_STATION_PERPAGE + BtnNo - 1;
                int nStationID = Cnc.DriverDevice.GetID(nStationIndex);
                bool isCorrectStationIndex = (nStationID > 0);
                if (isCorrectStationIndex)
                {
                    m_ocb.ComponentProperty["btn_Device" + BtnNo + ".Caption"] = ResMap.Lookup("Browser::DeviceManager::Station") + nStationID.ToString();
                    m_ocb.ComponentProperty["btn_Device" + BtnNo + ".Visible"] = Boolean.TrueString;
                }
                else
                {
                    m_ocb.ComponentProperty["btn_Device" + BtnNo + ".Visible"] = Boolean.FalseString;
                }
            }
        }

        /// <summary>
        /// Only singleAxis is compared, and its value 0 is the type code that ShowDevType treats as
        /// single axis.
        /// </summary>
        private enum DevType { singleAxis, multiAxis};

        /// <summary>
        /// One matched station module: its burn units in matching order, each already addressed to
        /// a station module and unit number.
        /// </summary>
        private struct TModuleBurnin
        {
            public List<TUnitBurnin> units;
        }

        /// <summary>
        /// A unit read from the package configuration, plus its key; the module and unit numbers
        /// inside unit are filled in only when a match is found.
        /// </summary>
        private struct XmlUnit
        {
            public TUnitBurnin unit;
            public string szKey;
        }

        /// <summary>
        /// Type code 0 shows the single-axis caption; every other code shows multi-axis.
        /// </summary>
        private void ShowDevType(int nStationID)
        {
            if (Cnc.DriverDevice.GetType(nStationID) == (int)DevType.singleAxis)
            {
                m_ocb.ComponentProperty["lbl_DeviceType.Caption"] = "STR::Browser::DeviceManager::singleAxis";
            }
            else
            {
                m_ocb.ComponentProperty["lbl_DeviceType.Caption"] = "STR::Browser::DeviceManager::multiAxis";
            }
        }

        /// <summary>
        /// Number of module rows on the page; rows at or above the station's module count are shown
        /// as N/A.
        /// </summary>
        int MOD_NUM_perPage = 3;
        private void ShowModualeInfo(int nStationID)
        {
            // Fills one label row per module, chosen by the module's slot type, so slot type 1
            // writes lbl_0X0001_ModName and its FirmVer and ModSN labels. Types up to 5 get an
            // STR:: resource key; any other type shows Unknown.
            int nModIndex = Cnc.DriverDevice.GetInfo(nStationID).nModNum;
            for (int i = 0; i < nModIndex; ++i)
            {
                TDevModule mod = new TDevModule();
                mod = Cnc.DriverDevice.GetModuleInfo(nStationID, i);


                string szModName = "Unknown";
                if (mod.nType <= 5)
                {
                    szModName = "STR::" + "Browser::DeviceManager::ModType0X" + mod.nType.ToString("X4");
                }

                string uiID = "lbl_0X" + mod.nSlotType.ToString("X4");
                m_ocb.ComponentProperty[uiID + "_ModName.Caption"] = szModName;
                m_ocb.ComponentProperty[uiID + "_FirmVer.Caption"] = Ver_IntToString(mod.nVer);
                m_ocb.ComponentProperty[uiID + "_ModSN.Caption"] = mod.szSN;
            }

            // Runs only when the station has fewer than MOD_NUM_perPage modules; the label row is
            // still chosen from the slot type that GetModuleInfo returns for each index.
            for (int i = nModIndex; i < MOD_NUM_perPage; ++i)
            {
                TDevModule mod = new TDevModule();
                mod = Cnc.DriverDevice.GetModuleInfo(nStationID, i);

                string uiID = "lbl_0X" + mod.nSlotType.ToString("X4");
                m_ocb.ComponentProperty[uiID + "_ModName.Caption"] = "N/A";
                m_ocb.ComponentProperty[uiID + "_FirmVer.Caption"] = "N/A";
                m_ocb.ComponentProperty[uiID + "_ModSN.Caption"] = "N/A";
            }
        }

        #region I/O
        /// <summary>
        /// Extracts the zip into DIR_INSTALL after Disk.Dir.CheckAndReCreate prepares that
        /// directory.
        /// </summary>
        private void Uncompress(string szZipFilename, string szDesDir)
        {
            Disk.Dir.CheckAndReCreate(DIR_INSTALL);
            ZipFunc.Uncompress(szZipFilename, DIR_INSTALL);
        }
        #endregion
        #region DriverDevice
        /// <summary>
        /// Format version the station must report before a package is installed; see
        /// CheckFormatVersion.
        /// </summary>
        const string FORMAT_VERSION = "1.0.0";
        const int FORMAT_VERSION_CNT = 3;
        /// <summary>
        /// Extraction target, read later by GetXmlUnits and used as the prefix of every unit file
        /// path.
        /// </summary>
        string DIR_INSTALL = @"\DiskC\DrvMang\";
        /// <summary>
        /// Polls OpenBootMode every 500 ms until it reports done; a raised failure flag ends the
        /// wait with false.
        /// </summary>
        private bool OpenBootMode(int nStationID)
        {
            bool isFailed = false, isDone =false;
            while (!isDone)
            {
                isDone=Cnc.DriverDevice.OpenBootMode(nStationID, ref isFailed);
                MMI_Thread.Sleep(500);
                if (isFailed)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Sleeps 500 ms before each poll and ends only when CloseBootMode reports done; the
        /// failure flag is not consulted.
        /// </summary>
        private void CloseBootMode(int nStationID)
        {
            bool isFailed = false, isDone = false;
            while (!isDone)
            {
                MMI_Thread.Sleep(500);
                isDone = Cnc.DriverDevice.CloseBootMode(nStationID, ref isFailed);
            }
        }
        /// <summary>
        /// Polls burn progress every 500 ms and passes the percentage, with a message, to a
        /// progress box whose control box is hidden. A failure disposes the box and returns false;
        /// completion disposes it and returns true.
        /// </summary>
        private bool UpdateBurninProgress(int nStationID)
        {
            bool isFailed = false, isDone = false;
            Frm_ProgressBox frmPB;

            frmPB= new Frm_ProgressBox(); 
            frmPB.ControlBox = false;
            frmPB.Update("",0);
            while (!isDone)
            {
                int pro = Cnc.DriverDevice.GetBurninProgress(nStationID, ref isFailed, ref isDone);
                if (isFailed)
                {
                    frmPB.Dispose();
                    return false;
                }
                if (frmPB != null)
                {
                    frmPB.Update(ResMap.Lookup("MMI::Setup::Software::SynDriverBurnIn"), pro);
                }
               MMI_Thread.Sleep(500);
            }
            
            frmPB.Dispose();
            frmPB = null;
            return true;
        }
        #endregion
    }

}
