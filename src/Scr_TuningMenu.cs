/*
 * Hosts a browser control that loads the tuning menu page and handles the DoShowAdjustTuning
 * action. Before switching screens, that action sets the AutoTuning and AdjustApplication buttons
 * from the machine's serial-servo settings. When a serial servo is present, it loads the servo
 * parameters first.
 */
using System;
using Calleno.OpenCNC;
using static Calleno.OpenCNC.Cnc;
using System.Windows.Forms;
using System.Drawing;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    class Scr_TuningMenu : ScreenBase
    {
        OCBrowser m_OCBAdjustTuning;

        #region Public-Method
        public Scr_TuningMenu()
        {
            CreateSreen();
            InitFenuActionDic();
        }
        #endregion
        #region Overrid-Method

        protected override void On_Init()
        {
            m_OCBAdjustTuning = new OCBrowser();

            AddBrowserControlIntoScreen(m_OCBAdjustTuning);
            m_OCBAdjustTuning.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_OCBAdjustTuning.Location = new System.Drawing.Point(0, 0);
            m_OCBAdjustTuning.Size = new System.Drawing.Size(this.Width, this.Height);
            m_OCBAdjustTuning.BorderStyle = BorderStyle.None;

            m_OCBAdjustTuning.LoadPage(Paths.Res.RePath(@"Screen\TuningMenu\Brw_TuningMenu_Main.xml"), true);
        }
        #endregion
        #region Private-Method

        private void CreateSreen()
        {
            this.ScreenName = "TuningMenu";
            this.Text = "TuningMenu";
            this.m_szHelpFile = this.ScreenName;
        }

        private void InitFenuActionDic()
        {
            AddAction("DoShowAdjustTuning", DoShowAdjustTuning);
        }

        private void DoShowAdjustTuning(object sender, EventArgs e)
        {
            if (Machine.isSerialServo == true)
            {

                //基本參數
                Machine.SerialServo.LoadSerialParam();
                //每個軸需要的參數
                IServoInfo curInfo = Machine.SerialServo.GetServoInfo(SerialServoEnum.AxisType.X_Axis);
                // The axis list is refreshed through the X-axis servo info after the parameters
                // are loaded, so it reflects the freshly loaded values.
                curInfo.UpdateAllAxisList();

                // AutoTuning follows the serial servo's flag, and AdjustApplication keeps whatever
                // state it already had.
                if (Machine.SerialServo.isEnableAutoTuning == true)
                {
                    SetFenuButton("AutoTuning", EBtn.Enable);
                }
                else
                {
                    SetFenuButton("AutoTuning", EBtn.Disable);
                }
            }
            else
            {
                // Without a serial servo, both tuning buttons are disabled.
                SetFenuButton("AutoTuning", EBtn.Disable);
                SetFenuButton("AdjustApplication", EBtn.Disable);
            }

            // The switch happens in both branches, after the buttons have been set.
            RaiseSwitchScreen();
        }
        #endregion
    }
}
