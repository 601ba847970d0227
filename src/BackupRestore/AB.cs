/*
 * Runs an automatic backup on a background thread, one stage per marker file. The single instance
 * comes from Action, and its constructor builds the thread and three parallel tables of
 * destination folder, archive name and item list, indexed by E_AB_Action. Start sets the state and
 * launches DoAutoBackup. DoAutoBackup checks AB_Status before each stage, archives the item list
 * for every marker file it finds and then deletes that marker. CallenoBackupAction stores a
 * destination and comment, checks readiness and calls a local backup, reporting each outcome in a
 * message box.
 */
using System;
using System.IO;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.BackupRestore
{
    /// <summary>
    /// Auto Backup
    /// </summary>
    internal class AB
    {
        /// <summary>
        /// A stage runs only while its marker file exists. The OCRes marker sits on DiskC, but its
        /// archive is written to \DiskA\AB.
        /// </summary>
        private const String DISKC_FLAG = "\\DiskC\\AB\\isNeedAutoBackup.txt";
        private const String DISKA_FLAG = "\\DiskA\\AB\\isNeedAutoBackup.txt";
        private const String OCRES_FLAG = "\\DiskC\\AB\\isNeedOCResAutoBackup.txt";

        /// <summary>
        /// Built on the first read of Action, which also creates the worker thread and fills the
        /// per-action tables.
        /// </summary>
        private static AB m_AutoBackup = null;

        /// <summary>
        /// Parallel tables indexed by (int)E_AB_Action and filled in InitABComponent; their length
        /// of three has to cover every action value used as an index.
        /// </summary>
        String[] m_szFlagPath = new String[3];
        String[] m_szDestDirPath = new String[3];
        String[] m_szFileName = new String[3];
        AB_BackupList[] m_BackupList = new AB_BackupList[3];

        private Calleno.OpenCNC.Threading.MMI_Thread m_AB_Thread;

        public static AB Action
        {
            get
            {
                if (m_AutoBackup == null)
                    m_AutoBackup = new AB();
                return m_AutoBackup;
            }
        }

        private AB()
        {
            // Start launches this thread, not the constructor. As a background thread it does not
            // keep the process alive.
            m_AB_Thread = new Calleno.OpenCNC.Threading.MMI_Thread(DoAutoBackup);
            m_AB_Thread.IsBackground = true;
            m_AB_Thread.Priority = OpenCNC.Threading.MMI_ThreadPriority.BelowNormal;
            InitABComponent();
        }

        private void InitABComponent()
        {
            // The prefix is SerialNo, an underscore and the date as yyyyMMdd, with month and day
            // padded to two digits, so month 3 becomes "03". The prefix is computed once, so every
            // archive made by this instance carries the construction day's date.
            DateTime dtNow = DateTime.Now;
            String FilleNamePrefix = Calleno.OpenCNC.Cnc.OptionProtect.SerialNo + 
                                     "_" + String.Format("{0:0000}", dtNow.Year) +
                                     String.Format("{0:00}", dtNow.Month) +
                                     String.Format("{0:00}", dtNow.Day);

            // The DiskC action stores its archive in \DiskC\AB but takes its list from an
            // AB_BackupList built with "DiskA". The DiskA action mirrors this, and both use the
            // same file name in different folders.
            m_szDestDirPath[(int)E_AB_Action.AB_DiskC] = "\\DiskC\\AB";
            m_szFileName[(int)E_AB_Action.AB_DiskC] = FilleNamePrefix + "_AB_CRC.zip";
            m_BackupList[(int)E_AB_Action.AB_DiskC] = new AB_BackupList("DiskA");

            m_szDestDirPath[(int)E_AB_Action.AB_DiskA] = "\\DiskA\\AB";
            m_szFileName[(int)E_AB_Action.AB_DiskA] = FilleNamePrefix + "_AB_CRC.zip";
            m_BackupList[(int)E_AB_Action.AB_DiskA] = new AB_BackupList("DiskC");

            // This archive shares \DiskA\AB with the DiskA archive. Its "_AB_OCRes_" suffix lets
            // the deletion patterns in Disk_AutoBackup keep the two apart.
            m_szDestDirPath[(int)E_AB_Action.AB_DiskC_OCRes] = "\\DiskA\\AB";
            m_szFileName[(int)E_AB_Action.AB_DiskC_OCRes] = FilleNamePrefix + "_AB_OCRes_CRC.zip";
            m_BackupList[(int)E_AB_Action.AB_DiskC_OCRes] = new AB_BackupList("DiskC_OCRes");
        }

        public void Start()
        {
            AB_Status.CurrentState = E_AB_STATE.E_AB_START;
            m_AB_Thread.Start();
        }

        private bool isChangeState(E_AB_STATE NextState)
        {
            // On an abort request the state becomes END, and the false return stops DoAutoBackup
            // before the next stage.
            if (AB_Status.isAbort)
            {
                AB_Status.CurrentState = E_AB_STATE.E_AB_END;
                return false;
            }

            AB_Status.CurrentState = NextState;

            return true;
        }

        private void DoAutoBackup()
        {
            // When work is not allowed, the run ends before any folder is created or any marker is
            // read.
            if (!AB_Status.isAllowToWork())
            {
                AB_Status.CurrentState = E_AB_STATE.E_AB_END;
                return;
            }

            Tools.Disk.Dir.CheckAndCreate("\\DiskC\\AB\\");
            Tools.Disk.Dir.CheckAndCreate("\\DiskA\\AB\\");

            // Stages run in the order DiskA, DiskC, OCRes, with an abort check before each one. A
            // marker is removed once Disk_AutoBackup returns, so markers of stages skipped by an
            // abort stay for a later run.
            if (!isChangeState(E_AB_STATE.E_AB_BACKUP_DISKA))
                return;
            if (File.Exists(DISKA_FLAG))
            {
                Disk_AutoBackup(E_AB_Action.AB_DiskA);
                Tools.Disk.File.CheckAndRemove(DISKA_FLAG);
            }

            if (!isChangeState(E_AB_STATE.E_AB_BACKUP_DISKC))
                return;
            if (File.Exists(DISKC_FLAG))
            {
                Disk_AutoBackup(E_AB_Action.AB_DiskC);
                Tools.Disk.File.CheckAndRemove(DISKC_FLAG);
            }

            if (!isChangeState(E_AB_STATE.E_AB_BACKUP_OCRES))
                return;
            if (File.Exists(OCRES_FLAG))
            {
                Disk_AutoBackup(E_AB_Action.AB_DiskC_OCRes);
                Tools.Disk.File.CheckAndRemove(OCRES_FLAG);
            }

            AB_Status.CurrentState = E_AB_STATE.E_AB_END;
        }

        private void Disk_AutoBackup(E_AB_Action ABNumber)
        {
            String szStringMessage;
            DateTime dtMessage = DateTime.Now;
            // The "u" format writes a yyyy-MM-dd HH:mm:ssZ stamp but does not convert the local
            // DateTime.Now to UTC.
            szStringMessage = "AutoBackup at: " + dtMessage.ToString("u");

            AB_BackupList BackupList = m_BackupList[(int)ABNumber];
            String szDestPath = m_szDestDirPath[(int)ABNumber];
            String szFileName = m_szFileName[(int)ABNumber];

            switch (ABNumber)
            {
                case E_AB_Action.AB_DiskC:
                    // Earlier archives in \DiskC\AB are deleted before the new one is written,
                    // except names that contain "_OCRes_".
                    Tools.Disk.File.DeletePattern(szDestPath, "*_AB_*.zip", "_OCRes_");
                    break;
                case E_AB_Action.AB_DiskA:
                    // On DiskA this pattern also matches "_AB_OCRes_" archives, so files whose
                    // names contain "_OCRes_" are excluded from deletion.
                    Tools.Disk.File.DeletePattern(szDestPath, "*_AB_*.zip", "_OCRes_");
                    break;
                case E_AB_Action.AB_DiskC_OCRes:
                    // Only OCRes archives are deleted here, so the DiskA action's archives in the
                    // same folder survive.
                    Tools.Disk.File.DeletePattern(szDestPath, "*_AB_OCRes_*.zip");
                    break;
                default:                    
                    return;                    
            }

            // The enabled flags choose which list entries are archived. Destination and comment
            // are set before DoBackUpFile runs.
            IBackupItemMgr BackupItemMgr = new BackupItemMgr(BackupList.GetAutoBackupList());
            bool[] bSelectBackupList = BackupList.GetAutoBackupEnabledList();
            IBackupAction BackupAction = new BackupAction(BackupItemMgr, bSelectBackupList, true, false);
            BackupAction.SetDestPath(szDestPath, szFileName);
            BackupAction.SetZipFileComment(szStringMessage);
            BackupAction.DoBackUpFile(false);
        }
    }

    //***********************************************************************************
    //***********************************************************************************

    internal class CallenoBackupAction : IBackupAction
    {
        /// <summary>
        /// These fields are filled by SetDestPath and SetZipFileComment, and both setters must run
        /// before DoBackUpFile reads them.
        /// </summary>
        private String m_szDestDirPath;
        private String m_szFileName;
        private String m_szFileComment;

        /// <summary>
        /// Constructor
        /// </summary>
        public CallenoBackupAction()
        {
        }

        /// <summary>
        /// 設置備份路徑
        /// </summary>
        /// <param name="szDestDirPath"></param>
        /// <param name="szFileName"></param>
        public void SetDestPath(String szDestDirPath, String szFileName)
        {
            this.m_szDestDirPath = szDestDirPath;
            this.m_szFileName = szFileName;
        }

        /// <summary>
        /// 設置Zip檔的註解
        /// </summary>
        /// <param name="szFileComment"></param>
        public void SetZipFileComment(String szFileComment)
        {
            this.m_szFileComment = szFileComment;
        }

        /// <summary>
        /// 開始備份
        /// </summary>
        public void DoBackUpFile(bool bCheckMachineStatus)
        {
            // An empty szMsg means no problem. isReadyForBackUp and LocalBackup report a failure
            // by writing text into it, which is shown before returning.
            String szMsg = "";
            isReadyForBackUp(bCheckMachineStatus, ref szMsg);
            if (szMsg.Length != 0)
            {
                ShowMessageBox.Show(szMsg);
                return;
            }

            Install_Backup.SB.LocalBackup(m_szFileName, m_szDestDirPath, m_szFileComment, ref szMsg);
            if (szMsg.Length != 0)
            {
                ShowMessageBox.Show(szMsg);
                return;
            }

            Tools.Disk.WaitFileWriteBackDisk();
            ShowMessageBox.Show(ResMap.Lookup("MMI::Backup::MsgTitle") + ResMap.Lookup("MMI::Setup::BackupSuccess"), ResMap.Lookup("MMI::Backup::MsgTitle"));
        }

        private void isReadyForBackUp(bool bCheckMachineStatus, ref String szMsg)
        {
            // The busy check runs only when the caller asks for it. A busy machine stops the
            // backup before the destination is checked.
            if (bCheckMachineStatus && Machine.Status.isBusy)
            {
                szMsg = ResMap.Lookup("MMI::Setup::Backup::CNCStateCheck") + ResMap.Lookup("MMI::Setup::Frm_PSetup");
                return;
            }

            // If SetDestPath was never called the path is null, Directory.Exists returns false,
            // and the message is only the looked-up text.
            if (!Directory.Exists(m_szDestDirPath))
            {
                szMsg = m_szDestDirPath + ResMap.Lookup("MMI::DiskNotReady");
            }
        }
    }
}
