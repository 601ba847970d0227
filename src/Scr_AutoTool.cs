using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Authority;
using Calleno.MMICommon.Tools;
#if !__MonoCS__
#endif

namespace Calleno.MMICommon
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using Calleno.OpenCNC.Forms;

    internal class Scr_AutoTool : ScreenBase
    {
        OCBrowser m_ocbAutoTool;
        string m_szFocusField;
        System.Windows.Forms.Timer m_tmr_300ms;

        public Scr_AutoTool()
        {
            CreateScreen();
        }

        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            UnRegisterPollingDevice();
            m_tmr_300ms.Enabled = false;

            RaisePutHint(null, new ScreenBase.HintEventArgs(""));
            m_ocbAutoTool.RefreshEnabled = false;
        }

        protected internal override void SetChildFocus()
        {
            m_ocbAutoTool.Focus();
        }

        protected override void RegisterPollingDevice()
        {
            if (!OcApiTCP.IsTCPMode()) return;
            var registerRequest = new List<CncDeviceObject>();
            registerRequest.Add(new CncDeviceObject(EDevice_Type.EDT_PARAMETER, 261));
            registerRequest.Add(new CncDeviceObject(EDevice_Type.EDT_PARAMETER, 262));
            registerRequest.Add(new CncDeviceObject(EDevice_Type.EDT_PARAMETER, 263));
            registerRequest.Add(new CncDeviceObject(EDevice_Type.EDT_RSYSVAR, 4053));
            registerRequest.Add(new CncDeviceObject(EDevice_Type.EDT_RSYSVAR, 4054));
            registerRequest.Add(new CncDeviceObject(EDevice_Type.EDT_SYSVAR, 2099, 1));
            Cnc.RegisterDeviceBuffer(m_ocbAutoTool.Handle, registerRequest);
            m_ocbAutoTool.RegisterPageUpdateInfo();
        }

        protected override void UnRegisterPollingDevice()
        {
            if (!OcApiTCP.IsTCPMode()) return;
            Cnc.UnRegisterDeviceBuffer(m_ocbAutoTool.Handle);
        }

        protected override void On_Init()
        {
            m_ocbAutoTool = new OCBrowser();
            m_tmr_300ms = new System.Windows.Forms.Timer();

            this.AddBrowserControlIntoScreen(m_ocbAutoTool);
            m_ocbAutoTool.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbAutoTool.Location = new Point(0, 0);
            m_ocbAutoTool.Size = new Size(this.Width, this.Height);
            m_ocbAutoTool.BorderStyle = BorderStyle.None;

            m_ocbAutoTool.OnFocusChanged += new OCBrowser.BrowserEventHandler(OCB_AutoTool_OnFocusChanged);
            m_ocbAutoTool.OnHintChanged += new OCBrowser.HintChangedEventHandler(OCB_AutoTool_OnHintChanged);
            m_ocbAutoTool.OnRequestEdit += new OCBrowser.RequestEditEventHandler(OCB_AutoTool_OnRequestEdit);
            m_ocbAutoTool.OnValueChanged += new OCBrowser.BrowserEventHandler(OCB_AutoTool_OnValueChanged);
            m_ocbAutoTool.RefreshEnabled = false;
            m_ocbAutoTool.BringToFront();

            m_tmr_300ms.Interval = 300;
            m_tmr_300ms.Enabled = false;
            m_tmr_300ms.Tick += new EventHandler(tmr_300ms_Tick);

            // initial system variable , because for starting in first time need to reset system var
            if (!Machine.isEnable5Axes && Cnc.RegistryVar[4024] == 4)
            {
                Cnc.RegistryVar[4024] = 1;
            }

            if (Cnc.RegistryVar[4024] == 0)
            {
                Cnc.RegistryVar[4024] = 1;
            }

            if (Cnc.RegistryVar[4016] == 0)
            {
                Cnc.RegistryVar[4016] = 1;
            }

            if (Cnc.RegistryVar[4025] == 0)
            {
                Cnc.RegistryVar[4025] = 1;
            }
        }

        protected override void On_Show()
        {
            switchAutotoolMode();
            DisplayWorkPieceNo();
            m_ocbAutoTool.Focus();
            RegisterPollingDevice();
            m_tmr_300ms.Enabled = true;
            m_ocbAutoTool.RefreshEnabled = true;
        }

        protected override void OnResize(EventArgs e)
        {
            Rectangle rect = base.GetClientRect();

            if (m_ocbAutoTool != null)
            {
                m_ocbAutoTool.Location = new Point(rect.X, rect.Y);
                m_ocbAutoTool.Size = new Size(rect.Width, rect.Height);
            }
            base.OnResize(e);
        }

        void tmr_300ms_Tick(object sender, System.EventArgs e)
        {
            int idx1 = Cnc.State.Polling(261);
            int idx2 = Cnc.State.Polling(262);
            int idx3 = Cnc.State.Polling(263);
            TWorkpieceFrame WFrame = Cnc.WorkpieceFrame[0];


            // 更新目前工件Z旋鈕
            if (idx3 <= 5 && idx3 >= 2)
            {
                m_ocbAutoTool.ComponentProperty["Dis_ZDeltaValue.Caption"] = WFrame.Origin[2].ToString(getFormat(idx3));
            }

            double fConvertMMToInch = Machine.State.isSI_Unit ? 1 : 1.0 / 25.4;

            m_ocbAutoTool.ComponentProperty["lbl_ReferenceX.Caption"] = (Cnc.Param.Polling(4053) * fConvertMMToInch / Math.Pow(10, idx1)).ToString(getFormat(idx1));
            m_ocbAutoTool.ComponentProperty["lbl_ReferenceY.Caption"] = (Cnc.Param.Polling(4054) * fConvertMMToInch / Math.Pow(10, idx2)).ToString(getFormat(idx2));

            if (Convert.ToString(Cnc.SystemVar.Polling(1, 2099)) != "" && Convert.ToInt32(Cnc.SystemVar.Polling(1, 2099)) != 0)
                Cnc.RegistryVar[4039] = Convert.ToInt32(Cnc.SystemVar.Polling(1, 2099));
        }

        private string getFormat(int nDecimalNuber)
        {
            if (nDecimalNuber == 0) return "0";
            string strFormat = "0.";
            for (int i = 0; i < nDecimalNuber; i++)
                strFormat += "0";
            return strFormat;
        }

        private void CreateScreen()
        {
            this.ClientSize = ReLayout.Size(724, 410);
            this.ScreenName = "AutoTool";
            this.AddAction("DoAutoTool", new DoActionHandler(SwitchAutoToolScreen));
            this.AddAction("DoAutoToolStart", new DoActionHandler(DoAutoToolStart));
            this.AddAction("DoZDeltaSet", new DoActionHandler(DoZDeltaSet));
            this.AddAction("DoGaugeToolSetting", new DoActionHandler(DoGaugeToolSetting));
            this.AddAction("DoXYRefTeach", new DoActionHandler(DoXYRefTeach));
            this.AddAction("DoZMachTeach", new DoActionHandler(DoZMachTeach));
            m_szHelpFile = ScreenName;
        }
        private void SwitchAutoToolScreen(object sender, System.EventArgs e)
        {
            RaiseSwitchScreen();
        }
        // auto measure start
        private void DoAutoToolStart(object sender, System.EventArgs e)
        {
            autoToolAction(1);
        }

        // 設定Z旋鈕測量
        private void DoZDeltaSet(object sender, System.EventArgs e)
        {
            if (Cnc.PLC.SBit[18] == 0)
            { //NoRef
                MMICommon.ShowMessageBox.Show("Z " + ResMap.Lookup("MMI::Axis::Not_Home"), ResMap.Lookup("MMI::AutoTool::Title"));
                return;
            }

            string szBlock = "G999002";
            if (Cnc.RegistryVar[4024] == 2)
            {
                szBlock += " P" + m_ocbAutoTool.ComponentProperty["Inp_WorkPieceNo2.Value"];
            }
            if (Cnc.RegistryVar[4024] == 3)
            {
                szBlock += " P" + m_ocbAutoTool.ComponentProperty["Inp_WorkPieceNo2.Value"];
            }
            szBlock += " D" + m_ocbAutoTool.ComponentProperty["Inp_Mode1.Value"];
            szBlock += ";";

            Cnc.ExecuteBlocks(szBlock);
        }

        // gauge tool setting
        private void DoGaugeToolSetting(object sender, System.EventArgs e)
        {
            autoToolAction(0);
        }

        // 教導參考座標位置
        private void DoXYRefTeach(object sender, System.EventArgs e)
        {
            if (Cnc.PLC.SBit[16] == 0 || Cnc.PLC.SBit[17] == 0)
            {
                MMICommon.ShowMessageBox.Show("X or Y  " + ResMap.Lookup("MMI::Axis::Not_Home"), ResMap.Lookup("MMI::AutoTool::Title"));
                return;
            }

            Calleno.MMICommon.Frm_MMIMessageBox.InputButton btn = Calleno.MMICommon.Frm_MMIMessageBox.InputButton.YesNo;
            if (MMICommon.ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTool::DoTeachXYRefCoord"), ResMap.Lookup("MMI::AutoTool::Title"), btn) == DialogResult.Yes)
            {
                double fConvertMMToInch = Machine.State.isSI_Unit ? 1 : 1.0 / 25.4;

                Cnc.Param[4053] = (int)(Cnc.State[101] / fConvertMMToInch);
                Cnc.Param[4054] = (int)(Cnc.State[102] / fConvertMMToInch);
            }
        }

        // 定義參考機械座標位置
        private void DoZMachTeach(object sender, System.EventArgs e)
        {
            if (Cnc.PLC.SBit[18] == 0)
            { //NoRef
                MMICommon.ShowMessageBox.Show("Z  " + ResMap.Lookup("MMI::Axis::Not_Home"), ResMap.Lookup("MMI::AutoTool::Title"));
                return;
            }

            if (m_szFocusField != "Inp_RefZ" && m_szFocusField != "Inp_MinZCoord")
            {
                MMICommon.ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTool::CannotSetCoord"), ResMap.Lookup("MMI::AutoTool::Title"));
                return;
            }

            Calleno.MMICommon.Frm_MMIMessageBox.InputButton btn = Calleno.MMICommon.Frm_MMIMessageBox.InputButton.YesNo;
            if (MMICommon.ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTool::DoCoordSet"), ResMap.Lookup("MMI::AutoTool::Title"), btn) == DialogResult.Yes)
            {
                if (m_szFocusField == "Inp_RefZ")
                {
                    Cnc.RegistryVar[4028] = Cnc.State[103];
                }
                if (m_szFocusField == "Inp_MinZCoord")
                {
                    Cnc.RegistryVar[4029] = Cnc.State[103];
                }
            }
        }


        private void OCB_AutoTool_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            string szHint = m_ocbAutoTool.HintLine;
            RaisePutHint(null, new ScreenBase.HintEventArgs(szHint));
        }


        private void OCB_AutoTool_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            m_szFocusField = e.ComponentName;
        }

        private void OCB_AutoTool_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            if (!AuthoManager.CheckActionValid("EditAutoToolInpMode"))
            {
                this.RaiseReadInputLine();
                e.bHandled = true;
            }
        }

        private void OCB_AutoTool_OnValueChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            if (e.ComponentName == "Inp_Mode1")
            {
                switchAutotoolMode();
            }

            if (e.ComponentName == "Inp_WorkPieceNo2")
            {
                DisplayWorkPieceNo();
            }
        }
        private void switchAutotoolMode()
        {
            if (Machine.isEnable5Axes && Cnc.RegistryVar[4024] == 4)
            {                
                m_ocbAutoTool.LoadPage(Paths.Res.RePath(@"Screen\AutoTool\Brw_AutoTool_4.xml"), true);
                SetFenuButton("GaugeZTeach", EBtn.Enable);
                SetFenuButton("ZDeltaSet", EBtn.Disable);
            }
            else 
            {                
                m_ocbAutoTool.LoadPage(Paths.Res.RePath(@"Screen\AutoTool\Brw_AutoTool_Main.xml"), true);
                SetFenuButton("GaugeZTeach", EBtn.Disable);
                SetFenuButton("ZDeltaSet", EBtn.Enable);
            }

            if (Machine.isEnable5Axes)
            {
                m_ocbAutoTool.ComponentProperty["Lab_Modehint4.Visible"] = "True";
                m_ocbAutoTool.ComponentProperty["Inp_Mode1.InputRange"] = "1~4";
            }
            else
            {
                m_ocbAutoTool.ComponentProperty["Lab_Modehint4.Visible"] = "False";
                m_ocbAutoTool.ComponentProperty["Inp_Mode1.InputRange"] = "1~3";
            }
            
            DisplayWorkPieceNo();
        }

        private void DisplayWorkPieceNo()
        {
            int idx = Cnc.RegistryVar[4016];
            if (idx < 0 || idx > 100)
            {
                m_ocbAutoTool.ComponentProperty["Lab_WorkPieceG.Caption"] = "";
                return;
            }

            if (idx > 0 && idx < 7)
            {
                m_ocbAutoTool.ComponentProperty["Lab_WorkPieceG.Caption"] = "G" + (idx + 53).ToString();
                return;
            }

            m_ocbAutoTool.ComponentProperty["Lab_WorkPieceG.Caption"] = "G54P" + idx.ToString();
        }

        private void autoToolAction(int nMode)
        {
            if (Cnc.PLC.SBit[16] == 0 || Cnc.PLC.SBit[17] == 0 || Cnc.PLC.SBit[18] == 0)
            { //NoRef
                MMICommon.ShowMessageBox.Show("X or Y or Z " + ResMap.Lookup("MMI::Axis::Not_Home"), ResMap.Lookup("MMI::AutoTool::Title"));
                return;
            }

            if (Cnc.State.CncMode != Cnc.ECncMode.AUTO)
            {
                MMICommon.ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTool::NotInAuto"), ResMap.Lookup("MMI::AutoTool::Title"));
                return;
            }

            string szblock;
            if (nMode == 0)
            {
                szblock = "G999001 Q0";
            }
            else
            {
                szblock = "G999001 Q1";
            }

            if (Cnc.RegistryVar[4027] == 1) //有dwell xy
            {
                szblock += " X" + m_ocbAutoTool.ComponentProperty["lbl_ReferenceX.Caption"];
                szblock += " Y" + m_ocbAutoTool.ComponentProperty["lbl_ReferenceY.Caption"];
            }
            if (Cnc.RegistryVar[4024] == 1 || Cnc.RegistryVar[4024] == 0) // 非法那克
                szblock += " P" + m_ocbAutoTool.ComponentProperty["Inp_WorkPieceNo.Value"];
            if (Cnc.RegistryVar[4024] == 3 || Cnc.RegistryVar[4024] == 4) // 刀長那克
                szblock += " T" + m_ocbAutoTool.ComponentProperty["Inp_ToolNo.Value"];
            if (nMode == 1)  //快移速度
                szblock += " R" + Convert.ToString(Cnc.RegistryVar[4039]);

            szblock += " Z" + m_ocbAutoTool.ComponentProperty["Inp_RefZ.Value"];
            szblock += " F" + m_ocbAutoTool.ComponentProperty["Inp_Feedrate.Value"];
            szblock += " H" + m_ocbAutoTool.ComponentProperty["Inp_MinZCoord.Value"];
            szblock += " D" + m_ocbAutoTool.ComponentProperty["Inp_Mode1.Value"];
            szblock += " I" + m_ocbAutoTool.ComponentProperty["Inp_AirBlowOn.Value"];
            szblock += " J" + m_ocbAutoTool.ComponentProperty["Inp_AirBlowOff.Value"];
            szblock += " K" + m_ocbAutoTool.ComponentProperty["Inp_SafeZCoord.Value"];
            szblock += ";";
            if (Machine.MPGShiftUsable) Cnc.SystemVar[1, 1883] = 0.0;
            Cnc.ExecuteBlocks(szblock);
        }
    }
}
