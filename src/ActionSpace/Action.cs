/*
 * Holds an immutable pair of action type and name, set only in a constructor and exposed through
 * read-only properties. The one-argument constructor fixes the type to ActionType.Internal, and
 * the other takes the type from its caller.
 */
using System;

namespace Calleno.MMICommon.ActionSpace
{
    sealed public class Action
    {
        private ActionType m_ActionType;
        private String m_szName;

        /// <summary>
        /// 動作類型
        /// </summary>
        public ActionType Type
        {
            get { return m_ActionType; }
        }

        /// <summary>
        /// 動作名稱
        /// </summary>
        public String szName
        {
            get { return m_szName; }
        }

        public Action(String szNewAction)
        {
            m_ActionType = ActionType.Internal;
            m_szName = szNewAction;
        }

        public Action(ActionType newType, String szNewAction)
        {
            m_ActionType = newType;
            m_szName = szNewAction;
        }
    }
}
