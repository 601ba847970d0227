/*
 * Runs a ball-bar circular test screen. It collects the test plane, radius, feed rate and unit
 * choice from browser inputs, builds NC code from them, and plots the returned path on an
 * OCBallBar graph with the measured figures beside it. The constructor runs InitAdjustVariables,
 * which creates the list box and graph, resolves the X, Y and Z axis IDs, the usable planes, the
 * template and the precision, and sets up the parameter zones. Show must run before code
 * generation, because it fills Inp_AdjustVar1 and the unit inputs that GetCurrentAxisID, the
 * parameter display and the code builders read. Serial servo parameters load later from a timer,
 * and m_bSerialPDReady lets them be shown and edited only once two devices have loaded. When a
 * result arrives, ShowAdjustResult trims the sampled points to one revolution, draws them and
 * converts the graph's figures to the chosen unit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.ParamEnum;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    /// <summary>
    /// The adjustment display of BallBar.
    /// </summary>
    class BallBarAdjustDisplay : AdjustDisplayBase
    {
        #region Const Variable
        /// <summary>
        /// Both parameter zones take this count as their axis dimension; their cells are indexed by
        /// axis IDs from GetCurrentAxisID and by serial device ID minus one.
        /// </summary>
        const int MAX_SUPPORT_AXES_NUM = 3;
        /// <summary>
        /// Property keys of the unit labels that UpdateInputUnitDisplay rewrites whenever the unit
        /// mode changes.
        /// </summary>
        const string LAB_RADIUS_UNIT = "Lab_AdjustVar4_Unit.Caption";
        const string LAB_FEED_RATE_UNIT = "Lab_AdjustVar5_1Unit.Caption";
        const string LAB_RESOLUTION_UNIT = "Lab_DbgUnit1.Caption";
        const string LAB_ROUNDNESS_UNIT = "Lab_DbgUnit2.Caption";
        const string LAB_AVG_RADIUS_UNIT = "Lab_DbgUnit3.Caption";
        /// <summary>
        /// Divides the dialog's millimetre defaults and limits into inches; INCH_TO_UM below
        /// converts the graph's raw figures, which the metric branch shows as micrometres.
        /// </summary>
        const double INCH_TO_MM = 25.4;
        const double INCH_TO_UM = 25400.0;
        #endregion Const Variable

        #region Member Variable
        /// <summary>
        /// Polls once a second until the serial parameter schema is ready; it is created only on
        /// serial-servo machines, so it stays null otherwise.
        /// </summary>
        private Timer m_tmrPreloadSerialParamer;
        private OCBallBar m_BallBar;
        /// <summary>
        /// Set only by the timer tick, once at least two devices have serial parameters loaded;
        /// until then the serial inputs show "-" and edits to them are ignored.
        /// </summary>
        private bool m_bSerialPDReady;

        //Criteria Variable
        /// <summary>
        /// To construct Plane ListItem.
        /// </summary>
        List<String> m_szPlaneList = new List<string>();
        /// <summary>
        /// m_szPlaneIDList for setting the input value.
        /// </summary>
        List<String> m_szPlaneIdList = new List<string>();
        /// <summary>
        /// Axis IDs are resolved by name once at construction; GetCurrentAxisID maps the selected
        /// plane onto them, and SaveSerialParam saves parameters for the enabled ones.
        /// </summary>
        int m_AxisID_X;
        int m_AxisID_Y;
        int m_AxisID_Z;
        /// <summary>
        /// Refreshed by UpdateDiameterType just before code generation; a diameter-type axis gets
        /// its home-point coordinate doubled.
        /// </summary>
        bool m_isAxisX_DiameterType;
        bool m_isAxisY_DiameterType;
        bool m_isAxisZ_DiameterType;
        /// <summary>
        /// Unit mode picked in the dialog. Show seeds it from the system mode and Inp_AdjustVar6
        /// changes it; it selects the unit labels, the input defaults and the conversion of
        /// results.
        /// </summary>
        Machine.UnitMode.Mode m_adjustSettingSystemUnitMode;

        //ReadOnly Variable
        /// <summary>
        /// To construct the SystemParameter Zone that refer to.
        /// </summary>
        ParamDescriptorZone m_SysPDZone = new ParamDescriptorZone(
            ParamEnum.EParamType.CNC, MAX_SUPPORT_AXES_NUM, 4);
        /// <summary>
        /// To construct the SerialParameter Zone that refer to.
        /// </summary>
        ParamDescriptorZone m_SerialPDZone = new ParamDescriptorZone(
            ParamEnum.EParamType.SerialParam, MAX_SUPPORT_AXES_NUM, 3);
        /// <summary>
        /// Serial parameter names that the timer tick loads into rows 0, 1 and 2 of m_SerialPDZone
        /// for each device.
        /// </summary>
        string m_szSpeedGain = "Pn100";
        string m_szSpeedIntTime = "Pn101";
        string m_szPosGain = "Pn102";
        /// <summary>
        /// Program template chosen by InitBallBarTemplate from the control type; it stays empty for
        /// control types that method does not list.
        /// </summary>
        string m_szControlTypeTemplate = "";
        /// <summary>
        /// Scale and number format set by InitControlPrecision. The radius and feed rate are
        /// multiplied by the factor and printed with the format; with an empty format, ToString
        /// falls back to general formatting.
        /// </summary>
        double m_PrecisionFactor = 1.0;
        string m_szPrecisionDigit = "";
        /// <summary>
        /// The unit selector items and the unit NC code both use GetNcCode with its first character
        /// removed, so the selector value set in Show matches one of the items.
        /// </summary>
        string m_szInputUnitListItem = "";
        string m_szCncInputUnitNcCode = "";
        #endregion Member Variable
        
        #region Constructor And Virtual Method
        /// <summary>
        /// The page path is set before InitAdjustVariables, which adds the list box and graph to
        /// the browser's controls.
        /// </summary>
        public BallBarAdjustDisplay(OCBrowser OCB) : base(OCB)
        {
            m_szPageName = Paths.Res.RePath("Screen\\AdjustApplication\\Brw_AdjustApplication_BallBar.xml");
            InitAdjustVariables();
        }

        /// <summary>
        /// ValueChanged psevent.
        /// </summary>
        /// <param name="szComponentName"></param>
        public override void OCB_OnValueChanged(string szComponentName)
        {
            // Choosing another plane changes which two axes the parameter columns show, so the
            // parameter cells are reloaded.
            if (szComponentName.StartsWith("Inp_AdjustVar1"))
            {
                ShowParamDescriptor();
            }
            
            if (szComponentName.StartsWith("Inp_AdjustVar6"))
            {
                // Only these unit codes change the mode. Any other value keeps the current mode,
                // but the unit labels and the input defaults are still rewritten below.
                switch (m_ocbBrowser.ComponentProperty["Inp_AdjustVar6.Value"])
                {
                default:
                    break;
                case "20":
                case "70":
                    m_adjustSettingSystemUnitMode = Machine.UnitMode.Mode.Inch;
                    break;
                case "21":
                case "71": 
                    m_adjustSettingSystemUnitMode = Machine.UnitMode.Mode.Metric; 
                    break;
                }
                // This rewrites Inp_AdjustVar4 and Inp_AdjustVar5 with defaults in the new unit,
                // so values typed before the switch are replaced.
                UpdateInputUnitDisplay();
            }
            else if (szComponentName.StartsWith("Inp_SysParamAxis") ||
                     szComponentName.StartsWith("Inp_SerialParamAxis"))
            {
                // An edited parameter cell is stored back into its zone at once, so the value
                // reappears when a plane change redraws the cells.
                SetParamValueToPD(szComponentName, m_ocbBrowser.ComponentProperty[szComponentName + ".Value"]);
            }
        }

        /// <summary>
        /// Show adjust dialog overridable function.
        /// </summary>
        /// <returns></returns>
        public override bool Show()
        {
            base.Show();
            // base.Show has already run, so the base part is shown even when no plane exists and
            // Show reports failure.
            if (m_szPlaneIdList.Count == 0)
            {
                return false;
            }

            // Initial Items.
            m_ocbBrowser.ComponentProperty["Inp_AdjustVar1.ListItems"]
                = ConstructListItemString(m_szPlaneList, m_szPlaneIdList);
            // The plane must be set before ShowParamDescriptor runs, because GetCurrentAxisID
            // reads this value; the first plane found is the default.
            m_ocbBrowser.ComponentProperty["Inp_AdjustVar1.Value"] = m_szPlaneIdList[0];

            // Resets the dialog's unit mode to the system unit mode each time the dialog opens, so
            // the previous choice is dropped.
            SetUnitNcCode();
            m_ocbBrowser.ComponentProperty["Inp_AdjustVar6.ListItems"] = m_szInputUnitListItem;
            m_ocbBrowser.ComponentProperty["Inp_AdjustVar6.Value"] = m_szCncInputUnitNcCode;
            UpdateInputUnitDisplay();
            ShowParamDescriptor();

            // Raised to the front of the browser's controls; ExitAdjust hides them and sends them
            // back again.
            m_ListBox.BringToFront();
            m_BallBar.BringToFront();
            return true;
        }

        /// <summary>
        /// ExitAdjust overridable function.
        /// </summary>
        public override void ExitAdjust()
        {
            // Inital the result label.
            ClearAdjustResult();
            // Clear the ListBox.
            m_ListBox.Visible = false;
            // Mirrors Show, which brought the list box and graph to the front.
            m_ListBox.SendToBack();
            m_ListBox.Items.Clear();
            // Clear the graph.
            m_BallBar.Visible = false;
            m_BallBar.SendToBack();
            // Reset the member NC Code.
            m_szNcCode = "";
            // Base Exit.
            base.ExitAdjust();
        }

        /// <summary>
        /// Returns the 1-based IDs of the plane's two axes, first column first, and titles the
        /// graph axes with their names. With X, Y and Z at IDs 0, 1 and 2 and plane "18", the list
        /// is 3 then 1.
        /// </summary>
        public override List<object> GetAdjustParamList()
        {
            List<object> axisList = new List<object>();

            // Axis id form 1 to n, so need to plus 1.
            axisList.Add(GetCurrentAxisID(0) + 1);
            axisList.Add(GetCurrentAxisID(1) + 1);
            
            // Initial the OCBallBar.
            m_BallBar.XLineTitle = Machine.Axis.GetName(GetCurrentAxisID(0));
            m_BallBar.YLineTitle = Machine.Axis.GetName(GetCurrentAxisID(1));

            return axisList;
        }
        
        /// <summary>
        /// Builds m_szNcCode by filling the template with two lists. The first holds the raw text
        /// of Inp_AdjustVar1 to Inp_AdjustVar6. The second holds four computed strings in a fixed
        /// order: home point, feed rate, arc offset and unit code.
        /// </summary>
        public override bool GenerateAdjustCode()
        {
            List<string> szProgCodeInput = new List<string>();
            List<string> szProgCodeCnst = new List<string>();
            
            for (int i = 1; i <= m_nProgInputNum; i++ )
            {
                string sz = String.Format("Inp_AdjustVar{0}.Value", i);
                szProgCodeInput.Add(m_ocbBrowser.ComponentProperty[sz]);
            }

            // Retrive Variable for Home Point
            string Plane = m_ocbBrowser.ComponentProperty["Inp_AdjustVar1.Value"];
            // Double.Parse uses the current culture and throws FormatException when the field text
            // is not a number.
            double Radius = Double.Parse(m_ocbBrowser.ComponentProperty["Inp_AdjustVar4.Value"]);

            // Update DiameterType
            UpdateDiameterType();

            // Retrive Code for constrol
            szProgCodeCnst.Add(GenerateHomePointCode(Plane, Radius));
            szProgCodeCnst.Add(GenerateFeedRateCode());
            szProgCodeCnst.Add(GenerateBallBarCode(Plane, Radius));
            // This is the unit code set from the system mode in Show. Picking another unit changes
            // m_adjustSettingSystemUnitMode but not this string, while the picked value itself
            // goes into the input list as Inp_AdjustVar6.
            szProgCodeCnst.Add(m_szCncInputUnitNcCode);

            // Retrive Code and sen to Member NC.
            m_szNcCode = RetrieveCodeFromInputLists(szProgCodeInput, szProgCodeCnst, m_szControlTypeTemplate);
            return true;
        }

        /// <summary>
        /// The old curve and result labels are cleared before a new run, so they are not left
        /// beside the next result.
        /// </summary>
        public override bool ExecuteAdjustment()
        {
            ClearAdjustResult();
            return base.ExecuteAdjustment();
        }

        #endregion Constructor And Virtual Method

        #region Public Interface
        /// <summary>
        /// The result labels are read from the graph again after each zoom; both zoom methods do
        /// nothing before the graph exists.
        /// </summary>
        public void ZoomIn()
        {
            if (m_BallBar == null) return;
            m_BallBar.ZoomIn();
            UpdateResultDisplay();
        }

        public void ZoomOut()
        {
            if (m_BallBar == null) return;
            m_BallBar.ZoomOut();
            UpdateResultDisplay();
        }

        /// <summary>
        /// Saves serial parameters for each enabled X, Y and Z axis using 1-based IDs; for example,
        /// with X at 0 and Y at 1 enabled and Z disabled, the list is 1, 2. Only a FAIL result
        /// returns false.
        /// </summary>
        public override bool SaveSerialParam()
        {
            IServoInfo servoInfo = Machine.SerialServo.GetServoInfo(
                                    default(SerialServoEnum.AxisType));
            List<int> paraIDs = new List<int>();

            // Parameter ID is from 1 to n, axis id is from 0 to n, so need to plus 1.
            if (Machine.Axis.isEnable(m_AxisID_X)) paraIDs.Add(m_AxisID_X + 1);
            if (Machine.Axis.isEnable(m_AxisID_Y)) paraIDs.Add(m_AxisID_Y + 1);
            if (Machine.Axis.isEnable(m_AxisID_Z)) paraIDs.Add(m_AxisID_Z + 1);

            SerialServoEnum.EParamSaveResult result = servoInfo.SaveSerialParam(paraIDs, false);

            if (result == SerialServoEnum.EParamSaveResult.FAIL)
            {
                return false;
            }
            return true;
        }

        #endregion Public Interface

        //# ================ Private Function ======================= #
        #region Initial Adjust Variable
        private void InitAdjustVariables()
        {
            // These six inputs are the ones GenerateAdjustCode reads into the program.
            m_nProgInputNum = 6;
            // Initial the ListBox.
            m_ListBox = new ListBox();
            // Sizes and positions go through ReLayout and the font size is multiplied by
            // ScreenStretch, so the list box follows the screen scale.
            m_ListBox.Size = ReLayout.Size(173, 238);
            m_ListBox.Location = ReLayout.Point(2, 265);
            m_ListBox.ForeColor = Color.FromArgb(51, 204, 102);
            m_ListBox.BackColor = Color.Black;
            m_ListBox.Font = new Font(MMIConfig.ProgFontType, 14f * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            m_ocbBrowser.Controls.Add(m_ListBox);

            // Initial the OCBallBar.
            m_BallBar = new OCBallBar(298, 298);
            m_BallBar.Size = ReLayout.Size(298,298);
            m_BallBar.Location = ReLayout.Point(500, 170);
            m_BallBar.GraphBackColor = Color.Black;
            m_BallBar.GridLineColor = Color.White;
            m_BallBar.CircleColor = Color.White;
            m_ocbBrowser.Controls.Add(m_BallBar);

            // Initial the AdjustResult Count.
            m_nAdjustResultNum = 3;

            // Updata SerialPDReady flag.
            m_bSerialPDReady = false;

            // Updata AxisID.
            m_AxisID_X = Machine.Axis.GetID("X");
            m_AxisID_Y = Machine.Axis.GetID("Y");
            m_AxisID_Z = Machine.Axis.GetID("Z");

            // Initial plane info.
            InitPlaneInfo();
            // Initial the ball bar template.
            InitBallBarTemplate();
            // Initial the control precision(B0.10).
            InitControlPrecision();

            // Built once here and placed into Inp_AdjustVar6 on every Show.
            ConstructInputUnitListItem();

            // Add ParamDescriptor to the UI.
            ConstructParamDescriptor();
            
        }

        /// <summary>
        /// Plane names and their IDs are computed once; Show returns false when no ID was produced.
        /// </summary>
        private void InitPlaneInfo()
        {
            m_szPlaneList = GetPlaneList();
            m_szPlaneIdList = GetPlaneIdList(m_szPlaneList);
        }

        private void InitBallBarTemplate()
        {
            // Control types 1 and 3 share a template; any other value leaves the template empty.
            switch (Machine.Param.ControlType)
            {
            default:
                break;
            case  0:
                m_szControlTypeTemplate = "BallBarAdjust_MILL";
                break;
		    case  1:
                m_szControlTypeTemplate = "BallBarAdjust_LATHE_Type_B_C";
                break;
		    case  2:
                m_szControlTypeTemplate = "BallBarAdjust_LATHE_Type_A";
				break;
			case  3:
                m_szControlTypeTemplate = "BallBarAdjust_LATHE_Type_B_C";
				break;
            }
        }

        private void InitControlPrecision()
        {
            // With value 1, a radius of 100 becomes 1000 and prints as "1000.00"; with 3, it
            // becomes 10 and prints as "10.0000". Other values keep factor 1.0 and an empty
            // format.
            switch (Machine.Param.CtrlPrecision)
            {
            default:
                break;
            case 1:
                m_PrecisionFactor = 10.0;
                m_szPrecisionDigit = "F2";
                break;
            case 2:
                m_PrecisionFactor = 1.0;
                m_szPrecisionDigit = "F3";
                break;
            case 3:
                m_PrecisionFactor = 0.1;
                m_szPrecisionDigit = "F4";
                break;
            }
        }
        
        //# ================ About Diameter Type ======================= #
        private void UpdateDiameterType()
        {
            // Diameter type is looked up by axis name and only affects the home point.
            m_isAxisX_DiameterType = Machine.Axis.isDiameterType("X");
            m_isAxisY_DiameterType = Machine.Axis.isDiameterType("Y");
            m_isAxisZ_DiameterType = Machine.Axis.isDiameterType("Z");
        }
        #endregion Initial Adjust Variable

        #region Display Method

        private void SetUnitNcCode()
        {
            // Substring(1) drops the first character of the NC code, giving the same form as the
            // selector items from ConstructInputUnitListItem.
            m_adjustSettingSystemUnitMode = Machine.UnitMode.SystemUnitMode;
            m_szCncInputUnitNcCode = Machine.UnitMode.GetNcCode(m_adjustSettingSystemUnitMode).Substring(1);
        }

        void ClearAdjustResult()
        {
            // Clears the graph and blanks Lab_DbgResult1 up to Lab_DbgResult3, the count set in
            // m_nAdjustResultNum.
            m_BallBar.Clear();

            string sz = "";
            for (int i = 0; i < m_nAdjustResultNum; i++)
            {
                sz = String.Format("Lab_DbgResult{0}.Caption", i+1);
                m_ocbBrowser.ComponentProperty[sz] = "";
            }
        }

        /// <summary>
        /// Update the display of result.
        /// </summary>
        private void UpdateResultDisplay()
        {
            // Metric shows resolution and roundness unchanged and divides the average radius by
            // 1000. Inch divides all three by 25400. Example: an average radius of 50000 shows as
            // 50.000000 in metric or 1.968504 in inch, matching the labels set by
            // UpdateInputUnitDisplay.
            if (m_BallBar == null) return;

            double resolution   = m_BallBar.Resolution;
            double roundNess    = m_BallBar.RoundNess;
            double avgRadius    = m_BallBar.AverageRadius;

            if(m_adjustSettingSystemUnitMode == Machine.UnitMode.Mode.Metric)
            {
                avgRadius = avgRadius / 1000.0;
            }
            else //m_adjustSettingSystemUnitMode == Mode.Inch
            {
                resolution  =  resolution / INCH_TO_UM;
                roundNess   =  roundNess  / INCH_TO_UM;
                avgRadius   =  avgRadius  / INCH_TO_UM;
            }

            m_ocbBrowser.ComponentProperty["Lab_DbgResult1.Caption"] = resolution.ToString("F6");
            m_ocbBrowser.ComponentProperty["Lab_DbgResult2.Caption"] = roundNess.ToString("F6");
            m_ocbBrowser.ComponentProperty["Lab_DbgResult3.Caption"] = avgRadius.ToString("F6");
        }

        void UpdateInputUnitDisplay()
        {
            // Defaults and limits are in millimetres, and inch mode divides each by 25.4. With
            // format F3 in inch mode, the range reads "0.039~393.661", the radius default "3.937"
            // and the feed default "39.370". The range always uses F3, whatever the precision.
            double radiusDefaultFeedRate = 100.0;
            double bellBarDefaultFeedRate = 1000.0;
            double radiusLowerLimit = 1.0;
            double radiusUpperLimit = 9999.0;

            if (m_adjustSettingSystemUnitMode == Machine.UnitMode.Mode.Metric)
            {
                m_ocbBrowser.ComponentProperty[LAB_RADIUS_UNIT] = "mm";
                m_ocbBrowser.ComponentProperty[LAB_FEED_RATE_UNIT] = "mm";
                m_ocbBrowser.ComponentProperty[LAB_RESOLUTION_UNIT] = "um";
                m_ocbBrowser.ComponentProperty[LAB_ROUNDNESS_UNIT] = "um";
                m_ocbBrowser.ComponentProperty[LAB_AVG_RADIUS_UNIT] = "mm";
            }
            else
            {
                m_ocbBrowser.ComponentProperty[LAB_RADIUS_UNIT] = "inch";
                m_ocbBrowser.ComponentProperty[LAB_FEED_RATE_UNIT] = "inch";
                m_ocbBrowser.ComponentProperty[LAB_RESOLUTION_UNIT] = "inch";
                m_ocbBrowser.ComponentProperty[LAB_ROUNDNESS_UNIT] = "inch";
                m_ocbBrowser.ComponentProperty[LAB_AVG_RADIUS_UNIT] = "inch";

                radiusDefaultFeedRate /= INCH_TO_MM;
                bellBarDefaultFeedRate /= INCH_TO_MM;
                radiusLowerLimit /= INCH_TO_MM;
                radiusUpperLimit /= INCH_TO_MM;
            }

            string sz = string.Format("{0:F3}~{1:F3}", radiusLowerLimit, radiusUpperLimit);
            m_ocbBrowser.ComponentProperty["Inp_AdjustVar4.InputRange"] = sz;
            m_ocbBrowser.ComponentProperty["Inp_AdjustVar4.Value"] = radiusDefaultFeedRate.ToString(m_szPrecisionDigit);

            // The feed-rate input reuses the radius range string.
            m_ocbBrowser.ComponentProperty["Inp_AdjustVar5.InputRange"] = sz;
            m_ocbBrowser.ComponentProperty["Inp_AdjustVar5.Value"] = bellBarDefaultFeedRate.ToString(m_szPrecisionDigit);
        }

        #region Show Serialparameter

        /// <summary>
        /// To refreash the Show content with new axes content.
        /// </summary>
        private void ShowParamDescriptor()
        {
            // Fills two columns, one per axis of the selected plane, with system parameter ranges
            // and values. On serial-servo machines it also fills the serial cells. Before
            // m_bSerialPDReady these cells show a disabled "-" in String format; after it they
            // switch to Long format with range and value from m_SerialPDZone.
            if (Machine.isSerialServo)
            {
                EnVisibleSerialParamTitle();
            }

            for (int nColNo = 0; nColNo < 2; nColNo++)
            {
                // To get real axis id.
                int nAxisID = GetCurrentAxisID(nColNo);
                string sz;

                // Assign Label content.
                sz = string.Format("Lab_SysParamAxis{0}.Caption", nColNo + 1);
                m_ocbBrowser.ComponentProperty[sz] = Machine.Axis.GetName(nAxisID, true);

                for (int nRowNo = 0; nRowNo < m_SysPDZone.RowSize; nRowNo++)
                {
                    // To Initial Input Range and Content.
                    string szParamNameRange, szParamNameValue;
                    szParamNameRange = string.Format("Inp_SysParamAxis{0}_{1}.InputRange", nColNo + 1, nRowNo + 1);
                    szParamNameValue = string.Format("Inp_SysParamAxis{0}_{1}.Value", nColNo + 1, nRowNo + 1);

                    // Cells are read by the real axis ID, not the column number, so a cell shows
                    // under whichever column its axis lands in for the current plane.
                    m_ocbBrowser.ComponentProperty[szParamNameRange] = m_SysPDZone[nAxisID, nRowNo].Range;
                    m_ocbBrowser.ComponentProperty[szParamNameValue] = m_SysPDZone[nAxisID, nRowNo].Value.ToString();
                }

                #region Serial Parameter
                if (Machine.isSerialServo)
                {
                    // To visible SerialParam on UI.
                    string szParamName;

                    szParamName = string.Format("Lab_SerialParamAxis{0}.Visible", nColNo + 1);
                    sz = string.Format("Lab_SerialParamAxis{0}.Caption", nColNo + 1);

                    // Visible the label and set the content.
                    m_ocbBrowser.ComponentProperty[szParamName] = "True";
                    m_ocbBrowser.ComponentProperty[sz] = Machine.Axis.GetName(nAxisID, true);

                    for (int nRowNo = 0; nRowNo < m_SerialPDZone.RowSize; nRowNo++)
                    {
                        // OCD Setting : Visible The parameter.
                        string szParamNameVisible, szParamNameEnabled;
                        string szParamNameRange, szParamNameValue, szParamNameInputFormat;

                        szParamNameVisible = string.Format("Inp_SerialParamAxis{0}_{1}.Visible", nColNo + 1, nRowNo + 1);
                        m_ocbBrowser.ComponentProperty[szParamNameVisible] = "True";

                        szParamNameInputFormat = string.Format("Inp_SerialParamAxis{0}_{1}.InputFormat", nColNo + 1, nRowNo + 1);
                        szParamNameRange = string.Format("Inp_SerialParamAxis{0}_{1}.InputRange", nColNo + 1, nRowNo + 1);
                        szParamNameValue = string.Format("Inp_SerialParamAxis{0}_{1}.Value", nColNo + 1, nRowNo + 1);
                        szParamNameEnabled = string.Format("Inp_SerialParamAxis{0}_{1}.Enabled", nColNo + 1, nRowNo + 1);
                        
                        // If serial parameter adjust is not ready. Display "-" and disable the component.
                        if (!m_bSerialPDReady)
                        {
                            // The format is String while "-" is shown and is set back to Long when
                            // loaded values are shown.
                            m_ocbBrowser.ComponentProperty[szParamNameRange] = "";
                            m_ocbBrowser.ComponentProperty[szParamNameInputFormat] = "String";
                            m_ocbBrowser.ComponentProperty[szParamNameValue] = "-";
                            m_ocbBrowser.ComponentProperty[szParamNameEnabled] = "False";
                        }
                        // If serial parameter adjust data is ready.
                        else
                        {
                            m_ocbBrowser.ComponentProperty[szParamNameInputFormat] = "Long";
                            m_ocbBrowser.ComponentProperty[szParamNameRange] = m_SerialPDZone[nAxisID, nRowNo].Range;
                            m_ocbBrowser.ComponentProperty[szParamNameValue] = m_SerialPDZone[nAxisID, nRowNo].Value.ToString();
                            m_ocbBrowser.ComponentProperty[szParamNameEnabled] = "True";
                        }
                    }
                }
                #endregion Serial Parameter
            }
        }

        #endregion Show Serialparameter
        #endregion Display Method

        #region Get Axis Data

        private List<String> GetPlaneList()
        {
            // Checks the axis pairs (0,1), (1,2) and (2,0); a pair counts when both axes are
            // enabled and both names contain X, Y or Z. The joined names are normalised to "XY",
            // "YZ" or "ZX", and any other join is added unchanged. With X, Y and Z at 0, 1 and 2
            // all enabled, this gives XY, YZ, ZX; with only X and Z at 0 and 1, it gives ZX.
            List<String> szPlaneList = new List<string>();
            // IsMatch finds the letter anywhere in the name, not only as the whole name.
            Regex regX = new Regex("X|Y|Z");
            for (int index = 0; index < 3; index++)
            {
                int i = index;
                int j = (index + 1) % 3;
                string a = Machine.Axis.GetName(i, true);
                string b = Machine.Axis.GetName(j, true);

                if (Machine.Axis.isEnable(i) && Machine.Axis.isEnable(j) &&
                    regX.IsMatch(a) && regX.IsMatch(b))
                {
                    string szPlane = String.Format("{0}{1}", a, b);
                    switch (szPlane)
                    {
                        case "XY":
                        case "YX":
                            szPlane = "XY";
                            break;
                        case "YZ":
                        case "ZY":
                            szPlane = "YZ";
                            break;
                        case "XZ":
                        case "ZX":
                            szPlane = "ZX";
                            break;
                    }
                    szPlaneList.Add(szPlane);
                }
            }
            return szPlaneList;
        }

        private List<String> GetPlaneIdList(List<String> szPlaneList)
        {
            // Maps XY to "17", ZX to "18" and YZ to "19", the values that GetCurrentAxisID and the
            // code builders switch on. Names without a case get no ID, and a null list returns
            // null.
            if (szPlaneList == null) return null;
            List<String> szPlaneIdList = new List<string>();

            for (int nIterator = 0; nIterator < szPlaneList.Count; nIterator++)
            {
                switch (szPlaneList[nIterator])
                {
                    case "XY":
                        szPlaneIdList.Add("17");
                        break;
                    case "ZX":
                        szPlaneIdList.Add("18");
                        break;
                    case "YZ":
                        szPlaneIdList.Add("19");
                        break;
                }
            }
            return szPlaneIdList;
        }

        #endregion Get Axis Data

        #region About ParamDscriptor
        
        /// <summary>
        /// System descriptors are loaded here every time; serial ones are loaded later by the
        /// timer, and only on serial-servo machines.
        /// </summary>
        private void ConstructParamDescriptor()
        {
            ConstructSysParamDescriptor();

            if (Machine.isSerialServo)
            {
                ConstructSerialParamDescriptor();
            }
        }

        private void ConstructInputUnitListItem()
        {
            // Item text comes from localized resources, metric first and inch second, paired by
            // position with their NC codes.
            List<string> szListItem = new List<string>();
            List<string> szListItemNcCode = new List<string>();
            string szMetricLocalized = Calleno.OpenCNC.ResMap.Lookup("Browser::Tapping::Caption::Lab_AdjustVar6_1::Metric");
            string szInchLocalized = Calleno.OpenCNC.ResMap.Lookup("Browser::Tapping::Caption::Lab_AdjustVar6_2::Inch");
            szListItem.Add(szMetricLocalized);
            szListItem.Add(szInchLocalized);
            szListItemNcCode.Add(Machine.UnitMode.GetNcCode(Machine.UnitMode.Mode.Metric).Substring(1));
            szListItemNcCode.Add(Machine.UnitMode.GetNcCode(Machine.UnitMode.Mode.Inch).Substring(1));
            m_szInputUnitListItem = ConstructListItemString(szListItem, szListItemNcCode);
        }

        private void ConstructSysParamDescriptor()
        {
            // ParamFilter picks the "BallBar Adjust" parameters from the schema.
            // IndexArray2D[row][col] gives the schema index for each zone cell, and the cell
            // receives that parameter's number as text plus its spec.
            TParamSpec[] cstParamSpec = Cnc.Param.GetSchema();
            ParamFilter pf = new ParamFilter(
                cstParamSpec,
                Paths.Res.RePath("\\Common\\AdjustParam.Xml"),
                "BallBar Adjust",
                false);

            // m_SysPDZone.RowSize is variables size of zone,
            // m_SysPDZone.ColSize is same as MaxSupportAxes
            for (int nRow = 0; nRow < m_SysPDZone.RowSize; nRow++)
            {
                for (int nCol = 0; nCol < m_SysPDZone.ColSize; nCol++)
                {
                    m_SysPDZone[nCol, nRow].LoadParamInfo( 
                        cstParamSpec[pf.IndexArray2D[nRow][nCol]].No.ToString(),
                        cstParamSpec[pf.IndexArray2D[nRow][nCol]]);
                }
            }
        }

        private void ConstructSerialParamDescriptor()
        {
            // To create a Timer to recieved the Download Data.
            m_tmrPreloadSerialParamer = new Timer();
            m_tmrPreloadSerialParamer.Interval = 1000;
            m_tmrPreloadSerialParamer.Tick += new
                EventHandler(m_tmrPreloadSerialParamer_Tick);
            m_tmrPreloadSerialParamer.Enabled = true;
        }

        void m_tmrPreloadSerialParamer_Tick(object sender, EventArgs e)
        {
            // Wait until the serial parameter schema is ready.
            if (!Machine.SerialServo.isSchemaReady) return;
            
            // Stopped before loading, so loading runs on one tick only; if it ends with fewer than
            // two devices, the timer is not restarted.
            m_tmrPreloadSerialParamer.Enabled = false;

            #region Serial Parameter Initialial
            // GetNumber And ID Array.
            int axisNum = Cnc.GetSvoDevNum(default(SerialServoEnum.AxisType));
            // Device IDs are treated here as 1-based; column AxisID - 1 in the zone holds that
            // device's cells.
            int[] ary = Cnc.GetSvoDevIDArray(default(SerialServoEnum.AxisType), axisNum);

            int serialPDReadyCount = 0;
            for (int nRowNo = 0; nRowNo < axisNum; nRowNo++)
            {
                int AxisID = ary[nRowNo];
                // Only the X, Y and Z axes (1 to 3) are supported.
                if (AxisID < 1 || AxisID > 3)
                    continue;

                // To get VendorID.
                SerialServoEnum.EVendorID vendorID = (SerialServoEnum.EVendorID)
                    Cnc.AxisVar[default(SerialServoEnum.AxisType), AxisID, 6];

                // Only the vendor IDs listed here go on to loading; any other vendor skips the
                // device and leaves its cells unloaded.
                SerialServoEnum.EVendorID tVendorID = vendorID;
                switch (tVendorID)
                {
                    // TSB
                    case SerialServoEnum.EVendorID.VID_COPLEY:
                    case SerialServoEnum.EVendorID.VID_COPLEY_PRT:
                    case SerialServoEnum.EVendorID.VID_COPLEY_WITH_CUSTOM_PL:
                        break;
                        
                    // AB
                    case SerialServoEnum.EVendorID.VID_ALLEN_BRADLEY:
                    case SerialServoEnum.EVendorID.VID_ALLEN_BRADLEY_VND_DRIVE:
                    case SerialServoEnum.EVendorID.VID_ALLEN_BRADLEY_C2:
                    case SerialServoEnum.EVendorID.VID_ALLEN_BRADLEY_C3:
                    case SerialServoEnum.EVendorID.VID_ALLEN_BRADLEY_C4:
                        break;
                    default:
                        continue;
                }

                SerialParamSchemaList paramSchemaList =
                    DriverInfoAPI.GetDriverInfoByVendorID(
                    default(SerialServoEnum.AxisType), vendorID);

                // If the vendor does not support ,visible false, preload fail, display denied.
                if (paramSchemaList == null) continue;

                serialPDReadyCount++;
                // The zone is indexed by the 0-based axis ID (AxisID - 1). This method and
                // ShowParamDescriptor, which reads by axis ID, must agree on that column order.
                m_SerialPDZone[AxisID - 1, 0].LoadParamInfo(m_szSpeedGain, paramSchemaList, AxisID);
                m_SerialPDZone[AxisID - 1, 1].LoadParamInfo(m_szSpeedIntTime, paramSchemaList, AxisID);
                m_SerialPDZone[AxisID - 1, 2].LoadParamInfo(m_szPosGain, paramSchemaList, AxisID);
            }

            // With fewer than two loaded devices the flag stays false, so the serial cells keep
            // showing "-".
            if (serialPDReadyCount < 2) return;

            m_bSerialPDReady = true;
            // Redraws so the serial cells switch from "-" to the loaded values.
            ShowParamDescriptor();
            #endregion Serial Parameter Initialial
        }

        void EnVisibleSerialParamTitle()
        {
            // Shows the serial parameter title and the three row labels; nothing in this class
            // hides them again.
            m_ocbBrowser.ComponentProperty["Lab_AdjustSerialParamTitle.Visible"] = "True";
            m_ocbBrowser.ComponentProperty["Lab_AdjustSerialParam1.Visible"] = "True";
            m_ocbBrowser.ComponentProperty["Lab_AdjustSerialParam2.Visible"] = "True";
            m_ocbBrowser.ComponentProperty["Lab_AdjustSerialParam3.Visible"] = "True";
        }

        void SetParamValueToPD(string szComponentName, string szInputValue)
        {
            if (szComponentName.StartsWith("Inp_SysParamAxis"))
            {
                // Column and row are read at fixed positions after the prefix, so each must be one
                // digit. Example: "Inp_SysParamAxis2_3" gives column 1 and row 2, and the column
                // is mapped to the plane's axis before storing.
                int nColNo = Num.FastIntParse(szComponentName.Substring(16, 1)) - 1;
                int nRowNo = Num.FastIntParse(szComponentName.Substring(18, 1)) - 1;
                int nAxisID = GetCurrentAxisID(nColNo);
                m_SysPDZone[nAxisID, nRowNo].Value = Num.FastIntParse(szInputValue);
                return;
            }

            // Serial cells are ignored until loaded, while system cells are always stored.
            if(!m_bSerialPDReady) return;
            if (szComponentName.StartsWith("Inp_SerialParamAxis"))
            {
                // Example: "Inp_SerialParamAxis1_2" gives column 0 and row 1.
                int nColNo = Num.FastIntParse(szComponentName.Substring(19, 1)) - 1;
                int nRowNo = Num.FastIntParse(szComponentName.Substring(21, 1)) - 1;
                int nAxisID = GetCurrentAxisID(nColNo);
                m_SerialPDZone[nAxisID, nRowNo].Value = Num.FastIntParse(szInputValue);
            }
        }

        #endregion About ParamDscriptor

        #region Generate Code

        int GetCurrentAxisID(int nColNo)
        {
            // Column 0 is the plane's first axis and column 1 its second: "17" gives X then Y,
            // "18" gives Z then X, and "19" gives Y then Z. Any other value, including before Show
            // sets the plane, returns 0.
            string szPlaneID = m_ocbBrowser.ComponentProperty["Inp_AdjustVar1.Value"];
            int nAxisID = 0;
            switch (szPlaneID)
            {
                case "17":
                    nAxisID = (nColNo == 0) ? m_AxisID_X : m_AxisID_Y;
                    break;
                case "18":
                    nAxisID = (nColNo == 0) ? m_AxisID_Z : m_AxisID_X;
                    break;
                case "19":
                    nAxisID = (nColNo == 0) ? m_AxisID_Y : m_AxisID_Z;
                    break;
                default:
                    break;
            }
            return nAxisID;
        }

        private string GenerateFeedRateCode()
        {   
            // Example with factor 10 and format F2: a feed of 1000 becomes "10000.00".
            double feedrate = Double.Parse(
                m_ocbBrowser.ComponentProperty["Inp_AdjustVar5.Value"]);
            feedrate = feedrate * m_PrecisionFactor;
            return feedrate.ToString(m_szPrecisionDigit);
        }
        
        /// <summary>
        /// Generate the home point code, for example : "X100. Y0. Z0."
        /// </summary>
        /// <param name="szPlane"></param>
        /// <param name="Radius"></param>
        /// <returns>Home point Code.</returns>
        private string GenerateHomePointCode(string szPlane, double Radius)
        {
            string szCode = "";

            // Example with factor 1 and F3: plane "17" with radius 50 gives "X50.000 Y0. Z0.", or
            // "X100.000 Y0. Z0." if X is diameter-type. An unknown plane yields an empty string.
            Radius = Radius * m_PrecisionFactor;
            switch (szPlane)
            {
                case "17":   // G-CODE: I-, XY Plane.
                    if (m_isAxisX_DiameterType) Radius = 2 * Radius;
                    szCode = string.Format("X{0} Y0. Z0.", 
                        Radius.ToString(m_szPrecisionDigit));
                    break;
                case "18":   // K-, ZX PLANE.
                    if (m_isAxisZ_DiameterType) Radius = 2 * Radius;
                    szCode = string.Format("X0. Y0. Z{0}",
                        Radius.ToString(m_szPrecisionDigit));
                    break;
                case "19":   // J-, YZ PLANE.
                    if (m_isAxisY_DiameterType) Radius = 2 * Radius;
                    szCode = string.Format("X0. Y{0} Z0.", 
                        Radius.ToString(m_szPrecisionDigit));
                    break;
            }
            return szCode;
        }

        private string GenerateBallBarCode(string szPlane, double Radius)
        {
            // GenerateBallBarCode
            string szCode = "";

            // The same scaled radius becomes a negative offset on the plane's letter, and diameter
            // type does not apply. Example: plane "18" with radius 50 at F3 gives "K-50.000".
            Radius = Radius * m_PrecisionFactor;
            string szRadius = Radius.ToString(m_szPrecisionDigit);
            switch (szPlane)
            {
                case "17":
                    szCode = "I-" + szRadius;
                    break;
                case "18":
                    szCode = "K-" + szRadius;
                    break;
                case "19":
                    szCode = "J-" + szRadius;
                    break;
                default:
                    break;
            }
            return szCode;
        }
        #endregion Generate Code


        private List<Point> RemoveHeadAndTail(List<Point> DataPoint)
        {
            // Keeps one revolution from the middle of the sampled path. Leading points whose X or
            // Y is 0 are skipped; the first point with both non-zero sets the state to 1, and each
            // later sign change of X or Y adds one. Points are kept while the state is 3 to 6, and
            // the loop stops past 6. So the first two quadrant crossings are dropped and the next
            // four quadrants are kept. Point 0 is only ever a previous point, and fewer than two
            // points give an empty list.
            List<Point> DataPointList = new List<Point>();
            int i = 0;          //To Remove Start point
            int x, y;
            int lastx = x = 0;
            int lasty = y = 0;

            for (int k = 1; k < DataPoint.Count; k++)
            {
                x = DataPoint[k].X;
                y = DataPoint[k].Y;
                lastx = DataPoint[k - 1].X;
                lasty = DataPoint[k - 1].Y;

                if (i == 0)
                {
                    if (x == 0 || y == 0)
                    {
                        continue;
                    }

                    i++;
                }
                else
                {
                    if (StateChange(x, y, lastx, lasty))
                    {
                        i++;
                    }
                }

                if (i >= 3)
                {
                    if (i > 6)
                    {
                        break;
                    }

                    DataPointList.Add(new Point(x, y));
                }
            }
            return DataPointList;
        }

        private bool StateChange(int x1, int y1, 
            int x2, int y2)
        {
            // x1 and y1 are the current point and x2 and y2 the previous one. A change counts when
            // a coordinate is now strictly positive and was not, or now strictly negative and was
            // not. Moving onto zero does not count, leaving zero does, and X and Y changing in the
            // same step count once.
            if ((x1 > 0 && x2 <= 0) || (x1 < 0 && x2 >= 0) ||
                (y1 > 0 && y2 <= 0) || (y1 < 0 && y2 >= 0))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        protected override void ShowAdjustResult(AdjustEnum.ResultData result)
        {
            // Clears the list selection, shows the graph in front, and plots only the first
            // channel's points, trimmed to one revolution, as a red curve.
            m_ListBox.SelectedIndex = -1;
            m_BallBar.Visible = true;
            m_BallBar.BringToFront();

            OCCurve curve = new OCCurve(Color.Red, result.tChannelList[0].szTitle, 1f);
            curve.DataPoints = RemoveHeadAndTail(result.tChannelList[0].tPointList);

            m_BallBar.AddCurve(curve);
            m_BallBar.Draw();

            // The result labels are read from the graph after the curve is added and drawn.
            UpdateResultDisplay();
        }
    }
}
