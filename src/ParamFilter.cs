/*
 * Decides which CNC parameters a settings page shows, working on an array of parameter specs that
 * must be sorted by number. The XML constructor reads the Subject named after the page and expands
 * each Section's number range into indexes into that array. It keeps those indexes in one flat
 * list or, for a "2D" Subject, in one row per Section. Every candidate number goes through
 * OpParamType, which hides numbers for axes, spindles, pitch-error axes or encoder functions the
 * machine lacks, plus a few numbers that depend on options. The title, range and lookup methods
 * then answer for each parameter using the same classification.
 */
using System;
using System.Collections.Generic;
using Calleno.OpenCNC;
using System.Xml;
using System.IO;
namespace Calleno.MMICommon
{
	class ParamFilter
	{
		/// <summary>
		/// OpAxesParamFilter loops up to this count rather than the array length, so it must stay
		/// equal to the 62 bases in m_nAxesFilterTable.
		/// </summary>
		private const int AXES_ParamGroupNumber = 62;
		/// <summary>
		/// Same pairing with the 30 bases of m_nSpdsFilterTable, used as the loop bound in
		/// OpSpdsParamFilter.
		/// </summary>
		private const int SPDS_ParamGroupNumber = 30;
        /// <summary>
        /// Width of each encoder-input group in m_nTwoIBitsMpgFilterTable: four consecutive numbers
        /// per base.
        /// </summary>
        private const int MPG_MaxTwoIBitsFunc = 4;
		/// <summary>
		/// The pitch-error compensation block holds this many axes of 200 numbers each, starting at
		/// 8001.
		/// </summary>
		private const int m_nPitchErrorSupportAxes = 10;
		/// <summary>
		/// Set from whether the requested Subject was found; stays true when the XML file is
		/// missing or parsing fails.
		/// </summary>
		public bool bParamGroupExist = true;
		/// <summary>
		/// Starting numbers of per-axis groups. Most groups span 18 numbers with one per axis; 121,
		/// 2401, 2441 and 2501 span 36 with two per axis.
		/// </summary>
		private int[] m_nAxesFilterTable = new int[]{	21,		// Group:Axes Ctrl
														41,		// Group:Axes Unit
														61,		// Group:Gantry
														81,		// Group:Emergency
														101,	// Group:Axes Capacity
														121,	// Group:Axes Software Limit
														161,	// Group:Spindles capacity, POS, Speed
														181,	// Group:Spindles VIA, ulBaudrate, Res
														201,	// Group:Behavior of Spindle Stop
														221,	// Group:Speed
														241,	// Group:Accleration / Deceleration
														261,	// Group:M/C Shape Error
														281,	// Group:M/C Shape Error
														301,	// Group:M/C Shape Error, Angularity
														321,	// Group:M/C Shape Error, Backlash
														341,	// Group:M/C Shape Error, Torque Compensation
														361,	// Group:M/C Shape Error, Load Inertia By External Workpiece
														381,	// Group:Backlash, Pitch Error Compensation
														421,	// Group:Spindles Control
														441,	// Group:Spindles Control, max motor speed
														461,	// Group:Spindles Control, gear ratio
														481,	// Group:Spindles Control, chope limit
														501,	// Group:Spindles Control
														521,	// Group:Spindles Control, position,  distribute, real time compensnation
														541,	// Group:Spindles Control, spindle2 position
														561,	// Group:Spindles Control, position
														581,	// Group:Spindles Control, angularity error
														601,	// Group:Spindles Control, backlash error 
														621,	// Group:Spindles Control, Load Inertia By External Workpiece
														641,	// Group:Spindles Control, Torque Compesnsation
														661,	// Group:Spindles Control, position error reference axes
														701,	// Group:STCP
														821,	// Group:Spindle Stop
														841,	// Group:RTCP
														861,	// Group:G255         
														881,	// Group:G255 
														901,	// Group:PL4~PL7 and MISC
														921,	// Group:Pitch Error Compensation
														941,	// Group:Pitch Error Compensation, spindle2 position
														961,	// Group:Pitch Error Compensation
														981,	// Group:Pitch Error Compensation, angularity 
														1001,	// Group:Pitch Error Compensation, backlash
														1021,	// Group:Pitch Error Compensation, TC
														1041,	// Group:Pitch Error Compensation 
														1221,	// Group:CycleTime
														1241,	// Group:CycleTime,SPLC
														1261,	// Group:LTFine-Tuning
														1301,	// Group:Reference Axes
														1321,	// Group:Reference Axes
														1341,	// Group:Reference Axes
														1361,	// Group:Reference Axes,tandem axis
														1381,	// Group:Software Limit Gain
														1401,	// Group:Software Limit Gain
														1421,	// Group:Safety Zone Setting
														1441,	// Group:Safety Zone Setting, high pass filter
														1461,	// Group:Ruler Scale Function
														2401,	// Group:Group:Optimal Speed Profile for High-Speed and High-Precision Cutting
														2441,	// Group:Group:Optimal Speed Profile for High-Speed and High-Precision Cutting, Axis 2nd ACC/DEC
														2501,	// Group:Group:Group:Optimal Speed Profile for HS_HP, nature frequency
														2801,	// Group:Group:Optimal Speed Profile for HS_HP, low frequency reduced diable
														2821,	// Group:Group:Optimal Speed Profile for HS_HP, Kv for high pass
														2841,	// Group:Group:Optimal Speed Profile for HS_HP, Suitable curve with 3rd Style Feedrate Planning
								};
		/// <summary>
		/// Starting numbers of per-spindle groups, each with eight spindle slots; 1681, 1901, 1921
		/// and 1941 use two numbers per spindle.
		/// </summary>
		private int[] m_nSpdsFilterTable = new int[]{	1621,
														1631,
														1641,
														1651,
														1661,
														1671,
														1681,
														1711,
														1721,
														1731,
														1741,
														1751,
														1761,
														1771,
														1781,
														1791,
														1801,
														1811,
														1821,
														1831,
														1841,
														1851,
														1861,
														1871,
														1881,
														1901,
														1921,
														1941,
														1971,
														1981,
													};
        private int[] m_nTwoIBitsMpgFilterTable = {	2024,	//Group:External Input Setting
													2034,
													2044,
													2054,
												  };

		/// <summary>
		/// Result of the axis, spindle and pitch-error range filters, which only keep or hide a
		/// number.
		/// </summary>
		private enum EOpAxesType{
			Normal	= 0,
			Disable	= 1
		}
		/// <summary>
		/// ParamInputLimit keeps the parameter visible but swaps its upper bound and its title
		/// lookup key.
		/// </summary>
		private enum EOpParamType{
			Normal	= 0,
			Disable	= 1,
			ParamInputLimit = 2
		}
		/// <summary>
		/// Read once per instance, so a later change in the axis count is not seen by the filters.
		/// </summary>
		private int m_nCncAxesNumber = Machine.CncEnabledAxes + Machine.CncLoaderAxes;
        private int m_nIOENCSupportFuncNum = Cnc.Firmware.IOENCSupportFuncNum;
		public string GroupName;
		private bool b2DArray;
        /// <summary>
        /// Rows of indexes into m_Ps, one row per Section, used when the Subject is stored as 2D.
        /// </summary>
        public List<List<int>> IndexArray2D = new List<List<int>>();
        /// <summary>
        /// Indexes into m_Ps in flat mode; isParamExist binary-searches this list, so it must be in
        /// ascending order.
        /// </summary>
        public List<int> IndexArray = new List<int>();

		/// <summary>
		/// In 2D mode this is the row count declared by the size attribute, not the number of
		/// parameters.
		/// </summary>
		public int Paramsize { 
			get {
				if (b2DArray) {
					return n2DSize;
				} else {
					return IndexArray.Count; 
				}
			}
		}
		private int n2DSize;
		private TParamSpec[] m_Ps;

		/// <summary>
		/// Shows every spec unfiltered: IndexArray becomes 0 to Length-1 and no classification is
		/// applied.
		/// </summary>
		public ParamFilter(TParamSpec[] inputPs)
		{
			try
			{
				m_Ps = inputPs;
				for (int i = 0; i < m_Ps.Length; i++)
				{
					IndexArray.Add(i);
				}
			}
			catch
			{
			}
		}
		/// <summary>
		/// If the file does not exist, returns with both lists empty, GroupName unset and
		/// bParamGroupExist still true.
		/// </summary>
		public ParamFilter(TParamSpec[] inputPs, string szXmlFile, string szSubjectName, bool bSort)
		{
			m_Ps = inputPs;
			if (!File.Exists(szXmlFile))
			{
				return;
			}
			XmlTextReader xml = CallenoDES.XmlReader(szXmlFile);
            // Must be set before parsing, because OpParamType checks GroupName for each candidate
            // number.
            GroupName = szSubjectName;
			try
			{
				// Read a Seen
				bool bEqual = false;
                int nStatechange = 0;
                int nFrom = 0;

                int nTo = 0;
                // Current row in 2D mode; it advances once per Section, even for a Section whose
                // numbers were all filtered out.
                int nZ2dIndex = 0;
                int nIndex = 0;
				while (xml.Read())
				{
					switch (xml.NodeType)
					{
						case XmlNodeType.Element:
							{
								// Get subject name
								if (xml.Name == "Subject")
								{
									// Reset on every Subject element; becomes true only for the
									// one whose name attribute matches szSubjectName.
									bEqual = false;
									while (xml.MoveToNextAttribute())
									{
										if ((xml.Name == "name") && (xml.Value == szSubjectName))
										{
											bEqual = true;
										}
										// Attributes are read in document order. storeType only
										// counts after the matching name, and size only after
										// storeType="2D" has been seen.
										if ((bEqual == true) && (xml.Name == "storeType") && (xml.Value == "2D"))
										{
											b2DArray = true;
										}
										else if ((b2DArray == true) && (xml.Name == "size"))
										{
											try
											{
												// Creates one empty row per declared Section; if
												// size cannot be parsed, the code drops back to flat
												// mode.
												nStatechange = Convert.ToInt32(xml.Value);
												for (int i = 0; i < nStatechange; i++)
												{
													IndexArray2D.Add(new List<int>());
												}
												n2DSize = nStatechange;
											}
											catch
											{
												b2DArray = false;
											}
										}
									}
									if (bEqual == false)
									{
										// A non-matching Subject is skipped whole, so its Sections
										// never add indexes.
										xml.Skip();
									}
								}
								if (xml.Name == "Section")
								{
									// Step between numbers, default 1. nFrom and nTo are not
									// reset, so a Section missing a bound reuses the previous
									// Section's value.
									int nfrom = 1;
									while (xml.MoveToNextAttribute())
									{
										if (xml.Name == "lowbound")
										{
											nFrom = Num.IntParse(xml.Value);
										}
										if (xml.Name == "upbound")
										{
											nTo = Num.IntParse(xml.Value);
										}
										if (xml.Name == "interval")
										{
											nfrom = Num.IntParse(xml.Value);
										}
									}
									// Example: lowbound 21, upbound 27 and interval 2 try 21, 23,
									// 25 and 27; each one found in m_Ps and not disabled is added.
									for (int i = nFrom; i <= nTo; i = i + nfrom)
									{
										TParamSpec Ps = new TParamSpec();
										Ps.No = i;
										// The null comparer uses TParamSpec's own comparison,
										// which needs m_Ps sorted by No; a negative result means
										// no spec has that number, and it is ignored.
										nIndex = Array.BinarySearch(m_Ps, 0, m_Ps.Length, Ps, null);
										if (nIndex >= 0)
										{
											// Disabled numbers are left out; Normal and
											// ParamInputLimit numbers are kept.
											if (OpParamType(i) == EOpParamType.Disable)
											{
											}
											else
											{
												if (b2DArray == true)
												{
													// Throws if more Sections appear than the declared
													// size, which sends control to the fallback below.
													IndexArray2D[nZ2dIndex].Add(nIndex);
												}
												else
												{
													IndexArray.Add(nIndex);
												}
											}
										}
									}
									nZ2dIndex++;
								}
								break;
							}
						case XmlNodeType.EndElement:
							{
								if (xml.Name == "Subject")
								{
									if (bSort)
									{
										// Only the flat list is sorted, once the requested Subject
										// has been fully read; 2D rows keep Section order.
										IndexArray.Sort();
									}
									xml.Close();
								}
								break;
							}
						default:
							{
								break;
							}
					}
				}
                bParamGroupExist = bEqual;

			}
			catch
			{
				// On any parse or lookup failure every spec is listed, appended after whatever
				// indexes were already collected.
				try
				{
					// Somethins's wrong
					for (int i = 0; i < m_Ps.Length; i++)
					{
						IndexArray.Add(i);
					}
					// Sort
					if (bSort)
					{
						IndexArray.Sort();
					}
					if (xml != null)
					{
						xml.Close();
					}
				}
				catch
				{
					return;
				}
			}
			finally
			{
				if (xml != null)
				{
					xml.Close();
				}
			}

		}

		/// <summary>
		/// Disabled numbers get an empty title; for the others the first non-empty resource lookup
		/// wins, and the spec's own Title is the final fallback.
		/// </summary>
		public string GetParamTitle(TParamSpec ParamData)
		{
			if (OpParamType(ParamData.No) == EOpParamType.Normal)
			{
				// default
                string szQuery = ("Param" + ParamData.No.ToString());
				// Work Center use.
                if (ParamData.No > 4000 &&
                        ParamData.No <= 5000)
				{
					// Task No. 3201 : Work Center WC_Drill Task Number
                    szQuery += "::" + Cnc.Param[3201].ToString();
				}
				// Numbers 4001 to 5000 carry a suffix from parameter 3201, so No 4010 with
				// Param[3201] equal to 2 looks up "Param4010::2"; an empty result falls back to
				// Title.
				string szReturn = ResMap.Lookup(szQuery);
				if (szReturn.Length > 0)
				{
					return szReturn;
				}
				return ParamData.Title;
			}
			else if (OpParamType(ParamData.No) == EOpParamType.ParamInputLimit)
			{
				// input limit
				string szReturn = ResMap.Lookup("ParamLimit" + ParamData.No.ToString());
				// For an input-limited number, a "ParamLimit" text takes precedence over the
				// normal "Param" text.
				if (szReturn.Length > 0)
				{
					return szReturn;
				}
				// default
				szReturn = ResMap.Lookup("Param" + ParamData.No.ToString());
				if (szReturn.Length > 0)
				{
					return szReturn;
				}
				return ParamData.Title;
			}
			return "";
		}
		/// <summary>
		/// Builds "lower~upper". For an input-limited number the upper part comes from
		/// OpParamRangeChange, so 3219 with LBound 0 shows "0~4"; disabled numbers show "0 ~ 0".
		/// </summary>
		public string GetParamRange(TParamSpec ParamData)
		{
			if (OpParamType(ParamData.No) == EOpParamType.Normal)
			{
				return ParamData.LBound.ToString() + "~" + ParamData.UBound.ToString();
			}
			else if (OpParamType(ParamData.No) == EOpParamType.ParamInputLimit)
			{
				return ParamData.LBound.ToString() + "~" + OpParamRangeChange(ParamData.No);
			}
			return "0 ~ 0";
		}
        /// <summary>
        /// Overload that only reports presence and discards the position.
        /// </summary>
        public bool isParamExist(int nParamNo)
        {
            int nRow = -1;
            int nCol = -1;
            return isParamExist(nParamNo, ref nRow, ref nCol);
        }
        /// <summary>
        /// Finds the spec's index in m_Ps, then searches the kept indexes for it. In 2D mode nRow
        /// is the Section row and nCol the position in that row. In flat mode nRow is the position
        /// in IndexArray and nCol keeps its passed value. Both binary searches need ascending
        /// lists.
        /// </summary>
        public bool isParamExist(int nParamNo, ref int nRow, ref int nCol)
        {
            int nResult = -1;
            int nIndex = 0;
            TParamSpec Ps = new TParamSpec();

            Ps.No = nParamNo;
            nIndex = Array.BinarySearch<TParamSpec>(m_Ps, 0, m_Ps.Length, Ps, null);

            if (nIndex >= 0)
            {
                if (b2DArray)
                {
                    for (int i = 0; i < IndexArray2D.Count; ++i)
                    {
                        nResult = IndexArray2D[i].BinarySearch(
                            0, IndexArray2D[i].Count, nIndex, null);

                        if (nResult >= 0)
                        {
                            nRow = i;
                            nCol = nResult;
                            return true;
                        }
                    }
                }
                else
                {
                    nResult = IndexArray.BinarySearch(0, IndexArray.Count, nIndex, null);

                    if (nResult >= 0)
                    {
                        nRow = nResult;
                        return true;
                    }
                }
            }
            return false;
        }
		/// <summary>
		/// Scans the group bases in order and stops at the first window that holds nNo; i keeps
		/// that group for the check below.
		/// </summary>
		private EOpAxesType OpAxesParamFilter(long nNo)
		{
			int i;
			bool bRangeInParamList = false;
			for (i = 0; i < AXES_ParamGroupNumber; i++)
			{
				// Wide groups are tested against 36 numbers first; their first 18 numbers would
				// also be caught by the general test.
				if (m_nAxesFilterTable[i] == 121 ||
					m_nAxesFilterTable[i] == 2401 || m_nAxesFilterTable[i] == 2441 || m_nAxesFilterTable[i] == 2501)
				{
					if ((nNo >= m_nAxesFilterTable[i]) && (nNo < m_nAxesFilterTable[i] + 36))
					{
						bRangeInParamList = true;
						break;
					}
				}
				if ((nNo >= m_nAxesFilterTable[i]) && (nNo < (m_nAxesFilterTable[i] + 18)))
				{
					bRangeInParamList = true;
					break;
				}
			}
			if (bRangeInParamList)
			{
				// is in range
				if(m_nAxesFilterTable[i] == 121 
                    || m_nAxesFilterTable[i] == 2401 || m_nAxesFilterTable[i] == 2441 || m_nAxesFilterTable[i] == 2501 )
				{
					// Example with 5 axes: group 121 keeps 121 to 130 and hides 131 to 156, while
					// group 21 keeps 21 to 25 and hides 26 to 38.
					if ((nNo >= m_nAxesFilterTable[i]) && (nNo < m_nAxesFilterTable[i] + m_nCncAxesNumber * 2))
					{
						return EOpAxesType.Normal;
					}
					else
					{
                        return EOpAxesType.Disable;
					}
				}
				else
				{
					if ((nNo >= m_nAxesFilterTable[i]) && (nNo < (m_nAxesFilterTable[i] + m_nCncAxesNumber)))
					{
						return EOpAxesType.Normal;
					}
					else
					{
						return EOpAxesType.Disable;
					}
				}
			}
			// Numbers outside every group window are not axis parameters and stay visible.
			return EOpAxesType.Normal;
		}
		/// <summary>
		/// Hides the slots of spindles beyond Machine.CncEnabledSpds, reading that count on each
		/// call.
		/// </summary>
		private EOpAxesType OpSpdsParamFilter(long nNo)
		{
			int nBase = 0;
			for (int i = 0; i < SPDS_ParamGroupNumber; i++)
			{
				nBase = m_nSpdsFilterTable[i];
				int nMultiplier = 1;
				switch (nBase)
				{
                    case 1681:
                    case 1901:
                    case 1921:
                    case 1941:
						nMultiplier = 2;
						break;
					default:
						break;
				}
				// Disconnect: base + (enable * multiplier)
				// Maximum   : base + (8 * multiplier)
				int nAddOne = nBase + (Machine.CncEnabledSpds * nMultiplier);
				int nToILevel = nBase + (8 * nMultiplier);
				// Example with 3 spindles: base 1621 hides 1624 to 1628, and base 1681 hides 1687
				// to 1696. With 8 or more spindles the window is empty and nothing is hidden.
				if ((nNo >= nAddOne) && (nNo < nToILevel))
				{
					return EOpAxesType.Disable;
				}
			}
			return EOpAxesType.Normal;
		}
		/// <summary>
		/// Numbers 8001 to 10000 hold 200 per axis for up to 10 axes. Axes beyond the machine's
		/// count, capped at 10, are hidden: with 4 axes, 8001 to 8800 stay and 8801 to 10000 are
		/// hidden.
		/// </summary>
		private EOpAxesType PitchErrorParamFilter(long nNo)
		{
			int nBase = 8001;
			int CompStep = 200;
			int nNeedAxes;
			bool bRangeInParamList = false;
			if (m_nCncAxesNumber > m_nPitchErrorSupportAxes)
			{
				nNeedAxes = m_nPitchErrorSupportAxes;
			}
			else
			{
				nNeedAxes = m_nCncAxesNumber;
			}
			if ((nNo >= nBase) && (nNo < (nBase + m_nPitchErrorSupportAxes * CompStep)))
			{
				bRangeInParamList = true;
			}
			if (bRangeInParamList)
			{
				// is in range
				if ((nNo >= (nBase)) && (nNo < (nBase + (nNeedAxes) * CompStep)))
				{
					return EOpAxesType.Normal;
				}
				else
				{
					return EOpAxesType.Disable;
				}
			}
			return EOpAxesType.Normal;
		}
        /// <summary>
        /// Each base owns four numbers, one per encoder function, and those at or beyond
        /// m_nIOENCSupportFuncNum are hidden; with 2 supported, 2026 and 2027 are hidden. Numbers
        /// 2067 to 2074 use two per function, so with 2 supported, 2071 to 2074 are hidden.
        /// </summary>
        private EOpParamType TwoIBitsMpgParamFilter(long nNo)
        {
            int nTableSize = m_nTwoIBitsMpgFilterTable.Length;
            for (int i = 0; i < nTableSize; ++i )
            {
                if ((nNo >= m_nTwoIBitsMpgFilterTable[i] ) &&
                    (nNo <  m_nTwoIBitsMpgFilterTable[i] + MPG_MaxTwoIBitsFunc))
                {
                    if (nNo >= m_nTwoIBitsMpgFilterTable[i] + m_nIOENCSupportFuncNum)
                        return EOpParamType.Disable;
                }
            }

            if((nNo >= 2067) &&
                (nNo < 2075) &&
                (nNo >= (2067 + m_nIOENCSupportFuncNum * 2)))
            {
                return EOpParamType.Disable;
            }
            return EOpParamType.Normal;
        }

		/// <summary>
		/// Pages named SPLCA or RotPos skip all filtering. Otherwise the range filters run first
		/// and any Disable wins. Then 407, 3051 to 3053, 3599, 3808 and 4008 depend on machine or
		/// option-protect checks, 3219 is input-limited, and every other number is Normal.
		/// </summary>
		private EOpParamType OpParamType(long nNo)
		{
            if (GroupName == "SPLCA" || GroupName == "RotPos")
                return EOpParamType.Normal;

            if (OpAxesParamFilter(nNo) == EOpAxesType.Disable)
                return EOpParamType.Disable;

            if (OpSpdsParamFilter(nNo) == EOpAxesType.Disable)
                return EOpParamType.Disable;

            if (PitchErrorParamFilter(nNo) == EOpAxesType.Disable)
                return EOpParamType.Disable;

            if (TwoIBitsMpgParamFilter(nNo) == EOpParamType.Disable)
                return EOpParamType.Disable;
			// program number is different Group:Program
			if (nNo == 407)
			{
				// falsh limit
                if (Cnc.OptionProtect.isFunctionEnabled(38) == 1 ||
                    Machine.isOptionCanUse(31))
				{
					return EOpParamType.Normal;
				}
				else
				{
					return EOpParamType.Disable;
				}
			}
            // only input 4
            if (nNo == 3219)
            {
                return EOpParamType.ParamInputLimit;
            }
            // STCP
            if (nNo >= 3051 && nNo <= 3053)
            {
                if (Machine.isEnableSTCP)
                {
                    return EOpParamType.Normal;
                }
                else
                {
                    return EOpParamType.Disable;
                }
            }
            // 3D Geo Error Compensation
            if (nNo == 3599)
            {
                if (Cnc.OptionProtect.isFunctionEnabled(15) == 1)
                {
                    return EOpParamType.Normal;
                }
                else
                {
                    return EOpParamType.Disable;
                }
            }
            // read back spindle position
            if (nNo == 3808)
            {
                if (Cnc.OptionProtect.isFunctionEnabled(39) == 1)
                {
                    return EOpParamType.Normal;
                }
                else
                {
                    return EOpParamType.Disable;
                }
            }
            // Feedrate for Open2
            if (nNo == 4008)
            {
                if (Cnc.OptionProtect.isFunctionEnabled(8) == 1)
                {
                    return EOpParamType.Normal;
                }
                else
                {
                    return EOpParamType.Disable;
                }
            }
			return EOpParamType.Normal;
		}
		/// <summary>
		///  Inputlimit or enum
		/// </summary>
		/// <param name="nNo"></param>
		/// <returns></returns>
		private string OpParamRangeChange(long nNo)
		{
			// Upper-bound text for input-limited numbers: only 3219 has one (4), and every other
			// number gets 0.
			string szReturn = "0";
			// only input 4
			if (nNo == 3219)
			{
				szReturn = "4";
			}
			return szReturn;
		}
	}
}
