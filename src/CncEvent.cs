/*
 * Relays events raised by the static Cnc object to subscribers of this hidden control, holding
 * them back until the application is ready. Init hooks each Cnc event to a private handler. Until
 * Enable is called, each handler only sets a pending flag under m_initLock. Enable clears the init
 * state and replays each pending event once, on the calling thread. After that, handlers forward
 * each event through Control.Invoke, which runs subscribers on the thread that owns the control's
 * handle and waits for them.
 */
namespace Calleno.MMICommon
{
    using Calleno.OpenCNC;
    using System;
    using System.Windows.Forms;

    public class CncEvent : Control
    {
        /// <summary>
        /// True from construction until Enable. While it is true, incoming events are recorded as
        /// pending flags instead of being delivered.
        /// </summary>
        private bool m_isInitState = true;

        /// <summary>
        /// Shared lock object that guards m_isInitState and the pending flags.
        /// </summary>
        private readonly object m_initLock = new object();

        private bool m_bCncAlarmChanged;
        /// <summary>
        /// Each event has a pending flag, set during the init state, paired with the delegate field
        /// that holds its subscribers.
        /// </summary>
        private EventHandler m_cncAlarmChanged;
        private bool m_bCncParamChanged;
        private EventHandler m_cncParamChanged;
        private bool m_bCncReloadPLC;
        private EventHandler m_cncReloadPLCHandler;
        private bool m_bCncShutdown;
        private EventHandler m_cncShutdown;
        private bool m_bCncResetHappen;
        private EventHandler m_cncResetHappen;
        private bool m_bCncModeChanged;
        private EventHandler m_cncModeChanged;
        private bool m_bCncStatusChanged;
        private EventHandler m_cncStatusChanged;
        private bool m_bCncCheckedRegisterValueChanged;
        private CheckedRegisterEventHandler m_cncRegisterValueChanged;
        /// <summary>
        /// Holds only the arguments of the latest register change seen during the init state. An
        /// earlier one is overwritten, so replay delivers just the last.
        /// </summary>
        private RegisterValueChangeArgs m_RegisterValueCangeArgs;

        private bool m_bCncAbsCoordChanged;
        private EventHandler m_cncCoordChanged;
        private bool m_bCncSvoPowerOff;
        private EventHandler m_cncSvoPowerOff;



        /// <summary>
        /// Custom accessors keep the subscribers in private delegate fields, so the Cnc handlers
        /// and the replay in CheckCncPendingEvent can test them for null and call them directly.
        /// </summary>
        public event EventHandler CncAlarmChanged
        {
            add { m_cncAlarmChanged += value; }
            remove { m_cncAlarmChanged -= value; }
        }
       
        public event EventHandler CncParamChanged
        {
            add { m_cncParamChanged += value; }
            remove { m_cncParamChanged -= value; }
        }

        public event EventHandler CncShutdown
        {
            add { m_cncShutdown += value;}
            remove{this.m_cncShutdown -= value;}
        }

        public event EventHandler CncResetHappen
        {
            add { m_cncResetHappen += value; }
            remove { m_cncResetHappen -= value; }
        }

        public event EventHandler CncModeChanged
        {
            add { m_cncModeChanged += value; }
            remove { m_cncModeChanged -= value; }
        }
        public event EventHandler CncStatusChanged
        {
            add { m_cncStatusChanged += value; }
            remove { m_cncStatusChanged -= value; }
        }

        public event EventHandler CncAbsCoordChanged
        {
            add { this.m_cncCoordChanged += value; }
            remove { this.m_cncCoordChanged -= value; }
        }
        public event EventHandler CncSvoPowerOff
        {
            add { this.m_cncSvoPowerOff += value; }
            remove { this.m_cncSvoPowerOff -= value; }
        }

        public event EventHandler CncReloadPLC
        {
            add { this.m_cncReloadPLCHandler += value; }
            remove { this.m_cncReloadPLCHandler -= value; }
        }

        public event CheckedRegisterEventHandler CncCheckedRegisterValueChanged
        {
            add { m_cncRegisterValueChanged += value; }
            remove { m_cncRegisterValueChanged -= value; }
        }

        internal void Init()
        {
            // Each call adds another subscription to each Cnc event, so a second call makes every
            // event arrive twice.
            Visible = false;
            Cnc.OnAlarmChanged += new EventHandler(Cnc_OnAlarmChanged);
            Cnc.OnParamChanged += new EventHandler(Cnc_OnParamChanged);
            Cnc.OnCncShutdown += new EventHandler(Cnc_OnCncShutdown);
            Cnc.OnResetHappen += new EventHandler(Cnc_OnResetHappen);
            Cnc.OnCncModeChanged += new EventHandler(Cnc_OnCncModeChanged);
            Cnc.OnCncStatusChanged += new EventHandler(Cnc_OnCncStatusChanged);
            Cnc.OnCheckedRegisterValueChanged += new CheckedRegisterEventHandler(Cnc_OnCheckedRegisterValueChanged);
            Cnc.OnAbsCoordChanged += new EventHandler(Cnc_OnAbsCoordChanged);
            Cnc.SvoPowerOff += new EventHandler(Cnc_SvoPowerOff);
            Cnc.OnReloadPLC += new EventHandler(Cnc_OnReloadPLC);
        }

        internal void TcpAlarmReCheck()
        {
            // Takes the alarm path as if Cnc had raised an alarm change whenever alarms are
            // pending. Before Enable this only marks the alarm as pending; after it, subscribers
            // are notified.
            if( Cnc.Alarm.PendingCount > 0 )
                Cnc_OnAlarmChanged(null,null);
        }

        internal void Enable()
        {
            // The lock is taken on one shared object, so the handlers and Enable exclude each other.
            lock (m_initLock)
            {
                // The flag is cleared inside the lock. A handler that ran before this point has
                // already set its flag, and one that runs after it delivers directly, so no event
                // falls between the two.
                m_isInitState = false;
                // 啟用後檢查是否有尚未處理的事件
                CheckCncPendingEvent();
                return;
            }
        }

        void Cnc_OnCheckedRegisterValueChanged(RegisterValueChangeArgs e)
        {
            lock (m_initLock)
            {
                if (m_isInitState)
                {
                    this.m_bCncCheckedRegisterValueChanged = true;
                    m_RegisterValueCangeArgs = e;
                    return;
                }
            }
            // Invoke passes e as the single argument to the CheckedRegisterEventHandler.
            if (m_cncRegisterValueChanged != null)
                Invoke(m_cncRegisterValueChanged, e);
        }

        void Cnc_OnCncStatusChanged(object sender, EventArgs e)
        {
            lock (m_initLock)
            {
                if (m_isInitState)
                {
                    this.m_bCncStatusChanged = true;
                    return;
                }
            }
            // Invoke is called outside the lock, so a background handler waiting for the UI thread
            // does not hold m_initLock. If Enable runs on that UI thread, holding the lock here
            // could leave both threads waiting on each other. The two nulls become sender and e.
            if (m_cncStatusChanged != null)
                Invoke(m_cncStatusChanged, null, null);
        }

        void Cnc_OnCncModeChanged(object sender, EventArgs e)
        {
            lock (m_initLock)
            {
                if (m_isInitState)
                {
                    this.m_bCncModeChanged = true;
                    return;
                }
            }
            if (m_cncModeChanged != null)
                Invoke(m_cncModeChanged, null, null);
        }

        void Cnc_OnResetHappen(object sender, EventArgs e)
        {
            lock (m_initLock)
            {
                if (m_isInitState)
                {
                    this.m_bCncResetHappen = true;
                    return;
                }
            }
            if (m_cncResetHappen != null)
                Invoke(m_cncResetHappen, null, null);
        }

        private void Cnc_OnCncShutdown(object sender, EventArgs e)
        {
            lock (m_initLock)
            {
                if (m_isInitState)
                {
                    this.m_bCncShutdown = true;
                    return;
                }
            }
            if (m_cncShutdown != null)
                Invoke(m_cncShutdown, null, null);
        }
        
        void Cnc_OnReloadPLC(object sender, EventArgs e)
        {
            lock (m_initLock)
            {
                if (m_isInitState)
                {
                    this.m_bCncReloadPLC = true;
                    return;
                }
            }
            if (m_cncReloadPLCHandler != null)
                Invoke(m_cncReloadPLCHandler, null, null);
        }

        void Cnc_OnParamChanged(object sender, EventArgs e)
        {
            lock (m_initLock)
            {
                if (m_isInitState)
                {
                    this.m_bCncParamChanged = true;
                    return;
                }
            }
            if (m_cncParamChanged != null)
                Invoke(m_cncParamChanged, null, null);
        }

        private void Cnc_OnAlarmChanged(object sender, EventArgs e)
        {
            lock (m_initLock)
            {
                if (m_isInitState)
                {
                    this.m_bCncAlarmChanged = true;
                    return;
                }
            }
            // Reached both from Cnc and from TcpAlarmReCheck, which passes a null sender and null
            // arguments.
            if (m_cncAlarmChanged != null)
                Invoke(m_cncAlarmChanged, null, null);
        }

        void Cnc_OnAbsCoordChanged(object sender, EventArgs e)
        {
            lock (m_initLock)
            {
                if (m_isInitState)
                {
                    this.m_bCncAbsCoordChanged = true;
                    return;
                }
            }
            if (m_cncCoordChanged != null)
                Invoke(m_cncCoordChanged, null, null);

        }
        void Cnc_SvoPowerOff(object sender, EventArgs e)
        {
            lock (m_initLock)
            {
                if (m_isInitState)
                {
                    this.m_bCncSvoPowerOff = true;
                    return;
                }
            }
            if (this.m_cncSvoPowerOff != null)
                Invoke(this.m_cncSvoPowerOff, null, null);
        }

        /// <summary>
        /// Runs from Enable with m_initLock held. Subscribers therefore run directly on the thread
        /// that calls Enable rather than through Invoke, and a Cnc handler on another thread waits
        /// until replay finishes.
        /// </summary>
        private void CheckCncPendingEvent()
        {
            // Replays pending events in a fixed order: reload PLC first, then alarm, parameter,
            // shutdown, reset, mode, status, register, coordinate and servo power-off. Several
            // occurrences of one kind during the init state collapse into one call.
            if (m_bCncReloadPLC)
            {
                if (m_cncReloadPLCHandler != null)
                    m_cncReloadPLCHandler(null, null);
                // A flag is cleared only after its subscribers return. If one throws, the
                // exception leaves Enable and the remaining flags stay set.
                m_bCncReloadPLC = false;
            }
            if (this.m_bCncAlarmChanged)
            {
                if (m_cncAlarmChanged != null)
                    m_cncAlarmChanged(null, null);
                this.m_bCncAlarmChanged = false;
            }
            if (this.m_bCncParamChanged)
            {
                if (m_cncParamChanged != null)
                    m_cncParamChanged(null, null);
                this.m_bCncParamChanged = false;
            }
            if (this.m_bCncShutdown)
            {
                if (m_cncShutdown != null)
                    m_cncShutdown(null, null);
                this.m_bCncShutdown = false;
            }
            if (this.m_bCncResetHappen)
            {
                if (m_cncResetHappen != null)
                    m_cncResetHappen(null, null);
                this.m_bCncResetHappen = false;
            }
            if (this.m_bCncModeChanged)
            {
                if (m_cncModeChanged != null)
                    m_cncModeChanged(null, null);
                this.m_bCncModeChanged = false;
            }
            if (this.m_bCncStatusChanged)
            {
                if (m_cncStatusChanged != null)
                    m_cncStatusChanged(null, null);
                this.m_bCncStatusChanged = false;
            }
            if (this.m_bCncCheckedRegisterValueChanged)
            {
                // Delivers the arguments saved in m_RegisterValueCangeArgs, unlike the other
                // events, which pass a null sender and null arguments.
                if (m_cncRegisterValueChanged != null)
                    m_cncRegisterValueChanged(m_RegisterValueCangeArgs);
                this.m_bCncCheckedRegisterValueChanged = false;
            }
            if (this.m_bCncAbsCoordChanged)
            {
                if( m_cncCoordChanged != null )
                    m_cncCoordChanged( null , null );
                this.m_bCncAbsCoordChanged = false;
            }
            if (this.m_bCncSvoPowerOff)
            {
                if (this.m_cncSvoPowerOff != null)
                    this.m_cncSvoPowerOff(null, null);
                this.m_bCncSvoPowerOff = false;
            }
        }
    }
}
