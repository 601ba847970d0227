/*
 * Sets up a tilted feature coordinate frame: the operator enters or captures points, vectors or
 * angles into registry variables, and on completion the code turns them into three axes. It then
 * solves Z-X-Z Euler angles from those axes and issues a G68.2 block with the origin and the
 * angles. Registry variable 4750 selects one of four input methods, and both On_Init and the 100
 * ms timer load the matching browser page for it. GetFeatureAxis must run before SolveEulerAngle
 * and before the origin offset, because both read the axes and the fail flag that it leaves in the
 * fields. Polling registration and the timer are started in On_Show and stopped in On_Hide.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    class Scr_FeatureCoordinate : ScreenBase
    {
        /// <summary>
        /// Browser control that hosts the XML page; its events feed the hint line and
        /// m_szFocusField.
        /// </summary>
        OCBrowser m_ocbFeatureCoordinate;
        /// <summary>
        /// Name of the page component that last received focus; DoSetupCoord uses it to pick which
        /// point to capture, and while it is null no point is captured.
        /// </summary>
        string m_szFocusField;
        /// <summary>
        /// Axes and origin of the feature frame as left by GetFeatureAxis and DoCompleteSetup, in
        /// registry units divided by 1000.
        /// </summary>
        Vector3D m_FeatureAxisX, m_FeatureAxisY, m_FeatureAxisZ, m_FeatureOrigin;
        /// <summary>
        /// Reference axis chosen from parameter 3002 by GetActualZAxis; the tool direction mode
        /// multiplies it with the tool vector to get the X axis.
        /// </summary>
        Vector3D m_ActualZAxis;                    
        /// <summary>
        /// Euler angles in degrees, written by SolveEulerAngle and formatted into the I, J and K
        /// words.
        /// </summary>
        Double m_Euler1, m_Euler2, m_Euler3;
        /// <summary>
        /// One-based axis indexes found by GetRotaryAxisID; they keep their previous value (0 at
        /// first) when no axis matches.
        /// </summary>
        int m_nMasterRotaryAxis, m_nSlaveRotaryAxis;
        string m_szExeBlockString;
        /// <summary>
        /// Set by every branch of GetFeatureAxis; when it is true, DoCompleteSetup skips the
        /// transform.
        /// </summary>
        bool m_bGetFeatureAxisFail;
        /// <summary>
        /// Drives tmr_100ms_Tick and is enabled only between On_Show and On_Hide.
        /// </summary>
        private System.Windows.Forms.Timer m_tmr_100ms;
        /// <summary>
        /// Value of registry variable 4750 that the current page was loaded for; each tick compares
        /// against it to detect a mode change.
        /// </summary>
        int m_nGuidanceMode;

        public Scr_FeatureCoordinate()
        {
            CreateScreen();
        }

        /// <summary>
        /// Undoes On_Show: polling, the hint line, the timer and page refresh all stop while the
        /// screen is hidden.
        /// </summary>
        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            UnRegisterPollingDevice();
            this.RaisePutHint(null, new HintEventArgs(""));
            m_tmr_100ms.Enabled = false;
            m_ocbFeatureCoordinate.RefreshEnabled = false;
        }

        protected internal override void SetChildFocus()
        {
            if (m_ocbFeatureCoordinate != null) m_ocbFeatureCoordinate.Focus();
        }

        protected override void RegisterPollingDevice()
        {
            // Device buffers are used only in TCP mode; in any other mode the method does nothing.
            if (!OcApiTCP.IsTCPMode())
                return;

            // Registers the three values that tmr_100ms_Tick reads with Polling: states 78 and 82
            // and registry variable 4750.
            var attachDevice = new System.Collections.Generic.List<CncDeviceObject>();
            attachDevice.Add(new CncDeviceObject(EDevice_Type.eSTATE, 78));
            attachDevice.Add(new CncDeviceObject(EDevice_Type.eSTATE, 82));
            attachDevice.Add(new CncDeviceObject(EDevice_Type.eRegistryVar, 4750));

            Cnc.RegisterDeviceBuffer(m_ocbFeatureCoordinate.Handle, attachDevice);

            m_ocbFeatureCoordinate.RegisterPageUpdateInfo(); 
        }

        protected override void UnRegisterPollingDevice()
        {
            // Mirrors RegisterPollingDevice, so outside TCP mode it also does nothing.
            if (!OcApiTCP.IsTCPMode())
                return;

            Cnc.UnRegisterDeviceBuffer(m_ocbFeatureCoordinate.Handle);
        }

        #region Overrided Method
        protected override void On_Init()
        {
            m_ocbFeatureCoordinate = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbFeatureCoordinate);

            m_ocbFeatureCoordinate.ScreenStretchType = (int)MMIConfig.ScreenStretchType;

            m_ocbFeatureCoordinate.Location = new Point(0, 0);
            m_ocbFeatureCoordinate.Size = new Size(Width, Height);
            m_ocbFeatureCoordinate.BorderStyle = BorderStyle.None;
            m_ocbFeatureCoordinate.OnHintChanged += new OCBrowser.HintChangedEventHandler(OCB_FeatureCoordinate_OnHintChanged);
            m_ocbFeatureCoordinate.OnFocusChanged += new OCBrowser.BrowserEventHandler(OCB_FeatureCoordinate_OnFocusChanged);
            // Refresh stays off until On_Show turns it on.
            m_ocbFeatureCoordinate.RefreshEnabled = false;

            // Created disabled; On_Show enables it, so no tick runs before the page has been
            // loaded.
            m_tmr_100ms = new System.Windows.Forms.Timer();
            m_tmr_100ms.Enabled = false;
            m_tmr_100ms.Interval = 100;
            m_tmr_100ms.Tick += tmr_100ms_Tick;

            // The rotary axis indexes and the reference axis are read from parameters here.
            // SetToolTipLocation refreshes the rotary indexes before each capture, but the
            // reference axis is not read again.
            GetRotaryAxisID();
            GetActualZAxis();
            // Any value of 4750 outside 0 to 3 falls back to the Euler page here. The timer
            // instead keeps the current page for such values.
            switch (Cnc.RegistryVar[4750])
            {
                case 0:
                    m_ocbFeatureCoordinate.LoadPage(Paths.Res.RePath(@"Screen\FeatureCoordinate\Brw_FeatureCoordinate_3PTS.xml"), true);
                    break;
                case 1:
                    m_ocbFeatureCoordinate.LoadPage(Paths.Res.RePath(@"Screen\FeatureCoordinate\Brw_FeatureCoordinate_TOOL.xml"), true);
                    break;
                case 2:
                    m_ocbFeatureCoordinate.LoadPage(Paths.Res.RePath(@"Screen\FeatureCoordinate\Brw_FeatureCoordinate_EULER.xml"), true);
                    break;
                case 3:
                    m_ocbFeatureCoordinate.LoadPage(Paths.Res.RePath(@"Screen\FeatureCoordinate\Brw_FeatureCoordinate_2VECS.xml"), true);
                    break;
                default:
                    m_ocbFeatureCoordinate.LoadPage(Paths.Res.RePath(@"Screen\FeatureCoordinate\Brw_FeatureCoordinate_EULER.xml"), true);
                    break;
            }
            // Recorded after loading, so a tick reloads nothing unless the mode changes
            // afterwards.
            m_nGuidanceMode = Cnc.RegistryVar[4750];
        }

        protected override void On_Show()
        {
            RegisterPollingDevice();
            m_tmr_100ms.Enabled = true;
            m_ocbFeatureCoordinate.RefreshEnabled = true;
        }

        protected override void OnResize(EventArgs e)
        {
            Rectangle screenRect = base.GetClientRect();

            // CreateScreen sets ClientSize from the constructor, which can raise OnResize before
            // On_Init has created the browser; the null check covers that case.
            if (m_ocbFeatureCoordinate != null)
            {
                m_ocbFeatureCoordinate.Location = new Point(screenRect.X, screenRect.Y);
                m_ocbFeatureCoordinate.Size = new Size(screenRect.Width, screenRect.Height);
            }

            base.OnResize(e);
        }
        #endregion

        #region Private Method
        void CreateScreen()
        {
            this.ClientSize = Tools.ReLayout.Size(724, 410);
            ScreenName = "FeatureCoordinate";
            m_szHelpFile = ScreenName;

            // Binds action names to the handlers below; DoCompleteSetup runs the full axis, angle
            // and origin sequence.
            AddAction("DoSetupCoord", DoSetupCoord);
            AddAction("DoCompleteSetup", DoCompleteSetup);
            AddAction("DoCancelFeature", DoCancelFeature);
            AddAction("ShowMenuFeatureCoord", SwitchFeatureCoordScreen);
        }
        #endregion

        #region OCB_FeatureCoordinateEvent Process
        private void OCB_FeatureCoordinate_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            // Copies the browser's own hint text to the screen's hint line.
            RaisePutHint(null, new HintEventArgs(m_ocbFeatureCoordinate.HintLine));
        }

        private void OCB_FeatureCoordinate_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            m_szFocusField = e.ComponentName;
        }
        #endregion

        #region Action
        private void DoSetupCoord(object sender, EventArgs e)
        {           
            // Points can be captured only while state 82 equals 69; otherwise a message is shown
            // and nothing is written.
            if (Cnc.State[82] != 69)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::FeatureCoordinate::BackToG69"));                    
                return;
            }

            // Each input row maps to three consecutive registry variables: origin to 4751–4753,
            // point 2 to 4754–4756 and point 3 to 4757–4759. Any other focused field captures
            // nothing.
            if (m_szFocusField == "Inp_OriginX" || m_szFocusField == "Inp_OriginY" || m_szFocusField == "Inp_OriginZ")
                SetToolTipLocation(4751, 4752, 4753);
            else if (m_szFocusField == "Inp_Point2X" || m_szFocusField == "Inp_Point2Y" || m_szFocusField == "Inp_Point2Z")
                SetToolTipLocation(4754, 4755, 4756);
            else if (m_szFocusField == "Inp_Point3X" || m_szFocusField == "Inp_Point3Y" || m_szFocusField == "Inp_Point3Z")
                SetToolTipLocation(4757, 4758, 4759);            
        }
               
        private void DoCompleteSetup(object sender, EventArgs e) 
        {
            Frm_MMIMessageBox.InputButton InputButton = Frm_MMIMessageBox.InputButton.YesNo;    
                        
            // This must run before SolveEulerAngle, which reads the axes it leaves behind. In the
            // Euler mode the axes are built from the entered angles.
            GetFeatureAxis();     

            // A failed axis build has already shown its own message, so nothing more is reported
            // here.
            if (!m_bGetFeatureAxisFail)   
            {
                SolveEulerAngle();
               
                try
                { 
                    // State 16 indexes the milling tool table. If this lookup throws, the catch
                    // below uses the entered origin with no radius offset.
                    Cnc.TMillTool MillCurrentToolInfo = Cnc.ToolTable.Mill[Cnc.State[16]];

                    // In every mode the origin is the point in 4751–4753, moved back along the new
                    // Z axis by the effective radius (geometry minus wear). Example: raw values
                    // 10000, 20000, 30000 with Z = (0, 0, 1), radius 5 and wear 0.2 give the
                    // origin (10, 20, 25.2).
                    m_FeatureOrigin.X = Cnc.RegistryVar[4751] / 1000.0 - m_FeatureAxisZ.X * (MillCurrentToolInfo.RadiusGeometry - MillCurrentToolInfo.RadiusWear);
                    m_FeatureOrigin.Y = Cnc.RegistryVar[4752] / 1000.0 - m_FeatureAxisZ.Y * (MillCurrentToolInfo.RadiusGeometry - MillCurrentToolInfo.RadiusWear);
                    m_FeatureOrigin.Z = Cnc.RegistryVar[4753] / 1000.0 - m_FeatureAxisZ.Z * (MillCurrentToolInfo.RadiusGeometry - MillCurrentToolInfo.RadiusWear);
                }
                 
                catch
                {
                    m_FeatureOrigin.X = Cnc.RegistryVar[4751] / 1000.0;
                    m_FeatureOrigin.Y = Cnc.RegistryVar[4752] / 1000.0;
                    m_FeatureOrigin.Z = Cnc.RegistryVar[4753] / 1000.0;
                }

                // Each value gets three decimals and the current culture's decimal separator. The
                // example above gives G68.2 X10.000 Y20.000 Z25.200, followed by the I, J and K
                // angles.
                m_szExeBlockString = "G68.2 X" + m_FeatureOrigin.X.ToString("0.000");
                m_szExeBlockString += " Y" + m_FeatureOrigin.Y.ToString("0.000");
                m_szExeBlockString += " Z" + m_FeatureOrigin.Z.ToString("0.000");
                m_szExeBlockString += " I" + m_Euler1.ToString("0.000") + " J" + m_Euler2.ToString("0.000") + " K" + m_Euler3.ToString("0.000");
                
                // The block runs only when the answer is Yes; otherwise the built string stays in
                // m_szExeBlockString and is not used.
                if (ShowMessageBox.Show(ResMap.Lookup("MMI::FeatureCoordinate::ConfirmTransform"), ResMap.Lookup("MMI::FeatureCoordinate::ConfirmTitle"), InputButton) == DialogResult.Yes)
                {
                    Cnc.ExecuteBlocks(m_szExeBlockString);
                }                
            }
        }

        private void DoCancelFeature(object sender, EventArgs e)
        {
            // Issues G69 without a confirmation or a state check.
            Cnc.ExecuteBlocks("G69");
        }

        private void SwitchFeatureCoordScreen(object sender, EventArgs e)
        {
            this.RaiseSwitchScreen();
        }
        #endregion

        #region Private Tool
        /// <summary>
        /// When state 78 allows it, copies PLC R registers 26, 27 and 28 into the three registry
        /// variables given, without converting them. The parameters X, Y and Z are registry
        /// indexes, not coordinates.
        /// </summary>
        void SetToolTipLocation(int X, int Y, int Z)
        {
            // State 78 equal to 43004 allows the copy at once. A value of 43 allows it only if the
            // R registers at each rotary axis index plus 720 both read zero. Any other value shows
            // a message.
            if(Cnc.State[78] == 43004)
            {
                Cnc.RegistryVar[X] = Cnc.PLC.RRegister[26];
                Cnc.RegistryVar[Y] = Cnc.PLC.RRegister[27];
                Cnc.RegistryVar[Z] = Cnc.PLC.RRegister[28];
            }
            else if(Cnc.State[78] == 43)
            {
                // Refreshes the rotary indexes so the check reads the current parameter setup.
                GetRotaryAxisID();
                if(Cnc.PLC.RRegister[m_nMasterRotaryAxis + 720] == 0 && Cnc.PLC.RRegister[m_nSlaveRotaryAxis + 720] == 0)
                {
                    Cnc.RegistryVar[X] = Cnc.PLC.RRegister[26];
                    Cnc.RegistryVar[Y] = Cnc.PLC.RRegister[27];
                    Cnc.RegistryVar[Z] = Cnc.PLC.RRegister[28];
                }
                else                
                    ShowMessageBox.Show(ResMap.Lookup("MMI::FeatureCoordinate::PostureNotReady"));
            }
            else            
                ShowMessageBox.Show(ResMap.Lookup("MMI::FeatureCoordinate::ChooseTool"));            
        }

        void GetActualZAxis() 
        {
            // Parameter 3002 values 1, 2 and 3 give the X, Y and Z unit vectors, and any other
            // value also gives Z.
            switch (Cnc.Param[3002])
            {
                case 1:                
                    m_ActualZAxis = new Vector3D(1, 0, 0);
                    break;
                case 2:
                    m_ActualZAxis = new Vector3D(0, 1, 0);
                    break;
                case 3:
                    m_ActualZAxis = new Vector3D(0, 0, 1);
                    break;
                default:
                    m_ActualZAxis = new Vector3D(0, 0, 1);
                    break;
            }
        }

        void GetRotaryAxisID() 
        {
            // Parameters 3005 and 3006 are each compared, after adding 3, with the hundreds part
            // of AxisName.
            int[] nUtilRotaryAxis = {Cnc.Param[3005],Cnc.Param[3006]};
            int nMinAxisNO = 100;
            int i;

            // Among the 18 axes whose AxisName hundreds part matches and whose AxisCorrespond is
            // nonzero, this keeps the one with the smallest AxisName modulo 100. Strict less-than
            // keeps the first axis on a tie, and nothing can beat 0, which is why the loop breaks
            // there. Example: parameter 3005 = 1 looks for hundreds 4, and AxisName 401 at index 3
            // plus 400 at index 5 give master 6.
            for (i = 0; i < 18; i++)
            {
                if (((Machine.Param.AxisName[i] - (Machine.Param.AxisName[i] % 100)) / 100 == (nUtilRotaryAxis[0] + 3)) && ((Machine.Param.AxisName[i] % 100) < nMinAxisNO) && Machine.Param.AxisCorrespond[i] != 0)
                {
                    nMinAxisNO = Machine.Param.AxisName[i] % 100;
                    m_nMasterRotaryAxis = i + 1;

                    if (nMinAxisNO == 0)                    
                        break;                    
                }
            }

            // Reset so the slave search, which follows the same rules for parameter 3006, starts
            // with no candidate.
            nMinAxisNO = 100;

            for (i = 0; i < 18; i++)
            {
                if (((Machine.Param.AxisName[i] - (Machine.Param.AxisName[i] % 100)) / 100 == (nUtilRotaryAxis[1] + 3)) && (Machine.Param.AxisName[i] % 100 < nMinAxisNO) && Machine.Param.AxisCorrespond[i] != 0)
                {
                    nMinAxisNO = Machine.Param.AxisName[i] % 100;
                    m_nSlaveRotaryAxis = i + 1;

                    if (nMinAxisNO == 0)                    
                        break;                    
                }
            }
        }

        /// <summary>
        /// Builds m_FeatureAxisX, Y and Z for the mode in registry variable 4750 and sets
        /// m_bGetFeatureAxisFail. The last three lines normalise whatever the branch left.
        /// </summary>
        void GetFeatureAxis() 
        {
            switch (Cnc.RegistryVar[4750])
            {
                case 0://three point               
                    // Three-point mode: X runs from point 1 to point 2 and V2 from point 1 to
                    // point 3, both in registry units divided by 1000.
                    m_FeatureAxisX.X = Convert.ToDouble(Cnc.RegistryVar[4754] - Cnc.RegistryVar[4751]) / 1000;
                    m_FeatureAxisX.Y = Convert.ToDouble(Cnc.RegistryVar[4755] - Cnc.RegistryVar[4752]) / 1000;
                    m_FeatureAxisX.Z = Convert.ToDouble(Cnc.RegistryVar[4756] - Cnc.RegistryVar[4753]) / 1000;
                    m_FeatureAxisX = m_FeatureAxisX.Normalize();

                    Vector3D V2 = new Vector3D();

                    V2.X = Convert.ToDouble(Cnc.RegistryVar[4757] - Cnc.RegistryVar[4751]) / 1000;
                    V2.Y = Convert.ToDouble(Cnc.RegistryVar[4758] - Cnc.RegistryVar[4752]) / 1000;
                    V2.Z = Convert.ToDouble(Cnc.RegistryVar[4759] - Cnc.RegistryVar[4753]) / 1000;
                    V2 = V2.Normalize();
                    
                    // Directions that are parallel or opposite, or nearly so, and repeated points
                    // (a zero direction, NaN once normalised) are rejected.
                    Vector3D Normal = m_FeatureAxisX * V2;
                    // Both inputs have unit length, so this product's length is the sine of the
                    // angle between them; the test demands at least about 0.057 degrees. Example:
                    // points (0,0,0), (10,0,0) and (0,10,0) give X = (1,0,0), V2 = (0,1,0), Z =
                    // (0,0,1) and Y = (0,1,0).
                    if (!(Normal.Length >= 0.001))
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::FeatureCoordinate::PointsCoLinear"));
                        m_bGetFeatureAxisFail = true;
                    }
                    else
                    {
                        m_FeatureAxisZ = m_FeatureAxisX * V2;
                        // Y is derived from Z and X, so X stays exactly along the line from point
                        // 1 to point 2.
                        m_FeatureAxisY = m_FeatureAxisZ * m_FeatureAxisX;
                        m_bGetFeatureAxisFail = false;
                    }
                    break;
                case 1://tool direction              
                    // Tool direction mode: Z comes from system variables 1, 1404 to 1406.
                    m_FeatureAxisZ.X = Convert.ToDouble(Cnc.SystemVar[1, 1404]);
                    m_FeatureAxisZ.Y = Convert.ToDouble(Cnc.SystemVar[1, 1405]);
                    m_FeatureAxisZ.Z = Convert.ToDouble(Cnc.SystemVar[1, 1406]);

                    // When the normalised tool vector equals a positive machine axis exactly, a
                    // fixed frame is used. A vector even slightly off an axis takes the general
                    // branch.
                    if (m_FeatureAxisZ.Normalize().X == 1.0)
                    {
                        m_FeatureAxisX = new Vector3D(0.0, 1.0, 0.0);
                        m_FeatureAxisY = new Vector3D(0.0, 0.0, 1.0);
                        m_FeatureAxisZ = new Vector3D(1.0, 0.0, 0.0);
                    }
                    else if (m_FeatureAxisZ.Normalize().Y == 1.0)
                    {
                        m_FeatureAxisX = new Vector3D(0.0, 0.0, 1.0);
                        m_FeatureAxisY = new Vector3D(1.0, 0.0, 0.0);
                        m_FeatureAxisZ = new Vector3D(0.0, 1.0, 0.0);
                    }
                    else if (m_FeatureAxisZ.Normalize().Z == 1.0)
                    {
                        m_FeatureAxisX = new Vector3D(1.0, 0.0, 0.0);
                        m_FeatureAxisY = new Vector3D(0.0, 1.0, 0.0);
                        m_FeatureAxisZ = new Vector3D(0.0, 0.0, 1.0);
                    }
                    else
                    {
                        // General case: X is the reference axis from GetActualZAxis multiplied by
                        // the tool vector, and Y completes the frame from Z and X. Neither is
                        // normalised yet.
                        m_FeatureAxisX = m_ActualZAxis * m_FeatureAxisZ;
                        m_FeatureAxisY = m_FeatureAxisZ * m_FeatureAxisX;
                    }

                    // Registry variable 4760 holds an extra rotation about the new Z, in
                    // thousandths of a degree.
                    double radian = Convert.ToDouble(Cnc.RegistryVar[4760]) / 1000 / 180 * Math.PI;
                    Matrix3D RotateRadianMatrix = new Matrix3D(Math.Cos(radian), -Math.Sin(radian), 0, Math.Sin(radian), Math.Cos(radian), 0, 0, 0, 1);
                    Matrix3D FeatureAxisMatrix = new Matrix3D(m_FeatureAxisX, m_FeatureAxisY, m_FeatureAxisZ);
                    // Multiplying by Rz on the right rotates the X and Y columns in their own
                    // plane: new X = cos·X + sin·Y and new Y = −sin·X + cos·Y, while Z is
                    // unchanged. Example: 90000 in 4760 turns X into the old Y and Y into minus
                    // the old X.
                    Matrix3D FeatureAxisRM = FeatureAxisMatrix * RotateRadianMatrix;

                    m_FeatureAxisX = new Vector3D(FeatureAxisRM.M11, FeatureAxisRM.M21, FeatureAxisRM.M31);
                    m_FeatureAxisY = new Vector3D(FeatureAxisRM.M12, FeatureAxisRM.M22, FeatureAxisRM.M32);
                    m_bGetFeatureAxisFail = false;
                    break;
                case 3://two vectors            
                    // Two-vector mode: 4754–4756 give X and 4757–4759 give Z, each divided by
                    // 1000.
                    m_FeatureAxisX.X = Convert.ToDouble(Cnc.RegistryVar[4754]) / 1000;
                    m_FeatureAxisX.Y = Convert.ToDouble(Cnc.RegistryVar[4755]) / 1000;
                    m_FeatureAxisX.Z = Convert.ToDouble(Cnc.RegistryVar[4756]) / 1000;

                    m_FeatureAxisZ.X = Convert.ToDouble(Cnc.RegistryVar[4757]) / 1000;
                    m_FeatureAxisZ.Y = Convert.ToDouble(Cnc.RegistryVar[4758]) / 1000;
                    m_FeatureAxisZ.Z = Convert.ToDouble(Cnc.RegistryVar[4759]) / 1000;

                    m_FeatureAxisY = m_FeatureAxisZ * m_FeatureAxisX;

                    // A vector counts as zero when every component is below 0.001 after scaling,
                    // that is, when every raw value is below 1.
                    if (Math.Abs(m_FeatureAxisX.X) < 0.001 && Math.Abs(m_FeatureAxisX.Y) < 0.001 && Math.Abs(m_FeatureAxisX.Z) < 0.001)
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::FeatureCoordinate::VectorsCantBeZero"));
                        m_bGetFeatureAxisFail = true;
                    }
                    else if(Math.Abs(m_FeatureAxisZ.X) < 0.001 && Math.Abs(m_FeatureAxisZ.Y) < 0.001 && Math.Abs(m_FeatureAxisZ.Z) < 0.001)
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::FeatureCoordinate::VectorsCantBeZero"));
                        m_bGetFeatureAxisFail = true;
                    }
                    else  if(Math.Abs(m_FeatureAxisX.dot(m_FeatureAxisZ)) <= 0.0001)
                    {
                        // Z is rebuilt from X and Y so the three axes are mutually perpendicular
                        // even within the tolerance. Example: X = (1,0,0) and Z = (0,0,1) give Y =
                        // (0,1,0), and Z comes out as (0,0,1) again.
                        m_FeatureAxisZ = m_FeatureAxisX * m_FeatureAxisY;
                        m_bGetFeatureAxisFail = false;
                    }
                    else                    
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::FeatureCoordinate::VectorsNotVertical"));
                        m_bGetFeatureAxisFail = true;
                    }
                    break;
                case 2://euler angles
                    // The angles are in thousandths of a degree and describe Rz(1) * Rx(2) * Rz(3),
                    // the same order that SolveEulerAngle reads back.
                    double dEuler1 = Convert.ToDouble(Cnc.RegistryVar[4760]) / 1000 / 180 * Math.PI;
                    double dEuler2 = Convert.ToDouble(Cnc.RegistryVar[4761]) / 1000 / 180 * Math.PI;
                    double dEuler3 = Convert.ToDouble(Cnc.RegistryVar[4762]) / 1000 / 180 * Math.PI;
                    Matrix3D EulerRz1 = new Matrix3D(Math.Cos(dEuler1), -Math.Sin(dEuler1), 0, Math.Sin(dEuler1), Math.Cos(dEuler1), 0, 0, 0, 1);
                    Matrix3D EulerRx2 = new Matrix3D(1, 0, 0, 0, Math.Cos(dEuler2), -Math.Sin(dEuler2), 0, Math.Sin(dEuler2), Math.Cos(dEuler2));
                    Matrix3D EulerRz3 = new Matrix3D(Math.Cos(dEuler3), -Math.Sin(dEuler3), 0, Math.Sin(dEuler3), Math.Cos(dEuler3), 0, 0, 0, 1);
                    Matrix3D EulerRM = EulerRz1 * EulerRx2 * EulerRz3;

                    // The columns of the product are the new axes, read out one column at a time.
                    m_FeatureAxisX = new Vector3D(EulerRM.M11, EulerRM.M21, EulerRM.M31);
                    m_FeatureAxisY = new Vector3D(EulerRM.M12, EulerRM.M22, EulerRM.M32);
                    m_FeatureAxisZ = new Vector3D(EulerRM.M13, EulerRM.M23, EulerRM.M33);
                    m_bGetFeatureAxisFail = false;
                    break;
                default:
                    // An unknown mode changes no axis, so the normalisation below and the later
                    // steps work on whatever the previous call left.
                    m_bGetFeatureAxisFail = false;
                    break;
            }
            m_FeatureAxisX = m_FeatureAxisX.Normalize();
            m_FeatureAxisY = m_FeatureAxisY.Normalize();
            m_FeatureAxisZ = m_FeatureAxisZ.Normalize();
        }

        /// <summary>
        /// Solves the Euler angles, in degrees, for the order Rz(1) * Rx(2) * Rz(3) that
        /// GetFeatureAxis uses.
        /// </summary>
        void SolveEulerAngle()      
        {
            Matrix3D FeatureMatrix;
            Vector3D YeAxis;

            // In Euler mode the entered angles are converted from thousandths to degrees and
            // passed on, not recomputed from the axes.
            if (Cnc.RegistryVar[4750] == 2)
            {
                m_Euler1 = Convert.ToDouble(Cnc.RegistryVar[4760]) / 1000;
                m_Euler2 = Convert.ToDouble(Cnc.RegistryVar[4761]) / 1000;
                m_Euler3 = Convert.ToDouble(Cnc.RegistryVar[4762]) / 1000;
            }
            else
            {
                FeatureMatrix = new Matrix3D(m_FeatureAxisX, m_FeatureAxisY, m_FeatureAxisZ);
                // The Z column equals (sin a·sin b, −cos a·sin b, cos b). Atan2 of M13 and −M23
                // therefore gives a, and the next line gives b, which falls between 0 and 180
                // degrees.
                m_Euler1 = Math.Atan2(FeatureMatrix.M13, -FeatureMatrix.M23);
                m_Euler2 = Math.Atan2(FeatureMatrix.M13 * Math.Sin(m_Euler1) - FeatureMatrix.M23 * Math.Cos(m_Euler1), FeatureMatrix.M33);
                // YeAxis is the line (cos a, sin a, 0) expressed in the feature frame; for this
                // order it equals (cos c, −sin c, 0), so atan2 of −Y and X returns c. When M13 and
                // M23 are both zero, the Z column does not fix the first angle, but c computed
                // this way still completes the same frame.
                YeAxis = FeatureMatrix.Transpose() * (new Vector3D(Math.Cos(m_Euler1), Math.Sin(m_Euler1), 0));
                m_Euler3 = Math.Atan2(-YeAxis.Y, YeAxis.X);

                // Converted to degrees for the G68.2 words.
                m_Euler1 = (m_Euler1 / Math.PI) * 180;
                m_Euler2 = (m_Euler2 / Math.PI) * 180;
                m_Euler3 = (m_Euler3 / Math.PI) * 180;
            }
        }
        #endregion
        /// <summary>
        /// Every 100 ms, shows states 78 and 82 as G-code captions and reloads the page when
        /// register 4750 changes.
        /// </summary>
        private void tmr_100ms_Tick(object sender, EventArgs e)
        {
            // The values 43004 and 68002 are shown as G43.4 and G68.2; any other value is printed
            // as G followed by the raw number.
            if (Cnc.State.Polling(78) == 43004)
                m_ocbFeatureCoordinate.ComponentProperty["ToolLengthState.Caption"] = "G43.4";
            else
                m_ocbFeatureCoordinate.ComponentProperty["ToolLengthState.Caption"] = "G" + Cnc.State.Polling(78);

            if (Cnc.State.Polling(82) == 68002)
                m_ocbFeatureCoordinate.ComponentProperty["CoordState.Caption"] = "G68.2";
            else
                m_ocbFeatureCoordinate.ComponentProperty["CoordState.Caption"] = "G" + Cnc.State.Polling(82);

            // An out-of-range mode loads no page but is still recorded, so it is not retried on
            // every tick.
            if(m_nGuidanceMode != Cnc.RegistryVar.Polling(4750))
            {
                switch (Cnc.RegistryVar.Polling(4750))
                {
                    case 0:
                        m_ocbFeatureCoordinate.LoadPage(Paths.Res.RePath(@"Screen\FeatureCoordinate\Brw_FeatureCoordinate_3PTS.xml"), true);
                        break;
                    case 1:
                        m_ocbFeatureCoordinate.LoadPage(Paths.Res.RePath(@"Screen\FeatureCoordinate\Brw_FeatureCoordinate_TOOL.xml"), true);
                        break;
                    case 2:
                        m_ocbFeatureCoordinate.LoadPage(Paths.Res.RePath(@"Screen\FeatureCoordinate\Brw_FeatureCoordinate_EULER.xml"), true);
                        break;
                    case 3:
                        m_ocbFeatureCoordinate.LoadPage(Paths.Res.RePath(@"Screen\FeatureCoordinate\Brw_FeatureCoordinate_2VECS.xml"), true);
                        break;
                    default:
                        break;
                }

                m_nGuidanceMode = Cnc.RegistryVar.Polling(4750);
            }
        }
    }
}
