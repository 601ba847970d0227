/*
 * Shows a popup list of NC program files under the NC directory, one subfolder level deep, with a
 * title label giving the current path and free disk space. The constructor sets size, position and
 * the two actions. On_Init builds the label and the list, and OnResize stacks the list under the
 * label. m_szSelectSubFolder holds the selection state: picking ".." clears it, picking a folder
 * stores its name, and picking a file joins it into a full path for MMIApi.SelectMainProgram.
 * On_Show rebuilds the title from the same field, so a chosen subfolder persists between showings.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.OBControl;
namespace Calleno.MMICommon
{
    class Scr_FileSel : ScreenBase 
    {
        OCLabel m_oclFileMgrTitle;
        OBFileList m_OBFileList;
        /// <summary>
        /// Name of the subfolder picked in the list, or CallenoVacant while the NC directory itself
        /// is current; it decides both the title text and the program path built on file selection.
        /// </summary>
        string m_szSelectSubFolder = CustomApi.CallenoVacant;
        #region public-method
        public Scr_FileSel()
        {
            CreateScreen();
        }
        #endregion
        #region override-metod

        protected internal override void SetChildFocus()
        {
            m_OBFileList.SetFocus();
        }

        protected override void On_Init()
        {
            m_oclFileMgrTitle = new Calleno.OpenCNC.Forms.OCLabel();
            m_OBFileList = new OBFileList();
            m_oclFileMgrTitle.Font = new Font(MMIConfig.DefAppFontType,  12f *  (float)MMIConfig.ScreenStretch, FontStyle.Regular);
m_oclFileMgrTitle.Location = MMICommon.Tools.ReLayout.Point(0, 0);
m_oclFileMgrTitle.Size = MMICommon.Tools.ReLayout.Size(800, 25);
m_oclFileMgrTitle.BorderStyle = BorderStyle.Fixed3D;
m_oclFileMgrTitle.Text = "";
m_oclFileMgrTitle.BackColor = Color.White;
m_oclFileMgrTitle.ForeColor = Color.Black;
m_OBFileList.BackColor = Color.White;
m_OBFileList.Location = new System.Drawing.Point(0, 0);
// This whole-screen size is provisional; the OnResize call at the end of On_Init replaces it with
// the area below the title label.
m_OBFileList.Size = new System.Drawing.Size(this.Width, this.Height);
m_OBFileList.ShowItemImage = true;
m_OBFileList.ShowSubDir = true;
m_OBFileList.SubDirLevelCnt = 1;
m_OBFileList.OnFileSelected += new OBFileList.OnFileSelectedEventHandler(OB_FileList_OnFileSelected);
m_OBFileList.isMarkMulti = Machine.isEnableAxesGroup;
m_OBFileList.SetPathFilter(Paths.CncDir.NC, MMIConfig.ScrMonitor_FileType);
if (Machine.isEnableAxesGroup)
	m_OBFileList.AddMultiCol();
Controls.Add(m_oclFileMgrTitle);
Controls.Add(m_OBFileList);
// Lays the controls out now that they exist, since OnResize skips any control that is still null.
OnResize(null);
        }

        protected override void On_Show()
        {
            string LstDirInfo = "";
            PutTitleString(ResMap.Lookup("MMI::AssignMain::FormTitle"));
            if (Machine.isRecordModeEnabled == true)
            {
                m_OBFileList.MarkItemType = OBFileList.EMarkItemType.PlayModeRecordFile;
            }
            m_OBFileList.RefreshFileList();

            if (m_szSelectSubFolder == CustomApi.CallenoVacant)
            {
                // Free space is divided by 1000 before the KB suffix, so 2,500,000 shows as
                // 2500KB.
                LstDirInfo = m_OBFileList.DirPath + "    " + ResMap.Lookup("MMI::Program::RestSpace") + ": " + ((Tools.Disk.GetFreeSpace(Paths.CncDir.NC) / 1000)).ToString() + "KB";
            }
            else
            {
                LstDirInfo = m_OBFileList.DirPath + @"\" + m_szSelectSubFolder + "    " + ResMap.Lookup("MMI::Program::RestSpace") + ": " + ((Tools.Disk.GetFreeSpace(Paths.CncDir.NC) / 1000)).ToString() + "KB";
            }
            m_oclFileMgrTitle.Text = LstDirInfo;
            m_OBFileList.SetFocus();
        }
        protected override void OnResize(EventArgs e)
        {
            // Title height scales with ScreenStretch and the int cast truncates: at 1.5 it is 37,
            // so the list starts 37 pixels down and is 37 shorter than the client area.
            Rectangle ScreenArea = GetClientRect();
            // The null checks let this run before On_Init has created the controls, because
            // setting the size in CreateScreen can already trigger it.
            if (m_oclFileMgrTitle != null)
            {
                m_oclFileMgrTitle.Location = new Point(ScreenArea.X, ScreenArea.Y);
                m_oclFileMgrTitle.Size = new Size(ScreenArea.Width, (int)(25 * MMIConfig.ScreenStretch));
            }
            if (m_OBFileList != null)
            {
                m_OBFileList.Location = new Point(ScreenArea.X, ScreenArea.Y + (int)(25 * MMIConfig.ScreenStretch));
                m_OBFileList.Size = new Size(ScreenArea.Width, ScreenArea.Height - (int)(25 * MMIConfig.ScreenStretch));
            }
            base.OnResize(e);
        }
        #endregion

        #region Private-medhod

        private void CreateScreen()
        {
            ClientSize = MMICommon.Tools.ReLayout.Size(724, 410);
            this.ScreenName = "FileSel";
            this.CloseButtonVisible = false;
            base.SetPopupbase(true);
            this.Location = MMICommon.Tools.ReLayout.Point(50, 50);
            this.Size = MMICommon.Tools.ReLayout.Size(700, 455);
            AddAction("DoSelectMainProg", SelectMainProg);
            AddAction("ExitSelectMainProg", DoExitSelectMainProgram);
            this.m_szHelpFile = this.ScreenName;
        }

        private void SelectMainProg(object sender, EventArgs e)
        {
            RaiseChangeFenu("SelectMainProg");
            RaiseSwitchScreen();
        }

        private void DoExitSelectMainProgram(object sender, EventArgs e)
        {
            // DNC data is reset only when CurrentExeProgram(1) reports neither NETDNC nor FILEDNC;
            // in every case the screen then goes back.
            if(Cnc.State.CurrentExeProgram(1)!="NETDNC" && Cnc.State.CurrentExeProgram(1)!="FILEDNC")
            {
                RaiseBrowserAction(this, new ActionEventArgs("ResetDNCData"));
            }

            RaiseBackPreScreen();
        }

        private void OB_FileList_OnFileSelected(object sender, OBFileList.SelectEventArgs e)
        {
            if (e.m_SelectItem == 0) // ".." folder
            {
                // Clearing the subfolder returns the title and any later file path to the NC
                // directory itself.
                m_szSelectSubFolder = CustomApi.CallenoVacant;
                m_oclFileMgrTitle.Text = m_OBFileList.DirPath + "    " + ResMap.Lookup("MMI::Program::RestSpace") + ": " + ((Tools.Disk.GetFreeSpace(Paths.CncDir.NC) / 1000)).ToString() + "KB";
                return;
            }
            else if (e.m_SelectItem < m_OBFileList.SubDirsCount) // dir
            {
                // Items after index 0 and below SubDirsCount are folders: with SubDirsCount 3,
                // items 1 and 2 land here and items 3 onward fall through to file handling.
                m_szSelectSubFolder = m_OBFileList.GetFileName(e.m_SelectItem);
                m_oclFileMgrTitle.Text = m_OBFileList.DirPath + @"\" + m_szSelectSubFolder + "    " + ResMap.Lookup("MMI::Program::RestSpace") + ": " + ((Tools.Disk.GetFreeSpace(Paths.CncDir.NC) / 1000)).ToString() + "KB";
                return;
            }

            // file
            string fileName = m_OBFileList.GetFileName(e.m_SelectItem);
            string fullFileName = "" ;

            if (m_szSelectSubFolder == CustomApi.CallenoVacant)
            {
                fullFileName = Paths.CncDir.NC + @"\" + fileName;
            }
            else
            {
                // With subfolder A and file B the path is the NC directory, A, then B, joined by
                // backslashes; a folder pick replaces the name rather than appending, so only one
                // level is added.
                fullFileName = Paths.CncDir.NC + @"\" + m_szSelectSubFolder + @"\" + fileName;
            }
            
            // A failed selection leaves the stored subfolder and the screen unchanged.
            if (MMIApi.SelectMainProgram(fullFileName, fileName) == false)
            {
                return;
            }

            // The subfolder is published only after success; for a top-level file it is
            // CallenoVacant.
            Calleno.OpenCNC.Cnc.NcSubDirProgName = m_szSelectSubFolder;
            RaiseChangeFenu("..");
            RaiseBrowserAction(this, new ActionEventArgs("ReloadProgAndSimu"));
        }
        #endregion
    }
}
