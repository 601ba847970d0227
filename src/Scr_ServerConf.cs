/*
 * Screen for the kernel server settings: it shows an OCBrowser page with two inputs, auto-start
 * and time-out, backed by the KernelServer and TimeOut config nodes. On_Init builds the browser,
 * and each On_Show reloads the page and reads both nodes again, so edits not saved before the
 * screen was hidden are dropped. Edits pass through browser events: a focus change records the
 * field name, a permission check can refuse an edit, and closing the editor copies the new value
 * into a working string. DoSetKernelServ writes those strings to the config, while the other two
 * actions start the server executable or request a screen switch.
 */
#region Using directives
using System;
using Calleno.MMICommon.Authority;
using Calleno.MMICommon.Dipole;
using ConfigFile = Calleno.MMICommon.Scr_ClientConf.ConfigFile;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

#endregion

namespace Calleno.MMICommon
{
    internal class Scr_ServerConf : ScreenBase
    {
        #region "Variable Declaration - Start"
        OCBrowser m_ocbKernelServ;

        /// <summary>
        /// Working values shown and edited on screen; only DoSetKernelServ writes them to the
        /// config.
        /// </summary>
        string m_szIsAutoStart = "";
        string m_szTimeOut = "";
        string m_szOrgIsAutoStart = "";
        string m_szOrgTimeOut = "";
        /// <summary>
        /// Name of the browser component that last took focus; OCB_KernelServ_OnEditorClose uses it
        /// to choose which working value to update.
        /// </summary>
        string m_szEditField;
        #endregion
        #region "Private Function - Start"
        /// <summary>
        /// 建構子
        /// </summary>
        public Scr_ServerConf()
            : base()
        {
            // 創建畫面
            this.CreateScreen();

            // 初始化FENU的Action字典
            this.InitFenuActionDic();

        }//End of Scr_ServerConf

        /// <summary>
        /// 每次隱藏畫面的時候會執行到的函式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            // Refresh stays off while the screen is hidden; On_Show turns it back on.
            m_ocbKernelServ.RefreshEnabled = false;
        }
        /// <summary>
        ///讓ASP 控制子項目的Focus
        /// </summary>
        protected internal override void SetChildFocus()
        {
            m_ocbKernelServ.Focus();       
        }
        #endregion

        #region Protected Function
        protected override void On_Init()
        {
        #region OCBrowser-KernelServ
            m_ocbKernelServ = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbKernelServ);
            m_ocbKernelServ.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbKernelServ.Location = new System.Drawing.Point(0, 0);
            m_ocbKernelServ.Size = new System.Drawing.Size(Width, Height);
            m_ocbKernelServ.BorderStyle = System.Windows.Forms.BorderStyle.None;
            m_ocbKernelServ.OnHintChanged += 
                new OCBrowser.HintChangedEventHandler(OCB_KernelServ_OnHintChanged);
            m_ocbKernelServ.OnFocusChanged +=
                new OCBrowser.BrowserEventHandler(OCB_KernelServ_OnFocusChanged);
            m_ocbKernelServ.OnRequestEdit +=
                new OCBrowser.RequestEditEventHandler(OCB_KernelServ_OnRequestEdit);
            m_ocbKernelServ.OnEditorClose +=
                new OCBrowser.EditorCloseEventHandler(OCB_KernelServ_OnEditorClose);
            // Refresh starts disabled and is enabled only in On_Show.
            m_ocbKernelServ.RefreshEnabled = false;
        #endregion

            m_ocbKernelServ.LoadPage(Paths.Res.RePath("Screen\\ServerConf\\Brw_ServerConf_KernelParamSet.xml"), true);

            // Original and working values start equal; only closing the editor changes the working
            // ones.
            m_szOrgIsAutoStart = ConfigFile.GetConfigNodeValue("KernelServer");
            m_szIsAutoStart = m_szOrgIsAutoStart;
            m_ocbKernelServ.ComponentValue["Inp_IsAutoStart"] = m_szOrgIsAutoStart;


            m_szOrgTimeOut = ConfigFile.GetConfigNodeValue("TimeOut");
            m_szTimeOut = m_szOrgTimeOut;
            m_ocbKernelServ.ComponentValue["Inp_TimeOut"] = m_szOrgTimeOut;
        }// End of On_Init

        /// <summary>
        /// 每次要顯示畫面的時候會執行到的函式
        /// </summary>
        protected override void On_Show()
        {
            // 讀取原始值
            m_ocbKernelServ.LoadPage(Paths.Res.RePath("Screen\\ServerConf\\Brw_ServerConf_KernelParamSet.xml"), true);

            // Read again on every show, overwriting any working value that was edited but not
            // saved.
            m_szOrgIsAutoStart = ConfigFile.GetConfigNodeValue("KernelServer");
            m_szIsAutoStart = m_szOrgIsAutoStart;
            m_ocbKernelServ.ComponentValue["Inp_IsAutoStart"] = m_szOrgIsAutoStart;


            m_szOrgTimeOut = ConfigFile.GetConfigNodeValue("TimeOut");
            m_szTimeOut = m_szOrgTimeOut;
            m_ocbKernelServ.ComponentValue["Inp_TimeOut"] = m_szOrgTimeOut;

            // 開啟刷新
            m_ocbKernelServ.RefreshEnabled = true;
            m_ocbKernelServ.Focus();
        }//End of On_Show

        /// <summary>
        /// 重新設定介面大小
        /// </summary>
        /// <param name="e"></param>
        protected override void OnResize(EventArgs e)
        {
            // 取得用戶端大小
            System.Drawing.Rectangle rctSize = GetClientRect();

            // The constructor's CreateScreen sets ClientSize, which can raise a resize before
            // On_Init has created the browser.
            if (m_ocbKernelServ != null)
            {
                m_ocbKernelServ.Location = new System.Drawing.Point(
                    rctSize.X, rctSize.Y);

                m_ocbKernelServ.Size = new System.Drawing.Size(
                    rctSize.Width, rctSize.Height);
            }
            base.OnResize(e);
        }//End of OnResize
        #endregion

        #region "Private Method - Start"
        /// <summary>
        /// Registers the three FENU action names that this screen handles.
        /// </summary>
        private void InitFenuActionDic()
        {
            AddAction("DoStartKernelServer", new DoActionHandler(DoStartKernelServer));
            AddAction("DoSetKernelServ", new DoActionHandler(DoSetKernelServ));
            AddAction("DoConnectKernelServer", new DoActionHandler(DoConnectKernelServer));

        }//End of InitFenuActionDic

        private void DoStartKernelServer(Object sender, EventArgs e)
        {
            try
            {
                // Fixed path; the server is started with the argument NO_UI, and only if the file
                // exists there.
                String szFilePath = @"\DiskC\Shared\DOTNET\OCAPIServer_WINCE.exe";

                if (System.IO.File.Exists(szFilePath))
                {
                    System.Diagnostics.Process.Start(szFilePath, "NO_UI");

                    // The started message appears only when PLC S bit 98 reads 0; otherwise the
                    // start is silent.
                    if (0 == OpenCNC.Cnc.PLC.SBit[98])
                    {
                        ShowMessageBox.Show(ResMap.Lookup("Browser::KernelParamSet::ServerStart"));
                    }
                }
                else
                {
                    ShowMessageBox.Show(ResMap.Lookup("Browser::KernelParamSet::ServerNotExist")+" : " + szFilePath);
                }
            }
            catch
            {
                // Any exception from the existence check or Process.Start ends here with a generic
                // message.
                ShowMessageBox.Show("Error: Scr_KernelServ => ProcessAction");
            }

        }//End of DoStartKernelServer

        private void DoSetKernelServ(Object sender, EventArgs e)
        {
            // Saves whatever the working strings hold, edited or not, and writes both nodes on
            // each call.
            ConfigFile.SetConfigNodeValue("KernelServer", m_szIsAutoStart);
            ConfigFile.SetConfigNodeValue("TimeOut", m_szTimeOut); 
        }//End Of DoSetKernelServ

        private void DoConnectKernelServer(Object sender, EventArgs e)
        {
            RaiseSwitchScreen();
        }//End of DoConnectKernelServer

        /// <summary>
        /// 創造此畫面的位置
        /// </summary>
        private void CreateScreen()
        {
            // The layout size passes through ReLayout.Size, and the help file takes the screen
            // name.
            ClientSize = ReLayout.Size(724, 410);
            ScreenName = "ServerConf";
            m_szHelpFile = ScreenName;
        }//End of Create

        private void OCB_KernelServ_OnHintChanged(
    object sender, OCBrowser.HintChangedEventArgs e)
        {
            // Forwards the browser's current hint line to the hosting frame.
            RaisePutHint(null, new HintEventArgs(m_ocbKernelServ.HintLine));
        }//End of OCB_KernelServ_OnHintChanged
        /// <summary>
        /// 取得目前被選到的控制項名稱
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OCB_KernelServ_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            m_szEditField = e.ComponentName;
        }

        /// <summary>
        /// 要求修改請求時，檢查是否可修改
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OCB_KernelServ_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            // When EditKernelServer is not permitted, the input line is raised and the request is
            // marked handled.
            if (AuthoManager.CheckActionValid("EditKernelServer") == false)
            {
                RaiseReadInputLine();
                e.bHandled = true;
            }
        }
        private void OCB_KernelServ_OnEditorClose(object sender, OCBrowser.EditorCloseEventArgs e)
        {
            // Only the two known input names update a working value; closing the editor of any
            // other component changes nothing except focus.
            if (m_szEditField == "Inp_IsAutoStart")
            {
                m_szIsAutoStart = m_ocbKernelServ.ComponentValue["Inp_IsAutoStart"].ToString();
                
            }
            if (m_szEditField == "Inp_TimeOut")
            {
                m_szTimeOut = m_ocbKernelServ.ComponentValue["Inp_TimeOut"].ToString();
            }
            m_ocbKernelServ.Focus();
        }

        #endregion
    }// End of CLASS
}// End of Namespace
