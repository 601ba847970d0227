/*
 * Shows a monitor strip with one row of browser components per axes group. Each row holds G-code
 * states, N values, feedrate, spindle speed and load, and rapid override. The constructor picks
 * the page by group count and sizes the screen; On_Init builds the browser and two stopped timers;
 * On_Show starts them and On_Hide stops them. The 100 ms timer refreshes G-code states and spindle
 * rates, and the 300 ms timer refreshes the other values. Every refresher loops over groups 1 to
 * Machine.AxesGroup.CurrGpNum and writes captions by names built from the group number.
 */
using System;
using System.Windows.Forms;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    class Scr_MonitorS2 : ScreenBase
    {

        /// <summary>
        /// Fast timer that drives RefershGcode and RefershSpindelInfo.
        /// </summary>
        private Timer m_tmr100ms;
        /// <summary>
        /// Slower timer that drives the N values, feed, spindle and load figures, and the G00
        /// override.
        /// </summary>
        private Timer m_tmr300ms;
        private OCBrowser m_ocbMonData;
        /// <summary>
        /// Page path chosen by SetBrowserXML in the constructor; it stays empty when the group
        /// count is outside 2 to 4.
        /// </summary>
        private string m_szMonSUBData_XML = "";

        public Scr_MonitorS2()
        {
            // Runs before CreateScreen so the page path is ready when On_Init loads it.
            SetBrowserXML();
            CreateScreen();
        }//public Scr_MonitorS2()

        /// <summary>
        /// 隱藏畫面，關閉Screen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            // Stops both timers and browser refresh so nothing polls while the screen is hidden.
            this.m_tmr100ms.Enabled = false;
            this.m_tmr300ms.Enabled = false;
            this.m_ocbMonData.RefreshEnabled = false;
        }//public override void On_Hide(object sender, ActionEventArgs e)

        protected internal override void SetChildFocus()
        {
            m_ocbMonData.Focus();
        }//protected internal override void SetChildFocus()

        protected override void On_Init()
        {
            this.m_ocbMonData = new OCBrowser();
            this.m_tmr100ms = new Timer();
            this.m_tmr300ms = new Timer();

            #region Timer Initial設定
            this.m_tmr100ms.Enabled = false;
            this.m_tmr100ms.Interval = 100;
            this.m_tmr100ms.Tick += new System.EventHandler(this.tmr_100ms_Tick);

            this.m_tmr300ms.Enabled = false;
            this.m_tmr300ms.Interval = 300;
            this.m_tmr300ms.Tick += new System.EventHandler(this.tmr_300ms_Tick);
            #endregion

            #region  OC Browser之Frame設定
            AddBrowserControlIntoScreen(m_ocbMonData);
            m_ocbMonData.ScreenStretchType = (int)MMIConfig.ScreenStretchType;

            this.m_ocbMonData.Location = new System.Drawing.Point(0, 0);
            // The browser fills the screen bounds that SetSizeLocaiotn already set in
            // CreateScreen.
            this.m_ocbMonData.Size = new System.Drawing.Size(this.Width, this.Height);

            // Browser refresh stays off until On_Show.
            m_ocbMonData.RefreshEnabled = false;
            m_ocbMonData.LoadPage(Paths.Res.RePath(m_szMonSUBData_XML), true);
            #endregion

        }//protected override void On_Init()

        protected override void On_Show()
        {
            m_tmr100ms.Enabled = true;
            m_tmr300ms.Enabled = true;

            // Bounds are recomputed on every show, so a changed group count moves and resizes the
            // screen.
            this.SetSizeLocaiotn();
            this.m_ocbMonData.Focus();
            m_ocbMonData.RefreshEnabled = true;

            // Only a lathe running exactly two groups hides the D and H fields and widens the T
            // field; see HideDHInfo.
            if (Machine.isLathe && Machine.AxesGroup.CurrGpNum == 2)
            {
                HideDHInfo();
            }

        }//public override void OnShow()


        private void CreateScreen()
        {

            this.ScreenName = "MonitorS2";
            // The help file is shared with the Monitor screen rather than named after this screen.
            m_szHelpFile = "Monitor";
            this.SetSizeLocaiotn();

        }//private void CreateScreen()



#region Timer運行函式

        private void tmr_100ms_Tick(object sender, EventArgs e)
        {
            RefershGcode();
            RefershSpindelInfo();
        }//private void tmr_100ms_Tick(object sender, EventArgs e)


        private void tmr_300ms_Tick(object sender, EventArgs e)
        {
            RefreshNLabelValue();
            RefershFeedrateAndSpindle();
            RefreshG00Override();
        }//private void tmr_300ms_Tick(object sender, EventArgs e)

#endregion


        /// <summary>
        /// 設定螢幕XML文件
        /// </summary>
        private void SetBrowserXML()
        {
            int gpCount = Machine.AxesGroup.CurrGpNum;

            //gp數量小於2或超過4 則不使用
            if ((gpCount < 2) || (gpCount > 4))
            {
                return;
            }

            // Example: 3 groups give Screen\MonitorS1\Brw_MonitorS1_GCode_3Axes.xml, which is then
            // passed through RePath.
            m_szMonSUBData_XML = Paths.Res.RePath(@"Screen\MonitorS1\Brw_MonitorS1_GCode_" + gpCount + "Axes.xml");

        }//private void SetBrowserXML()


        /// <summary>
        /// 刷新G90 N及連續N值
        /// </summary>       
        private void RefreshNLabelValue()
        {
            // Each group reads polling slot 30 + 2 × group, so groups 1, 2 and 3 read slots 32, 34
            // and 36.
            for (int gpNum = 1; gpNum <= Machine.AxesGroup.CurrGpNum; gpNum++)
            {
                string strResult;
                // The polled object goes through ToString and Convert.ToInt32, then is written
                // back out as integer text.
                int nValue = Convert.ToInt32(Cnc.State.Polling(30 + (gpNum * 2)).ToString());
                strResult = nValue.ToString();

                m_ocbMonData.ComponentProperty["Inp_NLabelValue_" + gpNum + ".Value"] = strResult;

            }//for (int gpNum = 1; gpNum <= Machine.AxesGroup.CurrGpNum; gpNum++)
        }//private void RefreshNLabelValue()


        /// <summary>
        /// 刷新G00 Override顯示值
        /// </summary>        
        private void RefreshG00Override()
        {
            //PLC 傳 G00 Rapid Speed Ratio(PLC R18)
            long lR18 = Cnc.PLC.RRegister.Polling(18);
            // The caption shows F0 only when CS_Ver is 2 and R18 reads 1; in every other case it
            // shows the CNC rapid travel override.
            bool blIsPLCSet = true;
            if ((Machine.Param.CS_Ver == 2) && 
                lR18 == 1)
                blIsPLCSet = false;

            string rapidRate = "F0";

            if (blIsPLCSet)
            {
                rapidRate = Cnc.GetRapidTravelOverride().ToString();
            }

            // The same rapid rate string goes to every group's G00 label.
            for (int gpNum = 1; gpNum <= Machine.AxesGroup.CurrGpNum; gpNum++)
            {
                m_ocbMonData.ComponentProperty["Lab_G00_" + gpNum + ".Caption"] = rapidRate;
            }//for (int gpNum = 1; gpNum <= Machine.AxesGroup.CurrGpNum; gpNum++)
        }//private void RefreshG00Override()


        /// <summary>
        /// 刷新進給率與主軸速度
        /// </summary>       
        private void RefershFeedrateAndSpindle()
        {
            for (int gpNum = 1; gpNum <= Machine.AxesGroup.CurrGpNum; gpNum++)
            {
                // Feedrate and spindle speed are written as returned. The load rate goes out as
                // integer text to both a label and a meter.
                m_ocbMonData.ComponentProperty["Dis_Feedrate_" + gpNum + ".Caption"] = Machine.AxesGroup.Feedrate(gpNum);
                m_ocbMonData.ComponentProperty["Dis_Spindle_" + gpNum + ".Caption"] = Machine.AxesGroup.SpindleSpeed(gpNum);
                int loadingRate = Machine.AxesGroup.LoadingRate(gpNum);
                m_ocbMonData.ComponentProperty["Lab_LoadingRate_" + gpNum + ".Caption"] = loadingRate.ToString();
                m_ocbMonData.ComponentProperty["Met_LoadingRate_" + gpNum + ".MeterValue"] = loadingRate.ToString();
            }//for (int gpNum = 1; gpNum <= Machine.AxesGroup.CurrGpNum; gpNum++)
        }//private void RefershFeedrateAndSpindle()


        /// <summary>
        /// G Code State 顯示列
        /// </summary>       
        private void RefershGcode()
        {
            for (int gpNum = 1; gpNum <= Machine.AxesGroup.CurrGpNum; gpNum++)
            {
                // Dumps 15 system variables for the group, starting at 1833. Indices 0 to 14 map
                // one-to-one to the captions below, except that 4 and 5 are mapped through the
                // code tables.
                object[] objGcode = Cnc.SystemVar.Dump(gpNum, 1833, 15);
                int control = Machine.Param.ControlType;
                // These four-entry tables are indexed by control type 0 to 3.
                string[] feedRate = new string[] { "G70", "G70", "G20", "G20" };
                string[] feedRateLathe = new string[] { "G71", "G71", "G21", "G21" };
                string[] unit = new string[] { "G94", "G94", "G98", "G94" };
                string[] unitLathe = new string[] { "G95", "G95", "G99", "G95" };
                m_ocbMonData.ComponentProperty["Lab_AxesGroupTitle_" + gpNum + ".Caption"] = "$" + gpNum;
                m_ocbMonData.ComponentProperty["Val_Interpolation_" + gpNum + ".Caption"] = Format.ToGCode(objGcode[0].ToString()); ;
                m_ocbMonData.ComponentProperty["Val_WorkPlane_" + gpNum + ".Caption"] = Format.ToGCode(objGcode[1].ToString());
                m_ocbMonData.ComponentProperty["Val_AbsRelMode_" + gpNum + ".Caption"] = Format.ToGCode(objGcode[2].ToString());
                m_ocbMonData.ComponentProperty["Val_2ndStroke_" + gpNum + ".Caption"] = Format.ToGCode(objGcode[3].ToString());
                // A control type of 4 or above is read as 0, which keeps every lookup inside the
                // four table entries.
                if (control >= 4)
                {
                    //若設成Lathe卻是吃GRBL的參數時，強制設為Mill
                    control = 0;
                }
                // A value of 94 selects from unit, and any other value from unitLathe; with
                // control 2 that gives G98 or G99.
                if (Convert.ToInt32(objGcode[4]) == 94)
                {
                    m_ocbMonData.ComponentProperty["Val_FeedRate_" + gpNum + ".Caption"] = unit[control];
                }
                else
                {
                    m_ocbMonData.ComponentProperty["Val_FeedRate_" + gpNum + ".Caption"] = unitLathe[control];
                }
                // A value of 70 selects from feedRate, and any other value from feedRateLathe;
                // with control 2 that gives G20 or G21.
                if (Convert.ToInt32(objGcode[5]) == 70)
                {
                    m_ocbMonData.ComponentProperty["Val_Unit_" + gpNum + ".Caption"] = feedRate[control];
                }
                else
                {
                    m_ocbMonData.ComponentProperty["Val_Unit_" + gpNum + ".Caption"] = feedRateLathe[control];
                }
                m_ocbMonData.ComponentProperty["Val_ToolDiaComp_" + gpNum + ".Caption"] = Format.ToGCode(objGcode[6].ToString());
                m_ocbMonData.ComponentProperty["Val_TooLenComp_" + gpNum + ".Caption"] = Format.ToGCode(objGcode[7].ToString());
                m_ocbMonData.ComponentProperty["Val_Scale_" + gpNum + ".Caption"] = Format.ToGCode(objGcode[8].ToString());
                m_ocbMonData.ComponentProperty["Val_ConstSurfSpeed_" + gpNum + ".Caption"] = Format.ToGCode(objGcode[9].ToString());
                m_ocbMonData.ComponentProperty["Val_FeedControl_" + gpNum + ".Caption"] = Format.ToGCode(objGcode[10].ToString());
                m_ocbMonData.ComponentProperty["Val_RotationMode_" + gpNum + ".Caption"] = Format.ToGCode(objGcode[11].ToString());
                m_ocbMonData.ComponentProperty["Val_SpindleCheck_" + gpNum + ".Caption"] = Format.ToGCode(objGcode[12].ToString());
                m_ocbMonData.ComponentProperty["Val_PolarCord_" + gpNum + ".Caption"] = Format.ToGCode(objGcode[13].ToString());
                m_ocbMonData.ComponentProperty["Val_PolarCmd_" + gpNum + ".Caption"] = Format.ToGCode(objGcode[14].ToString());
            }//for (int gpNum = 1; gpNum <= Machine.AxesGroup.CurrGpNum; gpNum++)
        }//private void RefershGcode()


        /// <summary>
        /// 刷新主軸轉速
        /// </summary>        
        private void RefershSpindelInfo()
        {
            // One array read serves all groups. Group n uses element n - 1, so group 1 reads
            // element 0.
            long[] lstSpindleInfo = Machine.Spindle.GetSpindelVal();

            for (int gpNum = 1; gpNum <= Machine.AxesGroup.CurrGpNum; gpNum++)
            {
                m_ocbMonData.ComponentProperty["Lab_SpindleRate_" + gpNum + ".Caption"] = (lstSpindleInfo[gpNum - 1]).ToString();
            }//for (int gpNum = 1; gpNum <= Machine.AxesGroup.CurrGpNum; gpNum++)
        }//private void RefershSpindelInfo()


        /// <summary>
        /// 設定Screen大小及座標
        /// </summary>        
        private void SetSizeLocaiotn()
        {
            //若Resolution大小改變，Screen大小跟著改變
            int gpCount = Machine.AxesGroup.CurrGpNum;
            // With 4 groups the screen is placed at (0,151) with height 138; 2 or 3 groups share
            // (0,110) with height 180. Any other count leaves the bounds unchanged.
            if (gpCount == 4)
            {
                this.Location = Tools.ReLayout.Point(0, 151);
                this.Size = Tools.ReLayout.Size(800, 138);
            }
            else if (gpCount == 3)
            {
                this.Location = Tools.ReLayout.Point(0, 110);
                this.Size = Tools.ReLayout.Size(800, 180);
            }
            else if (gpCount == 2)
            {
                this.Location = Tools.ReLayout.Point(0, 110);
                this.Size = Tools.ReLayout.Size(800, 180);
            }
        }//private void SetSizeLocaiotn()


        /// <summary>
        /// 隱藏車床雙刀塔標籤
        /// </summary>
        private void HideDHInfo()
        {
            // Hides the D and H labels and displays for every group and widens each T display to
            // 75, with all values passed as strings.
            for (int gpNum = 1; gpNum <= Machine.AxesGroup.CurrGpNum; ++gpNum)
            {
                this.m_ocbMonData.ComponentProperty["Lab_D_" + gpNum + ".Visible"] = "false";
                this.m_ocbMonData.ComponentProperty["Lab_H_" + gpNum + ".Visible"] = "false";
                this.m_ocbMonData.ComponentProperty["Dis_D_" + gpNum + ".Visible"] = "false";
                this.m_ocbMonData.ComponentProperty["Dis_H_" + gpNum + ".Visible"] = "false";
                this.m_ocbMonData.ComponentProperty["Dis_T_" + gpNum + ".Width"] = "75";
            }
        }//private void HideDHInfo()
    }//class Scr_MonitorS2 : ScreenBase
}//namespace Calleno.MMICommon
