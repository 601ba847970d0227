/*
 * Builds the manual backup table: one IBackupItem per EBackupItem value. Each item is either a
 * dedicated class or a BackupItem made from a folder name, pairs of CNC path and archive path, and
 * a copy handler. BackupItem only forwards copying to that handler, which is chosen by whether TCP
 * mode is on when the item is created. The AB_ classes describe auto-backup items whose archive
 * paths equal their CNC paths. SysDataDipoleCopy gathers remote file lists through CBridgeAPI and
 * downloads them in one batch, while restore goes to SysDataCopy.
 */
using System.Collections.Generic;
using Calleno.OpenCNC;
using Calleno.OpenCNC.BridgeAPI;
using Calleno.MMICommon.Authority;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.BackupRestore
{
    /// <summary>
    /// 手動備份/還原的項目表, 以 EBackupItem 的值為索引
    /// </summary>
    class BackupItemList
    {
        /// <summary>
        /// The key is the integer value of the EBackupItem member the item was built for.
        /// </summary>
        private Dictionary<int, IBackupItem> m_BackupItemList = new Dictionary<int, IBackupItem>();

        public BackupItemList()
        {
            // Every integer from 0 up to, but not including, Count is cast to EBackupItem; a value
            // with no matching case falls to the default branch.
            for (int i = 0; i < (int)EBackupItem.Count; i++)
            {
                m_BackupItemList.Add(i, CreateItem((EBackupItem)i));
            }
        }

        public Dictionary<int, IBackupItem> GetBackupItemList() { return m_BackupItemList; }

        private static IBackupItem CreateItem(EBackupItem item)
        {
            // Each call gets a fresh list, so no two items share path pairs.
            List<PathPair> PathList = new List<PathPair>();
            switch (item)
            {
                case EBackupItem.Ladder:
                    PathList.Add(new PathPair(Paths.CncDir.Ladder + @"\cnc.lad", @"Ladder\cnc.lad"));
                    foreach (string szLan in new string[] { "Common", "CHT", "CHS" })
                    {
                        // Common maps to the COM suffix: "Common" gives \AlarmPLC_COM.xml and CHT
                        // gives \AlarmPLC_CHT.xml, each stored under Ladder in the archive.
                        string szFile = @"\AlarmPLC_" + ((szLan == "Common") ? "COM" : szLan) + ".xml";
                        PathList.Add(new PathPair(@"DiskC\OCRes\" + szLan + @"\String" + szFile, @"Ladder" + szFile));
                    }
                    return new BackupItem("Ladder", PathList, BackupItem.CommonCopyFunc(PathList));
                case EBackupItem.Parameter: return new Parameter();
                case EBackupItem.ParameterExt: return new ParameterExt();
                case EBackupItem.Macro: return new Macro();
                case EBackupItem.Registry:
                    PathList.Add(new PathPair(Paths.CncDir.User + @"\Registry.dat", @"Registry\Registry.dat"));
                    PathList.Add(new PathPair(Paths.CncDir.User + @"\ToolTable.dat", @"Registry\ToolTable.dat"));
                    return new BackupItem("Registry", PathList, BackupItem.CommonCopyFunc(PathList));
                case EBackupItem.OCRes: return new OCRes();
                case EBackupItem.BootPicture:
                    PathList.Add(new PathPair(@"\DiskC\Bootcepc.bmp", @"BootPicture\Bootcepc.bmp"));
                    return new BackupItem("BootPicture", PathList, BackupItem.BootPicCopyFunc(PathList));
                case EBackupItem.SysData: return new SysData();
                case EBackupItem.MakerInfo: return new MakerInfo();
                case EBackupItem.HistoryAlarm: return new HistoryAlarm();
                case EBackupItem.OPLog: return new OPLog();
                case EBackupItem.DataLog: return new DataLog();
                case EBackupItem.DriverParameter: return new DriverParameter();
                case EBackupItem.SPLCAData: return new SPLCAData();
                case EBackupItem.ECamData: return new ECamData();
                case EBackupItem.RotData: return new RotData();
                case EBackupItem.SriParameter: return new SRIParameter();
                case EBackupItem.AuthoData:
                    PathList.Add(new PathPair(AuthoManager.AuthoXMLPath, @"AuthoData\Autho.xml"));
                    // The handler is fixed when the table is built; switching TCP mode afterwards
                    // does not change it.
                    return new BackupItem("AuthoData", PathList,
                        OcApiTCP.IsTCPMode() ? (IBackupCopy)new AuthoDataDipoleCopy(PathList) : new AuthoDataCopy(PathList));
                default:
                    // IOMap, LogRestore 與 HiddenDevice 沒有本機檔案, 只在 zip 內有同名資料夾時被勾選
                    return new BackupItem(item.ToString(), PathList, BackupItem.CommonCopyFunc(PathList));
            }
        }
    }

    /// <summary>
    /// 一般備份項目: 名稱, 路徑對與拷貝處理器
    /// </summary>
    class BackupItem : IBackupItem
    {
        /// <summary>
        /// The handler does all copying; the path list is kept only so GetPathList can return it.
        /// </summary>
        private IBackupCopy m_CopyFunc;
        private List<PathPair> m_PathList;
        private string m_szDirname;

        public BackupItem(string szDirname, List<PathPair> PathList, IBackupCopy CopyFunc)
        {
            m_szDirname = szDirname;
            m_PathList = PathList;
            m_CopyFunc = CopyFunc;
        }

        /// <summary>
        /// 遠端模式經 TCP 下載, 否則直接拷貝
        /// </summary>
        public static IBackupCopy CommonCopyFunc(List<PathPair> PathList)
        {
            // TCP mode is read once here, when the item is created.
            if (OcApiTCP.IsTCPMode()) return new CommonDipoleCopy(PathList);
            return new CommonCopy(PathList);
        }

        /// <summary>
        /// 開機畫面: 遠端模式經 TCP 送到控制器, 否則在本機更新
        /// </summary>
        public static IBackupCopy BootPicCopyFunc(List<PathPair> PathList)
        {
            if (OcApiTCP.IsTCPMode()) return new BootPicDipoleCopy(PathList);
            return new BootPicCopy(PathList);
        }

        public bool CopyCNCDataTo(string szDesDir) { return m_CopyFunc.CopyCNCDataTo(szDesDir); }
        public void CopyZipDataTo(string szZipDir, string szDesDir) { m_CopyFunc.CopyZipDataTo(szZipDir, szDesDir); }
        public string GetItemName() { return m_szDirname; }
        public List<PathPair> GetPathList() { return m_PathList; }
    }

    #region Auto Backup Items
    /// <summary>
    /// 自動備份的項目, zip 內的路徑與 CNC 上相同
    /// </summary>
    class AB_Ladder : BackupItem
    {
        /// <summary>
        /// Chaining through the private constructor lets one list instance serve as both the item's
        /// path list and the copier's list.
        /// </summary>
        public AB_Ladder() : this(new List<PathPair> { new PathPair(Paths.CncDir.Ladder + @"\cnc.lad", Paths.CncDir.Ladder + @"\cnc.lad") }) { }
        private AB_Ladder(List<PathPair> PathList) : base("Ladder", PathList, new AB_CommonCopy(PathList)) { }
    }

    class AB_Macro : BackupItem
    {
        public AB_Macro() : this(SamePathList(Paths.Res.Maker.Common + @"\String\AlarmMacro_COM.xml",
                                              Paths.Res.Maker.CHT + @"\String\AlarmMacro_CHT.xml",
                                              Paths.Res.Maker.CHS + @"\String\AlarmMacro_CHS.xml")) { }
        private AB_Macro(List<PathPair> PathList) : base("Macro", PathList, new AB_MacroCopy(PathList)) { }

        /// <summary>
        /// Pairs each path with itself, so "X" becomes (X, X) and restore writes back to the same
        /// place.
        /// </summary>
        public static List<PathPair> SamePathList(params string[] szPaths)
        {
            List<PathPair> PathList = new List<PathPair>();
            foreach (string szPath in szPaths) PathList.Add(new PathPair(szPath, szPath));
            return PathList;
        }
    }

    class AB_ParameterExt : BackupItem
    {
        /// <summary>
        /// Reuses SamePathList, so the settings file and every string file keep their CNC paths
        /// inside the archive.
        /// </summary>
        public AB_ParameterExt() : this(AB_Macro.SamePathList(Paths.CncDir.SysRes + @"\PARAMEXT.PXT",
                                              Paths.Res.Maker.Common + @"\String\ParamExt_COM.xml",
                                              Paths.Res.Maker.CHT + @"\String\ParamExt_CHT.xml",
                                              Paths.Res.Maker.CHS + @"\String\ParamExt_CHS.xml",
                                              Paths.Res.Maker.Common + @"\String\ParamExt_Rbit_COM.xml",
                                              Paths.Res.Maker.CHT + @"\String\ParamExt_Rbit_CHT.xml",
                                              Paths.Res.Maker.CHS + @"\String\ParamExt_Rbit_CHS.xml")) { }
        private AB_ParameterExt(List<PathPair> PathList) : base("ParameterExt", PathList, new AB_CommonCopy(PathList)) { }
    }
    #endregion

    /// <summary>
    /// SysData 的遠端版本: 與 SysDataCopy 相同的目錄配置, 檔案經 TCP 下載; 還原時由 SysDataCopy 處理
    /// </summary>
    class SysDataDipoleCopy : IBackupCopy
    {
        private List<PathPair> m_PathList;
        private SysDataCopy m_LocalCopy;

        public SysDataDipoleCopy(List<PathPair> PathList)
        {
            // The backup keeps its own copy of the list, so later changes to the caller's list do
            // not alter what is downloaded.
            m_PathList = new List<PathPair>(PathList);
            // The restore helper is given the caller's list itself.
            m_LocalCopy = new SysDataCopy(PathList);
        }

        public bool CopyCNCDataTo(string szDesDir)
        {
            List<TFileTransferParameter> FileList = new List<TFileTransferParameter>();
            string[] szDirs = { Paths.CncDir.SysData, @"\DiskC\MakerData", @"\DiskC\MachineData", @"\DiskA\MachineData" };
            for (int i = 0; i < szDirs.Length; i++)
            {
                string szAllFile = "";
                // The reply is one string of full remote paths separated by ';'.
                CBridgeAPI.TCPGetAllFileList(szDirs[i], ref szAllFile);
                foreach (string szFile in szAllFile.Split(';'))
                {
                    // Skips empty pieces, such as the one after a trailing ';' or from an empty
                    // reply.
                    if (szFile.Length == 0) continue;
                    // Example: the SysData directory's file "\a.dat" lands in
                    // szDesDir\SysData\SysData\a.dat, while \DiskC\MakerData\x lands in
                    // szDesDir\DiskC\MakerData\x.
                    TFileTransferParameter Param = new TFileTransferParameter();
                    Param.szRemoteFileName = szFile;
                    // 第 0 個目錄放在 SysData\SysData 下, 其餘保留 CNC 上的路徑
                    Param.szLocalFileName = (i == 0 && szFile.StartsWith(szDirs[0]))
                        ? szDesDir + @"\SysData\SysData" + szFile.Substring(szDirs[0].Length) : szDesDir + szFile;
                    FileList.Add(Param);
                }
            }
            foreach (PathPair Pair in m_PathList)
            {
                // Listed pairs whose CNC file does not exist are left out of the batch.
                if (!Disk.File.CncExist(Pair.CNCPath)) continue;
                TFileTransferParameter Param = new TFileTransferParameter();
                Param.szRemoteFileName = Pair.CNCPath;
                Param.szLocalFileName = szDesDir + "\\" + Pair.ZipPath;
                FileList.Add(Param);
            }
            // All files from the four directories and the path pairs go in one download call.
            new DipoleDownload().DownLoadDipoleData(FileList);
            // The result reflects only whether any file was queued.
            return FileList.Count > 0;
        }

        public void CopyZipDataTo(string szZipDir, string szDesDir)
        {
            // Restoring from the archive is the same as in local mode.
            m_LocalCopy.CopyZipDataTo(szZipDir, szDesDir);
        }
    }
}
