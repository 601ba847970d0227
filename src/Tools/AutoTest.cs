/*
 * Every method body is empty and RefreshCountEnabled always returns false, so calling any member
 * of AutoTest has no effect.
 */
using Calleno.OpenCNC.Threading;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.Tools
{
    public sealed class AutoTest
    {
        public AutoTest() { }

        public static void Init()
        {
        }

        #region DataMember

        #endregion

        #region PropertyMember
        public static bool RefreshCountEnabled
        {
            get { return false; }
        }
        #endregion

        public static void LogBootTime() { }

        public static void SetFrmBackgndFreqUpdate() { }


    }
}
