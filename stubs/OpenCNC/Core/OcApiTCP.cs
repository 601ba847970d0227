// Stand-in for the maker's TCP link of PC-client mode (Calleno.OpenCNC.OcApiTCP, DirDownload).
// The link comes up only in InitOcFormLibrary (src calls it when its DipoleSettings.xml asks for a TCP mode) and only when
// CncSettings.xml holds <TcpServer Host="..."/> naming this machine (loopback or one of its own addresses). The controller is
// then this machine: a remote path is a path of the controller here (its \DiskC, its folders from Cnc.LookupCncDirs, while
// Cnc.LookupDirs answers the PC's own tree ClientWork), so transfers and file commands are real local file operations.
// Without the link IsTCPMode stays false, file commands answer false and transfers refuse to start. Install is what the
// controller does with what was sent: UpdateDataModel takes the files staged in \DiskC\ServerTmp\Tmp\<folder> into the
// controller's <folder>, the custom-file methods into the folder they name (a staged subfolder below it); INSTALL,
// ImportConfig and REBOOT take the package sent as \DiskC\ServerTmp\Software.<name> to \DiskC\<name> and queue it for
// the controller's installer at its next start, as an install on the controller itself does.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

namespace Calleno.OpenCNC
{
    public static class OcApiTCP
    {
        public enum TInitialErrorCode { NO_ERROR, UnableToFindOcDevice, TargetCNCFound, UserCancelSearch, SearchTimeout, Delay5sFail }
        public enum TErrorCode
        {
            OK = 0, SUCCESS = 0, Successful = 0,
            NetUnreachable = 10051, ConnectionAborted = 10053, ConnectionReset = 10054, TimeOut = 10060, HostUnreachable = 10065,
            TimeOutDropped = 0x8001,
            /// <summary>The file operation on the controller failed (missing source, no access ...).</summary>
            FileError = 0x8002
        }
        public enum TModifyError
        {
            OK = 0, NO_ERROR = 0, Success = 0, TCP_MODIFY_SUCCESS = 0, WCP_INSTALLDONE = 0,
            Fail = 1, ERR_FAIL = 1,
            Support = 2, ERR_NOT_SUPPORT = 2, TCP_MODIFY_CMD_DONT_SUPPORT = 2,
            TCP_MODIFY_CURRENT_MODIFYING = 3, TCP_MODIFY_INSTALLED = 4
        }
        public enum TModifyMethods { INSTALL, REBOOT, ImportConfig, UpdateDataModel, WCP_DIPOLE_OPT_GNCFILES, WCP_DIPOLE_OPT_NCFILES, WCP_DIPOLE_OPT_USER }

        public delegate void RetryingEventHandler(TErrorCode uErrorNO, string lpFunctionName, ref bool bCancel);
        public delegate void RetriedEventHandler(string lpFunctionName);
        public delegate void ConfirmRetryEventHandler(bool bSuccess);
        public delegate void FileTransferStoppedEventHandler(TErrorCode ErrorNO);
        public delegate void FileTransferUpdateProgress(int nCurrent, int nTotal);

        /// <summary>Raised around retries of a dropped link; the link to this machine does not drop, so they stay silent.</summary>
        public static event RetryingEventHandler TCPRetrying;
        public static event RetriedEventHandler TCPRetried;
        public static event ConfirmRetryEventHandler TCPConfirmRetry;

        /// <summary>How many automatic retries the previous run made (the program passes it on at a restart).</summary>
        public static uint RetriedTime { get; set; }

        static string m_szHost;

        public static TInitialErrorCode InitOcFormLibrary()
        {
            string host = (string)CoreSettings.Load("TcpServer").Attribute("Host");
            m_szHost = host != null && IsThisMachine(host) ? host : null;
            return m_szHost != null ? TInitialErrorCode.NO_ERROR : TInitialErrorCode.UnableToFindOcDevice;
        }

        static bool IsThisMachine(string host)
        {
            try
            {
                if (string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase) || string.Equals(host, Dns.GetHostName(), StringComparison.OrdinalIgnoreCase)) return true;
                IPAddress ip;
                if (!IPAddress.TryParse(host, out ip)) return false;
                if (IPAddress.IsLoopback(ip)) return true;
                foreach (IPAddress a in Dns.GetHostAddresses(Dns.GetHostName())) if (a.Equals(ip)) return true;
            }
            catch (System.Net.Sockets.SocketException) { }
            return false;
        }

        public static bool IsTCPMode() { return m_szHost != null; }
        public static bool IsTCPMode(ref string szInfo)
        {
            if (m_szHost == null) return false;
            szInfo = m_szHost;
            return true;
        }

        public static TModifyError Install(TModifyMethods method)
        {
            if (!IsTCPMode()) return TModifyError.ERR_FAIL;
            if (method == TModifyMethods.INSTALL || method == TModifyMethods.ImportConfig || method == TModifyMethods.REBOOT)
                return Do(() =>
                {
                    string[] sent = Directory.GetFiles(P("\\DiskC\\ServerTmp"), "Software.*").OrderBy(File.GetLastWriteTimeUtc).ToArray();
                    if (sent.Length == 0) throw new FileNotFoundException();
                    foreach (string f in sent)
                    {
                        string pkg = "\\DiskC\\" + Path.GetFileName(f).Substring("Software.".Length);
                        File.Copy(f, P(pkg), true);
                        File.Delete(f);
                        if (!MI.OpenInstaller.Installer.Queue(pkg)) throw new IOException();
                    }
                }) ? TModifyError.OK : TModifyError.ERR_FAIL;
            string root = method == TModifyMethods.WCP_DIPOLE_OPT_GNCFILES ? "GNcFiles" : method == TModifyMethods.WCP_DIPOLE_OPT_NCFILES ? "NcFiles" : method == TModifyMethods.WCP_DIPOLE_OPT_USER ? "RegDir" : null;
            string tmp = P("\\DiskC\\ServerTmp\\Tmp");
            return !Directory.Exists(tmp) || Do(() =>
            {
                foreach (string d in Directory.GetDirectories(tmp))
                {
                    string n = Path.GetFileName(d), dst = Cnc.LookupCncDirs(root ?? n);
                    if (root != null && !string.Equals(n, Path.GetFileName(dst), StringComparison.OrdinalIgnoreCase)) dst = Path.Combine(dst, n);
                    foreach (string f in Directory.GetFiles(d)) { Directory.CreateDirectory(dst); File.Copy(f, Path.Combine(dst, Path.GetFileName(f)), true); File.Delete(f); }
                }
            }) ? TModifyError.OK : TModifyError.ERR_FAIL;
        }

        static string P(string s) { return ResMap.OsPath(s); }
        static bool Do(Action a)
        {
            if (!IsTCPMode()) return false;
            try { a(); return true; }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException) { return false; }
        }

        public static bool TCPFileExists(string szFile) { return IsTCPMode() && File.Exists(P(szFile)); }
        public static bool TCPDirExists(string szDir) { return IsTCPMode() && Directory.Exists(P(szDir)); }
        public static bool TCPFileDelete(string szFile) { return TCPFileExists(szFile) && Do(() => File.Delete(P(szFile))); }
        public static bool TCPFileCopy(string szSrc, string szDst) { return Do(() => File.Copy(P(szSrc), P(szDst), true)); }
        public static bool TCPFileMove(string szSrc, string szDst) { return Do(() => File.Move(P(szSrc), P(szDst))); }
        public static bool TCPFileNew(string szFile) { return !TCPFileExists(szFile) && Do(() => File.Create(P(szFile)).Dispose()); }
        public static bool CreateDirectory(string szDir) { return Do(() => Directory.CreateDirectory(P(szDir))); }

        /// <summary>The files of a folder as one ';'-separated list of full paths in the caller's form.</summary>
        public static bool TCPGetAllFileList(string szDir, ref string szList)
        {
            string list = "";
            string head = szDir.EndsWith("\\") ? szDir : szDir + "\\";
            if (!TCPDirExists(szDir) || !Do(() => { foreach (string f in Directory.GetFiles(P(szDir))) list += (list.Length > 0 ? ";" : "") + head + Path.GetFileName(f); }))
                return false;
            szList = list;
            return true;
        }

        /// <summary>One file copied between this side and the controller on a worker thread, reporting progress and the end.</summary>
        public abstract class FileTransfer
        {
            public event FileTransferUpdateProgress EventUpdate;
            public event FileTransferStoppedEventHandler EventStopped;

            /// <summary>False when there is no link; otherwise the copy runs and EventStopped tells how it ended. Progress
            /// reaches a caller that runs a message loop through that loop, so it comes once the caller waits for the
            /// transfer it asked for (a caller without one hears it from the link's thread, as it hears EventStopped).</summary>
            public bool Start(string szLocalFileName, string szRemoteFileName)
            {
                if (!IsTCPMode()) return false;
                string src = P(Upload ? szLocalFileName : szRemoteFileName), dst = P(Upload ? szRemoteFileName : szLocalFileName);
                SynchronizationContext caller = SynchronizationContext.Current;
                Thread t = new Thread(() => { TErrorCode e = Copy(src, dst, caller); EventStopped?.Invoke(e); });
                t.IsBackground = true;
                t.Start();
                return true;
            }

            protected abstract bool Upload { get; }

            void Report(SynchronizationContext caller, int nCurrent, int nTotal)
            {
                FileTransferUpdateProgress update = EventUpdate;
                if (update == null) return;
                if (caller != null) caller.Post(_ => update(nCurrent, nTotal), null);
                else update(nCurrent, nTotal);
            }

            TErrorCode Copy(string src, string dst, SynchronizationContext caller)
            {
                try
                {
                    string dir = Path.GetDirectoryName(dst);
                    if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                    using (FileStream i = File.OpenRead(src))
                    using (FileStream o = File.Create(dst))
                    {
                        int total = (int)Math.Max(1, (i.Length + 1023) / 1024), n;
                        byte[] buf = new byte[65536];
                        while ((n = i.Read(buf, 0, buf.Length)) > 0)
                        {
                            o.Write(buf, 0, n);
                            Report(caller, (int)Math.Min(total, (o.Position + 1023) / 1024), total);
                        }
                        Report(caller, total, total);
                    }
                    return TErrorCode.OK;
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
                {
                    return TErrorCode.FileError;
                }
            }
        }

        public class FileSend : FileTransfer { protected override bool Upload { get { return true; } } }
        public class FileDownload : FileTransfer { protected override bool Upload { get { return false; } } }
    }

    /// <summary>Stand-in for the maker's folder download: copies a controller folder with its subfolders to a local folder.</summary>
    public class DirDownload
    {
        public bool Start(string szLocalDir, string szRemoteDir)
        {
            if (!OcApiTCP.TCPDirExists(szRemoteDir)) return false;
            try { CopyDir(ResMap.OsPath(szRemoteDir), ResMap.OsPath(szLocalDir)); return true; }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { return false; }
        }

        static void CopyDir(string src, string dst)
        {
            Directory.CreateDirectory(dst);
            foreach (string f in Directory.GetFiles(src)) File.Copy(f, Path.Combine(dst, Path.GetFileName(f)), true);
            foreach (string d in Directory.GetDirectories(src)) CopyDir(d, Path.Combine(dst, Path.GetFileName(d)));
        }
    }
}
