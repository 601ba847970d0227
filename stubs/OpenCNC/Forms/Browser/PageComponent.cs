// Stand-in for the maker's OCBrowser page components (Calleno.OpenCNC.Forms): one named component
// of a loaded page (see the page format at the top of OCBrowser.cs) with its control and properties.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;

namespace Calleno.OpenCNC.Forms
{
    public class PageComponent
    {
        static readonly string[] s_Kinds = { "Label", "Input", "ListInput", "InputLine", "Button", "CheckBox", "Radio", "Picture", "Panel", "Marquee", "Meter", "Coord", "FileList", "OCText", "OCSimu" };

        internal readonly OCBrowser Owner;
        internal string Name;
        internal readonly string Kind;
        internal readonly Dictionary<string, string> Props = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        internal System.Windows.Forms.Control Ctl;
        internal string Text = "";
        internal bool Checked;
        Rectangle m_Bounds;
        bool m_bVisible = true, m_bEnabled = true, m_bMarked, m_bLook;
        string m_szShownPicture = "", m_szDisplay = "";
        Color m_Fore = Color.Empty, m_Back = Color.Empty;
        readonly List<string> m_Items = new List<string>();
        readonly List<string[]> m_List = new List<string[]>();
        int m_nItem, m_nCoordStart;

        internal PageComponent(OCBrowser owner, string szName, string szKind)
        {
            Owner = owner;
            Name = szName;
            Kind = Array.Find(s_Kinds, k => k.Equals(szKind, StringComparison.OrdinalIgnoreCase)) ?? szKind;
        }

        internal static bool IsKind(string szKind)
        {
            return Array.Exists(s_Kinds, k => k.Equals(szKind, StringComparison.OrdinalIgnoreCase));
        }

        internal bool Custom { get { return Kind == "FileList" || Kind == "OCText" || Kind == "OCSimu"; } }
        internal bool IsVisible { get { return m_bVisible; } }
        internal bool Focusable
        {
            get
            {
                return Ctl != null && m_bVisible && m_bEnabled &&
                    (Kind == "Input" || Kind == "ListInput" || Kind == "Button" || Kind == "CheckBox" || Kind == "Radio");
            }
        }

        /// <summary>Builds the control from the properties read from the page.</summary>
        internal void Create(Point offset)
        {
            m_Bounds = Owner.Scaled(offset.X + OCBrowser.Num(P("Left"), 0), offset.Y + OCBrowser.Num(P("Top"), 0), OCBrowser.Num(P("Width"), 100), OCBrowser.Num(P("Height"), 24));
            if (Kind == "InputLine") OCBrowser.SetInputLine(this);
            if (Custom) { m_bVisible = !IsFalse(P("Visible")); return; }
            if (Kind == "Picture") Ctl = new PictureBox { SizeMode = PictureBoxSizeMode.StretchImage };
            else if (Kind == "Panel") Ctl = new Panel();
            else if (Kind == "Meter") Ctl = new ProgressBar();
            else
            {
                Label l = new Label { AutoSize = false, UseMnemonic = false };
                l.TextAlign = Kind == "Button" ? ContentAlignment.MiddleCenter : Kind == "Coord" || Kind == "Marquee" ? ContentAlignment.TopLeft : ContentAlignment.MiddleLeft;
                if (Kind == "Button") Props["BorderStyle"] = "2";
                if (Kind == "Input" || Kind == "ListInput" || Kind == "InputLine") { Props["BorderStyle"] = "1"; m_Back = Color.White; }
                Ctl = l;
            }
            Ctl.TabStop = false;
            Ctl.Click += (s, e) => Owner.ClickOn(this, false);
            Ctl.DoubleClick += (s, e) => Owner.ClickOn(this, true);
            foreach (string k in new List<string>(Props.Keys))
                if (Array.IndexOf(new[] { "NAME", "LEFT", "TOP", "WIDTH", "HEIGHT" }, k.ToUpperInvariant()) < 0) SetProp(k, Props[k]);
            m_bLook = true;
            Show();
        }

        string P(string szName)
        {
            string s;
            return Props.TryGetValue(szName, out s) ? s : "";
        }

        static bool IsTrue(string s) { s = (s ?? "").Trim(); return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase); }
        static bool IsFalse(string s) { s = (s ?? "").Trim(); return s == "0" || s.Equals("false", StringComparison.OrdinalIgnoreCase); }

        internal string GetProp(string szProp)
        {
            switch (szProp.ToUpperInvariant())
            {
                case "CAPTION": case "TEXT":
                    return Kind == "ListInput" ? ListCaption() : Kind == "Coord" ? m_szDisplay : Text;
                case "VALUE":
                    if (Kind == "CheckBox" || Kind == "Radio") return Checked ? "True" : "False";
                    return Kind == "Meter" ? P("MeterValue") : Text;
                case "SELECT": case "CHECKED": return Checked ? "True" : "False";
                case "VISIBLE": return m_bVisible ? "True" : "False";
                case "ENABLED": return m_bEnabled ? "True" : "False";
                case "LEFT": return Bounds.Left.ToString();
                case "TOP": return Bounds.Top.ToString();
                case "WIDTH": return Bounds.Width.ToString();
                case "HEIGHT": return Bounds.Height.ToString();
                case "FORECOLOR": return Ctl == null && m_Fore.IsEmpty ? PageColor("ForeColor") : ColorText(Ctl == null ? m_Fore : Fore);
                case "BACKCOLOR": return Ctl == null && m_Back.IsEmpty ? PageColor("BackColor") : ColorText(Ctl == null ? m_Back : Back);
                case "NAME": return Name;
            }
            return P(szProp);
        }

        internal Rectangle Bounds { get { return m_Bounds; } }
        Color Fore { get { return !m_Fore.IsEmpty ? m_Fore : m_bMarked ? Owner.ForeColor : Ctl.ForeColor; } }
        Color Back { get { return !m_Back.IsEmpty ? m_Back : m_bMarked ? Owner.BackColor : Ctl.BackColor; } }

        internal void SetProp(string szProp, string v)
        {
            string p = szProp.ToUpperInvariant();
            if (p == "NAME") { Owner.Rename(this, v); return; }
            if (Kind == "Grid" || Kind == "Group")
            {
                Props[szProp] = v;
                if (p == "VISIBLE" || p == "ENABLED")
                    foreach (PageComponent c in Owner.Members(Name + ".")) c.SetProp(szProp, v);
                return;
            }
            switch (p)
            {
                case "CAPTION": case "TEXT": Text = v; break;
                case "VALUE":
                    if (Kind == "CheckBox" || Kind == "Radio") Checked = IsTrue(v);
                    else if (Kind == "Meter") Props["MeterValue"] = v;
                    else Text = v;
                    break;
                case "SELECT": case "CHECKED":
                    Checked = IsTrue(v);
                    // A group's box named SelectAll ticks or clears the group's other enabled boxes.
                    if (Kind == "CheckBox" && Name.EndsWith(".SelectAll"))
                        foreach (PageComponent c in Owner.Members(Name.Substring(0, Name.LastIndexOf('.') + 1)))
                            if (c != this && c.Kind == "CheckBox" && c.m_bEnabled) c.SetProp(szProp, v);
                    break;
                case "VISIBLE": m_bVisible = !IsFalse(v); break;
                case "ENABLED": m_bEnabled = !IsFalse(v); break;
                case "LEFT": case "TOP": case "WIDTH": case "HEIGHT":
                    int n = OCBrowser.Num(v, 0);
                    if (p == "LEFT") m_Bounds.X = n; else if (p == "TOP") m_Bounds.Y = n; else if (p == "WIDTH") m_Bounds.Width = n; else m_Bounds.Height = n;
                    break;
                case "FORECOLOR": m_Fore = ParseColor(v); break;
                case "BACKCOLOR": m_Back = ParseColor(v); break;
                case "LISTITEMS": Props[szProp] = v; ParseList(v); break;
                case "PICTURE": case "BORDERSTYLE": case "ALIGN": case "FONTSIZE": case "FONTNAME": case "FONTBOLD":
                    Props[szProp] = v; m_bLook = true; break;
                case "COORDTYPE": Props[szProp] = v; ShowCoord(); return;
                default: Props[szProp] = v; return;
            }
            Show();
        }

        static string Str(string s) { return (s ?? "").Trim().ToUpperInvariant(); }

        /// <summary>Puts the state on the control, on the control's own thread.</summary>
        void Show()
        {
            if (Ctl == null || Ctl.IsDisposed) return;
            if (Ctl.InvokeRequired && Ctl.IsHandleCreated) { Ctl.BeginInvoke(new MethodInvoker(Show)); return; }
            if (m_bLook) Look();
            Ctl.Bounds = m_Bounds;
            Ctl.Visible = m_bVisible;
            Ctl.Enabled = m_bEnabled;
            if (Kind == "Meter")
            {
                ProgressBar pb = (ProgressBar)Ctl;
                pb.Maximum = Math.Max(1, OCBrowser.Num(P("MeterMax"), 100));
                pb.Value = Math.Max(0, Math.Min(pb.Maximum, OCBrowser.Num(P("MeterValue"), 0)));
            }
            else if (Kind == "Marquee" || Kind == "Coord") Ctl.Text = m_szDisplay;
            else if (Ctl is Label)
            {
                string s = Kind == "ListInput" ? ListCaption() : OCBrowser.ResText(Text);
                if (Kind == "Input" && IsTrue(P("Password"))) s = new string('*', s.Length);
                if (Kind == "CheckBox") s = (Checked ? "[X] " : "[ ] ") + s;
                if (Kind == "Radio") s = (Checked ? "(*) " : "( ) ") + s;
                Ctl.Text = s;
            }
            if (m_bMarked) { Ctl.BackColor = SystemColors.Highlight; Ctl.ForeColor = SystemColors.HighlightText; return; }
            if (m_Fore.IsEmpty) Ctl.ResetForeColor(); else Ctl.ForeColor = m_Fore;
            if (m_Back.IsEmpty) Ctl.ResetBackColor(); else Ctl.BackColor = m_Back;
        }

        /// <summary>Font, picture, border and alignment.</summary>
        void Look()
        {
            m_bLook = false;
            Font f = Owner.Font;
            float fSize = P("FontSize").Length > 0 ? OCBrowser.Num(P("FontSize"), (int)f.Size) : f.Size;
            string szFont = P("FontName").Length > 0 ? P("FontName") : f.Name;
            try { Ctl.Font = new Font(szFont, Math.Max(1f, fSize * Owner.FontScale), IsTrue(P("FontBold")) ? FontStyle.Bold : FontStyle.Regular); }
            catch { }
            string b = P("BorderStyle").Trim();
            System.Windows.Forms.BorderStyle bs = b == "1" ? System.Windows.Forms.BorderStyle.FixedSingle : b == "2" ? System.Windows.Forms.BorderStyle.Fixed3D : System.Windows.Forms.BorderStyle.None;
            string a = Str(P("Align"));
            if (Ctl is Label)
            {
                ((Label)Ctl).BorderStyle = bs;
                if (a.Length > 0) ((Label)Ctl).TextAlign = a == "CENTER" ? ContentAlignment.MiddleCenter : a == "RIGHT" ? ContentAlignment.MiddleRight : ContentAlignment.MiddleLeft;
            }
            else if (Ctl is Panel) ((Panel)Ctl).BorderStyle = bs;
            PictureBox pb = Ctl as PictureBox;
            if (pb != null && P("Picture") != m_szShownPicture)
            {
                m_szShownPicture = P("Picture");
                Image old = pb.Image;
                try { pb.Image = m_szShownPicture.Length > 0 ? Image.FromFile(Owner.FindFile(m_szShownPicture)) : null; } catch { pb.Image = null; }
                if (old != null) old.Dispose();
            }
        }

        internal void Restyle()
        {
            m_bLook = true;
            Show();
        }

        internal void Mark(bool bOn)
        {
            m_bMarked = bOn && Focusable;
            Show();
        }

        internal static Color ParseColor(string s)
        {
            s = (s ?? "").Trim();
            string[] p = s.Split(',');
            try
            {
                if (p.Length >= 3) return Color.FromArgb(int.Parse(p[0].Trim()), int.Parse(p[1].Trim()), int.Parse(p[2].Trim()));
                if (s.StartsWith("#")) return Color.FromArgb(int.Parse(s.Substring(1), NumberStyles.HexNumber) | unchecked((int)0xFF000000));
                Color c = Color.FromName(s);
                return c.IsKnownColor ? c : Color.Empty;
            }
            catch { return Color.Empty; }
        }

        static string ColorText(Color c) { return c.R + "," + c.G + "," + c.B; }
        /// <summary>A custom component's colour as the page gives it ("" when none).</summary>
        string PageColor(string szProp) { return P(szProp).Length == 0 ? "" : ColorText(ParseColor(P(szProp))); }

        /// <summary>Displayed value: an InputFormat "Double:nF" gives n decimals.</summary>
        internal string Format(string v)
        {
            string f = Str(P("InputFormat"));
            double d;
            if (f.StartsWith("DOUBLE:") && f.EndsWith("F") && double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return d.ToString("F" + OCBrowser.Num(f.Substring(7, f.Length - 8), 3), CultureInfo.InvariantCulture);
            return v;
        }

        #region list input, marquee, coord
        void ParseList(string szXml)
        {
            m_List.Clear();
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(szXml);
                foreach (XmlNode n in doc.DocumentElement.SelectNodes("Item"))
                {
                    XmlNode c = n.SelectSingleNode("ItemCaption"), v = n.SelectSingleNode("ItemValue");
                    m_List.Add(new string[] { c == null ? "" : c.InnerText, v == null ? "" : v.InnerText });
                }
            }
            catch { }
        }

        string ListCaption()
        {
            string[] i = m_List.Find(x => x[1] == Text);
            return OCBrowser.ResText(i == null ? Text : i[0]);
        }

        /// <summary>The item named by the typed caption or value, or the item after the current one.</summary>
        internal string NextListValue(string szTyped)
        {
            if (m_List.Count == 0) return szTyped;
            if (szTyped.Length > 0)
            {
                string[] m = m_List.Find(x => x[1].Equals(szTyped, StringComparison.OrdinalIgnoreCase) || OCBrowser.ResText(x[0]).Equals(szTyped, StringComparison.OrdinalIgnoreCase));
                return m == null ? Text : m[1];
            }
            int n = m_List.FindIndex(x => x[1] == Text);
            return m_List[(n + 1) % m_List.Count][1];
        }

        public void ClearItems()
        {
            m_Items.Clear();
            m_nItem = 0;
            m_szDisplay = "";
            Show();
        }

        public void AddItem(int nIndex, string szProperty, string szValue)
        {
            while (m_Items.Count <= nIndex) m_Items.Add("");
            m_Items[nIndex] = szValue ?? "";
            if (m_Items.Count == 1) Rotate();
        }

        internal void Rotate()
        {
            if (Ctl == null || m_Items.Count == 0) return;
            m_nItem = (m_nItem + 1) % m_Items.Count;
            m_szDisplay = m_Items[m_nItem];
            Show();
        }

        internal void Page(int nStep)
        {
            int nAxes = OCBrowser.Num(P("Axes"), 0);
            if (Kind != "Coord" || nAxes <= 0) return;
            List<string> names = new List<string>(), values = new List<string>();
            OCBrowser.Coord(OCBrowser.Num(P("CoordType"), 0), names, values);
            m_nCoordStart += nStep * nAxes;
            if (m_nCoordStart >= names.Count || m_nCoordStart < 0) m_nCoordStart = 0;
            ShowCoord();
        }

        /// <summary>One line "name value" per axis, Axes lines from the current page on (under the type's title with ShowTitle).</summary>
        internal void ShowCoord()
        {
            if (Kind != "Coord" || Ctl == null) return;
            List<string> names = new List<string>(), values = new List<string>();
            OCBrowser.Coord(OCBrowser.Num(P("CoordType"), 0), names, values);
            int nAxes = OCBrowser.Num(P("Axes"), names.Count);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            if (IsTrue(P("ShowTitle"))) sb.Append(OCBrowser.ResText("STR::MMI::PosCoord::" + new[] { "Machine", "Relative", "Absolute", "Distance" }[Math.Abs(OCBrowser.Num(P("CoordType"), 0)) % 4])).Append("\r\n");
            for (int i = m_nCoordStart; i < names.Count && i < m_nCoordStart + nAxes; i++)
                sb.Append(names[i]).Append("  ").Append(values[i].PadLeft(12)).Append("\r\n");
            m_szDisplay = sb.ToString();
            Show();
        }
        #endregion
    }
}
