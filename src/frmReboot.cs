/*
 * A full-screen black borderless window shows a restart message, taken from resources by default,
 * inside a grey panel with a pale yellow border.
 */
using System.Windows.Forms;
using System.Drawing;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    class frmReboot : Form
    {
        private Label m_Lab_Message;
        private string m_szMessage = ResMap.Lookup("MMI::Setup::ImgUpgrade::ShutDownRestart");

        public frmReboot()
        {
            InitializeComponent();
        }
        public frmReboot(string szDialogMessage)
        {
            // The custom text replaces the default before InitializeComponent copies it into the
            // label.
            m_szMessage = szDialogMessage;
            InitializeComponent();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // Example on a 1024x768 screen at the origin: the panel starts at x 49 with width 925
            // and at y 350 with height 151, enclosing the label at x 100, y 399.
            e.Graphics.FillRectangle(
                new SolidBrush(Color.FromArgb(128, 128, 128)),
                Location.X + 50 - 1, (Screen.PrimaryScreen.Bounds.Y + Screen.PrimaryScreen.Bounds.Height - 50) / 2 - 9,
                Screen.PrimaryScreen.Bounds.Width - 100 + 1, 151);
            e.Graphics.DrawRectangle(
            new Pen(Color.FromArgb(255, 255, 180)),
                Location.X + 50 - 2, (Screen.PrimaryScreen.Bounds.Y + Screen.PrimaryScreen.Bounds.Height - 50) / 2 - 10,
                Screen.PrimaryScreen.Bounds.Width - 100 + 2, 152);
        }
        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            Location = new Point(Screen.PrimaryScreen.Bounds.X, Screen.PrimaryScreen.Bounds.Y); ;
            Size = new Size(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height);
            BackColor = Color.FromArgb(0, 0, 0);
            FormBorderStyle = FormBorderStyle.None;
            Visible = false;
            KeyPreview = true;
            m_Lab_Message = new Label();
            m_Lab_Message.Text = m_szMessage;
            m_Lab_Message.Location = new Point(Location.X + 100, (Screen.PrimaryScreen.Bounds.Y + Screen.PrimaryScreen.Bounds.Height + 30) / 2);
            m_Lab_Message.Size = new Size(Screen.PrimaryScreen.Bounds.Width - 200, 50);
            m_Lab_Message.TextAlign = ContentAlignment.TopLeft;
            m_Lab_Message.BackColor = Color.FromArgb(128, 128, 128);
            m_Lab_Message.Font = new Font("Arial", 16 * MMIConfig.FontStretch, FontStyle.Regular);
            m_Lab_Message.ForeColor = Color.FromArgb(255, 255, 180);
            m_Lab_Message.Visible = true;
            Controls.Add(m_Lab_Message);
        }
        #endregion
    }
}
