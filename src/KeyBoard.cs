namespace Calleno.MMICommon
{
    class KeyBoard
    {
        /// <summary>
        /// keybd_event 旗標 (KEYEVENTF_KEYUP)
        /// </summary>
        public enum ActionFlag
        {
            KeyDown = 0,
            KeyUp = 2
        }

        /// <summary>
        /// Takes a Windows virtual key code and returns true for keys that change text in an edit
        /// field.
        /// </summary>
        public static bool isEditKey(int nKeyvalue)
        {
            // 0x60 ~ 0x69  => Num0-Num9
            // 0x30 ~ 0x39  => Alpha 0-9
            if (((nKeyvalue >= 0x60) && (nKeyvalue <= 0x69)) || ((nKeyvalue >= 0x30) && (nKeyvalue <= 0x39)))
            {
                return true;
            }

            // 0x41 ~ 0x5A  => Alpha A-Z
            if ((nKeyvalue >= 0x41) && (nKeyvalue <= 0x5A))
            {
                return true;
            }


            // 0xBA, 0xBB, 0xBC, 0xBD, 0xBE, 0xBF, 0xC0, // ; = , - . / `
            // 0xDB, 0xDC, 0xDD, 0xDE, // [ \ ] '
            // 0x6A, 0x6B, 0x6C, 0x6D, 0x6E, 0x6F,    // numpad * + , - . /
            if (
                ((nKeyvalue >= 0xBA) && (nKeyvalue <= 0xC0))
                ||
                ((nKeyvalue >= 0xDB) && (nKeyvalue <= 0xDE))
                ||
                ((nKeyvalue >= 0x6A) && (nKeyvalue <= 0x6F))

            )
            {
                return true;

            }


            // 0x20 => Space
            // 0x08 => Back
            // 0x0D => Enter
            // 0x2E => Delete
            if ((nKeyvalue == 0x20) || (nKeyvalue == 0x08) || (nKeyvalue == 0x0D) || (nKeyvalue == 0x2E))
            {
                return true;
            }

            return false;
        }
    }
}
