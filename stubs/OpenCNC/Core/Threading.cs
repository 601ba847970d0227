// Stand-in for the maker's thread wrapper (Calleno.OpenCNC.Threading.MMI_Thread, MMI_ThreadPriority): a real System.Threading.Thread.
using System.Threading;

namespace Calleno.OpenCNC.Threading
{
    /// <summary>
    /// Wraps one System.Threading.Thread and passes each call straight to it; Priority remembers
    /// the chosen level, maps it onto ThreadPriority and ignores a ThreadStateException from that
    /// thread.
    /// </summary>
    public enum MMI_ThreadPriority { Lowest, BelowNormal, Normal, THREAD_PRIORITY_ABOVE_NORMAL, Highest }

    public class MMI_Thread
    {
        readonly Thread m_Thread;
        MMI_ThreadPriority m_Priority = MMI_ThreadPriority.Normal;

        public MMI_Thread(ThreadStart start) { m_Thread = new Thread(start); }

        public static void Sleep(int nMilliseconds) { Thread.Sleep(nMilliseconds); }

        public void Start() { m_Thread.Start(); }
        public void Join() { m_Thread.Join(); }
        public void Abort() { m_Thread.Abort(); }
        public bool IsBackground { get { return m_Thread.IsBackground; } set { m_Thread.IsBackground = value; } }

        public MMI_ThreadPriority Priority
        {
            get { return m_Priority; }
            set
            {
                m_Priority = value;
                ThreadPriority p = value == MMI_ThreadPriority.Lowest ? ThreadPriority.Lowest
                    : value == MMI_ThreadPriority.BelowNormal ? ThreadPriority.BelowNormal
                    : value == MMI_ThreadPriority.THREAD_PRIORITY_ABOVE_NORMAL ? ThreadPriority.AboveNormal
                    : value == MMI_ThreadPriority.Highest ? ThreadPriority.Highest : ThreadPriority.Normal;
                try { m_Thread.Priority = p; } catch (ThreadStateException) { }
            }
        }
    }
}
