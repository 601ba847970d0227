/*
 * Adapts the file dialog for choosing a restore archive. The file-name box is hidden, and an
 * OCBrowser page loaded from RestoreScreen.xml is shown below a shortened file list. Moving the
 * cursor onto a file copies its name into the hidden TxtFileName and fills the page's labels with
 * the archive comment, read through ZipFunc. ProcessInput passes that name and SelectedDirPath to
 * FileDialogBox before the base dialog handles the input.
 */
using System;
using System.Windows.Forms;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.OBControl;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.Dialog
{
    internal class Frm_RestoreFileDialog : Frm_FileDialog
    {
        /// <summary>
        /// Holds the comment, name and status labels. It is created hidden in InitializeComponent
        /// and made visible in MyLayout.
        /// </summary>
        OCBrowser m_ocbRestore = new OCBrowser();

        public Frm_RestoreFileDialog()
        {
            InitializeComponent();
        }

        public override void ControlFocusForward()
        {
            m_ocbRestore.ComponentProperty["Lab_RestoreMsgValue.Caption"] = ResMap.Lookup("MMI::Setup::SelectRestoreFile");
            base.ControlFocusForward();
        }

        protected override void MyLayout(string SaveDefualtName)
        {
            m_ocbRestore.Visible = true;
            // TxtFileName is hidden but still holds the chosen name: FileListBox_CursorChange
            // writes it, and ProcessInput reads it.
            LabFileNameTitle.Visible = false;
            TxtFileName.Visible = false;
            m_ocbRestore.LoadPage(Paths.Res.RePath("\\Common\\AppData\\RestoreScreen.xml"), true);

            // The list is shortened so that the browser page, placed 150 px above the bottom edge,
            // fits below it.
            FileListBox.Size = new System.Drawing.Size(ClientSize.Width - 103, ClientSize.Height - 170);

            DeviceListBox.StartIndex = Machine.Param.ExtDisk_ID;
            DeviceListBox.SetFocus();
            m_nCurrentControl = 1;
        }

        protected override void Frm_FileDialog_Shown(object sender, EventArgs e)
        {
            if (DeviceListBox != null)
            {
                DeviceListBox.SetFocus();
            }
        }

        protected override void FileListBox_CursorChange(object sender, OBFileList.SelectEventArgs e)
        {
            // A negative index means nothing is selected. The labels are then left as they are,
            // but the status text is still refreshed.
            if (e.m_SelectItem >= 0)
            {
                if (FileListBox.GetItemType(e.m_SelectItem) == "File")
                {
                    m_ocbRestore.Update();
                    TxtFileName.Text = FileListBox.GetFileName(e.m_SelectItem);
                    m_ocbRestore.ComponentProperty["Lab_RestoreMsgValue.Caption"] = ResMap.Lookup("MMI::Setup::ReadRestoreInfo");
                    ReadRestoreInfo(TxtFileName.Text);
                }
                else
                {
                    // For a folder, the labels are cleared and the prompt to select a file is
                    // shown again.
                    m_ocbRestore.ComponentProperty["Lab_FileCommentValue.Caption"] = "";
                    m_ocbRestore.ComponentProperty["Lab_RestoreNameValue.Caption"] = "";
                    m_ocbRestore.ComponentProperty["Lab_RestoreMsgValue.Caption"] = ResMap.Lookup("MMI::Setup::SelectRestoreFile");
                }
            }
            FileStatus.Text = GetStatusText(e.m_SelectItem);
        }

        protected override void ProcessInput()
        {
            SelectedFileName = TxtFileName.Text;
            if (string.IsNullOrEmpty(SelectedFileName))
            {
                // An empty name returns at once, so base.ProcessInput is not called.
                return;
            }

            // FileDialogBox gets the name before the existence check, so it keeps the name even
            // when SelectedFileName is blanked below.
            FileDialogBox.SelectedFileName = SelectedFileName;
            FileDialogBox.SelectedDirPath = SelectedDirPath;

            string szSelectedFilePath = SelectedDirPath + "\\" + SelectedFileName;
            if (!System.IO.File.Exists(szSelectedFilePath))
            {
                SelectedFileName = "";
            }
            base.ProcessInput();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();

            this.m_ocbRestore.Location = new System.Drawing.Point(100, this.ClientSize.Height - 150);
            this.m_ocbRestore.Size = new System.Drawing.Size(500, 110);
            this.m_ocbRestore.TabIndex = 3;
            this.m_ocbRestore.TabStop = false;
            this.m_ocbRestore.Text = "OCB_Restore";
            this.m_ocbRestore.Visible = false;
            this.m_ocbRestore.XmlDefaultSize = this.m_ocbRestore.Size;

            this.Controls.Add(this.m_ocbRestore);

            this.ResumeLayout(false);
        }

        private void ReadRestoreInfo(string szFilename)
        {
            string szFilepath = SelectedDirPath + "\\" + szFilename;
            string szFileComment = ZipFunc.GetComment(szFilepath);
            // Only the text before the first '#' is shown; for example, the comment "abc#def" is
            // displayed as "abc".
            int i = szFileComment.IndexOf("#");
            if (i > -1)
            {
                szFileComment = szFileComment.Substring(0, i);
            }
            m_ocbRestore.ComponentProperty["Lab_FileCommentValue.Caption"] = szFileComment;
            m_ocbRestore.ComponentProperty["Lab_RestoreNameValue.Caption"] = szFilename;

            m_ocbRestore.ComponentProperty["Lab_RestoreMsgValue.Caption"] = ResMap.Lookup("MMI::Setup::RestoreFileFound");
        }
    }
}
