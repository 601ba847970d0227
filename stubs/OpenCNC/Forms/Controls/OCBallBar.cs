// Stand-in for the maker's OCBallBar control (Calleno.OpenCNC.Forms): polar plot of a ball-bar
// circle test. Points are positions (um) around the centre; the radial error is drawn magnified,
// Resolution um per grid ring (ZoomIn/ZoomOut halve/double it).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
namespace Calleno.OpenCNC.Forms
{
    public class OCBallBar : Control
    {
        readonly List<OCCurve> m_curves = new List<OCCurve>();

        public OCBallBar(int nWidth, int nHeight) { Size = new Size(nWidth, nHeight); DoubleBuffered = true; GraphBackColor = Color.Black; GridLineColor = Color.White; CircleColor = Color.White; ForeColor = Color.White; Resolution = 10; }

        public Color GraphBackColor { get; set; }
        public Color GridLineColor { get; set; }
        public Color CircleColor { get; set; }
        public string XLineTitle { get; set; } = "X";
        public string YLineTitle { get; set; } = "Y";
        public double Resolution { get; private set; }
        // Mean radius and (max - min) radius of the points drawn (um).
        public double AverageRadius { get; private set; }
        public double RoundNess { get; private set; }

        public void AddCurve(OCCurve curve) { m_curves.Add(curve); }
        public void Draw()
        {
            var r = Radii().ToList();
            AverageRadius = r.Count > 0 ? r.Average() : 0;
            RoundNess = r.Count > 0 ? r.Max() - r.Min() : 0;
            Invalidate();
        }
        public void Clear() { m_curves.Clear(); AverageRadius = RoundNess = 0; Invalidate(); }
        public void ZoomIn() { Resolution = Math.Max(0.125, Resolution / 2); Invalidate(); }
        public void ZoomOut() { Resolution *= 2; Invalidate(); }

        IEnumerable<double> Radii() { return m_curves.Where(c => c.DataPoints != null).SelectMany(c => c.DataPoints).Select(p => Math.Sqrt((double)p.X * p.X + (double)p.Y * p.Y)); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(GraphBackColor);
            float cx = Width / 2f, cy = Height / 2f, R = Math.Min(cx, cy) * 0.6f, ring = R / 6;
            using (var grid = new Pen(GridLineColor) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dot })
            using (var circle = new Pen(CircleColor))
            using (var br = new SolidBrush(ForeColor))
            {
                g.DrawLine(grid, 0, cy, Width, cy); g.DrawLine(grid, cx, 0, cx, Height);
                for (int i = -3; i <= 3; i++) if (i != 0) g.DrawEllipse(grid, cx - R - i * ring, cy - R - i * ring, 2 * (R + i * ring), 2 * (R + i * ring));
                g.DrawEllipse(circle, cx - R, cy - R, 2 * R, 2 * R);
                g.DrawString(XLineTitle, Font, br, Width - g.MeasureString(XLineTitle, Font).Width, cy);
                g.DrawString(YLineTitle, Font, br, cx + 2, 0);
                g.DrawString(Resolution + " um/div", Font, br, 0, Height - Font.Height);
            }
            foreach (OCCurve c in m_curves)
            {
                if (c.DataPoints == null || c.DataPoints.Count < 2) continue;
                var pts = c.DataPoints.Select(p =>
                {
                    double r = Math.Sqrt((double)p.X * p.X + (double)p.Y * p.Y), a = Math.Atan2(p.Y, p.X);
                    double rp = R + (r - AverageRadius) / Resolution * ring;
                    return new PointF((float)(cx + rp * Math.Cos(a)), (float)(cy - rp * Math.Sin(a)));
                }).ToArray();
                using (var pen = new Pen(c.Color, c.Width)) g.DrawLines(pen, pts);
            }
            base.OnPaint(e);
        }
    }
}
