/*
 * Shows a CNC monitor page drawn by an OCBrowser from an XML layout, chosen by the number of axes
 * groups and enabled spindles. The constructor picks the layout file before CreateScreen runs.
 * On_Init builds the browser and two timers and loads the page; On_Show starts the timers and
 * browser refresh, and On_Hide stops them. The 100 ms timer refreshes feedrate, spindle, break
 * point and part count fields, and the 300 ms timer refreshes work times and the G00 override,
 * each by writing strings into named browser component properties. Edits come back through the
 * RequestEdit handler, which validates the input line and writes it to CNC system variables or
 * part counters.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.Authority;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Monitor Screen_1
    /// </summary>
    internal class Scr_MonitorS3 : ScreenBase
    {
        /// <summary>
        /// Enabled spindle count above which SetBrowserXML switches to the 8-spindle layout file.
        /// </summary>
        const int m_nSpindleCnt = 6;    // fix spindle show 6 row  2014/8/28
        System.Windows.Forms.Timer m_tmr100ms;
        System.Windows.Forms.Timer m_tmr300ms;
        OCBrowser m_ocbMonComData;
        /// <summary>
        /// Layout path set by SetBrowserXML. It stays empty when the axes group count is outside 2
        /// to 4.
        /// </summary>
        string m_szMonComData_XML = "";
        /// <summary>
        /// Axes group index used for every SystemVar read and write on this screen. Nothing here
        /// changes it, so only group 1 values are shown and edited.
        /// </summary>
        int m_nAxisGroupID = 1;
        #region Scr_MonitorS3 API
        /// <summary>
        /// Monitor Screen_1 contruct
        /// </summary>
        public Scr_MonitorS3()
        {
            // SetBrowserXML must run first, because On_Init loads the page named by
            // m_szMonComData_XML.
            this.SetBrowserXML();
            this.CreateScreen();
        }
        #endregion Scr_MonitorS3 API

        //#################################################################
        #region override
        protected override void On_Hide(Object sender, ActionEventArgs e)
        {
            // With both timers and browser refresh stopped, no polling runs while the screen is
            // hidden; On_Show enables them again.
            m_tmr100ms.Enabled = false;
            m_tmr300ms.Enabled = false;
            m_ocbMonComData.RefreshEnabled = false;
        }
        protected internal override void SetChildFocus()
        {
            m_ocbMonComData.Focus();
        }
        #endregion
        //#################################################################
        #region event
        protected override void On_Init()
        {
            m_ocbMonComData = new OCBrowser();
            // Both timers are created disabled and only run between On_Show and On_Hide.
            m_tmr100ms = new System.Windows.Forms.Timer();
            m_tmr300ms = new System.Windows.Forms.Timer();

            m_tmr100ms.Enabled = false;
            m_tmr100ms.Interval = 100;
            m_tmr100ms.Tick += new EventHandler(tmr_100ms_Tick);
            m_tmr300ms.Enabled = false;
            m_tmr300ms.Interval = 300;
            m_tmr300ms.Tick += new EventHandler(tmr_300ms_Tick);

            this.AddBrowserControlIntoScreen(m_ocbMonComData);
            this.m_ocbMonComData.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            this.m_ocbMonComData.Location = new Point(0, 0);
            this.m_ocbMonComData.Size = new Size(Width, Height);
            // Refresh stays off after the page loads; On_Show turns it on.
            this.m_ocbMonComData.RefreshEnabled = false;
            m_ocbMonComData.OnRequestEdit += new OCBrowser.RequestEditEventHandler(m_obeMonComData_OnRequestEdit);
            m_ocbMonComData.LoadPage(Paths.Res.RePath(m_szMonComData_XML), true);
            m_ocbMonComData.CountRefresh = AutoTest.RefreshCountEnabled;
            m_ocbMonComData.CountStorage = 20014;
        }
        protected override void On_Show()
        {
            m_tmr100ms.Enabled = true;
            m_tmr300ms.Enabled = true;
            // Size and location are re-applied on every show, so they follow the current axes
            // group count.
            this.SetSizeLocaiotn();
            //for detecting key event
            this.m_ocbMonComData.Focus();
            this.m_ocbMonComData.RefreshEnabled = true;
        }
        private void CreateScreen()
        {
            this.ScreenName = "MonitorS3";
            m_szHelpFile = "Monitor";
            this.SetSizeLocaiotn();
        }
        #endregion event
        //#################################################################
        #region Method
        /// <summary>
        /// set browser file xml
        /// </summary>
        private void SetBrowserXML()
        {
            int nAxesGroup = Machine.AxesGroup.CurrGpNum;
            if ((nAxesGroup < 2) || (nAxesGroup > 4))   //fix axes groups not equal ( < 2 || > 4), display error.
                return;
            // For example, three groups give Brw_MonitorS1_Com_3Axes.xml. With more than six
            // enabled spindles, Brw_MonitorS1_Com_3Axes8Spd.xml replaces it.
            m_szMonComData_XML = Paths.Res.RePath("Screen\\MonitorS1\\Brw_MonitorS1_Com_" + nAxesGroup.ToString() + "Axes.xml");
            if (Machine.CncEnabledSpds > m_nSpindleCnt) // fix spindle show 6 row  2014/8/28
            {
                m_szMonComData_XML = Paths.Res.RePath("Screen\\MonitorS1\\Brw_MonitorS1_Com_"
                                                        + nAxesGroup.ToString() + "Axes8Spd.xml");
            }
        }
        private void tmr_100ms_Tick(Object sender, EventArgs e)
        {
            // The browser is created in On_Init, so ticks that arrive before it exists are
            // ignored. The 300 ms tick has no such check.
            if (m_ocbMonComData == null)
                return;
            this.RefershFeedrateAndSpindle();
            this.RefershSpindelInfo();
            this.RefershBreakPointNumber();
            this.RefreshPartCountNumber();
        }
        private void tmr_300ms_Tick(Object sender, EventArgs e)
        {
            this.RefershWorkTime();
            this.RefreshG00Override();
        }


        /// <summary>
        /// Browser_MonitorS1 RequestEdit EventHandler
        /// </summary>
        /// <param name="sender"> event sender</param>
        /// <param name="e"> event </param>
        private void m_obeMonComData_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            // Reads the command input line and passes it through ProcessInputLine, which clears it
            // to an empty string if it does not parse as a double, then dispatches on the focused
            // component name. The event is marked handled before any check, so rejected input is
            // still consumed and simply not written.
            string szValue = m_ocbMonComData.ComponentProperty[m_szFocusComponent + ".Value"];
            m_szInputLineValue = RaiseReadInputLine();

            ProcessInputLine(m_szInputLineValue);

            e.bHandled = true;
            switch (m_szFocusComponent)
            {
                case "Inp_FeedrateValue":
                    // Feedrate input takes one of two paths. A non-negative whole number such as
                    // 120 must be at least 1 in both modes; it is written as an int in G95 mode
                    // and as a double otherwise. Any other numeric value, such as 0.5 or -5, is
                    // parsed as a double. G95 mode accepts 0.5 because its limit is 0.001, while
                    // the other mode rejects anything below 1. Each rejection shows a message box
                    // and writes nothing.
                    if (!Num.isNumber(m_szInputLineValue))
                    {
                        return;
                    }
                    else
                    {
                        if (Num.isNonNegativeAndValidInt32(m_szInputLineValue))
                        {
                            int nFeedrate = Convert.ToInt32(m_szInputLineValue);
                            if (Machine.Param.isG95FeedMode)
                            {
                                // 2016/3/9 fixed issue: 
                                //G95 mode, set feedrate override to 0, but still work...
                                if (nFeedrate < 1)
                                {
                                    ShowMessageBox.Show(
                                        ResMap.Lookup("MMI::Run::BLU_FeedrateToless"),
                                        ResMap.Lookup("MMI::Run::Title")
                                            );
                                    return;
                                }
                                Cnc.SystemVar[m_nAxisGroupID, 1822] = nFeedrate; //for G95 mode
                            }
                            else
                            {
                                if (nFeedrate < 1)
                                {
                                    ShowMessageBox.Show(
                                        ResMap.Lookup("MMI::Run::FeedrateToless"),
                                        ResMap.Lookup("MMI::Run::Title")
                                            );
                                    return;
                                }
                                Cnc.SystemVar[m_nAxisGroupID, 1822] = Convert.ToDouble(nFeedrate);
                            }
                        }
                        else
                        {
                            double dFeedrate = Convert.ToDouble(m_szInputLineValue);
                            if (Machine.Param.isG95FeedMode)
                            {
                                if (dFeedrate < 0.001)
                                {
                                    ShowMessageBox.Show(
                                        ResMap.Lookup("MMI::Run::BLU_FeedrateToless"),
                                        ResMap.Lookup("MMI::Run::Title")
                                    );
                                    return;
                                }
                            }
                            else
                            {
                                // To fix Issue: > 1%
                                if (dFeedrate < 1)
                                {
                                    ShowMessageBox.Show(
                                        ResMap.Lookup("MMI::Run::FeedrateToless"),
                                        ResMap.Lookup("MMI::Run::Title")
                                            );
                                    return;
                                }
                            }


                            Cnc.SystemVar[m_nAxisGroupID, 1822] = Convert.ToDouble(m_szInputLineValue);
                        }
                    }
                    break;
                case "Inp_SpindleValue":
                    // Spindle input must be a non-negative Int32. It is written to system variable
                    // 1823, which RefershFeedrateAndSpindle polls for the same field.
                    if (!Num.isNonNegativeAndValidInt32(m_szInputLineValue))
                    {
                        return;
                    }
                    else
                    {
                        Cnc.SystemVar[m_nAxisGroupID, 1823] = Num.IntParse(m_szInputLineValue);
                    }
                    break;
                case "Inp_TotalAcumPartCount":
                    // Each part count field first requires its matching authority action, then a
                    // non-negative Int32. Failing either check returns silently and leaves the
                    // count unchanged.
                    if (AuthoManager.CheckActionValid("EditTotalAcumPartCount") == false)
                    {
                        return;
                    }
                    if (!Num.isNonNegativeAndValidInt32(m_szInputLineValue))
                    {
                        return;
                    }
                    Cnc.PutTotalPartCountNumber(Convert.ToInt32(m_szInputLineValue));
                    break;
                case "Inp_AcumPartCount":
                    if (AuthoManager.CheckActionValid("EditAcumPartCount") == false)
                    {
                        return;
                    }
                    if (!Num.isNonNegativeAndValidInt32(m_szInputLineValue))
                    {
                        return;
                    }
                    Cnc.PutPartCountNumber(Convert.ToInt32(m_szInputLineValue));
                    break;
                case "Inp_RequiredPartCount":
                    if (AuthoManager.CheckActionValid("EditRequiredPartCount") == false)
                    {
                        return;
                    }
                    if (!Num.isNonNegativeAndValidInt32(m_szInputLineValue))
                    {
                        return;
                    }
                    Cnc.PutRequiredPartCountNumber(Convert.ToInt32(m_szInputLineValue));
                    break;
                default:
                    // Any other focused component just takes the input line text as its displayed
                    // value; nothing is written to the CNC.
                    m_ocbMonComData.ComponentProperty[m_szFocusComponent + ".Value"] = m_szInputLineValue;
                    break;
            }
        }
        /// <summary>
        /// Refersh Feedrate And Spindle value 
        /// </summary>
        private void RefershFeedrateAndSpindle()
        {
            string szFeedValue = Cnc.SystemVar.Polling(m_nAxisGroupID, 1822).ToString();
            string szShowValue = "0";

            // Values at or below 0.00001, and results that are not numbers, are displayed as 0.
            if (Num.isNumber(szFeedValue) && Convert.ToDouble(szFeedValue) > 0.00001) // Fix Issue:174527,174595
                szShowValue = szFeedValue;
            m_ocbMonComData.ComponentProperty["Inp_FeedrateValue.Value"] = szShowValue;

            string szSpindTemp = Cnc.SystemVar.Polling(m_nAxisGroupID, 1823).ToString();
            // CallenoVacant marks a variable with no value, and the field shows 0 in place of the
            // marker.
            if (szSpindTemp != CustomApi.CallenoVacant)
            {
                m_ocbMonComData.ComponentProperty["Inp_SpindleValue.Value"] = szSpindTemp;
            }
            else
            {
                m_ocbMonComData.ComponentProperty["Inp_SpindleValue.Value"] = "0";
            }
        }
        /// <summary>
        /// Refersh Spindel Info
        /// </summary>
        private void RefershSpindelInfo()
        {
            long[] nSpindelVal = Machine.Spindle.GetSpindelVal();
            // The first loop fills eight override status labels from array entries 0 to 7. The
            // second fills one spindle rate label per axes group, so with three groups
            // Lab_SpindleRate_1 to _3 take entries 0 to 2.
            for (int i = 0; i < 8; i++)
            {
                m_ocbMonComData.ComponentProperty["Lab_SpdOverrideStatus" + (i + 1).ToString() + ".Caption"] = nSpindelVal[i].ToString();
            }
            for (int i = 1; i <= Machine.AxesGroup.CurrGpNum; i++)
            {
                m_ocbMonComData.ComponentProperty["Lab_SpindleRate_" + i.ToString() + ".Caption"] = nSpindelVal[i - 1].ToString();
            }
        }

        /// <summary>
        ///  Refersh Break Point Number
        /// </summary>
        private void RefershBreakPointNumber()
        {
            //Tooler And Line No
            string szTooler = Cnc.SystemVar.Polling(m_nAxisGroupID, 1616).ToString();
            if (szTooler != CustomApi.CallenoVacant)
                m_ocbMonComData.ComponentProperty["Lab_BreakToolN.Caption"] = szTooler;
            else
                m_ocbMonComData.ComponentProperty["Lab_BreakToolN.Caption"] = "0";

            string szLineNo = Cnc.SystemVar.Polling(m_nAxisGroupID, 1618).ToString();

            int nLineNo = 0;
            // The line number is shown as an int and falls back to 0 when the variable is vacant.
            if (szLineNo != CustomApi.CallenoVacant)
                nLineNo = Convert.ToInt32(szLineNo);
            m_ocbMonComData.ComponentProperty["Lab_BreakToolL.Caption"] = nLineNo.ToString();
        }
        /// <summary>
        /// Refersh Work Time
        /// </summary>
        private void RefershWorkTime()
        {
            //Acc Work Time
            int nAccSecond, nMinute, nSecond, nHour;
            nAccSecond = Cnc.PLC.RRegister.Polling(1011);
            // Splits total seconds into hours, minutes and seconds. For example, 3725 gives 62
            // minutes and 5 seconds, then 1 hour and 2 minutes, shown as 1, 2 and 5. The same
            // split is repeated below for register 1010.
            nMinute = nAccSecond / 60;

            nSecond = nAccSecond - nMinute * 60;
            nHour = nMinute / 60;
            nMinute -= nHour * 60;


            m_ocbMonComData.ComponentProperty["Lab_AccHourValue.Caption"] = nHour.ToString();
            m_ocbMonComData.ComponentProperty["Lab_AccMinValue.Caption"] = nMinute.ToString();
            m_ocbMonComData.ComponentProperty["Lab_AccSecValue.Caption"] = nSecond.ToString();

            //Current Work Time
            nAccSecond = Cnc.PLC.RRegister.Polling(1010);
            nMinute = nAccSecond / 60;

            nSecond = nAccSecond - nMinute * 60;
            nHour = nMinute / 60;
            nMinute -= nHour * 60;


            m_ocbMonComData.ComponentProperty["Lab_HourValue.Caption"] = nHour.ToString();
            m_ocbMonComData.ComponentProperty["Lab_MinValue.Caption"] = nMinute.ToString();
            m_ocbMonComData.ComponentProperty["Lab_SecValue.Caption"] = nSecond.ToString();
        }
        /// <summary>
        /// Refresh G00 Override
        /// </summary>
        private void RefreshG00Override()
        {
            long lR18 = Cnc.PLC.RRegister.Polling(18);
            bool bOverride = true;


            // 高階提升 的時候，第1,2軸有Override為0，查詢R18做個判斷
            if (Machine.Param.CS_Ver == 2 && lR18 == 1)
            {
                // if R18 is 1, do not override
                bOverride = false;
            }

            // When the override is suppressed, every group shows the literal F0 instead of the
            // value from GetRapidTravelOverride.
            string szG00Override = "F0";
            if (bOverride)
            {
                szG00Override = Cnc.GetRapidTravelOverride().ToString();
            }

            // One G00 label is written per axes group, all with the same string.
            for (int i = 1; i <= Machine.AxesGroup.CurrGpNum; i++)
            {
                m_ocbMonComData.ComponentProperty["Lab_G00_" + i.ToString() + ".Caption"] = szG00Override;
            }
        }
        private void SetSizeLocaiotn()
        {
            int nAxesGroup = Machine.AxesGroup.CurrGpNum;
            // Four groups get a taller screen placed higher (y 97, height 192), while two or three
            // groups share y 110 and height 180. Any other count leaves Location and Size
            // unchanged.
            if (nAxesGroup == 4)
            {
                this.Location = ReLayout.Point(0, 97);
                this.Size = ReLayout.Size(800, 192);
            }
            else if (nAxesGroup == 3)
            {
                this.Location = ReLayout.Point(0, 110);
                this.Size = ReLayout.Size(800, 180);
            }
            else if (nAxesGroup == 2)
            {
                this.Location = ReLayout.Point(0, 110);
                this.Size = ReLayout.Size(800, 180);
            }
        }
        /// <summary>
        /// 刷新零件数
        /// </summary>
        private void RefreshPartCountNumber()
        {
            // All three counts are re-read on every 100 ms tick. A value typed into one of these
            // fields is therefore replaced on the next tick by what the CNC reports.
            m_ocbMonComData.ComponentProperty["Inp_TotalAcumPartCount.Value"] = Cnc.GetTotalPartCountNumber().ToString();
            m_ocbMonComData.ComponentProperty["Inp_AcumPartCount.Value"] = Cnc.GetPartCountNumber().ToString();
            m_ocbMonComData.ComponentProperty["Inp_RequiredPartCount.Value"] = Cnc.GetRequiredPartCountNumber().ToString();
        }

        private void ProcessInputLine(string szValue)
        {
            double dTemp;
            try
            {
                dTemp = Convert.ToDouble(szValue);
            }
            catch
            {
                m_szInputLineValue = "";
            }
            return;
        }
        #endregion Method
    }
}
