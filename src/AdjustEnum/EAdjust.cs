namespace Calleno.MMICommon.AdjustEnum
{
    /// <summary>
    /// 調機結果
    /// </summary>
    public enum EAdjustState
    {
        AD_SUCCESS,
        AD_FAIL,
        AD_ABORT
    }

    /// <summary>
    /// 調機種類
    /// </summary>
    public enum EAdjustType
    {
        NotSupport,
        SpindleTapping,
        SpindlePositioning
    }

    /// <summary>
    /// Catch IDs of the controller's event listener (AdjustAPI.RegisterEventandChannel) for the
    /// spindle recordings.
    /// </summary>
    public static class EVENT_TYPE
    {
        public const uint DRIVER_MIN_MAX_TIME = 27;
        public const uint SP2DRIVER_MIN_MAX_TIME = 28;
        public const uint SPEED_SETPOINT = 29;
        public const uint ARRIVED_SPEED_STATE = 30;
    }
}
