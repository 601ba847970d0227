/*
 * Exercises the maker-defined custom pages and the extension points around them. These are the
 * custom XML screen and its popups, the action strings ActionCenter parses, screens opened by PLC
 * registers and bits, the screen saver, plug-in and DLL-action loading, and the on-screen input.
 * Most tests open the page with CustomF3Key, act through action strings or simulated keys, sleep
 * so the UI thread catches up, and read results through TestApp.Prop or the PLC registers.
 * Controller state, option flags, registry strings and resource folders a test changes are saved
 * first and put back in finally blocks. Reflection reaches non-public handlers such as
 * Control.OnKeyDown and ListView.OnItemActivate to raise events as a user would.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Calleno.OpenCNC.Threading;
using NUnit.Framework;
using Calleno.MMICommon;
using Calleno.MMICommon.OBControl;
using Calleno.OpenCNC;
using OCBrowser = Calleno.OpenCNC.Forms.OCBrowser;
using OCCycleEdit = Calleno.OpenCNC.Forms.OCCycleEdit;
using OCText = Calleno.OpenCNC.Forms.OCText;
using OCSimuView = Calleno.OpenCNC.Forms.OCSimuView;
using Control = System.Windows.Forms.Control;

namespace MMICommon.Tests
{
    [TestFixture]
    public class CustomUiTests : AppFixture
    {
        /// <summary>
        /// Sends the key straight to ScreenManager.On_KeyDown on the UI thread, then sleeps 400 ms
        /// so the screen change it starts has landed before the next check.
        /// </summary>
        static void Key(Keys k) { TestApp.Ui(() => Sys.ScreenManager.On_KeyDown(null, new KeyEventArgs(k))); MMI_Thread.Sleep(400); }

        /// <summary>The maker's CUSTOM key (CusCncFenu5.xml), on the main keys' fourth page.</summary>
        static void CustomF3Key() { TestApp.Keys(Keys.F6, Keys.F6, Keys.F6, Keys.F1); }

        [Test]
        public void CustomF3ShowsTheMakerPageAndItsAttributesAndPopups()
        {
            CustomF3Key();
            Assert.That(TestApp.Active, Is.SameAs(ScreenManager.Screen_CustomXML));
            Assert.That(TestApp.Prop("Lab_Title.Caption"), Is.EqualTo("STR::MMI::CustomUi::Title"));
            // CUSTOMATTR_ takes component.property=value and sets it on the page in front. Here
            // the text after '=' becomes Lab_Note's caption.
            TestApp.Act("CUSTOMATTR_Lab_Note.Caption=Custom page OK");
            Assert.That(TestApp.Prop("Lab_Note.Caption"), Is.EqualTo("Custom page OK"));
            TestApp.Act("COMP_FILELTFOCUS_Lst_Files");
            // COMP_FILELTFOCUS_ plus a component name makes that component the focused extension
            // object. The check compares it with the same instance found by name.
            Assert.That(TestApp.Ui(() => ExtCompManager.focusedExtObj), Is.SameAs(TestApp.Ui(() => ExtCompManager.FindCompInfo("Lst_Files").obj)));

            // R100 is set before the popups open, so the popup opened below can show 321.
            TestApp.Ui(() => Cnc.PLC.RRegister[100] = 321);
            TestApp.Act("POPUPPAN_CustomPanel.xml");
            Assert.That(TestApp.Prop("Lab_Msg.Caption"), Is.EqualTo("STR::MMI::CustomUi::PanelMsg"));
            // The panel is a child control of the custom page rather than a screen of its own, so
            // its Visible flag is what tells shown from closed.
            System.Func<bool> panelShown = () => TestApp.Ui(() => { foreach (Control c in ScreenManager.Screen_CustomXML.Controls) if (c is Scr_PopupCustomPanel) return c.Visible; return false; });
            Assert.That(panelShown(), Is.True);
            TestApp.Act("DOCLOSEPOPUP");
            Assert.That(panelShown(), Is.False);

            // The popup's size and place are carried in the action itself: W=400, H=200, X=200,
            // Y=120.
            TestApp.Act("POPUPXML_CustomPopup.xml_W=400_H=200_X=200_Y=120", 800);
            Assert.That(TestApp.Active, Is.SameAs(ScreenManager.Screen_PopupCustomXML));
            Assert.That(TestApp.Prop("Lab_R100Value.Caption"), Is.EqualTo("321"));
        }

        [Test]
        public void ExtensionTextAndSimulationViewsShowSaveAndStepTheMainProgram()
        {
            // Path 1's main program and executing line are read first, so the finally block can
            // assign the main program back as it was.
            string szFile = Path.Combine(Paths.CncDir.NC.Replace('\\', '/'), "T_CUSTOMEXT"), szProg = TestApp.Ui(() => Cnc.State.MainProgram(1));
            int nLine = TestApp.Ui(() => Cnc.State.CurrentExecuteBlockLineno(1));
            // The program has three blocks: a rapid to X10, a feed move to X20 Y5, and the end.
            // Positions are checked as coordinates times 1000, so the last move's end reads 20000
            // and 5000.
            File.WriteAllText(szFile, "G00 X10.\r\nG01 X20. Y5. F100\r\nM30\r\n");
            try
            {
                TestApp.Ui(() => Cnc.AssignMainProgram(1, "T_CUSTOMEXT", 0, 1));
                CustomF3Key();
                TestApp.Act("POPUPXML_CustomExt.xml_W=600_H=380_X=100_Y=50", 800);
                Assert.That(TestApp.Active, Is.SameAs(ScreenManager.Screen_PopupCustomXML));
                OCText txt = TestApp.Ui(() => (OCText)ExtCompManager.FindCompInfo("Txt_Prog").obj);
                OCSimuView sim = TestApp.Ui(() => (OCSimuView)ExtCompManager.FindCompInfo("Sim_Prog").obj);
                // The screen's timer loads both views from their FileSource (L4070, the main program).
                for (int n = 0; n < 30 && TestApp.Ui(() => txt.Text) == ""; n++) MMI_Thread.Sleep(100);
                // The text view shows the file without its final line break.
                Assert.That(TestApp.Ui(() => txt.Text), Is.EqualTo("G00 X10.\r\nG01 X20. Y5. F100\r\nM30"));
                Assert.That(TestApp.Ui(() => sim.Position.Take(2).ToArray()), Is.EqualTo(new[] { 20000, 5000 }));
                TestApp.Act("COMP_OCSABORT_Sim_Prog", 100);
                TestApp.Act("COMP_OCSSTEP_Sim_Prog", 100);
                // An abort followed by one step leaves the simulation after the first block, at
                // X10 and Y0, which read 10000 and 0.
                Assert.That(TestApp.Ui(() => sim.Position.Take(2).ToArray()), Is.EqualTo(new[] { 10000, 0 }));
                TestApp.Ui(() => txt.Text = txt.Text.Replace("X20.", "X30."));
                // The edit made in the view reaches the file only through COMP_OCTSAVE_, so the
                // file is read back after it.
                TestApp.Act("COMP_OCTSAVE_Txt_Prog");
                Assert.That(File.ReadAllText(szFile), Does.Contain("G01 X30. Y5. F100"));
            }
            finally
            {
                TestApp.Ui(() => Cnc.AssignMainProgram(1, szProg, 0, nLine));
                File.Delete(szFile);
            }
        }

        [Test]
        public void F12AndShowHelpWindowShowTheHelpOfTheActivePage()
        {
            CustomF3Key();
            // F12 opens the help of the page in front. DoExitHelp must return to that same page,
            // and ShowHelpWindow then opens the help again as an action.
            Key(Keys.F12);
            Assert.That(TestApp.Active.ScreenName, Is.EqualTo("Help"));
            Assert.That(TestApp.Prop("Lab_Help.Caption"), Is.EqualTo("STR::MMI::CustomUi::Help"));
            TestApp.Act("DoExitHelp");
            Assert.That(TestApp.Active, Is.SameAs(ScreenManager.Screen_CustomXML));
            TestApp.Act("ShowHelpWindow");
            Assert.That(TestApp.Active.ScreenName, Is.EqualTo("Help"));
        }

        [Test]
        public void HotKeyPlcRegisterAndBitOpenTheirScreens()
        {
            // The combined key code is handed to the first open form's protected OnKeyDown through
            // reflection, so the form's own hot-key handling sees it. The alarm screen is expected
            // to open.
            TestApp.Ui(() => typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Application.OpenForms[0], new object[] { new KeyEventArgs(Keys.F17 | Keys.Divide) }));
            MMI_Thread.Sleep(400);
            Assert.That(TestApp.Active.GetType().Name, Is.EqualTo("Scr_Alarm"));

            TestApp.Home();
            // R5998 is raised to 1 and held 400 ms so the program sees it, then lowered so it does
            // not stay on for later tests. The custom page is expected to have opened.
            TestApp.Ui(() => Cnc.PLC.RRegister[5998] = 1);
            MMI_Thread.Sleep(400);
            TestApp.Ui(() => Cnc.PLC.RRegister[5998] = 0);
            Assert.That(TestApp.Active, Is.SameAs(ScreenManager.Screen_CustomXML));

            TestApp.Home();
            // The file screen may tell of the main program's file; that box is answered.
            TestApp.Answering(() =>
            {
                // The bit is pulsed the same way, and the file manager is expected to open. It
                // runs inside Answering because that screen may raise a box.
                TestApp.Ui(() => Cnc.PLC.CBit[96] = 1);
                MMI_Thread.Sleep(400);
                TestApp.Ui(() => Cnc.PLC.CBit[96] = 0);
                MMI_Thread.Sleep(400);
            });
            Assert.That(TestApp.Active.GetType().Name, Is.EqualTo("Scr_FileMgr"));
        }

        [Test]
        public void SpecialActionsSetTheBackgroundPageAndTitle()
        {
            TestApp.Act("PUTMAINTITLE_Custom title");
            Assert.That(TestApp.Ui(() => Sys.BackgndBrowser.ComponentProperty["Lab_ScreenTitle.Caption"]), Is.EqualTo("Custom title"));
            TestApp.Act("BACKGNDATTR_Lab_Hint.Caption=Custom hint");
            Assert.That(TestApp.Ui(() => Sys.BackgndBrowser.ComponentProperty["Lab_Hint.Caption"]), Is.EqualTo("Custom hint"));
            // A wrong password runs the actions given for it; a part shorter than the option's search is passed over.
            TestApp.AnsweringInTurn(() => Sys.ActionCenter.ProcessOld(null, new Calleno.OpenCNC.Forms.ActionEventArgs("CUSTOMPASS_1234|CORACN:M|INCORACN:PUTMAINTITLE_Wrong")), "9999", "OK");
            Assert.That(TestApp.Ui(() => Sys.BackgndBrowser.ComponentProperty["Lab_ScreenTitle.Caption"]), Is.EqualTo("Wrong"));
        }

        [Test]
        public void ScreenSaverBlanksTellsThePlcAndStopsOnAKey()
        {
            // Param 3225 is set to 5 here and back to 0 in finally. The one-second sleep lets the
            // program take the new value before the saver is started.
            TestApp.Ui(() => Cnc.Param[3225] = 5);
            try
            {
                MMI_Thread.Sleep(1000);
                // The pointer's place is seen first, so the move event of the black form appearing
                // under it is no movement (under X the form gets one on showing).
                TestApp.Ui(() => Sys.ScreenSaver.MouseMove(null, new MouseEventArgs(MouseButtons.None, 0, Cursor.Position.X, Cursor.Position.Y, 0)));
                TestApp.Act("DoScreenSaver", 1300);
                // While the screen is blank, SBit[88] reads 0xff. A key press on the saver ends
                // it, and after 1.3 s the value must be 0 again.
                Assert.That(TestApp.Ui(() => (int)Cnc.PLC.SBit[88]), Is.EqualTo(0xff));
                TestApp.Ui(() => Sys.ScreenSaver.KeyDown(null, new KeyEventArgs(Keys.A)));
                MMI_Thread.Sleep(1300);
                Assert.That(TestApp.Ui(() => (int)Cnc.PLC.SBit[88]), Is.EqualTo(0));
            }
            finally { TestApp.Ui(() => Cnc.Param[3225] = 0); }
        }

        [Test]
        public void PopupInputSetsTheFocusedFieldAndIgnoresText()
        {
            CustomF3Key();
            TestApp.Ui(() => Browser(ScreenManager.Screen_CustomXML).SetFocusTo("Inp_R100"));
            // The input runs twice, first with abc and then with 42, and both times Enter closes
            // the popup. Only 42 ends up in the field and in R100, so the letters must not be
            // written.
            foreach (string szTyped in new[] { "abc", "42" })
            {
                TestApp.Key(Keys.F1);
                Assert.That(TestApp.Active, Is.TypeOf<Scr_PopupInput>());
                TestApp.Ui(() =>
                {
                    TextBox t = FirstTextBox(Sys.ScreenManager.ActiveScreen);
                    t.Text = szTyped;
                    // Return is raised through the text box's protected OnKeyDown, because the
                    // popup handles Enter on its input box.
                    typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(t, new object[] { new KeyEventArgs(Keys.Return) });
                });
                MMI_Thread.Sleep(400);
                Assert.That(TestApp.Active, Is.SameAs(ScreenManager.Screen_CustomXML));
            }
            Assert.That(TestApp.Prop("Inp_R100.Value"), Is.EqualTo("42"));
            Assert.That(TestApp.Ui(() => Cnc.PLC.RRegister[100]), Is.EqualTo(42));
        }

        [Test]
        public void PopupInputOkWritesTheValueAsEnterDoes()
        {
            CustomF3Key();
            TestApp.Ui(() => Browser(ScreenManager.Screen_CustomXML).SetFocusTo("Inp_R100"));
            TestApp.Key(Keys.F1);   // ABSOLUTE
            TestApp.Ui(() => FirstTextBox(Sys.ScreenManager.ActiveScreen).Text = "17");
            TestApp.Key(Keys.F4);   // OK
            Assert.That(TestApp.Active, Is.SameAs(ScreenManager.Screen_CustomXML));
            // OK must write the typed value to R100 just as Enter does, and return to the page.
            Assert.That(TestApp.Ui(() => Cnc.PLC.RRegister[100]), Is.EqualTo(17));
        }

        [Test]
        public void TouchKeyboardTypesIntoTheFocusedField()
        {
            // The touch option is forced on so that CustomKeyBoard opens the on-screen keyboard.
            // The old value comes back in finally.
            bool bTouch = Machine.Param.isTouchEnable;
            Machine.Param.isTouchEnable = true;
            try
            {
                CustomF3Key();
                TestApp.Ui(() => Browser(ScreenManager.Screen_CustomXML).SetFocusTo("Inp_R100"));
                TestApp.Ui(() => Sys.ActionCenter.ProcessOld(ScreenManager.Screen_CustomXML, new Calleno.OpenCNC.Forms.ActionEventArgs("CustomKeyBoard")));
                MMI_Thread.Sleep(400);
                Assert.That(TestApp.Active, Is.TypeOf<Scr_KeyBoard>());
                // The keyboard's range hint for the focused field must include 9999.
                Assert.That(TestApp.Prop("SYNTECKEYBOARDRANGEHINT.Caption"), Does.Contain("9999"));
                // The keys 1, 2, 9, BACKSPACE and 3 type 123, because the backspace removes the 9.
                foreach (string k in new[] { "1", "2", "9", "BACKSPACE", "3" }) TestApp.Act("SYNTECKEYEVENT_" + k, 100);
                Assert.That(TestApp.Prop("SYNTECKEYBOARDVALUE.Caption"), Is.EqualTo("123"));
                TestApp.Act("SYNTECKEYEVENT_ENTER");
                Assert.That(TestApp.Active, Is.SameAs(ScreenManager.Screen_CustomXML));
                Assert.That(TestApp.Ui(() => Cnc.PLC.RRegister[100]), Is.EqualTo(123));
            }
            finally { Machine.Param.isTouchEnable = bTouch; }
        }

        [Test]
        public void AppHomeListsTheAppsAndOpensTheMachineMenu()
        {
            // The main keys' third page's MORE, then APPS.
            TestApp.Keys(Keys.F6, Keys.F6, Keys.F5, Keys.F2);
            Assert.That(TestApp.Active, Is.TypeOf<Scr_AppHome>());
            ListView lv = TestApp.Ui(() => Sys.ScreenManager.ActiveScreen.Controls.OfType<ListView>().Single());
            // Exactly two apps are listed, in this order. The second, USBDisk, is focused, and F1
            // is expected to leave the app page for the position screen with the main menu keys.
            Assert.That(TestApp.Ui(() => lv.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray()), Is.EqualTo(new[] { "Internet", "USBDisk" }));
            TestApp.Ui(() => lv.FocusedItem = lv.Items[1]);
            TestApp.Key(Keys.F1);
            Assert.That(TestApp.Active, Is.TypeOf<Scr_PosCoord>());
            Assert.That(TestApp.Fenu, Is.EqualTo("main"));
        }

        [Test]
        public void FileSystemPopupListsTheExternalDisk()
        {
            // The external disk setting is saved, and the folder and file the popup must list are
            // made on \DiskA before the screen opens.
            int nDisk = Machine.Param.ExtDisk_ID;
            Directory.CreateDirectory("/DiskA/T_FSDIR");
            File.WriteAllText("/DiskA/T_FS.NC", "M30\r\n");
            try
            {
                // The popup lists the external disk (2: \DiskA) and tells its path.
                Machine.Param.ExtDisk_ID = 2;
                // The file manager (as PROGRAM's key opens it), then DISKS on its third page.
                TestApp.Act("ShowProgramFileMang;FenuLinkTo_FileMgr");
                TestApp.Keys(Keys.F6, Keys.F6, Keys.F3);
                Assert.That(TestApp.Active, Is.TypeOf<Scr_CallenoFileSystem>());
                System.Func<string> shown = () => TestApp.Ui(() => TestApp.Texts(Sys.ScreenManager.ActiveScreen));
                // The list fills in the background, so the shown text is polled for up to 3
                // seconds before the full check.
                for (int n = 0; n < 30 && !shown().Contains("T_FS.NC"); n++) MMI_Thread.Sleep(100);
                // The space after \DiskA keeps a longer path such as \DiskA\T_FSDIR from
                // satisfying this part on its own.
                Assert.That(shown(), Does.Contain("\\DiskA ").And.Contain("T_FSDIR").And.Contain("T_FS.NC"));
            }
            finally
            {
                Machine.Param.ExtDisk_ID = nDisk;
                // Directory.Delete without recursion works here because the folder was left empty.
                Directory.Delete("/DiskA/T_FSDIR");
                File.Delete("/DiskA/T_FS.NC");
            }
        }

        [Test]
        public void PluginsStayBehindTheirOption()
        {
            string szDir = Paths.Res.Std.Root.Replace('\\', '/') + "/Common/Plugin/";
            bool bPlugIn = Machine.isEnablePlugIn;
            // The plug-in folders are made under the standard resources and deleted whole in
            // finally, together with the copied DLL and the config.
            Directory.CreateDirectory(szDir + "Config");
            Directory.CreateDirectory(szDir + "Dll");
            try
            {
                File.Copy(Path.Combine(TestContext.CurrentContext.TestDirectory, "ExamplePlugin.dll"), szDir + "Dll/ExamplePlugin.dll", true);
                File.WriteAllText(szDir + "Config/Plugin.config", "<Config><Plugins><Plugin Name=\"ExamplePlugin\" Type=\"ExamplePlugin.ExamplePlugin\" File=\"ExamplePlugin.dll\" Description=\"Example\"/></Plugins></Config>");
                // Lists each plug-in the host made as name:screen name, leaving out entries whose
                // value is null.
                System.Func<string[]> screens = () => TestApp.Ui(() => new Plugin().GetAllPlugin().Where(p => p.Value != null).Select(p => p.Key.Name + ":" + p.Value.PluginScreen.ScreenName).ToArray());
                // Function 13 starts off in the controller stand-in, so the host makes no plug-in screen.
                Assert.That(screens(), Is.Empty);
                // With the option on, as a start with function 13 on leaves the program, the same config makes the example's screen.
                Machine.isEnablePlugIn = true;
                // The same config, read again with the option on, must now yield the example's
                // screen.
                Assert.That(screens(), Is.EqualTo(new[] { "ExamplePlugin:ExamplePlugin" }));
            }
            finally
            {
                Machine.isEnablePlugIn = bPlugIn;
                Directory.Delete(szDir, true);
            }
        }

        [Test]
        public void DllActionRunsTheConfiguredMethodOfTheExtensionDll()
        {
            string szDir = Paths.Res.Std.Root.Replace('\\', '/') + "/Common/DllAction/";
            Directory.CreateDirectory(szDir + "Config");
            Directory.CreateDirectory(szDir + "Dll");
            try
            {
                File.Copy(Path.Combine(TestContext.CurrentContext.TestDirectory, "ExamplePlugin.dll"), szDir + "Dll/ExamplePlugin.dll", true);
                // An empty element and an escaped text are read as they stand.
                File.WriteAllText(szDir + "Config/DllAction.config", "<Config><DllActionDecl><DllAction/><DllAction><ID>Example</ID><FileName>ExamplePlugin.dll</FileName>" +
                    "<NameSpace>ExamplePlugin</NameSpace><ClassName>ExampleAction</ClassName><ProcName>Run</ProcName><Note/><Remark>A &amp; B</Remark></DllAction></DllActionDecl></Config>");
                // DLL_ plus an ID looks the entry up in DllAction.config and calls its ProcName on
                // ClassName. The empty first DllAction must not stop the lookup. The example
                // writes a hint naming the active screen.
                TestApp.Act("DLL_Example");
                Assert.That(TestApp.Ui(() => Sys.BackgndBrowser.ComponentProperty["Lab_Hint.Caption"]), Is.EqualTo("Example DllAction on Scr_PosCoord"));
            }
            finally { Directory.Delete(szDir, true); }
        }

        [Test]
        public void ActionRouterDllSeesTheActionsFirstWhenPresent()
        {
            string szDir = Paths.Res.Maker.Root.Replace('\\', '/') + "/Common/DllAction/";
            // The router is kept in a private static field of Sys. It is read first and set back
            // in finally, so later tests use the one made at start.
            FieldInfo fRouter = typeof(Sys).GetField("m_pActionRouter", BindingFlags.NonPublic | BindingFlags.Static);
            object router = fRouter.GetValue(null);
            Directory.CreateDirectory(szDir + "Dll");
            try
            {
                // The example DLL is copied under the name ActionRouter.dll into the maker
                // resources, where a new router looks for it.
                File.Copy(Path.Combine(TestContext.CurrentContext.TestDirectory, "ExamplePlugin.dll"), szDir + "Dll/ActionRouter.dll", true);
                // Sys.Init makes the router at start; one made now finds the DLL.
                TestApp.Ui(() => fRouter.SetValue(null, new Calleno.MMICommon.ActionSpace.ActionRouter()));
                // EXAMPLEROUTE is handled only by the router DLL, which writes a hint with the
                // active screen's name.
                TestApp.Act("EXAMPLEROUTE");
                Assert.That(TestApp.Ui(() => Sys.BackgndBrowser.ComponentProperty["Lab_Hint.Caption"]), Is.EqualTo("Example router on Scr_PosCoord"));
                // Actions the router leaves alone still reach the normal handling, so the custom
                // key still opens its page.
                CustomF3Key();
                Assert.That(TestApp.Active, Is.SameAs(ScreenManager.Screen_CustomXML));
            }
            finally
            {
                TestApp.Ui(() => fRouter.SetValue(null, router));
                Directory.Delete(szDir, true);
            }
        }

        /// <summary>
        /// Builds the full path of a .cyc file in the custom XML database folder, turning
        /// backslashes into '/' before GetFullPath. For example, CycFile("CUSTOMF3") gives that
        /// folder plus /CUSTOMF3.cyc.
        /// </summary>
        static string CycFile(string szName) { return Path.GetFullPath(CustomApi.m_XMLDB_DataBaseDir.Replace('\\', '/') + "/" + szName + ".cyc"); }

        [Test]
        public void CustomF3KeepsItsCycleDataInCycFiles()
        {
            // Registry string 3980 follows the open file's name, as the asserts below show. Its
            // old value is put back in finally, and both cycle files are deleted before and after.
            string szSaved = CycFile("CUSTOMF3"), szNew = CycFile("CustomF3New"), szOpen = TestApp.Ui(() => Cnc.RegistryVar.GetString(3980));
            File.Delete(szSaved); File.Delete(szNew);
            try
            {
                CustomF3Key();
                // CUSTOMDEFAULT_ fills the page from the defaults of the schema CustomXMLDBData,
                // which gives Feed 100.
                TestApp.Act("CUSTOMDEFAULT_CustomXMLDBData");
                Assert.That(TestApp.Prop("Inp_Feed.Value"), Is.EqualTo("100"));
                TestApp.Ui(() => Browser(ScreenManager.Screen_CustomXML).ComponentProperty["Inp_Feed.Value"] = "250");
                // Saving asks first; No leaves no file.
                TestApp.Answering(() => TestApp.Act("SAVECYCFILE_NAME=CustomF3"), DialogResult.No);
                Assert.That(File.Exists(szSaved), Is.False);
                TestApp.Answering(() => TestApp.Act("SAVECYCFILE_NAME=CustomF3"), DialogResult.Yes);
                // The saved file keeps each cycle as a Cycle element with one Field per value.
                Assert.That(File.ReadAllText(szSaved), Does.Contain("<Cycle Name=\"CustomXMLDBData\"><Field Name=\"Feed\" Value=\"250\"/></Cycle>"));
                TestApp.Ui(() => Browser(ScreenManager.Screen_CustomXML).ComponentProperty["Inp_Feed.Value"] = "1");
                // Feed is set to 1 first, so only the load can bring 250 back.
                TestApp.Act("LOADCYCFILE_NAME=CustomF3");
                Assert.That(TestApp.Prop("Inp_Feed.Value"), Is.EqualTo("250"));

                // A new file gets the schema's defaults and becomes the open file that SAVEFILE writes.
                TestApp.AnsweringInTurn(() => Sys.ActionCenter.ProcessOld(null, new Calleno.OpenCNC.Forms.ActionEventArgs("CUSTOMFILE_NEWFILE")), "CustomF3New");
                Assert.That(File.ReadAllText(szNew), Does.Contain("Value=\"100\""));
                Assert.That(TestApp.Ui(() => Cnc.RegistryVar.GetString(3980)), Is.EqualTo("CustomF3New"));
                TestApp.Ui(() => Browser(ScreenManager.Screen_CustomXML).ComponentProperty["Inp_Feed.Value"] = "7");
                TestApp.Act("CUSTOMFILE_SAVEFILE");
                Assert.That(File.ReadAllText(szNew), Does.Contain("Value=\"7\""));

                // The page's file list opens the file picked there (Enter) and comes back to the page.
                TestApp.Act("CUSTOMXML_CUSTOMFILESYSTEM_A=CUSTOMFILE_OPENFILE,CUSTOMXML_CUSTOMF3.XML");
                ListView lv = TestApp.Ui(() => ScreenManager.Screen_CustomXML.Controls.OfType<OBFileList>().First().Controls.OfType<ListView>().First());
                System.Func<ListViewItem> item = () => TestApp.Ui(() => lv.Items.Cast<ListViewItem>().FirstOrDefault(i => i.Text == "CUSTOMF3"));
                for (int n = 0; n < 30 && item() == null; n++) MMI_Thread.Sleep(100);
                TestApp.Ui(() =>
                {
                    foreach (ListViewItem i in lv.Items) i.Selected = i.Text == "CUSTOMF3";
                    // Enter on a ListView raises ItemActivate. Calling the protected
                    // OnItemActivate raises it on the selected item without a real key.
                    typeof(ListView).GetMethod("OnItemActivate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(lv, new object[] { System.EventArgs.Empty });
                });
                MMI_Thread.Sleep(500);
                Assert.That(TestApp.Prop("Inp_Feed.Value"), Is.EqualTo("250"));
                // The open file's name now comes from the list item, in the capitals the list
                // shows.
                Assert.That(TestApp.Ui(() => Cnc.RegistryVar.GetString(3980)), Is.EqualTo("CUSTOMF3"));
            }
            finally
            {
                File.Delete(szSaved); File.Delete(szNew);
                TestApp.Ui(() => Cnc.RegistryVar.PutString(3980, szOpen));
            }
        }

        [Test]
        public void CustomTableWritesItsLinesToATableFileAndReadsThemBack()
        {
            string szFile = CycFile("CustomF3Table"), szOpen = TestApp.Ui(() => Cnc.RegistryVar.GetString(3980));
            File.Delete(szFile);
            try
            {
                CustomF3Key();
                // CUSTOMTABLE_NEWFILE= names the table schema, and the prompt is answered with the
                // file name. A new table starts with one line.
                TestApp.AnsweringInTurn(() => Sys.ActionCenter.ProcessOld(null, new Calleno.OpenCNC.Forms.ActionEventArgs("CUSTOMTABLE_NEWFILE=CustomTable")), "CustomF3Table");
                OCCycleEdit table = TestApp.Ui(() => (OCCycleEdit)CustomApi.OCC_Custom);
                Assert.That(TestApp.Ui(() => table.Length), Is.EqualTo(1));
                Assert.That(File.ReadAllText(szFile), Does.Contain("<CustomTableName>CustomTable</CustomTableName>"));
                // The current line's Feed is edited from the input line, as typed.
                System.Action<string> type = s => TestApp.Ui(() => { Sys.BackgndBrowser.ComponentProperty["Inl_Inputbox.Value"] = s; table.SetFocusTo("Feed"); table.ProcessKeyInFinish(); });
                // 20000 must raise a box whose text mentions the range.
                Assert.That(TestApp.Answering(() => type("20000")), Has.Some.Contains("range"));
                type("30");
                TestApp.Act("CUSTOMTABLE_SAVEFILE");
                Assert.That(File.ReadAllText(szFile), Does.Contain("<Field Name=\"Feed\" Value=\"30\""));
                // The page's file list reads the files' first lines in its own thread; saves meanwhile still write the table.
                OBFileListData data = TestApp.Ui(() => (OBFileListData)typeof(OBFileList).GetField("m_FileListArray", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(typeof(Scr_CustomXml).GetField("m_OB_FileList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ScreenManager.Screen_CustomXML)));
                // Folders are listed before files, so the file's row is its index among the files
                // plus the folder count. With 2 folders and file index 3 the row is 5.
                int nRow = data.SubDirList.Count + data.FileList.FindIndex(f => f.Name == Path.GetFileName(szFile));
                bool bSaved = false;
                // The reader keeps calling GetFileContent on the table file's row until the saves
                // are done, or for 5000 rounds at most.
                System.Threading.Tasks.Task reader = System.Threading.Tasks.Task.Run(() => { for (int n = 0; n < 5000 && !bSaved; n++) data.GetFileContent(nRow, 5); });
                // Runs 50 saves with no wait and checks the file length after each. Any empty file
                // counts as a save that lost its content while the reader had the file.
                int nEmpty = Enumerable.Range(0, 50).Count(n => { TestApp.Act("CUSTOMTABLE_SAVEFILE", 0); return new FileInfo(szFile).Length == 0; });
                bSaved = true;
                reader.Wait();
                Assert.That(nEmpty, Is.Zero);
                TestApp.Act("CUSTOMTABLE_DELETELINE");
                TestApp.Act("CUSTOMTABLE_RELOADFILE");
                // The deleted line was never saved, so reloading brings back the saved line with
                // Feed 30.
                Assert.That(TestApp.Ui(() => table.ComponentProperty["L0_Feed.Caption"]), Is.EqualTo("30"));
            }
            finally
            {
                File.Delete(szFile);
                TestApp.Ui(() => Cnc.RegistryVar.PutString(3980, szOpen));
            }
        }

        [Test]
        public void ProjectFilePreloadsItsPageIntoACustomScreen()
        {
            // A Scr_CustomXml made with true must already hold the project's page at construction.
            // The page name is read before the screen is disposed.
            Assert.That(TestApp.Ui(() => { using (Scr_CustomXml s = new Scr_CustomXml(true)) return Browser(s).PageName; }), Is.EqualTo("CustomPopup"));
        }

        [Test]
        public void SipActionsPickTheInputMethodByName()
        {
            // The input method the program makes current, as the CE input panel keeps it.
            System.Func<string> im = () => TestApp.Ui(() => new Microsoft.WindowsCE.Forms.InputPanel().CurrentInputMethod.Name);
            string szIM = im();
            try
            {
                // A style naming an existing input method makes it current, and _LG_ON picks
                // LargeKB.
                TestApp.Act("CUSTOMSIP_CUSTOM_KEYPAD_STYLE_Microsoft", 100);
                Assert.That(im(), Is.EqualTo("Microsoft"));
                TestApp.Act("CUSTOMSIP_CUSTOM_KEYPAD_LG_ON", 100);
                Assert.That(im(), Is.EqualTo("LargeKB"));
                // A style that names no input method leaves the current one.
                TestApp.Act("CUSTOMSIP_CUSTOM_KEYPAD_STYLE_NoSuchKeypad", 100);
                Assert.That(im(), Is.EqualTo("LargeKB"));
            }
            finally { TestApp.Act("CUSTOMSIP_CUSTOM_KEYPAD_STYLE_" + szIM, 100); }
        }

        /// <summary>
        /// Returns the first OCBrowser among c's direct children, or null if there is none. The
        /// custom screens keep their page in such a child.
        /// </summary>
        static OCBrowser Browser(Control c)
        {
            foreach (Control ch in c.Controls) if (ch is OCBrowser) return (OCBrowser)ch;
            return null;
        }

        /// <summary>
        /// Depth-first search for a visible TextBox, checking each child before descending into it.
        /// A hidden TextBox is still searched inside, and null comes back when none is found.
        /// </summary>
        static TextBox FirstTextBox(Control c)
        {
            foreach (Control ch in c.Controls)
            {
                if (ch is TextBox && ch.Visible) return (TextBox)ch;
                TextBox t = FirstTextBox(ch);
                if (t != null) return t;
            }
            return null;
        }
    }
}
