/*
 * Shows and controls the state of an external service through a browser page and two named
 * peer-to-peer message queues. On_Init builds the page and opens the queues, so the actions below
 * depend on it having run. The show action starts MsgRecvThread and sends "status". The enable and
 * disable actions send "start" or "close" after a Yes/No confirmation. The thread turns each reply
 * into a status label, a light picture and softkey states. The exit action sets m_bRecvStop and
 * joins the thread before returning to the previous screen.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using System.Text;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Threading;
using System.MessagingCE;
using Message = System.MessagingCE.Message;

namespace Calleno.MMICommon
{
	internal class Scr_CallenoEagleEye : ScreenBase
    {
        /// <summary>
        /// Created in On_Init and written both from the UI actions and from MsgRecvThread.
        /// </summary>
        Calleno.OpenCNC.Forms.OCBrowser m_ocbCallenoEagleEye;
        /// <summary>
        /// Outgoing command queue, opened on "StationRead" by InitStationMsgQ; the actions send
        /// "status", "start" or "close" through it.
        /// </summary>
        P2PMessageQueue m_msgQSend = null;
        /// <summary>
        /// Queue polled by MsgRecvThread, opened on "StationWrite" with true as the first
        /// constructor argument.
        /// </summary>
        P2PMessageQueue m_msgQRead = null;
        /// <summary>
        /// A new thread is created on every show action; only DoExitCallenoEagleEye joins it.
        /// </summary>
        MMI_Thread m_threadRecvMsg = null;
        /// <summary>
        /// Cleared before each thread start and set on exit; the loop reads it once per pass, so a
        /// stop can take up to one 500 ms receive wait to be seen.
        /// </summary>
        bool m_bRecvStop = false;

        #region Constructor

        /// <summary>
        /// Only names and action bindings are set up here; the browser and queues are created later
        /// in On_Init.
        /// </summary>
        public Scr_CallenoEagleEye()
			:base()
		{
            this.CreateScreen();
            InitFenuActionDic();
		} //end Scr_CallenoEagleEye

        #endregion

        #region Virtual Function Member

        protected override void On_Init()
        {
            m_ocbCallenoEagleEye = new Calleno.OpenCNC.Forms.OCBrowser();
            this.AddBrowserControlIntoScreen(m_ocbCallenoEagleEye);

            // Set screen stretch type
            m_ocbCallenoEagleEye.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbCallenoEagleEye.Location = new Point(0, 0);
            m_ocbCallenoEagleEye.Size = new Size(this.Width, this.Height);
            m_ocbCallenoEagleEye.BorderStyle = BorderStyle.Fixed3D;
            m_ocbCallenoEagleEye.BackColor = Color.White;
            // Page refresh stays off until On_Show turns it on.
            m_ocbCallenoEagleEye.RefreshEnabled = false;
            // The font size scales with the screen stretch factor, e.g. a stretch of 1.5 gives 12
            // * 1.5 = 18 pt.
            m_ocbCallenoEagleEye.Font = new Font(MMIConfig.DefAppFontType, 12 * (float)MMIConfig.ScreenStretch, FontStyle.Regular);

            // Any exception from loading the page or setting the serial number is swallowed, so
            // InitStationMsgQ below still runs and the queues exist.
            try
            {
                m_ocbCallenoEagleEye.LoadPage(Paths.Res.RePath("Screen\\CallenoEagleEye\\Brw_CallenoEagleEye_Main.xml"), true);
                m_ocbCallenoEagleEye.ComponentProperty["Lab_SerialNo.Caption"] = Cnc.OptionProtect.SerialNo;
            }
            catch
            {
            }

            InitStationMsgQ();
        }//end On_Init

        protected override void On_Show()
        {
            m_ocbCallenoEagleEye.RefreshEnabled = true;
            m_ocbCallenoEagleEye.Focus();
        }//end On_Show

        /// <summary>
        /// create this screen.
        /// Set form properties.
        /// </summary>
        private void CreateScreen()
        {   
            this.ScreenName = "CallenoEagleEye";
            this.Text = "CallenoEagleEye";

            // The help file key is the same string as the screen name.
            m_szHelpFile = this.ScreenName;
        }//end CreateScreen

        /// <summary>
        /// Insert function to action dictionary
        /// </summary>
        private void InitFenuActionDic()
        {
            // Binds the action names to their handlers; the names are the keys by which AddAction
            // registers them.
            this.AddAction("DoShowCallenoEagleEye", new DoActionHandler(DoShowCallenoEagleEye));
            this.AddAction("DoExitCallenoEagleEye", new DoActionHandler(DoExitCallenoEagleEye));
            this.AddAction("DoEnableCallenoEagleEye", new DoActionHandler(DoEnableCallenoEagleEye));
            this.AddAction("DoDisableCallenoEagleEye", new DoActionHandler(DoDisableCallenoEagleEye));
        }//end InitFenuActionDic

        #endregion

        #region Action function

        /// <summary>
        /// Action function for show calleno eagle eye
        /// </summary>
        private void DoShowCallenoEagleEye(object sender, EventArgs e)
        {
            base.RaiseSwitchScreen();

            m_bRecvStop = false;
            // The receive thread is started before "status" is sent, so the reply is picked up by
            // MsgRecvThread.
            m_threadRecvMsg = new MMI_Thread(new ThreadStart(this.MsgRecvThread));
            m_threadRecvMsg.Start();

            Message msg = new Message(Encoding.ASCII.GetBytes("status"), false);
            m_msgQSend.Send(msg);
        } //end DoShowCallenoEagleEye

        /// <summary>
        /// Action function for exit calleno eagle eye
        /// </summary>
        private void DoExitCallenoEagleEye(object sender, EventArgs e)
        {
            m_bRecvStop = true;
            // Blocks the UI until the loop notices the flag, which can take one receive timeout
            // plus the handling of a message in progress.
            m_threadRecvMsg.Join();

            base.RaiseBackPreScreen();
        } //end DoExitCallenoEagleEye

        /// <summary>
        /// Action function for start calleno eagle eye
        /// </summary>
        private void DoEnableCallenoEagleEye(object sender, EventArgs e)
        {
            DialogResult r = ShowMessageBox.Show(ResMap.Lookup("MMI::CallenoEagleEye::Confirm::EnableSEE") ,
                ResMap.Lookup("MMI::CallenoEagleEye::Confirm::Title") ,
                Frm_MMIMessageBox.InputButton.YesNo);
            // Only an explicit No cancels; any other dialog result goes on to send "start".
            if (r == DialogResult.No)
            {
                return;
            }

            Message msg = new Message(Encoding.ASCII.GetBytes("start"), false);
            m_msgQSend.Send(msg);
        } //end DoEnableCallenoEagleEye

        /// <summary>
        /// Action function for disable calleno eagle eye
        /// </summary>
        private void DoDisableCallenoEagleEye(object sender, EventArgs e)
        {
            DialogResult r = ShowMessageBox.Show(ResMap.Lookup("MMI::CallenoEagleEye::Confirm::DisableSEE") ,
                ResMap.Lookup("MMI::CallenoEagleEye::Confirm::Title") ,
                Frm_MMIMessageBox.InputButton.YesNo);
            // As with enabling, only No cancels; otherwise "close" is sent.
            if (r == DialogResult.No)
            {
                return;
            }

            Message msg = new Message(Encoding.ASCII.GetBytes("close"), false);
            m_msgQSend.Send(msg);
        } //end DoDisableCallenoEagleEye

        #endregion

        #region Private Function Members

        /// <summary>
        /// Init message queue of ethernet
        /// </summary>
        private void InitStationMsgQ()
        {
            // The send and read queue names are crossed: this screen writes to "StationRead" and
            // reads from "StationWrite".
            m_msgQSend = new P2PMessageQueue(false, "StationRead");
            m_msgQRead = new P2PMessageQueue(true, "StationWrite");
        }

        /// <summary>
        /// This is the main thread for receiving message.
        /// </summary>
        private void MsgRecvThread()
        {
            while (m_bRecvStop == false)
            {
                Message msg = new Message();
                // Only a successful receive is treated as a message.
                ReadWriteResult res = m_msgQRead.Receive(msg, 500);
                if(res == ReadWriteResult.OK)
                {
                    byte[] msgContent = msg.MsgContent;
                    // The whole payload is decoded as ASCII; the comparisons below need an exact,
                    // case-sensitive match, so "ready" would not match "Ready" and would fall
                    // through to the password branch.
                    string szMsg = System.Text.Encoding.ASCII.GetString(msgContent, 0, msgContent.GetLength(0));

                    if (string.Compare(szMsg, "Unready") == 0)
                    {
                        m_ocbCallenoEagleEye.ComponentProperty["Lab_SEEStatus.Caption"] = ResMap.Lookup("MMI::CallenoEagleEye::Status::Unready");
                        // ForeColor is given as an "R,G,B" string; Unready and Preparing both use
                        // grey and the unready light.
                        m_ocbCallenoEagleEye.ComponentProperty["Lab_SEEStatus.ForeColor"] = "100,100,100";
                        m_ocbCallenoEagleEye.ComponentProperty["Pic_SEEStatus.Picture"] = "Image\\Light_Unready.jpg";
                        // Unready is the only state that enables EnableSEE and disables
                        // DisableSEE; the three other known states do the reverse.
                        SetFenuButton("EnableSEE",  EBtn.Enable);
                        SetFenuButton("DisableSEE", EBtn.Disable);
                    }
                    else if (string.Compare(szMsg, "Preparing") == 0)
                    {
                        m_ocbCallenoEagleEye.ComponentProperty["Lab_SEEStatus.Caption"] = ResMap.Lookup("MMI::CallenoEagleEye::Status::Preparing");
                        m_ocbCallenoEagleEye.ComponentProperty["Lab_SEEStatus.ForeColor"] = "100,100,100";
                        m_ocbCallenoEagleEye.ComponentProperty["Pic_SEEStatus.Picture"] = "Image\\Light_Unready.jpg";
                        SetFenuButton("EnableSEE",  EBtn.Disable);
                        SetFenuButton("DisableSEE", EBtn.Enable);
                    }
                    else if (string.Compare(szMsg, "Ready") == 0)
                    {   //Main light: Yellow
                        m_ocbCallenoEagleEye.ComponentProperty["Lab_SEEStatus.Caption"] = ResMap.Lookup("MMI::CallenoEagleEye::Status::Ready");
                        m_ocbCallenoEagleEye.ComponentProperty["Lab_SEEStatus.ForeColor"] = "100,100,0";
                        m_ocbCallenoEagleEye.ComponentProperty["Pic_SEEStatus.Picture"] = "Image\\Light_Ready.jpg";
                        SetFenuButton("EnableSEE",  EBtn.Disable);
                        SetFenuButton("DisableSEE", EBtn.Enable);
                    }
                    else if (string.Compare(szMsg, "Connected") == 0)
                    {   //Main light: Green
                        m_ocbCallenoEagleEye.ComponentProperty["Lab_SEEStatus.Caption"] = ResMap.Lookup("MMI::CallenoEagleEye::Status::Connected");
                        m_ocbCallenoEagleEye.ComponentProperty["Lab_SEEStatus.ForeColor"] = "0,100,0";
                        m_ocbCallenoEagleEye.ComponentProperty["Pic_SEEStatus.Picture"] = "Image\\Light_Connected.jpg";
                        SetFenuButton("EnableSEE",  EBtn.Disable);
                        SetFenuButton("DisableSEE", EBtn.Enable);
                    }
                    else
                    {   //Display password
                        // Any text that is not one of the four status words is shown as the
                        // password.
                        m_ocbCallenoEagleEye.ComponentProperty["Lab_SEEPassword.Caption"] = szMsg;
                    }
                }
                else if (res != ReadWriteResult.Timeout)
                {
                    // Non-timeout failures pause 500 ms so a failing queue does not spin the loop;
                    // a timeout has already waited inside Receive.
                    MMI_Thread.Sleep(500);
                }
            }//end while
        }//end MsgRecvThread
        #endregion
    } //end class Scr_CallenoEagleEye
} //end namespace Calleno.MMICommon
