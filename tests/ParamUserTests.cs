/*
 * Drives the parameter, setting, log-in, rights and use-time screens through their entry actions
 * and keys, then checks what reached the controller, the config files and the rights store. Fire
 * is the core: it queues an action on the main form's UI thread and polls from the test thread for
 * message boxes, recording their text and closing them with OK so that modal prompts cannot hang a
 * test. FireAct, Do, Edit and LogIn build on Fire, and Page finds the browser of the active screen
 * that holds a component. Every test starts and ends logged out, and tests that change shared
 * controller or file state put it back in a finally block.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.Authority;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC.Threading;
using NUnit.Framework;
using Control = System.Windows.Forms.Control;

namespace MMICommon.Tests
{
    /// <summary>Parameter and setting screens, log-in, rights and use time.</summary>
    [TestFixture]
    public class ParamUserTests : AppFixture
    {
        /// <summary>
        /// Logging out before each test makes DEFAULT the current user, so rights from one test's
        /// log-in never carry into the next.
        /// </summary>
        [SetUp]
        public void Begin() { TestApp.Ui(() => AuthoManager.LogOut()); }

        /// <summary>
        /// Logging out again after the test covers a test that failed while a user was still logged
        /// in.
        /// </summary>
        [TearDown]
        public void End() { TestApp.Ui(() => AuthoManager.LogOut()); }

        /// <summary>Runs a on the UI thread; returns the text of the message box it opens (closed with OK), or null.</summary>
        static string Fire(Action a)
        {
            // The first open form is the main form; BeginInvoke queues the action on its UI thread
            // without waiting, which leaves this thread free to answer any message box the action
            // shows modally.
            Form main = TestApp.Ui(() => Application.OpenForms[0]);
            IAsyncResult r = main.BeginInvoke(a);
            string szText = null;
            // Polls at most 200 times with a 50 ms sleep each, about 10 seconds, before giving up
            // on the action.
            for (int i = 0; i < 200 && !r.IsCompleted; i++)
            {
                // Only a visible Frm_MMIMessageBox counts, and the lookup runs on the UI thread
                // because OpenForms belongs to it.
                Form box = TestApp.Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f is Frm_MMIMessageBox && f.Visible));
                if (box != null)
                {
                    // Texts of several boxes are joined with " | ", e.g. "first | second"; the
                    // first box starts from "" rather than null, so a null result always means no
                    // box opened.
                    szText = (szText == null ? "" : szText + " | ") + TestApp.Ui(() => string.Join(" ", Texts(box)));
                    // Setting DialogResult on the modal box closes it, which lets the queued
                    // action carry on past its prompt.
                    TestApp.Ui(() => { box.DialogResult = DialogResult.OK; });
                }
                MMI_Thread.Sleep(50);
            }
            // If the action is still running, the message carries the texts of any boxes seen, to
            // show where it stopped.
            Assert.That(r.IsCompleted, "the action did not end: " + szText);
            // EndInvoke rethrows any exception the action raised on the UI thread, so such a
            // failure fails the test here.
            main.EndInvoke(r);
            // The pause gives the screen time to redraw and run posted follow-up work before
            // callers read properties.
            MMI_Thread.Sleep(300);
            return szText;
        }

        /// <summary>
        /// The action runs by name as a key or menu would fire it, with a null sender, and any box
        /// it opens is returned as text.
        /// </summary>
        static string FireAct(string szAction) { return Fire(() => Sys.ActionCenter.ProcessOld(null, new ActionEventArgs(szAction))); }

        /// <summary>Fires an action that must open no message box.</summary>
        static void Do(string szAction) { Assert.That(FireAct(szAction), Is.Null, szAction); }

        /// <summary>
        /// Recursive: the control's own text comes first, then each child's texts depth first, so a
        /// box with a label "out of range" and an "OK" button yields its caption, "out of range",
        /// "OK".
        /// </summary>
        static string[] Texts(Control c) { return new[] { c.Text }.Concat(c.Controls.Cast<Control>().SelectMany(Texts)).ToArray(); }

        /// <summary>
        /// A browser that does not hold the component returns an empty Name, so the first browser
        /// with a non-empty Name is taken; First throws when none holds it, which fails the test.
        /// </summary>
        static OCBrowser Page(string szComp)
        {
            return TestApp.Browsers(Sys.ScreenManager.ActiveScreen).First(b => b.get_ComponentProperty(szComp + ".Name") != "");
        }

        /// <summary>Types szText on the input line for input szComp and ends the typing, as the operator does.</summary>
        static string Edit(string szComp, string szText)
        {
            // Running inside Fire means an out-of-range box raised by finishing the input is
            // captured and closed, so the result is that box's text, or null when the value was
            // taken.
            return Fire(() =>
            {
                OCBrowser b = Page(szComp);
                // Focus must be set first, because finishing the input applies the input line to
                // the focused component.
                b.SetFocusTo(szComp);
                // The input line lives on the background browser that all screens share, not on
                // the page itself.
                Sys.BackgndBrowser.ComponentProperty["Inl_Inputbox.Value"] = szText;
                b.ProcessKeyInFinish();
            });
        }

        /// <summary>
        /// Unlike Edit, this writes the property straight onto the page through Ui and never passes
        /// through the input line or Fire, so no message box is captured.
        /// </summary>
        static void Set(string szComp, string szProp, string szValue)
        {
            TestApp.Ui(() => Page(szComp).set_ComponentProperty(szComp + "." + szProp, szValue));
        }

        static string LogIn(string szName, string szPassword)
        {
            // The log-in popup opens with its focus on the user-name field, which the next line
            // relies on.
            Do("ShowLogIn");
            // The name is typed as the operator does, into the field the popup opens on.
            TestApp.Ui(() => { Sys.BackgndBrowser.ComponentProperty["Inl_Inputbox.Value"] = szName; Page("Inp_UserName").ProcessKeyInFinish(); });
            // The password field is written directly rather than typed.
            Set("Inp_UserPassword", "Value", szPassword);
            // The returned text is the refusal box of DoLogIn, or null when the log-in was
            // accepted.
            string szMsg = FireAct("DoLogIn");
            // The popup is closed either way, so the next LogIn call starts from ShowLogIn again.
            Do("DoExitLogIn");
            return szMsg;
        }

        [Test]
        public void ParameterScreenWritesAValueWithinItsBoundsAndRefusesOneOutside()
        {
            TestApp.Key(Keys.F5);
            Assert.That(TestApp.Active, Is.TypeOf<Scr_Param>());
            Assert.That(TestApp.Ui(() => Page("ParamGrid.Lab_ParamNo[1]").Focused), Is.True, "the page takes the arrow keys");
            // Row 3 holds parameter 3225 with range 0~999, so 15 lies inside and 1000 is one past
            // the upper bound.
            Assert.That(TestApp.Prop("ParamGrid.Lab_ParamNo[3].Caption"), Is.EqualTo("3225"));
            Assert.That(TestApp.Prop("ParamGrid.Inp_Param[3].InputRange"), Is.EqualTo("0~999"));

            Assert.That(Edit("ParamGrid.Inp_Param[3]", "15"), Is.Null);
            Assert.That(TestApp.Ui(() => Cnc.Param[3225]), Is.EqualTo(15));
            // After the edit the focus is on row 3, so its title colour must differ from row 1's.
            Assert.That(TestApp.Prop("ParamGrid.Lab_ParamTitle[1].BackColor"), Is.Not.EqualTo(TestApp.Prop("ParamGrid.Lab_ParamTitle[3].BackColor")), "only the focused row is lit");

            Assert.That(Edit("ParamGrid.Inp_Param[3]", "1000"), Does.Contain("out of range"));
            Assert.That(TestApp.Ui(() => Cnc.Param[3225]), Is.EqualTo(15));
            // Parameter 3225 goes back to 0 so later tests find it as they expect.
            TestApp.Ui(() => Cnc.Param[3225] = 0);
            // Once the refused edit's box is closed the function-key menu is Parameter again, and
            // Escape takes it back to main.
            Assert.That(TestApp.Fenu, Is.EqualTo("Parameter"), "the message box gives its keys back");
            TestApp.Key(Keys.Escape);
            Assert.That(TestApp.Fenu, Is.EqualTo("main"));
        }

        [Test]
        public void SearchJumpsToTheParameterAndReportsANumberThatDoesNotExist()
        {
            Do("ShowMenuParameter");
            // The search prompt is answered with 1342, and the grid moves its focus to that
            // parameter's row.
            TestApp.AnsweringInTurn(() => Sys.ActionCenter.ProcessOld(null, new ActionEventArgs("DoGotoParameter")), "1342");
            string szFocus = TestApp.Ui(() => Page("ParamGrid.Lab_ParamNo[1]").FocusName);
            // The focus is an Inp_Param component; swapping the name to Lab_ParamNo of the same
            // index reads that row's number, e.g. "ParamGrid.Inp_Param[4]" becomes
            // "ParamGrid.Lab_ParamNo[4]".
            Assert.That(TestApp.Prop(szFocus.Replace("Inp_Param", "Lab_ParamNo") + ".Caption"), Is.EqualTo("1342"));
            // The search is answered with 12345 and the resulting box is closed with "OK"; the
            // returned text must report that the number does not exist.
            StringAssert.Contains("does not exist", TestApp.AnsweringInTurn(() => Sys.ActionCenter.ProcessOld(null, new ActionEventArgs("DoGotoParameter")), "12345", "OK"));
        }

        [Test]
        public void PitchTableShowsTheAxisAroundItsHomeAndLoadsAnRtlFile()
        {
            Do("ShowMenuParameter");
            Do("DoShowPitchTable");
            Assert.That(TestApp.Prop("Lab_Axis1.Caption"), Is.EqualTo("X"));
            // On axis X, row 10 is numbered 50 and stores into P8050, the parameter the file load
            // is checked on below.
            Assert.That(TestApp.Prop("LabNoGrid_Axis1.Lab[10][1].Caption"), Is.EqualTo("50"));
            Assert.That(TestApp.Prop("InpParamGrid_Axis1.Inp[10][1].InputStorage"), Is.EqualTo("P8050"));
            Assert.That(Edit("InpParamGrid_Axis1.Inp[10][1]", "10000"), Does.Contain("out of range"));

            string szDir = Path.Combine(Path.GetTempPath(), "s5_pitch");
            Directory.CreateDirectory(szDir);
            // The file gives two targets, 0 and 10, on axis X and two runs over them; the test
            // expects the first run's errors negated at 8050 and 8051 (3 and 5), the second run's
            // first error negated at 8150 (4), and 1321 set to 10000.
            File.WriteAllText(Path.Combine(szDir, "X.RTL"), "FILE TYPE RTL\nTARGET-COUNT 2\nTARGETS\n0 10\nAXIS X\nRUN-COUNT 2\nRUN TARGET DATA\n"
                + "1 1 -3\n1 2 -5\n2 1 -4\n2 2 -6\nEND\n");
            try
            {
                // The file dialog is answered with OK, the temporary folder and the file name.
                TestApp.Answering(() => TestApp.Act("DoLoadPitchTableFile"), DialogResult.OK, szDir, "X.RTL");
                Assert.That(TestApp.Ui(() => new[] { Cnc.Param[8050], Cnc.Param[8051], Cnc.Param[8150], Cnc.Param[1321] }), Is.EqualTo(new[] { 3, 5, 4, 10000 }));
            }
            finally
            {
                // The whole range 8001 to 8200 and parameter 1321 are zeroed whatever the load
                // wrote, then the folder is deleted with its file.
                TestApp.Ui(() => { for (int n = 8001; n <= 8200; n++) Cnc.Param[n] = 0; Cnc.Param[1321] = 0; });
                Directory.Delete(szDir, true);
            }
        }

        [Test]
        public void RBitParametersSetOneBitAtATimeAndRefuseOtherValues()
        {
            Do("ShowMenuParameter");
            Do("DoShowPLCRbit");
            // The R-bit page opens on parameter 3401 in its first row.
            Assert.That(TestApp.Prop("ParamGrid.Lab_ParamNo[1].Caption"), Is.EqualTo("3401"));
            try
            {
                // Cell [1][15] is one bit of parameter 3401; writing 1 makes the value 2, shown in
                // hex as 0x0002.
                Assert.That(Edit("ParamGrid.Inp_Param[1][15]", "1"), Is.Null);
                Assert.That(TestApp.Ui(() => Cnc.Param[3401]), Is.EqualTo(2));
                Assert.That(TestApp.Prop("ParamGrid.Lab_ParamVal[1].Caption"), Is.EqualTo("0x0002"));
                // A bit cell takes only 0 or 1, so 2 is refused and the parameter keeps 2.
                Assert.That(Edit("ParamGrid.Inp_Param[1][16]", "2"), Does.Contain("out of range"));
                Assert.That(TestApp.Ui(() => Cnc.Param[3401]), Is.EqualTo(2));
            }
            finally
            {
                // Clears the bit whatever happened above.
                TestApp.Ui(() => Cnc.Param[3401] = 0);
            }
        }

        [Test]
        public void LogInTakesTheRightPasswordOnlyAndLogOutEndsIt()
        {
            // A wrong password for M and an empty one for CALLENO are both refused, and the
            // current user stays DEFAULT; M's password is empty, so the next log-in is accepted.
            Assert.That(LogIn("M", "wrong"), Does.Contain("Wrong user name or password"));
            Assert.That(TestApp.Ui(() => AuthoManager.CurrentUser), Is.EqualTo("DEFAULT"));
            Assert.That(LogIn("CALLENO", ""), Does.Contain("Wrong user name or password"));
            Assert.That(TestApp.Ui(() => AuthoManager.CurrentUser), Is.EqualTo("DEFAULT"));

            Assert.That(LogIn("M", ""), Is.Null);
            Assert.That(TestApp.Ui(() => AuthoManager.CurrentUser), Is.EqualTo("M"));
            // Logging out returns the current user to DEFAULT.
            Do("DoLogOut");
            Assert.That(TestApp.Ui(() => AuthoManager.CurrentUser), Is.EqualTo("DEFAULT"));
        }

        [Test]
        public void AUserWithoutTheRightIsRefusedTheActionAndOneWithItGetsIt()
        {
            try
            {
                // M is logged in to open the authority manager on the rights of the DEFAULT user.
                LogIn("M", "");
                Do("ShowAuthorityManager");
                Do("ShowDefaultRights");
                Assert.That(TestApp.Active, Is.TypeOf<Scr_AuthoManager>());
                // Item 3 of those rights is "Edit parameters"; focusing its value and firing
                // DoClose sets it to CLOSED.
                Assert.That(TestApp.Prop("AuthoGrid.Lab_ItemTitle[3].Caption"), Is.EqualTo("Edit parameters"));
                TestApp.Ui(() => Page("AuthoGrid.Inp_ItemValue[3]").SetFocusTo("AuthoGrid.Inp_ItemValue[3]"));
                Do("DoClose");
                Assert.That(TestApp.Prop("AuthoGrid.Inp_ItemValue[3].Value"), Is.EqualTo("CLOSED"));
                Do("DoExitAuthoritySetting");
                Do("DoLogOut");

                // Home puts the application back on its main screen, so the action starts from a
                // known place.
                TestApp.Home();
                // Logged out, DEFAULT lacks the right, so the parameter menu is refused with a box
                // and never opens.
                Assert.That(FireAct("ShowMenuParameter"), Does.Contain("no right"));
                Assert.That(TestApp.Active, Is.Not.TypeOf<Scr_Param>());

                LogIn("M", "");
                TestApp.Home();
                // Logged in as M, the same action opens the parameter screen without a box.
                Assert.That(FireAct("ShowMenuParameter"), Is.Null);
                Assert.That(TestApp.Active, Is.TypeOf<Scr_Param>());
            }
            finally
            {
                TestApp.Ui(() =>
                {
                    string szMsg = "";
                    // Logs in as M through AuthoManager directly and puts value 2 back on
                    // DEFAULT's EditParam, so the reset works whatever screen a failure left open.
                    AuthoManager.LogIn("M", "", ref szMsg);
                    AuthoManager.SetItemValue("DEFAULT", "EditParam", 2, ref szMsg);
                });
            }
        }

        [Test]
        public void TheMakerAddsAndDeletesAnEndUser()
        {
            // The rights file path is read once and the file is then checked directly on disk.
            string szFile = TestApp.Ui(() => AuthoManager.AuthoXMLPath);
            try
            {
                LogIn("M", "");
                Do("ShowAuthorityManager");
                Do("ShowMultiUserRights");
                // DoAddUser adds a user named NEW, which reaches the file at once.
                Do("DoAddUser");
                Assert.That(TestApp.Prop("NameGrid.Inp_Name[1].Value"), Is.EqualTo("NEW"));
                StringAssert.Contains("Name=\"NEW\"", File.ReadAllText(szFile));
                Do("DoExitAuthoritySetting");
                // Deleting asks for confirmation with "Delete this user"; Fire answers OK and the
                // user leaves the file.
                Assert.That(FireAct("DoDeleteUser"), Does.Contain("Delete this user"));
                StringAssert.DoesNotContain("Name=\"NEW\"", File.ReadAllText(szFile));
                Do("DoExitAuthoritySetting");
            }
            finally
            {
                // Removes NEW in case the test stopped before it was deleted.
                TestApp.Ui(() => AuthoManager.DeleteUser("NEW"));
            }
        }

        [Test]
        public void UseTimeCountsDownAndAtZeroLocksThePasswordEntryWhichRefusesAWrongKey()
        {
            // The start showed the trial's days left; under a day the countdown is in hours, and it runs down.
            StringAssert.Contains(ResMap.Lookup("MMI::Password::Daywarning") + TestApp.TrialHours / 24 + ResMap.Lookup("MMI::Password::Day"), TestApp.UseTimeHint);
            // The main program is kept so it can be assigned again after the lock unassigns it.
            string szMain = TestApp.Ui(() => Cnc.State.MainProgram(1));
            try
            {
                // 5 × 3600 + 1 = 18001 seconds is just over five hours, so the countdown reads 5
                // hours; the sleep lets the state catch up.
                TestApp.SetUseTime(5 * 3600 + 1);
                MMI_Thread.Sleep(2000);
                // The state object sits in a private field of the main FrmBackgnd form, so
                // reflection fetches it to read the countdown text.
                MMIState state = (MMIState)typeof(FrmBackgnd).GetField("m_mmiState", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(TestApp.Ui(() => Application.OpenForms[0]));
                StringAssert.Contains(ResMap.Lookup("MMI::Password::24hrwarning") + 5 + ResMap.Lookup("MMI::Password::Hour"), TestApp.Ui(() => state.UseTimeCountDownString()));

                // At zero the idle check unassigns the main program and holds the operator on the password entry without its close button.
                List<string> shown = TestApp.Answering(() =>
                {
                    // Setting zero inside Answering records the TimeOut box; the loop waits up to
                    // 50 × 100 ms for the password entry to appear.
                    TestApp.SetUseTime(0);
                    for (int i = 0; i < 50 && !(TestApp.Active is Scr_PassAP); i++) MMI_Thread.Sleep(100);
                }, bAnyModal: false);
                Assert.That(shown, Has.Some.Contains(ResMap.Lookup("MMI::Password::TimeOut")));
                Assert.That(TestApp.Active, Is.TypeOf<Scr_PassAP>());
                // The close button "X" is hidden, so the operator cannot leave the entry by it.
                Assert.That(TestApp.Ui(() => TestApp.Active.Controls.OfType<Button>().Single(b => b.Text == "X").Visible), Is.False);
                Assert.That(TestApp.Ui(() => Cnc.State.MainProgram(1)), Is.Empty);
                TestApp.Ui(() =>
                {
                    // The key text boxes sit one level down inside the screen's controls; each
                    // gets "123", a key the entry refuses.
                    TextBox[] boxes = TestApp.Active.Controls.Cast<Control>().SelectMany(c => c.Controls.OfType<TextBox>()).ToArray();
                    foreach (TextBox t in boxes) t.Text = "123";
                });
                Assert.That(FireAct("DoUseTimeInput"), Does.Contain(ResMap.Lookup("MMI::Password::InputError")));
                // Exiting leaves the screen on the password entry, since the lock still holds.
                Do("ExitUseTimeSet");
                Assert.That(TestApp.Active, Is.TypeOf<Scr_PassAP>());
            }
            finally
            {
                // The 3600L makes the product long, restoring the full trial in seconds.
                TestApp.SetUseTime(TestApp.TrialHours * 3600L);
                TestApp.Ui(() => Cnc.AssignMainProgram(1, szMain, 0, 1));
                // Out as after an accepted key, which lifts the lock.
                ScreenBase scr = TestApp.Active;
                if (scr is Scr_PassAP)
                {
                    // PasswordRightProcess is private, so reflection invokes it to act as an
                    // accepted key before DoInputOk leaves the screen.
                    TestApp.Ui(() => typeof(Scr_PassAP).GetMethod("PasswordRightProcess", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(scr, null));
                    Do("DoInputOk");
                }
            }
        }
        [Test]
        public void SystemSetSetsTheClockTheProgramReadsAndRefusesAMonthOutOfRange()
        {
            Do("DoSystemSet");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_SystemSet>());
            Assert.That(TestApp.Prop("Inp_DateSetYear.Value"), Is.EqualTo(DateTime.Now.Year.ToString()));
            // Month 13 lies past the month range and is refused.
            Assert.That(Edit("Inp_DateSetMonth", "13"), Does.Contain("out of range"));

            // Both values differ from today: (21 + 5) % 24 gives hour 2, and day % 28 + 1 gives 1
            // to 28, valid in every month, e.g. day 31 gives 4 and day 28 gives 1.
            int nHour = (DateTime.Now.Hour + 5) % 24, nDay = DateTime.Now.Day % 28 + 1;
            try
            {
                Assert.That(Edit("Inp_TimeSetHour", nHour.ToString()), Is.Null);
                Assert.That(Edit("Inp_DateSetDay", nDay.ToString()), Is.Null);
                Calleno.MMICommon.WinApiStruct.SystemTime t = new Calleno.MMICommon.WinApiStruct.SystemTime();
                // The system clock is read back to confirm the edits set it.
                TestApp.Ui(() => WinApi.GetLocalTime(ref t));
                Assert.That(new[] { (int)t.wHour, t.wDay }, Is.EqualTo(new[] { nHour, nDay }));
                // Operation mode 1 switches the system unit mode to inch.
                Assert.That(Edit("Inp_OpMode", "1"), Is.Null);
                Assert.That(TestApp.Ui(() => Machine.UnitMode.SystemUnitMode), Is.EqualTo(Machine.UnitMode.Mode.Inch));
            }
            finally
            {
                // Puts the unit mode back to metric for later tests.
                TestApp.Ui(() => Machine.UnitMode.SystemUnitMode = Machine.UnitMode.Mode.Metric);
                TestApp.Ui(() =>
                {
                    DateTime n = DateTime.Now;
                    Calleno.MMICommon.WinApiStruct.SystemTime t = new Calleno.MMICommon.WinApiStruct.SystemTime { wYear = (short)n.Year, wMonth = (short)n.Month,
                        wDay = (short)n.Day, wHour = (short)n.Hour, wMinute = (short)n.Minute, wSecond = (short)n.Second, wMilliseconds = (short)n.Millisecond };
                    WinApi.SetLocalTime(ref t);
                });
            }
        }

        [Test]
        public void ErrorCompensationTableWritesAnAxisParameterWithinItsBounds()
        {
            Do("ShowMenuParameter");
            Do("DoShowErrorCompensation");
            // On the error compensation page, row 2 holds parameter 1321 and the second axis
            // column is Y with range 0~9999.
            Assert.That(TestApp.Prop("ParamGrid.Lab_ParamNo[2].Caption"), Is.EqualTo("1321"));
            Assert.That(TestApp.Prop("Lab_AxisHead_2.Caption"), Is.EqualTo("Y"));
            Assert.That(TestApp.Prop("ParamGrid.Inp_AxisParam_2[1].InputRange"), Is.EqualTo("0~9999"));
            try
            {
                // The Y cell of row 1 writes Cnc.Param[322], which is read back here and after the
                // refused 10000.
                Assert.That(Edit("ParamGrid.Inp_AxisParam_2[1]", "12"), Is.Null);
                Assert.That(TestApp.Ui(() => Cnc.Param[322]), Is.EqualTo(12));
                Assert.That(Edit("ParamGrid.Inp_AxisParam_2[1]", "10000"), Does.Contain("out of range"));
                Assert.That(TestApp.Ui(() => Cnc.Param[322]), Is.EqualTo(12));
            }
            finally
            {
                TestApp.Ui(() => Cnc.Param[322] = 0);
            }
        }

        [Test]
        public void VelocityGlitchTableWritesTheControllersGeneralParameterWithinItsBounds()
        {
            Do("ShowMenuParameter");
            Do("DoShowVelGlitchCompTable");
            Assert.That(TestApp.Prop("ParamGrid.Lab_ParamTitle[2].Caption"), Is.EqualTo("Compensation time (ms)"));
            Assert.That(TestApp.Prop("Lab_AxisHead_3.Caption"), Is.EqualTo("Z"));
            Assert.That(TestApp.Prop("ParamGrid.Inp_AxisParam_3[2].InputRange"), Is.EqualTo("0~1000"));
            // The delegate reads the value again on each call, group velocity glitch, indices 2
            // and 1, so each assertion sees the current value.
            Func<int> value = () => TestApp.Ui(() => Cnc.GeneralParam.GetValue((int)BridgeAPIStruct.EChParamGroupID.EPT_AXIS_VEL_GLITCH_GROUP, 2, 1).nIntVal);
            try
            {
                Assert.That(Edit("ParamGrid.Inp_AxisParam_3[2]", "40"), Is.Null);
                Assert.That(value(), Is.EqualTo(40));
                Assert.That(Edit("ParamGrid.Inp_AxisParam_3[2]", "1001"), Does.Contain("out of range"));
                Assert.That(value(), Is.EqualTo(40));
            }
            finally
            {
                // A default TOcVariant is written back to clear the value.
                TestApp.Ui(() => Cnc.GeneralParam.PutValue((int)BridgeAPIStruct.EChParamGroupID.EPT_AXIS_VEL_GLITCH_GROUP, 2, 1, new BridgeAPIStruct.TOcVariant()));
            }
        }

        [Test]
        public void MMIConfigWritesAnEntryToTheCustomerFileAndTheMakerDefaultTakesItOut()
        {
            Do("DoSetMMIConfig");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_MMIConfig>());
            // Searches rows 1 to 10 for the item whose caption, with spaces removed and
            // lower-cased, ends in "alarmshownmode"; "Alarm Shown Mode" matches, and First throws
            // if no row does.
            string szRow = Enumerable.Range(1, 10).Select(i => i.ToString())
                .First(i => TestApp.Prop("MMIGrid.Lab_Item[" + i + "].Caption").Replace(" ", "").ToLower().EndsWith("alarmshownmode"));
            string szFile = TestApp.Ui(() => MMIConfig.CustomCofigFilePath);

            try
            {
                Assert.That(Edit("MMIGrid.Inp_Value[" + szRow + "]", "Screen"), Is.Null);
                StringAssert.Contains("<AlarmShownMode>Screen</AlarmShownMode>", File.ReadAllText(szFile));
                // The maker-default confirmation box is answered OK; the file then holds Popup and
                // the field shows POPUP.
                Assert.That(FireAct("DoSetMakerDefault"), Does.Contain("maker default"));
                StringAssert.Contains("<AlarmShownMode>Popup</AlarmShownMode>", File.ReadAllText(szFile));
                Assert.That(TestApp.Prop("MMIGrid.Inp_Value[" + szRow + "].Value"), Is.EqualTo("POPUP"));
            }
            finally
            {
                // Writes Popup back in case the test stopped before the maker default ran.
                TestApp.Ui(() => MMIConfig.ModifyNodeInfo("Common/AlarmShownMode", "Popup"));
            }
        }

        [Test]
        public void MakerInfoStoresTheModelOnTheControllerAndRefusesATooLongOne()
        {
            Do("DoShowMakerInfo");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_MakerInfo>());
            Assert.That(Edit("Inp_Model", "VMC-850"), Is.Null);
            // The model is read from the controller, not from the page.
            Assert.That(TestApp.Ui(() => { TMakerConfigInfo t = new TMakerConfigInfo(); Cnc.GetMakerConfigInfo(ref t); return t.Model; }), Is.EqualTo("VMC-850"));

            // The longer model is refused as too long and the controller keeps the earlier one.
            Assert.That(Edit("Inp_Model", "VMC-850-LONG"), Does.Contain("too long"));
            Assert.That(TestApp.Ui(() => { TMakerConfigInfo t = new TMakerConfigInfo(); Cnc.GetMakerConfigInfo(ref t); return t.Model; }), Is.EqualTo("VMC-850"));
        }

        [Test]
        public void AFavouriteKeyIsWrittenToTheConfig()
        {
            // PARAMETER, then FAVORITE on its second page; SELECT gives key 6 the focused item.
            TestApp.Keys(Keys.F5, Keys.F6, Keys.F5);
            Assert.That(TestApp.Active, Is.TypeOf<Scr_MyFavorite>());
            Assert.That(TestApp.Prop("main.Program.Value"), Is.EqualTo("PROGRAM"));
            try
            {
                // Focusing the Program item and pressing F4 makes it the selected favourite,
                // written to the custom config as main-6.
                TestApp.Ui(() => Page("main.Program").SetFocusTo("main.Program"));
                TestApp.Key(Keys.F4);
                Assert.That(TestApp.Prop("lbl_SelItem.Caption"), Is.EqualTo("PROGRAM"));
                StringAssert.Contains("<main-6>main.Program</main-6>", File.ReadAllText(TestApp.Ui(() => MMIConfig.CustomCofigFilePath)));
            }
            finally
            {
                // Focusing nullSet and pressing F4 puts the empty item back on that key.
                TestApp.Ui(() => Page("nullSet").SetFocusTo("nullSet"));
                TestApp.Key(Keys.F4);
            }
        }

        [Test]
        public void MCodeGroupTableSavesItsCodesOnTheControllerAndRefusesOneOutOfRange()
        {
            Do("DoShowMCodeGroupTable");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_MCodeGroupTable>());
            // 10000 is refused with the range text "0 ~ 9999", while 8 is taken.
            Assert.That(Edit("MCodeGroup.Inp_MCodeNo_2[1]", "10000"), Does.Contain("0 ~ 9999"));
            Assert.That(Edit("MCodeGroup.Inp_MCodeNo_2[1]", "8"), Is.Null);
            Assert.That(FireAct("DoSaveMCodeGroupTable"), Does.Contain("saved"));
            // The table is read back from the controller; Inp_MCodeNo_2[1] is the second code of
            // the first group, which holds 8, while the first code reads -1.
            TMCodeGroupTable t = TestApp.Ui(() => new TMCodeGroupTableZone().GetMCodeGroupTable());
            Assert.That(t.Table.MCodeGroup[0].nMCode[1], Is.EqualTo(8));
            Assert.That(t.Table.MCodeGroup[0].nMCode[0], Is.EqualTo(-1));
        }

        [Test]
        public void HSHPParamWritesAPrecisionRecordWithinItsBounds()
        {
            Do("DoLoadHSHPData");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_HSHPParam>());
            // The first precision record's CuttingTA has range 0~60000, so 35 is taken and 70000
            // refused.
            Assert.That(TestApp.Prop("ParamGrid.Inp_Param1[1].InputRange"), Is.EqualTo("0~60000"));
            Assert.That(Edit("ParamGrid.Inp_Param1[1]", "35"), Is.Null);
            Assert.That(TestApp.Ui(() => Cnc.PrecisionRecord[1].CuttingTA), Is.EqualTo(35));
            Assert.That(Edit("ParamGrid.Inp_Param1[1]", "70000"), Does.Contain("out of range"));
            Assert.That(TestApp.Ui(() => Cnc.PrecisionRecord[1].CuttingTA), Is.EqualTo(35));
        }

        [Test]
        public void ParallelMechanismPagesWriteTheirParameters()
        {
            Do("DoShowParallelMachParam");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_ParallelMechParam>());
            // Row 2 holds parameter 4101, and the offset and coordinate pages open on 4181 and
            // 4191.
            Assert.That(TestApp.Prop("ParamGrid.Lab_ParamNo[2].Caption"), Is.EqualTo("4101"));
            Assert.That(Edit("ParamGrid.Inp_Param[2]", "250"), Is.Null);
            Assert.That(TestApp.Ui(() => Cnc.Param[4101]), Is.EqualTo(250));
            Do("DoShowParallelMachOffsetParam");
            Assert.That(TestApp.Prop("ParamGrid.Lab_ParamNo[1].Caption"), Is.EqualTo("4181"));
            Do("DoShowParallelMachCoordParam");
            Assert.That(TestApp.Prop("ParamGrid.Lab_ParamNo[1].Caption"), Is.EqualTo("4191"));
            Do("DoExitParallelMachParam");
        }

        [Test]
        public void ChangePasswordRefusesNewPasswordsThatDiffer()
        {
            LogIn("M", "");
            Do("ShowChangePassword");
            // M's current password is empty; the new and confirming passwords differ in their last
            // character.
            Set("Inp_NowPassword", "Value", "");
            Set("Inp_NewPassword", "Value", "AB12");
            Set("Inp_ConfirmPassword", "Value", "AB13");
            Assert.That(FireAct("DoChangePassword"), Does.Contain("differ"));
            Do("DoExitChangePassword");
            // The refused change leaves M's password empty.
            Assert.That(TestApp.Ui(() => AuthoManager.GetUserPassword("M")), Is.EqualTo(""));
        }
    }
}
