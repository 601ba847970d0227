/*
 * Shows a pop-up screen where a CNC use-time licence password is entered and checked, and watches
 * the licence state on a timer. Each refresh, SetLayout reads the seed, serial number and times
 * from Cnc.UseTime and Cnc.OptionProtect, works out the displayed check digit and brings the entry
 * panel forward. InputProcess joins the four text boxes and passes them to putPassKey; on success
 * the result panel replaces the entry panel. A one-second timer runs DeadLineCheck, which forces
 * the dialog open when the licence status reports a problem. The m_bOutOfUseTime flag, shared by
 * the timer, the exit actions and On_Hide, keeps the dialog from being dismissed while the licence
 * is out of use.
 */
#region 命名空間參考
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.Tools;
#endregion

namespace Calleno.MMICommon
{
    /// <summary>
    /// Popup screen driven by named actions and a timer rather than by public calls, apart from
    /// SetLayout.
    /// </summary>
    internal class Scr_PassAP: ScreenBase
    {

        /// <summary>
        /// Entry panel; it shares its position and size with m_panResult, so z-order
        /// (BringToFront/SendToBack) decides which of the two is shown.
        /// </summary>
        private Panel           m_panPass;
        private TextBox         m_txtPass1;
        private TextBox         m_txtPass2;
        private TextBox         m_txtPass3;
        private TextBox         m_txtPass4;
        /// <summary>
        /// Navigation ring indexed 1 to 4 for the boxes; slots 0 and 5 repeat box 4 and box 1, so
        /// moving past either end wraps round without bounds checks.
        /// </summary>
        private TextBox[]       m_txtCollection;
        private Label           m_lblTitleCncSer;
        private Label           m_lblValCncSer;
        private Label           m_lblTitleCncSerCheck;
        private Label           m_lblValCncSerCheck;
        private Label           m_lblTitlePassword;
        private Label           m_lblSerialValue;
        private Label           m_lblTitleSerial;
        private Label           m_lblPassStatus;

        private Label           m_lblTitleSuccess;
        private Label           m_lblStartTitle;
        private Label           m_lblStartValue;
        private Label           m_lblEndTitle;
        private Label           m_lblEndValue;

        /// <summary>
        /// Result panel shown after a key is accepted, holding the start and end labels.
        /// </summary>
        private Panel           m_panResult;
        /// <summary>
        /// Enabled in InitializeComponent, so checks begin as soon as the screen is built, whether
        /// or not it is visible.
        /// </summary>
        private Timer           m_tmrTime;

        /// <summary>
        /// True while the screen was forced open by DeadLineCheck; it blocks both the exit actions
        /// and repeat checks until On_Hide or a correct key clears it.
        /// </summary>
        private bool                m_bOutOfUseTime;
        /// <summary>
        /// Count of keys matched so far in the CheckRDUnMark sequence, shared across all four
        /// boxes, so the sequence may span box changes.
        /// </summary>
        private int                 m_nKeyState;
        
        
        /// <summary>
        /// Set by GetPassVer during SetLayout and read by the key-sequence handling and
        /// UseTimeSeedMaskMakerRD.
        /// </summary>
        private PassVer             m_PassVerNum;

        public enum PassVer
        {
            None,   //沒有OP230
            V1,     //OP230
            V2,     //OP231 OP232
            V3      //OP235 OP237 OP238
        };

        /// <summary>
        /// Maps action names to handlers; the OK and both exit actions share PassBoxHide, so they
        /// behave the same.
        /// </summary>
        public Scr_PassAP()
        {
            SetPopupbase(true);
            InitializeComponent();
            this.AddAction("DoSetUseTime", new DoActionHandler(DoSetUseTime));
            this.AddAction("DoUseTimeInput", new DoActionHandler(InputProcess));
            this.AddAction("DoInputOk", new DoActionHandler(PassBoxHide));
            this.AddAction("ExitInputOk", new DoActionHandler(PassBoxHide));
            this.AddAction("ExitUseTimeSet", new DoActionHandler(PassBoxHide));
            ScreenName = "PassAP";
        
        }

        /// <summary>
        /// Clearing the flag after hiding lets the next timer tick run DeadLineCheck again.
        /// </summary>
        protected  override void On_Hide(object sender, ActionEventArgs e)
        {
            SIPKeyBoard.Hide();
            base.On_Hide(null, null);
            m_bOutOfUseTime = false;
        }

        protected internal override void SetChildFocus()
        {
            m_txtPass1.Focus();
        }


        /// <summary>
        /// Any exception from the lookup or from the handler falls back to raising the
        /// "UseTimePassword" menu, so a failing action still leaves the password menu up.
        /// </summary>
        protected internal override void ProcessAction(object sender, ActionEventArgs e)
        {
            try
            {
                this.UniqueActions[e.Action].Invoke(sender, e);
            }
            catch
            {
                RaiseChangeFenu("UseTimePassword");
            }
        }
        
        

        /// <summary>
        /// GetPassVer must run first so that m_PassVerNum matches the current seed; any exception
        /// in the rebuild is shown in a message box instead of being thrown.
        /// </summary>
        public void SetLayout()
        {
            try
            {
                GetPassVer();
                PutTitleString(ResMap.Lookup("MMI::Password::Title"));
                m_txtPass1.Text = "";
                m_txtPass2.Text = "";
                m_txtPass3.Text = "";
                m_txtPass4.Text = "";
                string szTemp;
                
                // The status line shows either the "always" text or the end date, followed by
                // either the kernel version or a status message.
                if (Cnc.UseTime.NoLimit)
                {
                    szTemp = ResMap.Lookup("MMI::Password::Always") + "        V" + Ver.Kernel();
                }
                else
                {
                    int nLongTemp = Cnc.UseTime.TimeStart;
                    // TimeStart packs the year offset in bits 24 to 31, a zero-based month in bits
                    // 20 to 23 and the day in bits 15 to 19.
                    int nYear = (int)(nLongTemp & 0xFF000000) >> 24;
                    int nMonth = (nLongTemp & 0x00F00000) >> 20;
                    int nDay = (nLongTemp & 0x000F8000) >> 15;
                    string szResult;
                    // Status 1000 or more is shown as a hardware mismatch, and 10 as an invalid
                    // upgrade; any other status shows the kernel version.
                    if (Cnc.UseTime.Status >= 1000)
                    {   //硬體ID不合法
                        szResult = ResMap.Lookup("MMI::Password::HarewareNotMatch");
                    }
                    else if (Cnc.UseTime.Status == 10)
                    {	//鍵入到最後一組，4位數字，數字位數有問題為10 
                        szResult = ResMap.Lookup("MMI::Password::InvalidUpgrade");
                    }
                    else 
                    {
                        szResult = "V" + Ver.Kernel();
                    }
                    
                    try
                    {
                        // convTime is built only as a check: if the packed start date is not a
                        // valid date (day 0 or month field 12 and above, for example), the current
                        // time is shown instead of TimeSet.
                        DateTime convTime = new DateTime(nYear + 1900, nMonth + 1, nDay);
                        szTemp = Cnc.UseTime.TimeSet.ToString("yyyy/MM/dd") + "        " + szResult;
                    }
                    catch
                    {
                        szTemp = DateTime.Now.ToString() + "        " + szResult;
                    }
                }

                // Height is scaled by the vertical stretch here, unlike the fixed value set in
                // PasswordRightProcess.
                Height = (int)(160 * ReLayout.VStretch);
                Text = ResMap.Lookup("MMI::Password::Title");
                m_lblPassStatus.Text = ResMap.Lookup("MMI::Password::EndTime") + szTemp;
                m_lblTitleSerial.Text = ResMap.Lookup("MMI::Password::CheckNo");
                m_lblTitlePassword.Text = ResMap.Lookup("MMI::Password::PassNo");
                m_lblTitleCncSer.Text = ResMap.Lookup("MMI::Password::CncSerial");
                m_lblTitleCncSerCheck.Text = ResMap.Lookup("MMI::Password::CncSerialCheck");
                m_lblTitleSuccess.Text = ResMap.Lookup("MMI::Password::InputOk");
                m_lblStartTitle.Text = ResMap.Lookup("MMI::Password::StartTime");
                m_lblEndTitle.Text = ResMap.Lookup("MMI::Password::EndTime");


                m_lblSerialValue.Text = MMIApi.UseTimeSeedMaskMaker();
                m_lblValCncSer.Text = Cnc.OptionProtect.SerialNo;
                // The check digit always comes from the basic algorithm here; the V3 form only
                // replaces it after the CheckRDUnMark key sequence.
                m_lblValCncSerCheck.Text = CalculateCncCheckNo(Cnc.OptionProtect.SerialNo , Cnc.UseTime.PassSeed);

                m_panPass.BringToFront();
                m_txtPass1.Focus();
            }
            catch (Exception ex)
            {
                ShowMessageBox.Show(ex.Message);
            }
        }

        protected override void On_Show()
        {
            SIPKeyBoard.Show(this.Left, this.Top + this.Height);
            base.On_Show();
        }

        /// <summary>
        /// Both panels are resized to fill the client area; the null checks matter because
        /// InitializeComponent sets Size before the panels are created, which can raise OnResize
        /// early.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            Rectangle bounds = GetClientRect();

            if (m_panPass != null)
            {
                m_panPass.Location = new Point(bounds.X, bounds.Y);
                m_panPass.Size = new Size(bounds.Width, bounds.Height);
            }
            if (m_panResult != null)
            {
                m_panResult.Location = new Point(bounds.X, bounds.Y);
                m_panResult.Size = new Size(bounds.Width, bounds.Height);
            }
            base.OnResize(e);
        }

        /// <summary>
        /// Builds both panels at the same origin; the key boxes allow 6, 6, 6 and 3 characters, and
        /// only boxes 1 to 3 auto-advance on text change.
        /// </summary>
        private void InitializeComponent()
        {
            Location = ReLayout.Point(230, 150);
            Size = ReLayout.Size(340, 160);
            this.Priority = ScreenPriority.UserTime;

            m_panPass = new Panel();
            m_txtPass4 = new TextBox();
            m_txtPass3 = new TextBox();
            m_txtPass2 = new TextBox();
            m_txtPass1 = new TextBox();
            m_lblTitleCncSer = new Label();
            m_lblValCncSer = new Label();
            m_lblTitleCncSerCheck = new Label();
            m_lblValCncSerCheck = new Label();
            m_lblTitlePassword = new Label();
            m_lblSerialValue = new Label();
            m_lblTitleSerial = new Label();
            m_lblPassStatus = new Label();

            m_panResult = new Panel();
            m_lblTitleSuccess = new Label();
            m_lblStartTitle = new Label();
            m_lblStartValue = new Label();
            m_lblEndTitle = new Label();
            m_lblEndValue = new Label();

            //m_panPass
            {
                m_panPass.Controls.Add(m_lblPassStatus);
                m_panPass.Controls.Add(m_lblTitleCncSer);
                m_panPass.Controls.Add(m_lblValCncSer);
                m_panPass.Controls.Add(m_lblTitleCncSerCheck);
                m_panPass.Controls.Add(m_lblValCncSerCheck);
                m_panPass.Controls.Add(m_lblTitleSerial);
                m_panPass.Controls.Add(m_lblSerialValue);
                m_panPass.Controls.Add(m_lblTitlePassword);
                m_panPass.Controls.Add(m_txtPass4);
                m_panPass.Controls.Add(m_txtPass3);
                m_panPass.Controls.Add(m_txtPass2);
                m_panPass.Controls.Add(m_txtPass1);

                m_panPass.Location = ReLayout.Point(0, 0);
                m_panPass.Size = ReLayout.Size(340, 136);
            }

            //m_txtPass4
            {
                m_txtPass4.Font = new Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch, 
                                FontStyle.Regular);
                m_txtPass4.Location = ReLayout.Point(292, 101);
                m_txtPass4.MaxLength = 3;
                m_txtPass4.Size = ReLayout.Size(24, 26);
                m_txtPass4.Text = "";
                m_txtPass4.KeyDown += new KeyEventHandler(txt_Pass4_KeyDown);
            }
            //m_txtPass3
            {
                m_txtPass3.Font = new Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch,
                    FontStyle.Regular);
                m_txtPass3.Location = ReLayout.Point(224, 101);
                m_txtPass3.MaxLength = 6;
                m_txtPass3.Size = ReLayout.Size(64, 26);
                m_txtPass3.Text = "";
                m_txtPass3.KeyDown += new KeyEventHandler(txt_Pass3_KeyDown);
                m_txtPass3.TextChanged += new EventHandler(txt_Pass3_TextChanged);
            }
            //m_txtPass2
            {
                m_txtPass2.Font = new Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch,
                    FontStyle.Regular);
                m_txtPass2.Location = ReLayout.Point(156, 101);
                m_txtPass2.MaxLength = 6;
                m_txtPass2.Size = ReLayout.Size(64, 26);
                m_txtPass2.Text = "";
                m_txtPass2.KeyDown += new KeyEventHandler(txt_Pass2_KeyDown);
                m_txtPass2.TextChanged += new EventHandler(txt_Pass2_TextChanged);
            }
            //m_txtPass1
            {
                m_txtPass1.Font = new Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch,
                    FontStyle.Regular);
                m_txtPass1.Location = ReLayout.Point(88, 101);
                m_txtPass1.MaxLength = 6;
                m_txtPass1.Size = ReLayout.Size(64, 26);
                m_txtPass1.Text = "";
                m_txtPass1.KeyDown += new KeyEventHandler(txt_Pass1_KeyDown);
                m_txtPass1.TextChanged += new EventHandler(txt_Pass1_TextChanged);
            }
            //m_lblTitlePassword
           {
               m_lblTitlePassword.Font = new Font(MMIConfig.DefAppFontType, 9.75F * MMIConfig.FontStretch,
                   FontStyle.Regular);
               m_lblTitlePassword.Location = ReLayout.Point(8, 101);
               m_lblTitlePassword.Size = ReLayout.Size(80, 24);
               m_lblTitlePassword.Text = "Password";
           }
            //m_lblSerialValue
            {
                m_lblSerialValue.Font = new Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch,
                    FontStyle.Regular);
                m_lblSerialValue.Location = ReLayout.Point(88, 69);
                m_lblSerialValue.Size = ReLayout.Size(300, 24);
                m_lblSerialValue.Text = "1234";
            }
            //m_lblTitleSerial
            {
                m_lblTitleSerial.Font = new Font(MMIConfig.DefAppFontType, 9.75F * MMIConfig.FontStretch,
                    FontStyle.Regular);
                m_lblTitleSerial.Location = ReLayout.Point(8, 69);
                m_lblTitleSerial.Size = ReLayout.Size(80, 24);
                m_lblTitleSerial.Text = "Serial:";
            }
            //m_lblPassStatus
            {
                m_lblPassStatus.Font = new Font(MMIConfig.DefAppFontType, 9.75F * MMIConfig.FontStretch,
                    FontStyle.Regular);
                m_lblPassStatus.Location = ReLayout.Point(8, 7);
                m_lblPassStatus.Size = ReLayout.Size(332, 24);
                m_lblPassStatus.Text = "label1";
               

            }

            {//Title
                m_lblTitleCncSer.Font = new Font(MMIConfig.DefAppFontType, 9.75F * MMIConfig.FontStretch,
                    FontStyle.Regular);
                m_lblTitleCncSer.Location = ReLayout.Point(8, 37);
                m_lblTitleCncSer.Size = ReLayout.Size(80, 24);
                m_lblTitleCncSer.Text = "CNC Ser";
            }
            {//Value
                m_lblValCncSer.Font = new Font(MMIConfig.DefAppFontType, 9.75F * MMIConfig.FontStretch,
                    FontStyle.Regular);
                m_lblValCncSer.Location = ReLayout.Point(88, 37);
                m_lblValCncSer.Size = ReLayout.Size(124, 24);
                m_lblValCncSer.Text = "CNC Ser";
                
            }
            {//Title
                m_lblTitleCncSerCheck.Font = new Font(MMIConfig.DefAppFontType, 9.75F * MMIConfig.FontStretch,
                    FontStyle.Regular);
                m_lblTitleCncSerCheck.Location = ReLayout.Point(230, 37);
                m_lblTitleCncSerCheck.Size = ReLayout.Size(50, 24);
                m_lblTitleCncSerCheck.Text = "C";
            }
            {//Value
                m_lblValCncSerCheck.Font = new Font(MMIConfig.DefAppFontType, 9.75F * MMIConfig.FontStretch,
                    FontStyle.Regular);
                m_lblValCncSerCheck.Location = ReLayout.Point(280, 37);
                m_lblValCncSerCheck.Size = ReLayout.Size(44, 24);
                m_lblValCncSerCheck.TextAlign = ContentAlignment.TopCenter;
                m_lblValCncSerCheck.Text = "CNC Ser";
            }
            

            //m_panResult
            {
                m_panResult.Controls.Add(m_lblEndValue);
                m_panResult.Controls.Add(m_lblEndTitle);
                m_panResult.Controls.Add(m_lblStartValue);
                m_panResult.Controls.Add(m_lblStartTitle);
                m_panResult.Controls.Add(m_lblTitleSuccess);

                m_panResult.Location = ReLayout.Point(0, 0);
                m_panResult.Size = ReLayout.Size(340, 136);
            }
            //m_lblTitleSuccess
            {
                m_lblTitleSuccess.Font = new Font(MMIConfig.DefAppFontType, 9.75F * MMIConfig.FontStretch,
                    FontStyle.Regular);
                m_lblTitleSuccess.Location = ReLayout.Point(8, 7);
                m_lblTitleSuccess.Size = ReLayout.Size(320, 24);
                m_lblTitleSuccess.Text = "label1";
            }
            //m_lblStartTitle
            {
                m_lblStartTitle.Font = new Font(MMIConfig.DefAppFontType, 9.75F * MMIConfig.FontStretch,
                    FontStyle.Regular);
                m_lblStartTitle.Location = ReLayout.Point(8, 39);
                m_lblStartTitle.Size = ReLayout.Size(150, 24);
                m_lblStartTitle.Text = "Start";
            }
            //m_lblStartValue
            {
                m_lblStartValue.Font = new Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch,
                    FontStyle.Regular);
                m_lblStartValue.Location = ReLayout.Point(158, 39);
                m_lblStartValue.Size = ReLayout.Size(170, 24);
                m_lblStartValue.Text = "label3";
            }
            //m_lblEndTitle
            {
                m_lblEndTitle.Font = new Font(MMIConfig.DefAppFontType, 9.75F * MMIConfig.FontStretch,
                    FontStyle.Regular);
                m_lblEndTitle.Location = ReLayout.Point(8, 71);
                m_lblEndTitle.Size = ReLayout.Size(150, 24);
                m_lblEndTitle.Text = "End";

            }
            //m_lblEndValue
            {
                m_lblEndValue.Font = new Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch,
                    FontStyle.Regular);
                m_lblEndValue.Location = ReLayout.Point(158, 71);
                m_lblEndValue.Size = ReLayout.Size(170, 24);
                m_lblEndValue.Text = "label5";
            }

            m_txtCollection = new TextBox[] {m_txtPass4, m_txtPass1, m_txtPass2, m_txtPass3, m_txtPass4, m_txtPass1 };
            //This
            ClientSize = ReLayout.Size(332, 133);
            Controls.Add(m_panPass);
            Controls.Add(m_panResult);
            Text = "Form1";

            //Timer
            m_tmrTime = new Timer();
            m_tmrTime.Enabled = true;
            m_tmrTime.Interval = 1000;
            m_tmrTime.Tick += new EventHandler(tmr_Time_Tick);
        }

        /// <summary>
        /// Weighted checksum of the serial against a four-character mask: the first four seed
        /// characters, or characters 5 to 8 when the seed has 9 or more. For example, serial "AB"
        /// with mask "1234" gives 65*49 + 66*50 = 6485; 6485 % 10 = 5, plus 48 yields '5'. An empty
        /// serial gives '0', and any exception (a seed under four characters, for instance) also
        /// yields "0".
        /// </summary>
        private string CalculateCncCheckNo(string szSerialNo, string szRandomNo)
        {
            int nIndex = 0;
            int nNum = 0;
            string szMask = "";
            string szResult;
            try
            {
                if (szRandomNo.Length < 9)
                {
                    szMask = szRandomNo.Substring(0, 4);
                }
                else
                {
                    szMask = szRandomNo.Substring(5, 4);
                }
                for (nIndex = 0; nIndex < szSerialNo.Length; nIndex++)
                {
                    nNum += szSerialNo[nIndex] * szMask[nIndex % szMask.Length];
                }
                // Adding 48 turns the 0 to 9 remainder into its ASCII digit.
                nNum = (nNum % 10) + 48;
                szResult = Convert.ToChar(nNum).ToString();
            }
            catch
            {
                szResult = "0";
            }
            return szResult;
            
        }
        /// <summary>
        /// Seed "123456789" with check digit '5': "678" + "5" = 6785; the codes of seed[1] and
        /// seed[2] are 50 and 51, so (5000 + 51 + 6785) % 10000 = 1836, giving "1836". Only the
        /// number parse is guarded, so a seed under four characters throws out of this method.
        /// </summary>
        private string CalculateCncCheckNoV3(string szSerialNo, string szRandomNo)
        {
            
            string szTemp = szRandomNo.Substring(szRandomNo.Length - 4, 3) + CalculateCncCheckNo(szSerialNo, szRandomNo);
            int nNumeric = 0;
            try
            {
                nNumeric = Convert.ToInt32(szTemp);
            }
            catch 
            {
                nNumeric = 0;
            }
            // Convert.ToChar on a one-character string gives that character, so these are
            // character codes, not digit values.
            int nSsssss = Convert.ToInt32(Convert.ToChar(szRandomNo.Substring(1, 1)));
            int nABCDEF = Convert.ToInt32(Convert.ToChar(szRandomNo.Substring(2, 1)));
            


            return ((nSsssss * 100 + nABCDEF + nNumeric) % 10000).ToString("0000");
        }
        /// <summary>
        /// Reduces a "yymm"-style string to two characters: the first pair mod 10 as a decimal
        /// digit, the second pair mod 13 as one hex digit. For example, "2412" gives "4" + "C".
        /// Strings under two or four characters yield only the parts they can supply.
        /// </summary>
        private string FormatFactoryDate(string szInDate)
        {
            int nTemp = 0;
            string szTemp = "";
            try
            {
                if (szInDate.Length >= 2)
                {
                    nTemp = Num.FastIntParse(szInDate.Substring(0, 2)) % 10;
                    szTemp += nTemp.ToString("D1");
                }
                if (szInDate.Length >= 4)
                {
                    nTemp = Num.FastIntParse(szInDate.Substring(2, 2)) % 13;
                    szTemp += nTemp.ToString("X1");
                }
                return szTemp;
            }
            catch
            {
                return szTemp;
            }
        }
        /// <summary>
        /// Uses the same bit layout as TimeStart, plus the low 15 bits, and joins the decimal
        /// values with no separators, so the result has no fixed width.
        /// </summary>
        private string GetLongToDate(uint nStartTime)
        {
            uint uYear = ((uint)nStartTime & 0xFF000000) >> 24;
            uint uMonth = ((uint)nStartTime & 0x00F00000) >> 20;
            uint uDay = ((uint)nStartTime & 0x000F8000) >> 15;
            uint uHour = ((uint)nStartTime & 0x00007fff);

            return uYear.ToString() + uMonth.ToString() + uDay.ToString() + uHour.ToString();
        }
        #region Function Process

        /// <summary>
        /// Runs the hidden key sequence check first, so arrow keys both advance that sequence and
        /// move focus. Right and Left only change boxes when the caret is already at the end or the
        /// start.
        /// </summary>
        private void ProcessKeys(int nIndex, Keys keyCode)
        {
            CheckRDUnMark(keyCode);
            switch (keyCode)
            {
                case Keys.Down:
                    m_txtCollection[nIndex + 1].SelectionStart = m_txtCollection[nIndex + 1].TextLength;
                    m_txtCollection[nIndex + 1].Focus();
                    break;
                case Keys.Right:
                    if (m_txtCollection[nIndex].SelectionStart >= m_txtCollection[nIndex].TextLength)
                    {
                        m_txtCollection[nIndex + 1].SelectionStart = 0;
                        m_txtCollection[nIndex + 1].Focus();
                    }
                    break;
                case Keys.Up:
                    m_txtCollection[nIndex - 1].SelectionStart = m_txtCollection[nIndex - 1].TextLength;
                    m_txtCollection[nIndex - 1].Focus();
                    break;
                case Keys.Left:
                    if (m_txtCollection[nIndex].SelectionStart <= 0)
                    {
                        m_txtCollection[nIndex - 1].SelectionStart = m_txtCollection[nIndex - 1].TextLength;
                        m_txtCollection[nIndex - 1].Focus();
                    }
                    break;
                case Keys.Back:
                    // Backspace at the start of a box deletes the last character of the previous
                    // box; box 1 is excluded so that it does not wrap into box 4.
                    if (nIndex != 1 && m_txtCollection[nIndex].SelectionStart == 0)
                    {
                        if (m_txtCollection[nIndex - 1].TextLength > 0)
                        {
                            m_txtCollection[nIndex - 1].Text = m_txtCollection[nIndex - 1].Text
                                                            .Remove(m_txtCollection[nIndex - 1].TextLength - 1, 1);
                        }
                        m_txtCollection[nIndex - 1].SelectionStart = m_txtCollection[nIndex - 1].TextLength;
                        m_txtCollection[nIndex - 1].Focus();
                    }
                    break;
            }
        }
        #endregion
       

        #region Event Handler
        private void txt_Pass1_KeyDown(object sender, KeyEventArgs e)
        {
            ProcessKeys(1, e.KeyCode);
        }

        private void txt_Pass2_KeyDown(object sender, KeyEventArgs e)
        {
            ProcessKeys(2, e.KeyCode);
        }

        private void txt_Pass3_KeyDown(object sender, KeyEventArgs e)
        {
            ProcessKeys(3, e.KeyCode);
        }

        private void txt_Pass4_KeyDown(object sender, KeyEventArgs e)
        {
            ProcessKeys(4, e.KeyCode);
        }

        /// <summary>
        /// Moves to the next box once a box holds 4 or more characters with no '^'; box 3 moves to
        /// slot 4, and box 4 has no such handler.
        /// </summary>
        private void ProcessTextChanged(int nIndex)
        {
            if (m_txtCollection[nIndex].Text.IndexOf('^') == -1 && m_txtCollection[nIndex].Text.Length > 3)
            {
                m_txtCollection[nIndex + 1].Focus();
                m_txtCollection[nIndex + 1].SelectionStart = 0;
            }
        }

        private void txt_Pass1_TextChanged(object sender, EventArgs e)
        {
            ProcessTextChanged(1);
        }

        private void txt_Pass2_TextChanged(object sender, EventArgs e)
        {
            ProcessTextChanged(2);
        }

        private void txt_Pass3_TextChanged(object sender, EventArgs e)
        {
            ProcessTextChanged(3);
        }

        /// <summary>
        /// Swaps to the result panel and fills the start date from TimeStart (falling back to now
        /// if the date is invalid) and the end date from TimeSet. Any exception is swallowed, so a
        /// failure leaves the screen partly updated.
        /// </summary>
        private void PasswordRightProcess()
        {
            try
            {
                m_panPass.SendToBack();
                m_panResult.BringToFront();

                //縮小視窗大小
                Height = 160;
                


                //設定Label的值
                DateTime tmpDate;

                int nLongTemp = Cnc.UseTime.TimeStart;
                int nYear = (int)(nLongTemp & 0xFF000000) >> 24;
                int nMonth = (nLongTemp & 0x00F00000) >> 20;
                int nDay = (nLongTemp & 0x000F8000) >> 15;
                try
                {
                    tmpDate = new DateTime(nYear + 1900, nMonth + 1, nDay); 
                }
                catch
                {
                    tmpDate = DateTime.Now;
                }
                
                m_lblStartValue.Text = tmpDate.Year.ToString() + "/" + tmpDate.Month.ToString() + "/" + tmpDate.Day.ToString();
                if (Cnc.UseTime.NoLimit == true)
                {
                    m_lblEndValue.Text = ResMap.Lookup("MMI::Password::Always");
                }
                else
                {
                    m_lblEndValue.Text = Cnc.UseTime.TimeSet.ToString("yyyy/MM/dd");
                }

                // Clearing the flag lets the exit actions close the screen normally again.
                m_bOutOfUseTime = false;
                RaiseChangeFenu("UseTimeInputOk");
            }
            catch
            {
            }
        }

        private void tmr_Time_Tick(object sender, EventArgs e)
        {
            
            // The licence is checked only while the machine reports not busy, so an expiry is
            // acted on at the first idle tick.
            if (Machine.Status.isNotBusy == true)
            {           
                DeadLineCheck();
            }
        }
        #endregion

        //return : 0-in time; 2-時間被修改; 3-過了期限; 10-不合法的授權
        private int DeadLineCheck()
        {
            // Once the dialog has been forced open, later ticks do nothing until the flag is
            // cleared.
            if (m_bOutOfUseTime == true)
            {
                return 0;
            }
            int iTempStatus = Cnc.UseTime.Status;
            switch (iTempStatus)
            {
                case 2:
                    // For statuses 2 and 3, AssignMainProgram is called with an empty name and the
                    // close button is hidden before the dialog is shown.
                    Cnc.AssignMainProgram(1, "", 0, 1);
                    CloseButtonVisible = false;
                    ShowUseTimeDialog(ResMap.Lookup("MMI::Password::TimeModify"));
                    return 2;
                case 3:
                    Cnc.AssignMainProgram(1, "", 0, 1);
                    CloseButtonVisible = false;
                    ShowUseTimeDialog(ResMap.Lookup("MMI::Password::TimeOut"));
                    return 3;
                case 10:
                    // Status 10 acts only when no time remains, and it leaves the close button as
                    // it is.
                    if (Cnc.UseTime.TimeRemain <= 0)
                    {
                        Cnc.AssignMainProgram(1, "", 0, 1);
                        ShowUseTimeDialog(ResMap.Lookup("MMI::Password::InvalidUpgrade"));
                    }
                    return 10;
            }
            return 0;
        }
        private void InputProcess(object sender, EventArgs e)
        {
            int nRes;
            string szKey;
            // The four boxes are joined in order and upper-cased, so letters can be entered in
            // either case; putPassKey returns 1 on success and 2 for a user ID error, and any
            // other value is treated as a wrong key.
            szKey = m_txtPass1.Text + m_txtPass2.Text + m_txtPass3.Text + m_txtPass4.Text;
            nRes = Cnc.UseTime.putPassKey(szKey.ToUpper());
            switch (nRes)
            {
                case 1://正確進入倒數
                    PasswordRightProcess();
                    
                    break;
                case 2:
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Password::UserIDError"), ResMap.Lookup("MMI::Password::Title"));
                    break;
                default: //0金鑰錯誤
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Password::InputError"), ResMap.Lookup("MMI::Password::Title"));
                    break;
            }
        }

        /// <summary>
        /// Opens the screen on request, warning first about a hardware mismatch or invalid upgrade
        /// but opening it either way, and with the close button shown.
        /// </summary>
        private void DoSetUseTime(object sender, EventArgs e)
        {

            if (Cnc.UseTime.Status > 1000)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Password::HarewareNotMatch"), ResMap.Lookup("MMI::Password::Title"));
            }
            else if (Cnc.UseTime.Status == 10)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Password::InvalidUpgrade"), ResMap.Lookup("MMI::Password::Title"));
            }
            SetLayout();
            CloseButtonVisible = true;
            RaiseSwitchScreen();
            this.SetChildFocus();
        }

        /// <summary>
        /// While the licence is out of use, exit and OK only re-raise the password menu; otherwise
        /// the previous screen is restored.
        /// </summary>
        private void PassBoxHide(object sender, EventArgs e)
        {
            if (m_bOutOfUseTime == true)
            {
                RaiseChangeFenu("UseTimePassword");
                return;
            }
            RaiseBackPreScreen();
            SIPKeyBoard.Hide();
        }

        /// <summary>
        /// SetLayout runs before the flag is set, and the flag is set before the menu is raised, so
        /// any exit action raised from here stays locked.
        /// </summary>
        private void ShowUseTimeDialog(string szUseTimeStatus)
        {
            SetLayout();
            m_bOutOfUseTime = true;
            RaiseChangeFenu("UseTimePassword");
            ShowMessageBox.Show(szUseTimeStatus, ResMap.Lookup("MMI::Password::Title"));
            RaiseSwitchScreen();
            this.SetChildFocus();
        }

        /// <summary>
        /// Tracks the sequence Up, Down, Left, Right, PageUp, PageDown. A wrong key resets the
        /// count, but Up restarts at 1, so "Up, Up, Down…" still matches. Completing the sequence
        /// shows the seed from UseTimeSeedMaskMakerRD and, for V3 seeds, the V3 check value.
        /// </summary>
        private void CheckRDUnMark(Keys keyCode)
        {
            Keys[] myKey = new Keys[] { Keys.Up, Keys.Down, Keys.Left, Keys.Right, Keys.PageUp, Keys.PageDown };
            if (keyCode == myKey[m_nKeyState])
            {
                if (m_nKeyState == myKey.Length - 1)
                {
                    m_lblSerialValue.Text = UseTimeSeedMaskMakerRD();
                    if (m_PassVerNum == PassVer.V3)
                    {
                        m_lblValCncSerCheck.Text = CalculateCncCheckNoV3(Cnc.OptionProtect.SerialNo, Cnc.UseTime.PassSeed);
                    }
                    m_nKeyState = 0;
                }
                else
                {
                    m_nKeyState++;
                }
            }
            else
            {
                if (keyCode == myKey[0])
                {
                    m_nKeyState = 1;
                }
                else
                {
                    m_nKeyState = 0;
                }
            }
        }
        
        /// <summary>
        /// Chooses the version from the seed: length 4 gives None and 5 gives V1; otherwise a last
        /// character of 5, 7 or 8 gives V3 and any other gives V2. An empty seed throws from
        /// Substring, which SetLayout catches.
        /// </summary>
        private void GetPassVer()
        {
            switch (Cnc.UseTime.PassSeed.Length)
            {
                case 4:
                    m_PassVerNum = PassVer.None;
                    return;
                case 5:
                    m_PassVerNum = PassVer.V1;
                    return;
                default:
                    string szTemp = Cnc.UseTime.PassSeed.Substring(Cnc.UseTime.PassSeed.Length - 1, 1);
                    if (szTemp == "5" || szTemp == "7" || szTemp == "8")
                    {
                        m_PassVerNum = PassVer.V3;
                        break;
                    }
                    else
                    {
                        m_PassVerNum = PassVer.V2;
                        break;
                    }
            }
            return;
        }
        /// <summary>
        /// For V3 seeds, characters 1 and 2 (the two that CalculateCncCheckNoV3 weights) are masked
        /// as "**"; other versions show the whole seed.
        /// </summary>
        private string UseTimeSeedMaskMakerRD()
        {
            
            if (m_PassVerNum == PassVer.V3)
            {
                return Cnc.UseTime.PassSeed.Substring(0, 1) + "**" +
                    Cnc.UseTime.PassSeed.Substring(3, Cnc.UseTime.PassSeed.Length - 3);
            }
            return Cnc.UseTime.PassSeed;
        }
    }
}
