/*
 * Plain record of one input field: its bit width, start bit, caption, format, value, range and
 * permission text.
 */
namespace Calleno.MMICommon
{
    public class InputDetail
    {
        public int nBits = 0;
        public int nStartBits = 0;
        public string szCaption = "";
        public string szFormat = "";
        public string szValue = "";
        public string szRange = "";
        public string szPermission = "";
    }
}
