/*
 * Specializes the shared file dialog for saving. The user picks a directory in the file list and
 * types a name in TxtFileName, and ProcessInput hands that choice back through FileDialogBox.
 * Focus moves through seven controls in a fixed cycle held in m_nCurrentControl, which MyLayout
 * starts at the device list. Confirming a name that already exists asks before overwriting.
 */
using System.IO;
using System.Windows.Forms;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.OBControl;

namespace Calleno.MMICommon.Dialog
{
    internal class Frm_SaveFileDialog : Frm_FileDialog
    {
        public Frm_SaveFileDialog()
        {
        }

        /// <summary>
        /// 轉移 Focused Control 並重新設定 Focus
        /// </summary>
        public override void ControlFocusForward()
        {
            m_nCurrentControl++;
            // Wraps the index so the cycle repeats: from 6 the increment gives 7, and the modulo
            // returns 0, the file list.
            m_nCurrentControl %= 7;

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
                    TxtFilter.Focus();
                    break;
                case 4:
                    Btn_Ok.Focus();
                    break;
                case 5:
                    Btn_Cancel.Focus();
                    break;
                case 6:
                    TxtFileName.Focus();
                    break;
            }
        }

        protected override void MyLayout(string SaveDefualtName)
        {
            // Leaves a fixed margin of 103 by 110 pixels around the file list inside the client
            // area.
            FileListBox.Size = new System.Drawing.Size(ClientSize.Width - 103, ClientSize.Height - 110);

            TxtFileName.Enabled = true;
            TxtFileName.TabStop = true;
            DeviceListBox.StartIndex = Machine.Param.ExtDisk_ID;
            DeviceListBox.SetFocus();
            // Matches the index to the device list just focused, so the next forward step lands on
            // TxtLocation.
            m_nCurrentControl = 1;
        }

        protected override void FileListBox_CursorChange(object sender, OBFileList.SelectEventArgs e)
        {
            FileStatus.Text = GetStatusText(e.m_SelectItem);
        }

        protected override void FileListBox_OnFileSelected(
            object sender, OBFileList.SelectEventArgs e)
        {
            // Indices below SubDirsCount are subdirectory entries, so only picking a directory
            // changes the target path; picking a file updates just the status text.
            if (FileListBox.FileIndex < FileListBox.SubDirsCount)
            {
                FileListBox.Focus();
                SelectedDirPath = FileListBox.InnerDirPath;
                TxtLocation.Text = SelectedDirPath;
            }

            FileStatus.Text = GetStatusText(e.m_SelectItem);
        }

        protected override void ProcessInput()
        {
            SelectedFileName = TxtFileName.Text;
            FileDialogBox.SelectedFileName = SelectedFileName;
            FileDialogBox.SelectedDirPath = SelectedDirPath;
            // A name that does not exist yet needs no confirmation, so Deinit runs at once with
            // the local name cleared, although FileDialogBox already holds the typed name.
            if (!File.Exists(SelectedDirPath + @"\" + SelectedFileName))
            {
                SelectedFileName = "";
                Deinit();
                return;
            }

            string szMessage = SelectedFileName + " " +
                Calleno.OpenCNC.ResMap.Lookup("MMI::Program::OverWrite");
            Frm_MMIMessageBox.InputButton udt_Button =
                Frm_MMIMessageBox.InputButton.YesNo;
            // The second button is the default, so pressing Enter without choosing keeps the
            // existing file.
            DialogResult Result = ShowMessageBox.Show(
                szMessage,
                Calleno.OpenCNC.ResMap.Lookup("MMI::FileMgr::Title"),
                udt_Button,
                Frm_MMIMessageBox.ButtonDefault.Button2);

            if (Result != DialogResult.Yes)
            {
                // Resetting DialogResult to None keeps the form open so the user can enter another
                // name.
                DialogResult = DialogResult.None;
                return;
            }
            // The existing file is removed before Deinit, leaving the path free for the caller.
            File.Delete(SelectedDirPath + @"\" + SelectedFileName);
            Deinit();
        }
    }
}
