/*
 * Popup screen where the user fills in a canned cycle's arguments in an OCBrowser; the finished
 * block text is returned through DoInputOk. ShowCycleInput fetches the cycle info for a G-code and
 * parses any existing argument string into m_ArguValue, one entry per ArguAddr item in the same
 * order. It then loads the cycle's XML pages and copies those values into their inputs. While the
 * user edits, value-change events set per-axis flags used by warning checks. When the
 * ScrCanCycleDoInputOk action arrives, StoreInputValue reads every page back, FinalCheck shows
 * warnings, and InputOk assembles and raises the string, so ShowCycleInput must have run first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Calleno.MMICommon
{
    internal class Scr_CycleInput : ScreenBase
    {
        /// <summary>
        /// Handlers receive the finished block text as BlockString.
        /// </summary>
        public delegate void DoInputOkEventHandler(object sender, string BlockString);

        //Finial string
        private string m_szArgument = "";
        /// <summary>
        /// Private backing delegate for DoInputOk. InputOk invokes it only when something has
        /// subscribed.
        /// </summary>
        private event DoInputOkEventHandler cc;
        public event DoInputOkEventHandler DoInputOk
        {
            add
            {
                cc += value; // Event 指定給委派
            }
            remove
            {
                cc -= value; //移除指定的委派
            }
        }

        // Store Macro Value
        private List<string> m_ArguValue = new List<string>();

        //OCBrowser
        OCBrowser m_ocbCycleInput;

        //Store G-Value's CncValues
        private CanCycleUtil.CycleInfo m_GValue;

        //Check Input
        private bool m_isXInput;
        /// <summary>
        /// These flags, together with m_isXInput above, record whether each input held text at its
        /// last change or reset. The checks warn when an X/U, Y/V or Z/W pair is both set, and when
        /// K, C and A are neither all set nor all empty.
        /// </summary>
        private bool m_isUInput;
        private bool m_isYInput;
        private bool m_isVInput;
        private bool m_isZInput;
        private bool m_isWInput;
        private bool m_isKInput;
        private bool m_isCInput;
        private bool m_isAInput;

        public Scr_CycleInput()
        {
            CreateScreen();
        }

        /// <summary>
        /// Refresh is turned off while the screen is hidden, matching On_Show, which turns it on.
        /// The on-screen keyboard is hidden along with the screen.
        /// </summary>
        protected override void On_Hide(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            m_ocbCycleInput.RefreshEnabled = false;
            SIPKeyBoard.Hide();
        }

        /// <summary>
        /// Only Page Down and Page Up are handled. Page Down runs FirstPageCheck and Page Up runs
        /// NextPageCheck, and both act only for G78.xml.
        /// </summary>
        protected internal override void On_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Next)
            {
                FirstPageCheck();
            }
            if (e.KeyCode == Keys.Prior)
            {
                NextPageCheck();
            }
        }

        protected internal override void SetChildFocus()
        {
            m_ocbCycleInput.Focus();
        }

        /// <summary>
        /// StoreInputValue must come first, because FinalCheck and InputOk read m_ArguValue.
        /// FinalCheck only shows warnings, so InputOk still builds and raises the string after a
        /// warning.
        /// </summary>
        protected internal override void ProcessAction(object sender, ActionEventArgs e)
        {
            switch (e.Action)
            {
                //user click 'ok', to store the values, and then raise the final string before closing the window
                case "ScrCanCycleDoInputOk":
                    StoreInputValue();
                    FinalCheck();
                    InputOk();
                    break;
                default: break;
            }
        }
		
        // m_Gcode = G-Code string
        // m_Argument = string has loaded into the cycle argument field
        public void ShowCycleInput(string GCode, string Argument)
        {
            // Kept for FillInitVal, which parses it after removing spaces.
            m_szArgument = Argument;
            //Get G-Code Value info from .xml file
            m_GValue = Init.m_CanCycle.GetCycleInfo(GCode);

            // An empty cycle code means the G-code has no definition. A message is shown, and the
            // browser, stored values and flags are left as they were.
            if (m_GValue.CycleCodeValue.Length == 0)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::CannedCycle::GCodeNotDefine"), ResMap.Lookup("MMI::CannedCycle::InputTitle"));
                return;
            }

            // When the cycle's argument addresses are not ready yet, they are updated from its XML
            // file and the info is fetched again.
            if (!m_GValue.DataReady)
            {
                Init.m_CanCycle.UpdateCycleArguAddr(GCode, m_GValue.CycleFileName);
                m_GValue = Init.m_CanCycle.GetCycleInfo(GCode);
            }

            // Cleared before FillInitVal appends to it, so m_ArguValue holds exactly one value per
            // ArguAddr entry and the indexes line up.
            m_ArguValue.Clear();
            m_ArguValue.TrimExcess();
            // set the checkbox to false, need to reset
            InitIsInput();

            //Show Init Values on OCB window
            FillInitVal();

            //Load Swaped XML
            m_ocbCycleInput.LoadPage(m_GValue.CycleFileName, true);

            m_ocbCycleInput.Focus();

            // With an empty argument, no stored values are written into the inputs.
            if (Argument != "")
            {
                //Fill Value to OCBInput
                FillValToInput();
            }

            //reset the check input flag
            ResetInputHistory();
        }

        /// <summary>
        /// Creates the browser that fills the screen and hooks its value and hint events. Refresh
        /// stays off until On_Show.
        /// </summary>
        protected override void On_Init()
        {
            #region Layout
            m_ocbCycleInput = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbCycleInput);

            m_ocbCycleInput.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbCycleInput.Location = Calleno.MMICommon.Tools.ReLayout.Point(0, 0);
            m_ocbCycleInput.Size = new Size(Width, Height);
            m_ocbCycleInput.BorderStyle = BorderStyle.Fixed3D;

            m_ocbCycleInput.OnValueChanged += new OCBrowser.BrowserEventHandler(OCB_CycleInput_OnValueChanged);
            m_ocbCycleInput.OnHintChanged += new OCBrowser.HintChangedEventHandler(OCB_CycleInput_OnHintChanged);
            m_ocbCycleInput.ForeColor = Color.Blue;
            m_ocbCycleInput.RefreshEnabled = false;

            m_ocbCycleInput.XmlDefaultSize = new Size(736, 392);
            Size = Calleno.MMICommon.Tools.ReLayout.Size(741, 419);

            #endregion
        }

        protected override void On_Show()
        {
            PutTitleString(ResMap.Lookup("MMI::CannedCycle::InputTitle"));
            m_ocbCycleInput.RefreshEnabled = true;

            m_ocbCycleInput.Focus();
            // The keyboard is placed at the screen's left edge, just below its bottom.
            SIPKeyBoard.Show(Left, Top+Height);
        }

        protected override void OnResize(EventArgs e)
        {
            Rectangle rect = GetClientRect();
            // The browser is null until On_Init creates it, so a resize before that only reaches
            // the base class.
            if (m_ocbCycleInput != null)
            {
                m_ocbCycleInput.Location = new Point(rect.X, rect.Y);
                m_ocbCycleInput.Size = new Size(rect.Width, rect.Height);
            }
            base.OnResize(e);
        }

        /// <summary>
        /// Sets the screen up as a popup without a close button, using its own name as the help
        /// file.
        /// </summary>
        private void CreateScreen()
        {
            ScreenName = "Scr_CycleInput";
            m_szHelpFile = ScreenName;
            CloseButtonVisible = false;

            SetPopupbase(true);
        }

        // I/O of Cycle Input
        private void OCB_CycleInput_OnValueChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            // A field counts as entered whenever its Value is non-empty. Component names other
            // than the nine listed leave every flag unchanged.
            bool bTemp = false;

            if (m_ocbCycleInput.ComponentProperty[e.ComponentName + ".Value"] != "")
            {
                bTemp = true;
            }

            switch (e.ComponentName)
            {
                case "Inp_Abs_X":
                    m_isXInput = bTemp;
                    break;
                case "Inp_Inc_U":
                    m_isUInput = bTemp;
                    break;
                case "Inp_Abs_Y":
                    m_isYInput = bTemp;
                    break;
                case "Inp_Inc_V":
                    m_isVInput = bTemp;
                    break;
                case "Inp_Abs_Z":
                    m_isZInput = bTemp;
                    break;
                case "Inp_Inc_W":
                    m_isWInput = bTemp;
                    break;
                case "Repetitive_K":
                    m_isKInput = bTemp;
                    break;
                case "Chamfer_C":
                    m_isCInput = bTemp;
                    break;
                case "Tip_Ang_A":
                    m_isAInput = bTemp;
                    break;
            }
        }

        private void OCB_CycleInput_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            // Forwards the browser's current hint line as this screen's hint.
            RaisePutHint(null, new ScreenBase.HintEventArgs(m_ocbCycleInput.HintLine));
        }

        // Fill Value to Input Component
        private void FillValToInput()
        {
            // Visits each page by following NextPage links from the cycle file, writing every
            // stored value into its matching input on each page. It stops when a page has no next
            // link or a page name repeats, and the first page is reloaded at the end.
            List<string> iPath = new List<string>();
            string sPath = m_GValue.CycleFileName;
            string XMLName = Calleno.MMICommon.Tools.Disk.File.NameAndExt(sPath);

            while (!iPath.Contains(XMLName))
            {
                iPath.Add(XMLName);

                for (int i = 0; i < m_GValue.ArguAddr.Count; i++)
                {
                    m_ocbCycleInput.ComponentProperty[m_GValue.ArguAddr[i].InputName + ".Value"] = "";
                    m_ocbCycleInput.ComponentProperty[m_GValue.ArguAddr[i].InputName + ".Value"] = m_ArguValue[i].ToString();
                }

                XMLName = m_ocbCycleInput.ComponentProperty["NextPage.PageUrl"];
                if (XMLName == "")
                {
                    break;
                }
                m_ocbCycleInput.ExecuteAction("NextPage.OnClick");
            }
          
            //Load Original Position's XML
            m_ocbCycleInput.LoadPage(sPath, true);
        }

        // Get Macro Value form Open Argument 
        private string GetMacroValue(string arg, string macroAddr)
        {
            // Returns the number that follows an address in the space-free argument string,
            // keeping only digits, '-' and '.' and stopping at the first other character. Example:
            // for arg G71U2.5R1 and address U, the match is at 3 and the next character is not
            // '=', so scanning 2.5R1 yields 2.5. An empty arg or an address that is not found
            // gives an empty string.
            string tempArg = "";
            string retmacroVal = "";

            if (arg.Length == 0)
            {
                return "";
            }

            // exsitence of macroAddr
            int iIndex;
            // An address ending in a digit, such as P1, is searched with '=' appended, so P1 does
            // not match inside P10=. Other addresses are matched bare.
            if (Num.isNumber(macroAddr.Substring(macroAddr.Length - 1, 1)))
            {
                iIndex = arg.IndexOf(macroAddr + "=");
            }
            else
            {
                iIndex = arg.IndexOf(macroAddr);
            }
            if (iIndex < 0)
            {
                return "";
            }

            // get the value after the MacroAddr
            if (iIndex + macroAddr.Length < arg.Length && arg.Substring(iIndex + macroAddr.Length, 1) == "=")
            {
                // An '=' right after the address is skipped, so both P=3 and P3 give 3.
                tempArg = arg.Substring(iIndex + macroAddr.Length + 1);
            }
            else
            {
                tempArg = arg.Substring(iIndex + macroAddr.Length);
            }

            char[] args = tempArg.Trim().ToCharArray();

            //parse macroAddr value
            for (int j = 0; j < args.Length; j++)
            {
                // On '=' the search restarts on the remainder. For example, with arg P1=2P3 and
                // address P, the first match leaves 1=2P3; the '=' triggers a new search there,
                // and the P at index 3 gives 3.
                if ((args[j] >= '0' && args[j] <= '9') || (args[j] == '-') || (args[j] == '.'))
                {
                    retmacroVal = retmacroVal + args[j].ToString();
                }
                else if (args[j] == '=')
                {
                    //if the add has '=' ex:G72 p=3 ..... then call GetMacroValue again
                    return GetMacroValue(tempArg, macroAddr);
                }
                else
                {
                    break;
                }
            }

            return retmacroVal;
        }

        // Show Init Values on OCBrowser
        private void FillInitVal()
        {
            // Appends one parsed value per ArguAddr entry, in order, with an empty string for any
            // address missing from the argument.
            CanCycleUtil.InputInfo ipInfo;
            List<CanCycleUtil.InputInfo> iGValue;
            string sCode = m_szArgument.Replace(" ","");

            iGValue = m_GValue.ArguAddr;
            for (int i = 0; i < iGValue.Count; i++)
            {
                string sType = "";               
                ipInfo = iGValue[i];

                //get the macrovalue in the argument
                sType = GetMacroValue(sCode, ipInfo.MacroAddr);

                m_ArguValue.Add(sType);
            }
        }

        private void InitIsInput()
        {
            m_isXInput = false;
            m_isUInput = false;
            m_isYInput = false;
            m_isVInput = false;
            m_isZInput = false;
            m_isWInput = false;
            m_isKInput = false;
            m_isCInput = false;
            m_isAInput = false;
        }

        /// <summary>
        /// Addresses of two or more characters that do not start with a comma get '=' appended in
        /// InputOk, so P1 with value 5 becomes P1=5. Single letters such as X give X5.
        /// </summary>
        private bool IsExtMacroAddr(string MacroAddr)
        {
            if (MacroAddr.Length < 2 || MacroAddr.StartsWith(","))
            {
                return false;
            }
            return true;
        }

        // For G71
        private void ResetInputHistory()
        {
            // Re-derives the X/U, Y/V and Z/W flags from the inputs on the page currently loaded.
            // The K, C and A flags are not touched here.
            if (m_ocbCycleInput.ComponentProperty["Inp_Abs_X.Value"] == "")
            {
                m_isXInput = false;
            }
            else
            {
                m_isXInput = true;
            }
            
            if (m_ocbCycleInput.ComponentProperty["Inp_Inc_U.Value"] == "")
            {
                m_isUInput = false;
            }
            else
            {
                m_isUInput = true;
            }

            if (m_ocbCycleInput.ComponentProperty["Inp_Abs_Y.Value"] == "")
            {
                m_isYInput = false;
            }
            else
            {
                m_isYInput = true;
            }

            if (m_ocbCycleInput.ComponentProperty["Inp_Inc_V.Value"] == "")
            {
                m_isVInput = false;
            }
            else
            {
                m_isVInput = true;
            }

            if (m_ocbCycleInput.ComponentProperty["Inp_Abs_Z.Value"] == "")
            {
                m_isZInput = false;
            }
            else
            {
                m_isZInput = true;
            }
            
            if (m_ocbCycleInput.ComponentProperty["Inp_Inc_W.Value"] == "")
            {
                m_isWInput = false;
            }
            else
            {
                m_isWInput = true;
            }
        }

        // For G78
        private void ResetInputHistoryG78Next()
        {
            // Does the same re-derivation for the K, C and A flags.
            if (m_ocbCycleInput.ComponentProperty["Repetitive_K.Value"] == "")
            {
                m_isKInput = false;
            }
            else
            {
                m_isKInput = true;
            }

            if (m_ocbCycleInput.ComponentProperty["Chamfer_C.Value"] == "")
            {
                m_isCInput = false;
            }
            else
            {
                m_isCInput = true;
            }
            
            if (m_ocbCycleInput.ComponentProperty["Tip_Ang_A.Value"] == "")
            {
                m_isAInput = false;
            }
            else
            {
                m_isAInput = true;
            }
        }

        //check the first page of G-code input
        private void FirstPageCheck()
        {
            switch (Path.GetFileName(m_GValue.CycleFileName))
            {
                case "G78.xml":
                    CheckInputValueForG78();
                    break;
                default:
                    break;
            }
        }
        //check the second page of G-code input
        private void NextPageCheck()
        {
            switch (Path.GetFileName(m_GValue.CycleFileName))
            {
                case "G78.xml":
                    CheckInputValueForG78_Next();
                    break;

                default:
                    break;
            }
        }

        //check rules in the final step
        private void FinalCheck()
        {
            // For G78
            switch (Path.GetFileName(m_GValue.CycleFileName))
            {
                // G78 gets its K/C/A checks first. Then every cycle is checked for an absolute and
                // an incremental value entered on the same axis, reported as one combined warning.
                case "G78.xml":
                    CheckInputValueForG78_Next();
                    break;

                default:
                    break;
            }

            //Check Input X and U
            if (m_isXInput == true && m_isUInput == true
                || m_isZInput == true && m_isWInput == true
                || m_isYInput == true && m_isVInput == true)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::CannedCycle::Cannot_XU_YV_ZW"), ResMap.Lookup("MMI::CannedCycle::InputTitle"));
            }
        }

        // Call this Function Before Closing the Screen
        private string InputOk()
        {
            // Builds the block from four parts: str1 is the cycle code, str2 holds the main
            // arguments, str3 holds arguments for a second block placed before the main one, and
            // str4 is an N sequence number placed in front. Empty values are left out.
            int i;
            string finalstr;
            List<CanCycleUtil.InputInfo> iGValue;
            CanCycleUtil.InputInfo ipInfo;
            string tString, str1 = "", str2 = "", str3 = "", str4 = "", szXmlName = "";

            iGValue = m_GValue.ArguAddr;
            str1 = m_GValue.CycleCodeValue;
            szXmlName = Path.GetFileName(m_GValue.CycleFileName);
            for (i = 0; i < iGValue.Count; i++)
            {
                ipInfo = iGValue[i];

                if (IsExtMacroAddr(ipInfo.MacroAddr))
                {
                    ipInfo.MacroAddr = ipInfo.MacroAddr + "=";
                }
                tString = "";
                tString = m_ArguValue[i];

                if (tString.Length != 0)
                {
                    // N is padded to four digits, so 5 becomes N0005.
                    if (ipInfo.MacroAddr == "N")
                    {
                        tString = tString.PadLeft(4, '0');
                        str4 = ipInfo.MacroAddr + tString;
                    }
                    else
                    {
                        // On mill, GG or HC series machines every address is written as given. The
                        // per-file remapping below applies only on other machines.
                        if (Machine.isMill || Machine.isGG || Machine.isHCSeries)
                        {
                            str2 = str2 + " " + ipInfo.MacroAddr + tString;
                        }
                        else
                        {
                            switch (szXmlName)
                            {
                                // For T.xml the value is appended straight to the code, so T plus
                                // 0101 gives T0101.
                                case "T.xml":
                                    str1 = str1 + tString;
                                    break;
                                // G73 moves D and E into the second block as U and R. Other
                                // addresses stay in the main block.
                                case "G73.xml":
                                    if (ipInfo.MacroAddr == "D")
                                    {
                                        str3 = str3 + " U" + tString;
                                        break;
                                    }
                                    else if (ipInfo.MacroAddr == "E")
                                    {
                                        str3 = str3 + " R" + tString;
                                        break;
                                    }
                                    else
                                    {
                                        str2 = str2 + " " + ipInfo.MacroAddr + tString;
                                        break;
                                    }
                                // Same as G73, except that D becomes W.
                                case "G74.xml":
                                    if (ipInfo.MacroAddr == "D")
                                    {
                                        str3 = str3 + " W" + tString;
                                        break;
                                    }
                                    else if (ipInfo.MacroAddr == "E")
                                    {
                                        str3 = str3 + " R" + tString;
                                        break;
                                    }
                                    else
                                    {
                                        str2 = str2 + " " + ipInfo.MacroAddr + tString;
                                        break;
                                    }
                                // G75 maps I, K and D to U, W and R in the second block.
                                case "G75.xml":
                                    if (ipInfo.MacroAddr == "I")
                                    {
                                        str3 = str3 + " U" + tString;
                                        break;
                                    }
                                    if (ipInfo.MacroAddr == "K")
                                    {
                                        str3 = str3 + " W" + tString;
                                        break;
                                    }
                                    if (ipInfo.MacroAddr == "D")
                                    {
                                        str3 = str3 + " R" + tString;
                                        break;
                                    }
                                    str2 = str2 + " " + ipInfo.MacroAddr + tString;
                                    break;
                                // For G76 and G77 only E moves to the second block, becoming R.
                                case "G76.xml":
                                case "G77.xml":
                                    if (ipInfo.MacroAddr == "E")
                                    {
                                        str3 = str3 + " R" + tString;
                                        break;
                                    }
                                    str2 = str2 + " " + ipInfo.MacroAddr + tString;
                                    break;
                                case "G78.xml":
                                    // G78 writes K as P plus two digits, then C and A as bare
                                    // two-digit numbers. If they come in the order K, C, A with
                                    // values 1, 5 and 60, the second block gets P010560. D and B
                                    // become Q and R.
                                    if (ipInfo.MacroAddr == "K")
                                    {
                                        tString = tString.PadLeft(2, '0');
                                        str3 = str3 + " P" + tString;
                                        break;
                                    }
                                    else if (ipInfo.MacroAddr == "C" || ipInfo.MacroAddr == "A")
                                    {
                                        tString = tString.PadLeft(2, '0');
                                        str3 = str3 + tString;
                                        break;
                                    }
                                    else if (ipInfo.MacroAddr == "D")
                                    {
                                        str3 = str3 + " Q" + tString;
                                        break;
                                    }
                                    else if (ipInfo.MacroAddr == "B")
                                    {
                                        str3 = str3 + " R" + tString;
                                        break;
                                    }
                                    else
                                    {
                                        str2 = str2 + " " + ipInfo.MacroAddr + tString;
                                        break;
                                    }
                                default:
                                    str2 = str2 + " " + ipInfo.MacroAddr + tString;
                                    break;
                            }
                        }
                    }
                }
            }
            //Generate Final string
            if (str3.Length == 0)
            {
                // str2 starts with a space, so a code G71 with U2.5 and R1 gives G71  U2.5 R1;
                // with two spaces after the code.
                finalstr = str1 + " " + str2 + ";";
            }
            else
            {
                // With a second block the code is repeated: G73  U1 R2; then a newline, then G73
                // P10 Q20;.
                finalstr = str1 + " " + str3 + ";" + "\n" + str1 + " " + str2 + ";";
            }
            if (str4 != "")
            {
                // The N number goes in front of the whole text, including the first block when
                // there are two.
                finalstr = str4 + " " + finalstr;
            }
            // Subscribers receive the same string that is returned.
            if (cc != null)
                cc(this, finalstr);
            return finalstr;
        }

        // save the input value
        private void StoreInputValue()
        {
            // Rebuilds m_ArguValue from the browser: every value is blanked, the first page is
            // loaded, and then each page reached through NextPage is read. A non-empty input on
            // any page overwrites the stored value, so an argument left empty on all pages ends up
            // empty. The walk stops when a page has no next link or a page name repeats, and the
            // last page visited stays loaded.
            CanCycleUtil.InputInfo ipInfo;
            string[] sArguVal = new string[m_GValue.ArguAddr.Count];

            List<string> iPath = new List<string>();
            string sPath = m_GValue.CycleFileName;
            string XMLName = Calleno.MMICommon.Tools.Disk.File.NameAndExt(sPath);

            // Every stored value is reset, so values parsed by FillInitVal do not survive for
            // inputs the user cleared.
            for (int i = 0; i < m_ArguValue.Count; i++)
            {
                m_ArguValue[i] = "";
            }
            m_ocbCycleInput.LoadPage(sPath, true);

            while (!iPath.Contains(XMLName))
            {
                iPath.Add(XMLName);

                for (int i = 0; i < m_GValue.ArguAddr.Count; i++)
                {
                    ipInfo = m_GValue.ArguAddr[i];
                    sArguVal[i] = m_ocbCycleInput.ComponentProperty[ipInfo.InputName + ".Value"];
                    if (sArguVal[i].Length > 0)
                    {
                        m_ArguValue[i] = sArguVal[i];
                    }
                }

                XMLName = m_ocbCycleInput.ComponentProperty["NextPage.PageUrl"];

                if (XMLName == "")
                {
                    return;
                }

                m_ocbCycleInput.ExecuteAction("NextPage.OnClick");
            }
        }

        // check rules for G78 input value
        private void CheckInputValueForG78()
        {
            // Each pair entered together gets its own warning. Nothing blocks the input.
            if (m_isXInput == true && m_isUInput == true)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::CannedCycle::Cannot_X_U"), ResMap.Lookup("MMI::CannedCycle::InputTitle"));
            }

            if (m_isYInput == true && m_isVInput == true)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::CannedCycle::Cannot_Y_V"), ResMap.Lookup("MMI::CannedCycle::InputTitle"));
            }

            if (m_isZInput == true && m_isWInput == true)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::CannedCycle::Cannot_Z_W"), ResMap.Lookup("MMI::CannedCycle::InputTitle"));
            }
        }

        // check rules for G78 second page input value
        private void CheckInputValueForG78_Next()
        {
            //check if K,C,A are all or none
            int checkFlag = Convert.ToInt32(m_isKInput)
                + Convert.ToInt32(m_isCInput) + Convert.ToInt32(m_isAInput);
            // checkFlag counts how many of K, C and A are entered. A count of 1 or 2 gives the
            // warning, while 0 or 3 passes.
            if (checkFlag>0 && checkFlag<3)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::CannedCycle::AllNone_K_C_A"), ResMap.Lookup("MMI::CannedCycle::InputTitle"));
            }

            //Check if K, C, A is Double-Digital
            for (int i = 0; i < m_GValue.ArguAddr.Count; i++)
            {
                //In G78, K Value Stand from K00 to K99
                switch (m_GValue.ArguAddr[i].MacroAddr)
                {
                    case "K":
                    case "C":
                    case "A":
                        // Reads m_ArguValue, which holds the last stored or parsed values rather
                        // than the live inputs. The first value longer than two characters shows
                        // one warning and ends the check.
                        if (m_ArguValue[i].Length > 2)
                        {
                            ShowMessageBox.Show(ResMap.Lookup("MMI::CannedCycle::K_C_A_Double_digit"), ResMap.Lookup("MMI::CannedCycle::InputTitle"));
                            return;
                        }
                        break;
                }

            }
        }
    }

}
