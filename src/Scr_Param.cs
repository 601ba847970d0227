/*
 * Implements the parameter screen: the constructor reads parameter group definitions from an XML
 * resource into filters over the controller's parameter schema, and On_Init later creates one
 * browser control that five display objects share. Menu actions, registered by name, pick a group
 * through GetParamGroup and ShowParamGroup, which choose the matching display and make it the
 * active one. Keyboard, focus, edit, hint and language events are then forwarded to that active
 * display, and edit requests pass an authority check before input-line text is written back. Pitch
 * error tables are also loaded from RTL text files, parsed by a line-driven state machine and
 * written as averaged, scaled errors into per-axis controller parameters.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    internal partial class Scr_Param : ScreenBase
    {
        #region Private Field
        /// <summary>
        /// Group definition file: each Subject element in it names one group, and every ParamFilter
        /// is built from this same path.
        /// </summary>
        private string m_szParamXmlPath = Paths.Res.RePath(@"\Common\CallenoParam.Xml");

        /// <summary>
        /// Groups in the order their Subject elements appear. ShowMenuParameter opens entry 0, and
        /// DoGotoParameter searches in this order, so the first group that holds a number wins.
        /// </summary>
        private List<ParamFilter> m_LtGroupParamArray = new List<ParamFilter>();
        /// <summary>
        /// Parameter schema, fetched as a field initializer so it is ready before the constructor
        /// calls ConstructNormalParamArray; filter index arrays point into this array.
        /// </summary>
        private TParamSpec[] m_ps = Cnc.Param.GetSchema();

        /// <summary>
        /// Group last shown by ShowParamGroup; its name is copied to m_szOldGroupName on the next
        /// switch.
        /// </summary>
        private ParamFilter m_ParamGroup;
        /// <summary>
        /// Axis-by-parameter descriptor grid, built only from a non-empty Error Compensation group;
        /// it stays null otherwise and is handed to the axes display when that group is shown.
        /// </summary>
        private ParamDescriptorZone m_ParamInfo;

        private OCBrowser m_ocbSysParam;
        private Pan_AcqProgress m_FileLoadProgress;

        /// <summary>
        /// Name of the group shown before the current one; when it equals the new group's name,
        /// ShowParamGroup does not jump back to the first parameter.
        /// </summary>
        private string m_szOldGroupName = "";

        /// <summary>
        /// Display that receives every forwarded browser, key and language event. It is null until
        /// a group is first shown, which is why each forwarder checks it.
        /// </summary>
        private ParamDisplayBase m_ActiveParamDisplay;
        private NormalParamDisplay m_NormalParamDisplay;
        private RBitParamDisplay m_RBitParamDisplay;
        private AxesParamDisplay m_AxesParamDisplay;
        private PitchErrParamDisplay m_PitchErrParamDisplay;
        private VelGlitchParamDisplay m_VelGlitchParamDisplay;

        /// <summary>
        /// Count of code pages DoLoadPitchTableFile tries; it matches the three cases of its
        /// switch.
        /// </summary>
        private int m_nSupportedLangNum = 3;
        #endregion

        #region Constructor Function
        /// <summary>
        /// Runs before On_Init, so the browser and the five displays don't exist yet; only the
        /// progress panel, the group list and the action table are set up here, in that order.
        /// </summary>
        public Scr_Param()
        {
            CreateScreen();
            ConstructNormalParamArray();
            InitFenuActionDic();
        }
        #endregion

        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            if (m_ActiveParamDisplay != null) m_ActiveParamDisplay.Hide();
        }

        protected internal override void On_KeyDown(Object sender, KeyEventArgs e)
        {
            if (m_ActiveParamDisplay != null)
            {
                m_ActiveParamDisplay.OnKeyDown(e);

                if (e.Handled)
                {
                    return;
                }
            }
        }

        protected internal override void SetChildFocus()
        {
            if (m_ActiveParamDisplay != null) m_ActiveParamDisplay.Focus();
        }

        /// <summary>
        /// Any exception from ProcessDefault is caught and reduced to one fixed message box, so the
        /// action is dropped instead of propagating to the caller.
        /// </summary>
        protected internal override void ProcessAction(object sender, ActionEventArgs e)
        {
            try
            {
                ProcessDefault(e);
            }
            catch
            {
                ShowMessageBox.Show("Error: ScrParam => ProcessAction");
            }
            finally { }
        }
        protected override void On_Init()
        {
            // One browser serves all five displays; each display is constructed below with its own
            // layout file but with this same control.
            m_ocbSysParam = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbSysParam);
            m_ocbSysParam.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            this.m_ocbSysParam.Size = new System.Drawing.Size(this.Width, this.Height);
            this.m_ocbSysParam.Text = "OCB_SysParam";
            // These handlers forward browser events to whichever display is active at the time
            // they fire.
            m_ocbSysParam.OnFocusChanged += OCB_SysParam_OnFocusChanged;
            m_ocbSysParam.OnRequestEdit += OCB_SysParam_OnRequestEdit;
            m_ocbSysParam.OnEditorClose += OCB_SysParam_OnEditorClose;
            m_ocbSysParam.OnErrorMessage += OCB_SysParam_OnErrorMessage;
            m_ocbSysParam.OnHintChanged += OCB_SysParam_OnHintChanged;
            m_ocbSysParam.RefreshEnabled = false;
            m_ocbSysParam.BringToFront();

            m_NormalParamDisplay = new NormalParamDisplay(Paths.Res.RePath(@"Screen\Param\Brw_Param_Main.xml"),
                m_ocbSysParam);
            m_RBitParamDisplay = new RBitParamDisplay(Paths.Res.RePath(@"Screen\Param\Brw_Param_RBit.xml"),
                m_ocbSysParam);
            m_AxesParamDisplay = new AxesParamDisplay(Paths.Res.RePath(@"Screen\Param\Brw_Param_Axes.xml"),
                m_ocbSysParam);
            m_PitchErrParamDisplay = new PitchErrParamDisplay(Paths.Res.RePath(@"Screen\Param\Brw_Param_PitchError.xml"),
                m_ocbSysParam);
            m_VelGlitchParamDisplay = new VelGlitchParamDisplay(Paths.Res.RePath(@"Screen\Param\Brw_Param_VelGlitch.xml"),
                m_ocbSysParam);

            // Default help section; the group handlers overwrite it as groups change.
            this.m_szHelpSection = "Prm";
        }
        protected override void On_Show()
        {
            this.PutMainTitle("STR::MMI::Parameter::Title");
            if (m_ActiveParamDisplay != null)
            {
                // With an active display but no groups loaded, the display's group and schema are
                // cleared before it is shown.
                if (m_LtGroupParamArray.Count <= 0)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::NoParamGroup"), ResMap.Lookup("MMI::NoParamGroup"));
                    m_ActiveParamDisplay.ParamGroup = null;
                    m_ActiveParamDisplay.ParamSpec = null;
                }

                this.m_ActiveParamDisplay.Show();
            }
        }

        #region Private Method
        private void CreateScreen()
        {
            // The progress panel is a hidden child of this screen, sized through ReLayout;
            // Load_Rtl_File shows it and DoLoadPitchTableFile hides it.
            m_FileLoadProgress = new Pan_AcqProgress();
            m_FileLoadProgress.Parent = this;
            m_FileLoadProgress.Location = ReLayout.Point(200, 150);
            m_FileLoadProgress.Size = ReLayout.Size(400, 120);
            m_FileLoadProgress.BackColor = System.Drawing.Color.WhiteSmoke;
            m_FileLoadProgress.Visible = false;

            this.ScreenName = "Param";
            this.Text = "ScrParam";
            this.m_szHelpFile = this.ScreenName;
            // On a language change, the active display refills its data through
            // Param_DoLanguageChange.
            Machine.Param.DoLanguageChange += new Machine.Param.LanguageChange(Param_DoLanguageChange);

        }

        /// <summary>
        /// Walks the XML with a forward-only reader and builds one ParamFilter per Subject element,
        /// in file order. Error Compensation also gets a descriptor grid, and PLC R Bit is trimmed
        /// to its number range. Every group is added to the list, even one whose filter came out
        /// empty.
        /// </summary>
        private void ConstructNormalParamArray()
        {
            //read the group names for loop add to GroupParamArray
            System.Xml.XmlTextReader textReader = CallenoDES.XmlReader(m_szParamXmlPath);
            while (textReader.Read())
            {
                if ((textReader.NodeType == System.Xml.XmlNodeType.Element) && (textReader.Name == "Subject"))
                {
                    // From an element node this moves to its first attribute, so the group name is
                    // the value of whichever attribute comes first on Subject, whatever its name.
                    textReader.MoveToNextAttribute();
                    ParamFilter tmpGroup;
                    if (textReader.Value == "Error Compensation")
                    {
                        // Error Compensation is built with the last argument false, and its
                        // IndexArray2D holds one row per parameter with one schema index per axis.
                        tmpGroup = new ParamFilter(m_ps, m_szParamXmlPath, textReader.Value, false);
                        if (tmpGroup.IndexArray2D.Count > 0)
                        {
                            // Axis IDs here include hidden axes and are 1-based, hence the minus
                            // one below.
                            int nAxisNum = Machine.Axis.SupportAxesIDwithHide.Count;

                            ParamDescriptorZone Buffer = new ParamDescriptorZone(
                                    ParamEnum.EParamType.CNC,
                                    nAxisNum, tmpGroup.Paramsize);

                            for (int nParamIdx = 0; nParamIdx < tmpGroup.Paramsize; nParamIdx++)
                            {
                                for (int nAxisID = 0; nAxisID < nAxisNum; nAxisID++)
                                {
                                    int nAxis = Machine.Axis.SupportAxesIDwithHide[nAxisID] - 1;
                                    // A row shorter than the axis index ends that parameter's row:
                                    // with 3 entries and axis ID 4 (nAxis 3), the loop breaks and
                                    // the remaining axis cells for that parameter stay unloaded.
                                    if (nAxis >= tmpGroup.IndexArray2D[nParamIdx].Count)
                                    {
                                        break;
                                    }

                                    // Each cell is loaded with the parameter number as text plus
                                    // its schema entry, taken from the row's index for that axis.
                                    Buffer[nAxisID, nParamIdx].LoadParamInfo(
                                        m_ps[tmpGroup.IndexArray2D[nParamIdx][nAxis]].No.ToString(),
                                        m_ps[tmpGroup.IndexArray2D[nParamIdx][nAxis]]);
                                }
                            }

                            m_ParamInfo = Buffer;
                        }
                    }
                    else
                    {
                        tmpGroup = new ParamFilter(
                                m_ps, m_szParamXmlPath, textReader.Value, true);
                    }


                    if (textReader.Value == "PLC R Bit")
                    {
                        // The R Bit group is trimmed before it is added, so later lookups never
                        // see numbers outside its range.
                        RBitParamRangeCheck(tmpGroup);
                    }

                    m_LtGroupParamArray.Add(tmpGroup);
                }
            }
        }
        /// <summary>
        /// Removes, in place, every index whose parameter number is outside 3401 through 3420.
        /// After a RemoveAt, Index is stepped back so the entry that shifted into the slot is
        /// checked too: for numbers [3400, 3401, 3500], index 0 is removed, 3401 moves to slot 0
        /// and is kept, then 3500 at slot 1 is removed.
        /// </summary>
        private void RBitParamRangeCheck(ParamFilter RBitGroup)
        {
            for (int Index = 0; Index < RBitGroup.IndexArray.Count; Index++)
            {
                int nParamNo = m_ps[RBitGroup.IndexArray[Index]].No;
                if ((nParamNo < 3401) || (nParamNo > 3420))
                {
                    RBitGroup.IndexArray.RemoveAt(Index);
                    Index--;
                }
            }
        }

        private void InitFenuActionDic()
        {
            // Each action name the menus raise is mapped to its handler; the two exit actions
            // below share ExitFenuSpace.
            AddAction("ShowMenuParameter", new DoActionHandler(ShowMenuParameter));
            AddAction("DoShowEndUser", new DoActionHandler(DoShowEndUser));
            AddAction("DoShowService", new DoActionHandler(DoShowService));
            AddAction("DoShowMaker", new DoActionHandler(DoShowMaker));
            AddAction("DoShowErrorCompensation", new DoActionHandler(DoShowErrorCompensation));
            AddAction("DoShowPitchTable", new DoActionHandler(DoShowPitchTable));
            AddAction("DoGoToHome", new DoActionHandler(DoGoToHome));
            AddAction("DoShowPrev10Point", new DoActionHandler(DoShowPrev10Point));
            AddAction("DoShowNext10Point", new DoActionHandler(DoShowNext10Point));
            AddAction("DoLoadPitchTableFile", new DoActionHandler(DoLoadPitchTableFile));
            AddAction("DoShowVelGlitchCompTable", new DoActionHandler(DoShowVelGlitchCompTable));
            AddAction("DoGotoParameter", new DoActionHandler(DoGotoParameter));
            AddAction("DoFiveAxis", new DoActionHandler(DoFiveAxis));
            AddAction("DoShowElectronic", new DoActionHandler(DoShowElectronic));
            AddAction("DoExitConnectRemoteServer", new DoActionHandler(this.ExitFenuSpace));
            AddAction("DoExitConnectKernelServer", new DoActionHandler(this.ExitFenuSpace));
            AddAction("DoShowPLCRbit", new DoActionHandler(DoShowPLCRbit));

        }

        private void ProcessDefault(ActionEventArgs e)
        {
            // The prefix test ignores case, but the rest keeps its case, and GetParamGroup
            // compares names exactly: "CustomParam_Maker" selects the group named "Maker", not
            // "MAKER".
            if (e.Action.ToUpper().StartsWith("CUSTOMPARAM_"))
            {
                String ParamGroupName = e.Action.Substring("CUSTOMPARAM_".Length);
                // The browser is brought to the front before the group is shown.
                m_ocbSysParam.BringToFront();
                this.ShowParamGroup(GetParamGroup(ParamGroupName));
            }
        }

        #region Handling function of screen
        private void ShowMenuParameter(object sender, EventArgs e)
        {
            // Opens the first group in XML order, so it needs at least one group loaded.
            this.RaiseSwitchScreen();

            // Cleared so the first group opens at its first parameter. When a group was shown
            // before, ShowParamGroup replaces this with that group's name.
            m_szOldGroupName = "";
            String szFirstGroupName = m_LtGroupParamArray[0].GroupName;
            this.ShowParamGroup(this.GetParamGroup(szFirstGroupName));
            // The help section follows the first group's name, with "Prm" for any group without
            // its own section.
            switch (szFirstGroupName)
            {
                case "Pitch Error":
                    this.m_szHelpSection = "Pitch";
                    break;
                case "Calleno":
                    this.m_szHelpSection = "Elect";
                    break;
                default:
                    this.m_szHelpSection = "Prm";
                    break;
            }
        }

        private void DoShowEndUser(object sender, EventArgs e)
        {
            this.RaiseSwitchScreen();
            this.ShowParamGroup(this.GetParamGroup("End User"));
            this.m_szHelpSection = "EndUser";
        }
        /// <summary>
        /// Unlike DoShowEndUser, this handler and the next few don't raise a screen switch first.
        /// </summary>
        private void DoShowService(object sender, EventArgs e)
        {
            this.ShowParamGroup(this.GetParamGroup("Service"));
            this.m_szHelpSection = "Service";
        }

        private void DoShowMaker(object sender, EventArgs e)
        {
            this.ShowParamGroup(this.GetParamGroup("Maker"));
            this.m_szHelpSection = "Maker";
        }
        private void DoShowErrorCompensation(object sender, EventArgs e)
        {
            this.ShowParamGroup(this.GetParamGroup("Error Compensation"));
            this.m_szHelpSection = "ErrCompen";
        }
        /// <summary>
        /// If the pitch display ends up holding a group, it returns to the axis home; otherwise the
        /// menu goes back to "Parameter".
        /// </summary>
        private void DoShowPitchTable(object sender, EventArgs e)
        {
            this.ShowParamGroup(this.GetParamGroup("Pitch Error"));

            if (m_PitchErrParamDisplay.ParamGroup != null)
            {
                m_PitchErrParamDisplay.GoToAxisHome();
            }
            else
            {
                this.RaiseChangeFenu("Parameter");
            }
            this.m_szHelpSection = "Pitch";
        }
        
        /// <summary>
        /// These three pitch-table handlers act on the pitch display whether or not it is active;
        /// the null check only matters before On_Init.
        /// </summary>
        private void DoGoToHome(object sender, EventArgs e)
        {
            if (this.m_PitchErrParamDisplay != null)
            {
                m_PitchErrParamDisplay.GoToAxisHome();
            }
        }
        private void DoShowPrev10Point(object sender, EventArgs e)
        {
            if (this.m_PitchErrParamDisplay != null)
            {
                m_PitchErrParamDisplay.ShowPrev10Point();
            }
        }
        private void DoShowNext10Point(object sender, EventArgs e)
        {
            if (this.m_PitchErrParamDisplay != null)
            {
                m_PitchErrParamDisplay.ShowNext10Point();
            }
        }
        /// <summary>
        /// Bypasses ShowParamGroup, so m_ParamGroup, the display's group and its schema stay as
        /// they were; the display is reused as is.
        /// </summary>
        private void DoShowVelGlitchCompTable(object sender, EventArgs e)
        {
            this.m_ActiveParamDisplay = this.m_VelGlitchParamDisplay;
            this.m_ActiveParamDisplay.Show();

            this.m_szHelpSection = "VelGlitchComp";
            this.RaiseChangeFenu("VelGlitchComp");
        }
        private void DoLoadPitchTableFile(object sender, EventArgs e)
        {
            // Lets the user pick an RTL file from the parameter external device; only an OK result
            // goes on to loading.
            DialogResult diaResult = FileDialogBox.ShowOpen(
                ResMap.Lookup("Fenu::Parameter::ShowPitchTable::LoadFile"),
                MMIApi.GetParamExternalDevice(), "*.RTL");

            if (diaResult == DialogResult.OK)
            {
                // The full path is the chosen directory plus a backslash plus the file name.
                string szFileName = FileDialogBox.SelectedDirPath + @"\" + FileDialogBox.SelectedFileName;

                if (!System.IO.File.Exists(szFileName))
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Msg_FileNotFound"),
                        ResMap.Lookup("Fenu::Parameter::ShowPitchTable::LoadFile"));
                    // A missing file returns the menu one level up and focuses the browser before
                    // leaving.
                    RaiseChangeFenu("..");

                    m_ocbSysParam.SetFocusFirst();
                    return;
                }

                bool bReadSuccess = false;
                // try each supported language's code page, starting with the system default
                for (int i = 0; i < m_nSupportedLangNum; i++)
                {
                    switch (i)
                    {
                        case 0:
                            // Code page 0 is tried first. Each call rereads the whole file, and
                            // the loop stops at the first call that returns true.
                            bReadSuccess = Load_Rtl_File(szFileName, 0);
                            break;
                        case 1:
                            bReadSuccess = Load_Rtl_File(szFileName, 950);
                            break;
                        case 2:
                            bReadSuccess = Load_Rtl_File(szFileName, 936);
                            break;
                        default:
                            break;
                    }

                    if (bReadSuccess) break;
                }


                // The error is shown once, only after every code page has failed.
                if (!bReadSuccess)
                {
                    ShowMessageBox.Show(
                        ResMap.Lookup("MMI::Parameter::LoadPitchFileError"),
                        ResMap.Lookup("Fenu::Parameter::ShowPitchTable::LoadFile"));
                }

                // Load_Rtl_File leaves the progress panel visible whether it succeeds or fails, so
                // it is hidden here in both cases.
                m_FileLoadProgress.Visible = false;
                m_FileLoadProgress.SendToBack();
            }

            m_ocbSysParam.SetFocusFirst();
        }
        /// <summary>
        /// Asks for a parameter number and shows the first group in list order that contains it,
        /// scrolled to that parameter.
        /// </summary>
        private void DoGotoParameter(object sender, EventArgs e)
        {
            if (InputBox.Show(
                ResMap.Lookup("MMI::Parameter::InputNo."),
                ResMap.Lookup("MMI::Parameter::Title"), "") == DialogResult.OK)
            {
                if (InputBox.InputValue != null && InputBox.InputValue.Length > 0)
                {
                    int nParamNo;
                    // 0 means not found, 1 means jumped and -1 means an exception was thrown; any
                    // value but 1 shows the "does not exist" message.
                    int nIsJump = 0;

                    try
                    {
                        // Text that doesn't parse throws, which the catch turns into -1.
                        nParamNo = Num.IntParse(InputBox.InputValue);

                        for (int i = 0, Count = m_LtGroupParamArray.Count; i < Count; i++)
                        {
                            if (m_LtGroupParamArray[i].isParamExist(nParamNo))
                            {
                                this.ScrollToParam(m_LtGroupParamArray[i], nParamNo);
                                nIsJump = 1;
                                m_ParamGroup = m_LtGroupParamArray[i];
                                break;
                            }
                        }
                    }
                    catch { nIsJump = -1; }


                    if (nIsJump != 1)
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Parameter::No.NotExist"));
                    }
                }
            }

            // The browser gets focus back on every path, including a cancelled input box.
            m_ocbSysParam.Focus();
        }
        private void DoFiveAxis(object sender, EventArgs e)
        {
            this.ShowParamGroup(this.GetParamGroup("FiveAxis"));
            this.m_szHelpSection = "FiveAx";
        }
        private void DoShowElectronic(object sender, EventArgs e)
        {
            this.ShowParamGroup(this.GetParamGroup("Calleno"));
            this.m_szHelpSection = "Elect";
        }
        private void ExitFenuSpace(object sender, System.EventArgs e)
        {
            // Both exit actions switch the screen only when the old MMI is in use; otherwise they
            // do nothing.
            if (!Machine.isNewMMI)
            {
                this.RaiseSwitchScreen();
            }
        }
        private void DoShowPLCRbit(object sender, System.EventArgs e)
        {
            this.RaiseSwitchScreen();
            this.ShowParamGroup(this.GetParamGroup("PLC R Bit"));

            // Unlike the other group handlers, this one leaves m_szHelpSection unchanged.
            m_ocbSysParam.Focus();
        }
        #endregion

        #region Events
        private void OCB_SysParam_OnFocusChanged(Object sender, OCBrowser.BrowserEventArgs e)
        {
            if (m_ActiveParamDisplay != null)
            {
                m_ActiveParamDisplay.OnFocusChanged(e);
            }
        }

        /// <summary>
        /// Handles an edit request in three steps: an authority check, a value write for displays
        /// that carry a ParamInfo grid, then input for the PLC R Bit group. Setting bHandled marks
        /// the request as handled.
        /// </summary>
        private void OCB_SysParam_OnRequestEdit(Object sender, OCBrowser.RequestEditEventArgs e)
        {
            if (m_ActiveParamDisplay == null)
            {
                return;
            }

            // check authority
            if (m_ActiveParamDisplay.ParamGroup != null)
            {
                // The combined "All" group has no single owner, so authority is checked against
                // the group that really holds the focused parameter; any other group asks its
                // display.
                if (m_ActiveParamDisplay.ParamGroup.GroupName == "All")
                {
                    if (!this.FindAndCheckEditAuthority())
                    {
                        // The input line is read and its value discarded before refusing.
                        this.RaiseReadInputLine();
                        e.bHandled = true;
                        return;
                    }
                }
                else if (!m_ActiveParamDisplay.OnRequestEdit())
                {
                    this.RaiseReadInputLine();
                    e.bHandled = true;
                    return;
                }
            }

            // write param value back
            if (m_ActiveParamDisplay.ParamInfo != null)
            {
                // Only a display with a ParamInfo grid takes this path; the axes display gets one
                // in ShowParamGroup. The text goes into the focused component's Value, and that
                // stored value is passed to SetCurrentParam. Empty input changes nothing but still
                // marks the request handled.
                m_szInputLineValue = RaiseReadInputLine();
                if (m_szInputLineValue.Length > 0)
                {
                    m_ocbSysParam.ComponentProperty[e.ComponentName + ".Value"] = m_szInputLineValue;
                    m_ActiveParamDisplay.SetCurrentParam(m_ocbSysParam.ComponentProperty[e.ComponentName + ".Value"]);
                }
                e.bHandled = true;
            }

            // write PLC R Bit
            if (m_ActiveParamDisplay.ParamGroup != null
                && m_ActiveParamDisplay.ParamGroup.GroupName == "PLC R Bit")
            {
                // This check comes after the ParamInfo branch; the input line is read again here
                // and handed to the R Bit display.
                m_szInputLineValue = RaiseReadInputLine();
                m_ActiveParamDisplay.ReadInputLine(m_szInputLineValue);
            }
        }

        private void OCB_SysParam_OnEditorClose(Object sender, OCBrowser.EditorCloseEventArgs e)
        {
            if (m_ActiveParamDisplay != null)
            {
                m_ActiveParamDisplay.OnEditorClose();
            }
        }
        private void OCB_SysParam_OnErrorMessage(Object sender, OCBrowser.ErrorMessageEventArgs e)
        {
            // Focus returns to the browser after the message box.
            OnErrorMessage(e);
            m_ocbSysParam.Focus();
        }
        private void OCB_SysParam_OnHintChanged(Object sender, OCBrowser.HintChangedEventArgs e)
        {
            if (m_ActiveParamDisplay != null)
            {
                // The hint text comes from the active display and is raised with no sender.
                this.RaisePutHint(null, new ScreenBase.HintEventArgs(m_ActiveParamDisplay.OnHintChanged()));
            }
        }

        private void OnErrorMessage(OCBrowser.ErrorMessageEventArgs e)
        {
            // The event is marked handled, and its error message ID is shown under the browser's
            // warning title.
            e.bHandled = true;
            ShowMessageBox.Show(e.ErrorMessageID, ResMap.Lookup("OCBrowser::WarningMsgBoxTitle"));
        }
        private void Param_DoLanguageChange()
        {
            if (m_ActiveParamDisplay != null)
            {
                // Refills only the active display; the other displays are left as they are.
                m_ActiveParamDisplay.FillData();
            }
        }
        #endregion

        private void ScrollToParam(ParamFilter Group, int nParamNo)
        {
            // The group is shown before the jump, so the jump runs on the display that
            // ShowParamGroup chose for it.
            this.ShowParamGroup(Group);

            if (m_ActiveParamDisplay != null)
            {
                m_ActiveParamDisplay.JumpToParamNo(nParamNo);
            }
        }
        /// <summary>
        /// Linear search by exact, case-sensitive name that returns the first match. When no group
        /// matches, it shows a message naming the group and returns null, and ShowParamGroup then
        /// falls back to the normal display.
        /// </summary>
        private ParamFilter GetParamGroup(string szGroupName)
        {
            for (int i = 0; i < this.m_LtGroupParamArray.Count; i++)
            {
                ParamFilter filter = this.m_LtGroupParamArray[i];
                if (filter.GroupName == szGroupName)
                {
                    return filter;
                }
            }

            //default group
            ShowMessageBox.Show(szGroupName + " " + ResMap.Lookup("MMI::Parameter::NoParamGroup"),
                ResMap.Lookup("MMI::Parameter::NoParamGroup"));
            return null;
        }
        /// <summary>
        /// Chooses the display by group name: PLC R Bit, Error Compensation and Pitch Error have
        /// their own displays, and every other name uses the normal one. It also records the
        /// previous group for the jump decision.
        /// </summary>
        private void ShowParamGroup(ParamFilter paramGroup)
        {
            if (paramGroup == null)
            {
                // A null group shows the normal display without setting its group or schema, so it
                // keeps whatever it held before.
                m_ActiveParamDisplay = m_NormalParamDisplay;
                m_ActiveParamDisplay.Show();
                return;
            }

            // A filter whose bParamGroupExist is false changes nothing: no display switch, no show
            // and no record of a previous group.
            if (paramGroup.bParamGroupExist)
            {
                if (m_ParamGroup != null)
                {
                    m_szOldGroupName = m_ParamGroup.GroupName;
                }

                m_ParamGroup = paramGroup;

                switch (paramGroup.GroupName)
                {
                    case "PLC R Bit":
                        m_ActiveParamDisplay = m_RBitParamDisplay;
                        break;
                    case "Error Compensation":
                        m_ActiveParamDisplay = m_AxesParamDisplay;

                        // The axes display renders from the grid built in
                        // ConstructNormalParamArray, which can be null when that group had no
                        // rows.
                        m_ActiveParamDisplay.ParamInfo = m_ParamInfo;

                        RaiseChangeFenu("ErrorCompensation");
                        break;
                    case "Pitch Error":
                        m_ActiveParamDisplay = m_PitchErrParamDisplay;

                        RaiseChangeFenu("PitchTable");
                        break;
                    default:
                        m_ActiveParamDisplay = m_NormalParamDisplay;
                        break;
                }

                // Group and schema are set every time, just before Show.
                m_ActiveParamDisplay.ParamGroup = paramGroup;
                m_ActiveParamDisplay.ParamSpec = m_ps;
                m_ActiveParamDisplay.Show();

                // Re-showing the same group keeps the current position; only a real change of
                // group jumps to the first parameter.
                if (m_szOldGroupName != m_ParamGroup.GroupName)
                {
                    m_ActiveParamDisplay.JumpToFirstParam();
                }
            }
        }

        //lod rtl file to parameters
        private bool Load_Rtl_File(String szFileName, int nCodepage)
        {
            // Parses an RTL file with a state machine and writes per-axis pitch compensation into
            // controller parameters. It returns true only when every structural and count check
            // passes; any exception also gives false. The progress panel is shown here and left
            // visible for the caller to hide.
            m_FileLoadProgress.UpdateProgress(0);
            m_FileLoadProgress.Visible = true;
            m_FileLoadProgress.BringToFront();
            m_FileLoadProgress.Update();

            // Size of each error table; each axis owns a block of twice this many parameters,
            // which is why axis offsets below are nAxesID times 200.
            int NUM_OF_POINT = 100;

            int nTargetCount = 0; //targetcount
            int nRunCount = 0; //runcount
            int nAxesID = 0; //axesID
            int nCurrentBlock = 0; //current number of blocks
            int nFileIntegrity = 0; //record integrity status for rtlfiles
            double dTarget = 0; // distance between the first two targets
            double dProgressCount = 0.00; //progress counter
            double dProgressPara = 0.00; //progress parameter

            String lines;

            // States 1 to 8 expect, in order: FILE TYPE RTL, TARGET-COUNT, TARGETS, one line of
            // target positions, an AXIS line, RUN-COUNT, a RUN TARGET DATA header, then data
            // lines. State 9 ignores everything that follows.
            int nIterateStatus = 1; //statuss for iterating rtlfiles

            string[] seperateTokenized; // a tokenized block of code

            double[] dPitchErrIn = new double[NUM_OF_POINT];
            double[] dPitchErrOut = new double[NUM_OF_POINT];

            System.IO.StreamReader file = null;

            try
            {
                file = new System.IO.StreamReader(szFileName, System.Text.Encoding.GetEncoding(nCodepage));

                while ((lines = file.ReadLine()) != null)
                {
                    // SeparateString always returns at least three entries, so indexes 1 and 2 are
                    // safe to read; a blank line has a null first word and is skipped.
                    seperateTokenized = SeparateString(lines);

                    if(seperateTokenized[0] != null )
                    {
                        switch (nIterateStatus)
                        {
                            case 1: //iterating status when there's no error at first block
                                // Lines before the header are skipped; the header words must come
                                // in this exact order and case.
                                if (!(seperateTokenized[0] == "FILE") || !(seperateTokenized[1] == "TYPE") || !(seperateTokenized[2] == "RTL"))
                                    continue;

                                nFileIntegrity = 1;
                                nIterateStatus = 2;
                                break;
                            case 2: //iterating status when we find "target_count"
                                if (!(seperateTokenized[0] == "TARGET-COUNT"))
                                    continue;

                                // check if previous block missing
                                if (nFileIntegrity != 1)    
                                    goto ERROR_RETURN;

                                // check if current block works correctly
                                if (Num.isNonNegativeInt(seperateTokenized[1]))
                                {
                                    nTargetCount = Num.IntParse(seperateTokenized[1]); //translate current code into target region's number
                                }
                                else
                                    goto ERROR_RETURN;

                                nFileIntegrity = 2;
                                nIterateStatus = 3;
                                break;
                            case 3: // iterting status when we find "targets" block
                                if (!(seperateTokenized[0] == "TARGETS"))
                                    continue;

                                // check if previous block missing
                                if (nFileIntegrity != 2)
                                    goto ERROR_RETURN;

                                nFileIntegrity = 3;
                                nIterateStatus = 4;
                                break;
                            case 4: //iterating status when we find target region
                                // The first line after TARGETS must hold two numbers, and dTarget
                                // is their difference: "0 10" gives 10 and "100 90" gives -10. Its
                                // sign picks the write order at the end, and lines after it are
                                // skipped until an AXIS line.
                                if (!(Num.isNumber(seperateTokenized[0]) && Num.isNumber(seperateTokenized[1])))
                                    goto ERROR_RETURN;

                                // check if previous block missing
                                if (nFileIntegrity != 3)
                                    goto ERROR_RETURN;
                                dTarget = System.Convert.ToDouble(seperateTokenized[1]) - System.Convert.ToDouble(seperateTokenized[0]);

                                nFileIntegrity = 4;
                                nIterateStatus = 5;
                                break;
                            case 5: //iterating status when we find axes section, this is used to set "machine parameter for each axes"

                                // The section word may be written in English or in either of the
                                // two spellings isMatchString accepts.
                                if (!isMatchString(seperateTokenized[0], @"AXIS"))
                                    continue;

                                // check if previous block missing
                                if (nFileIntegrity != 4)
                                    goto ERROR_RETURN;

                                // The axis is looked up by name here; a negative ID is rejected
                                // only after the whole file has been read.
                                nAxesID = Machine.Axis.GetID(seperateTokenized[1]);

                                nFileIntegrity = 5;
                                nIterateStatus = 6;
                                break;
                            case 6: //iterating status when we find "run counts" block
                                if (!(seperateTokenized[0] == "RUN-COUNT"))
                                    continue;

                                // check if previous block missing
                                if (nFileIntegrity != 5)
                                    goto ERROR_RETURN;

                                // check if current block works correctly
                                if (Num.isNonNegativeInt(seperateTokenized[1]))
                                {
                                    nRunCount = Num.IntParse(seperateTokenized[1]);
                                }
                                else
                                    goto ERROR_RETURN;

                                nFileIntegrity = 6;
                                nIterateStatus = 7;
                                break;
                            case 7: //iterating status when we find inpuct and output section
                                if (!(seperateTokenized[0] == "RUN") || !(seperateTokenized[1] == "TARGET") || !(seperateTokenized[2] == "DATA"))
                                    continue;

                                // check if previous block missing
                                if (nFileIntegrity != 6)
                                    goto ERROR_RETURN;

                                nFileIntegrity = 7;
                                nIterateStatus = 8;
                                break;
                            case 8: //iterating status for data input, updating values and perform caculations
                                
                                // A data line is run number, 1-based target index, then error. Odd
                                // runs add into the input table and even runs into the output
                                // table, both negated: "1 3 0.004" subtracts 0.004 from
                                // dPitchErrIn[2]. An index outside 1 to 100 throws and ends the
                                // load with false.
                                if (Num.isNonNegativeInt(seperateTokenized[0]) && Num.isNonNegativeInt(seperateTokenized[1])
                                                                               && Num.isNumber(seperateTokenized[2]))
                                {
                                    if ((Num.IntParse(seperateTokenized[0]) % 2) == 1) //see whether run number is odd (means its just used for pitchtable)
                                    {
                                        dPitchErrIn[Num.IntParse(seperateTokenized[1]) - 1] += (-1) * System.Convert.ToDouble(seperateTokenized[2]);  //pitch error
                                    }
                                    else
                                    {
                                        dPitchErrOut[Num.IntParse(seperateTokenized[1]) - 1] += (-1) * System.Convert.ToDouble(seperateTokenized[2]);
                                    }

                                    nCurrentBlock++;
                                    nFileIntegrity = 8;
                                }
                                else
                                {
                                    // The first non-data line closes the data section, but only if
                                    // at least one data line came before it.
                                    if (nFileIntegrity != 8)
                                        goto ERROR_RETURN;

                                    //we'll do nothing when we iterate to done, after file closed, we'll just jump out the loop
                                    nFileIntegrity = 9999;
                                    // State 9 falls into the default case, so the rest of the file
                                    // is read but ignored.
                                    nIterateStatus = 9;

                                }
                            
                                break;
                            default:
                                break;
                        } // close of switch case
                    }

                } // close of while loop when iterating lines
                file.Close();

                //after file closed, into here to check the integrity
                if (nFileIntegrity != 9999)
                    goto ERROR_RETURN;
                if ((nTargetCount > 99) || (nTargetCount * nRunCount != nCurrentBlock))
                    goto ERROR_RETURN;
                if (nAxesID < 0)
                    goto ERROR_RETURN;
                if (nRunCount <= 0)
                    goto ERROR_RETURN;

                // Progress divisor: the scaling loop, the clearing loop and the write loop take
                // 100 + 200 + (nTargetCount + 1) steps. With 40 targets, dProgressPara is 3.4 and
                // 341 steps end at about 100.
                dProgressPara = NUM_OF_POINT + 200 + nTargetCount; 
                dProgressPara /= 100;
                
                //set fast forward and backword compensation to param
                if (dTarget > 0)
                {
                    // The absolute target spacing times 1000 is written in both branches: a
                    // spacing of 10 or -10 both give 10000.
                    Cnc.Param[1321 + nAxesID] = System.Convert.ToInt32(dTarget * 1000);
                }
                else
                {
                    Cnc.Param[1321 + nAxesID] = System.Convert.ToInt32(dTarget * (-1000));
                }
                // Fewer than 50 targets writes 50; otherwise the direction decides between 1 and
                // 100.
                if (nTargetCount < 50)
                {
                    Cnc.Param[1341 + nAxesID] = 50;
                }
                else
                {
                    if (dTarget > 0)
                    {
                        Cnc.Param[1341 + nAxesID] = 1;
                    }
                    else
                    {
                        Cnc.Param[1341 + nAxesID] = 100;
                    }
                }

                // Each table holds the sum of nRunCount/2 runs, so dividing by nRunCount/2
                // averages it, and precision 1 and 3 also scale by 10 one way or the other. With 4
                // runs summing to -0.006, precision 2 gives -0.003, precision 1 gives -0.03 and
                // precision 3 gives -0.0003. Any other precision leaves the sums and the progress
                // count as they are.
                switch (Machine.Param.CtrlPrecision)
                {
                    case 1:
                        for (int i = 0; i < NUM_OF_POINT; i++)
                        {
                            dPitchErrIn[i] /= (nRunCount / 2.0 / 10.0);
                            dPitchErrOut[i] /= (nRunCount / 2.0 / 10.0);

                            m_FileLoadProgress.UpdateProgress(System.Convert.ToInt32(dProgressCount / dProgressPara)); //show progress
                            dProgressCount++;
                            m_FileLoadProgress.Update();
                        }
                        break;
                    case 2:
                        for (int i = 0; i < NUM_OF_POINT; i++)
                        {
                            dPitchErrIn[i] /= (nRunCount / 2.0);
                            dPitchErrOut[i] /= (nRunCount / 2.0);
                            m_FileLoadProgress.UpdateProgress(System.Convert.ToInt32(dProgressCount / dProgressPara));
                            dProgressCount++;
                            m_FileLoadProgress.Update();
                        }

                        break;
                    case 3:
                        for (int i = 0; i < NUM_OF_POINT; i++)
                        {
                            dPitchErrIn[i] /= ((nRunCount / 2.0) * 10.0);
                            dPitchErrOut[i] /= ((nRunCount / 2.0) * 10.0);
                            m_FileLoadProgress.UpdateProgress(System.Convert.ToInt32(dProgressCount / dProgressPara));
                            dProgressCount++;
                            m_FileLoadProgress.Update();
                        }

                        break;
                    default:
                        break;
                }

                // The write loop below runs to nTargetCount inclusive, so the last measured input
                // point is copied into the extra slot. With a target count of 0, this index is -1,
                // which throws and returns false.
                dPitchErrIn[nTargetCount] = dPitchErrIn[nTargetCount - 1];
                // The axis's whole 200-parameter block is zeroed before writing, so entries from
                // an earlier, longer table don't remain.
                for (int i = 0; i < 200; i++)
                {
                    Cnc.Param[8001 + (nAxesID * NUM_OF_POINT * 2) + i] = 0;
                    m_FileLoadProgress.UpdateProgress(System.Convert.ToInt32(dProgressCount / dProgressPara));
                    dProgressCount++;
                    m_FileLoadProgress.Update();
                }

                // Forward spacing writes ascending: with axis 0, 40 targets and a positive
                // spacing, input goes to parameters 8050 to 8090 and output to 8150 to 8190. With
                // 50 or more targets, the input table starts at 8001 instead.
                for (int i = 0; i <= nTargetCount; i++)
                {
                    if (dTarget > 0)
                    {
                        if (nTargetCount < 50)
                        {
                            Cnc.Param[8050 + (nAxesID * NUM_OF_POINT * 2) + i] = System.Convert.ToInt32(dPitchErrIn[i]);
                            Cnc.Param[8050 + (nAxesID * NUM_OF_POINT * 2) + 100 + i] = System.Convert.ToInt32(dPitchErrOut[i]);
                        }
                        else
                        {
                            Cnc.Param[8001 + (nAxesID * NUM_OF_POINT * 2) + i] = System.Convert.ToInt32(dPitchErrIn[i]);
                            Cnc.Param[8001 + (nAxesID * NUM_OF_POINT * 2) + 100 + i] = System.Convert.ToInt32(dPitchErrOut[i]);
                        }
                    }
                    else
                    {

                        // Reverse spacing writes the tables descending from the top of each half,
                        // so point 0 lands last in parameter order.
                        if (nTargetCount < 50)
                        {
                            Cnc.Param[8150 + (nAxesID * NUM_OF_POINT * 2) - i] = System.Convert.ToInt32(dPitchErrIn[i]);
                            Cnc.Param[8050 + (nAxesID * NUM_OF_POINT * 2) - i] = System.Convert.ToInt32(dPitchErrOut[i]);
                        }
                        else
                        {
                            Cnc.Param[8200 + (nAxesID * NUM_OF_POINT * 2) - i] = System.Convert.ToInt32(dPitchErrIn[i]);
                            Cnc.Param[8100 + (nAxesID * NUM_OF_POINT * 2) - i] = System.Convert.ToInt32(dPitchErrOut[i]);
                        }
                    }
                    m_FileLoadProgress.UpdateProgress(System.Convert.ToInt32(dProgressCount / dProgressPara));
                    dProgressCount++;
                    m_FileLoadProgress.Update();
                }

                // after passing all test and processing
                return true;
            }
            catch
            {
                // check if any exception thrown, return false and release file
                goto ERROR_RETURN;
            }
            finally
            {
                if (file != null)
                {
                    file.Close();
                }
            }

// A goto from inside the try passes through the finally block first, so the reader is closed
// before false is returned.
ERROR_RETURN:
            return false;
        }
        /// <summary>
        /// Splits an RTL line into its words at blanks, tabs, ':' and ','. The array holds at least
        /// three entries and missing words are null, so an empty line gives a null first word.
        /// </summary>
        private string[] SeparateString(string szLine)
        {
            // Runs of separators collapse because empty entries are removed, and a hyphen is not a
            // separator: "TARGET-COUNT: 40" gives "TARGET-COUNT", "40" and a null third entry.
            string[] szWords = szLine.Split(new char[] { ' ', '\t', ':', ',' }, StringSplitOptions.RemoveEmptyEntries);
            string[] szTokens = new string[Math.Max(3, szWords.Length)];
            szWords.CopyTo(szTokens, 0);
            return szTokens;
        }
        //input block code
        //The word we're lookinh for, match means text with target is the same
        private bool isMatchString(string szSource, string szTarget)
        {
            // Only "AXIS" is a known target; any other target returns false whatever the source
            // is.
            bool bIsMatched = false;
            switch (szTarget)
            {
                case "AXIS":
                    if ((szSource == "AXIS") || (szSource == "軸向") || (szSource == "轴"))
                    {
                        bIsMatched = true;
                    }
                    break;
                default:
                    break;
            }

            return bIsMatched;
        }

        #region find authority
        /// <summary>
        /// Finds which group owns the focused row's parameter and checks the edit right named after
        /// that group. The row number is read from the focus name's brackets: for "X.Y[5]", the
        /// text between '[' and the last character is "5". The parameter number then comes from
        /// that row's number label.
        /// </summary>
        private bool FindAndCheckEditAuthority()
        {
            string szGroupName = "";

            int nBracket = m_szFocusComponent.IndexOf("[");
            int nRow = Num.FastIntParse(
                m_szFocusComponent.Substring(
                nBracket + 1, m_szFocusComponent.Length - nBracket - 2));

            int nCurrentParaNo = Num.FastIntParse(
                m_ocbSysParam.ComponentProperty["ParamGrid.Lab_ParamNo["
                + nRow.ToString() + "].Caption"]);

            // The search starts at index 1, so the first group in the list is never taken as the
            // owner; when no group matches, the group name in the checked action stays empty.
            for (int i = 1; i < m_LtGroupParamArray.Count; i++)
            {
                if (m_LtGroupParamArray[i].isParamExist(nCurrentParaNo))
                {
                    szGroupName = m_LtGroupParamArray[i].GroupName;
                    break;
                }
            }

            return Authority.AuthoManager.CheckActionValid("Edit" + szGroupName + "Param");
        }
        #endregion

        #endregion
    }
}
