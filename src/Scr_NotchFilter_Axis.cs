/*
 * Runs the axis notch-filter tuning screen. The operator picks an axis, edits five servo
 * parameters, builds an identification NC program from a template, runs it, and views the gain and
 * phase graphs of the result. On_Init creates the browser page, both graphs, the program list box
 * and two timers, then hands them to a NotchFilterDisplay that shares m_Filter with this screen.
 * Fenu actions switch between the main page and the setting page. GenerateAxisNotchFilterCode must
 * run before RunAxisIdentify because it fills m_szNcCode, and one timer polls the identify result
 * while the other highlights the executing program line. m_nCurAxisID, m_isDataDirty and
 * m_szNcCode carry state between the handlers.
 */
namespace Calleno.MMICommon
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using Calleno.KrnlAPI;
    using Calleno.OpenCNC;
    using Calleno.OpenCNC.Forms;
    using static Calleno.OpenCNC.SerialServoEnum;
    using Calleno.MMICommon.ParamEnum;

    internal class Scr_NotchFilter_Axis : ScreenBase
    {
        private const int MAX_SETCOUNT = 3;

        /// <summary>
        /// Main page with the axis selector and graphs; it is loaded at init and again whenever
        /// ShowPreAxisNotchSetting returns from the setting page.
        /// </summary>
        private readonly string XML_PATH = Paths.Res.RePath(@"\Screen\NotchFilter_Axis\Brw_NotchFilter_main.xml");

        /// <summary>
        /// Setting page with the parameter inputs, unit list and motion range inputs, loaded by
        /// ShowNextAxisNotchSetting.
        /// </summary>
        private readonly string XML_SETTING_PATH = Paths.Res.RePath(@"\Screen\NotchFilter_Axis\Brw_NotchFilter_Axis.xml");

        /// <summary>
        /// The index of each key is its column in m_PDZone, and each key also forms a control name
        /// "Input_Param_" + key; m_ocb_OnValueChanged maps a control back to its column through
        /// this array.
        /// </summary>
        private readonly String[] m_szParamInfo= {
                                                     "Pn102",
                                                     "Pn100",
                                                     "Pn101",
                                                     "Pn308",
                                                     "Pn401",
                                                     };

        /// <summary>
        /// Once set to true it stays true, so the supported-axis check in DoShowAxisNotchFilter
        /// runs again only while it is false.
        /// </summary>
        private bool m_bNotchFilterSupport;

        /// <summary>
        /// Set by any browser change not handled by a specific branch of m_ocb_OnValueChanged. It
        /// is cleared on save, on an axis change and on return to the main page;
        /// ShowNextAxisNotchSetting asks before leaving while it is set.
        /// </summary>
        private bool m_isDataDirty;

        /// <summary>
        /// Toggled by SwitchAxisDataGraph to decide whether the next press shows or hides the phase
        /// graph.
        /// </summary>
        private bool m_isPhaseDataShow;

        /// <summary>
        /// True only when CreateParamDescriptor found driver info and loaded every row; otherwise
        /// ShowParamDescriptor shows disabled "-" inputs.
        /// </summary>
        private bool m_isPDFinished;

        /// <summary>
        /// Polls once a second after RunAxisIdentify until m_Filter reports that the identify has
        /// finished.
        /// </summary>
        private System.Windows.Forms.Timer m_tmrGetGainFinish;

        private OCBrowser m_ocbNfAxis;

        private OCGraph m_gain_graph;

        private OCGraph m_phase_graph;

        private NotchFilter m_Filter;

        private NotchFilterDisplay m_Display;

        private IServoInfo m_AxisServoInfo;

        /// <summary>
        /// Rows follow the order of Machine.Axis.SupportAxesID, not axis IDs; columns follow
        /// m_szParamInfo.
        /// </summary>
        private ParamDescriptorZone m_PDZone;

        /// <summary>
        /// One-based axis ID; the code subtracts 1 wherever an axis index is passed to Machine.Axis
        /// or LoadParamInfo.
        /// </summary>
        private int m_nCurAxisID = 1;

        /// <summary>
        /// Generated program lines joined with "\r\n". It is emptied on hide and by each
        /// regeneration, and RunAxisIdentify refuses to run while it is empty.
        /// </summary>
        private string m_szNcCode;

        /// <summary>
        /// Shows the generated program one line per item, in the same order as m_szNcCode, so an
        /// item index matches a program line.
        /// </summary>
        private System.Windows.Forms.ListBox m_ListBox;

        /// <summary>
        /// Every 100 ms, moves the list box selection to the block the CNC is executing.
        /// </summary>
        private System.Windows.Forms.Timer m_tmr_UpdateLineNo;

        /// <summary>
        /// Actions are registered before On_Init runs. m_Filter is created here so that On_Init can
        /// pass the same instance to NotchFilterDisplay.
        /// </summary>
        public Scr_NotchFilter_Axis()
        {
            this.CreateScreen();
            this.InitFenuActionDic();
            this.m_Filter = new NotchFilter(AxisType.Axis);
        }

        /// <summary>
        /// Order matters: the browser and both graphs must exist before NotchFilterDisplay is built
        /// from them, and m_nCurAxisID is then read from the display's axis selection.
        /// </summary>
        protected override void On_Init()
        {
            this.m_AxisServoInfo = Machine.SerialServo.GetServoInfo(AxisType.Axis);

            this.CreateParamDescriptor();

            this.m_tmrGetGainFinish = new System.Windows.Forms.Timer();
            this.m_tmrGetGainFinish.Interval = 1000;
            this.m_tmrGetGainFinish.Enabled = false;
            this.m_tmrGetGainFinish.Tick += new System.EventHandler(this.m_tmrGetGainFinish_Tick);

            this.m_ocbNfAxis = new OCBrowser();
            AddBrowserControlIntoScreen(this.m_ocbNfAxis);
            this.m_ocbNfAxis.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            this.m_ocbNfAxis.Size = new Size(this.Width, this.Height);
            this.m_ocbNfAxis.Text = "OCB_SysParam";
            this.m_ocbNfAxis.RefreshEnabled = false;
            this.m_ocbNfAxis.BringToFront();
            this.m_ocbNfAxis.LoadPage(this.XML_PATH, true);
            this.m_ocbNfAxis.OnValueChanged +=
                new OCBrowser.BrowserEventHandler(this.m_ocb_OnValueChanged);

            // The gain graph sits at the top and the phase graph below it at y=240; the phase
            // graph starts hidden until SwitchAxisDataGraph shows it.
            this.m_gain_graph = new OCGraph(800, 220);
            this.m_gain_graph.Size = Calleno.MMICommon.Tools.ReLayout.Size(800, 220);
            this.m_gain_graph.Location = Calleno.MMICommon.Tools.ReLayout.Point(2, 22);
            this.m_gain_graph.Visible = true;
            this.m_gain_graph.BackColor = Color.Black;
            this.m_gain_graph.GraphBackColor = Color.Black;
            this.m_gain_graph.GridLineColor = Color.White;
            this.m_gain_graph.XLabel = ResMap.Lookup("Brs::Resonance::Frequency");
            this.m_gain_graph.YLabel = ResMap.Lookup("Brs::Resonance::Gain");
            this.m_gain_graph.XLog10 = true;
            this.Controls.Add(this.m_gain_graph);
            this.m_gain_graph.BringToFront();

            this.m_phase_graph = new OCGraph(800, 220);
            this.m_phase_graph.Size = Calleno.MMICommon.Tools.ReLayout.Size(800, 220);
            this.m_phase_graph.Location = Calleno.MMICommon.Tools.ReLayout.Point(2, 240);
            this.m_phase_graph.Visible = true;
            this.m_phase_graph.BackColor = Color.Black;
            this.m_phase_graph.GraphBackColor = Color.Black;
            this.m_phase_graph.GridLineColor = Color.White;
            this.m_phase_graph.XLabel = ResMap.Lookup("Brs::Resonance::Frequency");
            this.m_phase_graph.YLabel = ResMap.Lookup("Brs::Resonance::Phase");
            this.m_phase_graph.XLog10 = true;
            this.Controls.Add(this.m_phase_graph);
            this.m_phase_graph.Hide();

            this.m_tmr_UpdateLineNo = new System.Windows.Forms.Timer();
            this.m_tmr_UpdateLineNo.Interval = 100;
            this.m_tmr_UpdateLineNo.Enabled = false;
            this.m_tmr_UpdateLineNo.Tick += new EventHandler(this.m_tmr_UPdateListBox_Tick);

            this.m_ListBox = new ListBox();
            this.m_ListBox.Size = Calleno.MMICommon.Tools.ReLayout.Size(255, 210);
            this.m_ListBox.Location = Calleno.MMICommon.Tools.ReLayout.Point(530, 250);
            this.m_ListBox.ForeColor = Color.FromArgb(51, 204, 102);
            this.m_ListBox.BackColor = Color.Black;
            this.m_ListBox.Font = new Font(
                MMIConfig.ProgFontType,
                12 * (float)MMIConfig.ScreenStretch,
                FontStyle.Regular);

            // The list box is added to the browser's own controls, so its location is relative to
            // the browser; it stays hidden until SetNcCodeByName fills it.
            this.m_ocbNfAxis.Controls.Add(this.m_ListBox);

            NotchFilterDisplayUnits disp;
            disp = new NotchFilterDisplayUnits();
            disp.OCB = this.m_ocbNfAxis;
            disp.GainGraph = this.m_gain_graph;
            disp.PhaseGraph = this.m_phase_graph;

            this.m_Display = new NotchFilterDisplay(AxisType.Axis, disp, this.m_Filter);

            this.m_nCurAxisID = this.m_Display.SelectedAxisID;

            // Fills the axis selector on the main page loaded above; ShowPreAxisNotchSetting
            // repeats this after each reload.
            this.m_Display.FillAxisListInput();
        }

        protected override void On_Show()
        {
            this.PutMainTitle("STR::Fenu:AdjustTuningMenu:NotchFilter");
            this.m_ocbNfAxis.BringToFront();
            this.m_ocbNfAxis.RefreshEnabled = true;
            // The gain graph is raised after the browser so that it stays visible above the page.
            this.m_gain_graph.BringToFront();
        }

        /// <summary>
        /// Clearing m_szNcCode here means that after the screen is shown again, RunAxisIdentify
        /// refuses to run until the code is generated again.
        /// </summary>
        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            this.m_gain_graph.Clear();
            this.m_phase_graph.Clear();
            this.m_ListBox.Items.Clear();
            this.m_szNcCode = "";
            this.m_ocbNfAxis.RefreshEnabled = false;

            this.m_tmr_UpdateLineNo.Enabled = false;
        }

        protected internal override void SetChildFocus()
        {
            this.m_ocbNfAxis.Focus();
        }

        private void CreateScreen()
        {
            this.ScreenName = "NotchFilter_Axis";
            this.Text = "NotchFilter_Axis";
            this.m_szHelpFile = this.ScreenName;
        }

        private void InitFenuActionDic()
        {
            // Handlers are registered under names used as fenu action keys; the two button names
            // disabled and enabled later ("SaveAxisNotchFilterData", "RunAxisIdentify") match
            // names registered here.
            this.AddAction("DoShowAxisNotchFilter", this.DoShowAxisNotchFilter);
            this.AddAction("SaveAxisNotchFilterData", this.SaveAxisNotchFilterData);
            this.AddAction(
                "ShowNextAxisNotchSetting",
                this.ShowNextAxisNotchSetting);
            this.AddAction(
                "ShowPreAxisNotchSetting",
                this.ShowPreAxisNotchSetting);
            this.AddAction(
                "GenerateAxisNotchFilterCode",
                this.GenerateAxisNotchFilterCode);
            this.AddAction("RunAxisIdentify", this.RunAxisIdentify);
            this.AddAction(
                "SwitchAxisDataGraph",
                this.SwitchAxisDataGraph);
            this.AddAction(
                 "DoAbortAxisIdentify",
                 this.DoAbortAxisIdentify);
        }

        /// <summary>
        /// Checks support only while the cached flag is false: with an empty SupportAxisIdList it
        /// shows a message and stays on the current screen. Otherwise it switches to this screen
        /// and its fenu, then shows the axis coupling alert every time.
        /// </summary>
        private void DoShowAxisNotchFilter(object sender, EventArgs e)
        {
            if (!this.m_bNotchFilterSupport)
            {
                this.m_bNotchFilterSupport = this.m_Filter.SupportAxisIdList.Count > 0;
                if (!this.m_bNotchFilterSupport)
                {
                    ShowMessageBox.Show(
                        ResMap.Lookup("MMI::Resonance::NoAxisSurpport"));
                    return;
                }
            }
            this.RaiseSwitchScreen();
            this.RaiseChangeFenu("NotchFilter_Axis");

            ShowMessageBox.Show(
                    ResMap.Lookup("MMI::Resonance::AxisCoupleAlert"));
        }

        /// <summary>
        /// With unsaved changes, Yes saves the current axis and continues, while No cancels the
        /// switch. The setting page is then loaded and its parameter, unit and axis name controls
        /// are filled.
        /// </summary>
        private void ShowNextAxisNotchSetting(object sender, EventArgs e)
        {
            if (this.m_isDataDirty)
            {
                DialogResult result =
                    ShowMessageBox.Show(
                    ResMap.Lookup("MMI::Resonance::DataDirty"),
                    "",
                    Frm_MMIMessageBox.InputButton.YesNo);
                if (result == DialogResult.Yes)
                {
                    this.m_Display.SaveNotchFilterData(this.m_nCurAxisID);
                }
                else
                {
                    return;
                }
            }

            // Loading the page replaces its components, so every SetComponentProperty call for the
            // setting page must come after this line.
            this.m_ocbNfAxis.LoadPage(this.XML_SETTING_PATH, true);

            this.ShowParamDescriptor();
            this.m_Display.SetComponentProperty(
                "ListInp_Setting_Unit",
                "ListItems",
                this.CreateUnitListItem());
            // Substring(1) drops the first character of the unit NC code, in the same way as the
            // values built by CreateUnitListItem, so that the selection matches a list item.
            this.m_Display.SetComponentProperty(
                "ListInp_Setting_Unit",
                "Value",
                Machine.UnitMode.GetNcCode(Machine.UnitMode.SystemUnitMode).Substring(1));

            // Resets the speed range, speed and stop values to the defaults for the system unit
            // each time the page is opened.
            this.UpdateInputUnitDisplay(Machine.UnitMode.SystemUnitMode);

            this.RaiseChangeFenu("NotchFilter_Axis_Next");
            this.m_Display.SetComponentProperty(
                "Label_Axis_Name",
                "Caption",
                Machine.Axis.GetName(this.m_nCurAxisID - 1));
        }

        /// <summary>
        /// Reloads the main page and reselects the current axis. The dirty flag is cleared without
        /// saving, so unsaved edits from the setting page are not kept.
        /// </summary>
        private void ShowPreAxisNotchSetting(object sender, EventArgs e)
        {
            this.m_ListBox.Visible = false;
            this.m_ocbNfAxis.LoadPage(this.XML_PATH, true);
            this.m_ocbNfAxis.BringToFront();
            this.m_Display.FillAxisListInput();

            this.m_Display.SetComponentProperty(
                "ListInp_Axis",
                "Value",
                this.m_nCurAxisID.ToString());

            this.m_Display.UpdateFilter(this.m_nCurAxisID);

            this.m_isDataDirty = false;
            this.m_gain_graph.BringToFront();
            this.RaiseChangeFenu("NotchFilter_Axis");
        }

        private void GenerateAxisNotchFilterCode(object sender, EventArgs e)
        {
            this.SetNcCodeByName("NotchFilter_Axis");
        }

        /// <summary>
        /// Needs code from GenerateAxisNotchFilterCode and an OK confirmation. Save and Run stay
        /// disabled until m_tmrGetGainFinish_Tick sees the identify finished or DoAbortAxisIdentify
        /// is confirmed. The identify is started on the filter before the blocks are sent to the
        /// CNC.
        /// </summary>
        private void RunAxisIdentify(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(this.m_szNcCode))
            {
                ShowMessageBox.Show(
                    ResMap.Lookup("MMI::AdjustApplication::NcCodeEmpty"));
                return;
            }
            DialogResult result =
                ShowMessageBox.Show(
                ResMap.Lookup("MMI::AdjustApplication::WarnningDescripotion"),
                ResMap.Lookup("MMI::AdjustApplication::Warnning"),
                Frm_MMIMessageBox.InputButton.OKCancel);
            if (result != DialogResult.OK)
            {
                return;
            }

            this.m_gain_graph.Clear();
            this.m_phase_graph.Clear();

            Sys.Fenubar.Button["SaveAxisNotchFilterData"].Disable();
            Sys.Fenubar.Button["RunAxisIdentify"].Disable();

            // Run Axis Identify
            this.m_Filter.StartIdentify(this.m_nCurAxisID);

            Cnc.ExecuteBlocks(this.m_szNcCode);

            this.m_tmrGetGainFinish.Enabled = true;
        }

        /// <summary>
        /// After saving, both graphs are cleared and the notch filter curve of the current axis is
        /// drawn again.
        /// </summary>
        private void SaveAxisNotchFilterData(object sender, EventArgs e)
        {
            this.m_Display.SaveNotchFilterData(this.m_nCurAxisID);

            this.m_isDataDirty = false;
            this.m_gain_graph.ClearGraph();
            this.m_phase_graph.ClearGraph();
            this.m_Display.DrawNotchFilterDisplay(this.m_nCurAxisID);
        }

        private void SwitchAxisDataGraph(object sender, EventArgs e)
        {
            if (this.m_isPhaseDataShow)
            {
                this.ShowNcCodeSetting();
            }
            else
            {
                this.ShowPhaseGraph();
            }
        }

        /// <summary>
        /// Only an OK confirmation stops the identify, resets the CNC and re-enables the Save and
        /// Run buttons.
        /// </summary>
        private void DoAbortAxisIdentify(object sender, EventArgs e)
        {
            DialogResult result =
                ShowMessageBox.Show(
                    ResMap.Lookup("MMI::AdjustApplication::WarningStopAdjustment"),
                    ResMap.Lookup("MMI::AdjustApplication::Warnning"),
                    Frm_MMIMessageBox.InputButton.OKCancel);
            if (result != DialogResult.OK)
            {
                return;
            }

            this.m_Filter.StopIdentify(this.m_nCurAxisID);
            Cnc.ResetCNC();

            Sys.Fenubar.Button["SaveAxisNotchFilterData"].Enable();
            Sys.Fenubar.Button["RunAxisIdentify"].Enable();
        }

        /// <summary>
        /// The zone is sized to the number of supported axes × 5 and filled from the YASKAWA serial
        /// driver schema. If that schema is missing, it returns early and m_isPDFinished stays
        /// false. Row i loads axis SupportAxesID[i] as a zero-based index: with SupportAxesID
        /// {1,2,4}, row 2 loads parameters for index 3.
        /// </summary>
        private void CreateParamDescriptor()
        {
            this.m_PDZone =
                new ParamDescriptorZone(
                    EParamType.SerialParam,
                    Machine.Axis.SupportAxesID.Count,
                    5);
            // 5:Pn102,Pn100,Pn101,Pn308,Pn401
            SerialParamSchemaList driverInfo =
                DriverInfoAPI.GetDriverInfoByVendorID(
                AxisType.Axis,
                EVendorID.YASKAWA_SERVOPACK);
            if (driverInfo == null)
            {
                return;
            }

            // Each row loads the five keys in m_szParamInfo order, so column c always holds
            // m_szParamInfo[c].
            for (int i = 0; i < Machine.Axis.SupportAxesID.Count; i++)
            {
                int nAxisID = Machine.Axis.SupportAxesID[i];
                this.m_PDZone[i, 0].LoadParamInfo(
                    this.m_szParamInfo[0],
                    driverInfo,
                    nAxisID - 1);
                this.m_PDZone[i, 1].LoadParamInfo(
                    this.m_szParamInfo[1],
                    driverInfo,
                    nAxisID - 1);
                this.m_PDZone[i, 2].LoadParamInfo(
                    this.m_szParamInfo[2],
                    driverInfo,
                    nAxisID - 1);
                this.m_PDZone[i, 3].LoadParamInfo(
                    this.m_szParamInfo[3],
                    driverInfo,
                    nAxisID - 1);
                this.m_PDZone[i, 4].LoadParamInfo(
                    this.m_szParamInfo[4],
                    driverInfo,
                    nAxisID - 1);
            }

            this.m_isPDFinished = true;
        }

        /// <summary>
        /// Without descriptor data, the five inputs become disabled text fields showing "-".
        /// Otherwise it finds the row of the current axis and sets each input to a Long field with
        /// that parameter's range and value.
        /// </summary>
        private void ShowParamDescriptor()
        {
            if (!this.m_isPDFinished)
            {
                for (int i = 0; i < 5; i++)
                {
                    string controlName =
                        string.Format("Input_Param_{0}", this.m_szParamInfo[i]);
                    this.m_Display.SetComponentProperty(
                        controlName,
                        "InputFormat",
                        "String");
                    this.m_Display.SetComponentProperty(
                        controlName,
                        "Value",
                        "-");
                    this.m_Display.SetComponentProperty(
                        controlName,
                        "Enabled",
                        "False");
                }
                return;
            }

            int axisOrder = 0;
            // The loop has no break, so the last match wins; if the current axis is not in the
            // list, row 0 is used.
            for (int j = 0; j < Machine.Axis.SupportAxesID.Count; j++)
            {
                if (this.m_nCurAxisID == Machine.Axis.SupportAxesID[j])
                {
                    axisOrder = j;
                }
            }
            for (int i = 0; i < 5; i++)
            {
                string controlName = string.Format(
                    "Input_Param_{0}",
                    this.m_szParamInfo[i]);
                this.m_Display.SetComponentProperty(
                    controlName,
                    "Enabled",
                    "True");

                this.m_Display.SetComponentProperty(controlName,
                    "InputFormat",
                    "Long");

                this.m_Display.SetComponentProperty(
                    controlName,
                    "InputRange",
                    this.m_PDZone[axisOrder, i].Range);

                this.m_Display.SetComponentProperty(
                    controlName,
                    "Value",
                    this.m_PDZone[axisOrder, i].Value.ToString());
            }
        }

        private void ShowPhaseGraph()
        {
            this.m_phase_graph.BringToFront();
            this.m_phase_graph.Show();
            this.m_isPhaseDataShow = true;
        }

        private void ShowNcCodeSetting()
        {
            this.m_phase_graph.Hide();
            this.m_ocbNfAxis.BringToFront();
            this.m_gain_graph.BringToFront();
            this.m_isPhaseDataShow = false;
        }

        /// <summary>
        /// Collects the template lines after the line starting with the start tag, up to the line
        /// starting with the end tag. Neither tag line is included, and lines that parse to empty
        /// are dropped. If the end tag is missing, reading continues to the end of the file. If the
        /// start tag is never found, the list is shown empty and the timer still starts. If the
        /// reader is null, the method returns with the code and list already cleared.
        /// </summary>
        private void SetNcCodeByName(string szTagName)
        {
            this.m_szNcCode = "";

            String szStartTag = "<" + szTagName + ">";
            String szEndTag = "</" + szTagName + ">";

            this.m_ListBox.Items.Clear();

            String szTemplatePath = Paths.Res.RePath(@"\Common\Schema\NotchFilterTemplate.xml");

            using (StreamReader sr = CallenoDES.Reader(szTemplatePath))
            {
                if (sr == null)
                    return;

                String szLine;
                bool bCatched = false;
                // The end tag is tested first, so an end tag found before the start tag stops the
                // read with nothing collected.
                while ((szLine = sr.ReadLine()) != null)
                {
                    if (szLine.StartsWith(szEndTag))
                    {
                        break;
                    }
                    else if (szLine.StartsWith(szStartTag))
                    {
                        bCatched = true;
                    }
                    else if (bCatched)
                    {
                        szLine = this.ParseLineCode(szLine);
                        if (szLine.Length > 0)
                        {
                            this.m_szNcCode += szLine + "\r\n";
                            this.m_ListBox.Items.Add(szLine);
                        }
                    }
                }
                this.m_ListBox.Visible = true;
                this.m_ListBox.BringToFront();
                this.m_tmr_UpdateLineNo.Enabled = true;
            }
        }

        /// <summary>
        /// Replaces each bracketed placeholder with a value from the setting page; placeholders not
        /// present are left alone, and lines without "[" are returned unchanged. Lengths are scaled
        /// by dPrecision: with CtrlPrecision 3 the factor is 0.1, so a Stop input of 100 becomes
        /// "10.000" and [1/4Stop] becomes "2.500".
        /// </summary>
        private String ParseLineCode(String szLineCode)
        {
            if (szLineCode.IndexOf("[") < 0)
            {
                return szLineCode;
            }

            // 2%：10(小數點兩位)，最小精度：10^(2-ctrlprec)(0.1um)
            double dPrecision = Math.Pow(10, (2 - Machine.Param.CtrlPrecision));

            szLineCode = szLineCode.Replace(
                "[SetUnit]",
                this.m_Display.GetComponentValue("ListInp_Setting_Unit").ToString());
            szLineCode = szLineCode.Replace(
                "[Coord]",
                this.m_Display.GetComponentValue("ListInp_Setting_Coord").ToString());
            szLineCode = szLineCode.Replace(
                "[Start]",
                (this.m_Display.GetComponentDoubleValue("Input_Setting_Start") * dPrecision).ToString("F3"));
            szLineCode = szLineCode.Replace(
                "[Stop]",
                (this.m_Display.GetComponentDoubleValue("Input_Setting_Stop") * dPrecision).ToString("F3"));
            szLineCode = szLineCode.Replace(
                "[Speed]",
                (this.m_Display.GetComponentDoubleValue("Input_Setting_Speed") * dPrecision).ToString("F3"));

            szLineCode = szLineCode.Replace(
                "[AxisId]",
                this.m_nCurAxisID.ToString());

            szLineCode = szLineCode.Replace(
                "[AxisName]",
                Machine.Axis.GetName(this.m_nCurAxisID - 1));

            // Uses the same scaled stop value as [Stop], divided by 4.
            double dAbsStop =
                this.m_Display.GetComponentDoubleValue("Input_Setting_Stop") * dPrecision / 4;
            szLineCode = szLineCode.Replace(
                "[1/4Stop]",
                dAbsStop.ToString("F3"));

            // [CncUnit]
            string szCncUnit =
                Machine.UnitMode.GetNcCode(Machine.UnitMode.SystemUnitMode).Substring(1);
            szLineCode = szLineCode.Replace(
                "[CncUnit]",
                szCncUnit.ToString());
            return szLineCode;
        }

        /// <summary>
        /// Builds the unit list with display names and values paired by index, metric first. The
        /// values use the same first-character-dropped NC code as ShowNextAxisNotchSetting.
        /// </summary>
        private string CreateUnitListItem()
        {
            System.Collections.Generic.List<string> szListItemNames =
                new System.Collections.Generic.List<string>();
            System.Collections.Generic.List<string> IntToStringList =
                new System.Collections.Generic.List<string>();

            // "mm","inch"
            szListItemNames.Add(
                ResMap.Lookup("Browser::Tapping::Caption::Lab_AdjustVar6_1::Metric"));
            szListItemNames.Add(
                ResMap.Lookup("Browser::Tapping::Caption::Lab_AdjustVar6_2::Inch"));

            IntToStringList.Add(
                Machine.UnitMode.GetNcCode(Machine.UnitMode.Mode.Metric).Substring(1));
            IntToStringList.Add(
                Machine.UnitMode.GetNcCode(Machine.UnitMode.Mode.Inch).Substring(1));

            return this.m_Display.ConstructListItemString(szListItemNames, IntToStringList);
        }

        /// <summary>
        /// Sets the three unit captions, then the speed range and default speed and stop values,
        /// and leaves the start value unchanged. For inch, every default is divided by 25.4: stop
        /// 100 becomes "3.937", speed 1000 becomes "39.370", and the range 1~9999 becomes
        /// "0.039~393.661".
        /// </summary>
        private void UpdateInputUnitDisplay(Machine.UnitMode.Mode UnitMode)
        {
            // Metric
            double dStopCommD = 100;
            double dSpeedCommD = 1000;

            double dSpeedMinD = 1;
            double dSpeedMaxD = 9999;

            // Both sides are cast to int, so the enum values are compared by number; every value
            // other than Metric takes the inch branch.
            if ((int)UnitMode == (int)Machine.UnitMode.Mode.Metric)
            {
                // Metric
                this.m_Display.SetComponentProperty(
                    "Label_Start",
                    "Caption",
                    "mm");
                this.m_Display.SetComponentProperty(
                    "Label_Stop",
                    "Caption",
                    "mm");
                this.m_Display.SetComponentProperty(
                    "Label_Speed",
                    "Caption",
                    "mm");
            }
            else
            {
                // Inch
                this.m_Display.SetComponentProperty(
                    "Label_Start",
                    "Caption",
                    "inch");
                this.m_Display.SetComponentProperty(
                    "Label_Stop",
                    "Caption",
                    "inch");
                this.m_Display.SetComponentProperty(
                    "Label_Speed",
                    "Caption",
                    "inch");

                // 1 inch = 25.4 mm
                dStopCommD /= 25.4;
                dSpeedCommD /= 25.4;
                dSpeedMinD /= 25.4;
                dSpeedMaxD /= 25.4;
            }

            // Common
            string szRange = string.Format(
                "{0:F3}~{1:F3}",
                dSpeedMinD,
                dSpeedMaxD);

            this.m_Display.SetComponentProperty(
                "Input_Setting_Speed",
                "InputRange",
                szRange);

            this.m_Display.SetComponentProperty(
                "Input_Setting_Speed",
                "Value",
                dSpeedCommD.ToString("F3"));

            this.m_Display.SetComponentProperty(
                "Input_Setting_Stop",
                "Value",
                dStopCommD.ToString("F3"));
        }

        /// <summary>
        /// Routes browser changes. Parameter inputs write into m_PDZone without setting the dirty
        /// flag. The unit list switches the unit display. The axis list changes the current axis
        /// and discards unsaved edits. Every other component marks the data dirty.
        /// </summary>
        private void m_ocb_OnValueChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            if (e.ComponentName.StartsWith("Input_Param_"))
            {
                int axisOrder = 0;
                for (int j = 0; j < Machine.Axis.SupportAxesID.Count; j++)
                {
                    if (this.m_nCurAxisID == Machine.Axis.SupportAxesID[j])
                    {
                        axisOrder = j;
                    }
                }
                // 12 is the length of the "Input_Param_" prefix, so the rest of the name is the
                // parameter key; a key not found in m_szParamInfo falls back to column 0.
                String szParamKey = e.ComponentName.Substring(12);
                int componentOrder = 0;
                for (int i = 0; i < 5; i++)
                {
                    if (this.m_szParamInfo[i] == szParamKey)
                    {
                        componentOrder = i;
                        break;
                    }
                }

                this.m_PDZone[axisOrder,
                    componentOrder].Value =
                    this.m_Display.GetComponentValue(e.ComponentName);
            }
            else if (Tools.Str.Equ(e.ComponentName, "ListInp_Setting_Unit"))
            {
                // Values 70 or 20 select the inch display, and 71 or 21 select metric; any other
                // value leaves the display as it is.
                switch (
                    this.m_Display.GetComponentValue("ListInp_Setting_Unit"))
                {
                    case 70:
                    case 20:
                        this.UpdateInputUnitDisplay(
                            Machine.UnitMode.Mode.Inch);
                        break;

                    case 71:
                    case 21:
                        this.UpdateInputUnitDisplay(
                            Machine.UnitMode.Mode.Metric);
                        break;
                }
            }
            else if (Tools.Str.Equ(e.ComponentName, "ListInp_Axis"))
            {
                this.m_nCurAxisID = this.m_Display.SelectedAxisID;
                this.m_Display.UpdateFilter(this.m_nCurAxisID);
                this.m_isDataDirty = false;

                this.m_gain_graph.Clear();
                this.m_phase_graph.Clear();
                this.m_Display.DrawNotchFilterDisplay(this.m_nCurAxisID);
            }
            else
            {
                this.m_isDataDirty = true;
            }
        }

        /// <summary>
        /// Keeps polling until the identify finishes, then stops the timer. On success it draws the
        /// result, notch filter and maximum resonance data, then stops the identify; on failure it
        /// shows a message. Save and Run are re-enabled either way.
        /// </summary>
        private void m_tmrGetGainFinish_Tick(object sender, EventArgs e)
        {
            if (!this.m_Filter.IsIdentifyFinished(this.m_nCurAxisID))
            {
                return;
            }

            this.m_tmrGetGainFinish.Enabled = false;
            if (this.m_Filter.IsIdentifySuccess(this.m_nCurAxisID))
            {
                this.m_Display.DrawResultDataDisplay(this.m_nCurAxisID);
                this.m_Display.DrawNotchFilterDisplay(this.m_nCurAxisID);
                this.m_Display.ShowMaxResonanceData(this.m_nCurAxisID);
                this.m_Filter.StopIdentify(this.m_nCurAxisID);
            }
            else
            {
                ShowMessageBox.Show(
                    ResMap.Lookup("MMI::Resonance::IdentifyFail"));
            }

            Sys.Fenubar.Button["SaveAxisNotchFilterData"].Enable();
            Sys.Fenubar.Button["RunAxisIdentify"].Enable();
        }

        private void m_tmr_UPdateListBox_Tick(
            object sender,
            EventArgs e)
        {
            if (this.m_ListBox == null)
            {
                return;
            }

            if (this.m_ListBox.Items.Count == 0)
            {
                return;
            }
            int nCurLineNo = Cnc.State.CurrentExecuteBlockLineno(1);
            if (Machine.Param.isEnableAxesGroup())
            {
                this.m_ListBox.SelectedIndex = Math.Max(nCurLineNo - 2, 0);
            }
            else
            {
                this.m_ListBox.SelectedIndex = Math.Max(nCurLineNo - 1, 0);
            }
        }
    }
}
