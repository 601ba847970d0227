/*
 * Turns the machine's current axis positions into G-code lines and inserts them into a program
 * editor during teach mode. GetTeachAction decodes a PLC register value to set the arc plane and
 * to choose rapid, line, arc or point. Each Put method reads the axis state, drops axes whose
 * value equals the last one found in earlier editor lines, and passes the text to
 * InsertTeachString. An arc takes two presses: the first stores an intermediate point, and the
 * second fits a circle through the previous end, that point and the current position, then emits
 * G02 or G03 with center offsets. SetScreenComponent must run before any Put method, because they
 * all use the editor and browser fields.
 */
using System;


using Sys = Calleno.OpenCNC.Cnc;

//Calleno.OpenCNC
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Holds the teach state across calls: the arc plane, whether an arc is waiting for its second
    /// press, and the last end point, which becomes the next arc's start point.
    /// </summary>
    class TeachFunc
    {
        Calleno.OpenCNC.Forms.OCText m_octProgEditor = null;
        Calleno.OpenCNC.Forms.OCBrowser m_ocbTeachCoord = null;

        /// <summary>
        /// Holds 0x11, 0x12 or 0x13 for a plane and 0x00 when none is set; PutArc and GetArcMacro
        /// use it to pick the two axes and the word letters.
        /// </summary>
        int m_nArcPlane = 0x11; //G17=0X11, G18=0X12, G19=0X13,
        /// <summary>
        /// True between the first and second arc press; while it is set, rapid, line and point
        /// first ask the user to cancel the arc.
        /// </summary>
        bool m_bInArc = false;
        // Store the ending points of a radius
        double m_dEndX;
        /// <summary>
        /// GetCoordinateValue updates these only for axes it writes, and PutArc updates them after
        /// a successful arc; PutArc reads them as the arc start point.
        /// </summary>
        double m_dEndY;
        double m_dEndZ;
        // When intermediate points exist, use to store the points
        double m_nArc_Mid_1;
        /// <summary>
        /// Intermediate point captured on the first arc press, in the order of the plane's two
        /// axes.
        /// </summary>
        double m_nArc_Mid_2;
         
        // Calculate the arc center
        double dArcCenterX;
        /// <summary>
        /// Written by GetCircleCenter and read by GetArcMacro straight after, so these only hold
        /// meaningful values while one GetArcMacro call is running.
        /// </summary>
        double dArcCenterY;

        public int ArcPlane
        {
            // Setting the plane here changes neither the axis captions nor a pending arc, unlike
            // the plane bits in GetTeachAction.
            set { m_nArcPlane = value; }
        }

        public bool ArcInputMode
        {
            get { return m_bInArc; }
        }

        public void SetScreenComponent(Calleno.OpenCNC.Forms.OCText txtEditor , Calleno.OpenCNC.Forms.OCBrowser ScreenBrowser)
        {
            // Both references are used unchecked by the other methods, so a Put call made before
            // this one fails on a null reference.
            m_octProgEditor = txtEditor;
            m_ocbTeachCoord = ScreenBrowser;
        }

        public void PutData(String data)
        {
            // An empty string inserts nothing.
            if (data.Length > 0)
                InsertTeachString(data);
        }

        public void PutRapid()
        {
            // With an arc pending, the user must confirm cancelling it; declining aborts the rapid
            // move.
            if (m_bInArc)
                if (CancelArcMiddle() == false)
                    return;

            String sbInsertlLineData = "G00 ";
            String szLineData = GetCoordinateValue();
            sbInsertlLineData += szLineData;

            // The line is inserted only if at least one axis changed, so a bare "G00 " never
            // reaches the editor.
            if (szLineData.Length > 0)
                InsertTeachString(sbInsertlLineData);
        }

        public void PutLine()
        {
            if (m_bInArc)
                if (CancelArcMiddle() == false)
                    return;

            // Same flow as PutRapid, with G01 as the prefix.
            String sbInsertlLineData = "G01 ";
            String szLineData = GetCoordinateValue();
            sbInsertlLineData += szLineData;

            if (szLineData.Length > 0)
                InsertTeachString(sbInsertlLineData);
        }

        public void PutPoint()
        {
            if (m_bInArc)
                if (CancelArcMiddle() == false)
                    return;

            // A point line carries no G word, only indentation and the changed axis words.
            String sbInsertlLineData = "    ";
            String szLineData = GetCoordinateValue();
            sbInsertlLineData += szLineData;

            if (szLineData.Length > 0)
                InsertTeachString(sbInsertlLineData);
        }

        /// <summary>
        /// Validates the plane's two axes and picks them. The first press stores the current
        /// position as the intermediate point. The second press builds the arc from the stored end
        /// point, that intermediate point and the current position.
        /// </summary>
        public void PutArc()
        {
            String szReturn , szResult , szTemp;
            double dCoord_1, dCoord_2;
            int returnCoordID, addCoordID;

            switch (m_nArcPlane)
            {
                case 0x11:
                    // ArcHasPLCAxis is true when either plane axis is unconfigured or PLC-driven;
                    // the plane is then rejected with a message and focus goes back to the editor.
                    if (ArcHasPLCAxis(0x11))
                    {
                        ShowMessageBox.Show("XY" + ResMap.Lookup("MMI::TeachArc::PlaneAxisError"),
                                                ResMap.Lookup("MMI::Teach::Title"));
                        m_octProgEditor.Focus();
                        return;
                    }
                    // These are 1-based axis ids for GetABSCoordValue: 0x11 uses 1 and 2, 0x12
                    // uses 1 and 3, 0x13 uses 2 and 3. The dCoord pair is the matching stored end
                    // point.
                    returnCoordID = 1;
                    addCoordID = 2;
                    dCoord_1 = m_dEndX;
                    dCoord_2 = m_dEndY;
                    break;
                case 0x12:
                    if (ArcHasPLCAxis(0x12))
                    {
                        ShowMessageBox.Show("YZ" + ResMap.Lookup("MMI::TeachArc::PlaneAxisError"),
                                                ResMap.Lookup("MMI::Teach::Title"));
                        m_octProgEditor.Focus();
                        return;
                    }
                    returnCoordID = 1;
                    addCoordID = 3;
                    dCoord_1 = m_dEndX;
                    dCoord_2 = m_dEndZ;
                    break;
                case 0x13:
                    if (ArcHasPLCAxis(0x13))
                    {
                        ShowMessageBox.Show("ZX" + ResMap.Lookup("MMI::TeachArc::PlaneAxisError"),
                                                ResMap.Lookup("MMI::Teach::Title"));
                        m_octProgEditor.Focus();
                        return;
                    }
                    returnCoordID = 2;
                    addCoordID = 3;
                    dCoord_1 = m_dEndY;
                    dCoord_2 = m_dEndZ;
                    break;
                default:
                    // With no plane set, XY is assumed; an unusable axis makes it return with no
                    // message.
                    if (ArcHasPLCAxis(0x00))
                        return;
                    returnCoordID = 1;
                    addCoordID = 2;
                    dCoord_1 = m_dEndX;
                    dCoord_2 = m_dEndY;
                    break;
            }

            // In first screen
            if (m_bInArc == false)
            {
                m_bInArc = true;

                // The formatted text is shown on the caption and also parsed back, so the stored
                // intermediate point keeps the displayed precision.
                szReturn = GetABSCoordValue(returnCoordID);
                m_nArc_Mid_1 = Convert.ToDouble(szReturn);
                m_ocbTeachCoord.ComponentProperty["Lab_ArcFirstValue.Caption"] = szReturn;

                szTemp = GetABSCoordValue(addCoordID);
                m_nArc_Mid_2 = Convert.ToDouble(szTemp);
                m_ocbTeachCoord.ComponentProperty["Lab_ArcSecondValue.Caption"] = szTemp;
            }
            // In second screen
            else
            {
                // Second press: the current position in the plane's two axes becomes the arc end
                // point.
                szReturn = GetABSCoordValue(returnCoordID);
                double dArcEndX = Convert.ToDouble(szReturn);

                szTemp = GetABSCoordValue(addCoordID);
                double dArcEndY = Convert.ToDouble(szTemp);

                // is not line
                if (GetArcMacro(m_nArcPlane , dCoord_1, dCoord_2, m_nArc_Mid_1, m_nArc_Mid_2,
                                    dArcEndX, dArcEndY).Length > 0)
                {
                    // An empty result means the three points are too close to a line or two of
                    // them coincide (see GetCircleCenter).
                    szResult = GetArcMacro(m_nArcPlane, dCoord_1, dCoord_2, m_nArc_Mid_1, m_nArc_Mid_2,
                                    dArcEndX, dArcEndY);
                    InsertTeachString(szResult);

                    // Arc has no problem , save the ending points
                    szReturn = GetABSCoordValue(1);     // X
                    // After an arc, all three end coordinates are refreshed regardless of plane,
                    // so the next arc starts where this one ended.
                    m_dEndX = Convert.ToDouble(szReturn);   // convert to double ,because GetArcMacro have it

                    szReturn = GetABSCoordValue(2);     // Y
                    m_dEndY = Convert.ToDouble(szReturn);

                    szReturn = GetABSCoordValue(3);     // Z
                    m_dEndZ = Convert.ToDouble(szReturn);

                    //Reset the values
                    m_ocbTeachCoord.ComponentProperty["Lab_ArcFirstValue.Caption"] = "";
                    m_ocbTeachCoord.ComponentProperty["Lab_ArcSecondValue.Caption"] = "";
                    m_bInArc = false;
                }
                // is a line--- no need to cancel arc mid coordinate inputmode
                else
                {
                    // The arc stays pending, so the user can move to another end point and press
                    // arc again.
                    ShowMessageBox.Show(ResMap.Lookup("MMI::TeachArc::Parallel"),
                                            ResMap.Lookup("MMI::TeachArc::Title"));
                }
            }

            // The cancel button is enabled exactly while an arc is waiting for its second press.
            if (m_bInArc == true)
                Sys.Fenubar.Button["TeachArcCancel"].Enable();
            else
                Sys.Fenubar.Button["TeachArcCancel"].Disable();
        }

        public void PutRadius()
        {
        }

        /// <summary>
        /// Bits 7, 8 and 9 of nRegvalue select planes 0x11, 0x12 and 0x13 in that order, so when
        /// several are set the last one wins. Bits 0 to 3 then trigger rapid, line, arc and point.
        /// Example: 0x104 sets bit 8 and bit 2, so the plane becomes 0x12 with captions X and Z,
        /// then PutArc runs.
        /// </summary>
        public void GetTeachAction(int nRegvalue)
        {
            long nTemp = 0x01;

            // Teach flow : If is inarc, Direct to cancel            
            if (m_nArcPlane != 0x00)
            {
                long i_Plane1;
                nTemp = 0x01;
                if ((nTemp << 7) == 0)
                    i_Plane1 = 0;
                else
                    i_Plane1 = 1;

                long i_Plane2;
                nTemp = 0x01;
                if ((nTemp << 8) == 0)
                    i_Plane2 = 0;
                else
                    i_Plane2 = 1;

                long i_Plane3;
                nTemp = 0x01;
                if ((nTemp << 9) == 0)
                    i_Plane3 = 0;
                else
                    i_Plane3 = 1;

                if (i_Plane1 == 0 && i_Plane2 == 0 && i_Plane3 == 0)
                {
                    if (m_bInArc)
                        m_bInArc = false;
                    m_nArcPlane = 0x00;
                    m_ocbTeachCoord.ComponentProperty["Lab_ArcFirstAxis.Caption"] = ResMap.Lookup("MMI::TeachArc::XAxis");
                    m_ocbTeachCoord.ComponentProperty["Lab_ArcSecondAxis.Caption"] = ResMap.Lookup("MMI::TeachArc::YAxis");
                }
            }

            // regvalue is 10 bit xxx0110100 , first bit : 0x01 , second : 0x02,
            // 3rd : 0x04, 4th : 0x08 , 5th :0x10 , 6th : 0x20,
            // 7 : 0x40 , 8 : 0x80, 9 : 0x100 , 10 : 0x200
            // Arc plane 0x11 , 0x12 , 0X13 , Rapid 0x01 , Line 0x02 , 
            // Arc 0X04 , Point 0X08 , 
            // Teach screen work 7-10 bypass too

            nTemp = 1;
            // Changing to a different plane drops a pending arc without a prompt and relabels the
            // two axis captions; pressing the same plane again does nothing.
            nTemp = nTemp << 7;
            if ((nTemp & nRegvalue) == nTemp)
                if (m_nArcPlane != 0x11)
                {
                    if (m_bInArc)
                        m_bInArc = false;
                    m_nArcPlane = 0x11;
                    m_ocbTeachCoord.ComponentProperty["Lab_ArcFirstAxis.Caption"] = ResMap.Lookup("MMI::TeachArc::XAxis");
                    m_ocbTeachCoord.ComponentProperty["Lab_ArcSecondAxis.Caption"] = ResMap.Lookup("MMI::TeachArc::YAxis");
                }

            nTemp = 1;
            nTemp = nTemp << 8;
            if ((nTemp & nRegvalue) == nTemp)
                if (m_nArcPlane != 0x12)
                {
                    if (m_bInArc)
                        m_bInArc = false;
                    m_nArcPlane = 0x12;
                    m_ocbTeachCoord.ComponentProperty["Lab_ArcFirstAxis.Caption"] = ResMap.Lookup("MMI::TeachArc::XAxis");
                    m_ocbTeachCoord.ComponentProperty["Lab_ArcSecondAxis.Caption"] = ResMap.Lookup("MMI::TeachArc::ZAxis");
                }

            nTemp = 1;
            nTemp = nTemp << 9;
            if ((nTemp & nRegvalue) == nTemp)
                if (m_nArcPlane != 0x13)
                {
                    if (m_bInArc)
                        m_bInArc = false;
                    m_nArcPlane = 0x13;
                    m_ocbTeachCoord.ComponentProperty["Lab_ArcFirstAxis.Caption"] = ResMap.Lookup("MMI::TeachArc::YXAxis");
                    m_ocbTeachCoord.ComponentProperty["Lab_ArcSecondAxis.Caption"] = ResMap.Lookup("MMI::TeachArc::ZAxis");
                }

            // Bit 0 means rapid. With an arc pending, the method returns after the cancel prompt
            // whatever the answer, so the later bits are not handled. Because an accepted cancel
            // clears m_bInArc, PutRapid does not prompt a second time.
            nTemp = 1;
            if ((nTemp & nRegvalue) == nTemp)
            {
                if (m_bInArc)
                {
                    if (CancelArcMiddle()) PutRapid();
                    return;
                }
                else
                    PutRapid();
            }

            // Bit 1 means line, with the same cancel handling as rapid.
            nTemp = 1;
            nTemp = nTemp << 1;
            if ((nTemp & nRegvalue) == nTemp)
            {
                if (m_bInArc)
                {
                    if (CancelArcMiddle()) PutLine();
                    return;
                }
                else
                    PutLine();
            }

            // Bit 2 means arc. There is no cancel prompt, because a pending arc is exactly what
            // PutArc needs for its second press.
            nTemp = 1;
            nTemp = nTemp << 2;
            if ((nTemp & nRegvalue) == nTemp)
            {
                PutArc();
            }

            // Bit 3 means point, with the same cancel handling as rapid.
            nTemp = 1;
            nTemp = nTemp << 3;
            if ((nTemp & nRegvalue) == nTemp)
            {
                if (m_bInArc)
                {
                    if (CancelArcMiddle()) PutPoint();
                    return;
                }
                else
                    PutPoint();
            }
        }

        /// <summary>
        /// Returns true only when an arc was pending and the user answered Yes. It then clears the
        /// pending state, the value captions and the cancel button. With no arc pending it returns
        /// false without asking.
        /// </summary>
        public bool CancelArcMiddle()
        {
            if (m_bInArc)
            {
                Frm_MMIMessageBox.InputButton ButtonType
                    = Frm_MMIMessageBox.InputButton.YesNo;
                if (ShowMessageBox.Show(ResMap.Lookup("MMI::Teach::CancelArc"),
                                        ResMap.Lookup("MMI::Teach::Title"), ButtonType)
                                        == System.Windows.Forms.DialogResult.Yes)
                {
                    m_bInArc = false;

                    m_ocbTeachCoord.ComponentProperty["Lab_ArcFirstValue.Caption"] = "";
                    m_ocbTeachCoord.ComponentProperty["Lab_ArcSecondValue.Caption"] = "";
                    Sys.Fenubar.Button["TeachArcCancel"].Disable();

                    return true;
                }
            }
            return false;
        }

        private String GetValue(String szLineText)
        {
            String[] szTokens;
            // Splits on capital letters, space and ';' and returns the text before the first
            // separator. For example, "12.5Y3" gives "12.5", while "X5" gives an empty string
            // because the first token is empty.
            szTokens = szLineText.Split("ABCDEFGHIJKLMNOPQRSTUVWXYZ ;".ToCharArray());
            if (szTokens.Length > 0)
                return szTokens[0];
            return "0";
        }

        /// <summary>
        /// Walks backward from the caret line to find the axis's last programmed value, returning
        /// -9999999999.0 if none is found. The value comes from the newest line that names the
        /// axis. A G0 to G3 line must also be seen on that line or above it before a line starting
        /// with any other G code, or the sentinel is returned. Example: "G01 X10 Y5" followed by
        /// "X12" on the caret line returns 12.
        /// </summary>
        private double GetPreCoordValue(String szAxisTeachName)
        {
            int nPrevLineID = m_octProgEditor.LineNo;
            bool bAxisFound = false;
            bool bFunctionFound = false; //search G0 G1 G2 G3 
            String szCoordTemp = "";

            while (nPrevLineID >= 0)
            {
                // Spaces are removed first, so "G01 X10" is matched as "G01X10".
                String szLastLine = m_octProgEditor.LineText[nPrevLineID].Replace(" ", "");
                szLastLine = szLastLine.Trim();

                if (szLastLine.Length <= 0)  //if is empty line
                {
                    if (nPrevLineID == 0)
                        return -9999999999.0;

                    nPrevLineID--;
                    continue;
                }

                if (szLastLine[0] == 'G')
                {
                    // Retrieves the substring from this instance.
                    String sGFunction = szLastLine.Substring(1, szLastLine.Length - 1);
                    // The G number is the text up to the next letter, e.g. "01X10" parses as 1.
                    int iGvalue = Num.FastIntParse(GetValue(sGFunction));

                    // G0 - G3
                    if ((iGvalue >= 0) && (iGvalue <= 3))
                        bFunctionFound = true;
                    else
                        return -9999999999.0;
                }

                if (!bAxisFound)
                {
                    // search for MPG Coordinate ex : "X="
                    if (szAxisTeachName.Length > 1)
                    {
                        int nIdxA;
                        if ((nIdxA = szLastLine.IndexOf(szAxisTeachName + "=")) >= 0)
                        {
                            szCoordTemp = GetValue(szLastLine.Substring(nIdxA + szAxisTeachName.Length + 1));
                            bAxisFound = true;
                        }
                    }
                    else
                    {
                        int nIdxA = szLastLine.IndexOf(szAxisTeachName);
                        while (nIdxA >= 0 && !bAxisFound)
                        {
                            // Check if next char is Axis Name && must not the last Axis num, ex: X2Y2Z2
                            // Remove Axis Name from string
                            String szRemoveAxisName = GetValue(szLastLine.Substring(nIdxA + 1));

                            int nCoordIdx = szRemoveAxisName.IndexOf("=");
                            if (nCoordIdx == 0)
                            {
                                szCoordTemp = GetValue(szRemoveAxisName.Substring(1));
                                bAxisFound = true;
                            }
                            else if (nCoordIdx > 0)
                            {
                                nIdxA = szLastLine.Substring(nIdxA + 1).IndexOf(szAxisTeachName);
                            }
                            else
                            {
                                szCoordTemp = GetValue(szRemoveAxisName);
                                bAxisFound = true;
                            }
                        }
                    }
                }

                // If the found text does not convert to a number, the error is swallowed and the
                // search goes on in earlier lines.
                if (bAxisFound)
                    if (bFunctionFound)
                        try
                        {
                            return Convert.ToDouble(szCoordTemp);
                        }
                        catch
                        {
                        }

                nPrevLineID--;

                if (nPrevLineID < 0)
                    return -9999999999.0;
            }
            return 0;
        }

        /// <summary>
        /// Takes a 0-based axis index and returns 1 when that axis's CBit flag is 0xFF. Axes 1 to 3
        /// map to CBit 66 to 68, axis 6 to 69, axes 4 and 5 to 260 and 261, and axes 7 to 18 to 262
        /// to 273. Example: index 8 is axis 9, which reads CBit[264].
        /// </summary>
        private int IsPLCAxis(int nAxisID)
        {
            nAxisID += 1;       // Axis mapping, 0 is 1st axis
            if (   (nAxisID >= 1) && (nAxisID <= 3) 
                && (Calleno.OpenCNC.Cnc.PLC.CBit[66 + nAxisID - 1] == 0xFF))
                return 1;
            if ((nAxisID == 6) && (Calleno.OpenCNC.Cnc.PLC.CBit[69] == 0xFF))
                return 1;
            if ((nAxisID >= 4) && (nAxisID <= 5) 
                && (Calleno.OpenCNC.Cnc.PLC.CBit[260 + nAxisID - 4] == 0xFF))
                return 1;
            if ((nAxisID >= 7) && (nAxisID <= 18)
                && (Calleno.OpenCNC.Cnc.PLC.CBit[262 + nAxisID - 7] == 0xFF))
                return 1;

            return 0;
        }

        private String GetCoordFormat(int nAxisID)
        {
            String ret = "0.";

            // Adds one '0' per decimal digit in State[260 + nAxisID]; a count of 3 gives "0.000".
            for (int i = 0; i < Cnc.State[260 + nAxisID]; i++)
                ret += "0";

            return ret;
        }

        /// <summary>
        /// Checks all 18 axis slots, skipping those with AxisCorrespond 0 and PLC axes. It scales
        /// the raw state by the decimal-digit count, e.g. 12345 with 3 digits gives 12.345. It
        /// writes an axis word only when the value differs from the last programmed one, so an
        /// unchanged position returns an empty string.
        /// </summary>
        private String GetCoordinateValue()
        {
            String szCoordTemp, szAxisTeachName, szFormat;
            String szCoordValue = "";   // Return string
            for (int i = 0; i < 18; i++)
            {
                int iAxisSet_temp = Machine.Param.AxisCorrespond[i];
                // if axis exist and is not PLC
                if ((iAxisSet_temp != 0) && (IsPLCAxis(i) == 0))
                {
                    double dCoordTemp = Cnc.State[181 + i] / Math.Pow(10.0, Cnc.State[261 + i]);
                    szAxisTeachName = Machine.Axis.GetName(i);      // name
                    // GetCoordFormat(i + 1) reads State[261 + i], the same digit count used to
                    // scale the value above.
                    szFormat = GetCoordFormat(i + 1);

                    szCoordTemp = "";
                    // This is an exact double comparison, and the sentinel from GetPreCoordValue
                    // never matches, so an axis with no earlier value is always written.
                    if (GetPreCoordValue(szAxisTeachName) != dCoordTemp)
                    {
                        szCoordTemp = szAxisTeachName;
                        if (szAxisTeachName.Length > 0)
                        {
                            if (szAxisTeachName.Length > 1)
                                szCoordTemp = szAxisTeachName + "=" + dCoordTemp.ToString(szFormat);     // MPG
                            else
                                szCoordTemp = szAxisTeachName + dCoordTemp.ToString(szFormat);
                        }
                        szCoordValue = szCoordValue + szCoordTemp + " ";    // Determine String
                        // Only the first three slots feed the arc end point, and only when their
                        // word is written; unchanged axes keep their earlier end value.
                        if (i == 0)
                            m_dEndX = dCoordTemp;
                        if (i == 1)
                            m_dEndY = dCoordTemp;
                        if (i == 2)
                            m_dEndZ = dCoordTemp;
                    }
                }
            }
            return szCoordValue;
        }

        private void InsertTeachString(String szLineData)
        {
            try
            {   // Select the text at the end;
                // At column 0 the text plus "\r" goes in at the start of the current line, placing
                // it above. Otherwise the caret moves to the end of the line and "\r" plus the
                // text is appended, placing it below.
                if (m_octProgEditor.Col == 0)
                {
                    m_octProgEditor.SelectionStart = m_octProgEditor.SelectionStart - m_octProgEditor.Col;
                    m_octProgEditor.SelectionText = szLineData + "\r";
                    m_octProgEditor.SelectionStart = m_octProgEditor.SelectionStart - m_octProgEditor.Col
                                                     - m_octProgEditor.LineText[m_octProgEditor.LineNo].Length;
                }
                else
                {
                    m_octProgEditor.SelectionStart = m_octProgEditor.SelectionStart - m_octProgEditor.Col
                                                 + m_octProgEditor.LineText[m_octProgEditor.LineNo].Length;
                    m_octProgEditor.SelectionText = "\r" + szLineData;
                }

                int nRegvalue = 0x8000;
                int i = Calleno.OpenCNC.Cnc.PLC.RRegister.Polling(604);
                // When bit 0x8000 of polled register 604 is set, the 256 characters before the
                // start of the current line are deleted after the insert.
                if ((nRegvalue & i) == nRegvalue)
                {
                    m_octProgEditor.SelectionStart = m_octProgEditor.SelectionStart - m_octProgEditor.Col - 256;
                    m_octProgEditor.SelectionLength = 256;
                    m_octProgEditor.SelectionText = "";
                }
                m_octProgEditor.Focus();

            }
            catch (Exception ex)
            {
                // Any editor or PLC exception is shown in a message box and not rethrown, so
                // callers continue as if the insert ran.
                ShowMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns true when either axis of the plane is unconfigured or has a CBit flag of 0xFF,
        /// using the same CBit 66 to 68 mapping as IsPLCAxis for axes 1 to 3. Plane 0x00 is checked
        /// like XY.
        /// </summary>
        private bool ArcHasPLCAxis(int nArcPlane)
        {
            switch (nArcPlane)
            {
                case 0x00:
                case 0x11:
                    if ((Machine.Param.AxisCorrespond[0] == 0) || (Machine.Param.AxisCorrespond[1] == 0))
                        return true;
                    if ((Calleno.OpenCNC.Cnc.PLC.CBit[66] == 0xFF) 
                        || (Calleno.OpenCNC.Cnc.PLC.CBit[67] == 0xFF))
                        return true;
                    break;
                case 0x12:
                    if ((Machine.Param.AxisCorrespond[0] == 0) || (Machine.Param.AxisCorrespond[2] == 0))
                        return true;
                    if ((Calleno.OpenCNC.Cnc.PLC.CBit[66] == 0xFF)
                        || (Calleno.OpenCNC.Cnc.PLC.CBit[68] == 0xFF))
                        return true;
                    break;
                case 0x13:
                    if ((Machine.Param.AxisCorrespond[1] == 0) || (Machine.Param.AxisCorrespond[2] == 0))
                        return true;
                    if ((Calleno.OpenCNC.Cnc.PLC.CBit[67] == 0xFF)
                        || (Calleno.OpenCNC.Cnc.PLC.CBit[68] == 0xFF))
                        return true;
                    break;
            }
            return false;
        }

        private String GetABSCoordValue(int nAxisID)
        {
            // nAxisID is 1-based here, so State[180 + id] and State[260 + id] match
            // GetCoordinateValue's 181 + i and 261 + i for index i = id - 1. Example: id 2, raw
            // 5000 and 2 digits give "50.00"; zero digits give format "0".
            int iCoorLength = Cnc.State[260 + nAxisID];
            double nAxisValue = Cnc.State[180 + nAxisID] / Math.Pow(10.0, iCoorLength);
            String szFormat = "0";
            if (iCoorLength > 0)
            {
                szFormat = "0.";
                for (int i = 0; i < iCoorLength; i++)
                    szFormat += "0";
            }
            return nAxisValue.ToString(szFormat);
        }

        private void InsertLine()
        {
            // Goes through the same editor path, including the register-604 deletion.
            InsertTeachString("");
        }

        /// <summary>
        /// Finds the circle through start P1, middle P2 and end P3, and returns -1 if P2 coincides
        /// with another point or the angle at P2 is under 1 or over 179 degrees. The center is
        /// where the perpendicular bisectors of P1P2 and P2P3 meet, and a horizontal chord gives a
        /// vertical bisector x = mid. Example: (0,0), (1,1), (2,0) give slopes -1 and 1, intercepts
        /// 1 and -1, and center (1,0).
        /// </summary>
        private int GetCircleCenter(double dX1 , double dY1 , double dX2 , double dY2 ,
                                        double dX3 , double dY3)
        {
            double d_LastK = 0 , d_ThisK = 0;            // Function slope
            double d_LastB = 0 , d_ThisB = 0;            // Function intersect
            double dAx = dX1 - dX2;
            double dAy = dY1 - dY2;
            double dBx = dX3 - dX2;
            double dBy = dY3 - dY2;

            double dOuterProduct = dAx * dBx + dAy * dBy;
            double dValueA = Math.Sqrt(dAx * dAx + dAy * dAy) * Math.Sqrt(dBx * dBx + dBy * dBy);

            if (dValueA == 0)
                return -1;
            
            // Despite the variable name, dOuterProduct is a dot product, so this is the angle at
            // P2 between the two chords.
            double dAngle = Math.Acos(dOuterProduct / dValueA);     // Acos return rad
            
            // arc included angle
            dAngle = dAngle * 180 / 3.1415926;

            if (dAngle < 1 || dAngle > 179)
                return -1;
            
            // line 1 has two case , perpendicular or parallel
            if (dY1 == dY2)
            {
                dArcCenterX = (dX1 + dX2) / 2.0;
            }
            else
            {
                // The perpendicular bisector's slope is -dx/dy of the chord, and its intercept is
                // set so it passes through the chord midpoint.
                d_LastK = (dX1 - dX2) / -((double)(dY1 - dY2));
                d_LastB = ((double)(dY1 + dY2)) / 2 - d_LastK * ((double)(dX1 + dX2)) / 2;
            }

            // line 2
            if (dY2 == dY3)
            {
                dArcCenterX = (dX2 + dX3) / 2.0;
            }
            else
            {
                d_ThisK = (dX2 - dX3) / -((double)(dY2 - dY3));
                d_ThisB = ((double)(dY2 + dY3)) / 2 - d_ThisK * ((double)(dX2 + dX3)) / 2;
            }

            if ((dY1 == dY2) && (dY2 != dY3))
            {
                dArcCenterY = d_ThisK * dArcCenterX + d_ThisB;
            }
            if ((dY1 != dY2) && (dY2 == dY3))
            {
                dArcCenterY = d_LastK * dArcCenterX + d_LastB;
            }
            if ((dY1 != dY2) && (dY2 != dY3))
            {
                dArcCenterX = (d_ThisB - d_LastB) / (d_LastK - d_ThisK);
                dArcCenterY = d_LastK * dArcCenterX + d_LastB;
            }
            if ((dY1 == dY2) && (dY2 == dY3))
            {
                dArcCenterX = (dX1 + dX3) / 2.0;
                dArcCenterY = dY1;
            }

            return 1;
        }

        private int VectorCross(double dPx1, double dPy1, double dPx3, double dPy3,
                                                double dOx1, double dOy1)
        {
            // Returns the sign of the z-component of (P1 - O) x (P3 - O): 1 when P3 lies
            // counterclockwise from P1 about O or the two are collinear with O, otherwise -1.
            double dResult = (dPx1 - dOx1) * (dPy3 - dOy1) - (dPx3 - dOx1) * (dPy1 - dOy1);

            if (dResult >= 0.0)
               return 1;
            return -1;
        }

        /// <summary>
        /// Returns 1 when points P1 and P2 lie on the same side of the line through L1 and L3, or
        /// on it, and -1 otherwise. GetArcMacro passes the middle point and the center, so 1 means
        /// the arc is the larger part of the circle.
        /// </summary>
        private int IsArcLarge_180(double dLx1, double dLy1, double dLx3, double dLy3,
                                         double dPx1, double dPy1, double dPx2, double dPy2)
        {
            double d_K, d_B;    // slope and intersection
            double dP1, dP2;    

            // Horizontal and vertical chords are handled separately to avoid a zero or infinite
            // slope.
            if (dLy1 == dLy3)
            {
                dP1 = dPy1 - dLy1;
                dP2 = dPy2 - dLy1;
            }
            else if (dLx1 == dLx3)
            {
                dP1 = dPx1 - dLx1;
                dP2 = dPx2 - dLx1;
            }
            else
            {
                d_K = (dLy1 - dLy3) / (dLx1 - dLx3);
                d_B = dLy1 - d_K * dLx1;
                dP1 = dPx1 * d_K - dPy1 + d_B;
                dP2 = dPx2 * d_K - dPy2 + d_B;
            }

            if (dP1 * dP2 >= 0.0)
                return 1;
            return -1;
        }  

        private String GetArcMacro(int nArcPlane , double dX1, double dY1, double dX2, double dY2, 
                                              double dX3, double dY3)
        {
            double dTempSwap;
            
            // The coordinate is swapped to match FANUC
            if (nArcPlane == 0x12)   
            {
                dTempSwap = dX1;
                dX1 = dY1;
                dY1 = dTempSwap;

                dTempSwap = dX2;
                dX2 = dY2;
                dY2 = dTempSwap;

                dTempSwap = dX3;
                dX3 = dY3;
                dY3 = dTempSwap;
            }
            if (GetCircleCenter(dX1, dY1, dX2, dY2, dX3, dY3) == -1)
                return "";
            
            int nVectorA = VectorCross(dX1, dY1, dX3, dY3, dArcCenterX, dArcCenterY);
            int nIsLarge_180 = IsArcLarge_180(dX1, dY1, dX3, dY3, dX2, dY2, dArcCenterX, dArcCenterY);
            double d_IJK1 = dArcCenterX - dX1;
            double d_IJK2 = dArcCenterY - dY1;
            String szResult = "";
            String szFunc;
            // Example: start (0,0), middle (1,1), end (1,-1) give center (1,0). The cross product
            // is 1 and the middle point and center are on the same side of the chord, so 1 * 1 > 0
            // gives G02. Then I = 1 and J = 0, the offsets from start to center.
            if (nVectorA * nIsLarge_180 > 0)
                szFunc = "G02 ";
            else
                szFunc = "G03 ";
            String szCoordValue;

            String szFormat_1 = GetCoordFormat(1);      // Get format from axis number
            String szFormat_2 = GetCoordFormat(2);
            String szFormat_3 = GetCoordFormat(3);

            // Each plane writes its G17, G18 or G19 word, the end point and the center offsets,
            // with each axis using its own decimal format; the default case adds no plane word.
            switch (nArcPlane)
            {
                case 0x11:
                    szResult = "G17 ";
                    szResult += szFunc;
                    szCoordValue = "X" + dX3.ToString(szFormat_1) + " Y" + dY3.ToString(szFormat_2) + " I"
                                      + d_IJK1.ToString(szFormat_1) + " J" + d_IJK2.ToString(szFormat_2);
                    break;
                case 0x12:
                    szResult = "G18 ";
                    szResult += szFunc;
                    szCoordValue = "X" + dY3.ToString(szFormat_1) + " Z" + dX3.ToString(szFormat_3) + " I"
                                      + d_IJK2.ToString(szFormat_1) + " K" + d_IJK1.ToString(szFormat_3);
                    break;
                case 0x13:
                    szResult = "G19 ";
                    szResult += szFunc;
                    szCoordValue = "Y" + dX3.ToString(szFormat_2) + " Z" + dY3.ToString(szFormat_3) + " J"
                                      + d_IJK1.ToString(szFormat_2) + " K" + d_IJK2.ToString(szFormat_3);
                    break;
                default:
                    szResult += szFunc;
                    szCoordValue = "X" + dX3.ToString(szFormat_1) + " Y" + dY3.ToString(szFormat_2) + " I"
                                      + d_IJK1.ToString(szFormat_1) + " J" + d_IJK2.ToString(szFormat_2);
                    break;
            }


            szResult += szCoordValue;
            return szResult;
        }   // GetArcMacro
    }
}
