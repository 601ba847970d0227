/*
 * Returns one of four shared text editors, picked by a 1-based coordinate ID. The caller must pass
 * the matching key string, and the ID must lie between 1 and the current axes group count;
 * otherwise the method returns null.
 */
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC.Forms;

namespace Calleno.BugCode
{

    public class MMI3149
    {
        private const string m_szPassKey = "NOT_SUGESSTION_USING_THIS_FUNC";

        internal static OCText[] m_OCT_TxtEditors = new OCText[4];

        public OCText Badjfj1fj4jks(int nCoordID, string szKey)
        {
            if (!Str.Equ(m_szPassKey, szKey))
            {
                return null;
            }

            if (nCoordID <= 0 || nCoordID > MMICommon.Machine.AxesGroup.CurrGpNum)
            {
                return null;
            }

            return m_OCT_TxtEditors[nCoordID - 1];
        }
    }
}
