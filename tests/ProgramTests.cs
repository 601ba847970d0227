/*
 * NUnit tests that drive the program screens of the running MMI and check the files and controller
 * state they leave behind. Each test writes NC programs into the controller's NC folder with
 * NcPath and NcFile, then fires actions, soft keys or reflected private handlers through TestApp.
 * It reads the result back from the editor's OCText, the active screen's file list, the files on
 * disk or Cnc state. The helpers reach private fields and methods by reflection, and each lookup
 * names the screen class it expects to be active. The sleeps after UI calls give timers and
 * background refreshes time to settle before the next assert.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Calleno.OpenCNC.Threading;
using NUnit.Framework;
using Calleno.MMICommon;
using Calleno.MMICommon.OBControl;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace MMICommon.Tests
{
    /// <summary>Program screens: editor, file manager, main program, MDI, simulation, DNC.</summary>
    [TestFixture]
    public class ProgramTests : AppFixture
    {
        /// <summary>
        /// Backslashes in the NC folder become forward slashes before the name is joined, so a name
        /// such as "T_SUB/O9" resolves to a file inside a subfolder with one separator style
        /// throughout.
        /// </summary>
        static string NcPath(string szName) { return Path.Combine(Paths.CncDir.NC.Replace('\\', '/'), szName); }

        /// <summary>
        /// Creates or overwrites the file and returns the same path NcPath gives, so callers can
        /// read it back after a save.
        /// </summary>
        static string NcFile(string szName, string szText)
        {
            // File.WriteAllText with no encoding argument writes UTF-8 without a byte-order mark,
            // so test programs start directly with their first block.
            File.WriteAllText(NcPath(szName), szText);
            return NcPath(szName);
        }

        /// <summary>Makes szName (with szText) the edit program and opens the editor on it, as the PROGRAM key does.</summary>
        static string OpenEditor(string szName, string szText)
        {
            // Setting EditProgramName before ShowMenuProgram is what makes the editor load this
            // file rather than the previous edit program.
            string szPath = NcFile(szName, szText);
            TestApp.Ui(() => Cnc.EditProgramName = szName);
            TestApp.Act("ShowMenuProgram");
            // Polls up to 50 times at 100 ms (about 5 s) until the editor shows a file ending in
            // szName with non-empty text; if the limit runs out the loop just ends, and the 300 ms
            // sleep follows either way.
            for (int i = 0; i < 50 && !TestApp.Ui(() => EditorText().FileName.EndsWith(szName) && EditorText().Text.Length > 0); i++) MMI_Thread.Sleep(100);
            MMI_Thread.Sleep(300);
            return szPath;
        }

        /// <summary>
        /// The editor is looked up by its registered component name on the UI thread; the cast
        /// throws if that component is not an OCText.
        /// </summary>
        static OCText EditorText() { return TestApp.Ui(() => (OCText)ExtCompManager.FindCompInfo("ScrProgramEditor_Txt1").obj); }

        /// <summary>Presses and releases a key on the editor as the keyboard's messages reach it (the form previews it first).</summary>
        static void TypeKey(Keys k)
        {
            OCText t = EditorText();
            // Each message is passed to TextBox's non-public WndProc through reflection, with the
            // key code as wParam, so the key travels the control's own message handling rather
            // than a direct method call.
            foreach (int nMsg in new[] { 0x100, 0x101 })   // WM_KEYDOWN, WM_KEYUP
                TestApp.Ui(() => typeof(TextBox).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(t, new object[] { Message.Create(t.Handle, nMsg, (IntPtr)(int)k, IntPtr.Zero) }));
            // The 500 ms pause gives the editor's timer a tick to react to the key, such as
            // extending the block mark to the caret.
            MMI_Thread.Sleep(500);
        }

        static OCBrowser CycleInputPage()
        {
            // Only valid while a Scr_TxtEditor is active: GetValue throws if the active screen is
            // another type.
            Scr_CycleInput ci = (Scr_CycleInput)typeof(Scr_TxtEditor).GetField("m_scrCycleInput", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Sys.ScreenManager.ActiveScreen);
            return (OCBrowser)typeof(Scr_CycleInput).GetField("m_ocbCycleInput", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ci);
        }

        static OBFileList FileList()
        {
            ScreenBase scr = Sys.ScreenManager.ActiveScreen;
            // Uses the active screen's runtime type, so it serves any screen class that declares
            // its own m_OBFileList, such as the file manager and the main-program selector.
            return (OBFileList)scr.GetType().GetField("m_OBFileList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(scr);
        }

        /// <summary>The rows of the active screen's file list.</summary>
        static ListView FileRows()
        {
            return (ListView)typeof(OBFileList).GetField("m_FileListView", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(FileList());
        }

        static void FocusFile(string szName)
        {
            // The list is refreshed before focusing because the tests create files on disk behind
            // the screen's back; without it SetFocus could look for a name the list has not
            // loaded.
            TestApp.Ui(() => { OBFileList l = FileList(); l.RefreshFileList(); l.SetFocus(szName); });
            MMI_Thread.Sleep(1000);
        }

        /// <summary>Picks the focused item of the active screen's file list as Enter does.</summary>
        static void ActivateFile()
        {
            // The handler is invoked with a null sender and empty args, matching the signature the
            // ListView's ItemActivate event would use.
            TestApp.Ui(() => typeof(OBFileList).GetMethod("m_FileListView_ItemActivate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(FileList(), new object[] { null, EventArgs.Empty }));
            MMI_Thread.Sleep(500);
        }

        [Test]
        public void EditorOpensEditsAndSavesTheEditProgram()
        {
            // Three lines, so row 3 in the edit below is the M30 line.
            string szPath = OpenEditor("T_EDIT1", "O0001\r\nG00 X10.\r\nM30\r\n");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_TxtEditor>());
            Assert.That(TestApp.Ui(() => Sys.Fenubar.ActiveFenu), Does.StartWith("Program_"));
            StringAssert.Contains("T_EDIT1", TestApp.Prop("lbl_EditProgName1.Caption"));
            StringAssert.Contains("G00 X10.", TestApp.Ui(() => EditorText().Text));

            // Placing the caret at row 3, column 0 and replacing the empty selection inserts "G01
            // Y5." as its own line ahead of M30; Modified is set together with the text so the
            // save below has a change to write.
            TestApp.Ui(() => { OCText t = EditorText(); t.SetRowColumn(3, 0); t.SelectionText = "G01 Y5.\r\n"; t.Modified = true; });
            TestApp.Act("DoSaveFile");
            StringAssert.Contains("G01 Y5.", File.ReadAllText(szPath));
            // Reading as ASCII makes any UTF-8 byte-order mark show up as extra leading
            // characters, so this assert fails if the saver writes one.
            StringAssert.StartsWith("O0001\r\n", File.ReadAllText(szPath, System.Text.Encoding.ASCII), "no byte-order mark before the first block");
        }

        [Test]
        public void EditorCopiesAMarkedBlock()
        {
            // The trailing "%" line checks that a paste keeps the program's end marker as the last
            // line.
            string szPath = OpenEditor("T_BLOCK", "N1 G00 X0.\r\nN2 G01 X5.\r\nM30\r\n%\r\n");
            TestApp.Keys(Keys.F1, Keys.F4);   // EDIT, BLOCK MENU
            TestApp.Ui(() => EditorText().SetRowColumn(1, 0));
            // BLOCK START, Down twice (the editor's timer marks the lines up to the caret meanwhile), BLOCK END, on the keyboard
            foreach (Keys k in new[] { Keys.F1, Keys.Down, Keys.Down, Keys.F2 }) TypeKey(k);
            TestApp.Key(Keys.F4);             // BLOCK COPY
            TestApp.Ui(() => EditorText().SetRowColumn(3, 0));
            TestApp.Key(Keys.F5);             // BLOCK PASTE
            TestApp.Act("ExitBlockEdit");
            // Rows 1 and 2 were marked and copied, and the caret sits at row 3, column 0, so the
            // paste lands in front of M30 and gives the six lines shown.
            Assert.That(TestApp.Ui(() => EditorText().LineText), Is.EqualTo(new[] { "N1 G00 X0.", "N2 G01 X5.", "N1 G00 X0.", "N2 G01 X5.", "M30", "%" }));
            TestApp.Act("DoSaveFile");
            StringAssert.StartsWith("N1 G00 X0.\r\nN2 G01 X5.\r\nN1", File.ReadAllText(szPath));
        }

        [Test]
        public void EditorClipboardKeysCopyAndPasteTheText()
        {
            // No trailing newline: the copied text ends in "M30" and the paste below therefore
            // joins onto a line.
            OpenEditor("T_CLIP", "N1 G00 X0.\r\nM30");
            TestApp.Keys(Keys.F1, Keys.F6, Keys.F3);   // EDIT, next page, CLIPBOARD
            Assert.AreEqual("CopyPaste", TestApp.Fenu);
            TestApp.Keys(Keys.F5, Keys.F2);            // SELECT ALL, COPY
            // Row 2, column 3 is just after "M30".
            TestApp.Ui(() => EditorText().SetRowColumn(2, 3));
            TestApp.Key(Keys.F3);                      // PASTE
            // Pasting "N1 G00 X0.\r\nM30" at the end of "M30" gives "M30N1 G00 X0." followed by a
            // new "M30" line.
            Assert.That(TestApp.Ui(() => EditorText().LineText), Is.EqualTo(new[] { "N1 G00 X0.", "M30N1 G00 X0.", "M30" }));
            TestApp.Key(Keys.Escape);
        }

        [Test]
        public void FileManagerMakesCopiesRenamesAndDeletesFiles()
        {
            // Clears leftovers from an earlier run; File.Delete does nothing when the file is
            // absent.
            foreach (string s in new[] { "T_NEW", "T_COPY", "Z_REN" }) File.Delete(NcPath(s));
            TestApp.Act("ShowProgramFileMang");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_FileMgr>());

            // Answering "" to the name prompt is expected to bring up a message naming a valid
            // file name, which is answered OK; no file is created.
            StringAssert.Contains("valid file name", TestApp.AnsweringInTurn(() => Sys.ActionCenter.ProcessOld(null, new ActionEventArgs("DoNewFile")), "", "OK"));
            TestApp.AnsweringInTurn(() => Sys.ActionCenter.ProcessOld(null, new ActionEventArgs("DoNewFile")), "T_NEW");
            Assert.That(File.Exists(NcPath("T_NEW")), Is.True, "new");
            // A new file becomes the edit program and the editor opens on it, so the file manager
            // is shown again below.
            Assert.That(TestApp.Ui(() => Cnc.EditProgramName), Is.EqualTo("T_NEW"));
            Assert.That(TestApp.Active, Is.TypeOf<Scr_TxtEditor>());

            TestApp.Act("ShowProgramFileMang");
            FocusFile("T_NEW");
            TestApp.AnsweringInTurn(() => Sys.ActionCenter.ProcessOld(null, new ActionEventArgs("DoCopyFile")), "T_COPY");
            Assert.That(File.Exists(NcPath("T_COPY")), Is.True, "copy");

            // Z_REN exists before the rename, so the rename has to overwrite it; the "Yes" answers
            // that overwrite question.
            NcFile("Z_REN", "old\r\n");
            FocusFile("T_COPY");
            TestApp.AnsweringInTurn(() => Sys.ActionCenter.ProcessOld(null, new ActionEventArgs("DoRenameFile")), "Z_REN", "Yes");
            Assert.That(File.Exists(NcPath("Z_REN")) && !File.Exists(NcPath("T_COPY")), Is.True, "rename over an existing file, agreed");

            FocusFile("Z_REN");
            TestApp.AnsweringInTurn(() => Sys.ActionCenter.ProcessOld(null, new ActionEventArgs("DoDelFile")), "Yes");
            Assert.That(File.Exists(NcPath("Z_REN")), Is.False);
            // Checks the list as well as the disk, so a delete that leaves a stale row fails here.
            Assert.That(TestApp.Ui(() => FileRows().Items.Cast<ListViewItem>().Any(i => i.Text == "Z_REN")), Is.False, "the last row goes with its file");

            // T_SUBO9 is the folder name and file name joined without a separator; it exists to
            // prove the delete inside the folder builds the path with one.
            Directory.CreateDirectory(NcPath("T_SUB"));
            NcFile("T_SUB/O9", "M30\r\n");
            NcFile("T_SUBO9", "M30\r\n");
            try
            {
                FocusFile("T_SUB");
                // Activating the folder row enters T_SUB, so later FileList calls work inside it.
                ActivateFile();
                TestApp.Ui(() => FileList().CopyFile(NcPath("T_SUB/O9"), NcPath("T_SUB/O8")));
                // Finds the row whose text is "O8" and asks the list for the file name at that
                // index; folder rows come first, so a file-row index that ignored them would name
                // the wrong entry. FindIndex gives -1 when no row matches.
                Assert.That(TestApp.Ui(() => FileList().GetFileName(FileRows().Items.Cast<ListViewItem>().ToList().FindIndex(i => i.Text == "O8"))), Is.EqualTo("O8"), "the copy's row, after the folder rows, names its file");
                FocusFile("O9");
                TestApp.AnsweringInTurn(() => Sys.ActionCenter.ProcessOld(null, new ActionEventArgs("DoDelFile")), "Yes");
                Assert.That(File.Exists(NcPath("T_SUB/O9")), Is.False, "the file in the folder is deleted");
                Assert.That(File.Exists(NcPath("T_SUBO9")), Is.True, "not the file named by folder and file joined");
            }
            finally
            {
                // Recursive delete in finally removes the folder and its files even when an assert
                // fails.
                Directory.Delete(NcPath("T_SUB"), true);
                File.Delete(NcPath("T_SUBO9"));
            }
        }
    
        [Test]
        public void DiskOutCopiesTheCheckedProgramToTheUSBDisk()
        {
            NcFile("T_OUT", "O0003\r\nM30\r\n");
            // True when the test creates /USBDisk itself; only then does the finally remove the
            // folder, so a disk already present is left alone.
            bool bPlugged = !Directory.Exists("/USBDisk");
            Directory.CreateDirectory("/USBDisk");   // the USB disk is plugged in (\USBDisk, external disk parameter 3915 = 1)
            try
            {
                TestApp.Act("ShowProgramFileMang");
                TestApp.Act("DoOutputToDisk");
                // The I/O panel is a private child of Scr_FileMgr, reached by reflection to read
                // its visibility.
                Scr_FileI_O io = TestApp.Ui(() => (Scr_FileI_O)typeof(Scr_FileMgr).GetField("m_scrFileI_O", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Sys.ScreenManager.ActiveScreen));
                Assert.That(TestApp.Ui(() => io.Visible), Is.True);
                TestApp.Ui(() => { OBFileList l = (OBFileList)typeof(Scr_FileI_O).GetField("m_FileSrc", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(io); l.RefreshFileList(); l.SetFocus("T_OUT"); });
                MMI_Thread.Sleep(1000);
                TestApp.Act("DoI_E_SelectFile");
                // The extra 1500 ms wait lets the copy finish before the target file is read.
                TestApp.Act("DoI_E_CopyFile", 1500);
                Assert.That(File.ReadAllText("/USBDisk/T_OUT"), Is.EqualTo("O0003\r\nM30\r\n"));
                TestApp.Act("DoI_E_Exit");
                Assert.That(TestApp.Ui(() => io.Visible), Is.False);
            }
            finally
            {
                File.Delete("/USBDisk/T_OUT");
                if (bPlugged) Directory.Delete("/USBDisk");
            }
        }

        [Test]
        public void SelectMainProgramMakesThePickedFileTheMainProgram()
        {
            NcFile("T_MAIN", "O0002\r\nM30\r\n");
            TestApp.Act("DoSelectMainProg");
            // DoSelectMainProg opens the file selector with its own soft-key set, checked below as
            // "SelectMainProg".
            Assert.That(TestApp.Active, Is.TypeOf<Scr_FileSel>());
            Assert.That(TestApp.Ui(() => Sys.Fenubar.ActiveFenu), Is.EqualTo("SelectMainProg"));
            FocusFile("T_MAIN");
            ActivateFile();
            // Activating the focused file is expected to assign it as main program at index 1.
            Assert.That(TestApp.Ui(() => Cnc.State.MainProgram(1)), Is.EqualTo("T_MAIN"));
        }
    
        [Test]
        public void MDIKeepsTheTypedBlockInMDIBlock()
        {
            TestApp.Ui(() => { Cnc.State[5] = (int)Cnc.ECncMode.MDI; Cnc.PLC.RRegister[13] = 3; });   // the mode switch at MDI, as the PLC reports it
            // The 800 ms wait gives the MDI screen time to open and create MDIBlock.
            TestApp.Act("DoMDI", 800);
            Assert.That(TestApp.Active, Is.TypeOf<Scr_MDI>());
            Assert.That(File.Exists(NcPath("MDIBlock")), Is.True);
            TestApp.Ui(() =>
            {
                ScreenBase scr = Sys.ScreenManager.ActiveScreen;
                // LtMDI_InfoNo is a private list on the MDI screen; its item at index 1 holds the
                // OCText in the public field m_octMDI where the block is typed.
                System.Collections.IList l = (System.Collections.IList)scr.GetType().GetField("LtMDI_InfoNo", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(scr);
                OCText t = (OCText)l[1].GetType().GetField("m_octMDI").GetValue(l[1]);
                t.Text = "G91 G01 X1. F100";
                t.Modified = true;
            });
            // DoMDIOk closes the MDI screen and writes the typed block into MDIBlock.
            TestApp.Act("DoMDIOk");
            Assert.That(TestApp.Active, Is.Not.TypeOf<Scr_MDI>());
            StringAssert.Contains("G91 G01 X1. F100", File.ReadAllText(NcPath("MDIBlock")));
            // Puts the mode back to AUTO and clears the register so later tests start outside MDI.
            TestApp.Ui(() => { Cnc.State[5] = (int)Cnc.ECncMode.AUTO; Cnc.PLC.RRegister[13] = 0; });
        }
    
        [Test]
        public void MDIClearIsKeptInMDIBlock()
        {
            // Seeds MDIBlock with a block so the clear has something to remove.
            NcFile("MDIBlock", "G91 G01 X1. F100\r\n");
            TestApp.Ui(() => { Cnc.State[5] = (int)Cnc.ECncMode.MDI; Cnc.PLC.RRegister[13] = 3; });
            TestApp.Act("DoMDI", 800);
            TestApp.Act("DoClearMDI");
            TestApp.Act("DoExitMDI");
            // Trim lets a file holding only whitespace or line breaks count as empty.
            Assert.That(File.ReadAllText(NcPath("MDIBlock")).Trim(), Is.Empty);
            TestApp.Ui(() => { Cnc.State[5] = (int)Cnc.ECncMode.AUTO; Cnc.PLC.RRegister[13] = 0; });
        }

        [Test]
        public void SimulationDrawsTheEditProgram()
        {
            NcFile("T_SIMU", "G00 X10. Y20.\r\nG01 Z-1. F100\r\nM30\r\n");
            TestApp.Ui(() => Cnc.EditProgramName = "T_SIMU");
            // The 1000 ms wait lets the simulation screen load the edit program before its view is
            // read.
            TestApp.Act("ShowMenuSimulation", 1000);
            Assert.That(TestApp.Active, Is.TypeOf<Scr_Simu>());
            OCSimuView v = TestApp.Ui(() => (OCSimuView)typeof(Scr_Simu).GetField("m_ocsSimu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Sys.ScreenManager.ActiveScreen));
            StringAssert.EndsWith("T_SIMU", TestApp.Ui(() => v.MainProgram));
            // The property comes back as text, so it is compared to "True" ignoring case.
            Assert.That(TestApp.Prop("Coord_Simulation_CBDefAxis1.Visible"), Is.EqualTo("True").IgnoreCase);
        }

        [Test]
        public void SimulationSettingsKeepTheRangeAndRefuseBadColours()
        {
            TestApp.Act("DoSimuSetting");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_SimuParam>());
            TestApp.Ui(() =>
            {
                OCBrowser b = (OCBrowser)typeof(Scr_SimuParam).GetField("m_ocbSimuParam", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Sys.ScreenManager.ActiveScreen);
                // Start "N20" fits and is saved; end "N123456789" is 10 characters, which the
                // assert at the end expects to be dropped and stored as " ".
                b.ComponentProperty["Inp_Start.Value"] = "N20";
                b.ComponentProperty["Inp_End.Value"] = "N123456789";
            });
            string szShown = TestApp.AnsweringInTurn(() =>
            {
                OCBrowser b = (OCBrowser)typeof(Scr_SimuParam).GetField("m_ocbSimuParam", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Sys.ScreenManager.ActiveScreen);
                b.SetFocusTo("Inp_PathR");
                // The value goes on the background browser's input line and ProcessKeyInFinish
                // applies it to the focused field, as Enter would; 300 draws the range message
                // answered with OK.
                Sys.BackgndBrowser.ComponentProperty["Inl_Inputbox.Value"] = "300";
                b.ProcessKeyInFinish();
            }, "OK");
            StringAssert.Contains("allowed range", szShown);
            // A range that is no number is refused as well, and the save goes on.
            TestApp.AnsweringInTurn(() =>
            {
                OCBrowser b = (OCBrowser)typeof(Scr_SimuParam).GetField("m_ocbSimuParam", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Sys.ScreenManager.ActiveScreen);
                b.SetFocusTo("Inp_XMin");
                Sys.BackgndBrowser.ComponentProperty["Inl_Inputbox.Value"] = "abc";
                b.ProcessKeyInFinish();
            }, "OK");
            // Read before DoOK so the assert can show the refused 300 did not replace the stored
            // value.
            int nPath = TestApp.Ui(() => Cnc.RegistryVar[4001]);
            TestApp.Act("DoOK");
            Assert.That(TestApp.Ui(() => Cnc.RegistryVar[4001]), Is.EqualTo(nPath), "the refused colour is not saved");
            Assert.That(TestApp.Ui(() => Cnc.RegistryVar.GetString(4004)), Is.EqualTo("N20"));
            Assert.That(TestApp.Ui(() => Cnc.RegistryVar.GetString(4006)), Is.EqualTo(" "), "an end of 8 or more characters is not kept");
        }
    
        /// <summary>
        /// Start sets DNC mode and busy status, as a running cycle would report; stop puts back
        /// AUTO and READY.
        /// </summary>
        static void CycleStart(bool bStart)
        {
            TestApp.Ui(() =>
            {
                Cnc.State[5] = (int)(bStart ? Cnc.ECncMode.Dnc : Cnc.ECncMode.AUTO);
                Cnc.State[6] = (int)(bStart ? Cnc.ECncStatus.Busy : Cnc.ECncStatus.READY);
            });
        }

        [Test]
        public void DNCFeedsThePickedOutsideFileOnCycleStart()
        {
            // A fresh folder under the temp path, named with the first 8 hex digits of a GUID,
            // keeps runs from sharing files.
            string szDir = Path.Combine(Path.GetTempPath(), "s2dnc_" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(szDir);
            try
            {
                string szText = "G00 X1.\r\nG01 Y2. F100\r\nM30\r\n";
                File.WriteAllText(Path.Combine(szDir, "PART.NC"), szText);

                // The dialog handler types the folder into the location box, sends Return to move
                // there, sets the file name and calls the private ProcessInput as the dialog's
                // accept step.
                TestApp.AnsweringInTurn(() => Sys.ActionCenter.ProcessOld(null, new ActionEventArgs("ShowDNCProgFileMang")), new Action<Form>(dlg =>
                {
                    Calleno.MMICommon.Dialog.Frm_FileDialog f = (Calleno.MMICommon.Dialog.Frm_FileDialog)dlg;
                    ((TextBox)typeof(Calleno.MMICommon.Dialog.Frm_FileDialog).GetField("TxtLocation", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f)).Text = szDir;
                    f.TxtLocation_KeyDown(null, new KeyEventArgs(Keys.Return));
                    f.FileName = "PART.NC";
                    typeof(Calleno.MMICommon.Dialog.Frm_FileDialog).GetMethod("ProcessInput", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, null);
                }));
                StringAssert.EndsWith("PART.NC", DNCVar.DNC_FileName);
                // Picking a DNC file makes "FILEDNC" the main program.
                Assert.That(TestApp.Ui(() => Cnc.State.MainProgram(1)), Is.EqualTo("FILEDNC"));

                // Free space in the controller's DNC buffer before the run starts.
                int nFree = TestApp.Ui(() => Cnc.DNC.GetBufferSize());
                CycleStart(true);
                MMI_Thread.Sleep(1000);
                // The text is 9 + 14 + 5 = 28 characters, so after the start the free space must
                // be exactly 28 less than before.
                Assert.That(TestApp.Ui(() => Cnc.DNC.GetBufferSize()), Is.EqualTo(nFree - szText.Length), "the whole file went to the controller's DNC buffer");
                TestApp.Act("DoSelectMainProg");
                TestApp.Act("ExitSelectMainProg");
                Assert.That(TestApp.Ui(() => Cnc.DNC.GetBufferSize()), Is.EqualTo(nFree - szText.Length), "leaving the main-program choice during the run keeps the fed data");
                CycleStart(false);

                // Pointing DNC at a file that does not exist makes the next cycle start show a
                // "cannot be read" message.
                DNCVar.DNC_FileName = Path.Combine(szDir, "MISSING.NC");
                string szShown = TestApp.AnsweringInTurn(() => CycleStart(true), "OK");
                StringAssert.Contains("cannot be read", szShown);
            }
            finally
            {
                // Cleanup stops the cycle, resets the DNC data and clears main program 1 so later
                // tests do not run the DNC file.
                CycleStart(false);
                TestApp.Act("ResetDNCData");
                TestApp.Ui(() => Cnc.AssignMainProgram(1, "", 0, 1));
                Directory.Delete(szDir, true);
            }
        }
    
        [Test]
        public void EditorReplacesAllMatchesAndRefusesEditsWhileThePLCLocksIt()
        {
            string szPath = OpenEditor("T_REPL", "G01 X1.\r\nG01 X2.\r\nM30\r\n");
            TestApp.Act("ShowMenuReplace");
            TestApp.Ui(() =>
            {
                Scr_MMIReplace box = (Scr_MMIReplace)typeof(Scr_TxtEditor).GetField("m_ReplaceBox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Sys.ScreenManager.ActiveScreen);
                box.FindInput = "G01";
                box.ReplaceInput = "G02";
            });
            // The replace-all message is answered with OK; its text must report success.
            StringAssert.Contains("Replace ok", TestApp.AnsweringInTurn(() => Sys.ActionCenter.ProcessOld(null, new ActionEventArgs("DoReplaceAll")), "OK"));
            TestApp.Act("DoCancelReplace");
            Assert.That(TestApp.Ui(() => EditorText().Text), Does.Not.Contain("G01").And.Contains("G02 X2."));
            TestApp.Act("DoSaveFile");
            StringAssert.Contains("G02 X1.", File.ReadAllText(szPath));

            int nLines = TestApp.Ui(() => EditorText().LineCount);
            // With this PLC bit set the editor refuses edits; the insert below must show the lock
            // message and leave the line count as it was.
            TestApp.Ui(() => Cnc.PLC.CBit[89] = 255);
            StringAssert.Contains("locked by the PLC", TestApp.AnsweringInTurn(() => Sys.ActionCenter.ProcessOld(null, new ActionEventArgs("DoInsertLine")), "OK"));
            Assert.That(TestApp.Ui(() => EditorText().LineCount), Is.EqualTo(nLines));
            // Clearing the bit again lets the same insert add one line.
            TestApp.Ui(() => Cnc.PLC.CBit[89] = 0);
            TestApp.Act("DoInsertLine");
            Assert.That(TestApp.Ui(() => EditorText().LineCount), Is.EqualTo(nLines + 1));
            TestApp.Act("DoSaveFile");
        }

        [Test]
        public void CycleInputInsertsTheCycleBlock()
        {
            OpenEditor("T_CYC", "G00 X0. Y0.\r\nM30\r\n");
            TestApp.Act("DoInsertCycle");
            Assert.That(TestApp.Ui(() => Sys.Fenubar.ActiveFenu), Is.EqualTo("FenuSpace"));
            // Calls the editor's cycle-menu handler directly with "SHOW::G81", as picking G81 from
            // the cycle list would.
            TestApp.Ui(() => ((Scr_TxtEditor)Sys.ScreenManager.ActiveScreen).Scr_Menu_DoCycleSelected(null, "SHOW::G81"));
            MMI_Thread.Sleep(500);
            Assert.That(TestApp.Ui(() => Sys.Fenubar.ActiveFenu), Is.EqualTo("CycleInputOk"));
            TestApp.Ui(() =>
            {
                OCBrowser b = CycleInputPage();
                b.ComponentProperty["Inp_Abs_X.Value"] = "10.";
                b.ComponentProperty["Inp_Abs_Z.Value"] = "-3.";
                b.ComponentProperty["Inp_R.Value"] = "2.";
                b.ComponentProperty["Inp_F.Value"] = "100";
            });
            TestApp.Act("ScrCanCycleDoInputOk");
            // Fields appear in the order X, Z, R, F with the empty Y left out, so the block ends "
            // X10. Z-3. R2. F100;".
            Assert.That(TestApp.Ui(() => EditorText().LineText[1]), Does.StartWith("G81").And.EndsWith(" X10. Z-3. R2. F100;"));
            Assert.That(TestApp.Ui(() => Sys.Fenubar.ActiveFenu), Does.StartWith("Program_"));
            // Escape leaves the cycle list for the program keys.
            TestApp.Act("DoInsertCycle");
            // Escape closes the cycle list that DoInsertCycle opened.
            TestApp.Key(Keys.Escape);
            Assert.That(TestApp.Ui(() => Sys.Fenubar.ActiveFenu), Does.StartWith("Program_"));
            TestApp.Act("DoSaveFile");
        }

        [Test]
        public void EditCycleShowsTheLinesValuesAndReplacesTheLine()
        {
            OpenEditor("T_CYCED", "G81 X10. Z-3. R2. F100;\r\nM30\r\n");
            TestApp.Ui(() => EditorText().SetRowColumn(1, 0));
            TestApp.Act("DoEditCycle");
            Assert.That(TestApp.Ui(() => Sys.Fenubar.ActiveFenu), Is.EqualTo("CycleEditInputOk"));
            // Each input is filled from the G81 line's own words; the line has no Y, so Abs_Y
            // stays empty.
            Assert.That(TestApp.Ui(() => new[] { "Abs_X", "Abs_Y", "Abs_Z", "R", "F" }.Select(s => CycleInputPage().ComponentProperty["Inp_" + s + ".Value"]).ToArray()),
                Is.EqualTo(new[] { "10.", "", "-3.", "2.", "100" }));
            // A value cleared leaves the block.
            TestApp.Ui(() => { CycleInputPage().ComponentProperty["Inp_Abs_Z.Value"] = "-5."; CycleInputPage().ComponentProperty["Inp_R.Value"] = ""; });
            // Z becomes -5. and R is cleared, so the rewritten line has no R word and still
            // replaces the old one, keeping two lines.
            TestApp.Act("ScrCanCycleDoInputOk");
            Assert.That(TestApp.Ui(() => EditorText().LineText), Has.Length.EqualTo(2).And.Some.Match(@"^G81 +X10\. Z-5\. F100;$"));
            TestApp.Act("DoSaveFile");

            // A line that ends in an address with no value opens as well.
            OpenEditor("T_CYCEND", "G81 X10. Z-3. R2. F\r\nM30\r\n");
            TestApp.Ui(() => EditorText().SetRowColumn(1, 0));
            TestApp.Act("DoEditCycle");
            Assert.That(TestApp.Ui(() => Sys.Fenubar.ActiveFenu), Is.EqualTo("CycleEditInputOk"));
            // An address with no value at the line's end, here "F", must not stop the other values
            // from loading.
            Assert.That(TestApp.Ui(() => CycleInputPage().ComponentProperty["Inp_Abs_X.Value"]), Is.EqualTo("10."));
        }

        [Test]
        public void TeachWritesTheMachinePositionIntoTheProgram()
        {
            // Positions are held in thousandths of a unit: 12500 and -3000 appear in the program
            // as X12.500 and Y-3.000.
            TestApp.Ui(() => { Cnc.State[181] = 12500; Cnc.State[182] = -3000; });
            OpenEditor("T_TEACH", "M30\r\n");
            TestApp.Act("ShowMenuTeach");
            TestApp.Act("DoLineCutTeach");
            StringAssert.Contains("G01 X12.500 Y-3.000", TestApp.Ui(() => EditorText().Text));
            TestApp.Act("DoSaveFile");
            TestApp.Act("ExitProgramTeach");
            // Sets the positions back to zero for later tests.
            TestApp.Ui(() => { Cnc.State[181] = 0; Cnc.State[182] = 0; });
        }
    }
}
