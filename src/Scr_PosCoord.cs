/*
 * Shows machine position coordinates for each axis group in a browser control whose XML page is
 * chosen by the group count. The constructor registers page actions and sets the page path, which
 * On_Init then loads into a new browser beside a stopped 300 ms timer. On_Show registers polled
 * CNC devices, starts the timer and enables refresh, and On_Hide undoes all three. Each tick
 * copies feedrate, spindle, command and loading values into named page components. Closing the
 * page editor parses the typed text into relative positions, and a page action rotates the four
 * coordinate display types.
 */
using System;
using System.Drawing;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    /// <summary>
    /// PosCoord screen base
    /// </summary>
    internal class Scr_PosCoord : ScreenBase
    {
        private OCBrowser m_ocbPosCoord;
        private Timer m_tmr300ms;

        /// <summary>
        /// Current display rotation, kept in 0..3 by DoCoordinateSwitch and passed to
        /// ChangeCoordDisplayMode.
        /// </summary>
        private int m_nCoordMode = 0;
        /// <summary>
        /// Group count read once at field initialization; polling registration and the timer tick
        /// loop over this copy, while ChangeCoordDisplayMode and HideSerialServoInfo read CurrGpNum
        /// again.
        /// </summary>
        private int m_nGroupCoordNum = Machine.AxesGroup.CurrGpNum;
        /// <summary>
        /// Relative page path set by SetPosCoordFilePath and resolved through Paths.Res.RePath when
        /// On_Init loads the page.
        /// </summary>
        private string m_szFilePath;

        public Scr_PosCoord()
            : base()
        {
            CreateScreen();
            // On_Init loads the page from m_szFilePath, so the path must be set before that load
            // happens.
            SetPosCoordFilePath();
        }
        //hide
        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            // Reverses On_Show: polling, the tick timer and browser refresh all stop while the
            // screen is hidden.
            UnRegisterPollingDevice();      //disable polling
            m_tmr300ms.Enabled = false;
            m_ocbPosCoord.RefreshEnabled = false;
        }

        protected internal override void SetChildFocus()
        {
            m_ocbPosCoord.Focus();
        }

        //Setting Polling
        protected override void RegisterPollingDevice()
        {
            // Devices are registered only in TCP mode; otherwise nothing is registered here and
            // UnRegisterPollingDevice skips too.
            if (!OcApiTCP.IsTCPMode())
                return;

            List<CncDeviceObject> lstDevice = new List<CncDeviceObject>();
            // Groups are numbered from 1, and each group number is cast to byte as the device's
            // group argument.
            for (int nGPCoordNo = 1; nGPCoordNo <= m_nGroupCoordNum; nGPCoordNo++)
            {
                // System variables 1822 and 1823 are the values the timer tick reads as the
                // feedrate and spindle commands.
                lstDevice.Add(new CncDeviceObject(EDevice_Type.FAssign, 1822, (byte)nGPCoordNo));
                lstDevice.Add(new CncDeviceObject(EDevice_Type.FAssign, 1823, (byte)nGPCoordNo));
                lstDevice.Add(new CncDeviceObject(EDevice_Type.Gain, 40, (byte)nGPCoordNo));
                lstDevice.Add(new CncDeviceObject(EDevice_Type.Gain, 41, (byte)nGPCoordNo));
            }
            // R register 1010 is the work-time source for RefershWorkTime, which the tick calls
            // only under the same isNewMMI condition.
            if (Machine.isNewMMI)
            {
                lstDevice.Add(new CncDeviceObject(EDevice_Type.SPEED, 2));  //Minute Per hour
                lstDevice.Add(new CncDeviceObject(EDevice_Type.RRegister, 1010));                  // MachWorkTime
            }

            // The device buffer is keyed by the browser handle; UnRegisterPollingDevice releases
            // it with the same handle.
            Cnc.RegisterDeviceBuffer(m_ocbPosCoord.Handle, lstDevice);
            m_ocbPosCoord.RegisterPageUpdateInfo();
        }

        //Setting Polling
        protected override void UnRegisterPollingDevice()
        {
            if (!OcApiTCP.IsTCPMode())
                return;

            Cnc.UnRegisterDeviceBuffer(m_ocbPosCoord.Handle);
        }

        //event for init
        protected override void On_Init()
        {
            m_ocbPosCoord = new OCBrowser();
            m_tmr300ms = new Timer();

            AddBrowserControlIntoScreen(m_ocbPosCoord);
            m_ocbPosCoord.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbPosCoord.Location = new Point(0, 0);
            m_ocbPosCoord.Size = new Size(Width, Height);
            // Closing an editor on the page feeds the typed text to MMISetRelativeCoordinate.
            m_ocbPosCoord.OnEditorClose += new OCBrowser.EditorCloseEventHandler(m_ocbPosCoord_OnEditorClose);
            m_ocbPosCoord.BorderStyle = System.Windows.Forms.BorderStyle.None;
            // Refresh stays off until On_Show turns it on.
            m_ocbPosCoord.RefreshEnabled = false;

            m_ocbPosCoord.BringToFront();
            m_ocbPosCoord.LoadPage(Paths.Res.RePath(m_szFilePath), true);

            //count
            m_ocbPosCoord.CountRefresh = Tools.AutoTest.RefreshCountEnabled;
            m_ocbPosCoord.CountStorage = 20011;

            //timer
            m_tmr300ms.Interval = 300;
            // The timer runs only between On_Show and On_Hide.
            m_tmr300ms.Enabled = false;
            m_tmr300ms.Tick += new System.EventHandler(tmr_300ms_Tick);
        }

        //show
        protected override void On_Show()
        {
            RegisterPollingDevice();        //enable polling
            m_tmr300ms.Enabled = true;
            m_ocbPosCoord.Focus();
            PutMainTitle("STR::Fenu::Main::MenuMachine");
            m_ocbPosCoord.RefreshEnabled = true;
            HideSerialServoInfo();
        }

        //event for resize
        protected override void OnResize(EventArgs e)
        {
            Rectangle rectClient = this.GetClientRect();
            // The browser is null until On_Init runs, so a resize before that only passes through
            // to the base class.
            if (m_ocbPosCoord != null)
            {
                m_ocbPosCoord.Location = new Point(rectClient.X, rectClient.Y);
                m_ocbPosCoord.Size = new Size(rectClient.Width, rectClient.Height);
            }
            base.OnResize(e);
        }

        /// <summary>
        /// Example for the '=' form: "x = 1.234 y = 2" splits into "x ", " 1.234 y " and " 2". For
        /// k=1 the axis is x and the value 1.234 contains a dot, so it is scaled by 10 to the power
        /// Cnc.State[261+id]: a power of 3 stores 1234. For k=2 the axis is y and "2" has no dot,
        /// so it is stored unchanged as 2.
        /// </summary>
        private void MMISetRelativeCoordinate(string szInputString)
        {
            string[] szValues;
            int nIndex;
            string szAxis;
            double dVal;

            szInputString = szInputString.Trim();
            // Blank or whitespace-only input changes nothing.
            if (szInputString.Length < 1)
                return;
            //keyin format: x = 1.234 y = 2.0345 z = 123.234
            if (szInputString.IndexOf("=") > -1)
            {
                szValues = szInputString.Split('=');
                // The last word before each '=' names the axis and the first word after it is the
                // value; an unknown name skips that axis.
                for (int k = 1; k < szValues.Length; k++)
                {
                    string[] szNameParts = szValues[k - 1].Trim().Split(' ');
                    nIndex = Machine.Axis.GetID(szNameParts[szNameParts.Length - 1]);
                    if (nIndex > -1)
                    {
                        szAxis = szValues[k].Trim().Split(' ')[0];
                        szAxis = szAxis.Trim();
                        try
                        {
                            // Unparsable values end the method without touching this or later axes.
                            dVal = Convert.ToDouble(szAxis);
                        }
                        catch
                        {
                            return;
                        }

                        // A value with a decimal point is scaled to internal units, while a value
                        // without one is already taken as internal units.
                        if (szAxis.IndexOf(".") != -1)
                            Cnc.State.RelativePosition[nIndex] = Convert.ToInt32(dVal * Math.Pow(10, Cnc.State[261 + nIndex]));
                        else
                            Cnc.State.RelativePosition[nIndex] = Convert.ToInt32(dVal);
                    }
                }
            }
            //keyin format: x1.234 y 2.034 z123.234
            else
            {
                // Example for the letter form: in "x1.234 y2", 'x' is an axis, so the split yields
                // "", "1.234 " and "2". The text after the first letter, "1.234 " (6 chars),
                // becomes the value, and Substring(7, 2) leaves "y2". The next pass stores 2 for y
                // and leaves an empty string, which ends the loop.
                string szKeyinInput = szInputString;
                for (int i = 0; i < szKeyinInput.Length; )
                {
                    nIndex = Machine.Axis.GetID(szKeyinInput.Substring(i, 1));
                    if (nIndex > -1)
                    {
                        szValues = szKeyinInput.Split("xXyYzZaAbBcCUuVvWw".ToCharArray());
                        // Index 1 is the text between the first and second axis letters, and the
                        // remaining string always begins at an axis letter when this runs.
                        szAxis = szValues[1];
                        szKeyinInput = szKeyinInput.Substring(i + 1 + szAxis.Length, szKeyinInput.Length - szAxis.Length - 1);
                        i = 0;

                        szAxis = szAxis.Trim();
                        // Errors differ by form here: an unparsable decimal leaves the axis
                        // unchanged, but an unparsable integer stores 0.
                        if (szAxis.IndexOf(".") != -1)
                        {
                            try
                            {
                                dVal = Convert.ToDouble(szAxis);
                                Cnc.State.RelativePosition[nIndex] = Convert.ToInt32(dVal * Math.Pow(10, Cnc.State[261 + nIndex]));
                            }
                            catch { }
                        }
                        else
                        {
                            try
                            {
                                int nTemp = Num.IntParse(szAxis);
                                Cnc.State.RelativePosition[nIndex] = nTemp;
                            }
                            catch
                            {
                                Cnc.State.RelativePosition[nIndex] = 0;
                            }
                        }
                    }
                    else
                    {
                        // A character that names no axis is dropped, and scanning restarts at the
                        // front of the shortened string.
                        szKeyinInput = szKeyinInput.Substring(i + 1, szKeyinInput.Length - 1);
                        i = 0;
                    }
                }
            }
        }

        /// <summary>
        /// DoCoordinateSwitch
        /// Do change machine coordinate display mode. (ex: m->r->a->d)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DoCoordinateSwitch(object sender, EventArgs e)
        {
            // Cycles 0, 1, 2, 3 and back to 0 on each action.
            m_nCoordMode++;
            m_nCoordMode %= 4;
            ChangeCoordDisplayMode(m_nCoordMode);
        }

        /// <summary>
        /// Switch Screen to:
        ///  PosCoord.
        /// </summary>
        private void SwitchPosScreen(object sender, EventArgs e)
        {
            // Both menu actions registered in CreateScreen come here.
            RaiseSwitchScreen();
        }

        /// <summary>
        /// Refresh WorkTime
        /// </summary>
        private void RefershWorkTime()
        {
            // Register 1010 holds seconds. For example, 3725 gives 62 minutes and 5 seconds, then
            // 1 hour and 2 minutes, shown as 1, 2 and 5.
            int nWorkSec = Cnc.PLC.RRegister[1010];
            int nWorkHour, nWorkMin;
            nWorkMin = nWorkSec / 60;
            nWorkSec = nWorkSec - nWorkMin * 60;
            nWorkHour = nWorkMin / 60;
            nWorkMin = nWorkMin - nWorkHour * 60;

            m_ocbPosCoord.ComponentProperty["Lab_HourValue.Caption"] = nWorkHour.ToString();
            m_ocbPosCoord.ComponentProperty["Lab_MinValue.Caption"] = nWorkMin.ToString();
            m_ocbPosCoord.ComponentProperty["Lab_SecValue.Caption"] = nWorkSec.ToString();
        }

        /// <summary>
        /// Refesh T Code.
        /// </summary>
        private void RefershTCode()
        {
            // Lathes show the T code padded to four digits, so 5 becomes "0005"; other machines
            // show the bare number.
            if (Machine.isLathe)
                m_ocbPosCoord.ComponentProperty["Dis_T.Caption"] = Cnc.State.Polling(2).ToString("0000");
            else
                m_ocbPosCoord.ComponentProperty["Dis_T.Caption"] = Cnc.State.Polling(2).ToString();
        }

        /// <summary>
        /// 300msc timer tick
        /// </summary>
        private void tmr_300ms_Tick(object sender, System.EventArgs e)
        {
            // The spindle array is indexed from 0, so group i reads element i-1.
            long[] aSpindelVal = Machine.Spindle.GetSpindelVal();
            for (int i = 1; i <= m_nGroupCoordNum; i++)
            {
                // Component names carry the group number as a suffix, so the page must define one
                // set of components per group.
                m_ocbPosCoord.ComponentProperty["Dis_Feedrate_" + i.ToString() + ".Caption"] = Machine.AxesGroup.Feedrate(i);
                m_ocbPosCoord.ComponentProperty["Dis_Spindle_" + i.ToString() + ".Caption"] = Machine.AxesGroup.SpindleSpeed(i);

                //CMD
                m_ocbPosCoord.ComponentProperty["Lab_FeedrateCMD_" + i.ToString() + ".Caption"] = Convert.ToDouble(Cnc.SystemVar.Polling(i, 1822)).ToString("0.0");
                // The feedrate command above is shown with one decimal, while the spindle command
                // is shown exactly as polled.
                m_ocbPosCoord.ComponentProperty["Lab_SpindleCMD_" + i.ToString() + ".Caption"] = Cnc.SystemVar.Polling(i, 1823).ToString();
                //Override
                m_ocbPosCoord.ComponentProperty["Lab_SpindleOverride_" + i.ToString() + ".Caption"] = aSpindelVal[i - 1].ToString();
                //LoadingRate
                long lLoadingRate = Machine.AxesGroup.LoadingRate(i);
                m_ocbPosCoord.ComponentProperty["Lab_LoadingRate_" + i.ToString() + ".Caption"] = lLoadingRate.ToString();
                // The loading rate goes to both the numeric label and the meter.
                m_ocbPosCoord.ComponentProperty["Met_LoadingRate_" + i.ToString() + ".MeterValue"] = lLoadingRate.ToString();
            }

            // Work time and T code are refreshed only on screens that registered R1010 and the
            // speed device during polling setup.
            if (Machine.isNewMMI)
            {
                RefershWorkTime();
                RefershTCode();
            }


        }

        /// <summary>
        /// create local variable list and screen buttons primitives
        /// </summary>
        private void CreateScreen()
        {
            // The design size 724 x 410 is adapted through Tools.ReLayout before it becomes the
            // client size.
            this.ClientSize = Tools.ReLayout.Size(724, 410);
            this.ScreenName = "PosCoord";

            // These action names come from the loaded page; both menu actions raise the same
            // screen switch.
            AddAction("ShowMenuMain", new DoActionHandler(SwitchPosScreen));
            AddAction("ShowMenuMachine", new DoActionHandler(SwitchPosScreen));
            AddAction("DoCoordinateSwitch", new DoActionHandler(DoCoordinateSwitch));

            m_szHelpFile = ScreenName;
        }

        private void m_ocbPosCoord_OnEditorClose(object sender, OCBrowser.EditorCloseEventArgs e)
        {
            // The typed text is read from the page's Inp_Temp input, not from the event arguments.
            MMISetRelativeCoordinate(m_ocbPosCoord.ComponentProperty["Inp_Temp.Value"]);
        }

        private void ChangeCoordDisplayMode(int nDisplayMode)
        {
            // Each group's four displays get distinct types shifted by the mode; with mode 1,
            // Machine shows type 1, Relative 2, Absolute 3 and Distance 0.
            for (int i = 1; i <= Machine.AxesGroup.CurrGpNum; i++)
            {
                m_ocbPosCoord.ComponentProperty["Coord_Machine" + i.ToString() + ".CoordType"] = Convert.ToString(nDisplayMode % 4);
                m_ocbPosCoord.ComponentProperty["Coord_Relative" + i.ToString() + ".CoordType"] = Convert.ToString((1 + nDisplayMode) % 4);
                m_ocbPosCoord.ComponentProperty["Coord_Absolute" + i.ToString() + ".CoordType"] = Convert.ToString((2 + nDisplayMode) % 4);
                m_ocbPosCoord.ComponentProperty["Coord_Distance" + i.ToString() + ".CoordType"] = Convert.ToString((3 + nDisplayMode) % 4);
            }
        }

        /// <summary>
        /// Set PosCoord File Patch by AxisGroup.
        /// </summary>
        private void SetPosCoordFilePath()
        {
            // Two to four groups each have their own page, so 3 gives Brw_PosCoord_3Axes.xml; any
            // other count uses the main page.
            if (Machine.AxesGroup.CurrGpNum >= 2 && Machine.AxesGroup.CurrGpNum <= 4)
                m_szFilePath = "Screen\\PosCoord\\Brw_PosCoord_" + Machine.AxesGroup.CurrGpNum.ToString() + "Axes.xml";
            else
                m_szFilePath = "Screen\\PosCoord\\Brw_PosCoord_Main.xml";
        }

        /// <summary>
        /// Hide information for machines without serial interface
        /// </summary>        
        private void HideSerialServoInfo()
        {
            // Nothing is hidden for a single group or on serial-servo machines.
            if (Machine.AxesGroup.CurrGpNum <= 1)
                return;

            if (Machine.isSerialServo)
                return;

            for (int i = 1; i <= Machine.AxesGroup.CurrGpNum; i++)
            {
                m_ocbPosCoord.ComponentProperty["Met_LoadingRate_" + i.ToString() + ".Visible"] = "false";
                m_ocbPosCoord.ComponentProperty["Lab_LoadingRate_" + i.ToString() + ".Visible"] = "false";
                m_ocbPosCoord.ComponentProperty["Lab_MetPercent" + i.ToString() + ".Visible"] = "false";
                // The two-group layout also has a load label and a panel per group, which are
                // hidden as well.
                if (Machine.AxesGroup.CurrGpNum == 2)
                {
                    m_ocbPosCoord.ComponentProperty["Lab_Load" + i.ToString() + ".Visible"] = "false";
                    m_ocbPosCoord.ComponentProperty["Pan_LoadingRate_" + i.ToString() + ".Visible"] = "false";
                }
            }
        }
    }
}
