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
    }
}
