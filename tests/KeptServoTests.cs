using System.IO;
using System.Linq;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using NUnit.Framework;

namespace MMICommon.Tests
{
    /// <summary>What the drives and the kernel keep over a restart: the drive values saved to their memory, the serial PLC axes' tables.</summary>
    [TestFixture]
    public class KeptServoTests : AppFixture
    {
        [Test]
        public void DriveStartsWithTheValuesSavedToItsMemory()
        {
            TestApp.Act("DoShowSerialTuningSetting");
            TestApp.Act("DoShowAxisSerialParam", 3000);
            TestApp.Act("DoShowAxisSerialParam", 1000);
            TestApp.Act("DoShowAllParam", 1000);
            try
            {
                // SAVE keeps the written value in the drive's memory; one written after it is lost when the controller restarts.
                Calleno.KrnlAPI.SerialServo.API.AxisParamPutValue(2, 101, 1234);
                StringAssert.Contains(ResMap.Lookup("MMI::SerialServo::ParamSaveSuccess"), string.Join(" ", TestApp.Answering(() => TestApp.Act("DoSaveParam"), DialogResult.OK, bAnyModal: false)));
                Calleno.KrnlAPI.SerialServo.API.AxisParamPutValue(2, 101, 999);
                TestApp.ReadControllerFiles();
                Assert.AreEqual(1234, TestApp.DriveParam(2, 101));
                TestApp.Act("DoShowAllParam", 1000);
                Assert.AreEqual("1234", TestApp.Prop("ParamGrid.Inp_AxisParam_2[2].Value"));
            }
            finally
            {
                Calleno.KrnlAPI.SerialServo.API.AxisParamPutValue(2, 101, 2000);
                Calleno.KrnlAPI.SerialServo.API.AxisParamMemorySave(SerialServoEnum.AxisType.ST_SPINDLE, 2);
            }
        }

        [Test]
        public void PlcAxisTableIsWrittenToItsFileAndReadFromIt()
        {
            string szFile = Path.Combine(Paths.CncDir.Param.Replace('\\', '/'), "SerialPLC", "Param", "SerialPLCParam1.dat");
            string szKept = File.ReadAllText(szFile);
            // PARAMETER, then its fourth page's third key (PLC AXIS): a value entered goes to the axis' file.
            TestApp.Keys(Keys.F5, Keys.F6, Keys.F6, Keys.F6, Keys.F3);
            Assert.That(TestApp.Active, Is.TypeOf<Scr_SPLCACncParam>());
            try
            {
                TestApp.Ui(() =>
                {
                    var page = TestApp.Browsers(Sys.ScreenManager.ActiveScreen).First(b => b.ComponentProperty["ParamGrid.Inp_AxisParam_1[3].Name"] != "");
                    page.SetFocusTo("ParamGrid.Inp_AxisParam_1[3]");
                    Sys.BackgndBrowser.ComponentProperty["Inl_Inputbox.Value"] = "2500";
                    page.ProcessKeyInFinish();
                });
                Calleno.OpenCNC.Threading.MMI_Thread.Sleep(1000);
                Assert.That(File.ReadAllLines(szFile), Has.Member("3=2500"));
                // A file put back (import, restore) is what the table holds after the restart; the screen opened again shows it.
                File.WriteAllLines(szFile, File.ReadAllLines(szFile).Select(l => l == "3=2500" ? "3=2750" : l));
                TestApp.ReadControllerFiles();
                TestApp.Home();
                TestApp.Keys(Keys.F5, Keys.F6, Keys.F6, Keys.F6, Keys.F3);
                Assert.AreEqual("2750", TestApp.Prop("ParamGrid.Inp_AxisParam_1[3].Value"));
            }
            finally
            {
                File.WriteAllText(szFile, szKept);
                TestApp.ReadControllerFiles();
            }
        }
    }
}
