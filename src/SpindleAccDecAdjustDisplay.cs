using System.Collections.Generic;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Adjust screen for spindle acceleration/deceleration. Program inputs (Inp_Section3_n, the
    /// [n-1] fields of the "AccDecAdjust" template): 1 spindle, 2 speed command, 3 dwell time,
    /// 4 axis group. Results: acceleration time, deceleration time, overshoot (Lab_Debug_1..3)
    /// and the feedback/command speed curves.
    /// </summary>
    class SpindleAccDecAdjustDisplay : SpindleAdjustDisplayBase
    {
        const string INPUT_SPEED_CMD = "Inp_Section3_2";

        public SpindleAccDecAdjustDisplay(OCBrowser OCB)
            : base(OCB)
        {
            m_szPageName = Paths.Res.RePath("Screen\\AdjustApplication\\Brw_AdjustApplication_AccDec.xml");
            m_nAdjustResultNum = 3;
            m_nProgInputNum = 4;
            m_szAxisGroupInputName = "Inp_Section3_4";
            m_szXLabel = ResMap.Lookup("MMI::AdjustApplication::X_TIME");
            m_szYLabel = ResMap.Lookup("MMI::AdjustApplication::Y_VELOCITY");
        }

        public override List<object> GetAdjustParamList()
        {
            int nSpeedCmd = Num.FastIntParse(m_ocbBrowser.ComponentProperty[INPUT_SPEED_CMD + ".Value"]);
            return new List<object>() { m_nCurSpindleID, nSpeedCmd };
        }

        public override bool GenerateAdjustCode()
        {
            List<string> szInputList = new List<string>();
            for (int i = 1; i <= m_nProgInputNum; i++)
            {
                szInputList.Add(m_ocbBrowser.ComponentProperty[string.Format("Inp_Section3_{0}.Value", i)]);
            }
            m_szNcCode = RetrieveCodeFromInputLists(szInputList, new List<string>(), "AccDecAdjust");
            return true;
        }
    }
}
