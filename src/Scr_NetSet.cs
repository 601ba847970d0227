/*
 * Shows and edits the settings of each network adapter, one adapter per page, and the shared
 * remote folder (computer, folder, user and password) on an OCBrowser page. Each time the screen
 * is shown, LoadNetworkInfo reloads the folder fields from MMIConfig, refreshes the adapter list
 * from NetworkSetting, tries to connect to the network folder and shows the status code. PageUp
 * and PageDown then move between adapters. Edits are checked when the editor closes and kept only
 * in m_AdapterList until the DoNetInputOk action saves the folder to MMIConfig, pushes the
 * adapters to NetworkSetting, recreates the CNC connection and applies the change. When Disk2_ID
 * is 4, a background thread retries the folder connection while the screen is hidden.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Calleno.OpenCNC.Threading;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Authority;
using Paths = Calleno.MMICommon.Paths;
using Calleno.OpenCNC;
using static Calleno.MMICommon.Tools.CE;
using System.Collections.Generic;
using System.IO;

namespace Calleno.MMICommon
{
    internal class Scr_NetSet :
        ScreenBase
    {
        private OCBrowser m_ocbNetSet;

        /// <summary>
        /// Evaluated when the object is built, before the constructor body, so CreateScreen already
        /// sees it. It decides whether the retry thread and its event exist, and On_Show and
        /// On_Hide only touch m_tWait when it is true.
        /// </summary>
        Boolean m_bShareFolder = (Machine.Param.Disk2_ID == 4);

        const string IP_DEFAULT = "0.0.0.0";

        /// <summary>
        /// Working copy of the adapter records. Edits land here and reach the system only through
        /// NetworkSetOK.
        /// </summary>
        private List<NetworkSetting.CallenoIP_ADAPTER_INFO> m_AdapterList;
        /// <summary>
        /// Highest valid page index. LoadNetworkInfo sets it to Count - 1 on every show, so with 3
        /// adapters it is 2, and with none it is -1.
        /// </summary>
        private int m_nMaxAdapterIndex;
        /// <summary>
        /// Zero-based index of the adapter on display; the page shows this value plus one.
        /// </summary>
        private int m_nCurrentPageIndex;

        private MMI_Thread m_tAutoTry;
        /// <summary>
        /// Gate for AutoTryConnect. It starts signaled, On_Show resets it so the loop blocks at its
        /// next WaitOne, and On_Hide sets it again so retries resume while the screen is hidden.
        /// </summary>
        private System.Threading.ManualResetEvent m_tWait;

        #region Global Screen Functions

        public Scr_NetSet()
        {
            CreateScreen();
            InitFenuActionDic();
        }

        #endregion

        #region General Functions
        /// <summary>
        /// Stops page updates, then lets the background retry loop run again when the shared-folder
        /// mode is on.
        /// </summary>
        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            m_ocbNetSet.UnRegisterPageUpdateInfo();
            m_ocbNetSet.RefreshEnabled = false;

            if (m_bShareFolder)
            {
                m_tWait.Set();
            }
            
        }

        

        /// <summary>
        /// Pages through the adapters with wrap-around. With max index 2, PageDown from 2 gives 3,
        /// which wraps to 0, and PageUp from 0 gives -1, which wraps to 2. With no adapters,
        /// UpdateIPInfo returns at once and nothing is redrawn.
        /// </summary>
        protected internal override void On_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.PageDown:
                    {
                        m_nCurrentPageIndex++;
                        if(m_nCurrentPageIndex > m_nMaxAdapterIndex)
                        {
                            m_nCurrentPageIndex = 0;
                        }
                        UpdateIPInfo();
                    }
                    break;
                case Keys.PageUp:
                    {
                        m_nCurrentPageIndex--;
                        if (m_nCurrentPageIndex < 0)
                        {
                            m_nCurrentPageIndex = m_nMaxAdapterIndex;
                        }
                        UpdateIPInfo();                        
                    }
                    break;
            }
        }

        protected internal override void SetChildFocus()
        {
            m_ocbNetSet.Focus();
        }

        /// <summary>
        /// Creates the browser to fill the screen, hooks the edit-request and editor-close handlers
        /// that together track which field is being edited, and loads the page layout. Refresh
        /// stays off until On_Show turns it on.
        /// </summary>
        protected override void On_Init()
        {
            // Create OCBrowser
            m_ocbNetSet = new OCBrowser();
            this.AddBrowserControlIntoScreen(m_ocbNetSet);
            m_ocbNetSet.ScreenStretchType = (int) MMIConfig.ScreenStretchType;
            m_ocbNetSet.Location = new System.Drawing.Point(0, 0);
            m_ocbNetSet.Size = new System.Drawing.Size(this.Width, this.Height);
            m_ocbNetSet.RefreshEnabled = false;
            m_ocbNetSet.Text = "ocBrowser1";
            m_ocbNetSet.OnRequestEdit += new OCBrowser.RequestEditEventHandler(OCB_NetSet_OnRequestEdit);
            m_ocbNetSet.OnEditorClose += new OCBrowser.EditorCloseEventHandler(OCB_NetSet_OnEditorClose);

            // Load ScreenFile
            string szFileName = Paths.Res.RePath("Screen\\NetSet\\Brw_NetSet_Main.xml");
            m_ocbNetSet.LoadPage(szFileName, true);
        }

        protected override void On_Show()
        {

            // Resetting before LoadNetworkInfo stops the retry loop at its next WaitOne, so while
            // the screen is shown only LoadNetworkInfo connects. A pass already past WaitOne still
            // runs to its end.
            if (m_bShareFolder)
            {
                m_tWait.Reset();
            }

            LoadNetworkInfo();

            m_ocbNetSet.RegisterPageUpdateInfo();
            m_ocbNetSet.RefreshEnabled = true;
            // The total shown is max index + 1, which is the adapter count that LoadNetworkInfo
            // set just above.
            m_ocbNetSet.ComponentProperty["Lab_TotalPortNum.Caption"] = (m_nMaxAdapterIndex + 1).ToString();
            UpdateIPInfo();
            m_ocbNetSet.Focus();
            PutMainTitle("STR::Fenu::Parameter::NetworkSet");
        }

        private void InitFenuActionDic()
        {
            // Maps the action names to their handlers.
            AddAction("DoNetworkSet", this.DoNetworkSet);
            AddAction("DoNetInputOk", this.DoNetInputOk);     
        }

        #endregion

        #region Local Functions

        /// <summary>
        /// Runs from the constructor. It sets the size and names, takes a first adapter list and,
        /// when m_bShareFolder is true, starts the retry thread with its gate already open, so
        /// retries begin before the screen is first shown. On_Show recomputes m_nMaxAdapterIndex
        /// from a fresh list before any page is drawn.
        /// </summary>
        private void CreateScreen()
        {           
            this.ClientSize = Tools.ReLayout.Size(560, 350);
            ScreenName = "NetSet";
            m_szHelpFile = ScreenName;
            m_nMaxAdapterIndex = 0;
            m_nCurrentPageIndex = 0;
            m_AdapterList = NetworkSetting.GetAdapterInfo();
            m_nMaxAdapterIndex = m_AdapterList.Count;
            if(m_bShareFolder)
            {
                m_tAutoTry = new MMI_Thread(AutoTryConnect);
                m_tWait = new System.Threading.ManualResetEvent(true);
                m_tAutoTry.Priority = MMI_ThreadPriority.Normal;
                m_tAutoTry.Start();
            }
        }
        /// <summary>
        /// Endless loop on its own thread. Each pass waits at the gate and sleeps 5 s. If the
        /// Ncfiles network directory is missing, it calls ConnectToNetDir and sleeps another 10 s,
        /// so a missing folder is retried at most once every 15 s.
        /// </summary>
        private void AutoTryConnect()
        {
            while(true)
            {
                m_tWait.WaitOne();
                MMI_Thread.Sleep(5000);
                if(!Directory.Exists("\\Network\\Cnc\\Ncfiles"))
                {
                    NetDir.API.ConnectToNetDir();
                    MMI_Thread.Sleep(10000);
                }
            }
        }
        /// <summary>
        /// A user without the EditNetworkSet right gets RaiseReadInputLine, and the request is
        /// flagged as handled. Otherwise the component name is kept in m_szFocusComponent so
        /// OCB_NetSet_OnEditorClose knows which field to read back.
        /// </summary>
        private void OCB_NetSet_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            if (!AuthoManager.CheckActionValid("EditNetworkSet"))
            {
                RaiseReadInputLine();
                e.bHandled = true;
            }
            else
            {
                m_szFocusComponent = e.ComponentName;
            }
        }

        /// <summary>
        /// Reads the edited field back into the current adapter record. Each address goes to the
        /// static member or to its _DHCP member according to the adapter's nDHCPEnable, matching
        /// what UpdateIPInfo displays. A component outside the switch leaves the record unchanged.
        /// </summary>
        private void OCB_NetSet_OnEditorClose(object sender, OCBrowser.EditorCloseEventArgs e)
        {
            if (m_AdapterList == null || m_AdapterList.Count == 0)
                return;
            NetworkSetting.CallenoIP_ADAPTER_INFO AdapterInfo = m_AdapterList[m_nCurrentPageIndex];
            switch (m_szFocusComponent)
            {
                case "Inp_IsEnableDHCP":
                    {
                        string szDHCP = m_ocbNetSet.ComponentProperty["Inp_IsEnableDHCP.Value"];
                        // Non-numeric input for the DHCP flag is treated as 0, which after the
                        // redraw shows the static values with editable fields.
                        if (!Num.isNumber(szDHCP))
                            szDHCP = "0";
                        AdapterInfo.nDHCPEnable = Num.IntParse(szDHCP);
                    }
                    break;
                case "Inp_IPAddress":
                    {
                        if(AdapterInfo.nDHCPEnable == 0)
                        {
                            AdapterInfo.IPAddress = CheckAndFormatIPString("Inp_IPAddress");
                        }
                        else
                        {
                            AdapterInfo.IPAddress_DHCP = CheckAndFormatIPString("Inp_IPAddress");
                        }
                    }
                    break;
                case "Inp_SubnetMask":
                    {
                        if (AdapterInfo.nDHCPEnable == 0)
                        {
                            AdapterInfo.SubNetMask = CheckAndFormatIPString("Inp_SubnetMask");
                        }
                        else
                        {
                            AdapterInfo.SubNetMask_DHCP = CheckAndFormatIPString("Inp_SubnetMask");
                        }
                    }
                    break;
                case "Inp_DefGateway":
                    {
                        if (AdapterInfo.nDHCPEnable == 0)
                        {
                            AdapterInfo.DefaultGateway = CheckAndFormatIPString("Inp_DefGateway");
                        }
                        else
                        {
                            AdapterInfo.DefaultGateway_DHCP = CheckAndFormatIPString("Inp_DefGateway");
                        }
                    }
                    break;
                case "Inp_PriDNS":
                    {
                        if (AdapterInfo.nDHCPEnable == 0)
                        {
                            AdapterInfo.DNS = CheckAndFormatIPString("Inp_PriDNS");
                        }
                        else
                        {
                            AdapterInfo.DNS_DHCP = CheckAndFormatIPString("Inp_PriDNS");
                        }
                    }
                    break;
                case "Inp_PriWINS":
                    {
                        if (AdapterInfo.nDHCPEnable == 0)
                        {
                            AdapterInfo.WINS = CheckAndFormatIPString("Inp_PriWINS");
                        }
                        else
                        {
                            AdapterInfo.WINS_DHCP = CheckAndFormatIPString("Inp_PriWINS");
                        }
                    }
                    break;
                default:
                    break;
            }
            // The record is stored back by index, so the edit persists whether the adapter type is
            // copied by value or shared by reference. UpdateIPInfo then redraws, which also
            // enables or disables the address fields if the DHCP flag changed.
            m_AdapterList[m_nCurrentPageIndex] = AdapterInfo;
            UpdateIPInfo();           
            m_ocbNetSet.Focus();
        }

        /// <summary>
        /// Format an IP address string as standard format.
        /// </summary>
        /// <param name="szInput">Input an IP address string.</param>
        /// <returns>A string of formatted IP address, or return IP_DEFAULT if szInput is not a valid IP address  </returns>
        private string FormatIPString(string szInput)
        {
            // A null input returns this empty string instead of IP_DEFAULT, so the caller writes
            // an empty field and shows no message.
            string szFormated = "";
            if (szInput == null)
            {
                return (szFormated);
            }

            // The input must split into exactly four parts; "1.2.3" or "1.2.3.4.5" yields
            // IP_DEFAULT.
            string[] strIPSegment = szInput.Split(@".".ToCharArray());
            int nIPSeg;

            if (strIPSegment.Length == 4)
            {
                foreach (string str in strIPSegment)
                {
                    try
                    {
                        nIPSeg = Num.IntParse(str);
                        if (nIPSeg < 0 || nIPSeg > 255)
                        {
                            szFormated = IP_DEFAULT;
                            break;
                        }
                        if (szFormated.Length == 0)
                        {
                            szFormated += nIPSeg.ToString();
                        }
                        else
                        {
                            szFormated += "." + nIPSeg.ToString();
                        }
                    }
                    catch
                    {
                        szFormated = IP_DEFAULT;
                        break;
                    }
                }
            }
            else
            {
                szFormated = IP_DEFAULT;
            }

            return (szFormated);
        }

        /// <summary>
        /// Check whether the value in inputfield is a valid IP address.
        /// </summary>
        /// <param name="szInputFieldName"></param>
        /// <returns>A string of formatted IP address, or return IP_DEFAULT if szInput is not a valid IP address  </returns>
        private string CheckAndFormatIPString(string szInputFieldName)
        {
            // On success the normalized address is written back into the field; on failure the
            // field is cleared and the format error is shown. Either way, the caller stores the
            // returned string in the adapter record.
            string szIPValue = m_ocbNetSet.ComponentProperty[szInputFieldName + ".Value"];
            string szIPFormated = FormatIPString(szIPValue);
            if (szIPFormated == IP_DEFAULT)
            {
                m_ocbNetSet.ComponentProperty[szInputFieldName + ".Value"] = "";
                ShowMessageBox.Show(ResMap.Lookup("MMI:NETSET::IP_FormatErr"));
            }
            else
            {
                m_ocbNetSet.ComponentProperty[szInputFieldName + ".Value"] = szIPFormated;
            }
            return szIPFormated;
        }
        /// <summary>
        /// The address fields are editable only for a static configuration; UpdateIPInfo passes
        /// false while DHCP is on.
        /// </summary>
        private void EnableIPAddressSet(Boolean bEnable)
        {
            if(bEnable)
            {
                m_ocbNetSet.ComponentProperty["Inp_IPAddress.Enabled"] = "True";
                m_ocbNetSet.ComponentProperty["Inp_SubnetMask.Enabled"] = "True";
                m_ocbNetSet.ComponentProperty["Inp_DefGateway.Enabled"] = "True";
                m_ocbNetSet.ComponentProperty["Inp_PriDNS.Enabled"] = "True";
                m_ocbNetSet.ComponentProperty["Inp_PriWINS.Enabled"] = "True";
            }
            else
            {
                m_ocbNetSet.ComponentProperty["Inp_IPAddress.Enabled"] = "False";
                m_ocbNetSet.ComponentProperty["Inp_SubnetMask.Enabled"] = "False";
                m_ocbNetSet.ComponentProperty["Inp_DefGateway.Enabled"] = "False";
                m_ocbNetSet.ComponentProperty["Inp_PriDNS.Enabled"] = "False";
                m_ocbNetSet.ComponentProperty["Inp_PriWINS.Enabled"] = "False";
            }
        }

        // convert all input Strings to corresponding Structure 
        private void NetworkSetOK()
        {
            // The remote folder goes to MMIConfig first. Then the whole adapter list, including
            // pages that were never shown, is handed to NetworkSetting.
            WriteRemoteDataToMMIConfig();
            NetworkSetting.SetAdpaterInfo(m_AdapterList);
        }

        # endregion

        #region Actions on Fenu

        private void DoNetworkSet(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
        }

        /// <summary>
        /// Saves and flushes the config before dropping and re-adding the CNC connection. The
        /// connection is re-added from network place 0, which WriteRemoteDataToMMIConfig has just
        /// replaced, so it uses the values entered on the page. The adapter changes are applied
        /// last.
        /// </summary>
        private void DoNetInputOk(object sender, EventArgs e)
        {
            NetworkSetOK();
            MMIConfig.ConfigInfo.Flush();
            NetDir.API.CancelConnection("CNC");
            MMIConfig.ConfigInfo.NetPlace place = MMIConfig.ConfigInfo.GetNetWorkPlace(0);
            NetDir.API.AddConnection(place.szRemoteName, "CNC", place.szUserName, place.szPassword);
            NetworkSetting.ApplyNetChange();
            m_ocbNetSet.Focus();
        }

        #endregion

        /// <summary>
        /// 從MMIConfig 讀取Remote 遠端資訊
        /// </summary>
        private void ReadRemoteDataFromMMIConfig()
        {
            // This screen reads and writes only network place 0.
            MMIConfig.ConfigInfo.NetPlace place = MMIConfig.ConfigInfo.GetNetWorkPlace(0);
            
            if (place.szRemoteName != null && place.szRemoteName.Length != 0)
            {
                // A UNC name such as \\HOST\share splits on backslashes into "", "", "HOST" and
                // "share", so parts 2 and 3 are the computer and the folder. Any other shape
                // blanks both fields. An empty remote name leaves all four fields as they were.
                string[] szTryAddress = place.szRemoteName.Split(new char[]{'\\'});
                if (szTryAddress.Length == 4)
                {
                    m_ocbNetSet.ComponentProperty["Input_PCName.Value"] = szTryAddress[2];
                    m_ocbNetSet.ComponentProperty["Input_DirName.Value"] = szTryAddress[3];
                }
                else
                {
                    m_ocbNetSet.ComponentProperty["Input_PCName.Value"] = "";
                    m_ocbNetSet.ComponentProperty["Input_DirName.Value"] = "";
                }

                m_ocbNetSet.ComponentProperty["Input_UserName.Value"] = place.szUserName;
                m_ocbNetSet.ComponentProperty["Input_DirPassword.Value"] = place.szPassword;
                NetDir.API.szRemoteFolder = place.szRemoteName;
            }
        }

        /// <summary>
        /// 整理 並 寫入User Input資訊進MMIConfig
        /// </summary>
        private void WriteRemoteDataToMMIConfig()
        {
            string szComputerName = m_ocbNetSet.ComponentProperty["Input_PCName.Value"];
            string szFolderName = m_ocbNetSet.ComponentProperty["Input_DirName.Value"];
            string szUserName = m_ocbNetSet.ComponentProperty["Input_UserName.Value"];
            string szDirPassword = m_ocbNetSet.ComponentProperty["Input_DirPassword.Value"];

            // Builds the UNC name that ReadRemoteDataFromMMIConfig later splits again. For
            // example, computer " HOST " and folder "share" give \\HOST\share after trimming. The
            // user name and password are stored untrimmed.
            string szFullPath = @"\\" + szComputerName.Trim() + @"\" + szFolderName.Trim();

            MMIConfig.ConfigInfo.NetPlace place = new MMIConfig.ConfigInfo.NetPlace();
            place.szRemoteName = szFullPath;
            place.szUserName = szUserName;
            place.szPassword = szDirPassword;
            MMIConfig.ConfigInfo.szRemoteComputerName = szComputerName.Trim();
            // The folder name is also kept on its own, so the example above gives \share\. here.
            MMIConfig.ConfigInfo.szRemoteFolderName = @"\" + szFolderName.Trim() + @"\.";
            MMIConfig.ConfigInfo.PutNetWorkPlace(0, place);
        }

        private void LoadNetworkInfo()
        {
            //將Default Computer Name顯示在browser上
            ReadRemoteDataFromMMIConfig();

            //Show Sub Net Setting state
            m_ocbNetSet.ComponentProperty["Lab_NetStatusValue.Caption"] = "Code：" + NetDir.API.nStatusCode.ToString();
            // The status caption first shows the last known code. Then NetworkSetting is refreshed
            // and the adapter list reloaded, which resets the page to the first adapter.
            NetworkSetting.Refresh();
            m_AdapterList = NetworkSetting.GetAdapterInfo();
            m_nMaxAdapterIndex = m_AdapterList.Count - 1;
            m_nCurrentPageIndex = 0;
            // The connection attempt runs synchronously while the screen opens. Any exception from
            // the FTP path, the connect or the status lookup is shown in a message box instead of
            // leaving On_Show.
            try
            {
                m_ocbNetSet.ComponentProperty["Lab_SharedFolderPath.Caption"] = FTP.DefaultPath;

                NetDir.API.ConnectToNetDir();
                string szNetworkStatus = "Code：" + NetDir.API.nStatusCode.ToString() + " " + NetDir.API.Interpretation(NetDir.API.nStatusCode);
                m_ocbNetSet.ComponentProperty["Lab_NetStatusValue.Caption"] = szNetworkStatus;
            }
            catch (Exception e)
            {
                ShowMessageBox.Show(e.Message,"Network Setting");
                m_ocbNetSet.Focus();
            }

        }

        /// <summary>
        /// Draws the current adapter, showing the static or the _DHCP values depending on
        /// nDHCPEnable and locking the fields while DHCP is on. With no adapters it returns early
        /// and leaves the page as it was.
        /// </summary>
        private void UpdateIPInfo()
        {
            if (m_AdapterList == null || m_AdapterList.Count == 0)
                return;
            m_ocbNetSet.ComponentProperty["Lab_CurPortNum.Caption"] = (m_nCurrentPageIndex + 1).ToString();
            NetworkSetting.CallenoIP_ADAPTER_INFO AdapterInfo = m_AdapterList[m_nCurrentPageIndex];
            m_ocbNetSet.ComponentProperty["Inp_IsEnableDHCP.Value"] = AdapterInfo.nDHCPEnable.ToString();
            if(AdapterInfo.nDHCPEnable == 0)            
            {
                m_ocbNetSet.ComponentProperty["Inp_IPAddress.Value"] = AdapterInfo.IPAddress;
                m_ocbNetSet.ComponentProperty["Inp_SubnetMask.Value"] = AdapterInfo.SubNetMask;
                m_ocbNetSet.ComponentProperty["Inp_DefGateway.Value"] = AdapterInfo.DefaultGateway;
                m_ocbNetSet.ComponentProperty["Inp_PriDNS.Value"] = AdapterInfo.DNS;
                m_ocbNetSet.ComponentProperty["Inp_PriWINS.Value"] = AdapterInfo.WINS;
                EnableIPAddressSet(true);
            }
            else
            {
                m_ocbNetSet.ComponentProperty["Inp_IPAddress.Value"] = AdapterInfo.IPAddress_DHCP;
                m_ocbNetSet.ComponentProperty["Inp_SubnetMask.Value"] = AdapterInfo.SubNetMask_DHCP;
                m_ocbNetSet.ComponentProperty["Inp_DefGateway.Value"] = AdapterInfo.DefaultGateway_DHCP;
                m_ocbNetSet.ComponentProperty["Inp_PriDNS.Value"] = AdapterInfo.DNS_DHCP;
                m_ocbNetSet.ComponentProperty["Inp_PriWINS.Value"] = AdapterInfo.WINS_DHCP;
                EnableIPAddressSet(false);
            }
        }
    }
}
