/*
 * Implements a modal login dialog in which the user picks a name from a drop-down list and types a
 * password. The caller runs InitAndShowDialog, which refills the list and blocks until the dialog
 * closes, then reads UserName and UserPwd. Keyboard navigation is split between the two input
 * controls' KeyDown and KeyUp handlers, which share the m_iskeyDownOnly and m_bCombBoxDropped
 * flags. Because KeyPreview is set, the form-level handlers see every key first: they pass keys to
 * MMIApi, stop the screen saver, and can reset the CNC. Captions follow language changes until the
 * form is disposed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;


namespace Calleno.MMICommon
{
	internal class Frm_LogInBox : Form
	{

		
		#region 轉發自請結束函數的函數 hBack
		/// <summary>
		/// Static, so one handler is shared by every instance of the dialog; the mouse and key
		/// handlers call it only when it is not null.
		/// </summary>
		internal static GlobalObject.ScreenSaver.StopHandler StopScreenSaver;
		#endregion
		#region 模擬外部裝置的按鍵事件
		/// <summary>
		/// Injects a key press into the system input stream; the name-list handler uses it to send
		/// F4 to the focused ComboBox.
		/// </summary>
		[DllImport("Coredll.dll", EntryPoint = "keybd_event", SetLastError = true)]
		private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, uint dwExtraInfo);
		#endregion
		private Label m_lblPrompt;
		private Label m_lblName;
		private Label m_lblPassword;

		private ComboBox m_cbxNameList;
		private TextBox m_txtPassword;
		private Button m_btnOk;
		/// <summary>
		/// Tracks whether the name list has been opened through the Return key. Return toggles it,
		/// and Down reads it to choose between moving selection and moving focus. InitAndShowDialog
		/// resets it to false.
		/// </summary>
		private bool m_bCombBoxDropped;
        /// <summary>
        /// Set by Input_KeyDown and cleared by each KeyUp handler after it acts, so a KeyUp only
        /// counts if a KeyDown reached one of the inputs first. For example, a key still held when
        /// the dialog opens is ignored on release.
        /// </summary>
        private bool m_iskeyDownOnly;
		/// <summary>
		/// Valid after InitAndShowDialog returns; it is the text of the selected list entry,
		/// because the list is DropDownList.
		/// </summary>
		public string UserName
		{
			get { return m_cbxNameList.Text; }
		}
		public string UserPwd
		{
			get { return m_txtPassword.Text; }
		}

		public Frm_LogInBox()
		{
			// Makes the form's KeyDown and KeyUp handlers run before those of the focused child
			// control.
			KeyPreview = true;
			MouseMove += new MouseEventHandler(SpecialLogInBox_MouseMove);
			KeyDown +=new KeyEventHandler(SpecialLogInBox_KeyDown);
			KeyUp += new KeyEventHandler(SpecialLogInBox_KeyUp);
			// Needed to detach the language-change subscription made at the end of the
			// constructor.
			Disposed += new EventHandler(Frm_LogInBox_Disposed);
			#region	About m_lblPrompt
			m_lblPrompt = new Label();
			m_lblPrompt.Location = Tools.ReLayout.Point(10, 15);
			m_lblPrompt.Size = Tools.ReLayout.Size(270, 40);
			m_lblPrompt.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			m_lblPrompt.Font = new System.Drawing.Font(MMIConfig.ProgFontType, 12 * (float)MMIConfig.ScreenStretch, System.Drawing.FontStyle.Regular);
			m_lblPrompt.Text = Calleno.OpenCNC.ResMap.Lookup("Autho::PromptChooseNamePwd");
			Controls.Add(m_lblPrompt);
			#endregion
			#region	About m_lblName
			m_lblName = new Label();
			m_lblName.Location = Tools.ReLayout.Point(10, 62);
			m_lblName.Size = Tools.ReLayout.Size(95, 28);
			m_lblName.TextAlign = System.Drawing.ContentAlignment.TopRight;
			m_lblName.Font = new System.Drawing.Font(MMIConfig.ProgFontType, 12 * (float)MMIConfig.ScreenStretch, System.Drawing.FontStyle.Regular);
            m_lblName.Text = Calleno.OpenCNC.ResMap.Lookup("Autho::Lab_Name");
			Controls.Add(m_lblName);
			#endregion
			#region	About m_lblPassword
			m_lblPassword = new Label();
			m_lblPassword.Location = Tools.ReLayout.Point(10, 102);
			m_lblPassword.Size = Tools.ReLayout.Size(95, 28);
			m_lblPassword.TextAlign = System.Drawing.ContentAlignment.TopRight;
			m_lblPassword.Font = new System.Drawing.Font(MMIConfig.ProgFontType, 12 * (float)MMIConfig.ScreenStretch, System.Drawing.FontStyle.Regular);
			m_lblPassword.Text = Calleno.OpenCNC.ResMap.Lookup("Autho::Lab_Password");
			Controls.Add(m_lblPassword);
			#endregion
			#region	About m_txtPassword
			m_txtPassword = new TextBox();
			m_txtPassword.Location = Tools.ReLayout.Point(105, 100);
			m_txtPassword.Size = Tools.ReLayout.Size(190, 28);
			m_txtPassword.TextAlign = HorizontalAlignment.Left;
			m_txtPassword.Font = new System.Drawing.Font(MMIConfig.ProgFontType, 12 * (float)MMIConfig.ScreenStretch, System.Drawing.FontStyle.Regular);
			m_txtPassword.KeyDown += new KeyEventHandler(Input_KeyDown);
			m_txtPassword.KeyUp += new KeyEventHandler(m_tbx_Password_KeyUp);
			m_txtPassword.PasswordChar = '*';
			Controls.Add(m_txtPassword);
			#endregion
			#region	About m_cbxNameList
			m_cbxNameList = new ComboBox();
			m_cbxNameList.Location = Tools.ReLayout.Point(105, 60);
			m_cbxNameList.Size = Tools.ReLayout.Size(190, 28);
			m_cbxNameList.Font = new System.Drawing.Font(MMIConfig.ProgFontType, 12 * (float)MMIConfig.ScreenStretch, System.Drawing.FontStyle.Regular);
			m_cbxNameList.KeyDown += new KeyEventHandler(Input_KeyDown);
			m_cbxNameList.KeyUp += new KeyEventHandler(m_cbx_NameList_KeyUp);
			// Limits the name to list entries, so UserName is always one of the items added in
			// InitAndShowDialog.
			m_cbxNameList.DropDownStyle = ComboBoxStyle.DropDownList;
			Controls.Add(m_cbxNameList);
			#endregion
			#region	About m_btnOk
			m_btnOk = new Button();
			m_btnOk.Location = Tools.ReLayout.Point(225, 140);
			m_btnOk.Size = Tools.ReLayout.Size(70, 25);
			m_btnOk.Text = Calleno.OpenCNC.ResMap.Lookup("MMI::Common::BtnOK");
			m_btnOk.Font = new System.Drawing.Font(MMIConfig.ProgFontType, 10 * (float)MMIConfig.ScreenStretch, System.Drawing.FontStyle.Regular);
			m_btnOk.TabStop = false;// Don't Switch
			m_btnOk.Click += new EventHandler(m_btn_Ok_Click);
			// The HHB layout uses a taller OK button and form: the button height goes from 25 to
			// 45 and the form height from 200 to 218.
			if (Machine.isHHBLayout)
			{
				m_btnOk.Location = Tools.ReLayout.Point(225, 132);
				m_btnOk.Size = Tools.ReLayout.Size(70, 45);
			}
			Controls.Add(m_btnOk);
			#endregion
			#region	About Me
			this.Location = Tools.ReLayout.Point(230, 150);
			this.Size = Tools.ReLayout.Size(320, 200);
			if (Machine.isHHBLayout)
			{
				this.Size = Tools.ReLayout.Size(320, 218);
			}
            Font = new System.Drawing.Font(MMIConfig.ProgFontType, 12 * (float)MMIConfig.ScreenStretch, System.Drawing.FontStyle.Regular);
			Text = Calleno.OpenCNC.ResMap.Lookup("Autho::TitleLogIn");
			MinimizeBox = false;
			MaximizeBox = false;
			#endregion
			// The subscription lives on Machine.Param, so it is removed again in
			// Frm_LogInBox_Disposed.
			Machine.Param.DoLanguageChange += new Machine.Param.LanguageChange(Param_DoLanguageChange);
		}
		/// <summary>
		/// 將會根據目前允許的修改權限清單，於登入視窗的使用者下拉選單中
		/// 列出可登入的系統人員名稱，並設定視窗大小與相對位置
		/// </summary>
		/// <returns>視窗回傳之DialogResult</returns>
		public System.Windows.Forms.DialogResult InitAndShowDialog()
		{
			// Each call starts from a clean state, because one instance can be shown several
			// times.
			m_bCombBoxDropped = false;
			m_txtPassword.Text = "";
			m_cbxNameList.Items.Clear();
			// The fixed "U" entry is always at index 0 and is the default selection set below.
			m_cbxNameList.Items.Add("U");
			List<String> machList_T = Authority.AuthoManager.GetEndUserNameList();
			for (int i = 0; i < machList_T.Count; i++)
			{
                // IndexOf is case-sensitive here, so only names containing the exact uppercase
                // "SAMPLE" are left out.
                if (machList_T[i].IndexOf("SAMPLE") < 0)
                {
                    m_cbxNameList.Items.Add(machList_T[i]);
                }
			}
			m_cbxNameList.SelectedIndex = 0;

            // Switches the function-key menu to OK/Cancel while the dialog is modal, then restores
            // it with ".." after ShowDialog returns, whatever the result.
            Sys.ActionCenter.ChangeFenu("OkCancel");
			System.Windows.Forms.DialogResult iReturn = this.ShowDialog();
            Sys.ActionCenter.ChangeFenu("..");
			return iReturn;
		}
		private void Input_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Down)
			{
				e.Handled = true;	//避免ComboBox會使用到Down鍵，所以同winForm一樣先把Key Down吃到
			}
            // Arms the matching KeyUp handler of whichever input has focus.
            m_iskeyDownOnly = true;
		}
		/// <summary>
		/// Return opens the list, Down moves to the next name or to the password box, Escape or F2
		/// cancels, and F1 accepts.
		/// </summary>
		private void m_cbx_NameList_KeyUp(object sender, KeyEventArgs e)
		{
            if (m_iskeyDownOnly)
            {
                switch (e.KeyCode)
                {
                    case Keys.Return:
                        {
                            // On the first Return a synthetic F4 press and release opens the list.
                            // On the second Return only the flag is cleared, and the list's own
                            // handling of Return closes it.
                            if (!m_bCombBoxDropped)
                            {
                                m_bCombBoxDropped = true;
                                keybd_event(115, 0, 0, 0);	//模擬按下F4
                                keybd_event(115, 0, 2, 0);	// KEYEVENTF_KEYUP releases F4
                                break;
                            }
                            else
                            {
                                m_bCombBoxDropped = false;
                                break;
                            }
                        }
                    case Keys.Escape:
                        {
                            DialogResult = System.Windows.Forms.DialogResult.Cancel;
                            this.Close();
                            break;
                        }
                    case Keys.Down:
                        {
                            // With the list closed, Down moves focus to the password box; with it
                            // open, Down steps the selection because the ComboBox's own Down
                            // handling was suppressed on KeyDown.
                            if (!m_bCombBoxDropped)
                            {
                                m_txtPassword.Focus();
                                break;
                            }
                            else
                            {
                                // Stops at the last entry; for example, with 4 items and index 3,
                                // 3 + 1 is not less than 4, so the selection stays.
                                if (m_cbxNameList.SelectedIndex + 1 < m_cbxNameList.Items.Count)
                                {
                                    m_cbxNameList.SelectedIndex += 1;
                                    break;
                                }
                                else break;
                            }
                        }
                    case Keys.F1:
                        {
                            DialogResult = System.Windows.Forms.DialogResult.OK;
                            this.Close();
                            break;
                        }
                    case Keys.F2:
                        {
                            DialogResult = System.Windows.Forms.DialogResult.Cancel;
                            this.Close();
                            break;
                        }
                    default:
                        break;
                }
                m_iskeyDownOnly = false;
            }
		}

		/// <summary>
		/// Return or F1 accepts, Escape or F2 cancels, and Up goes back to the name list.
		/// </summary>
		private void m_tbx_Password_KeyUp(object sender, KeyEventArgs e)
		{
            if (m_iskeyDownOnly)
            {
                switch (e.KeyCode)
                {
                    case Keys.Return:
                    case Keys.F1:
                        {
                            DialogResult = System.Windows.Forms.DialogResult.OK;
                            this.Close();
                            break;
                        }
                    case Keys.Escape:
                    case Keys.F2:
                        {
                            DialogResult = System.Windows.Forms.DialogResult.Cancel;
                            this.Close();
                            break;
                        }
                    case Keys.Up:
                        {
                            m_cbxNameList.Focus();
                            break;
                        }
                    default:
                        break;
                }
                m_iskeyDownOnly = false;
            }
		}
		void m_btn_Ok_Click(object sender, EventArgs e)
		{
			DialogResult = System.Windows.Forms.DialogResult.OK;
			this.Close();
		}

		/// <summary>
		/// Any mouse movement over the form counts as activity for the screen saver.
		/// </summary>
		void SpecialLogInBox_MouseMove(object sender, MouseEventArgs e)
		{
			if (StopScreenSaver != null)
				StopScreenSaver();
			return;
		}
		
		void SpecialLogInBox_KeyDown(object sender, KeyEventArgs e)
        {
			// Letter, digit and symbol keys, with or without modifiers, raise the flag.
			if ((e.KeyCode >= Keys.A && e.KeyCode <= Keys.Z) 
				|| (e.KeyCode >= Keys.D0 && e.KeyCode <= Keys.D9) 
				|| (e.KeyCode >= Keys.NumPad0 && e.KeyCode <= Keys.NumPad9)
				|| (e.KeyCode >= Keys.Multiply && e.KeyCode <= Keys.Divide)
				|| (e.KeyCode >= Keys.OemSemicolon && e.KeyCode <= Keys.OemBackslash) )
			{
				MMIApi.bProtectOPLogPostKeydown = true;
			}

            // The case value is the bitwise OR of the two key codes.
            switch (e.KeyCode)
            {
                case Keys.NumPad9 | Keys.F17:
                    Calleno.OpenCNC.Cnc.ResetCNC();
                    break;
                default:
                    break;
            }
			// Every key is passed on to the shared MMIApi capture handler, and the screen saver is
			// then stopped.
			MMIApi.CaptureForm_KeyDown(sender, e);

			if (StopScreenSaver != null)
				StopScreenSaver();
		}

		void SpecialLogInBox_KeyUp(object sender, KeyEventArgs e)
		{
			MMIApi.CaptureForm_KeyUp(sender, e);
		}
		/// <summary>
		/// Sets the same resource keys as the constructor, so the captions match the current
		/// language.
		/// </summary>
		void Param_DoLanguageChange()
		{
			this.Text = Calleno.OpenCNC.ResMap.Lookup("Autho::TitleLogIn");
			m_lblPrompt.Text = Calleno.OpenCNC.ResMap.Lookup("Autho::PromptChooseNamePwd");
			m_lblName.Text = Calleno.OpenCNC.ResMap.Lookup("Autho::Lab_Name");
			m_lblPassword.Text = Calleno.OpenCNC.ResMap.Lookup("Autho::Lab_Password");
			m_btnOk.Text = Calleno.OpenCNC.ResMap.Lookup("MMI::Common::BtnOK");
		}

		private void Frm_LogInBox_Disposed(object sender, EventArgs e)
		{
			// Delegate equality compares the target and the method, so this new delegate removes
			// the one added in the constructor.
			Machine.Param.DoLanguageChange -= new Machine.Param.LanguageChange(Param_DoLanguageChange);
		}

	}
}
