/*
 * Shows a grid of precision records that can be paged and edited, and writes edits back to
 * Cnc.PrecisionRecord. Column 0 always shows record 0. The three input columns show records 1 to
 * 9, three per page, over pages 1 to 3. On_Init loads the browser page and copies parameter ranges
 * from the schema into the inputs. On_Show and UpdateScreen fill in the values. The browser events
 * then track which cell has focus and store each finished edit. Function option 39 decides whether
 * row 6 (parameter 3808) is shown and filled.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
	class Scr_HSHPParam : ScreenBase
	{
		#region constValuable========================================================

		/// <summary>
		/// Input columns per page; also the stride used to turn a page and column into a record
		/// index.
		/// </summary>
		const int NUM_Column = 3;
		const int NUM_TotalPage = 3;

		#endregion constValuable=====================================================

		#region LocalValuable=========================================================

		OCBrowser m_ocbHSHPParam;


		/// <summary>
		/// Full component name of the focused cell, such as "ParamGrid.Inp_Param2[4]";
		/// OnRequestEdit and OnEditorClose read and write the value through it.
		/// </summary>
		string m_szFocusField;
		/// <summary>
		/// Row and column digits parsed out of m_szFocusField by OCB_HSHP_Parameter_OnFocusChanged
		/// and used by OnEditorClose to pick the field and record.
		/// </summary>
		string m_szRowField;
		string m_szColField;
		/// <summary>
		/// Cell text saved when editing starts, put back if the editor closes with the vacant
		/// marker.
		/// </summary>
		string m_szOldValue;

		/// <summary>
		/// True while UpdateScreen fills cells, so browser validation errors raised then are
		/// silenced; set false when the user starts an edit.
		/// </summary>
		bool m_bIgnoreErrMsg;

		/// <summary>
		/// Current page, 1 to NUM_TotalPage.
		/// </summary>
		int m_nCurremtPage = 1;

		#endregion LocalValuable======================================================

		/// <summary>
		/// "LBound~UBound" input ranges taken from the parameter schema in On_Init; each stays
		/// empty if its number isn't found before the scan stops.
		/// </summary>
		private string m_szRange401 = "";
		private string m_szRange402 = "";
		private string m_szRange404 = "";
		private string m_szRange406 = "";
		private string m_szRange408 = "";
		private string m_szRange3808 = "";

		public Scr_HSHPParam()
		{
			CreateScreen();
			InitFenuActionDic();
		}

		/// <summary>
		/// Paired with the register and enable calls at the end of On_Show, so a hidden screen
		/// stops taking page updates.
		/// </summary>
		protected override void On_Hide(object sender, ActionEventArgs e)
		{
			m_ocbHSHPParam.UnRegisterPageUpdateInfo();
			m_ocbHSHPParam.RefreshEnabled = false;
		}

		#region Activity=============================================================

		protected internal override void SetChildFocus()
		{
			m_ocbHSHPParam.Focus();
		}


		#endregion Activity==========================================================

		#region Init=================================================================

		#region On_Init==========================================

		protected override void On_Init()
		{

			m_ocbHSHPParam = new OCBrowser();			
			AddBrowserControlIntoScreen(m_ocbHSHPParam);

			m_ocbHSHPParam.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
			m_ocbHSHPParam.Location = (new Point(0, 0));
			m_ocbHSHPParam.Size = (new Size(this.Width, this.Height));

			m_ocbHSHPParam.BorderStyle = BorderStyle.None;

			m_ocbHSHPParam.OnFocusChanged += new OCBrowser.BrowserEventHandler(OCB_HSHP_Parameter_OnFocusChanged);
			m_ocbHSHPParam.OnHintChanged += new OCBrowser.HintChangedEventHandler(OCB_HSHP_Parameter_OnHintChanged);
			m_ocbHSHPParam.OnRequestEdit += new OCBrowser.RequestEditEventHandler(OCB_HSHP_Parameter_OnRequestEdit);
			m_ocbHSHPParam.OnEditorClose += new OCBrowser.EditorCloseEventHandler(OCB_HSHP_Parameter_OnEditorClose);
			m_ocbHSHPParam.OnErrorMessage += new OCBrowser.ErrorMessageEventHandler(OCB_HSHP_Parameter_OnErrorMessage);

			m_ocbHSHPParam.RefreshEnabled = false;

			#region 撈關係式

			// Scans the schema for the six parameter numbers and keeps each range as
			// "LBound~UBound".
			var spec = Cnc.Param.GetSchema();

			for (int i = 0; i < spec.Length; i++)
			{
				if (spec[i].No == 401)
				{
					m_szRange401 = spec[i].LBound + "~" + spec[i].UBound;
				}

				if (spec[i].No == 402)
				{
					m_szRange402 = spec[i].LBound + "~" + spec[i].UBound;
				}

				if (spec[i].No == 404)
				{
					m_szRange404 = spec[i].LBound + "~" + spec[i].UBound;
				}

				if (spec[i].No == 406)
				{
					m_szRange406 = spec[i].LBound + "~" + spec[i].UBound;
				}

				if (spec[i].No == 408)
				{
					m_szRange408 = spec[i].LBound + "~" + spec[i].UBound;
				}

				if (spec[i].No == 3808)
				{
					m_szRange3808 = spec[i].LBound + "~" + spec[i].UBound;
				}

				// Stops at the first entry numbered 3808 or higher, so entries after it are never
				// checked.
				if (spec[i].No >= 3808)
					break;
			}

			#endregion 撈關係式

			m_ocbHSHPParam.LoadPage(Paths.Res.RePath(@"Screen\HSHPParam\Brw_HSHPParam_Main.xml"), true);
			// Without option 39, the row 6 labels of the record-0 column are hidden; the matching
			// inputs are hidden in the loop below.
			if (Cnc.OptionProtect.isFunctionEnabled(39) == 0)
			{
				m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_Param0[6].Visible"] = "False";
				m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_ParamNo[6].Visible"] = "False";
				m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_ParamTitle[6].Visible"] = "False";
			}

			#region 設定關係式

			// Gives every input column the same six ranges, row 1 to 6 matching parameters 401,
			// 402, 404, 406, 408 and 3808.
			for (int i = 1; i <= NUM_Column; i++)
			{
				string col = i.ToString();
				m_ocbHSHPParam.ComponentProperty["ParamGrid.Inp_Param" + col + "[1].InputRange"] = m_szRange401;
				m_ocbHSHPParam.ComponentProperty["ParamGrid.Inp_Param" + col + "[2].InputRange"] = m_szRange402;
				m_ocbHSHPParam.ComponentProperty["ParamGrid.Inp_Param" + col + "[3].InputRange"] = m_szRange404;
				m_ocbHSHPParam.ComponentProperty["ParamGrid.Inp_Param" + col + "[4].InputRange"] = m_szRange406;
				m_ocbHSHPParam.ComponentProperty["ParamGrid.Inp_Param" + col + "[5].InputRange"] = m_szRange408;
				m_ocbHSHPParam.ComponentProperty["ParamGrid.Inp_Param" + col + "[6].InputRange"] = m_szRange3808;

				if (Cnc.OptionProtect.isFunctionEnabled(39) <= 0)
				{
					m_ocbHSHPParam.ComponentProperty["ParamGrid.Inp_Param" + col + "[6].Visible"] = "False";
					m_ocbHSHPParam.ComponentProperty["ParamGrid.Inp_Param" + col + "[6].Enabled"] = "False";
				}
			}

			#endregion 設定關係式
		}

		#endregion On_Init=======================================
		#region On_Show===========================================

		/// <summary>
		/// Fills the fixed column: parameter numbers, localized titles and the values of record 0.
		/// Then UpdateScreen fills the input columns for the current page, and page updates and
		/// refresh are turned back on.
		/// </summary>
		protected override void On_Show()
		{
			TPrecisionRecord record = Cnc.PrecisionRecord[0];

			m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_ParamNo[1].Caption"] = "401";
			m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_ParamTitle[1].Caption"] = ResMap.Lookup("Param401");
			m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_Param0[1].Caption"] = record.CuttingTA.ToString();

			m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_ParamNo[2].Caption"] = "402";
			m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_ParamTitle[2].Caption"] = ResMap.Lookup("Param402");
			m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_Param0[2].Caption"] = record.BellShapeTA.ToString();

			m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_ParamNo[3].Caption"] = "404";
			m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_ParamTitle[3].Caption"] = ResMap.Lookup("Param404");
			m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_Param0[3].Caption"] = record.PostTA.ToString();

			m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_ParamNo[4].Caption"] = "406";
			m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_ParamTitle[4].Caption"] = ResMap.Lookup("Param406");
			m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_Param0[4].Caption"] = record.CornerFeedrate.ToString();

			m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_ParamNo[5].Caption"] = "408";
			m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_ParamTitle[5].Caption"] = ResMap.Lookup("Param408");
			m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_Param0[5].Caption"] = record.ArcRefFeedrate.ToString();

			// Row 6 captions are set only when option 39 is on, matching the hidden labels from
			// On_Init.
			if (Cnc.OptionProtect.isFunctionEnabled(39) > 0)
			{
				m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_ParamNo[6].Caption"] = "3808";
				m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_ParamTitle[6].Caption"] = ResMap.Lookup("Param3808");
				m_ocbHSHPParam.ComponentProperty["ParamGrid.Lab_Param0[6].Caption"] = record.RadialCmpsEnable.ToString();
			}

			UpdateScreen();

			m_ocbHSHPParam.Focus();
			m_ocbHSHPParam.RegisterPageUpdateInfo();
			m_ocbHSHPParam.RefreshEnabled = true;
		}

		#endregion On_Show========================================

		#endregion Init==============================================================

		#region Event/Delegate=======================================================

		protected override void OnResize(EventArgs e)
		{
			// The browser is created in On_Init, so a resize that comes before it exists only
			// passes on to the base class.
			Rectangle rect = GetClientRect();

			if (m_ocbHSHPParam != null)
			{
				m_ocbHSHPParam.Location = new Point(rect.X, rect.Y);
				m_ocbHSHPParam.Size = new Size(rect.Width, rect.Height);
			}

			base.OnResize(e);
		}

		#endregion Event/Delegate====================================================

		#region Function=============================================================

		#region FunctionAction=======================================

		/// <summary>
		/// Binds action names to handlers; ScreenBase's AddAction maps each name to its handler.
		/// </summary>
		void InitFenuActionDic()
		{
			AddAction("DoLoadHSHPData", new DoActionHandler(DoLoadHSHPData));
			AddAction("DoLoadHSHPDataNext", new DoActionHandler(DoLoadHSHPDataNext));
			AddAction("RestoreHSHPDefault", new DoActionHandler(RestoreHSHPDefault));
		}

		/// <summary>
		/// Asks Cnc to restore the default precision parameters, then reloads the input cells of
		/// the visible page only. The description captions are left as they are. Any exception ends
		/// in a single error message box.
		/// </summary>
		void RestoreHSHPDefault(object sender, EventArgs e)
		{
			try
			{
				Cnc.RestorePrecisionParamDefault();
				for (int i = 1; i <= NUM_Column; ++i)
				{
					string strCol = i.ToString();
					// Same index formula as UpdateScreen; for example page 3, column 1 gives 3*2+1
					// = 7.
					int nIndex = 3 * (m_nCurremtPage - 1) + i;
					TPrecisionRecord record = Cnc.PrecisionRecord[nIndex];
					m_ocbHSHPParam.ComponentValue["ParamGrid.Inp_Param" + strCol + "[1]"] = record.CuttingTA.ToString();
					m_ocbHSHPParam.ComponentValue["ParamGrid.Inp_Param" + strCol + "[2]"] = record.BellShapeTA.ToString();
					m_ocbHSHPParam.ComponentValue["ParamGrid.Inp_Param" + strCol + "[3]"] = record.PostTA.ToString();
					m_ocbHSHPParam.ComponentValue["ParamGrid.Inp_Param" + strCol + "[4]"] = record.CornerFeedrate.ToString();
					m_ocbHSHPParam.ComponentValue["ParamGrid.Inp_Param" + strCol + "[5]"] = record.ArcRefFeedrate.ToString();
					if (Cnc.OptionProtect.isFunctionEnabled(39) != 0)
					{
						m_ocbHSHPParam.ComponentValue["ParamGrid.Inp_Param" + strCol + "[6]"] = record.RadialCmpsEnable.ToString();
					}
				}
			}
			catch
			{
				ShowMessageBox.Show("Error: ScrParam => RestoreHSHPDefault");
			}
		}

		/// <summary>
		/// Moves to the next page and wraps back to 1 after the last. For example 3 becomes 4, and
		/// 4 % 3 = 1. Since the page is only ever raised by one, the wrap always lands on page 1.
		/// </summary>
		void DoLoadHSHPDataNext(object sender, EventArgs e)
		{
			++m_nCurremtPage;
			if (m_nCurremtPage > NUM_TotalPage)
			{
				m_nCurremtPage = m_nCurremtPage % NUM_TotalPage;
			}
			UpdateScreen();
		}

		/// <summary>
		/// Only raises a screen switch; the target is chosen by the base class.
		/// </summary>
		void DoLoadHSHPData(object sender, EventArgs e)
		{
			this.RaiseSwitchScreen();
		}

		#endregion FunctionAction====================================

		private void CreateScreen()
		{
			this.ClientSize = ReLayout.Size(724, 410);

			ScreenName = "HSHPParam";
			m_szHelpFile = ScreenName;
		}

		/// <summary>
		/// Clears, then fills the three input columns and description captions from records
		/// NUM_Column*(page-1)+column. On page 2 that gives records 4, 5 and 6. m_bIgnoreErrMsg is
		/// set first, so range errors the browser raises while the values are loaded don't pop up
		/// message boxes.
		/// </summary>
		void UpdateScreen()
		{
			m_bIgnoreErrMsg = true;
			ClearPreviousValue();
			for (int i = 1; i <= NUM_Column; ++i)
			{
				var col = i.ToString();
				int index = NUM_Column * (m_nCurremtPage - 1) + i;
				// The page caption doesn't depend on the column, so setting it on each pass gives
				// the same text, e.g. "( 2 / 3 )".
				m_ocbHSHPParam.ComponentProperty["Lab_PageNo.Caption"] = "( " + m_nCurremtPage.ToString() + " / " + NUM_TotalPage.ToString() + " )";
				m_ocbHSHPParam.ComponentProperty["Lab_PQ" + col + ".Caption"] = "P" + m_nCurremtPage.ToString() + "Q" + col;

				TPrecisionRecord record = Cnc.PrecisionRecord[index];

				m_ocbHSHPParam.ComponentValue["ParamGrid.Inp_Param" + col + "[1]"] = record.CuttingTA.ToString();
				m_ocbHSHPParam.ComponentValue["ParamGrid.Inp_Param" + col + "[2]"] = record.BellShapeTA.ToString();
				m_ocbHSHPParam.ComponentValue["ParamGrid.Inp_Param" + col + "[3]"] = record.PostTA.ToString();
				m_ocbHSHPParam.ComponentValue["ParamGrid.Inp_Param" + col + "[4]"] = record.CornerFeedrate.ToString();
				m_ocbHSHPParam.ComponentValue["ParamGrid.Inp_Param" + col + "[5]"] = record.ArcRefFeedrate.ToString();
				if (Cnc.OptionProtect.isFunctionEnabled(39) != 0)
				{
					m_ocbHSHPParam.ComponentValue["ParamGrid.Inp_Param" + col + "[6]"] = record.RadialCmpsEnable.ToString();
				}

				// Description text is looked up by record index, so the resource keys run from P1
				// to P9.
				m_ocbHSHPParam.ComponentProperty["DescriptionGrid.DescriptLabel[" + col + "].Caption"] = ResMap.Lookup("Browser::HSHPParamData::Caption::DescriptLabel::P" + index.ToString());
				m_ocbHSHPParam.ComponentProperty["DescriptionGrid.WorkTypeLabel[" + col + "].Caption"] = ResMap.Lookup("Browser::HSHPParamData::Caption::WorkTypeLabel::P" + index.ToString());
				m_ocbHSHPParam.ComponentProperty["DescriptionGrid.CharLabel[" + col + "].Caption"] = ResMap.Lookup("Browser::HSHPParamData::Caption::CharLabel::P" + index.ToString());

			}
			return;
		}


		/// <summary>
		/// Empties every input and caption that UpdateScreen is about to write, so nothing from the
		/// previous page is left if a lookup or record read fails partway.
		/// </summary>
		void ClearPreviousValue()
		{
			for (int i = 1; i <= NUM_Column; ++i)
			{
				var col = i.ToString();

				m_ocbHSHPParam.ComponentValue["ParamGrid.Inp_Param" + col + "[1]"] = "";
				m_ocbHSHPParam.ComponentValue["ParamGrid.Inp_Param" + col + "[2]"] = "";
				m_ocbHSHPParam.ComponentValue["ParamGrid.Inp_Param" + col + "[3]"] = "";
				m_ocbHSHPParam.ComponentValue["ParamGrid.Inp_Param" + col + "[4]"] = "";
				m_ocbHSHPParam.ComponentValue["ParamGrid.Inp_Param" + col + "[5]"] = "";
				if (Cnc.OptionProtect.isFunctionEnabled(39) != 0)
				{
					m_ocbHSHPParam.ComponentValue["ParamGrid.Inp_Param" + col + "[6]"] = "";
				}

				m_ocbHSHPParam.ComponentProperty["DescriptionGrid.DescriptLabel[" + col + "].Caption"] = "";
				m_ocbHSHPParam.ComponentProperty["DescriptionGrid.WorkTypeLabel[" + col + "].Caption"] = "";
				m_ocbHSHPParam.ComponentProperty["DescriptionGrid.CharLabel[" + col + "].Caption"] = "";
			}
		}

		#endregion Function===========================================================


		#region OCBrowser Event Handlers==============================================

		/// <summary>
		/// Passes the browser's current hint line on to the screen's hint area.
		/// </summary>
		void OCB_HSHP_Parameter_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
		{
			RaisePutHint(null, new ScreenBase.HintEventArgs(m_ocbHSHPParam.HintLine));
		}

		/// <summary>
		/// Splits the focused component name into column and row. For "ParamGrid.Inp_Param2[4]",
		/// "Inp_Param" starts at 10, so the column is the text from 19 up to "[" at 20, which is
		/// "2". The row is the text between "[" and "]", which is "4". If parsing throws,
		/// m_szFocusField still changes but the column and row keep their earlier values.
		/// </summary>
		void OCB_HSHP_Parameter_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
		{
			try 
			{
				m_szFocusField = e.ComponentName;
				int colBeginIndex = m_szFocusField.IndexOf("Inp_Param");
				int rowBeginIndex = m_szFocusField.IndexOf("[");
				int rowEndIndex = m_szFocusField.IndexOf("]");
				m_szColField = m_szFocusField.Substring((colBeginIndex + 9), (rowBeginIndex - colBeginIndex - 9));
				m_szRowField = m_szFocusField.Substring(rowBeginIndex + 1, rowEndIndex - rowBeginIndex - 1);

			}
			catch
			{

			}
		}

		/// <summary>
		/// Without the EditHSHPParam right, the edit is marked handled and the input line is read
		/// instead, so the browser doesn't open its editor. Otherwise error messages are turned
		/// back on and the current text is saved for a possible restore.
		/// </summary>
		void OCB_HSHP_Parameter_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
		{
			if (!(Authority.AuthoManager.CheckActionValid("EditHSHPParam")))
			{
				RaiseReadInputLine();
				e.bHandled = true;
				return;
			}
			m_bIgnoreErrMsg = false;
			m_szOldValue = m_ocbHSHPParam.ComponentValue[m_szFocusField].ToString();
		}

		/// <summary>
		/// Writes the edited cell into its record. The record index comes from the page and column,
		/// as in UpdateScreen, and the row picks the field. Exceptions from parsing or from the
		/// record access are swallowed, so a failed edit leaves the record unchanged, and focus
		/// goes back to the browser either way.
		/// </summary>
		void OCB_HSHP_Parameter_OnEditorClose(object sender, OCBrowser.EditorCloseEventArgs e)
		{
			try 
			{
				string newValue = m_ocbHSHPParam.ComponentValue[m_szFocusField].ToString();
				newValue = newValue.Trim();

				// The vacant marker means no value was entered, so the cell gets its saved text
				// back and nothing is stored.
				if (Str.Equ(newValue, "Calleno.OpenCNC.Vacant"))
				{
					m_ocbHSHPParam.ComponentValue[m_szFocusField] = m_szOldValue;
					return;	// NOT store
				}

				int index = NUM_Column * (m_nCurremtPage - 1) + Num.FastIntParse(m_szColField);
				int row = Num.FastIntParse(m_szRowField);
				TPrecisionRecord record = Cnc.PrecisionRecord[index];

				switch (row)
				{
					case 1: // 401
						record.CuttingTA = Num.IntParse(newValue);
						break;
					case 2: // 402
						record.BellShapeTA = Num.IntParse(newValue);
						break;
					case 3: // 404
						record.PostTA = Num.IntParse(newValue);
						break;
					case 4: // 406
						record.CornerFeedrate = Num.IntParse(newValue);
						break;
					case 5: // 408
						record.ArcRefFeedrate = Num.IntParse(newValue);
						break;
					case 6: // 3808
						record.RadialCmpsEnable = Num.IntParse(newValue);
						break;
					default:
						break;
				}
				// The changed record is assigned back through the indexer, so Cnc receives the new
				// value.
				Cnc.PrecisionRecord[index] = record;
			}
			catch
			{

			}
			m_ocbHSHPParam.Focus();
		}

		/// <summary>
		/// Every browser error is marked handled. A message box is shown only while the user is
		/// editing, not while UpdateScreen is loading values.
		/// </summary>
		void OCB_HSHP_Parameter_OnErrorMessage(object sender, OCBrowser.ErrorMessageEventArgs e)
		{
			e.bHandled = true;
			if (m_bIgnoreErrMsg)
			{
				// Let Cnc to rewrite it original value.
			}
			else
			{
				ShowMessageBox.Show(e.ErrorMessageID, ResMap.Lookup("OCBrowser::WarningMsgBoxTitle"));
			}
			m_ocbHSHPParam.Focus();

		}

		#endregion OCBrowser Event Handlers===========================================

	}
}
