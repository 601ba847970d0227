/*
 * Shows a full-window tips page inside an embedded browser and responds to the menu actions that
 * bring it up. ProcessAction makes the screen visible. For backup and system-file tips it also
 * loads a page and clears that page's nine caption rows through SetLayout. The backup-and-select
 * action instead runs the backup dialog and moves the soft-key menu according to the result.
 * On_Init creates the browser, and OnResize keeps it filling the client area.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    class Scr_SimpleTips : ScreenBase
    {
        #region 【Structure】
        /// <summary>
        /// Pairs nine browser property keys with the text to put in them. A fresh instance holds
        /// empty text for every row, so passing one clears all nine captions.
        /// </summary>
        public class LayoutInfo
        {
            public String strFirstName = "Lab_FirstRow.Caption";
            public String strSecondName = "Lab_SecondRow.Caption";
            public String strThirdName = "Lab_ThirdRow.Caption";
            public String strFourthName = "Lab_FourthRow.Caption";
            public String strFifthName = "Lab_FifthRow.Caption";
            public String strSixthName = "Lab_SixthRow.Caption";
            public String strSeventhName = "Lab_SeventhRow.Caption";
            public String strEighthName = "Lab_EighthRow.Caption";
            public String strNinthName = "Lab_NinthRow.Caption";

            public String strFirst = "";
            public String strSecond = "";
            public String strThird = "";
            public String strFourth = "";
            public String strFifth = "";
            public String strSixth = "";
            public String strSeventh = "";
            public String strEighth = "";
            public String strNinth = "";
        }
        #endregion
        #region Field
        private OCBrowser m_ocbSmpleTips;
        #endregion
        #region 【Constructor】
        public Scr_SimpleTips()
            : base()
        {
            CreateScreen();
            LoadScreen();
        }
        #endregion
        #region 【Action Method】
        protected internal override void ProcessAction(Object sender, ActionEventArgs e)
        {
            if (null == e)
                return;

            LayoutInfo info = new LayoutInfo();
            switch (e.Action)
            {
                case "DoShowBackupTips":
                    setScreenShow();
                    // The info object is new and empty, so the loaded page is shown with blank row
                    // captions.
                    SetLayout(Paths.Res.RePath(@"\Common\AppData\BackupTips.xml"), info);
                    break;
                case "DoShowSysFileTips":
                    setScreenShow();
                    SetLayout(Paths.Res.RePath(@"Screen\SysFileMgr\Brw_SysFileMgr_Tips.xml"), info);
                    break;
                case "DoShowUserBackupTips":
                // These actions only make the screen visible and keep whatever page the browser
                // last loaded.
                case "DoI_SysFileQueryTips":
                case "DoSelectBootPicture":
                    setScreenShow();
                    break;
                case "DoBackSysAndSelectAll":
                    // A confirmed backup raises the user-backup tips action and moves the menu to
                    // the completion item. A cancelled dialog moves the menu to "..".
                    if (DialogResult.OK == FileDialogBox.ShowBackup(ResMap.Lookup("MMI::Backup::MsgTitle"), MMIApi.GetParamExternalDevice(), "", ""))
                    {
                        this.RaiseBrowserAction(this, new ActionEventArgs("DoShowUserBackupTips"));
                        Sys.ActionCenter.ChangeFenu("SelectItem_UserBackupCompelete");
                    }
                    else
                    {
                        Sys.ActionCenter.ChangeFenu("..");
                    }
                    break;
            }
        }
        #endregion

        #region Method

        /// <summary>
        /// The page must be loaded first so the property writes land on the new page's components.
        /// Each key names a component and a property, such as "Lab_FirstRow.Caption".
        /// </summary>
        public void SetLayout(string szFileName, LayoutInfo nLayoutArrange)
        {
            m_ocbSmpleTips.LoadPage(szFileName, true);
            m_ocbSmpleTips.ComponentProperty[nLayoutArrange.strFirstName] = nLayoutArrange.strFirst;
            m_ocbSmpleTips.ComponentProperty[nLayoutArrange.strSecondName] = nLayoutArrange.strSecond;
            m_ocbSmpleTips.ComponentProperty[nLayoutArrange.strThirdName] = nLayoutArrange.strThird;
            m_ocbSmpleTips.ComponentProperty[nLayoutArrange.strFourthName] = nLayoutArrange.strFourth;
            m_ocbSmpleTips.ComponentProperty[nLayoutArrange.strFifthName] = nLayoutArrange.strFifth;
            m_ocbSmpleTips.ComponentProperty[nLayoutArrange.strSixthName] = nLayoutArrange.strSixth;
            m_ocbSmpleTips.ComponentProperty[nLayoutArrange.strSeventhName] = nLayoutArrange.strSeventh;
            m_ocbSmpleTips.ComponentProperty[nLayoutArrange.strEighthName] = nLayoutArrange.strEighth;
            m_ocbSmpleTips.ComponentProperty[nLayoutArrange.strNinthName] = nLayoutArrange.strNinth;
        }
        #endregion

        #region 【Private Method】
        protected override void On_Init()
        {
            // The browser is sized to the screen's current size, and then ClientSize is set to the
            // laid-out 800 by 470. If that changes the size, OnResize refits the browser to the
            // client rectangle.
            m_ocbSmpleTips = new OCBrowser();
            Controls.Add(m_ocbSmpleTips);
            m_ocbSmpleTips.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbSmpleTips.Location = ReLayout.Point(0, 0);
            m_ocbSmpleTips.Size = new Size(Width, Height);
            ClientSize = ReLayout.Size(800, 470);
        }

        protected override void OnResize(EventArgs e)
        {
            Rectangle rect = GetClientRect();
            // Skips layout when a resize arrives before On_Init has created the browser.
            if (m_ocbSmpleTips != null)
            {
                m_ocbSmpleTips.Location = ReLayout.Point(rect.X, rect.Y);
                m_ocbSmpleTips.Size = ReLayout.Size(rect.Width, rect.Height);
            }
            base.OnResize(e);
        }

        private void CreateScreen()
        {
            ScreenName = "Scr_SimpleTips";
            // The help file is keyed by the screen name.
            m_szHelpFile = ScreenName;
        }
        #endregion
    }
}
