/*
 * Tests drive the CNC system screens through TestApp: they fire actions and keys, answer the
 * dialogs that come up, and check screen properties, the controller's own settings, files under
 * \DiskC and the HKLM\Init launch list. Each test reads a shared value before it changes it (COM
 * port scan time, station setting, shipped firmware file, controller state, Launch50, existing
 * packages) and restores it in a finally block. The install tests also re-enable the install keys,
 * because the later tests run against the same controller and disk. Package builds the CRC-named
 * zips the installer accepts, Init opens the launch list, Fenu finds the function-key bar and
 * Field reads private members of a screen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Threading;
using ICSharpCode.SharpZipLib.Zip;
using NUnit.Framework;

namespace MMICommon.Tests
{
    /// <summary>System screens: remote I/O, device manager, export and import of system files, install.</summary>
    [TestFixture]
    public class SystemFileTests : TempDirFixture
    {
        [Test]
        public void SriDiagnosticShowsTheStationsAndRefusesAPortTheInterfaceLacks()
        {
            // Opens the diagnostic screen; the first station row and the COM 1 title show what it
            // lists before any port change.
            TestApp.Act("DoShowSriDiagnostic");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_SRIDiagnostic>());
            Assert.AreEqual("1", TestApp.Prop("StatusGrid.Lab_DeviceNo[1].Caption"));
            Assert.AreEqual("COM 1", TestApp.Prop("Lbl_ComPortTitle.Caption"));

            // Asking for the COM3 state must end in a "not supported" message, and the title still
            // reads COM 1 afterwards, so the refusal leaves the screen on its port.
            List<string> p = TestApp.Answering(() => TestApp.Act("DoShowSriCom3State"), DialogResult.Yes, m_szDir);
            Assert.That(p, Has.Some.Contains("not supported"));
            Assert.AreEqual("COM 1", TestApp.Prop("Lbl_ComPortTitle.Caption"));
        }

        [Test]
        public void SriComParamShowsThePortSettingsAndSavesThem()
        {
            // The shown scan time of port 1 is 10, and the enable list reads 1 for the first row
            // and 0 for the second.
            TestApp.Act("DoShowSRIParam");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_SRIComParam>());
            Assert.AreEqual("10", TestApp.Prop("ParamGrid.Inp_ScanTime[1].Value"));
            Assert.AreEqual("1", TestApp.Prop("ParamGrid.LsInp_EnableDisable[1].Value"));
            Assert.AreEqual("0", TestApp.Prop("ParamGrid.LsInp_EnableDisable[2].Value"));
            // Types a value into the scan time of port 1: the focus goes to the field, the text
            // goes into the background browser's input box, and finishing the key-in makes the
            // screen check and take it. The returned list holds the messages answered on the way.
            Func<string, List<string>> edit = szText => TestApp.Answering(() => TestApp.Ui(() =>
            {
                var b = TestApp.Browsers(TestApp.Active).First();
                b.SetFocusTo("ParamGrid.Inp_ScanTime[1]");
                Sys.BackgndBrowser.ComponentProperty["Inl_Inputbox.Value"] = szText;
                b.ProcessKeyInFinish();
            }));
            var cfg = new Calleno.OpenCNC.CallenoRemoteInterfaceStruct.TComPortConfig();
            try
            {
                // 20000 is refused: the field keeps 10.
                edit("20000");
                Assert.AreEqual("10", TestApp.Prop("ParamGrid.Inp_ScanTime[1].Value"));
                // 25 is taken with no message, yet the controller's COM port config still reads
                // 10, so an edit only changes the screen until DoSaveComPortParam writes it.
                Assert.That(edit("25"), Is.Empty);
                CallenoRemoteInterfaceAPI.ReadComPortConfig(1, ref cfg);
                Assert.AreEqual(10, cfg.nScanTime);
                Assert.That(TestApp.Answering(() => TestApp.Act("DoSaveComPortParam"), DialogResult.Yes, m_szDir), Has.Some.Contains("saved"));
                CallenoRemoteInterfaceAPI.ReadComPortConfig(1, ref cfg);
                Assert.AreEqual(25, cfg.nScanTime);
            }
            finally
            {
                // Puts 10 back and saves it, so other tests see the shipped scan time whether or
                // not the asserts above passed.
                edit("10");
                TestApp.Answering(() => TestApp.Act("DoSaveComPortParam"));
            }
        }

        [Test]
        public void SriDeviceParamShowsTheModulesOfAStation()
        {
            // SYSTEM on the main keys' third page, its SRI PARAM on its third, then DEVICES of the focused port.
            TestApp.Keys(Keys.F6, Keys.F6, Keys.F4, Keys.F6, Keys.F6, Keys.F1);
            // Focuses the device-info button of the first port, which F2 then opens as the device
            // parameter screen.
            TestApp.Ui(() => TestApp.Browsers(TestApp.Active).First().SetFocusTo("ParamGrid.Btn_DeviceInfo[1]"));
            TestApp.Key(Keys.F2);
            Assert.That(TestApp.Active, Is.TypeOf<Scr_SRIDeviceParam>());
            // The first module of the station is a SRIDI016 and the second a SRIDO016, whose write
            // area starts at 200.
            Assert.AreEqual("SRIDI016", TestApp.Prop("InstallGrid.Lbl_ModuleType[1].Caption"));
            Assert.AreEqual("SRIDO016", TestApp.Prop("ParamGrid.Lbl_ModuleType[2].Caption"));
            Assert.AreEqual("200", TestApp.Prop("ParamGrid.Inp_WriteStartAddress[2].Value"));
        }

        /// <summary>A saved station setting is kept over a restart (the controller reads its files at start, as after an
        /// install here); one only written to memory is not.</summary>
        [Test]
        public void SriKeepsTheSavedStationSettingOverARestart()
        {
            // setting and install are the two outputs that ReadStationInfo fills for station 1 of
            // port 1.
            var setting = new Calleno.OpenCNC.CallenoRemoteInterfaceStruct.TStationInfo();
            var install = setting;
            // Sets the read R value of module 1 of station 1 on port 1, then saves the device
            // parameters, answering Yes and expecting szAnswer among the messages.
            Action<int, string> save = (nRead, szAnswer) =>
            {
                TestApp.Ui(() => Calleno.MMICommon.CallenoRemoteInterface.SRI.SetModuleReadRValue(1, 1, 1, nRead));
                Assert.That(TestApp.Answering(() => TestApp.Act("DoSaveDeviceParam"), DialogResult.Yes), Has.Some.Contains(szAnswer));
            };
            TestApp.Act("DoShowCOM1DeviceInfo");
            try
            {
                // 110 is saved to the files; 120 then goes only to the station in memory through
                // WriteStationSetting, with no save.
                save(110, "saved");
                TestApp.Ui(() => { Calleno.MMICommon.CallenoRemoteInterface.SRI.SetModuleReadRValue(1, 1, 1, 120); Calleno.MMICommon.CallenoRemoteInterface.SRI.WriteStationSetting(1, 1); });
                // After the wait and a reload of the controller's files, as a restart does, the
                // station must read 110 again: the unsaved 120 is lost.
                MMI_Thread.Sleep(500);
                TestApp.ReadControllerFiles();
                CallenoRemoteInterfaceAPI.ReadStationInfo(1, 1, ref setting, ref install);
                Assert.AreEqual(110, setting.moduleInfoArray[0].nRValue_Read);
            }
            finally { save(100, "saved"); }
        }

        [Test]
        public void SriFirmwareUpdateChecksTheFileOfTheTickedModuleTypeAndAsksForTheRestart()
        {
            // The controller's firmware file of the module type; its header names the type (characters 16 to 23).
            string szFw = @"\DiskC\OpenCnc\Firmware\SRIDI016.bin";
            // The shipped file is kept in memory so the finally block can always write it back
            // over the fake one.
            byte[] shipped = File.ReadAllBytes(szFw);
            // Runs the module update with 1500 passed to Act and answers OK, returning the
            // messages shown.
            Func<List<string>> update = () => TestApp.Answering(() => TestApp.Act("DoUpdateModuleFirmware", 1500), DialogResult.OK);
            TestApp.Act("DoShowCOM1DeviceInfo");
            TestApp.Act("DoUpdateFirmware");
            try
            {
                // Nothing is ticked yet, so the update stops with its message before any file is
                // read.
                Assert.That(TestApp.Answering(() => TestApp.Act("DoUpdateModuleFirmware")), Has.Some.Contains("No module is ticked"));
                TestApp.Act("DoSelectModule");
                // A fake file whose header has "SRIDO016" at characters 16 to 23 ("SRI FIRMWARE"
                // plus four spaces fills the first 16); that differs from the SRIDI016 the file
                // name and the ticked module stand for, so the update is refused.
                File.WriteAllText(szFw, "SRI FIRMWARE    SRIDO0161.0.0   " + new string('-', 64));
                Assert.That(update(), Has.Some.Contains("for another module type"));
                File.WriteAllBytes(szFw, shipped);
                // With the shipped bytes back the type matches and the update runs.
                Assert.That(update(), Has.Some.Contains("The firmware is updated"));
            }
            finally
            {
                File.WriteAllBytes(szFw, shipped);
                TestApp.Act("DoExitFirmwareUpdate");
            }
        }

        [Test]
        public void DeviceManagerWritesADriverPackageIntoTheMatchingModule()
        {
            // A driver package: the configuration names it CallenoDriver_Single_Drive, gives the
            // module version 1.0.5 and two units, dsp.bin under key DSP and fpga.bin under key
            // FPGA, each entry written as its UTF-8 bytes. The using block closes the zip before
            // the screen reads it.
            string szZip = Path.Combine(m_szDir, "CallenoDriver_Single_Drive.zip");
            using (ZipOutputStream z = new ZipOutputStream(File.Create(szZip)))
                foreach (var f in new Dictionary<string, string> {
                    { "OpenInstallerConfigurationFile.xml", "<OpenInstaller><Install name=\"CallenoDriver_Single_Drive\"/><Module version=\"1.0.5\"><Unit filename=\"dsp.bin\" version=\"1.0.5\" key=\"DSP\"/><Unit filename=\"fpga.bin\" version=\"1.0.3\" key=\"FPGA\"/></Module></OpenInstaller>" },
                    { "dsp.bin", "D" }, { "fpga.bin", "F" } })
                {
                    z.PutNextEntry(new ZipEntry(f.Key));
                    byte[] b = System.Text.Encoding.UTF8.GetBytes(f.Value);
                    z.Write(b, 0, b.Length);
                }
            // Keeps the controller state in slot 6 so the finally block can put it back after the
            // test sets NOT_READY.
            int nStatus = TestApp.Ui(() => Cnc.State[6]);
            TestApp.Act("ShowDeviceManager");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_DeviceManager>());
            // Two devices are shown: the second button ends in "2" and a third is hidden.
            StringAssert.EndsWith("2", TestApp.Prop("btn_Device2.Caption"));
            Assert.AreEqual("False", TestApp.Prop("btn_Device3.Visible"));
            // The focus goes to device 2 and then to device 1, after which device 1's firmware
            // label reads 1.0.1, the version before the write.
            TestApp.Ui(() => { var b = TestApp.Browsers(TestApp.Active).First(); b.SetFocusTo("btn_Device2"); b.SetFocusTo("btn_Device1"); });
            Assert.AreEqual("1.0.1", TestApp.Prop("lbl_0X0000_FirmVer.Caption"));
            try
            {
                // While the controller is not in NOT_READY the package is refused with a request
                // to set it so.
                List<string> p = TestApp.Answering(() => TestApp.Act("SelectDeviceInstallPackage"), DialogResult.OK, m_szDir, "CallenoDriver_Single_Drive.zip");
                Assert.That(p, Has.Some.Contains("Set the controller to not-ready"));
                TestApp.Ui(() => Cnc.State[6] = (int)Cnc.ECncStatus.NOT_READY);
                // In NOT_READY the same package is written; the messages name module type 1 and
                // version 1.0.5.
                p = TestApp.Answering(() => TestApp.Act("SelectDeviceInstallPackage"), DialogResult.OK, m_szDir, "CallenoDriver_Single_Drive.zip");
                Assert.That(p, Has.Some.Contains("Module type 1 v.1.0.5"));
                Assert.That(p, Has.Some.Contains("The driver firmware is written."));
                // The module then reports version 1.0.5, which the assertion expects as 0x1005,
                // one hex digit for each of its parts.
                Assert.AreEqual(0x1005, Cnc.DriverDevice.GetModuleInfo(1, 0).nVer);
            }
            finally
            {
                TestApp.Ui(() => Cnc.State[6] = nStatus);
            }
        }

        [Test]
        public void ExportCopiesTheTickedSystemFilesToTheChosenFolder()
        {
            TestApp.Act("DoSysFileExportSelect");
            Assert.That(TestApp.Active.GetType().Name, Is.EqualTo("Scr_ExportItem"));
            // Ticks the parameter and resource string boxes on the first OCBrowser of the active
            // screen; only ticked groups are exported.
            TestApp.Ui(() => Sys.ScreenManager.ActiveScreen.Controls.OfType<Calleno.OpenCNC.Forms.OCBrowser>().First().set_ComponentProperty("ExportGroup.Cbx_Parameter.Select", "True"));
            TestApp.Ui(() => Sys.ScreenManager.ActiveScreen.Controls.OfType<Calleno.OpenCNC.Forms.OCBrowser>().First().set_ComponentProperty("ExportGroup.Cbx_ResString.Select", "True"));
            // The answered dialog chooses m_szDir as the export folder.
            TestApp.Answering(() => TestApp.Act("DoSelectESysFileLoc"), DialogResult.Yes, m_szDir);
            Assert.That(TestApp.Answering(() => TestApp.Act("DoExportSysFile"), DialogResult.Yes, m_szDir), Has.Some.Contains("exported"));
            // The exported param.dat must equal the controller's own byte for byte, and a resource
            // string file must be there too.
            Assert.AreEqual(File.ReadAllText(Paths.CncDir.Param + "\\param.dat"), File.ReadAllText(Path.Combine(m_szDir, "param.dat")));
            Assert.That(File.Exists(Path.Combine(m_szDir, "String_CncOps_ENG.str")), Is.True, "the resource strings");
        }

        [Test]
        public void InstallSoftwareRefusesAFileThatIsNotAPackageAndHandsAPackageToTheInstallerAndAsksForTheRestart()
        {
            // A file named like a package but holding text, so the check refuses it as not a
            // software package.
            File.WriteAllText(Path.Combine(m_szDir, "package_1234abcd.zip"), "not a zip");
            // The platform attribute is built from the running OS major version, so the package
            // names the platform the test runs on.
            string szPkg = Package(m_szDir, "<Install name=\"CALLENO CNC Software\" cpu=\"X86\" version=\"Mill 2.0\" platform=\"WINDOWSCE_" + Environment.OSVersion.Version.Major + "\" model=\"21.\"/>");
            string szName = Path.GetFileName(szPkg);
            // From OS major 6 up the install queues its command in the registry value Launch50,
            // below that in AutoRun.xml beside the OpenInstaller assembly. szLaunch keeps the
            // registry value for the finally block.
            bool bReg = Environment.OSVersion.Version.Major >= 6;
            string szLaunch = bReg ? (string)Init().GetValue("Launch50") : null;
            string szAutoRun = Path.Combine(Path.GetDirectoryName(typeof(MI.OpenInstaller.AutoRunSetting).Assembly.Location), "AutoRun.xml");
            try
            {
                // Clears a package selection a former test may have left in FileDialogBox, so this
                // run chooses its file afresh.
                FileDialogBox.SelectPkg = null;
                List<string> p = TestApp.Answering(() => TestApp.Act("DoInstallSoftware"), DialogResult.Yes, m_szDir, "package_1234abcd.zip");
                Assert.That(p, Has.Some.Contains("not a software package"));
                p = TestApp.Answering(() => TestApp.Act("DoInstallSoftware"), DialogResult.Yes, m_szDir, szName);
                Assert.That(p, Has.Some.Contains("Version: Mill 2.0"));
                Assert.That(p, Has.Some.Contains("Restart"));
                // The package is copied to \DiskC unchanged and a copy is kept under
                // SoftwareBackup\temp.
                Assert.AreEqual(File.ReadAllBytes(szPkg), File.ReadAllBytes(@"\DiskC\" + szName));
                Assert.IsTrue(File.Exists(@"\DiskC\SoftwareBackup\temp\" + szName));
                // Reads the queued launch command from the registry, or, below OS major 6, joins
                // FileName and CommandLine of each AutoRun.xml entry into one string.
                string szRun = bReg ? (string)Init().GetValue("Launch50") : string.Join(" ", XDocument.Load(szAutoRun).Root.Elements().Select(e => (string)e.Attribute("FileName") + " " + (string)e.Attribute("CommandLine")));
                StringAssert.Contains(@"OpenInstaller.exe ""\DiskC\" + szName + @"""", szRun);
                // The install key is disabled once a package is queued; EnableInstallKeys in the
                // finally block turns it on for later tests.
                Assert.IsFalse(TestApp.Ui(() => Fenu().Button["InstallSoftware"].Enabled));
            }
            finally
            {
                // Puts back the old Launch50 value, or deletes AutoRun.xml.
                if (bReg) using (var k = Init()) k.SetValue("Launch50", szLaunch); else File.Delete(szAutoRun);
                File.Delete(@"\DiskC\" + szName);
                File.Delete(@"\DiskC\SoftwareBackup\temp\" + szName);
                TestApp.EnableInstallKeys();
            }
        }

        /// <summary>With the PC-client link up the package goes to the remote unit too: the install there ends with its
        /// message, the program going on, and the unit has taken the package it was sent and queued it for its restart.</summary>
        [Test]
        public void InstallSoftwareOverThePcClientLinkEndsWithItsMessageAndQueuesThePackageOnTheRemoteUnit()
        {
            string szPkg = Package(m_szDir, "<Install name=\"CALLENO CNC Software\" cpu=\"X86\" version=\"Mill 2.0\" platform=\"WINDOWSCE_" + Environment.OSVersion.Version.Major + "\" model=\"21.\"/>");
            // Launch50 is read here without a version check, so this test expects the registry
            // launch list.
            string szName = Path.GetFileName(szPkg), szLaunch = (string)Init().GetValue("Launch50");
            string szAutoRun = Path.Combine(Path.GetDirectoryName(typeof(MI.OpenInstaller.AutoRunSetting).Assembly.Location), "AutoRun.xml");
            // Starts the PC-client link, so the install sends the package to the remote unit as
            // well.
            TestApp.Ui(() => TCPErrorEvents.InitDipole());
            try
            {
                FileDialogBox.SelectPkg = null;
                // The final false goes to Answering along with the folder and the package name.
                List<string> p = TestApp.Answering(() => TestApp.Act("DoInstallSoftware"), DialogResult.Yes, m_szDir, szName, false);
                Assert.That(p, Has.Some.Contains("remote unit too"));
                // One restart request from the local install and one from the remote unit's.
                Assert.AreEqual(2, p.Count(s => s.Contains("Restart the controller")));
                // No package is left under \DiskC\ServerTmp, so the remote unit has taken what it
                // was sent.
                Assert.IsFalse(File.Exists(@"\DiskC\ServerTmp\Software." + szName));
                Assert.AreEqual(File.ReadAllBytes(szPkg), File.ReadAllBytes(@"\DiskC\" + szName));
                StringAssert.Contains(@"OpenInstaller.exe ""\DiskC\" + szName + @"""", (string)Init().GetValue("Launch50"));
            }
            finally
            {
                // Clears the private static m_szHost of OcApiTCP, which takes down the link for
                // the tests that follow.
                typeof(OcApiTCP).GetField("m_szHost", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                using (var k = Init()) k.SetValue("Launch50", szLaunch);
                if (Environment.OSVersion.Version.Major < 6) File.Delete(szAutoRun);
                File.Delete(@"\DiskC\" + szName);
                File.Delete(@"\DiskC\SoftwareBackup\temp\" + szName);
                TestApp.EnableInstallKeys();
            }
        }

        /// <summary>The CE image's launch list (HKLM\Init), where an install queues its package.</summary>
        static Microsoft.Win32.RegistryKey Init() { return Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Init", true); }



        /// <summary>
        /// Finds the function-key bar by walking every control of the first open form, depth first.
        /// all is declared null before it is assigned so that the lambda can call itself on each
        /// child; First throws if no OCFenuBar is found.
        /// </summary>
        static Calleno.OpenCNC.Forms.OCFenuBar Fenu()
        {
            Func<Control, IEnumerable<Control>> all = null;
            all = c => new[] { c }.Concat(c.Controls.Cast<Control>().SelectMany(all));
            return all(Application.OpenForms[0]).OfType<Calleno.OpenCNC.Forms.OCFenuBar>().First();
        }

        /// <summary>A package zip with the given installer configuration, named package_CRC.zip as the CRC check asks.</summary>
        static string Package(string szDir, string szConfig, string szPrefix = "package_")
        {
            // The zip is written to a temporary name first because its final name depends on the
            // CRC of its own finished bytes.
            string szTmp = Path.Combine(szDir, "pkg.tmp");
            // The zip holds one entry, the installer configuration as UTF-8.
            using (ZipOutputStream z = new ZipOutputStream(File.Create(szTmp)))
            {
                z.PutNextEntry(new ZipEntry("OpenInstallerConfigurationFile.xml"));
                byte[] b = System.Text.Encoding.UTF8.GetBytes(szConfig);
                z.Write(b, 0, b.Length);
            }
            // The using block above has closed the zip, so the CRC covers the whole file. The
            // value is written as eight lower-case hex digits, so a CRC of 0x1a2b3c4d gives
            // package_1a2b3c4d.zip.
            ICSharpCode.SharpZipLib.Checksum.Crc32 crc = new ICSharpCode.SharpZipLib.Checksum.Crc32();
            crc.Update(File.ReadAllBytes(szTmp));
            string szPkg = Path.Combine(szDir, szPrefix + crc.Value.ToString("x8") + ".zip");
            File.Move(szTmp, szPkg);
            return szPkg;
        }

        [Test]
        public void InstallImageRefusesAFileThatIsNotAnImageAndPutsAnImageInPlaceForTheRestart()
        {
            // Text in NK.bin is refused as an image, and no Reboot.img flag is set.
            File.WriteAllText(Path.Combine(m_szDir, "NK.bin"), "not an image");
            List<string> p = TestApp.Answering(() => TestApp.Act("DoInstallImage"), DialogResult.OK, m_szDir, "NK.bin");
            Assert.That(p, Has.Some.Contains("not a supported image"));
            Assert.IsFalse(File.Exists(@"\DiskC\Reboot.img"));

            // The settings' main board is an x86 one, whose image the code copies to \DiskC\NK.bin itself.
            File.WriteAllText(Path.Combine(m_szDir, "RD_Image.bin"), "image");
            string szLaunch = (string)Init().GetValue("Launch50");
            // Lists the packages already on \DiskC so the finally block deletes only the ones this
            // test adds.
            string[] pkgs = Directory.GetFiles(@"\DiskC", "package_*.zip");
            try
            {
                // The first dialog gets the folder and RD_Image.bin through FileDialogBox and is
                // closed with OK; the next two are answered "OK" and "Yes".
                TestApp.AnsweringInTurn(() => TestApp.Act("DoInstallImage", 0),
                    (Action<Form>)(f => { FileDialogBox.SelectedDirPath = m_szDir; FileDialogBox.SelectedFileName = "RD_Image.bin"; f.DialogResult = DialogResult.OK; }), "OK", "Yes");
                // The image is copied to \DiskC\NK.bin, the Reboot.img flag is set and a frmReboot
                // form is open.
                Assert.AreEqual("image", File.ReadAllText(@"\DiskC\NK.bin"));
                Assert.IsTrue(File.Exists(@"\DiskC\Reboot.img"));
                Assert.IsTrue(TestApp.Ui(() => Application.OpenForms.Cast<Form>().Any(f => f.GetType().Name == "frmReboot")));
            }
            finally
            {
                using (var k = Init()) k.SetValue("Launch50", szLaunch);
                // Deletes the new packages, NK.bin and the flag, then closes each open frmReboot.
                foreach (string f in Directory.GetFiles(@"\DiskC", "package_*.zip").Except(pkgs).Concat(new[] { @"\DiskC\NK.bin", @"\DiskC\Reboot.img" })) File.Delete(f);
                TestApp.Ui(() => { foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "frmReboot").ToList()) f.Close(); });
                TestApp.EnableInstallKeys();
            }
        }

        [Test]
        public void SystemFileImportAsksForFilesFirstAndBuildsAnInstallPackageOfTheChosenFiles()
        {
            // A second file, readme.txt, must stay out of the package.
            File.WriteAllText(Path.Combine(m_szDir, "param.dat"), "NEWPARAM");   // the controller's name; the list asks for "Param.dat"
            File.WriteAllText(Path.Combine(m_szDir, "readme.txt"), "not offered");
            string szLaunch = (string)Init().GetValue("Launch50");
            TestApp.Act("DoShowSysFileTips");
            Assert.That(TestApp.Active.GetType().Name, Is.EqualTo("Scr_SysFileMgr"));
            TestApp.Act("DoSysFileImport");
            // Points the file source of the import screen, reached through its private
            // m_scrFileI_E, at m_szDir; the sleep gives the list time to fill.
            TestApp.Ui(() => { object ie = Field(TestApp.Active, "m_scrFileI_E"); ((Calleno.MMICommon.OBControl.OBFileList)Field(ie, "m_FileSrc")).DirPath = m_szDir; });
            MMI_Thread.Sleep(1000);
            // With nothing selected the query stops with its message; after select all it shows
            // none and names param.dat in the second row.
            Assert.That(TestApp.Answering(() => TestApp.Act("DoQueryImportTips")), Has.Some.Contains("No file is selected"));
            TestApp.Act("DoI_E_SelectAll");
            Assert.That(TestApp.Answering(() => TestApp.Act("DoQueryImportTips")), Is.Empty, "param.dat is listed and chosen");
            Assert.AreEqual("param.dat", TestApp.Prop("Lab_SecondRow.Caption"));
            string szPkg = null;
            try
            {
                // before lists the packages already on \DiskC, so the one the import builds is the
                // only new name.
                string[] pkgs = null, before = Directory.GetFiles(@"\DiskC", "package_*.zip");
                // The import runs through ProcessOld. When its dialog opens, the handler takes the
                // new package, copies it to pkg.zip in m_szDir for the checks below and closes the
                // dialog with OK; the final message must say the files are imported and ask for a
                // restart.
                StringAssert.Contains("imported; restart", TestApp.AnsweringInTurn(() => Sys.ActionCenter.ProcessOld(null, new Calleno.OpenCNC.Forms.ActionEventArgs("DoImportSysFile")),
                    (Action<Form>)(f => { pkgs = Directory.GetFiles(@"\DiskC", "package_*.zip").Except(before).ToArray(); File.Copy(pkgs[0], Path.Combine(m_szDir, "pkg.zip")); f.DialogResult = DialogResult.OK; })));
                Assert.That(pkgs, Has.Length.EqualTo(1));
                szPkg = pkgs[0];
                // The new package is queued in Launch50.
                StringAssert.Contains(@"\DiskC\" + Path.GetFileName(szPkg), (string)Init().GetValue("Launch50"));
                using (ZipFile z = new ZipFile(Path.Combine(m_szDir, "pkg.zip")))
                {
                    // The package holds just two entries: param.dat with the test's content and
                    // the installer configuration. readme.txt is not in it.
                    ZipEntry e = z.Cast<ZipEntry>().Single(x => x.Name.EndsWith("param.dat"));
                    Assert.AreEqual("NEWPARAM", new StreamReader(z.GetInputStream(e)).ReadToEnd());
                    Assert.IsNotNull(z.GetEntry("OpenInstallerConfigurationFile.xml"));
                    Assert.AreEqual(2, z.Count);
                }
            }
            finally
            {
                using (var k = Init()) k.SetValue("Launch50", szLaunch);
                if (szPkg != null) File.Delete(szPkg);
                TestApp.EnableInstallKeys();
            }
        }

        /// <summary>A part of a screen, e.g. the file list whose folder the device list sets.</summary>
        static object Field(object o, string szName) { return o.GetType().GetField(szName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o); }

        [Test]
        public void MacroFilesAreCopiedInAndOut()
        {
            // The macro must come in to the controller's macro folder, then go back out to szOut,
            // which is emptied of nothing but made first.
            string szMacro = Paths.CncDir.Macro + "\\S7MACRO.nc", szOut = Path.Combine(m_szDir, "out");
            Directory.CreateDirectory(szOut);
            File.WriteAllText(Path.Combine(m_szDir, "S7MACRO.nc"), "G65 P9001");
            Func<string, Calleno.MMICommon.OBControl.OBFileList> list = szField => (Calleno.MMICommon.OBControl.OBFileList)Field(TestApp.Active, szField);
            try
            {
                TestApp.Act("ShowImportMacro");
                Assert.That(TestApp.Active.GetType().Name, Is.EqualTo("Scr_MacroMgr"));
                StringAssert.Contains("macro", TestApp.Prop("Lab_Title.Caption"));
                // Points the source list at m_szDir; as in the import test, a sleep lets it load
                // before select all.
                TestApp.Ui(() => list("m_FileSrc").DirPath = m_szDir);
                MMI_Thread.Sleep(500);
                Assert.That(TestApp.Answering(() => TestApp.Act("DoImportMacro")), Has.Some.Contains("No file is selected"));
                TestApp.Act("DoImportExportSelectAll");
                Assert.That(TestApp.Answering(() => TestApp.Act("DoImportMacro")), Has.Some.Contains("Macro files imported."));
                Assert.AreEqual("G65 P9001", File.ReadAllText(szMacro));

                TestApp.Act("ShowExportMacro");
                // The export screen takes its target from m_FileDes, the destination list.
                TestApp.Ui(() => list("m_FileDes").DirPath = szOut);
                MMI_Thread.Sleep(500);
                TestApp.Act("DoImportExportSelectAll");
                Assert.That(TestApp.Answering(() => TestApp.Act("DoExportMacro")), Has.Some.Contains("Macro files exported."));
                Assert.AreEqual("G65 P9001", File.ReadAllText(Path.Combine(szOut, "S7MACRO.nc")));
            }
            finally
            {
                File.Delete(szMacro);
            }
        }

        [Test]
        public void DeleteMacroDeletesTheTickedMacroFile()
        {
            // A macro file with no extension, placed in the macro folder and created if absent.
            string szMacro = Paths.CncDir.Macro + "\\S7DEL";
            Directory.CreateDirectory(Paths.CncDir.Macro);
            File.WriteAllText(szMacro, "M99");
            TestApp.Ui(() => Sys.ActionCenter.ChangeFenu("MacroManager"));
            TestApp.Key(Keys.F1);   // DELETE MACRO
            Assert.AreEqual("MacroDelete", TestApp.Fenu);
            // Puts the focus on S7DEL in the macro list so that DEL SELECT ticks that file.
            TestApp.Ui(() => ((Calleno.MMICommon.OBControl.OBFileList)Field(TestApp.Active, "m_OBFileList")).SetFocus("S7DEL"));
            TestApp.Key(Keys.F1);   // DEL SELECT
            TestApp.Answering(() => TestApp.Key(Keys.F4), DialogResult.Yes);   // DEL CHECKED
            Assert.IsFalse(File.Exists(szMacro));
        }

        [Test]
        public void StartUpRemovesLeftoversAndAsksForTheRestartAfterAnUpgrade()
        {
            // Leftovers of an earlier install on \DiskC and \DiskA, whose folders are made first
            // if absent.
            string[] leftovers = { @"\DiskC\SB\SB.zip", @"\DiskA\SB\SB.zip", @"\DiskA\x_SB_CRC.zip" };
            foreach (string f in leftovers) { Directory.CreateDirectory(Path.GetDirectoryName(f)); File.WriteAllText(f, "old"); }
            // An empty Reboot.img is enough to count as the upgrade flag.
            File.WriteAllText(@"\DiskC\Reboot.img", "");
            TestApp.Ui(() => Calleno.MMICommon.Install_Backup.SB.CheckAndRemoveRedundantFile());
            Assert.That(leftovers.Where(File.Exists), Is.Empty);
            // CheckFlagAndReboot asks for the restart and removes the flag, so the request is made
            // once.
            Assert.That(TestApp.Answering(() => TestApp.Ui(() => Calleno.MMICommon.Install_Backup.Upgrade.CheckFlagAndReboot())), Has.Some.Contains("restart"));
            Assert.IsFalse(File.Exists(@"\DiskC\Reboot.img"));
        }
    }
}
