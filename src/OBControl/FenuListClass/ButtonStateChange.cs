namespace Calleno.MMICommon.OBControl.FenuListClass
{
    // state change of another button when a function button is pressed
    class ButtonStateChange
    {
        /// <summary>
        /// All three fields start as empty strings rather than null.
        /// </summary>
        public string strFenuName;
        public string strButtonName;
        public string strState;
        public ButtonStateChange()
        {
            strFenuName = "";
            strButtonName = "";
            strState = "";
        }
    }

}
