using System;
using System.Linq;
using System.Windows.Forms;
using Calleno.OpenCNC.Threading;
using NUnit.Framework;
using Calleno.MMICommon;
using Calleno.OpenCNC;

namespace MMICommon.Tests
{
    /// <summary>Serial servo, adjustment and tuning screens on the settings' three serial drives.</summary>
    [TestFixture]
    public class ServoTuneTests : AppFixture
    {
        /// <summary>Fires an action and answers the message boxes it opens (OK); gives their prompts, "" when none came.</summary>
        static string ActAnswer(string szAction, int nWaitMs = 500) { return string.Join(" ", TestApp.Answering(() => TestApp.Act(szAction, nWaitMs), DialogResult.OK, bAnyModal: false)); }

        /// <summary>Presses a soft key and answers the message boxes it opens (OK), as ActAnswer.</summary>
        static string KeyAnswer(Keys k) { return string.Join(" ", TestApp.Answering(() => TestApp.Key(k), DialogResult.OK, bAnyModal: false)); }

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

        /// <summary>Types a text on the main window's input line.</summary>
        static void InputLine(string szText)
        {
            foreach (var b in TestApp.Browsers(Application.OpenForms[0]))
                if (b.ComponentProperty["Inl_Inputbox.Name"] != "") b.ComponentProperty["Inl_Inputbox.Value"] = szText;
        }

        /// <summary>Runs test with the controller READY in EDIT_AUTO (or the mode given); then puts its state back and runs restore (if any).</summary>
        static void ReadyInAuto(Action test, Action restore = null, Cnc.ECncMode mode = Cnc.ECncMode.EDIT_AUTO)
        {
            int nStatus = TestApp.Ui(() => Cnc.State[6]), nMode = TestApp.Ui(() => Cnc.State[5]);
            TestApp.Ui(() => { Cnc.State[6] = (int)Cnc.ECncStatus.READY; Cnc.State[5] = (int)mode; });
            try { test(); }
            finally
            {
                TestApp.Ui(() => { Cnc.State[6] = nStatus; Cnc.State[5] = nMode; });
                if (restore != null) restore();
            }
        }

        [Test]
        public void ServoMenuListsTheDriveVendorAndItsAxes()
        {
            TestApp.Act("DoShowSerialTuningSetting");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_SerialParamMenu>());
            Assert.AreEqual("CALLENO", TestApp.Prop("SerialServoType.RB_ServoType0.Caption"));
            Assert.AreEqual("False", TestApp.Prop("SerialServoType.RB_ServoType1.Visible"));
            // The first focus on the vendor lists what its drives run: axes and the PLC axis; the turret stays behind its option.
            Assert.AreEqual(ResMap.Lookup("MMI::SerialParamSelect::SPLCAInfoMsg"), TestApp.Prop("Lab_AxisInfoMsg_2.Caption"));
            StringAssert.Contains("P1", TestApp.Prop("Lab_AxisInfoContent_2.Caption"));
            StringAssert.DoesNotContain("T1", TestApp.Prop("Lab_AxisInfoContent_3.Caption"));
            StringAssert.Contains("Y", TestApp.Prop("Lab_AxisInfoContent_1.Caption"));
        }

        [Test]
        public void DriveParametersShowTheDrivesValuesTakeAnEditAndSave()
        {
            TestApp.Act("DoShowSerialTuningSetting");
            // The first switch starts loading the drive tables; the screen opens once they are ready.
            TestApp.Act("DoShowAxisSerialParam", 3000);
            TestApp.Act("DoShowAxisSerialParam", 1000);
            Assert.That(TestApp.Active, Is.TypeOf<Scr_SerialParam>());
            TestApp.Act("DoShowAllParam", 1000);
            Assert.AreEqual("P101", TestApp.Prop("ParamGrid.Lab_ParamNo[2].Caption"));
            Assert.AreEqual(TestApp.DriveParam(1, 101).ToString(), TestApp.Prop("ParamGrid.Inp_AxisParam_1[2].Value"));
            // The code draws the values white (read-only yellow): the page gives the cells a dark field.
            Assert.AreNotEqual(TestApp.Prop("ParamGrid.Inp_AxisParam_2[2].BackColor"), TestApp.Prop("ParamGrid.Inp_AxisParam_2[2].ForeColor"));

            // Enter on a cell with an empty input line opens the input panel; its OK key writes the value to the drive.
            TestApp.Ui(() => { Page().SetFocusTo("ParamGrid.Inp_AxisParam_1[2]"); Page().ProcessKeyInFinish(); });
            MMI_Thread.Sleep(300);
            TestApp.Ui(() => { var c = Sys.ScreenManager.ActiveScreen.Controls.OfType<Scr_TuningInput>().First(); Assert.IsTrue(c.Visible); c.Controls.OfType<Calleno.OpenCNC.Forms.OCBrowser>().First().ComponentProperty["Inp_Value.Value"] = "3210"; });
            TestApp.Key(Keys.F1);
            Assert.AreEqual(3210, TestApp.DriveParam(1, 101));
            Assert.AreEqual("3210", TestApp.Prop("ParamGrid.Inp_AxisParam_1[2].Value"));
            Assert.AreEqual("SerialTunning", TestApp.Fenu);

            Calleno.KrnlAPI.SerialServo.API.AxisParamPutValue(1, 102, 500);
            StringAssert.Contains(ResMap.Lookup("MMI::SerialServo::ParamSaveSuccess"), ActAnswer("DoSaveParam"));
            Assert.AreEqual(SerialServoEnum.EParamSaveStatus.Done, Calleno.KrnlAPI.SerialServo.API.AxisParamSaveResult(SerialServoEnum.AxisType.ST_SPINDLE, 1));
        }
        [Test]
        public void FactoryResetNeedsAReadyControllerThenRestoresTheDefaults()
        {
            Calleno.KrnlAPI.SerialServo.API.AxisParamPutValue(2, 100, 77);
            // As the drive parameters' DEFAULT key opens it, over their keys.
            TestApp.Ui(() => Sys.ActionCenter.ChangeFenu("SerialTunning"));
            TestApp.Act("DoResetSerialNormal;FenuLinkTo_SerialDefault");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_SerialParamReset>());
            Assert.AreEqual("True", TestApp.Prop("AxisItem.Cbx_AxisItem2.Visible"));
            Assert.AreEqual("False", TestApp.Prop("AxisItem.Cbx_AxisItem4.Visible"));
            TestApp.Ui(() => { for (int i = 1; i <= 3; i++) Page().ComponentProperty["AxisItem.Cbx_AxisItem" + i + ".Select"] = i == 2 ? "True" : "False"; });

            int nOld = TestApp.Ui(() => Cnc.State[6]);
            TestApp.Ui(() => Cnc.State[6] = (int)Cnc.ECncStatus.NOT_READY);
            StringAssert.Contains(ResMap.Lookup("Browser::RestoreSerialDefault::TransferNotReady"), ActAnswer("DoRestoreParam"));
            Assert.AreEqual(77, TestApp.DriveParam(2, 100));

            TestApp.Ui(() => Cnc.State[6] = (int)Cnc.ECncStatus.EStatus_Transferable);
            ActAnswer("DoRestoreParam", 1500);
            Assert.AreEqual(40, TestApp.DriveParam(2, 100));

            // A drive that cannot be reset gets no box: the boxes after it move up, and each still resets its own drive.
            object drive1 = typeof(Cnc).Assembly.GetType("Calleno.OpenCNC.ServoDrives")
                .GetMethod("Find", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new[] { typeof(SerialServoEnum.AxisType), typeof(int) }, null)
                .Invoke(null, new object[] { SerialServoEnum.AxisType.ST_SPINDLE, 1 });
            System.Reflection.FieldInfo fReset = drive1.GetType().GetField("Reset");
            fReset.SetValue(drive1, false);
            try
            {
                Calleno.KrnlAPI.SerialServo.API.AxisParamPutValue(2, 100, 77);
                Calleno.KrnlAPI.SerialServo.API.AxisParamPutValue(3, 100, 77);
                TestApp.Act("DoResetSerialNormal");
                TestApp.Ui(() => { for (int i = 1; i <= 3; i++) Page().ComponentProperty["AxisItem.Cbx_AxisItem" + i + ".Select"] = i == 1 ? "True" : "False"; });
                ActAnswer("DoRestoreParam", 1500);
                Assert.AreEqual(40, TestApp.DriveParam(2, 100));
                Assert.AreEqual(77, TestApp.DriveParam(3, 100));
            }
            finally { fReset.SetValue(drive1, true); }
            TestApp.Ui(() => Cnc.State[6] = nOld);
            // EXIT gives back the screen and the keys under it.
            TestApp.Key(Keys.F5);
            Assert.That(TestApp.Active, Is.Not.TypeOf<Scr_SerialParamReset>());
            Assert.AreEqual("SerialTunning", TestApp.Fenu);
        }

        static readonly string s_szSettings = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(Cnc).Assembly.Location), "CncSettings.xml");

        /// <summary>Runs test, then puts back the settings file its jogs changed.</summary>
        static void Jogging(Action test)
        {
            string s = System.IO.File.ReadAllText(s_szSettings);
            try { test(); } finally { System.IO.File.WriteAllText(s_szSettings, s); }
        }

        /// <summary>The operator panel's jog: &lt;Panel MachPos{nID}=".."/&gt; saved in the settings file moves that axis (mm); waits until it stands there.</summary>
        static void Jog(int nID, double dPos)
        {
            string f = s_szSettings;
            var doc = System.Xml.Linq.XDocument.Load(f);
            doc.Root.Element("Panel").SetAttributeValue("MachPos" + nID, dPos.ToString(System.Globalization.CultureInfo.InvariantCulture));
            doc.Save(f);
            WaitFor(() => Cnc.State[(int)NCStructure.eFeedbackMACH + nID - 1] == (int)Math.Round(dPos * 1000));
        }

        /// <summary>Presses or releases the panel's emergency stop (held in the settings the controller started from; a test's own call).</summary>
        static void EStop(bool bPressed)
        {
            var settings = (System.Xml.Linq.XElement)typeof(Cnc).Assembly.GetType("Calleno.OpenCNC.CncStore").GetField("Settings", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            settings.Element("Panel").SetAttributeValue("EStop", bPressed ? "1" : "0");
        }

        [Test]
        public void InfoAndAbsoluteHomeScreensListTheDrives()
        {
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
            // A button the focus leaves turns black; its caption stays readable.
            TestApp.Ui(() => { Page().SetFocusTo("Btn_Axis_1"); Page().SetFocusTo("Btn_Axis_2"); });
            Assert.AreEqual("0,0,0", TestApp.Prop("Btn_Axis_1.BackColor"));
            Assert.AreNotEqual("0,0,0", TestApp.Prop("Btn_Axis_1.ForeColor"));
            // SET HOME makes where the focused axis (Y) stands its machine home, in JOG with the controller ready; the drive's home is
            // then set, shown once the screen is opened again.
            Func<int> pos = () => TestApp.Ui(() => Cnc.State[(int)NCStructure.eFeedbackMACH + 1]);
            Jogging(() =>
            {
                Jog(2, 12.345);
                StringAssert.Contains(ResMap.Lookup("MMI::AbsoluteSetting::AbsHomeSetEntranceCondition"), KeyAnswer(Keys.F1));
                Assert.AreEqual(12345, pos());
                ReadyInAuto(() => Assert.AreEqual("", KeyAnswer(Keys.F1)), mode: Cnc.ECncMode.EXE_MANUAL);
                Assert.AreEqual(0, pos());
            });
            TestApp.Key(Keys.F5);
            Assert.AreEqual("SerialTunning", TestApp.Fenu);
            TestApp.Act("DoShowAbsHomeSet");
            Assert.AreEqual(ResMap.Lookup("MMI::AbsoluteSetting::TippsSetContext"), TestApp.Prop("Lab_Status_2.Caption"));
            // CLEAR ENCODER: the drive refuses while its servo is on, and clears (the home lost) with the emergency stop pressed.
            int nStatus = TestApp.Ui(() => Cnc.State[6]);
            TestApp.Ui(() => { Page().SetFocusTo("Btn_Axis_2"); Cnc.State[6] = (int)Cnc.ECncStatus.NOT_READY; });
            try
            {
                TestApp.Key(Keys.F2);
                Assert.AreEqual(ResMap.Lookup("MMI::AbsoluteSetting::ClearEncNotSVOff"), TestApp.Prop("Lab_Status_ClearEnc.Caption"));
                EStop(true);
                TestApp.Key(Keys.F2);
                Assert.AreEqual(ResMap.Lookup("MMI::AbsoluteSetting::ClearEncSuccess"), TestApp.Prop("Lab_Status_ClearEnc.Caption"));
                WaitFor(() => Page().ComponentProperty["Lab_Status_2.Caption"] == ResMap.Lookup("MMI::AbsoluteSetting::TippsUnsetContext"), 3000);
                Assert.AreEqual(ResMap.Lookup("MMI::AbsoluteSetting::TippsUnsetContext"), TestApp.Prop("Lab_Status_2.Caption"));
            }
            finally { EStop(false); TestApp.Ui(() => Cnc.State[6] = nStatus); }
            TestApp.Key(Keys.F5);
        }

        [Test]
        public void AutoTuningChecksTheTravelThenTheDriveSetsItsGains()
        {
            var gains = new[] { TestApp.DriveParam(1, 100), TestApp.DriveParam(1, 101), TestApp.DriveParam(1, 102) };
            Jogging(() => ReadyInAuto(() =>
            {
                Jog(1, 10);
                // The drive menu's tuning key, then AUTO TUNING and its steps' keys (NEXT is F1 on the first step, F4 after).
                TestApp.Act("DoShowAdjustTuning;FenuLinkTo_AdjustTuningMenu");
                Assert.That(TestApp.Active, Is.TypeOf<Scr_TuningMenu>());
                TestApp.Key(Keys.F1);
                Assert.That(TestApp.Active, Is.TypeOf<Scr_AutoTune>());
                Assert.AreEqual("0", TestApp.Prop("Param1.Value"));
                // Step 2 records both limits where the axis stands: no travel yet, which the drive refuses.
                Assert.AreEqual("", KeyAnswer(Keys.F1));
                Assert.AreEqual("10.000", TestApp.Prop("Param3.Caption"));
                StringAssert.Contains(ResMap.Lookup("MMI::AutoTuning::MSG::LimitLength") + "20.000", KeyAnswer(Keys.F4));
                // The operator jogs the axis from the panel and sets the second limit there.
                Jog(1, 40);
                WaitFor(() => Page().ComponentProperty["DCoord.Caption"] == "40.000");
                TestApp.Key(Keys.F2);
                Assert.AreEqual("40.000", TestApp.Prop("Param3.Caption"));
                Assert.AreEqual("", KeyAnswer(Keys.F4));
                Assert.AreEqual(ResMap.Lookup("Browser::AutoTuning::Chart::Step3"), TestApp.Prop("TStep.Caption"));
                // Once the drive has tuned, the result page shows the gains it set, in their units.
                TestApp.Ui(() => Page().ComponentProperty["Param4.Value"] = "2");
                StringAssert.Contains(ResMap.Lookup("MMI::AutoTuning::MSG::CheckMachine"), KeyAnswer(Keys.F4));
                WaitFor(() => Sys.Fenubar.ActiveFenu == "ST_AutoTuning_Finish");
                Assert.AreEqual(TestApp.DriveParam(1, 100) + "(Hz)", TestApp.Prop("P100.Value"));
                Assert.AreEqual(TestApp.DriveParam(1, 102) + "(1/s)", TestApp.Prop("P102.Value"));
                Assert.AreEqual("10.000", TestApp.Prop("Result3.Caption"));
                StringAssert.Contains(ResMap.Lookup("MMI::AutoTuning::MSG::EndTuning"), KeyAnswer(Keys.F5));
                Assert.That(TestApp.Active, Is.TypeOf<Scr_TuningMenu>());
                Assert.AreEqual("AdjustTuningMenu", TestApp.Fenu);
            }, () =>
            {
                Jog(1, 0);
                for (int i = 0; i < 3; i++) Calleno.KrnlAPI.SerialServo.API.AxisParamPutValue(1, 100 + i, gains[i]);
            }));
        }

        [Test]
        public void BallBarTestRunsItsCodeAndShowsTheCircleTheDrivesFollowed()
        {
            ReadyInAuto(() =>
            {
                TestApp.Act("DoShowAdjustTuning");
                TestApp.Act("DoShowAdjust");
                TestApp.Act("DoShowBallBarAdjust");
                Assert.That(TestApp.Active, Is.TypeOf<Scr_AdjustApplication>());
                Assert.AreEqual("17", TestApp.Prop("Inp_AdjustVar1.Value"));
                Assert.AreEqual("Y", TestApp.Prop("Lab_SysParamAxis2.Caption"));
                Assert.AreEqual(TestApp.Ui(() => Cnc.Param[321]).ToString(), TestApp.Prop("Inp_SysParamAxis1_2.Value"));
                StringAssert.Contains(ResMap.Lookup("MMI::AdjustApplication::NcCodeEmpty"), ActAnswer("DoExecuteAdjustment"));
                TestApp.Act("DoGenerateAdjustCode");
                var code = TestApp.Ui(() => Page().Controls.OfType<ListBox>().First().Items.Cast<string>().ToArray());
                Assert.AreEqual("G71 G90 G54 G17", code[0]);
                Assert.Contains("G03 I-100.000 F1000.000", code);

                // The circle the drives followed, its run-in and run-out cut off: round, of the commanded radius (mm).
                StringAssert.Contains(ResMap.Lookup("MMI::AdjustApplication::WarnningDescripotion"), ActAnswer("DoExecuteAdjustment", 1500));
                WaitFor(() => Page().ComponentProperty["Lab_DbgResult3.Caption"] != "");
                Assert.Less(double.Parse(TestApp.Prop("Lab_DbgResult2.Caption")), 5);
                Assert.AreEqual(100.0, double.Parse(TestApp.Prop("Lab_DbgResult3.Caption")), 0.01);
                // EXIT (the second page's first key) gives back the tuning menu and its keys.
                TestApp.Key(Keys.F6);
                Assert.AreEqual("", KeyAnswer(Keys.F1));
                Assert.That(TestApp.Active, Is.TypeOf<Scr_TuningMenu>());
                Assert.AreEqual("AdjustTuningMenu", TestApp.Fenu);
            });
        }

        [Test]
        public void TappingTestShowsTheSyncErrorOfTheSpindleAndTheTappingAxis()
        {
            int nGain = TestApp.Ui(() => Cnc.Param[1641]);
            ReadyInAuto(() =>
            {
                TestApp.Act("DoShowAdjustTuning");
                TestApp.Act("DoShowAdjust");
                TestApp.Act("DoShowTappingAdjust");
                Assert.That(TestApp.Active, Is.TypeOf<Scr_AdjustApplication>());
                Assert.AreEqual(nGain.ToString(), TestApp.Prop("Inp_Section2_2.Value"));
                TestApp.Act("DoGenerateAdjustCode");
                var code = TestApp.Ui(() => Page().Controls.OfType<ListBox>().First().Items.Cast<string>().ToArray());
                Assert.Contains("G84 X0. Y0. Z-20. R5. F1.5 S1000 P0", code);
                // The graph shows the sync error the controller caught (um): the spindle (30/s) lags far behind Z (drive
                // gain 400/s); the label shows the controller's tolerance.
                TestApp.Ui(() => Cnc.SystemVar[1, 1802] = 12.6);
                StringAssert.Contains(ResMap.Lookup("MMI::AdjustApplication::WarnningDescripotion"), ActAnswer("DoExecuteAdjustment", 1500));
                WaitFor(() => Page().ComponentProperty["Lab_Debug_1.Visible"] == "True");
                Assert.Greater(TestApp.Ui(() =>
                {
                    var g = Page().Controls.OfType<Calleno.OpenCNC.Forms.OCGraph>().First();
                    var curves = (System.Collections.Generic.List<Calleno.OpenCNC.OCCurve>)typeof(Calleno.OpenCNC.Forms.OCGraph).GetField("m_curves", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(g);
                    return curves.SelectMany(c => c.DataPoints).Max(pt => Math.Abs(pt.Y));
                }), 500);
                Assert.AreEqual("13", TestApp.Prop("Lab_Debug_1.Caption"));
            }, () => TestApp.Ui(() => Cnc.SystemVar[1, 1802] = 0));
        }

        [Test]
        public void SpindleTestsTimeTheSpeedRampsAndTheOrientation()
        {
            ReadyInAuto(() =>
            {
                TestApp.Act("DoShowAdjustTuning");
                TestApp.Act("DoShowAdjust");
                Func<string, double> run = (szResult) =>
                {
                    TestApp.Ui(() => Page().ComponentProperty[szResult + ".Visible"] = "False");
                    ActAnswer("DoExecuteAdjustment", 1500);
                    WaitFor(() => Page().ComponentProperty[szResult + ".Visible"] == "True");
                    return double.Parse(TestApp.Prop(szResult + ".Caption"), System.Globalization.CultureInfo.InvariantCulture);
                };
                // Acc./dec.: 1000 rpm at 1000 rpm per 200 ms (parameter 1631) up and down again, no overshoot.
                TestApp.Act("DoShowAccDecAdjust");
                Assert.That(TestApp.Active, Is.TypeOf<Scr_AdjustApplication>());
                TestApp.Act("DoGenerateAdjustCode");
                Assert.AreEqual("M03 S1000", TestApp.Ui(() => Page().Controls.OfType<ListBox>().First().Items[0]));
                Assert.AreEqual(0.2, run("Lab_Debug_2"), 0.02);
                Assert.AreEqual(0.2, double.Parse(TestApp.Prop("Lab_Debug_1.Caption"), System.Globalization.CultureInfo.InvariantCulture), 0.02);
                Assert.AreEqual("0", TestApp.Prop("Lab_Debug_3.Caption"));
                TestApp.Home();
                // Positioning: up, 1 s at speed, stop and turn at 60 rpm to the zero angle, 1 s dwell.
                TestApp.Act("DoShowAdjustTuning");
                TestApp.Act("DoShowAdjust");
                TestApp.Act("DoShowPositionAdjust");
                TestApp.Act("DoGenerateAdjustCode");
                Assert.AreEqual("M3 S1000", TestApp.Ui(() => Page().Controls.OfType<ListBox>().First().Items[0]));
                Assert.That(run("Lab_Debug_1"), Is.InRange(2.3, 3.5));
            });
        }

        [Test]
        public void NotchFiltersSaveTheFilterToTheAxisAndSpindleDrives()
        {
            Assert.AreEqual("", ActAnswer("DoShowSpdNotchFilter"));
            Assert.That(TestApp.Active, Is.TypeOf<Scr_NotchFilter_Spd>());
            Assert.AreEqual("1", TestApp.Prop("ListInp_Axis.Value"));
            TestApp.Ui(() => { Page().ComponentProperty["ListInp_Enable1.Value"] = "1"; Page().ComponentProperty["Inp_Frequency1.Value"] = "420"; Page().ComponentProperty["Inp_Q1.Value"] = "5"; Page().ComponentProperty["Inp_Depth1.Value"] = "6"; });
            TestApp.Act("SaveSpdNotchFilterData");
            TNotchFilterData fs = new Calleno.KrnlAPI.NotchFilter(SerialServoEnum.AxisType.SPD).GetData(1, 1);
            Assert.IsTrue(fs.bEnable);
            Assert.AreEqual(420, fs.nFrequency);
            TestApp.Act("ShowNextSpdNotchSetting");
            Assert.AreEqual("S1", TestApp.Prop("Label_Spindle_Name.Caption"));
            TestApp.Act("GenerateSpdNotchFilterCode");
            Assert.AreEqual("M3 S1000", TestApp.Ui(() => Page().Controls.OfType<ListBox>().First().Items[0]));
            // Identification sweeps the spindle's mechanics (a resonance in the settings) and ends with a result, not a failure.
            Assert.AreEqual(ResMap.Lookup("MMI::AdjustApplication::WarnningDescripotion"), ActAnswer("RunSpindleIdentify", 4000));
            Assert.AreEqual(ResMap.Lookup("MMI::Resonance::MaxFreq") + "1210 (Hz)", TestApp.Prop("lbl_frequency.Caption"));
            TestApp.Act("ShowPreSpdNotchSetting");
            Assert.AreEqual("420", TestApp.Prop("Inp_Frequency1.Value"));
            TestApp.Home();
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
        }

        [Test]
        public void PlcAxisAndTurretParametersAndMonitorsShowTheKernelTables()
        {
            // PARAMETER, then its fourth page's third key.
            TestApp.Keys(Keys.F5, Keys.F6, Keys.F6, Keys.F6, Keys.F3);
            Assert.That(TestApp.Active, Is.TypeOf<Scr_SPLCACncParam>());
            Assert.AreEqual("No.1 axis", TestApp.Prop("Lab_AxisHead_1.Caption"));
            Assert.AreEqual("10000", TestApp.Prop("ParamGrid.Inp_AxisParam_1[2].Value"));
            Assert.AreEqual("False", TestApp.Prop("ParamGrid.Inp_AxisParam_2[2].Enabled"));
            // An entry on the input line goes to the kernel's table of that axis.
            TestApp.Ui(() => { Page().SetFocusTo("ParamGrid.Inp_AxisParam_1[3]"); InputLine("2500"); Page().ProcessKeyInFinish(); });
            Assert.AreEqual(2500, Calleno.KrnlAPI.SerialPLCAxis.API.Param[1, 3]);
            Calleno.KrnlAPI.SerialPLCAxis.API.Param[1, 3] = 3000;

            TestApp.Act("DoShowSPLCADiagnostic");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_SPLCADiag>());
            Assert.AreEqual("FF", TestApp.Prop("MonitorGrid.Lab_SPLCAMonitor_1[5].Caption"));
            Assert.AreEqual("", TestApp.Prop("MonitorGrid.Lab_SPLCAMonitor_2[5].Caption"));

            // The turret screens open only with the turret option.
            TestApp.Act("DoShowRotPosParam");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_SPLCADiag>());
            TestApp.WithTurret(() =>
            {
                TestApp.Act("DoShowRotPosParam");
                Assert.That(TestApp.Active, Is.TypeOf<Scr_RotCncParam>());
                Assert.AreEqual("45000", TestApp.Prop("ParamGrid.Inp_AxisParam_1[2].Value"));
                TestApp.Act("DoShowRotParam");
                Assert.AreEqual("Turret 1", TestApp.Prop("Lab_AxisHead_1.Caption"));
                Assert.AreEqual("8", TestApp.Prop("ParamGrid.Inp_AxisParam_1[1].Value"));
                TestApp.Act("DoShowRotDiagnostic");
                Assert.That(TestApp.Active, Is.TypeOf<Scr_RotDiag>());
                Assert.AreEqual("1", TestApp.Prop("MonitorGrid.Lab_RotMonitor_1[10].Caption"));
            });
        }
    }
}
