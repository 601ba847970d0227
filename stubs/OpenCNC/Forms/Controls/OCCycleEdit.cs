// Stand-in for the maker's OCCycleEdit control (Calleno.OpenCNC.Forms): an OCBrowser page that edits
// a list of cycles (lines). Each line is "<Cycle Name="..."><Field Name="F" Value="v"/>...</Cycle>".
// The page shows lines TopLine.. in rows of components named "L<row>_LineHeader" (line number) and
// "L<row>_<Field>"; the current line's fields also go to components named "<Field>", and editing
// those writes back into the line. Fields of a new cycle come from the CycleSchema file(s):
// <Cycle Name="..."><Field><Name>F</Name>...</Field></Cycle>.
// Cycle file: <CycleFile><Header>header text (kept as written)</Header><Cycle .../>...</CycleFile>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
namespace Calleno.OpenCNC.Forms
{
    public class OCCycleEdit : OCBrowser
    {
        public enum EOpMode { Edit, Monitor, List, Browser }
        public class PageEventArgs : EventArgs
        {
            public string PageName;
            public PageEventArgs(string szPageName) { PageName = szPageName; }
        }
        public delegate void PageEventHandler(object sender, PageEventArgs e);
        public event PageEventHandler OnPageChanged;
        // Also raised when the current line moves.
        public new event BrowserEventHandler OnFocusChanged;

        public class LineZone
        {
            readonly OCCycleEdit m_e;
            internal LineZone(OCCycleEdit e) { m_e = e; }
            public string this[int n]
            {
                get { return n >= 0 && n < m_e.m_lines.Count ? m_e.m_lines[n] : ""; }
                set { if (n >= 0 && n < m_e.m_lines.Count) { m_e.Change(); m_e.m_lines[n] = value ?? ""; m_e.ShowLines(); } }
            }
        }

        List<string> m_lines = new List<string>(), m_undo;
        int m_line, m_top;
        EOpMode m_mode = EOpMode.Edit;

        public OCCycleEdit()
        {
            LineXml = new LineZone(this);
            base.OnFocusChanged += (s, e) => { if (OnFocusChanged != null) OnFocusChanged(this, e); };
            OnValueChanged += (s, e) => FieldEdited(e.ComponentName);
        }

        public string Header { get; set; } = "";
        public LineZone LineXml { get; private set; }
        public string CycleSchema { get; set; } = "";
        public int Length { get { return m_lines.Count; } }
        public bool Modify { get; private set; }
        // True when the file holds lines, whose first line carries the extended inputs.
        public bool UseExtendInputs { get { return m_lines.Count > 0; } }
        public EOpMode OpMode { get { return m_mode; } set { m_mode = value; ShowLines(); } }
        public int LineNo
        {
            get { return m_line; }
            set
            {
                int n = Math.Max(0, Math.Min(value, m_lines.Count - 1));
                if (n == m_line) return;
                m_line = n;
                int rows = Math.Max(1, Rows());
                if (m_line < m_top) m_top = m_line;
                if (m_line >= m_top + rows) m_top = m_line - rows + 1;
                ShowLines();
                if (OnFocusChanged != null) OnFocusChanged(this, new BrowserEventArgs(FocusName, PageName));
                if (OnPageChanged != null) OnPageChanged(this, new PageEventArgs(PageName));
            }
        }
        public int TopLine { get { return m_top; } set { m_top = Math.Max(0, Math.Min(value, Math.Max(0, m_lines.Count - 1))); ShowLines(); } }

        public void NewCycleFile(string szFile)
        {
            m_lines = new List<string>(); m_undo = null; Header = ""; m_line = m_top = 0; Modify = false;
            SaveCycleFile(szFile);
            ShowLines();
        }
        public void LoadCycleFile(string szFile)
        {
            m_lines = new List<string>(); m_undo = null; Header = ""; m_line = m_top = 0; Modify = false;
            string s = File.Exists(szFile) ? File.ReadAllText(szFile, Encoding.UTF8) : "";
            int h0 = s.IndexOf("<Header>"), h1 = s.LastIndexOf("</Header>");
            if (h0 >= 0 && h1 > h0)
            {
                Header = s.Substring(h0 + 8, h1 - h0 - 8);
                s = s.Substring(h1 + 9);
            }
            s = s.Replace("</CycleFile>", "");
            var set = new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment, IgnoreWhitespace = true };
            using (XmlReader r = XmlReader.Create(new StringReader(s), set))
            {
                r.MoveToContent();
                while (!r.EOF)
                    if (r.NodeType == XmlNodeType.Element && r.Name == "Cycle") m_lines.Add(r.ReadOuterXml());
                    else r.Read();
            }
            ShowLines();
            if (OnPageChanged != null) OnPageChanged(this, new PageEventArgs(PageName));
        }
        public void SaveCycleFile(string szFile)
        {
            var sb = new StringBuilder("<CycleFile>\r\n<Header>").Append(Header).Append("</Header>\r\n");
            foreach (string l in m_lines) sb.Append(l).Append("\r\n");
            File.WriteAllText(szFile, sb.Append("</CycleFile>\r\n").ToString(), Encoding.UTF8);
            Modify = false;
        }

        // Inserts an empty cycle of the named kind before line nIndex and makes it current.
        public void InsertCycle(int nIndex, string szCycleName)
        {
            Change();
            nIndex = Math.Max(0, Math.Min(nIndex, m_lines.Count));
            var sb = new StringBuilder("<Cycle Name=\"" + Esc(szCycleName) + "\">");
            foreach (string f in SchemaFields(szCycleName)) sb.Append("<Field Name=\"" + Esc(f) + "\" Value=\"\"/>");
            m_lines.Insert(nIndex, sb.Append("</Cycle>").ToString());
            m_line = -1; LineNo = nIndex;
        }
        public void DeleteCycle(int nIndex)
        {
            if (nIndex < 0 || nIndex >= m_lines.Count) return;
            Change();
            m_lines.RemoveAt(nIndex);
            int n = m_line; m_line = -1; LineNo = n;
            ShowLines();
        }
        // Takes back the last change to the lines.
        public void Undo()
        {
            if (m_undo == null) return;
            m_lines = m_undo; m_undo = null; Modify = true;
            int n = m_line; m_line = -1; LineNo = n;
            ShowLines();
        }

        void Change() { m_undo = new List<string>(m_lines); Modify = true; }
        static string Esc(string s) { return System.Security.SecurityElement.Escape(s ?? ""); }

        IEnumerable<string> SchemaFields(string szCycle)
        {
            if (string.IsNullOrEmpty(CycleSchema)) return new string[0];
            string dir = Path.GetDirectoryName(CycleSchema), pat = Path.GetFileName(CycleSchema);
            if (string.IsNullOrEmpty(pat) || !Directory.Exists(string.IsNullOrEmpty(dir) ? "." : dir)) return new string[0];
            foreach (string f in Directory.GetFiles(string.IsNullOrEmpty(dir) ? "." : dir, pat))
            {
                try
                {
                    var doc = new XmlDocument();
                    doc.Load(f);
                    foreach (XmlElement c in doc.GetElementsByTagName("Cycle"))
                        if (c.GetAttribute("Name") == szCycle)
                            return c.SelectNodes("Field/Name").Cast<XmlNode>().Select(n => n.InnerText.Trim()).ToList();
                }
                catch (XmlException) { }
            }
            return new string[0];
        }
        static List<KeyValuePair<string, string>> Fields(string xml)
        {
            var l = new List<KeyValuePair<string, string>>();
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml(xml);
                foreach (XmlElement f in doc.DocumentElement.SelectNodes("Field"))
                    l.Add(new KeyValuePair<string, string>(f.GetAttribute("Name"), f.GetAttribute("Value")));
            }
            catch (XmlException) { }
            return l;
        }

        int Rows() { int r = 0; while (Find("L" + r + "_LineHeader") != null) r++; return r; }
        // Writes the lines into the page's row components and the current line into its field components.
        void ShowLines()
        {
            int rows = Rows();
            for (int r = 0; r < rows; r++)
            {
                int n = m_top + r;
                ComponentValue["L" + r + "_LineHeader"] = n < m_lines.Count ? (n + 1).ToString() : "";
                foreach (var f in Fields(n < m_lines.Count ? m_lines[n] : (m_lines.Count > 0 ? m_lines[0] : "<Cycle/>")))
                    ComponentValue["L" + r + "_" + f.Key] = n < m_lines.Count ? f.Value : "";
            }
            if (m_line >= 0 && m_line < m_lines.Count)
                foreach (var f in Fields(m_lines[m_line])) ComponentValue[f.Key] = f.Value;
        }
        // A field component ("<Field>" of the current line, "L<row>_<Field>" of a shown line) was edited: store it in the line.
        void FieldEdited(string szName)
        {
            int line = m_line;
            string field = szName;
            var m = System.Text.RegularExpressions.Regex.Match(szName, @"^L(\d+)_(.+)$");
            if (m.Success) { line = m_top + int.Parse(m.Groups[1].Value); field = m.Groups[2].Value; }
            if (m_mode != EOpMode.Edit || line < 0 || line >= m_lines.Count) return;
            var doc = new XmlDocument();
            try { doc.LoadXml(m_lines[line]); } catch (XmlException) { return; }
            foreach (XmlElement f in doc.DocumentElement.SelectNodes("Field"))
                if (f.GetAttribute("Name") == field)
                {
                    Change();
                    f.SetAttribute("Value", Convert.ToString(ComponentValue[szName]));
                    m_lines[line] = doc.DocumentElement.OuterXml;
                    ShowLines();
                    return;
                }
        }

        // Outside Edit mode the arrow and page keys move the current line.
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (m_mode != EOpMode.Edit)
            {
                int page = Math.Max(1, Rows());
                switch (e.KeyCode)
                {
                    case Keys.Up: LineNo = m_line - 1; e.Handled = true; return;
                    case Keys.Down: LineNo = m_line + 1; e.Handled = true; return;
                    case Keys.PageUp: TopLine = m_top - page; LineNo = m_line - page; e.Handled = true; return;
                    case Keys.PageDown: TopLine = m_top + page; LineNo = m_line + page; e.Handled = true; return;
                }
            }
            base.OnKeyDown(e);
        }
    }
}
