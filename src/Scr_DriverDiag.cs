/*
 * Shows live diagnostic values for up to three serial servo drives side by side on a browser page,
 * 13 rows at a time, in either a common-only view or a full view. On_Init loads the page, collects
 * the axes whose vendor matches, and fills each of the three axis selectors with an N/A entry plus
 * those axes. Picking an axis replaces that column's data source. A 100 ms timer that runs only
 * while the screen is shown redraws the value columns. Row numbers and titles come from the first
 * non-null column and are redrawn only on a page change, a mode switch or a language change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
	using MMICommon;
	using Calleno.OpenCNC;

	internal class Scr_DriverDiag : ScreenBase
	{
		/// <summary>
		/// Page p shows data rows p*13+1 through p*13+13, so page 1 shows rows 14 to 26.
		/// </summary>
		private const int ROWS_PER_PAGE = 13;
		/// <summary>
		/// Column count, matching the suffixes 1 to 3 used for the selectors and grid cells on the
		/// page.
		/// </summary>
		private const int DRIVER_NUM_PERPAGE = 3;
		/// <summary>
		/// Filled once in On_Init with the axes whose vendor matches. When it is empty, each
		/// selector offers only N/A and the grid is blanked.
		/// </summary>
		private List<Machine.SerialServo.AxisInfo> m_CallenoServoAxisList = new List<Machine.SerialServo.AxisInfo>();
		/// <summary>
		/// Selected axis ID per column, with 0 meaning N/A. Reapplied to every column on each show.
		/// </summary>
		private int[] m_nDriverSelection = new int[DRIVER_NUM_PERPAGE];
		private OCBrowser m_ocbDriverDiag;
		private System.Windows.Forms.Timer m_tmr100ms;
		private IServoInfo m_AxisServoInfo;
		/// <summary>
		/// Data source per column; null means the column is blank. Disposed on hide and whenever a
		/// column is replaced.
		/// </summary>
		private DriverDataInfo[] m_DriverInfos = new DriverDataInfo[DRIVER_NUM_PERPAGE];
		/// <summary>
		/// When true, only specs with nCommon equal to 1 are listed.
		/// </summary>
		private bool m_isCommonPage;
		/// <summary>
		/// Set once On_Init finishes; value-change events raised earlier, such as those from the
		/// selector values written during setup, are ignored.
		/// </summary>
		private bool m_isInitDone;
		/// <summary>
		/// Zero-based page shared by all three columns and the row labels.
		/// </summary>
		private int m_nCurrentPage;
		private int m_nTotalPage;

		public Scr_DriverDiag()
		{
			CreateScreen();
			this.InitFenuActionDic();
		}

		protected override void On_Init()
		{
			m_ocbDriverDiag = new OCBrowser();
			m_tmr100ms = new System.Windows.Forms.Timer();
			AddBrowserControlIntoScreen(m_ocbDriverDiag);
			m_ocbDriverDiag.ScreenStretchType = (int)MMIConfig.ScreenStretchType;

			((System.Windows.Forms.Control)m_ocbDriverDiag).Location = new Point(0, 0);
			((System.Windows.Forms.Control)m_ocbDriverDiag).Size = new Size(this.Width, this.Height);
			((Calleno.OpenCNC.Forms.Control)m_ocbDriverDiag).BorderStyle = System.Windows.Forms.BorderStyle.None;
			m_ocbDriverDiag.OnValueChanged += new OCBrowser.BrowserEventHandler(m_ocbDriverDiag_OnValueChanged);

			m_tmr100ms.Interval = 100;
			m_tmr100ms.Enabled = false;
			m_tmr100ms.Tick += new EventHandler(tmr_100ms_Tick);
			Machine.Param.DoLanguageChange += new Machine.Param.LanguageChange(Param_DoLanguageChange);
			
			m_ocbDriverDiag.LoadPage(Paths.Res.RePath(@"Screen\DriverDiag\Brw_DriverDiag_Main.xml"), true);

			CheckCallenoSvoAxis();
			FillAxisListInputItem();
			m_isInitDone = true;
		}

		protected override void On_Show()
		{
			m_ocbDriverDiag.RegisterPageUpdateInfo();
			m_ocbDriverDiag.RefreshEnabled = true;
			for (int i = 0; i<DRIVER_NUM_PERPAGE; i++)
			{
				UpdateDriverInfos(i, m_nDriverSelection[i]);
			}
			m_tmr100ms.Enabled = true;
		}

		/// <summary>
		/// Refresh and the timer are stopped before the data sources are disposed, so no tick reads
		/// a disposed object.
		/// </summary>
		protected override void On_Hide(object sender, ActionEventArgs e)
		{
			m_ocbDriverDiag.UnRegisterPageUpdateInfo();
			m_ocbDriverDiag.RefreshEnabled = false;
			m_tmr100ms.Enabled = false;

			for (int i = 0; i<DRIVER_NUM_PERPAGE; i++)
			{
				if (m_DriverInfos[i] != null)
				{
					m_DriverInfos[i].Dispose();
				}
			}

		}

		/// <summary>
		/// Page Down and Page Up keep the page within 0 to m_nTotalPage - 1. Only numbers and
		/// titles are redrawn here; the values follow on the next timer tick.
		/// </summary>
		protected internal override void On_KeyDown(Object sender, KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.Next:
					if (m_nCurrentPage < (m_nTotalPage - 1))
					{
						m_nCurrentPage++;
						FillDataNoAndTitle();
					}
					break;

				case Keys.Prior:
					if (m_nCurrentPage > 0)
					{
						m_nCurrentPage--;
						FillDataNoAndTitle();
					}
					break;
			}
		}

		protected internal override void SetChildFocus()
		{
			((System.Windows.Forms.Control)m_ocbDriverDiag).Focus();
		}

		private void CreateScreen()
		{
			this.ScreenName = "DriverDiag";
			this.Text = "DriverDiag";
		}

		private void InitFenuActionDic()
		{
			AddAction("DoShowDriverDiagnostic", new DoActionHandler(DoShowDriverDiagnostic));
			AddAction("DoShowComDriverDiagnostic", new DoActionHandler(DoShowComDriverDiagnostic));
		}

		private void DoShowDriverDiagnostic(Object sender, EventArgs e)
		{
			this.RaiseSwitchScreen();
			SwitchComAndAll(false);
		}

		private void DoShowComDriverDiagnostic(Object sender, EventArgs e)
		{
			this.RaiseSwitchScreen();
			SwitchComAndAll(true);
		}

		/// <summary>
		/// The page count is computed for the new mode before the page is reset to 0 and the labels
		/// are redrawn.
		/// </summary>
		private void SwitchComAndAll(bool isCommon)
		{
			m_isCommonPage = isCommon;
			SetTotalPage();
			m_nCurrentPage = 0;
			FillDataNoAndTitle();

			if (m_CallenoServoAxisList.Count == 0)
			{
				ShowMessageBox.Show(ResMap.Lookup("Browser::DriverMonitor::NotSupport"));
			}
		}

		//找出Syntec Drv Serial Axis存在List
		private void CheckCallenoSvoAxis()
		{
			// Only entries whose VendorID matches are kept. The list is appended to without being
			// cleared first.
			m_AxisServoInfo = Machine.SerialServo.GetServoInfo(SerialServoEnum.AxisType.Calleno);
			List<Machine.SerialServo.AxisInfo> AxisList = m_AxisServoInfo.GetAxisInfoList();

			for (int i = 0; i < AxisList.Count; i++)
			{
				if (AxisList[i].VendorID == SerialServoEnum.EVendorID.CALLENO)
				{
					m_CallenoServoAxisList.Add(AxisList[i]);
				}
			}
		}

		/// <summary>
		/// Uses the spec list of the first non-null column, so 30 rows give Math.Ceiling(30 / 13) =
		/// 3 pages. With every column null, the previous count remains.
		/// </summary>
		private void SetTotalPage()
		{

			for (int index = 0; index < DRIVER_NUM_PERPAGE; index++)
			{
				if (m_DriverInfos[index] != null)
				{
					string[] dataNoArray = GetDataNoString(m_isCommonPage, m_DriverInfos[index].dataSpecList);
					m_nTotalPage = (int)Math.Ceiling((double)dataNoArray.Length / ROWS_PER_PAGE);
					break;
				}
			}
		}

		private void FillAxisListInputItem()
		{
			// The N/A item carries value 0, which UpdateDriverInfos treats as an empty column.
			string strListItems = "<ListItems>" +
				"<Item>" +
				"<ItemCaption>N/A</ItemCaption>" +
				"<ItemValue>0</ItemValue>" +
				"</Item>";
			for (int i = 0; i < m_CallenoServoAxisList.Count; i++)
			{
				strListItems += "<Item>" +
				"<ItemCaption>" + m_CallenoServoAxisList[i].szName + "</ItemCaption>" +
				"<ItemValue>" + m_CallenoServoAxisList[i].nAxisID + "</ItemValue>" +
				"</Item>";
			}
			strListItems += "</ListItems>";

			for (int i = 1; i <= DRIVER_NUM_PERPAGE; i++)
			{
				m_ocbDriverDiag.ComponentProperty["LtInp_AxisHead_" + i.ToString() + ".ListItems"] = strListItems;
				m_ocbDriverDiag.ComponentProperty["LtInp_AxisHead_" + i.ToString() + ".Value"] = "0";
			}

			// Preselects up to the first three axes in order; with two axes the third selector
			// stays on N/A.
			for (int i = 0; i < m_CallenoServoAxisList.Count && i < DRIVER_NUM_PERPAGE; i++)
			{
				m_nDriverSelection[i] = m_CallenoServoAxisList[i].nAxisID;
				m_ocbDriverDiag.ComponentProperty["LtInp_AxisHead_" + (i + 1).ToString() + ".Value"] = m_nDriverSelection[i].ToString();
			}

		}

		private void tmr_100ms_Tick(object sender, EventArgs e)
		{
			for (int i = 0; i<DRIVER_NUM_PERPAGE; i++)
			{
				FillDataByColumn(i);
			}
		}

		private void Param_DoLanguageChange()
		{
			FillDataNoAndTitle();
		}

		private void m_ocbDriverDiag_OnValueChanged(object sender, OCBrowser.BrowserEventArgs e)
		{
			if (m_isInitDone == false)
			{
				return;
			}

			// The column comes from the digits after the selector name prefix, so LtInp_AxisHead_2
			// maps to index 1.
			int nValue = Num.FastIntParse(m_ocbDriverDiag.ComponentProperty[e.ComponentName + ".Value"]);

			int index = "LtInp_AxisHead_".Length;
			int Indexnum = Num.FastIntParse(e.ComponentName.Substring(index)) - 1;
			m_nDriverSelection[Indexnum] = nValue;

			UpdateDriverInfos(Indexnum, nValue);
		}

		/// <summary>
		/// Disposes the column's old source. A value of 0 blanks the column; any other value is
		/// looked up by axis ID and gets a new DriverDataInfo built from that axis's type and ID.
		/// </summary>
		private void UpdateDriverInfos(int nIndex, int nAxisIDValue)
		{
			if (m_DriverInfos[nIndex] != null)
			{
				m_DriverInfos[nIndex].Dispose();
			}

			if (nAxisIDValue == 0)
			{
				m_DriverInfos[nIndex] = null;
				FillDataByColumn(nIndex);
				return;
			}

			for (int i = 0; i < m_CallenoServoAxisList.Count; i++)
			{
				if (m_CallenoServoAxisList[i].nAxisID == nAxisIDValue)
				{
					DriverDataInfo info = new DriverDataInfo(m_CallenoServoAxisList[i].nAxisType, m_CallenoServoAxisList[i].nAxisID);
					m_DriverInfos[nIndex] = info;
					FillDataByColumn(nIndex);
					return;
				}
			}

		}

		/// <summary>
		/// With no axes every label row is blanked. Otherwise numbers and titles come from the
		/// first non-null column, and each title is looked up by a resource key ending in the
		/// hexadecimal number.
		/// </summary>
		private void FillDataNoAndTitle()
		{
			if (m_CallenoServoAxisList.Count == 0)
			{
				for (int i = 1; i <= ROWS_PER_PAGE; i++)
				{
					m_ocbDriverDiag.ComponentProperty["DriverDataGrid.Lab_DriverDataNo[" + i.ToString() + "].Caption"] = "";
					m_ocbDriverDiag.ComponentProperty["DriverDataGrid.Lab_DriverDataTitle[" + i.ToString() + "].Caption"] = "";
				}
				return;
			}

			for (int index = 0; index < DRIVER_NUM_PERPAGE; index++)
			{
				if (m_DriverInfos[index] != null)
				{
					string[] dataNoArray = GetDataNoString(m_isCommonPage, m_DriverInfos[index].dataSpecList);
					for (int i = 1; i <= ROWS_PER_PAGE; i++)
					{
						// One-based index into the data, so row 3 on page 2 gives 3 + 26 = 29 and
						// reads element 28; indices past the end are blanked.
						int dataRawIndex = i + ROWS_PER_PAGE * m_nCurrentPage;
						if (dataRawIndex > dataNoArray.Length)
						{
							m_ocbDriverDiag.ComponentProperty["DriverDataGrid.Lab_DriverDataNo[" + i.ToString() + "].Caption"] = "";
							m_ocbDriverDiag.ComponentProperty["DriverDataGrid.Lab_DriverDataTitle[" + i.ToString() + "].Caption"] = "";
						}
						else
						{
							m_ocbDriverDiag.ComponentProperty["DriverDataGrid.Lab_DriverDataNo[" + i.ToString() + "].Caption"] = dataNoArray[dataRawIndex - 1];

							string strDataField = ResMap.Lookup(@"MMI::DriverParameter::CALLENO_M3::Pn" + dataNoArray[dataRawIndex - 1]);
							m_ocbDriverDiag.ComponentProperty["DriverDataGrid.Lab_DriverDataTitle[" + i.ToString() + "].Caption"] = strDataField;

						}
					}
					break;
				}
			}

		}

		/// <summary>
		/// Writes one column of the grid, cells Lab_DriverData_1 to _3, using the same row
		/// arithmetic as FillDataNoAndTitle so values sit beside their numbers.
		/// </summary>
		private void FillDataByColumn(int nColumn)
		{
			string[] datasArr = null;
			if (m_DriverInfos[nColumn] != null)
			{
				datasArr = GetDataString(m_isCommonPage, m_DriverInfos[nColumn]);
			}

			for (int i = 1; i <= ROWS_PER_PAGE; i++)
			{
				string strBrwPropName = @"DriverDataGrid.Lab_DriverData_" + (nColumn + 1).ToString() + "[" + i.ToString() + "].Caption";
				if (m_DriverInfos[nColumn] == null)
				{
					m_ocbDriverDiag.ComponentProperty[strBrwPropName] = "";
				}
				else
				{
					int dataRawIndex = i + ROWS_PER_PAGE * m_nCurrentPage;
					if (dataRawIndex > datasArr.Length)
					{
						m_ocbDriverDiag.ComponentProperty[strBrwPropName] = "";
					}
					else
					{
						m_ocbDriverDiag.ComponentProperty[strBrwPropName] = datasArr[dataRawIndex - 1];
					}
				}
			}
		}

		/// <summary>
		/// Filters by the same nCommon test and index as GetDataNoString, so the values stay
		/// aligned with their numbers.
		/// </summary>
		private string[] GetDataString(bool isCommon, DriverDataInfo DataInfo)
		{
			string[] dataStrArr = TransferValue2String(DataInfo);
			if (isCommon)
			{
				List<string> comDataStrList = new List<string>();
				for (int i = 0; i < dataStrArr.Length; i++)
				{
					if (DataInfo.dataSpecList[i].StateVarSchema.nCommon == 1)
					{
						comDataStrList.Add(dataStrArr[i]);
					}
				}

				return comDataStrList.ToArray();
			}
			else
			{
				return dataStrArr;
			}
		}

		private string[] TransferValue2String(DriverDataInfo dataInfo)
		{

			// Sized by nCapacity; dataSpecList and nDataList are read at the same index as the
			// output.
			string[] nDataValue = new string[dataInfo.nCapacity];
			for (int i = 0; i < nDataValue.Length; i++)
			{
				// A zero nSigned flag shows the raw value reinterpreted as a 32-bit unsigned number.
				// The cast is unchecked, so a raw value with the high bit set shows as its unsigned value.
				if (dataInfo.dataSpecList[i].StateVarSchema.nSigned == 0)
				{
					//Unsigned
					nDataValue[i] = unchecked((uint)dataInfo.nDataList[i]).ToString();
				}
				else
				{
					//Signed
					nDataValue[i] = dataInfo.nDataList[i].ToString();
				}
			}
			return nDataValue;
		}

		private string[] GetDataNoString(bool isCommon, List<SerialServoStruct.TSerialStateVarSpec> specList)
		{
			string[] dataNoStr = new string[specList.Count];

			for (int i = 0; i < specList.Count; i++)
			{
				// Each number is shown in uppercase hexadecimal, so 42 gives 2A.
				dataNoStr[i] = specList[i].nNo.ToString("X").ToUpper();
			}

			if (isCommon)
			{
				List<string> comDataNoStrList = new List<string>();
				for (int i = 0; i < specList.Count; i++)
				{
					if (specList[i].StateVarSchema.nCommon == 1)
					{
						comDataNoStrList.Add(dataNoStr[i]);
					}
				}
				return comDataNoStrList.ToArray();
			}
			else
			{
				return dataNoStr;
			}

		}
	}
}
