/*
 * Lets the user edit the server address stored through Scr_ClientConf.ConfigFile and ping it
 * before choosing OK or Cancel. The address read in the constructor is the baseline for the retry
 * decision; TestConnect is static and shows its own message box.
 */
using System;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.Dipole
{
    /// <summary>
    /// Shown when the PC client cannot reach its controller at start: the hint, the server address
    /// of DipoleSettings.xml (editable, with a connection test) and OK / Cancel. OK saves a changed
    /// address (TransferMode 1) and reports through GetRetryResultProc whether it is a retry of the
    /// same address; the caller then restarts (OK) or ends (Cancel) the program.
    /// </summary>
    internal class Frm_ClientErrorConf : Form
    {
        public delegate void RegisterGetRetryResult(bool bRetry);
        /// <summary>
        /// Invoked from OK before the form closes, with true when the address is unchanged.
        /// </summary>
        public RegisterGetRetryResult GetRetryResultProc;

        private Label m_lbMsg;
        private Label m_lbServerIP;
        private TextBox m_tbServerIP;
        private Button m_btTest;
        private Button m_btOk;
        private Button m_btCancel;
        /// <summary>
        /// Read once in the constructor; OK compares the trimmed text with it.
        /// </summary>
        private string m_szOrgServerIP;

        public Frm_ClientErrorConf()
        {
            InitializeComponent();
            m_szOrgServerIP = Scr_ClientConf.ConfigFile.GetConfigNodeValue("ServerIP");
            m_tbServerIP.Text = m_szOrgServerIP;
        }

        public void setPromptMsg(string szMsg)
        {
            m_lbMsg.Text = szMsg;
        }

        /// <summary>
        /// 測試連線: pings the address within the timeout (ms) and shows the result.
        /// </summary>
        public static bool TestConnect(string szServerIP, uint nTimeOut)
        {
            bool bOk = false;
            try
            {
                using (Ping ping = new Ping())
                {
                    // Ping.Send takes an int, so a larger uint is capped: 4000000000 becomes
                    // 2147483647.
                    bOk = (ping.Send(szServerIP, (int)Math.Min(nTimeOut, int.MaxValue)).Status == IPStatus.Success);
                }
            }
            catch
            {
            }
            // An exception such as an unresolvable address is swallowed and reported the same as a
            // failed ping.
            ShowMessageBox.Show(bOk ? ResMap.Lookup("TCP::ConnectTo") + " " + szServerIP + " : OK" : szServerIP + " : " + ResMap.Lookup("TCP::Hint::IPConnectFail"));
            return bOk;
        }

        /// <summary>
        /// ControlBox is off, so OK, Cancel, Enter (AcceptButton) and Esc (CancelButton) are the
        /// only ways to close the form.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_lbMsg = new Label();
            this.m_lbServerIP = new Label();
            this.m_tbServerIP = new TextBox();
            this.m_btTest = new Button();
            this.m_btOk = new Button();
            this.m_btCancel = new Button();
            this.SuspendLayout();

            this.m_lbMsg.Location = new System.Drawing.Point(19, 13);
            this.m_lbMsg.Size = new System.Drawing.Size(460, 90);
            this.m_lbServerIP.Location = new System.Drawing.Point(19, 115);
            this.m_lbServerIP.Size = new System.Drawing.Size(100, 23);
            this.m_lbServerIP.Text = "Server IP";
            this.m_tbServerIP.Location = new System.Drawing.Point(125, 112);
            this.m_tbServerIP.Size = new System.Drawing.Size(200, 23);
            this.m_btTest.Location = new System.Drawing.Point(335, 111);
            this.m_btTest.Size = new System.Drawing.Size(75, 25);
            this.m_btTest.Text = "Test";
            this.m_btTest.Click += new EventHandler(btTest_Click);
            this.m_btOk.Location = new System.Drawing.Point(250, 150);
            this.m_btOk.Size = new System.Drawing.Size(75, 25);
            this.m_btOk.Text = ResMap.Lookup("MMI::Common::BtnOK");
            this.m_btOk.Click += new EventHandler(btOk_Click);
            this.m_btCancel.Location = new System.Drawing.Point(335, 150);
            this.m_btCancel.Size = new System.Drawing.Size(75, 25);
            this.m_btCancel.Text = ResMap.Lookup("MMI::Common::BtnCancel");
            this.m_btCancel.Click += new EventHandler(btCancel_Click);

            this.ClientSize = new System.Drawing.Size(500, 188);
            this.ControlBox = false;
            this.Controls.Add(this.m_lbMsg);
            this.Controls.Add(this.m_lbServerIP);
            this.Controls.Add(this.m_tbServerIP);
            this.Controls.Add(this.m_btTest);
            this.Controls.Add(this.m_btOk);
            this.Controls.Add(this.m_btCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "Frm_ClientErrorConf";
            this.Text = "Dipole";
            this.TopMost = true;
            this.AcceptButton = this.m_btOk;
            this.CancelButton = this.m_btCancel;
            this.ResumeLayout(false);
        }

        void btTest_Click(object sender, EventArgs e)
        {
            uint nTimeOut;
            // A missing or non-numeric TimeOut falls back to 3000 ms.
            if (!uint.TryParse(Scr_ClientConf.ConfigFile.GetConfigNodeValue("TimeOut"), out nTimeOut)) nTimeOut = 3000;
            TestConnect(m_tbServerIP.Text.Trim(), nTimeOut);
        }

        void btOk_Click(object sender, EventArgs e)
        {
            string szServerIP = m_tbServerIP.Text.Trim();
            // An unchanged address writes nothing; a changed one is stored along with TransferMode
            // 1.
            bool bRetry = (szServerIP == m_szOrgServerIP);
            if (!bRetry)
            {
                Scr_ClientConf.ConfigFile.SetConfigNodeValue("ServerIP", szServerIP);
                Scr_ClientConf.ConfigFile.SetConfigNodeValue("TransferMode", "1");
            }
            if (GetRetryResultProc != null) GetRetryResultProc(bRetry);
            DialogResult = DialogResult.OK;
            Close();
        }

        void btCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
