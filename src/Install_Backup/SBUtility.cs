using System;
using System.Collections.Generic;
using System.IO;

using Calleno.MMICommon.BackupRestore;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.Install_Backup
{
    /// <summary>
    /// 系統備份 (SB) 的共用資料: 內部磁碟的備份目錄 (DiskC 的備份放在 DiskA 的目錄, 反之亦然),
    /// 封包設定檔與要備份的檔案清單
    /// </summary>
    static class SBUtility
    {
        public const string Dir_DiskC = @"\DiskC\SB";
        public const string Dir_DiskA = @"\DiskA\SB";
        public const string FileFilter = "SB_*.zip";

        /// <summary>
        /// OpenInstaller 的封包設定檔; 寫在目前目錄, 在 zip 內位於根目錄
        /// </summary>
        public const string PackageXML = "OpenInstallerConfigurationFile.xml";

        public static bool bCanRestoreDiskC { get { return HasPackage(Dir_DiskA); } }
        public static bool bCanRestoreDiskA { get { return HasPackage(Dir_DiskC); } }

        public static void ProcessDiskCFileList(List<PathPair> Files)
        {
            AddFiles(Files, @"\DiskC", Dir_DiskC);
            AddFiles(Files, @"\Windows", Dir_DiskC);
        }

        public static void ProcessDiskAFileList(List<PathPair> Files)
        {
            AddFiles(Files, @"\DiskA", Dir_DiskA);
        }

        /// <summary>
        /// 刪除備份時產生的暫存目錄, 與 SB.LocalBackup 建立它們時的組合方式相同
        /// </summary>
        public static void DeleteTempDirs(string szDir)
        {
            Disk.Dir.CheckAndRemove(Path.Combine(szDir, @"\DriverParam"));
            Disk.Dir.CheckAndRemove(Path.Combine(szDir, @"\SystemInfoTxt"));
        }

        private static bool HasPackage(string szDir)
        {
            return Directory.Exists(szDir) && Directory.GetFiles(szDir, FileFilter).Length > 0;
        }

        /// <summary>
        /// 目錄下的所有檔案, 不含備份目錄與自動備份目錄 (AB); zip 內的路徑為去掉開頭 '\' 的完整路徑
        /// </summary>
        private static void AddFiles(List<PathPair> Files, string szRoot, string szSkipDir)
        {
            List<string> AllFiles = new List<string>();
            Disk.GetAllSubFiles(AllFiles, szRoot);
            foreach (string szFile in AllFiles)
            {
                if (szFile.StartsWith(szSkipDir + "\\", StringComparison.OrdinalIgnoreCase)
                    || szFile.StartsWith(szRoot + @"\AB\", StringComparison.OrdinalIgnoreCase))
                    continue;
                Files.Add(new PathPair(szFile, szFile.TrimStart('\\')));
            }
        }
    }
}
