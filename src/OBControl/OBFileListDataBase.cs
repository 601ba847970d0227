using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC.Threading;

namespace Calleno.MMICommon.OBControl
{
    /// <summary>
    /// Folder listing for OBFileListViewBase: RefreshList lists CurPath in a worker thread and
    /// queues one ListViewItem per entry (folders first, ".." below the root), which the view
    /// picks up from ItemsInQueue until isAllFileInQueue. Columns: Name, Size, Date, Comment.
    /// </summary>
    internal class OBFileListDataBase
    {
        public enum EDataType
        {
            Unknow,
            Folder,
            File
        }

        private string m_szRootPath = "\\";
        private string m_szCurPath = "\\";
        private string m_szFilter = "*.*";
        private bool m_bShowSubDir;
        private bool m_bShowComment;
        private volatile bool m_bAllInQueue;
        private int m_nLoadID;
        private List<string> m_SubDirList = new List<string>();
        private List<string> m_FileList = new List<string>();
        private List<ListViewItem> m_ItemsInQueue = new List<ListViewItem>();

        public bool isMultiMarkEnable { get { return false; } }
        public bool isShowComment { get { return m_bShowComment; } set { m_bShowComment = value; } }
        public List<ListViewItem> ItemsInQueue { get { return m_ItemsInQueue; } }
        public bool isAllFileInQueue { get { return m_bAllInQueue; } }
        public int SubDirsListCount { get { return m_SubDirList.Count; } }

        /// <summary>
        /// 根目錄; setting it also moves CurPath there.
        /// </summary>
        public string DefaultRootPath
        {
            get { return m_szRootPath; }
            set { m_szRootPath = value; m_szCurPath = value; }
        }

        public string CurPath
        {
            get { return m_szCurPath; }
            set { m_szCurPath = value; }
        }

        /// <summary>
        /// 目前目錄之檔案名稱 (copy)
        /// </summary>
        public List<string> AllFiles { get { lock (m_ItemsInQueue) return new List<string>(m_FileList); } }

        /// <summary>
        /// 目前目錄之子目錄名稱, without ".."
        /// </summary>
        public List<string> AllDirs
        {
            get
            {
                lock (m_ItemsInQueue) return m_SubDirList.FindAll(delegate(string s) { return s != ".."; });
            }
        }

        public void SetFilter(string szFilter)
        {
            if (szFilter != null) m_szFilter = szFilter;
        }

        public void SetShowSubDir(bool bShowSubDir)
        {
            m_bShowSubDir = bShowSubDir;
        }

        public EDataType GetDataType(int nIndex)
        {
            if (nIndex < 0 || nIndex >= m_SubDirList.Count + m_FileList.Count) return EDataType.Unknow;
            return (nIndex < m_SubDirList.Count) ? EDataType.Folder : EDataType.File;
        }

        public string GetName(int nIndex)
        {
            if (nIndex < 0 || nIndex >= m_SubDirList.Count + m_FileList.Count) return "";
            return (nIndex < m_SubDirList.Count) ? m_SubDirList[nIndex] : m_FileList[nIndex - m_SubDirList.Count];
        }

        /// <summary>
        /// Stops a listing still in progress; what is queued stays.
        /// </summary>
        public void DisableRefresh()
        {
            Interlocked.Increment(ref m_nLoadID);
            m_bAllInQueue = true;
        }

        /// <summary>
        /// Clears the listing and starts listing CurPath again.
        /// </summary>
        public void RefreshList()
        {
            int nID = Interlocked.Increment(ref m_nLoadID);
            lock (m_ItemsInQueue)
            {
                m_SubDirList = new List<string>();
                m_FileList = new List<string>();
                m_ItemsInQueue = new List<ListViewItem>();
                m_bAllInQueue = false;
            }
            string szPath = m_szCurPath;
            MMI_Thread thread = new MMI_Thread(new ThreadStart(delegate { Load(nID, szPath); }));
            thread.IsBackground = true;
            thread.Start();
        }

        private void Load(int nID, string szPath)
        {
            try
            {
                DirectoryInfo di = new DirectoryInfo(szPath);
                if (!di.Exists) return;
                List<string> dirs = new List<string>();
                if (m_bShowSubDir)
                {
                    foreach (DirectoryInfo d in di.GetDirectories()) dirs.Add(d.Name);
                    dirs.Sort(StringComparer.OrdinalIgnoreCase);
                    if (!Disk.File.PathEqu(szPath, m_szRootPath)) dirs.Insert(0, "..");
                }
                foreach (string szDir in dirs)
                {
                    ListViewItem item = new ListViewItem(new string[] { szDir, "", "", "" });
                    item.ImageIndex = 0;
                    if (!Add(nID, szDir, item, true)) return;
                }
                List<FileInfo> files = new List<FileInfo>();
                foreach (string szPattern in m_szFilter.Split(';'))
                {
                    if (szPattern.Trim() == "") continue;
                    foreach (FileInfo fi in di.GetFiles(szPattern.Trim()))
                        if (!files.Exists(delegate(FileInfo f) { return f.Name == fi.Name; })) files.Add(fi);
                }
                files.Sort(delegate(FileInfo x, FileInfo y) { return string.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase); });
                foreach (FileInfo fi in files)
                {
                    ListViewItem item = new ListViewItem(new string[] { fi.Name, fi.Length.ToString(), fi.LastWriteTime.ToString("yyyy/MM/dd HH:mm:ss"), m_bShowComment ? ReadComment(fi.FullName) : "" });
                    item.ImageIndex = 1;
                    if (!Add(nID, fi.Name, item, false)) return;
                }
            }
            catch
            {
            }
            finally
            {
                if (nID == m_nLoadID) m_bAllInQueue = true;
            }
        }

        private bool Add(int nID, string szName, ListViewItem item, bool bDir)
        {
            lock (m_ItemsInQueue)
            {
                if (nID != m_nLoadID) return false;
                if (bDir) m_SubDirList.Add(szName); else m_FileList.Add(szName);
                m_ItemsInQueue.Add(item);
                return true;
            }
        }

        private static string ReadComment(string szFile)
        {
            try
            {
                if (Str.Equ(Disk.File.Ext(szFile), ".zip")) return ZipFunc.GetComment(szFile);
                // Read in the listing thread: a file the program writes meanwhile is shared for writing.
                using (StreamReader sr = new StreamReader(new FileStream(szFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    string szLine = sr.ReadLine();
                    return szLine == null ? "" : szLine;
                }
            }
            catch
            {
                return "";
            }
        }
    }
}
