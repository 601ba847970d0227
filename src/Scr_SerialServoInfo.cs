/*
 * Screen listing serial servo device information for either normal axes or spindles, with three
 * devices side by side and eight info rows each. The two registered actions pick the device list,
 * reset to the first device and switch to this screen before filling the grid. Page Up and Page
 * Down move the visible window by three devices and refill it. Browser refreshing is turned on
 * only while the screen is shown.
 */
using System;
using System.Collections.Generic;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;
using System.Drawing;
using System.Windows.Forms;

using MyKeys = System.Windows.Forms.Keys;

namespace Calleno.MMICommon
{
    class Scr_SerialServoInfo : ScreenBase
    {
        const int SIZE_Row = 8;
        /// <summary>
        /// The number of device columns shown at once, which matches the step of 3 used by the page
        /// keys.
        /// </summary>
        const int SIZE_Col = 3;
        OCBrowser m_ocbSerialServoInfo;
        /// <summary>
        /// Selects which device list FillDeviceInfo reads; it is set by the two actions.
        /// </summary>
        SerialServoEnum.AxisType m_CurrAxisType;

        private string m_szMainBrowserXML =
            Paths.Res.RePath("Screen\\SerialServoInfo\\Brw_SerialServoInfo_Main.xml");
        /// <summary>
        /// The number of devices in the current list, set by FillDeviceInfo; m_nTopCol is the index
        /// of the first device shown.
        /// </summary>
        private int m_nTotalCol;
        private int m_nTopCol;


        public Scr_SerialServoInfo()
        {
            CreateScreen();
        }

        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            m_ocbSerialServoInfo.RefreshEnabled = false;
        }

        protected internal override void On_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == MyKeys.Prior)
            {
                // Steps back one page of three devices, clamped at the first device.
                m_nTopCol -= 3;
                if (m_nTopCol < 0)
                    m_nTopCol = 0;
                FillDeviceInfo();
                return;
            }
            else if (e.KeyCode == MyKeys.Next)
            {
                // Advances only if a device exists past the current page: with 6 devices and top
                // column 3, 6 is not below 6, so the page stays.
                if (m_nTopCol + 3 < m_nTotalCol)
                    m_nTopCol += 3;
                FillDeviceInfo();
                return;
            }
        }

        protected override void On_Init()
        {
            m_ocbSerialServoInfo = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbSerialServoInfo);
            m_ocbSerialServoInfo.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbSerialServoInfo.Location = new Point(0, 0);
            m_ocbSerialServoInfo.Size = new System.Drawing.Size(this.Width, this.Height);
            m_ocbSerialServoInfo.BorderStyle = BorderStyle.Fixed3D;
            m_ocbSerialServoInfo.BackColor = Color.White;
            // Refresh stays off until On_Show turns it on, and On_Hide turns it off again.
            m_ocbSerialServoInfo.RefreshEnabled = false;
            this.Controls.Add(m_ocbSerialServoInfo);
            m_ocbSerialServoInfo.LoadPage(m_szMainBrowserXML, true);
            SerialServoInfo.Refresh();
        }

        protected override void On_Show()
        {
            m_ocbSerialServoInfo.RefreshEnabled = true;
        }
        private void CreateScreen()
        {
            this.ScreenName = "SerialServoInfo";
            this.m_szHelpFile = this.ScreenName;
            AddAction("DoShowNormalAxisInfo",
                new DoActionHandler(DoShowNormalAxisInfo));
            AddAction("DoShowSpindleInfo",
                new DoActionHandler(DoShowSpindleInfo));

        }


        private void FillDeviceInfo()
        {
            // Device data is refreshed on every fill, so paging also reloads values.
            SerialServoInfo.Refresh();
            // An axis type that matches neither case leaves this list empty, which blanks all
            // columns.
            List<SerialServoInfo.DeviceData> Data = new List<SerialServoInfo.DeviceData>();
            switch (m_CurrAxisType)
            {
                case SerialServoEnum.AxisType.NormalAxis:
                    Data = SerialServoInfo.NormalAxisList;
                    break;
                case SerialServoEnum.AxisType.Spindle:
                    Data = SerialServoInfo.SpindleList;
                    break;
            }
            m_nTotalCol = Data.Count;
            ////////////////////////////////////////////////
            if (m_nTopCol == 0)
                m_ocbSerialServoInfo.ComponentProperty["Lab_AxisPrev.Visible"] = "False";
            else
                m_ocbSerialServoInfo.ComponentProperty["Lab_AxisPrev.Visible"] = "True";

            // The next marker hides once the page reaches the last device: with 5 devices and top
            // column 3 it is hidden, columns 1–2 show devices 4 and 5, and column 3 is blanked.
            if (m_nTopCol + SIZE_Col >= m_nTotalCol)
                m_ocbSerialServoInfo.ComponentProperty["Lab_AxisNext.Visible"] = "False";
            else
                m_ocbSerialServoInfo.ComponentProperty["Lab_AxisNext.Visible"] = "True";
            ////////////////////////////////////////////////
            //Fill axis name
            for (int i = 1; i <= SIZE_Col; ++i)
            {
                string szAxisName = String.Format(@"Lab_AxisName_{0}.Caption", i);
                if (m_nTopCol + i <= m_nTotalCol)
                {
                    m_ocbSerialServoInfo.ComponentProperty[szAxisName] =
                        Data[m_nTopCol + i - 1].Name;
                    //Fill data
                    for (int j = 0; j < SIZE_Row; ++j)
                    {
                        string szDeviceInfo = String.Format(@"ParamGrid.Lab_AxisInfo_{0}[{1}].Caption",
                            i.ToString(), (j + 1).ToString());
                        // Only the last grid row (j = 7) takes InfoItem[8], so InfoItem[7] is
                        // skipped and each shown device needs at least nine items.
                        if (j >= SIZE_Row-1)
                        {
                            m_ocbSerialServoInfo.ComponentProperty[szDeviceInfo] =
                                Data[m_nTopCol + i - 1].InfoItem[j + 1];
                        }

                        else {
                            m_ocbSerialServoInfo.ComponentProperty[szDeviceInfo] =
                                Data[m_nTopCol + i - 1].InfoItem[j];
                        }
                    }
                }
                else
                {
                    m_ocbSerialServoInfo.ComponentProperty[szAxisName] = @"";
                    for (int j = 0; j < SIZE_Row; ++j)
                    {
                        string szDeviceInfo = String.Format(@"ParamGrid.Lab_AxisInfo_{0}[{1}].Caption",
                            i.ToString(), (j + 1).ToString());
                        m_ocbSerialServoInfo.ComponentProperty[szDeviceInfo] = @"";
                    }
                }
            }
        }

        private void DoShowNormalAxisInfo(object sender, EventArgs e)
        {
            m_CurrAxisType = SerialServoEnum.AxisType.NormalAxis;
            // Each action starts from the first device of the newly chosen list.
            m_nTopCol = 0;
            RaiseSwitchScreen();
            FillDeviceInfo();

        }
        private void DoShowSpindleInfo(object sender, EventArgs e)
        {
            m_CurrAxisType = SerialServoEnum.AxisType.Spindle;
            m_nTopCol = 0;
            RaiseSwitchScreen();
            FillDeviceInfo();
        }

    }

}
