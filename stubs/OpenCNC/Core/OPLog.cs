// Stand-in for the maker's operator-log helpers (Calleno.OpenCNC.OPLogKeys, OPLogKeysConverter, LogTableReader, IDInfo).
// OPLogKeys packs a key into 16 bits: the key code in the low byte, Shift/Ctrl/Alt in bits 8/9/10.
// The log table is read from Common\OPLogTable.xml in the resource roots given to ResMap (a later root wins per event):
//   <OPLogTable> <Event ID="0x0301" Default="Value {0}"> <Item Data="1" Name="SHOWMENUMAIN">Main menu</Item> </Event> </OPLogTable>
// An Item maps its Data value to its text (DataTable) and, when named, the upper-case Name to the Data value (NameTable).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace Calleno.OpenCNC
{
    [Flags]
    public enum OPLogKeys : ushort { None = 0, KeyCode = 0xFF, Shift = 0x100, Control = 0x200, Alt = 0x400 }

    public static class OPLogKeysConverter
    {
        public static OPLogKeys ConvertFrom(Keys keyData)
        {
            OPLogKeys k = (OPLogKeys)((int)(keyData & Keys.KeyCode) & 0xFF);
            if ((keyData & Keys.Shift) != 0) k |= OPLogKeys.Shift;
            if ((keyData & Keys.Control) != 0) k |= OPLogKeys.Control;
            if ((keyData & Keys.Alt) != 0) k |= OPLogKeys.Alt;
            return k;
        }

        /// <summary>E.g. "Ctrl+Shift+A".</summary>
        public static string ConvertToString(OPLogKeys key)
        {
            return ((key & OPLogKeys.Control) != 0 ? "Ctrl+" : "") + ((key & OPLogKeys.Shift) != 0 ? "Shift+" : "")
                + ((key & OPLogKeys.Alt) != 0 ? "Alt+" : "") + ((Keys)(key & OPLogKeys.KeyCode)).ToString();
        }

        /// <summary>
        /// Presses the keys of a script on the program's own window (its active form, else its first open form) as key-down
        /// and key-up messages, queued to run after the current action as a key press is: strokes separated by ',', each
        /// stroke's key names joined by '+' (names of System.Windows.Forms.Keys, case and spaces ignored, CTRL/ALT/ESC
        /// allowed), e.g. "PAGE UP" or "CTRL+C"; a stroke's keys go down in order and up in reverse.
        /// </summary>
        public static void ScriptToSendVKCode(string szScript)
        {
            Form form = Form.ActiveForm ?? (Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null);
            if (form == null || !form.IsHandleCreated) return;
            List<Message> msgs = new List<Message>();
            foreach (string stroke in szScript.Split(','))
            {
                List<Keys> keys = new List<Keys>();
                foreach (string part in stroke.Split('+'))
                {
                    string name = part.Replace(" ", "").ToUpperInvariant();
                    Keys k;
                    if (name == "CTRL" || name == "CONTROL") k = Keys.ControlKey;
                    else if (name == "ALT") k = Keys.Menu;
                    else if (name == "SHIFT") k = Keys.ShiftKey;
                    else if (name == "ESC") k = Keys.Escape;
                    else if (name.Length == 0 || !Enum.TryParse(name, true, out k)) continue;
                    keys.Add(k);
                }
                // WM_KEYDOWN for each key, then WM_KEYUP in reverse.
                foreach (Keys k in keys) msgs.Add(Message.Create(form.Handle, 0x100, (IntPtr)(int)k, IntPtr.Zero));
                for (int i = keys.Count - 1; i >= 0; i--) msgs.Add(Message.Create(form.Handle, 0x101, (IntPtr)(int)keys[i], IntPtr.Zero));
            }
            if (msgs.Count > 0)
                form.BeginInvoke(new MethodInvoker(() =>
                {
                    for (int i = 0; i < msgs.Count && !form.IsDisposed; i++) { Message m = msgs[i]; form.WindowTarget.OnMessage(ref m); }
                }));
        }
    }

    /// <summary>How the log shows one event: texts by data value, data values by action name, and a format for other values.</summary>
    public class IDInfo
    {
        public readonly Dictionary<ushort, string> DataTable = new Dictionary<ushort, string>();
        public readonly Dictionary<string, ushort> NameTable = new Dictionary<string, ushort>();
        public string Default;
    }

    public class LogTableReader
    {
        Dictionary<ushort, IDInfo> m_Table;

        /// <summary>The events of the log table, read on first use.</summary>
        public Dictionary<ushort, IDInfo> LogTable
        {
            get
            {
                if (m_Table == null)
                {
                    Dictionary<ushort, IDInfo> t = new Dictionary<ushort, IDInfo>();
                    foreach (string root in ResMap.Roots) Load(t, ResMap.OsPath(root + "\\Common\\OPLogTable.xml"));
                    m_Table = t;
                }
                return m_Table;
            }
        }

        static ushort Num(string s)
        {
            s = s.Trim();
            return s.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? ushort.Parse(s.Substring(2), NumberStyles.HexNumber) : ushort.Parse(s);
        }

        static void Load(Dictionary<ushort, IDInfo> t, string szFile)
        {
            if (!File.Exists(szFile)) return;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(szFile);
            foreach (XmlElement ev in doc.SelectNodes("/OPLogTable/Event"))
            {
                IDInfo info = new IDInfo();
                if (ev.HasAttribute("Default")) info.Default = ev.GetAttribute("Default");
                foreach (XmlElement it in ev.SelectNodes("Item"))
                {
                    ushort data = Num(it.GetAttribute("Data"));
                    info.DataTable[data] = it.InnerText;
                    if (it.HasAttribute("Name")) info.NameTable[it.GetAttribute("Name").ToUpperInvariant()] = data;
                }
                t[Num(ev.GetAttribute("ID"))] = info;
            }
        }
    }
}
