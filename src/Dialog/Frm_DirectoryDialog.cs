/*
 * Lets the user pick a directory rather than a file, reusing the base file dialog's controls and
 * event wiring. MyLayout hides the file name box and disables the filter. Tab cycles over five
 * controls instead of six. Device selection, opening a subdirectory and OK each write the chosen
 * path to FileDialogBox.SelectedDirPath. Cancel and Esc go through SelectCancel, which clears
 * FileDialogBox and closes with DialogResult.Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.Dialog
{
    internal class Frm_DirectoryDialog : Frm_FileDialog
    {
        public Frm_DirectoryDialog()
        {
        }

        public override void ControlFocusForward()
        {
            m_nCurrentControl++;
            // Wraps the index over 0..4, skipping TxtFilter, which MyLayout disables; from 4, 5 %
            // 5 = 0 returns focus to the file list.
            m_nCurrentControl %= 4 + 1;
            switch (m_nCurrentControl)
            {
                case 0:
                    FileListBox.SetFocus();
                    break;
                case 1:
                    DeviceListBox.SetFocus();
                    break;
                case 2:
                    TxtLocation.Focus();
                    break;
                case 3:
                    Btn_Ok.Focus();
                    break;
                case 4:
                    Btn_Cancel.Focus();
                    break;
            }
        }

        public override void OBDriverList_OnDriverSelected(object sender, OBControl.OBDriverList.SelectEventArgs e)
        {
            base.OBDriverList_OnDriverSelected(sender, e);
            // Runs after the base handler so the path it set is published. If the base returned
            // early for a missing device, the previous SelectedDirPath is published again.
            FileDialogBox.SelectedDirPath = SelectedDirPath;
        }

        #region SLIM EDITION
        /// <summary>
        /// SetLayout calls this after CommonLayout, so the sizes and button positions here replace
        /// the ones CommonLayout just set.
        /// </summary>
        protected override void MyLayout(string SaveDefualtName)
        {
            FileListBox.Size = new Size (ClientSize.Width - 103, ClientSize.Height - 85);
            Btn_Ok.Location = new Point(495,ClientSize.Height -58);
            Btn_Cancel.Location = new Point(570,ClientSize.Height-58);     

            if (SaveDefualtName.Length != 0)
            {
                // Keeps the text before the last underscore, e.g. "Backup_01" gives "Backup"; a
                // name with no underscore is kept whole. The box is hidden just below, so the text
                // is not shown.
                int separatorIndex = SaveDefualtName.LastIndexOf("_");
                TxtFileName.Text = separatorIndex >= 0 ? SaveDefualtName.Substring(0, separatorIndex) : SaveDefualtName;
            }
            TxtFileName.Visible = false;
            TxtFileName.TabStop = false;
            TxtFilter.Enabled = false;

            LabFileNameTitle.Visible = false;

            DeviceListBox.StartIndex = Machine.Param.ExtDisk_ID;
            DeviceListBox.SetFocus();
            // Index 1 matches DeviceListBox in ControlFocusForward, so the next Tab moves to
            // TxtLocation (index 2).
            m_nCurrentControl = 1;
        }
        #endregion

        /// <summary>
        /// Replaces the base FocusToControl call, whose index map includes the filter box, and
        /// always starts on the device list.
        /// </summary>
        protected override void Frm_FileDialog_Shown(object sender, EventArgs e)
        {
            if (DeviceListBox != null)
            {
                DeviceListBox.SetFocus();
            }
        }

        protected override void FileListBox_CursorChange(object sender, OBControl.OBFileList.SelectEventArgs e)
        {
            if (e.m_SelectItem >= 0)
            {
                // Only subdirectory rows change SelectedFileName; moving onto a file row leaves it
                // as it was.
                if (FileListBox.GetItemType(e.m_SelectItem) == "SubDir")
                {
                    FileDialogBox.SelectedFileName = FileListBox.GetFileName(e.m_SelectItem);
                }
            }

            FileStatus.Text = GetStatusText(e.m_SelectItem);
        }

        protected override void FileListBox_OnFileSelected(object sender, OBControl.OBFileList.SelectEventArgs e)
        {
            // Indexes below SubDirsCount are treated as subdirectory rows. Unlike the base
            // handler, opening a file row never calls ProcessInput, so the dialog stays open.
            if (FileListBox.FileIndex < FileListBox.SubDirsCount)
            {
                FileListBox.Focus();
                SelectedDirPath = FileListBox.InnerDirPath;
                TxtLocation.Text = SelectedDirPath;
            }
            FileDialogBox.SelectedDirPath = SelectedDirPath;
            FileStatus.Text = GetStatusText(e.m_SelectItem);
        }
        protected override void ProcessInput()
        {
            // Publishes only the path; SelectedFileName keeps whatever the last cursor move on a
            // subdirectory set.
            FileDialogBox.SelectedDirPath = SelectedDirPath;
            Deinit();
        }

        protected override void Deinit()
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        protected override void Btn_Cancel_Click(object sender, EventArgs e)
        {
            // Goes straight to SelectCancel without invoking StopScreenSaver, unlike the base
            // handler.
            SelectCancel();
        }

        protected override void Btn_Esc()
        {
            SelectCancel();
        }
    }
}
