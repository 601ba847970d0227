/*
 * Maps action key strings to handler methods and runs them, using two tables that Init fills: a
 * high-priority table and a normal table. A caller looks up a key with ProcessHighPriorityAction
 * or ProcessAction. Each runs the matching handler and reports whether it found one, so an unknown
 * key falls back to the caller. Most handlers read their argument from the text of
 * ActionEventArgs.Action after a fixed prefix. They then call into the CNC state, the screen
 * manager, the function-key bar or the soft input panel. Several handlers build a new action
 * string and send it back through Sys.ActionCenter.ProcessOld.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;
using Microsoft.WindowsCE.Forms;

namespace Calleno.MMICommon.ActionSpace
{
    sealed internal class SpecialAction
    {
        /// <summary>
        /// Handlers declared with a plain EventArgs parameter still bind to this delegate, because
        /// C# method group conversion accepts a parameter of a base type.
        /// </summary>
        delegate void DoActionHandler(object sender, ActionEventArgs e);
        /// <summary>
        /// Keys are matched exactly as given, with the default case-sensitive string comparer.
        /// </summary>
        private Dictionary<String, DoActionHandler> m_HighPriorityAction = new Dictionary<String, DoActionHandler>();
        private Dictionary<String, DoActionHandler> m_NormalAction = new Dictionary<String, DoActionHandler>();

        internal SpecialAction()
        { 
        }

        ~SpecialAction() 
        { 
        }

        /// <summary>
        /// Must run once before either Process call finds anything; until then both lookups return
        /// false. A second run throws from Dictionary.Add on the first key already present. The two
        /// normal-table fillers share one dictionary, so a key must not appear in both.
        /// </summary>
        internal void Init()
        {
            InitHighPriorityDic();
            InitFenuActionDic();
            InitCustomFenuDoActionDic();
        }

        /// <summary>
        /// Returns false with no side effects when the key is absent. Otherwise the handler runs
        /// synchronously, and any exception it throws reaches the caller before true would be
        /// returned.
        /// </summary>
        internal bool ProcessHighPriorityAction(String szActionKey, Object sender, ActionEventArgs ActionArgs)
        {
            if (!m_HighPriorityAction.ContainsKey(szActionKey))
            {
                return false;
            }

            m_HighPriorityAction[szActionKey](sender, ActionArgs);
            return true;
        }

        /// <summary>
        /// Same contract as ProcessHighPriorityAction, applied to the normal table.
        /// </summary>
        internal bool ProcessAction(String szActionKey, Object sender, ActionEventArgs ActionArgs)
        {
            if (!m_NormalAction.ContainsKey(szActionKey))
            {
                return false;
            }

            m_NormalAction[szActionKey](sender, ActionArgs);
            return true;
        }

        #region SpecialAction and Action

        /// <summary>
        /// 初始化不能被錯誤主畫面蓋掉的特殊Action
        /// </summary>
        private void InitHighPriorityDic()
        {
            m_HighPriorityAction.Add("CUSTOMDEV", new DoActionHandler(CUSTOMDEV));
            // PAGE UP and Page Up need separate entries because the lookup is case-sensitive; both
            // spellings reach the same handler, and likewise for the down key.
            m_HighPriorityAction.Add("PAGE UP", new DoActionHandler(KEYCODE_PAGEUP));
            m_HighPriorityAction.Add("PAGE DOWN", new DoActionHandler(KEYCODE_PAGEDOWN));
            m_HighPriorityAction.Add("Page Up", new DoActionHandler(KEYCODE_PAGEUP));
            m_HighPriorityAction.Add("Page Down", new DoActionHandler(KEYCODE_PAGEDOWN));
            m_HighPriorityAction.Add("KEYCODE", new DoActionHandler(KEYCODE));
        }

        /// <summary>
        /// 初始化不可被客製化動作重新定義之Action
        /// </summary>
        private void InitFenuActionDic()
        {
            m_NormalAction.Add("DoHalfCoordiante", new DoActionHandler(DoHalfCoordiante));
            m_NormalAction.Add("DoClearCoordinate", new DoActionHandler(DoClearCoordinate));
            m_NormalAction.Add("DoClearAllCoordinate", new DoActionHandler(DoClearAllCoordinate));
            m_NormalAction.Add("DoCustomF3", new DoActionHandler(DoCustomF3));
            m_NormalAction.Add("DoClearCycleTime", new DoActionHandler(DoClearCycleTime));
            m_NormalAction.Add("DoEnd", new DoActionHandler(DoEnd));            
            m_NormalAction.Add("DoEsc", new DoActionHandler(DoEsc));
            // Delegates built from Sys.MMI_DNC and Sys.ScreenSaver capture the instances those
            // members hold when Init runs. Those objects must therefore exist by then, and a later
            // replacement is not seen here.
            m_NormalAction.Add("ShowDNCProgFileMang", new DoActionHandler(Sys.MMI_DNC.ShowDNCProgFileMang));
            m_NormalAction.Add("ResetDNCData", new DoActionHandler(Sys.MMI_DNC.ResetDNCData));
            m_NormalAction.Add("CustomSIPOnOff", new DoActionHandler(CustomSIPOnOff));
            m_NormalAction.Add("DoScreenSaver", new DoActionHandler(Sys.ScreenSaver.Start));
            m_NormalAction.Add("SetCurrentSIPIM", new DoActionHandler(SetCurrentSIPIM));
            m_NormalAction.Add("DoTouchAdjust", new DoActionHandler(DoTouchAdjust));
        }

        /// <summary>
        /// 初始化自訂頁面動作之Action
        /// </summary>
        private void InitCustomFenuDoActionDic()
        {
            m_NormalAction.Add("FENULINKTO", new DoActionHandler(FENULINKTO));
            m_NormalAction.Add("CUSTOMFENU", new DoActionHandler(CUSTOMFENU));
            m_NormalAction.Add("PUTMAINTITLE", new DoActionHandler(PutMainTitle));
            m_NormalAction.Add("DOSELECTFILE", new DoActionHandler(DoSelectFile));                        
            m_NormalAction.Add("ShowHelpWindow", new DoActionHandler(ShowHelpWindow));
            m_NormalAction.Add("CUSTOMPASS", new DoActionHandler(CUSTOMPASS));
            m_NormalAction.Add("CUSTOMACT", new DoActionHandler(CUSTOMACT));
            m_NormalAction.Add("CUSTOMDEVSTR", new DoActionHandler(CUSTOMDEVSTR));
            m_NormalAction.Add("CUSTOMSIP", new DoActionHandler(CUSTOMSIP));
            m_NormalAction.Add("FENUBTNATTR", new DoActionHandler(FENUBTNATTR));
            m_NormalAction.Add("BACKGNDATTR", new DoActionHandler(BACKGNDATTR));             
            m_NormalAction.Add("DLL", new DoActionHandler(DLL));
        }

        #endregion

        #region Action implementation

        /// <summary>
        /// Reads an axis name from the input line, resolves it with Machine.Axis.GetID and divides
        /// that axis's relative position by 2. An empty name or a negative ID returns before any
        /// position is touched.
        /// </summary>
        private void DoHalfCoordiante(Object sender, EventArgs e)
        {
            String    szAxisName = Sys.BackgndBrowser.ReadInputLine();
            Int32     nAxisID;

            if (szAxisName.Length < 1) { return; }

            nAxisID = Machine.Axis.GetID(szAxisName);
            
            if (nAxisID < 0) { return; }

            Cnc.State.RelativePosition[nAxisID] /= 2;
        }

        /// <summary>
        /// Uses the same lookup and early returns as DoHalfCoordiante, but sets the named axis's
        /// relative position to zero.
        /// </summary>
        private void DoClearCoordinate(Object sender, EventArgs e)
        {
            String    szAxisName = Sys.BackgndBrowser.ReadInputLine();
            Int32     nAxisID;

            if (szAxisName.Length < 1) { return; }

            nAxisID = Machine.Axis.GetID(szAxisName);

            if (nAxisID < 0) { return; }

            Cnc.State.RelativePosition[nAxisID] = 0;
        }

        private void DoClearAllCoordinate(Object sender, EventArgs e)
        {
            // Clears a fixed eighteen entries, indices 0 through 17, without reading an input
            // line.
            for (int i = 0; i < 18; i++)
            {
                Calleno.OpenCNC.Cnc.State.RelativePosition[i] = 0;
            }
        }

        private void DoCustomF3(Object sender, EventArgs e)
        {
            // A plugin named CustomF3 takes precedence, and only when none exists is the
            // CustomF3.xml page requested. Both paths go back through ProcessOld as new actions.
            if (Sys.ScreenManager.PluginExits("CustomF3"))
            {
                Sys.ActionCenter.ProcessOld(this, new ActionEventArgs("CUSTOMPLUGIN_CustomF3"));
                return;
            }

            Sys.ActionCenter.ProcessOld(this, new ActionEventArgs("CUSTOMXML_CustomF3.xml"));
        }

        private void DoClearCycleTime(Object sender, EventArgs e)
        {
            // The accumulated cycle time is cleared only on a Yes answer; any other result leaves
            // it as it was.
            if (ShowMessageBox.Show(ResMap.Lookup("MMI::Run::ClearCycleTime"), ResMap.Lookup("MMI::Run::Title"), Frm_MMIMessageBox.InputButton.YesNo) == DialogResult.Yes)
            {
                Cnc.ClearAccCycleTime();
            }
        }

        private void DoEnd(Object sender, EventArgs e)
        {
            // The backup message queue is shut down before Application.Exit is asked to close the
            // forms and stop the message loop.
            Install_Backup.SB.DeinitMsgQueue();
            Application.Exit();
        }

        private void DoEsc(Object sender, EventArgs e)
        {
            Sys.ActionCenter.ChangeFenu("..");
        }

        private void FENULINKTO(Object sender, ActionEventArgs e)
        {
            // The text after "FENULINKTO_" is the menu name, so FENULINKTO_Main hands Main to
            // ChangeFenu. An action shorter than the prefix throws from Substring.
            String szFenu = e.Action.Substring("FENULINKTO_".Length);
            Sys.ActionCenter.ChangeFenu(szFenu);
        }

        private void CUSTOMFENU(Object sender, ActionEventArgs e)
        {
            String szFenu;
            // CUSTOMFENU_X behaves exactly like FENULINKTO_X: both hand X to ChangeFenu.
            szFenu = e.Action.Substring("CUSTOMFENU_".Length);
            Sys.ActionCenter.ChangeFenu(szFenu);
        }

        private void PutMainTitle(Object sender, ActionEventArgs e)
        {
            String szTitle;
            // Strips a 13-character prefix, the length of "PutMainTitle_", and puts the remainder
            // on the main title.
            szTitle = e.Action.Substring("PutMainTitle_".Length);
            Sys.BackgndBrowser.PutMainTitle(szTitle);
        }

        private void DoSelectFile(Object sender, ActionEventArgs e)
        {
            String szPath;
            // Likewise strips 13 characters and passes the remainder to SelectMainProgram as a
            // path.
            szPath = e.Action.Substring("DoSelectFile_".Length);
            MMIApi.SelectMainProgram(szPath);
        }

        private void ShowHelpWindow(Object sender, ActionEventArgs e)
        {
            // Opens help by sending a synthetic F9 key press to the screen manager, so help
            // appears as it would for the key itself.
            KeyEventArgs ks = new KeyEventArgs(Keys.F9);
            Sys.ScreenManager.On_KeyDown(this, ks);
        }

        private void CUSTOMPASS(Object sender, ActionEventArgs e)
        {
            // Action form is CUSTOMPASS_<password>, optionally followed by parts separated by '|'.
            // The first part, minus its 11-character prefix, is checked as the password.
            String[] strActFlag = e.Action.Split("|".ToCharArray());
            String strRedefineAct = "";

            // On a failed check with no '|', the function-key bar is told to roll back; with a
            // '|', ParseActions works from the INCOR parts. On success only the COR parts are
            // parsed, and with no '|' nothing further happens.
            if (CustomApi.CustomPasswordCheck(strActFlag[0].Substring(11, strActFlag[0].Length - 11)) == false)
            {
                if (e.Action.IndexOf("|") == -1)
                {
                    Sys.Fenubar.RollBackFenu = true;
                }
                else
                {
                    CustomApi.ParseActions(strActFlag, "INCOR", ref strRedefineAct);
                }
            }
            else
            {
                if (e.Action.IndexOf("|") != -1)
                {
                    CustomApi.ParseActions(strActFlag, "COR", ref strRedefineAct);
                }
            }

            // An empty result means no follow-up action; otherwise the text is dispatched as a new
            // action with the original sender.
            if (strRedefineAct.Length == 0)
            {
                return;
            }
            ActionEventArgs newEventArgs = new ActionEventArgs(strRedefineAct);
            Sys.ActionCenter.ProcessOld(sender, newEventArgs);
        }

        private void CUSTOMACT(Object sender, ActionEventArgs e)
        {
            // Skips the 10 characters of "CUSTOMACT_" and hands the rest to CustomDefineAction.
            CustomApi.CustomDefineAction(e.Action.Substring(10, e.Action.Length - 10));
        }

        private void CUSTOMDEV(Object sender, ActionEventArgs e)
        {
            // Sits in the high-priority table; it strips "CUSTOMDEV_", 10 characters, and passes
            // the rest to CustomSetDeviceValue.
            CustomApi.CustomSetDeviceValue(e.Action.Substring(10, e.Action.Length - 10));
        }

        private void CUSTOMDEVSTR(Object sender, ActionEventArgs e)
        {
            // Skips the 13 characters of "CUSTOMDEVSTR_" and passes the rest as a device string.
            CustomApi.CustomSetDeviceStr(e.Action.Substring(13, e.Action.Length - 13));
        }

        private void CUSTOMSIP(Object sender, ActionEventArgs e)
        {
            // The text after "CUSTOMSIP_" selects the keypad command, compared through Str.Equ;
            // text that matches no branch does nothing.
            String szActionContent = e.Action.Substring(10, e.Action.Length - 10);
            if (Str.Equ(szActionContent, "CUSTOM_KEYPAD_ON"))
            {
                CallenoSIP.SetCurrentIMToCalleno();
                CallenoSIP.ShowIM(true);
            }
            else if (Str.Equ(szActionContent, "CUSTOM_KEYPAD_LG_ON"))
            {
                // The InputPanel is disposed once the choice is made. If no input method is named
                // LargeKB, the current one stays and the panel is still shown below.
                using (InputPanel iPanel = new InputPanel())
                {
                    foreach (InputMethod im in iPanel.InputMethods)
                    {
                        if (im.Name == "LargeKB")
                        {
                            iPanel.CurrentInputMethod = im;
                            break;
                        }
                    }
                }
                CallenoSIP.ShowIM(true);
            }
            else if (Str.Equ(szActionContent, "CUSTOM_KEYPAD_OFF"))
            {
                CallenoSIP.ShowIM(false);
            }
            else if (Str.Equ(szActionContent, "CUSTOM_KEYPAD_SWITCH"))
            {
                CallenoSIP.SwitchIM(false);
            }
            else if (szActionContent.StartsWith("CUSTOM_KEYPAD_STYLE"))
            {
                // Skips the 19 characters of "CUSTOM_KEYPAD_STYLE" plus one separator and passes
                // the rest as the style name.
                SIPKeyBoard.SetStyle(szActionContent.Substring(20, szActionContent.Length - 20));
            }
        }

        private void SetCurrentSIPIM(Object sender, ActionEventArgs e)
        {
            // Only switches the current input method to the Calleno one without showing it, unlike
            // CUSTOMSIP with CUSTOM_KEYPAD_ON.
            CallenoSIP.SetCurrentIMToCalleno();
            return;
        }

        private void FENUBTNATTR(Object sender, ActionEventArgs e)
        {
            // Parses FENUBTNATTR_<button>.<attribute>=<value>. For FENUBTNATTR_Btn1.Caption=Hello,
            // '=' is at 24 so nEqlLoca is 25, and the last '.' before it is at 16 so nDotLoca is
            // 17. That gives button Btn1, attribute Caption and value Hello; because the last dot
            // is taken, the button name may itself contain dots.
            Int32  nEqlLoca  = e.Action.IndexOf("=") + 1;        
            Int32  nDotLoca  = e.Action.Trim().Substring(0, nEqlLoca - 2).LastIndexOf(".") + 1;

            String szCtrlName   = e.Action.Trim().Substring(12, nDotLoca - 1 - 12);
            String szCmdName    = e.Action.Substring(nDotLoca, nEqlLoca - 1 - nDotLoca);
            String szPara       = e.Action.Substring(nEqlLoca);

            Sys.Fenubar.Button[szCtrlName].ActionChangeAttribute(szCmdName, szPara);
        }

        private void BACKGNDATTR(Object sender, ActionEventArgs e)
        {
            // Parses BACKGNDATTR_<key>=<value>, where everything between the 12-character prefix
            // and '=' is the property key. For BACKGNDATTR_Lab1.Caption=Hi the key is Lab1.Caption
            // and the value Hi.
            Int32  nEqlLoca  = e.Action.IndexOf("=") + 1;        

            String szCtrlName   = e.Action.Trim().Substring(12, nEqlLoca - 1 - 12);
            String szPara       = e.Action.Substring(nEqlLoca);

            Sys.BackgndBrowser.ComponentProperty[szCtrlName] = szPara;
        }

        /// <summary>
        /// "DLL_&lt;ID&gt;" runs the DllAction of that ID (DllAction.config, Project.beproj) on the
        /// active screen, e.g. DLL_InitializedActs sent at start.
        /// </summary>
        private void DLL(Object sender, ActionEventArgs e)
        {
            DllAction.DoAction(e.Action.Substring("DLL_".Length), Sys.ScreenManager.ActiveScreen);
        }

        private void KEYCODE_PAGEUP(Object sender, ActionEventArgs e)
        {
            OPLogKeysConverter.ScriptToSendVKCode("PAGE UP");
        }

        private void KEYCODE_PAGEDOWN(Object sender, ActionEventArgs e)
        {
            OPLogKeysConverter.ScriptToSendVKCode("PAGE DOWN");
        }

        private void KEYCODE(Object sender, ActionEventArgs e)
        {
            // Skips "KEYCODE_", 8 characters, and passes the rest to the converter as one key
            // script.
            String strKeys = e.Action.Substring(8);
            OPLogKeysConverter.ScriptToSendVKCode(strKeys);
        }

        private void CustomSIPOnOff(Object sender, System.EventArgs e)
        {
            // Passes true to SwitchIM, where the CUSTOM_KEYPAD_SWITCH command passes false.
            CallenoSIP.SwitchIM(true);
        }

        /// <summary>
        /// Touch calibration tool
        /// </summary>
        private void DoTouchAdjust(Object sender, System.EventArgs e)
        {
            // A failed calibration is only reported in a message box and is not retried.
            bool bRet = MMICommon.Tools.Touch.DoTouchCalibration();
            if (false == bRet)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::AdjustFail"), ResMap.Lookup("MMI::Parameter::Title"));
            }
        }

        #endregion
        

    }//class
}//namespace
