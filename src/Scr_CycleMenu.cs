using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.OBControl;
using Calleno.MMICommon.OBControl.FenuListClass;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Canned-cycle menu of the NC editor: a FenuList over R"Common\CanCycle\canCycleParameter.xml"
    /// (and the menu files its buttons name), opened at the root fenu set by SetRootFenu. An entry
    /// without a link raises DoCycleSelected with its action ("SHOW::G81", "INSERT::G80"...).
    /// </summary>
    internal class Scr_CycleMenu : ScreenBase
    {
        public delegate void DoCycleSelectEventHandler(object sender, string szActionValue);
        public event DoCycleSelectEventHandler DoCycleSelected;

        private FenuList m_FenuList;
        private string m_szRootFenu = "CanCycleMain";

        public Scr_CycleMenu()
        {
            ScreenName = "CycleMenu";
            m_szHelpFile = ScreenName;
            CloseButtonVisible = false;
            SetPopupbase(true);
            // The cycle list is read now: the editor looks a cycle up (DoEditCycle) before the menu is ever shown.
            LoadScreen();
        }

        /// <summary>
        /// 目前選單層數, 0 = root
        /// </summary>
        public int FenuStep
        {
            get { return (m_FenuList == null) ? 0 : Math.Max(0, m_FenuList.nFenuStepCount - 1); }
        }

        /// <summary>
        /// Shows the menu from the given fenu.
        /// </summary>
        public void SetRootFenu(string szFenu)
        {
            m_szRootFenu = szFenu;
            if (m_FenuList != null) m_FenuList.szRootName = szFenu;
        }

        /// <summary>
        /// Places the menu on the given rectangle of its parent.
        /// </summary>
        internal new void RectangleToClient(Rectangle rect)
        {
            Bounds = rect;
        }

        protected override void On_Init()
        {
            Rectangle rect = GetClientRect();
            m_FenuList = new FenuList();
            m_FenuList.Location = rect.Location;
            m_FenuList.Size = rect.Size;
            m_FenuList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_FenuList.Font = new Font(MMIConfig.DefAppFontType, 12f * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            m_FenuList.ForeColor = Color.Black;
            m_FenuList.BackColor = Color.White;
            m_FenuList.SelForeColor = Color.White;
            m_FenuList.SelBackColor = Color.Blue;
            m_FenuList.nRowHeight = ReLayout.Size(0, 30).Height;
            m_FenuList.nColWidth = ReLayout.Size(120, 0).Width;
            m_FenuList.nOutline = Num.FastIntParse(Init.m_CanCycle.m_outline);
            m_FenuList.DoItemSelected += new FenuList.DoItemSelectedEventHandler(m_FenuList_DoItemSelected);
            Controls.Add(m_FenuList);

            string szFile = Paths.Res.RePath(@"\Common\CanCycle\canCycleParameter.xml");
            if (File.Exists(szFile))
            {
                Init.m_CanCycle.BuildCanCycleList(szFile);
                m_FenuList.szRootName = m_szRootFenu;
                m_FenuList.LoadCycleMenu(szFile);
            }
        }

        protected internal override void SetChildFocus()
        {
            if (m_FenuList != null) m_FenuList.SetMenuButtonFocus();
        }

        private void m_FenuList_DoItemSelected(object sender, SelectFenuArgs e)
        {
            if (DoCycleSelected != null) DoCycleSelected(this, e.szFenuAction);
        }
    }
}
