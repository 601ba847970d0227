using System.IO;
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
                Directory.CreateDirectory(Path.Combine(szTmp, "Macro"));
                File.WriteAllText(Path.Combine(szTmp, "Macro", "O9999"), "%\nO9999\n%");
                File.WriteAllText(Path.Combine(szTmp, "StartInstall.txt"), "");
            }, szDir => bDone = File.Exists(szMacro) && !Directory.Exists(szTmp));
            Assert.IsTrue(bDone, "the restore was not finished");
        }
    }
}
