/*
 * Creates and owns the browser control that shows the background page and holds the shared screen
 * parts such as the title, hint, input box and alarm marquee. Init has to run first. It picks the
 * background XML by fenu type and axes-group count, reads four named panel rectangles from it, and
 * stores the layout and screen stretch factors in MMIConfig. It then builds the browser, wires its
 * actions and mouse movement, sizes it, and subscribes to alarm changes when alarms are not shown
 * as popups. LoadBackgndPage and the property accessors depend on the browser and path that Init
 * sets.
 */
using System;
using System.Collections.Generic;
using Calleno.MMICommon;
using System.Xml;
using System.Windows.Forms;
using System.Drawing;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;
using Control = System.Windows.Forms.Control;

namespace Calleno.MMICommon.GlobalObject
{
    public sealed class BackgndBrowser
    {
        #region BackgndBrowser:Variable
        private OCBrowser m_pBrowser;
        private ComponentPropertyZone m_pComponentPropertyZone;

        private PanelRectangle m_rectBackgnd;
        private PanelRectangle m_rectBackBone;//背景主軸區域
        private PanelRectangle m_rectFenubar; //列表區域
        private PanelRectangle m_rectFenuGroup;

        private string m_szBackgndFilePath;
        #endregion

        #region BackgndBrowser:Property
        /// <summary>
        /// Returns null unless the argument matches the marker string, so a caller gets the inner
        /// browser only by passing that exact text.
        /// </summary>
        internal OCBrowser GetControl(string szMagicString)
        {
            if (Tools.Str.NotEqu(szMagicString, "DO_NOT_USING_THIS_FUNCTION", false))
            {
                return null;
            }
            else
            {
                return m_pBrowser;
            }
        }
        internal BackgndBrowser()
        { }
        #endregion

        #region BackgndBrowser:Variable
        /// <summary>
        /// Null until Init has run, since the zone is created there around the new browser.
        /// </summary>
        internal ComponentPropertyZone ComponentProperty
        {
            get
            {
                return m_pComponentPropertyZone;
            }
        }
        #endregion
        #region BackgndBrowser:Method
        /// <summary>
        /// InitBackgndFilePath must run before WindowResolutionConfig because the latter reads the
        /// backbone rectangle, and both must run before the browser is positioned because the
        /// stretch factors are used there. Each call builds a new browser and, when alarms are not
        /// popups, adds another alarm handler.
        /// </summary>
        internal void Init()
        {
            InitBackgndFilePath();

            WindowResolutionConfig();

            //----------------------------------------------------------------
            m_pBrowser = new OCBrowser();
            m_pBrowser.DoAction += new OCBrowser.DoActionEventHandler(Sys.ActionCenter.ProcessOld);
            ((Control)m_pBrowser).MouseMove += new System.Windows.Forms.MouseEventHandler(Sys.ScreenSaver.MouseMove);

            m_pComponentPropertyZone = new ComponentPropertyZone(m_pBrowser);

            //----------------------------------------------------------------
            m_pBrowser.ScreenStretchType = (int)MMIConfig.ScreenStretchType;

            //------------- Modify Control Position By Panel:Backgnd ------------
            PanelRectangle rctSource = m_rectBackgnd;
            // Position and size are scaled by the layout stretch and truncated: with
            // LayoutHStretch 1.25, a panel with Left 10 and Width 780 gives X 12 and width 975.
            if (rctSource.DataValid)
            {
                ((Control)m_pBrowser).Location = new Point(
                    (int)(rctSource.Left * MMIConfig.LayoutHStretch),
                    (int)(rctSource.Top * MMIConfig.LayoutVStretch));
                ((Control)m_pBrowser).Size = new Size(
                    (int)(rctSource.Width * MMIConfig.LayoutHStretch),
                    (int)(rctSource.Height * MMIConfig.LayoutVStretch));

                // The unscaled panel size is kept as the XML default size, while Location and Size
                // above hold the stretched values.
                m_pBrowser.XmlDefaultSize = new Size(rctSource.Width, rctSource.Height);
                m_pBrowser.BorderStyle = rctSource.PanelBorder;
            }
            else
            {
                ((Control)m_pBrowser).Location = new Point(0, 0);
                ((Control)m_pBrowser).Size = new Size((int)(800 * MMIConfig.LayoutHStretch), (int)(550 * MMIConfig.LayoutVStretch));

                // With no valid background panel, an 800x550 page at the origin is assumed and
                // stretched the same way.
                m_pBrowser.XmlDefaultSize = new Size(800, 550);
                m_pBrowser.BorderStyle = BorderStyle.Fixed3D;
            }


            if (Machine.isNewMMI)
            {
                ((Control)m_pBrowser).Font = new Font("Monaco", 12 * MMIConfig.FontStretch, FontStyle.Regular);
            }

            //----------------------------------------------------------------
            if (!MMIConfig.isAlarmPopup)
            {
                // The marquee is kept up to date only when alarms are not shown as popups.
                Sys.CncEvent.CncAlarmChanged += new EventHandler(ProcessAlarmMarquee);
            }
        }

        /// <summary>
        /// Requires Init, which set both the browser and the path it loads.
        /// </summary>
        internal void LoadBackgndPage()
        {
            m_pBrowser.LoadPage(m_szBackgndFilePath, true);
            m_pBrowser.RegisterPageUpdateInfo();
        }

        internal string RaiseReadInput()
        {
            return ReadInputLine();
        }

        /// <summary>
        /// The box is cleared after reading, so each entered line is returned once; RaiseReadInput
        /// returns the same result.
        /// </summary>
        internal string ReadInputLine()
        {
            string strData = m_pBrowser.ComponentProperty["Inl_Inputbox.Value"].Trim();
            m_pBrowser.ComponentProperty["Inl_Inputbox.Value"] = "";
            return strData;
        }

        internal void PutMainTitle(string TitleName)
        {
            m_pBrowser.ComponentProperty["Lab_ScreenTitle.Caption"] = TitleName;
        }

        internal void PutHint(object sender, ScreenBase.HintEventArgs e)
        {
            m_pBrowser.ComponentProperty["Lab_Hint.Caption"] = e.Hint;
        }
        #endregion

        #region BackgndBrowser:Property
        internal IntPtr IdKey
        {
            get
            {
                // The window handle of the background browser.
                return ((Calleno.OpenCNC.Forms.Control)m_pBrowser).Handle;
            }
        }

        internal string szBackgndFilePath
        {
            get
            {
                return m_szBackgndFilePath;
            }
        }

        internal PanelRectangle rectBackBone
        {
            get
            {
                return m_rectBackBone;
            }
        }

        internal PanelRectangle rectFenubar
        {
            get
            {
                return m_rectFenubar;
            }
        }
        internal PanelRectangle rectFenuGroup
        {
            get
            {
                return m_rectFenuGroup;
            }
        }
        #endregion
        #region BackgndBrowser:Private-Method
        /// <summary>
        /// Layout stretch is display size over the configured layout size, and the screen stretch
        /// also scales by how the backbone panel compares with an 800x470 base. For example, a
        /// display 1024 wide with WindowLayout_Width 800 gives LayoutHStretch 1.28, and a backbone
        /// panel 640 wide then gives ScreenHStretch 640/800*1.28 = 1.024.
        /// </summary>
        private void WindowResolutionConfig()
        {
            // [Get Window Layout Hardware Display Size]
            Size szDisplaySize = MMIConfig.GetWindowDisplaySize();

            // [Get Current Layout Attribute]
            double dDisplayWidth = 1.0d * szDisplaySize.Width;
            double dDisplayHeight = 1.0d * szDisplaySize.Height;

            // [Get Backgnd Available Window Size]
            double dBackboneWidth = 800;
            double dBackboneHeight = 470;

            // [Compute Stretch-Value]
            MMIConfig.LayoutHStretch = dDisplayWidth / MMIConfig.WindowLayout_Width;
            MMIConfig.LayoutVStretch = dDisplayHeight / MMIConfig.WindowLayout_Height;
            // Fonts and screens use the smaller of the two axes, so scaled content keeps its
            // aspect ratio and fits both ways.
            MMIConfig.FontStretch = Math.Min((float)MMIConfig.LayoutHStretch, (float)MMIConfig.LayoutVStretch);

            MMIConfig.ScreenHStretch = m_rectBackBone.Width / dBackboneWidth * MMIConfig.LayoutHStretch;
            MMIConfig.ScreenVStretch = m_rectBackBone.Height / dBackboneHeight * MMIConfig.LayoutVStretch;
            MMIConfig.ScreenStretch = Math.Min(MMIConfig.ScreenHStretch, MMIConfig.ScreenVStretch);
        }

        /// <summary>
        /// Builds the background XML path and reads the four panel rectangles from it. For example,
        /// with fenu type 2 off and group number 3, the path is \Common\AppData\Backgnd_3.xml
        /// before RePath.
        /// </summary>
        private void InitBackgndFilePath()
        {
            string szBackgndXmlName;
            if (Machine.isFenuType2)
            {
                szBackgndXmlName = "Backgnd_WithFenuType2";
            }
            else
            {
                szBackgndXmlName = "Backgnd";
            }

            string szLocalRelativePath;
            // Group numbers 2 to 4 have their own XML; any other value, including 0, 1 or 5 and
            // above, uses the single-group file.
            if (Machine.AxesGroup.CurrGpNum >= 2 && Machine.AxesGroup.CurrGpNum <= 4)
            {
                //------------- Multi Group Xml -------------
                szLocalRelativePath = @"\Common\AppData\" + szBackgndXmlName + "_" + Machine.AxesGroup.CurrGpNum.ToString() + ".xml";
            }
            else
            {
                //------------- Single Group Xml -------------
                szLocalRelativePath = @"\Common\AppData\" + szBackgndXmlName + ".xml";
            }

            m_szBackgndFilePath = Paths.Res.RePath(szLocalRelativePath);

            m_rectBackgnd = new PanelRectangle(m_szBackgndFilePath, "Pan_Backgnd");
            m_rectBackBone = new PanelRectangle(m_szBackgndFilePath, "Pan_BackBone");
            m_rectFenubar = new PanelRectangle(m_szBackgndFilePath, "Pan_FenuBar");
            m_rectFenuGroup = new PanelRectangle(m_szBackgndFilePath, "Pan_FenuGroup");
        }

        /// <summary>
        /// Rebuilds the alarm marquee on each alarm change, leaving out alarms of the FB class.
        /// </summary>
        private void ProcessAlarmMarquee(object sender, EventArgs e)
        {
            //---------- 以下回檔視為FB使用之警車檔-----------
            TAlarmInfo[] ary_AlarmInfo = Cnc.Alarm.GetPending();
            List<TAlarmInfo> tempArray = new List<TAlarmInfo>();
            //---------- 若為FB警車則除去-----------
            if (ary_AlarmInfo != null)
            {
                for (int i = 0; i < ary_AlarmInfo.Length; ++i)
                {
                    // Only non-FB alarms are copied into the list that replaces the fetched array.
                    if (ary_AlarmInfo[i].ClassID != EAlarmClassID.FB)
                        tempArray.Add(ary_AlarmInfo[i]);
                }
                Array.Clear(ary_AlarmInfo, 0, ary_AlarmInfo.Length);
                ary_AlarmInfo = tempArray.ToArray();

            }
            // A null or empty result, including one where every pending alarm was FB, hides the
            // marquee and empties it.
            if (ary_AlarmInfo == null || ary_AlarmInfo.Length == 0)
            {
                m_pBrowser.ComponentProperty["Marq_Alarm.Visible"] = "false";
                m_pBrowser.Component["Marq_Alarm"].ClearItems();
            }
            else
            {
                // Old items are cleared before the new ones are added, so item indexes start again
                // at 0 and no old alarm text is left.
                m_pBrowser.Component["Marq_Alarm"].ClearItems();
                for (int i = 0; i < ary_AlarmInfo.Length; ++i)
                {
                    m_pBrowser.Component["Marq_Alarm"].AddItem(i, "Caption", MMIApi.AlarmInfo(false, ary_AlarmInfo[i]));
                }
                m_pBrowser.ComponentProperty["Marq_Alarm.Visible"] = "true";
            }

        }

        #endregion
    }
}
