/*
 * Runs a monitoring screen: one browser control loaded from an XML page that, while the screen is
 * shown, is refreshed every 100 ms with modal G-codes, work time, spindle and sync data, precision
 * level, feedrate, spindle speed, breakpoint line numbers and part counts. On_Init builds the
 * browser and timer, On_Show starts the timer and browser refresh, and On_Hide stops both. Edits
 * made in the browser go through the edit handler, which reads the input line, checks it according
 * to the focused component and writes a system variable, a part counter or the component value.
 * The axis group field is switched between 1 and 2 by an action and selects the group for the
 * group-indexed polls and writes.
 */
using System;
using System.Windows.Forms;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Authority;

namespace Calleno.MMICommon
{
	/// <summary>
	/// Summary description for Scr_MonSubData.
	/// </summary>
	//System message.
	internal class Scr_MonSubData : ScreenBase
	{
		//Controls
		OCBrowser m_ocbMonData = null;

		/// <summary>
		/// Timer created in On_Init; each tick runs the refresh methods, and it only runs between
		/// On_Show and On_Hide.
		/// </summary>
		System.Windows.Forms.Timer m_tmr100ms = null;
		/// <summary>
		/// Set through SecondGroupStartLineNo and used only while group 2 is shown, to turn the
		/// polled executed line into a line relative to where group 2 starts.
		/// </summary>
		int m_nSecondGroupStartLineNo = 0;

		// 目前顯示的 Axis Group Index
		int m_nAxisGroupID = 1;

		//Constructor
		public Scr_MonSubData()
		{
			// CreateScreen sets ScreenName before m_szHelpFile copies it, so those two steps must
			// keep their order.
			CreateScreen();
		}

		protected override void On_Hide(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
		{
			base.On_Hide(null, null);

			// Stopping the timer and the browser refresh ends all polling while the screen is
			// hidden.
			m_tmr100ms.Enabled = false;
			m_ocbMonData.RefreshEnabled = false;

		}

		protected internal override void SetChildFocus()
		{
			m_ocbMonData.Focus();
		}

		protected internal override void ProcessAction(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
		{

			switch (e.Action)
			{
				// 切換 AxesGroup 顯示
				case "DoGCodeSwitch":
					// Cycles 1 → 2 → 1; the new group only shows on the next timer tick.
					++m_nAxisGroupID;
					if (m_nAxisGroupID > 2)
					{
						m_nAxisGroupID = 1;
					}
					break;
				case "SetDeltaAngleGroup1":
				case "SetDeltaAngleGroup2":
				case "SetDeltaAngleGroup3":
					// Substring(18) skips the 18-character prefix "SetDeltaAngleGroup", so
					// "SetDeltaAngleGroup2" gives spindle sync group 2.
					int nSpindleNo = Num.FastIntParse(e.Action.Substring(18));
					SpindleSync.SetDeltaAngle(nSpindleNo);
					break;
			}
		}

		/// <summary>
		/// Write-only; the value is read back only by RefershBreakPointNumber.
		/// </summary>
		public int SecondGroupStartLineNo
		{
			set
			{
				m_nSecondGroupStartLineNo = value;
			}
		}


		#region OverridesFunction

		protected override void On_Init()
		{
			m_ocbMonData = new OCBrowser();
			// A Windows Forms timer raises Tick on the UI thread, so the refresh methods can set
			// browser properties directly.
			m_tmr100ms = new Timer();
			m_tmr100ms.Enabled = false;
			m_tmr100ms.Interval = 100;
			m_tmr100ms.Tick += new EventHandler(tmr_100ms_Tick);

			AddBrowserControlIntoScreen(m_ocbMonData);
			m_ocbMonData.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
			m_ocbMonData.Location = new System.Drawing.Point(0, 0);
			m_ocbMonData.Size = new System.Drawing.Size(Width, Height);
			m_ocbMonData.OnRequestEdit += new OCBrowser.RequestEditEventHandler(m_ocbMonData_OnRequestEdit);
			// Refresh starts off and is switched on by On_Show.
			m_ocbMonData.RefreshEnabled = false;
			m_ocbMonData.XmlDefaultSize = m_ocbMonData.Size;

			m_ocbMonData.LoadPage(Paths.Res.RePath(@"\Common\AppData\MonGData.xml"), true);
			m_ocbMonData.CountRefresh = Tools.AutoTest.RefreshCountEnabled;
			m_ocbMonData.CountStorage = 20014;
		}

		protected override void On_Show()
		{
			m_tmr100ms.Enabled = true;
			m_ocbMonData.Focus();
			m_ocbMonData.RefreshEnabled = true;
		}

		protected override void OnResize(EventArgs e)
		{
			System.Drawing.Rectangle rcClient = base.GetClientRect();

			// Guards against a resize arriving before On_Init has created the browser.
			if (m_ocbMonData != null)
			{
				m_ocbMonData.Location = new System.Drawing.Point(0, 0);
				m_ocbMonData.Size = new System.Drawing.Size(rcClient.Width, rcClient.Height);
			}

			base.OnResize(e);
		}


		#endregion // OverridesFunction

		#region PrivateFunction

		//Create Screen
		void CreateScreen()
		{
			// The nominal 724×410 size is passed through Tools.ReLayout.Size before being applied.
			ClientSize = Tools.ReLayout.Size(724, 410);
			ScreenName = "MonSubData";
			m_szHelpFile = ScreenName;
		}

		/// <summary>
		/// Holds the focused component's value as captured at the start of each edit.
		/// </summary>
		private string szOldString = "";
		//輸入控制
		void m_ocbMonData_OnRequestEdit(object sender, Calleno.OpenCNC.Forms.OCBrowser.RequestEditEventArgs e)
		{
			szOldString = m_ocbMonData.ComponentProperty[m_szFocusComponent + ".Value"];
			// ProcessInputLine writes to m_szInputLineValue rather than returning a value,
			// clearing it to "" when the text does not convert to a double, so the checks below
			// see the cleared value.
			m_szInputLineValue = RaiseReadInputLine();
            ProcessInputLine(m_szInputLineValue);
			// The edit counts as handled even when the checks below reject it; the next timer tick
			// then overwrites polled fields with current values.
			e.bHandled = true;

			// Only the feedrate case leaves the switch (break) and continues to the feedrate code
			// below; every other case returns inside the switch, and unknown components just get
			// the raw text as their value.
			switch (m_szFocusComponent)
			{
				case "Inp_FeedrateValue":
					//  假如输入值 非浮点数进行返回
					if (!Num.isNumber(m_szInputLineValue))
						return;
					break;
				case "Inp_SpindleValue":
					//  只能输入 0 或者 正整数
                    if (!Num.isNonNegativeAndValidInt32(m_szInputLineValue))
						return;
					// Writes system variable 1823 of the current group, the same variable
					// RefershFeedrateAndSpindle polls for Inp_SpindleValue.
					Calleno.OpenCNC.Cnc.SystemVar[m_nAxisGroupID, 1823] = Num.IntParse(m_szInputLineValue);
					return;
				case "Inp_TotalAcumPartCount":
					// Each part-count field first needs its authority action to be valid, then a
					// non-negative Int32, before the counter is written.
					if (!AuthoManager.CheckActionValid("EditTotalAcumPartCount")) return;
					if (!Num.isNonNegativeAndValidInt32(m_szInputLineValue)) return;
					Cnc.PutTotalPartCountNumber(Convert.ToInt32(m_szInputLineValue));
					return;
				case "Inp_AcumPartCount":
					if (!AuthoManager.CheckActionValid("EditAcumPartCount")) return;
					if (!Num.isNonNegativeAndValidInt32(m_szInputLineValue)) return;
					Cnc.PutPartCountNumber(Convert.ToInt32(m_szInputLineValue));
					return;
				case "Inp_RequiredPartCount":
					if (!AuthoManager.CheckActionValid("EditRequiredPartCount")) return;
					if (!Num.isNonNegativeAndValidInt32(m_szInputLineValue)) return;
					Cnc.PutRequiredPartCountNumber(Convert.ToInt32(m_szInputLineValue));
					return;
				default:
					m_ocbMonData.ComponentProperty[m_szFocusComponent + ".Value"] = m_szInputLineValue;
					return;
			}

			// feedrate
			if (Num.isNonNegativeAndValidInt32(m_szInputLineValue))
			{
				int ival = Convert.ToInt32(m_szInputLineValue);
				if (Machine.Param.isG95FeedMode)
				{
					if (ival < 1)
					{
						ShowMessageBox.Show(ResMap.Lookup("MMI::Run::BLU_FeedrateToless"), ResMap.Lookup("MMI::Run::Title"));
						return;
					}
					else
						Calleno.OpenCNC.Cnc.SystemVar[m_nAxisGroupID, 1822] = ival;
				}
				else
				{
					if (ival < 1)
					{
						ShowMessageBox.Show(ResMap.Lookup("MMI::Run::FeedrateToless"), ResMap.Lookup("MMI::Run::Title"));
						return;
					}
					else
						Calleno.OpenCNC.Cnc.SystemVar[m_nAxisGroupID, 1822] = Convert.ToDouble(ival);
				}
			}
			else
			{
				// Reached for text Num.isNumber accepted that is not a non-negative Int32, e.g.
				// "0.5": G95 mode accepts it because it is ≥ 0.001, the other mode rejects it
				// because it is < 1; "-3" is rejected in both modes.
				double dVal = Convert.ToDouble(m_szInputLineValue);

				if (Machine.Param.isG95FeedMode)
					if (dVal < 0.001)
					{
						ShowMessageBox.Show(ResMap.Lookup("MMI::Run::BLU_FeedrateToless"), ResMap.Lookup("MMI::Run::Title"));
						return;
					}

				if (!Machine.Param.isG95FeedMode)
					if (dVal < 1)
					{
						ShowMessageBox.Show(ResMap.Lookup("MMI::Run::FeedrateToless"), ResMap.Lookup("MMI::Run::Title"));
						return;
					}
				Calleno.OpenCNC.Cnc.SystemVar[m_nAxisGroupID, 1822] = Convert.ToDouble(m_szInputLineValue);
			}

		}

		void RefershGcode()
		{
			// Reads 15 consecutive group variables starting at 1833; Value[0]..Value[14] feed the
			// fields below in that order.
			object[] Value = Calleno.OpenCNC.Cnc.SystemVar.Dump(m_nAxisGroupID, 1833, 15);

			int nControlType = Machine.Param.ControlType;
			// Columns are indexed by ControlType 0..3; column 2 uses G20/G21 and G98/G99 names for
			// the same states.
			string[] szG70 = new string[4] { "G70", "G70", "G20", "G20" };
			string[] szG71 = new string[4] { "G71", "G71", "G21", "G21" };
			string[] szG94 = new string[4] { "G94", "G94", "G98", "G94" };
			string[] szG95 = new string[4] { "G95", "G95", "G99", "G95" };


			//double g-code

			//  Axis Goup Index
			m_ocbMonData.ComponentProperty["Lab_AxesGroupTitle.Caption"] = "$" + m_nAxisGroupID.ToString();

			// G00~G003
			m_ocbMonData.ComponentProperty["Val_Interpolation.Caption"] = Format.ToGCode(Value[0].ToString());

			// G17~G19
			m_ocbMonData.ComponentProperty["Val_WorkPlane.Caption"] = Format.ToGCode(Value[1].ToString());

			//  G90~G91
			m_ocbMonData.ComponentProperty["Val_AbsRelMode.Caption"] = Format.ToGCode(Value[2].ToString());

			// G180~G183
			m_ocbMonData.ComponentProperty["Val_2ndStroke.Caption"] = Format.ToGCode(Value[3].ToString());

			// Control types of 4 and above fall back to column 0; e.g. type 2 with Value[4] of 95
			// shows "G99", and any value other than 94 takes the G95 column.
			if (nControlType >= 4)
				nControlType = 0;

			// G98~G99
			if (Convert.ToInt32(Value[4]) == 94)
			{
				m_ocbMonData.ComponentProperty["Val_FeedRate.Caption"] = szG94[nControlType];
			}
			else
			{
				m_ocbMonData.ComponentProperty["Val_FeedRate.Caption"] = szG95[nControlType];
			}

			// Value[5] of 70 selects the G70 column, anything else G71; with type 2 these read G20
			// and G21.
			if (Convert.ToInt32(Value[5]) == 70)
			{
				m_ocbMonData.ComponentProperty["Val_Unit.Caption"] = szG70[nControlType];
			}
			else
			{
				m_ocbMonData.ComponentProperty["Val_Unit.Caption"] = szG71[nControlType];
			}

			// G40~G42
			m_ocbMonData.ComponentProperty["Val_ToolDiaComp.Caption"] = Format.ToGCode(Value[6].ToString());

			//  G43~G44
			m_ocbMonData.ComponentProperty["Val_TooLenComp.Caption"] = Format.ToGCode(Value[7].ToString());

			//  G50~G51
			m_ocbMonData.ComponentProperty["Val_Scale.Caption"] = Format.ToGCode(Value[8].ToString());

			//  G96~G97
			m_ocbMonData.ComponentProperty["Val_ConstSurfSpeed.Caption"] = Format.ToGCode(Value[9].ToString());

			//  G93~G95
			m_ocbMonData.ComponentProperty["Val_FeedControl.Caption"] = Format.ToGCode(Value[10].ToString());

			//  G90~G92
			m_ocbMonData.ComponentProperty["Val_RotationMode.Caption"] = Format.ToGCode(Value[11].ToString());

			//  G26~G27,G28,G29
			m_ocbMonData.ComponentProperty["Val_SpindleCheck.Caption"] = Format.ToGCode(Value[12].ToString());

			//  G15~G16
			m_ocbMonData.ComponentProperty["Val_PolarCord.Caption"] = Format.ToGCode(Value[13].ToString());

			//  G12.1~G13.1
			m_ocbMonData.ComponentProperty["Val_PolarCmd.Caption"] = Format.ToGCode(Value[14].ToString());
		}

		private void RefershWorkTime()
		{
			// 取出秒數
			Int64 lTimeSecond = Calleno.OpenCNC.Cnc.State.Polling(9);

			Int64 lMinute;
			Int64 lHour;

			// 將秒數切成時數分數
			lMinute = lTimeSecond / 60;
			// Example: 7384 s gives 123 minutes, then 2 hours and 123 − 120 = 3 minutes; leftover
			// seconds are not shown.
			lHour = lMinute / 60;
			lMinute = lMinute - lHour * 60;

			// 顯示
			m_ocbMonData.ComponentProperty["Lab_HourValue.Caption"] = lHour.ToString();
			m_ocbMonData.ComponentProperty["Lab_MinValue.Caption"] = lMinute.ToString();
		}


		private void RefershSpindelInfo()
		{
			// The returned array must hold at least eight values, shown in labels
			// SpdOverrideStatus1 to 8.
			long[] lGearValue = Machine.Spindle.GetSpindelVal();
			for (int i = 0; i < 8; i++)
			{
				m_ocbMonData.ComponentProperty["Lab_SpdOverrideStatus" + (i + 1).ToString() + ".Caption"] = lGearValue[i].ToString();
			}

			double dDeltaAngle = 0;
			double dMaxDiff = 0;

			//更新SyncAngleInfo
			for (int i = 1; i <= 3; i++)
			{
				// Sync groups 1..3 match the SetDeltaAngleGroup1..3 actions; values are shown with
				// three decimals.
				SpindleSync.getSyncStatus(i, ref dDeltaAngle, ref dMaxDiff);
				m_ocbMonData.ComponentProperty["Lab_SyncDeltaAngle" + i.ToString() + ".Caption"] = dDeltaAngle.ToString("0.000");
				m_ocbMonData.ComponentProperty["Lab_SyncDiffAngle" + i.ToString() + ".Caption"] = dMaxDiff.ToString("0.000");
			}
		}

		private void RefershBreakPointNumber()
		{
			// 計算相對行號的偏移量
			int nOffset = 0;
			// Group 1 always uses offset 0.
			if (m_nAxisGroupID == 2)// 第二通道則偏移相對第一通道開始第二通道資料的行號
				nOffset = m_nSecondGroupStartLineNo;

			// 已下次出發段號
			string szNextStartLine = Cnc.SystemVar.Polling(m_nAxisGroupID, 1616).ToString();
			// CallenoVacant marks a variable with no value, shown as "0".
			if (szNextStartLine != CustomApi.CallenoVacant)
				m_ocbMonData.ComponentProperty["Lab_BreakToolN.Caption"] = szNextStartLine;
			else
				m_ocbMonData.ComponentProperty["Lab_BreakToolN.Caption"] = "0";

			// 已執行行號
			string szCurrentRow = Cnc.SystemVar.Polling(m_nAxisGroupID, 1618).ToString();
			int nCurrentRow = 0;
			if (szCurrentRow != CustomApi.CallenoVacant)
				nCurrentRow = Convert.ToInt32(szCurrentRow);

			// Example: offset 120 and row 135 shows 15; row 100 is not above 120 and is shown
			// unchanged as 100.
			if (nCurrentRow > nOffset)
			{
				// 已執行行號(大於Offset)
				m_ocbMonData.ComponentProperty["Lab_BreakToolL.Caption"] = (nCurrentRow - nOffset).ToString();
			}
			else
			{
				// 已執行行號(小於等於Offset)
				m_ocbMonData.ComponentProperty["Lab_BreakToolL.Caption"] = nCurrentRow.ToString();
			}
		}

		void RefershFeedrateAndSpindle()
		{

			//   實時倍率回來的值移動到監控控件Input_FeedrateValue的Value   CN0030029
			//   顯示0的 目前動態進給   CN0030029
			string szFeedrateValue = Cnc.SystemVar.Polling(m_nAxisGroupID, 1822).ToString();
			string szFeedrateDisplay = "0";

			// Non-numeric values and values not above 1E-5 show as "0".
			if (Num.isNumber(szFeedrateValue) && Convert.ToDouble(szFeedrateValue) > 1E-5)
			{
				szFeedrateDisplay = szFeedrateValue;
			}
			m_ocbMonData.ComponentProperty["Inp_FeedrateValue.Value"] = szFeedrateDisplay;

			//   "目前主軸實際轉速 ["; --->監控-動態顯示欄--->"主軸設定轉速"   CN0030029
			string szSpindleValue = Cnc.SystemVar.Polling(m_nAxisGroupID, 1823).ToString();
			if (szSpindleValue != CustomApi.CallenoVacant)
				m_ocbMonData.ComponentProperty["Inp_SpindleValue.Value"] = szSpindleValue;
			else
				m_ocbMonData.ComponentProperty["Inp_SpindleValue.Value"] = "0";
		}

		private void RefreshHSHPStatus()
		{
			int nPrecisionLevel = Convert.ToInt32(Cnc.SystemVar.Polling(m_nAxisGroupID, 1829));
			if (nPrecisionLevel == 0)
			{
				m_ocbMonData.ComponentProperty["Lab_HSHPPrecisionParam.Caption"] = "G120.1 P0";
				return;
			}

			// Levels map to P/Q in groups of three: 1 → P1 Q1, 3 → P1 Q3, 4 → P2 Q1, 5 → P2 Q2.
			int nP = (nPrecisionLevel - 1) / 3 + 1;
			int nQ = (nPrecisionLevel - 1) % 3 + 1;
			string szParam = "P" + nP.ToString() + " Q" + nQ.ToString();
			m_ocbMonData.ComponentProperty["Lab_HSHPPrecisionParam.Caption"] = "G120.1 " + szParam;
		}

		void tmr_100ms_Tick(object sender, EventArgs e)
		{
			// Guards against a tick before On_Init has created the browser.
			if (m_ocbMonData == null) return;

			// When Machine.isNewMMI is set, work time, G-codes and spindle info are not refreshed
			// here; the four calls below always run.
			if (!Machine.isNewMMI)
			{
				RefershWorkTime();
				RefershGcode();
				RefershSpindelInfo();
			}

			RefreshHSHPStatus();

			RefershFeedrateAndSpindle();

			RefershBreakPointNumber();

			RefreshPartCountNumber();
		}

		/// <summary>
		/// 刷新已完成零件數的數值
		/// </summary>
		private void RefreshPartCountNumber()
		{
			// These fields are overwritten on every tick, so an edited count stays visible only if
			// the CNC counter took the new value.
			m_ocbMonData.ComponentProperty["Inp_TotalAcumPartCount.Value"] = Cnc.GetTotalPartCountNumber().ToString();
			m_ocbMonData.ComponentProperty["Inp_AcumPartCount.Value"]	= Cnc.GetPartCountNumber().ToString();
			m_ocbMonData.ComponentProperty["Inp_RequiredPartCount.Value"] = Cnc.GetRequiredPartCountNumber().ToString();
		}

        private void ProcessInputLine(string szValue)
        {
            // Null or empty text is left unchanged for the handler's own checks.
            if (String.IsNullOrEmpty(szValue)) return;
            Double temp = 0;
            try
            {
                // The conversion only tests whether the text parses; the result is discarded and a
                // failure clears the input field.
                temp = Convert.ToDouble(szValue);
            }
            catch
            {
                m_szInputLineValue = "";
            }
        }
		#endregion // PrivateFunction
	}
	//end of class Scr_MonSubData
}//end of namespace Calleno.MMICommon
