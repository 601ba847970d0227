/*
 * Provides a small popup with up to three labelled text boxes for entering a new value, an
 * increment, or a from/end/modify range. Each of the three Do... actions switches to the popup,
 * sets its labels, title, box count, position and size, and records a ModifyType. Callers read
 * that back with GetModifyType and read the box texts with GetTxtBoxContent. Up and Down cycle
 * focus among the active boxes, and Return moves forward until the last active box, where the
 * popup goes back and raises ScrPopupInputModifyFinish. The GotFocus handlers keep m_nCurTxtNum in
 * step with the focused box, which the key handling relies on.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    internal class Scr_PopupInput : ScreenBase
    {
        /// <summary>
        /// Direction for GotoNextTextBox: forward wraps from the last active box to the first, and
        /// backward wraps from the first to the last.
        /// </summary>
        enum TxtBoxMoveDir
        {
            Dir_Forward,
            Dir_Backward
        }
        Label m_lab_First;
        Label m_lab_Second;
        Label m_lab_Third;
        TextBox m_txt_First;
        TextBox m_txt_Second;
        TextBox m_txt_Third;
        /// <summary>
        /// Number of active boxes, set by SetLayout and capped at 3.
        /// </summary>
        int m_nMax_txtNum = 1;
        /// <summary>
        /// 1-based index of the focused box, updated by the GotFocus handlers and by
        /// GotoNextTextBox.
        /// </summary>
        int m_nCurTxtNum = 1;
        /// <summary>
        /// The action handlers here set only Type_Absolute, Type_Incremental and Type_MassModify;
        /// the other values arrive only through SetModifyType.
        /// </summary>
        public enum ModifyType
        {
            Type_First = 0,
            Type_Second,
            Type_Third,
            Type_Absolute,
            Type_Incremental,
            Type_MassModify
        } ;
        ModifyType m_ModifyType = ModifyType.Type_Absolute;

        /// <summary>
        /// Marked as a popup and shrunk to 1 x 1 at the origin; each Do... action later gives it
        /// its real place and size.
        /// </summary>
        public Scr_PopupInput()
        {
            ScreenName = "PopupInput";
            m_szHelpFile = this.ScreenName;
            CreateScreen();
            AddAction("DoAbsoluteModifyValue", new DoActionHandler(DoAbsoluteModifyValue));
            AddAction("DoIncrementalModifyValue", new DoActionHandler(DoIncrementalModifyValue));
            AddAction("DoMassModifyValue", new DoActionHandler(DoMassModifyValue));
            AddAction("GetScrPopupInput", new DoActionHandler(GetScrPopupInput));
            AddAction("DoExitScrPopupInput", new DoActionHandler(DoExitScrPopup_Input));
            SetPopupbase(true);
            this.Location = ReLayout.Point(0, 0);
            this.Size = ReLayout.Size(1, 1);
        }

        /// <summary>
        /// Rows sit 40 units apart (33, 73, 113), with labels at x 8 and boxes at x 110, all scaled
        /// through ReLayout and MMIConfig.FontStretch. Every box shares txt_KeyDown, while each has
        /// its own GotFocus handler to track the current index.
        /// </summary>
        protected override void On_Init()
        {
            m_lab_First = new Label();
            m_lab_Second = new Label();
            m_lab_Third = new Label();
            m_txt_First = new TextBox();
            m_txt_Second = new TextBox();
            m_txt_Third = new TextBox();
            // 
            // lab_First

            m_lab_First.Location = ReLayout.Point(8, 33);
            m_lab_First.Size = ReLayout.Size(100, 24);
            m_lab_First.Name = "lab_First";
            m_lab_First.TabIndex = 6;
            m_lab_First.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch, FontStyle.Regular);
            // lab_Second

            m_lab_Second.Location = ReLayout.Point(8, 73);
            m_lab_Second.Size = ReLayout.Size(100, 24);
            m_lab_Second.Name = "lab_Second";
            m_lab_Second.TabIndex = 7;
            m_lab_Second.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch, FontStyle.Regular);

            m_lab_Third.Location = ReLayout.Point(8, 113);
            m_lab_Third.Size = ReLayout.Size(100, 24);
            m_lab_Third.Name = "lab_Third";
            m_lab_Third.TabIndex = 7;
            m_lab_Third.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch, FontStyle.Regular);
            // txt_First

            m_txt_First.Location = ReLayout.Point(110, 33);
            m_txt_First.Size = ReLayout.Size(180, 27);
            m_txt_First.Name = "txt_First";
            m_txt_First.TabIndex = 4;
            m_txt_First.Font = new System.Drawing.Font(MMIConfig.ProgFontType, 12 * MMIConfig.FontStretch, FontStyle.Regular);
            m_txt_First.Text = "";
            m_txt_First.KeyDown += new KeyEventHandler(txt_KeyDown);
            m_txt_First.GotFocus += new EventHandler(txt_First_GotFocus);
            // txt_Second

            m_txt_Second.Location = ReLayout.Point(110, 73);
            m_txt_Second.Size = ReLayout.Size(180, 27);
            m_txt_Second.Name = "txt_First";
            m_txt_Second.TabIndex = 5;
            m_txt_Second.Font = new System.Drawing.Font(MMIConfig.ProgFontType, 12 * MMIConfig.FontStretch, FontStyle.Regular);
            m_txt_Second.Text = "";
            m_txt_Second.KeyDown += new KeyEventHandler(txt_KeyDown);
            m_txt_Second.GotFocus += new EventHandler(txt_Second_GotFocus);

            m_txt_Third.Location = ReLayout.Point(110, 113);
            m_txt_Third.Size = ReLayout.Size(180, 27);
            m_txt_Third.Name = "txt_Third";
            m_txt_Third.TabIndex = 5;
            m_txt_Third.Font = new System.Drawing.Font(MMIConfig.ProgFontType, 12 * MMIConfig.FontStretch, FontStyle.Regular);
            m_txt_Third.Text = "";
            m_txt_Third.KeyDown += new KeyEventHandler(txt_KeyDown);
            m_txt_Third.GotFocus += new EventHandler(txt_Third_GotFocus);

            // Scr_Input

            this.ClientSize = ReLayout.Size(300, 150);
            this.Controls.Add(m_txt_First);
            this.Controls.Add(m_txt_Second);
            this.Controls.Add(m_txt_Third);
            this.Controls.Add(m_lab_First);
            this.Controls.Add(m_lab_Second);
            this.Controls.Add(m_lab_Third);
        }

        protected internal override void SetChildFocus()
        {
            m_txt_First.Focus();
        }

        /// <summary>
        /// LoadScreen runs before any control is touched. nNum above 3 is cut to 3, so 5 gives 3,
        /// and smaller values are kept as given. All three labels and boxes are set even when fewer
        /// are active.
        /// </summary>
        public void SetLayout(int nNum, string szLFirst, string szLSecond, string szLThird,
                               string szTitle, string szDefault1, string szDefault2, string szDefault3)
        {
            LoadScreen();
            m_nMax_txtNum = (nNum < 3) ? nNum : 3;
            m_lab_First.Text = szLFirst;
            m_lab_Second.Text = szLSecond;
            m_lab_Third.Text = szLThird;
            m_txt_First.Text = szDefault1;
            m_txt_Second.Text = szDefault2;
            m_txt_Third.Text = szDefault3;
            PutTitleString(szTitle);
            this.Text = szTitle;
        }

        public void SetLocationAndSize(Point NewLocation, Size NewSize)
        {
            this.Size = ReLayout.Size(NewSize.Width, NewSize.Height);
            this.Location = ReLayout.Point(NewLocation.X, NewLocation.Y);
        }

        public ModifyType GetModifyType()
        {
            return m_ModifyType;
        }

        public void SetModifyType(ModifyType type)
        {

            m_ModifyType = type;
        }

        /// <summary>
        /// Numbers other than 1 to 3 return an empty string.
        /// </summary>
        public string GetTxtBoxContent(int nNum)
        {
            LoadScreen();
            string szResult = "";
            switch (nNum)
            {
                case 1:
                    szResult = m_txt_First.Text;
                    break;
                case 2:
                    szResult = m_txt_Second.Text;
                    break;
                case 3:
                    szResult = m_txt_Third.Text;
                    break;
                default:
                    break;
            }

            return szResult;
        }

        public void ShowPopupInput()
        {
            RaiseSwitchScreen();
        }

        #region Private Method
        private void CreateScreen()
        {
            CloseButtonVisible = false;
            Name = "Scr_Input";
        }

        private void txt_Third_GotFocus(object sender, EventArgs e)
        {
            m_nCurTxtNum = 3;
        }

        private void txt_Second_GotFocus(object sender, EventArgs e)
        {
            m_nCurTxtNum = 2;
        }

        private void txt_First_GotFocus(object sender, EventArgs e)
        {
            m_nCurTxtNum = 1;
        }

        /// <summary>
        /// Down and Up move focus and Return advances or finishes; other keys are left to the text
        /// box.
        /// </summary>
        private void txt_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Down)
            {
                GotoNextTextBox(TxtBoxMoveDir.Dir_Forward);
            }
            if (e.KeyCode == Keys.Up)
            {
                GotoNextTextBox(TxtBoxMoveDir.Dir_Backward);
            }

            if (e.KeyCode == Keys.Return)
            {
                OnTxtReturnHappen();
            }
        }

        private void GotoNextTextBox(TxtBoxMoveDir dir)
        {
            if (dir == TxtBoxMoveDir.Dir_Forward)
            {
                // With three active boxes, forward goes 1 to 2, 2 to 3 and 3 to 1; with one active
                // box it stays on 1.
                m_nCurTxtNum = ((m_nCurTxtNum % m_nMax_txtNum) + 1);
            }
            else
            {
                // Backward from box 1 wraps to the last active box, for example 3 when three are
                // active.
                m_nCurTxtNum = m_nCurTxtNum - 1;
                if (m_nCurTxtNum == 0)
                {
                    m_nCurTxtNum = m_nMax_txtNum;
                }
            }

            switch (m_nCurTxtNum)
            {
                case 1:
                    m_txt_First.Focus();
                    break;
                case 2:
                    m_txt_Second.Focus();
                    break;
                case 3:
                    m_txt_Third.Focus();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// cur % max is 0 only on the last active box. With three boxes, Return on box 3 finishes
        /// and Return on box 1 moves to box 2; with one box, Return always finishes.
        /// </summary>
        private void OnTxtReturnHappen()
        {
            int nTxtNum = (m_nCurTxtNum % m_nMax_txtNum);
            if (nTxtNum == 0)
            {
                this.txt_KeyInFinish();
            }
            else
            {
                GotoNextTextBox(TxtBoxMoveDir.Dir_Forward);
            }
        }

        private void txt_KeyInFinish()
        {
            // The popup goes back before the finish action is raised, the same order
            // GetScrPopupInput uses.
            RaiseBackPreScreen();

            RaiseBrowserAction(this, new ActionEventArgs("ScrPopupInputModifyFinish"));
        }

        /// <summary>
        /// Switches to the popup first, then lays out one box in a 300 x 70 area and records
        /// Type_Absolute for the caller.
        /// </summary>
        private void DoAbsoluteModifyValue(Object sender, EventArgs e)
        {
            ShowPopupInput();
            SetLayout(1, ResMap.Lookup("MMI::Scr_Input::New"), "", "", ResMap.Lookup("MMI::Scr_Input_Absolute"), "", "", "");
            SetLocationAndSize(new Point(250, 200), new Size(300, 70));
            m_ModifyType = ModifyType.Type_Absolute;
        }

        /// <summary>
        /// Same as the absolute action but with the Modify label, the incremental title and
        /// Type_Incremental.
        /// </summary>
        private void DoIncrementalModifyValue(Object sender, EventArgs e)
        {
            ShowPopupInput();
            SetLayout(1, ResMap.Lookup("MMI::Scr_Input::Modify"), "", "", ResMap.Lookup("MMI::Scr_Input_Incremental"), "", "", "");
            SetLocationAndSize(new Point(250, 200), new Size(300, 70));
            m_ModifyType = ModifyType.Type_Incremental;

        }

        /// <summary>
        /// Lays out three boxes in a 300 x 150 area placed 40 units higher. The null defaults leave
        /// the boxes empty, since TextBox.Text turns null into an empty string.
        /// </summary>
        private void DoMassModifyValue(Object sender, EventArgs e)
        {
            ShowPopupInput();
            SetLayout(3, ResMap.Lookup("MMI::Scr_Input::From"), ResMap.Lookup("MMI::Scr_Input::End"), ResMap.Lookup("MMI::Scr_Input::Modify"),
                       ResMap.Lookup("MMI::Scr_Input_Mass"), null, null, null);
            SetLocationAndSize(new Point(250, 160), new Size(300, 150));
            m_ModifyType = ModifyType.Type_MassModify;
        }


        private void GetScrPopupInput(Object sender, EventArgs e)
        {
            // As Return on the last box: a shown popup goes first, so its caller takes the input.
            if (Visible)
            {
                RaiseBackPreScreen();
            }
            RaiseBrowserAction(this, new ActionEventArgs("ReturnScrPopupInput"));
        }

        /// <summary>
        /// Going back here raises no browser action, so callers receive no finish or return notice;
        /// the on-screen keyboard is also hidden.
        /// </summary>
        private void DoExitScrPopup_Input(Object sender, EventArgs e)
        {
            RaiseBackPreScreen();
            SIPKeyBoard.Hide();
        }
        #endregion

    }
}
