using System;
using System.Windows.Forms;

namespace Calleno.MMICommon
{
    /// <summary>
    /// ScreenBase_Ex.cs 廢棄, 請改用 ScreenBase.cs
    /// </summary>
    [Obsolete("ScreenBase_Ex.cs 廢棄, 請改用 ScreenBase.cs", true)]
    public class ScreenBase_Ex : ScreenBase
    {
        public ScreenBase_Ex()
        {
        }
    }
}
