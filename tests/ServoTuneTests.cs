using System;
using System.Linq;
using System.Windows.Forms;
using Calleno.OpenCNC.Threading;
using NUnit.Framework;
using Calleno.MMICommon;
using Calleno.OpenCNC;

namespace MMICommon.Tests
{
    /// <summary>Serial servo, adjustment and tuning screens (issues 14, 15) on the settings' three serial drives.</summary>
    [TestFixture]
    public class ServoTuneTests
    {
        /// <summary>Fires an action and answers the message boxes it opens (OK); gives their prompts, "" when none came.</summary>
        static string ActAnswer(string szAction, int nWaitMs = 500) { return string.Join(" ", TestApp.Answering(() => TestApp.Act(szAction, nWaitMs), DialogResult.OK, bAnyModal: false)); }

        static void WaitFor(Func<bool> cond, int nMs = 10000)
        {
            for (int i = 0; i < nMs / 100 && !TestApp.Ui(cond); i++) MMI_Thread.Sleep(100);
        }

        /// <summary>The active screen's own page (not a popup's).</summary>
        static Calleno.OpenCNC.Forms.OCBrowser Page() { return Page(Sys.ScreenManager.ActiveScreen); }

        static Calleno.OpenCNC.Forms.OCBrowser Page(Control p)
        {
            foreach (Control c in p.Controls)
            {
                if (c is Calleno.OpenCNC.Forms.OCBrowser) return (Calleno.OpenCNC.Forms.OCBrowser)c;
                if (c is ScreenBase) continue;
                var b = Page(c);
                if (b != null) return b;
            }
            return null;
        }

        static object DriveParam(int nID, int nNo)
        {
            object v = null;
            Calleno.KrnlAPI.SerialServo.API.AxisParamGetValue(nID, nNo, ref v);
            return v;
        }

        [Test]
        public void ServoMenuListsTheDriveVendorAndItsAxes()
        {
            TestApp.Start(); TestApp.Home();
            TestApp.Act("DoShowSerialTuningSetting");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_SerialParamMenu>());
            Assert.AreEqual("CALLENO", TestApp.Prop("SerialServoType.RB_ServoType0.Caption"));
            Assert.AreEqual("False", TestApp.Prop("SerialServoType.RB_ServoType1.Visible"));
            TestApp.Home();
        }

        [Test]
        public void DriveParametersShowTheDrivesValuesTakeAnEditAndSave()
        {
            TestApp.Start(); TestApp.Home();
            TestApp.Act("DoShowSerialTuningSetting");
            // The first switch starts loading the drive tables; the screen opens once they are ready.
            TestApp.Act("DoShowAxisSerialParam", 3000);
            TestApp.Act("DoShowAxisSerialParam", 1000);
            Assert.That(TestApp.Active, Is.TypeOf<Scr_SerialParam>());
            TestApp.Act("DoShowAllParam", 1000);
            Assert.AreEqual("P101", TestApp.Prop("ParamGrid.Lab_ParamNo[2].Caption"));
            Assert.AreEqual(DriveParam(1, 101).ToString(), TestApp.Prop("ParamGrid.Inp_AxisParam_1[2].Value"));

            // Enter on a cell with an empty input line opens the input panel; OK writes the value to the drive.
            TestApp.Ui(() => { Page().SetFocusTo("ParamGrid.Inp_AxisParam_1[2]"); Page().ProcessKeyInFinish(); });
            MMI_Thread.Sleep(300);
            TestApp.Ui(() => { var c = Sys.ScreenManager.ActiveScreen.Controls.OfType<Scr_TuningInput>().First(); Assert.IsTrue(c.Visible); c.Controls.OfType<Calleno.OpenCNC.Forms.OCBrowser>().First().ComponentProperty["Inp_Value.Value"] = "3210"; });
            TestApp.Act("DoInputOK", 800);
            Assert.AreEqual(3210, DriveParam(1, 101));
            Assert.AreEqual("3210", TestApp.Prop("ParamGrid.Inp_AxisParam_1[2].Value"));

            Calleno.KrnlAPI.SerialServo.API.AxisParamPutValue(1, 102, 500);
            StringAssert.Contains(ResMap.Lookup("MMI::SerialServo::ParamSaveSuccess"), ActAnswer("DoSaveParam"));
            Assert.AreEqual(SerialServoEnum.EParamSaveStatus.Done, Calleno.KrnlAPI.SerialServo.API.AxisParamSaveResult(SerialServoEnum.AxisType.ST_SPINDLE, 1));
            TestApp.Home();
        }
        [Test]
        public void FactoryResetNeedsAReadyControllerThenRestoresTheDefaults()
        {
            TestApp.Start(); TestApp.Home();
            Calleno.KrnlAPI.SerialServo.API.AxisParamPutValue(2, 100, 77);
            TestApp.Act("DoResetSerialNormal");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_SerialParamReset>());
            Assert.AreEqual("True", TestApp.Prop("AxisItem.Cbx_AxisItem2.Visible"));
            Assert.AreEqual("False", TestApp.Prop("AxisItem.Cbx_AxisItem4.Visible"));
            TestApp.Ui(() => { for (int i = 1; i <= 3; i++) Page().ComponentProperty["AxisItem.Cbx_AxisItem" + i + ".Select"] = i == 2 ? "True" : "False"; });

            int nOld = TestApp.Ui(() => Cnc.State[6]);
            TestApp.Ui(() => Cnc.State[6] = (int)Cnc.ECncStatus.NOT_READY);
            StringAssert.Contains(ResMap.Lookup("Browser::RestoreSerialDefault::TransferNotReady"), ActAnswer("DoRestoreParam"));
            Assert.AreEqual(77, DriveParam(2, 100));

            TestApp.Ui(() => Cnc.State[6] = (int)Cnc.ECncStatus.EStatus_Transferable);
            ActAnswer("DoRestoreParam", 1500);
            Assert.AreEqual(40, DriveParam(2, 100));
            TestApp.Ui(() => Cnc.State[6] = nOld);
            TestApp.Act("ExitSerialDefault");
            TestApp.Home();
        }

        [Test]
        public void InfoAndAbsoluteHomeScreensListTheDrives()
        {
            TestApp.Start(); TestApp.Home();
            TestApp.Act("DoShowNormalAxisInfo");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_SerialServoInfo>());
            Assert.AreEqual("Y", TestApp.Prop("Lab_AxisName_2.Caption"));
            Assert.AreEqual("SV00002", TestApp.Prop("ParamGrid.Lab_AxisInfo_2[3].Caption"));
            TestApp.Home();
            TestApp.Act("DoShowAbsHomeSet");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_AbsoluteSetting>());
            Assert.AreEqual("Z", TestApp.Prop("Btn_Axis_3.Caption"));
            Assert.AreEqual(ResMap.Lookup("MMI::AbsoluteSetting::TippsUnsetContext"), TestApp.Prop("Lab_Status_1.Caption"));
            Assert.AreEqual("False", TestApp.Prop("Btn_Axis_4.Visible"));
            TestApp.Act("ExitAbsHomeSet");
            TestApp.Home();
        }

        [Test]
        public void AutoTuningStopsAtTheLimitsWhenTheDriveDoesNotAnswer()
        {
            TestApp.Start(); TestApp.Home();
            TestApp.Act("DoShowAdjustTuning");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_TuningMenu>());
            TestApp.Act("DoShowAutoTuning");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_AutoTune>());
            Assert.AreEqual("0", TestApp.Prop("Param1.Value"));
            // Step 2 takes the limits from the drive, which no hardware answers here.
            StringAssert.Contains("Failure: Set 1st Limit", ActAnswer("DoNextStep"));
            Assert.AreEqual(ResMap.Lookup("Browser::AutoTuning::Chart::Step2"), TestApp.Prop("TStep.Caption"));
            StringAssert.Contains(ResMap.Lookup("MMI::AutoTuning::MSG::EndTuning"), ActAnswer("DoExitAutoTuning"));
            Assert.That(TestApp.Active, Is.TypeOf<Scr_TuningMenu>());
            TestApp.Home();
        }

        [Test]
        public void AxisNotchFilterSavesTheFilterToTheDriveAndSpindleNeedsASpindleDrive()
        {
            TestApp.Start(); TestApp.Home();
            StringAssert.Contains(ResMap.Lookup("MMI::Resonance::NoAxisSurpport"), ActAnswer("DoShowSpdNotchFilter"));
            StringAssert.Contains(ResMap.Lookup("MMI::Resonance::AxisCoupleAlert"), ActAnswer("DoShowAxisNotchFilter"));
            Assert.That(TestApp.Active, Is.TypeOf<Scr_NotchFilter_Axis>());
            TestApp.Ui(() => { Page().ComponentProperty["ListInp_Enable2.Value"] = "1"; Page().ComponentProperty["Inp_Frequency2.Value"] = "850"; Page().ComponentProperty["Inp_Q2.Value"] = "7"; Page().ComponentProperty["Inp_Depth2.Value"] = "3"; });
            TestApp.Act("SaveAxisNotchFilterData");
            TNotchFilterData f = new Calleno.KrnlAPI.NotchFilter(SerialServoEnum.AxisType.Axis).GetData(1, 2);
            Assert.IsTrue(f.bEnable);
            Assert.AreEqual(850, f.nFrequency);
            Assert.AreEqual(7, f.nQValue);
            Assert.AreEqual(3, f.nDepth);
            // The identification page and back: the filter page reads the saved filters back from the drive.
            TestApp.Act("ShowNextAxisNotchSetting");
            Assert.AreEqual("False", TestApp.Prop("Input_Param_Pn100.Enabled"));
            TestApp.Act("ShowPreAxisNotchSetting");
            Assert.AreEqual("850", TestApp.Prop("Inp_Frequency2.Value"));
            TestApp.Home();
        }

        [Test]
        public void DriveParameterBackupRestoresTheSavedValues()
        {
            TestApp.Start(); TestApp.Home();
            string szDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "s6_servo_bk");
            if (System.IO.Directory.Exists(szDir)) System.IO.Directory.Delete(szDir, true);
            System.IO.Directory.CreateDirectory(szDir);
            Calleno.KrnlAPI.SerialServo.API.AxisParamPutValue(3, 101, 4321);
            string szErr = "";
            var files = TestApp.Ui(() => SerialParamBackup.BackupSerialParam(SerialServoEnum.AxisType.Feed, szDir, ref szErr));
            Assert.AreEqual("", szErr);
            Assert.AreEqual(2, files.Count);
            Assert.AreEqual(2, System.IO.Directory.GetFiles(szDir).Length);
            Calleno.KrnlAPI.SerialServo.API.AxisParamPutValue(3, 101, 777);
            Assert.AreEqual(SerialParamRestore.ERestoreResult.Success, TestApp.Ui(() => SerialParamRestore.RestoreSerialParam(SerialServoEnum.AxisType.Feed, szDir)));
            Assert.AreEqual(4321, DriveParam(3, 101));
            System.IO.Directory.Delete(szDir, true);
        }
    }
}
