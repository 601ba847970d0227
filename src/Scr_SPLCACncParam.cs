/*
 * Provides the screen for editing the serial PLC axis parameters. At construction it reads the
 * SPLCA subject from an XML file and builds a grid of parameter descriptors, one column per axis,
 * from the kernel's schema for each axis. On_Init creates the browser control and the
 * AxesParamDisplay that draws into it. On_Show hands the descriptors to the display, or shows a
 * warning if loading failed. Browser focus, hint and edit events and the page keys are all
 * forwarded to the display, and the page label is refreshed after paging.
 */
using System;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.KrnlAPI;
using Calleno.MMICommon.ParamEnum;
using System.Xml;
using System.IO.Ports;
using Calleno.KrnlAPI.SerialPLCAxis;

namespace Calleno.MMICommon
{
    #region Scr_SPLCACncParam
    class Scr_SPLCACncParam : ScreenBase
    {

        #region Members
        OCBrowser m_ocbSPLCA;
		AxesParamDisplay m_SerialPLCAxisParamDisplay;
		ParamDescriptorZone m_ParamInfo;
		ParamFilter m_ParamGroup;
        /// <summary>
        /// Field initializers run before the constructor body, so this path is set when
        /// ConstructParamArray reads it.
        /// </summary>
        string m_szParamXmlPath = Paths.Res.RePath("\\Common\\SPLCA_Param.Xml");

        /// <summary>
        /// Only cleared by the catch in ConstructParamArray; On_Show checks it before showing
        /// anything.
        /// </summary>
        bool m_bLoadParamSuccess = true;
        #endregion

        #region Constructor

        public Scr_SPLCACncParam()
            : base()
        {
            // Order matters: the screen name comes first, then the parameters are loaded, then the
            // action handler is registered.
            CreateScreen();
            ConstructParamArray();
            InitFenuActionDic();
        }

        #endregion

        #region Event
        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            m_SerialPLCAxisParamDisplay.Hide();
            return;
        }

        protected override internal void On_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
			m_SerialPLCAxisParamDisplay.OnKeyDown(e);

            // Only PageUp and PageDown change the page, so only they refresh the "[current /
            // total]" label.
            if (e.KeyData == Keys.Prior || e.KeyData == Keys.Next)
            {
                UpdatePageNo();
            }
        }

        protected override internal void SetChildFocus()
        {
            if (m_SerialPLCAxisParamDisplay == null) { return; }
            m_SerialPLCAxisParamDisplay.Focus();
        }
        #endregion

        #region U.I.
        protected override void On_Init()
        {
            // Init OCB
            m_ocbSPLCA = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbSPLCA);
            m_ocbSPLCA.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbSPLCA.Location = new System.Drawing.Point(0, 0);
            m_ocbSPLCA.Size = new System.Drawing.Size(this.Width, this.Height);
            m_ocbSPLCA.BorderStyle = System.Windows.Forms.BorderStyle.None;
            m_ocbSPLCA.RefreshEnabled = true;
            m_ocbSPLCA.OnFocusChanged += new OCBrowser.BrowserEventHandler(OCB_SPLCA_OnFocusChanged);
            m_ocbSPLCA.OnHintChanged += new OCBrowser.HintChangedEventHandler(OCB_SPLCA_OnHintChanged);
            m_ocbSPLCA.OnRequestEdit += new OCBrowser.RequestEditEventHandler(OCB_SPLCA_OnRequestEdit);


			// The display takes its layout file and the browser it draws into; its ParamInfo is
			// only assigned later, in On_Show.
			m_SerialPLCAxisParamDisplay = new AxesParamDisplay(Paths.Res.RePath("Screen\\SPLCACncParam\\Brw_SPLCACncParam_Main.Xml"), m_ocbSPLCA);

        }

        protected override void On_Show()
        {
            if (!m_bLoadParamSuccess)
            {
                // On failure the display is never given ParamInfo and is not shown.
                ShowMessageBox.Show("SPLCA param load fail!", "Warning");
                return;
            }

            m_SerialPLCAxisParamDisplay.ParamInfo = m_ParamInfo;
            m_SerialPLCAxisParamDisplay.Show();
            UpdatePageNo();
        }
		#endregion

		#region Funct
		private void CreateScreen()
		{
            ScreenName = "SPLCACncParam";
			Text = "SPLCACncParam";
			m_szHelpFile = ScreenName;
		}



        private void ConstructParamArray()
        {
            XmlTextReader iReader = CallenoDES.XmlReader(m_szParamXmlPath);
            TParamSpec[] m_paramSpec;
            string axisT = "";

            try
            {
                while (iReader.Read())
                {
                    if (iReader.NodeType == XmlNodeType.Element && iReader.Name == "Subject")
                    {
                        // On an element node this moves to the first attribute, and that
                        // attribute's value is compared with "SPLCA".
                        iReader.MoveToNextAttribute();
                        if (iReader.Value == "SPLCA")
                        {
                            // Axis numbers are 1-based for the kernel and the display columns are
                            // 0-based, hence iAxisIndex - 1 below.
                            for (int iAxisIndex = 1; iAxisIndex <= API.NumOfAxis; iAxisIndex++)
                            {
                            	m_paramSpec = API.Param.GetSchema(iAxisIndex); //no  type explain_no explain min max defaultvalue read write count  

	                            if (m_paramSpec != null)
	                            {
	                                // The filter and the grid are built once, from the first axis
	                                // whose schema is not null. If every schema is null,
	                                // m_ParamInfo stays null and OCB_SPLCA_OnRequestEdit ignores
	                                // edit requests.
	                                if (m_ParamGroup == null)
	                                {
	                                    //產生必須去load param schema的字串陣列
	                                    m_ParamGroup = new ParamFilter(m_paramSpec, m_szParamXmlPath, iReader.Value, false);
	                                    //建立param顯示陣列
	                                    m_ParamInfo = new ParamDescriptorZone(EParamType.SPLCA, API.NumOfAxis, m_ParamGroup.Paramsize);
	                                }

	                                // IndexArray2D[i][0] maps filtered row i to its index in the
	                                // schema array; the row is stored at [axis - 1, i].
	                                for (int iParamIndex = 0; iParamIndex < m_ParamGroup.Paramsize; iParamIndex++)
	                                {
	                                    string sNo = m_paramSpec[m_ParamGroup.IndexArray2D[iParamIndex][0]].No.ToString();
	                                    object sValue = m_paramSpec[m_ParamGroup.IndexArray2D[iParamIndex][0]];
	                                    m_ParamInfo[iAxisIndex - 1, iParamIndex].LoadParamInfo(sNo, sValue, iAxisIndex);
	                                }
	                                
	                                //設定軸群column header
	                                axisT = ResMap.Lookup("Browser::SPLCAParam::AxisTitle::No") + iAxisIndex.ToString() + ResMap.Lookup("Browser::SPLCAParam::AxisTitle::Axis");
	                                // The title joins the two looked-up strings around the axis
	                                // number, for example with number 2.
	                                m_ParamInfo.SetColumnTitle(iAxisIndex - 1, axisT);
	                            }
                            }
                        }

                    }
                }
            }
            catch
            {
                // Any exception while reading, including one from the schema or from indexing,
                // marks the whole load as failed.
                m_bLoadParamSuccess = false;
            }
        }

		private void InitFenuActionDic()
		{
			AddAction("DoShowSerialPLCAxis", new DoActionHandler(DoShowSerialPLCAxis));
		}

        #endregion
        #region Event
        void OCB_SPLCA_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
		{
            if (m_SerialPLCAxisParamDisplay == null) { return; }
			m_SerialPLCAxisParamDisplay.OnFocusChanged(e);
		}
		void OCB_SPLCA_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
		{
            if (m_SerialPLCAxisParamDisplay == null) { return; }
            RaisePutHint(null, new ScreenBase.HintEventArgs(m_SerialPLCAxisParamDisplay.OnHintChanged()));

		}
        void OCB_SPLCA_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
		{
			// ParamInfo is null when no axis schema was loaded.
			if (m_SerialPLCAxisParamDisplay.ParamInfo == null) return;// parameter 沒有被讀取
			m_szInputLineValue = RaiseReadInputLine();
            // An empty input line marks the event handled without writing anything.
            if (m_szInputLineValue.Length == 0) { e.bHandled = true; return; }
            m_ocbSPLCA.ComponentProperty[e.ComponentName + ".Value"] = m_szInputLineValue;
            // The value read back from the component property is passed on, not the raw input
            // line.
            m_SerialPLCAxisParamDisplay.SetCurrentParam(m_ocbSPLCA.ComponentProperty[e.ComponentName + ".Value"]);
            e.bHandled = true;
        }

        private void DoShowSerialPLCAxis(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
        }
        private void UpdatePageNo()
        {
            // For example, page 2 of 5 shows "[2 / 5]".
            m_ocbSPLCA.ComponentProperty["Lab_PageNo.Caption"] = "[" + m_SerialPLCAxisParamDisplay.CurrentPage.ToString() + " / " + m_SerialPLCAxisParamDisplay.TotalPage.ToString() + "]";
        }
        #endregion
    }
    #endregion
}
