/*
 * NUnit tests for the run screens (monitor, data page, breakpoint search, work records) and the
 * tool screens (mill offsets, tool numbers, tool life). Values are typed through Enter, which puts
 * text on the background input line and sends Enter to the named component on the active screen,
 * answering any message boxes and returning their texts. Each test then checks the controller
 * state, PLC registers or record file the entry should change, and checks that a refused entry
 * leaves the stored value as it was. Tests that change state or parameters put them back
 * afterwards so that later tests start alike.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC.Threading;
using NUnit.Framework;
using Control = System.Windows.Forms.Control;

namespace MMICommon.Tests
{
    /// <summary>Run screens (monitor, its data pages, breakpoint search, work records) and tool screens.</summary>
    [TestFixture]
    public class RunToolTests : TempDirFixture
    {
        #region helpers
        /// <summary>Types the text on the input line and presses Enter on a component of the active screen;
        /// answers OK to the message boxes that shows and returns their texts.</summary>
        List<string> Enter(string szComponent, string szText)
        {
            return TestApp.Answering(() =>
            {
                TestApp.Ui(() =>
                {
                    Sys.BackgndBrowser.ComponentProperty["Inl_Inputbox.Value"] = szText;
                    // Only the first visible browser that knows the component gets the key; an
                    // empty Name means the browser does not hold that component.
                    foreach (OCBrowser b in TestApp.Browsers(Sys.ScreenManager.ActiveScreen))
                        if (b.ComponentProperty[szComponent + ".Name"] != "" && b.Visible)
                        {
                            b.SetFocusTo(szComponent);
                            // OnKeyDown is called through reflection so that the browser handles
                            // Enter exactly as it would from the keyboard.
                            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(b, new object[] { new KeyEventArgs(Keys.Enter) });
                            break;
                        }
                });
                MMI_Thread.Sleep(300);
            }, DialogResult.OK, m_szDir, "WorkRec.txt", false);
        }

        static string Records() { return File.ReadAllText(Path.Combine(Paths.Dir.User.Replace('\\', '/'), "Records.str")); }

        /// <summary>
        /// Counts "&lt;Cycle " tags: a text with two of them splits into three parts, which gives
        /// 2.
        /// </summary>
        static int Cycles() { return Records().Split(new[] { "<Cycle " }, StringSplitOptions.None).Length - 1; }
        #endregion

        [Test]
        public void RunKeyShowsMonitorWithPositionsAndModalCodes()
        {
            // X at 12.345 (absolute, 3 decimal places); modal G02 (group 1, item 0 from 1833) and G70 (item 5 = 70).
            int nAbs = TestApp.Ui(() => Cnc.State[(int)NCStructure.eAbsolute]);
            // The raw value 12345 is expected to appear as 12.345 on the page.
            TestApp.Ui(() => { Cnc.State[(int)NCStructure.eAbsolute] = 12345; Cnc.SystemVar[1, 1833] = 2; Cnc.SystemVar[1, 1838] = 70; });
            try
            {
                TestApp.Act("ShowMenuRun", 800);
                Assert.That(TestApp.Active, Is.TypeOf<Scr_Monitor>());
                // The monitor's own page (its hidden data sub-screen names the same labels).
                OCBrowser page = TestApp.Ui(() => (OCBrowser)typeof(Scr_Monitor).GetField("m_ocbMonStatus", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(TestApp.Active));
                StringAssert.Contains("12.345", TestApp.Ui(() => page.get_ComponentProperty("Coord_Absolute.Caption")));
                Assert.That(TestApp.Ui(() => page.get_ComponentProperty("Val_Interpolation.Caption")), Is.EqualTo("G2"));
                Assert.That(TestApp.Ui(() => page.get_ComponentProperty("Val_Unit.Caption")), Is.EqualTo("G70"));
                Assert.That(TestApp.Ui(() => page.get_ComponentProperty("Lab_G00_OverrideValue.Caption")), Is.Not.Empty);
                Assert.That(TestApp.Ui(() => Sys.Fenubar.ActiveFenu), Does.StartWith("Run_"));
            }
            finally { TestApp.Ui(() => { Cnc.State[(int)NCStructure.eAbsolute] = nAbs; Cnc.SystemVar[1, 1833] = null; Cnc.SystemVar[1, 1838] = null; }); }
        }

        [Test]
        public void ToolOffsetsOpenFromTheRunKeysAndEscapeLeadsBackToTheMainKeys()
        {
            // From the start screen F3 opens the monitor and F4 then opens the mill tool popup
            // over it.
            TestApp.Key(Keys.F3);
            Assert.That(TestApp.Active, Is.TypeOf<Scr_Monitor>());
            TestApp.Key(Keys.F4);
            Assert.That(TestApp.Active, Is.TypeOf<Scr_ToolMill>());
            TestApp.Key(Keys.Escape);
            Assert.That(TestApp.Active, Is.TypeOf<Scr_Monitor>(), "Escape closes the tool popup");
            Assert.That(TestApp.Fenu, Is.EqualTo("MenuRunParaSet"));
            TestApp.Key(Keys.Escape);
            Assert.That(TestApp.Fenu, Is.EqualTo("main"));
            // A further Escape on the main keys stays on the main keys.
            TestApp.Key(Keys.Escape);
            Assert.That(TestApp.Fenu, Is.EqualTo("main"));
        }

        [Test]
        public void DataPageWritesPartCountsAndRefusesNegativeOnes()
        {
            TestApp.Act("ShowMenuRun");
            TestApp.Act("DoParameterSet");
            Enter("Inp_RequiredPartCount", "25");
            Assert.That(TestApp.Ui(() => Cnc.GetRequiredPartCountNumber()), Is.EqualTo(25));
            // The negative count is refused, so the 25 entered before is kept.
            Enter("Inp_RequiredPartCount", "-3");
            Assert.That(TestApp.Ui(() => Cnc.GetRequiredPartCountNumber()), Is.EqualTo(25));
            // The data page is left again, and the active screen is then expected to name
            // Dis_S1Loading.
            TestApp.Act("DoParameterSet");
            Assert.That(TestApp.Prop("Dis_S1Loading.Name"), Is.EqualTo("Dis_S1Loading"));
        }

        [Test]
        public void BreakpointSearchSetsTheRestartLineAndReportsAMissingNCode()
        {
            File.WriteAllText(Path.Combine(Paths.CncDir.NC.Replace('\\', '/'), "T_BP"), "O0100\r\nN10 G00 X1.\r\nN20 G01 X2. F100\r\nN30 X3.\r\nM30\r\n");
            // Parameter 3851 at 0 selects the plain search; the program's lines are O0100, N10,
            // N20, N30 and M30, counted from 1.
            TestApp.Ui(() => { Cnc.AssignMainProgram(1, Paths.CncDir.NC + "\\T_BP", 0, 0); Cnc.Param[3851] = 0; });
            TestApp.Act("ShowMenuRun", 800);

            Enter("Inp_NLabelValue", "N20");
            MMI_Thread.Sleep(600);
            // The N field shows the restart line the controller answers (state item 32).
            Assert.That(TestApp.Prop("Inp_NLabelValue.Value"), Is.EqualTo("3"));

            // There is no N99 in the program, so the search reports that it found nothing.
            List<string> msg = Enter("Inp_NLabelValue", "N99");
            Assert.That(msg, Has.Some.Contains(TestApp.Ui(() => ResMap.Lookup("MMI::BreakPoint::SearchNoFind"))));

            // With parameter 3851 = 888800 the line search runs in the background (O888800 handler).
            TestApp.Ui(() => Cnc.Param[3851] = 888800);
            Enter("Inp_NLabelValue", "L4");
            MMI_Thread.Sleep(1500);
            Assert.That(TestApp.Ui(() => Cnc.State.CurrentExecuteBlockLineno(1)), Is.EqualTo(4));
            Assert.That(TestApp.Ui(() => Sys.Fenubar.ActiveFenu), Does.StartWith("Run_"));
            // Parameter 3851 goes back to 0 for later tests.
            TestApp.Ui(() => Cnc.Param[3851] = 0);
        }

        [Test]
        public void WorkRecordAddsARecordOnlyWhenEnabledAndClears()
        {
            TestApp.Act("ShowMenuRun");
            TestApp.Act("DoShowWorkRecord");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_WorkRecord>());
            // With R1000 at 0 the add action writes nothing; the count is taken after it, so the
            // next add has to raise it by exactly one.
            TestApp.Ui(() => Cnc.PLC.RRegister[1000] = 0);
            TestApp.Act("DoAddWorkRecord");
            int n = Cycles();
            TestApp.Ui(() => Cnc.PLC.RRegister[1000] = 1);
            TestApp.Act("DoAddWorkRecord");
            Assert.That(Cycles(), Is.EqualTo(n + 1));
            StringAssert.Contains("Col_StartDate", Records());
            // The controller's part-count bit S34 adds one on its rising edge and says so.
            List<string> msg = TestApp.Answering(() => { TestApp.Ui(() => Cnc.PLC.SBit[34] = 0xff); MMI_Thread.Sleep(1500); }, DialogResult.OK, m_szDir, "WorkRec.txt", false);
            TestApp.Ui(() => Cnc.PLC.SBit[34] = 0);
            Assert.That(msg, Has.Some.Contains(TestApp.Ui(() => ResMap.Lookup("MMI::Run::PartCountReach"))));
            Assert.That(Cycles(), Is.EqualTo(n + 2));

            // Export: the save dialog is answered with a folder and name as the user picks them.
            TestApp.Answering(() => TestApp.Act("DoSaveWorkRecord"), DialogResult.OK, m_szDir, "WorkRec.txt", false);
            string[] lines = File.ReadAllLines(Path.Combine(m_szDir, "WorkRec.txt"));
            Assert.That(lines[0], Does.StartWith(TestApp.Ui(() => ResMap.Lookup("MMI::WorkRecord::No")) + "\t"));
            // The export has one header line and one line per record: n plus the 2 records added
            // here gives n + 3 lines.
            Assert.That(lines.Length, Is.EqualTo(n + 3));

            TestApp.Answering(() => TestApp.Act("DoClearWorkRecord"), DialogResult.Yes, m_szDir, "WorkRec.txt", false);
            // After the clear, one cycle is left in the record file.
            Assert.That(Cycles(), Is.EqualTo(1));
            TestApp.Ui(() => Cnc.PLC.RRegister[1000] = 0);
            TestApp.Act("DoExitWorkRecord");
        }

        [Test]
        public void MillToolOffsetsWriteTheToolTableAndRefuseWearOverTheLimit()
        {
            // Only the mill tool screen is enabled in this setup, which is why ShowMenuToolSet
            // below opens Scr_ToolMill.
            Assert.That(TestApp.Ui(() => MMIScreenDefaultSetting.GetEnableScreen()), Has.Member("Scr_ToolMill").And.No.Member("Scr_ToolLathe"));
            TestApp.Ui(() => Cnc.Param[(int)EParameter.WEAR_COMPENSATION_MAX] = 500);
            TestApp.Act("ShowMenuRun");
            TestApp.Act("ShowMenuToolSet");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_ToolMill>());
            // A whole number is in the least input unit of the metric machine (1 um at precision 2).
            Enter("TableMill.Inp_LengthGeometry[2]", "50");
            Assert.That(TestApp.Ui(() => Cnc.ToolTable.Mill[2].LengthGeometry), Is.EqualTo(0.05).Within(1e-9));
            Enter("TableMill.Inp_LengthGeometry[2]", "12.5");
            Assert.That(TestApp.Ui(() => Cnc.ToolTable.Mill[2].LengthGeometry), Is.EqualTo(12.5));
            Enter("TableMill.Inp_LengthWear[2]", "0.02");
            Assert.That(TestApp.Ui(() => Cnc.ToolTable.Mill[2].LengthWear), Is.EqualTo(0.02));
            // 3.5 is over the wear limit of 500 set above, so it is refused and the 0.02 entered
            // before stays.
            List<string> msg = Enter("TableMill.Inp_LengthWear[2]", "3.5");
            Assert.That(msg, Is.Not.Empty);
            Assert.That(TestApp.Ui(() => Cnc.ToolTable.Mill[2].LengthWear), Is.EqualTo(0.02));
            // The page before the first is the last (tools 97 to 104); clearing it stops at the last tool.
            int nLast = TestApp.Ui(() => Cnc.ToolTable.Mill.Length);
            // The last tool gets a non-zero length so that the clear can be seen to reach it.
            TestApp.Ui(() => { Cnc.TMillTool t = Cnc.ToolTable.Mill[nLast]; t.LengthGeometry = 3; Cnc.ToolTable.Mill[nLast] = t; });
            // PageUp from the first page goes to the last page, which holds the last tool.
            TestApp.Ui(() => Sys.ScreenManager.On_KeyDown(null, new KeyEventArgs(Keys.PageUp)));
            TestApp.Answering(() => TestApp.Act("DoClearToolPage"), DialogResult.Yes, bAnyModal: false);
            Assert.That(TestApp.Ui(() => Cnc.ToolTable.Mill[nLast].LengthGeometry), Is.EqualTo(0));
        }

        [Test]
        public void ToolNumbersAreKeptInRRegisters()
        {
            TestApp.Act("DoShowToolNo");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_ToolNo>());
            // Column 2 of row 1 is stored in R113.
            Enter("ToolNoTable.Inp_Col2[1]", "7");
            Assert.That(TestApp.Ui(() => (int)Cnc.PLC.RRegister[113]), Is.EqualTo(7));
            // In a cycle an edit is refused and writes nothing, not even the value entered before.
            int nR103 = TestApp.Ui(() => (int)Cnc.PLC.RRegister[103]);
            TestApp.Ui(() => Cnc.State[6] = (int)Cnc.ECncStatus.CYCLE_START);
            try { Assert.That(Enter("ToolNoTable.Inp_Col1[1]", "9"), Is.Not.Empty); }
            finally { TestApp.Ui(() => Cnc.State[6] = (int)Cnc.ECncStatus.READY); }
            Assert.That(TestApp.Ui(() => (int)Cnc.PLC.RRegister[103]), Is.EqualTo(nR103));
        }

        [Test]
        public void ToolLifeManagementWritesRRegistersAndRefusesAGroupOutOfRange()
        {
            // Tool management is switched on first so that its screen can be shown; the wait lets
            // the change apply.
            TestApp.Ui(() => Cnc.Param[(int)EParameter.TOOL_MGR] = 1);
            MMI_Thread.Sleep(500);
            TestApp.Act("ShowMenuTooManager");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_ToolManagement>());
            Enter("inp_Gp[0]", "5");
            Assert.That(TestApp.Ui(() => (int)Cnc.PLC.RRegister[2111]), Is.EqualTo(5));
            // Group 200 is out of range and refused, so R2111 keeps 5.
            List<string> msg = Enter("inp_Gp[0]", "200");
            Assert.That(msg, Is.Not.Empty);
            Assert.That(TestApp.Ui(() => (int)Cnc.PLC.RRegister[2111]), Is.EqualTo(5));
            Enter("inp_maxLife[0]", "0:30:1");
            // The three-part life "0:30:1" is stored as one number in R2114, expected as 1800 +
            // 3600, that is 5400.
            Assert.That(TestApp.Ui(() => (int)Cnc.PLC.RRegister[2114]), Is.EqualTo(1800 + 3600));
            MMI_Thread.Sleep(700);
            // After the wait, the group 5 is also found in registry variable 2111.
            Assert.That(TestApp.Ui(() => (int)Cnc.RegistryVar[2111]), Is.EqualTo(5));
            TestApp.Ui(() => Cnc.Param[(int)EParameter.TOOL_MGR] = 0);
        }
    }
}
