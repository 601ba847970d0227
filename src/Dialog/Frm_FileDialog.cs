/*
 * Modal file picker form built in code. InitializeComponent creates the location and filter boxes,
 * device list, file list, name box, buttons and status bar and wires their events. Callers then
 * use SetLayout, which runs CommonLayout and then the overridable MyLayout, and ShowDialog.
 * Choosing a device or directory updates SelectedDirPath and the location box. OK, Enter in the
 * name box or opening a file row go through ProcessInput, which copies the name and path into
 * FileDialogBox and closes with OK; the cancel paths clear both. The shared index
 * m_nCurrentControl drives focus cycling.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using static Calleno.MMICommon.GlobalObject.ScreenSaver;
using Calleno.MMICommon.OBControl;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;
using IO = System.IO;

namespace Calleno.MMICommon.Dialog
{
    public class Frm_FileDialog : Form
    {
        #region Public Field

        # region ScreenSaver

        /// <summary>
        /// Invoked, when set, on mouse moves, key presses, file list cursor changes and the OK and
        /// Cancel buttons.
        /// </summary>
        internal StopHandler StopScreenSaver;

        #endregion

        /// <summary>
        /// Set by any KeyDown seen by this form. KeyUp acts only once it is true, so a key already
        /// held when the dialog opened has its release ignored.
        /// </summary>
        public bool bKeyDown;
        public string SelectedFileName = "";
        public string SelectedDirPath = "";

        protected TextBox TxtLocation = new TextBox();
        protected TextBox TxtFilter = new TextBox();
        protected OBFileList FileListBox = new OBFileList();
        protected OBCallenoDriverList DeviceListBox = new OBCallenoDriverList();
        protected Label LabFileNameTitle = new Label();
        protected TextBox TxtFileName = new TextBox();
        protected StatusBar FileStatus = new StatusBar();
        protected Button Btn_Ok = new Button();
        protected Button Btn_Cancel = new Button();
        /// <summary>
        /// Focus index read by FocusToControl: 0 file list, 1 device list, 2 location, 3 filter, 4
        /// OK, 5 Cancel.
        /// </summary>
        protected int m_nCurrentControl;

        private Label m_LabLocationTitle = new Label();
        private Label m_LabFilterTitle = new Label();

        /// <summary>
        /// Refreshed from Disk.GetFreeSpace each time a device is chosen successfully.
        /// </summary>
        private UInt64 m_nDiskFreeSpace;

        /// <summary>
        /// Set in the base MyLayout; KeyUp ignores releases that come too soon after it.
        /// </summary>
        private long m_nStartTime;

        #endregion

        #region Public Function

        public void SetLayoutproperty(bool FilterEditable, bool FilenameEditable)
        {
            TxtFilter.Enabled = FilterEditable;
            // Toggles Enabled only; the base MyLayout separately makes the name box read-only.
            TxtFileName.Enabled = FilenameEditable;
        }

        public void SetLayout(string BoxTitle, string FilePath, string Filter, string SaveDefualtName, bool MultiSelected, int x, int y)
        {
            // Order matters: CommonLayout sets shared text, positions and path, then MyLayout lets
            // a subclass replace sizes and positions. Swapping the two calls would undo the
            // subclass layout.
            CommonLayout(BoxTitle, FilePath, Filter, SaveDefualtName, MultiSelected, x, y);
            MyLayout(SaveDefualtName);
        }

        #endregion

        #region Public Constructors

        public Frm_FileDialog()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Paired with the unsubscribe in Frm_FileDialog_Disposed, so the language handler
            // lives only as long as the form.
            Install_Backup.SB.Init();
            Machine.Param.DoLanguageChange += Param_DoLanguageChange;
        }

        #endregion

        #region Public Function

        /// <summary>
        /// Hides Form.ShowDialog, so a call through a Form-typed reference runs the plain method
        /// and skips turning device detection on and off. Detection runs only while the modal loop
        /// is active.
        /// </summary>
        public DialogResult ShowDialog()
        {
            DeviceListBox.DetectRuntimeEnabled = true;
            DialogResult result = base.ShowDialog();
            DeviceListBox.DetectRuntimeEnabled = false;
            return result;
        }

        /// <summary>
        /// Control Focus Forward
        /// </summary>
        public virtual void ControlFocusForward()
        {
            m_nCurrentControl++;
            // Cycles 0..5 over all six controls; from 5, 6 % 6 = 0 goes back to the file list.
            m_nCurrentControl %= 5 + 1;
            FocusToControl();
        }

        /// <summary>
        /// Raised by the file list's ChangeToExternalControl. It does not update m_nCurrentControl,
        /// so the next Tab continues from the old index.
        /// </summary>
        public virtual void ControlFocusToDevice()
        {
            DeviceListBox.SetFocus();
        }

        /// <summary>
        /// Handles the MouseMove of the screen saver.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        public virtual void ScreenSaver_MouseMove(object sender, object e)
        {
            if (StopScreenSaver != null)
            {
                StopScreenSaver();
            }
        }

        /// <summary>
        /// Handles the KeyDown of the screen saver.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        public virtual void ScreenSaver_KeyDown(object sender, object e)
        {
            if (StopScreenSaver != null)
            {
                StopScreenSaver();
            }
        }

        #endregion

        #region KeyDown & KeyUp Event

        public virtual void Frm_FileDialog_KeyDown(object sender, KeyEventArgs e)
        {
            bKeyDown = true;
        }

        public virtual void Frm_FileDialog_KeyUp(object sender, KeyEventArgs e)
        {
            // Guards against acting on a release that arrives just after layout: 1000 ms on the
            // new MMI, otherwise 300 ms. E.g. with m_nStartTime 50000, a release at tick 50200 is
            // 200 < 300 and is ignored.
            if (bKeyDown)
            {
                if (Machine.isNewMMI)
                {
                    if (Environment.TickCount - m_nStartTime < 1000)
                    {
                        return;
                    }
                }
                else if (Environment.TickCount - m_nStartTime < 300)
                {
                    return;
                }

                // Checked outside the switch, so Escape cancels on every keyboard type.
                if (e.KeyCode == Keys.Escape) Btn_Esc ();

                switch (e.KeyCode)
                {
                    case Keys.F1:
                        Btn_Ok_Click (this, null);
                        break;

                    case Keys.F2:
                    case Keys.Tab:
                        ControlFocusForward();
                        break;

                    #region 5Key && NEW MMI

                    case Keys.F5:
                        // F5 cancels only on 5-key or new-MMI keyboards and is ignored on others.
                        if (!Machine.is5KeyFenu && !Machine.isNewMMI)
                        {
                            break;
                        }
                        Btn_Esc ();
                        break;

                    #endregion

                    #region 8Key && F Type2

                    case Keys.F8:
                        // F8 cancels only on 8-key or type-2 keyboards.
                        if (Machine.is8KeyFenu || Machine.isFenuType2)
                        {
                            Btn_Esc ();
                        }
                        break;
                    #endregion
                }
            }
        }
        #endregion

        #region Virutal Function

        /// <summary>
        /// Gets the status text.
        /// </summary>
        /// <param name="SelectItem">The select item.</param>
        /// <returns></returns>
        public virtual string GetStatusText(int SelectItem)
        {
            // Builds path, subdirectory count (only when nonzero), file count, then details of the
            // selection. With empty resource strings, 2 subdirs and 5 files, the result is "P 2
            // SubDirs 5 Files" for path P. With 0 subdirs it is "P  5 Files".
            var strStatus = FileListBox.InnerDirPath + " ";
            if (FileListBox.SubDirsCount > 0)
            {
                if(ResMap.Lookup("MMI::FileMgr::SubDirs").Length == 0)
                {
                    strStatus += FileListBox.SubDirsCount + " SubDirs";
                }
                else
                {
                    strStatus += FileListBox.SubDirsCount + " " + ResMap.Lookup("MMI::FileMgr::SubDirs");
                }
            }
            if(ResMap.Lookup("MMI::FileMgr::Files").Length == 0)
            {
                strStatus += " " + FileListBox.FilesCount + " Files";
            }
            else
            {
                strStatus += " " + FileListBox.FilesCount + " " + ResMap.Lookup("MMI::FileMgr::Files");
            }

            // -1 means no selection; callers pass it after path, filter or device changes so only
            // the counts are shown.
            if (SelectItem >= 0)
            {
                if (FileListBox.GetItemType(SelectItem) == "File")
                {
                    strStatus += "   " + ResMap.Lookup("MMI::FileMgr::Name") + ": " + FileListBox.GetFileName(SelectItem) + " " + ResMap.Lookup("MMI::FileMgr::Date") + ": " + FileListBox.GetFileDate(SelectItem) + " " +
                        ResMap.Lookup("MMI::FileMgr::Size") + ": " +
                                 FileListBox.GetFileSize(SelectItem);
                }
                else
                {
                    // Non-file rows get only a fixed English name part, with no localized label
                    // and no date or size.
                    strStatus += "Name: " + FileListBox.GetFileName(SelectItem);

                }
            }
            return strStatus;
        }

        /// <summary>
        /// Wired to the location box's KeyUp despite its name. Enter applies the typed path, then
        /// reads SelectedDirPath back from the list rather than from the text box.
        /// </summary>
        public virtual void TxtLocation_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                FileListBox.DirPath = TxtLocation.Text;
                SelectedDirPath = FileListBox.DirPath;
                FileStatus.Text = GetStatusText(-1);
            }
        }

        public virtual void TxtFilter_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                // The filter takes effect only on Enter, and the status is refreshed with no
                // selection.
                FileListBox.Filter = TxtFilter.Text;
                FileStatus.Text = GetStatusText(-1);
            }
        }

        #endregion

        #region Protected Function

        public string GetLocation()
        {
            return TxtLocation.Text;
        }

        public string FileName
        {
            get
            {
                return TxtFileName.Text;
            }
            set
            {
                TxtFileName.Text = value;
            }
        }

        protected virtual void MyLayout(string SaveDefualtName)
        {
            FileListBox.Size = new Size (ClientSize.Width - 103, ClientSize.Height - 110);

            // Read-only, so the name changes only through file-row cursor moves, the FileName
            // property or the SaveDefualtName passed to SetLayout.
            TxtFileName.ReadOnly = true;
            TxtFileName.TabStop = false;
            TxtFileName.ForeColor = Color.Black;

            DeviceListBox.StartIndex = Machine.Param.ExtDisk_ID;
            DeviceListBox.SetFocus ();
            m_nCurrentControl = 1;
            // Starts the KeyUp guard window. A subclass override that skips this line leaves the
            // start time unchanged.
            m_nStartTime = Environment.TickCount;

        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #endregion

        #region Event

        protected virtual void Frm_FileDialog_Load(object sender, EventArgs e)
        {
            // Seeds FileDialogBox with the preset selection as the form loads, before any user
            // action.
            FileDialogBox.SelectedFileName = SelectedFileName;
            FileDialogBox.SelectedDirPath = SelectedDirPath;
        }

        protected virtual void Frm_FileDialog_Shown(object sender, EventArgs e)
        {
            FocusToControl ();
        }

        protected virtual void FileListBox_CursorChange(object sender, OBFileList.SelectEventArgs e)
        {
            if (e.m_SelectItem >= 0)
            {
                // Only file rows copy their name into the name box; directory rows leave it
                // unchanged.
                if (FileListBox.GetItemType(e.m_SelectItem) == "File")
                {
                    TxtFileName.Text = FileListBox.GetFileName(e.m_SelectItem);
                }
            }
            FileStatus.Text = GetStatusText(e.m_SelectItem);
        }

        protected virtual void FileListBox_OnFileSelected(object sender, OBFileList.SelectEventArgs e)
        {
            // Opening a file row runs ProcessInput, which closes the form. The subdirectory check
            // and status update below still run afterwards.
            if (FileListBox.GetItemType(e.m_SelectItem) == "File")
            {
                ProcessInput();
            }
            if (FileListBox.FileIndex < FileListBox.SubDirsCount)
            {
                FileListBox.Focus();
                SelectedDirPath = FileListBox.InnerDirPath;
                TxtLocation.Text = SelectedDirPath;
            }
            FileStatus.Text = GetStatusText(e.m_SelectItem);
        }

        protected virtual void ProcessInput()
        {
            // Takes the name from the text box rather than the list, so a preset name is returned
            // even when no row was chosen.
            SelectedFileName = TxtFileName.Text;
            FileDialogBox.SelectedFileName = SelectedFileName;
            FileDialogBox.SelectedDirPath = SelectedDirPath;
            Deinit();
        }

        public virtual void OBDriverList_OnDriverSelected(object sender, OBDriverList.SelectEventArgs e)
        {
            try
            {
                string selectDevice = e.SelectDevice;
                const string INTERNAL_DISK = "Internal Disk";
                #region Net
                // The network entry is accepted only while NetDir.API.bConnect is true, and is
                // then mapped to the \NETWORK\CNC path.
                if (Str.Equ(selectDevice, "\\NETWORK"))
                {
                    if (!NetDir.API.bConnect)
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::FileMgr::DirNotExist"), ResMap.Lookup("MMI::FileMgr::Title"));
                        return;
                    }
                    selectDevice = "\\NETWORK\\CNC";
                }
                #endregion
                else if (selectDevice != INTERNAL_DISK && !IO.Directory.Exists(selectDevice))
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::FileMgr::DirNotExist"), ResMap.Lookup("MMI::FileMgr::Title"));
                    return;
                }
                if (selectDevice == INTERNAL_DISK)
                {
                    Install_Backup.SB.bInternalDisk = true;
                }
                else
                {
                    Install_Backup.SB.bInternalDisk = false;
                }
                // Sets the index to the file list, which receives focus at the end, so the next
                // Tab moves to the device list (index 1).
                m_nCurrentControl = 0;
                FileListBox.DirPath = selectDevice;
                if (selectDevice == INTERNAL_DISK)
                {
                    // Called after DirPath is assigned, and only for the internal disk entry.
                    FileListBox.SetToRestoreInternalDisk();
                }
                FileStatus.Text = GetStatusText(-1);
                TxtLocation.Text = selectDevice;
                SelectedDirPath = selectDevice;
                m_nDiskFreeSpace = Disk.GetFreeSpace(selectDevice);
                FileListBox.SetFocus();
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Closing with OK makes ShowDialog return DialogResult.OK.
        /// </summary>
        protected virtual void Deinit()
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        protected virtual void SelectCancel()
        {
            // Clears both shared values so a caller reading FileDialogBox after a cancel sees
            // empty strings.
            FileDialogBox.SelectedFileName = "";
            FileDialogBox.SelectedDirPath = "";
            DialogResult = DialogResult.Cancel;
            Close();
        }

        protected virtual void TxtFileName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                ProcessInput();
            }
        }

        protected virtual void Btn_Ok_Click(object sender, EventArgs e)
        {
            if (StopScreenSaver != null)
            {
                StopScreenSaver();
            }
            ProcessInput();
        }

        protected virtual void Btn_Cancel_Click(object sender, EventArgs e)
        {
            if (StopScreenSaver != null)
            {
                StopScreenSaver();
            }
            SelectCancel();
        }

        #endregion Event

        #region Key not Handled

        protected virtual void Btn_Esc()
        {
            SelectCancel();
        }
        #endregion

        #region Private Function

        /// <summary>
        /// The hint suffix on the title depends on the keyboard type. The location box and
        /// SelectedDirPath receive the trimmed path.
        /// </summary>
        private void CommonLayout(string BoxTitle, string FilePath, string Filter, string SaveDefualtName, bool MultiSelected, int x, int y)
        {
            if (Machine.is8KeyFenu || Machine.isFenuType2)
            {
                Text = BoxTitle + " " + ResMap.Lookup("MMI::Common::DialogHint");
            }
            else
            {
                Text = BoxTitle + " " + ResMap.Lookup("MMI::Common::DialogHintKey5");
            }
            Location = new Point(x, y);

            FileListBox.MultiSelected = MultiSelected;
            // Drops one trailing backslash when the path is longer than one character, e.g.
            // "D:\Data\" becomes "D:\Data"; a lone "\" is kept.
            if (FilePath.Length > 1)
            {
                if (FilePath.Substring(FilePath.Length - 1, 1) == "\\")
                {
                    FilePath = FilePath.Substring(0, FilePath.Length - 1);
                }
            }

            FileListBox.SetPathFilter(FilePath, Filter);
            FileListBox.RefreshFileList();
            TxtLocation.Text = FilePath;
            SelectedDirPath = FilePath;
            TxtFilter.Text = Filter;
            LabFileNameTitle.Location = new Point (108, ClientSize.Height - 80);
            TxtFileName.Location = new Point(108, ClientSize.Height - 50);
            TxtFileName.Size = new Size(400, 25);

            LabFileNameTitle.Visible = true;
            TxtFileName.Visible = true;

            // The name box is hidden for the operation-log export title, detected by comparing
            // against the localized title string.
            if (BoxTitle == ResMap.Lookup("MMI::OPLog::Export"))
            {
                LabFileNameTitle.Visible = false;
                TxtFileName.Visible = false;
            }

            Btn_Ok.Location = new Point(570, ClientSize.Height - 80);
            Btn_Cancel.Location = new Point(570, ClientSize.Height - 53);
            if (SaveDefualtName.Length != 0)
            {
                TxtFileName.Text = SaveDefualtName;
            }

            DeviceListBox.RefreshDeviceStatus();
        }

        /// <summary>
        /// KeyPreview lets the form's KeyDown and KeyUp handlers see keys before the focused
        /// control. Each label and button falls back to English text when its resource lookup is
        /// empty.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();

            MaximizeBox = false;
            MinimizeBox = false;

            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            AutoScroll = true;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new Size(660, 383);
            Name = "Frm_FileDialog";
            Text = "File Dialog";

            KeyPreview = true;
            Load += Frm_FileDialog_Load;

            KeyDown += Frm_FileDialog_KeyDown;
            KeyUp += Frm_FileDialog_KeyUp;
            MouseMove += ScreenSaver_MouseMove;
            KeyDown += ScreenSaver_KeyDown;
            Disposed += Frm_FileDialog_Disposed;

            m_LabLocationTitle.Location = new Point(5, 2);
            m_LabLocationTitle.Size = new Size(95, 25);
            if(ResMap.Lookup("MMI::FileMgr::DirPath").Length == 0)
            {
                m_LabLocationTitle.Text = "Look in: ";
            }
            else
            {
                m_LabLocationTitle.Text = ResMap.Lookup("MMI::FileMgr::DirPath");
            }
            m_LabLocationTitle.Font = new Font(MMIConfig.DefAppFontType, 12, FontStyle.Regular);
            Controls.Add(m_LabLocationTitle);

            TxtLocation.Location = new Point(100, 0);
            TxtLocation.Size = new Size(358, 25);
            TxtLocation.Text = "";            
            TxtLocation.KeyUp += TxtLocation_KeyDown;
            TxtLocation.KeyUp += ScreenSaver_KeyDown;
            TxtLocation.Font = new Font(MMIConfig.DefAppFontType, 12, FontStyle.Regular);
            TxtLocation.TabIndex = 4;
            Controls.Add(TxtLocation);

            m_LabFilterTitle.Location = new Point(463, 2);
            m_LabFilterTitle.Size = new Size(95, 25);
            if(ResMap.Lookup("MMI::FileMgr::Filter").Length == 0)
            {
                m_LabFilterTitle.Text = "Filter: ";
            }
            else
            {
                m_LabFilterTitle.Text = ResMap.Lookup("MMI::FileMgr::Filter");
            }
            m_LabFilterTitle.Font = new Font(MMIConfig.DefAppFontType, 12, FontStyle.Regular);
            Controls.Add(m_LabFilterTitle);

            TxtFilter.Location = new Point(558, 0);
            TxtFilter.Size = new Size(100, 25);
            TxtFilter.TabIndex = 5;
            TxtFilter.Text = "*.*";
            TxtFilter.KeyDown += TxtFilter_KeyDown;
            TxtFilter.KeyDown += ScreenSaver_KeyDown;
            TxtFilter.Font = new Font(MMIConfig.DefAppFontType, 12, FontStyle.Regular);
            Controls.Add(TxtFilter);

            DeviceListBox.ForeColor = Color.Black;
            DeviceListBox.BackColor = Color.White;
            DeviceListBox.TabIndex = 2;
            DeviceListBox.Location = new Point (0, 27);
            DeviceListBox.Size = new Size(100, ClientSize.Height-50);
            DeviceListBox.OnDriverSelected += OBDriverList_OnDriverSelected;
            Controls.Add(DeviceListBox);

            FileListBox.ForeColor = Color.Black;
            FileListBox.BackColor = Color.White;
            FileListBox.ShowItemImage = true;
            FileListBox.ShowExtName = true;
            FileListBox.TabIndex = 1;
            FileListBox.Location = new Point (100, 27);
            FileListBox.Size = new Size(ClientSize.Width - 103, ClientSize.Height - 80);
            FileListBox.OnFileSelected += FileListBox_OnFileSelected;
            FileListBox.CursorChange += FileListBox_CursorChange;
            FileListBox.CursorChange += ScreenSaver_KeyDown;
            FileListBox.ChangeToExternalControl += ControlFocusToDevice;
            FileListBox.ShowSubDir = true;
            Controls.Add(FileListBox);
            
            LabFileNameTitle.Location = new Point(110, ClientSize.Height - 85);
            LabFileNameTitle.Size = new Size(100, 25);
            if(ResMap.Lookup("MMI::FileMgr::Name").Length == 0)
            {
                LabFileNameTitle.Text = "File Name: ";
            }
            else
            {
                LabFileNameTitle.Text = ResMap.Lookup("MMI::FileMgr::Name");
            }
            LabFileNameTitle.Font = new Font(MMIConfig.DefAppFontType, 12, FontStyle.Regular);
            Controls.Add(LabFileNameTitle);

            TxtFileName.Location = new Point(110, ClientSize.Height-58);
            TxtFileName.Size = new Size(400, 25);
            TxtFileName.TabIndex = 0;
            TxtFileName.Text = "";
            TxtFileName.KeyDown += TxtFileName_KeyDown;
            TxtFileName.Font = new Font(MMIConfig.DefAppFontType, 12, FontStyle.Regular);
            Controls.Add(TxtFileName);
            
            Btn_Ok.Location = new Point(570,ClientSize.Height -85);
            Btn_Ok.Size = new Size(70, 25);
            if (ResMap.Lookup("MMI::Common::BtnOK").Length == 0)
            {
                Btn_Ok.Text = "Ok";
            }
            else
            {
                Btn_Ok.Text = ResMap.Lookup("MMI::Common::BtnOK");
            }
            Btn_Ok.TabIndex = 6;
            Btn_Ok.Click += Btn_Ok_Click;
            Controls.Add(Btn_Ok);

            Btn_Cancel.Location = new Point(570,ClientSize.Height-58);
            Btn_Cancel.Size = new Size(70, 25);
            Btn_Cancel.TabIndex = 7;
            if (ResMap.Lookup("MMI::Common::BtnCancel").Length == 0)
            {
                Btn_Cancel.Text = "Cancel";
            }
            else
            {
                Btn_Cancel.Text = ResMap.Lookup("MMI::Common::BtnCancel");
            }
            Btn_Cancel.Click += Btn_Cancel_Click;
            Controls.Add(Btn_Cancel);

            FileStatus.Location = new Point(100, ClientSize.Height - 50);
            FileStatus.Size = new Size(ClientSize.Width - 103, 25);
            FileStatus.TabStop = false;
            FileStatus.BackColor = Color.White;
            Controls.Add(FileStatus);
            
            ResumeLayout(false);
        }


        private void FocusToControl()
        {
            // Indexes outside 0..5 move no focus.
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
            }
        }

        /// <summary>
        /// Repeats the label and button lookups from InitializeComponent, with the same English
        /// fallbacks, when the language changes.
        /// </summary>
        private void Param_DoLanguageChange()
        {
            if(ResMap.Lookup("MMI::FileMgr::DirPath").Length == 0)
            {
                m_LabLocationTitle.Text = "Look in: ";
            }
            else
            {
                m_LabLocationTitle.Text = ResMap.Lookup("MMI::FileMgr::DirPath");
            }
            if (ResMap.Lookup("MMI::FileMgr::Filter").Length == 0)
            {
                m_LabFilterTitle.Text = "Filter: ";
            }
            else
            {
                m_LabFilterTitle.Text = ResMap.Lookup("MMI::FileMgr::Filter");
            }
            if (ResMap.Lookup("MMI::FileMgr::Name").Length == 0)
            {
                LabFileNameTitle.Text = "File Name: ";
            }
            else
            {
                LabFileNameTitle.Text = ResMap.Lookup("MMI::FileMgr::Name");
            }
            if (ResMap.Lookup("MMI::Common::BtnOK").Length == 0)
            {
                Btn_Ok.Text = "Ok";
            }
            else
            {
                Btn_Ok.Text = ResMap.Lookup("MMI::Common::BtnOK");
            }
            if (ResMap.Lookup("MMI::Common::BtnCancel").Length == 0)
            {
                Btn_Cancel.Text = "Cancel";
            }
            else
            {
                Btn_Cancel.Text = ResMap.Lookup("MMI::Common::BtnCancel");
            }
        }

        private void Frm_FileDialog_Disposed(object sender, EventArgs e)
        {
            // Unsubscribing stops the event source from holding this form and from updating its
            // disposed labels.
            Machine.Param.DoLanguageChange -= Param_DoLanguageChange;
        }
        #endregion
    }
}
