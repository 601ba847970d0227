/*
 * Provides three shared WinForms timers at 50, 300 and 1000 ms and re-raises each tick as the
 * Tick_50ms, Tick_300ms and Tick_1000ms events. The constructor creates the timers disabled, and
 * ticks begin only after Enable; nothing here turns them off again. Because these are Windows
 * Forms timers, handlers run on the UI thread's message loop.
 */
using System;
using System.Windows.Forms;

namespace Calleno.MMICommon.GlobalObject
{

    sealed internal class TimerManager
    {
        public event EventHandler Tick_50ms;
        public event EventHandler Tick_300ms;
        public event EventHandler Tick_1000ms;

        private Timer m_tmr50ms;
        private Timer m_tmr300ms;
        private Timer m_tmr1000ms;

        public TimerManager()
        {
            this.Init();
        }

        /// <summary>
        /// Starts all three timers together; call it after subscribers are attached so no early
        /// ticks are missed.
        /// </summary>
        public void Enable()
        {
            m_tmr50ms.Enabled = true;
            m_tmr300ms.Enabled = true;
            m_tmr1000ms.Enabled = true;
        }

        private void Init()
        {
            m_tmr50ms = new Timer();
            m_tmr300ms = new Timer();
            m_tmr1000ms = new Timer();

            m_tmr50ms.Interval = 50;
            m_tmr50ms.Tick += new EventHandler(tmr_50ms_Tick);
            m_tmr300ms.Interval = 300;
            m_tmr300ms.Tick += new EventHandler(tmr_300ms_Tick);
            m_tmr1000ms.Interval = 1000;
            m_tmr1000ms.Tick += new EventHandler(tmr_1000ms_Tick);
        }

        /// <summary>
        /// Forwards the tick with the timer as sender; with no subscribers the tick is dropped.
        /// </summary>
        private void tmr_50ms_Tick(object sender, EventArgs e)
        {
            if (Tick_50ms != null)
            {
                Tick_50ms(sender, e);
            }
        }

        private void tmr_300ms_Tick(object sender, EventArgs e)
        {
            if (Tick_300ms != null)
            {
                Tick_300ms(sender, e);
            }
        }

        private void tmr_1000ms_Tick(object sender, EventArgs e)
        {
            if (Tick_1000ms != null)
            {
                Tick_1000ms(sender, e);
            }
        }
    }
}
