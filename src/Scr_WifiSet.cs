/*
 * Drives a Wi-Fi setup screen that edits the host's network adapter settings and configures an
 * external Wi-Fi module through its web pages. A user first presets the first adapter to a static
 * address, which stores a reset record with the IP-init flag set. The user then logs in to the
 * module, starts and reads a site survey, picks an SSID and posts the SSID and password. A stored
 * success record then disables those steps. Four boolean flags and a cached config record (slot 0)
 * are shared by the handlers, and UpdateButtonStatus turns them into enabled function-key buttons.
 * The adapter list is edited in memory page by page and written back to the system only by the
 * preset, save and connect-success paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC.Threading;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.Authority;
using System.Drawing;
using System.Net;
using System.IO;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Screen holding two browser controls: the main form, and an SSID list overlay that takes
    /// focus while choosing a network.
    /// </summary>
    public class Scr_WifiSet : ScreenBase
    {
        /// <summary>
        /// Selects which record WriteWifiDataToMMIConfig stores. RESET clears SSID and password and
        /// marks IP init done. SETUPOK copies the entered SSID and password and marks setup done.
        /// </summary>
        private enum EConfigPutDataType
        {
            RESET = 0,
            SETUPOK = 1
        }

        private OCBrowser m_ocbWifiSet;
        private OCBrowser m_ocbSSIDList;

        /// <summary>
        /// Sentinel that FormatIPString returns for any malformed or out-of-range address.
        /// CheckAndFormatIPString compares against it to decide whether to show the format error.
        /// </summary>
        private const string IP_DEFAULT = "0.0.0.0";
        // The module's address is a setting (MMIConfig Common/WifiModuleIP); 192.168.2.3 when unset.
        private static readonly string IP_WIFIMODULE = new MMIConfigSpace.AttrInfo("Common/WifiModuleIP").bDefined ? new MMIConfigSpace.AttrInfo("Common/WifiModuleIP").szValue : "192.168.2.3";

        /// <summary>
        /// Highest page index for adapter paging, equal to the adapter count minus one. It is
        /// computed only in CreateScreen, so it is -1 when no adapter is reported.
        /// </summary>
        private int m_nMaxAdapterIndex;
        /// <summary>
        /// Zero-based index into m_AdapterList of the adapter currently shown and edited.
        /// </summary>
        private int m_nCurrentPageIndex;
        private List<NetworkSetting.CallenoIP_ADAPTER_INFO> m_AdapterList;
        /// <summary>
        /// One-based row number in the SSID grid, taken from the focused component name. DoSSIDOk
        /// subtracts one to index m_SSIDList.
        /// </summary>
        private int m_nSSIDListNo = 1;
        /// <summary>
        /// Distinct, trimmed SSIDs from the last successful scan, in response order. It is cleared
        /// at the start of every scan parse.
        /// </summary>
        private List<string> m_SSIDList = new List<string>();

        /// <summary>
        /// These four flags track progress through login, scan, selection and SSID setup within
        /// this screen instance. UpdateButtonStatus reads them to enable the next step.
        /// </summary>
        private bool m_bLoginSuccess;
        private bool m_bScanSuccess;
        private bool m_bSSIDSelectOK;
        private bool m_bSetupSSIDSuccess;
        /// <summary>
        /// Cached copy of config slot 0. WriteWifiDataToMMIConfig re-reads it after every write so
        /// the button and label logic see the stored values.
        /// </summary>
        private MMIConfig.WifiConfigInfo.WifiPlace m_WifiConfigInfo;

        /// <summary>
        /// CreateScreen loads the adapter list and config record before the action names are bound
        /// to handlers.
        /// </summary>
        public Scr_WifiSet()
        {
            CreateScreen();
            InitFenuActionDic();
        }

        /// <summary>
        /// Mirrors On_Show: stops page updates and refresh on the main browser and pushes both
        /// browsers behind other controls.
        /// </summary>
        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            m_ocbWifiSet.UnRegisterPageUpdateInfo();
            m_ocbWifiSet.RefreshEnabled = false;
            m_ocbWifiSet.SendToBack();
            m_ocbSSIDList.SendToBack();
        }

        /// <summary>
        /// Page keys cycle through adapters with wraparound. With three adapters (max index 2),
        /// PageDown from 2 goes to 3, which exceeds 2, so it wraps to 0. PageUp from 0 wraps to 2.
        /// </summary>
        protected internal override void On_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Next:    // Page Down
                    m_nCurrentPageIndex++;
                    if (m_nCurrentPageIndex > m_nMaxAdapterIndex)
                    {
                        m_nCurrentPageIndex = 0;
                    }
                    UpdateIPInfo();
                    break;
                case Keys.Prior:   // Page Up    
                    m_nCurrentPageIndex--;
                    if (m_nCurrentPageIndex < 0)
                    {
                        m_nCurrentPageIndex = m_nMaxAdapterIndex;
                    }
                    UpdateIPInfo();
                    break;
                default:
                    break;
            }
        }

        protected internal override void SetChildFocus()
        {
            m_ocbWifiSet.Focus();
        }

        /// <summary>
        /// Builds both browsers. The main one fills the screen and handles editing. The SSID list
        /// sits at a fixed position scaled by ReLayout and tracks row focus.
        /// </summary>
        protected override void On_Init()
        {
            m_ocbWifiSet = new OCBrowser();
            this.AddBrowserControlIntoScreen(m_ocbWifiSet);
            m_ocbWifiSet.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbWifiSet.Location = new System.Drawing.Point(0, 0);
            m_ocbWifiSet.Size = new Size(this.Width, this.Height);
            m_ocbWifiSet.RefreshEnabled = false;
            m_ocbWifiSet.OnRequestEdit += new OCBrowser.RequestEditEventHandler(OCB_WifiSet_OnRequestEdit);
            m_ocbWifiSet.OnEditorClose += new OCBrowser.EditorCloseEventHandler(OCB_WifiSet_OnEditorClose);
            m_ocbWifiSet.LoadPage(Paths.Res.RePath("Screen\\WifiSet\\Brw_WifiSet_Main.xml"), true);

            m_ocbSSIDList = new OCBrowser();
            this.AddBrowserControlIntoScreen(m_ocbSSIDList);
            m_ocbSSIDList.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbSSIDList.Location = ReLayout.Point(419, 220);
            m_ocbSSIDList.OnFocusChanged += new OCBrowser.BrowserEventHandler(OCB_SSIDList_OnFocusChanged);
            m_ocbSSIDList.Size = ReLayout.Size(300, 186);
            m_ocbSSIDList.RefreshEnabled = false;
            // The list's XML default size is set to its scaled size before the page loads, so the
            // layout in the XML is fitted to that area.
            m_ocbSSIDList.XmlDefaultSize = m_ocbSSIDList.Size;
            m_ocbSSIDList.LoadPage(Paths.Res.RePath("Screen\\WifiSet\\Brw_WifiSet_SSIDList.xml"), true);
        }

        /// <summary>
        /// Refresh is enabled and both browsers are brought forward before the adapter data and
        /// config state are written into their components.
        /// </summary>
        protected override void On_Show()
        {
            m_ocbWifiSet.RegisterPageUpdateInfo();
            m_ocbWifiSet.RefreshEnabled = true;
            m_ocbWifiSet.BringToFront();

            m_ocbSSIDList.RefreshEnabled = true;
            m_ocbSSIDList.BringToFront();

            // The adapter list is re-read from the system on every show, which discards any edits
            // that were not saved.
            m_AdapterList = NetworkSetting.GetAdapterInfo();
            UpdateIPInfo();
            UpdateSetupInfo();

            m_ocbWifiSet.Focus();
        }



        /// <summary>
        /// Binds the action names used by the function-key definitions to their handlers on this
        /// screen.
        /// </summary>
        void InitFenuActionDic()
        {
            AddAction("DoWifiSetting", new DoActionHandler(DoWifiSetting));
            AddAction("DoWifiPreSet", new DoActionHandler(DoWifiPreSet));
            AddAction("DoLoginWifiMudule", new DoActionHandler(DoLoginWifiMudule));
            AddAction("DoScanSSID", new DoActionHandler(DoScanSSID));
            AddAction("DoChooseSSID", new DoActionHandler(DoChooseSSID));
            AddAction("DoSSIDOk", new DoActionHandler(DoSSIDOk));
            AddAction("DoSSIDCancel", new DoActionHandler(DoSSIDCancel));
            AddAction("DoWifiConnect", new DoActionHandler(DoWifiConnect));
            AddAction("DoSaveNetSet", new DoActionHandler(DoSaveNetSet));
        }

        /// <summary>
        /// Sets the scaled client size and screen name, loads the adapters and config slot 0, and
        /// derives the paging limit.
        /// </summary>
        void CreateScreen()
        {
            ClientSize = ReLayout.Size(560, 350);

            this.ScreenName = "WifiSet";
            m_szHelpFile = this.ScreenName;
            m_nMaxAdapterIndex = 0;
            m_nCurrentPageIndex = 0;
            m_AdapterList = NetworkSetting.GetAdapterInfo();
            // With zero adapters this gives -1. UpdateIPInfo then shows a total of 0 and returns
            // before reading any adapter.
            m_nMaxAdapterIndex = m_AdapterList.Count - 1;
            m_WifiConfigInfo = MMIConfig.WifiConfigInfo.GetWifiPlace(0);
        }

        #region ocbWifiSetEventHandler

        /// <summary>
        /// Runs before an input field opens its editor. Setting e.bHandled blocks the edit. Without
        /// the EditNetworkSet permission, the handler raises the read-input-line event and stops.
        /// </summary>
        private void OCB_WifiSet_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            if (AuthoManager.CheckActionValid("EditNetworkSet") == false)
            {
                RaiseReadInputLine();
                e.bHandled = true;
                return;
            }

            // On ATOM platforms the DHCP toggle can be edited only on the first adapter page; on
            // other pages the edit is blocked.
            if (m_nCurrentPageIndex != 0
               && Platform.isATOM == true
               && e.ComponentName == "Inp_IsEnableDHCP")
            {
                e.bHandled = true;
            }
            // Records which field is being edited so OCB_WifiSet_OnEditorClose knows which adapter
            // property to update.
            m_szFocusComponent = e.ComponentName;
        }

        /// <summary>
        /// Copies the closed editor's value into the current adapter entry, then redraws the page
        /// from that entry.
        /// </summary>
        private void OCB_WifiSet_OnEditorClose(object sender, OCBrowser.EditorCloseEventArgs e)
        {
            // Guards against an empty adapter list or an out-of-range page before indexing.
            if (m_nCurrentPageIndex < 0 || m_nCurrentPageIndex >= m_AdapterList.Count) { return; }
            NetworkSetting.CallenoIP_ADAPTER_INFO adapterInfo = m_AdapterList[m_nCurrentPageIndex];
            switch (m_szFocusComponent)
            {
                case "Inp_IsEnableDHCP":
                    {
                        // A non-numeric DHCP value falls back to 0, which is the static-address
                        // mode.
                        string szDHCPResult = m_ocbWifiSet.ComponentProperty["Inp_IsEnableDHCP.Value"];
                        if (!Num.isNumber(szDHCPResult))
                        {
                            szDHCPResult = "0";
                        }
                        adapterInfo.nDHCPEnable = Num.IntParse(szDHCPResult);
                        break;
                    }
                case "Inp_IPAddress":
                    {
                        // The DHCP flag decides which set of fields is edited, the static ones or
                        // the _DHCP ones. UpdateIPInfo uses the same rule when it displays them.
                        if (adapterInfo.nDHCPEnable == 0)
                        {
                            adapterInfo.IPAddress = CheckAndFormatIPString("Inp_IPAddress");
                        }
                        else
                        {
                            adapterInfo.IPAddress_DHCP = CheckAndFormatIPString("Inp_IPAddress");
                        }
                        break;
                    }
                case "Inp_SubnetMask":
                    {
                        if (adapterInfo.nDHCPEnable == 0)
                        {
                            adapterInfo.SubNetMask = CheckAndFormatIPString("Inp_SubnetMask");
                        }
                        else
                        {
                            adapterInfo.SubNetMask_DHCP = CheckAndFormatIPString("Inp_SubnetMask");
                        }
                        break;
                    }
                case "Inp_DefGateway":
                    {
                        if (adapterInfo.nDHCPEnable == 0)
                        {
                            adapterInfo.DefaultGateway = CheckAndFormatIPString("Inp_DefGateway");
                        }
                        else
                        {
                            adapterInfo.DefaultGateway_DHCP = CheckAndFormatIPString("Inp_DefGateway");
                        }
                        break;
                    }
                case "Inp_PriDNS":
                    {
                        if (adapterInfo.nDHCPEnable == 0)
                        {
                            adapterInfo.DNS = CheckAndFormatIPString("Inp_PriDNS");
                        }
                        else
                        {
                            adapterInfo.DNS_DHCP = CheckAndFormatIPString("Inp_PriDNS");
                        }
                        break;
                    }
                case "Inp_PriWINS":
                    {
                        if (adapterInfo.nDHCPEnable == 0)
                        {
                            adapterInfo.WINS = CheckAndFormatIPString("Inp_PriWINS");
                        }
                        else
                        {
                            adapterInfo.WINS_DHCP = CheckAndFormatIPString("Inp_PriWINS");
                        }
                        break;
                    }
            }
            // Writes the edited entry back into the list at the same page index so the change
            // stays in the list. It is applied to the system only by DoSaveNetSet or the preset
            // and connect paths.
            m_AdapterList[m_nCurrentPageIndex] = adapterInfo;
            UpdateIPInfo();
            // fix UI 
            this.m_ocbWifiSet.Focus();
        }

        #endregion

        #region ocbSSIDListEventHandle

        /// <summary>
        /// Tracks which SSID row has focus by parsing the bracketed index out of the component
        /// name.
        /// </summary>
        void OCB_SSIDList_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            if (m_ocbSSIDList == null) { return; }
            string szComponentName = e.ComponentName;
            int nTest = szComponentName.IndexOf("[");
            // For "SSIDGrid.Inp_SSID[3]", '[' is at index 17. The substring starts at 18 with
            // length 21 - 17 - 2 = 2, taken from "3]" minus the bracket, giving row 3.
            m_nSSIDListNo = Num.FastIntParse(szComponentName.Substring(nTest + 1, szComponentName.Length - nTest - 2));
        }
        #endregion

        #region FENU_Action

        /// <summary>
        /// Switches away from this screen by raising the switch-screen event.
        /// </summary>
        private void DoWifiSetting(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
        }

        /// <summary>
        /// After OK confirmation, sets the first adapter to the fixed static address and applies
        /// it. It then stores a RESET record, whose IP-init flag is what enables the login button.
        /// </summary>
        private void DoWifiPreSet(object sender, EventArgs e)
        {
            string szHintMgs = ResMap.Lookup("MMI::WifiSet::WifiPreSetMgs");
            string szTitle = ResMap.Lookup("MMI::WifiSet::MsgTitle");
            DialogResult nResult = ShowMessageBox.Show(szHintMgs, szTitle, Frm_MMIMessageBox.InputButton.OKCancel);
            if (nResult == DialogResult.Cancel) { return; }
            // The adapter is applied before the config record is reset, so the displayed IP fields
            // show the preset values before the labels are redrawn from the new record.
            IPAddressPreSet();
            UpdateIPInfo();
            WriteWifiDataToMMIConfig(EConfigPutDataType.RESET);
            ReadWifiDataFromMMIConfig();
        }

        /// <summary>
        /// Logs in to the module in two requests: it POSTs the credentials form to login.cgi, then
        /// GETs login.htm and searches the returned page for a marker string.
        /// </summary>
        private void DoLoginWifiMudule(object sender, EventArgs e)
        {
            string szPostUrl = string.Format("{0}{1}/login.cgi", "http://", IP_WIFIMODULE);
            string szAdminID = "Admin";
            string szAdminPassward = "";
            // URL-encoded form body. The submit field's value is percent-escaped ("%3F" is '?').
            string sPOSTData = string.Format("username={0}&password={1}&submit.htm%3Flogin.htm=Send", szAdminID, szAdminPassward);

            byte[] bPostData = System.Text.Encoding.UTF8.GetBytes(sPOSTData);
            HttpWebRequest oPostRequest = (HttpWebRequest)WebRequest.Create(szPostUrl);
            oPostRequest.Method = "POST";
            oPostRequest.ContentType = "application/x-www-form-urlencoded";
            oPostRequest.ContentLength = bPostData.Length;

            try
            {
                using (Stream writeStream = oPostRequest.GetRequestStream())
                {
                    writeStream.Write(bPostData, 0, bPostData.Length);
                    writeStream.Close();
                }
            }
            catch (WebException ex)
            {
                ShowMessageBox.Show(ex.Message);
                return;
            }
            // The POST body is sent and the request is aborted without reading a response. Only
            // the following GET decides success.
            oPostRequest.Abort();

            // 2. Use Http GET login.htm
            string szGetUrl = string.Format("{0}{1}/login.htm", "http://", IP_WIFIMODULE);
            string szResultMgs = "";
            HttpWebRequest oGetRequest = (HttpWebRequest)WebRequest.Create(szGetUrl);
            oGetRequest.Method = "GET";
            try
            {
                WebResponse oWebResponse = oGetRequest.GetResponse();
                StreamReader oResponseStream = new StreamReader(oWebResponse.GetResponseStream(), System.Text.Encoding.UTF8);
                szResultMgs = oResponseStream.ReadToEnd();
                oResponseStream.Close();
            }
            catch (WebException ex)
            {
                ShowMessageBox.Show(ex.Message);
                return;
            }

            // 3. Check Login Success
            string szCheckMgs = "login.htm";
            // Login counts as successful when the returned page contains "login.htm". The status
            // label and m_bLoginSuccess follow that result.
            int nResult = szResultMgs.IndexOf(szCheckMgs);
            if (nResult > -1)
            {
                m_ocbWifiSet.ComponentProperty["Lab_ModuleStatue.ForeColor"] = "255, 0, 128";
                m_ocbWifiSet.ComponentProperty["Lab_ModuleStatue.Caption"] = ResMap.Lookup("MMI::WifiSet::LoginSuccess");
                m_bLoginSuccess = true;
            }
            else
            {
                m_ocbWifiSet.ComponentProperty["Lab_ModuleStatue.ForeColor"] = "0, 0, 0";
                m_ocbWifiSet.ComponentProperty["Lab_ModuleStatue.Caption"] = ResMap.Lookup("MMI::WifiSet::LoginFail");
                m_bLoginSuccess = false;
            }
            // Re-evaluates the buttons so that, after a successful login, ScanSSID becomes
            // enabled.
            UpdateButtonStatus();
        }

        /// <summary>
        /// Runs a site survey through the same CGI endpoint in four steps: POST a start request
        /// (value 1), wait with a progress box, POST a result request (value 2), then GET the
        /// result page and parse it into the SSID list.
        /// </summary>
        private void DoScanSSID(object sender, EventArgs e)
        {
            /* Step 1. Start Scan Setup (startScanUplinkAp=1) */
            string szScanSetupUrl = string.Format("{0}{1}/form2RepeaterScanSetup.cgi", "http://", IP_WIFIMODULE);
            string szStartScanPara = string.Format("startScanUplinkAp=1&submit.htm%3Fscan_ssid.htm=Send");

            byte[] bPostData = System.Text.Encoding.UTF8.GetBytes(szStartScanPara);
            HttpWebRequest oPostRequest = (HttpWebRequest)WebRequest.Create(szScanSetupUrl);
            oPostRequest.Method = "POST";
            oPostRequest.ContentType = "application/x-www-form-urlencoded";
            oPostRequest.ContentLength = bPostData.Length;
            try
            {
                using (Stream writeStream = oPostRequest.GetRequestStream())
                {
                    writeStream.Write(bPostData, 0, bPostData.Length);
                    writeStream.Close();
                }
            }
            catch (WebException ex)
            {
                ShowMessageBox.Show(ex.Message);
                return;
            }
            oPostRequest.Abort();

            /* Step 2. Wait for Site Survey */
            WaitSiteSurvey(10);

            /* Step 3. Send POST (startScanUplinkAp=2) to the Wifi module to get Scan Result */
            string szScanUrl = szScanSetupUrl;
            // Step 3 reuses the scan setup URL; only the startScanUplinkAp value differs from step
            // 1.
            string sScanPOSTData = string.Format("startScanUplinkAp=2&submit.htm%3Fscan_ssid.htm=Send");

            byte[] bScanPostData = System.Text.Encoding.UTF8.GetBytes(sScanPOSTData);
            HttpWebRequest oScanPostRequest = (HttpWebRequest)WebRequest.Create(szScanUrl);
            oScanPostRequest.Method = "POST";
            oScanPostRequest.ContentType = "application/x-www-form-urlencoded";
            oScanPostRequest.ContentLength = bScanPostData.Length;
            try
            {
                using (Stream writeStream = oScanPostRequest.GetRequestStream())
                {
                    writeStream.Write(bScanPostData, 0, bScanPostData.Length);
                    writeStream.Close();
                }
            }
            catch (WebException ex)
            {
                ShowMessageBox.Show(ex.Message);
                return;
            }
            oScanPostRequest.Abort();

            /* Step 4. GET (scan_ssid_result.htm) from the Wifi module */
            string szScanResultUrl = string.Format("{0}{1}/scan_ssid_result.htm", "http://", IP_WIFIMODULE);
            HttpWebRequest oScanResultRequest = (HttpWebRequest)WebRequest.Create(szScanResultUrl);
            oScanResultRequest.Method = "GET";
            try
            {
                using (WebResponse oWebResponse = oScanResultRequest.GetResponse())
                {
                    using (StreamReader oResponseStream = new StreamReader(oWebResponse.GetResponseStream(), System.Text.Encoding.UTF8))
                    {
                        // The reader is handed to UpdateSSIDList, which reads it to the end and
                        // closes it.
                        UpdateSSIDList(oResponseStream);
                    }
                }
            }
            catch (WebException ex)
            {
                ShowMessageBox.Show(ex.Message);
                return;
            }
            oScanResultRequest.Abort();
            // Runs even when parsing found no networks, but only a successful parse sets
            // m_bScanSuccess, which enables ChooseSSID.
            UpdateButtonStatus();
        }

        /// <summary>
        /// Moves focus into the SSID list overlay and swaps to the SSID-choosing function keys. It
        /// shows a message instead when the last scan produced no SSIDs.
        /// </summary>
        private void DoChooseSSID(object sender, EventArgs e)
        {
            if (m_SSIDList.Count == 0)
            {
                ShowMessageBox.Show("No Wireless Found, Try Scan SSID again.");
                return;
            }
            m_ocbSSIDList.SetFocusFirst();
            RaiseChangeFenu("ChooseSSIDFenu");
        }

        /// <summary>
        /// Accepts the focused row: copies that SSID into the main form's SSID field and enables
        /// WifiConnect.
        /// </summary>
        private void DoSSIDOk(object sender, EventArgs e)
        {
            m_bSSIDSelectOK = true;
            // m_nSSIDListNo is one-based and starts at 1, so with no focus change the first
            // scanned SSID is taken.
            m_ocbWifiSet.ComponentProperty["Inp_SSIDName.Value"] = m_SSIDList[m_nSSIDListNo - 1];
            m_ocbWifiSet.SetFocusTo("Inp_SSIDName");
            UpdateButtonStatus();
        }

        private void DoSSIDCancel(object sender, EventArgs e)
        {
            m_ocbWifiSet.Focus();
        }

        /// <summary>
        /// Sends the entered SSID and password to the module, then GETs the result page. On success
        /// it stores a SETUPOK record, and the button update then disables the setup steps.
        /// </summary>
        private void DoWifiConnect(object sender, EventArgs e)
        {
            string szSSIDName = m_ocbWifiSet.ComponentProperty["Inp_SSIDName.Value"];
            string szPassword = m_ocbWifiSet.ComponentProperty["Inp_Password.Value"];

            string szResultMgs = "";
            string szSetSSIDUrl = string.Format("{0}{1}/formRepeaterSSIDPassword.cgi", "http://", IP_WIFIMODULE);
            // Both values are percent-escaped for the form body. A null field is sent as an empty
            // value.
            string szSetSSIDPOSTData = string.Format("RepeaterSSID={0}&client_num={1}&submit.htm%3Fset_ssid.htm=Send", Uri.EscapeDataString(szSSIDName ?? ""), Uri.EscapeDataString(szPassword ?? ""));
            byte[] bPostData = System.Text.Encoding.UTF8.GetBytes(szSetSSIDPOSTData);
            HttpWebRequest oSetSSIDPostRequest = (HttpWebRequest)WebRequest.Create(szSetSSIDUrl);
            oSetSSIDPostRequest.Method = "POST";
            oSetSSIDPostRequest.ContentType = "application/x-www-form-urlencoded";
            oSetSSIDPostRequest.ContentLength = bPostData.Length;
            try
            {
                using (Stream writeStream = oSetSSIDPostRequest.GetRequestStream())
                {
                    writeStream.Write(bPostData, 0, bPostData.Length);
                }
            }
            catch (WebException ex)
            {
                ShowMessageBox.Show(ex.Message);
                return;
            }
            oSetSSIDPostRequest.Abort();

            string szSetSSIDResultUrl = string.Format("{0}{1}/set_ssid_pass_result.htm", "http://", IP_WIFIMODULE);
            HttpWebRequest oSetSSIDResultRequest = (HttpWebRequest)WebRequest.Create(szSetSSIDResultUrl);
            oSetSSIDResultRequest.Method = "GET";
            try
            {
                WebResponse oSetSSIDWebResponse = oSetSSIDResultRequest.GetResponse();
                StreamReader oSetSSIDResponseStream = new StreamReader(oSetSSIDWebResponse.GetResponseStream(), System.Text.Encoding.UTF8);
                szResultMgs = oSetSSIDResponseStream.ReadToEnd();
                oSetSSIDResponseStream.Close();
                // CheckSetSSIDResult also updates the labels and, on success, switches adapter 0
                // to DHCP.
                m_bSetupSSIDSuccess = CheckSetSSIDResult(szResultMgs);
            }
            catch (WebException ex)
            {
                ShowMessageBox.Show(ex.Message);
                return;
            }

            // The SETUPOK record is written only after a confirmed success. A failed check leaves
            // the stored config unchanged.
            if (m_bSetupSSIDSuccess)
            {
                WriteWifiDataToMMIConfig(EConfigPutDataType.SETUPOK);
            }
            UpdateButtonStatus();
        }

        /// <summary>
        /// Applies the in-memory adapter list to the system, then redraws the current page.
        /// </summary>
        private void DoSaveNetSet(object sender, EventArgs e)
        {
            NetworkSetting.SetAdpaterInfo(m_AdapterList);
            UpdateIPInfo();
        }

        #endregion

        #region UpdateSSIDList
        private void UpdateSSIDList(StreamReader ResponseStream)
        {
            List<string> SSIDList = new List<string>();
            string szCheckMgsSucess = "Site surveyed Access Point List";
            string szCheckMgsFail = "No Wireless SSID Found!";
            string szSSIDName = "";

            while (ResponseStream.EndOfStream == false)
            {
                SSIDList.Add(ResponseStream.ReadLine());
            }
            ResponseStream.Close();

            // The list is cleared before validation, so a failed or empty scan leaves no SSIDs and
            // DoChooseSSID reports that.
            m_SSIDList.Clear();

            // Fewer than three lines, or a first line other than the header, is a scan error. For
            // example, a two-line reply fails here without reading index 2.
            int nCheckResult = SSIDList.Count < 3 ? -1 : string.Compare(SSIDList[0], szCheckMgsSucess);
            if (nCheckResult != 0)
            {
                ShowMessageBox.Show("Scan error, please retry Login and Scan.");
                return;
            }
            nCheckResult = string.Compare(SSIDList[2], szCheckMgsFail);
            if (nCheckResult == 0)
            {
                ShowMessageBox.Show("No Wireless SSID Found!");
                return;
            }
            m_bScanSuccess = true;
            // Blank lines are skipped and duplicates kept once. For lines "A", "", "A", "B" the
            // list becomes A, B.
            for (int nIndex = 2; nIndex < SSIDList.Count; nIndex++)
            {
                szSSIDName = SSIDList[nIndex].Trim();
                if (szSSIDName.Length > 0 && !m_SSIDList.Contains(szSSIDName))
                {
                    m_SSIDList.Add(szSSIDName);
                }
            }

            // Fills grid rows 1..Count with a number and a read-only, enabled SSID cell.
            for (int nIndex = 0; nIndex < m_SSIDList.Count; nIndex++)
            {
                m_ocbSSIDList.ComponentProperty[@"SSIDGrid.Lab_SSIDNo[" + (nIndex + 1).ToString() + @"].Caption"] =
                                                                   (nIndex + 1).ToString();
                m_ocbSSIDList.ComponentProperty[@"SSIDGrid.Inp_SSID[" + (nIndex + 1).ToString() + @"].Value"] = m_SSIDList[nIndex];
                m_ocbSSIDList.ComponentProperty[@"SSIDGrid.Inp_SSID[" + (nIndex + 1).ToString() + @"].Inputable"] = "FALSE";
                m_ocbSSIDList.ComponentProperty[@"SSIDGrid.Inp_SSID[" + (nIndex + 1).ToString() + @"].Enabled"] = "TRUE";
            }

            // Blanks and disables rows after the last SSID up to row 6. With 2 SSIDs, rows 3 to 6
            // are cleared.
            for (int nIndex = m_SSIDList.Count; nIndex < 6; nIndex++)
            {
                m_ocbSSIDList.ComponentProperty[@"SSIDGrid.Lab_SSIDNo[" + (nIndex + 1).ToString() + @"].Caption"] = "";
                m_ocbSSIDList.ComponentProperty[@"SSIDGrid.Inp_SSID[" + (nIndex + 1).ToString() + @"].Value"] = "";
                m_ocbSSIDList.ComponentProperty[@"SSIDGrid.Inp_SSID[" + (nIndex + 1).ToString() + @"].Inputable"] = "FALSE";
                m_ocbSSIDList.ComponentProperty[@"SSIDGrid.Inp_SSID[" + (nIndex + 1).ToString() + @"].Enabled"] = "FALSE";
            }
        }

        #endregion
        #region IPSetting
        /// <summary>
        /// Puts the first adapter into static mode with fixed address, mask and gateway, and
        /// applies the whole list to the system at once. It does nothing when no adapter exists.
        /// </summary>
        void IPAddressPreSet()
        {
            if (m_AdapterList.Count == 0) { return; }
            NetworkSetting.CallenoIP_ADAPTER_INFO adapterInfo = m_AdapterList[0];
            adapterInfo.nDHCPEnable = 0;
            adapterInfo.IPAddress = "192.168.2.2";
            adapterInfo.SubNetMask = "255.255.255.0";
            adapterInfo.DefaultGateway = "192.168.2.254";
            m_AdapterList[0] = adapterInfo;
            NetworkSetting.SetAdpaterInfo(m_AdapterList);
        }

        #endregion

        /// <summary>
        /// Success means the result page contains "successfully". In that case the labels switch to
        /// bridge mode and SSID-set OK, and adapter 0 is set to DHCP and applied before a hint
        /// dialog appears.
        /// </summary>
        private bool CheckSetSSIDResult(string szResultMgs)
        {
            string szCheckMgs = "successfully";
            int nResult = szResultMgs.IndexOf(szCheckMgs);
            if (nResult > -1)
            {
                m_ocbWifiSet.ComponentProperty["Lab_ModuleStatue.ForeColor"] = "255, 0, 128";
                m_ocbWifiSet.ComponentProperty["Lab_ModuleStatue.Caption"] = ResMap.Lookup("MMI::WifiSet::BridgeMode");
                m_ocbWifiSet.ComponentProperty["Lab_ConnectStatus.ForeColor"] = "255, 0, 128";
                m_ocbWifiSet.ComponentProperty["Lab_ConnectStatus.Caption"] = ResMap.Lookup("MMI::WifiSet::WifiSSIDSetOk");

                // Indexes adapter 0 directly; this path assumes the list is not empty.
                NetworkSetting.CallenoIP_ADAPTER_INFO adapterInfo = m_AdapterList[0];
                adapterInfo.nDHCPEnable = 1;
                m_AdapterList[0] = adapterInfo;
                NetworkSetting.SetAdpaterInfo(m_AdapterList);
                UpdateIPInfo();
                ShowMessageBox.Show(ResMap.Lookup("MMI::WifiSet::WifiSSIDSetHint"), ResMap.Lookup("MMI::WifiSet::MsgTitle"));
                return true;
            }
            else
            {
                m_ocbWifiSet.ComponentProperty["Lab_ModuleStatue.ForeColor"] = "0, 0, 0";
                m_ocbWifiSet.ComponentProperty["Lab_ConnectStatus.Caption"] = ResMap.Lookup("MMI::WifiSet::WifiSSIDSetFail");
                return false;
            }
        }

        /// <summary>
        /// Shows a progress box for roughly nSecond seconds by sleeping in 99 steps. With 10
        /// seconds each step sleeps 10 * 1000 / 100 = 100 ms, about 9.9 s in total, and the box
        /// then shows the finished text at 100.
        /// </summary>
        private void WaitSiteSurvey(int nSecond)
        {
            int nPercentValue = 1;

            // Integer division: for example, 1 second gives 10 ms per step.
            int nSleepTime = nSecond * 1000 / 100;

            Frm_ProgressBox ProgressBoxFrm = new Frm_ProgressBox();


            for (nPercentValue = 1; nPercentValue < 100; nPercentValue++)
            {
                ProgressBoxFrm.ControlBox = false;
                ProgressBoxFrm.Update(ResMap.Lookup("MMI::WifiSet::SiteSurvey"), nPercentValue);
                MMI_Thread.Sleep(nSleepTime);
            }
            ProgressBoxFrm.Update(ResMap.Lookup("MMI::WifiSet::SiteSurveyFinish"), 100);
            ProgressBoxFrm = null;

        }

        #region UpdateScreen

        /// <summary>
        /// Writes the page counters first, so they update even when the list is empty and the guard
        /// returns early.
        /// </summary>
        private void UpdateIPInfo()
        {
            m_ocbWifiSet.ComponentProperty["Lab_TotalPortNum.Caption"] = (m_nMaxAdapterIndex + 1).ToString();
            m_ocbWifiSet.ComponentProperty["Lab_CurPortNum.Caption"] = (m_nCurrentPageIndex + 1).ToString();
            if (m_nCurrentPageIndex < 0 || m_nCurrentPageIndex >= m_AdapterList.Count) { return; }

            NetworkSetting.CallenoIP_ADAPTER_INFO adapterInfo = m_AdapterList[m_nCurrentPageIndex];
            m_ocbWifiSet.ComponentProperty["Inp_IsEnableDHCP.Value"] = adapterInfo.nDHCPEnable.ToString();
            // A DHCP flag of 0 shows the static fields and allows editing them. Any other value
            // shows the _DHCP fields and disables them.
            if (adapterInfo.nDHCPEnable == 0)
            {  // Static IP
                m_ocbWifiSet.ComponentProperty["Inp_IPAddress.Value"] = adapterInfo.IPAddress;
                m_ocbWifiSet.ComponentProperty["Inp_SubnetMask.Value"] = adapterInfo.SubNetMask;
                m_ocbWifiSet.ComponentProperty["Inp_DefGateway.Value"] = adapterInfo.DefaultGateway;
                m_ocbWifiSet.ComponentProperty["Inp_PriDNS.Value"] = adapterInfo.DNS;
                m_ocbWifiSet.ComponentProperty["Inp_PriWINS.Value"] = adapterInfo.WINS;
                EnableIPAddressSet(true);
            }
            else
            {  // DHCP IP
                m_ocbWifiSet.ComponentProperty["Inp_IPAddress.Value"] = adapterInfo.IPAddress_DHCP;
                m_ocbWifiSet.ComponentProperty["Inp_SubnetMask.Value"] = adapterInfo.SubNetMask_DHCP;
                m_ocbWifiSet.ComponentProperty["Inp_DefGateway.Value"] = adapterInfo.DefaultGateway_DHCP;
                m_ocbWifiSet.ComponentProperty["Inp_PriDNS.Value"] = adapterInfo.DNS_DHCP;
                m_ocbWifiSet.ComponentProperty["Inp_PriWINS.Value"] = adapterInfo.WINS_DHCP;
                EnableIPAddressSet(false);
            }
        }

        /// <summary>
        /// Restores the SSID fields and labels from the cached config, then derives the button
        /// states from it.
        /// </summary>
        private void UpdateSetupInfo()
        {
            ReadWifiDataFromMMIConfig();
            UpdateButtonStatus();
        }

        /// <summary>
        /// Enables or disables the five address input fields together.
        /// </summary>
        private void EnableIPAddressSet(bool bEnable)
        {
            if (bEnable == true)
            {
                m_ocbWifiSet.ComponentProperty["Inp_IPAddress.Enabled"] = "True";
                m_ocbWifiSet.ComponentProperty["Inp_SubnetMask.Enabled"] = "True";
                m_ocbWifiSet.ComponentProperty["Inp_DefGateway.Enabled"] = "True";
                m_ocbWifiSet.ComponentProperty["Inp_PriDNS.Enabled"] = "True";
                m_ocbWifiSet.ComponentProperty["Inp_PriWINS.Enabled"] = "True";
            }
            else
            {
                m_ocbWifiSet.ComponentProperty["Inp_IPAddress.Enabled"] = "False";
                m_ocbWifiSet.ComponentProperty["Inp_SubnetMask.Enabled"] = "False";
                m_ocbWifiSet.ComponentProperty["Inp_DefGateway.Enabled"] = "False";
                m_ocbWifiSet.ComponentProperty["Inp_PriDNS.Enabled"] = "False";
                m_ocbWifiSet.ComponentProperty["Inp_PriWINS.Enabled"] = "False";
            }
        }

        /// <summary>
        /// Normalizes the field's text, writes the normalized form back into the field, and returns
        /// it. On a format error it clears the field and shows a message, but still returns the
        /// sentinel.
        /// </summary>
        private string CheckAndFormatIPString(string szInputFieldName)
        {
            string szOriginalIPString = m_ocbWifiSet.ComponentProperty[szInputFieldName + ".Value"];

            string szResultIPString = FormatIPString(szOriginalIPString);

            if (szResultIPString == IP_DEFAULT)
            {
                m_ocbWifiSet.ComponentProperty[szInputFieldName + ".Value"] = "";
                ShowMessageBox.Show(ResMap.Lookup("MMI:NETSET::IP_FormatErr"));
            }
            else
            {
                m_ocbWifiSet.ComponentProperty[szInputFieldName + ".Value"] = szResultIPString;
            }

            return szResultIPString;
        }

        private string FormatIPString(string szInput)
        {
            string szOutput = "";

            if (szInput == null)
            {
                return szOutput;
            }

            int nIPValue = 0;
            string[] aValue = szInput.Split(".". ToCharArray());
            if (aValue.Length == 4)
            {
                for (int nIndex = 0; nIndex < aValue.Length; nIndex++)
                {
                    string szValue = aValue[nIndex];
                    try
                    {
                        // Any parse exception, such as an empty or non-numeric part, also yields
                        // IP_DEFAULT.
                        nIPValue = Num.IntParse(szValue);
                        if (nIPValue < 0 || nIPValue > 255)
                        {
                            szOutput = IP_DEFAULT;
                            break;
                        }
                        else if (szOutput.Length == 0)
                        {
                            szOutput += nIPValue.ToString();
                        }
                        else
                        {
                            szOutput += "." + nIPValue.ToString();
                        }
                    }
                    catch
                    {
                        szOutput = IP_DEFAULT;
                        break;
                    }
                }
            }
            else
            {
                szOutput = IP_DEFAULT;
            }
            return szOutput;
        }

        /// <summary>
        /// When setup is done, all four setup buttons are disabled. Otherwise each button is
        /// enabled once its prerequisite is met, and a confirmed SSID setup disables every step
        /// including the preset.
        /// </summary>
        private void UpdateButtonStatus()
        {
            // Tests whether the stored text contains "True" rather than testing for exact
            // equality.
            if (m_WifiConfigInfo.szWifiSetup.IndexOf("True") > -1)
            {
                SetFenuButton("LoginWifiMudule", EBtn.Disable);
                SetFenuButton("ScanSSID", EBtn.Disable);
                SetFenuButton("ChooseSSID", EBtn.Disable);
                SetFenuButton("WifiConnect", EBtn.Disable);
            }
            else
            {
                // Login is offered only after a preset has stored the IP-init flag.
                if (m_WifiConfigInfo.szIPInit.IndexOf("True") > -1)
                {
                    SetFenuButton("LoginWifiMudule", EBtn.Enable);
                }
                if (m_bLoginSuccess)
                {
                    SetFenuButton("ScanSSID", EBtn.Enable);
                }
                if (m_bScanSuccess)
                {
                    SetFenuButton("ChooseSSID", EBtn.Enable);
                }
                if (m_bSSIDSelectOK)
                {
                    SetFenuButton("WifiConnect", EBtn.Enable);
                }
                // Checked last so it overrides the enables above after a successful connect in
                // this session.
                if (m_bSetupSSIDSuccess)
                {
                    SetFenuButton("WifiPreSet", EBtn.Disable);
                    SetFenuButton("LoginWifiMudule", EBtn.Disable);
                    SetFenuButton("ScanSSID", EBtn.Disable);
                    SetFenuButton("ChooseSSID", EBtn.Disable);
                    SetFenuButton("WifiConnect", EBtn.Disable);
                }
            }
        }

        #endregion

        #region MMIConfig_TR51

        /// <summary>
        /// Restores the SSID fields and status labels from the cached record: stored values and OK
        /// captions when setup is done, otherwise empty fields and not-yet captions.
        /// </summary>
        private void ReadWifiDataFromMMIConfig()
        {
            if (m_WifiConfigInfo.szWifiSetup.IndexOf("True") > -1)
            {
                m_ocbWifiSet.ComponentProperty["Inp_SSIDName.Value"] = m_WifiConfigInfo.szSSIDName;
                m_ocbWifiSet.ComponentProperty["Inp_Password.Value"] = m_WifiConfigInfo.szPassword;
                m_ocbWifiSet.ComponentProperty["Lab_ModuleStatue.ForeColor"] = "255, 0, 128";
                m_ocbWifiSet.ComponentProperty["Lab_ModuleStatue.Caption"] = ResMap.Lookup("MMI::WifiSet::BridgeMode");
                m_ocbWifiSet.ComponentProperty["Lab_ConnectStatus.ForeColor"] = "255, 0, 128";
                m_ocbWifiSet.ComponentProperty["Lab_ConnectStatus.Caption"] = ResMap.Lookup("MMI::WifiSet::WifiSSIDSetOk");
            }
            else
            {
                m_ocbWifiSet.ComponentProperty["Inp_SSIDName.Value"] = "";
                m_ocbWifiSet.ComponentProperty["Inp_Password.Value"] = "";
                m_ocbWifiSet.ComponentProperty["Lab_ModuleStatue.ForeColor"] = "0, 0, 0";
                m_ocbWifiSet.ComponentProperty["Lab_ModuleStatue.Caption"] = ResMap.Lookup("MMI::WifiSet::StillNotLogin");
                m_ocbWifiSet.ComponentProperty["Lab_ConnectStatus.ForeColor"] = "0, 0, 0";
                m_ocbWifiSet.ComponentProperty["Lab_ConnectStatus.Caption"] = ResMap.Lookup("MMI::WifiSet::StillNotSetWifiConnect");
            }
        }

        /// <summary>
        /// Builds a new record from the chosen type and stores it in config slot 0, replacing the
        /// previous one.
        /// </summary>
        private void WriteWifiDataToMMIConfig(EConfigPutDataType nType)
        {
            string szSSIDName = "";
            string szPassword = "";
            MMIConfig.WifiConfigInfo.WifiPlace wifiConfigInfo = new MMIConfig.WifiConfigInfo.WifiPlace();
            switch (nType)
            {
                case EConfigPutDataType.RESET:
                    wifiConfigInfo.szSSIDName = "";
                    wifiConfigInfo.szPassword = "";
                    wifiConfigInfo.szIPInit = "True";
                    wifiConfigInfo.szWifiSetup = "False";
                    break;
                case EConfigPutDataType.SETUPOK:
                    szSSIDName = m_ocbWifiSet.ComponentProperty["Inp_SSIDName.Value"];
                    szPassword = m_ocbWifiSet.ComponentProperty["Inp_Password.Value"];
                    wifiConfigInfo.szSSIDName = szSSIDName;
                    wifiConfigInfo.szPassword = szPassword;
                    wifiConfigInfo.szIPInit = "False";
                    wifiConfigInfo.szWifiSetup = "True";
                    break;
                default:
                    break;
            }

            MMIConfig.WifiConfigInfo.PutWifiPlace(0, wifiConfigInfo);
            // Re-reads slot 0 so later button and label decisions use what was actually stored.
            m_WifiConfigInfo = MMIConfig.WifiConfigInfo.GetWifiPlace(0);
        }

        #endregion

    }
}
