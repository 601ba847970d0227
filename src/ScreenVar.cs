/*
 * Holds static screen state; ScrTxEditorFocus starts at 1.
 */
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    public class ScreenVar
    {
        // screen variable
        internal static int ScrTxEditorFocus = 1;

        public ScreenVar()
        {
        }

    }
}
