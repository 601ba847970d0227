/*
 * Shows a touch keyboard popup next to the focused field of another screen and returns the typed
 * text to it. CustomKeyBoard, called with the requesting screen as sender, loads that screen's
 * keyboard layout or the default one. It then sizes and places the popup beside the focused
 * component and switches to it. The text being typed lives in the page's keyboard value caption:
 * ProcessAction reads it, edits it for each key action and writes it back. ENTER sends the text to
 * the input line and notifies the caller, while ESC closes without sending.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    class Scr_KeyBoard : ScreenBase
    {
        OCBrowser m_ocbCustomKeyBoard;
        ScreenBase m_scrCallKeyBoard;
        /// <summary>
        /// Default layout, used at start and whenever the calling screen names no layout.
        /// </summary>
        string m_szCallenoDefaultKeyBoardXML = "CallenoKeyBoard.xml";
        /// <summary>
        /// Range hint from the calling screen. It is reapplied whenever a layout is loaded, because
        /// a new page replaces the caption.
        /// </summary>
        string m_szInputRangeHint = "";

        public Scr_KeyBoard()
        {
            CreateScreen();
        }

        #region Overrided Method
        protected internal override void ProcessAction(object sender, ActionEventArgs e)
        {
            // The caption read here is written back at the end of the method for every action, so
            // switching layouts keeps the typed text.
            String localszTmpKeyBoardOutputVal = m_ocbCustomKeyBoard.ComponentProperty["SYNTECKEYBOARDVALUE.caption"];
            // The prefix test ignores case, but the rest is matched as written, so only upper-case
            // key names reach the special cases. Any other key name, such as 7, is appended as it
            // stands.
            if (e.Action.ToUpper().StartsWith("SYNTECKEYEVENT_"))
            {
                String localKeyBoardFunc = e.Action.Substring("SYNTECKEYEVENT_".Length);
                switch (localKeyBoardFunc)
                {
                    case "BACKSPACE":
                        if (localszTmpKeyBoardOutputVal.Length > 0)
                            localszTmpKeyBoardOutputVal = localszTmpKeyBoardOutputVal.Substring(0, localszTmpKeyBoardOutputVal.Length - 1);
                        break;
                    case "CLEAR":
                        localszTmpKeyBoardOutputVal = "";
                        break;
                    case "ESC":
                        RaiseBackPreScreen();
                        m_scrCallKeyBoard = null;
                        break;
                    case "ENTER":
                        // Without a caller there is nowhere to send the value, so the popup stays
                        // open.
                        if (m_scrCallKeyBoard == null)
                            return;
                        // Closes the popup first, then sends the text and calls the caller's
                        // ProcessKeyInFinish. The caller reference is then dropped, so a later
                        // ENTER does nothing.
                        RaiseBackPreScreen();
                        RaiseSendValueToInputLine(localszTmpKeyBoardOutputVal);
                        m_scrCallKeyBoard.ProcessKeyInFinish();
                        m_scrCallKeyBoard = null;
                        break;
                    case "SEMICOLON":
                        localszTmpKeyBoardOutputVal += ";";
                        break;
                    default:
                        localszTmpKeyBoardOutputVal += localKeyBoardFunc;
                        break;
                }
            }

            if (e.Action.ToUpper().StartsWith("LOADANOTHERKEYBOARD_"))
            {
                String strIntoKeyboardXML = e.Action.Substring("LOADANOTHERKEYBOARD_".Length);
                m_ocbCustomKeyBoard.LoadPage(Paths.Res.RePath(@"Common\AppData\" + strIntoKeyboardXML), true);

                m_ocbCustomKeyBoard.ComponentProperty["SYNTECKEYBOARDRANGEHINT.caption"] = m_szInputRangeHint;
            }

            m_ocbCustomKeyBoard.ComponentProperty["SYNTECKEYBOARDVALUE.caption"] = localszTmpKeyBoardOutputVal;
        }

        /// <summary>
        /// The popup starts at zero size; SetKeyBoardLocationAndSize gives it its real position and
        /// size on each request.
        /// </summary>
        protected override void On_Init()
        {
            m_ocbCustomKeyBoard = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbCustomKeyBoard);
            this.Location = new Point(0, 0);
            this.Size = new Size(0, 0);
            m_ocbCustomKeyBoard.Location = new Point(0, 0);
            m_ocbCustomKeyBoard.LoadPage(Paths.Res.RePath(@"Common\AppData\" + m_szCallenoDefaultKeyBoardXML), true);
            CloseButtonVisible = false;
            SetTitleBarVisible(false);
            m_bMovable = true;
        }
        #endregion

        #region Method
        void CreateScreen()
        {
            this.LoadScreen();
            this.ClientSize = Tools.ReLayout.Size(1, 1);
            ScreenName = "KeyBoard";

            SetPopupbase(true);
            InitFenuActionDic();
            this.Location = Tools.ReLayout.Point(0, 0);
            this.Size = Tools.ReLayout.Size(1, 1);

            Priority = ScreenPriority.KeyBorad;
        }

        void InitFenuActionDic()
        {
            AddAction("CustomKeyBoard", CustomKeyBoard);
        }

        void CustomKeyBoard(object sender, EventArgs e)
        {
            // The request is ignored unless touch input is enabled and the sender is a screen.
            if (!Machine.Param.isTouchEnable)
                return;

            if (sender is ScreenBase)
            {
                m_scrCallKeyBoard = (ScreenBase)sender;

                // The screen is shown only when a layout was found and placed, but the captions
                // below are reset either way.
                if (SetUpKeyBoard())
                {
                    RaiseSwitchScreen();
                }

                m_ocbCustomKeyBoard.ComponentProperty["SYNTECKEYBOARDVALUE.caption"] = "";
                m_ocbCustomKeyBoard.ComponentProperty["SYNTECKEYBOARDRANGEHINT.caption"] = m_szInputRangeHint;
            }
        }

        bool SetUpKeyBoard()
        {
            // An empty name from the caller selects the default layout. A missing file, or any
            // exception during layout or hint lookup, makes this return false.
            String strIntoKeyboardXML = m_scrCallKeyBoard.GetKeyBoardXML();
            if (strIntoKeyboardXML.Length == 0)
                strIntoKeyboardXML = m_szCallenoDefaultKeyBoardXML;
            strIntoKeyboardXML = Paths.Res.RePath(@"Common\AppData\" + strIntoKeyboardXML);
            if (!File.Exists(strIntoKeyboardXML))
                return false;

            try
            {
                SetKeyBoardLocationAndSize(strIntoKeyboardXML);
                m_szInputRangeHint = GetInputRangeAndHint();
            }
            catch
            {
                return false;
            }

            return true;
        }

        void SetKeyBoardLocationAndSize(String XML)
        {
            // The page is loaded once to learn its PageWidth and PageHeight, then loaded again
            // after the control has been resized to them.
            m_ocbCustomKeyBoard.LoadPage(XML, true);

            Point scrCompLocation = new Point(0, 0);
            Size scrCompSize = new Size(0, 0);

            m_scrCallKeyBoard.GetFocusComponentLocationAndSize(ref scrCompLocation, ref scrCompSize);

            Point keyboardLocation = new Point(0, 0);
            Size keyBoardSize = new Size(0, 0);

            keyBoardSize.Width = m_ocbCustomKeyBoard.PageWidth;
            keyBoardSize.Height = m_ocbCustomKeyBoard.PageHeight;

            AutoDeterminKeyBoardLocation(scrCompLocation, scrCompSize, keyBoardSize, ref keyboardLocation);

            this.Location = keyboardLocation;
            this.Size = keyBoardSize;
            m_ocbCustomKeyBoard.Size = keyBoardSize;
            m_ocbCustomKeyBoard.LoadPage(XML, true);
        }

        /// <summary>
        /// Puts the keyboard at the component's left edge if it ends before the screen width,
        /// otherwise flush with the right edge. It goes below the component if it ends above the
        /// screen height, otherwise directly above it. Example: a 800 by 600 screen, a 100 by 30
        /// component at (700, 500) and a 300 by 200 keyboard give (500, 300).
        /// </summary>
        void AutoDeterminKeyBoardLocation(Point ComponentLocation, Size ComponentSize, Size KeyBoardSize, ref Point Location)
        {
            int nScrHeight = Platform.nScrHeight;
            int nScrWidth = Platform.nScrWidth;

            int nCompXLocation = ComponentLocation.X;
            if ((nCompXLocation + KeyBoardSize.Width) < nScrWidth)
            {
                Location.X = nCompXLocation;
            }
            else
            {
                Location.X = nScrWidth - KeyBoardSize.Width;
            }

            int nCompYLocation = ComponentLocation.Y + ComponentSize.Height;
            int nKeyBoardBottom = nCompYLocation + KeyBoardSize.Height;
            // A keyboard that would end exactly at the screen edge also counts as not fitting.
            if (nKeyBoardBottom < nScrHeight)
            {
                Location.Y = nCompYLocation;
            }
            else
            {
                Location.Y = ComponentLocation.Y - KeyBoardSize.Height;
            }
        }
        #endregion

        #region Private Tool
        /// <summary>
        /// Returns the caller's range hint unchanged.
        /// </summary>
        String GetInputRangeAndHint()
        {
            String strLimitHint = "";

            strLimitHint = m_scrCallKeyBoard.GetInputRangeHint();

            return strLimitHint;
        }
        #endregion
    }
}
