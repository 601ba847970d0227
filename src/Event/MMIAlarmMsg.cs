/*
 * Keeps one static array of alarm entries: AlarmMsgManage stores the array it is given,
 * ClearAlarmMsg replaces it with an empty one, and GetPending returns that same array reference.
 */
using Calleno.OpenCNC;

namespace Calleno.MMICommon.Event
{
    public static class MMIAlarmMsg
    {
        public static TAlarmInfo[] GetPending()
        {
            return m_AlarmInfo;
        }

        /*---------- MMIAlarmMsg:AlarmMsgManage Event ------------*/
        public static void AlarmMsgManage(object sender, TAlarmInfo[] Params)
        {
            m_AlarmInfo = Params;
        }

        /// <summary>
        /// Reads zero at start; if AlarmMsgManage was given null, reading this throws
        /// NullReferenceException.
        /// </summary>
        public static int PendingCount
        {
            get { return m_AlarmInfo.Length; }
        }
        /*---------- MMIAlarmMsg:ClearAlarmMsg Event ------------*/
        public static void ClearAlarmMsg()
        {
            m_AlarmInfo = new TAlarmInfo[0];
        }
        static TAlarmInfo[] m_AlarmInfo = new TAlarmInfo[0];
    }
}
