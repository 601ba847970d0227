/*
 * Runs the item-picking screen for backup and restore: one check box per SelectItem value, drawn
 * over a browser page that holds the labels, hints and time estimates. ProcessAction moves through
 * steps (choose items, pick a location, edit the name, edit the comment, confirm) and each step
 * changes page properties through DoShowSelectItem. The static check list, zip name and folder
 * sizes are shared between this screen and static helpers such as SelectAllItemByZip and
 * GetRestoreItemDirList, and those arrays exist only once On_Init has run. In restore mode the
 * items offered and their sizes come from the zip comment or its folder list; in backup mode they
 * come from probing the controller's files.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;
using Cnc = Calleno.OpenCNC.Cnc;

using System.IO;
using Calleno.MMICommon.Install_Backup;

using Calleno.MMICommon.Tools;
using MMIFile = Calleno.MMICommon.Tools.Disk.File;
using Dir = Calleno.MMICommon.Tools.Disk.Dir;
using FILE = System.IO.File;
namespace Calleno.MMICommon
{
	internal class Scr_SelectItem : ScreenBase
	{
        /// <summary>
        /// Zip chosen for restore. SelectAllItemByZip writes it only when it succeeds, and
        /// InitialRestoreStatus and OpenFileInfo read it to list the items and show the archive
        /// comment.
        /// </summary>
        static string m_szZipName = "";
        /// <summary>
        /// Selection indexed by SelectItem and shared by the static API and the screen. On_Init
        /// allocates it with every entry true, so static callers need an initialized screen first.
        /// Btn_OK_Click copies the boxes into it, and the Initial*Status methods copy it back onto
        /// the boxes.
        /// </summary>
        static bool[] m_bCheckList = null;
        //Save All File Size, Unit: Byte
        static Int64[] m_nFolderSize = null;

        /// <summary>
        /// Each value is an index into m_checkBoxList, m_bCheckList and m_nFolderSize, and it also
        /// fixes the layout order. Index 0 excludes every other item, index 1 is Select All and
        /// drives items 2 and up, and MAX_SELECTITEM is the count, 17.
        /// </summary>
        public enum SelectItem
        {
            CALLENO_BACKUP = 0,
            ALLSELECT,
            PLC,
            PARAMETER,
            PARAMETEREXT,
            MACRO,
            REGISTRY,
            OCRES,
            HISTORYALARM,
            OPLOG,
            DRIVERPARAM,
            DATALOG,
            AUTHODATA,
            SPLCADATA,
            ECAMDATA,
            SRI_PARAMETER,
            ROTDATA,
            MAX_SELECTITEM
        };

        /// <summary>
        /// Steps handed to DoShowSelectItem. The BACK variants re-enter a step on the way back and
        /// keep what the user already typed or chose instead of resetting it.
        /// </summary>
        private enum SelectStep
        {
            SELECTITEM = 0,
            FILENAME,
            FILECOMMENT,
            QUERY,
            INTERNALSBQUERY,
            FILEANDITEM,
            BACKFILENAME,
            BACKFILECOMMENT,
            BACKSELECTITEM,
            BACKFILEANDITEM
        };

        /// <summary>
        /// SysBack offers the items that exist on this controller now; SysRestr offers the items
        /// recorded in the chosen zip.
        /// </summary>
        private enum EShowType
        {
            SysBack = 0,
            SysRestr
        };

        /// <summary>
        /// Index of the box that last had focus. F2 cycling starts from it and
        /// OCB_SelectItem_GotFocus wraps around it.
        /// </summary>
        private int m_nCurrCus = 0;
        private EShowType m_Type = EShowType.SysBack;

        /// <summary>
        /// True while the boxes take keys. The name, comment and query steps clear it, so
        /// On_KeyDown then ignores F1, F2, Enter, Space and F3.
        /// </summary>
        bool m_bSelectMode = true;
        private List<CheckBox> m_checkBoxList = new List<CheckBox>();
        private OCBrowser m_ocbSelectItem = null;
        /// <summary>
        /// Last box to gain focus; CheckedItem acts on this box, not on the sender of the key.
        /// </summary>
        private CheckBox m_activeBox = null;
        private TextBox m_TextFileComment = new TextBox();
        private TextBox m_TextFileName = new TextBox();

        /// <summary>
        /// Archive name as typed, without the suffix held in Lab_FileNameExt.
        /// </summary>
        public string FileName
        {
            get
            {
                return m_TextFileName.Text;
            }
        }

        /// <summary>
        /// Suffix caption: OpenFileNameInfo sets it to "_SB_CRC.zip" or "_MB_CRC.zip", and
        /// OpenFileInfo sets it to the part split off the chosen file's name.
        /// </summary>
        public string FileNameExt
        {
            get
            {
                return m_ocbSelectItem.ComponentProperty["Lab_FileNameExt.Caption"];
            }
        }

        public string FileComment
        {
            get { return m_TextFileComment.Text; }
            set { m_TextFileComment.Text = value; }
        }

        /// <summary>
        /// Holds the text from the most recent CalculateTotalTime call, or whatever the page had
        /// before the first call.
        /// </summary>
        public string TotalTime
        {
            get { return m_ocbSelectItem.ComponentProperty["Lab_TotalTimeHint.Caption"]; }
        }

        //Open Resotre use
        //1. Get all need select item from *.zip comment
        //2. Decide index 0 to be checked or not by other element checked or not
        public static bool SelectAllItemByZip(string szZipName)
        {
            // A name containing "SB_", such as one built with the "_SB_CRC.zip" suffix, selects
            // item 0 alone and the archive is never opened. Any other name is examined through its
            // comment or folder list.
            if(szZipName.IndexOf("SB_") == -1)
            {
                // Also fills m_nFolderSize as a side effect. A null result means the archive could
                // not be read, and the method then returns false with m_bCheckList and m_szZipName
                // unchanged.
                bool[] bCanShow = GetFolderRecordByZip(szZipName);

                if(bCanShow == null)
                    return false;

                bool bSelectItem = false;
                // Returns false when the archive names no known item at all, so the previous
                // selection stays.
                for (int nIndex = 0; nIndex < bCanShow.Length; nIndex++)
                {
                    bool bCompareCheck = bCanShow[nIndex];
                    if(bCompareCheck)
                    {
                        bSelectItem = true;
                        break;
                    }
                }

                if(!bSelectItem)
                    return false;

                // Items found in the archive become selected and all others cleared, except index
                // 1, which is forced true because GetItemIndex never maps a name to 1. Example: a
                // record true only at PARAMETER (3) and MACRO (5) leaves m_bCheckList true at 1, 3
                // and 5.
                for (int i = 0; i < (int)SelectItem.MAX_SELECTITEM; i++)
                {
                    string szItemName = GetItemString(i, "");

                    if(szItemName.Length == 0)
                        continue;

                    else if(!bCanShow[i] && i != 1)
                        m_bCheckList[i] = false;
                    else
                        m_bCheckList[i] = true;
                }

                // Stored only after the selection is set, so InitialRestoreStatus later rereads
                // the same archive that produced it.
                m_szZipName = szZipName;
            }
            else
            {
                m_bCheckList[0] = true;
                for (int i = 1; i < (int)SelectItem.MAX_SELECTITEM; i++)
                {
                    m_bCheckList[i] = false;
                }
                m_szZipName = szZipName;
            }
            return true;
        }

        /// <summary>
        /// Adds up the byte sizes of the checked boxes. Restore mode uses the sizes the zip
        /// recorded in m_nFolderSize; backup mode measures the live data with GetItemnNeedSize. The
        /// total is then turned into three minute estimates, each found by dividing it by a fixed
        /// byte count.
        /// </summary>
        public void CalculateTotalTime()
        {
            string flashTime = "";
            string cfIIITime = "";
            string cfIITime = "";
            long nFolderSize = 0;
            string szSpend = "";
            string szMinute = "";
            long lTime = 0;

            for (int i = 0; i < (int)SelectItem.MAX_SELECTITEM; i++)
            {
                // Reads the boxes rather than m_bCheckList, so toggles not yet committed still
                // count.
                if (m_checkBoxList[i].Checked)
                {
                    if (m_Type == EShowType.SysRestr)
                    {
                        // These sizes are only as current as the last GetFolderRecordByZip call;
                        // items without a record stay 0.
                        nFolderSize += m_nFolderSize[i];
                    }
                    else
                    {
                        nFolderSize += (long)GetItemnNeedSize(i);
                    }
                }
            }

            // When the total is below the first threshold the figure reads "< 1"; otherwise it is
            // whole-number division. Example with 20971520 bytes: flash 20971520/16777216 = 1, CF
            // III 20971520/12582912 = 1, CF II 20971520/1048576 = 20. With 524288 bytes all three
            // show "< 1".
            if (nFolderSize / 4194304 < 1)
                flashTime = "< 1";
            else
            {
                lTime = nFolderSize / 16777216;
                flashTime = (lTime).ToString();
            }

            if (nFolderSize / 2097152 < 1)
                cfIIITime = "< 1";
            else
            {
                lTime = nFolderSize / 12582912;
                cfIIITime = (lTime).ToString();
            }

            if (nFolderSize / 1048576 < 1)
                cfIITime = "< 1";
            else
            {
                lTime = nFolderSize / 1048576;
                cfIITime = (lTime).ToString();
            }
            
            szSpend = ResMap.Lookup("MMI::Common::Spend"); 
            szMinute = ResMap.Lookup("MMI::Common::Minute");

            // Three lines, each made of a device label, the looked-up "spend" word, the number and
            // the "minute" word.
            m_ocbSelectItem.ComponentProperty["Lab_TotalTimeHint.Caption"] = "Flash " + szSpend + flashTime + szMinute + "\nCF III " +
                szSpend + cfIIITime + szMinute + "\nCF II " + szSpend + cfIITime + szMinute + "\n";
        }

        /// <summary>
        /// Takes event-handler arguments so it can be wired to a button. It marks every item except
        /// 0 as wanted, applies that to the boxes (InitialItemStatus keeps unavailable ones
        /// unchecked), then commits the boxes back. In backup mode m_bCheckList therefore ends true
        /// only for available items. Needs On_Init to have built the box list.
        /// </summary>
        public void SelectAllAndSave(object sender, EventArgs e)
        {
            m_bCheckList[0] = false;
            for (int i = 1; i < m_checkBoxList.Count; i++)
            {
                m_bCheckList[i] = true;
            }
            InitialItemStatus();
            Btn_OK_Click();
        }

        /// <summary>
        /// Returns the shared array itself, so a caller's writes change this screen's selection.
        /// </summary>
        public static bool[] GetSelectItemList()
        {
            return m_bCheckList;
        }

        /// <summary>
        /// Folder names of the checked items from index 2 on, skipping item 0 and Select All, with
        /// "Plugin" always appended. Example: PARAMETER and MACRO checked gives {"Parameter",
        /// "Macro", "Plugin"}.
        /// </summary>
        public static string[] GetRestoreItemDirList()
        {
            List<string> dirList = new List<string>();
            for (int i = 2; i < (int)SelectItem.MAX_SELECTITEM; i++)
            {
                string szFolder = GetItemFolder(i, "");
                if (m_bCheckList[i])
                    dirList.Add(szFolder);
            }
            dirList.Add("Plugin");
            return dirList.ToArray();
        }

        /// <summary>
        /// The screen name and help file are set before LoadScreen is called.
        /// </summary>
        public Scr_SelectItem()
		{
            CreateScreen();
			LoadScreen();
		}

		/// <summary>
		/// Keys act only in selection mode. F2 moves focus to the next enabled box, Enter, Space
		/// and F3 toggle the focused box through CheckedItem, and F1 commits the boxes to
		/// m_bCheckList.
		/// </summary>
		protected internal override void On_KeyDown(object sender, KeyEventArgs e)
		{
            if (m_bSelectMode)
            {
                switch (e.KeyCode)
                {
                    case Keys.F2:
                        int cusIndex = 0;
                        for (int i = 0; i < (int)SelectItem.MAX_SELECTITEM; i++)
                        {
                            // The search starts just after m_nCurrCus and wraps past the end. With
                            // 17 items and m_nCurrCus 15, i=0 gives 16, and i=1 gives 17, which
                            // wraps to 0. If no box is enabled the loop ends and focus does not
                            // move.
                            cusIndex = i + m_nCurrCus + 1;
                            if (cusIndex >= (int)SelectItem.MAX_SELECTITEM)
                                cusIndex = i + m_nCurrCus + 1 - (int)SelectItem.MAX_SELECTITEM;

                            if (m_checkBoxList[cusIndex].Enabled)
                            {
                                m_checkBoxList[cusIndex].Focus();
                                break;
                            }
                        }
                        break;

                    case Keys.Enter:
                    case Keys.Space:
                    case Keys.F3:
                        if (!m_bSelectMode)
                            break;
                        CheckedItem(e.KeyCode, false);
                        break;

                    case Keys.F1:
                        if (!m_bSelectMode)
                            break;
                        Btn_OK_Click();
                        break;

                    default: break;
                }
            }
        }

        //==============改為容器控制子構件Focus，並忽略容器本身的Focus > 容器循環取得構件Focus==============
        protected internal override void SetChildFocus()
        {
            // Focuses the first enabled box. A result of -1 means every box is disabled, as in the
            // name, comment and query steps, and focus is left alone.
            m_nCurrCus = GetFirstItem();
            if (m_nCurrCus > -1)
            {
                m_checkBoxList[m_nCurrCus].Focus();
            }
        }

        /// <summary>
        /// Entry point for browser actions. Backup starts with DoShowSelectItem or
        /// DoShowBackSelectItem, and restore starts with DoRestoreFileLoc. m_Type must be set
        /// before DoShowSelectItem, because the step refresh reads it to pick backup or restore
        /// availability rules.
        /// </summary>
        protected internal override void ProcessAction(object sender, ActionEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            DialogResult result = DialogResult.OK;
			switch (e.Action)
			{
				case "DoShowSelectItem":
                    m_Type = EShowType.SysBack;
                    DoShowSelectItem(SelectStep.SELECTITEM);
                    SetChildFocus();
                    break;

                case "DoShowBackSelectItem":
                    m_Type = EShowType.SysBack;
                    DoShowSelectItem(SelectStep.BACKSELECTITEM);
                    SetChildFocus();
                    break;

                case "DoRestoreFileLoc":
                    m_Type = EShowType.SysRestr;
                    DoShowSelectItem(SelectStep.FILEANDITEM);
                    SetChildFocus();
                    break;

                case "DoSelectBackupLoc":
                    // At least one entry of m_bCheckList must be set, Select All included. The
                    // check runs before the location dialog, so an empty selection never reaches
                    // name entry.
                    if (!CheckExistItem())
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Backup::EmptyItem"), ResMap.Lookup("MMI::Backup::MsgTitle"));
                        break;
                    }

                    // Selection keys are blocked while the dialog is open and stay blocked after
                    // OK; Cancel unblocks them.
                    m_bSelectMode = false;
                    result = FileDialogBox.ShowBackup(ResMap.Lookup("MMI::Backup::MsgTitle"), MMIApi.GetParamExternalDevice(), "", "");
                    if (result == DialogResult.OK)
                    {
                        // An internal-disk target skips name and comment entry and goes straight
                        // to confirmation with a fixed name; any other target goes to name entry.
                        if (SB.bInternalDisk)
                        {
                            RaiseChangeFenu("SelectItem_InsternalSB");
                            DoShowSelectItem(SelectStep.INTERNALSBQUERY);
                        }
                        else
                        {
                            RaiseChangeFenu("SelectItem_FileName");
                            DoShowSelectItem(SelectStep.FILENAME);
                        }
                    }
                    else
                    {
                        m_bSelectMode = true;
                    }
                    SetChildFocus();
                    break;

                case "DoEditFileName":
                    // A return to name entry, so the name already typed is kept.
                    DoShowSelectItem(SelectStep.BACKFILENAME);
                    break;
                case "DoEditFileCommit":
                    DoShowSelectItem(SelectStep.FILECOMMENT);
                    break;
                case "DoBackEditFileCommit":
                    DoShowSelectItem(SelectStep.BACKFILECOMMENT);
                    break;
                case "DoExitEditFileName":
                    DoShowSelectItem(SelectStep.BACKSELECTITEM);
                    SetChildFocus();
                    break;
                case "DoQueryTips":
                    // In restore mode an empty selection sends the user back to the restore menu
                    // instead of the confirmation.
                    if (m_Type == EShowType.SysRestr && !CheckExistItem())
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Restore::EmptyItem"), ResMap.Lookup("MMI::Restore::MsgTitle"));
                        RaiseChangeFenu("SelectItem_Restore");
                        break;
                    }

                    DoShowSelectItem(SelectStep.QUERY);
                    break;

                case "DoBackRestoreSelect":
                    DoShowSelectItem(SelectStep.BACKFILEANDITEM);
                    SetChildFocus();
                    break;
            }
        }

        /// <summary>
        /// Builds one box per SelectItem, the two text boxes and the browser page, then allocates
        /// the shared arrays and applies availability rules. In WinForms, controls added earlier
        /// are drawn in front, so the boxes and text boxes sit above the browser that fills the
        /// whole client area.
        /// </summary>
        protected override void On_Init()
        {
            this.SuspendLayout();
            this.ClientSize = ReLayout.Size(800, 470);

            int nCheckBoxMod = (int)(300 * ReLayout.VStretch);
            // Number of rows per column, minus one. With a stretch of 1 and height 470: (470 -
            // 300) / 30 = 5 by integer division, so each column holds 6 items.
            int nModValue = (this.ClientSize.Height - nCheckBoxMod) / (int)(30 * ReLayout.VStretch);
			int j = 0;
            for (int i = 0; i < (int)SelectItem.MAX_SELECTITEM; i++)
            {
                CheckBox newCheckBox = new CheckBox();
                string szText = GetItemResmap(i);
                // An empty resource caption falls back to the English name from GetItemString.
                if (szText != null && szText.Length == 0)
                    szText = GetItemString(i, "");
                newCheckBox.Text = szText;

                // Item 0 and Select All get rows of their own. Items 2 and up fill 160-wide
                // columns top to bottom. Example with 6 rows: j=0 (PLC) at (10,125), j=5 at
                // (10,250), j=6 at (170,125). The 15 items fill three columns.
                if (i == (int)SelectItem.CALLENO_BACKUP)
                    newCheckBox.Location = ReLayout.Point(10, 60);
                else if (i == (int)SelectItem.ALLSELECT)
                    newCheckBox.Location = ReLayout.Point(10, 100);
                else
                {
                    newCheckBox.Location = ReLayout.Point(10 + 160 * (j / (nModValue + 1)), 125 +
                    25 * (j % (nModValue + 1)));
                    j++;
                }
                newCheckBox.Size = ReLayout.Size(160, 25);
                newCheckBox.Font = new Font(MMIConfig.DefAppFontType,
                    14f * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
                newCheckBox.Enabled = true;
                // Tab skips the boxes; focus reaches them through F2, SetChildFocus and
                // OCB_SelectItem_GotFocus.
                newCheckBox.TabStop = false;
                newCheckBox.GotFocus += new EventHandler(CheckBox_GotFocus);
                newCheckBox.LostFocus += new EventHandler(CheckBox_LostFocus);
                newCheckBox.Click += new EventHandler(CheckBox_Click);
                m_checkBoxList.Add(newCheckBox);
                Controls.Add(m_checkBoxList[i]);

                // This later font replaces the one set above, with its size truncated to whole
                // points.
                m_checkBoxList[i].Font = new Font(MMIConfig.DefAppFontType,
                    (int)(12 * MMIConfig.ScreenStretch), FontStyle.Regular);
            }

            m_TextFileName.Font = new Font(MMIConfig.DefAppFontType,
                12f * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            m_TextFileName.Size = ReLayout.Size(247, 25);
            m_TextFileName.Location = ReLayout.Point(533, 69);
            m_TextFileName.Text = "";
            m_TextFileName.Visible = false;
            // Enter in the name box goes on to comment entry; see FileName_KeyUp.
            m_TextFileName.KeyDown += new KeyEventHandler(FileName_KeyUp);
            this.Controls.Add(m_TextFileName);

            m_TextFileComment.Font = new Font(MMIConfig.DefAppFontType,
                12f * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            m_TextFileComment.Size = ReLayout.Size(247, 25);
            m_TextFileComment.Location = ReLayout.Point(533, this.ClientSize.Height - 214);
            m_TextFileComment.Text = "";
            m_TextFileComment.Visible = false;
            // The backup comment is capped at 30 characters.
            m_TextFileComment.MaxLength = 30;
            m_TextFileComment.KeyDown += new KeyEventHandler(FileComment_KeyUp);
            this.Controls.Add(m_TextFileComment);

            m_ocbSelectItem = new OCBrowser();
            m_ocbSelectItem.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbSelectItem.Location = new System.Drawing.Point(0, 0);
            m_ocbSelectItem.Size = new System.Drawing.Size(this.Width, this.Height);
            m_ocbSelectItem.BorderStyle = System.Windows.Forms.BorderStyle.None;
            m_ocbSelectItem.GotFocus += new System.EventHandler(this.OCB_SelectItem_GotFocus);
            m_ocbSelectItem.RefreshEnabled = false;
            this.Controls.Add(m_ocbSelectItem);

            this.ResumeLayout(false);
            
            //Load Resource File
            m_ocbSelectItem.LoadPage(Paths.Res.RePath("\\Common\\AppData\\BK_RT_Conclusion.xml"), true);

            //Save All File Size, Unit: Byte
            m_nFolderSize = new Int64[(int)SelectItem.MAX_SELECTITEM];
            // Every item starts selected, and the availability pass at the end unchecks whatever
            // is missing. Running On_Init again discards any earlier selection.
            m_bCheckList = new bool[(int)SelectItem.MAX_SELECTITEM];
            for (int i = 0; i < (int)SelectItem.MAX_SELECTITEM; i++)
            {
                m_nFolderSize[i] = 0;
                m_bCheckList[i] = true;
            }

            if (m_TextFileName != null)
            {
                // The final bounds of the text box come from placeholder labels on the loaded page
                // and replace the ReLayout values set above. They must be read after LoadPage. An
                // empty property leaves that coordinate at 0.
                string szTop = m_ocbSelectItem.ComponentProperty["Lab_TextFileName.Top"];
                string szLeft = m_ocbSelectItem.ComponentProperty["Lab_TextFileName.Left"];
                string szWidth = m_ocbSelectItem.ComponentProperty["Lab_TextFileName.Width"];
                string szHeight = m_ocbSelectItem.ComponentProperty["Lab_TextFileName.Height"];
                int nTop = 0;
                int nLeft = 0;
                int nWidth = 0;
                int nHeight = 0;

                if (szTop.Length != 0)
                    nTop = Num.FastIntParse(szTop);
                if (szLeft.Length != 0)
                    nLeft = Num.FastIntParse(szLeft);
                if (szWidth.Length != 0)
                    nWidth = Num.FastIntParse(szWidth);
                if (szHeight.Length != 0)
                    nHeight = Num.FastIntParse(szHeight);

                m_TextFileName.Location = new System.Drawing.Point(nLeft, nTop);
                m_TextFileName.Size = new System.Drawing.Size(nWidth, nHeight);
            }

            if (m_TextFileComment != null)
            {
                // Same placement rule as for the name box, using the comment placeholder label.
                string szTop = m_ocbSelectItem.ComponentProperty["Lab_TextFileComment.Top"];
                string szLeft = m_ocbSelectItem.ComponentProperty["Lab_TextFileComment.Left"];
                string szWidth = m_ocbSelectItem.ComponentProperty["Lab_TextFileComment.Width"];
                string szHeight = m_ocbSelectItem.ComponentProperty["Lab_TextFileComment.Height"];
                int nTop = 0;
                int nLeft = 0;
                int nWidth = 0;
                int nHeight = 0;

                if (szTop.Length != 0)
                    nTop = Num.FastIntParse(szTop);
                if (szLeft.Length != 0)
                    nLeft = Num.FastIntParse(szLeft);
                if (szWidth.Length != 0)
                    nWidth = Num.FastIntParse(szWidth);
                if (szHeight.Length != 0)
                    nHeight = Num.FastIntParse(szHeight);

                m_TextFileComment.Location = new System.Drawing.Point(nLeft, nTop);
                m_TextFileComment.Size = new System.Drawing.Size(nWidth, nHeight);
            }

            // Applies the rules of whatever m_Type holds at this point.
            InitialItemStatus();
		}

        protected override void On_Show()
        {
            // Title chosen by the current mode; ProcessAction sets the mode before the steps that
            // open the screen.
            if (m_Type == EShowType.SysBack)
                m_ocbSelectItem.ComponentProperty["Lab_TextTitle.Caption"] = ResMap.Lookup("MMI::Backup::BackupTitle");
            else
                m_ocbSelectItem.ComponentProperty["Lab_TextTitle.Caption"] = ResMap.Lookup("MMI::Restore::RestoreTitle");
        }

        protected override void OnResize(EventArgs e)
        {
            // CheckBox_LostFocus returns boxes to this color when they lose their gold highlight.
            this.BackColor = System.Drawing.Color.FromArgb(192, 192, 192);
            base.OnResize(e);
        }

        /**CheckBox 前台顯示畫面初始化設定**/
        private void InitialBackupStatus(bool isTCPMode)
        {
            // For each item, decides whether its data exist right now. An unavailable item is
            // disabled and unchecked; an available one is enabled and shows its m_bCheckList
            // value. Items are matched by GetItemString's English name, so those strings and the
            // literals here must change together.
            for (int i = 0; i < m_checkBoxList.Count; i++)
            {
                string szItem = GetItemString(i, "None");
                bool bShow = true;

                if (szItem == "OpLog File")
                {
                    Cnc.OPLogFlush();

                    // In TCP mode the log file is probed on the controller through OcApiTCP;
                    // otherwise the local disk is checked.
                    if (isTCPMode)
                    {
                        if (!OcApiTCP.TCPFileExists(Paths.Dir.User + "\\OPLog.0"))
                            bShow = false;
                    }
                    else if (!File.Exists(Paths.Dir.User + "\\OPLog.0"))
                        bShow = false;
                }

                // Driver parameters are offered only while the serial servo axes report ready.
                if (szItem == "Driver Parameter" && !Machine.SerialServo.isCncAxisReady)
                {
                    bShow = false;
                }

                // Only the first data log file decides whether the item is offered.
                if (szItem == "DataLog File" && !File.Exists(Paths.Dir.User + "\\DataLog0.dat"))
                {
                    bShow = false;
                }

                if(szItem == "SPLCA Data")
                {
                    if(!Machine.isEnableSerialPLCAxis)
                        bShow = false;

                    // Every serial PLC axis from 1 to NumOfAxis must have its parameter file, and
                    // one missing file hides the item. With NumOfAxis 0 the loop does nothing and
                    // only the enable flag decides.
                    for(int sA = 1; sA <= Calleno.KrnlAPI.SerialPLCAxis.API.NumOfAxis; sA++)
                    {
                        string path = Paths.CncDir.Param + "\\SerialPLC\\Param\\SerialPLCParam" + sA + ".dat";
                        if (!File.Exists(path))
                        {
                            bShow = false;
                            break;
                        }
                    }
                }

                if (szItem == "ECam Data")
                {
                    // ECam and Rot data need both the machine feature flag and their file in the
                    // parameter folder.
                    if (!Machine.isEnableECam)
                        bShow = false;
                    else if (!File.Exists(Paths.Dir.Param + "\\ECam.xml"))
                        bShow = false;
                }
                if (szItem == "Rot Data")
                {
                    if (!Machine.isEnableRotTurrent)
                        bShow = false;
                    else if (!File.Exists(Paths.Dir.Param + "\\RotParam.dat"))
                        bShow = false;
                }

                // An OCRes folder with a total size of 0 counts as absent.
                if (szItem == "OCRes" && Dir.GetSize(Paths.Res.Maker.Root) < 1)
                    bShow = false;

                // Extended parameters and Remote I/O are offered only when the controller has one
                // of their files.
                BackupRestore.IBackupItem fileItem = null;
                if (szItem == "ParameterExt") fileItem = new BackupRestore.ParameterExt();
                if (szItem == "SRI Parameter") fileItem = new BackupRestore.SRIParameter();
                if (fileItem != null && !fileItem.GetPathList().Exists(p => MMIFile.CncExist(p.CNCPath)))
                    bShow = false;

                // Unavailable boxes are also unchecked, so CalculateTotalTime and Btn_OK_Click do
                // not count them.
                if (!bShow)
                {
                    m_checkBoxList[i].Enabled = false;
                    m_checkBoxList[i].Checked = false;
                }
                else
                {
                    m_checkBoxList[i].Enabled = true;
                    m_checkBoxList[i].Checked = m_bCheckList[i];
                }
            }
        }   
        
        /**CheckBox 後台顯示畫面初始化設定**/
        private void InitialRestoreStatus(bool isTCPMode)
        {
            // The SB_Install type shows the stored selection read-only; any other type rebuilds
            // availability from the archive named in m_szZipName.
            if(SB.Type != SB.SBType.SB_Install)
             {
                 // If the archive cannot be read, the method returns early and the boxes keep
                 // their previous state.
                 bool[] bCanShow = GetFolderRecordByZip(m_szZipName);

                 if(bCanShow == null)
                     return;

                 for (int i = 0; i < m_checkBoxList.Count; i++)
                 {
                     string szItem = GetItemString(i, "None");
                     // The operation log, history alarm, data log and item 0 are never offered for
                     // restore. Other items are enabled exactly when the archive lists them. A
                     // disabled one still shows m_bCheckList, which SelectAllItemByZip set false
                     // for items the archive lacks.
                     if(szItem != "OpLog File" && szItem != "History Alarm" && szItem != "CallenoBackup" && szItem != "DataLog File")
                     {
                     	m_checkBoxList[i].Enabled = bCanShow[i];
                        m_checkBoxList[i].Checked = m_bCheckList[i];
                     }
                     else
                     {
                        m_checkBoxList[i].Checked = false;
                        m_checkBoxList[i].Enabled = false;
                     }

                     // Machine feature flags override the archive: a listed item is still refused
                     // when the controller lacks the axis or feature.
                     if(szItem == "Driver Parameter" && !Machine.SerialServo.isCncAxisReady)
                    {
                        m_checkBoxList[i].Checked = false;
                        m_checkBoxList[i].Enabled = false;

                    }

                     if(szItem == "SPLCA Data" && !Machine.isEnableSerialPLCAxis)
                    {
                        m_checkBoxList[i].Checked = false;
                        m_checkBoxList[i].Enabled = false;
                    }

                     if (szItem == "ECam Data" && !Machine.isEnableECam)
                     {
                         m_checkBoxList[i].Checked = false;
                         m_checkBoxList[i].Enabled = false;
                     }
                     if (szItem == "Rot Data" && !Machine.isEnableRotTurrent)
                     {
                         m_checkBoxList[i].Checked = false;
                         m_checkBoxList[i].Enabled = false;
                     }
                 }
                // Select All is re-enabled because no archive name maps to index 1, so its record
                // entry is always false.
                m_checkBoxList[(int)SelectItem.ALLSELECT].Enabled = true;
            }
            else
            {
                // Every box is disabled and simply shows the stored selection.
                for (int i = 0; i < m_checkBoxList.Count; i++)
                {
                    m_checkBoxList[i].Enabled = false;
                    m_checkBoxList[i].Checked = m_bCheckList[i];
                }
            }
        }

        private void CreateScreen()
        {
            ScreenName = "Scr_SelectItem";
            m_szHelpFile = ScreenName;
        }

		/// <summary>
		/// Applies the page setup for a step after setScreenShow. SELECTITEM has no branch of its
		/// own and reaches the final else, which calls CloseFileInfo(false) and resets the
		/// selection; BACKSELECTITEM keeps the selection.
		/// </summary>
		private void DoShowSelectItem(SelectStep stepInfo)
		{
            setScreenShow();

            if (stepInfo == SelectStep.FILENAME)
            {
                OpenFileNameInfo(false);
            }
            else if (stepInfo == SelectStep.FILECOMMENT)
            {
                OpenFileCommentInfo(false);
            }
            else if (stepInfo == SelectStep.QUERY)
            {
                OpenQueryInfo();
            }
            else if (stepInfo == SelectStep.INTERNALSBQUERY)
            {
                OpenSBQueryInfo();
            }
            else if (stepInfo == SelectStep.FILEANDITEM)
            {
                OpenFileInfo(false);
            }
            else if(stepInfo == SelectStep.BACKSELECTITEM)
            {
                CloseFileInfo(true);
            }
            else if (stepInfo == SelectStep.BACKFILENAME)
            {
                OpenFileNameInfo(true);
            }
            else if (stepInfo == SelectStep.BACKFILECOMMENT)
            {
                OpenFileCommentInfo(true);
            }
            else if (stepInfo == SelectStep.BACKFILEANDITEM)
            {
                OpenFileInfo(true);
            }
            else
            {
                CloseFileInfo(false);
            }
		}

        /// <summary>
        /// True when any entry is set, Select All included.
        /// </summary>
        private bool CheckExistItem()
        {
            for(int i = 0; i < m_bCheckList.Length; i++)
            {
                bool bCheckList = m_bCheckList[i];
                if (bCheckList)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// 依 zip 檔的註解或目錄取得其中包含的項目
        /// < szZipName  :   zip file path    >
        /// < return     :   Can Show Info    >
        /// </summary>
        private static bool[] GetFolderRecordByZip(string szZipName)
        {
            // Returns one flag per SelectItem. A name that is not a zip gives all false rather
            // than null; a failure to read or parse gives null. Writes m_nFolderSize for every
            // item it finds.
            int nAllItem = (int)SelectItem.MAX_SELECTITEM;
            bool[] hadItem = new bool[nAllItem];
            string[] strInfo = null;

			for (int i = 0; i < nAllItem; i++)
			{
				hadItem[i] = false;
			}

            if(MMIFile.ExtEqu(szZipName, ".zip"))
            {
                try
                {
                    string szComment = ZipFunc.GetComment(szZipName);
                    // When the comment contains '#', everything from the first '#' on is a list of
                    // NAME=bytes pairs. Example: "Daily#Parameter=1024#Macro=2048" splits into "",
                    // "Parameter=1024" and "Macro=2048". The empty first piece is skipped, and
                    // entries 3 and 5 become true with sizes 1024 and 2048.
                    if (szComment.ToUpper().IndexOf("#") > -1)
                    {
                        szComment = szComment.Substring(szComment.ToUpper().IndexOf("#"));
                        string[] items = szComment.Split('#');
                        foreach (string item in items)
                        {
                            if (item.Length == 0)
                                continue;

                            // A piece without '=' makes Substring throw, and a non-numeric size
                            // makes ToInt64 throw; both end in the catch with a null result. Names
                            // GetItemIndex does not know are filed under index 0.
                            int nIndex = GetItemIndex(item.Substring(0, item.IndexOf("=")));
                            m_nFolderSize[nIndex] = System.Convert.ToInt64(item.Substring(item.IndexOf("=")+1));
                            hadItem[nIndex] = true;
                        }
                    }
                    else
                    {
                        if (MMIFile.ExtEqu(szZipName, ".zip"))
                        {
                            int nIndex = 0;
                            // With no '#' section, the folder list from ZipBox.fetchZipDirList is
                            // used instead: each folder's name picks the item and its FolderSize
                            // is recorded.
                            List<ZipBox.FolderSizeInfo> fsList = ZipBox.fetchZipDirList(szZipName);
                            if (fsList != null && fsList.Count > 0)
                            {
                                strInfo = new string[fsList.Count];
                                for (int i = 0; i < fsList.Count; i++)
                                {
                                    ZipBox.FolderSizeInfo itrFile = fsList[i];
                                    strInfo[nIndex] = itrFile.Name;
                                    m_nFolderSize[GetItemIndex(itrFile.Name)] = itrFile.FolderSize;
                                    nIndex++;
                                }
                            }
                        }
                        // No folders found returns null, which callers treat as an unreadable
                        // archive.
                        if (strInfo == null)
                            return null;

                        for (int j = 0; j < nAllItem; j++)
                        {
                            hadItem[j] = false;
                        }

                        for (int k = 0; k < strInfo.Length; k++)
                        {
                            string szInfo = strInfo[k];
                            int nIndex = GetItemIndex(szInfo);
                            // Later names that map to the same index only set the same flag again.
                            hadItem[nIndex] = true;
                        }
                    }                   
                }
                catch (System.Exception)
                {
                    return null;
                }
            }

            // For a non-zip name this array is still all false.
            return hadItem;
        }

        /// <summary>
        /// Only Enter acts here. It posts DoEditFileCommit, which ProcessAction answers with the
        /// comment step.
        /// </summary>
        private void FileName_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter)
                return;

            RaiseBrowserAction(this, new ActionEventArgs("DoEditFileCommit"));
            RaiseChangeFenu("SelectItem_FileComment");
        }

        /// <summary>
        /// Enter in the comment box posts DoQueryTips, the confirmation step that shows the time
        /// estimate.
        /// </summary>
        private void FileComment_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter)
                return;

            RaiseBrowserAction(this, new ActionEventArgs("DoQueryTips"));
            RaiseChangeFenu("SelectItem_BackupCompelete");
        }

		/// <summary>
		/// Commits each box's Checked state into m_bCheckList at the same index.
		/// </summary>
		private void Btn_OK_Click()
		{
            for (int i = 0; i < m_checkBoxList.Count; i++)
            {
                m_bCheckList[i] = m_checkBoxList[i].Checked;
            }
        }

        /// <summary>
        /// A mouse click has already flipped the box, so CheckedItem is told not to flip it again,
        /// and then the whole set is committed.
        /// </summary>
        private void CheckBox_Click(object sender, EventArgs e)
        {
            CheckedItem(Keys.Space, true);
            Btn_OK_Click();
        }

        /// <summary>
        /// Highlights the focused box, records its index for F2 and the wrap handler, and shows the
        /// hint for that item in the current mode.
        /// </summary>
        private void CheckBox_GotFocus(object sender, EventArgs e)
        {
            m_activeBox = (CheckBox)sender;
            m_activeBox.BackColor = System.Drawing.Color.Gold;
            for (int i = 0; i < m_checkBoxList.Count; i++)
            {
                if (m_activeBox == m_checkBoxList[i])
                {
                    m_nCurrCus = i;
                    break;
                }
            }

            // Restore hints have no entries for history alarm, operation log and data log, which
            // get an empty hint; InitialRestoreStatus keeps those boxes disabled anyway.
            if (m_Type == EShowType.SysBack)
                m_ocbSelectItem.ComponentProperty["Lab_ItemHint.Caption"] = GetItemHintBackupResmap(m_nCurrCus);
            else
                m_ocbSelectItem.ComponentProperty["Lab_ItemHint.Caption"] = GetItemHintRestoreResmap(m_nCurrCus);
        }

        private void CheckBox_LostFocus(object sender, EventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            checkBox.BackColor = this.BackColor;
        }

        /// <summary>
        /// When focus lands on the browser it is handed back to a box: from the last enabled box to
        /// the first, from the first to the last, or otherwise back to the current one. Focus
        /// therefore cycles among the boxes.
        /// </summary>
        private void OCB_SelectItem_GotFocus(object sender, EventArgs e)
        {
            if (m_nCurrCus == GetLastItem())
            {
                m_nCurrCus = GetFirstItem();
            }
            else if (m_nCurrCus == GetFirstItem())
            {
                m_nCurrCus = GetLastItem();
            }
            if (m_nCurrCus > -1)
            {
                m_checkBoxList[m_nCurrCus].Focus();
            }
        }

        /// <summary>
        /// Returns -1 when no box is enabled.
        /// </summary>
        private int GetFirstItem()
        {
            for (int i = 0; i < (int)SelectItem.MAX_SELECTITEM; i++)
            {
                if (m_checkBoxList[i].Enabled)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns -1 when no box is enabled.
        /// </summary>
        private int GetLastItem()
        {
            for (int i = (int)SelectItem.MAX_SELECTITEM - 1; i >= 0; --i)
            {
                if (m_checkBoxList[i].Enabled)
                {
                    return i;
                }
            }
            return -1;
        }   

        /// <summary>
        /// Enforces the selection rules: item 0 excludes all others, Select All mirrors items 2 and
        /// up, and any other checked item clears item 0. Enter and F3 flip the box here. Space from
        /// the keyboard is treated as not yet applied, so the state it will take (!Checked) is
        /// used. A mouse click has already flipped the box.
        /// </summary>
        private void CheckedItem(Keys enterKeys, bool isMouseClick)
        {
            bool bSelectAll = true;
            bool bCheckOther = false;
            // Nothing happens until some box has taken focus.
            if (m_activeBox == null || m_activeBox.GetType().Name != "CheckBox")
                return;

            if ((enterKeys != Keys.Space) && (!isMouseClick))
                m_activeBox.Checked = !m_activeBox.Checked;

            // Checking item 0 clears every enabled box from index 1 on, Select All included;
            // unchecking it changes nothing else.
            if (m_activeBox == m_checkBoxList[0])
            {
                bool isChecked = m_activeBox.Checked;
                if ((enterKeys == Keys.Space) && (!isMouseClick))
                    isChecked = !isChecked;
                if (isChecked)
                {
                    for (int i = 1; i < m_checkBoxList.Count; i++)
                    {
                        if (m_checkBoxList[i].Enabled)
                            m_checkBoxList[i].Checked = false;
                    }
                }
            }
            else
            {
                // Select All copies its new state to every enabled item from index 2 on, and
                // turning it on also clears item 0.
                if (m_activeBox == m_checkBoxList[(int)SelectItem.ALLSELECT])
                {
                    bool isChecked = m_checkBoxList[(int)SelectItem.ALLSELECT].Checked;
                    if ((enterKeys == Keys.Space) && (!isMouseClick))
                        isChecked = !isChecked;

                    for (int i = 2; i < m_checkBoxList.Count; i++)
                    {
                        if (m_checkBoxList[i].Enabled)
                            m_checkBoxList[i].Checked = isChecked;
                    }

                    if (isChecked)
                        m_checkBoxList[0].Checked = false;
                }

                // Recount over the enabled items 2 and up, using the pending state of the active
                // box under Space. Example: all enabled items checked except Macro, and the user
                // presses Space on Macro. The pending state is true, bSelectAll stays true and
                // Select All gets ticked, while item 0 is cleared because some item is checked.
                for (int i = 2; i < (int)SelectItem.MAX_SELECTITEM; i++)
                {
                    if (m_checkBoxList[i].Enabled)
                    {
                        bool isChecked = m_checkBoxList[i].Checked;
                        if ((m_activeBox == m_checkBoxList[i]) && (enterKeys == Keys.Space) && (!isMouseClick))
                            isChecked = !isChecked;
                        if (!isChecked)
                        {
                            bSelectAll = false;
                        }
                        else
                        {
                            if (!bCheckOther)
                                bCheckOther = true;
                        }
                    }
                }
                // When Select All is the active box, it keeps the state just chosen.
                if (m_activeBox != m_checkBoxList[(int)SelectItem.ALLSELECT])
                    m_checkBoxList[(int)SelectItem.ALLSELECT].Checked = bSelectAll;
                if(bCheckOther)
                    m_checkBoxList[0].Checked = false;
            }
        }

        /// <summary>
        /// Name entry: the boxes are disabled and only the name box can be edited. The suffix
        /// depends on item 0: checked gives "_SB_CRC.zip", otherwise "_MB_CRC.zip". The "SB_" part
        /// is what SelectAllItemByZip later tests for.
        /// </summary>
        private void OpenFileNameInfo(bool bBack)
        {
            m_bSelectMode = false;
            for (int i = 0; i < m_checkBoxList.Count; i++)
            {
                m_checkBoxList[i].Enabled = false;
            }

            m_ocbSelectItem.ComponentProperty["Pan_SplitFilePathLine.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Pan_SplitFileNameLine.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Pan_SplitHLine.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Pan_SplitCommitLine.Visible"] = "False";
            m_ocbSelectItem.ComponentProperty["Pan_SplitTips.Visible"] = "False";
            m_ocbSelectItem.ComponentProperty["Lab_FilePath.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Lab_FilePathTitle.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Lab_FileNameTitle.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Lab_FileNameExt.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Lab_FileCommentTitle.Visible"] = "False";
            m_ocbSelectItem.ComponentProperty["Lab_TotalTimeHint.Visible"] = "False";
            m_ocbSelectItem.ComponentProperty["Lab_ItemHint.ForeColor"] = "100,100,100";

            m_ocbSelectItem.ComponentProperty["Lab_FilePath.Caption"] = FileDialogBox.SelectedDirPath;
            m_TextFileName.Visible = true;
            m_TextFileName.Enabled = true;
            m_TextFileComment.Visible = false;
            m_TextFileComment.Enabled = false;

            int nf = 0;
            DateTime currTime = System.DateTime.Now;
            // Default name: controller serial number, '_', then the year in four digits and the
            // month and day in two with leading zeros (month 3 gives "03"). On a return (bBack)
            // the user's own text is kept.
            string builtSBName = Cnc.OptionProtect.SerialNo + "_" +
                string.Format("{0:0000}", currTime.Year) +
                string.Format("{0:00}", currTime.Month) +
                string.Format("{0:00}", currTime.Day);
            if (m_checkBoxList[nf].Checked)
            {
                m_ocbSelectItem.ComponentProperty["Lab_FileNameExt.Caption"] = "_SB_CRC.zip";
            }
            else
            {
                m_ocbSelectItem.ComponentProperty["Lab_FileNameExt.Caption"] = "_MB_CRC.zip";
            }

            if(!bBack)
                m_TextFileName.Text = builtSBName;

            // Focusing and selecting all lets typing replace the suggested name at once.
            m_TextFileName.BringToFront();
            m_TextFileName.Focus();
            m_TextFileName.SelectAll();
        }

        /// <summary>
        /// Restore summary: re-applies availability with selection mode on, and shows the name and
        /// comment read-only, taken from the chosen file and from the comment of m_szZipName.
        /// </summary>
        private void OpenFileInfo(bool bBack)
        {
            m_bSelectMode = true;
            InitialItemStatus();
            m_ocbSelectItem.ComponentProperty["Pan_SplitFilePathLine.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Pan_SplitFileNameLine.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Pan_SplitHLine.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Pan_SplitCommitLine.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Pan_SplitTips.Visible"] = "False";
            m_ocbSelectItem.ComponentProperty["Lab_FilePath.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Lab_FilePathTitle.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Lab_FileNameTitle.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Lab_FileNameExt.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Lab_FileCommentTitle.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Lab_TotalTimeHint.Visible"] = "False";
            m_ocbSelectItem.ComponentProperty["Lab_BackupConclusion.Visible"] = "False";
            m_ocbSelectItem.ComponentProperty["Lab_ItemHint.ForeColor"] = "0,0,0";

            m_ocbSelectItem.ComponentProperty["Lab_FilePath.Caption"] = FileDialogBox.SelectedDirPath;
            m_ocbSelectItem.ComponentProperty["Lab_FileCommentTitle.Caption"] = ResMap.Lookup("MMI::Setup::Caption::SelectItem::Restore::FileComment");
            m_TextFileName.Visible = true;
            m_TextFileName.Enabled = false;
            m_TextFileComment.Visible = true;
            m_TextFileComment.Enabled = false;
            // A fresh entry clears both fields, so a file name that does not split below leaves
            // them empty.
            if(!bBack)
            {
                m_TextFileComment.Text = "";
                m_TextFileName.Text = "";
            }               

            // The name is split at the first "_MB_", else at "_SB_", else at the last '_'.
            // Example: "ABC_1_MB_CRC.zip" gives name "ABC_1" and suffix "_MB_CRC.zip"; "job_x.zip"
            // gives "job" and "_x.zip". With no '_' after position 0, both fields stay as they
            // were.
            string fileName = MMIFile.NameAndExt(FileDialogBox.SelectedFileName);
            int nPos = 0;
            if ((nPos = fileName.IndexOf("_MB_")) > -1)
            {
                m_TextFileName.Text = fileName.Substring(0, nPos);
                m_ocbSelectItem.ComponentProperty["Lab_FileNameExt.Caption"] = fileName.Substring(nPos);
            }
            else if ((nPos = fileName.IndexOf("_SB_")) > -1)
            {
                m_TextFileName.Text = fileName.Substring(0, nPos);
                m_ocbSelectItem.ComponentProperty["Lab_FileNameExt.Caption"] = fileName.Substring(nPos);
            }
            else
            {
                nPos = fileName.LastIndexOf("_");
                if (nPos > 0)
                {
                    m_TextFileName.Text = fileName.Substring(0, nPos);
                    m_ocbSelectItem.ComponentProperty["Lab_FileNameExt.Caption"] = fileName.Substring(nPos);
                }
            }
            m_TextFileName.BringToFront();

            m_TextFileComment.BringToFront();
            // The comment is the text before the first '#', where GetFolderRecordByZip's item list
            // begins. If the comment cannot be read, the box keeps its current text.
            try
            {
                string szComment = ZipFunc.GetComment(m_szZipName);
                if (szComment.ToUpper().IndexOf("#") > -1)
                {
                    m_TextFileComment.Text = szComment.Substring(0, szComment.ToUpper().IndexOf("#"));
                    
                }
                else
                {
                    m_TextFileComment.Text = szComment;
                }
            } catch(System.Exception)
            {
            }
        }

        /// <summary>
        /// Comment entry for backup: the name is shown read-only and the comment is editable and
        /// focused. A fresh entry clears the comment; a return keeps it.
        /// </summary>
        private void OpenFileCommentInfo(bool bBack)
        {
            m_bSelectMode = false;
            m_ocbSelectItem.ComponentProperty["Pan_SplitFilePathLine.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Pan_SplitFileNameLine.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Pan_SplitHLine.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Pan_SplitCommitLine.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Pan_SplitTips.Visible"] = "False";
            m_ocbSelectItem.ComponentProperty["Lab_FilePath.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Lab_FilePathTitle.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Lab_FileNameTitle.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Lab_FileNameExt.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Lab_FileCommentTitle.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Lab_TotalTimeHint.Visible"] = "False";
            m_ocbSelectItem.ComponentProperty["Lab_BackupConclusion.Visible"] = "False";
            m_ocbSelectItem.ComponentProperty["Lab_ItemHint.ForeColor"] = "100,100,100";

            m_ocbSelectItem.ComponentProperty["Lab_FilePath.Caption"] = FileDialogBox.SelectedDirPath;
            // The backup caption replaces the restore caption that OpenFileInfo may have left on
            // the same label.
            m_ocbSelectItem.ComponentProperty["Lab_FileCommentTitle.Caption"] = ResMap.Lookup("MMI::Setup::Caption::SelectItem::Backup::FileComment");
            m_TextFileName.Visible = true;
            m_TextFileName.Enabled = false;
            m_TextFileComment.Visible = true;
            m_TextFileComment.Enabled = true;
            if (!bBack)
                m_TextFileComment.Text = "";
            m_TextFileComment.BringToFront();
            m_TextFileComment.Focus();
        }

        /// <summary>
        /// Confirmation step: everything is read-only, the conclusion text matches the current mode
        /// and a fresh time estimate is shown. CalculateTotalTime runs after the boxes are
        /// disabled, but disabling does not change Checked, so the estimate still follows the
        /// selection.
        /// </summary>
        private void OpenQueryInfo()
        {
            m_bSelectMode = false;
            for (int i = 0; i < m_checkBoxList.Count; i++)
            {
                m_checkBoxList[i].Enabled = false;
            }

            m_ocbSelectItem.ComponentProperty["Pan_SplitFilePathLine.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Pan_SplitFileNameLine.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Pan_SplitHLine.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Pan_SplitCommitLine.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Pan_SplitTips.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Lab_FilePath.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Lab_FilePathTitle.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Lab_FileNameTitle.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Lab_FileNameExt.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Lab_FileCommentTitle.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Lab_TotalTimeHint.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Lab_BackupConclusion.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Lab_ItemHint.ForeColor"] = "100,100,100";

            m_TextFileName.Visible = true;
            m_TextFileName.Enabled = false;
            m_TextFileComment.Visible = true;
            m_TextFileComment.Enabled = false;

            if (m_Type == EShowType.SysBack)
                m_ocbSelectItem.ComponentProperty["Lab_BackupConclusion.Caption"] = ResMap.Lookup("MMI::Setup::Caption::SelectItem::QueryBackup");
            else
                m_ocbSelectItem.ComponentProperty["Lab_BackupConclusion.Caption"] = ResMap.Lookup("MMI::Setup::Caption::SelectItem::QueryRestore");

            CalculateTotalTime();
        }

        /// <summary>
        /// Confirmation for an internal-disk backup: the suffix is hidden, the name is fixed to
        /// "SB_CRC.zip" and the comment is empty, since name and comment entry were skipped.
        /// </summary>
        private void OpenSBQueryInfo()
        {
            m_bSelectMode = false;
            for (int i = 0; i < m_checkBoxList.Count; i++)
            {
                m_checkBoxList[i].Enabled = false;
            }

            m_ocbSelectItem.ComponentProperty["Pan_SplitFilePathLine.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Pan_SplitFileNameLine.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Pan_SplitHLine.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Pan_SplitCommitLine.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Pan_SplitTips.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Lab_FilePath.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Lab_FilePathTitle.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Lab_FileNameTitle.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Lab_FileNameExt.Visible"] = "False";
            m_ocbSelectItem.ComponentProperty["Lab_FileCommentTitle.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Lab_TotalTimeHint.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Lab_BackupConclusion.Visible"] = "True";
            m_ocbSelectItem.ComponentProperty["Lab_ItemHint.ForeColor"] = "100,100,100";

            m_ocbSelectItem.ComponentProperty["Lab_FilePath.Caption"] = FileDialogBox.SelectedDirPath;
            m_ocbSelectItem.ComponentProperty["Lab_FileCommentTitle.Caption"] = ResMap.Lookup("MMI::Setup::Caption::SelectItem::Backup::FileComment");
            m_TextFileName.Visible = true;
            m_TextFileName.Enabled = false;
            m_TextFileComment.Visible = true;
            m_TextFileComment.Enabled = false;

            if (SB.bInternalDisk)
                m_TextFileName.Text = "SB_CRC.zip";

            m_TextFileComment.Text = "";

            if (m_Type == EShowType.SysBack)
                m_ocbSelectItem.ComponentProperty["Lab_BackupConclusion.Caption"] = ResMap.Lookup("MMI::Setup::Caption::SelectItem::QueryBackup");
            else
                m_ocbSelectItem.ComponentProperty["Lab_BackupConclusion.Caption"] = ResMap.Lookup("MMI::Setup::Caption::SelectItem::QueryRestore");

            CalculateTotalTime();
        }

        /// <summary>
        /// Goes back to item selection and hides every file field. With bBack false, the selection
        /// is reset to every item except 0 before availability is re-applied; with true, the user's
        /// choice is kept.
        /// </summary>
        private void CloseFileInfo(bool bBack)
        {
            if (!bBack)
            {
                for (int i = 1; i < m_checkBoxList.Count; i++)
                {
                    m_bCheckList[i] = true;
                }
                m_bCheckList[(int)SelectItem.CALLENO_BACKUP] = false;
            }
            InitialItemStatus();

            m_ocbSelectItem.ComponentProperty["Pan_SplitFilePathLine.Visible"] = "False";
            m_ocbSelectItem.ComponentProperty["Pan_SplitFileNameLine.Visible"] = "False";
            m_ocbSelectItem.ComponentProperty["Pan_SplitHLine.Visible"] = "False";
            m_ocbSelectItem.ComponentProperty["Pan_SplitCommitLine.Visible"] = "False";
            m_ocbSelectItem.ComponentProperty["Pan_SplitTips.Visible"] = "False";
            m_ocbSelectItem.ComponentProperty["Lab_FilePath.Visible"] = "False";
            m_ocbSelectItem.ComponentProperty["Lab_FilePathTitle.Visible"] = "False";
            m_ocbSelectItem.ComponentProperty["Lab_FileNameTitle.Visible"] = "False";
            m_ocbSelectItem.ComponentProperty["Lab_FileNameExt.Visible"] = "False";
            m_ocbSelectItem.ComponentProperty["Lab_FileCommentTitle.Visible"] = "False";
            m_ocbSelectItem.ComponentProperty["Lab_TotalTimeHint.Visible"] = "False";
            m_ocbSelectItem.ComponentProperty["Lab_BackupConclusion.Visible"] = "False";
            m_ocbSelectItem.ComponentProperty["Lab_ItemHint.ForeColor"] = "0,0,0";

            m_TextFileName.Visible = false;
            m_TextFileComment.Visible = false;
            m_bSelectMode = true;
        }

        /// <summary>
        /// Picks the rules for the current mode and asks OcApiTCP for the TCP state on every call.
        /// </summary>
        private void InitialItemStatus()
        {
            bool isTCPMode = false;
            if (OcApiTCP.IsTCPMode())
            {
                isTCPMode = true;
            }

            if (m_Type == EShowType.SysBack)
                InitialBackupStatus(isTCPMode);
            else if(m_Type == EShowType.SysRestr)
                InitialRestoreStatus(isTCPMode);
        }

        /// <summary>
        /// English names used as caption fallbacks and as keys for the availability checks in
        /// InitialBackupStatus and InitialRestoreStatus. Changing a string here changes those
        /// checks too. GetItemIndex accepts several of them in upper case.
        /// </summary>
        private static string GetItemString(int nIndex, string szDefault)
        {
            switch ((SelectItem)nIndex)
            {
                case SelectItem.PLC:
                    return "PLC Ladder";

                case SelectItem.PARAMETER:
                    return "Parameter";

                case SelectItem.PARAMETEREXT:
                    return "ParameterExt";

                case SelectItem.MACRO:
                    return "Macro";

                case SelectItem.REGISTRY:
                    return "Registry Data";

                case SelectItem.OCRES:
                    return "OCRes";

                case SelectItem.HISTORYALARM:
                    return "History Alarm";

                case SelectItem.OPLOG:
                    return "OpLog File";

                case SelectItem.DRIVERPARAM:
                    return "Driver Parameter";

                case SelectItem.DATALOG:
                    return "DataLog File";

                case SelectItem.ALLSELECT:
                    return "Select All";

                case SelectItem.CALLENO_BACKUP:
                    return "CallenoBackup";

                case SelectItem.AUTHODATA:
                    return "Authority Data";

                case SelectItem.SPLCADATA:
                    return "SPLCA Data";

                case SelectItem.ECAMDATA:
                    return "ECam Data";

                case SelectItem.SRI_PARAMETER:
                    return "SRI Parameter";

                case SelectItem.ROTDATA:
                    return "Rot Data";

                default:
                    return szDefault;
            }
        }

        /// <summary>
        /// Archive folder names returned by GetRestoreItemDirList. Select All and item 0 have none
        /// and get szDefault.
        /// </summary>
        private static string GetItemFolder(int nIndex, string szDefault)
        {
            switch ((SelectItem)nIndex)
            {
                case SelectItem.PLC:
                    return "Ladder";

                case SelectItem.PARAMETER:
                    return "Parameter";

                case SelectItem.PARAMETEREXT:
                    return "ParameterExt";

                case SelectItem.MACRO:
                    return "Macro";

                case SelectItem.REGISTRY:
                    return "Registry";

                case SelectItem.OCRES:
                    return "OCRes";

                case SelectItem.HISTORYALARM:
                    return "HistoryAlarm";

                case SelectItem.OPLOG:
                    return "OpLog";

                case SelectItem.DRIVERPARAM:
                    return "DriverParameter";


                case SelectItem.DATALOG:
                    return "DataLog";

                case SelectItem.AUTHODATA:
                    return "AuthoData";

                case SelectItem.SPLCADATA:
                    return "SPLCAData";

                case SelectItem.ECAMDATA:
                    return "ECamData";

                case SelectItem.SRI_PARAMETER:
                    return "SriParameter";

                case SelectItem.ROTDATA:
                    return "RotData";

                default:
                    return szDefault;
            }
        }

        /// <summary>
        /// Localized box captions. An index with no entry returns "", and On_Init then uses
        /// GetItemString instead.
        /// </summary>
        private static string GetItemResmap(int nIndex)
        {
            switch ((SelectItem)nIndex)
            {
                case SelectItem.PLC:
                    return ResMap.Lookup("MMI::Common::PLC");

                case SelectItem.PARAMETER:
                    return ResMap.Lookup("MMI::Common::Parameter");

                case SelectItem.PARAMETEREXT:
                    return ResMap.Lookup("MMI::Common::ParameterExt");

                case SelectItem.MACRO:
                    return ResMap.Lookup("MMI::Common::Macro");

                case SelectItem.REGISTRY:
                    return ResMap.Lookup("MMI::Common::Registry");

                case SelectItem.OCRES:
                    return ResMap.Lookup("MMI::Common::OCRes");

                case SelectItem.HISTORYALARM:
                    return ResMap.Lookup("MMI::Common::HistoryAlarm");

                case SelectItem.OPLOG:
                    return ResMap.Lookup("MMI::Common::OpLogFile");

                case SelectItem.DRIVERPARAM:
                    return ResMap.Lookup("MMI::Common::DriverParameter");

                case SelectItem.DATALOG:
                    return ResMap.Lookup("MMI::Common::DataLogFile");

                case SelectItem.ALLSELECT:
                    return ResMap.Lookup("MMI::Common::SelectAll");

                case SelectItem.CALLENO_BACKUP:
                    return ResMap.Lookup("MMI::Common::CALLENO_Backup");

                case SelectItem.AUTHODATA:
                    return ResMap.Lookup("MMI::Common::AuthorityData");

                case SelectItem.SPLCADATA:
                    return ResMap.Lookup("MMI::Common::SerialPLCAxisParam");

                case SelectItem.ECAMDATA:
                    return ResMap.Lookup("MMI::Common::ECamData");
                case SelectItem.SRI_PARAMETER:
                    return ResMap.Lookup("MMI::Common::SriParameter");
                case SelectItem.ROTDATA:
                    return ResMap.Lookup("MMI::Common::RotParam");

                default:
                    return "";
            }
        }

        /// <summary>
        /// Hint for the focused box in backup mode; an index with no entry gives "".
        /// </summary>
        private static string GetItemHintBackupResmap(int nIndex)
        {
            string szMessage = "";
            switch ((SelectItem)nIndex)
            {
                case SelectItem.ALLSELECT:
                    szMessage = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::AllSelect");
                    break;

                case SelectItem.PLC:
                    szMessage = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::PLC");
                    break;

                case SelectItem.PARAMETER:
                    szMessage = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::Parameter");
                    break;

                case SelectItem.PARAMETEREXT:
                    szMessage = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::ParameterExt");
                    break;

                case SelectItem.MACRO:
                    szMessage = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::Macro");
                    break;

                case SelectItem.REGISTRY:
                    szMessage = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::Registry");
                    break;

                case SelectItem.OCRES:
                    szMessage = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::OCRes");
                    break;

                case SelectItem.HISTORYALARM:
                    szMessage = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::HistoryAlarm");
                    break;

                case SelectItem.OPLOG:
                    szMessage = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::OpLogFile");
                    break;

                case SelectItem.DRIVERPARAM:
                    szMessage = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::DriverParameter");
                    break;

                case SelectItem.DATALOG:
                    szMessage = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::DataLogFile");
                    break;

                case SelectItem.CALLENO_BACKUP:
                    szMessage = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::SB");
                    break;

                case SelectItem.AUTHODATA:
                    szMessage = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::AuthoData");
                    break;

                case SelectItem.SPLCADATA:
                    szMessage = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::SerialPLCAxisParam");
                    break;

                case SelectItem.ECAMDATA:
                    szMessage = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::ECamData");
                    break;

                case SelectItem.SRI_PARAMETER:
                    szMessage = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::SriParameter");
                    break;
                case SelectItem.ROTDATA:
                    szMessage = ResMap.Lookup("MMI::Setup::Caption::Hint::Backup::RotParam");
                    break;

                default:
                    szMessage = "";
                    break;
            }

            return szMessage;
        }

        /// <summary>
        /// Hint for the focused box in restore mode. History alarm, operation log and data log have
        /// no entry and give "".
        /// </summary>
        private static string GetItemHintRestoreResmap(int nIndex)
        {
            string szMessage = "";
            switch ((SelectItem)nIndex)
            {
                case SelectItem.ALLSELECT:
                    szMessage = ResMap.Lookup("MMI::Setup::Caption::Hint::Restore::AllSelect");
                    break;

                case SelectItem.PLC:
                    szMessage = ResMap.Lookup("MMI::Setup::Caption::Hint::Restore::PLC");
                    break;

                case SelectItem.PARAMETER:
                    szMessage = ResMap.Lookup("MMI::Setup::Caption::Hint::Restore::Parameter");
                    break;

                case SelectItem.PARAMETEREXT:
                    szMessage = ResMap.Lookup("MMI::Setup::Caption::Hint::Restore::ParameterExt");
                    break;

                case SelectItem.MACRO:
                    szMessage = ResMap.Lookup("MMI::Setup::Caption::Hint::Restore::Macro");
                    break;

                case SelectItem.REGISTRY:
                    szMessage = ResMap.Lookup("MMI::Setup::Caption::Hint::Restore::Registry");
                    break;

                case SelectItem.OCRES:
                    szMessage = ResMap.Lookup("MMI::Setup::Caption::Hint::Restore::OCRes");
                    break;

                case SelectItem.DRIVERPARAM:
                    szMessage = ResMap.Lookup("MMI::Setup::Caption::Hint::Restore::DriverParameter");
                    break;

                case SelectItem.CALLENO_BACKUP:
                    szMessage = ResMap.Lookup("MMI::Setup::Caption::Hint::Restore::SB");
                    break;

                case SelectItem.AUTHODATA:
                    szMessage = ResMap.Lookup("MMI::Setup::Caption::Hint::Restore::AuthoData");
                    break;

                case SelectItem.SPLCADATA:
                    szMessage = ResMap.Lookup("MMI::Setup::Caption::Hint::Restore::SerialPLCAxisParam");
                    break;

                case SelectItem.ECAMDATA:
                    szMessage = ResMap.Lookup("MMI::Setup::Caption::Hint::Restore::ECamData");
                    break;

                case SelectItem.SRI_PARAMETER:
                    szMessage = ResMap.Lookup("MMI::Setup::Caption::Hint::Restore::SriParameter");
                    break;
                case SelectItem.ROTDATA:
                    szMessage = ResMap.Lookup("MMI::Setup::Caption::Hint::Restore::RotParam");
                    break;

                default:
                    szMessage = "";
                    break;
            }

            return szMessage;
        }

        /// <summary>
        /// Live size in bytes of the data behind an item, used for the backup time estimate. Item 0
        /// adds up three folders, and history alarm and Select All count as 0. Items guarded by
        /// File.Exists count 0 when their file is missing.
        /// </summary>
        private static ulong GetItemnNeedSize(int nIndex)
        {
            ulong nTotal = 0;
            switch ((SelectItem)nIndex)
            {
                case SelectItem.CALLENO_BACKUP:
                    nTotal = (ulong)Dir.GetSize(Paths.Res.Maker.Root);
                    nTotal += (ulong)Dir.GetSize(Paths.Res.RootDir);
                    nTotal += (ulong)Dir.GetSize(Paths.Dir.Sys);
                    break;
                
                case SelectItem.PLC:
                    nTotal = (ulong)MMIFile.GetSize(Paths.Dir.Ladder + "\\cnc.lad");
                    break;

                case SelectItem.PARAMETER:
                    nTotal = (ulong)Disk.GetSize(new List<string>() { "\\param.dat" });
                    break;

                case SelectItem.PARAMETEREXT:
                    
                    if (FILE.Exists(Paths.Dir.SysRes + "\\paramext.pxt"))
                        nTotal = (ulong)MMIFile.GetSize(Paths.Dir.SysRes + "\\paramext.pxt");
                    break;

                case SelectItem.MACRO:
                    nTotal = (ulong)Dir.GetSize(Paths.Dir.Macro);
                    break;

                case SelectItem.REGISTRY:
                    nTotal = (ulong)MMIFile.GetSize(Paths.Dir.User + "\\Registry.dat");
                    break;

                case SelectItem.OCRES:
                    nTotal = (ulong)Dir.GetSize(Paths.Res.Maker.Root);
                    break;

                case SelectItem.OPLOG:
                    if (File.Exists(Paths.Dir.User + "\\OPLog.0"))
                        nTotal = (ulong)MMIFile.GetSize(Paths.Dir.User + "\\OPLog.0");
                    break;

                case SelectItem.DRIVERPARAM:
                    if (File.Exists(Paths.Dir.User + "\\TunningParam.dat"))
                        nTotal = (ulong)MMIFile.GetSize(Paths.Dir.User + "\\TunningParam.dat");

                    if (File.Exists(Paths.Dir.User + "\\AxesLayout.xml"))
                        nTotal = (ulong)MMIFile.GetSize(Paths.Dir.User + "\\AxesLayout.xml");
                    // Checks SpindleLayout_S1.xml through SpindleLayout_S8.xml in the user folder.
                    for (int i = 0; i < 8; i++)
                    {
                        if (File.Exists(Paths.Dir.User + string.Format("\\SpindleLayout_S{0}.xml", i + 1)))
                            nTotal = (ulong)MMIFile.GetSize(Paths.Dir.User + string.Format("\\SpindleLayout_S{0}.xml", i + 1));
                    }
                    break;

                case SelectItem.DATALOG:
                    // Data log size is DataLog0.dat plus DataLog1.dat when each exists.
                    if (File.Exists(Paths.Dir.User + "\\DataLog0.dat"))
                        nTotal = (ulong)MMIFile.GetSize(Paths.Dir.User + "\\DataLog0.dat");

                    if (File.Exists(Paths.Dir.User + "\\DataLog1.dat"))
                        nTotal += (ulong)MMIFile.GetSize(Paths.Dir.User + "\\DataLog1.dat");
                    break;

                case SelectItem.SPLCADATA:
                    // Adds up the parameter files for axes 1 through NumOfAxis; missing ones add
                    // nothing.
                    for (int axis_I = 1; axis_I <= Calleno.KrnlAPI.SerialPLCAxis.API.NumOfAxis; axis_I++)
                    {
                        if(File.Exists(Paths.Dir.Param + String.Format("\\SerialPLC\\Param\\SerialPLCParam{0}.dat", axis_I)))
                        {
                            nTotal += (ulong)MMIFile.GetSize(Paths.Dir.Param + String.Format("\\SerialPLC\\Param\\SerialPLCParam{0}.dat", axis_I));
                        }
                    }

                    break;

                case SelectItem.ECAMDATA:
                    if (File.Exists(Paths.Dir.Param + "\\ECam.xml"))
                    {
                        nTotal = (ulong)MMIFile.GetSize(Paths.Dir.Param + "\\ECam.xml");
                    }
                    break;
                case SelectItem.ROTDATA:
                    if (File.Exists(Paths.Dir.Param + "\\RotParam.dat"))
                    {
                        nTotal = (ulong)MMIFile.GetSize(Paths.Dir.Param + "\\RotParam.dat");
                    }
                    break;

                case SelectItem.HISTORYALARM:
                    break;

                default:
                    nTotal = 0;
                    break;
            }

            return nTotal;
        }

        /// <summary>
        /// Case-insensitive map from a zip comment key or folder name to a SelectItem index.
        /// Several items accept both their English display name and their folder name. Unknown
        /// names return 0 and are filed under item 0; no name ever returns 1.
        /// </summary>
        private static int GetItemIndex(string szItem)
        {
            switch (szItem.ToUpper())
            {
                case "PLC LADDER":
                case "LADDER":
                    return (int)SelectItem.PLC;

                case "PARAMETER":
                    return (int)SelectItem.PARAMETER;

                case "PARAMETEREXT":
                    return (int)SelectItem.PARAMETEREXT;

                case "MACRO":
                case "ALARMMACRO":
                    return (int)SelectItem.MACRO;

                case "REGISTRY DATA":
                case "REGISTRY":
                    return (int)SelectItem.REGISTRY;

                // "PLUGIN" maps to OCRes, which matches the "Plugin" folder that
                // GetRestoreItemDirList always adds.
                case "OCRES":
                case "PLUGIN":
                    return (int)SelectItem.OCRES;

                case "HISTORY ALARM":
                case "HISTORYALARM":
                    return (int)SelectItem.HISTORYALARM;

                case "OPLOG FILE":
                case "OPLOG":
                    return (int)SelectItem.OPLOG;

                case "DRIVERPARAMETER":
                    return (int)SelectItem.DRIVERPARAM;

                case "DATALOG":
                    return (int)SelectItem.DATALOG;

                case "SYNTECBACKUP":
                    return (int)SelectItem.CALLENO_BACKUP;

                case "AUTHODATA":
                    return (int)SelectItem.AUTHODATA;

                case "SPLCADATA":
                    return (int)SelectItem.SPLCADATA;

                case "ECAMDATA":
                    return (int)SelectItem.ECAMDATA;

                case "SRIPARAMETER":
                    return (int)SelectItem.SRI_PARAMETER;
                case "ROTDATA":
                    return (int)SelectItem.ROTDATA;

                default:
                    return 0;
            }
        }
    }
}
