/*
 * Popup that shows the spindle synchronisation delta and offset angles for channels 1 to 3, and
 * lets actions set the delta angle for a group. On_Init loads the browser page and creates a
 * stopped 100 ms timer. On_Show starts the timer and browser refresh, and On_Hide stops both, so
 * polling happens only while the popup is visible. Group commands reach ProcessAction, which
 * passes the group number to SpindleSync.
 */
using System;
using System.Windows.Forms;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    /// <summary>
    /// 主軸同步角度量測
    /// </summary>
    class Scr_DeltaAngle : ScreenBase
    {
        //-----------------------------------------------------------------------------------
        //-----------------------------------------------------------------------------------
        private OCBrowser m_ocbDeltaAngle;
        //-----------------------------------------------------------------------------------
        //-----------------------------------------------------------------------------------
        private System.Windows.Forms.Timer m_tmr100ms;
        //-----------------------------------------------------------------------------------
        //-----------------------------------------------------------------------------------
        public Scr_DeltaAngle()
        {
            CreateScreen();
        }

        /// <summary>
        /// 關閉同步角度視窗
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            m_ocbDeltaAngle.RefreshEnabled = false;
            m_tmr100ms.Enabled = false;
        }//public override void On_Hide(object sender, ActionEventArgs e)
        //-----------------------------------------------------------------------------------
        protected internal override void ProcessAction(object sender, ActionEventArgs e)
        {
            // Only the three group commands are handled; any other action falls through the switch
            // unchanged.
            switch (e.Action)
            {
                case "SetDeltaAngleGroup1":
                case "SetDeltaAngleGroup2":
                case "SetDeltaAngleGroup3":
                    // The group number is the text after the 18-character prefix
                    // SetDeltaAngleGroup, so SetDeltaAngleGroup2 yields 2.
                    int n = Num.FastIntParse(e.Action.Substring(18));
                    SpindleSync.SetDeltaAngle(n);
                    break;
            }
        }//protected internal void ProcessAction(object sender, ActionEventArgs e)
        //-----------------------------------------------------------------------------------
        protected override void On_Init()
        {
            this.m_ocbDeltaAngle = new OCBrowser();
            this.m_tmr100ms = new System.Windows.Forms.Timer();
            this.AddBrowserControlIntoScreen(m_ocbDeltaAngle);

            m_ocbDeltaAngle.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            this.m_ocbDeltaAngle.Location = new System.Drawing.Point(0, 0);
            // The browser matches the 400 by 130 popup size set in CreateScreen, and that size is
            // also recorded as the page's XML default size.
            this.m_ocbDeltaAngle.Size = new System.Drawing.Size(400, 130);
            this.m_ocbDeltaAngle.XmlDefaultSize = this.m_ocbDeltaAngle.Size;
            // Browser refresh stays off until On_Show.
            m_ocbDeltaAngle.RefreshEnabled = false;

            this.SetTitleBarVisible(false);
            this.m_ocbDeltaAngle.LoadPage(Paths.Res.RePath(@"Screen\DeltaAngle\Brw_DeltaAngle_Main.xml"), true);

            // The timer starts stopped so that On_Show alone begins polling.
            this.m_tmr100ms.Enabled = false;
            this.m_tmr100ms.Interval = 100;
            this.m_tmr100ms.Tick += new System.EventHandler(this.tmr_100ms_Tick);
        }//protected override void On_Init()
        //-----------------------------------------------------------------------------------
        protected override void On_Show()
        {
            this.m_ocbDeltaAngle.RefreshEnabled = true;
            this.m_tmr100ms.Enabled = true;
        }//public override void OnShow()
        //-----------------------------------------------------------------------------------
        private void CreateScreen()
        {
            this.ScreenName = "DeltaAngle";
            m_szHelpFile = ScreenName;
            this.SetPopupbase(true);

            this.InitFenuActionDic();
            this.Location = Tools.ReLayout.Point(200, 210);
            // On_Init builds its browser at this same 400 by 130 size.
            this.Size = Tools.ReLayout.Size(400, 130);
        }//private void CreateScreen()

        private void tmr_100ms_Tick(object sender, EventArgs e)
        {
            double ChannelDelta = 0d, ChannelOffset = 0d;
            // One pair of variables is reused for all three channels; each getSyncStatus call
            // overwrites both before they are written out.
            for (int ch = 1; ch <= 3; ch++)
            {
                SpindleSync.getSyncStatus(ch, ref ChannelDelta, ref ChannelOffset);
                // Labels are addressed by built names such as Lab_SyncDeltaAngle2.Caption. Values
                // use three decimals, so 12.3456 shows as 12.346.
                m_ocbDeltaAngle.ComponentProperty["Lab_SyncDeltaAngle" + ch.ToString() + ".Caption"] = ChannelDelta.ToString("0.000");
                m_ocbDeltaAngle.ComponentProperty["Lab_SyncDiffAngle" + ch.ToString() + ".Caption"] = ChannelOffset.ToString("0.000");
            }
        }//private void tmr_100ms_Tick(object sender, EventArgs e)
        //-----------------------------------------------------------------------------------
        private void InitFenuActionDic()
        {
            // ShowDeltaAngle switches to this popup, and DoExitDeltaAngle returns to the previous
            // screen.
            AddAction("ShowDeltaAngle", ShowDeltaAngle);
            AddAction("DoExitDeltaAngle", DoExitDeltaAngle);
        }//private void InitFenuActionDic()
        //-----------------------------------------------------------------------------------
        /// <summary>
        /// ShowDeltaAngle 顯示主軸同步角度視窗
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowDeltaAngle(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
        }//private void ShowDeltaAngle(object sender, EventArgs e)
        //-----------------------------------------------------------------------------------
        private void DoExitDeltaAngle(object sender, EventArgs e)
        {
            RaiseBackPreScreen();
        }//private void DoExitDeltaAngle(object sender, EventArgs e)
        //-----------------------------------------------------------------------------------
        //-----------------------------------------------------------------------------------
    }//class Scr_DeltaAngle : ScreenBase
}//namespace Calleno.MMICommon
