/*
 * Topmost fixed dialog that shows an error message with an optional Cancel button and can be
 * driven from any thread. When called off the UI thread, each public method re-enters itself
 * through a delegate with Invoke. That call blocks the caller until the UI thread has run it.
 * Cancel sets DialogResult to Cancel before closing, while CloseSafe closes without changing it.
 */
using System;
using System.Windows.Forms;

namespace Calleno.MMICommon
{
    internal class TCPErrorBox : Form
    {
        public TCPErrorBox()
        {
            InitializeComponent();
        }

        public void ShowCancel()
        {
            if (m_btCancel.InvokeRequired)
            {
                SetCallback SetCb = new SetCallback(ShowCancel);
                // The button belongs to this form, so checking the button and invoking on the form
                // refer to the same owning thread.
                this.Invoke(SetCb);
            }
            else
            {
                m_btCancel.Visible = true;
                m_btCancel.Enabled = true;
                // Moves keyboard focus onto the button once it shows.
                m_btCancel.Focus();
            }
        }

        public void HideCancel()
        {
            if (m_btCancel.InvokeRequired)
            {
                SetCallback SetCb = new SetCallback(HideCancel);
                this.Invoke(SetCb);
            }
            else
            {
                m_btCancel.Visible = false;
                m_btCancel.Enabled = false;
            }
        }

        public void SetErrMsg(string szMsg)
        {
            if (m_lbErrMsg.InvokeRequired)
            {
                SetTextCallback SetCb = new SetTextCallback(SetErrMsg);
                // The message is passed as the single object argument that matches
                // SetTextCallback.
                this.Invoke(SetCb , new object[]{szMsg});
            }
            else
            {
                m_lbErrMsg.Text = szMsg;
            }
        }

        public void SetTitle(string szTitle)
        {
            if (this.InvokeRequired)
            {
                SetTextCallback SetCb = new SetTextCallback(SetTitle);
                this.Invoke(SetCb, new object[] { szTitle });
            }
            else
            {
                this.Text = szTitle;
            }
        }

        public void CloseSafe()
        {
            if (this.InvokeRequired)
            {
                SetCallback SetCb = new SetCallback(CloseSafe);
                this.Invoke(SetCb);
            }
            else
            {
                Close();
            }
        }

        public void Cancel()
        {
            if (this.InvokeRequired)
            {
                SetCallback SetCb = new SetCallback(Cancel);
                this.Invoke(SetCb);
            }
            else
            {
                // Set before Close so that a caller waiting on ShowDialog receives Cancel.
                DialogResult = DialogResult.Cancel;
                Close();
            }
        }

        /// <summary>
        /// These delegate shapes match the parameterless and single-string methods that re-invoke
        /// themselves above.
        /// </summary>
        private delegate void SetCallback();
        private delegate void SetTextCallback(string szMsg);

        private Label m_lbErrMsg;
        private Button m_btCancel;

        private void InitializeComponent()
        {
            this.m_btCancel = new System.Windows.Forms.Button();
            this.m_lbErrMsg = new System.Windows.Forms.Label();

            this.SuspendLayout();
            // 
            // btCancel
            // 
            this.m_btCancel.Location = new System.Drawing.Point(412, 27);
            this.m_btCancel.Name = "btCancel";
            this.m_btCancel.Size = new System.Drawing.Size(75, 23);
            this.m_btCancel.TabIndex = 0;
            this.m_btCancel.Text = "Cancel";
            this.m_btCancel.Visible = false;
            this.m_btCancel.Click += new System.EventHandler(btCancel_Click);
            // 
            // lbErrMsg
            // 
            this.m_lbErrMsg.Location = new System.Drawing.Point(19, 13);
            this.m_lbErrMsg.Name = "lbErrMsg";
            this.m_lbErrMsg.Size = new System.Drawing.Size(377, 160);
            // 
            // TCPErrorBox
            // 
            this.ClientSize = new System.Drawing.Size(500, 188);
            this.ControlBox = false;
            this.Controls.Add(this.m_lbErrMsg);
            this.Controls.Add(this.m_btCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "TCPErrorBox";
            this.Text = "Dipole Error";
            this.TopMost = true;
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Button clicks go through Cancel, so the click and a direct call close the dialog the
        /// same way.
        /// </summary>
        void btCancel_Click(object sender, EventArgs e)
        {
            Cancel();
        }

        void TCPErrorBox_Activated(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }
    }
}
