using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Threading;
using ICSharpCode.SharpZipLib.Zip;
using NUnit.Framework;

namespace MMICommon.Tests
{
    /// <summary>System screens: remote I/O, device manager, export and import of system files, install.</summary>
    [TestFixture]
    public class SystemFileTests
    {
        string m_szDir;

        [SetUp]
        public void SetUp()
        {
            TestApp.Start();
            TestApp.Home();
            m_szDir = Path.Combine(Path.GetTempPath(), "s7_" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(m_szDir);
        }

        [TearDown]
        public void TearDown()
        {
            TestApp.Home();
            Directory.Delete(m_szDir, true);
        }

        [Test]
        public void SriDiagnosticShowsTheStationsAndRefusesAPortTheInterfaceLacks()
        {
            TestApp.Act("DoShowSriDiagnostic");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_SRIDiagnostic>());
            Assert.AreEqual("1", TestApp.Prop("StatusGrid.Lab_DeviceNo[1].Caption"));
            Assert.AreEqual("COM 1", TestApp.Prop("Lbl_ComPortTitle.Caption"));

            List<string> p = TestApp.Answering(() => TestApp.Act("DoShowSriCom3State"), DialogResult.Yes, m_szDir);
            Assert.That(p, Has.Some.Contains("not supported"));
            Assert.AreEqual("COM 1", TestApp.Prop("Lbl_ComPortTitle.Caption"));
        }

        [Test]
        public void SriComParamShowsThePortSettingsAndSavesThem()
        {
            TestApp.Act("DoShowSRIParam");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_SRIComParam>());
            Assert.AreEqual("10", TestApp.Prop("ParamGrid.Inp_ScanTime[1].Value"));
            Assert.AreEqual("1", TestApp.Prop("ParamGrid.LsInp_EnableDisable[1].Value"));
            Assert.AreEqual("0", TestApp.Prop("ParamGrid.LsInp_EnableDisable[2].Value"));
            Assert.That(TestApp.Answering(() => TestApp.Act("DoSaveComPortParam"), DialogResult.Yes, m_szDir), Has.Some.Contains("saved"));
        }

        [Test]
        public void SriDeviceParamShowsTheModulesOfAStation()
        {
            TestApp.Act("DoShowCOM1DeviceInfo");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_SRIDeviceParam>());
            Assert.AreEqual("SRIDI016", TestApp.Prop("InstallGrid.Lbl_ModuleType[1].Caption"));
            Assert.AreEqual("SRIDO016", TestApp.Prop("ParamGrid.Lbl_ModuleType[2].Caption"));
            Assert.AreEqual("200", TestApp.Prop("ParamGrid.Inp_WriteStartAddress[2].Value"));
        }

        [Test]
        public void DeviceManagerListsTheDriveStations()
        {
            TestApp.Act("ShowDeviceManager");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_DeviceManager>());
            StringAssert.EndsWith("1", TestApp.Prop("btn_Device1.Caption"));
            StringAssert.EndsWith("2", TestApp.Prop("btn_Device2.Caption"));
            Assert.AreEqual("False", TestApp.Prop("btn_Device3.Visible"));
        }

        [Test]
        public void ExportCopiesTheTickedSystemFilesToTheChosenFolder()
        {
            File.WriteAllText(Paths.CncDir.Param + "\\param.dat", "P");
            TestApp.Act("DoSysFileExportSelect");
            Assert.That(TestApp.Active.GetType().Name, Is.EqualTo("Scr_ExportItem"));
            TestApp.Ui(() => Sys.ScreenManager.ActiveScreen.Controls.OfType<Calleno.OpenCNC.Forms.OCBrowser>().First().set_ComponentProperty("ExportGroup.Cbx_Parameter.Select", "True"));
            TestApp.Answering(() => TestApp.Act("DoSelectESysFileLoc"), DialogResult.Yes, m_szDir);
            Assert.That(TestApp.Answering(() => TestApp.Act("DoExportSysFile"), DialogResult.Yes, m_szDir), Has.Some.Contains("exported"));
            Assert.AreEqual("P", File.ReadAllText(Path.Combine(m_szDir, "param.dat")));
        }

        [Test]
        public void InstallSoftwareRefusesAFileThatIsNotAPackage()
        {
            File.WriteAllText(Path.Combine(m_szDir, "package_1234abcd.zip"), "not a zip");
            FileDialogBox.SelectPkg = null;
            List<string> p = TestApp.Answering(() => TestApp.Act("DoInstallSoftware"), DialogResult.Yes, m_szDir, "package_1234abcd.zip");
            Assert.That(p, Has.Some.Contains("not a software package"));
        }

        [Test]
        public void InstallImageRefusesAFileThatIsNotAnImage()
        {
            File.WriteAllText(Path.Combine(m_szDir, "NK.bin"), "not an image");
            List<string> p = TestApp.Answering(() => TestApp.Act("DoInstallImage"), DialogResult.OK, m_szDir, "NK.bin");
            Assert.That(p, Has.Some.Contains("not a supported image"));
            Assert.IsFalse(File.Exists(@"\DiskC\Reboot.img"));
        }

        [Test]
        public void MacroImportShowsTheDeviceAndFileLists()
        {
            TestApp.Act("ShowImportMacro");
            Assert.That(TestApp.Active.GetType().Name, Is.EqualTo("Scr_MacroMgr"));
            StringAssert.Contains("macro", TestApp.Prop("Lab_Title.Caption"));
        }

        [Test]
        public void SystemFileImportAsksForFilesFirst()
        {
            TestApp.Act("DoShowSysFileTips");
            Assert.That(TestApp.Active.GetType().Name, Is.EqualTo("Scr_SysFileMgr"));
            TestApp.Act("DoSysFileImport");
            Assert.That(TestApp.Answering(() => TestApp.Act("DoQueryImportTips"), DialogResult.Yes, m_szDir), Has.Some.Contains("No file is selected"));
        }
    }
}
