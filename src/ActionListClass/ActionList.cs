/*
 * Pairs a string value with a list of strings. The constructor copies the given list's items into
 * a new list, so later changes to the caller's list do not reach Actions; a null list throws.
 */
using System;
using System.Collections.Generic;

namespace Calleno.MMICommon.ActionListClass
{
    class ActionList
    {
        public String Value
        {
            get
            {
                return this.m_szValue;
            }
        }
        public List<String> Actions
        {
            get
            {
                return this.m_szActionList;
            }
        }

        public ActionList(String szAction, List<String> al)
        {
            this.m_szValue = szAction;
            this.m_szActionList = new List<String>();
            this.m_szActionList.AddRange(al.ToArray());
        }

        private String m_szValue;
        private List<String> m_szActionList;
    }
}
