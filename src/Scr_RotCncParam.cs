/*
 * Shows rotary-axis parameters in a browser page, with one column per rotary axis, and switches
 * between two sets: regular parameters and position parameters. The constructor builds both sets
 * once, from the API schemas filtered by an XML file. The two show actions hand one set to the
 * shared AxesParamDisplay and open its first page. Browser focus, hint and key events are
 * forwarded to that display. Edits from the input line or the teach action are written to the
 * focused cell and then passed to the display as the current parameter value.
 */
using Calleno.KrnlAPI.Rot;
using Calleno.OpenCNC;
using static Calleno.OpenCNC.Cnc;
using Calleno.OpenCNC.Forms;
using System;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml;

namespace Calleno.MMICommon
{
    internal class Scr_RotCncParam : ScreenBase
    {
        #region "ScreenBase member"

        // 一個分頁顯示幾個Col
        private const int COLS_PerPage = 3;

        //UI
        private OCBrowser m_ocbRotParam = null;

        private AxesParamDisplay m_RotParamDisplay;

        /// <summary>
        /// XML file read both by ParamFilter and by the reader inside ConstructParamArray.
        /// </summary>
        private string m_szParamXmlPath = Paths.Res.RePath(@"\Common\Rot_Param.Xml");

        //Member
        private ParamDescriptorZone m_ParamInfo;

        private ParamDescriptorZone m_PosParamInfo;

        public Scr_RotCncParam()
        {
            CreateScreen();
            // Both sets are built here at construction, and the two show actions only swap which
            // one the display uses.
            m_ParamInfo = ConstructParamArray(Calleno.MMICommon.ParamEnum.EParamType.ROT);
            m_PosParamInfo = ConstructParamArray(Calleno.MMICommon.ParamEnum.EParamType.ROT_POS);
            InitFenuActionDic();
        }

        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            m_RotParamDisplay.Hide();
        }

        protected internal override void SetChildFocus()
        {
            if (m_RotParamDisplay == null)
            {
                return;
            }
            m_RotParamDisplay.Focus();
        }

        protected override void On_Init()
        {
            m_ocbRotParam = new OCBrowser();

            AddBrowserControlIntoScreen(m_ocbRotParam);
            m_ocbRotParam.ScreenStretchType = (int)MMIConfig.ScreenStretchType;

            m_ocbRotParam.Location = new System.Drawing.Point(0, 0);
            m_ocbRotParam.Size = new System.Drawing.Size(Width, Height);
            m_ocbRotParam.BorderStyle = BorderStyle.None;
            m_ocbRotParam.OnFocusChanged += OCB_Rot_OnFocusChanged;
            m_ocbRotParam.OnHintChanged += OCB_Rot_OnHintChanged;
            m_ocbRotParam.OnRequestEdit += OCB_Rot_OnRequestEdit;
            m_ocbRotParam.RefreshEnabled = true;

            // The display loads the page layout and drives the browser created above.
            // SetChildFocus and the browser handlers return early while the display is still null.
            m_RotParamDisplay = new AxesParamDisplay(Paths.Res.RePath(@"Screen\RotCncParam\Brw_RotCncParam_Main.xml"), m_ocbRotParam);
        }

        protected internal override void On_KeyDown(object sender, KeyEventArgs e)
        {
            m_RotParamDisplay.OnKeyDown(e);
        }

        private void CreateScreen()
        {
            ScreenName = "RotCncParam";
            Text = "RotCncParam";
            m_szHelpFile = ScreenName;
        }

        private ParamDescriptorZone ConstructParamArray(Calleno.MMICommon.ParamEnum.EParamType paramType)
        {
            TParamSpec[] tParamSpecs = new TParamSpec[0];
            string szSubject;

            // Position parameters use the PosParam schema and the RotPos subject, and any other
            // type uses Param and Rot.
            if (paramType == Calleno.MMICommon.ParamEnum.EParamType.ROT_POS)
            {
                tParamSpecs = API.PosParam.GetSchema();
                szSubject = "RotPos";
            }
            else
            {
                tParamSpecs = API.Param.GetSchema();
                szSubject = "Rot";
            }

            // The filter picks which schema entries to show for the subject. Its Paramsize is the
            // row count, and IndexArray2D maps a row and an axis to a schema index.
            ParamFilter paramFilter = new ParamFilter(tParamSpecs, m_szParamXmlPath, szSubject, false);
            // Init ParamDescriptorZone
            ParamDescriptorZone paramDescript = new ParamDescriptorZone(paramType, API.NumOfRotAxis, paramFilter.Paramsize);
            // Read Xml
            XmlTextReader xmlTextReader = CallenoDES.XmlReader(m_szParamXmlPath);
            // With no resolver, references in the file to external resources are not fetched.
            xmlTextReader.XmlResolver = null;

            while (xmlTextReader.Read())
            {
                if (xmlTextReader.NodeType == XmlNodeType.Element && xmlTextReader.Name == "Subject")
                {
                    // Only the first attribute of each Subject element is compared with the
                    // subject name.
                    xmlTextReader.MoveToNextAttribute();

                    if (xmlTextReader.Value == szSubject)
                    {
                        // For a matching subject, each axis column i and parameter row j gets the
                        // schema entry at IndexArray2D[j][i] along with its number as text. Each
                        // column also gets an axis title looked up by its 1-based axis number, so
                        // axis index 0 uses the key ending in AxisTitle::1.
                        for (int i = 0; i < API.NumOfRotAxis; i++)
                        {
                            for (int j = 0; j < paramFilter.Paramsize; j++)
                            {
                                string szNumber = tParamSpecs[paramFilter.IndexArray2D[j][i]].No.ToString();
                                object objInfo = tParamSpecs[paramFilter.IndexArray2D[j][i]];
                                paramDescript[i, j].LoadParamInfo(szNumber, objInfo);
                            }

                            paramDescript.SetColumnTitle(i, ResMap.Lookup("Browser::RotParam::AxisTitle::" + (i + 1).ToString()));
                        }
                    }
                }
            }

            return paramDescript;
        }

        // 初始化Action函數對應表
        private void InitFenuActionDic()
        {
            AddAction("DoShowRotParam", DoShowRotParam);
            AddAction("DoShowRotPosParam", DoShowRotPosParam);
            AddAction("DoTeachRoDegree", DoTeachRoDegree);
        }

        #region "Do Action"

        private void DoShowRotParam(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            // Swapping ParamInfo before Show and SwitchPage(0) lets the same display and browser
            // serve both parameter sets, starting on the first page each time.
            m_RotParamDisplay.ParamInfo = m_ParamInfo;
            m_RotParamDisplay.Show();
            m_RotParamDisplay.SwitchPage(0);
        }

        private void DoShowRotPosParam(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            m_RotParamDisplay.ParamInfo = m_PosParamInfo;
            m_RotParamDisplay.Show();
            m_RotParamDisplay.SwitchPage(0);
        }

        private void DoTeachRoDegree(object sender, EventArgs e)
        {
            // FocusColumNo is 1-based while the monitor data index is 0-based, so focused column 2
            // reads the current position of axis index 1. That position is then entered as if it
            // had been typed.
            int nDegree = API.GetMonitorData(m_RotParamDisplay.FocusColumNo - 1).CurPos;
            PutValueToFocusInput(nDegree.ToString());
        }

        #endregion "Do Action"

        private void OCB_Rot_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            if (m_RotParamDisplay == null)
            {
                return;
            }
            m_RotParamDisplay.OnFocusChanged(e);
        }

        private void OCB_Rot_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            if (m_RotParamDisplay == null)
            {
                return;
            }
            RaisePutHint(null, new ScreenBase.HintEventArgs(m_RotParamDisplay.OnHintChanged()));
        }

        private void OCB_Rot_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            if (m_RotParamDisplay == null)
            {
                return;
            }

            m_szInputLineValue = RaiseReadInputLine();
            // Empty input is marked handled and leaves the cell unchanged. Any other text goes to
            // the cell without checks here.
            if (m_szInputLineValue.Length == 0)
            {
                e.bHandled = true;
                return;
            }

            PutValueToFocusInput(m_szInputLineValue);
            e.bHandled = true;
        }

        private void PutValueToFocusInput(string szValue)
        {
            m_ocbRotParam.ComponentProperty[m_szFocusComponent + ".Value"] = szValue;
            // The display receives the value read back from the browser cell, not szValue itself.
            m_RotParamDisplay.SetCurrentParam(m_ocbRotParam.ComponentProperty[m_szFocusComponent + ".Value"]);
        }

        #endregion "ScreenBase member"
    }
}
