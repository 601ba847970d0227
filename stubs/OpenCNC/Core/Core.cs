// Stand-in for small pieces of the maker's framework core: CoreAPI/CncSetting (start-up flags), Ver (versions),
// register/event numbers (RID, DEBVAR, ProductLogEvent, PathInterpreterPool, CommonDefinition, WinMsg), FILETIME,
// the event-trigger record types, and helpers (MMIArray, Add, Mul, FileCrc32, MessageProc; ComponentApi in namespace Calleno).
// Ver.Kernel answers <Kernel Version="..."/> of CncSettings.xml when present, else the client's version (installed together).
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Calleno.OpenCNC.Core
{
    public static class CoreAPI
    {
        static bool m_bMMICore;
        /// <summary>Marks this process as the operator interface of the controller. The system start before it runs
        /// the installs queued for it (MI.OpenInstaller.Installer) and starts the controller.</summary>
        public static void SetMMICore() { MI.OpenInstaller.Installer.Run(); Cnc.Start(); m_bMMICore = true; }
    }

    public static class CncSetting
    {
        /// <summary>True while the program is still starting; the program clears it once its UI has started.</summary>
        public static bool StartUp { get; set; } = true;
    }
}

namespace Calleno.OpenCNC
{
    internal static class CoreSettings
    {
        /// <summary>The named child of CncSettings.xml's root (next to this library), or an empty element.</summary>
        internal static XElement Load(string szName)
        {
            foreach (string dir in new[] { Path.GetDirectoryName(typeof(CoreSettings).Assembly.Location), AppDomain.CurrentDomain.BaseDirectory })
            {
                string f = Path.Combine(dir ?? "", "CncSettings.xml");
                if (File.Exists(f)) return XDocument.Load(f).Root.Element(szName) ?? new XElement(szName);
            }
            return new XElement(szName);
        }
    }

    public static class Ver
    {
        /// <summary>The operator program's version (MMICommon.dll, else the start program), as "major.minor.build".</summary>
        public static string Client()
        {
            Assembly a = Array.Find(AppDomain.CurrentDomain.GetAssemblies(), x => x.GetName().Name == "MMICommon") ?? Assembly.GetEntryAssembly() ?? typeof(Ver).Assembly;
            return a.GetName().Version.ToString(3);
        }

        /// <summary>The controller's version.</summary>
        public static string Kernel()
        {
            return (string)CoreSettings.Load("Kernel").Attribute("Version") ?? Client();
        }
    }

    /// <summary>R register numbers.</summary>
    public enum RID { R_CURR_USER_ID = 1020 }
    /// <summary>Debug variable numbers.</summary>
    public enum DEBVAR { NSYSVERNO = 0 }
    /// <summary>Operator-log event numbers of the program's start and end.</summary>
    public enum ProductLogEvent : ushort { PLOG_STARTUP = 0xE001, PLOG_SHUTDOWN = 0xE002 }

    public static class PathInterpreterPool
    {
        public static class Id { public const int NC = 1; }
    }

    public static class CommonDefinition
    {
        public enum FENUSTYLE_MACHINE { MACHINE_MILL = 0, MACHINE_TURN = 1 }
    }

    public static class WinMsg { public const int WM_CLOSE = 0x0010; }

    [StructLayout(LayoutKind.Sequential)]
    public struct FILETIME
    {
        public uint dwLowDateTime;
        public uint dwHighDateTime;
    }

    /// <summary>Records of the controller's event trigger listener.</summary>
    public static class EventTriggerStruct
    {
        public struct RecordType
        {
            public ushort EventID;
            public uint DataType;
            public ushort DataArg;
        }
        public struct DataNode
        {
            public ulong nTimeStamp;
            public long nData;
        }
        public struct DataRecord
        {
            public RecordType tType;
            public DataNode tNode;
        }
    }

    public static class MMIArray
    {
        public static int FindIndex<T>(T[] array, Predicate<T> match) { return Array.FindIndex(array, match); }
        public static int FindIndex<T>(T[] array, int nStart, Predicate<T> match) { return Array.FindIndex(array, nStart, match); }
        public static int FindLastIndex<T>(T[] array, int nStart, Predicate<T> match) { return Array.FindLastIndex(array, nStart, match); }
        public static int FindLastIndex<T>(T[] array, int nStart, int nCount, Predicate<T> match) { return Array.FindLastIndex(array, nStart, nCount, match); }
    }

    public static class Add { public static int Int(int a, int b) { return a + b; } }
    public static class Mul { public static int Int(int a, int b) { return a * b; } }

    public static class FileCrc32
    {
        static readonly uint[] m_Table = MakeTable();
        static uint[] MakeTable()
        {
            uint[] t = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                t[i] = c;
            }
            return t;
        }

        /// <summary>The CRC-32 (IEEE) of the file's bytes.</summary>
        public static uint GetFileCrc32(string szFile)
        {
            uint crc = 0xFFFFFFFF;
            byte[] buf = new byte[65536];
            using (FileStream s = File.OpenRead(ResMap.OsPath(szFile)))
                for (int n; (n = s.Read(buf, 0, buf.Length)) > 0;)
                    for (int i = 0; i < n; i++) crc = m_Table[(crc ^ buf[i]) & 0xFF] ^ (crc >> 8);
            return ~crc;
        }
    }

    public static class MessageProc
    {
        class KeyFilter : IMessageFilter
        {
            public bool PreFilterMessage(ref Message m) { return m.Msg >= 0x0100 && m.Msg <= 0x0109; }
        }

        /// <summary>Drops the key-down/up messages waiting in this thread's queue.</summary>
        public static void ClearKeyDnUpEvent()
        {
            KeyFilter f = new KeyFilter();
            Application.AddMessageFilter(f);
            try { Application.DoEvents(); }
            finally { Application.RemoveMessageFilter(f); }
        }
    }
}

namespace Calleno
{
    /// <summary>In namespace Calleno: src also calls it from files that import no Calleno.OpenCNC namespace.</summary>
    public static class ComponentApi
    {
        /// <summary>Points a simulation view at a program, its mode and its path group.</summary>
        public static void SetSimulationInfo(OpenCNC.Forms.OCSimuView view, OpenCNC.Forms.OCSimuView.EOpMode mode, string szProgram, int nGroupID)
        {
            view.OpMode = mode;
            view.MainProgram = szProgram;
            view.GroupID = nGroupID;
        }

        /// <summary>The code page the components use for text files: this system's default one.</summary>
        public static int GetCodePage() { return System.Text.Encoding.Default.CodePage; }
    }
}
