/*
 * Blanks the primary screen with a black, borderless, topmost form and turns the backlight off
 * after a configurable idle time, then restores the display on any user activity. A 1000 ms timer
 * counts idle ticks against the parameter setting, starts the saver and mirrors its visibility to
 * a PLC bit. A 300 ms timer stops it when a PLC bit requests this. Key presses, mouse moves,
 * losing focus and the dialogs that receive Stop through Init all reset the counter, and long idle
 * time logs out certain users.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;   //for dll lib
using Calleno.OpenCNC;
using System.Drawing;
using Calleno.MMICommon.OBControl;
using System.Reflection;	//for reflection

namespace Calleno.MMICommon.GlobalObject
{
    //
    //energy saving mode (screen)
    //	
    internal class ScreenSaver
    {
        #region ----Define----
		internal delegate void StopHandler();
        #endregion
		
        #region ----Members----
        /// <summary>
        /// Parameter value times 60, compared with a counter that rises once per 1000 ms tick; e.g.
        /// 5 gives 300 ticks. A value of 0 turns the saver off.
        /// </summary>
        private int m_nScreenSaverSetting = Cnc.Param[3225] * 60;
        private int m_nScreenSaverCounter;
        private int m_nPreX = -1;
        private int m_nPreY = -1;
        /// <summary>
        /// Set when the saver starts and cleared on the next 1000 ms tick, so mouse moves arriving
        /// in that interval are ignored.
        /// </summary>
        private bool m_bScreenSaverSkipMouseMove;
        private Form m_frmScreenSaver;
        /// <summary>
        /// Window that was in the foreground when the saver started, given focus again by Stop.
        /// </summary>
        private IntPtr m_TopestWnd;
        #endregion

        #region ----Constructors----
        internal ScreenSaver()
        {//initial global param.
            m_frmScreenSaver = new Form();
            m_frmScreenSaver.FormBorderStyle = FormBorderStyle.None;
            m_frmScreenSaver.StartPosition = FormStartPosition.Manual;
            m_frmScreenSaver.Location = new Point(Screen.PrimaryScreen.Bounds.X, Screen.PrimaryScreen.Bounds.Y);
            m_frmScreenSaver.Size = new Size(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height);
            m_frmScreenSaver.BackColor = Color.Black;
            m_frmScreenSaver.Visible = false;
            m_frmScreenSaver.KeyDown += KeyDown;
            m_frmScreenSaver.MouseMove += MouseMove;
            m_frmScreenSaver.LostFocus += NormalEvent;
            m_frmScreenSaver.Deactivate += NormalEvent;
            Sys.Timer.Tick_300ms += tmr_300ms_Tick;
            Sys.Timer.Tick_1000ms += tmr_1000ms_Tick;
            Sys.CncEvent.CncParamChanged += OnParamChanged;
        }

        internal void Init()
        {
            // Hands Stop to these classes through their StopScreenSaver members, so that they can
            // reset the idle counter and hide the saver.
            Frm_MMIMessageBox.StopScreenSaver = Stop;
            InputBox.StopScreenSaver = Stop;
            Frm_LogInBox.StopScreenSaver = Stop;
            OBFileList.StopScreenSaver = Stop;
            OBDriverList.StopScreenSaver = Stop;
            OBFileListViewBase.StopScreenSaver = Stop;
            MultiInputBox.StopScreenSaver = Stop;
        }
        #endregion

        //impliment:events
        #region ----Events----
        internal void NormalEvent(object sender, EventArgs e)
        {
            Stop();
        }

        internal void KeyDown(object sender, KeyEventArgs e)
        {
            Stop();
        }

        internal void MouseMove(object sender, MouseEventArgs e)
        {
            if (m_bScreenSaverSkipMouseMove)
                return;

            if ((e.X != m_nPreX) || (e.Y != m_nPreY))
            {
                // The starting value -1 means no position has been recorded yet, so the first move
                // only stores coordinates and does not stop the saver.
                if (((m_nPreX != -1) && (m_nPreY != -1)))
                    Stop();
            }
            m_nPreX = e.X;
            m_nPreY = e.Y;
        }

        internal void Stop()
        {
            // Reset even when the saver is hidden, so every call restarts the idle time.
            m_nScreenSaverCounter = 0;
            if (!m_frmScreenSaver.Visible)
                return;

            m_frmScreenSaver.Visible = false;
            m_frmScreenSaver.SendToBack();
            Platform.BackLightOn();
            try
            {
                // With no saved foreground window, focus goes to the active screen's child
                // instead; exceptions while restoring focus are ignored.
                if (m_TopestWnd == IntPtr.Zero)
                {
                    if (Sys.ScreenManager.ActiveScreen != null)
                        Sys.ScreenManager.ActiveScreen.SetChildFocus();
                }
                else
                    WinApi.SetForegroundWindow(m_TopestWnd);
            }
            catch { }
        }

        internal void Start(object sender, EventArgs e)
        {//start screen saver
            m_TopestWnd = WinApi.GetForegroundWindow();
            m_frmScreenSaver.Visible = true;
            m_frmScreenSaver.TopMost = true;
            Platform.BackLightOff();
        }
        #endregion

        #region ----Private Methods----
        private void tmr_1000ms_Tick(object sender, EventArgs e)
        {
            if (m_nScreenSaverSetting == 0)
                return;

            m_nScreenSaverCounter++;

            if (m_bScreenSaverSkipMouseMove)
                m_bScreenSaverSkipMouseMove = false;

            // Once the counter passes 300 ticks, or the saver is about to start, the listed users
            // are logged out. While idle continues this check repeats on each tick.
            if (m_nScreenSaverCounter > 300  ||  (!m_frmScreenSaver.Visible && m_nScreenSaverCounter > m_nScreenSaverSetting))
            {
                if (Authority.AuthoManager.CurrentUser == "CALLENO"
                    || Authority.AuthoManager.CurrentUser == "M"
                    || Authority.AuthoManager.CurrentUser == "U")
                {
                    Authority.AuthoManager.LogOut();
                }
            }

            if (!m_frmScreenSaver.Visible && m_nScreenSaverCounter > m_nScreenSaverSetting) 
            {
                m_bScreenSaverSkipMouseMove = true;
                Start(null, null);
            }

            // Writes the saver state to the PLC on every tick: 0xff while visible, 0x00 otherwise.
            if (m_frmScreenSaver.Visible)
                Cnc.PLC.SBit[88] = 0xff;
            else
                Cnc.PLC.SBit[88] = 0x00;
        }

        private void tmr_300ms_Tick(object sender, EventArgs e)
        {
            if (m_frmScreenSaver.Visible && Cnc.PLC.CBit[88] == 0xff)
                Stop();
        }

        private void OnParamChanged(object sender, EventArgs e)
        {
            m_nScreenSaverSetting = Cnc.Param[3225] * 60;
            // The counter is cleared so that the new setting is measured from now.
            m_nScreenSaverCounter = 0;
        }
        #endregion
    }
}
