/*
 * Hosts one screen that switches among four stacked views: an XML page browser, a cycle table
 * editor, a local file list and a remote-capable file list. It brings one view to the front and
 * records which one in m_ShowType. Text actions enter through ProcessAction and the public prefix
 * handlers such as CUSTOMXML, CUSTOMTABLE and CUSTOMFILE, which look names up in
 * m_LocalCustomDoAction or parse key=value suffixes. Cycle data is kept in five groups; a group
 * index selects matching entries in the arrays of cycle names, open file names and registry slots,
 * and UpdateWorkPath points XMLDB and the lists at that group's folder. The constructor must build
 * the controls before the file system setup uses them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.OBControl;
using static Calleno.OpenCNC.OcApiTCP;

namespace Calleno.MMICommon
{
    public class Scr_CustomXml : ScreenBase
    {
        #region === Define ===

        /// <summary>
        /// Holds the horizontal and vertical scale factors filled in CreateScreen.
        /// CustomRelayout_Point and CustomRelayout_Size multiply base-unit layout values by them.
        /// </summary>
        private struct CStretch
        {
            public Double Vstretch;
            public Double Hstretch;
        };

        /// <summary>
        /// Records which of the stacked views is in front. Only the SwitchTo methods set it, and
        /// SetChildFocus reads it to decide where focus goes.
        /// </summary>
        private enum EShowType
        {
            Browser = 1,
            CycleEdit = 2,
            FileList = 3,
        };

        #endregion

        /// <summary>
        /// Upper bound for names typed into InputBox. Every create, copy, rename and save-as path
        /// accepts 1 to 80 characters and silently ignores any other length.
        /// </summary>
        private const int m_nMaxFileNameLen = 80;

        /// <summary>
        /// File import/export screen. While it is visible it receives keys, focus and unmatched
        /// actions ahead of the views below it.
        /// </summary>
        private Scr_FileI_O m_scrFileI_O = null;
        /// <summary>
        /// Cycle table editor view. In a non-popup instance it is also published as
        /// CustomApi.OCC_Custom, so the custom key actions hook its KeyDown event.
        /// </summary>
        private OCCycleEdit m_OC_CustomTable = null;
        private OCBrowser m_ocbCustomXml = null;
        /// <summary>
        /// Both file lists show the same folder. IsTCPMode picks which one is active, and each list
        /// operation below branches the same way.
        /// </summary>
        private OBFileList m_OB_FileList = null;
        private OBDipoleFileList m_OB_DipoleFileList = null;
        /// <summary>
        /// Popup panel parented to this screen. POPUPPAN loads and shows it, DOCLOSEPOPUP hides it,
        /// and its browser actions are forwarded through RaiseBrowserAction.
        /// </summary>
        private Scr_PopupCustomPanel m_scrPopupCustomPan = null;


        /// <summary>
        /// Maps upper-case action names to handlers. InitialLocalCustomAction fills it once, and
        /// ProcessAction, CUSTOMFILE and CUSTOMTABLE consult it before any prefix parsing.
        /// </summary>
        private Dictionary<String, DoActionHandler> m_LocalCustomDoAction
            = new Dictionary<string, DoActionHandler>();


        /// <summary>
        /// Starts as Browser. SetChildFocus chooses its focus target from this value.
        /// </summary>
        private EShowType m_ShowType = EShowType.Browser;

        /// <summary>
        /// 檔案副檔名
        /// </summary>
        private String m_szEXTENSION_Name = ".cyc";

        /// <summary>
        /// Set once in CreateScreen, depending on the machine type, and used for every popup and
        /// panel size given in base units.
        /// </summary>
        private CStretch m_CustomStretch;

        /// <summary>
        /// 儲存目前編輯框裡的值
        /// </summary>
        private String m_szInputString;

        /// <summary>
        /// Receives the focused component's value whenever either view requests an edit.
        /// </summary>
        private String m_szOldStringBackup = "";

        /// <summary>
        /// 處理特定的action
        /// </summary>
        private String[] m_szCustomFileSystemActions;

        /// <summary>
        /// Holds entries of the form KEY-ACTION or KEY-ACTION(n). The CUSTOMKEYACTS actions add and
        /// remove them, and they are matched against each key pressed in the cycle editor.
        /// </summary>
        private List<String> m_szCustomKeyActions;

        private String[] m_szCycleEditorProperty;

        /// <summary>
        /// 填入framework input panel內容須使用此變數
        /// </summary>
        private String m_szFocusName = "";

        /// <summary>
        /// Upper-case file name of the page last shown by CUSTOMXML, for example MILL.XML. The
        /// cycle table component name and the help name are derived from it.
        /// </summary>
        String m_szXmlName = "";

        /// <summary>
        /// Cycle的資料夾路徑
        /// </summary>
        String m_szWorkFilePath = "";

        /// <summary>
        /// Cycle type name of the open table. NewTableFile sets it, and LoadTableFile sets it from
        /// the file's CustomTableName element; inserting lines and saving both use it.
        /// </summary>
        String m_szCustomTableName = "";

        /// <summary>
        /// Name of the cycle table component inside the browser page: the page base name plus
        /// _CTable, e.g. MILL_CTable. Every CT action addresses this component.
        /// </summary>
        String m_szCycleTableName = "";

        /// <summary>
        /// Name of the page last loaded into m_scrPopupCustomPan, so repeated POPUPPAN calls for
        /// the same page skip the reload.
        /// </summary>
        String m_szCustomPanCache = "";

        /// <summary>
        /// Cycle data names for groups 0 to 4. This array, m_szOpenFileName and
        /// m_nOpenFileNameRegistry are always indexed together by the same group number.
        /// </summary>
        String[] m_szCycleName = new String[]{
                    "CustomXMLDBData",  
                    "CustomXMLDBData2",  
                    "CustomXMLDBData3",  
                    "CustomXMLDBData4",  
                    "CustomXMLDBData5"};

        /// <summary>
        /// Base name, without extension, of the file open in each group. An empty entry means no
        /// file is open, which makes SaveCycle and LoadCycle return without doing anything.
        /// </summary>
        String[] m_szOpenFileName = new String[]{
                                "",
                                "",
                                "",
                                "",
                                ""};
        /// <summary>
        /// m_nCurCYCGpIndex is the current group, 0 to 4. m_nPrevCYCGpIndex is the group that was
        /// current before the last ChangeCycleGroup; CUSTOMFILE_OPENFILE uses it to save that group
        /// before loading.
        /// </summary>
        private int m_nCurCYCGpIndex = 0;
        private int m_nPrevCYCGpIndex = 0;
        /// <summary>
        /// Registry slots that keep each group's open file name across restarts.
        /// InitiallCustomFileSystem reads them back, and the new, open and load paths write them.
        /// </summary>
        int[] m_nOpenFileNameRegistry = new int[]{
                                                3980,
                                                3960,
                                                3940,
                                                3920,
                                                3900 };

        /// <summary>
        /// The default constructor builds a full screen rather than a popup.
        /// </summary>
        public Scr_CustomXml() : this(false)
        {
        }

        /// <summary>
        /// Order matters here: CreateScreen builds the lists and the table editor, which
        /// InitiallCustomFileSystem then configures and may load files into. The local action map
        /// is filled last.
        /// </summary>
        public Scr_CustomXml(Boolean isPopup)
        {
            CreateScreen(isPopup);

            InitiallCustomFileSystem();

            InitialLocalCustomAction();
        }
        /// <summary>
        /// Hiding this screen also hides the file import/export screen.
        /// </summary>
        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            base.On_Hide(null, null);
            m_scrFileI_O.setScreenHide();
        }

        /// <summary>
        /// Keys are forwarded only while the import/export screen is showing; otherwise this screen
        /// handles no keys itself.
        /// </summary>
        protected internal override void On_KeyDown(object sender, KeyEventArgs e)
        {
            if (m_scrFileI_O.Visible)
            {
                m_scrFileI_O.On_KeyDown(sender, e);
            }
        }

        /// <summary>
        /// Focus goes to the import/export screen when it is visible, otherwise to the view named
        /// by m_ShowType. For the browser, SetFocusToExtComp gets the first try, and the browser
        /// takes focus only if that call returns false.
        /// </summary>
        protected internal override void SetChildFocus()
        {
            if (m_scrFileI_O.Visible)
            {
                m_scrFileI_O.SetChildFocus();
                return;
            }
            switch (m_ShowType)
            {
                case EShowType.CycleEdit:
                    m_OC_CustomTable.Focus();
                    break;
                case EShowType.FileList:
                    if (OcApiTCP.IsTCPMode())
                    {
                        m_OB_DipoleFileList.Focus();
                        m_OB_DipoleFileList.SetFocus();
                    }
                    else
                    {
                        m_OB_FileList.Focus();
                        m_OB_FileList.SetFocus();
                    }
                    break;
                default:
                    if (!SetFocusToExtComp())
                        m_ocbCustomXml.Focus();
                    break;
            }
        }

        /// <summary>
        /// Dispatch order: refresh the work folder for the current group, try the local handler map
        /// with the trimmed upper-case action, then the CUSTOMKEYACTS prefixes, then the
        /// import/export screen if visible, and finally restore focus.
        /// </summary>
        protected internal override void ProcessAction(object sender, ActionEventArgs e)
        {
            UpdateWorkPath(m_nCurCYCGpIndex);
            String stringTag = e.Action;
            stringTag = stringTag.Trim();
            stringTag = stringTag.ToUpper();

            // A missing key throws KeyNotFoundException and lands in the empty catch. Any
            // exception thrown inside a handler lands there too, so in both cases the action falls
            // through to the checks below.
            try
            {
                m_LocalCustomDoAction[stringTag].Invoke(sender, e);
                return;
            }
            catch (Exception)
            {
            }

            try
            {
                // Adds entries from the raw action text, keeping its case. For example,
                // CUSTOMKEYACTS+=F1-DOEXITPOPUP,F2-SAVE(0) adds two entries. Removing the handler
                // before adding it keeps a single subscription from this screen however often this
                // runs.
                if (stringTag.StartsWith("CUSTOMKEYACTS+="))
                {
                    if (m_szCustomKeyActions == null)
                    {
                        m_szCustomKeyActions = new List<string>();
                    }
                    m_szCustomKeyActions.AddRange(
                        e.Action.Substring("CUSTOMKEYACTS+=".Length).Split(','));

                    CustomApi.OCC_Custom.KeyDown -= new KeyEventHandler(OCC_Custom_KeyDown);
                    CustomApi.OCC_Custom.KeyDown += new KeyEventHandler(OCC_Custom_KeyDown);
                    return;
                }
                // Detaches the key handler and empties the list, which turns every custom key off
                // at once.
                if (stringTag.StartsWith("CUSTOMKEYACTS--"))
                {
                    CustomApi.OCC_Custom.KeyDown -= new KeyEventHandler(OCC_Custom_KeyDown);
                    m_szCustomKeyActions.Clear();
                    return;
                }
                // Removes every occurrence of each listed entry. Entries must match the stored
                // text exactly, including case and any (n) suffix.
                if (stringTag.StartsWith("CUSTOMKEYACTS-="))
                {
                    if (m_szCustomKeyActions != null)
                    {
                        String[] del = e.Action.Substring("CUSTOMKEYACTS-=".Length).Split(',');
                        foreach (String item in del)
                        {
                            while (m_szCustomKeyActions.Contains(item))
                            {
                                m_szCustomKeyActions.Remove(item);
                            }
                        }
                    }
                    return;
                }
            }
            catch { }

            // Actions not handled above reach the import/export screen only while it is visible.
            if (m_scrFileI_O.Visible)
            {
                m_scrFileI_O.ProcessAction(sender, e);
            }
            
            SetChildFocus();
        }

        /// <summary>
        /// Changes the extension used by the new, open and save paths and filters both lists by it.
        /// For example, .nc gives the filter *.nc.
        /// </summary>
        public void FilelistExtNameSet(String szFilter)
        {
            m_szEXTENSION_Name = szFilter;
            m_OB_FileList.Filter = "*" + m_szEXTENSION_Name;
            m_OB_DipoleFileList.Filter = "*" + m_szEXTENSION_Name;
        }

        /// <summary>
        /// Returns the selected entry of whichever list is active, without its extension. For
        /// example, Part1.cyc becomes Part1.
        /// </summary>
        public String GetFileListSelectedName()
        {
            String szName;

            if (OcApiTCP.IsTCPMode())
            {
                szName = m_OB_DipoleFileList.GetFileName(m_OB_DipoleFileList.FileIndex);
            }
            else
            {
                szName = m_OB_FileList.GetFileName(m_OB_FileList.FileIndex);
            }
            return Path.GetFileNameWithoutExtension(szName);
        }

        /// <summary>
        /// Writes group 0's open name only, whatever group is current, and leaves the registry slot
        /// unchanged.
        /// </summary>
        public void OpenFileNameSet(string szFileName)
        {
            m_szOpenFileName[0] = szFileName;
        }

        /// <summary>
        /// Lets outside code point XMLDB and the work path at the current group's folder.
        /// </summary>
        public void WorkPathSet()
        {
            UpdateWorkPath(m_nCurCYCGpIndex);
        }

        /// <summary>
        /// Handles the popup input's finish event. The sender must be the Scr_PopupInput, and the
        /// text in its text box 1 is applied to the focused browser component. Modify types other
        /// than absolute and incremental do nothing.
        /// </summary>
        private void DOSCRPOPUPINPUTMODIFYFINISH(object sender, ActionEventArgs e)
        {
            Scr_PopupInput popupInput = (Scr_PopupInput)sender;
            Scr_PopupInput.ModifyType modifyType = popupInput.GetModifyType();

            switch (modifyType)
            {
                case Scr_PopupInput.ModifyType.Type_Absolute:
                    DoAbsoluteModify(popupInput.GetTxtBoxContent(1));
                    break;
                case Scr_PopupInput.ModifyType.Type_Incremental:
                    DoIncrementalModify(popupInput.GetTxtBoxContent(1));
                    break;
            }
        }

        /// <summary>
        /// Replaces the focused component's Value with the number typed. Non-numeric input leaves
        /// the value unchanged.
        /// </summary>
        private void DoAbsoluteModify(String szModifyValue)
        {
            double dblModifyValue = 0;

            if (!Num.isNumber(szModifyValue))
            {
                return;
            }
            dblModifyValue = Double.Parse(szModifyValue);
            m_ocbCustomXml.ComponentProperty[m_szFocusComponent + ".Value"] = dblModifyValue.ToString();
        }

        /// <summary>
        /// Adds the typed number to the current Value; for example, a current 10 and an input of
        /// 2.5 give 12.5. If either text is not numeric, nothing changes.
        /// </summary>
        private void DoIncrementalModify(String szModifyValue)
        {
            double dblModifyValue = 0;
            double dblValue = 0;
            String szValue = m_ocbCustomXml.ComponentProperty[m_szFocusComponent + ".Value"];

            if (!(Num.isNumber(szModifyValue) && Num.isNumber(szValue)))
            {
                return;
            }
            dblModifyValue = Double.Parse(szModifyValue);
            dblValue = Double.Parse(szValue);
            dblValue += dblModifyValue;

            m_ocbCustomXml.ComponentProperty[m_szFocusComponent + ".Value"] = dblValue.ToString();
        }

        // CUSTOMFILE_XXXXXX

        public void CUSTOMFILE(object sender, ActionEventArgs e)
        {
            // The whole upper-cased action is the lookup key here, so only exact names such as
            // CUSTOMFILE_SAVEFILE reach the map. Anything else falls through to the NEWFILE form
            // below.
            String stringTag = e.Action.ToUpper();
            try
            {
                m_LocalCustomDoAction[stringTag].Invoke(sender, e);
                return;
            }
            catch (Exception)
            {
            }

            // CUSTOMFILE_NEWFILE may carry _A=act1,act2. These actions are cut from the raw text
            // and raised only after the file has been created.
            if (stringTag.StartsWith("CUSTOMFILE_NEWFILE"))
            {
                String[] actions = null;
                if (stringTag.IndexOf("_A=") >= 0)
                {
                    actions = e.Action.Substring(e.Action.IndexOf("_A=") + 3).Split(',');
                }
                if (InputBox.Show(ResMap.Lookup("MMI::Program::InputFile"), ResMap.Lookup("MMI::FileMgr::Title"), "")
                    == DialogResult.OK)
                {
                    // Creation needs a name of 1 to 80 characters that is not already present in
                    // the group folder. Otherwise nothing happens and no message is shown.
                    if (0 < InputBox.InputValue.Length && InputBox.InputValue.Length <= m_nMaxFileNameLen &&
                        !File.Exists(m_szWorkFilePath + "\\" + InputBox.InputValue + m_szEXTENSION_Name))
                    {
                        // Fresh cycle data for the current group is saved under the new name, and
                        // the active list is refreshed by reassigning DirPath. The name is then
                        // recorded as this group's open file, both in memory and in its registry
                        // slot.
                        XMLDB.newCycleData(m_szCycleName[m_nCurCYCGpIndex]);
                        XMLDB.saveCycleData(InputBox.InputValue, m_szCycleName[m_nCurCYCGpIndex]);
                        if (OcApiTCP.IsTCPMode())
                        {
                            m_OB_DipoleFileList.DirPath = m_szWorkFilePath;
                        }
                        else
                        {
                            m_OB_FileList.DirPath = m_szWorkFilePath;
                        }
                        m_szOpenFileName[m_nCurCYCGpIndex] = InputBox.InputValue;
                        Cnc.RegistryVar.PutString(m_nOpenFileNameRegistry[m_nCurCYCGpIndex], m_szOpenFileName[m_nCurCYCGpIndex]);
                        if (actions != null)
                        {
                            foreach (String item in actions)
                            {
                                RaiseBrowserAction(this, new ActionEventArgs(item));
                            }
                        }
                    }
                }
            }
        }

        // LOADCYCFILE_XXXXXX
        public void LOADCYCFILE(object sender, ActionEventArgs e)
        {
            // Both forms read the name from the upper-cased text, so LOADCYCFILE_NAME=part1 loads
            // PART1. The STORAGE form passes its text to CustomApi.ProcessCycFileName and loads
            // whatever non-empty name comes back.
            String stringTag = e.Action.ToUpper();

            if (stringTag.StartsWith("LOADCYCFILE_NAME="))
            {
                String name = stringTag.Substring("LOADCYCFILE_NAME=".Length).Trim();
                if (name.Length > 0)
                {
                    XMLDB.loadCycleData(name);
                }
            }
            else if ( stringTag.StartsWith("LOADCYCFILE_STORAGE="))
            {
                String name = CustomApi.ProcessCycFileName(
                                stringTag.Substring("LOADCYCFILE_STORAGE=".Length));
                if (name.Length > 0)
                {
                    XMLDB.loadCycleData(name);
                }
            }
        }

        // SAVECYCFILE_XXXXXX
        public void SAVECYCFILE(object sender, ActionEventArgs e)
        {
            // Each form asks for Yes/No confirmation showing the name plus .cyc, then saves the
            // current group's cycle data under that name. Answering No, or giving an empty name,
            // saves nothing.
            String stringTag = e.Action.ToUpper();

            if (stringTag.StartsWith("SAVECYCFILE_NAME="))
            {
                String name = stringTag.Substring("SAVECYCFILE_NAME=".Length);
                if (name.Length > 0)
                {
                    DialogResult dr = ShowMessageBox.Show(
                        ResMap.Lookup("MMI::CustomAct::SaveConfirm") +
                        name + ".cyc ?",
                        ResMap.Lookup("MMI::CustomAct::Title"),
                        Frm_MMIMessageBox.InputButton.YesNo,
                        false);
                    if (dr == DialogResult.Yes)
                    {
                        XMLDB.saveCycleData(name, m_szCycleName[m_nCurCYCGpIndex]);
                    }
                }
            }
            else if (stringTag.StartsWith("SAVECYCFILE_STORAGE="))
            {
                String name = CustomApi.ProcessCycFileName(
                                stringTag.Substring("SAVECYCFILE_STORAGE=".Length));
                if (name.Length > 0)
                {
                    DialogResult dr = ShowMessageBox.Show(
                        ResMap.Lookup("MMI::CustomAct::SaveConfirm") +
                        name + ".cyc ?",
                        ResMap.Lookup("MMI::CustomAct::Title"),
                        Frm_MMIMessageBox.InputButton.YesNo,
                        false);
                    if (dr == DialogResult.Yes)
                    {
                        XMLDB.saveCycleData(name, m_szCycleName[m_nCurCYCGpIndex]);
                    }
                }
            }
        }

        // CUSTOMXML_XXXX
        public void CUSTOMXML(object sender, ActionEventArgs e)
        {
            // The layout is CUSTOMXML_<page>. The first 10 characters, CUSTOMXML_, are dropped, so
            // CUSTOMXML_MILL.XML shows page MILL.XML from Common\AppData.
            String stringTag = e.Action.ToUpper();

            RaiseSwitchScreen();

            String szDisplayXml = stringTag.Substring(10, stringTag.Length - 10);

            //若存取資料為顯示中狀態。回復為關閉狀態
            if (m_scrFileI_O.Visible)
            {
                m_scrFileI_O.setScreenHide();
            }

            // CUSTOMXML_CUSTOMFILESYSTEM_X=10_Y=40_W=600_A=act1,act2 shows the file list instead
            // of a page. The parts separated by _ set list geometry, column lengths and font.
            // Everything after the first A= becomes the actions raised when a file is selected.
            if (szDisplayXml.StartsWith("CUSTOMFILESYSTEM"))
            {
                if (szDisplayXml.IndexOf("A=") != -1)
                {
                    m_szCustomFileSystemActions = e.Action.Substring(e.Action.IndexOf("A=") + 2).Split(',');
                }

                String[] s_data = szDisplayXml.Substring(16).Split('_');
                foreach (String item in s_data)
                {
                    // Only parts of at least three characters with = as the second character
                    // count. Empty and malformed parts are skipped, and E, G, T, U and V are
                    // accepted but not used.
                    if (item.Length >= 3 && item[1] == '=')
                    {
                        switch (item[0])
                        {

                            case ('E'):
                            case ('G'):
                            case ('T'):
                            case ('U'):
                            case ('V'):

                                break;
                            case ('X'):
                                // Each key applies the same value to both lists, taking the other
                                // coordinate from the local list so the two stay aligned. For
                                // example, X=10 moves both lists to x 10.
                                m_OB_FileList.Location = new Point(Num.FastIntParse(item.Substring(2)), m_OB_FileList.Location.Y);
                                m_OB_DipoleFileList.Location = new Point(Num.FastIntParse(item.Substring(2)), m_OB_FileList.Location.Y);
                                break;
                            case ('Y'):
                                m_OB_FileList.Location = new Point(m_OB_FileList.Location.X, Num.FastIntParse(item.Substring(2)));
                                m_OB_DipoleFileList.Location = new Point(m_OB_FileList.Location.X, Num.FastIntParse(item.Substring(2)));
                                break;
                            case ('W'):
                                m_OB_FileList.Size = new Size(Num.FastIntParse(item.Substring(2)), m_OB_FileList.Size.Height);
                                m_OB_DipoleFileList.Size = new Size(Num.FastIntParse(item.Substring(2)), m_OB_FileList.Size.Height);
                                break;
                            case ('H'):
                                m_OB_FileList.Size = new Size(m_OB_FileList.Size.Width, Num.FastIntParse(item.Substring(2)));
                                m_OB_DipoleFileList.Size = new Size(m_OB_FileList.Size.Width, Num.FastIntParse(item.Substring(2)));
                                break;
                            case ('N'):
                                m_OB_FileList.NameLength = Num.FastIntParse(item.Substring(2));
                                m_OB_DipoleFileList.NameLength = Num.FastIntParse(item.Substring(2));
                                break;
                            case ('D'):
                                m_OB_FileList.DateLength = Num.FastIntParse(item.Substring(2));
                                m_OB_DipoleFileList.DateLength = Num.FastIntParse(item.Substring(2));
                                break;
                            case ('S'):
                                m_OB_FileList.SizeLength = Num.FastIntParse(item.Substring(2));
                                m_OB_DipoleFileList.SizeLength = Num.FastIntParse(item.Substring(2));
                                break;
                            case ('C'):
                                m_OB_FileList.CommentLength = Num.FastIntParse(item.Substring(2));
                                m_OB_DipoleFileList.CommentLength = Num.FastIntParse(item.Substring(2));
                                break;
                            case ('F'):
                                // F gives a point size in base units, scaled by ScreenStretch. For
                                // example, F=12 with a stretch of 1.5 gives 18.
                                m_OB_FileList.Font = new Font(m_OB_FileList.Font.Name, Num.FastIntParse(item.Substring(2)) * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
                                m_OB_DipoleFileList.Font = new Font(m_OB_FileList.Font.Name, Num.FastIntParse(item.Substring(2)) * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
                                break;
                        }
                    }
                }
                // Entering the list view points both lists at the current group folder and
                // disables the browser before switching.
                m_OB_FileList.DirPath = m_szWorkFilePath;
                m_OB_DipoleFileList.DirPath = m_szWorkFilePath;
                m_ocbCustomXml.Enabled = false;
                SwitchToFileList();
                return;
            }

            // The page update registration is dropped before the new page loads and restored
            // afterwards. The help name and the table component name are derived from the page
            // name in between.
            m_ocbCustomXml.UnRegisterPageUpdateInfo();
            SwitchToBrowser();
            m_ocbCustomXml.Enabled = true;
            m_ocbCustomXml.LoadPage(Paths.Res.RePath("\\Common\\AppData\\" + szDisplayXml), true);
            setScreenShow();
            m_szXmlName = szDisplayXml;
            // For example, MILL.XML yields the table component MILL_CTable and the help name MILL.
            // The .XML search relies on the name having been upper-cased above.
            m_szCycleTableName = System.IO.Path.GetFileNameWithoutExtension(m_szXmlName) + "_CTable";
            m_szHelpFile = m_szXmlName.Substring(0, m_szXmlName.LastIndexOf(".XML"));
            m_ocbCustomXml.RegisterPageUpdateInfo();
        }

        //CUSTOMTABLE_XXXXXX
        public void CUSTOMTABLE(object sender, ActionEventArgs e)
        {
            // The lookup key is the action up to the first =. So CUSTOMTABLE_TOPLINE=5 reaches
            // CUSTOMTABLE_TOPLINE, with its argument still available in e.Action.
            RaiseSwitchScreen();
            String stringTag = e.Action.ToUpper();
            int pos = stringTag.IndexOf("=");
            if (pos != -1)
            {
                stringTag = stringTag.Substring(0, pos);
            }
            try
            {
                m_LocalCustomDoAction[stringTag].Invoke(sender, e);
                return;
            }
            catch (Exception)
            {
            }

            String stringTag2 = e.Action.ToUpper();
            // CUSTOMTABLE_PROPERTY_ is 21 characters long. The rest, e.g. LNO=@100,MODE=R20, is
            // split on commas and written out immediately.
            if (stringTag2.StartsWith("CUSTOMTABLE_PROPERTY_"))
            {
                m_szCycleEditorProperty = stringTag2.Substring(21).Split(',');
                ProcessCEProperty();
            }
        }

        // CUSTOMATTR_XXXXXX.
        public void CUSTOMATTR(object sender, ActionEventArgs e)
        {
            // Splits CUSTOMATTR_Comp.Attr=Value; both indexes point one past their separator. For
            // CUSTOMATTR_Lab1.Caption=Hi, the last dot gives dot 16 and the = gives equ 24, so the
            // component is Lab1, the attribute is Caption and the value is Hi.
            int dot = e.Action.Trim().LastIndexOf(".") + 1;
            int equ = e.Action.Trim().IndexOf("=") + 1;
            // A dot inside the value, as in Lab1.Value=1.5, puts the last dot after the =. In that
            // case the dot is searched again in the text before the =.
            if (equ < dot)
            {
                String test = e.Action.Substring(0, equ);
                dot = test.Trim().LastIndexOf(".") + 1;
            }
            String szCompName = e.Action.Trim().Substring(11, dot - 1 - 11);
            String szAttrName = e.Action.Trim().Substring(dot, equ - dot - 1);
            String szValue = e.Action.Substring(equ);

            m_ocbCustomXml.ComponentProperty[szCompName + "." + szAttrName] = szValue;
        }

        // CUSTOMDEFALUT_XXXXXX

        public void CUSTOMDEFAULT(object sender, ActionEventArgs e)
        {
            // Everything after the 14-character prefix CUSTOMDEFAULT_ is the cycle name handed to
            // XMLDB.newCycleData.
            String name = e.Action.Substring(14);
            XMLDB.newCycleData(name);
        }

        // POPUPXML_XXXXXX
        public void POPUPXML(object sender, ActionEventArgs e)
        {
            // POPUPXML_ is 9 characters long. The remainder may carry size, position and title
            // keys, which getScreenParameter parses.
            RaiseSwitchScreen();
            String szDisplayXml = e.Action.Substring(9);
            OCB_CustomXml_Load_Page_With_Property(szDisplayXml);
        }

        // POPUPPAN_XXXXXX
        public void POPUPPAN(object sender, ActionEventArgs e)
        {
            // Reloads the panel only when the requested page differs from the cached one, then
            // shows the panel above the other controls.
            String szDisplayXml = e.Action.Substring(9);
            if (szDisplayXml != m_szCustomPanCache)
            {
                m_scrPopupCustomPan.OCB_CustomXml_Load_Page_With_Property(szDisplayXml);
                m_szCustomPanCache = szDisplayXml;
            }
            m_scrPopupCustomPan.Visible = true;
            m_scrPopupCustomPan.BringToFront();
        }
        public void DOCLOSEPOPUP(object sender, ActionEventArgs e)
        {
            m_scrPopupCustomPan.setScreenHide();
        }

        protected override void On_Show()
        {
            // For the VERCONFICKWARNING page, the two captions are filled with the client and
            // kernel versions and the function menu switches to ExitPopup, all before the base
            // show runs.
            if (Str.Equ(m_ocbCustomXml.PageName, "VERCONFICKWARNING"))
            {
                m_ocbCustomXml.ComponentProperty["Lab_MMIVerValue.Caption"] = Ver.Client();
                m_ocbCustomXml.ComponentProperty["Lab_KernelVerValue.Caption"] = Ver.Kernel();
                RaiseChangeFenu("ExitPopup");
            }

            base.On_Show();
        }

        /// <summary>
        /// All four views are laid over the same client rectangle; which one shows is decided by
        /// BringToFront, not by position. The null checks let this run before every view exists.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            Rectangle rect = GetClientRect();

            if (m_ocbCustomXml != null)
            {
                m_ocbCustomXml.Location = new Point(rect.X, rect.Y);
                m_ocbCustomXml.Size = new Size(rect.Width, rect.Height);
            }
            if (m_OB_FileList != null)
            {
                m_OB_FileList.Location = new Point(rect.X, rect.Y);
                m_OB_FileList.Size = new Size(rect.Width, rect.Height);
            }
            if (m_OB_DipoleFileList != null)
            {
                m_OB_DipoleFileList.Location = new Point(rect.X, rect.Y);
                m_OB_DipoleFileList.Size = new Size(rect.Width, rect.Height);
            }
            if (m_OC_CustomTable != null)
            {
                m_OC_CustomTable.Location = new Point(rect.X, rect.Y);
                m_OC_CustomTable.Size = new Size(rect.Width, rect.Height);
            }
            base.OnResize(e);
        }

        /// <summary>
        /// 啟用檔案系統的相關動作
        /// </summary>
        private void SwitchScreen(Object sender, String szScreenName)
        {
            // When the external device is the network CNC path and there is no connection, a
            // message is shown and the import/export screen stays hidden.
            if (MMIApi.ExternalDevice() == "\\NetWork\\CNC" && !NetDir.API.bConnect)
            {
                ShowMessageBox.Show(MMIApi.ExternalDeviceNotExist());
                return;
            }

            // Showing the screen and changing the function menu happen only while the screen is
            // hidden, so repeated requests do not push the menu again.
            if (!m_scrFileI_O.Visible)
            {
                m_scrFileI_O.setScreenShow();
                RaiseChangeFenu("FileImportExport");
            }
        }

        /// <summary>
        /// Scales base units by the stretch factors and truncates the result. For example, 540
        /// times 1.25 gives 675, and 460 times 1.5 gives 690.
        /// </summary>
        private Point CustomRelayout_Point(int x, int y)
        {
            return new Point((int)(x * m_CustomStretch.Hstretch), (int)(y * m_CustomStretch.Vstretch));
        }

        private Size CustomRelayout_Size(int w, int h)
        {
            return new Size((int)(w * m_CustomStretch.Hstretch), (int)(h * m_CustomStretch.Vstretch));
        }

        /// <summary>
        /// Parses "file.xml", "file.xml_K=v_..." or "file_W_H". Defaults are 400x400 at (192,100)
        /// in base units, with the title shown; any parse error restores them.
        /// </summary>
        private void getScreenParameter(String szActionContent, ref String szFileName, ref Int32 nWidth,
                                    ref Int32 nHeight, ref Int32 nLeft, ref Int32 nTop, ref Int32 nIsShowTitle)
        {
            // These defaults apply whenever a key is absent. The catch below restores the numbers,
            // while szFileName keeps whatever value it had at that point.
            nWidth = 400;
            nHeight = 400;
            nLeft = 192;
            nTop = 100;
            nIsShowTitle = 1;
            szFileName = "";

            String[] result = szActionContent.Split('_');
            int actionLenght = result.Length;
            try
            {
                // Form one: the last part holds .XML, so the whole text is the file name,
                // underscores included, e.g. Tool_Pop.xml.
                if (result[actionLenght - 1].ToUpper().IndexOf(".XML") > -1)
                {
                    szFileName = result[0];
                    for (int i = 1; i < actionLenght; i++)
                    {
                        szFileName = szFileName + "_" + result[i];
                    }
                    return;
                }
                else if (result[actionLenght - 1].ToUpper().IndexOf("=") > -1)
                {
                    // Form two has keys after the file name, read from the end backwards until the
                    // part holding .XML is met. For example, Pop.xml_W=300_H=200_T=0 gives width
                    // 300, height 200, no title and file Pop.xml.
                    for (int i = actionLenght - 1; i >= 0; i--)
                    {
                        if (result[i].ToUpper().IndexOf(".XML") > -1)
                        {
                            szFileName = result[0];
                            for (int index = 1; index <= i; index++)
                            {
                                szFileName = szFileName + "_" + result[index];
                            }
                            return;
                        }

                        // A part whose second character is not = stops parsing with the file name
                        // still empty. A one-character part throws here instead, and the catch
                        // resets the sizes.
                        if (result[i][1] != '=')
                        {
                            return;
                        }

                        // Keys are case-insensitive. U and V are accepted but not used, and
                        // unknown letters are ignored.
                        switch (result[i].ToUpper()[0])
                        {
                            case ('U'):
                            case ('V'):
                                break;
                            case ('W'):
                                nWidth = Num.FastIntParse(result[i].Substring(2));
                                break;
                            case ('H'):
                                nHeight = Num.FastIntParse(result[i].Substring(2));
                                break;
                            case ('X'):
                                nLeft = Num.FastIntParse(result[i].Substring(2));
                                break;
                            case ('Y'):
                                nTop = Num.FastIntParse(result[i].Substring(2));
                                break;
                            case ('T'):
                                nIsShowTitle = Num.FastIntParse(result[i].Substring(2));
                                break;
                        }
                    }
                }
                else
                {
                    // Here the last two parts are width and height in base units, as W and H are
                    // in the key form.
                    nWidth = Num.FastIntParse(result[actionLenght - 2]);
                    nHeight = Num.FastIntParse(result[actionLenght - 1]);
                    // For example, Pop_300_200 gives width 300, height 200 and file name Pop, with
                    // no extension.
                    szFileName = result[0];
                    for (int i = 1; i < actionLenght - 2; i++)
                    {
                        szFileName = szFileName + "_" + result[i];
                    }
                    return;
                }
            }
            catch
            {
                nWidth = 400;
                nHeight = 400;
                nLeft = 192;
                nTop = 100;
                nIsShowTitle = 1;
            }
        }

        /// <summary>
        /// Runs on each key pressed in the cycle editor. Every entry whose text before the first -
        /// equals the key's name fires, so one key can raise several actions.
        /// </summary>
        void OCC_Custom_KeyDown(object sender, KeyEventArgs e)
        {
            if (m_szCustomKeyActions != null)
            {
                foreach (String item in m_szCustomKeyActions)
                {
                    // Entries without a - are skipped.
                    int splitPos = item.IndexOf("-");
                    if (splitPos >= 0)
                    {
                        String act;
                        if (item.Substring(0, splitPos) == e.KeyCode.ToString())
                        {
                            bool handled = true;
                            int s, err;
                            // For F1-SAVE(0), the action is SAVE and the key is left unhandled.
                            // Without parentheses, the action is all the text after - and the key
                            // is marked handled. A number that fails to convert keeps handled
                            // true.
                            s = item.IndexOf("(");
                            err = item.IndexOf(")");
                            if (s >= 0 && err >= 0)
                            {
                                try
                                {
                                    handled = Convert.ToInt32(item.Substring(s + 1, err - (s + 1))) == 0 ? false : true;
                                }
                                catch { }
                            }
                            else
                            {
                                s = item.Length;
                            }
                            act = item.Substring(splitPos + 1, s - (splitPos + 1));
                            RaiseBrowserAction(this, new ActionEventArgs(act));
                            e.Handled = handled;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each item is matched by prefix, and its storage text after = goes to PutCEProperty. For
        /// example, MODE=R20 writes 0, 1 or 2 for Edit, Monitor or List into R register 20.
        /// </summary>
        private void ProcessCEProperty()
        {
            if (m_szCycleEditorProperty != null)
            {

                foreach (String item in m_szCycleEditorProperty)
                {
                    if (item.StartsWith("LNO"))
                    {
                        PutCEProperty(m_OC_CustomTable.LineNo, item.Substring("LNO=".Length));
                    }
                    if (item.StartsWith("LENGTH"))
                    {
                        PutCEProperty(m_OC_CustomTable.Length, item.Substring("LENGTH=".Length));
                    }
                    if (item.StartsWith("MODE"))
                    {
                        int val = 0;
                        switch (m_OC_CustomTable.OpMode)
                        {
                            case OCCycleEdit.EOpMode.Edit: val = 0; break;
                            case OCCycleEdit.EOpMode.Monitor: val = 1; break;
                            case OCCycleEdit.EOpMode.List: val = 2; break;
                        }
                        PutCEProperty(val, item.Substring("MODE=".Length));
                    }
                    if (item.StartsWith("MODIFY"))
                    {
                        PutCEProperty(m_OC_CustomTable.Modify ? 1 : 0, item.Substring("MODIFY=".Length));
                    }
                    // CYCNAME writes a string rather than a number: the open file name plus
                    // extension, e.g. Part1.cyc. The first character selects global, R register or
                    // registry storage. An index that fails to convert is ignored.
                    if (item.StartsWith("CYCNAME"))
                    {
                        String type = item.Substring("CYCNAME=".Length, 1);
                        try
                        {
                            int num = Convert.ToInt32(item.Substring("CYCNAME=".Length + 1));
                            switch (type)
                            {
                                case "@":
                                    Cnc.GlobalVar.PutString(num, m_szOpenFileName[m_nCurCYCGpIndex] + m_szEXTENSION_Name);
                                    break;
                                case "R":
                                    Cnc.PLC.RRegister.PutString(num, m_szOpenFileName[m_nCurCYCGpIndex] + m_szEXTENSION_Name);
                                    break;
                                case "L":
                                    {
                                        Cnc.RegistryVar.PutString(num, m_szOpenFileName[m_nCurCYCGpIndex] + m_szEXTENSION_Name);
                                        break;
                                    }
                            }
                        }
                        catch { }
                    }
                }

            }
        }

        private void PutCEProperty(int nVal, string szStorage)
        {
            try
            {
                int num = Convert.ToInt32(szStorage.Substring(1));
                switch (szStorage[0])
                {
                    case '@': Cnc.GlobalVar[num] = nVal; break;
                    case 'R': Cnc.PLC.RRegister[num] = nVal; break;
                    case 'L': Cnc.RegistryVar[num] = nVal; break;
                }
            }
            catch { }

        }

        /// <summary>
        /// 新增一個txt檔
        /// </summary>
        private Boolean NewTableFile(String szFileName, String szTableName)
        {
            // Order: confirm before overwriting an existing file, refuse the name open in this
            // group, clear the remote and local copies, then create an empty file. The empty file
            // is what makes LoadTableFile initialise it.
            String path = m_szWorkFilePath + "\\" + szFileName + m_szEXTENSION_Name;
            if (Disk.File.Exist(path))
            {
                String strMessage = InputBox.InputValue + "" + ResMap.Lookup("MMI::Program::OverWrite");

                if (ShowMessageBox.Show(strMessage,
                    ResMap.Lookup("MMI::FileMgr::Title"),
                    Frm_MMIMessageBox.InputButton.YesNo) != DialogResult.Yes)
                {
                    return false;
                }
            }
            // The group's open file is refused even after the user has agreed to overwrite it.
            if (szFileName == m_szOpenFileName[m_nCurCYCGpIndex])
            {
                ShowMessageBox.Show(szFileName + "" +
                    ResMap.Lookup("MMI::Program::OverWriteInhibit"), ResMap.Lookup("MMI::FileMgr::Title"));
                return false;
            }
            // In TCP mode the remote copy is deleted first, then the local one.
            if (OcApiTCP.IsTCPMode() && Disk.File.Exist(path))
            {
                OcApiTCP.TCPFileDelete(path);
            }
            Disk.File.CheckAndRemove(path);
            File.Create(path).Close();
            m_szCustomTableName = szTableName;

            // The table form comes from Common\AppData\<type>.xml, falling back to
            // Screen\<type>\Brw_<type>_main.xml. LoadTableFile repeats the same lookup.
            String szCustomFormPath = Paths.Res.RePath("Common\\AppData\\" + m_szCustomTableName + ".xml");

            if (!Disk.File.Exist(szCustomFormPath))
            {
                szCustomFormPath = Paths.Res.RePath("Screen\\" + m_szCustomTableName +
                    "\\Brw_" + m_szCustomTableName + "_main.xml");
            }

            m_OC_CustomTable.LoadPage(szCustomFormPath, true);

            m_OB_FileList.DirPath = m_szWorkFilePath;
            m_OB_DipoleFileList.DirPath = m_szWorkFilePath;
            // The lists are refreshed so the new file appears. LoadTableFile then fills the empty
            // file and switches to the editor; this method returns true whatever that call
            // returns.
            LoadTableFile(szFileName);

            return true;
        }

        /// <summary>
        /// 將Table檔寫入cnc cache
        /// </summary>
        private void SaveTableFile(String szFileName)
        {
            // The header holds the table name, which GetTableScreenName reads back on load,
            // followed by the table's cycle data and the other cycle sections already in it.
            String szOldHeader = m_OC_CustomTable.Header;
            m_OC_CustomTable.Header = "<CustomTableName>" + m_szCustomTableName + "</CustomTableName>\n";
            m_OC_CustomTable.Header += XMLDB.getCycleData(m_szCustomTableName);
            m_OC_CustomTable.Header += GetOtherCycleHeader(szOldHeader, m_szCustomTableName);
            // Writes the table to the given name in the current group folder, using the current
            // extension.
            m_OC_CustomTable.SaveCycleFile(m_szWorkFilePath + "\\" + szFileName + m_szEXTENSION_Name);
        }

        /// <summary>
        /// Returns the header from its first &lt;Cycle Name= onward, minus the section for
        /// szCycleName in either its paired or self-closing form. For example, a header with
        /// sections T and P, given T, returns only P. A null header, or one with no section, gives
        /// an empty string.
        /// </summary>
        private String GetOtherCycleHeader(String szHeader, String szCycleName)
        {
            if (szHeader == null || szHeader.IndexOf("<Cycle Name=") < 0)
            {
                return "";
            }
            szHeader = szHeader.Substring(szHeader.IndexOf("<Cycle Name="));
            String startCheck = "<Cycle Name=\"" + szCycleName + "\">";
            String wholeCheck = "<Cycle Name=\"" + szCycleName + "\"/>";
            int index = szHeader.IndexOf(startCheck);
            if (index != -1)
            {
                int endIndex = szHeader.IndexOf("</Cycle>", index);
                if (endIndex != -1)
                {
                    szHeader = szHeader.Remove(index, endIndex + "</Cycle>".Length - index);
                }
            }
            else if (szHeader.IndexOf(wholeCheck) != -1)
            {
                szHeader = szHeader.Remove(szHeader.IndexOf(wholeCheck), wholeCheck.Length);
            }
            return szHeader;
        }

        /// <summary>
        /// 將cycle寫入cnc cache
        /// </summary>
        private void SaveCycle(String szCycleName)
        {
            // Without an open file there is nowhere to save, so nothing happens.
            if (m_szOpenFileName[m_nCurCYCGpIndex].Length == 0)
            {
                return;
            }

            // The named section is replaced in place when it exists in paired or self-closing
            // form, and appended otherwise, so the order of the sections is kept across saves.
            String startCheck = "<Cycle Name=\"" + szCycleName + "\">";
            String wholeCheck = "<Cycle Name=\"" + szCycleName + "\"/>";
            int index = m_OC_CustomTable.Header.IndexOf(startCheck);
            if (index != -1)
            {
                String CycleHeader = m_OC_CustomTable.Header.Substring(index);
                int EndIndex = CycleHeader.IndexOf("</Cycle>") + "</Cycle>".Length;
                m_OC_CustomTable.Header = m_OC_CustomTable.Header.Remove(index, EndIndex);
                m_OC_CustomTable.Header = m_OC_CustomTable.Header.Insert(index, XMLDB.getCycleData(szCycleName));
            }
            else if (m_OC_CustomTable.Header.IndexOf(wholeCheck) != -1)
            {
                index = m_OC_CustomTable.Header.IndexOf(wholeCheck);
                m_OC_CustomTable.Header = m_OC_CustomTable.Header.Remove(index, wholeCheck.Length);
                m_OC_CustomTable.Header = m_OC_CustomTable.Header.Insert(index, XMLDB.getCycleData(szCycleName));
            }
            else
            {
                m_OC_CustomTable.Header += XMLDB.getCycleData(szCycleName);
            }

            // The whole table, header included, is written back to the current group's open file.
            m_OC_CustomTable.SaveCycleFile(m_szWorkFilePath + "\\" + m_szOpenFileName[m_nCurCYCGpIndex] + m_szEXTENSION_Name);

        }

        /// <summary>
        /// 將cycle讀回cycle集中管理頁面
        /// </summary>
        private void LoadCycle(String szCycleName)
        {
            // Copies the named section from the editor header into XMLDB; a missing section, or no
            // open file, changes nothing. For the self-closing form, the bare tag itself is
            // passed.
            if (m_szOpenFileName[m_nCurCYCGpIndex].Length == 0)
            {
                return;
            }

            String startCheck = "<Cycle Name=\"" + szCycleName + "\">";
            String wholeCheck = "<Cycle Name=\"" + szCycleName + "\"/>";
            int index = m_OC_CustomTable.Header.IndexOf(startCheck);
            if (index != -1)
            {
                String CycleHeader = m_OC_CustomTable.Header.Substring(index);
                int EndIndex = CycleHeader.IndexOf("</Cycle>") + "</Cycle>".Length;
                XMLDB.putCycleData(CycleHeader.Substring(0, EndIndex));
            }
            else if (m_OC_CustomTable.Header.IndexOf(wholeCheck) != -1)
            {
                XMLDB.putCycleData(wholeCheck);
            }
        }

        /// <summary>
        /// Scans for the first CustomTableName element and returns the value of the node after it;
        /// for example, &lt;CustomTableName&gt;MILL&lt;/CustomTableName&gt; gives MILL. A missing
        /// file, no such element or a read error returns false and leaves szScreenName unchanged.
        /// </summary>
        private Boolean GetTableScreenName(String szFilePath, ref String szScreenName)
        {
            if (!File.Exists(szFilePath))
            {
                return false;
            }

            try
            {
                using (XmlTextReader xmltr = CallenoDES.XmlReader(szFilePath))
                {
                    while (xmltr.Read())
                    {
                        if (xmltr.NodeType == XmlNodeType.Element && Str.Equ(xmltr.Name, "CustomTableName"))
                        {
                            // After the start tag, the next node read is the element's text.
                            xmltr.Read();
                            szScreenName = xmltr.Value;
                            return true;
                        }
                    }
                }
            }
            catch { }

            return false;
        }
        /// <summary>
        /// 讀取Table檔
        /// </summary>
        private Boolean LoadTableFile(String szFileName)
        {
            // Load sequence: initialise an empty file, read its table type, load the matching
            // form, load the lines, copy the cycle sections into XMLDB, record the open name and
            // show the editor.
            String szFilePath = m_szWorkFilePath + "\\" + szFileName + m_szEXTENSION_Name;

            if (!File.Exists(szFilePath))
            {
                return false;
            }

            if (Disk.File.GetSize(szFilePath) == 0)
            {
                m_OC_CustomTable.NewCycleFile(szFilePath);
                m_OC_CustomTable.InsertCycle(0, m_szCustomTableName);
                XMLDB.newCycleData(m_szCustomTableName);
                SaveTableFile(szFileName);

                if (OcApiTCP.IsTCPMode())
                {
                    // In TCP mode the new file is also uploaded to ServerTmp, under a folder named
                    // after the last part of the work folder. UploadFile_Stopped then runs the
                    // install step.
                    OcApiTCP.FileSend upload = new OcApiTCP.FileSend();
                    upload.EventStopped += new OcApiTCP.FileTransferStoppedEventHandler(UploadFile_Stopped);

                    String dir = new DirectoryInfo(m_szWorkFilePath).Name;
                    String fileRemote = "\\DiskC\\ServerTmp\\Tmp\\" + dir + "\\" + szFileName + m_szEXTENSION_Name;

                    upload.Start(szFilePath, fileRemote);
                }
            }

            // The field itself is passed by ref, so a successful read changes m_szCustomTableName
            // to the file's table type. A failure returns false before any view changes.
            if (!GetTableScreenName(szFilePath, ref m_szCustomTableName))
            {
                return false;
            }

            m_OC_CustomTable.UnRegisterPageUpdateInfo();
            String szCustomFormPath = Paths.Res.RePath("Common\\AppData\\" + m_szCustomTableName + ".xml");

            if (!Disk.File.Exist(szCustomFormPath))
            {
                szCustomFormPath = Paths.Res.RePath("Screen\\" + m_szCustomTableName +
                    "\\Brw_" + m_szCustomTableName + "_main.xml");
            }

            m_OC_CustomTable.LoadPage(szCustomFormPath, true);
            m_OC_CustomTable.RegisterPageUpdateInfo();

            m_OC_CustomTable.LoadCycleFile(szFilePath);
            // All sections from the first <Cycle Name= onward go to XMLDB in one call.
            if (m_OC_CustomTable.Header.IndexOf("<Cycle Name=") >= 0)
            {
                XMLDB.putCycleData(
                    m_OC_CustomTable.Header.Substring(
                            m_OC_CustomTable.Header.IndexOf("<Cycle Name=")));
            }
            if (m_OC_CustomTable.UseExtendInputs)
            {
                XMLDB.putCycleData(m_OC_CustomTable.LineXml[0]);
            }
            // The name is kept for this group in memory and in its registry slot, which startup
            // reads back.
            m_szOpenFileName[m_nCurCYCGpIndex] = szFileName;
            Cnc.RegistryVar.PutString(m_nOpenFileNameRegistry[m_nCurCYCGpIndex], m_szOpenFileName[m_nCurCYCGpIndex]);

            SwitchToCycleEdit();

            return true;
        }

        /// <summary>
        /// initial canned cycle的檔案系統
        /// </summary>
        private void InitiallCustomFileSystem()
        {
            // Creates the base folder and the CYCLE2 to CYCLE5 folders, matching how
            // UpdateWorkPath maps groups 1 to 4. Any folder error is swallowed.
            m_szWorkFilePath = CustomApi.m_XMLDB_DataBaseDir;

            try
            {
                // Make DataBase Dir
                Calleno.MMICommon.Tools.Disk.Dir.CheckAndCreate(m_szWorkFilePath);
                for (int i = 2; i <= 5; i++)
                {
                    Calleno.MMICommon.Tools.Disk.Dir.CheckAndCreate(CustomApi.m_XMLDB_DataBaseDir + "\\CYCLE" + i);
                }
            }
            catch { }
            XMLDB.DatabaseLocation = m_szWorkFilePath;

            // Schema search paths differ by mode. TCP mode uses CNC-side folders; otherwise every
            // standard and product resource root adds its Common\Schema.
            if (OcApiTCP.IsTCPMode())
            {
                XMLDB.SchemaLocation = Paths.CncDir.Sys + @"\..\OCRes\Common\Schema";
            }
            else
            {
                XMLDB.SchemaLocation = Paths.Res.Maker.Common + "\\Schema";
            }
            if (OcApiTCP.IsTCPMode())
            {
                XMLDB.AddSchemaLocation(@"DiskC\Stdmmires\Common\Schema");
            }
            else
            {
                for (int i = 0; i < Paths.Res.Std.Roots.Count; i++)
                {
                    XMLDB.AddSchemaLocation(Paths.Res.Std.Roots[i] + "\\Common\\Schema");
                }
            }
            if (OcApiTCP.IsTCPMode())
            {
                String reFileName = @"\DiskC\Prdmmires\";
                TMyFileInfo[] fileOneInfo = Cnc.GetCncDirFilesInfo(reFileName);
                if (fileOneInfo != null)
                {
                    for (int i = 0; i < fileOneInfo.Length; i++)
                    {
                        // For each entry whose attribute has bit 0x10 set, its Common\Schema path
                        // is added when TCPDirExists finds it.
                        if ((fileOneInfo[i].dwFileAttributes & 0x00000010) == 0x00000010)
                        {
                            String schemaPath = reFileName + fileOneInfo[i].cFileName + "\\Common\\Schema\\";
                            if (OcApiTCP.TCPDirExists(schemaPath))
                                XMLDB.AddSchemaLocation(schemaPath);
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < Paths.Res.Prd.Roots.Count; i++)
                {
                    XMLDB.AddSchemaLocation(Paths.Res.Prd.Roots[i] + "\\Common\\Schema");
                }
            }


            // Both lists start at the base folder, filter by the extension and hide the extension
            // in their display.
            m_OB_FileList.DirPath = m_szWorkFilePath;
            m_OB_FileList.Filter = "*" + m_szEXTENSION_Name;
            m_OB_FileList.ShowExtName = false;

            m_OB_DipoleFileList.DirPath = m_szWorkFilePath;
            m_OB_DipoleFileList.Filter = "*" + m_szEXTENSION_Name;
            m_OB_DipoleFileList.ShowExtName = false;

            m_OC_CustomTable.CycleSchema = Paths.Res.Maker.Common + "\\Schema\\*.xml";
            // The table editor starts with an empty Calleno.CycleEditor screen until a table file
            // is loaded.
            m_OC_CustomTable.LoadXML("<Screen Type=\"Calleno.CycleEditor\"></Screen>");

            // Load Open File Name
            for (int i = 0; i < m_szOpenFileName.Length; i++)
            {
                // Restores each group's open name from its registry slot. With boot reload on,
                // each named group is loaded as a table file, or as plain cycle data when the
                // table load returns false.
                m_szOpenFileName[i] = Calleno.OpenCNC.Cnc.RegistryVar.GetString(m_nOpenFileNameRegistry[i]);

                // Load Cycle Data if enable
                if (MMIConfig.isCycleDataBootReload &&
                    m_szOpenFileName[i].Length > 0)
                {
                    m_nCurCYCGpIndex = i;
                    UpdateWorkPath(i);
                    if (!LoadTableFile(m_szOpenFileName[i]))
                    {
                        XMLDB.loadCycleData(m_szOpenFileName[i]);
                    }
                }
            }
            // The loop leaves the index on the last reloaded group, so group 0 and its folder are
            // restored here.
            m_nCurCYCGpIndex = 0;
            UpdateWorkPath(0);
        }

        /// <summary>
        /// 加入Custom cnc cache行為
        /// </summary>
        private void CreateScreen(Boolean isPopup)
        {
            // Creates the views before wiring them up. The browser and the table editor are added
            // through AddBrowserControlIntoScreen; the file lists and the import/export screen are
            // added through Controls.Add further down.
            m_ocbCustomXml = new OCBrowser();
            m_OB_FileList = new OBFileList();
            m_OB_DipoleFileList = new OBDipoleFileList();


            m_scrFileI_O = new Scr_FileI_O();
            m_scrFileI_O.SetDefaultFilter("*.cyc;");

            // Robot machines use the configured layout stretch and other machines use the ReLayout
            // factors. Every base-unit size below goes through these factors.
            if (Machine.isRobot)
            {
                m_CustomStretch.Hstretch = MMIConfig.LayoutHStretch;
                m_CustomStretch.Vstretch = MMIConfig.LayoutVStretch;
            }
            else
            {
                m_CustomStretch.Hstretch = ReLayout.HStretch;
                m_CustomStretch.Vstretch = ReLayout.VStretch;
            }
            

            AddBrowserControlIntoScreen(m_ocbCustomXml);
            m_ocbCustomXml.ScreenStretchType = (int)(MMIConfig.ScreenStretchType);
            m_ocbCustomXml.Location = new Point(0, 0);
            m_ocbCustomXml.Size = new Size(this.Width, this.Height);
            m_ocbCustomXml.BorderStyle = BorderStyle.Fixed3D;
            // Hints, focus names, edit requests, errors and value changes from both views flow
            // into the handlers in the event handler region.
            m_ocbCustomXml.OnHintChanged += new OCBrowser.HintChangedEventHandler(OCB_CustomXml_OnHintChanged);
            m_ocbCustomXml.OnFocusChanged += new OCBrowser.BrowserEventHandler(OCB_CustomXml_OnFocusChanged);
            m_ocbCustomXml.OnRequestEdit += new OCBrowser.RequestEditEventHandler(OCB_OnRequestEdit);
            m_ocbCustomXml.OnErrorMessage += new OCBrowser.ErrorMessageEventHandler(OCB_OnErrorMessage);
            m_ocbCustomXml.OnValueChanged += new OCBrowser.BrowserEventHandler(OCB_CustomXml_OnValueChanged);


            m_OC_CustomTable = new OCCycleEdit();
            AddBrowserControlIntoScreen(m_OC_CustomTable);
            m_OC_CustomTable.ScreenStretchType = (int)(MMIConfig.ScreenStretchType);
            m_OC_CustomTable.Location = new Point(0, 0);
            m_OC_CustomTable.Size = new Size(this.Width, this.Height);
            m_OC_CustomTable.BorderStyle = BorderStyle.Fixed3D;
            m_OC_CustomTable.OnHintChanged += new OCCycleEdit.HintChangedEventHandler(OC_CustomTable_OnHintChanged);
            m_OC_CustomTable.OnFocusChanged += new OCCycleEdit.BrowserEventHandler(OC_CustomTable_OnFocusChanged);
            m_OC_CustomTable.OnErrorMessage += new OCCycleEdit.ErrorMessageEventHandler(OC_CustomTable_OnErrorMessage);
            m_OC_CustomTable.OnRequestEdit += new OCCycleEdit.RequestEditEventHandler(OC_CustomTable_OnRequestEdit);
            m_OC_CustomTable.OnValueChanged += new OCCycleEdit.BrowserEventHandler(OC_CustomTable_OnValueChanged);
            this.m_OC_CustomTable.Text = "OC_CustomTable";

            m_scrPopupCustomPan = new Scr_PopupCustomPanel();
            m_scrPopupCustomPan.Location = CustomRelayout_Point(58, 0);
            m_scrPopupCustomPan.Size = CustomRelayout_Size(540, 460);
            m_scrPopupCustomPan.Parent = this;
            m_scrPopupCustomPan.Visible = false;
            m_scrPopupCustomPan.DoBrowserAction += new DoBrowserActionEventHandler(RaiseBrowserAction);

            // Only a full screen publishes its table editor as CustomApi.OCC_Custom, the control
            // that the CUSTOMKEYACTS actions hook.
            if (!isPopup)
            {
                CustomApi.OCC_Custom = m_OC_CustomTable;
            }
            SetPopupbase(isPopup);

            m_OB_FileList.BorderStyle = BorderStyle.Fixed3D;
            m_OB_FileList.BackColor = Color.White;

            m_OB_FileList.OnFileSelected += new OBFileList.OnFileSelectedEventHandler(OB_FileList_OnFileSelected);
            m_OB_FileList.Font = new Font(MMIConfig.DefAppFontType, MMIConfig.FileList_FontSize* (float)MMIConfig.ScreenStretch, FontStyle.Regular);

            m_OB_DipoleFileList.BorderStyle = BorderStyle.Fixed3D;
            m_OB_DipoleFileList.BackColor = Color.White;
            m_OB_DipoleFileList.OnFileSelected += new OBFileList.OnFileSelectedEventHandler(OB_DipoleFileList_OnFileSelected);
            m_OB_DipoleFileList.Font = new Font(MMIConfig.DefAppFontType, MMIConfig.FileList_FontSize * (float)MMIConfig.ScreenStretch, FontStyle.Regular);

            // The import/export screen starts hidden and at the back; SwitchScreen shows it.
            m_scrFileI_O.Location = CustomRelayout_Point(0, 5);
            m_scrFileI_O.Size = CustomRelayout_Size(730, 460);
            m_scrFileI_O.SendToBack();
            m_scrFileI_O.Visible = false;
            m_scrFileI_O.Text = "m_FileI_O";

            // The client size is 724 by 410 base units, scaled the same way as the panels.
            ClientSize = CustomRelayout_Size(724, 410);

            Controls.Add(m_OB_FileList);
            Controls.Add(m_OB_DipoleFileList);
            Controls.Add(m_scrFileI_O);

            // Runs last, after the browser is built, because the project pages are preloaded into
            // it.
            CustomXml_PreLoad();
        }


        /// <summary>
        /// The keys are the upper-case action names that ProcessAction, CUSTOMFILE and CUSTOMTABLE
        /// look up. Dictionary.Add throws on a duplicate, so each name may appear only once here.
        /// SCRPOPUPINPUTMODIFYFINISH and RETURNSCRPOPUPINPUT share one handler.
        /// </summary>
        private void InitialLocalCustomAction()
        {
            m_LocalCustomDoAction.Add("DOI_E_EXIT", DOI_E_EXIT);
            m_LocalCustomDoAction.Add("DOEXITPOPUP", DoExitPopup);
            m_LocalCustomDoAction.Add("DOEXITPOPUPWITHOUTFENU", DoExitPopupWithoutFenu);
            m_LocalCustomDoAction.Add("SCRPOPUPINPUTMODIFYFINISH", DOSCRPOPUPINPUTMODIFYFINISH);
            m_LocalCustomDoAction.Add("RETURNSCRPOPUPINPUT", DOSCRPOPUPINPUTMODIFYFINISH);

            m_LocalCustomDoAction.Add("TEACHMACHINECOORD", TEACHMACHINECOORD);


            m_LocalCustomDoAction.Add("CUSTOMFILE_OPENFILE", CUSTOMFILE_OPENFILE);
            m_LocalCustomDoAction.Add("CUSTOMFILE_LOADFILE", CUSTOMFILE_LOADFILE);
            m_LocalCustomDoAction.Add("CUSTOMFILE_SAVEFILE", CUSTOMFILE_SAVEFILE);
            m_LocalCustomDoAction.Add("CUSTOMFILE_SAVETO", CUSTOMFILE_SAVETO);
            m_LocalCustomDoAction.Add("CUSTOMFILE_SAVEAS", CUSTOMFILE_SAVEAS);
            m_LocalCustomDoAction.Add("CUSTOMFILE_COPYFILE", CUSTOMFILE_COPYFILE);
            m_LocalCustomDoAction.Add("CUSTOMFILE_DELFILE", CUSTOMFILE_DELFILE);
            m_LocalCustomDoAction.Add("CUSTOMFILE_RENFILE", CUSTOMFILE_RENFILE);
            m_LocalCustomDoAction.Add("CUSTOMFILE_IMPORTFILE", CUSTOMFILE_IMPORTFILE);
            m_LocalCustomDoAction.Add("CUSTOMFILE_EXPORTFILE", CUSTOMFILE_EXPORTFILE);
            m_LocalCustomDoAction.Add("CUSTOMFILE_CYCLE1", CUSTOMFILE_CYCLE1);
            m_LocalCustomDoAction.Add("CUSTOMFILE_CYCLE2", CUSTOMFILE_CYCLE2);
            m_LocalCustomDoAction.Add("CUSTOMFILE_CYCLE3", CUSTOMFILE_CYCLE3);
            m_LocalCustomDoAction.Add("CUSTOMFILE_CYCLE4", CUSTOMFILE_CYCLE4);
            m_LocalCustomDoAction.Add("CUSTOMFILE_CYCLE5", CUSTOMFILE_CYCLE5);

            m_LocalCustomDoAction.Add("CUSTOMTABLE_SAVEFILE", CUSTOMTABLE_SAVEFILE);
            m_LocalCustomDoAction.Add("CUSTOMTABLE_LOADFILE", CUSTOMTABLE_LOADFILE);
            m_LocalCustomDoAction.Add("CUSTOMTABLE_RELOADFILE", CUSTOMTABLE_RELOADFILE);
            m_LocalCustomDoAction.Add("CUSTOMTABLE_APPENDLINE", CUSTOMTABLE_APPENDLINE);
            m_LocalCustomDoAction.Add("CUSTOMTABLE_INSERTLINE", CUSTOMTABLE_INSERTLINE);
            m_LocalCustomDoAction.Add("CUSTOMTABLE_DELETELINE", CUSTOMTABLE_DELETELINE);
            m_LocalCustomDoAction.Add("CUSTOMTABLE_EDITMODE", CUSTOMTABLE_EDITMODE);
            m_LocalCustomDoAction.Add("CUSTOMTABLE_MONITORMODE", CUSTOMTABLE_MONITORMODE);
            m_LocalCustomDoAction.Add("CUSTOMTABLE_BROWSERMODE", CUSTOMTABLE_BROWSERMODE);
            m_LocalCustomDoAction.Add("CUSTOMTABLE_UNDO", CUSTOMTABLE_UNDO);
            m_LocalCustomDoAction.Add("CUSTOMTABLE_TOPLINE", CUSTOMTABLE_TOPLINE);
            m_LocalCustomDoAction.Add("CUSTOMTABLE_NEWFILE", CUSTOMTABLE_NEWFILE);
            m_LocalCustomDoAction.Add("CUSTOMTABLE_SAVECYCLE", CUSTOMTABLE_SAVECYCLE);
            m_LocalCustomDoAction.Add("CUSTOMTABLE_LOADCYCLE", CUSTOMTABLE_LOADCYCLE);

            m_LocalCustomDoAction.Add("CTREADFOCUSLINE", CTReadFocusLine);
            m_LocalCustomDoAction.Add("CTREADLINE", CTReadLine);
            m_LocalCustomDoAction.Add("CTWRITEFOCUSLINE", CTWriteFocusLine);
            m_LocalCustomDoAction.Add("CTWRITELINE", CTWriteLine);
            m_LocalCustomDoAction.Add("CTINSERTFOCUSLINE", CTInsertFocusLine);
            m_LocalCustomDoAction.Add("CTINSERTLINE", CTInsertLine);
            m_LocalCustomDoAction.Add("CTDELETEFOCUSLINE", CTDeleteFocusLine);
            m_LocalCustomDoAction.Add("CTDELETELINE", CTDeleteLine);
            m_LocalCustomDoAction.Add("CTNEWFILE", CTNewFile);
            m_LocalCustomDoAction.Add("CTLOADFILE", CTLoadFile);
            m_LocalCustomDoAction.Add("CTSAVEFILE", CTSaveFile);
            m_LocalCustomDoAction.Add("CTPAGEDOWN", CTPageDwon);
            m_LocalCustomDoAction.Add("CTPAGEUP", CTPageUp);
            
            m_LocalCustomDoAction.Add("CTInsertCycle", CTInsertCycle);
            m_LocalCustomDoAction.Add("CTSwapLine", CTSwapLine);
            m_LocalCustomDoAction.Add("CTCopyLine", CTCopyLine);
            m_LocalCustomDoAction.Add("CTPasteLine", CTPasteLine);
            m_LocalCustomDoAction.Add("CTCutLine", CTCutLine);

            
        }

        /// <summary>
        /// Reads Project.beproj. Each FILE element's first attribute names a page to preload into
        /// the browser, and the text of a RequestEditMode element sets the edit mode; unknown
        /// values give REMODE_ENTER.
        /// </summary>
        private void CustomXml_PreLoad()
        {
            String filename = Paths.Res.Maker.RePath("Common\\AppData\\Project.beproj");
            if (File.Exists(filename))
            {
                XmlTextReader xmltr = CallenoDES.XmlReader(filename);
                while (xmltr.Read())
                {
                    if (xmltr.NodeType == XmlNodeType.Element && Str.Equ(xmltr.Name, "FILE"))
                    {
                        xmltr.MoveToNextAttribute();
                        if (xmltr.Value.Length > 0)
                        {
                            string szName = Disk.File.NameAndExt(xmltr.Value);
                            m_ocbCustomXml.LoadPage(Paths.Res.RePath("\\Common\\AppData\\" + szName), true);
                        }
                    }
                    else if (xmltr.NodeType == XmlNodeType.Element && Str.Equ(xmltr.Name, "RequestEditMode"))
                    {
                        xmltr.Read();
                        switch (xmltr.Value.ToUpper())
                        {
                            case "REMODE_ENTER":
                                m_ocbCustomXml.RequestEditMode = (int)OCBrowser.RequestEditModeKind.REMODE_ENTER; break;
                            case "REMODE_NUMORLETTERORSTAR":
                                m_ocbCustomXml.RequestEditMode = (int)OCBrowser.RequestEditModeKind.REMODE_NUMORLETTERORSTAR; break;
                            default:
                                m_ocbCustomXml.RequestEditMode = (int)OCBrowser.RequestEditModeKind.REMODE_ENTER; break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes the selected list entry as the current group's open file, cut at its first dot, so
        /// Part1.cyc becomes Part1. It then stores the name in the registry slot and loads its
        /// cycle data. A name with no dot, or only a leading dot, is ignored, and errors are
        /// swallowed.
        /// </summary>
        private void LoadXMLDBFile()
        {
            try
            {
                if (OcApiTCP.IsTCPMode())
                {
                    m_szOpenFileName[m_nCurCYCGpIndex] = m_OB_DipoleFileList.GetFileName(m_OB_DipoleFileList.FileIndex);
                }
                else
                {
                    m_szOpenFileName[m_nCurCYCGpIndex] = m_OB_FileList.GetFileName(m_OB_FileList.FileIndex);
                }
                int index = m_szOpenFileName[m_nCurCYCGpIndex].IndexOf(".");

                if (index > 0)
                {
                    m_szOpenFileName[m_nCurCYCGpIndex] = m_szOpenFileName[m_nCurCYCGpIndex].Substring(0, index);
                    Cnc.RegistryVar.PutString(m_nOpenFileNameRegistry[m_nCurCYCGpIndex],
                                                       m_szOpenFileName[m_nCurCYCGpIndex]);
                    XMLDB.loadCycleData(m_szOpenFileName[m_nCurCYCGpIndex]);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Raises, in order, the actions captured from the A= part of CUSTOMXML_CUSTOMFILESYSTEM.
        /// Without those actions, selecting a file does nothing.
        /// </summary>
        void OB_FileList_OnFileSelected(object sender, OBFileList.SelectEventArgs e)
        {
            if (m_szCustomFileSystemActions == null)
            {
                return;
            }
            foreach (String item in m_szCustomFileSystemActions)
            {
                RaiseBrowserAction(this, new ActionEventArgs(item));
            }
        }

        void OB_DipoleFileList_OnFileSelected(object sender, OBFileList.SelectEventArgs e)
        {
            // The remote and local paths are the same string: work folder, base name and
            // extension. The download is started before the common selection actions are raised.
            String fName = Disk.File.Name(m_OB_DipoleFileList.GetFileName(m_OB_DipoleFileList.FileIndex));
            String downFilePath = m_szWorkFilePath + "\\" + fName + m_szEXTENSION_Name;

            List<TFileTransferParameter> DipoleDownList = new List<TFileTransferParameter>();
            TFileTransferParameter detail = new TFileTransferParameter();
            detail.szRemoteFileName = downFilePath;
            detail.szLocalFileName = downFilePath;
            DipoleDownList.Add(detail);
            DownLoadDipoleData(DipoleDownList);

            OB_FileList_OnFileSelected(sender, e);
        }

        #region === event handler ===

        void OC_CustomTable_OnHintChanged(object sender, OCCycleEdit.HintChangedEventArgs e)
        {
            RaisePutHint(null, new HintEventArgs(m_OC_CustomTable.HintLine));
        }

        /// <summary>
        /// Both views write the focused component into the same field, so it names whichever view
        /// reported focus last.
        /// </summary>
        void OC_CustomTable_OnFocusChanged(object sender, OCCycleEdit.BrowserEventArgs e)
        {
            m_szFocusName = e.ComponentName;
        }

        /// <summary>
        /// Marks the error as handled and shows its message ID in a warning box.
        /// </summary>
        void OC_CustomTable_OnErrorMessage(object sender, OCCycleEdit.ErrorMessageEventArgs e)
        {
            e.bHandled = true;
            ShowMessageBox.Show(e.ErrorMessageID, ResMap.Lookup("OCBrowser::WarningMsgBoxTitle"));
        }

        void OCB_CustomXml_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            RaisePutHint(null, new HintEventArgs(m_ocbCustomXml.HintLine));
        }

        void OCB_CustomXml_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            //處理填入framework input panel的內容
            m_szFocusName = e.ComponentName;
        }

        /// <summary>
        /// Captures the focused value just before editing begins.
        /// </summary>
        void OCB_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            m_szOldStringBackup = m_ocbCustomXml.ComponentProperty[m_szFocusName + ".Value"];
        }

        void OCB_OnErrorMessage(object sender, OCBrowser.ErrorMessageEventArgs e)
        {
            e.bHandled = true;
            ShowMessageBox.Show(e.ErrorMessageID, ResMap.Lookup("OCBrowser::WarningMsgBoxTitle"), Frm_MMIMessageBox.InputButton.OK);
        }

        void OC_CustomTable_OnRequestEdit(object sender, OCCycleEdit.RequestEditEventArgs e)
        {
            m_szOldStringBackup = m_OC_CustomTable.ComponentProperty[m_szFocusName + ".Value"];
        }

        /// <summary>
        /// Stores the browser's focused value after each change.
        /// </summary>
        void OCB_CustomXml_OnValueChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            m_szInputString = m_ocbCustomXml.ComponentProperty[m_szFocusName + ".Value"];

        }

        void OC_CustomTable_OnValueChanged(object sender, OCCycleEdit.BrowserEventArgs e)
        {
            m_szInputString = m_ocbCustomXml.ComponentProperty[m_szFocusName + ".Value"];
        }

        /// <summary>
        /// Hides the import/export screen if it is showing, then steps the function menu back one
        /// level.
        /// </summary>
        private void m_FileI_O_DoExitScreen(object sender, EventArgs e)
        {
            if (m_scrFileI_O.Visible)
            {
                m_scrFileI_O.setScreenHide();
            }
            RaiseChangeFenu("..");
        }

        #endregion

        #region === Local ===

        /// <summary> 切換為書覽器 </summary>
        private void SwitchToBrowser()
        {
            m_ShowType = EShowType.Browser;
            m_ocbCustomXml.BringToFront();
            m_ocbCustomXml.Focus();
        }

        /// <summary> 切換為CycleEditor </summary>
        private void SwitchToCycleEdit()
        {
            m_ShowType = EShowType.CycleEdit;
            m_OC_CustomTable.BringToFront();
            m_OC_CustomTable.Focus();
        }

        /// <summary> 切換為FileList </summary>
        private void SwitchToFileList()
        {
            // The active list is chosen by mode, matching every other list operation.
            m_ShowType = EShowType.FileList;
            if (OcApiTCP.IsTCPMode())
            {
                m_OB_DipoleFileList.BringToFront();
                m_OB_DipoleFileList.SetFocus();
            }
            else
            {
                m_OB_FileList.BringToFront();
                m_OB_FileList.SetFocus();
            }
        }


        /// <summary>
        /// Closing import/export re-reads the group folder into the active list, so imported files
        /// appear.
        /// </summary>
        private void DOI_E_EXIT(object sender, ActionEventArgs e)
        {
            m_scrFileI_O.setScreenHide();
            if (OcApiTCP.IsTCPMode())
            {
                m_OB_DipoleFileList.DirPath = m_szWorkFilePath;
            }
            else
            {
                m_OB_FileList.DirPath = m_szWorkFilePath;
            }
        }

        /// <summary>
        /// Only popup instances react; a full screen ignores this action.
        /// </summary>
        private void DoExitPopup(object sender, ActionEventArgs e)
        {
            if (!this.IsPopup)
            {
                return;
            }
            this.RaiseBackPreScreen();
            // 按退出鍵退出popup時,fenu一定要退到前一個fenu
            RaiseChangeFenu("..");
        }
        
        // TEACHMACHINECOORD
        private void TEACHMACHINECOORD(object sender, ActionEventArgs e)
        {
            // Copies a machine coordinate into the focused browser input. Its Name must split into
            // three parts: INP, an axis and MACHINECOORD, case ignored, e.g. Inp_Y2_MachineCoord.
            // The axis must be one letter from X-Z, A-C or U-W followed by up to two digits.
            bool bValid = false;
            int nIndex = 0;
            int nOffset = 0;
            double dblValue = 0;
            int nLeaveNumber = 3;
            String szRestr = "^[X-ZA-CU-W][0-9]{0,2}$";

            String[] strActionEvent = m_ocbCustomXml.ComponentProperty[m_szFocusComponent + ".Name"].Split('_');
            if (strActionEvent.Length != nLeaveNumber)
            {
                return;
            }

            for (int i = 0; i < nLeaveNumber; i++)
            {
                strActionEvent[i] = strActionEvent[i].ToUpper();
            }

            String strAxes = strActionEvent[1];

            if (strActionEvent[0] != "INP")
            {
                return;
            }
            bValid = System.Text.RegularExpressions.Regex.IsMatch(strAxes, szRestr);
            if (!bValid)
            {
                return;
            }
            if (strActionEvent[2] != "MACHINECOORD")
            {
                return;
            }
            // The axis code is searched for in Cnc.Param 321 to 340. The offset of the first match
            // selects the state entries, and no match leaves the value alone.
            nIndex = DecodeAxesName(strAxes);
            bool bFind = false;
            for (int i = 321; i <= 340; i++)
            {
                if (Cnc.Param[i] == nIndex)
                {
                    nOffset = i - 321;
                    bFind = true;
                    break;
                }
            }
            if (!bFind)
            {
                return;
            }
            // The value is the raw state entry divided by ten to the power of its paired entry.
            // For example, 12345 with 3 gives 12.345, written as 12.34500.
            dblValue = (Cnc.State[101 + nOffset] / Math.Pow(10, Cnc.State[261 + nOffset]));
            m_ocbCustomXml.ComponentProperty[m_szFocusComponent + ".Value"] = dblValue.ToString("0.00000");
        }
        /// <summary>
        /// The letter's position in XYZABCUVW picks a hundreds value, and any trailing digits are
        /// added to it: X gives 100, Y2 gives 202 and A12 gives 412. The caller checks the name
        /// against its pattern first.
        /// </summary>
        private int DecodeAxesName(String szAxesName)
        {
            String strAxesNumberIndex;
            String strCoordinate;
            int AxesNumber = 0;
            String strOrder = "XYZABCUVW";

            int[] nRealAxesIndex = { 100, 200, 300, 400, 500, 600, 700, 800, 900 };
            strAxesNumberIndex = szAxesName[0].ToString();
            AxesNumber = 0;
            int index = strOrder.IndexOf(strAxesNumberIndex);
            AxesNumber = nRealAxesIndex[index];

            switch (szAxesName.Length)
            {
                case 1:
                    strCoordinate = "0";
                    break;
                case 2:
                    strCoordinate = szAxesName[1].ToString();
                    break;
                case 3:
                    strCoordinate = szAxesName[1].ToString() + szAxesName[2].ToString();
                    break;
                default:
                    strCoordinate = "0";
                    break;
            }

            AxesNumber = AxesNumber + Convert.ToInt32(strCoordinate);

            return AxesNumber;
        }
        
        /// <summary>
        /// Like DoExitPopup, but leaves the function menu unchanged.
        /// </summary>
        private void DoExitPopupWithoutFenu(object sender, ActionEventArgs e)
        {
            if (!this.IsPopup)
            {
                return;
            }
            this.RaiseBackPreScreen();
        }

        /// <summary>
        /// Before the selected file is loaded into the current group, the previous group's open
        /// file is saved using that group's folder and cycle name. The work path is then set back
        /// to the current group.
        /// </summary>
        private void CUSTOMFILE_OPENFILE(object sender, ActionEventArgs e)
        {
            if (m_szOpenFileName[m_nPrevCYCGpIndex].Length != 0)
            {
                UpdateWorkPath(m_nPrevCYCGpIndex);
                XMLDB.saveCycleData(m_szOpenFileName[m_nPrevCYCGpIndex], m_szCycleName[m_nPrevCYCGpIndex]);
                UpdateWorkPath(m_nCurCYCGpIndex);
            }
            
            LoadXMLDBFile();
        }

        private void CUSTOMFILE_LOADFILE(object sender, ActionEventArgs e)
        {
            LoadXMLDBFile();
        }

        /// <summary>
        /// Saves only when the group has an open file.
        /// </summary>
        private void CUSTOMFILE_SAVEFILE(object sender, ActionEventArgs e)
        {
            if (m_szOpenFileName[m_nCurCYCGpIndex].Length != 0)
            {
                XMLDB.saveCycleData(m_szOpenFileName[m_nCurCYCGpIndex], m_szCycleName[m_nCurCYCGpIndex]);
            }
        }

        /// <summary>
        ///將cycle file輸出獨立檔案
        /// </summary>
        private void CUSTOMFILE_SAVETO(object sender, ActionEventArgs e)
        {
            // Saves the current group's cycle data under the selected file's base name, without
            // asking first.
            String Selected_Filename = "";
            if (OcApiTCP.IsTCPMode())
            {
                Selected_Filename = m_OB_DipoleFileList.GetFileName(m_OB_DipoleFileList.FileIndex);
            }
            else
            {
                Selected_Filename = m_OB_FileList.GetFileName(m_OB_FileList.FileIndex);
            }
            
            int index = Selected_Filename.IndexOf(".");

            if (index > 0)
            {
                Selected_Filename = Selected_Filename.Substring(0, index);
                XMLDB.saveCycleData(Selected_Filename, m_szCycleName[m_nCurCYCGpIndex]);
            }
        }

        /// <summary>
        ///執行cycle file另存索引 
        /// </summary>
        private void CUSTOMFILE_SAVEAS(object sender, ActionEventArgs e)
        {
            // Prompts for a name, asks before replacing an existing file, then saves the current
            // group's data under that name and refreshes the active list.
            if (InputBox.Show(ResMap.Lookup("MMI::Program::InputFile"), ResMap.Lookup("MMI::FileMgr::Title"), "")
                == DialogResult.OK)
            {
                if (0 < InputBox.InputValue.Length && InputBox.InputValue.Length <= m_nMaxFileNameLen)
                {
                    if (File.Exists(m_szWorkFilePath + "\\" + InputBox.InputValue + m_szEXTENSION_Name))
                    {
                        Frm_MMIMessageBox.InputButton strInputBut = Frm_MMIMessageBox.InputButton.YesNo;
                        string msg = InputBox.InputValue + "" +
                                     ResMap.Lookup("MMI::Program::OverWrite");
                        if (ShowMessageBox.Show(msg,
                                ResMap.Lookup("MMI::FileMgr::Title"),
                                strInputBut) != DialogResult.Yes)
                        {
                            return;
                        }
                    }
                    XMLDB.saveCycleData(InputBox.InputValue, m_szCycleName[m_nCurCYCGpIndex]);
                    if (OcApiTCP.IsTCPMode())
                    {
                        m_OB_DipoleFileList.DirPath = m_szWorkFilePath;
                    }
                    else
                    {
                        m_OB_FileList.DirPath = m_szWorkFilePath;
                    }
                }
            }
        }

        /// <summary>
        ///執行cycle file copy索引 
        /// </summary>
        private void CUSTOMFILE_COPYFILE(object sender, ActionEventArgs e)
        {
            // The source is the selected entry with its extension, and the typed target gets the
            // current extension. The group's open name is refused as a target.
            String strOld = "";
            if (OcApiTCP.IsTCPMode())
            {
                strOld = m_szWorkFilePath + "\\" + m_OB_DipoleFileList.GetFileName(m_OB_DipoleFileList.FileIndex);
            }
            else
            {
                strOld = m_szWorkFilePath + "\\" + m_OB_FileList.GetFileName(m_OB_FileList.FileIndex);
            }

            if (InputBox.Show(ResMap.Lookup("MMI::Program::CopyFile"), ResMap.Lookup("MMI::FileMgr::Title"), "")
                            == DialogResult.OK)
            {
                if (0 < InputBox.InputValue.Length && InputBox.InputValue.Length <= m_nMaxFileNameLen)
                {
                    if (InputBox.InputValue == m_szOpenFileName[m_nCurCYCGpIndex])
                    {
                        ShowMessageBox.Show(m_szOpenFileName[m_nCurCYCGpIndex] + "" +
                            ResMap.Lookup("MMI::Program::OverWriteInhibit"), ResMap.Lookup("MMI::FileMgr::Title"));
                        return;
                    }
                    String strNew = m_szWorkFilePath + "\\" + InputBox.InputValue + m_szEXTENSION_Name;
                    // The CNC-side copy is used only in TCP mode on Windows CE. Otherwise the
                    // local list copies the file and refreshes, even in TCP mode.
                    if( OcApiTCP.IsTCPMode() && System.Environment.OSVersion.Platform == PlatformID.WinCE)
                    {
                        OcApiTCP.TCPFileCopy(strOld, strNew);
                        m_OB_DipoleFileList.DirPath = m_szWorkFilePath;
                    }
                    else
                    {
                        m_OB_FileList.CopyFile(strOld, strNew);
                        m_OB_FileList.DirPath = m_szWorkFilePath;
                    }
                }
            }


        }

        /// <summary>
        /// 執行cycle file 刪除索引 
        /// </summary>
        private void CUSTOMFILE_DELFILE(object sender, ActionEventArgs e)
        {
            String DelName = "";
            if (OcApiTCP.IsTCPMode())
            {
                DelName = m_OB_DipoleFileList.GetFileName(m_OB_DipoleFileList.FileIndex);
            }
            else
            {
                DelName = m_OB_FileList.GetFileName(m_OB_FileList.FileIndex);
            }


            // The current group's open file cannot be deleted; the comparison includes the
            // extension.
            if (DelName == (m_szOpenFileName[m_nCurCYCGpIndex] + m_szEXTENSION_Name))
            {
                ShowMessageBox.Show(DelName + "" +
                    ResMap.Lookup("MMI::Program::DelFileInhibit"), ResMap.Lookup("MMI::FileMgr::Title"));

                return;
            }
            String strFileName = m_szWorkFilePath + "\\" + DelName;
            // In TCP mode the user confirms here, the remote file is deleted, and any local copy
            // is removed too. Otherwise the local list's DeleteFile handles it.
            if (OcApiTCP.IsTCPMode())
            {
                String szMessage = ResMap.Lookup("MMI::Program::DelFileCheck") + strFileName + "?";
                DialogResult DelResult = ShowMessageBox.Show(szMessage, ResMap.Lookup("MMI::FileMgr::Title"), Frm_MMIMessageBox.InputButton.YesNo);
                if (DelResult != DialogResult.Yes)
                {
                    return;
                }
                OcApiTCP.TCPFileDelete(strFileName);
                m_OB_DipoleFileList.DirPath = m_szWorkFilePath;
                if (File.Exists(strFileName))//FOR PC
                    File.Delete(strFileName);

            }
            else
            {
                m_OB_FileList.DeleteFile(strFileName);
                m_OB_FileList.DirPath = m_szWorkFilePath;
            }
        }

        /// <summary>
        /// 執行cycle file更名索引
        /// </summary>
        private void CUSTOMFILE_RENFILE(object sender, ActionEventArgs e)
        {
            String strOld;
            if (OcApiTCP.IsTCPMode())
            {
                strOld = m_OB_DipoleFileList.GetFileName(m_OB_DipoleFileList.FileIndex);
            }
            else
            {
                strOld = m_OB_FileList.GetFileName(m_OB_FileList.FileIndex);
            }
            
            // The open file cannot be renamed, and the new name gets the current extension. In TCP
            // mode the CNC-side move happens before the list rename.
            if (strOld == m_szOpenFileName[m_nCurCYCGpIndex] + m_szEXTENSION_Name)
            {
                ShowMessageBox.Show(strOld + "" +
                    ResMap.Lookup("MMI::Program::RenFileInhibit"));
                return;
            }
            String strFileName = m_szWorkFilePath + "\\" + strOld;
            if (InputBox.Show(ResMap.Lookup("MMI::Program::RenFile"), ResMap.Lookup("MMI::FileMgr::Title"), "")
                            == DialogResult.OK)
            {
                if (0 < InputBox.InputValue.Length && InputBox.InputValue.Length <= m_nMaxFileNameLen)
                {
                    String strNewFile = m_szWorkFilePath + "\\" + InputBox.InputValue + m_szEXTENSION_Name;
                    if (OcApiTCP.IsTCPMode())
                    {
                        OcApiTCP.TCPFileMove(strFileName, strNewFile);
                        m_OB_DipoleFileList.RenameFile(strFileName, strNewFile);
                        m_OB_DipoleFileList.DirPath = m_szWorkFilePath;

                    }
                    else
                    {
                        m_OB_FileList.RenameFile(strFileName, strNewFile);
                        m_OB_FileList.DirPath = m_szWorkFilePath;
                    }
                }
            }
        }

        /// <summary>
        /// Import and export open the same I/O screen and swap the order of the external device and
        /// the work folder; export also passes true.
        /// </summary>
        private void CUSTOMFILE_IMPORTFILE(object sender, ActionEventArgs e)
        {
            SwitchScreen(this, null);
            m_scrFileI_O.Set_I_O_Path(MMIApi.ExternalDevice(), m_szWorkFilePath, false);
        }

       private void CUSTOMFILE_EXPORTFILE(object sender, ActionEventArgs e)
        {
            SwitchScreen(this, null);
            m_scrFileI_O.Set_I_O_Path(m_szWorkFilePath, MMIApi.ExternalDevice(), true);
        }

       /// <summary>
       /// Each CYCLE action only changes the group index and the work folder; it loads nothing.
       /// </summary>
       private void CUSTOMFILE_CYCLE1(object sender, ActionEventArgs e)
       {
           ChangeCycleGroup(0);
       }

       private void CUSTOMFILE_CYCLE2(object sender, ActionEventArgs e)
       {
           ChangeCycleGroup(1);
       }

       private void CUSTOMFILE_CYCLE3(object sender, ActionEventArgs e)
       {
           ChangeCycleGroup(2);
       }

       private void CUSTOMFILE_CYCLE4(object sender, ActionEventArgs e)
       {
           ChangeCycleGroup(3);
       }

       private void CUSTOMFILE_CYCLE5(object sender, ActionEventArgs e)
       {
           ChangeCycleGroup(4);
       }

        private void CUSTOMTABLE_SAVEFILE(object sender, ActionEventArgs e)
        {
            SaveTableFile(m_szOpenFileName[m_nCurCYCGpIndex]);
        }

        /// <summary>
        /// A negative index means there is no selection, and nothing is loaded. Otherwise the
        /// entry's base name is loaded from the group folder.
        /// </summary>
        private void CUSTOMTABLE_LOADFILE(object sender, ActionEventArgs e)
        {
            int nIndex = 0;

            if (OcApiTCP.IsTCPMode())
            {
                nIndex = m_OB_DipoleFileList.FileIndex;
            }
            else
            {
                nIndex = m_OB_FileList.FileIndex;
            }

            if (nIndex < 0)
            {
                return;
            }

            String szFileNameExt = "";

            if (OcApiTCP.IsTCPMode())
            {
                szFileNameExt = m_OB_DipoleFileList.GetFileName(nIndex);
            }
            else
            {
                szFileNameExt = m_OB_FileList.GetFileName(nIndex);
            }
            LoadTableFile(Path.GetFileNameWithoutExtension(szFileNameExt));
        }

        /// <summary>
        /// Reloads the current group's open file through the full LoadTableFile sequence.
        /// </summary>
        private void CUSTOMTABLE_RELOADFILE(object sender, ActionEventArgs e)
        {
            LoadTableFile(m_szOpenFileName[m_nCurCYCGpIndex]);
        }

        /// <summary>
        /// 在當前Cycle後插入新的一個Cycle
        /// </summary>
        private void CUSTOMTABLE_APPENDLINE(object sender, ActionEventArgs e)
        {

            // APPENDLINE inserts after the current line and INSERTLINE inserts at it. Both use the
            // open table's type and return focus to the editor.
            m_OC_CustomTable.InsertCycle(m_OC_CustomTable.LineNo + 1, m_szCustomTableName);
            SwitchToCycleEdit();
        }

        /// <summary>
        /// 在當前Cycle插入新的一個Cycle
        /// </summary>
        private void CUSTOMTABLE_INSERTLINE(object sender, ActionEventArgs e)
        {
            m_OC_CustomTable.InsertCycle(m_OC_CustomTable.LineNo, m_szCustomTableName);
            SwitchToCycleEdit();
        }

        /// <summary>
        /// 刪除當前Cycle
        /// </summary>
        private void CUSTOMTABLE_DELETELINE(object sender, ActionEventArgs e)
        {
            // Deletes the line at the cursor and refocuses the editor.
            m_OC_CustomTable.DeleteCycle(m_OC_CustomTable.LineNo);
            SwitchToCycleEdit();
        }

        /// <summary>
        /// 將CycleEdit轉換為編輯模式
        /// </summary>
        private void CUSTOMTABLE_EDITMODE(object sender, ActionEventArgs e)
        {
            m_OC_CustomTable.OpMode = OCCycleEdit.EOpMode.Edit;
            SwitchToCycleEdit();
        }

        /// <summary>
        /// 將CycleEdit轉換為監控模式
        /// </summary>
        private void CUSTOMTABLE_MONITORMODE(object sender, ActionEventArgs e)
        {
            // Unlike edit mode, monitor and list modes leave the view and focus unchanged.
            m_OC_CustomTable.OpMode = OCCycleEdit.EOpMode.Monitor;
        }

        /// <summary>
        /// 將CycleEdit轉換為瀏覽模式
        /// </summary>
        private void CUSTOMTABLE_BROWSERMODE(object sender, ActionEventArgs e)
        {
            m_OC_CustomTable.OpMode = OCCycleEdit.EOpMode.List;
        }

        /// <summary>
        /// 對當前focus物件做undo
        /// </summary>
        private void CUSTOMTABLE_UNDO(object sender, ActionEventArgs e)
        {
            m_OC_CustomTable.Undo();
        }

        /// <summary>
        /// 指定顯示最上面那一行cycle Index
        /// </summary>
        private void CUSTOMTABLE_TOPLINE(object sender, ActionEventArgs e)
        {
            String indexString = e.Action.ToUpper().Substring("CUSTOMTABLE_TOPLINE=".Length);
            m_OC_CustomTable.TopLine = Num.FastIntParse(indexString);
            SwitchToCycleEdit();
        }

        /// <summary>
        /// 指定habdle的Cycle集合
        /// </summary>
        private void CUSTOMTABLE_NEWFILE(object sender, ActionEventArgs e)
        {
            // The form is CUSTOMTABLE_NEWFILE=<type>, optionally followed by _A=act1,act2. For
            // CUSTOMTABLE_NEWFILE=MILL_A=SHOW, the type is MILL and SHOW is raised once
            // NewTableFile succeeds. The actions are taken from the raw text.
            String action = e.Action.Substring("CUSTOMTABLE_NEWFILE=".Length);
            if (InputBox.Show(ResMap.Lookup("MMI::Program::InputFile"), ResMap.Lookup("MMI::FileMgr::Title"), "")
                == DialogResult.OK)
            {
                if (0 < InputBox.InputValue.Length && InputBox.InputValue.Length <= m_nMaxFileNameLen)
                {
                    String[] actions = null;
                    // _A= counts only when at least one character of type name comes before it.
                    if (action.IndexOf("_A=") > 0)
                    {
                        actions = e.Action.Substring(e.Action.IndexOf("_A=") + 3).Split(',');
                        action = action.Substring(0, action.IndexOf("_A="));
                    }
                    if (NewTableFile(InputBox.InputValue, action))
                    {
                        if (actions != null)
                        {
                            foreach (String item in actions)
                            {
                                RaiseBrowserAction(this, new ActionEventArgs(item));
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// 指定將Cycle Edit中的值存入指定名稱的cache變數中
        /// </summary>
        private void CUSTOMTABLE_SAVECYCLE(object sender, ActionEventArgs e)
        {
            // CUSTOMTABLE_SAVECYCLE=P stores XMLDB's data for P as section P of the table header,
            // then saves the open file.
            String szName = e.Action.Substring("CUSTOMTABLE_SAVECYCLE=".Length);
            SaveCycle(szName);
        }

        /// <summary>
        /// 指定將cache Name中的值填入Cycle Edit中
        /// </summary>
        private void CUSTOMTABLE_LOADCYCLE(object sender, ActionEventArgs e)
        {
            // CUSTOMTABLE_LOADCYCLE=P copies the header's section P into XMLDB.
            String szName = e.Action.Substring("CUSTOMTABLE_LOADCYCLE=".Length);
            LoadCycle(szName);
        }

        private void CTSaveFile(object sender, ActionEventArgs e)
        {
            // The table component's FileNameVar names a storage location such as R20, and its
            // string value is the file name inside the group folder. Nothing is saved if that file
            // does not exist.
            String szFileNameOrigin = m_ocbCustomXml.ComponentProperty[m_szCycleTableName + ".FileNameVar"];
            String szFileNameValue = Cnc.GetDeviceValueString(szFileNameOrigin, "String");
            String szFilePath = m_szWorkFilePath + "\\" + szFileNameValue;
            if (!File.Exists(szFilePath))
            {
                return;
            }
            m_ocbCustomXml.ExecuteAction(m_szCycleTableName + ".SaveCycleFile " + szFilePath);
        }

        private void CTLoadFile(object sender, ActionEventArgs e)
        {
            // The schema is set on the table component before any load.
            String strSchema = Paths.Res.Maker.Common + "\\Schema\\*.xml";
            m_ocbCustomXml.ComponentProperty[m_szCycleTableName + ".CycleSchema"] = strSchema;


            String szFileNameOrigin = m_ocbCustomXml.ComponentProperty[m_szCycleTableName + ".FileNameVar"];
            int nRegistryIndex = m_nOpenFileNameRegistry[m_nCurCYCGpIndex];
            // With no FileNameVar, the group's registry slot is used, e.g. L3980 for group 0, and
            // that name is written back to the component.
            String szDefaultStroage = "L" + nRegistryIndex;
            if (szFileNameOrigin == "")
            {
                m_ocbCustomXml.ComponentProperty[m_szCycleTableName + ".FileNameVar"] = szDefaultStroage;
                szFileNameOrigin = szDefaultStroage;
            }

            String szFileNameValue = Cnc.GetDeviceValueString(szFileNameOrigin, "String");

            int nIndex = OcApiTCP.IsTCPMode() ? m_OB_DipoleFileList.FileIndex : m_OB_FileList.FileIndex;
            // With the default storage and a list selection, the selected file name wins,
            // extension included, and is stored in the registry slot.
            if (nIndex >= 0 && szFileNameOrigin == szDefaultStroage)
            {
                szFileNameValue = OcApiTCP.IsTCPMode() ? m_OB_DipoleFileList.GetFileName(nIndex) : m_OB_FileList.GetFileName(nIndex);
                Cnc.RegistryVar.PutString(m_nOpenFileNameRegistry[m_nCurCYCGpIndex], szFileNameValue);
            }
            else if (szFileNameValue.IndexOf('.') <= 0)
            {
                // Otherwise a value without an extension, e.g. Part1, becomes Part1.cyc and is
                // written back to the storage that FileNameVar names.
                szFileNameValue = szFileNameValue + m_szEXTENSION_Name;

                String strWhich = szFileNameOrigin.Substring(0, 1);
                int nTarget = Convert.ToInt32(szFileNameOrigin.Substring(1, szFileNameOrigin.Length - 1));
                switch (strWhich)
                {
                    case "@":
                        Cnc.GlobalVar.PutString(nTarget, szFileNameValue);
                        break;
                    case "R":
                        Cnc.PLC.RRegister.PutString(nTarget, szFileNameValue);
                        break;
                    case "L":
                        {
                            Cnc.RegistryVar.PutString(nTarget, szFileNameValue);
                            break;
                        }

                }

            }

            // Loads the file only if it exists.
            String szFilePath = m_szWorkFilePath + "\\" + szFileNameValue;
            if (!File.Exists(szFilePath))
            {
                return;
            }

            m_ocbCustomXml.ExecuteAction(m_szCycleTableName + ".LoadCycleFile " + szFilePath);
        }

        /// <summary>
        /// Asks for a name and records it, with the extension, in the FileNameVar storage. It then
        /// creates an empty file and has the table component start a new file there.
        /// </summary>
        private void CTNewFile(object sender, ActionEventArgs e)
        {
            DialogResult bResult = InputBox.Show(ResMap.Lookup("MMI::Program::InputFile"),
                                        ResMap.Lookup("MMI::FileMgr::Title"),
                                        "");
            if (bResult != DialogResult.OK)
            {
                return;
            }

            if (!(0 < InputBox.InputValue.Length && InputBox.InputValue.Length <= m_nMaxFileNameLen))
            {
                return;
            }

            String szFileNamePlain = InputBox.InputValue;
            String szFilePath = m_szWorkFilePath + "\\" + szFileNamePlain + m_szEXTENSION_Name;


            String szFileNameOrigin = m_ocbCustomXml.ComponentProperty[m_szCycleTableName + ".FileNameVar"];
            int nRegistryIndex = m_nOpenFileNameRegistry[m_nCurCYCGpIndex];
            String szDefaultStroage = "L" + nRegistryIndex;
            if (szFileNameOrigin == "")
            {
                m_ocbCustomXml.ComponentProperty[m_szCycleTableName + ".FileNameVar"] = szDefaultStroage;
                szFileNameOrigin = szDefaultStroage;
            }
            String szWhich = szFileNameOrigin.Substring(0, 1);
            int nTarget = Convert.ToInt32(szFileNameOrigin.Substring(1, szFileNameOrigin.Length - 1));
            switch (szWhich)
            {
                case "@":
                    Cnc.GlobalVar.PutString(nTarget, szFileNamePlain + m_szEXTENSION_Name);
                    break;
                case "R":
                    Cnc.PLC.RRegister.PutString(nTarget, szFileNamePlain + m_szEXTENSION_Name);
                    break;
                case "L":
                    {
                        Cnc.RegistryVar.PutString(nTarget, szFileNamePlain + m_szEXTENSION_Name);
                        break;
                    }
            }

            // An existing file needs confirmation, and the group's open file is refused.
            if (Disk.File.Exist(szFilePath))
            {
                String strMessage = InputBox.InputValue + "" + ResMap.Lookup("MMI::Program::OverWrite");
                if (ShowMessageBox.Show(strMessage,
                    ResMap.Lookup("MMI::FileMgr::Title"),
                    Frm_MMIMessageBox.InputButton.YesNo) != DialogResult.Yes)
                {
                    return;
                }
            }
            if (szFileNamePlain == m_szOpenFileName[m_nCurCYCGpIndex])
            {
                ShowMessageBox.Show(szFileNamePlain + "" +
                    ResMap.Lookup("MMI::Program::OverWriteInhibit"), ResMap.Lookup("MMI::FileMgr::Title"));
                return;
            }
            Disk.File.CheckAndRemove(szFilePath);
            File.Create(szFilePath).Close();

            m_OB_FileList.DirPath = m_szWorkFilePath;
            m_OB_DipoleFileList.DirPath = m_szWorkFilePath;

            // The component gets the maker schema path before NewCycleFile runs.
            String szCustomFormPath = Paths.Res.Maker.Common + "\\Schema\\*.xml";
            m_ocbCustomXml.ComponentProperty[m_szCycleTableName + ".CycleSchema"] = szCustomFormPath;
            m_ocbCustomXml.ExecuteAction(m_szCycleTableName + ".NewCycleFile " + szFilePath);
        }

        /// <summary>
        /// The CT line and page actions forward a method name to the table component of the page
        /// shown by CUSTOMXML.
        /// </summary>
        private void CTReadFocusLine(object sender, ActionEventArgs e)
        {
            m_ocbCustomXml.ExecuteAction(m_szCycleTableName + ".ReadFocusLine");
        }

        private void CTReadLine(object sender, ActionEventArgs e)
        {
            m_ocbCustomXml.ExecuteAction(m_szCycleTableName + ".ReadLine");
        }

        private void CTWriteFocusLine(object sender, ActionEventArgs e)
        {
            m_ocbCustomXml.ExecuteAction(m_szCycleTableName + ".WriteFocusLine");
        }

        private void CTWriteLine(object sender, ActionEventArgs e)
        {
            m_ocbCustomXml.ExecuteAction(m_szCycleTableName + ".WriteLine");
        }

        private void CTInsertFocusLine(object sender, ActionEventArgs e)
        {
            m_ocbCustomXml.ExecuteAction(m_szCycleTableName + ".InsertFocusLine");
        }

        private void CTInsertLine(object sender, ActionEventArgs e)
        {
            m_ocbCustomXml.ExecuteAction(m_szCycleTableName + ".InsertLine");
        }

        private void CTDeleteFocusLine(object sender, ActionEventArgs e)
        {
            m_ocbCustomXml.ExecuteAction(m_szCycleTableName + ".DeleteFocusLine");
        }

        private void CTDeleteLine(object sender, ActionEventArgs e)
        {
            m_ocbCustomXml.ExecuteAction(m_szCycleTableName + ".DeleteLine");
        }

        private void CTPageDwon(object sender, ActionEventArgs e)
        {
            m_ocbCustomXml.ExecuteAction(m_szCycleTableName + ".NextPage");
        }

        private void CTPageUp(object sender, ActionEventArgs e)
        {
            m_ocbCustomXml.ExecuteAction(m_szCycleTableName + ".PreviousPage");
        }


        // not using now
        private void CTInsertCycle(object sender, ActionEventArgs e)
        {

        }
        private void CTSwapLine(object sender, ActionEventArgs e)
        {

        }
        private void CTCopyLine(object sender, ActionEventArgs e)
        {

        }
        private void CTPasteLine(object sender, ActionEventArgs e)
        {

        }
        private void CTCutLine(object sender, ActionEventArgs e)
        {

        }

        /// <summary>
        /// Parses the popup parameters, sizes this screen and the browser, and sets the title, then
        /// shows the page through CUSTOMXML.
        /// </summary>
        private void OCB_CustomXml_Load_Page_With_Property(String XmlName)
        {
            String szFileName = "";         //檔名
            Int32 nWidth = 0,               //畫面寬度
                  nHeight = 0,              //畫面高度
                  nLeft = 0,                //畫面上緣X座標
                  nTop = 0,                 //畫面上緣Y座標
                  nIsShowTitle = 0;         //0:不顯示標題，非0:顯示標題
            getScreenParameter(XmlName, ref szFileName, ref nWidth, ref nHeight, ref nLeft, ref nTop, ref nIsShowTitle);

            m_ocbCustomXml.XmlDefaultSize = new Size(nWidth, nHeight);
            // The popup screen is sized from base units and scaled; the browser takes the
            // unscaled default.
            this.Size = CustomRelayout_Size(nWidth, nHeight);
            this.Location = CustomRelayout_Point(nLeft, nTop);
            
            // T=0 hides the title bar; any other value shows it with the file name.
            if (nIsShowTitle == 0)
            {
                SetTitleBarVisible(false);
            }
            else
            {
                SetTitleBarVisible(true);
                PutTitleString(Calleno.MMICommon.Tools.Disk.File.Name(szFileName));
            }

            // The browser takes the scaled size before the page loads, and OnResize afterwards
            // refits every view to the client rectangle.
            m_ocbCustomXml.Size = this.Size;
            OCB_CustomXml_Load_Page(szFileName);
            OnResize(new EventArgs());

        }

        /// <summary>
        /// Goes through CUSTOMXML so the popup load follows the same steps; the name is upper-cased
        /// there.
        /// </summary>
        private void OCB_CustomXml_Load_Page(String filename)
        {
            this.CUSTOMXML(this, new ActionEventArgs("CUSTOMXML_" + filename));
        }

        /// <summary>
        /// Remembers the previous group, which CUSTOMFILE_OPENFILE uses.
        /// </summary>
        private void ChangeCycleGroup(int nGroupIndex)
        {
            m_nPrevCYCGpIndex = m_nCurCYCGpIndex;
            m_nCurCYCGpIndex = nGroupIndex;
            UpdateWorkPath(nGroupIndex);
        }

        /// <summary>
        /// Group 0 uses the base folder, and groups 1 to 4 use CYCLE2 to CYCLE5; for example, group
        /// 2 gives the CYCLE3 folder. Any other value also falls back to the base folder, and XMLDB
        /// follows the same path.
        /// </summary>
        private void UpdateWorkPath(int nGpIndex)
        {
            if (nGpIndex >= 1 && nGpIndex <= 4)
            {
                m_szWorkFilePath = CustomApi.m_XMLDB_DataBaseDir + "\\CYCLE" + (nGpIndex + 1).ToString();
            }
            else
            {
                m_szWorkFilePath = CustomApi.m_XMLDB_DataBaseDir;
            }
            XMLDB.DatabaseLocation = m_szWorkFilePath;
        }

        /// <summary>
        /// An empty list starts nothing. Otherwise a transfer form is started with its success and
        /// failure texts.
        /// </summary>
        private void DownLoadDipoleData(List<TFileTransferParameter> DownloadFileList)
        {
            if (DownloadFileList.Count == 0)
            {
                return;
            }
            Frm_TCPFileDownload object_FTP_DOWN = new Frm_TCPFileDownload();
            object_FTP_DOWN.Stopped += new Frm_TCPFileTransfer.FileTransferStoppedEventHandler(Download_Stopped);
            Frm_TCPFileTransfer.TStoppedPara stStopPara = new Frm_TCPFileTransfer.TStoppedPara();
            stStopPara.SuccessMessage = ResMap.Lookup("MMI::Backup::MsgTitle") + ResMap.Lookup("MMI::Setup::BackupSuccess");
            stStopPara.FailMessage = ResMap.Lookup("MMI::Setup::Lab_Title::SysDataackup") +
                                     ResMap.Lookup("MMI::Setup::CopyFail");
            object_FTP_DOWN.StoppedParameter = stStopPara;
            object_FTP_DOWN.Text = ResMap.Lookup("MMI::Backup::MsgTitle");
            object_FTP_DOWN.Start(DownloadFileList);
        }

        /// <summary>
        /// Only an unsuccessful transfer shows a message.
        /// </summary>
        private void Download_Stopped(Frm_TCPFileTransfer.TStoppedArgs e)
        {
            if (e.FinishStatus == Frm_TCPFileTransfer.TFinish.Successed)
            {
                return;
            }
            ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::CopyFail"), ResMap.Lookup("MMI::Backup::MsgTitle"));
        }


        /// <summary>
        /// A successful upload is followed by an install. Only WCP_INSTALLDONE returns silently;
        /// every other result shows the copy failure message.
        /// </summary>
        private void UploadFile_Stopped(OcApiTCP.TErrorCode ErrorNo)
        {
            if (ErrorNo == OcApiTCP.TErrorCode.SUCCESS)
            {
                OcApiTCP.TModifyError error = OcApiTCP.Install(GetInstallMethod());
                if (error == OcApiTCP.TModifyError.WCP_INSTALLDONE)
                    return;
            }
            ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::CopyFail"));
        }

        /// <summary>
        /// The install method follows the upper-case last part of the work folder; unknown names
        /// get the GNCFILES method.
        /// </summary>
        private OcApiTCP.TModifyMethods GetInstallMethod()
        {
            OcApiTCP.TModifyMethods method;
            String stringTag = new DirectoryInfo(m_szWorkFilePath).Name.ToUpper();

            switch (stringTag)
            {
                case "GNCFILES":
                    method = OcApiTCP.TModifyMethods.WCP_DIPOLE_OPT_GNCFILES;
                    break;
                case "NCFILES":
                    method = OcApiTCP.TModifyMethods.WCP_DIPOLE_OPT_NCFILES;
                    break;
                case "USER":
                    method = OcApiTCP.TModifyMethods.WCP_DIPOLE_OPT_USER;
                    break;
                default:
                    method = OcApiTCP.TModifyMethods.WCP_DIPOLE_OPT_GNCFILES;
                    break;
            }
            return method;
        }

        #endregion

        #region === Obsolete ===

        /// <summary>
        /// Marked obsolete as an error, so any call to this method stops compilation; the override
        /// itself is empty.
        /// </summary>
        [Obsolete("ReadInputLine 廢棄", true)]
        internal override void ReadInputLine(String Value)
        {
        }

        #endregion

    }
}
