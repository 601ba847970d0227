// Stand-in for the maker's OCSimuView control (Calleno.OpenCNC.Forms): simulates an NC program
// (G0/G1/G2/G3, G17-G19, G20/G21, G90/G91, X Y Z A B C I J K R words) and draws its tool path.
// The program runs from StartLineNumber (or the "$GroupID" line) up to the next "$" mark, M02 or M30.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
namespace Calleno.OpenCNC.Forms
{
    public class OCSimuView : Control
    {
        public enum EOpMode { Normal, LINE, SOLID, PLANE, Restore, Simu_RawMat, threeDimension, EOPMODE_SIMULATION }
        public enum EGridUnitMode { M, mm, Milimeter, gum_mm, Inch, inch, gum_inch }
        public enum EQuadrant { First, Second, Third, Fourth }
        public enum EViewpointMode { XYZ, XY, XZ, YZ }
        public struct TObjectMargin { public double Xmin, Xmax, Ymin, Ymax, Zmin, Zmax; }

        struct Seg { public double[] A, B; public bool Rapid; public int Line; }

        readonly List<Seg> m_segs = new List<Seg>();
        string[] m_prog;
        int m_pc, m_end;
        bool m_abs = true, m_inch, m_done;
        int m_motion, m_plane = 17;
        double[] m_pos = new double[6];
        TObjectMargin m_margin;
        int m_rs = -1, m_re = -1, m_rps = -1, m_rpe = -1;
        bool m_inRange = true, m_zoomFrame, m_refresh = true;
        RectangleF m_zoom = RectangleF.Empty;
        Point m_drag = Point.Empty, m_dragNow;

        public event EventHandler OnAlarm, OnComplete, OnDrawEnd;

        public OCSimuView()
        {
            DoubleBuffered = true; BackColor = Color.Black; ForeColor = Color.Lime;
            FrameColor = Color.Yellow; GridColor = Color.Gray; GroupID = 1; AutoMargin = true;
            HorzontalAngle = 45; VerticalAngle = 30;
            AxisName = new[] { "X", "Y", "Z", "A", "B", "C" };
        }

        public EOpMode OpMode { get; set; }
        public EGridUnitMode GridUnitMode { get; set; }
        public EQuadrant Quadrant { get; set; }
        public EViewpointMode ViewpointMode { get; set; }
        public Color FrameColor { get; set; }
        public Color GridColor { get; set; }
        public double HorzontalAngle { get; set; }
        public double VerticalAngle { get; set; }
        public bool RefreshEnabled { get { return m_refresh; } set { m_refresh = value; if (value) Invalidate(); } }
        public string MainProgram { get; set; } = "";
        public int GroupID { get; set; }
        public int StartLineNumber { get; set; }
        public bool AutoMargin { get; set; }
        // The drawing limits: those given, or with AutoMargin the bounds of the path drawn so far.
        public TObjectMargin ObjectMargin { get { return AutoMargin ? Bounds3() : m_margin; } set { m_margin = value; } }
        // Line (1-based, counted from the program's start line) of the last block run.
        public int LineNo { get; private set; }
        public string[] AxisName { get; private set; }
        // Current position in 0.001 mm (or 0.0001 inch) per axis.
        public int[] Position { get { var p = new int[6]; for (int i = 0; i < 6; i++) p[i] = (int)Math.Round(m_pos[i] * (m_inch ? 10000 : 1000)); return p; } }
        public bool bUndoEnable { get { return m_segs.Count > 0; } }

        public void Play(TObjectMargin margin) { m_margin = margin; Play(); }
        // Runs the whole program and draws it.
        public void Play()
        {
            Abort();
            if (!Load()) return;
            while (RunBlock()) { }
            Invalidate(); Raise(OnDrawEnd); Raise(OnComplete);
        }
        // Runs one block more.
        public void Step()
        {
            if (m_prog == null && !Load()) return;
            if (!RunBlock()) Raise(OnComplete);
            Invalidate(); Raise(OnDrawEnd);
        }
        // Takes back the last drawn move.
        public void UndoStep()
        {
            if (m_segs.Count == 0) return;
            Seg s = m_segs[m_segs.Count - 1];
            m_segs.RemoveAt(m_segs.Count - 1);
            while (m_segs.Count > 0 && m_segs[m_segs.Count - 1].Line == s.Line) { s = m_segs[m_segs.Count - 1]; m_segs.RemoveAt(m_segs.Count - 1); }
            m_pos = (double[])s.A.Clone(); m_pc = s.Line; LineNo = s.Line - m_start + 1; m_done = false;
            Invalidate(); Raise(OnDrawEnd);
        }
        public void Abort()
        {
            m_prog = null; m_segs.Clear(); Alarm.m_items.Clear(); m_pos = new double[6]; LineNo = 0;
            m_abs = true; m_motion = 0; m_plane = 17; m_inch = m_done = false; m_inRange = m_rs < 0 && m_rps < 0;
            Invalidate();
        }
        // Limits drawing to the blocks from N<nStartN> (or line nStartLine) to N<nEndN> (or line nEndLine); -1 = open.
        public void SetDrawRange(int nStartN, int nEndN, int nStartLine, int nEndLine)
        {
            m_rs = nStartN; m_re = nEndN; m_rps = nStartLine; m_rpe = nEndLine; m_inRange = m_rs < 0 && m_rps < 0;
        }
        // Turns on (or off) zooming by dragging a frame with the mouse.
        public void ToggleZoomFrame() { m_zoomFrame = !m_zoomFrame; }
        public void CancelZoom() { m_zoomFrame = false; m_zoom = RectangleF.Empty; Invalidate(); }

        int m_start;
        bool Load()
        {
            // A bare name is a program of the main-program folder, as the controller finds it.
            string f = MainProgram.IndexOfAny(new[] { '\\', '/' }) >= 0 ? MainProgram : Path.Combine(Cnc.LookupCncDirs("NcFiles"), Cnc.NcSubDirProgName == "Calleno.OpenCNC.Vacant" ? "" : Cnc.NcSubDirProgName ?? "", MainProgram);
            if (!File.Exists(f)) return false;
            m_prog = File.ReadAllLines(f);
            m_start = StartLineNumber;
            if (GroupID > 1 && m_start == 0)
                for (int i = 0; i < m_prog.Length; i++)
                    if (m_prog[i].Trim().StartsWith("$" + GroupID)) { m_start = i; break; }
            m_pc = m_start; m_end = m_prog.Length;
            for (int i = m_start + 1; i < m_prog.Length; i++)
                if (m_prog[i].TrimStart().StartsWith("$")) { m_end = i; break; }
            return true;
        }

        // Interprets the block at m_pc; false at the end of the program.
        bool RunBlock()
        {
            if (m_prog == null || m_done || m_pc >= m_end) return false;
            int line = m_pc++;
            LineNo = line - m_start + 1;
            string s = m_prog[line].ToUpperInvariant();
            int c = s.IndexOfAny(new[] { ';', '(' });
            if (c >= 0) s = s.Substring(0, c);
            if (s.TrimStart().StartsWith("$") || s.TrimStart().StartsWith("%") || s.TrimStart().StartsWith("/")) return true;
            var w = new Dictionary<char, double>();
            for (int i = 0; i < s.Length;)
            {
                char L = s[i];
                if (!char.IsLetter(L)) { i++; continue; }
                int j = i + 1;
                while (j < s.Length && (char.IsDigit(s[j]) || s[j] == '.' || s[j] == '-' || s[j] == '+' || s[j] == ' ')) j++;
                double v;
                if (!double.TryParse(s.Substring(i + 1, j - i - 1).Replace(" ", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                { if ("GMXYZABCIJKRFSTNOPQLHD".IndexOf(L) >= 0) { Fail(1, line); return false; } i = j; continue; }
                if (L == 'G') Modal((int)Math.Round(v * 10));
                else if (L == 'M' && (v == 2 || v == 30)) m_done = true;
                else w[L] = v;
                i = j;
            }
            if (w.ContainsKey('N') && (int)w['N'] == m_rs || line + 1 == m_rps) m_inRange = true;
            var to = (double[])m_pos.Clone();
            string ax = "XYZABC";
            bool move = false;
            for (int k = 0; k < 6; k++)
                if (w.ContainsKey(ax[k])) { to[k] = m_abs ? w[ax[k]] : m_pos[k] + w[ax[k]]; move = true; }
            if (move && m_inRange)
            {
                if (m_motion == 20 || m_motion == 30) Arc(to, w, line);
                else m_segs.Add(new Seg { A = m_pos, B = to, Rapid = m_motion == 0, Line = line });
            }
            m_pos = to;
            if (w.ContainsKey('N') && (int)w['N'] == m_re || line + 1 == m_rpe) m_inRange = false;
            return !m_done;
        }
        void Modal(int g)
        {
            if (g == 0 || g == 10 || g == 20 || g == 30) m_motion = g;
            else if (g == 170 || g == 180 || g == 190) m_plane = g / 10;
            else if (g == 200 || g == 210) m_inch = g == 200;
            else if (g == 900 || g == 910) m_abs = g == 900;
        }
        // Splits a circular move in the active plane into short lines.
        void Arc(double[] to, Dictionary<char, double> w, int line)
        {
            int a = m_plane == 18 ? 2 : m_plane == 19 ? 1 : 0, b = m_plane == 18 ? 0 : m_plane == 19 ? 2 : 1;
            string off = "IJK";
            double x0 = m_pos[a], y0 = m_pos[b], x1 = to[a], y1 = to[b], cx, cy;
            bool cw = m_motion == 20;
            if (w.ContainsKey('R'))
            {
                double r = w['R'], dx = x1 - x0, dy = y1 - y0, d = Math.Sqrt(dx * dx + dy * dy);
                if (d == 0 || Math.Abs(r) < d / 2) { Fail(2, line); return; }
                double h = Math.Sqrt(r * r - d * d / 4) * ((cw ^ r < 0) ? -1 : 1);
                cx = (x0 + x1) / 2 - h * dy / d; cy = (y0 + y1) / 2 + h * dx / d;
            }
            else
            {
                double i, j;
                w.TryGetValue(off[a], out i); w.TryGetValue(off[b], out j);
                cx = x0 + i; cy = y0 + j;
            }
            double a0 = Math.Atan2(y0 - cy, x0 - cx), a1 = Math.Atan2(y1 - cy, x1 - cx), rr = Math.Sqrt((x0 - cx) * (x0 - cx) + (y0 - cy) * (y0 - cy));
            double sweep = a1 - a0;
            if (cw && sweep >= 0) sweep -= 2 * Math.PI;
            if (!cw && sweep <= 0) sweep += 2 * Math.PI;
            int n = Math.Max(4, (int)(Math.Abs(sweep) * 16));
            double[] p = m_pos;
            for (int k = 1; k <= n; k++)
            {
                double[] q = new double[6];
                for (int m = 0; m < 6; m++) q[m] = m_pos[m] + (to[m] - m_pos[m]) * k / n;
                q[a] = cx + rr * Math.Cos(a0 + sweep * k / n); q[b] = cy + rr * Math.Sin(a0 + sweep * k / n);
                if (k == n) { q[a] = x1; q[b] = y1; }
                m_segs.Add(new Seg { A = p, B = q, Line = line });
                p = q;
            }
        }

        TObjectMargin Bounds3()
        {
            var m = new TObjectMargin { Xmin = double.MaxValue, Ymin = double.MaxValue, Zmin = double.MaxValue, Xmax = double.MinValue, Ymax = double.MinValue, Zmax = double.MinValue };
            if (m_segs.Count == 0) return new TObjectMargin();
            foreach (Seg s in m_segs)
                foreach (double[] p in new[] { s.A, s.B })
                {
                    m.Xmin = Math.Min(m.Xmin, p[0]); m.Xmax = Math.Max(m.Xmax, p[0]);
                    m.Ymin = Math.Min(m.Ymin, p[1]); m.Ymax = Math.Max(m.Ymax, p[1]);
                    m.Zmin = Math.Min(m.Zmin, p[2]); m.Zmax = Math.Max(m.Zmax, p[2]);
                }
            return m;
        }
        // View projection of a point (x, y, z) to the drawing plane.
        PointF Proj(double x, double y, double z)
        {
            EViewpointMode v = OpMode == EOpMode.PLANE && ViewpointMode == EViewpointMode.XYZ ? EViewpointMode.XY : ViewpointMode;
            if (Quadrant == EQuadrant.Second || Quadrant == EQuadrant.Third) x = -x;
            if (Quadrant == EQuadrant.Third || Quadrant == EQuadrant.Fourth) y = -y;
            if (v == EViewpointMode.XY) return new PointF((float)x, (float)y);
            if (v == EViewpointMode.XZ) return new PointF((float)x, (float)z);
            if (v == EViewpointMode.YZ) return new PointF((float)y, (float)z);
            double h = HorzontalAngle * Math.PI / 180, e = VerticalAngle * Math.PI / 180;
            return new PointF((float)(x * Math.Cos(h) - y * Math.Sin(h)), (float)((x * Math.Sin(h) + y * Math.Cos(h)) * Math.Sin(e) + z * Math.Cos(e)));
        }
        RectangleF View()
        {
            if (!m_zoom.IsEmpty) return m_zoom;
            TObjectMargin m = ObjectMargin;
            float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
            foreach (double x in new[] { m.Xmin, m.Xmax }) foreach (double y in new[] { m.Ymin, m.Ymax }) foreach (double z in new[] { m.Zmin, m.Zmax })
                    { PointF p = Proj(x, y, z); x0 = Math.Min(x0, p.X); x1 = Math.Max(x1, p.X); y0 = Math.Min(y0, p.Y); y1 = Math.Max(y1, p.Y); }
            float dx = Math.Max(x1 - x0, 1), dy = Math.Max(y1 - y0, 1);
            return new RectangleF(x0 - dx * 0.05f, y0 - dy * 0.05f, dx * 1.1f, dy * 1.1f);
        }
        PointF ToScreen(PointF p, RectangleF v, float k)
        {
            return new PointF((p.X - v.X) * k + (Width - v.Width * k) / 2, Height - ((p.Y - v.Y) * k + (Height - v.Height * k) / 2));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (!m_refresh) { base.OnPaint(e); return; }
            Graphics g = e.Graphics;
            RectangleF v = View();
            float k = Math.Min((Width - 4) / v.Width, (Height - 4) / v.Height);
            bool inch = GridUnitMode == EGridUnitMode.Inch || GridUnitMode == EGridUnitMode.inch || GridUnitMode == EGridUnitMode.gum_inch;
            float step = inch ? 0.5f : 10f;
            while (step * k < 12) step *= 10;
            using (var pen = new Pen(GridColor))
            {
                for (float x = (float)Math.Floor(v.Left / step) * step; x <= v.Right; x += step) { float sx = ToScreen(new PointF(x, 0), v, k).X; g.DrawLine(pen, sx, 0, sx, Height); }
                for (float y = (float)Math.Floor(v.Top / step) * step; y <= v.Bottom; y += step) { float sy = ToScreen(new PointF(0, y), v, k).Y; g.DrawLine(pen, 0, sy, Width, sy); }
            }
            TObjectMargin m = ObjectMargin;
            using (var pen = new Pen(FrameColor))
            {
                PointF a = ToScreen(Proj(m.Xmin, m.Ymin, m.Zmin), v, k), b = ToScreen(Proj(m.Xmax, m.Ymax, m.Zmax), v, k);
                g.DrawRectangle(pen, Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Abs(b.X - a.X), Math.Abs(b.Y - a.Y));
            }
            using (var path = new Pen(ForeColor)) using (var rapid = new Pen(Color.Gray) { DashStyle = DashStyle.Dash })
                foreach (Seg s in m_segs)
                    g.DrawLine(s.Rapid ? rapid : path, ToScreen(Proj(s.A[0], s.A[1], s.A[2]), v, k), ToScreen(Proj(s.B[0], s.B[1], s.B[2]), v, k));
            PointF c = ToScreen(Proj(m_pos[0], m_pos[1], m_pos[2]), v, k);
            g.DrawLine(Pens.Red, c.X - 5, c.Y, c.X + 5, c.Y); g.DrawLine(Pens.Red, c.X, c.Y - 5, c.X, c.Y + 5);
            if (m_zoomFrame && m_drag != Point.Empty)
                g.DrawRectangle(Pens.White, Rectangle.FromLTRB(Math.Min(m_drag.X, m_dragNow.X), Math.Min(m_drag.Y, m_dragNow.Y), Math.Max(m_drag.X, m_dragNow.X), Math.Max(m_drag.Y, m_dragNow.Y)));
            base.OnPaint(e);
        }
        protected override void OnMouseDown(MouseEventArgs e) { base.OnMouseDown(e); if (m_zoomFrame) m_drag = m_dragNow = e.Location; }
        protected override void OnMouseMove(MouseEventArgs e) { base.OnMouseMove(e); if (m_zoomFrame && m_drag != Point.Empty) { m_dragNow = e.Location; Invalidate(); } }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (!m_zoomFrame || m_drag == Point.Empty) return;
            RectangleF v = View();
            float k = Math.Min((Width - 4) / v.Width, (Height - 4) / v.Height);
            Func<Point, PointF> back = p => new PointF((p.X - (Width - v.Width * k) / 2) / k + v.X, (Height - p.Y - (Height - v.Height * k) / 2) / k + v.Y);
            PointF a = back(m_drag), b = back(e.Location);
            if (Math.Abs(a.X - b.X) > 0 && Math.Abs(a.Y - b.Y) > 0)
                m_zoom = RectangleF.FromLTRB(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
            m_drag = Point.Empty; Invalidate();
        }
        protected override void OnResize(EventArgs e) { base.OnResize(e); Invalidate(); }
        // Simulation alarms (1 = bad word, 2 = impossible arc), as the simulator of group GroupID.
        public class TAlarmList
        {
            internal readonly List<TAlarmInfo> m_items = new List<TAlarmInfo>();
            public TAlarmInfo[] Dump() { return m_items.Count == 0 ? null : m_items.ToArray(); }
        }
        public TAlarmList Alarm { get; } = new TAlarmList();
        void Fail(int nID, int line)
        {
            Alarm.m_items.Add(new TAlarmInfo { ClassID = EAlarmClassID.COMPILER, AlarmID = nID, ObjectID = 40 + GroupID, Time = DateTime.Now, HintText = "L" + (line - m_start + 1) + ": " + m_prog[line].Trim() });
            m_done = true;
            Raise(OnAlarm);
        }
        // Reported through the message loop after the call that ran the blocks, as the controller's simulation reports them.
        void Raise(EventHandler h)
        {
            System.Threading.SynchronizationContext ui = System.Threading.SynchronizationContext.Current;
            if (h == null) return;
            if (ui is WindowsFormsSynchronizationContext) ui.Post(o => h(this, EventArgs.Empty), null); else h(this, EventArgs.Empty);
        }
    }
}
