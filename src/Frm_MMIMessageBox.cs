/*
 * A Windows Forms dialog built in code. It shows a prompt with one button style (OK/Cancel,
 * Yes/No, OK, or none) and returns the choice through DialogResult. Pass the button style to the
 * constructor, because control creation reads it, and then call SetLayout to fit the form to the
 * prompt. A key press released as Escape, Key1 or Key2 closes the dialog with a result that
 * depends on the style, and button clicks are mapped by the button's caption. In auto mode, set
 * through WaitTime, user input is ignored and a one-second timer counts down in the prompt before
 * closing the form and calling BackToReciprocalResultProc.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.MMICommon.GlobalObject;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    public class Frm_MMIMessageBox : Form
    {
        #region ReciprocalFinish 執行結束的CallBack
        /// <summary>
        /// Called after the auto-mode countdown has closed the form. The tick handler calls it
        /// without a null check, so it has to be assigned whenever WaitTime is used.
        /// </summary>
        public ReciprocalFinishCallBackFunc BackToReciprocalResultProc;
        public delegate void ReciprocalFinishCallBackFunc();
        #endregion

        /// <summary>
        /// Optional hook called on every key down over the form or its buttons. When it is null,
        /// key presses only do their normal work.
        /// </summary>
        internal static ScreenSaver.StopHandler StopScreenSaver;
        private delegate void SetTextCallback(string szMsg);
        private delegate void SetCloseCallback();

        public enum ButtonDefault
        {
            Button1 = 0,
            Button2 = 1,
        }

        public enum InputButton
        {
            None = 0,
            OKCancel = 1,
            YesNo = 2,
            OK = 3,
            Empty = 4,
        }

        private Label m_labPrompt;
        private Button m_btnOk;
        private Button m_btnCancel;
        private Button m_btnYes;
        private Button m_btnNo;
        /// <summary>
        /// Set on every KeyDown and cleared at the end of KeyUp. A KeyUp therefore acts only when a
        /// KeyDown reached this form first, for example not when a key held in another window is
        /// released here.
        /// </summary>
        private bool bKeyDownOnly;
        private InputButton m_ButtonStyle;
        private ButtonDefault m_DefaultButton;
        private Timer m_tmr1000ms;
        private bool bAutoMode;
        /// <summary>
        /// Countdown length in milliseconds. nReciprocalTime holds the elapsed time and grows by
        /// 1000 on each tick.
        /// </summary>
        private int nWaitTime;
        private int nReciprocalTime;
        private bool bUseEsc;
        /// <summary>
        /// Key1 acts as OK or Yes, and Key2 as Cancel or No. They default to F1 and F2 unless the
        /// four-argument constructor replaces them.
        /// </summary>
        private Keys m_Key1 = Keys.F1;
        private Keys m_Key2 = Keys.F2;

        /// <summary>
        /// m_ButtonStyle keeps its default value, None, so only the prompt label is built.
        /// </summary>
        public Frm_MMIMessageBox()
        {
            InitializeComponent();
        }
        public Frm_MMIMessageBox(InputButton buttonStyle)
        {
            // Assigned before InitializeComponent because CreateScreen decides from it which
            // buttons to create.
            m_ButtonStyle = buttonStyle;
            InitializeComponent();
        }
        public Frm_MMIMessageBox(InputButton buttonStyle, ButtonDefault defaultButton)
        {
            m_ButtonStyle = buttonStyle;
            // Also needed before InitializeComponent, because CreateScreen uses it to set the
            // buttons' tab order.
            m_DefaultButton = defaultButton;

            InitializeComponent();
        }
        public Frm_MMIMessageBox(InputButton buttonStyle, ButtonDefault defaultButton, Keys key1, Keys key2)
        {
            m_ButtonStyle = buttonStyle;
            m_DefaultButton = defaultButton;
            m_Key1 = key1;
            m_Key2 = key2;

            InitializeComponent();
        }

        /// <summary>
        /// Sizes the label to the measured prompt, with minimums, and grows the form around it.
        /// Example with stretch 1 and text measuring 150×20: the width is max(200, 160) = 200 and
        /// the height is max(75, 30) = 75. The form becomes 220×160, and the buttons move to y =
        /// 95, or 85 on HHB machines.
        /// </summary>
        public void SetLayout(string szPrompt, string szTitle, string szDefault)
        {
            this.Text = szTitle;

            SizeF size = this.CreateGraphics().MeasureString(szPrompt, m_labPrompt.Font);

            size.Width = (float)Math.Max(200 * Tools.ReLayout.HStretch, size.Width + 10);
            size.Height = (float)Math.Max(75 * Tools.ReLayout.VStretch, size.Height + 10);

            this.Width = (int)(size.Width + 20 * Tools.ReLayout.HStretch);
            this.Height = (int)(size.Height + 85 * Tools.ReLayout.VStretch);

            this.m_labPrompt.Text = szPrompt;
            this.m_labPrompt.Location = new Point(10, 10);
            this.m_labPrompt.Width = (int)size.Width;
            this.m_labPrompt.Height = (int)size.Height;

            // Only buttons created for the chosen style are non-null, so the checks skip the
            // others.
            if (m_btnCancel != null) SetBtnLocation(this.m_btnCancel, (int)size.Height + 20);
            if (m_btnOk != null) SetBtnLocation(this.m_btnOk, (int)size.Height + 20);
            if (m_btnYes != null) SetBtnLocation(this.m_btnYes, (int)size.Height + 20);
            if (m_btnNo != null) SetBtnLocation(this.m_btnNo, (int)size.Height + 20);

            // Centers the form horizontally on the primary screen and places it 50 pixels above
            // the vertical center.
            this.Location = new Point((Screen.PrimaryScreen.Bounds.Width - this.Width) / 2, (Screen.PrimaryScreen.Bounds.Height - this.Height) / 2 - 50);

            this.Focus();
        }
        /// <summary>
        /// Can be called from any thread. Invoke runs it again on the form's thread and waits for
        /// it to finish. The close itself stops the countdown and returns Cancel.
        /// </summary>
        public void CloseSafe()
        {
            //if you were called by other thread , than you need switch the context to the window thread
            if (this.InvokeRequired)
            {
                SetCloseCallback d = new SetCloseCallback(CloseSafe);
                this.Invoke(d);
            }
            else
            {
                this.m_tmr1000ms.Enabled = false;
                this.DialogResult = DialogResult.Cancel;
                this.Close();
            }
        }

        /// <summary>
        /// Thread-safe in the same way as CloseSafe: a call from another thread is moved to the UI
        /// thread through Invoke.
        /// </summary>
        public void SetPrompt(string szMsg)
        {
            if (m_labPrompt.InvokeRequired)
            {
                SetTextCallback d = new SetTextCallback(SetPrompt);
                this.Invoke(d, new object[] { szMsg });
            }
            else
            {
                m_labPrompt.Text = szMsg;
            }
        }

        public bool Auto
        {
            set
            {
                this.bAutoMode = value;
            }
        }

        /// <summary>
        /// Value in milliseconds. Setting it also turns on auto mode. The countdown starts only if
        /// the value is non-zero and only once the form is activated.
        /// </summary>
        public int WaitTime
        {
            set
            {
                this.bAutoMode = true;
                this.nWaitTime = value;
            }
        }

        /// <summary>
        /// When true, Escape returns Abort instead of Cancel for the single-button and no-button
        /// styles, and Escape is ignored in YesNo mode.
        /// </summary>
        public bool UseEsc
        {
            set { bUseEsc = value; }
        }

        public Keys Key1
        {
            get { return m_Key1; }
        }

        public Keys Key2
        {
            get { return m_Key2; }
        }

        //
        //  Function description
        //      Initialize the windows with space
        //
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.AutoValidate = System.Windows.Forms.AutoValidate.EnablePreventFocusChange;
            ClientSize = new System.Drawing.Size(292, 273);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            Name = "MMI_ShowMessageBox";
            Text = "";
            this.MouseMove += new MouseEventHandler(Sys.ScreenSaver.MouseMove);

            ResumeLayout(false);

            CreateScreen();
        }

        /// <summary>
        /// Key handlers are attached both to the form and to each button, so keys work whichever
        /// control has focus. The Empty style matches no switch case, so it gets no buttons but
        /// uses the label and client sizes meant for buttons.
        /// </summary>
        private void CreateScreen()
        {
            this.KeyDown += new KeyEventHandler(btn_KeyDown);
            this.KeyUp += new KeyEventHandler(btn_KeyUp);
            this.KeyDown += new KeyEventHandler(MMI_MessageBox_KeyDown);
            m_labPrompt = new Label();
            m_labPrompt.Location = Tools.ReLayout.Point(30, 15);
            // With no buttons, the label takes the space the buttons would otherwise use.
            if (m_ButtonStyle == InputButton.None)
                m_labPrompt.Size = Tools.ReLayout.Size(260, 140);
            else
                m_labPrompt.Size = Tools.ReLayout.Size(260, 50);
            m_labPrompt.Font = new Font(MMIConfig.DefAppFontType, 12f * MMIConfig.FontStretch, FontStyle.Regular);
            m_labPrompt.Text = "Prompt";

            switch (m_ButtonStyle)
            {
                case InputButton.OKCancel: //OK and Cancel Button
                    m_btnOk = new Button();
                    m_btnCancel = new Button();
                    m_btnOk.Location = Tools.ReLayout.Point(10, 75);
                    m_btnOk.Size = Tools.ReLayout.Size(60, 24);
                    m_btnOk.Font = new Font(MMIConfig.DefAppFontType, 12f * MMIConfig.FontStretch, FontStyle.Regular);
                    m_btnOk.Text = ResMap.Lookup("MMI::Common::BtnOK");
                    m_btnOk.Click += new EventHandler(btn_Click);
                    m_btnOk.KeyDown += new KeyEventHandler(btn_KeyDown);
                    m_btnOk.KeyDown += new KeyEventHandler(ScreenSaver_KeyDown);
                    m_btnOk.KeyUp += new KeyEventHandler(btn_KeyUp);
                    m_btnCancel.Location = Tools.ReLayout.Point(90, 75);
                    m_btnCancel.Size = Tools.ReLayout.Size(60, 24);
                    m_btnCancel.Font = new Font(MMIConfig.DefAppFontType, 12f * MMIConfig.FontStretch, FontStyle.Regular);
                    m_btnCancel.Text = ResMap.Lookup("MMI::Common::BtnCancel");
                    m_btnCancel.Click += new EventHandler(btn_Click);
                    m_btnCancel.KeyDown += new KeyEventHandler(btn_KeyDown);
                    m_btnCancel.KeyDown += new KeyEventHandler(ScreenSaver_KeyDown);
                    m_btnCancel.KeyUp += new KeyEventHandler(btn_KeyUp);

                    // The default button gets the lower TabIndex, so it comes first in the tab
                    // order.
                    if (m_DefaultButton == ButtonDefault.Button1)
                    {
                        m_btnOk.TabIndex = 0;
                        m_btnCancel.TabIndex = 1;
                    }
                    if (m_DefaultButton == ButtonDefault.Button2)
                    {
                        m_btnCancel.TabIndex = 0;
                        m_btnOk.TabIndex = 1;
                    }
                    // The HHB layout uses taller buttons. SetLayout later keeps these sizes and
                    // changes only the Y position.
                    if (Machine.isHHBLayout)
                    {
                        m_btnOk.Size = Tools.ReLayout.Size(60, 45);
                        m_btnCancel.Size = Tools.ReLayout.Size(60, 45);
                    }

                    this.Controls.Add(m_btnOk);
                    this.Controls.Add(m_btnCancel);
                    break;
                case InputButton.YesNo: //Yes and No Button
                    m_btnYes = new Button();
                    m_btnNo = new Button();
                    m_btnYes.Location = Tools.ReLayout.Point(10, 75);
                    m_btnYes.Size = Tools.ReLayout.Size(60, 24);
                    m_btnYes.Font = new Font(MMIConfig.DefAppFontType, 12f * MMIConfig.FontStretch, FontStyle.Regular);
                    m_btnYes.Text = ResMap.Lookup("MMI::Common::BtnYes");
                    m_btnYes.Click += new EventHandler(btn_Click);
                    m_btnYes.KeyDown += new KeyEventHandler(btn_KeyDown);
                    m_btnYes.KeyDown += new KeyEventHandler(ScreenSaver_KeyDown);
                    m_btnYes.KeyUp += new KeyEventHandler(btn_KeyUp);
                    m_btnNo.Location = Tools.ReLayout.Point(90, 75);
                    m_btnNo.Size = Tools.ReLayout.Size(60, 24);
                    m_btnNo.Font = new Font(MMIConfig.DefAppFontType, 12f * MMIConfig.FontStretch, FontStyle.Regular);
                    m_btnNo.Text = ResMap.Lookup("MMI::Common::BtnNo");
                    m_btnNo.Click += new EventHandler(btn_Click);
                    m_btnNo.KeyDown += new KeyEventHandler(btn_KeyDown);
                    m_btnNo.KeyDown += new KeyEventHandler(ScreenSaver_KeyDown);
                    m_btnNo.KeyUp += new KeyEventHandler(btn_KeyUp);

                    if (m_DefaultButton == ButtonDefault.Button1)
                    {
                        m_btnYes.TabIndex = 0;
                        m_btnNo.TabIndex = 1;
                    }
                    if (m_DefaultButton == ButtonDefault.Button2)
                    {
                        m_btnNo.TabIndex = 0;
                        m_btnYes.TabIndex = 1;
                    }
                    if (Machine.isHHBLayout)
                    {
                        m_btnYes.Size = Tools.ReLayout.Size(60, 45);
                        m_btnNo.Size = Tools.ReLayout.Size(60, 45);
                    }
                    this.Controls.Add(m_btnYes);
                    this.Controls.Add(m_btnNo);
                    break;

                case InputButton.OK: //OK Button
                    m_btnOk = new Button();
                    // A lone OK button sits at x 120 instead of at the left edge.
                    m_btnOk.Location = Tools.ReLayout.Point(120, 75);
                    m_btnOk.Size = Tools.ReLayout.Size(60, 24);
                    m_btnOk.Font = new Font(MMIConfig.DefAppFontType, 12f * MMIConfig.FontStretch, FontStyle.Regular);
                    m_btnOk.Text = ResMap.Lookup("MMI::Common::BtnOK");
                    m_btnOk.Click += new EventHandler(btn_Click);
                    m_btnOk.KeyUp += new KeyEventHandler(btn_KeyUp);
                    m_btnOk.KeyDown += new KeyEventHandler(btn_KeyDown);
                    m_btnOk.KeyDown += new KeyEventHandler(ScreenSaver_KeyDown);
                    if (Machine.isHHBLayout)
                    {
                        m_btnOk.Size = Tools.ReLayout.Size(60, 45);
                    }
                    this.Controls.Add(m_btnOk);
                    break;
            }

            this.Controls.Add(m_labPrompt);

            if (m_ButtonStyle == InputButton.None)
                this.ClientSize = Tools.ReLayout.Size(292, 60);
            else
                this.ClientSize = Tools.ReLayout.Size(292, 120);

            //reciprocal timer
            m_tmr1000ms = new Timer();
            // The timer ticks once per second but stays off until the Activated handler turns it
            // on in auto mode.
            m_tmr1000ms.Interval = 1000;
            m_tmr1000ms.Enabled = false;
            m_tmr1000ms.Tick += new EventHandler(tmr_1000ms_Tick);

            // This is an initial position only. SetLayout replaces it with a centered one.
            this.Location = Tools.ReLayout.Point(150, 150);

            this.Load += new EventHandler(MMI_MessageBox_Load);
            this.Activated += new EventHandler(MMI_MessageBox_Actived);
        }

        /// <summary>
        /// Runs on every KeyDown outside auto mode, so the listed function key still acts while the
        /// dialog is open. Any other key is ignored here.
        /// </summary>
        private void GroupFunctionKeyAction(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case (Keys)0xE9: Cnc.ResetCNC(); break; //Reset
                default: break;
            }
        }

        private void btn_KeyDown(object sender, KeyEventArgs e)
        {
            // In auto mode the flag is not set, so the matching KeyUp does nothing either.
            if (bAutoMode) return;

            bKeyDownOnly = true;
            GroupFunctionKeyAction(e);
        }

        private void ScreenSaver_KeyDown(object sender, KeyEventArgs e)
        {
            if (StopScreenSaver != null)
                StopScreenSaver();
        }

        /// <summary>
        /// Escape is checked before Key1 and Key2, so if Key1 were Escape the Escape branch would
        /// win. Key1 closes every style except Empty. Key2 closes only the two-button styles. The
        /// soft keyboard is hidden even when the style did not match.
        /// </summary>
        private void btn_KeyUp(object sender, KeyEventArgs e)
        {
            if (bAutoMode) return;

            if (bKeyDownOnly)
            {
                if (e.KeyCode == Keys.Escape)
                {
                    switch (m_ButtonStyle)
                    {
                        case InputButton.None:
                        case InputButton.OKCancel:
                        case InputButton.OK:
                        case InputButton.Empty:
                            if (bUseEsc)
                                this.DialogResult = DialogResult.Abort;
                            else
                                this.DialogResult = DialogResult.Cancel;
                            this.Close();
                            break;
                        case InputButton.YesNo:
                            // Returning here leaves the dialog open and also skips hiding the
                            // keyboard and clearing bKeyDownOnly below.
                            if (bUseEsc)
                                return;
                            this.DialogResult = DialogResult.No;
                            this.Close();
                            break;
                    }
                    SIPKeyBoard.Hide();
                }
                else if (e.KeyCode == m_Key1)
                {
                    switch (m_ButtonStyle)
                    {
                        case InputButton.None:
                        case InputButton.OKCancel:
                        case InputButton.OK:
                            this.DialogResult = DialogResult.OK;
                            this.Close();
                            break;
                        case InputButton.YesNo:
                            this.DialogResult = DialogResult.Yes;
                            this.Close();
                            break;
                    }
                    SIPKeyBoard.Hide();
                }
                else if(e.KeyCode == m_Key2)
                {
                    switch (m_ButtonStyle)
                    {
                        case InputButton.OKCancel:
                            this.DialogResult = DialogResult.Cancel;
                            this.Close();
                            break;
                        case InputButton.YesNo:
                            this.DialogResult = DialogResult.No;
                            this.Close();
                            break;
                    }
                    SIPKeyBoard.Hide();
                }
            }

            bKeyDownOnly = false;
        }

        private void MMI_MessageBox_Load(Object sender, System.EventArgs e)
        {
            // reset the result value. 
            this.DialogResult = DialogResult.None;
        }

        /// <summary>
        /// Activation can happen many times. Enabling the timer again does not reset
        /// nReciprocalTime, so the countdown does not restart.
        /// </summary>
        private void MMI_MessageBox_Actived(Object sender, System.EventArgs e)
        {
            if (nWaitTime != 0 && bAutoMode == true)
            {
                m_tmr1000ms.Enabled = true;
            }
        }

        #region 處理自動執行結束後的動作
        /// <summary>
        /// Example with WaitTime 3000: the first three ticks raise the elapsed time to 1000, 2000
        /// and 3000 and show 2, 1 and 0. The fourth tick closes the form and calls the callback, so
        /// the whole countdown takes about four seconds.
        /// </summary>
        private void tmr_1000ms_Tick(object sender, System.EventArgs e)
        {
            if (nWaitTime != 0 && bAutoMode == true)
            {
                if (nReciprocalTime < nWaitTime)
                {
                    nReciprocalTime += 1000;
                    String nowString = this.m_labPrompt.Text;

                    // Everything after the prompt's last space is replaced with a line break and
                    // the seconds left, so the prompt must contain a space. For example, "Closing
                    // in 3" becomes "Closing in \n2". Later ticks find the same space and replace
                    // only the number.
                    m_labPrompt.Text = nowString.Substring(0, nowString.LastIndexOf(" ")) + " \n" + ((nWaitTime - nReciprocalTime) / 1000).ToString();
                }
                else
                {
                    this.m_tmr1000ms.Enabled = false;
                    // CloseSafe leaves DialogResult as Cancel. The callback runs after the form
                    // has closed.
                    CloseSafe();
                    BackToReciprocalResultProc();
                }
            }
        }
        #endregion

        /// <summary>
        /// The clicked button is identified by comparing its caption with the localized strings. If
        /// no caption matches, DialogResult is left as it was, but the form still closes.
        /// </summary>
        private void btn_Click(object sender, System.EventArgs e)
        {
            if (bAutoMode) return;

            if (((Button)sender).Text == ResMap.Lookup("MMI::Common::BtnOK"))
            {
                DialogResult = DialogResult.OK;
            }
            else if (((Button)sender).Text == ResMap.Lookup("MMI::Common::BtnCancel"))
            {
                DialogResult = DialogResult.Cancel;
            }
            else if (((Button)sender).Text == ResMap.Lookup("MMI::Common::BtnYes"))
            {
                DialogResult = DialogResult.Yes;
            }
            else if (((Button)sender).Text == ResMap.Lookup("MMI::Common::BtnNo"))
            {
                DialogResult = DialogResult.No;
            }
            Close();
            SIPKeyBoard.Hide();
        }

        private void MMI_MessageBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (StopScreenSaver != null)
                StopScreenSaver();
        }

        /// <summary>
        /// Keeps the button's X position and moves it to the given Y, 10 pixels higher on HHB
        /// machines.
        /// </summary>
        private void SetBtnLocation(Button btn,int nHeight){
           
            if (Machine.isHHB)
                btn.Location = new Point(btn.Location.X, nHeight - 10);
            else
                btn.Location = new Point(btn.Location.X, nHeight);
        
        }
    }
}
