// Stand-in for the maker's OCGraph control (Calleno.OpenCNC.Forms): x/y chart of OCCurves,
// scaled to fit, with an optional log10 x axis and vertical marker lines. Draw() paints the curves
// added so far; what it painted stays, as on the device, until Clear(), even if the curves are removed.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
namespace Calleno.OpenCNC.Forms
{
    public class OCGraph : Control
    {
        readonly List<OCCurve> m_curves = new List<OCCurve>(), m_drawn = new List<OCCurve>();
        readonly List<int> m_marks = new List<int>();

        public OCGraph(int nWidth, int nHeight) { Size = new Size(nWidth, nHeight); DoubleBuffered = true; GraphBackColor = Color.Black; GridLineColor = Color.White; ForeColor = Color.White; }

        public Color GraphBackColor { get; set; }
        public Color GridLineColor { get; set; }
        public string XLabel { get; set; } = "";
        public string YLabel { get; set; } = "";
        public bool XLog10 { get; set; }

        public void AddCurve(OCCurve curve) { m_curves.Add(curve); }
        public void RemoveCurve(OCCurve curve) { m_curves.Remove(curve); }
        // Adds a vertical marker line at x and redraws.
        public void DrawGridLine(int x) { m_marks.Add(x); Invalidate(); }
        public void Draw() { m_drawn.AddRange(m_curves.Except(m_drawn).ToList()); Invalidate(); Update(); }
        public void Clear() { m_curves.Clear(); m_drawn.Clear(); m_marks.Clear(); Invalidate(); }
        public void ClearGraph() { Clear(); }

        double X(double x) { return XLog10 ? Math.Log10(Math.Max(x, 1)) : x; }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(GraphBackColor);
            var curves = m_curves.Union(m_drawn).ToList();
            var pts = curves.Where(c => c.DataPoints != null).SelectMany(c => c.DataPoints).ToList();
            double x0 = pts.Count > 0 ? pts.Min(p => X(p.X)) : 0, x1 = pts.Count > 0 ? pts.Max(p => X(p.X)) : 1;
            double y0 = pts.Count > 0 ? pts.Min(p => p.Y) : 0, y1 = pts.Count > 0 ? pts.Max(p => p.Y) : 1;
            if (x1 <= x0) x1 = x0 + 1;
            if (y1 <= y0) { y0 -= 1; y1 += 1; }
            int fh = Font.Height;
            var area = new Rectangle(fh * 3, fh, Math.Max(1, Width - fh * 4), Math.Max(1, Height - fh * 3));
            Func<double, double, PointF> map = (x, y) => new PointF((float)(area.Left + (X(x) - x0) / (x1 - x0) * area.Width), (float)(area.Bottom - (y - y0) / (y1 - y0) * area.Height));
            using (var grid = new Pen(GridLineColor) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dot })
            using (var br = new SolidBrush(ForeColor))
            {
                for (int i = 0; i <= 10; i++)
                {
                    float x = area.Left + area.Width * i / 10f, y = area.Top + area.Height * i / 10f;
                    g.DrawLine(grid, x, area.Top, x, area.Bottom);
                    g.DrawLine(grid, area.Left, y, area.Right, y);
                    if (i % 2 == 0)
                    {
                        double vx = x0 + (x1 - x0) * i / 10, vy = y1 - (y1 - y0) * i / 10;
                        g.DrawString((XLog10 ? Math.Pow(10, vx) : vx).ToString("0.#"), Font, br, x - fh, area.Bottom + 1);
                        g.DrawString(vy.ToString("0.#"), Font, br, 0, y - fh / 2);
                    }
                }
                g.DrawString(XLabel, Font, br, area.Right - g.MeasureString(XLabel, Font).Width, area.Bottom + fh);
                g.DrawString(YLabel, Font, br, area.Left, 0);
            }
            using (var mark = new Pen(Color.Yellow))
                foreach (int m in m_marks) { float x = map(m, y0).X; g.DrawLine(mark, x, area.Top, x, area.Bottom); }
            foreach (OCCurve c in curves)
                if (c.DataPoints != null && c.DataPoints.Count > 1)
                    using (var pen = new Pen(c.Color, c.Width))
                        g.DrawLines(pen, c.DataPoints.Select(p => map(p.X, p.Y)).ToArray());
            base.OnPaint(e);
        }
    }
}
