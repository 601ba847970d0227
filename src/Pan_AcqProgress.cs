/*
 * Shows acquisition progress in a panel that holds a title label, a percentage label and a
 * progress bar running from 0 to 100. The constructor builds the controls once. UpdateProgress and
 * UpdateProgressTitle then change their values, and OnResize lays them out again against the
 * panel's current width and height.
 */
using System;
using System.Windows.Forms;
using System.Drawing;


namespace Calleno.MMICommon
{
    class Pan_AcqProgress:Panel
    {

        ProgressBar m_AcqProgress;
        Label       m_ProgressTitle;
        Label       m_ProgressValue;

        public Pan_AcqProgress():base()
        {
            CreateScreen();
        }

        public void UpdateProgress(int nAcqPercentage)
        {
            // The bar's range is 0 to 100, so a percentage outside it is rejected by the
            // ProgressBar with an ArgumentOutOfRangeException, and the text label is then left
            // unchanged.
            m_AcqProgress.Value = nAcqPercentage;
            m_ProgressValue.Text = nAcqPercentage.ToString() + " %";
        }

        public void UpdateProgressTitle(int nSampleTime)
        {
            // The sample time is placed in front of the same resource caption that CreateScreen
            // uses, followed by "u ".
            m_ProgressTitle.Text = nSampleTime.ToString() + "u " + Calleno.OpenCNC.ResMap.Lookup("MMI::Diagnostic::AcqProgress");
        }

        protected override void OnResize(EventArgs e)
        {
            // Offsets are fixed and sizes follow the panel. For the 724 by 410 client size set in
            // CreateScreen, the bar gets 624 by 320, the title is 574 wide, and the value label
            // sits at x 624.
            m_AcqProgress.Location = new Point(50, 60);
            m_AcqProgress.Size = new Size(Width - 100, Height - 90);

            m_ProgressTitle.Location = new Point(50, 20);
            m_ProgressTitle.Size = new Size(Width - 150, 30);

            m_ProgressValue.Location = new Point(Width - 100, 20);
            m_ProgressValue.Size = new Size(50, 30);
            base.OnResize(e);
        }

        private void CreateScreen()
        {
            m_AcqProgress = new ProgressBar();
            m_ProgressTitle = new Label();
            m_ProgressValue = new Label();

            // These starting positions and sizes are replaced by OnResize as soon as the panel's
            // size changes.
            m_AcqProgress.Location = new Point(128, 336);
            m_AcqProgress.Size = new Size(312, 30);
            m_AcqProgress.Maximum = 100;
            m_AcqProgress.Minimum = 0;

            m_ProgressTitle.Location = new Point(128, 10);
            m_ProgressTitle.Size = new Size(312, 30);
            m_ProgressTitle.Font = new Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch, FontStyle.Regular);
            m_ProgressTitle.Text = Calleno.OpenCNC.ResMap.Lookup("MMI::Diagnostic::AcqProgress");

            m_ProgressValue.Location = new Point(128, 10);
            m_ProgressValue.Font = new Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch, FontStyle.Regular);
            m_ProgressValue.Size = new Size(312, 30);

            // The controls must already exist at this point, because changing the size raises
            // OnResize, which moves and sizes all three.
            ClientSize = new Size(724, 410);
            Controls.Add(m_ProgressTitle);
            Controls.Add(m_ProgressValue);
            Controls.Add(m_AcqProgress);
        }
    }
}
