/*
 * Adapts the directory dialog for picking a backup disk. The constructor shows disk A in the
 * device list. MyLayout sizes the file list and buttons from the client size, fills and then hides
 * the file-name box, and disables the filter. When restoring, it adds the internal disk before it
 * selects the external disk and focuses the device list.
 */
namespace Calleno.MMICommon.Dialog
{
    class Frm_BackupFileDialog
        : Frm_DirectoryDialog
    {
        /// <summary>
        /// Default Construct過去
        /// </summary>
        public Frm_BackupFileDialog()
        {
            DeviceListBox.DiskAVisible = true;
        }

        protected override void MyLayout(string SaveDefualtName)
        {
            // The file list keeps a fixed margin of 103 by 85 from the client size, and both
            // buttons sit 58 above the bottom edge.
            FileListBox.Size = new System.Drawing.Size(
                ClientSize.Width - 103,
                ClientSize.Height - 85);

            Btn_Ok.Location = new System.Drawing.Point(
                495,
                ClientSize.Height - 58);

            Btn_Cancel.Location = new System.Drawing.Point(
                570,
                ClientSize.Height - 58);

            if (SaveDefualtName.Length != 0 && SaveDefualtName.LastIndexOf("_") >= 0)
            {
                // The name is cut at its last underscore; a name without one is kept whole.
                TxtFileName.Text = SaveDefualtName.Substring(0, SaveDefualtName.LastIndexOf("_"));
            }
            // The trimmed name stays in the hidden box, so it is still there for any code that
            // reads TxtFileName.Text.
            TxtFileName.Visible = false;
            TxtFileName.TabStop = false;
            TxtFilter.Enabled = false;
            LabFileNameTitle.Visible = false;

            if (Install_Backup.SB.Type == Install_Backup.EM_TYPE.EM_Restoring)
            {
                DeviceListBox.AddInternalDiskItem();
            }

            // This runs after the optional internal-disk item is added, so the start index applies
            // to the final item list.
            DeviceListBox.StartIndex = Machine.Param.ExtDisk_ID;
            DeviceListBox.SetFocus();
            m_nCurrentControl = 1;
        }


    }
}
