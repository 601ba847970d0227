/*
 * Holds the auto-backup state in static members and checks whether the drives have room for a
 * background backup. Both space checks and Create_Flag first call isAllowToWork. So when \DiskC or
 * \DiskA is missing, the checks report enough space and no flag file is written. A space check
 * compares a drive's free bytes with the size BackupItemMgr reports for the enabled items of a
 * named AB_BackupList. Create_Flag leaves a marker file under the drive's AB folder.
 */
using System.IO;

namespace Calleno.MMICommon.BackupRestore
{
    internal class AB_Status
    {
        #region /**************Private Data **********/
        public  static int m_nAutoBackupListenId = -1;      // 用來使RefreshMonitor成功

        // 自動備份目前的狀態
        private static E_AB_STATE m_AB_state = E_AB_STATE.E_AB_END;

        // 中斷備份的旗標
        private static bool m_bAbort = false;

        #endregion

        #region /**************Public  Mehtod **********/

        public static E_AB_STATE CurrentState { get { return m_AB_state; } set { m_AB_state = value; } }

        public static bool isAbort { get { return m_bAbort; } set { m_bAbort = value; } }

        public static bool DiskC_CheckBackupSpace()
        {
            if (!isAllowToWork())
            {
                return true;
            }

            // 檢查背景備份需要的空間
            // NCFile還原時，背景備份需要的DiskC空間
            ulong nSize = Tools.Disk.GetFreeSpace(@"\DiskC");

            // RcFiles    還原時，背景備份需要的DiskC空間
            AB_BackupList _backupList = new AB_BackupList("DiskC");
            IBackupItemMgr item = new BackupItemMgr(_backupList.GetAutoBackupList());
            // The DiskC total adds the needs of two lists, "DiskC" and "DiskC_OCRes". For example,
            // 60 MB plus 50 MB against 100 MB free gives false at the comparison below.
            ulong nNeedSize = item.GetBackupNeedSize(_backupList.GetAutoBackupEnabledList());

            // OCRes      還原時，背景備份需要的DiskC空間
            _backupList = new AB_BackupList("DiskC_OCRes");
            item = new BackupItemMgr(_backupList.GetAutoBackupList());
            nNeedSize += item.GetBackupNeedSize(_backupList.GetAutoBackupEnabledList());

            // Free space equal to the need counts as enough; only strictly less space returns
            // false.
            if (nSize < nNeedSize)
            {
                return false;
            }
            return true;
        }

        public static bool DiskA_CheckBackupSpace()
        {
            if (!isAllowToWork())
            {
                return true;
            }

            // NCFile還原時，背景備份需要的DiskA空間
            ulong nSize = Tools.Disk.GetFreeSpace(@"\DiskA");


            AB_BackupList _backupList = new AB_BackupList("DiskA");
            IBackupItemMgr item = new BackupItemMgr(_backupList.GetAutoBackupList());
            ulong nNeedSize = item.GetBackupNeedSize(_backupList.GetAutoBackupEnabledList());

            if (nSize < nNeedSize)
            {
                return false;
            }

            return true;
        }

        public static void Create_Flag(E_AB_Action AB_Action)
        {
            if (!isAllowToWork())
            {
                return;
            }


            string szABPath;
            string szFullPathName;

            // DiskA and DiskC each use the file name isNeedAutoBackup.txt in their own AB folder.
            // The OCRes action writes a separate file in \DiskC\AB, and any other action writes
            // nothing.
            switch (AB_Action)
            {
                case E_AB_Action.AB_DiskA:
                    szABPath = @"\DiskA\AB\";
                    szFullPathName = @"\DiskA\AB\isNeedAutoBackup.txt";
                    break;
                case E_AB_Action.AB_DiskC:
                    szABPath = @"\DiskC\AB\";
                    szFullPathName = @"\DiskC\AB\isNeedAutoBackup.txt";
                    break;
                case E_AB_Action.AB_DiskC_OCRes:
                    szABPath = @"\DiskC\AB\";
                    szFullPathName = @"\DiskC\AB\isNeedOCResAutoBackup.txt";
                    break;
                default:
                    return;
            }

            // 不是App啟動時第一次執行(是ExecuteAutoBackUp執行導致的 AB_Reset)
            if (File.Exists(szFullPathName) == false)
            {
                Tools.Disk.Dir.CheckAndCreate(szABPath);
                // Close releases the handle at once and leaves an empty marker file. A file that
                // already exists is left as it is.
                File.Create(szFullPathName).Close();
            }
        }

        public static bool isAllowToWork()
        {
            if (!Directory.Exists(@"\DiskC"))
            {
                return false;
            }

            if (!Directory.Exists(@"\DiskA"))
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
