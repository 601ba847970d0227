/*
 * Edits the remote-connection settings kept in the DipoleSettings XML file (server IP, retry
 * count, retry delay, time-out) through an OCBrowser page. On_Init and On_Show read the file into
 * both working and original fields, editor-close events copy an edited input into its working
 * field, and the connect actions write the working values plus a TransferMode of 0, 1 or 2 back to
 * the file, while DoUndo restores the originals. The nested static ConfigFile loads the XML once
 * and saves it after every write.
 */
namespace Calleno.MMICommon
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Xml;
    using Calleno.MMICommon.Authority;
    using Calleno.MMICommon.Dipole;
    using Calleno.MMICommon.Tools;
    using Calleno.OpenCNC;
    using Calleno.OpenCNC.Forms;
    using Control = Calleno.OpenCNC.Forms.Control;

    internal class Scr_ClientConf : ScreenBase
    {
        /// <summary>
        /// Working values, updated when an editor closes and written by the connect actions;
        /// TransferMode has no working copy because each action writes a fixed one.
        /// </summary>
        private string m_szServerIP = "";
        private string m_szErrRetry = "";
        private string m_szErrWait = "";
        private string m_szTimeOut = "";

        private OCBrowser m_ocbNetworkConnect;

        /// <summary>
        /// Snapshot from the last On_Init or On_Show; On_Show also copies these into the inputs.
        /// </summary>
        private string m_szOrgServerIP = "";
        private string m_szOrgErrRetry = "";
        private string m_szOrgErrWait = "";
        private string m_szOrgTransferMode = "";
        private string m_szOrgTimeOut = "";
        /// <summary>
        /// Name of the browser component that last took focus; OnEditorClose uses it to choose
        /// which working field to update.
        /// </summary>
        private string m_szEditField;

        public Scr_ClientConf()
        {
            CreateScreen();
            InitFenuActionDic();
        }

        /// <summary>
        /// Browser refresh stays off while hidden; On_Show turns it back on.
        /// </summary>
        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            m_ocbNetworkConnect.RefreshEnabled = false;
        }

        internal protected override void SetChildFocus()
        {
            m_ocbNetworkConnect.Focus();
        }

        /// <summary>
        /// Builds a browser filling the screen, hooks its events and loads the page with refresh
        /// off; the file is read here and again in On_Show, but only On_Show fills the inputs.
        /// </summary>
        protected override void On_Init()
        {
            m_ocbNetworkConnect = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbNetworkConnect);
            m_ocbNetworkConnect.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbNetworkConnect.Location = new Point(0, 0);
            m_ocbNetworkConnect.Size = new Size(this.Width, this.Height);
            m_ocbNetworkConnect.BorderStyle = BorderStyle.None;

            m_ocbNetworkConnect.OnHintChanged +=
               new OCBrowser.HintChangedEventHandler(m_ocbNetworkConnect_OnHintChanged);
            m_ocbNetworkConnect.OnFocusChanged +=
                new OCBrowser.BrowserEventHandler(m_ocbNetworkConnect_OnFocusChanged);
            m_ocbNetworkConnect.OnRequestEdit +=
                new OCBrowser.RequestEditEventHandler(m_ocbNetworkConnect_OnRequestEdit);
            m_ocbNetworkConnect.OnEditorClose +=
                new OCBrowser.EditorCloseEventHandler(m_ocbNetworkConnect_OnEditorClose);

            m_ocbNetworkConnect.RefreshEnabled = false;
            // On any exception a fixed message is shown; the working copies are assigned only
            // after all five reads succeed, so otherwise they keep their earlier values.
            try
            {
                m_ocbNetworkConnect.LoadPage(Paths.Res.RePath("Screen\\ClientConf\\Brw_ClientConf_RemoteConnSet.xml"), true);

                m_szOrgServerIP = ConfigFile.GetConfigNodeValue("ServerIP");
                m_szOrgErrRetry = ConfigFile.GetConfigNodeValue("RetryMax");
                m_szOrgErrWait = ConfigFile.GetConfigNodeValue("DelayTime");
                m_szOrgTransferMode = ConfigFile.GetConfigNodeValue("TransferMode");
                m_szOrgTimeOut = ConfigFile.GetConfigNodeValue("TimeOut");

                m_szServerIP = m_szOrgServerIP;
                m_szErrRetry = m_szOrgErrRetry;
                m_szErrWait = m_szOrgErrWait;
                m_szTimeOut = m_szOrgTimeOut;
            }
            catch
            {
                ShowMessageBox.Show("Error: Scr_NetConn => On_Load");
            }
        }

        /// <summary>
        /// Runs on every show, so unsaved edits are dropped and the Undo snapshot matches the file
        /// as it is now.
        /// </summary>
        protected override void On_Show()
        {
            try
            {
                m_ocbNetworkConnect.LoadPage(Paths.Res.RePath("Screen\\ClientConf\\Brw_ClientConf_RemoteConnSet.xml"), true);

                m_szOrgServerIP = ConfigFile.GetConfigNodeValue("ServerIP");
                m_szOrgErrRetry = ConfigFile.GetConfigNodeValue("RetryMax");
                m_szOrgErrWait = ConfigFile.GetConfigNodeValue("DelayTime");
                m_szOrgTransferMode = ConfigFile.GetConfigNodeValue("TransferMode");
                m_szOrgTimeOut = ConfigFile.GetConfigNodeValue("TimeOut");

                m_szServerIP = m_szOrgServerIP;
                m_szErrRetry = m_szOrgErrRetry;
                m_szErrWait = m_szOrgErrWait;
                m_szTimeOut = m_szOrgTimeOut;

                m_ocbNetworkConnect.ComponentValue["Inp_ServerIP"] = m_szOrgServerIP;
                m_ocbNetworkConnect.ComponentValue["Inp_ErrRetry"] = m_szOrgErrRetry;
                m_ocbNetworkConnect.ComponentValue["Inp_RetryWait"] = m_szOrgErrWait;
                m_ocbNetworkConnect.ComponentValue["Inp_TimeOut"] = m_szOrgTimeOut;

                // Refresh is turned on only after the inputs hold the file values.
                m_ocbNetworkConnect.RefreshEnabled = true;

                m_ocbNetworkConnect.Focus();
            }
            catch
            {
                ShowMessageBox.Show("Error: Scr_NetConn => On_Show");
            }
        }

        protected override void OnResize(EventArgs e)
        {
            // The null check covers resizes before On_Init creates the browser, such as the one
            // from setting ClientSize in CreateScreen.
            Rectangle clientRect = GetClientRect();

            if (m_ocbNetworkConnect != null)
            {
                m_ocbNetworkConnect.Location = new Point(clientRect.X,
                                                               clientRect.Y);
                m_ocbNetworkConnect.Size = new Size(clientRect.Width,
                                                           clientRect.Height);
            }
            base.OnResize(e);
        }

        /// <summary>
        /// Registers each handler with the screen base under its action name.
        /// </summary>
        private void InitFenuActionDic()
        {
            AddAction("DoConnectRemoteServer", this.DoConnectRemoteServer);
            AddAction("DoTestConnect", this.DoTestConnect);
            AddAction("DoRemoteConnect", this.DoRemoteConnect);
            AddAction("DoKernelConnect", this.DoKernelConnect);
            AddAction("DoAutoConnect", this.DoAutoConnect);
            AddAction("DoUndo", this.DoUndo);
        }

        /// <summary>
        /// Tests the working IP and time-out, not the saved ones; Convert.ToUInt32 throws for an
        /// empty or non-numeric time-out such as "" or "abc", which the catch reports.
        /// </summary>
        private void DoTestConnect(object sender, EventArgs e)
        {
            try
            {
                Frm_ClientErrorConf.TestConnect(m_szServerIP, Convert.ToUInt32(m_szTimeOut));
            }
            catch
            {
                ShowMessageBox.Show("Error: Scr_NetConn => ProcessAction");
            }
        }

        /// <summary>
        /// An empty working IP is refused before anything is written; otherwise the working values
        /// are stored with TransferMode 1.
        /// </summary>
        private void DoRemoteConnect(object sender, EventArgs e)
        {
            if (m_szServerIP == "")
            {
                ShowMessageBox.Show(ResMap.Lookup("Browser::RemoteConnSet::UnSetRemoteKernelIp"));
                return;
            }
            try
            {
                // Each call saves the whole file, so five saves run per action; a failure inside
                // one is reported by ConfigFile itself and the later calls still run.
                ConfigFile.SetConfigNodeValue("ServerIP", m_szServerIP);
                ConfigFile.SetConfigNodeValue("RetryMax", m_szErrRetry);
                ConfigFile.SetConfigNodeValue("DelayTime", m_szErrWait);
                ConfigFile.SetConfigNodeValue("TimeOut", m_szTimeOut);
                ConfigFile.SetConfigNodeValue("TransferMode", "1");
            }
            catch
            {
                ShowMessageBox.Show("Error: Scr_NetConn => ProcessAction");
            }

            ShowMessageBox.Show(ResMap.Lookup("Browser::RemoteConnSet::SetRemoteKernel"));
        }

        /// <summary>
        /// Only raises the screen switch; nothing is written.
        /// </summary>
        private void DoConnectRemoteServer(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
        }

        /// <summary>
        /// Unlike DoRemoteConnect and DoAutoConnect there is no IP check: TransferMode 0 is stored
        /// with whatever working values exist, empty ones included.
        /// </summary>
        private void DoKernelConnect(object sender, EventArgs e)
        {
            try
            {
                ConfigFile.SetConfigNodeValue("ServerIP", m_szServerIP);
                ConfigFile.SetConfigNodeValue("RetryMax", m_szErrRetry);
                ConfigFile.SetConfigNodeValue("DelayTime", m_szErrWait);
                ConfigFile.SetConfigNodeValue("TimeOut", m_szTimeOut);
                ConfigFile.SetConfigNodeValue("TransferMode", "0");
            }
            catch
            {
                ShowMessageBox.Show("Error: Scr_NetConn => ProcessAction");
            }

            ShowMessageBox.Show(ResMap.Lookup("Browser::RemoteConnSet::SetLocalKernel"));
        }

        /// <summary>
        /// Same check and writes as DoRemoteConnect, but stores TransferMode 2.
        /// </summary>
        private void DoAutoConnect(object sender, EventArgs e)
        {
            if (m_szServerIP == "")
            {
                ShowMessageBox.Show(ResMap.Lookup("Browser::RemoteConnSet::UnSetRemoteKernelIp"));
                return;
            }
            try
            {
                ConfigFile.SetConfigNodeValue("ServerIP", m_szServerIP);
                ConfigFile.SetConfigNodeValue("RetryMax", m_szErrRetry);
                ConfigFile.SetConfigNodeValue("DelayTime", m_szErrWait);
                ConfigFile.SetConfigNodeValue("TimeOut", m_szTimeOut);
                ConfigFile.SetConfigNodeValue("TransferMode", "2");
            }
            catch
            {
                ShowMessageBox.Show("Error: Scr_NetConn => ProcessAction");
            }

            ShowMessageBox.Show(ResMap.Lookup("Browser::RemoteConnSet::SetRemoteKernelatLan"));
        }

        private void DoUndo(object sender, EventArgs e)
        {
            try
            {
                // Writes back the values captured at the last load or show, including transfer
                // mode, and resets the inputs and the working fields to them.
                ConfigFile.SetConfigNodeValue("ServerIP", m_szOrgServerIP);
                ConfigFile.SetConfigNodeValue("RetryMax", m_szOrgErrRetry);
                ConfigFile.SetConfigNodeValue("DelayTime", m_szOrgErrWait);
                ConfigFile.SetConfigNodeValue("TimeOut", m_szOrgTimeOut);
                ConfigFile.SetConfigNodeValue("TransferMode", m_szOrgTransferMode);
            }
            catch
            {
                ShowMessageBox.Show("Error: Scr_NetConn => ProcessAction");
            }

            // Inputs and working fields are reset after the write, so the screen shows the
            // snapshot again.
            m_ocbNetworkConnect.ComponentValue["Inp_ServerIP"] = m_szOrgServerIP;
            m_ocbNetworkConnect.ComponentValue["Inp_ErrRetry"] = m_szOrgErrRetry;
            m_ocbNetworkConnect.ComponentValue["Inp_RetryWait"] = m_szOrgErrWait;
            m_ocbNetworkConnect.ComponentValue["Inp_TimeOut"] = m_szOrgTimeOut;

            m_szServerIP = m_szOrgServerIP;
            m_szErrRetry = m_szOrgErrRetry;
            m_szErrWait = m_szOrgErrWait;
            m_szTimeOut = m_szOrgTimeOut;
        }

        private void CreateScreen()
        {
            // Setting ClientSize here raises OnResize before the browser exists; the help file
            // takes the screen name.
            ClientSize = ReLayout.Size(724, 410);
            ScreenName = "ClientConf";
            m_szHelpFile = ScreenName;
        }

        private void m_ocbNetworkConnect_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            // Forwards the browser's current hint line to the screen base.
            RaisePutHint(null, new HintEventArgs(m_ocbNetworkConnect.HintLine));
        }

        private void m_ocbNetworkConnect_OnFocusChanged(object sender,
                                                              OCBrowser.BrowserEventArgs e)
        {
            m_szEditField = e.ComponentName;
        }

        private void m_ocbNetworkConnect_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            // Without the EditRemoteServer right the request is marked handled and
            // RaiseReadInputLine is called instead.
            if (AuthoManager.CheckActionValid("EditRemoteServer") == false)
            {
                RaiseReadInputLine();
                e.bHandled = true;
            }
        }

        private void m_ocbNetworkConnect_OnEditorClose(object sender, OCBrowser.EditorCloseEventArgs e)
        {
            // Only the field that last had focus is copied, as a string; e.g. after editing
            // Inp_TimeOut, m_szTimeOut gets the new text while the file stays unchanged until a
            // connect action runs.
            if (m_szEditField == "Inp_ServerIP")
            {
                m_szServerIP = m_ocbNetworkConnect.ComponentValue["Inp_ServerIP"].ToString();
            }
            if(m_szEditField == "Inp_ErrRetry")
            {
                m_szErrRetry = m_ocbNetworkConnect.ComponentValue["Inp_ErrRetry"].ToString();
            }

           

            if(m_szEditField == "Inp_RetryWait")
            {
                m_szErrWait =  m_ocbNetworkConnect.ComponentValue["Inp_RetryWait"].ToString();
            }

            if(m_szEditField == "Inp_TimeOut")
            {
                m_szTimeOut =  m_ocbNetworkConnect.ComponentValue["Inp_TimeOut"].ToString();
            }
           
             // Focus goes back to the browser after each editor close.
             m_ocbNetworkConnect.Focus();
        }

        /// <summary>
        /// One shared static XmlDocument serves every read and write; it is loaded on first use and
        /// each write saves the whole file.
        /// </summary>
        internal class ConfigFile
        {
            private static XmlDocument m_ConfigXmlDoc;
            private static string m_szConfigFilePath = Paths.Res.RePath("Common\\DipoleSettings.xml");
            private static string m_szConfigBackupFilePath = Paths.Res.RePath("Common\\DipoleSettings.bak");
            /// <summary>
            /// Set after the first load attempt even when Load failed, so a missing file is not
            /// retried and later calls see an empty document.
            /// </summary>
            private static bool m_bInited = false;

            /// <summary>
            /// Updates the first element named szTarget anywhere under the DipoleInfo root, or
            /// appends a new one as its last child, then saves; errors, including a document with
            /// no root after a missing file, only show a message with the path.
            /// </summary>
            public static void SetConfigNodeValue(string szTarget, string szValue)
            {
                if (!m_bInited)
                {
                    InitConfigNode();
                }

                try
                {
                    XmlElement root = m_ConfigXmlDoc.DocumentElement;
                    var pConfigNode = (XmlElement)root.SelectSingleNode("/DipoleInfo");
                    if (pConfigNode.GetElementsByTagName(szTarget).Count != 0)
                    {
                        pConfigNode.GetElementsByTagName(szTarget).Item(0).InnerText = szValue;
                    }
                    else                        // Element 不存在
                    {
                        var pNewElement = m_ConfigXmlDoc.CreateElement(szTarget);
                        pNewElement.InnerText = szValue;
                        pConfigNode.InsertAfter(pNewElement, pConfigNode.LastChild);
                    }

                    m_ConfigXmlDoc.Save(m_szConfigFilePath);
                }
                catch
                {
                    ShowMessageBox.Show("Error: Scr_NetConn => SetConfigNodeValue " + m_szConfigFilePath);
                }
            }

            /// <summary>
            /// Same lookup without a try: a document with no root or a root not named DipoleInfo
            /// throws NullReferenceException to the caller, which On_Init and On_Show catch; a
            /// missing element yields an empty string.
            /// </summary>
            public static string GetConfigNodeValue(string szTarget)
            {
                string szValue;

                if (!m_bInited)
                {
                    InitConfigNode();
                }
                
                XmlElement root = m_ConfigXmlDoc.DocumentElement;
                var pConfigNode = (XmlElement)root.SelectSingleNode("/DipoleInfo");
                if (pConfigNode.GetElementsByTagName(szTarget).Count != 0)
                {
                    szValue = pConfigNode.GetElementsByTagName(szTarget).Item(0).InnerText;
                }
                else                        // Element 不存在
                {
                    szValue = "";
                }
                return szValue;
            }

            private static void InitConfigNode()
            {
                m_ConfigXmlDoc = new XmlDocument();
                // With XmlResolver null no external resources are fetched while loading; load
                // errors are swallowed, and a missing file leaves the document empty.
                m_ConfigXmlDoc.XmlResolver = null;
                try
                {
                    m_ConfigXmlDoc.Load(m_szConfigFilePath);
                }
                catch
                {
                }

                m_bInited = true;
            }
        }
    }
}
