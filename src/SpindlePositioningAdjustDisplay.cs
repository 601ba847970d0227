/*
 * Runs the spindle-positioning adjust page for spindles whose vendor is one of the three Calleno
 * IDs. A 1000 ms timer waits for the servo schema, then builds the spindle lists, the spindle list
 * string and the parameter descriptors. Until that finishes, m_bPDFinished is false, the section 2
 * inputs show a disabled "-" and value changes are ignored. Afterwards, inputs 1 to 3 of section 2
 * edit three serial parameters per spindle held in m_PDZone. Input 4 edits the CNC home offset
 * directly. Show starts a 200 ms timer that displays the encoder feedback position, and ExitAdjust
 * stops it.
 */
using System;
using System.Windows.Forms;
using Calleno.OpenCNC;
using static Calleno.OpenCNC.SerialServoEnum;
using System.Collections.Generic;

namespace Calleno.MMICommon
{
    class SpindlePositioningAdjustDisplay : SpindleAdjustDisplayBase
    {
        #region private member

        /// <summary>
        /// Disables itself on the first tick that finds the schema ready, so loading runs once.
        /// </summary>
        private System.Windows.Forms.Timer m_tmrLoadSerialParameters;//tick for loading serialparameters
        private System.Windows.Forms.Timer m_tmrUpdateSpdPosition;//tick for updating spindle position;
        /// <summary>
        /// The three lists are parallel, sharing an index per Calleno spindle; they are null until
        /// ConstructCallenoSpindleInfo runs.
        /// </summary>
        private List<int> m_nCallenoSpindleIDList; //List of Calleno Spindle ID;
        private List<int> m_nCallenoAxisSpindleList; //List of Calleno Axis ID;
        private List<EVendorID> m_SpindleVendorIDList; //List of Spindle Vendor ID;

        /// <summary>
        /// Set only by ConstructParamDescriptor; gates input handling and descriptor display.
        /// </summary>
        private bool m_bPDFinished;

        //Parameter
        private string m_szMaxAcc;
        /// <summary>
        /// m_szMaxAcc, this field and m_szCheckWindow hold parameter numbers chosen by SetParamNo
        /// for one vendor; ConstructParamDescriptor overwrites them for each spindle before loading
        /// its row.
        /// </summary>
        private string m_szMaxJerk;
        private string m_szCheckWindow;

        /// <summary>
        /// Servo info for the spindle axis type, used by SaveSerialParam.
        /// </summary>
        private IServoInfo m_AxisServoInfo;

        #endregion

        #region public member
        /// <summary>
        /// Reports 0 before the load timer has built the lists.
        /// </summary>
        public int CallenoSpindleCount
        {
            get
            {
                if (m_nCallenoAxisSpindleList == null)
                {
                    return 0;
                }
                return m_nCallenoAxisSpindleList.Count;
            }
        }
        #endregion

        #region public function
        public SpindlePositioningAdjustDisplay(Calleno.OpenCNC.Forms.OCBrowser OCB)
            : base(OCB)
        {
            m_szPageName = Paths.Res.RePath("Screen\\AdjustApplication\\Brw_AdjustApplication_Position.xml");
            InitAdjustVariables();
        } //end SpindlePositioningAdjustDisplay

        override public void OCB_OnValueChanged(string szComponentName)
        {
            base.OCB_OnValueChanged(szComponentName);
            // Before the descriptors exist, m_PDZone has no rows to write, so all edits past the
            // base handling are dropped.
            if (!m_bPDFinished)
            {
                return;
            }
            // The home offset is sent to the CNC immediately and is not kept in m_PDZone;
            // SetSpindlePosition saves it.
            if (szComponentName.Equals("Inp_Section2_4"))
            {
                int nSpdHomeOffset = Num.FastIntParse(m_ocbBrowser.ComponentProperty[
                    "Inp_Section2_4.Value"]);
                Calleno.OpenCNC.Cnc.SetSpdPosingHomeOffset(m_nCurSpindleID, nSpdHomeOffset);
                return;
            }
            if (szComponentName.StartsWith("Inp_Section2_"))
            {
                int nCallenoSpindleIndex = 0;
                // Maps the current spindle to its row in m_PDZone. If no spindle number matches,
                // row 0 is used.
                for (int i = 0; i < m_nCallenoAxisSpindleList.Count; i++)
                {
                    if (m_nCurSpindleID == m_nCallenoSpindleIDList[i])
                    {
                        nCallenoSpindleIndex = i;
                    }
                }
                // "Inp_Section2_" is 13 characters, so the suffix is the input number; e.g.
                // "Inp_Section2_3" gives column 3 - 1 = 2, the check window parameter.
                int nParamInputSeq = Num.FastIntParse(szComponentName.Substring(13)) - 1;
                m_PDZone[nCallenoSpindleIndex, nParamInputSeq].Value = Num.FastIntParse(
                    m_ocbBrowser.ComponentProperty[szComponentName + ".Value"]);
            }
        }//end OCB_OnValueChanged

        override public bool Show()
        {
            base.Show();
            // Reloads the home offset from the CNC on every show so the field matches the current
            // spindle.
            m_ocbBrowser.ComponentProperty["Inp_Section2_4.Value"]
                = Calleno.OpenCNC.Cnc.GetSpdPosingHomeOffset(m_nCurSpindleID).ToString();
            m_tmrUpdateSpdPosition.Enabled = true;
            return true;
        }

        override public List<object> GetAdjustParamList()
        {
            // Only the current spindle number is passed on as an adjust parameter.
            List<object> paramList = new List<object>() { m_nCurSpindleID };
            return paramList;
        } //end GetAdjustParamList

        override public bool GenerateAdjustCode()
        {
            //Get curret input value from the browser compoennt
            List<string> szInputList = new List<string>();

            // Left empty, so section 2 values are not part of the generated code.
            List<string> szParamInputList = new List<string>();

            //Get program input code
            for (int i = 1; i <= m_nProgInputNum; i++)
            {
                string szInputName = string.Format("Inp_Section3_{0}.Value", i);
                szInputList.Add(m_ocbBrowser.ComponentProperty[szInputName]);
            }

            m_szNcCode = RetrieveCodeFromInputLists(szInputList, szParamInputList, "PositioningAdjust");
            return true;
        } //end GenerateAdjustCode

        override public void ExitAdjust()
        {
            // The position timer is stopped before the base exit so it no longer polls after
            // leaving.
            m_tmrUpdateSpdPosition.Enabled = false;
            base.ExitAdjust();
        } //end ExitAdjust
        
        public bool SetSpindlePosition()
        {
            // On a failed save the displayed offset is left unchanged.
            if (!Calleno.OpenCNC.Cnc.SaveSpdPosingHomeOffset(m_nCurSpindleID))
            {
                return false;
            }
            m_ocbBrowser.ComponentProperty["Inp_Section2_4.Value"]
                = Calleno.OpenCNC.Cnc.GetSpdPosingHomeOffset(m_nCurSpindleID).ToString();
            return true;
        } //end SetSpindlePosition

        override public bool SaveSerialParam()
        {
            List<int> axisIDList = new List<int>();
            //All axis that may change during adjust
            for (int i = 0; i < Machine.SerialServo.SpindleInfoList.Count; i++)
            {
                axisIDList.Add(Machine.SerialServo.SpindleInfoList[i].nAxisID);
            }
            EParamSaveResult saveResult = m_AxisServoInfo.SaveSerialParam(axisIDList, true);
            // Only an explicit fail result counts as failure; every other save result returns
            // true.
            if (saveResult == EParamSaveResult.fail)
            {
                return false;
            }
            return true;
        } //end SaveSerialParam

        #endregion

        #region private function

        /// <summary>
        /// Construct spindle list item using calleno spindle id
        /// </summary>
        /// <returns>
        /// string: item string set to spindle list item
        /// </returns>
        override protected string ConstructSpindleListItems()
        {
            // Empty until ConstructCallenoSpindleInfo has run from the load timer.
            if (m_nCallenoSpindleIDList == null || m_nCallenoAxisSpindleList == null)
            {
                // Empty until ConstructCallenoSpindleInfo has run from the load timer.
                return ("");
            }
            List<string> szItemList = new List<string>();
            List<string> szValueList = new List<string>();

            //construct item string list, and value string list
            for (int i = 0; i < m_nCallenoSpindleIDList.Count; i++)
            {
                // Spindle number 2 gives an item of "S2" followed by the localized spindle word;
                // its value is "2".
                string szItem = string.Format("S{0}{1}", m_nCallenoSpindleIDList[i],
                    ResMap.Lookup("MMI::SerialServo::Spindle"));
                szItemList.Add(szItem);
                szValueList.Add(
                    m_nCallenoSpindleIDList[i].ToString());
            }

            if (szValueList.Count < 1)
            {
                return "";
            }
            // Each rebuild resets the current spindle to the first Calleno spindle.
            m_nCurSpindleID = Num.FastIntParse(szValueList[0]);

            return ConstructListItemString(szItemList, szValueList);
        }//end ConstructSpindleListItems

        /// <summary>
        /// Update parameter descriptor to default value or loaded value from serial parameter
        /// </summary>
        /// <returns>
        /// void
        /// </returns>
        override protected void ShowParamDescriptor()
        {
            string szValue;
            string szRange;
            string szInputFormat;
            string szEnabled;

            // Placeholder state used before loading finishes: every parameter input is a disabled
            // string field showing "-".
            if (!m_bPDFinished)
            {
                for (int i = 0; i < m_nParamInputNum; i++)
                {
                    szValue = string.Format("Inp_Section2_{0}.Value", i + 1);
                    szInputFormat = string.Format("Inp_Section2_{0}.InputFormat", i + 1);
                    szEnabled = string.Format("Inp_Section2_{0}.Enabled", i + 1);
                    m_ocbBrowser.ComponentProperty[szInputFormat] = "String";
                    m_ocbBrowser.ComponentProperty[szValue] = "-";
                    m_ocbBrowser.ComponentProperty[szEnabled] = "False";
                }
                return;
            }

            //find the axis information of current spindle
            int nCallenoSpindleIndex = 0;
            for (int i = 0; i < m_nCallenoAxisSpindleList.Count; i++)
            {
                if (m_nCurSpindleID == m_nCallenoSpindleIDList[i])
                {
                    nCallenoSpindleIndex = i;
                }
            }

            //load the parameter according to current spindle
            for (int nParamInputSeq = 0; nParamInputSeq < m_nParamInputNum; nParamInputSeq++)
            {
                szValue = string.Format("Inp_Section2_{0}.Value", nParamInputSeq + 1);
                szRange = string.Format("Inp_Section2_{0}.InputRange", nParamInputSeq + 1);
                szInputFormat = string.Format("Inp_Section2_{0}.InputFormat", nParamInputSeq + 1);
                szEnabled = string.Format("Inp_Section2_{0}.Enabled", nParamInputSeq + 1);
                // Each field is enabled as a Long input whose range and value come from the
                // spindle's descriptor column.
                m_ocbBrowser.ComponentProperty[szEnabled] = "True";
                m_ocbBrowser.ComponentProperty[szInputFormat] = "Long";
                m_ocbBrowser.ComponentProperty[szRange] = m_PDZone[nCallenoSpindleIndex, nParamInputSeq].Range;
                m_ocbBrowser.ComponentProperty[szValue]
                    = m_PDZone[nCallenoSpindleIndex, nParamInputSeq].Value.ToString();
            }
        }//end ShowParamDescriptor

        /// <summary>
        /// Initialize all AdjustDispaly virtual member and private member
        /// </summary>
        /// <returns>
        /// void
        /// </returns>
        private void InitAdjustVariables()
        {
            m_CurAdjustType = AdjustEnum.EAdjustType.SpindlePositioning;
            m_nAdjustResultNum = 1;
            // Three parameter inputs match the three descriptor columns filled in
            // ConstructParamDescriptor; six program inputs are read in GenerateAdjustCode.
            m_nParamInputNum = 3;
            m_nProgInputNum = 6;

            m_szAxisGroupInputName = "Inp_Section3_5";
            m_szXLabel = ResMap.Lookup("MMI::AdjustApplication::X_TIME");
            m_szYLabel = ResMap.Lookup("MMI::AdjustApplication::Y_VELOCITY");

            m_bPDFinished = false;

            m_AxisServoInfo = Machine.SerialServo.GetServoInfo(AxisType.Spindle);
            m_tmrLoadSerialParameters = new System.Windows.Forms.Timer();
            m_tmrLoadSerialParameters.Interval = 1000;
            m_tmrLoadSerialParameters.Tick += new EventHandler(m_tmr_LoadSerialParameters_Tick);
            m_tmrLoadSerialParameters.Enabled = true;

            // Stays off until Show, since it polls the position of m_nCurSpindleID.
            m_tmrUpdateSpdPosition = new Timer();
            m_tmrUpdateSpdPosition.Interval = 200;
            m_tmrUpdateSpdPosition.Tick += new EventHandler(m_tmr_UpdateSpdPosition_Tick);
            m_tmrUpdateSpdPosition.Enabled = false;

        }//end InitAdjustVariables

        #region Eventhandler

        /// <summary>
        /// Event handler for tick counter for loading serialparameters
        /// </summary>
        private void m_tmr_LoadSerialParameters_Tick(object sender, EventArgs e)
        {
            // Keeps ticking every 1000 ms until the schema is ready.
            if (!Machine.SerialServo.isSchemaReady)
            {
                return;
            }
            m_tmrLoadSerialParameters.Enabled = false;
            ConstructCallenoSpindleInfo();
            m_szSpindleListItems = ConstructSpindleListItems();
            // With no Calleno spindles the descriptors are never built, so m_bPDFinished stays
            // false and the inputs stay disabled.
            if (m_nCallenoSpindleIDList.Count == 0)
            {
                return;
            }
            ConstructParamDescriptor();
        }//end m_tmr_LoadSerialParameters_Tick

        /// <summary>
        /// Event handler for tick counter for spindle feedbackpos
        /// </summary>
        private void m_tmr_UpdateSpdPosition_Tick(object sender, EventArgs e)
        {
            // The feedback value is split by 1000 into two parts, so 12345 is shown as "12.345".
            int nFeedBackPos = Calleno.OpenCNC.Cnc.GetSpdEncFeedbackPos(m_nCurSpindleID);
            string szPosition = string.Format("{0}.{1}", nFeedBackPos / 1000, nFeedBackPos % 1000);
            m_ocbBrowser.ComponentProperty["Lab_Debug_2.Caption"] = szPosition;
        }//end m_tmr_UpdateSpdPosition_Tick

        #endregion

        /// <summary>
        /// Construct the calleno spindle list, including calleno spindel ID and calleno current ID
        /// </summary>
        /// <returns>
        /// void
        /// </returns>
        private void ConstructCallenoSpindleInfo()
        {
            // Fresh lists are allocated on each call, so earlier contents are dropped.
            m_nCallenoSpindleIDList = new List<int>();
            m_nCallenoAxisSpindleList = new List<int>();
            m_SpindleVendorIDList = new List<EVendorID>();
            //only put calleno spindle in the array for the convenience for other operations
            for (int i = 0; i < Machine.SerialServo.SpindleInfoList.Count; i++)
            {
                Machine.SerialServo.AxisInfo axisInfo = Machine.SerialServo.SpindleInfoList[i];
                EVendorID VendorID = axisInfo.VendorID;
                switch (VendorID)
                {
                    case EVendorID.CallenoSPJH:
                    case EVendorID.CallenoSPEJH:
                    case EVendorID.Calleno:
                        {
                            // The spindle number comes from the axis name after its first
                            // character, so a name like "S2" gives 2.
                            m_nCallenoSpindleIDList.Add(Num.FastIntParse(axisInfo.szName.Substring(1)));
                            m_nCallenoAxisSpindleList.Add(axisInfo.nAxisID);
                            m_SpindleVendorIDList.Add(VendorID);
                        }
                        break;
                    default:
                        break;
                }
            }
        }//end ConstructCallenoSpindleInfo

        /// <summary>
        /// Construct parameter descriptor for all the calleno spindle
        /// </summary>
        /// <returns>
        /// void
        /// </returns>
        private void ConstructParamDescriptor()
        {
            // One row per Calleno spindle and one column per parameter input.
            m_PDZone = new ParamDescriptorZone(
                ParamEnum.EParamType.SerialParam, m_nCallenoSpindleIDList.Count, m_nParamInputNum);
            for (int nCallenoSpindleIndex = 0; nCallenoSpindleIndex < m_nCallenoSpindleIDList.Count; nCallenoSpindleIndex++)
            {
                int nAxisID = m_nCallenoAxisSpindleList[nCallenoSpindleIndex];
                SerialParamSchemaList schemaList = DriverInfoAPI.GetDriverInfoByVendorID(
                    AxisType.Linear,
                    m_SpindleVendorIDList[nCallenoSpindleIndex]);
                // If no schema is found, that spindle's row is left without loaded parameter info.
                if (schemaList != null)
                {
                    SetParamNo(m_SpindleVendorIDList[nCallenoSpindleIndex]);
                    // Columns 0, 1 and 2 feed inputs 1, 2 and 3 of section 2.
                    m_PDZone[nCallenoSpindleIndex, 0].LoadParamInfo(m_szMaxAcc, schemaList, nAxisID);
                    m_PDZone[nCallenoSpindleIndex, 1].LoadParamInfo(m_szMaxJerk, schemaList, nAxisID);
                    m_PDZone[nCallenoSpindleIndex, 2].LoadParamInfo(m_szCheckWindow, schemaList, nAxisID);
                }
            }
            // Set even when some rows had no schema, which enables input handling for all
            // spindles.
            m_bPDFinished = true;
        }//end ConstructParamDescriptor

        private void SetParamNo(EVendorID VendorID)
        {
            // Only the three Calleno vendor IDs are handled; ConstructCallenoSpindleInfo admits no
            // others, so every loaded row gets its numbers set here.
            switch (VendorID)
            {
                case EVendorID.CallenoSPJH:
                    m_szMaxAcc = "P610";
                    m_szMaxJerk = "P611";
                    m_szCheckWindow = "P612";
                    break;
                case EVendorID.Calleno:
                case EVendorID.CallenoSPEJH:
                    m_szMaxAcc = "Pn306";
                    m_szMaxJerk = "Pn307";
                    m_szCheckWindow = "Pn522";
                    break;
            }//End switch
        }//End ~
        #endregion
    } //end SpindlePositioningAdjustDisplay
}
