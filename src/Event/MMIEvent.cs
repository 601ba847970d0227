/*
 * Provides two process-wide static events, one for alarm changes and one that carries a text
 * message when an update is ready, along with methods that raise them. Each raise method checks
 * for subscribers first, so raising an event that has no handlers does nothing.
 */
using System;

namespace Calleno.MMICommon.Event
{
    public class MMIEventArgs : EventArgs
    {
        public string szMessage = "";
        public MMIEventArgs(string szMsg)
        {
            szMessage = szMsg;
        }
    }

    public static class MMIEvent
    {
        public delegate void MMIEventHandler(object sender, EventArgs e);
        public static event MMIEventHandler MMIAlarmChanged;

        public delegate void MMIUpdateReadyEventHandler(object sender, MMIEventArgs e);
        public static event MMIUpdateReadyEventHandler MMIUpdateReadyEvent;

        /// <summary>
        /// Handlers run synchronously on the caller's thread, in the order they subscribed. Because
        /// the event is static, each subscriber stays referenced until it unsubscribes.
        /// </summary>
        public static void TransferAlarm(object sender, EventArgs e)
        {
            if (MMIAlarmChanged != null)
                MMIAlarmChanged(sender, e);
        }

        public static void RaiseUpdateReadyEvent(object sender, MMIEventArgs e)
        {
            if (MMIUpdateReadyEvent != null)
                MMIUpdateReadyEvent(sender, e);
        }
    }
}
