// Stand-in for the maker's cycle-data store (Calleno.OpenCNC.XMLDB), used beside OCCycleEdit.
// It keeps named cycles in memory and loads/saves them as .cyc files in DatabaseLocation.
// Cycle data (the OCCycleEdit line format): <Cycle Name="C"><Field Name="F" Value="v"/>...</Cycle>;
//   a cycle with no fields is written <Cycle Name="C"/>.
// Schema files: every *.xml in SchemaLocation and the AddSchemaLocation folders (later folders win):
//   <Cycle Name="C"><Field><Name>F</Name><Type>Long|Double|String</Type><Default>v</Default></Field>..</Cycle>
//   (Name/Type/Default also as attributes). newCycleData gives a cycle its schema defaults; putCycleData
//   keeps, for a cycle with a schema, only its fields and only values that fit their Type ("" always fits).
// Data file <DatabaseLocation>\<name>.cyc, in the OCCycleEdit file format with the data in the header:
//   <CycleFile><Header><Cycle .../></Header></CycleFile>. loadCycleData puts the header's cycles
//   (all cycles of the file when it has no header).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;

namespace Calleno.OpenCNC
{
    public static class XMLDB
    {
        class FieldDef { public string Name, Type, Default; }

        // cycle name -> (field name, value) in field order
        static readonly Dictionary<string, List<KeyValuePair<string, string>>> m_Data =
            new Dictionary<string, List<KeyValuePair<string, string>>>(StringComparer.OrdinalIgnoreCase);
        static readonly List<string> m_SchemaDirs = new List<string>();
        static Dictionary<string, List<FieldDef>> m_Schema;
        static string m_szSchemaLocation = "";

        public static string DatabaseLocation { get; set; } = "";

        public static string SchemaLocation
        {
            get { return m_szSchemaLocation; }
            set { m_szSchemaLocation = value ?? ""; m_SchemaDirs.Clear(); m_SchemaDirs.Add(m_szSchemaLocation); m_Schema = null; }
        }

        public static void AddSchemaLocation(string szDir)
        {
            if (string.IsNullOrEmpty(szDir)) return;
            m_SchemaDirs.Add(szDir);
            m_Schema = null;
        }

        static string OsPath(string s) { return Path.DirectorySeparatorChar == '\\' ? s : s.Replace('\\', '/'); }

        static Dictionary<string, List<FieldDef>> Schema()
        {
            if (m_Schema != null) return m_Schema;
            m_Schema = new Dictionary<string, List<FieldDef>>(StringComparer.OrdinalIgnoreCase);
            foreach (string dir in m_SchemaDirs.Select(OsPath).Where(Directory.Exists))
                foreach (string f in Directory.GetFiles(dir, "*.xml").OrderBy(x => x, StringComparer.OrdinalIgnoreCase))
                {
                    var doc = new XmlDocument { XmlResolver = null };
                    try { doc.Load(f); }
                    catch (XmlException) { continue; }
                    catch (IOException) { continue; }
                    foreach (XmlElement c in doc.GetElementsByTagName("Cycle"))
                    {
                        if (c.GetAttribute("Name").Length == 0) continue;
                        m_Schema[c.GetAttribute("Name")] = c.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "Field")
                            .Select(e => new FieldDef { Name = Prop(e, "Name"), Type = Prop(e, "Type"), Default = Prop(e, "Default") })
                            .Where(d => d.Name.Length > 0).ToList();
                    }
                }
            return m_Schema;
        }

        static string Prop(XmlElement e, string szName)
        {
            if (e.HasAttribute(szName)) return e.GetAttribute(szName).Trim();
            XmlElement c = e[szName];
            return c == null ? "" : c.InnerText.Trim();
        }

        static bool Fits(FieldDef d, string szValue)
        {
            if (szValue.Length == 0) return true;
            switch (d.Type.ToLowerInvariant())
            {
                case "long": case "int": case "integer":
                    long l; return long.TryParse(szValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out l);
                case "double": case "real": case "float":
                    double v; return double.TryParse(szValue, NumberStyles.Float, CultureInfo.InvariantCulture, out v);
                default:
                    return true;
            }
        }

        /// <summary>Gives the cycle its schema's default values (no fields when it has no schema).</summary>
        public static void newCycleData(string szCycleName)
        {
            List<FieldDef> defs;
            m_Data[szCycleName] = Schema().TryGetValue(szCycleName, out defs)
                ? defs.Select(d => new KeyValuePair<string, string>(d.Name, Fits(d, d.Default) ? d.Default : "")).ToList()
                : new List<KeyValuePair<string, string>>();
        }

        /// <summary>The cycle's data as XML; an unknown cycle gives &lt;Cycle Name="C"/&gt;.</summary>
        public static string getCycleData(string szCycleName)
        {
            List<KeyValuePair<string, string>> fields;
            string head = "<Cycle Name=\"" + SecurityElement.Escape(szCycleName) + "\"";
            if (!m_Data.TryGetValue(szCycleName, out fields) || fields.Count == 0) return head + "/>";
            var sb = new StringBuilder(head).Append('>');
            foreach (var f in fields)
                sb.Append("<Field Name=\"").Append(SecurityElement.Escape(f.Key)).Append("\" Value=\"").Append(SecurityElement.Escape(f.Value)).Append("\"/>");
            return sb.Append("</Cycle>").ToString();
        }

        /// <summary>Stores the field values of every &lt;Cycle&gt; element in the XML text; other text is skipped.</summary>
        public static void putCycleData(string szXml)
        {
            if (string.IsNullOrEmpty(szXml)) return;
            var set = new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment, IgnoreWhitespace = true, DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            try
            {
                using (XmlReader r = XmlReader.Create(new StringReader(szXml), set))
                {
                    r.MoveToContent();
                    while (!r.EOF)
                    {
                        if (r.NodeType == XmlNodeType.Element && r.Name == "Cycle")
                        {
                            var doc = new XmlDocument();
                            doc.LoadXml(r.ReadOuterXml());
                            PutCycle(doc.DocumentElement);
                        }
                        else r.Read();
                    }
                }
            }
            catch (XmlException) { }
        }

        static void PutCycle(XmlElement c)
        {
            string name = c.GetAttribute("Name");
            if (name.Length == 0) return;
            List<KeyValuePair<string, string>> fields;
            if (!m_Data.TryGetValue(name, out fields)) { newCycleData(name); fields = m_Data[name]; }
            List<FieldDef> defs;
            Schema().TryGetValue(name, out defs);
            foreach (XmlElement f in c.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "Field"))
            {
                string fn = f.GetAttribute("Name"), fv = f.GetAttribute("Value");
                if (fn.Length == 0) continue;
                if (defs != null)
                {
                    FieldDef d = defs.FirstOrDefault(x => x.Name == fn);
                    if (d == null || !Fits(d, fv)) continue;
                }
                int i = fields.FindIndex(x => x.Key == fn);
                if (i >= 0) fields[i] = new KeyValuePair<string, string>(fn, fv);
                else fields.Add(new KeyValuePair<string, string>(fn, fv));
            }
        }

        static string DataFile(string szFileName)
        {
            string dir = OsPath(DatabaseLocation ?? "");
            string file = szFileName + ".cyc";
            if (Directory.Exists(dir))
            {
                string found = Directory.GetFiles(dir, "*.cyc").FirstOrDefault(f => string.Equals(Path.GetFileName(f), file, StringComparison.OrdinalIgnoreCase));
                if (found != null) return found;
            }
            return Path.Combine(dir, file);
        }

        /// <summary>Writes the cycle's data to &lt;DatabaseLocation&gt;\&lt;name&gt;.cyc; false when it cannot be written.</summary>
        public static bool saveCycleData(string szFileName, string szCycleName)
        {
            if (string.IsNullOrEmpty(szFileName)) return false;
            try
            {
                File.WriteAllText(DataFile(szFileName), "<CycleFile>\r\n<Header>" + getCycleData(szCycleName) + "</Header>\r\n</CycleFile>\r\n", Encoding.UTF8);
                return true;
            }
            catch (IOException) { return false; }
            catch (UnauthorizedAccessException) { return false; }
        }

        /// <summary>Puts the cycles of &lt;DatabaseLocation&gt;\&lt;name&gt;.cyc; false when the file is missing or unreadable.</summary>
        public static bool loadCycleData(string szFileName)
        {
            if (string.IsNullOrEmpty(szFileName)) return false;
            var doc = new XmlDocument { XmlResolver = null };
            try { doc.Load(DataFile(szFileName)); }
            catch (XmlException) { return false; }
            catch (IOException) { return false; }
            catch (UnauthorizedAccessException) { return false; }
            XmlElement header = doc.DocumentElement["Header"];
            XmlNodeList cycles = (header ?? doc.DocumentElement).GetElementsByTagName("Cycle");
            if (header == null && doc.DocumentElement.Name == "Cycle") PutCycle(doc.DocumentElement);
            foreach (XmlElement c in cycles.OfType<XmlElement>().ToList()) PutCycle(c);
            return true;
        }
    }
}
