/*
 * Drives a spindle notch-filter tuning screen. On init it collects the spindle drives of one
 * vendor type, loads their drive parameters into a grid, and lays out a browser page, gain and
 * phase graphs and an NC-code list box. Function-key actions move between a main page (axis
 * selection and filter display) and a setting page (drive parameters and NC code generation). They
 * also start identification by putting the filter into identify mode and executing the generated
 * NC blocks, and they save the results. A one-second timer polls for the end of identification and
 * redraws the results, while a 100 ms timer highlights the NC line being executed. The shared
 * fields m_nCurSpindleID, m_szNcCode and m_isDataDirty tie these steps together: code must be
 * generated before a run, and unsaved edits raise a prompt before the setting page opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using System.Windows.Forms;
using Control = System.Windows.Forms.Control;
using System.IO;
using Calleno.KrnlAPI;

namespace Calleno.MMICommon
{
    class Scr_NotchFilter_Spd : ScreenBase
    {
        /// <summary>
        /// Main page, loaded at init and reloaded by ShowPreSpdNotchSetting.
        /// </summary>
        private readonly string XML_PATH = Paths.Res.RePath(@"\Screen\NotchFilter_Spd\Brw_NotchFilter_main.xml");
        /// <summary>
        /// Setting page, loaded by ShowNextSpdNotchSetting; loading it replaces the browser content
        /// of the main page.
        /// </summary>
        private readonly string XML_SETTING_PATH = Paths.Res.RePath(@"\Screen\NotchFilter_Spd\Brw_NotchFilter_Spd.xml");

        /// <summary>
        /// Param 最多讀取次數設定
        /// </summary>
        private const int MAX_SETCOUNT = 3;

        /// <summary>
        /// Axis IDs of the collected spindle drives in SpindleInfoList order; an entry's index here
        /// is its row index in m_PDZone.
        /// </summary>
        List<int> m_nSpindleAxisIDList = new List<int>();

        /// <summary>
        /// One parameter per m_PDZone column; each name is also appended to "Input_Param_" to form
        /// a component name, and the loops that hard-code 5 rely on this array holding five
        /// entries.
        /// </summary>
        string[] m_szParamInfo = new string[] { "Pn102", "Pn100", "Pn101", "Pn308", "Pn401" };
       
       
        /// <summary>
        /// Cached once true, so DoShowSpdNotchFilter queries the filter's supported axes only until
        /// one is found.
        /// </summary>
        bool m_bNotchFilterSupport = false;
        /// <summary>
        /// Set by any browser value change other than a parameter input or the axis list; cleared
        /// on save, on axis change and on return to the main page.
        /// </summary>
        bool m_isDataDirty = false;
        /// <summary>
        /// Tells SwitchSpdDataGraph which graph is currently shown, so each call flips it.
        /// </summary>
        bool m_isPhaseDataShow = false;
        /// <summary>
        /// True only after CreateParamDescriptor filled every row; while false the parameter inputs
        /// show "-" and are disabled.
        /// </summary>
        bool m_isPDFinished = false;
        /// <summary>
        /// Spindle that every filter, display and NC-code call works on; it also replaces [SpdId]
        /// in the template.
        /// </summary>
        int m_nCurSpindleID = 1;

        /// <summary>
        /// Enabled only by RunSpindleIdentify and disabled by its own tick once identification has
        /// finished.
        /// </summary>
        private System.Windows.Forms.Timer m_tmrGetGainFinish = null;
        OCBrowser m_ocbNfSpd = null;
        OCGraph m_gain_graph = null;
        OCGraph m_phase_graph = null;
        KrnlAPI.NotchFilter m_Filter = null;
        NotchFilterDisplay m_Display = null;
        IServoInfo m_AxisServoInfo;
        ParamDescriptorZone m_PDZone;
        /// <summary>
        /// Generated NC program with CRLF line ends; empty means nothing was generated, which makes
        /// RunSpindleIdentify refuse to run, and On_Hide empties it.
        /// </summary>
        string m_szNcCode = "";
        /// <summary>
        /// Shows the generated lines without the axis-group wrapping that may be added to
        /// m_szNcCode.
        /// </summary>
        ListBox m_ListBox = null;
        /// <summary>
        /// Started by SetNcCodeByName and stopped by On_Hide; each tick moves the list box
        /// selection to the executing line.
        /// </summary>
        Timer m_tmr_UpdateLineNo = null;

        /// <summary>
        /// Filter creation happens here rather than in On_Init, so m_Filter exists both for
        /// DoShowSpdNotchFilter and for the display built in On_Init.
        /// </summary>
        public Scr_NotchFilter_Spd()
        {
            CreateScreen();
            InitFenuActionDic();

            m_Filter = new KrnlAPI.NotchFilter(SerialServoEnum.AxisType.SPD);
        }

        protected override void On_Init()
        {
            m_AxisServoInfo = Machine.SerialServo.GetServoInfo(SerialServoEnum.AxisType.SVO);
            // This must run before CreateParamDescriptor, whose grid row count is the size of the
            // list built here.
            CreateSpindleInfo();
            CreateParamDescriptor();

            // Disabled until RunSpindleIdentify starts a run.
            m_tmrGetGainFinish = new Timer();
            m_tmrGetGainFinish.Interval = 1000;
            m_tmrGetGainFinish.Enabled = false;
            m_tmrGetGainFinish.Tick += new EventHandler(m_tmrGetGainFinish_Tick);

            m_ocbNfSpd = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbNfSpd);
            m_ocbNfSpd.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbNfSpd.Size = new System.Drawing.Size(Width, Height);
            m_ocbNfSpd.Text = "OCB_SysParam";
            // Refresh stays off until On_Show enables it, and On_Hide turns it off again.
            m_ocbNfSpd.RefreshEnabled = false;
            m_ocbNfSpd.BringToFront();
            m_ocbNfSpd.LoadPage(XML_PATH, true);
            m_ocbNfSpd.OnValueChanged += new Calleno.OpenCNC.Forms.OCBrowser.BrowserEventHandler(m_ocb_OnValueChanged);

            // The gain graph sits at the top with a log10 frequency axis; the phase graph below it
            // uses the same size and axis scale.
            m_gain_graph = new OCGraph(800, 220);
            m_gain_graph.Size = Tools.ReLayout.Size(800, 220);
            m_gain_graph.Location = Tools.ReLayout.Point(2, 22);
            m_gain_graph.Visible = true;
            m_gain_graph.BackColor = System.Drawing.Color.Black;
            m_gain_graph.GraphBackColor = System.Drawing.Color.Black;
            m_gain_graph.GridLineColor = System.Drawing.Color.White;
            m_gain_graph.XLabel = ResMap.Lookup("Brs::Resonance::Frequency");
            m_gain_graph.YLabel = ResMap.Lookup("Brs::Resonance::Gain");
            m_gain_graph.XLog10 = true;
            this.Controls.Add(m_gain_graph);
            m_gain_graph.BringToFront();

            m_phase_graph = new OCGraph(800, 220);
            m_phase_graph.Size = Tools.ReLayout.Size(800, 220);
            m_phase_graph.Location = Tools.ReLayout.Point(2, 240);
            m_phase_graph.Visible = true;
            m_phase_graph.BackColor = System.Drawing.Color.Black;
            m_phase_graph.GraphBackColor = System.Drawing.Color.Black;
            m_phase_graph.GridLineColor = System.Drawing.Color.White;
            m_phase_graph.XLabel = ResMap.Lookup("Brs::Resonance::Frequency");
            m_phase_graph.YLabel = ResMap.Lookup("Brs::Resonance::Phase");
            m_phase_graph.XLog10 = true;
            this.Controls.Add(m_phase_graph);
            // Starts hidden; ShowPhaseGraph reveals it and ShowNcCodeSetting hides it again.
            m_phase_graph.Hide();

            m_tmr_UpdateLineNo = new Timer();
            m_tmr_UpdateLineNo.Interval = 100;
            m_tmr_UpdateLineNo.Enabled = false;
            m_tmr_UpdateLineNo.Tick += new EventHandler(m_tmr_UPdateListBox_Tick);

            // Child of the browser; SetNcCodeByName shows it and ShowPreSpdNotchSetting hides it.
            m_ListBox = new ListBox();
            m_ListBox.Size = Tools.ReLayout.Size(255, 210);
            m_ListBox.Location = Tools.ReLayout.Point(530, 250);
            m_ListBox.ForeColor = System.Drawing.Color.FromArgb(51, 204, 102);
            m_ListBox.BackColor = System.Drawing.Color.Black;
            // Font size scales with the screen stretch, e.g. 12 at a stretch of 1.5 gives 18.
            m_ListBox.Font = new System.Drawing.Font(MMIConfig.ProgFontType, 12 * (float)MMIConfig.ScreenStretch, System.Drawing.FontStyle.Regular);
            m_ocbNfSpd.Controls.AddRange(new Control[] { m_ListBox });

            //Create Display Control
            NotchFilterDisplayUnits tUnits;
            // The display draws into the browser page and both graphs, and it uses the same
            // m_Filter instance that this screen starts and stops identification on.
            tUnits = new NotchFilterDisplayUnits();
            tUnits.OCB = m_ocbNfSpd;
            tUnits.GainGraph = m_gain_graph;
            tUnits.PhaseGraph = m_phase_graph;
            m_Display = new NotchFilterDisplay(Calleno.OpenCNC.SerialServoEnum.AxisType.SPD, tUnits, m_Filter);

            // The initial spindle is whatever the display selects first.
            m_nCurSpindleID = m_Display.SelectedAxisID;
            m_Display.FillAxisListInput();
        }

        protected override void On_Show()
        {
            PutMainTitle("STR::Fenu:AdjustTuningMenu:NotchFilter");

            m_ocbNfSpd.BringToFront();
            m_ocbNfSpd.RefreshEnabled = true;
            // The gain graph is raised after the browser so the page does not cover it.
            m_gain_graph.BringToFront();
        }

        protected override void On_Hide(object sender, OpenCNC.Forms.ActionEventArgs e)
        {
            // Emptying m_szNcCode forces code to be regenerated before the next run, and stopping
            // the line timer ends list updates while the screen is hidden.
            m_gain_graph.Clear();
            m_phase_graph.Clear();
            m_ListBox.Items.Clear();
            m_szNcCode = "";
            m_ocbNfSpd.RefreshEnabled = false;
            m_tmr_UpdateLineNo.Enabled = false;
        }

        protected internal override void SetChildFocus()
        {
            m_ocbNfSpd.Focus();
        }

        void CreateScreen()
        {
            ScreenName = "NotchFilter_Spd";
            Text = "NotchFilter_Spd";
            m_szHelpFile = ScreenName;
        }

        void InitFenuActionDic()
        {
            AddAction("DoShowSpdNotchFilter", new DoActionHandler(DoShowSpdNotchFilter));
            AddAction("SaveSpdNotchFilterData", new DoActionHandler(SaveSpdNotchFilterData));
            AddAction("ShowNextSpdNotchSetting", new DoActionHandler(ShowNextSpdNotchSetting));
            AddAction("ShowPreSpdNotchSetting", new DoActionHandler(ShowPreSpdNotchSetting));
            AddAction("GenerateSpdNotchFilterCode", new DoActionHandler(GenerateSpdNotchFilterCode));
            AddAction("RunSpindleIdentify", new DoActionHandler(RunSpindleIdentify));
            AddAction("SwitchSpdDataGraph", new DoActionHandler(SwitchSpdDataGraph));
            AddAction("DoAbortSpdIdentify", new DoActionHandler(DoAbortSpdIdentify));
        }

        /// <summary>
        /// Only drives of this vendor are collected, matching the vendor whose parameter schema
        /// CreateParamDescriptor loads.
        /// </summary>
        void CreateSpindleInfo()
        {
            for (int i = 0; i < Machine.SerialServo.SpindleInfoList.Count; i++)
            {
                Machine.SerialServo.AxisInfo spdInfo = Machine.SerialServo.SpindleInfoList[i];

                if (spdInfo.VendorID == SerialServoEnum.EVendorID.YASKAWA_SIGMA_2)
                    m_nSpindleAxisIDList.Add(spdInfo.nAxisID);
            }
        }

        /// <summary>
        /// With no supported axis the method shows a message and leaves the screen unswitched;
        /// otherwise it switches to this screen and its main fenu.
        /// </summary>
        void DoShowSpdNotchFilter(object sender, EventArgs e)
        {
            if (m_bNotchFilterSupport == false)
            {
                m_bNotchFilterSupport = (m_Filter.SupportAxisIdList.Count > 0);

                if (m_bNotchFilterSupport == false)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Resonance::NoAxisSurpport"));
                    return;
                }
            }
            RaiseSwitchScreen();
            RaiseChangeFenu("NotchFilter_Spd");
        }

        /// <summary>
        /// Unsaved edits prompt first: No cancels the page change, and Yes saves for the current
        /// spindle before the setting page loads.
        /// </summary>
        void ShowNextSpdNotchSetting(object sender, EventArgs e)
        {
            if (m_isDataDirty == true)
            {
                DialogResult tResult = ShowMessageBox.Show(ResMap.Lookup("MMI::Resonance::DataDirty"), "", Frm_MMIMessageBox.InputButton.YesNo);

                if (tResult == DialogResult.Yes)
                    m_Display.SaveNotchFilterData(m_nCurSpindleID);
                else
                    return;
            }

            m_ocbNfSpd.LoadPage(XML_SETTING_PATH, true);
            // This must follow LoadPage, because the freshly loaded setting page holds the
            // parameter inputs it fills.
            ShowParamDescriptor();
            RaiseChangeFenu("NotchFilter_Spd_Next");
            // Labels the spindle as, e.g., "S1" for spindle ID 1.
            m_Display.SetComponentProperty("Label_Spindle_Name", "Caption", "S" + m_nCurSpindleID.ToString());

            // Without axis groups the group selector is disabled, and SetNcCodeByName skips the
            // group wrapping in that case.
            if (!Machine.Param.isEnableAxesGroup())
                m_Display.SetComponentProperty("ListInp_Setting_AxisGroup", "Enabled", "False");
        }

        /// <summary>
        /// Reloads the main page, repopulates the axis list and restores its selection to the
        /// current spindle, then clears the dirty flag without saving.
        /// </summary>
        void ShowPreSpdNotchSetting(object sender, EventArgs e)
        {
            m_ListBox.Visible = false;
            m_ocbNfSpd.LoadPage(XML_PATH, true);
            m_ocbNfSpd.BringToFront();
            m_Display.FillAxisListInput();
            m_Display.SetComponentProperty("ListInp_Axis", "Value", m_nCurSpindleID.ToString());
            m_Display.UpdateFilter(m_nCurSpindleID);
            m_isDataDirty = false;

            m_gain_graph.BringToFront();
            RaiseChangeFenu("NotchFilter_Spd");
        }

        void GenerateSpdNotchFilterCode(object sender, EventArgs e)
        {
            // Builds the program from the template section tagged NotchFilter_Spindle.
            SetNcCodeByName("NotchFilter_Spindle");
        }

        /// <summary>
        /// A run needs generated code and an OK on the warning. Save and Run stay disabled until
        /// the finish timer or an abort enables them again. Identify mode is started before the NC
        /// blocks execute.
        /// </summary>
        void RunSpindleIdentify(object sender, EventArgs e)
        {
            if (m_szNcCode == "")
                ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::NcCodeEmpty"));
            else
            {
                DialogResult tAccept = ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::WarnningDescripotion"),
                ResMap.Lookup("MMI::AdjustApplication::Warnning"), Frm_MMIMessageBox.InputButton.OKCancel);

                if (tAccept != DialogResult.OK)
                    return;

                m_gain_graph.Clear();
                m_phase_graph.Clear();

                Sys.Fenubar.Button["SaveSpdNotchFilterData"].Disable();
                Sys.Fenubar.Button["RunSpindleIdentify"].Disable();

                m_Filter.StartIdentify(m_nCurSpindleID);
                Cnc.ExecuteBlocks(m_szNcCode);
                m_tmrGetGainFinish.Enabled = true;
            }
        }

        /// <summary>
        /// Saves the current spindle's data, then redraws the filter curve on cleared graphs.
        /// </summary>
        void SaveSpdNotchFilterData(object sender, EventArgs e)
        {
            m_Display.SaveNotchFilterData(m_nCurSpindleID);
            m_isDataDirty = false;
            m_gain_graph.ClearGraph();
            m_phase_graph.ClearGraph();
            m_Display.DrawNotchFilterDisplay(m_nCurSpindleID);
        }

        void SwitchSpdDataGraph(object sender, EventArgs e)
        {
            if (m_isPhaseDataShow)
                ShowNcCodeSetting();
            else
                ShowPhaseGraph();
        }

        /// <summary>
        /// After confirmation, identify mode is stopped, the CNC is reset to halt the executing
        /// blocks, and Save and Run are enabled again.
        /// </summary>
        void DoAbortSpdIdentify(object sender, EventArgs e)
        {
            DialogResult tAccept = ShowMessageBox.Show(ResMap.Lookup("MMI::AdjustApplication::WarningStopAdjustment"),
                ResMap.Lookup("MMI::AdjustApplication::Warnning"), Frm_MMIMessageBox.InputButton.OKCancel);

            if (tAccept != DialogResult.OK)
                return;

            m_Filter.StopIdentify(m_nCurSpindleID);
            Cnc.ResetCNC();
            Sys.Fenubar.Button["SaveSpdNotchFilterData"].Enable();
            Sys.Fenubar.Button["RunSpindleIdentify"].Enable();
        }
       
        void CreateParamDescriptor()
        {
            // Builds a grid with one row per spindle drive and one column per entry of
            // m_szParamInfo. Rows follow the order of m_nSpindleAxisIDList.
            m_PDZone = new ParamDescriptorZone(ParamEnum.EParamType.SerialParam,
            m_nSpindleAxisIDList.Count, 5);

            // The schema is looked up for the SVO axis type with the vendor that CreateSpindleInfo
            // filtered on.
            SerialParamSchemaList PDesciptorInfo = DriverInfoAPI.GetDriverInfoByVendorID(SerialServoEnum.AxisType.SVO, SerialServoEnum.EVendorID.YASKAWA_SIGMA_2); ;
            // The zone already exists at this point, so an early return leaves an empty-valued
            // grid with m_isPDFinished still false.
            if (PDesciptorInfo == null || m_nSpindleAxisIDList.Count == 0) return;

            for (int i = 0; i < m_nSpindleAxisIDList.Count; i++)
            {
                int nAxisID = m_nSpindleAxisIDList[i];

                // The schema index is the axis ID minus one, e.g. axis ID 3 reads index 2; the
                // five calls fill the columns in m_szParamInfo order.
                m_PDZone[i, 0].LoadParamInfo(m_szParamInfo[0], PDesciptorInfo, nAxisID-1);
                m_PDZone[i, 1].LoadParamInfo(m_szParamInfo[1], PDesciptorInfo, nAxisID-1);
                m_PDZone[i, 2].LoadParamInfo(m_szParamInfo[2], PDesciptorInfo, nAxisID-1);
                m_PDZone[i, 3].LoadParamInfo(m_szParamInfo[3], PDesciptorInfo, nAxisID-1);
                m_PDZone[i, 4].LoadParamInfo(m_szParamInfo[4], PDesciptorInfo, nAxisID-1);
            }

            m_isPDFinished = true;
        }

        /// <summary>
        /// Fills the five Input_Param_* components of the setting page from m_PDZone for the
        /// current spindle's row.
        /// </summary>
        void ShowParamDescriptor()
        {

            if (!m_isPDFinished)
            {
                for (int i = 0; i < 5; i++)
                {
                    // Forms names such as "Input_Param_Pn102".
                    string szName = string.Format("Input_Param_{0}", m_szParamInfo[i]);
                    m_Display.SetComponentProperty(szName, "InputFormat", "String");
                    m_Display.SetComponentProperty(szName, "Value", "-");
                    m_Display.SetComponentProperty(szName, "Enabled", "False");
                }

                return;
            }

            // The row is the spindle's position in m_nSpindleAxisIDList, the order of the zone
            // rows, and falls back to row 0 when the spindle is not in that list.
            int nSelectedAxis = 0;
            for (int i = 0; i < m_nSpindleAxisIDList.Count; i++)
            {
                // Each spindle axis ID is mapped to a spindle ID before comparing; if several
                // match, the last one wins.
                if (m_nCurSpindleID == Machine.SerialServo.GetSpindleIDByAxSpdID(m_nSpindleAxisIDList[i]))
                    nSelectedAxis = i;
            }

            for (int i = 0; i < 5; i++)
            {
                string szName = string.Format("Input_Param_{0}", m_szParamInfo[i]);
                m_Display.SetComponentProperty(szName, "Enabled", "True");
                m_Display.SetComponentProperty(szName, "InputFormat", "Long");
                // The range and value come from the zone cell at this spindle's row and the
                // parameter's column.
                m_Display.SetComponentProperty(szName, "InputRange", m_PDZone[nSelectedAxis, i].Range);
                m_Display.SetComponentProperty(szName, "Value", m_PDZone[nSelectedAxis, i].Value.ToString());
            }
        }

        void ShowPhaseGraph()
        {
            m_phase_graph.BringToFront();
            m_phase_graph.Show();
            m_isPhaseDataShow = true;
        }

        void ShowNcCodeSetting()
        {
            m_phase_graph.Hide();
            m_ocbNfSpd.BringToFront();
            m_gain_graph.BringToFront();
            m_isPhaseDataShow = false;
        }

        /// <summary>
        /// Reads the template line by line and keeps only the lines between the start tag and the
        /// first end tag. Tags count only at the start of a line, and text before the start tag is
        /// ignored. If the reader returns null, the method exits with m_szNcCode and the list both
        /// empty.
        /// </summary>
        void SetNcCodeByName(string szTagName)
        {
            // Cleared first, so a failed read leaves the code empty and RunSpindleIdentify refuses
            // to run.
            m_szNcCode = "";

            string szTagStart = "<" + szTagName + ">";
            string szTagEnd = "</" + szTagName + ">";

            m_ListBox.Items.Clear();

            bool Exist = File.Exists(Paths.Res.RePath(@"\Common\Schema\NotchFilterTemplate.xml"));

            using (StreamReader fs = CallenoDES.Reader(Paths.Res.RePath(@"\Common\Schema\NotchFilterTemplate.xml")))
            {
                if (fs == null) return;

                string szCodeLine;
                bool bGetTag = false;

                while ((szCodeLine = fs.ReadLine()) != null)
                {
                    // An end tag stops reading, even if it comes before the start tag.
                    if (szCodeLine.StartsWith(szTagEnd))
                    {
                        break;
                    }
                    
                    else if (szCodeLine.StartsWith(szTagStart))
                    {
                        bGetTag = true;
                    }
                   
                    else if (bGetTag)
                    {
                        // Substituting placeholders can leave a line empty; empty lines are
                        // dropped from both the program and the list.
                        szCodeLine = ParseLineCode(szCodeLine);
                        if (szCodeLine.Length > 0)
                        {
                            m_szNcCode += szCodeLine + "\r\n";
                            m_ListBox.Items.Add(szCodeLine);
                        }
                    }
                }
                // The list is shown and the line timer started even when no lines were collected.
                m_ListBox.Visible = true;
                m_ListBox.BringToFront();
                m_tmr_UpdateLineNo.Enabled = true;
            }
            // The group wrapping changes only m_szNcCode; the list keeps the unwrapped lines,
            // which the line timer's larger offset accounts for.
            if (Machine.Param.isEnableAxesGroup())
                m_szNcCode = AddAxisGroupNcCode(m_szNcCode);
        }

        /// <summary>
        /// A line without "[" is returned unchanged; otherwise four placeholders are replaced, e.g.
        /// "S[SpdSpeed] M[MStart]" with speed 1000 and start code 3 becomes "S1000 M3". Any other
        /// bracketed text is kept as is.
        /// </summary>
        string ParseLineCode(string szLineCode)
        {
            if (szLineCode.IndexOf("[") < 0)
                return szLineCode;

            szLineCode = szLineCode.Replace("[MStart]", m_Display.GetComponentValue("Input_Setting_StartMCode").ToString());
            szLineCode = szLineCode.Replace("[MStop]", m_Display.GetComponentValue("Input_Setting_StopMCode").ToString());
            szLineCode = szLineCode.Replace("[SpdSpeed]", m_Display.GetComponentValue("Input_Setting_Speed").ToString());
            szLineCode = szLineCode.Replace("[SpdId]", m_nCurSpindleID.ToString());

            return szLineCode;
        }

        /// <summary>
        /// Builds sections for groups 1 and 2, each headed "$n"; the selected group gets the code
        /// and the other gets "G04.1 P1". For example, choosing 2 gives "$1", "G04.1 P1", "$2",
        /// then the code. A selection other than 1 or 2 gives both groups the G04.1 line and drops
        /// the code.
        /// </summary>
        string AddAxisGroupNcCode(string szNcCode)
        {
            string szSelectedSetting = "";
            string szUnselectedSetting = "G04.1 P1\r\n";
            int nSelectedSetting = m_Display.GetComponentValue("ListInp_Setting_AxisGroup");
            for (int nGroup = 1; nGroup <= 2; nGroup++)
            {
                string szSettingStr = string.Format("${0}\r\n",nGroup);
                if (nSelectedSetting == nGroup)
                {
                    szSelectedSetting += szSettingStr + szNcCode;
                }
                else
                {
                    szSelectedSetting += szSettingStr + szUnselectedSetting;
                }
            }
            return szSelectedSetting;
        }

        void m_ocb_OnValueChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            // Parameter inputs write back to the zone cell at the current spindle's row, found the
            // same way as in ShowParamDescriptor, and they do not mark the data dirty.
            if(e.ComponentName.StartsWith("Input_Param_"))
            {
                int nAxisIDOrder = 0;
                for (int i = 0; i < m_nSpindleAxisIDList.Count; i++)
                {
                    if (m_nCurSpindleID == Machine.SerialServo.GetSpindleIDByAxSpdID(m_nSpindleAxisIDList[i]))
                        nAxisIDOrder = i;
                }

                // Strips the 12-character "Input_Param_" prefix, e.g. "Input_Param_Pn308" becomes
                // "Pn308", which maps to column 3; a name that isn't found maps to column 0.
                string szParaName = e.ComponentName.Substring(12);
                int nParaOrder = 0;
                for (int i = 0; i < 5; i++)
                {
                    if (m_szParamInfo[i] == szParaName)
                    {
                        nParaOrder = i;
                        break;
                    }
                }

                m_PDZone[nAxisIDOrder, nParaOrder].Value = m_Display.GetComponentValue(e.ComponentName);
            }
            else if (Tools.Str.Equ(e.ComponentName, "ListInp_Axis"))
            {
                // Switching spindle reloads its filter, clears the dirty flag and redraws on
                // emptied graphs.
                m_nCurSpindleID = m_Display.SelectedAxisID;
                m_Display.UpdateFilter(m_nCurSpindleID);
                m_isDataDirty = false;

                m_gain_graph.Clear();
                m_phase_graph.Clear();
                m_Display.DrawNotchFilterDisplay(m_nCurSpindleID);
            }
            else
            {
                m_isDataDirty = true;
            }
        }

        /// <summary>
        /// Returns until identification has finished, then stops the timer. Success draws the
        /// result, the filter curve and the maximum resonance data before stopping identify mode,
        /// while failure shows a message. Save and Run are enabled again either way.
        /// </summary>
        void m_tmrGetGainFinish_Tick(object sender, EventArgs e)
        {
            if (!m_Filter.IsIdentifyFinished(m_nCurSpindleID))
                return;

            m_tmrGetGainFinish.Enabled = false;

            if (m_Filter.IsIdentifySuccess(m_nCurSpindleID))
            {
                m_Display.DrawResultDataDisplay(m_nCurSpindleID);
                m_Display.DrawNotchFilterDisplay(m_nCurSpindleID);
                m_Display.ShowMaxResonanceData(m_nCurSpindleID);
                m_Filter.StopIdentify(m_nCurSpindleID);
            }
            else
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Resonance::IdentifyFail"));
            }

            Sys.Fenubar.Button["SaveSpdNotchFilterData"].Enable();
            Sys.Fenubar.Button["RunSpindleIdentify"].Enable();
        }

        void m_tmr_UPdateListBox_Tick(object sender, EventArgs e)
        {
            if (m_ListBox == null)
                return;
            if (m_ListBox.Items.Count == 0)
                return;

            int nLineNo;
            // The executing line number is read for the group picked in the setting page.
            nLineNo = Cnc.State.CurrentExecuteBlockLineno(m_Display.GetComponentValue("ListInp_Setting_AxisGroup"));
            if (Machine.Param.isEnableAxesGroup())
                m_ListBox.SelectedIndex = Math.Max(nLineNo - 2, 0);
            else
                m_ListBox.SelectedIndex = Math.Max(nLineNo - 1, 0);
        }
    }
}
