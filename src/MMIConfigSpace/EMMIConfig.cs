using System;

namespace Calleno.MMICommon.MMIConfigSpace
{
    /// <summary>
    /// 畫面類型 (MMIConfig/MMIScreenType)
    /// </summary>
    public enum EMMIScreenType
    {
        Default,
        ROBOT
    }

    /// <summary>
    /// 檔案列表排序方式 (FileList/Sorting/Type 0~6)
    /// </summary>
    public enum EFileListSortingType
    {
        ByName_AtoZ = 0,
        ByName_ZtoA = 1,
        ByDate_LateToEarly = 2,
        ByDate_EarlyToLate = 3,
        BySize_SmallToBig = 4,
        BySize_BigToSmall = 5,
        ByName_NumberCombine = 6
    }

    /// <summary>
    /// Fenu 樣式 (Common/OpenFileType)
    /// </summary>
    public enum EFenuStyle
    {
        Type1,
        Type2
    }

    /// <summary>
    /// 編輯器關鍵字功能旗標 (ScrTxtEditor/KeywordType)
    /// </summary>
    [Flags]
    public enum EKeywordType
    {
        KeywordEnable = 1,
        Modify = 2,
        KeywordAndModify = KeywordEnable | Modify,
        GrammarCheck = 4
    }

    /// <summary>
    /// 螢幕縮放類型, 以 int 傳給 OCBrowser.ScreenStretchType
    /// </summary>
    public enum EScreenStretchType
    {
        Init = -1,
        Normal = 0,
        AutoFit = 1,
        EQUALPROP = 2
    }

    /// <summary>
    /// 視窗大小 (Common/WindowStretch/Type)
    /// </summary>
    public enum EWindowStretchType
    {
        Default = 0,
        UserAssign = 1,
        FullScreen = 2
    }
}
