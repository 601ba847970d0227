/*
 * Carries the index of a menu button, together with its title and action, to DoItemSelected and
 * CursorChange handlers.
 */
using System;

namespace Calleno.MMICommon.OBControl
{
    namespace FenuListClass
    {
        public class SelectFenuArgs : System.EventArgs
        {            
            public int nFenuIndex;
            public string szFenuTitle;            
            public string szFenuAction;
            public SelectFenuArgs(int SelectItem)
            {
                nFenuIndex = SelectItem;
            }
        }
    }
}
