/*
 * Starts the application under test and checks what a start does: it shows the first screen and
 * its live positions, it finishes a restore that was cut off, and it keeps the parameters and the
 * operator log over a restart. The last two tests hand TestApp.RunCopy two callbacks, both given a
 * directory. The first lays files under that directory. The second checks the result there, and
 * the test records whether that check came out true.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Calleno.OpenCNC.Threading;
using NUnit.Framework;
using Calleno.MMICommon;
using Calleno.OpenCNC;

namespace MMICommon.Tests
{
    [TestFixture, Order(0)]
    public class StartTests
    {
        [Test]
        public void FirstScreenShowsTheControllersPositions()
        {
            TestApp.Start();
            Assert.That(TestApp.Active, Is.TypeOf<Scr_PosCoord>());

            // The raw value -12345 in the second absolute slot must appear as -12.345, with three
            // decimals. The 800 ms wait gives the screen time to take up the change before its
            // text is read.
            TestApp.Ui(() => Cnc.State[(int)NCStructure.eAbsolute + 1] = -12345);
            MMI_Thread.Sleep(800);
            StringAssert.Contains("-12.345", TestApp.Prop("Coord_Absolute1.Text"));
        }

        /// <summary>A restore cut off while it copied (StartInstall.txt left in the user's Tmp) is finished at the next start.</summary>
        [Test]
        public void AnInterruptedRestoreIsFinishedAtTheNextStart()
        {
            string szTmp = null, szMacro = null;
            bool bDone = false;
            TestApp.RunCopy("0 1", szDir =>
            {
                szTmp = Path.Combine(szDir, "work", "OpenCNC", "User", "Tmp");
                szMacro = Path.Combine(szDir, "work", "OpenCNC", "System", "Macro", "O9999");
                // The restore's staged macro sits under Tmp\Macro, and the empty StartInstall.txt
                // marks the restore as unfinished. The check counts it as done when the macro has
                // reached System\Macro and Tmp is gone.
                Directory.CreateDirectory(Path.Combine(szTmp, "Macro"));
                File.WriteAllText(Path.Combine(szTmp, "Macro", "O9999"), "%\nO9999\n%");
                File.WriteAllText(Path.Combine(szTmp, "StartInstall.txt"), "");
            }, szDir => bDone = File.Exists(szMacro) && !Directory.Exists(szTmp));
            Assert.IsTrue(bDone, "the restore was not finished");
        }

        /// <summary>A restart keeps what the controller keeps: its parameters (param.dat) and its operator log (OPLog.0), to which
        /// the start adds its records after an earlier run's.</summary>
        [Test]
        public void ARestartKeepsTheParametersAndTheOperatorLog()
        {
            TestApp.Start();
            byte[] earlier = { 0x02, 0xE0, 0, 0 };   // an earlier run's shutdown record
            string[] param = File.ReadAllLines(Path.Combine(Paths.CncDir.Param.Replace('\\', '/'), "param.dat")).Select(l => l.StartsWith("3225=") ? "3225=5" : l).ToArray();
            string szParam = null, szLog = null;
            bool bChecked = false;
            TestApp.RunCopy("0 1", szDir =>
            {
                szParam = Path.Combine(szDir, "work", "OpenCNC", "System", "Data", "param.dat");
                szLog = Path.Combine(szDir, "work", "OpenCNC", "User", "OPLog.0");
                Directory.CreateDirectory(Path.GetDirectoryName(szParam));
                Directory.CreateDirectory(Path.GetDirectoryName(szLog));
                File.WriteAllLines(szParam, param);
                File.WriteAllBytes(szLog, earlier);
            }, szDir =>
            {
                // While the log holds no more than the four earlier bytes, the check returns false
                // and bChecked stays unset. Once the log has grown, the earlier record must still
                // lead it.
                if (new FileInfo(szLog).Length <= earlier.Length) return false;
                Assert.That(File.ReadAllBytes(szLog).Take(earlier.Length), Is.EqualTo(earlier));
                Assert.That(File.ReadAllLines(szParam), Has.Member("3225=5"));
                return bChecked = true;
            });
            Assert.IsTrue(bChecked, "the start posted nothing to the log");
        }
    }
}
