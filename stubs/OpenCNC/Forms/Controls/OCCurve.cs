// Stand-in for the maker's OCCurve (Calleno.OpenCNC): one named, coloured series of points for OCGraph/OCBallBar.
using System.Collections.Generic;
using System.Drawing;
namespace Calleno.OpenCNC
{
    public class OCCurve
    {
        public OCCurve(Color color, string szTitle, float fWidth) { Color = color; Title = szTitle; Width = fWidth; }
        public Color Color { get; private set; }
        public string Title { get; private set; }
        public float Width { get; private set; }
        public List<Point> DataPoints { get; set; } = new List<Point>();
    }
}
