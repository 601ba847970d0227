using System.IO;
using Calleno.MMICommon.Install_Backup;

namespace Calleno.MMICommon.Dialog
{
    /// <summary>
    /// File dialog for picking an install package: the filter (package_*.zip by default) is
    /// fixed, and the chosen file is handed back as FileDialogBox.SelectPkg too.
    /// </summary>
    internal class Frm_InstallFileDialog : Frm_FileDialog
    {
        public Frm_InstallFileDialog()
        {
        }

        protected override void MyLayout(string SaveDefualtName)
        {
            base.MyLayout(SaveDefualtName);
            TxtFilter.Enabled = false;
        }

        protected override void ProcessInput()
        {
            SelectedFileName = TxtFileName.Text;
            // Nothing happens until a package file has been chosen.
            if (string.IsNullOrEmpty(SelectedFileName) || !File.Exists(SelectedDirPath + "\\" + SelectedFileName))
            {
                return;
            }
            FileDialogBox.SelectPkg = new Package(SelectedDirPath + "\\" + SelectedFileName);
            base.ProcessInput();
        }
    }
}
