/*
 * Declares an enum of three action kinds: Internal, ChangeFenu and ScreenMrg.
 */
namespace Calleno.MMICommon.ActionSpace
{
    /// <summary>
    /// 動作類型
    /// </summary>
    public enum ActionType
    {
        Internal,
        ChangeFenu,
        ScreenMrg
    }
}
