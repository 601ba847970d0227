/*
 * Keeps a log of machining runs on a CNC operator screen. Each row holds the program, start date
 * and time, work time, part count, comment and any extra schema-defined register values, and rows
 * are stored newest first in the user file Records.str. On_Init loads the column schema into
 * m_SchemaList, downloads Records.str from the controller in TCP mode, then loads and trims it and
 * restores the current run's details from the grid header. Selecting a main program, or the add
 * action, calls AddWorkRecord, which closes the current run into a new top row, starts a new run
 * through UpdateInfo, saves the file and uploads it in TCP mode. The last row is written as a
 * table-end marker on clear, on an empty load and each time the screen is shown; a 500 ms timer
 * refreshes the live work time and total part count, and the export action writes the rows as
 * tab-separated text.
 */
using System;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Threading;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC.Forms;


namespace Calleno.MMICommon
{
    /// <summary>
    /// Screen that owns the OCCycleEdit grid of work records and the per-run state (program,
    /// comment, start date and time) from which the next record is built.
    /// </summary>
    internal class Scr_WorkRecord : ScreenBase
    {
        /// <summary>
        /// Highest row index kept by PreventWorkRecordsOverLimit, so at most 501 rows (indices 0 to
        /// 500) survive a trim; the same value also sets the timer interval in milliseconds.
        /// </summary>
        private const int LIMITRecords = 500;

        /// <summary>
        /// Grid in browser mode that displays, holds and saves the records; each new record is
        /// inserted at row 0, so rows run newest first.
        /// </summary>
        private OCCycleEdit m_ocyWorkRecord;
        private Timer m_tmr_500ms;

        /// <summary>
        /// Full name of the program of the current run, written into the header by UpdateInfo and
        /// shortened by MainProgRepath for display and records.
        /// </summary>
        private string m_szCurFileName;
        private string m_szCurFileComment;
        /// <summary>
        /// Start date and time of the current run as short date and time strings, reset to now by
        /// UpdateInfo and restored from the header in On_Init.
        /// </summary>
        private string m_szStartDate;
        private string m_szStartTime;

        /// <summary>
        /// Visible row index last highlighted by OCY_WorkRecord_OnFocusChanged, or -1 before any
        /// highlight.
        /// </summary>
        private int m_nPreLineNo;
        /// <summary>
        /// Original row colours, captured on the first focus change from the L0_LineHeader
        /// component and used to restore a row when the highlight moves away.
        /// </summary>
        private string m_szOCY_BackColor;
        private string m_szOCY_ForeColor;

        /// <summary>
        /// Set by the send and download EventStopped callbacks; UploadWorkRecord and On_Init spin
        /// on them until the transfer ends.
        /// </summary>
        private bool m_bTCPFileSDStopCallBack;
        private bool m_bTCPFileDLStopCallBack;
        /// <summary>
        /// Current upload object, replaced on each UploadWorkRecord call.
        /// </summary>
        private OcApiTCP.FileSend m_WorkRecordSend;

        /// <summary>
        /// One column of the CycleEdit schema: its field name, the storage device string read by
        /// FormatLineXml (a first letter L or R, then a number), and its format text.
        /// </summary>
        private class SchemaInfo
        {
            public string FieldName = "";
            public string Storage = "";
            public string Format = "";

            public SchemaInfo(string _fieldname, string _storage, string _format)
            {
                FieldName = _fieldname;
                Storage = _storage;
                Format = _format;
            }
        };
        /// <summary>
        /// Columns in schema order, filled by InitSchemaInfo; this order sets the field order of
        /// record XML, the export columns and the components coloured by the row highlight.
        /// </summary>
        private List<SchemaInfo> m_SchemaList;

        /// <summary>
        /// Only sets defaults, because the grid and timer are created later in On_Init; the empty
        /// colour strings tell the focus handler that colours have not been captured yet.
        /// </summary>
        public Scr_WorkRecord()
        {
            m_szStartDate = "";
            m_szStartTime = "";
            m_szCurFileName = "";
            m_szCurFileComment = "";
            m_szOCY_BackColor = "";
            m_szOCY_ForeColor = "";
            m_nPreLineNo = -1;

            // Sets size and name, subscribes to the program-selection and CNC status events that
            // drive record adding, and binds the XML action names to their handlers.
            CreateScreen();

        } //end constructor

        /// <summary>
        /// Stops polling, grid refresh and the timer so nothing updates while hidden; On_Show turns
        /// them all back on.
        /// </summary>
        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            // Unregister Device Buffer
            UnRegisterPollingDevice();

            m_ocyWorkRecord.RefreshEnabled = false;
            m_tmr_500ms.Enabled = false;

        } //end On_Hide()

        internal protected override void SetChildFocus()
        {
            m_ocyWorkRecord.Focus();
            return;
        }

        /// <summary>
        /// TCP mode only: registers PLC bits 6, 7, 8, 39 and 40 for polling against the grid's
        /// window handle, then has the grid register its page update info.
        /// </summary>
        protected override void RegisterPollingDevice()
        {
            // Register Device for TCP mode
            if (!OcApiTCP.IsTCPMode())
            {
                return;
            }

            List<CncDeviceObject> RegisterList = new List<CncDeviceObject>();
            RegisterList.Add(new CncDeviceObject(EDevice_Type.PLCBit, 6));
            RegisterList.Add(new CncDeviceObject(EDevice_Type.PLCBit, 7));
            RegisterList.Add(new CncDeviceObject(EDevice_Type.PLCBit, 8));
            RegisterList.Add(new CncDeviceObject(EDevice_Type.PLCBit, 39));     // for work time
            RegisterList.Add(new CncDeviceObject(EDevice_Type.PLCBit, 40));     // for work time

            Cnc.RegisterDeviceBuffer(m_ocyWorkRecord.Handle, RegisterList);  // bit buffer

            m_ocyWorkRecord.RegisterPageUpdateInfo();

        } //end RegisterPollingDevice()

        /// <summary>
        /// Mirror of RegisterPollingDevice; outside TCP mode nothing was registered, so nothing is
        /// released.
        /// </summary>
        protected override void UnRegisterPollingDevice()
        {
            // Unregister Device for TCP mode
            if (!OcApiTCP.IsTCPMode())
            {
                return;
            }

            Cnc.UnRegisterDeviceBuffer(m_ocyWorkRecord.Handle);  // bit buffer

        } //end UnRegisterPollingDevice()

        /// <summary>
        /// Closes the current run into a record and starts a new run. A record is built only when R
        /// register 1000 is above zero, and it uses the start date, time and comment still held
        /// from the previous run, so it must be formatted before UpdateInfo overwrites them. Empty
        /// FileName or FileComment keeps the previous program or comment.
        /// </summary>
        public void AddWorkRecord(string FileName, string FileComment)
        {
            if (Cnc.PLC.RRegister[1000] > 0)
            {
                // Trims first without uploading, since the upload at the end of this method sends
                // the file once anyway.
                PreventWorkRecordsOverLimit(false); //不用上傳，下面在update info的時候會處理與串tcp uploadWorkRecord
                MMI_Thread.Sleep(100);

                // The polled value 40 is read as seconds of work time and turned into h:mm:ss by
                // GetWorkTime.
                int nWorkTime;
                string szNewLine;
                //append 1 record
                nWorkTime = Cnc.State.Polling(40);
                m_ocyWorkRecord.InsertCycle(0, "CycleEdit");
                m_ocyWorkRecord.Update();
                // The program name comes from m_szCurFileName, which still names the program that
                // just ran; isCustomize true fills the extra schema columns from their L or R
                // devices.
                szNewLine = FormatLineXml(MainProgRepath(), m_szStartDate, m_szStartTime, GetWorkTime(nWorkTime), m_ocyWorkRecord.ComponentProperty["Dis_PartCount.Value"], m_szCurFileComment, true);

                m_ocyWorkRecord.LineXml[0] = szNewLine;
            }

            // Runs whether or not a record was added, so the start time is reset to now and the
            // new program and comment are shown and stored in the header before the save.
            UpdateInfo(FileName, FileComment); 

            //save record to file
            m_ocyWorkRecord.SaveCycleFile(Paths.Dir.User + @"\Records.str");

            // In TCP mode this sends the saved file to the controller and blocks until the
            // transfer callback fires.
            UploadWorkRecord();

        } //end AddWorkRecord()


        /// <summary>
        /// Builds the grid and timer, loads schema and page, syncs Records.str with the controller
        /// in TCP mode, loads and trims the records and restores the current run from the header.
        /// InitSchemaInfo must run before TableEndXml and any record formatting, because both index
        /// m_SchemaList.
        /// </summary>
        protected override void On_Init()
        {
            // create controls and set its property
            m_ocyWorkRecord = new OCCycleEdit();
            m_tmr_500ms = new Timer();

            AddBrowserControlIntoScreen(m_ocyWorkRecord);

            m_ocyWorkRecord.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocyWorkRecord.Header = "";
            m_ocyWorkRecord.Location = ReLayout.Point(0, 0);
            m_ocyWorkRecord.Size = new System.Drawing.Size(Width, Height);
            m_ocyWorkRecord.RefreshEnabled = false;
            m_ocyWorkRecord.Text = "m_ocyWorkRecord";

            // Focus changes drive the row highlight, and edit requests are swallowed so the grid
            // stays read-only.
            m_ocyWorkRecord.OnFocusChanged += OCY_WorkRecord_OnFocusChanged;
            m_ocyWorkRecord.OnRequestEdit += OCY_WorkRecord_OnRequestEdit;

            m_ocyWorkRecord.OpMode = OCCycleEdit.EOpMode.Browser;

            // The timer interval takes the value 500 from LIMITRecords, so it ticks every 500 ms.
            m_tmr_500ms.Interval = LIMITRecords;
            m_tmr_500ms.Enabled = false;
            m_tmr_500ms.Tick += tmr_500ms_Tick;

            //initial some data
            m_szStartDate = System.DateTime.Now.Date.ToShortDateString();
            // Start date and time default to now for a first start and are replaced below when the
            // saved file has a header.
            m_szStartTime = System.DateTime.Now.ToShortTimeString();
            // Current program as sub-directory plus the program the CNC reports; header parsing
            // below does not overwrite it.
            m_szCurFileName = SubDirPath() + Cnc.State.CurrentExeProgram(1);
            // InitSchemaInfo reads this same schema path right after the page loads, so export
            // headers and highlight component names follow its fields.
            m_ocyWorkRecord.CycleSchema = Paths.Res.RePath(@"\Common\Schema\Schema_WorkRecord.xml");
            m_ocyWorkRecord.LoadPage(Paths.Res.RePath(@"Screen\WorkRecord\Brw_WorkRecord_Main.xml"), true);

            //Add this section for support multi-language properly
            InitSchemaInfo(m_ocyWorkRecord.CycleSchema);

            //Load Work Record
            Disk.Dir.CheckAndCreate(Paths.Dir.User);

            // In TCP mode the controller's copy is first downloaded over the local file; the loop
            // blocks until WorkRecordDownload_EventStopped sets the flag. The local file is loaded
            // below even when the download failed.
            if (OcApiTCP.IsTCPMode())
            {
                /* File Download */
                OcApiTCP.FileDownload WorkRecordDownload = new OcApiTCP.FileDownload();
                WorkRecordDownload.EventStopped += WorkRecordDownload_EventStopped;
                m_bTCPFileDLStopCallBack = false;
                WorkRecordDownload.Start(Paths.Dir.User + @"\Records.str", Paths.CncDir.User + @"\Records.str");
                while (m_bTCPFileDLStopCallBack == false) //wait for callback event
                {
                    MMI_Thread.Sleep(1);
                }
            }
            // After loading, a trim runs that also uploads the file when it deleted rows.
            m_ocyWorkRecord.LoadCycleFile(Paths.Dir.User + @"\Records.str");

            //修正此檔案若已超過Records.str(500)就進行刪減(只刪減掉超過部分)
            PreventWorkRecordsOverLimit(true);

            //Parsing the header
            string szHeader;
            // UpdateInfo writes the header as "date;time;file;comment"; parts 0, 1 and 3 restore
            // the run, while the file part is not used because m_szCurFileName already comes from
            // the CNC. Parsing expects all four parts.
            szHeader = m_ocyWorkRecord.Header;
            if (szHeader.Length != 0)
            {
                string[] ParsedItem;
                ParsedItem = szHeader.Split(";".ToCharArray());
                m_szStartDate = ParsedItem[0].Trim();
                m_szStartTime = ParsedItem[1].Trim();
                m_szCurFileComment = ParsedItem[3].Trim();

                m_ocyWorkRecord.ComponentProperty["Lab_CurProgram.Caption"] = MainProgRepath();
                m_ocyWorkRecord.ComponentProperty["Lab_CurComment.Caption"] = m_szCurFileComment;
                m_ocyWorkRecord.ComponentProperty["Lab_StartDateTime.Caption"] = m_szStartDate + " " + m_szStartTime;
            }

            // An empty file gets a single table-end row, which is saved and uploaded so that
            // On_Show has a last row to overwrite.
            if (m_ocyWorkRecord.Length == 0)
            {
                m_ocyWorkRecord.InsertCycle(0, "CycleEdit");
                m_ocyWorkRecord.LineXml[0] = TableEndXml();
                m_ocyWorkRecord.SaveCycleFile(Paths.Dir.User + @"\Records.str");

                UploadWorkRecord();
            }

            // Fits the grid into the client area now that it exists.
            OnResize(null);

        } //end On_Init()

        protected override void On_Show()
        {
            // Register Device Buffer
            RegisterPollingDevice();

            // Polling is re-registered above, then the last row is rewritten as the table-end
            // marker; this needs at least one row, which On_Init and ClearWorkRecord provide.
            PutTitleString(ResMap.Lookup("MMI::WorkRecord::Title"));
            m_ocyWorkRecord.LineXml[m_ocyWorkRecord.Length - 1] = TableEndXml();

            m_ocyWorkRecord.Focus();
            // Resumes the refresh and the timer that On_Hide stopped.
            m_ocyWorkRecord.RefreshEnabled = true;

            m_tmr_500ms.Enabled = true;

        } //end On_Show()

        /// <summary>
        /// m_ocyWorkRecord is null before On_Init, so a resize arriving earlier only reaches the
        /// base class.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            Rectangle CanvasRange = GetClientRect();

            if (null != m_ocyWorkRecord)
            {
                m_ocyWorkRecord.Location = new Point(CanvasRange.X, CanvasRange.Y );
                m_ocyWorkRecord.Size = new Size(CanvasRange.Width, CanvasRange.Height);

            }

            base.OnResize(e);

        } //end OnSize()

        /// <summary>
        /// Each tick shows the live work time from polled value 39 and the total part count
        /// reported by the CNC.
        /// </summary>
        void tmr_500ms_Tick(object sender, EventArgs e)
        {
            string szWorkTime;
            int nWorkTime;

            nWorkTime = Cnc.State.Polling(39);
            szWorkTime = GetWorkTime(nWorkTime);
            m_ocyWorkRecord.ComponentProperty["Lab_WorkTime.Caption"] = szWorkTime;

            //---- Total Count
            m_ocyWorkRecord.ComponentProperty["Lab_TotalPartCount.Caption"] = Cnc.GetTotalPartCountNumber().ToString();
        }

        /// <summary>
        /// Splits a count of seconds into hours, minutes and seconds; hours are neither wrapped nor
        /// padded. For 3725: 3725 % 60 = 5, 3725 / 60 = 62 and 62 % 60 = 2, 62 / 60 = 1, giving
        /// "1:02:05".
        /// </summary>
        private string GetWorkTime(int nWorkTime)
        {
            int nHour, nMinute, nSecond;

            nSecond = nWorkTime % 60;
            nMinute = (nWorkTime / 60) % 60;
            nHour = (nWorkTime / 60) / 60;

            return nHour.ToString() + ":" + nMinute.ToString("00") + ":" + nSecond.ToString("00");

        } //end GetWorkTime()

        private void CreateScreen()
        {
            // Runs from the constructor, before On_Init creates the grid, so it only sets screen
            // properties and wires events and actions.
            ClientSize = ReLayout.Size(560, 320);

            ScreenName = "WorkRecord";
            CloseButtonVisible = false;

            MMIApi.DoSelectedMainProgram += MMIApi_DoSelectedMainProgram;
            Sys.CncEvent.CncStatusChanged += Cnc_OnCncStatusChanged;

            //Add Actions, the first parameter is the Action Name defined in XML,
            //and the next one is the function handler define by user.
            AddAction("DoShowWorkRecord", DoShowWorkRecord);
            // The first argument of each AddAction must match an action name used in the screen
            // XML.
            AddAction("DoExitWorkRecord", DoExitWorkRecord);
            AddAction("DoAddWorkRecord", DoAddWorkRecord);
            AddAction("DoClearWorkRecord", DoClearWorkRecord);
            AddAction("DoSaveWorkRecord", DoSaveWorkRecord);

            m_szHelpFile = ScreenName;

        } //end CreateScreen()


        private void DoShowWorkRecord(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
        }

        private void DoExitWorkRecord(object sender, EventArgs e)
        {
            RaiseBackPreScreen();
        }

        /// <summary>
        /// Manual add with no new program: the empty arguments keep the current program and
        /// comment. Clearing bWorkRecordAccess means the next program selection only refreshes the
        /// run details until the CNC reports READY again.
        /// </summary>
        private void DoAddWorkRecord(object sender, EventArgs e)
        {
            AddWorkRecord("", "");
            Cnc.bWorkRecordAccess = false;
        }

        /// <summary>
        /// Asks for confirmation, then replaces all records with a single table-end row and reloads
        /// the grid from the saved file.
        /// </summary>
        private void DoClearWorkRecord(object sender, EventArgs e)
        {
            string szTitle = ResMap.Lookup("MMI::WorkRecord::Title");
            string szMessage = ResMap.Lookup("MMI::ClearWorkRecord");
            Frm_MMIMessageBox.InputButton btn = Frm_MMIMessageBox.InputButton.YesNo;
            if (ShowMessageBox.Show(szMessage, szTitle, btn) != System.Windows.Forms.DialogResult.Yes)
            {
                return;
            }

            ClearWorkRecord();
            m_ocyWorkRecord.LoadCycleFile(Paths.Dir.User + @"\Records.str");
        }

        /// <summary>
        /// Exports to a file the user picks on the external device; only the OK result does
        /// anything, and an existing file is overwritten only after a Yes.
        /// </summary>
        private void DoSaveWorkRecord(object sender, EventArgs e)
        {
            string szDevice = MMIApi.GetParamExternalDevice();

            string szCaption = ResMap.Lookup("MMI::WorkRecord::Title");
            string szMessage = "";
            Frm_MMIMessageBox.InputButton btn = Frm_MMIMessageBox.InputButton.YesNo;

            DialogResult Result;
            Result = FileDialogBox.ShowSave(szCaption, szDevice, "*.*", "WorkRec.txt");
            switch (Result)
            {
                case DialogResult.OK:
                    if (File.Exists(FileDialogBox.SelectedDirPath + @"\" + FileDialogBox.SelectedFileName))
                    {
                        szMessage = FileDialogBox.SelectedFileName + ResMap.Lookup("MMI::Program::OverWrite");
                        if (ShowMessageBox.Show(szMessage, szCaption, btn) != DialogResult.Yes)
                        {
                            return;
                        }
                    }

                    // An empty name or a missing directory shows a prompt for a correct name
                    // instead of exporting.
                    if (FileDialogBox.SelectedFileName.Length != 0 && Directory.Exists(FileDialogBox.SelectedDirPath) == true)
                    {
                        ExportWorkRecord(FileDialogBox.SelectedDirPath + @"\" + FileDialogBox.SelectedFileName);
                    }
                    else
                    {
                        szMessage = ResMap.Lookup("MMI::InputCorrectName");
                        ShowMessageBox.Show(szMessage, szCaption);
                    }
                    break;
            }
            m_ocyWorkRecord.Focus();
        } //end DoSaveWorkRecord()

        /// <summary>
        /// Raised when a main program is selected. When bWorkRecordAccess is set, which
        /// Cnc_OnCncStatusChanged does on READY, the previous run is closed into a record;
        /// otherwise the run details just switch to the new program. In both cases the program's
        /// first line is used as its comment.
        /// </summary>
        private void MMIApi_DoSelectedMainProgram(object sender, MMIApi.MainProgramEventArgs e)
        {
            if (!Cnc.bWorkRecordAccess)
            {
                UpdateInfo(e.MainProgram, ReadFirstLineComment(e.MainProgram));
            }
            else
            {
                AddWorkRecord(e.MainProgram, ReadFirstLineComment(e.MainProgram));
            }
        }
        private void Cnc_OnCncStatusChanged(object sender, EventArgs e)
        {
            // Only the READY status changes anything; other statuses leave the flag as it was.
            if (Cnc.State.CncStatus == Cnc.ECncStatus.READY)
            {
                Cnc.bWorkRecordAccess = true;
            }
        }

        /// <summary>
        /// Returns the file's first line, or null when the file is empty because ReadLine is at the
        /// end of the stream; opening or reading errors return the empty string. UpdateInfo treats
        /// both null and empty as no comment.
        /// </summary>
        private string ReadFirstLineComment(string szFilePath)
        {
            string StrLine;
            StreamReader srSteamFile = null;

            try
            {
                StrLine = "";
                srSteamFile = new StreamReader(szFilePath);
                if (null != srSteamFile)
                {
                    StrLine = srSteamFile.ReadLine();  //read the first line
                    srSteamFile.Close();
                }

                return StrLine;
            }
            catch
            {
                if (null != srSteamFile)
                {
                    srSteamFile.Close();
                }
                return "";
            }
        }

        private void OCY_WorkRecord_OnFocusChanged(object sender, OCCycleEdit.BrowserEventArgs e)
        {
            int n;
            string szLineNo;
            int nLineShow;

            // Colours are captured once, before any highlight has changed them.
            if (m_szOCY_BackColor.Length == 0)
            {
                m_szOCY_BackColor = m_ocyWorkRecord.ComponentProperty["L0_LineHeader.BackColor"];
            }
            if (m_szOCY_ForeColor.Length == 0)
            {
                m_szOCY_ForeColor = m_ocyWorkRecord.ComponentProperty["L0_LineHeader.ForeColor"];
            }
            nLineShow = m_ocyWorkRecord.LineNo - m_ocyWorkRecord.TopLine;

            //Restore the Pre Color
            if (m_nPreLineNo != -1)
            {
                szLineNo = m_nPreLineNo.ToString();
                for (n = 0; n < m_SchemaList.Count; n++)
                {
                    m_ocyWorkRecord.ComponentProperty["L" + szLineNo + "_" + m_SchemaList[n].FieldName + ".BackColor"] = m_szOCY_BackColor;
                    m_ocyWorkRecord.ComponentProperty["L" + szLineNo + "_" + m_SchemaList[n].FieldName + ".ForeColor"] = m_szOCY_ForeColor;
                }
            }

            //Modify the Color
            szLineNo = ((int)nLineShow).ToString();
            for (n = 0; n < m_SchemaList.Count; n++)
            {
                m_ocyWorkRecord.ComponentProperty["L" + szLineNo + "_" + m_SchemaList[n].FieldName + ".BackColor"] = "255,255,0";
                m_ocyWorkRecord.ComponentProperty["L" + szLineNo + "_" + m_SchemaList[n].FieldName + ".ForeColor"] = "0,0,255";
            }
            m_nPreLineNo = nLineShow;
        } //end OCY_WorkRecord_OnFocusChanged()

        /// <summary>
        /// Marks every edit request as handled so the browser grid stays read-only.
        /// </summary>
        private void OCY_WorkRecord_OnRequestEdit(object sender, OCCycleEdit.RequestEditEventArgs e)
        {
            e.bHandled = true; //prevent edit on browser
        }

        /// <summary>
        /// Deletes row 0 once per existing row, which empties the grid whatever the count, then
        /// leaves a single table-end row, saves and uploads.
        /// </summary>
        private void ClearWorkRecord()
        {
            int l_nLength;
            int n;
            l_nLength = m_ocyWorkRecord.Length;

            for (n = 0; n < l_nLength; n++)
            {
                m_ocyWorkRecord.DeleteCycle(0);
            }
            m_ocyWorkRecord.InsertCycle(0, "CycleEdit");
            m_ocyWorkRecord.LineXml[0] = TableEndXml();
            m_ocyWorkRecord.SaveCycleFile(Paths.Dir.User + @"\Records.str");

            UploadWorkRecord();
        } //end ClearWorkRecord()


        /// <summary>
        /// This function is prevent Work Record's quanlity is over LimitRecord
        /// </summary>
        /// <param name="isNeedUploadWorkRecord"></param>
        private void PreventWorkRecordsOverLimit(bool isNeedUploadWorkRecord)
        {
            // Keeps only indices 0 to LIMITRecords by deleting from the end, where the oldest rows
            // sit. With 503 rows, nLength is 502, so indices 502 and 501 are deleted and 501 rows
            // remain. Nothing is saved or uploaded when no trim is needed.
            int nLength = m_ocyWorkRecord.Length - 1;
            if (nLength <= LIMITRecords)
            {
                return;
            }
            
            nLength = m_ocyWorkRecord.Length - 1;
            for (int i = nLength; i > LIMITRecords; i--)
            {
                m_ocyWorkRecord.DeleteCycle(i);
            }
            m_ocyWorkRecord.SaveCycleFile(Paths.Dir.User + @"\Records.str");

            if (isNeedUploadWorkRecord)
            {
                UploadWorkRecord();
            }
        }

        /// <summary>
        /// Writes tab-separated text: a header row of localized column names after the number
        /// column, then one line per grid row numbered from 0, the final table-end row included.
        /// Any exception closes the writer and shows the error text instead of the success message.
        /// </summary>
        private void ExportWorkRecord(string szExportFilePath)
        {
            string szWorkData;
            string szContext;
            string szResMap;
            int n;

            StreamWriter swFile = null;

            //Init output file
            try
            {
                swFile = new StreamWriter(szExportFilePath, false);

                //Output Header
                szContext = ResMap.Lookup("MMI::WorkRecord::No") + "\t";
                for (int i = 0; i < m_SchemaList.Count; i++)
                {
                    szContext += ResMap.Lookup("MMI::WorkRecord::" + m_SchemaList[i].FieldName) + "\t";
                }

                swFile.WriteLine(szContext);

                for (n = 0; n < m_ocyWorkRecord.Length; n++)
                {
                    szWorkData = m_ocyWorkRecord.LineXml[n];
                    szContext = n.ToString() + "\t" + TranslateWorkData(szWorkData);
                    swFile.WriteLine(szContext);
                }
                swFile.Close();

                //Show output OK message
                szResMap = ResMap.Lookup("MMI::WorkRecord::ExportTo");
                ShowMessageBox.Show(szResMap + @"\" + szExportFilePath, ResMap.Lookup("MMI::WorkRecord::Title"));
            }
            catch (Exception err)
            {
                if (swFile != null)
                {
                    swFile.Close();
                }
                ShowMessageBox.Show("Error: Output WorkRecord Err : " + err.Message);
            }
        } //end ExportWorkRecord()

        /// <summary>
        /// TCP mode only: sends the local Records.str to a fixed path on the controller and blocks
        /// the calling thread, sleeping 1 ms per check, until WorkRecordSend_EventStopped sets the
        /// flag.
        /// </summary>
        private void UploadWorkRecord()
        {
            if (!OcApiTCP.IsTCPMode())
            {
                return;
            }

            m_WorkRecordSend = new OcApiTCP.FileSend();
            m_WorkRecordSend.EventStopped += WorkRecordSend_EventStopped;
            string SrcName;
            string DesName;
            SrcName = Paths.Dir.User + @"\Records.str";
            DesName = @"\DiskC\ServerTmp\Tmp\User\Records.str";
            m_bTCPFileSDStopCallBack = false;
            m_WorkRecordSend.Start(SrcName, DesName);
            while (m_bTCPFileSDStopCallBack == false) //wait for callback event
            {
                MMI_Thread.Sleep(1);
            }
            return;
        }

        private void WorkRecordSend_EventStopped(OcApiTCP.TErrorCode ErrorNo)
        {
            // The flag is set first so the waiting loop ends whatever the result; a successful
            // send is followed by an install with UpdateDataModel, and a failure in either step
            // shows the sync failure message.
            m_bTCPFileSDStopCallBack = true;

            if (ErrorNo == OcApiTCP.TErrorCode.OK)
            {
                OcApiTCP.TModifyError Result;
                Result = OcApiTCP.Install(OcApiTCP.TModifyMethods.UpdateDataModel);
                if (Result == OcApiTCP.TModifyError.OK)
                {
                    return;
                }
            }

            ShowMessageBox.Show(ResMap.Lookup("MMI::RefAutoFileAssign::SynFileFail"));
        }

        private void WorkRecordDownload_EventStopped(OcApiTCP.TErrorCode ErrorNo)
        {
            // Same pattern for the download in On_Init, but with no install step.
            m_bTCPFileDLStopCallBack = true;

            if (ErrorNo != OcApiTCP.TErrorCode.OK)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::RefAutoFileAssign::SynFileFail"));
            }

        }


        /// <summary>
        /// Builds the marker row: a CycleEdit cycle whose only field is the first schema column
        /// holding the localized table-end caption. It needs at least one schema field.
        /// </summary>
        private string TableEndXml()
        {
            string Xml;
            string szColumnName;

            //use table name to find table end string
            szColumnName = m_SchemaList[0].FieldName;

            string szCaption;
            szCaption = ResMap.Lookup("MMI::WorkRecord::TableEnd");

            Xml = @"<Cycle Name=""CycleEdit"">";
            Xml = Xml + @"<Field Name=""" + szColumnName + @""" Value=""" + szCaption + @"""/>"; ;
            Xml = Xml + @"</Cycle>";

            return Xml;
        }

        /// <summary>
        /// Escapes the five XML special characters so a comment can sit inside a Value attribute;
        /// for example a&lt;"b" becomes a&amp;lt;&amp;quot;b&amp;quot;.
        /// </summary>
        private string TranslateComment(string szComment)
        {
            int i;
            string ch;
            string szTranslate;

            szTranslate = "";

            for (i = 0; i < szComment.Length; i++)
            {
                ch = szComment.Substring(i, 1);
                switch (ch)
                {
                    case "&":
                        szTranslate = szTranslate + "&amp;";
                        break;
                    case "<":
                        szTranslate = szTranslate + "&lt;";
                        break;
                    case ">":
                        szTranslate = szTranslate + "&gt;";
                        break;
                    case "'":
                        szTranslate = szTranslate + "&apos;";
                        break;
                    case "\"":
                        szTranslate = szTranslate + "&quot;";
                        break;
                    default:
                        szTranslate = szTranslate + ch;
                        break;
                }
            }

            return szTranslate;
        } // end TranslateComment()

        /// <summary>
        /// Builds one record row as CycleEdit XML with one Field per schema column in schema order.
        /// The six known columns take the passed values, and only the comment is escaped; any other
        /// column is read from its storage device when isCustomize is true and left empty
        /// otherwise.
        /// </summary>
        private string FormatLineXml(string szProgName, string szStartDate, string szStartTime, string szTotalTime, string szPartCount, string szComment, bool isCustomize)
        {
            string Xml;
            int nDevNo;
            string szColumnName;
            string szDevice;
            string szValue;
            string szFormat;
            double dbPoint;
            int nA;
            string szA;

            Xml = "<Cycle Name=\"CycleEdit\">";

            for (int i = 0; i < m_SchemaList.Count; i++)
            {
                szColumnName = m_SchemaList[i].FieldName;
                szValue = "";
                switch (szColumnName)
                {
                    case "Col_ProgName":
                        szValue = szProgName;
                        break;
                    case "Col_StartDate":
                        szValue = szStartDate;
                        break;
                    case "Col_StartTime":
                        szValue = szStartTime;
                        break;
                    case "Col_TotalTime":
                        szValue = szTotalTime;
                        break;
                    case "Col_PartCount":
                        szValue = szPartCount;
                        break;
                    case "Col_Comment":
                        szValue = TranslateComment(szComment);
                        break;
                    default:
                        if (!isCustomize)
                        {
                            szValue = "";
                            break;
                        }
                        szDevice = m_SchemaList[i].Storage;
                        try
                        {
                            // Storage starting with L reads Cnc.RegistryVar and R reads the PLC R
                            // registers, numbered by the rest of the string. Any other first
                            // letter, an empty storage or a failing conversion leaves the value
                            // empty, because the exception is swallowed before szValue is
                            // assigned.
                            switch (szDevice[0])
                            {
                                case 'L':
                                    nDevNo = Convert.ToInt32(szDevice.Substring(1));
                                    szFormat = m_SchemaList[i].Format.ToLower();
                                    // Formats containing "long" or "double" are numeric; an "f"
                                    // with a digit count after ":" scales the raw integer down.
                                    // For "long:3f", ':' is at 4 and 'f' at 6, so nA = 1, szA =
                                    // "3", dbPoint = 1000, and a raw 12345 becomes 12.345. Other
                                    // formats read the device as a string.
                                    if ((szFormat.IndexOf("long") > -1) || (szFormat.IndexOf("double") > -1))
                                    {
                                        if (szFormat.IndexOf("f") > -1)
                                        {
                                            nA = szFormat.IndexOf("f") - szFormat.IndexOf(":") - 1;
                                            szA = szFormat.Substring(szFormat.IndexOf(":") + 1, nA);
                                            dbPoint = Math.Pow(10, Convert.ToDouble(szA));
                                            szValue = Convert.ToString(((double)Cnc.RegistryVar[nDevNo]) / dbPoint);
                                        }
                                        else
                                        {
                                            szValue = Convert.ToString(Cnc.RegistryVar[nDevNo]);
                                        }
                                    }
                                    else
                                    {
                                        szValue = Cnc.RegistryVar.GetString(nDevNo);
                                    }
                                    break;
                                // Same rules as the L case, reading the PLC R registers instead.
                                case 'R':
                                    nDevNo = Convert.ToInt32(szDevice.Substring(1));
                                    szFormat = m_SchemaList[i].Format.ToLower();
                                    if ((szFormat.IndexOf("long") > -1) || (szFormat.IndexOf("double") > -1) )
                                    {
                                        if (szFormat.IndexOf("f") > -1)
                                        {
                                            nA = szFormat.IndexOf("f") - szFormat.IndexOf(":") - 1;
                                            szA = szFormat.Substring(szFormat.IndexOf(":") + 1, nA);
                                            dbPoint = Math.Pow(10, Convert.ToDouble(szA));
                                            szValue = Convert.ToString(((double)Cnc.PLC.RRegister[nDevNo]) / dbPoint);
                                        }
                                        else
                                        {
                                            szValue = Convert.ToString(Cnc.PLC.RRegister[nDevNo]);
                                        }
                                    }
                                    else
                                    {
                                        szValue = Cnc.PLC.RRegister.GetString(nDevNo);
                                    }
                                    break;
                            }
                        }
                        catch
                        {
                        }
                        break;
                }

                Xml = Xml + "<Field Name=\"" + szColumnName + "\" Value=\"" + szValue + "\"/>";
            }
            Xml = Xml + "</Cycle>";

            return Xml;
        } //end FormatLineXml()

        /// <summary>
        /// Turns one row's XML into its field values joined by tabs in schema column order, with a
        /// single space standing for any column the row lacks. It returns at the first closing
        /// Cycle tag and gives the empty string when parsing fails or no such tag is reached.
        /// </summary>
        private string TranslateWorkData(string szWorkData)
        {
            int nSeq;
            StringReader sWorkData = new StringReader(szWorkData);
            string szTranslate;
            string szMemberName;
            List<string> WorkDatas = new List<string>();
            for (int i = 0; i < m_SchemaList.Count; i++)
            {
                WorkDatas.Add(" ");
            }

            XmlTextReader xReader = new XmlTextReader(sWorkData);
            szMemberName = "";
            if (xReader == null)
                return "";

            try
            {
                while (xReader.Read())
                {
                    switch (xReader.NodeType)
                    {
                        case XmlNodeType.Element:
                            // A Cycle not named CycleEdit is skipped whole.
                            if (xReader.Name == "Cycle")
                            {
                                nSeq = 0;
                                while (xReader.MoveToNextAttribute())
                                {
                                    if (xReader.Name == "Name" && xReader.Value == "CycleEdit")
                                    {
                                        nSeq = 1;
                                    }
                                }
                                if (nSeq == 0)
                                {
                                    xReader.Skip();
                                }
                            }

                            // Expects Name as the first attribute and Value as the second; a Field
                            // whose name matches no schema column is ignored.
                            if (xReader.Name == "Field")
                            {
                                xReader.MoveToNextAttribute();
                                if (xReader.Name == "Name")
                                {
                                    szMemberName = xReader.Value;
                                }
                                xReader.MoveToNextAttribute();
                                if (xReader.Name == "Value")
                                {
                                    for (int i = 0; i < m_SchemaList.Count; i++)
                                    {
                                        if (szMemberName == m_SchemaList[i].FieldName)
                                        {
                                            WorkDatas[i] = xReader.Value;
                                            break;
                                        }
                                    }
                                }
                            }
                            break;

                        case XmlNodeType.EndElement:
                            if (xReader.Name == "Cycle")
                            {
                                xReader.Close();

                                szTranslate = "";
                                for (int i = 0; i < WorkDatas.Count; i++)
                                {
                                    szTranslate = szTranslate + WorkDatas[i] + "\t";
                                }
                                return szTranslate;
                            }
                            break;
                    }
                }        //end while
            }
            catch
            {
            }
            return szTranslate = "";
        } //end TranslateWorkData()

        /// <summary>
        /// Reads the field list of the CycleEdit cycle from the schema file; a missing file leaves
        /// the list empty. Text of the name, storage and format (or inputformat) child elements is
        /// collected, and a SchemaInfo is added when each field closes if it had a name. Storage is
        /// reset per field but format is not, so a field without a format reuses the previous one,
        /// starting from "Long". Reading stops at the first closing cycle, and a parse error keeps
        /// whatever was already collected.
        /// </summary>
        private void InitSchemaInfo(string szSchemaFile)
        {
            string szFieldName;
            string szStorage;
            string szFormat;
            bool bFindCycle;

            szFieldName = "";
            szStorage = "";
            szFormat = "Long";
            bFindCycle = false;

            m_SchemaList = new List<SchemaInfo>();
            if (!File.Exists(szSchemaFile))
            {
                return;
            }
            XmlTextReader xReader = CallenoDES.XmlReader(szSchemaFile);
            if (xReader == null)
            {
                return;
            }

            try
            {
                while (xReader.Read())
                {
                    switch (xReader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (xReader.Name.ToLower() == "cycle")
                            {
                                while (xReader.MoveToNextAttribute())
                                {
                                    if (xReader.Name.ToLower() == "name")
                                    {
                                        if (xReader.Value == "CycleEdit")
                                        {
                                            bFindCycle = true;
                                        }
                                    }
                                }

                            }
                            else if (bFindCycle)
                            {
                                //now is in the cycle item
                                switch (xReader.Name.ToLower())
                                {
                                    case "name":
                                        xReader.Read();
                                        if (xReader.NodeType == XmlNodeType.Text)
                                        {
                                            szFieldName = xReader.Value;
                                        }
                                        break;
                                    case "storage":
                                        xReader.Read();
                                        if (xReader.NodeType == XmlNodeType.Text)
                                        {
                                            szStorage = xReader.Value;
                                        }
                                        break;
                                    case "format":
                                    case "inputformat":
                                        xReader.Read();
                                        if (xReader.NodeType == XmlNodeType.Text)
                                        {
                                            szFormat = xReader.Value;
                                        }
                                        break;

                                }

                            }
                            break;

                        case XmlNodeType.EndElement:
                            if (xReader.Name.ToLower() == "cycle")
                            {
                                xReader.Close();
                            }
                            else if (xReader.Name.ToLower() == "field")
                            {
                                if (szFieldName != "")
                                {
                                    m_SchemaList.Add(new SchemaInfo(szFieldName, szStorage, szFormat));
                                }
                                szFieldName = "";
                                szStorage = "";
                            }
                            break;

                        case XmlNodeType.Attribute:
                            break;
                        case XmlNodeType.Text:
                            break;

                    }//end switch

                }        //end while

            }
            catch
            {
            }

            return;
        } //end InitSchemaInfo()

        /// <summary>
        /// Cuts the path after the last "NcFiles\"; for D:\NcFiles\TEST\A.NC this gives TEST\A.NC,
        /// and a path without NcFiles comes back unchanged. The match is case-sensitive.
        /// </summary>
        private string MainProgRepath()
        {
            string szPath;
            int p;
            szPath = m_szCurFileName;
            p = szPath.LastIndexOf("NcFiles");
            if (p < 0)
            {
                return szPath;
            }
            else
            {
                szPath = szPath.Substring(p + "NcFiles\\".Length);
                return szPath;
            }
        } //end MainProgRepath

        /// <summary>
        /// return the directory path of current nc process'directory
        /// eg. when the main is D:\NCFile\TEST\A.NC , then the return is TEST\
        /// eg. when the main is D:\NCFile\A.NC , then the return is ""
        /// </summary>
        private string SubDirPath()
        {
            // CallenoVacant is treated the same as an empty name.
            if (Cnc.NcSubDirProgName == CustomApi.CallenoVacant || Cnc.NcSubDirProgName == string.Empty)
            {
                return "";
            }
            return Cnc.NcSubDirProgName + @"\";
        }

        /// <summary>
        /// Starts a new run now: resets date and time, takes the new program and comment unless
        /// they are empty, refreshes the labels, and writes the header in the
        /// date;time;file;comment form that On_Init parses back.
        /// </summary>
        private void UpdateInfo(string szFileName, string szFileComment)
        {
            m_szStartDate = System.DateTime.Now.Date.ToShortDateString();
            m_szStartTime = System.DateTime.Now.ToShortTimeString();
            if (!string.IsNullOrEmpty(szFileName))
            {
                m_szCurFileName = szFileName;
            }
            if (!string.IsNullOrEmpty(szFileComment))
            {
                m_szCurFileComment = szFileComment;
            }
            m_ocyWorkRecord.ComponentProperty["Lab_CurProgram.Caption"] = MainProgRepath();
            m_ocyWorkRecord.ComponentProperty["Lab_CurComment.Caption"] = m_szCurFileComment;
            m_ocyWorkRecord.ComponentProperty["Lab_StartDateTime.Caption"] = m_szStartDate + " " + m_szStartTime;

            m_ocyWorkRecord.Header = "";
            m_ocyWorkRecord.Header = m_szStartDate + ";" + m_szStartTime + ";" + m_szCurFileName + ";" + m_szCurFileComment;

        }

    } //end class

} //end namespace
