/*
 * Runs the spindle tapping adjustment page. It chooses an NC program template from the machine
 * control type, loads the tapping parameters for each enabled spindle, and offers a feed-axis list
 * built from the current axis group. The constructor sets the adjust variables and template before
 * building the parameter descriptors. Show and the value-change handler then keep the feed-axis
 * list, the selected axis ID and m_PDZone in step with the browser. GenerateAdjustCode reads the
 * program inputs and adds plane, R-point and tapping strings for the selected axis to produce
 * m_szNcCode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    class SpindleTappingAdjustDisplay : SpindleAdjustDisplayBase
    {
        const string INPUT_FEED_AXIS_LIST = "Inp_Section3_11";
        const string INPUT_R_POINT = "Inp_Section3_4";
        const string INPUT_AXIS_GROUP = "Inp_Section3_9";
        const string INPUT_VALID_SPINDLE_M_CODE = "Inp_Section3_8";

        int m_nCurFeedAxisID;
        string m_szControlTypeTemplate = "";          
        string m_szValidSpindeInputName;
        string m_szFeedAxisListItems;

        bool m_isMillType;
        bool m_isLatheTypeA;
        bool m_isLatheTypeB_C;

        public SpindleTappingAdjustDisplay(OCBrowser OCB)
            : base(OCB)
        {
            m_szPageName = Paths.Res.RePath("Screen\\AdjustApplication\\Brw_AdjustApplication_Tapping.xml");
            InitAdjustVariables();   
        }

        public override void OCB_OnValueChanged(string szComponentName)
        {
            string szBrwPropertyName = "";
            base.OCB_OnValueChanged(szComponentName);
            // A new axis group changes which axes can feed the tap, so the list items are rebuilt.
            // That rebuild also resets m_nCurFeedAxisID.
            if (szComponentName.StartsWith(INPUT_AXIS_GROUP))
            {
                UpdateFeedAxisListItem();
                szBrwPropertyName = INPUT_FEED_AXIS_LIST + ".ListItems";
                m_ocbBrowser.ComponentProperty[szBrwPropertyName] = m_szFeedAxisListItems;
            }
            else if (szComponentName.StartsWith(INPUT_FEED_AXIS_LIST))
            {
                szBrwPropertyName = INPUT_FEED_AXIS_LIST + ".Value";
                m_nCurFeedAxisID = Num.FastIntParse(m_ocbBrowser.ComponentProperty[szBrwPropertyName]);
            }
            else if (szComponentName.StartsWith("Inp_Section2_"))
            {
                int nRow = m_nCurSpindleID - 1;
                // "Inp_Section2_" is 13 characters long, so for "Inp_Section2_2" the suffix parses
                // to 2, giving index 1. The other index comes from the current spindle.
                int nCol = Num.FastIntParse(szComponentName.Substring(13)) - 1;
                m_PDZone[nRow, nCol].Value = Num.FastIntParse(m_ocbBrowser.ComponentProperty[szComponentName + ".Value"]);
            }  
        }
        public override bool Show()
        {
            string szBrwPropertyName = "";
            base.Show();
            ProcessValidSpindle();
            // The list is rebuilt on every Show. The shown selection is set to the ID chosen by
            // that rebuild, which is the last axis of the check list found in the group.
            UpdateFeedAxisListItem();
            szBrwPropertyName = INPUT_FEED_AXIS_LIST + ".ListItems";
            m_ocbBrowser.ComponentProperty[szBrwPropertyName] = m_szFeedAxisListItems;
            szBrwPropertyName = INPUT_FEED_AXIS_LIST + ".Value";
            m_ocbBrowser.ComponentProperty[szBrwPropertyName] = m_nCurFeedAxisID.ToString();

            return true;
        }

        public override List<object> GetAdjustParamList()
        {
            List<object> objectList = new List<object>();
            // Only the current axis group is passed out as an adjust parameter.
            objectList.Add(m_nCurAxisGroup);
            return objectList;
        }

        public override bool GenerateAdjustCode()
        {
            List<string> szParamList = new List<string>();
            List<string> szReplaceList = new List<string>();
            string szFeedAxisName;
            string szComponentName;
            int nInput;

            // spindle m code, r point, feedrate, head_type, tap_times, tap_period, direction
            for (nInput = 1; nInput <= m_nProgInputNum; nInput++)
            {
                // Inputs Inp_Section3_1 through Inp_Section3_11 are read in order. Their position
                // in szParamList is what the template relies on.
                szComponentName = string.Format("Inp_Section3_{0}.Value", nInput);
                szParamList.Add(m_ocbBrowser.ComponentProperty[szComponentName]);
            }

            // #define @PLANE_CODE
            // #define @R_POINT
            // #define @AXIS_NAME
            szFeedAxisName = Machine.Axis.GetName(m_nCurFeedAxisID);
            // Only the first letter of a longer axis name is kept, for example "Z2" becomes "Z",
            // because the three generators below match on single letters only.
            if (szFeedAxisName.Length > 1)
            {
                // multispindle case, only retrieve first axis name
                szFeedAxisName = szFeedAxisName.Substring(0, 1);
            }
            // The replacements are added in the order plane, R point, tapping code, following the
            // defines listed above.
            szReplaceList.Add(GeneratePlaneCode(szFeedAxisName));
            szReplaceList.Add(GenerateHomePointCode(szFeedAxisName));          
            szReplaceList.Add(GenerateTappingCode(szFeedAxisName));

            m_szNcCode = RetrieveCodeFromInputLists(szParamList, szReplaceList, m_szControlTypeTemplate);

            return true;
        }

        void InitAdjustVariables()
        {
            m_CurAdjustType = AdjustEnum.EAdjustType.SpindleTapping;
            m_nAdjustResultNum = 1;
            m_nParamInputNum = 2;
            // Eleven program inputs are read by GenerateAdjustCode. Two parameter inputs size each
            // row of m_PDZone.
            m_nProgInputNum = 11;
            m_szAxisGroupInputName = INPUT_AXIS_GROUP;
            m_szValidSpindeInputName = INPUT_VALID_SPINDLE_M_CODE;

            m_szXLabel = ResMap.Lookup("MMI::AdjustApplication::X_TIME");
            m_szYLabel = ResMap.Lookup("MMI::AdjustApplication::Y_SYNCERR");

            // The template is chosen before the descriptors are built. The flags it sets are read
            // later by GenerateTappingCode.
            InitTappingTemplate();
            UpdateFeedAxisListItem();
            ConstructParamDescriptor();
        }

        void InitTappingTemplate()
        {
            // Any control type other than 0 to 3 leaves the template empty and all three flags
            // false, so GenerateTappingCode returns "".
            switch (Machine.Param.ControlType)
            {
                case 0:
                    m_isMillType = true;
                    m_szControlTypeTemplate = "TappingAdjust_MILL";
                    break;
                case 1:
                case 3:
                    m_isLatheTypeB_C = true;
                    m_szControlTypeTemplate = "TappingAdjust_LATHE_Type_B_C";
                    break;
                case 2:
                    m_isLatheTypeA = true;
                    m_szControlTypeTemplate = "TappingAdjust_LATHE_Type_A";
                    break;
            }
        }

        void ConstructParamDescriptor()
        {
            m_PDZone = new ParamDescriptorZone(
                ParamEnum.EParamType.CNC,
                Machine.CncEnabledSpds,
                m_nParamInputNum);

            // pf.IndexArray2D maps each zone cell to an index in the CNC parameter schema. Each
            // cell is loaded with that schema entry and its number as text.
            TParamSpec[] schema = Cnc.Param.GetSchema();

            ParamFilter pf = new ParamFilter(schema, Paths.Res.RePath("\\Common\\AdjustParam.Xml"), "Tapping Adjust", false);
            for (int i = 0; i < m_PDZone.RowSize; i++)
            {
                for (int j = 0; j < m_PDZone.ColSize; j++)
                {
                    m_PDZone[j, i].LoadParamInfo(schema[pf.IndexArray2D[i][j]].No.ToString(), schema[pf.IndexArray2D[i][j]]);
                }
            }
        }

        void ProcessValidSpindle()
        {
            // The valid-spindle M-code input can only be edited when more than one spindle is
            // present.
            if (Machine.SerialServo.SpindleInfoList.Count > 1)
            {
                m_ocbBrowser.ComponentProperty[m_szValidSpindeInputName + ".Enabled"] = "True";
            }
            else
            {
                m_ocbBrowser.ComponentProperty[m_szValidSpindeInputName + ".Enabled"] = "False";
            }
        }

        List<string> GetAxisCheckList()
        {
            List<string> CheckList = new List<string>();
            CheckList.Add("X");
            // Y is offered on mills, and on lathes only when parameter 4019 is 0. X and Z are
            // always checked, in the order X, Y, Z.
            bool isY_Valid = Machine.isMill || (Machine.isLathe && Cnc.Param[4019] == 0);
            if (isY_Valid)
            {
                CheckList.Add("Y");
            }
            CheckList.Add("Z");

            return CheckList;
        }

        void UpdateFeedAxisListItem()
        {
            List<string> CheckList = GetAxisCheckList();
            List<string> InAxisGroupList = new List<string>();
            List<string> InAxisGroupListID = new List<string>();

            string szMinAxis;
            int nMinAxisID;
            foreach (string szName in CheckList)
            {
                szMinAxis = Machine.Axis.GetMinAxisName(szName, m_nCurAxisGroup);
                if (szMinAxis.Length > 0)
                {
                    nMinAxisID = Machine.Axis.GetID(szMinAxis);
                    InAxisGroupList.Add(szMinAxis);
                    InAxisGroupListID.Add(nMinAxisID.ToString());
                    // Each axis found overwrites the selection, so the last found axis, Z when
                    // present, becomes the current feed axis.
                    m_nCurFeedAxisID = nMinAxisID;
                }
            }

            m_szFeedAxisListItems = ConstructListItemString(InAxisGroupList, InAxisGroupListID);

            // Enable genCode Buttun if ListItem is not empty!
            if (InAxisGroupList.Count > 0)
            {
                Sys.Fenubar.Button["AdjustGenCode"].Enable();
            }
            else
            {
                Sys.Fenubar.Button["AdjustGenCode"].Disable();
            }
        }

        string GeneratePlaneCode(string szAxisName)
        {
            string szPlaneCode = "";
            // X, Y and Z map to G19, G18 and G17, the standard YZ, ZX and XY plane selections. Any
            // other name gives "".
            switch (szAxisName)
            {
                case "X":                
                    szPlaneCode = "G19";
                    break;
                case "Y":
                    szPlaneCode = "G18";
                    break;
                case "Z":
                    szPlaneCode = "G17";
                    break;
            }
            return szPlaneCode;
        }

        string GenerateHomePointCode(string szAxisName)
        {
            string szResult = "";
            string szComponentName = INPUT_R_POINT + ".Value";
            string RPoint = m_ocbBrowser.ComponentProperty[szComponentName];

            // The R point is placed on the feed axis and the other two axes are written as 0. For
            // example, axis Z with R point "5." gives "X0. Y0. Z5.".
            switch (szAxisName)
            {
                case "X":
                    szResult = string.Format("{0}{1} Y0. Z0.", szAxisName, RPoint);
                    break;
                case "Y":
                    szResult = string.Format("X0. {0}{1} Z0.", szAxisName, RPoint);
                    break;
                case "Z":
                    szResult = string.Format("X0. Y0. {0}{1}", szAxisName, RPoint);
                    break;
            }
            return szResult;
        }

        string GenerateTappingCode(string szAxisName)
        {
            // Lathe types A and B/C share the G88 form for X and Y. For Z they use the same G84
            // line as the mill.
            bool hasSyncTap = m_isLatheTypeA || m_isLatheTypeB_C;
            string szTapCode = "";
            
            if (m_isMillType)
            {
                // Every string ends with the bare feed-axis letter, and the other axes are written
                // as 0.
                switch (szAxisName)
                {
                    case "X":
                        szTapCode = "G84 Y0. Z0. X";                        
                        break;
                    case "Y":
                        szTapCode = "G84 X0. Z0. Y";                        
                        break;
                    case "Z":
                        szTapCode = "G84 X0. Y0. Z";
                        break;
                }
            }
            else if (hasSyncTap)
            {
                switch (szAxisName)
                {
                    case "X":
                        szTapCode = "G88 X";
                        break;
                    case "Y":
                        szTapCode = "G88 Y";
                        break;
                    case "Z":
                        szTapCode = "G84 X0. Y0. Z";
                        break;
                }
            }

            return szTapCode;
        }
    }
}
