/*
 * Static state shared across the program: a breakpoint-search event that any caller can raise with
 * a data position, and the current DNC file name, which starts empty.
 */
namespace Calleno.MMICommon
{
    class DNCVar
    {
        public delegate void DoDNCBreakPointSearchEventHandler(object sender, int SearchDataPos);

        public static event DoDNCBreakPointSearchEventHandler DoDNCBreakPointSearch;
        public static void RaiseDoDNCBreakPointSearch(object sender, int SearchDataPos)
        {
            if (DoDNCBreakPointSearch != null)
            {
                DoDNCBreakPointSearch(sender, SearchDataPos);
            }
        }

        public static string DNC_FileName = "";
    }
}
