/*
 * Shows help pages in a browser control that fills the screen. SetHelpInfo stores a help file and
 * section. On_Show then resolves the file for the current language and loads it, jumping to a
 * "file-section" anchor when a section is given, and raises the Help fenu. Browser refresh is on
 * only between On_Show and On_Hide. Named actions such as DoExitHelp, which returns to the
 * previous screen, run through UniqueActions.
 */
using System;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;
using System.Windows.Forms;
using System.Drawing;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    class Scr_Help : ScreenBase
    {
        #region [Private Members [PUIH]]
        OCBrowser m_ocbHelp;
        #endregion

        #region [Construct Functions [PU]]
        public Scr_Help()
        {
            CreateScreen();
        }
        #endregion

        #region [Public Functions [PU]]
        /// <summary>
        /// 傳遞Help資訊
        /// </summary>
        /// <param name="szHelpFile">Help File Name</param>
        public void SetHelpInfo(string szHelpFile, string szHelpSection)
        {
            // SetHelpInfo must run before the screen is shown, because On_Show and SetFilePath
            // read Length on both strings.
            this.m_szHelpFile = szHelpFile;
            this.m_szHelpSection = szHelpSection;
        }
        #endregion

        #region [Protect Override Functions - SD]
        protected internal override void SetChildFocus()
        {
            m_ocbHelp.Focus();
        }

        protected override void On_Hide(object sender, OpenCNC.Forms.ActionEventArgs e)
        {
            m_ocbHelp.RefreshEnabled = false;
        }

        protected internal override void ProcessAction(object sender, ActionEventArgs e)
        {
            try
            {
                // The action name is looked up in the table filled by AddAction. A name with no
                // entry, or a handler that throws, is dropped by the empty catch.
                UniqueActions[e.Action].Invoke(sender, e);
            }
            catch { }
        }

        protected override void On_Init()
        {
            m_ocbHelp = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbHelp);
            m_ocbHelp.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbHelp.Location = new Point(0, 0);
            m_ocbHelp.Size = new Size(Width, Height);
            m_ocbHelp.BackColor = Color.Navy;
            // Refresh stays off until On_Show turns it on.
            m_ocbHelp.RefreshEnabled = false;
            m_ocbHelp.SetScrollBar = ScrollBars.Vertical;       // 加Scroll Bar
        }

        protected override void On_Show()
        {
            m_ocbHelp.RefreshEnabled = true;
            string szFilePath = SetFilePath();
            // With an empty section the page loads from its top. Otherwise the anchor is built as
            // file, hyphen, section, so file "Setup" with section "Axis" gives "Setup-Axis".
            if (m_szHelpSection.Length == 0)
            {
                m_ocbHelp.LoadPage(szFilePath, true);
            }
            else
            {
                m_ocbHelp.LoadPage(szFilePath, m_szHelpFile + "-" + m_szHelpSection, true);
            }

            this.RaiseChangeFenu("Help");
        }
        #endregion

        #region [Private Functions - PUIH]
        private void CreateScreen()
        {
            // The 724 by 410 design size goes through ReLayout for the current screen scale.
            ClientSize = ReLayout.Size(724, 410);
            ScreenName = "Help";

            InitFenuActionDic();
        }

        private void InitFenuActionDic()
        {
            AddAction("DoExitHelp", DoExitHelp);
        }

        private void DoExitHelp(object sender, EventArgs e)
        {
            RaiseBackPreScreen();
        }

        /// <summary>
        /// 確認當前使用語言存取路徑並Return給m_ocbHelp使用
        /// </summary>
        private string SetFilePath()
        {
            string[] CurLanguage;
            // With no help file set, an empty path is returned and passed to LoadPage.
            if (m_szHelpFile.Length == 0)
            {
                return "";
            }

            // Only the last segment of the locale directory is kept, so a locale directory ending
            // in "\Res\ENG" gives "ENG".
            CurLanguage = OpenCNC.ResMap.LocaleDirectory.Split('\\');
            string szCurLanguage = CurLanguage[CurLanguage.Length - 1];

            // The lookup order is the language folder first, then the Common folder. If neither
            // file exists, the help-relative path is returned without RePath.
            if (System.IO.File.Exists(Paths.Res.RePath(szCurLanguage + @"\Help\" + m_szHelpFile + ".help")))
                return Paths.Res.RePath(szCurLanguage + @"\Help\" + m_szHelpFile + ".help");
            if (System.IO.File.Exists(Paths.Res.RePath(@"\Common" + @"\Help\" + m_szHelpFile + ".help")))
                return Paths.Res.RePath(@"\Common" + @"\Help\" + m_szHelpFile + ".help");
            return @"\Help\" + m_szHelpFile + ".help";
        }
        #endregion
    }
}
