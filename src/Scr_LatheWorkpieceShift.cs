/*
 * Lets the operator view and change the workpiece shift of a lathe's X and Z axes on a browser
 * page loaded in On_Init. Each On_Show rebuilds a table of up to six enabled, visible, linear
 * axes. For X and for Z it picks the axis whose group value has its lowest bit set and whose
 * AxisName code is smallest, hides the input for a letter that has no such axis, then refreshes
 * and turns page updates back on. Shift values live in Cnc.SystemVar[1, 1900 + axis id]. An edit
 * request needs the EditWorkShift right and a Yes answer, and then either sets an absolute value
 * or adds an increment.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    class Scr_LatheWorkpieceShift : ScreenBase
    {

        /// <summary>
        /// Created in On_Init; OnResize checks it for null because it may run before then.
        /// </summary>
        OCBrowser m_ocbWorkpieceShift;

        /// <summary>
        /// 1-based axis ids chosen in On_Show. 0 means no such axis, and RefreshScreen then reads
        /// SystemVar[1, 1900].
        /// </summary>
        int m_nX_ID;
        int m_nZ_ID;

        /// <summary>
        /// Parallel arrays filled by ConstructLenAxDB and packed from index 0; unused slots hold 0
        /// and null.
        /// </summary>
        int[] m_s_AxID = new int[6];
        string[] m_sz_s_AxName = new string[6];

        public Scr_LatheWorkpieceShift()
        {
			this.ScreenName = "LatheWorkpieceShift";
			
            this.ClientSize = ReLayout.Size(724, 410);
            m_szHelpFile = this.ScreenName;
            InitFenuActionDic();
        }

        protected override void On_Hide(Object oSender, ActionEventArgs e)
        {
            this.m_ocbWorkpieceShift.UnRegisterPageUpdateInfo();
            this.m_ocbWorkpieceShift.RefreshEnabled = false;
        }

        protected internal override void SetChildFocus()
        {
            m_ocbWorkpieceShift.Focus();
        }

        protected override void On_Init()
        {
            m_ocbWorkpieceShift = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbWorkpieceShift);

            m_ocbWorkpieceShift.ScreenStretchType = (int)MMIConfig.ScreenStretchType;

            m_ocbWorkpieceShift.Location = new Point(0, 0);
            m_ocbWorkpieceShift.Size = new Size(Width, Height);
            m_ocbWorkpieceShift.BorderStyle = BorderStyle.None;

            m_ocbWorkpieceShift.OnRequestEdit += new OCBrowser.RequestEditEventHandler(this.m_ocbWorkpieceShift_OnRequestEdit);
            m_ocbWorkpieceShift.LoadPage(Paths.Res.RePath(@"Screen\LatheWorkpieceShift\Brw_LatheWorkpieceShift_Main.xml"), true);
            m_ocbWorkpieceShift.RefreshEnabled = false;
        }

        protected override void On_Show()
        {
            int nXReal = 0;
            int nZReal = 0;
            m_nX_ID = 0;
            m_nZ_ID = 0;
            ConstructLenAxDB();

            for (int i = 0; i < 6; i++)
            {
                // The id > 0 test skips unused slots before their null name is read; names built
                // by ConstructLenAxDB always have at least one character.
                if (m_s_AxID[i] > 0 && ((Machine.Param.AxesGroupOfAxis[m_s_AxID[i] - 1] & 1) == 1))
                {
                    if (m_sz_s_AxName[i][0] == 'X')
                        if (m_nX_ID == 0 || nXReal > Machine.Param.AxisName[m_s_AxID[i] - 1])
                        {
                            m_nX_ID = m_s_AxID[i];
                            nXReal = Machine.Param.AxisName[m_nX_ID - 1];
                        }
                    if (m_sz_s_AxName[i][0] == 'Z')
                        if (m_nZ_ID == 0 || nZReal > Machine.Param.AxisName[m_s_AxID[i] - 1])
                        {
                            m_nZ_ID = m_s_AxID[i];
                            nZReal = Machine.Param.AxisName[m_s_AxID[i] - 1];
                        }
                }

            }

            if (m_nX_ID == 0)
                m_ocbWorkpieceShift.ComponentProperty["Input_X.Visible"] = "false";
            else
                m_ocbWorkpieceShift.ComponentProperty["Input_X.Visible"] = "true";
            if (m_nZ_ID == 0)
                m_ocbWorkpieceShift.ComponentProperty["Input_Z.Visible"] = "false";
            else
                m_ocbWorkpieceShift.ComponentProperty["Input_Z.Visible"] = "true";


            // Values are written into the page before update registration and refreshing are
            // turned back on.
            RefreshScreen();
            m_ocbWorkpieceShift.Focus();
            m_ocbWorkpieceShift.RegisterPageUpdateInfo();
            m_ocbWorkpieceShift.RefreshEnabled = true;

        }

        #region Api
        protected override void OnResize(EventArgs e)
        {
            Rectangle rctClient = GetClientRect();
            if (m_ocbWorkpieceShift != null)
            {
                m_ocbWorkpieceShift.Location = new Point(rctClient.X, rctClient.Y);
                m_ocbWorkpieceShift.Size = new Size(rctClient.Width, rctClient.Height);
            }
            base.OnResize(e);
        }
        #endregion

        #region Private Method

        private void InitFenuActionDic()
        {
            AddAction("DoSetWorkShift", new DoActionHandler(DoSetWorkShift));
        }

        /// <summary>
        /// Bound to the DoSetWorkShift action in InitFenuActionDic; it only raises a screen switch.
        /// </summary>
        private void DoSetWorkShift(Object sender, EventArgs e)
        {
            RaiseSwitchScreen();
        }

        private void m_ocbWorkpieceShift_OnRequestEdit(Object sender, OCBrowser.RequestEditEventArgs e)
        {
            string szInputLayout = "";
            string szInputOP = "";
            int indx = -1;

            // Marked handled before any check, so it stays handled on the early permission return
            // and on a No answer.
            e.bHandled = true;

            // The raw line is stored in m_szInputLineValue before the permission check;
            // IncUpdateInputValue reads this field rather than its own arguments.
            m_szInputLineValue = RaiseReadInputLine();

            if (!Authority.AuthoManager.CheckActionValid("EditWorkShift"))
                return;

            m_szInputLineValue = m_szInputLineValue.ToUpper();

            Frm_MMIMessageBox.InputButton btnTypes = Frm_MMIMessageBox.InputButton.YesNo;

            if (ShowMessageBox.Show(ResMap.Lookup("MMI::WorkPieceLathe::ConfirmShift"), ResMap.Lookup("MMI::WorkPieceLathe::ConfirmTitle"), btnTypes) == DialogResult.Yes)
            {
                // An empty line leaves indx at -1 and the letter empty, which falls through to
                // IncUpdateInputValue.
                if (m_szInputLineValue.Length > 0)
                {
                    indx = m_szInputLineValue.IndexOf("=");

                    szInputLayout = m_szInputLineValue.Substring(0, 1);
                }

                // After ToUpper, "x=1.5" gives indx 1, letter X and value "1.5". "Z2" takes the
                // next branch with value "2", and "0.3" goes to the incremental branch.
                if (indx > 0)
                {
                    szInputOP = m_szInputLineValue.Substring(indx + 1, m_szInputLineValue.Length - indx - 1);
                    AbsUpdateInputValue(szInputLayout, szInputOP);
                }
                else if ((szInputLayout == "X") || (szInputLayout == "Z"))
                {
                    szInputOP = m_szInputLineValue.Substring(1, m_szInputLineValue.Length - 1);
                    AbsUpdateInputValue(szInputLayout, szInputOP);
                }
                else
                    IncUpdateInputValue(szInputLayout, szInputOP);

                RefreshScreen();
            }
        }

        private void RefreshScreen()
        {
            m_ocbWorkpieceShift.ComponentValue["Input_X"] = Cnc.SystemVar[1, 1900 + m_nX_ID];
            m_ocbWorkpieceShift.ComponentValue["Input_Z"] = Cnc.SystemVar[1, 1900 + m_nZ_ID];
        }

        /// <summary>
        /// Scans axes 1 to 6 (the i &lt;= 18 bound never limits) and keeps the enabled, visible,
        /// linear ones. Both arrays are cleared first so entries from an earlier show do not
        /// remain.
        /// </summary>
        private void ConstructLenAxDB()
        {
            string sz_Prefix;
            int n_String;
            int nAxisIndex = 0;
            Array.Clear(m_s_AxID, 0, m_s_AxID.Length);
            Array.Clear(m_sz_s_AxName, 0, m_sz_s_AxName.Length);
            string[] sz_AxesCatagory = { " ", "X", "Y", "Z", "A", "B", "C", "U", "V", "W" };
            for (int i = 1; i <= 6 && i <= 18; ++i)
            {
                if (Machine.Axis.isEnable((i - 1)) && Machine.Axis.isVisible(i - 1) && Machine.Axis.isLinear(i - 1))
                {
                    n_String = Machine.Param.AxisName[i - 1];
                    // The hundreds digit of the code picks the letter and a nonzero remainder is
                    // appended: 302 gives "Z2", 100 gives "X", and codes under 100 get a space
                    // prefix.
                    sz_Prefix = sz_AxesCatagory[n_String / 100];

                    if (n_String % 100 != 0)
                    {
                        m_sz_s_AxName[nAxisIndex] = sz_Prefix + (n_String % 100).ToString();
                    }
                    else
                    {
                        m_sz_s_AxName[nAxisIndex] = sz_Prefix;
                    }

                    m_s_AxID[nAxisIndex] = i;
                    nAxisIndex++;
                }
            }
        }

        /// <summary>
        /// The first argument is the axis letter. A value that fails to parse, or a letter whose
        /// axis is missing, shows the number-only message and writes nothing; any other letter
        /// writes nothing without a message.
        /// </summary>
        private void AbsUpdateInputValue(string szInputOP, string szInputValue)
        {
            double nTempValue = 0;

            try
            {
                nTempValue = Convert.ToDouble(szInputValue);
            }
            catch
            {
                ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrNumberOnly"));
                return;
            }

            if (szInputOP == "X")
            {
                if (m_nX_ID == 0)
                {
                    ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrNumberOnly"));
                    return;
                }
                // New shift = old shift - entered value + State[180 + id] / 10^State[260 + id].
                // For example, old 5, entered 2 and State values 12345 and 3 give 5 - 2 + 12.345 =
                // 15.345.
                Cnc.SystemVar[1, 1900 + this.m_nX_ID] = (Convert.ToDouble(Cnc.SystemVar[1, 1900 + this.m_nX_ID]) - nTempValue + (double)((double)Cnc.State[180 + this.m_nX_ID] / Math.Pow(10, (double)Cnc.State[260 + this.m_nX_ID])));
            }
            else if (szInputOP == "Z")
            {
                if (m_nZ_ID == 0)
                {
                    ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrNumberOnly"));
                    return;
                }
                Cnc.SystemVar[1, 1900 + this.m_nZ_ID] = (Convert.ToDouble(Cnc.SystemVar[1, 1900 + this.m_nZ_ID]) - nTempValue + (double)((double)Cnc.State[180 + this.m_nZ_ID] / Math.Pow(10, (double)Cnc.State[260 + this.m_nZ_ID])));
            }

        }

        /// <summary>
        /// Both arguments are ignored and the whole input line is parsed; a parse failure shows the
        /// message and adds 0. The target is whichever of Input_X or Input_Z has focus, so 3 plus
        /// "0.5" gives 3.5.
        /// </summary>
        private void IncUpdateInputValue(string szInputOP, string szInputValue)
        {
            double nTempValue = 0;
            try
            {
                nTempValue = Convert.ToDouble(m_szInputLineValue);
            }
            catch
            {
                nTempValue = 0;
                ShowMessageBox.Show(ResMap.Lookup("OCBrowser::ErrNumberOnly"));
            }

            if (m_szFocusComponent == "Input_X" && m_nX_ID != 0)
                Cnc.SystemVar[1, 1900 + m_nX_ID] = (((double)Cnc.SystemVar[1, 1900 + this.m_nX_ID]) + nTempValue);
            else if (m_szFocusComponent == "Input_Z" && m_nZ_ID != 0)
                Cnc.SystemVar[1, 1900 + m_nZ_ID] = (((double)Cnc.SystemVar[1, 1900 + this.m_nZ_ID]) + nTempValue);

        }
        #endregion

    }
}
