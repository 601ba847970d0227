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
    public class BackupTests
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
        public void BackupRefusesAnEmptySelection()
        {
            TestApp.Act("DoShowBackupTips");
            Assert.That(TestApp.Active.GetType().Name, Is.EqualTo("Scr_Backup"));
            TestApp.Act("DoShowSelectItem");
            bool[] b = Scr_SelectItem.GetSelectItemList();
            bool[] old = (bool[])b.Clone();
            Array.Clear(b, 0, b.Length);
            List<string> p = TestApp.Answering(() => TestApp.Act("DoSelectBackupLoc"), DialogResult.Yes, m_szDir);
            Array.Copy(old, b, b.Length);
            Assert.That(p, Has.Some.Contains("No item is selected"));
        }

        [Test]
        public void BackupZipsTheChosenItemsAndRestorePutsThemBack()
        {
            string szParam = Paths.CncDir.Param + "\\param.dat";
            string szSaved = string.Join(",", Enumerable.Range(0, 400));
            File.WriteAllText(szParam, szSaved);
            TestApp.Act("DoShowBackupTips");
            TestApp.Act("DoShowSelectItem");
            bool[] b = Scr_SelectItem.GetSelectItemList();
            for (int i = 0; i < b.Length; i++) b[i] = i == (int)Scr_SelectItem.SelectItem.PARAMETER;
            TestApp.Answering(() => TestApp.Act("DoSelectBackupLoc"), DialogResult.Yes, m_szDir);
            TestApp.Ui(() => TextBoxes().OrderBy(t => t.Top).First().Text = "T7");
            TestApp.Act("DoEditFileCommit");
            TestApp.Ui(() => TextBoxes().OrderBy(t => t.Top).Last().Text = "s7 backup");
            TestApp.Act("DoQueryTips");
            Assert.That(TestApp.Answering(() => TestApp.Act("DoBackupFile", 1500), DialogResult.Yes, m_szDir), Has.Some.Contains("Backup finished"));
            string szZip = Directory.GetFiles(m_szDir, "T7_MB_*.zip").Single();
            using (ZipFile z = new ZipFile(szZip))
            {
                Assert.IsNotNull(z.GetEntry("Parameter/param.dat"));
                StringAssert.StartsWith("s7 backup", z.ZipFileComment);
            }

            File.WriteAllText(szParam, "changed");
            TestApp.Home();
            TestApp.Ui(() => Sys.ActionCenter.ChangeFenu("SystemManager"));
            TestApp.Answering(() => Key(Keys.F2), DialogResult.Yes, m_szDir, Path.GetFileName(szZip));
            // The screen goes on with the keystroke KEYCODE_F1, which the desktop hands to the
            // focused window; with no window focused under the test it is pressed here.
            if (!(TestApp.Active is Scr_Restore)) Key(Keys.F1);
            Assert.That(TestApp.Active, Is.TypeOf<Scr_Restore>());
            Key(Keys.F2);
            Key(Keys.F1);
            Assert.AreEqual("True", TestApp.Prop("BackupItemGroup.Parameter.Select"));
            Key(Keys.F3);
            List<string> p = TestApp.Answering(() => Key(Keys.F1), DialogResult.Yes, m_szDir);
            Assert.That(p, Has.Some.Contains("finished"));
            // The restore is an install package for the next start, which the device's installer
            // unpacks; it holds the backed-up file.
            string szPkg = Directory.GetFiles(@"\DiskC").Single(f => Path.GetFileName(f).StartsWith("package_"));
            try
            {
                using (ZipFile z = new ZipFile(szPkg))
                {
                    ZipEntry e = z.Cast<ZipEntry>().Single(x => x.Name.EndsWith("param.dat", StringComparison.OrdinalIgnoreCase));
                    using (StreamReader r = new StreamReader(z.GetInputStream(e)))
                        Assert.AreEqual(szSaved, r.ReadToEnd());
                }
            }
            finally { File.Delete(szPkg); }
        }

        [Test]
        public void BootPictureWritesTheChosenBitmap()
        {
            using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(8, 8)) bmp.Save(Path.Combine(m_szDir, "Boot.bmp"), System.Drawing.Imaging.ImageFormat.Bmp);
            TestApp.Answering(() => TestApp.Act("DoSelectBootPicture"), DialogResult.Yes, m_szDir, "Boot.bmp");
            Assert.That(TestApp.Active.GetType().Name, Is.EqualTo("Scr_SelBootPic"));
            StringAssert.Contains("boot picture", TestApp.Prop("Lab_QueryMsg.Caption"));
            List<string> p = TestApp.Answering(() => TestApp.Act("DoUpdateBootPicture"), DialogResult.Yes, m_szDir);
            if (Platform.isX86)
            {
                CollectionAssert.AreEqual(File.ReadAllBytes(Path.Combine(m_szDir, "Boot.bmp")), File.ReadAllBytes(@"\DiskC\Bootcepc.bmp"));
                File.Delete(@"\DiskC\Bootcepc.bmp");
            }
            else
                Assert.That(p, Is.Not.Empty);
        }

        static void Key(Keys k)
        {
            TestApp.Ui(() => Sys.Fenubar.KeyDown(null, new KeyEventArgs(k)));
            MMI_Thread.Sleep(800);
        }

        static IEnumerable<TextBox> TextBoxes()
        {
            return Sys.ScreenManager.ActiveScreen.Controls.OfType<Control>().SelectMany(c => c.Controls.OfType<TextBox>());
        }
    }
}
