using System;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    /// <summary>
    /// The argument a DllAction procedure receives: the screen that raised the action and, for
    /// input actions, its browser, the focused component and the new and old input text.
    /// </summary>
    public class DllActionParameter
    {
        public readonly ScreenBase Screen;
        public readonly OCBrowser Browser;
        public readonly String FocusName;
        public readonly String InputString;
        public readonly String OldInputString;

        public DllActionParameter(ScreenBase screen)
            : this(screen, null, "", "", "")
        {
        }

        public DllActionParameter(ScreenBase screen, OCBrowser browser, String focusname, String inputstring, String oldinputstring)
        {
            Screen = screen;
            Browser = browser;
            FocusName = focusname;
            InputString = inputstring;
            OldInputString = oldinputstring;
        }
    }
}
