/*
 * Builds and drives the CNC screen's soft-key bars: a main bar and a group bar that is only laid
 * out on the type-2 layout. Init creates both bars, places them from the background layout, and
 * wires their actions, focus events and CNC events. InitFenu and InitFenuGroup then load the XML
 * menus and apply machine-dependent button states, so Init must run first. Code outside reaches
 * main-bar buttons through Button["name"]. That indexer stores the name in a static field and
 * returns one shared StdFenuButton bound to the main bar, so each lookup must be followed straight
 * away by its operation.
 */
using System;
using System.Collections.Generic;
using Microsoft.WindowsCE.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using System.Drawing;
using System.Windows.Forms;
using static Calleno.MMICommon.ActionSpace.ActionCenter;

namespace Calleno.MMICommon.GlobalObject
{
    /// <summary>
    /// Owns both soft-key bars. m_pFenuList holds the main bar first and the group bar second, and
    /// operations that must reach both bars iterate that list.
    /// </summary>
    public sealed class StdFenubar : iFenubar
    {
        /// <summary>
        /// Static, so every StdFenuButtonZone indexer returns this one object. It is created in
        /// Init and bound only to the main bar, so Button["..."] never reaches group-bar buttons.
        /// </summary>
        internal static StdFenuButton m_pButton;
        private OCFenuBar m_fenuBar;
        private OCFenuBar m_fenuGroup;
        private List<OCFenuBar> m_pFenuList;
        private StdFenuButtonZone m_pButtonZone;
        /// <summary>
        /// One-shot flag that RollBackFenu sets. KeyUp consumes it on the next key release.
        /// </summary>
        private bool m_bRollBackFenu;

        public string ActiveFenu
        {
            // Reads the main bar only. The group bar's active menu is not reported here.
            get { return m_fenuBar.ActiveFenu; }
        }

        public bool ActiveFenuIs(string szFenuName)
        {
            // Compares the main bar's active menu name through Tools.Str.Equ.
            return Tools.Str.Equ(m_fenuBar.ActiveFenu, szFenuName);
        }

        public StdFenuButtonZone Button
        {
            get { return m_pButtonZone; }
        }

        /// <summary>
        /// Explicit interface member. It has the same effect as RaiseChangeFenu and switches only
        /// the main bar.
        /// </summary>
        void iFenubar.LinkTo(string szFenu)
        {
            m_fenuBar.LinkTo(szFenu);
        }

        internal List<OCFenuBar> GetControl(string szMagicString)
        {
            // Returns the list only when the caller passes exactly this string. Any other string,
            // including null, yields null.
            if (szMagicString != "DO_NOT_USING_THIS_FUNCTION")
                return null;
            return m_pFenuList;
        }

        [Obsolete("only for Robot temporarily !!!")]
        public void BringToFront(string szMagicString)
        {
            // A wrong string makes this a silent no-op rather than an error.
            if (szMagicString != "DO_NOT_USING_THIS_FUNCTION")
                return;
            m_fenuBar.BringToFront();
        }

        [Obsolete("only for Robot temporarily !!!")]
        public void SetSize(Size value, string szMagicString)
        {
            if (szMagicString != "DO_NOT_USING_THIS_FUNCTION")
                return;
            // Resizes only the main bar, overriding the layout chosen in Init.
            m_fenuBar.Size = value;
        }

        internal StdFenubar()
        {
        }

		internal void Init()
		{
            // The main bar is added to the list before the group bar. The list order decides which
            // bar comes first in ReDraw and BackColor updates.
            m_fenuBar = new OCFenuBar();
            m_pFenuList = new List<OCFenuBar>();
            m_pFenuList.Add(m_fenuBar);
            m_fenuGroup = new OCFenuBar();
            m_pFenuList.Add(m_fenuGroup);
            
            m_pButtonZone = new StdFenuButtonZone();

			PanelRectangle rect = Sys.BackgndBrowser.rectFenubar;
            PanelRectangle rectFenuGroup = Sys.BackgndBrowser.rectFenuGroup;

            // Layout rectangles are scaled by the horizontal and vertical stretch factors and
            // truncated by the int cast. For example, Left 10 with HStretch 1.5 gives x = 15, and
            // Width 533 with HStretch 1.5 gives 799. Without valid data the bar falls back to a
            // fixed 800x45 strip at y = 550.
            if (rect.DataValid == true)
            {
                m_fenuBar.Location = new System.Drawing.Point((int)(rect.Left * MMIConfig.LayoutHStretch), (int)(rect.Top * MMIConfig.LayoutVStretch));
                m_fenuBar.Size = new System.Drawing.Size((int)(rect.Width * MMIConfig.LayoutHStretch), (int)(rect.Height * MMIConfig.LayoutVStretch));
            }
            else
            {
                m_fenuBar.Location = new System.Drawing.Point(0, 550);
                m_fenuBar.Size = new System.Drawing.Size(800, 45);
            }
            m_fenuBar.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, (float)((float)(MMIConfig.FenubarFontSize * MMIConfig.FontStretch)), System.Drawing.FontStyle.Regular);
            m_fenuBar.Text = "ocFenuBar1";

            // The group bar is positioned and given a font only when the rectangle is valid and
            // the machine uses the type-2 layout. Otherwise it keeps its default geometry but
            // still stays in the list and gets the event wiring below.
            if (rectFenuGroup.DataValid == true && Machine.isFenuType2 == true)
            {
                m_fenuGroup.Location = new System.Drawing.Point((int)(rectFenuGroup.Left * MMIConfig.LayoutHStretch), (int)(rectFenuGroup.Top * MMIConfig.LayoutVStretch));
                m_fenuGroup.Size = new System.Drawing.Size((int)(rectFenuGroup.Width * MMIConfig.LayoutHStretch), (int)(rectFenuGroup.Height * MMIConfig.LayoutVStretch));
                m_fenuGroup.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, (float)((float)(MMIConfig.FenubarFontSize * MMIConfig.FontStretch)), System.Drawing.FontStyle.Regular);
                m_fenuGroup.Text = "ocFenuBar2";
            }

            // Must be created before InitFenu runs, because the button-state helpers reach buttons
            // through the static m_pButton.
            m_pButton = new StdFenuButton(m_fenuBar);
            // Both bars send their button actions to the same action center and report focus to
            // the screen saver and screen manager.
            foreach (var bar in m_pFenuList)
            {
                bar.DoAction += new OCFenuBar.DoActionEventHandler(Sys.ActionCenter.ProcessOld);
                bar.GotFocus += new EventHandler(Sys.ScreenSaver.NormalEvent);
                bar.GotFocus += new EventHandler(Sys.ScreenManager.GotFocus);
            }

            // Mode and status changes recompute the run and edit button states. Parameter changes
            // update the visibility of parameter-driven buttons.
            Sys.CncEvent.CncParamChanged += new EventHandler(OnParamChanged);
            Sys.CncEvent.CncModeChanged += new EventHandler(OnCncModeChanged);
            Sys.CncEvent.CncStatusChanged += new EventHandler(OnCncStatusChanged);

            Machine.Param.DoLanguageChange += new Machine.Param.LanguageChange( ReDraw );
		}

        #region Init Fenu
        /// <summary>
        /// Selects the menu set from the machine flags, checked in order. With 8 keys it uses 8
        /// buttons, CncFenu.xml and CustomFenu. With type 2 it uses 10 buttons, CncFenuType2.xml
        /// and FenuType2. Otherwise it uses 5 buttons, CncFenu5.xml and CustomFenu. Only the 8-key
        /// and 5-key sets also load the StandardFenu compatibility folders.
        /// </summary>
        internal void InitFenu(List<string> szScrFenuList)
        {
            string fenuMainName = @"CncFenu.xml";
            string fenuPathName = "CustomFenu";
            bool isAddModifyPath = false;
            if (Machine.is8KeyFenu == true)
            {
                m_fenuBar.NumOfButton = 8;
                isAddModifyPath = true;
            }
            else if (Machine.isFenuType2 == true)
            {
                m_fenuBar.NumOfButton = 10;
                fenuMainName = @"CncFenuType2.xml";
                fenuPathName = "FenuType2";
            }
            else
            {
                m_fenuBar.NumOfButton = 5;
                fenuMainName = @"CncFenu5.xml";
                isAddModifyPath = true;
            }

            // Load order matters. The base XML is loaded first, then the screen menus, then the
            // compatibility folders, then the maker's AttachFenu folder, and the maker's
            // ModifyFenu folder last. For a 5-key machine the last folder is Maker.Common +
            // "\CustomFenu\ModifyFenu".
            m_fenuBar.FenuXML = Paths.Res.RePath(@"\Common\" + fenuMainName);
            this.AddScreenFenuBar(m_fenuBar, szScrFenuList);
            if (isAddModifyPath == true)
            {
                this.Attach_and_Modify_FenuForCompactibility(m_fenuBar, fenuMainName);
            }
            this.Attach_Fenu(m_fenuBar, fenuMainName, fenuPathName + "\\AttachFenu");
            this.Modify_Fenu(m_fenuBar, fenuMainName, fenuPathName + "\\ModifyFenu");

            if (Machine.isNewMMI == true && Machine.is8KeyFenu == true)
            {
                InitFavorBtn();
            }

            // The button-state helpers run only after every XML file is loaded, because they
            // address buttons by name and those buttons come from the loaded menus.
            CheckMachineModelConfig();

            CheckFiveAxis();
            ChangeBtnStateDependentOnModeAndStatus();
            changeParamBtn();
            changeSetToolLengthBtn();
            changeGaugeZTeachBtn();
            changeSerialPLCAxisBtn();
            changeRotTurrentBtn();
            changeRecordBtn();
            changeConnSettingBtn();
            changeToolMillBtn();
            changeParallelMechBtn();
            changeAboutBtn();
            changeWifiSettingBtn();
            this.SetFenubarProperty();
            NextFenuEnableCondition();

            // Raises the bar above other controls once its content is final.
            m_fenuBar.BringToFront();
        }

        /// <summary>
        /// Does nothing unless the machine uses the type-2 layout. The group bar always gets 8
        /// buttons, its own group XML and only a FenuType2\ModifyFenuGroup modify folder, with no
        /// attach folder.
        /// </summary>
        internal void InitFenuGroup(List<string> szScrGroupList)
        {
            if (Machine.isFenuType2 != true)
                return;
            m_fenuGroup.NumOfButton = 8;
            m_fenuGroup.FenuXML = Paths.Res.RePath(@"\Common\" + "CncFenuType2Group.xml");
            this.AddScreenFenuBar(m_fenuGroup, szScrGroupList);
            this.Modify_Fenu(m_fenuGroup, "CncFenuType2Group.xml", "FenuType2\\ModifyFenuGroup");
            SetFenuGroupProperty();
            m_fenuGroup.BringToFront();
        }

        /// <summary>
        /// When the machine is not busy, MDI mode enables only MDI. Any other mode enables program
        /// selection, run and edit and disables MDI. PlayModeRecord is disabled first and
        /// re-enabled only when the machine is ready and in EDIT mode. When the machine is busy,
        /// all seven buttons are disabled.
        /// </summary>
        private void ChangeBtnStateDependentOnModeAndStatus()
        {
            if (Machine.Status.isNotBusy == true)
            {
                if (Cnc.State.CncMode == Cnc.ECncMode.MODE_MDI)
                {
                    Sys.Fenubar.Button["MDI"].Enable();
                    Sys.Fenubar.Button["Run_Mill.SelectMainProg"].Disable();
                    Sys.Fenubar.Button["Prog_ToRun"].Disable();
                    Sys.Fenubar.Button["MainProgToEdit"].Disable();
                    Sys.Fenubar.Button["PlayModeRecord"].Disable();
                }
                else
                {
                    Sys.Fenubar.Button["MDI"].Disable();
                    Sys.Fenubar.Button["Run_Mill.SelectMainProg"].Enable();
                    Sys.Fenubar.Button["Prog_ToRun"].Enable();
                    Sys.Fenubar.Button["MainProgToEdit"].Enable();
                    Sys.Fenubar.Button["PlayModeRecord"].Disable();
                    if (Machine.Status.isReady && Cnc.State.CncMode == Cnc.ECncMode.MODE_EDIT)
                    {
                        Sys.Fenubar.Button["PlayModeRecord"].Enable();
                    }
                }
                Sys.Fenubar.Button["DNC_ProgramFileManager"].Enable();
                Sys.Fenubar.Button["MacroManager.DelMacroMenu"].Enable();
            }
            else
            {
                Sys.Fenubar.Button["MDI"].Disable();
                Sys.Fenubar.Button["Run_Mill.SelectMainProg"].Disable();
                Sys.Fenubar.Button["Prog_ToRun"].Disable();
                Sys.Fenubar.Button["MainProgToEdit"].Disable();
                Sys.Fenubar.Button["DNC_ProgramFileManager"].Disable();
                Sys.Fenubar.Button["MacroManager.DelMacroMenu"].Disable();
                Sys.Fenubar.Button["PlayModeRecord"].Disable();
            }
        }

        /// <summary>
        /// Acts only on lathes. On other machine types the button keeps whatever visibility the XML
        /// gave it.
        /// </summary>
        private void changeSetToolLengthBtn()
        {
            if (Machine.isLathe)
            {
                if (Machine.Param.isSetToolLengthEnable == true)
                {
                    Sys.Fenubar.Button["SetToolLength"].Visible();
                }
                else
                {
                    Sys.Fenubar.Button["SetToolLength"].Invisible();
                }
            }
        }
        /// <summary>
        /// For each favorite entry with a non-empty value, copies that button into the target menu
        /// at the given position. A value such as "Run.Start" is split at its dots, giving the link
        /// target "Run" and the button name "Start". Only the first two segments are used.
        /// </summary>
        internal void InitFavorBtn()
        {
            List<FavorInfo.BtnInfo> favorSetting = MMIConfig.FavorSetting;
            OCFenuBar fenubar = m_fenuBar;
            for (int i = 0; i < favorSetting.Count; i++)
            {
                if (favorSetting[i].szVal == "")
                {
                    continue;
                }
                string szFenu = favorSetting[i].szFenu;
                int    nPos   = favorSetting[i].nPos;
                string szVal  = favorSetting[i].szVal;
                string SZVAL = "";
                string szBtnName = "";
                //In some versions of design. Button name may contain
                //"Front Location".
                if (szVal.IndexOf(".") > 0)
                {
                    SZVAL = favorSetting[i].szVal.Split('.')[0];
                    szBtnName = favorSetting[i].szVal.Split('.')[1];
                }
                else
                {
                    szBtnName = favorSetting[i].szVal;
                }
                fenubar.CopyBtn(szVal, szFenu, nPos);
                // A link is assigned only when the copied button has none. For names without a
                // dot, SZVAL is still "", so the link becomes an empty string.
                if (fenubar.Button[szFenu + "." + szBtnName].Link == null)
                {
                    // AutoCenter is chosen from registry variables. If 4022 is non-zero the link
                    // is AutoCenter. If 4022 is zero, the link is ManualCenter when 4023 is also
                    // zero and ThreePtsCenter otherwise.
                    if (Tools.Str.Equ(szBtnName , "AutoCenter" ) == true )
                    {
                        if (Cnc.RegistryVar[4022] == 0)
                        {
                            if (Cnc.RegistryVar[4023] == 0)
                            {
                                fenubar.Button[szFenu + "." + szBtnName].Link = "ManualCenter";
                            }
                            else
                            {
                                fenubar.Button[szFenu + "." + szBtnName].Link = "ThreePtsCenter";
                            }
                        }
                        else
                        {
                            fenubar.Button[szFenu + "." + szBtnName].Link = "AutoCenter";
                        }
                    }
                    else
                    {
                        fenubar.Button[szFenu + "." + szBtnName].Link = SZVAL;
                    }
                }
            }
        }

        /// <summary>
        /// The getter reads the main bar, while the setter paints every bar in the list.
        /// </summary>
        internal Color BackColor
        {
            get { return m_fenuBar.BackColor; }
            set { foreach (OCFenuBar fenu in m_pFenuList) { fenu.BackColor = value; } }
        }

        internal void KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Key codes 209 to 216 go only to the group bar, and only on the type-2 layout. On
            // other layouts these codes fail the Escape/F1 to F12 test below, so they are ignored.
            if ((int)e.KeyCode >= 209 && (int)e.KeyCode <= 216)
            {
                if (Machine.isFenuType2 == true)
                {
                    m_fenuGroup.SendKeyDown(e.KeyCode);
                    return;
                }
            }
            if (e.KeyCode == Keys.Escape || (e.KeyCode >= Keys.F1 && e.KeyCode <= Keys.F12))
                m_fenuBar.SendKeyDown(e.KeyCode);
        }

        internal void KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // The rollback is applied before the released key is forwarded, so that key acts on
            // the menu reached through "..". The flag is then cleared, so it fires once per set.
            if (m_bRollBackFenu == true)
            {
                m_fenuBar.LinkTo("..");
                m_bRollBackFenu = false;
            }
            if ((int)e.KeyCode >= 209 && (int)e.KeyCode <= 216)
            {
                if (Machine.isFenuType2 == true)
                {
                    m_fenuGroup.SendKeyUp(e.KeyCode);
                    return;
                }
            }
            if (e.KeyCode == Keys.Escape || (e.KeyCode >= Keys.F1 && e.KeyCode <= Keys.F12))
            {
                m_fenuBar.SendKeyUp(e.KeyCode);
            }
        }

        /// <summary>
        /// Runs on language change so both bars re-render their captions.
        /// </summary>
        private void ReDraw()
        {
            foreach (var fenu in m_pFenuList)
            {
                fenu.ReDraw();
            }
        }

        /// <summary>
        /// Write-only. It only arms the flag that KeyUp consumes.
        /// </summary>
        internal bool RollBackFenu { set { m_bRollBackFenu = value; } }
        internal void RaiseChangeFenu(string szFenu)
        {
            m_fenuBar.LinkTo(szFenu);
        }
        #endregion

        #region Private Fenu Function
        /// <summary>
        /// Screen menu names are added in list order as non-modifying extensions. An empty list
        /// adds nothing.
        /// </summary>
        private void AddScreenFenuBar(OCFenuBar fbr, List<string> szScrFenuList)
        {
            foreach (string szFenuName in szScrFenuList)
            {
                fbr.addExtendFenu(szFenuName, false);
            }
        }

        /// <summary>
        /// Looks only under the maker's Common resource folder, and loads its XML files as attach
        /// extensions.
        /// </summary>
        private void Attach_Fenu(OCFenuBar fbr ,string szMainFenubar, string szAttatchFolderName)
        {
            string szMakerDir = Paths.Res.Maker.Common;
            string szAttatchDir = szMakerDir + @"\" + szAttatchFolderName;

            this.AddExtFenuDir(fbr ,szAttatchDir, false);
        }

        /// <summary>
        /// Same folder lookup as Attach_Fenu, but the files are loaded as modify extensions.
        /// </summary>
        private void Modify_Fenu(OCFenuBar fbr , string szMainFenubar, string szModifyFolderName)
        {
            string szMakerDir = Paths.Res.Maker.Common;
            string szModifyDir = szMakerDir + @"\" + szModifyFolderName;

            this.AddExtFenuDir(fbr, szModifyDir, true);
        }

        /// <summary>
        /// Walks standard roots, then product roots, then the maker folder. Within each, the attach
        /// folder is loaded before the modify folder, so a later modify file can alter buttons that
        /// an earlier attach file added.
        /// </summary>
        private void Attach_and_Modify_FenuForCompactibility(OCFenuBar fbr, string szMainFenubar)
        {
            string szRootDir, szAttatchDir, szModifyDir;
            for( int i = 0 ; i < Paths.Res.Std.Roots.Count ; i ++ )
            {
                szRootDir = Paths.Res.Std.Roots[i] + @"\Common";
                szAttatchDir = szRootDir + @"\StandardFenu\AttachFenu";
                szModifyDir = szRootDir + @"\StandardFenu\ModifyFenu";

                this.AddExtFenuDir(fbr, szAttatchDir, false);
                this.AddExtFenuDir(fbr, szModifyDir, true);
            }

            for (int i = 0; i < Paths.Res.Prd.Roots.Count; i++)
            {
                szRootDir = Paths.Res.Prd.Roots[i] + @"\Common";
                szAttatchDir = szRootDir + @"\StandardFenu\AttachFenu";
                szModifyDir = szRootDir + @"\StandardFenu\ModifyFenu";

                this.AddExtFenuDir(fbr, szAttatchDir, false);
                this.AddExtFenuDir(fbr, szModifyDir, true);
            }

            string szMakerDir = Paths.Res.Maker.Common;
            szAttatchDir = szMakerDir + @"\StandardFenu\AttachFenu";
            szModifyDir = szMakerDir + @"\StandardFenu\ModifyFenu";
            // A maker file named "Cus" plus the main file name, for example CusCncFenu5.xml, is
            // loaded as an extension, and the CusF3 button is then enabled and shown.
            if (System.IO.File.Exists(szMakerDir + "\\Cus" + szMainFenubar) == true)
            {
                fbr.addExtendFenu(szMakerDir + "\\Cus" + szMainFenubar, false);
                Sys.Fenubar.Button["CusF3"].Enable();
                Sys.Fenubar.Button["CusF3"].Visible();
            }
            this.AddExtFenuDir(fbr, szAttatchDir, false);
            this.AddExtFenuDir(fbr, szModifyDir, true); 
        }

        /// <summary>
        /// A missing folder is skipped without error. Only the top level of the folder is listed,
        /// and files without an .xml extension are ignored. Files are added in the order GetFiles
        /// returns them.
        /// </summary>
        private void AddExtFenuDir(OCFenuBar fbr, string fenuDir, bool isModify)
        {
            if (System.IO.Directory.Exists(fenuDir) == true)
            {
                string[] fenuList = System.IO.Directory.GetFiles(fenuDir);
                for (int i = 0; i < fenuList.Length; i++)
                {
                    if (Tools.Str.Equ(Tools.Disk.File.Ext(fenuList[i]), ".xml", true) == true)
                    {
                        fbr.addExtendFenu(fenuList[i], isModify);
                    }
                }
            }
        }

        private void CheckMachineModelConfig()
        {

        }

        /// <summary>
        /// With 5-axis support off, both spellings of the button are hidden and disabled. Nothing
        /// is changed when it is on.
        /// </summary>
        private void CheckFiveAxis()
        {
            if (Machine.isEnable5Axes == false)
            {
                Sys.Fenubar.Button["FiveAxes"].Invisible();
                Sys.Fenubar.Button["FiveAxes"].Disable();
                Sys.Fenubar.Button["FiveAxis"].Invisible();
                Sys.Fenubar.Button["FiveAxis"].Disable();
            }
        }

        /// <summary>
        /// Axis groups 1 to 4 map to buttons ParamAxis1 to ParamAxis4. A button is shown only when
        /// its group exists.
        /// </summary>
        private void changeParamBtn()
        {
            for (int i = 1; i <= 4; i++)
            {
                if (Machine.AxesGroup.isExist(i) == true)
                {
                    Sys.Fenubar.Button["ParamAxis" + i.ToString()].Visible();
                }
                else
                {
                    Sys.Fenubar.Button["ParamAxis" + i.ToString()].Invisible();
                }
            }
        }
        /// <summary>
        /// Acts only on mill or wood machines, where the button is shown exactly when 5-axis
        /// support is on.
        /// </summary>
        private void changeGaugeZTeachBtn()
        {
            if (Machine.isMill || Machine.isWOOD)
            {
                if (Machine.isEnable5Axes)
                {
                    Sys.Fenubar.Button["GaugeZTeach"].Visible();
                }
                else
                {
                    Sys.Fenubar.Button["GaugeZTeach"].Invisible();
                }
            }
        }

        private void changeSerialPLCAxisBtn()
        {
            if (Machine.isEnableSerialPLCAxis == true)
            {
                Sys.Fenubar.Button["SerialPLCAxis"].Visible();
                Sys.Fenubar.Button["SPLCMonitor"].Visible();
            }
            else
            {
                Sys.Fenubar.Button["SerialPLCAxis"].Invisible();
                Sys.Fenubar.Button["SPLCMonitor"].Invisible();
            }
        }

        private void changeRotTurrentBtn()
        {
            if (Machine.isEnableRotTurrent == true)
            {
                Sys.Fenubar.Button["RotParameter"].Visible();
                Sys.Fenubar.Button["RotMonitor"].Visible();
                Sys.Fenubar.Button["Select_ROT"].Visible();
            }
            else
            {
                Sys.Fenubar.Button["RotParameter"].Invisible();
                Sys.Fenubar.Button["RotMonitor"].Invisible();
                Sys.Fenubar.Button["Select_ROT"].Invisible();
            }
        }

        private void changeRecordBtn()
        {
            if (Machine.isRecordModeEnabled == true)
            {
                Sys.Fenubar.Button["PlayModeRecord"].Visible();
            }
            else
            {
                Sys.Fenubar.Button["PlayModeRecord"].Invisible();
            }
        }

        private void changeToolMillBtn()
        {
            if( Machine.isMultiToolTable == true && Machine.isMill == true )
            {
                Sys.Fenubar.Button["MonitorToolWear"].Invisible();
            }
            else
            {
                Sys.Fenubar.Button["MonitorToolWear"].Visible();
            }
        }

        /// <summary>
        /// With 5-axis support off, the parallel-machine buttons keep their XML state. Otherwise
        /// the parameter button is shown and enabled, and group buttons 1 to 4 follow which axis
        /// groups exist.
        /// </summary>
        private void changeParallelMechBtn()
        {
            if( Machine.isEnable5Axes == false )
                return;
            Sys.Fenubar.Button["ParallelMachParam"].Visible();
            Sys.Fenubar.Button["ParallelMachParam"].Enable();
            for( int i = 1 ; i <= 4 ; i++ )
            {
                if( Machine.AxesGroup.isExist(i) == true )
                {
                    Sys.Fenubar.Button["ParallelMachGroup" + i.ToString()].Visible();
                }
                else
                {
                    Sys.Fenubar.Button["ParallelMachGroup" + i.ToString()].Invisible();
                }
            }
        }

        /// <summary>
        /// ConnSetting is shown exactly when the machine is HHB, and WifiSetting in
        /// changeWifiSettingBtn uses the opposite rule.
        /// </summary>
        private void changeConnSettingBtn()
        {
            if (Machine.isHHB == true)
            {
                Sys.Fenubar.Button["ConnSetting"].Visible();
            }
            else
            {
                Sys.Fenubar.Button["ConnSetting"].Invisible();
            }
        }

		/// <summary>
		/// Marks DoAbout orange when the internal disk cannot be restored or the client and kernel
		/// versions differ. The color is never reset here when both checks pass.
		/// </summary>
		private void changeAboutBtn() {
			if (!Install_Backup.SB.bCanRestoreInternalDisk
					|| (Ver.Client() != Ver.Kernel())) {
                Sys.Fenubar.Button["DoAbout"].BackColor = Color.Orange;
			}
		}

        private void changeWifiSettingBtn()
        {
            if (Machine.isHHB == true)
            {
                Sys.Fenubar.Button["WifiSetting"].Invisible();
            }
            else
            {
                Sys.Fenubar.Button["WifiSetting"].Visible();
            }
        }

        /// <summary>
        /// Only config entries marked as defined override the main bar's settings, and colors apply
        /// only when they are not Color.Empty. The group bar is not touched.
        /// </summary>
        private void SetFenubarProperty()
        {
            if (MMIConfig.FenubarNoFunc.bDefined == true)
            {
                m_fenuBar.NoFunc = MMIConfig.FenubarNoFunc.GetBoolValue();
            }
            if (MMIConfig.FenubarNoLR.bDefined == true)
            {
                m_fenuBar.NoLR = MMIConfig.FenubarNoLR.GetBoolValue();
            }
            if (MMIConfig.FenubarBigLR.bDefined == true)
            {
                m_fenuBar.BigLR = MMIConfig.FenubarBigLR.GetBoolValue();
            }
            if (MMIConfig.FenubarAlignment.bDefined == true)
            {
                m_fenuBar.Alignment = MMIConfig.FenubarAlignment.GetNonNegativeValue();
            }
            if (MMIConfig.FenubarButton3D.bDefined == true)
            {
                m_fenuBar.Button3D = MMIConfig.FenubarButton3D.GetBoolValue();
            }
            if (MMIConfig.FenubarLevel3D.bDefined == true)
            {
                m_fenuBar.Level3D = MMIConfig.FenubarLevel3D.GetNonNegativeValue();
            }
            if (MMIConfig.FenubarTextOverPic.bDefined == true)
            {
                m_fenuBar.TextOverPic = MMIConfig.FenubarTextOverPic.GetBoolValue();
            }
            if (MMIConfig.FenubarBackColor != Color.Empty)
            {
                m_fenuBar.BackColor = MMIConfig.FenubarBackColor;
            }
            if (MMIConfig.FenubarForeColor != Color.Empty)
            {
                m_fenuBar.ForeColor = MMIConfig.FenubarForeColor;
            }
        }
        private void SetFenuGroupProperty()
        {
        }
        /// <summary>
        /// The three next buttons are enabled or disabled together, following record mode.
        /// </summary>
        private void NextFenuEnableCondition()
        {
            bool isIn = Machine.isRecordModeEnabled;
            if ( isIn )
            {
                Sys.Fenubar.Button["RunNext_Lathe_nextBtn"].Enable();
                Sys.Fenubar.Button["Run_Mill_nextBtn"].Enable();
                Sys.Fenubar.Button["Run_Lathe_nextBtn"].Enable();
            }
            else
            {
                Sys.Fenubar.Button["RunNext_Lathe_nextBtn"].Disable();
                Sys.Fenubar.Button["Run_Mill_nextBtn"].Disable();
                Sys.Fenubar.Button["Run_Lathe_nextBtn"].Disable();
            }
        }
        #endregion

        #region event

        /// <summary>
        /// Both CNC mode and status events re-run the same full recomputation.
        /// </summary>
        private void OnCncModeChanged(Object sender, EventArgs e)
        {
            ChangeBtnStateDependentOnModeAndStatus();
        }

        private void OnCncStatusChanged(Object sender, EventArgs e)
        {
            ChangeBtnStateDependentOnModeAndStatus();
        }

        private void OnParamChanged(Object sender, EventArgs e)
        {
            // Machine.Refresh runs before any of the Machine.Param reads below.
            Machine.Refresh();
            // The tool-length button is recomputed only when that parameter reports a change.
            // SystemManager and WorkPiece are reset on every parameter event.
            if (Machine.Param.SetToolLength_isChange() == true){
                changeSetToolLengthBtn();
            }

            if (Machine.Param.isSysMgrVisible == true)
            {
                Sys.Fenubar.Button["SystemManager"].Visible();
            }
            else
            {
                Sys.Fenubar.Button["SystemManager"].Invisible();
            }

            if (Machine.Param.isSetWorkPieceCoordVisible == true)
            {
                Sys.Fenubar.Button["WorkPiece"].Visible();
            }
            else
            {
                Sys.Fenubar.Button["WorkPiece"].Invisible();
            }
        }
        #endregion
    }

    /// <summary>
    /// Indexer that records the requested button name in StdFenuButton's static field and returns
    /// the shared button object. The name stays current until the next lookup, so a stored result
    /// later acts on whatever name was looked up last.
    /// </summary>
    public sealed class StdFenuButtonZone
    {
        public StdFenuButton this[string szButtonNmae]
        {
            get { StdFenuButton.m_szButtonName = szButtonNmae; return StdFenubar.m_pButton; }
        }
    }

    /// <summary>
    /// Every member resolves the button by the static m_szButtonName against the bar given to the
    /// constructor. Two instances would still share one selected name.
    /// </summary>
    public sealed class StdFenuButton
    {
        internal static string m_szButtonName;
        private OCFenuBar m_pFenubar;

        public void Enable()
        {
            m_pFenubar.Button[m_szButtonName].Enabled = true;
        }

        public void Disable()
        {
            m_pFenubar.Button[m_szButtonName].Enabled = false;
        }

        public void Visible()
        {
            m_pFenubar.Button[m_szButtonName].Visible = true;
        }

        public void Invisible()
        {
            m_pFenubar.Button[m_szButtonName].Visible = false;
        }

        internal StdFenuButton(OCFenuBar fbr)
        {
            m_pFenubar = fbr;
        }

        internal Color BackColor
        {
            get { return m_pFenubar.Button[m_szButtonName].BackColor; }
            set { m_pFenubar.Button[m_szButtonName].BackColor = value; }
        }

        internal string Caption
        {
            get { return m_pFenubar.Button[m_szButtonName].Caption; }
            set { m_pFenubar.Button[m_szButtonName].Caption = value; }
        }

        /// <summary>
        /// Attribute names are matched case-insensitively, and unknown names are ignored. Values
        /// are applied to the currently selected button.
        /// </summary>
        internal void ActionChangeAttribute(string szAttr,string szAttrValue )
        {
            switch (szAttr.ToLower())
            {
                case "backcolor":
                    {
                        // Colors are given as "r,g,b", so "255,165,0" becomes
                        // Color.FromArgb(255,165,0). Fewer than three parts throws
                        // IndexOutOfRangeException.
                        string[] rgb = szAttrValue.Split(",".ToCharArray());
                        m_pFenubar.Button[m_szButtonName].BackColor = Color.FromArgb(Num.FastIntParse(rgb[0]), Num.FastIntParse(rgb[1]), Num.FastIntParse(rgb[2]));
                    }
                    break;
                case "caption":
                    // The "STR::" prefix is matched case-insensitively, and the text after it is
                    // looked up in ResMap. For example, "str::Ok" looks up "Ok". Any other text
                    // becomes the caption as is.
                    if (szAttrValue.ToUpper().StartsWith("STR::") == true)
                    {
                        m_pFenubar.Button[m_szButtonName].Caption = ResMap.Lookup(szAttrValue.Substring(5));
                    }
                    else
                    {
                        m_pFenubar.Button[m_szButtonName].Caption = szAttrValue;
                    }
                    break;
                case "enabled":
                    // Convert.ToBoolean accepts "true" or "false" in any case, and throws
                    // FormatException for any other text.
                    m_pFenubar.Button[m_szButtonName].Enabled = Convert.ToBoolean(szAttrValue);
                    break;
                case "forecolor":
                    {
                        string[] rgb = szAttrValue.Split(",".ToCharArray());
                        m_pFenubar.Button[m_szButtonName].ForeColor = Color.FromArgb(Num.FastIntParse(rgb[0]), Num.FastIntParse(rgb[1]), Num.FastIntParse(rgb[2]));
                    }
                    break;
                case "holddown":
                    m_pFenubar.Button[m_szButtonName].HoldDown = Convert.ToBoolean(szAttrValue);
                    break;
                case "lighton":
                    m_pFenubar.Button[m_szButtonName].LightOn = Convert.ToBoolean(szAttrValue);
                    break;
                case "picture":
                    m_pFenubar.Button[m_szButtonName].Picture = szAttrValue;
                    break;
                case "userlevel":
                    // User level is parsed with Num.FastIntParse.
                    m_pFenubar.Button[m_szButtonName].UserLevel = Num.FastIntParse(szAttrValue);
                    break;
                case "visible":
                    m_pFenubar.Button[m_szButtonName].Visible = Convert.ToBoolean(szAttrValue);
                    break;
                case "actions":
                    m_pFenubar.Button[m_szButtonName].Actions = szAttrValue;
                    break;
                case "action":
                    m_pFenubar.Button[m_szButtonName].Action = szAttrValue;
                    break;
                case "link":
                    m_pFenubar.Button[m_szButtonName].Link = szAttrValue;
                    break;
                default:
                    break;
            }
        }
    }
}
