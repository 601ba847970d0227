// Stand-in for the installer's autorun list (MI.OpenInstaller.AutoRunSetting, RunSetting): the programs the system starts
// at boot, kept in AutoRun.xml next to this library: <AutoRun> <Run FileName="..." CommandLine="..."/> </AutoRun>.
// Before anything was written, the list holds the running program, which is what the system started.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

namespace MI.OpenInstaller
{
    public class RunSetting
    {
        public string FileName = "";
        public string CommandLine = "";
    }

    public class AutoRunSetting
    {
        static readonly string m_szFile = Path.Combine(Path.GetDirectoryName(typeof(AutoRunSetting).Assembly.Location) ?? "", "AutoRun.xml");
        readonly List<RunSetting> m_List = new List<RunSetting>();

        public AutoRunSetting()
        {
            if (File.Exists(m_szFile))
                foreach (XElement e in XDocument.Load(m_szFile).Root.Elements("Run"))
                    m_List.Add(new RunSetting { FileName = (string)e.Attribute("FileName") ?? "", CommandLine = (string)e.Attribute("CommandLine") ?? "" });
            else
                m_List.Add(new RunSetting { FileName = (Assembly.GetEntryAssembly() ?? typeof(AutoRunSetting).Assembly).Location });
        }

        public int Count { get { return m_List.Count; } }
        public RunSetting Get(int nIndex) { return nIndex >= 0 && nIndex < m_List.Count ? m_List[nIndex] : null; }
        public void Delete(int nIndex) { m_List.RemoveAt(nIndex); Save(); }
        public void Add(RunSetting run) { m_List.Add(run); Save(); }

        void Save()
        {
            XElement root = new XElement("AutoRun");
            foreach (RunSetting r in m_List) root.Add(new XElement("Run", new XAttribute("FileName", r.FileName ?? ""), new XAttribute("CommandLine", r.CommandLine ?? "")));
            new XDocument(root).Save(m_szFile);
        }
    }
}
