namespace Calleno.MMICommon
{
    /// <summary>
    /// Fenu 按鍵設定種類
    /// </summary>
    public enum EBtn
    {
        Enable,
        Disable,
        Visible,
        Invisible,
        BackColor
    }
}
