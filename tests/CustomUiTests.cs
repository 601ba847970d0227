using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Calleno.OpenCNC.Threading;
using NUnit.Framework;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using OCBrowser = Calleno.OpenCNC.Forms.OCBrowser;
using Control = System.Windows.Forms.Control;

namespace MMICommon.Tests
{
    [TestFixture]
    public class CustomUiTests : AppFixture
    {
        static void Key(Keys k) { TestApp.Ui(() => Sys.ScreenManager.On_KeyDown(null, new KeyEventArgs(k))); MMI_Thread.Sleep(400); }

        [Test]
        public void CustomF3ShowsTheMakerPageAndItsAttributesAndPopups()
        {
            TestApp.Act("DoCustomF3");
            Assert.That(TestApp.Active, Is.SameAs(ScreenManager.Screen_CustomXML));
            Assert.That(TestApp.Prop("Lab_Title.Caption"), Is.EqualTo("STR::MMI::CustomUi::Title"));
            TestApp.Act("CUSTOMATTR_Lab_Note.Caption=Custom page OK");
            Assert.That(TestApp.Prop("Lab_Note.Caption"), Is.EqualTo("Custom page OK"));
            TestApp.Act("COMP_FILELTFOCUS_Lst_Files");
            Assert.That(TestApp.Ui(() => ExtCompManager.focusedExtObj), Is.SameAs(TestApp.Ui(() => ExtCompManager.FindCompInfo("Lst_Files").obj)));

            TestApp.Ui(() => Cnc.PLC.RRegister[100] = 321);
            TestApp.Act("POPUPPAN_CustomPanel.xml");
            Assert.That(TestApp.Prop("Lab_Msg.Caption"), Is.EqualTo("STR::MMI::CustomUi::PanelMsg"));
            System.Func<bool> panelShown = () => TestApp.Ui(() => { foreach (Control c in ScreenManager.Screen_CustomXML.Controls) if (c is Scr_PopupCustomPanel) return c.Visible; return false; });
            Assert.That(panelShown(), Is.True);
            TestApp.Act("DOCLOSEPOPUP");
            Assert.That(panelShown(), Is.False);

            TestApp.Act("POPUPXML_CustomPopup.xml_W=400_H=200_X=200_Y=120", 800);
            Assert.That(TestApp.Active, Is.SameAs(ScreenManager.Screen_PopupCustomXML));
            Assert.That(TestApp.Prop("Lab_R100Value.Caption"), Is.EqualTo("321"));
        }

        [Test]
        public void F12AndShowHelpWindowShowTheHelpOfTheActivePage()
        {
            TestApp.Act("DoCustomF3");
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
            TestApp.Ui(() => typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Application.OpenForms[0], new object[] { new KeyEventArgs(Keys.F17 | Keys.Divide) }));
            MMI_Thread.Sleep(400);
            Assert.That(TestApp.Active.GetType().Name, Is.EqualTo("Scr_Alarm"));

            TestApp.Home();
            TestApp.Ui(() => Cnc.PLC.RRegister[5998] = 1);
            MMI_Thread.Sleep(400);
            TestApp.Ui(() => Cnc.PLC.RRegister[5998] = 0);
            Assert.That(TestApp.Active, Is.SameAs(ScreenManager.Screen_CustomXML));

            TestApp.Home();
            TestApp.Ui(() => Cnc.PLC.CBit[96] = 1);
            MMI_Thread.Sleep(400);
            TestApp.Ui(() => Cnc.PLC.CBit[96] = 0);
            Assert.That(TestApp.Active.GetType().Name, Is.EqualTo("Scr_FileMgr"));
        }

        [Test]
        public void SpecialActionsSetTheBackgroundPageAndTitle()
        {
            TestApp.Act("PUTMAINTITLE_Custom title");
            Assert.That(TestApp.Ui(() => Sys.BackgndBrowser.ComponentProperty["Lab_ScreenTitle.Caption"]), Is.EqualTo("Custom title"));
            TestApp.Act("BACKGNDATTR_Lab_Hint.Caption=Custom hint");
            Assert.That(TestApp.Ui(() => Sys.BackgndBrowser.ComponentProperty["Lab_Hint.Caption"]), Is.EqualTo("Custom hint"));
        }

        [Test]
        public void ScreenSaverBlanksTellsThePlcAndStopsOnAKey()
        {
            TestApp.Ui(() => Cnc.Param[3225] = 5);
            try
            {
                MMI_Thread.Sleep(1000);
                // The pointer's place is seen first, so the move event of the black form appearing
                // under it is no movement (under X the form gets one on showing).
                TestApp.Ui(() => Sys.ScreenSaver.MouseMove(null, new MouseEventArgs(MouseButtons.None, 0, Cursor.Position.X, Cursor.Position.Y, 0)));
                TestApp.Act("DoScreenSaver", 1300);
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
            TestApp.Act("DoCustomF3");
            TestApp.Ui(() => Browser(ScreenManager.Screen_CustomXML).SetFocusTo("Inp_R100"));
            foreach (string szTyped in new[] { "abc", "42" })
            {
                TestApp.Act("DoAbsoluteModifyValue");
                Assert.That(TestApp.Active, Is.TypeOf<Scr_PopupInput>());
                TestApp.Ui(() =>
                {
                    TextBox t = FirstTextBox(Sys.ScreenManager.ActiveScreen);
                    t.Text = szTyped;
                    typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(t, new object[] { new KeyEventArgs(Keys.Return) });
                });
                MMI_Thread.Sleep(400);
                Assert.That(TestApp.Active, Is.SameAs(ScreenManager.Screen_CustomXML));
            }
            Assert.That(TestApp.Prop("Inp_R100.Value"), Is.EqualTo("42"));
            Assert.That(TestApp.Ui(() => Cnc.PLC.RRegister[100]), Is.EqualTo(42));
        }

        [Test]
        public void TouchKeyboardTypesIntoTheFocusedField()
        {
            bool bTouch = Machine.Param.isTouchEnable;
            Machine.Param.isTouchEnable = true;
            try
            {
                TestApp.Act("DoCustomF3");
                TestApp.Ui(() => Browser(ScreenManager.Screen_CustomXML).SetFocusTo("Inp_R100"));
                TestApp.Ui(() => Sys.ActionCenter.ProcessOld(ScreenManager.Screen_CustomXML, new Calleno.OpenCNC.Forms.ActionEventArgs("CustomKeyBoard")));
                MMI_Thread.Sleep(400);
                Assert.That(TestApp.Active, Is.TypeOf<Scr_KeyBoard>());
                Assert.That(TestApp.Prop("SYNTECKEYBOARDRANGEHINT.Caption"), Does.Contain("9999"));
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
            TestApp.Act("ShowAppHome");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_AppHome>());
            TestApp.Ui(() =>
            {
                ListView lv = null;
                foreach (Control c in Sys.ScreenManager.ActiveScreen.Controls) if (c is ListView) lv = (ListView)c;
                Assert.That(lv.Items.Count, Is.EqualTo(2));
                lv.FocusedItem = lv.Items[1];
            });
            TestApp.Act("DoOpenApp");
            Assert.That(TestApp.Active, Is.Not.TypeOf<Scr_AppHome>());
        }

        [Test]
        public void FileSystemPopupOpens()
        {
            TestApp.Act("DoShowCallenoFileSystem");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_CallenoFileSystem>());
        }

        [Test]
        public void PluginsStayBehindTheirOption()
        {
            // Function 13 is off in the stand-in's settings, so the host loads no plug-in.
            Assert.That(Machine.isEnablePlugIn, Is.False);
            Assert.That(TestApp.Ui(() => new Plugin().GetAllPlugin().Count), Is.EqualTo(0));
            Assert.That(TestApp.Ui(() => Sys.ScreenManager.PluginExits("ExamplePlugin")), Is.False);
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
                File.WriteAllText(szDir + "Config/DllAction.config", "<Config><DllActionDecl><DllAction><ID>Example</ID><FileName>ExamplePlugin.dll</FileName>" +
                    "<NameSpace>ExamplePlugin</NameSpace><ClassName>ExampleAction</ClassName><ProcName>Run</ProcName></DllAction></DllActionDecl></Config>");
                TestApp.Act("DLL_Example");
                Assert.That(TestApp.Ui(() => Sys.BackgndBrowser.ComponentProperty["Lab_Hint.Caption"]), Is.EqualTo("Example DllAction on Scr_PosCoord"));
            }
            finally { Directory.Delete(szDir, true); }
        }

        static OCBrowser Browser(Control c)
        {
            foreach (Control ch in c.Controls) if (ch is OCBrowser) return (OCBrowser)ch;
            return null;
        }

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
