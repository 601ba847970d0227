/*
 * Shows one of three pages of parallel mechanism parameters (normal, offset and coordinate). Each
 * page has its own OCBrowser, loaded from its own XML page, and only one is visible and refreshing
 * at a time. On_Init must run first: it creates the browsers and reads each grid's row count and
 * the default label colors. The Fenu actions set m_ShowParamType and call SwitchParamType. That
 * method shows the matching browser and binds each row's input to storage "P" plus the parameter
 * number. It also writes the row titles and numbers and then highlights the focused row.
 * m_PrevShowParamType lets a page be rebuilt only when the chosen type changes, and On_Hide and
 * the exit action reset it.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    class Scr_ParallelMechParam : ScreenBase
    {
        private enum EParamType
        {
            Null = 0,
            NormalParam = 1,
            OffsetParam = 2,
            CoordParam = 3
        }

        String szXmlFile_NormalParam = Paths.Res.RePath("Screen\\ParallelMechParam\\Brw_ParallelMechParam_Normal.xml");
        String szXmlFile_OffsetParam = Paths.Res.RePath("Screen\\ParallelMechParam\\Brw_ParallelMechParam_Offset.xml");
        String szXmlFile_CoordParam = Paths.Res.RePath("Screen\\ParallelMechParam\\Brw_ParallelMechParam_Coord.xml");

        /// <summary>
        /// Parameter numbers for each page. Entry i-1 belongs to grid row i, so each array needs at
        /// least as many entries as that page's ParamGrid.Repeat; otherwise the fill loops index
        /// past its end.
        /// </summary>
        int[] m_nNormalParamNo = new int[] { 3201, 4101, 4102, 4103, 4104, 4105, 4106, 4107 };
        int[] m_nOffsetParamNo = new int[] { 4181, 4182, 4183, 4184, 4185 };
        int[] m_nCoordParamNo = new int[] { 4191, 4192, 4193, 4194, 4195, 4196, 4197, 4198 };

        /// <summary>
        /// m_ShowParamType is the page that was asked for. m_PrevShowParamType is the page last
        /// built, and Null means nothing is built.
        /// </summary>
        EParamType m_ShowParamType;
        EParamType m_PrevShowParamType;
        /// <summary>
        /// The browser currently shown. It is null until the first switch and again after exit, and
        /// SetChildFocus checks for that.
        /// </summary>
        OCBrowser m_ocbActive;
        OCBrowser m_ocbNormalParam;
        OCBrowser m_ocbOffsetParam;
        OCBrowser m_ocbCoordParam;
        
        /// <summary>
        /// Row counts of each page's ParamGrid, read from the loaded pages in On_Init. They bound
        /// the loops that fill and recolor rows.
        /// </summary>
        int m_nNormalParamGridRepeat;
        int m_nOffsetParamGridRepeat;
        int m_nCoordParamGridRepeat;

        /// <summary>
        /// Default label colors read only from the normal page's XML. They are used to reset rows
        /// on all three pages.
        /// </summary>
        string m_szNoForeColor = "";
        string m_szNoBackColor = "";
        string m_szTitleForeColor = "";
        string m_szTitleBackColor = "";

        public Scr_ParallelMechParam()
        {
            CreateSreen();
            InitFenuActionDic();
        }

        #region Override Function
        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            // Undoes the RegisterPageUpdateInfo done in FillParamStorage for every browser,
            // whichever one was active.
            m_ocbNormalParam.UnRegisterPageUpdateInfo();
            m_ocbOffsetParam.UnRegisterPageUpdateInfo();
            m_ocbCoordParam.UnRegisterPageUpdateInfo();
            m_ocbNormalParam.SendToBack();
            m_ocbOffsetParam.SendToBack();
            m_ocbCoordParam.SendToBack();

            m_ocbNormalParam.Visible = false;
            m_ocbOffsetParam.Visible = false;
            m_ocbCoordParam.Visible = false;

            m_ocbNormalParam.RefreshEnabled = false;
            m_ocbOffsetParam.RefreshEnabled = false;
            m_ocbCoordParam.RefreshEnabled = false;
            // Clearing the last built type makes the next On_Show rebuild the page, even when
            // m_ShowParamType is still the same.
            m_PrevShowParamType = EParamType.Null;
        }

        protected internal override void SetChildFocus()
        {
            // No page has been chosen yet, or the screen was exited.
            if (m_ocbActive == null)
            {
                return;
            }
            m_ocbActive.SetFocusFirst();
            // Row 1 is highlighted to match the first focused component.
            ChangeRowColor(1);
        }

        protected override void On_Init()
        {
            // The three browsers are stacked at the same place and size and share one focus
            // handler. SwitchParamType decides which one is visible.
            m_ocbNormalParam = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbNormalParam);
            m_ocbNormalParam.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbNormalParam.Location = new Point(0, 0);
            m_ocbNormalParam.Size = new Size(Width, Height);
            m_ocbNormalParam.BorderStyle = BorderStyle.None;
            m_ocbNormalParam.RefreshEnabled = false;
            m_ocbNormalParam.OnFocusChanged += new OCBrowser.BrowserEventHandler(OCB_ParallelMechParam_OnFocusChanged);

            m_ocbOffsetParam = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbOffsetParam);
            m_ocbOffsetParam.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbOffsetParam.Location = new Point(0, 0);
            m_ocbOffsetParam.Size = new Size(Width, Height);
            m_ocbOffsetParam.BorderStyle = BorderStyle.None;
            m_ocbOffsetParam.RefreshEnabled = false;
            m_ocbOffsetParam.OnFocusChanged += new OCBrowser.BrowserEventHandler(OCB_ParallelMechParam_OnFocusChanged);

            m_ocbCoordParam = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbCoordParam);
            m_ocbCoordParam.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbCoordParam.Location = new Point(0, 0);
            m_ocbCoordParam.Size = new Size(Width, Height);
            m_ocbCoordParam.BorderStyle = BorderStyle.None;
            m_ocbCoordParam.RefreshEnabled = false;
            m_ocbCoordParam.OnFocusChanged += new OCBrowser.BrowserEventHandler(OCB_ParallelMechParam_OnFocusChanged);

            // The pages must be loaded before the ParamGrid.Repeat properties below can be read
            // from them.
            m_ocbNormalParam.LoadPage(szXmlFile_NormalParam, true);
            m_ocbOffsetParam.LoadPage(szXmlFile_OffsetParam, true);
            m_ocbCoordParam.LoadPage(szXmlFile_CoordParam, true);

             m_nNormalParamGridRepeat = Num.FastIntParse( m_ocbNormalParam.ComponentProperty["ParamGrid.Repeat"]);
             m_nOffsetParamGridRepeat = Num.FastIntParse( m_ocbOffsetParam.ComponentProperty["ParamGrid.Repeat"]);
             m_nCoordParamGridRepeat = Num.FastIntParse( m_ocbCoordParam.ComponentProperty["ParamGrid.Repeat"]);

             // Colors come only from the normal page's file, so the offset and coordinate pages
             // are reset to those colors as well.
             m_szNoForeColor = CustomApi.GetXmlNodeSubValue(szXmlFile_NormalParam, "Lab_ParamNo", "ForeColor");
             m_szNoBackColor = CustomApi.GetXmlNodeSubValue(szXmlFile_NormalParam, "Lab_ParamNo", "BackColor");
             m_szTitleForeColor = CustomApi.GetXmlNodeSubValue(szXmlFile_NormalParam, "Lab_ParamTitle", "ForeColor");
             m_szTitleBackColor = CustomApi.GetXmlNodeSubValue(szXmlFile_NormalParam, "Lab_ParamTitle", "BackColor");
        }

        protected override void On_Show()
        {
            SwitchParamType();
        }
        #endregion

        private void CreateSreen()
        {
            ScreenName = "ParallelMechParam";
            Text = "ParallelMechParam";
            m_szHelpFile = ScreenName;
        }

        private void InitFenuActionDic()
        {
            AddAction("DoShowParallelMachParam", new DoActionHandler(DoShowParallelMachParam));
            AddAction("DoShowParallelMachOffsetParam", new DoActionHandler(DoShowParallelMachOffsetParam));
            AddAction("DoShowParallelMachCoordParam", new DoActionHandler(DoShowParallelMachCoordParam));
            AddAction("DoExitParallelMachParam", new DoActionHandler(DoExitParallelMachParam));
        }

        /// <summary>
        /// Resets rows 1 to the grid's row count to the default colors, then gives row nRowNo the
        /// fixed highlight colors. For example, with the offset page's count at 5 and focus on row
        /// 3, rows 1 to 5 are reset and row 3 is highlighted. With no page chosen, only row 1 is
        /// reset. m_ocbActive must not be null here.
        /// </summary>
        private void ChangeRowColor(int nRowNo)
        {
            int nGridRepeat = 0;
            switch (m_ShowParamType)
            {
                case EParamType.NormalParam:
                    nGridRepeat = m_nNormalParamGridRepeat;
                    break;
                case EParamType.OffsetParam:
                    nGridRepeat = m_nOffsetParamGridRepeat;
                    break;
                case EParamType.CoordParam:
                    nGridRepeat = m_nCoordParamGridRepeat;
                    break;
                default:
                    nGridRepeat = 1;
                    break;
            }

            string szRow = "";
            for (int i = 1; i <= nGridRepeat; i++)
            {
                szRow = i.ToString();
                m_ocbActive.ComponentProperty["ParamGrid.Lab_ParamNo[" + szRow + "].ForeColor"] = m_szNoForeColor;
                m_ocbActive.ComponentProperty["ParamGrid.Lab_ParamNo[" + szRow + "].BackColor"] = m_szNoBackColor;
                m_ocbActive.ComponentProperty["ParamGrid.Lab_ParamTitle[" + szRow + "].ForeColor"] = m_szTitleForeColor;
                m_ocbActive.ComponentProperty["ParamGrid.Lab_ParamTitle[" + szRow + "].BackColor"] = m_szTitleBackColor;
            }

            szRow = nRowNo.ToString();
            m_ocbActive.ComponentProperty["ParamGrid.Lab_ParamNo[" + szRow + "].ForeColor"] = "128,0,0";
            m_ocbActive.ComponentProperty["ParamGrid.Lab_ParamNo[" + szRow + "].BackColor"] = "255,255,0";
            m_ocbActive.ComponentProperty["ParamGrid.Lab_ParamTitle[" + szRow + "].ForeColor"] = "128,128,128";
            m_ocbActive.ComponentProperty["ParamGrid.Lab_ParamTitle[" + szRow + "].BackColor"] = "255,255,0";
        }

        /// <summary>
        /// The resource key is the page's caption prefix followed by the parameter number. On the
        /// normal page, row 2 takes 4101 and looks up
        /// "Browser::ParallelMachParam::Caption::ParamTitle4101". The number itself is written into
        /// the row's number label.
        /// </summary>
        private void FillParamTitle()
        {

            switch (m_ShowParamType)
            {
                case EParamType.NormalParam:
                    for (int i = 1; i <= m_nNormalParamGridRepeat; i++)
                    {
                        int nParamNo = m_nNormalParamNo[i - 1];
                        string szRow = i.ToString();
                        string szTitle = ResMap.Lookup("Browser::ParallelMachParam::Caption::ParamTitle" + nParamNo.ToString());
                        m_ocbActive.ComponentProperty["ParamGrid.Lab_ParamTitle[" + szRow + "].Caption"] = szTitle;
                        m_ocbActive.ComponentProperty["ParamGrid.Lab_ParamNo[" + szRow + "].Caption"] = nParamNo.ToString();
                    }
                    break;
                case EParamType.OffsetParam:
                    for (int i = 1; i <= m_nOffsetParamGridRepeat; i++)
                    {
                        int nParamNo = m_nOffsetParamNo[i - 1];
                        string szRow = i.ToString();
                        string szTitle = ResMap.Lookup("Browser::ParallelMachOffsetParam::Caption::ParamTitle" + nParamNo.ToString());
                        m_ocbActive.ComponentProperty["ParamGrid.Lab_ParamTitle[" + szRow + "].Caption"] = szTitle;
                        m_ocbActive.ComponentProperty["ParamGrid.Lab_ParamNo[" + szRow + "].Caption"] = nParamNo.ToString();
                    }
                    break;
                case EParamType.CoordParam:
                    for (int i = 1; i <= m_nCoordParamGridRepeat; i++)
                    {
                        int nParamNo = m_nCoordParamNo[i - 1];
                        string szRow = i.ToString();
                        string szTitle = ResMap.Lookup("Browser::ParallelMachCoordParam::Caption::ParamTitle" + nParamNo.ToString());
                        m_ocbActive.ComponentProperty["ParamGrid.Lab_ParamTitle[" + szRow + "].Caption"] = szTitle;
                        m_ocbActive.ComponentProperty["ParamGrid.Lab_ParamNo[" + szRow + "].Caption"] = nParamNo.ToString();
                    }
                    break;
            }
        }

        private void FillParamStorage()
        {
            // Updates are unregistered before the input storage names change and registered again
            // afterwards, so the registration uses the new bindings.
            m_ocbActive.UnRegisterPageUpdateInfo();
            switch (m_ShowParamType)
            {
                case EParamType.NormalParam:
                    for (int i = 1; i <= m_nNormalParamGridRepeat; ++i)
                    {
                        string szRow = i.ToString();
                        int nParamNo = m_nNormalParamNo[i - 1];
                        // On the normal page, row 1 is bound to "P3201".
                        string szInputStorage = "P" + nParamNo.ToString();
                        m_ocbActive.ComponentProperty["ParamGrid.Inp_Param[" + szRow + "].InputStorage"] = szInputStorage;
                    }
                    break;
                case EParamType.OffsetParam:
                    for (int i = 1; i <= m_nOffsetParamGridRepeat; ++i)
                    {
                        string szRow = i.ToString();
                        int nParamNo = m_nOffsetParamNo[i - 1];
                        string szInputStorage = "P" + nParamNo.ToString();
                        m_ocbActive.ComponentProperty["ParamGrid.Inp_Param[" + szRow + "].InputStorage"] = szInputStorage;
                    }
                    break;
                case EParamType.CoordParam:
                    for (int i = 1; i <= m_nCoordParamGridRepeat; ++i)
                    {
                        string szRow = i.ToString();
                        int nParamNo = m_nCoordParamNo[i - 1];
                        string szInputStorage = "P" + nParamNo.ToString();
                        m_ocbActive.ComponentProperty["ParamGrid.Inp_Param[" + szRow + "].InputStorage"] = szInputStorage;
                    }
                    break;
            }
            m_ocbActive.RegisterPageUpdateInfo();
        }

        private void SwitchParamType()
        {
            // Stops the visible page from being rebuilt when the type has not changed. A Null type
            // with nothing built also returns here.
            if (m_ShowParamType == m_PrevShowParamType)
            {
                return;
            }
            // The chosen browser is made visible and refreshing, and the other two are sent back,
            // hidden and stopped.
            switch (m_ShowParamType)
            {
                case EParamType.NormalParam:
                    m_ocbNormalParam.Visible = true;
                    m_ocbNormalParam.RefreshEnabled = true;
                    m_ocbOffsetParam.SendToBack();
                    m_ocbOffsetParam.Visible = false;
                    m_ocbOffsetParam.RefreshEnabled = false;
                    m_ocbCoordParam.SendToBack();
                    m_ocbCoordParam.Visible = false;
                    m_ocbCoordParam.RefreshEnabled = false;
                    m_ocbActive = m_ocbNormalParam;
                    break;
                case EParamType.OffsetParam:
                    m_ocbOffsetParam.Visible = true;
                    m_ocbOffsetParam.RefreshEnabled = true;
                    m_ocbNormalParam.SendToBack();
                    m_ocbNormalParam.Visible = false;
                    m_ocbNormalParam.RefreshEnabled = false;
                    m_ocbCoordParam.SendToBack();
                    m_ocbCoordParam.Visible = false;
                    m_ocbCoordParam.RefreshEnabled = false;
                    m_ocbActive = m_ocbOffsetParam;
                    break;
                case EParamType.CoordParam:
                    m_ocbCoordParam.Visible = true;
                    m_ocbCoordParam.RefreshEnabled = true;
                    m_ocbNormalParam.SendToBack();
                    m_ocbNormalParam.Visible = false;
                    m_ocbNormalParam.RefreshEnabled = false;
                    m_ocbOffsetParam.SendToBack();
                    m_ocbOffsetParam.Visible = false;
                    m_ocbOffsetParam.RefreshEnabled = false;
                    m_ocbActive = m_ocbCoordParam;
                    break;
            }
            // Recorded before filling, so a further call with the same type returns early. The
            // rows are then bound, captioned and focused, and the active browser is brought to the
            // front.
            m_PrevShowParamType = m_ShowParamType;
            FillParamStorage();
            FillParamTitle();
            SetChildFocus();
            m_ocbActive.BringToFront();
        }

        #region Fenu Action Functions
        private void DoShowParallelMachParam(object sender, EventArgs e)
        {
            // Choosing the page already shown does nothing, so the grid is not rebuilt.
            if (m_ShowParamType != EParamType.NormalParam)
            {
                m_ShowParamType = EParamType.NormalParam;
                RaiseSwitchScreen();
                SwitchParamType();
            }
        }

        private void DoShowParallelMachOffsetParam(object sender, EventArgs e)
        {
            if (m_ShowParamType != EParamType.OffsetParam)
            {
                m_ShowParamType = EParamType.OffsetParam;
                SwitchParamType();
            }
        }

        private void DoShowParallelMachCoordParam(object sender, EventArgs e)
        {
            if (m_ShowParamType != EParamType.CoordParam)
            {
                m_ShowParamType = EParamType.CoordParam;
                SwitchParamType();
            }
        }

        /// <summary>
        /// After going back, both types and the active browser are cleared. Until an action picks a
        /// page again, On_Show builds nothing and SetChildFocus does nothing.
        /// </summary>
        private void DoExitParallelMachParam(object sender, EventArgs e)
        {
            RaiseBackPreScreen();
            m_ShowParamType = EParamType.Null;
            m_PrevShowParamType = EParamType.Null;
            m_ocbActive = null;
        }
        #endregion

        /// <summary>
        /// Takes the row index from the text between the brackets of m_szFocusComponent and
        /// highlights that row. For "Inp_Param[3]" (length 12, with '[' at 9), Substring(10, 12 - 9
        /// - 2) gives "3". The name must end in "]" for this to work.
        /// </summary>
        private void OCB_ParallelMechParam_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            string szComponentName = e.ComponentName;
            int i = m_szFocusComponent.IndexOf("[");
            int nFocusIndex = Num.FastIntParse(m_szFocusComponent.Substring(i + 1, m_szFocusComponent.Length - i - 2));
            ChangeRowColor(nFocusIndex);
        }
    }
}
