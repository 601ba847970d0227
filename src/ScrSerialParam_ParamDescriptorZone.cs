/*
 * Holds a grid of parameter descriptors for one parameter type and keeps their captions in step
 * with the machine's display language. ParamDescriptorZone creates every cell of its column-by-row
 * array up front with the same type. Callers fill each cell through LoadParamInfo before reading
 * Value, Description, Range or Status. A descriptor reads and writes its live value through a
 * kernel or servo interface chosen by its type. When the language changes, the zone has every
 * descriptor look up its caption key again and rebuilds the column titles for SPLCA and ROT grids.
 */
using System;
using ParamEnum = Calleno.MMICommon.ParamEnum;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Indexed as [column, row]. Cells are assigned only in the constructor, so a descriptor
    /// returned by the indexer stays the same object across language changes.
    /// </summary>
    class ParamDescriptorZone
    {
        private int m_nColSize;
        private int m_nRowSize;
        /// <summary>
        /// Language in effect when the captions were last built. It is compared on each change
        /// event, so a notification that leaves the language unchanged does no work.
        /// </summary>
        private int m_nLanguage;
        private ParamEnum.EParamType m_EParamType;
        private ParamDescriptor[,] m_ParamDescriptor;
        /// <summary>
        /// One title per column. SetColumnTitle fills it, and a language change overwrites it only
        /// for SPLCA and ROT zones.
        /// </summary>
        private string[] m_ParamColTitle;

        /// <summary>
        /// Sizes are taken as given. A zero count gives an empty grid with no titles, and a
        /// negative one makes the array allocation throw.
        /// </summary>
        public ParamDescriptorZone(ParamEnum.EParamType ParamType, int nColSize, int nRowSize)
        {
            m_nColSize = nColSize;
            m_nRowSize = nRowSize;
            m_EParamType = ParamType;
            m_ParamDescriptor = new ParamDescriptor[nColSize, nRowSize];
            m_ParamColTitle = new string[nColSize];


            for (int i = 0; i < m_nColSize; i++)
            {
                for (int j = 0; j < m_nRowSize; j++)
                {
                    // Every cell gets its own descriptor of the zone's type, so the indexer never
                    // returns null, even for cells that were never loaded.
                    m_ParamDescriptor[i, j] = new ParamDescriptor(m_EParamType);
                }
            }
            // Cached before subscribing so the first change event can tell whether the language
            // really differs.
            m_nLanguage = Machine.Param.Language;
            // This class never removes the subscription, so the event keeps a reference to the
            // zone and keeps calling it.
            Machine.Param.DoLanguageChange += new Machine.Param.LanguageChange(Param_DoLanguageChange);
        }

        /// <summary>
        /// A column or row out of range throws IndexOutOfRangeException from the array access.
        /// </summary>
        public ParamDescriptor this[int nCol, int nRow]
        {
            get
            {
                return m_ParamDescriptor[nCol, nRow];
            }
        }

        public int RowSize
        {
            get { return m_nRowSize; }
        }

        public int ColSize
        {
            get { return m_nColSize; }
        }
        /// <summary>
        /// nIndex is a column index and must be below ColSize. For SPLCA or ROT zones, titles set
        /// here are replaced at the next language change.
        /// </summary>
        public void SetColumnTitle(int nIndex, string szTitle)
        {
            m_ParamColTitle[nIndex] = szTitle;
        }

        public string GetColumnTitle(int nCol)
        {
            return m_ParamColTitle[nCol];
        }
        #region Private Method

        /// <summary>
        /// Runs on Machine.Param's language-change event.
        /// </summary>
        void Param_DoLanguageChange()
        {
            if (m_nLanguage == Machine.Param.Language)
            {
                return;
            }
            else
            {
                // Descriptions are reloaded before titles. Each descriptor looks up again the
                // resource key it stored when it was loaded.
                for (int i = 0; i < m_nColSize; i++)
                {
                    for (int j = 0; j < m_nRowSize; j++)
                    {
                        m_ParamDescriptor[i, j].ReloadDescription();
                    }
                }

                // Titles are rebuilt only for SPLCA and ROT zones. For other types no case
                // matches, and titles from SetColumnTitle stay in the old language.
                for (int i = 0; i < m_nColSize; i++)
                {
                    switch (m_EParamType)
                    {
                        case ParamEnum.EParamType.SPLCA:
                            {
                                // Column numbers are 1-based: index 0 gives the "No" text, then
                                // "1", then the "Axis" text.
                                string axisColName = ResMap.Lookup("Browser::SPLCAParam::AxisTitle::No") + (i + 1).ToString() + ResMap.Lookup("Browser::SPLCAParam::AxisTitle::Axis");
                                m_ParamColTitle[i] = axisColName;
                            }
                            break;
                        case ParamEnum.EParamType.ROT:
                            {
                                // The key ends in the 1-based column number; for example index 2
                                // looks up "Browser::RotParam::AxisTitle::3".
                                m_ParamColTitle[i] = ResMap.Lookup("Browser::RotParam::AxisTitle::" + (i + 1));
                            }
                            break;
                    }
                }
                // Updated last, after every cell and title has been refreshed.
                m_nLanguage = Machine.Param.Language;
            }
        }
        #endregion
    }

    /// <summary>
    /// Describes one parameter cell: its number as text, caption, range, access property and size,
    /// plus the identifiers needed to reach it on the controller. The fields keep their constructor
    /// defaults until LoadParamInfo fills them.
    /// </summary>
    class ParamDescriptor
    {
        string m_szParamNo;
        string m_szParamDescription;
        string m_szParamXMLDescription;
        string m_szParamRange;
        /// <summary>
        /// Last value read or loaded. GetParamValue returns it as it is for types its switch does
        /// not handle.
        /// </summary>
        Object m_nParamValue;

        /// <summary>
        /// Defaults to 2. Only the serial types replace it, taking the schema's nSize.
        /// </summary>
        int m_nParamSize;
        ParamEnum.EParamType m_EParamType;
        ParamEnum.EParamProperty m_EParamProperty;
        /// <summary>
        /// Info object passed to LoadParamInfo, kept after loading.
        /// </summary>
        Object m_ParamInfoObject;

        int m_nAxisGroupID;
        /// <summary>
        /// Axis index for the SPLCA, serial and velocity-glitch types. It stays 0 for CNC, ROT and
        /// ROT_POS.
        /// </summary>
        int m_nAxisID;
        /// <summary>
        /// Numeric parameter number used by the serial and velocity-glitch paths. The CNC, SPLCA,
        /// ROT and ROT_POS paths parse m_szParamNo again on each access instead.
        /// </summary>
        int m_nParamNo;
        /// <summary>
        /// Set only for the three serial types and null for all others, whose paths never use it.
        /// </summary>
        IServoInfo m_ServoInfo;

        /// <summary>
        /// Starts as a writable, size-2 descriptor with empty text and value 0. The servo interface
        /// is fetched here because it depends only on the type.
        /// </summary>
        public ParamDescriptor(ParamEnum.EParamType ParamType)
        {
            m_szParamNo = "";
            m_szParamDescription = "";
            m_szParamXMLDescription = "";
            m_szParamRange = "";
            m_nParamValue = 0;
            m_EParamType = ParamType;
            m_nAxisGroupID = 0;
            m_EParamProperty = ParamEnum.EParamProperty.Writable;
            m_nAxisID = 0;
            m_nParamNo = 0;
            m_nParamSize = 2;
            switch (ParamType)
            {
                case ParamEnum.EParamType.SerialParam:
                    m_ServoInfo = Machine.SerialServo.GetServoInfo(SerialServoEnum.AxisType.NorAxis);
                    break;
                case ParamEnum.EParamType.SerialParam_SPLCA:
                    m_ServoInfo = Machine.SerialServo.GetServoInfo(SerialServoEnum.AxisType.SPLCA_Axis);
                    break;
                case ParamEnum.EParamType.SerialParam_ROT:
                    m_ServoInfo = Machine.SerialServo.GetServoInfo(SerialServoEnum.AxisType.ROT_Axis);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Each get queries the controller again and each set writes through at once. The set
        /// discards the flag SetParamValue returns.
        /// </summary>
        public Object Value
        {
            get { return GetParamValue(); }
            set { SetParamValue(value); }
        }

        public String Description { get { return m_szParamDescription; } }
        public String Range { get { return m_szParamRange; } }
        public String Title { get { return m_szParamNo; } }
        public ParamEnum.EParamProperty Property { get { return m_EParamProperty; } }
        /// <summary>
        /// Serial types ask the servo interface; every other type reports 0.
        /// </summary>
        public int Status { get { return GetParamStatus(); } }
        public int Size { get { return m_nParamSize; } }
        #region Public Method

        /// <summary>
        /// Uses unique ID 0, which becomes axis or group 0 for the types that store it.
        /// </summary>
        public bool LoadParamInfo(string szPNo, Object ParamInfo)
        {
            return LoadParamInfo(szPNo, ParamInfo, 0);
        }

        /// <summary>
        /// nUniqueID is stored as the axis ID or the axis group ID, depending on type. The number
        /// text is saved before the try, so a failed load still changes Title. Any exception, such
        /// as ParamInfo failing the type cast, is swallowed and reported as false.
        /// </summary>
        public bool LoadParamInfo(string szPNo, Object ParamInfo, int nUniqueID)
        {
            m_szParamNo = szPNo;
            try
            {
                GetParamInfo(ParamInfo, nUniqueID);
                return true;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Looks up the caption again from the stored resource key. ROT_POS and EPT_AXIS_VEL_GLITCH
        /// are not in the list, so their descriptions stay as they were loaded.
        /// </summary>
        public void ReloadDescription()
        {
            switch (m_EParamType)
            {
                case ParamEnum.EParamType.SerialParam:
                case ParamEnum.EParamType.SerialParam_SPLCA:
                case ParamEnum.EParamType.SerialParam_ROT:
                case ParamEnum.EParamType.CNC:
                case ParamEnum.EParamType.SPLCA:
                case ParamEnum.EParamType.ROT:
                    {
                        m_szParamDescription = ResMap.Lookup(m_szParamXMLDescription);
                    }
                    break;
            }
        }
        #endregion


        #region Private Method
        /// <summary>
        /// Kernel-backed types unbox val with (int), so val must be a boxed int or the cast throws
        /// InvalidCastException. Serial types pass val through unchanged. Types outside the switch
        /// are ignored, and every path returns true.
        /// </summary>
        private bool SetParamValue(Object val)
        {
            bool bSuccess = true;
            switch (m_EParamType)
            {
                case ParamEnum.EParamType.CNC:
                    // The parameter number is parsed again from the title text on every write.
                    Cnc.Param[Num.FastIntParse(m_szParamNo)] = (int)val;
                    break;
                case ParamEnum.EParamType.SPLCA:
                    Calleno.KrnlAPI.SerialPLCAxis.API.Param[m_nAxisID, Num.FastIntParse(m_szParamNo)] = (int)val;
                    break;
                case ParamEnum.EParamType.ROT:
                    Calleno.KrnlAPI.Rot.API.Param[Num.FastIntParse(m_szParamNo)] = (int)val;
                    break;
                case ParamEnum.EParamType.ROT_POS:
                    Calleno.KrnlAPI.Rot.API.PosParam[Num.FastIntParse(m_szParamNo)] = (int)val;
                    break;
                case ParamEnum.EParamType.SerialParam:
                case ParamEnum.EParamType.SerialParam_SPLCA:
                case ParamEnum.EParamType.SerialParam_ROT:
                    m_ServoInfo.ParamPutValue(m_nAxisID, m_nParamNo, val);
                    break;
                case ParamEnum.EParamType.EPT_AXIS_VEL_GLITCH:
                    // The general-parameter API takes a tagged variant, so the int is wrapped with
                    // an Int type tag.
                    BridgeAPIStruct.TOcVariant var = new BridgeAPIStruct.TOcVariant();
                    var.nValType = EOcVariantType.OCVT_Int;
                    var.nIntVal = (int)val;
                    Cnc.GeneralParam.PutValue((int)BridgeAPIStruct.EChParamGroupID.EPT_AXIS_VEL_GLITCH_GROUP, m_nAxisID, m_nParamNo, var);
                    break;
            }
            return bSuccess;
        }

        private int GetParamStatus()
        {
            int nParamStatus = 0;

            switch (m_EParamType)
            {
                case ParamEnum.EParamType.SerialParam_ROT:
                case ParamEnum.EParamType.SerialParam_SPLCA:
                case ParamEnum.EParamType.SerialParam:
                    nParamStatus = m_ServoInfo.ParamGetStatus(m_nAxisID, m_nParamNo);
                    break;
            }

            return nParamStatus;
        }
        /// <summary>
        /// The result is written to m_nParamValue and returned. For a type outside the switch, the
        /// value from loading or the constructor's 0 comes back.
        /// </summary>
        private Object GetParamValue()
        {
            switch (m_EParamType)
            {
                case ParamEnum.EParamType.CNC:
                    m_nParamValue = Cnc.Param[Num.FastIntParse(m_szParamNo)];
                    break;
                case ParamEnum.EParamType.SPLCA:
                    m_nParamValue = Calleno.KrnlAPI.SerialPLCAxis.API.Param[m_nAxisID, Num.FastIntParse(m_szParamNo)];
                    break;
                case ParamEnum.EParamType.ROT:
                    m_nParamValue = Calleno.KrnlAPI.Rot.API.Param[Num.FastIntParse(m_szParamNo)];
                    break;
                case ParamEnum.EParamType.ROT_POS:
                    m_nParamValue = Calleno.KrnlAPI.Rot.API.PosParam[Num.FastIntParse(m_szParamNo)];
                    break;
                case ParamEnum.EParamType.SerialParam:
                case ParamEnum.EParamType.SerialParam_SPLCA:
                case ParamEnum.EParamType.SerialParam_ROT:
                    // Passed by ref so the servo interface writes the value straight into the
                    // cached field.
                    m_ServoInfo.ParamGetValue(m_nAxisID, m_nParamNo, ref m_nParamValue);
                    break;
                case ParamEnum.EParamType.EPT_AXIS_VEL_GLITCH:
                    BridgeAPIStruct.TOcVariant var = Cnc.GeneralParam.GetValue((int)BridgeAPIStruct.EChParamGroupID.EPT_AXIS_VEL_GLITCH_GROUP, m_nAxisID, m_nParamNo);
                    m_nParamValue = Convert.ToInt32(var.nIntVal);
                    break;
            }
            return m_nParamValue;
        }

        /// <summary>
        /// Fills the descriptor from an info object whose expected type depends on the parameter
        /// type: TParamSpec for CNC, SPLCA, ROT and ROT_POS, SerialParamSchemaList for the serial
        /// types, and TParamInfo for the velocity-glitch type. A wrong type throws on the cast,
        /// which LoadParamInfo turns into false. Fields are assigned in order, so a failure
        /// part-way leaves the earlier fields updated.
        /// </summary>
        private void GetParamInfo(Object ParamInfoObject, int nUniqueID)
        {
            switch (m_EParamType)
            {
                case ParamEnum.EParamType.CNC:
                    {
                        m_ParamInfoObject = ParamInfoObject;
                        m_nAxisGroupID = nUniqueID;
                        TParamSpec info = (TParamSpec)ParamInfoObject;
                        // Also sets m_szParamXMLDescription, which ReloadDescription uses later.
                        m_szParamDescription = GetParamDescription(info.No);
                        // Range text is "lower~upper"; for example bounds 0 and 100 give "0~100".
                        m_szParamRange = info.LBound.ToString() + "~" + info.UBound.ToString();
                        m_nParamValue = Cnc.Param[Num.FastIntParse(m_szParamNo)];
                     
                    }
                    break;

                case ParamEnum.EParamType.SPLCA:
                    {
                        m_ParamInfoObject = ParamInfoObject;
                        // SPLCA stores the ID as an axis; ROT, ROT_POS and CNC store it as an axis
                        // group.
                        m_nAxisID = nUniqueID;
                        TParamSpec info = (TParamSpec)ParamInfoObject;
                        m_szParamXMLDescription = "Browser::SPLCAParam::Caption::" + info.No.ToString();
                        m_szParamDescription = ResMap.Lookup(m_szParamXMLDescription);
                        m_szParamRange = info.LBound.ToString() + "~" + info.UBound.ToString();
                        m_nParamValue = Calleno.KrnlAPI.SerialPLCAxis.API.Param[m_nAxisID, Num.FastIntParse(m_szParamNo)];
                    }
                    break;

                case ParamEnum.EParamType.ROT:
                    {
                        m_ParamInfoObject = ParamInfoObject;
                        m_nAxisGroupID = nUniqueID;
                        TParamSpec info = (TParamSpec)ParamInfoObject;
                        m_szParamXMLDescription = "Browser::RotParam::Caption::" + info.No.ToString();
                        m_szParamDescription = ResMap.Lookup(m_szParamXMLDescription);
                        m_szParamRange = info.LBound.ToString() + "~" + info.UBound.ToString();
                        m_nParamValue = Calleno.KrnlAPI.Rot.API.Param[Num.FastIntParse(m_szParamNo)];
                    }
                    break;

                case ParamEnum.EParamType.ROT_POS:
                    {
                        m_ParamInfoObject = ParamInfoObject;
                        m_nAxisGroupID = nUniqueID;
                        TParamSpec info = (TParamSpec)ParamInfoObject;
                        m_szParamXMLDescription = "Browser::RotParam::rotpos::" + info.No.ToString();
                        m_szParamDescription = ResMap.Lookup(m_szParamXMLDescription);
                        m_szParamRange = info.LBound.ToString() + "~" + info.UBound.ToString();
                        m_nParamValue = Calleno.KrnlAPI.Rot.API.PosParam[Num.FastIntParse(m_szParamNo)];
                    }
                    break;
                case ParamEnum.EParamType.SerialParam:
                case ParamEnum.EParamType.SerialParam_SPLCA:
                case ParamEnum.EParamType.SerialParam_ROT:
                    {
                        m_ParamInfoObject = ParamInfoObject;
                        m_nAxisID = nUniqueID;
                        SerialParamSchemaList sparamSchmaList = (SerialParamSchemaList)ParamInfoObject;
                        // The schema is looked up by the parameter number text. The numeric number
                        // used for later reads and writes comes from the schema, not from parsing
                        // that text.
                        SerialParamDef.SerialParamSchema paramSchema = sparamSchmaList.GetParamSchema(m_szParamNo);

                        m_szParamXMLDescription = paramSchema.szXMLDescription;
                        m_szParamDescription = paramSchema.szDescription;
                        m_szParamRange = paramSchema.szRange;
                        m_EParamProperty = GetParamProperty(paramSchema.szPermission);
                        m_nParamNo = paramSchema.nParamNo;

                        m_nParamSize = paramSchema.nSize;
                    }
                    break;
                case ParamEnum.EParamType.EPT_AXIS_VEL_GLITCH:
                    {
                        m_nAxisID = nUniqueID;
                        // Here the numeric number is parsed from the title text, unlike the serial
                        // case.
                        m_nParamNo = Num.FastIntParse(m_szParamNo);
                        
                        m_ParamInfoObject = ParamInfoObject;
                        TParamInfo info = (TParamInfo)ParamInfoObject;

                        // Only the first name key is used.
                        m_szParamDescription = Cnc.GeneralParam.GetStringByKey(info.pParamNameKeys[0], "EPT_AXIS_VEL_GLITCH_ParamName");
                        // The range is built from the integer members of the spec's min and max
                        // variants.
                        m_szParamRange = info.ParamValueSpec.Min.nIntVal.ToString() + "~" + info.ParamValueSpec.Max.nIntVal.ToString();
                    }
                    break;
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive. Any other text, including null, falls back to
        /// Writable.
        /// </summary>
        private ParamEnum.EParamProperty GetParamProperty(string szProperty)
        {
            ParamEnum.EParamProperty property = ParamEnum.EParamProperty.Writable;
            switch (szProperty)
            {
                case "Read Only":
                    property = ParamEnum.EParamProperty.ReadOnly;
                    break;

                case "Writable":
                    property = ParamEnum.EParamProperty.Writable;
                    break;

                case "None Visible":
                    property = ParamEnum.EParamProperty.NoneVisible;
                    break;
            }

            return property;
        }


        /// <summary>
        /// Only CNC parameters get a caption here. Numbers are grouped in blocks of 20 and the key
        /// names the block's first number: 45 gives ((45-1)/20)*20+1 = 41, key "Param41"; 20 gives
        /// 1 and 21 gives 21. Other types return an empty string and leave the key unchanged.
        /// </summary>
        private string GetParamDescription(int nNo)
        {
            string szDescription;
            switch (m_EParamType)
            {
                case ParamEnum.EParamType.CNC:
                    {
                        int nParamStart = ((nNo - 1) / 20) * 20 + 1;
                        m_szParamXMLDescription = "Param" + nParamStart.ToString();
                        szDescription = ResMap.Lookup(m_szParamXMLDescription);
                    }
                    break;

                default:
                    {
                        szDescription = "";
                    }
                    break;

            }
            return szDescription;
        }
        #endregion
    }
}
