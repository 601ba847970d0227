/*
 * Shows a service log file in a read-only text control placed over a browser page, and keeps it
 * current while the screen is visible. The "DoDipoleLog" action checks that the file exists before
 * switching to this screen. On_Init builds the browser, the text control and a 300 ms timer;
 * On_Show enables them, and On_Hide stops them. Each tick compares the file's last-write time with
 * the one stored at the last load and reloads on any difference, under a named mutex that other
 * processes can open by the same name. Page Up and Page Down move the text control's current line
 * in steps of 22.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
  #region - Screen Class -
  class Scr_DipoleLog : ScreenBase
  {
    private OCBrowser m_ocbDipoleLog;
    private OCText m_octDipoleLog;
    private Timer m_tmr_300ms;
    /// <summary>
    /// Write time recorded after the last successful load; the timer compares the file's current
    /// write time against it.
    /// </summary>
    private DateTime m_szLastFileWriteTime;
    /// <summary>
    /// Created on the first load and reused for every later wait.
    /// </summary>
    private IntPtr m_hDipoleLogMutex = IntPtr.Zero;

    /// <summary>
    /// Number of lines that one Page Up or Page Down moves.
    /// </summary>
    private int m_nLinesPerPage = 22;

    private string m_szServLogPath = @"\DiskC\ServLOG.txt";
    #region - Constructor -
    public Scr_DipoleLog()
    {
      CreateScreen();
    }

    #endregion

    #region - Event -
    protected override void On_Hide(object sender, ActionEventArgs e)
    {
      m_tmr_300ms.Enabled = false;
      m_ocbDipoleLog.RefreshEnabled = false;
    }

    protected override internal void On_KeyDown(object sender, KeyEventArgs e)
    {
      // Only names the ChangePage argument: Keys.Next is Page Down and Keys.Prior is Page Up.
      const bool bIsPageUp = true;
      if (e.KeyCode == Keys.Next)
      {
        ChangePage(!bIsPageUp);
      }
      if (e.KeyCode == Keys.Prior)
      {
        ChangePage(bIsPageUp);
      }
    }

    protected override void On_Init()
    {
      #region - Create OCBrowser -
      m_ocbDipoleLog = new OCBrowser();
      m_ocbDipoleLog.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
      m_ocbDipoleLog.Location = new Point(0, 0);
      m_ocbDipoleLog.Size = new System.Drawing.Size(this.Width, this.Height);
      m_ocbDipoleLog.BorderStyle = BorderStyle.Fixed3D;
      m_ocbDipoleLog.BackColor = Color.White;
      m_ocbDipoleLog.RefreshEnabled = false;
      m_ocbDipoleLog.XmlDefaultSize = new Size(800, 50);
      m_ocbDipoleLog.Font = new Font(MMIConfig.DefAppFontType, 12f * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
      this.Controls.Add(m_ocbDipoleLog);
      #endregion

      #region - Create OCText -
      m_octDipoleLog = new OCText();
      m_octDipoleLog.BackColor = System.Drawing.Color.FromArgb((int)(byte)(255), (int)(byte)(255), (int)(byte)(255));
      m_octDipoleLog.ForeColor = System.Drawing.Color.FromArgb((int)(byte)(0), (int)(byte)(0), (int)(byte)(0));
      m_octDipoleLog.Font = new Font(MMIConfig.DefAppFontType, 12f, FontStyle.Regular);
      m_octDipoleLog.Visible = true;
      m_octDipoleLog.OpMode = OCText.EOpMode.ReadOnly;
      this.Controls.Add(m_octDipoleLog);
      #endregion

      #region - Create Timer 300ms -
      m_tmr_300ms = new Timer();
      m_tmr_300ms.Enabled = false;
      m_tmr_300ms.Interval = 300;
      m_tmr_300ms.Tick += new EventHandler(m_tmr_300ms_Tick);
      #endregion

      #region Load xml
      try
      {
        m_ocbDipoleLog.LoadPage(Paths.Res.RePath(@"Screen\DipoleLog\Brw_DipoleLog_Main.xml"), true);
        // Lays out both controls once the page is loaded; any exception from loading or layout is
        // swallowed, so the screen is still built.
        OnResize(null);
      }
      catch
      {
      }
      #endregion
    }

    protected override void On_Show()
    {
      m_ocbDipoleLog.RefreshEnabled = true;
      m_ocbDipoleLog.Focus();
      m_tmr_300ms.Enabled = true;
      // The text control is raised and loaded here only when this PLC bit is on; the timer starts
      // either way and loads the file once its write time differs from the stored one.
      if (OpenCNC.Cnc.PLC.SBit[(int)OpenCNC.Cnc.PLC.SBitType.USER_M888] == SBitState.ON)
      {
        m_octDipoleLog.BringToFront();
        LoadOCTextFile();
      }
    }

    protected override void OnResize(EventArgs e)
    {
      Rectangle rt = base.GetClientRect();
      if (m_ocbDipoleLog != null)
      {
        m_ocbDipoleLog.Location = new Point(rt.X, rt.Y); ;
        m_ocbDipoleLog.Size = new Size(rt.Width, rt.Height);
      }

      if (m_octDipoleLog != null)
      {
        // Takes the text control's bounds from a panel entry in this XML file when it is valid,
        // otherwise falls back to a computed position.
        PanelRectangle rectPan = new PanelRectangle(Paths.Res.RePath(@"\Common\AppData\DipoleLog.xml"), @"Pan_DipoleLog");
        if (rectPan.DataValid)
        {
          m_octDipoleLog.Location = ReLayout.Point(rectPan.Left, rectPan.Top);
          m_octDipoleLog.Size = ReLayout.Size(rectPan.Width, rectPan.Height);
          m_octDipoleLog.BorderStyle = rectPan.PanelBorder;
        }
        else
        {
          // With a 724x410 client rect at the origin and a stretch of 1, x = 482 - 30 = 452 and y
          // = 205 + 5 = 210, while the size stays the full client size.
          m_octDipoleLog.Location = new Point(rt.X + rt.Width * 2 / 3 - (int)(30 * MMIConfig.ScreenStretch), rt.Height / 2 + (int)(5 * MMIConfig.ScreenStretch));
          m_octDipoleLog.Size = new Size(rt.Width, rt.Height);
          m_octDipoleLog.BorderStyle = BorderStyle.Fixed3D;
        }
      }
      base.OnResize(e);
    }

    #endregion

    #region - Private method -

    private void CreateScreen()
    {
      #region - Set Basic info -
      this.ClientSize = ReLayout.Size(724, 410);
      #endregion

      #region - Set Common info -
      this.ScreenName = "DipoleLog";
      m_szHelpFile = this.ScreenName;
      #endregion

      #region - Add Actions -
      this.AddAction("DoDipoleLog", new ScreenBase.DoActionHandler(DoDipoleLog));
      #endregion
    }
    void m_tmr_300ms_Tick(object sender, EventArgs e)
    {
      if (this.m_ocbDipoleLog == null)
        return;

      // Reloads only when the write time has changed, so an unchanged file is not read again every
      // 300 ms.
      if (IsLogChanged())
      {
        LoadOCTextFile();
      }

    }
    private void DoDipoleLog(object sender, EventArgs e)
    {
      // Stops before switching if the log file is absent, so the screen is never shown without a
      // file to load.
      if (!System.IO.File.Exists(this.m_szServLogPath))
      {
        ShowMessageBox.Show(ResMap.Lookup(@"DipoleLog::FileNotFound"));
        return;
      }
      RaiseChangeFenu("DipoleLog");
      RaiseSwitchScreen();
    }

    private void LoadOCTextFile()
    {
      int result = 0;
      if (m_hDipoleLogMutex == IntPtr.Zero)
        m_hDipoleLogMutex = WinApi.CreateMutex(IntPtr.Zero, false, "DipoleLog");
      IntPtr Mutex = m_hDipoleLogMutex;
      // Waits up to 5000 ms for the named mutex. On a timeout the load is skipped and the stored
      // write time is kept, so the next tick tries again.
      result = WinApi.WaitForSingleObject(Mutex, 5000);

      if (result != WinApi.WAIT_TIMEOUT)
      {
        this.m_octDipoleLog.Text = "";
        this.m_octDipoleLog.LoadFile(this.m_szServLogPath);
        // Moves to the last line so the newest log entries are shown.
        this.m_octDipoleLog.LineNo = this.m_octDipoleLog.LineCount - 1;
        this.m_szLastFileWriteTime = GetLastFileWriteTime();
      }
      WinApi.ReleaseMutex(Mutex);
    }
    private void ChangePage(bool bIsPageUp)
    {
      if (bIsPageUp)
      {
        // Example: with LineNo 30, Page Up gives 8; with LineNo 15, it gives 0.
        if (m_octDipoleLog.LineNo > m_nLinesPerPage)
          m_octDipoleLog.LineNo -= m_nLinesPerPage;
        else
          m_octDipoleLog.LineNo = 0;
      }
      else
      {
        // Example: with 100 lines and LineNo 90, 99 is not greater than 112, so LineNo becomes 99,
        // the last line.
        if ((m_octDipoleLog.LineCount - 1) > (m_octDipoleLog.LineNo + m_nLinesPerPage))
          m_octDipoleLog.LineNo += m_nLinesPerPage;
        else
          m_octDipoleLog.LineNo = m_octDipoleLog.LineCount - 1;
      }
    }

    private bool IsLogChanged()
    {
      DateTime dtTemp = GetLastFileWriteTime();
      // Any difference counts as a change, including an earlier write time.
      if (dtTemp == m_szLastFileWriteTime)
        return false;

      return true;
    }

    private DateTime GetLastFileWriteTime()
    {
      System.IO.FileInfo fi = new System.IO.FileInfo(m_szServLogPath);
      return fi.LastWriteTime;

    }
    #endregion
  }
  #endregion
}
