/*
 * Forms the base for spindle adjustment pages shown in a browser control. It adds a spindle
 * selector, parameter inputs filled from m_PDZone, and an optional axis-group input, plus a list
 * box and a graph placed over the browser. A one-second timer waits until the serial servo schema
 * is ready, then builds the spindle list once. Show pushes that list and the current spindle, then
 * refreshes the parameters and the axis group. Changing the spindle refreshes the parameters.
 * Results appear as graph curves and debug labels, and both are cleared before each run and on
 * exit. Subclasses supply the parameter list, the code generation and m_PDZone.
 */
using System.Collections.Generic;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;
using Calleno.MMICommon.AdjustEnum;

namespace Calleno.MMICommon
{
    abstract class SpindleAdjustDisplayBase : AdjustDisplayBase
    {
        /// <summary>
        /// The spindle ID is 1-based. ShowParamDescriptor reads row m_nCurSpindleID - 1 of
        /// m_PDZone.
        /// </summary>
        protected int m_nCurSpindleID;
        /// <summary>
        /// Stays null until the timer tick builds it. If Show runs before then, null is written to
        /// the selector's ListItems.
        /// </summary>
        protected string m_szSpindleListItems = null;
        protected ParamDescriptorZone m_PDZone;
        /// <summary>
        /// Starts empty, so subclasses set it. Only its ".Enabled" and ".Value" properties are
        /// used.
        /// </summary>
        protected string m_szAxisGroupInputName;
        protected OCGraph m_ocgGraph;

        protected string m_szXLabel;
        protected string m_szYLabel;

        /// <summary>
        /// ShowAdjustResult picks a color by channel index, so results may carry at most two
        /// channels.
        /// </summary>
        protected System.Drawing.Color[] m_LineColor = new System.Drawing.Color[] { 
            System.Drawing.Color.Red, 
            System.Drawing.Color.Blue };

        System.Windows.Forms.Timer m_tmrLoadSerialParameters;


        #region property
        public int CurSpindleID
        {
            get { return m_nCurSpindleID; }
        }
        #endregion

        public SpindleAdjustDisplayBase(OCBrowser OCB) : base(OCB)
        {
            InitAdjustVariables();
        }

        #region public function
        public override bool Show()
        {
            base.Show();
            // Runs after base.Show and pushes the cached list items and the current spindle into
            // the selector.
            m_ocbBrowser.ComponentProperty["Inp_Section3_1.ListItems"] = m_szSpindleListItems;
            m_ocbBrowser.ComponentProperty["Inp_Section3_1.Value"] = m_nCurSpindleID.ToString();
            ShowParamDescriptor();
            ProcessAxisGroup();
            // Keeps the list box and graph above the browser's own content.
            m_ListBox.BringToFront();
            m_ocgGraph.BringToFront();
            return true;
        }

        public override void OCB_OnValueChanged(string szComponentName)
        {
            // Matching is by prefix, so any component name that begins with the selector name
            // counts.
            if (szComponentName.StartsWith("Inp_Section3_1"))
            {
                string szValue = m_ocbBrowser.ComponentProperty["Inp_Section3_1.Value"];
                // A new spindle changes which m_PDZone row the parameter inputs show.
                m_nCurSpindleID = Num.FastIntParse(szValue);
                ShowParamDescriptor();
            }
            else if (szComponentName.StartsWith(m_szAxisGroupInputName))
            {
                string szAxisGroupInput = m_szAxisGroupInputName + ".Value";
                string szValue = m_ocbBrowser.ComponentProperty[szAxisGroupInput];
                // Only the stored axis group changes, and no other input is refreshed.
                m_nCurAxisGroup = Num.FastIntParse(szValue);
            }
        }

        public override bool ExecuteAdjustment()
        {
            // The old graph and debug captions are cleared before the base class runs the new
            // adjustment.
            ClearAdjustResult();
            return base.ExecuteAdjustment();
        }
        public override void ExitAdjust()
        {
            // Hides, sends back and empties the list box and graph and clears the NC code before
            // the base exit runs.
            ClearAdjustResult();
            m_ListBox.Visible = false;
            m_ListBox.SendToBack();
            m_ListBox.Items.Clear();
            m_ocgGraph.Visible = false;
            m_ocgGraph.SendToBack();
            m_szNcCode = "";
            base.ExitAdjust();
        }
        public abstract override List<object> GetAdjustParamList();
        public abstract override bool GenerateAdjustCode();
        #endregion public function

        #region protected function
        protected override void ShowAdjustResult(ResultData result)
        {
            m_ocgGraph.Visible = true;
            m_ocgGraph.BringToFront();
            // Adds one curve per result channel, titled from the channel and drawn with that
            // channel's point list.
            for (int i = 0; i < result.tChannelList.Count; i++)
            {
                OCCurve curve = new OCCurve(m_LineColor[i], result.tChannelList[i].szTitle, 1);
                curve.DataPoints = result.tChannelList[i].tPointList;
                m_ocgGraph.AddCurve(curve);
            }
            m_ocgGraph.XLabel = m_szXLabel;
            m_ocgGraph.YLabel = m_szYLabel;
            m_ocgGraph.Draw();
            // Each result parameter i goes to a 1-based label, so the first goes to Lab_Debug_1.
            // Its caption is set and the label is made visible. ClearAdjustResult later resets
            // captions but not visibility.
            for (int i = 0; i < result.szParamList.Count; i++)
            {
                string szValue = result.szParamList[i];
                m_ocbBrowser.ComponentProperty[string.Format("Lab_Debug_{0}.Caption", i + 1)] = szValue;
                m_ocbBrowser.ComponentProperty[string.Format("Lab_Debug_{0}.Visible", i + 1)] = "True";
            }
        }

        protected virtual string ConstructSpindleListItems()
        {
            List<Machine.SerialServo.AxisInfo> tSpindleList = Machine.SerialServo.SpindleInfoList;
            List<string> tStringList = new List<string>();
            List<string> tValueList = new List<string>();
            for (int i = 0; i < tSpindleList.Count; i++)
            {
                // The first character of each name is dropped to get the index, so a name "S2"
                // yields value "2" and the label "S2" followed by the looked-up spindle text.
                string sIndex = tSpindleList[i].szName.Substring(1);
                tStringList.Add(string.Format("S{0}{1}", sIndex,
                OpenCNC.ResMap.Lookup("MMI::SerialServo::Spindle")));
                tValueList.Add(sIndex);
            }
            // With no spindles the list is empty and the current ID is left unchanged. Otherwise
            // the current ID becomes the first spindle's index.
            if (tValueList.Count < 1)
                return "";
            else
               m_nCurSpindleID= Num.FastIntParse(tValueList[0]);
            return ConstructListItemString(tStringList, tValueList);
        }

        protected virtual void ShowParamDescriptor()
        {
            // Each input is enabled, formatted as Long, and given its range and value from
            // m_PDZone. For spindle 2, input 1 reads m_PDZone[1, 0]. m_PDZone is null after
            // construction, so a subclass must assign it first.
            for (int i = 0; i < m_nParamInputNum; i++)
            {
                string szParamInput = string.Format("Inp_Section2_{0}.Value", i + 1);
                string szParamRange = string.Format("Inp_Section2_{0}.InputRange", i + 1);
                string szParamFormat = string.Format("Inp_Section2_{0}.InputFormat", i + 1);
                string szInputEnabled = string.Format("Inp_Section2_{0}.Enabled", i + 1);
                m_ocbBrowser.ComponentProperty[szInputEnabled] = "True";
                m_ocbBrowser.ComponentProperty[szParamFormat] = "Long";
                m_ocbBrowser.ComponentProperty[szParamRange] = m_PDZone[m_nCurSpindleID - 1, i].Range;
                m_ocbBrowser.ComponentProperty[szParamInput] = m_PDZone[m_nCurSpindleID - 1, i].Value.ToString();
            }
        }

        protected virtual void ProcessAxisGroup()
        {
            string szAxisGroupInputEnabled = m_szAxisGroupInputName + ".Enabled";
            string szAxisGroupInput = m_szAxisGroupInputName + ".Value";
            // The input is enabled, and its current value read, only when the machine enables axis
            // groups. Otherwise it is disabled and m_nCurAxisGroup keeps its previous value.
            if (Machine.Param.isEnableAxesGroup())
            {
                m_ocbBrowser.ComponentProperty[szAxisGroupInputEnabled] = "True";
                string szValue = m_ocbBrowser.ComponentProperty[szAxisGroupInput];
                m_nCurAxisGroup = Num.FastIntParse(szValue);
            }
            else
            {
                m_ocbBrowser.ComponentProperty[szAxisGroupInputEnabled] = "False";
            }
        }
        #endregion protected function

        #region private function
        private void InitAdjustVariables()
        {
            m_nCurSpindleID = 1;
            m_szAxisGroupInputName = "";
            m_szXLabel = "X";
            m_szYLabel = "Y";
            m_PDZone = null;

            // Sizes and positions are design units passed through ReLayout: the list box is 260 by
            // 250 at (540, 0), and the graph is 540 by 220 below it at (0, 250).
            m_ListBox = new System.Windows.Forms.ListBox();
            m_ListBox.Size = ReLayout.Size(260, 250);
            m_ListBox.Location = ReLayout.Point(540, 0);
            m_ListBox.ForeColor = System.Drawing.Color.FromArgb(51, 204, 102);
            m_ListBox.BackColor = System.Drawing.Color.Black;
            m_ListBox.Font = new System.Drawing.Font(MMIConfig.ProgFontType,
                MMIConfig.ScrParam_ProgFontSize * (float)MMIConfig.ScreenStretch, System.Drawing.FontStyle.Regular);
            m_ocbBrowser.Controls.Add(m_ListBox);

            m_ocgGraph = new OCGraph(540, 220);
            m_ocgGraph.Size = ReLayout.Size(540, 220);
            m_ocgGraph.Location = ReLayout.Point(0, 250);
            m_ocgGraph.GraphBackColor = System.Drawing.Color.Black;
            m_ocgGraph.GridLineColor = System.Drawing.Color.White;
            m_ocbBrowser.Controls.Add(m_ocgGraph);

            // Polls once per second until the servo schema is ready.
            m_tmrLoadSerialParameters = new System.Windows.Forms.Timer();
            m_tmrLoadSerialParameters.Interval = 1000;
            m_tmrLoadSerialParameters.Tick += new System.EventHandler(m_tmr_LoadSerialParameters_Tick);
            m_tmrLoadSerialParameters.Enabled = true;
        }

        private void ClearAdjustResult()
        {
            m_ocgGraph.Clear();
            // Clears only the first m_nAdjustResultNum debug captions.
            for (int i = 0; i < m_nAdjustResultNum; i++)
            {
                string szValue = string.Format("Lab_Debug_{0}.Caption", i + 1);
                m_ocbBrowser.ComponentProperty[szValue] = "";
            }
        }
        #endregion private function

        #region event handlers
        void m_tmr_LoadSerialParameters_Tick(object sender, System.EventArgs e)
        {
            // The timer turns itself off before building the list, so the list is built only once.
            if (!Machine.SerialServo.isSchemaReady)
                return;
            m_tmrLoadSerialParameters.Enabled = false;
            m_szSpindleListItems = ConstructSpindleListItems();
        }
        #endregion event handlers
    }
}
