/*
 * Shows the controller's pending or historical alarms in a details list view, with the last array
 * element on top, and saves the chosen kind of alarm list to a text file. Menu actions registered
 * in the constructor switch between the two lists. Each switch sets the list mode, the text color
 * and the default save file name, then refills the list through RefreshAlarm. RefreshAlarm keeps
 * the array it filled from, and changeHelpFile maps the selected row back into that array to point
 * help at that alarm. A controller alarm-change event refreshes only the pending list, and only
 * while the screen is visible.
 */
using System;
using System.Windows.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
	using MMICommon;
	using Calleno.OpenCNC;

	/// <summary> This screen show alarm list and commands. </summary>

	internal class Scr_Alarm : ScreenBase
	{
		/// <summary>
		/// Tracks which list is shown: 1 means pending alarms, 2 means history. The save and
		/// refresh code branch on it, so it has to stay in step with the list that is on
		/// screen.
		/// </summary>
		private int m_nAlarmScreen = 1;
		/// <summary>
		/// Created in On_Init, which is also where the alarm and language handlers are subscribed,
		/// so those handlers only run once the list exists.
		/// </summary>
		private ListView m_Lst_AlarmList;
		/// <summary>
		/// Buttons for the overwrite prompt in DoSaveAlarm; only a Yes answer lets the save go on.
		/// </summary>
		private Frm_MMIMessageBox.InputButton m_buttons = Frm_MMIMessageBox.InputButton.YesNo;
		/// <summary>
		/// Default name offered by the save dialog. It is set only by the two show actions, so it
		/// stays null until one of them has run.
		/// </summary>
		private string m_szAlarmSaveFileName;
		/// <summary>
		/// The array the list was last filled from, in its original order. It is not replaced when
		/// a fetch returns null, but the list is then empty and changeHelpFile does not read it.
		/// </summary>
		private OpenCNC.TAlarmInfo[] m_ShownAlarmInfos;

		public Scr_Alarm()
		{
			ScreenName = "Alarm";
			this.m_szHelpFile = ScreenName;
			InitFenuActionDic();
		}

		protected internal override void SetChildFocus()
		{
			m_Lst_AlarmList.Focus();
		}

		protected override void On_Init()
		{
			m_Lst_AlarmList = new ListView();
			m_Lst_AlarmList.Location = new System.Drawing.Point(0,0);
			m_Lst_AlarmList.Size = new System.Drawing.Size(this.Width, this.Height + 20);
			// The 12-point base size is scaled by the configured stretch, so a stretch of 1.5
			// gives 18 points.
			m_Lst_AlarmList.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12.0f * (float)MMIConfig.ScreenStretch, System.Drawing.FontStyle.Regular);
			m_Lst_AlarmList.FullRowSelect = true;
			m_Lst_AlarmList.View = System.Windows.Forms.View.Details;
			m_Lst_AlarmList.Text = "Lst_AlarmList";
			m_Lst_AlarmList.BackColor = MMIConfig.ScrAlarmBackColor;
			m_Lst_AlarmList.ForeColor = MMIConfig.ScrAlarmForeColor;

			m_Lst_AlarmList.Parent = this;
			// A selection change stops the screen saver and moves the help target to the newly
			// selected alarm.
			m_Lst_AlarmList.SelectedIndexChanged += new EventHandler(Lst_AlarmList_SelectedIndexChanged);

			// Each width is a base pixel width times the horizontal stretch, truncated, so 50
			// becomes 75 at a stretch of 1.5. This column order must match the sub-item order in
			// AddAlarmListItem and the retitling order in Param_DoLanguageChange.
			m_Lst_AlarmList.Columns.Add(ResMap.Lookup("MMI::Alarm::ID"), (int)((50)* ReLayout.HStretch), HorizontalAlignment.Left);
			m_Lst_AlarmList.Columns.Add(ResMap.Lookup("MMI::Alarm::AlarmClass"), (int)((80)* ReLayout.HStretch), HorizontalAlignment.Left);
			m_Lst_AlarmList.Columns.Add(ResMap.Lookup("MMI::Alarm::AlarmID"), (int)((50)* ReLayout.HStretch), HorizontalAlignment.Center);
			m_Lst_AlarmList.Columns.Add(ResMap.Lookup("MMI::Alarm::AlarmTime"), (int)((180)* ReLayout.HStretch), HorizontalAlignment.Left);
			m_Lst_AlarmList.Columns.Add(ResMap.Lookup("MMI::Alarm::AlarmContent"), (int)((440)* ReLayout.HStretch), HorizontalAlignment.Left);

			Sys.CncEvent.CncAlarmChanged += new EventHandler(Cnc_OnAlarmChanged);
			Machine.Param.DoLanguageChange += new Machine.Param.LanguageChange(Param_DoLanguageChange);
		}
		protected override void On_Show()
		{
			try
			{
				// A failure while setting the title is shown in a message box instead of
				// propagating.
				PutMainTitle("STR::MMI::Alarm::Title");
			}catch(Exception ex)
			{
				ShowMessageBox.Show(ex.Message);
			}
		}

		private void ShowMenuAlarm(object sender, EventArgs e)
		{
			RaiseSwitchScreen();
			// Pending alarms are mode 1 but RefreshAlarm type 0; the two numbering schemes differ,
			// so both must be changed together.
			m_nAlarmScreen = 1;
			m_Lst_AlarmList.ForeColor = MMIConfig.ScrAlarmPendForeColor;
			this.RefreshAlarm(0,true);
			m_szAlarmSaveFileName = "Actalm.txt";
		}

		private void DoShowHistoryAlarm(object sender, EventArgs e)
		{
			RaiseSwitchScreen();
			// History is mode 2 and RefreshAlarm type 1, drawn in the normal foreground color
			// rather than the pending one.
			m_nAlarmScreen = 2;
			m_Lst_AlarmList.ForeColor = MMIConfig.ScrAlarmForeColor;
			this.RefreshAlarm(1,true);
			m_szAlarmSaveFileName = "Histalm.txt";
		}

		/// <summary>
		/// Asks for a destination under the external-device path, then fetches the list for the
		/// current mode again from the controller instead of reading the rows on screen. It
		/// confirms before overwriting an existing file and writes one line per alarm. Any
		/// exception, including a write failure, ends in a generic error message.
		/// </summary>
		private void DoSaveAlarm(object sender, EventArgs e)
		{
			string	strPaths = MMIApi.GetParamExternalDevice();
			// Stays empty if the mode is neither 1 nor 2.
			string strPromptTitle = "";

			if (m_nAlarmScreen == 1)
			{
				strPromptTitle = ResMap.Lookup("MMI::Alarm::PendingSave");
			}
			if (m_nAlarmScreen == 2)
			{
				strPromptTitle = ResMap.Lookup("MMI::Alarm::HistorySave");
			}

			try
			{
				string strDirPath;
				string strOkMsg;
				System.Windows.Forms.DialogResult dlgResult = FileDialogBox.ShowSave(strPromptTitle, strPaths, "*.*", m_szAlarmSaveFileName);
				if (dlgResult == DialogResult.OK)
				{
					// Fetched only after the dialog returns OK, so the file reflects the alarms at
					// save time. The array stays null for an unknown mode.
					OpenCNC.TAlarmInfo[] m_AlarmListArray = null;
					if(m_nAlarmScreen == 1)
					{
						m_AlarmListArray = Cnc.Alarm.GetPending();
					}
					if (m_nAlarmScreen == 2)
					{
						m_AlarmListArray = Cnc.Alarm.GetHistory();
					}
					if (System.IO.File.Exists(FileDialogBox.SelectedDirPath + "\\" + FileDialogBox.SelectedFileName))
					{
						strDirPath = FileDialogBox.SelectedFileName + ResMap.Lookup("MMI::Program::OverWrite");

						// Any answer other than Yes cancels without writing and returns focus to
						// the list.
						if ((ShowMessageBox.Show(strDirPath, strPromptTitle, m_buttons) != DialogResult.Yes))
						{
							m_Lst_AlarmList.Focus();
							return;
						}
					}

					// 存檔
					if (FileDialogBox.SelectedFileName.Length != 0)
					{
						// Opening the writer creates or truncates the file, so a null alarm array
						// still leaves an empty file behind.
						using (System.IO.StreamWriter file = new System.IO.StreamWriter(FileDialogBox.SelectedDirPath + "\\" + FileDialogBox.SelectedFileName))
						{
							if(m_AlarmListArray != null)
							{
								for (int nAlarmIndex = 0; nAlarmIndex < m_AlarmListArray.Length; nAlarmIndex++)
								{
									// Lines are written in array order, the reverse of the
									// on-screen order.
									file.WriteLine(MMIApi.AlarmInfo(true, m_AlarmListArray[nAlarmIndex]));
								}
							}

							file.Close();
						}

						// The success message appends the full saved path to the looked-up text.
						strOkMsg = ResMap.Lookup("MMI::Setup::LstCopyOk") + FileDialogBox.SelectedDirPath + "\\" + FileDialogBox.SelectedFileName;
						ShowMessageBox.Show(strOkMsg, strPromptTitle);
					}
					else
					{
						// An empty file name is rejected with a prompt instead of being written.
						ShowMessageBox.Show(ResMap.Lookup("MMI::InputCorrectName"), strPromptTitle);
					}
				}
				m_Lst_AlarmList.Focus();
			}
			catch
			{
				ShowMessageBox.Show("Error: ScrAlarm => DoSaveAlarm");
			}
		}
		/// <summary>
		/// Walks the selected indices and returns the last one, or -1 when nothing is selected;
		/// with a single selection that is the selected row.
		/// </summary>
		private int ListViewIndexValue()
		{
			System.Windows.Forms.ListView.SelectedIndexCollection S_Index = m_Lst_AlarmList.SelectedIndices;
			int Index = -1;

			for (int i = 0; i < S_Index.Count; i++)
			{
				Index = S_Index[i];
			}
			return Index;
		}
		private void InitFenuActionDic()
		{
			// The ShowMenuAlarm and DoShowPendingAlarm actions both open the pending view.
			AddAction("ShowMenuAlarm", new DoActionHandler(ShowMenuAlarm));
			AddAction("DoShowPendingAlarm", new DoActionHandler(ShowMenuAlarm));
			AddAction("DoShowHistoryAlarm", new DoActionHandler(DoShowHistoryAlarm));
			AddAction("DoSaveAlarm", new DoActionHandler(DoSaveAlarm));
		}
		private void Lst_AlarmList_SelectedIndexChanged(object sender, EventArgs e)
		{
			if(StopScreenSave != null)
			{
				StopScreenSave();
			}

			this.changeHelpFile();
		}
		/// <summary>
		/// Ignored while hidden or in history mode. The refresh passes false for focus so a
		/// background alarm change does not pull focus to the list.
		/// </summary>
		private void Cnc_OnAlarmChanged(object sender, EventArgs e)
		{
			if (!Visible)
			{
				return;
			}

			if (m_nAlarmScreen==2)
			{
				return;
			}

			this.RefreshAlarm(0,false);
		}
		private void Param_DoLanguageChange()
		{
			// No columns means On_Init has not built the list yet. Otherwise the five columns are
			// retitled in the order they were added.
			if (this.m_Lst_AlarmList.Columns.Count == 0)
			{
				return;
			}

			int nColumn = 0;
			this.m_Lst_AlarmList.Columns[nColumn++].Text = ResMap.Lookup("MMI::Alarm::ID");
			this.m_Lst_AlarmList.Columns[nColumn++].Text = ResMap.Lookup("MMI::Alarm::AlarmClass");
			this.m_Lst_AlarmList.Columns[nColumn++].Text = ResMap.Lookup("MMI::Alarm::AlarmID");
			this.m_Lst_AlarmList.Columns[nColumn++].Text = ResMap.Lookup("MMI::Alarm::AlarmTime");
			this.m_Lst_AlarmList.Columns[nColumn++].Text = ResMap.Lookup("MMI::Alarm::AlarmContent");
		}

		/// <summary>
		/// 新增Listviw資料到Listview
		/// </summary>
		private void AddAlarmListItem(ListView lvw_List, 
			string szID, 
			string szClassID, 
			string szAlarmID, 
			string szAlarmTime, 
			string szAlarmContent)
		{
			// The item's own text fills the first column; each sub-item added below fills the next
			// column in order.
			ListViewItem m_Item = new ListViewItem(szID);
			
			ListViewItem.ListViewSubItem i_Item = new ListViewItem.ListViewSubItem();
			i_Item.Text = szClassID;

			ListViewItem.ListViewSubItem d_Item = new ListViewItem.ListViewSubItem();
			d_Item.Text = szAlarmID;

			ListViewItem.ListViewSubItem t_Item = new ListViewItem.ListViewSubItem();
			t_Item.Text = szAlarmTime;

			ListViewItem.ListViewSubItem c_Item = new ListViewItem.ListViewSubItem();
			c_Item.Text = szAlarmContent;

			m_Item.SubItems.Add(i_Item);
			m_Item.SubItems.Add(d_Item);
			m_Item.SubItems.Add(t_Item);
			m_Item.SubItems.Add(c_Item);

			lvw_List.Items.Add(m_Item);
		}

		/// <summary>
		/// Type 0 loads pending alarms and any other value loads the history. The list is cleared
		/// and refilled from the last array element to the first, numbered from 1 in display order,
		/// and its first row is selected. With three alarms, array index 2 is shown as row "1" and
		/// index 0 as row "3".
		/// </summary>
		private void RefreshAlarm(int nAlarmType, bool bSetFocus)
		{
			try
			{
				int dataRawIndex;
				OpenCNC.TAlarmInfo[] TAlarmInfos;
				
				if(nAlarmType == 0)
				{
					TAlarmInfos = Cnc.Alarm.GetPending();
				}
				else
				{
					TAlarmInfos = Cnc.Alarm.GetHistory();
				}
				// A null result empties the list and points help back at the screen itself.
				if(TAlarmInfos == null)
				{
					m_Lst_AlarmList.Items.Clear();	

					this.changeHelpFile();			
					return ;
				}
				
				m_Lst_AlarmList.Items.Clear();

				// Stored before any row is added or selected, so a selection handler that runs
				// during the refill maps rows into this same array.
				m_ShownAlarmInfos = TAlarmInfos;
				// BeginUpdate and EndUpdate stop redrawing while the rows are rebuilt.
				m_Lst_AlarmList.BeginUpdate();
				for (int nAlarmIndex = TAlarmInfos.Length - 1; nAlarmIndex >= 0; nAlarmIndex--)
				{
					// The row number is the count before this row is added, plus one.
					dataRawIndex = m_Lst_AlarmList.Items.Count + 1;
					string AlarmClassTypeName  =  GetClassIDName(TAlarmInfos[nAlarmIndex].ClassID);

					string AlarmContentName    = MMIApi.AlarmInfo_Ex(false, false, TAlarmInfos[nAlarmIndex]);
					string AlarmIDDisplay      = this.GetAlarmIDDisplay(TAlarmInfos[nAlarmIndex].ClassID,TAlarmInfos[nAlarmIndex].AlarmID);
					// The time column shows a four-digit year, month, day and a 24-hour clock to
					// the second.
					this.AddAlarmListItem(m_Lst_AlarmList,
						               dataRawIndex.ToString(),
									   AlarmClassTypeName,
									   AlarmIDDisplay,
									   TAlarmInfos[nAlarmIndex].Time.ToString("yyyy/MM/dd HH:mm:ss"),
									   AlarmContentName);

				}
				m_Lst_AlarmList.EndUpdate();
				if(bSetFocus)
				{
					m_Lst_AlarmList.Focus();
				}

				if (m_Lst_AlarmList.Items.Count > 0)
				{
					// Row 0 holds the last array element. Selecting it raises
					// SelectedIndexChanged, and changeHelpFile is still called afterwards so an
					// empty list resets help too.
					m_Lst_AlarmList.Items[0].Selected = true;
				}
				this.changeHelpFile();
			}
			catch(Exception e)
			{
				// Any failure during the refill is reported in a message box with the exception
				// text.
				ShowMessageBox.Show("Error: ScrAlarm => RefreshAlarm" + e.Message);
			}
		}
		
		/// <summary>
		/// Points the help file and section at the selected alarm, or at the screen itself when the
		/// list is empty. The list is reversed, so row n maps to array index Length - n - 1. With 5
		/// alarms, row 0 maps to index 4. It uses the array the list was last filled from, so the
		/// two always have the same length.
		/// </summary>
		private void changeHelpFile()
		{
			if (m_Lst_AlarmList.Items.Count == 0)
			{
				m_szHelpFile = ScreenName;
				m_szHelpSection = "";
				return;
			}
			OpenCNC.TAlarmInfo[] TAlarmInfos = m_ShownAlarmInfos;
			int nIndex = ListViewIndexValue();

			// With no selection, help falls back to row 0, which is the last array element.
			if(nIndex < 0)
			{
				nIndex = 0;
			}
			TAlarmInfo info = TAlarmInfos[TAlarmInfos.Length - nIndex - 1];

			// The help file and section come from MMIApi.GetHelpData for the chosen alarm.
			CncHelpEventArgs datas = MMIApi.GetHelpData(info);
			this.m_szHelpFile = datas.HelpFile;
			this.m_szHelpSection =  datas.HelpSection;
		}

		// 得到錯誤Class名稱
		private string GetClassIDName(OpenCNC.EAlarmClassID ClassID)
		{
			// A class with no case below yields an empty string. Some labels differ from the enum
			// names, such as PLC shown as MLC.
			string strClassID = "";
			switch(ClassID)
			{
				case OpenCNC.EAlarmClassID.Compiler:
					strClassID = "Compiler";
					break;

				case OpenCNC.EAlarmClassID.Coordinate:
					strClassID = "Coordinate";
					break;

				case OpenCNC.EAlarmClassID.Macro:
					strClassID = "Macro";
					break;

				case OpenCNC.EAlarmClassID.Motion:
					strClassID = "Motion";
					break;

				case OpenCNC.EAlarmClassID.Operation:
					strClassID = "Operation";
					break;

				case OpenCNC.EAlarmClassID.PLC:
					strClassID = "MLC";
					break;

				case OpenCNC.EAlarmClassID.ProcedureHint:
					strClassID = "MLCHint";
					break;

				case OpenCNC.EAlarmClassID.Spindle:
					strClassID = "Spindle";
					break;

				case OpenCNC.EAlarmClassID.RobotAlarm:
					strClassID = "RobotAlarm";
					break;

				case OpenCNC.EAlarmClassID.RobotWarn:
					strClassID = "RobotWarning";
					break;

				case OpenCNC.EAlarmClassID.RobotCritical:
					strClassID = "RobotCritical";
					break;

				case OpenCNC.EAlarmClassID.Message:
					strClassID = "Message";
					break;

				case OpenCNC.EAlarmClassID.Servo:
					strClassID = "Servo";
					break;

				case OpenCNC.EAlarmClassID.SPLCA:
					strClassID = "SPLCA";
					break;
				case OpenCNC.EAlarmClassID.SRI:
					strClassID = "SRI";
					break;
				case OpenCNC.EAlarmClassID.BackgndExe:
					strClassID = "BackgndExe";
					break;

				case OpenCNC.EAlarmClassID.Drv_DELTA:
					strClassID = "Drv_DELTA";
					break;

				case OpenCNC.EAlarmClassID.Drv_M2_YASKAWA:
					strClassID = "Drv_M2_YASKAWA";
					break;

				case OpenCNC.EAlarmClassID.Drv_M2_CALLENO:
					strClassID = "Drv_M2_CALLENO";
					break;

				case OpenCNC.EAlarmClassID.Drv_M3_YASKAWA:
					strClassID = "Drv_M3_YASKAWA";
					break;

				case OpenCNC.EAlarmClassID.Drv_M3_CALLENO:
					strClassID = "Drv_M3_CALLENO";
					break;

				case OpenCNC.EAlarmClassID.Drv_ECAT_DELTA:
					strClassID = "Drv_ECAT_DELTA";
					break;

				case OpenCNC.EAlarmClassID.Drv_ECAT_PSONIC_ALM:
					strClassID = "Drv_ECAT_PSONIC_ALM";
					break;

				case OpenCNC.EAlarmClassID.Drv_ECAT_PSONIC_WARN:
					strClassID = "Drv_ECAT_PSONIC_WARN";
					break;

				case OpenCNC.EAlarmClassID.Drv_RTEX_PSONIC_ALM:
					strClassID = "Drv_RTEX_PSONIC_ALM";
					break;

				case OpenCNC.EAlarmClassID.Drv_RTEX_PSONIC_WARN:
					strClassID = "Drv_RTEX_PSONIC_WARN";
					break;

				case OpenCNC.EAlarmClassID.Drv_ECAT_SVTRONIX_ALM:
					strClassID = "Drv_ECAT_SVTRONIX_ALM";
					break;

				case OpenCNC.EAlarmClassID.Drv_ECAT_SVTRONIX_WRN:
					strClassID = "Drv_ECAT_SVTRONIX_WRN";
					break;

				case OpenCNC.EAlarmClassID.ROT:
					strClassID = "ROT";
					break;
				case OpenCNC.EAlarmClassID.LaserCtrl:
					strClassID = "LaserCtrl";
					break;
				case OpenCNC.EAlarmClassID.Station:
					strClassID = "Station";
					break;
				case OpenCNC.EAlarmClassID.Drv_ECAT_MITSU_ALM:
					strClassID = "Drv_ECAT_MITSU_ALM";
					break;

				case OpenCNC.EAlarmClassID.Drv_ECAT_MITSU_WRN:
					strClassID = "Drv_ECAT_MITSU_WRN";
					break;
				case OpenCNC.EAlarmClassID.CIP:
					strClassID = "CIP";
					break;
				case OpenCNC.EAlarmClassID.ENIP:
					strClassID = "ENIP";
					break;
			}

			return strClassID;
		}

		// 取得錯誤碼顯示
		private string GetAlarmIDDisplay(OpenCNC.EAlarmClassID ClassID, int nAlarmID)
		{
			string AlarmID;
			switch (ClassID)
			{
				case OpenCNC.EAlarmClassID.Servo:
				case OpenCNC.EAlarmClassID.Station:
				case OpenCNC.EAlarmClassID.Drv_DELTA:
				case OpenCNC.EAlarmClassID.Drv_M2_YASKAWA:
				case OpenCNC.EAlarmClassID.Drv_M2_CALLENO:
				case OpenCNC.EAlarmClassID.Drv_M3_YASKAWA:
				case OpenCNC.EAlarmClassID.Drv_M3_CALLENO:
				case OpenCNC.EAlarmClassID.Drv_ECAT_DELTA:
				case OpenCNC.EAlarmClassID.Drv_ECAT_PSONIC_WARN:
				case OpenCNC.EAlarmClassID.Drv_RTEX_PSONIC_WARN:
					// Hexadecimal with an h suffix, so 26 shows as 1Ah.
					AlarmID = nAlarmID.ToString("X") + "h";
					break;
				case OpenCNC.EAlarmClassID.Drv_ECAT_MITSU_ALM:
				case OpenCNC.EAlarmClassID.Drv_ECAT_MITSU_WRN:
					AlarmID = nAlarmID.ToString("X");
					// Hexadecimal with a point before the last digit, so 419 gives 1A3 and then
					// 1A.3.
					AlarmID = AlarmID.Insert(AlarmID.Length - 1, ".");
					break;
				case OpenCNC.EAlarmClassID.Drv_ECAT_PSONIC_ALM:
				case OpenCNC.EAlarmClassID.Drv_RTEX_PSONIC_ALM:
				   {
					// Decimal split before the last digit, so 123 shows as 12.3.
					int nHigh = nAlarmID / 10;
					int nLow = nAlarmID % 10;
					AlarmID = nHigh.ToString() + "." + nLow.ToString();
					break;
				}
				case OpenCNC.EAlarmClassID.Drv_ECAT_SVTRONIX_ALM:
				case OpenCNC.EAlarmClassID.Drv_ECAT_SVTRONIX_WRN:
				default:
					// These two classes are listed explicitly but share the plain decimal default,
					// so 42 shows as 42.
					AlarmID = nAlarmID.ToString();
					break;

			}

			return AlarmID;
		}
	}
}
