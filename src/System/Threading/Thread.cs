using System;

namespace System.Threading
{
    /// <summary>
    /// 請改用 MMI_Thread
    /// </summary>
    [Obsolete("請改用 MMI_Thread", true)]
    public abstract class Thread
    {
        /// <summary>
        /// Marked obsolete as an error, so any use of this Thread type fails to compile.
        /// </summary>
        protected Thread() { }
    }
}
