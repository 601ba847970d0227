/*
 * Shows a small connecting window on its own thread with its own message loop, so it keeps
 * animating while the caller blocks. The constructor starts that thread and waits until the window
 * handle exists. Callers then feed progress through Update and end the window with CloseSafe; both
 * can be called from any thread. Two form timers drive the display: one steps the shown percentage
 * toward the latest target, and the other moves a marker along a bar of characters.
 */
using System;
using System.Windows.Forms;
using Calleno.OpenCNC.Threading;

namespace Calleno.MMICommon.Dipole
{
    public class Frm_PCClientLoading : Form
	{
        public delegate void CloseSafeDelegate();
        public delegate void UpdateDelegate();

        MMI_Thread m_tThread;
        System.Threading.AutoResetEvent m_AutoWait;
        System.Windows.Forms.Label m_lbStatus;
        System.Windows.Forms.Label m_lbContent;
        System.Windows.Forms.Label m_lbPercent;
        System.Windows.Forms.Label m_lbTitle;
        System.Windows.Forms.Label m_lbAnimation;
        System.Windows.Forms.Timer m_tmr100ms;
        System.Windows.Forms.Timer m_tmr200ms;
        int m_nPercent = 0;
        int m_nTargetPercent = 0;
        int m_nAnimationIndex = 0;
        string m_szAnimation;
        string m_szIP = "";
        string m_szContent = "";
		
		public Frm_PCClientLoading()
		{
			InitializeComponent();
			
			m_AutoWait = new System.Threading.AutoResetEvent (false);
			m_tThread = new MMI_Thread (tThreadService);
			m_tThread.Start ();
			// The constructor must not return before the handle exists, because CloseSafe and the
			// update paths rely on InvokeRequired and BeginInvoke, which need a handle bound to
			// the service thread.
			m_AutoWait.WaitOne ();
        }

        /// <summary>
        /// Reuses the last address given, so only the progress changes; before any address is set
        /// the text shows an empty address.
        /// </summary>
        public void Update(int nPercent)
        {
            Update(m_szIP, nPercent);
        }

        /// <summary>
        /// Only records the text and the target here; the value on screen is moved toward the
        /// target by the 100 ms timer. The percent is clamped, so 130 becomes 100 and -5 becomes 0.
        /// </summary>
        public void Update(string szInputIP, int nPercent)
        {
            string szStatus = "Connecting to IP: ";
            string szTail = "\r\nPlease Wait......";
            
            m_szIP = szInputIP;
            m_szContent = szStatus + m_szIP + szTail;

            if (nPercent < 0){
                nPercent = 0;
            }
            else if (nPercent > 100){
                nPercent = 100;
            }
           
            m_nTargetPercent = nPercent;
        }

        /// <summary>
        /// From a foreign thread the call re-posts itself to the form thread and returns at once.
        /// On the form thread, Close ends the message loop started in tThreadService, and clearing
        /// m_tThread makes later calls return early.
        /// </summary>
        public void CloseSafe()
        {
            if (m_tThread == null)
            {
                return;
            }

            if (InvokeRequired)
            {
                CloseSafeDelegate dSafeClose = new CloseSafeDelegate(CloseSafe);
                BeginInvoke(dSafeClose);
            }
            else
            {
                Close();
                m_tThread = null;
            }
        }
		
		/// <summary>
		/// The timers are created here and not in the constructor because a Windows Forms timer
		/// raises Tick on the thread whose message loop created it, so both ticks run on this
		/// thread.
		/// </summary>
		private void tThreadService()
		{
            m_tmr100ms = new Timer();
            m_tmr100ms.Enabled = true;
            m_tmr100ms.Interval = 100;
            m_tmr100ms.Tick += new EventHandler(m_tmr100ms_Tick);

            m_tmr200ms = new Timer();
            m_tmr200ms.Enabled = true;
            m_tmr200ms.Interval = 200;
            m_tmr200ms.Tick += new EventHandler(m_tmr200ms_Tick);

            // Reading Handle forces the window handle to be created on this thread before the
            // waiting constructor is released.
            IntPtr hWnd = this.Handle;
            m_AutoWait.Set();
            // Pumps messages here until the form is closed.
            Application.Run(this);
		}
		
		private void InitializeComponent()
		{
            this.m_lbStatus = new System.Windows.Forms.Label();
            this.m_lbContent = new System.Windows.Forms.Label();
            this.m_lbPercent = new System.Windows.Forms.Label();
            this.m_lbAnimation = new System.Windows.Forms.Label();
            this.m_lbTitle = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // Form
            // 
            this.ControlBox = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Size = new System.Drawing.Size(300, 200);

            // 
            // m_lbStatus
            // 
            this.m_lbStatus.AutoSize = true;
            this.m_lbStatus.Location = new System.Drawing.Point(15, 35);
            this.m_lbStatus.Size = new System.Drawing.Size(50, 20);
            this.m_lbStatus.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 14 * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
            this.m_lbStatus.Name = "m_lbStatus";
            this.m_lbStatus.Text = "Status:";
            // 
            // m_lbContent
            // 
            this.m_lbContent.AutoSize = true;
            this.m_lbContent.Location = new System.Drawing.Point(15, 60);
            this.m_lbContent.Size = new System.Drawing.Size(50, 50);
            this.m_lbContent.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
            this.m_lbContent.Name = "m_lbContent";
            this.m_lbContent.Text = "Content";
            // 
            // m_lbPercent
            // 
            this.m_lbPercent.AutoSize = true;
            this.m_lbPercent.Location = new System.Drawing.Point(100, 110);
            this.m_lbPercent.Size = new System.Drawing.Size(50, 30);
            this.m_lbPercent.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 32 * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
            this.m_lbPercent.Name = "m_lbPercent";
            this.m_lbPercent.Text = "Percent";
            // 
            // m_lbTitle
            // 
            this.m_lbTitle.AutoSize = false;
            this.m_lbTitle.Location = new System.Drawing.Point(0, 0);
            this.m_lbTitle.Size = new System.Drawing.Size(300, 30);
            this.m_lbTitle.BackColor = System.Drawing.Color.DodgerBlue;
            // 
            // m_lbAnimation
            // 
            this.m_lbAnimation.AutoSize = true;
            this.m_lbAnimation.Location = new System.Drawing.Point(15, 160);
            this.m_lbAnimation.Size = new System.Drawing.Size(300, 15);
            this.m_lbAnimation.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 16 * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
            this.m_lbAnimation.Name = "m_lbAnimation";
            this.m_szAnimation = "= = = = = = = = = = = = = = = ";
            // 
            this.Controls.Add(m_lbStatus);
            this.Controls.Add(m_lbContent);
            this.Controls.Add(m_lbPercent);
            this.Controls.Add(m_lbAnimation);
            this.Controls.Add(m_lbTitle);
            this.ResumeLayout();
		}

        /// <summary>
        /// Moves one percent per tick, so going from 0 to 100 takes about ten seconds. The shown
        /// value never goes down, even if a lower target is set later.
        /// </summary>
        private void m_tmr100ms_Tick(object state, EventArgs e)
        {
            if (m_nPercent < m_nTargetPercent)
            {
                m_nPercent++;
                UpdateMessage(); 
            }
        }
        private void UpdateMessage()
        {
            if (InvokeRequired)
            {
                UpdateDelegate dUpdate = new UpdateDelegate(UpdateMessage);
                BeginInvoke(dUpdate);
            }
            else
            {
                m_lbContent.Text = m_szContent;
                m_lbPercent.Text = m_nPercent.ToString() + "%";
                // Control.Update is reached through base because this class hides it with its own
                // Update overloads; it repaints at once instead of waiting for the next paint
                // message.
                base.Update();
            }
        }

        private void m_tmr200ms_Tick(object sender, EventArgs e)
        {
            UpdateAnimation();
        }
        private void UpdateAnimation()
        {
            if (InvokeRequired)
            {
                UpdateDelegate dAnimation = new UpdateDelegate(UpdateAnimation);
                BeginInvoke(dAnimation);
            }
            else
            {
                // The bar string holds 15 "= " pairs, so the index cycles from 0 to 14 and marks
                // only even positions: index 3 replaces character 6 with '>'. The label stays
                // empty until the first tick.
                m_nAnimationIndex++;
                if (m_nAnimationIndex >= m_szAnimation.Length / 2)
                {
                    m_nAnimationIndex = 0;
                }

                char[] szTempAni = m_szAnimation.ToCharArray();
                szTempAni[m_nAnimationIndex * 2] = '>';
                m_lbAnimation.Text = new string(szTempAni);
                base.Update();
            }
        }
	}
}
