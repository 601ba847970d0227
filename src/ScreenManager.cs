/*
 * Builds the screens hosted on the main form and routes actions, keys and screen switches among
 * them. Init sizes the screen area and fills the shared action dictionary. It then creates the
 * first screen, the screens listed as enabled (by reflection from MMICommon.dll), the fixed helper
 * and popup screens, the fenu bar and finally the plugin screens. Each AddScreen merges that
 * screen's unique actions and collects its fenu file paths, which InitFenu reads afterwards. Shown
 * screens sit on a stack whose top is the active screen; each stack change replaces the active
 * action dictionary, and each switch recomputes a lock flag from the new top screen's priority.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;

using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.GlobalObject;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    /// <summary>
    /// The constructor is internal, and Init must run before the other members. m_ActiveDoAction is
    /// only assigned when the stack changes, so ProcessAction expects a screen to have been
    /// switched in first, for example by ShowFirstScreen.
    /// </summary>
    public sealed class ScreenManager
    {
        #region ScreenManager Delegate Methods
        [Obsolete("ScreenManager.DoBrowserActionEventHandler 廢棄", true)]
        public delegate void DoBrowserActionEventHandler(object sender, ActionEventArgs e);
        [Obsolete("ScreenManager.DoSendKeyBoardValueToInputLine 廢棄", true)]
        public delegate void DoSendKeyBoardValueToInputLine(String KeyBoardValue);
        #endregion

        #region private Member
        /// <summary>
        /// The fixed screens are kept in static fields so the public static properties below can
        /// reach them without an instance.
        /// </summary>
        private static Scr_CustomXml m_Scr_CustomXML;
        private static Scr_CustomXml m_Scr_PopupCustomXML;
        private static Scr_Help m_Scr_Help;
        private static Scr_PopupAlarm m_Scr_PopupAlarm;
        private static Scr_PassAP m_Scr_UseTime;
        /// <summary>
        /// Stack of shown screens. The top is ActiveScreen, and lower entries are where
        /// DoBackPreScreen returns to.
        /// </summary>
        private ScreenStack m_ActiveScreenStack = new ScreenStack();
        /// <summary>
        /// Backbone area, scaled by the layout stretch factors. Full screens take it exactly, and
        /// popups are centred within its size.
        /// </summary>
        private Point m_pBackBoneLocation;
        private Size m_pBackBoneSize;
        private static ScreenBase m_AutoTestModule;
        private static Scr_PopupMPG m_Scr_PopupMPG;
        /// <summary>
        /// One list of fenu XML paths per fenu layout, filled per screen by InitScreenFenuPath.
        /// Only the list matching the machine's fenu type is handed to the fenu bar.
        /// </summary>
        private List<string> m_Fenu5FilePath = new List<string>();
        private List<string> m_Fenu8FilePath = new List<string>();
        private List<string> m_FenuType2FilePath = new List<string>();
        private List<string> m_FenuType2GroupFilePath = new List<string>();
        private static ScreenBase m_FirstScreen;

        /// <summary>
        /// Global action table, filled from the built-in actions, then RelayAction, then each added
        /// screen. The first registration of a key wins; later duplicates are only reported in a
        /// message box.
        /// </summary>
        private Dictionary<string, ScreenBase.DoActionHandler> m_UniqueDoAction
            = new Dictionary<string, ScreenBase.DoActionHandler>();
        /// <summary>
        /// Holds the current top screen's ActiveActions. It is replaced on every stack change, so
        /// action lookup always follows the visible screen.
        /// </summary>
        private Dictionary<string, ScreenBase.DoActionHandler> m_ActiveDoAction;
        /// <summary>
        /// Plugin screens keyed by the plugin name that PluginLoad assigns to the screen.
        /// </summary>
        private Dictionary<string, ScreenBase> m_PluginScreen = new Dictionary<string, ScreenBase>();
        /// <summary>
        /// Plugin screen named "HotKeyModule", if any. It receives every key after the active
        /// screen.
        /// </summary>
        private ScreenBase m_HotKeyModule;

        /// <summary>
        /// True while the top screen has KeyBorad or UserTime priority. It blocks the global action
        /// table.
        /// </summary>
        private bool m_hasLockScreen;
        private RelayAction m_RelAction;

        #endregion

        #region internal Method
        internal ScreenManager() { }

        internal void Init(Form Parent)
        {
            // Runs first because AddScreen places every screen using the backbone location and
            // size.
            InitScreenLocationAndSize();

            // Built-in actions are registered before the relay actions, so a built-in key wins a
            // collision.
            InitDefaultFenuActionDic();
            InitialRelayActionDic();

            // Subscribed before any screen is pushed, so m_ActiveDoAction tracks the stack from
            // the first switch on.
            m_ActiveScreenStack.StackChanged += new ScreenStack.StackChangeEvent(DoScreenStackChanged);

            // Only registered here, not pushed. ShowFirstScreen decides what is shown first.
            AddFirstScreen(new Scr_PosCoord(), Parent);

            List<string> EnabledScreenName = MMIScreenDefaultSetting.GetEnableScreen();
            for (int i = 0; i < EnabledScreenName.Count; i++)
            {
                ScreenBase screen = null;
                // The type name is this class's namespace plus the listed name, e.g.
                // "Calleno.MMICommon." + a name from the enabled list.
                string type = GetType().Namespace + "." + EnabledScreenName[i];
                try
                {
                    Assembly myAssem = Assembly.LoadFrom("MMICommon.dll");
                    Type ObjectType = myAssem.GetType(type);
                    screen = (ScreenBase)Activator.CreateInstance(ObjectType);
                }
                catch { }
                // If the name cannot be loaded or created, the catch leaves screen null and that
                // name is skipped without a message.
                if (screen != null) AddScreen(screen, Parent);
            }

            // The helper and popup screens are added after the enabled screens, so a key they
            // share with an earlier screen is reported and ignored. The second Scr_CustomXml is
            // built with true and serves as the popup variant.
            AddScrCustomXML(new Scr_CustomXml(), Parent);
            AddScrPopupCustomXML(new Scr_CustomXml(true), Parent);
            AddScrHelp(new Scr_Help(), Parent);
            AddScrPopupAlarm(new Scr_PopupAlarm(), Parent);
            AddScrUseTime(new Scr_PassAP(), Parent);
            AddScrPopupMPG(new Scr_PopupMPG(), Parent);

            // The 8-key layout is checked first, so it wins if both flags are set. Any other
            // machine falls back to the 5-key files.
            if (Machine.is8KeyFenu)
                Sys.Fenubar.InitFenu(m_Fenu8FilePath);
            else if (Machine.isFenuType2)
            {
                Sys.Fenubar.InitFenu(m_FenuType2FilePath);
                Sys.Fenubar.InitFenuGroup(m_FenuType2GroupFilePath);
            }
            else
                Sys.Fenubar.InitFenu(m_Fenu5FilePath);

            Sys.ScreenSaver.Init();

            // Plugins load last, so their action keys cannot displace any registered earlier.
            PluginLoad(Parent);
        }

        /// <summary>
        /// Lookup order matters. The active screen's own actions always run first. While locked,
        /// any other key goes straight to the active screen. Only when unlocked is the global table
        /// tried. Returns false only when unlocked and neither table holds the key.
        /// </summary>
        public bool ProcessAction(object sender, ActionEventArgs e, String szActionKey)
        {
            ScreenBase.DoActionHandler doAction = null;
            if (m_ActiveDoAction.TryGetValue(szActionKey, out doAction))
            {
                doAction(sender, e);
                return true;
            }

            if (!AcceptAction)
            {
                ActiveScreen.ProcessAction(this, e);
                return true;
            }
     
            if (m_UniqueDoAction.TryGetValue(szActionKey, out doAction))
            {
                doAction(sender, e);
                return true;
            }

            return false;
        }
        
        public void On_KeyDown(object sender, KeyEventArgs e)
        {
            // Help opens on F12, on the combined code Keys.F23 | Keys.Decimal, or on F9 with a 5-
            // or 8-key fenu. The key is still passed on to the screen below.
            if (e.KeyCode == (Keys.F23 | Keys.Decimal) || e.KeyCode == Keys.F12   ||
                (e.KeyCode == Keys.F9 && (Machine.is5KeyFenu || Machine.is8KeyFenu ))
               )
            {
                ActiveScreen.ShowHelp();
            }
            

            ActiveScreen.On_KeyDown(sender, e);
            // The hotkey plugin sees the key after the active screen, regardless of what the
            // screen did with it.
            PluginHotKeyDown(e);
        }

        public bool PluginExits(string szScreenName)
        {
            // True only when a plugin screen was registered under exactly this name.
            return m_PluginScreen.ContainsKey(szScreenName) == false ? false : true;
        }

        /// <summary>
        /// Pops down to the bottom screen, hiding each visible screen popped, then shows the one
        /// left. With a single entry it only reshows it.
        /// </summary>
        public void RestoreActiveScreenStack()
        {
            while (m_ActiveScreenStack.Count > 1)
            {
                ScreenBase pos = m_ActiveScreenStack.Pop();
                if (pos.Visible) pos.setScreenHide();
            }
            ActiveScreen.setScreenShow();
        }

        /// <summary>
        /// Precedence: a "CustomHomePage" plugin, then a MainF3.xml custom page, then the first
        /// screen. The action string loses its 13-character prefix in SwitchPlugin, leaving
        /// "CustomHomePage".
        /// </summary>
        public void ShowFirstScreen()
        {
            if (PluginExits("CustomHomePage"))
            {
                SwitchPlugin(null, new ActionEventArgs("CUSTOMPLUGIN_CustomHomePage"));
                return;
            }

            if (System.IO.File.Exists(Paths.Res.RePath(@"\Common\AppData\MainF3.xml")))
                m_Scr_CustomXML.CUSTOMXML(null,new ActionEventArgs("CUSTOMXML_MainF3.xml"));
            else
                SwitchScreen(m_FirstScreen, false);
        }
        #endregion

        #region Properties
        /// <summary>
        /// False while a KeyBorad or UserTime screen is on top, as set by UpdateScreenPriority.
        /// </summary>
        internal bool AcceptAction { get { return !m_hasLockScreen; } }
        internal ScreenBase ActiveScreen { get { return m_ActiveScreenStack.Peek(); } }
        internal static ScreenBase AutoTestModule
        {
            get { return m_AutoTestModule; }
        }
        public static Scr_CustomXml Screen_CustomXML
        {
            get { return m_Scr_CustomXML; }
        }
        public static Scr_CustomXml Screen_PopupCustomXML
        {
            get { return m_Scr_PopupCustomXML; }
        }

        #endregion

        #region BackBoneForm Events
        /// <summary>
        /// Forwards form focus to the active screen's child control, if a screen is active.
        /// </summary>
        internal void GotFocus(object sender, EventArgs e)
        {
            if (ActiveScreen != null)
                ActiveScreen.SetChildFocus();
        }
        #endregion

        #region Util private methods...
        /// <summary>
        /// Built-in keys go in before any relay or screen action, so these three cannot be
        /// overridden.
        /// </summary>
        private void InitDefaultFenuActionDic()
        {
            m_UniqueDoAction.Add("DoBackPreScreen", new ScreenBase.DoActionHandler(DoBackPreScreen));
            m_UniqueDoAction.Add("CUSTOMPLUGIN", new ScreenBase.DoActionHandler(SwitchPlugin));
            m_UniqueDoAction.Add("COMP", new ScreenBase.DoActionHandler(COMPAction));
        }

        /// <summary>
        /// Relay actions fill only keys not already taken. A clash shows a message and keeps the
        /// existing handler.
        /// </summary>
        private void InitialRelayActionDic()
        {
            m_RelAction = new RelayAction();
            foreach (string key in m_RelAction.ActionsDictionary.Keys)
            {
                if (!m_UniqueDoAction.ContainsKey(key))
                    m_UniqueDoAction.Add(key, m_RelAction.ActionsDictionary[key]);
                else
                    ShowMessageBox.Show("RelAction has duplicated key '" + key + "' in dictionary");
            }
        }

        /// <summary>
        /// Merges the screen's unique actions into the global table. The first owner of a key keeps
        /// it.
        /// </summary>
        private void InitFenuActionDic(ScreenBase screen)
        {
            foreach (string key in screen.UniqueActions.Keys)
            {
                if (!m_UniqueDoAction.ContainsKey(key))
                    m_UniqueDoAction.Add(key, screen.UniqueActions[key]);
                else
                    ShowMessageBox.Show(screen.Name + " has duplicated key '" + key + "' in dictionary");
            }
        }

        /// <summary>
        /// For a screen named X, it checks Screen\X\Fenu5_X.xml, Fenu8_X.xml, FenuType2_X.xml and
        /// FenuType2Group_X.xml under the resource path. It appends only the files that exist, so
        /// screens without fenu files add nothing.
        /// </summary>
        private void InitScreenFenuPath(ScreenBase screen)
        {
            string szFenu5 = "Fenu5_" + screen.ScreenName + ".xml";
            string szFenu8 = "Fenu8_" + screen.ScreenName + ".xml";
            string szFenuType2 = "FenuType2_" + screen.ScreenName + ".xml";
            string szFenuType2Group = "FenuType2Group_" + screen.ScreenName + ".xml";

            string szFenu5_Path = Paths.Res.RePath(@"Screen\"
                + screen.ScreenName + "\\" + szFenu5);
            string szFenu8_Path = Paths.Res.RePath(@"Screen\"
                + screen.ScreenName + "\\" + szFenu8);
            string szFenuType2_Path = Paths.Res.RePath(@"Screen\"
                + screen.ScreenName + "\\" + szFenuType2);
            string szFenuType2Group_Path = Paths.Res.RePath(@"Screen\"
                + screen.ScreenName + "\\" + szFenuType2Group);

            if (Disk.File.Exist(szFenu5_Path))
                m_Fenu5FilePath.Add(szFenu5_Path);
            if (Disk.File.Exist(szFenu8_Path))
                m_Fenu8FilePath.Add(szFenu8_Path);
            if (Disk.File.Exist(szFenuType2_Path))
                m_FenuType2FilePath.Add(szFenuType2_Path);
            if (Disk.File.Exist(szFenuType2Group_Path))
                m_FenuType2GroupFilePath.Add(szFenuType2Group_Path);
        }

        /// <summary>
        /// Scales the configured backbone rectangle by the stretch factors, truncating to int; e.g.
        /// Left 10 with HStretch 1.5 gives 15. Without valid data it uses a fixed 798x478 area at
        /// (1, 21).
        /// </summary>
        private void InitScreenLocationAndSize()
        {
			PanelRectangle backbone = Sys.BackgndBrowser.rectBackBone;
			if (backbone.DataValid)
			{
                	m_pBackBoneLocation = new Point((int)(backbone.Left * MMIConfig.LayoutHStretch),
                		(int)(backbone.Top * MMIConfig.LayoutVStretch));
                	m_pBackBoneSize = new Size((int)(backbone.Width * MMIConfig.LayoutHStretch),
                		(int)(backbone.Height * MMIConfig.LayoutVStretch));
			}
			else
			{
				m_pBackBoneLocation = new Point(1, 21);
                		m_pBackBoneSize = new Size(798, 478);
			}
        }

        /// <summary>
        /// Wires every screen to the shared browser, fenu bar, screen saver, alarm and switching
        /// handlers, then hides it until it is switched in.
        /// </summary>
        private void SetScreenCommon(ScreenBase screen)
        {
            screen.DoBrowserAction +=
                new ScreenBase.DoBrowserActionEventHandler(Sys.ActionCenter.ProcessOld);
            screen.DoPutHint +=
                new ScreenBase.DoPutHintEventHandler(Sys.BackgndBrowser.PutHint);
            screen.DoReadInput +=
                new ScreenBase.DoReadInputHandler(Sys.BackgndBrowser.RaiseReadInput);
            screen.DoShowHelp += new ScreenBase.DoShowHelpEventHandler(RaiseShowHelp);
            screen.DoChangeFenu += new ScreenBase.DoChangeFenuEventHandler(Sys.Fenubar.RaiseChangeFenu);
            screen.DoSetFenuButton +=
                new ScreenBase.DoSetFenuButtonEventHandler(DoSetFenuButton);
            screen.DoSwitchScreen +=
                new ScreenBase.DoSwitchScreenHandler(DoSwitchScreen);
            screen.DoBackPreScreen +=
                new ScreenBase.DoBackPreScreenHandler(DoBackPreScreen);
            screen.StopScreenSave +=
                new ScreenSaver.StopHandler(Sys.ScreenSaver.Stop);
            screen.SendValueToInputLine += new ScreenBase.DoSendValueToInputLine(DoSendValueToInputLine);
            screen.SendAlarmMsg += new ScreenBase.MMIAlarmMessage(Event.MMIAlarmMsg.AlarmMsgManage);
            screen.SendAlarmEvent += new ScreenBase.TriggerAlarmEvent(Event.MMIEvent.TransferAlarm);
            screen.Visible = false;
        }

        /// <summary>
        /// A null screen is ignored. A popup is centred only when still at (0, 0): for a 798x478
        /// backbone and a 400x300 popup, that gives (199, 89), relative to the parent rather than
        /// offset by the backbone location. Initialize runs last, after placement.
        /// </summary>
        private void AddScreen(ScreenBase screen, Form parent)
        {
            if (screen == null) return;
            SetScreenCommon(screen);
            screen.Parent = parent;

            InitFenuActionDic(screen);
            InitScreenFenuPath(screen);
            if (screen.IsPopup)
            {
                if (screen.Location == new Point(0, 0))
                {
                    screen.Location = new Point((m_pBackBoneSize.Width - screen.Size.Width) / 2,
                    (m_pBackBoneSize.Height - screen.Size.Height) / 2);
                }
            }
            else
            {
                screen.Location = m_pBackBoneLocation;
                screen.Size = m_pBackBoneSize;
            }
            screen.Initialize();
        }

        /// <summary>
        /// Each AddScr method stores the screen in its static field before adding it, so the field
        /// is set even while the screen initializes.
        /// </summary>
        private void AddScrCustomXML(Scr_CustomXml screen, Form parent)
        {
            m_Scr_CustomXML = screen;
            AddScreen(screen, parent);
        }

        private void AddFirstScreen(ScreenBase screen, Form Parent)
        {
            m_FirstScreen = screen;
            AddScreen(screen, Parent);
        }

        private void AddScrHelp(Scr_Help screen, Form parent)
        {
            m_Scr_Help = screen;
            AddScreen(screen, parent);
        }

        private void AddScrPopupAlarm(Scr_PopupAlarm screen, Form parent)
        {
            m_Scr_PopupAlarm = screen;
            AddScreen(screen, parent);
        }

        private void AddScrPopupMPG(Scr_PopupMPG screen, Form parent)
        {
            m_Scr_PopupMPG = screen;
            AddScreen(screen, parent);
        }
        private void AddScrUseTime(Scr_PassAP screen, Form parent)
        {
            m_Scr_UseTime = screen;
            AddScreen(screen, parent);
        }

        private void AddScrPopupCustomXML(Scr_CustomXml screen, Form parent)
        {
            m_Scr_PopupCustomXML = screen;
            AddScreen(screen, parent);
        }

        /// <summary>
        /// 後加入者，優先權較高
        /// </summary>
        private void DoSwitchScreen(object sender, bool isPreScreenRefresh)
        {
            // The sender is taken as the screen that asks to be shown.
            ScreenBase newScreen = (ScreenBase)sender;

            // 接受的當前畫面
            if (newScreen == ActiveScreen) return;

            // 請求的頁面優先權不得比當前畫面高
            bool isOrderSwitch = isNewScreenHaveHigherPriority(newScreen, ActiveScreen);
            // A screen with lower priority than the one on top is refused. Equal or higher
            // priority may switch.
            if (!isOrderSwitch) return;

            //alarm can switch before screen.
            if (ActiveScreen is Scr_Diagnostic ||
                ActiveScreen is Scr_Ladder     ||
                ActiveScreen is Scr_AppHome
               )
            {
                // While a diagnostic, ladder or app home screen is active, the alarm popup is not
                // switched in.
                if (newScreen is Scr_PopupAlarm) return;
            }

            SwitchScreen(newScreen, isPreScreenRefresh);
        }


        /// <summary>
        /// If the target is already in the stack, entries are popped until the target itself is
        /// popped, hiding each visible one above it, and then it is pushed back on top; e.g. [A, B,
        /// C] switching to A hides C and B and leaves [A]. Otherwise, when isPreScreenRefresh is
        /// true, the current top is hidden but stays on the stack. When it is false, it stays
        /// visible beneath, which suits popups.
        /// </summary>
        private void SwitchScreen(ScreenBase screen, bool isPreScreenRefresh)
        {
            #region pop some screens form the active stack
            if (m_ActiveScreenStack.Contains(screen))
            {
                // 上一頁目標在 stack 內, 則 pop 持續到相等時才結束
                while (m_ActiveScreenStack.Contains(screen))
                {
                    ScreenBase lastPop = m_ActiveScreenStack.Pop();
                    if (lastPop == screen) break;
                    if (lastPop.Visible) lastPop.setScreenHide();
                }
            }
            else if (m_ActiveScreenStack.Count > 0)
            {
                if (isPreScreenRefresh == true)
                {
                    ScreenBase preScreen = m_ActiveScreenStack.Peek();
                    preScreen.setScreenHide();
                }
            }
            #endregion

            #region push the updated desitination screen and send to show
            m_ActiveScreenStack.Push(screen);
            screen.setScreenShow();
            #endregion

            // The lock flag follows the new top screen.
            UpdateScreenPriority(screen);
        }

        private void DoBackPreScreen(object sender, System.EventArgs e)
        {
            // The bottom screen is never popped.
            if (m_ActiveScreenStack.Count <= 1) return;

            ScreenBase currentPop = m_ActiveScreenStack.Pop();
            currentPop.setScreenHide();

            ScreenBase prevScr = m_ActiveScreenStack.Peek();
            // The lock flag is recomputed before showing the screen returned to, so action routing
            // matches it.
            UpdateScreenPriority(prevScr);

            prevScr.setScreenShow();
        }

        private void ShowCurrentXmlAndFenu(System.Windows.Forms.KeyEventArgs e)
        {
        }

        private void RaiseShowHelp(object sender, ScreenBase.CncHelpEventArgs e)
        {
            // A request with no help file is ignored.
            if (e.HelpFile.Length == 0)
                return;

            // 設定 Help 引數
            m_Scr_Help.SetHelpInfo(e.HelpFile, e.HelpSection);

            // Over the alarm popup, help takes UserTime priority so it passes the priority check
            // and locks actions. Elsewhere it uses Default.
            if (ActiveScreen is Scr_PopupAlarm)
                m_Scr_Help.Priority = ScreenBase.ScreenPriority.UserTime;
            else 
                m_Scr_Help.Priority = ScreenBase.ScreenPriority.Default;
            DoSwitchScreen(m_Scr_Help, false );
        }

        private void DoSetFenuButton(string szButtonName,
            EBtn setStatus, object setValue)
        {
            // Any other EBtn value does nothing. BackColor expects a Color in setValue.
            switch (setStatus)
            {
                case EBtn.Enable:
                    Sys.Fenubar.Button[szButtonName].Enable();
                    break;

                case EBtn.Disable:
                    Sys.Fenubar.Button[szButtonName].Disable();
                    break;

                case EBtn.Visible:
                    Sys.Fenubar.Button[szButtonName].Visible();
                    break;
                case EBtn.Invisible:
                    Sys.Fenubar.Button[szButtonName].Invisible();
                    break;

                case EBtn.BackColor:
                    Sys.Fenubar.Button[szButtonName].BackColor = (Color)setValue;
                    break;
            }
        }

        private void DoScreenStackChanged()
        {
            // 當 Screen 改變時，Fenubar 的行為由該 Screen 決定
            ScreenBase ActiveScreen = m_ActiveScreenStack.Peek();
            if (ActiveScreen != null)
            {
                m_ActiveDoAction = ActiveScreen.ActiveActions;
            }
        }

        private void SwitchPlugin(object sender, ActionEventArgs e)
        {
            // Strips the 13-character "CUSTOMPLUGIN_" prefix; e.g. "CUSTOMPLUGIN_CustomHomePage"
            // becomes "CustomHomePage". An unknown name shows a message and returns.
            string tmpName = e.Action.Substring(13);
            ScreenBase plugin = null;
            if (!m_PluginScreen.ContainsKey(tmpName))
            {
                ShowMessageBox.Show("SwitchPlugin KeyNotFoundException: " + e.Action);
                return;
            }
            plugin = m_PluginScreen[tmpName];

            // The plugin asks to be switched in through its own event rather than through a direct
            // call to SwitchScreen.
            plugin.RaiseSwitchScreen();
        }

        private void DoSendValueToInputLine(string szKeyBoardValue)
        {
            // Writes the value into the input box through the background browser's component
            // property map.
            Sys.BackgndBrowser.ComponentProperty["Inl_Inputbox.Value"] = szKeyBoardValue;
        }

        private void COMPAction(object sender, ActionEventArgs e)
        {
            // Hands "COMP" actions to the external component manager unchanged.
            ExtCompManager.ProcessAction(sender, e);
        }

        /// <summary>
        /// 更新目前畫面優先權
        /// </summary>
        /// <param name="Screen"></param>
        private void UpdateScreenPriority(ScreenBase Screen)
        {
            // 更新hasLockScreenFocus()要返回的值
            if (Screen.Priority == ScreenBase.ScreenPriority.KeyBorad ||
                Screen.Priority == ScreenBase.ScreenPriority.UserTime ||
                Screen.Priority == ScreenBase.ScreenPriority.UserTime ||
                Screen.Priority == ScreenBase.ScreenPriority.UserTime)
            {
                // Only KeyBorad and UserTime priorities lock. Every other priority unlocks.
                m_hasLockScreen = true;
            }
            else
                m_hasLockScreen = false;
        }

        /// <summary>
        /// 新的畫面的優先權是否比舊畫面高或相等
        /// </summary>
        /// <param name="newScreen"></param>
        /// <param name="oldScreen"></param>
        /// <returns></returns>
        private bool isNewScreenHaveHigherPriority(ScreenBase newScreen,
            ScreenBase oldScreen)
        {
            // With no current screen, any new screen is accepted.
            if (oldScreen == null) return true;

            // 停止接受的優先權判定
            ScreenBase.ScreenPriority priorityVal1 = newScreen.Priority;
            ScreenBase.ScreenPriority priorityVal2 = oldScreen.Priority;

            // Compares enum values, so a later member of ScreenPriority outranks an earlier one.
            if (priorityVal1 < priorityVal2) return false;

            return true;
        }

        private bool hasHelpBookmark()
        {
            // True for the AdjustApplication, Param and Diagnostic screens, false otherwise.
            string screenName = ActiveScreen.ScreenName;
            switch (screenName)
            {
                case "AdjustApplication":
                case "Param":
                case "Diagnostic":
                    return true;

                default: return false;
            }
        }

        private void PluginHotKeyDown(KeyEventArgs e)
        {
            // Does nothing when no plugin named "HotKeyModule" was loaded.
            if (m_HotKeyModule == null) return;
            m_HotKeyModule.On_KeyDown(this, e);
        }

        private void PluginLoad(Form parent)
        {
            try
            {
                Plugin pluginPattern = new Plugin();
                // Each plugin's screen takes the plugin's name. Preloaded screens initialize here
                // if not yet loaded, before AddScreen places them.
                var plugDict = pluginPattern.GetAllPlugin();
               
                foreach (var plugin in plugDict.Keys)
                {  
                    if ( plugDict[plugin] == null || plugDict[plugin].PluginScreen == null ) continue;
                    var screen = plugDict[plugin].PluginScreen;
                    
                    screen.Name = plugin.Name;
                    if (MMIConfig.isScreenPreLoad(screen.ScreenName) == true)
                    {
                        if (screen.Loaded == false)
                        {
                            screen.Initialize();
                        }
                    }

                    if (screen.Name == "HotKeyModule")
                    {
                        m_HotKeyModule = screen;
                    }
                    if (screen.Name == "AutoTestModule")
                        m_AutoTestModule = screen;

                    AddScreen(screen, parent);
                    // A repeated plugin name makes Dictionary.Add throw. The catch then shows the
                    // message and stops loading the remaining plugins.
                    m_PluginScreen.Add(screen.Name, screen);
                    screen.LoadScreen();
                }
            }
            catch (Exception ex)
            {
                ShowMessageBox.Show(ex.Message, "Plugin_Load",
                    Frm_MMIMessageBox.InputButton.OK,
                    Frm_MMIMessageBox.ButtonDefault.Button1);
            }
        }
        #endregion
    }
}
