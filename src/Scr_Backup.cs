using System;
using System.Drawing;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.BackupRestore;
using Calleno.MMICommon.Install_Backup;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Manual backup screen of the enabled list: holds the backup tips (Scr_SimpleTips) and the item
    /// selection (Scr_SelectItem) and hands the actions on to them, as Scr_SysFileMgr does for
    /// Scr_FileI_E. DoBackupFile zips the checked items into the folder picked in the backup dialog.
    /// </summary>
    internal class Scr_Backup : ScreenBase
    {
        private Scr_SimpleTips m_scrSimpleTips = new Scr_SimpleTips();
        private Scr_SelectItem m_scrSelectItem = new Scr_SelectItem();

        public Scr_Backup()
        {
            ScreenName = "Backup";
            m_szHelpFile = ScreenName;
            foreach (ScreenBase scr in new ScreenBase[] { m_scrSimpleTips, m_scrSelectItem })
            {
                scr.DoBrowserAction += new DoBrowserActionEventHandler(RaiseBrowserAction);
                scr.DoChangeFenu += new DoChangeFenuEventHandler(RaiseChangeFenu);
                scr.Visible = false;
                Controls.Add(scr);
            }
            AddAction("DoShowBackupTips", DoShowSubScreen);
            AddAction("DoShowSelectItem", DoShowSubScreen);
            AddAction("DoBackupFile", DoBackupFile);
        }

        protected internal override void ProcessAction(object sender, ActionEventArgs e)
        {
            m_scrSimpleTips.ProcessAction(sender, e);
            m_scrSelectItem.ProcessAction(sender, e);
        }

        protected override void OnResize(EventArgs e)
        {
            foreach (ScreenBase scr in new ScreenBase[] { m_scrSimpleTips, m_scrSelectItem })
            {
                scr.Location = new Point(0, 0);
                scr.Size = new Size(Width, Height);
            }
            base.OnResize(e);
        }

        private void DoShowSubScreen(object sender, ActionEventArgs e)
        {
            RaiseSwitchScreen();
            ProcessAction(sender, e);
        }

        /// <summary>
        /// The whole-system item goes through the system backup (SB); single items are copied by
        /// their backup items and zipped as "&lt;name&gt;_MB_&lt;crc&gt;.zip" with the comment.
        /// </summary>
        private void DoBackupFile(object sender, ActionEventArgs e)
        {
            bool[] bSelect = Scr_SelectItem.GetSelectItemList();
            IBackupAction action;
            string szName = m_scrSelectItem.FileName + (SB.bInternalDisk ? "" : m_scrSelectItem.FileNameExt);
            if (bSelect[(int)Scr_SelectItem.SelectItem.CALLENO_BACKUP])
            {
                action = new CallenoBackupAction();
            }
            else
            {
                BackupItemList list = new BackupItemList();
                IBackupItemMgr mgr = new BackupItemMgr(list.GetBackupItemList());
                string[] szDirs = Scr_SelectItem.GetRestoreItemDirList();
                bool[] bEnable = new bool[list.GetBackupItemList().Count];
                for (int i = 0; i < bEnable.Length; i++)
                    bEnable[i] = Array.Exists(szDirs, d => string.Equals(d, mgr.GetItemName(i), StringComparison.OrdinalIgnoreCase));
                action = new BackupAction(mgr, bEnable, false, true);
            }
            action.SetDestPath(FileDialogBox.SelectedDirPath, szName);
            action.SetZipFileComment(m_scrSelectItem.FileComment);
            action.DoBackUpFile(true);
        }
    }
}
