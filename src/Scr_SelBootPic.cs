/*
 * Lets the operator pick a .bmp file from the location MMIApi.GetParamExternalDevice gives,
 * preview it, and then install it as the boot picture. Selecting clears the stored path first, so
 * a cancelled or unreadable pick leaves DoUpdateBootPicture with nothing to write; only a picture
 * the preview accepted is kept. Updating stages the file as BootPicture\Bootcepc.bmp under the
 * user temp folder, hands that folder to the boot-picture copier, then deletes the folder and
 * returns to the previous screen.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.BackupRestore;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Boot picture screen of the enabled list: DoSelectBootPicture picks a bitmap, which
    /// Scr_PreviewPic shows with its query; DoUpdateBootPicture writes it as the boot picture
    /// through the BootPicture item's copier (BootPicDipoleCopy over the PC-client link, else
    /// BootPicCopy), as a restore of that item does.
    /// </summary>
    internal class Scr_SelBootPic : ScreenBase
    {
        private Scr_SimpleTips m_scrSimpleTips = new Scr_SimpleTips();
        private Scr_PreviewPic m_scrPreviewPic = new Scr_PreviewPic();
        private string m_szPicture = "";

        public Scr_SelBootPic()
        {
            ScreenName = "SelBootPic";
            m_szHelpFile = ScreenName;
            // Both sub-screens start hidden, and OnResize stretches them over the whole screen.
            foreach (ScreenBase scr in new ScreenBase[] { m_scrSimpleTips, m_scrPreviewPic })
            {
                scr.Visible = false;
                Controls.Add(scr);
            }
            AddAction("DoSelectBootPicture", DoSelectBootPicture);
            AddAction("DoUpdateBootPicture", DoUpdateBootPicture);
        }

        protected override void OnResize(EventArgs e)
        {
            foreach (ScreenBase scr in new ScreenBase[] { m_scrSimpleTips, m_scrPreviewPic })
            {
                scr.Location = new Point(0, 0);
                scr.Size = new Size(Width, Height);
            }
            base.OnResize(e);
        }

        private void DoSelectBootPicture(object sender, ActionEventArgs e)
        {
            RaiseSwitchScreen();
            m_scrSimpleTips.ProcessAction(sender, e);
            m_szPicture = "";
            if (FileDialogBox.ShowOpen(ResMap.Lookup("MMI::UpdateBootPic::Title"), MMIApi.GetParamExternalDevice(), "*.bmp") != DialogResult.OK)
            {
                RaiseChangeFenu("..");
                return;
            }
            try
            {
                // SetPicturePath throwing ArgumentException means the file could not be taken as a
                // picture; the path is then not stored.
                m_scrPreviewPic.SetPicturePath(FileDialogBox.SelectedDirPath + "\\" + FileDialogBox.SelectedFileName);
            }
            catch (ArgumentException)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::UpdateBootPic::FileReadFail"));
                RaiseChangeFenu("..");
                return;
            }
            m_szPicture = FileDialogBox.SelectedDirPath + "\\" + FileDialogBox.SelectedFileName;
            m_scrPreviewPic.setScreenShow();
        }

        private void DoUpdateBootPicture(object sender, ActionEventArgs e)
        {
            if (m_szPicture.Length == 0)
                return;
            string szDir = Paths.Dir.UserTmp;
            Disk.Dir.CheckAndCreate(szDir + "\\BootPicture");
            Disk.File.CopyFile(m_szPicture, szDir + @"\BootPicture\Bootcepc.bmp", false, true);
            // The copier is built with an empty path list and given szDir, the folder that holds
            // the staged BootPicture subfolder.
            BackupItem.BootPicCopyFunc(new List<PathPair>()).CopyZipDataTo(szDir, "");
            // Removes the whole user temp folder, not only the BootPicture subfolder.
            Disk.Dir.CheckAndRemove(szDir);
            RaiseBackPreScreen();
        }
    }
}
