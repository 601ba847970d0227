/*
 * Runs the backup, restore, auto-backup and boot-picture screens end to end through TestApp. Each
 * test fires screen actions or keys and answers the message and file boxes with Yes, the temp
 * directory m_szDir and, where asked, a file name. It then opens the zip it made with SharpZipLib
 * and checks the entries and the comment. Items are chosen by writing into the array from
 * Scr_SelectItem.GetSelectItemList, which the select screen reads, and BackupAs wraps the common
 * select, name and confirm steps. Controller values a test changes are read first and put back in
 * finally blocks, because later tests share the running program.
 */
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
    /// <summary>Backup, restore and the boot picture.</summary>
    [TestFixture]
    public class BackupTests : TempDirFixture
    {
        [Test]
        public void BackupRefusesAnEmptySelection()
        {
            TestApp.Act("DoShowBackupTips");
            Assert.That(TestApp.Active.GetType().Name, Is.EqualTo("Scr_Backup"));
            TestApp.Act("DoShowSelectItem");
            bool[] b = Scr_SelectItem.GetSelectItemList();
            // The clone keeps the current ticks so they can be copied back. Clearing b in place is
            // what leaves the screen with no item selected, because the screen reads this same
            // array.
            bool[] old = (bool[])b.Clone();
            Array.Clear(b, 0, b.Length);
            // Answering runs the action, answers its boxes with Yes and the folder, and returns
            // the texts the boxes showed. The refusal is then searched for among those texts.
            List<string> p = TestApp.Answering(() => TestApp.Act("DoSelectBackupLoc"), DialogResult.Yes, m_szDir);
            // The ticks are copied back before the assert. That way a failing assertion still
            // leaves the shared selection as later tests expect it.
            Array.Copy(old, b, b.Length);
            Assert.That(p, Has.Some.Contains("No item is selected"));
        }

        [Test]
        public void BackupZipsTheChosenItemsAndRestorePutsThemBack()
        {
            // Every value the restore touches is read here: the parameter, the status, mill tool
            // 1, the edit program name and drive parameter 101 of axis 3. The finally block can
            // then put each one back whatever fails.
            int nSaved = Cnc.Param[401], nStatus = Cnc.State[6];
            string szSri = Path.Combine(Paths.CncDir.Param.Replace('\\', '/'), "SriParam.dat");
            Cnc.TMillTool tool = TestApp.Ui(() => Cnc.ToolTable.Mill[1]);
            string szEdit = TestApp.Ui(() => Cnc.EditProgramName);
            object drive = TestApp.DriveParam(3, 101);
            try
            {
                // 4321 is the value the backup must capture. It is overwritten with 777 after the
                // zip is made and must come back after the restore.
                Calleno.KrnlAPI.SerialServo.API.AxisParamPutValue(3, 101, 4321);
                TestApp.Act("DoShowBackupTips");
                TestApp.Act("DoShowSelectItem");
                // Remote I/O is offered once the controller has one of its files.
                File.Delete(szSri);
                Assert.IsFalse(TestApp.Ui(() => SriBox().Enabled));
                File.WriteAllText(szSri, "sri 7");
                // The select screen is shown again so that it checks for SriParam.dat anew, now
                // that the file exists.
                TestApp.Act("DoShowSelectItem");
                Assert.IsTrue(TestApp.Ui(() => SriBox().Enabled));
                // All items but the system backup: the backup holds each item the controller has.
                bool[] b = Scr_SelectItem.GetSelectItemList();
                for (int i = 0; i < b.Length; i++) b[i] = i != (int)Scr_SelectItem.SelectItem.CALLENO_BACKUP;
                TestApp.Answering(() => TestApp.Act("DoSelectBackupLoc"), DialogResult.Yes, m_szDir);
                // The topmost text box takes the name and the lowest one the comment. The name T7
                // becomes the zip's prefix, found below as T7_MB_*.zip, and the comment becomes
                // the zip comment.
                TestApp.Ui(() => TextBoxes().OrderBy(t => t.Top).First().Text = "T7");
                TestApp.Act("DoEditFileCommit");
                TestApp.Ui(() => TextBoxes().OrderBy(t => t.Top).Last().Text = "s7 backup");
                TestApp.Act("DoQueryTips");
                Assert.That(TestApp.Answering(() => TestApp.Act("DoBackupFile", 1500), DialogResult.Yes, m_szDir), Is.EqualTo(new[] { "Backup finished." }));
                string szZip = Directory.GetFiles(m_szDir, "T7_MB_*.zip").Single();
                using (ZipFile z = new ZipFile(szZip))
                {
                    // Each entry name is cut at its first '/', so 'Parameter/param.dat' counts as
                    // 'Parameter'. SupersetOf lets the zip hold further folders beyond the listed
                    // ones.
                    Assert.That(z.Cast<ZipEntry>().Select(e => e.Name.Split('/')[0]).Distinct(), Is.SupersetOf(new[] { "Ladder", "Parameter", "Registry", "AlarmMacro", "OCRes", "HistoryAlarm", "OPLog", "DriverParameter", "SystemInfoTxt", "AuthoData", "SriParameter" }));
                    foreach (string szEntry in new[] { "Parameter/param.dat", "Parameter/Param.txt", "Registry/Registry.dat", "Registry/ToolTable.dat", "SriParameter/SriParam.dat" }) Assert.IsNotNull(z.GetEntry(szEntry), szEntry);
                    // StartsWith is used because the zip comment can carry more text after what
                    // was typed.
                    StringAssert.StartsWith("s7 backup", z.ZipFileComment);
                }

                // Everything the restore brings back is changed after the backup: numbers by 7,
                // texts to other values. The asserts after the installer run can then only pass if
                // the restored values came from the zip.
                TestApp.Ui(() =>
                {
                    Cnc.Param[401] = nSaved + 7;
                    Cnc.ToolTable.Mill[1] = new Cnc.TMillTool { LengthGeometry = tool.LengthGeometry + 7 };
                    Cnc.EditProgramName = "T_CHANGED";
                });
                File.WriteAllText(szSri, "changed");
                Calleno.KrnlAPI.SerialServo.API.AxisParamPutValue(3, 101, 777);
                TestApp.Home();
                TestApp.Ui(() => Sys.ActionCenter.ChangeFenu("SystemManager"));
                // F2 on the SystemManager keys starts the restore. Its boxes are answered with the
                // folder and then the zip's file name.
                TestApp.Answering(() => TestApp.Key(Keys.F2), DialogResult.Yes, m_szDir, Path.GetFileName(szZip));
                // The screen goes on by its own key (KEYCODE_F1): the package's items come up ticked.
                Assert.That(TestApp.Active, Is.TypeOf<Scr_Restore>());
                string[] items = { "Parameter", "Registry", "DriverParameter", "SriParameter" };
                foreach (string szItem in items) Assert.AreEqual("True", TestApp.Prop("BackupItemGroup." + szItem + ".Select"), szItem);
                // Select all (reached by the arrow keys) ticked (F1) clears them.
                TestApp.Ui(() => TestApp.Browsers(Sys.ScreenManager.ActiveScreen).First().SetFocusTo("BackupItemGroup.SelectAll"));
                TestApp.Key(Keys.F1);
                Assert.AreEqual("False", TestApp.Prop("BackupItemGroup.Parameter.Select"));
                // Each item to restore: the next item (F2) until it has the focus, then ticked (F1).
                foreach (string szItem in items)
                {
                    // F2 is pressed at most 25 times. An item that never takes the focus ends the
                    // loop, and the following assert fails instead of the test hanging.
                    for (int i = 0; i < 25 && TestApp.Ui(() => TestApp.Browsers(Sys.ScreenManager.ActiveScreen).First().FocusName) != "BackupItemGroup." + szItem; i++) TestApp.Key(Keys.F2);
                    TestApp.Key(Keys.F1);
                    Assert.AreEqual("True", TestApp.Prop("BackupItemGroup." + szItem + ".Select"), szItem);
                }
                TestApp.Key(Keys.F3);
                // The drives take their parameters back only from a controller that is not ready.
                TestApp.Ui(() => Cnc.State[6] = (int)Cnc.ECncStatus.NOT_READY);
                // The restore reports through a box whose text contains Finished.
                List<string> p = TestApp.Answering(() => TestApp.Key(Keys.F1), DialogResult.Yes, m_szDir);
                Assert.That(p, Has.Some.Contains("Finished"));
                // The drive value is back at once, with 4321 replacing 777. The controller
                // parameter still holds nSaved + 7 here, because that part waits for the
                // installer.
                Assert.AreEqual(4321, TestApp.DriveParam(3, 101));
                Assert.AreEqual(nSaved + 7, Cnc.Param[401]);
                // The restore is a package the device's installer puts in place at the next start.
                Assert.That(MI.OpenInstaller.Installer.Run(), Is.GreaterThanOrEqualTo(1));
                Assert.AreEqual(nSaved, Cnc.Param[401]);
                Assert.AreEqual(tool.LengthGeometry, Cnc.ToolTable.Mill[1].LengthGeometry);
                Assert.AreEqual(szEdit, Cnc.EditProgramName);
                Assert.AreEqual("sri 7", File.ReadAllText(szSri));
            }
            finally
            {
                // The saved values are put back on the UI thread, and the status last, whatever
                // the asserts did.
                TestApp.Ui(() => { Cnc.Param[401] = nSaved; Cnc.ToolTable.Mill[1] = tool; Cnc.EditProgramName = szEdit; Cnc.State[6] = nStatus; });
                Calleno.KrnlAPI.SerialServo.API.AxisParamPutValue(3, 101, drive);
                File.Delete(szSri);
                // Restore packages left in \DiskC are removed so that no later installer run
                // applies this one.
                foreach (string f in Directory.GetFiles(@"\DiskC", "package_*.zip")) File.Delete(f);
            }
        }

        [Test]
        public void ParameterAndPositionChangesAreAutoBackedUpAtTheNextStart()
        {
            int nParam = Cnc.Param[401], nAbs = Cnc.State[101];
            // The auto backup type is reached by name through reflection on the assembly that
            // holds Scr_Restore.
            Type ab = typeof(Scr_Restore).Assembly.GetType("Calleno.MMICommon.BackupRestore.AB");
            try
            {
                // An auto backup started when the program came up may still be running. Waiting
                // first keeps its files out of the checks below.
                WaitAutoBackupEnd();
                // A fresh start has no abort pending (a restore leaves one for the rest of the run).
                ab.Assembly.GetType("Calleno.MMICommon.BackupRestore.AB_Status").GetProperty("isAbort").SetValue(null, false);
                // Neither disk holds an auto backup or its flag yet: what the checks find below is this run's.
                foreach (string d in new[] { @"\DiskC\AB", @"\DiskA\AB" }) if (Directory.Exists(d)) Directory.Delete(d, true);
                // Changing a parameter and a position value is what should raise the need-backup
                // flag on both disks within the half second allowed.
                TestApp.Ui(() => { Cnc.Param[401] = nParam + 5; Cnc.State[101] = nAbs + 1000; });
                MMI_Thread.Sleep(500);
                Assert.IsTrue(File.Exists(@"\DiskC\AB\isNeedAutoBackup.txt") && File.Exists(@"\DiskA\AB\isNeedAutoBackup.txt"));
                File.WriteAllText(@"\DiskA\AB\S1_20240101_AB_OCRes_1234ABCD.zip", "");   // the maker-resource auto backup, which no parameter change renews
                // The next start's auto backup (AB.Action.Start in the last start phase), run here once more.
                ab.GetMethod("Start").Invoke(Activator.CreateInstance(ab, true), null);
                WaitAutoBackupEnd();
                Assert.IsFalse(File.Exists(@"\DiskA\AB\isNeedAutoBackup.txt"));
                // Both AB folders were emptied, so the only AB zip besides the seeded resource one
                // is this run's. Single fails if there are none or two.
                using (ZipFile z = new ZipFile(Directory.GetFiles(@"\DiskA\AB", "*_AB_*.zip").Single(f => !f.Contains("_OCRes_"))))
                using (StreamReader r = new StreamReader(z.GetInputStream(z.Cast<ZipEntry>().Single(e => e.Name.EndsWith("/param.dat")))))
                    Assert.That(r.ReadToEnd(), Does.Contain("401=" + (nParam + 5)));
                Assert.That(Directory.GetFiles(@"\DiskC\AB", "*_AB_*.zip"), Is.Not.Empty);
                Assert.IsTrue(File.Exists(@"\DiskA\AB\S1_20240101_AB_OCRes_1234ABCD.zip"), "the maker-resource backup stays");
            }
            finally { TestApp.Ui(() => { Cnc.Param[401] = nParam; Cnc.State[101] = nAbs; }); }
        }

        [Test]
        public void RestoreOfABackupNamedLikeASystemPackageShowsItsItems()
        {
            // The name begins with SB_, as a whole-system package's does, but only PARAMETER is
            // ticked. The restore screen must go by the items in the zip rather than by the name.
            BackupAs("SB_T9", i => i == (int)Scr_SelectItem.SelectItem.PARAMETER);
            string szZip = Directory.GetFiles(m_szDir, "SB_T9_MB_*.zip").Single();
            TestApp.Home();
            TestApp.Ui(() => Sys.ActionCenter.ChangeFenu("SystemManager"));
            // A restore earlier in the run leaves RESTORE off until the next start.
            TestApp.EnableInstallKeys();
            TestApp.Answering(() => TestApp.Key(Keys.F2), DialogResult.Yes, m_szDir, Path.GetFileName(szZip));
            Assert.AreEqual("True", TestApp.Prop("BackupItemGroup.Parameter.Select"));
            Assert.AreEqual("False", TestApp.Prop("BackupItemGroup.CallenoBackup.Select"), "not restored as a whole system");
        }

        [Test]
        public void SystemBackupHoldsTheDriveParametersOfEachDriveKind()
        {
            // The turret's drives are backed up with the turret option on.
            TestApp.WithTurret(() => BackupAs("T8", i => i == (int)Scr_SelectItem.SelectItem.CALLENO_BACKUP));
            // A system backup's file name ends in _SB.zip, so this finds exactly the one just
            // made.
            using (ZipFile z = new ZipFile(Directory.GetFiles(m_szDir, "T8_MB_*_SB.zip").Single()))
            {
                List<string> names = z.Cast<ZipEntry>().Select(e => e.Name).ToList();
                foreach (string szKind in new[] { "AxSpd", "SPLCA", "Rot" })
                    Assert.That(names, Has.Some.Match("^DriverParameter/.*_" + szKind + "_SerialParam_.*\\.dat$"));
                // The controller's own folder lies on its disk, which the whole-system backup holds.
                Assert.That(names, Has.Member("DiskC/OpenCNC/System/Data/param.dat"));
            }
        }

        [Test]
        public void BootPictureWritesTheChosenBitmap()
        {
            // An 8 by 8 bitmap is enough for the byte-for-byte comparison with the copy the action
            // writes.
            using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(8, 8)) bmp.Save(Path.Combine(m_szDir, "Boot.bmp"), System.Drawing.Imaging.ImageFormat.Bmp);
            TestApp.Answering(() => TestApp.Act("DoSelectBootPicture"), DialogResult.Yes, m_szDir, "Boot.bmp");
            Assert.That(TestApp.Active.GetType().Name, Is.EqualTo("Scr_SelBootPic"));
            StringAssert.Contains("boot picture", TestApp.Prop("Lab_QueryMsg.Caption"));
            // The old copy is deleted first, so the comparison can only read what
            // DoUpdateBootPicture writes.
            File.Delete(@"\DiskC\Bootcepc.bmp");
            TestApp.Answering(() => TestApp.Act("DoUpdateBootPicture"), DialogResult.Yes, m_szDir);
            CollectionAssert.AreEqual(File.ReadAllBytes(Path.Combine(m_szDir, "Boot.bmp")), File.ReadAllBytes(@"\DiskC\Bootcepc.bmp"));
            File.Delete(@"\DiskC\Bootcepc.bmp");
        }

        /// <summary>Waits for the running auto backup (AB_Status.CurrentState) to end.</summary>
        static void WaitAutoBackupEnd()
        {
            Type st = typeof(Scr_Restore).Assembly.GetType("Calleno.MMICommon.BackupRestore.AB_Status");
            // The state is polled every 100 ms for at most 300 rounds, about 30 seconds. On
            // timeout it returns without failing, and the callers' own asserts report the problem.
            for (int i = 0; i < 300 && st.GetProperty("CurrentState").GetValue(null).ToString() != "E_AB_END"; i++) MMI_Thread.Sleep(100);
        }

        /// <summary>Backs up the items pick takes, named szName, into m_szDir, and expects it to finish.</summary>
        void BackupAs(string szName, Func<int, bool> pick)
        {
            TestApp.Act("DoShowBackupTips");
            TestApp.Act("DoShowSelectItem");
            bool[] b = Scr_SelectItem.GetSelectItemList();
            // pick decides each tick in the shared array. For example, i == PARAMETER leaves only
            // the parameter item on.
            for (int i = 0; i < b.Length; i++) b[i] = pick(i);
            TestApp.Answering(() => TestApp.Act("DoSelectBackupLoc"), DialogResult.Yes, m_szDir);
            TestApp.Ui(() => TextBoxes().OrderBy(t => t.Top).First().Text = szName);
            TestApp.Act("DoEditFileCommit");
            TestApp.Act("DoQueryTips");
            Assert.That(TestApp.Answering(() => TestApp.Act("DoBackupFile", 1500), DialogResult.Yes, m_szDir), Is.EqualTo(new[] { "Backup finished." }));
        }

        /// <summary>
        /// Takes the check boxes one level below the active screen's children, in order, and picks
        /// the one at index SRI_PARAMETER. This relies on the boxes being laid out in SelectItem
        /// order.
        /// </summary>
        static CheckBox SriBox()
        {
            return Sys.ScreenManager.ActiveScreen.Controls.OfType<Control>().SelectMany(c => c.Controls.OfType<CheckBox>()).ElementAt((int)Scr_SelectItem.SelectItem.SRI_PARAMETER);
        }

        /// <summary>
        /// Returns the text boxes one level below the active screen. Callers sort them by Top to
        /// tell the name box, topmost, from the comment box, lowest.
        /// </summary>
        static IEnumerable<TextBox> TextBoxes()
        {
            return Sys.ScreenManager.ActiveScreen.Controls.OfType<Control>().SelectMany(c => c.Controls.OfType<TextBox>());
        }
    }
}
