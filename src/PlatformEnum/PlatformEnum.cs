/*
 * Enumerations naming the board CPU, the platform architecture and the LCD screen resolution.
 */
namespace Calleno.MMICommon.PlatformEnum
{
    /// <summary>
    /// 主機板CPU
    /// </summary>
    public enum CPUType
    {
        Unknow,
        ATOM,
        LX,
        VX,
        PCA6773,
        AM35x,
        AM335x,
        AM3354,
        iMX6
    }

    /// <summary>
    /// 平台架構
    /// </summary>
    public enum PlatformType
    {
        X86,
        ARM
    }

    /// <summary>
    /// LCD解析度
    /// </summary>
    public enum ScrResolution
    {
        /// <summary>
        /// Custom is value zero, so an unset ScrResolution reads as Custom.
        /// </summary>
        Custom,
        E800x480,
        E800x600,
        E1024x768
    }
}
