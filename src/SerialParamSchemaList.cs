/*
 * Holds the serial servo parameter schemas for one vendor, gives their display titles filtered by
 * parameter kind, and turns a displayed parameter name into the parameter number used to find its
 * schema. VendorID chooses how the name is parsed and isHexFormat chooses the number base, so both
 * must be set before GetRealParamNo or GetParamSchema is called. AddItem fills the list, and every
 * lookup scans it in insertion order.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.SerialParamDef;

namespace Calleno.MMICommon
{
    class SerialParamSchemaList
    {
        public SerialParamSchemaList()
        {
        }

        //伺服實作類別
        private SerialServoEnum.EVendorID m_szVendorID;//伺服廠牌代碼
        /// <summary>
        /// With true, the digits taken from a name are read as base 16; for example "10" becomes 16
        /// instead of 10.
        /// </summary>
        private bool m_bHexFormat = true;//預設為state Hex Format = true

        /// <summary>
        /// Kept in insertion order; GetParamSchema returns the first schema whose number matches.
        /// </summary>
        private List<SerialParamSchema> m_SerialParamList = new List<SerialParamSchema>();

        public SerialServoEnum.EVendorID VendorID //get/set property for Vender type
        {
            get { return m_szVendorID; }
            set { m_szVendorID = value; }
        }

        //伺服實作類別
        public bool isHexFormat//預設為Hex Format
        {
            get { return m_bHexFormat; }
            set { m_bHexFormat = value; }
        }

        /// <summary>
        /// Includes NORMAL_PARAM and COMM_PARAM entries and leaves out other kinds, in list order.
        /// </summary>
        public List<string> GetAllParamTitleList()
        {
            List<string> AllParamTitleList = new List<string>();

            foreach (var element in m_SerialParamList)
            {
                if (element.ParamDef == SerialServoEnum.EParamDef.NORMAL_PARAM ||
                        element.ParamDef == SerialServoEnum.EParamDef.COMM_PARAM)
                {
                    AllParamTitleList.Add(element.szParamDisplay);
                }
            }
            return AllParamTitleList;
        }

        /// <summary>
        /// A subset of GetAllParamTitleList, holding only COMM_PARAM titles.
        /// </summary>
        public List<string> GetCommParamTitleList()
        {
            List<string> CommParamTitleList = new List<string>();

            foreach (var element in m_SerialParamList)
            {
                if (element.ParamDef == SerialServoEnum.EParamDef.COMM_PARAM)
                {
                    CommParamTitleList.Add(element.szParamDisplay);
                }
            }
            return CommParamTitleList;
        }

        public void AddItem(SerialParamSchema schema)
        {
            m_SerialParamList.Add(schema);
        }

        /// <summary>
        /// Turns the display name into a number with GetRealParamNo, then does a linear search.
        /// Returns null when no schema carries that number.
        /// </summary>
        public SerialParamSchema GetParamSchema(string szParamDisplay)
        {
            int nParamNo = 0;
            nParamNo = GetRealParamNo(szParamDisplay);
            foreach (var element in m_SerialParamList)
            {
                if (element.nParamNo == nParamNo)
                {
                    return element;
                }
            }
            return null;
        }

        /// <summary>
        /// 取得模組驅動器telegram實際對應編號
        /// </summary>
        /// <param name="szParamDispaly"></param>
        /// <returns></returns>
        public int GetRealParamNo(string szParamDispaly)
        {
            int nRealParamNo = 0;
            string szParamNo = "" ;
            string szParamFormat;
            // Each vendor case extracts the numeric part of the name. The prefix-based cases
            // return their value early; every other case falls through to the base conversion at
            // the end.
            switch (m_szVendorID)
            {
                case SerialServoEnum.EVendorID.TAMAGAWA13bitABS__10440:
                case SerialServoEnum.EVendorID.TAMAGAWA13bitINC__10441:
                case SerialServoEnum.EVendorID.TAMAGAWA13bit__10443:
                case SerialServoEnum.EVendorID.PHASE_AMP_TAMAGAWA2500LINE__10450:
                case SerialServoEnum.EVendorID.TAMAGAWA17bitABS_10470:
                case SerialServoEnum.EVendorID.TAMAGAWA17_10471:
                case SerialServoEnum.EVendorID.SPACE_VECTOR_TAMAGAWA17bitInc_10475:
                case SerialServoEnum.EVendorID.SPACE_VECTOR_TAMAGAWA17bitABS_10472:
                case SerialServoEnum.EVendorID.TAMAGAWA1Mlinear_type1_10521:
                case SerialServoEnum.EVendorID.TAMAGAWA1Mlinear_type2_10523:
                    // Takes the text after the first 'n'. For example, "Pn10" gives "10", which is
                    // 16 in hex format.
                    szParamNo = szParamDispaly.Substring(szParamDispaly.IndexOf("n") + 1);
                    break;
                case SerialServoEnum.EVendorID.MITSUBISHI_JE_SERIES:
                    // The D0, D1 and Fn prefixes become the two hex digits "10", "11" and "20" in
                    // front of the remaining text. For example, "D0005" cuts after the '0' at
                    // index 1 and gives "10005".
                    if (szParamDispaly.StartsWith("D0")) //D0opppp => A010pppp
                    {
                        int nA = 0x10;
                        szParamNo = nA.ToString("X").PadLeft(2,'0') + szParamDispaly.Substring(szParamDispaly.IndexOf("0") + 1);
                    }
                    else if (szParamDispaly.StartsWith("D1"))//D1ppp => A011pppp
                    {
                        int nA = 0x11;
                        szParamNo = nA.ToString("X").PadLeft(2, '0') + szParamDispaly.Substring(szParamDispaly.IndexOf("1") + 1);
                    }
                    else if (szParamDispaly.StartsWith("Fn")) // Fnxxx => A20nnnnn
                    {
                        int nA = 0x20;
                        szParamNo = nA.ToString("X").PadLeft(2, '0') + szParamDispaly.Substring(szParamDispaly.IndexOf("n") + 1);
                    }
                    else
                    {
                        // Names without those prefixes keep the text after the first 'P'.
                        szParamNo = szParamDispaly.Substring(szParamDispaly.IndexOf("P") + 1);
                    }
                    break;
                case SerialServoEnum.EVendorID.MITSUBISHI_MR_J2S_SERIES:
                case SerialServoEnum.EVendorID.MITSUBISHI_MR_J4_SERIES:
                case SerialServoEnum.EVendorID.MITSUBISHI_MR_E_SERIES:
                    szParamNo = szParamDispaly.Substring(szParamDispaly.IndexOf("P") + 1);
                    break;
                case SerialServoEnum.EVendorID.PANASONIC_A_SERIES:
                        szParamFormat = szParamDispaly.Substring(0, 2);
                        switch (szParamFormat)
                        {
                            case "PA":
                            case "PB":
                            case "PC":
                            case "PD":
                            case "PE":
                            case "PF":
                                // The second letter selects a 0x80-wide block. For example, "PB03"
                                // gives 0x80 * ('B' - 'A') + 3 = 131, returned directly without
                                // the hex/decimal step.
                                int nAddress = 0x80 * (szParamFormat[1] - 0x41) + Num.FastIntParse(szParamDispaly.Substring(2));
                                szParamNo = nAddress.ToString(); // Relative addr: PA--PF
                                return Num.FastIntParse(szParamNo);
                            case "PL":
                                // PL, PT and PN start at 0x400, 0x480 and 0x580. For example,
                                // "PL05" gives 1024 + 5 = 1029.
                                szParamNo = (0x400 + Num.FastIntParse(szParamDispaly.Substring(2))).ToString(); // Relative addr: PL-
                                return Num.FastIntParse(szParamNo);
                            case "PT":
                                szParamNo = (0x480 + Num.FastIntParse(szParamDispaly.Substring(2))).ToString(); // Relative addr: PT-
                                return Num.FastIntParse(szParamNo);
                            case "PN":
                                szParamNo = (0x580 + Num.FastIntParse(szParamDispaly.Substring(2))).ToString(); // Relative addr: PN-
                                return Num.FastIntParse(szParamNo);
                            default:
                                break;
                        }
                    break;
                case SerialServoEnum.EVendorID.RENISHAW_T_GRID:
                    szParamNo = szParamDispaly.Substring(szParamDispaly.IndexOf("P") + 1);
                    break;
                default:
                    break;
            }
            // isHexFormat decides the base only for the cases that reach here; the prefix cases
            // above have already returned.
            if (m_bHexFormat)
            {
                nRealParamNo = Convert.ToInt32(szParamNo, 16);
            }
            else
            {
                nRealParamNo = Convert.ToInt32(szParamNo, 10);
            }
            return nRealParamNo;
        }
    }
}
