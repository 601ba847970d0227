// Stand-in for the maker's OCLadder control (Calleno.OpenCNC.Forms): PLC ladder view and editor; while RefreshEnabled it
// repaints every 200 ms and lights the cells whose bit (first argument, I/O/C/S/A) is on in Cnc.PLC.
// Cell kinds come from PutLadderXml, which then loads the controller's ladder (Cnc.PLC.LadderFile; in PC-client mode
// the screen loads the downloaded copy itself):
//   <Ladder><Cell Group="00" Key="01" Type="Contact" Hint="Open" Symbol="| |"><Arg Type="Bit" Title="Address"/></Cell>...</Ladder>
// PutTemplateCell's template number is the Key's hex value (1 = "01", 14 = "0E").
// Ladder file (Reload/StoreLadderFile): one text line per row; a row starting "//" is a comment row;
// "#Name<TAB>comment" lines hold device comments; other rows hold up to 10 tab-separated columns:
// "" empty, "-" horizontal line, or "Group Key arg1,arg2"; a trailing "|" marks a vertical line down.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
namespace Calleno.OpenCNC.Forms
{
    public class OCLadder : Control
    {
        public class OnFocusChangedEventArgs : EventArgs
        {
            public OnFocusChangedEventArgs(string name) { FocusCellName = name; }
            public string FocusCellName { get; private set; }
        }
        public delegate void OnFocusChangedEventHandler(object sender, OnFocusChangedEventArgs e);
        public event OnFocusChangedEventHandler OnFocusChanged;

        const int COLS = 10;
        class Def { public string Group, Key, Type, Hint, Symbol; public List<string[]> Args = new List<string[]>(); }
        class Cell { public Def Def; public List<string> Args = new List<string>(); public bool HLine, VLine; }
        readonly List<Def> m_defs = new List<Def>();
        readonly List<string> m_comment = new List<string>();   // comment text per row, null for a cell row
        readonly List<Cell[]> m_rows = new List<Cell[]>();
        readonly Dictionary<string, string> m_long = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        int m_col, m_row, m_top;
        float m_hs = 1, m_vs = 1;
        string m_find = "";
        Cell m_temp;
        bool m_refresh = true;

        readonly Timer m_tmr = new Timer { Interval = 200 };
        public OCLadder()
        {
            DoubleBuffered = true; SelectColor = Color.Blue; BackColor = Color.Black; ForeColor = Color.White;
            m_tmr.Tick += (s, e) => { if (m_refresh && Visible) Invalidate(); };   // monitors the PLC bits while refresh is on
            m_tmr.Start();
        }
        protected override void Dispose(bool disposing) { if (disposing) m_tmr.Dispose(); base.Dispose(disposing); }
        // The state of a bit device named like "I5" (I/O/C/S/A bits); false for other names.
        static bool BitOn(string szName)
        {
            int k = szName.Length > 1 ? "IOCSA".IndexOf(char.ToUpperInvariant(szName[0])) : -1, n;
            if (k < 0 || !int.TryParse(szName.Substring(1), out n)) return false;
            CncBitBank b = new[] { Cnc.PLC.IBit, Cnc.PLC.OBit, Cnc.PLC.CBit, Cnc.PLC.SBit, Cnc.PLC.ABit }[k];
            return n >= 0 && n < b.Length && b[n] != 0;
        }

        public Color SelectColor { get { return m_sel; } set { m_sel = value; Invalidate(); } }
        Color m_sel;
        public bool RefreshEnabled { get { return m_refresh; } set { m_refresh = value; if (value) Invalidate(); } }

        public void PutLadderXml(string szPath)
        {
            m_defs.Clear();
            var doc = new XmlDocument();
            if (File.Exists(szPath)) doc.Load(szPath);
            foreach (XmlElement e in doc.SelectNodes("//Cell"))
            {
                var d = new Def { Group = e.GetAttribute("Group"), Key = e.GetAttribute("Key").ToUpperInvariant(), Type = e.GetAttribute("Type"), Hint = e.GetAttribute("Hint"), Symbol = e.GetAttribute("Symbol") };
                foreach (XmlElement a in e.SelectNodes("Arg")) d.Args.Add(new[] { a.GetAttribute("Type"), a.GetAttribute("Title") });
                m_defs.Add(d);
            }
            if (!OcApiTCP.IsTCPMode()) Reload(Cnc.PLC.LadderFile);   // then it shows the ladder of the controller it runs on
        }
        public void Reload(string szPath)
        {
            m_rows.Clear(); m_comment.Clear(); m_long.Clear(); m_col = m_row = m_top = 0;
            if (File.Exists(szPath))
                foreach (string line in File.ReadAllLines(szPath))
                {
                    if (line.StartsWith("#")) { int t = line.IndexOf('\t'); if (t > 0) m_long[line.Substring(1, t - 1)] = line.Substring(t + 1); continue; }
                    if (line.StartsWith("//")) { m_rows.Add(new Cell[COLS]); m_comment.Add(line.Substring(2)); continue; }
                    var row = new Cell[COLS];
                    string[] f = line.Split('\t');
                    for (int c = 0; c < COLS && c < f.Length; c++) row[c] = ParseCell(f[c]);
                    m_rows.Add(row); m_comment.Add(null);
                }
            Invalidate(); Focused_();
        }
        Cell ParseCell(string s)
        {
            bool v = s.EndsWith("|");
            if (v) s = s.Substring(0, s.Length - 1);
            if (s == "" && !v) return null;
            var c = new Cell { VLine = v, HLine = s == "-" };
            string[] p = s.Split(new[] { ' ' }, 3);
            if (p.Length >= 2) { c.Def = m_defs.FirstOrDefault(d => d.Group == p[0] && d.Key == p[1].ToUpperInvariant()) ?? new Def { Group = p[0], Key = p[1], Type = "", Hint = "", Symbol = "?" }; if (p.Length > 2) c.Args.AddRange(p[2].Split(',')); }
            return c;
        }
        public bool StoreLadderFile(string szPath)
        {
            try
            {
                var lines = new List<string>();
                for (int r = 0; r < m_rows.Count; r++)
                    lines.Add(m_comment[r] != null ? "//" + m_comment[r] : string.Join("\t", m_rows[r].Select(c => c == null ? "" : (c.Def != null ? c.Def.Group + " " + c.Def.Key + " " + string.Join(",", c.Args) : c.HLine ? "-" : "") + (c.VLine ? "|" : "")).ToArray()).TrimEnd('\t'));
                lines.AddRange(m_long.Select(kv => "#" + kv.Key + "\t" + kv.Value));
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(OCBrowser.OsPath(szPath))));
                File.WriteAllLines(szPath, lines.ToArray());
                return true;
            }
            catch { return false; }
        }

        public int GetCurrentCol() { return m_col; }
        public int GetCurrentRow() { return m_row; }
        public int GetTotalRows() { return m_rows.Count; }
        public void SetCellSize(float fHStretch, float fVStretch) { m_hs = fHStretch; m_vs = fVStretch; Invalidate(); }
        public void ScrollTo(int nCol, int nRow) { MoveTo(nCol, nRow); }

        Cell At(int c, int r) { return r >= 0 && r < m_rows.Count && c >= 0 && c < COLS ? m_rows[r][c] : null; }
        Def DefAt(int c, int r) { Cell x = At(c, r); return x == null ? null : x.Def; }
        public bool IsCell(int nCol, int nRow) { return DefAt(nCol, nRow) != null; }
        public bool IsCommentLine(int nRow) { return nRow >= 0 && nRow < m_rows.Count && m_comment[nRow] != null; }
        public string GetCellGroup(int nCol, int nRow) { Def d = DefAt(nCol, nRow); return d == null ? "" : d.Group; }
        public string GetCellKey(int nCol, int nRow) { Def d = DefAt(nCol, nRow); return d == null ? "" : d.Key; }
        public string GetCellType(int nCol, int nRow) { Def d = DefAt(nCol, nRow); return d == null ? "" : d.Type; }
        public string GetCellHint(int nCol, int nRow) { Def d = DefAt(nCol, nRow); return d == null ? "" : d.Hint; }
        public int GetArgsNum(int nCol, int nRow) { Def d = DefAt(nCol, nRow); return d == null ? 0 : d.Args.Count; }
        public List<string> GetArgsTypesList(int nCol, int nRow) { Def d = DefAt(nCol, nRow); return d == null ? new List<string>() : d.Args.Select(a => a[0]).ToList(); }
        public List<string> GetArgsTitlesList(int nCol, int nRow) { Def d = DefAt(nCol, nRow); return d == null ? new List<string>() : d.Args.Select(a => a[1]).ToList(); }
        public List<string> GetArgsValsList(int nCol, int nRow)
        {
            Cell c = At(nCol, nRow);
            var l = c == null ? new List<string>() : new List<string>(c.Args);
            while (l.Count < GetArgsNum(nCol, nRow)) l.Add("");
            return l;
        }
        public bool SetCellArgs(int nCol, int nRow, string szArgs)
        {
            Cell c = At(nCol, nRow);
            string[] a = szArgs.Split(',');
            if (c == null || c.Def == null || a.Length != c.Def.Args.Count) return false;
            c.Args = a.Select(s => s.Trim()).ToList();
            Invalidate(); Focused_();
            return true;
        }
        public string GetCurrentCellLongComment(string szName) { string s; return m_long.TryGetValue(szName, out s) ? s : ""; }

        Cell[] Row(int r)
        {
            while (m_rows.Count <= r) { m_rows.Add(new Cell[COLS]); m_comment.Add(null); }
            return m_rows[r];
        }
        public bool PutTemplateCell(int nCol, int nRow, int nTemplate)
        {
            Def d = m_defs.FirstOrDefault(x => x.Key == nTemplate.ToString("X2"));
            if (d == null || nCol < 0 || nCol >= COLS || IsCommentLine(nRow)) return false;
            Cell[] row = Row(nRow);
            row[nCol] = new Cell { Def = d, VLine = row[nCol] != null && row[nCol].VLine };
            Invalidate();
            return true;
        }
        public void DeleteCellContent(int nCol, int nRow)
        {
            Cell c = At(nCol, nRow);
            if (c == null) return;
            m_rows[nRow][nCol] = c.VLine ? new Cell { VLine = true } : null;
            Invalidate(); Focused_();
        }
        public void DeleteVerticallLine(int nCol, int nRow) { Cell c = At(nCol, nRow); if (c != null) { c.VLine = false; Invalidate(); } }
        public bool InsertVerticallLine(int nCol, int nRow)
        {
            if (nCol < 0 || nCol >= COLS - 1 || IsCommentLine(nRow)) return false;
            Cell[] row = Row(nRow);
            (row[nCol] ?? (row[nCol] = new Cell())).VLine = true;
            Invalidate();
            return true;
        }
        public void InsertHorizontalLine(int nCol, int nRow)
        {
            if (nCol < 0 || nCol >= COLS || IsCommentLine(nRow)) return;
            Cell[] row = Row(nRow);
            row[nCol] = new Cell { HLine = true, VLine = row[nCol] != null && row[nCol].VLine };
            Invalidate();
        }
        public void InsertEmptyRow(int nRow)
        {
            nRow = Math.Max(0, Math.Min(nRow, m_rows.Count));
            m_rows.Insert(nRow, new Cell[COLS]); m_comment.Insert(nRow, null);
            Invalidate();
        }
        public void CopyCellToTemp(int nCol, int nRow)
        {
            Cell c = At(nCol, nRow);
            if (c != null && c.Def != null) m_temp = new Cell { Def = c.Def, Args = new List<string>(c.Args) };
        }
        public bool PasteCellFromTemp(int nCol, int nRow)
        {
            if (m_temp == null || nCol < 0 || nCol >= COLS || IsCommentLine(nRow)) return false;
            Cell[] row = Row(nRow);
            row[nCol] = new Cell { Def = m_temp.Def, Args = new List<string>(m_temp.Args), VLine = row[nCol] != null && row[nCol].VLine };
            Invalidate(); Focused_();
            return true;
        }
        // 0 when every cell has all its arguments, else the first faulty row (1-based).
        public int GetSyntaxErrorLine()
        {
            for (int r = 0; r < m_rows.Count; r++)
                foreach (Cell c in m_rows[r])
                    if (c != null && c.Def != null && (c.Args.Count != c.Def.Args.Count || c.Args.Any(a => a.Trim() == ""))) return r + 1;
            return 0;
        }

        // Searches cell arguments for the device name; 1 when found (the cursor moves there), else 0.
        public int Find(string szName) { m_find = (szName ?? "").Trim(); return Search(m_row * COLS + m_col, 1, true); }
        public int FindNext() { return Search(m_row * COLS + m_col + 1, 1, false); }
        public int FindPrev() { return Search(m_row * COLS + m_col - 1, -1, false); }
        int Search(int from, int dir, bool inclusive)
        {
            if (m_find == "") return 0;
            for (int i = from; i >= 0 && i < m_rows.Count * COLS; i += dir)
            {
                Cell c = At(i % COLS, i / COLS);
                if (c != null && c.Args.Any(a => string.Equals(a.Trim(), m_find, StringComparison.OrdinalIgnoreCase))) { MoveTo(i % COLS, i / COLS); return 1; }
            }
            return 0;
        }

        void MoveTo(int c, int r)
        {
            m_col = Math.Max(0, Math.Min(COLS - 1, c)); m_row = Math.Max(0, Math.Min(Math.Max(0, m_rows.Count - 1), r));
            int vis = Math.Max(1, Height / CellH);
            if (m_row < m_top) m_top = m_row;
            if (m_row >= m_top + vis) m_top = m_row - vis + 1;
            Invalidate(); Focused_();
        }
        void Focused_()
        {
            Cell c = At(m_col, m_row);
            string name = c != null && c.Args.Count > 0 ? c.Args[0] : "";
            if (OnFocusChanged != null) OnFocusChanged(this, new OnFocusChangedEventArgs(name));
        }

        int CellW { get { return Math.Max((int)(20 * m_hs), (Width - 10) / COLS); } }
        int CellH { get { return (int)(Math.Max(Font.Height * 3, 30) * m_vs); } }
        protected override bool IsInputKey(Keys k) { return (k & Keys.KeyCode) >= Keys.Left && (k & Keys.KeyCode) <= Keys.Down || base.IsInputKey(k); }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            int page = Math.Max(1, Height / CellH);
            switch (e.KeyCode)
            {
                case Keys.Left: MoveTo(m_col - 1, m_row); break;
                case Keys.Right: MoveTo(m_col + 1, m_row); break;
                case Keys.Up: MoveTo(m_col, m_row - 1); break;
                case Keys.Down: MoveTo(m_col, m_row + 1); break;
                case Keys.PageUp: MoveTo(m_col, m_row - page); break;
                case Keys.PageDown: MoveTo(m_col, m_row + page); break;
            }
        }
        protected override void OnMouseDown(MouseEventArgs e) { base.OnMouseDown(e); Focus(); MoveTo((e.X - 10) / CellW, m_top + e.Y / CellH); }
        protected override void OnPaint(PaintEventArgs e)
        {
            if (!m_refresh) { base.OnPaint(e); return; }
            Graphics g = e.Graphics;
            int w = CellW, h = CellH;
            using (var pen = new Pen(ForeColor)) using (var br = new SolidBrush(ForeColor)) using (var sel = new Pen(SelectColor, 2))
            {
                g.DrawLine(pen, 8, 0, 8, Height);
                for (int r = m_top; r < m_rows.Count && (r - m_top) * h < Height; r++)
                {
                    int y = (r - m_top) * h, mid = y + h / 2;
                    if (m_comment[r] != null) { g.DrawString(m_comment[r], Font, br, 12, mid - Font.Height / 2); continue; }
                    for (int c = 0; c < COLS; c++)
                    {
                        Cell x = m_rows[r][c];
                        if (x == null) continue;
                        int l = 10 + c * w;
                        if (x.HLine || x.Def != null) g.DrawLine(pen, l, mid, l + w, mid);
                        if (x.VLine) g.DrawLine(pen, l + w, mid, l + w, mid + h);
                        if (x.Def == null) continue;
                        string sym = x.Def.Symbol != "" ? x.Def.Symbol : x.Def.Group == "00" ? "| |" : "( )";
                        SizeF s = g.MeasureString(sym, Font);
                        using (var fill = new SolidBrush(x.Args.Count > 0 && BitOn(x.Args[0].Trim()) ? Color.LimeGreen : BackColor))   // a bit that is on is lit
                            g.FillRectangle(fill, l + (w - s.Width) / 2, mid - s.Height / 2, s.Width, s.Height);
                        g.DrawString(sym, Font, br, l + (w - s.Width) / 2, mid - s.Height / 2);
                        g.DrawString(string.Join(",", x.Args), Font, br, l + 2, y + 1);
                    }
                }
                g.DrawRectangle(sel, 10 + m_col * w, (m_row - m_top) * h, w, h);
            }
            base.OnPaint(e);
        }
    }
}
