/*
 * Builds parameter schemas, one list per vendor, for the serial servo drives of one axis type. The
 * constructor takes the vendor list and the dump delegate from the servo info for that axis type.
 * SerialParamDump calls the delegate once per vendor and passes the raw specs to
 * ConvertSerialParam. ConvertSerialParam turns each spec into a SerialParamSchema with a display
 * name, a localized description, permission text, range text and optional bit-field
 * sub-parameters. The finished SerialParamSchemaList for each vendor is appended to
 * m_DriverInfoList, so GetDriverInfo and GetDriverInfoByVendorID find nothing until
 * SerialParamDump has run.
 */
using System;
using System.Collections.Generic;
using Calleno.MMICommon.SerialParamDef;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    class DriverInfo
    {
        /// <summary>
        /// Set by the constructor and invoked by SerialParamDump, so it must be assigned before any
        /// dump.
        /// </summary>
        private SerialParamDumpFunc m_SerialParamDump;
        private List<Machine.SerialServo.VendorInfo> m_VendorInfoList = new List<Machine.SerialServo.VendorInfo>();
        /// <summary>
        /// Grows by one list per vendor on each SerialParamDump call; nothing here clears it, so a
        /// second call appends a second set after the first.
        /// </summary>
        private List<SerialParamSchemaList> m_DriverInfoList = new List<SerialParamSchemaList>();

        public DriverInfo(SerialServoEnum.AxisType axisType)
        {
            IServoInfo servoInfo = Machine.SerialServo.GetServoInfo(axisType);
            m_VendorInfoList = servoInfo.GetVendorInfoList();
            m_SerialParamDump = servoInfo.ParamDump;
        }

        /// <summary>
        /// Returns the live list rather than a copy, so callers see later dumps, and any change
        /// they make affects this object.
        /// </summary>
        public List<SerialParamSchemaList> GetDriverInfo()
        {
            return m_DriverInfoList;
        }

        /// <summary>
        /// Linear search that returns the first list whose vendor matches, or null when none
        /// matches or no dump has run yet.
        /// </summary>
        public SerialParamSchemaList GetDriverInfoByVendorID(SerialServoEnum.EVendorID VendorID)
        {
            for (int i = 0; i < m_DriverInfoList.Count; i++)
            {
                if (m_DriverInfoList[i].VendorID == VendorID)
                    return m_DriverInfoList[i];
            }
            return null;
        }

        public void SerialParamDump()
        {
            for (int i = 0; i < m_VendorInfoList.Count; i++)
            {
                // A fresh spec list for each vendor; the delegate fills it by ref and may set
                // nHexFormat, where zero later selects decimal parameter naming.
                List<SerialServoStruct.TSerialParamSpec> SerialParamSpec = new List<SerialServoStruct.TSerialParamSpec>();
                int nHexFormat = 0;
                m_SerialParamDump.Invoke(m_VendorInfoList[i].nID, m_VendorInfoList[i].nParamCapacity, ref SerialParamSpec, ref nHexFormat);
                ConvertSerialParam(m_VendorInfoList[i].VendorID, SerialParamSpec, nHexFormat);
            }
        }

        public delegate SerialServoEnum.EParamStatus SerialParamDumpFunc(int nID, int nLength, ref List<SerialServoStruct.TSerialParamSpec> SerialParamSpec, ref int nHexFormat);

        private void ConvertSerialParam(SerialServoEnum.EVendorID VendorID, List<SerialServoStruct.TSerialParamSpec> SerialParamSpec, int nHexFormat)
        {
            string szXMLDescription = "";

            //initialize the VendorInfo
            SerialParamSchemaList DriverInfo = new SerialParamSchemaList();
            DriverInfo.VendorID = VendorID;
            // Only zero changes isHexFormat here; any other value leaves the list's initial
            // setting, which decides how getParamDisplayFormat names the parameters.
            if (nHexFormat == 0)
                DriverInfo.isHexFormat = false;

            // Resource key prefix per vendor; each parameter appends its display name, e.g.
            // "MMI::DriverParameter::CALLENO::P001".
            szXMLDescription = "MMI::DriverParameter::" + VendorID.ToString() + "::";

            foreach (SerialServoStruct.TSerialParamSpec item in SerialParamSpec)
            {
                //Parameter
                SerialServoStruct.TSerialParamSpec Parameter = item;
                bool isSinged = false;
                SerialParamDef.SerialParamSchema ParamSchema = new SerialParamDef.SerialParamSchema();
                ParamSchema.nParamNo = Parameter.nNo;
                // The display name feeds both the resource key and the on-screen number: a
                // YASKAWA_SIGMA_5 parameter 0x100 becomes "Pn100" in hex numbering, or "Pn256" in
                // decimal.
                ParamSchema.szParamDisplay = getParamDisplayFormat(VendorID, Parameter.nNo, DriverInfo.isHexFormat);
                ParamSchema.szXMLDescription = szXMLDescription + ParamSchema.szParamDisplay;
                ParamSchema.szDescription = ResMap.Lookup(ParamSchema.szXMLDescription);
                ParamSchema.nSize = Parameter.ParamSchema.nSize;
                ParamSchema.nCount = Parameter.ParamSchema.nCount;
                // nCommon and nHex are cast straight to enums, so their numeric codes must line up
                // with EParamDef and EDisplayFormat.
                ParamSchema.ParamDef = (SerialServoEnum.EParamDef)Parameter.ParamSchema.nCommon;
                ParamSchema.RangeFormat = (SerialServoEnum.EDisplayFormat)Parameter.ParamSchema.nHex;
                isSinged = Parameter.ParamSchema.nSigned > 0 ? true : false;
                // Only codes 0 and 1 are mapped; any other permission code leaves szPermission at
                // its default.
                switch (Parameter.ParamSchema.nPermission)
                {
                    case 0:
                        ParamSchema.szPermission = "Read Only";
                        break;
                    case 1:
                        ParamSchema.szPermission = "Writable";
                        break;
                    default:
                        break;
                }
                //Range
                switch (ParamSchema.RangeFormat)
                {
                    case SerialServoEnum.EDisplayFormat.Hex:
                        {
                            // Four-byte parameters print with eight hex digits and all others with
                            // at least four; X4 is only a minimum width, so a negative 32-bit
                            // value still prints eight digits.
                            string szFormat = ParamSchema.nSize == 4 ? "X8" : "X4";
                            // For unsigned parameters the maximum is reinterpreted as UInt32, so a
                            // stored -1 shows as FFFFFFFFh; the minimum is printed unchanged in
                            // both branches.
                            if (isSinged)
                                ParamSchema.szRange = string.Format("{0}h~{1}h", Parameter.ParamSchema.nMin.nIntVal.ToString(szFormat), Parameter.ParamSchema.nMax.nIntVal.ToString(szFormat));
                            else
                                ParamSchema.szRange = string.Format("{0}h~{1}h", Parameter.ParamSchema.nMin.nIntVal.ToString(szFormat), ((UInt32)Parameter.ParamSchema.nMax.nIntVal).ToString(szFormat));
                        }
                        break;
                    case SerialServoEnum.EDisplayFormat.INT:
                        // The same unsigned handling applies in decimal, so a maximum of -1 shows
                        // as 4294967295. Any other display format leaves szRange unset.
                        if (isSinged)
                            ParamSchema.szRange = string.Format("{0}~{1}", Parameter.ParamSchema.nMin.nIntVal, Parameter.ParamSchema.nMax.nIntVal);
                        else
                            ParamSchema.szRange = string.Format("{0}~{1}", Parameter.ParamSchema.nMin.nIntVal, ((UInt32)Parameter.ParamSchema.nMax.nIntVal));
                        break;
                    default:
                        break;
                }

                //SubParameter
                if (Parameter.ParamSchema.nCount > 1)
                {
                    ParamSchema.SubParams = new List<SerialParamDef.SubParam>();
                    for (int j = 0; j < Parameter.ParamSchema.nCount; j++)
                    {
                        SerialParamDef.SubParam SubParams = new SerialParamDef.SubParam();
                        SubParams.nNo = j;
                        // Each field's description key is the parameter key plus a dash and the
                        // field index, so field 0 of "MMI::DriverParameter::CALLENO::P001" looks
                        // up "...::P001-0".
                        SubParams.szDescription = ResMap.Lookup(ParamSchema.szXMLDescription + "-" + SubParams.nNo.ToString());
                        // Fields always use hex display, whatever the parent's RangeFormat is.
                        SubParams.Format = SerialServoEnum.EDisplayFormat.Hex;
                        SubParams.nBitStart = Parameter.ParamSchema.SubParam[j].nStart;
                        SubParams.nBitEnd = Parameter.ParamSchema.SubParam[j].nEnd;
                        // Bit bounds are inclusive, so start 4 and end 7 give 4 bits.
                        SubParams.nTotalBits = SubParams.nBitEnd - SubParams.nBitStart + 1;
                        // The limits print in hex followed by h.
                        SubParams.szRange = string.Format("{0:X}h~{1:X}h", Parameter.ParamSchema.SubParam[j].nMin.nIntVal, Parameter.ParamSchema.SubParam[j].nMax.nIntVal);
                        ParamSchema.SubParams.Add(SubParams);
                    }
                }

                DriverInfo.AddItem(ParamSchema);
            }
            // Appended only after every parameter is converted, so the order of the lists follows
            // the order of the constructor's vendor list.
            m_DriverInfoList.Add(DriverInfo);

        }
        //For ParamDump

        private string getParamDisplayFormat(SerialServoEnum.EVendorID nVendorID, int nParam, bool isHex)
        {
            // Stays empty for EVendor_Invalid and unlisted vendors, and ConvertSerialParam still
            // appends that empty name to the resource key prefix.
            string szR = "";
            int nRange = 100;
            int nTenPos = 0;
            int nVal = 0;
            switch (nVendorID)
            {
                case SerialServoEnum.EVendorID.YASKAWA_SIGMA_M:
                case SerialServoEnum.EVendorID.EVendor_3rd_PARTY:
                case SerialServoEnum.EVendorID.YASKAWA_SIGMA_5_Extend:
                case SerialServoEnum.EVendorID.YASKAWA_SIGMA_5:
                case SerialServoEnum.EVendorID.YASKAWA_SIGMA_7S_Extend:
                case SerialServoEnum.EVendorID.YASKAWA_SIGMA_7S:
                case SerialServoEnum.EVendorID.YASKAWA_SIGMA_M_Extend:
                case SerialServoEnum.EVendorID.CALLENO_V2:
                case SerialServoEnum.EVendorID.CALLENO_Extend:
                case SerialServoEnum.EVendorID.EVendor_3rd_PARTY_Extend:
                case SerialServoEnum.EVendorID.CALLENO_Virtual:
                    // Hex numbering pads to three hex digits, so 0x2A gives "Pn02A"; decimal
                    // numbering has no padding, so 5 gives "Pn5".
                    if (isHex == true)
                        szR = "Pn" + nParam.ToString("X3");
                    else
                        szR = "Pn" + (nParam).ToString();
                    break;
                case SerialServoEnum.EVendorID.CALLENO:
                    // For CALLENO the hundreds select the group: 1005 gives "D005", 1103 gives
                    // "D103", 2007 gives "Fn07", 42 gives "P042".
                    nTenPos = nParam / nRange;
                    nVal = nParam % nRange;
                    switch (nTenPos)
                    {
                        case 10:
                            szR = "D0" + nVal.ToString("D2");
                            break;
                        case 11:
                            szR = "D1" + nVal.ToString("D2");
                            break;
                        case 20:
                            szR = "Fn" + nVal.ToString("D2");
                            break;
                        default:
                            szR = "P" + nParam.ToString("D3");
                            break;
                    }
                    break;
                case SerialServoEnum.EVendorID.EVendor_DELTA_ECAT_A2E:
                case SerialServoEnum.EVendorID.EVendor_PANASONIC_A5B:
                case SerialServoEnum.EVendorID.EVednor_PANASONIC_A6B:
                case SerialServoEnum.EVendorID.EVednor_PANASONIC_A6N:
                    // Three-digit zero padding, so 5 gives "P005".
                    szR = "P" + nParam.ToString("D3");
                    break;
                case SerialServoEnum.EVendorID.MITSUBISHI_ECAT_J3:
                    // Five-digit zero padding, so 12 gives "P00012".
                    szR = "P" + nParam.ToString("D5");
                    break;
                case SerialServoEnum.EVendorID.MITSUBISHI_ECAT_J4:
                    // The name comes from a resource lookup keyed by the number in uppercase hex
                    // with an h suffix, so 26 looks up "...::KeyToNo::1Ah".
                    szR = ResMap.Lookup("MMI::DriverParameter::MITSUBISHI_ECAT_J4::KeyToNo::" + nParam.ToString("X") + "h");
                    break;
                case SerialServoEnum.EVendorID.EVendor_Invalid:
                default:
                    break;
            }
            return szR;
        }
    }

}
