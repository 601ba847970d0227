/*
 * A white popup without a close button whose only content is one label, with text that callers
 * replace through UpdateMessage.
 */
using System.Windows.Forms;
using Calleno.MMICommon.Tools;
using System.Drawing;
using System;

namespace Calleno.MMICommon
{
    class Scr_PopupMessage : ScreenBase
    {
        Label Lab_Message;

        public Scr_PopupMessage()
        {
            CreateScreen();
        }

        public void UpdateMessage(string szMessage)
        {
            Lab_Message.Text = szMessage;
            // Update repaints at once, so the new text appears even if the caller keeps the UI
            // thread busy right afterwards.
            Update();
        }
        protected override void OnResize(EventArgs e)
        {
            Rectangle Region = base.GetClientRect();

            // The label stays null until CreateScreen makes it, so resize events raised before
            // that are skipped.
            if (Lab_Message != null)
            {
                // Offsets scale with ScreenStretch. At 1.0, a 600×194 client area at the origin
                // puts the label at (10, 77) with size 590×204.
                Lab_Message.Location = new Point(Region.X + (int)(10 * MMIConfig.ScreenStretch), Region.Y + Region.Height / 2 - (int)(20 * MMIConfig.ScreenStretch));
                Lab_Message.Size = new Size(Region.Width - (int)(10 * MMIConfig.ScreenStretch), Region.Height + (int)(10 * MMIConfig.ScreenStretch));
            }

            base.OnResize(e);
        }
        private void CreateScreen()
        {
            this.CloseButtonVisible = false;
            this.SetPopupbase(true);

            this.Lab_Message = new Label();
            this.Lab_Message.Location = ReLayout.Point(0, 0);
            this.Lab_Message.Size = ReLayout.Size(600, 216);
            this.Lab_Message.BackColor = Color.White;
            this.Lab_Message.ForeColor = Color.Black;
            this.Lab_Message.Font = new Font(MMIConfig.DefAppFontType, 12 * (float)MMIConfig.ScreenStretch, FontStyle.Regular);

            this.BackColor = Color.White;
            this.ClientSize = ReLayout.Size(600, 194);
            this.Controls.Add(Lab_Message);
        }
    }
}
