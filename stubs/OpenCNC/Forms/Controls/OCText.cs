// Stand-in for the maker's OCText control (Calleno.OpenCNC.Forms): NC program text view/editor.
// A multi-line TextBox; positions (SelectionStart/Length, Find) count 256 per line: line*256+column.
// LoadFile(path, start, end) shows the part of a file from the line starting with the start mark
// ("BOF" = first line) up to the line before the end mark ("EOF" = last line); SaveFile writes
// that part back into the file in place.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
namespace Calleno.OpenCNC.Forms
{
    public class OCText : TextBox
    {
        public enum EOpMode { Normal, Read, ReadOnly, READONLY, Source, Cache, Loading, FileOpen_RO, EOPMODE_NCEDIT }
        const int W = 256;
        EOpMode m_mode = EOpMode.Normal;
        bool m_editable = true, m_modified, m_loading;
        string[] m_lines;
        string m_start = "BOF", m_end = "EOF", m_last = "", m_undo;
        int m_lastSel = -1;
        readonly Dictionary<string, Color> m_keywords = new Dictionary<string, Color>();

        public event EventHandler OnSelChanged;

        public OCText()
        {
            Multiline = true; WordWrap = false; HideSelection = false; AcceptsReturn = true; AcceptsTab = true;
            ScrollBars = ScrollBars.Both;
            BackColor = Color.Black; ForeColor = Color.FromArgb(51, 204, 102);
        }

        public EOpMode OpMode
        {
            get { return m_mode; }
            set
            {
                bool was = Editable;
                m_mode = value; UpdateReadOnly();
                if (!Editable) ShowLine(); else if (!was) base.Select(base.SelectionStart, 0);
            }
        }
        public bool isEditable { get { return m_editable; } set { m_editable = value; UpdateReadOnly(); } }
        bool Editable { get { return m_editable && (m_mode == EOpMode.Normal || m_mode == EOpMode.Read || m_mode == EOpMode.Source); } }
        void UpdateReadOnly() { ReadOnly = !Editable; }

        public Color BarColor { get; set; }
        public Color ErrCodeColor { get; set; }
        public Color ModifyColor { get; set; }
        public bool HScrollBarVisible { get { return ScrollBars == ScrollBars.Both; } set { ScrollBars = value ? ScrollBars.Both : ScrollBars.Vertical; } }
        // Keywords are kept for colouring; the plain TextBox shows one colour.
        public void AddKeyword(string szKey, bool isPrefix, Color color) { m_keywords[szKey] = color; }

        public string FileName { get; private set; } = "";
        // Line of the file where the shown part starts (0-based).
        public int StartLine { get; private set; }
        public new bool Modified { get { return m_modified; } set { m_modified = value; } }

        public string[] LineText { get { return m_lines ?? (m_lines = Text.Replace("\r\n", "\n").Split('\n')); } }
        public int LineCount { get { return LineText.Length; } }

        // Caret line (0-based; the caret stands at the end of a selection, after the selected text: Mono's SelectionLength
        // counts more than the text over "\r\n"); setting it moves the caret to the start of that line.
        public int LineNo
        {
            get { return ToEnc(base.SelectionStart + SelectedText.Length) / W; }
            set { base.Select(ToIndex(Math.Max(0, value) * W), 0); ShowLine(); }
        }
        public int Col { get { return ToEnc(base.SelectionStart) % W; } }
        public void SetRowColumn(int nRow, int nCol) { LineNo = nRow - 1; base.SelectionStart = ToIndex(LineNo * W + nCol); }

        public new int SelectionStart
        {
            get { return ToEnc(base.SelectionStart); }
            set { base.Select(ToIndex(value), 0); ScrollToCaret(); }
        }
        public new int SelectionLength
        {
            get { return ToEnc(base.SelectionStart + SelectedText.Length) - ToEnc(base.SelectionStart); }
            set { int s = base.SelectionStart; base.Select(s, ToIndex((long)ToEnc(s) + Math.Max(0, value)) - s); }
        }
        public string SelectionText { get { return SelectedText; } set { SelectedText = (value ?? "").Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", "\r\n"); } }

        // Selects the first match of szText between the two positions; returns its position or -1.
        public int Find(string szText, int nStart, int nEnd)
        {
            int s = ToIndex(nStart), e = ToIndex(nEnd);
            int i = e > s ? Text.IndexOf(szText, s, e - s, StringComparison.Ordinal) : -1;
            if (i < 0) return -1;
            base.Select(i, szText.Length); ScrollToCaret();
            return ToEnc(i);
        }
        // Line index (0-based) of the block numbered N<nCode>, or -1.
        public int FindNCode(int nCode)
        {
            string[] lines = LineText;
            for (int i = 0; i < lines.Length; i++)
            {
                string s = lines[i].TrimStart();
                if (s.Length < 2 || char.ToUpper(s[0]) != 'N') continue;
                int k = 1;
                while (k < s.Length && char.IsDigit(s[k])) k++;
                int n;
                if (k > 1 && int.TryParse(s.Substring(1, k - 1), out n) && n == nCode) return i;
            }
            return -1;
        }

        public void LoadFile(string szFileName) { LoadFile(szFileName, "BOF", "EOF"); }
        public void LoadFile(string szFileName, string szStartMark, string szEndMark)
        {
            if (!File.Exists(szFileName)) throw new FileNotFoundException("", szFileName);   // also a folder (no program named)
            string[] all = File.ReadAllLines(szFileName, Encoding.Default);
            int s = FindMark(all, szStartMark, 0, 0), e = FindMark(all, szEndMark, s + 1, all.Length);
            if (s < 0) { s = 0; e = 0; }
            if (e < 0) e = all.Length;
            FileName = szFileName; m_start = szStartMark; m_end = szEndMark; StartLine = s;
            Text = string.Join("\r\n", all, s, e - s);
            base.Select(0, 0);
        }
        public void ReloadFile() { if (FileName != "") LoadFile(FileName, m_start, m_end); }

        // Writes the shown part back in place of the same part of szFileName.
        public void SaveFile(string szFileName)
        {
            var all = new List<string>(File.Exists(szFileName) ? File.ReadAllLines(szFileName, Encoding.Default) : new string[0]);
            int s = FindMark(all.ToArray(), m_start, 0, 0);
            if (s < 0) s = all.Count;
            int e = FindMark(all.ToArray(), m_end, s + 1, all.Count);
            if (e < 0) e = all.Count;
            all.RemoveRange(s, e - s);
            all.InsertRange(s, LineText);
            Write(szFileName, all.ToArray());
            FileName = szFileName; StartLine = s; m_modified = false;
        }
        // Writes this text alone to szFileName (a copy; the file stays unsaved).
        public void SaveFileTo(string szFileName) { Write(szFileName, LineText); }
        // No byte-order mark (Mono's default encoding would write one before the first block).
        static void Write(string szFileName, string[] lines) { File.WriteAllBytes(szFileName, Encoding.Default.GetBytes(lines.Length == 0 ? "" : string.Join("\r\n", lines) + "\r\n")); }

        static int FindMark(string[] lines, string mark, int from, int atEnd)
        {
            if (mark == "BOF") return 0;
            if (mark == "EOF") return atEnd;
            for (int i = from; i < lines.Length; i++)
                if (lines[i].TrimStart().StartsWith(mark, StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }

        // Encoded position (line*256+col) to text index and back; out-of-range values are clamped.
        int ToIndex(long enc)
        {
            string[] lines = LineText;
            long line = enc / W, col = enc % W;
            if (line >= lines.Length) return TextLength;
            int idx = 0;
            for (int i = 0; i < line; i++) idx += lines[i].Length + 2;
            return idx + (int)Math.Min(col, lines[line].Length);
        }
        int ToEnc(int index)
        {
            string[] lines = LineText;
            int i = 0;
            while (i < lines.Length - 1 && index > lines[i].Length) { index -= lines[i].Length + 2; i++; }
            return i * W + Math.Max(0, Math.Min(index, lines[i].Length));
        }

        // In display modes the current line is shown selected, as the execution bar.
        void ShowLine()
        {
            if (!Editable && Text.Length > 0)
            {
                int s = ToIndex(LineNo * W);
                base.Select(s, LineText[LineNo].Length);
            }
            ScrollToCaret();
        }

        // Text set by the program is not an edit; Clear is.
        public override string Text
        {
            get { return base.Text; }
            set { m_loading = true; base.Text = value; m_loading = false; m_modified = false; m_undo = null; }
        }
        public new void Clear() { base.Text = ""; }
        protected override void OnTextChanged(EventArgs e)
        {
            m_lines = null;
            if (!m_loading) { m_modified = true; m_undo = m_last; }
            m_last = base.Text;
            base.OnTextChanged(e);
        }
        // UNDO (Ctrl+Z) gives back the text as it was before the last change (again: the change back).
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData != (Keys.Control | Keys.Z)) return base.ProcessCmdKey(ref msg, keyData);
            if (m_undo != null && Editable) { int i = base.SelectionStart; base.Text = m_undo; base.Select(Math.Min(i, TextLength), 0); }
            return true;
        }
        // A typed Enter breaks the line with "\r\n", as the device's text box does (Mono's own Enter puts a bare "\n").
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (e.KeyChar == '\r' && !e.Handled && !ReadOnly) { SelectedText = "\r\n"; e.Handled = true; }
        }
        // OnSelChanged reports the selection changes the user makes: those between a key's or button's press and release
        // (a soft key's action, run from the form's key preview before the press reaches this box, is not one).
        protected override void OnKeyDown(KeyEventArgs e) { m_lastSel = base.SelectionStart; base.OnKeyDown(e); }
        protected override void OnMouseDown(MouseEventArgs e) { m_lastSel = base.SelectionStart; base.OnMouseDown(e); }
        protected override void OnKeyUp(KeyEventArgs e) { base.OnKeyUp(e); CheckSel(); }
        protected override void OnMouseUp(MouseEventArgs mevent) { base.OnMouseUp(mevent); CheckSel(); }
        void CheckSel()
        {
            if (base.SelectionStart == m_lastSel) return;
            m_lastSel = base.SelectionStart;
            if (OnSelChanged != null) OnSelChanged(this, EventArgs.Empty);
        }
    }
}
