/*
 * Shows the controller's modal file dialogs and returns the DialogResult each one ends with. A
 * single Frm_FileDialog, built once by the static constructor, serves every ShowOpen overload and
 * is laid out again before each ShowDialog. The backup, restore, save, install and directory forms
 * are instead created per call, wired, shown, then closed and disposed. All forms get the
 * screen-saver stop hook and the MMIApi key capture handlers, and the per-call forms also borrow a
 * handler from the shared one, so it must exist first. Without caller coordinates, forms are
 * centred horizontally and placed 30 pixels above vertical centre.
 */
using System;
using System.Windows.Forms;
using System.IO;
using Calleno.MMICommon.Dialog;
using Calleno.MMICommon.Install_Backup;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    /// <summary>
    /// To Use File Dialog Box
    /// </summary>
    internal class FileDialogBox
    {
        /// <summary>
        /// Public static slots shared with the rest of the program for the chosen file, folder and
        /// comment; no method in this class reads or writes them, so they keep whatever value was
        /// last stored elsewhere.
        /// </summary>
        public static string SelectedFileName = "";
        public static string SelectedDirPath = "";
        public static string FileComment = "";
        /// <summary>
        /// Stays null until some other code assigns a package.
        /// </summary>
        public static Package SelectPkg = null;
        /// <summary>
        /// The one shared open-file form; it is created once and never closed or disposed here, so
        /// the same form object is reused and laid out afresh by every ShowOpen call.
        /// </summary>
        static Frm_FileDialog m_FileDialogBox = null;
        
        /// <summary>
        /// Init File Dialog
        /// </summary>
        static FileDialogBox()
        {
            // A static constructor runs before any static member of the class is used, so
            // m_FileDialogBox is already built when a Show method runs or when the per-call
            // dialogs attach its handler.
            InitFileDialog();
        }
        
        /// <summary>
        /// Initialize File Dialog
        /// </summary>
        static void InitFileDialog()
        {
            // The null guard keeps a single instance and stops the handlers from being attached
            // twice if this is reached again.
            if (m_FileDialogBox == null)
            {
                m_FileDialogBox = new Frm_FileDialog();
                m_FileDialogBox.StopScreenSaver += Sys.ScreenSaver.Stop;
                // KeyPreview lets the form see key presses before the focused control does, which
                // is what routes them to the handlers attached below.
                m_FileDialogBox.KeyPreview = true;
                // Handlers run in the order attached: the common MMIApi capture first, then the
                // local function-key check.
                m_FileDialogBox.KeyDown += new KeyEventHandler(MMIApi.CaptureForm_KeyDown);
                m_FileDialogBox.KeyDown += m_FileDialogBox_KeyDown;
                m_FileDialogBox.KeyUp += new KeyEventHandler(MMIApi.CaptureForm_KeyUp);

            }
        }

        /// <summary>
        /// Use this function to show the open file dialog
        /// </summary>
        /// <returns></returns>
        public static DialogResult ShowOpen()
        {
            // Parameterless form: localized title from the resource key and the CNC NC-program
            // folder; the chain below adds the "*.*" filter and then an empty default name.
            return (ShowOpen(ResMap.Lookup("MMI::FileMgr::Title"),
                            Paths.CncDir.NC));
        }

        /// <summary>
        /// Use this function to show the open file dialog
        /// </summary>
        public static DialogResult ShowOpen(string Title, string FilePath)
        {
            return (ShowOpen(Title, FilePath, "*.*"));
        }
        
        /// <summary>
        /// Use this function to show the open file dialog
        /// </summary>
        public static DialogResult ShowOpen(string Title, string FilePath, string Filter)
        {
            return (ShowOpen(Title, FilePath, Filter, ""));
        }

        /// <summary>
        /// Use this function to show the open file dialog
        /// </summary>
        public static DialogResult ShowOpen(string Title, string FilePath, string Filter, string DefaultName)
        {


            // Centres the form on the primary screen: with a 1024 x 768 screen and a 600 x 400
            // form, x = (1024 - 600) / 2 = 212 and y = (768 - 400) / 2 - 30 = 154; integer
            // division drops any half pixel.
            m_FileDialogBox.SetLayout(Title, FilePath, Filter, DefaultName, false, ((Screen.PrimaryScreen.Bounds.Width - m_FileDialogBox.Width) / 2), ((Screen.PrimaryScreen.Bounds.Height - m_FileDialogBox.Height) / 2) - 30);
            return (m_FileDialogBox.ShowDialog());
        }

        /// <summary>
        /// Use this function to show the open file dialog
        /// </summary>
        public static DialogResult ShowOpen(string Title, string FilePath, string Filter, bool FilterEditable, string DefaultName, bool DefaultNameEditable)
        {

            m_FileDialogBox.SetLayout(Title, FilePath, Filter, DefaultName, false, ((Screen.PrimaryScreen.Bounds.Width - m_FileDialogBox.Width) / 2), ((Screen.PrimaryScreen.Bounds.Height - m_FileDialogBox.Height) / 2) - 30);
            // Same layout as the four-argument overload, then the filter and default-name
            // editability flags are passed through SetLayoutproperty before the form is shown.
            m_FileDialogBox.SetLayoutproperty(FilterEditable, DefaultNameEditable);
            return (m_FileDialogBox.ShowDialog());
        }

        /// <summary>
        /// Use this function to show the open file dialog
        /// </summary>
        public static DialogResult ShowOpen(string Title, string FilePath, string Filter,int x)
        {


            // The caller fixes the left edge; only the vertical position is still computed, and
            // the default name is left empty.
            m_FileDialogBox.SetLayout(Title, FilePath, Filter, "", false, x, ((Screen.PrimaryScreen.Bounds.Height - m_FileDialogBox.Height) / 2) - 30);
            return (m_FileDialogBox.ShowDialog());
        }

        /// <summary>
        /// Use this function to show the open file dialog
        /// </summary>
        public static DialogResult ShowOpen(string Title, string FilePath, string Filter, int x , int y)
        {


            // Both coordinates come straight from the caller, and nothing here keeps the form
            // inside the screen bounds.
            m_FileDialogBox.SetLayout(Title, FilePath, Filter, "", false, x , y );
            return (m_FileDialogBox.ShowDialog());
        }

        /// <summary>
        /// Use this function to show the backup file dialog
        /// </summary>
        public static DialogResult ShowBackup(string Title, string FilePath, string Filter, string DefaultName)
        {
            // Claim Local variable
            DialogResult Result = DialogResult.OK;

            //Claim Package Backup Dlg
            Frm_BackupFileDialog m_BackupFileDlg = new Frm_BackupFileDialog();
            // A new backup form is built on every call, so its handlers are attached fresh each
            // time and none carry over from earlier calls.
            m_BackupFileDlg.StopScreenSaver += Sys.ScreenSaver.Stop;
            //Get The Current Selected Package Type by defult selection
            int i = 0;
            // Only the first entry of the select-item list is checked; when it is true SB.Type is
            // set to SB.SBType.SB_Backup, otherwise SB.Type keeps whatever value it already had.
            if (Scr_SelectItem.GetSelectItemList()[i])
            {
                SB.Type = SB.SBType.SB_Backup;
            }
            m_BackupFileDlg.KeyPreview = true;
            m_BackupFileDlg.KeyDown += new KeyEventHandler(MMIApi.CaptureForm_KeyDown);
            m_BackupFileDlg.KeyUp += new KeyEventHandler(MMIApi.CaptureForm_KeyUp);
            // The shared open form's Frm_FileDialog_KeyDown is attached to this form's KeyUp
            // event; this depends on m_FileDialogBox having been built by the static constructor.
            m_BackupFileDlg.KeyUp += new KeyEventHandler(m_FileDialogBox.Frm_FileDialog_KeyDown);
            m_BackupFileDlg.SetLayout(Title, FilePath, Filter, DefaultName, false, ((Screen.PrimaryScreen.Bounds.Width - m_BackupFileDlg.Width) / 2), ((Screen.PrimaryScreen.Bounds.Height - m_BackupFileDlg.Height) / 2) - 30);
            // ShowDialog blocks until the form closes; a form shown modally is only hidden when it
            // closes, so the explicit Close and Dispose below are what release it.
            Result = m_BackupFileDlg.ShowDialog();
            //Close the Dialog
            m_BackupFileDlg.Close();
            //Dispose the dialog
            m_BackupFileDlg.Dispose();
            return Result;
        }

        /// <summary>
        /// Use this function to show the restore file dialog
        /// </summary>
        public static DialogResult ShowRestore(string Title, string FilePath, string Filter, string DefaultName)
        {
            // Claim Local variable
            DialogResult Result = DialogResult.OK;
            //Claim Package Restore Dlg
            Frm_RestoreFileDialog m_RestoreFileDlg = new Frm_RestoreFileDialog();
            // Restore follows the same per-call create, wire, show and dispose pattern as backup,
            // but leaves SB.Type untouched.
            m_RestoreFileDlg.StopScreenSaver += Sys.ScreenSaver.Stop;
            m_RestoreFileDlg.KeyPreview = true;
            m_RestoreFileDlg.KeyDown += new KeyEventHandler(MMIApi.CaptureForm_KeyDown);
            m_RestoreFileDlg.KeyUp += new KeyEventHandler(MMIApi.CaptureForm_KeyUp);
            m_RestoreFileDlg.KeyUp += new KeyEventHandler(m_FileDialogBox.Frm_FileDialog_KeyDown);
            m_RestoreFileDlg.SetLayout(Title, FilePath, Filter, DefaultName, false, ((Screen.PrimaryScreen.Bounds.Width - m_RestoreFileDlg.Width) / 2), ((Screen.PrimaryScreen.Bounds.Height - m_RestoreFileDlg.Height) / 2) - 30);
            Result = m_RestoreFileDlg.ShowDialog();
            m_RestoreFileDlg.Close();
            m_RestoreFileDlg.Dispose();
            return Result;
        }

        /// <summary>
        /// Use this function to show the save file dialog
        /// </summary>
        public static DialogResult ShowSave(string Title, string FilePath, string Filter, string DefaultName)
        {
            // The OK start value is never returned: ShowDialog's result always overwrites it
            // before the return.
            DialogResult Result = DialogResult.OK;
            Frm_SaveFileDialog m_SaveFileDlg = new Frm_SaveFileDialog();
            m_SaveFileDlg.StopScreenSaver += Sys.ScreenSaver.Stop;
            m_SaveFileDlg.KeyPreview = true;
            m_SaveFileDlg.KeyDown += new KeyEventHandler(MMIApi.CaptureForm_KeyDown);
            m_SaveFileDlg.KeyUp += new KeyEventHandler(MMIApi.CaptureForm_KeyUp);
            m_SaveFileDlg.KeyUp += new KeyEventHandler(m_FileDialogBox.Frm_FileDialog_KeyDown);
            m_SaveFileDlg.SetLayout(Title, FilePath, Filter, DefaultName,  false, ((Screen.PrimaryScreen.Bounds.Width - m_SaveFileDlg.Width) / 2), ((Screen.PrimaryScreen.Bounds.Height - m_SaveFileDlg.Height) / 2) - 30);
            Result = m_SaveFileDlg.ShowDialog();
            m_SaveFileDlg.Close();
            m_SaveFileDlg.Dispose();
            return Result;
        }

        /// <summary>
        /// Use this function to show the save file dialog
        /// </summary>
        public static DialogResult ShowSave(string Title, string FilePath, string Filter, bool FilterEditable, string DefaultName, bool DefaultNameEditable)
        {
            DialogResult Result = DialogResult.OK;
            Frm_SaveFileDialog m_SaveFileDlg = new Frm_SaveFileDialog();
            m_SaveFileDlg.StopScreenSaver += Sys.ScreenSaver.Stop;
            m_SaveFileDlg.KeyPreview = true;
            m_SaveFileDlg.KeyDown += new KeyEventHandler(MMIApi.CaptureForm_KeyDown);
            m_SaveFileDlg.KeyUp += new KeyEventHandler(MMIApi.CaptureForm_KeyUp);
            m_SaveFileDlg.KeyUp += new KeyEventHandler(m_FileDialogBox.Frm_FileDialog_KeyDown);
            m_SaveFileDlg.SetLayout(Title, FilePath, Filter, DefaultName, false, ((Screen.PrimaryScreen.Bounds.Width - m_SaveFileDlg.Width) / 2), ((Screen.PrimaryScreen.Bounds.Height - m_SaveFileDlg.Height) / 2) - 30);
            // This form is new on every call, so the editability flags set here apply only to this
            // one showing.
            m_SaveFileDlg.SetLayoutproperty(FilterEditable, DefaultNameEditable);
            Result = m_SaveFileDlg.ShowDialog();
            m_SaveFileDlg.Close();
            m_SaveFileDlg.Dispose();
            return Result;
        }

        /// <summary>
        /// Use this function to show the save file dialog
        /// </summary>
        public static DialogResult ShowSave(string Title, string FilePath, string Filter, string DefaultName, int x)
        {
            DialogResult Result = DialogResult.OK;
            Frm_SaveFileDialog m_SaveFileDlg = new Frm_SaveFileDialog();
            m_SaveFileDlg.StopScreenSaver += Sys.ScreenSaver.Stop;
            m_SaveFileDlg.KeyPreview = true;
            m_SaveFileDlg.KeyDown += new KeyEventHandler(MMIApi.CaptureForm_KeyDown);
            m_SaveFileDlg.KeyUp += new KeyEventHandler(MMIApi.CaptureForm_KeyUp);
            m_SaveFileDlg.KeyUp += new KeyEventHandler(m_FileDialogBox.Frm_FileDialog_KeyDown);
            // Left edge from the caller; the vertical position is centred minus 30 as in the other
            // overloads.
            m_SaveFileDlg.SetLayout(Title, FilePath, Filter, DefaultName, false, x, ((Screen.PrimaryScreen.Bounds.Height - m_SaveFileDlg.Height) / 2) - 30);
            Result = m_SaveFileDlg.ShowDialog();
            m_SaveFileDlg.Close();
            m_SaveFileDlg.Dispose();
            return Result;
        }

        /// <summary>
        /// Use this function to show the save file dialog
        /// </summary>
        public static DialogResult ShowSave(string Title, string FilePath, string Filter, string DefaultName, int x, int y)
        {
            DialogResult Result = DialogResult.OK;
            Frm_SaveFileDialog m_SaveFileDlg = new Frm_SaveFileDialog();
            m_SaveFileDlg.StopScreenSaver += Sys.ScreenSaver.Stop;
            m_SaveFileDlg.KeyPreview = true;
            m_SaveFileDlg.KeyDown += new KeyEventHandler(MMIApi.CaptureForm_KeyDown);
            m_SaveFileDlg.KeyUp += new KeyEventHandler(MMIApi.CaptureForm_KeyUp);
            m_SaveFileDlg.KeyUp += new KeyEventHandler(m_FileDialogBox.Frm_FileDialog_KeyDown);
            // Both coordinates are used exactly as given.
            m_SaveFileDlg.SetLayout(Title, FilePath, Filter, DefaultName, false, x, y);
            Result = m_SaveFileDlg.ShowDialog();
            m_SaveFileDlg.Close();
            m_SaveFileDlg.Dispose();
            return Result;
        }

        /// <summary>
        /// Use this function to show the install file dialog
        /// </summary>
        public static DialogResult ShowInstall(string Title, string FilePath)
        {
            // The "package_*.zip" pattern is handed to the three-argument overload, which passes
            // it to SetLayout as the filter.
            return (ShowInstall(Title, FilePath, "package_*.zip"));
        }

        /// <summary>
        /// Use this function to show the install file dialog
        /// </summary>
        public static DialogResult ShowInstall(string Title, string FilePath, string Filter)
        {
            DialogResult Result = DialogResult.OK;
            Frm_InstallFileDialog m_InstallFileDlg = new Frm_InstallFileDialog();
            m_InstallFileDlg.StopScreenSaver += Sys.ScreenSaver.Stop;
            m_InstallFileDlg.KeyPreview = true;
            m_InstallFileDlg.KeyDown += new KeyEventHandler(MMIApi.CaptureForm_KeyDown);
            m_InstallFileDlg.KeyUp += new KeyEventHandler(MMIApi.CaptureForm_KeyUp);
            m_InstallFileDlg.KeyUp += new KeyEventHandler(m_FileDialogBox.Frm_FileDialog_KeyDown);
            // The install form gets no default name: an empty string is passed in its place.
            m_InstallFileDlg.SetLayout(Title, FilePath, Filter, "", false, ((Screen.PrimaryScreen.Bounds.Width - m_InstallFileDlg.Width) / 2), ((Screen.PrimaryScreen.Bounds.Height - m_InstallFileDlg.Height) / 2) - 30);
            Result = m_InstallFileDlg.ShowDialog();
            m_InstallFileDlg.Close();
            m_InstallFileDlg.Dispose();
            return Result;
        }


        /// <summary>
        /// Use this function to show the save file dialog (directory only)
        /// </summary>
        public static DialogResult ShowDirectory(string Title, string FilePath, string Filter, string DefaultName)
        {
            DialogResult Result = DialogResult.OK;
            // Same per-call create, show, close and dispose sequence as the other non-shared
            // forms.
            Frm_DirectoryDialog m_DirectoryDialog = new Frm_DirectoryDialog();
            m_DirectoryDialog.StopScreenSaver += Sys.ScreenSaver.Stop;
            m_DirectoryDialog.KeyPreview = true;
            m_DirectoryDialog.KeyDown += new KeyEventHandler(MMIApi.CaptureForm_KeyDown);
            m_DirectoryDialog.KeyUp += new KeyEventHandler(MMIApi.CaptureForm_KeyUp);
            m_DirectoryDialog.KeyUp += new KeyEventHandler(m_FileDialogBox.Frm_FileDialog_KeyDown);
            m_DirectoryDialog.SetLayout(Title, FilePath, Filter, DefaultName, false, ((Screen.PrimaryScreen.Bounds.Width - m_DirectoryDialog.Width) / 2), ((Screen.PrimaryScreen.Bounds.Height - m_DirectoryDialog.Height) / 2) - 30);
            Result = m_DirectoryDialog.ShowDialog();
            //Close Dialog
            m_DirectoryDialog.Close();

            //Dispose Dialog
            m_DirectoryDialog.Dispose();
            return Result;
        }

        /// <summary>
        /// Function-key actions for the shared open form only; it is reached through
        /// m_FileDialogBox_KeyDown, which the per-call forms never attach.
        /// </summary>
        static void GroupFunctionKeyAction(KeyEventArgs e)
        {
            // The case label is the bitwise OR of Keys.NumPad9 and Keys.F17, so ResetCNC runs only
            // when KeyCode equals that combined value; every other key falls through to the empty
            // default.
            switch (e.KeyCode)
            {
                //CNC Reset
                case Keys.NumPad9 | Keys.F17:
                    // Cnc.ResetCNC is called straight from the key handler on the UI thread, and
                    // the dialog is not closed by it.
                    Cnc.ResetCNC();
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Adapts the KeyDown event signature to GroupFunctionKeyAction, which needs only the key
        /// arguments.
        /// </summary>
        static void m_FileDialogBox_KeyDown(object sender, KeyEventArgs e)
        {
            GroupFunctionKeyAction(e);
        }
    }
}
