using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC.Threading;
using NUnit.Framework;
using Control = System.Windows.Forms.Control;

namespace MMICommon.Tests
{
    /// <summary>Alarm, diagnosis, ladder, operator log and information screens (issue 12).</summary>
    [TestFixture]
    public class AlarmDiagTests : AppFixture
    {
        static readonly string s_Dir = Path.Combine(Path.GetTempPath(), "alarmdiag_tests");

        [SetUp]
        public void Begin() { Directory.CreateDirectory(s_Dir); }

        [TearDown]
        public void End()
        {
            TestApp.Ui(() => { Cnc.PLC.ABit[7] = 0; });
            MMI_Thread.Sleep(300);
            if (TestApp.Active is Scr_PopupAlarm) TestApp.Act("ExitMessageBox");
        }

        static string ListText() { return TestApp.Ui(() => TestApp.Texts(Sys.ScreenManager.ActiveScreen)); }

        /// <summary>Types szText on the input line for input szComp and ends the typing, as the operator does.</summary>
        static string Edit(string szComp, string szText, params object[] answers)
        {
            TestApp.Ui(() =>
            {
                OCBrowser b = TestApp.Browsers(Sys.ScreenManager.ActiveScreen).First(x => x.get_ComponentProperty(szComp + ".Name") != "");
                b.SetFocusTo(szComp);
                Sys.BackgndBrowser.ComponentProperty["Inl_Inputbox.Value"] = szText;
            });
            Form main = TestApp.Ui(() => Application.OpenForms[0]);
            string szShown = "";
            IAsyncResult r = main.BeginInvoke(new Action(() =>
                TestApp.Browsers(Sys.ScreenManager.ActiveScreen).First(x => x.get_ComponentProperty(szComp + ".Name") != "").ProcessKeyInFinish()));
            for (int i = 0; i < 20 && !r.IsCompleted; i++)
            {
                MMI_Thread.Sleep(100);
                Form box = TestApp.Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible));
                if (box != null) TestApp.Ui(() => { szShown += TestApp.Texts(box); box.DialogResult = DialogResult.OK; });
            }
            main.EndInvoke(r);
            MMI_Thread.Sleep(300);
            return szShown;
        }

        static Action<Form> SaveTo(string szDir, string szName)
        {
            return f => { FileDialogBox.SelectedDirPath = szDir; FileDialogBox.SelectedFileName = szName; f.DialogResult = DialogResult.OK; };
        }

        [Test]
        public void AnAlarmBitPopsUpTheAlarmAndTheAlarmScreenListsAndSavesIt()
        {
            TestApp.Ui(() => { Cnc.PLC.ABit[7] = 0xFF; });
            MMI_Thread.Sleep(800);
            Assert.That(TestApp.Active, Is.TypeOf<Scr_PopupAlarm>());
            StringAssert.Contains(" 7 ", ListText());
            TestApp.Act("ExitMessageBox");

            TestApp.Act("ShowMenuAlarm");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_Alarm>());
            StringAssert.Contains("MLC", ListText());
            string szFile = Path.Combine(s_Dir, "Actalm.txt");
            File.Delete(szFile);
            StringAssert.Contains("Actalm.txt", TestApp.AnsweringInTurn(() => Sys.ActionCenter.ProcessOld(null, new ActionEventArgs("DoSaveAlarm")), SaveTo(s_Dir, "Actalm.txt"), "OK"));
            StringAssert.Contains(" 7 ", File.ReadAllText(szFile));

            TestApp.Ui(() => { Cnc.PLC.ABit[7] = 0; });
            MMI_Thread.Sleep(500);
            TestApp.Act("DoShowHistoryAlarm");
            StringAssert.Contains("MLC", ListText());
        }

        [Test]
        public void DiagnosisShowsBitsAndRegistersAndSetsAGlobalVariable()
        {
            TestApp.Act("ShowMenuDiagnostic");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_Diagnostic>());
            TestApp.Ui(() => { Cnc.PLC.IBit[3] = 0xFF; Cnc.PLC.RRegister[12] = 345; });
            MMI_Thread.Sleep(500);
            Assert.That(TestApp.Prop("BitsTable.Dis_Col4[1].Caption"), Is.EqualTo("FF"));
            TestApp.Act("DoShowPLC.Reg");
            Assert.That(TestApp.Prop("RegisterTable.lbl_Col3[2].Caption"), Is.EqualTo("345"));
            TestApp.Ui(() => { Cnc.PLC.IBit[3] = 0; Cnc.PLC.RRegister[12] = 0; });

            TestApp.Act("DoDisplayComVar");
            Assert.That(TestApp.Prop("GlobalDataTable.lbl_GrdFlowCol1[2].Caption"), Is.EqualTo("2"));
            Edit("GlobalDataTable.Inp_Col1[2]", "12.5");
            Assert.That(TestApp.Ui(() => Convert.ToDouble(Cnc.GlobalVar[2])), Is.EqualTo(12.5));
            Assert.That(Edit("GlobalDataTable.Inp_Col1[2]", "abc"), Is.Not.Empty, "no message for a wrong number");
            Assert.That(TestApp.Ui(() => Convert.ToDouble(Cnc.GlobalVar[2])), Is.EqualTo(12.5));
        }

        [Test]
        public void TheLadderEditorSavesTheEditedLadderFile()
        {
            TestApp.Act("DoShowLadder");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_Ladder>());
            TestApp.Act("DoSwitchLadderEditMode");
            TestApp.AnsweringInTurn(() => Sys.ActionCenter.ProcessOld(null, new ActionEventArgs("FireInsrtNormOpenContact")), (Action<Form>)(f =>
            {
                f.Controls.OfType<TextBox>().First().Text = "I5";
                f.DialogResult = DialogResult.OK;
            }));
            TestApp.Act("FireInsrtEmptyLine");
            string szLad = Path.Combine(Paths.Dir.Ladder.Replace('\\', '/'), "cnc.lad");
            TestApp.AnsweringInTurn(() => Sys.ActionCenter.ProcessOld(null, new ActionEventArgs("FireStoreLadderFile")), "OK", "Cancel");
            StringAssert.Contains("00 01 I5", File.ReadAllText(szLad));
            TestApp.Act("DoExitLadderEditMode");
        }

        [Test]
        public void TheOperatorLogShowsRecordsExportsThemAndRefusesABadSearch()
        {
            TestApp.Act("DoViewSystemInfo");
            TestApp.Act("DoDisplayLogData");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_OpLogData>());
            Assert.That(TestApp.Prop("LogDataTable.Dis_Col1[1].Caption"), Is.Not.Empty);

            StringAssert.Contains("Invalid", TestApp.AnsweringInTurn(() => Sys.ActionCenter.ProcessOld(null, new ActionEventArgs("FindOPLogIBit")), "X5", "OK"));

            TestApp.Ui(() => Cnc.OPLogFlush());
            File.Delete(Path.Combine(s_Dir, "OPLog.0"));
            StringAssert.Contains("exported", TestApp.AnsweringInTurn(() => Sys.ActionCenter.ProcessOld(null, new ActionEventArgs("ExportLogData")), SaveTo(s_Dir, ""), "OK"));
            Assert.That(new FileInfo(Path.Combine(s_Dir, "OPLog.0")).Length, Is.GreaterThan(0));
        }

        [Test]
        public void SystemInfoShowsTheControllerAndRefusesAWrongOptionKey()
        {
            TestApp.Act("DoViewSystemInfo");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_SystemInfo>());
            Assert.That(TestApp.Prop("Val_MachineType.Caption"), Is.EqualTo(TestApp.Ui(() => Cnc.OptionProtect.Machine)));
            string szStatus = TestApp.Prop("Val_OptionStatus.Caption");

            StringAssert.Contains("Wrong", TestApp.AnsweringInTurn(() => Sys.ActionCenter.ProcessOld(null, new ActionEventArgs("DoSetOption")), "1234-5678-9012", "OK"));
            Assert.That(TestApp.Prop("Val_OptionStatus.Caption"), Is.EqualTo(szStatus));
        }

        [Test]
        public void AboutShowsVersionsAndModel()
        {
            TestApp.Act("DoAbout");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_About>());
            Assert.That(TestApp.Prop("Lab_MMIVerValue.Caption"), Is.EqualTo(TestApp.Ui(() => Ver.Client())));
            Assert.That(TestApp.Prop("Lab_MachineTypeInfo.Caption"), Is.EqualTo(TestApp.Ui(() => Cnc.OptionProtect.Machine)));
            StringAssert.Contains(TestApp.Ui(() => Machine.GetModelAliasName()), TestApp.Prop("Lab_CNCModelInfo.Caption"));
        }

        [Test]
        public void DriveDiagnosisListsTheDriveValues()
        {
            TestApp.Act("DoShowDriverDiagnostic");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_DriverDiag>());
            Assert.That(TestApp.Prop("DriverDataGrid.Lab_DriverDataNo[1].Caption"), Is.EqualTo("1"));
            Assert.That(TestApp.Prop("DriverDataGrid.Lab_DriverData_1[1].Caption"), Is.EqualTo("0"));
        }

        [Test]
        public void IOMappingShowsTheDigitalTableAndSwitchesToAnalog()
        {
            TestApp.Act("DoShowIOMappingTable");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_IOMappingTable>());
            Assert.That(TestApp.Prop("Lab_StorageI.Caption"), Is.EqualTo("I"));
            TestApp.Act("SwitchIOTableMode");
            Assert.That(TestApp.Prop("Lab_StorageI.Caption"), Is.EqualTo("R"));
            TestApp.Act("SwitchIOTableMode");
        }

        [Test]
        public void TheServerLogWithoutItsFileSaysSoAndStays()
        {
            ScreenBase before = TestApp.Active;
            StringAssert.Contains("not found", TestApp.AnsweringInTurn(() => Sys.ActionCenter.ProcessOld(null, new ActionEventArgs("DoDipoleLog")), "OK"));
            Assert.That(TestApp.Active, Is.SameAs(before));
        }
    }
}
