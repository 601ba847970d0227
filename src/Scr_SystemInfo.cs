/*
 * Shows a system-information screen: one browser control, loaded from an XML page, whose named
 * components get the board name, serial number, model, machine type, option status and a grid of
 * option entries, 20 per page. The constructor reads the option count to size the paging, then
 * sets up the screen and registers the soft-key actions. On_Init builds the browser with refresh
 * off, On_Show fills it and turns refresh on, and On_Hide turns refresh off again. Page Up and
 * Page Down step through option pages with wraparound, and the three "set" actions send password
 * input to the option-protection layer before refreshing the display.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Calleno.MMICommon;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    internal class Scr_SystemInfo : ScreenBase
    {
        OCBrowser m_ocbSystemInfo;
        /// <summary>
        /// Total option count as read at construction; slots whose option ID is above it get an
        /// empty caption.
        /// </summary>
        int m_nOptionNumber;
        /// <summary>
        /// Integer division plus one, so 35 options give 2 pages and exactly 40 give 3, the last of
        /// which is entirely blank.
        /// </summary>
        int m_nPagesNumber;
        /// <summary>
        /// Current option page, 1-based and kept within 1..m_nPagesNumber by the key handler.
        /// </summary>
        int m_nOptionInfoPage = 1;
        public Scr_SystemInfo()
        {
            m_nOptionNumber = Calleno.OpenCNC.Cnc.OptionProtect.getOptionNumber();
            m_nPagesNumber = (m_nOptionNumber / 20) + 1;
            CreateScreen();
            InitFenuActionDic();
        }

        protected override void On_Hide(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            //Frame off
            m_ocbSystemInfo.UnRegisterPageUpdateInfo();
            // Reverses On_Show: the page stops receiving update info and refreshing while the
            // screen is hidden.
            m_ocbSystemInfo.RefreshEnabled = false;
        }
        protected internal override void On_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Prior)
            {
                // Wraps backwards, so Page Up on page 1 jumps to the last page; every change
                // refills all 20 slots.
                m_nOptionInfoPage--;
                if (m_nOptionInfoPage < 1)
                {
                    m_nOptionInfoPage = m_nPagesNumber;
                }
                FillSystemInfor();
            }

            if (e.KeyCode == Keys.Next)
            {
                // Wraps forwards, so Page Down on the last page returns to page 1.
                m_nOptionInfoPage++;
                if (m_nOptionInfoPage > m_nPagesNumber)
                {
                    m_nOptionInfoPage = 1;
                }
                FillSystemInfor();
            }
        }

        protected internal override void SetChildFocus()
        {
            // NOTE: This will set current active
            // control to target control. By doing so, we can
            // ensure that when user press ESC key to back to
            // WorkingScreen,the current active control will be
            // automatically restored.
            m_ocbSystemInfo.Focus();
        }

        protected override void On_Init()
        {
            // The browser starts with refresh disabled and stays that way until On_Show enables
            // it, so the page is loaded and sized before any live updates.
            m_ocbSystemInfo = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbSystemInfo);
            m_ocbSystemInfo.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbSystemInfo.Location = new Point(0, 0);
            m_ocbSystemInfo.Size = new Size(Width, Height);
            m_ocbSystemInfo.RefreshEnabled = false;
            m_ocbSystemInfo.LoadPage(Paths.Res.RePath("Screen\\SystemInfo\\Brw_SystemInfo_Main.xml"), true);
        }

        //當前畫面為此子畫面時 Set
        protected override void On_Show()
        {
            FillSystemInfor();
            m_ocbSystemInfo.Focus();
            m_ocbSystemInfo.RegisterPageUpdateInfo();
            m_ocbSystemInfo.RefreshEnabled = true;
        }

        protected override void OnResize(EventArgs e)
        {
            Rectangle rect = GetClientRect();
            // The browser may not exist yet when a resize arrives, for example when CreateScreen
            // sets ClientSize from the constructor, so the layout is only applied once On_Init has
            // run.
            if (m_ocbSystemInfo != null)
            {
                m_ocbSystemInfo.Location = new Point(rect.X, rect.Y);
                m_ocbSystemInfo.Size = new Size(rect.Width, rect.Height);
            }
            base.OnResize(e);
        }

        private void InitFenuActionDic()
        {
            // Maps action names to handlers; the three "set" actions share ProcessInputAction and
            // differ only in the dialog title they look up.
            this.AddAction("DoSetOption", DoSetOption);
            this.AddAction("DoSetSerial", DoSetSerial);
            this.AddAction("DoSetRestore", DoSetRestore);
            this.AddAction("DoViewSystemInfo", DoViewSystemInfo);
        }

        void DoSetOption(Object sender, EventArgs e)
        {
            ProcessInputAction(OpenCNC.ResMap.Lookup("MMI::SysInfo::SetOption"));
        }

        void DoSetSerial(Object sender, EventArgs e)
        {
            ProcessInputAction(OpenCNC.ResMap.Lookup("MMI::SysInfo::SetSerial"));
        }
        void DoSetRestore(Object sender, EventArgs e)
        {
            ProcessInputAction(OpenCNC.ResMap.Lookup("MMI::SysInfo::SetRestore"));
        }

        void DoViewSystemInfo(Object sender, EventArgs e)
        {
            RaiseSwitchScreen();
        }
        #region private methode
        private void CreateScreen()
        {
            this.ClientSize = Calleno.MMICommon.Tools.ReLayout.Size(800, 470);
            ScreenName = "SystemInfo";
            // The help file key is the same string as the screen name.
            m_szHelpFile = ScreenName;
        }
        #endregion
        void UpdateOptionItem(int nOptionID)
        {
            string szOptionName="";
            // Maps a 1-based option ID to a slot in a two-column, ten-row grid: ID 27 gives (26 %
            // 20) / 10 = 0, so column 1 and row 7; ID 40 gives 19 / 10 = 1, so column 2, and 40 %
            // 20 = 0 gives row 10.
            int nColumn = ((nOptionID - 1) % 20) / 10 == 0 ? 1 : 2;
            int nRow = (((nOptionID % 20) % 10) == 0) ? 10 : ((nOptionID % 20) % 10);
            szOptionName = Calleno.OpenCNC.ResMap.Lookup("MMI::SysInfo::Option" + nOptionID.ToString());
            // Sets the label colour as an "R,G,B" string chosen by option status; only the
            // PassInput and Trying cases add the end-time text in front of the name.
            switch (Calleno.OpenCNC.Cnc.OptionProtect.isOptionEnabled(nOptionID))
            {
                case Calleno.OpenCNC.Cnc.EOptionStatus.UnInstall: // UnInstall
                    m_ocbSystemInfo.ComponentProperty["OptionSet.lbl_Col" + nColumn.ToString() + "[" + nRow.ToString() + "].ForeColor"] = "128,128,128";
                    break;
                case Calleno.OpenCNC.Cnc.EOptionStatus.Enabled: // Normal
                    m_ocbSystemInfo.ComponentProperty["OptionSet.lbl_Col" + nColumn.ToString() + "[" + nRow.ToString() + "].ForeColor"] = "255,255,255";
                    break;
                case Calleno.OpenCNC.Cnc.EOptionStatus.PassInput:// PassInput
                    szOptionName = getEndTimeString(Calleno.OpenCNC.Cnc.OptionProtect.TryLeftTime(nOptionID)) + " " + szOptionName;
                    m_ocbSystemInfo.ComponentProperty["OptionSet.lbl_Col" + nColumn.ToString() + "[" + nRow.ToString() + "].ForeColor"] = "255,128,0";
                    break;
                case Calleno.OpenCNC.Cnc.EOptionStatus.Expired:// Expired
                    m_ocbSystemInfo.ComponentProperty["OptionSet.lbl_Col" + nColumn.ToString() + "[" + nRow.ToString() + "].ForeColor"] = "255,255,0";
                    break;
                case Calleno.OpenCNC.Cnc.EOptionStatus.Trying:// Trying
                    szOptionName = getEndTimeString(Calleno.OpenCNC.Cnc.OptionProtect.TryLeftTime(nOptionID)) + " " + szOptionName;
                    m_ocbSystemInfo.ComponentProperty["OptionSet.lbl_Col" + nColumn.ToString() + "[" + nRow.ToString() + "].ForeColor"] = "255,255,0";
                    break; 
            }
            // IDs past the option count are blank slots on the last page; real ones get a
            // two-digit number, so option 7 reads "07. " followed by its name.
            if (nOptionID > m_nOptionNumber)
            {
                szOptionName = "";
            }
            else
            {
                szOptionName = nOptionID.ToString("00") + ". " + szOptionName;
            }
            m_ocbSystemInfo.ComponentProperty["OptionSet.lbl_Col" + nColumn.ToString() + "[" + nRow.ToString() + "].Caption"] =
                szOptionName;
        }
        
        String getEndTimeString(int nLeftHours)
        {
            // The end time is now plus the given hours, shown as year/month/day and the hour with
            // ":00"; the hour is not zero-padded, so 9 o'clock prints "9:00".
            DateTime endTime = DateTime.Now.AddHours(nLeftHours);
            if (nLeftHours > 0)
            {
                return OpenCNC.ResMap.Lookup("MMI::SysInfo::TryTo") + 
                    endTime.Year.ToString("00") + "/" +
                    endTime.Month.ToString("00") + "/" +
                    endTime.Day.ToString("00") + " " +
                    endTime.Hour.ToString() + ":00";
            }
            else
            {
                // Zero or negative remaining hours show the trial-ended text instead of a date.
                return OpenCNC.ResMap.Lookup("MMI::SysInfo::TryEnd");
            }
        }
        void FillSystemInfor()
        {
            // Does nothing until On_Init has created the browser, so a key press that arrives
            // earlier does not throw.
            if (m_ocbSystemInfo != null)
            {
                m_ocbSystemInfo.ComponentProperty["Val_CPUBoardName.Caption"] = Calleno.OpenCNC.Cnc.Hardware.MainBoardPlatformName;
                m_ocbSystemInfo.ComponentProperty["Val_CNCSerial.Caption"] = Calleno.OpenCNC.Cnc.OptionProtect.SerialNo;
                m_ocbSystemInfo.ComponentProperty["Val_CNCModel.Caption"] = Machine.GetModelAliasName() + "      " + GetEnabledAxesNumString();
                m_ocbSystemInfo.ComponentProperty["Val_MachineType.Caption"] = Calleno.OpenCNC.Cnc.OptionProtect.Machine;

                // A nonzero protection status shows the hours left while TimeRemain is positive
                // and the time-out text otherwise; a status of 0 shows the OK text.
                if (Calleno.OpenCNC.Cnc.OptionProtect.Status != 0)
                {
                    if (Calleno.OpenCNC.Cnc.OptionProtect.TimeRemain > 0)
                        m_ocbSystemInfo.ComponentProperty["Val_OptionStatus.Caption"] = OpenCNC.ResMap.Lookup("MMI::SysInfo::OptionLeftTime") + " " + Calleno.OpenCNC.Cnc.OptionProtect.TimeRemain.ToString() + " hours";
                    else
                        m_ocbSystemInfo.ComponentProperty["Val_OptionStatus.Caption"] = OpenCNC.ResMap.Lookup("MMI::SysInfo::OptionTimeOut");
                }
                else
                {
                    m_ocbSystemInfo.ComponentProperty["Val_OptionStatus.Caption"] = OpenCNC.ResMap.Lookup("MMI::SysInfo::OptionStatusOk");
                }
                int nIndex;
                int nID;
                for (nIndex = 1; nIndex <= 20; nIndex++)
                {
                    // Page 2 fills IDs 21 to 40; all 20 slots are rewritten so labels left over
                    // from the previous page are overwritten or blanked.
                    nID = (m_nOptionInfoPage - 1) * 20 + nIndex;
                    UpdateOptionItem(nID);
                }
            }
        }
        /// <summary>
        /// show the dialog to input password (serial number or Options unlock)
        /// dependent input type
        /// </summary>
        private void ProcessInputAction(string szPasswordInputTitle)
        {
            DialogResult ProcessResult;
            Frm_PassOption Diag = new Frm_PassOption();
            // KeyPreview lets the dialog's own key handlers see keys before its controls, and
            // these are routed to the shared MMIApi capture handlers.
            Diag.KeyPreview = true;
            Diag.KeyDown += new KeyEventHandler(MMIApi.CaptureForm_KeyDown);
            Diag.KeyUp += new KeyEventHandler(MMIApi.CaptureForm_KeyUp);
            // Centres the dialog horizontally on the primary screen and places it 50 pixels above
            // the vertical centre.
            Diag.SetLayout((Screen.PrimaryScreen.Bounds.Width - Diag.Width) / 2,
            (Screen.PrimaryScreen.Bounds.Height - Diag.Height) / 2 - 50, szPasswordInputTitle);
            ProcessResult = Diag.ShowDialogAndChangeFenu();
            // Only an OK result submits the input; on cancel the dialog is simply disposed.
            if (ProcessResult == DialogResult.OK)
            {
                // Result 0 means the key was accepted, and 1, 2 and 3 each show a different error
                // message; any other value shows nothing.
                switch (Calleno.OpenCNC.Cnc.OptionProtect.putPassKey(Diag.InputValue))
                {
                    case 0:
                        // The display is refilled and the trial ID list updated before the message
                        // box appears; the message asks for a reboot only when a serial number is
                        // already set.
                        FillSystemInfor();
                        Machine.OptionTry.updateTryIDList();
                        if (Calleno.OpenCNC.Cnc.OptionProtect.SerialNo.Length == 0)
                            ShowMessageBox.Show(OpenCNC.ResMap.Lookup("MMI::Password::InputOk"));
                        else
                            ShowMessageBox.Show(OpenCNC.ResMap.Lookup("MMI::Password::InputOkReboot"));
                        break;
                    case 1:
                        ShowMessageBox.Show(OpenCNC.ResMap.Lookup("MMI::Password::InputError"));
                        break;
                    case 2:
                        ShowMessageBox.Show(OpenCNC.ResMap.Lookup("MMI::SysInfo::PassFormatErr"));
                        break;
                    case 3:
                        ShowMessageBox.Show(OpenCNC.ResMap.Lookup("MMI::SysInfo::SerialErr"));
                        break;
                    default:
                        break;
                }
            }
            // The dialog is disposed whether or not input was accepted.
            Diag.Dispose();
            return;
        }
        /// <summary>
        /// 取得目前啟用的軸數
        /// </summary>
        private string GetEnabledAxesNumString()
        {
            // Returns an empty string unless the machine uses serial servo, otherwise "N Axes",
            // which FillSystemInfor appends to the model caption.
            string szRet = "";
            if (Machine.isSerialServo)
            {
                szRet = Machine.CncEnabledAxes.ToString() + " Axes";
            }
            return szRet;
        }
    }
}
