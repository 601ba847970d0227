/*
 * Popup screen that hosts an OCBrowser to edit either one value or several bit fields that combine
 * into a single integer. The browser is created in On_Init, and the other methods assume it
 * exists. UpdateScreen loads the screen XML and captures the first and last grid names.
 * SetInputDetail then fills the components, and in Multi mode their names are built from those
 * grid names, so it has to come after UpdateScreen. GetValue reads the entries back, and On_Show
 * and On_Hide switch browser refresh on and off.
 */
#region

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;

#endregion

namespace Calleno.MMICommon
{
    internal class Scr_TuningInput : ScreenBase
    {
        #region Constructors (1)

        public Scr_TuningInput()
        {
            ScreenName = "Scr_TunningInput";
            ClientSize = ReLayout.Size(405, 340);
            // The help file shares the screen's name.
            m_szHelpFile = ScreenName;
            CloseButtonVisible = false;
            SetPopupbase(true);
            LoadScreen();
        }
        #endregion Constructors

        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            // Stops browser refresh while the screen is hidden; On_Show turns it back on.
            m_ocbInput.RefreshEnabled = false;
        }

        protected internal override void On_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape hides the popup; other keys are ignored here.
            if (e.KeyCode == Keys.Escape)
            {
                setScreenHide();
            }
        }

        protected internal override void SetChildFocus()
        {
            // Focuses the component chosen by SetInputDetail: Inp_Value for one value, or the
            // first grid entry for several.
            m_ocbInput.SetFocusTo(m_szFocusInput);
        }

        #region Methods (4)

        // Public Methods (4) 
        public int GetValue()
        {
            // Returns -99999999 when a needed entry is empty, so callers must treat that number as
            // "no value". In Single mode each lowercase 'h' is removed, and the text is read as
            // hex only if the upper-cased format contains both "LONG:" and "H"; otherwise it is
            // read as decimal. In hex mode, "1Fh" gives 31.
            string szValue = "";
            if (m_ScreenType == InputScreenType.Singal)
            {
                szValue = Convert.ToString(m_ocbInput.ComponentProperty["Inp_Value.Value"].Replace("h", ""));
                if (szValue == "")
                    return -99999999;
                string szFormat = m_ocbInput.ComponentProperty["Inp_Value.InputFormat"].ToUpper();
                if (szFormat.IndexOf("LONG:") > -1 && szFormat.IndexOf("H") > -1)
                    return Convert.ToInt32(szValue, 16);
                return Convert.ToInt32(szValue);
            }
            else if (m_ScreenType == InputScreenType.Multi)
            {
                // Each Multi entry is read as hex, masked to its nBits and placed above the bits
                // of the earlier entries. Widths 4 and 4 with "3" and "A" give 3 + (10 << 4) =
                // 163.
                int nShiftBits = 0;
                int nValue = 0;
                for (int i = 0; i < m_nTotalInput; i++)
                {
                    string szComponentName = string.Format("{0}.Inp_Value[{1}]", m_szGridTableName2, i + 1);
                    string szTmpValue = m_ocbInput.ComponentProperty[szComponentName + ".Value"];
                    if (szTmpValue.Length == 0)
                        return -99999999;
                    int nTmpValue = Convert.ToInt32(szTmpValue.Replace("h", ""), 16);
                    int nBits = m_InfoList[i].nBits;
                    // Math.Pow(2, nBits) - 1 is a mask of nBits low ones, for example 15 for 4
                    // bits, so an entry value wider than that loses its upper bits.
                    nValue += (nTmpValue & Convert.ToInt32(Math.Pow(2, nBits) - 1)) << nShiftBits;
                    nShiftBits += nBits;
                }
                return nValue;
            }
            // Reached only if m_ScreenType holds a value outside the enum.
            return 0;
        }

        public enum InputScreenType
        {
            Singal,
            Multi
        }

        public void SetInputDetail(List<InputDetail> infoList, string szUnit, InputScreenType screenType)
        {
            // Single mode uses only infoList[0], so the list must hold at least one entry; Multi
            // writes one grid row per entry.
            m_ScreenType = screenType;
            switch (m_ScreenType)
            {
                case InputScreenType.Singal:
                    m_ocbInput.ComponentProperty["Inp_Value.InputRange"] = infoList[0].szRange;
                    m_ocbInput.ComponentProperty["Inp_Value.InputFormat"] = infoList[0].szFormat;
                    m_ocbInput.ComponentProperty["Inp_Value.Value"] = infoList[0].szValue;
                    // A unit of "" or "--" keeps the label hidden in Single mode; Multi only skips
                    // "".
                    if (szUnit != "" && szUnit != "--")
                    {
                        m_ocbInput.ComponentProperty["Lab_Unit.Caption"] = szUnit;
                        m_ocbInput.ComponentProperty["Lab_Unit.Visible"] = "True";
                    }
                    // Only the exact text "Read Only" disables the entry.
                    if (infoList[0].szPermission == "Read Only")
                    {
                        m_ocbInput.ComponentProperty["Inp_Value.Enabled"] = "False";
                    }
                    m_szFocusInput = "Inp_Value";
                    // Height is 70 per entry plus 50, scaled by VStretch; one entry gives 120
                    // before scaling.
                    Height = (int)ReLayout.VStretch * (infoList.Count * 70 + 50);
                    break;
                case InputScreenType.Multi:
                    for (int i = 0; i < infoList.Count; i++)
                    {
                        string szLab_Item = string.Format("{0}.Lab_Item[{1}]", m_szGridTableName1, i + 1);
                        string szInp_Value = string.Format("{0}.Inp_Value[{1}]", m_szGridTableName2, i + 1);
                        string szLab_Unit = string.Format("{0}.Lab_Unit[{1}]", m_szGridTableName2, i + 1);
                        m_ocbInput.ComponentProperty[szInp_Value + ".InputRange"] = infoList[i].szRange;
                        m_ocbInput.ComponentProperty[szInp_Value + ".InputFormat"] = infoList[i].szFormat;
                        m_ocbInput.ComponentProperty[szInp_Value + ".Value"] = infoList[i].szValue;
                        if (infoList[i].szCaption != "")
                        {
                            m_ocbInput.ComponentProperty[szLab_Item + ".Caption"] = infoList[i].szCaption;
                            m_ocbInput.ComponentProperty[szLab_Item + ".Visible"] = "True";
                        }
                        if (szUnit != "")
                        {
                            m_ocbInput.ComponentProperty[szLab_Unit + ".Caption"] = szUnit;
                            m_ocbInput.ComponentProperty[szLab_Unit + ".Visible"] = "True";
                        }
                        if (infoList[i].szPermission == "Read Only")
                        {
                            m_ocbInput.ComponentProperty[szInp_Value + ".Enabled"] = "False";
                        }
                    }
                    // Above four entries, rows shrink to 30 each: five entries give 200, while
                    // four give 330.
                    if (infoList.Count > 4)
                    {
                        Height = (int)ReLayout.VStretch * (infoList.Count * 30 + 50);
                    }
                    else
                    {
                        Height = (int)ReLayout.VStretch * (infoList.Count * 70 + 50);
                    }
                    // GetValue loops over this count and indexes m_InfoList with it, so both must
                    // come from the same list.
                    m_nTotalInput = infoList.Count;
                    m_szFocusInput = string.Format("{0}.Inp_Value[{1}]", m_szGridTableName2, 1);
                    break;
            }
            // Kept so that GetValue can read each entry's bit width.
            m_InfoList = infoList;
        }

        public void UpdateScreen(string szScrXML, string szScrName)
        {
            m_ocbInput.Size = ReLayout.Size(450, 400);
            m_ocbInput.LoadXML(szScrXML);
            // The first grid supplies the Lab_Item names and the last grid supplies the Inp_Value
            // and Lab_Unit names used by SetInputDetail and GetValue.
            int nKeyWordIdx1 = szScrXML.IndexOf("Grid Name=\"");
            int nKeyWordIdx2 = szScrXML.LastIndexOf("Grid Name=\"");
            // A found last match implies a found first match. With one grid both names are the
            // same, and with none the previous names stay.
            if (nKeyWordIdx2 > -1)
            {
                // 11 is the length of Grid Name=", so the name starts there and runs to the next
                // quote.
                m_szGridTableName1 = szScrXML.Substring(nKeyWordIdx1 + 11, szScrXML.Substring(nKeyWordIdx1 + 11).IndexOf("\""));
                m_szGridTableName2 = szScrXML.Substring(nKeyWordIdx2 + 11, szScrXML.Substring(nKeyWordIdx2 + 11).IndexOf("\""));
            }
        }

        #endregion Methods

        #region Fields (3)

        private OCBrowser m_ocbInput;
        private InputScreenType m_ScreenType;
        private List<InputDetail> m_InfoList;
        /// <summary>
        /// Stays 1 in Single mode; Multi sets it to the entry count.
        /// </summary>
        private int m_nTotalInput = 1;

        private string m_szGridTableName1 = "";
        private string m_szGridTableName2 = "";
        private string m_szFocusInput = "";

        #endregion Fields

        private void m_ocbInput_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            // On each focus change, shows the focused component's InputRange as the hint text.
            RaisePutHint(null, new HintEventArgs("Range : " + m_ocbInput.ComponentProperty[m_szFocusComponent + ".InputRange"]));
        }

        protected override void On_Init()
        {
            this.m_ocbInput = new OCBrowser();
            this.SuspendLayout();
            this.AddBrowserControlIntoScreen(this.m_ocbInput);

            // 
            // m_ocbInput
            // 
            this.m_ocbInput.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            this.m_ocbInput.Location = new System.Drawing.Point(0, 0);
            this.m_ocbInput.Size = new System.Drawing.Size(this.Width, this.Height);
            this.m_ocbInput.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_ocbInput.ForeColor = System.Drawing.Color.Blue;
            // Refresh stays off until On_Show.
            this.m_ocbInput.RefreshEnabled = false;
            this.m_ocbInput.Font = new Font(MMIConfig.DefAppFontType, 12, FontStyle.Regular);
            this.m_ocbInput.OnFocusChanged += new OCBrowser.BrowserEventHandler(m_ocbInput_OnFocusChanged);
            this.ResumeLayout(false);
        }

        protected override void On_Show()
        {
            m_ocbInput.RefreshEnabled = true;
            m_ocbInput.Focus();
            Sys.ActionCenter.ChangeFenu("SerialTunningInput");
        }

        protected override void OnResize(EventArgs e)
        {
            Rectangle ClientRECT = GetClientRect();

            // m_ocbInput is null until On_Init runs, and setting ClientSize in the constructor can
            // raise a resize before that.
            if (m_ocbInput != null)
            {
                // The browser is stretched to fill the rectangle from GetClientRect.
                m_ocbInput.Location = new System.Drawing.Point(ClientRECT.X, ClientRECT.Y);
                m_ocbInput.Size = new System.Drawing.Size(ClientRECT.Width, ClientRECT.Height);
            }

            base.OnResize(e);
        }
    }
}
