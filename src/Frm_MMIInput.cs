/*
 * A modal text-input dialog with a prompt, an input box, OK and Cancel buttons, and an on-screen
 * keypad of digits 0 to 9 plus a backspace key. The caller fills it through SetLayout, InputValue
 * and SetPasswordChar, then reads DialogResult and InputValue after it closes. A result comes
 * either from a button click, matched by its localized caption, or from a key release: Escape or
 * F2 cancels, and Enter or F1 confirms. Key releases within 500 ms of ActionArriveTimeTick are
 * ignored. A release only counts when a key-down was first seen on the input box or one of the
 * buttons.
 */
using System;
using System.Windows.Forms;

namespace Calleno.MMICommon
{
    internal class Frm_MMIInput  : System.Windows.Forms.Form
    {
        #region members
        System.Windows.Forms.Label m_labPrompt;
        System.Windows.Forms.Button m_btnOk;
        System.Windows.Forms.Button m_btnCancel;
        System.Windows.Forms.TextBox m_txtInputValue;
        System.Windows.Forms.Button[] m_btnKeypad;
        /// <summary>
        /// Masked tick count from which the 500 ms key guard is measured; it is set at construction
        /// and can be replaced through ActionArriveTimeTick.
        /// </summary>
        int m_nActionArriveTimeTick;
        /// <summary>
        /// Set by a key-down on the input box or the OK or Cancel button, and cleared by the next
        /// processed key-up. A release with no matching press on these controls does nothing.
        /// </summary>
        bool m_bkeyDownOnly;
        #endregion 

        #region constructor

        public Frm_MMIInput()
        {
            InitializeComponent();
            CreateScreen();
        }
        #endregion

        #region properties
        /// <summary>
        /// Write-only. Pass a tick masked the same way as in CreateScreen, because btn_KeyUp
        /// subtracts this value from a masked current tick.
        /// </summary>
        public int ActionArriveTimeTick
        {
            set { m_nActionArriveTimeTick = value; }
        }
        #endregion

        #region Methods
        public void SetLayout(string szPrompt, string szTitle, string szDefault, int nX, int nY)
        {
            m_labPrompt.Text = szPrompt;
            m_txtInputValue.Text = szDefault;
            this.Text = szTitle;
            // The location is used as given, not passed through ReLayout as the constructor's
            // default position is.
            this.Location = new System.Drawing.Point(nX, nY);
        }

        public string InputValue
        {
            get { return m_txtInputValue.Text; }
            set { m_txtInputValue.Text = value; }
        }

        /// <summary>
        /// Returns the previous mask character so the caller can restore it; '\0' means the text is
        /// shown unmasked.
        /// </summary>
        public char SetPasswordChar(char PChar)
        {
            char c = m_txtInputValue.PasswordChar;
            m_txtInputValue.PasswordChar = PChar;
            return c;
        }
        #endregion

        #region private functions
        private void InitializeComponent()
        {
            this.ClientSize = new System.Drawing.Size(292, 273);
            this.Text = "Title";
            this.MaximizeBox = false;
            this.MinimizeBox = false;
        }
        private void CreateScreen()
        {
            // Masking with 0x7fffffff clears the sign bit, so the stored tick is never negative.
            m_nActionArriveTimeTick = Environment.TickCount & 0x7fffffff;
            m_labPrompt = new System.Windows.Forms.Label();
            m_txtInputValue = new System.Windows.Forms.TextBox();
            m_btnOk = new System.Windows.Forms.Button();
            m_btnCancel = new System.Windows.Forms.Button();

            m_labPrompt.Location = Calleno.MMICommon.Tools.ReLayout.Point(16, 8);
            m_labPrompt.Size = Calleno.MMICommon.Tools.ReLayout.Size(380, 40);
            m_labPrompt.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12f * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
            m_labPrompt.Text = "Prompt";

            m_txtInputValue.Location = Calleno.MMICommon.Tools.ReLayout.Point(16, 60);
            m_txtInputValue.Size = Calleno.MMICommon.Tools.ReLayout.Size(380, 27);
            m_txtInputValue.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12f * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
            m_txtInputValue.Text = "";
            m_txtInputValue.KeyDown += new System.Windows.Forms.KeyEventHandler(btn_KeyDown);
            m_txtInputValue.KeyUp += new System.Windows.Forms.KeyEventHandler(btn_KeyUp);

            m_btnOk.Location = Calleno.MMICommon.Tools.ReLayout.Point(225, 100);
            m_btnOk.Size = Calleno.MMICommon.Tools.ReLayout.Size(85, 27);
            m_btnOk.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12f * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
            m_btnOk.Text = Calleno.OpenCNC.ResMap.Lookup("MMI::Common::BtnOK");
            m_btnOk.Click += new EventHandler(btn_Click);
            m_btnOk.KeyDown += new KeyEventHandler(btn_KeyDown);
            m_btnOk.KeyUp += new KeyEventHandler(btn_KeyUp);

            m_btnCancel.Location = Calleno.MMICommon.Tools.ReLayout.Point(311, 100);
            m_btnCancel.Size = Calleno.MMICommon.Tools.ReLayout.Size(85, 27);
            m_btnCancel.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12f * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
            m_btnCancel.Text = Calleno.OpenCNC.ResMap.Lookup("MMI::Common::BtnCancel");
            m_btnCancel.Click += new EventHandler(btn_Click);
            m_btnCancel.KeyDown += new KeyEventHandler(btn_KeyDown);
            m_btnCancel.KeyUp += new KeyEventHandler(btn_KeyUp);


            // The client size and the default button placements are in ReLayout units, while the
            // keypad buttons below use raw pixel coordinates.
            this.ClientSize = Calleno.MMICommon.Tools.ReLayout.Size(412, 147);
            this.Location = Calleno.MMICommon.Tools.ReLayout.Point(150, 150);

            // This layout uses taller buttons, but the adjustments after the keypad loop still
            // move them afterwards.
            if (Machine.isHHBLayout)
            {
                m_btnOk.Location = Calleno.MMICommon.Tools.ReLayout.Point(140, 75);
                m_btnOk.Size = Calleno.MMICommon.Tools.ReLayout.Size(60, 45);

                m_btnCancel.Location = Calleno.MMICommon.Tools.ReLayout.Point(216, 75);
                m_btnCancel.Size = Calleno.MMICommon.Tools.ReLayout.Size(60, 45);
            }

            this.Controls.Add(m_txtInputValue);
            this.Controls.Add(m_btnCancel);
            this.Controls.Add(m_btnOk);
            this.Controls.Add(m_labPrompt);

            this.Load += new EventHandler(MMI_Input_Load);
            // Eleven keypad buttons: indices 0 to 5 form the first row at y 82, 6 to 9 the second
            // row at y 114, and 10 is backspace. For example, I = 8 gives x = 15 + 32*2 = 79, y =
            // 114, caption "8".
            m_btnKeypad = new System.Windows.Forms.Button[11];
            int nX = 0, nY = 0;
            for (int I = 0; I < 11; I++)
            {
                m_btnKeypad[I] = new System.Windows.Forms.Button();
                if (I <= 5)
                {
                    nX = 32 * I;
                    nY = 82;
                }
                else
                {
                    nX = 32 * (I - 6);
                    nY = 114;
                }
                m_btnKeypad[I].Location = new System.Drawing.Point(15 + nX, nY);
                m_btnKeypad[I].Size = new System.Drawing.Size(30, 30);
                if (I == 10)
                {
                    m_btnKeypad[I].Text = "<-";
                }
                else
                {
                    m_btnKeypad[I].Text = I.ToString();
                }

                m_btnKeypad[I].Visible = true;
                m_btnKeypad[I].Click += new EventHandler(m_btnKeypad_Click);
                this.Controls.Add(m_btnKeypad[I]);
            }
            // Grows the form for the keypad rows, then stacks Cancel under OK by moving OK to
            // Cancel's x and dropping Cancel 30 pixels.
            this.Height += 30;
            m_btnOk.Left = m_btnCancel.Left;
            m_btnCancel.Top += 30;
        }


        private void MMI_Input_Load(object sender, EventArgs e)
        {
            // Resets the result on each load, so a value set before showing does not carry over.
            this.DialogResult = System.Windows.Forms.DialogResult.None;
        }



        private void btn_KeyDown(object sender, KeyEventArgs e)
        {
            m_bkeyDownOnly = true;
        }

        private void btn_KeyUp(object sender, KeyEventArgs e)
        {
            // Milliseconds since ActionArriveTimeTick. For example, a stored 10000 and a current
            // 10300 give 300, which is within 500, so the release is dropped and the key-down flag
            // stays as it was.
            int nArriveTimeDif = (Environment.TickCount & 0x7fffffff) - m_nActionArriveTimeTick;
            if (nArriveTimeDif <= 500)
            {
                return;
            }
            // Only a release preceded by a key-down on these controls acts; after that the flag is
            // cleared whether or not the key matched.
            if (m_bkeyDownOnly)
            {
                switch (e.KeyCode)
                {
                    case System.Windows.Forms.Keys.Escape:
                    case System.Windows.Forms.Keys.F2:
                        this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                        this.Close();
                        break;
                    case System.Windows.Forms.Keys.Return:
                    case System.Windows.Forms.Keys.F1:
                        this.DialogResult = System.Windows.Forms.DialogResult.OK;
                        this.Close();
                        break;
                    default:
                        break;
                }
            }
            m_bkeyDownOnly = false;
        }
        #endregion

        #region Control Event Call Back     

        private void btn_Click(object sender, EventArgs e)
        {
            // The result is chosen by comparing the sender's caption with the localized strings in
            // order, so the first matching string wins. Close runs even when no caption matches,
            // leaving DialogResult as it was.
            if (((System.Windows.Forms.Button)sender).Text == Calleno.OpenCNC.ResMap.Lookup("MMI::Common::BtnOK"))
            {
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
            }
            else if (((System.Windows.Forms.Button)sender).Text == Calleno.OpenCNC.ResMap.Lookup("MMI::Common::BtnCancel"))
            {
                this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            }
            else if (((System.Windows.Forms.Button)sender).Text == Calleno.OpenCNC.ResMap.Lookup("MMI::Common::BtnYes"))
            {
                this.DialogResult = System.Windows.Forms.DialogResult.Yes;
            }
            else if (((System.Windows.Forms.Button)sender).Text == Calleno.OpenCNC.ResMap.Lookup("MMI::Common::BtnNo"))
            {
                this.DialogResult = System.Windows.Forms.DialogResult.No;
            }
            this.Close();
        }

        private void m_btnKeypad_Click(object sender, EventArgs e)
        {
            string szData = ((System.Windows.Forms.Button)sender).Text;
            if (szData == "<-")
            {
                try
                {
                    // On an empty box Substring(0, -1) throws, and the empty catch leaves the text
                    // unchanged.
                    m_txtInputValue.Text = m_txtInputValue.Text.Substring(0, m_txtInputValue.Text.Length - 1);
                    m_txtInputValue.SelectionStart = m_txtInputValue.Text.Length;
                }
                catch
                { }

            }
            else
            {
                try
                {
                    m_txtInputValue.Text += szData;
                    m_txtInputValue.SelectionStart = m_txtInputValue.Text.Length;
                }
                catch
                { }
            }
            // Focus returns to the input box, so its KeyDown and KeyUp handlers catch the next key
            // after a keypad click.
            m_txtInputValue.Focus();

        }
        #endregion
    }
}
