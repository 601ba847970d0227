/*
 * Enumerations for the parameter table kind and a parameter's read-write access.
 */
namespace Calleno.MMICommon.ParamEnum
{
    /// <summary>
    /// 參數表種類
    /// </summary>
    public enum EParamType
    {
        /// <summary>
        /// UnKnown is value zero, the default of an EParamType field.
        /// </summary>
        UnKnown,
        CNC,
        SPLCA,
        ROT,
        ROT_POS,
        SerialParam,
        SerialParam_SPLCA,
        SerialParam_ROT,
        EPT_AXIS_VEL_GLITCH
    }

    /// <summary>
    /// 參數讀寫屬性
    /// </summary>
    public enum EParamProperty
    {
        Writable,
        ReadOnly,
        NoneVisible
    }
}
