/*
 * Runs a popup MDI input screen that edits the MDIBlock file in the CNC NC folder, with one OCText
 * editor per axis group, each under an OCLabel title. On_Show loads the file: the whole file for a
 * single group, or one "$n" section per editor otherwise. It also starts a timer whose ticks poll
 * PLC register R21 and switch between a single-group view and a two-panel view. On_Hide stops the
 * timer and saves modified editors back to the same file. The editors live in LtMDI_InfoNo at
 * indices 1..CurrGpNum, filled in the constructor before the layout and load methods index it,
 * while m_nPreR21 and m_bSelFirst carry the chosen view and active editor between handlers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using System.IO;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    class Scr_MDI : ScreenBase
    {
        //fields
        struct MDIInfo
        {
            public OCLabel m_oclProgTitle;
            public OCText m_octMDI;
        }
        /// <summary>
        /// Always added last, so for 1 to 4 groups it lands at index CurrGpNum and serves as the
        /// last group's editor.
        /// </summary>
        MDIInfo RESERVED;        // 最大4 Group, 最大2個                 
        /// <summary>
        /// The named fields are not indexed by group: InitOCTandOCL adds them highest first, so for
        /// CurrGpNum 2 the list is m_MDIProg2, m_MDIProg1, RESERVED and index 1 holds m_MDIProg1's
        /// controls.
        /// </summary>
        MDIInfo m_MDIProg1;      // 顯示畫面用元件變數
        MDIInfo m_MDIProg2;
        MDIInfo m_MDIProg3;
        MDIInfo m_MDIProg4;
        /// <summary>
        /// Holds CurrGpNum + 1 entries for 1 to 4 groups; index 0 is never read, since every access
        /// is to 1..CurrGpNum or to an index mapped from R21. Because MDIInfo is a struct, Add
        /// stores copies, but the copies share the same control objects.
        /// </summary>
        List<MDIInfo> LtMDI_InfoNo = new List<MDIInfo>();   // 元件陣列
        /// <summary>
        /// Ticks every 300 ms while the screen is shown; On_Show enables it and On_Hide disables
        /// it.
        /// </summary>
        Timer m_tmr_100ms;
        /// <summary>
        /// Last R21 value acted on, -1 until On_Show reads the register; it feeds
        /// isSelectSingleGroup and the index mapping.
        /// </summary>
        int m_nPreR21 = -1;
        bool m_bSelFirst = true; //Panel1 為 true，Panel2 為 false   

        //constructors
        public Scr_MDI()
        {
            // Builds the controls here, before On_Init's InitMDIProg and the resize handler index
            // LtMDI_InfoNo.
            CreateScreen();
        }
        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            // The timer is stopped even when the save below is refused.
            m_tmr_100ms.Enabled = false;
            // When the machine is busy and any editor holds edits, nothing is saved and the edits
            // remain only in the editors.
            if (Machine.Status.isBusy && isMDIOCTextModify())   // 編輯中 且 Process 忙碌時進入，跳出視窗警告
            {
                ShowMessageBox.Show("MDIBlock " + ResMap.Lookup("MMI::Program::SaveFileInhibit"));
                return;
            }
            
            if (Machine.isEnableAxesGroup)  // 多 Group
            {
                // Editors 1 and 2 are saved whenever any editor is modified, even if only a
                // group-3 or group-4 editor changed.
                if (isMDIOCTextModify())  
                {
                    // The editors save into the same MDIBlock file, editor 1 first, then editor 2,
                    // then any modified editor for groups 3 and 4.
                    LtMDI_InfoNo[1].m_octMDI.SaveFile(Paths.CncDir.NC + "\\MDIBlock");
                    LtMDI_InfoNo[2].m_octMDI.SaveFile(Paths.CncDir.NC + "\\MDIBlock");
                    for (int i = 3; i <= Machine.AxesGroup.CurrGpNum; i++)
                    {
                        if (LtMDI_InfoNo[i].m_octMDI.Modified)
                            LtMDI_InfoNo[i].m_octMDI.SaveFile(Paths.CncDir.NC + "\\MDIBlock");
                    }
                    //判斷 Assign MDIBlock 在不在，更新 MachineState BufProgramName2               
                    if (Cnc.State.SysMainProgram(1) == "MDIBlock")
                        MMIApi.AssignMainProgram(Cnc.State.SysMainProgram(1));
                }
                //else 不做任何事情(不存檔也不需要更新狀態)
            }
            else
            {
                if (LtMDI_InfoNo[1].m_octMDI.Modified)    // MessageBox不秀出亦存檔
                    LtMDI_InfoNo[1].m_octMDI.SaveFile(Paths.CncDir.NC + "\\MDIBlock");
            }
        }
        protected override internal void On_KeyDown(object sender, KeyEventArgs e) 
        {
            // Only edit keys are checked; isProgEditableWithMessage also sets isEditable on every
            // editor and shows the reason before the key is marked handled.
            bool IsEditKey = KeyBoard.isEditKey(e.KeyValue);
            if (IsEditKey && !isProgEditableWithMessage())
            {
                e.Handled = true;
                return;
            }
        }
        protected override internal void SetChildFocus()
        {
            // 依設定致能與焦點顯示

            if (Machine.isEnableAxesGroup)  // 多 Group
            {
                // R21 values 1-4 or 2050/2052/2056/2064 mean one group is shown alone; for example
                // 2056 maps to 3, and with only 2 groups that falls back to editor 1.
                if (isSelectSingleGroup(m_nPreR21))
                {
                    int nR21ToNo = m_nPreR21;
                    nR21ToNo = SetR21BitRule(nR21ToNo);                   
                    if (nR21ToNo > Machine.AxesGroup.CurrGpNum || nR21ToNo < 0) // 保留位元
                        nR21ToNo = 1;

                    // Focus goes only to an editor in Source mode, the mode the views give the
                    // active editor.
                    if (LtMDI_InfoNo[nR21ToNo].m_octMDI != null &&
                     LtMDI_InfoNo[nR21ToNo].m_octMDI.OpMode == OCText.EOpMode.Source)                        
                            LtMDI_InfoNo[nR21ToNo].m_octMDI.Focus();                                                 
                    return;
                }

                // Two-panel view: m_bSelFirst, toggled by ChangeMDIProgram, picks the left or
                // right editor.
                if (m_bSelFirst)
                {
                    if (LtMDI_InfoNo[1].m_octMDI != null &&
                        LtMDI_InfoNo[1].m_octMDI.OpMode == OCText.EOpMode.Source)                  
                        LtMDI_InfoNo[1].m_octMDI.Focus();
                }                            
                else                          
                {
                    if (LtMDI_InfoNo[2].m_octMDI != null &&
                     LtMDI_InfoNo[2].m_octMDI.OpMode == OCText.EOpMode.Source)               
                        LtMDI_InfoNo[2].m_octMDI.Focus();   
                }              
            }
            else // 單 Group
            {
                if (LtMDI_InfoNo[1].m_octMDI != null &&
                    LtMDI_InfoNo[1].m_octMDI.OpMode == OCText.EOpMode.Source)                   
                   LtMDI_InfoNo[1].m_octMDI.Focus();
            }
        }

        //methods
        protected override void On_Init()
        {
            m_tmr_100ms = new Timer();          //建立計時器
            m_tmr_100ms.Enabled = false;        //關閉
            m_tmr_100ms.Interval = 300;         //每0.3秒cycle
            m_tmr_100ms.Tick += tmr_100ms_Tick; //建立呼叫項目

            // InitMDIProg indexes LtMDI_InfoNo, which the constructor has already filled.
            InitMDIProg();

            ClientSize = ReLayout.Size(405, 300); //for oc edit
        }
        protected override void On_Show()
        {
            m_tmr_100ms.Enabled = true;           //致能
            PutTitleString("MDI Input");

            // R21 is read once here; later changes are picked up by the timer, which compares
            // against this value.
            m_nPreR21 = Cnc.PLC.RRegister[21];

            // Without the NC folder nothing is loaded and editor 1 gets focus with whatever text
            // it holds.
            if (!Directory.Exists(Paths.CncDir.NC))
            {
                ShowMessageBox.Show("IO Exception or Folder path is not found", "MDI Input");
                LtMDI_InfoNo[1].m_octMDI.Focus();
                return;
            }

            // A missing file is created with one empty line for a single group, or a "$n" header
            // and blank line per group, so the section loads below find their markers.
            if (!File.Exists(Paths.CncDir.NC + "\\MDIBlock"))
            {
                CreateMDIFile(true, true);  // 多 Group 專用
            }

            // Single group: editor 1 holds the whole file.
            if (!Machine.isEnableAxesGroup)
            {
                LtMDI_InfoNo[1].m_octMDI.LoadFile(Paths.CncDir.NC + "\\MDIBlock");
                LtMDI_InfoNo[1].m_octMDI.Focus();
                return;
            }

             // ----->
            // ---以下為多Group 使用------------------------------------------------------------------
            Machine.AxesGroup.MDIProgStartLineNo[1] = NcFile.GetAxisGroupStartLineNo(Paths.CncDir.NC + "\\MDIBlock", "$2");
            // The start line of "$2" has just been stored in MDIProgStartLineNo[1]. Each editor
            // then loads the span between markers; with 3 groups editor 1 gets BOF..$2, editor 2
            // $2..$3 and editor 3 $3..EOF.
            for (int nPart = 1; nPart <= Machine.AxesGroup.CurrGpNum; nPart++)
            {
                if (nPart == 1)
                    LtMDI_InfoNo[nPart].m_octMDI.LoadFile(Paths.CncDir.NC + "\\MDIBlock", "BOF", "$2");  // 這部分不可以更動!!*****

                else if (nPart == Machine.AxesGroup.CurrGpNum)
                    LtMDI_InfoNo[nPart].m_octMDI.LoadFile(Paths.CncDir.NC + "\\MDIBlock", "$" + nPart, "EOF");

                else
                    LtMDI_InfoNo[nPart].m_octMDI.LoadFile(Paths.CncDir.NC + "\\MDIBlock", "$" + nPart, "$" + (nPart + 1));
            }

            // The R21 value read above picks the layout.
            if (isSelectSingleGroup(m_nPreR21))
            {
                ExeShowSinglePanel();
                return;
            }

            ExeShowMultiPanel();
        }
        protected override void OnResize(EventArgs e)
        {
            // Stacks every editor under a title band 25 pixels times ScreenStretch high, filling
            // the client rectangle; with stretch 1.5 the band is (int)37.5 = 37. ShowSinglePanel
            // and ShowMultiPanel later place the visible ones again.
            Rectangle RectReserved = GetClientRect();

            for (int i = 1; i <= Machine.AxesGroup.CurrGpNum; i++)
            {
                LtMDI_InfoNo[i].m_octMDI.Location = new Point(RectReserved.X, RectReserved.Y + (int)(25 * MMIConfig.ScreenStretch));
                LtMDI_InfoNo[i].m_octMDI.Size = new Size(RectReserved.Width, RectReserved.Height - (int)(25 * MMIConfig.ScreenStretch));
                LtMDI_InfoNo[i].m_oclProgTitle.Location = new Point(RectReserved.X, RectReserved.Y);
                LtMDI_InfoNo[i].m_oclProgTitle.Size = new Size(RectReserved.Width, (int)(25 * MMIConfig.ScreenStretch));
            }
            base.OnResize(e);
        }

        private void CreateScreen()
        {
            ScreenName = "MDI";
            m_szHelpFile = ScreenName;
            CloseButtonVisible = false;

            // DoMDIOk and DoExitMDI both go back to the previous screen.
            AddAction("DoMDI", DoMDI);
            AddAction("DoExitMDI", DoExitMDI);
            AddAction("DoMDIOk", DoExitMDI);
            AddAction("DoClearMDI", DoClearMDI);
            AddAction("ChangeMDIProgram", ChangeMDIProgram);

            // The list must be filled before Size is set below, since a size change raises
            // OnResize, which indexes it.
            InitOCTandOCL();

            SetPopupbase(true);
            Location = ReLayout.Point(195, 100);
            Size = ReLayout.Size(410, 320);
        }   // End of CreateScreen
        /// <summary>
        /// Every editor starts in Cache mode with empty text; only editor 1 in single-group mode
        /// becomes Source here, and in multi-group mode the views chosen in On_Show set the modes
        /// later.
        /// </summary>
        private void InitMDIProg()
        {
            for (int i = 1; i <= Machine.AxesGroup.CurrGpNum; i++)
            {
                LtMDI_InfoNo[i].m_octMDI.OpMode = OCText.EOpMode.Cache;
                LtMDI_InfoNo[i].m_octMDI.Location = new Point(0, 25);
                LtMDI_InfoNo[i].m_octMDI.Size = new Size(Width, Height - 25);
                LtMDI_InfoNo[i].m_octMDI.BorderStyle = BorderStyle.Fixed3D;
                LtMDI_InfoNo[i].m_octMDI.BackColor = MMIConfig.ScrMDIBackColor;
                LtMDI_InfoNo[i].m_octMDI.ForeColor = MMIConfig.ScrMDIForeColor;
                LtMDI_InfoNo[i].m_octMDI.Text = "";
                // All editors share one selection handler that rewrites the titles.
                LtMDI_InfoNo[i].m_octMDI.OnSelChanged += OCT_MDI_OnSelChanged;
                LtMDI_InfoNo[i].m_octMDI.Font = new System.Drawing.Font(MMIConfig.ProgFontType, MMIConfig.ScrParam_ProgFontSize * (float)MMIConfig.ScreenStretch, FontStyle.Regular);

                LtMDI_InfoNo[i].m_oclProgTitle.Location = new Point(0, 0);
                LtMDI_InfoNo[i].m_oclProgTitle.Size = new Size(Width, 25);
                LtMDI_InfoNo[i].m_oclProgTitle.BorderStyle = BorderStyle.Fixed3D;
                LtMDI_InfoNo[i].m_oclProgTitle.Text = ResMap.Lookup("MMI::Program::EditName") + "MDIBlock $" + i + "   Line：    Column： ";
                LtMDI_InfoNo[i].m_oclProgTitle.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 10f * (float)MMIConfig.ScreenStretch, FontStyle.Regular);

                if (i == 1 && !Machine.isEnableAxesGroup)    // "MDIBlock" 因目前只有單 Group 使用
                {
                    LtMDI_InfoNo[i].m_octMDI.OpMode = OCText.EOpMode.Source;
                    LtMDI_InfoNo[i].m_oclProgTitle.Text = ResMap.Lookup("MMI::Program::EditName") + "MDIBlock          Line：           Column： ";  
                }

                Controls.Add(LtMDI_InfoNo[i].m_octMDI);
                Controls.Add(LtMDI_InfoNo[i].m_oclProgTitle);
            }
        }
        private void InitOCTandOCL()
        {
            // Adds the highest group first and RESERVED last; for CurrGpNum 3 the list is
            // m_MDIProg3, m_MDIProg2, m_MDIProg1, RESERVED, so indices 1..3 hold m_MDIProg2,
            // m_MDIProg1 and RESERVED.
            if (Machine.AxesGroup.CurrGpNum == 4)
            {
                m_MDIProg4.m_oclProgTitle = new OCLabel();
                m_MDIProg4.m_octMDI = new OCText();
                LtMDI_InfoNo.Add(m_MDIProg4);
            }
            if (Machine.AxesGroup.CurrGpNum >= 3)
            {
                m_MDIProg3.m_oclProgTitle = new OCLabel();
                m_MDIProg3.m_octMDI = new OCText();
                LtMDI_InfoNo.Add(m_MDIProg3);
            }
            if (Machine.AxesGroup.CurrGpNum >= 2)
            {
                m_MDIProg2.m_oclProgTitle = new OCLabel();
                m_MDIProg2.m_octMDI = new OCText();
                LtMDI_InfoNo.Add(m_MDIProg2);
            }
            if (Machine.AxesGroup.CurrGpNum >= 1)     // 單 Group 之情況
            {
                m_MDIProg1.m_oclProgTitle = new OCLabel();
                m_MDIProg1.m_octMDI = new OCText();
                LtMDI_InfoNo.Add(m_MDIProg1);

                RESERVED.m_oclProgTitle = new OCLabel();
                RESERVED.m_octMDI = new OCText();
                LtMDI_InfoNo.Add(RESERVED);
            } 
        }    // End of InitOCTandOCL

        private void DoMDI(object sender, EventArgs e)
        {
            RaiseSwitchScreen();
        }

        private void DoExitMDI(object sender, EventArgs e)
        {
            RaiseBackPreScreen(); // 返回往前頁
        }
        private void CreateMDIFile(bool bPart1, bool bPart2)
        {
            // Overwrites any existing MDIBlock file; with 3 groups and both flags set it writes
            // $1, blank, $2, blank, $3, blank.
            StreamWriter swfMDIBlock = new StreamWriter(Paths.CncDir.NC + "\\MDIBlock" );

            if (!Machine.isEnableAxesGroup)
            {
                swfMDIBlock.WriteLine("");
            }
            else
            {
                // bPart1 writes the $1 header and bPart2 the headers from $2 up; On_Show passes
                // true for both.
                if (bPart1)
                {
                    swfMDIBlock.WriteLine("$1");
                    swfMDIBlock.WriteLine();      // 後空一行
                }
                if (bPart2)
                {
                    for (int i = 2; i <= Machine.AxesGroup.CurrGpNum; i++)
                    {
                        swfMDIBlock.WriteLine("$" + i);    // (i.e. $2, $3, $4)                
                        swfMDIBlock.WriteLine();           // 後空一行   
                    }
                }
            }

            swfMDIBlock.Close();
        }   // End of CreateMDIFile
        
        private void DoClearMDI(object sender, EventArgs e)
        {
            if (!isProgEditableWithMessage())
                return;
         
            // Single group: clearing editor 1 is all; the file is written only when the screen
            // hides.
            if (!Machine.isEnableAxesGroup)
            {
                LtMDI_InfoNo[1].m_octMDI.Clear();
                return;    // 單Group 專用
            }

            // ----->
            // ---以下為多Group 使用--------------------------------------------------------------------
            if (!isSelectSingleGroup(m_nPreR21)) // 多頁顯示
            {
                // 內容形成
                LtMDI_InfoNo[1].m_octMDI.Text = "$1" + "\n";
                // Editor 2 gets every header from $2 up because in this view it holds the range $2
                // to EOF; with 4 groups its text is "$2\n\n$3\n\n$4\n\n".
                string strTemp = "";
                for (int i = 2; i <= Machine.AxesGroup.CurrGpNum; i++)
                    strTemp = strTemp + "$" + i + "\n" + "\n";
                LtMDI_InfoNo[2].m_octMDI.Text = strTemp;

                // 先寫檔
                LtMDI_InfoNo[1].m_octMDI.SaveFile(Paths.CncDir.NC + "\\MDIBlock");
                // Editor 1 is written before editor 2, both to the same file, and then both reload
                // what was written.
                LtMDI_InfoNo[2].m_octMDI.SaveFile(Paths.CncDir.NC + "\\MDIBlock");
                // 再讀檔
                LtMDI_InfoNo[1].m_octMDI.ReloadFile();
                LtMDI_InfoNo[2].m_octMDI.ReloadFile();
                // 再編輯顯示                                            
                if (m_bSelFirst)
                {
                    // LineNo is set to 1 while the editor is in Cache mode, then it returns to
                    // Source; the other editor stays Cache.
                    LtMDI_InfoNo[1].m_octMDI.OpMode = OCText.EOpMode.Cache;
                    LtMDI_InfoNo[1].m_octMDI.LineNo = 1;
                    LtMDI_InfoNo[1].m_octMDI.OpMode = OCText.EOpMode.Source;
                    LtMDI_InfoNo[2].m_octMDI.OpMode = OCText.EOpMode.Cache;
                }
                else
                {
                    LtMDI_InfoNo[2].m_octMDI.OpMode = OCText.EOpMode.Cache;
                    LtMDI_InfoNo[2].m_octMDI.LineNo = 1;
                    LtMDI_InfoNo[2].m_octMDI.OpMode = OCText.EOpMode.Source;
                    LtMDI_InfoNo[1].m_octMDI.OpMode = OCText.EOpMode.Cache;
                }
            }
            else // 單頁顯示
            {
                for (int i = 1; i <= Machine.AxesGroup.CurrGpNum; i++)
                {                  
                    LtMDI_InfoNo[i].m_octMDI.Text = "$" + i + "\n";
                    // 先寫檔
                    LtMDI_InfoNo[i].m_octMDI.SaveFile(Paths.CncDir.NC + "\\MDIBLOCK");
                    // 再讀檔
                    LtMDI_InfoNo[i].m_octMDI.ReloadFile();
                    // 再編輯顯示                                            
                    LtMDI_InfoNo[i].m_octMDI.OpMode = OCText.EOpMode.Cache;
                    LtMDI_InfoNo[i].m_octMDI.LineNo = 1;
                    LtMDI_InfoNo[i].m_octMDI.OpMode = OCText.EOpMode.Source;
                }               
                // 當前顯示恢復
                int nR21ToNo = SetR21BitRule(m_nPreR21);
                // Same mapping as in SetChildFocus: a code outside 0..CurrGpNum after
                // SetR21BitRule falls back to editor 1.
                if (nR21ToNo > Machine.AxesGroup.CurrGpNum || nR21ToNo < 0) // 保留位元
                    nR21ToNo = 1;
                // Switching Cache then Source puts the shown editor back in the active mode after
                // the loop.
                LtMDI_InfoNo[nR21ToNo].m_octMDI.OpMode = OCText.EOpMode.Cache;
                LtMDI_InfoNo[nR21ToNo].m_octMDI.OpMode = OCText.EOpMode.Source;
            }

            // The $2 start line is recomputed because the cleared file has moved it.
            Machine.AxesGroup.MDIProgStartLineNo[1] = NcFile.GetAxisGroupStartLineNo(Paths.CncDir.NC + "\\MDIBlock", "$2");
        }
        /// <summary>
        /// Toggles which of the two panel editors is active: the newly selected one gets focus and
        /// Source mode, the other goes to Cache.
        /// </summary>
        private void ChangeMDIProgram(object sender, EventArgs e)
        {
            if (m_bSelFirst)
            {
                m_bSelFirst = !m_bSelFirst;
                LtMDI_InfoNo[2].m_octMDI.Focus();
                LtMDI_InfoNo[2].m_octMDI.OpMode = OCText.EOpMode.Source;
                LtMDI_InfoNo[1].m_octMDI.OpMode = OCText.EOpMode.Cache;
            }
            else
            {
                m_bSelFirst = !m_bSelFirst;
                LtMDI_InfoNo[1].m_octMDI.Focus();
                LtMDI_InfoNo[1].m_octMDI.OpMode = OCText.EOpMode.Source;
                LtMDI_InfoNo[2].m_octMDI.OpMode = OCText.EOpMode.Cache;
            }
        }
        private void OCT_MDI_OnSelChanged(object sender, EventArgs e)
        {
            int nLineNo;

            if (Machine.isEnableAxesGroup)
            {
                nLineNo = LtMDI_InfoNo[1].m_octMDI.LineNo + 1;
                LtMDI_InfoNo[1].m_oclProgTitle.Text = ResMap.Lookup("MMI::Program::EditName") +
                                                        "MDIBlock,$1" + "   Line： " + nLineNo + "   Column： " + LtMDI_InfoNo[1].m_octMDI.Col;

                nLineNo = LtMDI_InfoNo[2].m_octMDI.LineNo + 1;
                LtMDI_InfoNo[2].m_oclProgTitle.Text = ResMap.Lookup("MMI::Program::EditName") +
                                                        "MDIBlock,$2" + "   Line： " + nLineNo + "   Column： " + LtMDI_InfoNo[2].m_octMDI.Col;
                return;
            }
            // Single group: only editor 1's title changes.
            nLineNo = LtMDI_InfoNo[1].m_octMDI.LineNo + 1;
            LtMDI_InfoNo[1].m_oclProgTitle.Text = ResMap.Lookup("MMI::Program::EditName") + 
                                                    "MDIBlock" + "   Line： " + nLineNo + "   Column： " + LtMDI_InfoNo[1].m_octMDI.Col;
        }

        private void tmr_100ms_Tick(object sender, EventArgs e)
        {              
            PutTitleString("MDI Input");

            // R21 is polled every tick, and only a change from m_nPreR21 in multi-group mode does
            // any work.
            int nRegister21 = Cnc.PLC.RRegister.Polling(21);
            // While R13 is not 3 the function menu is changed to "..", again on every tick this
            // holds.
            if(Cnc.PLC.RRegister.Polling(13) != 3)
            {
                RaiseChangeFenu("..");
            }

            // 只有多 Group, MDIBlock 檔有才有用
            if (nRegister21 != m_nPreR21 && Machine.isEnableAxesGroup) // 判斷前後頻暫存檔、R暫存器
            {
                // m_nPreR21 is left unchanged here, so the same R21 change is handled again once
                // the file exists.
                if (!File.Exists(Paths.CncDir.NC + "\\MDIBlock"))
                {
                    return;
                }
                m_nPreR21 = nRegister21;
                int nPort = m_nPreR21;
                // Maps R21 to an editor index: values 0..CurrGpNum stay, codes above 2048 go
                // through SetR21BitRule, anything else becomes 1. With 2 groups, 2052 gives 2,
                // 2064 gives 4 and then 1, -3 gives 1, and 4096 stays 4096.
                if (nPort < 0 || nPort > Machine.AxesGroup.CurrGpNum)
                {
                    if (nPort > 2048)
                    {
                        nPort = SetR21BitRule(nPort);
                        if (nPort <= 2048 && nPort > Machine.AxesGroup.CurrGpNum)
                            nPort = 1;
                    }
                    else
                    {
                        nPort = 1;
                    }                    
                }

                // R21 of 0 or an unmapped code above 2048 shows both panels with editor 1 active;
                // any other value shows one group alone.
                if (m_nPreR21 == 0 || nPort > 2048)
                {
                    ShowMultiPanel();
                    SetFenuButton("SelectMDI", EBtn.Visible);
                    LtMDI_InfoNo[1].m_octMDI.Focus();
                    m_bSelFirst = true;
                }
                else
                {
                    SetFenuButton("SelectMDI", EBtn.Invisible);
                    ShowSinglePanel(LtMDI_InfoNo[nPort].m_octMDI, LtMDI_InfoNo[nPort].m_oclProgTitle);
                    LtMDI_InfoNo[nPort].m_octMDI.Focus();
                    m_bSelFirst = false;
                    // m_bSelFirst is true only when group 1 is shown, matching which editor
                    // SetChildFocus and DoClearMDI treat as active.
                    if (nPort == 1)
                        m_bSelFirst = true;
                }
            }
        }
        /// <summary>
        /// Shrinks the popup back to single width and puts the chosen editor and its title on top;
        /// returns early if either control is null.
        /// </summary>
        private void ShowSinglePanel(OCText EditPtr, OCLabel TitlePtr)
        {
            if (EditPtr == null || TitlePtr == null)
                return;

            this.Location = ReLayout.Point(195, 100);
            this.Size = ReLayout.Size(410, 320);       //for oc edit real everytime

            EditPtr.BringToFront();
            EditPtr.OpMode = OCText.EOpMode.Source;

            // With more than 2 groups editor 2 is narrowed back to $2..$3, since ShowMultiPanel
            // loads it with $2..EOF.
            if (Machine.AxesGroup.CurrGpNum > 2)
                LtMDI_InfoNo[2].m_octMDI.LoadFile(Paths.CncDir.NC + "\\MDIBlock", "$2", "$3");  // 讀取不會影響顯示位置

            int nLineNo = EditPtr.LineNo + 1;            
            // Only the editor matching EditPtr gets a fresh title with its 1-based line and
            // column.
            for (int i = 1; i <= Machine.AxesGroup.CurrGpNum; i++)
            {
                if (EditPtr == LtMDI_InfoNo[i].m_octMDI)
                {
                    LtMDI_InfoNo[i].m_oclProgTitle.Text =
                            ResMap.Lookup("MMI::Program::EditName") + "MDIBlock,$" + i + "          Line： " +
                            nLineNo + "          Column： " + LtMDI_InfoNo[i].m_octMDI.Col;
                    LtMDI_InfoNo[i].m_oclProgTitle.Visible = true;
                    LtMDI_InfoNo[i].m_oclProgTitle.BringToFront();
                    LtMDI_InfoNo[i].m_octMDI.Visible = true;
                    LtMDI_InfoNo[i].m_octMDI.BringToFront();
                }
            }
            // The title goes at y 25 and the editor at y 50, both scaled through ReLayout.Point.
            Rectangle RectReserved = GetClientRect();
            if (TitlePtr != null)
            {
                TitlePtr.Location = ReLayout.Point(0, 25);
                TitlePtr.Size = new Size(RectReserved.Width, (int)(25 * MMIConfig.ScreenStretch));
                TitlePtr.Visible = true;
            }
            if (EditPtr != null)
            {
                EditPtr.Location = ReLayout.Point(0, 50);
                EditPtr.Size = new Size(RectReserved.Width, RectReserved.Height - (int)(25 * MMIConfig.ScreenStretch));
                EditPtr.Visible = true;
            }
        }
        /// <summary>
        /// Widens the popup to 650 and splits the client area into halves, editor 1 on the left and
        /// editor 2 on the right. Editor 2 is reloaded from $2 to EOF, so with 3 or 4 groups the
        /// right panel shows every section from $2 on.
        /// </summary>
        private void ShowMultiPanel()
        {
            this.Location = ReLayout.Point(120, 80);
            this.Size = ReLayout.Size(650, 320);       //for oc edit real everytime

            LtMDI_InfoNo[1].m_octMDI.BringToFront();
            LtMDI_InfoNo[2].m_octMDI.BringToFront();
            LtMDI_InfoNo[1].m_octMDI.OpMode = OCText.EOpMode.Source;
            LtMDI_InfoNo[2].m_octMDI.OpMode = OCText.EOpMode.Cache; // 因為是vector，要隨時clear
            LtMDI_InfoNo[2].m_octMDI.LoadFile(Paths.CncDir.NC + "\\MDIBlock", "$2", "EOF");  // 讀取不會影響顯示位置

            Rectangle RectReserved = GetClientRect();
            int nLineNo = LtMDI_InfoNo[1].m_octMDI.LineNo + 1;
            LtMDI_InfoNo[1].m_oclProgTitle.Text = ResMap.Lookup("MMI::Program::EditName") + 
                                                    "MDIBlock,$1" + "   Line： " + nLineNo + "   Column： " + LtMDI_InfoNo[1].m_octMDI.Col;

            nLineNo = LtMDI_InfoNo[2].m_octMDI.LineNo + 1;
            LtMDI_InfoNo[2].m_oclProgTitle.Text = ResMap.Lookup("MMI::Program::EditName") +
                                                    "MDIBlock,$2" + "   Line： " + nLineNo + "   Column： " + LtMDI_InfoNo[2].m_octMDI.Col;

            if (LtMDI_InfoNo[1].m_oclProgTitle != null)
            {
                // Titles sit at 25 times ScreenStretch and editors at 50 times it; with a client
                // width of 640 each half is 320.
                LtMDI_InfoNo[1].m_oclProgTitle.Location = new Point(0, (int)(25 * MMIConfig.ScreenStretch));
                LtMDI_InfoNo[1].m_oclProgTitle.Size = new Size(RectReserved.Width / 2, (int)(25 * MMIConfig.ScreenStretch));
                LtMDI_InfoNo[1].m_oclProgTitle.Visible = true;
            }
            if (LtMDI_InfoNo[1].m_octMDI != null)
            {
                LtMDI_InfoNo[1].m_octMDI.Location = new Point(0, (int)(50 * MMIConfig.ScreenStretch));
                LtMDI_InfoNo[1].m_octMDI.Size = new Size(RectReserved.Width / 2, RectReserved.Height - (int)(25 * MMIConfig.ScreenStretch));
                LtMDI_InfoNo[1].m_octMDI.Visible = true;
            }
            if (LtMDI_InfoNo[2].m_oclProgTitle != null)
            {
                LtMDI_InfoNo[2].m_oclProgTitle.Location = new Point(RectReserved.Width / 2, (int)(25 * MMIConfig.ScreenStretch));
                LtMDI_InfoNo[2].m_oclProgTitle.Size = new Size(RectReserved.Width / 2, (int)(25 * MMIConfig.ScreenStretch));
                LtMDI_InfoNo[2].m_oclProgTitle.Visible = true;
            }
            if (LtMDI_InfoNo[2].m_octMDI != null)
            {
                LtMDI_InfoNo[2].m_octMDI.Location = new Point(RectReserved.Width / 2, (int)(50 * MMIConfig.ScreenStretch));
                LtMDI_InfoNo[2].m_octMDI.Size = new Size(RectReserved.Width / 2, RectReserved.Height - (int)(25 * MMIConfig.ScreenStretch));
                LtMDI_InfoNo[2].m_octMDI.Visible = true;
            }        
        }   //End of ShowMultiPanel

        /// <summary>
        /// True as soon as one editor from 1 to CurrGpNum reports Modified.
        /// </summary>
        private bool isMDIOCTextModify()
        {
            for (int i = 1; i <= Machine.AxesGroup.CurrGpNum; i++) 
            {               
                if (LtMDI_InfoNo[i].m_octMDI.Modified)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Each call also sets isEditable on every editor to the result, so a check from a key
        /// press can lock or unlock all editors.
        /// </summary>
        private bool isProgEditableWithMessage()
        {
            string szErr;
            bool bCanEdit = CheckProgEditable(out szErr);
            SetMDIOCTextEditable(bCanEdit);
            if (szErr.Length > 0)
            {
                ShowMessageBox.Show(szErr, ResMap.Lookup("MMI::Program::Title"));
            }
            return bCanEdit;
        }
        private bool CheckProgEditable(out string szErrMsg)
        {
            szErrMsg = "";
            // C bit 89 at 255 is checked before the busy state, so when both hold only its message
            // is shown.
            if (Cnc.PLC.CBit.Polling(89) == 255)
            {
                szErrMsg = ResMap.Lookup("MMI::Program::C89EditProhibit");
                return false;
            }
            if (Machine.Status.isBusy)
            {
                szErrMsg = ResMap.Lookup("MMI::Program::EditProhibit");
                return false;
            }
            return true;
        }
        private void SetMDIOCTextEditable(bool bCanEdit)
        {
            for (int i = 1; i <= Machine.AxesGroup.CurrGpNum; i++)
            {
                LtMDI_InfoNo[i].m_octMDI.isEditable = bCanEdit;
            }
        }

        /// <summary>
        /// Only codes above 2048 go through SetR21BitRule, for example 2052 gives 2; an index above
        /// CurrGpNum then falls back to 1, so 3 with 2 groups shows editor 1.
        /// </summary>
        private void ExeShowSinglePanel()
        {
            int nPort = m_nPreR21;
            if (nPort > 2048)       //R16= 0, R18= 0xFFFF,一切歸於0
            {
                nPort = SetR21BitRule(nPort);
            }
            if (nPort > Machine.AxesGroup.CurrGpNum || nPort < 0)// 保留位元
                nPort = 1;

            SetFenuButton("SelectMDI", EBtn.Invisible);

            ShowSinglePanel(LtMDI_InfoNo[nPort].m_octMDI, LtMDI_InfoNo[nPort].m_oclProgTitle);
            LtMDI_InfoNo[nPort].m_octMDI.OpMode = OCText.EOpMode.Cache;
            LtMDI_InfoNo[nPort].m_octMDI.LineNo = 1;
            LtMDI_InfoNo[nPort].m_octMDI.OpMode = OCText.EOpMode.Source;
            LtMDI_InfoNo[nPort].m_octMDI.Focus();
            if (nPort == 1)
                m_bSelFirst = true;
            else
                m_bSelFirst = false;
        }
        private void ExeShowMultiPanel()
        {
            ShowMultiPanel();
            SetFenuButton("SelectMDI", EBtn.Visible);
            LtMDI_InfoNo[1].m_octMDI.OpMode = OCText.EOpMode.Cache;
            LtMDI_InfoNo[1].m_octMDI.LineNo = 1;
            LtMDI_InfoNo[1].m_octMDI.OpMode = OCText.EOpMode.Source;
            LtMDI_InfoNo[2].m_octMDI.OpMode = OCText.EOpMode.Cache;
            LtMDI_InfoNo[2].m_octMDI.LineNo = 1;
            LtMDI_InfoNo[2].m_octMDI.OpMode = OCText.EOpMode.Source;
            LtMDI_InfoNo[1].m_octMDI.Focus();
            m_bSelFirst = true;
        }

        /// <summary>
        /// Turns the four R21 codes into group numbers 1 to 4, each code being 2048 plus 2, 4, 8 or
        /// 16; any other value returns unchanged, so callers still range-check it.
        /// </summary>
        private int SetR21BitRule(int nR21)     // R21 BitOn => No
        {
            int nMDICtrlNo = nR21;
            switch (nMDICtrlNo)
            {
                case 2050: 
                    return 1;
                case 2052: 
                    return 2;
                case 2056: 
                    return 3;
                case 2064: 
                    return 4;
                default: return nR21;
            }
        }
        /// <summary>
        /// Single-group view for plain group numbers 1-4 and the four coded values; 0, negatives
        /// and anything else mean the two-panel view.
        /// </summary>
        private bool isSelectSingleGroup(int nR21)
        {
            int n21 = nR21;
            switch (n21)
            {
                case 1: case 2: case 3: case 4:
                case 2050: case 2052: case 2056: case 2064:
                    return true;
                default:
                    return false;
            }
        }
    }
}
