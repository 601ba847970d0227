/*
 * Shows operation log records from an OPLogReader in an OCBrowser table of 80 cells per page (5
 * columns of 16 rows), and lets the user page through them, search them and copy the log files
 * out. Pages are pulled from the reader in sequence and cached in m_TOPLogList, so a cached page's
 * index matches the order it was read. Both LogPage (display) and LogFindNext (search) extend that
 * cache on demand. A search stores its criteria in the static m_LogFinding and m_LogFoundDate,
 * which static predicate methods read while MMIArray scans a page. The hit is kept in
 * m_nLogFoundPageIndex and m_nLogFoundDataIndex so LogPage can highlight it, and the step handlers
 * pass an empty condition, reusing the criteria and position left by the last Find call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using TOPLog = Calleno.OpenCNC.Cnc.TOPLog;
using OPLogReader = Calleno.OpenCNC.Cnc.OPLogReader;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Screen that overrides the ScreenBase hooks for init, show, hide and key input; its menu
    /// actions are bound by name in InitFenuActionDic.
    /// </summary>
    internal class Scr_OpLogData : ScreenBase
    {
        private const int m_nGridSystemDataMaxPage = 6;
        private const int m_nTimerCounterPage = 4;
        /// <summary>
        /// Table control whose cells are addressed by string keys such as
        /// "LogDataTable.Dis_Col3[5].Caption", meaning column 3, row 5.
        /// </summary>
        private OCBrowser m_ocbDiagTable;
        /// <summary>
        /// Created lazily by LogPage and dropped by ExitLogData; LogFindNext calls it without
        /// creating it, so a page must have been displayed before any search runs.
        /// </summary>
        private OPLogReader m_OPLogReader;
        /// <summary>
        /// Cache of pages read so far; entry i holds the records of display page i, with up to
        /// m_nCountPerPage records each.
        /// </summary>
        private List<TOPLog[]> m_TOPLogList;
        private byte[] m_BitsData = new byte[260];
        /// <summary>
        /// Search criteria read by the static predicates; it is static so those predicates can
        /// reach it, and it is therefore shared by every instance of this screen.
        /// </summary>
        private static TOPLog m_LogFinding;
        /// <summary>
        /// Date record (ID 0x0300 | two-digit year, Data month &lt;&lt; 8 | day) used by
        /// FindDateTimeStamp to bound a time search to one day.
        /// </summary>
        private static TOPLog m_LogFoundDate;
        /// <summary>
        /// Page count rounded up from a record count; for 170 records, 170 % 80 = 10 adds 1 to 170
        /// / 80 = 2, giving 3 pages.
        /// </summary>
        private int m_nGridLogDataMaxPage;
        private int m_nLogDataPageIndex;
        /// <summary>
        /// Page and in-page index of the last search hit; -1 means no hit, and LogPage paints that
        /// cell green.
        /// </summary>
        private int m_nLogFoundPageIndex = -1;
        private int m_nLogFoundDataIndex = -1;
        /// <summary>
        /// Records per page; LogPage hard-codes the matching 5 x 16 grid and the factor 80 in its
        /// line numbers, so changing this value alone breaks the layout.
        /// </summary>
        private UInt32 m_nCountPerPage = 80;

        public Scr_OpLogData()
        {
            CreateScreen();
        }

        /// <summary>
        /// Stops the browser from refreshing while the screen is hidden.
        /// </summary>
        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            m_ocbDiagTable.RefreshEnabled = false;
        }

        /// <summary>
        /// Page Down and Page Up move through the cached or newly read log pages.
        /// </summary>
        protected internal override void On_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyData)
            {
                // Keys.Next is Page Down. It advances one page and wraps to 0 after the last known
                // page; while the page count is still 0 the test fails and the index goes to 0.
                case Keys.Next:
                    if (m_nLogDataPageIndex < (m_nGridLogDataMaxPage - 1))
                        m_nLogDataPageIndex++;
                    else
                        m_nLogDataPageIndex = 0;
                    // LogPage returns false when the reader runs out before the requested page, so
                    // the view falls back to the first page.
                    if (!LogPage(m_nLogDataPageIndex))
                    {
                        m_nLogDataPageIndex = 0;
                        LogPage(m_nLogDataPageIndex);
                    }

                    break;

                // Keys.Prior is Page Up. It does not wrap, and it stops at page 0.
                case Keys.Prior:
                    if (m_nLogDataPageIndex > 0)
                        m_nLogDataPageIndex--;
                    if (m_nGridLogDataMaxPage == 0)
                        m_nLogDataPageIndex = 0;
                    LogPage(m_nLogDataPageIndex);
                    break;
            }
        }

        protected internal override void SetChildFocus()
        {
        }

        /// <summary>
        /// Builds the cache, the search criteria and the browser, then loads the table layout. The
        /// title set here is replaced by "Log Data" when DoDisplayLogData runs.
        /// </summary>
        protected override void On_Init()
        {
            m_TOPLogList = new List<TOPLog[]>();
            m_LogFinding = new TOPLog();
            m_LogFoundDate = new TOPLog();

            m_ocbDiagTable = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbDiagTable);
            m_ocbDiagTable.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbDiagTable.Location = new Point(0, 0);
            m_ocbDiagTable.Size = new Size(Width, Height);
            m_ocbDiagTable.RefreshEnabled = false;
            m_ocbDiagTable.Text = "ocBrowser1";
            m_ocbDiagTable.LoadPage(Paths.Res.RePath("Screen\\OpLogData\\Brw_OpLogData_Main.xml"), true);
            m_ocbDiagTable.ComponentProperty["lbl_TableTitle.Caption"] = "I Bits";
        }

        /// <summary>
        /// Only sets the main title; the table content is filled by DoDisplayLogData, not here.
        /// </summary>
        protected override void On_Show()
        {
            PutMainTitle("STR::MMI::Diagnostic::Title");
        }

        /// <summary>
        /// Runs from the constructor, so the actions are registered before the base class calls
        /// On_Init; the help file key reuses the screen name.
        /// </summary>
        private void CreateScreen()
        {
            InitFenuActionDic();
            ScreenName = "OpLogData";
            m_szHelpFile = ScreenName;
        }

        //設定FENU Action與 Function的對應表
        private void InitFenuActionDic()
        {
            // Each handler takes (object, EventArgs). The Next/Prev step actions depend on state
            // stored by the matching Find action.
            AddAction("DoDisplayLogData", new DoActionHandler(DoDisplayLogData));
            AddAction("ExitLogData", new DoActionHandler(ExitLogData));
            AddAction("ExportLogData", new DoActionHandler(ExportLogData));
            AddAction("FindOPLogDateTime", new DoActionHandler(FindOPLogDateTime));
            AddAction("FindOPLogTimeNext", new DoActionHandler(FindOPLogTimeNext));
            AddAction("FindOPLogTimePrev", new DoActionHandler(FindOPLogTimePrev));
            AddAction("FindOPLogAlarmNext", new DoActionHandler(FindOPLogAlarmNext));
            AddAction("FindOPLogAlarmPrev", new DoActionHandler(FindOPLogAlarmPrev));
            AddAction("FindOPLogAlarm", new DoActionHandler(FindOPLogAlarm));
            AddAction("FindOPLogIBit", new DoActionHandler(FindOPLogIBit));
            AddAction("FindIBitNext", new DoActionHandler(FindIBitNext));
            AddAction("FindIBitPrev", new DoActionHandler(FindIBitPrev));
        }

        /// <summary>
        /// Matches a PLC boolean record (PLCBOOL or PLCBOOLEVENT) whose Data equals the wanted
        /// I-bit number; m_LogFinding.ID is not compared here.
        /// </summary>
        private static Boolean FindIBit(TOPLog log)
        {
            if (log.ID == (UInt16)E_LogType.PLCBOOL || log.ID == (UInt16)E_LogType.PLCBOOLEVENT)
            {
                if (log.Data == m_LogFinding.Data)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Matches the exact alarm ID (0x0c00 | class) and compares only the low 10 bits of Data (0
        /// to 1023); a record with Data 0x0C05 matches alarm number 5.
        /// </summary>
        private static Boolean FindAlarm(TOPLog log)
        {
            if ((log.ID == m_LogFinding.ID) && ((log.Data & 0x3ff) == m_LogFinding.Data))
                return true;
            return false;
        }

        /// <summary>
        /// Exact match on one date record, both the ID (with year) and the Data (month and day).
        /// </summary>
        private static Boolean FindDate(TOPLog log)
        {
            if ((log.ID == m_LogFinding.ID) && (log.Data == m_LogFinding.Data))
                return true;
            return false;
        }

        /// <summary>
        /// True for any date record (ID high byte 0x03) that is not the searched date, i.e. a stamp
        /// of another day.
        /// </summary>
        private static Boolean FindDateStamp(TOPLog log)
        {
            if ((log.ID & 0xFF00) == 0x0300)
            {
                if ((log.ID != m_LogFinding.ID) || (log.Data != m_LogFinding.Data))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True for a time record (ID high byte 0x04) at or after the wanted clock time. Both sides
        /// are turned into minutes since midnight: wanted 09:30 gives 9 * 60 + 30 = 570, and a
        /// record at 10:05 gives 605 &gt;= 570, so it matches.
        /// </summary>
        private static Boolean FindTime(TOPLog log)
        {
            if ((log.ID & 0xFF00) == 0x0400)
            {
                Int32 nHours = ((log.Data >> 8) & 0x00ff);
                Int32 nMinutes = ((log.Data) & 0x00ff);
                Int32 nTotalMinutes = nHours * 60 + nMinutes;
                nHours = ((m_LogFinding.Data >> 8) & 0x00ff);
                nMinutes = ((m_LogFinding.Data) & 0x00ff);
                Int32 nTotalMinutesLog = nHours * 60 + nMinutes;
                if (nTotalMinutes >= nTotalMinutesLog)
                    return true;
                return false;
            }
            return false;
        }

        /// <summary>
        /// Like FindDateStamp, but compared against m_LogFoundDate, so the Time search can find
        /// where the searched day's records end.
        /// </summary>
        private static Boolean FindDateTimeStamp(TOPLog log)
        {
            if ((log.ID & 0xFF00) == 0x0300)
            {
                if ((log.ID != m_LogFoundDate.ID) || (log.Data != m_LogFoundDate.Data))
                    return true;
                else
                    return false;
            }
            return false;
        }

        /// <summary>
        /// True for any time record, whatever its value; used by the time step handlers.
        /// </summary>
        private static Boolean FindTimeStamp(TOPLog log)
        {
            if ((log.ID & 0xFF00) == 0x0400)
                return true;
            return false;
        }

        /// <summary>
        /// Scans pages starting at (LogPageIndexRef, LogDataIndex) until the mode's predicate hits,
        /// and returns the in-page index or -1. LogPageIndexRef is written only on a hit, or, in
        /// Date mode, when the date is found, so a miss leaves the caller's page index unchanged. A
        /// non-empty Condition reloads the criteria; an empty one keeps the previous criteria.
        /// </summary>
        private int LogFindNext(ref int LogPageIndexRef, int LogDataIndex, LogFindMode mode, String Condition, Boolean SearchDown)
        {
            int LogPageIndex = LogPageIndexRef;
            TOPLog[] m_LogData;
            int m_Index = -1;
            while (true)
            {
                // Pages past the cache are read from the reader and appended, so the search can
                // run beyond what has been displayed.
                if (m_TOPLogList.Count <= LogPageIndex)
                {
                    m_LogData = m_OPLogReader.ReadNext(m_nCountPerPage);
                    if ((m_LogData == null) || (m_LogData.Length == 0))
                    {
                        // The reader is exhausted, so the page count becomes exact, taken from
                        // ReadCount with round-up. In Date mode a date that was already found is
                        // still returned, even though no following stamp of another day was seen.
                        m_nGridLogDataMaxPage = (Int32)((m_OPLogReader.ReadCount % m_nCountPerPage == 0 ? 0 : 1) + (m_OPLogReader.ReadCount / m_nCountPerPage));
                        if ((m_Index != -1) && (mode == LogFindMode.Date)) //找不到當天TimeStamp...但有找到Date
                            return m_Index;
                        else
                            return -1;
                    }
                    m_TOPLogList.Add(m_LogData);
                }
                else //LogData already read
                {
                    m_LogData = m_TOPLogList[LogPageIndex];
                    // For a cached page, the page count comes from the reader's estimate of the
                    // total count.
                    m_nGridLogDataMaxPage = (Int32)((m_OPLogReader.EstimateTotalCount % m_nCountPerPage == 0 ? 0 : 1) + (m_OPLogReader.EstimateTotalCount / m_nCountPerPage));
                }

                if (mode == LogFindMode.IBit)
                {
                    // The condition has the form "I25"; the leading character is dropped, so Data
                    // becomes 25.
                    if (Condition.Length > 0)
                        m_LogFinding = new TOPLog((UInt16)0, (UInt16)UInt16.Parse(Condition.Substring(1)));
                    if (SearchDown)
                        LogDataIndex = MMIArray.FindIndex(m_LogData, LogDataIndex, FindIBit);
                    else
                        LogDataIndex = MMIArray.FindLastIndex(m_LogData, LogDataIndex, FindIBit);
                }
                else if (mode == LogFindMode.Alarm)
                {
                    if (Condition.Length > 0)
                    {
                        String[] Criteria = Condition.Split(new char[] { '-' });
                        // The condition has the form "CLASS-NUMBER", e.g. "SPD-12": the class name
                        // is mapped by Log.GetAlarmClassID into the low bits of ID 0x0c00, and the
                        // number becomes Data.
                        m_LogFinding.ID = (UInt16)(0x0c00 | (UInt16)Log.GetAlarmClassID(Criteria[0]));
                        m_LogFinding.Data = (UInt16)UInt16.Parse(Criteria[1]);
                    }
                    if (SearchDown)
                        LogDataIndex = MMIArray.FindIndex(m_LogData, LogDataIndex, FindAlarm);
                    else
                        LogDataIndex = MMIArray.FindLastIndex(m_LogData, LogDataIndex, FindAlarm);
                }
                else if (mode == LogFindMode.Date)
                {
                    if (Condition.Length > 0)
                    {
                        // The condition has eight digits in the form YYYYMMDD; only the last two
                        // year digits are OR'ed into the ID as a decimal value, and month 3 with
                        // day 15 gives Data 0x030F.
                        UInt16 nYear = UInt16.Parse(Condition.Substring(2, 2));
                        UInt16 nMonth = UInt16.Parse(Condition.Substring(4, 2));
                        UInt16 nDay = UInt16.Parse(Condition.Substring(6, 2));
                        m_LogFinding.ID = (UInt16)(0x0300 | nYear);
                        m_LogFinding.Data = (UInt16)(((nMonth << 8) & 0xff00) | nDay);
                    }
                    // m_Index is -1 until the date has been seen on some page; the first page is
                    // scanned only from LogDataIndex upward, while later pages are scanned whole.
                    if (m_Index == -1)
                    {
                        // Searches backward from the last element over Length - LogDataIndex
                        // entries, which finds the last occurrence at or above LogDataIndex; with
                        // Length 80 and LogDataIndex 10 the count is 70, covering indices 79 down
                        // to 10.
                        LogDataIndex = MMIArray.FindLastIndex(m_LogData, m_LogData.Length - 1, m_LogData.Length - LogDataIndex, FindDate);
                        if (LogDataIndex != -1)//Find Date
                        {
                            m_Index = LogDataIndex;
                            LogPageIndexRef = LogPageIndex;
                            // A stamp of another day after the found date shows that the date's
                            // run ends on this page, so the last occurrence is final.
                            LogDataIndex = MMIArray.FindIndex(m_LogData, m_Index, FindDateStamp);
                            if (LogDataIndex != -1)//Find Date's TimeStamp
                                return m_Index;
                                //Else Not Find Date's TimeStamp --> Continue To Search TimeStamp in Future
                        }
                    }
                    else
                    {
                        // On a later page, a new occurrence of the date moves m_Index and the page
                        // forward; otherwise a stamp of another day confirms the earlier hit.
                        LogDataIndex = MMIArray.FindLastIndex(m_LogData, m_LogData.Length - 1, FindDate);
                        if (LogDataIndex == -1)//Find Date StampTime
                        {
                            LogDataIndex = MMIArray.FindIndex(m_LogData, FindDateStamp);
                            if (LogDataIndex != -1)//Find Date's TimeStamp
                                return m_Index;
                        }
                        else
                        {
                            m_Index = LogDataIndex;
                            LogPageIndexRef = LogPageIndex;
                            LogDataIndex = MMIArray.FindIndex(m_LogData, m_Index, FindDateStamp);
                            if (LogDataIndex != -1)//Find Date's TimeStamp
                                return m_Index;
                        }
                    }
                }
                else if (mode == LogFindMode.Time)
                {
                    if (Condition.Length > 0)
                    {
                        //Condition = "YYYYMMDD-HHMM"
                        String[] Criteria = Condition.Split(new char[] { '-' });
                        // Date digits come from Condition and the time digits from the part after
                        // '-'; e.g. "HHMM" 0930 gives Data 0x091E.
                        UInt16 nYear = UInt16.Parse(Condition.Substring(2, 2));
                        UInt16 nMonth = UInt16.Parse(Condition.Substring(4, 2));
                        UInt16 nDay = UInt16.Parse(Condition.Substring(6, 2));
                        m_LogFoundDate.ID = (UInt16)(0x0300 | nYear);
                        m_LogFoundDate.Data = (UInt16)(((nMonth << 8) & 0xff00) | nDay);

                        UInt16 nHours = (UInt16)UInt16.Parse(Criteria[1].Substring(0, 2));
                        UInt16 nMinutes = (UInt16)UInt16.Parse(Criteria[1].Substring(2, 2));
                        m_LogFinding.ID = 0x0400;
                        m_LogFinding.Data = (UInt16)(((nHours << 8) & 0xff00) | nMinutes);
                    }
                    // Finds the nearest stamp of another day at or below LogDataIndex, so the time
                    // search does not cross into a different day on this page.
                    Int32 nLogTimeStampIndex = MMIArray.FindLastIndex(m_LogData, LogDataIndex, FindDateTimeStamp);
                    if (nLogTimeStampIndex != -1)
                    {
                        // Searches backward from LogDataIndex and stops just above that stamp;
                        // with LogDataIndex 40 and the stamp at 30, the count is 10, covering
                        // indices 40 down to 31. A miss inside the day ends the search with -1
                        // instead of moving to another page.
                        LogDataIndex = MMIArray.FindLastIndex(m_LogData, LogDataIndex, LogDataIndex - nLogTimeStampIndex, FindTime);
                        if (LogDataIndex == -1)
                            return -1;
                    }
                    else
                        LogDataIndex = MMIArray.FindLastIndex(m_LogData, LogDataIndex, FindTime);
                }
                else if (mode == LogFindMode.TimeNextPrev)
                {
                    // Steps to the nearest time record of any value, upward when SearchDown is
                    // true and downward when it is false.
                    if (SearchDown)
                        LogDataIndex = MMIArray.FindIndex(m_LogData, LogDataIndex, FindTimeStamp);
                    else
                        LogDataIndex = MMIArray.FindLastIndex(m_LogData, LogDataIndex, FindTimeStamp);
                }
                else
                    return -1;

                // A hit from the IBit, Alarm, Time or TimeNextPrev modes; Date mode returns from
                // inside its own branch.
                if (LogDataIndex != -1)//Find It
                {
                    LogPageIndexRef = LogPageIndex;
                    return LogDataIndex;
                }
                //Not Find then Prepare to Search Other Page
                if (SearchDown)
                {
                    // Moving down continues at the start of the next page, which may trigger a
                    // read.
                    LogPageIndex++;
                    LogDataIndex = 0;
                }
                else
                {
                    // Moving up continues at the end of the previous page and gives -1 once page 0
                    // has been passed.
                    LogPageIndex--;
                    if (LogPageIndex < 0)
                        return -1;
                    LogDataIndex = m_TOPLogList[LogPageIndex].Length - 1;
                }
            }
        }
        /// <summary>
        /// Used by the Find actions: it always searches downward with fresh criteria.
        /// </summary>
        private int LogFindNext(ref int LogPageIndex, int LogDataIndex, LogFindMode mode, String Condition) { return LogFindNext(ref LogPageIndex, LogDataIndex, mode, Condition, true); }
        /// <summary>
        /// Used by the step actions: the empty condition keeps the criteria from the last Find.
        /// </summary>
        private int LogFindNext(ref int LogPageIndex, int LogDataIndex, LogFindMode mode, Boolean SearchDown) { return LogFindNext(ref LogPageIndex, LogDataIndex, mode, "", SearchDown); }

        /// <summary>
        /// Makes sure the page is cached, clears all 80 cells, highlights the stored hit, then
        /// fills the cells in column-major order. It returns false only when ReadNext returns null
        /// before the requested page has been read; a short last page still returns true.
        /// </summary>
        private Boolean LogPage(int PageIndex)
        {
            if (m_OPLogReader == null)
                m_OPLogReader = new OPLogReader();

            TOPLog[] m_LogData = null;
            UInt32 nCountPerPage = m_nCountPerPage;
            if (m_TOPLogList.Count <= PageIndex)
            {
                // Pages are read one at a time in order until the requested index exists, so
                // jumping to page 3 with one page cached reads pages 1, 2 and 3.
                while (m_TOPLogList.Count <= PageIndex)
                {
                    m_LogData = m_OPLogReader.ReadNext(nCountPerPage);
                    if (m_LogData == null)
                    {
                        // When the reader runs out, the exact page count comes from ReadCount, and
                        // the cells are left untouched.
                        m_nGridLogDataMaxPage = (Int32)((m_OPLogReader.ReadCount % m_nCountPerPage == 0 ? 0 : 1) + (m_OPLogReader.ReadCount / m_nCountPerPage));
                        return false;
                    }
                    m_TOPLogList.Add(m_LogData);
                }
                m_LogData = m_TOPLogList[PageIndex];
                m_nGridLogDataMaxPage = (Int32)((m_OPLogReader.EstimateTotalCount % m_nCountPerPage == 0 ? 0 : 1) + (m_OPLogReader.EstimateTotalCount / m_nCountPerPage));
            }
            else //LogData already read
            {
                m_LogData = m_TOPLogList[PageIndex];
            }

            for (Int32 nColIndex = 1; nColIndex <= 5; nColIndex++)
            {
                String sColIndex = nColIndex.ToString();
                for (Int32 nRowIndex = 1; nRowIndex <= 16; nRowIndex++)
                {
                    String sRowIndex = nRowIndex.ToString();
                    // Line numbers are 1-based across all pages; page 2, column 3, row 5 gives 160
                    // + 32 + 5 = 197.
                    Int32 nLineIndex = (PageIndex * 80) + ((nColIndex - 1) * 16) + nRowIndex;
                    m_ocbDiagTable.ComponentProperty["LogDataTable.lbl_GrdFlowCol" + sColIndex + "[" + sRowIndex + "].Caption"] = nLineIndex.ToString();
                    m_ocbDiagTable.ComponentProperty["LogDataTable.Dis_Col" + sColIndex + "[" + sRowIndex + "].Caption"] = "";
                    m_ocbDiagTable.ComponentProperty["LogDataTable.Dis_Col" + sColIndex + "[" + sRowIndex + "].ForeColor"] = "255,255,255";
                    m_ocbDiagTable.ComponentProperty["LogDataTable.Dis_Col" + sColIndex + "[" + sRowIndex + "].BackColor"] = "0,0,0";
                }
            }

            // Data index 37 maps to column 37 / 16 + 1 = 3 and row 37 % 16 + 1 = 6. This is done
            // before filling because the fill sets only ForeColor and Caption, so the green
            // background survives.
            if (m_nLogFoundDataIndex != -1 && m_nLogFoundPageIndex == PageIndex)
            {
                Int32 nColIndex = (m_nLogFoundDataIndex / 16) + 1;
                Int32 nRowIndex = (m_nLogFoundDataIndex % 16) + 1;
                m_ocbDiagTable.ComponentProperty["LogDataTable.Dis_Col" + nColIndex.ToString() + "[" + nRowIndex.ToString() + "].BackColor"] = "0,255,0";
            }
            for (Int32 nColIndex = 1; nColIndex <= 5; nColIndex++)
            {
                String sColIndex = nColIndex.ToString();
                for (Int32 nRowIndex = 1; nRowIndex <= 16; nRowIndex++)
                {
                    // A short page leaves the remaining cells blank and ends the method early with
                    // true.
                    if (((nColIndex - 1) * 16 + nRowIndex - 1) >= m_LogData.Length)
                        return true;
                    String sRowIndex = nRowIndex.ToString();
                    TOPLog logPerLine = m_LogData[(nColIndex - 1) * 16 + nRowIndex - 1];

                    // The display masks the ID with 0x0f00, whereas the search predicates mask
                    // with 0xFF00. Records other than date, time and alarm keep the white set by
                    // the clear loop.
                    if ((logPerLine.ID & 0x0f00) == 0x0300) //Date
                        m_ocbDiagTable.ComponentProperty["LogDataTable.Dis_Col" + sColIndex + "[" + sRowIndex + "].ForeColor"] = "255,255,0"; //Yellow
                    else if ((logPerLine.ID & 0x0f00) == 0x0400) //Time
                        m_ocbDiagTable.ComponentProperty["LogDataTable.Dis_Col" + sColIndex + "[" + sRowIndex + "].ForeColor"] = "255,255,0"; //Yellow
                    else if ((logPerLine.ID & 0x0f00) == 0x0c00) //Alarm
                        m_ocbDiagTable.ComponentProperty["LogDataTable.Dis_Col" + sColIndex + "[" + sRowIndex + "].ForeColor"] = "255,0,0"; //Red
                    m_ocbDiagTable.ComponentProperty["LogDataTable.Dis_Col" + sColIndex + "[" + sRowIndex + "].Caption"] = Log.GetLogDisplay(logPerLine);
                }
            }
            return true;
        }

        /// <summary>
        /// Starts a fresh view: it clears the hit, reloads the layout, retitles it, and shows page
        /// 0. Clearing the cache and calling Restart together keep cached page indices in step with
        /// the reader; if the reader is null, LogPage creates a new one.
        /// </summary>
        private void DoDisplayLogData(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
            m_nLogFoundDataIndex = -1;
            m_nLogFoundPageIndex = -1;
            m_ocbDiagTable.LoadPage(Paths.Res.RePath("Screen\\OpLogData\\Brw_OpLogData_Main.xml"), true);
            m_ocbDiagTable.ComponentProperty["lbl_TableTitle.Caption"] = "Log Data";
            m_nLogDataPageIndex = 0;
            m_TOPLogList.Clear();
            if (m_OPLogReader != null)
                m_OPLogReader.Restart();
            LogPage(m_nLogDataPageIndex);
        }

        /// <summary>
        /// Drops the reader only; the cache stays until DoDisplayLogData clears it.
        /// </summary>
        private void ExitLogData(object sender, EventArgs e)
        {
            m_OPLogReader = null;
        }

        /// <summary>
        /// Runs only if OPLog.0 exists in the user directory; the user picks a target directory,
        /// and nothing is copied unless Cnc.OPLogFlush reports success.
        /// </summary>
        private void ExportLogData(object sender, EventArgs e)
        {
            if (System.IO.File.Exists(Paths.Dir.User + "\\OPLog.0"))
            {
                DialogResult dlgResult = FileDialogBox.ShowOpen(ResMap.Lookup("MMI::OPLog::Export"),
                                            MMIApi.GetParamExternalDevice(), "*.*");
                if (dlgResult == DialogResult.OK)
                {
                    if (Cnc.OPLogFlush())
                    {
                        // Copies OPLog.2, OPLog.1 and OPLog.0 in that order; missing files are
                        // skipped, and each file gets its own success or failure message.
                        for (Int32 i = 2; i >= 0; i--)
                        {
                            String sFileName = "\\OPLog." + i.ToString();
                            Boolean bOverWrite = false;
                            if (System.IO.File.Exists(Paths.Dir.User + sFileName))
                            {
                                // A target equal to this fixed user directory is refused with a
                                // message instead of copying a file onto itself.
                                if (FileDialogBox.SelectedDirPath == "\\DiskA\\OpenCNC\\User")
                                    ShowMessageBox.Show(ResMap.Lookup("MMI::FileCopy::SameFilePath") + " :\n" + FileDialogBox.SelectedDirPath + sFileName);
                                else
                                {
                                    // An existing target file needs a Yes answer (No is the
                                    // default) to be overwritten; any other answer skips just that
                                    // file.
                                    if (System.IO.File.Exists(FileDialogBox.SelectedDirPath + sFileName))
                                    {
                                        DialogResult OverWrite = ShowMessageBox.Show(FileDialogBox.SelectedDirPath + sFileName + " " + ResMap.Lookup("MMI::OPLog::OverWrite"),
                                            ResMap.Lookup("MMI::OPLog::Export"), Frm_MMIMessageBox.InputButton.YesNo, Frm_MMIMessageBox.ButtonDefault.Button2);
                                        if (OverWrite != DialogResult.Yes)
                                            continue;
                                        bOverWrite = true;
                                    }
                                    // A copy failure is reported and the loop goes on with the
                                    // next file.
                                    try
                                    {
                                        System.IO.File.Copy(Paths.Dir.User + sFileName, FileDialogBox.SelectedDirPath + sFileName, bOverWrite);
                                        ShowMessageBox.Show("OPLog." + i.ToString() + " " + ResMap.Lookup("MMI::OPLog::ExportSuccess"));
                                    }
                                    catch
                                    {
                                        ShowMessageBox.Show("OPLog." + i.ToString() + " " + ResMap.Lookup("MMI::OPLog::ExportFail"));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Accepts 8 digits (a date) or 12 digits (a date plus HHMM). The search starts on the
        /// displayed page, from the previous hit if there is one, otherwise from index 0. Any other
        /// length is rejected.
        /// </summary>
        private void FindOPLogDateTime(object sender, EventArgs e)
        {
            if (InputBox.Show(ResMap.Lookup("MMI::OPLog::FindDateTimeHint"), ResMap.Lookup("Fenu::SystemInfo::FindOPLogDateTime")) == DialogResult.OK)
            {
                Int32 nInputLength = InputBox.InputValue.Length;
                if (nInputLength == 8)
                {
                    if (!Num.isNonNegativeInt(InputBox.InputValue))
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Message::InvalidDataInput"));
                        return;
                    }
                    // m_nLogDataPageIndex is passed by reference, so a hit on a later page also
                    // moves the displayed page.
                    if (m_nLogFoundDataIndex == -1)
                        m_nLogFoundDataIndex = LogFindNext(ref m_nLogDataPageIndex, 0, LogFindMode.Date, InputBox.InputValue);
                    else
                        m_nLogFoundDataIndex = LogFindNext(ref m_nLogDataPageIndex, m_nLogFoundDataIndex, LogFindMode.Date, InputBox.InputValue);
                    if (m_nLogFoundDataIndex == -1)
                    {
                        ShowMessageBox.Show(InputBox.InputValue + ResMap.Lookup("MMI::OPLog::SearchNotFound"));
                        return;
                    }
                    m_nLogFoundPageIndex = m_nLogDataPageIndex;
                    LogPage(m_nLogDataPageIndex);
                    RaiseChangeFenu("SysLogFindDateTime");
                }
                else if (nInputLength == 12)
                {
                    // The first 8 characters are the date and the last 4 the time, e.g. digits
                    // ending 0930 give strTime "0930".
                    String strDate = InputBox.InputValue.Substring(0, 8);
                    String strTime = InputBox.InputValue.Substring(8);
                    if ((!Num.isNonNegativeInt(strDate)) || (!Num.isNonNegativeInt(strTime)))
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Message::InvalidDataInput"));
                        return;
                    }
                    if (m_nLogFoundDataIndex == -1)
                        m_nLogFoundDataIndex = LogFindNext(ref m_nLogDataPageIndex, 0, LogFindMode.Date, strDate);
                    else
                        m_nLogFoundDataIndex = LogFindNext(ref m_nLogDataPageIndex, m_nLogFoundDataIndex, LogFindMode.Date, strDate);
                    if (m_nLogFoundDataIndex == -1)
                    {
                        ShowMessageBox.Show(InputBox.InputValue + ResMap.Lookup("MMI::OPLog::SearchNotFound"));
                        return;
                    }
                    // The time search starts at the date's index and goes downward, bounded by
                    // FindDateTimeStamp to that day.
                    m_nLogFoundDataIndex = LogFindNext(ref m_nLogDataPageIndex, m_nLogFoundDataIndex, LogFindMode.Time, strDate + "-" + strTime, false);
                    if (m_nLogFoundDataIndex == -1)
                    {
                        ShowMessageBox.Show(InputBox.InputValue + ResMap.Lookup("MMI::OPLog::SearchNotFound"));
                        return;
                    }
                    m_nLogFoundPageIndex = m_nLogDataPageIndex;
                    LogPage(m_nLogDataPageIndex);
                    RaiseChangeFenu("SysLogFindDateTime");
                }
                else
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Message::InvalidDataInput"));
            }
        }

        /// <summary>
        /// Steps from the current hit toward lower indices and earlier pages to the nearest time
        /// record. On a miss, the saved page index is restored and the old hit stays highlighted.
        /// </summary>
        private void FindOPLogTimeNext(object sender, EventArgs e)
        {
            int nLogFoundPageIndex = m_nLogFoundPageIndex;
            int nTimeFoundDataIndex;
            // At index 0 the step starts from the last element of the previous page; at page 0
            // there is nothing lower to search.
            if (m_nLogFoundDataIndex > 0)
                nTimeFoundDataIndex = LogFindNext(ref m_nLogFoundPageIndex, m_nLogFoundDataIndex - 1, LogFindMode.TimeNextPrev, false);
            else
            {
                if ((m_nLogFoundPageIndex - 1) < 0)
                    nTimeFoundDataIndex = -1;
                else
                {
                    // m_TOPLogList[m_nLogFoundPageIndex] must be cached, which holds because that
                    // page was reached while searching.
                    m_nLogFoundPageIndex--;
                    nTimeFoundDataIndex = LogFindNext(ref m_nLogFoundPageIndex, m_TOPLogList[m_nLogFoundPageIndex].Length - 1, LogFindMode.TimeNextPrev, false);
                }
            }
            if (nTimeFoundDataIndex == -1)
            {
                m_nLogFoundPageIndex = nLogFoundPageIndex;
                ShowMessageBox.Show(ResMap.Lookup("MMI::OPLog::SearchNextNotFound"));
                return;
            }
            m_nLogFoundDataIndex = nTimeFoundDataIndex;
            m_nLogDataPageIndex = m_nLogFoundPageIndex;
            LogPage(m_nLogDataPageIndex);
        }

        /// <summary>
        /// Steps toward higher indices and later pages; it expects a previous hit so that
        /// m_nLogFoundPageIndex names a cached page.
        /// </summary>
        private void FindOPLogTimePrev(object sender, EventArgs e)
        {
            int nLogFoundPageIndex = m_nLogFoundPageIndex;
            int nTimeFoundDataIndex;
            // When the hit is the last element of its page, the step starts at index 0 of the next
            // page, which LogFindNext reads if needed.
            if (m_TOPLogList[m_nLogFoundPageIndex].Length <= m_nLogFoundDataIndex + 1)
            {
                m_nLogFoundPageIndex++;
                nTimeFoundDataIndex = LogFindNext(ref m_nLogFoundPageIndex, 0, LogFindMode.TimeNextPrev, true);
            }
            else
                nTimeFoundDataIndex = LogFindNext(ref m_nLogFoundPageIndex, m_nLogFoundDataIndex + 1, LogFindMode.TimeNextPrev, true);
            if (nTimeFoundDataIndex == -1)
            {
                m_nLogFoundPageIndex = nLogFoundPageIndex;
                ShowMessageBox.Show(ResMap.Lookup("MMI::OPLog::SearchPrevNotFound"));
                return;
            }
            m_nLogFoundDataIndex = nTimeFoundDataIndex;
            m_nLogDataPageIndex = m_nLogFoundPageIndex;
            LogPage(m_nLogDataPageIndex);
        }

        /// <summary>
        /// Same stepping as FindOPLogTimeNext, but toward the previous alarm that matches the last
        /// FindOPLogAlarm criteria.
        /// </summary>
        private void FindOPLogAlarmNext(object sender, EventArgs e)
        {
            int nLogFoundPageIndex = m_nLogFoundPageIndex;
            int nAlarmFoundDataIndex;
            if (m_nLogFoundDataIndex > 0)
                nAlarmFoundDataIndex = LogFindNext(ref m_nLogFoundPageIndex, m_nLogFoundDataIndex - 1, LogFindMode.Alarm, false);
            else
            {
                if ((m_nLogFoundPageIndex - 1) < 0)
                    nAlarmFoundDataIndex = -1;
                else
                {
                    m_nLogFoundPageIndex--;
                    nAlarmFoundDataIndex = LogFindNext(ref m_nLogFoundPageIndex, m_TOPLogList[m_nLogFoundPageIndex].Length - 1, LogFindMode.Alarm, false);
                }
            }
            if (nAlarmFoundDataIndex == -1)
            {
                m_nLogFoundPageIndex = nLogFoundPageIndex;
                ShowMessageBox.Show(ResMap.Lookup("MMI::OPLog::SearchNextNotFound"));
                return;
            }
            m_nLogFoundDataIndex = nAlarmFoundDataIndex;
            m_nLogDataPageIndex = m_nLogFoundPageIndex;
            LogPage(m_nLogDataPageIndex);
        }

        /// <summary>
        /// Same stepping as FindOPLogTimePrev, using the alarm criteria stored by the last
        /// FindOPLogAlarm.
        /// </summary>
        private void FindOPLogAlarmPrev(object sender, EventArgs e)
        {
            int nLogFoundPageIndex = m_nLogFoundPageIndex;
            int nAlarmFoundDataIndex;
            if (m_TOPLogList[m_nLogFoundPageIndex].Length <= m_nLogFoundDataIndex + 1)
            {
                m_nLogFoundPageIndex++;
                nAlarmFoundDataIndex = LogFindNext(ref m_nLogFoundPageIndex, 0, LogFindMode.Alarm, true);
            }
            else
                nAlarmFoundDataIndex = LogFindNext(ref m_nLogFoundPageIndex, m_nLogFoundDataIndex + 1, LogFindMode.Alarm, true);
            if (nAlarmFoundDataIndex == -1)
            {
                m_nLogFoundPageIndex = nLogFoundPageIndex;
                ShowMessageBox.Show(ResMap.Lookup("MMI::OPLog::SearchPrevNotFound"));
                return;
            }
            m_nLogFoundDataIndex = nAlarmFoundDataIndex;
            m_nLogDataPageIndex = m_nLogFoundPageIndex;
            LogPage(m_nLogDataPageIndex);
        }

        /// <summary>
        /// Input is a class prefix followed by a number, e.g. "spd12", matched case-insensitively.
        /// The text is turned into "SPD-12" for LogFindNext.
        /// </summary>
        private void FindOPLogAlarm(object sender, EventArgs e)
        {
            if (InputBox.Show(ResMap.Lookup("MMI::OPLog::FindAlarmHint"), ResMap.Lookup("Fenu::SystemInfo::FindOPLogAlarm")) == DialogResult.OK)
            {
                // Prefixes are tried in list order and the first match wins, so "PLCH" must
                // precede "PLC" and "RBTWRN"/"RBTCRI" must precede "RBT".
                String[] ALARM = new String[] { "COM", "COR", "MAR", "MOT", "OP", "PLCH", "PLC", "SPD", "MSG", "SERVO", "M2Yas", "M2Syn", "M3Yas", "M3Syn" , "SRI", "BGND","SPLCA","ECAT_D", "ECAT_P_A", "ECAT_P_W", "RBTWRN", "RBTCRI", "RBT" };
                String sAlarm;
                String sAlarmNumber;
                Boolean bFindAlarmClass = true;
                for (Int32 nAlarmIndex = 0; nAlarmIndex < ALARM.Length; nAlarmIndex++)
                {
                    String szAlarm = ALARM[nAlarmIndex];
                    if (InputBox.InputValue.ToUpper().StartsWith(szAlarm.ToUpper()))
                    {
                        bFindAlarmClass = false;
                        sAlarm = szAlarm;
                        sAlarmNumber = InputBox.InputValue.Substring(szAlarm.Length);
                        UInt16 nAlarmNo;
                        // The number must be a non-negative integer that fits in UInt16 (0 to
                        // 65535).
                        if (!Num.isNonNegativeInt(sAlarmNumber) || !UInt16.TryParse(sAlarmNumber, out nAlarmNo))
                        {
                            ShowMessageBox.Show(ResMap.Lookup("MMI::Message::InvalidDataInput"));
                            break;
                        }
                        if (m_nLogFoundDataIndex == -1)
                            m_nLogFoundDataIndex = LogFindNext(ref m_nLogDataPageIndex, 0, LogFindMode.Alarm, sAlarm + "-" + sAlarmNumber);
                        else
                            m_nLogFoundDataIndex = LogFindNext(ref m_nLogDataPageIndex, m_nLogFoundDataIndex, LogFindMode.Alarm, sAlarm + "-" + sAlarmNumber);
                        if (m_nLogFoundDataIndex == -1)
                        {
                            ShowMessageBox.Show(InputBox.InputValue + ResMap.Lookup("MMI::OPLog::SearchNotFound"));
                            break;
                        }
                        m_nLogFoundPageIndex = m_nLogDataPageIndex;
                        LogPage(m_nLogDataPageIndex);
                        RaiseChangeFenu("SysLogFindAlarm");
                        break;
                    }
                }
                // Still true only when no class prefix matched the input.
                if (bFindAlarmClass)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Message::InvalidDataInput"));
                }
            }
        }

        /// <summary>
        /// Input must be "I" followed by a number in UInt16 range, e.g. "I25". The whole string is
        /// passed on, and LogFindNext strips the "I".
        /// </summary>
        private void FindOPLogIBit(object sender, EventArgs e)
        {
            if (InputBox.Show(ResMap.Lookup("MMI::OPLog::FindIBitHint"), ResMap.Lookup("Fenu::SystemInfo::FindOPLogIBit"), "") == DialogResult.OK)
            {
                if (InputBox.InputValue.Length > 0)
                {
                    UInt16 nIBit;
                    if ((Str.NotEqu(InputBox.InputValue.Substring(0, 1), "I")) || (!Num.isNonNegativeInt(InputBox.InputValue.Substring(1))) || (!UInt16.TryParse(InputBox.InputValue.Substring(1), out nIBit)))
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Message::InvalidDataInput"));
                        return;
                    }
                    if (m_nLogFoundDataIndex == -1)
                        m_nLogFoundDataIndex = LogFindNext(ref m_nLogDataPageIndex, 0, LogFindMode.IBit, InputBox.InputValue);
                    else
                        m_nLogFoundDataIndex = LogFindNext(ref m_nLogDataPageIndex, m_nLogFoundDataIndex, LogFindMode.IBit, InputBox.InputValue);
                    if (m_nLogFoundDataIndex == -1)
                    {
                        ShowMessageBox.Show(InputBox.InputValue + ResMap.Lookup("MMI::OPLog::SearchNotFound"));
                        return;
                    }
                    m_nLogFoundPageIndex = m_nLogDataPageIndex;
                    LogPage(m_nLogDataPageIndex);
                    RaiseChangeFenu("SysLogFindIBit");
                }
                else
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Message::InvalidDataInput"));
            }
        }

        /// <summary>
        /// Steps to the previous matching I-bit record toward lower indices, reusing the bit number
        /// stored by FindOPLogIBit.
        /// </summary>
        private void FindIBitNext(object sender, EventArgs e)
        {
            int nLogFoundPageIndex = m_nLogFoundPageIndex;
            int nIBitFoundDataIndex;
            if (m_nLogFoundDataIndex > 0)
                nIBitFoundDataIndex = LogFindNext(ref m_nLogFoundPageIndex, m_nLogFoundDataIndex - 1, LogFindMode.IBit, false);
            else
            {
                if ((m_nLogFoundPageIndex - 1) < 0)
                    nIBitFoundDataIndex = -1;
                else
                {
                    m_nLogFoundPageIndex--;
                    nIBitFoundDataIndex = LogFindNext(ref m_nLogFoundPageIndex, m_TOPLogList[m_nLogFoundPageIndex].Length - 1, LogFindMode.IBit, false);
                }
            }
            if (nIBitFoundDataIndex == -1)
            {
                m_nLogFoundPageIndex = nLogFoundPageIndex;
                ShowMessageBox.Show(ResMap.Lookup("MMI::OPLog::SearchNextNotFound"));
                return;
            }
            m_nLogFoundDataIndex = nIBitFoundDataIndex;
            m_nLogDataPageIndex = m_nLogFoundPageIndex;
            LogPage(m_nLogDataPageIndex);
        }

        /// <summary>
        /// Steps to the next matching I-bit record toward higher indices; it needs a prior hit that
        /// points at a cached page.
        /// </summary>
        private void FindIBitPrev(object sender, EventArgs e)
        {
            int nLogFoundPageIndex = m_nLogFoundPageIndex;
            int nIBitFoundDataIndex;
            if (m_TOPLogList[m_nLogFoundPageIndex].Length <= m_nLogFoundDataIndex + 1)
            {
                m_nLogFoundPageIndex++;
                nIBitFoundDataIndex = LogFindNext(ref m_nLogFoundPageIndex, 0, LogFindMode.IBit, true);
            }
            else
                nIBitFoundDataIndex = LogFindNext(ref m_nLogFoundPageIndex, m_nLogFoundDataIndex + 1, LogFindMode.IBit, true);
            if (nIBitFoundDataIndex == -1)
            {
                m_nLogFoundPageIndex = nLogFoundPageIndex;
                ShowMessageBox.Show(ResMap.Lookup("MMI::OPLog::SearchPrevNotFound"));
                return;
            }
            m_nLogFoundDataIndex = nIBitFoundDataIndex;
            m_nLogDataPageIndex = m_nLogFoundPageIndex;
            LogPage(m_nLogDataPageIndex);
        }

        /// <summary>
        /// Selects the branch in LogFindNext; any other value makes it return -1.
        /// </summary>
        private enum LogFindMode : ushort
        {
            Date = 1,
            Time = 2,
            TimeNextPrev = 3,
            IBit = 4,
            Alarm = 5
        }

    }
}
