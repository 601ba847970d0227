// Stand-in for the maker's OCBrowser (Calleno.OpenCNC.Forms): the panel every screen is built
// from. It loads a page XML, builds the named components as child controls, lets the code read and
// write their properties by name, moves a focus between input components, runs the edit of an
// input from the shared input line and refreshes components bound to controller data.
//
// PAGE FORMAT (one format for all pages, also read in part by the project's own code):
//   <Screen Name="PosCoord" Width="800" Height="470">      root; Name gives PageName (default: file
//                                                          name), Width/Height the design size
//     <Label>                                              one element per component; its tag is
//       <Name>Lab_Title</Name>                             the kind. Properties are child elements
//       <Left>10</Left><Top>5</Top><Width>300</Width><Height>24</Height>    (attributes work too)
//       <Caption>STR::MMI::PosCoord::Title</Caption>       "STR::key" texts go through ResMap
//       <ForeColor>255,255,255</ForeColor><BackColor>0,0,128</BackColor>  "r,g,b", #rrggbb, name
//       <FontSize>14</FontSize>  <Align>Center</Align>      also FontName, FontBold, Visible, Enabled
//     </Label>
//     <Input><Name>Inp_X</Name>...<Value>0</Value><InputRange>-999~999</InputRange>
//       <InputStorage>R100</InputStorage><HintLabel>..</HintLabel></Input>
//     <Button><Name>Btn_OK</Name>...<Caption>OK</Caption><Action>DoOK</Action></Button>
//     <Grid Name="ParamGrid" Repeat="10" Left="0" Top="40" RowHeight="30">  rows of cells, named
//       <Label><Name>Lab_ParamNo</Name><Left>0</Left><Width>60</Width>...</Label>  "ParamGrid.
//       <Input><Name>Inp_Param</Name>...</Input>           Lab_ParamNo[1]" .. "[Repeat]" (Base="0"
//     </Grid>                                              starts at 0; no Name gives "Cell[r]")
//     <Group Name="ExportGroup">..</Group>                 children named "ExportGroup.Child"
//   </Screen>
// Kinds:
//   Label     text (Caption); Storage binds it to controller data.
//   Input     Value, edited from the input line; InputStorage binds it; InputRange "min~max";
//             InputFormat Long | Double | Double:nF (n decimals); EmptyVal accept | ignor;
//             Inputable; HintLabel; CustomKeyBoard; Password True shows stars.
//   ListInput ListItems <ListItems><Item><ItemCaption/><ItemValue/></Item>..</ListItems>; Value is
//             an ItemValue; Enter takes the typed caption/value, or steps to the next item.
//   InputLine the shared input line typed characters go to.
//   Button, CheckBox, Radio   Caption, Action (";" between several); a button's PageUrl (a page
//             file next to this one) is loaded on Enter/click; boxes and radios have Select
//             True|False and, with no Action, toggle; radios of the same GroupName exclude each other;
//             a box named SelectAll in a Group ticks or clears the group's other enabled boxes.
//   Picture   Picture: a file relative to the page's folder or a folder above it.
//   Panel     a plain rectangle (no children); BorderStyle 0 none, 1 single, 2 3D (any kind).
//   Marquee   items (Component[name].AddItem) shown one after another.
//   Meter     MeterValue 0..MeterMax (100).
//   Coord     axis positions: CoordType 0 machine, 1 relative, 2 absolute, 3 distance to go;
//             Axes = lines per page; "Name.NextPage" / "Name.PrevPage" actions page it;
//             ShowTitle True puts the type's title (Machine, Relative, ..) on the first line.
//   FileList, OCText, OCSimu  handed to the screen through OnCustomComponentAttached as the
//             settings block it reads; their other children are the block's fields (DirectoryPath..)
// Storage strings: R12, R12.3 (register bit), L12 (registry var), @12 (global var), P12 (param),
// Cycle.Field (a field of the cycle data, XMLDB).
// Values of inputs without storage stay with their page file: loading the file again shows them.
// Other elements are ignored. Later components are drawn over earlier ones. Sizes are scaled from
// the design size (XmlDefaultSize, else the root's Width/Height) to the browser's size when
// ScreenStretchType is 1 (per axis) or 2 (the smaller factor).
// Keys: arrows move the focus to the nearest input/button that way, Tab/Shift+Tab in page order,
// Enter edits or presses, typed characters go to the input line, Backspace deletes from it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;

namespace Calleno.OpenCNC.Forms
{
    public partial class OCBrowser : Control
    {
        #region nested types
        public class BrowserEventArgs : EventArgs
        {
            public string ComponentName;
            public string PageName;
            public BrowserEventArgs(string szComponentName, string szPageName) { ComponentName = szComponentName; PageName = szPageName; }
        }
        public class RequestEditEventArgs : EventArgs
        {
            public string ComponentName;
            public bool bHandled;
            public RequestEditEventArgs(string szComponentName) { ComponentName = szComponentName; }
        }
        public class EditorCloseEventArgs : EventArgs
        {
            public string ComponentName;
            public EditorCloseEventArgs(string szComponentName) { ComponentName = szComponentName; }
        }
        public class HintChangedEventArgs : EventArgs
        {
            public string Hint;
            public HintChangedEventArgs(string szHint) { Hint = szHint; }
        }
        public class ErrorMessageEventArgs : EventArgs
        {
            public string ErrorMessageID;
            public bool bHandled;
            public ErrorMessageEventArgs(string szMessage) { ErrorMessageID = szMessage; }
        }
        public class PageLoadEventArgs : EventArgs
        {
            public string PageName;
            public PageLoadEventArgs(string szPageName) { PageName = szPageName; }
        }
        public class VisibleChangedEventArgs : EventArgs
        {
            public string szComponentName;
            public bool bVisible;
            public VisibleChangedEventArgs(string szName, bool bShow) { szComponentName = szName; bVisible = bShow; }
        }
        public delegate void BrowserEventHandler(object sender, BrowserEventArgs e);
        public delegate void RequestEditEventHandler(object sender, RequestEditEventArgs e);
        public delegate void EditorCloseEventHandler(object sender, EditorCloseEventArgs e);
        public delegate void HintChangedEventHandler(object sender, HintChangedEventArgs e);
        public delegate void ErrorMessageEventHandler(object sender, ErrorMessageEventArgs e);
        public delegate void PageLoadEventHandler(object sender, PageLoadEventArgs e);
        public delegate void DoActionEventHandler(object sender, ActionEventArgs e);
        public delegate void VisibleChangedEventHandler(object sender, VisibleChangedEventArgs e);
        public delegate void ReceiveCustomEventHandler(IntPtr Param);
        public delegate void PageOnDetachEventHandler(string szName);

        public enum RequestEditModeKind { REMODE_ENTER = 0, REMODE_NUMORLETTERORSTAR = 1 }

        /// <summary>"Name.Prop" -> text; unknown names read "" and ignore writes.</summary>
        public class PropertyZone
        {
            readonly OCBrowser m_b;
            internal PropertyZone(OCBrowser b) { m_b = b; }
            public string this[string szNameProp]
            {
                get { return m_b.get_ComponentProperty(szNameProp); }
                set { m_b.set_ComponentProperty(szNameProp, value); }
            }
        }

        /// <summary>Component name -> its value (the Value, or Caption of a display).</summary>
        public class ValueZone
        {
            readonly OCBrowser m_b;
            internal ValueZone(OCBrowser b) { m_b = b; }
            public object this[string szName]
            {
                // A list or a Long/Double input answers its value typed (int, double; Vacant when empty), as callers unbox it.
                get
                {
                    PageComponent c = m_b.Find(szName);
                    if (c == null) return "";
                    string v = c.GetProp("Value"), f = c.GetProp("InputFormat");
                    bool bDouble = f.StartsWith("Double", StringComparison.OrdinalIgnoreCase);
                    if (c.Kind != "ListInput" && !bDouble && !f.StartsWith("Long", StringComparison.OrdinalIgnoreCase)) return v;
                    int n; double d;
                    if (v.Length == 0) return new Vacant();
                    if (!bDouble && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out n)) return n;
                    return double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (object)d : v;
                }
                set
                {
                    PageComponent c = m_b.Find(szName);
                    if (c == null) return;
                    string v = Convert.ToString(value, CultureInfo.InvariantCulture);
                    m_b.SetProp(c, "Value", v);
                    // A value set by the screen goes to the input's storage as an edit does.
                    if (c.GetProp("InputStorage").Length > 0) WriteStorage(c.GetProp("InputStorage"), v);
                }
            }
        }

        public class ComponentZone
        {
            readonly OCBrowser m_b;
            internal ComponentZone(OCBrowser b) { m_b = b; }
            public PageComponent this[string szName]
            {
                get { return m_b.Find(szName) ?? new PageComponent(m_b, szName, "None"); }
            }
        }
        #endregion

        #region events
        public event BrowserEventHandler OnFocusChanged;
        public event BrowserEventHandler OnValueChanged;
        public event RequestEditEventHandler OnRequestEdit;
        public event EditorCloseEventHandler OnEditorClose;
        public event HintChangedEventHandler OnHintChanged;
        public event ErrorMessageEventHandler OnErrorMessage;
        public event PageLoadEventHandler OnPageLoad;
        public event DoActionEventHandler DoAction;
        public event ReceiveCustomEventHandler OnCustomComponentAttached;
        public event PageOnDetachEventHandler OnCustomComponentDetached;
        public event VisibleChangedEventHandler OnCustomComponentVisibleChanged;
        #endregion

        #region fields
        /// <summary>The input line of the last page that had one; typed keys of every browser go there.</summary>
        static PageComponent s_InputLine;

        readonly Dictionary<string, PageComponent> m_Comps = new Dictionary<string, PageComponent>(StringComparer.OrdinalIgnoreCase);
        readonly List<PageComponent> m_Order = new List<PageComponent>();
        readonly List<string> m_Attached = new List<string>();
        readonly Timer m_Timer = new Timer();
        readonly PropertyZone m_PropZone;
        readonly ValueZone m_ValueZone;
        readonly ComponentZone m_CompZone;
        PageComponent m_Focus, m_Editing, m_Reported;
        string m_szPageName = "", m_szPageFile = "", m_szShownFile = "";
        /// <summary>Input values of each page file shown before (full path -> name -> value).</summary>
        readonly Dictionary<string, Dictionary<string, string>> m_Kept = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        Size m_DesignSize = Size.Empty, m_XmlDefaultSize = Size.Empty;
        SizeF m_Scale = new SizeF(1, 1);
        bool m_bRegistered, m_bRefreshEnabled = true, m_bBuilding;
        int m_nTick, m_nRefreshCount;
        #endregion

        public OCBrowser()
        {
            SetStyle(ControlStyles.Selectable | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            TabStop = true;
            m_PropZone = new PropertyZone(this);
            m_ValueZone = new ValueZone(this);
            m_CompZone = new ComponentZone(this);
            m_Timer.Interval = 250;
            m_Timer.Tick += Timer_Tick;
            m_Timer.Enabled = true;
        }

        #region properties
        public PropertyZone ComponentProperty { get { return m_PropZone; } }
        public ValueZone ComponentValue { get { return m_ValueZone; } }
        public ComponentZone Component { get { return m_CompZone; } }
        public string PageName { get { return m_szPageName; } }
        public string FocusName { get { return m_Focus == null ? "" : m_Focus.Name; } }
        public int ScreenStretchType { get; set; }
        public int RequestEditMode { get; set; }
        public bool CountRefresh { get; set; }
        public int CountStorage { get; set; }
        public int PageWidth { get { return (int)(m_DesignSize.Width * m_Scale.Width); } }
        public int PageHeight { get { return (int)(m_DesignSize.Height * m_Scale.Height); } }

        public Size XmlDefaultSize
        {
            get { return m_XmlDefaultSize; }
            set { m_XmlDefaultSize = value; }
        }

        public bool RefreshEnabled
        {
            get { return m_bRefreshEnabled; }
            set { m_bRefreshEnabled = value; }
        }

        public ScrollBars SetScrollBar
        {
            set { AutoScroll = value != ScrollBars.None; }
        }

        /// <summary>The hint of the focused component: its HintLabel, else its input range.</summary>
        public string HintLine
        {
            get
            {
                if (m_Focus == null) return "";
                string s = m_Focus.GetProp("HintLabel");
                if (s.Length == 0) s = m_Focus.GetProp("InputRange");
                return ResText(s);
            }
        }
        #endregion

        #region component property access
        public string get_ComponentProperty(string szNameProp)
        {
            string szProp;
            PageComponent c = Split(szNameProp, out szProp);
            return c == null ? "" : c.GetProp(szProp);
        }

        public void set_ComponentProperty(string szNameProp, string szValue)
        {
            string szProp;
            PageComponent c = Split(szNameProp, out szProp);
            if (c == null) return;
            // A screen that takes the input line in OnRequestEdit and sets it as the edited input's Value gets it
            // checked as an edit is (Scr_Param reads the Value back): a refused text leaves the old Value.
            if (c == m_Editing && c.Kind == "Input" && szProp.Equals("Value", StringComparison.OrdinalIgnoreCase) && Refused(c, szValue ?? "")) return;
            // A new Value set by the screen goes to the input's storage as an edit does (Scr_ToolNo writes R so).
            bool bStore = szProp.Equals("Value", StringComparison.OrdinalIgnoreCase) && c.Kind == "Input" &&
                c.GetProp("InputStorage").Length > 0 && c.GetProp("Value") != (szValue ?? "");
            SetProp(c, szProp, szValue ?? "");
            if (bStore) WriteStorage(c.GetProp("InputStorage"), szValue);
        }

        PageComponent Split(string szNameProp, out string szProp)
        {
            szProp = "Value";
            if (szNameProp == null) return null;
            PageComponent c = Find(szNameProp);
            if (c != null) return c;
            int n = szNameProp.LastIndexOf('.');
            if (n <= 0) return null;
            szProp = szNameProp.Substring(n + 1);
            return Find(szNameProp.Substring(0, n));
        }

        internal PageComponent Find(string szName)
        {
            PageComponent c;
            if (szName != null && m_Comps.TryGetValue(szName.Trim(), out c)) return c;
            return null;
        }

        /// <summary>A component's Name can be changed; it is then found by the new name.</summary>
        internal void Rename(PageComponent c, string szNew)
        {
            if (string.IsNullOrEmpty(szNew)) return;
            if (m_Comps.ContainsKey(c.Name) && m_Comps[c.Name] == c) m_Comps.Remove(c.Name);
            c.Name = szNew;
            m_Comps[szNew] = c;
        }

        internal List<PageComponent> Members(string szPrefix)
        {
            return m_Order.FindAll(c => c.Name.StartsWith(szPrefix, StringComparison.OrdinalIgnoreCase));
        }

        internal void SetProp(PageComponent c, string szProp, string szValue)
        {
            bool bVisibleBefore = c.IsVisible;
            c.SetProp(szProp, szValue);
            // A page with nothing to focus gives the focus to the first component shown or enabled, as a load does.
            if (!m_bBuilding && c.Focusable && (m_Focus == null || !m_Focus.Focusable)) { PageComponent old = m_Focus; m_Focus = c; FocusMoved(old, false); }
            if (c.Custom && bVisibleBefore != c.IsVisible && OnCustomComponentVisibleChanged != null)
                OnCustomComponentVisibleChanged(this, new VisibleChangedEventArgs(c.Name, c.IsVisible));
        }

        /// <summary>"STR::key" texts are looked up in the string tables.</summary>
        internal static string ResText(string s)
        {
            if (s != null && s.StartsWith("STR::", StringComparison.OrdinalIgnoreCase))
            {
                string r = null;
                LookupText(s.Substring(5), ref r);
                return r ?? s.Substring(5);
            }
            return s ?? "";
        }

        static partial void LookupText(string szKey, ref string szText);
        static partial void ReadStorage(string szStorage, ref string szValue);
        static partial void WriteStorage(string szStorage, string szValue);
        static partial void ReadCoord(int nType, List<string> names, List<string> values);
        #endregion

        #region page loading
        public void LoadPage(string szFile, bool bRefresh)
        {
            LoadPage(szFile, null, bRefresh);
        }

        /// <summary>Loads the page and scrolls the component named szAnchor to the top.</summary>
        public void LoadPage(string szFile, string szAnchor, bool bRefresh)
        {
            m_szPageFile = OsPath(szFile);
            Build(ReadXml(m_szPageFile), Path.GetFileNameWithoutExtension(m_szPageFile));
            PageComponent a = szAnchor == null ? null : Find(szAnchor);
            if (a != null && a.Ctl != null && AutoScroll) AutoScrollPosition = new Point(0, a.Ctl.Top - AutoScrollPosition.Y);
            if (bRefresh) RefreshValues();
        }

        /// <summary>The file's XML, or null when it is missing or not XML.</summary>
        internal static XmlDocument ReadXml(string szFile)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try { using (FileStream fs = File.OpenRead(szFile)) doc.Load(fs); }
            catch (Exception) { return null; }
            return doc;
        }

        /// <summary>A path written with backslashes, as this machine's path.</summary>
        internal static string OsPath(string s)
        {
            return Path.DirectorySeparatorChar == '\\' ? s ?? "" : (s ?? "").Replace('\\', '/');
        }

        /// <summary>Loads a page given as XML text.</summary>
        public void LoadXML(string szXml)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try { doc.LoadXml(szXml); }
            catch { doc = null; }
            m_szPageFile = "";
            Build(doc, "");
        }

        void Build(XmlDocument doc, string szDefaultName)
        {
            foreach (string s in m_Attached)
                if (OnCustomComponentDetached != null) OnCustomComponentDetached(s);
            m_Attached.Clear();
            if (s_InputLine != null && s_InputLine.Owner == this) s_InputLine = null;
            // A page keeps the values of its inputs (without storage) when another page is loaded and shows them
            // again when it is loaded again: Scr_CycleInput fills and reads its pages one after another.
            if (m_szShownFile.Length > 0) m_Kept[m_szShownFile] = KeptValues(null);
            SuspendLayout();
            m_bBuilding = true;
            foreach (PageComponent c in m_Order) if (c.Ctl != null) { Controls.Remove(c.Ctl); c.Ctl.Dispose(); }
            m_Comps.Clear();
            m_Order.Clear();
            m_Focus = null;
            AutoScrollPosition = Point.Empty;
            XmlElement root = doc == null ? null : doc.DocumentElement;
            m_szPageName = root != null && root.GetAttribute("Name").Length > 0 ? root.GetAttribute("Name") : szDefaultName;
            m_DesignSize = m_XmlDefaultSize;
            if (m_DesignSize.IsEmpty && root != null)
                m_DesignSize = new Size(Num(root.GetAttribute("Width"), 0), Num(root.GetAttribute("Height"), 0));
            if (m_DesignSize.Width <= 0 || m_DesignSize.Height <= 0) m_DesignSize = ClientSize;
            m_Scale = new SizeF(1, 1);
            if (ScreenStretchType != 0 && m_DesignSize.Width > 0 && m_DesignSize.Height > 0)
            {
                m_Scale = new SizeF((float)ClientSize.Width / m_DesignSize.Width, (float)ClientSize.Height / m_DesignSize.Height);
                if (ScreenStretchType == 2) m_Scale = new SizeF(Math.Min(m_Scale.Width, m_Scale.Height), Math.Min(m_Scale.Width, m_Scale.Height));
            }
            if (root != null) AddChildren(root, "", Point.Empty, -1);
            m_szShownFile = root != null && m_szPageFile.Length > 0 ? Path.GetFullPath(m_szPageFile) : "";
            Dictionary<string, string> kept;
            if (m_szShownFile.Length > 0 && m_Kept.TryGetValue(m_szShownFile, out kept)) KeptValues(kept);
            // Components are stacked in page order: later ones are drawn on top.
            for (int i = m_Order.Count - 1; i >= 0; i--)
                if (m_Order[i].Ctl != null) Controls.Add(m_Order[i].Ctl);
            m_bBuilding = false;
            foreach (System.Windows.Forms.Control x in ControlArray())
                if (!m_Order.Exists(c => c.Ctl == x)) x.BringToFront();
            ResumeLayout();
            foreach (PageComponent c in m_Order)
                if (c.Custom) AttachCustom(c);
            if (OnPageLoad != null) OnPageLoad(this, new PageLoadEventArgs(m_szPageName));
            // The first focus is shown at once but reported only after the load, as a focus message
            // comes after the page is built (the code hooks OnFocusChanged before LoadPage and sets
            // its state after it), and only on a shown page; a move before then reports it instead.
            m_Reported = null;
            m_Focus = m_Order.Find(c => c.Focusable);
            FocusMoved(null, false);
            if (IsHandleCreated) BeginInvoke(new MethodInvoker(() => { if (m_Reported == null && Visible) FocusMoved(null); }));
        }

        /// <summary>The values of the page's inputs without storage (and the items of its lists); given kept values, sets them back.</summary>
        Dictionary<string, string> KeptValues(Dictionary<string, string> kept)
        {
            Dictionary<string, string> d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string v;
            foreach (PageComponent c in m_Order)
            {
                if ((c.Kind != "Input" && c.Kind != "ListInput") || c.GetProp("InputStorage").Length > 0) continue;
                if (kept == null) { d[c.Name] = c.GetProp("Value"); d[c.Name + ".ListItems"] = c.GetProp("ListItems"); continue; }
                if (c.Kind == "ListInput" && kept.TryGetValue(c.Name + ".ListItems", out v)) c.SetProp("ListItems", v);
                if (kept.TryGetValue(c.Name, out v)) c.SetProp("Value", v);
            }
            return d;
        }

        void AddChildren(XmlElement parent, string szPrefix, Point offset, int nRow)
        {
            foreach (XmlNode n in parent.ChildNodes)
            {
                XmlElement x = n as XmlElement;
                if (x == null) continue;
                string szKind = x.Name;
                string szName = Attr(x, "Name");
                if (szKind.Equals("Grid", StringComparison.OrdinalIgnoreCase) || szKind.Equals("Group", StringComparison.OrdinalIgnoreCase))
                {
                    bool bGrid = szKind.Equals("Grid", StringComparison.OrdinalIgnoreCase);
                    if (szName.Length > 0) Register(new PageComponent(this, szPrefix + szName, bGrid ? "Grid" : "Group"), x);
                    Point o = new Point(offset.X + Num(Attr(x, "Left"), 0), offset.Y + Num(Attr(x, "Top"), 0));
                    string szSub = szName.Length > 0 ? szPrefix + szName + "." : szPrefix;
                    if (!bGrid) { AddChildren(x, szSub, o, nRow); continue; }
                    int nBase = Num(Attr(x, "Base"), 1), nRepeat = Num(Attr(x, "Repeat"), 1), nPitch = Num(Attr(x, "RowHeight"), 0);
                    for (int r = 0; r < nRepeat; r++)
                        AddChildren(x, szSub, new Point(o.X, o.Y + r * nPitch), nBase + r);
                    continue;
                }
                if (szName.Length == 0 || !PageComponent.IsKind(szKind)) continue;
                string szFull = szPrefix + szName + (nRow >= 0 ? "[" + nRow + "]" : "");
                PageComponent c = Register(new PageComponent(this, szFull, szKind), x);
                c.Create(offset);
            }
        }

        PageComponent Register(PageComponent c, XmlElement x)
        {
            foreach (XmlAttribute a in x.Attributes) c.Props[a.Name] = a.Value;
            foreach (XmlNode n in x.ChildNodes)
                if (n is XmlElement && !PageComponent.IsKind(n.Name) && !n.Name.Equals("Grid", StringComparison.OrdinalIgnoreCase) && !n.Name.Equals("Group", StringComparison.OrdinalIgnoreCase))
                    c.Props[n.Name] = n.Name.Equals("ListItems", StringComparison.OrdinalIgnoreCase) ? n.OuterXml : n.InnerText.Trim();
            c.Props["Name"] = c.Name;
            m_Comps[c.Name] = c;
            m_Order.Add(c);
            return c;
        }

        System.Windows.Forms.Control[] ControlArray()
        {
            System.Windows.Forms.Control[] a = new System.Windows.Forms.Control[Controls.Count];
            Controls.CopyTo(a, 0);
            return a;
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            foreach (PageComponent c in m_Order) c.Restyle();
        }

        /// <summary>Controls the code adds to the browser stay above the page's components.</summary>
        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            if (!m_bBuilding) e.Control.BringToFront();
        }

        static string Attr(XmlElement x, string szName)
        {
            foreach (XmlAttribute a in x.Attributes) if (a.Name.Equals(szName, StringComparison.OrdinalIgnoreCase)) return a.Value;
            foreach (XmlNode n in x.ChildNodes) if (n is XmlElement && n.Name.Equals(szName, StringComparison.OrdinalIgnoreCase)) return n.InnerText.Trim();
            return "";
        }

        internal static int Num(string s, int nDefault)
        {
            double d;
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (int)Math.Round(d) : nDefault;
        }

        internal Rectangle Scaled(int l, int t, int w, int h)
        {
            return new Rectangle((int)(l * m_Scale.Width), (int)(t * m_Scale.Height), (int)(w * m_Scale.Width), (int)(h * m_Scale.Height));
        }

        internal float FontScale { get { return Math.Min(m_Scale.Width, m_Scale.Height); } }

        /// <summary>A picture path relative to the page's folder or one of the folders above it.</summary>
        internal string FindFile(string szFile)
        {
            szFile = OsPath(szFile);
            if (szFile.Length == 0 || Path.IsPathRooted(szFile)) return szFile;
            string szDir = m_szPageFile.Length > 0 ? Path.GetDirectoryName(Path.GetFullPath(m_szPageFile)) : Directory.GetCurrentDirectory();
            for (; szDir != null; szDir = Path.GetDirectoryName(szDir))
            {
                string p = Path.Combine(szDir, OsPath(szFile));
                if (File.Exists(p)) return p;
            }
            return szFile;
        }
        #endregion

        #region custom components
        // Field layouts of the settings blocks the screens read (name:bytes, 0 = Int32), after
        // nType, nLeft, nTop, nWidth, nHeight.
        static readonly string[] s_CustomLayouts = {
            "FileList|Name:128,ForeColor:32,BackColor:32,Filter:256,DirectoryPath:256,SelectedActions:256,SelectedStorage:32,InvisibleDevice:32,NameLength:32,SizeLength:32,TimeLength:32,CommentLength:32",
            "OCText|Name:128,ForeColor:32,BackColor:32,Mode:32,AxesGp:0,FileSource:32,InvisibleDevice:32",
            "OCSimu|Name:128,FramColor:32,PathColor:32,Quadrant:32,ViewMode:32,SimuMode:32,VerticalAngle:64,HorizontalAngle:64,FileSource:32,InvisibleDevice:32,Xmin:32,Xmax:32,Ymin:32,Ymax:32,Zmin:32,Zmax:32" };

        void AttachCustom(PageComponent c)
        {
            if (OnCustomComponentAttached == null) return;
            for (int nType = 0; nType < s_CustomLayouts.Length; nType++)
            {
                string[] s = s_CustomLayouts[nType].Split('|');
                if (!s[0].Equals(c.Kind, StringComparison.OrdinalIgnoreCase)) continue;
                Rectangle r = c.Bounds;
                r.Offset(Location);
                List<byte> block = new List<byte>();
                foreach (int v in new int[] { nType + 1, r.Left, r.Top, r.Width, r.Height }) block.AddRange(BitConverter.GetBytes(v));
                foreach (string f in s[1].Split(','))
                {
                    string[] p = f.Split(':');
                    string szVal = p[0] == "Name" ? c.Name : c.GetProp(p[0]);
                    int nSize = int.Parse(p[1]);
                    if (nSize == 0) { block.AddRange(BitConverter.GetBytes(Num(szVal, 0))); continue; }
                    byte[] b = new byte[nSize];
                    byte[] t = System.Text.Encoding.Unicode.GetBytes(szVal);
                    Array.Copy(t, b, Math.Min(t.Length, nSize - 2));
                    block.AddRange(b);
                }
                IntPtr ptr = Marshal.AllocHGlobal(block.Count);
                try
                {
                    Marshal.Copy(block.ToArray(), 0, ptr, block.Count);
                    OnCustomComponentAttached(ptr);
                    m_Attached.Add(c.Name);
                }
                finally { Marshal.FreeHGlobal(ptr); }
            }
        }
        #endregion

        #region focus, keys and editing
        /// <summary>This and SetFocusTo give the page the keys too, as a focused component's own window took them.</summary>
        public void SetFocusFirst()
        {
            PageComponent old = m_Focus;
            m_Focus = null;
            foreach (PageComponent c in m_Order)
                if (c.Focusable) { m_Focus = c; break; }
            FocusMoved(old);
            if (CanFocus) Focus();
        }

        public void SetFocusTo(string szName)
        {
            PageComponent c = Find(szName);
            if (c == null || c.Ctl == null) return;
            PageComponent old = m_Focus;
            m_Focus = c;
            FocusMoved(old);
            if (CanFocus) Focus();
        }

        /// <summary>Hides (0) or shows (1) the focus mark of a component without moving the focus.</summary>
        public void SetFakeFocus(string szName, int nShow)
        {
            PageComponent c = Find(szName);
            if (c != null) c.Mark(nShow != 0);
        }

        void FocusMoved(PageComponent old, bool bReport = true)
        {
            if (old != null && old != m_Focus) old.Mark(false);
            if (m_Focus != null)
            {
                m_Focus.Mark(true);
                if (AutoScroll && m_Focus.Ctl != null) ScrollControlIntoView(m_Focus.Ctl);
            }
            // Nothing focusable left (all inputs disabled): the focus stays unreported.
            if (!bReport || m_Reported == m_Focus || m_Focus == null) return;
            m_Reported = m_Focus;
            if (OnFocusChanged != null) OnFocusChanged(this, new BrowserEventArgs(FocusName, m_szPageName));
            if (OnHintChanged != null) OnHintChanged(this, new HintChangedEventArgs(HintLine));
        }

        internal void ClickOn(PageComponent c, bool bDouble)
        {
            Focus();
            if (c.Focusable && c != m_Reported) { PageComponent old = m_Focus; m_Focus = c; FocusMoved(old); }
            // Run after the click, as pressing may load another page and drop the clicked control.
            if (c.Kind == "Input" || c.Kind == "ListInput") { if (bDouble) BeginInvoke(new MethodInvoker(() => Edit(c))); }
            else if (!bDouble) BeginInvoke(new MethodInvoker(() => Press(c)));
        }

        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Up: case Keys.Down: case Keys.Left: case Keys.Right: case Keys.Tab: case Keys.Enter: return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled) return;
            switch (e.KeyCode)
            {
                case Keys.Up: case Keys.Down: case Keys.Left: case Keys.Right:
                    MoveFocus(e.KeyCode); e.Handled = true; break;
                case Keys.Tab:
                    MoveFocus(e.Shift ? Keys.Back : Keys.Tab); e.Handled = true; break;
                case Keys.Enter:
                    if (m_Focus != null)
                    {
                        if (m_Focus.Kind == "Input" || m_Focus.Kind == "ListInput") Edit(m_Focus); else Press(m_Focus);
                    }
                    e.Handled = true; break;
                case Keys.Back:
                    if (s_InputLine != null && s_InputLine.Text.Length > 0)
                        s_InputLine.SetProp("Value", s_InputLine.Text.Substring(0, s_InputLine.Text.Length - 1));
                    e.Handled = true; break;
            }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (e.Handled || char.IsControl(e.KeyChar) || s_InputLine == null) return;
            s_InputLine.SetProp("Value", s_InputLine.Text + e.KeyChar);
            e.Handled = true;
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            if (m_Focus != null) m_Focus.Mark(true);
        }

        /// <summary>Arrows go to the nearest focusable component that way; Tab/Back step in page order.</summary>
        void MoveFocus(Keys k)
        {
            List<PageComponent> list = m_Order.FindAll(c => c.Focusable);
            if (list.Count == 0) return;
            PageComponent best = null;
            if (m_Focus == null || !list.Contains(m_Focus)) best = list[0];
            else if (k == Keys.Tab || k == Keys.Back)
                best = list[(list.IndexOf(m_Focus) + (k == Keys.Tab ? 1 : list.Count - 1)) % list.Count];
            else
            {
                Rectangle f = m_Focus.Bounds;
                double dBest = double.MaxValue;
                foreach (PageComponent c in list)
                {
                    if (c == m_Focus) continue;
                    Rectangle r = c.Bounds;
                    double dx = (r.Left + r.Width / 2.0) - (f.Left + f.Width / 2.0), dy = (r.Top + r.Height / 2.0) - (f.Top + f.Height / 2.0);
                    double dMain = k == Keys.Up ? -dy : k == Keys.Down ? dy : k == Keys.Left ? -dx : dx;
                    double dSide = (k == Keys.Up || k == Keys.Down) ? Math.Abs(dx) : Math.Abs(dy);
                    if (dMain <= 0.5) continue;
                    double d = dMain + 2 * dSide;
                    if (d < dBest) { dBest = d; best = c; }
                }
            }
            if (best == null) return;
            PageComponent old = m_Focus;
            m_Focus = best;
            FocusMoved(old);
        }

        /// <summary>The typing on the input line is finished: edit the focused input.</summary>
        public void ProcessKeyInFinish()
        {
            if (m_Focus != null && (m_Focus.Kind == "Input" || m_Focus.Kind == "ListInput")) Edit(m_Focus);
        }

        /// <summary>
        /// Asks the screen (OnRequestEdit; bHandled stops the edit). When the screen left the input
        /// line's text in place, the text is checked against InputFormat/InputRange
        /// (OnErrorMessage), stored and reported (OnValueChanged); a screen that took the text
        /// itself sets the value itself. OnEditorClose ends every edit that was not stopped.
        /// </summary>
        void Edit(PageComponent c)
        {
            if (!c.Focusable || Str(c.GetProp("Inputable")) == "FALSE") return;
            string szText = InputText();
            RequestEditEventArgs re = new RequestEditEventArgs(c.Name);
            m_Editing = c;
            try { if (OnRequestEdit != null) OnRequestEdit(this, re); } finally { m_Editing = null; }
            if (re.bHandled) return;
            if (InputText() == szText) Commit(c, szText);
            Close(c);
        }

        static string InputText()
        {
            return s_InputLine == null ? "" : s_InputLine.Text.Trim();
        }

        /// <summary>A text that does not suit the input's InputFormat/InputRange is reported (OnErrorMessage).</summary>
        bool Refused(PageComponent c, string szText)
        {
            string szErr = c.Kind == "Input" ? Check(c, szText) : null;
            if (szErr == null) return false;
            ErrorMessageEventArgs ee = new ErrorMessageEventArgs(ResText("STR::" + szErr));
            if (OnErrorMessage != null) OnErrorMessage(this, ee);
            if (!ee.bHandled) MessageBox.Show(ee.ErrorMessageID);
            return true;
        }

        void Commit(PageComponent c, string szText)
        {
            if (s_InputLine != null) s_InputLine.SetProp("Value", "");
            string szNew = c.Kind == "ListInput" ? c.NextListValue(szText) : szText;
            if (szNew.Length == 0 && c.Kind == "Input" && Str(c.GetProp("EmptyVal")) != "ACCEPT") return;
            if (Refused(c, szNew)) return;
            c.SetProp("Value", szNew);
            string szStorage = c.GetProp("InputStorage");
            if (szStorage.Length > 0) WriteStorage(szStorage, szNew);
            if (OnValueChanged != null) OnValueChanged(this, new BrowserEventArgs(c.Name, m_szPageName));
        }

        void Close(PageComponent c)
        {
            if (OnEditorClose != null) OnEditorClose(this, new EditorCloseEventArgs(c.Name));
        }

        static string Str(string s) { return (s ?? "").Trim().ToUpperInvariant(); }

        /// <summary>Null when the text suits the component's InputFormat and InputRange, else the message key.</summary>
        static string Check(PageComponent c, string szText)
        {
            string szFormat = Str(c.GetProp("InputFormat")), szRange = c.GetProp("InputRange");
            if (szText.Length == 0 || (szFormat.Length == 0 && szRange.IndexOf('~') < 0)) return null;
            double d;
            if (!double.TryParse(szText, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return "OCBrowser::ErrNumberOnly";
            if (szFormat.StartsWith("LONG") && d != Math.Floor(d)) return "OCBrowser::ErrNumberOnly";
            if (szFormat.StartsWith("LONG") && (d < int.MinValue || d > int.MaxValue)) return "OCBrowser::ErrInvalidRange";   // a Long holds 32 bits
            string[] r = szRange.Split('~');
            double lo, hi;
            if (r.Length == 2 && double.TryParse(r[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out lo)
                && double.TryParse(r[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out hi) && (d < lo || d > hi))
                return "OCBrowser::ErrInvalidRange";
            return null;
        }

        /// <summary>
        /// A button, check box or radio with an Action raises it; without one a box toggles. A
        /// PageUrl loads that page.
        /// </summary>
        void Press(PageComponent c)
        {
            if (!c.Focusable) return;
            string szAction = c.GetProp("Action"), szUrl = c.GetProp("PageUrl");
            if (szUrl.Length > 0) { LoadPage(FindFile(szUrl), true); RaiseAction(szAction); return; }
            if (szAction.Length > 0) { RaiseAction(szAction); return; }
            if (c.Kind == "CheckBox") c.SetProp("Select", c.Checked ? "False" : "True");
            else if (c.Kind == "Radio")
            {
                foreach (PageComponent o in m_Order)
                    if (o.Kind == "Radio" && o != c && o.GetProp("GroupName") == c.GetProp("GroupName")) o.SetProp("Select", "False");
                c.SetProp("Select", "True");
            }
            else return;
            if (OnValueChanged != null) OnValueChanged(this, new BrowserEventArgs(c.Name, m_szPageName));
        }

        void RaiseAction(string szActions)
        {
            foreach (string s in szActions.Split(';'))
                if (s.Trim().Length > 0 && DoAction != null) DoAction(this, new ActionEventArgs(s.Trim()));
        }

        /// <summary>Empties a component's value.</summary>
        public void ClearContent(string szName)
        {
            PageComponent c = Find(szName);
            if (c != null) c.SetProp("Value", "");
        }

        /// <summary>"Name.Method [argument]": OnClick presses, NextPage/PrevPage page a Coord component; others do nothing.</summary>
        public void ExecuteAction(string szAction)
        {
            int n = szAction.IndexOf(' ');
            if (n > 0) szAction = szAction.Substring(0, n);
            n = szAction.LastIndexOf('.');
            PageComponent c = n > 0 ? Find(szAction.Substring(0, n)) : null;
            if (c == null) return;
            switch (szAction.Substring(n + 1).ToUpperInvariant())
            {
                case "ONCLICK": Press(c); break;
                case "NEXTPAGE": c.Page(1); break;
                case "PREVPAGE": case "PREVIOUSPAGE": c.Page(-1); break;
            }
        }
        #endregion

        #region refresh
        /// <summary>In PC-client mode, starts refreshing the page's bound components (Storage, InputStorage, Coord)
        /// from the polled values; at the controller itself they refresh whenever RefreshEnabled.</summary>
        public void RegisterPageUpdateInfo()
        {
            m_bRegistered = true;
            RefreshValues();
        }

        public void UnRegisterPageUpdateInfo()
        {
            m_bRegistered = false;
        }

        void Timer_Tick(object sender, EventArgs e)
        {
            m_nTick++;
            foreach (PageComponent c in m_Order) if (c.Kind == "Marquee" && m_nTick % 8 == 0) c.Rotate();
            if ((m_bRegistered || !OcApiTCP.IsTCPMode()) && m_bRefreshEnabled && Visible) RefreshValues();
        }

        void RefreshValues()
        {
            foreach (PageComponent c in m_Order)
            {
                if (c.Kind == "Coord") { c.ShowCoord(); continue; }
                string szStorage = c.GetProp(c.Kind == "Input" ? "InputStorage" : "Storage");
                if (szStorage.Length == 0) continue;
                string v = null;
                ReadStorage(szStorage, ref v);
                if (v != null) c.SetProp(c.Kind == "Meter" ? "MeterValue" : "Value", c.Format(v));
            }
            if (CountRefresh && CountStorage > 0) WriteStorage("R" + CountStorage, (++m_nRefreshCount).ToString());
        }

        internal static void Coord(int nType, List<string> names, List<string> values)
        {
            ReadCoord(nType, names, values);
        }

        internal static void SetInputLine(PageComponent c) { s_InputLine = c; }

        protected override void Dispose(bool disposing)
        {
            if (disposing) { m_Timer.Dispose(); if (s_InputLine != null && s_InputLine.Owner == this) s_InputLine = null; }
            base.Dispose(disposing);
        }
        #endregion
    }
}
