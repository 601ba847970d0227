/*
 * Checks the position and work-coordinate screens by firing their actions, typing on the shared
 * input line, and reading both page properties and the controller values the actions write.
 * Private Cnc members are reached through reflection: SetValue feeds in a named value, and
 * m_szLastBlocks holds the blocks sent last. Tests clear the latter with ExecuteBlocks("") so they
 * can see exactly what an action sent, or that it sent nothing. Tests that change cycle status,
 * mode, unit or registry variables reset them in finally blocks, because the whole run shares one
 * program.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC.Threading;
using NUnit.Framework;
using Control = System.Windows.Forms.Control;

namespace MMICommon.Tests
{
    /// <summary>
    /// Position and work-coordinate screens: each job through its entry action, the page and
    /// the controller stand-in; message boxes are answered from a second thread as an operator would.
    /// </summary>
    [TestFixture]
    public class PositionTests : AppFixture
    {
        #region helpers
        /// <summary>Types the text on the shared input line and presses Enter on a page component.</summary>
        static void Enter(string szComponent, string szText)
        {
            // On the UI thread the text first goes into every main-form browser that has the input
            // line. Then each active-screen browser holding the component gets focus and an Enter
            // key passed to Control.OnKeyDown, which is protected and so is invoked by reflection.
            TestApp.Ui(() =>
            {
                foreach (OCBrowser b in TestApp.Browsers(Application.OpenForms[0]))
                    if (b.ComponentProperty["Inl_Inputbox.Name"] != "") b.ComponentProperty["Inl_Inputbox.Value"] = szText;
                foreach (OCBrowser b in TestApp.Browsers(Sys.ScreenManager.ActiveScreen))
                    if (b.ComponentProperty[szComponent + ".Name"] != "")
                    {
                        b.SetFocusTo(szComponent);
                        typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(b, new object[] { new KeyEventArgs(Keys.Enter) });
                    }
            });
            // A 300 ms pause gives the page time to react before the test reads results.
            MMI_Thread.Sleep(300);
        }

        /// <summary>
        /// Fires the action while message boxes are answered with the given result, and returns
        /// their texts.
        /// </summary>
        static List<string> ActAnswering(string szAction, DialogResult answer)
        {
            return TestApp.Answering(() => TestApp.Act(szAction), answer, bAnyModal: false);
        }

        static void CncValue(string szName, int n)
        {
            // Invokes Cnc's non-public static SetValue(name, value), so a test can supply a named
            // controller value.
            typeof(Cnc).GetMethod("SetValue", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { szName, n });
        }

        static string LastBlocks()
        {
            // Reads Cnc's non-public static m_szLastBlocks: the text of the last blocks sent for
            // execution.
            return (string)typeof(Cnc).GetField("m_szLastBlocks", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        static void Homed(int n)
        {
            // Writes 0 or 1 to S-bits 16 to 18; the tests use 0 to get the refusal for an axis
            // that is not homed and 1 to allow teaching and cycle starts.
            TestApp.Ui(() => { for (int i = 16; i <= 18; i++) Cnc.PLC.SBit[i] = (byte)n; });
        }
        #endregion

        [Test]
        public void RelativeCoordinateIsSetFromThePositionPage()
        {
            // The fixture starts on the position page; X=1.5 is stored in RelativePosition scaled
            // by 1000, so it reads 1500.
            Assert.That(TestApp.Active, Is.TypeOf<Scr_PosCoord>());
            Enter("Inp_Temp", "X=1.5");
            Assert.That(TestApp.Ui(() => Cnc.State.RelativePosition[0]), Is.EqualTo(1500));
        }

        [Test]
        public void HalfAndClearTakeTheAxisFromTheInputLine()
        {
            // 800 is halved to 400; the unknown axis letter Q leaves it unchanged; clearing Y then
            // sets 0, and clear-all zeroes index 2 as well.
            TestApp.Ui(() => Cnc.State.RelativePosition[1] = 800);
            Enter("Nothing", "Y");
            TestApp.Act("DoHalfCoordiante");
            Assert.That(TestApp.Ui(() => Cnc.State.RelativePosition[1]), Is.EqualTo(400));
            Enter("Nothing", "Q");
            TestApp.Act("DoClearCoordinate");
            Assert.That(TestApp.Ui(() => Cnc.State.RelativePosition[1]), Is.EqualTo(400), "an unknown axis changes nothing");
            Enter("Nothing", "Y");
            TestApp.Act("DoClearCoordinate");
            Assert.That(TestApp.Ui(() => Cnc.State.RelativePosition[1]), Is.EqualTo(0));
            TestApp.Ui(() => Cnc.State.RelativePosition[2] = 5);
            TestApp.Act("DoClearAllCoordinate");
            Assert.That(TestApp.Ui(() => Cnc.State.RelativePosition[2]), Is.EqualTo(0));
        }

        [Test]
        public void WorkOffsetIsSetShownAndCleared()
        {
            TestApp.Act("ShowMenuWorkPieceCord");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_WorkPiece>());
            // The first axis label of the table reads X.
            Assert.That(TestApp.Prop("TableTop.lbl_Axis_1[1].Caption"), Is.EqualTo("X"));
            // The screen builds the titles; on this mill the MPG shift opens the second row.
            string[] titles = new string[6];
            // Reads the six row titles in order so they can be compared with the expected layout.
            for (int i = 0; i < titles.Length; i++) titles[i] = TestApp.Prop("lbl_Title_" + i + ".Caption");
            Assert.That(titles, Is.EqualTo(new[] { "External shift", "G54P1(G54)", "G54P2(G55)", "MPG shift", "G54P3(G56)", "G54P4(G57)" }));

            // 12.5 entered in row 1, axis 1 sets origin 0 of frame 1 and is shown back with five
            // decimals.
            Enter("TableTop.Inp_Axis_1[1]", "12.5");
            Assert.That(TestApp.Ui(() => Cnc.WorkpieceFrame[1].Origin[0]), Is.EqualTo(12.5));
            Assert.That(TestApp.Prop("TableTop.Inp_Axis_1[1].Value"), Is.EqualTo("12.50000"));
            // The controller starts in G54, so its absolute position is the machine position less this offset.
            Assert.That(TestApp.Ui(() => Sys.BackgndBrowser.ComponentProperty["Lab_WorkPiece1.Caption"]), Is.EqualTo("G54"));
            TestApp.Act("ShowMenuMachine", 800);
            // The absolute X caption must contain the machine feedback divided by 1000, minus
            // 12.5, formatted to three decimals.
            StringAssert.Contains((TestApp.Ui(() => Cnc.State[(int)NCStructure.eFeedbackMACH]) / 1000.0 - 12.5).ToString("0.000"), TestApp.Prop("Coord_Absolute1.Text"));
            TestApp.Act("ShowMenuWorkPieceCord");
            // The controller keeps its work offsets in the user folder's WorkOffset.dat and takes them from there when it
            // starts again (as after an install here).
            string szFile = Path.Combine(Paths.CncDir.User.Replace('\\', '/'), "WorkOffset.dat");
            // Waits 500 ms for the controller to write the file before reading it.
            MMI_Thread.Sleep(500);
            Assert.That(File.ReadAllLines(szFile), Has.Some.StartsWith("Frame 1 12.5 "));
            // Replaces the file and has the controller read it again: frame 1 X becomes 7.25, and
            // MPG shift entry 1 becomes 1.5.
            File.WriteAllText(szFile, "Frame 1 7.25\nMPGShift 0 1.5\n");
            TestApp.ReadControllerFiles();
            Assert.That(TestApp.Ui(() => Cnc.WorkpieceFrame[1].Origin[0]), Is.EqualTo(7.25));
            Assert.That(TestApp.Ui(() => Cnc.SystemVar[(int)SysVarStructure.eMPGShift, (int)SysVarStructure.eMPGShift_Start + 1]), Is.EqualTo(1.5));

            // In a cycle the controller takes no offset: the row is not cleared.
            TestApp.Ui(() => Cnc.State[6] = (int)Cnc.ECncStatus.CYCLE_START);
            // State 6 is set to cycle start around the clear and set back to ready in finally,
            // even when the action throws.
            try { ActAnswering("ClearCurrentWorkPieceTable", DialogResult.Yes); }
            finally { TestApp.Ui(() => Cnc.State[6] = (int)Cnc.ECncStatus.READY); }
            Assert.That(TestApp.Ui(() => Cnc.WorkpieceFrame[1].Origin[0]), Is.EqualTo(7.25));

            // Outside a cycle the clear goes through: its message is shown and frame 1 X becomes
            // 0.
            List<string> p = ActAnswering("ClearCurrentWorkPieceTable", DialogResult.Yes);
            Assert.That(p, Has.Some.Contains(ResMap.Lookup("MMI::Message::ClearCurrentWorkPieceTable")));
            Assert.That(TestApp.Ui(() => Cnc.WorkpieceFrame[1].Origin[0]), Is.EqualTo(0.0));
        }

        [Test]
        public void WorkOffsetOutOfRangeIsRefusedAndLatchTakesTheMachinePosition()
        {
            TestApp.Act("ShowMenuWorkPieceCord");
            // Sets frame 2's Y origin to 3, the value that a refused entry must leave unchanged.
            TestApp.Ui(() => { TWorkpieceFrame wf = Cnc.WorkpieceFrame[2]; wf.Origin[1] = 3; Cnc.WorkpieceFrame[2] = wf; });
            // 1e12 is out of range: the range error is answered with OK and the origin stays at 3.
            List<string> prompts = TestApp.Answering(() => Enter("TableTop.Inp_Axis_2[2]", "1e12"), DialogResult.OK, bAnyModal: false);
            Assert.That(prompts, Has.Some.EqualTo(ResMap.Lookup("OCBrowser::ErrInvalidRange")));
            Assert.That(TestApp.Ui(() => Cnc.WorkpieceFrame[2].Origin[1]), Is.EqualTo(3.0));

            // Set Mach: the focused axis of the focused row takes the machine position.
            TestApp.Ui(() => { Cnc.State[(int)NCStructure.eFeedbackMACH + 1] = 4250; Cnc.State[(int)NCStructure.ePositionDP + 1] = 3; });
            // Machine feedback 4250 with ePositionDP 3 on axis 1 is latched into the focused row 2
            // as 4.25.
            ActAnswering("LatchMachCordCheck", DialogResult.Yes);
            Assert.That(TestApp.Ui(() => Cnc.WorkpieceFrame[2].Origin[1]), Is.EqualTo(4.25));
        }

        [Test]
        public void LatheWorkShiftIsNotOnAMill()
        {
            // Scr_LatheWorkpieceShift is enabled for lathes only (MMIScreenDefaultSetting); the
            // stand-in's settings make a mill, so the key leaves the active screen as it is.
            TestApp.Act("DoSetWorkShift");
            // The active screen is still the position page.
            Assert.That(TestApp.Active, Is.TypeOf<Scr_PosCoord>());
        }

        [Test]
        public void FeaturePlaneFromThreePointsSendsG68_2()
        {
            TestApp.Ui(() =>
            {
                // Registry variable 4750 is cleared, and 4751 to 4759 hold three points of X, Y
                // and Z scaled by 1000 (10000 is sent as X10.000).
                Cnc.RegistryVar[4750] = 0;
                int[] v = { 10000, 0, 0, 20000, 0, 0, 10000, 0, 10000 };  // plane X along X, through Z: the XZ plane
                for (int i = 0; i < 9; i++) Cnc.RegistryVar[4751 + i] = v[i];
            });
            TestApp.Act("ShowMenuFeatureCoord");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_FeatureCoordinate>());
            Assert.That(TestApp.Prop("Inp_Point3Z.Value"), Is.EqualTo("10000"));

            // The setup sends G68.2 with the first point as X/Y/Z and angles I0 and J90.
            ActAnswering("DoCompleteSetup", DialogResult.Yes);
            StringAssert.StartsWith("G68.2 X10.000 Y0.000 Z0.000 I0.000 J90.000 K", LastBlocks());

            // Moves the third point to (30, 0, 0), which lies on the line through the first two.
            TestApp.Ui(() => { Cnc.RegistryVar[4757] = 30000; Cnc.RegistryVar[4759] = 0; });   // third point on the line of the first two
            // Clears the last blocks, so a refused setup can be seen to send nothing.
            TestApp.Ui(() => Cnc.ExecuteBlocks(""));
            List<string> p = ActAnswering("DoCompleteSetup", DialogResult.Yes);
            Assert.That(p, Has.Some.EqualTo(ResMap.Lookup("MMI::FeatureCoordinate::PointsCoLinear")));
            Assert.That(LastBlocks(), Is.EqualTo(""));
            TestApp.Ui(() => Cnc.RegistryVar[4757] = 0);   // third point on the first, on the other side of the second
            Assert.That(ActAnswering("DoCompleteSetup", DialogResult.Yes), Has.Some.EqualTo(ResMap.Lookup("MMI::FeatureCoordinate::PointsCoLinear")));
            TestApp.Ui(() => Cnc.RegistryVar[4754] = 10000);   // second point on the first
            Assert.That(ActAnswering("DoCompleteSetup", DialogResult.Yes), Has.Some.EqualTo(ResMap.Lookup("MMI::FeatureCoordinate::PointsCoLinear")));
            // None of the refused setups sent a block.
            Assert.That(LastBlocks(), Is.EqualTo(""));
        }

        [Test]
        public void CentreFromTaughtEdgesIsSetAsWorkOrigin()
        {
            // 4022 set to 0 and 4023 set to 0 select the manual edge-point page.
            TestApp.Ui(() => { Cnc.RegistryVar[4022] = 0; Cnc.RegistryVar[4023] = 0; });
            TestApp.Act("DoAutoCenter");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_AutoCenter>());
            Assert.That(TestApp.Prop("Dis_Cx.Caption"), Is.Not.Null, "the edge-point page shows");

            // With the axes not homed, teaching is refused with a message starting "X ", and R1024
            // does not take the value in R31.
            Homed(0);
            TestApp.Ui(() => Cnc.PLC.RRegister[31] = 1000);
            List<string> p = ActAnswering("DoTeachPx1", DialogResult.OK);
            Assert.That(p, Has.Some.StartsWith("X "), "an axis not homed is refused");
            Assert.That(TestApp.Ui(() => Cnc.PLC.RRegister[1024]), Is.Not.EqualTo(1000));

            // Once homed, P1 taught at 1000 and P2 at 3000 give a centre of (1000 + 3000) / 2 =
            // 2000 in R1026.
            Homed(1);
            TestApp.Act("DoTeachPx1");
            TestApp.Ui(() => Cnc.PLC.RRegister[31] = 3000);
            TestApp.Act("DoTeachPx2");
            Assert.That(TestApp.Ui(() => Cnc.PLC.RRegister[1026]), Is.EqualTo(2000));

            // A workpiece number that is no number is refused as a frame that cannot be written.
            Enter("Inp_WorkPieceNo", "abc");
            // The latch is refused with the SetInhibit message while the workpiece number is not a
            // number.
            Assert.That(ActAnswering("DoLatchAuxCord", DialogResult.Yes), Has.Some.EqualTo(ResMap.Lookup("MMI::Machine::SetInhibit")));
            Enter("Inp_WorkPieceNo", "1");

            // Metric (state 76 'G'): register units of 0.001 mm (parameter 17 = 2) become mm.
            int nUnit = TestApp.Ui(() => Cnc.State[76]);
            // The unit state is read first and restored in finally.
            TestApp.Ui(() => Cnc.State[76] = 'G');
            try { ActAnswering("DoLatchAuxCord", DialogResult.Yes); }
            finally { TestApp.Ui(() => Cnc.State[76] = nUnit); }
            // 2000 in units of 0.001 mm becomes 2.0 mm as frame 1's X origin.
            Assert.That(TestApp.Ui(() => Cnc.WorkpieceFrame[1].Origin[0]), Is.EqualTo(2.0).Within(1e-9));
        }

        [Test]
        public void ModeFieldSwitchesToTheAutomaticCentringCycle()
        {
            TestApp.Ui(() => { Cnc.RegistryVar[4022] = 0; Cnc.RegistryVar[4023] = 0; });
            TestApp.Act("DoAutoCenter");
            try
            {
                // Mode 1 writes 1 to 4022 and switches to the automatic page; finally sets it back
                // to 0.
                Enter("Inp_Mode", "1");
                Assert.That(TestApp.Ui(() => Cnc.RegistryVar[4022]), Is.EqualTo(1));
                Assert.That(TestApp.Prop("Inp_Length.Name"), Is.EqualTo("Inp_Length"), "the automatic page shows");
                Enter("Inp_Length", "40");
                Homed(1);
                // With length 40 entered and the axes homed, start sends a G999000 block carrying
                // I40 and ending in P0.
                TestApp.Act("DoAutoCenterStart");
                StringAssert.StartsWith("G999000 I40 J", LastBlocks());
                StringAssert.EndsWith(" P0", LastBlocks());
            }
            finally { TestApp.Ui(() => Cnc.RegistryVar[4022] = 0); }
        }

        [Test]
        public void CircleThroughThreePointsAndCollinearPointsAreRefused()
        {
            // 4023 set to 1 selects the three-point page; it is reset at the end.
            TestApp.Ui(() => { Cnc.RegistryVar[4022] = 0; Cnc.RegistryVar[4023] = 1; });
            TestApp.Act("DoAutoCenter");
            Assert.That(TestApp.Prop("Dis_R.Caption"), Is.Not.Null, "the three-point page shows");
            // Points (0,0), (10,0) and (0,10) lie on a circle centred at (5,5) with radius √50 ≈
            // 7.07, so R1026 and R1029 read 5 and R5916 reads 7.
            int[] pts = { 0, 0, 10, 0, 0, 10 };
            TestApp.Ui(() => { for (int i = 0; i < 6; i++) Cnc.PLC.RRegister[5910 + i] = pts[i]; });
            TestApp.Act("Do3PtsCenterResult");
            Assert.That(TestApp.Ui(() => new[] { Cnc.PLC.RRegister[1026], Cnc.PLC.RRegister[1029], Cnc.PLC.RRegister[5916] }), Is.EqualTo(new[] { 5, 5, 7 }));

            // The third point becomes (20,0), on the line through (0,0) and (10,0), so the result
            // is refused with PointInLine.
            TestApp.Ui(() => { Cnc.PLC.RRegister[5914] = 20; Cnc.PLC.RRegister[5915] = 0; });
            List<string> p = ActAnswering("Do3PtsCenterResult", DialogResult.OK);
            Assert.That(p, Has.Some.EqualTo(ResMap.Lookup("MMI::ManualCenter::PointInLine")));
            TestApp.Ui(() => Cnc.RegistryVar[4023] = 0);
        }

        [Test]
        public void ToolMeasuringSendsItsCycleOnlyInAuto()
        {
            TestApp.Act("DoAutoTool");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_AutoTool>());
            // The G number is registry variable 4016 plus 53: 1 gives G54.
            Assert.That(TestApp.Prop("Lab_WorkPieceG.Caption"), Is.EqualTo("G" + (Cnc.RegistryVar[4016] + 53)));
            Homed(1);
            TestApp.Ui(() => Cnc.ExecuteBlocks(""));
            TestApp.Act("DoAutoToolStart");
            // The measuring block carries Q1 and a P equal to registry variable 4016.
            StringAssert.StartsWith("G999001 Q1 P" + Cnc.RegistryVar[4016] + " R", LastBlocks());

            // In MDI mode the start is refused with NotInAuto and sends nothing; the mode is set
            // back to AUTO in finally.
            TestApp.Ui(() => Cnc.State[5] = (int)Cnc.ECncMode.MDI);
            TestApp.Ui(() => Cnc.ExecuteBlocks(""));
            try
            {
                List<string> p = ActAnswering("DoAutoToolStart", DialogResult.OK);
                Assert.That(p, Has.Some.EqualTo(ResMap.Lookup("MMI::AutoTool::NotInAuto")));
                Assert.That(LastBlocks(), Is.EqualTo(""));
            }
            finally { TestApp.Ui(() => Cnc.State[5] = (int)Cnc.ECncMode.AUTO); }
        }

        [Test]
        public void SyncAngleTakesTheMeasuredDifference()
        {
            TestApp.Act("ShowDeltaAngle");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_DeltaAngle>());
            // The value 12345 is shown as 12.345, divided by 1000.
            CncValue("SyncSpdDiff2", 12345);
            TestApp.Act("SetDeltaAngleGroup2");
            Assert.That(TestApp.Prop("Lab_SyncDeltaAngle2.Caption"), Is.EqualTo("12.345"));
            TestApp.Act("DoExitDeltaAngle");
            Assert.That(TestApp.Active, Is.Not.TypeOf<Scr_DeltaAngle>());
        }

        [Test]
        public void MpgShiftSignalOpensThePopupInAutoAndExitClearsIt()
        {
            // Sets R606 to 1 | 4; after 800 ms the popup is active, and ExitMPG clears only the 1
            // bit, leaving 4.
            TestApp.Ui(() => Cnc.PLC.RRegister[606] = 1 | 4);
            MMI_Thread.Sleep(800);
            Assert.That(TestApp.Active, Is.TypeOf<Scr_PopupMPG>());
            TestApp.Act("ExitMPG");
            Assert.That(TestApp.Ui(() => Cnc.PLC.RRegister[606]), Is.EqualTo(4), "only the shift signal is cleared");
            // R606 is zeroed afterwards so that later tests start without either bit.
            TestApp.Ui(() => Cnc.PLC.RRegister[606] = 0);
            Assert.That(TestApp.Active, Is.Not.TypeOf<Scr_PopupMPG>());
        }

        /// <summary>A function key sets its panel S-bit while held (F9 467, F10 468, F11 469).</summary>
        [Test]
        public void FunctionKeySetsItsSBitWhileHeld()
        {
            // The key handlers are called directly with a null sender: F10 down sets S-bit 468 to
            // 255, and key up sets it back to 0.
            TestApp.Ui(() => MMIApi.CaptureForm_KeyDown(null, new KeyEventArgs(Keys.F10)));
            Assert.That(TestApp.Ui(() => (int)Cnc.PLC.SBit[468]), Is.EqualTo(255));
            TestApp.Ui(() => MMIApi.CaptureForm_KeyUp(null, new KeyEventArgs(Keys.F10)));
            Assert.That(TestApp.Ui(() => (int)Cnc.PLC.SBit[468]), Is.EqualTo(0));
        }
    }
}
