/*
 * Provides a pop-up find/replace dialog built from two label and text-box pairs. CreateScreen
 * builds the controls once. ShowFindBox hides the replace row and shrinks the client area, and
 * ShowReplaceBox shows both rows at full height. Both re-run SetLayout with looked-up prompts
 * while keeping whatever text the boxes already hold. Callers read the typed strings back through
 * FindInput and ReplaceInput. Return in either box moves focus to the other box and selects its
 * text; Escape sends the dialog to the back and hides the on-screen keyboard.
 */
using System.Windows.Forms;

using Calleno.OpenCNC;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    internal class Scr_MMIReplace : ScreenBase
    {
        //#################################################################
        #region MEMBER VARIABLE
        Label m_labPromptFind;
        Label m_labPromptReplace;

        TextBox m_txtFindValue;
        TextBox m_txtReplaceValue;
        #endregion

        //#################################################################
        #region API
        public Scr_MMIReplace()
        {
            this.CreateScreen();
        }
        /// <summary>
        /// Sets prompts, title and box text in one call. The title goes both to the base class
        /// through PutTitleString and to the form's Text. Both Show methods pass the boxes' current
        /// text as the defaults, so reopening the dialog keeps the last entries.
        /// </summary>
        public void SetLayout(string szPromptFind, string szPromptReplace, string szTitle, string szDefault1, string szDefault2)
        {
            m_labPromptFind.Text = szPromptFind;
            m_labPromptReplace.Text = szPromptReplace;
            this.m_txtFindValue.Text = szDefault1;
            this.m_txtReplaceValue.Text = szDefault2;
            this.PutTitleString(szTitle);
            this.Text = szTitle;
        }
        public string FindInput
        {
            set
            {
                this.m_txtFindValue.Text = value;
            }
            get
            {
                return m_txtFindValue.Text;
            }
        }
        public string ReplaceInput
        {
            set
            {
                this.m_txtReplaceValue.Text = value;
            }
            get
            {
                return m_txtReplaceValue.Text;
            }
        }
        /// <summary>
        /// Find mode hides the replace box and its label, sets the replace prompt to an empty
        /// string, and cuts the client area to 340 by 75 so only the find row remains. Visible is
        /// forced on before BringToFront so that a hidden dialog is raised as well.
        /// </summary>
        public void ShowFindBox()
        {
            if (this.Visible == false)
            {
               this.Visible = true;
            }
            this.BringToFront();
            this.m_txtReplaceValue.Visible = false;
            this.m_labPromptReplace.Visible = false;
            this.ClientSize = ReLayout.Size(340, 75);
            SetLayout(ResMap.Lookup("MMI::Program::SearchStr"), "", ResMap.Lookup("MMI::Program::SearchTitle1"),
                this.m_txtFindValue.Text, this.m_txtReplaceValue.Text);

            this.On_Show();
        }
        /// <summary>
        /// Replace mode restores both rows and the full 340 by 150 area that CreateScreen sets, so
        /// switching back from find mode undoes every change ShowFindBox made.
        /// </summary>
        public void ShowReplaceBox()
        {
            if (this.Visible == false)
            {
                this.Visible = true;
            }
            this.BringToFront();
            this.m_txtReplaceValue.Visible = true;
            this.m_labPromptReplace.Visible = true;
            this.ClientSize = ReLayout.Size(340, 150);
            SetLayout(ResMap.Lookup("MMI::Program::ReplaceSearch"), ResMap.Lookup("MMI::Program::ReplaceStr"),
                ResMap.Lookup("Fenu::ProgramReplace::Replace"), this.m_txtFindValue.Text, this.m_txtReplaceValue.Text);

            this.On_Show();
        }
        /// <summary>
        /// Focuses the find box only when it is visible, then selects its whole text so that typing
        /// overwrites it; an empty box gets no selection change.
        /// </summary>
        public void SetFindBoxSelected()
        {
            if (true == this.m_txtFindValue.Visible)
            {
                this.m_txtFindValue.Focus();
            }

            if (this.m_txtFindValue.Text.Length > 0)
            {
                this.m_txtFindValue.SelectionStart = 0;
                this.m_txtFindValue.SelectionLength = this.m_txtFindValue.Text.Length;
            }
        }
        #endregion
        //#################################################################
        #region OVERRIDE
        protected override void On_Show()
        {
            // Focus goes to the find box in both modes. The keyboard opens at the dialog's left
            // edge, one label height below its bottom: with Top 200, Height 150 and a label 24
            // high it opens at y 374.
            this.m_txtFindValue.Focus();
            //SIP KB fixed position:
            SIPKeyBoard.Show(this.Left, this.Top + this.Height + this.m_labPromptFind.Height);
        }
        #endregion
        //#################################################################
        #region CREATE SCREEN
        private void CreateScreen()
        {
            // No close button is shown; the Escape handlers in the two text boxes are what move
            // the dialog out of the way.
            this.CloseButtonVisible = false;
            this.SetPopupbase(true);
            this.m_labPromptFind = new Label();
            this.m_labPromptReplace = new Label();
            this.m_txtFindValue = new TextBox();
            this.m_txtReplaceValue = new TextBox();

            //========================
            //m_labPromptFind
            //=======================
            this.m_labPromptFind.Location = ReLayout.Point(8, 33);
            this.m_labPromptFind.Size = ReLayout.Size(140, 24);
            this.m_labPromptFind.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
            this.m_labPromptFind.Text = "Prompt Find";

            //=========================
            //m_labPromptReplace
            //=========================
            this.m_labPromptReplace.Location = ReLayout.Point(8, 73);
            this.m_labPromptReplace.Size = ReLayout.Size(140, 24);
            this.m_labPromptReplace.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
            this.m_labPromptReplace.Text = "Prompt Replace";

            //=========================
            //m_txtFindValue
            //=========================
            this.m_txtFindValue.Location = ReLayout.Point(150, 33);
            this.m_txtFindValue.Size = ReLayout.Size(180, 27);
            this.m_txtFindValue.Font = new System.Drawing.Font(MMIConfig.ProgFontType, 12 * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
            this.m_txtFindValue.Text = "";
            // Each box has its own KeyDown handler, and each handler sends focus to the other box
            // on Return; this is how the user moves between the two fields.
            this.m_txtFindValue.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txt_FindValue_KeyDown);


            //=========================
            //m_txtReplaceValue
            //=========================
            this.m_txtReplaceValue.Location = ReLayout.Point(150, 73);
            this.m_txtReplaceValue.Size = ReLayout.Size(180, 27);
            this.m_txtReplaceValue.Font = new System.Drawing.Font(MMIConfig.ProgFontType, 12 * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
            this.m_txtReplaceValue.Text = "";
            this.m_txtReplaceValue.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txt_ReplaceValue_KeyDown);

            //===========================
            //Screen
            //===========================
            this.ClientSize = ReLayout.Size(340, 150);
            // The default client size matches replace mode; ShowFindBox shrinks it later.
            this.Controls.Add(this.m_txtFindValue);
            this.Controls.Add(this.m_txtReplaceValue);
            this.Controls.Add(this.m_labPromptFind);
            this.Controls.Add(this.m_labPromptReplace);

        }

        #endregion
        //#################################################################
        #region EVENT

        private void txt_FindValue_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {

            // Return moves focus to the replace box only when it is visible, so in find mode focus
            // stays put. The replace box's text is still fully selected whenever it is non-empty.
            if (e.KeyCode == System.Windows.Forms.Keys.Return)
            {
                if (true == this.m_txtReplaceValue.Visible)
                {
                    this.m_txtReplaceValue.Focus();
                }

                if (this.m_txtReplaceValue.Text.Length > 0)
                {
                    this.m_txtReplaceValue.SelectionStart = 0;
                    this.m_txtReplaceValue.SelectionLength = this.m_txtReplaceValue.Text.Length;
                }
            }

            // Escape neither closes nor hides the dialog. SendToBack only lowers it in the
            // z-order, and the keyboard is hidden by a separate call.
            if (e.KeyCode == System.Windows.Forms.Keys.Escape)
            {
                this.SendToBack();
                //SIP KB Hide:
                SIPKeyBoard.Hide();
            }
        }
        private void txt_ReplaceValue_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Mirrors the find box handler: Return sends focus back to the find box and selects
            // its text, so pressing Return repeatedly toggles between the two fields.
            if (e.KeyCode == System.Windows.Forms.Keys.Return)
            {
                if (true == this.m_txtFindValue.Visible)
                {
                    this.m_txtFindValue.Focus();
                }

                if (this.m_txtFindValue.Text.Length > 0)
                {
                    this.m_txtFindValue.SelectionStart = 0;
                    this.m_txtFindValue.SelectionLength = this.m_txtFindValue.Text.Length;
                }
            }

            if (e.KeyCode == System.Windows.Forms.Keys.Escape)
            {
                this.SendToBack();
                //SIP KB Hide:
                SIPKeyBoard.Hide();
            }
        }

        #endregion

    }
}
