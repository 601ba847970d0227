// Stand-in for the device's installer program (\DiskC\Shared\dotnet\OpenInstaller.exe), which the system runs at the next
// start when the launch list names it as `OpenInstaller.exe "package.zip" <program>` (HKLM\Init LaunchNN on CE 6 and
// later, else the autorun list of AutoRunSetting; Queue() puts a package sent over the PC-client link there). Run() is
// that start: it installs each queued package, puts the program back in its launch entry and, when a package went in,
// reloads the controller's parameter, registry and tool files. The
// program's start (CoreAPI.SetMMICore, its first call) runs it, as the system runs the installer before the program.
// Install() unpacks a package as its OpenInstallerConfigurationFile.xml says: each <Install><Directory source=".."
// destination=".." recursive=".."/> puts the files below the package folder source into destination. The controller's
// folders lie on those disks (\DiskC\OpenCNC), so a file whose name is a path in that tree goes back there. Registry
// entries (WindowsRegistry) are not applied.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Calleno.OpenCNC;

namespace MI.OpenInstaller
{
    public static class Installer
    {
        const string EXE = @"\DiskC\Shared\dotnet\OpenInstaller.exe";

        /// <summary>The next start: installs the queued packages; answers how many were installed.</summary>
        public static int Run()
        {
            List<string> queued = new List<string>();
            string szRest;
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Init", true))
                if (key != null)
                    foreach (string szName in key.GetValueNames().Where(s => s.StartsWith("Launch")))
                    {
                        string szCmd = key.GetValue(szName).ToString();
                        if (!szCmd.StartsWith(EXE, StringComparison.OrdinalIgnoreCase)) continue;
                        queued.Add(Queued(szCmd.Substring(EXE.Length), out szRest));
                        key.SetValue(szName, szRest);
                    }
            AutoRunSetting list = new AutoRunSetting();
            for (int i = list.Count - 1; i >= 0; i--)
                if (string.Equals(list.Get(i).FileName, EXE, StringComparison.OrdinalIgnoreCase))
                {
                    queued.Add(Queued(list.Get(i).CommandLine, out szRest));
                    list.Delete(i);
                    list.Add(new RunSetting { FileName = szRest });
                }
            if (queued.Count == 0) return 0;
            Cnc.CncParam param = Cnc.Param;   // the controller is up before its files change
            CncFile.SaveAll();
            int nDone = queued.Count(Install);
            if (nDone > 0) { param.Reload(); CncFile.ReadAll(); }   // and reads its parameter, registry and tool files again
            return nDone;
        }

        /// <summary>Queues a package for the next start in the launch list: the last LaunchNN of HKLM\Init runs the installer
        /// with it before its program (a package queued there before gives way); false without a launch entry.</summary>
        internal static bool Queue(string szPackage)
        {
            int n;
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Init", true))
            {
                string szLast = key == null ? null : key.GetValueNames().Where(s => s.StartsWith("Launch") && int.TryParse(s.Substring(6), out n)).OrderBy(s => int.Parse(s.Substring(6))).LastOrDefault();
                if (szLast == null) return false;
                string szRest = key.GetValue(szLast).ToString();
                if (szRest.StartsWith(EXE, StringComparison.OrdinalIgnoreCase)) Queued(szRest.Substring(EXE.Length), out szRest);
                key.SetValue(szLast, EXE + " \"" + szPackage + "\" " + szRest);
                return true;
            }
        }

        /// <summary>The quoted package of a command line; szRest gets what follows it (the program).</summary>
        static string Queued(string szArgs, out string szRest)
        {
            string[] a = szArgs.Split(new[] { '"' }, 3);
            szRest = a.Length == 3 ? a[2].Trim() : "";
            return a.Length == 3 ? a[1] : "";
        }

        static string OsPath(string s) { return Path.DirectorySeparatorChar == '\\' ? s : s.Replace('\\', '/'); }
        static string Name(string s) { return s.Replace('\\', '/').TrimStart('/'); }

        /// <summary>Unpacks the package into the folders its configuration names; false when it can't be read.</summary>
        public static bool Install(string szPackage)
        {
            Dictionary<string, byte[]> files;
            try { files = Entries(OsPath(szPackage)).ToDictionary(e => Name(e.Key), e => e.Value); }
            catch (Exception) { return false; }
            byte[] cfg;
            if (!files.TryGetValue("OpenInstallerConfigurationFile.xml", out cfg)) return false;
            XElement[] dirs = XDocument.Parse(Encoding.UTF8.GetString(cfg).TrimStart('\uFEFF')).Descendants("Directory").ToArray();
            string szWork = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(Cnc).Assembly.Location), OsPath(CncStore.Str("Dirs", "Work", "work"))));
            foreach (KeyValuePair<string, byte[]> f in files)
            {
                string szTarget = null;
                foreach (XElement d in dirs)
                {
                    string szSrc = Name((string)d.Attribute("source") ?? "").TrimEnd('/') + "/";
                    if (szSrc.Length == 1 || !f.Key.StartsWith(szSrc, StringComparison.OrdinalIgnoreCase)) continue;
                    string szSub = f.Key.Substring(szSrc.Length);
                    if (szSub.Contains('/') && !string.Equals((string)d.Attribute("recursive"), "True", StringComparison.OrdinalIgnoreCase)) continue;
                    szTarget = OsPath((string)d.Attribute("destination") + "\\" + szSub);
                }
                if (szTarget == null && Path.GetFullPath("/" + f.Key).StartsWith(szWork + Path.DirectorySeparatorChar)) szTarget = "/" + f.Key;
                // The controller's use-time record is its own: no package puts an older one back.
                if (szTarget == null || f.Key.EndsWith("/") || string.Equals(Path.GetFullPath(szTarget), Path.GetFullPath(Cnc.UseTime.DatFile), StringComparison.OrdinalIgnoreCase)) continue;
                // The device's disk ignores case: a file of that name spelt otherwise is the one replaced.
                try { Directory.CreateDirectory(Path.GetDirectoryName(szTarget)); File.WriteAllBytes(Directory.GetFiles(Path.GetDirectoryName(szTarget)).FirstOrDefault(x => string.Equals(Path.GetFileName(x), Path.GetFileName(szTarget), StringComparison.OrdinalIgnoreCase)) ?? szTarget, f.Value); }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) { return false; }
            }
            return true;
        }

        /// <summary>The entries of a zip file by name.</summary>
        static IEnumerable<KeyValuePair<string, byte[]>> Entries(string szZip)
        {
            using (ZipArchive z = new ZipArchive(File.OpenRead(szZip)))
                foreach (ZipArchiveEntry e in z.Entries)
                    using (Stream s = e.Open())
                    using (MemoryStream o = new MemoryStream())
                    {
                        s.CopyTo(o);
                        yield return new KeyValuePair<string, byte[]>(e.FullName, o.ToArray());
                    }
        }
    }
}
