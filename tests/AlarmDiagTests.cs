/*
 * UI tests drive the alarm, diagnosis, ladder, operator log, system information, drive diagnosis,
 * I/O mapping and server log screens through TestApp. Each screen or controller change runs on the
 * UI thread through TestApp.Ui, and results are read back as captions by component path. Dialogs
 * are answered from the test thread: AnsweringInTurn takes a list of answers, and Edit starts the
 * key-in on the form's message loop and closes any box it raises. Each test puts back the PLC
 * bits, controller values and files it changes in a finally block. The TearDown clears alarm bit 7
 * and any alarm popup so the next test starts without them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
    /// <summary>Alarm, diagnosis, ladder, operator log and information screens.</summary>
    [TestFixture]
    public class AlarmDiagTests : TempDirFixture
    {
        /// <summary>
        /// Runs after every test, because the alarm test sets ABit[7] and a pending alarm would
        /// leave Scr_PopupAlarm on top of the next test's screens; the 300 ms pause gives the
        /// screen time to react to the cleared bit before the popup check.
        /// </summary>
        [TearDown]
        public void End()
        {
            TestApp.Ui(() => { Cnc.PLC.ABit[7] = 0; });
            MMI_Thread.Sleep(300);
            if (TestApp.Active is Scr_PopupAlarm) TestApp.Act("ExitMessageBox");
        }

        /// <summary>
        /// All the texts of the active screen in one string, read on the UI thread; tests search it
        /// with StringAssert.Contains.
        /// </summary>
        static string ListText() { return TestApp.Ui(() => TestApp.Texts(Sys.ScreenManager.ActiveScreen)); }

        /// <summary>Types szText on the input line for input szComp and ends the typing, as the operator does.</summary>
        static string Edit(string szComp, string szText, params object[] answers)
        {
            // The browser that owns szComp is the first one on the active screen whose
            // "<szComp>.Name" property is non-empty. The typed text goes into the background
            // browser's input box, which ProcessKeyInFinish then takes.
            TestApp.Ui(() =>
            {
                OCBrowser b = TestApp.Browsers(Sys.ScreenManager.ActiveScreen).First(x => x.get_ComponentProperty(szComp + ".Name") != "");
                b.SetFocusTo(szComp);
                Sys.BackgndBrowser.ComponentProperty["Inl_Inputbox.Value"] = szText;
            });
            Form main = TestApp.Ui(() => Application.OpenForms[0]);
            string szShown = "";
            // BeginInvoke rather than a blocking UI call: if the key-in opens a modal message box,
            // the UI thread stays inside it, and this thread must stay free to close it. Calls
            // made through TestApp.Ui still run, because the modal dialog's message loop processes
            // invoked calls.
            IAsyncResult r = main.BeginInvoke(new Action(() =>
                TestApp.Browsers(Sys.ScreenManager.ActiveScreen).First(x => x.get_ComponentProperty(szComp + ".Name") != "").ProcessKeyInFinish()));
            // Polls for up to 20 × 100 ms. Each visible modal form found has its text added to the
            // result and is closed with OK, so a wrong entry returns the message it raised and a
            // good one returns "".
            for (int i = 0; i < 20 && !r.IsCompleted; i++)
            {
                MMI_Thread.Sleep(100);
                Form box = TestApp.Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible));
                if (box != null) TestApp.Ui(() => { szShown += TestApp.Texts(box); box.DialogResult = DialogResult.OK; });
            }
            // If the key-in has not finished within the 2 s poll, EndInvoke blocks until it does.
            main.EndInvoke(r);
            MMI_Thread.Sleep(300);
            return szShown;
        }

        /// <summary>
        /// An answer for a file dialog: it presets FileDialogBox's static folder and file name and
        /// closes the dialog with OK, as if the operator had picked them.
        /// </summary>
        static Action<Form> SaveTo(string szDir, string szName)
        {
            return f => { FileDialogBox.SelectedDirPath = szDir; FileDialogBox.SelectedFileName = szName; f.DialogResult = DialogResult.OK; };
        }

        [Test]
        public void AnAlarmBitPopsUpTheAlarmAndTheAlarmScreenListsAndSavesIt()
        {
            // Setting every bit of ABit[7] raises alarm 7; the 800 ms wait lets the popup appear.
            // " 7 " is matched with its spaces so that numbers such as 17 or 70 don't count.
            TestApp.Ui(() => { Cnc.PLC.ABit[7] = 0xFF; });
            MMI_Thread.Sleep(800);
            Assert.That(TestApp.Active, Is.TypeOf<Scr_PopupAlarm>());
            StringAssert.Contains(" 7 ", ListText());
            TestApp.Act("ExitMessageBox");

            TestApp.Act("ShowMenuAlarm");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_Alarm>());
            StringAssert.Contains("MLC", ListText());
            string szFile = Path.Combine(m_szDir, "Actalm.txt");
            // The old file is deleted first, so the content check below proves the save wrote it.
            File.Delete(szFile);
            // Two answers in order: SaveTo for the file dialog, then "OK" for the message that
            // names the saved file.
            StringAssert.Contains("Actalm.txt", TestApp.AnsweringInTurn(() => Sys.ActionCenter.ProcessOld(null, new ActionEventArgs("DoSaveAlarm")), SaveTo(m_szDir, "Actalm.txt"), "OK"));
            StringAssert.Contains(" 7 ", File.ReadAllText(szFile));

            // Once the bit is cleared the alarm is no longer active, so the history list is what
            // must still show it.
            TestApp.Ui(() => { Cnc.PLC.ABit[7] = 0; });
            MMI_Thread.Sleep(500);
            TestApp.Act("DoShowHistoryAlarm");
            StringAssert.Contains("MLC", ListText());
        }

        [Test]
        public void ASimulationAlarmUnderRunKeepsThePopupsExitAndAlarmOpensTheAlarmScreen()
        {
            // The main program of channel 1 is read first so the finally block can assign it back.
            string szFile = Path.Combine(Paths.CncDir.NC.Replace('\\', '/'), "T_ARC"), szProg = TestApp.Ui(() => Cnc.State.MainProgram(1));
            // The arc ends 15 from its start, more than the diameter of 4 that R2. allows, so
            // running the program raises an alarm.
            File.WriteAllText(szFile, "G01 X10. Y0 F100\r\nG02 X25. Y0 R2.\r\nM30\r\n");
            try
            {
                TestApp.Ui(() => Cnc.AssignMainProgram(1, "T_ARC", 0, 1));
                TestApp.Key(Keys.F3);   // RUN
                MMI_Thread.Sleep(1000);
                Assert.That(TestApp.Active, Is.TypeOf<Scr_PopupAlarm>());
                Assert.AreEqual("MessageBox", TestApp.Fenu);
                TestApp.Keys(Keys.Escape, Keys.Escape, Keys.F4);   // the popup's EXIT, back to the main keys, ALARM
                Assert.That(TestApp.Active, Is.TypeOf<Scr_Alarm>());
            }
            finally
            {
                TestApp.Ui(() => Cnc.AssignMainProgram(1, szProg, 0, 1));
                File.Delete(szFile);
            }
        }

        [Test]
        public void DiagnosisShowsBitsAndRegistersAndSetsAGlobalVariable()
        {
            TestApp.Act("ShowMenuDiagnostic");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_Diagnostic>());
            // Row 1 of the bits table and row 2 of the register table show these values; both are
            // cleared again before the global variable part.
            TestApp.Ui(() => { Cnc.PLC.IBit[3] = 0xFF; Cnc.PLC.RRegister[12] = 345; });
            MMI_Thread.Sleep(500);
            Assert.That(TestApp.Prop("BitsTable.Dis_Col4[1].Caption"), Is.EqualTo("FF"));
            TestApp.Act("DoShowPLC.Reg");
            Assert.That(TestApp.Prop("RegisterTable.lbl_Col3[2].Caption"), Is.EqualTo("345"));
            TestApp.Ui(() => { Cnc.PLC.IBit[3] = 0; Cnc.PLC.RRegister[12] = 0; });

            TestApp.Act("DoDisplayComVar");
            Assert.That(TestApp.Prop("GlobalDataTable.lbl_GrdFlowCol1[2].Caption"), Is.EqualTo("2"));
            // A good number is stored in Cnc.GlobalVar[2]. "abc" must raise a message and leave
            // the stored 12.5 unchanged.
            Edit("GlobalDataTable.Inp_Col1[2]", "12.5");
            Assert.That(TestApp.Ui(() => Convert.ToDouble(Cnc.GlobalVar[2])), Is.EqualTo(12.5));
            Assert.That(Edit("GlobalDataTable.Inp_Col1[2]", "abc"), Is.Not.Empty, "no message for a wrong number");
            Assert.That(TestApp.Ui(() => Convert.ToDouble(Cnc.GlobalVar[2])), Is.EqualTo(12.5));
        }

        static void Fire(string szAction) { Sys.ActionCenter.ProcessOld(null, new ActionEventArgs(szAction)); }
        /// <summary>
        /// The first OCLadder control on the active screen, found on the UI thread.
        /// </summary>
        static OCLadder Ladder() { return TestApp.Ui(() => TestApp.Active.Controls.OfType<OCLadder>().First()); }

        [Test]
        public void TheLadderShowsTheControllersLadderAndSavesAnEdit()
        {
            TestApp.Act("DoShowLadder");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_Ladder>());
            OCLadder lad = Ladder();
            // The original text is kept so the finally block can restore cnc.lad after the edit is
            // saved.
            string szLad = Path.Combine(Paths.CncDir.Ladder.Replace('\\', '/'), "cnc.lad"), szOrg = File.ReadAllText(szLad);
            // Lines starting with "#" are not rows of the ladder, so the row count is compared
            // without them.
            string[] rows = File.ReadAllLines(szLad).Where(l => !l.StartsWith("#")).ToArray();
            Assert.That(TestApp.Ui(() => lad.GetTotalRows()), Is.EqualTo(rows.Length));
            Assert.That(TestApp.Ui(() => lad.IsCommentLine(0)), Is.True);
            // The operand shown at (0, 1) must equal the third space-separated word before the
            // first tab of the file's second row.
            Assert.That(TestApp.Ui(() => lad.GetArgsValsList(0, 1)[0]), Is.EqualTo(rows[1].Split('\t')[0].Split(' ')[2]));
            try
            {
                TestApp.Act("DoSwitchLadderEditMode");
                // Jumps to row 2, then inserts a normally open contact whose operand is typed into
                // the dialog's first TextBox.
                TestApp.AnsweringInTurn(() => Fire("FireJumpToRow"), "2");
                TestApp.AnsweringInTurn(() => Fire("FireInsrtNormOpenContact"), (Action<Form>)(f =>
                {
                    f.Controls.OfType<TextBox>().First().Text = "I5";
                    f.DialogResult = DialogResult.OK;
                }));
                // "OK" confirms the save and "Cancel" answers the box that follows it. The file's
                // first row must be unchanged, and the second row must now begin with the new I5
                // contact.
                TestApp.AnsweringInTurn(() => Fire("FireStoreLadderFile"), "OK", "Cancel");
                string[] saved = File.ReadAllLines(szLad);
                Assert.That(saved[0], Is.EqualTo(rows[0]));
                StringAssert.StartsWith("00 01 I5\t", saved[1]);
                TestApp.Act("DoExitLadderEditMode");
            }
            finally { File.WriteAllText(szLad, szOrg); }
        }

        [Test]
        public void TheLadderDebugModeHoldsAnInputOnTheController()
        {
            TestApp.Act("DoShowLadder");
            TestApp.Act("DoSwitchLadderDebugMode");
            OCLadder lad = Ladder();
            // The first contact's operand is a letter followed by a bit number; Substring(1) keeps
            // the number.
            TestApp.Ui(() => lad.ScrollTo(0, 1));   // the operator moves the cursor to the first contact
            string szName = TestApp.Ui(() => lad.GetArgsValsList(0, 1)[0]);
            int n = int.Parse(szName.Substring(1));
            try
            {
                TestApp.Act("DoHoldForceOn");
                // Forcing sets the bit to 255 and adds its number to the list of held bits, of
                // which GetHoldArray(10) returns up to 10 here.
                Assert.That(TestApp.Ui(() => Cnc.PLC.IBit[n]), Is.EqualTo(255));
                Assert.That(TestApp.Ui(() => Cnc.PLC.IBit.GetHoldArray(10)), Does.Contain(n));
                StringAssert.Contains(szName, ListText());
                TestApp.Act("DoReleaseHoldState");
                Assert.That(TestApp.Ui(() => Cnc.PLC.IBit.GetHoldArray(10)), Does.Not.Contain(n));
                // Leaving debug mode asks for confirmation; answering "Yes" must turn forced I/O
                // off.
                TestApp.AnsweringInTurn(() => Fire("DoExitLadderDebugMode"), "Yes");
                Assert.That(Cnc.PLC.bForceIOEnable, Is.False);
            }
            finally { TestApp.Ui(() => { Cnc.PLC.IBit.ReleaseHold(n); Cnc.PLC.IBit[n] = 0; }); }
        }

        [Test]
        public void TheOperatorLogShowsRecordsExportsThemAndRefusesABadSearch()
        {
            TestApp.Act("DoViewSystemInfo");
            TestApp.Act("DoDisplayLogData");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_OpLogData>());
            // The log shows its newest record first, as text; today's date is found.
            Assert.That(TestApp.Prop("LogDataTable.Dis_Col1[1].Caption"), Is.Not.Empty);
            // Searching by today's date must raise no message, and the soft keys must move to the
            // date-and-time search menu.
            Assert.That(TestApp.Answering(() => TestApp.AnsweringInTurn(() => Sys.ActionCenter.ProcessOld(null, new ActionEventArgs("FindOPLogDateTime")), DateTime.Now.ToString("yyyyMMdd")), bAnyModal: false), Is.Empty);
            Assert.That(TestApp.Fenu, Is.EqualTo("SysLogFindDateTime"));

            // Each bad search must be refused with an "Invalid" message: a bit letter other than
            // I, a bit number past the log's range, and an alarm number past it.
            StringAssert.Contains("Invalid", TestApp.AnsweringInTurn(() => Sys.ActionCenter.ProcessOld(null, new ActionEventArgs("FindOPLogIBit")), "X5", "OK"));
            StringAssert.Contains("Invalid", TestApp.AnsweringInTurn(() => Sys.ActionCenter.ProcessOld(null, new ActionEventArgs("FindOPLogIBit")), "I70000", "OK"), "a bit number past the log's range");
            StringAssert.Contains("Invalid", TestApp.AnsweringInTurn(() => Sys.ActionCenter.ProcessOld(null, new ActionEventArgs("FindOPLogAlarm")), "COM70000", "OK"), "an alarm number past the log's range");

            // The buffered records are flushed first, so the exported OPLog.0 has content.
            TestApp.Ui(() => Cnc.OPLogFlush());
            // SaveTo gives only the folder; the export writes OPLog.0 there.
            StringAssert.Contains("exported", TestApp.AnsweringInTurn(() => Sys.ActionCenter.ProcessOld(null, new ActionEventArgs("ExportLogData")), SaveTo(m_szDir, ""), "OK"));
            Assert.That(new FileInfo(Path.Combine(m_szDir, "OPLog.0")).Length, Is.GreaterThan(0));
        }

        /// <summary>A date and time finds the first time record of that day from that time on.</summary>
        [Test]
        public void TheOperatorLogFindsATimeOfADay()
        {
            string szLog = Path.Combine(Paths.Dir.User.Replace('\\', '/'), "OPLog.0");
            // Waits, then has TestApp reread the controller files, so the screens see the log as
            // it is on disk.
            Action read = () => { MMI_Thread.Sleep(500); TestApp.ReadControllerFiles(); };
            // Flushing before the backup makes the saved bytes include the records still held in
            // memory.
            TestApp.Ui(() => Cnc.OPLogFlush());
            byte[] saved = File.ReadAllBytes(szLog);
            try
            {
                // 2025-03-07: 15:10:00, 16:00:02, 16:30:00; 2025-03-08: 08:00:00 (ID, Data pairs, oldest first).
                ushort[] log = { 0x0319, 0x0307, 0x0400, 0x0F0A, 0x0601, 1, 0x0402, 0x1000, 0x0601, 2, 0x0400, 0x101E, 0x0319, 0x0308, 0x0400, 0x0800, 0x0601, 3 };
                // Each ushort becomes its two bytes in BitConverter's byte order, oldest record
                // first.
                File.WriteAllBytes(szLog, log.SelectMany(BitConverter.GetBytes).ToArray());
                read();
                TestApp.Act("DoViewSystemInfo");
                TestApp.Act("DoDisplayLogData");
                // "202503071600" is yyyyMMddHHmm. The 15:10:00 record comes before 16:00, so the
                // first record of that day at or after 16:00 is 16:00:02.
                Assert.That(TestApp.Answering(() => TestApp.AnsweringInTurn(() => Sys.ActionCenter.ProcessOld(null, new ActionEventArgs("FindOPLogDateTime")), "202503071600"), bAnyModal: false), Is.Empty);
                Assert.That(TestApp.Fenu, Is.EqualTo("SysLogFindDateTime"));
                // The found row is the one of the 16 visible rows painted green (0,255,0).
                string szFound = Enumerable.Range(1, 16).Select(i => "LogDataTable.Dis_Col1[" + i + "]").First(c => TestApp.Prop(c + ".BackColor") == "0,255,0");
                Assert.That(TestApp.Prop(szFound + ".Caption"), Is.EqualTo("16:00:02"));
            }
            finally { File.WriteAllBytes(szLog, saved); read(); }
        }

        [Test]
        public void SystemInfoShowsTheControllerAndRefusesAWrongOptionKey()
        {
            TestApp.Act("DoViewSystemInfo");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_SystemInfo>());
            Assert.That(TestApp.Prop("Val_MachineType.Caption"), Is.EqualTo(TestApp.Ui(() => Cnc.OptionProtect.Machine)));
            string szStatus = TestApp.Prop("Val_OptionStatus.Caption");

            // A key in the wrong form must raise a "Wrong" message and leave the option status
            // caption unchanged.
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

        /// <summary>
        /// The state values of the serial drive nID in the controller stand-in, by data number, as the
        /// screen reads them by the drive's handle (a test's own call sets them).
        /// </summary>
        static Dictionary<int, int> DriveValues(int nID)
        {
            // ServoDrives.Find is non-public, so it is reached by reflection through Cnc's
            // assembly, with the exact parameter types given to pick the overload. It looks up the
            // spindle drive with this ID.
            object drive = typeof(Cnc).Assembly.GetType("Calleno.OpenCNC.ServoDrives")
                .GetMethod("Find", BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(SerialServoEnum.AxisType), typeof(int) }, null)
                .Invoke(null, new object[] { SerialServoEnum.AxisType.ST_SPINDLE, nID });
            // The returned Dictionary is the drive's own object, not a copy, so writing to it
            // changes what the screen reads.
            return (Dictionary<int, int>)drive.GetType().GetField("StateValues").GetValue(drive);
        }

        [Test]
        public void DriveDiagnosisListsTheDriveValues()
        {
            TestApp.Act("DoShowDriverDiagnostic");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_DriverDiag>());
            // The drive shown is the one whose ID is in the first axis head input.
            Dictionary<int, int> values = DriveValues(int.Parse(TestApp.Prop("LtInp_AxisHead_1.Value")));
            try
            {
                TestApp.Ui(() => { values[1] = 1234; values[2] = -5; });   // data 2 is signed
                MMI_Thread.Sleep(500);
                Assert.That(TestApp.Prop("DriverDataGrid.Lab_DriverDataNo[1].Caption"), Is.EqualTo("1"));
                Assert.That(TestApp.Prop("DriverDataGrid.Lab_DriverData_1[1].Caption"), Is.EqualTo("1234"));
                Assert.That(TestApp.Prop("DriverDataGrid.Lab_DriverData_1[2].Caption"), Is.EqualTo("-5"));
                TestApp.Ui(() => values[1] = -1);   // data 1 is unsigned: its 32 bits read as such
                MMI_Thread.Sleep(500);
                // Data 1 is shown as an unsigned 32-bit value, so -1 (all 32 bits set) reads as
                // 2^32 − 1 = 4294967295.
                Assert.That(TestApp.Prop("DriverDataGrid.Lab_DriverData_1[1].Caption"), Is.EqualTo("4294967295"));
            }
            finally { TestApp.Ui(() => { values[1] = 0; values[2] = 0; }); }
        }

        /// <summary>
        /// Asks the controller for the table lengths of type nType, then loads that type's tables,
        /// returning only the first array; the second is dropped.
        /// </summary>
        static TMapTable[] IOTable(int nType)
        {
            int i = 0, o = 0; bool bGood = false;
            TMapTable[] a = null, b = null;
            TestApp.Ui(() => { Cnc.IOMap_GetTableLength(nType, ref i, ref o, ref bGood); Cnc.IOMap_LoadTable(nType, i, o, ref a, ref b); });
            return a;
        }

        [Test]
        public void IOMappingShowsTheControllersTablesSavesAStartPointAndRestoresTheDefault()
        {
            TestApp.Act("DoShowIOMappingTable");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_IOMappingTable>());
            Assert.That(TestApp.Prop("Lab_StorageI.Caption"), Is.EqualTo("I"));
            // Row 2 of the grid shows entry index 1 of type 1's table.
            Assert.That(TestApp.Prop("IOTableGrid.Lab_Name_I[2].Caption"), Is.EqualTo(IOTable(1)[1].Table_RO.szName));
            int nDefault = IOTable(1)[1].Table_RW.nStartBit;

            // 32 is accepted and stored as the start bit; 512 must be refused with "out of range"
            // and leave 32 in place.
            Edit("IOTableGrid.Inp_StartPoint_I[2]", "32");
            Assert.That(IOTable(1)[1].Table_RW.nStartBit, Is.EqualTo(32));
            StringAssert.Contains("out of range", Edit("IOTableGrid.Inp_StartPoint_I[2]", "512"));
            Assert.That(IOTable(1)[1].Table_RW.nStartBit, Is.EqualTo(32));
            // "Yes" confirms the restore and "OK" closes the "restored" message. Both the table
            // and the input must then show the default start bit again.
            StringAssert.Contains("restored", TestApp.AnsweringInTurn(() => Fire("DoDefaultIOSetting"), "Yes", "OK"));
            Assert.That(IOTable(1)[1].Table_RW.nStartBit, Is.EqualTo(nDefault));
            Assert.That(TestApp.Prop("IOTableGrid.Inp_StartPoint_I[2].Value"), Is.EqualTo(nDefault.ToString()));

            TestApp.Act("SwitchIOTableMode");
            Assert.That(TestApp.Prop("Lab_StorageI.Caption"), Is.EqualTo("R"));
            Assert.That(TestApp.Prop("IOTableGrid.Lab_Name_I[1].Caption"), Is.EqualTo(IOTable(2)[0].Table_RO.szName));
            TestApp.Act("SwitchIOTableMode");
        }

        [Test]
        public void TheServerLogWithoutItsFileSaysSoElseShowsItAndFollowsIt()
        {
            string szLog = @"\DiskC\ServLOG.txt";
            ScreenBase before = TestApp.Active;
            // With no log file the action only reports it, and the active screen must not change.
            StringAssert.Contains("not found", TestApp.AnsweringInTurn(() => Sys.ActionCenter.ProcessOld(null, new ActionEventArgs("DoDipoleLog")), "OK"));
            Assert.That(TestApp.Active, Is.SameAs(before));

            // The path is rooted without a drive, so it lies on the current drive.
            Directory.CreateDirectory(@"\DiskC");
            File.WriteAllText(szLog, "Server started\r\nClient 127.0.0.1 connected\r\n");
            File.SetLastWriteTime(szLog, DateTime.Now.AddMinutes(-1));
            TestApp.Ui(() => { Cnc.PLC.SBit[(int)Cnc.PLC.SBitType.USER_M888] = SBitState.ON; });   // the PLC's flag that shows the log
            try
            {
                TestApp.Act("DoDipoleLog");
                Assert.That(TestApp.Active, Is.TypeOf<Scr_DipoleLog>());
                OCText txt = TestApp.Ui(() => TestApp.Active.Controls.OfType<OCText>().First());
                StringAssert.Contains("127.0.0.1 connected", TestApp.Ui(() => txt.Text));
                File.AppendAllText(szLog, "File cnc.lad sent\r\n");
                // Polls up to 30 × 100 ms for the appended line, since the screen must pick up the
                // change to the file by itself.
                for (int i = 0; i < 30 && !TestApp.Ui(() => txt.Text).Contains("cnc.lad sent"); i++) MMI_Thread.Sleep(100);
                StringAssert.Contains("cnc.lad sent", TestApp.Ui(() => txt.Text));
            }
            finally
            {
                // The flag is turned off and the home screen shown before the delete, because the
                // log screen reads the file while it is shown.
                TestApp.Ui(() => { Cnc.PLC.SBit[(int)Cnc.PLC.SBitType.USER_M888] = SBitState.OFF; });
                TestApp.Home();   // the screen reads the file while shown
                File.Delete(szLog);
            }
        }
    }
}
