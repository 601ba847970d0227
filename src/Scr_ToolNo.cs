/*
 * Shows a three-page table of tool numbers, each page holding 30 entries in three columns of ten,
 * and binds every input to an R register. Switching to the screen or paging fills the labels and
 * storage names through UpdateToolNoData. In TCP mode, RegisterPollingDevice registers the
 * matching MCRF entries for the current page, plus entries 101 and 102, for polling. Editing a
 * field reads the input line, keeps only values that convert to a number and writes them to the
 * focused component.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    internal class Scr_ToolNo : ScreenBase
    {
        private OCBrowser m_ocbToolNo;

        /// <summary>
        /// Current page, kept between 0 and 2 by the wrap in On_KeyDown; it drives both the labels
        /// and the polled registers.
        /// </summary>
        private int m_nPageNo;

     
        /// <summary>
        /// Name of the last focused browser component, set on every focus change and used as the
        /// target of an edit.
        /// </summary>
        private string m_szToolNoFiledName = "";
        /// <summary>
        /// Checked by ProcessInputLine while cycle start or feed hold is active.
        /// </summary>
        private string m_szToolFieldName = "";

        public Scr_ToolNo()
        {
            CreateScreen();
            AddAction("DoShowToolNo", new DoActionHandler(DoShowMenuToolSet));
        }

        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            UnRegisterPollingDevice();
            RaisePutHint(null, new HintEventArgs(""));
            m_ocbToolNo.RefreshEnabled = false;
        }
        /// <summary> 此副程式會在 Key 被按下時被呼叫 </summary>
        protected internal override void On_KeyDown(object sender, KeyEventArgs e)
        {
            // PageDown steps 0, 1, 2, 0 and PageUp steps 0, 2, 1, 0. After each step the table is
            // refilled and polling is registered again, so the polled registers follow the page.
            switch (e.KeyCode)
            {
                default: break;
                case Keys.PageDown:
                    m_nPageNo++;
                    if (m_nPageNo >= 3) m_nPageNo = 0;
                    UpdateToolNoData(m_nPageNo);
                    RegisterPollingDevice();
                    break;
                case Keys.PageUp:
                    m_nPageNo--;
                    if (m_nPageNo < 0) m_nPageNo = 2;
                    UpdateToolNoData(m_nPageNo);
                    RegisterPollingDevice();
                    break;
            }
        }

        protected internal override void SetChildFocus()
        {
            m_ocbToolNo.Focus();
        }


        #region "I/O Functions"

        /// <summary>
        /// Unregisters first so only the current page's entries stay in the buffer. For page 1 the
        /// offset is 30, so the loop adds 133 to 162, matching the storage R133 to R162 set by
        /// UpdateToolNoData; 101 and 102 are added on every page. Outside TCP mode nothing is
        /// registered.
        /// </summary>
        protected override void RegisterPollingDevice()
        {
            if (!OcApiTCP.IsTCPMode())
                return;

            UnRegisterPollingDevice();
            List<CncDeviceObject> DeviceObjList = new List<CncDeviceObject>();

            int nOffSet = m_nPageNo * 30;
            // the data index is from 1 to 10 for each column 
            for (int i = 0; i < 10; i++)
            {
                DeviceObjList.Add(new CncDeviceObject(EDevice_Type.EDT_MCRF, 103 + i + nOffSet));
                DeviceObjList.Add(new CncDeviceObject(EDevice_Type.EDT_MCRF, 113 + i + nOffSet));
                DeviceObjList.Add(new CncDeviceObject(EDevice_Type.EDT_MCRF, 123 + i + nOffSet));
            }
            DeviceObjList.Add(new CncDeviceObject(EDevice_Type.EDT_MCRF, 101));
            DeviceObjList.Add(new CncDeviceObject(EDevice_Type.EDT_MCRF, 102));
            Cnc.RegisterDeviceBuffer(m_ocbToolNo.Handle, DeviceObjList);
            m_ocbToolNo.RegisterPageUpdateInfo();
        }

        protected override void UnRegisterPollingDevice()
        {
            if (!OcApiTCP.IsTCPMode()) return;
            Cnc.UnRegisterDeviceBuffer(m_ocbToolNo.Handle);
        }

        #region "Browser Event Handler"
        private void OCB_ToolNo_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            e.bHandled = true;

            //Act As a inputline.... 
            ProcessInputLine(RaiseReadInputLine());

            try
            {
                Convert.ToDouble(m_szInputLineValue);
            }
            catch
            {
                m_szInputLineValue = "";
            }

            if (m_szInputLineValue.Length != 0)
            {
                m_ocbToolNo.ComponentProperty[m_szToolNoFiledName + ".Value"] = m_szInputLineValue;
            }
        }
        #endregion

        /// <summary>
        /// Builds a browser that fills the screen, with a light gray background, hooks its focus,
        /// error and edit events, and loads the page with refresh off. OnResize then fits it to the
        /// client area.
        /// </summary>
        protected override void On_Init()
        {
            m_ocbToolNo = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbToolNo);
            m_ocbToolNo.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbToolNo.Location = new Point(0, 0);
            m_ocbToolNo.Size = new Size(Width, Height);
            m_ocbToolNo.BackColor = Color.FromArgb(188 + 20, 188 + 20, 188 + 20);
            m_ocbToolNo.Visible = true;
            m_ocbToolNo.OnFocusChanged += new OCBrowser.BrowserEventHandler(OCB_ToolNo_OnFocusChanged);
            m_ocbToolNo.OnErrorMessage += new OCBrowser.ErrorMessageEventHandler(OCB_ToolNo_OnErrorMessage);
            m_ocbToolNo.OnRequestEdit += new OCBrowser.RequestEditEventHandler(OCB_ToolNo_OnRequestEdit);
            m_ocbToolNo.RefreshEnabled = false;
            m_ocbToolNo.Text = "OCB_ToolNo";
            m_ocbToolNo.LoadPage(Paths.Res.RePath(@"Screen\ToolNo\Brw_ToolNo_Main.xml"), true);
            m_nPageNo = 0;
            m_nPageNo = 0;
            OnResize(null);
        }


        protected override void On_Show()
        {
            RegisterPollingDevice();
            m_ocbToolNo.RefreshEnabled = true;
        }

        /// <summary>
        /// The null check is needed because setting ClientSize in the constructor raises a resize
        /// before On_Init creates the browser.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            Rectangle rctWindow = GetClientRect();
            if (m_ocbToolNo != null)
            {
                m_ocbToolNo.Location = new Point(rctWindow.X, rctWindow.Y);
                m_ocbToolNo.Size = new Size(rctWindow.Width, rctWindow.Height);
            }
            base.OnResize(e);
        }

        #endregion

        #region "Defined Events"
        /// <summary>
        /// ReLayout scales the 724 by 410 design size; the help file takes the screen name.
        /// </summary>
        private void CreateScreen()
        {
            ClientSize = ReLayout.Size(724, 410);
            Text = "Scr_ToolMill";
            ScreenName = "ToolNo";
            m_szHelpFile = ScreenName;
        }

        #region "Browser Event Handler"
        private void OCB_ToolNo_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            m_szToolNoFiledName = e.ComponentName;
        }

        /// <summary>
        /// Marks browser error messages as handled, so this screen shows none of them.
        /// </summary>
        private void OCB_ToolNo_OnErrorMessage(object sender, OCBrowser.ErrorMessageEventArgs e)
        {
            e.bHandled = true;
        }
        #endregion

        private enum InpFormat
        {
            prefix_mode,
            prefix_axis,
            nonPrefix
        };
        #region "Interpreter"

        /// <summary>
        /// Switches to this screen and fills the table for the page last shown, since m_nPageNo
        /// keeps its value across hides.
        /// </summary>
        private void DoShowMenuToolSet(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            UpdateToolNoData(m_nPageNo);
        }

        /// <summary>
        /// Tool number n on a page maps to register R(102 + n). For page 0, row 1 gives labels 1,
        /// 11 and 21 with storage R103, R113 and R123; page 2 adds 60, giving label 61 and R163.
        /// Any exception is shown as a message instead of being passed on.
        /// </summary>
        private void UpdateToolNoData(int nPageNo)
        {
            try
            {
                int nToolNo = 0;
                for (int i = 1; i <= 10; i++)
                {
                    string szMiSerialNo = i.ToString();

                    nToolNo = nPageNo * 30 + i;
                    m_ocbToolNo.ComponentProperty["ToolNoTable.lbl_FlowCol1[" + szMiSerialNo + "].Caption"] = nToolNo.ToString();
                    nToolNo = nPageNo * 30 + 100 + 2 + i;
                    m_ocbToolNo.ComponentProperty["ToolNoTable.Inp_Col1[" + szMiSerialNo + "].InputStorage"] = "R" + nToolNo.ToString();

                    nToolNo = nPageNo * 30 + 10 + i;
                    m_ocbToolNo.ComponentProperty["ToolNoTable.lbl_FlowCol2[" + szMiSerialNo + "].Caption"] = nToolNo.ToString();
                    nToolNo = nPageNo * 30 + 100 + 12 + i;
                    m_ocbToolNo.ComponentProperty["ToolNoTable.Inp_Col2[" + szMiSerialNo + "].InputStorage"] = "R" + nToolNo.ToString();

                    nToolNo = nPageNo * 30 + 20 + i;
                    m_ocbToolNo.ComponentProperty["ToolNoTable.lbl_FlowCol3[" + szMiSerialNo + "].Caption"] = nToolNo.ToString();
                    nToolNo = nPageNo * 30 + 100 + 22 + i;
                    m_ocbToolNo.ComponentProperty["ToolNoTable.Inp_Col3[" + szMiSerialNo + "].InputStorage"] = "R" + nToolNo.ToString();
                }
            }
            catch (Exception ex)
            {
                ShowMessageBox.Show(ex.Message);
            }
        }


        private void ProcessInputLine(string Value)
        {
            // While cycle start or feed hold is active, only ToolWear and LengthWear accept input;
            // any other field shows a message and clears m_szInputLineValue.
            if (Machine.Status.isCycleStartOrFeedHold)
            {
                switch (m_szToolFieldName)
                {
                    case "ToolWear":
                    case "LengthWear":
                        m_szInputLineValue = Value;
                        break;
                    default:
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Tool4M::SetToolLengthInthibit"), ResMap.Lookup("MMI::Tool4M::Title"));
                        m_szInputLineValue = "";
                        break;
                }
            }
            else
            {
                m_szInputLineValue = Value;
            }
        }

        #endregion
        #endregion
    }
}
