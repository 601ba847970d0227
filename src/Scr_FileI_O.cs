using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Xml;
using Calleno.MMICommon.OBControl;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    internal class Scr_FileI_O : ScreenBase
    {
        private enum ScrFileFocusLoc
        {
            FileSrc,
            FileDes,
            FileDevice,
        }

        private OBFileList m_FileSrc;
        private OBFileList m_FileDes;

        // dipole version
        private OBDipoleFileList m_DipoleFileSrc;
        private OBDipoleFileList m_DipoleFileDes;
        
        private OBDriverList m_FileDevice;
        private OCBrowser m_ocbBackgnd;
        private ScrFileFocusLoc m_preFocusLoc;

        private ulong m_nDiskFreeSpace;
        private string m_szSrcPath;
        private string m_szDesPath;
        private bool m_isExport;

        string m_szDefaultExt = "";

        Frm_TCPFileTransfer.TStoppedPara m_downloadStoppedParam = new Frm_TCPFileTransfer.TStoppedPara();
        Frm_TCPFileTransfer.TStoppedPara m_uploadStoppedParam = new Frm_TCPFileTransfer.TStoppedPara();

        public Scr_FileI_O()
        {
            CreateScreen();
        }

        /// <summary>
        /// Device detection runs only while the screen is shown. On_Show turns it back on.
        /// </summary>
        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            m_FileDevice.DetectRuntimeEnabled = false;
        }

        protected internal override void SetChildFocus()
        {
            switch (m_preFocusLoc)
            {
                case ScrFileFocusLoc.FileSrc:
                    m_FileSrc.SetFocus();
                    break;
                case ScrFileFocusLoc.FileDes:
                    m_FileDes.SetFocus();
                    break;
                case ScrFileFocusLoc.FileDevice:
                    m_FileDevice.SetFocus();
                    break;
                default:
                    m_FileSrc.SetFocus();
                    RecordFocusLoc(ScrFileFocusLoc.FileSrc);
                    break;
            }
        }

        protected internal override void ProcessAction(object sender, ActionEventArgs e)
        {
            try
            {
                // switch action
                switch (e.Action.ToUpper())
                {
                    // copy file
                    case "DOI_E_COPYFILE":
                        // In TCP mode the visible source list decides the direction: dipole source
                        // means download, otherwise upload.
                        if (OcApiTCP.IsTCPMode())
                        {
                            if (m_DipoleFileSrc.Visible == true)
                            {
                                RemoteDownloadFile();
                            }
                            else
                            {
                                RemoteUploadFile();
                            }
                        }
                        else
                        {
                            LocalCopyFile();
                        }
                        break;

                    // select the source file
                    case "DOI_E_SELECTFILE":
                        if (m_FileSrc.Visible == true)
                        {
                            m_FileSrc.SelectFile();
                        }
                        else if (m_DipoleFileSrc.Visible == true)
                        {
                            m_DipoleFileSrc.SelectFile();
                        }
                        break;

                    // Select All
                    case "DOI_E_SELECTALL":
                        if (m_FileSrc.Visible == true)
                        {
                            m_FileSrc.SelectAllFile(true);
                        }
                        else if (m_DipoleFileSrc.Visible == true)
                        {
                            m_DipoleFileSrc.SelectAllFile(true);
                        }
                        break;

                    // Select Cancel
                    case "DOI_E_SELECTCANCEL":
                        if (m_FileSrc.Visible == true)
                        {
                            m_FileSrc.SelectAllFile(false);
                        }
                        else if (m_DipoleFileSrc.Visible == true)
                        {
                            m_DipoleFileSrc.SelectAllFile(false);
                        }
                        break;

                    // file system change
                    case "DOI_E_DEVICECHANGE":

                        // Restarts the device list at the external disk entry before focusing it.
                        m_FileDevice.StartIndex = Machine.Param.ExtDisk_ID;
                        m_FileDevice.SetFocus();
                        RecordFocusLoc(ScrFileFocusLoc.FileDevice);
                        break;

                    // switch focus
                    case "DO_I_E_SWITCHFOCUS":
                        // switch focus
                        if ((m_FileSrc.Focused || m_DipoleFileSrc.Focused) == true)
                        {
                            if ((m_FileDes.Visible == true) 
                               && (m_FileDes.Selected == true))
                            {
                                m_FileDes.SetFocus();
                            }
                            else if ((m_DipoleFileDes.Visible == true)
                                    && (m_DipoleFileDes.Selected == true))
                            {
                                m_DipoleFileDes.SetFocus();
                            }

                            RecordFocusLoc(ScrFileFocusLoc.FileDes);
                        }
                        else
                        {
                            if (m_FileSrc.Visible == true)
                            {
                                m_FileSrc.SetFocus();
                            }
                            else if (m_DipoleFileSrc.Visible == true)
                            {
                                m_DipoleFileSrc.SetFocus();
                            }

                            RecordFocusLoc(ScrFileFocusLoc.FileSrc);
                        }
                        break;
                }
            }
            catch
            {
                ShowMessageBox.Show("Error: File Import/Export => ProcessAction");
            }
        }

        public void SiblingPanelLearning(Panel LearnPanel)
        {
            this.Location = LearnPanel.Location;
            this.Size = LearnPanel.Size;
        }

        public void ParentPanelLearning(Panel LearnPanel)
        {
            this.Location = ReLayout.Point(0, 0);
            this.Size = LearnPanel.Size;
        }

        public void Set_I_O_Path(string SrcPath, string DesPath, bool isExport)
        {
            m_szSrcPath = SrcPath;
            m_szDesPath = DesPath;
            m_isExport = isExport;
            m_ocbBackgnd.ComponentProperty["Lab_SrcPath.Caption"] = SrcPath;
            m_ocbBackgnd.ComponentProperty["Lab_DesPath.Caption"] = DesPath;

            // Export lets the destination browse 10 folder levels and keeps the source to 1.
            // Import does the opposite, so the controller-side list stays at one level.
            if (m_isExport == true)
            {
                m_FileSrc.SubDirLevelCnt = 1;
                m_FileDes.SubDirLevelCnt = 10;

                ShowExportLayout();
            }
            else
            {
                m_FileSrc.SubDirLevelCnt = 10;
                m_FileDes.SubDirLevelCnt = 1;

                ShowImportLayout();
            }
        }

        public void SetDefaultFilter(string szFileExtension)
        {
            m_szDefaultExt = szFileExtension;
        }


        //----------------------

        protected override void On_Init()
        {
            m_ocbBackgnd = new OCBrowser();
            m_FileDevice = new OBDriverList(ImagePicture.NormalImageList);
            m_FileSrc = new OBFileList();
            m_FileDes = new OBFileList();

            //# Background
            m_ocbBackgnd.Parent = this;
            m_ocbBackgnd.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbBackgnd.Location = new Point(0, 0);
            m_ocbBackgnd.Size = new Size(Width, Height);
            m_ocbBackgnd.BorderStyle = BorderStyle.Fixed3D;
            m_ocbBackgnd.Text = "m_Backgnd";
            m_ocbBackgnd.TabStop = false;
            m_ocbBackgnd.XmlDefaultSize = new Size(730, 460);

            //# File Device List
            m_FileDevice.ForeColor = Color.Black;
            m_FileDevice.BackColor = Color.White;
            m_FileDevice.TabIndex = 2;
            m_FileDevice.Location = new Point(10, 25);
            m_FileDevice.Size = new Size(700, 75);
            m_FileDevice.OnDriverSelected += m_FileDevice_OnDriverSelected;
            this.Controls.Add(m_FileDevice);

            //# File Source List
            m_FileSrc.MultiSelected = true;
            m_FileSrc.DirSelectable = true;
            m_FileSrc.ForeColor = Color.Black;
            m_FileSrc.BackColor = Color.White;
            m_FileSrc.ShowItemImage = true;
            m_FileSrc.ShowExtName = true;
            m_FileSrc.ShowSubDir = true;
            m_FileSrc.TabIndex = 1;
            m_FileSrc.Location = new Point(10, 125);
            m_FileSrc.Size = new Size(340, 305);
            m_FileSrc.BackAction = "DoI_E_DeviceChange";
            m_FileSrc.OnFileSelected += m_FileSrc_OnFileSelected;
            m_FileSrc.CursorChange += m_FileSrc_CursorChange;
            // The filter is built from m_szDefaultExt here, at init. SetDefaultFilter called
            // afterwards does not change the lists already set up.
            m_FileSrc.Filter = m_szDefaultExt + MMIConfig.ScrFilemgr_FileType;
            m_FileSrc.OnRefreshFinished += m_FileSrc_OnRefreshFinished;
            m_FileSrc.OnRefreshStart += m_FileSrc_OnRefreshStart;
            this.Controls.Add(m_FileSrc);

            //# File Destination List
            m_FileDes.Selected = false;
            m_FileDes.ForeColor = Color.Black;
            m_FileDes.BackColor = Color.White;
            m_FileDes.ShowItemImage = true;
            m_FileDes.ShowExtName = true;
            m_FileDes.ShowSubDir = true;
            m_FileDes.TabIndex = 1;
            m_FileDes.Location = new Point(370, 125);
            m_FileDes.Size = new Size(340, 305);
            m_FileDes.BackAction = "DoI_E_DeviceChange";
            m_FileDes.OnFileSelected += m_FileDes_OnFileSelected;
            m_FileDes.Filter = m_szDefaultExt + MMIConfig.ScrFilemgr_FileType;
            this.Controls.Add(m_FileDes);

            // dipole version
            m_DipoleFileSrc = new OBDipoleFileList();
            m_DipoleFileSrc.MultiSelected = true;
            m_DipoleFileSrc.DirSelectable = true;
            m_DipoleFileSrc.ForeColor = Color.Black;
            m_DipoleFileSrc.BackColor = Color.White;
            m_DipoleFileSrc.ShowItemImage = true;
            m_DipoleFileSrc.ShowExtName = true;
            m_DipoleFileSrc.ShowSubDir = true;
            m_DipoleFileSrc.Location = ReLayout.Point(10, 125);
            m_DipoleFileSrc.Size = ReLayout.Size(340, 305);
            m_DipoleFileSrc.OnFileSelected += m_DipoleFileSrc_OnFileSelected;
            m_DipoleFileSrc.CursorChange += m_DipoleFileSrc_CursorChange;
            m_DipoleFileSrc.Filter = m_szDefaultExt + MMIConfig.ScrFilemgr_FileType;
            this.Controls.Add(m_DipoleFileSrc);

            // dipole verion
            m_DipoleFileDes = new OBDipoleFileList();
            m_DipoleFileDes.Selected = false;
            m_DipoleFileDes.ForeColor = Color.Black;
            m_DipoleFileDes.BackColor = Color.White;
            m_DipoleFileDes.ShowItemImage = true;
            m_DipoleFileDes.ShowExtName = true;
            m_DipoleFileDes.ShowSubDir = true;
            m_DipoleFileDes.Location = ReLayout.Point(370, 125);
            m_DipoleFileDes.Size = ReLayout.Size(340, 305);
            m_DipoleFileDes.OnFileSelected += m_DipoleFileDes_OnFileSelected;
            m_DipoleFileDes.Filter = m_szDefaultExt + MMIConfig.ScrFilemgr_FileType;
            this.Controls.Add(m_DipoleFileDes);

            //# Load Xml
            m_ocbBackgnd.LoadPage(Paths.Res.RePath(@"\Common\AppData\FileI_E.xml"), true);

            // Download is labelled Export and upload Import, matching the direction seen from the
            // controller.
            m_downloadStoppedParam.SuccessMessage = ResMap.Lookup("MMI::SysFile::FileName") + ResMap.Lookup("MMI::SysFile::Export::Success");
            m_downloadStoppedParam.FailMessage = ResMap.Lookup("MMI::SysFile::FileName") + ResMap.Lookup("MMI::SysFile::Export::Fail");
            m_uploadStoppedParam.SuccessMessage = ResMap.Lookup("MMI::SysFile::FileName") + ResMap.Lookup("MMI::SysFile::Import::Success");
            m_uploadStoppedParam.FailMessage = ResMap.Lookup("MMI::SysFile::FileName") + ResMap.Lookup("MMI::SysFile::Import::Fail");
            // The layout is applied now, once the XML page has supplied the PanelSrc, PanelDes and
            // PanelDevice geometry that ComponentLayoutAdjust reads.
            OnResize(null);
        }

        protected override void On_Show()
        {
            // set fenubar title
            PutTitleString(ResMap.Lookup("MMI::FileMgr::Title"));

            // refresh file device
            m_FileDevice.StartIndex = Machine.Param.ExtDisk_ID;
            m_FileDevice.RefreshDeviceStatus();

            m_FileSrc.SetFocus();
            m_FileDevice.DetectRuntimeEnabled = true;

            // set file button update sub level directory.
            m_FileSrc.ResetFolderLevel();
            m_FileDes.ResetFolderLevel();
        }

        protected override void OnResize(EventArgs e)
        {
            Rectangle r = GetClientRect();

            if (m_ocbBackgnd != null)
            {
                m_ocbBackgnd.Location = new Point(r.X, r.Y); ;
                m_ocbBackgnd.Size = new Size(r.Width, r.Height);
                m_ocbBackgnd.SendToBack();
            }

            ComponentLayoutAdjust();

            base.OnResize(e);
        }

        //# Private Function
        private void RecordFocusLoc(ScrFileFocusLoc newFocusLoc)
        {
            if (newFocusLoc != m_preFocusLoc)
            {
                m_preFocusLoc = newFocusLoc;
            }
        }

        private void CreateScreen()
        {
            ScreenName = "ScrFilI_O";
            m_szHelpFile = ScreenName;
            CloseButtonVisible = false;
            SetPopupbase(true);
        }

        /// <summary>
        /// Places the file lists from panel geometry in the loaded XML, shifted 2 pixels right. For
        /// example, PanelSrc.Left of 10 gives X = client X + 12. The dipole lists are not moved
        /// here.
        /// </summary>
        private void ComponentLayoutAdjust()
        {
            Rectangle SrcClientRect;
            int nTop, nLeft;
            int nWidth, nHeight;

            SrcClientRect = GetClientRect();

            if (m_FileSrc != null)
            {
                nTop = Num.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelSrc.Top"]);
                nLeft = Num.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelSrc.Left"]);
                nWidth = Num.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelSrc.Width"]);
                nHeight = Num.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelSrc.Height"]);
                m_FileSrc.Location = new Point(SrcClientRect.X + nLeft + 2, SrcClientRect.Y + nTop);
                m_FileSrc.Size = new Size(nWidth, nHeight);
            }

            if (m_FileDes != null)
            {
                nTop = Num.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelDes.Top"]);
                nLeft = Num.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelDes.Left"]);
                nWidth = Num.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelDes.Width"]);
                nHeight = Num.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelDes.Height"]);
                m_FileDes.Location = new Point(SrcClientRect.X + nLeft + 2, SrcClientRect.Y + nTop);
                m_FileDes.Size = new Size(nWidth, nHeight);
            }

            // The device list is placed under the m_FileDes null check, so it is skipped during
            // early resizes, before On_Init has run.
            if (m_FileDes != null)
            {
                nTop = Num.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelDevice.Top"]);
                nLeft = Num.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelDevice.Left"]);
                nWidth = Num.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelDevice.Width"]);
                nHeight = Num.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelDevice.Height"]);
                m_FileDevice.Location = new Point(SrcClientRect.X + nLeft + 2, SrcClientRect.Y + nTop);
                m_FileDevice.Size = new Size(nWidth, nHeight);
            }
        }

        /// <summary>
        /// In TCP mode the destination is the remote controller, so the dipole list takes the place
        /// of m_FileDes. ProcessAction picks upload or download by which source list is visible, so
        /// the two layouts must keep that pairing.
        /// </summary>
        private void ShowImportLayout()
        {
            if (OcApiTCP.IsTCPMode())
            {
                m_DipoleFileSrc.Visible = false;
                m_FileDes.Visible = false;

                m_FileSrc.Visible = true;
                m_FileSrc.DirPath = m_szSrcPath;
                m_DipoleFileDes.Visible = true;
                m_DipoleFileDes.Selected = true;
                m_DipoleFileDes.DirPath = m_szDesPath;
                m_FileSrc.SetFocus();
            }
            else
            {
                m_DipoleFileSrc.Visible = false;
                m_DipoleFileDes.Visible = false;

                m_FileSrc.Visible = true;
                m_FileSrc.DirPath = m_szSrcPath;
                m_FileDes.Visible = true;
                m_FileDes.Selected = true;
                m_FileDes.DirPath = m_szDesPath;
                m_FileSrc.SetFocus();
            }
        }

        /// <summary>
        /// In TCP mode the source is remote, so the dipole source list is visible, and this makes
        /// copy run RemoteDownloadFile.
        /// </summary>
        private void ShowExportLayout()
        {
            if (OcApiTCP.IsTCPMode())
            {
                m_FileSrc.Visible = false;
                m_DipoleFileDes.Visible = false;

                m_DipoleFileSrc.Visible = true;
                m_DipoleFileSrc.DirPath = m_szSrcPath;
                m_FileDes.Visible = true;
                m_FileDes.Selected = true;
                m_FileDes.DirPath = m_szDesPath;
                m_DipoleFileSrc.SetFocus();
            }
            else
            {
                m_DipoleFileSrc.Visible = false;
                m_DipoleFileDes.Visible = false;

                m_FileSrc.Visible = true;
                m_FileSrc.DirPath = m_szSrcPath;
                m_FileDes.Visible = true;
                m_FileDes.Selected = true;
                m_FileDes.DirPath = m_szDesPath;
                m_FileSrc.SetFocus();
            }
            
        }

        /// <summary>
        /// Copies within local storage. Folders are copied one level deep first, then the remaining
        /// files in one batch, after checking free space. A failure in a folder copy aborts the
        /// remaining work.
        /// </summary>
        private void LocalCopyFile()
        {
            m_szDesPath = m_FileDes.InnerDirPath;
            List<string> szSelectFiles = m_FileSrc.GetSelectedFiles();
            // The overwrite guard applies only when the target is under the NC program directory,
            // because that is where the running and edited programs live.
            if (m_szDesPath.StartsWith(Paths.CncDir.NC) == true)
            {
                RemoveInhibitFilesFromList(szSelectFiles);
            }

            if (szSelectFiles.Count == 0)
            {
                m_FileSrc.SetFocus();
                return;
            }

            // This runs before paths are made absolute: isFolderSelected and HasSubFolder expect
            // names relative to m_FileSrc.InnerDirPath.
            bool isFolderSelected = this.isFolderSelected(szSelectFiles);
            bool isNcFileSubFolder = this.isNcFileSubFolder(m_szDesPath);
            if (isFolderSelected == true)
            {
                if (isNcFileSubFolder == true)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Message::NotSupportAction"));
                    m_FileSrc.SetFocus();
                    return;
                }
            }

            if (this.HasSubFolder(szSelectFiles) == true)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Program::DetectSubFolder"));
            }

            int i;
            // From here on, entries are full paths. Any check that prefixes InnerDirPath again
            // must run before this loop.
            for (i = 0; i < szSelectFiles.Count; i++)
            {
                string szFilePath = m_FileSrc.InnerDirPath + "\\" + szSelectFiles[i];
                szSelectFiles[i] = szFilePath;
            }

            // handling folder copy
            DirectoryInfo diDst = new DirectoryInfo(m_szDesPath); ;
            // The loop runs backwards because handled folders are removed with RemoveAt, so that
            // only files remain for the batch copy.
            for (int j = szSelectFiles.Count - 1; j >= 0; j--)
            {
                if (Directory.Exists(szSelectFiles[j]) == true)
                {
                    DirectoryInfo diSrc = new DirectoryInfo(szSelectFiles[j]);
                    // A file with the same name as the folder blocks CreateSubdirectory, so the
                    // folder is reported and skipped. An existing folder with that name is reused
                    // and merged into.
                    if (File.Exists(diDst.FullName + "\\" + diSrc.Name) == true)
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Program::FolderRenameIsUsed"));
                        szSelectFiles.RemoveAt(j);
                    }
                    else
                    {
                        DirectoryInfo diSubDst = diDst.CreateSubdirectory(diSrc.Name);
                        // If the space check for a single folder fails, the whole operation stops,
                        // including folders still unvisited and all plain files.
                        if (!CopyFilesInFolder(diSrc, diSubDst))
                        {
                            m_FileDes.RefreshFileList();
                            m_FileSrc.SetFocus();
                            return;
                        }
                        szSelectFiles.RemoveAt(j);
                    }
                }
            }

            // An empty list means the selection held only folders, and they are already copied.
            if (szSelectFiles.Count == 0)
            {
                m_FileDes.RefreshFileList();
                m_FileSrc.SetFocus();
                return;
            }

            // Sizes of all files together are compared with free space on the target, so a batch
            // that does not fit is rejected as a whole, not partway through.
            if (Disk.GetSize(szSelectFiles) > Disk.GetFreeSpace(m_szDesPath))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Common::LeakMemory"));    // 硬碟內存空間不足
                m_FileDes.RefreshFileList();
                m_FileSrc.SetFocus();
                return;
            }

            DiskUI.m_FileCopyBox.MergeHugeNcs(szSelectFiles, m_szDesPath, false);

            m_FileDes.RefreshFileList(); // wait for applicatoin proc os to refresh file list
            m_FileSrc.SetFocus();
        }

        /// <summary>
        /// Drops or confirms entries whose names match the main program of channel 1 or the program
        /// open in the editor. While the machine is busy, the main program is refused outright, and
        /// the edited program still needs a Yes. When idle, either needs a Yes. Iterates backwards
        /// because of RemoveAt.
        /// </summary>
        private void RemoveInhibitFilesFromList(List<string> szSelectFiles)
        {
            for (int i = szSelectFiles.Count - 1; i >= 0; i--)
            {
                string fileName = Path.GetFileName(szSelectFiles[i]);
                // The busy state is read again for every entry, so a state change during the
                // dialogs affects the remaining files.
                if (Machine.Status.isBusy == true)
                {
                    // 禁止被覆蓋的檔案時
                    if (Str.Equ(fileName, Cnc.State.MainProgram(1)) == true)
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Program::BusyOverWriteInhibit"));
                        szSelectFiles.RemoveAt(i);
                        // continue is needed so that a file that is both the main and the edited
                        // program is not removed a second time, and does not trigger a second
                        // prompt.
                        continue;
                    }

                    if (Str.Equ(fileName, Cnc.EditProgramName) == true)
                    {
                        string szContent = fileName + ResMap.Lookup("MMI::Program::OverWriteRequirement");
                        string szTitle = ResMap.Lookup("MMI::FileCopy");
                        DialogResult ret = ShowMessageBox.Show(szContent, szTitle, Frm_MMIMessageBox.InputButton.YesNo);
                        if (ret != DialogResult.Yes)
                        {
                            szSelectFiles.RemoveAt(i);
                        }
                    }
                }
                else
                {
                    if (Str.Equ(fileName, Cnc.State.MainProgram(1)) == true || Str.Equ(fileName, Cnc.EditProgramName) == true)
                    {
                        string szContent = fileName + ResMap.Lookup("MMI::Program::OverWriteRequirement");
                        string szTitle = ResMap.Lookup("MMI::FileCopy");
                        DialogResult ret = ShowMessageBox.Show(szContent, szTitle, Frm_MMIMessageBox.InputButton.YesNo);
                        if (ret != DialogResult.Yes)
                        {
                            szSelectFiles.RemoveAt(i);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Treats the items as names inside m_FileSrc.InnerDirPath, so it must be called before
        /// they are turned into full paths.
        /// </summary>
        private bool isFolderSelected(List<string> szSelectItems)
        {
            for(int i = 0; i < szSelectItems.Count; i++)
            {
                string szFolderPath = m_FileSrc.InnerDirPath + "\\" + szSelectItems[i];
                if (Directory.Exists(szFolderPath) == true)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True only for strict subfolders of the NC directory. Both the NC root and paths outside
        /// it give false. The match is a plain string prefix, so any path starting with the same
        /// text counts.
        /// </summary>
        bool isNcFileSubFolder(string szDirPath)
        {
            if (szDirPath.StartsWith(Paths.CncDir.NC) == false)
            {
                return false;
            }

            // This is a case-sensitive exact compare, so the NC root written with a trailing
            // backslash or in different case is treated as a subfolder.
            if (String.Compare(szDirPath, Paths.CncDir.NC) == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reports whether any selected folder holds folders of its own. Those are not copied, so
        /// the caller can only warn.
        /// </summary>
        private bool HasSubFolder(List<string> szSelectItems)
        {
            foreach (string szItemName in szSelectItems)
            {
                string szFolderPath = m_FileSrc.InnerDirPath + "\\" + szItemName;

                if (Directory.Exists(szFolderPath) == true)
                {
                    DirectoryInfo diSrc = new DirectoryInfo(szFolderPath);
                    DirectoryInfo[] subFolders = diSrc.GetDirectories();

                    if (subFolders.Length > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Copies only the direct files of diSrc into diDst. An empty folder counts as success, and
        /// only a lack of free space returns false.
        /// </summary>
        private bool CopyFilesInFolder(DirectoryInfo diSrc, DirectoryInfo diDst)
        {
            List<string> serverFileList = new List<string>();

            // Copy each file into it's new directory.
            FileInfo[] sourceFiles = diSrc.GetFiles();
            if (sourceFiles.Length == 0)
            {
                return true;
            }

            foreach (FileInfo fi in sourceFiles)
            {
                serverFileList.Add(fi.FullName);
            }

            if (Disk.GetSize(serverFileList) > Disk.GetFreeSpace(diDst.FullName))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Common::LeakMemory"));    // 硬碟內存空間不足
                return false;
            }

            DiskUI.m_FileCopyBox.MergeHugeNcs(serverFileList, diDst.FullName, false);

            return true;
        }

        /// <summary>
        /// Sends local selections to the remote controller. Plain files and the direct files of
        /// selected folders are queued. In-use files are reported and skipped, and the rest of the
        /// batch continues.
        /// </summary>
        private void RemoteUploadFile()
        {

            List<string> szSelectFiles = m_FileSrc.GetSelectedFiles();
            if (szSelectFiles.Count == 0)
            {
                return;
            }

            // A folder cannot be dropped into a subfolder of the NC directory. Only the NC root
            // itself, or paths outside it, accept folders.
            bool isNcFileSubFolder = this.isNcFileSubFolder(m_DipoleFileDes.InnerDirPath);
            bool isFolderSelected = this.isFolderSelected(szSelectFiles);
            if (isNcFileSubFolder == true)
            {
                if (isFolderSelected == true)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Message::NotSupportAction"));
                    return;
                }
            }

            // This is only a warning and the copy goes on. Nested subfolders are not transferred,
            // because only diSrc.GetFiles() is walked below.
            if (this.HasSubFolder(szSelectFiles) == true)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Program::DetectSubFolder"));
            }

            //碼流
            List<TFileTransferParameter> szClientServerFileList = new List<TFileTransferParameter>();

            foreach (string szItemName in szSelectFiles)
            {
                string szLocalItemPath = m_FileSrc.InnerDirPath + "\\" + szItemName;

                if (Directory.Exists(szLocalItemPath) == false)
                {
                    if (Machine.isFileInUse(szLocalItemPath) == true)
                    {
                        ShowMessageBox.Show(szItemName + ResMap.Lookup("MMI::Program::OverWriteInhibit"), ResMap.Lookup("MMI::FileMgr::Title"));
                    }
                    else
                    {
                        TFileTransferParameter modeFile = new TFileTransferParameter();
                        modeFile.szLocalFileName = szLocalItemPath;
                        // The remote name points into the staging area rather than the
                        // destination. Upload_Stopped moves the file across later, so both paths
                        // must be built from the same InnerDirPath.
                        modeFile.szRemoteFileName = @"\DiskC\ServerTmp" + m_DipoleFileDes.InnerDirPath + "\\" + szItemName;
                        szClientServerFileList.Add(modeFile);
                    }
                }
                else
                {
                    DirectoryInfo diSrc = new DirectoryInfo(szLocalItemPath);
                    string szRemoteSubFolder = m_DipoleFileDes.InnerDirPath + "\\" + diSrc.Name;
                    // A plain file with the folder's name already on the remote side blocks the
                    // folder. The other selections still proceed.
                    if (OcApiTCP.TCPFileExists(szRemoteSubFolder) == true)
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Program::FolderRenameIsUsed"));
                    }
                    else
                    {
                        // The real remote subfolder is created up front, so that RemoteCopyFile
                        // has a target when it moves the staged files in.
                        if (!OcApiTCP.TCPDirExists(szRemoteSubFolder))
                        {
                            OcApiTCP.CreateDirectory(szRemoteSubFolder);
                        }
                        FileInfo[] files = diSrc.GetFiles();
                        foreach (FileInfo file in files)
                        {
                            if (Machine.isFileInUse(file.FullName) == true)
                            {
                                ShowMessageBox.Show(file.Name + ResMap.Lookup("MMI::Program::OverWriteInhibit"), ResMap.Lookup("MMI::FileMgr::Title"));
                            }
                            else
                            {
                                TFileTransferParameter modeFile = new TFileTransferParameter();
                                modeFile.szLocalFileName = file.FullName;
                                modeFile.szRemoteFileName = @"\DiskC\ServerTmp" + m_DipoleFileDes.InnerDirPath + "\\" + diSrc.Name + "\\" + file.Name;
                                szClientServerFileList.Add(modeFile);
                            }
                        }
                    }
                    
                }
            }
            // If everything was skipped, no wizard is started. The list is still refreshed so any
            // folder created above shows up.
            if (szClientServerFileList.Count == 0)
            {
                m_DipoleFileDes.RefreshFileList();
                return;
            }

            {
                Frm_TCPFileSend wizard = new Frm_TCPFileSend();
                wizard.Stopped += new Frm_TCPFileTransfer.FileTransferStoppedEventHandler(Upload_Stopped);
                wizard.StoppedParameter = m_uploadStoppedParam;
                wizard.Start(szClientServerFileList);
            }
        }

        /// <summary>
        /// Runs after the send wizard finishes. Uploaded files land first under \DiskC\ServerTmp
        /// plus the destination path, and are only moved into the real destination here, file by
        /// file, so a half-finished transfer never overwrites a program in place.
        /// </summary>
        void Upload_Stopped(Frm_TCPFileTransfer.TStoppedArgs e)
        {
            if (e.FinishStatus != Frm_TCPFileSend.TFinish.Successed)
            {
                ShowMessageBox.Show(m_uploadStoppedParam.FailMessage);
                return;
            }

            // The staging root mirrors the destination path. For example, a destination of \NC\A
            // stages into \DiskC\ServerTmp\NC\A. If the root is missing, nothing arrived, so the
            // upload counts as failed.
            String szRemoteTempPath = @"\DiskC\ServerTmp" + m_DipoleFileDes.InnerDirPath;
            if (!OcApiTCP.TCPDirExists(szRemoteTempPath))
            {
                ShowMessageBox.Show(m_uploadStoppedParam.FailMessage);
                return;
            }

            if (!RemoteCopyFile(szRemoteTempPath, m_DipoleFileDes.InnerDirPath))
            {
                m_DipoleFileDes.RefreshFileList();
                return;
            }

            OBDipoleFileListData oDebugDipoleFileListData = new OBDipoleFileListData();
            oDebugDipoleFileListData.bShowSubDir = true;
            oDebugDipoleFileListData.SetPathFilter(szRemoteTempPath, "*.*", true);
            // Only one level of staged subfolders is handled, which matches the upload side: it
            // sends only the direct files of a selected folder. ".." is listed as an entry and
            // must be skipped, or the move would climb out of the staging root.
            foreach (String szItem in oDebugDipoleFileListData.SubDirList)
            {
                if (String.Compare(szItem, "..") == 0)
                {
                    continue;
                }
                String szRemoteSrcPath = szRemoteTempPath + "\\" + szItem;
                String szRemoteDstPath = m_DipoleFileDes.InnerDirPath + "\\" + szItem;
                if (!RemoteCopyFile(szRemoteSrcPath, szRemoteDstPath))
                {
                    m_DipoleFileDes.RefreshFileList();
                    return;
                }
            }
            ShowMessageBox.Show(m_uploadStoppedParam.SuccessMessage);
            m_DipoleFileDes.RefreshFileList();
        }

        /// <summary>
        /// Moves every file in one remote staging folder into the matching remote destination
        /// folder, and asks before replacing an existing file. Returns false only when a move
        /// fails. Subfolders of the source are not visited here; the caller loops over them one
        /// level deep.
        /// </summary>
        private bool RemoteCopyFile(String szRemoteSrcPath, String szRemoteDstPath)
        {
            OBDipoleFileListData oDebugDipoleFileListData = new OBDipoleFileListData();

            oDebugDipoleFileListData.SetPathFilter(szRemoteSrcPath, "*.*", true);
            for (int i = 0; i < oDebugDipoleFileListData.FileList.Count; i++)
            {
                string szRemoteCopyPath = szRemoteSrcPath + "\\" + oDebugDipoleFileListData.GetFileName(i);
                string szRemoteDstFilePath = szRemoteDstPath + "\\" + oDebugDipoleFileListData.GetFileName(i);

                if (OcApiTCP.TCPFileExists(szRemoteDstFilePath))
                {
                    String strDisplay = ResMap.Lookup("MMI::Program::OverWrite") + "\n" + szRemoteDstFilePath;
                    DialogResult result = ShowMessageBox.Show(strDisplay, ResMap.Lookup("MMI::SysFile::MacroName"),
                        Frm_MMIMessageBox.InputButton.OKCancel, true);
                    if (result != DialogResult.OK)
                    {
                        OcApiTCP.TCPFileDelete(szRemoteCopyPath);
                        continue;
                    }

                    // Secure file copying
                    if(!OcApiTCP.TCPFileMove(szRemoteCopyPath, szRemoteDstFilePath + "_Temp"))
                    {
                        ShowMessageBox.Show(m_uploadStoppedParam.FailMessage);
                        OcApiTCP.TCPFileDelete(szRemoteCopyPath);
                        return false;
                    }
                    // Delete, copy back, then drop the temp file. The copy and deletes report
                    // nothing here, so a failure after the delete can leave only the "_Temp" file
                    // at the destination.
                    OcApiTCP.TCPFileDelete(szRemoteDstFilePath);
                    OcApiTCP.TCPFileCopy(szRemoteDstFilePath + "_Temp", szRemoteDstFilePath);
                    OcApiTCP.TCPFileDelete(szRemoteDstFilePath + "_Temp");
                    // end
                }
                else
                {
                    // New-file path: the staged file is moved straight into place. A failed move
                    // discards the staged copy and returns false, which makes the caller stop
                    // processing the remaining folders.
                    if (!OcApiTCP.TCPFileMove(szRemoteCopyPath, szRemoteDstFilePath))
                    {
                        ShowMessageBox.Show(m_uploadStoppedParam.FailMessage);
                        OcApiTCP.TCPFileDelete(szRemoteCopyPath);
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Pulls remote items to the local destination. Folders go through DirDownload right away
        /// and are removed from the list, and only the plain files left over go through the
        /// download wizard.
        /// </summary>
        private void RemoteDownloadFile()
        {
            List<string> szSelectFiles = m_DipoleFileSrc.GetSelectedFiles();

            // download remote folders
            for (int iCountIndex = szSelectFiles.Count - 1; iCountIndex >= 0; iCountIndex--)
            {
                string szFileOrFolderPath = m_DipoleFileSrc.InnerDirPath + "\\" + szSelectFiles[iCountIndex];
                if (OcApiTCP.TCPDirExists(szFileOrFolderPath))
                {
                    string szFolderPath = m_FileDes.InnerDirPath + "\\" + szSelectFiles[iCountIndex];
                    if (!Directory.Exists(szFolderPath))
                    {
                        // The local folder must exist before DirDownload writes into it. An
                        // existing folder is reused, so files in it can be overwritten.
                        Directory.CreateDirectory(szFolderPath);
                    }
                    DirDownload oDirDownload = new DirDownload();
                    oDirDownload.Start(szFolderPath, szFileOrFolderPath);
                    szSelectFiles.RemoveAt(iCountIndex);
                }
            }
            // An empty list here means only folders were selected, which have already been
            // handled, or nothing was selected at all.
            if (szSelectFiles.Count == 0)
            {
                m_FileDes.RefreshFileList();
                return;
            }

            //碼流
            List<TFileTransferParameter> szServerClientFileList = new List<TFileTransferParameter>();
            for (int iCountIndex = 0; iCountIndex < szSelectFiles.Count; iCountIndex++)
            {
                TFileTransferParameter modeFile = new TFileTransferParameter();
                modeFile.szRemoteFileName = m_DipoleFileSrc.InnerDirPath + "\\" + szSelectFiles[iCountIndex];
                modeFile.szLocalFileName = m_FileDes.InnerDirPath + "\\" + szSelectFiles[iCountIndex];
                szServerClientFileList.Add(modeFile);
            }

            Frm_TCPFileDownload wizard = new Frm_TCPFileDownload();
            wizard.Stopped += new Frm_TCPFileTransfer.FileTransferStoppedEventHandler(Download_Stopped);
            wizard.StoppedParameter = m_downloadStoppedParam;
            wizard.Start(szServerClientFileList);
        }

        private void Download_Stopped(Frm_TCPFileTransfer.TStoppedArgs e)
        {
            if (e.FinishStatus == Frm_TCPFileDownload.TFinish.Successed)
            {
                ShowMessageBox.Show(m_downloadStoppedParam.SuccessMessage, ResMap.Lookup("MMI::SysFile::Export::MsgTitle"));
            }
            else
            {
                ShowMessageBox.Show(m_downloadStoppedParam.FailMessage, ResMap.Lookup("MMI::SysFile::Export::MsgTitle"));
            }

            m_FileDes.RefreshFileList();
        }

        /// <summary>
        /// Select All is disabled while the source list reloads, so it cannot act on a list that is
        /// half filled.
        /// </summary>
        void m_FileSrc_OnRefreshFinished()
        {
            Sys.Fenubar.Button["FileImportExport.SelectAll"].Enable();
        }

        void m_FileSrc_OnRefreshStart()
        {
            Sys.Fenubar.Button["FileImportExport.SelectAll"].Disable();
        }

        //# Event Function
        private void m_FileSrc_CursorChange(object sender, OBFileList.SelectEventArgs e)
        {
            m_ocbBackgnd.ComponentProperty["Lab_Status.Caption"] = m_FileSrc.GetStatusText(e.m_SelectItem);
        }

        private void m_FileSrc_OnFileSelected(object sender, OBFileList.SelectEventArgs e)
        {
            m_ocbBackgnd.ComponentProperty["Lab_SrcPath.Caption"] = m_FileSrc.InnerDirPath;
        }

        private void m_DipoleFileSrc_CursorChange(object sender, OBFileList.SelectEventArgs e)
        {
            m_ocbBackgnd.ComponentProperty["Lab_Status.Caption"] = m_DipoleFileSrc.GetStatusText(e.m_SelectItem);
        }

        private void m_DipoleFileSrc_OnFileSelected(object sender, OBFileList.SelectEventArgs e)
        {
            m_ocbBackgnd.ComponentProperty["Lab_SrcPath.Caption"] = m_DipoleFileSrc.InnerDirPath;
        }

        private void m_FileDes_OnFileSelected(object sender, OBFileList.SelectEventArgs e)
        {
            m_ocbBackgnd.ComponentProperty["Lab_DesPath.Caption"] = m_FileDes.InnerDirPath;
        }

        private void m_DipoleFileDes_OnFileSelected(object sender, OBFileList.SelectEventArgs e)
        {
            m_ocbBackgnd.ComponentProperty["Lab_DesPath.Caption"] = m_DipoleFileDes.InnerDirPath;
        }

        /// <summary>
        /// In export mode the chosen device becomes the destination, otherwise the source. The
        /// network entry is used only while NetDir is connected, and is then mapped to its CNC
        /// folder.
        /// </summary>
        private void m_FileDevice_OnDriverSelected(object sender, OBDriverList.SelectEventArgs e)
        {
            string szDeviceID = e.SelectDevice;

            if (Str.Equ(szDeviceID, "\\NETWORK"))
            {
                if (NetDir.API.bConnect == false)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::FileMgr::DirNotExist"), ResMap.Lookup("MMI::FileMgr::Title"));
                    return;
                }
                szDeviceID = @"\NETWORK\CNC";
            }
            else if (Directory.Exists(szDeviceID) == false)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::FileMgr::DirNotExist"), ResMap.Lookup("MMI::FileMgr::Title"));
                return;
            }

            if (m_isExport == true)
            {
                m_szDesPath = szDeviceID;
                m_FileDes.DirPath = szDeviceID;
                m_ocbBackgnd.ComponentProperty["Lab_DesPath.Caption"] = m_FileDes.DirPath;
            }
            else
            {
                m_szSrcPath = szDeviceID;
                m_FileSrc.DirPath = szDeviceID;
                m_ocbBackgnd.ComponentProperty["Lab_SrcPath.Caption"] = m_FileSrc.DirPath;
            }

            // The free space is stored here but is not read anywhere in this class; copy checks
            // query Disk.GetFreeSpace again.
            m_nDiskFreeSpace = Disk.GetFreeSpace(szDeviceID);

            m_FileSrc.SetFocus();
        }
    }
}
