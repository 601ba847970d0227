/*
 * Progress dialog that Update shows, refreshes and closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Modeless progress box: Update shows it (on first call) with a message and a percentage and
    /// closes it at 100. It may be called from any thread; it marshals itself onto the UI thread.
    /// </summary>
    public class Frm_ProgressBox : Form
    {
        private Label m_labMsg;
        private ProgressBar m_pbProgress;

        public Frm_ProgressBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 更新訊息與進度 (0~100); 100 closes the box.
        /// </summary>
        public void Update(string szMsg, int nPercent)
        {
            if (IsDisposed) return;
            // Before the handle exists, the call runs on the calling thread; BeginInvoke queues
            // the update without waiting for it to run.
            if (InvokeRequired && IsHandleCreated)
            {
                BeginInvoke(new MethodInvoker(delegate { Update(szMsg, nPercent); }));
                return;
            }
            // Out-of-range values are clamped, so -5 shows 0 and 150 becomes 100, which closes the
            // box; later calls then stop at IsDisposed.
            nPercent = Math.Max(0, Math.Min(100, nPercent));
            m_labMsg.Text = szMsg;
            m_pbProgress.Value = nPercent;
            if (nPercent >= 100)
            {
                Close();
                return;
            }
            if (!Visible) Show();
            Refresh();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = Tools.ReLayout.Size(360, 90);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            Name = "MMI_ProgressBox";
            Text = "";

            m_labMsg = new Label();
            m_labMsg.Location = Tools.ReLayout.Point(10, 10);
            m_labMsg.Size = Tools.ReLayout.Size(340, 36);
            m_labMsg.Font = new Font(MMIConfig.DefAppFontType, 12f * MMIConfig.FontStretch, FontStyle.Regular);

            m_pbProgress = new ProgressBar();
            m_pbProgress.Location = Tools.ReLayout.Point(10, 54);
            m_pbProgress.Size = Tools.ReLayout.Size(340, 24);
            m_pbProgress.Minimum = 0;
            m_pbProgress.Maximum = 100;

            this.Controls.Add(m_labMsg);
            this.Controls.Add(m_pbProgress);
            this.MouseMove += new MouseEventHandler(Sys.ScreenSaver.MouseMove);
            ResumeLayout(false);
        }
    }
}
