/*
 * Scales design-time coordinates and sizes by the screen's horizontal and vertical stretch
 * factors, truncating toward zero; for example, x of 101 at a stretch of 1.5 gives 151.
 */
using System.Drawing;

namespace Calleno.MMICommon.Tools
{
    public class ReLayout
    {
        static public Point Point(int x, int y)
        {
            return new Point((int)(x * HStretch), (int)(y * VStretch));
        }

        static public Size Size(int w, int h)
        {
            return new Size((int)(w * HStretch), (int)(h * VStretch));
        }

        static public double HStretch
        {
            get { return MMIConfig.ScreenHStretch; }
        }

        static public double VStretch
        {
            get { return MMIConfig.ScreenVStretch; }
        }
    }
}
