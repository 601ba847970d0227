/*
 * Handles the ladder screen's actions: showing the diagram (with a TCP download first when
 * needed), searching, entering and leaving debug and edit modes, forcing and holding input bits,
 * managing the hold and watch lists, and editing and storing the ladder. Force and hold actions
 * use m_szFocusCellName, which the focus-change handler keeps current. Edit actions use the
 * ladder's current column and row. Edits set m_bLadderFileDirty. Storing clears it after cnc.lad
 * is replaced, and leaving edit mode with unsaved changes reloads cnc.lad after confirmation. A
 * 100 ms tick rereads every watched value.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.BackupRestore;
using static Calleno.MMICommon.Tools.DiskEnum;
using ExecuteStatus = Calleno.MMICommon.Frm_TCPFileTransfer.TFinish;

namespace Calleno.MMICommon
{
    partial class Scr_Ladder
    {
        #region Callbacks

        //For multithreaded context...  
        private delegate void SafeReleaseCallback(Frm_TCPFileTransfer.TStoppedArgs e);

        /// <summary>
        /// Handler for the download window's Stopped event. When called off the UI thread, it
        /// re-invokes itself through Invoke so the controls are touched on the UI thread.
        /// </summary>
        private void Download_Success(Frm_TCPFileTransfer.TStoppedArgs e)
        {
            if (InvokeRequired)
            {
                var d = new SafeReleaseCallback(Download_Success);
                Invoke(d, new object[] { e });
            }
            else
            {
                // Any status other than E_NOT_FINISH counts as done. The flag is set, the screen
                // switches, and the downloaded local copy cnc_server.lad is shown.
                if (e.FinishStatus != ExecuteStatus.E_NOT_FINISH)
                {
                    m_bLadderReloaded = true;
                    RaiseSwitchScreen();
                    m_ocladCncLadder.Reload(Paths.Dir.Ladder + @"\cnc_server.lad");
                }
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Show ladder diagram after downloading cnc.lad from server (via TCP).
        /// 当下载完成后显示梯形图
        /// </summary>
        private void DoShowLadder(object sender, EventArgs e)
        {
            // Only the first visit in TCP mode downloads the remote cnc.lad into local
            // cnc_server.lad. In that case the screen switch happens later in Download_Success;
            // otherwise it happens at once.
            if (Calleno.OpenCNC.OcApiTCP.IsTCPMode() && !m_bLadderReloaded)
            {
                m_frmFileDownloadWindow = new Frm_TCPFileDownload();
                // A new window and a new subscription are created for each download.
                m_frmFileDownloadWindow.Stopped += Download_Success;
                TFileTransferParameter parm = new TFileTransferParameter();
                List<TFileTransferParameter> parmlist = new List<TFileTransferParameter>();
                //remote...
                parm.szRemoteFileName = Paths.CncDir.Ladder + @"\cnc.lad";
                //local...
                parm.szLocalFileName = Paths.Dir.Ladder + @"\cnc_server.lad";

                parmlist.Add(parm);
                m_frmFileDownloadWindow.Start(parmlist);
            }
            else
            {
                RaiseSwitchScreen();                
            }
        }

		/// <summary>
		/// find strings in the ladder...
		/// 寻找梯形图上的所有东西...
		/// </summary>
        private void DoLadderFind(object sender, EventArgs e)
        {
            // Find returns 1 on success. Any other value shows the not-found message with the
            // searched text. Focus returns to the ladder either way.
            DialogResult result = InputBox.Show(ResMap.Lookup("CncLadder::Hint::SearchAddress"), ResMap.Lookup("CncLadder::Title::Search"), "");
            if (result == DialogResult.OK)
            {
                //搜寻并跳转...
                int nFindRet = m_ocladCncLadder.Find(InputBox.InputValue);
                if (nFindRet != 1)
                {
                    ShowMessageBox.Show(InputBox.InputValue + " " + ResMap.Lookup("CncLadder::Hint::AddressNotFound"));
                }
            }
            m_ocladCncLadder.Focus();
        }

		/// <summary>
		/// find next...
		/// 寻找下一个...
		/// </summary>
        private void DoLadderFindNext(object sender, EventArgs e)
        {
            //搜寻并跳转... 
            int nFindRet;
            // Repeats the last search. The message quotes InputBox.InputValue, which is the last
            // text entered in any input box.
            nFindRet = m_ocladCncLadder.FindNext();
            if (nFindRet != 1)
            {
                ShowMessageBox.Show(InputBox.InputValue + " " + ResMap.Lookup("CncLadder::Hint::AddressNotFound"));
            }
            m_ocladCncLadder.Focus();

        }

		/// <summary>
		/// find previous...
		/// 寻找上一个...
		/// </summary>
        private void DoLadderFindPrev(object sender, EventArgs e)
        {
            //搜寻并跳转...
            int nFindRet;
            nFindRet = m_ocladCncLadder.FindPrev();
            if (nFindRet != 1)
            {
                ShowMessageBox.Show(InputBox.InputValue + " " + ResMap.Lookup("CncLadder::Hint::AddressNotFound"));
            }
            m_ocladCncLadder.Focus();
        }

		/// <summary>
		/// Switch to debug mode...
		/// 切换到débug模式...
		/// </summary>
        private void DoSwitchLadderDebugMode(object sender, EventArgs e)
        {
            // Entering debug mode enables forced I/O, turns the selection grey, shows both lists
            // with their timer, and reads the current holds from the PLC.
            Cnc.PLC.bForceIOEnable = true;
            m_ocladCncLadder.SelectColor = m_clrDebugSelect;            
            ShowWatchAndHoldList();
            RefreshHoldList();
        }

		/// <summary>
		/// exit debug mode...
		/// 离开débug模式...
		/// </summary>
        private void DoExitLadderDebugMode(object sender, EventArgs e)
        {
            // The default button is No. Answering No reselects the debug menu and leaves debug
            // state untouched.
            DialogResult result = ShowMessageBox.Show(ResMap.Lookup("CncLadder::Hint::CheckExit"), "", Frm_MMIMessageBox.InputButton.YesNo, Frm_MMIMessageBox.ButtonDefault.Button2);
            if (result == DialogResult.No)
            {
                RaiseChangeFenu("DiagnosticLadderDebug");
                return;
            }
            // Confirmed exit undoes each debug step and returns to the normal ladder menu.
            Cnc.PLC.bForceIOEnable = false;
            m_ocladCncLadder.SelectColor = m_clrNormalSelect;           
            HideWatchAndHoldList();
            RaiseChangeFenu("DiagnosticLadderMode");
        }

		/// <summary>
		/// the state is "hold"...
		/// 强制导通强制常闭状态...
		/// </summary>
        private void DoHoldForceOn(object sender, EventArgs e)
        {
            // Holding works only on input devices: a focus name like "I012" gives device 12, which
            // is forced to 255 (shown as "0xFF") with the hold flag set. Outputs and every other
            // device, including an empty focus, get the not-supported message.
            int nDeviceNumber = -1;

            // input...
            if (m_szFocusCellName.StartsWith("I")) //Input...
            {
                nDeviceNumber = GetDeviceNumber(m_szFocusCellName);
                Cnc.PLC.IBit.Force(nDeviceNumber, 255, true);
                // Rebuilt from the PLC's hold array so the new hold appears in the list.
                RefreshHoldList();
                return;
            }
            // output...
            if (m_szFocusCellName.StartsWith("O"))//Output...
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Message::NotSupportAction"));
                return;
            }

            // hold is not valid in these devices...Below...                         
            ShowMessageBox.Show(ResMap.Lookup("MMI::Message::NotSupportAction"));            
        }

		/// <summary>
		/// force hold...
		/// 强制导通...
		/// </summary>
        private void DoHoldForceOff(object sender, EventArgs e)
        {
            // Same as DoHoldForceOn, except the held value is 0, which GetDeviceValue shows as
            // "0x00".
            int nDeviceNumber = -1;

            // input...
            if (m_szFocusCellName.StartsWith("I"))
            {
                nDeviceNumber = GetDeviceNumber(m_szFocusCellName);                
                Cnc.PLC.IBit.Force(nDeviceNumber, 0, true);
                RefreshHoldList();
                return;
            }
            // output...
            if (m_szFocusCellName.StartsWith("O"))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Message::NotSupportAction"));
                return;
            }

            // hold is not valid in these devices...Below...                         
            ShowMessageBox.Show(ResMap.Lookup("MMI::Message::NotSupportAction"));                      
        }

		/// <summary>
		/// release hold...
		/// 取消导通...
		/// </summary>
        private void DoReleaseHoldState(object sender, EventArgs e)
        {
            // Releases the hold on the focused input, then rebuilds the list so its row
            // disappears.
            int nDeviceNumber = -1;

            if (m_szFocusCellName.StartsWith("I"))
            {
                nDeviceNumber = GetDeviceNumber(m_szFocusCellName);                
                Cnc.PLC.IBit.ReleaseHold(nDeviceNumber);
                RefreshHoldList();
                return;     
            }
            if (m_szFocusCellName.StartsWith("O"))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Message::NotSupportAction"));
                return;
            }

            // hold is not valid in these devices...Below...                         
            ShowMessageBox.Show(ResMap.Lookup("MMI::Message::NotSupportAction"));                       
        }

		/// <summary>
		/// temporarily open...
		/// 暂时导通...
		/// </summary>
        private void DoOneShotForceOn(object sender, EventArgs e)
        {
            int nDeviceNumber = -1;

            // One-shot forcing is refused while the focused name matches a row in the hold list;
            // that hold must be released first. An empty focus name never matches.
            int nFindResultIndex = FindListViewItemIndex(m_listViewHold, m_szFocusCellName);
            if (nFindResultIndex >= 0)
            {
                ShowMessageBox.Show(ResMap.Lookup("CncLadder::Hint::ReleaseHoldStateFirst"));
                return;
            }
            if (m_szFocusCellName.StartsWith("I"))
            {
                nDeviceNumber = GetDeviceNumber(m_szFocusCellName);
                // Unlike the hold actions, this passes false as the third argument and does not
                // refresh the hold list.
                Cnc.PLC.IBit.Force(nDeviceNumber, 255, false);
                return;
            }
            if (m_szFocusCellName.StartsWith("O"))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Message::NotSupportAction"));
                return;
            }

            // force is not valid in these devices...Below...                                   
            ShowMessageBox.Show(ResMap.Lookup("MMI::Message::NotSupportAction"));
        }

		/// <summary>
		/// temporarily close...
		/// 暂时关闭...
		/// </summary>
        private void DoOneShotForceOff(object sender, EventArgs e)
        {
            int nDeviceNumber = -1;
            int nFindResultIndex = FindListViewItemIndex(m_listViewHold, m_szFocusCellName);
            if (nFindResultIndex >= 0)
            {
                ShowMessageBox.Show(ResMap.Lookup("CncLadder::Hint::ReleaseHoldStateFirst"));
                return;
            }
            if (m_szFocusCellName.StartsWith("I"))
            {
                nDeviceNumber = GetDeviceNumber(m_szFocusCellName);
                // The one-shot counterpart of DoHoldForceOff, setting value 0.
                Cnc.PLC.IBit.Force(nDeviceNumber, 0, false);
                return;
            }
            if (m_szFocusCellName.StartsWith("O"))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Message::NotSupportAction"));
                return;
            }

            // force is not valid in these devices...Below...                                   
            ShowMessageBox.Show(ResMap.Lookup("MMI::Message::NotSupportAction"));
        }

		/// <summary>
		/// add watch list...
		/// 观察模式...
		/// </summary>
        private void DoLadderAddWatch(object sender, EventArgs e)
        {
            string szCellName = "";
            // The prompt is prefilled from the focused cell: math cells give an empty field, and
            // TIM/Cnt cells give their first argument.
            szCellName = ClearBiCellDeviceInput(m_szFocusCellName);

            //Show inputbox to select address to add...
            DialogResult result = InputBox.Show(ResMap.Lookup("CncLadder::Hint::AddWatchAddress"), ResMap.Lookup("CncLadder::Title::Watch"), szCellName);
            if (result == DialogResult.OK)
            {
                // Normalizing uppercases and pads, so "i5" becomes "I005" when 5 is below
                // IBit.Length. An empty result means the entry was invalid, out of range, or a "#"
                // constant.
                string szAddrExp = NormalizeInput(InputBox.InputValue);
                if (szAddrExp.Length == 0)
                {
                    ShowMessageBox.Show(InputBox.InputValue + " " + ResMap.Lookup("CncLadder::AddressExpressionIllegal"));
                    return;
                }
                // The duplicate check uses the normalized form, so "i5" and "I005" count as the
                // same address.
                int nFindIndex = FindListViewItemIndex(m_listViewWatch, szAddrExp);
                if (nFindIndex >= 0)
                {
                    ShowMessageBox.Show(InputBox.InputValue + " " + ResMap.Lookup("CncLadder::Hint::WatchAddressHasExisted"));
                    return;
                }

                ListViewItem item = new ListViewItem(szAddrExp);
                item.SubItems.Add(GetDeviceValue(szAddrExp));
                // Only TM and CT rows get the third setting column. The timer tick writes
                // SubItems[2] only for these same rows.
                if (szAddrExp.StartsWith("TM") || szAddrExp.StartsWith("CT"))
                {
                    item.SubItems.Add(GetDeviceSetting(szAddrExp));
                }
                m_listViewWatch.Items.Add(item);
            }
            m_ocladCncLadder.Focus();
        }

        
        private void DoFocusToLadderList(object sender, EventArgs e)
        {
            // Entering list navigation always starts at the hold list.
            m_listViewHold.Focus();
        }

        private void DoExitLadderList(object sender, EventArgs e)
        {
            m_ocladCncLadder.Focus();
        }

        private void DoChangeListFocus(object sender, EventArgs e)
        {
            // Toggles between the two lists. When neither has focus, nothing changes.
            if (m_listViewHold.Focused)
            {
                m_listViewWatch.Focus();
            }
            else if (m_listViewWatch.Focused)
            {
                m_listViewHold.Focus();
            }
        }


        private void DoLadderListDelete(object sender, EventArgs e)
        {
            ListView objList = null;
            string szItem = "";
            if (m_listViewHold.Focused)
            {
                objList = m_listViewHold;
                szItem = GetListViewSelectedItem(objList);
                if (szItem.Length > 0)
                {
                    int nItemNo = GetDeviceNumber(szItem);
                    if (szItem.StartsWith("I"))
                        Cnc.PLC.IBit.ReleaseHold(nItemNo);
                    else if (szItem.StartsWith("O"))
                        Cnc.PLC.OBit.ReleaseHold(nItemNo);
                }
            }
            else if (m_listViewWatch.Focused)
            {
                objList = m_listViewWatch;
                szItem = GetListViewSelectedItem(objList);
            }

            // With neither list focused, objList stays null and FindListViewItemIndex returns -1,
            // so nothing is removed.
            int nIndex = FindListViewItemIndex(objList, szItem);
            if (nIndex >= 0)
            {
                objList.Items.RemoveAt(nIndex);
            }
        }

        private void DoLadderListDeleteAll(object sender, EventArgs e)
        {
            ListView objList = null;
            if (m_listViewHold.Focused)
            {
                objList = m_listViewHold;
                // Releases every held bit and rebuilds the list. The Clear below then empties the
                // list whatever the rebuild read.
                Cnc.PLC.ReleaseHoldBits();
                RefreshHoldList();
            }
            else if (m_listViewWatch.Focused)
            {
                objList = m_listViewWatch;
            }
            if (objList != null)
                objList.Items.Clear();
        }

		/// <summary>
		/// edit mode...
		/// 编辑模式...
		/// </summary>
        private void DoSwitchLadderEditMode(object sender, EventArgs e)
        {
            // Entering edit mode only recolors the selection. Changes come through the Fire*
            // actions.
            m_ocladCncLadder.SelectColor = m_clrEditSelect;
        }

		/// <summary>
		/// exit edit mode...
		/// 离开编辑模式...
		/// </summary>
        private void DoExitLadderEditMode(object sender, EventArgs e)
        {
            // With no unsaved edits, the mode is left without asking.
            if (!m_bLadderFileDirty)  // do not modify anything...
            {
                m_ocladCncLadder.SelectColor = m_clrNormalSelect;
                RaiseChangeFenu("DiagnosticLadderMode");
                return;
            }

            // show alert, sure to stop edit mode...
            DialogResult result = ShowMessageBox.Show(ResMap.Lookup("CncLadder::Hint::CheckExitEditMode"), "", Frm_MMIMessageBox.InputButton.YesNo, Frm_MMIMessageBox.ButtonDefault.Button2);
            if (result == DialogResult.No)
            {
                // Answering No stays in the LadderEdit menu with the edits kept.
                RaiseChangeFenu("LadderEdit");
                return;
            }

            m_ocladCncLadder.SelectColor = m_clrNormalSelect;          
            // The selection color and menu are restored first. Then the diagram is reloaded from
            // the CNC directory's cnc.lad, discarding the in-memory edits, and the dirty flag is
            // cleared.
            RaiseChangeFenu("DiagnosticLadderMode");

            // re-load origin ladder file...
            m_ocladCncLadder.Reload(Paths.CncDir.Ladder + "\\cnc.lad");
            m_bLadderFileDirty = false;
        }

		/// <summary>
		/// edit the cell...
		/// 编辑梯形图...
		/// </summary>
        private void FireEditLadderCell(object sender, EventArgs e)
        {
            // Acts on the cursor position. Non-cell positions are ignored silently; unsupported
            // cell types get a message.
            int nCol = m_ocladCncLadder.GetCurrentCol();
            int nRow = m_ocladCncLadder.GetCurrentRow();
            if (!m_ocladCncLadder.IsCell(nCol, nRow))
                return;
            if (!isSupportedCell(nCol, nRow))
            {
                ShowMessageBox.Show(ResMap.Lookup("CncLadder::Hint::CellNotSupport"), "", Frm_MMIMessageBox.InputButton.OK, Frm_MMIMessageBox.ButtonDefault.Button1);
                return;
            }
            bool bEdited = EditCell(nCol, nRow);
            // OR-ed, not assigned: a cancelled edit keeps the flag set by earlier unsaved edits.
            m_bLadderFileDirty |= bEdited;
        }

		/// <summary>
		/// store...
		/// 存储...
		/// </summary>
        private void FireStoreLadderFile(object sender, EventArgs e)
        {
            // Store order: confirm, syntax check, write cnc_tmp.lad, move the old cnc.lad to
            // cnc_bak.lad, move the temp file to cnc.lad, wait for write-back, flag the backup,
            // then optionally reload the PLC.
            if (ShowMessageBox.Show(ResMap.Lookup("CncLadder::Hint::StoreOrNot"), "", Frm_MMIMessageBox.InputButton.OKCancel) != DialogResult.OK)
                return;

            int nSyntaxErrLine = m_ocladCncLadder.GetSyntaxErrorLine();            
            bool bSntxCheckedRet = nSyntaxErrLine == 0;
            if (!bSntxCheckedRet) //Found syntax error...
            {
                string szSyntaxErrHint = ResMap.Lookup("CncLadder::Hint::SyntaxCheckError");
                string szAskForJump = ResMap.Lookup("CncLadder::Hint::AskForJump");
                string szMsg = szSyntaxErrHint + "  Line: " + nSyntaxErrLine + "\n" + szAskForJump;
                DialogResult yesNo = ShowMessageBox.Show(szMsg, "", Frm_MMIMessageBox.InputButton.YesNo, Frm_MMIMessageBox.ButtonDefault.Button1);
                if (yesNo == DialogResult.Yes)
                {
                    m_ocladCncLadder.ScrollTo(0, nSyntaxErrLine - 1);
                }
                return;
            }

            bool bStoreLadderFileRet = false;
            // Writing to a temp file first leaves cnc.lad and its backup untouched when the write
            // fails.
            bStoreLadderFileRet = m_ocladCncLadder.StoreLadderFile(Paths.Dir.Ladder + "\\cnc_tmp.lad");
            if (!bStoreLadderFileRet)
            {
                MessageBox.Show(ResMap.Lookup("CncLadder::Hint::StoreFail"));
                return;
            }

            //Backup cnc.lad to cnc_bak.lad...
            Disk.File.CheckAndMove(Paths.Dir.Ladder + "\\cnc.lad", Paths.Dir.Ladder + "\\cnc_bak.lad", EFileOP.OverWrite);

            //Backup cnc_tmp.lad to cnc.lad...
            Disk.File.CheckAndMove(Paths.Dir.Ladder + "\\cnc_tmp.lad", Paths.Dir.Ladder + "\\cnc.lad", EFileOP.OverWrite);

            // update base...  
            Disk.WaitFileWriteBackDisk();
            // The AB_DiskC flag is created only after waiting for the files to reach disk. The
            // dirty flag is cleared as soon as the files are in place.
            AB_Status.Create_Flag(E_AB_Action.AB_DiskC);            
            m_bLadderFileDirty = false;

            // The default button is Cancel, and F2 and F3 are passed as the dialog's keys. OK
            // reloads the PLC with the newly stored file.
            DialogResult ok = ShowMessageBox.Show(ResMap.Lookup("CncLadder::Hint::AskForReloadPLC"), "", Frm_MMIMessageBox.InputButton.OKCancel, Frm_MMIMessageBox.ButtonDefault.Button2, Keys.F2, Keys.F3);
            if (ok == DialogResult.OK)
            {
                ReloadPLC();
            }
        }

		/// <summary>
		/// jump to assigned row...
		/// 跳到指定行数...
		/// </summary>
        private void FireJumpToRow(object sender, EventArgs e)
        {
            string szCurrRow = "";
            string szQuestion = ResMap.Lookup("CncLadder::Title::JumpToWhichRow");
            // An empty prompt is passed as the first argument and the title text as the second.
            // Cancel stops here.
            DialogResult result = InputBox.Show(szCurrRow, szQuestion);
            if (result == DialogResult.Cancel)
                return;
            int nInputRow = 0;
            try
            {
                // Non-numeric input makes Convert throw, and the jump is silently dropped.
                nInputRow = Convert.ToInt32(InputBox.InputValue);
            }
            catch
            {
                return;
            }
            // Clamped to between 1 and the row count, then made zero-based: an input of 0 scrolls
            // to row 0, and 9999 scrolls to the last row.
            nInputRow = SetValueInBoundry(nInputRow);
            m_ocladCncLadder.ScrollTo(0, ((int)nInputRow - 1));
        }

		/// <summary>
		/// copy cell...
		/// 复制储存格...
		/// </summary>
        private void FireCopyCell(object sender, EventArgs e)
        {
            // Copying needs a real cell of a supported type, just like editing. The cell goes into
            // the ladder's temporary buffer.
            int nCol = m_ocladCncLadder.GetCurrentCol();
            int nRow = m_ocladCncLadder.GetCurrentRow();
            if (!m_ocladCncLadder.IsCell(nCol, nRow))
            {
                ShowMessageBox.Show(ResMap.Lookup("CncLadder::Hint::CellNotSupport"), "", Frm_MMIMessageBox.InputButton.OK, Frm_MMIMessageBox.ButtonDefault.Button1);
                return;
            }
            if (!isSupportedCell(nCol, nRow))
            {
                ShowMessageBox.Show(ResMap.Lookup("CncLadder::Hint::CellNotSupport"), "", Frm_MMIMessageBox.InputButton.OK, Frm_MMIMessageBox.ButtonDefault.Button1);               
                return;
            }
            m_ocladCncLadder.CopyCellToTemp(nCol, nRow);
        }

		/// <summary>
		/// paste cell...
		/// 贴上储存格...
		/// </summary>
        private void FirePasteCell(object sender, EventArgs e)
        {
            int nCol = m_ocladCncLadder.GetCurrentCol();
            int nRow = m_ocladCncLadder.GetCurrentRow();

            // Pasting relies on the control's own result. The dirty flag is set only when the
            // paste succeeds.
            bool bPasteOk = m_ocladCncLadder.PasteCellFromTemp(nCol, nRow);
            if (!bPasteOk) return;
            m_bLadderFileDirty = true;
        }

		/// <summary>
		/// delete a cell...
		/// 删除储存格...
		/// </summary>
        private void FireDeleteCell(object sender, EventArgs e)
        {
            int nCol = m_ocladCncLadder.GetCurrentCol();
            int nRow = m_ocladCncLadder.GetCurrentRow();
            // Comment lines are skipped. Otherwise the cell content and its vertical line are both
            // cleared.
            if (m_ocladCncLadder.IsCommentLine(nRow))
                return;

            m_ocladCncLadder.DeleteCellContent(nCol, nRow);
            m_ocladCncLadder.DeleteVerticallLine(nCol, nRow);

            m_bLadderFileDirty = true;
        }

		/// <summary>
		/// insert norm open contact...
		/// 插入常开接点...
		/// </summary>
        private void FireInsrtNormOpenContact(object sender, EventArgs e)
        {
            int nCol = m_ocladCncLadder.GetCurrentCol();
            int nRow = m_ocladCncLadder.GetCurrentRow();
            // Insert pattern: place a template cell of the given type code and open the editor. If
            // placing fails, nothing happens; if the edit is cancelled or rejected, the new
            // content is deleted again. Only a completed edit marks the file dirty.
            bool bPutContackOk = m_ocladCncLadder.PutTemplateCell(nCol, nRow, 1);
            if (!bPutContackOk) return;
            bool bEditedOk = EditCell(nCol, nRow);
            if (!bEditedOk)
            {
                m_ocladCncLadder.DeleteCellContent(nCol, nRow);
                return;
            }
            m_bLadderFileDirty = true;
        }

		/// <summary>
		/// insert norm closed contact...
		/// 插入常闭接点...
		/// </summary>
        private void FireInsrtNormCloseContact(object sender, EventArgs e)
        {
            int nCol = m_ocladCncLadder.GetCurrentCol();
            int nRow = m_ocladCncLadder.GetCurrentRow();
            // Same pattern as FireInsrtNormOpenContact, with type code 3.
            bool bPutContackOk = m_ocladCncLadder.PutTemplateCell(nCol, nRow, 3);
            if (!bPutContackOk) return;
            bool bEditedOk = EditCell(nCol, nRow);
            if (!bEditedOk)
            {
                m_ocladCncLadder.DeleteCellContent(nCol, nRow);
                return;
            }
            m_bLadderFileDirty = true;
        }

		/// <summary>
		/// insert norm open coil...
		/// 插入常开线圈...
		/// </summary>
        private void FireInsrtNormOpenCoil(object sender, EventArgs e)
        {
            int nCol = m_ocladCncLadder.GetCurrentCol();
            int nRow = m_ocladCncLadder.GetCurrentRow();
            // Same pattern, with type code 14.
            bool bPutContackOk = m_ocladCncLadder.PutTemplateCell(nCol, nRow, 14);
            if (!bPutContackOk) return;
            bool bEditedOk = EditCell(nCol, nRow);
            if (!bEditedOk)
            {
                m_ocladCncLadder.DeleteCellContent(nCol, nRow);
                return;
            }
            m_bLadderFileDirty = true;
        }

		/// <summary>
		///  insert ++ coil...
		/// 插入++线圈...
		/// </summary>
        private void FireInsrtPosEdgeTrigCoil(object sender, EventArgs e)
        {
            int nCol = m_ocladCncLadder.GetCurrentCol();
            int nRow = m_ocladCncLadder.GetCurrentRow();
            // Same pattern, with type code 5.
            bool bPutContackOk = m_ocladCncLadder.PutTemplateCell(nCol, nRow, 5);
            if (!bPutContackOk) return;
            bool bEditedOk = EditCell(nCol, nRow);
            if (!bEditedOk)
            {
                m_ocladCncLadder.DeleteCellContent(nCol, nRow);
                return;
            }
            m_bLadderFileDirty = true;
        }

		/// <summary>
		/// insert empty line...
		/// 插入空白行...
		/// </summary>
        private void FireInsrtEmptyLine(object sender, EventArgs e)
        {
            int nRow = m_ocladCncLadder.GetCurrentRow();
            // Inserts at the current row and always marks the file dirty, since there is no result
            // to check.
            m_ocladCncLadder.InsertEmptyRow(nRow);
            m_bLadderFileDirty = true;
        }

		/// <summary>
		/// insert horizatonal...
		/// 插入水平線...
		/// </summary>
        private void FireInsrtHorizontal(object sender, EventArgs e)
        {
            int nCol = m_ocladCncLadder.GetCurrentCol();
            int nRow = m_ocladCncLadder.GetCurrentRow();
            m_ocladCncLadder.InsertHorizontalLine(nCol, nRow);
            m_bLadderFileDirty = true;
        }

		/// <summary>
		/// insert vertical
		/// 插入直線...
		/// </summary>
        private void FireInsrtVertical(object sender, EventArgs e)
        {
            int nCol = m_ocladCncLadder.GetCurrentCol();
            int nRow = m_ocladCncLadder.GetCurrentRow();
            // The control can refuse the vertical line; the flag is set only on success.
            bool bPutVertOk = m_ocladCncLadder.InsertVerticallLine(nCol, nRow);
            if (!bPutVertOk) return;
            m_bLadderFileDirty = true;
        }

        /// <summary>
        /// Calling When Focus Changed in Ladder Cell and Show Long Comment in Hint
        /// 当梯形图储存格焦点发生改变时通知，并显示更改Hint为长注释
        /// </summary>
        private void OCL_CncLadder_OnFocusChanged(object sender, OCLadder.OnFocusChangedEventArgs e) 
        {

            string szHint = "";

            // Stored even when empty. Force actions then find no "I" or "O" prefix and show the
            // not-supported message.
            m_szFocusCellName = e.FocusCellName;

            if (e.FocusCellName.Length > 0)
            {
                // The hint shows the focused cell's long comment, or is cleared when no cell is
                // focused.
                szHint = m_ocladCncLadder.GetCurrentCellLongComment(e.FocusCellName);
            }
            RaisePutHint(null, new ScreenBase.HintEventArgs(szHint));

        }

        private void Param_DoLanguageChange()
        {
            // The columns are created in SetComponentLayout during On_Init. Before that, a
            // language change is ignored.
            if (this.m_listViewHold.Columns.Count == 0 || this.m_listViewWatch.Columns.Count == 0)
                return;

            int nIndex = 0;
            m_listViewHold.Columns[nIndex++].Text = ResMap.Lookup("CncLadder::Caption::Name");
            m_listViewHold.Columns[nIndex++].Text = ResMap.Lookup("CncLadder::Caption::Value");

            nIndex = 0;
            m_listViewWatch.Columns[nIndex++].Text = ResMap.Lookup("CncLadder::Caption::Name");
            m_listViewWatch.Columns[nIndex++].Text = ResMap.Lookup("CncLadder::Caption::Value");
            m_listViewWatch.Columns[nIndex++].Text = ResMap.Lookup("CncLadder::Caption::SettingValue");
        }
        #endregion

        #region Other Events
        private void m_tmr100ms_Tick(object sender, EventArgs e)
        {
            // Each tick rereads every watched value, and the setting as well for TM and CT rows,
            // which are the only rows with a third subitem.
            for (int i = 0; i < m_listViewWatch.Items.Count; i++)
            {
                ListViewItem item = m_listViewWatch.Items[i];
                item.SubItems[1].Text = GetDeviceValue(item.Text);
                if (item.Text.StartsWith("TM") || item.Text.StartsWith("CT"))
                {
                    item.SubItems[2].Text = GetDeviceSetting(item.Text);
                }
            }
        }
        #endregion //Events
    }
}
